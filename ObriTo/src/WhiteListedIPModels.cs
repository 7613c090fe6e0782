/*
 * Status/code envelope whose message holds a list of whitelisted address strings; the list is null
 * unless set.
 */
using System.Collections.Generic;

namespace ObriTo
{
    public class WhiteListedIPMessage
    {
        public List<string> whitelisted_ipaddress { get; set; }
    }

    public class WhiteListedIPRoot
    {
        public string status { get; set; }
        public int code { get; set; }
        public WhiteListedIPMessage message { get; set; }
    }
}
