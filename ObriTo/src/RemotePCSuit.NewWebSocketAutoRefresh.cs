/*
 * Keeps a WebSocket to the broker open for the logged-in account and turns each message it pushes
 * into local state. That state takes the form of settings written to INI sections, host-list JSON
 * queued and cached to per-user files, named global events signalled and worker threads started.
 * StartNewWesockAutoRefresh runs an outer loop that builds the connect URL and proxy details from
 * the INI file, replaces the shared webSockForHostList client, and retries failed connects after
 * 500 ms, then after 2 minutes. An inner loop reads messages while the INI says the user is logged
 * in and ServiceType is neither 2 nor 3. It drops most repeats of the previous message and sends
 * closed connections, ping failures and error replies back to the outer loop to reconnect. Other
 * messages are parsed as a JSON object, their known keys collected, and their "type" chosen in a
 * switch.
 */
using System;
using GalviRio;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using Newtonsoft.Json;
using ObriTo.Common;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Blocks its caller with Thread.Sleep pauses of up to 2 minutes and with receive calls for
        /// as long as the connection is kept, and reaches the UI only through Dispatcher.Invoke, so
        /// calling it on the UI thread would freeze the window. The method returns on logout, on
        /// some message types, after repeated invalid tokens, or after an exception outside message
        /// parsing.
        /// </summary>
        public void StartNewWesockAutoRefresh()
        {
            // Rebuilt on every pass of the outer loop, so a broker or token change in the INI is
            // picked up on the next reconnect.
            string wsRPCBrokerURL = string.Empty;
            // Counts failed connects in a row and is reset only by a successful connect. Values 1
            // to 20 retry after 500 ms, and 21 and up retry after 120000 ms (2 minutes).
            int wsSkcounter = 0;
            // Counts broker replies containing "error" that led to a reconnect, using the same 20
            // and 21 thresholds as failed connects. It is cleared once any message gets past the
            // error checks.
            int wsInvalidTokenCounter = 0;
            // Set after the first invalid-token reply so that a second one in a row logs the user
            // out instead of reconnecting. Cleared when a message gets past the error checks.
            bool bNotLoggedInErrorHandled = false;
            // Chooses the pause after a closed connection: true gives 1 s and is set false by that
            // pause. A second close with no real message in between therefore waits 10 s. It lives
            // outside the loop, so it survives reconnects.
            bool bSendPingAfterSleep = true ;

            while (true)
            {
                // Set only by branches that want a fresh connection. When the inner loop ends with
                // it false, control reaches the break at the bottom and the method ends.
                bool bRestartWebSocket = false;

                try
                {
                    // Checked again on every pass, including each reconnect, so a logout written
                    // to the INI stops further retries.
                    if (ini.Read("Login", "DesktopIconClick").ToString() != "true")
                    {
                        RPCSuiteLog.WriteLogFile("Comingout from websocket creation, since account got logged out");
                        return;
                    }

                    // The access token is stored in a section named after the user, so Username
                    // must be read before the token.
                    string sUserName = ini.Read("Username", "DesktopIconClick");
                    string sAccessToken = ini.Read(sUserName, "AT");
                    string sViewerAT = ini.Read("ViewerAT", "AT");

                    // An update_broker_server_details message writes this key. The new host is
                    // used from the next connect on.
                    string broker = ini.Read("WB", "Broker");
                    if (string.IsNullOrEmpty(broker))
                    {
                        // Fallback host when no WB value is stored in the Broker section.
                        broker = "broker1.example";
                    }

                    // The username parameter carries the access token and token carries the viewer
                    // token. machine_id is the trimmed General Settings ID plus "_S", so an ID of
                    // " 42 " gives machine_id=42_S.
                    wsRPCBrokerURL = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S&gzip_output=yes", broker, sAccessToken, sViewerAT, ini.Read("ID", "General Settings").Trim());
                    RPCSuiteLog.WriteLogFile("Wss log [" + broker + "]");

                    #region close previous ws if alive
                    // Drops any client left from an earlier pass. Exceptions while closing are
                    // swallowed so they cannot stop the reconnect, but if CloseConnection throws,
                    // the field keeps the old client until the assignment below replaces it.
                    try
                    {
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    #endregion

                    // Empty strings mean no proxy. They are passed to the client as they are when
                    // proxytype is neither 1 nor 2.
                    string proxyip = string.Empty;
                    string proxyport = string.Empty;
                    string proxyUsername = string.Empty;
                    string proxyPassword = string.Empty;
                    string proxyFullPath = string.Empty;

                    // Only proxy types "1" and "2" read proxy settings, and both are handled alike
                    // here.
                    if (ini.Read("proxytype", "Proxy Settings") == "1" || ini.Read("proxytype", "Proxy Settings") == "2")
                    {
                        proxyip = ini.Read("proxyip", "Proxy Settings");
                        proxyport = ini.Read("proxyport", "Proxy Settings");
                        proxyUsername = ini.Read("username", "Proxy Settings");
                        proxyPassword = ini.Read("password", "Proxy Settings");
                        if (proxyip != null && proxyip != string.Empty)
                        {
                            proxyFullPath = "http://" + proxyip + ":" + proxyport;
                        }
                    }
                    RPCSuiteLog.WriteLogFile("Ws S");

                    // Replaces the shared field that the receive loop and the error branches below
                    // read and close.
                    webSockForHostList = new RPCWebSocketClient(wsRPCBrokerURL, proxyFullPath, proxyUsername, proxyPassword);

                    RPCSuiteLog.WriteLogFile("Ws E");

                    // Checked right after construction. A client that is not connected stays in
                    // the field until the next pass closes and replaces it.
                    if (!webSockForHostList.isConnected)
                    {
                        // Clears any override cursor on the UI thread; Invoke waits for it, and
                        // the null-conditional calls skip it when there is no Application or
                        // Dispatcher. The same block recurs on each failure and exit path below.
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        });


                        wsSkcounter++;
                        // Example: the first 20 failures wait 500 ms each, 10 s in all. From the
                        // 21st on, every attempt waits 2 minutes until one succeeds and resets the
                        // counter.
                        if (wsSkcounter < 21)
                        {
                            RPCSuiteLog.WriteLogFile("^^^^WebsockBroker Creation failed");
                            Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(120000);
                            continue;
                        }
                    }
                    else
                    {
                        // A successful connect restarts the quick-retry budget for later failures.
                        RPCSuiteLog.WriteLogFile("WebsockBroker Created Auto Refresh");
                        wsSkcounter = 0;
                    }

                    // Per connection, so the first message on a new socket is always handled even
                    // if it matches the last one before the reconnect. Because it starts empty,
                    // empty receives are dropped as repeats.
                    string previousRcvd = string.Empty;
                    bool foundForceUpdate = false;

                    // The INI is read again before each message. Leaving the loop through a logout
                    // or ServiceType 2 or 3 with bRestartWebSocket false falls to the break at the
                    // bottom and ends the method.
                    while (ini.Read("Login", "DesktopIconClick").ToString() == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                    {
                        string outString = webSockForHostList.RecieveDataAsString();
                        string strAppRemoteAccessIpControl = "APP_REMOTE_ACCESS_IP_CONTROL";

                        // A null receive is treated as empty text, so the string checks below
                        // cannot throw on it.
                        if (outString == null)
                            outString = string.Empty;

                        // The match ignores case, so any message that mentions the IP-control type
                        // gets past repeat suppression and a repeated whitelist push is acted on
                        // again.
                        if (outString.ToLower().Contains(strAppRemoteAccessIpControl.ToLower()))
                        {
                            foundForceUpdate = true;
                            RPCSuiteLog.WriteLogFile("recevied APP_REMOTE_ACCESS_IP_CONTROL");
                        }
                        else
                        {
                            foundForceUpdate = false;
                        }

                        // Repeat suppression drops a message equal to the previous one, except
                        // IP-control messages and those containing the exact text
                        // "type":"fileVaultError". Example: two identical host_details pushes in a
                        // row run that case once.
                        if (previousRcvd != outString || foundForceUpdate == true || outString.Contains("\"type\":\"fileVaultError\""))
                        {
                            previousRcvd = outString;

                            // Any real message re-arms the short 1 s pause for the next close.
                            if (outString != "ConnectionClosed")
                            {
                                bSendPingAfterSleep = true;
                            }

                            // ConnectionClosed is an exact marker string from the receive call,
                            // not JSON. It is checked first, so it never reaches the parser.
                            if (outString == "ConnectionClosed")
                            {
                                RPCSuiteLog.WriteLogFile(outString);

                                Application.Current?.Dispatcher?.Invoke(() =>
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                });

                                if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" &&
                                ini.Read("ServiceType", "General Settings").Trim() != "3")
                                {
                                    // The closed client is dropped without calling
                                    // CloseConnection, and the outer loop builds a new one after
                                    // the pause.
                                    webSockForHostList = null;

                                    // Trace: a message then a close gives a 1 s wait and the flag
                                    // turns false. If the new socket closes at once, the wait is
                                    // 10 s. A message in between brings back the 1 s wait.
                                    if (bSendPingAfterSleep == true)
                                    {
                                        bSendPingAfterSleep = false;
                                        Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(10000);
                                    }

                                    // The break leaves the inner loop, and the flag makes the
                                    // outer loop reconnect instead of ending.
                                    bRestartWebSocket = true;
                                    break;
                                }
                                else
                                {
                                    Application.Current?.Dispatcher?.Invoke(() =>
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                    });

                                    // When closed after logging out or switching to ServiceType 2
                                    // or 3, the auto-refresh ends instead of reconnecting.
                                    return;
                                }
                            }
                            else if (outString == "Ping Failed...")
                            {
                                Application.Current?.Dispatcher?.Invoke(() =>
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                });

                                // Reports code "7" with the reason text through
                                // ServerCommunicator. The invalid-token and broker-error branches
                                // report the same code with their own text.
                                ServerCommunicator scx =  new ServerCommunicator();
                                scx.UpdateErrorCodeIntoDB("7", "Ping Failed...");
                                RPCSuiteLog.WriteLogFile(outString);
                                // Closed and cleared here, so the outer loop's own close step
                                // finds nothing to do on the next pass.
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;

                                // When logged in, the branch waits 10 s and reconnects. When not
                                // logged in, it logs and ends the method.
                                if (ini.Read("Login", "DesktopIconClick") == "true")
                                {
                                    if (ini.Read("ServiceType", "General Settings").Trim() != "2" || ini.Read("ServiceType", "General Settings").Trim() != "3" || ini.Read("ServiceStarted", "General Settings").Trim() == "0")
                                    {
                                        Thread.Sleep(10000);
                                        bRestartWebSocket = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    Application.Current?.Dispatcher?.Invoke(() =>
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                    });

                                    RPCSuiteLog.WriteLogFile("User Websocket Creation failed, bcoz of not logged in to application.");
                                    return;
                                }

                            }
                            else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))
                            {
                                ServerCommunicator scx = new ServerCommunicator();
                                scx.UpdateErrorCodeIntoDB("7", "invalid token");
                                RPCSuiteLog.WriteLogFile(outString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;

                                if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" &&
                                ini.Read("ServiceType", "General Settings").Trim() != "3")
                                {
                                    // The 10 s wait comes before either choice, so the logout
                                    // below also starts only after that delay.
                                    Thread.Sleep(10000);

                                    // The first invalid token causes one reconnect. If the next
                                    // connection also answers with an invalid token before any
                                    // good message clears the flag, the user is logged out.
                                    if (bNotLoggedInErrorHandled == false)
                                    {
                                        bNotLoggedInErrorHandled = true;
                                        bRestartWebSocket = true;
                                        break;
                                    }
                                    else
                                    {
                                        Application.Current?.Dispatcher?.Invoke(() =>
                                        {
                                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                        });

                                        RPCSuiteLog.WriteLogFile("Stopped Update of list due to continuous invalid token error. Logging out.");

                                        // LogoutForInvalidToken runs on its own STA thread, which
                                        // WPF needs for UI objects. This method then returns,
                                        // ending the auto-refresh.
                                        Thread csr = new Thread(LogoutForInvalidToken);
                                        csr.SetApartmentState(ApartmentState.STA);
                                        csr.Start();
                                        return;
                                    }
                                }
                            }
                            else if (outString.ToLower().Contains("\"error\""))
                            {
                                ServerCommunicator scx = new ServerCommunicator();
                                scx.UpdateErrorCodeIntoDB("7", "received error from broker");
                                RPCSuiteLog.WriteLogFile("Received error in broker: wait" + outString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;

                                if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" &&
                                ini.Read("ServiceType", "General Settings").Trim() != "3")
                                {
                                    // Example: the 21st error reply in a row waits 2 minutes
                                    // before reconnecting, and every later one does too, until a
                                    // message passes the checks.
                                    wsInvalidTokenCounter++;
                                    if (wsInvalidTokenCounter < 21)
                                    {
                                        Thread.Sleep(500);
                                        bRestartWebSocket = true;
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(120000);
                                        bRestartWebSocket = true;
                                        break;
                                    }
                                }
                            }
                            // Reached by messages that passed the checks above. An invalid-token
                            // or error reply also gets here when the login or ServiceType test
                            // inside its branch failed. Resetting here ends both error streaks.
                            wsInvalidTokenCounter = 0;
                            bNotLoggedInErrorHandled = false;
                            try
                            {
                                // MaxJsonLength is raised to Int32.MaxValue so large host lists
                                // are not rejected by the serializer's default limit. A JSON
                                // object comes back as a dictionary, while an array, plain text or
                                // malformed JSON makes the parse or the loop below throw, and the
                                // catch at the end of this block logs it.
                                var json_serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                                var js = json_serializer.DeserializeObject(outString) as ICollection;

                                string type = string.Empty;
                                string woldata = string.Empty;
                                string sso_flag = string.Empty;
                                string enable_windows_login_value = "";
                                string isAdmin = string.Empty;
                                string file_transfer = string.Empty;
                                string new_broker_server = string.Empty;
                                // Section name for the per-user INI keys written below.
                                string strSessionID = ini.Read("Username", "DesktopIconClick");
                                // Filled from ack, hostdesc and hostip, and used only by the
                                // validatecred case.
                                string hd_desc = string.Empty, hd_actack = string.Empty, hd_ip = string.Empty;

                                // Keys are matched in lowercase, so Type and TYPE both fill type,
                                // and a later duplicate overwrites an earlier one. The setting
                                // keys (sys_auth, blank_host_screen, block_remote_input,
                                // remote_reboot, op, account_type) are written at once, whatever
                                // the message type. The other keys are held for the switch.
                                foreach (KeyValuePair<string, object> item in js)
                                {
                                    if (item.Key.ToLower() == "type")
                                        type = item.Value.ToString();
                                    else if (item.Key.ToLower() == "woldata")
                                        woldata = item.Value.ToString();
                                    else if (item.Key.ToLower() == "new_broker_server")
                                        new_broker_server = item.Value.ToString();
                                    else if (item.Key.ToLower() == "isenabled")
                                        enable_windows_login_value = item.Value.ToString();
                                    else if (item.Key.ToLower() == "sys_auth")
                                    {
                                        // A new IniFile on RPCSettings.ini hides the ini field
                                        // inside this block. The value goes to the AWL section,
                                        // keyed by user name.
                                        IniFile ini = new IniFile("RPCSettings.ini");
                                        // A JSON 1 and the string "1" both become the text "1" and
                                        // enable it. Any other value disables it.
                                        if (item.Value.ToString() == "1")
                                        {
                                            string strUserName = ini.Read("Username", "DesktopIconClick");
                                            ini.Write(strUserName, "1", "AWL");
                                            // The codec JSON setting is updated only when
                                            // App.ProductName is RemotePC. Other products get only
                                            // the INI value.
                                            if (App.ProductName == "RemotePC")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                                            }
                                            RPCSuiteLog.WriteLogFile("Enable windows login received without system configured");
                                        }
                                        else
                                        {
                                            string strUserName = ini.Read("Username", "DesktopIconClick");
                                            ini.Write(strUserName, "0", "AWL");
                                            if (App.ProductName == "RemotePC")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                                            }
                                            RPCSuiteLog.WriteLogFile("Disbale windows login received without system configured");
                                        }
                                    }
                                    else if (item.Key.ToLower() == "file_transfer")
                                        file_transfer = item.Value.ToString();
                                    else if (item.Key.ToLower() == "blank_host_screen")
                                    {
                                        // Stored under BHS in the user's section as the raw value,
                                        // while the codec flag is set true only for "1". The next
                                        // two keys follow the same pattern under BRI and
                                        // RemoteReboot.
                                        ini.Write("BHS", item.Value.ToString(), strSessionID);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (item.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBHS(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBHS(false);
                                            }
                                        }
                                    }
                                    else if (item.Key.ToLower() == "block_remote_input")
                                    {
                                        ini.Write("BRI", item.Value.ToString(), strSessionID);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (item.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBlockInput(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableBlockInput(false);
                                            }
                                        }
                                    }
                                    else if (item.Key.ToLower() == "remote_reboot")
                                    {
                                        // RemoteReboot is also rewritten by
                                        // update_user_computer_settings from its typed payload, so
                                        // the last message received wins.
                                        ini.Write("RemoteReboot", item.Value.ToString(), strSessionID);
                                        if (App.ProductName == "RemotePC")
                                        {
                                            if (item.Value.ToString() == "1")
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableRestart(true);
                                            }
                                            else
                                            {
                                                CodecJson.Instance.UpdateJsonSettingEnableRestart(false);
                                            }
                                        }
                                    }
                                    else if (item.Key.ToLower() == "sso_flag")
                                        sso_flag = item.Value.ToString();
                                    else if (item.Key.ToLower() == "is_admin")
                                        isAdmin = item.Value.ToString();
                                    else if (item.Key.ToLower() == "op")
                                    {
                                        // op and account_type are stored unchanged under
                                        // Account_Option and Account_type.
                                        ini.Write("Account_Option", item.Value.ToString(), strSessionID);
                                    }
                                    else if (item.Key.ToLower() == "account_type")
                                    {
                                        ini.Write("Account_type", item.Value.ToString(), strSessionID);
                                    }
                                    else if (item.Key.ToLower() == "ack")
                                        hd_actack = item.Value.ToString();
                                    else if (item.Key.ToLower() == "hostdesc")
                                        hd_desc = item.Value.ToString();
                                    else if (item.Key.ToLower() == "hostip")
                                        hd_ip = item.Value.ToString();

                                }
                                // A message without a type key, such as {}, only resets the cursor
                                // and logs.
                                if (!string.IsNullOrEmpty(type))
                                {
                                    // The switch sees the lowercased type, while the default
                                    // branch compares the original text.
                                    switch (type.ToLower())
                                    {
                                        // connect and bestproxy need no action.
                                        case "connect":
                                        case "bestproxy":
                                            break;

                                        // Incremental updates are queued with the current host
                                        // count and also cached to a per-user .rpc_inc file, which
                                        // is replaced on each update. An empty incremental list is
                                        // skipped entirely.
                                        case "incremental_host_details":
                                            try
                                            {
                                                if (!(outString.Contains("incremental_host_details\":[]")) && !string.IsNullOrEmpty(outString.Trim()))
                                                {
                                                    if (!string.IsNullOrEmpty(outString))
                                                    {
                                                        // Number of hosts in memory, or 0 when the list is
                                                        // null or counting throws. It is passed with the
                                                        // JSON to the queue.
                                                        int totalHostCount = 0;
                                                        try
                                                        {
                                                            if (CompleteHostList != null)
                                                            {
                                                                totalHostCount = CompleteHostList.Count();
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        { }

                                                        ObriTo.Common.CQJson.GetInstance.EnqueJson(outString, totalHostCount);
                                                    }

                                                    try
                                                    {
                                                        string strHashedUserName = string.Empty;
                                                        sUserName = ini.Read("Username", "DesktopIconClick");
                                                        // The file name is the Base64 of the UTF-8 user
                                                        // name, so user ab gives YWI=.rpc_inc under
                                                        // App.dataPath.
                                                        strHashedUserName = Convert.ToBase64String(Encoding.UTF8.GetBytes(sUserName));

                                                        // The old file is deleted and then written again
                                                        // with the latest message. Failures here are
                                                        // swallowed so the queueing above still counts.
                                                        if(File.Exists(App.dataPath + strHashedUserName + ".rpc_inc"))
                                                        {
                                                            File.Delete(App.dataPath + strHashedUserName + ".rpc_inc");
                                                        }

                                                        using (StreamWriter outputFile = new StreamWriter(App.dataPath + strHashedUserName + ".rpc_inc"))
                                                        {
                                                            outputFile.WriteLine(outString);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                    }
                                                }
                                            }
                                            catch (Exception e1)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception in incremental_host_details [" + e1.ToString() + "]");
                                            }
                                            break;

                                        // A full host list is queued with count 0 and written to
                                        // the per-user .rpc file. Both happen while holding the
                                        // shared static lock, so other code that locks the same
                                        // object waits for the write.
                                        case "host_details":
                                            string strHashedUserName1 = string.Empty;
                                            try
                                            {
                                                sUserName = ini.Read("Username", "DesktopIconClick");
                                                strHashedUserName1 = Convert.ToBase64String(Encoding.UTF8.GetBytes(sUserName));

                                                // A message containing host_details":[] counts as no
                                                // hosts. It is still queued, but the file gets the
                                                // text No Hosts instead of the JSON.
                                                if (!(outString.Contains("host_details\":[]")) && !string.IsNullOrEmpty(outString.Trim()))
                                                {
                                                    lock (ObriTo.Common.CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
                                                    {
                                                        if (!string.IsNullOrEmpty(outString))
                                                        {
                                                            ObriTo.Common.CQJson.GetInstance.EnqueJson(outString, 0);
                                                        }

                                                        try
                                                        {
                                                            try
                                                            {
                                                                if (File.Exists(App.dataPath + strHashedUserName1 + ".rpc"))
                                                                {
                                                                    File.Delete(App.dataPath + strHashedUserName1 + ".rpc");
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                            }

                                                            using (StreamWriter outputFile = new StreamWriter(App.dataPath + strHashedUserName1 + ".rpc"))
                                                            {
                                                                outputFile.WriteLine(outString);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    lock (ObriTo.Common.CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
                                                    {
                                                        ObriTo.Common.CQJson.GetInstance.EnqueJson(outString, 0);

                                                        if (File.Exists(App.dataPath + strHashedUserName1 + ".rpc"))
                                                        {
                                                            File.Delete(App.dataPath + strHashedUserName1 + ".rpc");
                                                        }

                                                        using (StreamWriter outputFile = new StreamWriter(App.dataPath + strHashedUserName1 + ".rpc"))
                                                        {
                                                            outputFile.WriteLine("No Hosts");
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("E @ SNWAR .rpc write failed [" + ex.ToString() + "]");
                                            }

                                            // The cursor is reset after every full list, whether
                                            // or not the write succeeded.
                                            Application.Current?.Dispatcher?.Invoke(() =>
                                            {
                                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                            });

                                            break;
                                        // cancel_info and pwd_info hand off to a worker thread and
                                        // return, which ends the auto-refresh. The client stays in
                                        // webSockForHostList.
                                        case "cancel_info":
                                            new Thread(HandleAccountCancelMsg).Start();
                                            return;
                                        case "MachineRemoved":
                                        case "machineremoved":
                                            // The whole removal message goes to
                                            // RemoveMachineFromListForRemoveComputer. A failure
                                            // there is logged and the loop goes on reading.
                                            try
                                            {
                                                RPCSuiteLog.WriteLogFile("machineremoved jason from broker [" + outString + "]");
                                                RemoveMachineFromListForRemoveComputer(outString);
                                            }
                                            catch (Exception ex3)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ remove row from list [" + ex3.ToString() + "]");
                                            }
                                            break;

                                        // For an account upgrade or group change, the case
                                        // refreshes account status, clears FreeTrailDays for the
                                        // user and runs UpdateOnAccountUpgrade on an STA thread.
                                        // It then signals the named global event
                                        // Global\RestartWebSocketEvent.
                                        case "upgrade_info":
                                        case "group_update":
                                            RPCSuiteLog.WriteLogFile("upgrade_info/ group_update - Recived");
                                            try
                                            {
                                                CallUpdateAccountStatus();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ upgrade_info [" + ex.ToString() + "]");
                                            }

                                            string strIniSessionID = ini.Read("Username", "DesktopIconClick");
                                            ini.Write("FreeTrailDays", string.Empty, strIniSessionID);
                                            Thread t = new Thread(UpdateOnAccountUpgrade);
                                            t.SetApartmentState(ApartmentState.STA);
                                            t.Start();
                                            RPCSuiteLog.WriteLogFile("Receive upgrade_info from broker");

                                            try
                                            {
                                                // A manual-reset named event opens the existing one
                                                // or creates it. Set leaves it signalled until it is
                                                // reset, so a waiter that starts later still sees
                                                // the signal.
                                                EventWaitHandle InvalidateRefreshHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RestartWebSocketEvent");
                                                InvalidateRefreshHandle.Set();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile(" E @ Receive upgrade_info from broker [" + ex.ToString() + "]");

                                            }
                                            break;
                                        case "pwd_info":
                                            RPCSuiteLog.WriteLogFile("pwd_info - Recived");
                                            RPCSuiteLog.WriteLogFile("Dispalying password change popup 2");
                                            new Thread(HandlePasswordChangeMsg).Start();
                                            return;

                                        // Compares the stored sso_flag with the one just received.
                                        // A stored value that differs, ignoring case, is replaced
                                        // along with is_admin and the SSO-change message runs. An
                                        // equal or missing stored value marks settings as changed
                                        // and restarts GetUserType.
                                        case "UPDATE_USER_SETTINGS":
                                        case "update_user_settings":

                                            RPCSuiteLog.WriteLogFile("UPDATE_USER_SETTINGS - Recived");
                                            RPCSuiteLog.WriteLogFile(outString);

                                            RPCSuiteLog.WriteLogFile("sso_flag [" + sso_flag  + "]");
                                            string existSSOFlag = string.Empty;
                                            string slSessionID = ini.Read("Username", "DesktopIconClick");

                                            existSSOFlag= ini.Read("sso_flag", slSessionID);

                                            RPCSuiteLog.WriteLogFile("ExistSSOFlag [" + existSSOFlag + "]");

                                            // Example: a stored value of true and no sso_flag key
                                            // in the message compare "true" with "", so the
                                            // message is treated as an SSO change.
                                            if (!string.IsNullOrEmpty(existSSOFlag))
                                            {
                                                if (existSSOFlag.ToLower() != sso_flag.ToLower())
                                                {
                                                    ini.Write("sso_flag", sso_flag.ToLower(), slSessionID);
                                                    ini.Write("is_admin", isAdmin.ToString().ToLower(), slSessionID);
                                                    new Thread(SSOAccountChangedToNonSSOMsg).Start();
                                                }
                                                else
                                                {
                                                    bUserSettingsChanged = true;
                                                    RPCSuiteLog.WriteLogFile("User roll changed - calling getusertype - in");
                                                    // Any running GetUserType thread is aborted first,
                                                    // so only the newest run continues.
                                                    if (UserTypeThread != null && UserTypeThread.IsAlive)
                                                    {
                                                        UserTypeThread.Abort();
                                                    }

                                                    UserTypeThread = new Thread(GetUserType);
                                                    UserTypeThread?.SetApartmentState(ApartmentState.STA);
                                                    UserTypeThread?.Start();
                                                }
                                            }
                                            else
                                            {
                                                bUserSettingsChanged = true;
                                                RPCSuiteLog.WriteLogFile("User roll changed - calling getusertype - out");
                                                if(UserTypeThread != null && UserTypeThread.IsAlive)
                                                {
                                                    UserTypeThread.Abort();
                                                }

                                                UserTypeThread = new Thread(GetUserType);
                                                UserTypeThread?.SetApartmentState(ApartmentState.STA);
                                                UserTypeThread?.Start();
                                            }
                                            break;
                                        // The three policy cases store the raw message in the
                                        // user's section under DeletePolicy, PolicySetting or
                                        // PolicySettingComputer. Each then signals its named
                                        // global event, and failures are only logged.
                                        case "DELETE_POLICY_SETTINGS":
                                        case "delete_policy_settings":
                                            try
                                            {
                                                IniFile ini = new IniFile("RPCSettings.ini");
                                                string sessionID = ini.Read("Username", "DesktopIconClick");
                                                ini.Write("DeletePolicy", outString, sessionID);

                                                EventWaitHandle deletePolicyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCDeletePolicy");
                                                deletePolicyEvent.Set();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile(" E @ DPS [" + ex.ToString() + "]");
                                            }
                                            break;

                                        case "UPDATE_POLICY_SETTINGS":
                                        case "update_policy_settings":
                                            try
                                            {

                                                IniFile ini = new IniFile("RPCSettings.ini");
                                                string sessionID = ini.Read("Username", "DesktopIconClick");
                                                ini.Write("PolicySetting", outString, sessionID);

                                                EventWaitHandle policyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPolicySetting");
                                                policyEvent.Set();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile(" E @ UPS [" + ex.ToString() + "]");
                                            }
                                            break;
                                        case "UPDATE_POLICY_SETTING_COMPUTERS":
                                        case "update_policy_setting_computers":
                                            try
                                            {
                                                IniFile ini = new IniFile("RPCSettings.ini");
                                                string sessionID = ini.Read("Username", "DesktopIconClick");
                                                ini.Write("PolicySettingComputer", outString, sessionID);

                                                EventWaitHandle policyComputerEvent = new EventWaitHandle(false, EventResetMode.ManualReset,
                                                    "Global\\RPCPolicySettingComputer");
                                                policyComputerEvent.Set();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile(" E @ UPSC [" + ex.ToString() + "]");
                                            }
                                            break;

                                        case "UPDATE_USER_COMPUTER_SETTINGS":
                                        case "update_user_computer_settings":
                                            RPCSuiteLog.WriteLogFile("UPDATE_USER_COMPUTER_SETTINGS - Recived");
                                            string SessionID = ini.Read("Username", "DesktopIconClick");
                                            // file_transfer from the key loop sets FTAllowed and
                                            // the codec file-transfer and clipboard flags
                                            // together. Values other than "1" and "0" leave them
                                            // unchanged.
                                            if (file_transfer == "1")
                                            {
                                                ini.Write("FTAllowed", "1", SessionID);
                                                if (App.ProductName == "RemotePC")
                                                {
                                                    CodecJson.Instance.UpdateJsonSettingEnableFileTransfer(true);
                                                    CodecJson.Instance.UpdateJsonSettingEnableClipboard(true);
                                                }
                                            }
                                            else if (file_transfer == "0")
                                            {
                                                ini.Write("FTAllowed", "0", SessionID);
                                                if (App.ProductName == "RemotePC")
                                                {
                                                    CodecJson.Instance.UpdateJsonSettingEnableFileTransfer(false);
                                                    CodecJson.Instance.UpdateJsonSettingEnableClipboard(false);
                                                }
                                            }
                                            try
                                            {
                                                RPCSuiteLog.WriteLogFile("UPDATEUSERCOMPUTERSETTINGS [" + outString + "]");
                                                // The typed payload then overwrites FTAllowed and
                                                // the other per-user keys and is copied into the
                                                // performance codec settings. If deserialising or
                                                // any write throws, GetUserType is restarted
                                                // instead.
                                                UPDATEUSERCOMPUTERSETTINGS json = JsonConvert.DeserializeObject<UPDATEUSERCOMPUTERSETTINGS>(outString);

                                                ini.Write("FTAllowed", json.file_transfer, SessionID);
                                                ini.Write("concurrent_remote_sessions", json.concurrent_remote_sessions, SessionID);
                                                ini.Write("RemoteReboot", json.remote_reboot, SessionID);
                                                ini.Write("session_recording", json.session_recording, SessionID);
                                                ini.Write("remote_print", json.remote_print, SessionID);
                                                ini.Write("video_chat_presession", json.video_chat_presession, SessionID);

                                                // Same AWL rule as the key loop: "1" enables, and
                                                // anything else, even a missing value, disables.
                                                if (json.sys_auth == "1")
                                                    ini.Write(SessionID, "1", "AWL");
                                                else
                                                    ini.Write(SessionID, "0", "AWL");

                                                PerformanceViewerUserComputerSettingsDetails o = new PerformanceViewerUserComputerSettingsDetails();
                                                o.file_transfer = json.file_transfer;
                                                o.remote_reboot = json.remote_reboot;
                                                o.sys_auth = json.sys_auth;
                                                o.remote_print = json.remote_print;
                                                o.enable_concurrent_remote_sessions = json.concurrent_remote_sessions;
                                                o.video_chat_presession = json.video_chat_presession;
                                                o.session_recording = json.session_recording;
                                                PerformanceCodecJson.Instance.UpdateJsonSettinguserComputerSettings(o);

                                            }
                                            catch (Exception ex)
                                            {
                                                if(UserTypeThread != null && UserTypeThread.IsAlive)
                                                {
                                                    UserTypeThread.Abort();
                                                }

                                                UserTypeThread = new Thread(GetUserType);
                                                UserTypeThread?.SetApartmentState(ApartmentState.STA);
                                                UserTypeThread?.Start();
                                            }
                                            break;
                                        // Status-change messages, including a suspended parent
                                        // account, only run CallUpdateAccountStatus again. Its
                                        // errors are logged.
                                        case "UPDATE_ACCOUNT_STATUS":
                                        case "update_account_status":
                                        case "parent_account_suspended":
                                            RPCSuiteLog.WriteLogFile("UPDATE_ACCOUNT_STATUS - Recived");
                                            try
                                            {
                                                CallUpdateAccountStatus();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ CallUpdateAccountStatus [" + ex.ToString() + "]");
                                            }
                                            break;

                                        case "UPDATE_BRIVEDOR360_DETAILS":
                                        case "update_brivedor360_details":
                                            // The whole message text is passed on and parsed
                                            // there.
                                            UPDATEIDRIVE360DETAILS(outString);
                                            break;

                                        case "APP_REMOTE_ACCESS_IP_CONTROL":
                                        case "app_remote_access_ip_control":
                                            try
                                            {
                                                // The whitelist event is raised only when isenabled
                                                // became the text "True". JavaScriptSerializer
                                                // returns a JSON true as a bool whose ToString is
                                                // "True", while the string "true" does not match.
                                                if (enable_windows_login_value == "True")
                                                {
                                                    EventWaitHandle appRemoteAccessIpControlHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\IPWhiteListEvent");
                                                    appRemoteAccessIpControlHandle.Set();
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("Whitelisting Api option disabled");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile(" E @ app_remote_access_ip_control [" + ex.ToString() + "]");
                                            }
                                            break;

                                        case "woldetails":
                                            RPCSuiteLog.WriteLogFile("woldetails - Recived");
                                            // woldata is split on '|', and the fields from index 2
                                            // on are compared with the trimmed host description
                                            // saved in HostDesc.ini. The search stops at the first
                                            // match.
                                            IniFileForUnicode FSavedHd = new IniFileForUnicode("HostDesc.ini");
                                            string SavedHd = FSavedHd.ReadUnicodeData("Host Description", "RegSettings").Trim();
                                            string[] SavedWolParametrs = woldata.Split('|');

                                            for (int ix = 2; ix < SavedWolParametrs.Length; ix++)
                                            {
                                                if (SavedWolParametrs[ix] == SavedHd)
                                                {
                                                    ThreadStart childref = new ThreadStart(delegate
                                                    {
                                                    });
                                                    Thread childThread = new Thread(childref);
                                                    childThread.Start();
                                                    break;
                                                }
                                            }
                                            break;

                                        case "update_group_details":
                                            {
                                                // Group updates and error reports pass the whole
                                                // message to their handlers and keep the loop
                                                // running.
                                                string update_group_det = outString;
                                                RPCSuiteLog.WriteLogFile("Got update_group_details  [" + update_group_det.ToString() + "]");
                                                UpdateGroupDetails(update_group_det, false);
                                            }
                                            break;

                                        case "errorreport":
                                            {
                                                string update_group_det = outString;
                                                RPCSuiteLog.WriteLogFile("Got ErrorReport  [" + update_group_det.ToString() + "]");
                                                SendErrorReportWithJsonInput(update_group_det);
                                            }
                                            break;

                                        case "UPDATE_BROKER_SERVER_DETAILS":
                                        case "update_broker_server_details":
                                            // Saves the new broker host for the next connect, but
                                            // the open socket stays on the old broker until some
                                            // later reconnect. When ServiceType is 2 or 3 and
                                            // ServiceStarted is 1, ServiceStarted is written 0 and
                                            // then 1, 100 ms apart.
                                            RPCSuiteLog.WriteLogFile("Got update_broker_server_details  [" + new_broker_server + "]");
                                            ini.Write("WB", new_broker_server, "Broker");
                                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                            && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                            {
                                                ini.Write("ServiceStarted", "0", "General Settings");
                                                Thread.Sleep(100);
                                                ini.Write("ServiceStarted", "1", "General Settings");
                                            }
                                            break;

                                        case "validatecred":
                                            RPCSuiteLog.WriteLogFile("Type " + type + " received from broker");
                                            // Nothing happens without an ack. An ack of "0" sets
                                            // the prompt text for host hd_desc and blanks the
                                            // saved Windows user name and password in section
                                            // hd_ip.
                                            if (!string.IsNullOrEmpty(hd_actack))
                                            {
                                                if (hd_actack == "0")
                                                {
                                                    authboxStatus[hd_desc] = "You must enter valid credentials of an administrator account";
                                                    ini.Write("WinUsername", "", hd_ip);
                                                    ini.Write("WinPassword", "", hd_ip);
                                                }

                                                try
                                                {
                                                    RPCSuiteLog.WriteLogFile("Global\\RPCHostValidation set");
                                                    // The event name is Global\RPCHostValidation plus
                                                    // the host description, so hostdesc Office gives
                                                    // Global\RPCHostValidationOffice. The handle is set
                                                    // and then disposed, since this side only signals.
                                                    EventWaitHandle RPCHostValidationHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostValidation" + hd_desc);
                                                    RPCHostValidationHandle.Set();
                                                    RPCHostValidationHandle.Dispose();
                                                }
                                                catch (Exception ex3)
                                                {
                                                    RPCSuiteLog.WriteLogFile(" E @ RPCHostValidation [" + ex3.ToString() + "]");
                                                }
                                            }
                                            break;
                                        case "filevaulterror":
                                            RPCSuiteLog.WriteLogFile(" received filevaulterror");
                                            try
                                            {
                                                // Any running file-vault error display is aborted
                                                // and restarted on a new STA thread with this
                                                // message. These messages also get past repeat
                                                // suppression.
                                                if (ShowFileVaultErrorThread != null && ShowFileVaultErrorThread.IsAlive)
                                                {
                                                    ShowFileVaultErrorThread.Abort();
                                                }

                                                ShowFileVaultErrorThread = new Thread(() => { ShowFileVaultError(outString); });
                                                ShowFileVaultErrorThread.SetApartmentState(ApartmentState.STA);
                                                ShowFileVaultErrorThread.Start();
                                            }
                                            catch (Exception ex)
                                            { }
                                            break;
                                        default:
                                            // Unknown types are logged in full. HostConnect is not
                                            // a case label, and here it clears bConnectClick.
                                            RPCSuiteLog.WriteLogFile("Unknown type " + type + " received from broker");
                                            RPCSuiteLog.WriteLogFile(outString);
                                            if (type == "HostConnect")
                                                bConnectClick = false;

                                            break;
                                    }
                                }
                                else
                                {
                                    Application.Current?.Dispatcher?.Invoke(() =>
                                    {
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                    });

                                    RPCSuiteLog.WriteLogFile("Empty output from viewer broker call");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Parse or handler failures are logged, and the loop reads the
                                // next message on the same socket.
                                Application.Current?.Dispatcher?.Invoke(() =>
                                {
                                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                });

                                RPCSuiteLog.WriteLogFile("writing HostList from viewer broker call [StartNewWesock]: " + ex.Message);

                            }
                        }
                    }

                    // A restart request goes round the outer loop again to rebuild the URL and the
                    // client. Without one, the break below ends the method.
                    if (bRestartWebSocket)
                    {
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Anything thrown outside the per-message parse, for example while building
                    // the client or reading the INI, is logged here, and control then reaches the
                    // break.
                    Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    });

                    RPCSuiteLog.WriteLogFile("Exxception @ StartNewWebsocketAutoRefresh [" + ex.Message.ToString() + "]");
                }
                // Reached when the inner loop ends without a restart request or after the outer
                // catch. No further reconnect is tried after this.
                break;
            }
        }
    }
}
