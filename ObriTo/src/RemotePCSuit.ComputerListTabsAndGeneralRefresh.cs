/*
 * Switches the main window between its content panels. The login, invite, connect, feedback and
 * computer-list tab handlers hide the other grids and show one, reading login state, account
 * status, role and service flags from the shared ini settings object. GeneralRefreshForXaml and
 * SwitchToMainUI rebuild the logged-in or logged-out layout, and the tab handlers call one before
 * touching the host list. Each tab handler resets the layout, clears host selection, requeries
 * hosts and then refreshes the ListView. GroupHostListView gets a 34-unit bottom margin whenever
 * any banner grid is not Collapsed, leaving room for that banner. LaunchPerformanceViewer runs
 * from PerformanceViewerTimer: it starts an external viewer beside the window and stops that timer
 * after a successful start or after more than 24 calls.
 */
#pragma warning disable 1591

namespace ObriTo {
    using System;
    using System.Linq;
    using System.Windows;
    
    #line default
    #line hidden
    
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;
    
    
    /// <summary>
    /// RemotePCSuit
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #line default
        #line hidden
        
        /// <summary>
        /// Performance viewer launch
        /// </summary>
        private void LaunchPerformanceViewer(object sender, System.EventArgs e)
        {
            // Counted on every call, whether or not the launch succeeds. The check at the end of
            // the method stops the timer once the count passes 24, for example on the 25th call in
            // a row that finds no executable.
            RetryCounterForPerformanceViewer++;
            // The path is built by plain string concatenation, so App.InstallPath must end with a
            // path separator for the relative folder to land inside it.
            if (System.IO.File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"))
            {
                IniFile MyIni = new IniFile("RPCSettings.ini");
                if (MyIni.Read("Login", "DesktopIconClick") == "true")
                {
                    if (MyIni.Read("Login", "DesktopIconClick") == "true")
                    {
                        double SystemParamWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                        double SystemParamHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                        double IBRWidth = Width;
                        double IBRHeight = Height;
                    }
                }

                // Places the viewer at this window's right edge, overlapping it by 10 units. With
                // Left 100, Width 800 and Top 50, the arguments become "integrationMode=true
                // xPos=890 yPos=50".
                double PerfViewer_Top = this.Top;
                double PerfViewer_Left = this.Left + this.Width - 10;
                string cmdLine = "integrationMode=true" + " xPos=" + PerfViewer_Left.ToString() + " yPos=" + PerfViewer_Top.ToString();

                RPCSuiteLog.WriteLogFile("cmdLine [" + cmdLine + "]");
                // Window Left and Top stay NaN until WPF has positioned the window, and NaN plus
                // any width is still NaN. This check keeps the viewer from receiving NaN
                // coordinates. The timer is left running in that case, so a later call can try
                // again.
                if (PerfViewer_Left.ToString() != "NaN" && PerfViewer_Top.ToString() != "NaN")
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("RPCPerfViewer exe path [" + App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe]");
                        // If Process.Start throws, the outer catch logs the exception and the
                        // timer is not stopped, so the launch is attempted again on a later call.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe", cmdLine));
                        RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH set to null ,LaunchPerformanceViewer");
                        try
                        {
                            // The timer is stopped and cleared only after a successful start,
                            // which ends the retry cycle. The counter is reset so a new timer
                            // starts counting from zero.
                            if (PerformanceViewerTimer != null)
                            {
                                PerformanceViewerTimer.Stop();
                                PerformanceViewerTimer = null;
                                RetryCounterForPerformanceViewer = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ while stopping PerformanceViewerTimer [" + ex.ToString() + "]");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ RPCPerformanceLabel_MouseDown [" + ex.ToString() + "]");
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Positions are NAN, so not launching Performance Viewer");
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Performance Viewer not found - retrycount[" + RetryCounterForPerformanceViewer.ToString() + "]");
            }
            try
            {
                // Gives up once the count exceeds 24; for example, a count of 25 stops and clears
                // the timer and resets the counter. Any exception in this cleanup is ignored,
                // including the one raised when the timer is already null.
                if (RetryCounterForPerformanceViewer > 24)
                {
                    PerformanceViewerTimer.Stop();
                    PerformanceViewerTimer = null;
                    RetryCounterForPerformanceViewer = 0;
                    RPCSuiteLog.WriteLogFile("codec viewer timer stopped, codecsetup not installed with 1 min, so avoiding launch performance viewer");
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Checks network availability first, then calls the attended-link handler directly with a
        /// null sender and null event args, so that handler must not rely on either.
        /// </summary>
        private void Invite_User_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (!IsNetWorkAvailable())
            {
                return;
            }
            AttendedLink_MouseLeftButtonDown(null, null);
        }
        
        private void ConnectUser_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (!IsNetWorkAvailable())
            {
                return;
            }
            // Returns early when the access panel is already showing, so repeated clicks do not
            // reset the session-ID box state.
            if (AccessRemoteComputerGrid.Visibility == System.Windows.Visibility.Visible)
                return;
            AccessInstantlabel_MouseDown(null, null);
        }
        
        /// <summary>
        /// Opens the access-remote-computer panel when the account status is anything but "S" and
        /// the stored trial-day count is not "0". Any other combination falls through to the
        /// upgrade dialog at the end.
        /// </summary>
        private void AccessInstantlabel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            string sAccountStatus = string.Empty;
            sAccountStatus = ini.Read("AccountStatus", "General Settings");
            string days = string.Empty;
            // The section name is the username read from the DesktopIconClick section, so trial
            // days are kept per user.
            days = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // A null or empty status counts as "not S" and is let through. A status of "S", or a
            // day count of "0", skips the panel entirely.
            if (sAccountStatus != "S" || string.IsNullOrEmpty(sAccountStatus))
            {
                if (days != "0")
                {
                    ComputersLoadGrid.Visibility = System.Windows.Visibility.Hidden;
                    SessionIDIntellisense.Visibility = System.Windows.Visibility.Hidden;
                    // The header labels and banners are adjusted only for a logged-in session. A
                    // logged-out user still gets the access panel but keeps the logged-out header.
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {

                        LoggedInLabel.Visibility = Visibility.Visible;
                        LoginLabel.Visibility = Visibility.Hidden;

                        SignUpNowGrid.Visibility = Visibility.Hidden;

                        // Users and super admins get a trial banner chosen by product name. When
                        // ServiceType is 2 or 3 and ServiceStarted is 1, the variant without the
                        // configure prompt is shown afterwards, so this later check overrides the
                        // product-name branch.
                        if (App.IsUser || App.IsSuperAdmin)
                        {
                            if ("RemotePC" == App.ProductName)
                            {
                                ShowFreeTrialGrid();
                            }
                            else
                            {
                                ConfigureNowGrid.Visibility = Visibility.Hidden;
                                ShowFreeTrialWithoutConfigureGrid();
                            }

                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ConfigureNowGrid.Visibility = Visibility.Hidden;
                                ShowFreeTrialWithoutConfigureGrid();
                                RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid19");
                            }
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                        }

                    }

                    AccessRemoteComputerGrid.Visibility = Visibility.Visible;
                    try
                    {
                        // The session-ID validation runs only when the start-connect stack is not
                        // visible, so a connect view already on screen is left unchanged.
                        if (StartConnectStack.Visibility != Visibility.Visible)
                        {
                            // An empty box shows the disabled connect placeholder and keeps the
                            // box editable.
                            if (SessionIdBox.Text == String.Empty)
                            {
                                SessionBtn.Visibility = Visibility.Hidden;
                                DisableConnect.Visibility = Visibility.Visible;
                                SessionIdBox.IsEnabled = true;
                                StartConnectStack.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                try
                                {
                                    char c = '-';
                                    int count = 0;
                                    String stringToBeExecuted = SessionIdBox.Text;
                                    // Strips whitespace from the box in place, so "123 456 789"
                                    // becomes "123456789". The variable stringToBeExecuted still
                                    // holds the text as it was typed.
                                    SessionIdBox.Text = string.IsNullOrEmpty(stringToBeExecuted) ? stringToBeExecuted : new string(stringToBeExecuted.Where(x => !Char.IsWhiteSpace(x)).ToArray());
                                    try
                                    {
                                        count = SessionIdBox.Text.Count(f => f == c);
                                    }
                                    catch (Exception ex)
                                    { }

                                    // Accepted shapes are 9 characters with no dash, 11 with
                                    // exactly two dashes (such as "123-456-789"), any 12-character
                                    // text, or 15 with three dashes. The length is taken from the
                                    // text as entered, and the dash count from the stripped box
                                    // text.
                                    if (stringToBeExecuted.Length == 9 && count == 0 ||
                                        stringToBeExecuted.Length == 11 && count == 2 ||
                                        stringToBeExecuted.Length == 12 || (stringToBeExecuted.Length == 15 && count == 3)
                                        )
                                    {
                                        // Valid input swaps the disabled placeholder for the real
                                        // connect button.
                                        SessionBtn.Visibility = Visibility.Visible;
                                        DisableConnect.Visibility = Visibility.Hidden;
                                        StartConnectStack.Visibility = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        SessionBtn.Visibility = Visibility.Hidden;
                                        DisableConnect.Visibility = Visibility.Visible;
                                        SessionIdBox.IsEnabled = true;
                                    }
                                }
                                catch (Exception el)
                                {

                                }
                            }
                        }
                    }
                    catch (Exception el)
                    {

                    }

                    // Hides all other content panels so only the access panel remains.
                    LoginGrid.Visibility = Visibility.Hidden;
                    SSOLoginGrid.Visibility = Visibility.Hidden;
                    LoggedInGrid.Visibility = Visibility.Hidden;
                    ProvideInstantAccessGrid.Visibility = Visibility.Hidden;
                    ConfigureRemoteAccess.Visibility = Visibility.Hidden;
                    EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
                    PreferenceGrid.Visibility = Visibility.Hidden;
                    FeedbackGrid.Visibility = Visibility.Hidden;
                    // The margin test looks for Collapsed, not Hidden, and this method only ever
                    // sets Hidden. The 34-unit gap therefore stays unless other code has collapsed
                    // both grids.
                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }

                    // Focus goes to the session-ID box, and the method returns so the upgrade
                    // dialog below is not shown.
                    SessionIdBox.Focus();
                    return;
                }

            }

            // bPopupOpned prevents a second upgrade dialog from being stacked. The window is
            // dimmed to 0.3 opacity while the modal ShowDialog blocks, and restored to full
            // opacity afterwards.
            if (!bPopupOpned)
            {
                UpgradeBox ub = new UpgradeBox(this);
                ub.Owner = this;
                ub.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.3;
                ub.ShowDialog();
                ub.Opacity = 1.0;
                this.Opacity = 1;
            }
        }
        
