/*
 * Data shapes for policy messages. An update names a policy, its type, the computers it applies to
 * and a DeployementSettings block. A delete carries only the policy id and type.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Security.Principal;
using Microsoft.Win32;

namespace GalviRio
{
    public class UPDATEPOLICYSETTINGS
    {
        public List<string> assigned_computers { get; set; }
        public DeployementSettings settings { get; set; }
        public string policy_id { get; set; }
        public string type { get; set; }
    }

    public class DeployementSettings
    {
        /// <summary>
        /// Each setting starts at false or 0, so any one left unset reads as off.
        /// </summary>
        public bool hide_tray { get; set; } = false;
        public bool lock_host_screen_onsession_end { get; set; } = false;
        public bool blank_host_screen_insession { get; set; } = false;
        public bool block_remote_input { get; set; } = false;
        public bool idle_timeout_status { get; set; } = false;
        public bool remote_sound { get; set; } = false;
        public int idle_timeout_minutes { get; set; } = 0;
        public bool file_transfer { get; set; } = false;
    }

    public class DELETEPOLICYSETTINGS
    {
        public string policy_id { get; set; }
        public string type { get; set; }
    }
}
