/*
 * Handles the steps around signing in to and out of the suite. It records the signed-in name in
 * RPCSettings.ini, pushes registration values into the CodecJson and PerformanceCodecJson
 * singletons, and adjusts WPF controls, the tray icon and background listener threads to match the
 * account's role and service state. CodecJson is touched only when App.ProductName is "RemotePC",
 * while PerformanceCodecJson is updated for every product. Most decisions read the same ini
 * values: ServiceType "2" or "3" with ServiceStarted "1" under "General Settings" counts as an
 * active service, and the Username key under "DesktopIconClick" names the current account. Methods
 * that read that Username key, such as CallCodecUpdate, SaveusernameInXML and the
 * UpdateCodecPerformance methods, see a new account only after PopulateUsername or
 * UpdateJsonForRegistration has written it.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;
using System.Threading;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Stores the typed username and refreshes the header controls. Everything runs
        /// synchronously on the UI thread through Dispatcher.Invoke, so the caller waits, and any
        /// exception not caught inside the delegate comes back to the caller.
        /// </summary>
        void PopulateUsername()
        {
            // Opens its own IniFile on RPCSettings.ini rather than using the ini field that the
            // other methods here use.
            IniFile ini = new IniFile("RPCSettings.ini");
            Dispatcher.Invoke(() =>
            {
                // The same name is written to both the DesktopIconClick and RegSettings sections,
                // so later reads from either place return this account.
                ini.Write("Username", username.Text, "DesktopIconClick");
                ini.Write("Username", username.Text, "RegSettings");
                // The label gets only the first character, upper-cased, so "user1" gives "U".
                // username.Text must not be empty, because Substring(0, 1) throws
                // ArgumentOutOfRangeException on an empty string.
                UsernameForDisplayLabel.Text = username.Text.Substring(0, 1).ToUpper();
                // Caps the text at 49 characters plus an ellipsis. A 60-character text becomes its
                // first 49 characters followed by "...", 52 in all. Text of 49 characters or fewer
                // is left as it is.
                if (ConfigureNowSetCompAlwaysONText.Text.Length > 49)
                {
                    string temp = ConfigureNowSetCompAlwaysONText.Text.Substring(0, 49);
                    ConfigureNowSetCompAlwaysONText.Text = temp + "...";
                }
                else
                {
                    ConfigureNowSetCompAlwaysONText.Text = ConfigureNowSetCompAlwaysONText.Text;
                }
                try
                {
                    // DeepIntegration values "1" and "2" both show the one-time connect grid, and
                    // any other value hides it. Both branches set AlwaysOnRPCGrid to span two
                    // columns.
                    if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                    {
                        ConnectOneTimeRPCGridDeep.Visibility = Visibility.Visible;
                        Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                    }
                    else
                    {
                        ConnectOneTimeRPCGridDeep.Visibility = Visibility.Hidden;
                        Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the grid update is only logged, so the SSO flag below is still
                    // written.
                    RPCSuiteLog.WriteLogFile("Exception @ showing OTA grid [" + ex.ToString() + "]");
                }
                // The SSOLOgin flag is written under a section named after the account itself.
                // That is the SSO name when bSSOLogin is set and the typed name otherwise, so each
                // account keeps its own "1" or "0".
                if (bSSOLogin)
                {
                    ini.Write("SSOLOgin", "1", ssousername.Text);
                }
                else
                {
                    ini.Write("SSOLOgin", "0", username.Text);
                }
            });
        }
        /// <summary>
        /// Hides the trusted-window grid and, for a suspended account, shows the upgrade banner in
        /// place of the free-trial banners. The work is queued with BeginInvoke, so the method
        /// returns before it runs, and the surrounding catch covers only the queuing, not
        /// exceptions thrown inside the delegate.
        /// </summary>
        void ShowSuspendedMessage()
        {
            try
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    IniFile ini = new IniFile("RPCSettings.ini");
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                    {
                        Trustedwindow_Grid.Visibility = Visibility.Hidden;
                    }
                    // Suspension is recognised only by the exact value "S". The inner check
                    // lower-cases both values, so there the plan type may read "paid user" in any
                    // case.
                    string AccountStatus = ini.Read("AccountStatus", "General Settings");
                    if (AccountStatus == "S")
                    {
                        UpgradeGrid.Visibility = Visibility.Visible;
                        string planType = ini.Read("PlanType", "General Settings");
                        AccountStatus = ini.Read("AccountStatus", "General Settings");
                        // Only paid accounts get the reactivation message and button label. Other
                        // suspended accounts keep whatever UpgradeMsg and Upgrade already show,
                        // while both free-trial grids are hidden either way.
                        if (planType.ToLower() == "paid user" && AccountStatus.ToLower() == "s")
                        {
                            UpgradeMsg.Text = Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                            Upgrade.Content = Properties.strings.String_Reactivate;
                        }
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
                        FreeTrialGrid.Visibility = Visibility.Hidden;
                    }
                    // Independently of the suspension check, sub-admins and sub-users always have
                    // ServiceStarted and ServiceType reset to "0". The other methods here read
                    // that as no active service.
                    if (App.IsSubAdmin || App.IsSubUser)
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                    }
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes the options menu entry visible and, when a tray icon exists, adds its preference
        /// item. It is queued with BeginInvoke, so it runs later on the UI thread.
        /// </summary>
        void ShowSettingIcon()
        {
            try
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    optionsToolStripMenuItem.Visibility = Visibility.Visible;
                    if (notifyIcon != null)
                        notifyIcon.ShowPreferenceMenuItem();
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears leftovers of the previous account when a different account signs in. A null
        /// previousAccount throws on ToLower and lands in the catch, where it is only logged.
        /// </summary>
        void CheckForRM()
        {
            try
            {
                // Runs only when the signed-in name differs from the previous account. The
                // compare ignores case.
                if (string.Compare(this.previousAccount.ToLower(), this.Username, true) != 0)
                {
                    // If the previous account left an active service (ServiceType "2" or "3" with
                    // ServiceStarted "1"), both values are reset to "0" so the new account does
                    // not inherit that state.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");
                            RPCSuiteLog.WriteLogFile("@ startLogin, previous account logged without remember me tick, so removing all instances of previous account ");
                        }
                    }
                    // The stored authentication in the performance codec settings is cleared
                    // whenever the account changed, whether or not a service was running.
                    PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(null);
                    RPCSuiteLog.WriteLogFile("Session Settings 8 -> Clear");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RememberMe Changes [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Marks registration invalid in both codec settings. For RemotePC it also nulls the stored
        /// user name, broker server, token, email address and machine ID in CodecJson, while
        /// PerformanceCodecJson only loses the valid flag.
        /// </summary>
        static void UpdateCodecValuesForLoginFalse()
        {
            if (App.ProductName == "RemotePC")
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
        }

        /// <summary>
        /// For RemotePC, turns off host mode in CodecJson, disables personal-key authentication and
        /// sets the personal key to an empty string. Other products are left untouched.
        /// </summary>
        static void CodecHostDisabled()
        {
            if (App.ProductName == "RemotePC")
            {
                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                RPCSuiteLog.WriteLogFile("Codec Host Disabled from Start Login False");
                CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
            }
        }

        /// <summary>
        /// Runs the same steps as UpdateCodecValuesForLoginFalse: the CodecJson fields are nulled
        /// for RemotePC only, and PerformanceCodecJson is only marked invalid.
        /// </summary>
        static void UpdatePerformanceCodec()
        {
            if (App.ProductName == "RemotePC")
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
        }

        /// <summary>
        /// Sets the registration valid flag to true without touching any other registration field.
        /// CodecJson gets it only for RemotePC, PerformanceCodecJson always.
        /// </summary>
        static void CodecRegistration()
        {
            if (App.ProductName == "RemotePC")
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
        }

        /// <summary>
        /// Records a successful viewer login. It flags the registration valid, turns off
        /// RememberAutoLogin and sets ViewerLoggedIn, then stores the signed-in name on the UI
        /// thread. Any exception, including one rethrown from the dispatched delegate, is
        /// swallowed.
        /// </summary>
        void UpdateJsonForRegistration()
        {
            try
            {
                if (App.ProductName == "RemotePC")
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                ini.Write("RememberAutoLogin", "0", "General Settings");
                ViewerLoggedIn = true;
                // The text boxes can only be read on the UI thread, so the name handling runs
                // inside Dispatcher.Invoke and this method waits for it.
                Dispatcher.Invoke(() =>
                {
                    // The typed name is written untrimmed to the ini and codec settings, while
                    // this.Username gets the trimmed form. So " user1 " is stored with its spaces
                    // but kept as "user1" in memory.
                    if (!bSSOLogin)
                    {
                        ini.Write("Username", username.Text, "DesktopIconClick");
                        ini.Write("Username", username.Text, "RegSettings");
                        if (App.ProductName == "RemotePC")
                            CodecJson.Instance.UpdateJsonSettingRegistrationUserName(username.Text);
                        PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(username.Text);
                        this.Username = username.Text.Trim();
                    }
                    else
                    {
                        // The SSO path also copies the ViewerAT value from the AT section into
                        // PerformanceCodecJson as the token. The typed-name path leaves the token
                        // as it was.
                        ini.Write("Username", ssousername.Text, "DesktopIconClick");
                        ini.Write("Username", ssousername.Text, "RegSettings");
                        if (App.ProductName == "RemotePC")
                            CodecJson.Instance.UpdateJsonSettingRegistrationUserName(ssousername.Text);
                        PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(ssousername.Text);
                        string AT = ini.Read("ViewerAT", "AT");
                        PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(AT);
                        this.Username = ssousername.Text.Trim();
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switches the header from the logged-out to the logged-in look and sets the group
        /// controls by role, all synchronously on the UI thread.
        /// </summary>
        void ShowUpperGridIcons()
        {
            Dispatcher.Invoke(() =>
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Hidden;
                UsernameIntellisense.Visibility = Visibility.Hidden;
                LogoutMenu.Visibility = Visibility.Visible;
                RPCSuiteLog.WriteLogFile("RPCSuite : Login : Success");

                // Users and sub-users get no add-group controls and see the all-computers header.
                // Group users also lose those controls but keep the current header. Every other
                // role sees the controls with the groups header.
                if (App.IsUser || App.IsSubUser)
                {
                    AddGroupIcon.Visibility = Visibility.Hidden;
                    TBLine.Visibility = Visibility.Hidden;
                    AllComputerList.Header = Properties.strings.String_AllComp;
                }
                else
                {
                    if (App.IsGroupUser)
                    {
                        AddGroupIcon.Visibility = Visibility.Hidden;
                        TBLine.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        AddGroupIcon.Visibility = Visibility.Visible;
                        TBLine.Visibility = Visibility.Visible;
                        AllComputerList.Header = Properties.strings.GROUPS;
                    }
                }
                // The expand/collapse icon is hidden only for App.IsUser. Sub-users and all other
                // roles see it.
                if (App.IsUser)
                {
                    ExpandCollapseIcon.Visibility = Visibility.Hidden;
                }
                else
                {
                    ExpandCollapseIcon.Visibility = Visibility.Visible;
                }
                if (bSSOLogin)
                {
                    EnableSSOLoginButton();
                }

                // The wallpaper option is copied into CodecJson on each call: "1" enables hiding,
                // and any other value disables it.
                if (App.ProductName == "RemotePC")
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
            });
        }

        /// <summary>
        /// Sets the tray icon state from the ini on the UI thread. With an active service,
        /// InSession "1" selects state 2 and anything else state 1. With no active service,
        /// RemotePC selects 0 and other products 1. When there is no tray icon yet, it is only
        /// launched, with no state set.
        /// </summary>
        private void TrayStatusUpdateThread()
        {
            Dispatcher.Invoke(() =>
            {
                if (notifyIcon != null)
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            // Only the active-service path resets the host list margin to zero.
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                            if (ini.Read("InSession", "General Settings") == "1")
                            {
                                try
                                {
                                    notifyIcon.UpdateNotifyIcon(2);
                                }
                                catch (Exception)
                                {
                                    // The icon is relaunched and the update retried once. If the
                                    // retry throws too, the exception leaves Dispatcher.Invoke and
                                    // reaches the caller.
                                    LaunchNotifyIconForTray(this);
                                    notifyIcon.UpdateNotifyIcon(2);
                                }
                            }
                            else
                            {
                                try
                                {
                                    notifyIcon.UpdateNotifyIcon(1);
                                }
                                catch (Exception ex)
                                {
                                    // Unlike the in-session branch, a failure here logs and
                                    // relaunches the icon without retrying the state update.
                                    RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin -1 [" + ex.ToString() + "]");
                                    LaunchNotifyIconForTray(this);
                                }
                            }
                        }
                        else
                        {
                            // A service type of "2" or "3" that is not started is handled like
                            // having no service type: RemotePC selects state 0 and other products
                            // state 1.
                            if (App.ProductName == "RemotePC")
                            {
                                try
                                {
                                    notifyIcon.UpdateNotifyIcon(0);
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin -2 [" + ex.ToString() + "]");
                                    LaunchNotifyIconForTray(this);
                                }
                            }
                            else
                            {
                                try
                                {
                                    notifyIcon.UpdateNotifyIcon(1);
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin 3 [" + ex.ToString() + "]");
                                    LaunchNotifyIconForTray(this);

                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a service type of "2" or "3", the state depends only on the
                        // product, using the same values as the not-started branch above.
                        if (App.ProductName == "RemotePC")
                        {
                            try
                            {
                                notifyIcon.UpdateNotifyIcon(0);
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin -2 [" + ex.ToString() + "]");
                                LaunchNotifyIconForTray(this);
                            }
                        }
                        else
                        {
                            try
                            {
                                notifyIcon.UpdateNotifyIcon(1);
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception while launching Tray - StartLogin 3 [" + ex.ToString() + "]");
                                LaunchNotifyIconForTray(this);
                            }
                        }
                    }
                }
                else
                {
                    LaunchNotifyIconForTray(this);
                }
            });
        }

        /// <summary>
        /// Starts the background event listeners unless a service is active. Type "2" with started
        /// "0" launches them; type "3" with started "1" does not. Each listener follows the same
        /// steps: abort the thread in its field if it is still alive, then create a new STA thread
        /// on the handler, store it in that field and start it. Ten listeners always start. Super
        /// admins add a personal-key listener, and roles other than App.IsUser add three group
        /// listeners, for at most fourteen.
        /// </summary>
        void LaunchRequiredThreads()
        {
            if (!((ini.Read("ServiceType", "General Settings").Trim() == "2")
                || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                || !(ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                {
                    AccessTokenCheckThread.Abort();
                }
                AccessTokenCheckThread = new Thread(new ThreadStart(CheckIfATValidThread));
                AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
                AccessTokenCheckThread.Start();

                if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                {
                    RenameEmailEventthread.Abort();
                }
                RenameEmailEventthread = new Thread(new ThreadStart(RenameMailEvent));
                RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                RenameEmailEventthread.Start();

                if (RemoveHostFromViewerEventthread != null && RemoveHostFromViewerEventthread.IsAlive)
                {
                    RemoveHostFromViewerEventthread.Abort();
                }
                RemoveHostFromViewerEventthread = new Thread(new ThreadStart(MachineRemovedFromViewerReceiveEvent));
                RemoveHostFromViewerEventthread.SetApartmentState(ApartmentState.STA);
                RemoveHostFromViewerEventthread.Start();

                if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
                {
                    RemoveEmailEventthread.Abort();
                }
                RemoveEmailEventthread = new Thread(new ThreadStart(RemoveMailEvent));
                RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
                RemoveEmailEventthread.Start();

                if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                {
                    RemoveHostReceiveEventthread.Abort();
                }
                RemoveHostReceiveEventthread = new Thread(new ThreadStart(RemoveHostReceiveEvent));
                RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RemoveHostReceiveEventthread.Start();

                // The personal-key change listener is handled only for App.IsSuperAdmin. For other
                // roles, any earlier thread in ChangePersonalKeyEventThread is neither aborted nor
                // replaced.
                if (App.IsSuperAdmin)
                {
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                    {
                        ChangePersonalKeyEventThread.Abort();
                    }
                    ChangePersonalKeyEventThread = new Thread(new ThreadStart(WaitForPersonalKeyChangeEvent));
                    ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                    ChangePersonalKeyEventThread.Start();
                }

                if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                {
                    EndSessionReceiveEventthread.Abort();
                }
                EndSessionReceiveEventthread = new Thread(new ThreadStart(EndSessionReceiveEvent));
                EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                EndSessionReceiveEventthread.Start();

                if (EndInstantSessionReceiveEventthread != null && EndInstantSessionReceiveEventthread.IsAlive)
                {
                    EndInstantSessionReceiveEventthread.Abort();
                }
                EndInstantSessionReceiveEventthread = new Thread(new ThreadStart(EndInstantSessionReceiveEvent));
                EndInstantSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                EndInstantSessionReceiveEventthread.Start();

                if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                {
                    RenameReceiveEventthread.Abort();
                }
                RenameReceiveEventthread = new Thread(new ThreadStart(RenameHostReceiveEvent));
                RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RenameReceiveEventthread.Start();

                if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                {
                    RemoveBackupAgentEventthread.Abort();
                }
                RemoveBackupAgentEventthread = new Thread(new ThreadStart(RemoveBackupAgentReceiveEvent));
                RemoveBackupAgentEventthread.SetApartmentState(ApartmentState.STA);
                RemoveBackupAgentEventthread.Start();

                // The group add, delete and rename listeners run for every role except App.IsUser.
                // As with the key listener, existing threads are left alone when the role check
                // fails.
                if (!App.IsUser)
                {
                    if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                    {
                        DeleteGroupEventThread.Abort();
                    }
                    DeleteGroupEventThread = new Thread(new ThreadStart(DeleteGroupBroadcastEvent));
                    DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                    DeleteGroupEventThread.Start();

                    if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                    {
                        AddGroupEventThread.Abort();
                    }
                    AddGroupEventThread = new Thread(new ThreadStart(AddGroupBroadcastEvent));
                    AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                    AddGroupEventThread.Start();

                    if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                    {
                        RenameGroupEventThread.Abort();
                    }
                    RenameGroupEventThread = new Thread(new ThreadStart(RenameGroupBroadcastEvent));
                    RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                    RenameGroupEventThread.Start();
                }

                if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                {
                    SendMessageToHostEventthread.Abort();
                }
                SendMessageToHostEventthread = new Thread(new ThreadStart(SendMessageToHostEvent));
                SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                SendMessageToHostEventthread.Start();
            }
        }

        /// <summary>
        /// Creates the free-trial timer once and reuses it on later calls. With a 24-hour interval,
        /// the first tick comes a day after start, not at once. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        private void LaunchFreetrailGridTimer()
        {
            try
            {
                if (FreeTrialBannerTimer == null)
                {
                    FreeTrialBannerTimer = new System.Windows.Threading.DispatcherTimer();
                }
                FreeTrialBannerTimer.Interval = TimeSpan.FromHours(24);
                FreeTrialBannerTimer.IsEnabled = true;
                FreeTrialBannerTimer.Tick += new EventHandler(CallFreeTrailDaysAPI);
                FreeTrialBannerTimer.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ LaunchFreetrailGridTimer [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Timer tick handler. It acts only while the Login key under DesktopIconClick is "true",
        /// refreshing the trial days first and then choosing the banners on the UI thread. A
        /// DispatcherTimer ticks on the thread whose dispatcher created it, so GetFreeTrailDays
        /// runs there.
        /// </summary>
        private void CallFreeTrailDaysAPI(object sender, EventArgs e)
        {
            try
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    GetFreeTrailDays();
                    // The null-conditional calls skip the banner update when there is no current
                    // Application or dispatcher.
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        // Role flags are read from the section named by the stored username. Only
                        // User or SuperAdmin equal to "1" shows a trial banner; every other
                        // account just has the configure banner hidden.
                        string username = ini.Read("Username", "DesktopIconClick");
                        string SubUser = ini.Read("SubUser", username);
                        string SuperAdmin = ini.Read("SuperAdmin", username);
                        string User = ini.Read("User", username);
                        string SubAdmin = ini.Read("SubAdmin", username);
                        if (User == "1" || SuperAdmin == "1")
                        {
                            if (App.ProductName == "RemotePC")
                            {
                                ShowFreeTrialGrid();
                                RPCSuiteLog.WriteLogFile("showing free trial grid @ CFTD");
                            }
                            else
                            {
                                ConfigureNowGrid.Visibility = Visibility.Hidden;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("showing free trial grid without configure grid @ CFTD");
                            }
                            // With an active service, the configure banner is hidden again even
                            // for RemotePC, so the full trial grid shown above is followed by the
                            // variant without the configure prompt.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2"
                            || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ConfigureNowGrid.Visibility = Visibility.Hidden;
                                if (ini.Read("Login", "DesktopIconClick") == "true")
                                {
                                    ShowFreeTrialWithoutConfigureGrid();
                                }
                                RPCSuiteLog.WriteLogFile("showing free trial grid without configure grid @ CFTD 1");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ CallFreeTrailDaysAPI [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Sets the post-login banners on the UI thread. Users and super admins on RemotePC get the
        /// configure banner only when no service is active, ConfigurePromptGrid is collapsed, Login
        /// is "true" and NotNow in the account's section is "1". With an active service, both the
        /// configure and sign-up banners are hidden. Users and super admins on other products are
        /// left unchanged, while every other role gets the trial banner without the configure
        /// prompt.
        /// </summary>
        void ShowBanners()
        {
            Dispatcher.Invoke(() =>
            {
                if (App.IsUser || App.IsSuperAdmin)
                {
                    if (App.ProductName == "RemotePC")
                    {
                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2"
                    || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                            SignUpNowGrid.Visibility = Visibility.Hidden;
                        }
                        else if (ConfigurePromptGrid.Visibility  == System.Windows.Visibility.Collapsed)
                        {
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                // A running AutoRefreshThread is aborted whenever Login is "true",
                                // whether or not NotNow then lets the banner appear.
                                if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                                {
                                    AutoRefreshThread.Abort();
                                }
                                if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
                                {
                                    ConfigureNowGrid.Visibility = Visibility.Visible;
                                }
                            }
                            // The log line is written whenever this branch runs, even when NotNow
                            // keeps the banner hidden.
                            RPCSuiteLog.WriteLogFile("Showing configure grid - ShowBanners");
                        }
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Hidden;
                    ShowFreeTrialWithoutConfigureGrid();
                    RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid12");
                    SignUpNowGrid.Visibility = Visibility.Hidden;
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
            });
        }

        /// <summary>
        /// Adds the current username to the in-memory list if it is missing, then rewrites
        /// StoredValues.xml with all stored session IDs and usernames. The file's root is Data,
        /// holding a SessionIDs element of sessionID children followed by a Usernames element of
        /// Username children. It is replaced on each call, not appended to.
        /// </summary>
        private void SaveusernameInXML()
        {
            try
            {
                string uname = ini.Read("Username", "DesktopIconClick");
                if (!StoredUsernameCompleteList.Contains(uname))
                {
                    StoredUsernameCompleteList.Add(uname);
                }
                string PointerToGetTheDirectory = AppDomain.CurrentDomain.BaseDirectory;
                PointerToGetTheDirectory = App.dataPath;
                var doc = new System.Xml.Linq.XElement("Data",
                    new System.Xml.Linq.XElement("SessionIDs",
                    from emp in StoredSessionIDCompleteList
                    select new System.Xml.Linq.XElement("sessionID", emp)));
                doc.Add(new System.Xml.Linq.XElement("Usernames",
                    from emp in StoredUsernameCompleteList
                    select new System.Xml.Linq.XElement("Username", emp)));
                // The path is joined by plain concatenation, so App.dataPath must end with a
                // directory separator: "C:\Data\" gives "C:\Data\StoredValues.xml".
                doc.Save(PointerToGetTheDirectory + "StoredValues.xml");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                RPCSuiteLog.WriteLogFile("E @ SaveusernameInXML [" + ex.Message.ToString() + "]");
            }
        }

        /// <summary>
        /// Loads the session recording folder for the stored username from HostDesc.ini and shows
        /// it in SaveRecordingTextBox. A non-empty stored value is also pushed to
        /// PerformanceCodecJson; otherwise a default folder is written to the settings. Every
        /// exception is swallowed.
        /// </summary>
        void CallCodecUpdate()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string sUserName = ini.Read("Username", "DesktopIconClick");
                IniFileForUnicode IniUnicode = new IniFileForUnicode("HostDesc.ini");
                string SessionRecordingPath = IniUnicode.ReadUnicodeData("RecFilePath", sUserName);
                if (SessionRecordingPath != "")
                {
                    Dispatcher.Invoke(() =>
                    {
                        SaveRecordingTextBox.Text = SessionRecordingPath;
                        PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SaveRecordingTextBox.Text);
                    });
                }
                else
                {
                    try
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // The default is the Personal (Documents) folder plus "\RemotePC\". It
                            // is written under two keys in the account's section: "RecFilePath"
                            // and a key built from the Windows user name, the account name and
                            // "_RecFilePath", such as "WinUser_user1_RecFilePath".
                            SaveRecordingTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RemotePC\\";
                            IniUnicode.WriteUnicode("RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            IniUnicode.WriteUnicode(Environment.UserName + "_" + sUserName + "_RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SaveRecordingTextBox.Text);
                        });
                    }
                    catch (Exception)
                    {
                        // If building or writing the default throws, "C:\RemotePC\" is written
                        // instead. This path does not update PerformanceCodecJson, so the codec
                        // keeps its earlier recording path.
                        Dispatcher.Invoke(() =>
                        {
                            SaveRecordingTextBox.Text = "C:\\RemotePC\\";
                            IniUnicode.WriteUnicode("RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            IniUnicode.WriteUnicode(Environment.UserName + "_" + sUserName + "_RecFilePath", SaveRecordingTextBox.Text, sUserName);
                        });
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fills the registration fields for a fresh login, calling JsonForPerformanceCodecSettings
        /// before any field update. Machine ID and broker also go to CodecJson when the product is
        /// RemotePC, but user name and token go to PerformanceCodecJson only.
        /// </summary>
        void UpdateCodecPerformanceForFreshLogin()
        {
            try
            {
                PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings();
                string machineId = ini.Read("ID", "General Settings").Trim();
                if (App.ProductName == "RemotePC")
                    CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(machineId);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(machineId);
                string userName = ini.Read("Username", "DesktopIconClick");
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(userName);
                string AT = ini.Read("ViewerAT", "AT");
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(AT);
                string brokerTag = ini.Read("WB", "Broker").Trim();
                if (App.ProductName == "RemotePC")
                    CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(brokerTag);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(brokerTag);

                // The user-type update runs on a separate STA thread that is neither joined nor
                // kept in a field. This method returns before it finishes, and its exceptions are
                // not caught by the try here.
                Thread CodecTh = new Thread(() =>
                {
                    PerformanceUpdateuserTypeInfo_new();
                });
                CodecTh.SetApartmentState(ApartmentState.STA);
                CodecTh.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes the same registration fields as UpdateCodecPerformanceForFreshLogin and also
        /// copies the recording path. It does not call JsonForPerformanceCodecSettings or start the
        /// user-type thread. There is no try block, so a failing read or update propagates to the
        /// caller.
        /// </summary>
        void UpdateCodecPerformanceForAutoUpdate()
        {
            string machineId = ini.Read("ID", "General Settings").Trim();
            if (App.ProductName == "RemotePC")
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(machineId);
            PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(machineId);
            string userName = ini.Read("Username", "DesktopIconClick");
            PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(userName);
            string AT = ini.Read("ViewerAT", "AT");
            PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(AT);
            string brokerTag = ini.Read("WB", "Broker").Trim();
            if (App.ProductName == "RemotePC")
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(brokerTag);
            PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(brokerTag);
            
            IniFileForUnicode IniUnicode = new IniFileForUnicode("HostDesc.ini");
            // The stored path is copied as read. Unlike CallCodecUpdate, no default is applied
            // when it is empty.
            string SessionRecordingPath = IniUnicode.ReadUnicodeData("RecFilePath", userName);
            PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SessionRecordingPath);
            string ServiceType = ini.Read("ServiceType", "General Settings").Trim();
            string ServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
            // Registration is marked valid when ServiceType is "2" (not "3") with ServiceStarted
            // "1", or when Login is "true". With neither, the flag keeps its earlier value, since
            // nothing here sets it to false.
            if (ServiceType == "2" && ServiceStarted == "1")
            {
                PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            }
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            }
        }
    }
}
