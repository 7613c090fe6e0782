/*
 * String record of machine id, host description and message type.
 */
namespace ObriTo
{
    public class HostRemoveBroadMessage
    {
        public string hostdesc { get; set; }
        public string machine_id { get; set; }
        public string type { get; set; }
    }
}
