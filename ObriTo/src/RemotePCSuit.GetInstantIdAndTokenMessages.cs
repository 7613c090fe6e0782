/*
 * Looks up a remote host by session code through a broker WebSocket, then starts a local viewer
 * process for it, with encrypted positional command-line arguments. GetInstantID runs in a loop on
 * its caller's thread. It builds the connection URL from settings and reconnects with a backoff on
 * failures, closed links and error replies. It reads messages until one host_details reply has
 * been handled, then returns the host's machine id. It shares state with the rest of the window:
 * webSockForInstant, storedSessionIDText, instantSessionIds, StoredSessionIDCompleteList and the
 * ini settings object. Every control change goes through the window's Dispatcher. The remaining
 * methods marshal logout, password-change and token prompts onto the UI thread, and one signals a
 * named system event.
 */
using System;
using GalviRio;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Web;
using System.Windows.Forms;
using ObriTo.Common;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using System.IO;
using ObriTo;
using WebSocketClient;
using ObriTo.Properties;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Instant Connections

        /// <summary>
        /// Blocks until the broker delivers a host_details reply. It never gives up on connection
        /// failures, waiting between attempts instead. The return value is the machine_id of the
        /// first host entry, and it may be empty. It returns early, without launching anything,
        /// when the host is offline, already open in a local viewer window, or has no machine id.
        /// Broker_server, when non-empty, overrides the configured broker. When an error is shown,
        /// OTAThread is aborted if it is still alive.
        /// </summary>
        public string GetInstantID(string hostUsername, string viewerToken, string Broker_server, Thread OTAThread = null)
        {
            // Stays empty until a non-empty host_details reply is parsed, and is the value
            // returned on every exit path.
            string Machine_ID = string.Empty;
            bool isMsgRecieved = false;
            string websock_url = string.Empty;
            // Counts consecutive failed connection attempts and drives the retry delay. It is
            // reset to zero once a connection succeeds.
            int checkConnectionCount = 0;
            // Counts broker error replies over the whole call and is never reset. After 20 errors
            // in one call, every later error waits the long delay.
            int brokerErrorCount = 0;
            // Declared above the label so a replacement token read after an invalid-token reply
            // survives the jump back and is used in the next URL.
            var access_token = viewerToken;
        // Every reconnect path jumps here. Everything below is re-read on each pass, so broker,
        // machine id and proxy settings changed in between take effect on the next attempt.
        hereWeGo:;
            string host_username = hostUsername;
            var username = hostUsername;
            string server = string.Empty;
            // The broker host comes from the argument first, then from the WB/Broker setting, and
            // finally from a built-in default when both are empty.
            if (string.IsNullOrEmpty(Broker_server))
            {
                server = ini.Read("WB", "Broker");
                if (string.IsNullOrEmpty(server))
                {
                    server = "broker1.relay-service.example";
                }
            }
            else
            {
                server = Broker_server;
            }

            if (string.IsNullOrEmpty(server))
            {
                server = "broker1.relay-service.example";
            }

            // Username, token and machine id go into the query string exactly as given. The
            // machine id is the trimmed General Settings ID with "_att" appended; an ID of
            // "ABC123" is sent as "ABC123_att".
            websock_url = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}&gzip_output=yes",
    server, username, access_token, ini.Read("ID", "General Settings").Trim() + "_att");
            RPCSuiteLog.WriteLogFile("Creating WebsockBroker Instant  [" + server + "]");
            // Any socket from an earlier attempt is closed if still connected and then dropped, so
            // only one instant socket is held in the shared field at a time.
            if (webSockForInstant != null)
            {
                if (webSockForInstant.isConnected)
                {
                    webSockForInstant.CloseConnection();
                }
                webSockForInstant = null;
            }
            #region ProxyCode

            string proxyip = string.Empty;
            string proxyport = string.Empty;
            string proxyusername = string.Empty;
            string proxypassword = string.Empty;
            string proxyurl = string.Empty;
            string proxyauthentication = ini.Read("proxytype", "Proxy Settings");

            // Only proxytype "1" or "2" enables the proxy. Any other value, including an empty
            // one, leaves proxyurl empty and the proxy credentials empty.
            if (proxyauthentication == "1" || proxyauthentication == "2")
            {
                proxyip = ini.Read("proxyip", "Proxy Settings");
                proxyport = ini.Read("proxyport", "Proxy Settings");
                proxyusername = ini.Read("username", "Proxy Settings");
                proxypassword = ini.Read("password", "Proxy Settings");
                if (!string.IsNullOrEmpty(proxyip))
                {
                    proxyurl = "http://" + proxyip + ":" + proxyport;
                }
            }
            #endregion ProxyCode

            // The connection state is checked right after construction, and a false value counts
            // as a failed attempt.
            webSockForInstant = new RPCWebSocketClient(websock_url, proxyurl, proxyusername, proxypassword);
            if (!webSockForInstant.isConnected)
            {
                checkConnectionCount++;
                // Backoff example: attempts 1 to 20 each wait 0.5 seconds before retrying; from
                // the 21st consecutive failure onward each wait is 120 seconds. There is no upper
                // limit on attempts.
                if (checkConnectionCount < 21)
                {
                    Thread.Sleep(500);
                }
                else
                {
                    Thread.Sleep(120000);
                }
                goto hereWeGo;
            }
            RPCSuiteLog.WriteLogFile("WebsockBroker Created Instant");

            // From here the counter only matters again after a later jump back to the label, where
            // it starts counting afresh.
            checkConnectionCount = 0;

            string stringReceived;
            // isMsgRecieved is set once a host_details reply has been handled (viewer launched or
            // empty-details error shown), which ends the loop. Each message is handled independently.
            while (!isMsgRecieved)
            {
                // Each pass reads one message. The text is null, a marker string for a closed
                // connection or a failed ping, or a JSON reply. Each branch below handles one of
                // these.
                stringReceived = webSockForInstant.RecieveDataAsString();
                RPCSuiteLog.WriteLogFile("WebsockBroker Instant [" + stringReceived + "]");
                // A null read becomes empty text and falls through to JSON parsing. Any exception
                // raised there is caught at the bottom of the loop, and the next message is read.
                if (stringReceived == null)
                {
                    stringReceived = string.Empty;
                }
                else if (stringReceived == "ConnectionClosed")
                {
                    RPCSuiteLog.WriteLogFile(stringReceived);
                    goto hereWeGo;
                }
                else if (stringReceived == "Ping Failed...")
                {
                    RPCSuiteLog.WriteLogFile(stringReceived);
                    webSockForInstant.CloseConnection();
                    webSockForInstant = null;
                    goto hereWeGo;
                }
                else if (stringReceived.Contains("\"desc\":\"invalid token\"") || stringReceived.Contains("\"desc\":\"invalid value passed for token\""))
                {
                    RPCSuiteLog.WriteLogFile(stringReceived);
                    webSockForInstant.CloseConnection();
                    webSockForInstant = null;
                    access_token = ini.Read("HostAT", "RegSettings Instant");
                    goto hereWeGo;
                }
                else if (stringReceived.ToLower().Contains("\"error\""))
                {
                    RPCSuiteLog.WriteLogFile("Received error in broker: wait" +
                        stringReceived);
                    webSockForInstant.CloseConnection();
                    webSockForInstant = null;
                    brokerErrorCount++;
                    // Example: the 3rd error in this call waits 500 ms; the 21st and every later
                    // one waits 120000 ms.
                    Thread.Sleep(brokerErrorCount < 21 ? 500 : 120000);
                    goto hereWeGo;
                }
                try
                {
                    // MaxJsonLength is raised to its maximum so large host lists are not rejected
                    // by the serializer's default size limit.
                    var jObj2nd = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    // A JSON object deserializes to a Dictionary of string to object, which is
                    // enumerable as key/value pairs. A JSON array or primitive makes the loop
                    // below throw, and the loop-level catch handles it.
                    ICollection results = jObj2nd.DeserializeObject(stringReceived) as ICollection;
                    string type = string.Empty;
                    // The "type" key is matched without regard to case. If both "type" and "Type"
                    // were present, the one enumerated last would win.
                    foreach (KeyValuePair<string, object> dic2 in results)
                    {
                        if (dic2.Key.ToLower() == "type")
                        {
                            type = dic2.Value.ToString();
                        }
                    }
                    // A reply with no type value is only logged. The loop then waits for the next
                    // message.
                    if (!string.IsNullOrEmpty(type))
                    {
                        switch (type.ToLower())
                        {
                            case "host_details":
                                {
                                    // An empty host list is detected by a literal text match. Only
                                    // a reply that passes this test is deserialized into the typed
                                    // model, and only its first host entry is used.
                                    if (!stringReceived.Contains("host_details\":[]") && !string.IsNullOrEmpty(stringReceived.Trim()))
                                    {
                                        AttendedSessionIDDetails resultHost = JsonConvert.DeserializeObject<AttendedSessionIDDetails>(stringReceived);
                                        Machine_ID = string.Empty;
                                        string hostIP = string.Empty;
                                        string IsCASHost = string.Empty;
                                        string isStandaredHost = string.Empty;
                                        string HostNameAg = resultHost.host_details[0].host_name;
                                        Machine_ID = resultHost.host_details[0].machine_id;
                                        hostIP = resultHost.host_details[0].host_ip;
                                        IsCASHost = resultHost.host_details[0].flag2;
                                        isStandaredHost = resultHost.host_details[0].flag5;
                                        string allProxies = string.Empty;
                                        allProxies = resultHost.host_details[0].proxy;
                                        string VersionAg = resultHost.host_details[0].version;
                                        string status = resultHost.host_details[0].host_status;
                                        string hostOSVersion = resultHost.host_details[0].host_os_version;
                                        string hostOS = resultHost.host_details[0].host_os;
                                        string Access_Token1 = resultHost.host_details[0].flag3;

                                        // These settings are written before the status checks, so
                                        // they are stored even when the host then turns out to be
                                        // offline or already in a session.
                                        ini.Write("Connected_Instant_HostMACID", Machine_ID, HostNameAg);
                                        ini.Write("HostIP", hostIP, Machine_ID);
                                        ini.Write("HostUserName", host_username, Machine_ID);
                                        ini.Write("HostOSDetails", hostOSVersion, Machine_ID);

                                        // For status "0" this delegate is queued, and then the
                                        // offline check further down matches as well and queues
                                        // its own. Both run in queue order at the same priority,
                                        // so the offline text set by the second replaces this one.
                                        if (status == "0") // getting status as 0
                                        {
                                            RPCSuiteLog.WriteLogFile(host_username + "- Recived as offline");
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                      new MethodInvoker(delegate
                                                      {
                                                          ErrorText.Text = "The session code is invalid.";
                                                          ErrorText.Visibility = Visibility.Visible;
                                                          SessionIdBox.IsEnabled = true;
                                                          DisableConnect.Visibility = Visibility.Collapsed;
                                                          SessionBtn.Visibility = Visibility.Visible;
                                                          instantConnectClose.Visibility = Visibility.Visible;
                                                          StartConnectStack.Visibility = Visibility.Collapsed;
                                                          ConnectingMsg.Content = "";
                                                          System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                                          // The abort runs on the UI thread when the delegate
                                                          // executes, not at the moment it is queued.
                                                          if (OTAThread != null && OTAThread.IsAlive)
                                                          {
                                                              OTAThread.Abort();
                                                          }
                                                      }));
                                        }
                                        else if (status == "2") //getting status as insession
                                        {
                                            RPCSuiteLog.WriteLogFile(host_username + "- Recived as Insession");
                                            foreach (string vl in Process.GetProcessesByName("RPCCoreViewer")
                                                     .Select(p => p.MainWindowTitle).ToArray())
                                            {
                                                // The length guard keeps Substring from receiving a
                                                // negative length. Example: a 15-character title
                                                // whose first 4 characters are "PC42" matches host
                                                // name "PC42".
                                                if (vl != null && vl.Length >= 11)
                                                {
                                                    if (vl.Substring(0, vl.Length - 11) == HostNameAg)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("System is in In" +
                                                                                      "-Session state. Aborting Instant Connection");
                                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                  new MethodInvoker(delegate
                                                                  {
                                                                      ErrorText.Visibility = Visibility.Collapsed;
                                                                      ErrorText.Text = ObriTo.Properties.strings.Strings_ConnAlreadyRun;
                                                                      ErrorText.Visibility = Visibility.Visible;
                                                                      SessionBtn.Visibility = Visibility.Visible;
                                                                      instantConnectClose.Visibility = Visibility.Visible;
                                                                      StartConnectStack.Visibility = Visibility.Collapsed;
                                                                      ConnectingMsg.Content = "";
                                                                      SessionIDIntellisense.Visibility = Visibility.Collapsed;
                                                                      SessionIdBox.IsEnabled = true;
                                                                      DisableConnect.Visibility = Visibility.Collapsed;
                                                                      ViewerUnableToConnect.Text = "";
                                                                      ViewerUnableToConnect.Visibility = Visibility.Collapsed;

                                                                      this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                                      if (OTAThread != null && OTAThread.IsAlive)
                                                                      {
                                                                          OTAThread.Abort();
                                                                      }
                                                                  }));
                                                        // Returns without saving proxies or launching a
                                                        // viewer, because a viewer for this host is already
                                                        // open.
                                                        return Machine_ID;
                                                    }
                                                }
                                            }
                                        }
                                        // Each error branch from here on queues the UI message and
                                        // then returns without saving proxies, building the
                                        // arguments or launching the viewer.
                                        if (status == "0")
                                        {
                                            RPCSuiteLog.WriteLogFile("System is in offline state. Aborting Instant Connection");
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                new MethodInvoker(delegate
                                                {
                                                    ErrorText.Visibility = Visibility.Collapsed;
                                                    ErrorText.Text = "The remote computer is offline at the moment";
                                                    ErrorText.Visibility = Visibility.Visible;
                                                    SessionBtn.Visibility = Visibility.Visible;
                                                    instantConnectClose.Visibility = Visibility.Visible;
                                                    StartConnectStack.Visibility = Visibility.Collapsed;
                                                    ConnectingMsg.Content = "";
                                                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                                                    SessionIdBox.IsEnabled = true;
                                                    DisableConnect.Visibility = Visibility.Collapsed;
                                                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                    if (OTAThread != null && OTAThread.IsAlive)
                                                    {
                                                        OTAThread.Abort();
                                                    }
                                                }));
                                            return Machine_ID;
                                        }
                                        // Without a machine id there is nothing to key the
                                        // settings or the viewer arguments on, so the attempt
                                        // stops with an error message.
                                        if (string.IsNullOrEmpty(Machine_ID))
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                            new MethodInvoker(delegate
                                            {
                                                ErrorText.Visibility = Visibility.Collapsed;
                                                ErrorText.Text = "Unable to get Attended Access Host Details";
                                                ErrorText.Visibility = Visibility.Visible;
                                                SessionBtn.Visibility = Visibility.Visible;
                                                instantConnectClose.Visibility = Visibility.Visible;
                                                StartConnectStack.Visibility = Visibility.Collapsed;
                                                ConnectingMsg.Content = "";
                                                RPCSuiteLog.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
                                                SessionIDIntellisense.Visibility = Visibility.Collapsed;
                                                SessionIdBox.IsEnabled = true;
                                                DisableConnect.Visibility = Visibility.Collapsed;
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                if (OTAThread != null && OTAThread.IsAlive)
                                                {
                                                    OTAThread.Abort();
                                                }
                                            }));
                                            return Machine_ID;
                                        }
                                        // to handle proxy for instant access
                                        if (!string.IsNullOrEmpty(allProxies))
                                        {
                                            SaveBestProxy(allProxies, storedSessionIDText, Machine_ID);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("For instant access - No proxies received ");
                                        }
                                        // An empty host IP is replaced by a fixed value, so the
                                        // host-IP argument is built from a non-empty value.
                                        if (string.IsNullOrEmpty(hostIP))
                                        {
                                            RPCSuiteLog.WriteLogFile("hostIP - InstantRC- so setting [1.1.1.1]");
                                            hostIP = "1.1.1.1";
                                        }
                                        // The version falls back first to the running app's
                                        // version and then to a fixed string, so the version
                                        // argument is never built from an empty value.
                                        if (string.IsNullOrEmpty(VersionAg))
                                        {
                                            VersionAg = App.Version;
                                            if (string.IsNullOrEmpty(VersionAg))
                                            {
                                                VersionAg = "7.5.1";
                                            }
                                        }
                                        // A missing or blank hostOSVersion falls back to "0.0".
                                        if (string.IsNullOrEmpty(hostOSVersion) || string.IsNullOrEmpty(hostOSVersion.Trim()))
                                        {
                                            hostOSVersion = "0.0";
                                        }

                                        if (string.IsNullOrEmpty(isStandaredHost) || (isStandaredHost == "0"))
                                        {
                                            ini.Write("IsStandaredHost", isStandaredHost, HostNameAg);
                                        }
                                        else
                                        {
                                            ini.Write("IsStandaredHost", isStandaredHost, HostNameAg);
                                        }

                                        // The viewer mode defaults to "GO_TCP". When flag2 is
                                        // present, the part before its first colon is compared
                                        // with the viewer's own IP setting. Example: flag2
                                        // "X:5000" with IP setting "X" gives "GO_LAN:INSTANT", and
                                        // a different IP gives "GO_TCP:INSTANT". If either side is
                                        // empty, the mode stays plain "GO_TCP" and only a log line
                                        // is written.
                                        string viewerMode = "GO_TCP";
                                        if (!string.IsNullOrEmpty(IsCASHost))
                                        {
                                            string requestFrom = string.Empty;
                                            if (IsCASHost.Contains(":"))
                                            {
                                                requestFrom = IsCASHost.Substring(0, IsCASHost.IndexOf(':'));
                                            }
                                            else
                                            {
                                                requestFrom = IsCASHost;
                                            }

                                            string viewerIP = string.Empty;
                                            viewerIP = ini.Read("IP", "General Settings");
                                            if (!string.IsNullOrEmpty(viewerIP) && !string.IsNullOrEmpty(requestFrom))
                                            {
                                                if (viewerIP == requestFrom)
                                                {
                                                    viewerMode = "GO_LAN";
                                                }
                                                else
                                                {
                                                    viewerMode = "GO_TCP";
                                                }
                                                viewerMode += ":INSTANT";
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                                            }
                                        }
                                        RPCSuiteLog.WriteLogFile("After websocket params validation");
                                        RPCSuiteLog.WriteLogFile("Before commandline preparation");
                                        // The host OS and the attended flag are written both under
                                        // the session code and under the machine id. If hostOS is
                                        // null, ToString throws here, the loop-level catch logs
                                        // it, and nothing is launched for this message.
                                        ini.Write("HostOS", hostOS.ToString(), storedSessionIDText);
                                        ini.Write("HostOS", hostOS.ToString(), Machine_ID);
                                        ini.Write("Attended", "1", Machine_ID);
                                        ini.Write("Attended", "1", storedSessionIDText);
                                        // The relay host, broker and session token are read from
                                        // settings kept under the session code; this method does
                                        // not write them.
                                        string relayHost = ini.Read("Script_hostdesc", storedSessionIDText);
                                        string broker = ini.Read("AttendedBroker", storedSessionIDText);
                                        string hostSessionToken = ini.Read("Access_token", storedSessionIDText);
                                        // Host description, description type and host name all
                                        // equal the trimmed session code, so three of the
                                        // encrypted arguments are built from the same input.
                                        string hostdesc = storedSessionIDText.Trim();
                                        string hostdescType = storedSessionIDText.Trim();
                                        string hostname = storedSessionIDText.Trim();
                                        string encHostdesc = string.Empty;
                                        string encHostdescType = string.Empty;
                                        string hostKey = string.Empty;
                                        string password = string.Empty;
                                        string sessionType = string.Empty;
                                        string sound = string.Empty;
                                        string encBroker = string.Empty;
                                        string encRelayHost = string.Empty;
                                        string encHostIP = string.Empty;
                                        string encMachineID = string.Empty;
                                        string encVersion = string.Empty;
                                        string encHostOSVersion = string.Empty;
                                        string encAccessToken = string.Empty;

                                        //Encrypting password
                                        EncryptPasswords(hostdesc, ref encHostdesc);
                                        EncryptPasswords(hostdescType, ref encHostdescType);
                                        // The key box is set on the UI thread to the first four
                                        // characters of the session code, and the same four
                                        // characters are encrypted as the host key just after. A
                                        // trimmed code shorter than four characters makes
                                        // Substring throw.
                                        Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                               new MethodInvoker(delegate
                                                               {
                                                                   HostKeyForInstant.Password = storedSessionIDText.Trim().Substring(0, 4);
                                                               }));

                                        EncryptPasswords(storedSessionIDText.Trim().Substring(0, 4), ref hostKey);
                                        EncryptPasswords(hostname, ref password);
                                        // The encrypted constants "1" and "0" serve as the session
                                        // type and the default sound flag. They are reused in the
                                        // configurable sound position below.
                                        EncryptPasswords("1", ref sessionType);

                                        EncryptPasswords("0", ref sound);

                                        EncryptPasswords(broker, ref encBroker);
                                        EncryptPasswords(relayHost, ref encRelayHost);
                                        EncryptPasswords(hostIP, ref encHostIP);
                                        EncryptPasswords(Machine_ID, ref encMachineID);
                                        EncryptPasswords(VersionAg, ref encVersion);
                                        EncryptPasswords(hostOSVersion, ref encHostOSVersion);
                                        EncryptPasswords(Access_Token1, ref encAccessToken);

                                        // Arguments are space-separated and positional:
                                        // description, machine id, host key, password, session
                                        // type, sound, broker, host IP, relay host, received-sound
                                        // flag, version, an optional OS version, access token,
                                        // plain session token, viewer mode and "LAUNCH_INSTANT".
                                        // That makes 15 tokens, or 16 with the OS version.
                                        string arguments = encHostdesc;
                                        arguments += " ";
                                        arguments += encMachineID;

                                        arguments += " ";
                                        arguments += hostKey;

                                        arguments += " ";
                                        arguments += password;

                                        arguments += " ";
                                        arguments += sessionType;

                                        arguments += " ";
                                        arguments += sound;

                                        arguments += " ";
                                        arguments += encBroker;

                                        arguments += " ";
                                        arguments += encHostIP;

                                        arguments += " ";
                                        arguments += encRelayHost;

                                        arguments += " ";
                                        // "ReceiveSound" set to "1" places the encrypted "1" in
                                        // this position. Any other value, including empty, places
                                        // the encrypted "0".
                                        if (ini.Read("ReceiveSound", "General Settings") != "1")
                                        {
                                            arguments += sound;
                                        }
                                        else
                                        {
                                            arguments += sessionType;
                                        }
                                        arguments += " ";
                                        arguments += encVersion;

                                        // The OS-version token is added only when
                                        // App.IsWindows7orAbove is true. Without it, every later
                                        // token moves up one position.
                                        if (App.IsWindows7orAbove)
                                        {
                                            arguments += " ";
                                            arguments += encHostOSVersion;
                                        }
                                        arguments += " ";
                                        arguments += encAccessToken;

                                        arguments += " ";
                                        // The session token read from settings is passed
                                        // unencrypted, as is the viewer mode that follows.
                                        arguments += hostSessionToken.ToString();

                                        arguments += " ";
                                        arguments += viewerMode;

                                        arguments += " ";
                                        arguments += "LAUNCH_INSTANT";
                                        RPCSuiteLog.WriteLogFile("After commandline preparation");
                                        RPCSuiteLog.WriteLogFile("Before coreviewer launch");
                                        try
                                        {
                                            // The classic-menu choice is read from a settings
                                            // section named by the username stored under
                                            // DesktopIconClick.
                                            string CoreviewerClassicMenu = ini.Read("CoreviewerClassicMenu", ini.Read("Username", "DesktopIconClick"));
                                            RPCSuiteLog.WriteLogFile("$$$$GID : Coreviewer Classic Menu Value [" + CoreviewerClassicMenu + "]");
                                            Process CoreViewerProc = null;
                                            // The executable folder depends on the system. When
                                            // the UDP libraries are present, or the OS is 32-bit,
                                            // the viewer runs from the install folder; otherwise
                                            // it runs from the legacy subfolder. In each case an
                                            // empty or "0" classic-menu value picks
                                            // RPCCoreViewer.exe. Any other value picks
                                            // RPCCoreViewerL.exe when that file exists in the
                                            // install folder, and falls back to RPCCoreViewer.exe
                                            // when it does not.
                                            if (IsUDPdllsExists())
                                            {
                                                if ((string.IsNullOrEmpty(CoreviewerClassicMenu)) || CoreviewerClassicMenu == "0")
                                                {
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                                else if ((System.IO.File.Exists(App.InstallPath + "RPCCoreViewerL.exe")))
                                                {
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewerL.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("$$$$RPC : CoreViewerL Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("RPCCoreviewerL not existed, so launching new menu style coreviewer");
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                            }
                                            else if (!Environment.Is64BitOperatingSystem)
                                            {
                                                if ((string.IsNullOrEmpty(CoreviewerClassicMenu)) || CoreviewerClassicMenu == "0")
                                                {
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                                else if ((System.IO.File.Exists(App.InstallPath + "RPCCoreViewerL.exe")))
                                                {
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewerL.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("$$$$RPC : CoreViewerL Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("RPCCoreviewerL not existed, so launching new menu style coreviewer");
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "RPCCoreViewer.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                            }
                                            else
                                            {
                                                if ((string.IsNullOrEmpty(CoreviewerClassicMenu)) || CoreviewerClassicMenu == "0")
                                                {
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "legacy\\RPCCoreViewer.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("RPC : Legacy CoreViewer Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                                else if ((System.IO.File.Exists(App.InstallPath + "RPCCoreViewerL.exe")))
                                                {
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "legacy\\RPCCoreViewerL.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("$$$$RPC : CoreViewerL Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("RPCCoreviewerL not existed, so launching new menu style coreviewer");
                                                    CoreViewerProc = Process.Start(new ProcessStartInfo(App.InstallPath + "legacy\\RPCCoreViewer.exe", arguments));
                                                    RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + CoreViewerProc.Id);
                                                }
                                            }
                                            RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with mode : " + viewerMode);
                                            // The session code is added to the stored list at most
                                            // once. instantSessionIds maps it to the new viewer's
                                            // process id, and any earlier id for the same code is
                                            // removed first, because Add would throw on a
                                            // duplicate key.
                                            if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
                                            {
                                                StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
                                            }
                                            if (instantSessionIds.ContainsKey(storedSessionIDText))
                                            {
                                                instantSessionIds.Remove(storedSessionIDText);
                                            }
                                            instantSessionIds.Add(storedSessionIDText, CoreViewerProc.Id);

                                        }
                                        catch (Exception ex1)
                                        {
                                            // Reached when Process.Start or the bookkeeping
                                            // throws, including when Process.Start returns null
                                            // and reading Id fails. The viewer is then started
                                            // through ImpersonationUtils, and the process id it
                                            // returns is recorded in the same way.
                                            try
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex1.ToString() + "], so going with Impersonation method  ");
                                                int procId = ImpersonationUtils.LaunchAsCurrentUser(@"RPCCoreViewer.exe " + arguments, "RPCCoreViewer.exe");
                                                if (!StoredSessionIDCompleteList.Contains(storedSessionIDText.ToString()))
                                                {
                                                    StoredSessionIDCompleteList.Add(storedSessionIDText.ToString());
                                                }
                                                if (instantSessionIds.ContainsKey(storedSessionIDText))
                                                {
                                                    instantSessionIds.Remove(storedSessionIDText);
                                                }
                                                instantSessionIds.Add(storedSessionIDText, procId);
                                            }
                                            catch (Exception ex2)
                                            {
                                                // If the fallback launch also fails, the failure is
                                                // only logged. The loop still ends below, and the
                                                // machine id is returned.
                                                RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + ex2.ToString() + "]");
                                            }
                                        }
                                        RPCSuiteLog.WriteLogFile("After coreviewer launch");

                                        // Saving Session ID and Username  to local storage on succesful viewer launch
                                        try
                                        {
                                            string dataPath = AppDomain.CurrentDomain.BaseDirectory;
                                            dataPath = App.dataPath;

                                            // Rewrites StoredValues.xml as a Data root holding a
                                            // SessionIDs list and a Usernames list, replacing any
                                            // earlier file. It runs even if both launch attempts
                                            // failed.
                                            XElement allSessions = new XElement("Data",
                                            new XElement("SessionIDs", from emp in StoredSessionIDCompleteList
                                                                       select new XElement("sessionID", emp)));

                                            allSessions.Add(new XElement("Usernames", from emp in StoredUsernameCompleteList
                                                                                      select new XElement("Username", emp)));

                                            allSessions.Save(dataPath + "StoredValues.xml");
                                        }
                                        catch
                                        {
                                            RPCSuiteLog.WriteLogFile("error reading \"StoredValues.xml\".");
                                        }
                                        // A handled host_details reply ends the loop, and the
                                        // method returns the machine id.
                                        isMsgRecieved = true;
                                    }
                                    else
                                    {
                                        // An empty host list, or blank text, shows the
                                        // host-details error and ends the loop without launching
                                        // anything.
                                        if (stringReceived.Contains("host_details\":[]") || string.IsNullOrEmpty(stringReceived.Trim()))
                                        {
                                            RPCSuiteLog.WriteLogFile("Received empty host details");
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                            new MethodInvoker(delegate
                                            {
                                                ErrorText.Visibility = Visibility.Collapsed;
                                                ErrorText.Text = "Unable to get Attended Access Host Details";
                                                ErrorText.Visibility = Visibility.Visible;
                                                SessionBtn.Visibility = Visibility.Visible;
                                                instantConnectClose.Visibility = Visibility.Visible;
                                                StartConnectStack.Visibility = Visibility.Collapsed;
                                                ConnectingMsg.Content = "";
                                                RPCSuiteLog.WriteLogFile("Unable to fetch macid of host. Aborting Instant Connection");
                                                SessionIDIntellisense.Visibility = Visibility.Collapsed;
                                                SessionIdBox.IsEnabled = true;
                                                DisableConnect.Visibility = Visibility.Collapsed;
                                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                                                if (OTAThread != null && OTAThread.IsAlive)
                                                {
                                                    OTAThread.Abort();
                                                }
                                            }));
                                            isMsgRecieved = true;
                                        }
                                    }
                                }
                                break;
                            // An incremental update whose first host entry has status "2" closes
                            // this viewer's whiteboard toolbar and resets the connect controls.
                            // Other statuses are ignored, and this case never ends the loop.
                            case "incremental_host_details":
                                {
                                    try
                                    {
                                        if (!stringReceived.Contains("incremental_host_details\":[]") && !string.IsNullOrEmpty(stringReceived.Trim()) && !string.IsNullOrEmpty(stringReceived))
                                        {
                                            if (JsonConvert.DeserializeObject<AttendedSessionIDDetails>(stringReceived).host_details[0].host_status == "2")
                                            {
                                                try
                                                {
                                                    // Invoke is synchronous, so the toolbar is removed
                                                    // from the dictionary and closed before the control
                                                    // reset is queued. Any exception from it is
                                                    // discarded.
                                                    this.Dispatcher.Invoke(() =>
                                                    {
                                                        WhiteBoardToolbar toolbarIns;

                                                        if (ViewerWhiteboardToolbarThreadDict.TryGetValue(Pipe_HostDesc, out toolbarIns))
                                                        {
                                                            if (toolbarIns != null)
                                                            {
                                                                // close wb window
                                                                ViewerWhiteboardToolbarThreadDict.Remove(Pipe_HostDesc);
                                                                toolbarIns.Close();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            RPCSuiteLog.WriteLogFile("Did not find ViewerWhiteboardToolbar");
                                                        }

                                                    });
                                                }
                                                catch (Exception ex)
                                                { }


                                                // SessionBtn is made visible and then collapsed in
                                                // the same delegate, so it ends collapsed, with
                                                // DisableConnect shown instead.
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                  new MethodInvoker(delegate
                                                                  {
                                                                      try
                                                                      {
                                                                          SessionIdBox.IsEnabled = true;
                                                                          SessionIdBox.Focus();
                                                                          ErrorText.Text = String.Empty;
                                                                          ErrorText.Visibility = Visibility.Collapsed;
                                                                          SessionBtn.Visibility = Visibility.Visible;
                                                                          instantConnectClose.Visibility = Visibility.Visible;
                                                                          DisableConnect.Visibility = Visibility.Visible;
                                                                          SessionBtn.Visibility = Visibility.Collapsed;
                                                                          StartConnectStack.Visibility = Visibility.Collapsed;
                                                                          ConnectingMsg.Content = "";
                                                                          SessionIDIntellisense.Visibility = Visibility.Collapsed;
                                                                          System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                                                          if (OTAThread != null && OTAThread.IsAlive)
                                                                          {
                                                                              try
                                                                              {
                                                                                  OTAThread.Abort();
                                                                              }
                                                                              catch (Exception ex2) { }
                                                                          }
                                                                      }
                                                                      catch (Exception ex)
                                                                      {
                                                                          RPCSuiteLog.WriteLogFile("E @ SessionIdBox 1 [" + ex.ToString() + "]");
                                                                          System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                                                      }
                                                                  }));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception in incremental_host_details OTA [" + ex.ToString() + "]");
                                    }
                                }
                                break;
                            // Unknown message types are logged with their full text, and the loop
                            // keeps reading.
                            default:
                                RPCSuiteLog.WriteLogFile("Unknown type " + type + " received from broker");
                                RPCSuiteLog.WriteLogFile(stringReceived);
                                break;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                    }

                }
                catch (Exception e)
                {

                    // Only the exception message is logged. Every parse or handling failure,
                    // including one partway through a host_details reply before launch, leaves the
                    // loop running so the next message is read.
                    RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call[GetInstant ID]: " + e.Message);
                }
            }
            // Reached only after isMsgRecieved has been set by a handled host_details reply; every
            // other exit is an early return.
            return Machine_ID;
        }

        /// <summary>
        /// Runs the tray logout on the UI thread with null sender and event arguments. Invoke
        /// blocks the caller until it has finished.
        /// </summary>
        public void LogoutFormTry_Click()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
        new MethodInvoker(delegate
        {
            logoutFromTray(null, null);
        }));
        }

        /// <summary>
        /// Clears App.HasPasswordChanged before running the logout menu handler, synchronously on
        /// the UI thread.
        /// </summary>
        public void LogoutForInvalidToken()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                  new MethodInvoker(delegate
                  {
                      App.HasPasswordChanged = false;
                      logoutToolStripMenuItem_Click(null, null);
                  }));
        }


        /// <summary>
        /// Opens the machine-wide manual-reset event "Global\RPCHostConnected", creating it
        /// unsignaled if needed, and sets it. Because it is manual-reset, it stays signaled,
        /// releasing every waiter, until something resets it. Failures such as a denied access to
        /// the global name are only logged.
        /// </summary>
        private void HandleHostConnectedMsg()
        {
            try
            {

                EventWaitHandle hostConnectedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostConnected");

                hostConnectedEvent.Set();
                RPCSuiteLog.WriteLogFile("Host-connected event set");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the password-changed message on the UI thread after clearing
        /// App.HasPasswordChanged. The logout runs only when the message box returns true, and the
        /// cursor is reset to the arrow either way.
        /// </summary>
        private void HandlePasswordChangeMsg()
        {
            try
            {
                string passwordChangeMessage = ObriTo.Properties.strings.String_ThePasswordForThisAccountHasBeenChangedMessage;
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate
                    {
                        App.HasPasswordChanged = false;
                        bool msgBoxInput = CommonUtilityFunctions.ShowMsgBox(this, passwordChangeMessage, 1, "", 0, false, false);
                        if (msgBoxInput)
                        {
                            LogoutForSSOSettingsChanged();
                        }
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the token error on the UI thread. On confirmation it writes LogoutRequired "0"
        /// into RPCSettings.ini under the current username's section, using its own IniFile
        /// instance, and then logs out. Exceptions raised inside the dispatched call reach the
        /// caller through Invoke and are logged here.
        /// </summary>
        private void HandleTokenInvalidateMsg()
        {
            try
            {
                string msgText = ObriTo.Properties.strings.TokenError;
                this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new MethodInvoker(delegate
                    {
                        App.HasPasswordChanged = false;
                        bool msgBoxInput = CommonUtilityFunctions.ShowMsgBox(this, msgText, 1, "", 0, false, false);
                        if (msgBoxInput)
                        {
                            IniFile m_objIniFile = new IniFile("RPCSettings.ini");
                            string Username_txt = m_objIniFile.Read("Username", "DesktopIconClick");
                            m_objIniFile.Write("LogoutRequired", "0", Username_txt);
                            LogoutForSSOSettingsChanged();
                        }
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception Handling password change: " + ex.Message);
            }
        }
        #endregion
    }
}
