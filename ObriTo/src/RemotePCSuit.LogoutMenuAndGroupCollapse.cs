/*
 * Three logout routines return the window to a logged-out state. Each one hides the account panels
 * and writes reset values to the ini settings. It then closes the codec connection, clears the
 * role flags and the host and group data, and aborts any background threads still running. Finally
 * it closes the host-list websocket and shows the plain or SSO login panel, chosen by bSSOLogin.
 * Two date helpers turn timestamp text into a sortable 14-digit string or a DateTime, with
 * zero-style fallbacks. The collapse handler and the expand helpers keep one list of expanded
 * group names per tab, picking the list by mapping the SelectedListName text to a code from 1 to
 * 4.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Grid = System.Windows.Controls.Grid;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        #region "Logout Handler"
        /// <summary>
        /// Logout into the webscoket server.
        /// </summary>
        private void logoutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from EnableSSOLoginButton is swallowed by the empty catch, so a
            // failure there never stops the rest of the logout.
            try
            {
                EnableSSOLoginButton();

            }
            catch (Exception)
            {
            }

            UpperGrid.Visibility = Visibility.Visible;
            ConfigurePromptGrid.Visibility = Visibility.Collapsed;
            IsConfigurePromptGridVisible = false;
            bConnectClick = false;
            RPCSuiteLog.WriteLogFile("Logout Initiated");
            UpgradeGrid.Visibility = Visibility.Collapsed;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
            optionsToolStripMenuItem.Visibility = Visibility.Collapsed;
            FreeTrialGrid.Visibility = Visibility.Collapsed;
            // Clearing AccountStatus under General Settings means the stored account state does
            // not survive into the next login.
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = Visibility.Collapsed;
            LoginErrorText.Text = string.Empty;
            // This branch runs only when ServiceType reads "2" or "3" after trimming and
            // ServiceStarted reads "1". Any other combination, including missing keys, takes the
            // else branch.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                // Logout_AlwaysON_Disable is true only while DisableUnAttendedAccess runs and is
                // set back to false straight after. The first argument is false when a sender is
                // given and true when sender is null, as in a direct call
                // logoutToolStripMenuItem_Click(null, null).
                Logout_AlwaysON_Disable = true;
                if (sender != null)
                    DisableUnAttendedAccess(false, true);
                else
                    DisableUnAttendedAccess(true, true);

                Logout_AlwaysON_Disable = false;
                // The same ini test is read again after DisableUnAttendedAccess. If the values
                // still show type 2 or 3 with the service started, the method restores the arrow
                // cursor, shows the options menu and returns. In that case none of the steps below
                // run, so the codec connection, threads and login panels are left as they are.
                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    optionsToolStripMenuItem.Visibility = Visibility.Visible;
                    return;
                }
            }
            else
            {
                // Without a started type 2/3 service, the one-time connection grid is hidden and
                // AlwaysOnRPCGrid is widened to span three columns.
                ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
                Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            }

            #region "UI Preparation"
            App.HasPasswordChanged = false;
            OnlineHoststryingConnection.Clear();
            this.updatingConnectionStatus = false;
            // Login=false under DesktopIconClick and an empty ViewerAT under AT are written before
            // the codec connection is closed, so both are reset even if the later steps fail.
            ini.Write("Login", "false", "DesktopIconClick");
            ini.Write("ViewerAT", string.Empty, "AT");
            RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ logoutToolStripMenuItem_Click");
            CloseCodecConnection();
            // The viewer flag and every App role flag are cleared, together with the plan
            // description, so no role carries over into the next account.
            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            App.IsGroupSubAdmin = false;
            App.IsGroupUser = false;
            App.UserTypePlanDescription = string.Empty;
            GroupNamesList.Clear();
            lstGroupNameID?.Clear();
            // Setting ItemsSource to null detaches the combobox from the group list that was just
            // cleared.
            GroupCombobox.ItemsSource = null;
            // bSSOLogin alone decides which of the two login panels is shown; the other one is
            // collapsed.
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
            // RememberKey and SaveWinCred are both forced to "0" under Advanced Settings on this
            // path.
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            PasswordChangedGrid.Visibility = Visibility.Collapsed;
            LoggedInLabel.Visibility = Visibility.Collapsed;
            LoginLabel.Visibility = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = Visibility.Visible;

            treeSearchBox.Text = string.Empty;
            Searchtext = string.Empty;

            // The per-tab expand lists, ExpandGroupName and _lastExpandGroupName are reset, and
            // isExpandFirstTime is set true. This makes the next host load start from its
            // first-time expand state.
            OnLineExpandGroupList.Clear();
            OffLineExpandGroupList.Clear();
            InSessionExpandGroupList.Clear();
            ExpandGroupName = string.Empty;
            isExpandFirstTime = true;
            App.IfGroupIsExpanded = false;
            App.IfExpandCollapseClick = false;
            _lastExpandGroupName = null;

            App.IsShowRecentlyAlways = 0;

            // The toolbar icon and tooltip go back to the expand image so they match
            // App.IfGroupIsExpanded being false.
            ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
            ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;

            ToMoveComputer?.Clear();
            CanMoveComputers = false;

            // The null-conditional calls make a list that was never created a no-op instead of an
            // error.
            Ent_ObsColGrpHostListData?.Clear();
            CompleteHostList?.Clear();

            // Only the fields of the active login mode are emptied: username and password for
            // plain login, ssousername for SSO.
            if (!bSSOLogin)
            {
                username.Text = "";
                password.Password = "";
            }
            else
            {
                ssousername.Text = "";
            }

            Intellisense = false;
            UsernameIntellisense.Visibility = Visibility.Collapsed;

            if (notifyIcon != null)
            {
                notifyIcon.UpdateOnLogout();
            }

            // When isInstanceActive is false, the tray menu also hides its preference and
            // add-computers items, and the icon is set to state 3.
            if (!isInstanceActive)
            {
                if (notifyIcon != null)
                {
                    notifyIcon.HidePreferenceMenuItem();
                    notifyIcon.HideAddComputers();
                    notifyIcon.UpdateNotifyIcon(3);
                }
            }

            ClearHostsInTree();
            this.Focus();
            HideUpgradeMenu();

            // With RememberMe "1", the saved DesktopIconClick Username is put back into the field.
            // If it is not empty, focus goes to the password box; if it is empty, focus goes to
            // username. In SSO mode the name fills ssousername, which gets focus either way.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!string.IsNullOrEmpty(username.Text.ToString()))
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    ssousername.Text = ini.Read("Username", "DesktopIconClick");
                    ssousername.Focus();
                }
            }
            else
            {
                if (!bSSOLogin)
                {
                    username.Focus();
                }
                else
                {
                    ssousername.Focus();
                }
            }
            // Only the RegSettings copy of Username is cleared, so the DesktopIconClick value read
            // above stays available for the next prefill.
            ini.Write("Username", string.Empty, "RegSettings");
            UsernameIntellisense.Visibility = Visibility.Collapsed;

            // Each worker thread is aborted only if its reference is non-null and IsAlive is true;
            // threads never started or already finished are skipped.
            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }
            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
            {
                ChangePersonalKeyEventThread.Abort();
            }
            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }

            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
            {
                SuiteWebsocketForRefreshThread.Abort();
            }

            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
            {
                AccessTokenCheckThread.Abort();
            }
            if (SuitePingThread != null && SuitePingThread.IsAlive)
            {
                SuitePingThread.Abort();
            }
            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }
            if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
            {
                RemoveBackupAgentEventthread.Abort();
            }
            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }
            if (CommentsEventThread != null && CommentsEventThread.IsAlive)
            {
                CommentsEventThread.Abort();
            }
            // The host-list socket is closed only if isConnected is true, but the reference is set
            // to null in both cases, so later null checks see no socket.
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected) webSockForHostList.CloseConnection();
                webSockForHostList = null;
            }

            LogoutMenu.Visibility = Visibility.Collapsed;
            SelectedNodes?.Clear();
            // The refresh is called with false after the selection is cleared and the logout menu
            // is hidden.
            GeneralRefreshForXaml(false);
            Mouse.OverrideCursor = Cursors.Arrow;
            #endregion

            RPCSuiteLog.WriteLogFile("Logged out");
            ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
            SessionBtn.Visibility = Visibility.Collapsed;
            DisableConnect.Visibility = Visibility.Visible;
            SessionIdBox.IsEnabled = true;
            SessionIdBox.Text = string.Empty;
            SessionIDIntellisense.Visibility = Visibility.Collapsed;

            // Dispatcher.Invoke runs the two error-message hides synchronously on the UI thread.
            // If Application.Current or its Dispatcher is null, the null-conditional calls skip
            // them.
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                CertificateErrorMessage.Visibility = Visibility.Collapsed;
                LocalProxyErrorMessage.Visibility = Visibility.Collapsed;

            });
        }

        /// <summary>
        /// Codecs Socket will be closed here also Local Variables will be cleared, Login Page will be shown.
        /// </summary>
        private void LogoutForSSOSettingsChanged()
        {

            // Same swallowed-exception guard as the menu logout, so the SSO-change logout always
            // goes on.
            try
            {
                EnableSSOLoginButton();

            }
            catch (Exception)
            {
            }

            // Unlike the menu logout, this path has no service-type check and no early return, so
            // it always reaches the full reset below.
            bConnectClick = false;
            ConfigurePromptGrid.Visibility = Visibility.Collapsed;
            IsConfigurePromptGridVisible = false;
            RPCSuiteLog.WriteLogFile("Logout Initiated");
            UpgradeGrid.Visibility = Visibility.Collapsed;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
            optionsToolStripMenuItem.Visibility = Visibility.Collapsed;
            FreeTrialGrid.Visibility = Visibility.Collapsed;
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = Visibility.Collapsed;
            LoginErrorText.Text = string.Empty;
            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            #region "UI Preparation"
            OnlineHoststryingConnection.Clear();
            this.updatingConnectionStatus = false;
            ini.Write("Login", "false", "DesktopIconClick");
            ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
            // The performance codec settings are marked as not registered here; the tray logout
            // sets the same flag to true when a type 2/3 service is running.
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
            RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ LogoutForSSOSettingsChanged");

            CloseCodecConnection();
            ViewerLoggedIn = false;

            // This path clears IsSubUser, IsUser, IsSubAdmin, IsSuperAdmin and the plan
            // description, but not IsGroupSubAdmin or IsGroupUser.
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
            App.UserTypePlanDescription = string.Empty;
            GroupNamesList.Clear();
            lstGroupNameID?.Clear();
            GroupCombobox.ItemsSource = null;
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
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            PasswordChangedGrid.Visibility = Visibility.Collapsed;
            LoggedInLabel.Visibility = Visibility.Collapsed;
            LoginLabel.Visibility = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = Visibility.Visible;

            treeSearchBox.Text = string.Empty;
            Searchtext = string.Empty;

            OnLineExpandGroupList.Clear();
            OffLineExpandGroupList.Clear();
            InSessionExpandGroupList.Clear();
            ExpandGroupName = string.Empty;
            isExpandFirstTime = true;
            App.IfGroupIsExpanded = false;
            App.IfExpandCollapseClick = false;
            _lastExpandGroupName = null;

            App.IsShowRecentlyAlways = 0;

            ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
            ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;

            ToMoveComputer?.Clear();
            CanMoveComputers = false;

            Ent_ObsColGrpHostListData?.Clear();
            CompleteHostList?.Clear();

            if (!bSSOLogin)
            {
                username.Text = "";
                password.Password = "";
            }
            else
            {
                ssousername.Text = "";
            }

            Intellisense = false;
            UsernameIntellisense.Visibility = Visibility.Collapsed;

            if (notifyIcon != null)
            {
                notifyIcon.UpdateOnLogout();
            }

            if (!isInstanceActive)
            {
                if (notifyIcon != null)
                {
                    notifyIcon.HidePreferenceMenuItem();
                    notifyIcon.HideAddComputers();
                    notifyIcon.UpdateNotifyIcon(3);
                }
            }

            ClearHostsInTree();
            this.Focus();
            HideUpgradeMenu();

            // The username is prefilled and focused using the same RememberMe rules as the menu
            // logout.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!string.IsNullOrEmpty(username.Text.ToString()))
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    ssousername.Text = ini.Read("Username", "DesktopIconClick");
                    ssousername.Focus();
                }
            }
            else
            {
                if (!bSSOLogin)
                {
                    username.Focus();
                }
                else
                {
                    ssousername.Focus();
                }
            }

            UsernameIntellisense.Visibility = Visibility.Collapsed;

            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }
            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
            {
                ChangePersonalKeyEventThread.Abort();
            }
            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }

            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
            {
                SuiteWebsocketForRefreshThread.Abort();
            }


            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
            {
                AccessTokenCheckThread.Abort();
            }
            if (SuitePingThread != null && SuitePingThread.IsAlive)
            {
                SuitePingThread.Abort();
            }
            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }
            if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
            {
                RemoveBackupAgentEventthread.Abort();
            }
            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }
            if (CommentsEventThread != null && CommentsEventThread.IsAlive)
            {
                CommentsEventThread.Abort();
            }
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected) webSockForHostList.CloseConnection();
                webSockForHostList = null;
            }

            // This path also aborts SSOChangeEventThread when it is alive, after the other workers
            // and the host-list socket.
            if (SSOChangeEventThread != null && SSOChangeEventThread.IsAlive)
            {
                SSOChangeEventThread.Abort();
            }

            LogoutMenu.Visibility = Visibility.Collapsed;
            SelectedNodes?.Clear();
            GeneralRefreshForXaml(false);
            Mouse.OverrideCursor = Cursors.Arrow;
            #endregion

            RPCSuiteLog.WriteLogFile("Logged out for SSO account change");
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                CertificateErrorMessage.Visibility = Visibility.Collapsed;
                LocalProxyErrorMessage.Visibility = Visibility.Collapsed;

            });
        }

        /// <summary>
        /// Public tray logout. It never returns early: a running type 2/3 service is rewritten in
        /// the settings and then the full reset still runs.
        /// </summary>
        public void logoutFromTray(object sender, RoutedEventArgs e)
        {
            try
            {
                EnableSSOLoginButton();

            }
            catch (Exception)
            {
            }

            UpgradeGrid.Visibility = Visibility.Collapsed;
            ConfigurePromptGrid.Visibility = Visibility.Collapsed;
            IsConfigurePromptGridVisible = false;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
            FreeTrialGrid.Visibility = Visibility.Collapsed;
            ini.Write("AccountStatus", string.Empty, "General Settings");
            ComputerRemovedMessage.Visibility = Visibility.Collapsed;
            LoginErrorText.Text = string.Empty;
            App.HasPasswordChanged = false;

            // When the service is started with type 2 or 3, the settings are rewritten with
            // ServiceStarted "1" and ServiceType "2". A started type 3 therefore ends up stored as
            // type 2.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                            ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                ini.Write("ServiceStarted", "1", "General Settings");
                ini.Write("ServiceType", "2", "General Settings");

                // The codec host and registration flags are set only when ProductName equals
                // "CalvaBex". The performance codec flag below is set for every product.
                if ("CalvaBex" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid at Logout from Tray - Service Started, Type 2");
                }
                PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            }

            #region "UI Preparation"
            OnlineHoststryingConnection.Clear();
            this.updatingConnectionStatus = false;
            ini.Write("Login", "false", "DesktopIconClick");
            ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
            RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ logoutFromTray");
            CloseCodecConnection();
            if (notifyIcon != null)
            {
                // Right after the codec connection closes, the tray icon is set to state 0,
                // whatever the isInstanceActive check does in the other two paths.
                notifyIcon.UpdateNotifyIcon(0);
            }
            ViewerLoggedIn = false;
            App.IsSubUser = false;
            App.IsUser = false;
            App.IsSubAdmin = false;
            App.IsSuperAdmin = false;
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
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");
            ComputersLoadGrid.Visibility = Visibility.Collapsed;
            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            optionsToolStripMenuItem.Visibility = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            PasswordChangedGrid.Visibility = Visibility.Collapsed;
            LoggedInLabel.Visibility = Visibility.Collapsed;
            LoginLabel.Visibility = Visibility.Visible;
            LoginButton.IsEnabled = true;
            username.Visibility = Visibility.Visible;
            if (!bSSOLogin)
            {
                username.Text = "";
                password.Password = "";
            }
            else
            {
                ssousername.Text = string.Empty;
            }
            Intellisense = false;
            UsernameIntellisense.Visibility = Visibility.Collapsed;

            ClearHostsInTree();
            this.Focus();
            HideUpgradeMenu();

            // In SSO mode with RememberMe "1", this path only focuses ssousername and does not
            // fill it from the saved name.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                if (!bSSOLogin)
                {
                    username.Text = ini.Read("Username", "DesktopIconClick");
                    if (!string.IsNullOrEmpty(username.Text.ToString()))
                    {
                        password.Focus();
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    ssousername.Focus();
                }
            }
            else
            {
                if (!bSSOLogin)
                {
                    username.Focus();
                }
                else
                {
                    ssousername.Focus();
                }
            }
            UsernameIntellisense.Visibility = Visibility.Collapsed;

            // Aborts the same set of live threads as the menu logout, except CommentsEventThread.
            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }
            if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
            {
                ChangePersonalKeyEventThread.Abort();
            }
            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }

            if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
            {
                SuiteWebsocketForRefreshThread.Abort();
            }


            if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
            {
                AccessTokenCheckThread.Abort();
            }
            if (SuitePingThread != null && SuitePingThread.IsAlive)
            {
                SuitePingThread.Abort();
            }
            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }
            if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
            {
                RemoveBackupAgentEventthread.Abort();
            }
            if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
            {
                SendMessageToHostEventthread.Abort();
            }
            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected) webSockForHostList.CloseConnection();
                webSockForHostList = null;
            }

            LogoutMenu.Visibility = Visibility.Collapsed;
            GeneralRefreshForXaml(false);
            Mouse.OverrideCursor = Cursors.Arrow;
            #endregion
        }

        #endregion

        /// <summary>
        /// Parses text in the exact form yyyy-MM-dd HH:mm:ss with the invariant culture and returns
        /// the same fields as 14 digits with no separators. The 19-character input keeps year,
        /// month, day, hour, minute and second in order. A null argument is not accepted, because
        /// Trim runs before the empty check.
        /// </summary>
        internal string GetFormattedDateTime(string dateTimeString)
        {
            string formattedDateValue = string.Empty;
            if (!string.IsNullOrEmpty(dateTimeString.Trim()))
            {
                try
                {
                    var dateTime = DateTime.ParseExact(dateTimeString.Trim(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    formattedDateValue = string.Format("{0:yyyyMMddHHmmss}", dateTime);
                }
                catch (Exception)
                {
                    // Text that does not match the exact pattern falls back to fourteen zeros, the
                    // same as empty input. That value orders before any real timestamp in a string
                    // comparison.
                    formattedDateValue = "00000000000000";
                }
            }
            else
            {
                formattedDateValue = "00000000000000";
            }

            return formattedDateValue;

        }

        internal DateTime GetDateFormateForHRATime(string strRecentAccessTime)
        {
            // A new DateTime() is DateTime.MinValue, which is returned when the text is empty or
            // whitespace or cannot be parsed.
            DateTime dateTime = new DateTime();
            if (!string.IsNullOrEmpty(strRecentAccessTime.Trim()))
            {
                try
                {
                    // DateTime.Parse uses the current culture and accepts many layouts. Any
                    // failure is swallowed, leaving the MinValue default.
                    dateTime = DateTime.Parse(strRecentAccessTime.Trim());
                }
                catch (Exception)
                {
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Handles a tree group collapsing. App.IfExpandCollapseClick chooses between a
        /// single-group collapse and the global expand/collapse toggle.
        /// </summary>
        private void GroupHostListView_Collapsed(object sender, RoutedEventArgs e)
        {
            //Raised for both user clicking and automatically expanded while searching.

            CompleteHostList.ToList().ForEach(x =>
            {
                // Before either branch, every host in CompleteHostList gets its ErrorHostKey
                // cleared and its name margin reset to (-10, -2, 0, 7).
                x.ErrorHostKey = string.Empty;
                x.ConnectMachineNameMargiin = new System.Windows.Thickness(-10, -2, 0, 7);
            });

            // When the global toggle flag is false, only the collapsed group's name is removed
            // from the expand list of the visible tab.
            if (!App.IfExpandCollapseClick)
            {
                try
                {
                    if (e != null)
                    {
                        string collapsedGroup = string.Empty;
                        // e.OriginalSource must be a TreeViewItem or nothing happens. A header
                        // that is not a GroupListDataModel throws an InvalidCastException, which
                        // the empty catch swallows.
                        TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                        if (tvi != null)
                        {
                            //Find the collapsed item
                            collapsedGroup = ((GroupListDataModel)tvi.Header)?.group_name;

                            // The localized tab titles map to codes 1 to 4, and an empty title
                            // maps to an empty code that matches no case. Text not among the keys
                            // throws KeyNotFoundException, caught below, so no list changes.
                            var TabName = new Dictionary<string, string>
                        {
                            {Properties.strings.String_AlwaysOnRemote,"1"},
                            {Properties.strings.String_OnlineComputers,"2"},
                            {Properties.strings.String_OfflineComputers,"3"},
                            {Properties.strings.String_InSessionComputers,"4"},
                             {"","" }
                        };
                            switch (TabName[SelectedListName.Text])
                            {
                                case "1":
                                    RemoveFromExpandList(AllComputerExpandGroupList, collapsedGroup);
                                    break;
                                case "2":
                                    RemoveFromExpandList(OnLineExpandGroupList, collapsedGroup);
                                    break;
                                case "3":
                                    RemoveFromExpandList(OffLineExpandGroupList, collapsedGroup);
                                    break;

                                case "4":
                                    RemoveFromExpandList(InSessionExpandGroupList, collapsedGroup);
                                    break;
                            }
                            App.IfExpandCollapseClick = false;
                        }
                    }
                }
                catch (Exception x)
                {

                }
            }
            else if (App.IfExpandCollapseClick)
            {
                // The global toggle flag is reset first, so a later Collapsed event for another
                // group takes the single-group branch.
                App.IfExpandCollapseClick = false;

                App.IfGroupIsExpanded = false;

                // The toolbar icon and tooltip go back to the expand state to match
                // App.IfGroupIsExpanded now being false.
                ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;

                try
                {
                    if (e != null)
                    {
                        string collapsedGroup = string.Empty;
                        TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                        if (tvi != null)
                        {
                            collapsedGroup = ((GroupListDataModel)tvi.Header)?.group_name;
                            // RemoveFromGroup applies the same title-to-code mapping, and any
                            // exception it throws is swallowed by the catch here.
                            RemoveFromGroup(collapsedGroup);
                        }
                    }
                }
                catch (Exception x)
                {

                }
            }
        }


        /// <summary>
        /// Adds the name to the visible tab's expand list, then calls that tab's expand routine. An
        /// unknown tab title or any error from the routine is swallowed.
        /// </summary>
        private void ExpandGroups(string _groupName)
        {
            try
            {
                var TabName = new Dictionary<string, string>
                {
                    {Properties.strings.String_AlwaysOnRemote,"1"},
                    {Properties.strings.String_OnlineComputers,"2"},
                    {Properties.strings.String_OfflineComputers,"3"},
                    {Properties.strings.String_InSessionComputers,"4"},
                    {"","" }
                };
                switch (TabName[SelectedListName.Text])
                {

                    case "1":
                        AddToExpandList(AllComputerExpandGroupList, _groupName);
                        ExpandAllComputerListGroup();
                        break;
                    case "2":
                        AddToExpandList(OnLineExpandGroupList, _groupName);
                        ExpandOnlineComputerListGroup();
                        break;

                    case "3":
                        AddToExpandList(OffLineExpandGroupList, _groupName);
                        ExpandOffLineComputerListGroup();
                        break;

                    case "4":
                        AddToExpandList(InSessionExpandGroupList, _groupName);
                        ExpandInSessionComputerListGroup();
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Removes the name from the visible tab's expand list, then runs the same
        /// Expand...ListGroup routine that ExpandGroups uses for that tab.
        /// </summary>
        private void CollaspeGroups(string _groupName)
        {
            try
            {
                var TabName = new Dictionary<string, string>
                {
                    {Properties.strings.String_AlwaysOnRemote,"1"},
                    {Properties.strings.String_OnlineComputers,"2"},
                    {Properties.strings.String_OfflineComputers,"3"},
                    {Properties.strings.String_InSessionComputers,"4"},
                    {"","" }
                };
                switch (TabName[SelectedListName.Text])
                {
                    //All List
                    case "1":
                        RemoveFromExpandList(AllComputerExpandGroupList, _groupName);
                        ExpandAllComputerListGroup();
                        break;
                    //OnLine List
                    case "2":
                        RemoveFromExpandList(OnLineExpandGroupList, _groupName);
                        ExpandOnlineComputerListGroup();
                        break;
                    //OffLine List
                    case "3":
                        RemoveFromExpandList(OffLineExpandGroupList, _groupName);
                        ExpandOffLineComputerListGroup();
                        break;
                    //InSession List
                    case "4":
                        RemoveFromExpandList(InSessionExpandGroupList, _groupName);
                        ExpandInSessionComputerListGroup();
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds only when the name is absent, so each list holds a name at most once. For example,
        /// adding "A" to ["A"] leaves ["A"].
        /// </summary>
        private void AddToExpandList<T>(T list, string name) where T : List<string>
        {
            if (!list.Contains(name))
            {
                list.Add(name);
            }
        }

        /// <summary>
        /// List.Remove deletes only the first match. Because AddToExpandList never adds duplicates,
        /// one call removes the name completely.
        /// </summary>
        private void RemoveFromExpandList<T>(T list, string name) where T : List<string>
        {
            if (list.Contains(name))
                list.Remove(name);
        }

        /// <summary>
        /// Uses the same title-to-code mapping as the other helpers but has no try/catch, so an
        /// unknown SelectedListName text throws KeyNotFoundException to the caller.
        /// </summary>
        private void RemoveFromGroup(string collapsedGroup)
        {

            var TabName = new Dictionary<string, string>
                {
                    {Properties.strings.String_AlwaysOnRemote,"1"},
                    {Properties.strings.String_OnlineComputers,"2"},
                    {Properties.strings.String_OfflineComputers,"3"},
                    {Properties.strings.String_InSessionComputers,"4"},
                    {"","" }
                };
            switch (TabName[SelectedListName.Text])
            {

                case "1":
                    RemoveFromExpandList(AllComputerExpandGroupList, collapsedGroup);
                    break;
                case "2":
                    RemoveFromExpandList(OnLineExpandGroupList, collapsedGroup);
                    break;
                case "3":
                    RemoveFromExpandList(OffLineExpandGroupList, collapsedGroup);
                    break;
                case "4":
                    RemoveFromExpandList(InSessionExpandGroupList, collapsedGroup);
                    break;
            }
        }
    }
}
