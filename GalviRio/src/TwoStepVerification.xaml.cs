/*
 * Drives the verification-code step of sign-in: the control collects a numeric code, posts it with
 * the stored login credentials to a web API, and hands control to the main window on success,
 * failure or cancel. The constructor loads the machine ID and proxy settings from the INI file,
 * unpacks the seven login parameters, and sets up the email or SMS view. The first Loaded event
 * starts a one-second countdown that disables entry when it reaches zero. Resend and expiry paths
 * go through SendTwoFAVerificationCode, which resets the UI, calls CallTWOFAAPI and restarts the
 * countdown only when the response parses. Verify and resend both interpret replies through
 * Parse2FAURLResponse or Parse2FAWebExceptionResponse.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using GalviRio.Properties;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace GalviRio
{
    public partial class TwoStepVerification : UserControl, IDisposable
    {
        #region Overrides
        /// <summary>
        /// Set on the first Dispose call so later calls do nothing; no other state is released
        /// here.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer path passes false, so only the disposed flag is touched when the garbage
        /// collector runs it.
        /// </summary>
        ~TwoStepVerification()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector the finalizer is no longer needed once Dispose has run
            // explicitly.
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Variables

        /// <summary>
        /// Countdown length in seconds, shared by every instance; 300 gives a display starting near
        /// 05:00.
        /// </summary>
        public static int SetTimer = 300;
        /// <summary>
        /// Copied from SetTimer when the instance is built, then decremented each tick; a later
        /// change to SetTimer only reaches this field through SendTwoFAVerificationCode.
        /// </summary>
        int timerset = SetTimer;
        private string strSystemMacID = string.Empty;
        private string strLocalProxyUsername = string.Empty;
        private string strLocalproxyPassword = string.Empty;
        private string strLoginUsername = string.Empty;
        private string strLoginPassword = string.Empty;
        private string strUser2FAType = string.Empty;
        private string strUser2FAEmail = string.Empty;
        private string strUser2FAPhoneno = string.Empty;
        private string strSSOuser = string.Empty;
        /// <summary>
        /// Stays "0" unless the parameter list has exactly seven entries.
        /// </summary>
        private string strThirdpartyLogin = "0";
        /// <summary>
        /// One-second countdown timer; its Tick handler is attached once, in the first Loaded
        /// event.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Ten-second timer that hides the status label after a message is shown; ResetTextInUI
        /// stops it again.
        /// </summary>
        public DispatcherTimer ResetTexttimer = new DispatcherTimer();

        #endregion
        #region  Constants

        /// <summary>
        /// Request names sent to GetPostData; each pairs with the numeric code below for the same
        /// operation.
        /// </summary>
        private const string RESEND_REQUEST = "2FA_RESEND";
        private const string VERIFY_REQUEST = "2FA_VERIFY";
        private const int VERIFY = 1;
        private const int RESEND = 2;
        #endregion

        /// <summary>
        /// Channel ("email" or "sms") currently in use for resends; the constructor and the two
        /// channel buttons set it.
        /// </summary>
        private string userChosedTwoFAType = string.Empty;
        /// <summary>
        /// Parameterless form only sets software rendering and builds the XAML; every credential
        /// field keeps its empty default.
        /// </summary>
        public TwoStepVerification()
        {
            // Process-wide WPF setting that forces software rendering for every window, not only
            // this control.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
        }

        #region 2FA on email/mobile

        /// <summary>
        /// Remembers that a Ctrl key went down so a following V key press can be treated as a
        /// paste.
        /// </summary>
        private bool ctrlPress;
        public TwoStepVerification(List<string> Paramslst)
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // Machine ID read from the INI file and sent with every verify and resend request.
            this.strSystemMacID  = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

              
               string proxyType = ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");
                // Proxy credentials are read only for proxy types "1" and "2"; for other values
                // both fields stay empty.
                if (proxyType == "1" || proxyType == "2")
                {
                    this.strLocalProxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                    this.strLocalproxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                }
            

            // Parameters arrive by position: username, password, 2FA type, email, phone, SSO flag,
            // third-party flag. Any other count leaves all of these at their defaults.
            if (Paramslst.Count() == 7)
            {
                this.strLoginUsername = Paramslst[0];
                this.strLoginPassword = Paramslst[1];
                this.strUser2FAType = Paramslst[2];
                this.strUser2FAEmail = Paramslst[3];
                this.strUser2FAPhoneno = Paramslst[4];
                this.strSSOuser = Paramslst[5];
                this.strThirdpartyLogin = Paramslst[6];
            }

            // Addresses of 45 characters or more are cut to their last 45 characters; a
            // 50-character address loses its first 5.
            if (strUser2FAEmail.Length < 45)
            {
                MaskEmailAddress.Text = strUser2FAEmail;
                // A localized label longer than 20 characters is blanked to save space, and its
                // text moves into the tooltip with the address.
                string emailText = GalviRio.Properties.strings.String_EmailAddress;
                ((System.Windows.Documents.Run)(txtEmailCode.Inlines.FirstInline)).Text = emailText.Length > 20 ? string.Empty : emailText;                                    
                if (((System.Windows.Documents.Run)(txtEmailCode.Inlines.FirstInline)).Text == string.Empty)
                {
                    txtEmailCode.ToolTip = emailText + " " + MaskEmailAddress.Text;
                }
                else
                {
                    txtEmailCode.ToolTip = null;
                }

            }
            else
            {
                string shortName = string.Empty;
                // Substring from Length - 45 keeps the tail, and a leading space is added before
                // display.
                shortName = strUser2FAEmail.Substring(strUser2FAEmail.Length - 45);
                MaskEmailAddress.Text = " " + shortName;
                string emailText = GalviRio.Properties.strings.String_EmailAddress;
                ((System.Windows.Documents.Run)(txtEmailCode.Inlines.FirstInline)).Text = emailText.Length > 20 ? string.Empty : emailText;
                if (((System.Windows.Documents.Run)(txtEmailCode.Inlines.FirstInline)).Text == string.Empty)
                {
                    txtEmailCode.ToolTip = emailText + " " + MaskEmailAddress.Text;
                }
                else
                {
                    txtEmailCode.ToolTip = null;
                }

            }

            //Display PhoneNo

            if (strUser2FAPhoneno.Length < 45)
            {
                MaskPhonenumber.Text = strUser2FAPhoneno;
            }
            else
            {
                string shortMobile = string.Empty;
                // Same rule as the email: 45 characters or more keeps the last 45 with a leading
                // space.
                shortMobile = strUser2FAPhoneno.Substring(strUser2FAPhoneno.Length - 45);
                MaskPhonenumber.Text = " " + shortMobile;
            }


            //Header 
            if (strUser2FAType.ToLower() == "2fa email enabled")
            {
                // A header over 66 characters becomes its first 63 characters plus "...", 66 in
                // total, with the full text kept in the tooltip.
                if (GalviRio.Properties.strings.String_EnterTheVerificationCode.Length > 66)
                {
                    this.txtHeader.Text = GalviRio.Properties.strings.String_EnterTheVerificationCode.Substring(0,63) + "...";
                    this.txtHeader.ToolTip = GalviRio.Properties.strings.String_EnterTheVerificationCode;
                }
                else
                {
                    this.txtHeader.Text = GalviRio.Properties.strings.String_EnterTheVerificationCode;
                }
                this.txtHeader.Visibility = Visibility.Visible;
                // With email 2FA the switch button is hidden, so the email account never sees a
                // channel switch here.
                this.btnCodeReceiveEmail.Visibility = Visibility.Collapsed;
                this.txtEmailCode.Visibility = Visibility.Visible;

            }
            else if (strUser2FAType.ToLower() == "2fa sms enabled")
            {
                // Same 66-character truncation as the email branch.
                if (GalviRio.Properties.strings.String_EnterTheVerificationCode.Length > 66)
                {
                    this.txtHeader.Text = GalviRio.Properties.strings.String_EnterTheVerificationCode.Substring(0, 63) + "...";
                    this.txtHeader.ToolTip = GalviRio.Properties.strings.String_EnterTheVerificationCode;
                }
                else
                {
                    this.txtHeader.Text = GalviRio.Properties.strings.String_EnterTheVerificationCode;
                }
                this.txtMobileCode.Visibility = Visibility.Visible;
                // SMS accounts get the button that switches delivery to email.
                this.btnCodeReceiveEmail.Visibility = Visibility.Visible;
            }
            this.btnVerify.Visibility = System.Windows.Visibility.Visible;

            
            // Type strings are compared case-insensitively; any other value leaves the channel
            // empty until a channel button sets it.
            if (strUser2FAType.ToLower() == "2fa email enabled")
            {
                userChosedTwoFAType = "email";
            }
            else if (strUser2FAType.ToLower() == "2fa sms enabled")
            {
                userChosedTwoFAType = "sms";
            }
        }

        /// <summary>
        /// Decrements first and then renders, so a count of 300 shows "04:59" on the first tick. 65
        /// seconds left renders as minutes 1 and seconds 5, shown as "01:05".
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                timerset--;
                int minutes = timerset / 60;
                int seconds = timerset % 60;
                string timeField = minutes.ToString("00") + ":" + seconds.ToString("00");
                txtTime.Text = timeField;

                // At zero the code box is disabled and cleared and the expired border replaces the
                // code area; the verify button is swapped for its disabled twin.
                if (timerset == 0)
                {
                    timer.Stop();

                    pwOTPBox.IsEnabled = false;
                    pwOTPBox.Clear();
                    pwOTPBox.Tag = GalviRio.Properties.strings.String_EnterCode;
                    lblErrorMsg.Content = string.Empty;
                    lblErrorMsg.Visibility = Visibility.Collapsed;
                    lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                    brdCodeExpired.Visibility = System.Windows.Visibility.Visible;
                    btnDisableVerify.Visibility = System.Windows.Visibility.Visible;
                    btnVerify.Visibility = System.Windows.Visibility.Collapsed;
                    brdCode.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception)
            { }


        }



        /// <summary>
        /// Returns to the login screen. The countdown is stopped first so it does not keep ticking
        /// behind the next control.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            StopTimer();
            // A password under 50 characters is passed back so the login form can be refilled;
            // otherwise the login screen opens with no credentials.
            if (strLoginPassword.Length < 50)
            {
                List<string> lstCredentials = new List<string> { "Credentials", strLoginUsername, strLoginPassword };
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, lstCredentials, byMsg: true);
                RemotePCMainUI.GetInstance.SetHelpIconContent(null);
            }
            else
            {
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, byMsg: true);
                RemotePCMainUI.GetInstance.SetHelpIconContent(null);
            }
        }

        /// <summary>
        /// Safe to call when the timer is null or already stopped; errors are swallowed.
        /// </summary>
        private void StopTimer()
        {
            try
            {
                if (timer != null)
                    if (timer.IsEnabled)
                        timer.Stop();
            }
            catch (Exception)
            {
            }

        }



        /// <summary>
        /// The network check comes first; when it reports no connection, nothing else on the screen
        /// changes.
        /// </summary>
        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
            {
                return;
            }

            lblErrorMsg.Content = string.Empty;
            lblErrorMsg.Visibility = Visibility.Collapsed;
            lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
            // Validation shows its own error message, so the else branch below only resets the
            // cursor and repeats the empty-code message.
            if (InputValidationOTPText())
            {
                pwOTPBox.Focus();
                string response = string.Empty;
                string WebURL = string.Empty;
                string WebException = string.Empty;
                string WebURLReq = string.Empty;
                bool bAPIParseResult = false;
                // Any type other than email 2FA is sent as "sms", even when the account type
                // string matched neither.
                string type = strUser2FAType.ToLower() == "2fa email enabled" ? "email" : "sms";

                using (WEBAPI webAPI = new WEBAPI())
                {
                    // Verify requests carry the typed code, the VERIFY code and an empty resend
                    // channel.
                    WebURLReq = webAPI.GetPostData(this.strSystemMacID, this.strLoginUsername, this.strLoginPassword, VERIFY_REQUEST, type, VERIFY, pwOTPBox.Password, "", strSSOuser);
                    if (webAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TwoFAVerification), WebURLReq, ref WebURL, ref WebException))
                    {
                        Parse2FAURLResponse(WebURL, ref bAPIParseResult);
                        // For SSO users this write happens after the parse, so on this path it is
                        // the last write to that key.
                        if (strSSOuser == "true")
                        {
                            ConfigurationIniFile.GetInstance.Write("IsSSOuser", "true", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        }
                        // A parsed response means the server answered with a message; the wait
                        // cursor stays while the login success thread runs.
                        if (bAPIParseResult)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            RemotePCMainUI.GetInstance.SetHelpIconContent(null);
                        }
                        else
                        {
                            // Returning here skips clearing the box; the unauthorized branch of
                            // the parser has already emptied it and refocused it.
                            return;
                        }
                    }
                    else
                    {
                        // A transport-level failure leaves this screen for the login screen.
                        Parse2FAWebExceptionResponse(WebException);
                    }
                }
                pwOTPBox.Password = string.Empty;
                pwOTPBox.Tag = GalviRio.Properties.strings.String_EnterCode;

            }
            else
            {
                lblErrorMsg.Visibility = Visibility.Visible;
                lblErrorMsg.Content = GalviRio.Properties.strings.String_EnterVerficationCode;
                lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                RemotePCMainUI.GetInstance.ClearCursor();
            }

        }

        /// <summary>
        /// Only text on the clipboard is pasted; clearing Tag removes the placeholder first.
        /// </summary>
        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Clipboard.ContainsText())
            {
                this.pwOTPBox.Tag = "";
                this.pwOTPBox.Paste();
            }
        }

        /// <summary>
        /// Runs before the key reaches the password box, so handled keys never change its content.
        /// </summary>
        private void otpBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
            }
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                // After a delete with 0 or 1 characters left, the box will be empty, so the
                // placeholder comes back.
                if (pwOTPBox.Password.Length == 0 || pwOTPBox.Password.Length == 1)
                {
                    pwOTPBox.Tag = GalviRio.Properties.strings.String_EnterCode;
                }
                // Delete and Backspace return here without setting Handled, so the box still
                // performs the deletion.
                return;
            }

            if (e.Key == Key.Space)
            {
                // Spaces are blocked from the code.
                e.Handled = true;
            }
            else
            {
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    ctrlPress = true;
                }
                else if (ctrlPress && (e.Key == Key.V))
                {
                    pwOTPBox.Tag = "";
                    ctrlPress = false;
                }
                //handle ctrl c, ctrl x
                else if ((pwOTPBox.Visibility == Visibility.Visible && e.Key == Key.C &&
                         Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || (e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))))
                {
                    // The copy warning popup is shown only when the box holds non-blank text; the
                    // key is blocked either way.
                    if (!string.IsNullOrEmpty(pwOTPBox.Password.Trim()))
                    {
                        CopyErrorPopup.IsOpen = true;
                    }
                    e.Handled = true;

                }

                else ctrlPress = false;
            }
        }

        /// <summary>
        /// Typed text is accepted when it contains at least one digit; for single keystrokes that
        /// means only digits get through.
        /// </summary>
        private void otpBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[0-9]+");
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            else
            {
                pwOTPBox.Tag = "";
            }
        }

        /// <summary>
        /// Keeps the plain-text box in step with the password box so the show-code toggle can swap
        /// between them without losing input.
        /// </summary>
        private void pwOTPBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwOTPBoxShow.Text = pwOTPBox.Password;
        }

        /// <summary>
        /// Puts focus and the caret at the end of whichever box is visible.
        /// </summary>
        private void BtnOTPBoxPasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (pwOTPBoxShow.Visibility == Visibility.Visible)
            {
                pwOTPBoxShow.Focus();
                pwOTPBoxShow.Select(pwOTPBoxShow.Text.Length, 0);
            }
            else
            {
                pwOTPBox.Focus();
                // PasswordBox has no public Select, so the non-public Select(start, length) is
                // found by reflection and called to move the caret to the end.
                System.Reflection.MethodInfo selectAllMethod = pwOTPBox.GetType().GetMethod("Select",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                selectAllMethod.Invoke(pwOTPBox, new object[] { pwOTPBox.Password.Length, 0 }); 
            }
        }
        private void ContactSupport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the support URL with the system's default handler; failures are only
                // logged.
                System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ContactSupportPage));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ while opening support url [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Resends through the channel last chosen, not necessarily the account's default.
        /// </summary>
        private void btnResend_Click(object sender, RoutedEventArgs e)
        {
            SendTwoFAVerificationCode(userChosedTwoFAType);
        }

        /// <summary>
        /// Switches delivery to SMS. The visible label and the resend channel change together
        /// before the request.
        /// </summary>
        private void btnCodeReceiveMobile_Click(object sender, RoutedEventArgs e)
        {
            txtMobileCode.Visibility = System.Windows.Visibility.Visible;
            txtEmailCode.Visibility = System.Windows.Visibility.Collapsed;
            btnCodeReceiveMobile.Visibility = System.Windows.Visibility.Collapsed;
            userChosedTwoFAType = "sms";
            SendTwoFAVerificationCode(userChosedTwoFAType);
        }

        /// <summary>
        /// Switches delivery to email, mirroring the SMS handler.
        /// </summary>
        private void btnCodeReceiveEmail_Click(object sender, RoutedEventArgs e)
        {
            btnCodeReceiveEmail.Visibility = System.Windows.Visibility.Collapsed;
            txtMobileCode.Visibility = System.Windows.Visibility.Collapsed;
            txtEmailCode.Visibility = System.Windows.Visibility.Visible;
            userChosedTwoFAType = "email";
            SendTwoFAVerificationCode(userChosedTwoFAType);
        }
        /// <summary>
        /// The border and the button both call the same path, so resending after expiry acts the
        /// same whichever is clicked.
        /// </summary>
        private void brdCodeExpired_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResendCodeAfterExpired();
        }

        private void btnCodeExpired_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            ResendCodeAfterExpired();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; the flag keeps the
            // Tick handler from being attached and the timer from restarting.
            if (IsWindowLoaded == false)
            {
                //timer 
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += Timer_Tick;
                timer.Start();
                //Focus 
                Keyboard.Focus(pwOTPBox);
                pwOTPBox.Focus();
                IsWindowLoaded = true;
            }
            else
            {
                Keyboard.Focus(pwOTPBox);
                pwOTPBox.Focus();
            }
        }
        #region FUNCTIONS

        /// <summary>
        /// Set on the first Loaded event and never cleared.
        /// </summary>
        private bool IsWindowLoaded = false;

        /// <summary>
        /// Returns true for non-blank input of at least 2 characters that passes the regex check.
        /// On failure it shows a red message and arms the ten-second reset timer.
        /// </summary>
        private bool InputValidationOTPText()
        {
            // Focus moves to the verify button first; the caller then moves it back to the code
            // box.
            btnVerify.Focus();

            if (!string.IsNullOrWhiteSpace(pwOTPBox.Password))
            {
                Regex rgx = new Regex("[^0-9]+");
                Match match = rgx.Match(pwOTPBox.Password);
                // A single-character code, such as "7", fails here even though it is numeric.
                if (pwOTPBox.Password.Length < 2 || match != rgx.Match(pwOTPBox.Password))
                {
                    lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                    lblErrorMsg.Content = GalviRio.Properties.strings.String_EnterValidVerificationCode;
                    lblErrorMsg.Visibility = Visibility.Visible;
                    if (ResetTexttimer == null)
                    {
                        ResetTexttimer = new DispatcherTimer();
                    }
                    ResetTexttimer.Interval = TimeSpan.FromSeconds(10);
                    ResetTexttimer.IsEnabled = true;
                    ResetTexttimer.Tick += ResetTextInUI;

                    return false;
                }

                return true;

            }
            else
            {
                lblErrorMsg.Visibility = Visibility.Visible;
                lblErrorMsg.Content = GalviRio.Properties.strings.String_EnterVerficationCode;
                lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                if (ResetTexttimer == null)
                {
                    ResetTexttimer = new DispatcherTimer();
                }
                ResetTexttimer.Interval = TimeSpan.FromSeconds(10);
                ResetTexttimer.IsEnabled = true;
                ResetTexttimer.Tick += ResetTextInUI;
                return false;
            }
        }

        /// <summary>
        /// Fills bAPIParseResult through ref: it stays false for "unauthorized" status, null inner
        /// messages and exceptions, and becomes true whenever the inner message parses, whatever
        /// its description.
        /// </summary>
        private void Parse2FAURLResponse(string response, ref bool bAPIParseResult)
        {
            try
            {
                TWOFAResult paramsObj = JsonConvert.DeserializeObject<TWOFAResult>(response);
                // Status is matched case-insensitively; "unauthorized" means the code was
                // rejected, so the box is cleared and refocused for another try.
                if (paramsObj.status.ToLower() == "unauthorized")
                {
                    this.pwOTPBox.Password = string.Empty;
                    this.lblErrorMsg.Visibility = Visibility.Visible;
                    this.lblErrorMsg.Content = GalviRio.Properties.strings.String_EnterValidVerificationCode;
                    if (ResetTexttimer == null)
                    {
                        ResetTexttimer = new DispatcherTimer();
                    }
                    ResetTexttimer.Interval = TimeSpan.FromSeconds(10);
                    ResetTexttimer.IsEnabled = true;
                    ResetTexttimer.Tick += ResetTextInUI;
                    lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                    Keyboard.Focus(pwOTPBox);
                    this.pwOTPBox.Focus();
                }
                else
                {
                    LoginAPIMessageClass messageObj = null;
                    // The message field holds a second JSON document and is deserialized on its
                    // own into the login result type.
                    messageObj = JsonConvert.DeserializeObject<LoginAPIMessageClass>(paramsObj.message);

                    if (messageObj != null)
                    {
                        bAPIParseResult = true;
                        if (messageObj.desc == "success" && messageObj.error == 0)
                        {

                            // On success the main window checks the user, stores the login result
                            // in the INI file and runs the login completion on a separate thread.
                            RemotePCMainUI.GetInstance.ValidateCurrentUserSameAsPrevious(messageObj.username);
                            RemotePCMainUI.GetInstance.UpdateLoginResultToINI(messageObj);
                            ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.LoginSuccess, ref RemotePCMainUI.GetInstance.objListOfThreads.LoginSucessThread, false);
                            if (strSSOuser == "true")
                            {
                                // The SSO flag for the desktop-click user is written as "false"
                                // inside the success path.
                                ConfigurationIniFile.GetInstance.Write("IsSSOuser", "false", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            }

                        }
                        else if ((messageObj.desc == "Resent the email passcode" && messageObj.error == 0)
                            || (messageObj.desc == "Resent the sms passcode" && messageObj.error == 0))
                        {
                            lblErrorMsg.Content = GalviRio.Properties.strings.String_VeriSuccessfully;
                            lblErrorMsg.Foreground = new SolidColorBrush(Colors.Green);
                            lblErrorMsg.Visibility = Visibility.Visible;
                            if (ResetTexttimer == null)
                            {
                                ResetTexttimer = new DispatcherTimer();
                            }
                            ResetTexttimer.Interval = TimeSpan.FromSeconds(10);
                            ResetTexttimer.IsEnabled = true;
                            ResetTexttimer.Tick += ResetTextInUI;

                        }
                        else if ((messageObj.desc == "sms passcode resend failed"))
                        {
                            this.lblErrorMsg.Visibility = Visibility.Visible;
                            this.lblErrorMsg.Content = GalviRio.Properties.strings.Strings_CodeSendFailed;
                            lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PGTDResponse [" + ex.ToString() + "]");
            }
        }

        private void Parse2FAWebExceptionResponse(string WebException)
        {

            // One exact error text returns to login with a "2fa" tagged message; every other
            // failure returns to login with no message.
            if (WebException == "2FA not enabled for this account")
            {
                List<string> msg = new List<string>()
                    {
                        "2fa",
                        "Two Factor Authentication is not enabled for this account"
                    };
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, msg, byMsg: true);
                RemotePCMainUI.GetInstance.SetHelpIconContent(null);
            }
            else
            {
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, byMsg: true);
                RemotePCMainUI.GetInstance.SetHelpIconContent(null);
            }


        }

        /// <summary>
        /// Runs once per arming: it stops its own timer, then hides and empties the label and
        /// resets the colour to red.
        /// </summary>
        private void ResetTextInUI(object sender, EventArgs e)
        {
            ResetTexttimer.Stop();
            lblErrorMsg.Visibility = Visibility.Collapsed;
            lblErrorMsg.Content = string.Empty;
            lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// The UI is reset to the entry state before the request, so a failed request leaves the
        /// countdown running while entry is enabled again.
        /// </summary>
        private void SendTwoFAVerificationCode(string twoFAType)
        {
            pwOTPBoxShow.Clear();
            pwOTPBox.Clear();
            pwOTPBox.IsEnabled = true;
            this.lblErrorMsg.Visibility = Visibility.Collapsed;
            this.lblErrorMsg.Content = string.Empty;
            this.lblErrorMsg.Foreground = new SolidColorBrush(Colors.Red);
            btnDisableVerify.Visibility = System.Windows.Visibility.Collapsed;
            btnVerify.Visibility = System.Windows.Visibility.Visible;
            brdCodeExpired.Visibility = System.Windows.Visibility.Collapsed;
            brdCode.Visibility = System.Windows.Visibility.Visible;

            if (!CallTWOFAAPI(twoFAType))
            {
                return;
            }

            timer.Stop();
            // SetTimer + 1 followed by an immediate tick shows the full time at once: 301 becomes
            // 300, displayed as "05:00".
            timerset = SetTimer + 1;
            timer.Start();
            Timer_Tick(null, null);
            Keyboard.Focus(pwOTPBox);
            pwOTPBox.Focus();
        }

        /// <summary>
        /// The account's 2FA type goes in as the type, and the requested delivery channel goes
        /// separately as the resend channel.
        /// </summary>
        private bool CallTWOFAAPI(string twoFAResendType)
        {
            string type = string.Empty;

            if (strUser2FAType.ToLower() == "2fa email enabled")
            {
                type = "email";
            }
            else if (strUser2FAType.ToLower() == "2fa sms enabled")
            {
                type = "sms";
            }
            // Returned as is, so a transport failure, which navigates away, also reports false to
            // the caller.
            bool bAPIParseResult = false;
            using (WEBAPI webAPI = new WEBAPI())
            {
                string response = string.Empty;
                string WebException = string.Empty;
                // The current box contents are sent as well; SendTwoFAVerificationCode has just
                // cleared them.
                string WebURLReq = webAPI.GetPostData(this.strSystemMacID, this.strLoginUsername, this.strLoginPassword, RESEND_REQUEST, type, RESEND, pwOTPBox.Password, twoFAResendType, strSSOuser);
                if (webAPI.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.TwoFAVerification), WebURLReq, ref response, ref WebException))
                {
                    Parse2FAURLResponse(response, ref bAPIParseResult);
                }
                else
                {
                    Parse2FAWebExceptionResponse(WebException);
                }
            }

            return bAPIParseResult;
        }

        /// <summary>
        /// Uses the account's 2FA type rather than the channel last chosen, and falls back to
        /// "email" when the type string matches neither.
        /// </summary>
        private void ResendCodeAfterExpired()
        {
            string type = "email";
            if (strUser2FAType.ToLower() == "2fa email enabled")
            {
                type = "email";
            }
            else if (strUser2FAType.ToLower() == "2fa sms enabled")
            {
                type = "sms";
            }

            SendTwoFAVerificationCode(type);
        }
        #endregion
        #endregion
    }
}
