/*
 * Top-level login API response: status text, numeric code and message payload.
 */
namespace GalviRio
{
    public class ThirdPartyLoginApiResult
    {
        public string status { get; set; }
        public int code { get; set; }
        public ApiResultMessage message { get; set; }
    }
}
