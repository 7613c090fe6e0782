/*
 * Keeps the remote-host list in sync with a broker over a WebSocket and provides gzip and stream
 * helpers. RestartWebSocket reads the credentials, broker and proxy settings from the INI file,
 * opens a client, and loops on received messages until a full host list arrives or the connection
 * fails. Host payloads are queued through CQJson and cached per user under App.dataPath, while
 * other message types update group details, send error reports or switch the stored broker. On a
 * manual restart, WaitForWebsocketTiemoutEvent runs on its own thread and calls ShowLoggedinGrid
 * either when RestartWebSocket sets a named global event or when its timeout expires, whichever
 * comes first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Threading;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.Caching;
using Microsoft.Win32;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Wpf;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;
using ObriTo.Common;
using System.Collections;
using DnD = System.Windows.DragDrop;
using WebSocketClient;
using Newtonsoft.Json;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Other code can run RestartWebSocket on this thread; RestartWebSocket aborts the thread
        /// at its end if it is still alive.
        /// </summary>
        public Thread RestartWebSocketThread;
        /// <summary>
        /// Connects to the broker's remotehosts endpoint and processes messages until a
        /// host_details message sets shouldContinue to "false", or until a close, ping failure or
        /// invalid token returns early. Pass true for bRestartManually to log the manual refresh,
        /// start the timeout watcher thread, show the logged-in grid on failure, and signal the
        /// global event at the end. Every exception is swallowed by the outermost catch.
        /// </summary>
        public void RestartWebSocket(bool bRestartManually = false)
        {
            try
            {
                WebSocketClient.RPCWebSocketClient rPCWebSocketClient = null;
                if (bRestartManually)
                {
                    RPCSuiteLog.WriteLogFile("WebSocket Reatrted for manual Refresh");
                }
                string proxyip = string.Empty;
                string proxyport = string.Empty;
                string proxyusername = string.Empty;
                string proxypassword = string.Empty;
                var proxyString = string.Empty;
                // The username comes from DesktopIconClick, and the AT section is then read with
                // that username as the key. The username query parameter is that AT value, and the
                // token parameter is ViewerAT.
                var store1 = ini.Read("Username", "DesktopIconClick");
                var store123 = ini.Read(store1, "AT");
                var ViewerAT = ini.Read("ViewerAT", "AT");
                var BRKServer = ini.Read("WB", "Broker");
                // With no broker stored under Broker/WB, the built-in default host is used. An
                // update_broker_server_details message later writes a replacement here.
                if (string.IsNullOrEmpty(BRKServer))
                {
                    BRKServer = "broker1.example";
                }
                // machine_id is the trimmed General Settings ID with "_rwb" appended. For example,
                // an ID of " 42 " gives machine_id=42_rwb.
                var wbsocStr = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_rwb&gzip_output=yes",
                    BRKServer,
                    store123,
                    ViewerAT,
                    ini.Read("ID", "General Settings").Trim()
                    );

                if (rPCWebSocketClient != null)
                {
                    if (rPCWebSocketClient.isConnected)
                    {
                        rPCWebSocketClient.CloseConnection();
                    }
                    rPCWebSocketClient = null;
                }
                string proxyType = ini.Read("proxytype", "Proxy Settings");
                if (proxyType == "1" || proxyType == "2")
                {
                    proxyip = ini.Read("proxyip", "Proxy Settings");
                    proxyport = ini.Read("proxyport", "Proxy Settings");
                    proxyusername = ini.Read("username", "Proxy Settings");
                    proxypassword = ini.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(proxyip))
                    {
                        proxyString = "http://" + proxyip + ":" + proxyport;
                    }
                }

                //websocket request is below
                rPCWebSocketClient = new WebSocketClient.RPCWebSocketClient(wbsocStr, proxyString, proxyusername, proxypassword);
                // The constructor makes the connection attempt, so isConnected is checked right
                // away. On failure nothing else runs, and only a manual restart restores the grid.
                if (!rPCWebSocketClient.isConnected)
                {
                    RPCSuiteLog.WriteLogFile("Websocket creation failed for manual refresh - Configured case");
                    if (bRestartManually)
                    {
                        ShowLoggedinGrid();
                    }
                    return;
                }

                // On a manual restart, an STA thread waits on the global timeout event. The grid
                // is then shown even if no host_details message ever arrives, and sooner if the
                // event is set after the loop.
                if (bRestartManually)
                {
                    Thread webSocketRestartthread = new Thread(new ThreadStart(WaitForWebsocketTiemoutEvent));
                    webSocketRestartthread.SetApartmentState(ApartmentState.STA);
                    webSocketRestartthread.Start();
                }

                RPCSuiteLog.WriteLogFile("RWS @ WebsockBroker Created Auto Refresh");
                // Runs on the UI thread because it changes layout. The host list gets a 34-unit
                // bottom margin while any of the three configure or free-trial grids is visible,
                // and none otherwise.
                Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                {
                    if (ConfigureNowGrid.Visibility == Visibility.Collapsed && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed && FreeTrialGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                    }
                });
                var previousJSON = string.Empty;
                var newJSON = string.Empty;


                // Read only once, so changing the INI value does not stop the loop. Only the
                // host_details case sets it to "false".
                var shouldContinue = ini.Read("Login", "DesktopIconClick");
                while (shouldContinue == "true")
                {
                    newJSON = rPCWebSocketClient.RecieveDataAsString();

                    // A message identical to the previous one is ignored. previousJSON is updated
                    // before null is turned into an empty string, so two nulls in a row count as a
                    // duplicate.
                    if (!(previousJSON == newJSON))
                    {
                        previousJSON = newJSON;
                        if (newJSON == null)
                        {
                            // The empty string then goes to the parse below. Any exception there
                            // is logged by the inner catch, and the loop keeps receiving.
                            newJSON = string.Empty;
                        }
                        else if (newJSON == "ConnectionClosed")
                        {
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }));
                            RPCSuiteLog.WriteLogFile("Restart Websocket ConnectionClosed [" + newJSON + "]");
                            rPCWebSocketClient = null;
                            if (bRestartManually)
                            {
                                ShowLoggedinGrid();
                            }
                            return;
                        }
                        else if (newJSON == "Ping Failed...")
                        {
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }));
                            rPCWebSocketClient.CloseConnection();
                            rPCWebSocketClient = null;
                            if (bRestartManually)
                            {
                                ShowLoggedinGrid();
                            }
                            RPCSuiteLog.WriteLogFile("Restart Websocket Ping Failed [" + newJSON + "]");
                            return;
                        }
                        else if (newJSON.Contains("\"desc\":\"invalid token\"") || newJSON.Contains("\"desc\":\"invalid value passed for token\""))
                        {
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }));
                            RPCSuiteLog.WriteLogFile("RWS @ invalid token [" + newJSON + "]");
                            rPCWebSocketClient.CloseConnection();
                            rPCWebSocketClient = null;
                            if (bRestartManually)
                            {
                                ShowLoggedinGrid();
                            }
                            return;
                        }
                        else if (newJSON.ToLower().Contains("\"error\""))
                        {
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }));
                            RPCSuiteLog.WriteLogFile("RWS @ error [" + newJSON + "]");
                            rPCWebSocketClient.CloseConnection();
                            rPCWebSocketClient = null;
                            if (bRestartManually)
                            {
                                ShowLoggedinGrid();
                            }
                        }

                        try
                        {
                            // The reply is parsed into a generic dictionary with no length limit.
                            // The foreach below casts each entry to KeyValuePair<string, object>,
                            // so a JSON object is expected at the top level.
                            System.Collections.ICollection aCollection = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(newJSON) as System.Collections.ICollection;
                            object hostList = new object();
                            var callType = string.Empty;
                            var NewBrokerDetails = string.Empty;
                            // Keys are matched case-insensitively. type, host_details and
                            // new_broker_server are collected for use after the loop, and sys_auth
                            // is applied right away.
                            foreach (KeyValuePair<string, object> pair in aCollection)
                            {
                                if (pair.Key.ToLower() == "type")
                                {
                                    callType = pair.Value.ToString();
                                    continue;
                                }
                                else if (pair.Key.ToLower() == "host_details")
                                {
                                    hostList = pair.Value;
                                    continue;

                                }
                                else if (pair.Key.ToLower() == "woldata")
                                {
                                    var woldata = pair.Value.ToString();
                                    continue;

                                }
                                else if (pair.Key.ToLower() == "new_broker_server")
                                {
                                    NewBrokerDetails = pair.Value.ToString();
                                    continue;
                                }
                                else if (pair.Key.ToLower() == "sys_auth")
                                {
                                    // sys_auth stores the Windows-login setting per user under the
                                    // "AWL" section, keyed by the stored username. The "CalvaBex"
                                    // product also mirrors it into the codec JSON settings. Any
                                    // value other than "1" counts as disabled.
                                    IniFile ini = new IniFile("RPCSettings.ini");
                                    if (pair.Value.ToString() == "1")
                                    {
                                        var store = ini.Read("Username", "DesktopIconClick");
                                        ini.Write(store, "1", "AWL");

                                        //add for codec json code
                                        if (App.ProductName == "CalvaBex")
                                        {
                                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                                        }


                                        RPCSuiteLog.WriteLogFile("Enable windows login received without system configured");
                                    }
                                    else
                                    {
                                        var store = ini.Read("Username", "DesktopIconClick");
                                        ini.Write(store, "0", "AWL");

                                        //add for codec json code
                                        if (App.ProductName == "CalvaBex")
                                        {
                                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                                        }

                                        RPCSuiteLog.WriteLogFile("Disbale windows login received without system configured");
                                    }
                                }
                            }

                            // A message with no type key skips the switch and is only logged as
                            // empty output. Both paths reset the cursor.
                            if (!string.IsNullOrEmpty(callType))
                            {
                                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }));
                                // The type is lowercased, so "Host_Details" and "host_details"
                                // take the same case.
                                switch (callType.ToLower())
                                {
                                    case "incremental_host_details":
                                        {
                                            try
                                            {
                                                // Skips a payload whose text contains the exact
                                                // empty-array form, and also skips a blank payload.
                                                if (!(newJSON.Contains("incremental_host_details\":[]")) && !string.IsNullOrEmpty(newJSON.Trim()))
                                                {
                                                    if (!string.IsNullOrEmpty(newJSON))
                                                    {

                                                        var currentHostCount = 0;
                                                        try
                                                        {
                                                            if (CompleteHostList != null)
                                                            {
                                                                // The current host count goes along with the JSON.
                                                                // If counting fails, 0 is used.
                                                                currentHostCount = CompleteHostList.Count();
                                                            }

                                                        }
                                                        catch (Exception)
                                                        {
                                                        }

                                                        CQJson.GetInstance.EnqueJson(newJSON, currentHostCount);
                                                    }

                                                    try
                                                    {
                                                        var encodedFileName = string.Empty;
                                                        store1 = ini.Read("Username", "DesktopIconClick");
                                                        // Cache files are named by the Base64 UTF-8 form of
                                                        // the username. For example, "ab" becomes "YWI=",
                                                        // giving "YWI=.rpc_inc". Because App.dataPath is
                                                        // joined by plain concatenation, it must already end
                                                        // with a separator.
                                                        encodedFileName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(store1));

                                                        var xmlPath = App.dataPath + encodedFileName + ".rpc_inc";
                                                        // Each incremental message replaces the previous
                                                        // .rpc_inc file. Write errors are ignored, and the
                                                        // payload is still queued above.
                                                        if (File.Exists(xmlPath))
                                                        {
                                                            File.Delete(xmlPath);
                                                        }

                                                        using (var outfile = new StreamWriter(xmlPath))
                                                        {
                                                            outfile.WriteLine(newJSON);
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception in incremental_host_details [" + ex.ToString() + "]");
                                            }
                                            break;
                                        }
                                    // A full host list is queued with a count of 0, unlike the
                                    // incremental case, which passes the current count. It then
                                    // replaces the user's .rpc cache file.
                                    case "host_details":
                                        {
                                            var EncodedFileName = string.Empty;
                                            store1 = ini.Read("Username", "DesktopIconClick");
                                            EncodedFileName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(store1));

                                            if (!newJSON.Contains("host_details\":[]"))
                                            {
                                                CQJson.GetInstance.EnqueJson(newJSON, 0);

                                                var xmlPath = App.dataPath + EncodedFileName + ".rpc";
                                                if (File.Exists(xmlPath))
                                                {
                                                    File.Delete(xmlPath);
                                                }

                                                //20140601_BugID51392 : Need to add Sync Lock for rpc and xml files
                                                lock (CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
                                                {
                                                    using (var outfile = new StreamWriter(xmlPath))
                                                    {
                                                        outfile.WriteLine(newJSON);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // An empty host list deletes the cache. Both the
                                                // queue and the .rpc file then receive the "No
                                                // Hosts" marker instead of JSON.
                                                var xmlPath = App.dataPath + EncodedFileName + ".rpc";
                                                if (File.Exists(xmlPath))
                                                {
                                                    File.Delete(xmlPath);
                                                }

                                                //20140601_BugID51392 : Need to add Sync Lock for rpc and xml files
                                                lock (CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
                                                {
                                                    CQJson.GetInstance.EnqueJson("No Hosts", 0);
                                                    using (var outfile = new StreamWriter(xmlPath))
                                                    {
                                                        outfile.WriteLine("No Hosts");
                                                    }
                                                }
                                            }

                                            try
                                            {
                                                // Ends the receive loop after this message has been
                                                // handled, so the method goes on to the layout
                                                // update and the event signal.
                                                shouldContinue = "false";
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ Group Update read case [" + ex.ToString() + "]");
                                            }
                                            break;
                                        }
                                    case "update_group_details":
                                        {
                                            // The whole raw message is handed over unchanged, with
                                            // false as the second argument.
                                            string groupUpdateString = newJSON;
                                            RPCSuiteLog.WriteLogFile("Got update_group_details  [" + groupUpdateString.ToString() + "]");
                                            UpdateGroupDetails(groupUpdateString, false);
                                            break;
                                        }
                                    case "errorreport":
                                        {
                                            string jsonResponse = newJSON;
                                            RPCSuiteLog.WriteLogFile("Got ErrorReport  [" + jsonResponse.ToString() + "]");
                                            SendErrorReportWithJsonInput(jsonResponse);
                                            break;
                                        }
                                    case "update_broker_server_details":
                                        RPCSuiteLog.WriteLogFile("Got update_broker_server_details  [" + NewBrokerDetails + "]");
                                        // Stores the new broker under Broker/WB. The next
                                        // RestartWebSocket call connects to that broker. The
                                        // current connection is not changed.
                                        ini.Write("WB", NewBrokerDetails, "Broker");
                                        break;
                                    default:
                                        // Unknown types are logged along with their full payload,
                                        // and the loop continues.
                                        RPCSuiteLog.WriteLogFile("Unknown type " + callType + " received from broker - Restarted WS");
                                        RPCSuiteLog.WriteLogFile(newJSON);
                                        break;
                                }
                            }
                            else
                            {
                                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }));
                                RPCSuiteLog.WriteLogFile("RWS @ Empty output from viewer broker call");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Parse and handler errors reset the cursor and are logged. The
                            // message is then dropped, and the loop continues.
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }));
                            RPCSuiteLog.WriteLogFile("E @ RWS " + ex.ToString());
                        }
                    }
                }


                try
                {
                    // Queued at Background priority, so the main window's layout refresh runs
                    // after pending UI work.
                    Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.UpdateLayout()), DispatcherPriority.Background);
                }
                catch (Exception)
                {
                    Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }));
                }
                if (bRestartManually)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("Setting RestartWebsocketTimeoutEvent");
                        EventWaitHandle eventWaitHandle;
                        // Opens the named manual-reset event, or creates it if it does not exist,
                        // and sets it. This releases WaitForWebsocketTiemoutEvent before its
                        // timeout. The event stays set until something resets it.
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RestartWebsocketTimeoutEvent");
                        eventWaitHandle.Set();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ RestartWebsocketTimeoutEvent [" + ex.ToString() + "]");
                    }
                }
                // Aborts RestartWebSocketThread if it is still running. If this method is itself
                // running on that thread, the abort raises a ThreadAbortException in the current
                // thread.
                if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                {
                    RestartWebSocketThread.Abort();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the logged-in view on the UI thread, but only when no other panel is open. It
        /// shows ComputersLoadGrid while GetComputerLoadingVisibility reports loading, and
        /// otherwise shows LoggedInGrid with the arrow animation.
        /// </summary>
        private void ShowLoggedinGrid()
        {
            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                try
                {
                    // All seven panels must be collapsed. If any one is visible, nothing is
                    // switched, so the open panel is not covered.
                    if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed && FeedbackGrid.Visibility == Visibility.Collapsed && ConfigureRemoteAccess.Visibility == Visibility.Collapsed && PreferenceGrid.Visibility == Visibility.Collapsed && AccessRemoteComputerGrid.Visibility == Visibility.Collapsed && ProvideInstantAccessGrid.Visibility == Visibility.Collapsed && ComputersLoadGrid.Visibility == Visibility.Collapsed)
                    {
                        if (GetComputerLoadingVisibility())
                        {
                            ComputersLoadGrid.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            LoggedInGrid.Visibility = System.Windows.Visibility.Visible;
                            ShowDownArrowAnimation();
                        }
                        // Both grids are refreshed and the host list items are rebound, whichever
                        // grid was made visible.
                        Refresh(LoggedInGrid);
                        Refresh(ComputersLoadGrid);
                        GroupHostListView.Items.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Ex @ showing LoggedInGrid ShowLoggedinGrid [" + ex.ToString() + "]");
                }
                // Runs outside the try, so the arrow cursor is restored even when showing the grid
                // throws.
                Mouse.OverrideCursor = Cursors.Arrow;
            }));
        }


        /// <summary>
        /// Runs on the watcher thread started by a manual RestartWebSocket. It blocks until the
        /// global event is set or the timeout passes, and then shows the logged-in grid in either
        /// case.
        /// </summary>
        private void WaitForWebsocketTiemoutEvent()
        {
            try
            {
                EventWaitHandle eventWaitHandle = null;
                if (eventWaitHandle == null)
                {
                    eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RestartWebsocketTimeoutEvent");
                }
                // Large lists get longer to load. More than 1000 hosts waits up to 20000 ms,
                // otherwise up to 10000 ms. If CompleteHostList is null, the exception is logged
                // and the grid is not shown.
                if (CompleteHostList.Count > 1000)
                {
                    eventWaitHandle.WaitOne(20000);
                }
                else
                {
                    eventWaitHandle.WaitOne(10000);
                }
                ShowLoggedinGrid();

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ WaitForWebsocketTiemoutEvent [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Reads all bytes as text through a StreamReader, which defaults to UTF-8 and honours a
        /// byte-order mark if one is present.
        /// </summary>
        private static string BytesToString(byte[] bytes)
        {
            using (MemoryStream ms = new System.IO.MemoryStream(bytes))
            using (StreamReader reader = new System.IO.StreamReader(ms))
            {
                return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Copies src into dest in 4096-byte chunks until Read returns 0. Neither stream is closed
        /// or rewound, so dest ends positioned after the copied data.
        /// </summary>
        public static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Gunzips a complete gzip byte array in memory and decodes the result as UTF-8. For
        /// example, the gzip of "ok" returns "ok". Bytes that are not valid gzip make GZipStream
        /// throw.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray is called. mso is outside this using
                // block and stays open, so its contents can still be read.
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }
                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }

    }
}
