/*
 * A WPF dialog for choosing how the program reaches the network: no proxy, an auto-detected proxy,
 * or a manual proxy address with optional username and password. All values live in the "Proxy
 * Settings" section of the ini file reached through ConfigurationIniFile.GetInstance, where
 * proxytype "0", "1" and "2" stand for no proxy, auto-detect and manual. The constructor reads the
 * stored values into the sOrginal* snapshot fields and selects a radio button. The radio and
 * toggle handlers then track the chosen mode in sType and enable or dim the matching inputs, and
 * several of them write to the ini straight away. btnOK_Click validates and saves the fields,
 * compares them with the snapshot, and notifies the service only when something differs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GalviRio
{
    public partial class ProxySetting : Window
    {
        /// <summary>
        /// The mode as currently edited. The radio and toggle handlers and LoadManualProxyData set
        /// it, and btnOK_Click and ValidateServerPort use it to decide which fields to check and
        /// which proxytype to write.
        /// </summary>
        private ProxySettingsType sType;
        /// <summary>
        /// The mode captured when the dialog opened, compared with sType in btnOK_Click. It is
        /// assigned only on the constructor path where FetchConfiguredProxyDetails succeeds; on the
        /// other paths it keeps the enum's default value.
        /// </summary>
        private ProxySettingsType sOrginalType;
        /// <summary>
        /// The ini values captured at open are kept in these four fields. They stay empty on paths
        /// where the constructor does not read them. LoadAutoProxyData and LoadManualProxyData copy
        /// them back into the inputs, and btnOK_Click compares the final inputs against them.
        /// </summary>
        private string sOrginalProxyIP = string.Empty;
        private string sOrginalProxyPort = string.Empty;
        private string sOrginalProxyUsername = string.Empty;
        private string sOrginalProxyPassword = string.Empty;

        /// <summary>
        /// Setting ProcessRenderMode forces software rendering for every WPF window in the process.
        /// It runs before InitializeComponent so this window is created under that mode.
        /// </summary>
        public ProxySetting()
        {
            try
            {
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                // The stored type picks the branch: any value other than "2" goes through
                // FetchConfiguredProxyDetails, while "2" restores the manual values directly.
                string strPType = ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");
                if (strPType != "2")
                {
                    // Only on a true result are the four stored values taken as the snapshot; when
                    // it is false they stay empty.
                    if (CommonMethods.GetInstance.FetchConfiguredProxyDetails())
                    {
                        sOrginalProxyIP = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");
                        sOrginalProxyPort = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
                        sOrginalProxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                        sOrginalProxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");

                        // A missing or empty proxytype is treated like "0", so a fresh ini opens
                        // in no-proxy mode.
                        if (strPType == "0" || String.IsNullOrEmpty(strPType))
                        {
                            rdbtnNoProxy.IsChecked = true;
                            sType = ProxySettingsType.NoProxy;
                        }
                        else if (strPType == "1")
                        {
                            // LoadAutoProxyData fills the inputs from the snapshot just read and
                            // turns on the credentials toggle if either credential is non-empty.
                            rdbtnAutoDetect.IsChecked = true;
                            sType = ProxySettingsType.AutoDetect;
                            LoadAutoProxyData();
                        }
                        else if (strPType == "2")
                        {
                            rdbtnManual.IsChecked = true;
                            LoadManualProxyData();
                        }

                        // The snapshot of the mode is taken after the branch has set sType, so
                        // btnOK_Click reports a change only if the user switches mode.
                        sOrginalType = sType;

                        tbProxySettingsError.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        // The fetch failed, so proxytype is read again. "2" only checks Manual.
                        // "0" checks No proxy and rewrites the section with empty values and type
                        // "0". Any other value, such as "1", leaves no radio button checked.
                        if (ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings") == "2")
                        {
                            rdbtnManual.IsChecked = true;
                        }
                        else if (ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings") == "0")
                        {
                            rdbtnNoProxy.IsChecked = true;
                            ConfigurationIniFile.GetInstance.Write("proxytype", "0", "Proxy Settings");
                            ConfigurationIniFile.GetInstance.Write("proxyip", "", "Proxy Settings");
                            ConfigurationIniFile.GetInstance.Write("proxyport", "", "Proxy Settings");
                            ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                            ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                        }
                    }
                }
                else
                {
                    // Stored manual settings are captured unchanged and Manual is checked.
                    // sOrginalType is not assigned on this path.
                    if (ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings") == "2")
                    {
                        sOrginalProxyIP = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");
                        sOrginalProxyPort = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
                        sOrginalProxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                        sOrginalProxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");

                        rdbtnManual.IsChecked = true;
                    }
                    else if (ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings") == "0")
                    {
                        ConfigurationIniFile.GetInstance.Write("proxytype", "0", "Proxy Settings");
                        ConfigurationIniFile.GetInstance.Write("proxyip", "", "Proxy Settings");
                        ConfigurationIniFile.GetInstance.Write("proxyport", "", "Proxy Settings");
                        ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                        ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                        rdbtnNoProxy.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the window can still open with some controls left
                // unset.
                Log.WriteLogFile("E @ ProxySetting : " + ex.ToString());
            }
        }

        /// <summary>
        /// The main UI's reference to this dialog is cleared before closing; btnOK_Click does the
        /// same. Settings already written by the radio and toggle handlers stay in the ini.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.objProxySetting = null;
            this.Close();
        }

        /// <summary>
        /// Selecting No proxy disables, empties and dims (opacity 0.3) every input and writes empty
        /// values plus type "0" to the ini at once. These writes happen immediately rather than on
        /// OK.
        /// </summary>
        private void rdbtnNoProxy_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                tbProxyServerLabel.IsEnabled = false;
                tbProxyPortLabel.IsEnabled = false;
                tbProxyServerPasswordLabel.IsEnabled = false;
                tgbtnProxyServer.IsChecked = false;
                tgbtnProxyServer.IsEnabled = false;
                txtProxyServer.IsEnabled = false;
                txtProxyPort.IsEnabled = false;
                txtProxyServer.Text = string.Empty;
                txtProxyPort.Text = string.Empty;
                tbProxyUsernameLabel.IsEnabled = false;
                tbProxyPasswordLabel.IsEnabled = false;
                txtProxyUsername.IsEnabled = false;
                pwPassword.IsEnabled = false;
                txtProxyUsername.Text = string.Empty;
                pwPassword.Password = string.Empty;
                txtProxyPort.Opacity = 0.3;
                txtProxyServer.Opacity = 0.3;
                txtProxyPort.IsReadOnly = true;
                txtProxyServer.IsReadOnly = true;
                tbProxySettingsError.Visibility = System.Windows.Visibility.Hidden;
                sType = ProxySettingsType.NoProxy;
                ConfigurationIniFile.GetInstance.Write("username", string.Empty, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("password", string.Empty, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("proxyip", string.Empty, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("proxyport", string.Empty, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("proxytype", "0", "Proxy Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NoProxyRadioButton_Checked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes type "1" first and then calls FetchConfiguredProxyDetails. On success the ini's
        /// proxyip and proxyport are shown in disabled boxes. On failure Manual is checked instead,
        /// and "1" stays in the ini until another handler writes proxytype.
        /// </summary>
        private void rdbtnAutoDetect_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationIniFile.GetInstance.Write("proxytype", "1", "Proxy Settings");
                if (CommonMethods.GetInstance.FetchConfiguredProxyDetails())
                {
                    txtProxyServer.Text = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");
                    txtProxyPort.Text = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
                    tbProxyServerLabel.IsEnabled = true;
                    tbProxyPortLabel.IsEnabled = true;
                    tbProxyServerPasswordLabel.IsEnabled = true;
                    tgbtnProxyServer.IsEnabled = true;
                    txtProxyServer.IsEnabled = false;
                    txtProxyPort.IsEnabled = false;
                    // GetValueOrDefault treats a null (indeterminate) toggle as off, so the
                    // credential inputs are enabled only when it is definitely checked.
                    if (tgbtnProxyServer.IsChecked.GetValueOrDefault())
                    {
                        txtProxyUsername.IsEnabled = true;
                        pwPassword.IsEnabled = true;
                    }
                    else
                    {
                        txtProxyUsername.IsEnabled = false;
                        pwPassword.IsEnabled = false;
                        tgbtnProxyServer.IsChecked = false;
                    }
                    // The credentials are cleared after the enable decision, so even with the
                    // toggle on, the user must type them again in auto mode.
                    txtProxyUsername.Text = string.Empty;
                    pwPassword.Password = string.Empty;
                    tbProxySettingsError.Visibility = System.Windows.Visibility.Hidden;
                    sType = ProxySettingsType.AutoDetect;
                }
                else
                {
                    rdbtnManual.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AutoDetectRadioButton_Checked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Server and port are enabled, made editable and cleared, and the mode starts as
        /// ManualWithoutPassword. LoadManualProxyData then refills all inputs from the snapshot and
        /// may raise the mode to ManualWithPassword. For example, if the dialog opened with no
        /// proxy, the snapshot is empty and the boxes stay blank.
        /// </summary>
        private void rdbtnManual_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                tbProxyServerLabel.IsEnabled = true;
                tbProxyPortLabel.IsEnabled = true;
                tbProxyServerPasswordLabel.IsEnabled = true;
                tgbtnProxyServer.IsEnabled = true;
                txtProxyServer.IsEnabled = true;
                txtProxyPort.IsEnabled = true;
                txtProxyServer.Text = string.Empty;
                txtProxyPort.Text = string.Empty;
                txtProxyPort.Opacity = 1;
                txtProxyServer.Opacity = 1;
                txtProxyPort.IsReadOnly = false;
                txtProxyServer.IsReadOnly = false;
                tbProxySettingsError.Visibility = System.Windows.Visibility.Hidden;
                sType = ProxySettingsType.ManualWithoutPassword;
                LoadManualProxyData();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ManualRadioButton_Checked : " + ex.ToString());
            }
        }

        /// <summary>
        /// The input is cancelled when the typed text contains any character other than a digit or
        /// a dot. Typing "a" or ":" is blocked, while "1" or "." passes, so only dotted numeric
        /// addresses can be typed into this box. Typing also hides any earlier error.
        /// </summary>
        private void ProxyServer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^0-9.]+");
                e.Handled = regex.IsMatch(e.Text);
                tbProxySettingsError.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProxyServer_PreviewTextInput : " + ex.ToString());
            }
        }

        /// <summary>
        /// Turning credentials on sets ManualWithPassword whichever radio button is checked,
        /// enables the username and password inputs, and stores the flag "true" in the ini at once.
        /// </summary>
        private void tgbtnProxyServer_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                sType = ProxySettingsType.ManualWithPassword;
                tbProxyUsernameLabel.IsEnabled = true;
                tbProxyPasswordLabel.IsEnabled = true;
                txtProxyUsername.IsEnabled = true;
                pwPassword.IsEnabled = true;
                pwPassword.Opacity = 1;
                txtProxyUsername.IsReadOnly = false;
                txtProxyUsername.Opacity = 1;
                ConfigurationIniFile.GetInstance.Write("IsProxyCredentialsEnabled", "true", "Proxy Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProxyServerToggleButton_Checked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Turning credentials off drops the mode to ManualWithoutPassword, clears and dims both
        /// credential inputs, and stores the flag "false".
        /// </summary>
        private void tgbtnProxyServer_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                sType = ProxySettingsType.ManualWithoutPassword;
                tbProxyUsernameLabel.IsEnabled = false;
                tbProxyPasswordLabel.IsEnabled = false;
                txtProxyUsername.IsEnabled = false;
                pwPassword.IsEnabled = false;
                txtProxyUsername.Text = string.Empty;
                pwPassword.Password = string.Empty;
                txtProxyUsername.IsReadOnly = true;
                txtProxyUsername.Opacity = 0.3;
                pwPassword.Opacity = 0.3;
                ConfigurationIniFile.GetInstance.Write("IsProxyCredentialsEnabled", "false", "Proxy Settings");
                // proxytype is rewritten from the radio state. With Auto checked it becomes "1",
                // with Manual checked "2", and with neither checked "0".
                ConfigurationIniFile.GetInstance.Write("proxytype", rdbtnAutoDetect.IsChecked == true ? "1" : (rdbtnManual.IsChecked == true ? "2" : "0"), "Proxy Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProxyServerToggleButton_Unchecked : " + ex.ToString());
            }
        }

        /// <summary>
        /// Outside no-proxy mode the fields are validated first. A failure shows the message and
        /// returns with the window still open. Otherwise the values are saved, compared with the
        /// snapshot, and the window closes. The close runs even if an exception was caught.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sType != ProxySettingsType.NoProxy)
                {
                    string serorr = string.Empty;
                    // In manual modes ValidateServerPort also writes the credentials, address,
                    // port and type "2" itself, before the writes below.
                    if (!ValidateServerPort(ref serorr))
                    {
                        tbProxySettingsError.Text = serorr;
                        tbProxySettingsError.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                    // In auto mode the boxes hold the address and port shown by
                    // rdbtnAutoDetect_Checked, so those are what get written back.
                    ConfigurationIniFile.GetInstance.Write("proxyip", txtProxyServer.Text, "Proxy Settings");
                    ConfigurationIniFile.GetInstance.Write("proxyport", txtProxyPort.Text, "Proxy Settings");
                    if (sType == ProxySettingsType.NoProxy)
                    {
                        ConfigurationIniFile.GetInstance.Write("proxytype", "0", "Proxy Settings");
                    }
                    else if (sType == ProxySettingsType.AutoDetect)
                    {
                        ConfigurationIniFile.GetInstance.Write("proxytype", "1", "Proxy Settings");
                    }
                    else if (sType == ProxySettingsType.ManualWithoutPassword || sType == ProxySettingsType.ManualWithPassword)
                    {
                        ConfigurationIniFile.GetInstance.Write("proxytype", "2", "Proxy Settings");
                    }
                }

                bool isProxyChanged = false;
                if ((sOrginalType != sType) || (sOrginalProxyIP != txtProxyServer.Text) || (sOrginalProxyPort != txtProxyPort.Text) ||
                       (sOrginalProxyUsername != txtProxyUsername.Text) || (sOrginalProxyPassword != pwPassword.Password))
                {
                    isProxyChanged = true;
                }

                if (isProxyChanged)
                {
                    EventsToService.GetInstance.NotifyProxySettingChangeToService();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProxySettingsButtonOK_Click : " + ex.ToString());
            }
            // This is reached on success and after a caught exception, but not after a validation
            // failure.
            RemotePCMainUI.GetInstance.objProxySetting = null;
            this.Close();
        }

        private bool IsValidIp(string ipAddress)
        {
            bool valid = false;
            try
            {
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    IPAddress address;
                    valid = IPAddress.TryParse(ipAddress, out address);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Validating IPAddress [" + ex.ToString() + "]");
            }
            return valid;
        }

        /// <summary>
        /// The port must parse as an int and fall between 0 and 65535 inclusive. "8080" passes.
        /// "65536" parses but fails the range check and leaves 65536 in port. "abc" fails the
        /// parse, and port is 0.
        /// </summary>
        private bool IsValidPort(string portText, out int port)
        {
            bool valid = false;
            port = 0;
            try
            {
                if (!string.IsNullOrEmpty(portText) && (int.TryParse(portText, out port)))
                {
                    valid = (port >= 0) && (port <= 65535);
                }
            }
            catch (Exception)
            {
            }
            return valid;
        }

        /// <summary>
        /// Used by the constructor's auto-detect branch. The credentials toggle is set on if either
        /// the stored username or the stored password is non-empty, and off only when both are
        /// empty.
        /// </summary>
        private void LoadAutoProxyData()
        {
            try
            {
                txtProxyServer.Text = sOrginalProxyIP;
                txtProxyPort.Text = sOrginalProxyPort;
                txtProxyUsername.Text = sOrginalProxyUsername;
                pwPassword.Password = sOrginalProxyPassword;

                if (string.IsNullOrEmpty(sOrginalProxyUsername) && string.IsNullOrEmpty(sOrginalProxyPassword))
                {
                    tgbtnProxyServer.IsChecked = false;
                }
                else
                {
                    txtProxyUsername.Text = sOrginalProxyUsername;
                    pwPassword.Password = sOrginalProxyPassword;
                    tgbtnProxyServer.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoadAutoProxyData : " + ex.ToString());
            }
        }

        /// <summary>
        /// The inputs and the credentials toggle are restored from the snapshot, and sType is set.
        /// With both credentials empty the mode is ManualWithoutPassword, the toggle is off and the
        /// inputs are dimmed. With both present the mode is ManualWithPassword and the toggle is
        /// on. With only one present, for example username "u" and no password, the mode is
        /// ManualWithPassword but the toggle stays off and the inputs are dimmed.
        /// </summary>
        private void LoadManualProxyData()
        {
            try
            {
                txtProxyServer.Text = sOrginalProxyIP;
                txtProxyPort.Text = sOrginalProxyPort;
                txtProxyUsername.Text = sOrginalProxyUsername;
                pwPassword.Password = sOrginalProxyPassword;

                if (string.IsNullOrEmpty(sOrginalProxyUsername) && string.IsNullOrEmpty(sOrginalProxyPassword))
                {
                    sType = ProxySettingsType.ManualWithoutPassword;
                    tgbtnProxyServer.IsChecked = false;
                    tgbtnProxyServer.IsChecked = false;
                    txtProxyUsername.IsReadOnly = true;
                    txtProxyUsername.Opacity = 0.3;
                    pwPassword.Opacity = 0.3;
                }
                else
                {
                    sType = ProxySettingsType.ManualWithPassword;
                    if (!string.IsNullOrEmpty(sOrginalProxyUsername) && !string.IsNullOrEmpty(sOrginalProxyPassword))
                    {
                        txtProxyUsername.Text = sOrginalProxyUsername;
                        pwPassword.Password = sOrginalProxyPassword;
                        tgbtnProxyServer.IsChecked = true;
                    }
                    else
                    {
                        tgbtnProxyServer.IsChecked = false;
                        txtProxyUsername.IsReadOnly = true;
                        txtProxyUsername.Opacity = 0.3;
                        pwPassword.Opacity = 0.3;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoadManualProxyData : " + ex.ToString());
            }
        }

        /// <summary>
        /// Checks run only in the two manual modes and stop at the first failure: empty server,
        /// empty port, invalid address or port, then (with password) an empty username or password.
        /// serorr receives the matching resource message. After every check passes, the values and
        /// type "2" are written. In no-proxy and auto modes it returns true without checking
        /// anything.
        /// </summary>
        private bool ValidateServerPort(ref string serorr)
        {
            try
            {
                if (sType == ProxySettingsType.ManualWithoutPassword || sType == ProxySettingsType.ManualWithPassword)
                {
                    if (string.IsNullOrEmpty(txtProxyServer.Text))
                    {
                        serorr = Properties.strings.String_ServerFieldMessage;
                        return false;
                    }
                    if (string.IsNullOrEmpty(txtProxyPort.Text))
                    {
                        serorr = Properties.strings.String_PortFieldMessage;
                        return false;
                    }
                    int temp;
                    if (!IsValidIp(txtProxyServer.Text) || !IsValidPort(txtProxyPort.Text, out temp))
                    {
                        serorr = Properties.strings.String_InavlidIPORPort;
                        return false;
                    }
                    if (sType == ProxySettingsType.ManualWithPassword)
                    {
                        if (string.IsNullOrEmpty(txtProxyUsername.Text))
                        {
                            serorr = Properties.strings.String_EnterUsername;
                            return false;
                        }
                        if (string.IsNullOrEmpty(pwPassword.Password))
                        {
                            serorr = Properties.strings.String_EnterPassword;
                            return false;
                        }
                        ConfigurationIniFile.GetInstance.Write("username", txtProxyUsername.Text, "Proxy Settings");
                        ConfigurationIniFile.GetInstance.Write("password", pwPassword.Password, "Proxy Settings");
                    }
                    ConfigurationIniFile.GetInstance.Write("proxyip", txtProxyServer.Text, "Proxy Settings");
                    ConfigurationIniFile.GetInstance.Write("proxyport", txtProxyPort.Text, "Proxy Settings");
                    ConfigurationIniFile.GetInstance.Write("proxytype", "2", "Proxy Settings");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateServerPort : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// A registry value is read by hive name, key path and value name. Leading and trailing
        /// backslashes are trimmed from each argument, so "\HKEY_CURRENT_USER\" becomes
        /// "HKEY_CURRENT_USER". The hive name is matched case-insensitively through ToUpper, and an
        /// unknown hive returns null. OpenSubKey with a single argument opens the key read-only.
        /// The result is null when the key or value is absent. Errors are logged and also return
        /// null.
        /// </summary>
        private object ReadFromRegistry(string strPredefinedKey, string strKeyName, string strValueName)
        {
            object objResult = null;
            RegistryKey rkPredefinedKey = null;
            try
            {
                char[] chTrimmer = { '\\' };
                strPredefinedKey = strPredefinedKey.Trim(chTrimmer);
                strKeyName = strKeyName.Trim(chTrimmer);
                strValueName = strValueName.Trim(chTrimmer);

                if (strPredefinedKey.ToUpper() == "HKEY_CURRENT_USER")
                {
                    rkPredefinedKey = Registry.CurrentUser;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_LOCAL_MACHINE")
                {
                    rkPredefinedKey = Registry.LocalMachine;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_CLASSES_ROOT")
                {
                    rkPredefinedKey = Registry.ClassesRoot;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_USERS")
                {
                    rkPredefinedKey = Registry.Users;
                }
                else if (strPredefinedKey.ToUpper() == "HKEY_CURRENT_CONFIG")
                {
                    rkPredefinedKey = Registry.CurrentConfig;
                }
                else
                {
                    return null;
                }

                RegistryKey rkSubKey = rkPredefinedKey.OpenSubKey(strKeyName);
                if (rkSubKey != null)
                {
                    objResult = rkSubKey.GetValue(strValueName);
                    rkSubKey.Close();
                    rkSubKey = null;
                }
                if (rkPredefinedKey != null)
                {
                    rkPredefinedKey.Close();
                    rkPredefinedKey = null;
                }
                return objResult;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ReadFromRegistry : " + ex.ToString());
                if (rkPredefinedKey != null)
                {
                    rkPredefinedKey.Close();
                    rkPredefinedKey = null;
                }
                return null;
            }
        }

        /// <summary>
        /// Any key press hides the copy-blocked popup. Enter submits through btnOK_Click. Ctrl+C,
        /// only while the password box is visible, and Ctrl+X, whatever the visibility, are
        /// swallowed, and the popup opens if the password is not blank.
        /// </summary>
        private void pwPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
            }
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.btnOK_Click(null, null);
            }
            else if ((pwPassword.Visibility == System.Windows.Visibility.Visible && (e.Key == Key.C) && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) || ((e.Key == Key.X) && (Keyboard.Modifiers).HasFlag(ModifierKeys.Control)))
            {
                if (!string.IsNullOrEmpty(pwPassword.Password.Trim()))
                {
                    CopyErrorPopup.IsOpen = true;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The password is mirrored into the plain-text box so that switching between hidden and
        /// shown display keeps the same value.
        /// </summary>
        private void pwPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwdWindowsPasswordShowBox.Text = pwPassword.Password;
        }

        private void txtProxyPort_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// As in the server, port and password boxes, Enter submits the form through btnOK_Click
        /// with null arguments.
        /// </summary>
        private void txtProxyUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.btnOK_Click(null, null);
            }
        }

        private void txtProxyPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.btnOK_Click(null, null);
            }
        }

        private void txtProxyServer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                this.btnOK_Click(null, null);
            }
        }

        /// <summary>
        /// Focus moves to whichever password view is visible, with the caret placed at the end.
        /// PasswordBox has no public Select, so its non-public Select(start, length) is called
        /// through reflection with start set to the password length.
        /// </summary>
        private void BtnPasswordBoxVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (pwdWindowsPasswordShowBox.Visibility == System.Windows.Visibility.Visible)
            {
                pwdWindowsPasswordShowBox.Focus();
                pwdWindowsPasswordShowBox.Select(pwdWindowsPasswordShowBox.Text.Length, 0);
            }
            else
            {
                pwPassword.Focus();
                typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pwPassword, new object[] { pwPassword.Password.Length, 0 });
            }
        }

        /// <summary>
        /// The window can be dragged only when the main UI reports IsRegularHost() and the main
        /// window is hidden. DragMove throws if the left button is no longer pressed, and that
        /// exception is swallowed here.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (RemotePCMainUI.GetInstance.IsRegularHost() && !RemotePCMainUI.GetInstance.IsVisible)
            {
                try
                {
                    DragMove();
                }
                catch (Exception) { }
            }
        }
    }
}
