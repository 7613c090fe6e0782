using System;
using GalviRio;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using ObriTo.Common;

namespace ObriTo
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OSVERSIONINFOEX
    {
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }

    /// <summary>
    /// The window's members that its pieces call and no piece declares: the Win32 calls, the
    /// listeners of the Global events that the service and the window's own handlers set, the
    /// preference writers, the service switches and the launch helpers.
    /// </summary>
    public partial class RemotePCSuit : IVideoChatWindowOwner
    {
        #region Win32

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(IntPtr hWnd, string lpString);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);
        [DllImport("kernel32.dll")]
        private static extern bool SetEvent(IntPtr hEvent);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);
        [DllImport("powrprof.dll")]
        private static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, out IntPtr ActivePolicyGuid);
        [DllImport("powrprof.dll")]
        private static extern uint PowerReadACValue(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingGuid, ref Guid PowerSettingGuid, ref int Type, out int Buffer, ref uint BufferSize);
        [DllImport("powrprof.dll")]
        private static extern uint PowerReadDCValue(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingGuid, ref Guid PowerSettingGuid, ref int Type, out int Buffer, ref uint BufferSize);
        [DllImport("winmm.dll")]
        private static extern uint waveOutGetNumDevs();
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        #endregion

        #region Global event listeners

        /// <summary>
        /// Waits on the named manual-reset event, resets it and runs onSignal each time it is set,
        /// until the thread is aborted; opening the event is retried five times.
        /// </summary>
        private void WaitForGlobalEvent(string eventName, string listenerName, Action onSignal)
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle ew = GlobalEvents.GetInstance.GetGlobalEventHandle(eventName);
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile(listenerName + ": Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile(listenerName + " Received");
                            ew.Reset();
                            onSignal();
                        }
                        catch (ThreadAbortException)
                        {
                            ew.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at " + listenerName + ": " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while " + listenerName + " event (" + retryCount + "): " + ex.Message);
                    if (retryCount >= 5)
                        return;
                }
            }
        }

        /// <summary>A certificate failure (ValidateServerCertificate) logs the user out.</summary>
        private void WaitForLogoutEvent()
        {
            WaitForGlobalEvent("Global\\LogoutforcertError", "WaitForLogoutEvent", () =>
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                    LogoutForInvalidToken();
                this.Dispatcher.Invoke(new Action(() => CertificateErrorMessage.Visibility = Visibility.Visible));
            });
        }

        /// <summary>The public IP left the account's allow-list (GetWhiteListedIPs): log out.</summary>
        private void WaitForIPBlockedLogoutEvent()
        {
            WaitForGlobalEvent("Global\\Logoutforipblocked", "WaitForIPBlockedLogoutEvent", () =>
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                    LogoutForInvalidToken();
            });
        }

        /// <summary>The allow-list changed on the server (app_remote_access_ip_control): check the IP again.</summary>
        private void WaitForIPWhiteListEvent()
        {
            WaitForGlobalEvent("Global\\IPWhiteListEvent", "WaitForIPWhiteListEvent", () => GetWhiteListedIPs());
        }

        /// <summary>The service reports a changed account status: read it again from the server.</summary>
        private void WaitForAccountStatusChangeEvent()
        {
            WaitForGlobalEvent("Global\\RPCAccountStatusChange", "WaitForAccountStatusChangeEvent", () => CallUpdateAccountStatus());
        }

        /// <summary>The service wrote the cloud backup details under the host's registered user (RegSettings): apply them.</summary>
        private void WaitForBackupActivateEvent()
        {
            WaitForGlobalEvent("Global\\RPC_cloud_backup_details", "WaitForBackupActivateEvent", () =>
            {
                string details = ini.Read("cloud_backup_details", ini.Read("Username", "RegSettings"));
                if (!string.IsNullOrEmpty(details))
                    UPDATEIDRIVE360DETAILS(details);
            });
        }

        /// <summary>The account was suspended: show the suspension message and log out.</summary>
        private void WaitForAccountSuspenedEvent()
        {
            WaitForGlobalEvent("Global\\RPCAccountSuspended", "WaitForAccountSuspenedEvent", () =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_YourAccountHasBeenSuspendedMessage, 1, "", 0, false, false))
                        LogoutForSSOSettingsChanged();
                }));
            });
        }

        /// <summary>The account's SSO settings changed: tell the user and log out.</summary>
        private void WaitForSSOChangeEvent()
        {
            WaitForGlobalEvent("Global\\RPCSSOChange", "WaitForSSOChangeEvent", SSOAccountChangedToNonSSOMsg);
        }

        /// <summary>A host asks for Windows credentials: open the Windows auto-login popup for it.</summary>
        private void WaitForWinAutoLoginEvent()
        {
            WaitForGlobalEvent("Global\\RPCWinAutoLogin", "WaitForWinAutoLoginEvent", () =>
            {
                string hostDesc = ini.Read("WinAutoLoginHost", "General Settings");
                if (!string.IsNullOrEmpty(hostDesc))
                    LaunchWinAutoLoginPopup(hostDesc, ini.Read("WinAutoLoginProfile", "General Settings"), ini.Read("WinAutoLoginPID", "General Settings"));
            });
        }

        /// <summary>The service validated the account: read the user type again.</summary>
        private void WaitForAccountValidationEvent()
        {
            WaitForGlobalEvent("Global\\RPCAccountValidation", "WaitForAccountValidationEvent", GetUserType);
        }

        #endregion

        #region Account

        private void HandleAccountCancelMsg()
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    bool msgBoxInput = CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_AccountCancelled, 1, "", 0, false, false);
                    if (msgBoxInput)
                        LogoutForSSOSettingsChanged();
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling account cancel: " + ex.Message);
            }
        }

        private void SSOAccountChangedToNonSSOMsg()
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    bool msgBoxInput = CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_TheSsoSettingsForYourAccountHaveBeenUpdatedMessage, 1, "", 0, false, false);
                    if (msgBoxInput)
                        LogoutForSSOSettingsChanged();
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling SSO change: " + ex.Message);
            }
        }

        /// <summary>This computer was removed from the account: tell the user and refresh the list.</summary>
        private void HandleHostRemovedMsg()
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_YourComputerHasBeenRemoved, 1, "", 0, false, false);
                    GeneralRefreshForXaml(false);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling host removed: " + ex.Message);
            }
        }

        /// <summary>The server refused the account while enabling this computer: log out.</summary>
        private void HandleLogOut()
        {
            LogoutForInvalidToken();
        }

        /// <summary>Reads the user's type and plan from the web API into the INI and the App's role flags.</summary>
        private void GetUserType()
        {
            try
            {
                string user = ini.Read("Username", "DesktopIconClick");
                string parameters = "token=" + ini.Read("ViewerAT", "AT") + "&proxy_topic=" + ini.Read(user, "AT");
                string response = PostForm("https://web1.service.example/rpcnew/api/v2/userType", parameters);
                RPCSuiteLog.WriteLogFile("GetUserType response [" + response + "]");
                JObject root = JObject.Parse(response);
                JToken message = root["message"];
                JToken info = message?["user_type_info"] ?? message;
                // user_type_info is a JSON text inside the message (NewUserTypeMessageJson).
                if (info != null && info.Type == JTokenType.String)
                    info = JToken.Parse(info.ToString());
                if (info == null)
                    return;
                // The backup flags and the parent's topic sit beside user_type_info (NewUserTypeMessageJson),
                // written as GalviRio's GetUserInformation writes them: the backup button and checks read them.
                if (message != null && message.Type == JTokenType.Object && message["user_type_info"] != null)
                {
                    ini.Write("Backup_Plan_Activated", (string)message["is_backup_plan_activated"] ?? string.Empty, user);
                    ini.Write("Backup_User_Registered", (string)message["is_backup_user_registered"] ?? string.Empty, user);
                    ini.Write("Parent_pt", (string)message["parent_pt"] ?? string.Empty, user);
                }
                UserTypeMessage userType = info.ToObject<UserTypeMessage>();
                string type = (userType.userType ?? string.Empty).ToLower();
                ini.Write("User", type == "user" ? "1" : "0", user);
                ini.Write("SubUser", type == "sub user" ? "1" : "0", user);
                ini.Write("SubAdmin", type == "admin sub user" ? "1" : "0", user);
                ini.Write("SuperAdmin", type == "super admin" ? "1" : "0", user);
                if (!string.IsNullOrEmpty(userType.plan_desc))
                    ini.Write("plan_desc", userType.plan_desc.ToLower(), user);
                // Every answer writes the status ("S" suspended or expired) and the e-commerce flag, as
                // GalviRio's GetUserInformation does: the banners and UpgradeBox read them.
                ini.Write("AccountStatus", userType.account_status ?? string.Empty, "General Settings");
                ini.Write("PlanType", (userType.paid_subscription ?? string.Empty).ToLower() == "yes" ? "Paid User" : "Free User", "General Settings");
                ini.Write("ecomflag", userType.ecomFlag ?? string.Empty, user);
                App.UserPlantype = ini.Read("PlanType", "General Settings");
                App.UserTypePlanDescription = userType.plan_desc ?? string.Empty;
                AssigneUserType();
                UpdateCodecHostJsonValuesGetUserType(userType);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetUserType [" + ex.ToString() + "]");
            }
        }

        /// <summary>Reads the days left of the free trial into the INI (FreeTrailDays) and shows the trial banner.</summary>
        private void GetFreeTrailDays()
        {
            try
            {
                string user = ini.Read("Username", "DesktopIconClick");
                string parameters = "token=" + ini.Read("ViewerAT", "AT") + "&proxy_topic=" + ini.Read(user, "AT");
                string response = PostForm("https://web1.service.example/rpcnew/api/fetchuserDetails", parameters);
                RPCSuiteLog.WriteLogFile("GetFreeTrailDays response [" + response + "]");
                JObject root = JObject.Parse(response);
                if ((string)root["status"] == "OK" && (int?)root["code"] == 200)
                {
                    string daysLeft = (string)root["message"]?["trialDaysLeft"];
                    if ((string)root["message"]?["subscription_type"] == "FREE_TRIAL")
                        ini.Write("FreeTrailDays", daysLeft, user);
                    if (string.IsNullOrEmpty(daysLeft))
                        ini.Write("FreeTrailDays", string.Empty, user);
                }
                this.Dispatcher.Invoke(new Action(() => ShowFreeTrialGrid()));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetFreeTrailDays [" + ex.ToString() + "]");
            }
        }

        /// <summary>After an upgrade: read the user type and trial days again and refresh the list.</summary>
        private void UpdateOnAccountUpgrade()
        {
            GetUserType();
            GetFreeTrailDays();
            this.Dispatcher.Invoke(new Action(() => GeneralRefreshForXaml(false)));
        }

        /// <summary>Passes the user's type to the performance viewer's settings file.</summary>
        private void PerformanceUpdateuserTypeInfo_new()
        {
            try
            {
                string user = ini.Read("Username", "DesktopIconClick");
                PerformanceViewerUserTypeDetails info = new PerformanceViewerUserTypeDetails();
                info.topic = ini.Read(user, "AT");
                info.first_name = ini.Read("first_name", user);
                info.plan_desc = ini.Read("plan_desc", user);
                info.userType = App.IsSuperAdmin ? "super admin" : App.IsSubAdmin ? "admin sub user" : App.IsSubUser ? "sub user" : "user";
                PerformanceCodecJson.Instance.UpdateJsonSettinguserTypeInfo(info, new PerformanceViewerUserComputerSettingsDetails());
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PerformanceUpdateuserTypeInfo_new [" + ex.ToString() + "]");
            }
        }

        /// <summary>Watches the stored password, key and UAC setting of this host while remote access is on: a change re-enables it.</summary>
        private void MonitorAccountCredentialChanges()
        {
            string user = ini.Read("Username", "DesktopIconClick");
            string last = ini.Read("Access Password", "RegSettings") + "|" + ini.Read("ViewerAT", "AT");
            while (true)
            {
                try
                {
                    Thread.Sleep(30000);
                    string now = ini.Read("Access Password", "RegSettings") + "|" + ini.Read("ViewerAT", "AT");
                    if (now != last)
                    {
                        last = now;
                        RPCSuiteLog.WriteLogFile("MonitorAccountCredentialChanges: credentials changed for [" + user + "]");
                        UpdateHostStatus();
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ MonitorAccountCredentialChanges [" + ex.Message + "]");
                }
            }
        }

        /// <summary>Writes the result of setting up remote access (Program.g_uAccessStatus) to the INI and the tray.</summary>
        private void UpdateHostStatus()
        {
            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                ini.Write("ServiceStarted", "1", "General Settings");
                m_isUAccessSetup = true;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (notifyIcon != null)
                    notifyIcon.UpdateNotifyIcon(ini.Read("InSession", "General Settings") == "1" ? 2 : 1);
            }));
        }

        #endregion

        #region Service

        private bool IsRPCServiceRunning()
        {
            return CheckRPCServiceStatus() == "Running";
        }

        /// <summary>The service reads ServiceStarted from the shared RPCSettings.ini and stops hosting at "0".</summary>
        private void StopRemotePCService()
        {
            ini.Write("ServiceStarted", "0", "General Settings");
            RPCSuiteLog.WriteLogFile("RemotePC service hosting stopped");
        }

        /// <summary>The service starts hosting when ServiceStarted turns "1".</summary>
        private void StartRemotePCService()
        {
            ini.Write("ServiceStarted", "1", "General Settings");
            RPCSuiteLog.WriteLogFile("RemotePC service hosting started");
        }

        private void StopRPCServiceThread()
        {
            StopRemotePCService();
            this.Dispatcher.Invoke(new Action(() => this.Cursor = System.Windows.Input.Cursors.Arrow));
        }

        /// <summary>Logs the CPU time of the RPCService process, once an hour (CPUMonitor).</summary>
        private void GetServiceCPUusage(object sender, EventArgs e)
        {
            try
            {
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcessesByName("RPCService"))
                    RPCSuiteLog.WriteLogFile("RPCService CPU time [" + p.TotalProcessorTime + "] memory [" + p.WorkingSet64 + "]");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetServiceCPUusage [" + ex.Message + "]");
            }
        }

        #endregion

        #region Preferences

        private void WritePreference(string key, string section, bool? isChecked, bool inverted = false)
        {
            bool on = isChecked == true;
            ini.Write(key, (on ^ inverted) ? "1" : "0", section);
        }

        private void UpdateWallpaperRemoval()
        {
            WritePreference("RemoveWallpaper", "General Settings", removeWPCheck.IsChecked);
            if ("RemotePC" == App.ProductName)
                CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(removeWPCheck.IsChecked == true);
        }

        private void UpdateDisableAero() { WritePreference("DisableAero", "General Settings", aeroCheck.IsChecked); }
        private void UpdateFontSmoothing() { WritePreference("FontSmothing", "General Settings", checkBoxFont.IsChecked); }
        private void UpdateLANEnable() { WritePreference("EnableLan", "Network Settings", enableLanCombo.IsChecked); }
        private void UpdateH265Enable() { WritePreference("profile", "encoder", enableh265.IsChecked); }
        private void UpdateRDPFlag() { WritePreference("ConnectViaRDP", "General Settings", ConnectViaRDP.IsChecked); }
        private void UpdateHWAcclr() { WritePreference("HostHW", "Advanced Settings", HWAcclr.IsChecked); }
        private void UpdateRememberKey() { WritePreference("RememberKey", "Advanced Settings", RemberHostKey.IsChecked); }
        private void UpdateSetCursor() { WritePreference("CursorIcon", "Advanced Settings", SetCursor.IsChecked); }
        private void UpdateAutoUpdate() { WritePreference("AutoUpdate", "Advanced Settings", enableAutoUpdate.IsChecked); }

        private void UpdateUdpEnable()
        {
            WritePreference("disable_p2p", "General Settings", enableUdpCombo.IsChecked, true);
            if ("RemotePC" == App.ProductName)
                CodecJson.Instance.UpdateJsonSettingEnableUDP(enableUdpCombo.IsChecked == true);
        }

        /// <summary>The toolbar and lock-on-end checkboxes are not in the view: each change flips the stored value.</summary>
        private void UpdateToolBar()
        {
            ini.Write("ToolBar", ini.Read("ToolBar", "General Settings") == "1" ? "0" : "1", "General Settings");
        }

        private void UpdateLockOnSessionEnd()
        {
            ini.Write("LockOnSessionEnd", ini.Read("LockOnSessionEnd", "General Settings") == "1" ? "0" : "1", "General Settings");
        }

        /// <summary>Maps each stored inactivity value (minutes) to its slider stop.</summary>
        private void InactivitySliderDic()
        {
            string[] minutes = { "1440", "30", "60", "120", "180", "240", "300", "360", "420", "480" };
            int[] stops = { 30, 38, 46, 54, 62, 70, 78, 86, 94, 100 };
            lock (INA_Slider_Dic)
            {
                for (int i = 0; i < minutes.Length; i++)
                    INA_Slider_Dic[minutes[i]] = stops[i];
            }
        }

        /// <summary>Opens the preferences view in the window.</summary>
        private void ShowPreferenceWindow()
        {
            if (PreferenceGrid.Visibility != Visibility.Visible)
            {
                FeedbackGrid.Visibility = Visibility.Collapsed;
                UpperGrid.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Visible;
                Preferences_Loaded();
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowPreferenceWindow();
        }

        /// <summary>Back from the configure view to the computer list, as from the feedback view.</summary>
        private void BackFromConfigure_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GeneralRefreshForXaml();
            GroupHostListView.Items.Refresh();
            if (IsConfigurePromptGridVisible)
            {
                ShowConfigurePromptGrid();
            }
        }

        /// <summary>Closes the preferences view; every setting was saved when it changed.</summary>
        private void PreferenceSaveClick()
        {
            PreferenceGrid.Visibility = Visibility.Collapsed;
            UpperGrid.Visibility = Visibility.Visible;
        }

        /// <summary>A shortcut was clicked while this computer has no host entry: open the preferences.</summary>
        private void OpenPreferencesWindowNoHost(string machineId)
        {
            RPCSuiteLog.WriteLogFile("Shortcut for [" + machineId + "] without a host, opening preferences");
            this.Dispatcher.Invoke(new Action(() =>
            {
                OpenRemotePCFromTray(null, null);
                ShowPreferenceWindow();
            }));
        }

        /// <summary>Display on/off notifications (RegisterPowerSettingNotification) are logged.</summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_POWERBROADCAST = 0x0218;
            if (msg == WM_POWERBROADCAST)
                RPCSuiteLog.WriteLogFile("Power broadcast [" + wParam + "]");
            return IntPtr.Zero;
        }

        #endregion

        #region Window and tray

        /// <summary>The tray follows MinimizeTray, which its callers set first, as in ShowHideNotifyIcon.</summary>
        private void ShowTrayORHide()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (notifyIcon == null)
                    return;
                if (ini.Read("MinimizeTray", "General Settings") == "1")
                    notifyIcon.HideNotifyIcon();
                else
                    notifyIcon.ShowNotifyIcon();
            }));
        }

        /// <summary>Brings the window back when it is minimised or hidden, so a message is seen.</summary>
        private void ShowUIIfnotNormalState()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!IsVisible)
                    Show();
                if (WindowState == WindowState.Minimized)
                    WindowState = WindowState.Normal;
                Activate();
            }));
        }

        private void CollapeErrorMsg(object sender, EventArgs e)
        {
            ErrorTimer.Stop();
            ConnectingMsg.Content = string.Empty;
            ConnectingMsg.ToolTip = null;
            StartConnectStack.Visibility = Visibility.Collapsed;
        }

        private void SelectedNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GroupListDataModel item in (e.NewItems ?? new List<GroupListDataModel>()).Cast<GroupListDataModel>())
                item.IsItemSelected = true;
            foreach (GroupListDataModel item in (e.OldItems ?? new List<GroupListDataModel>()).Cast<GroupListDataModel>())
                item.IsItemSelected = false;
        }

        /// <summary>
        /// Puts this computer in the list as online right after remote access was enabled, in the
        /// groups' hosts as the configure view's MakeSelfMachineOfflineQuickly takes it offline; the
        /// enterprise configure view passes true, as GalviRio's ShowSelfMachineOnlineQuickly takes it.
        /// </summary>
        private void ShowSelfMachineQuickly(bool isEnterpriseUser)
        {
            string machineId = ini.Read("ID", "General Settings").Trim();
            foreach (GroupListDataModel item in Ent_ObsColGrpHostListData.ToList().SelectMany(x => x.Children.ToList()).Where(y => y.MachineID == machineId).ToList())
            {
                item.MachineStatus = 1;
                item.IsOnline = true;
                UpdateEntAndClonedList(item);
            }
            GroupHostListView.Items.Refresh();
        }

        /// <summary>A desktop shortcut's host can't be reached through a proxy: say so.</summary>
        private void ShowNoProxyToast(string hostDescription)
        {
            DisplayGeneralMessage(Properties.strings.String_UnableToConnectTry + " [" + hostDescription + "]", true);
        }

        /// <summary>The chat button of the in-session toast: the service opens the host's chat (Global\RPCChatOpenFromHost, as the sibling client's tray does).</summary>
        private void StartChat(object sender, EventArgs e)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("StartChat");
                GlobalEvents.GetInstance.SetGlobalEvent("Global\\RPCChatOpenFromHost");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ StartChat [" + ex.Message + "]");
            }
        }

        /// <summary>Formats a lockout length in seconds for the failed-login message.</summary>
        private string BlockTime(int seconds, string prefix)
        {
            return prefix + Properties.strings.String_TooManyFailedAttemptsMessage + " " + ConvertSecondsToMinHr(seconds).Trim();
        }

        #endregion

        #region Machine details and network

        /// <summary>
        /// Reads back the session IDs and user names that the sign-in and the session-ID panel save
        /// in StoredValues.xml (Data/SessionIDs/sessionID, Data/Usernames/Username) into the lists
        /// their suggestions show.
        /// </summary>
        private void ReadStoredValuesxml()
        {
            try
            {
                string path = App.dataPath + "StoredValues.xml";
                if (!File.Exists(path))
                    return;
                System.Xml.Linq.XElement data = System.Xml.Linq.XElement.Load(path);
                List<string> sessionIds = data.Descendants("sessionID").Select(x => x.Value).ToList();
                List<string> usernames = data.Descendants("Username").Select(x => x.Value).ToList();
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (string id in sessionIds)
                        if (!StoredSessionIDCompleteList.Contains(id))
                            StoredSessionIDCompleteList.Add(id);
                    foreach (string name in usernames)
                        if (!StoredUsernameCompleteList.Contains(name))
                            StoredUsernameCompleteList.Add(name);
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ReadStoredValuesxml [" + ex.Message + "]");
            }
        }

        /// <summary>Keeps this computer's machine ID (MACID, General Settings/ID) for the login and enable requests.</summary>
        private void PopulateSystemMACID()
        {
            try
            {
                MACID = ini.Read("ID", "General Settings").Trim();
                if (string.IsNullOrEmpty(MACID))
                {
                    MACID = GetMACAddress(MACID);
                    if (!string.IsNullOrEmpty(MACID))
                        ini.Write("ID", MACID, "General Settings");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PopulateSystemMACID [" + ex.Message + "]");
            }
        }

        /// <summary>Notes whether this is Windows 7 (6.1), where the hardware acceleration option is kept off.</summary>
        private void CheckForWin7()
        {
            Version v = Environment.OSVersion.Version;
            if (v.Major == 6 && v.Minor == 1)
                ini.Write("IsWin7", "1", "General Settings");
        }

        /// <summary>Stores the local IPv4 address (General Settings/HostLocalIP) that the host list and WOL use.</summary>
        private void GetLocalIPAddress()
        {
            try
            {
                string ip = App.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                if (string.IsNullOrEmpty(ip))
                    ip = App.GetLocalIPv4(NetworkInterfaceType.Wireless80211);
                if (!string.IsNullOrEmpty(ip))
                    ini.Write("HostLocalIP", ip, "General Settings");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetLocalIPAddress [" + ex.Message + "]");
            }
        }

        private void AddressChangedCallback(object sender, EventArgs e)
        {
            GetLocalIPAddress();
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return Login2FAuthentication.ValidateServerCertificate(sender, certificate, chain, sslPolicyErrors);
        }

        private void GetProxyCredentials(ref string userName, ref string password)
        {
            Utilities.GetProxyCredentials(ref userName, ref password);
        }

        /// <summary>Posts a form to the web API (through the configured proxy) and returns the answer.</summary>
        private string PostForm(string url, string parameters)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = "RemotePC Windows:" + App.Version;
            string proxyUser = string.Empty, proxyPassword = string.Empty;
            GetProxyCredentials(ref proxyUser, ref proxyPassword);
            if (!string.IsNullOrEmpty(proxyUser) && request.Proxy != null)
                request.Proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
            byte[] body = Encoding.UTF8.GetBytes(parameters);
            request.ContentLength = body.Length;
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A status line from a viewer's pipe (Server): an attended session's status goes to the
        /// attended panel, any other to the host's row.
        /// </summary>
        public void GetPipeData(string statusID, string hostDesc, string msg, string color, string hostUserName, string unicodeHD)
        {
            RPCSuiteLog.WriteLogFile("GetPipeData [" + statusID + "][" + hostDesc + "][" + msg + "][" + hostUserName + "][" + unicodeHD + "]");
            // The host of this line, which the status handlers read to close its whiteboard toolbar and prompts.
            Pipe_HostDesc = hostDesc;
            // The viewer asks for the host's Windows administrator credentials (ReConnectAsAdmin):
            // the admin box reads machine id and topic from the line itself (code|machine id|topic).
            if (statusID == "87983")
                this.Dispatcher.Invoke(new Action(() => LaunchAdminAuthBox(msg)));
            // The viewer's print-screen prompt (ShowPrintScreenPopup): host, prompt type.
            else if (statusID == "2024")
                ShowPrintScreenPopup(hostDesc, msg);
            else if (instantSessionIds.ContainsKey(hostDesc) && updateCon != null)
                this.Dispatcher.Invoke(updateCon, statusID, msg, hostDesc);
            else
                UpdateOnlineList(statusID, hostDesc, msg, color);
        }

        /// <summary>
        /// Asks where the host's screenshot goes, in the message box the window keeps per host
        /// (printscreentypeMessagebox, closed when the session ends at 1018): type "1", the Print
        /// key was pressed, takes it on the remote or the local computer; "2", a screenshot was
        /// taken, saves it as a file or copies it.
        /// </summary>
        private void ShowPrintScreenPopup(string hostDesc, string printScreenType)
        {
            GroupListDataModel host = CompleteHostList?.FirstOrDefault(x => x.MachineName == hostDesc);
            if (host == null || (printScreenType != "1" && printScreenType != "2"))
            {
                RPCSuiteLog.WriteLogFile("ShowPrintScreenPopup : no prompt for [" + hostDesc + "][" + printScreenType + "]");
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                RPCMessageBox box;
                if (printscreentypeMessagebox.TryGetValue(hostDesc, out box) && box != null)
                    box.Close();
                box = printScreenType == "1"
                    ? new RPCMessageBox(Properties.strings.String_PrintScreenKey, 4, Properties.strings.String_PrintScreen, host.MachineID)
                    : new RPCMessageBox(Properties.strings.String_ScreenShotCaptured, 5, Properties.strings.String_PrintScreen, host.MachineID);
                printscreentypeMessagebox[hostDesc] = box;
                box.Show();
            }));
        }

        #endregion

        #region Printer

        /// <summary>The service installs the RemotePC printer when Global\RPCPrinterInstall is set.</summary>
        private void AddRemotePCPrinter()
        {
            GlobalEvents.GetInstance.SetGlobalEvent("Global\\RPCPrinterInstall");
        }

        private void DeleteRemotePCPrinter()
        {
            GlobalEvents.GetInstance.SetGlobalEvent("Global\\RPCPrinterUnInstall");
        }

        #endregion

        #region Connections

        /// <summary>Connects to the host in the classic viewer.</summary>
        private void ConnectFunction(GroupListDataModel item)
        {
            ConnectToSelectedHost(item);
        }

        /// <summary>
        /// SSO sign-in: the login runs the SSO way (bSSOLogin) with the SSO user name, which the
        /// login reads from the username box as it does for every account (StartLogin, PopulateUsername);
        /// its sign-in takes the single sign-on steps (ServerCommunicator.SSOLogin).
        /// </summary>
        private void InitiateSSOLogin()
        {
            bSSOLogin = true;
            this.Dispatcher.Invoke(new Action(() =>
            {
                username.Text = App.SSO_User_Name;
                StartLogin();
            }));
        }

        /// <summary>Attended access: connects to the session id the other side gave.</summary>
        private void StartConnection(string sessionId)
        {
            GetInstantID(sessionId, ini.Read("ViewerAT", "AT"), ini.Read("WB", "Broker"));
        }

        /// <summary>A desktop shortcut asked for file transfer to this host.</summary>
        private void LaunchFT(string machineId, string shortcuthandle = "")
        {
            StartNewConnection(machineId, shortcuthandle, string.Empty, true);
        }

        /// <summary>A desktop shortcut asked for a remote session with this host.</summary>
        private void LaunchRAfromCore(string machineId, string shortcuthandle, string proxyTopic)
        {
            StartNewConnection(machineId, shortcuthandle, proxyTopic, false);
        }

        /// <summary>The shortcut's host is online and free: start the file transfer or the session.</summary>
        private void CompleteSessionSetup(GroupListDataModel item, string shortcuthandle, string proxyTopic, bool bShortcutFT, bool bLaunchAfterLogin)
        {
            RPCSuiteLog.WriteLogFile("CompleteSessionSetup [" + item.MachineName + "] FT [" + bShortcutFT + "] after login [" + bLaunchAfterLogin + "]");
            if (bShortcutFT)
                ConnectPerformanceViewerFT(item, shortcuthandle);
            else
                ConnectButtonClick(item, true, shortcuthandle);
        }

        /// <summary>Classic mode: the host is started in the classic viewer.</summary>
        private void LaunchRegularClient(GroupListDataModel item)
        {
            ConnectToSelectedHost(item);
        }

        #endregion
    }
}
