/*
 * Starts remote sessions to a selected host and reacts to CoreViewer pipe messages about those
 * sessions. Connect buttons and double-clicks on a host row pass the row's RemoteHostModel to
 * LaunchConnectionToHost. That method checks block time, suspension and scheduler rules, clears
 * messages shown on other list entries for the same machine, and then either hands the host to the
 * performance viewer or writes per-host INI sections and starts a CoreViewer process. Those INI
 * sections are keyed by machine ID and by the Base64 host name, and they are filled before the
 * CoreViewer command line is built. Pipe-message handlers forward attended-session data, and they
 * open or close the admin windows tracked per connection ID through the UI dispatcher.
 */
using Ookii.Dialogs.Wpf;
using GalviRio.PopUpWindows;
using GalviRio.UserControls;
using System;
using GalviRio.Launch;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Threading;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.Web.Script.Serialization;
using System.IO.Pipes;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Management;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using WebSocketSharp;
using System.Windows.Interop;

namespace GalviRio
{
    /// <summary>
    /// Class which takes care of the functionalities of RemotePC mainUI
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Finds the list entry on which a host-specific message should be shown. With no scheduler
        /// UID it searches either the children of the group whose GroupInfo is "-2" or
        /// CompleteHostList. With a scheduler UID it searches CompleteHostListScheduler on both
        /// machine ID and ResourceSchedulerUid. Entries whose HostStatus is NotAdded are skipped in
        /// every branch. Null is returned when nothing matches, when that group is absent, or when
        /// the searched host list is null.
        /// </summary>
        private RemoteHostModel GetHostToDisplayMessage(string machineID, string resource_SchedulerId, bool isRecentlyAccessedGroup)
        {
            RemoteHostModel requiredHostItem = null;

            if (string.IsNullOrEmpty(resource_SchedulerId))
            {
                if (isRecentlyAccessedGroup)
                {
                    requiredHostItem = RemoteHostObsColData.Where(x => x.GroupInfo == "-2").FirstOrDefault()?.Children.Where(y => y.MachineID == machineID && y.HostStatus != (int)HostStatus.NotAdded).FirstOrDefault();
                }
                else
                {
                    requiredHostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == machineID && x.HostStatus != (int)HostStatus.NotAdded);
                }
            }
            else
            {
                requiredHostItem = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == machineID && x.ResourceSchedulerUid == resource_SchedulerId && x.HostStatus != (int)HostStatus.NotAdded);
            }

            return requiredHostItem;
        }

        /// <summary>
        /// Clears messages left on the other list entries for the same machine when a new
        /// connection starts, and acts only when SHFlag1 is "2". For a scheduler entry it gathers
        /// matching entries from CompleteHostList, plus the first match in the group whose
        /// GroupInfo is "-2". For a normal entry it gathers matching entries from
        /// CompleteHostListScheduler. Failures are logged and not rethrown, so
        /// LaunchConnectionToHost continues after a failure here.
        /// </summary>
        private void ClearPreviousSchedulerHostDisplayMessages(RemoteHostModel hostItem)
        {
            try
            {
                if (hostItem.SHFlag1 == "2")
                {
                    List<RemoteHostModel> displayMessageList = new List<RemoteHostModel>();
                    if (hostItem.IsSchedulerItem)
                    {
                        // The ?? fallback keeps displayMessageList non-null when CompleteHostList
                        // is null, so the Add below still works.
                        displayMessageList = CompleteHostList?.Where(x => x.MachineID == hostItem.MachineID && !string.IsNullOrEmpty(x.DisplayMessage)).ToList() ?? new List<RemoteHostModel>();

                        // Only the first matching child is taken from that group, because
                        // FirstOrDefault is used here rather than Where.
                        var grp = RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children?.
                            FirstOrDefault(y => y.MachineID == hostItem.MachineID && !string.IsNullOrEmpty(y.DisplayMessage));

                        if (grp != null)
                        {
                            displayMessageList.Add(grp);
                        }
                    }
                    else
                    {
                        var displayMessageListNew = CompleteHostListScheduler?.Where(x => x.MachineID == hostItem.MachineID && !string.IsNullOrEmpty(x.DisplayMessage)).ToList() ?? new List<RemoteHostModel>();
                        displayMessageList.AddRange(displayMessageListNew);
                    }

                    if (displayMessageList.Any())
                    {
                        foreach (RemoteHostModel hostItemToClear in displayMessageList)
                        {
                            RemoveDisplayMsgForHost(hostItemToClear, true, false, true);
                        }

                        // Handle If Authentication Popup is open and other host is going to be in error state.
                        HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(hostItem.MachineID, ConnectionType.RemoteConnection);
                        if (hostAuthComputerObj != null)
                        {
                            // Invoke marshals the close onto the UI thread that owns the window
                            // and blocks until the close call returns.
                            Application.Current?.Dispatcher.Invoke(delegate
                            {
                                hostAuthComputerObj.CloseWindow();
                            });
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ClearPreviousSchedulerHostDisplayMessages : " + exp.ToString());
            }
        }

        /// <summary>
        /// Processes Attended Broadcast Message
        /// </summary>
        /// <param name="receivedCoreViewerMessageList"></param>
        private void ProcessAttendedBroadCastMessage(List<String> receivedCoreViewerMessageList)
        {
            // Element 1 of the pipe message is the payload. Messages with fewer than two elements,
            // or with an empty payload, are ignored without a log line. The payload is sent
            // unchanged over webSocketForAttended only while isConnected is true; otherwise the
            // reason is logged and the payload is dropped rather than kept for later.
            if (receivedCoreViewerMessageList.Count > 1)
            {
                string message = receivedCoreViewerMessageList[1];

                if (!string.IsNullOrEmpty(message))
                {
                    try
                    {
                        if (webSocketForAttended != null)
                        {
                            if (webSocketForAttended.isConnected)
                            {
                                webSocketForAttended.SendData(message);//Connect to Attended Host Brodcast
                                Log.WriteLogFile("Connect to Attended Host Brodcast Done");
                            }
                            else
                            {
                                Log.WriteLogFile("Instant broker connection is closed");
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("WebSocketForAttended is null");
                        }
                    }
                    catch (Exception expAttendedConnection)
                    {
                        Log.WriteLogFile("Exception @ Attended Host Brodcast [" + expAttendedConnection.ToString() + "]");
                    }
                }
            }
        }


        /// <summary>
        /// Passes the whole pipe message list to the ConnectAttendedUser control hosted in
        /// LoadConnectAttendeUserXaml. This runs on the UI thread because that control is a WPF
        /// element. If the content area is empty or holds another kind of control, the message is
        /// discarded. Exceptions thrown by the control are caught and logged here.
        /// </summary>
        private void UpdateAttendedSessionStatus(List<string> coreViewerMessageList)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(delegate
                {
                    if (LoadConnectAttendeUserXaml.Content != null)
                    {
                        var obj = LoadConnectAttendeUserXaml.Content;

                        if (obj is ConnectAttendedUser)
                        {
                            (obj as ConnectAttendedUser).UpdateAttendedStatusFromCoreViewer(coreViewerMessageList);
                        }
                    }
                });
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateInstantSessionStatus : " + exp.ToString());
            }
        }
                
        /// <summary>
        /// Expects at least three elements: element 1 is passed on as macid, and element 2 as the
        /// connection ID that keys the credential window. Shorter messages are only logged. The
        /// window is requested from a new thread, so this handler returns without waiting on the
        /// dispatcher. ShowWindowsAdminCredentialWindow then invokes onto the UI thread to create
        /// the window.
        /// </summary>
        private void ProcessReConnectAsAdminMessage(List<string> ReceivedCoreViewerMessageList)
        {
            if (ReceivedCoreViewerMessageList.Count > 2)
            {
                try
                {
                    string macid = ReceivedCoreViewerMessageList[1];
                    string connectionID = ReceivedCoreViewerMessageList[2];

                    Thread adminCredentialsThread = new Thread(delegate ()
                    {
                        ShowWindowsAdminCredentialWindow(macid, connectionID);
                    });
                    // SetApartmentState has to be called before Start, because it throws once the
                    // thread is running.
                    adminCredentialsThread.SetApartmentState(ApartmentState.STA);
                    adminCredentialsThread.Start();
                }
                catch (Exception Expt)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : Exception @ statusID == 87983" + Expt.Message);
                }
            }
            else
            {
                Log.WriteLogFile("CoreViewer Pipe Message : Status ID 87983 recevied for reconnent as admin from Coreviewer with incorrect pipe message.");
            }
        }

        /// <summary>
        /// Creates at most one WindowsAdminCredentials window per connection ID from this method.
        /// The first request builds and shows the window and records it in AdminCredobjectsDict. A
        /// repeated request for the same ID only brings the existing window forward. All reads and
        /// writes of the dictionary here happen inside the dispatcher call, so they run on the UI
        /// thread.
        /// </summary>
        private void ShowWindowsAdminCredentialWindow(string hostMacID, string connectionID)
        {
            try
            {
                Application.Current?.Dispatcher.Invoke(delegate
                {
                    if (!AdminCredobjectsDict.ContainsKey(connectionID))
                    {
                        WindowsAdminCredentials AdminCredential = new WindowsAdminCredentials(hostMacID, connectionID);
                        AdminCredential.Show();
                        // Setting Topmost to true and then false raises the window above others
                        // once without leaving it pinned on top; Activate then gives it focus.
                        AdminCredential.Topmost = true;
                        AdminCredential.Topmost = false;
                        AdminCredential.Activate();

                        // The entry is added only after Show succeeds, so if the constructor or
                        // Show throws, nothing is recorded and the next request tries again.
                        AdminCredobjectsDict.Add(connectionID, AdminCredential);
                    }
                    else
                    {
                        // it should come here only when host is in transition state. so host openup count will be 0.
                        WindowsAdminCredentials AdminCredential = AdminCredobjectsDict[connectionID] as WindowsAdminCredentials;
                        AdminCredential.Topmost = true;
                        AdminCredential.Topmost = false;
                        AdminCredential.Activate();
                    }
                });
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateInstantSessionStatus : " + exp.ToString());
            }
        }

        /// <summary>
        /// Closes the admin credential window and the AdminAuthentication window recorded for the
        /// given connection ID, if either exists. It is public and goes through this window's own
        /// Dispatcher, so a caller on any thread reaches the UI thread.
        /// </summary>
        public void CloseAdminPopupsWhenViewerClosed(string connectionID)
        {
            try
            {
                this.Dispatcher.Invoke(delegate
                {
                    if (AdminCredobjectsDict.ContainsKey(connectionID))
                    {
                        (AdminCredobjectsDict[connectionID] as WindowsAdminCredentials).Close();
                    }
                    // The two dictionaries are checked independently, so for a given connection
                    // either window, both or neither may be closed.
                    if (AdminAuthenticationobjectsDict.ContainsKey(connectionID))
                    {
                        (AdminAuthenticationobjectsDict[connectionID] as AdminAuthentication).Close();
                    }
                });
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseAdminPopupsWhenViewerClosed : " + exp.ToString());
            }
        }

        /// <summary>
        /// Handles the connect button. It stops when ShowNetWorkErrorWindow returns false or when
        /// IsAccountNeedsToUpgrade returns true. The host comes from the button's DataContext, and
        /// its tree view item is selected before launching. With IsDualConnectButton set, this
        /// button always asks for a non-performance connection. Otherwise
        /// VersionCheckForPerformanceHost decides between a performance and a classic launch.
        /// </summary>
        private void ClassicConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                // Handle when host is deleted from LastActiveDevices box then suspended account should not get 
                // access from mainUI. This part worked fine from Tiles and Desktop shortcut connect case.
                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // A sender that is not a FrameworkElement throws here and the catch logs it. A
                // DataContext that is not a RemoteHostModel gives null, and the click does
                // nothing.
                RemoteHostModel selectedHostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (selectedHostItem != null)
                {
                    GridSelectTreeViewHostItem(selectedHostItem, true);

                    if (IsDualConnectButton)
                    {
                        LaunchConnectionToHost(selectedHostItem, false);
                    }
                    else
                    {
                        if (VersionCheckForPerformanceHost(selectedHostItem))
                        {
                            LaunchConnectionToHost(selectedHostItem, true);
                        }
                        else
                        {
                            LaunchConnectionToHost(selectedHostItem, false);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("E @ ClassicConnectButton_Click : " + exp.ToString());
            }
        }

        /// <summary>
        /// For machine name double click opening
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostMachineName_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Only a click whose ClickCount is 2 acts; single clicks fall through without
                // effect.
                if (e.ClickCount == 2)
                {
                    // For normal case textblock will be obj. first textblock is machine name hence increased size of row.
                    // Restricted double click for connecting from machine name till machine name only. 
                    TextBlock textBlockObj = sender as TextBlock;

                    // Measures the rendered width of the name using the TextBlock's own font
                    // settings, so a double-click in the empty part of the TextBlock beyond the
                    // text does not connect. Example: if the name measures 84.37 px, a
                    // double-click at X = 90.10 is ignored and one at X = 40.00 connects.
                    Typeface typeface = new Typeface(textBlockObj.FontFamily, textBlockObj.FontStyle, textBlockObj.FontWeight, textBlockObj.FontStretch);
                    FormattedText text = new FormattedText(textBlockObj.Text, Thread.CurrentThread.CurrentCulture, textBlockObj.FlowDirection, typeface, textBlockObj.FontSize, textBlockObj.Foreground);
                    double machineNameLenInPixels = Math.Round(text.Width, 2);

                    double mouseDponXPos = Math.Round(e.GetPosition(textBlockObj).X, 2);

                    if (mouseDponXPos <= machineNameLenInPixels)
                    {
                        ConnectToHostOnDoubleClick(sender);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("E @ HostMachineName_MouseLeftButtonDown : " + exp.ToString());
            }
        }

        /// <summary>
        /// For icon double click opening
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostMachineIcon_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Unlike the name handler, any double-click on the icon connects, with no width
                // check.
                if (e.ClickCount == 2)
                {
                    ConnectToHostOnDoubleClick(sender);
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("E @ HostMachineIcon_MouseLeftButtonDown : " + exp.ToString());
            }
        }

        /// <summary>
        /// For insession circle double click opening
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HostMachineInsessionCircle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // As with the icon, any double-click on the in-session circle connects, with no
                // width check.
                if (e.ClickCount == 2)
                {
                    ConnectToHostOnDoubleClick(sender);
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("E @ HostMachineInsessionCircle_MouseLeftButtonDown : " + exp.ToString());
            }
        }

        /// <summary>
        /// Handles host connection on double click
        /// </summary>
        /// <param name="sender"></param>
        private void ConnectToHostOnDoubleClick(object sender)
        {
            try
            {
                // Applies the same network and account checks as the connect button. It connects
                // only when ShowSelfComputer is not Visible, no DisplayMessage is showing and
                // IsConnectButtonVisible returns true. It does not consult IsDualConnectButton or
                // select the tree item; VersionCheckForPerformanceHost alone picks a performance
                // or a classic launch.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                // Handle when host is deleted from LastActiveDevices box then suspended account should not get 
                // access from mainUI. This part worked fine from Tiles and Desktop shortcut connect case.
                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                RemoteHostModel selectedHostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (selectedHostItem != null)
                {
                    if (selectedHostItem.ShowSelfComputer != Visibility.Visible)
                    {
                        // A row that is showing a message ignores double-clicks until that message
                        // is cleared.
                        if (string.IsNullOrEmpty(selectedHostItem.DisplayMessage))
                        {
                            // Allow connection if only connect button is in clickable state.
                            if (IsConnectButtonVisible(selectedHostItem) == true)
                            {
                                if (VersionCheckForPerformanceHost(selectedHostItem))
                                {
                                    LaunchConnectionToHost(selectedHostItem, true);
                                }
                                else
                                {
                                    LaunchConnectionToHost(selectedHostItem, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("E @ ConnectToHostOnDoubleClick : " + exp.ToString());
            }
        }


        /// <summary>
        /// Launches connection to host on double click - Classic or HD
        /// </summary>
        /// <param name="hostItem"></param>
        /// <param name="isPerformanceConnect"></param>
        public void LaunchConnectionToHost(RemoteHostModel hostItem, bool isPerformanceConnect, string shortcutHandle = "",
            bool isConnectionPool = false, bool isSendMsgToForSchHost = true, bool isSwitchFromPerformance = false,
            ActiveConnectionDetails activeConnectionDetails = null)
        {
            try
            {
                Log.WriteLogFile("CoreViewer Launch Host : " + hostItem.HostName + ", PerfViewer: " + isPerformanceConnect);

                // The checks run in order, and the first one that fails ends the launch: block
                // time first, then account suspension, then scheduler rules. IsBlockTimeExpired
                // fills blockTime through ref, and GetBlockTimeMessage turns it into the text
                // shown on the row. The isRecentlyAccessed flag, true when GroupInfo is "-2", is
                // passed to PopulateErrorMsgForHost along with that text.
                int blockTime = 0;
                if (!IsBlockTimeExpired(hostItem, ref blockTime))
                {
                    bool isRecentlyAccessed = hostItem.GroupInfo == "-2";

                    string blockMessage = GetBlockTimeMessage(blockTime, hostItem.HostName);

                    PopulateErrorMsgForHost(hostItem, blockMessage, isRecentlyAccessed, false, 0);
                    return;
                }

                if (!ValidateConnectionToHost(hostItem, isPerformanceConnect))
                {
                    return;
                }

                // When isSendMsgToForSchHost is false, the scheduler check is skipped even for
                // scheduler items; isConnectionPool is passed into that check.
                if (isSendMsgToForSchHost && hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, isPerformanceConnect, isConnectionPool))
                {
                    return;
                }

                // Once validation has passed, messages on other entries for the machine are
                // cleared and the row's buttons are collapsed. The else branch further down
                // restores the buttons with PopuplateButtonsHostGridRow when authentication fails.
                ClearPreviousSchedulerHostDisplayMessages(hostItem);
                CollapseButtonsInHostGridRow(hostItem);
                AutoSessionRecording();

                // A performance request first tries the performance viewer, and the method stops
                // only when that returns true. A false result falls through to the CoreViewer path
                // below, so a performance request can end as a classic session.
                if (isPerformanceConnect)
                {
                    if (ProcessPerformanceConnection(hostItem, shortcutHandle, isConnectionPool))
                    {
                        return;
                    }
                }

                AuthenticationPopupStatus authStatus = AuthenticationPopupStatus.None;

                if (VerifyAuthentication(hostItem, ref authStatus, ConnectionType.RemoteConnection, false, false, string.Empty, 0, isSwitchFromPerformance, activeConnectionDetails))
                {
                    // The audio device check runs on the thread pool and is not awaited, so the
                    // launch goes on without its result.
                    Task.Run(() => CommonMethods.GetInstance.CheckForAudioDevice());

                    // This call writes the per-host INI sections and returns the command line. It
                    // returns an empty string if it threw before GetCommandLineParameters ran.
                    string cmdLine = PopulateINIValuesAndGetCmdForCoreViewerLaunch(hostItem);

                    // Stored CoreViewer details and any CoreViewer already running for this
                    // machine ID are dropped before the new process is started and registered
                    // below.
                    RemoveCoreViewerDetails(hostItem.MachineID);
                    KillCoreViewerIfRunning(hostItem.MachineID);

                    Log.WriteLogFile("before Launching Coreviewer");

                    int CoreViewerPid = LaunchCoreViewer(cmdLine);

                    Log.WriteLogFile("After Launching Coreviewer and Pid [" + CoreViewerPid + "]");

                    // The PID is turned back into a Process object. A null result still produces
                    // an active-connection entry, but no Exited subscription.
                    Process coreViewerProcesss = GetCoreViewerProcesssWithID(CoreViewerPid);

                    // Tray Timer changes
                    ActiveConnectionDetails newHostTrayConnectionDetails = PopulateSessionDetailsForHost(hostItem, false, isConnectionPool, coreViewerProcesss);
                    // Classic sessions enter the active connection list after their process
                    // starts, whereas ProcessPerformanceConnection adds performance sessions
                    // before sending its command.
                    AddDeatilsToActiveConnectionList(newHostTrayConnectionDetails);

                    if (coreViewerProcesss != null)
                    {
                        // Process.Exited is raised only when EnableRaisingEvents is true, so the
                        // flag is set before the handler is attached.
                        coreViewerProcesss.EnableRaisingEvents = true;
                        coreViewerProcesss.Exited += CoreViewerProcess_Exited;
                    }

                    // The queued message has the form value|host name|Connecting..., where the
                    // first field is CoreViewerPipeMsg.Connecting.
                    string coreViewerPipeMessage = CoreViewerPipeMsg.Connecting + "|" + hostItem.HostName + "|" + "Connecting...";
                    CoreViewerPipeMessageQue.GetInstance.EnqueMessage(coreViewerPipeMessage);

                    // The click time joins the year, month, day, hour, minute and second with no
                    // padding or separators. For example, month 3 and day 5 contribute "35" rather
                    // than "0305". The result is stored in the section named by the Username value
                    // of DesktopIconClick.
                    string connBtnClickCurrentTime = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString()
                       + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                    string userProfile = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    ConfigurationIniFile.GetInstance.Write("ConnectButtonClickTime", connBtnClickCurrentTime, userProfile);

                    string latestConnection = "Latest Classic Connection : " + hostItem.HostName;
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("LatestConnection", latestConnection, userProfile);
                }
                else
                {
                    // Authentication did not pass, so the row buttons collapsed earlier are shown
                    // again. A connection-pool launch also gives up its pool entry, which is keyed
                    // by ResourceSchedulerUid.
                    PopuplateButtonsHostGridRow(hostItem, true);

                    if (isConnectionPool)
                    {
                        RemoveFromSchedulerConnectionPoolDic(hostItem.ResourceSchedulerUid);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ LaunchConnectionToHost : " + exp.ToString());
            }
        }

        /// <summary>
        /// Registers a performance session and sends the connect command to the performance viewer.
        /// The active-connection entry and the timing record (UTC start time, error code 100,
        /// description "Connection") are created before sending. On a successful send it records
        /// the latest performance connection for the user and returns true. Otherwise it calls
        /// ProcessCodecConnectionClosedMessage for the machine ID and returns false, and
        /// LaunchConnectionToHost continues with a CoreViewer launch.
        /// </summary>
        private bool ProcessPerformanceConnection(RemoteHostModel hostItem, string shortcutHandle, bool isConnectionPool)
        {
            // Send the protocol even if the plugin is not installed.
            // Build the hard coded codec since the popup will be opened later.

            // Change performance connection order to stop adding in performance connection if codec starts successfully.
            var activeConnectionDetails = PopulateSessionDetailsForHost(hostItem, true, isConnectionPool, null);
            AddDeatilsToActiveConnectionList(activeConnectionDetails);

            // Any earlier timing record for this machine ID is replaced, so each attempt's timing
            // starts fresh.
            _performanceConnectionTimeInfo.Remove(hostItem.MachineID);
            _performanceConnectionTimeInfo[hostItem.MachineID] = new PerformanceConnectionTimeInfo
            {
                StartTime = DateTime.UtcNow,
                ErrorCode = 100,
                ErrorDescription = "Connection",
            };

            // In InstantPlugin V11 or lower send "CONNECT" anyway.
            if (SendProtocolToPerformanceViewer(hostItem, RemotePCPerformanceCommand.ConnectToHost, shortcutHandle))
            {
                Log.WriteLogFile("CoreViewer Launch : Performance Viewer Launched So Return : " + hostItem.HostName);

                string userProfile = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string latestConnection = "Latest Performance Connection : " + hostItem.HostName;
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("LatestConnection", latestConnection, userProfile);

                return true;
            }
            // Tray Timer changes
            else
            {
                ProcessCodecConnectionClosedMessage(hostItem.MachineID);
            }
            return false;
        }

        /// <summary>
        /// Only non-performance requests are checked; performance requests pass straight through. A
        /// suspended account puts the suspension text on the row, logs it and returns false. If
        /// anything throws, the method logs and returns false, which also stops the launch.
        /// </summary>
        private bool ValidateConnectionToHost(RemoteHostModel hostItem, bool isPerformanceConnect)
        {
            try
            {
                if (!isPerformanceConnect)
                {
                    if (hostItem.BlockMessage == "1")       // 1 for blocked nad 2 for if less than 24 hours
                    {
                        string message = GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage;

                        bool isRecentlyAccessed = hostItem.GroupInfo == "-2";

                        PopulateErrorMsgForHost(hostItem, message, isRecentlyAccessed, false, 0);

                        Log.WriteLogFile("CoreViewer Launch Host Account Suspended : " + hostItem.HostName);

                        return false;
                    }
                }

                return true;
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ ValidateConnectionToHost : " + exp.ToString());
            }

            return false;
        }

        /// <summary>
        /// Writes the per-host INI values and returns the CoreViewer command line built from the
        /// same data. Some keys are written under both the section named by the Base64 host name
        /// and the machine ID section, while others go to only one of them. On an exception before
        /// GetCommandLineParameters, the method logs and returns an empty string.
        /// </summary>
        private string PopulateINIValuesAndGetCmdForCoreViewerLaunch(RemoteHostModel hostItem)
        {
            string cmdLine = string.Empty;

            try
            {
                string hostName = hostItem.HostName;
                string hostMachineID = hostItem.MachineID;
                string HostOS = hostItem.HostOS.ToString();
                string hostOSVersion = hostItem.HostOSVersion;
                string hostViewerAppVerion = hostItem.Version;
                int hostAppVersionNum = hostItem.iHostVersion;
                string userAccountID = hostItem.UserName;
                string ipaddr = hostItem.HostIPAddress;
                string publicIPAddr = hostItem.Flag2;
                string proxy = hostItem.Proxy;
                // Sound support is derived from the host's numeric app version and its OS, and
                // only the resulting flag reaches the command line.
                bool isSoundSupported = CheckForSoundSupport(hostAppVersionNum, hostItem.HostOS);
                string machineAlias = hostItem.Flag5;
                string privateGroupEmail = hostItem.Flag8;

                // Moved earlier (before calling UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostName))
                // Otherwise At is not getting wriitten in ini.
                string RPCID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Read(RPCID, "AT");
                string vat = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string serverLocation = ConfigurationIniFile.GetInstance.Read("WB", "Broker");

                // The Base64 form of the host name serves as an INI section name in the writes
                // below, while isUnicodeHost decides the UnicodeHD value.
                string autoDetectBase64Host = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostName);
                bool isUnicodeHost = UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostName);

                try
                {
                    if (!string.IsNullOrEmpty(publicIPAddr))
                    {
                        // Only the text before the first colon is kept, so a value of the form
                        // address:port is stored without its port, and a value with no colon is
                        // stored whole. The nested try means a failure here is logged and the
                        // remaining writes still run.
                        string hostPublicIpAddress = publicIPAddr.Split(':')[0];
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", hostPublicIpAddress, autoDetectBase64Host);
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", hostPublicIpAddress, hostMachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Launch : Host public ip empty");
                    }
                }
                catch (Exception exp)
                {
                    Log.WriteLogFile("CoreViewer Launch : Exception @ hostgetting public ip [" + exp.ToString() + "]");
                }

                // An empty host IP is replaced here, so FTHostIPAddress and the command line
                // receive a non-empty address.
                if (string.IsNullOrEmpty(ipaddr))
                {
                    Log.WriteLogFile("CoreViewer Launch : hostipaddress empty - so setting [1.1.1.1]");
                    ipaddr = "1.1.1.1";
                }

                DefaultKeyCheck(hostItem);

                WriteBestProxies(proxy, hostName, hostMachineID, autoDetectBase64Host);

                // The OS, OS details, host version and machine ID are written fresh on every
                // launch, overwriting whatever an earlier launch of the same host left in these
                // sections.
                ConfigurationIniFile.GetInstance.Write("HostOS", HostOS, autoDetectBase64Host);
                ConfigurationIniFile.GetInstance.Write("HostOS", HostOS, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("Attended", "0", hostMachineID);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostOSVersion, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostOSVersion, autoDetectBase64Host);
                ConfigurationIniFile.GetInstance.Write("FTHostIPAddress", ipaddr, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("HostVersion", hostViewerAppVerion, autoDetectBase64Host);
                ConfigurationIniFile.GetInstance.Write("HostMachineID", hostMachineID, autoDetectBase64Host);
                ConfigurationIniFile.GetInstance.Write("Flag8", privateGroupEmail, hostMachineID);

                // UnicodeHD is written as "1" or "0" on every launch, so a value from an earlier
                // launch is overwritten.
                if (isUnicodeHost == true)
                {
                    ConfigurationIniFile.GetInstance.Write("UnicodeHD", "1", autoDetectBase64Host);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("UnicodeHD", "0", autoDetectBase64Host);
                }

                // 'ConnectToHostFromLauncher' also uses this convention, but the heck /C/ is used in multiple places
                string rdpPort = GetConnectionType(publicIPAddr);

                // connectedhost in the AWL section holds the Base64 host name and alias joined by
                // "|" only when HostOSUser is set; otherwise it is cleared to an empty string.
                if (!string.IsNullOrEmpty(hostItem.HostOSUser))
                {
                    ConfigurationIniFile.GetInstance.Write("connectedhost", autoDetectBase64Host + "|" + machineAlias, "AWL");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("connectedhost", "", "AWL");
                }

                try
                {
                    // Add unicode charecters to hostname
                    // Encode instead of GetString.
                    byte[] unicodebytes = Encoding.Unicode.GetBytes(hostName);

                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("HostDesc", Encoding.Unicode.GetString(unicodebytes), hostMachineID);
                }
                catch (Exception) { }

                // Flag12 and scheduler details are written before the command line is built.
                // PopulateSchedulerHostDetails gets an empty module type, so its keys carry no
                // suffix.
                PopulateFlag12Values(hostItem);

                PopulateSchedulerHostDetails(hostItem, "");

                // The host key, OS user and password go into the command line here rather than
                // into the INI sections written above.
                cmdLine = GetCommandLineParameters(hostMachineID, hostName, HostOS, hostViewerAppVerion, hostAppVersionNum,
                                                    hostOSVersion, userAccountID, hostItem.HostKey,
                                                    hostItem.HostOSUser, hostItem.HostOSPass, ipaddr,
                                                    isSoundSupported, vat, rdpPort, serverLocation);
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ PopulateINIValuesAndGetCmdForCoreViewerLaunch : " + exp.ToString());
            }

            return cmdLine;
        }

        /// <summary>
        /// Copies the host's Flag12 JSON into the machine ID section, both raw and as separate
        /// derived keys. Each derived key is written even when its field is empty, replacing values
        /// from an earlier launch of the same machine. A parse error is logged with the raw Flag12
        /// text, and keys written before the failure stay as written.
        /// </summary>
        private void PopulateFlag12Values(RemoteHostModel hostItem)
        {
            try
            {
                // The raw JSON is stored first, even when empty, so the Flag12 key matches the
                // current host's value.
                ConfigurationIniFile.GetInstance.Write("Flag12", hostItem.Flag12, hostItem.MachineID);

                if (!string.IsNullOrEmpty(hostItem.Flag12))
                {
                    // If the JSON text deserializes to null, only the raw Flag12 key has been
                    // written, and the derived keys keep their previous values.
                    Flag12Class flag12 = JsonConvert.DeserializeObject<Flag12Class>(hostItem.Flag12);

                    if (flag12 != null)
                    {
                        if (!string.IsNullOrEmpty(flag12.bhs))
                        {
                            ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", flag12.bhs, hostItem.MachineID);
                            ConfigurationIniFile.GetInstance.Write("bhs_deployment", flag12.bhs, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, hostItem.MachineID);
                            ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12.rs))
                        {
                            ConfigurationIniFile.GetInstance.Write("rs_deployment", flag12.rs, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, hostItem.MachineID);
                        }

                        // ft sets FTAllowed this way: "2" gives "0", while "0", "1" and "3" give
                        // "1". Any other non-empty value is stored in file_transfer but leaves
                        // FTAllowed as it was.
                        if (!string.IsNullOrEmpty(flag12.ft))
                        {
                            ConfigurationIniFile.GetInstance.Write("file_transfer", flag12.ft, hostItem.MachineID);

                            if (flag12.ft == "2")
                            {
                                ConfigurationIniFile.GetInstance.Write("FTAllowed", "0", hostItem.MachineID);
                            }
                            else if (flag12.ft == "0" ||
                                     flag12.ft == "1" ||
                                     flag12.ft == "3")
                            {
                                ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", hostItem.MachineID);
                            }
                        }
                        else
                        {
                            // A parsed Flag12 without ft defaults file_transfer to "1". An empty
                            // Flag12, handled below, writes file_transfer as empty instead; both
                            // cases set FTAllowed to "1".
                            ConfigurationIniFile.GetInstance.Write("file_transfer", "1", hostItem.MachineID);
                            ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12.ls))
                        {
                            ConfigurationIniFile.GetInstance.Write("ls_deployment", flag12.ls, hostItem.MachineID);
                        }
                        else
                        {
                            // Populate empty value.
                            ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, hostItem.MachineID);
                        }

                        if (!string.IsNullOrEmpty(flag12.bri))
                        {
                            ConfigurationIniFile.GetInstance.Write("bri_deployment", flag12.bri, hostItem.MachineID);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, hostItem.MachineID);
                        }
                    }
                }
                else
                {
                    // With no Flag12 at all, every derived key is emptied except FTAllowed, which
                    // is set to "1".
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("file_transfer", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, hostItem.MachineID);
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("E @ Flag12 parsing [" + exp.ToString() + "][" + hostItem.Flag12 + "]");
            }
        }

        /// <summary>
        /// For scheduler items, looks up the resource scheduler group by ResourceUid and
        /// SchedulerUid. It writes the group's identifiers, serialized settings and local start and
        /// end times into the machine ID section. moduleType is appended to every key name.
        /// Non-scheduler items only get is_scheduler_host "0". When the group is not found, only a
        /// log line is written, so is_scheduler_host keeps its earlier value.
        /// </summary>
        private void PopulateSchedulerHostDetails(RemoteHostModel hostItem, string moduleType)
        {
            try
            {
                if (hostItem.IsSchedulerItem)
                {
                    string resourceSettings = string.Empty;
                    string schedulerSettings = string.Empty;

                    ResourceSchedulerGroup resourceSchedulerGroup = SchedulerListOperations.GetInstance.GetResourceSchedulerGroupItem(hostItem.ResourceUid, hostItem.SchedulerUid);

                    if (resourceSchedulerGroup != null)
                    {
                        // Null settings objects are left as empty strings rather than serialized.
                        if (resourceSchedulerGroup.resource_settings != null)
                        {
                            resourceSettings = JsonConvert.SerializeObject(resourceSchedulerGroup.resource_settings);
                        }

                        if (resourceSchedulerGroup.scheduler_settings != null)
                        {
                            schedulerSettings = JsonConvert.SerializeObject(resourceSchedulerGroup.scheduler_settings);
                        }

                        ConfigurationIniFile.GetInstance.Write("is_scheduler_host" + moduleType, "1", hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("resource_unique_id" + moduleType, hostItem.ResourceUid, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduler_unique_id" + moduleType, hostItem.SchedulerUid, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("resource_settings" + moduleType, resourceSettings, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduler_settings" + moduleType, schedulerSettings, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduled_start_time" + moduleType, resourceSchedulerGroup.scheduled_start_time_local, hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("scheduled_end_time" + moduleType, resourceSchedulerGroup.scheduled_end_time_local, hostItem.MachineID);
                        // session_disconnect_on_schedule_end is written as "1" for every scheduler
                        // group that is found, with no condition.
                        ConfigurationIniFile.GetInstance.Write("session_disconnect_on_schedule_end" + moduleType, "1", hostItem.MachineID);
                        ConfigurationIniFile.GetInstance.Write("notify_user_before_session_end_minutes" + moduleType, resourceSchedulerGroup.scheduler_settings.notify_user_before_session_end_minutes.ToString(), hostItem.MachineID);

                        Log.WriteLogFile("CoreViewer Launch Resource : " + hostItem.MachineID + " - " + hostItem.ResourceUid + ", " + hostItem.SchedulerUid + ", " + resourceSettings);
                        Log.WriteLogFile("CoreViewer Launch Scheduler : " + hostItem.MachineID + " - " + hostItem.ResourceUid + ", " + hostItem.SchedulerUid + ", " + schedulerSettings);
                        Log.WriteLogFile("CoreViewer Launch Time : " + hostItem.MachineID + " - " + resourceSchedulerGroup.scheduled_start_time_local + ", " + resourceSchedulerGroup.scheduled_end_time_local);
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Launch " + hostItem.MachineID + " Details not found");
                    }
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("is_scheduler_host" + moduleType, "0", hostItem.MachineID);
                }
            }
            catch (Exception exp)
            {
                Log.WriteLogFile("CoreViewer Launch : E @ PopulateSchedulerHostDetails : " + exp.ToString());
            }
        }
    }
}
