/*
 * Lets the user choose no proxy, the system proxy read from the Windows registry, or a manually
 * entered proxy server, port and optional credentials, and stores the choice in an INI file under
 * the "Proxy Settings" section. On load, the stored proxy type selects a radio button and that
 * button's Checked handler is run directly. The stored server, port and credentials are then
 * filled into the text boxes. Pressing OK runs a chain of update methods (server, port, type,
 * username, password) in which each link writes its value and calls the next, so the final boolean
 * travels back through every link. When any of four change flags is set, OK signals two named
 * global wait handles for another process and closes; the close button signals only the window
 * event.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ObriTo.Common;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ProxySettings.xaml
    /// </summary>
    public partial class ProxySettings : Window
    {
        #region private variables
        /// <summary>
        /// Saved left and top positions that ProxySettings_StateChanged puts back when the window
        /// returns to the normal state.
        /// </summary>
        private double leftprev;
        private double topprev;
        /// <summary>
        /// Settings store for every read and write in this window. It is created here and again in
        /// ProxySettings_Loaded, so all later calls use the instance made on load.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        private bool proxySettingLoading = false;
        /// <summary>
        /// Change flags set by the update chain when it writes a server, port or username;
        /// passwordps is also set when the password box is empty or disabled. OK signals and closes
        /// only when at least one is true. Nothing resets them, so a flag set by one OK press stays
        /// set for later presses while this window is open.
        /// </summary>
        bool serverps = false;
        bool portps = false;
        bool usernameps = false;
        bool passwordps = false;
        #endregion
        public ProxySettings()
        {
            // ProcessRenderMode is process-wide, so this forces software rendering for every WPF
            // window in the process, not only this one.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // SourceInitialized is the first event raised after the native window handle exists,
            // which is when the icon helper can act on it.
            SourceInitialized += new EventHandler(WindowIconHelper.RemoveIcon);
            this.Height = 330;

            // Radio labels longer than ten characters are cut to their first ten plus "...". For
            // example, a 17-character label becomes 13 characters. Shorter labels are assigned
            // back unchanged.
            if (autoDetectradio.Content.ToString().Length > 10)
            {
                autoDetectradio.Content = autoDetectradio.Content.ToString().Substring(0, 10) + "...";
            }
            else
            {
                autoDetectradio.Content = autoDetectradio.Content;
            }

            if (noProxyradio.Content.ToString().Length > 10)
            {
                noProxyradio.Content = noProxyradio.Content.ToString().Substring(0, 10) + "...";
            }
            else
            {
                noProxyradio.Content = noProxyradio.Content;
            }

            // The username label uses a different rule: above 13 characters it keeps only the
            // first 11 and adds "...", so a 20-character text becomes 14 characters. Texts of 12
            // or 13 characters are left as they are.
            if (proxyUsername.Text.ToString().Length > 13)
            {
                proxyUsername.Text = proxyUsername.Text.ToString().Substring(0, 11) + "...";
            }
            else
            {
                proxyUsername.Text = proxyUsername.Text;
            }
        }

        private void ProxySettings_StateChanged(object sender, EventArgs e)
        {
            // Only the transition back to Normal restores the saved position; minimizing or
            // maximizing leaves Left and Top alone.
            if (this.WindowState == WindowState.Normal)
            {
                this.Left = leftprev;
                this.Top = topprev;
            }
        }

        /// <summary>
        /// The stored type matches what UpdateProxySettings writes: "0" is no proxy, "1" is
        /// auto-detect and "2" is manual. Any other value selects no radio button and only the
        /// field fill at the end runs.
        /// </summary>
        private void ProxySettings_Loaded(object sender, RoutedEventArgs e)
        {
            ini = new IniFile("RPCSettings.ini");
            string proxyType = ini.Read("proxytype", "Proxy Settings");
            if (proxyType == "0")
            {
                proxySettingLoading = true;
                noProxyradio.IsChecked = true;
                // The Checked handler is called directly with null arguments, so the enabled,
                // cleared and colored state of the fields matches the stored type whatever events
                // setting IsChecked raised.
                noProxy_Checked(null, null);
            }
            else if (proxyType == "1")
            {
                proxySettingLoading = true;
                autoDetectradio.IsChecked = true;
                // For type "1" this reads the registry proxy. When the system proxy is disabled,
                // that read can itself switch the selection to manual.
                autodetectProxy_Checked(null, null);
            }
            else if (proxyType == "2")
            {
                proxySettingLoading = true;
                manualradio.IsChecked = true;
                // manualProxy_Checked calls ProxySettings_ServerPortLoaded itself. It then
                // unchecks the credentials box, which clears the username and password it has just
                // filled.
                manualProxy_Checked(null, null);
            }
            // Runs after any type handler so the stored server, port and credentials are applied
            // last. For manual this refills the credentials the handler cleared and checks the
            // credentials box again.
            ProxySettings_ServerPortLoaded(null, null);
        }

        private void ProxySettings_ServerPortLoaded(object sender, RoutedEventArgs e)
        {
            string pserverip = ini.Read("proxyip", "Proxy Settings");
            if (pserverip != "" && noProxyradio.IsChecked == true)
            {
                proxySettingLoading = true;
                proxyServertxt.Text = "";
            }
            else
            {
                proxySettingLoading = true;
                proxyServertxt.Text = pserverip;
            }
            string pserverport = ini.Read("proxyport", "Proxy Settings");
            if (pserverport != "" && noProxyradio.IsChecked == true)
            {
                proxySettingLoading = true;
                proxyPorttxt.Text = "";
            }
            else
            {
                proxySettingLoading = true;
                proxyPorttxt.Text = pserverport;
            }
            // Credentials are filled whatever type is selected. A non-empty stored value also
            // checks the credentials box; an empty one leaves both the box and the checkbox
            // untouched.
            string username = ini.Read("username", "Proxy Settings");
            if (username != "")
            {
                proxySettingLoading = true;
                passwordRequiredchk.IsChecked = true;
                proxyUsernametxt.Text = username;
            }

            string password = ini.Read("password", "Proxy Settings");
            if (password != "")
            {
                proxySettingLoading = true;
                passwordRequiredchk.IsChecked = true;
                proxyPasswordtxt.Password = password;
            }
        }

        private void ProxySettings_Closed(object sender, EventArgs e)
        {
        }

        #region radiobutton&checboxController

        /// <summary>
        /// Each hover handler in these regions sets the application-wide pointer override to a hand
        /// on enter and back to an arrow on leave. Both steps are skipped while the window's own
        /// cursor is the wait cursor.
        /// </summary>
        private void noProxy_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }

        }

        private void noProxy_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hover rule as the No proxy radio, applied to the auto-detect radio.
        /// </summary>
        private void autoDetectProxy_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void autoDetectProxy_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hover rule, applied to the manual radio.
        /// </summary>
        private void manualProxy_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void manualProxy_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hover rule, applied to the credentials checkbox.
        /// </summary>
        private void checkPassword_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void checkPassword_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion

        #region changeing Image
        /// <summary>
        /// Same hover rule, applied to the menu element.
        /// </summary>
        private void menu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void menu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Keyboard focus on the close icon swaps in the hover image, and LostFocus swaps back.
        /// Relative URIs resolve against the application's resources.
        /// </summary>
        private void ProxySettingsCloseIcon_GotFocus(object sender, RoutedEventArgs e)
        {
            closeIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void ProxySettingsCloseIcon_LostFocus(object sender, RoutedEventArgs e)
        {
            closeIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// Same hover rule, applied to the OK button.
        /// </summary>
        private void okButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void okButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Same hover rule, applied to the close icon.
        /// </summary>
        private void closeIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void closeIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion

        #region Popup Window

        /// <summary>
        /// Builds an RPCMessageBox from the text, display type and header with the remaining
        /// arguments fixed. It sets the parent's opacity to 0.3 and then back to 1, and returns
        /// true on every path that reaches the end.
        /// </summary>
        public static bool ShowProxyMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            RPCMessageBox rPCMessageBox = new RPCMessageBox(displayString, displayType, header, "", 0, null, false, false);
            parent.Opacity = 0.3;

            if (parent != null)
                parent.Opacity = 1;

            return true;
        }

        #endregion


        // proxy buttons OK and Proxy Cancel events 
        #region events for button-click of "proxySetting" window

        private void ProxySettingsOK_Click(object sender, RoutedEventArgs e)
        {
            // Starts the update chain. A false result, such as from an enabled but empty server
            // box, keeps the window open with the error marker shown.
            if (UpdateProxyServer())
            {
                // When no flag is set, nothing is signaled and the window stays open.
                if (serverps == true || portps == true || usernameps == true || passwordps == true)
                {
                    try
                    {
                        // The Global\ prefix puts the event in the machine-wide namespace, so a
                        // process in another session can open it by the same name. The constructor
                        // opens the event if it exists or creates it. Being manual-reset, it stays
                        // signaled until some party resets it.
                        EventWaitHandle changeABEvnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCProxyChangeMessageToHost");
                        changeABEvnt.Set();
                        SetProxyEvent();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ PSOK Button  [" + ex.ToString() + "]");
                    }
                    // Close sits outside the try, so the window closes even when creating or
                    // setting either handle threw. In that case SetProxyEvent may not have run.
                    Close();
                }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Signals the window event without saving anything, then closes.
        /// </summary>
        private void ProxySettingsClose_Click(object sender, RoutedEventArgs e)
        {
            SetProxyEvent();
            Close();
        }

        /// <summary>
        /// Opens or creates the manual-reset window event and sets it. Setting an event that is
        /// already signaled has no further effect. Exceptions are logged rather than thrown to the
        /// caller.
        /// </summary>
        private void SetProxyEvent()
        {
            try
            {
                EventWaitHandle closeWindowEvnt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\_PROXYWINDOW_EVENT");
                closeWindowEvnt.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ SetProxyEvent [" + ex.ToString() + "]");
            }
        }


        #endregion
        #region changing the Disabled and Enabled Controls - Items

        /// <summary>
        /// No proxy clears and disables the server and port boxes, unchecks and disables the
        /// credentials box and grays the labels. The username and password boxes are cleared here,
        /// but their IsEnabled is left as it was.
        /// </summary>
        private void noProxy_Checked(object sender, RoutedEventArgs e)
        {
            noProxyradio.IsChecked = true;
            if (noProxyradio.IsChecked == true)
            {
                proxyServertxt.Clear();
                proxyServer.Foreground = new SolidColorBrush(Colors.Gray);
                proxyPort.Foreground = new SolidColorBrush(Colors.Gray);
                proxyServertxt.IsEnabled = false;

                proxyPorttxt.Clear();
                proxyPorttxt.IsEnabled = false;

                passwordRequiredchk.IsChecked = false;
                passwordRequiredchk.IsEnabled = false;
                passwordRequiredchk.Foreground = new SolidColorBrush(Colors.Gray);

                proxyUsernametxt.Clear();
                proxyUsername.Foreground = new SolidColorBrush(Colors.Gray);

                proxyPasswordtxt.Clear();
                proxyPassword.Foreground = new SolidColorBrush(Colors.Gray);

                errorServer.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Auto-detect puts the registry proxy into disabled server and port boxes and leaves
        /// credentials available but unchecked. When the registry read finds nothing, both locals
        /// stay "" and the boxes are emptied.
        /// </summary>
        private void autodetectProxy_Checked(object sender, RoutedEventArgs e)
        {
            string proxyAddr = "";
            string proxyPortAddr = "";
            errorServer.Visibility = System.Windows.Visibility.Hidden;
            if (autoDetectradio.IsChecked == true)
            {
                GetProxyFromIE(ref proxyAddr, ref proxyPortAddr);
                // Tested again because GetProxyFromIE may have selected the manual radio and
                // applied its layout when the system proxy is disabled. That layout must not be
                // overwritten with the auto-detect one.
                if (autoDetectradio.IsChecked == true)
                {
                    proxyServer.Foreground = new SolidColorBrush(Colors.Gray);
                    proxyPort.Foreground = new SolidColorBrush(Colors.Gray);
                    proxyServertxt.IsEnabled = false;
                    proxyServertxt.Text = proxyAddr;
                    proxyPorttxt.IsEnabled = false;
                    proxyPorttxt.Text = proxyPortAddr;
                    passwordRequiredchk.IsEnabled = true;
                    passwordRequiredchk.IsChecked = false;
                    passwordRequiredchk.Foreground = new SolidColorBrush(Colors.Black);
                    // Called directly so the credential boxes are cleared and disabled even when
                    // IsChecked was already false; setting a property to its current value raises
                    // no Unchecked event.
                    userPassrequired_Unchecked(null, null);
                }
            }
        }

        /// <summary>
        /// Manual reloads the stored server and port, so switching from auto-detect shows the saved
        /// values rather than the registry ones. It then makes both boxes editable with white
        /// backgrounds and resets credentials to unchecked.
        /// </summary>
        private void manualProxy_Checked(object sender, RoutedEventArgs e)
        {
            if (manualradio.IsChecked == true)
            {
                ProxySettings_ServerPortLoaded(null, null);

                proxyServer.Foreground = new SolidColorBrush(Colors.Black);
                proxyServertxt.IsEnabled = true;
                proxyServertxt.Background = Brushes.White;

                proxyPort.Foreground = new SolidColorBrush(Colors.Black);
                proxyPorttxt.IsEnabled = true;
                proxyPorttxt.Background = Brushes.White;


                passwordRequiredchk.IsEnabled = true;
                passwordRequiredchk.IsChecked = false;
                passwordRequiredchk.Foreground = new SolidColorBrush(Colors.Black);

                userPassrequired_Unchecked(null, null);
            }
        }

        /// <summary>
        /// Enables both credential boxes with black labels and white backgrounds.
        /// </summary>
        private void userPassrequired_Checked(object sender, RoutedEventArgs e)
        {
            if (passwordRequiredchk.IsChecked == true)
            {
                proxyUsername.Foreground = new SolidColorBrush(Colors.Black);
                proxyPassword.Foreground = new SolidColorBrush(Colors.Black);
                proxyUsernametxt.IsEnabled = true;
                proxyUsernametxt.Background = Brushes.White;
                proxyPasswordtxt.IsEnabled = true;
                proxyPasswordtxt.Background = Brushes.White;
            }
        }

        /// <summary>
        /// Unchecking clears and disables both credential boxes, so any typed username and password
        /// are discarded.
        /// </summary>
        private void userPassrequired_Unchecked(object sender, RoutedEventArgs e)
        {
            if (passwordRequiredchk.IsChecked == false)
            {
                proxyUsername.Foreground = new SolidColorBrush(Colors.Gray);
                proxyPassword.Foreground = new SolidColorBrush(Colors.Gray);

                proxyUsernametxt.Clear();
                proxyUsernametxt.IsEnabled = false;

                proxyPasswordtxt.Clear();
                proxyPasswordtxt.IsEnabled = false;
            }
        }

        #endregion
        #region server - port validations

        /// <summary>
        /// PreviewTextInput filter: setting e.Handled rejects typed text that contains any
        /// character other than a digit or '.'. For example, "7" and "." pass, while "a" or ":" are
        /// rejected. Typing also hides the server error marker.
        /// </summary>
        private void NumberValidationServerPort(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.]+");
            e.Handled = regex.IsMatch(e.Text);

            if (proxyServertxt != null)
            {
                errorServer.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// The port accepts digits only, so "8080" passes and "-" is rejected. No range is checked,
        /// so "99999" can be typed.
        /// </summary>
        private void NumberValidationProxyPort(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);

            if (proxyPorttxt != null)
            {
                errorPort.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Third link of the chain: writes the proxy type for the checked radio, or nothing if none
        /// is checked, then hands on to the username step.
        /// </summary>
        private bool UpdateProxySettings()
        {
             if (noProxyradio.IsChecked == true)
                {
                    ini.Write("proxytype", "0", "Proxy Settings");
                }
             else if (autoDetectradio.IsChecked == true)
             {
                 ini.Write("proxytype", "1", "Proxy Settings");
             }
             else if (manualradio.IsChecked == true)
             {
                 ini.Write("proxytype", "2", "Proxy Settings");
             }
            return UpdateProxyUsername();
        }
        private bool UpdateProxyServer()
        {
            // Only an enabled empty box is an error. Any visible port error is hidden first so one
            // error marker shows at a time.
            if (proxyServertxt.IsEnabled && string.IsNullOrEmpty(proxyServertxt.Text))
            {
                if (errorPort != null)
                {
                    if (errorPort.Visibility == System.Windows.Visibility.Visible)
                    {
                        errorPort.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                errorServer.Visibility = System.Windows.Visibility.Visible;
                // The server box is empty at this point, so the save chain stops here.
                return false;
            }
            else
            {
                if (proxyServertxt.IsEnabled && proxyServertxt.Text != null)
                {
                    // The change test reads RPC_INI_LOCAL_PROXYIP in section RPC_INI_SEC_PROXY,
                    // while the write goes to proxyip in Proxy Settings. Writing and setting
                    // serverps happen only when the text differs from that other entry.
                    if (ini.Read("RPC_INI_LOCAL_PROXYIP", "RPC_INI_SEC_PROXY") != proxyServertxt.Text)
                    {
                        ini.Write("proxyip", proxyServertxt.Text, "Proxy Settings");
                        serverps = true;
                        return UpdateProxyPort();
                    }
                    else
                    {
                        return UpdateProxyPort();
                    }
                }
                else
                {
                    // Disabled box (No proxy or auto-detect): its current text, empty or
                    // registry-detected, is written without setting serverps.
                    ini.Write("proxyip", proxyServertxt.Text, "Proxy Settings");
                    return UpdateProxyPort();
                }
            }
        }
        
        /// <summary>
        /// Second link. An enabled empty port hides the server error, shows the port error and
        /// returns portps, which is false unless an earlier OK press in this window set it.
        /// </summary>
        public bool UpdateProxyPort()
        {
           
            if (proxyPorttxt.IsEnabled && string.IsNullOrEmpty(proxyPorttxt.Text))
            {
                if (errorServer != null)
                {
                    if (errorServer.Visibility == System.Windows.Visibility.Visible)
                    {
                        errorServer.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                errorPort.Visibility = System.Windows.Visibility.Visible;
                return portps;
            }
            else
            {
                if (proxyPorttxt.IsEnabled && proxyPorttxt.Text != null)
                {
                    // Same pattern as the server step: the text is compared with
                    // RPC_INI_LOCAL_PROXYPORT in RPC_INI_SEC_PROXY, and proxyport is written with
                    // portps set only when they differ.
                    if (ini.Read("RPC_INI_LOCAL_PROXYPORT", "RPC_INI_SEC_PROXY") != proxyPorttxt.Text)
                    {
                        ini.Write("proxyport", proxyPorttxt.Text, "Proxy Settings");
                        portps = true;
                        return UpdateProxySettings();
                    }
                    else
                    {
                        return UpdateProxySettings();
                    }
                }
                else
                {
                    ini.Write("proxyport", proxyPorttxt.Text, "Proxy Settings");
                    return UpdateProxySettings();
                }
            }
        }
        /// <summary>
        /// Fourth link. An enabled empty username skips the write and keeps the stored value. A
        /// disabled box is cleared and an empty username is written.
        /// </summary>
        private bool UpdateProxyUsername()
        {
            if (proxyUsernametxt.IsEnabled && string.IsNullOrEmpty(proxyUsernametxt.Text))
            {
                return UpdateProxyPassword();
            }
            else
            {
                if (proxyUsernametxt.IsEnabled && proxyUsernametxt.Text != null)
                {
                    // The username is written and usernameps set only when the text differs from
                    // RPC_INI_LOCAL_PROXYUNAME.
                    if (ini.Read("RPC_INI_LOCAL_PROXYUNAME", "RPC_INI_SEC_PROXY") != proxyUsernametxt.Text)
                    {
                        ini.Write("username", proxyUsernametxt.Text, "Proxy Settings");
                        usernameps = true;
                        return UpdateProxyPassword();
                    }
                    else
                    {
                        return UpdateProxyPassword();
                    }
                }
                else
                {
                    proxyUsernametxt.Clear();
                    ini.Write("username", proxyUsernametxt.Text, "Proxy Settings");
                    return UpdateProxyPassword();
                }
            }
        }
        /// <summary>
        /// Last link, whose result OK receives. An enabled empty box returns true without writing.
        /// An enabled box that differs from RPC_INI_LOCAL_PROXYPWD is written and returns true. An
        /// equal one returns the current passwordps. A disabled box is cleared, written empty and
        /// returns true.
        /// </summary>
        private bool UpdateProxyPassword()
        {
            if (proxyPasswordtxt.IsEnabled && string.IsNullOrEmpty(proxyPasswordtxt.Password))
            {
                return passwordps = true;
            }
            else
            {
                if (proxyPasswordtxt.IsEnabled && proxyPasswordtxt.Password != null)
                {
                    if (ini.Read("RPC_INI_LOCAL_PROXYPWD", "RPC_INI_SEC_PROXY") != proxyPasswordtxt.Password)
                    {
                        ini.Write("password", proxyPasswordtxt.Password, "Proxy Settings");
                        return passwordps = true;
                    }
                    else
                    {
                        return passwordps;
                    }
                }
                else
                {
                    proxyPasswordtxt.Clear();
                    ini.Write("password", proxyPasswordtxt.Password, "Proxy Settings");
                    return passwordps =true;
                }
            }
        }

        #endregion


        #region Fetching proxy settings from registry

        /// <summary>
        /// Reads one registry value, given the hive name, subkey path and value name. It returns
        /// null for an unknown hive, a missing key or value, or any exception.
        /// </summary>
        public static object ReadFromRegistry(string strPredefinedKey, string strKeyName, string strValueName)
        {
            object objRegReadout = null;
            RegistryKey rkPredefined = null;

            try
            {
                // Leading and trailing backslashes are trimmed from all three parts, so
                // "\Software\X\" becomes "Software\X".
                char[] slashes = new char[1];
                slashes[0] = '\\';

                strPredefinedKey = strPredefinedKey.Trim(slashes);
                strKeyName = strKeyName.Trim(slashes);
                strValueName = strValueName.Trim(slashes);

                // Hive names are matched after ToUpper, so "hkey_current_user" is accepted.
                // Unknown names return null before any key is opened.
                if (strPredefinedKey.ToUpper() == "HKEY_CURRENT_USER")
                {
                    rkPredefined = Registry.CurrentUser;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_LOCAL_MACHINE")
                {
                    rkPredefined = Registry.LocalMachine;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_CLASSES_ROOT")
                {
                    rkPredefined = Registry.ClassesRoot;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_USERS")
                {
                    rkPredefined = Registry.Users;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_CURRENT_CONFIG")
                {
                    rkPredefined = Registry.CurrentConfig;
                }
                else
                {
                    return null;
                }

                // OpenSubKey with only a path opens the key read-only and gives null when it is
                // missing, leaving the result null.
                RegistryKey rkSubKey = rkPredefined.OpenSubKey(strKeyName);

                if (rkSubKey != null)
                {
                    objRegReadout = rkSubKey.GetValue(strValueName);

                    rkSubKey.Close();
                    rkSubKey = null;
                }

                if (rkPredefined != null)
                {
                    rkPredefined.Close();
                    rkPredefined = null;
                }
                return objRegReadout;
            }
            catch (Exception )
            {
                if (rkPredefined != null)
                {
                    rkPredefined.Close();
                    rkPredefined = null;
                }
                return null;
            }
        }
        /// <summary>
        /// Reads the system proxy into strIp and strPort. It returns false when ProxyEnable or
        /// ProxyServer is absent, when ProxyServer is blank, or when an exception occurs. Otherwise
        /// it returns true, even if neither output was set.
        /// </summary>
        public bool GetProxyFromIE(ref string strIp, ref string strPort)
        {
            string strProxy = "";
            object objResult = null;

            int nProxyIpSepIndex = 0;
            try
            {
                // HKEY_CURRENT_USER is tried first; HKEY_LOCAL_MACHINE is read only when the user
                // hive has no value.
                objResult = ReadFromRegistry("HKEY_CURRENT_USER", @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyEnable");
                if (objResult == null)
                {
                    objResult = ReadFromRegistry("HKEY_LOCAL_MACHINE", @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyEnable");
                }

                if (objResult != null)
                {
                    // A value that is not numeric makes Convert.ToInt32 throw, which the bare
                    // catch turns into false.
                    if (Convert.ToInt32(objResult.ToString()) == 0)
                    {
                        // With the proxy disabled, the user is told and the manual layout is
                        // applied. The method then returns true with both outputs untouched.
                        ShowProxyMsgBox(this, Properties.strings.String_ProxyDisabled, 1, "RemotePC");
                        manualradio.IsChecked = true;
                        manualProxy_Checked(new object(),new RoutedEventArgs());
                    }
                    else if (Convert.ToInt32(objResult.ToString()) > 0)
                    {
                        objResult = null;
                        objResult = ReadFromRegistry("HKEY_CURRENT_USER", @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer");
                        if (objResult == null)
                        {
                            objResult = ReadFromRegistry("HKEY_LOCAL_MACHINE", @"Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer");
                            if (objResult == null)
                            {
                                return false;
                            }
                        }
                        strProxy = objResult.ToString();
                        if (strProxy.Trim() == "")
                        {
                            return false;
                        }
                        if (!strProxy.Contains("http") && strProxy.Contains(":"))
                        {
                            nProxyIpSepIndex = strProxy.IndexOf(":");
                            strIp = strProxy.Substring(0, nProxyIpSepIndex);
                            strPort = strProxy.Substring(nProxyIpSepIndex + 1, strProxy.Length - nProxyIpSepIndex - 1);
                        }
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        #endregion

        #region proxy window common events
        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is not pressed; such
        /// exceptions are swallowed here.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception )
            {    }

        }

        /// <summary>
        /// Signals the window event on close. The Close call and any exception it raises are
        /// contained by the empty catch.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                SetProxyEvent();
                this.Close();
            }
            catch (Exception)
            {
                
            }
        }

        #endregion
    }
}
