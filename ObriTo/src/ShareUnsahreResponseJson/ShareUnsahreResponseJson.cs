/*
 * Describes a share or unshare reply: status and code, with a message holding Shareduserlist
 * entries, a payload string and a description.
 */
using GalviRio;
namespace ShareUnsahreResponseJson
{
    public class Rootobject
    {
        public string status { get; set; }
        public int code { get; set; }
        public Message message { get; set; }
    }

    public class Message
    {
        public Shareduserlist[] userList { get; set; }
        public string payLoad { get; set; }
        public string desc { get; set; }
    }

}
