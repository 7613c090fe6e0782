/*
 * Runs as a Windows service that watches a set of companion desktop processes and reacts to
 * session and power events. The constructor picks an edition, Viewer, Host or Full, from the
 * install path. That value steers every later branch, including which log file WriteToFile appends
 * to. OnStart starts a loop that periodically samples the memory and CPU use of the edition's UI
 * process. When a threshold is crossed, the loop kills that process and passes its executable name
 * to ImpersonationUtils.LaunchAsCurrentUser. On logon or unlock, OnSessionChange kills listed
 * modules owned by a user other than the console user, may relaunch the UI according to settings
 * read through IniFile, and adds an allow rule for the world SID to data files that exist.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using GalviRio;
using ObriTo;

namespace MyFirstService
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Subset of the Windows WTS_INFO_CLASS values. The numbers must match the native enum
        /// because they are passed as they stand to WTSQuerySessionInformation: 5 selects the
        /// session's user name and 7 its domain.
        /// </summary>
        private enum WtsInfoClass
        {
            WTSUserName = 5,
            WTSDomainName = 7,
        }

        /// <summary>
        /// Native query for one piece of information about a terminal-services session. On success
        /// ppBuffer points to memory allocated by the system, which must be released with
        /// WTSFreeMemory, and pBytesReturned gives its size.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        /// <summary>
        /// Releases a buffer returned by WTSQuerySessionInformation.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pointer);

        /// <summary>
        /// Full path of the current log file. WriteToFile recomputes and overwrites it on every
        /// call from ProductName and the executing assembly's folder, so between calls it only
        /// holds the last path written.
        /// </summary>
        string Path = string.Empty;
        /// <summary>
        /// Edition label: "Viewer", "Host" or "Full", set once in the constructor. Memory checks,
        /// CPU relaunch choices, session handling and the log file name all branch on it, and any
        /// value other than "Host" logs to the viewer log file.
        /// </summary>
        string ProductName = string.Empty;
        public Service1()
        {
            // Must be true before the service starts for OnSessionChange to be called;
            // InitializeComponent sets it again, together with power and shutdown handling.
            CanHandleSessionChangeEvent = true;
            InitializeComponent();

           
             ProductName = string.Empty;
             // The entry assembly's full path decides the edition, so the same binary behaves
             // differently depending on the folder it is installed in.
             string location = System.Reflection.Assembly.GetEntryAssembly().Location.ToString();

            // Tested in order: a path containing the viewer install folder name gives "Viewer",
            // one containing the host folder name gives "Host", and any other path falls back to
            // "Full". A path containing both names counts as Viewer.
            if (location.Contains("RemotePC Viewer"))
            {
                ProductName = "Viewer";
            }
            else if (location.Contains("RemotePC Host"))
            {
                ProductName = "Host";
            }
            else
            {
                ProductName = "Full";
            }

            // ProductName is assigned before this first log call, so the line goes to the log file
            // that matches the detected edition.
            WriteToFile("ProductName [" + ProductName + "]");

        }
        /// <summary>
        /// Thread running CPUMonitor's endless loop. OnStart and OnStop abort it when it is alive,
        /// so restarting the service replaces the loop instead of adding a second one.
        /// </summary>
        Thread CPUMonitorThread;





        /// <summary>
        /// Handling onstart method
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            WriteToFile("Service is started");

            // Without this, a repeated OnStart with no OnStop in between would leave the old
            // monitor loop running alongside the new one.
            if (CPUMonitorThread?.IsAlive == true)
            {
                CPUMonitorThread.Abort();
            }

            CPUMonitorThread = new Thread(new ThreadStart(CPUMonitor));
            // Set before Start, because a thread's apartment state can only be chosen before it
            // runs.
            CPUMonitorThread.SetApartmentState(ApartmentState.STA);
            CPUMonitorThread.Start();
        }

        /// <summary>
        /// Method to monitor memory and cpu utilization of viewer
        /// </summary>
        private void CPUMonitor()
        {
            // One cycle runs a memory check, waits 5 minutes, runs a CPU check, waits 30 minutes,
            // forces a garbage collection and waits 2 minutes. Each check therefore repeats
            // roughly every 37 minutes plus the time the checks take. The loop ends only when the
            // thread is aborted.
            while (true)
            {
                WriteToFile("Memory Monitor is initiated");
                GetUIMemoryUsage();
                // 60000 * 5 ms = 300000 ms, which is five minutes.
                Thread.Sleep(60000 * 5);
                WriteToFile("CPU Monitor is initiated");
                GetUICPUusage();
                // 1800000 ms is 30 minutes; the 120000 ms wait below is 2 minutes.
                Thread.Sleep(1800000);
                // Collects only this service's own managed heap; it has no effect on the monitored
                // processes.
                System.GC.Collect();
                Thread.Sleep(120000);
            }
        }

        /// <summary>
        /// Method to get memory utilization
        /// </summary>
        private void GetUIMemoryUsage()
        {
            // One counter object serves every branch below, and each sample sets InstanceName to a
            // process name. "Working Set - Private" reports that process's private memory in
            // bytes.
            PerformanceCounter ramCounter = new PerformanceCounter();
            ramCounter.CategoryName = "Process";
            ramCounter.CounterName = "Working Set - Private";


            // Full and Host check one or two UI processes. Every other edition, in practice
            // Viewer, checks the viewer UI process in the final else.
            if (ProductName == "Full")
            {
                try
                {
                    ramCounter.InstanceName = "RemotePCUIU";
                    // NextValue returns bytes as a float. Convert.ToInt32 rounds it, and integer
                    // division by 1048576 (2^20) gives whole megabytes: 90000000 bytes becomes 85
                    // MB. A working set of 2 GiB or more overflows Int32 and throws into the outer
                    // catch, as does a missing instance.
                    int memory = (Convert.ToInt32(ramCounter.NextValue()) / 1048576);
                    WriteToFile("used memory [" + memory.ToString() + "]");
                    ramCounter.Close();
                    ramCounter.Dispose();

                    // The restart needs strictly more than 80 MB, so a reading of exactly 80
                    // leaves the process alone.
                    if (memory > 80)
                    {
                        IniFile inif = new IniFile("RPCSettings.ini");
                        // In the Full edition, RememberMe gates the restart. "1" or a missing or
                        // empty value allows it; any other value only logs and leaves the process
                        // running.
                        string RememberMe = inif.Read("RememberMe", "General Settings");

                        if (RememberMe == "1" || string.IsNullOrEmpty(RememberMe))
                        {
                            Process[] processes = Process.GetProcessesByName("RemotePCUIU");
                            // Only the first process with that name is killed and further
                            // instances are left alone. If none is found, the launch below still
                            // runs.
                            if (processes.Count() > 0) { processes[0].Kill(); }

                            string myPath = AppDomain.CurrentDomain.BaseDirectory;
                            try
                            {

                                // This inner handler covers only the launch, so a failure to start
                                // is logged under "GUMU", while a failure to kill falls to the
                                // outer handler.
                                ImpersonationUtils.LaunchAsCurrentUser("LFVSCPU", "RemotePCUIU.exe");
                                WriteToFile("Launched RemotePCUIU from MemoryUsage[" + myPath + "RemotePCUIU.exe]");

                            }
                            catch (Exception ex)
                            {
                                WriteToFile("GUMU [" + ex.ToString() + "]");

                            }
                        }
                        else
                        {
                            WriteToFile("RememberMe is untick, so not handling memeory case");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches counter, conversion and kill failures; this edition's memory check
                    // is then skipped until the next cycle.
                    WriteToFile(" E @ While killing UIU[" + ex.ToString() + "]");
                }
            }

            else if (ProductName == "Host")
            {
                // Unlike the Full branch, the Host edition restarts without consulting RememberMe.
                try
                {
                    ramCounter.InstanceName = "RemotePCUIU";
                    int memory = (Convert.ToInt32(ramCounter.NextValue()) / 1048576);
                    WriteToFile("used memory - RemotePCUIU [" + memory.ToString() + "]");
                    ramCounter.Close();
                    ramCounter.Dispose();

                    if (memory > 80)
                    {
                        Process[] processes = Process.GetProcessesByName("RemotePCUIU");
                        if (processes.Count() > 0) { processes[0].Kill(); }

                        string myPath = AppDomain.CurrentDomain.BaseDirectory;
                        try
                        {

                            ImpersonationUtils.LaunchAsCurrentUser("LFHSCPU", "RemotePCUIU.exe");
                            WriteToFile("Launched RemotePCUIU from MemoryUsage - Host[" + myPath + "RemotePCUIU.exe]");

                        }
                        catch (Exception ex)
                        {
                            WriteToFile("GUMU [" + ex.ToString() + "]");

                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToFile(" E @ While killing UIU[" + ex.ToString() + "]");
                }
                // Second, independent sample for the host UI process in its own try block, so a
                // failure on the first process does not skip it.
                try
                {
                    ramCounter.InstanceName = "RemotePCHostUI";
                    int memory = (Convert.ToInt32(ramCounter.NextValue()) / 1048576);
                    WriteToFile("used memory RemotePCHostUI[" + memory.ToString() + "]");
                    ramCounter.Close();
                    ramCounter.Dispose();

                    if (memory > 80)
                    {
                        Process[] processes = Process.GetProcessesByName("RemotePCHostUI");
                        if (processes.Count() > 0) { processes[0].Kill(); }

                        string myPath = AppDomain.CurrentDomain.BaseDirectory;
                        try
                        {

                            ImpersonationUtils.LaunchAsCurrentUser("LFHSCPU", "RemotePCHostUI.exe");
                            WriteToFile("Launched RemotePCHostUI from MemoryUsage - Host[" + myPath + "RemotePCHostUI.exe]");

                        }
                        catch (Exception ex)
                        {
                            WriteToFile("GUMU [" + ex.ToString() + "]");

                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToFile(" E @ While killing UIU[" + ex.ToString() + "]");
                }
            }


            else
            {
                // Viewer edition path. It applies the same 80 MB rule as Host, with no RememberMe
                // check, to the viewer UI process.
                try
                {
                    ramCounter.InstanceName = "RPCViewerUIU";
                      int memory = (Convert.ToInt32(ramCounter.NextValue()) / 1048576);
                    WriteToFile("used memory [" + memory.ToString() + "]");
                    ramCounter.Close();
                    ramCounter.Dispose();

                    if (memory > 80)
                    {
                        Process[] processes = Process.GetProcessesByName("RPCViewerUIU");
                        if (processes.Count() > 0) { processes[0].Kill(); }

                        string myPath = AppDomain.CurrentDomain.BaseDirectory;
                        try
                        {

                            ImpersonationUtils.LaunchAsCurrentUser("LFVSCPU", "RPCViewerUIU.exe");
                            WriteToFile("Launched RPCViewerUIU from MemoryUsage[" + myPath + "RPCViewerUIU.exe]");

                        }
                        catch (Exception ex)
                        {
                            WriteToFile("GUMU [" + ex.ToString() + "]");

                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToFile("E @ While killing UIU[" + ex.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Method to get cpu utilization 
        /// </summary>
        private void GetUICPUusage()
        {

            try
            {
                // Snapshot of all processes. The counters list below is built in the same order,
                // which is what lets index pair each counter with its process later.
                Process[] processes = Process.GetProcesses();
                List<PerformanceCounter> performanceCounters = new List<PerformanceCounter>();
                for (int i = 0; i < processes.Length; i++)
                {
                    // The counter instance is chosen by process name. When several processes share
                    // a name, performance counters call them "name", "name#1" and so on, so the
                    // plain name resolves to the first of them. If a process exits before its
                    // counter is set up, the exception ends the whole CPU check.
                    PerformanceCounter cpuCounter = new PerformanceCounter("Process", "% Processor Time", processes[i].ProcessName);
                    // "% Processor Time" is computed from the difference between two samples, so
                    // the first NextValue returns 0. This call only records the starting point.
                    cpuCounter.NextValue();
                    performanceCounters.Add(cpuCounter);
                }
                int index = 0;
                double value = 0;
                // The one-second pause is the measurement window: the second NextValue below
                // reports average CPU use over roughly this interval.
                System.Threading.Thread.Sleep(1000);
                // Every counter is walked, but only the two UI process names are sampled again.
                // index advances once per counter to stay aligned with processes.
                foreach (PerformanceCounter cpuCounter in performanceCounters)
                {

                    if (processes[index].ProcessName == "RemotePCUIU")
                    {
                        // The value is summed across all logical processors, so it can exceed 100
                        // on multi-core machines. For example, a raw 43.27 rounds to 43.3, which
                        // meets the threshold below.
                        value = Math.Round((double)cpuCounter.NextValue(), 1);
                        WriteToFile(processes[index].ProcessName + "       | CPU% [" + value + "]");
                        // 40 or more counts as a spike; this threshold is inclusive, unlike the
                        // strict memory threshold.
                        if (value >= 40)
                        {
                            IniFile inif = new IniFile("RPCSettings.ini");
                            string RememberMe = inif.Read("RememberMe", "General Settings");

                            // Same RememberMe rule as the memory check: "1" or a missing value
                            // allows the kill and relaunch.
                            if (RememberMe == "1" || string.IsNullOrEmpty(RememberMe))
                            {
                                // Kills the exact process that was sampled, not just the first one
                                // with that name. If Kill throws here, nothing catches it locally,
                                // and the outer handler ends the whole CPU check.
                                processes[index].Kill();
                                string mypath = System.AppDomain.CurrentDomain.BaseDirectory;
                                try
                                {
                                    // Every edition except Host, including Viewer, relaunches this
                                    // process with the same arguments as the Full edition.
                                    if (ProductName != "Host")
                                    {
                                        WriteToFile("FullSetup - GetUICPUusage[" + mypath + "RemotePCUIU.exe]");
                                        ImpersonationUtils.LaunchAsCurrentUser("LFVSCPU", "RemotePCUIU.exe");
                                    }
                                    else
                                    {
                                        WriteToFile("Host - GetUICPUusage[" + mypath + "RemotePCUIU.exe]");
                                        ImpersonationUtils.LaunchAsCurrentUser("LFHSCPU", "RemotePCUIU.exe");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteToFile("GUCU [" + ex.ToString() + "]");

                                }
                            }
                            else
                            {
                                WriteToFile("RM untick, so ignoring to relaunch eventhough cpu spike");
                            }
                        }
                    }

                    // The viewer UI process gets the same sample, threshold and RememberMe rule,
                    // and its relaunch does not depend on ProductName.
                    if (processes[index].ProcessName == "RPCViewerUIU")
                    {
                        value = Math.Round((double)cpuCounter.NextValue(), 1);
                        WriteToFile(processes[index].ProcessName + "       | CPU% [" + value + "]");
                        if (value >= 40)
                        {
                            IniFile inif = new IniFile("RPCSettings.ini");
                            string RememberMe = inif.Read("RememberMe", "General Settings");

                            if (RememberMe == "1" || string.IsNullOrEmpty(RememberMe))
                            {
                                processes[index].Kill();
                                string mypath = System.AppDomain.CurrentDomain.BaseDirectory;
                                try
                                {

                                    ImpersonationUtils.LaunchAsCurrentUser("LFVSCPU", "RPCViewerUIU.exe");
                                    WriteToFile("Launched RPCViewerUIU from GetUICPUusage[" + mypath + "RPCViewerUIU.exe]");

                                }
                                catch (Exception ex)
                                {
                                    WriteToFile("GUCU [" + ex.ToString() + "]");

                                }
                            }
                            else
                            {
                                WriteToFile("RM untick(viewer), so ignoring to relaunch eventhough cpu spike");
                            }

                        }
                    }
                    // Must run for every counter, sampled or not, or the pairing with processes
                    // would drift.
                    index = index + 1;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a process exiting between the snapshot and the creation
                // of its counter, skips the remaining checks for this cycle.
                WriteToFile("Exception @ GetUICPUusage [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Handling OnStop method
        /// </summary>
        protected override void OnStop()
        {
            // Thread.Abort raises ThreadAbortException inside the loop, usually while it sleeps,
            // and ends the loop before the stop is logged.
            if (CPUMonitorThread?.IsAlive == true)
            {
                CPUMonitorThread.Abort();
            }
            WriteToFile("Service is stopped ");
        }

        /// <summary>
        /// Appends one timestamped line to the edition's log under the common application data
        /// folder and trims the file once it passes 1 MB. Every exception is swallowed, so logging
        /// never fails a caller and a failed write leaves no trace. The file is opened and closed
        /// on each call, from both the monitor thread and service event callbacks.
        /// </summary>
        public void WriteToFile(string Message)
        {
            // Location of the executing assembly, e.g. C:\Program Files\AppDir\svc.exe. The
            // trailing-backslash trim changes only a path that ends in a separator.
            string appPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');

            // strip off the file name and just get the folder path ...
            string appPath1 = appPath.Substring(0, appPath.LastIndexOf('\\') + 1).TrimEnd('\\');

            // Continuing the example: the folder is C:\Program Files\AppDir, and folderName is its
            // last segment, AppDir.
            string folderName = appPath1.Substring(appPath1.LastIndexOf('\\') + 1);
          


            // Logs live in a ProgramData folder named after the install folder, e.g.
            // C:\ProgramData\AppDir\ViewerServiceLog.txt. That folder must already exist, because
            // StreamWriter does not create missing directories and the resulting exception is
            // swallowed.
            string progFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

            // Host writes HostSL.txt; Viewer, Full and an unset ProductName all share the viewer
            // log name.
            if (ProductName != "Host")
            {
                Path = progFilePath + "\\" + folderName + "\\ViewerServiceLog.txt";
            }
            else
            {
                Path = progFilePath + "\\" + folderName + "\\HostSL.txt";
            }


            string path = this.Path;

            try
            {
                StreamWriter sw = null;
                try
                {
                    // A missing file is created by StreamWriter. An existing one goes through the
                    // size check before it is opened for append.
                    if (!File.Exists(path))
                    {
                        sw = new StreamWriter(path);
                    }
                    else
                    {
                        // Keep only the last 512KB of the file if the filesize > 1MB
                        try
                        {
                            // FileShare.ReadWrite lets the trim go ahead while other handles have
                            // the file open. This stream is closed before AppendText opens its own
                            // writer.
                            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if (fs != null)
                                {
                                    // Only files larger than 1048576 bytes are trimmed, so the
                                    // file swings between 512 KB and just over 1 MB. For example,
                                    // a 1100000-byte file is cut to its last 524288 bytes.
                                    if (fs.Length > (1024 * 1024))
                                    {
                                        int BUFFER_SIZE = 512 * 1024; //512KB
                                        using (MemoryStream tempstream = new MemoryStream(BUFFER_SIZE))
                                        {
                                            // Seeking 524288 bytes back from the end is valid
                                            // because the length was just checked to exceed 1 MB.
                                            // The kept tail may start in the middle of a line.
                                            fs.Seek(-BUFFER_SIZE, System.IO.SeekOrigin.End);
                                            // read from the stream the tail of the file
                                            byte[] buffer = new byte[BUFFER_SIZE];
                                            // The tail goes through the memory stream and is
                                            // written back from offset 0 once the file has been
                                            // truncated to the buffer size.
                                            fs.Read(buffer, 0, BUFFER_SIZE);

                                            // keep the tail of the file in memory
                                            tempstream.Write(buffer, 0, BUFFER_SIZE);

                                            // seek the memory stream back to the beginning so we copy all
                                            // of the data written to it
                                            tempstream.Position = 0;

                                            // set the size of the outer stream
                                            fs.SetLength(BUFFER_SIZE);

                                            // set the write position of the filestream to the beginning
                                            fs.Position = 0;

                                            // write the temp stream to the file
                                            tempstream.CopyTo(fs);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                        // Reached whether or not the trim succeeded; a failed trim only leaves the
                        // file longer.
                        sw = File.AppendText(path);
                    }
                    // Stamp format is month-day-year, then a 12-hour clock time with milliseconds
                    // and an AM/PM marker.
                    sw.WriteLine("Data Time: " + DateTime.Now.ToString(@"MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + Message);
                }
                catch (Exception) { }
                // sw stays null when opening failed; closing it flushes the line written above.
                if (sw != null)
                {
                    sw.Close();
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Handling OnShutDown event of service
        /// </summary>
        protected override void OnShutdown()
        {
            // Called because CanShutdown is true in InitializeComponent. It stores
            // SystemShutdownRestart=1 under General Settings before handing over to the base
            // handler.
            WriteToFile("OnShutdown  : System restared /shutdown");
            IniFile inif = new IniFile("RPCSettings.ini");
            inif.Write("SystemShutdownRestart", "1", "General Settings");
            base.OnShutdown();
        }

        /// <summary>
        ///  Handling onpowerevent of service
        /// </summary>
        /// <param name="powerStatus"></param>
        /// <returns></returns>
        protected override bool OnPowerEvent(System.ServiceProcess.PowerBroadcastStatus powerStatus)
        {
            // Called for every power broadcast because CanHandlePowerEvent is true. Any status,
            // suspend or resume alike, sets the same SystemShutdownRestart flag as OnShutdown, and
            // the base class's answer is returned.
            WriteToFile("OnPowerEvent" + powerStatus.ToString());
            IniFile inif = new IniFile("RPCSettings.ini");
            inif.Write("SystemShutdownRestart", "1", "General Settings");
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Kill RPCShortcut module
        /// </summary>
        private void KillShortcutModule()
        {
            try
            {
                // Kills every process of the shortcut module by name, whatever its owner or
                // session; no match means nothing happens. The first failing Kill stops the loop
                // and is logged, leaving any later instances running.
                Process[] processes = Process.GetProcessesByName("RemotePCShortcut");

                foreach (Process item in processes)
                {
                    item.Kill();
                }

            }
            catch (Exception ex)
            {
                WriteToFile("E @ KillShortcutModule [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Handling OnSessionChanged event of service
        /// </summary>
        /// <param name="changeDescription"></param>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // Only lock, logoff, logon and unlock are handled specially. Every other reason, such
            // as a remote connect or disconnect, is only logged in the default case.
            switch (changeDescription.Reason)
            {
                case SessionChangeReason.SessionLock:
                    // GetUsername runs a WMI query on each call, so each of these log lines costs
                    // one query.
                    WriteToFile("Session Locked" + GetUsername());
                    break;
                case SessionChangeReason.SessionLogoff:
                    WriteToFile("Logged Off " + GetUsername());
                    break;
                // Logon and unlock share one path, so unlocking a running session repeats the
                // kills, launches and permission changes done at logon.
                case SessionChangeReason.SessionLogon:
                case SessionChangeReason.SessionUnlock:

                    WriteToFile("Unlocked [" + GetUsername() + "] Reason [" + changeDescription.Reason.ToString() + "]");
                    string processOwner = string.Empty;
                    string perfViewerOwner = string.Empty;
                    string coreViewerOwner = string.Empty;
                    string fileTransferOwner = string.Empty;
                    string dndConsoleOwner = string.Empty;
                    string utilityViewerOwner = string.Empty;
                    // Each flag receives the out result of its GetProcessOwner call below and is
                    // true when a matching process belongs to the console user. The owner strings
                    // are only logged.
                    bool LaunchUI = false;
                    bool LaunchPerfUIU = false;
                    bool LaunchCoreUIU = false;
                    bool LaunchFileUIU = false;
                    bool LaunchDNDUIU = false;
                    bool LaunchUtilityUIU = false;
                    try
                    {
                        // KillShortcutModule already catches its own exceptions, so this handler
                        // is a second guard.
                        KillShortcutModule();
                    }
                    catch (Exception)
                    {
                    }
                    if (ProductName == "Full")
                    {

                        // For each listed module, GetProcessOwner kills instances owned by anyone
                        // other than the console user and returns the owner of the last match.
                        // These calls all run before the relaunch below.
                        WriteToFile("Product : FullSetup");


                        //Getting processowner for viewer
                        processOwner = GetProcessOwner("RemotePCUIU.exe", out LaunchUI);
                        WriteToFile("ProcessOwner for UI [" + processOwner + "]");

                        //Getting processowner for Perf
                        perfViewerOwner = GetProcessOwner("RPCPerfViewer.exe", out LaunchPerfUIU);
                        WriteToFile("ProcessOwner for Perf [" + perfViewerOwner + "]");

                        //Getting processowner for the other viewer modules
                        coreViewerOwner = GetProcessOwner("RPCCoreViewer.exe", out LaunchCoreUIU);
                        WriteToFile("ProcessOwner for RPCCoreViewer [" + coreViewerOwner + "]");
                        fileTransferOwner = GetProcessOwner("ObbeZa.exe", out LaunchFileUIU);
                        WriteToFile("ProcessOwner for ObbeZa [" + fileTransferOwner + "]");
                        dndConsoleOwner = GetProcessOwner("RpcDND_Console.exe", out LaunchDNDUIU);
                        WriteToFile("ProcessOwner for RpcDND_Console.exe [" + dndConsoleOwner + "]");
                        utilityViewerOwner = GetProcessOwner("RPCUtilityViewer.exe", out LaunchUtilityUIU);
                        WriteToFile("ProcessOwner for RPCUtilityViewer.exe [" + utilityViewerOwner + "]");

                        string mypath = System.AppDomain.CurrentDomain.BaseDirectory;
                        try
                        {

                            IniFile inif = new IniFile("RPCSettings.ini");
                            string RememberMe = inif.Read("RememberMe", "General Settings");

                            // The Full edition launches only when RememberMe is "1" or missing and
                            // the start-with-Windows setting is anything other than "0", including
                            // missing.
                            if (RememberMe == "1" || string.IsNullOrEmpty(RememberMe))
                            {
                                string StartRPCWithWindows = string.Empty;
                                string processName = string.Empty;

                                StartRPCWithWindows = inif.Read("StartRPCWithWindows", "General Settings");
                                string SystemShutdownRestart = inif.Read("SystemShutdownRestart", "General Settings");

                                if (StartRPCWithWindows == "0")
                                {
                                    WriteToFile("Ignoring launching RemotePCUIU since start rpc windows unticked");
                                }
                                else
                                {
                                    // A launch failure is caught below and logged, and the
                                    // permission block after it runs either way.
                                    ImpersonationUtils.LaunchAsCurrentUser("LFVS", "RemotePCUIU.exe");
                                    WriteToFile("Launched RemotePCUIU [" + mypath + "RemotePCUIU.exe]");
                                }
                            }
                            else
                            {
                                WriteToFile("RM is 0, so not launching UI after SessionChanged");
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteToFile("LaunchAsCurrentUser [" + ex.ToString() + "]");

                        }

                        try
                        {

                            // The Full edition's grants draw on several ProgramData subfolders:
                            // the suite log from the viewer folder, settings from the two
                            // performance folders and the remaining data files from a further
                            // folder.
                            string progFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                            WriteToFile("ProgramDataPath1 [" + progFilePath + "]");
                            string FileOwner = string.Empty;
                            // Only this first path checks for a trailing separator on the
                            // ProgramData path. "C:\ProgramData" gets a "\" inserted, while
                            // "C:\ProgramData\" does not, which avoids a doubled separator.
                            if (progFilePath.EndsWith(@"\"))
                            {
                                FileOwner = progFilePath + @"RemotePC Viewer\RPCSuite.log";
                            }
                            else
                            {
                                FileOwner = progFilePath + @"\RemotePC Viewer\RPCSuite.log";
                            }
                            if (System.IO.File.Exists(FileOwner))
                            {
                                // Each grant is skipped when its file is missing.
                                // GrantFileAccessToAllUsers catches its own failures, so one
                                // failed grant does not stop the next.
                                GrantFileAccessToAllUsers(FileOwner);
                            }


                            string PerfFileOwner = progFilePath + @"\RemotePC Performance Host\settings.json";
                            if (System.IO.File.Exists(PerfFileOwner))
                            {
                                GrantFileAccessToAllUsers(PerfFileOwner);
                            }

                            string PerfViewerFileOwner = progFilePath + @"\RemotePC Performance Viewer\settings.json";
                            if (System.IO.File.Exists(PerfViewerFileOwner))
                            {
                                GrantFileAccessToAllUsers(PerfViewerFileOwner);
                            }

                            string PerfViewerProxyFileOwner = progFilePath + @"\RemotePC Performance Viewer\proxySettings.json";
                            if (System.IO.File.Exists(PerfViewerProxyFileOwner))
                            {
                                GrantFileAccessToAllUsers(PerfViewerProxyFileOwner);
                            }



                            string SettingsFileOwner = progFilePath + @"\RemotePC\HostDescRM.xml";
                            if (System.IO.File.Exists(SettingsFileOwner))
                            {
                                GrantFileAccessToAllUsers(SettingsFileOwner);

                            }

                            string HostDescriptionsFileOwner = progFilePath + @"\RemotePC\HostDescriptions.xml";
                            if (System.IO.File.Exists(HostDescriptionsFileOwner))
                            {
                                GrantFileAccessToAllUsers(HostDescriptionsFileOwner);

                            }

                            string StoredValuesFileOwner = progFilePath + @"\RemotePC\StoredValues.xml";
                            if (System.IO.File.Exists(StoredValuesFileOwner))
                            {
                                GrantFileAccessToAllUsers(StoredValuesFileOwner);

                            }

                            string DNDSettingsFileOwner = progFilePath + @"\RemotePC\RPCDNDSettings.xml";
                            if (System.IO.File.Exists(DNDSettingsFileOwner))
                            {
                                GrantFileAccessToAllUsers(DNDSettingsFileOwner);

                            }

                            string RPCSettingsFileOwner = progFilePath + @"\RemotePC\RPCSettings.ini";
                            if (System.IO.File.Exists(RPCSettingsFileOwner))
                            {
                                GrantFileAccessToAllUsers(RPCSettingsFileOwner);

                            }

                            string HostDescFileOwner = progFilePath + @"\RemotePC\HostDesc.ini";
                            if (System.IO.File.Exists(HostDescFileOwner))
                            {
                                GrantFileAccessToAllUsers(HostDescFileOwner);

                            }

                            string RPCConfigFileOwner = progFilePath + @"\RemotePC\RPCConfig.ini";
                            if (System.IO.File.Exists(RPCConfigFileOwner))
                            {
                                GrantFileAccessToAllUsers(RPCConfigFileOwner);

                            }


                        }
                        catch (Exception ex)
                        {
                            // Since each grant handles its own errors, this catch mainly sees
                            // failures from the path lookups and existence checks.
                            WriteToFile("Exception while setting permissions [" + ex.ToString() + "]");

                        }

                    }
                    else if (ProductName == "Host")
                    {

                        // Host edition: no RememberMe check. It grants permissions first and then
                        // chooses which UI to launch from the enterprise settings, and this branch
                        // has no try block of its own.
                        WriteToFile("Product : Host");
                        string progFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                        WriteToFile("Productname - Host [" + progFilePath + "]");

                        WriteToFile("ProgramDataPath1 [" + progFilePath + "]");
                        string FileOwner = string.Empty;
                        // Same trailing-separator guard as the Full edition, applied to the host
                        // folder's suite log.
                        if (progFilePath.EndsWith(@"\"))
                        {
                            FileOwner = progFilePath + @"RemotePC Host\RPCSuite.log";
                        }
                        else
                        {
                            FileOwner = progFilePath + @"\RemotePC Host\RPCSuite.log";
                        }
                        if (System.IO.File.Exists(FileOwner))
                        {
                            GrantFileAccessToAllUsers(FileOwner);
                        }

                        // The two performance folders are shared with the other editions; the
                        // remaining files come from the host folder.
                        string PerfFileOwner = progFilePath + @"\RemotePC Performance Host\settings.json";
                        if (System.IO.File.Exists(PerfFileOwner))
                        {
                            GrantFileAccessToAllUsers(PerfFileOwner);
                        }

                        string PerfViewerFileOwner = progFilePath + @"\RemotePC Performance Viewer\settings.json";
                        if (System.IO.File.Exists(PerfViewerFileOwner))
                        {
                            GrantFileAccessToAllUsers(PerfViewerFileOwner);
                        }

                        string PerfViewerProxyFileOwner = progFilePath + @"\RemotePC Performance Viewer\proxySettings.json";
                        if (System.IO.File.Exists(PerfViewerProxyFileOwner))
                        {
                            GrantFileAccessToAllUsers(PerfViewerProxyFileOwner);
                        }



                        string SettingsFileOwner = progFilePath + @"\RemotePC Host\HostDescRM.xml";
                        if (System.IO.File.Exists(SettingsFileOwner))
                        {
                            GrantFileAccessToAllUsers(SettingsFileOwner);

                        }

                        string HostDescriptionsFileOwner = progFilePath + @"\RemotePC Host\HostDescriptions.xml";
                        if (System.IO.File.Exists(HostDescriptionsFileOwner))
                        {
                            GrantFileAccessToAllUsers(HostDescriptionsFileOwner);

                        }

                        string StoredValuesFileOwner = progFilePath + @"\RemotePC Host\StoredValues.xml";
                        if (System.IO.File.Exists(StoredValuesFileOwner))
                        {
                            GrantFileAccessToAllUsers(StoredValuesFileOwner);

                        }

                        string DNDSettingsFileOwner = progFilePath + @"\RemotePC Host\RPCDNDSettings.xml";
                        if (System.IO.File.Exists(DNDSettingsFileOwner))
                        {
                            GrantFileAccessToAllUsers(DNDSettingsFileOwner);

                        }

                        string RPCSettingsFileOwner = progFilePath + @"\RemotePC Host\RPCSettings.ini";
                        if (System.IO.File.Exists(RPCSettingsFileOwner))
                        {
                            GrantFileAccessToAllUsers(RPCSettingsFileOwner);

                        }

                        string HostDescFileOwner = progFilePath + @"\RemotePC Host\HostDesc.ini";
                        if (System.IO.File.Exists(HostDescFileOwner))
                        {
                            GrantFileAccessToAllUsers(HostDescFileOwner);

                        }

                        string RPCConfigFileOwner = progFilePath + @"\RemotePC Host\RPCConfig.ini";
                        if (System.IO.File.Exists(RPCConfigFileOwner))
                        {
                            GrantFileAccessToAllUsers(RPCConfigFileOwner);

                        }




                        // HostUser and the deployment ID from the enterprise section are read from
                        // the same settings file. Trim makes a value of only spaces count as
                        // empty.
                        IniFile inif = new IniFile("RPCSettings.ini");
                        string HostUser = inif.Read("HostUser", "General Settings");
                        string EntDeployementID = inif.Read("DeployementID", "RPCEnterprise").Trim();
                        WriteToFile("HostUser [" + HostUser.ToString() + "]");
                        WriteToFile("EnterPrise_Deployment_ID [" + EntDeployementID.ToString() + "]");
                        // A non-empty deployment ID selects the enterprise path, which launches
                        // the general UI process. Otherwise the host UI process is launched unless
                        // HostUser is exactly "0".
                        if (!string.IsNullOrEmpty(EntDeployementID))
                        {
                            WriteToFile("Since deployementID is not null so launching entUI");
                            // GetProcessOwner runs just before each launch, so an instance owned
                            // by another user is killed first.
                            processOwner = GetProcessOwner("RemotePCUIU.exe", out LaunchUI);
                            ImpersonationUtils.LaunchAsCurrentUser("LFHS", "RemotePCUIU.exe");
                        }
                        else
                        {
                            // An empty or missing HostUser also passes this test, since it differs
                            // from "0".
                            if (HostUser != "0" || string.IsNullOrEmpty(HostUser))
                            {
                                WriteToFile("It's a regular host so launching HostUI");
                                processOwner = GetProcessOwner("RemotePCHostUI.exe", out LaunchUI);
                                ImpersonationUtils.LaunchAsCurrentUser("LFHS", "RemotePCHostUI.exe");
                            }
                        }


                    }

                    else
                    {

                        // Viewer edition: same sequence as Full (owner checks, gated launch,
                        // permission grants), but the launch targets the viewer UI process and
                        // most data files come from the viewer folder.
                        WriteToFile("Product : Viewer");
                        //Getting processowner for viewer
                        processOwner = GetProcessOwner("RPCViewerUIU.exe", out LaunchUI);
                        WriteToFile("ProcessOwner [" + processOwner + "]");

                        //Getting processowner for Perf
                        perfViewerOwner = GetProcessOwner("RPCPerfViewer.exe", out LaunchPerfUIU);
                        WriteToFile("ProcessOwner for Perf [" + perfViewerOwner + "]");

                        //Getting processowner for the other viewer modules
                        coreViewerOwner = GetProcessOwner("RPCCoreViewer.exe", out LaunchCoreUIU);
                        WriteToFile("ProcessOwner for RPCCoreViewer [" + coreViewerOwner + "]");
                        fileTransferOwner = GetProcessOwner("ObbeZa.exe", out LaunchFileUIU);
                        WriteToFile("ProcessOwner for ObbeZa [" + fileTransferOwner + "]");
                        dndConsoleOwner = GetProcessOwner("RpcDND_Console.exe", out LaunchDNDUIU);
                        WriteToFile("ProcessOwner for RpcDND_Console.exe [" + dndConsoleOwner + "]");
                        utilityViewerOwner = GetProcessOwner("RPCUtilityViewer.exe", out LaunchUtilityUIU);
                        WriteToFile("ProcessOwner for RPCUtilityViewer.exe [" + utilityViewerOwner + "]");

                        string mypath = System.AppDomain.CurrentDomain.BaseDirectory;
                        try
                        {

                            IniFile inif = new IniFile("RPCSettings.ini");
                            string RememberMe = inif.Read("RememberMe", "General Settings");

                            // Same gate as the Full edition: RememberMe "1" or missing, and the
                            // start-with-Windows setting not "0".
                            if (RememberMe == "1" || string.IsNullOrEmpty(RememberMe))
                            {
                                string processName = string.Empty;
                                string StartRPCWithWindows = inif.Read("StartRPCWithWindows", "General Settings");
                                if (StartRPCWithWindows == "0")
                                {
                                    WriteToFile("Ignoring launching RPCViewerUIU since start rpc windows unticked");
                                }
                                else
                                {
                                    ImpersonationUtils.LaunchAsCurrentUser("LFVS", "RPCViewerUIU.exe");
                                    WriteToFile("Launched RPCViewerUIU [" + mypath + "RPCViewerUIU.exe]");
                                }
                            }
                            else
                            {
                                WriteToFile("RM is 0, so not launching UI after SessionChanged");
                            }

                        }
                        catch (Exception ex)
                        {
                            WriteToFile("LaunchAsCurrentUser [" + ex.ToString() + "]");

                        }

                        // These grants sit outside any try block in this method;
                        // GrantFileAccessToAllUsers still catches its own failures.
                        string progFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                        WriteToFile("ProgramDataPath1 [" + progFilePath + "]");
                        string FileOwner = string.Empty;
                        // Here the suite log is looked for in a different folder from the one
                        // holding the data files below.
                        if (progFilePath.EndsWith(@"\"))
                        {
                            FileOwner = progFilePath + @"RemotePC\RPCSuite.log";
                        }
                        else
                        {
                            FileOwner = progFilePath + @"\RemotePC\RPCSuite.log";
                        }
                        if (System.IO.File.Exists(FileOwner))
                        {
                            GrantFileAccessToAllUsers(FileOwner);
                        }

                        string PerfFileOwner = progFilePath + @"\RemotePC Performance Host\settings.json";
                        if (System.IO.File.Exists(PerfFileOwner))
                        {
                            GrantFileAccessToAllUsers(PerfFileOwner);
                        }

                        string PerfViewerFileOwner = progFilePath + @"\RemotePC Performance Viewer\settings.json";
                        if (System.IO.File.Exists(PerfViewerFileOwner))
                        {
                            GrantFileAccessToAllUsers(PerfViewerFileOwner);
                        }

                        string PerfViewerProxyFileOwner = progFilePath + @"\RemotePC Performance Viewer\proxySettings.json";
                        if (System.IO.File.Exists(PerfViewerProxyFileOwner))
                        {
                            GrantFileAccessToAllUsers(PerfViewerProxyFileOwner);
                        }



                        string SettingsFileOwner = progFilePath + @"\RemotePC Viewer\HostDescRM.xml";
                        if (System.IO.File.Exists(SettingsFileOwner))
                        {
                            GrantFileAccessToAllUsers(SettingsFileOwner);

                        }

                        string HostDescriptionsFileOwner = progFilePath + @"\RemotePC Viewer\HostDescriptions.xml";
                        if (System.IO.File.Exists(HostDescriptionsFileOwner))
                        {
                            GrantFileAccessToAllUsers(HostDescriptionsFileOwner);

                        }

                        string StoredValuesFileOwner = progFilePath + @"\RemotePC Viewer\StoredValues.xml";
                        if (System.IO.File.Exists(StoredValuesFileOwner))
                        {
                            GrantFileAccessToAllUsers(StoredValuesFileOwner);

                        }

                        string DNDSettingsFileOwner = progFilePath + @"\RemotePC Viewer\RPCDNDSettings.xml";
                        if (System.IO.File.Exists(DNDSettingsFileOwner))
                        {
                            GrantFileAccessToAllUsers(DNDSettingsFileOwner);

                        }

                        string RPCSettingsFileOwner = progFilePath + @"\RemotePC Viewer\RPCSettings.ini";
                        if (System.IO.File.Exists(RPCSettingsFileOwner))
                        {
                            GrantFileAccessToAllUsers(RPCSettingsFileOwner);

                        }

                        string HostDescFileOwner = progFilePath + @"\RemotePC Viewer\HostDesc.ini";
                        if (System.IO.File.Exists(HostDescFileOwner))
                        {
                            GrantFileAccessToAllUsers(HostDescFileOwner);

                        }

                        string RPCConfigFileOwner = progFilePath + @"\RemotePC Viewer\RPCConfig.ini";
                        if (System.IO.File.Exists(RPCConfigFileOwner))
                        {
                            GrantFileAccessToAllUsers(RPCConfigFileOwner);

                        }
                    }
                    break;
                default:
                    WriteToFile("Default Reason [" + changeDescription.Reason.ToString() + "]");
                    break;
            }
            // The base handler runs after every reason, only once the logon and unlock work above
            // has finished.
            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        ///  method getting username
        /// </summary>
        /// <returns></returns>
        private string GetUsername()
        {
            // Fallback for when WMI succeeds but reports no console user. It is a bare name, not
            // "NT AUTHORITY\SYSTEM", so it does not trigger GetProcessOwner's SYSTEM rule.
            string username = "SYSTEM";

            try
            {
                // Specify the scope and query
                ManagementScope scope = new ManagementScope(@"\\.\root\cimv2");
                // Win32_ComputerSystem has one instance per machine. Its UserName is the console
                // user in DOMAIN\name form, and null when nobody is signed in at the console.
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");

                // Create a ManagementObjectSearcher
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // Get the logged-on user name of the computer
                        if (obj["UserName"] != null)
                        {
                            string usern = obj["UserName"].ToString();
                            WriteToFile("Domainusername [" + usern + "]");
                            if (!string.IsNullOrEmpty(usern))
                            {
                                // Only the part after the backslash is kept: "DOMAIN\name" gives
                                // "name". A value without a backslash splits into one element and
                                // leaves the result unchanged.
                                string[] UserN = usern.Split(new char[] { '\\' });
                                try
                                {
                                    if (UserN.Count() > 1)
                                    {
                                        WriteToFile("Domain Username " + obj["UserName"].ToString());
                                        WriteToFile("Username " + UserN[1].ToString());
                                        username = UserN[1].ToString();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteToFile("Ex @ Domainusername [" + ex.ToString() + "]");
                                }
                            }
                        }
                        else
                        {
                            WriteToFile("Username null");
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                WriteToFile("Ex @ getusername [" + ex.ToString() + "]");
                // If WMI fails, the result is the service's own account in DOMAIN\name form, such
                // as "NT AUTHORITY\SYSTEM" under LocalSystem, which GetProcessOwner treats as a
                // reason to kill.
                username = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                WriteToFile("Username @ Catch [" + username + "]");
            }
            return (username);
        }

        /// <summary>
        /// Method to get process owner of the process
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="LaunchUI"></param>
        /// <returns></returns>
        public string GetProcessOwner(string processName, out bool LaunchUI)
        {
            // Starts false and only ever turns true, so it ends true if any matching process
            // belongs to the console user.
            LaunchUI = false;
            string owner = string.Empty;
            try
            {
                string query = "Win32_Process";
                // Backslashes and double quotes are escaped for a WQL string literal, so a quote
                // in the name cannot end the Name="..." condition early. null becomes an empty
                // name.
                string escapedName = (processName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
                string where = "Name=\"" + escapedName + "\"";
                // Only Handle and ProcessId are fetched. Handle is the Win32_Process key that WMI
                // needs to call GetOwner on each result object.
                string[] properties = new string[] { "Handle", "ProcessId" };

                ObjectQuery oQuery = new SelectQuery(query, where, properties);

                using (ManagementObjectSearcher mgmt = new ManagementObjectSearcher(oQuery))
                using (ManagementObjectCollection moc = mgmt.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        object[] args = new object[2];
                        // GetOwner returns 0 on success and fills args with the user name, then
                        // the domain. A nonzero result, such as for a process that has exited or
                        // is denied, skips that process without killing it.
                        if (Convert.ToUInt32(mo.InvokeMethod("GetOwner", args)) == 0)
                        {
                            string ownerName = (string)args[0];
                            string ownerDomain = (string)args[1];
                            // ProcessId is a WMI uint32, so the unboxing cast to uint must match
                            // that type exactly.
                            uint processId = (uint)mo["ProcessId"];
                            owner = ownerName;
                            WriteToFile("processName [" + processName + "] processId[" + processId + "]");

                            string currentProfilename = string.Empty;

                            // The query runs again for every matching process, so many instances
                            // mean many WMI queries.
                            currentProfilename = GetUsername();
                            WriteToFile("user :" + ownerName + "  UserProfile :" + currentProfilename);

                            // Compares only bare user names, ignoring the domain: owner "other"
                            // against console user "name" kills the process. The SYSTEM test is
                            // true only when GetUsername fell back to the service identity, and
                            // then every match is killed.
                            if (currentProfilename != ownerName || currentProfilename == @"NT AUTHORITY\SYSTEM")
                            {
                                KillProcessByID(Convert.ToInt32(processId));
                            }
                            else
                            {
                                LaunchUI = true;
                                WriteToFile("LaunchUI true");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToFile(" Ex @ getProcessOwner [" + ex.ToString() + "]");
            }
            // Owner of the last matched process whose GetOwner succeeded, or empty when nothing
            // matched or the query failed.
            return owner;
        }

        /// <summary>
        /// Method to kill process by Process id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool KillProcessByID(int id, bool waitForExit = false)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that ID. The catch
                // below logs it and still reports true.
                using (Process process = Process.GetProcessById(id))
                {
                    if (process == null)
                    {
                        return false;
                    }

                    // A process that has already exited returns false without a kill attempt.
                    if (process.HasExited)
                    {
                        return false;
                    }

                    try
                    {
                        // A failed Kill returns true, the same as a successful one.
                        process.Kill();
                    }
                    catch (Exception)
                    {
                        // Process no longer exists, possibly another admin just killed it
                        return true;
                    }

                    // Without waitForExit, the method returns right after asking for termination;
                    // GetProcessOwner calls it that way.
                    if (waitForExit)
                    {
                        process.WaitForExit();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                WriteToFile(" Ex @ KillProcessByID [" + ex.ToString() + "]");
            }
            // Reached only through the outer catch, so lookup failures also report true.
            return true;
        }

        /// <summary>
        /// Method to grant access on file
        /// </summary>
        /// <param name="filePath"></param>
        private void GrantFileAccessToAllUsers(string filePath)
        {
            try
            {
                // DirectoryInfo is pointed at a file path; the security descriptor of that path is
                // read, changed and written back.
                var directoryInfo = new DirectoryInfo(filePath);
                var directorySecurity = directoryInfo.GetAccessControl();

                // Adds an allow rule for the world SID (Everyone) covering read, write, append,
                // delete, execute, attribute and extended-attribute access, read-permissions and
                // synchronize. It grants neither change-permissions nor take-ownership. The
                // inheritance flags reach child items only when the path is a directory.
                directorySecurity.AddAccessRule(new FileSystemAccessRule(
                    new System.Security.Principal.SecurityIdentifier(
                        System.Security.Principal.WellKnownSidType.WorldSid, null),
                        FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

                // Writing back needs the service account to hold change-permission rights on the
                // path. A denial is caught below and only its message is logged.
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception ex)
            {
                WriteToFile("Error granting file access to all users: " + filePath + " -> " + ex.Message);
            }
        }
    }
}
