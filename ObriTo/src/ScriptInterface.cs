/*
 * Lets script code reached through COM signal one of four named system-wide events, one per
 * utility, and read the OS type as a small JSON string. Each open method builds its event name
 * from the host description given to the constructor and then sets that event.
 */
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ObriTo
{
    /// <summary>
    /// ComVisible exposes the public methods to COM callers, and the FullTrust demand applies to
    /// callers of the class.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ScriptInterface
    {
        /// <summary>
        /// Part of every event name, so a waiting process only sees the signal if it builds the
        /// same string.
        /// </summary>
        string HostDiscription = string.Empty;

        string TaskUtilityEvent = string.Empty;
        string SecurityUtilityEvent = string.Empty;
        string NetworkUtilityEvent = string.Empty;
        string DiskUtilityEvent = string.Empty;

        char OStypeIN;

        public ScriptInterface(string HostDis, char OStype)
        {
            HostDiscription = HostDis;
            OStypeIN = OStype;
        }

        public void openTaskUtility()
        {
            // The "Global\\" prefix places the event in the global kernel namespace, so it can be
            // seen across sessions.
            TaskUtilityEvent = "Global\\" + HostDiscription + "_RPCHDTaskUtilityEvent";
            // Opens the existing event with this name or creates it unsignalled. Because it is
            // manual-reset, Set leaves it signalled until someone resets it, and repeated calls do
            // not queue.
            EventWaitHandle waitHandle1 = new EventWaitHandle(false, EventResetMode.ManualReset, TaskUtilityEvent);
            waitHandle1.Set();  // Send task utility 
        }

        public void openSecurityUtility()
        {
            SecurityUtilityEvent = "Global\\" + HostDiscription + "_RPCHDSecurityUtilityEvent";
            EventWaitHandle waitHandle2 = new EventWaitHandle(false, EventResetMode.ManualReset, SecurityUtilityEvent);
            waitHandle2.Set(); // Send security utility 

        }
        public void openNetworkUtility()
        {
            NetworkUtilityEvent = "Global\\" + HostDiscription + "_RPCHDNetworkUtilityEvent";
            EventWaitHandle waitHandle3 = new EventWaitHandle(false, EventResetMode.ManualReset, NetworkUtilityEvent);
            waitHandle3.Set(); // Send Network utility 
        }
        public void openDiskUtility()
        {
            DiskUtilityEvent = "Global\\" + HostDiscription + "_RPCHDDiskUtilityEvent";
            EventWaitHandle waitHandle4 = new EventWaitHandle(false, EventResetMode.ManualReset, DiskUtilityEvent);
            waitHandle4.Set(); // Send Disk utility 
        }

        public string getAppInfo()
        {
            // The OS character is inserted unescaped, so 'W' gives {"os":"W"}.
            return "{\"os\":\"" + OStypeIN.ToString() + "\"}";
        }

    }
}
