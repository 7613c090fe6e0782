/*
 * Starts, watches and talks to the separate RPCPerfViewer process for the main window, and turns
 * its status messages into host-list updates. StartPipeConnectionWithPerfViewer closes any earlier
 * instance it launched and starts a new one with a fixed argument string. It then opens an
 * RPCPerformancePipe client, subscribes OnPipeMessageReceivedFromPerfViewer and polls
 * IsPerformancePipeConnectionSuccess, retrying in rounds while the login flag stays "true".
 * SendProtocolToPerformanceViewer sends connect or cancel commands either directly (deep
 * integration) or over that pipe once its checks pass. The two UpdatePerformanceViewerJson methods
 * copy login and permission settings from the INI configuration into PerformanceViewerJson for the
 * viewer.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security;
using System.Windows;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Interop;
using System.Web.UI;

using GalviRio.CommonClasses;
using GalviRio.Properties;
using Newtonsoft.Json;
using Control = System.Web.UI.Control;
using Process = System.Diagnostics.Process;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Performance Viewer related        
        /// <summary>
        /// Blocks its thread with sleeps of up to 30 seconds, so it should not run on the UI
        /// thread. The outer loop is one full round: launch the viewer, open the pipe and wait for
        /// the connection flag. It ends on success, on a failed launch, on logout, or after the
        /// fifth failed pipe round.
        /// </summary>
        private void StartPipeConnectionWithPerfViewer()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer");
                // Counts failed pipe rounds. The fifth failure breaks the outer loop, and the log
                // after the loop tests the same limit.
                int reTryCount = 0;

                while (true)
                {
                    // Checked again on every round, so a logout between rounds stops further
                    // launches.
                    if (ConfigurationIniFile.GetInstance.Read(PredefindedConstants.Login, PredefindedConstants.DesktopIconClick) != "true")
                    {
                        Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer 2 : Not Launching Perfviewer as Login is not true");
                        return;
                    }

                    // Cleared before each launch, so only a connection made during this round can
                    // end the polling loop below. This file only resets and reads the flag.
                    IsPerformancePipeConnectionSuccess = false;

                    //If already running close it.
                    KillPerfViewerIfRunning();

                    // Counts inner launch attempts. When the executable is missing, attempts 1 to
                    // 10 each sleep 30 seconds and attempt 11 breaks, so about five minutes pass
                    // before giving up.
                    int retryLimit = 0;
                    bool isPerfViewerLaunched = false;

                    while (true)
                    {
                        // The 30-second and 10-second sleeps below can span a logout, so the login
                        // flag is checked again before each attempt.
                        if (ConfigurationIniFile.GetInstance.Read(PredefindedConstants.Login, PredefindedConstants.DesktopIconClick) != "true")
                        {
                            Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer 1 : Not Launching Perfviewer as Login is not true");
                            return;
                        }

                        retryLimit++;
                        if (File.Exists(GetPerfViewerLaunchPath()))
                        {
                            try
                            {
                                Task perfLaunchTask = null;
                                CancellationTokenSource cts = null;
                                try
                                {
                                    // Create a task to run based on the PerfViewer programme file            
                                    cts = new CancellationTokenSource();
                                    CancellationToken token = cts.Token;

                                    // LaunchRPCPerfViewer runs on a pool task so that a slow
                                    // Process.Start cannot hold this loop for more than the
                                    // 5-second wait below.
                                    perfLaunchTask = new Task(() => LaunchRPCPerfViewer(), token);
                                    perfLaunchTask.Start();

                                    // Wait a maximum of 5seconds for the task to complete
                                    perfLaunchTask.Wait(5000);
                                    // Wait(5000) returns false on timeout without throwing, so
                                    // this point is reached whether or not the task finished. The
                                    // token is only passed to the Task constructor, so Cancel does
                                    // not stop a lambda that is already running.
                                    if (perfLaunchTask != null && perfLaunchTask.Status == TaskStatus.Running)
                                    {
                                        cts.Cancel();
                                    }

                                    // Set as soon as the wait returns. LaunchRPCPerfViewer catches
                                    // and logs its own failures, so a failed start still counts as
                                    // launched here.
                                    isPerfViewerLaunched = true;

                                    Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Sucess");
                                }
                                catch (Exception err)
                                {
                                    Log.WriteLogFile("E @ Performance Viewer : StartPipeConnectionWithPerfViewer - PerfLaunchTask [" + err.ToString());
                                }
                                // Leaves the inner loop after a single launch attempt once the
                                // executable exists.
                                break;
                            }
                            catch (Exception err)
                            {
                                // Up to five attempts sleep 10 seconds and retry. The sixth leaves
                                // the inner loop with isPerfViewerLaunched still false.
                                Log.WriteLogFile("Exception @ Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Part [" + err.ToString() + "]");
                                //retry the PerfViewer launch multiple times
                                if (retryLimit <= 5)
                                {
                                    Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Fail case 1: " + retryLimit);
                                    Thread.Sleep(10000);//Retry after every 10seconds 
                                    continue;
                                }
                                else
                                    break; //break the retry loop always from here
                            }
                        }
                        else
                        {
                            // Reached only when the executable is not found.
                            if (retryLimit > 10)
                            {
                                break;    //break the retry loop always
                            }
                            Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Fail case 2: " + retryLimit);
                            Thread.Sleep(30000);
                        }
                    }

                    // With no launch there is nothing to connect to, so the whole routine ends
                    // without counting a pipe failure.
                    if (!isPerfViewerLaunched)
                    {
                        break; //break the retry loop if perf viewer not launched
                    }

                    Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Pipe Start");

                    try
                    {
                        // Any pipe client from an earlier round is closed before it is replaced.
                        // Close errors are ignored so they cannot stop the new client from being
                        // created.
                        if (PerfViewerPipeClient != null)
                            PerfViewerPipeClient.ClosePipe();
                    }
                    catch (Exception err) { /*Dont bother*/  }
                    // A fresh client is created each round. The handler is attached after Start,
                    // and the client's MessageNotify is what delivers viewer messages to
                    // OnPipeMessageReceivedFromPerfViewer.
                    PerfViewerPipeClient = new RPCPerformancePipe();
                    PerfViewerPipeClient.Start();
                    PerfViewerPipeClient.MessageNotify += OnPipeMessageReceivedFromPerfViewer;

                    //To get the application MainWindow handle
                    GetApplicationHandle();

                    //Try for a max of 20seconds to get Pipe Connection success
                    int retryPipe = 0;
                    // Polls once per second. retryPipe passes 20 after the 21st sleep, so a silent
                    // pipe costs about 21 seconds per round.
                    while (!IsPerformancePipeConnectionSuccess)
                    {
                        Thread.Sleep(1000);
                        retryPipe++;
                        if (retryPipe > 20)
                        {
                            Log.WriteLogFile("Performance Viewer : Pipe Connection not succeded so breaking from retry");
                            break;
                        }
                    }

                    // Success ends the outer loop and leaves the new client open for
                    // SendProtocolToPerformanceViewer.
                    if (IsPerformancePipeConnectionSuccess)
                        break;//Pipe Connection Success so break the retry loop

                    try
                    {
                        // The unconnected client is closed before the next round, which kills the
                        // viewer again and relaunches it.
                        PerfViewerPipeClient.ClosePipe();
                    }
                    catch (Exception err) { /*Dont bother*/  }

                    Log.WriteLogFile("Performance Viewer : Pipe Connection not succeded so retrying again");
                    reTryCount++;
                    if (reTryCount >= 5)
                        break;

                    // Backoff grows with each failed round. After rounds 1 to 4 it waits 10, 20,
                    // 30 and 40 seconds, and the fifth failure breaks before sleeping.
                    Thread.Sleep(reTryCount * 10000);
                }

                if (reTryCount >= 5)
                {
                    Log.WriteLogFile("Performance Viewer : All posibilities are closed, we cannot do anything.");
                }

                Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer Lauch Pipe End");
                    
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ StartPipeConnectionWithPerfViewer : " + err.ToString());
            }
        }

        /// <summary>
        /// Matches processes by the exact argument string that LaunchRPCPerfViewer uses.
        /// RPCPerfViewer instances started with other arguments are left running. Any exception
        /// stops the loop and skips the remaining processes.
        /// </summary>
        private void KillPerfViewerIfRunning()
        {
            try
            {
                foreach (Process myProcess in Process.GetProcessesByName("RPCPerfViewer"))
                {
                    string commandArgs = GetCommandLineArgsForPerfViewer(myProcess);
                    // Must stay identical to the argument string in LaunchRPCPerfViewer, including
                    // the double space before integrationLevel. Otherwise earlier instances are
                    // not recognised and so are not closed.
                    if (commandArgs == "integrationMode=true xPos=50 yPos=500  integrationLevel=1")
                    {
                        // CloseMainWindow only posts a close request and returns false when the
                        // process has no main window or the request can't be sent. Only in that
                        // case is the process killed.
                        if (!myProcess.CloseMainWindow())
                        {
                            myProcess.Kill();
                        }
                    }
                    // Each Process object from GetProcessesByName is disposed, whether it matched
                    // or not.
                    myProcess.Dispose();
                }
            }
            catch (Exception err)
            { 
                Log.WriteLogFile("Performance Viewer : E @ KillPerfViewerIfRunning : " + err.ToString()); 
            }
        }

        /// <summary>
        /// Runs on the pool task created in StartPipeConnectionWithPerfViewer. The using block only
        /// releases the Process object; the viewer keeps running.
        /// </summary>
        private void LaunchRPCPerfViewer()
        {
            try
            {
                var path = GetPerfViewerLaunchPath();
                Log.WriteLogFile("Performance Viewer : RPCPerfViewer exe path [" + path + "]");
                // These arguments are also the key KillPerfViewerIfRunning uses to recognise
                // instances this code started.
                ProcessStartInfo psi = new ProcessStartInfo(path, "integrationMode=true xPos=50 yPos=500  integrationLevel=1");
                Log.WriteLogFile("Performance Viewer : PerfViewerLaunch Lauch before");
                // Process.Start can return null when no new process is started, and then reading
                // Id throws. The catch below logs that and the caller still treats the launch as
                // done.
                using (Process myProcess = Process.Start(psi))
                {
                    Log.WriteLogFile("Performance Viewer : PerfViewerLaunch Lauch after : " + myProcess.Id);
                }
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : E @ LaunchRPCPerfViewer : " + err.ToString());
            }
        }

        /// <summary>
        /// Picks the install root by app type and appends a fixed relative path. The path is built
        /// by plain concatenation, so both roots must end with a directory separator.
        /// </summary>
        private string GetPerfViewerLaunchPath()
        {
            string appPath = string.Empty;
            if (!IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                //Its build with .Net framework
                appPath = GetApplicationPath() + @"RemotePCPerformance\RPCPerfViewer.exe";
            }
            else
            {
                appPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath() + @"RemotePCPerformance\RPCPerfViewer.exe";
            }
            return appPath;
        }

        /// <summary>
        /// Reduces a process's full command line to its bare arguments. The launch path is removed,
        /// then every quote, then the outer whitespace. For example, the quoted exe path followed
        /// by a space and the arguments becomes just the argument string. String.Replace is
        /// case-sensitive, so the path must match exactly. An exception returns an empty string,
        /// which never matches the launch arguments.
        /// </summary>
        private string GetCommandLineArgsForPerfViewer(Process process)
        {
            try
            {
                string commandLineArgs = ExtractCommandLineFromWin32(process);

                if (!string.IsNullOrEmpty(commandLineArgs))
                {
                    commandLineArgs = commandLineArgs.Replace(GetPerfViewerLaunchPath(), "");
                    commandLineArgs = commandLineArgs.Replace("\"", "").Trim();
                }
                return commandLineArgs;
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : E @ GetCommandLineArgsForPerfViewer : " + err.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// First asks the viewer over the pipe to exit, then gives it 100 ms before
        /// KillPerfViewerIfRunning closes or kills any matching instance that is still running.
        /// </summary>
        private void ClosePipeConnectionWithPerfViewer()
        {
            try
            {
                //Requesting to close 
                if (PerfViewerPipeClient != null)
                    PerfViewerPipeClient.ExitApplication();

                Thread.Sleep(100);

                KillPerfViewerIfRunning();
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ ClosePipeConnectionWithPerfViewer: " + err.ToString());
            }
        }

        //To get the application window handle
        private void GetApplicationHandle()
        {
            // Called from StartPipeConnectionWithPerfViewer's worker thread. The handle is read
            // through Dispatcher.Invoke because the window belongs to the UI thread. EnsureHandle
            // creates the window handle if it doesn't exist yet.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this as Window);
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Stored so SendProtocolToPerformanceViewer can pass it to the viewer as a
                    // decimal number.
                    ApplicationHandle = windowInteropHelper.EnsureHandle();
                });
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ GetApplicationHandle(): " + err.ToString());
            }
        }

        //Message received from Performance viewer
        public void OnPipeMessageReceivedFromPerfViewer(string message)
        {
            try
            {
                // Messages are pipe-separated fields: status, machine ID, then extra fields for
                // some statuses. For example "Connecting|ABC" gives status Connecting and machine
                // ID "ABC".
                if (string.IsNullOrEmpty(message))
                {
                    Log.WriteLogFile("Performance Viewer : OnPipeMessageReceivedFromPerfViewer Codec - empty string received");
                    return;
                }

                // Split the message to extract data
                string[] messagesFromCodec = message.Split('|');

                // Assign values with fallback to empty strings if elements are null
                string protocol = messagesFromCodec.ElementAtOrDefault(0) ?? string.Empty;
                // ElementAtOrDefault returns null past the end of the array, so a message with no
                // separator gives an empty machine ID instead of throwing. Split on a non-empty
                // string always yields at least one element.
                string machineId = messagesFromCodec.ElementAtOrDefault(1) ?? string.Empty;

                // Parse the protocol status value from the string
                if (!Enum.TryParse(protocol, out ConnectionProgressStatus statusType))
                {
                    // Log invalid protocol value
                    Log.WriteLogFile("Performance Viewer : Invalid protocol received: " + protocol);
                    return; // Exit if the protocol cannot be parsed
                }

                // Log the received data
                Log.WriteLogFile("Performance Viewer : OnPipeMessageReceivedFromPerfViewer Codec, MAC ID: " + machineId + ", status Type: " + statusType + ", protocol : " + protocol);

                // Enum.TryParse also accepts numeric text, so a number sent by the viewer is
                // parsed to the enum value it matches. A status with no case below only reaches
                // the log above.
                switch (statusType)
                {
                    case ConnectionProgressStatus.Connecting:
                        {
                            // Each status update touches only active hosts with this machine ID,
                            // and also raises the named shortcut event for the first of them.
                            UpdatePerformanceHostsUI(machineId, (hostItem => { PopulateDisplayMsgForHost(hostItem, strings.String_ConnectingInProgress, true); }), PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                            break;
                        }
                    case ConnectionProgressStatus.Authenticating:
                        {
                            UpdatePerformanceHostsUI(machineId, (hostItem => { PopulateDisplayMsgForHost(hostItem, strings.String_Authenticating, true); }), PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATING_TO_SHORTCUT);
                            break;
                        }
                    case ConnectionProgressStatus.ConnectionSuccess:
                        {
                            // The 500 ms pause delays clearing the progress message. After it, the
                            // host is recorded in the scheduler's previous-connection pool, and
                            // analytics are captured only when active connection details exist for
                            // the machine.
                            Thread.Sleep(500);
                            UpdatePerformanceHostsUI(machineId, (hostItem => { RemoveDisplayMsgForHost(hostItem); }), PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATED_TO_SHORTCUT);
                            UpdateSchedulerPreviousConnectionPoolForPerformance(machineId);
                            CodeEngineConnectionDetails activeConnectionDetailsItem = GetCodeEngineConnectionDetailsFromList(machineId);
                            if (activeConnectionDetailsItem != null)
                            {
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry,GetHosItemWithMachineID(machineId), "1", "1", "Connection Success", activeConnectionDetailsItem.ProxyServer);
                            }
                            break;
                        }
                    case ConnectionProgressStatus.WaitingforthePermission:
                        {
                            UpdatePerformanceHostsUI(machineId, (hostItem => { PopulateDisplayMsgForHost(hostItem, strings.String_WaitRemoteUser, true); }), PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT);
                            break;
                        }
                    case ConnectionProgressStatus.PermissionDenied:
                        {
                            //Disconnected locally by remote user
                            UpdatePerformanceHostsUI(machineId, (hostItem => { PopulateDisplayMsgForHost(hostItem, strings.String_RemoteUserRefusedConn1, false, true, hostItem.GroupInfo == "-2", true); }), PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT);
                            ProcessCodecConnectionClosedMessage(machineId);
                            break;
                        }
                    case ConnectionProgressStatus.AuthenticationCancelled:
                        {
                            // To show Authentication_cancelled status in UI.
                            Thread.Sleep(200);
                            //Disconnected locally after session request not accepted -- Authentication_cancelled Success Message
                            UpdatePerformanceHostsUI(machineId, (hostItem => { RemoveDisplayMsgForHost(hostItem); }), PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT);
                            // Ends the session like CodecClosed. FTAuthCancelled below clears the
                            // message but leaves the pool and the active list untouched.
                            ProcessCodecConnectionClosedMessage(machineId);
                            break;
                        }
                    case ConnectionProgressStatus.FTAuthCancelled:
                        {
                            // To show Authentication_cancelled status in UI.
                            Thread.Sleep(200);
                            //Disconnected locally after session request not accepted -- Authentication_cancelled Success Message
                            UpdatePerformanceHostsUI(machineId, (hostItem => { RemoveDisplayMsgForHost(hostItem); }), PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT);
                            break;
                        }
                    case ConnectionProgressStatus.FTUStarted:
                        {
                            // Uses the same shortcut event as FTUClosed and CodecClosed, with the
                            // two extra flags passed to RemoveDisplayMsgForHost.
                            UpdatePerformanceHostsUI(machineId, (hostItem => { RemoveDisplayMsgForHost(hostItem, true, true); }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            break;
                        }
                    case ConnectionProgressStatus.FTUClosed:
                        {
                            // The sleeps in this switch block whichever thread raised
                            // MessageNotify, so later pipe messages on that thread are handled
                            // after them.
                            Thread.Sleep(200);
                            UpdatePerformanceHostsUI(machineId, (hostItem => { RemoveDisplayMsgForHost(hostItem); }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            break;
                        }
                    case ConnectionProgressStatus.CodecClosed:
                        {
                            Thread.Sleep(200);
                            //Disconnected locally
                            UpdatePerformanceHostsUI(machineId, (hostItem => { RemoveDisplayMsgForHost(hostItem); }), PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCodecConnectionClosedMessage(machineId);
                            break;
                        }
                    case ConnectionProgressStatus.HostNotReady:
                    case ConnectionProgressStatus.BrokerNotReady:
                    case ConnectionProgressStatus.SwitchToRegularAsNoSuchHost:
                    case ConnectionProgressStatus.HostInConnectionStateAsHostOffine:
                    case ConnectionProgressStatus.Codec30TimeOutSwitchToRegular:
                    case ConnectionProgressStatus.CodecWebsocketNotReadySwitchToRegular:
                    case ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular:
                        {
                            // These failures switch the core viewer to classic mode. When the
                            // viewer sent no machine ID, the newest active connection is used, but
                            // only if it is a performance connection. Otherwise the empty ID is
                            // passed on as it is.
                            if (string.IsNullOrEmpty(machineId))
                            {
                                var item = GetLatestDeatilsFrommActiveConnectionList();
                                if (item != null && item.IsPerformanceConnection)
                                {
                                    machineId = item.HostMachineId;
                                    Log.WriteLogFile("Performance Viewer connection empty machineid : " + machineId);
                                }
                            }

                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineID(machineId), "1", "0", "Connection Failed");

                            // The switch runs on a new STA thread so this handler returns at once.
                            // SetApartmentState has to come before Start, and WPF objects need an
                            // STA thread.
                            Thread regularThread = new Thread(() => { SwitchFromPerformanceToClassic(machineId, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer); });
                            regularThread.SetApartmentState(ApartmentState.STA);
                            regularThread.Start();
                            break;
                        }
                    case ConnectionProgressStatus.FTHostNotReady:
                    case ConnectionProgressStatus.FTHostDetailsNotAvailable:
                    case ConnectionProgressStatus.FTHostOffline:
                    case ConnectionProgressStatus.FTHost30secRequestTimeout:
                    case ConnectionProgressStatus.FTHostWebsocketconnectionNotReady:
                    case ConnectionProgressStatus.FTHostBrokerNotReady:
                    case ConnectionProgressStatus.FTHostTokenInvalid:
                        {
                            // Same fallback as the core-viewer failures, but it switches file
                            // transfer to classic mode and captures no analytics.
                            if (string.IsNullOrEmpty(machineId))
                            {
                                var item = GetLatestDeatilsFrommActiveConnectionList();
                                if (item != null && item.IsPerformanceConnection)
                                {
                                    machineId = item.HostMachineId;
                                    Log.WriteLogFile("Performance Viewer FT empty machineid : " + machineId);
                                }
                            }

                            Thread regularThread = new Thread(() => { SwitchFromPerformanceToClassic(machineId, RemotePCPerfSwitchCmd.LaunchClassicFT); });
                            regularThread.SetApartmentState(ApartmentState.STA);
                            regularThread.Start();
                            break;
                        }
                    case ConnectionProgressStatus.InvalidToken:
                        {
                            // Unlike the failure groups above, an empty machine ID is not looked
                            // up from the active list here, so nothing happens without one. The
                            // shortcut event is set directly because UpdatePerformanceHostsUI is
                            // not called.
                            if (!string.IsNullOrEmpty(machineId))
                            {
                                Thread regularThread = new Thread(() => { SwitchFromPerformanceToClassic(machineId, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer); });
                                regularThread.SetApartmentState(ApartmentState.STA);
                                regularThread.Start();
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineID(machineId), "1", "0", "InvalidToken");
                                ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATION_CANCELLED_TO_SHORTCUT, machineId);
                            }
                            break;
                        }
                    case ConnectionProgressStatus.Codecuploadpath:
                        // For this status the second field holds a path, not a machine ID.
                        SendErrorReportPerformanceViewerPath = machineId;
                        try
                        {
                            // Set event to notify the error report sender
                            EventWaitHandle sendErrorReportEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCSendErrorReportPerformanceViewer");
                            sendErrorReportEvent.Set();
                        }
                        catch (Exception err)
                        {
                            Log.WriteLogFile("E @ Performance Viewer : SER onMR  [" + err.ToString() + "]");
                        }
                        break;
                    case ConnectionProgressStatus.ProxyIndex:

                        // Only this status reads the third and fourth fields. They are missing
                        // from shorter messages, and a blank or missing index is stored as "0"
                        // below.
                        string errorMsg = messagesFromCodec.ElementAtOrDefault(2) ?? string.Empty;
                        string bestProxyIndex = messagesFromCodec.ElementAtOrDefault(3) ?? string.Empty;
                        Log.WriteLogFile("##Bestproxy - Performance Viewer : OnPipeMessageReceivedFromPerfViewer Proxy Index, MAC ID: " + machineId + ", Error Msg: " + errorMsg + ", Best Proxy Index: " + bestProxyIndex);
                        if (!string.IsNullOrWhiteSpace(bestProxyIndex))
                        {
                            ConfigurationIniFile.GetInstance.Write(PredefindedConstants.ProxyIndex, bestProxyIndex, machineId);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write(PredefindedConstants.ProxyIndex, "0", machineId);
                        }
                        // After the proxy index is saved for the machine, the connection is
                        // started again through the deep-integration connect path.
                        ConnectToPerformanceHost(GetHosItemWithMachineID(machineId));
                        break;
                }
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ OnPipeMessageReceivedFromPerfViewer: " + err.ToString());
            }
        }

        /// <summary>
        /// Only items with a non-zero HostStatus get the action. The shortcut event, when named, is
        /// raised for the first such item's MachineID. If none pass the filter, nothing is updated
        /// and the event is not set.
        /// </summary>
        private void UpdatePerformanceHostsUI(string machineId, Action<RemoteHostModel> action, string shortcutEventName = "")
        {
            var itemList = GetHostMachineItems(machineId, string.Empty);
            itemList = itemList.Where(x => x.HostStatus != 0).ToList();
            foreach (var item in itemList)
                action(item);
            if (!string.IsNullOrEmpty(shortcutEventName))
            {
                var tempItem = itemList.FirstOrDefault();
                if (tempItem != null)
                {
                    Log.WriteLogFile("performance connection shortcut event set name : " + shortcutEventName + tempItem.MachineID);
                    ShortcutFeatureMethods.GetInstance.SetEvent(shortcutEventName, tempItem.MachineID);
                }
                else
                {
                    Log.WriteLogFile("performance connection host list item null, not setting : " + shortcutEventName);
                }
            }
        }

        /// <summary>
        /// Clears both the scheduler pool entry and the active connection entry for the machine, so
        /// later lookups such as GetLatestDeatilsFrommActiveConnectionList no longer find it.
        /// </summary>
        private void ProcessCodecConnectionClosedMessage(string machineId)
        {
            ClearSchedulerConnectionPoolDicWithMachineID(machineId);
            RemoveDeatilsFromActiveConnectionListWithMachineID(machineId);
        }

        private void PerformanceConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops early when the network error window reports a problem or the account needs
                // an upgrade. The host comes from the clicked element's DataContext.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                var clickedButton = sender as System.Windows.FrameworkElement;
                var hostItem = clickedButton.DataContext as RemoteHostModel;
                if (clickedButton != null && hostItem != null)
                {
                    // Grid and tree selection are synced before launching, and true is passed to
                    // LaunchConnectionToHost for this performance button.
                    GridSelectTreeViewHostItem(hostItem, true);//To sync tree and grid selection change
                    LaunchConnectionToHost(hostItem,true);
                }
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : E @ PerformanceConnectButton_Click : " + err.ToString());
            }
        }

        private bool SendProtocolToPerformanceViewer(RemoteHostModel codecHostItem, RemotePCPerformanceCommand cmdType, string shortcutHandle = "")
        {
            try
            {
                // Deep integration bypasses the pipe. Only ConnectToHost and CancelConnection are
                // handled there, and any other command returns false.
                if (IsPerformanceViewerDeepIntegration)
                {   //Deep Integration 
                    if (VersionCheckForPerformanceConnection(codecHostItem))
                    {
                        if (cmdType == RemotePCPerformanceCommand.ConnectToHost)
                        {
                            return ConnectToPerformanceHost(codecHostItem);
                        }
                        else if (cmdType == RemotePCPerformanceCommand.CancelConnection)
                        {
                            // Passes whether the host meets the deep-integration version (7691 or
                            // above on HostOS 1). A host that passed only the lower check gets
                            // false here.
                            CancelConnectionToPerformanceHost(codecHostItem.MachineID, codecHostItem.UserName, VersionCheckForPerformanceHostDeepIntegration(codecHostItem));
                            return true;
                        }                        
                    }
                    return false;
                }
                else
                {   
                    //IPC
                    if (!IsPerformancePipeConnectionSuccess)
                    {
                        Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Performance Pipe Connection is Failed so return False @ SendProtocolToPerformanceViewer, " + codecHostItem.HostName);
                        return false;
                    }

                    if (VersionCheckForPerformanceConnection(codecHostItem))
                    {
                        if ((Process.GetProcessesByName("RPCPerfViewer")?.Length ?? 0) > 0)
                        {
                            if (PerfViewerPipeClient.IsPerfPipeConnected())
                            {
                                if (!String.IsNullOrWhiteSpace(codecHostItem.MachineID))
                                {
                                    Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Protocol Send to Performance Viewer before : " + codecHostItem.HostName);

                                    // The window handle is sent as a signed decimal. For example
                                    // handle 0x1A2B becomes "6699". A non-empty shortcutHandle is
                                    // sent instead.
                                    string applicationHandle = ((long)ApplicationHandle).ToString();
                                    if (!string.IsNullOrEmpty(shortcutHandle))
                                    {
                                        applicationHandle = shortcutHandle;
                                        Log.WriteLogFile("Performance Viewer : Protocol Send shortcutHandle [" + applicationHandle + "]");
                                    }

                                    // Credentials are written to the JSON before the command is
                                    // sent, so the viewer has them for connect and file-transfer
                                    // requests.
                                    if (cmdType == RemotePCPerformanceCommand.ConnectToHost ||
                                    cmdType == RemotePCPerformanceCommand.ConnectToFTU)
                                    {
                                        //sends required info to open the connection
                                        UpdatePerformanceViewerJsonCredentials(codecHostItem);
                                    }

                                    PerfViewerPipeClient.SendPipeMessageToPerformanceViewer(codecHostItem.MachineID, cmdType, applicationHandle);
                                    Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Performance Viewer Sent protocol : " + codecHostItem.HostName);

                                    //After triggering Connect/FTU, hide the connect button in classic as it will be connected in new window
                                    if (cmdType == RemotePCPerformanceCommand.ConnectToHost)
                                        codecHostItem.ShowPerfConnectButton = Visibility.Collapsed;

                                    return true;
                                }
                            }
                            else
                            {
                                Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : No Protocol Send to Performance Viewer as Pipe is not Connected: " + codecHostItem.HostName);
                            }
                        }
                        else
                        {
                            Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : No Protocol Send to Performance Viewer as RPCPerfViewer.exe not running: " + codecHostItem.HostName + ", and Performance File Path: " + File.Exists(GetApplicationPath() + @"RemotePCPerformance\RPCPerfViewer.exe").ToString());
                        }
                    }
                    else
                    {
                        Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : No Protocol Send to Performance Viewer as HostOS : " + codecHostItem.HostOS + ", RemotedataStatus : " + codecHostItem.RemotedataStatus + " and Version : " + codecHostItem.iHostVersion + " , " + codecHostItem.HostName);
                    }
                }
            }
            catch (Exception err)
            {
                Log.WriteLogFile(cmdType.ToString() + " -> Performance Viewer : Exception @ SendProtocolToPerformanceViewer [" + err.ToString() + "] " + codecHostItem.HostName);
            }
            return false;
        }

        /// <summary>
        /// True for deep-integration hosts (HostOS 1, version 7691 or above) and for HostOS 1 hosts
        /// at 7665 or above with RemotedataStatus "1". For example version 7670 passes with status
        /// "1" and fails with "0", while 7700 passes either way.
        /// </summary>
        private bool VersionCheckForPerformanceConnection(RemoteHostModel codecHostItem)
        {
            if (VersionCheckForPerformanceHostDeepIntegration(codecHostItem))
                return true;

            if (codecHostItem.RemotedataStatus == "1" && VersionCheckForPerformanceHost(codecHostItem))
                return true;

            return false;
        }

        private bool VersionCheckForPerformanceHost(RemoteHostModel codecHostItem)
        {
            if (codecHostItem.HostOS == 1 && codecHostItem.iHostVersion >= 7665)
                return true;
            return false;
        }

        private bool VersionCheckForPerformanceHostDeepIntegration(RemoteHostModel codecHostItem)
        {
            if (codecHostItem.HostOS == 1 && codecHostItem.iHostVersion >= 7691)
                return true;
            return false;
        }

        private void UpdatePerformanceViewerJsonLogin()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Updated Performance Viewer Json File during Login");

                PerformanceViewerLogin loginInformation = new PerformanceViewerLogin();
                // The username from the login section is the key or section for several per-user
                // settings below.
                string userLogin = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.Username, PredefindedConstants.DesktopIconClick);

                //Update Login
                if (ConfigurationIniFile.GetInstance.Read(PredefindedConstants.Login, PredefindedConstants.DesktopIconClick) == "true")
                {
                    // Set only when the login flag reads exactly "true"; any other value leaves
                    // Login unchanged.
                    loginInformation.Login = true;
                }

                //Update MachineID
                string sMachineID = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.ID, "General Settings").Trim();
                loginInformation.MachineID = sMachineID;
                loginInformation.EmailAddress = userLogin;

                //Update UserName
                loginInformation.UserName = ConfigurationIniFile.GetInstance.Read(userLogin, "AT");

                //Update Token
                loginInformation.Token = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");

                //Update Topic
                loginInformation.Topic = ConfigurationIniFile.GetInstance.Read(userLogin, "AT");

                //Update Firstname
                loginInformation.FirstName = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.FirstName, "General Settings");

                //Update RecordingFilePath
                loginInformation.RecordingFilePath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(PredefindedConstants.RecFilePath, userLogin);

                //Update EnableAutoRecording
                loginInformation.EnableAutoRecording = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.RecordingAutomatically, userLogin) == "1" ? true : false;

                // Update Auto-Recording Size Limit
                string sRecordingLimit = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.RecordingLimit, userLogin);
                // An empty size limit is sent as "0".
                if (String.IsNullOrEmpty(sRecordingLimit))
                    sRecordingLimit = "0";
                loginInformation.AutoRecordingSizeLimit = sRecordingLimit;

                string broker = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.WB, PredefindedConstants.Broker);
                if (!string.IsNullOrEmpty(broker))
                {
                    broker = "wss://" + broker;
                }
                loginInformation.Broker = broker;

                string inactiveTime = ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings");
                int inactivity = 0;
                // Empty, "-1" and "1440" all give 0. Other text goes through TryParse, which sets
                // 0 when parsing fails. For example "30" gives 30 and "abc" gives 0.
                if (!string.IsNullOrEmpty(inactiveTime) && inactiveTime != "-1" && inactiveTime != "1440")
                {
                    try
                    {
                        int.TryParse(inactiveTime, out inactivity);
                    }
                    catch (Exception err)
                    {
                        Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonLogin Inacitivity : " + inactiveTime + " : " + err.ToString());
                    }
                }
                loginInformation.Inacitivity = inactivity;

                // The object is written to the viewer JSON with its token before the token is
                // blanked for logging.
                PerformanceViewerJson.GetInstance.UpdateJsonSettingOnLogin(loginInformation);

                // The token is removed only for the serialized log line and then put back, so the
                // object still holds it afterwards.
                string savedToken = loginInformation.Token;
                loginInformation.Token = string.Empty;
                string debugStr = JsonConvert.SerializeObject(loginInformation);
                loginInformation.Token = savedToken;
                Log.WriteLogFile("Performance Viewer : Login : " + debugStr);
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonLogin : " + err.ToString());
            }
        }

        private void UpdatePerformanceViewerJsonUserType()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Updated Performance Viewer Json File during UserType");

                // Create an instance of PerformanceViewerGetUserType to hold user type information for Performance Viewer
                PerformanceViewerGetUserType userTypeInformation = new PerformanceViewerGetUserType();

                // Read username from configuration file
                string userLogin = ConfigurationIniFile.GetInstance.Read(PredefindedConstants.Username, PredefindedConstants.DesktopIconClick);

                // Update user information for Performance Viewer
                userTypeInformation.Topic = ConfigurationIniFile.GetInstance.Read(userLogin, "AT");
                // SystemAuth is read from settings only for the "enterprise" plan, compared
                // case-insensitively. All other plans, including an empty one, get "0".
                userTypeInformation.PlanDesc = ConfigurationIniFile.GetInstance.Read("plan_desc", userLogin);
                if (!string.IsNullOrEmpty(userTypeInformation.PlanDesc) && userTypeInformation.PlanDesc.ToLower() == "enterprise")
                {
                    userTypeInformation.SystemAuth = ConfigurationIniFile.GetInstance.Read(userLogin, PredefindedConstants.AWL);
                }
                else
                {
                    userTypeInformation.SystemAuth = "0";
                }
                userTypeInformation.UserType = GetUserTypeInfoForPerformance();
                // A "sub user", compared case-insensitively, gets each permission read from its
                // per-user setting, and missing settings come through as whatever Read returns.
                // Every other user type gets "1" for all eight permissions.
                if(!string.IsNullOrEmpty(userTypeInformation.UserType) && userTypeInformation.UserType.ToLower() == "sub user")
                {
                    // Update user permissions for Performance Viewer
                    userTypeInformation.FileTransfer = ConfigurationIniFile.GetInstance.Read("FTAllowed", userLogin);
                    userTypeInformation.ConcurrentSessions = ConfigurationIniFile.GetInstance.Read("concurrent_remote_sessions", userLogin);
                    userTypeInformation.RemoteReboot = ConfigurationIniFile.GetInstance.Read("RemoteReboot", userLogin);
                    userTypeInformation.RemotePrint = ConfigurationIniFile.GetInstance.Read("remote_print", userLogin);
                    userTypeInformation.SessionRecording = ConfigurationIniFile.GetInstance.Read("session_recording", userLogin);
                    userTypeInformation.VideoChat = ConfigurationIniFile.GetInstance.Read("video_chat_presession", userLogin);
                    userTypeInformation.RemoteSound = ConfigurationIniFile.GetInstance.Read("ResumeSound", userLogin);
                    userTypeInformation.InSessionIndicator = ConfigurationIniFile.GetInstance.Read("in-session_indicator", userLogin);
                }
                else
                {
                    // Update user permissions for Performance Viewer default value 1 for all.
                    userTypeInformation.FileTransfer = "1";
                    userTypeInformation.ConcurrentSessions = "1";
                    userTypeInformation.RemoteReboot = "1";
                    userTypeInformation.RemotePrint = "1";
                    userTypeInformation.SessionRecording = "1";
                    userTypeInformation.VideoChat = "1";
                    userTypeInformation.RemoteSound = "1";
                    userTypeInformation.InSessionIndicator = "1";
                }

                // Update the setting in PerformanceViewerJson
                PerformanceViewerJson.GetInstance.UpdateJsonSettingUserType(userTypeInformation);

                // Serialize and log the user type information for debugging
                string debugStr = JsonConvert.SerializeObject(userTypeInformation);
                Log.WriteLogFile("Performance Viewer : UserType : " + debugStr);
            }
            catch (Exception err)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonUserType : " + err.ToString());
            }
        }

        #endregion
    }
}
