/*
 * Runs the main window's background work: a CPU-usage sampler, a network monitor that shows or
 * closes an internet-error popup, and the launch of a performance viewer process with a named-pipe
 * link to it. CodecConnection starts the viewer, creates a new pipe client, subscribes
 * onMessageRecieved to it, and polls App.IsPerformancePipeConnectionSuccess, which it resets
 * before each attempt. onMessageRecieved turns each "status|id" pipe message into a
 * ConnectionProgressStatus, sets named global events keyed by machine ID, and updates matching
 * items in the host lists. The loops sleep and block, so they must run on worker threads, with UI
 * changes sent through the dispatcher.
 */
using System;
using GalviRio;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Web.Script.Serialization;
using System.Net;
using System.Net.Sockets;
using SocketNet = System.Net;
using Microsoft.Win32;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.IO.Ports;
using System.Web;
using System.Security.Cryptography;
using System.Windows.Automation;
using System.Threading.Tasks;
using System.IO.IsolatedStorage;
using System.Windows.Interop;
using System.Windows.Threading;
using ObriTo.Common;
using System.ServiceProcess;
using System.Reflection;
using System.IO.Pipes;
using System.Windows.Media.Animation;
using System.Security.Authentication;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;
using System.Windows.Ink;
using System.Windows.Media.TextFormatting;
using System.Reflection.Emit;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>        
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The flag is set for one timer interval only: the first tick clears AvoidMouseOverIssue
        /// and stops the timer, so it stays quiet until something restarts it.
        /// </summary>
        private void AvoidMouseOverIssuetimer_Tick(object sender, EventArgs e)
        {
            AvoidMouseOverIssue = false;
            AvoidMouseOverIssuetimer.Stop();
        }

        /// <summary>
        /// Never returns: it samples service CPU usage once, sleeps one hour (3,600,000 ms) and
        /// repeats. It must own a dedicated thread, because on the UI thread it would freeze the
        /// window.
        /// </summary>
        private void CPUMonitor()
        {
            while (true)
            {
                GetServiceCPUusage(null,null); // To measure CPU usage of Service
                Thread.Sleep(3600000); // 1 hour
                // A full collection runs after every pass, so each hourly sample is followed by a
                // forced GC.
                GC.Collect();
            }
        }

        
        /// <summary>
        /// Polls once per second and never returns unless an exception escapes the loop; the outer
        /// catch then ends the monitor silently. When the login flag is set, the check goes to
        /// IsConnectedtoInternet. Otherwise the inline error message is hidden and, if the WinINet
        /// check reports a connection, the popup window is closed.
        /// </summary>
        private void NetWorkMonitor()
        {
            try
            {
                // The ini object is created once, outside the loop, and read again on every pass.
                IniFile ini = new IniFile(@"RPCSettings.ini");
                
                while (true)
                {
                    // The comparison is exact and case-sensitive, so any value other than the
                    // lowercase "true" takes the not-logged-in branch.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        IsConnectedtoInternet(null, null);
                    }
                    else
                    {
                        // The message element belongs to the UI thread, so the change is sent
                        // through the dispatcher. Invoke blocks this loop until it finishes, and
                        // the null-conditional calls skip it when no Application or Dispatcher is
                        // available.
                        Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            if (this.InternetErrorMessage.Visibility == Visibility.Visible)
                            {
                                this.InternetErrorMessage.Visibility = Visibility.Hidden;
                            }
                        }));

                        int i;
                        // This writes the shared bInternet field; the out flags in i are not used.
                        bInternet = InternetGetConnectedState(out i, 0);
                        if (bInternet == true)
                        {
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                try
                                {
                                    // The popup is closed only while it is visible, and any
                                    // exception from closing it is swallowed inside the dispatcher
                                    // call so the loop keeps running.
                                    if (this.IEW != null)
                                    {
                                        if (this.IEW.IsVisible)
                                        {
                                            this.IEW.Close();
                                        }
                                    }
                                    else
                                    {
                                        this.IEW.Close();
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }));
                        }
                    }
                    // This one-second sleep sets the polling rate for both branches above.
                    System.Threading.Thread.Sleep(1000);
                    GC.Collect();
                }
            }
            catch (Exception) { }
        }
        

        /// <summary>
        /// Returns the WinINet connected state and, as a side effect, brings up or closes the
        /// internet-error popup. The local bInternet hides the field of the same name, so this
        /// method never changes the shared value that NetWorkMonitor writes.
        /// </summary>
        public bool IsNetWorkAvailable()
        {
            bool bInternet = false;
            int i;
            bInternet = InternetGetConnectedState(out i, 0);
            if (bInternet == false)
            {
                try
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {

                        // The first time the network is down, a new popup is created, centred,
                        // made topmost and shown. After that the same instance is reused: it is
                        // restored from minimized and brought forward instead of being created
                        // again.
                        if (this.IEW == null)
                        {
                            this.IEW = new InternetErrorWindow(this);
                            this.IEW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            this.IEW.Topmost = true;
                            this.IEW.Show();
                            RPCSuiteLog.WriteLogFile("network popup showed");
                        }
                        else
                        {
                            this.IEW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            this.IEW.WindowState = WindowState.Normal;
                            this.IEW.Activate();
                            this.IEW.Topmost = true;  // important
                            this.IEW.Focus();         // important
                            RPCSuiteLog.WriteLogFile("network popup activated");
                        }
                    }));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ Opening internet window [" + ex.ToString() + "]");
                }
            }
            else
            {
                try
                {
                    // Once online, the popup is closed only if it exists and is visible; a popup
                    // that was never created is left as it is.
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.IEW != null)
                        {
                            if (this.IEW.IsVisible)
                            {
                                this.IEW.Close();
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ Closing internet window [" + ex.ToString() + "]");
                }
            }
            // The popup is handled through the dispatcher first, so callers get the result only
            // after the window has been shown or closed.
            return bInternet;
        }

        /// <summary>
        /// 46654 - Access Password Recovery for the test ID
        /// </summary>
        private void RecoveryAccessPasswordForVelvonor()
        {
            // Runs once and writes a setting only when both conditions hold; any exception is
            // logged and the method returns normally.
            try
            {
                IniFile iniTool = new IniFile(@"RPCSettings.ini");
                // Only a machine whose General Settings ID equals one fixed value, and which has
                // no RPCConfig.ini under App.dataPath, is affected. Any other machine, or one with
                // that file, is left untouched.
                if (iniTool.Read("ID", "General Settings").Trim() == "6C946667BA51" && (File.Exists(App.dataPath + @"\RPCConfig.ini") == false))
                {
                    // The fixed password literal is encrypted with AesHostKeyEncrypt before it is
                    // stored, so the ini file holds only the protected form under RegSettings.
                    string ProtectedAccessPassword = RPCRegitryAPIs.AesHostKeyEncrypt("test");
                    iniTool.Write("Access Password", ProtectedAccessPassword, "RegSettings"); // 64656  AES - encryption
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RAP [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Only when App.ProductName equals the fixed product name, this starts a thread-pool timer
        /// that fires at once and then every 20 seconds. The timer is stored in the timer field,
        /// replacing any earlier reference.
        /// </summary>
        private void RetryPnoUpdateThread()
        {
            if ("RemotePC" == App.ProductName)
            {
                try
                {
                    TimeSpan startTimeSpan = TimeSpan.Zero;
                    TimeSpan periodTimeSpan = TimeSpan.FromSeconds(20);

                    // Callbacks run on thread-pool threads, and a slow RetryPnoUpdate does not
                    // delay the next tick, so two callbacks can overlap. The lambda itself never
                    // changes RetryCounter.
                    timer = new System.Threading.Timer((e) => // 66475
                    {
                        // For example, with RetryCounter from 0 to 9 each tick retries; once it
                        // reaches 10, the next tick calls HDPnoUpdate and disposes the timer.
                        if (RetryCounter < 10)
                        {
                            try
                            {
                                RetryPnoUpdate();
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ RetryPnoUpdate [" + ex.ToString() + "]");
                            }
                        }
                        else
                        {
                            HDPnoUpdate();
                            // Disposing ends the periodic schedule, so HDPnoUpdate is normally
                            // reached once per timer.
                            this.timer.Dispose();
                        }
                    }, null, startTimeSpan, periodTimeSpan);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Timer for pnoUpdate [" + ex.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Makes up to five attempts to bring up the performance viewer and connect its pipe. Each
        /// attempt checks the login flag, kills any viewer started with the integration arguments,
        /// launches a new one, builds a fresh pipe client and waits about eleven seconds for the
        /// success flag. It exits on success, on logout, on a failed launch or after the fifth pipe
        /// failure. It blocks for minutes at a time, so it needs its own thread.
        /// </summary>
        public void CodecConnection()
        {
            try
            {
                int retryCountPipe = 0;
                while (true)
                {
                    // The login flag is checked again at the start of every attempt, so logging
                    // out between retries stops the loop before another launch.
                    if (ini.Read("Login", "DesktopIconClick") != "true")
                    {
                        return;
                    }
                    // Clearing the flag before the launch makes the poll below wait for this
                    // attempt's connection, not report one left over from an earlier pipe.
                    App.IsPerformancePipeConnectionSuccess = false;
                    KillPerfViewerIfRunning();
                    int retries = 0;
                    bool launchStatus = false;

                    // The launch loop first waits for the executable to appear. retries goes up
                    // before each check, so a missing file sleeps 30 s on checks 1 to 10 (five
                    // minutes in all) and breaks on check 11, leaving launchStatus false.
                    while (true)
                    {
                        retries++;
                        if (!File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"))
                        {
                            if (retries > 10)
                            {
                                break;
                            }
                            RPCSuiteLog.WriteLogFile("CodecConnection Lauch Fail case 2: " + retries);
                            Thread.Sleep(30000);
                            continue;
                        }
                        try
                        {
                            Task PerfLaunchTask = null;
                            CancellationTokenSource tokenSource = null;
                            try
                            {
                                tokenSource = new CancellationTokenSource();
                                CancellationToken taskToken = tokenSource.Token;

                                // Process.Start runs in a separate task so this thread waits at
                                // most five seconds for it. Cancel is requested only when the task
                                // is still in the Running state after that wait.
                                PerfLaunchTask = new Task(PerfViewerLaunch, taskToken);
                                PerfLaunchTask.Start();
                                // If the task faults within the five seconds, Wait throws an
                                // AggregateException. The inner catch logs it, launchStatus stays
                                // false and the method returns below.
                                PerfLaunchTask.Wait(5000); //5 sec

                                if (PerfLaunchTask != null && PerfLaunchTask.Status == TaskStatus.Running)
                                {
                                    tokenSource.Cancel();
                                }
                                // launchStatus becomes true whenever the wait did not throw,
                                // including when the task was still running after five seconds.
                                launchStatus = true;
                                RPCSuiteLog.WriteLogFile("CodecConnection Lauch Sucess");
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ CodecConnection - PerfLaunchTask [" + ex.ToString());
                            }
                            // After one launch attempt the loop always ends. The outer catch, with
                            // its 10-second retry up to retries > 5, handles only exceptions
                            // thrown outside the inner try.
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ CodecConnection Lauch Part [" + ex.ToString() + "]");
                            if (retries > 5)
                            {
                                break;
                            }
                            RPCSuiteLog.WriteLogFile("CodecConnection Lauch Fail case 1: " + retries);
                            Thread.Sleep(10000);
                        }
                    }

                    // Without a successful launch the pipe steps are skipped and the method
                    // returns, ending all further attempts.
                    if (!launchStatus)
                    {
                        return;
                    }

                    RPCSuiteLog.WriteLogFile("CodecConnection Lauch Pipe Start");

                    try
                    {
                        // Any earlier pipe is closed before it is replaced. Exceptions are
                        // ignored, including the one raised when pipeClient has not been created
                        // yet.
                        pipeClient.closePipe();
                    }
                    catch (Exception) { }
                    pipeClient = new RPCPerformancePipe();
                    pipeClient.Start();
                    // The handler is attached to the new pipe instance, so messages from this
                    // attempt's pipe reach onMessageRecieved.
                    pipeClient.MessageNotify += onMessageRecieved;
                    // Makes sure the window has a native handle before the wait below.
                    getHandle();
                    int retryCount = 0;
                    // Polls once per second. retryCount reaches 11 after the eleventh sleep and
                    // the loop breaks, so the wait lasts about eleven seconds.
                    while ((!App.IsPerformancePipeConnectionSuccess))
                    {
                        System.Threading.Thread.Sleep(1000);
                        retryCount++;
                        if (retryCount > 10)
                        {
                            RPCSuiteLog.WriteLogFile("Pipe Connection not succeded so breaking from retry");
                            break;
                        }
                    }
                    // A connected pipe ends the outer loop and leaves pipeClient subscribed and
                    // open.
                    if (App.IsPerformancePipeConnectionSuccess)
                    {
                        break;
                    }

                    try
                    {
                        // A pipe that failed to connect is closed before the next attempt creates
                        // another one.
                        pipeClient.closePipe();
                    }
                    catch (Exception) { }

                    RPCSuiteLog.WriteLogFile("Pipe Connection not succeded so retrying again");
                    // The wait after a failure grows by 10 s each time: 10, 20, 30 and 40 seconds
                    // after failures one to four. The fifth failure breaks without sleeping, so
                    // the five attempts include 100 seconds of back-off.
                    retryCountPipe++;

                    if (retryCountPipe >= 5)
                    {
                        RPCSuiteLog.WriteLogFile("All posibilities are closed, we cannot do anything.");
                        break;
                    }
                    Thread.Sleep(retryCountPipe * 10000);

                }

                RPCSuiteLog.WriteLogFile("CodecConnection Lauch Pipe End");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CodecConnection(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Only RPCPerfViewer processes whose arguments exactly match the integration string are
        /// stopped; instances started with other arguments keep running. Each match is first asked
        /// to close its main window and is killed if CloseMainWindow returns false.
        /// </summary>
        private void KillPerfViewerIfRunning()
        {
            try
            {
                var procs = Process.GetProcessesByName("RPCPerfViewer");
                foreach (var proc in procs)
                {
                    // This literal must stay character-for-character the same as CodecArguments in
                    // PerfViewerLaunch, including the double space, or no running viewer will ever
                    // match.
                    if (GetCommandLineArgsForPerfViewer(proc) == "integrationMode=true xPos=50 yPos=500  integrationLevel=1")
                    {
                        if (!proc.CloseMainWindow())
                        {
                            proc.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ KillPerfViewerIfRunning : " + ex.ToString());
            }
        }

        /// <summary>
        /// The task body for CodecConnection: it starts the viewer executable with the integration
        /// arguments and logs before and after. The path is joined straight onto App.InstallPath,
        /// so InstallPath must end with a path separator.
        /// </summary>
        private void PerfViewerLaunch()
        {
            // KillPerfViewerIfRunning finds earlier instances by comparing against this exact
            // string.
            string CodecArguments = "integrationMode=true xPos=50 yPos=500  integrationLevel=1";
            RPCSuiteLog.WriteLogFile("RPCPerfViewer exe path [" + App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe]");
            ProcessStartInfo info = new ProcessStartInfo(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe", CodecArguments);
            RPCSuiteLog.WriteLogFile("CodecConnection Lauch before");
            Process.Start(info);
            RPCSuiteLog.WriteLogFile("CodecConnection Lauch after");
        }

        /// <summary>
        /// Takes the process command line, removes the full executable path and every double quote,
        /// then trims, leaving just the arguments. For example, a quoted
        /// "&lt;InstallPath&gt;RemotePerformance...\RPCPerfViewer.exe" followed by the arguments
        /// becomes "integrationMode=true xPos=50 yPos=500  integrationLevel=1".
        /// </summary>
        private string GetCommandLineArgsForPerfViewer(Process process)
        {
            try
            {
                // Replace is case-sensitive, so if the stored path differs in letter case from
                // App.InstallPath the path stays in the result and the comparison fails.
                return ExtractCommandLineFromWin32(process).Replace(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe", "").Replace("\"", "").Trim();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetCommandLineArgsForPerfViewer : " + ex.ToString());
            }
            // On any exception the result is empty, which never matches the integration arguments,
            // so that process is not killed.
            return string.Empty;
        }

        private void CloseShortcutServerConnection()
        {
            try
            {
                // Abort is called only on a thread that exists and is still alive; a thread that
                // has already finished is left alone.
                if (ShortCutServerThread != null && ShortCutServerThread.IsAlive)
                {
                    ShortCutServerThread.Abort();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ CloseShortcutServerConnection [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Teardown order: abort the connection thread so it cannot relaunch or reconnect, ask the
        /// viewer through the pipe to exit, wait 100 ms, kill any viewer still running with the
        /// integration arguments, then abort again if the thread is still alive.
        /// </summary>
        private void CloseCodecConnection()
        {
            try
            {
                if (CodecConnectionThread != null && CodecConnectionThread.IsAlive)
                {
                    CodecConnectionThread.Abort();
                }
                // If ExitApplication throws, the rest of the block, including the kill step, is
                // skipped and the exception is only logged.
                pipeClient.ExitApplication();

                System.Threading.Thread.Sleep(100);
                KillPerfViewerIfRunning();
                if ((CodecConnectionThread != null) && (CodecConnectionThread.IsAlive))
                {
                    CodecConnectionThread.Abort();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseCodecConnection(): " + ex.ToString());
            }
        }
        /// <summary>
        /// Messages have the form "status|id". The first field is parsed as a
        /// ConnectionProgressStatus name and the second, if present, is the machine ID; for example
        /// "Connecting|ABC" gives Connecting for "ABC". Most cases set a named global event ending
        /// in that ID for the shortcut module and update matching host items; a missing or failing
        /// event kills the shortcut module for that ID.
        /// </summary>
        private void onMessageRecieved(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    RPCSuiteLog.WriteLogFile("onMessageRecieved Codec - empty string received");
                    return;
                }
                string[] arStr = message.Split('|');
                string machineId = string.Empty;
                // A message with no separator gives an empty machine ID, so event names end with
                // nothing and no host item matches unless its MachineID is empty.
                if (arStr.Length > 1)
                {
                    machineId = arStr[1];
                }
                // Enum.Parse is case-sensitive here and also accepts numeric strings. An unknown
                // name throws ArgumentException, which the outer catch logs, and the message is
                // dropped.
                ConnectionProgressStatus currentProgress = (ConnectionProgressStatus)Enum.Parse(typeof(ConnectionProgressStatus), arStr[0]);
                RPCSuiteLog.WriteLogFile("onMessageRecieved Codec, MAC ID: " + machineId + ", status Type: " + currentProgress.ToString() + ", protocol : " + arStr[0]);
                switch (currentProgress)
                {
                    case ConnectionProgressStatus.Connecting:
                        try
                        {
                            // Each event name is the status prefix joined to the machine ID, so
                            // the listener must build exactly the same string. In this case a null
                            // handle is simply skipped; only an exception kills the shortcut
                            // module.
                            EventWaitHandle MyEvent = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\Connecting" + machineId);
                            if (MyEvent != null)
                                MyEvent.Set();
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ Connecting so closing stm [" + ex.ToString() + "]");
                            KillShortcutModule(machineId);
                        }
                        // ToList takes a snapshot, so the loop works on a copy of the collection's
                        // item list while it changes the items' properties. Matching uses exact,
                        // case-sensitive string Equals.
                        var temp = Ent_ObsColGrpHostListData.ToList();
                        temp.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.Connecting.ToString();
                                // The hint reads "Connecting...", a line break, the short machine
                                // ID, a dash and the IP address.
                                heldItem.tbBtnHint = "Connecting...\n" + MachineInfoUtilities.GetShortMacid(machineId) + " - " + heldItem.IPAddress;
                                //Codec killed during Connecting phase and HAWAPI status 3 switch does not happens
                                //below fix to handle this case
                                heldItem.ShowCancelButton = Visibility.Visible;
                            }
                        });
                        break;
                    case ConnectionProgressStatus.Authenticating:
                        try
                        {
                            // From here on, a null event handle is treated like a failure and the
                            // shortcut module for this machine is killed.
                            EventWaitHandle MyEvent = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\Authenticating" + machineId);
                            if (MyEvent != null)
                                MyEvent.Set();
                            else
                            {
                                RPCSuiteLog.WriteLogFile("AuthenticatingEvent is null,so closing stm");
                                KillShortcutModule(machineId);
                            }
                        }
                        catch (Exception)
                        {
                            KillShortcutModule(machineId);
                        }
                        var temp1 = Ent_ObsColGrpHostListData.ToList();
                        temp1.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.Authenticating.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                // At the Authenticating stage the hint already uses the
                                // "Connected..." text, together with the new state image.
                                heldItem.tbBtnHint = "Connected...\n" + MachineInfoUtilities.GetShortMacid(machineId) + " - " + heldItem.IPAddress;
                            }
                        });
                        break;
                    // Both cancellation statuses share one handler: they set the
                    // AuthenticationCancelled event and put the hint back to unit name and IP.
                    case ConnectionProgressStatus.AuthenticationCancelled:
                    case ConnectionProgressStatus.FTAuthCancelled:
                        try
                        {
                            EventWaitHandle MyEvent = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\AuthenticationCancelled" + machineId);
                            if (MyEvent != null)
                                MyEvent.Set();
                            else
                            {
                                RPCSuiteLog.WriteLogFile("AuthenticationCancelledEvent is null,so closing stm");
                                KillShortcutModule(machineId);
                            }
                        }
                        catch (Exception)
                        {
                            KillShortcutModule(machineId);
                        }
                        var temp2 = Ent_ObsColGrpHostListData.ToList();
                        temp2.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.AuthenticationCancelled.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                heldItem.tbBtnHint = heldItem.UnitName + "\n" + heldItem.IPAddress;
                            }
                        });
                        break;
                    case ConnectionProgressStatus.WaitingforthePermission:
                        try
                        {
                            EventWaitHandle MyEvent = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\WaitingforthePermission" + machineId);
                            if (MyEvent != null)
                            {
                                MyEvent.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("WaitForPermissionEvent is null,so closing stm");
                                KillShortcutModule(machineId);
                            }
                        }
                        catch (Exception)
                        {
                            KillShortcutModule(machineId);
                        }
                        var temp3 = Ent_ObsColGrpHostListData.ToList();
                        temp3.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                // The status enum value and the view state value have different
                                // names here (WaitingforthePermission and WaitingForPermission);
                                // each one is used where its own enum is needed.
                                heldItem.ConnectionState = RemoteViewConnectionStatus.WaitingForPermission.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                heldItem.tbBtnHint = "Waiting for the permission...\n" + MachineInfoUtilities.GetShortMacid(machineId) + " - " + heldItem.IPAddress;
                            }
                        });
                        break;
                    case ConnectionProgressStatus.PermissionDenied:
                        try
                        {
                            // Both handles are fetched before either is set. Each missing one
                            // calls KillShortcutModule separately, so with both missing the kill
                            // runs twice for the same ID.
                            EventWaitHandle MyEventforAutoDecline = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\WaitingfortheDecline" + machineId);
                            EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + machineId);
                            if (MyEventForCloseShortCut != null)
                            {
                                MyEventForCloseShortCut.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null,so closing stm");
                                KillShortcutModule(machineId);
                            }
                            if (MyEventforAutoDecline != null)
                            {
                                MyEventforAutoDecline.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("AutoDeclineEvent is null,so closing stm");
                                KillShortcutModule(machineId);
                            }
                        }
                        catch (Exception)
                        {
                            KillShortcutModule(machineId);
                        }
                        var temp4 = Ent_ObsColGrpHostListData.ToList();
                        temp4.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.Declined.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                heldItem.tbBtnHint = "Connection declined...\n" + MachineInfoUtilities.GetShortMacid(machineId) + " - " + heldItem.IPAddress;
                            }
                        });
                        // The Declined state is shown for five seconds and then reset to Default;
                        // the handler does not return until this sleep ends.
                        Thread.Sleep(5000);
                        var temp44 = Ent_ObsColGrpHostListData.ToList();
                        temp44.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.Default.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                heldItem.tbBtnHint = heldItem.UnitName + "\n" + heldItem.IPAddress;
                            }
                        });
                        break;

                    case ConnectionProgressStatus.ConnectionSuccess:
                        try
                        {
                            // Success is signalled through the event named with the Authenticated
                            // prefix. The item becomes Connected only after a 500 ms pause.
                            EventWaitHandle MyEvent = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\Authenticated" + machineId);
                            if (MyEvent != null)
                                MyEvent.Set();
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null,so closing stm [" + machineId + "]");
                                KillShortcutModule(machineId);
                            }
                        }
                        catch (Exception)
                        {
                            KillShortcutModule(machineId);
                        }
                        Thread.Sleep(500);
                        var temp5 = Ent_ObsColGrpHostListData.ToList();
                        temp5.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.Connected.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                heldItem.tbBtnHint = "Connected...\n" + MachineInfoUtilities.GetShortMacid(machineId) + " - " + heldItem.IPAddress;
                            }
                        });
                        break;
                    case ConnectionProgressStatus.CodecClosed:
                        try
                        {
                            // Unlike the other cases, this opens or creates the named manual-reset
                            // event directly, sets it and then kills the shortcut module whether
                            // or not anything was waiting. Any exception is ignored.
                            EventWaitHandle MyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\CodecClosed" + machineId);
                            MyEvent.Set();
                            KillShortcutModule(machineId);
                            RPCSuiteLog.WriteLogFile("Codec closed, so shortcut closed");
                        }
                        catch (Exception)
                        {
                        }
                        var temp6 = Ent_ObsColGrpHostListData.ToList();
                        temp6.ForEach((heldItem) =>
                        {
                            if (heldItem.MachineID.Equals(machineId))
                            {
                                heldItem.ConnectionState = RemoteViewConnectionStatus.Default.ToString();
                                heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                heldItem.tbBtnHint = heldItem.UnitName + "\n" + heldItem.IPAddress;
                            }
                        });
                        break;
                    // The host item is updated before the close-shortcut event is set. The same
                    // order applies to FTUClosed below.
                    case ConnectionProgressStatus.FTUStarted: // FTU Codec
                        {
                            var temp7 = Ent_ObsColGrpHostListData.ToList();
                            temp7.ForEach((heldItem) =>
                            {
                                if (heldItem.MachineID.Equals(machineId))
                                {
                                    heldItem.ConnectionState = RemoteViewConnectionStatus.FTUStarted.ToString();
                                    heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                    heldItem.tbBtnHint = "Connected...\n" + MachineInfoUtilities.GetShortMacid(machineId) + " - " + heldItem.IPAddress;
                                }
                            });
                            EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + machineId);
                            if (MyEventForCloseShortCut != null)
                            {
                                MyEventForCloseShortCut.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null,so closing stm [" + machineId + "]");
                                KillShortcutModule(machineId);
                            }
                            break;
                        }
                    case ConnectionProgressStatus.FTUClosed:// FTU Codec
                        {
                            // The name temp7 is reused safely because each case body has its own
                            // braces and scope.
                            var temp7 = Ent_ObsColGrpHostListData.ToList();
                            temp7.ForEach((heldItem) =>
                            {
                                if (heldItem.MachineID.Equals(machineId))
                                {
                                    heldItem.ConnectionState = RemoteViewConnectionStatus.FTUClosed.ToString();
                                    heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                    heldItem.tbBtnHint = heldItem.UnitName + "\n" + heldItem.IPAddress;
                                }
                            });
                            EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + machineId);
                            if (MyEventForCloseShortCut != null)
                            {
                                MyEventForCloseShortCut.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null,so closing stm - FTUClosed [" + machineId + "]");
                                KillShortcutModule(machineId);
                            }
                            break;
                        }
                    // An invalid token sets both the AuthenticationCancelled and the
                    // close-shortcut events for the machine. The host list is not updated in this
                    // case.
                    case ConnectionProgressStatus.InvalidToken:
                        try
                        {
                            EventWaitHandle MyEventAuthenticationCancelled = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\AuthenticationCancelled" + machineId);
                            if (MyEventAuthenticationCancelled != null)
                            {
                                MyEventAuthenticationCancelled.Set();
                            }
                            else
                            {
                                KillShortcutModule(machineId);
                                RPCSuiteLog.WriteLogFile("AuthenticationCancelledEvent is null - InvalidToken, so closing smt");
                            }
                            EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + machineId);
                            if (MyEventForCloseShortCut != null)
                            {
                                MyEventForCloseShortCut.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null - InvalidToken, so closing smt");
                                KillShortcutModule(machineId);
                            }
                        }
                        catch (Exception)
                        {
                            KillShortcutModule(machineId);
                        }
                        RPCSuiteLog.WriteLogFile("Received 1016 for Password Change from Performance Viewer - Ignore");
                        break;

                    // Each of these statuses hands the machine to SwitchToClassicConnection on a
                    // new STA thread, so this handler returns at once while the switch waits for
                    // the host for up to about 22 seconds.
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:
                    case ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular:
                        try
                        {
                            RPCSuiteLog.WriteLogFile("@@@@ SwitchToClassicConnection [" + machineId + "]");
                            Thread SwitchClassicThread = new Thread(() => SwitchToClassicConnection(machineId));
                            SwitchClassicThread.SetApartmentState(ApartmentState.STA);
                            SwitchClassicThread.Start();
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Ex @ SwitchClassicThread [" + ex.ToString() + "]");
                        }
                        break;

                    case ConnectionProgressStatus.FTUErrorLogOffState:
                        {
                            RPCSuiteLog.WriteLogFile("Recieved FTUErrorLogOffState event - closing smt");
                            EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + machineId);
                            if (MyEventForCloseShortCut != null)
                            {
                                MyEventForCloseShortCut.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null - Codecpercentage, so closing smt");
                                KillShortcutModule(machineId);
                            }
                            break;
                        }

                    // These statuses only release the shortcut module through its close event, or
                    // kill it when that event is missing.
                    case ConnectionProgressStatus.PreviousConnectionRequestInProgress:
                    case ConnectionProgressStatus.PreviousHostConnectionExits:
                    case ConnectionProgressStatus.HostConnectionRequestReceived:
                    case ConnectionProgressStatus.PreviousFTRequestInProgress:
                    case ConnectionProgressStatus.FTInSession:
                    case ConnectionProgressStatus.PreviousChatRequestInProgress:
                    case ConnectionProgressStatus.SendErrorReportStarted:
                    case ConnectionProgressStatus.PreviousErrorReportRequestInProgress:
                    case ConnectionProgressStatus.Codecnoerrorreportstoupload:
                    case ConnectionProgressStatus.CodecErrorreportsendingfailed:
                    case ConnectionProgressStatus.Codecpercentage:
                        {
                            EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + machineId);
                            if (MyEventForCloseShortCut != null)
                            {
                                MyEventForCloseShortCut.Set();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null - Codecpercentage, so closing smt");
                                KillShortcutModule(machineId);
                            }
                            break;
                        }
                    // For this status the second field is a file path, not a machine ID. It is
                    // stored in SendErrorReportPerformanceViewerPath before the fixed-name event
                    // is set, so a waiter sees the path once it is signalled.
                    case ConnectionProgressStatus.Codecuploadpath:
                        try
                        {
                            SendErrorReportPerformanceViewerPath = machineId;
                            try
                            {
                                // The event name has no machine suffix, so a single listener
                                // covers every machine. The constructor opens the event if it
                                // exists and creates it otherwise.
                                EventWaitHandle MyEventForCloseShortCut = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCSendErrorReportPerformanceViewer");
                                MyEventForCloseShortCut.Set();
                            }
                            catch (Exception ex) { 
                                RPCSuiteLog.WriteLogFile(" E @ onMR  [" + ex.ToString() + "]"); 
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile(" E @ Codecuploadpath [" + ex.ToString() + "]");
                        }
                        break;
                    // File-transfer failures search ClonedObsColGrpHostListData rather than
                    // Ent_ObsColGrpHostListData. If several items match, the last one is kept.
                    case ConnectionProgressStatus.FTHostNotReady:
                    case ConnectionProgressStatus.FTHostDetailsNotAvailable:
                    case ConnectionProgressStatus.FTHostOffline:
                    case ConnectionProgressStatus.FTHost30secRequestTimeout:
                    case ConnectionProgressStatus.FTHostWebsocketconnectionNotReady:
                    case ConnectionProgressStatus.FTHostBrokerNotReady:
                    case ConnectionProgressStatus.FTHostTokenInvalid:
                        {
                            GroupListDataModel CodecHeldItem = null;
                            ClonedObsColGrpHostListData.ToList().ForEach((heldItem) =>
                            {
                                if (heldItem.MachineID.Equals(machineId))
                                {
                                    heldItem.ConnectionState = RemoteViewConnectionStatus.Default.ToString();
                                    heldItem.ConnectingImage = new UnitConnectImage(heldItem.ConnectionState);
                                    heldItem.tbBtnHint = heldItem.UnitName + "\n" + heldItem.IPAddress;
                                    CodecHeldItem = heldItem;
                                }
                            });
                            // Only when a host item was found is the shortcut module released and
                            // the UI event published; otherwise the message changes nothing.
                            if (CodecHeldItem != null)
                            {
                                EventWaitHandle MyEventForCloseShortCut = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CloseShortut" + CodecHeldItem.MachineID);
                                if (MyEventForCloseShortCut != null)
                                {
                                    MyEventForCloseShortCut.Set();
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("ConnectionSuccessEvent is null - FTHostTokenInvalid,so closing stm");
                                    KillShortcutModule(machineId);
                                }
                                // The progress event is published on the UI thread and is bound to
                                // App.FTCurrentHostPageMachineID, not to the machine ID from the
                                // message. Invoke blocks until publication finishes.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    EventDispatcher.PublishEvent(new CodecProgressHandler()
                                        .SetBGColor(UnitInfoBackgroundColor.Default)
                                        .SetConnectingImageState(ConnectingImageState.Default)
                                        .SetWindowVisiblity(false)
                                        .SetWindowBoundPropertyID(App.FTCurrentHostPageMachineID)
                                        .ToEventArgs());
                                }));
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ onMessageRecieved(): " + ex.ToString());
            }
        }


        /// <summary>
        /// Looks up the machine in ClonedObsColGrpHostListData every two seconds. The twelfth miss
        /// breaks without a further sleep, so after 11 sleeps (22 s) a machine still missing gets
        /// its shortcut module killed.
        /// </summary>
        private void SwitchToClassicConnection(string machineId)
        {
            try
            {
                int attempts = 0;
                while (true)
                {
                    GroupListDataModel CodecHeldItem = null;
                    ClonedObsColGrpHostListData.ToList().ForEach((heldItem) =>
                    {
                        if (heldItem.MachineID.Equals(machineId))
                        {
                            CodecHeldItem = heldItem;
                        }
                    });
                    if (CodecHeldItem != null)
                    {
                        // The state change, the classic-mode flag and the launch all run on the UI
                        // thread in that order, so the flag is already set when
                        // LaunchRegularClient is called.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CodecHeldItem.ConnectionState = RemoteViewConnectionStatus.ClassicConnection.ToString();
                            CodecHeldItem.ConnectingImage = new UnitConnectImage(CodecHeldItem.ConnectionState);
                            CodecHeldItem.tbBtnHint = CodecHeldItem.UnitName + "\n" + CodecHeldItem.IPAddress;
                            GetSingletonInstance.GetNTLauncherConfigSingletonInstance.EnableClassicMode = true;
                            LaunchRegularClient(CodecHeldItem);
                        }));
                        // Returns right after the launch, so the not-found logging and kill below
                        // run only when the host never appeared.
                        return;
                    }
                    else
                    {
                        attempts++;
                        if (attempts >= 12)
                        {
                            break;
                        }
                        Thread.Sleep(2000);
                    }
                }
                RPCSuiteLog.WriteLogFile("Host is not there in the list for this macid - [" + machineId + "]");
                RPCSuiteLog.WriteLogFile("Host is null, so closing shortcut module");
                KillShortcutModule(machineId);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ SwitchToClassicConnection- [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Collapses the connect, file-transfer, share, share-manage and chat buttons and passes
        /// the backup button to HideBackupButtonOnMouseOver.
        /// </summary>
        private void HideHostGridItems(GroupListDataModel heldItem)
        {
            heldItem.ShowConnectButton = Visibility.Collapsed;
            heldItem.ShowFTButton = Visibility.Collapsed;
            heldItem.ShowShareButton = Visibility.Collapsed;
            heldItem.ShowShareManageButton = Visibility.Collapsed;
            heldItem.ShowChatButton = Visibility.Collapsed;
            HideBackupButtonOnMouseOver(heldItem);
        }

        /// <summary>
        /// The helper is built on the calling thread, but EnsureHandle runs on the dispatcher
        /// thread, because the window's native handle must be created by the thread that owns the
        /// window. The result is stored in applicationHandle.
        /// </summary>
        private void getHandle()
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.applicationHandle = wndHelper.EnsureHandle();
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ getHandle(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Only the minimize system command is handled. When ServiceType is "2", ServiceStarted is
        /// "1" and PowerSettingsBuffer is 0, the power-settings info is shown. handled is never set
        /// and IntPtr.Zero is returned, so the minimize itself still goes ahead.
        /// </summary>
        private System.IntPtr WndProc(nint hwnd, int msg, System.IntPtr wParam, nint lParam, ref bool handled)
        {
            try
            {
                if (msg == SYSCOMMAND && SC_MINIMIZE == wParam.ToInt32())
                {
                    try
                    {
                        string SelectedCombo = ini.Read("ServiceType", "General Settings").Trim();
                        string IsService = ini.Read("ServiceStarted", "General Settings").Trim();
                        if (SelectedCombo == "2" && IsService == "1" && PowerSettingsBuffer != -1 && PowerSettingsBuffer == 0)
                        {
                            launchPowersettingInfo();
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception @ wndProc1: " + e.ToString());
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Creates a desktop .lnk named after Hostname through the late-bound WScript.Shell COM
        /// object. The link points to the shortcut executable in the same folder as the running
        /// assembly and passes Hostname as its argument. Any failure, such as a Hostname that is
        /// not a valid file name, is swallowed.
        /// </summary>
        public static void CreateDesktopShortCut(string Hostname)
        {
            try
            {
                string FolderName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                string linkpath = FolderName + "\\" + Hostname + ".lnk";
                dynamic shortcut = shell.CreateShortcut(linkpath);
                string  path = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                // Substring up to the last backslash plus one keeps the trailing separator. For
                // example, "<dir>\app.exe" gives "<dir>\", to which the executable name is
                // appended.
                shortcut.TargetPath = path.Substring(0, path.LastIndexOf('\\') + 1) + "RemotePCShortcut.exe";
                shortcut.WorkingDirectory = path.Substring(0, path.LastIndexOf('\\') + 1);
                shortcut.WindowStyle = 1; //1-Normal, 3-Maximized, 7-Minimized
                shortcut.Arguments = Hostname;
                shortcut.IconLocation = path.Substring(0, path.LastIndexOf('\\') + 1) + @"RPCDesktopnew.ico";
                shortcut.Save();
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Restarts the websocket refresh thread only when logged in and not on a configured
        /// machine; ServiceType "2" or "3" with ServiceStarted "1" skips it. Any running refresh
        /// thread is aborted before a new STA thread runs StartNewWesockAutoRefresh.
        /// </summary>
        private void RestartWebsocketAfter24Hours(object sender, EventArgs e)
        {
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                // The two ServiceType checks read the same key separately, and only the exact
                // trimmed values "2" and "3" count.
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        RPCSuiteLog.WriteLogFile("Since machine configured, we are not restarting webscoket");
                        return;
                    }
                }

                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    SuiteWebsocketForRefreshThread.Abort();
                }
                // The new thread is stored in SuiteWebsocketForRefreshThread, so the next call can
                // find it and abort it.
                SuiteWebsocketForRefreshThread = new Thread(new ThreadStart(StartNewWesockAutoRefresh));
                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();
                RPCSuiteLog.WriteLogFile("Webscoket restarted after 24 hours");
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Login is not happened , so Webscoket restart after 24 hours not happened");
            }

        }
    }
}
