/*
 * Runs the automatic sign-in path for the main window and the helpers it starts.
 * StartAutoLoginThread reads and writes per-account flags in an INI settings file and fetches the
 * host list through the given ServerCommunicator. It then rebuilds the grouped host data, switches
 * login panels through the WPF dispatcher, and starts many STA background threads plus an optional
 * codec task. If a step escapes its inner handlers, it falls back to SimulateLoggedIn, and if that
 * also fails it clears registration state and shows a login error. Only after a full run does it
 * refresh the UI, load the tray, create the named-pipe server, handle a pending shortcut launch
 * and start the policy thread for enterprise plans.
 */
#define WriteLog
#define IsSupport
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ObriTo.Common;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Management;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region "RemotePCSuit Methods"

        /// <summary>
        /// Reads the password control through Dispatcher.Invoke and queues every other UI change
        /// with BeginInvoke, so it can run on a non-UI thread. A return inside the outer try skips
        /// all post-login work, because that work sits after the try/finally. The finally block
        /// still runs on those early returns.
        /// </summary>
        public void StartAutoLoginThread(ServerCommunicator serverComm)
        {
            RPCSuiteLog.WriteLogFile("^^ Start Auto Login Thread");
            // Clears the grouped host data first, so groups from a previous session are not left
            // in place if the fetch below fails or the account turns out to be logged out.
            ClonedObsColGrpHostListData.Clear();
            var iniFile = new IniFile("RPCSettings.ini");
            // The logged-in username is the section name for per-account flags. IniFile.Read takes
            // (key, section) and Write takes (key, value, section).
            var G_sAccountType = iniFile.Read("Username", "DesktopIconClick");
            // These three per-account flags are reset on every auto-login. Because LogoutRequired
            // is forced to "0" here, the later LogoutRequired check stops the login only if the
            // flag becomes "1" in between.
            iniFile.Write("LogoutRequired", "0", G_sAccountType);
            iniFile.Write("NotNow", "1", G_sAccountType);
            iniFile.Write("DisableConfigurePromptWindow", "1", G_sAccountType);

            try
            {
                RPCSuiteLog.WriteLogFile("GetUserType Start");
                // GetUserType runs before the Login check, so the value read next is the one
                // present after it returns.
                GetUserType();
                RPCSuiteLog.WriteLogFile("GetUserType End");
                // Only the exact string "true" continues. Any other value, including an empty one,
                // returns before any thread is started, and the finally block still hides the
                // intellisense list.
                if (iniFile.Read("Login", "DesktopIconClick") != "true")
                {
                    RPCSuiteLog.WriteLogFile("Comingout from GetUserType, since account got logged out");
                    return;
                }
                bool bHostlistMisMatch;
                // The ipblocked flag is consumed: it is cleared to empty before it is acted on, so
                // it is handled once per setting. The configured-service test is the same one used
                // before the websocket restart below.
                if (iniFile.Read("ipblocked", G_sAccountType) == "1")
                {
                    iniFile.Write("ipblocked", "", G_sAccountType);
                    var sServiceType = iniFile.Read("ServiceType", "General Settings").Trim();
                    var sServiceStarted = iniFile.Read("ServiceStarted", "General Settings").Trim();
                    // Example: ServiceType "3" with ServiceStarted "1" only logs and continues the
                    // login. ServiceType "1", or ServiceStarted "0", signals the logout event and
                    // returns.
                    if ((sServiceType == "2" || sServiceType == "3") && sServiceStarted == "1")
                    {
                        RPCSuiteLog.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - MUI-SAL");
                    }
                    else
                    {
                        // The Global\ prefix puts the named event in the machine-wide kernel
                        // namespace, so other processes and sessions waiting on that name see it.
                        // If the event already exists, the existing one is opened. As a
                        // manual-reset event it stays signaled after Set until someone resets it.
                        EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Logoutforipblocked");
                        eventWaitHandle.Set();
                        RPCSuiteLog.WriteLogFile("Set the Logoutforipblocked event @ SALT ");
                        return;
                    }
                }

                if (iniFile.Read("LogoutRequired", G_sAccountType) == "1")
                {
                    return;
                }
                // DeepIntegration "1" or "2" maps to App.bDeep 1 or 2. Any other value leaves
                // App.bDeep as it was. The same setting later decides whether the codec connection
                // task is started.
                if (iniFile.Read("DeepIntegration", "General Settings") == "1")
                {
                    App.bDeep = 1;
                }
                else if (iniFile.Read("DeepIntegration", "General Settings") == "2")
                {
                    App.bDeep = 2;
                }
                //to clear the old policy plan type, after resetting the system - issue happens after policy implentation, old users take the policy['sub user plan type']
                if (iniFile.Read("PlanType", "General Settings") == "Sub User")
                {
                    iniFile.Write("PlanType", string.Empty, "General Settings");
                }
                // Copies the auto-login username into the RegSettings section, so that section
                // matches the account being signed in.
                var LoggedinUsername = iniFile.Read("Username", "DesktopIconClick");
                iniFile.Write("Username", LoggedinUsername, "RegSettings");
                // Resets search text, login markers and the cached host-list string, and empties
                // the tree before the new list is requested, so nothing from the last session
                // mixes with the fetched data.
                Searchtext = string.Empty;
                App.isFreshLogin = true;
                App.LoginFirstTime = true;
                NoHostForUser = false;
                App.LastReadHostList = string.Empty;
                ClearHostsInTree();
                string sHostList = string.Empty;
                string sChangeList = string.Empty;
                string sChangeListRoomsAndRequests = string.Empty;
                string sViewerAT = iniFile.Read("ViewerAT", "AT");
                m_viewerUsername = LoggedinUsername;
                // Dispatcher.Invoke blocks until the UI thread returns the password box contents.
                // The value is then kept in m_viewerPassword along with the username.
                string sViewerPassword = Dispatcher.Invoke(new Func<string>(() => password.Password));
                m_viewerPassword = sViewerPassword;
                updatingConnectionStatus = false;
                try
                {
                    // Fills the three ref strings. If the call throws, the exception is only
                    // logged and the strings stay empty, so the steps below run on empty input
                    // rather than aborting the login.
                    serverComm.GetHostList(sViewerAT, LoggedinUsername, sViewerPassword, ref sHostList, ref sChangeList, ref sChangeListRoomsAndRequests);
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E @ GHL - SALT [" + x.ToString() + "]");
                }
                bHostlistMisMatch = false;
                try
                {
                    // Builds CompleteHostList from the rooms-and-requests change string, not from
                    // sHostList. It also fills ChangeList, the mismatch flag and the two
                    // self-computer status flags. The mismatch flag is reset to false just before,
                    // so a stale true cannot carry over.
                    m_rpcViewer.PopulateCompleteHostListFromPreviousJson(ref CompleteHostList, sChangeListRoomsAndRequests, ref bHostlistMisMatch, ref ChangeList, ref bSelfCompterOnline, ref bSelfComputerInsession);
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E @ PCHPJ - SALT [" + x.ToString() + "]");
                }

                try
                {
                    // This delegate is queued, not run at once. It reads bSSOLogin when it
                    // executes, which can be after bSSOLogin is reassigned from the INI file
                    // further down.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ////hide logged in info 
                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        LoggedInGrid.Visibility = Visibility.Collapsed;

                        if (bSSOLogin)
                        {
                            LoginGrid.Visibility = Visibility.Collapsed;
                            SSOLoginGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LoginGrid.Visibility = Visibility.Visible;
                            SSOLoginGrid.Visibility = Visibility.Collapsed;
                        }

                        // Shows the uppercase first character of the username as the avatar label;
                        // for example, "alice" gives "A". InitHostTree then runs on the UI thread.
                        UsernameForDisplayLabel.Text = LoggedinUsername.Substring(0, 1).ToUpper();
                        InitHostTree();
                    });
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E @ DB - SALT [" + x.ToString() + "]");
                }


                // Turns on list virtualization for the grouped host view unless the Windows 7
                // codec-viewer check is true. Invoke is synchronous, and any exception here is
                // ignored.
                if (!IsCodecViewerWindows7())
                {
                    try
                    {
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            if (!(bool)GroupHostListView.GetValue(System.Windows.Controls.VirtualizingPanel.IsVirtualizingProperty))
                            {
                                GroupHostListView.SetValue(System.Windows.Controls.VirtualizingPanel.IsVirtualizingProperty, true);
                            }
                        });
                    }
                    catch (Exception x)
                    {
                    }
                }

                try
                {
                    // Group data is fetched before mapping, and IsFetchHostListCalled is set
                    // before the host count is tested. The three branches are: hosts present,
                    // groups but no hosts, or neither.
                    SetScrollUnitPropertyAsItem();
                    GetGroupListFromBroker(false);
                    IsFetchHostListCalled = true;
                    if (CompleteHostList.Count > 0)
                    {
                        // With hosts present, the Recently Accessed group is expanded. If no group
                        // has that name, every group whose index is -1 is expanded instead.
                        ClonedObsColGrpHostListData = MapComputersToGroups(lstGroupNameID);
                        ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y => y.IsExpanded = true);
                        if (ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).ToList().Count == 0)
                        {
                            ClonedObsColGrpHostListData.Where(x => x.index == -1).ToList().ForEach(y => y.IsExpanded = true);
                        }
                    }
                    else if (lstGroupNameID.Count > 0)
                    {
                        // With groups but no hosts, the groups are still mapped so empty groups
                        // appear. Under the product-name check, the two "no host" setup panels are
                        // hidden synchronously on the UI thread.
                        ClonedObsColGrpHostListData = MapComputersToGroups(lstGroupNameID);
                        if (App.ProductName == "RemotePC")
                        {
                            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                            {
                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                            });
                        }
                    }
                    else
                    {
                        // With neither hosts nor groups, the grouped data stays empty.
                        ClonedObsColGrpHostListData.Clear();
                    }
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E @ GGLB - SALT [" + x.ToString() + "]");
                }
                try
                {
                    // Hides the computer-loading indicator before querying groups and machines. If
                    // either call throws, the exception is logged and the login continues.
                    UpdateComputerLoadingVisibility(false);
                    QueryGroupsAndMachinces(false, false, false);
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E @ QG - SALT [" + x.ToString() + "]");
                }

                try
                {
                    // Restart pattern used for each thread kept in a field: a still-running
                    // previous thread is aborted, then a new STA thread is stored and started.
                    // Only one thread per field stays tracked.
                    if (DequeueThread != null && DequeueThread.IsAlive)
                    {
                        DequeueThread.Abort();
                    }
                    DequeueThread = new Thread(new ThreadStart(DequeueJsonThread));
                    DequeueThread.SetApartmentState(ApartmentState.STA);
                    DequeueThread.Start();
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("exception while StartAutoLogin - DequeueThread [" + x.ToString() + "]");
                }

                try
                {
                    // The ServiceType and ServiceStarted settings are re-read here, not reused
                    // from the ipblocked branch. A machine in the configured state, ServiceType
                    // "2" or "3" with ServiceStarted "1", restarts the websocket with
                    // RestartWebSocket(false). Any other state starts the auto-refresh websocket
                    // thread instead.
                    var sServiceType = iniFile.Read("ServiceType", "General Settings").Trim();
                    var sServiceStarted = iniFile.Read("ServiceStarted", "General Settings").Trim();
                    if ((sServiceType == "2" || sServiceType == "3") && sServiceStarted == "1")
                    {
                        RPCSuiteLog.WriteLogFile("Since it's auto login and configured state, so restarting websocket for full list");
                        if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                        {
                            RestartWebSocketThread.Abort();
                        }
                        RestartWebSocketThread = new Thread(() =>
                        {
                            RestartWebSocket(false);
                        });
                        RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                        RestartWebSocketThread.Start();
                    }
                    else
                    {
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        {
                            SuiteWebsocketForRefreshThread.Abort();
                        }
                        SuiteWebsocketForRefreshThread = new Thread(new ThreadStart(StartNewWesockAutoRefresh));
                        SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                        SuiteWebsocketForRefreshThread.Start();
                    }
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E @ SWT - SALT [" + x.ToString() + "]");
                }

                // Clears RememberAutoLogin and marks the viewer as logged in once the list, group
                // and websocket steps are done, whether or not those steps logged errors.
                iniFile.Write("RememberAutoLogin", "0", "General Settings");
                ViewerLoggedIn = true;
                //------------------SSO Code------------------
                if (iniFile.Read("SSOLOgin", LoggedinUsername) == "1")
                {
                    bSSOLogin = true;
                }
                else
                {
                    bSSOLogin = false;
                }
                //------end--------
                iniFile.Write("List", "0", "General Settings");
                ChangeList.Clear();
                // Switches the header from the login state to the logged-in state: logged-in label
                // and logout menu shown, login label and intellisense hidden.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    LoggedInLabel.Visibility = Visibility.Visible;
                    LoginLabel.Visibility = Visibility.Collapsed;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    LogoutMenu.Visibility = Visibility.Visible;
                });
                RPCSuiteLog.WriteLogFile("RPCSuite : AutoLogin : Success");
                // Threads held only in local variables are fire-and-forget. Nothing joins them,
                // they run concurrently in no set order, and later runs cannot abort them, unlike
                // the threads kept in fields.
                Thread ShowIcons = new Thread(new ThreadStart(ShowUpperGridIcons));
                ShowIcons.SetApartmentState(ApartmentState.STA);
                ShowIcons.Start();
                Thread HeadThread = new Thread(new ThreadStart(HeadersTrim));
                HeadThread.SetApartmentState(ApartmentState.STA);
                HeadThread.Start();
                // Login End 
                try
                {
                    // Each of the three event waiters below is kept in its own field and restarted
                    // with the abort-and-replace pattern, so a repeated auto-login leaves at most
                    // one tracked waiter per field. A failure to start one is logged and does not
                    // stop the others.
                    if (LogoutEventThread != null && LogoutEventThread.IsAlive)
                    {
                        LogoutEventThread.Abort();
                    }
                    LogoutEventThread = new Thread(new ThreadStart(WaitForLogoutEvent));
                    LogoutEventThread.SetApartmentState(ApartmentState.STA);
                    LogoutEventThread.Start();
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("exception while AutoLogin - LogoutEventThread [" + x.ToString() + "]");
                }

                try
                {
                    if (LogoutIPBlockEventThread != null && LogoutIPBlockEventThread.IsAlive)
                    {
                        LogoutIPBlockEventThread.Abort();
                    }
                    LogoutIPBlockEventThread = new Thread(new ThreadStart(WaitForIPBlockedLogoutEvent));
                    LogoutIPBlockEventThread.SetApartmentState(ApartmentState.STA);
                    LogoutIPBlockEventThread.Start();
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("SALT - WaitForIPBlockedLogoutEvent [" + x.ToString() + "]");
                }

                try
                {
                    if (BackupActivateEventThread != null && BackupActivateEventThread.IsAlive)
                    {
                        BackupActivateEventThread.Abort();
                    }
                    BackupActivateEventThread = new Thread(new ThreadStart(WaitForBackupActivateEvent));
                    BackupActivateEventThread.SetApartmentState(ApartmentState.STA);
                    BackupActivateEventThread.Start();
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("E - BackupActivateEventThread [" + x.ToString() + "]");
                }


                try
                {
                    RPCSuiteLog.WriteLogFile("calling - GetFreeTrailDays Thread");
                    // The free-trial lookup is started on its own STA thread, and a failure to
                    // create or start it is only logged.
                    Thread FreeTrailThread = new Thread(new ThreadStart(GetFreeTrailDays));
                    if (FreeTrailThread != null)
                    {
                        FreeTrailThread.SetApartmentState(ApartmentState.STA);
                        FreeTrailThread.Start();
                    }
                }
                catch (Exception x)
                {
                    RPCSuiteLog.WriteLogFile("exception while Start AutoLogin- GetFreeTrailDays [" + x.ToString() + "]");
                }
                Thread ss = new Thread(new ThreadStart(WallPaperUpdateCodec));
                ss.SetApartmentState(ApartmentState.STA);
                ss.Start();
                Thread isWinVer = new Thread(new ThreadStart(IsWindows7andAbove));
                isWinVer.SetApartmentState(ApartmentState.STA);
                isWinVer.Start();
                Thread isWin10 = new Thread(new ThreadStart(IsWindows10andAbove));
                isWin10.SetApartmentState(ApartmentState.STA);
                isWin10.Start();

                Thread UserTypeThread = new Thread(new ThreadStart(AssigneUserType));
                UserTypeThread.SetApartmentState(ApartmentState.STA);
                UserTypeThread.Start();

                //DisConnectThin Thread
                Thread DisconnectThinBanner = new Thread(new ThreadStart(ShowDownBanners));
                DisconnectThinBanner.SetApartmentState(ApartmentState.STA);
                DisconnectThinBanner.Start();

                Thread TrayStatusThread = new Thread(new ThreadStart(TrayStatusUpdateThread));
                TrayStatusThread.SetApartmentState(ApartmentState.STA);
                TrayStatusThread.Start();

                Thread LaunchMultipleVarThreads = new Thread(new ThreadStart(LaunchMultipleVariousThreads));
                LaunchMultipleVarThreads.SetApartmentState(ApartmentState.STA);
                LaunchMultipleVarThreads.Start();

                Thread UILoadPostGetGroupThread = new Thread(new ThreadStart(UILoadPostGetGroups2));
                UILoadPostGetGroupThread.SetApartmentState(ApartmentState.STA);
                UILoadPostGetGroupThread.Start();

                Thread ShowPreferenceIcon = new Thread(new ThreadStart(this.ShowPreferenceIcon));
                ShowPreferenceIcon.SetApartmentState(ApartmentState.STA);
                ShowPreferenceIcon.Start();

                Thread ToastPopupThread = new Thread(new ThreadStart(this.ToastPopupThread));
                ToastPopupThread.SetApartmentState(ApartmentState.STA);
                ToastPopupThread.Start();
                Thread SaveusernameThread = new Thread(new ThreadStart(this.SaveusernameInXML));
                SaveusernameThread.SetApartmentState(ApartmentState.STA);
                SaveusernameThread.Start();
                // The access token read earlier is written into the performance-codec JSON
                // settings on this thread before the thread that processes those settings is
                // started.
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(sViewerAT);
                Thread jsonsettingsPerfCodec = new Thread(new ThreadStart(PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings));
                jsonsettingsPerfCodec.SetApartmentState(ApartmentState.STA);
                jsonsettingsPerfCodec.Start();

                Thread GetGUType = new Thread(new ThreadStart(this.LaunchGUType));
                GetGUType.SetApartmentState(ApartmentState.STA);
                GetGUType.Start();
                Thread UpdateCodecSettings = new Thread(new ThreadStart(UpdateCodecJsonValues));
                UpdateCodecSettings.SetApartmentState(ApartmentState.STA);
                UpdateCodecSettings.Start();

                Thread sendreq = new Thread(new ThreadStart(this.CallCodecUpdate));
                sendreq.SetApartmentState(ApartmentState.STA);
                sendreq.Start();
                Thread UpdateCodecHostPinThread = new Thread(new ThreadStart(CodecViewerAndCodecHostUpdate));
                UpdateCodecHostPinThread.SetApartmentState(ApartmentState.STA);
                UpdateCodecHostPinThread.Start();

                // The codec connection task is started only when DeepIntegration is "1" or "2",
                // the same values that set App.bDeep above.
                if (iniFile.Read("DeepIntegration", "General Settings") == "1" ||
                    iniFile.Read("DeepIntegration", "General Settings") == "2")
                {
                    RPCSuiteLog.WriteLogFile("CodecConnectionThread @ StartLogin(true)");
                    try
                    {
                        // A running task is cancelled through its token source before a new source
                        // and token replace both fields. Cancellation is cooperative, so it takes
                        // effect only where CodecConnection observes the token.
                        if (CodecConnectionTask != null && CodecConnectionTask.Status == TaskStatus.Running)
                        {
                            CodecCancellationTokenSource.Cancel();
                        }
                        CodecCancellationTokenSource = new CancellationTokenSource();
                        CodecCancellationToken = CodecCancellationTokenSource.Token;
                        // new Task does not run until Start. Passing the token means a
                        // cancellation that arrives before the task begins stops it from running.
                        CodecConnectionTask = new Task(CodecConnection, CodecCancellationToken);
                        CodecConnectionTask.Start();
                    }
                    catch (Exception x)
                    {
                        RPCSuiteLog.WriteLogFile("E @ CodecConnection - 3 [" + x.ToString());
                    }
                }
                Thread MACIDPerfCodecHost = new Thread(new ThreadStart(UpdateCodecPK));
                MACIDPerfCodecHost.SetApartmentState(ApartmentState.STA);
                MACIDPerfCodecHost.Start();

                // App.LoginFirstTime is set to true again after the background threads have been
                // started.
                App.LoginFirstTime = true;

                if (App.ProductName == "RemotePC")
                {
                    RPCSuiteLog.WriteLogFile("StartAutoLoginThread --> UpdateMACIDWithSerialNumber Initiated");
                    // Under the product-name check, the MAC-ID update runs synchronously on this
                    // thread before the shortcut thread is replaced.
                    UpdateMACIDWithSerialNumber(true);
                }
                if (ShortcutThread != null && ShortcutThread.IsAlive)
                {
                    ShortcutThread.Abort();
                }
                // The shortcut-verification thread uses the same abort-and-replace pattern through
                // the ShortcutThread field.
                ShortcutThread = new Thread(new ThreadStart(ShortcutClickBeforeLoginVerifyThread));
                ShortcutThread.SetApartmentState(ApartmentState.STA);
                ShortcutThread.Start();
            }
            catch (Exception x)
            {
                // Reached only by exceptions that the inner try blocks do not catch, such as INI
                // access, thread creation outside a try, or UpdateMACIDWithSerialNumber. The
                // cursor override is cleared first, so the busy cursor does not stay on during
                // recovery.
                System.Windows.Input.Mouse.OverrideCursor = null;
                RPCSuiteLog.WriteLogFile("RPCSuite : Login : Failed : Auto Login due to: " + x.ToString());
                try
                {
                    // SimulateLoggedIn is the first fallback. Only if it also throws is the stored
                    // login state reset and the login form shown again.
                    SimulateLoggedIn();
                }
                catch (Exception y)
                {
                    // Marks the desktop login as false and clears the shortcut-ready flag. Under
                    // the product-name check, every registration field in the codec JSON is
                    // invalidated or nulled. The performance-codec JSON is marked invalid in every
                    // case.
                    iniFile.Write("Login", "false", "DesktopIconClick");
                    iniFile.Write("ShortcutConnectioneventReady", "0", "General Settings");
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                        CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
                    }
                    PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                    {
                        System.Windows.Input.Mouse.OverrideCursor = null;

                        // Clears and focuses the field for the current login mode: username and
                        // password for a normal login, or only the SSO username for SSO.
                        if (!bSSOLogin)
                        {
                            password.Password = "";
                            username.Text = "";
                            username.Focus();
                        }
                        else
                        {
                            ssousername.Text = "";
                            ssousername.Focus();
                        }

                        // The cursor is set to Wait for GeneralRefreshForXaml, then the exception
                        // text is logged with a timestamp and the generic "unable to connect"
                        // message is shown.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        GeneralRefreshForXaml(false);
                        string sErrorDesc = "RPCSuite : Login : Failed : Exception {0}";
                        sErrorDesc = string.Format(sErrorDesc, y.ToString());
                        RPCSuiteLog.WriteLogFile(DateTime.Now.ToString() + " " + sErrorDesc);
                        //show error message
                        LoginErrorText.Visibility = Visibility.Visible;
                        LoginErrorText.Text = ObriTo.Properties.strings.String_UnableConnectRemotePCServerTry;
                        EnableSSOLoginButton();
                    });
                }
                // Returns whether or not SimulateLoggedIn succeeded, so the tray, pipe, shortcut
                // and policy steps below never run after a failed auto-login.
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns for logout,
                // ipblocked and LogoutRequired, so the username intellisense list is always
                // hidden.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    try
                    {
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception x)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ Intellisense collapsing time - 1 [" + x.ToString() + "]");
                    }
                });
            }
            //this function is used for the consalidated action performed, after login or auto login
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                // Refreshes the XAML state and restores the normal arrow cursor on the UI thread
                // once the login steps have been queued.
                GeneralRefreshForXaml(false);
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            });

            Thread USRThreadLoginAutoLogin = new Thread(new ThreadStart(UAWL));
            USRThreadLoginAutoLogin.SetApartmentState(ApartmentState.STA);
            USRThreadLoginAutoLogin.Start();

            // Cleared after the startup threads were launched, so any of them still running may
            // already read App.isFreshLogin as false.
            App.isFreshLogin = false;
            RPCSuiteLog.WriteLogFile("^^ AutoLogin End");

            try
            {
                // The tray icon is loaded here, after ShowPreferenceIcon was started on its own
                // thread. A failure is only logged.
                LaunchNotifyIconForTray(this);  //loading the tray
                RPCSuiteLog.WriteLogFile("Launched tray Icon - Auto StartLogin");
            }
            catch (Exception x)
            {
                RPCSuiteLog.WriteLogFile("Exception @ LaunchNotifyIconForTray - Auto StartLogin [" + x.ToString() + "]");
            }

            try
            {
                // Forces a full garbage collection after the startup work. Any exception is logged
                // and ignored.
                System.GC.Collect();
            }
            catch (Exception x)
            {
                RPCSuiteLog.WriteLogFile("E@ GC collect");
            }
            try
            {
                // The pipe server is created before any shortcut event is signaled below. The
                // proxy topic is read from the AT section using the trimmed username as the key.
                CreateCoreviewerPipe();
                string sShortcutLaunch = iniFile.Read("ShortcutLaunch", "General Settings");
                string sShortCutMachineID = iniFile.Read("ShortCutProxyTopic", "ShortCutHost");
                string sProxy_topic = iniFile.Read(iniFile.Read("Username", "DesktopIconClick").Trim(), "AT");
                RPCSuiteLog.WriteLogFile("ShortcutHostProxyTopic [" + sShortCutMachineID + "]");
                RPCSuiteLog.WriteLogFile("proxy_topic [" + sProxy_topic + "]");
                // A shortcut launch is handled when the command-line flag is set or ShortcutLaunch
                // is "1". Example: shortcut topic "p1" with user topic "p1" signals the start
                // event. Shortcut topic "p2" with user topic "p1" and parent topic "p2" also
                // signals it. Any other mismatch signals the machine's not-in-account event
                // instead.
                if (App.bShortcutCmdParam || sShortcutLaunch == "1")
                {
                    if (!string.IsNullOrEmpty(sShortCutMachineID) && !string.IsNullOrEmpty(sProxy_topic))
                    {
                        if (sShortCutMachineID == sProxy_topic)
                        {
                            RPCSuiteLog.WriteLogFile("logged in user proxy topic and shortcut host user proxy topics are same - SALT");
                            EventWaitHandle connectWaitHandle = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCStartShortcut");
                            if (connectWaitHandle != null)
                            {
                                connectWaitHandle.Set();
                            }
                        }
                        else
                        {
                            string sParentProxyTopic = iniFile.Read(iniFile.Read("Username", "DesktopIconClick").Trim(), "Parent_pt");
                            RPCSuiteLog.WriteLogFile("Parent proxy_topic [" + sParentProxyTopic + "]");
                            if (!string.IsNullOrEmpty(sParentProxyTopic) && sShortCutMachineID == sParentProxyTopic)
                            {
                                RPCSuiteLog.WriteLogFile("logged in user parent proxy topic and shortcut host user proxy topics are same - AutoLogin");
                                EventWaitHandle connectWaitHandle = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCStartShortcut");
                                if (connectWaitHandle != null)
                                {
                                    connectWaitHandle.Set();
                                }
                            } 
                            else
                            {
                                RPCSuiteLog.WriteLogFile("logged in user proxy topic and shortcut host user proxy topics are not same - SALT");
                                string sSMID = iniFile.Read("ShortCutMachineID", "ShortCutHost");
                                try
                                {
                                    // The event name is the fixed prefix plus the stored shortcut
                                    // machine ID. If getting or setting that event throws, the
                                    // shortcut module for that ID is killed instead.
                                    GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCHostNotInLoggedInAccount" + sSMID).Set();
                                }
                                catch (Exception E)
                                {
                                    RPCSuiteLog.WriteLogFile("Shortcut module closed [" + sSMID + "]");
                                    KillShortcutModule(sSMID);
                                }
                            }
                        }
                        // Both shortcut host entries are cleared only when both topics were
                        // non-empty. ShortcutLaunch is reset to "0" in either case, so the same
                        // launch is not handled again on the next auto-login.
                        iniFile.Write("ShortCutMachineID", "", "ShortCutHost");
                        iniFile.Write("ShortCutProxyTopic", "", "ShortCutHost");
                    }
                    iniFile.Write("ShortcutLaunch", "0", "General Settings");
                    RPCSuiteLog.WriteLogFile("Set the RPCStartShortcut event - Auto Login");
                }
                

            }
            catch (Exception x)
            {
                RPCSuiteLog.WriteLogFile("E @ ShortCutServerThread - Auto Login[" + x.ToString() +"]");
            }
            // The policy thread is started only when GetUserPlanTye returns exactly "enterprise",
            // using the abort-and-replace pattern through the PolicyThread field.
            if (GetUserPlanTye() == "enterprise")
            {
                if (PolicyThread != null && PolicyThread.IsAlive)
                {
                    PolicyThread.Abort();
                }
                PolicyThread = new Thread(new ThreadStart(ExecutePolicyGetURL));
                PolicyThread.SetApartmentState(ApartmentState.STA);
                PolicyThread.Start();
            }
        }

        /// <summary>
        /// Creates the pipe server once and keeps it in serverHandler. Later calls only log. The
        /// pipe name is the fixed prefix plus App.PipePartialName; for example, "X" gives
        /// \\.\pipe\RPCX.
        /// </summary>
        public void CreateCoreviewerPipe()
        {
            if (serverHandler == null)
            {
                serverHandler = new Server(this);
                serverHandler.PipeName = "\\\\.\\pipe\\RPC" + App.PipePartialName;
                serverHandler.Start();
                RPCSuiteLog.WriteLogFile("CreateCoreviewerPipe created [" + App.PipePartialName +"]");
            }
            else
            {
                RPCSuiteLog.WriteLogFile("CreateCoreviewerPipe already created");
            }
        }
        /// <summary>
        /// To update Codec json file with hostdesc values, whose Machineid value is not empty
        /// </summary>
        public void UpdateCodecPK()
        {
            // Works on a copy of CompleteHostList, so later changes to that collection do not
            // affect the list used here. Host descriptions from one XML source are matched against
            // the copied hosts to get machine IDs. Both XML readers then receive that same match
            // list for the performance JSON. Any exception is logged, and the JSON may then be
            // left partly updated.
            try
            {
                List<GroupListDataModel> lstCompleteHostList = new List<GroupListDataModel>(CompleteHostList);
                if (lstCompleteHostList != null)
                {
                    List<string> lstHostDescRM = new List<string>();
                    CommonUtilityFunctions.GetHostDescRMXML(out lstHostDescRM);
                    if (lstHostDescRM != null)
                    {
                        List<CommonUtilityFunctions.HostDescMacID> hmap_dict = new List<CommonUtilityFunctions.HostDescMacID>();
                        hmap_dict = CommonUtilityFunctions.GetMachinceId(lstCompleteHostList, lstHostDescRM);
                        if (hmap_dict != null)
                        {
                            CommonUtilityFunctions.ReadHostDescriptionsXMLForPerformanceJson(hmap_dict);
                            CommonUtilityFunctions.ReadHostDescRMXMLForPerformanceJson(hmap_dict);   
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateCodecPK [" + ex.ToString() + "]");
            }
        }
        private void ShowPreferenceIcon()
        {
            try
            {
                // Dispatcher.Invoke runs the change on the UI thread and waits. notifyIcon may not
                // exist yet, because the tray is launched later in StartAutoLoginThread; then only
                // the window's options item is shown. Exceptions are ignored.
                this.Dispatcher.Invoke(() =>
                {
                    optionsToolStripMenuItem.Visibility = Visibility.Visible;
                    if (notifyIcon != null) notifyIcon.ShowPreferenceMenuItem();

                });
            }
            catch (Exception)
            {
            }
        }
        private void WallPaperUpdateCodec()
        {
            // Uses the ini field rather than a new IniFile. RemoveWallpaper "1" enables the
            // hide-wallpaper setting in the codec JSON, and any other value disables it. Nothing
            // is written unless the product-name check passes.
            if ("RemotePC" == App.ProductName)
            {
                if (ini.Read("RemoveWallpaper", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                }
            }
        }
        public void AssigneUserType()
        {
            // Each role flag is true only when its value in the account's section trims to exactly
            // "1". The four flags are set independently, so more than one can be true.
            IniFile iniFile = new IniFile("RPCSettings.ini");
            string accountname = iniFile.Read("Username", "DesktopIconClick");
            if (iniFile.Read("SubUser", accountname).Trim() == "1")
                App.IsSubUser = true;
            else
                App.IsSubUser = false;
            if (iniFile.Read("SuperAdmin", accountname).Trim() == "1")
                App.IsSuperAdmin = true;
            else
                App.IsSuperAdmin = false;
            if (iniFile.Read("User", accountname).Trim() == "1")
                App.IsUser = true;
            else
                App.IsUser = false;
            if (iniFile.Read("SubAdmin", accountname).Trim() == "1")
                App.IsSubAdmin = true;
            else
                App.IsSubAdmin = false;

            // Marks the desktop login as true and registration as valid in the JSON settings. The
            // Login check that follows reads the value just written.
            iniFile.Write("Login", "true", "DesktopIconClick");
            if ("RemotePC" == App.ProductName)
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);

            if (iniFile.Read("Login", "DesktopIconClick") == "true")
            {
                // The auto-login authentication thread starts only when all of these hold:
                // ServiceType "2" or "3", ServiceStarted "1", PlanType exactly "Free User", and
                // App.LAccountType() returning "1".
                if (iniFile.Read("ServiceType", "General Settings").Trim() == "2" || iniFile.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (iniFile.Read("ServiceStarted", "General Settings").Trim() == "1" && iniFile.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                    {
                        Thread AODthread = new Thread(new ThreadStart(AutoLoginEnableAuthentication));
                        AODthread.SetApartmentState(ApartmentState.STA);
                        AODthread.Start();
                    }
                }
            }
        }
        private void ShowWhiteBoardErrorPopup(string sHostDesc)
        {
            try
            {
                // WhiteBoardErrorPopupDic keeps at most one popup per host description. The
                // condition is met when the host has no entry, when its entry is null, or when its
                // window is no longer visible; a hidden window's entry is removed first. A visible
                // popup for the same host blocks a new one.
                bool bConditionMet = false;
                if (!WhiteBoardErrorPopupDic.ContainsKey(sHostDesc))
                {
                    bConditionMet = true;
                }
                else
                {
                    if (WhiteBoardErrorPopupDic[sHostDesc] != null)
                    {
                        if (WhiteBoardErrorPopupDic[sHostDesc].IsVisible == false)
                        {
                            bConditionMet = true;
                            WhiteBoardErrorPopupDic.Remove(sHostDesc);
                        }
                    }
                    else
                    {
                        bConditionMet = true;
                    }
                }
                if (bConditionMet)
                {
                    // The window is built, registered in the dictionary and shown inside one
                    // synchronous Invoke on the UI thread. The cursor is reset to the arrow before
                    // Show. Exceptions inside the delegate are logged separately from those raised
                    // by the dictionary checks.
                    System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            RPCMessageBox window1 = new RPCMessageBox(Properties.strings.String_UnlocktheremotecomputertoaccessWhiteboard, 1, Properties.strings.String_Whiteboard, "", 0, null, false, false);
                            window1.Height = 220;
                            window1.Activate();
                            window1.Focus();
                            window1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            window1.Topmost = true;
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            WhiteBoardErrorPopupDic.Add(sHostDesc, window1);
                            window1.Show();
                        }
                        catch (Exception x)
                        {
                            RPCSuiteLog.WriteLogFile("E @ ShowWhiteBoardErrorPopup 1 : " + x.ToString());
                        }
                    });
                }
            }
            catch (Exception x)
            {
                RPCSuiteLog.WriteLogFile("E @ ShowWhiteBoardErrorPopup : " + x.ToString());
            }
        }
        #endregion
    }
}
