/*
 * Keeps a broker websocket open for the signed-in account and turns each message it receives into
 * host-list updates, settings writes or background notification handlers. CreateWebsocket runs the
 * connection and retry loop. It reads the message text, sorts it by its "type" field and either
 * enqueues the raw JSON on the shared CQJson queue, writes the raw JSON to a per-user cache file
 * through WriteDataInRPCFile, or starts a worker thread. ProcessAccountSuspended,
 * ProcessUpdateAccountStatus and ApplyUserComputerSettings are per-message helpers that the loop
 * calls on its own thread. State shared with the rest of the window includes webSockForHostList,
 * bUIWebSocketFailed, IsEnableSuiteWebsocket, bRefreshButtonClick and the lock around the cache
 * files.
 */
using System;
using ObriTo.Common;
using ObriTo;
using WebSocketClient;
using System.Net;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using Microsoft.Web.WebView2.Wpf;
using System.Text;
using System.ComponentModel;
using GalviRio.CommonClasses;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Timers;
using System.Web.Hosting;
using System.Windows.Media;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Newtonsoft.Json;
using Brushes = System.Windows.Media.Brushes;
using GalviRio.Properties;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Color = System.Drawing.Color;
using MessageBox = System.Windows.MessageBox;
using Point = System.Drawing.Point;
using Process = System.Diagnostics.Process;
using Rectangle = System.Windows.Shapes.Rectangle;
using Timer = System.Timers.Timer;
using System.Collections.Concurrent;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sends an account-status message to a handler thread. The "op" field is checked first.
        /// The "type" field is used only when op is missing or has no matching case.
        /// </summary>
        public void ProcessAccountSuspended(string outString)
        {
            try
            {
                // Text that is not valid JSON throws here and is caught by the catch at the end,
                // so a bad message is only logged. A JSON null literal returns null and takes the
                // early return below.
                UPDATEACCOUNTSTATUSINFO ObjStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<UPDATEACCOUNTSTATUSINFO>(outString);
                if (ObjStatus == null)
                {
                    Log.WriteLogFile("ProcessAccountSuspended @ parsing given null value");
                    return;
                }

                // Null fields become empty strings so the ToLowerInvariant calls below cannot
                // throw. An empty op lands in the default branch, which then tries the type field.
                string op = ObjStatus.op ?? string.Empty;
                string typeValue = ObjStatus.type ?? string.Empty;

                // Matching ignores case, so "Account_Suspended" and "account_suspended" take the
                // same branch.
                switch (op.ToLowerInvariant())
                {
                    case "account_suspended":
                    case "parent_account_suspended":
                        // Both suspension variants pass account_type to the handler as its thread
                        // parameter. The suspended, deleted and cancel handlers all use the
                        // CancelledAccountThread slot, which is passed by reference so the helper
                        // can assign it.
                        ThreadFunctions.CreateParameterThread(HandleAccountSuspendedNotification, ref objListOfThreads.CancelledAccountThread, ObjStatus.account_type);
                        break;
                    case "upgrade":
                    case "account_reactivated":
                        ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref objListOfThreads.HandleAccountUpgradeThread);
                        break;
                    case "account_deleted":
                        ThreadFunctions.CreateThread(HandleAccountDeletedNotification, ref objListOfThreads.CancelledAccountThread);
                        break;
                    case "cancel":
                        ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref objListOfThreads.CancelledAccountThread);
                        break;
                    // A password reset starts the handler only when the machine is not configured.
                    // On a configured machine this case does nothing.
                    case "password_reset":
                        if (!IsMachineConfigured())
                        {
                            ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                        }
                        break;
                    // Example: {"type":"account_suspended"} with no op gives op "", which reaches
                    // this branch, where typeValue matches and the suspended handler starts. A
                    // message whose op and type both match nothing is ignored.
                    default:
                        switch (typeValue.ToLowerInvariant())
                        {
                            case "account_suspended":
                            case "parent_account_suspended":
                                ThreadFunctions.CreateParameterThread(HandleAccountSuspendedNotification, ref objListOfThreads.CancelledAccountThread, ObjStatus.account_type);
                                break;
                            case "upgrade":
                            case "account_reactivated":
                                ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref objListOfThreads.HandleAccountUpgradeThread);
                                break;
                            case "cancel":
                                ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref objListOfThreads.CancelledAccountThread);
                                break;
                            case "account_deleted":
                                ThreadFunctions.CreateThread(HandleAccountDeletedNotification, ref objListOfThreads.CancelledAccountThread);
                                break;
                            case "password_reset":
                                if (!IsMachineConfigured())
                                {
                                    ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logging is the only response to a failure here. Neither the caller nor the
                // receive loop is told about it.
                Log.WriteLogFile("Exception @ ProcessAccountSuspended [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts handler threads for update_account_status messages. It reads only the op field
        /// and compares it with exact case, with no lowering. Unlike ProcessAccountSuspended, it
        /// also sends "account_status_updated" to the upgrade handler.
        /// </summary>
        public void ProcessUpdateAccountStatus(string outString)
        {
            try
            {
                UPDATEACCOUNTSTATUSINFO ObjJson = Newtonsoft.Json.JsonConvert.DeserializeObject<UPDATEACCOUNTSTATUSINFO>(outString);
                if (ObjJson != null)
                {
                    // A null op matches no case (a C# switch on a null string just falls through),
                    // so such a message is silently ignored.
                    switch (ObjJson.op)
                    {
                        case "account_suspended":
                        case "parent_account_suspended":
                            ThreadFunctions.CreateParameterThread(HandleAccountSuspendedNotification, ref objListOfThreads.CancelledAccountThread, ObjJson.account_type);
                            break;

                        case "upgrade":
                        case "account_reactivated":
                        case "account_status_updated":
                            // Upgrade, reactivation and status-updated messages all run the same
                            // upgrade handler in the HandleAccountUpgradeThread slot.
                            ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref objListOfThreads.HandleAccountUpgradeThread);
                            break;

                        case "cancel":
                            ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref objListOfThreads.CancelledAccountThread);
                            break;
                        case "password_reset":
                            // As in ProcessAccountSuspended, a password reset is acted on only
                            // when the machine is not configured.
                            if (!IsMachineConfigured())
                            {
                                ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ HandleAccountUpgradeNotification [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Applies a user-computer settings message. The settings update runs first, on the
        /// caller's thread, before the two performance user-type refresh threads start.
        /// </summary>
        private void ApplyUserComputerSettings(string outString)
        {
            try
            {
                Log.WriteLogFile("UPDATE_USER_COMPUTER_SETTINGS - Recived [" + outString + "]");
                // Invalid JSON throws inside DeserializeObject before UpdateUserComputerSettings
                // runs. The catch below then skips the thread starts and the deep-integration step
                // as well.
                UpdateUserComputerSettings(Newtonsoft.Json.JsonConvert.DeserializeObject<userComputerSettingsJson>(outString),false);
                ThreadFunctions.CreateThread(UpdatePerformanceViewerJsonUserType, ref objListOfThreads.PerformanceViewerGetUserTypeThread);
                ThreadFunctions.CreateThread(UpdatePerformanceHostJsonUserType, ref objListOfThreads.PerformanceHostGetUserTypeThread);
                // The extra performance handling runs only when the performance viewer deep
                // integration flag is set at this moment.
                if (IsPerformanceViewerDeepIntegration)
                {
                    HandleUserComputerSettingChangeForPerformance();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ApplyUserComputerSettings [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs the broker websocket for the logged-in account on the calling thread and blocks
        /// until the account logs out, the machine becomes configured or a handler ends the loop.
        /// Each pass of the outer loop builds one connection. A "continue" means reconnect and
        /// reaching the final break means stop.
        /// </summary>
        private void CreateWebsocket()
        {
            string wss = string.Empty;
            // iCount counts consecutive failed connection attempts and iRetryCount counts
            // consecutive broker error replies. Both start at zero and are reset only after a
            // connection succeeds or a normal message arrives.
            int iCount = 0;
            int iRetryCount = 0;
            // bTokenFetched allows one reconnect after an invalid-token reply before the account
            // is logged out. bFirstFailureCase makes only the first of a run of closed connections
            // use the short delay.
            bool bTokenFetched = false;
            bool bFirstFailureCase = true;
            while (true)
            {
                try
                {

                    // OR-ing adds TLS 1.2 to the enabled protocols and keeps any that were already
                    // enabled.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    // The Login flag is read again on every reconnect, so logging out ends the
                    // loop at the next attempt even when it is sleeping between retries.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                    {
                        Log.WriteLogFile("Comingout from websocket creation, since account got logged out -CW");
                        break;
                    }
                    string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // The account token is stored under a key equal to the user name, and the
                    // viewer token under a fixed key. Both go into the URL below.
                    string accessToken = ConfigurationIniFile.GetInstance.Read(userName, "AT");
                    string ViewerAccessToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string brokerServer = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                    // The host ID is trimmed so stray whitespace from the INI value does not end
                    // up in the machine_id query parameter.
                    string hostID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                    string configFolderPath = GetApplicationConfigurationFilesPath();
                    // Store builds keep their cache files in the app data path rather than the
                    // normal configuration folder. configFolderPath is used only for the host-list
                    // cache file names.
                    if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                    {
                        configFolderPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
                    }
                    // An empty broker setting falls back to a built-in host name. A broker change
                    // written by the update_broker_server_details case takes effect here on the
                    // next reconnect.
                    if (string.IsNullOrEmpty(brokerServer))
                    {
                        brokerServer = "broker1.hostbroker.example";
                    }
                    // Example: hostID "H1" gives machine_id=H1_S. The gzip_output=yes parameter
                    // asks the broker for compressed output, which the client is expected to
                    // unpack before RecieveDataAsString returns text.
                    wss = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_S&gzip_output=yes", brokerServer, accessToken, ViewerAccessToken, hostID);
                    Log.WriteLogFile("Wss log [" + brokerServer + "]");
                    // Any previous client is closed and released before a new one is made, so the
                    // fields never point at two live connections from this loop.
                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected)
                        {
                            webSockForHostList.CloseConnection();
                        }
                        webSockForHostList = null;
                    }
                    string proxyUrl = string.Empty;
                    string proxyId = string.Empty;
                    string proxyPassword = string.Empty;
                    // Proxy address and credentials are passed only when a local proxy is
                    // configured. Otherwise empty strings go to the client.
                    if (CommonMethods.GetInstance.IsLocalProxyConfigured())
                    {
                        proxyUrl = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                        proxyId = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                        proxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                    }
                    Log.WriteLogFile("^^^^WebsockBroker before Creation call [" + brokerServer + "] urlProxy [" + proxyUrl + "]");
                    // The code reads isConnected right after construction and makes no separate
                    // connect call, so the constructor is where the connection attempt happens.
                    webSockForHostList = new RPCWebSocketClient(wss, proxyUrl, proxyId, proxyPassword);
                    Log.WriteLogFile("^^^^WebsockBroker After Creation call");

                    // A failed attempt clears the busy cursor so the UI does not stay in a waiting
                    // state while retries run.
                    if (!webSockForHostList.isConnected)
                    {
                        ClearCursor();
                        iCount++;
                        // Trace: failures 1 through 20 each wait 500 ms and retry, which is about
                        // 10 seconds. Failure 21 and every later one runs the fallback block and
                        // waits 120 seconds, because iCount is reset only after a successful
                        // connect.
                        if (iCount < 21)
                        {
                            Log.WriteLogFile("^^^^WebsockBroker Creation failed");
                            Thread.Sleep(500);
                            continue;
                        }
                        try
                        {
                            // On a full-suite install, the first long failure hands event delivery
                            // to the service side. bUIWebSocketFailed stops this from repeating on
                            // later failures, and the connected branch uses it to undo the
                            // hand-over.
                            if ((!bUIWebSocketFailed) && (IsFullSuite()))
                            {
                                WebSocketFallbackEventsfromService();
                                bUIWebSocketFailed = true;
                                IsEnableSuiteWebsocket = false;
                                Thread.Sleep(2000);
                                // The named, manual-reset event is system-wide and stays signaled
                                // until something resets it. Setting it asks the service side for
                                // a full refresh after the 2-second pause.
                                var objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH_FROM_SERVICE);
                                objEvent.Set();
                                Log.WriteLogFile("Launching service websocket listerner threads.");
                            }
                            // A pending refresh-button click is settled here by requesting a
                            // service-side full refresh and recording the analytics event. The
                            // flag is then cleared so it is reported only once.
                            if (bRefreshButtonClick == true)
                            {
                                EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH_FROM_SERVICE);
                                objEvent.Set();
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0",
                                                                "1", "ui refreshed successfully", "", "", "");
                                bRefreshButtonClick = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("ex@ UI side websocket failed case [" + ex.ToString() + "]");
                        }
                        //In case of failure retry after 120 seconds
                        Thread.Sleep(120000);
                        // After the 120-second wait the outer loop runs again and re-reads the
                        // login flag and all settings before trying to connect.
                        continue;
                    }
                    else
                    {
                        if (webSockForHostList.isConnected)
                        {
                            // Once the UI socket connects again on a full-suite install, the
                            // service-side listeners started by the fallback are stopped and the
                            // suite websocket flag is turned back on.
                            if ((bUIWebSocketFailed) && (IsFullSuite()))
                            {
                                StopWebSocketFallbackEventsfromService();
                                bUIWebSocketFailed = false;
                                IsEnableSuiteWebsocket = true;
                                Log.WriteLogFile("Stopping service websocket listerner threads.");
                            }
                            // Regular hosts always enable the suite websocket flag on a successful
                            // connect, whatever the fallback state was.
                            if (IsRegularHost())
                            {
                                IsEnableSuiteWebsocket = true;
                            }
                            if (bRefreshButtonClick == true)
                            {
                                // A refresh click that happens while connected is reported as
                                // successful without signalling the service, because this
                                // connection will deliver the fresh host list itself.
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0",
                                                                "1", "ui refreshed successfully", "", "", "");
                                bRefreshButtonClick = false;
                            }
                        }
                    }

                    Log.WriteLogFile("WebsockBroker Created Auto Refresh");
                    //Websocket is created, so reset count to 0for next time purpose
                    iCount = 0;
                    // Messages of this event type skip the duplicate filter below, so repeated
                    // IP-control notices are all handled.
                    string strRemoteAccessIPFileSharingEvent = "APP_REMOTE_ACCESS_IP_CONTROL";
                    // finalString holds the last message handled on this connection. It starts
                    // empty on each reconnect, so the first message after reconnecting is never
                    // treated as a duplicate.
                    string finalString = string.Empty;
                    string outString = string.Empty;
                    bool blIPFileSharingwhitelistEvent = false;
                    bool bReconnect = false;
                    // The receive loop runs only while the account is logged in and the machine is
                    // not configured. When that stops being true, the loop exits and, with no
                    // reconnect requested, the method returns.
                    while (IsAccoutLoginAndNotConfigured())
                    {
                        // The client reports connection loss as the plain strings
                        // "ConnectionClosed" and "Ping Failed...". All other strings are treated
                        // as broker JSON.
                        outString = webSockForHostList.RecieveDataAsString();
                        // Matching ignores case because both sides are lowered. Any message that
                        // mentions the event name sets the flag, not only messages whose type
                        // equals it.
                        if (outString.ToLower().Contains(strRemoteAccessIPFileSharingEvent.ToLower()))
                        {
                            blIPFileSharingwhitelistEvent = true;
                            Log.WriteLogFile("recevied APP_REMOTE_ACCESS_IP_CONTROL");
                        }
                        else
                        {
                            blIPFileSharingwhitelistEvent = false;
                        }

                        // A message equal to the one before it is dropped unless it is one of the
                        // listed kinds. Example: two identical host_details payloads in a row
                        // produce one refresh, but two identical hostlogin_state messages are both
                        // processed.
                        if ((finalString != outString) || (blIPFileSharingwhitelistEvent) || (outString.Contains("\"type\":\"fileVaultError\"")) || (outString.Contains("\"msg\":")) || (outString.Contains("\"type\":\"get_logged_in_state\"")) || (outString.Contains("\"type\":\"current_hostlogin_state\"")) || (outString.Contains("\"type\":\"hostlogin_state\"")))
                        {
                            finalString = outString;
                            if (outString != "ConnectionClosed")
                            {
                                // Any real message re-arms the short first-failure delay, so one
                                // drop after a healthy period waits only 1 second.
                                bFirstFailureCase = true;
                            }
                            // The closed client is dropped without calling CloseConnection. Trace
                            // of consecutive closes with no message in between: first wait 1 s,
                            // then 10 s for each one after that.
                            if (outString == "ConnectionClosed")
                            {
                                Log.WriteLogFile(outString);
                                ClearCursor();
                                // If the user logged out or the machine became configured while
                                // connected, a close ends the method with no reconnect.
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    webSockForHostList = null;
                                    if (bFirstFailureCase)
                                    {
                                        bFirstFailureCase = false;
                                        Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        Thread.Sleep(10000);
                                    }
                                    bReconnect = true;
                                    break;
                                }
                                else
                                {
                                    ClearCursor();
                                    return;
                                }
                            }
                            else if (outString == "Ping Failed...")
                            {
                                // A failed ping closes the client explicitly before releasing it.
                                // While still logged in and not configured, it reconnects after 10
                                // seconds with no short first try.
                                ClearCursor();
                                Log.WriteLogFile("@@@ CW [" + outString + "]");
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    Thread.Sleep(10000);
                                    bReconnect = true;
                                    break;
                                }
                                else
                                {
                                    ClearCursor();
                                    Log.WriteLogFile("User Websocket Creation failed, bcoz of not logged in to application.");
                                    return;
                                }
                            }
                            else if (outString.Contains("\"desc\":\"invalid token\"") || outString.Contains("\"desc\":\"invalid value passed for token\""))
                            {
                                // Token errors are checked before the general "error" branch
                                // below, so they never use the 500 ms retry path.
                                Log.WriteLogFile(outString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    Thread.Sleep(10000);
                                    if (!bTokenFetched)
                                    {
                                        bTokenFetched = true;
                                        bReconnect = true;
                                        break;
                                    }
                                    ClearCursor();
                                    Log.WriteLogFile("Stopped Update of list due to continuous invalid token error. Logging out.");
                                    // Logout ends this method. The outer loop is not re-entered,
                                    // and a later login must start it again.
                                    LogoutApplication(true, false, string.Empty);
                                    return;
                                }
                            }
                            else if (outString.ToLower().Contains("\"error\"") && !outString.Contains("\"desc\":\"Host is logged out state\""))
                            {
                                // The check lowers the text, so any casing of "error" in quotes
                                // matches. A "Host is logged out state" description is excluded
                                // and goes through the normal parsing below instead.
                                Log.WriteLogFile("Received error in broker: wait" + outString);
                                webSockForHostList.CloseConnection();
                                webSockForHostList = null;
                                if (IsAccoutLoginAndNotConfigured())
                                {
                                    // Trace: error replies 1 to 20 each reconnect after 500 ms.
                                    // From the 21st onward, each one waits 120 seconds first,
                                    // until a normal message resets iRetryCount.
                                    iRetryCount++;
                                    if (iRetryCount < 21)
                                    {

                                        Thread.Sleep(500);
                                        bReconnect = true;
                                        break;
                                    }
                                    Thread.Sleep(120000);
                                    bReconnect = true;
                                    break;
                                }
                            }
                            // Reaching this point means the message did not trigger a reconnect,
                            // so both failure counters start again from zero.
                            iRetryCount = 0;
                            bTokenFetched = false;
                            try
                            {
                                WebsocketJson myDeserializedClass = JsonConvert.DeserializeObject<WebsocketJson>(outString);
                                #region Storing sys auth status for each account
                                if (!string.IsNullOrWhiteSpace(myDeserializedClass.sys_auth))
                                {
                                    // Write takes key, value and section. Here the sys_auth status
                                    // is stored under the user name key in the "AWL" section. The
                                    // writes below use the user name as the section.
                                    ConfigurationIniFile.GetInstance.Write(userName, myDeserializedClass.sys_auth, "AWL");
                                }
                                if (!string.IsNullOrWhiteSpace(myDeserializedClass.blank_host_screen))
                                {
                                    ConfigurationIniFile.GetInstance.Write("BHS", myDeserializedClass.blank_host_screen, userName);
                                }
                                if (!string.IsNullOrWhiteSpace(myDeserializedClass.block_remote_input))
                                {
                                    ConfigurationIniFile.GetInstance.Write("BRI", myDeserializedClass.block_remote_input, userName);
                                }
                                if (!string.IsNullOrWhiteSpace(myDeserializedClass.remote_reboot))
                                {
                                    ConfigurationIniFile.GetInstance.Write("RemoteReboot", myDeserializedClass.remote_reboot, userName);
                                }
                                if (!string.IsNullOrWhiteSpace(myDeserializedClass.op))
                                {
                                    ConfigurationIniFile.GetInstance.Write("Account_Option", myDeserializedClass.op, userName);
                                }
                                if (!string.IsNullOrWhiteSpace(myDeserializedClass.account_type))
                                {
                                    ConfigurationIniFile.GetInstance.Write("Account_type", myDeserializedClass.account_type, userName);
                                }
                                #endregion
                                // Any message that carries these account fields has them saved
                                // before type dispatch, including messages whose type is unknown
                                // or empty.
                                if (!string.IsNullOrEmpty(myDeserializedClass.type))
                                {
                                    // Type matching ignores case because the value is lowered and
                                    // every case label is lowercase.
                                    switch (myDeserializedClass.type.ToLower())
                                    {
                                        // Connect and bestproxy replies are acknowledgements and
                                        // need no action on this side.
                                        case "connect":
                                        case "bestproxy":
                                            break;
                                        case "incremental_host_details":
                                        {
                                            try
                                            {
                                                // An empty incremental array or a blank message is
                                                // skipped, so it neither queues work nor overwrites
                                                // the incremental cache file.
                                                if (!outString.Contains("incremental_host_details\":[]") && !string.IsNullOrEmpty(outString.Trim()))
                                                {
                                                    CQJsonData objcqData = new CQJsonData();
                                                    objcqData.jsontype = CQType.IncrementalRefreshForList;
                                                    objcqData.jsondata = outString;
                                                    // The queue receives the number of changed hosts
                                                    // with the raw JSON. If host_details is missing,
                                                    // Count throws and the catch below logs it.
                                                    CQJson.GetInstance.EnqueJson(objcqData, myDeserializedClass.host_details.Count);
                                                    // The cache file name is the user name in UTF-8,
                                                    // Base64-encoded. Example: user "ab" becomes "YWI=",
                                                    // giving "YWI=.uirpc_inc", or ".uird_inc" for the
                                                    // RemoteDesktop product.
                                                    string viRPCFilePath = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                                                    string extension = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? ".uird_inc" : ".uirpc_inc";
                                                    // The folder and file name are joined by plain
                                                    // concatenation, so any path separator must already
                                                    // end configFolderPath.
                                                    string viRPCPath = configFolderPath + viRPCFilePath + extension;
                                                    WriteDataInRPCFile(viRPCPath, outString);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLogFile("Exception in incremental_host_details [" + ex.ToString() + "]");
                                            }
                                            break;
                                        }
                                        case "host_details":
                                        {
                                            try
                                            {
                                                CQJsonData objcqData = new CQJsonData();
                                                objcqData.jsontype = CQType.FullRefreshForList;
                                                objcqData.jsondata = outString;
                                                // A full host list is queued with a count of 0 and
                                                // replaces the full cache file. The incremental
                                                // cache file is a separate file and is not touched
                                                // here.
                                                CQJson.GetInstance.EnqueJson(objcqData, 0);
                                                string viRPCFilePath = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
                                                string extension = ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop ? ".uird" : ".uirpc";
                                                string viRPCPath = configFolderPath + viRPCFilePath + extension;
                                                WriteDataInRPCFile(viRPCPath, outString);
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                            // The busy cursor is kept while a context-menu
                                            // operation is open, so it is not cleared out from
                                            // under that operation.
                                            if (!IsContextMenuOperationOpen)
                                            {
                                                ClearCursor();
                                            }
                                            break;
                                        }
                                        case "cancel_info":
                                            Log.WriteLogFile("*****cancel_info - received [" + outString + "]");
                                            ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref GetInstance.objListOfThreads.CancelledAccountThread);
                                            // Return leaves CreateWebsocket entirely. After a
                                            // cancel notice this method reads no more messages and
                                            // does not reconnect.
                                            return;
                                        case "pwd_info":
                                            Log.WriteLogFile("*****pwd_info - received [" + outString + "]");
                                            // A password change on an unconfigured machine starts
                                            // the handler thread. On a configured machine it logs
                                            // the account out at once with the password-changed
                                            // message. Both paths end this method.
                                            if (!IsMachineConfigured())
                                            {
                                                ThreadFunctions.CreateThread(HandlePasswordChangeNotification, ref GetInstance.objListOfThreads.PasswordChangedThread);
                                            }
                                            else
                                            {
                                                Log.WriteLogFile("password change notification recieved, since machine in configured state ignoring...");
                                                LogoutApplicationIncaseOfInvalidTokenValidation(false, strings.String_ThePasswordForThisAccountHasBeenChangedMessage);
                                            }
                                            return;

                                        case "machineremoved":
                                        {
                                            try
                                            {
                                                Log.WriteLogFile("machineremoved jason from broker [" + outString + "]");
                                                CQJsonData objcqData = new CQJsonData();
                                                objcqData.jsontype = CQType.RemoveHostMachinesFromList;
                                                objcqData.jsondata = outString;
                                                CQJson.GetInstance.EnqueJson(objcqData, 0);
                                                // The raw removal message is also kept on the
                                                // analytics singleton for later use, and is replaced
                                                // by each new removal.
                                                AnalyticsData.GetInstance.strRemovedHostDetails = outString;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLogFile("Exception @ remove row from list [" + ex.ToString() + "]");
                                            }
                                            break;
                                        }
                                        case "upgrade_info":
                                            Log.WriteLogFile("upgrade_info/ group_update - received [" + outString + "]");
                                            // upgrade_info runs the full upgrade handler. A plain
                                            // "upgrade" type below only reloads the user
                                            // information.
                                            ThreadFunctions.CreateThread(HandleAccountUpgradeNotification, ref GetInstance.objListOfThreads.AccountUpgradeNoficationThread);
                                            break;
                                        case "upgrade": // upgrade
                                            Log.WriteLogFile("upgrade - received [" + outString + "]");
                                            ThreadFunctions.CreateThread(GetInstance.GetUserInformation, ref GetInstance.objListOfThreads.GetUserTypeThread);
                                            break;
                                        case "update_user_settings":
                                        {
                                            try
                                            {
                                                Log.WriteLogFile("UPDATE_USER_SETTINGS - received [" + outString + "]");
                                                // The scheduler-access state is captured before the
                                                // new preferences are applied, so
                                                // ApplySchedulerUserChanges can tell whether it
                                                // changed.
                                                bool isExistedSchedulerUser = IsScheduleAccessForUserEnabled();
                                                // The refresh steps run only when
                                                // UpdateUserPreference returns true. Invalid JSON
                                                // throws and is caught below.
                                                if (UpdateUserPreference(Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateUserSettings>(outString)))
                                                {
                                                    #region Update User Settings Code
                                                    PopulateUserTypeFromInI();
                                                    // The refresh runs on its own STA thread so the user
                                                    // and group reload does not block message reception.
                                                    Thread thThread = new Thread(StartUIRefreshThreadAfterUserSettingsChanged);
                                                    thThread.SetApartmentState(ApartmentState.STA);
                                                    thThread.Start();
                                                    #endregion
                                                    // This compares the state captured before the update
                                                    // with the current one and redraws the access menus
                                                    // only when they differ.
                                                    ApplySchedulerUserChanges(isExistedSchedulerUser);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLogFile("ex @ UPDATE_USER_SETTINGS [" + ex.ToString() + "]");
                                            }
                                        }
                                            break;
                                        case "update_user_computer_settings":
                                            ApplyUserComputerSettings(outString);
                                            break;
                                        case "update_account_status":
                                            {
                                                Log.WriteLogFile("UPDATE_ACCOUNT_STATUS - Recived [" + outString + "]");
                                                // The message text is passed on whole.
                                                // ProcessUpdateAccountStatus parses it again and
                                                // picks a handler from the op field.
                                                ProcessUpdateAccountStatus(outString);
                                            }
                                            break;
                                        case "account_suspended":
                                        case "account_deleted":
                                            {
                                                Log.WriteLogFile("ACCOUNT_SUSPENDED - Recived [" + outString + "]");
                                                // Both suspension and deletion types go through
                                                // ProcessAccountSuspended, which chooses the handler
                                                // from op first and then type.
                                                ProcessAccountSuspended(outString);
                                            }
                                            break;
                                        case "update_brivedor360_details":
                                            {
                                                Log.WriteLogFile("update Brivedor360 details - Recived [" + outString + "]");
                                                // The raw message is the thread parameter, so the
                                                // handler does its own parsing.
                                                ThreadFunctions.CreateParameterThread(HandleBRIVEDOR360Notification, ref GetInstance.objListOfThreads.HandleBRIVEDOR360NotificationThread, outString);
                                            }
                                            break;
                                        case "woldetails":
                                            {
                                                // woldetails messages are only logged.
                                                Log.WriteLogFile("woldetails - Recived [" + outString + "]");
                                            }
                                            break;
                                        case "update_group_details":
                                            {
                                                var logData = outString;
                                                Log.WriteLogFile("Got update_group_details  [" + logData.ToString() + "]");
                                                CQJsonData groupData = new CQJsonData();
                                                groupData.jsontype = CQType.GroupOperationForList;
                                                groupData.jsondata = outString;
                                                // Group changes are queued with a count of 0, like
                                                // the other non-incremental list operations.
                                                CQJson.GetInstance.EnqueJson(groupData, 0);
                                            }
                                            break;
                                        case "update_broker_server_details":
                                            Log.WriteLogFile("update_broker_server_details - recieved [" + myDeserializedClass.new_broker_server + "] Outstring [" + outString + "]");
                                            // The new broker is saved only when it differs from
                                            // the stored one. This socket stays on the old broker,
                                            // and the outer loop uses the new value at its next
                                            // reconnect.
                                            if (ConfigurationIniFile.GetInstance.Read("WB", "Broker") != myDeserializedClass.new_broker_server)
                                            {
                                                ConfigurationIniFile.GetInstance.Write("WB", myDeserializedClass.new_broker_server, "Broker");
                                                if (IsMachineConfigured())
                                                {
                                                    // On a configured machine the ServiceStarted flag is
                                                    // set to 0 and back to 1 with a 100 ms gap, so
                                                    // anything watching that INI value sees the change.
                                                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                                                    Thread.Sleep(100);
                                                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                                                }
                                            }
                                            break;
                                        case "filevaulterror":
                                            {
                                                Log.WriteLogFile("Received filevaulterror : " + outString);
                                                try
                                                {
                                                    // The message is copied to a local before the lambda
                                                    // captures it, so the thread gets this message's
                                                    // text.
                                                    string filevaultData = outString;
                                                    Thread FileVaultErrorThread = new Thread(() =>
                                                    {
                                                        ShowFileVaultErrorWindow(filevaultData);
                                                    });
                                                    FileVaultErrorThread.SetApartmentState(ApartmentState.STA);
                                                    // The error window runs on its own STA thread
                                                    // because WPF windows need an STA apartment and the
                                                    // receive loop must keep reading.
                                                    FileVaultErrorThread.Start();
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }
                                            break;
                                        case "errorreport":
                                            {
                                                Log.WriteLogFile("Received error report message : " + outString);
                                                try
                                                {
                                                    string errorReportData = outString;
                                                    Thread ErrorReportThread = new Thread(() =>
                                                    {
                                                        // Error reports are sent on a separate STA thread so
                                                        // a slow upload does not hold up the socket.
                                                        SendErrorReportWithJsonInput(errorReportData);
                                                    });
                                                    ErrorReportThread.SetApartmentState(ApartmentState.STA);
                                                    ErrorReportThread.Start();
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }
                                            break;
                                        case "app_remote_access_ip_control":
                                            {
                                                Log.WriteLogFile("Received IP Control :" + outString);
                                                try
                                                {
                                                    #region Checking whether isEnabled setting is enabled for Host and viewer case
                                                    // IP whitelist changes are acted on only while the
                                                    // machine is not configured. Otherwise they are
                                                    // logged and ignored.
                                                    if (!IsMachineConfigured())
                                                    {
                                                        if (myDeserializedClass.isenabled == "true")
                                                        {
                                                            // Opening the named manual-reset event by name
                                                            // signals whichever process waits on it. Only the
                                                            // exact string "true" counts as enabled.
                                                            var objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                                                            objEvent.Set();
                                                            Log.WriteLogFile("CW event set : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                                                        }
                                                        else
                                                        {
                                                            Log.WriteLogFile("Whitelisting Api option disabled");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.WriteLogFile("Since machine is configured, so ignoring app_remote_access_ip_control event");
                                                    }
                                                    #endregion
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.WriteLogFile(" E @ app_remote_access_ip_control [" + ex.ToString() + "]");
                                                }
                                            }
                                            break;
                                        case "update_schedule_access_details":
                                        {
                                             try
                                            {
                                                Log.WriteLogFile("SchedulerEventData : [" + outString + "]");
                                                CQJsonData groupData = new CQJsonData();
                                                groupData.jsontype = CQType.SchedulerOperationForList;
                                                groupData.jsondata = outString;
                                                // Scheduler detail changes are queued for the list
                                                // with a count of 0.
                                                CQJson.GetInstance.EnqueJson(groupData, 0);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLogFile("Ex @ SchedulerEventData [" + ex.ToString() + "]");
                                            }
                                        }
                                        break;
                                        case "update_schedule_access_timezone":
                                        {
                                            try
                                            {
                                                Log.WriteLogFile("SchedulerTimeZoneData : [" + outString + "]");
                                                var offset = string.Empty;
                                                // A missing or null offset becomes an empty string,
                                                // so UpdateSchedulerUserTimeZoneOffSet is called
                                                // every time, even with no usable offset.
                                                var obj = JsonConvert.DeserializeObject<Usertimezone>(outString);
                                                if (obj != null && obj.offset != null)
                                                {
                                                    offset = obj.offset;
                                                }
                                                UpdateSchedulerUserTimeZoneOffSet(offset);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLogFile("Ex @ SchedulerTimeZoneData [" + ex.ToString() + "]");
                                            }
                                        }
                                        break;
                                        case "update_schedule_access_client":
                                            {
                                                try
                                                {
                                                    Log.WriteLogFile("SchedulerUserGroupChangedData : [" + outString + "]");
                                                    // The scheduler details call runs on its own thread
                                                    // with a true argument, using the same slot as the
                                                    // network-change scheduler refresh.
                                                    ThreadFunctions.CreateBoolParameterThread(CallGetSchedulerDetails, ref GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.WriteLogFile("Ex @ SchedulerUserGroupChangedData [" + ex.ToString() + "]");
                                                }
                                            }
                                            break;
                                        case "get_logged_in_state":
                                        {
                                            // Both logged-in-state message types go to the same
                                            // parser, each on a new STA thread that holds its own
                                            // copy of the text.
                                            string hostLoggedStateData = outString;
                                            Thread objHostLoggedInStateThread = new Thread(delegate ()
                                            {
                                                ParseWebsocketForHostLoggedInState(hostLoggedStateData);
                                            });
                                            objHostLoggedInStateThread.SetApartmentState(ApartmentState.STA);
                                            objHostLoggedInStateThread.Start();
                                            break;
                                        }
                                        case "hostlogin_state":
                                            {
                                                string hostLoggedStateData = outString;
                                                Thread objHostLoggedInStateThread = new Thread(delegate ()
                                                {
                                                    ParseWebsocketForHostLoggedInState(hostLoggedStateData);
                                                });
                                                objHostLoggedInStateThread.SetApartmentState(ApartmentState.STA);
                                                objHostLoggedInStateThread.Start();
                                            }
                                            break;
                                        case "update_policy_setting_computers":
                                        {
                                            Log.WriteLogFile("&&& Recieved RPC_UPDATE_POLICY_SETTING_COMPUTERS");
                                            // The three policy cases call their handlers
                                            // synchronously, so the receive loop waits until each
                                            // handler returns.
                                            EnterPrisePolicySettings.GetInstance.HandleComputerPolicySettingUpdate();
                                            break;
                                        }
                                        case "update_policy_settings":
                                        {
                                            Log.WriteLogFile("&&& Recieved RPC_UPDATE_POLICY_SETTINGS");

                                            EnterPrisePolicySettings.GetInstance.HandlePolicySettingUpdate();
                                            break;
                                        }
                                        case "delete_policy_settings":
                                        {
                                            Log.WriteLogFile("&&& Recieved RPC_DELETE_POLICY_SETTINGS");

                                            EnterPrisePolicySettings.GetInstance.HandlePolicyDelete();
                                            break;
                                        }
                                        default:
                                            // Unknown types are only logged. Their account fields
                                            // were already saved above.
                                            Log.WriteLogFile("Unknown type " + myDeserializedClass.type + " received from broker outsting [" + outString + "]");
                                            break;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(myDeserializedClass.msg))
                                {
                                    // Messages with no type but with a msg field come from a codec
                                    // host and are handled on a separate STA thread.
                                    string codeData = outString;
                                    Thread objCodecThread = new Thread(delegate ()
                                    {
                                        MessageReceivedFromCodecHost(codeData);
                                    });
                                    objCodecThread.SetApartmentState(ApartmentState.STA);
                                    objCodecThread.Start();
                                }
                                else
                                {
                                    // A message with neither type nor msg clears the cursor so the
                                    // UI does not stay busy waiting for it.
                                    ClearCursor();
                                    Log.WriteLogFile("Empty output from viewer broker call");
                                }
                            }
                            catch (Exception err)
                            {
                                // Parsing or handler errors for one message are logged and the
                                // receive loop continues with the next message on the same
                                // connection.
                                ClearCursor();
                                Log.WriteLogFile("writing HostList from viewer broker call [StartNewWesock]: " + err.Message);
                            }
                        }
                    }
                    // The break statements above ask for a reconnect through bReconnect. Without
                    // it, the break at the end stops the outer loop.
                    if (bReconnect)
                    {
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the inner catch, such as a failed INI read or client
                    // construction, also stops the method. It does not retry.
                    ClearCursor();
                    Log.WriteLogFile("Exxception @ StartNewWebsocketAutoRefresh [" + ex.Message.ToString() + "]");
                }
                break;
            }
        }

        /// <summary>
        /// Replaces a host-list cache file with one message's text and a trailing newline. Callers
        /// share ReadAndWriteRPCFileLockObject, so two writes to the cache files never overlap.
        /// </summary>
        private void WriteDataInRPCFile(string rpcFilePath, string outString)
        {
            try
            {
                // Holding the lock across both the delete and the rewrite means any reader using
                // the same lock sees either the old file or the finished new one.
                lock (ReadAndWriteRPCFileLockObject)
                {
                    if (File.Exists(rpcFilePath))
                    {
                        File.Delete(rpcFilePath);
                    }
                    using (var sw = new StreamWriter(rpcFilePath))
                    {
                        // Any IO error in this method is caught and not rethrown, so the receive
                        // loop carries on.
                        sw.WriteLine(outString);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs the user-settings refresh on its own thread. User information is reloaded before
        /// the group details so the group call works with the updated user type.
        /// </summary>
        private void StartUIRefreshThreadAfterUserSettingsChanged()
        {
            GetUserInformation();
            CallGetGroupDetails(true);
        }

        /// <summary>
        /// Maps the current user type flags to a role label. The first set flag wins, in the order
        /// user, sub user, subadmin, super admin, and the result is an empty string when no flag is
        /// set.
        /// </summary>
        private string GetExistingUserRole()
        {
            string role = string.Empty;
            if (GetInstance.ObjUt.User)
            {
                role = "user";
            }
            else if (GetInstance.ObjUt.SubUser)
            {
                role = "sub user";
            }
            else if (GetInstance.ObjUt.SubAdmin)
            {
                role = "subadmin";
            }
            else if (GetInstance.ObjUt.SuperAdmin)
            {
                role = "super admin";
            }
            return role;
        }

        /// <summary>
        /// Redraws the remote-access menus when the scheduler-access state differs from the value
        /// the caller captured before applying new settings.
        /// </summary>
        public void ApplySchedulerUserChanges(bool isExistedSchedulerUser)
        {
            try
            {
                var isCurrentSchedulerUser = IsScheduleAccessForUserEnabled();
                // No UI work happens when the state is unchanged, so repeated settings messages do
                // not reset the menus.
                if (isExistedSchedulerUser != isCurrentSchedulerUser)
                {
                    Log.WriteLogFile(string.Format("Scheduler user changed so updating UI {0} : {1}", isExistedSchedulerUser, isCurrentSchedulerUser));
                    // Invoke runs the UI changes on the dispatcher thread and blocks until they
                    // finish. If Application.Current is null, the block is skipped.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            ucUpperGrid.LoadRemoteAccessMenu(null, null);
                            ucUpperGrid.ResetAccessDropDown();
                            // Switching to the scheduler view is requested only when the scheduler
                            // UI is currently visible. Any exception inside this block is caught
                            // and dropped.
                            if (IsSchedulerUIVisible)
                            {
                                ucUpperGrid.LaunchRegularToScheduleSwitchThread(true);
                            }
                        }
                        catch (Exception)
                        { }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ ApplySchedulerUserChanges : {ex.ToString()}");
            }
        }

    }
}
