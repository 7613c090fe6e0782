/*
 * Plain data holders with no logic of their own. A container object carries a type, a requesting
 * user and a list of per-host entries. Each entry keeps every value, including times, addresses
 * and flags, as an unparsed string.
 */
using System.Collections.Generic;

namespace ObriTo
{
    public class DeatilsOfHosts
    {
        /// <summary>
        /// Starting with an empty list lets callers add entries right away without a null check.
        /// </summary>
        public DeatilsOfHosts()
        {
            host_details = new List<HostDetail>();
        }

        /// <summary>
        /// The setter is public, so code can swap this list for another one or for null after
        /// construction.
        /// </summary>
        public List<HostDetail> host_details { get; set; }
        public string type { get; set; }
        public string requested_user { get; set; }
    }
    public class HostDetail
    {
        /// <summary>
        /// Nothing here checks a format or converts a value, so any code that needs a time, number
        /// or address must parse this string itself.
        /// </summary>
        public string host_register_time { get; set; }
        public string group_info { get; set; }
        public string flag8 { get; set; }
        public string flag7 { get; set; }
        public string flag5 { get; set; }
        public string flag4 { get; set; }
        public string flag3 { get; set; }
        public string flag2 { get; set; }
        public string flag1 { get; set; }
        public string viewer_last_session_time { get; set; }
        public string host_type { get; set; }
        public string viewer_session_close_time { get; set; }
        public string reconnect_flag { get; set; }
        public string wol { get; set; }
        public string host_os_version { get; set; }
        public string remotedata_status { get; set; }
        public string block { get; set; }
        public string host_ip { get; set; }
        public string comments { get; set; }
        public string viewer_ip { get; set; }
        public string host_os { get; set; }
        public string machine_id { get; set; }
        public string host_status { get; set; }
        public string version { get; set; }
        public string proxy { get; set; }
        public string host_name { get; set; }
        public string viewer_username { get; set; }
        public string username { get; set; }
    }
}
