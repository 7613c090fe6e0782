using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// The second sign-in step for accounts that use an authenticator app: the code goes to the
    /// two-step API with the username and password of the first step.
    /// Data from the caller: { username, password, single-sign-on user "true"/"false", third-party "0"/"1" }.
    /// </summary>
    public partial class TwoStepVerificationViaGoogle : UserControl
    {
        private readonly string strLoginUsername = string.Empty;
        private readonly string strLoginPassword = string.Empty;
        private readonly string strSSOuser = string.Empty;

        public TwoStepVerificationViaGoogle(List<string> data)
        {
            InitializeComponent();
            if (data != null && data.Count >= 3)
            {
                strLoginUsername = data[0];
                strLoginPassword = data[1];
                strSSOuser = data[2];
            }
        }

        private void pwOTPBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnVerify_Click(sender, e);
            }
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }

            string code = pwOTPBox.Password.Trim();
            if (code.Length != 6 || !code.All(char.IsDigit))
            {
                ShowError(Properties.strings.String_EnterValidVerificationCode);
                return;
            }

            try
            {
                string machineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                string response = string.Empty;
                string webException = string.Empty;
                using (WEBAPI webAPI = new WEBAPI())
                {
                    string postData = webAPI.GetPostData(machineId, strLoginUsername, strLoginPassword, "GOOGLE", sPasscode: code, sSSOUser: strSSOuser);
                    if (!webAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TwoFAVerification), postData, ref response, ref webException, false, RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator))
                    {
                        ShowError(string.IsNullOrEmpty(webException) ? Properties.strings.String_EnterValidVerificationCode : webException);
                        return;
                    }
                }

                TWOFAResult result = JsonConvert.DeserializeObject<TWOFAResult>(response);
                LoginAPIMessageClass loginMessage = (result != null && result.status.ToLower() != "unauthorized")
                    ? JsonConvert.DeserializeObject<LoginAPIMessageClass>(result.message) : null;
                if (loginMessage != null && loginMessage.desc == "success" && loginMessage.error == 0)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    RemotePCMainUI.GetInstance.ValidateCurrentUserSameAsPrevious(loginMessage.username);
                    RemotePCMainUI.GetInstance.UpdateLoginResultToINI(loginMessage);
                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.LoginSuccess, ref RemotePCMainUI.GetInstance.objListOfThreads.LoginSucessThread, false);
                    // As on the e-mail/SMS two-step panel: a single sign-on user signs in again by single sign-on.
                    if (strSSOuser == "true")
                    {
                        ConfigurationIniFile.GetInstance.Write("IsSSOuser", "true", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    }
                }
                else
                {
                    pwOTPBox.Password = string.Empty;
                    ShowError(Properties.strings.String_EnterValidVerificationCode);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TwoStepVerificationViaGoogle btnVerify_Click : " + ex.ToString());
                ShowError(Properties.strings.String_ErrorOccurredTry);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
        }

        private void ShowError(string message)
        {
            txtErrorMsg.Text = message;
            txtErrorMsg.Visibility = Visibility.Visible;
        }
    }
}
