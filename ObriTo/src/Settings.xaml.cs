/*
 * Settings dialog backed by RPCSettings.ini. The Loaded handler copies each key into a check box
 * or the inactivity box, and the save button validates the inactivity value, writes every key back
 * and closes the window. The wallpaper choice is also pushed to CodecJson when the application's
 * product name matches. Another button checks through WMI whether the mirror driver exists and
 * starts its installer if it does not, and the close menu item swaps its icon on hover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using ObriTo.Common;

namespace ObriTo
{
    public partial class Settings : Window
    {
        /// <summary>
        /// Replaced with a new IniFile for the same file name on every load and every save.
        /// </summary>
        private IniFile ini;
        public Settings()
        {
            this.InitializeComponent();
        }
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RemotePCSuit rh = new RemotePCSuit();
            try
            {
                // Runs before any write, so bad input saves nothing. Empty or below 1 becomes "30"
                // (the || keeps empty text from being parsed), while "abc" (FormatException) or
                // "99999999999" (OverflowException) shows an error and returns with the window
                // still open.
                if (inactivityTextBox.Text == "" || int.Parse(inactivityTextBox.Text) < 1)
                {
                    inactivityTextBox.Text = "30";
                }
            }
            catch (FormatException)
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_TimeOutError, RPCMessageBoxButton.RPCOK);
                return;
            }
            catch (OverflowException)
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_TimeOutError, RPCMessageBoxButton.RPCOK);
                return;
            }
            ini = new IniFile("RPCSettings.ini");

            // IsChecked is bool?, so true and false are tested separately. A null state writes
            // nothing for RemoveWallpaper, DisableAero and EnableLan, while FontSmothing falls
            // into its else branch and writes "0".
            if (removeWPCheck.IsChecked == true)
            {
                ini.Write("RemoveWallpaper", "1", "General Settings");
                // The JSON setting changes only when the product name equals this literal, both
                // here for true and below for false.
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                }
            }
            if (aeroCheck.IsChecked == true)
            {
                ini.Write("DisableAero", "1", "General Settings");
            }
            if (checkBoxFont.IsChecked == true)
            {
                ini.Write("FontSmothing", "1", "General Settings");
            }
            else
            {
                ini.Write("FontSmothing", "0", "General Settings");
            }

            if (enableLanCombo.IsChecked == true)
            {
                ini.Write("EnableLan", "1", "Network Settings");
            }
            else if (enableLanCombo.IsChecked == false)
            {
                ini.Write("EnableLan", "0", "Network Settings");
            }
            // The unchecked cases come after the network key. Each key still gets exactly one
            // value, so the order does not change what is saved.
            if (removeWPCheck.IsChecked == false)
            {
                ini.Write("RemoveWallpaper", "0", "General Settings");

                // Update the JSON for Enabling Remove Wallpaper which used to update this settings when user update from the UI 
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                }
            }
            if (aeroCheck.IsChecked == false)
            {
                ini.Write("DisableAero", "0", "General Settings");
            }

            // Saves the text as validated above, which may be the substituted "30".
            ini.Write("Inactivity", inactivityTextBox.Text, "General Settings");
            ini.Write("CheckUDP", "0", "Advanced Settings");
            this.Close();
        }
        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ini = new IniFile("RPCSettings.ini");
            // Only the exact value "1" checks a box. Any other or missing value leaves the box as
            // the XAML set it, except EnableLan, where "0" unchecks it explicitly.
            string remove = ini.Read("RemoveWallpaper", "General Settings");
            if (remove == "1")
            {
                removeWPCheck.IsChecked = true;
            }
            string Aero = ini.Read("DisableAero", "General Settings");
            if (Aero == "1")
            {
                aeroCheck.IsChecked = true;
            }
            string inact = ini.Read("Inactivity", "General Settings");
            // An empty result, such as a missing key, keeps the box's default text.
            if (inact != "")
            {
                inactivityTextBox.Text = inact;
            }
            string fontsmothing = ini.Read("FontSmothing", "General Settings");
            if (fontsmothing == "1")
            {
                checkBoxFont.IsChecked = true;
            }
            string elan = ini.Read("EnableLan", "Network Settings");
            if (elan == "1")
            {
                enableLanCombo.IsChecked = true;
            }
            else if (elan == "0")
            {
                enableLanCombo.IsChecked = false;
            }
            string udp = ini.Read("CheckUDP", "Advanced Settings");
            if (udp == "1")
            {
                EnableUDP.IsChecked = true;
            }
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void InstallMirrorDriver_Click(object sender, RoutedEventArgs e)
        {

            // Select mirror driver count
             System.Management.SelectQuery selectQuery1 = new System.Management.SelectQuery("Win32_SystemDriver");
            // The WQL condition matches system drivers by Description. One or more matches counts
            // as already installed.
            selectQuery1.Condition = "Description = 'RemotePCmirror'";

            // Initializes an instance of the ManagementObjectSearcher class to query WMI data
            System.Management.ManagementObjectSearcher searcher1
                    = new System.Management.ManagementObjectSearcher(selectQuery1);
            
            if (searcher1.Get().Count > 0)
            {
                MessageBox.Show("RemotePC Mirror Driver is already installed");
                return;
            }
            // InstallPath is concatenated directly, so it must end with a path separator. The
            // installer is started without waiting for it to finish.
            Process.Start(new ProcessStartInfo(ObriTo.App.InstallPath + "InstallRPCMirrorDriver.exe", ""));
        }

        private void MenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The hover image replaces the close icon, and MouseLeave restores the normal one.
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void MenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }
    }
}
