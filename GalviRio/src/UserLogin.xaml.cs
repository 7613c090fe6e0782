using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// The sign-in panel the main window shows while nobody is signed in: username and password
    /// go to the login API; the answer signs in, asks for the second step, or shows why not.
    /// Data from the caller: { "Credentials", username, password } fills the fields,
    /// { "Message" or "2fa", text } shows the text.
    /// </summary>
    public partial class UserLogin : UserControl, IDisposable
    {
        private Thread loginThread;

        public UserLogin(List<string> data = null)
        {
            InitializeComponent();
            txtLoginTitle.Text = string.Format(Properties.strings.String_SignInRPC, ProductInfo.Name);
            txtUsername.Text = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // As on the single sign-on panel: an unset value counts as ticked. A sign-in that is
            // not remembered ends when the window goes to the tray.
            string rememberMe = ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings");
            chkRememberMe.IsChecked = string.IsNullOrWhiteSpace(rememberMe) || rememberMe == "1";

            if (data != null && data.Count > 0)
            {
                if (data[0] == "Credentials" && data.Count > 2)
                {
                    txtUsername.Text = data[1];
                    pwdPassword.Password = data[2];
                }
                else if (data.Count > 1)
                {
                    UpdateLoginErrorMessage(data[1]);
                }
            }
        }

        public void UpdateLoginErrorMessage(string message)
        {
            Dispatcher.Invoke(() =>
            {
                txtErrorMsg.Text = message;
                txtErrorMsg.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        public void ClearMessages()
        {
            UpdateLoginErrorMessage(string.Empty);
        }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnLogin_Click(sender, e);
            }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }

            string username = txtUsername.Text.Trim();
            string password = pwdPassword.Password;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                UpdateLoginErrorMessage(Properties.strings.UsernameEmailBlank);
                return;
            }
            if (loginThread != null && loginThread.IsAlive)
            {
                return;
            }

            ClearMessages();
            btnLogin.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;

            loginThread = new Thread(() => StartLogin(username, password));
            loginThread.SetApartmentState(ApartmentState.STA);
            loginThread.Start();
        }

        /// <summary>
        /// Sends the login request and acts on the answer, the way the single sign-on panel does.
        /// </summary>
        private void StartLogin(string username, string password)
        {
            string errorMessage = string.Empty;
            try
            {
                string machineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                string result = string.Empty;
                string webException = string.Empty;
                bool posted;
                using (WEBAPI webAPI = new WEBAPI())
                {
                    string postData = webAPI.GetPostData(machineId, username, password, string.Empty);
                    posted = webAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Login), postData, ref result, ref webException, true, RemotePCMainUI.SubscribeBy.Login);
                }

                if (!posted)
                {
                    errorMessage = string.IsNullOrEmpty(webException) ? Properties.strings.String_UnableConnectRemotePCServerTry : webException;
                    return;
                }

                LoginAPIResultClass loginResult = JsonConvert.DeserializeObject<LoginAPIResultClass>(result);
                LoginAPIMessageClass loginMessage = (loginResult != null && loginResult.status == "OK" && loginResult.code == 200)
                    ? JsonConvert.DeserializeObject<LoginAPIMessageClass>(loginResult.message) : null;
                if (loginMessage == null)
                {
                    errorMessage = Properties.strings.String_Entervalidusernameorpassword;
                    return;
                }

                string desc = loginMessage.desc.ToLower();
                if (desc == "success" && loginMessage.error == 0)
                {
                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        RemotePCMainUI.GetInstance.ValidateCurrentUserSameAsPrevious(loginMessage.username);
                    }
                    RemotePCMainUI.GetInstance.UpdateLoginResultToINI(loginMessage);
                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.LoginSuccess, ref RemotePCMainUI.GetInstance.objListOfThreads.LoginSucessThread, false);
                    Log.WriteLogFile("Login Succeded");
                }
                else if (desc == "display_trusted_device_info")
                {
                    RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.TrustedBanner);
                }
                else if (desc == "2fa pref enabled")
                {
                    // As on the single sign-on panel: the account asks for two-step set-up on the web.
                    Dispatcher.Invoke(() =>
                    {
                        TwoFactorVerificationWindow twoFactorWindow = new TwoFactorVerificationWindow();
                        Window currentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                        if (currentWindow != null && currentWindow.IsVisible)
                        {
                            twoFactorWindow.Owner = currentWindow;
                        }
                        twoFactorWindow.ShowDialogExtention();
                    });
                }
                else if (desc == "2fa email enabled" || desc == "2fa sms enabled")
                {
                    // The same seven values the two-step panel reads; "false": not a single
                    // sign-on user.
                    List<string> paramsList = new List<string> { username, password, loginMessage.desc, loginMessage.maskEmail, loginMessage.maskPhoneNum, "false", "0" };
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.TwoStepVerification, paramsList, true);
                }
                else if (desc == "2fa google authenticator")
                {
                    List<string> paramsList = new List<string> { username, password, "false", "0" };
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.TwoStepVerificationViaGoogle, paramsList, true);
                    RemotePCMainUI.GetInstance.DisplayLowerBanner(BannerTypes.NoBanner);
                }
                else
                {
                    errorMessage = loginMessage.desc;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UserLogin StartLogin : " + ex.ToString());
                errorMessage = Properties.strings.String_ErrorOccurredTry;
            }
            finally
            {
                RemotePCMainUI.GetInstance.ClearCursor();
                Dispatcher.Invoke(() => { btnLogin.IsEnabled = true; });
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    UpdateLoginErrorMessage(errorMessage);
                }
            }
        }

        private void RememberMe_Checked(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("RememberMe", "1", "General Settings");
        }

        private void RememberMe_Unchecked(object sender, RoutedEventArgs e)
        {
            ConfigurationIniFile.GetInstance.Write("RememberMe", "0", "General Settings");
        }

        private void ForgotPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ForgotPasswordPage));
        }

        private void SingleSignOn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SingleSignON, null, true);
        }

        private void SignUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.SignUpPage));
        }

        public void Dispose()
        {
            pwdPassword.Password = string.Empty;
        }
    }
}
