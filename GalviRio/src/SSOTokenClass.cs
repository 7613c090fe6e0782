/*
 * Plain data classes: a status, a numeric code and a nested message holding an email and SSO
 * token.
 */
namespace GalviRio
{
    public class SSOTokenMessage
    {
        public string email { get; set; }
        public string ssoToken { get; set; }

    }
    public class SSOTokenClass
    {
        public string status { get; set; }
        public int code { get; set; }
        public SSOTokenMessage message { get; set; }
    }
}
