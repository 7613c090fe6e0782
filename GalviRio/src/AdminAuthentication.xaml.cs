/*
 * Collects Windows credentials for a remote host, sends them through a broker WebSocket and reacts
 * to the host's validation reply. Window_Loaded prefills stored credentials from the INI file,
 * keyed by the host IP. btnOK_Click validates input, builds the message with GetAdminAuthMsg,
 * opens the socket with CreateWebscocketForByTechnician, sends, hides the window and starts
 * WaitForAdminAuthenticationCredResponse on a worker thread. When that thread reads a ValidateCred
 * reply with ack "0", it blanks the saved credentials and shows the window again with an error.
 * The UI and worker threads share wsForAdminAuthByTechnician, and closing the window removes the
 * HostconnectionID entry from RemotePCMainUI.AdminAuthenticationobjectsDict.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Forms;
using System.Reflection;
using System.Windows.Media;
using WebSocketClient;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for AdminAuthentication.xaml
    /// </summary>
    public partial class AdminAuthentication : Window
    {
        /// <summary>
        /// Set once by Dispose(bool), which releases nothing else.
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
         /// Runs Dispose(false) only if finalization was not suppressed by Dispose().
         /// </summary>
         ~AdminAuthentication()
        {
           
            Dispose(disposing: false);
        }

        /// <summary>
        /// Called from Window_Closing, so finalization is suppressed once the window closes.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region variables

        /// <summary>
        /// Host key passed in by the caller; it is the INI section holding HostIP and is sent as
        /// to_machine_id.
        /// </summary>
        string Hostmacid = string.Empty;
        /// <summary>
        /// INI section for the broker, token and description; also the URL username, to_username,
        /// hostdesc and the key in AdminAuthenticationobjectsDict.
        /// </summary>
        string HostconnectionID = String.Empty;
        /// <summary>
        /// Filled in Window_Loaded; saved credentials and CredValidated live in the INI section
        /// named by this IP.
        /// </summary>
        string HostIP = String.Empty;
        #endregion
       
       /// <summary>
       /// Created on demand by btnOK_Click and read by the worker thread; either sets it to null
       /// when the connection is gone, so the next OK click builds a new one.
       /// </summary>
       RPCWebSocketClient wsForAdminAuthByTechnician = null;

        public AdminAuthentication(string hostmacid,string hostconnectionID)
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            Hostmacid = hostmacid;
            HostconnectionID = hostconnectionID;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Saved credentials are keyed by IP, so the IP for this host key is looked up first.
            HostIP = ConfigurationIniFile.GetInstance.Read("HostIP", Hostmacid);
            if (ConfigurationIniFile.GetInstance.Read("CredValidated", HostIP) == "True")
            {
                txtWindowsUsername.Text = ConfigurationIniFile.GetInstance.Read("WinUsername", HostIP);
                if (String.IsNullOrWhiteSpace(txtWindowsUsername.Text))
                {
                    pwdWindowsPassword.Password = "";
                }
                else
                {
                    // A fixed placeholder is shown instead of the saved password, and only when a
                    // saved username exists; GetAdminAuthMsg recognises it and sends the stored
                    // WinPassword.
                    pwdWindowsPassword.Password = "rpcxxx";
                }
               
            }
            else
            {
                txtWindowsUsername.Focus();            
            }
            

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Whitespace-only input counts as empty; the length rule uses the trimmed
                // password, e.g. " abc " trims to 3 characters and is rejected, while the
                // 6-character placeholder passes.
                if (string.IsNullOrWhiteSpace(txtWindowsUsername.Text) || string.IsNullOrWhiteSpace(pwdWindowsPassword.Password))
                {
                    txtErrorMsg.Text = GalviRio.Properties.strings.Enter_Credentials;
                }
                else if (pwdWindowsPassword.Password.Trim().Length < 4)
                {
                    txtErrorMsg.Text = GalviRio.Properties.strings.MinimumPassword;
                }
                else
                {
                    // Built before the connection check, so the INI writes inside GetAdminAuthMsg
                    // happen even if nothing is sent.
                    string msgAdminCredential = GetAdminAuthMsg();
                    //Check Connection
                    while (true)
                    {
                        // Each branch below returns, so the loop body runs once per click.
                        if (wsForAdminAuthByTechnician == null)
                        {
                           CreateWebscocketForByTechnician();
                        }

                        // CreateWebscocketForByTechnician can leave a client that never connected;
                        // the else drops it so the next click starts over.
                        if (wsForAdminAuthByTechnician != null && wsForAdminAuthByTechnician.isConnected)
                        {
                            wsForAdminAuthByTechnician.SendData(msgAdminCredential);
                            Log.WriteLogFile("MessageTo success: msg SendAdminAuth ByTechinicain");
                            // Hidden rather than closed so the worker thread can show it again if
                            // the host rejects the credentials.
                            this.Hide();
                            ThreadFunctions.CreateThread(() => WaitForAdminAuthenticationCredResponse(), ref RemotePCMainUI.GetInstance.objListOfThreads.AdminAuthCredenResponseThread);
                            return;
                        }
                        else
                        {
                            wsForAdminAuthByTechnician = null;
                            Log.WriteLogFile("MessageTo failed: connection not available for SendAdminAuth ByTechinicain");
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ btnOK_Click ByTechnician = " + ex.ToString());
            }

        }

        private void pwdWindowsPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the password into the plain-text box used when the password is shown; Tag
            // holds the localized Password text only while the box is empty.
            pwdWindowsPasswordShowBox.Text = pwdWindowsPassword.Password;
            if (!string.IsNullOrEmpty(pwdWindowsPassword.Password))
            {
                pwdWindowsPassword.Tag = "";
            }
            else
            {
                pwdWindowsPassword.Tag = GalviRio.Properties.strings.Password;
            }
            
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// DragMove throws InvalidOperationException unless the left mouse button is down; that is
        /// swallowed.
        /// </summary>
        private void Window_MouseLeftButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Begin dragging the window
            try { this.DragMove(); } catch (Exception ex) { }
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Runs on every close, so the shared dictionary no longer has an entry for this
                // connection ID.
                RemoveObjectsFromDict(HostconnectionID);
                this.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in Window_Closing - " + ex.ToString());
            }
            
        }

        private void txtWindowsUsername_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            // Any edit to the username hides the error text, including the prefill in
            // Window_Loaded.
            txtErrorMsg.Visibility = System.Windows.Visibility.Collapsed;
        }
       
        private void RemoveObjectsFromDict(string ConnectionID)
            {
                try
                {
                    if (RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.ContainsKey(ConnectionID))
                    {
                        RemotePCMainUI.GetInstance.AdminAuthenticationobjectsDict.Remove(ConnectionID);
                    }

                }
                catch(Exception ex)
                {
                    Log.WriteLogFile("Exception in RemoveConnectionIDFromDict - " + ex.ToString());
                }           

            }

        /// <summary>
        /// Connects to the broker named by AttendedBroker in the INI, or to a fixed default host
        /// when that is empty, passing the saved access token and this machine's ID with a _T
        /// suffix.
        /// </summary>
        private void CreateWebscocketForByTechnician()
        {
            //Web Socket Client For request
            string webSocketServerURL = string.Empty;
            string proxyUrl = string.Empty;
            string proxyUserName = string.Empty;
            string proxyPassword = string.Empty;


            string TunnelTurnServer = ConfigurationIniFile.GetInstance.Read("AttendedBroker", HostconnectionID);
            string accessToken = ConfigurationIniFile.GetInstance.Read("Access_token", HostconnectionID);
            string Hostdesc = ConfigurationIniFile.GetInstance.Read("Script_hostdesc", HostconnectionID);

            if (string.IsNullOrEmpty(TunnelTurnServer))
            {
                TunnelTurnServer = "broker1.connectbroker.example";
            }

            webSocketServerURL = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_T", TunnelTurnServer, HostconnectionID, accessToken, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());

            // Proxy address and credentials are passed only when a local proxy is configured;
            // otherwise all three stay empty.
            if (CommonMethods.GetInstance.IsLocalProxyConfigured())
            {
                proxyUrl = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                proxyUserName = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                proxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
            }


            // Up to three attempts: attempts 1 and 2 wait 500 ms after failing, and attempt 3
            // breaks whatever its state, so the field may hold a disconnected client and callers
            // check isConnected.
            for (int retryCount = 0; retryCount < 3; retryCount++)
            {
                wsForAdminAuthByTechnician = new RPCWebSocketClient(webSocketServerURL, proxyUrl, proxyUserName, proxyPassword);

                if (wsForAdminAuthByTechnician.isConnected || retryCount == 2)
                    break;

                Thread.Sleep(500);
                Log.WriteLogFile("WebSocketClient Creation For CreateWebscocketForByTechnician Failed retryCount " + (retryCount + 1));
            }
            // Logged after the loop whether or not the last attempt connected.
            Log.WriteLogFile("WebSocketClient Created For Attended SendAdminAuth Msg ByTechnician ");
        }

        /// <summary>
        /// Runs on the worker thread started by btnOK_Click and keeps reading while the socket is
        /// connected; a ValidateCred reply with ack "0" re-shows the form, while other ack values
        /// are ignored and reading continues.
        /// </summary>
        private void WaitForAdminAuthenticationCredResponse()
        {
            string recBufferFromWeb = string.Empty;
            try
            {

                while (wsForAdminAuthByTechnician != null && wsForAdminAuthByTechnician.isConnected)
                {
                    // Reads until a message contains the ValidateCred type or the receiver returns
                    // the ConnectionClosed marker; this match is case-sensitive on the raw text.
                    do
                    {
                        recBufferFromWeb = wsForAdminAuthByTechnician.RecieveDataAsString();
                    }
                    while (!recBufferFromWeb.Contains("\"type\":\"ValidateCred\"") && recBufferFromWeb != "ConnectionClosed");
                    
                    Log.WriteLogFile("AdminAuth ByTechnician Response : " + recBufferFromWeb);
                    // A closed connection ends the thread: the client is dropped so the next OK
                    // click reconnects, and the window is closed.
                    if (recBufferFromWeb == "ConnectionClosed")
                    {
                        wsForAdminAuthByTechnician.CloseConnection();
                        wsForAdminAuthByTechnician = null;
                        this.Close();
                        return;
                    }

                    AdminAuthResponse respJson = JsonConvert.DeserializeObject<AdminAuthResponse>(recBufferFromWeb);

                    // This type check is case-insensitive, unlike the raw-text filter above.
                    if (respJson != null && respJson.type.ToLower() == "validatecred" && !string.IsNullOrEmpty(respJson.ack) && respJson.ack == "0")
                    {
                        // UI changes go through the Dispatcher because this code runs on the
                        // worker thread.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate ()
                        {   
                            txtWindowsUsername.Text = string.Empty;
                            pwdWindowsPassword.Password = string.Empty;
                            txtErrorMsg.Visibility = System.Windows.Visibility.Visible;
                            // The saved username and password are blanked under the IP named in
                            // the reply, not under HostIP.
                            ConfigurationIniFile.GetInstance.Write("WinUsername", "", respJson.hostIP);
                            ConfigurationIniFile.GetInstance.Write("WinPassword", "", respJson.hostIP);
                            this.Show();
                            // Toggling Topmost brings the window to the front without leaving it
                            // always on top.
                            this.Topmost = true;
                            this.Topmost = false;
                            this.Activate();
                            Keyboard.Focus(txtWindowsUsername);
                            txtWindowsUsername.Focus();
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" E @ WaitForRecevingData [" + ex.ToString() + "]");
            }

        }
        /// <summary>
        /// Builds the adminAuth MESSAGE_TO JSON from the form and INI values, saving the
        /// credentials under the host IP on the way. On an exception it logs and returns AuthQuery
        /// as it stood, which may be empty or an unfilled template.
        /// </summary>
        private string GetAdminAuthMsg()
        {
            string AuthQuery = string.Empty;
            try
            {
                string fromUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string fromMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                string toUserName = HostconnectionID;
                string hostIP = ConfigurationIniFile.GetInstance.Read("HostIP", Hostmacid);

                string pass1 =string.Empty;
                // The placeholder counts only while CredValidated is True, and the stored
                // WinPassword, which this method writes in Base64 form, is sent; otherwise the
                // typed password's UTF-8 bytes are Base64 encoded, e.g. abcd becomes YWJjZA==.
                if (pwdWindowsPassword.Password == "rpcxxx" && ConfigurationIniFile.GetInstance.Read("CredValidated", hostIP) == "True")
                {
                    pass1 = ConfigurationIniFile.GetInstance.Read("WinPassword", hostIP);
                }
                else
                {
                    pass1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(pwdWindowsPassword.Password), Base64FormattingOptions.None);
                    
                }
                ConfigurationIniFile.GetInstance.Write("WinUsername", txtWindowsUsername.Text,hostIP);
                ConfigurationIniFile.GetInstance.Write("WinPassword", pass1, hostIP);
                // CredValidated is reset to False on each attempt, so the placeholder path is
                // unavailable until it becomes True again.
                ConfigurationIniFile.GetInstance.Write("CredValidated", "False", hostIP);
                string[] domainName = txtWindowsUsername.Text.Split('\\');
                
                if (domainName.Length == 1)
                {
                    // The literal braces in these templates would make string.Format throw, so the
                    // placeholders are filled by the regex below instead.
                    AuthQuery = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"from_machine_id\":\"{3}\",\"to_username\":\"{1}\",\"from_username\":\"{6}\",message_details:{\"type\":\"adminAuth\",\"hostdesc\":\"{2}\",\"accountUsername\":\"{5}\",\"accountPassword\":\"{4}\",\"timeStamp\":\"{7}\"}}";
                }
                else
                {
                    AuthQuery = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"from_machine_id\":\"{3}\",\"to_username\":\"{1}\",\"from_username\":\"{6}\",message_details:{\"type\":\"adminAuth\",\"hostdesc\":\"{2}\",\"domainName\":\"{8}\",\"accountUsername\":\"{5}\",\"accountPassword\":\"{4}\",\"timeStamp\":\"{7}\"}}";
                }
                
                // Keys match the template digits: {1} and {2} both carry HostconnectionID, and {8}
                // appears only in the domain template. {7} is local time as month, day, four-digit
                // year, hours, minutes and seconds, with no separators.
                Dictionary<string, string> values = new Dictionary<string, string>
                {
                    { "0", Hostmacid },
                    { "1", toUserName },
                    { "2", HostconnectionID },
                    { "3", fromMachineID },
                    { "4", pass1 },
                    { "5", domainName[domainName.Length - 1] },
                    { "6", fromUserName },
                    { "7", DateTime.Now.ToString("MMddyyyyHHmmss") },
                    { "8", domainName[0] }
                };
                // The pattern matches one digit in braces, and each value is JSON-escaped so
                // quotes or backslashes in a username or password keep the JSON valid; replaced
                // text is not scanned again, so a value containing {3} stays literal.
                AuthQuery = Regex.Replace(AuthQuery, @"\{(\d)\}", m => EscapeJsonValue(values[m.Groups[1].Value]));
                




            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in AdminAuthentication- GetAdminAuthMsg - " + ex.ToString());
            }
            return AuthQuery;
        }

        /// <summary>
        /// JsonConvert.ToString returns a quoted JSON literal; dropping the first and last
        /// characters leaves only the escaped contents, e.g. a"b becomes a\"b, and null becomes
        /// empty.
        /// </summary>
        private static string EscapeJsonValue(string value)
        {
            string quoted = JsonConvert.ToString(value ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }

        private void pwdWindowsPassword_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key press in the password box closes the copy warning.
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
            }
            // Enter submits by calling btnOK_Click directly; its sender and event arguments are
            // not used there.
            if (e.Key == Key.Return)
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    btnOK_Click(null, null);
                }
            }
            else if ((pwdWindowsPassword.Visibility == Visibility.Visible && e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                || (e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)))
            {
                // Ctrl+C while the password box is visible, and Ctrl+X at any time, are swallowed;
                // the warning pop-up appears only when the password is not blank.
                if (!string.IsNullOrEmpty(pwdWindowsPassword.Password.Trim()))
                {
                    CopyErrorPopup.IsOpen = true;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Focuses whichever password control is visible and puts the caret at its end.
        /// </summary>
        private void BtnPasswordBoxVisibility_Click(object sender, RoutedEventArgs e)
        {
            if(pwdWindowsPasswordShowBox.Visibility== System.Windows.Visibility.Visible)
            {
                pwdWindowsPasswordShowBox.Focus();
                pwdWindowsPasswordShowBox.Select(pwdWindowsPasswordShowBox.Text.Length, 0);
            }
            else
            {
                pwdWindowsPassword.Focus();
                // PasswordBox has no public Select, so its non-public Select(start, length) is
                // called through reflection with the caret after the last character.
                pwdWindowsPassword.GetType().GetMethod("Select",
                               BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pwdWindowsPassword, new object[] { pwdWindowsPassword.Password.Length, 0 });
            }
        }
    }
}