        /// <summary>
        /// Clears the pending-rename list before returning to the main view, so no entries carry
        /// over into it.
        /// </summary>
        private void LoggedInLabel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try
            {
                TobeRenamedList.Clear();
                SwitchToMainUI();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ LoggedInLabel_MouseDown: " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Shows the logged-in main view: the loading grid when GetComputerLoadingVisibility
        /// returns true, otherwise the host list, or the password-changed grid when
        /// App.HasPasswordChanged is set. Panel setup is skipped when the logged-in grid is already
        /// visible, but the margin and item refresh at the end always run.
        /// </summary>
        private void SwitchToMainUI()
        {
            try
            {
                if (LoggedInGrid.Visibility != Visibility.Visible)
                {
                    if (App.HasPasswordChanged == false)
                    {
                        // ShowDownArrowAnimation runs only on the branch that actually shows the
                        // logged-in grid.
                        if (GetComputerLoadingVisibility())
                        {
                            ComputersLoadGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LoggedInGrid.Visibility = Visibility.Visible;
                            ShowDownArrowAnimation();
                        }
                        PasswordChangedGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        LoggedInGrid.Visibility = Visibility.Hidden;
                        PasswordChangedGrid.Visibility = Visibility.Visible;
                    }
                    // Applies the same banner rules as the access panel, with one difference: a
                    // non-matching product name only hides the configure grid here, without
                    // showing the trial banner that has no configure prompt. The ServiceType 2 or
                    // 3 with ServiceStarted 1 override still follows.
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        if ("RemotePC" == App.ProductName)
                        {
                            ShowFreeTrialGrid();
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                        }

                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid20");
                        }
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Hidden;
                    }

                    SignUpNowGrid.Visibility = Visibility.Hidden;
                    LoginGrid.Visibility = Visibility.Hidden;
                    SSOLoginGrid.Visibility = Visibility.Hidden;
                    ProvideInstantAccessGrid.Visibility = Visibility.Hidden;
                    AccessRemoteComputerGrid.Visibility = Visibility.Hidden;
                    ConfigureRemoteAccess.Visibility = Visibility.Hidden;
                    EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
                    PreferenceGrid.Visibility = Visibility.Hidden;
                    FeedbackGrid.Visibility = Visibility.Hidden;
                }

                // The margin becomes 0 only when all four banner grids are Collapsed and the list
                // grid is not visible. If they are all Collapsed but the list grid is visible, the
                // margin and items are left alone. Any banner that is not Collapsed gives a
                // 34-unit gap and a refresh.
                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed && FreeTrialGrid.Visibility == Visibility.Collapsed)
                {
                    if (ListGrid.Visibility != Visibility.Visible)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                        GroupHostListView.Items.Refresh();
                    }

                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    GroupHostListView.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ SwitchToMainUI: " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Acts only for a logged-in session. Marking the event handled stops it from bubbling
        /// further up the element tree.
        /// </summary>
        private void LoggedInListViewSelect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    SwitchToMainUI();
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ LoggedInListViewSelect_MouseDown: " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Hides every feature panel, then builds either the logged-in view with role-based banners
        /// or the login or SSO login form with the sign-up banner. When not called from the tray
        /// and App.showErrorMessage is set, it also flags the last connected host in the list with
        /// an invalid-credentials message.
        /// </summary>
        private void GeneralRefreshForXaml(bool bFromtray = false)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("^^ GeneralRefreshForXaml start");
                UpperGrid.Visibility = Visibility.Visible;
                AccessRemoteComputerGrid.Visibility = Visibility.Hidden;
                ProvideInstantAccessGrid.Visibility = Visibility.Hidden;
                ConfigureRemoteAccess.Visibility = Visibility.Hidden;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
                PreferenceGrid.Visibility = Visibility.Hidden;
                FeedbackGrid.Visibility = Visibility.Hidden;
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    LoggedInLabel.Visibility = Visibility.Visible;
                    LoginLabel.Visibility = Visibility.Hidden;
                    if (App.HasPasswordChanged == false)
                    {
                        if (GetComputerLoadingVisibility())
                        {
                            ComputersLoadGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LoggedInGrid.Visibility = Visibility.Visible;
                            ShowDownArrowAnimation();
                        }
                        PasswordChangedGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        LoggedInGrid.Visibility = Visibility.Hidden;
                        PasswordChangedGrid.Visibility = Visibility.Visible;
                    }
                    LoginGrid.Visibility = Visibility.Hidden;
                    SSOLoginGrid.Visibility = Visibility.Hidden;
                    SignUpNowGrid.Visibility = Visibility.Hidden;
                
