/*
 * Lets a viewer enter a numeric attended-access session code and then opens a remote viewer
 * process for it. A click runs its checks on the UI thread and starts a worker thread. The worker
 * posts the code to a web API and stores the returned broker, token and host description in the
 * INI file under the code. It then opens a broker websocket and waits for a host entry whose name
 * equals the code. The host details are written to the INI file, encoded into a positional command
 * line and handed to the main window to launch the viewer, whose status messages then drive this
 * control's UI. The fields SessionID, hostDetails and sessionIDDetails carry state from one step
 * to the next, so the steps must run in this order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ServiceProcess;
using GalviRio.Properties;
using System.Windows.Media;
using WebSocketClient;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for ConnectAttendedUser.xaml
    /// </summary>
    public partial class ConnectAttendedUser : UserControl, IDisposable
    {
        #region Variables

        /// <summary>
        /// Set by Dispose(bool) on its first call so that later calls return at once.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// The host entry picked from the broker reply in CreateAttendedWebSocket.
        /// ConnectToAttendedHost, WriteHostDeatilsInINI and PrepareCommandLine read it, and
        /// WriteHostDeatilsInINI fills some of its empty fields with defaults in place.
        /// </summary>
        private AttendedAccessHostDetail hostDetails = null;

        /// <summary>
        /// Set true by UpdateControlsStatus when a connection starts. Set false again when the
        /// viewer reports Authenticated or when UpdateConnectionFailedStatus runs.
        /// </summary>
        public bool IsAttendedConnectionInProgress = false;
        /// <summary>
        /// The last broker reply parsed in CreateAttendedWebSocket. After a successful launch it is
        /// passed whole to AddToActiveAttendedConnectionList.
        /// </summary>
        private AttendedSessionIDDetails sessionIDDetails = null;

        #endregion Variables

        #region Disposable

        /// <summary>
        /// Only the flag is set here. Disposing does not close the attended websocket or stop the
        /// worker thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
                return;

            disposedValue = true;
        }

        /// <summary>
        /// The finalizer goes through the same Dispose(bool) path with disposing false.
        /// </summary>
        ~ConnectAttendedUser()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Keeps the finalizer from running again once Dispose has been called explicitly.
            GC.SuppressFinalize(this);
        }

        #endregion Disposable

        public ConnectAttendedUser()
        {
            // ProcessRenderMode is a static setting, so software rendering applies to every WPF
            // window in the process, not only to this control. It is set before
            // InitializeComponent builds the visual tree.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            string strAttendedLink = AttendedLink.Text;
            // The link text from XAML contains a placeholder host name, which is replaced with the
            // attended URL from the product mapping. Text without the placeholder is left
            // unchanged.
            strAttendedLink = strAttendedLink.Replace("attended.sample-host.example", SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Attended));

            AttendedLink.Text = strAttendedLink;
        }

        private void UcConnectAttendedUser_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the code box so the user can type without clicking first.
            txtSessionId.Focus();
        }

        #region UI Element Events

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Switches the main window to its empty view. Nothing here stops a connection that is
            // in progress.
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }

        /// <summary>
        /// The session code with hyphens removed. It is set on each Connect click and read by the
        /// worker thread and by the status and cancel handlers. It is also the INI section name for
        /// the per-session values.
        /// </summary>
        private string SessionID = string.Empty;

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // TxtSessionId_TextChanged shows btnDisableConnect whenever the code is not 9 or
                // 12 digits long, so a click in that state returns without connecting.
                if (btnDisableConnect.Visibility == Visibility.Visible)
                {
                    Log.WriteLogFile("Already one connection in progress for connet, so ignoring this");
                    return;
                }

                // For example, "123-456-789" becomes "123456789". The field is set before the
                // checks below so that CheckCoreViewerAlreadyRunningorNot and the worker both see
                // the new code.
                SessionID = txtSessionId.Text.Replace("-", "");
                Log.WriteLogFile($"Going to connect [{SessionID}]");
                // Each of the three checks below ends the click early. This one stops when the
                // network check returns false.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // Returns when a viewer window already carries this code. The check has already
                // shown the error message itself.
                if (CheckCoreViewerAlreadyRunningorNot())
                {
                    Log.WriteLogFile($"With this session id already session in progress [{SessionID}]");
                    return;
                }

                // The wait cursor is cleared later by ClearCursor, either on the failure path, on
                // Authenticated, or in the catch below.
                this.WaitCursor();
                // The connection starts only when the General Settings VPN value is anything other
                // than "1". Otherwise the click is only logged.
                if (ConfigurationIniFile.GetInstance.Read("VPN", "General Settings") != "1")
                {
                    // The UI switches to the progress view before the worker starts.
                    UpdateControlsStatus();
                    // The list is created here on the UI thread before the worker runs, so
                    // LaunchAttendedClassicCoreViewer can add to it.
                    if (RemotePCMainUI.GetInstance.AttendedSessionIDList == null)
                    {
                        RemotePCMainUI.GetInstance.AttendedSessionIDList = new List<Tuple<string, int>>();
                    }

                    // The worker's thread is kept in objListOfThreads.AttendedAccessThread.
                    // BtnCancelConnection_Click, UpdateConnectionFailedStatus and the
                    // Authenticated handler all pass this same slot to AbortThread.
                    ThreadFunctions.CreateThread(StartAttendedAccessConnection, ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                }
                else
                {
                    Log.WriteLogFile("VPN network enabled here");
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                // On an exception only the cursor is cleared. The controls are not reset here.
                this.ClearCursor();
                Log.WriteLogFile($"Exception @ ConnectAttendedUser- btnConnect_Click: {ex.ToString()}");
            }
        }

        private void LnkInviteUsers_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the invite dialog with the main window as its owner.
                new InviteUser() { Owner = RemotePCMainUI.GetInstance }.ShowDialogExtention();
            }
            catch (Exception ex)
            {
                // Sets the main window's opacity back to 1 when the dialog throws.
                RemotePCMainUI.GetInstance.Opacity = 1;
                Log.WriteLogFile($"Exception @ lnkInviteUsers_MouseLeftButtonDown [{ex.ToString()}]");
            }
        }

        private void TxtSessionId_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Hyphens are stripped first. If any non-digit is left, the whole box is cleared,
                // not just the bad character. For example, "12a" becomes "", which raises this
                // event again with empty text and ends with the disabled button shown.
                string strSessionID = txtSessionId.Text.Replace("-", "");
                if (!string.IsNullOrWhiteSpace(strSessionID))
                {
                    if (IsNotNumeric(strSessionID))
                    {
                        txtSessionId.Text = "";
                        return;
                    }

                    // again set the textbox as we are removing hyphen
                    txtSessionId.Text = strSessionID;
                    // Assigning Text moves the caret, so it is put back at the end to keep typing
                    // in place. Any earlier error text is also hidden.
                    txtSessionId.CaretIndex = strSessionID.Length;
                    txtErrorText.Visibility = Visibility.Collapsed;
                    // Only 9 or 12 digits enable Connect. For example, "123456789" (9 digits)
                    // shows btnConnect, while "1234567890" (10 digits) falls through to show the
                    // disabled button.
                    if (strSessionID.Length == 9 || strSessionID.Length == 12)
                    {
                        btnConnect.Visibility = Visibility.Visible;
                        btnDisableConnect.Visibility = Visibility.Collapsed;
                        return;
                    }
                }

                // Reached for empty text and for every length other than 9 or 12.
                btnConnect.Visibility = Visibility.Collapsed;
                btnDisableConnect.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Ex @ sessionid text changed [{ex.ToString()}]");
            }
        }

        private void TxtSessionId_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Setting Handled to true rejects the typed text. A typed hyphen strips to "",
                // which IsNotNumeric reports as numeric, so it is accepted and later removed by
                // TxtSessionId_TextChanged. Letters are rejected. The TextChanged handler repeats
                // the check for any text that gets into the box.
                e.Handled = IsNotNumeric(e.Text.Replace("-", ""));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Ex @ sessionid preview text changed [{ex.ToString()}]");
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Does the same as BtnBack_Click.
            RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
        }

        private void BtnCancelConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The worker is aborted first so it does not go on to launch a viewer after the
                // kill. Then the viewer is killed, the end message is broadcast, and the UI is
                // reset.
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                KillInstantCoreViewer();
                BroadCastInstantConnectionCloseMsg();
                // An empty status resets the controls without showing any error text.
                UpdateConnectionFailedStatus("");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ CC_C [{ex.ToString()}]");
            }
        }

        #endregion UI Element Events

        #region Other Methods

        /// <summary>
        /// Puts the control into its progress state: shows the connecting text, hides the buttons,
        /// disables input and sets IsAttendedConnectionInProgress. It runs on the UI thread from
        /// the click handler.
        /// </summary>
        private void UpdateControlsStatus()
        {
            try
            {
                txtStatus.Text = GalviRio.Properties.strings.String_ConnectingInProgress;
                grdConnectionProgress.Visibility = Visibility.Visible;
                grdButtonSection.Visibility = Visibility.Collapsed;
                txtSessionId.IsEnabled = false;
                txtErrorText.Visibility = System.Windows.Visibility.Collapsed;
                IsAttendedConnectionInProgress = true;
                Log.WriteLogFile("Updated Attended window Control status");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ Attended Update Control status: [{ex.ToString()}]");
            }
        }

        /// <summary>
        /// The body of the worker thread. Each step depends on the INI values or fields written by
        /// the step before it.
        /// </summary>
        private void StartAttendedAccessConnection()
        {
            try
            {
                Log.WriteLogFile("Started AttendedAccess Connection.");

                string webExecptionResponse = string.Empty;
                // An empty result means the request failed or threw. In that case
                // webExecptionResponse may hold the server's error text.
                string validateSessionIDresponse = ValidateSessionID(ref webExecptionResponse);
                if (!string.IsNullOrWhiteSpace(validateSessionIDresponse))
                {
                    // Parsing writes the broker, token and host description to the INI file, and
                    // CreateAttendedWebSocket reads them back from there.
                    if (ParseValidatedSessionIDResponse(validateSessionIDresponse))
                    {
                        RemotePCMainUI.GetInstance.AutoSessionRecording();
                        // Both fields are cleared so that values from an earlier attempt cannot
                        // carry over into this one.
                        hostDetails = null;
                        sessionIDDetails = null;
                        CreateAttendedWebSocket();
                        // hostDetails stays null when the broker never sent a matching host,
                        // because the field is reset before each attempt.
                        if (hostDetails != null)
                        {
                            ConnectToAttendedHost();
                        }
                    }
                }
                else
                {
                    // Only error text that contains this phrase, in any letter case, is shown to
                    // the user. Other failure text is not passed to UpdateConnectionFailedStatus
                    // here.
                    if (webExecptionResponse.ContainsWithIgnoreCase("Enter a valid session code", StringComparison.OrdinalIgnoreCase))
                    {
                        UpdateConnectionFailedStatus(webExecptionResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ StartAttendedAccessConnection {ex.ToString()}");
                // Any unexpected exception in the steps above ends with the generic host-details
                // failure message.
                UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
            }
        }

        /// <summary>
        /// Posts a form body to the attended-access URL through WEBAPI. It returns the response
        /// body, or an empty string on failure, and fills webExecptionResponse with error text when
        /// the post fails.
        /// </summary>
        private string ValidateSessionID(ref string webExecptionResponse)
        {
            string jsonResponse = string.Empty;
            string url = SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AttendedAccess);
            string productVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string customMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string customOSNameForAPIParam = CommonMethods.GetInstance.GetCustomOSName();
            // Each value is URL-encoded so that characters such as & or = in the INI values cannot
            // split the form fields. The body looks like
            // host_client_id=123456789&id=<ID>&os=<OS>&version=<version>.
            string dataToSend = "host_client_id=" + HttpUtility.UrlEncode(SessionID)
                + "&id=" + HttpUtility.UrlEncode(customMachineID) + "&os=" + HttpUtility.UrlEncode(customOSNameForAPIParam)
                + "&version=" + HttpUtility.UrlEncode(productVersion);
            try
            {
                using (WEBAPI webApi = new WEBAPI(30000))
                {
                    if (webApi.ExecutePostURL(url, dataToSend, ref jsonResponse, ref webExecptionResponse, false, RemotePCMainUI.SubscribeBy.AttendedAccess))
                    {
                        Log.WriteLogFile("Validate SessionID result received");
                    }
                    else
                    {
                        Log.WriteLogFile($"Validate SessionID exception result - [{webExecptionResponse}]");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions that IsThreadAborted identifies, as after a cancel, are dropped
                // without a message so that an aborted attempt shows no error.
                if (!ex.IsThreadAborted())
                {
                    Log.WriteLogFile($" Ex @ Validate SessionID [{ex.ToString()}]");
                    UpdateConnectionFailedStatus(string.Format(GalviRio.Properties.strings.String_InstantConnectionFailed, ProductInfo.Name));
                }
            }

            return jsonResponse;
        }

        /// <summary>
        /// Returns true only when the reply has status "OK" and code 200. Any other reply, or one
        /// that fails to parse, shows the host-details failure and returns false.
        /// </summary>
        private bool ParseValidatedSessionIDResponse(string response)
        {
            bool isValidated = false;
            try
            {
                Log.WriteLogFile("Parsing ValidatedSessionIDResponse.");
                var jsonResponse = JsonConvert.DeserializeObject<AttendedAccessAPIResponse>(response);
                if (jsonResponse != null && jsonResponse.status == "OK" && jsonResponse.code == 200)
                {
                    // Each field is trimmed. A missing message or field makes Trim throw a
                    // NullReferenceException, which the catch below reports as a host-details
                    // failure.
                    string access_token = jsonResponse.message.access_token.Trim();
                    string brokerServer = jsonResponse.message.broker_server.Trim();
                    string hostDesc = jsonResponse.message.host_desc.Trim();
                    // The values are stored in the INI section named by the session code.
                    // CreateAttendedWebSocket and PrepareCommandLine read them back from there,
                    // not from memory.
                    ConfigurationIniFile.GetInstance.Write("AttendedBroker", brokerServer, SessionID);

                    ConfigurationIniFile.GetInstance.Write("Access_token", access_token, SessionID);
                    ConfigurationIniFile.GetInstance.Write("Script_hostdesc", hostDesc, SessionID);
                    // Also records the code, as both key and value, in the "AT" section.
                    ConfigurationIniFile.GetInstance.Write(SessionID, SessionID, "AT");

                    isValidated = true;
                }
                else
                {
                    Log.WriteLogFile("Ex @ Parsing ValidatedSessionIDResponse json object is null");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsThreadAborted())
                {
                    Log.WriteLogFile($"Ex @ ParseValidatedSessionIDResponse -Unable to get Attended Access Host Details {ex.ToString()}");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                }
            }

            return isValidated;
        }

        /// <summary>
        /// Connects to the broker websocket and blocks reading messages until a host entry matches
        /// the session code. A match sets hostDetails and sessionIDDetails. If no match arrives,
        /// hostDetails stays null and StartAttendedAccessConnection does not go on.
        /// </summary>
        private void CreateAttendedWebSocket()
        {
            Log.WriteLogFile("Create Attended WebSocket Started.");
            string _Username = SessionID;
            string access_token = ConfigurationIniFile.GetInstance.Read("Access_token", SessionID);
            string wsControlServer = ConfigurationIniFile.GetInstance.Read("AttendedBroker", SessionID);
            // The broker is looked up in order: the session's AttendedBroker value, then WB in the
            // Broker section, then the built-in default host.
            if (string.IsNullOrEmpty(wsControlServer))
            {
                wsControlServer = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                if (string.IsNullOrEmpty(wsControlServer))
                {
                    wsControlServer = "broker1.sample-host.example";
                }
            }

            string url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_A",
            wsControlServer, _Username, access_token, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());

            string proxyServer = string.Empty;
            string proxyUsername = string.Empty;
            string proxyPassword = string.Empty;

            // Proxy values are filled in only when a local proxy is configured. Otherwise empty
            // strings are passed to the client.
            if (CommonMethods.GetInstance.IsLocalProxyConfigured())
            {
                proxyServer = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                proxyUsername = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                proxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                Log.WriteLogFile("Attended : Local Proxy enabled");
            }

            // Each failed attempt raises retryCount. The 21st failure breaks out before sleeping,
            // so there are at most 21 attempts with 20 pauses of 500 ms between them.
            int retryCount = 0;
            while (true)
            {
                // The earlier client reference is dropped before a new client is made.
                if (RemotePCMainUI.GetInstance.webSocketForAttended != null)
                {
                    RemotePCMainUI.GetInstance.webSocketForAttended = null;
                }

                // The client is checked with isConnected right after it is built, so building it
                // is the connection attempt.
                RemotePCMainUI.GetInstance.webSocketForAttended = new RPCWebSocketClient(url, proxyServer, proxyUsername, proxyPassword);
                if (RemotePCMainUI.GetInstance.webSocketForAttended.isConnected)
                {
                    break;
                }
                else
                {
                    retryCount++;
                    if (retryCount >= 21)
                    {
                        Log.WriteLogFile("Attended WebSocketClient connection not succeded after 5 retries");
                        break;
                    }

                    Thread.Sleep(500);
                    Log.WriteLogFile($"WebSocketClient Creation For AttendedAccess Failed retryCount {retryCount}");
                }
            }

            // After a successful connect, replies are read until one names this host.
            if (RemotePCMainUI.GetInstance.webSocketForAttended.isConnected)
            {
                Log.WriteLogFile("WebSocket  for AttendedAccess created success.");
                bool isValidSessionIDResponse = false;
                // The loop ends only on a matching host, or through the returns for a closed
                // connection, a failed ping or an error reply. A reply whose first host name
                // differs from the code is skipped and the next reply is read.
                while (!isValidSessionIDResponse)
                {
                    string strSessionIDResponse = RemotePCMainUI.GetInstance.webSocketForAttended.RecieveDataAsString();
                    Log.WriteLogFile($"WebsocketBroker AttendedAccess response [{strSessionIDResponse}]");
                    // A null read is treated as empty text, and the loop reads again.
                    if (strSessionIDResponse == null)
                        strSessionIDResponse = string.Empty;
                    else
                    {
                        // "ConnectionClosed" and "Ping Failed..." are compared as exact strings. A
                        // closed connection returns without a status update and leaves the socket
                        // reference as it is.
                        if (strSessionIDResponse == "ConnectionClosed")
                        {
                            Log.WriteLogFile("Attended Connection closed...");
                            return;
                        }
                        else if (strSessionIDResponse == "Ping Failed...")
                        {
                            Log.WriteLogFile("Attended Connection Ping Failed...");
                            RemotePCMainUI.GetInstance.webSocketForAttended.CloseConnection();
                            RemotePCMainUI.GetInstance.webSocketForAttended = null;
                            return;
                        }
                        else if (strSessionIDResponse.Contains("\"desc\":\"invalid token\"") || strSessionIDResponse.Contains("\"desc\":\"invalid value passed for token\""))
                        {
                            Log.WriteLogFile($"Attended Connection [{strSessionIDResponse}]");
                            RemotePCMainUI.GetInstance.webSocketForAttended.CloseConnection();
                            RemotePCMainUI.GetInstance.webSocketForAttended = null;
                            access_token = ConfigurationIniFile.GetInstance.Read("HostAT", "RegSettings Instant");
                            return;
                        }
                        else if (strSessionIDResponse.ToLower().Contains("\"error\""))
                        {
                            Log.WriteLogFile($"Received error in broker: wait{strSessionIDResponse}");
                            RemotePCMainUI.GetInstance.webSocketForAttended.CloseConnection();
                            RemotePCMainUI.GetInstance.webSocketForAttended = null;
                            return;
                        }
                        else
                        {
                            try
                            {
                                // When deserialization throws, sessionIDDetails keeps its value
                                // from an earlier message, because it is a field and is not
                                // cleared first.
                                sessionIDDetails = JsonConvert.DeserializeObject<AttendedSessionIDDetails>(strSessionIDResponse);
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile($"Exception @ DeserializeObject to AttendedSessionIDDetails class: [{e.ToString()}]");
                            }

                            // Only the first entry of host_details is considered, and its
                            // host_name must equal the hyphen-free code.
                            if (sessionIDDetails != null && sessionIDDetails.host_details.Count > 0)
                            {
                                AttendedAccessHostDetail candidateHost = sessionIDDetails.host_details[0];
                                if (candidateHost.host_name == SessionID)
                                {
                                    hostDetails = candidateHost;
                                    isValidSessionIDResponse = true;
                                    // Stores the socket in the tracker under the host's machine
                                    // ID, replacing any earlier socket for that host.
                                    // webSocketForAttended still refers to the same socket.
                                    RemotePCMainUI.GetInstance.AttendedWebsocketTracker[hostDetails.machine_id] = RemotePCMainUI.GetInstance.webSocketForAttended;
                                }
                            }
                            else
                            {
                                // An empty or unparsed reply shows the failure message, and the
                                // loop keeps reading.
                                UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                                Log.WriteLogFile("Attended SessionID Details is Empty. SessionID Details[  ]");
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached after every retry has failed. CloseConnection is called on the
                // unconnected client before the reference is cleared.
                UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                RemotePCMainUI.GetInstance.webSocketForAttended.CloseConnection();
                RemotePCMainUI.GetInstance.webSocketForAttended = null;
                Log.WriteLogFile("Creating WebSocket for AttendedAccess Failed.");
            }
        }

        /// <summary>
        /// Checks the matched host, writes its details, builds the command line and launches the
        /// viewer. WriteHostDeatilsInINI must run first because it fills empty host_ip, version and
        /// host_os_version in hostDetails, and PrepareCommandLine then encodes those fields.
        /// </summary>
        private void ConnectToAttendedHost()
        {
            try
            {
                Log.WriteLogFile("Connect To Attended Host.");
                if (string.IsNullOrEmpty(hostDetails.machine_id))
                {
                    Log.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InstantHostDetailsFailed);
                    return;
                }

                // Only a host_status of exactly "0" counts as offline. Any other value, including
                // empty, goes on.
                if (hostDetails.host_status == "0")
                {
                    Log.WriteLogFile("System is in offline state. Aborting Instant Connection");
                    UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_HostOffline);
                    return;
                }

                WriteHostDeatilsInINI();

                string cmdLine = PrepareCommandLine();
                LaunchAttendedClassicCoreViewer(cmdLine);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ ConnectToAttendedHost {ex.ToString()}");
            }
        }

        /// <summary>
        /// Launches the viewer with the prepared arguments and records its process ID against the
        /// session code. It is public, so other code can call it as well.
        /// </summary>
        public void LaunchAttendedClassicCoreViewer(string cmdLine)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(cmdLine))
                {
                    Log.WriteLogFile($"CommandLine is empty cmdLine = {cmdLine}");
                    return; // should not be null
                }

                // The process ID from LaunchCoreViewer. A value of 0 or less is treated as a
                // failed launch.
                int intProcessID = RemotePCMainUI.GetInstance.LaunchCoreViewer(cmdLine);
                if (intProcessID > 0)
                {
                    if (RemotePCMainUI.GetInstance.AttendedSessionIDList != null)
                    {
                        // Keeps one tuple per code by removing the old entry before adding the new
                        // one, so KillInstantCoreViewer always finds the newest process ID.
                        Tuple<string, int> existingTuple = RemotePCMainUI.GetInstance.AttendedSessionIDList.FirstOrDefault(t => t.Item1 == SessionID);
                        if (existingTuple != null)
                        {
                            RemotePCMainUI.GetInstance.AttendedSessionIDList.Remove(existingTuple);
                        }
                    }

                    // BtnConnect_Click creates this list before the worker starts.
                    RemotePCMainUI.GetInstance.AttendedSessionIDList.Add(new Tuple<string, int>(SessionID, intProcessID));
                    // this fucntion will add all activesessions of Attended Host
                    if (sessionIDDetails != null)
                    {
                        RemotePCMainUI.GetInstance.AddToActiveAttendedConnectionList(sessionIDDetails);
                    }
                }
                else
                {
                    Log.WriteLogFile("AttendedAccess : Failed : LaunchCoreviewer.");
                    UpdateConnectionFailedStatus(string.Format(GalviRio.Properties.strings.String_InstantConnectionFailed, ProductInfo.Name));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception LaunchAttendedClassicCoreViewer = {ex.ToString()}");
            }
        }

        /// <summary>
        /// Finds running viewer processes by exe name and checks whether any main window title
        /// contains the session code. A match shows the already-running error and returns true.
        /// </summary>
        private bool CheckCoreViewerAlreadyRunningorNot()
        {
            bool isCoreViewerOpened = false;
            try
            {
                string viewerExeName = RemotePCMainUI.GetInstance.GetCoreViewerExeName(false);
                Process[] processes = Process.GetProcessesByName(viewerExeName);
                // Processes without a main window have an empty title and never match. The test is
                // a substring match, so the code 123456789 also matches a title that contains
                // 123456789012.
                string[] processTitle = Array.ConvertAll(processes, p => p.MainWindowTitle);
                foreach (string title in processTitle)
                {
                    if (title != null && title.Contains(SessionID))
                    {
                        isCoreViewerOpened = true;
                        Log.WriteLogFile($"Attended connection coreviewer already running [{title.ToString()}]");
                        UpdateConnectionFailedStatus(GalviRio.Properties.strings.Strings_ConnAlreadyRun);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ CheckCoreViewerAlreadyRunningorNot {ex.ToString()}");
            }

            return isCoreViewerOpened;
        }

        /// <summary>
        /// Fills defaults for missing host fields and writes the host details to INI sections named
        /// by the session code, the host machine ID and the host name.
        /// </summary>
        private void WriteHostDeatilsInINI()
        {
            try
            {
                Log.WriteLogFile("Updating SessionID Details in INI.");
                // The proxy list is written only when the host supplied one.
                if (!string.IsNullOrEmpty(hostDetails.proxy))
                {
                    WriteBestProxyInINIFile(hostDetails.proxy, SessionID, hostDetails.machine_id);
                }
                else
                {
                    Log.WriteLogFile("For instant access - No proxies received ");
                }

                // Empty host_ip, version and host_os_version are replaced in hostDetails itself,
                // not only in the INI file, so later readers see the defaults too.
                if (string.IsNullOrEmpty(hostDetails.host_ip))
                {
                    Log.WriteLogFile("hostIP is empty - setting [1.1.1.1]");
                    hostDetails.host_ip = "1.1.1.1";
                }

                if (string.IsNullOrEmpty(hostDetails.version))
                {
                    Log.WriteLogFile("hostversion is empty - setting PredefinedElements.VERSION 7.6.91");
                    hostDetails.version = "7.6.91";
                }

                if (string.IsNullOrEmpty(hostDetails.host_os_version))
                {
                    Log.WriteLogFile("hostversion is empty - setting [0.0] ");
                    hostDetails.host_os_version = "0.0";
                }

                // Written under the host_name section, which equals SessionID after the match in
                // CreateAttendedWebSocket. BroadCastInstantConnectionCloseMsg reads it back from
                // the SessionID section.
                ConfigurationIniFile.GetInstance.Write("Connected_Instant_HostMACID", hostDetails.machine_id, hostDetails.host_name);
                ConfigurationIniFile.GetInstance.Write("HostIP", hostDetails.host_ip, hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("HostUserName", hostDetails.username, hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostDetails.host_os_version, hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("IsStandaredHost", hostDetails.flag5, hostDetails.host_name);
                // HostOS and Attended go to both the session-code and the machine-ID sections, so
                // a lookup by either key finds them.
                ConfigurationIniFile.GetInstance.Write("HostOS", hostDetails.host_os, SessionID);
                ConfigurationIniFile.GetInstance.Write("HostOS", hostDetails.host_os, hostDetails.machine_id);

                ConfigurationIniFile.GetInstance.Write("Attended", "1", hostDetails.machine_id);
                ConfigurationIniFile.GetInstance.Write("Attended", "1", SessionID);
                ConfigurationIniFile.GetInstance.Write("HostVersion", hostDetails.version, SessionID);
                Log.WriteLogFile("Update SessionID Values in INI done.");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ UpdateHostDeatilsInINI {ex.ToString()}");
            }
        }

        /// <summary>
        /// Builds the viewer's space-separated positional arguments. Most values are Base64-encoded
        /// by EncryptString, while the access token and the LAN flag are added as plain text. An
        /// exception is logged and returns whatever had been built so far.
        /// </summary>
        private string PrepareCommandLine()
        {
            Log.WriteLogFile("Prepare CommandLine Started.");

            string cmdLine = string.Empty;

            try
            {
                // These are the values ParseValidatedSessionIDResponse wrote under the session
                // code.
                string brokerserver = ConfigurationIniFile.GetInstance.Read("AttendedBroker", SessionID);
                string AccessToken = ConfigurationIniFile.GetInstance.Read("Access_token", SessionID);
                string hostDesc = ConfigurationIniFile.GetInstance.Read("Script_hostdesc", SessionID);
                string _userMachineID = SessionID.Trim();
                string _Username = SessionID.Trim();
                string _instantAccessValidator = SessionID.Trim();

                string userMachineIDEnc = string.Empty;
                string strUsername = string.Empty;
                string viewerInfoKey = string.Empty;
                string sessSaltKey = string.Empty;
                string isAdmin = string.Empty;
                string isSound = string.Empty;
                string brokerserverEnc = string.Empty;
                string hostDescEnc = string.Empty;
                string hostipEnc = string.Empty;
                string hostMAcId = string.Empty;
                string version = string.Empty;
                string hostOS = string.Empty;
                string isStandaredHost = string.Empty;

                EncryptString(_userMachineID, ref userMachineIDEnc);
                EncryptString(_Username, ref strUsername);
                // Takes the first four characters of the code. Substring throws for a code shorter
                // than four; the catch then returns an empty string, and
                // LaunchAttendedClassicCoreViewer skips the launch. Codes that reach here are 9 or
                // 12 digits.
                EncryptString(SessionID.Trim().Substring(0, 4), ref viewerInfoKey);
                EncryptString(_instantAccessValidator, ref sessSaltKey);
                // isAdmin encodes "1" and isSound encodes "0". The same two encoded constants are
                // reused later for the receive-sound slot.
                EncryptString("1", ref isAdmin);
                EncryptString("0", ref isSound);
                EncryptString(brokerserver, ref brokerserverEnc);
                EncryptString(hostDesc, ref hostDescEnc);
                EncryptString(hostDetails.host_ip, ref hostipEnc);
                EncryptString(hostDetails.machine_id, ref hostMAcId);
                EncryptString(hostDetails.version, ref version);
                EncryptString(hostDetails.host_os_version, ref hostOS);
                EncryptString(hostDetails.flag3, ref isStandaredHost);

                // The LAN flag is computed from flag2 before the line is assembled.
                string LAN_TCPFlag = GetIsLANorTCP(hostDetails.flag2);

                // The field order is: user machine ID, host machine ID, viewer key, salt key,
                // admin, sound, broker, host IP, host description, receive-sound, version,
                // optional host OS, standard-host flag, token, LAN flag, LAUNCH_INSTANT. Fields
                // are positional, so reordering them changes what each position carries.
                cmdLine = string.Copy(userMachineIDEnc);
                cmdLine += " ";
                cmdLine += hostMAcId;
                cmdLine += " ";
                cmdLine += viewerInfoKey;
                cmdLine += " ";
                cmdLine += sessSaltKey;
                cmdLine += " ";
                cmdLine += isAdmin;
                cmdLine += " ";
                cmdLine += isSound;
                cmdLine += " ";
                cmdLine += brokerserverEnc;
                cmdLine += " ";
                cmdLine += hostipEnc;
                cmdLine += " ";
                cmdLine += hostDescEnc;
                cmdLine += " ";

                // if receive sound is checked, then allow host to play sound to viewer
                if (ConfigurationIniFile.GetInstance.Read("ReceiveSound", "General Settings") != "1")
                {
                    // The receive-sound slot gets encoded "0" unless ReceiveSound is "1", in which
                    // case it gets encoded "1".
                    cmdLine += isSound;
                }
                else
                {
                    cmdLine += isAdmin;
                }

                cmdLine += " ";
                cmdLine += version;
                // The host OS field is added only when IsWindows7orAbove is true. Without it,
                // every later field moves one position earlier.
                if (RemotePCMainUI.GetInstance.IsWindows7orAbove)
                {
                    cmdLine += " ";
                    cmdLine += hostOS;
                }
                cmdLine += " ";
                cmdLine += isStandaredHost;
                cmdLine += " ";
                cmdLine += AccessToken;
                cmdLine += " ";
                cmdLine += LAN_TCPFlag;
                cmdLine += " ";
                cmdLine += "LAUNCH_INSTANT";
                Log.WriteLogFile("Prepare CommandLine done");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ PrepareCommandLine {ex.ToString()}");
            }

            return cmdLine;
        }

        private string GetIsLANorTCP(string flag2)
        {
            string strFlag = "GO_TCP";
            try
            {
                if (!string.IsNullOrEmpty(flag2))
                {
                    string strHostPublicIP = string.Empty;
                    if (flag2.Contains(":"))
                    {
                        // Removes everything from the first colon on, dropping the port.
                        strHostPublicIP = flag2.Substring(0, flag2.IndexOf(':'));
                    }
                    else
                    {
                        strHostPublicIP = flag2;
                    }

                    string strVierwerPublicIP = string.Empty;
                    // This machine's public IP is the IP value in the General Settings section.
                    strVierwerPublicIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                    if (!string.IsNullOrEmpty(strVierwerPublicIP) && !string.IsNullOrEmpty(strHostPublicIP))
                    {
                        if (strVierwerPublicIP == strHostPublicIP)
                            strFlag = "GO_LAN";
                        else
                            strFlag = "GO_TCP";

                        strFlag += ":INSTANT";
                    }
                    else
                    {
                        Log.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                    }
                }
            }
            catch (Exception) { }

            return strFlag;
        }

        /// <summary>
        /// Writes the comma-separated proxy list to the INI file in two sections: one named by the
        /// Base64 form of the session code, the other by the host machine ID.
        /// </summary>
        private void WriteBestProxyInINIFile(string _ProxyList, string _UserName, string HostMachinID)
        {
            if (!string.IsNullOrEmpty(_ProxyList))
            {
                string strBestProxy1 = "";
                string strBestProxy2 = "";
                // For example, "p1,p2" gives HostBestProxy1=p1, HostBestProxy2=p2 and
                // HostBestProxyCount=2 in both sections. Entries are not trimmed on this path.
                string[] proxyCollection = _ProxyList.Split(',');
                bool isIPaddress = false;
                // The section name is the session code converted by
                // ExtensionClass.ConvertToBase64.
                string sessionIDInBase64 = ExtensionClass.ConvertToBase64(_UserName, ref isIPaddress);
                if (proxyCollection.Length > 0)
                {
                    try
                    {
                        for (int i = 1; i <= proxyCollection.Length; i++)
                        {
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + i.ToString(), proxyCollection[i - 1], sessionIDInBase64);
                            ConfigurationIniFile.GetInstance.Write("HostBestProxy" + i.ToString(), proxyCollection[i - 1], HostMachinID);
                        }

                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxyCollection.Length.ToString(), sessionIDInBase64);
                        ConfigurationIniFile.GetInstance.Write("HostBestProxyCount", proxyCollection.Length.ToString(), HostMachinID);
                    }
                    catch (Exception ex)
                    {
                        // If writing the numbered keys throws, only the first two entries are
                        // written, trimmed, as HostBestProxy and HostSecondBestProxy. The second
                        // one is empty when the list has a single entry.
                        Log.WriteLogFile($"Exception while writing best proxies in ini file, so we are going to old method. [{ex.ToString()}]");
                        strBestProxy1 = proxyCollection[0].Trim();

                        if (proxyCollection.Length > 1)
                            strBestProxy2 = proxyCollection[1].Trim();

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", strBestProxy1, sessionIDInBase64);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", strBestProxy2, sessionIDInBase64);

                        ConfigurationIniFile.GetInstance.Write("HostBestProxy", strBestProxy1, HostMachinID);
                        ConfigurationIniFile.GetInstance.Write("HostSecondBestProxy", strBestProxy2, HostMachinID);
                    }
                }
            }
        }

        /// <summary>
        /// True when the text contains at least one non-digit character. For example, "12a" gives
        /// true, while "123" and "" give false.
        /// </summary>
        private bool IsNotNumeric(string text)
        {
            Regex regex = new Regex(@"[^0-9]+");
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Produces the Base64 text of the UTF-8 bytes, for example "1" becomes "MQ==". A null
        /// input makes GetBytes throw an ArgumentNullException, which PrepareCommandLine catches.
        /// </summary>
        private void EncryptString(string plainString, ref string encString)
        {
            byte[] str = System.Text.Encoding.UTF8.GetBytes(plainString);
            encString = System.Convert.ToBase64String(str, 0);
        }

        #region Status Updates

        /// <summary>
        /// Element 0 is a CoreViewerPipeMsg name and element 2, when present, is the default status
        /// text. An empty list throws on the index and is logged.
        /// </summary>
        public void UpdateAttendedStatusFromCoreViewer(List<string> coreViewerMessageList)
        {
            try
            {
                string strStatus = string.Empty;
                string strMessagetype = coreViewerMessageList[0].ToString();
                if (coreViewerMessageList.Count > 2)
                {
                    strStatus = coreViewerMessageList[2];
                }

                // Enum.TryParse also accepts numeric strings for the enum values. A type that does
                // not parse ends the connection with element 2's text as the error.
                if (Enum.TryParse(strMessagetype, out CoreViewerPipeMsg msgType))
                {
                    switch (msgType)
                    {
                        // Cases that set strStatus replace element 2's text with a localized
                        // string. Cases that call UpdateConnectionFailedStatus keep element 2's
                        // text, which still goes into txtStatus below.
                        case CoreViewerPipeMsg.WaitingForRemoteUser:
                            strStatus = GalviRio.Properties.strings.String_WaitRemoteUser;
                            break;
                        case CoreViewerPipeMsg.RefusedConnection:
                            UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_RemoteUserRefusedConn);
                            break;
                        case CoreViewerPipeMsg.Connecting:
                        case CoreViewerPipeMsg.RetryConnection:
                            strStatus = GalviRio.Properties.strings.String_ConnectingInProgress;
                            break;
                        case CoreViewerPipeMsg.Authenticating:
                            strStatus = GalviRio.Properties.strings.String_Authenticating;
                            break;
                        case CoreViewerPipeMsg.Authenticated:
                            // Once authenticated, the controls are reset to accept a new code and
                            // the worker thread is aborted. Dispatcher.Invoke waits for the UI
                            // work to finish, and the null check skips it when there is no current
                            // Application.
                            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                            {
                                IsAttendedConnectionInProgress = false;
                                Log.WriteLogFile("Authenticated updating UI controls");
                                txtErrorText.Visibility = Visibility.Collapsed;
                                grdButtonSection.Visibility = Visibility.Visible;
                                txtSessionId.IsEnabled = true;
                                txtSessionId.Text = string.Empty;
                                txtSessionId.Focus();
                                grdConnectionProgress.Visibility = Visibility.Collapsed;
                                this.ClearCursor();
                                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                            });
                            break;
                        case CoreViewerPipeMsg.TokenValidationFailedLogout:
                            UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_InvalidEmailAddressPassword);
                            break;
                        case CoreViewerPipeMsg.ConnectionFailureError:
                            UpdateConnectionFailedStatus(GalviRio.Properties.strings.String_UnableToEstablishConnection);
                            break;

                        // A closed viewer resets the controls without showing any error text.
                        case CoreViewerPipeMsg.CoreViewerClosed:
                            UpdateConnectionFailedStatus("");
                            break;

                        default:
                            if (coreViewerMessageList.Count > 2)
                            {
                                strStatus = coreViewerMessageList[2];
                            }

                            break;
                    }

                    // txtStatus is updated for every type that parses, Authenticated included.
                    txtStatus.Text = strStatus;
                }
                else
                {
                    UpdateConnectionFailedStatus(strStatus);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ Instant UpdateStatusFromCoreViewer {ex.ToString()}");
            }
        }

        /// <summary>
        /// Can be called from any thread, because the work is queued with BeginInvoke and the
        /// caller returns before the UI changes. It also asks AbortThread to end the worker
        /// referenced in objListOfThreads.
        /// </summary>
        private void UpdateConnectionFailedStatus(string status)
        {
            try
            {
                Log.WriteLogFile($"Attended connection - Update Connection Failed Status [{status}]");
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    IsAttendedConnectionInProgress = false;
                    // An empty status shows no error text.
                    if (!string.IsNullOrEmpty(status))
                    {
                        txtErrorText.Text = status;
                        txtErrorText.Visibility = Visibility.Visible;
                    }

                    grdButtonSection.Visibility = Visibility.Visible;
                    txtSessionId.IsEnabled = true;
                    grdConnectionProgress.Visibility = Visibility.Collapsed;
                    this.ClearCursor();
                    ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.AttendedAccessThread);
                    // Each call starts its own 5-second timer that stops after its first tick.
                    // Because of this, any timer's tick hides whatever error text is showing at
                    // that moment.
                    DispatcherTimer timer = new DispatcherTimer()
                    {
                        Interval = TimeSpan.FromSeconds(5)
                    };
                    timer.Tick += delegate (object sender, EventArgs args)
                    {
                        timer.Stop();
                        txtErrorText.Visibility = Visibility.Collapsed;
                    };
                    timer.Start();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"Exception @ Instant UpdateConnectionFailedStatus {ex.ToString()}");
            }
        }

        /// <summary>
        /// Kills the viewer process recorded for the current code and waits for it to exit.
        /// </summary>
        private void KillInstantCoreViewer()
        {
            try
            {
                // Only the entry for the current session code is killed. A missing list or entry
                // throws and is logged.
                Process ps = Process.GetProcessById(RemotePCMainUI.GetInstance.AttendedSessionIDList.First(t => t.Item1 == SessionID).Item2);
                ps.Kill();
                // WaitForExit blocks the calling thread until the process has ended. The catch
                // does not log errors whose message contains "is not running".
                ps.WaitForExit();

                Log.WriteLogFile($"Killed instant coreviewer process with ID {ps.Id}");
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("is not running"))
                {
                    Log.WriteLogFile("Exception in killing the Instant CoreViewer process... " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sends an end-of-session message to the host through the attended websocket, stores the
        /// message in the INI file, and signals a named event.
        /// </summary>
        private void BroadCastInstantConnectionCloseMsg()
        {
            try
            {
                string hostMachineID = ConfigurationIniFile.GetInstance.Read("Connected_Instant_HostMACID", SessionID);
                // The placeholders are filled with Replace because the literal JSON braces would
                // make string.Format throw a FormatException. {2} and {0} both get the code, {3}
                // gets the host machine ID, and {1} gets this computer's name.
                string broadcastMessage = @"{""message_type"":""MESSAGE_TO"",""to_machine_id"":""{3}"",""to_username"":""{2}"",message_details:{""type"":""EndInsession"",""hostdesc"":""{0}"",""computerName"":""{1}""}}";
                broadcastMessage = broadcastMessage.Replace("{2}", SessionID);
                broadcastMessage = broadcastMessage.Replace("{3}", hostMachineID);
                broadcastMessage = broadcastMessage.Replace("{0}", SessionID);
                broadcastMessage = broadcastMessage.Replace("{1}", Environment.MachineName);

                // The message is also stored in the End_Instant_Session_Broadcast section, under a
                // key taken from the Username value in the DesktopIconClick section.
                ConfigurationIniFile.GetInstance.Write(
                    ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"),
                    broadcastMessage, "End_Instant_Session_Broadcast");
                // A send failure is caught here on its own, so the event below is still set.
                try
                {
                    if (RemotePCMainUI.GetInstance.webSocketForAttended != null)
                    {
                        if (RemotePCMainUI.GetInstance.webSocketForAttended.isConnected)
                        {
                            RemotePCMainUI.GetInstance.webSocketForAttended.SendData(broadcastMessage);
                            Log.WriteLogFile($"End session broadcastMsg success [{broadcastMessage}]");
                        }
                        else
                        {
                            Log.WriteLogFile("End session success broker connection is closed");
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("WebSocketForAttended is null");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"Exception @ Attended End session broadcastMsg Brodcast [{ex.ToString()}]");
                }

                // The named event is opened or created across the whole system. Because it is
                // manual-reset, it stays signaled until something resets it.
                EventWaitHandle endInSessionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_INSTANT_END_INSESSION_TO_SERVICE);
                endInSessionEvent.Set();
                Log.WriteLogFile($"BCICCM event set : {PredefinedGlobalEvents.GetInstance.EVENT_INSTANT_END_INSESSION_TO_SERVICE}");
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("is not running"))
                {
                    Log.WriteLogFile("Exception in killing the viewer process... " + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
        #endregion Status Updates

        #endregion Other Methods
    }
}
