/*
 * Picks which account banners the main window shows (upgrade, free-trial and configure prompts)
 * from values in the settings INI, and handles the tray-menu actions for help, minimize and exit,
 * plus a reset of the SSO login controls. ShowFreeTrialGrid first branches on whether a free-trial
 * day count exists. It then runs a second pass on account status "S" or "Y", which can override
 * the visibility and text set by the first pass. It shares the ini field with other members and,
 * in one branch, replaces it with a new reader. For a super admin who is not a user, exit may
 * reset the access password before MainScreen_Closing runs.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;



namespace ObriTo
{
    public partial class RemotePCSuit
    {
        private void ShowFreeTrialGrid()
        {
            string freetraildays = string.Empty;
            // The trial-day count sits in the section named after the current username, which is
            // itself read from DesktopIconClick. An empty result sends control to the non-trial
            // branch below.
            freetraildays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            string strAccountStatus = string.Empty;
            strAccountStatus = ini.Read("AccountStatus", "General Settings");
            if (!string.IsNullOrEmpty(freetraildays))
            {
                // Exactly "0" swaps both trial grids for the upgrade grid. Any other non-empty
                // value, such as "5", is shown as a day count instead.
                if (freetraildays == "0")
                {
                    UpgradeGrid.Visibility = Visibility.Visible;
                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                    FreeTrialGrid.Visibility = Visibility.Collapsed;

                    //This account is suspended
                    ini = new IniFile("RPCSettings.ini");
                    // The shared ini field was just replaced with a fresh RPCSettings.ini reader,
                    // so these reads and any later use of the field go through that instance.
                    string strVal = ini.Read("PlanType", "General Settings");
                    string strAccStatus = ini.Read("AccountStatus", "General Settings");
                    string strEcomflag = ini.Read("ecomflag", ini.Read("Username", "DesktopIconClick"));
                    // Only this check lowercases before comparing. The ecomflag checks below
                    // compare exact uppercase strings and use strAccountStatus read at the top,
                    // not strAccStatus.
                    if (strVal.ToLower() == ("paid user") && strAccStatus.ToLower() == ("s"))
                    {
                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                        Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                    }
                    // When this matches, it sets the same reactivate text as the plan-type check
                    // above, so either condition alone gives that result.
                    if ((strEcomflag == "Y") && (strAccountStatus == "S"))
                    {
                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                        Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                    }
                    else if ((strEcomflag == "FT" || strEcomflag == "S" || string.IsNullOrEmpty(strEcomflag) || strEcomflag == "N") && (strAccountStatus == "S"))
                    {
                        // The enclosing condition already requires status "S", so only the flag
                        // decides here. "S" hides the Upgrade button; "FT", "N" or empty show it
                        // with the upgrade-now text.
                        if(strEcomflag=="S" && strAccountStatus == "S")
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                            Upgrade.Visibility = Visibility.Collapsed;

                        }
                        else
                        {
                            UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                            Upgrade.Visibility = Visibility.Visible;
                            Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow1;
                        }
                    }
                }
                else
                {
                    //This account is free trail user
                    DaysText.Text = (freetraildays + ObriTo.Properties.strings.String_Days);
                    // Both labels get the same text, for example "5" followed by the localized
                    // days suffix.
                    DaysText1.Text = (freetraildays + ObriTo.Properties.strings.String_Days);
                    if (FreeTrialSetCompAlwaysONText.Text.Length > 49)
                    {
                        // Cuts the text to 49 characters plus "...", so a 60-character text
                        // becomes 52. A repeat call cuts it back to the same 52 characters, so the
                        // result is stable.
                        FreeTrialSetCompAlwaysONText.Text = FreeTrialSetCompAlwaysONText.Text.Substring(0, 49) + "...";
                    }
                    if (Upgrade1.Content.ToString().Length > 13)
                    {
                        // The threshold is 13, but only 10 characters are kept. A 14-character
                        // label becomes 13 characters with the ellipsis, and a later call leaves
                        // it alone.
                        Upgrade1.Content = Upgrade1.Content.ToString().Substring(0, 10) + "...";
                    }
                    IniFile objIniFile = new IniFile("RPCSettings.ini");
                    // The trial grids change only when the login flag is "true", the configure
                    // prompt is collapsed and this is not a fresh login. Otherwise their
                    // visibility stays as it was.
                    if (objIniFile.Read("Login", "DesktopIconClick") == "true" && (ConfigurePromptGrid.Visibility == Visibility.Collapsed) && !bFreshLogin)
                    {
                        //To check it is lite category device only visible the configure grid
                        string generalSettingsServiceType = objIniFile.Read("ServiceType", "General Settings");
                        string generalSettingsServiceStarted = objIniFile.Read("ServiceStarted", "General Settings");
                        // ServiceType "2" or "3" with ServiceStarted "1" counts as configured and
                        // picks the grid variant without the configure prompt. Every other
                        // combination shows FreeTrialGrid. Both set a 34 bottom margin so the list
                        // clears the banner.
                        if ((generalSettingsServiceType == "2" || generalSettingsServiceType == "3") && (generalSettingsServiceStarted == "1"))
                        {
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Visible;
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                            RPCSuiteLog.WriteLogFile("Showing free trialer configure Grid without configured grid");
                        }
                        //This else part is for FreeTrial user.
                        else
                        {
                            FreeTrialGrid.Visibility = Visibility.Visible;
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                            RPCSuiteLog.WriteLogFile("Showing free trialer configure Grid with configured grid");
                        }
                    }
                }
            }
            else
            {
                //This account is normal user (neither paid user,nor freetraler)
                string username = ini.Read("Username", "DesktopIconClick");
                string ecomflag = ini.Read("ecomflag", username);
                string strServiceType = ini.Read("ServiceType", "General Settings");
                string strServiceStarted = ini.Read("ServiceStarted", "General Settings");
                // Suspended accounts are skipped here and handled by the status check after this
                // branch.
                if (strAccountStatus != "S")
                {
                    if ((App.IsUser || App.IsSuperAdmin))
                    {
                        // A configured service only logs and leaves every grid untouched.
                        if ((strServiceType == "2" || strServiceType == "3") && (strServiceStarted == "1"))
                        {
                            RPCSuiteLog.WriteLogFile("Not Showing configure Grid, since account configured ");
                        }
                        else
                        {
                            // The configure-now prompt applies only to the CalvaBex product, and
                            // only while ConfigurePromptGrid is collapsed.
                            if (App.ProductName == "CalvaBex" && (ConfigurePromptGrid.Visibility == Visibility.Collapsed))
                            {
                                if ((ini.Read("Login", "DesktopIconClick") == "true"))
                                {
                                    // The null and IsAlive checks ensure Abort is called only on a
                                    // thread that exists and is still running.
                                    if (AutoRefreshThread != null)
                                    {
                                        if (AutoRefreshThread.IsAlive)
                                        {
                                            AutoRefreshThread.Abort();
                                        }
                                    }
                                    // A NotNow value of "1" in the user's section shows the
                                    // configure-now grid. Any other value leaves it unchanged.
                                    if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
                                    {
                                        ConfigureNowGrid.Visibility = Visibility.Visible;
                                    }

                                }

                                RPCSuiteLog.WriteLogFile("Showing configure Grid, since account not suspended - SFT ");
                            }
                            // For an unconfigured user or super admin, all three banner grids are
                            // hidden, whatever the product.
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                            UpgradeGrid.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            // This runs after the branch above. If the trial branch showed a trial grid, for
            // example with "5" days and status "S", that grid stays visible and the upgrade grid
            // appears too.
            if (strAccountStatus == "S")
            {
                //This account is suspended
                UpgradeGrid.Visibility = Visibility.Visible;
                IniFile objIniFile = new IniFile("RPCSettings.ini");
                string strVal = objIniFile.Read("PlanType", "General Settings");
                string strAccStatus = objIniFile.Read("AccountStatus", "General Settings");
                string username = objIniFile.Read("Username", "DesktopIconClick");
                string ecomflag = objIniFile.Read("ecomflag", username);
                // This uses the same flag mapping as the zero-day branch, but the upgrade case
                // here uses String_UpgradeNow and also sets the list margin.
                if ((ecomflag == "Y") && (strAccountStatus == "S"))
                {
                    UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                    Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                }
                else if ((ecomflag == "FT" || ecomflag == "S" || string.IsNullOrEmpty(ecomflag) || ecomflag == "N") && (strAccountStatus == "S"))
                {
                    if (ecomflag == "S" && strAccountStatus == "S")
                    {
                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                        Upgrade.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        UpgradeMsg.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                        Upgrade.Visibility = Visibility.Visible;
                        Upgrade.Content = ObriTo.Properties.strings.String_UpgradeNow;
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                }
                // The configure-now prompt is always hidden for a suspended account, even if an
                // earlier branch showed it.
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
            }
            else if (strAccountStatus == "Y" && string.IsNullOrEmpty(freetraildays))
            {
                //This account is normal user (neither paid user,nor freetraler)
                if (App.IsUser || App.IsSuperAdmin)
                {
                    string strServiceTypeI = ini.Read("ServiceType", "General Settings");
                    string strServiceStartedI = ini.Read("ServiceStarted", "General Settings");
                    // Uses the same configured test as the trial branch: ServiceType "2" or "3"
                    // with ServiceStarted "1".
                    if ((strServiceTypeI == "2" || strServiceTypeI == "3") && (strServiceStartedI == "1"))
                    {
                        RPCSuiteLog.WriteLogFile("Not Showing Configure grid, already configured");
                    }
                    else if (App.ProductName == "CalvaBex" && (ConfigurePromptGrid.Visibility == Visibility.Collapsed))
                    {
                        if ((ini.Read("Login", "DesktopIconClick") == "true"))
                        {
                            if (AutoRefreshThread != null)
                            {
                                if (AutoRefreshThread.IsAlive == true)
                                {
                                    AutoRefreshThread.Abort();
                                }
                            }
                            // NotNow "1" shows the prompt with a 34 margin under the list. Any
                            // other value resets the margin to 0.
                            if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
                            {
                                ConfigureNowGrid.Visibility = Visibility.Visible;

                                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                            }
                            else
                            {
                                GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                            }

                        }

                        RPCSuiteLog.WriteLogFile("Showing Configure grid, since account status is Y - SFT");
                    }
                }

                // These grids are hidden for every "Y" account without trial days, whatever the
                // role or product.
                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                FreeTrialGrid.Visibility = Visibility.Collapsed;
            }

        }

        private void aboutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The rename list is emptied before the help page opens through Process.Start.
            TobeRenamedList.Clear();
            string url = "https://www.calvabex.com/help/windows/default.htm";
            System.Diagnostics.Process.Start(url);
        }

        private void minimiseToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The current position is stored in leftprev and topprev before minimizing.
            leftprev = this.Left;
            topprev = this.Top;
            this.WindowState = WindowState.Minimized;
        }

        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The key reset runs only for a super admin who is not a user, and only when
            // RememberMe is "0". Every other caller goes straight to closing.
            if (App.IsUser == false && App.IsSuperAdmin == true)
            {
                try
                {
                    string strRememberMe = ini.Read("RememberMe", "General Settings");
                    string username = ini.Read("Username", "DesktopIconClick");
                    string hostkey = string.Empty;
                    hostkey = ini.Read(username, "AT");
                    if (strRememberMe == "0")
                    {
                        string value;
                        // The first four characters of the host key stored under AT become the new
                        // access password. A key shorter than four characters throws, the outer
                        // empty catch swallows it, the reset is skipped and closing still runs.
                        string tempKey = hostkey.Substring(0, 4);

                        value = "1";
                        ini.Write("IsDefaultkey", value, "RegSettings");
                        // The encrypted value is written to both ini and ConfigIni, so both files
                        // hold the same access password.
                        var hostKeyEncrypted = RPCRegitryAPIs.AesHostKeyEncrypt(tempKey);
                        ini.Write("Access Password", hostKeyEncrypted, "RegSettings");
                        ConfigIni.Write("Access Password", hostKeyEncrypted, "RegSettings");

                        if ("CalvaBex" == App.ProductName)
                        {
                            // For CalvaBex, the personal key in the JSON settings is cleared and
                            // personal key authentication is turned off.
                            CodecJson instance = CodecJson.Instance;
                            instance.UpdateJsonSettingPersonalKey(string.Empty);
                            instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        }
                        try
                        {
                            // Opens or creates the named global manual-reset event and sets it,
                            // signalling whatever waits on that name. A failure is only logged,
                            // and the success line below is written either way.
                            System.Threading.EventWaitHandle tSignal = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, @"Global\RPCChangeSelfPKey");
                            tSignal.Set();
                        }
                        catch (Exception SigEx)
                        {
                            RPCSuiteLog.WriteLogFile(" E @ MI_C [" + SigEx.ToString() + "]");
                        }
                        RPCSuiteLog.WriteLogFile("Change Self Personal Key event set");
                    }
                }
                catch (Exception)
                {
                }
            }
            // Runs for every caller, with a null sender and null arguments.
            MainScreen_Closing(null, null);
        }

        /// <summary>
        /// Returns the login screen to its usable state. It shows the SSO button and the non-SSO
        /// panel, hides the disabled and connecting variants, and re-enables the dropdowns,
        /// username box and remember checkbox. Each change is followed by Refresh on the same
        /// control.
        /// </summary>
        private void EnableSSOLoginButton()
        {
            try
            {
                SSOLoginButton.Visibility = Visibility.Visible;
                Refresh(SSOLoginButton);

                SSODisableLoginButton.Visibility = Visibility.Collapsed;
                Refresh(SSODisableLoginButton);

                NonSSOButtonPanel.Visibility = Visibility.Visible;
                Refresh(NonSSOButtonPanel);

                SSOConnectingPanel.Visibility = Visibility.Collapsed;
                Refresh(SSOConnectingPanel);

                NonSSODisableButtonPanel.Visibility = Visibility.Collapsed;
                Refresh(NonSSODisableButtonPanel);

                SSODropDown.IsEnabled = true;
                Refresh(SSODropDown);

                // The username box gets a white background along with being re-enabled.
                ssousername.Background = new SolidColorBrush(Colors.White);
                ssousername.IsEnabled = true;
                Refresh(ssousername);

                SSORemember_CheckBox.IsEnabled = true;
                Refresh(SSORemember_CheckBox);

                UsernameDropdown.IsEnabled = true;
                Refresh(UsernameDropdown);

                // Sets the application-wide override cursor to the arrow.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception e)
            {
                // An exception is logged and the remaining steps are skipped, so some controls may
                // stay in their earlier state.
                RPCSuiteLog.WriteLogFile("Exception @ EnableSSOLoginButton [ " + e.ToString() + "]");
            }
        }

    }
}