                    // The role is read here from per-user keys in the section named after the
                    // username, where a value of "1" selects the banner logic. The other handlers
                    // use App.IsUser and App.IsSuperAdmin instead.
                    string username = ini.Read("Username", "DesktopIconClick");
                    string subUserInfo = ini.Read("SubUser", username);
                    string superadmininfo = ini.Read("SuperAdmin", username);
                    string userinfo = ini.Read("User", username);
                    string SubAdminInfo = ini.Read("SubAdmin", username);
                    if (userinfo == "1" || superadmininfo == "1")
                    {
                        if ("RemotePC" == App.ProductName)
                        {
                            ShowFreeTrialGrid();
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid21");
                        }

                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                ShowFreeTrialWithoutConfigureGrid();
                            }
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid22");
                        }
                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Hidden;
                    }

                }
                else
                {
                    LoggedInLabel.Visibility = Visibility.Hidden;
                    LoginLabel.Visibility = Visibility.Visible;
                    LoggedInGrid.Visibility = Visibility.Hidden;
                    GroupGrid.Visibility = Visibility.Hidden;
                    ListGrid.Visibility = Visibility.Hidden;
                    // bSSOLogin decides which of the two login forms is shown.
                    if (bSSOLogin)
                    {
                        LoginGrid.Visibility = Visibility.Hidden;
                        SSOLoginGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LoginGrid.Visibility = Visibility.Visible;
                        SSOLoginGrid.Visibility = Visibility.Hidden;
                    }

                    // The sign-up banner stays hidden while the trusted-window prompt is showing.
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                    {
                        SignUpNowGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        SignUpNowGrid.Visibility = Visibility.Visible;
                    }

                    ConfigureNowGrid.Visibility = Visibility.Hidden;
                }
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    // An empty host collection shows the EmptyList placeholder. Nothing in this
                    // method hides it again once hosts exist.
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        EmptyList.Visibility = Visibility.Visible;
                    }
                    // Requires the placeholder and every feature panel to be not visible. The
                    // panels were all hidden at the start of this method, so here the EmptyList
                    // state decides whether the group grid appears.
                    if (EmptyList.Visibility != Visibility.Visible && EnterPriseConfigureRemoteAccess.Visibility != Visibility.Visible && FeedbackGrid.Visibility != Visibility.Visible
                    && ConfigureRemoteAccess.Visibility != Visibility.Visible && PreferenceGrid.Visibility != Visibility.Visible
                    && AccessRemoteComputerGrid.Visibility != Visibility.Visible && ProvideInstantAccessGrid.Visibility != Visibility.Visible)
                    {
                        GroupGrid.Visibility = Visibility.Visible;
                        UpperGrid.Visibility = Visibility.Visible;
                        GroupHostListView.Visibility = Visibility.Visible;
                    }

                    if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed && FreeTrialGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                    // bFromtray lets tray-initiated refreshes skip flagging the connected host.
                    if (!bFromtray && App.showErrorMessage)
                    {
                        string ConnectedHost = string.Empty;
                        // The AWL "connectedhost" value has the form "name|flag". A flag that is
                        // empty or "0" stores the name as is, and "1" means it is decoded with
                        // Utilities.ConvertFromBase64. Any other flag leaves ConnectedHost empty,
                        // so nothing is marked. Without a "|" the whole value is the name, so
                        // "pc01|0" and "pc01" both give "pc01".
                        String[] ConnectedHostSplit = ini.Read("connectedhost", "AWL").Split('|');
                        if (ConnectedHostSplit.Length > 1)
                        {
                            if (string.IsNullOrEmpty(ConnectedHostSplit[1]) || ConnectedHostSplit[1] == "0")
                            {
                                ConnectedHost = ConnectedHostSplit[0];
                            }
                            else if (ConnectedHostSplit[1] == "1")
                            {
                                ConnectedHost = Utilities.ConvertFromBase64(ConnectedHostSplit[0]);
                            }
                        }
                        else {
                            ConnectedHost = ConnectedHostSplit[0];
                        }
                        Ent_ObsColGrpHostListData.ToList().ForEach(x => {
                            x.Children.ToList().ForEach(y => {
                                // MachineName is lowercased but ConnectedHost is not, so only a
                                // stored name already in lower case can match. A matching child
                                // gets the invalid-credentials text, a visible error row, a
                                // 60-unit height and a shifted name margin.
                                if (!string.IsNullOrEmpty(ConnectedHost) && y.MachineName.ToLower() == ConnectedHost)
                                {
                                    y.ErrorHostKey = Properties.strings.String_InvalidUserPass;
                                    y.ShowErrorHostKey = Visibility.Visible;
                                    y.GridHeight = 60;
                                    y.ConnectMachineNameMargiin = new Thickness(-10, -8, 0, 7);
                                }
                            });
                        });
                    }
                }
                RPCSuiteLog.WriteLogFile("GeneralRefreshForXaml complete");
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged here, so the stack trace is not recorded for this
                // method.
                RPCSuiteLog.WriteLogFile("E @ GeneralRefreshForXaml " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the feedback fields before showing the form so earlier input does not reappear.
        /// Accounts with status "S" get a shifted feedback layout.
        /// </summary>
        private void helpToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UpperGrid.Visibility = Visibility.Visible;
            ComputersLoadGrid.Visibility = Visibility.Hidden;
            string username = string.Empty;
            if (ini.Read("AccountStatus", "General Settings") == "S")
            {
                FeebackSpanel.Margin = new Thickness(0, 40, 0, 0);
                FeedbackLabel.Margin = new Thickness(0, 15, 0, 0);
            }
            fbUsername.Text = "";
            fbContactNo.Text = "";
            fbMsg.Text = "";
            ShowFeedbackWindow();
        }
        
        /// <summary>
        /// Shows the panel only when it is not already visible, so repeated calls keep any typed
        /// text. Logged-in users get their username prefilled and focus on the contact field.
        /// Logged-out users get focus on the username field, and the trusted prompt is collapsed if
        /// it is showing.
        /// </summary>
        private void ShowFeedbackWindow()
        {
            if (FeedbackGrid.Visibility != Visibility.Visible)
            {
                UpperGrid.Visibility = Visibility.Visible;
                FeedbackGrid.Visibility = Visibility.Visible;

                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    fbUsername.Text = ini.Read("Username", "DesktopIconClick");
                    fbContactNo.Focus();
                    LoggedInLabel.Visibility = Visibility.Visible;
                    LoginLabel.Visibility = Visibility.Hidden;
                    SignUpNowGrid.Visibility = Visibility.Hidden;
                    if (App.IsUser || App.IsSuperAdmin)
                    {
                        if ("RemotePC" == App.ProductName)
                        {
                            ShowFreeTrialGrid();
                        }
                        else
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid23");
                        }

                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            ConfigureNowGrid.Visibility = Visibility.Hidden;
                            ShowFreeTrialWithoutConfigureGrid();
                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid24");
                        }

                    }
                    else
                    {
                        ConfigureNowGrid.Visibility = Visibility.Hidden;
                    }

                }
                else
                {
                    fbUsername.Focus();
                    LoggedInLabel.Visibility = Visibility.Hidden;
                    LoginLabel.Visibility = Visibility.Visible;
                    SignUpNowGrid.Visibility = Visibility.Visible;
                    ConfigureNowGrid.Visibility = Visibility.Hidden;
                    if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                    {
                        CollapseTrustedPrompt();
                    }
                }

                // The margin is chosen from the banner state set above, before the sign-up and
                // configure banners are hidden below. Those two banner decisions therefore only
                // affect this margin.
                if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed && FreeTrialGrid.Visibility == Visibility.Collapsed)
                {
                    if (ListGrid.Visibility != Visibility.Visible)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }

                }
                else
                {
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                }

                // These are hidden after the margin decision. The free-trial grids shown above are
                // left as they are.
                SignUpNowGrid.Visibility = Visibility.Hidden;
                ConfigureNowGrid.Visibility = Visibility.Hidden;
                ProvideInstantAccessGrid.Visibility = Visibility.Hidden;
                LoginGrid.Visibility = Visibility.Hidden;
                SSOLoginGrid.Visibility = Visibility.Hidden;
                LoggedInGrid.Visibility = Visibility.Hidden;
                AccessRemoteComputerGrid.Visibility = Visibility.Hidden;
                ConfigureRemoteAccess.Visibility = Visibility.Hidden;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Hidden;
                PreferenceGrid.Visibility = Visibility.Hidden;
            }
        }
        
        /// <summary>
        /// Closing the feedback form rebuilds the main layout and refreshes the host list. The
        /// configure prompt is then re-shown separately when IsConfigurePromptGridVisible is set.
        /// </summary>
        private void fbClose_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            GeneralRefreshForXaml();
            GroupHostListView.Items.Refresh();
            if (IsConfigurePromptGridVisible)
            {
                ShowConfigurePromptGrid();
            }
        }
        
        private void username_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Builds the username suggestions before the Intellisense flag is set.
            IntellisenseForUsername();
            Intellisense = true;
        }
        
        private void AllComputerList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A null sender marks a programmatic call, which leaves the expand/collapse flags
                // and the expand icon untouched. A real click resets both flags and switches to
                // the expand icon and tooltip.
                if (sender != null)
                {
                    App.IfExpandCollapseClick = false;
                    App.IfGroupIsExpanded = false;
                }
                ExpandGroupName = string.Empty;
                if (sender != null)
                {
                    ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                    ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;
                }
                SelectedListName.Text = Properties.strings.String_AlwaysOnRemote; ;
                // Persists the selected tab as "List" in General Settings: 0 for all, 1 for
                // online, 2 for in session and 3 for offline, one value per tab handler. After the
                // write, the layout is refreshed, host selection is cleared, and
                // QueryGroupsAndMachinces(false) repopulates the list before the view refresh.
                ini.Write("List", "0", "General Settings");
                GeneralRefreshForXaml();
                HideAllSelectedHostGrid();
                UnSelectAllHostGridItems();
                QueryGroupsAndMachinces(false);
                GroupHostListView.Items.Refresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AllComputerList_Click " + ex.Message);
            }
        }

        private void OnlineComputerList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                App.IfExpandCollapseClick = false;
                // Unlike the all-computers tab, this tab and the in-session tab always set
                // IfGroupIsExpanded to true and hide the setup-access arrows.
                App.IfGroupIsExpanded = true;
                ExpandGroupName = string.Empty;
                SelectedListName.Text = Properties.strings.String_OnlineComputers; ;
                ini.Write("List", "1", "General Settings");
                GeneralRefreshForXaml();
                CollapseSetUpAccessDownArrow();
                HideAllSelectedHostGrid();
                UnSelectAllHostGridItems();
                QueryGroupsAndMachinces(false);
                GroupHostListView.Items.Refresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ OnlineComputerList_Click " + ex.Message);
            }
        }

        /// <summary>
        /// Hides both setup-access hint arrows; any exception is ignored.
        /// </summary>
        private void CollapseSetUpAccessDownArrow()
        {
            try
            {
                SetupUAccessForNoHost.Visibility = Visibility.Hidden;
                SetupUAccessForNoHostGroup.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
            }
        }

        private void InsessionComputerList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = true;
                ExpandGroupName = string.Empty;
                SelectedListName.Text = Properties.strings.String_InSessionComputers; ;
                // Runs the same sequence as the online tab, with list index 2.
                ini.Write("List", "2", "General Settings");
                GeneralRefreshForXaml();
                CollapseSetUpAccessDownArrow();
                HideAllSelectedHostGrid();
                UnSelectAllHostGridItems();
                QueryGroupsAndMachinces(false);
                GroupHostListView.Items.Refresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ InsessionComputerList_Click " + ex.Message);
            }
        }

        private void OfflineComputerList_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                App.IfExpandCollapseClick = false;
                App.IfGroupIsExpanded = true;
                ExpandGroupName = string.Empty;
                SelectedListName.Text = Properties.strings.String_OfflineComputers; ;
                // The offline tab uses list index 3. Unlike the online and in-session tabs, it
                // leaves the setup-access arrows as they are.
                ini.Write("List", "3", "General Settings");
                GeneralRefreshForXaml();
                HideAllSelectedHostGrid();
                UnSelectAllHostGridItems();
                QueryGroupsAndMachinces(false);
                GroupHostListView.Items.Refresh();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ OfflineComputerList_Click " + ex.Message);
            }
        }
        
        private void BorderForSearch_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the search border drops any pending renames, then gives the search box
            // focus if it does not already have it.
            TobeRenamedList.Clear();
            if(!treeSearchBox.IsFocused)
            {
                treeSearchBox.Focus();
            }
        }
        
        private void LogoutArrow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover swaps the logout arrow image; the leave handler below restores the default
            // icon.
            LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown_hover.png", UriKind.Relative));
        }

        private void LogoutArrow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LogoutArrow.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
        }
        
        private void LoginLabel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Switches the login label text to its hover color; the leave handler sets it back to
            // opaque white.
            LoginLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 220, 255));
        }

        private void LoginLabel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            LoginLabelContent.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }
        
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Changes DropDownForHostList directly rather than the sender, so this pair of
            // handlers only ever affects that one image.
            DropDownForHostList.Source = new BitmapImage(new Uri("/Resources/dropdown-icon-hover.png", UriKind.Relative));
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DropDownForHostList.Source = new BitmapImage(new Uri("/Resources/dropdown-icon.png", UriKind.Relative));
        }
    }
}
#pragma warning restore 1591
