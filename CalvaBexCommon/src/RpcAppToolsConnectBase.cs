using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CalvaBex.Common
{
    /// <summary>
    /// A helper program started for one connection: its process, and the start info it was
    /// started with when the list started it.
    /// </summary>
    public class ActiveProcessInfo
    {
        public string ReferenceId { get; set; }
        public Process Instance { get; set; }
        public ProcessStartInfo StartInfo { get; set; }
    }

    /// <summary>
    /// What the chat and file transfer launchers share: where the helper programs are, the user
    /// session they start in, and the helper processes each has started so far, by reference id.
    /// </summary>
    public abstract class RpcAppToolsConnectBase
    {
        [DllImport("kernel32.dll")]
        private static extern int WTSGetActiveConsoleSessionId();

        // Each launcher keeps its own helpers: chat and file transfer use the same reference ids,
        // and the file transfer server's restart kills what its list holds for the machine.
        private readonly Dictionary<string, ActiveProcessInfo> activeProcesses = new Dictionary<string, ActiveProcessInfo>();

        public abstract string ServerName { get; }

        /// <summary>True while the helper started for machineId is still running.</summary>
        public virtual bool IsAppRunning(string machineId)
        {
            var pi = GetActiveProcess(machineId);
            return pi != null && pi.Instance != null && !pi.Instance.HasExited;
        }

        protected string GetRpcAppToolsDir()
        {
            return Path.Combine(SystemUtils.GetRpcAppDir(), "Tools");
        }

        /// <summary>The session of the user at the console, where the helpers are shown.</summary>
        protected int GetCurrentSessionId()
        {
            return WTSGetActiveConsoleSessionId();
        }

        /// <summary>Keeps a helper that was started already (by process id).</summary>
        protected void AddtoActiveProcessList(string referenceId, int processId)
        {
            Add(new ActiveProcessInfo { ReferenceId = referenceId, Instance = Process.GetProcessById(processId) });
        }

        /// <summary>Starts the helper from its start info and keeps it.</summary>
        protected void AddtoActiveProcessList(string referenceId, ProcessStartInfo psi)
        {
            Add(new ActiveProcessInfo { ReferenceId = referenceId, StartInfo = psi, Instance = Process.Start(psi) });
        }

        protected ActiveProcessInfo GetActiveProcess(string machineId)
        {
            lock (activeProcesses)
            {
                ActiveProcessInfo pi;
                return activeProcesses.TryGetValue(machineId, out pi) ? pi : null;
            }
        }

        /// <summary>The reference ids whose helpers are still running.</summary>
        protected List<string> GetConnectedMachineIds()
        {
            lock (activeProcesses)
            {
                return activeProcesses.Values.Where(p => p.Instance != null && !p.Instance.HasExited).Select(p => p.ReferenceId).ToList();
            }
        }

        private void Add(ActiveProcessInfo pi)
        {
            lock (activeProcesses)
            {
                activeProcesses[pi.ReferenceId] = pi;
            }
            LogWriter.Debug(ServerName + " process " + pi.Instance?.Id + " kept for " + pi.ReferenceId);
        }
    }
}
