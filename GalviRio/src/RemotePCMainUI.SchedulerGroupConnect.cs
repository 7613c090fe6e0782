using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Timer = System.Threading.Timer;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : INotifyPropertyChanged
    {
        private void RemoveGetHostStateItemsWithMachineID(string hostMachineID, ResponseFromHostMessageTo operationType)
        {
            try
            {
                // Matches are copied into a separate list first, so items can be removed from
                // GetHostStateDetailsList without changing the sequence being iterated; if the
                // list itself is null, nothing is removed.
                List<GetHostStateDetails> listGetHostState = GetHostStateDetailsList?.Where(x => x.HostMachineId == hostMachineID && x.Operation == operationType).ToList();

                if (listGetHostState != null)
                {
                    foreach (GetHostStateDetails details in listGetHostState)
                    {
                        // Contains is checked before each Remove, so an item already removed by
                        // another caller is skipped rather than removed twice.
                        if (GetHostStateDetailsList.Contains(details))
                        {
                            GetHostStateDetailsList.Remove(details);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoveGetHostStateItemsWithMachineID : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns the first pending request for this host and operation, or null when there is
        /// none or the list is null; the lookup runs under _lockGetHostStateDetailsObject.
        /// </summary>
        public GetHostStateDetails GetDetailsFromHostStateListWithMachineID(string hostMachineID, ResponseFromHostMessageTo operationType)
        {
            lock (_lockGetHostStateDetailsObject)
            {
                return GetHostStateDetailsList?.FirstOrDefault(x => x.HostMachineId == hostMachineID && x.Operation == operationType);
            }
        }

        /// <summary>
        /// True when a request for the same host and operation is already pending, so callers can
        /// avoid sending a duplicate; it only logs and does not change any state.
        /// </summary>
        private bool IsPreviousHostStateMessageInProgress(string hostMachineID, ResponseFromHostMessageTo operationType)
        {
            GetHostStateDetails getHostStateDetailObj = GetDetailsFromHostStateListWithMachineID(hostMachineID, operationType);
            if (getHostStateDetailObj != null)
            {
                Log.WriteLogFile(operationType.ToString() + " -> in Progress : " + hostMachineID);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Arms a timer for one host and operation pair; interval is used as both the due time and
        /// the period, so with 5000 the callback first runs after 5 seconds and then every 5
        /// seconds until StopConnectionTimer disposes it.
        /// </summary>
        private void StartConnectionTimer(ResponseFromHostMessageTo operation, string hostMachineID, int interval)
        {
            try
            {
                HostConnectionTimer objHostConnectionTimer = new HostConnectionTimer();
                objHostConnectionTimer.Operation = operation;
                objHostConnectionTimer.HostMachineID = hostMachineID;

                // Any existing timer for the same pair is disposed first, so calling this again
                // restarts the countdown instead of leaving two timers running for one request.
                StopConnectionTimer(objHostConnectionTimer);

                lock (_lockSessionTimerObject)
                {
                    Timer timer = new Timer(new TimerCallback(ConnectionFailedTimerCallback), objHostConnectionTimer, interval, interval);

                    // The key is a Tuple, which compares by value, so StopConnectionTimer can
                    // build a new Tuple from the same ID and operation and still find this entry.
                    if (ConnectionTimersDic.TryAdd(new Tuple<string, ResponseFromHostMessageTo>(objHostConnectionTimer.HostMachineID, objHostConnectionTimer.Operation), timer))
                    {
                        Log.WriteLogFile(objHostConnectionTimer.Operation.ToString() + " -> Timer started : " + objHostConnectionTimer.HostMachineID);
                    }
                    else
                    {
                        Log.WriteLogFile(objHostConnectionTimer.Operation.ToString() + " -> Timer Failed to start : " + objHostConnectionTimer.HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartConnectionTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes and disposes the timer for the given ID and operation; when no timer is stored
        /// under that pair, it does nothing and logs nothing.
        /// </summary>
        private void StopConnectionTimer(HostConnectionTimer connectionDetails)
        {
            try
            {
                lock (_lockSessionTimerObject)
                {
                    if (ConnectionTimersDic.TryRemove(new Tuple<string, ResponseFromHostMessageTo>(connectionDetails.HostMachineID, connectionDetails.Operation), out Timer timer))
                    {
                        timer.Dispose();
                        Log.WriteLogFile(connectionDetails.Operation.ToString() + " -> Timer removed : " + connectionDetails.HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopConnectionTimer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a request timer elapses. Every branch that returns
        /// normally stops the timer, so with a repeating timer the fallback is meant to run once
        /// per request.
        /// </summary>
        private void ConnectionFailedTimerCallback(object state)
        {
            string hostMachineName;

            try
            {
                HostConnectionTimer objHostConnectionTimer = (HostConnectionTimer)state;

                Log.WriteLogFile(objHostConnectionTimer.Operation.ToString() + " -> Timer executed : " + objHostConnectionTimer.HostMachineID);

                ResponseFromHostMessageTo operationType = objHostConnectionTimer.Operation;
                string hostMachineId = objHostConnectionTimer.HostMachineID;

                switch (operationType)
                {
                    // A performance connection that has not completed by the deadline is dropped
                    // here and the session is reopened in the classic viewer.
                    case ResponseFromHostMessageTo.PerformanceConnection:
                        hostMachineName = hostMachineId;

                        // The timer is stopped before the switch starts, so a later tick cannot
                        // begin a second switch while this one is still running.
                        StopConnectionTimer(objHostConnectionTimer);

                        ClosePerfAuthAndSyncCredentialsForFailedCases(hostMachineName);

                        // The switch runs on its own thread set to STA, since WPF only allows
                        // windows and UI objects to be created on STA threads and timer callbacks
                        // run on MTA pool threads.
                        Thread switchClassicViewerThread = new Thread(() =>
                        {
                            SwitchFromPerformanceToClassic(hostMachineName, RemotePCPerfSwitchCmd.LaunchClassicCoreViewer, true);
                        });
                        switchClassicViewerThread.SetApartmentState(ApartmentState.STA);
                        switchClassicViewerThread.Start();
                        Thread.Sleep(1000);

                        RemoveCodeEngineConnectionDetailsFromList(hostMachineName);
                        break;

                    default:
                        // For all other operations the pending request must still exist; if it has
                        // already been removed, the timer is stale and is simply stopped.
                        GetHostStateDetails getHostStateDetailObj = GetDetailsFromHostStateListWithMachineID(hostMachineId, operationType);

                        if (getHostStateDetailObj == null)
                        {
                            Log.WriteLogFile(objHostConnectionTimer.Operation.ToString() + " -> Timer session details is null : " + objHostConnectionTimer.HostMachineID);
                            StopConnectionTimer(objHostConnectionTimer);
                            return;
                        }

                        // The host is looked up with both the machine ID and the scheduler ID
                        // saved on the request, so the same machine listed under another scheduler
                        // is not matched.
                        RemoteHostModel hostItem = GetHosItemWithMachineID(hostMachineId, getHostStateDetailObj.Resource_Scheduler_Id);

                        if (hostItem == null)
                        {
                            Log.WriteLogFile(objHostConnectionTimer.Operation.ToString() + " -> Timer : host Item is null : " + objHostConnectionTimer.HostMachineID);
                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineId, operationType);
                            StopConnectionTimer(objHostConnectionTimer);
                            return;
                        }

                        // Each operation gets its own fallback: file transfer, whiteboard and chat
                        // are opened using the stored performance flag, and the scheduler
                        // operations have no action and only go on to the cleanup below.
                        switch (operationType)
                        {
                            case ResponseFromHostMessageTo.FileTransfer:
                                ProcessFileTransfer(hostItem, getHostStateDetailObj.IsPerformanceConnection, false);
                                break;

                            case ResponseFromHostMessageTo.WhiteBoard:
                                ShowWhiteBoardPopup(hostItem.HostName, getHostStateDetailObj.IsPerformanceConnection, hostMachineId, hostItem.HostOS.ToString(), hostItem.iHostVersion);
                                break;

                            case ResponseFromHostMessageTo.Chat:
                                SendChatMessageToHostAndLaunchChat(hostItem, false);
                                break;

                            case ResponseFromHostMessageTo.SchedulerConnection:
                            case ResponseFromHostMessageTo.SchedulerFileTransfer:
                            case ResponseFromHostMessageTo.SchedulerCommandLine:
                            case ResponseFromHostMessageTo.SchedulerVideoChat:
                                break;

                            default:
                                Log.WriteLogFile("Unknown message @ ConnectionFailedTimerCallback:[" + operationType.ToString() + "]");
                                break;
                        }

                        // Cleanup runs after every handled operation, including unknown ones, so
                        // the request is cleared and the timer stopped no matter which case ran.
                        RemoveDetailsFromGetHostStateListWithMachineID(hostMachineId, operationType);
                        StopConnectionTimer(objHostConnectionTimer);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ConnectionFailedTimerCallback : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs after a successful sign-in; bAutoLogin changes which windows are shown and whether
        /// user information is fetched inline or on a separate thread.
        /// </summary>
        public void HostLoginSuccess(bool bAutoLogin)
        {
            Log.WriteLogFile("Login Success and is it AutoLogin :[" + bAutoLogin.ToString() + "]");
            PopulateUserTypeFromInI();

            UpdateIniPostLogin();

            StartGetGroupDetailsTask();
            CommonMethods.GetInstance.IsWindows7andAbove();
            // The Username entry under General Settings is cleared, and the user read from
            // DesktopIconClick is then copied into RegSettings only when it is not empty.
            ConfigurationIniFile.GetInstance.Write("Username", String.Empty, "General Settings");

            ThreadFunctions.CreateThread(AwaitForIPBlockedLogoutEvent, ref objListOfThreads.AwaitForIPBlockedLogoutEventThread);
            ThreadFunctions.CreateThread(AwaitForIPWhiteListEvent, ref objListOfThreads.AwaitForIPWhiteListEventThread);
            ThreadFunctions.CreateBoolParameterThread(CommonMethods.GetInstance.UpdateSystemMacIDWithSerialNumber, ref objListOfThreads.UpdateSystemMacIDWithSerialNumberthread, true);
            ThreadFunctions.CreateThread(CommonMethods.GetInstance.CheckForAudioDevice, ref objListOfThreads.CheckAudioDeviceConnectedORNotThread);

            String strUserTopic = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (!String.IsNullOrEmpty(strUserTopic))
            {
                ConfigurationIniFile.GetInstance.Write("Username", strUserTopic, "RegSettings");
            }

            // BeginInvoke queues this UI work without waiting, so the thread setup below continues
            // while the dispatcher shows the status window or a configure control.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
            {
                DisplayUserAndSettingIcon();
                if (IsMachineConfigured())
                {
                    if (!bAutoLogin)
                    {
                        Log.WriteLogFile("It's not a autologin, so showing status window");
                        ShowHostConfigurationStatusWindow(true);
                    }
                    else
                    {
                        Log.WriteLogFile("It's an autologin, so showing status window");
                    }
                }
                else
                {
                    DisplayLowerBanner(BannerTypes.NoBanner);

                    // On an unconfigured machine, sub-users and sub-admins get the
                    // EchoNodeControl, and all other users get the ConfigureAlwaysON control.
                    if (ObjUt.SubUser || ObjUt.SubAdmin)
                        DisplayUserControl(UserControlTypes.EchoNodeControl, null);
                    else
                        DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null);
                }
            }));

            // When bUserAccountPlaneChanged is set, the user information and free trial calls are
            // skipped once and the flag is cleared, so the next sign-in fetches them again.
            if (!bUserAccountPlaneChanged)
            {
                if (bAutoLogin)
                {
                    GetUserInformation();
                    // The LogoutRequired flag is read from the section named by the current user;
                    // when it is "1" it is reset to "0" and the method returns, so the web socket,
                    // dequeue thread and all listeners below are not started on this auto-login.
                    if (ConfigurationIniFile.GetInstance.Read("LogoutRequired",
                            ConfigurationIniFile.GetInstance.Read("Username",
                                "DesktopIconClick")) == "1")
                    {
                        ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0",
                            ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        return;
                    }
                }
                else
                    ThreadFunctions.CreateThread(GetUserInformation, ref objListOfThreads.GetUserTypeThread);
                
                ThreadFunctions.CreateThread(GetAccoutFreeTrailDays, ref objListOfThreads.GetFreeTrialThread);
            }
            else
                bUserAccountPlaneChanged = false;

            // The web socket starts before the dequeue thread, and IsFreshLogin is set before the
            // configured-case threads start.
            LaunchWebSocketThread();

            ThreadFunctions.CreateThread(DequeueJson, ref objListOfThreads.DequeueThread);

            IsFreshLogin = true;
            if (IsMachineConfigured())
            {
                StartConfiguredCaseThreads();
            }

            ThreadFunctions.CreateThread(AwaitForAccountStatusChangeEvent,
                    ref objListOfThreads.AwaitForAccountStatusChangeEventThread);

            ThreadFunctions.CreateThread(AwaitForAccountUpgrade,
                    ref objListOfThreads.AwaitAccountUpgradeEventThread);

            ThreadFunctions.CreateThread(AwaitForAudioEventFromService,
                    ref objListOfThreads.AwaitForAudioEventthread);

            // Unlike the earlier BeginInvoke, Invoke blocks until the tray options, toast popup
            // and tray icon have been updated on the UI thread.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                UpdateSystemTrayOptionsAndStatus();
                // The toast popup is considered on a manual sign-in, or on an auto-login while
                // this machine is in a session, and then only when the suite is not restarting
                // after sign-in.
                if (!bAutoLogin || IsSelfMachineInSession())
                {
                    if (!IsSuiteRestartAfterSignIn)
                    {
                        ShowOrHideHostToastPopup();
                    }
                }

                Log.WriteLogFile("Update Toastpopup");
                
                ToggleNotifyIconVisibility();
                
                Log.WriteLogFile("Update Tray");
            });

            ThreadFunctions.CreateThread(AwaitShowConfigureNowButtonEventFromService,
                ref GetInstance.objListOfThreads.AwaitShowConfigureNowButtonEventFromServiceEventThread);
            ThreadFunctions.CreateThread(AwaitAccountCancelEvent,
                ref GetInstance.objListOfThreads.AwaitAccountCancelEventThread);

            ThreadFunctions.CreateThread(ValidatePublicIP, ref GetInstance.objListOfThreads.ValidatePublicIPThread);
            ThreadFunctions.CreateThread(WaitForRPCHostAuthStartEvent, ref objListOfThreads.WaitForRPCHostAuthStartEventThread);
            ThreadFunctions.CreateThread(WaitForRPCHostAuthEndEvent, ref objListOfThreads.WaitForRPCHostAuthEndEventThread);
            ThreadFunctions.CreateThread(WaitForVirtualDriverModifiedEventFromViewerService, ref objListOfThreads.WaitForVirtualDriverModifiedThread);
            ThreadFunctions.CreateThread(UpdateFlag6, ref objListOfThreads.AwaitForFlag6UpdateEventThread);
            ThreadFunctions.CreateThread(WaitForBriveDor360TrayLaunchEventFromDownloader, ref objListOfThreads.WaitForBriveDor360TrayLaunchEventThread);
            ThreadFunctions.CreateThread(WaitForEnableWindowsLoginEvent, ref objListOfThreads.EnableWindowsLoginFromServiceThread);
            ThreadFunctions.CreateThread(WaitForDisableWindowsLoginEvent, ref objListOfThreads.DisableWindowsLoginFromServiceThread);
            Log.WriteLogFile("Update Loaded Threads");
        }

        /// <summary>
        /// Only acts on a configured machine; it reuses the single status window if it is still
        /// loaded and otherwise creates and registers a new one.
        /// </summary>
        public void ShowHostConfigurationStatusWindow(bool isHideMainWindow = true)
        {
            try
            {
                if (IsMachineConfigured())
                {
                    Log.WriteLogFile("ShowHostConfigurationStatusWindow method called.");

                    if (isHideMainWindow)
                    {
                        GetInstance.Hide();
                    }

                    HostConfigurationStatusWindow statusWindow = HostConfigurationStatusWindow.GetInstance;

                    // IsLoaded is false once a window has been closed, so a closed instance is
                    // replaced instead of being shown again.
                    if (statusWindow == null || !statusWindow.IsLoaded)
                    {
                        statusWindow = new HostConfigurationStatusWindow();

                        HostConfigurationStatusWindow.SetInstance(statusWindow);

                        statusWindow.Show();
                        // Setting Topmost to true, activating, then setting it back to false
                        // brings the window to the front without leaving it always on top.
                        statusWindow.Topmost = true;
                        statusWindow.Activate();
                        statusWindow.Topmost = false;
                    }
                    else
                    {
                        if (statusWindow.WindowState == WindowState.Minimized)
                        {
                            statusWindow.WindowState = WindowState.Normal;
                        }

                        statusWindow.Topmost = true;
                        statusWindow.Activate();
                        statusWindow.Topmost = false;
                    }

                    // The status is refreshed through the registered instance, which covers both
                    // the newly created and the reused window.
                    HostConfigurationStatusWindow.GetInstance.UpdateStatusWindow();
                }
                else
                {
                    Log.WriteLogFile("Machine is offline not showing HostConfiguration Status Window.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@ShowHostConfigurationStatusWindow : " + ex.ToString());
            }
        }

        /// <summary>
        /// Listener thread for the host auth end event; each time the event is signalled, it kills
        /// the host key popup process and sets AuthenticateHost to "0" in the UserAccess section.
        /// </summary>
        private void WaitForRPCHostAuthEndEvent()
        {
            int Counter = 0;
            while (true)
            {
                try
                {
                    // The named event is opened or created with manual reset, so it stays
                    // signalled until Reset is called below; without the Reset, WaitOne would
                    // return at once on every pass and the loop would spin.
                    EventWaitHandle EventRecieveAccessWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_KILL);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForRPCHostAuthEndEvent: Waiting");
                            EventRecieveAccessWaitHandle.WaitOne();

                            Log.WriteLogFile("WaitForRPCHostAuthEndEvent Received");
                            EventRecieveAccessWaitHandle.Reset();

                            // The process name is the popup exe name without its extension, as
                            // GetProcessesByName expects; the break means at most the first
                            // matching process is killed.
                            var process = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.ViewerHostKeyPopup)));
                            for (int k = 0; k < process.Length; k++)
                            {
                                process[k].Kill();
                                Log.WriteLogFile("ViewerHostKeyPopup terminated forcefully");
                                break;
                            }
                            ConfigurationIniFile.GetInstance.Write("AuthenticateHost", "0", "UserAccess");
                        }
                        catch (ThreadAbortException) { EventRecieveAccessWaitHandle.Close(); EventRecieveAccessWaitHandle = null; return; }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForRPCHostAuthEndEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // If creating the handle or the outer loop throws, it waits a second and tries
                    // again; Counter is never reset, so after the fifth such failure in the
                    // thread's lifetime the listener stops for good.
                    Thread.Sleep(1000);
                    Counter++;
                    Log.WriteLogFile("Exception while WaitForRPCHostAuthEndEvent  (" + Counter.ToString() + ") at WaitForRPCHostAuthEndEvent: " + ex.Message);
                    if (Counter < 5)
                        continue;
                    break;
                }
            }
        }

        /// <summary>
        /// Listener thread for the host auth start event; each time the event is signalled, it
        /// resets the event and starts the host key popup exe with the argument "11".
        /// </summary>
        private void WaitForRPCHostAuthStartEvent()
        {
            int Counter = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle EventRecieveAccessWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_HOST_AUTH_START);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForRPCHostAuthStartEvent: Waiting");
                            EventRecieveAccessWaitHandle.WaitOne();
                            Log.WriteLogFile("WaitForRPCHostAuthStartEvent Received");
                            EventRecieveAccessWaitHandle.Reset();
                            string clArguments = "11";
                            string exeNamePopup = SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.ViewerHostKeyPopup);
                            // The exe name is appended directly to the result of
                            // GetApplicationPath, with no separator added between them.
                            string viewerKeyPopupWpf = GetApplicationPath() + exeNamePopup;
                            Log.WriteLogFile("ViewerKeypopup exe path= " + viewerKeyPopupWpf);
                            ProcessStartInfo viewerKeypopupinfo = new ProcessStartInfo(viewerKeyPopupWpf, clArguments);
                            // The started process is not awaited; only its ID is logged, and an
                            // exception from Process.Start is logged by the inner catch so the
                            // thread keeps waiting for the next event.
                            var viewerkeypopup = Process.Start(viewerKeypopupinfo);

                            Log.WriteLogFile("ViewerKeypopup exe launched with " + 11 + ", and process id [" + viewerkeypopup.Id + "]");
                        }
                        catch (ThreadAbortException) { EventRecieveAccessWaitHandle.Close(); EventRecieveAccessWaitHandle = null; return; }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at WaitForRPCHostAuthStartEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    Counter++;
                    Log.WriteLogFile("Exception while RPCHostAuthStartEvent  (" + Counter.ToString() + ") at WaitForRPCHostAuthStartEvent: " + ex.Message);
                    if (Counter < 5)
                        continue;
                    break;
                }
            }
        }

        /// <summary>
        /// Click handler for a scheduler group's connect button; it stops without connecting when
        /// the network check fails or when IsAccountNeedsToUpgrade reports true.
        /// </summary>
        private void SchedulerGroupConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // The button's DataContext is the group row it belongs to; any other data context
                // gives null and the click does nothing.
                RemoteHostModel selectedGroupItem = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (selectedGroupItem != null)
                {
                    GridSelectTreeViewHostItem(selectedGroupItem, true);
                    LaunchConnectionToHostInSchGroup(selectedGroupItem);
                }
            }
            catch(Exception excep)
            {
                Log.WriteLogFile("E @ SchedulerGroupConnectButton_Click : " + excep.ToString());
            }
        }

        /// <summary>
        /// The tooltip text is built when it opens, so the count is current: with PoolHostListCount
        /// 3 it reads the Connect string followed by " (3 available)".
        /// </summary>
        private void SchedulerGroupConnectButton_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel groupItem = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (groupItem != null)
                {
                    Button button = sender as Button;
                    if (button != null)
                    {
                        button.ToolTip = GalviRio.Properties.strings.String_Connect + " (" + groupItem.PoolHostListCount + " available)";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupConnectButton_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts a new attempt for the group: a fresh pool replaces any pool already stored for
        /// the same scheduler UID, and the first host is chosen right away.
        /// </summary>
        private void LaunchConnectionToHostInSchGroup(RemoteHostModel groupItem)
        {
            try
            {
                Log.WriteLogFile("Connect to Group : " + groupItem.GroupName + " - " + groupItem.ResourceSchedulerUid);
                string resourceSchedulerUid = groupItem.ResourceSchedulerUid;

                SchedulerConnectionPool schedulerConnectionPool = new SchedulerConnectionPool(resourceSchedulerUid);
                AddToSchedulerConnectionPoolDic(resourceSchedulerUid, schedulerConnectionPool);

                GoToNextSchedulerHostInGroupToConnect(resourceSchedulerUid);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LaunchConnectionToHostInSchGroup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks the group's pool for a host and acts on the answer. On Success the pool stays in
        /// the dictionary, so a later call with the same UID carries on with the same pool; on
        /// Running or on no host it is removed.
        /// </summary>
        private void GoToNextSchedulerHostInGroupToConnect(string resourceSchedulerUid)
        {
            try
            {
                SchedulerConnectionPool schedulerConnectionPool = GetFromSchedulerConnectionPoolDic(resourceSchedulerUid);

                // A missing pool means no group attempt is active for this UID, for example after
                // it was removed, so nothing is launched.
                if (schedulerConnectionPool == null)
                {
                    Log.WriteLogFile("No Connection pool object in group : " + resourceSchedulerUid);
                    return;
                }

                RemoteHostModel remoteHostModel = null;
                SchedulerHostAvailability retValue = schedulerConnectionPool.GetNextSchedulerHostToConnect(ref remoteHostModel);

                if (retValue == SchedulerHostAvailability.Running)
                {
                    Log.WriteLogFile("Connection with Host is Running : " + remoteHostModel.HostName);
                    RemoveFromSchedulerConnectionPoolDic(resourceSchedulerUid);
                }
                else if (retValue == SchedulerHostAvailability.Success)
                {
                    // The pool's chosen host is passed to LaunchConnectionToHost together with the
                    // fixed flags and an empty string used for every group connection.
                    LaunchConnectionToHost(remoteHostModel, true, string.Empty, true, true);
                }
                else
                {
                    Log.WriteLogFile("No Available host in group : " + resourceSchedulerUid);
                    // The message box is shown through the application dispatcher because this
                    // method can run off the UI thread.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GalviRio.Properties.strings.Access_Denied,
                            GalviRio.Properties.strings.No_Computers_Remote,
                            RPCMessageBoxOperation.CannotConnectNotAvailable);
                    });
                    RemoveFromSchedulerConnectionPoolDic(resourceSchedulerUid);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GoToNextSchedulerHostInGroupToConnect : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a MESSAGE_TO message for one host, carrying the operation, scheduler UID and
        /// connection type, and sends it over the broadcast channel as JSON.
        /// </summary>
        private void SendAllowAccessLoggedInUserTimeoutToRPCHost(string operationType, string hostMachineID, string hostUserTopic, int hostOS, int hostVersion, string schedulerUid, bool isPerformanceViewer)
        {
            try
            {
                HostLoggInStateMessageTo hostStateObj = new HostLoggInStateMessageTo();
                HostLoggInStateMessageToDetails details = new HostLoggInStateMessageToDetails();

                hostStateObj.message_type = "MESSAGE_TO";
                hostStateObj.to_machine_id = hostMachineID;
                hostStateObj.to_username = hostUserTopic;
                // The details type depends on the host OS and version, so hosts at different
                // versions get a type value that matches what they support.
                details.type = GetHostStateTypeToSendHost(hostOS, hostVersion);
                details.operation = operationType;
                details.scheduler_uid = schedulerUid;
                // connection_type is "2" for a performance viewer and "1" for a classic one.
                details.connection_type = (isPerformanceViewer) ? "2" : "1";
                hostStateObj.message_details = details;

                string json = JsonConvert.SerializeObject(hostStateObj);

                SendBroadCastMessage(json);
                Log.WriteLogFile("Scheduler Connection MsgTo Sent " + json);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendAllowAccessLoggedInUserTimeoutToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Decides whether a host may be connected to while a user is logged in on it. A state of
        /// "2" allows it straight away; otherwise the scheduler setting must allow it and the
        /// host's idle time must be at least the configured timeout.
        /// </summary>
        private bool IsAllowAccessLoggedInUser(RemoteHostModel hostItem, HostLoggedInResultDetails hostStateDetailsJsonObj)
        {
            if (hostStateDetailsJsonObj.state != "2")
            {
                int loggedInTimeOut = -1;
                bool isAllowAccess = SchedulerListOperations.GetInstance.GetAllowAccessLoggedInUserTimeout(hostItem, ref loggedInTimeOut);

                int hostIdleTimeOut = 0;
                // An empty or non-numeric idle_time leaves the idle time at 0.
                string idleTime = hostStateDetailsJsonObj.idle_time;
                if (!String.IsNullOrEmpty(idleTime))
                {
                    int.TryParse(idleTime, out hostIdleTimeOut);
                }

                Log.WriteLogFile("Scheduler Connection isAllowAccess : " + isAllowAccess + ", hostIdleTimeOut : " + hostIdleTimeOut + ", loggedInTimeOut : " + loggedInTimeOut);

                if (isAllowAccess)
                {
                    // Worked example: with a timeout of 600 and idle_time "300", 300 is less than
                    // 600 and access is refused; with idle_time "900" it is allowed. If the
                    // timeout is left at -1 and access is allowed, even an idle time of 0 passes.
                    if (hostIdleTimeOut >= loggedInTimeOut)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removing first and then adding makes this a replace, so the newest pool for a scheduler
        /// UID always wins over an older one.
        /// </summary>
        private void AddToSchedulerConnectionPoolDic(string resourceSchedulerUid, SchedulerConnectionPool schedulerConnectionPoolObj)
        {
            RemoveFromSchedulerConnectionPoolDic(resourceSchedulerUid);
            SchedulerConnectionPoolDic.TryAdd(resourceSchedulerUid, schedulerConnectionPoolObj);
        }

        private void RemoveFromSchedulerConnectionPoolDic(string resourceSchedulerUid)
        {
            if (SchedulerConnectionPoolDic.ContainsKey(resourceSchedulerUid))
            {
                SchedulerConnectionPoolDic.TryRemove(resourceSchedulerUid, out _);
            }
        }

        /// <summary>
        /// Returns null when no pool is stored for the UID; callers treat null as no active group
        /// attempt.
        /// </summary>
        private SchedulerConnectionPool GetFromSchedulerConnectionPoolDic(string resourceSchedulerUid)
        {
            if (SchedulerConnectionPoolDic.ContainsKey(resourceSchedulerUid))
            {
                SchedulerConnectionPoolDic.TryGetValue(resourceSchedulerUid, out SchedulerConnectionPool schedulerConnectionPoolObj);
                return schedulerConnectionPoolObj;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Classic viewer path: the host machine name is read from the core viewer message fields
        /// and used to find the active session.
        /// </summary>
        private void UpdateSchedulerPreviousConnectionPoolForClassic(List<string> receivedCoreViewerMessageList)
        {
            try
            {
                string hostMachineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                ActiveConnectionDetails sessiondetails = GetDeatilsFrommActiveConnectionListWithMachineName(hostMachineName);

                UpdateSchedulerPreviousConnectionPool(sessiondetails);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateSchedulerPreviousConnectionPool : " + ex.ToString());
            }
        }

        /// <summary>
        /// Performance viewer path: the active session is found directly by machine ID.
        /// </summary>
        private void UpdateSchedulerPreviousConnectionPoolForPerformance(string machineId)
        {
            try
            {
                ActiveConnectionDetails sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(machineId);

                UpdateSchedulerPreviousConnectionPool(sessiondetails);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateSchedulerPreviousConnectionPoolForPerformance : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only sessions opened through a connection pool are recorded. The host's machine ID is
        /// saved under a key built from the scheduler ID, in the section named by the current user,
        /// so the next group connect can find the host used last time.
        /// </summary>
        private void UpdateSchedulerPreviousConnectionPool(ActiveConnectionDetails sessiondetails)
        {
            if (sessiondetails != null && sessiondetails.IsConnectionPool)
            {
                string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("PreviousConnectionPoolHost_" + sessiondetails.Resource_Scheduler_Id, sessiondetails.HostMachineId, strUsername);
                RemoveFromSchedulerConnectionPoolDic(sessiondetails.HostMachineId);
            }
        }

        /// <summary>
        /// Looks up the active session by machine name; when it came from a connection pool, the
        /// pool entry is removed.
        /// </summary>
        private void ClearSchedulerConnectionPoolDicWithMachineName(string hostDesc)
        {
            try
            {
                ActiveConnectionDetails sessiondetails = GetDeatilsFrommActiveConnectionListWithMachineName(hostDesc);
                if (sessiondetails != null && sessiondetails.IsConnectionPool)
                {
                    RemoveFromSchedulerConnectionPoolDic(sessiondetails.HostMachineId);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearSchedulerConnectionPoolDic : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same as the machine-name version, but the active session is looked up by machine ID.
        /// </summary>
        private void ClearSchedulerConnectionPoolDicWithMachineID(string machineID)
        {
            try
            {
                ActiveConnectionDetails sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(machineID);
                if (sessiondetails != null && sessiondetails.IsConnectionPool)
                {
                    RemoveFromSchedulerConnectionPoolDic(sessiondetails.HostMachineId);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearSchedulerConnectionPoolDic : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each listed hostOS value has its own minimum version: hostOS 2 at version 7737 fails and
        /// at 7738 passes, and any hostOS value not listed here always fails.
        /// </summary>
        public bool VersionCheckForSchedulerHostSupport(int hostOS, int hostVersion)
        {
            try
            {
                if (((hostOS == 1) && (hostVersion >= 7691)) ||
                   ((hostOS == 2) && (hostVersion >= 7738)) ||
                   ((hostOS == 6) && (hostVersion >= 5102)))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VersionCheckForSchedulerHostSupport : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sweeps open scheduler items in a fixed order: comment window, remote sessions, file
        /// transfer windows, command line windows, then video chat.
        /// </summary>
        public void VerifyRunningSchedulerConnections()
        {
            try
            {
                CloseIfCommentWindowOpen();
                CloseConnectionIfHostDoesntExistsInScheduler();
                // File transfer and command line share one routine; the exe name and its suffix,
                // "_ft" or "_cl", tell it which windows to check.
                CloseFTConnectionIfHostDoesntExistsInScheduler(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer), "_ft");
                CloseFTConnectionIfHostDoesntExistsInScheduler(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine), "_cl");
                CloseVideoChatIfHostDoesntExistsInScheduler();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VerifyRunningSchedulerConnections : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the UI thread because it reads and closes the dynamically loaded user control.
        /// </summary>
        private void CloseIfCommentWindowOpen()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        var commentuserControl = LoadDynamicUserControl.Content;
                        if (commentuserControl is Comments)
                        {

                            using (Comments objcom = commentuserControl as Comments)
                            {
                                if (objcom != null)
                                {
                                    // The host must match on both machine ID and scheduler UID; if
                                    // CompleteHostListScheduler is null, the lookup also returns
                                    // null and the comment window is closed.
                                    RemoteHostModel remoteHostModel = CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == objcom.hostDetails.MachineID && x.ResourceSchedulerUid == objcom.hostDetails.ResourceSchedulerUid);
                                    if (remoteHostModel == null)
                                    {
                                        Log.WriteLogFile("Close Comment Window as Host is not present : " + objcom.hostDetails.HostName);
                                        objcom.CloseCommentWindow();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E UpdateDescriptionIfCommentWindowOpen : " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Every active session is passed to CloseSchedulerConnection; this method itself does no
        /// filtering.
        /// </summary>
        private void CloseConnectionIfHostDoesntExistsInScheduler()
        {
            try
            {
                List<ActiveConnectionDetails> activeConnectionDetailsList = GetAllDeatilsFrommActiveConnectionList();

                foreach (ActiveConnectionDetails sessiondetails in activeConnectionDetailsList)
                {
                    CloseSchedulerConnection(sessiondetails);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseConnectionIfHostDoesntExistsInScheduler : " + ex.ToString());
            }
        }
    }
}
