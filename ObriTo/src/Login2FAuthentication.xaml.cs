/*
 * Runs a two-step verification dialog that takes a numeric code sent by email or SMS, posts verify
 * or resend requests to a web service, and reports the outcome to the rest of the app through
 * App.sRetun2FA and App.oReturn2FA. The constructor stores the login and proxy values, then
 * Change2FAPopupUI lays out the prompt for the chosen channel and starts a one-second
 * DispatcherTimer that drives FiveMinTimer, which counts down the code's lifetime and, at zero,
 * locks the input and offers a resend. Every verify and resend action goes through
 * HttpWebResponseHandler, which makes a synchronous HTTP call on the UI thread. Depending on the
 * server's status and error text, it shows a message, restarts the countdown, or sets a result and
 * closes the window. Window_Closed fills in a close result when none was set, comparing against
 * the value captured at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ObriTo.Common;
using ObriTo.Properties;

namespace ObriTo
{
	/// <summary>
	/// Interaction logic for Login2FAuthentication.xaml
	/// </summary>
	public partial class Login2FAuthentication : Window
	{
		private const string HelpTool_Link = "https://www.service.example/faq_security.htm#2fa1";
		string sMacID = string.Empty;

		string sUserName = string.Empty;

		string sPassword = string.Empty;

		string sProxyName = string.Empty;

		string sProxyPassword = string.Empty;

		private double leftprev;

		private double topprev;

		private const int VERIFY = 1;

		private const int RESEND = 2;

		/// <summary>
		/// Countdown state shared by FiveMinTimer and every place that restarts the timer. Each
		/// restart sets these three back to 290, 0 and 5 together, so all copies of that reset must
		/// stay in step.
		/// </summary>
		private int SecondsTick = 0;

		/// <summary>
		/// Counts down by one on each tick except the tick that rolls the seconds over, so it loses
		/// 58 per displayed minute; 290 is five such minutes, and the countdown expires once it
		/// reaches 0.
		/// </summary>
		private int FiveMinTick = 290;

		private int MuinitsTick = 5;

		/// <summary>
		/// Milliseconds, applied to HttpWebRequest.Timeout, which bounds both getting the request
		/// stream and getting the response.
		/// </summary>
		private const int HTTPTIMEOUT = 12000;
		/// <summary>
		/// Set true only when the countdown has run out; Send_via_email reads it to decide whether
		/// the code-entry controls must be re-enabled and the timer restarted.
		/// </summary>
		private bool IsTimerStop = false;

		private string s2FAType = string.Empty;

		private string MaskEmail = string.Empty;

		private string MaskPhoneNo = string.Empty;

		private ServerCommunicator CommunicatorObj;

		private const string Authentication2FA_Post = "https://web1.service.example/app/api/login/v3/validateLogin";
		private const string AuthenticationSSO2FA_Post = "https://web1.service.example/app/api/login/v1/twofa";

		private const string AUTHENTICATION = "TRUSTED_2FA";

		private const string RESEND_REQUEST = "2FA_RESEND";

		private const string VERIFY_REQUEST = "2FA_VERIFY";
		private const string REGISTER = "REGISTER";

		private bool ctrlPress = false;
		/// <summary>
		/// Once the user switches an SMS login to email, this stays true for the life of the
		/// window, so later resends go by email and expiry no longer re-shows Receive_verification.
		/// </summary>
		private bool sendVieEmail = false;

		private bool bSSO2FALogin = false;
		/// <summary>
		/// Snapshot of App.sRetun2FA at construction, compared in Window_Closed to tell whether
		/// this window set a result of its own.
		/// </summary>
		private string initialRetun2FA = null;

		private DispatcherTimer FromSeconds_timer2FA;

		private DispatcherTimer FromMinutes_timer2FA;
		/// <summary>
		/// Shape of an error body from the service; only the first entry's description in errors is
		/// read, as the error code that selects the branch in the WebException handler.
		/// </summary>
		public class RootObject
		{

			public string status { get; set; }
			public int code { get; set; }

			public int errorsCount { get; set; }
			public List<Error> errors { get; set; }
		}

		public class Error
		{
			public string description { get; set; }
		}
		public Login2FAuthentication(string MacID,string UserName, string Password, string ProxyName, string ProxyPassword, string s2FA_Type, string Mask_Email, string Mask_PhoneNo, bool bSSOLogin)
		{
            // RenderOptions.ProcessRenderMode is process-wide, so this switches every window in
            // the app to software rendering, not just this one.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            this.InitializeComponent();
            SourceInitialized += WindowIconHelper.RemoveIcon;

            sMacID = MacID;
            sUserName = UserName;
            sPassword = Password;
            sProxyName = ProxyName;
            sProxyPassword = ProxyPassword;
            s2FAType = s2FA_Type;
            MaskEmail = Mask_Email;
            MaskPhoneNo = Mask_PhoneNo;
            bSSO2FALogin = bSSOLogin;
            // Must be read before any request is sent, because HttpWebResponseHandler may
            // overwrite App.sRetun2FA.
            initialRetun2FA = App.sRetun2FA;
			CommunicatorObj = new ServerCommunicator();
			Change2FAPopupUI(s2FA_Type, MaskEmail, MaskPhoneNo);
		}
		/// <summary>
		/// Sets the heading and the masked destination for the channel, then restarts the expiry
		/// countdown. If s2FA_Type matches neither string, the texts are left as they are, but the
		/// timer still starts.
		/// </summary>
		private void Change2FAPopupUI(string s2FA_Type, string Mask_Email, string Mask_PhoneNo)
		{
			if (s2FA_Type == "2fa email enabled")
			{
				// Headings over 66 characters are cut to 63 plus "..." (66 in all), with the full
				// text kept in the tooltip.
				if(strings.String_EnterTheError.Length > 66)
                {
                    headerContent_Text1.Text = strings.String_EnterTheError.Substring(0,63)+"...";
                    headerContent_Text1.ToolTip = strings.String_EnterTheError;
                }
                else
                {
                    headerContent_Text1.Text = strings.String_EnterTheError;
                }  
				// Same trimming for the resend label: over 45 characters becomes the first 43 plus
				// "...", and the tooltip keeps the original text.
				if (resendCodeLabel.Text.Length > 45)
                {
					resendCodeLabel.ToolTip = resendCodeLabel.Text;
					resendCodeLabel.Text = resendCodeLabel.Text.Substring(0, 43) + "...";
				}
                else
                {
                    resendCodeLabel.Text = resendCodeLabel.Text;
                }
                // Masks of 52 characters or more keep only their last 52, so a 60-character mask
                // drops its first 8. The substring is taken from the MaskEmail field, which holds
                // the same value as the parameter for every shown caller.
                if (Mask_Email.Length < 52)
				{
					headerContent_Text2.Text = Mask_Email;
				}
				else
				{
					string cropped_email = string.Empty;
					cropped_email = MaskEmail.Substring(MaskEmail.Length - 52);
					RPCSuiteLog.WriteLogFile("cropped email:" + cropped_email.ToString());
					headerContent_Text2.Text = cropped_email;
				}
				Receive_verification.Visibility = Visibility.Hidden;
			}
			else if (s2FA_Type == "2fa sms enabled")
			{
				if (strings.String_EnterTheError1.Length > 66)
				{
					headerContent_Text1.Text = strings.String_EnterTheError1.Substring(0, 63) + "...";
					headerContent_Text1.ToolTip = strings.String_EnterTheError1;
				}
				else
				{
					headerContent_Text1.Text = strings.String_EnterTheError1;
				}
				headerContent_Text2.Text = Mask_PhoneNo;
                if (resendCodeLabel.Text.Length > 45)
                {
                    resendCodeLabel.ToolTip = resendCodeLabel.Text;
                    resendCodeLabel.Text = resendCodeLabel.Text.Substring(0, 43) + "...";
                }
                else
                {
                    resendCodeLabel.Text = resendCodeLabel.Text;
                }
                Receive_verification.Visibility = Visibility.Visible;
			}
			FiveMinTick = 290;
			SecondsTick = 0;
			MuinitsTick = 5;

			// Stopping the old timer before replacing it keeps two timers from ticking
			// FiveMinTimer at once and counting down twice as fast.
			if (FromMinutes_timer2FA != null) { FromMinutes_timer2FA.Stop(); }
			Timer_Lable.Visibility = Visibility.Visible;
			FromMinutes_timer2FA = new DispatcherTimer();
			FromMinutes_timer2FA.Tick += delegate (object senderAr, EventArgs eAr)
			{
				FiveMinTimer();
			};
			FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
			FromMinutes_timer2FA.Start();
		}

		/// <summary>
		/// Runs once a second. Example from a fresh start (290, 0, 5): the first tick sees seconds
		/// "00", drops minutes to 4 and shows 04:59, then sets seconds to 58 without decrementing
		/// FiveMinTick. The next 58 ticks show 04:58 down to 04:01, each taking one off both
		/// counters (290 to 232). Each later minute repeats this, so FiveMinTick hits 0 after 04 to
		/// 00 have each shown, about 296 ticks in all.
		/// </summary>
		private void FiveMinTimer()
		{
			IsTimerStop = false;
			string Minits = string.Empty;
			string Seconds = SecondsTick < 10 ? "0" + SecondsTick.ToString() : SecondsTick.ToString();

			if (Seconds == "00")
			{
				MuinitsTick--;
				// After the last minute, minutes go to -1 here and are wrapped back to 5, then to
				// 4 below, so the final tick briefly shows 04:59 before the label is hidden.
				if (MuinitsTick < 0)
				{
					MuinitsTick = 5;
				}
				if (MuinitsTick == 5 && SecondsTick >= 0) { MuinitsTick = 4; }
				Minits = "0" + MuinitsTick.ToString() + ":59";
			}
			else
			{
				if (MuinitsTick == 5 && SecondsTick >= 0) { MuinitsTick = 4; }
				Minits = "0" + MuinitsTick.ToString() + ":" + Seconds;
			}
			Timer_Lable.Text = strings.String_VerifyCodeExpireIn + Minits + strings.String_Minutes;
			// Expiry: the timer stops, code entry is disabled and Resend Now is shown.
			if (FiveMinTick == 0)
			{
				FromMinutes_timer2FA.Stop();
				IsTimerStop = true;
				// The grey styling is applied unless both 2FA-disabled panels are visible, which
				// is the state the BAD_REQUEST branch sets.
				if (error2fa2Dis.Visibility != Visibility.Visible || error2fa1Dis.Visibility != Visibility.Visible)
				{
					EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 246, 246, 246));
					ResendCode_Lable.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 170, 170));
					EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 234, 234, 234));
					ForgotPasswordButton.Visibility = Visibility.Visible;
				}
				
				if (s2FAType == "2fa email enabled")
				{
					Receive_verification.Visibility = Visibility.Hidden;
				}
				else if (s2FAType == "2fa sms enabled")
				{
					if(!sendVieEmail)
						Receive_verification.Visibility = Visibility.Visible;
				}
				if (error2fa2Dis.Visibility == Visibility.Visible || error2fa1Dis.Visibility == Visibility.Visible)
				{
					ResendCode1_Lable.Visibility = Visibility.Visible;
				}
				Verify_Lable.Visibility = Visibility.Visible;
				ResendNow_Button.Visibility = Visibility.Visible;
				Timer_Lable.Visibility = Visibility.Hidden;
				verify2fa.Visibility = Visibility.Hidden;
				verify2fa.IsHitTestVisible = false;
				otp2fav.IsEnabled = false;
			}
			if (SecondsTick == 0)
			{
				// The seconds counter reloads to 58, not 59, because this tick stands for the :59
				// already shown; skipping the FiveMinTick decrement here is what makes a minute
				// cost 58.
				SecondsTick = 58;
			}
			else
			{
				SecondsTick--;
				FiveMinTick--;
			}
		}
		/// <summary>
		/// Resend Now after expiry: restores the active entry styling, clears and refocuses the
		/// code box, restarts the countdown, then requests a new code on the current channel.
		/// </summary>
		private void Expierd_resend_now(object sender, RoutedEventArgs e)
		{
			EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 253, 225));
			ResendCode_Lable.Foreground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
			EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 242, 240, 211));
			verify2fa.Visibility = Visibility.Visible;
			Timer_Lable.Visibility = Visibility.Visible;
			ResendCode_Lable.Visibility = Visibility.Visible;
			ForgotPasswordButton.Visibility = Visibility.Visible;
			ResendNow_Button.Visibility = Visibility.Hidden;
			ResendCode1_Lable.Visibility = Visibility.Hidden;
			Verify_Lable.Visibility = Visibility.Hidden;
			verify2fa.IsHitTestVisible = true;
			otp2fav.IsEnabled = true;
			otp2fav.Password = "";
			otp2fav.Focus();
			FiveMinTick = 290;
			SecondsTick = 0;
			MuinitsTick = 5;
			if (FromMinutes_timer2FA != null) { FromMinutes_timer2FA.Stop(); }
			Timer_Lable.Visibility = Visibility.Visible;
			FromMinutes_timer2FA = new DispatcherTimer();
			FromMinutes_timer2FA.Tick += delegate (object senderAr, EventArgs eAr)
			{
				FiveMinTimer();
			};
			FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
			FromMinutes_timer2FA.Start();
			if (s2FAType == "2fa email enabled")
			{
				HttpWebResponseHandler(RESEND, string.Empty, "email");
			}
			else if (s2FAType == "2fa sms enabled")
			{
				// An SMS login that was switched to email keeps resending by email.
				if(!sendVieEmail)
				HttpWebResponseHandler(RESEND, string.Empty, "sms");
				else
				{
					HttpWebResponseHandler(RESEND, string.Empty, "email");
				}
			}
		}
		/// <summary>
		/// Moves the window back to leftprev/topprev whenever it returns to the Normal state.
		/// </summary>
		private void MainScreen_StateChanged(object sender, EventArgs e)
		{
			if (this.WindowState == System.Windows.WindowState.Normal)
			{
				this.Left = leftprev;
				this.Top = topprev;
			}
		}

		private void MainScreen_Activated(object sender, EventArgs e)
		{
			otp2fav.Focus();
		}

        /// <summary>
        /// Closing by Cancel records "CLOSE_2FA_WIN" and clears App.Login2FAVer before closing, so
        /// Window_Closed sees a changed value and leaves it.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            App.sRetun2FA = "CLOSE_2FA_WIN";
            App.Login2FAVer = null;
            this.Close();
        }
        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            App.sRetun2FA = "CLOSE_2FA_WIN";
            App.Login2FAVer = null;
            this.Close();
        }
        /// <summary>
        /// Returns false with no message when the password is null. A code shorter than two
        /// characters, or one that fails the regex comparison, shows the invalid-code message in
        /// red and returns false.
        /// </summary>
        private bool InputValidationOTPText()
        {
            if (otp2fav.Password == null)
            {
                return false;
            }
            else
            {
                Regex regxPass = new System.Text.RegularExpressions.Regex("[^0-9]+");
                Match Checkmatchpass = regxPass.Match(otp2fav.Password);
                if ((otp2fav.Password.Length < 2) || (Checkmatchpass != regxPass.Match(otp2fav.Password)))
                {
                    DisplayUItext(strings.String_EnterValidVerificationCode, 1);
                    return false;
                }
                return true;
            }
        }
		/// <summary>
		/// Shows a message for 10 seconds: colorcode 1 is red, and 2 is green and also restarts the
		/// expiry countdown (used after a successful resend). Any other value keeps the current
		/// brush. While the message shows, the Forgot and Resend controls and both 2FA-disabled
		/// panels are hidden.
		/// </summary>
		private void DisplayUItext(string strDisplaytext, int colorcode)
		{
			ForgotPasswordButton.Visibility = Visibility.Hidden;
			ResendCode_Lable.Visibility = Visibility.Hidden;
			ResendCode1_Lable.Visibility = Visibility.Hidden;
			ForgotPasswordButton.Visibility = Visibility.Hidden;
			error2fa1Dis.Visibility = Visibility.Hidden;
			error2fa2Dis.Visibility = Visibility.Hidden;
			if (colorcode == 1)//ERROR
			{
				this.errorText.Foreground = System.Windows.Media.Brushes.Red;
			}
			else if (colorcode == 2)//Success
			{
				this.errorText.Foreground = Brushes.Green;
				FiveMinTick = 290;
				SecondsTick = 0;
				MuinitsTick = 5;

				if (FromMinutes_timer2FA != null) { FromMinutes_timer2FA.Stop(); }
				ResendNow_Button.Visibility = Visibility.Hidden;
				Timer_Lable.Visibility = Visibility.Visible;
				FromMinutes_timer2FA = new DispatcherTimer();
				FromMinutes_timer2FA.Tick += delegate (object senderAr, EventArgs eAr)
				{
					FiveMinTimer();
				};
				FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
				FromMinutes_timer2FA.Start();
			}
			this.errorText.Visibility = Visibility.Visible;
			this.errorText.Content = strDisplaytext;
			// One seconds timer is reused. Each call sets the 10-second interval and enables it,
			// and ResetTextInUI stops it when it fires.
			if (this.FromSeconds_timer2FA == null)
			{
				this.FromSeconds_timer2FA = new DispatcherTimer();
			}

			this.FromSeconds_timer2FA.Interval = TimeSpan.FromSeconds(10.0);
			this.FromSeconds_timer2FA.IsEnabled = true;
			this.FromSeconds_timer2FA.Tick += new EventHandler(this.ResetTextInUI);
		}

		/// <summary>
		/// The request runs synchronously, so the box is cleared and its placeholder restored only
		/// after the server has answered or failed, whatever the outcome.
		/// </summary>
		private void Verify_Click(object sender, RoutedEventArgs e)
		{
			if (InputValidationOTPText() == true)
			{
				HttpWebResponseHandler(VERIFY, otp2fav.Password.ToString());
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			}
			otp2fav.Password = "";
			otp2fav.Tag = strings.String_EnterCode;
			App.Login2FAVer = null;
		}
		/// <summary>
		/// Re-enables code entry and asks for a new code without restarting the countdown; the
		/// countdown restarts through DisplayUItext only if the server reports the resend
		/// succeeded.
		/// </summary>
		private void Click_here_resend(object sender, RoutedEventArgs e)
		{
			otp2fav.Password = "";
			otp2fav.Tag = strings.String_EnterCode;
			Verify_Lable.Visibility = Visibility.Hidden;
			verify2fa.Visibility = Visibility.Visible;
			verify2fa.IsHitTestVisible = true;
			otp2fav.IsEnabled = true;
            otp2fav.Focus();
            EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 253, 225));
			EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 242, 240, 211));
			if (s2FAType == "2fa email enabled")
			{
				HttpWebResponseHandler(RESEND, string.Empty,"email");
			}
			else if (s2FAType == "2fa sms enabled")
			{
                if (!sendVieEmail)
                    HttpWebResponseHandler(RESEND, string.Empty, "sms");
                else
                {
                    HttpWebResponseHandler(RESEND, string.Empty, "email");
                }
            }
		}

        /// <summary>
        /// Switches delivery to email. If the code had already expired, the entry controls are
        /// first re-enabled as in Expierd_resend_now; then the layout changes to email mode, which
        /// also restarts the countdown, and an email resend is requested.
        /// </summary>
        private void Send_via_email(object sender, RoutedEventArgs e)
        {
            if (IsTimerStop)
            {
                EnterCode_Grid.Background = new SolidColorBrush(Color.FromArgb(255, 255, 253, 225));
                ResendCode_Lable.Foreground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
                EnterCode_Border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 242, 240, 211));
                verify2fa.Visibility = Visibility.Visible;
                Timer_Lable.Visibility = Visibility.Visible;
                ResendCode_Lable.Visibility = Visibility.Visible;
                ForgotPasswordButton.Visibility = Visibility.Visible;
                ResendNow_Button.Visibility = Visibility.Hidden;
                ResendCode1_Lable.Visibility = Visibility.Hidden;
                Verify_Lable.Visibility = Visibility.Hidden;
                verify2fa.IsHitTestVisible = true;
                otp2fav.IsEnabled = true;
                otp2fav.Password = "";
                FiveMinTick = 290;
                SecondsTick = 0;
                MuinitsTick = 5;
                if (FromMinutes_timer2FA != null) { FromMinutes_timer2FA.Stop(); }
                Timer_Lable.Visibility = Visibility.Visible;
                FromMinutes_timer2FA = new DispatcherTimer();
                FromMinutes_timer2FA.Tick += delegate (object senderAr, EventArgs eAr)
                {
                    FiveMinTimer();
                };
                FromMinutes_timer2FA.Interval = new TimeSpan(0, 0, 1);
                FromMinutes_timer2FA.Start();
            }
            sendVieEmail = true;
            otp2fav.Password = "";
            otp2fav.Tag = strings.String_EnterCode;
            Change2FAPopupUI("2fa email enabled", MaskEmail, MaskPhoneNo);
            HttpWebResponseHandler(RESEND, string.Empty, "email");
        }

        /// <summary>
        /// Fired 10 seconds after DisplayUItext. It hides the message and brings back Forgot and
        /// Resend, unless a 2FA-disabled panel is showing.
        /// </summary>
        private void ResetTextInUI(object sender, EventArgs e)
		{
			this.FromSeconds_timer2FA.Stop();
			this.errorText.Visibility = Visibility.Hidden;
			if (!(error2fa1Dis.Visibility == Visibility.Visible || error2fa2Dis.Visibility == Visibility.Visible))
			{
				ForgotPasswordButton.Visibility = Visibility.Visible;
				ResendCode_Lable.Visibility = Visibility.Visible;
			}
		}
		/// <summary>
		/// Certificate validation hadles
		/// </summary>
		/// <returns></returns>
		public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Only a chain with no policy errors is accepted. Any error marks App.bCertfailed,
			// signals the named global event "Global\LogoutforcertError", and refuses the
			// connection, so the request fails with a WebException.
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}
			else
			{
				App.bCertfailed = true;
				RPCSuiteLog.WriteLogFile("Certificate validation error - Login 2FA");
				try
				{
					// Opens or creates the named manual-reset event and sets it, so another
					// process or thread waiting on that name is released. A failure to open or set
					// the event is only logged.
					System.Threading.EventWaitHandle e = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\LogoutforcertError");
					e.Set();
				}
				catch (Exception e1)
				{
					RPCSuiteLog.WriteLogFile(" E @ ValidateSC [" + e1.ToString() + "]");
				}
				return false;
			}
		}

		/// <summary>
		/// Builds the request body, posts it, and acts on the JSON reply. iVerfy selects VERIFY or
		/// RESEND, and sResend_type is sent only with RESEND. The return value is true on many
		/// handled failures too, and no shown caller reads it.
		/// </summary>
		private bool HttpWebResponseHandler(int iVerfy, string sPasscode, string sResend_type = "")
		{
			otp2fav.Focus();
			string Result = string.Empty;
			string hashedpassword = string.Empty;
			// The body comes from the CommunicatorObj method matching the login kind. The channel
			// argument is "email" for email mode and "sms" otherwise, and hashedpassword is always
			// passed empty.
			if (!bSSO2FALogin)
			{
				if (iVerfy == VERIFY)
				{
					Result = CommunicatorObj.GetAESGCMEncryption(sMacID, sUserName, sPassword, hashedpassword, VERIFY_REQUEST, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, "");
				}
				else if (iVerfy == RESEND)
				{
					Result = CommunicatorObj.GetAESGCMEncryption(sMacID, sUserName, sPassword, hashedpassword, RESEND_REQUEST, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, sResend_type);
				}
			}
			else
			{
				if (iVerfy == VERIFY)
				{
					Result = CommunicatorObj.GetAESGCMEncryptionForSSO(sMacID, sUserName, sPassword, hashedpassword, VERIFY_REQUEST, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, "");
				}
				else if (iVerfy == RESEND)
				{
					Result = CommunicatorObj.GetAESGCMEncryptionForSSO(sMacID, sUserName, sPassword, hashedpassword, RESEND_REQUEST, s2FAType == "2fa email enabled" ? "email" : "sms", iVerfy, sPasscode, sResend_type);
				}
			}
			
			try
			{
				try
				{
					// ServicePointManager's callback is process-wide, so this validation applies
					// to every HttpWebRequest made after this point, not only this one.
					ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
				}
				catch
				{
				}
				
				System.Net.HttpWebRequest TrustedrequestObj = (HttpWebRequest)WebRequest.Create(AuthenticationSSO2FA_Post);
				TrustedrequestObj.Timeout = HTTPTIMEOUT;
				TrustedrequestObj.Method = "POST";
				// Keeps the request's default proxy and only attaches the proxy credentials given
				// to the constructor.
				IWebProxy proxy = TrustedrequestObj.Proxy;
				proxy.Credentials = new NetworkCredential(sProxyName, sProxyPassword);
				TrustedrequestObj.Proxy = proxy;
				// ContentLength is set from the ASCII byte count, so it matches exactly the bytes
				// written to the request stream below.
				byte[] a = System.Text.Encoding.ASCII.GetBytes(Result);
				TrustedrequestObj.ContentType = "application/x-www-form-urlencoded";
				TrustedrequestObj.ContentLength = a.Length;
				TrustedrequestObj.UserAgent = CommunicatorObj.AGENT + App.Version;
				Stream requestStream = TrustedrequestObj.GetRequestStream();
				requestStream.Write(a, 0, a.Length);
				requestStream.Close();
				using (HttpWebResponse TrustedresponseObj = (HttpWebResponse)TrustedrequestObj.GetResponse())
				{
					// A non-OK status is logged and recorded as "NO INTERNET" in App.sRetun2FA,
					// but the body is still read and parsed below.
					if (TrustedresponseObj == null || TrustedresponseObj.StatusCode != HttpStatusCode.OK)
					{
						if (TrustedresponseObj != null)
							RPCSuiteLog.WriteLogFile("NO INTERNET: URL status code - " + TrustedresponseObj.StatusCode);
						else
						{
							RPCSuiteLog.WriteLogFile("NO INTERNET: response null");
						}
						App.sRetun2FA = "NO INTERNET";
					}
					var receiveStream = TrustedresponseObj.GetResponseStream();
					String TrustResultResponse = new StreamReader(receiveStream).ReadToEnd();

					JavaScriptSerializer jsSerializer1 = new JavaScriptSerializer();
					jsSerializer1.MaxJsonLength = Int32.MaxValue;

					var dictionary1 = jsSerializer1.DeserializeObject(TrustResultResponse) as Dictionary<String, Object>;
					Object statusText = new Object();
					string sStatus = string.Empty;
					// A reply with no "status" field leaves sStatus empty, matches no case, and
					// ends in return true with no UI change.
					if (dictionary1.TryGetValue("status", out statusText))
					{
						sStatus = statusText.ToString();
					}
					switch (sStatus)
					{
						case "UNAUTHORIZED":
							{
								DisplayUItext(strings.String_EnterValidVerificationCode, 1);
							}
							return false;
						// On OK, "message" is itself a JSON string that must be parsed a second
						// time.
						case "OK":
							if (iVerfy == VERIFY)
							{
								string sMsgVer = string.Empty;
								if (dictionary1.TryGetValue("message", out statusText))
								{
									sMsgVer = statusText.ToString();
								}
								if (string.IsNullOrEmpty(sMsgVer))
								{
									break;
								}
								else
								{
									dictionary1 = jsSerializer1.DeserializeObject(sMsgVer) as Dictionary<String, Object>;
									// A verify reply whose message has an "error" key passes that
									// value and the whole parsed message to the app, then closes
									// the window. An empty message, or one without that key,
									// returns true and leaves the window open.
									if (dictionary1.TryGetValue("error", out statusText))
									{
										App.sRetun2FA = statusText.ToString();
										App.oReturn2FA = dictionary1;
										this.Close();
										return true;
									}
								}
							}
							else if (iVerfy == RESEND)
							{
								string sMsgVer1 = string.Empty;
								if (dictionary1.TryGetValue("message", out statusText))
								{
									sMsgVer1 = statusText.ToString();
									var dictionary2 = jsSerializer1.DeserializeObject(sMsgVer1) as Dictionary<String, Object>;
									string sDescription = string.Empty;
									if (dictionary2.TryGetValue("desc", out statusText))
									{
										sDescription = statusText.ToString();
									}

									// Compared lower-cased, so the server's capitalisation does
									// not matter. Only the two resent texts show the green notice
									// and restart the countdown; a failed SMS resend is only
									// logged.
									if (sDescription.ToLower() == "resent the email passcode" || sDescription.ToLower()=="resent the sms passcode")
									{
										DisplayUItext(strings.String_VeriSuccessfully, 2);
									}
									else if (sDescription.ToLower() == "sms passcode resend failed")
                                    {
										RPCSuiteLog.WriteLogFile("2FA : RESEND message : "+ sDescription);
                                    }
									return true;
								}
							}

							break;
					}

					return true;
				}
			}
			catch (WebException webex)
			{
				// A timeout closes the window with "timeout" as the result and no payload.
				if (webex.Status == WebExceptionStatus.Timeout)
				{
					App.sRetun2FA = "timeout";
					App.oReturn2FA = null;
					this.Close();
					return false;
				}
				else
				{
					try
					{
						// If the exception carries no response, this dereference throws, and the
						// catch at the end of this block logs the error and closes the window.
						using (Stream ErrorResponse = webex.Response.GetResponseStream())
						{
							using (StreamReader reader = new StreamReader(ErrorResponse))
							{
								string sStatus = string.Empty;
								string ErrorCode = string.Empty;
								try
								{
									string text = reader.ReadToEnd();
									JavaScriptSerializer jsSerializer3 = new JavaScriptSerializer();
									jsSerializer3.MaxJsonLength = Int32.MaxValue;
									var dictionary2 = jsSerializer3.DeserializeObject(text) as Dictionary<String, Object>;
									Object statusText = new Object();
									// The status comes from the dictionary, and the error code
									// from the first errors entry. A parse failure is logged, and
									// the switch then runs with whatever was read, possibly empty.
									if (dictionary2.TryGetValue("status", out statusText))
									{
										sStatus = statusText.ToString();
										RootObject err = jsSerializer3.Deserialize<RootObject>(text);
										ErrorCode = err.errors.FirstOrDefault()?.description;
									}
								}
								catch (Exception ex)
								{
									RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(2FALogin) " + ex);
								}

								switch (sStatus)
								{
									// FORBIDDEN always closes the window. For "ip blocked" (any
									// case) it also sets the named global event
									// "Global\Logoutforipblocked". No result is set here, so
									// Window_Closed turns an unchanged value into "CLOSE_2FA_WIN".
									case "FORBIDDEN":
										RPCSuiteLog.WriteLogFile("2FA : Authentication UI : " + ErrorCode);
										if (ErrorCode.ToLower() == "ip blocked")
										{
											System.Threading.EventWaitHandle e = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\Logoutforipblocked");
											e.Set();
											RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ L2F - HWRH");
										}
										this.Close();
										return false;
									case "UNAUTHORIZED":
										// These three exact error texts end verification: the text
										// becomes the app-level result and the window closes. Any
										// other UNAUTHORIZED code counts as a wrong code and keeps
										// the window open.
										if (ErrorCode== "2FA Status has been changed.")
										{
											RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + ErrorCode);
											App.sRetun2FA = ErrorCode;
											App.oReturn2FA = null;
											this.Close();
											return false;
										}
                                        else if(ErrorCode == "Canceled User")
                                        {
											RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + ErrorCode);
											App.sRetun2FA = ErrorCode;
											App.oReturn2FA = null;
											this.Close();
											return false;
										}
										else if(ErrorCode== "Invalid username or password")
                                        {
											RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + ErrorCode);
											App.sRetun2FA = ErrorCode;
											App.oReturn2FA = null;
											this.Close();
											return false;
										}
										else
										{
											if (error2fa2Dis.Visibility == Visibility.Visible || error2fa1Dis.Visibility == Visibility.Visible)
											{
												error2fa1Dis.Visibility = Visibility.Hidden;
												error2fa2Dis.Visibility = Visibility.Hidden;
											}
											DisplayUItext(strings.String_EnterValidVerificationCode, 1);
											RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 2: " + ErrorCode);
											return false;
										}
										
									case "INTERNAL_SERVER_ERROR":
										DisplayUItext(strings.String_ErrorOccurredTryLater, 1);
										RPCSuiteLog.WriteLogFile("2FA : Authentication UI : " + ErrorCode);
										return false;
									// Only this exact text is handled. It stops the countdown,
									// shows both 2FA-disabled panels, disables Resend Now, records
									// "2FA Disabled" and closes. Other BAD_REQUEST codes fall
									// through with nothing shown.
									case "BAD_REQUEST":
										if(ErrorCode== "2FA not enabled for this account")
										{
											if (FromMinutes_timer2FA != null) { FromMinutes_timer2FA.Stop(); }
											errorText.Visibility = Visibility.Hidden;
											ForgotPasswordButton.Visibility = Visibility.Hidden;
											ResendCode_Lable.Visibility = Visibility.Hidden;
											error2fa1Dis.Visibility = Visibility.Visible;
											error2fa2Dis.Visibility = Visibility.Visible;
											ResendNow_Button.IsEnabled = false;
											ResendNow_Button.Visibility = Visibility.Hidden;
											App.sRetun2FA = "2FA Disabled";
											this.Close();
										}
										break;

									// Unrecognised statuses, including an empty one after a failed
									// parse, show the generic error in red and keep the window
									// open.
									default:
										DisplayUItext(strings.String_ErrorOccurredTry, 1);
										RPCSuiteLog.WriteLogFile("2FA : Authentication UI default case : " + ErrorCode);
										break;
								}
							}
						}
					}
					catch(Exception ex1)
					{
						RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler : " + iVerfy +" Exception "+ex1);
						
						this.Close();
					}
				}
			}
			catch (Exception ex)
			{
				RPCSuiteLog.WriteLogFile("2FA : WebException UI : " + ex);
				this.Close();
			}
			// Reached after errors that were handled without returning, so true here does not mean
			// the code was accepted.
			return true;
		}
		private void xToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Hover feedback changes the cursor only when this window's cursor is not the wait
			// cursor; the same check guards every hover handler below.
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
		}
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void xToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
		{
			Uri resourceURI = new Uri(@"/Resources/windows_close-btn-hvr.png", UriKind.Relative);
			CloseIcon.Source = new BitmapImage(resourceURI);
		}

		private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
		{
			Uri resourceURI = new Uri(@"/Resources/windows_close-btn.png", UriKind.Relative);
			CloseIcon.Source = new BitmapImage(resourceURI);

		}

		private void helpToolStripMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
		}

		private void helpToolStripMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
		}
		private void helpToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
			Uri resourceURI = new Uri(@"/Resources/help.png", UriKind.Relative);
			HelpIcon.Source = new BitmapImage(resourceURI);
		}

		private void helpToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
		{
			Uri resourceURI = new Uri(@"/Resources/helpicon@1x.png", UriKind.Relative);
			HelpIcon.Source = new BitmapImage(resourceURI);
		}

		private void menu2_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
		}

		private void menu2_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		private void VerifyButton_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
		}

		private void VerifyButton_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		private void CancelButton_MouseEnter(object sender, MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
			}
		}

		private void CancelButton_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		/// <summary>
		/// The hover colour is applied only together with the hand cursor; the leave handler
		/// restores the base red in the same way.
		/// </summary>
		private void ResendNow_Button_MouseEnter(object sender, MouseEventArgs e)
		{
			Color new_color = (Color)ColorConverter.ConvertFromString("#fb6666");

			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
				((Label)sender).Background = new SolidColorBrush(new_color);
			}
		}

		private void ResendNow_Button_MouseLeave(object sender, MouseEventArgs e)
		{
			Color new_color = (Color)ColorConverter.ConvertFromString("#ce4a4a");
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
				((Label)sender).Background = new SolidColorBrush(new_color);
			}
		}

		private void ResendCodeButton_MouseEnter(object sender, MouseEventArgs e)
		{
			Color new_color = (Color)ColorConverter.ConvertFromString("#145F8E");
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
				((Label)sender).Foreground = new SolidColorBrush(new_color);
			}
		}

		private void ResendCodeButton1_MouseEnter(object sender, MouseEventArgs e)
		{
			Color new_color = (Color)ColorConverter.ConvertFromString("#145F8E");
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
				((TextBlock)sender).Foreground = new SolidColorBrush(new_color);
			}
		}
		private void ResendCodeButton_MouseLeave(object sender, MouseEventArgs e)
		{
			Color new_color = (Color)ColorConverter.ConvertFromString("#358db3");
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
				((Label)sender).Foreground = new SolidColorBrush(new_color);
			}
		}

		private void ResendCodeButton1_MouseLeave(object sender, MouseEventArgs e)
		{
			Color new_color = (Color)ColorConverter.ConvertFromString("#358db3");
			if (this.Cursor != System.Windows.Input.Cursors.Wait)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
				((TextBlock)sender).Foreground = new SolidColorBrush(new_color);
			}
		}

		private void otp2fav_GotFocus(object sender, RoutedEventArgs e)
		{
		}
		private void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start(HelpTool_Link);
		}

		private void xToolStripMenuItem_Click_1(object sender, RoutedEventArgs e)
		{

		}
		/// <summary>
		/// Pasting clears the placeholder first so it does not sit over the pasted code.
		/// </summary>
		private void Paste_Click(object sender,RoutedEventArgs e)
        {
			if (Clipboard.ContainsText())
			{
				otp2fav.Tag = "";
				otp2fav.Paste();
			}
		}
		private void contextMenu2faShow(object sender, RoutedEventArgs e)
		{
			if (otp2fav.Password != "")
			{
				System.Windows.Clipboard.ContainsText();
			}
		}

        /// <summary>
        /// The Tag holds the placeholder text. Deleting when one character or none remains restores
        /// it, because the box is about to be empty. Space is swallowed. Ctrl followed by V clears
        /// the placeholder, and any other key drops the pending Ctrl.
        /// </summary>
        private void otp2fav_PreviewKeyDown(object sender, KeyEventArgs e)
        {
			if(e.Key==Key.Delete || e.Key == Key.Back)
            {
				if(otp2fav.Password.Length<=1)
                {
					otp2fav.Tag = strings.String_EnterCode;
				}
            }
            else if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ctrlPress = true;
            }
            else if (ctrlPress && e.Key == Key.V)
            {
                otp2fav.Tag = "";
                ctrlPress = false;
            }
            else
            {
                ctrlPress = false;
            }
        }

        private void otp2fa_previewtextinput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Typed text with no digit in it is swallowed; typing a digit clears the placeholder.
            Regex regxOTP = new System.Text.RegularExpressions.Regex("[0-9]+");
            if (!regxOTP.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            else
            {
                otp2fav.Tag = "";
            }
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
			try
			{
				// Dropping Topmost when focus leaves lets other windows cover the dialog; any
				// exception from the setter is ignored.
				this.Topmost = false;
			}
			catch (Exception)
			{
			}
        }

        private void Window_Closed(object sender, EventArgs e)
        {
			// A result left unset by this window is replaced with "CLOSE_2FA_WIN" when the window
			// closes; values set just before Close() in the handler above are kept.
			if (App.sRetun2FA != "0" && App.sRetun2FA == initialRetun2FA)
				App.sRetun2FA = "CLOSE_2FA_WIN";
			// Cleared on every close, whichever path closed the window.
			App.Login2FAVer = null;
		}
    }
}
