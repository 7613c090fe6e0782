/*
 * Shows an upgrade or reactivation prompt over a RemotePCSuit window and, on Upgrade, opens the
 * account page outside the app. The constructor reads plan and account flags from RPCSettings.ini
 * to choose the heading, the message and which buttons appear. While the box is open the parent's
 * bPopupOpned is true. Upgrade (when a parent was given), Cancel and Window_Closing clear it, set
 * the parent's Opacity back to 1 and null its upgradeBox, so these three steps belong together.
 * Exceptions in every handler are swallowed.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for UpgradeBox.xaml
    /// </summary>
    public partial class UpgradeBox : Window
    {
        bool _hideRequest = false;

        /// <summary>
        /// The owning window, whose bPopupOpned, Opacity and upgradeBox are reset here when the box
        /// closes.
        /// </summary>
        RemotePCSuit rpcs;

        private UIElement _parent;

        public UpgradeBox(RemotePCSuit Objsuite)
        {
            try
            {
                this.rpcs = Objsuite;
                // Set first, so the parent sees the popup as open even when later setup throws and
                // the catch swallows it.
                rpcs.bPopupOpned = true;
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                SourceInitialized += Common.WindowIconHelper.RemoveIcon;

                IniFile ini = new IniFile("RPCSettings.ini");
                string sPlanType = ini.Read("PlanType", "General Settings");
                string accountStatus = ini.Read("AccountStatus", "General Settings");
                string username = ini.Read("Username", "DesktopIconClick");
                // The ecomflag key is looked up in a section named after the stored username.
                string planFlag = ini.Read("ecomflag", username);

                // Lower-case compares make these two checks case-insensitive: "Y"/"S" gives the
                // reactivate texts, and "FT"/"S" gives the upgrade heading with the second
                // suspended message.
                if (planFlag.ToLower() == "y" && accountStatus.ToLower() == "s")
                {
                    headingLabel.Content = ObriTo.Properties.strings.String_ReactivateYourAccount;
                    Upgrade.Content = ObriTo.Properties.strings.String_Reactivate;
                    Message.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                }
                else if (planFlag.ToLower() == "ft" && accountStatus.ToLower() == "s")
                {
                    headingLabel.Content = ObriTo.Properties.strings.String_UpgradeAccount;
                    Message.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                }

                // This check is case-sensitive. Only "S" and "S" give the OK-only layout. For
                // example, planFlag "s" with status "S" matches neither branch above nor this one,
                // and Upgrade and Cancel stay visible.
                if (planFlag == "S" && accountStatus == "S")
                {
                    this.Upgrade.Visibility = Visibility.Collapsed;
                    this.CancelButton.Visibility = Visibility.Collapsed;
                    this.OKButton.Visibility = Visibility.Visible;
                    // Either PlanType value leads to the same third suspended message.
                    if (sPlanType.ToLower() == "paid user")
                    {
                        Message.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                    }
                    else
                    {
                        Message.Text = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                    }
                }
                else
                {
                    this.Upgrade.Visibility = Visibility.Visible;
                    this.CancelButton.Visibility = Visibility.Visible;
                    this.OKButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    // The token comes from key ViewerAT, and the topic from a key named after the
                    // trimmed username; both are in section AT.
                    string loginToken = ini.Read("ViewerAT", "AT");
                    string username = ini.Read("Username", "DesktopIconClick");

                    string encodedUsername = ini.Read(username.Trim(), "AT");

                    string param = "";
                    // Each name and value is URL-encoded, so a token "ab c" becomes "ab+c", giving
                    // "token=ab+c&topic=...&op=upgrade".
                    param += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(loginToken) + "&" + HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(encodedUsername) + "&" + HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade");

                    // The full URL is handed to Process.Start; without a stored login the plain
                    // login page is opened instead.
                    Process.Start("https://portal.example/account/auto?" + param);
                }
                else
                {
                    Process.Start("https://portal.example/account/login");
                }

                // Parent state is restored and the box closed only when a parent was given;
                // otherwise the box stays open after the page opens.
                if (rpcs != null)
                {
                    rpcs.upgradeBox = null;
                    rpcs.Opacity = 1;
                    rpcs.bPopupOpned = false;
                    this.Close();
                }
            }
            catch(Exception ex)
            {
                // Any failure above, including reading the settings, falls back to opening the
                // login page.
                Process.Start("https://portal.example/account/login");
            }
        }

        private void Upgrade_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // These are the hover colours for Upgrade; MouseLeave puts back white on red.
                Upgrade.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 186, 44, 44));
                Upgrade.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 196, 196));
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Upgrade_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Upgrade.Foreground = System.Windows.Media.Brushes.White;
                Upgrade.Background = System.Windows.Media.Brushes.Red;
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void jalveraMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void jalveraMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the parent before closing, so it no longer sees a popup and is fully
                // opaque again.
                if (rpcs != null)
                {
                    rpcs.upgradeBox = null;
                    rpcs.Opacity = 1;
                    rpcs.bPopupOpned = false;
                }
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Closing runs however the window is closed, including the title bar or keyboard,
                // so the parent is reset even when no button handler ran. After Upgrade or Cancel
                // these assignments simply repeat.
                if (rpcs != null)
                {
                    rpcs.upgradeBox = null;
                    rpcs.Opacity = 1;
                    rpcs.bPopupOpned = false;
                }
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
