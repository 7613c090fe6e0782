/*
 * Fields of a JSON reply to an admin credential request, read by AdminAuthentication after a
 * ValidateCred message arrives.
 */
namespace GalviRio
{
    public class AdminAuthResponse
    {
        public string timeStamp { get; set; }
        public string from_machine_id { get; set; }
        public string hostdesc { get; set; }
        public string hostIP { get; set; }
        public string from_username { get; set; }
        public string ack { get; set; }
        public string type { get; set; }
        

    }
}
