/*
 * Starts, stops and aborts the file transfer tools. A server launch first kills any tracked server
 * process for the same machine, then runs TransferServer in the current user session and records
 * its id. A client is prepared as a ProcessStartInfo and handed to the active process list.
 * Closing a server signals a named Global event and then polls up to about ten seconds for its
 * process to end, while an abort sets a per-client named event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CalvaBex.Common
{
    public class RpcAppFTUConnect : RpcAppToolsConnectBase
    {
        private const string RPCFTUClientAppName = "TransferClient.exe";
        private const string RPCFTUServerAppName = "TransferServer.exe";
        private const int ERROR_ALREADY_EXISTS = 183;
        [DllImport("kernel32.dll")]
        static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);
        public bool startFTUAppServer(RpcAppChatFTUStartParam param)
        {
            bool launched = false;
            try
            {
                // Runs before the launch, so the server already tracked for this machine id is
                // gone before the new one starts.
                CheckMutexAndSendCloseEvent(param.MachineId);

                var cmdArgs = param.GetAppFTUCommandSever();

                var execPath = "\"" + Path.Combine(GetRpcAppToolsDir(), RPCFTUServerAppName) + "\" " + cmdArgs;

                int procId = 0;
                // The launch result is also the return value, and the process id is recorded only
                // when the launch succeeds.
                launched = ProcessAsUser.LaunchInUserSession(execPath, GetCurrentSessionId(), out procId, 0, false);
                if (launched)
                {
                    AddtoActiveProcessList(param.ReferenceID, procId);
                    LogWriter.Info("FTU Server started with ReferenceID : " + param.MachineId);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while starting FTU server: " + ex.Message);
            }

            return launched;
        }

        public void startFTUAppClient(RpcAppChatFTUStartParam param)
        {
            try
            {
                var psi = new ProcessStartInfo();
                psi.UseShellExecute = false;
                psi.FileName = "\"" + Path.Combine(GetRpcAppToolsDir(), RPCFTUClientAppName) + "\"";
                psi.Arguments = param.GetAppFTUCommandClient();

                // The active-process list starts the client from its start info and keeps it.
                AddtoActiveProcessList(param.ReferenceID, psi);
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while starting FTU client: " + ex.Message);
            }
        }

        public void CheckMutexAndSendCloseEvent(string machineId)
        {
            try
            {

                // Replace removes every occurrence of _download, for example "m1_download" becomes
                // "m1", so a download id finds the entry stored under the plain id.
                var mid = machineId.Replace("_download", string.Empty);
                var pi = GetActiveProcess(mid);
                if (pi != null && pi.Instance != null && pi.Instance.Id > 0)
                {
                    LogWriter.Info("Terminating the FTU server app for machine: " + machineId);

                    var p = pi.Instance;
                    // WaitForExit without a timeout blocks until the killed process has ended, so
                    // the caller only continues once it is gone.
                    p.Kill();
                    p.WaitForExit();
                    p.Dispose();

                    LogWriter.Info("Successfully terminated the ftu server app");
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("FTU Server instance mutex checking error: " + ex.Message);
            }
        }

        public void CloseFTUServer(string machineId)
        {
            try
            {
                //https://docs.microsoft.com/en-us/dotnet/api/system.threading.eventwaithandle.set?view=netframework-4.8

                var clsName = "Global\\RPC-FTUS-Close-" + machineId;
                // This constructor opens the event if it already exists and creates it otherwise;
                // auto reset lets one waiting thread through and then clears itself.
                var ewh = new EventWaitHandle(false, EventResetMode.AutoReset, clsName);
                ewh.Set();
                ewh.Close();

                waitforAppExit(machineId);
            }
            catch (Exception ex)
            {
                LogWriter.Error("FTU Server close error: " + ex.Message);
            }
        }

        private void waitforAppExit(string machineId)
        {
            try
            {
                LogWriter.Info("FTU wait for app exit checking started for machine: " + machineId);

                var mid = machineId.Replace("_download", string.Empty);
                var pi = GetActiveProcess(mid);
                // Polls only when a tracked process exists: up to 100 checks 100 ms apart. It
                // returns as soon as the process is gone or after about 10 seconds, and never
                // kills it.
                if (pi != null && pi.Instance.Id != 0)
                {
                    int id = pi.Instance.Id;
                    int wait = 0;
                    while (wait++ < 100)
                    {
                        if (!isProcessRunning(id))
                            break;

                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("FTU Server checking for App Exit error: " + ex.Message);
            }
        }

        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that id; both caught
        /// exceptions are read as not running.
        /// </summary>
        private bool isProcessRunning(int id)
        {
            try //Process.GetProcessById(id) throws an exception if the process is not running.
            {
                Process.GetProcessById(id);
            }
            catch (InvalidOperationException)
            {
                return false; // not running
            }
            catch (ArgumentException)
            {
                return false;// not running
            }

            return true; //running
        }

        public void AbortFTUClient(string machineId)
        {
            try
            {
                SetAbortEvent(machineId + "_download");
            }
            catch (Exception ex)
            {
                LogWriter.Error("AbortFTUClient error: " + ex.Message);
            }
        }

        public void AbortFTUClients(string viewerMachineId)
        {
            try
            {
                // Each connected id is joined to the viewer id, so "h1" and "v9" give
                // AbortFTUClient("h1_v9") and the event "RPC-FTU-Abort-h1_v9_download".
                // AbortFTUClient catches its own errors, so one failure does not stop the rest.
                GetConnectedMachineIds().ForEach((id) => { AbortFTUClient(id + "_" + viewerMachineId); });
            }
            catch (Exception ex)
            {
                LogWriter.Error("AbortFTUClients error: " + ex.Message);
            }
        }

        private void SetAbortEvent(string machineId)
        {
            try
            {
                //https://docs.microsoft.com/en-us/dotnet/api/system.threading.eventwaithandle.set?view=netframework-4.8

                var clsName = "RPC-FTU-Abort-" + machineId;
                // Without the Global\ prefix the name lives in the caller's session namespace, so
                // only a client in that session sees it.
                var ewh = new EventWaitHandle(false, EventResetMode.AutoReset, clsName);
                ewh.Set();
                ewh.Close();

                // The 100 ms pause follows every signal, so aborting five clients through
                // AbortFTUClients takes at least half a second.
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                LogWriter.Error("AbortClientInstance error: " + ex.Message);
            }
        }

        public bool IsFTUServerExists()
        {
            // Only reports whether the server executable file is present under Tools in the
            // application directory; it does not start or look at any process.
            return File.Exists(Path.Combine(SystemUtils.GetRpcAppDir(), "Tools", RPCFTUServerAppName));
        }

        public override string ServerName
        {
            get
            {
                return "TransferServer";
            }
        }
    }
}
