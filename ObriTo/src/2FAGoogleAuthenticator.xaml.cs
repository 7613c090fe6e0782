/*
 * Collects a one-time code from the user and posts it, with the stored username and password
 * encrypted, as a URL-encoded form to the two-factor endpoint. The constructor keeps the
 * credentials, proxy login and a snapshot of App.sRetun2FA. Typed input is filtered to digits, and
 * the submit handler checks the length before calling HttpWebResponseHandler. That method reports
 * its outcome through the static App.sRetun2FA and App.oReturn2FA, and usually closes the window.
 * Window_Closed then turns an unchanged result into "CLOSE_2FA_WIN" and always clears
 * App.Login2FAVer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Web;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for _2FAGoogleAuthenticator.xaml
    /// </summary>
    public partial class _2FAGoogleAuthenticator 
    {
        /// <summary>
        /// Target of the POST built in HttpWebResponseHandler.
        /// </summary>
        private const string AuthenticationSSO2FA_Post = "https://web1.vendor.example/app/api/login/v1/twofa";
        /// <summary>
        /// Replaced with a new instance on every submit and read only for AESKey256 and AGENT.
        /// </summary>
        private ServerCommunicator CommunicatorObj;

        /// <summary>
        /// Machine id as passed in: sent unchanged as the id field, and padded or cut to 16
        /// characters for the encrypt calls.
        /// </summary>
        private string MID = string.Empty;
        private string uname = string.Empty;
        private string pwd = string.Empty;
        private string LProxy_Uname = string.Empty;
        private string LProxy_Upassword = string.Empty;
        /// <summary>
        /// Value of App.sRetun2FA when the window opened; Window_Closed compares against it to tell
        /// whether any branch recorded a result.
        /// </summary>
        private string initialRetun2FA = null;

        public _2FAGoogleAuthenticator(string MacID, string userName, string password, string Proxy_Uname, string Proxy_Upassword)
        {
            // ProcessRenderMode is static, so this switches every window in the process to
            // software rendering, not only this one.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            InitializeComponent();
            // RemoveIcon runs on SourceInitialized, once the window handle exists.
            SourceInitialized += ObriTo.Common.WindowIconHelper.RemoveIcon;
            MID = MacID;
            uname = userName;
            pwd = password;
            LProxy_Uname = Proxy_Uname;
            LProxy_Upassword = Proxy_Upassword;
            initialRetun2FA = App.sRetun2FA;
            this.GoOtp.Focus();
        }
        private void helpToolStripMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/faq_security.htm#2fa1"); 
            
        }

        private void GoOtp_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key press clears the box's Tag, as the text-input and paste handlers also do.
            GoOtp.Tag = string.Empty;
        }

        private void GoOtp_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsMatch is unanchored, so a chunk passes if it contains at least one digit: "a1" is
            // let through, while "a" is blocked by marking the event handled.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[0-9]+"); 
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
                return;
            }
            GoOtp.Tag = string.Empty;
        }

        private void SubmitcodeBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a code of exactly six characters reaches the request; "12345" or "1234567" only
            // set the invalid-code message, and the handler's return value is discarded.
            if (string.IsNullOrEmpty(GoOtp.Password))
            {
                ErrorText.Text = ObriTo.Properties.strings.String_OTACodeCannotBlank;
            }
            else if (GoOtp.Password.Length < 6 || GoOtp.Password.Length > 6)
            {
                ErrorText.Text = ObriTo.Properties.strings.String_EnterValidOTACode;
            }
            else
            {
                HttpWebResponseHandler();
            }
        }

        private void SubmitcodeBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void SubmitcodeBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An explicit close marker is recorded before closing, so Window_Closed sees a value
            // different from the snapshot and leaves it.
            App.sRetun2FA = "CLOSE_2FA_WIN";
            App.Login2FAVer = null;
            this.Close();
        }

        private void Cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Cancel_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void contextMenu2FAPaste_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pasting goes ahead only when the clipboard holds text; non-text content is ignored.
            if(System.Windows.Clipboard.ContainsText())
            {
                GoOtp.Tag = ""; 
                GoOtp.Paste(); 
            }
        }

        private void GoContextMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void helpToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Checks the window's own Cursor but sets the global Mouse.OverrideCursor.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void helpToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Encrypts the credentials, posts them with the code and interprets the JSON reply. It
        /// returns true when an OK reply carries an inner error and the window closes, and false
        /// for most handled failures. When no case returns, control reaches the final return true,
        /// even if the window stays open.
        /// </summary>
        private bool HttpWebResponseHandler()
        {
            CommunicatorObj = new ServerCommunicator();

            GoOtp.Focus();
            string result = string.Empty;
            string postDetils = string.Empty;
            string MacID = string.Empty;
            // Shapes the id to exactly 16 characters: "ABC123" gets ten "0" appended to become
            // "ABC1230000000000", and a 20-character id keeps only its first 16.
            if (MID.Length < 16)
            {
                int zeroPadCnt = 16 - MID.Length;

                MacID = MID;
                for (int i = 0; i < zeroPadCnt; i++)
                {
                    MacID = MacID + "0";
                }
            }
            else
            {
                MacID = MID.Substring(0, 16);
            }
            string usrName = string.Empty;
            string passwd = string.Empty;
            // Both credentials use the same key from ServerCommunicator and the 16-character MacID
            // as the third argument; the unpadded MID goes out separately as id.
            GalviRio.CryptLib Rcrypt = new GalviRio.CryptLib();
            usrName = Rcrypt.encrypt(uname, CommunicatorObj.AESKey256, MacID);
            passwd = Rcrypt.encrypt(pwd, CommunicatorObj.AESKey256, MacID);

            // Each field name and value is URL-encoded; verify_2fa, os and 2falogintype are fixed,
            // and passcode is the raw code from the box.
            postDetils += System.Web.HttpUtility.UrlEncode("username") + "=" + System.Web.HttpUtility.UrlEncode(usrName) + "&"
                        + System.Web.HttpUtility.UrlEncode("password") + "=" + System.Web.HttpUtility.UrlEncode(passwd) + "&"
                        + System.Web.HttpUtility.UrlEncode("verify_2fa") + "=" + System.Web.HttpUtility.UrlEncode("1") + "&"
                        + System.Web.HttpUtility.UrlEncode("passcode") + "=" + System.Web.HttpUtility.UrlEncode(GoOtp.Password) + "&"
                        + System.Web.HttpUtility.UrlEncode("id") + "=" + System.Web.HttpUtility.UrlEncode(MID) + "&"
                        + System.Web.HttpUtility.UrlEncode("device_name") + "=" + System.Web.HttpUtility.UrlEncode(System.Environment.MachineName) + "&"
                        + System.Web.HttpUtility.UrlEncode("os") + "=" + System.Web.HttpUtility.UrlEncode("1") + "&"
                        + System.Web.HttpUtility.UrlEncode("2falogintype") + "=" + System.Web.HttpUtility.UrlEncode("google");

            try
            {
                try
                {
                    // ServicePointManager is process-wide, so this callback applies to later
                    // HttpWebRequests anywhere in the process; a failure to set it is ignored.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Login2FAuthentication.ValidateServerCertificate);
                }
                catch (Exception)
                { 
                }
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(AuthenticationSSO2FA_Post);
                // 60 seconds; expiry surfaces as a WebException with Status Timeout, handled in
                // the catch below.
                req.Timeout = 60000;
                req.Method = "POST";
                IWebProxy px = req.Proxy;
                // Credentials are attached to the request's default proxy object, which is then
                // assigned back.
                px.Credentials = new NetworkCredential(LProxy_Uname, LProxy_Upassword);
                req.Proxy = px;
                // ASCII is enough because UrlEncode output contains only ASCII characters, so
                // ContentLength equals the byte count.
                byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(postDetils);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = byteArray.Length;
                req.UserAgent = CommunicatorObj.AGENT + App.Version;

                // The body must be written and the stream closed before GetResponse sends the
                // request.
                Stream requestStream = req.GetRequestStream();
                requestStream.Write(byteArray, 0, byteArray.Length);
                requestStream.Close();

                // HttpWebRequest throws WebException for error status codes, so FORBIDDEN,
                // BAD_REQUEST and similar bodies are read in the catch block, not here.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)req.GetResponse())
                {
                    // A success status other than 200 records "NO INTERNET", but reading and
                    // parsing still continue below.
                    if (httpWebResponse == null || httpWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        if (httpWebResponse != null)
                        {
                            RPCSuiteLog.WriteLogFile("NO INTERNET: URL status code - " + httpWebResponse.StatusCode);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("NO INTERNET: response null");
                        }
                        App.sRetun2FA = "NO INTERNET";
                    }

                    result = new StreamReader(httpWebResponse.GetResponseStream()).ReadToEnd();

                    RPCSuiteLog.WriteLogFile("2FAGoogleAuthenticator result length : [" + result.Length + "]");
                    System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                    js.MaxJsonLength = int.MaxValue;
                    // The body is treated as a JSON object; a missing "status" key leaves status
                    // empty, which falls to the default case.
                    Dictionary<string, object> c = js.DeserializeObject(result) as Dictionary<string, object>;
                    object o = new object();
                    string status = string.Empty;
                    if (c.TryGetValue("status", out o))
                        status = o.ToString();

                    switch (status)
                    {
                        // Here "message" is itself a JSON string, parsed a second time. Only when
                        // it has an "error" key is its text stored in sRetun2FA, with the inner
                        // dictionary in oReturn2FA, before the window closes. For example, a
                        // message of {"error":"x"} sets sRetun2FA to "x".
                        case "OK":
                            string message = string.Empty;
                            if (c.TryGetValue("message", out o))
                                message = o.ToString();

                            if (!string.IsNullOrEmpty(message))
                            {
                                c = js.DeserializeObject(message) as Dictionary<string, object>;
                                if (c.TryGetValue("error", out o))
                                {
                                    App.sRetun2FA = o.ToString();
                                    App.oReturn2FA = c;
                                    this.Close();
                                    return true;
                                }
                            }
                            // An OK reply without an inner error leaves the window open and falls
                            // through to return true.
                            break;
                        case "UNAUTHORIZED":
                            // The window stays open so the user can enter the code again.
                            ErrorText.Text = ObriTo.Properties.strings.String_EnterValidOTACode;
                            return false;
                        default:
                            break;
                    }
                }
            }
            catch (WebException exx)
            {
                // A timeout records "timeout", clears oReturn2FA and closes the window.
                if (exx.Status == WebExceptionStatus.Timeout)
                {
                    App.sRetun2FA = "timeout";
                    App.oReturn2FA = null;
                    this.Close();
                    return false;
                }
                try
                {
                    // For failures without an HTTP reply, such as a refused connection, Response
                    // is null, so this throws and the catch below logs it and closes the window.
                    using (var stream = exx.Response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string status = string.Empty;
                            string response = string.Empty;
                            try
                            {
                                string sResult = reader.ReadToEnd();
                                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                serializer.MaxJsonLength = int.MaxValue;
                                Dictionary<string, object> c = serializer.DeserializeObject(sResult) as Dictionary<string, object>;
                                object o = new object();
                                // Status comes from the "status" key; the description is taken
                                // from the first entry in errors, or null if there are none. A
                                // parse failure leaves status empty.
                                if (c.TryGetValue("status", out o))
                                {
                                    status = o.ToString();

                                    response = serializer.Deserialize<Login2FAuthentication.RootObject>(sResult)
                                            .errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("2FA : Exception at WebException(2FALogin) " + ex);
                            }

                            switch (status)
                            {
                                case "FORBIDDEN":
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI : " + response);
                                    // The lower-cased comparison makes the match case-insensitive;
                                    // the named Global\ event lives in the system-wide kernel
                                    // namespace, so any process opening that name sees it
                                    // signalled. The window then closes without setting sRetun2FA,
                                    // leaving Window_Closed to decide the value.
                                    if (response.ToLower() == "ip blocked")
                                    {
                                        EventWaitHandle pExit1 = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\Logoutforipblocked");
                                        pExit1.Set();
                                        RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ 2fa GA");
                                    }
                                    this.Close();
                                    return false;
                                case "UNAUTHORIZED":
                                    // Three exact descriptions are copied into sRetun2FA and close
                                    // the window; any other UNAUTHORIZED text keeps the window
                                    // open for another try.
                                    if (response == "2FA Status has been changed.")
                                    {
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 1: " + response);
                                        App.sRetun2FA = response;
                                        App.oReturn2FA = null;
                                        this.Close();
                                        return false;
                                    }
                                    else if (response == "Canceled User")
                                    {
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 2: " + response);
                                        App.sRetun2FA = response;
                                        App.oReturn2FA = null;
                                        this.Close();
                                        return false;
                                    }
                                    else if (response == "Invalid username or password")
                                    {
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 3: " + response);
                                        App.sRetun2FA = response;
                                        App.oReturn2FA = null;
                                        this.Close();
                                        return false;
                                    }
                                    else
                                    {
                                        ErrorText.Text = ObriTo.Properties.strings.String_EnterValidOTACode;
                                        RPCSuiteLog.WriteLogFile("2FA : Authentication UI State 4: " + response);
                                        return false;
                                    }
                                case "INTERNAL_SERVER_ERROR":
                                    // A server error keeps the window open and sets no result.
                                    ErrorText.Text = ObriTo.Properties.strings.String_ErrorOccurredTryLater;
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI 5: " + response);
                                    return false;
                                case "BAD_REQUEST":
                                    // Only this exact description closes the window with "2FA
                                    // Disabled"; any other BAD_REQUEST leaves the window open with
                                    // no message.
                                    if (response == "2FA not enabled for this account")
                                    {
                                        App.sRetun2FA = "2FA Disabled";
                                        this.Close();
                                    }
                                    break;
                                default:
                                    // This also covers an empty status when the error body could
                                    // not be parsed.
                                    ErrorText.Text = ObriTo.Properties.strings.String_ErrorOccurredTry;
                                    RPCSuiteLog.WriteLogFile("2FA : Authentication UI default case : " + response);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception httpex)
                {
                    RPCSuiteLog.WriteLogFile("2FA : HttpWebResponseHandler :  Exception " + httpex);
                    // Any failure while reading the error body closes the window without recording
                    // a result.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Non-web failures, such as a reply that is not a JSON object, are logged and
                // close the window.
                RPCSuiteLog.WriteLogFile("2FA : WebException UI : " + ex);
                this.Close();
            }
            return true;
        } 
        private void Window_Closed(object sender, System.EventArgs e)
        {
            // A close that recorded nothing new becomes "CLOSE_2FA_WIN" unless the value is "0".
            // If the snapshot was null and the FORBIDDEN branch closed the window, sRetun2FA is
            // still null and is replaced; if it was "0" and unchanged, it stays "0".
            if (App.sRetun2FA != "0" && App.sRetun2FA == initialRetun2FA)
                App.sRetun2FA = "CLOSE_2FA_WIN";
            App.Login2FAVer = null;
        }
    }
}
