/*
 * Describes an unshare reply: status and code, with a message holding a payload string, a
 * description and a list of Unshareduserlist entries.
 */
using GalviRio;
using System.Collections.Generic;

namespace UnSharedComputersJson
{
    public class Message
    {
        public string payLoad { get; set; }
        public List<Unshareduserlist> unsharedUserList { get; set; }
        public string desc { get; set; }
    }

    

    public class Root
    {
        public string status { get; set; }
        public int code { get; set; }
        public Message message { get; set; }

    }
}
