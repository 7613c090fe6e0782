/*
 * Login and logout handling for the main window. The two login handlers check the entered address
 * against the same pattern and switch the visible form. They then either start a login
 * (InitiateSSOLogin on its own STA thread, or StartLogin) or, when App.bCertfailed is set, show a
 * connection error and call logoutFromTray. After that they set the upgrade menu and tray icon
 * from the settings file. The logout handler undoes the session: it resets service settings, the
 * role flags on App, the host lists and the grids, empties per-user settings entries, and hands
 * thread shutdown and codec settings to background threads. State is shared through the ini
 * settings, static App fields and bSSOLogin, which picks between the normal and the SSO form
 * throughout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Makes the group host list scroll by whole items instead of by pixels, but only when
        /// IsWindows8 returns true; on other systems the list keeps its current scroll unit. The
        /// property is set through the application dispatcher so it changes on the UI thread. If
        /// Application.Current or its dispatcher is null, the null-conditional calls skip the
        /// change silently, and any exception is only logged.
        /// </summary>
        private void SetScrollUnitPropertyAsItem()
        {
            if (this.IsWindows8() == true)
            {
                try
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("Set the ScrollUnit Item - SetScrollUnitPropertyAsItem");
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        GroupHostListView.SetValue(VirtualizingPanel.ScrollUnitProperty,
         ScrollUnit.Item);
                    });
                }
                catch (Exception ex)
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("E @ Iswindow8 - SetScrollUnitPropertyAsItem [" + ex.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Does nothing unless IsNetWorkAvailable returns true, and sets no message here in that
        /// case. A valid address locks the SSO form, clears cached host data and starts
        /// InitiateSSOLogin on its own thread. A failed certificate check instead shows the
        /// connection error and calls logoutFromTray. After either outcome the upgrade menu and
        /// tray icon are set from the settings file.
        /// </summary>
        private void SSOLoginButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsNetWorkAvailable()) return;
            string MatchEmailPattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
            if (!Regex.IsMatch(ssousername.Text.Trim(), MatchEmailPattern, RegexOptions.IgnoreCase))
            {
                // The regex sees the trimmed text but this test sees the raw text. An empty box
                // gets the enter-credentials message, while a box holding only spaces fails the
                // regex, is not empty here, and so gets the enter-valid-email message.
                if (string.IsNullOrEmpty(ssousername.Text))
                {

                    SSOLoginErrorText.Text = ObriTo.Properties.strings.String_EnterYourCredentials;
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    // The wait cursor is reset because the click ends here without starting a
                    // login.
                    Mouse.OverrideCursor = Cursors.Arrow;

                }
                else
                {
                    SSOLoginErrorText.Text = ObriTo.Properties.strings.String_EnterValidEmail;
                    SSOLoginErrorText.Visibility = Visibility.Visible;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    Mouse.OverrideCursor = Cursors.Arrow;

                }
            }
            else
            {
                // Once validation passes, the stale error text and the search filter are cleared.
                // The certificate result then chooses between starting the login and reporting a
                // connection failure.
                SSOLoginErrorText.Text = "";
                treeSearchBox.Text = "";
                LoginErrorText.Text = "";
                if (App.bCertfailed == false)
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("Cert Success, Login Start");
                    // Swaps the active login button for its disabled counterpart and the non-SSO
                    // buttons for their disabled panel. It then disables the address box, the
                    // remember checkbox and both dropdowns, so no further login can be started
                    // from this form while the thread runs. Each change is followed by Refresh on
                    // the same element.
                    SSOLoginButton.Visibility = Visibility.Collapsed;
                    Refresh(SSOLoginButton);
                    SSODisableLoginButton.Visibility = Visibility.Visible;
                    Refresh(SSODisableLoginButton);
                    NonSSOButtonPanel.Visibility = Visibility.Collapsed;
                    Refresh(NonSSOButtonPanel);
                    SSOConnectingPanel.Visibility = Visibility.Visible;
                    Refresh(SSOConnectingPanel);
                    NonSSODisableButtonPanel.Visibility = Visibility.Visible;
                    Refresh(NonSSODisableButtonPanel);
                    ssousername.IsEnabled = false;
                    ssousername.Background = new System.Windows.Media.SolidColorBrush(Colors.LightGray);
                    Refresh(ssousername);
                    SSORemember_CheckBox.IsEnabled = false;
                    Refresh(SSORemember_CheckBox);
                    UsernameDropdown.IsEnabled = false;
                    Refresh(UsernameDropdown);
                    SSODropDown.IsEnabled = false;
                    Refresh(SSODropDown);
                    // Clears the search text, marks the login as fresh in App.isFreshLogin and
                    // resets NoHostForUser to false before the login thread starts.
                    Searchtext = string.Empty;
                    App.isFreshLogin = true;
                    NoHostForUser = false;
                    CertificateErrorMessage.Visibility = Visibility.Collapsed;
                    LocalProxyErrorMessage.Visibility = Visibility.Collapsed;
                    SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                    SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;

                    // Shows the SSO login grid and hides the logged-in and normal login grids for
                    // the duration of the login. AlwaysOnRPCGrid is widened to span three columns.
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    LoginGrid.Visibility = Visibility.Collapsed;
                    SSOLoginGrid.Visibility = Visibility.Visible;
                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    SignUpNowGrid.Visibility = Visibility.Visible;

                    // Empties the cached host list text and stores the trimmed address in
                    // App.SSO_User_Name, so spaces typed around the address are never stored.
                    App.LastReadHostList = string.Empty;
                    App.SSO_User_Name = ssousername.Text.Trim();

                    if (ssousername.Text.Trim().Length == 0)
                    {
                        ssousername.Focus();
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.String_EnterEmail1;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        return;
                    }

                    // updatingConnectionStatus and the host tree are cleared on the UI thread
                    // before the login thread exists. The thread is set to STA before Start
                    // because apartment state cannot be changed once a thread is running. The
                    // handler does not wait for the thread.
                    updatingConnectionStatus = false;
                    ClearHostsInTree();
                    Thread SSOLoginThread = new Thread(new ThreadStart(InitiateSSOLogin));
                    SSOLoginThread.SetApartmentState(ApartmentState.STA);
                    SSOLoginThread.Start();
                }
                else
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("Cert failed, Login failed");
                    // Dispatcher.Invoke runs the delegate synchronously, and inline when already
                    // on the UI thread as in this click handler. logoutFromTray receives null for
                    // both arguments.
                    Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.String_UnableToConnectRPCServer;
                        CertificateErrorMessage.Visibility = Visibility.Visible;
                        logoutFromTray(null, null); //logout function
                    }));
                }

                // Runs after either branch above, so the upgrade menu and tray are updated even
                // when the certificate check failed. The upgrade menu is shown only when PlanType
                // is Free User, LAccountType returns 1 and the Login key under DesktopIconClick is
                // true; in that case the tray icon is left unchanged. LogoutMenuItem_Click writes
                // that Login key as false.
                try
                {
                    if (ini.Read("PlanType", "General Settings") == "Free User" &&
                        App.LAccountType() == "1")
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            ShowUpgradeMenu();

                        }
                        else
                        {
                            HideUpgradeMenu();
                            HideSeparatorMenu();
                            // For the product name tested here, a MinimizeTray value of 1 hides
                            // the tray icon and any other value, including an empty read, shows
                            // it. Every other product name shows the icon.
                            if (App.ProductName == "RPCViewer")
                            {
                                string UserName = ini.Read("Username", "DesktopIconClick");
                                string strMinTray = ini.Read("MinimizeTray", "General Settings");

                                if (strMinTray == "1")
                                {
                                    notifyIcon.HideNotifyIcon();
                                    ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 10");
                                }
                                else
                                {
                                    notifyIcon.ShowNotifyIcon();
                                    ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 10");
                                }
                            }

                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                ObriTo.RPCSuiteLog.WriteLogFile("Show 8");

                            }
                        }
                    }
                    else
                    {

                        // Every other plan or account type hides the upgrade and separator menus
                        // and applies the same tray rule as the branch above.
                        HideUpgradeMenu();
                        HideSeparatorMenu();

                        if (App.ProductName == "RPCViewer")
                        {
                            string UserName = ini.Read("Username", "DesktopIconClick");
                            string strMinTray = ini.Read("MinimizeTray", "General Settings");

                            if (strMinTray == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 11");
                            }
                            else
                            {
                                notifyIcon?.ShowNotifyIcon();
                                ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 11");
                            }
                        }
                        else
                        {
                            notifyIcon?.ShowNotifyIcon();
                            ObriTo.RPCSuiteLog.WriteLogFile(" showing tray");
                        }

                    }
                }
                catch (Exception ex)
                {
                    // An exception anywhere in the settings or tray block restores the enabled SSO
                    // login button and the normal cursor. The exception is not logged here, and
                    // the other controls disabled above are not re-enabled by this catch.
                    SSOLoginButton.Visibility = Visibility.Visible;
                    SSODisableLoginButton.Visibility = Visibility.Collapsed;
                    Refresh(SSOLoginButton);
                    Refresh(SSODisableLoginButton);
                    Mouse.OverrideCursor = Cursors.Arrow;
                }

            }
        }

        /// <summary>
        /// Handles the main login button for both forms: bSSOLogin picks whether the SSO address
        /// box or the username box is validated. loginClicked and FirstTimeLogin are set first, and
        /// loginClicked is cleared again on each validation failure, which returns before any login
        /// or tray work. Once validation passes, a passed certificate check leads to StartLogin
        /// under a wait cursor, and a failed one leads to an error display and logoutFromTray. Both
        /// paths then start TrayVisibilityThread.
        /// </summary>
        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            ObriTo.RPCSuiteLog.WriteLogFile("*****Login button Cliked");
            loginClicked = true;
            FirstTimeLogin = true;
            if (!bSSOLogin)
            {

                ObriTo.RPCSuiteLog.WriteLogFile("*****Username validation start");
                // The connecting panel is shown before validation, so it stays visible even when
                // validation below fails and returns.
                ConnectingStackpanel.Visibility = Visibility.Visible;
                ConfigurePromptStackpanel.Visibility = Visibility.Collapsed;
                // Uses the same address pattern as the SSO handler. Only the trimmed username is
                // matched; the password is looked at only in the empty check below.
                string MatchEmailPattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
                if (!Regex.IsMatch(username.Text.Trim(), MatchEmailPattern, RegexOptions.IgnoreCase))
                {
                    // Both boxes empty gives the enter-credentials message. Any other failing
                    // input, such as an empty username with a typed password, gives the
                    // enter-valid-email message.
                    if (string.IsNullOrEmpty(username.Text) && string.IsNullOrEmpty(password.Password))
                    {

                        LoginErrorText.Text = ObriTo.Properties.strings.String_EnterYourCredentials;
                        LoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;

                    }
                    else
                    {
                        LoginErrorText.Text = ObriTo.Properties.strings.String_EnterValidEmail;
                        LoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;
                    }
                }
                else
                {
                    LoginErrorText.Text = "";
                    ObriTo.RPCSuiteLog.WriteLogFile("*****Username validation end");
                }


            }
            else
            {
                // In SSO mode only the SSO address box is checked, with the same empty versus
                // invalid split as SSOLoginButton_Click.
                string MatchEmailPattern = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
                if (!Regex.IsMatch(ssousername.Text.Trim(), MatchEmailPattern, RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrEmpty(ssousername.Text))
                    {

                        SSOLoginErrorText.Text = ObriTo.Properties.strings.String_EnterYourCredentials;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;

                    }
                    else
                    {
                        SSOLoginErrorText.Text = ObriTo.Properties.strings.String_EnterValidEmail;
                        SSOLoginErrorText.Visibility = Visibility.Visible;
                        UsernameIntellisense.Visibility = Visibility.Collapsed;
                        Mouse.OverrideCursor = Cursors.Arrow;
                        loginClicked = false;
                        return;
                    }
                }
                else
                {
                    SSOLoginErrorText.Text = "";
                }
            }
            treeSearchBox.Text = "";
            LoginErrorText.Text = "";
            if (App.bCertfailed == false)
            {

                // The wait cursor is set just before StartLogin, and this method does not reset it
                // on this path.
                Mouse.OverrideCursor = Cursors.Wait;
                StartLogin();


            }
            else
            {
                try
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("Cert failed, Login failed");
                    // The form-specific error is set first. The certificate notice and the main
                    // login error text are then shown in either mode before logoutFromTray runs.
                    // An exception inside the delegate surfaces from Invoke and is logged by the
                    // catch below.
                    Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        if (bSSOLogin == false)
                        {
                            LoginErrorText.Visibility = Visibility.Visible;
                            LoginErrorText.Text = ObriTo.Properties.strings.String_UnableToConnectRPCServer;

                        }
                        else
                        {
                            SSOLoginErrorText.Visibility = Visibility.Visible;
                            SSOLoginErrorText.Text = ObriTo.Properties.strings.String_UnableToConnectRPCServer;
                        }

                        CertificateErrorMessage.Visibility = Visibility.Visible;
                        LoginErrorText.Visibility = Visibility.Visible;
                        LoginErrorText.Text = ObriTo.Properties.strings.String_UnableToConnectRPCServer;
                        logoutFromTray(null, null); //logout function

                    }));
                }
                catch (Exception ex)
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("Exception @ LoginButton else case [" + ex.ToString() + "]");
                }
            }

            // Reached after both certificate outcomes. The upgrade menu and tray update runs on
            // its own STA thread that is not joined, so the click returns without waiting for the
            // settings reads.
            Thread TrayVisibility = new Thread(new ThreadStart(TrayVisibilityThread));
            TrayVisibility.SetApartmentState(ApartmentState.STA);
            TrayVisibility.Start();
        }

        /// <summary>
        /// Shows the configure prompt in place of the logged-in grid, hides the configure-now and
        /// free-trial grids, and sets IsConfigurePromptGridVisible. Sub-admins and sub-users return
        /// before anything changes. For any product name other than the one tested, only a log line
        /// is written. The UI work goes through this window's Dispatcher.Invoke, so the method can
        /// be called off the UI thread and returns only after the grids have changed.
        /// </summary>
        public void ShowConfigurePromptGrid()
        {
            try
            {
                if (App.IsSubAdmin || App.IsSubUser)
                {
                    return;
                }
                if (App.ProductName == "RemotePC")
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("ShowConfigurePromptGrid if case");
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.IsConfigurePromptGridVisible = true;
                            LoggedInGrid.Visibility = Visibility.Collapsed;
                            ConfigurePromptGrid.Visibility = Visibility.Visible;
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                        }));

                }
                else
                {

                    ObriTo.RPCSuiteLog.WriteLogFile("ShowConfigurePromptGrid else case");
                }
            }
            catch (Exception ex)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("Exception @ ShowConfigurePromptGrid [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Reverses ShowConfigurePromptGrid under the same role and product-name gates. After
        /// hiding the prompt it shows the computer loading grid when GetComputerLoadingVisibility
        /// returns true; otherwise it shows the logged-in grid and the down-arrow animation. It
        /// collapses the configure-now grid before UILoadPostGetGroups2 and ShowConfigureNowGrid
        /// run, so that grid ends up visible only if the last call shows it.
        /// </summary>
        private void HideConfigurePromptGrid()
        {
            try
            {
                if (App.IsSubAdmin || App.IsSubUser)
                {
                    return;
                }
                if (App.ProductName == "RemotePC")
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("HideConfigurePromptGrid if case");
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            ConfigurePromptGrid.Visibility = Visibility.Collapsed;                            
                            if (GetComputerLoadingVisibility())
                            {
                                ComputersLoadGrid.Visibility = Visibility.Visible;
                            }


                            else
                            {
                                LoggedInGrid.Visibility = Visibility.Visible;
                                ShowDownArrowAnimation();
                            }

                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            UILoadPostGetGroups2();
                            ShowConfigureNowGrid();

                        }));
                }
                else
                {

                    ObriTo.RPCSuiteLog.WriteLogFile("HideConfigurePromptGrid else case");
                }
            }
            catch (Exception ex)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("Exception @ HideConfigurePromptGrid [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Thread body started by LoginButton_Click. It applies the same upgrade-menu rule as the
        /// SSO handler, then sets tray visibility from MinimizeTray: 1 hides the icon and any other
        /// value shows it. Both tested product names get identical handling, a null notifyIcon is
        /// only logged, and any other product name leaves the tray as it is. Unlike the SSO
        /// handler, the tray step also runs when the upgrade menu is shown.
        /// </summary>
        private void TrayVisibilityThread()
        {
            try
            {


                if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                {
                    if (ini.Read("Login", "DesktopIconClick") == "true")
                    {
                        ShowUpgradeMenu();

                    }
                    else
                    {
                        HideUpgradeMenu();
                        HideSeparatorMenu();
                    }
                }
                else
                {
                    HideUpgradeMenu();
                    HideSeparatorMenu();
                }

                // Read once and shared by both product branches below.
                string strMinTray = ini.Read("MinimizeTray", "General Settings");

                if (App.ProductName == "RemotePC")
                {

                    if (notifyIcon != null)
                    {
                        if (strMinTray == "1")
                        {
                            notifyIcon.HideNotifyIcon();
                            ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 12");
                        }
                        else
                        {
                            notifyIcon.ShowNotifyIcon();
                            ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 12");
                        }
                    }
                    else
                    {
                        ObriTo.RPCSuiteLog.WriteLogFile("^^^^ notifyIcon null - TVT");

                    }
                }
                else if (App.ProductName == "RPCViewer")
                {
                    if (notifyIcon != null)
                    {
                        if (strMinTray == "1")
                        {
                            notifyIcon.HideNotifyIcon();
                            ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 12");
                        }
                        else
                        {
                            notifyIcon.ShowNotifyIcon();
                            ObriTo.RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 12");
                        }
                    }
                    else
                    {
                        ObriTo.RPCSuiteLog.WriteLogFile("^^^^ notifyIcon null - TVT");

                    }
                }

            }

            catch (Exception ex)
            {
                // The exception is logged, then the SSO login button and the normal cursor are
                // restored. The inner try keeps a second failure during that restore from leaving
                // the thread, since an unhandled exception on a worker thread ends the process.
                RPCSuiteLog.WriteLogFile("Exception @ LoginButton 1 [" + ex.ToString() + "]");
                try
                {
                    SSOLoginButton.Visibility = Visibility.Visible;
                    SSODisableLoginButton.Visibility = Visibility.Collapsed;

                    Refresh(SSOLoginButton);
                    Refresh(SSODisableLoginButton);
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
                catch (Exception ex1)
                {

                    RPCSuiteLog.WriteLogFile("Exception @ LoginButton 2 [" + ex1.ToString() + "]");
                }


            }
        }

        /// <summary>
        /// Logs the user out and returns the window to a login form. When ServiceType is 2 or 3 and
        /// ServiceStarted is 1, unattended access is disabled first, and the method stops early if
        /// the service still reads as started afterwards. Otherwise it ends helper processes,
        /// resets grids, role flags and group and expand state, and empties per-user settings
        /// entries. It then starts two background threads and closes the codec connection last. A
        /// null sender changes only the first argument given to DisableUnAttendedAccess.
        /// </summary>
        private void LogoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ObriTo.RPCSuiteLog.WriteLogFile("Logout menu clicked");
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                // Logout_AlwaysON_Disable is true only while DisableUnAttendedAccess runs and is
                // set back to false as soon as it returns, before the early-return check below.
                Logout_AlwaysON_Disable = true;
                if (sender == null)
                {
                    DisableUnAttendedAccess(true, true);
                }
                else
                {
                    DisableUnAttendedAccess(false, true);
                }
                Logout_AlwaysON_Disable = false;

                // The settings are read again after DisableUnAttendedAccess. If the service is
                // still marked as started, the options menu is shown again and the method returns
                // without logging out. The logout continues only when ServiceStarted no longer
                // reads 1.
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        optionsToolStripMenuItem.Visibility = Visibility.Visible;

                        return;
                    }
                }
                ObriTo.RPCSuiteLog.WriteLogFile("Logout Initiated - 1");
                // remove Hosts From the Tray PopUp
                CQJson.GetInstance.ClearJson();

                // A ForceFullRM value of 1 turns Remember Me off once. Both keys are written back
                // as 0 and both remember checkboxes are unchecked, so the username restore further
                // down is skipped on this logout.
                if (ini.Read("ForceFullRM", "General Settings") == "1")
                {
                    ini.Write("RememberMe", "0", "General Settings");
                    ini.Write("ForceFullRM", "0", "General Settings");
                    Remember_CheckBox.IsChecked = false;
                    SSORemember_CheckBox.IsChecked = false;
                }
            }

            else
            {
                // Without a started service of type 2 or 3, the one-time connection grid is hidden
                // and AlwaysOnRPCGrid spans three columns.
                ObriTo.RPCSuiteLog.WriteLogFile("Logout Initiated -2");
                ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
                Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);

            }








            // Ends every running process with the given name. The loop sits inside one try, so if
            // a Kill throws, the processes after it in the array keep running and the error is
            // only logged.
            try
            {
                foreach (Process Proc in Process.GetProcessesByName("RemotePCShortcut"))
                {
                    Proc.Kill();
                }
            }
            catch (Exception ex)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("E @ killing coreviewer [" + ex.ToString() + "]");
            }

            try
            {
                // Exceptions from EnableSSOLoginButton are discarded so the rest of the logout
                // still runs.
                EnableSSOLoginButton();
            }
            catch (Exception ex) { }


            UpperGrid.Visibility = Visibility.Visible;
            ConfigurePromptGrid.Visibility = Visibility.Collapsed;
            IsConfigurePromptGridVisible = false;
            bConnectClick = false;

            UpgradeGrid.Visibility = Visibility.Collapsed;
            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
            optionsToolStripMenuItem.Visibility = Visibility.Collapsed;
            FreeTrialGrid.Visibility = Visibility.Collapsed;
            ComputerRemovedMessage.Visibility = Visibility.Collapsed;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;

            LoginErrorText.Text = string.Empty;

            ini.Write("AccountStatus", string.Empty, "General Settings");
            // The login handlers' upgrade-menu checks read this Login key. After logout, a
            // free-plan user sees the upgrade menu again only once the key is set back to true.
            ini.Write("Login", "false", "DesktopIconClick");



            // A still-running DequeueThread is aborted and the tray JSON is cleared again. A null
            // or finished thread skips both steps.
            if (DequeueThread != null && DequeueThread.IsAlive == true)
            {
                DequeueThread.Abort();

                ObriTo.Common.CQJson.GetInstance.ClearJson();		
            }

            App.HasPasswordChanged = false;
            // ServiceType 2 becomes 0, with ServiceStarted set to 0 and AccountStatus emptied; 3
            // becomes 1; any other value is kept. For example, a saved 3 with ServiceStarted 0
            // fails the first branch of this method, reaches here through its else branch and is
            // rewritten to 1.
            if (ini.Read("ServiceType", "General Settings").Trim() == "2")
            {
                ini.Write("ServiceType", "0", "General Settings");
                ini.Write("ServiceStarted", "0", "General Settings");
                ini.Write("AccountStatus", string.Empty, "General Settings");

                ObriTo.RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 4");

            }
            else if (ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                ini.Write("ServiceType", "1", "General Settings");
            }

            // Clears connection tracking, ViewerLoggedIn and the six role flags on App. The group
            // lists are emptied and GroupCombobox loses its items source.
            OnlineHoststryingConnection.Clear();
            updatingConnectionStatus = false;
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
            GroupCombobox.ItemsSource = null;


            // bSSOLogin decides which login form is shown again. The SSO address is emptied here,
            // while the username and password are emptied just below, and only for the normal
            // form.
            if (bSSOLogin)
            {
                LoginGrid.Visibility = Visibility.Collapsed;
                SSOLoginGrid.Visibility = Visibility.Visible;
                ssousername.Text = "";
                Mouse.OverrideCursor = Cursors.Arrow;
                Refresh(this);
            }
            else
            {
                LoginGrid.Visibility = Visibility.Visible;
                SSOLoginGrid.Visibility = Visibility.Collapsed;
                LoggedInGrid.Visibility = Visibility.Collapsed;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                Mouse.OverrideCursor = Cursors.Arrow;
                Refresh(this);
            }

            if (bSSOLogin == false)
            {
                username.Text = "";
                password.Password = "";
            }
            // RememberKey and SaveWinCred are reset to 0 on every logout that reaches this point,
            // whichever form was used.
            ini.Write("RememberKey", "0", "Advanced Settings");
            ini.Write("SaveWinCred", "0", "Advanced Settings");

            // These grid changes repeat ones made above, so the logged-in grids end hidden after
            // either branch.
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
            // Resets expansion state: the three expand lists are emptied, the expanded group name
            // is blanked, isExpandFirstTime is set back to true, and the icon returns to its
            // expand image and tooltip.
            OnLineExpandGroupList.Clear();
            OffLineExpandGroupList.Clear();
            InSessionExpandGroupList.Clear();
            this.ExpandGroupName = string.Empty;
            isExpandFirstTime = true;
            App.IfGroupIsExpanded = false;
            App.IfExpandCollapseClick = false;
            _lastExpandGroupName = null;

            App.IsShowRecentlyAlways = 0;

            ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
            ExpandCollapseIcon.ToolTip = "Expand all groups";
            this.ToMoveComputer?.Clear();
            //data binded lists
            this.CanMoveComputers = false;
            // The null-conditional calls skip any bound collection that was never created.
            Ent_ObsColGrpHostListData?.Clear();
            this.CompleteHostList?.Clear();

            Intellisense = false;

            // UpdateOnLogout runs whenever the icon exists. The preference and add-computer items
            // are hidden, and UpdateNotifyIcon is called with 3, only when isInstanceActive is
            // false.
            if (notifyIcon != null)
            {
                this.notifyIcon.UpdateOnLogout();
            }

            if (isInstanceActive == false)
            {

                if (notifyIcon != null)
                {
                    this.notifyIcon.HidePreferenceMenuItem();
                    this.notifyIcon.HideAddComputers();
                    this.notifyIcon.UpdateNotifyIcon(3);
                }

            }

            ClearHostsInTree();
            this.Focus();
            HideUpgradeMenu();

            // With RememberMe at 1, the saved username under DesktopIconClick is put back. The
            // normal form focuses the password box when a name was found and the username box
            // otherwise, while the SSO form focuses its address box. Without RememberMe, only the
            // focus is set.
            if (ini.Read("RememberMe", "General Settings") == "1")
            {

                if (bSSOLogin == false)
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
                if (bSSOLogin == false)
                {
                    username.Focus();
                }
                else
                {
                    ssousername.Focus();
                }
            }

            // The username saved under DesktopIconClick names the per-user section whose HostAT,
            // HostId, HostPT, WOL, group-update and connect-time entries are emptied. ViewerAT and
            // the RegSettings username are emptied in their own sections. The DesktopIconClick
            // username itself is kept, and the RememberMe restore above reads it.
            string user = ini.Read("Username", "DesktopIconClick");

            try
            {
                ini.Write("HostAT", string.Empty, user);
                ini.Write("HostId", string.Empty, user);
                ini.Write("HostPT", string.Empty, user);
                ini.Write("WOL Updated", string.Empty, user);
                ini.Write("update_group_details", string.Empty, user);

                ini.Write("ConnectButtonClickTime", string.Empty, user);
                ini.Write("ViewerAT", string.Empty, "AT");

                ini.Write("Username", string.Empty, "RegSettings");

                RPCSuiteLog.WriteLogFile("Cleared the user details");
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Exception while deleting ini entires [" + exp.ToString() + "]");
            }

            UsernameIntellisense.Visibility = Visibility.Collapsed;

            // Neither thread is joined, so the rest of the logout, including CloseCodecConnection,
            // runs while they work.
            Thread AbortAllThread = new Thread(new ThreadStart(AbortAllLogoutReleatedThreads));
            AbortAllThread.SetApartmentState(ApartmentState.STA);
            AbortAllThread.Start();

            Thread UpdateCodecJson = new Thread(new ThreadStart(UpdateLogoutValuesinCodec));
            UpdateCodecJson.SetApartmentState(ApartmentState.STA);
            UpdateCodecJson.Start();

            LogoutMenu.Visibility = Visibility.Collapsed;

            SelectedNodes?.Clear();

            GeneralRefreshForXaml(false);

            Mouse.OverrideCursor = Cursors.Arrow;
            ObriTo.RPCSuiteLog.WriteLogFile("Logged out");

            // Resets the shortcut connection flag to 0, then empties and re-enables the session-id
            // box and shows the disabled connect button in place of the session button.
            ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
            SessionBtn.Visibility = Visibility.Collapsed;
            DisableConnect.Visibility = Visibility.Visible;
            SessionIdBox.IsEnabled = true;
            SessionIdBox.Text = string.Empty;
            SessionIDIntellisense.Visibility = Visibility.Collapsed;

            // Hides the two error notices through the application dispatcher. This is skipped if
            // Application.Current or its dispatcher is null.
            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                CertificateErrorMessage.Visibility = Visibility.Collapsed;
                LocalProxyErrorMessage.Visibility = Visibility.Collapsed;
            }));

            try
            {
                RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ LogoutMenuItem_Click");
                // Closing the codec connection is the last step. If it throws, only the cursor is
                // reset; the exception is neither logged nor rethrown.
                CloseCodecConnection();
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

        }


        /// <summary>
        /// Run on its own thread by the logout handler. Each worker thread field is aborted only
        /// when it is non-null and still alive, and the fields keep their references. The host-list
        /// websocket is handled last: it is closed only if isConnected is true, and the field is
        /// set to null either way.
        /// </summary>
        private void AbortAllLogoutReleatedThreads()
        {
            if (RemoveHostReceiveEventthread != null)
            {
                if (RemoveHostReceiveEventthread.IsAlive == true) RemoveHostReceiveEventthread.Abort();
            }
            if (ChangePersonalKeyEventThread != null)
            {
                if (ChangePersonalKeyEventThread.IsAlive == true) ChangePersonalKeyEventThread.Abort();
            }

            if (EndSessionReceiveEventthread != null)
            {
                if (EndSessionReceiveEventthread.IsAlive == true) EndSessionReceiveEventthread.Abort();
            }
            if (SuiteWebsocketForRefreshThread != null)
            {
                if (SuiteWebsocketForRefreshThread.IsAlive == true)
                    SuiteWebsocketForRefreshThread.Abort();
            }

            // accesstoken checking stop
            if (AccessTokenCheckThread != null)
            {
                if (AccessTokenCheckThread.IsAlive == true)
                    AccessTokenCheckThread.Abort();
            }

            //pingwebservice thread stop
            if (SuitePingThread != null)
            {
                if (SuitePingThread.IsAlive == true)
                    SuitePingThread.Abort();
            }

            //Renamehost web service thread
            if (RenameReceiveEventthread != null)
            {
                if (RenameReceiveEventthread.IsAlive == true)
                    RenameReceiveEventthread.Abort();
            }
            if (RemoveBackupAgentEventthread != null)
            {
                if (RemoveBackupAgentEventthread.IsAlive == true)
                    RemoveBackupAgentEventthread.Abort();
            }

            //For async (Send Message)
            if (SendMessageToHostEventthread != null)
            {
                if (SendMessageToHostEventthread.IsAlive == true)
                    SendMessageToHostEventthread.Abort();
            }

            if (CommentsEventThread != null)
            {
                if (CommentsEventThread.IsAlive == true)
                    CommentsEventThread.Abort();
            }

            if (webSockForHostList != null)
            {
                if (webSockForHostList.isConnected == true) webSockForHostList.CloseConnection();
                webSockForHostList = null;
            }
        }

        /// <summary>
        /// Marks codec registration as invalid at logout. For the tested product name, the regular
        /// codec settings also get their user name, broker server, token, email address and machine
        /// id set to null. The performance codec settings only get the valid flag set to false,
        /// whatever the product.
        /// </summary>
        private static void UpdateLogoutValuesinCodec()
        {
            if (App.ProductName == "RemotePC") // Registration details update not valid for Perf version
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
        /// Ends every process with the given name; the Length check only skips the loop for an
        /// empty array. A Kill that throws, for instance for a process that has already exited,
        /// stops the loop and is logged, and the later processes keep running.
        /// </summary>
        private static void KillPerformanceViewer()
        {
            try
            {
                Process[] proc = Process.GetProcessesByName("RPCPerfViewer");

                if (proc.Length > 0)
                {
                    foreach (Process p in proc)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ While killing RPCPerfViewer [" + ex.ToString() + "]");
            }
        }

    }
}
