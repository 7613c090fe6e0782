/*
 * Checks the signed-in account against server and local state in the background, and reacts by
 * signalling logout, renaming the backup host or choosing banners. GetWhiteListedIPs compares the
 * machine's public IP with the server's allowed list and sets a named logout event when nothing
 * matches. Two waiter loops block on named manual-reset events and respond on a worker or UI
 * thread. The flag7 methods check the backup cloud id and whether the backup product is installed,
 * then update the server flag and send a rename request. The banner methods turn INI values for
 * account status, plan type, ecom flag and trial days into tooltip, offer and lower-banner
 * choices.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using System.Management;
using System.Reflection;
using System.Net;
using Ookii.Dialogs.Wpf;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using GalviRio.Properties;
using System.Web.Script.Serialization;
using System.Linq;
using WebSocketSharp;
using System.Windows.Documents;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sends proxy_topic, token and the product code to the allowed-IPs URL and tests the
        /// public IP against each returned entry. The returned status stays String.Empty on every
        /// path, so the outcome shows only in the log and in the named logout event.
        /// </summary>
        public string GetWhiteListedIPs()
        {
            string status = String.Empty;

            try
            {
                string strException = String.Empty;
                try
                {
                    string strResult = string.Empty, strResponse = string.Empty;

                    // The token comes from the ViewerAT key, and proxy_topic comes from the AT
                    // section under a key equal to the stored username.
                    string token = ConfigurationIniFile.GetInstance.Read("ViewerAT", ConfigurationIniFile.AT);
                    string strUsername = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick);
                    string proxy_topic = ConfigurationIniFile.GetInstance.Read(strUsername, ConfigurationIniFile.AT);

                    string postData = HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
                        HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) +
                        SetupProductTypeMapping.GetInstance.AppendProductCode();

                    // An IP stored under General Settings takes priority. GetPublicIP is called
                    // only when that value is null or empty.
                    string publicIP = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.IP, "General Settings");
                    if (String.IsNullOrEmpty(publicIP))
                    {
                        publicIP = CommonMethods.GetInstance.GetPublicIP();
                    }

                    // The flag starts true, so an OK response with an empty list or no matching
                    // entry leads to logout. Any one match clears it. If the call fails or the
                    // code and status are not 200 and "OK", the flag is never read and no logout
                    // is signalled.
                    bool logOutFlag = true;

                    // strResult is parsed only when ExecuteGetUrl returns true. Otherwise only
                    // strResponse is logged.
                    using (WEBAPI objWebApi = new WEBAPI(30000))
                        if (objWebApi.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.GetAllowedIps), postData, ref strResult, ref strResponse, SubscribeBy.Deafult))
                        {
                            Log.WriteLogFile("Get white listed ips result - [" + strResult + "]");

                            // If strResult does not deserialize to an object, or message or its
                            // list is null, the member access throws. The catch below logs the
                            // error and no logout is signalled.
                            WhiteListedIPRoot objWhiteListedIPRoot = JsonConvert.DeserializeObject<WhiteListedIPRoot>(strResult);

                            if (objWhiteListedIPRoot.code == 200 && objWhiteListedIPRoot.status == "OK")
                            {
                                WhiteListedIPMessage message = objWhiteListedIPRoot.message;

                                if (message.whitelisted_ipaddress.Count > 0)
                                {
                                    foreach (string item in message.whitelisted_ipaddress)
                                    {
                                        // Each entry has its own catch so that one bad entry does
                                        // not stop the loop. The loop does not break on a match,
                                        // so every entry is tested.
                                        try
                                        {
                                            if (IsPublicIPExist(publicIP, message, item))
                                            {
                                                logOutFlag = false;
                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    }
                                }

                                if (logOutFlag)
                                {
                                    // Opens or creates the named manual-reset event and sets it.
                                    // It stays signalled for every waiter on that name, in any
                                    // process, until a waiter resets it.
                                    EventWaitHandle logout = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                                    logout.Set();
                                    Log.WriteLogFile("Set the Logoutforipblocked event at GWLIP : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Get white listed ips failure result - [" + strResponse + "]");
                        }

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Get white listed ips: [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetWhiteListedIPs [" + ex.ToString() + "]");
            }
            return status;
        }

        /// <summary>
        /// Returns true when item covers strPublicIP; despite its name, logoutFlag here means
        /// "matched". The IPSubnet parse and Contains test run first. Only if either of them throws
        /// is item compared with the IP as an exact string.
        /// </summary>
        private bool IsPublicIPExist(string strPublicIP, WhiteListedIPMessage message, string item)
        {
            bool logoutFlag = false;

            try
            {
                IPSubnet ipSubNet = new IPSubnet(item);

                logoutFlag = ipSubNet.Contains(strPublicIP);
            }
            catch (Exception ex)
            {
                if (item == strPublicIP)
                {
                    logoutFlag = true;
                    Log.WriteLogFile("Local public IP matched with Whitelisted ip's [" + item + "][" + strPublicIP + "]");
                }
                else
                {
                    Log.WriteLogFile("Local public IP not matched with Whitelisted ip's [" + item + "][" + strPublicIP + "]");
                    return logoutFlag;
                }
            }

            return logoutFlag;
        }

        /// <summary>
        /// Runs as a long-lived thread that waits on the named account-cancel event and starts
        /// HandleAccountCancelNotification each time the event is set. The loop ends only on a
        /// thread abort or after five failures to set up the handle.
        /// </summary>
        void AwaitAccountCancelEvent()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    // A failure while opening the named handle goes to the outer catch. There the
                    // attempt is retried after 1 s, until count reaches 5.
                    EventWaitHandle accountCancel = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await For Account Cancel Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_FROM_SERVICE);

                            accountCancel.WaitOne();

                            Log.WriteLogFile("Await For Account Cancel Event Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_FROM_SERVICE);

                            // The event is manual-reset, so it must be reset before the next
                            // WaitOne. Without the reset, WaitOne would return at once and the
                            // loop would keep starting handler threads.
                            accountCancel.Reset();

                            Thread.Sleep(2000);

                            // Starts the handler through ThreadFunctions.CreateThread and stores
                            // the thread in CancelledAccountThread. ShouldShowAccountStatusBanner
                            // uses the same call for suspended accounts.
                            ThreadFunctions.CreateThread(new Action(HandleAccountCancelNotification), ref GetInstance.objListOfThreads.CancelledAccountThread);
                        }
                        catch (ThreadAbortException)
                        {
                            accountCancel.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at AwaitForAccountCancelEvent: [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // count is never reset. Trace: failures 1 to 4 continue with a new handle, and
                    // the fifth failure breaks, leaving no waiter for this event.
                    Thread.Sleep(1000);
                    count++;
                    Log.WriteLogFile("Exception while AwaitForAccountCancelEvent event (" + count + ") at AwaitForAccountCancelEvent: " + ex.Message);

                    if (count < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Waits on the named certificate-error logout event and, on each signal, logs the user out
        /// on the UI thread. If the user-login control is then showing, it also sets the login
        /// error message. Unlike the account-cancel waiter, an error inside the inner loop closes
        /// the handle and breaks out, so a new handle is opened without incrementing count.
        /// </summary>
        void AwaitLogoutForCertErrorEvent()
        {
            int count = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle logout = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await Logout For CertError Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR);

                            logout.WaitOne();

                            Log.WriteLogFile("Await Logout For CertError Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR);

                            logout.Reset();

                            // Invoke is synchronous, so this thread blocks until the UI work
                            // finishes. If Application.Current is null, nothing runs, but the
                            // event has already been reset.
                            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                            {
                                LogoutApplication(false,true, "");

                                // Content is read after LogoutApplication returns, so the type
                                // check sees whatever that call left in LoadDynamicUserControl.
                                var userloginControl = LoadDynamicUserControl.Content;

                                if (userloginControl != null && userloginControl is UserLogin)
                                {
                                    (userloginControl as UserLogin).UpdateLoginErrorMessage(string.Format(strings.String_UnableToConnectRPCServer, ProductInfo.Name));
                                }
                            });
                        }
                        catch (ThreadAbortException)
                        {
                            logout.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            // The handle is closed before the break because the outer loop creates
                            // a fresh one on its next pass.
                            logout.Close();
                            Log.WriteLogFile("E @ Await Logout For CertError Event: [" + ex.ToString() + "]");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    count++;
                    Log.WriteLogFile("E @ Await Logout For CertError Event (" + count + ") at Await Logout For CertError Event: [" + ex.ToString() + "]");

                    if (count < 5)
                        continue;
                    else
                        break;
                }
            }
        }
    
        /// <summary>
        /// Invokes an empty delegate at ApplicationIdle priority and waits for it. Queued
        /// dispatcher work at higher priorities, such as layout and rendering, is therefore
        /// processed before this returns.
        /// </summary>
        public static void Refresh(DependencyObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new RemotePCMainUI.NOArgDelegate(() => { }));
        }
        /// <summary>
        /// Clears logical focus inside the element's focus scope and then keyboard focus; both are
        /// needed because they are tracked separately.
        /// </summary>
        public static void ClearFocusFromElement(UIElement element)
        {
            try
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(element), null);
                Keyboard.ClearFocus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ ClearFocusFromElement [" + ex.ToString() + "]");
            }
        }

        #region Flag7 Handling
        /// <summary>
        /// Acts on the current user's flag7 INI value. "1" starts CallBriveDor360Rename on a worker
        /// thread whether or not a configure is running. "3" during configure resets the INI value
        /// and signals the service. In every other case the method only logs; during configure,
        /// values other than "1" and "3" do nothing at all.
        /// </summary>
        public void UpdateRemotePCHostNameToBriveDor360(bool isDuringConfigure)
        {
            try
            {
                string username = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick);
                string hostFlag = ConfigurationIniFile.GetInstance.Read("flag7", username);

                // flag7 is read from the INI section named after the stored username, so each user
                // has their own value.
                if (hostFlag == "1")
                {
                    Log.WriteLogFile("Flag7 value is 1, so calling IDriv360 rename api : " + isDuringConfigure.ToString());
                    ThreadFunctions.CreateThread(new Action(CallBriveDor360Rename), ref GetInstance.objListOfThreads.CallBriveDor360RenameThread);
                }
                else if (isDuringConfigure)
                {
                    if (hostFlag == "3")
                    {
                        Log.WriteLogFile("Flag7 value is 3, so not calling IDriv360 rename api but triggering Event");

                        // The INI value is written back to "0" before the event is set, so a later
                        // call in this user's session does not take the "3" branch again.
                        ConfigurationIniFile.GetInstance.Write("flag7", "0", username);

                        Log.WriteLogFile("BriveDor360 Setup installation not succeded");

                        // This is the same named manual-reset event that CallBriveDor360Rename
                        // sets. The service side is expected to reset it.
                        EventWaitHandle BriveDor360ToServiceEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                        BriveDor360ToServiceEvent.Set();
                    }
                }
                else
                {
                    Log.WriteLogFile("Flag7 value is zero or null, so not calling IDriv360 rename api : " + isDuringConfigure.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("[Exception @ UpdateRemotePCHostNameToBriveDor360 [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs on a worker thread started by UpdateRemotePCHostNameToBriveDor360.
        /// </summary>
        private void CallBriveDor360Rename()
        {
            try
            {
                // A fixed 15 s pause comes before the cloud-id check and the install check.
                Thread.Sleep(15000);

                bool bCloudIDMisMatch = false;
                bool bBriveDor360Installed = false;

                // The out argument receives the method's bException flag, and the return value is
                // its bCloudIDMisMatch result. Inside this method the names are therefore swapped
                // relative to their meaning. Exceptions thrown by the validation call reach the
                // catch at the end of this method.
                bool isCloudIDMisMatch = ValidateExistingBackupCloudID(out bCloudIDMisMatch);
                bBriveDor360Installed = IsBriveDor360Installed();

                // This branch needs !isCloudIDMisMatch and the next needs isCloudIDMisMatch, so at
                // most one of them runs. This one runs when the validation call failed and flag7
                // is not "0". The flag7 read happens after ValidateExistingBackupCloudID, which
                // may have written "0" on a "device not found" answer.
                if (bCloudIDMisMatch && !isCloudIDMisMatch && ConfigurationIniFile.GetInstance.Read("flag7", ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick)) != "0")
                {
                    UpdateFlag7("1");

                    EventWaitHandle BriveDor360ToServiceEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                    BriveDor360ToServiceEvent.Set();

                    Log.WriteLogFile("*******Flag7 = 1 updated through service since api failed");
                }

                // Runs only when the server confirmed the stored cloud id and
                // IsBriveDor360Installed found the install for the self-computer entry. It updates
                // the server flag, sets the service event and then sends the rename.
                if (isCloudIDMisMatch && bBriveDor360Installed)
                {
                    UpdateFlag7("1");

                    EventWaitHandle BriveDor360ToServiceEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                    BriveDor360ToServiceEvent.Set();

                    string strUserName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick);
                    string strCloudID = ConfigurationIniFile.GetInstance.Read("cloud_backup_id", strUserName);
                    string proxy_topic = ConfigurationIniFile.GetInstance.Read(strUserName, ConfigurationIniFile.AT);
                    string token = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.ViewerAT, ConfigurationIniFile.AT);
                    // Host Description is stored as Base64 text and converted back before it is
                    // sent as newdevice_name.
                    string strHostDescription = ConfigurationIniFile.GetInstance.Read("Host Description", ConfigurationIniFile.RegSettings).ConvertFromBase64();
                    string rpcVersion = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.ProductVersion, "General Settings");
                    string proxyUsername = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.ProxyUsername, ConfigurationIniFile.LocalProxy);
                    string proxyPassword = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.ProxyPassword, ConfigurationIniFile.LocalProxy);

                    // Unlike the other request bodies in this class, this one does not append the
                    // product code.
                    string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
                      HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
                      HttpUtility.UrlEncode("newdevice_name") + "=" + HttpUtility.UrlEncode(strHostDescription) + "&" +
                      HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(strCloudID);

                    RenameBriveDor360PostRequest(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RenameBackupHost), postData, rpcVersion, proxyUsername, proxyPassword);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CallBriveDor360Rename : [" + ex.ToString() + "]");
            }
        }

        private void RenameBriveDor360PostRequest(string url, string postData, string rpcVersion, string porxyUsername, string proxyPassword)
        {
            // ServicePointManager settings apply to the whole process, so the TLS 1.2 setting and
            // the validation callback chosen below also affect later requests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // When the cv value is empty or "1", CommonMethods.ValidateServerCertificate decides.
            // Any other value clears the callback, which leaves .NET's default certificate
            // validation in effect.
            string strCV = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");

            if (String.IsNullOrEmpty(strCV) || strCV == "1")
            {
                ServicePointManager.ServerCertificateValidationCallback = CommonMethods.ValidateServerCertificate;
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }

            string strResult = string.Empty;

            var request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so a 3xx answer comes back as the response itself and is
            // treated as not OK below.
            request.AllowAutoRedirect = false;
            request.KeepAlive = false;
            request.Timeout = 30000;
            request.ReadWriteTimeout = 30000;
            request.Method = "POST";

            // Proxy credentials are applied only when both the username and the password are
            // non-empty. The same credential is set on the request and on the default proxy.
            if (!string.IsNullOrEmpty(porxyUsername) && !string.IsNullOrEmpty(proxyPassword))
            {
                request.Proxy = WebRequest.DefaultWebProxy;

                request.Credentials = new NetworkCredential(porxyUsername, proxyPassword);

                request.Proxy.Credentials = new NetworkCredential(porxyUsername, proxyPassword);
            }

            // postData is already URL-encoded, so ASCII encoding keeps it byte for byte.
            // ContentLength must equal the bytes written.
            byte[] data = Encoding.ASCII.GetBytes(postData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            request.UserAgent = "RemotePC Windows:" + rpcVersion;
            // Writing the body happens outside the try below. Connection or timeout errors here go
            // back to CallBriveDor360Rename's catch, not to the WebException handling.
            Stream stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    var sr = new StreamReader(response.GetResponseStream());
                    var result = sr.ReadToEnd();

                    Log.WriteLogFile("result : [" + result + "]");

                    var json = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    // The body is parsed before the status check. A body that is not a JSON object
                    // makes dResult null, and the TryGetValue call then throws to the outer catch.
                    var dResult = json.DeserializeObject(result) as Dictionary<string, object>;

                    object obj = new object();

                    string status = String.Empty;
                    string code = String.Empty;
                    string message = String.Empty;

                    // Only a 200 response is inspected. For example, a body with status "OK" and
                    // code 200 gives code "200" through ToString, and the message is logged. Other
                    // values fall through without logging.
                    if (response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        strResult = "NO INTERNET";
                    }
                    else
                    {
                        // code is read only when status is present, and the message is logged only
                        // when status is "OK" and code is "200".
                        if (dResult.TryGetValue("status", out obj))
                        {
                            status = obj.ToString();

                            if (dResult.TryGetValue("code", out obj))
                                code = obj.ToString();

                            if (status == "OK" && code == "200")
                            {
                                if (dResult.TryGetValue("message", out obj))
                                {
                                    message = obj.ToString();

                                    Log.WriteLogFile("BriveDor360 Rename Result : [" + message + "]");
                                }
                            }
                        }
                    }

                    response.Close();
                    sr.Close();
                }
            }
            catch (WebException webEx)
            {
                try
                {
                    // When the WebException carries no response, for example after a timeout,
                    // Response is null. The resulting exception is caught and logged by the catch
                    // just after this block.
                    using (var responseStream = webEx.Response.GetResponseStream())
                    using (var sr = new StreamReader(responseStream))
                    {
                        string errorCode = string.Empty;
                        string errorDesc = string.Empty;

                        try
                        {
                            var result = sr.ReadToEnd();

                            JavaScriptSerializer jsone = new JavaScriptSerializer();
                            jsone.MaxJsonLength = Int32.MaxValue;

                            var dResulte = jsone.DeserializeObject(result) as Dictionary<string, object>;

                            object objE = new object();

                            // errorCode takes the body's status field, such as "FORBIDDEN". The
                            // description comes from the first entry of the errors array, or null
                            // when that array is empty.
                            if (dResulte.TryGetValue("status", out objE))
                            {
                                errorCode = objE.ToString();

                                ErrorJson m_Error = jsone.Deserialize<ErrorJson>(result);

                                errorDesc = m_Error.errors.FirstOrDefault()?.description;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at BriveDor360 Rename " + ex.ToString());
                        }

                        // Every case, default included, writes the same line with errorDesc. When
                        // the body could not be parsed, errorCode stays empty and default logs an
                        // empty description.
                        switch (errorCode)
                        {
                            case "FORBIDDEN":

                                Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorDesc);
                                break;
                            case "UNAUTHORIZED":

                                Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorDesc);
                                break;
                            case "INTERNAL_SERVER_ERROR":

                                Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorDesc);
                                break;
                            case "BAD_REQUEST":

                                Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorDesc);
                                break;
                            default:

                                Log.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorDesc);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("exception @ Brivedor360 Rename : [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("exception @ Brivedor360 Rename outer catch : [" + ex.ToString() + "]");
            }
            return;
        }

        /// <summary>
        /// Returns true only when the uninstall registry entry has an InstallLocation and the
        /// self-computer entry in CompleteHostList has a Flag7 other than "1". Errors are logged
        /// and give false.
        /// </summary>
        public bool IsBriveDor360Installed()
        {
            bool bInstalled = false;

            try
            {
                string regPath = string.Empty;

                string strBriveDor360ExePath = string.Empty;

                // On a 64-bit OS the 32-bit uninstall view under WOW6432Node is opened explicitly.
                // A missing key or a missing InstallLocation leaves the path empty, so no host
                // check is made.
                if (Environment.Is64BitOperatingSystem)
                {
                    regPath = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BriveDor_is1";
                }
                else
                {
                    regPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\BriveDor_is1";
                }

                using (RegistryKey regBriveDorInstallFolder = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (regBriveDorInstallFolder != null)
                    {
                        object InstallLocation = regBriveDorInstallFolder.GetValue("InstallLocation");

                        if (InstallLocation != null)
                            strBriveDor360ExePath = InstallLocation.ToString();
                    }
                }

                if (!String.IsNullOrEmpty(strBriveDor360ExePath))
                {
                    Log.WriteLogFile("*******BriveDor360 exist in this system");

                    RemoteHostModel objCurrentHost = null;
                    
                    int times = 0;
                    
                    // Every pass through the loop ends in a break, except the empty-list case,
                    // which waits for the list to fill.
                    while (true)
                    {
                        if (CompleteHostList.Count > 0)
                        {
                            // The self-computer entry is the first host whose ShowSelfComputer is
                            // Visible. If that entry has Flag7 "1" or is absent, the result stays
                            // false.
                            objCurrentHost = CompleteHostList.Where(y => y.ShowSelfComputer == Visibility.Visible).FirstOrDefault();
                            if (objCurrentHost != null && objCurrentHost.Flag7 != "1")
                            {
                                bInstalled = true;
                                break;
                            }
                            else
                            {
                                Log.WriteLogFile("*******BriveDor360 exist in this system, but it's not belongs to current loggedin user");
                            }

                            break;
                        }
                        else
                        {
                            // While the list is empty it is checked up to four times with 2 s
                            // sleeps in between. Trace: times 0, 1 and 2 sleep, and at times 3 the
                            // method logs and gives up after about 6 s.
                            if (times >= 3)
                            {
                                Log.WriteLogFile("CompleteHostList count null @ SF7");
                                break;
                            }
                            else
                            {
                                Thread.Sleep(2000);
                                times++;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Ë @ While checking BriveDor360 Installation [" + ex.ToString() + "]");
            }
            
            return bInstalled;
        }
                
        /// <summary>
        /// Asks the server whether the stored cloud_backup_id belongs to this user's device.
        /// Returns true only for status "OK", code 200, desc "device found" and a deviceId equal to
        /// the stored id. This method has no catch, so exceptions reach the caller.
        /// </summary>
        public bool ValidateExistingBackupCloudID(out bool bException)
        {
            bool bCloudIDMisMatch = false;
            bException = false;

            string strUserName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick);
            string strCloudID = ConfigurationIniFile.GetInstance.Read("cloud_backup_id", strUserName);
            string proxy_topic = ConfigurationIniFile.GetInstance.Read(strUserName, ConfigurationIniFile.AT);
            string token = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.ViewerAT, ConfigurationIniFile.AT);

            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
              HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
              HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(strCloudID);

            Log.WriteLogFile("ValidateExistingBackupCloudID [" + proxy_topic + "][" + strCloudID + "]");

            string strResult = string.Empty;
            string strResponse = string.Empty;

            ValidateBackupCloudID detailsResult;

            // The Boolean result of ExecutePostURL is not used. Success is judged from strResult
            // and strResponse alone.
            using (WEBAPI objWebApi = new WEBAPI(30000))
                objWebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ValidateBackupCloudId), postData, ref strResult, ref strResponse, true, SubscribeBy.Deafult);

            // An empty result deserializes to null, so the status check below is skipped and the
            // exception flag is set afterwards.
            detailsResult = JsonConvert.DeserializeObject<ValidateBackupCloudID>(strResult);

            // A "device not found" answer with the same id writes flag7 "0" for this user and
            // returns false. An id mismatch changes nothing.
            if (detailsResult != null && detailsResult.status == "OK" && detailsResult.code == 200)
            {
                if (detailsResult.message.desc == "device found" && strCloudID == detailsResult.message.deviceId)
                {
                    Log.WriteLogFile("BriveDor360 enabled for this host, so updating flag7");
                    bCloudIDMisMatch = true;
                }
                else if (detailsResult.message.desc == "device not found" && strCloudID == detailsResult.message.deviceId)
                {
                    Log.WriteLogFile("BriveDor360 enabled for this host, but we recieved device not found result from api,so not updating flag7");
                    ConfigurationIniFile.GetInstance.Write("flag7", "0", strUserName);
                }
            }
            // bException is set when any error text came back or the result is empty. This can
            // also happen alongside a true return if both strings are filled.
            if (!String.IsNullOrEmpty(strResponse) || String.IsNullOrEmpty(strResult))
            {
                Log.WriteLogFile("Web exception @ Flag7 Update [" + strResponse + "]");
                bException = true;
            }
            return bCloudIDMisMatch;
        }

        /// <summary>
        /// Posts machine_id and the flag7 value to the update-host URL. Returns true only when the
        /// call succeeded, the result was non-empty and its code was 200.
        /// </summary>
        public bool UpdateFlag7(string strFlag7)
        {
            bool bFlag7Updated = false;

            try
            {
                string strUsername = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick);
                string proxy_topic = ConfigurationIniFile.GetInstance.Read(strUsername, ConfigurationIniFile.AT);
                string templateHostId = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.ID, "General Settings");
                // This token is the per-user HostAT value, not the ViewerAT token used by the
                // other requests here.
                string token = ConfigurationIniFile.GetInstance.Read("HostAT", strUsername);

                // If any of the four values is null or empty, no request is sent and false is
                // returned.
                if (!String.IsNullOrEmpty(token) && !String.IsNullOrEmpty(proxy_topic)
                   && !String.IsNullOrEmpty(templateHostId) && !String.IsNullOrEmpty(strFlag7))
                {

                    string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" +
                        HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" +
                        HttpUtility.UrlEncode("machine_id") + "=" + HttpUtility.UrlEncode(templateHostId) + "&" +
                        HttpUtility.UrlEncode("flag7") + "=" + HttpUtility.UrlEncode(strFlag7)
                        + SetupProductTypeMapping.GetInstance.AppendProductCode();

                    Log.WriteLogFile("UpdateFlag7 [" + templateHostId + "][" + strFlag7 + "]");

                    bool gotResult = false;

                    string strResult = string.Empty, strResponse = string.Empty;

                    using (WEBAPI objWebApi = new WEBAPI(30000))
                        gotResult = objWebApi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UpdateHostInfo), postData, ref strResult, ref strResponse, true, SubscribeBy.Deafult);

                    if (gotResult)
                    {
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            Flag7Result objFlag7Result = JsonConvert.DeserializeObject<Flag7Result>(strResult);
                            // A result that deserializes to null throws here. The catch logs it
                            // and the method returns false.
                            if (objFlag7Result.code == 200)
                            {
                                Log.WriteLogFile("Flag7 Update result [" + objFlag7Result.message.message + "]");
                                bFlag7Updated = true;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Flag7 Update not succeded");
                        }
                    }
                    // Logs whenever error text is present or the result is empty, including the
                    // case where gotResult is false.
                    if (!String.IsNullOrEmpty(strResponse) || String.IsNullOrEmpty(strResult))
                    {
                        Log.WriteLogFile("Web exception @ Flag7 Update [" + strResponse + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateFlag7 [" + ex.ToString() + "]");
            }

            return bFlag7Updated;
        }
        #endregion

        #region BannerHandling
        /// <summary>
        /// Returns whether the account-status banner should show. ASList receives exactly three
        /// strings: tooltip, offer and displayLink, where displayLink is "true" or "false". If an
        /// exception occurs before the end, ASList stays empty and the return value is whatever
        /// shouldBannerShow held, which starts as true.
        /// </summary>
        public bool ShouldShowAccountStatusBanner(out List<String> ASList)
        {
            string strToolTipMsg = string.Empty, strOffer = string.Empty, displayLink = "false";

            bool shouldBannerShow = true;
            ASList = new List<string>();

            try
            {
                string userName = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.Username, ConfigurationIniFile.DesktopIconClick);
                string accountStatus = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.AccountStatus, "General Settings");
                string planType = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.PlanType, "General Settings");
                string strEcomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", userName);
                string strTrialDaysRemaining = ConfigurationIniFile.GetInstance.Read(CommonRWUtilInfo.FreeTrailDays, userName);

                // A stored trial-days value takes precedence over every other combination below.
                // For any non-empty value, including "0", shouldBannerShow stays true.
                if (!string.IsNullOrEmpty(strTrialDaysRemaining))
                {
                    if (strTrialDaysRemaining == "0")
                    {
                        // The first test compares in lower case and the second compares exactly.
                        // Example: ecom "Y" with status "s" fails the second test, so it matches
                        // only if plan type is "paid user".
                        if ((planType.ToLower() == "paid user" && accountStatus.ToLower() == "s") || (strEcomFlag == "Y" && accountStatus == "S"))
                        {
                            strToolTipMsg = strings.String_YourAccountHasBeenSuspendedMessage1;
                            strOffer = strings.String_Reactivate;
                            displayLink = "true";
                        }
                        else
                        {
                            // Example: ecom "S" with status "S" gives message 3 with no offer, and
                            // displayLink stays "false". Every other combination in this else
                            // branch gives message 2 with the upgrade offer.
                            if (String.IsNullOrEmpty(strEcomFlag) || strEcomFlag == "FT" || strEcomFlag == "S" || strEcomFlag == "N")
                            {
                                if (accountStatus == "S")
                                {
                                    if (strEcomFlag == "S" && accountStatus == "S")
                                        strToolTipMsg = strings.String_YourAccountHasBeenSuspendedMessage3;
                                    else
                                    {
                                        strToolTipMsg = strings.String_YourAccountHasBeenSuspendedMessage2;
                                        strOffer = strings.String_UpgradeNow1;
                                        displayLink = "true";
                                    }
                                }
                                else
                                {
                                    strToolTipMsg = strings.String_YourAccountHasBeenSuspendedMessage2;
                                    strOffer = strings.String_UpgradeNow1;
                                    displayLink = "true";
                                }
                            }
                            else
                            {
                                strToolTipMsg = strings.String_YourAccountHasBeenSuspendedMessage2;
                                strOffer = strings.String_UpgradeNow1;
                                displayLink = "true";
                            }
                        }
                    }
                    else
                    {
                        // Example: 5 days gives FreeTrialExpire, a space, "5" and then the Days
                        // text, with no space before Days. The lower-banner work is queued with
                        // BeginInvoke, so this method returns before it runs.
                        strToolTipMsg = strings.String_FreeTrialExpire + " " + strTrialDaysRemaining + strings.String_Days;
                        displayLink = "true";
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            // Only User or SuperAdmin can get ConfigureNow; any other role gets
                            // NoBanner. ConfigureNow also needs a suitable current view, an
                            // unconfigured machine and the full suite.
                            if (ObjUt.User || ObjUt.SuperAdmin)
                            {
                                if (CanShowConfigureNowWithCurrentUserControl())
                                {
                                    if (!IsMachineConfigured())
                                    {
                                        if (IsFullSuite())
                                        {
                                            DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                            Log.WriteLogFile("Displaying CN lower banner @ FTHAUS");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Not Displaying CN lower banner @ FTHAUS");
                                    }
                                }
                                else
                                {
                                    Log.WriteLogFile("Not Displaying CN lower banner @ FTHAUS");
                                }
                            }
                            else
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner, null);
                                Log.WriteLogFile("Displaying No lower banner @ FTHAUS");
                            }
                        }));
                    }
                }
                else if (strEcomFlag.ToLower() == "y" && accountStatus.ToLower() == "y")
                {
                    // Status and ecom both "y": no account banner. On the full suite a configured
                    // machine gets NoBanner right away on the calling thread. An unconfigured
                    // machine has its banner decided in a queued delegate, which tests
                    // IsMachineConfigured again when it runs.
                    shouldBannerShow = false;
                    if (IsFullSuite())
                    {
                        if (IsMachineConfigured())
                        {
                            DisplayLowerBanner(BannerTypes.NoBanner, null);
                            Log.WriteLogFile("Displaying No lower banner @ HAUS");
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                if (ObjUt.User || ObjUt.SuperAdmin)
                                {
                                    if (CanShowConfigureNowWithCurrentUserControl())
                                    {
                                        if (!IsMachineConfigured())
                                        {
                                            DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                            Log.WriteLogFile("Displaying CN lower banner @ HAUS");
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("Not Displaying CN lower banner @ HAUS");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile("Not Displaying CN lower banner @ HAUS");
                                    }
                                }
                                else
                                {
                                    DisplayLowerBanner(BannerTypes.NoBanner, null);
                                    Log.WriteLogFile("Displaying No lower banner @ HAUS");
                                }
                            }));
                        }
                    }
                }
                else if (accountStatus.ToLower() == "s" && strEcomFlag.ToLower() == "s")
                {
                    // Suspended account with ecom "s": no banner. The cancel handler is started
                    // through the same thread slot that AwaitAccountCancelEvent uses.
                    shouldBannerShow = false;
                    ThreadFunctions.CreateThread(new Action(HandleAccountCancelNotification), ref GetInstance.objListOfThreads.CancelledAccountThread);
                }
                else if (planType.ToLower() == "free user" && strEcomFlag == "F" && accountStatus == "Y")
                {
                    // Free plan with ecom "F" and status "Y": empty tooltip, the free-trial offer,
                    // and a visible link.
                    shouldBannerShow = true;
                    strOffer = strings.String_FreeTrial;
                    displayLink = "true";
                }
                else if (accountStatus.ToLower() == "s" && strEcomFlag.ToLower() == "y")
                {
                    // Suspended status with ecom "y" while no trial days are stored gives the same
                    // reactivate texts as the paid-suspended case above.
                    strToolTipMsg = strings.String_YourAccountHasBeenSuspendedMessage1;
                    strOffer = strings.String_Reactivate;
                    displayLink = "true";
                    shouldBannerShow = true;
                }
                else
                {
                    shouldBannerShow = false;
                }


                // The order is fixed: index 0 is the tooltip, 1 the offer and 2 the displayLink
                // text.
                ASList.Add(strToolTipMsg);
                ASList.Add(strOffer);
                ASList.Add(displayLink);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SSASB [" + ex.ToString() + "]");
            }

            return shouldBannerShow;
        }

        /// <summary>
        /// Shows or removes the ConfigureNow lower banner from the banner currently visible, the
        /// suite type, the role and the configured state. HandleAccountUpdateStatus runs afterwards
        /// on every path that does not throw, including when a ReActivate or UpGrade banner blocks
        /// the change.
        /// </summary>
        public void ShowConfigureNowLowerbanner()
        {
            try
            {
                BannerTypes currBanner = GetCurrentVisibleLowerBanner();
                // A visible ReActivate or UpGrade banner is left in place, so ConfigureNow never
                // replaces it here.
                if (currBanner == BannerTypes.ReActivate || currBanner == BannerTypes.UpGrade)
                {
                    Log.WriteLogFile("Not Showing Configure grid, since account is suspended / cancelled");
                }
                else if (IsFullSuite())
                {
                    if (ObjUt.User || ObjUt.SuperAdmin)
                    {
                        if (!IsMachineConfigured())
                        {
                            if (CanShowLowerConfigureBanner())
                            {
                                DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                Log.WriteLogFile("Showing Configure grid lower banner, since account status is Y");
                            }
                            else
                            {
                                Log.WriteLogFile("Not Showing Configure grid lower banner, since Host and Group Count is zero");
                                // The banner is removed only when ConfigureNow is the one showing,
                                // so other lower banners are left untouched.
                                if (currBanner == BannerTypes.ConfigureNow)
                                {
                                    DisplayLowerBanner(BannerTypes.NoBanner, null);
                                    Log.WriteLogFile("Removing Configure grid lower banner, since Host and Group Count is zero");
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Not Showing Configure grid, already configured");
                        }
                    }
                }

                // Reached after every branch above, including when the suite is not full or the
                // role is neither User nor SuperAdmin.
                HandleAccountUpdateStatus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SCNLB [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns true only when no user control, or Manage_Computers, is showing and
        /// spEmptyListConfigureNow is collapsed.
        /// </summary>
        public bool CanShowConfigureNowWithCurrentUserControl()
        {
            UserControlTypes currUsrCntrlTyp = GetCurrentVisibleUserControl();
            Log.WriteLogFile("currentUserControlType : " + currUsrCntrlTyp);

            if ((currUsrCntrlTyp == UserControlTypes.NoUserControl || currUsrCntrlTyp == UserControlTypes.Manage_Computers))
            {
                // While spEmptyListConfigureNow is visible, the result is false even on an allowed
                // view.
                if (spEmptyListConfigureNow.Visibility == Visibility.Collapsed)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
