/*
 * MachineRemovedJson carries one removed machine with its type. MachineRemovedBroadCast carries a
 * type plus a list of MachineRemovedHostDetail entries with the same per-machine fields.
 */
using System.Collections.Generic;

namespace ObriTo
{
    public class MachineRemovedJson
    {
        public string type { get; set; }
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }

        public string group_info { get; set; }
    }

    public class MachineRemovedHostDetail
    {
        public string machine_id { get; set; }
        public string proxy_topic { get; set; }

        public string group_info { get; set; }
    }

    public class MachineRemovedBroadCast
    {
        /// <summary>
        /// Null unless assigned; no default list is created.
        /// </summary>
        public List<MachineRemovedHostDetail> host_details { get; set; }

        public string type { get; set; }
    }
}
