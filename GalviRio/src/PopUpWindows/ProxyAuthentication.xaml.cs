/*
 * Asks for proxy credentials for the address and port read from the "Proxy Settings" INI section.
 * Sign-in, by button or Enter in either field, checks both fields are non-blank. It stores the
 * credentials in that section and copies them into the main UI's proxy settings window if one
 * exists. Cancel deletes the section instead. A CopyErrorPopup warns on copy or cut in the
 * password box, and closing restores the main UI.
 */
using GalviRio.Properties;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace GalviRio.PopUpWindows
{
   
    public partial class ProxyAuthentication : Window
    {

        
        public ProxyAuthentication()
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            string Proxyip = string.Empty;
            string Proxyport = string.Empty;

            CommonMethods.GetInstance.FetchConfiguredProxyDetails();
            Proxyip = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");
            Proxyport = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
            sbProxyHeader.Text = Properties.strings.String_ProxyHeaderMsg1 + Proxyip + ":" + Proxyport + " " + Properties.strings.String_ProxyHeaderMsg2;
            txtProxyUsername.Focus();
            System.Windows.Input.Keyboard.Focus(txtProxyUsername);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void txtProxyUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        #region tooltip

        private void pwdProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Keeps the plain text box used for showing the password in sync with every change;
            // Tag holds the placeholder string only while the password is empty.
            this.pwdWindowsPasswordShowBox.Text = this.pwdProxyPassword.Password;

            if (pwdProxyPassword.Password == "")
            {
                pwdProxyPassword.Tag = Properties.strings.String_Password;
            }
            else pwdProxyPassword.Tag = "";
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            // Removes the whole Proxy Settings section, including proxyip, proxyport and any
            // stored credentials.
            ConfigurationIniFile.GetInstance.DeleteSection("Proxy Settings");
            Close();
        }

        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {

            if (ValidateCredentials())
            {
                this.DialogResult = true;
                // Each key goes under Proxy Settings, and IsProxyCredentialsEnabled is stored as
                // the string "true".
                ConfigurationIniFile.GetInstance.Write("username", txtProxyUsername.Text, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("password", pwdProxyPassword.Password.ToString(), "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("IsProxyCredentialsEnabled", "true", "Proxy Settings");

                string proxytype = ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");
                try
                {
                    // When the main UI holds a proxy settings window, its fields are filled from
                    // the INI and this dialog. Its proxy toggle is turned on and that window is
                    // closed. Any exception is logged, and this dialog still closes.
                    if (RemotePCMainUI.GetInstance.objProxySetting != null)
                    {
                        (RemotePCMainUI.GetInstance.objProxySetting.rdbtnAutoDetect).IsChecked = true;
                        RemotePCMainUI.GetInstance.objProxySetting.txtProxyServer.Text = ConfigurationIniFile.GetInstance.Read("proxyip", "Proxy Settings");
                        RemotePCMainUI.GetInstance.objProxySetting.txtProxyPort.Text = ConfigurationIniFile.GetInstance.Read("proxyport", "Proxy Settings");
                        RemotePCMainUI.GetInstance.objProxySetting.txtProxyUsername.Text = txtProxyUsername.Text;
                        RemotePCMainUI.GetInstance.objProxySetting.pwPassword.Password = pwdProxyPassword.Password.ToString();
                        RemotePCMainUI.GetInstance.objProxySetting.tgbtnProxyServer.IsChecked = true;

                        RemotePCMainUI.GetInstance.objProxySetting.Close();

                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ PA Sign in [" + ex.ToString() + "]");
                }

                Close();
            }
        }

        private void pwdProxyPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key first hides the copy warning, so it disappears once the user types again.
            if (CopyErrorPopup.IsOpen) CopyErrorPopup.IsOpen = false;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                btnSignIn_Click(null, null);
            }
            else if (pwdProxyPassword.Visibility == Visibility.Visible && e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                if (!string.IsNullOrEmpty(pwdProxyPassword.Password.Trim())) CopyErrorPopup.IsOpen = true;
                e.Handled = true;
            }
        }

        private void txtProxyUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                btnSignIn_Click(null, null);
            }
        }

        /// <summary>
        /// Reports the first problem using trimmed values. Both blank asks for credentials; only
        /// the username blank asks for it; only the password blank asks for it. For example,
        /// username " " with password "x" fails on the username and focuses that box.
        /// </summary>
        private bool ValidateCredentials()
        {
            bool bValidated = false;
            if (string.IsNullOrEmpty(txtProxyUsername.Text.Trim()))
            {
                if (string.IsNullOrEmpty(pwdProxyPassword.Password.Trim()))
                {
                    this.txtErrorMsg.Visibility = Visibility.Visible;
                    this.txtErrorMsg.Text = Properties.strings.String_EnterYourCredentials;
                    this.txtProxyUsername.Focus();
                }
                else
                {
                    this.txtErrorMsg.Visibility = Visibility.Visible;
                    this.txtErrorMsg.Text = Properties.strings.String_EnterProxyUsername;
                    this.txtProxyUsername.Focus();
                }
            }
            else if (string.IsNullOrEmpty(pwdProxyPassword.Password.Trim()))
            {
                this.txtErrorMsg.Visibility = Visibility.Visible;
                this.txtErrorMsg.Text = Properties.strings.String_EnterPassword;
                this.pwdProxyPassword.Focus();
            }
            else
            {
                bValidated = true;
            }

            return bValidated;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            RemotePCMainUI.GetInstance.Opacity = 1;
            RemotePCMainUI.GetInstance.IsEnabled = true;
            // Clears ProxyDetectTriggerTime in the section named by the Username value read from
            // the DesktopIconClick section.
            ConfigurationIniFile.GetInstance.Write("ProxyDetectTriggerTime", "", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
            Close();
        }
        #endregion



        private void BtnPasswordBox_CLick(object sender, RoutedEventArgs e)
        {
            if (this.pwdWindowsPasswordShowBox.Visibility == Visibility.Visible)
            {
                this.pwdWindowsPasswordShowBox.Focus();
                this.pwdWindowsPasswordShowBox.Select(this.pwdWindowsPasswordShowBox.Text.Length, 0);
            }
            else
            {
                this.pwdProxyPassword.Focus();
                // PasswordBox has no public Select, so its non-public Select(start, length) is
                // found by reflection. It is called with the password length and 0 to put the
                // caret at the end.
                MethodInfo mi = typeof(PasswordBox).GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(this.pwdProxyPassword, new object[] { this.pwdProxyPassword.Password.Length, 0 });
            }
        }
        
    }
}
