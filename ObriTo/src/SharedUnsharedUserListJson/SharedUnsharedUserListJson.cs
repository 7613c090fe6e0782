/*
 * Describes a reply with status and code, whose message holds two arrays: Unshareduserlist entries
 * and Shareduserlist entries.
 */
using GalviRio;
namespace SharedUnsharedUserListJson
{
    public class Root
    {
        public string status { get; set; }
        public int code { get; set; }
        public Message message { get; set; }
    }

    public class Message
    {
        public Unshareduserlist[] unSharedUserList { get; set; }
        public Shareduserlist[] sharedUserList { get; set; }
    }
}
