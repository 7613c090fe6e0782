/*
 * Starts and stops the background threads that wait for service events, and handles turning the
 * host off and setting it up again, all on the partial RemotePCMainUI window. The configured-case
 * start and stop methods pair up field by field in objListOfThreads, and IsEnableSuiteWebsocket
 * decides whether the polling fallback threads join them. DisableHost stops the service, swaps
 * configured threads for non-configured ones and updates the tray and banner on the UI dispatcher,
 * while UpdateValuesAfterConfigure pushes user, group, login and WOL values to the service after
 * set-up. The scheduler checks either allow an action at once or record a pending request, message
 * the host and start a 5000 ms timer; ParseWebsocketForHostLoggedInState later matches the host's
 * reply to that record, stops the timer and carries out or refuses the action.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using GalviRio.Listing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Thread Initialization Methods…

        /// <summary>
        /// Start Thread depending on configured :
        /// </summary>
        public void StartConfiguredCaseThreads()
        {
            // One try wraps every start, so an exception from any CreateThread call skips the
            // threads after it and is only logged. Each thread's field is passed by reference, and
            // StopConfiguredCaseThreads aborts the same fields, so a thread added here needs a
            // matching abort there.
            try
            {
                // The polling fallback threads start only when the suite websocket flag is off;
                // StopConfiguredCaseThreads tests the same flag before stopping them.
                if (!this.IsEnableSuiteWebsocket)
                {
                    WebSocketFallbackEventsfromService();
                }

                ThreadFunctions.CreateThread(AwaitHostRemoveEventFromService, ref objListOfThreads.RemovedHostEventFromServiceThread);
                ThreadFunctions.CreateThread(RemoveMailEvent, ref objListOfThreads.SelfMachineRemovedFromServiceThread);
                ThreadFunctions.CreateThread(WebDashBoardMachineRemovedFromService, ref objListOfThreads.WebDashBoardMachineRemovedFromServiceThread);
                ThreadFunctions.CreateThread(WaitForOTPErrorReportEvent, ref objListOfThreads.OTPErrorReportFromServiceThread);
                ThreadFunctions.CreateThread(WaitForMany2OneCountEvent, ref objListOfThreads.WaitForMany2OneCountEventFromServiceThread);
                ThreadFunctions.CreateThread(WaitForReconnectionEvent, ref objListOfThreads.WaitForReconnectionFromServiceThread);
                ThreadFunctions.CreateThread(WaitForReconnectionSuccessEvent, ref objListOfThreads.WaitForReconnectionSuccessfulFromServiceThread);
                ThreadFunctions.CreateThread(WaitForReconnectionEndEvent, ref objListOfThreads.WaitForReconnectionEndFromServiceThread);
                ThreadFunctions.CreateThread(WaitForPnoJsonUpdateEventFromService, ref objListOfThreads.PerformanceHostPnoValuesThread);
                ThreadFunctions.CreateThread(WaitForPnoJsonUpdateProxyLatencyUpdateEventFromService, ref objListOfThreads.PerformanceHostPnoValuesProxyLatencyUpdateThread);
                ThreadFunctions.CreateThread(RPCBlankHostScreenOperationEvent, ref objListOfThreads.BlankHostScreenOperationEventThread);
                ThreadFunctions.CreateThread(RemotePrinterOperationEvent, ref objListOfThreads.RemotePrinterOperationEventThread);
                ThreadFunctions.CreateThread(WaitingForLeaveNoteEvent, ref objListOfThreads.StickyNoteThread);
                // These three thread bodies are methods of the EnterPrisePolicySettings singleton
                // rather than of this window, but their thread fields still live in
                // objListOfThreads.
                ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.AwaitPolicySettingUpdateForComputerEvent, ref objListOfThreads.AwaitPolicySettingUpdateForComputerEventThread);
                ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.AwaitPolicySettingUpdateEvent, ref objListOfThreads.AwaitPolicySettingUpdateEventThread);
                ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.AwaitPolicyDeleteEvent, ref objListOfThreads.AwaitPolicyDeleteEventThread);
                ThreadFunctions.CreateThread(WaitForVideoChatFromHostEvent, ref objListOfThreads.WaitForRPCVideoChatFromHostEventthread);
                ThreadFunctions.CreateThread(AwaitForBackupActivateEvent, ref objListOfThreads.AwaitForBackupActivateEventthread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartConfiguredCaseThreads : " + ex.ToString());
            }
        }

        /// <summary>
        /// WebSocketFallbackEventsfromService - Need to call this method only when websocket feature is disabled
        /// </summary>
        private void WebSocketFallbackEventsfromService()
        {
            try
            {
                // The five listing threads (full and incremental refresh, machine removal, group
                // update and file vault error) start only when IsRegularHost returns false; the
                // two settings threads below start for every host type.
                if (!GetInstance.IsRegularHost())
                {
                    //listing call handle here
                    ThreadFunctions.CreateThread(FullRefreshFromService, ref objListOfThreads.FullRefreshFromServiceThread);
                    ThreadFunctions.CreateThread(IncrementalRefreshFromService, ref objListOfThreads.IncrementalRefreshFromServiceThread);
                    ThreadFunctions.CreateThread(MachineRemovedFromService, ref objListOfThreads.MachineRemovedFromServiceThread);
                    ThreadFunctions.CreateThread(WaitForGroupUpdateEvent, ref objListOfThreads.GroupUpdateFromServiceThread);
                    ThreadFunctions.CreateThread(WaitForMACFileVaultErrorEvent, ref objListOfThreads.MACFileVaultErrorFromServiceThread);
                }

                ThreadFunctions.CreateThread(AwaitUserComputerSettingChangedEventFromService, ref objListOfThreads.AwaitForUserComputerSettingChangedEventThread);
                ThreadFunctions.CreateThread(AwaitForAccountUpgradeEventFromService, ref objListOfThreads.AwaitForAccountUpgradeEventthread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ WFEFS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// StopWebSocketFallbackEventsfromService - Need to call this method only when websocket feature is disabled
        /// </summary>
        private void StopWebSocketFallbackEventsfromService()
        {
            try
            {
                // All seven fallback fields are aborted whatever the host type, including the five
                // listing threads that WebSocketFallbackEventsfromService does not start for a
                // regular host.
                ThreadFunctions.AbortThread(ref objListOfThreads.FullRefreshFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.IncrementalRefreshFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.MachineRemovedFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.GroupUpdateFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.MACFileVaultErrorFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitForUserComputerSettingChangedEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitForAccountUpgradeEventthread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SWFEFS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Start Thread depending on not configured :
        /// </summary>
        public void StartNonConfiguredCaseThreads()
        {
            // Only the thread that runs CreateWebsocket is started here, and only when
            // IsEnableSuiteWebsocket is false; with the flag on, this method does nothing.
            if (!IsEnableSuiteWebsocket)
            {
                ThreadFunctions.CreateThread(CreateWebsocket, ref objListOfThreads.SuiteWebsocketForRefreshThread);
            }
        }

        /// <summary>
        /// Method to stop all running threads from Configured case.
        /// </summary>
        public void StopConfiguredCaseThreads()
        {
            try
            {
                // Aborts follow the order of the starts in StartConfiguredCaseThreads, fallback
                // threads first. As in the start method, one try covers all of them, so an
                // exception stops the remaining aborts.
                if (!IsEnableSuiteWebsocket)
                {
                    StopWebSocketFallbackEventsfromService();
                }

                ThreadFunctions.AbortThread(ref objListOfThreads.RemovedHostEventFromServiceThread);

                //Self machine removed from service
                ThreadFunctions.AbortThread(ref objListOfThreads.SelfMachineRemovedFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WebDashBoardMachineRemovedFromServiceThread);

                ThreadFunctions.AbortThread(ref objListOfThreads.OTPErrorReportFromServiceThread);

                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForMany2OneCountEventFromServiceThread);

                //Reconnection
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForReconnectionFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForReconnectionSuccessfulFromServiceThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForReconnectionEndFromServiceThread);

                //Performance
                ThreadFunctions.AbortThread(ref objListOfThreads.PerformanceHostPnoValuesThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.PerformanceHostPnoValuesProxyLatencyUpdateThread);

                ThreadFunctions.AbortThread(ref objListOfThreads.BlankHostScreenOperationEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.RemotePrinterOperationEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.StickyNoteThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitPolicySettingUpdateForComputerEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitPolicySettingUpdateEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitPolicyDeleteEventThread);
                ThreadFunctions.AbortThread(ref objListOfThreads.WaitForRPCVideoChatFromHostEventthread);
                ThreadFunctions.AbortThread(ref objListOfThreads.AwaitForBackupActivateEventthread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopConfiguredCaseThreads : " + ex.ToString());
            }
        }

        /// <summary>
        /// Method to stop all running threads from Not Configured case.
        /// </summary>
        public void StopNonConfiguredCaseThreads()
        {
            // Mirrors StartNonConfiguredCaseThreads: the websocket refresh thread is aborted only
            // when the suite websocket flag is off.
            if (!IsEnableSuiteWebsocket)
            {
                ThreadFunctions.AbortThread(ref GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
            }
        }

        #endregion Thread Initialization Methods...

        #region Configured Methods

        /// <summary>
        /// Method to Disable the host
        /// </summary>
        public void DisableHost(DeactivateHostSystem disableType)
        {
            // Steps run in a fixed order: ini flags, WOL reset, service stop, thread swap and UI
            // update, then email alert and performance json reset. For example, ExitFromTray sends
            // the WOL reset and stops the service but keeps every thread running, skips the tray
            // and banner update and reports the alert with isSignedOut false. LogoutApplication
            // stops the configured threads but starts no non-configured ones and skips the tray
            // and banner update.
            try
            {
                //Don't remember me

                if (ConfigurationIniFile.GetInstance.Read("ForceFullRM", "General Settings") == "1")
                {
                    // A ForceFullRM value of "1" acts once: it clears RememberMe and then resets
                    // itself to "0", so a later disable with the flag at "0" keeps RememberMe as
                    // it is.
                    ConfigurationIniFile.GetInstance.Write("RememberMe", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ForceFullRM", "0", "General Settings");
                }

                //Reset WOL MID for host
                if (DeactivateHostSystem.Remove != disableType)
                {
                    // An empty value is sent as the reset; Remove is the one disable type that
                    // skips this message.
                    EventsToService.GetInstance.NotifyWOLUpdateToService(string.Empty);
                }

                //Stop RPC Service
                StopRemotePCService();

                // ExitFromTray skips the whole block below, so threads, tray status, banner and
                // self machine details keep their current state.
                if (DeactivateHostSystem.ExitFromTray != disableType)
                {
                    //Temp fix, when app has taken too much time to start - self machine should be viewed by __Self__ or 2 key combinations.
                    if (DeactivateHostSystem.DisableNow == disableType)
                    {
                        //when signing out or disabling
                        GalviRio.Listing.Incremental.GetInstance.ShowSelfMachineOfflineQuickly();
                    }


                    //stop all threads
                    StopConfiguredCaseThreads();

                    // The non-configured threads and the UI update are skipped on
                    // LogoutApplication but run for the other non-tray types such as DisableNow
                    // and Remove.
                    if (disableType != DeactivateHostSystem.LogoutApplication)
                    {
                        //start non configured threads
                        StartNonConfiguredCaseThreads();

                        try
                        {
                            // Tray and banner changes touch WPF objects, so they run synchronously
                            // on the application dispatcher. The null-conditional operators skip
                            // them when there is no current application or dispatcher, and the
                            // inner try keeps a UI failure from stopping the email alert and json
                            // reset below.
                            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                //Logout or Disabled or Removed
                                UpdateSystemTrayOptionsAndStatus();

                                //Show configure banner if needed.
                                this.ShowConfigureNowBanner(disableType);

                            });
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ DH [" + ex.ToString());
                        }
                    }

                    // Runs for every type except ExitFromTray, LogoutApplication included.
                    ShowSelfMachineDetails();

                }

                // The description is read after the service stop and thread changes and names the
                // machine in the email alert on both branches.
                string hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");

                Log.WriteLogFile("hostDesc from hostdesc ini [" + hostDesc + "]");

                if (disableType == DeactivateHostSystem.Remove)
                {
                    Log.WriteLogFile("RemoveComputerEmailAlert");
                    CommonMethods.GetInstance.RemoveComputerEmailAlert(hostDesc);
                }
                else
                {
                    // isSignedOut is true for every type that reaches here except ExitFromTray,
                    // because Remove took the other branch.
                    bool isSignedOut = (disableType != DeactivateHostSystem.ExitFromTray);
                    Log.WriteLogFile("DisableComputerEmailAlert");
                    CommonMethods.GetInstance.DisableComputerEmailAlert(hostDesc, isSignedOut);
                }

                // A new default PerformanceHostConfigure is written as the host's configure state,
                // and this runs for every disable type, ExitFromTray included.
                PerformanceHostJson.GetInstance.UpdateJsonSettingHostConfigureState(new PerformanceHostConfigure());

            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisableHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Chooses between the lower banner and the centered empty-list button. Remove shows the
        /// lower banner only for the full suite and only when CanShowLowerConfigureBanner allows
        /// it; when it does not, the centered button appears only with no search text and the
        /// filter at ComputerFilter.Default. Other disable types show the lower banner whenever
        /// IsFullSuite is true. Nothing is shown when the current user control rejects the banner.
        /// </summary>
        private void ShowConfigureNowBanner(DeactivateHostSystem disableType)
        {
            // Any exception here is swallowed without logging, so it never reaches the dispatcher
            // call in DisableHost.
            try
            {
                if (CanShowConfigureNowWithCurrentUserControl())
                {
                    if (disableType == DeactivateHostSystem.Remove)
                    {
                        if (CanShowLowerConfigureBanner())
                        {
                            if (IsFullSuite())
                            {
                                DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                Log.WriteLogFile("Showing ConfigureNow lower banner @ DH");
                            }
                        }
                        else
                        {
                            // Search text and filter are read at this moment; a user with an
                            // active search or a non-default filter sees neither banner nor
                            // button.
                            SearchFilter searchFilterObj = GetSearchPatternAndType();

                            if (string.IsNullOrEmpty(searchFilterObj.search) && (searchFilterObj.filter == ComputerFilter.Default))
                            {
                                spEmptyListConfigureNow.Visibility = Visibility.Visible;
                                Log.WriteLogFile("Showing center ConfigureNow button @ DH");
                            }
                        }
                    }
                    else
                    {
                        if (IsFullSuite())
                        {
                            DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Not Showing ConfigureNow lower banner @ DH");

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts at true and only turns false when CompleteHostList is non-null and empty. A null
        /// CompleteHostList or a null GroupsList keeps the result true, because each
        /// null-conditional count comparison is then false. Once set false, no later step sets it
        /// back to true.
        /// </summary>
        public bool CanShowLowerConfigureBanner()
        {
            bool canShowBanner = true;

            try
            {
                if (CompleteHostList?.Count == 0)
                {
                    // No groups at all hides the banner; the role checks below still run but can
                    // only keep it false.
                    if (GroupsList?.Count == 0)
                    {
                        canShowBanner = false;
                    }
                    if (ObjUt.User)
                    {
                        // For a user with one or two groups, any group whose TeamId is "-1" or
                        // "-3" hides the banner. Example: no hosts and groups with ids "-1" and
                        // "42" give false, while three groups, even one of them "-1", give true.
                        if (GroupsList?.Count == 1 || GroupsList?.Count == 2)
                        {
                            foreach (GroupModel item in GroupsList)
                            {
                                if (item.TeamId == "-1" || item.TeamId == "-3")
                                {
                                    canShowBanner = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For other accounts only a single group with TeamId "-1" hides it; two
                        // groups such as "-1" and "5" leave it true.
                        if (GroupsList?.Count == 1 && GroupsList[0].TeamId == "-1")
                        {
                            canShowBanner = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the value reached so far is returned.
                Log.WriteLogFile("E @ CLCB [" + ex.ToString() + "]");
            }
            return canShowBanner;
        }

        /// <summary>
        /// Method to Stop RemotePC Service
        /// </summary>
        public void StopRemotePCService()
        {
            try
            {
                // Trim lets a value with stray spaces still match. A ServiceType of "3" becomes
                // "1" and the other two keys are left alone; any other value, an empty read
                // included, writes "0" to ServiceType, ServiceStarted and InSession.
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "1", "General Settings");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");

                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");

                    ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
                }

                // The restart notice goes out after the ini writes on both branches, and the log
                // line reads the same whichever branch ran.
                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ StopRS setting service startevent 0/0");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StopRemotePCService : " + ex.ToString());
            }
        }

        /// <summary>
        /// Method to update values to ini and service after successfully configure
        /// </summary>
        public void UpdateValuesAfterConfigure(bool isEntuser, bool isFreshConfigure, string machineName, string groupName)
        {
            try
            {
                //when entuser is true, group will be updated by service.
                Thread.Sleep(8000);

                // The add-alert request is made only on a fresh configure, not when an already
                // configured machine is set up again.
                if (isFreshConfigure)
                {
                    //Receive alert notification emails when we remove the host
                    CommonMethods.GetInstance.AddComputerEmailAlert(machineName);
                }

                // This user name from the DesktopIconClick section is also the section name for
                // the per-user keys AllowWinAuth and WOLMID used below.
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                string groupIdNow;

                if (isEntuser)
                {
                    // The DEFAULT group name maps straight to id "-1"; any other name is looked up
                    // in GroupsList by exact TeamName, and an unknown name or a null list yields
                    // null, in which case no group update is sent.
                    if (groupName != Properties.strings.DEFAULT)
                    {
                        groupIdNow = this.GroupsList?.FirstOrDefault(x => x.TeamName == groupName)?.TeamId;
                    }
                    else
                    {
                        groupIdNow = "-1";
                    }

                    if (!string.IsNullOrEmpty(groupIdNow))
                    {
                        EventsToService.GetInstance.NotifySetGroupUpdateEventToService(groupIdNow, userName);
                    }

                    //AWL value will be in configuration ini, but gets updated in user ini only after logging in, so update it.
                    string awl = ConfigurationIniFile.GetInstance.Read(userName, "AWL");

                    // The value is read from the AWL section with the user name as key and copied
                    // to AllowWinAuth in the user's own section; whatever Read returns, empty
                    // included, is copied as is.
                    ConfigurationIniFile.GetInstance.Write("AllowWinAuth", awl, userName);
                }
                else
                {
                    // Non-enterprise users get AllowWinAuth "0" only when the key reads empty or
                    // null; an existing value is kept.
                    if (string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("AllowWinAuth", userName)))
                    {
                        ConfigurationIniFile.GetInstance.Write("AllowWinAuth", "0", userName);
                    }
                }
                // Sent for both user kinds, after AllowWinAuth has been written on either branch.
                EventsToService.GetInstance.NotifyWindowsLoginChangeToService();

                //scenario : If user changes WOL MID for a host and signs in back,
                //Performance connection json update doesn’t have the WOL MID to notify to other users.
                //so it is sent whenever host signs in

                string wolmID = ConfigurationIniFile.GetInstance.Read("WOLMID", userName);
                // The WOL MID from the user's section is sent even when it reads empty.
                EventsToService.GetInstance.NotifyWOLUpdateToService(wolmID);


                UpdatePerformanceHostJsonEnableDisable();

                // This inner try keeps a policy failure from skipping the host name update that
                // follows.
                try
                {
                    // When ObjUt.User is false, policy data is fetched on its own thread;
                    // otherwise a fixed settings object is handed to a thread that takes it as its
                    // parameter.
                    if (!ObjUt.User)
                    {
                        ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref objListOfThreads.GetPolicyInformationThread);
                    }
                    else
                    {
                        PerformanceHostComputerSettings objPerformanceHostComputerSetting = new PerformanceHostComputerSettings()
                        {
                            blank_host_screen_insession = true,
                            remote_sound = true,
                            idle_timeout_status = false,
                            idle_timeout_minutes = 0,
                            lock_host_screen_onsession_end = false,
                            file_transfer = true,
                            block_remote_input = true,
                            Policy_unique_id = string.Empty,
                            deployement_id = string.Empty
                        };

                        ThreadFunctions.CreateObjectParameterThread(UpdatePerformanceHostJsonComputerSetting, ref objListOfThreads.PolicyComputerSettingsUpdateThread, objPerformanceHostComputerSetting);
                    }
                }
                catch (Exception excep)
                {
                    Log.WriteLogFile("E @ UpdateValuesAfterConfigure while updating performance host json values for policy [" + excep.ToString() + "]");
                }

                // Runs last, after every service message above; only an exception caught by the
                // outer catch skips it.
                UpdateRemotePCHostNameToBriveDor360(true);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateValuesAfterConfigure : " + ex.ToString());
            }
        }

        /// <summary>
        /// Method to Check Machine Name Exists in List
        /// </summary>
        /// <param name="hostDesc"></param>
        /// <returns></returns>
        private bool CheckMachineNameExistsinList(string hostDesc)
        {
            string machineID;
            try
            {
                // A null or empty name returns false without reading the ini. Otherwise the name
                // match is exact and case-sensitive, so "Office" and "office" differ, and a host
                // counts only when its MachineID differs from this machine's ID, so the machine's
                // own entry never counts as a duplicate. A null CompleteHostList gives null, which
                // the == true comparison turns into false.
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                    return CompleteHostList?.Any(x => string.Equals(x.HostName, hostDesc) && !string.Equals(x.MachineID, machineID)) == true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckMachineNameExistsinList : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Method to check emoji character is available
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        private bool IsEmojiCharacter(string machineName)
        {
            // \p{Cs} matches a UTF-16 surrogate code unit, which appears for any character outside
            // the Basic Multilingual Plane, most emoji among them; a pipe or colon also counts. A
            // null machineName throws NullReferenceException at Contains.
            Regex r = new Regex(@"\p{Cs}");
            return machineName.Contains("|") || machineName.Contains(":") || r.IsMatch(machineName);
        }

        #endregion Configured Methods

        #region "Websocket"

        /// <summary>
        /// Checks whether the scheduler allows the connection now, otherwise asks the host for its login state
        /// </summary>
        /// <param name="isPerformanceConnect">If this param is true then the host state request is sent for a performance connection</param>
        /// <returns></returns>
        private bool ValidateSchedulerAllowConnection(RemoteHostModel hostItem, bool isPerformanceConnect, bool isConnectionPool)
        {
            // Check order matters: an old host version gets a dialog and false before any request
            // is recorded, and a request already pending for this machine and SchedulerConnection
            // returns false without sending another.
            if (!VersionCheckForSchedulerHostSupport(hostItem.HostOS, hostItem.iHostVersion))
            {
                // Invoke is synchronous, so this thread waits until the dialog call on the
                // dispatcher returns.
                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Confirmation, string.Format(Properties.strings.Scheduled_Remote_Notice, ProductInfo.Name), RPCMessageBoxOperation.CannotConnectOldSchHost)));

                return false;
            }

            ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.SchedulerConnection;

            if (IsPreviousHostStateMessageInProgress(hostItem.MachineID, operationType))
            {
                return false;
            }

            // When the scheduler allows the logged-in user, the method returns true and the caller
            // connects at once, with no host message.
            bool isAllowConnection = SchedulerListOperations.GetInstance.AllowAccessLoggedInUser(hostItem);

            Log.WriteLogFile("CoreViewer Launch Host : " + hostItem.HostName + ", isAllowConnection : " + isAllowConnection.ToString());

            if (!isAllowConnection)
            {
                // The performance flag is set only when requested and the host version supports
                // it; it is kept in the pending record and passed in the host message.
                bool isPerformanceViewer = isPerformanceConnect && VersionCheckForPerformanceConnection(hostItem);

                GetHostStateDetails sessionDetails = new GetHostStateDetails()
                {
                    HostMachineId = hostItem.MachineID,
                    UserTopic = hostItem.UserName,
                    Operation = operationType,
                    IsPerformanceConnection = isPerformanceViewer,
                    Resource_Scheduler_Id = hostItem.ResourceSchedulerUid,
                    IsConnectionPool = isConnectionPool
                };

                // The pending record is stored before the message is sent and the timer started,
                // so the reply handled by ParseWebsocketForHostLoggedInState can find it; that
                // method stops the 5000 ms timer. The false return means the caller must not
                // connect now, and any connection is launched from the reply.
                AddDetailsToGetHostStateList(sessionDetails);

                SendAllowAccessLoggedInUserTimeoutToRPCHost("scheduler_connection", hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion, hostItem.SchedulerUid, isPerformanceViewer);

                StartConnectionTimer(operationType, hostItem.MachineID, 5000);

                return false;
            }
            return true;
        }


        /// <summary>
        /// Checks whether the scheduler allows the operation now, otherwise asks the host for its login state
        /// </summary>
        /// <returns></returns>
        private bool ValidateSchedulerAllowConnection(RemoteHostModel hostItem, ResponseFromHostMessageTo operationType)
        {
            // Same version and pending checks as the connection overload, but keyed on the given
            // operation type.
            if (!VersionCheckForSchedulerHostSupport(hostItem.HostOS, hostItem.iHostVersion))
            {
                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() =>
                CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Confirmation, string.Format(Properties.strings.Scheduled_Remote_Notice, ProductInfo.Name), RPCMessageBoxOperation.CannotConnectOldSchHost)));

                return false;
            }

            if (IsPreviousHostStateMessageInProgress(hostItem.MachineID, operationType))
            {
                return false;
            }

            bool isAllowConnection = SchedulerListOperations.GetInstance.AllowAccessLoggedInUser(hostItem);

            Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", isAllowConnection : " + isAllowConnection.ToString());

            if (!isAllowConnection)
            {
                // Unlike the connection overload, this one skips the host message when a scheduler
                // session to this machine is already active and a classic session, or a supported
                // performance session, to the same host name is found; it then returns true.
                ActiveConnectionDetails connectionActiveDetails = GetDeatilsFromActiveConnectionListWithMachineID(hostItem.MachineID);

                //Already a session is running for this host, sending host state json through websocket every time could possibly result in websocket msg block delay
                if (!string.IsNullOrEmpty(connectionActiveDetails?.Resource_Scheduler_Id))
                {
                    Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", Session is Active");
                    if (CheckRegularConnectedORNotExists(hostItem.HostName))
                    {
                        Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", Classic Session is Active so procced for connection");
                        return true;
                    }
                    else if (VersionCheckForPerformanceConnection(hostItem) && CheckPerfConnectedORNotExists(hostItem.HostName))
                    {
                        Log.WriteLogFile(operationType.ToString() + " -> Host : " + hostItem.HostName + ", Performance Session is Active so procced for connection");
                        return true;
                    }
                }

                // No performance or connection-pool flag is set here, and the host message always
                // passes false for performance.
                GetHostStateDetails sessionDetails = new GetHostStateDetails()
                {
                    HostMachineId = hostItem.MachineID,
                    UserTopic = hostItem.UserName,
                    Operation = operationType,
                    Resource_Scheduler_Id = hostItem.ResourceSchedulerUid
                };

                AddDetailsToGetHostStateList(sessionDetails);

                // The message type is the map key whose value is this operation; an operation
                // missing from the map yields an empty type that is still sent.
                string messageType = GetHostStateTypeForOperationType(operationType);

                SendAllowAccessLoggedInUserTimeoutToRPCHost(messageType, hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion, hostItem.SchedulerUid, false);

                StartConnectionTimer(operationType, hostItem.MachineID, 5000);

                return false;

            }
            return true;
        }

        /// <summary>
        /// Handles the host's reply to a pending login-state request. The reply's operation string
        /// picks the operation, and from_machine_id with that operation finds both the timer to
        /// stop and the pending record. The timer is stopped before the record lookup, so a reply
        /// with no matching record still cancels it.
        /// </summary>
        private void ParseWebsocketForHostLoggedInState(string json)
        {
            try
            {
                Log.WriteLogFile("ParseWebsocketForHostLoggedInState : " + json);

                // A JSON literal null gives a null result and nothing happens; malformed JSON
                // throws and is logged by the outer catch.
                HostLoggedInResultDetails objHostLoggedInResultDetails = JsonConvert.DeserializeObject<HostLoggedInResultDetails>(json);

                if (objHostLoggedInResultDetails != null)
                {
                    //Find result Operation type
                    ResponseFromHostMessageTo operationType = GetOperationTypeForGetHostState(objHostLoggedInResultDetails.operation);

                    //Find Host machine ID
                    string hostMachineID = objHostLoggedInResultDetails.from_machine_id;

                    HostConnectionTimer timerDetails = new HostConnectionTimer()
                    {
                        Operation = operationType,
                        HostMachineID = hostMachineID,
                    };

                    StopConnectionTimer(timerDetails);

                    GetHostStateDetails sessionDetails = GetDetailsFromHostStateListWithMachineID(hostMachineID, operationType);

                    //If we do not have any details that means no operation is pending for that host
                    if (sessionDetails == null)
                    {
                        Log.WriteLogFile(operationType.ToString() + " -> ParseWebsocketForHostLoggedInState : host details is null : " + hostMachineID);

                        return;
                    }

                    // The host item is found by machine ID together with the resource scheduler ID
                    // kept in the pending record.
                    RemoteHostModel hostItem = GetHosItemWithMachineID(hostMachineID, sessionDetails.Resource_Scheduler_Id);

                    //If we fail to obtain Item Details,delete from State List
                    if (hostItem == null)
                    {
                        Log.WriteLogFile(operationType.ToString() + " -> ParseWebsocketForHostLoggedInState : host Item is null : " + hostMachineID);

                        RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationType);

                        return;
                    }

                    switch (operationType)
                    {
                        case ResponseFromHostMessageTo.FileTransfer:
                            // connection_type "2" marks a performance file transfer. State "2"
                            // goes to ProcessFileTransferOnHostSignOutState with the pending
                            // record; any other state copies the record's personal key and Windows
                            // credentials onto the host item before ProcessFileTransfer, so values
                            // taken when the request was made replace the item's own.
                            bool isFTPerformance = (objHostLoggedInResultDetails.connection_type == "2");
                            if (objHostLoggedInResultDetails.state == "2")
                            {
                                ProcessFileTransferOnHostSignOutState(sessionDetails, hostItem, isFTPerformance);
                            }
                            else
                            {
                                hostItem.HostKey = sessionDetails.PersonalKey;                                        //assigning diff Personnel key value
                                hostItem.HostOSUser = sessionDetails.WinAuthUserName;                //assigning diff Win auth username
                                hostItem.HostOSPass = sessionDetails.WinAuthPassword;                //assigning diff Win auth password

                                ProcessFileTransfer(hostItem, isFTPerformance, true);
                            }
                            // The pending record is removed after either branch, so a second reply
                            // for the same machine and operation finds nothing and returns early.
                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationType);
                            break;

                        case ResponseFromHostMessageTo.WhiteBoard:
                            bool isPerfViewer = objHostLoggedInResultDetails.connection_type == "2";
                            // Only state "0" opens the whiteboard; every other state shows the
                            // error popup.
                            if (objHostLoggedInResultDetails.state == "0")
                            {
                                ShowWhiteBoardPopup(hostItem.HostName, isPerfViewer, hostMachineID, hostItem.HostOS.ToString(), hostItem.iHostVersion);
                            }
                            else
                            {
                                ShowWhiteBoardErrorPopup(hostItem.HostName, isPerfViewer);
                            }

                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationType);
                            break;

                        case ResponseFromHostMessageTo.Chat:
                            // Here only state "2" is refused; every other state sends the chat
                            // message and launches chat.
                            if (objHostLoggedInResultDetails.state == "2")
                            {
                                ShowChatErrorPopup(hostItem.HostName);
                            }
                            else
                            {
                                SendChatMessageToHostAndLaunchChat(hostItem, false);
                            }
                            RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationType);
                            break;

                        case ResponseFromHostMessageTo.SchedulerConnection:
                            {
                                bool isPerformanceViewerConnection = objHostLoggedInResultDetails.connection_type == "2";
                                bool isConnectionPool = sessionDetails.IsConnectionPool;
                                // IsAllowAccessLoggedInUser decides from both the host item and
                                // the reply. If allowed, the launch runs synchronously on the
                                // dispatcher with the performance flag from the reply's
                                // connection_type. If refused within a connection pool, the
                                // pending record is removed and the next scheduler host is tried
                                // with the record's Resource_Scheduler_Id; otherwise a busy dialog
                                // is shown.
                                if (IsAllowAccessLoggedInUser(hostItem, objHostLoggedInResultDetails))
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => LaunchConnectionToHost(hostItem, isPerformanceViewerConnection, string.Empty, isConnectionPool, false)));
                                }
                                else if (isConnectionPool)
                                {
                                    RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationType);
                                    GoToNextSchedulerHostInGroupToConnect(sessionDetails.Resource_Scheduler_Id);
                                }
                                else
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Connection_Failed, hostItem.HostName + " " + Properties.strings.String_Host_Is_Busy, RPCMessageBoxOperation.SchedulerConnectionFailed)));
                                }
                            }
                            break;

                        case ResponseFromHostMessageTo.SchedulerFileTransfer:
                            // A file transfer needs both an allowed reply and state "2"; only then
                            // is the pending record removed and the sign-out-state transfer run.
                            // Either refusal shows the same file transfer notice.
                            if (IsAllowAccessLoggedInUser(hostItem, objHostLoggedInResultDetails))
                            {
                                if (objHostLoggedInResultDetails.state == "2")
                                {
                                    RemoveDetailsFromGetHostStateListWithMachineID(hostMachineID, operationType);
                                    bool isFTPerformanceVw = objHostLoggedInResultDetails.connection_type == "2";
                                    ProcessFileTransferOnHostSignOutState(sessionDetails, hostItem, isFTPerformanceVw);
                                }
                                else
                                {
                                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Confirmation, Properties.strings.Scheduled_Remote_Notice_FileTransfer, RPCMessageBoxOperation.CannotConnectSchFileTransfer)));
                                }
                            }
                            else
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Confirmation, Properties.strings.Scheduled_Remote_Notice_FileTransfer, RPCMessageBoxOperation.CannotConnectSchFileTransfer)));
                            }
                            break;

                        case ResponseFromHostMessageTo.SchedulerCommandLine:
                            // Command line and video chat share one pattern: launch on the
                            // dispatcher when allowed, otherwise show the matching notice.
                            if (IsAllowAccessLoggedInUser(hostItem, objHostLoggedInResultDetails))
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => LaunchCommandLineToHost(hostItem)));
                            }
                            else
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Confirmation, Properties.strings.Scheduled_Remote_Notice_Command, RPCMessageBoxOperation.CannotConnectSchCommandLine)));
                            }
                            break;

                        case ResponseFromHostMessageTo.SchedulerVideoChat:
                            if (IsAllowAccessLoggedInUser(hostItem, objHostLoggedInResultDetails))
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => LaunchVideoChat(hostItem)));
                            }
                            else
                            {
                                System.Windows.Application.Current?.Dispatcher.Invoke((Action)(() => CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.String_Confirmation, Properties.strings.Scheduled_Remote_Notice_VideoChat, RPCMessageBoxOperation.CannotConnectSchVideoChat)));
                            }
                            break;

                        // Also reached for an operation string the map did not know, because
                        // GetOperationTypeForGetHostState returns
                        // ResponseFromHostMessageTo.Default for it.
                        default:
                            Log.WriteLogFile("Unknown message @ HostLoggedinState:[" + operationType.ToString() + "]");
                            break;
                    }
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ParseWebsocketForHostLoggedInState : " + ex.ToString());
            }
        }

        private ResponseFromHostMessageTo GetOperationTypeForGetHostState(string operation)
        {
            // An unknown string is logged and mapped to Default, so such a reply can only stop a
            // timer or match a record kept under Default.
            if (HostStateOperationToResponseMap.TryGetValue(operation, out ResponseFromHostMessageTo operationType))
            {
                return operationType;
            }

            Log.WriteLogFile("Unknown message @ GetOperationTypeForGetHostState (operation): [" + operation + "]");
            return ResponseFromHostMessageTo.Default;
        }

        private string GetHostStateTypeForOperationType(ResponseFromHostMessageTo operation)
        {
            // Reverse lookup by a linear scan of the map: the first key whose value equals the
            // operation wins. When none matches, FirstOrDefault returns a default pair whose Key
            // is null, which ?? turns into an empty string that is logged and returned.
            string operationType = HostStateOperationToResponseMap.FirstOrDefault(pair => pair.Value.Equals(operation)).Key ?? string.Empty;

            if (!string.IsNullOrEmpty(operationType))
            {
                return operationType;
            }

            Log.WriteLogFile(string.Format("Unknown message @ GetHostStateTypeForOperationType (operation): [{0}]", operation));
            return string.Empty;
        }

        private string GetHostStateTypeToSendHost(int hostOS, int hostVersion)
        {
            //Modified this for proxy version 7.6.9
            //For Older version, we should not send proxy id in msg_type to host to get host login state.
            //Because of this, the old host will not respond to the viewer.

            if (hostOS == 1 && hostVersion <= 7689)
            {
                // hostVersion is compared as a plain integer, so for hostOS 1 a version of 7689 or
                // below gets this older type and 7690 gets the newer one; any other OS always gets
                // the newer type.
                return "get_logged_in_state";
            }

            return "current_hostlogin_state";
        }

        private GetHostStateDetails PopulateGetHostStateDetailsForFT(ResponseFromHostMessageTo operationType, string hostMachineID, string hostUserTopic,
                                                            string hostName, string hostKey, string hostWinAuthUserName, string hostWinAuthPassword, bool isFTPerformance, string resourceSchID)
        {
            // Besides the usual keys, the record carries the host name, personal key and Windows
            // credentials; the FileTransfer case of ParseWebsocketForHostLoggedInState copies the
            // key and credentials back onto the host item.
            return new GetHostStateDetails()
            {
                HostMachineId = hostMachineID,
                UserTopic = hostUserTopic,
                HostMachineName = hostName,
                PersonalKey = hostKey,
                WinAuthUserName = hostWinAuthUserName,
                WinAuthPassword = hostWinAuthPassword,
                IsPerformanceConnection = isFTPerformance,
                Operation = operationType,
                Resource_Scheduler_Id = resourceSchID
            };
        }

        private void AddDetailsToGetHostStateList(GetHostStateDetails sessionDetails)
        {
            // Entries for the same machine and operation are removed before the add, so a new
            // request replaces an older one instead of sitting beside it. The list is created on
            // first use when it is null.
            lock (_lockGetHostStateDetailsObject)
            {
                RemoveGetHostStateItemsWithMachineID(sessionDetails.HostMachineId, sessionDetails.Operation);
                if (GetHostStateDetailsList == null)
                {
                    GetHostStateDetailsList = new List<GetHostStateDetails>();
                }
                GetHostStateDetailsList.Add(sessionDetails);
            }
        }

        private void RemoveDetailsFromGetHostStateListWithMachineID(string hostMachineID, ResponseFromHostMessageTo operationType)
        {
            // Takes the same lock as the add; both callers of RemoveGetHostStateItemsWithMachineID
            // in this code hold _lockGetHostStateDetailsObject when calling it, and a C# lock can
            // be re-entered by the thread that holds it.
            lock (_lockGetHostStateDetailsObject)
            {
                RemoveGetHostStateItemsWithMachineID(hostMachineID, operationType);
            }
        }

        #endregion "Websocket"

    }
}
