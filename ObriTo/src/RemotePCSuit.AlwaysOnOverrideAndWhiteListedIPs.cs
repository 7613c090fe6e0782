/*
 * Turns off always-on remote access for the host, checks the machine's public IP against a
 * server-side allow list, expands IP ranges, and posts form data to a server. The disable path
 * writes settings to the ini stores and signals machine-wide named events so other processes can
 * react. It also restarts its event-listener threads, resets the status UI and tray, and finally
 * clears host settings in the codec JSON on a background thread. The two range parsers fill the
 * shared beginIP/endIP fields, which GetAllIP then expands, so one parser must succeed before
 * GetAllIP runs. ExecuteURL turns a failed POST's JSON error body into user-facing messages and
 * can flag the user as IP-blocked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;
using ObriTo;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Cursors = System.Windows.Input.Cursors;
using IDataObject = System.Windows.Forms.IDataObject;
using MessageBox = System.Windows.MessageBox;
using Pen = System.Windows.Media.Pen;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for CalvaBex.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region set always ON => Disable
        /// <summary>
        /// Touches WPF controls directly, so it must run on the UI thread. suppressMessage is only
        /// written to the log. refresh decides whether the XAML views and the host list are rebuilt
        /// at the end.
        /// </summary>
        public void OverRide_AlwayaON_Disable_Method(bool suppressMessage, bool refresh)
        {
            // When a full remember-me was forced, both flags are cleared together and the two
            // remember check boxes are unticked, so the next login starts without remembered
            // credentials.
            if (ini.Read("ForceFullRM", "General Settings") == "1")
            {
                ini.Write("RememberMe", "0", "General Settings");
                ini.Write("ForceFullRM", "0", "General Settings");
                Remember_CheckBox.IsChecked = false;
                SSORemember_CheckBox.IsChecked = false;
            }

            string GetHostdata = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
            // The WOL update message, with an empty wol value, is stored under the logged-in
            // user's section before the event below is set, so it is already in the ini when any
            // waiter wakes.
            ini.Write("WOL Updated", GetHostdata, ini.Read("Username", "DesktopIconClick"));
            try
            {
                // The constructor opens the named global event if it already exists and creates it
                // otherwise. Because it is manual-reset and is set here without a reset, it stays
                // signalled. Failures such as missing rights on a Global object are only logged.
                System.Threading.EventWaitHandle TrayExitEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                TrayExitEvent.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ ORDM [" + ex.ToString() + "]");
            }
            RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
            OnlineGridExpanded = false;
            // The wait cursor is set here and is not cleared anywhere in this method.
            Mouse.OverrideCursor = Cursors.Wait;
            RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage.ToString());

            // Only outside an active session is the machine shown offline at once, ServiceStarted
            // set to 0 and any open balloon popup closed. During a session these are left alone.
            if (ini.Read("InSession", "General Settings").Trim() != "1")
            {
                
                ShowSelfOfflineMachineQuickly();
                
                ini.Write("ServiceStarted", "0", "General Settings");
                RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed, Service Started 1: 0");

                // The field is set to null after closing so later code does not reuse a closed
                // window.
                if (BallonPopUp != null)
                {
                    BallonPopUp.Close();
                    BallonPopUp = null;
                }
            }
            SetupUAccessContent = ObriTo.Properties.strings.String_ConfigureNow;
            if (notifyIcon != null)
            {
                // Tray icon state 0 goes with the "configure now" prompt set just above.
                notifyIcon.UpdateNotifyIcon(0);
            }
            // The suite websocket is restarted only when DesktopIconClick/Login is exactly "true"
            // and ServiceType is neither "2" nor "3" after trimming.
            if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3") // Added check to kill suite ws if it is da session
            {
                // Aborting existing websocket thread
                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    // A live websocket thread is aborted before a new one is started, so the field
                    // never holds two running socket threads.
                    SuiteWebsocketForRefreshThread.Abort();
                }

                // WebSocket starting thread
                SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();
            }

            // Every listener below follows the same pattern: abort the thread still held in the
            // field if it is alive, then start a fresh STA thread and keep it in the same field.
            // Each event therefore has at most one listener started from here.
            if (RemoveHostFromViewerEventthread != null && RemoveHostFromViewerEventthread.IsAlive)
            {
                RemoveHostFromViewerEventthread.Abort();
            }

            RemoveHostFromViewerEventthread = new Thread(MachineRemovedFromViewerReceiveEvent);
            RemoveHostFromViewerEventthread.SetApartmentState(ApartmentState.STA);
            RemoveHostFromViewerEventthread.Start();

            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }

            RemoveHostReceiveEventthread = new Thread(RemoveHostReceiveEvent);
            RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
            RemoveHostReceiveEventthread.Start();

            // The personal-key change listener is started only for super admins.
            if (App.IsSuperAdmin)
            {
                if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                {
                    ChangePersonalKeyEventThread.Abort();
                }

                ChangePersonalKeyEventThread = new Thread(WaitForPersonalKeyChangeEvent);
                ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                ChangePersonalKeyEventThread.Start();
            }

            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }

            EndSessionReceiveEventthread = new Thread(EndSessionReceiveEvent);
            EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
            EndSessionReceiveEventthread.Start();

            if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
            {
                RenameEmailEventthread.Abort();
            }
            RenameEmailEventthread = new Thread(RenameMailEvent);
            RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
            RenameEmailEventthread.Start();

            if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
            {
                RemoveEmailEventthread.Abort();
            }
            RemoveEmailEventthread = new Thread(RemoveMailEvent);
            RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
            RemoveEmailEventthread.Start();

            // Group add, delete and rename listeners, and the reset of the access key, apply to
            // every role except plain users. Plain users get an empty access password instead.
            if (!App.IsUser)
            {
                if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                {
                    DeleteGroupEventThread.Abort();
                }

                DeleteGroupEventThread = new Thread(DeleteGroupBroadcastEvent);
                DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                DeleteGroupEventThread.Start();

                if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                {
                    AddGroupEventThread.Abort();
                }
                AddGroupEventThread = new Thread(AddGroupBroadcastEvent);
                AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                AddGroupEventThread.Start();

                if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                {
                    RenameGroupEventThread.Abort();
                }
                RenameGroupEventThread = new Thread(RenameGroupBroadcastEvent);
                RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                RenameGroupEventThread.Start();

                string RegUserName = ini.Read("Username", "RegSettings");
                // The HostPT value is stored in the section named after the registered username,
                // so an empty username reads from an empty-named section.
                string Password = ini.Read("HostPT", RegUserName);

                // Example: a HostPT of "abcd1234" gives the key "abcd". The first four characters
                // become the new access key.
                if (Password.Length >= 4)
                {
                    string OSACC = "0";
                    // A HostPT shorter than four characters leaves the key as it is.
                    string DefaultPwd = Password.Substring(0, 4);

                    // Whenever this branch runs, IsDefaultkey is always written as "1".
                    OSACC = "1";
                    ini.Write("IsDefaultkey", OSACC, "RegSettings");
                    string LastHostKey = string.Empty;
                    // The four-character key is AES-encrypted by RPCRegitryAPIs, and the same
                    // ciphertext is written to both ini and ConfigIni so the two stores agree.
                    LastHostKey = RPCRegitryAPIs.AesHostKeyEncrypt(DefaultPwd);
                    ini.Write("Access Password", LastHostKey, "RegSettings");
                    ConfigIni.Write("Access Password", LastHostKey, "RegSettings");
                    try
                    {
                        // Signals the global personal-key-change event only after both stores hold
                        // the new key. Failures are logged and the key stays written.
                        System.Threading.EventWaitHandle TrayExitEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                        TrayExitEvent.Set();

                    }
                    catch (Exception ex)
                    {

                        RPCSuiteLog.WriteLogFile(" E @ ORDM1 [" + ex.ToString() + "]");
                    }
                }
            }
            else
            {
                // Plain users get an empty access password in both stores rather than the
                // four-character default.
                ini.Write("Access Password", string.Empty, "RegSettings");
                ConfigIni.Write("Access Password", string.Empty, "RegSettings");
            }
            // The status colour, text and icon are all set to the disconnected state together.
            RpcHostStatusColor = Red;
            StatusMessageText.Text = ObriTo.Properties.strings.String_Disconnected;
            StatusMessageImage.Source = new BitmapImage(new Uri(@"/Resources/Disconnected.png", UriKind.Relative));
            RPCSuiteLog.WriteLogFile(" RPCSuite : CalvaBex : Disabled");
            // GeneralRefreshForXaml(false) runs before the list view refresh, so the list redraws
            // from the refreshed data.
            if (refresh)
            {
                GeneralRefreshForXaml(false);
                GroupHostListView.Items.Refresh();
            }
            BlankHostScreenBorder.Visibility = Visibility.Collapsed;
            InstallDisplayDriver.Visibility = Visibility.Hidden;

            try
            {
                ShowHidechkBox.IsEnabled = true;
                // MinimizeTray "1" hides the tray icon. Any other value, including an empty one,
                // shows it. Exceptions in this block are swallowed.
                string minTray = ini.Read("MinimizeTray", "General Settings");
                if (notifyIcon != null)
                {
                    if (minTray == "1")
                    {
                        notifyIcon.HideNotifyIcon();
                        RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray - DAUA");
                    }
                    else
                    {
                        notifyIcon.ShowNotifyIcon();
                        RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray - DAUA");
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Codec JSON updates run last, on their own STA thread, so the UI thread does not wait
            // for them. The method returns without joining it.
            Thread UpdateValuesThread = new Thread(UpdateDisabledValuesInCodec);
            UpdateValuesThread.SetApartmentState(ApartmentState.STA);
            UpdateValuesThread.Start();

        }

        /// <summary>
        /// Clears the registration fields in the codec JSON. Only the CalvaBex product touches
        /// CodecJson, but the performance codec registration flag is reset for every product.
        /// </summary>
        private static void UpdateValuesInCode()
        {
            if ("CalvaBex" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);

        }

        /// <summary>
        /// Only the CalvaBex product has anything changed. It marks the codec as no longer a host,
        /// turns off personal-key authentication and then empties the stored personal key. This
        /// static copy is the one started on a thread by the disable method.
        /// </summary>
        private static void UpdateDisabledValuesInCodec()
        {
            if ("CalvaBex" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                RPCSuiteLog.WriteLogFile("Codec Host Disabled, from Disable Unattended Access and Enable OTA");
                CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
            }
        }
        /// <summary>
        /// Does the same codec updates as UpdateDisabledValuesInCodec and differs only in the log
        /// text and in being an instance method.
        /// </summary>
        private void UpdateDisableValues()
        {
            if ("CalvaBex" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                RPCSuiteLog.WriteLogFile("Codec Host Disabled, from Disable Unattended Access - Disable");
                CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
            }
        }

        #endregion

        #region Setup whitelisted IPs
        /// <summary>
        /// Asks the server for the allowed IP list, compares it with this machine's public IP and
        /// sets the global Logoutforipblocked event unless some entry matches. Returns the raw
        /// response text, or an empty string if the request gave nothing.
        /// </summary>
        public string GetWhiteListedIPs()
        {
            string result = string.Empty;
            try
            {
                // Replaces the process-wide certificate validation callback, which affects every
                // later HTTPS request in the process.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

                string URL = "https://web1.service.example/rpcnew/api/ipcontrol/getAllowedIps";

                // check if AcessToken exists and Login succeded. Also get accesstoken and set the value            
                string username = ini.Read("Username", "DesktopIconClick");
                // Two tokens from the AT section are sent: the viewer token as "token" and the
                // logged-in user's own token as "proxy_topic". Both names and values are
                // URL-encoded.
                string ConfiguredatBelief = ini.Read("ViewerAT", "AT"); // The AccessToken for authentication
                string Willfullyconfigured = ini.Read(username, "AT");// User access token

                string encodedDataForIP = HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(Willfullyconfigured) + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ConfiguredatBelief);
                URL = URL + "?" + encodedDataForIP;
                RPCSuiteLog.WriteLogFile("Before call GetWhiteListedIPs");
                // ExecuteGetURL fills result by reference. A false return leaves result as it was,
                // here empty, and only skips the log line.
                if (ExecuteGetURL(URL, ref result))
                {
                    RPCSuiteLog.WriteLogFile("GetWhiteListedIPs - Result [" + result.ToString() + "]");
                }
                // The cached public IP from General Settings is used first. Only when it is empty
                // is GetPublicIP asked, and that value is not written back.
                string Publicip = ini.Read("IP", "General Settings");
                if (string.IsNullOrEmpty(Publicip)) // IP empty, Public IP not fetched during gernerate access code or some other process
                {
                    Publicip = GetPublicIP().ToString();
                }
                RPCSuiteLog.WriteLogFile("After call GetWhiteListedIPs");
                // The flag starts true and only a matching allow-list entry clears it. An empty
                // reply, a reply other than code 200 with status "OK", or an empty list therefore
                // all lead to the logout event being set.
                bool setwhitelisted = true;
                if (!string.IsNullOrWhiteSpace(result))
                {
                    var jsonOutput = JsonConvert.DeserializeObject<WhiteListedIPRoot>(result);
                    if (jsonOutput.code == 200 && jsonOutput.status == "OK")
                    {
                        WhiteListedIPMessage message = jsonOutput.message;
                        // Every entry is checked even after a match. One match is enough to keep
                        // the flag false.
                        if (message.whitelisted_ipaddress.Count > 0)
                        {
                            foreach (var item in message.whitelisted_ipaddress)
                            {
                                if (IsLocalPublicExist(Publicip, message, item))
                                {
                                    setwhitelisted = false;
                                }

                            }
                        }
                    }
                }
                // Exceptions thrown earlier, such as a JSON parse failure, jump to the catch and
                // skip this signal entirely.
                if (setwhitelisted == true)
                {
                    EventWaitHandle SessionUserLogoutEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Logoutforipblocked");
                    SessionUserLogoutEvent.Set();
                    RPCSuiteLog.WriteLogFile("Set the Logoutforipblocked event ");
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetWhiteListedIPs [" + ex.ToString() + "]");
            }
            return result;
        }

        bool IsLocalPublicExist(string strPublicIP, WhiteListedIPMessage message, string item)
        {
            bool Setstatus = false;
            try
            {
                // A non-throwing IPSubnet result is returned as is, with no log line either way.
                Setstatus = new IPSubnet(item).Contains(strPublicIP);

            }
            catch (Exception ex)
            {
                // The fallback logs both the match and the mismatch. The early return in the
                // mismatch case returns the same false the final return would.
                if (item == strPublicIP)
                {
                    Setstatus = true;
                    RPCSuiteLog.WriteLogFile("Local public IP matched with Whitelisted ip's [" + item + "][" + strPublicIP + "]");

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Local public IP not matched with Whitelisted ip's [" + item + "][" + strPublicIP + "]");
                    return Setstatus;
                }

            }
            return Setstatus;
        }
        /// <summary>
        /// Expands the inclusive range held in beginIP/endIP, so TryParseCIDRNotation or
        /// TryParseSimpleRange must have filled those fields first. Returns IPAddress objects and,
        /// through the out list, the same addresses as dotted strings in the same order.
        /// </summary>
        public List<IPAddress> GetAllIP(out List<String> AllIPS)
        {
            AllIPS = new System.Collections.Generic.List<string>();
            // Get all permutations
            int nCount = 1;
            for (int i = 0; i < 4; i++)
                nCount *= endIP[i] - beginIP[i] + 1;
            List<IPAddress> ips = new System.Collections.Generic.List<IPAddress>(nCount);

            // Add IPs
            for (int p1 = beginIP[0]; p1 <= endIP[0]; p1++)
                for (int p2 = beginIP[1]; p2 <= endIP[1]; p2++)
                    for (int p3 = beginIP[2]; p3 <= endIP[2]; p3++)
                        for (int p4 = beginIP[3]; p4 <= endIP[3]; p4++)
                        {
                            IPAddress ip = new IPAddress(new byte[] { (byte)p1, (byte)p2, (byte)p3, (byte)p4 });
                            ips.Add(new IPAddress(new byte[] { (byte)p1, (byte)p2, (byte)p3, (byte)p4 }));
                            AllIPS.Add(ip.ToString());
                        }

            return ips;
        }


        /// <summary>
        /// Parses "a.b.c.d/n" into beginIP/endIP. It returns false when there is no single slash or
        /// when the address has host bits set inside the prefix. Bad numbers or fewer than four
        /// octets throw instead of returning false.
        /// </summary>
        private bool TryParseCIDRNotation(string ipRange)
        {
            // Parse CIDR notation
            string[] parts = ipRange.Split('/');
            if (parts.Length != 2) return false;
            // byte.Parse throws on a prefix that is non-numeric or above 255.
            byte cidr = byte.Parse(parts[1]);

            uint ip = 0;
            string[] ipParts = parts[0].Split('.');
            for (int i = 0; i < 4; i++)
            {
                ip <<= 8;
                ip += uint.Parse(ipParts[i]);
            }
            // shiftBits is the number of host bits, for example 2 for /30.
            var shiftBits = (byte)(32 - cidr);
            // Shifting right and back left zeroes the host bits, which gives the network address.
            var beginRange = ip >> shiftBits << shiftBits;

            if (beginRange != ip) return false;
            var endRange = beginRange >> shiftBits;
            for (int i = 0; i < shiftBits; i++)
                endRange = (endRange << 1) + 1;

            beginIP = new byte[4];
            endIP = new byte[4];
            // Each octet is unpacked from the top byte down, so index 0 holds the first dotted
            // octet in both arrays.
            for (int i = 0; i < 4; i++)
            {
                beginIP[i] = (byte)((beginRange >> ((3 - i) * 8)) & 255);
                endIP[i] = (byte)((endRange >> ((3 - i) * 8)) & 255);
            }

            return true;
        }



        private bool TryParseSimpleRange(string ipRange)
        {
            string[] rangeParts = ipRange.Split('.');
            beginIP = new byte[4];
            endIP = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                string[] rangeBoundaries = rangeParts[i].Split('-');
                // Split always yields at least one element, so in practice only a part with two or
                // more dashes makes this return false.
                if (rangeBoundaries.Length < 1 || rangeBoundaries.Length > 2) return false;
                beginIP[i] = byte.Parse(rangeBoundaries[0]);
                // A single number sets begin and end to the same value. byte.Parse throws on
                // values above 255 or on non-digits, and end is not checked against begin.
                endIP[i] = (rangeBoundaries.Length == 1) ? beginIP[i] : byte.Parse(rangeBoundaries[1]);
            }

            return true;
        }


        public bool IsInRange(string startIpAddr, string endIpAddr, string address)
        {
            // using System.Linq
            long uStartIp = BitConverter.ToUInt32((System.Net.IPAddress.Parse(startIpAddr).GetAddressBytes().Reverse().ToArray()), 0);   //Actually is an inet_aton
            long uEndIp = BitConverter.ToUInt32((System.Net.IPAddress.Parse(endIpAddr).GetAddressBytes().Reverse().ToArray()), 0);
            long uAddressIp = BitConverter.ToUInt32((System.Net.IPAddress.Parse(address).GetAddressBytes().Reverse().ToArray()), 0);
            return uAddressIp >= uStartIp && uAddressIp <= uEndIp;
        }


        /// <summary>
        /// POSTs form-encoded postData to url. It returns true only for a 200 reply, which is read
        /// into result. Any other outcome returns false and may show an error message or update UI
        /// state depending on the server's JSON error body.
        /// </summary>
        public bool ExecuteURL(string url, ref string result, string postData)
        {
            bool status = true;

            try
            {
                // Replaces the process-wide certificate callback before the request, as
                // GetWhiteListedIPs also does.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = HTTPTIMEOUT;
                request.Method = "POST";
                IWebProxy proxy = request.Proxy;
                string domain = string.Empty;
                string username = string.Empty;
                // Proxy credentials come from GetProxyCredentials and are set on the request's
                // default proxy. The two strings fill NetworkCredential's user-name and password
                // slots in that order.
                GetProxyCredentials(ref domain, ref username);
                proxy.Credentials = new System.Net.NetworkCredential(domain, username);
                request.Proxy = proxy;
                // The body is encoded as ASCII, so ContentLength equals the string's length.
                // Characters outside ASCII become '?', so postData should already be URL-encoded.
                byte[] postBytes = System.Text.Encoding.ASCII.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;
                // This is just for agent version to be sent, so set it to the right value if you plan to reuse this function for other commands
                request.UserAgent = AGENT + App.Version;
                Stream requestStream;
                requestStream = request.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();
                // HttpWebRequest throws WebException for 4xx/5xx replies, so the else branch below
                // is reached only by other non-exception codes such as 201 or 204.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        result = reader.ReadToEnd();
                        response.Close();
                        reader.Close();
                    }
                    else
                    {
                        // "NO INTERNET" is the result text for any non-200 reply that did not
                        // throw.
                        result = "NO INTERNET";
                        status = false;
                    }
                }
            }
            catch (WebException ex)
            {
                // Each WebException starts as a failure with an empty result. Some branches below
                // replace result or change state.
                status = false;
                result = string.Empty;
                RPCSuiteLog.WriteLogFile("exeption: @ ExecuteURL" + ex.ToString());

                try
                {
                    // The body is parsed only when the server actually answered. A timeout or DNS
                    // failure has no Response and skips to the Internal Server Error check.
                    if (ex.Response != null)
                    {
                        // response was received from server
                        using (Stream errorStream = ex.Response.GetResponseStream())
                        {
                            using (StreamReader errorReader = new StreamReader(errorStream))
                            {
                                string status1 = string.Empty;
                                string description = string.Empty;
                                try
                                {
                                    string error = errorReader.ReadToEnd();
                                    RPCSuiteLog.WriteLogFile("exeption: ExecuteURL Result @  [" + error.ToString() + "]");
                                    JavaScriptSerializer jss = new JavaScriptSerializer();
                                    jss.MaxJsonLength = Int32.MaxValue;
                                    // The body is expected to be a JSON object with a "status"
                                    // string and an "errors" array whose first description picks
                                    // the message. If parsing fails, status1 stays empty and the
                                    // default case runs.
                                    var values = jss.DeserializeObject(error) as System.Collections.ICollection;
                                    object obj = new object();

                                    if (((Dictionary<string, object>)(values)).TryGetValue("status", out obj))
                                    {
                                        status1 = obj.ToString();
                                        var data = jss.Deserialize<Login2FAuthentication.RootObject>(error);
                                        description = data.errors.FirstOrDefault()?.description;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    RPCSuiteLog.WriteLogFile("[EURL] : Exception at WebException(Suite) " + ex1);
                                }
                                // Branches on the lowercased status, and within each case on the
                                // exact or lowercased description text, so these literal strings
                                // must match what the server sends.
                                switch (status1.ToLower())
                                {
                                    case "forbidden":
                                        if (description == "Invalid login attempts")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_FailedAttempts1);
                                        }
                                        else if (description.ToLower() == "ip blocked")
                                        {
                                            // "ip blocked" only records ipblocked=1 in the
                                            // logged-in user's section. No message is shown here.
                                            string username = ini.Read("Username", "DesktopIconClick");
                                            ini.Write("ipblocked", "1", username);
                                            status = false;
                                        }
                                        else
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddressPassword);
                                        }
                                        break;
                                    case "bad_request":
                                        if (description == "SSO_USER")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_SSOEnabled1);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Your account is Single Sign-On enabled. Sign in to SSO account");
                                        }
                                        else if (description.ToLower() == "an error occured during authentiction. enter valid credentials.")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddress);
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + description);
                                        }
                                        else if (description.ToLower() == "could not login. contact admin for assistance.")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.LOGIN_NOT_COMPLETED);
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + description);
                                        }
                                        else if (description.ToLower() == "saml authentication has failed. contact admin for assistance.")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.LOGIN_NOT_COMPLETED);
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + description);
                                        }
                                        else if (description == "Error: Unable to find Host Machine")
                                        {
                                            // An unknown host machine sets result to the
                                            // session-code error and puts the UI back into
                                            // session-code entry: the box is enabled, the error is
                                            // shown and the connect stacks are hidden. Touching
                                            // these controls needs the UI thread.
                                            result = ObriTo.Properties.strings.String_ErrorValidSessionCode;
                                            SessionIdBox.IsEnabled = true;
                                            ErrorText.Visibility = Visibility.Visible;
                                            ErrorText.Text = ObriTo.Properties.strings.String_ErrorValidSessionCode;
                                            StartConnectStack.Visibility = Visibility.Collapsed;
                                            DisableConnect.Visibility = Visibility.Collapsed;
                                            SessionBtn.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddressPassword);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Invalid email address or password");
                                        }
                                        break;
                                    case "unauthorized":
                                        //added for cancelled user
                                        if (description.Contains("Parent account free triall expired") || description == "Parent account free trail expired" || description == "Parent account free trail expired")
                                        {
                                            // The first test uses Contains, so any description
                                            // containing the misspelt "triall" phrase lands here.
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_ParentAccountFTExpired);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Parent account free trial expired");
                                        }
                                        else
                                        if (description == "2FA Status has been changed.")
                                        {
                                            RPCSuiteLog.WriteLogFile("^^^Account info : 2FA Status has been changed");
                                        }
                                        else
                                        if (description.ToLower() == "canceled user" || description.ToLower() == "error: cancelled user" || description.ToLower() == "error: canceled user" || description.ToLower().Contains("canceled user"))
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_AccountCancelled);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Your Account has been cancelled");

                                            // A cancelled account returns false at once only when
                                            // the desktop login flag is "true". That return skips
                                            // the SSO button re-enable and the Internal Server
                                            // Error check below.
                                            if (ini.Read("Login", "DesktopIconClick") == "true")
                                            {
                                                HandleAccountCancelMsg();
                                                status = false;
                                                return status;
                                            }

                                        }
                                        else if (description == "Invalid username or password")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddressPassword);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Invalid email address or password");
                                        }
                                        else if (description == "Invalid token")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddress);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Invalid token : Invalid email address");
                                        }
                                        else if (description == "Parent account suspended")
                                        {
                                            PrintErrorMessage(description, ObriTo.Properties.strings.String_ParentAccountSuspended);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Parent account suspended");
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + description);
                                            if (bSSOLogin)
                                            {
                                                PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddressPassword);
                                            }
                                            else
                                            {
                                                // For a missing active token, the token-invalid
                                                // alert runs on a new thread only when
                                                // AutoUpdateConfigure is empty or "0". The invalid
                                                // email message is shown either way.
                                                if (description.Contains("No such Active Token Found"))
                                                {
                                                    string host = string.Empty;
                                                    host = ini.Read("AutoUpdateConfigure", "General Settings");
                                                    if (string.IsNullOrEmpty(host) || host == "0")
                                                    {
                                                        Thread newthread = new Thread(HandleTokenInvalidateMsg);
                                                        newthread.Start();
                                                    }
                                                    else
                                                        RPCSuiteLog.WriteLogFile("AutoUpdateConfigure is true (AL), so not dispalying token inavalid alert");
                                                }
                                                PrintErrorMessage(description, ObriTo.Properties.strings.String_InvalidEmailAddress);
                                            }
                                        }
                                        break;
                                    case "internal_server_error":
                                        // The message shown for server errors is fixed here rather
                                        // than taken from the resource strings, while the log line
                                        // records a different text.
                                        string message1 = "Unable to login. You can try again, contact your administrator/support team to ensure your IP is not blocked, or check your firewall settings";
                                        PrintErrorMessage(description, message1);
                                        RPCSuiteLog.WriteLogFile("^^^Account info : An error occurred while generating passcode. Try again later");
                                        break;
                                    default:
                                        PrintErrorMessage(description, ObriTo.Properties.strings.String_ErrorOccurredTry);
                                        RPCSuiteLog.WriteLogFile("^^^Account info : An error occurred. Try again");
                                        break;
                                }
                            }
                        }

                        #region SSO
                        // Queued with BeginInvoke, so the SSO login button is re-enabled on the UI
                        // thread after this call returns. This happens only when a response body
                        // was present.
                        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            EnableSSOLoginButton();
                        }));
                        #endregion
                    }
                }
                catch (Exception e)
                {
                }

                // Exceptions whose text contains "Internal Server Error" restart the websocket on
                // a fresh STA thread, after aborting any live restart thread.
                // RestartWebSocket(false) is captured in a lambda because Thread needs a
                // parameterless delegate.
                try
                {
                    // check internal server error
                    if (ex.ToString().Contains("Internal Server Error"))
                    {
                        // restart web socket
                        if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                        {
                            RestartWebSocketThread.Abort();
                        }
                        RestartWebSocketThread = new Thread(() => RestartWebSocket(false));
                        RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                        RestartWebSocketThread.Start();
                    }
                }
                catch (Exception ex1)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ ExecuteURL[" + ex1.ToString() + "]");
                }
            }

            // Returns true only when the 200 branch ran. Every exception path and every non-200
            // reply returns false.
            return status;
        }
        #endregion
    }
}
