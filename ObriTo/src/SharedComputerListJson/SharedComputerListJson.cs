/*
 * Describes a reply with status and code, whose message holds an array of Shareduserlist entries.
 */
using GalviRio;
namespace SharedComputerListJson
{
    public class Root
    {
        public string status { get; set; }
        public int code { get; set; }
        public Message message { get; set; }
    }

    public class Message
    {
        public Shareduserlist[] sharedUserList { get; set; }
    }
}
