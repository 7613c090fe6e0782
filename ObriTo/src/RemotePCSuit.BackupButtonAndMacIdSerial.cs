/*
 * Handles the backup controls on each host row of the remote computer list, and keeps the stored
 * machine ID in step with the disk serial number. Clicking the enable button checks account and
 * trial values in the settings INI. It then opens a browser backup page through CallBackupUrl,
 * shows a message or upgrade dialog, or gets a deployment token from the backup service and pushes
 * a MESSAGE_TO cloud_backup message to the host over the host-list WebSocket or a temporary one.
 * The data-centre code for that token request comes from timing an HTTP request to each endpoint
 * listed in the INI. UpdateMACIDWithSerialNumber compares the stored serial list with the current
 * one and, on login with no common entry, rewrites the ID as the MAC part, an underscore and a
 * serial of at most ten characters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Newtonsoft.Json;
using ObriTo.Common;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Click handler for a row's enable-backup button. The row is taken from the DataContext of
        /// the clicked element, and the same machine is then looked up in the groups' children so
        /// the actions below work on that entry. Which action runs depends on role flags read from
        /// the INI section named after the logged-in user. Admins and plain users go by
        /// Backup_Plan_Activated; sub users and sub admins also by Backup_User_Registered. Any
        /// exception only resets the cursor.
        /// </summary>
        private void EnableBackupButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a network the click does nothing further here.
                if (!this.IsNetWorkAvailable())
                {
                    return;
                }
                string str = string.Empty;
                // AccountStatus comes from General Settings; FreeTrailDays comes from the section
                // named after the username stored under DesktopIconClick.
                str = this.ini.Read("AccountStatus", "General Settings");
                string username = this.ini.Read("Username", "DesktopIconClick");
                string str3 = string.Empty;
                str3 = this.ini.Read("FreeTrailDays", username);
                // An account status of S, or a trial-day count of exactly "0", falls through to
                // the upgrade dialog at the end; every other combination enters the backup flow.
                if ((str != "S") || string.IsNullOrEmpty(str))
                {
                    if (str3 != "0")
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        GroupListDataModel dataModel = null;
                        GroupListDataModel oldHeldItem = null;
                        // If the click source is not a FrameworkElement, the cast yields null and
                        // the resulting exception lands in the catch, which resets the cursor.
                        oldHeldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        if (oldHeldItem == null)
                        {
                            e.Handled = true;
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return;
                        }
                        int num2 = Convert.ToInt32(oldHeldItem.HostVersion.Replace(".", ""));
                        // Hosts below the per-OS minimum (7653 for Constants.WindowsOS, 7635 for
                        // OS value 2) are ignored without any message.
                        if ((oldHeldItem.MachineOS == Constants.WindowsOS && (num2 < 7653)) || ((oldHeldItem.MachineOS == 2 && (num2 < 7635))))
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return;
                        }
                        // Scans the children of every group except the recently accessed one for
                        // entries with the same MachineID. If several match, the last one found
                        // wins; if none match, dataModel stays null.
                        Enumerable.ToList<GroupListDataModel>(Enumerable.Where<GroupListDataModel>(this.Ent_ObsColGrpHostListData, a => a.CurrentGroupName != ObriTo.Properties.strings.RECENTLY_ACCESSED)).ForEach(delegate (GroupListDataModel x) {
                            Enumerable.ToList<GroupListDataModel>(Enumerable.Where<GroupListDataModel>(Enumerable.ToList<GroupListDataModel>(x.Children), y => y.MachineID == oldHeldItem.MachineID)).ForEach(delegate (GroupListDataModel z) {
                                dataModel = z;
                            });
                        });
                        // AccountStatus and FreeTrailDays are read again below into str13 and
                        // str14, alongside the user's role and backup flags.
                        string str5 = this.ini.Read("Username", "DesktopIconClick");
                        string str6 = this.ini.Read("Backup_Plan_Activated", str5);
                        string str7 = this.ini.Read("Backup_User_Registered", str5);
                        string str8 = this.ini.Read("SubUser", str5);
                        string str9 = this.ini.Read("SuperAdmin", str5);
                        string str10 = this.ini.Read("User", str5);
                        string str11 = this.ini.Read("SubAdmin", str5);
                        string str12 = this.ini.Read("ecomflag", str5);
                        string str13 = string.Empty;
                        str13 = this.ini.Read("AccountStatus", "General Settings");
                        string str14 = string.Empty;
                        str14 = this.ini.Read("FreeTrailDays", this.ini.Read("Username", "DesktopIconClick"));
                        // SuperAdmin or User set to "1" takes this branch. SubUser or SubAdmin is
                        // checked only when neither is set, and a user with none of the four flags
                        // gets no action.
                        if ((str9 == "1") || (str10 == "1"))
                        {
                            // The value is lowered before comparing. Anything other than "false"
                            // sends the backup message with the data-centre flag on.
                            if (str6.ToLower() == "false")
                            {
                                // A plain user whose ecomflag is S is told that the admin must
                                // enable backup.
                                if ((str10 == "1") && (str12 == "S"))
                                {
                                    string message = "Admin has not enabled CalvaBex online backup. Contact admin to activate.";
                                    CommonUtilityFunctions.ShowMsgBox(this, message, 1, "", 0, false, false);
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else if (((str13 != "S") || string.IsNullOrEmpty(str13)) && (str14 != "0"))
                                {
                                    // For accounts that are not S and not on zero trial days, the
                                    // browser backup page opens with the host identifier, name,
                                    // machine ID, version and the user's e-mail as query fields.
                                    string str16 = dataModel.MachineName;
                                    string str17 = dataModel.Flag6;
                                    string machineID = dataModel.MachineID;
                                    string hostVersion = dataModel.HostVersion;
                                    // Each key and value goes through HttpUtility.UrlEncode, so
                                    // spaces in a machine name become + and an & or = inside a
                                    // value cannot split the fields.
                                    string str20 = HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(str17) + "&" + HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(str16) + "&" + HttpUtility.UrlEncode("mid") + "=" + HttpUtility.UrlEncode(machineID) + "&" + HttpUtility.UrlEncode("ver") + "=" + HttpUtility.UrlEncode(hostVersion) + "&" + HttpUtility.UrlEncode("email") + "=" + HttpUtility.UrlEncode(str5);
                                    this.CallBackupUrl("https://login.backup-service.example/rpcnew/login?page=backup&" + str20);
                                }
                                else
                                {
                                    // The upgrade dialog is skipped while bPopupOpned is set.
                                    // Otherwise the main window is dimmed to 0.3 opacity for the
                                    // modal dialog and restored once ShowDialog returns.
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                    if (!this.bPopupOpned)
                                    {
                                        UpgradeBox box2 = new UpgradeBox(this)
                                        {
                                            Owner = this,
                                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                                        };
                                        base.Opacity = 0.3;
                                        box2.ShowDialog();
                                        box2.Opacity = 1.0;
                                        base.Opacity = 1.0;
                                    }
                                }
                            }
                            else
                            {
                                // With the plan activated, the message is sent with bDC_Flag true,
                                // so the token request includes the fastest data-centre code.
                                this.SendBackupMessageTO(dataModel, true);
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }
                        }
                        else if ((str8 == "1") || (str11 == "1"))
                        {
                            // Sub users and sub admins never get the browser page; without an
                            // activated plan they only see the contact-admin message.
                            if (str6.ToLower() == "false")
                            {
                                string str21 = "Admin has not enabled CalvaBex online backup. Contact admin to activate.";
                                CommonUtilityFunctions.ShowMsgBox(this, str21, 1, "", 0, false, false);
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }
                            else if (str6.ToLower() == "true")
                            {
                                // A registered backup user sends without a data-centre flag and an
                                // unregistered one sends with it. Any other Backup_User_Registered
                                // value sends nothing but still resets the cursor.
                                if (str7.ToLower() == "true")
                                {
                                    this.SendBackupMessageTO(dataModel, false);
                                }
                                else if (str7.ToLower() == "false")
                                {
                                    this.SendBackupMessageTO(dataModel, true);
                                }
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }
                        }
                        return;
                    }
                }
                // Reached for account status S or zero trial days.
                Mouse.OverrideCursor = Cursors.Arrow;
                if (!this.bPopupOpned)
                {
                    UpgradeBox box = new UpgradeBox(this)
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    base.Opacity = 0.3;
                    box.ShowDialog();
                    box.Opacity = 1.0;
                    base.Opacity = 1.0;
                }
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Requests a deployment token for the host, then sends the host a JSON MESSAGE_TO with
        /// type cloud_backup, status 1, that token and the host's group name. If the token request
        /// fails, the token stays empty and the message is still sent. Delivery uses the host-list
        /// socket when it is connected, otherwise a temporary socket; send errors are only logged.
        /// </summary>
        private void SendBackupMessageTO(GroupListDataModel oldHeldItem, bool bDC_Flag)
        {
            try
            {
                string token = string.Empty;
                string errorType = string.Empty;
                bool IsBackupEnabled = false;
                this.GetBackupDeployementToken(oldHeldItem, bDC_Flag, ref token, ref IsBackupEnabled, ref errorType);
                string group_name = oldHeldItem.CurrentGroupName;
                string str4 = string.Concat(new object[] { "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"", oldHeldItem.MachineID, "\",\"to_username\":\"", oldHeldItem.UserTopic, "\",\"message_details\":{\"type\":\"cloud_backup\",\"status\":1,\"deployment_token\":\"", token, "\",\"group_name\":\"", group_name, "\"}}" });
                if (this.webSockForHostList != null)
                {
                    try
                    {
                        if (this.webSockForHostList.isConnected)
                        {
                            this.webSockForHostList.SendData(str4);
                        }
                        else
                        {
                            try
                            {
                                // The temporary socket is created with the "_acb" argument and
                                // used only if it reports connected; otherwise the message is
                                // dropped without a log entry.
                                global::WebSocketClient.RPCWebSocketClient wbSock = CommonUtilityFunctions.CreateTempWebSocket("_acb");
                                if ((wbSock != null) && wbSock.isConnected)
                                {
                                    wbSock.SendData(str4);
                                    // Blocks the calling thread (the UI thread when reached from
                                    // the click handler) for one second, 0x3e8 ms, before closing
                                    // the temporary connection.
                                    Thread.Sleep(0x3e8);
                                    wbSock.CloseConnection();
                                    wbSock = null;
                                }
                            }
                            catch (Exception exception)
                            {
                                RPCSuiteLog.WriteLogFile("E @ SendData broadCastMessage-1 [" + exception.ToString() + "]");
                            }
                        }
                    }
                    catch (Exception exception2)
                    {
                        RPCSuiteLog.WriteLogFile("E @ SendData broadCastMessage [" + exception2.ToString() + "]");
                    }
                }
                else
                {
                    try
                    {
                        // Same temporary-socket path as above, used when no host-list socket
                        // exists at all.
                        global::WebSocketClient.RPCWebSocketClient client2 = CommonUtilityFunctions.CreateTempWebSocket("_acb");
                        if ((client2 != null) && client2.isConnected)
                        {
                            client2.SendData(str4);
                            Thread.Sleep(0x3e8);
                            client2.CloseConnection();
                            client2 = null;
                        }
                    }
                    catch (Exception exception3)
                    {
                        RPCSuiteLog.WriteLogFile("E @ SendData broadCastMessage-1 [" + exception3.ToString() + "]");
                    }
                }
            }
            catch (Exception exception4)
            {
                RPCSuiteLog.WriteLogFile("E @ SendBackupMessageTO [" + exception4.ToString() + "]");
            }
        }

        /// <summary>
        /// Reads ViewerAT from the AT section through a new IniFile on RPCSettings.ini, not through
        /// this.ini. On error the empty string is returned and the error logged.
        /// </summary>
        private string GetAccessToken()
        {
            string str = string.Empty;
            try
            {
                str = new IniFile("RPCSettings.ini").Read("ViewerAT", "AT");
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Error while getting access token ,Error : " + exception);
            }
            return str;
        }

        /// <summary>
        /// Uses the username stored under DesktopIconClick as the key inside the AT section, so the
        /// value is per user. On failure only the exception message is logged and the empty string
        /// is returned.
        /// </summary>
        private string GetProxyTopic()
        {
            string str = string.Empty;
            try
            {
                IniFile file = new IniFile("RPCSettings.ini");
                str = file?.Read(file?.Read("Username", "DesktopIconClick"), "AT");
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Error while getting the proxy topic ,Error : " + exception?.Message);
            }
            return str;
        }

        /// <summary>
        /// Sends one ICMP echo with the default timeout and reports only whether it succeeded. A
        /// PingException yields false while other exceptions propagate; the Ping is disposed in
        /// finally either way.
        /// </summary>
        public bool PingHost(string nameOrAddress)
        {
            bool flag = false;
            Ping ping = null;
            try
            {
                ping = new Ping();
                PingReply reply = ping.Send(nameOrAddress);
                flag = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
            }
            finally
            {
                if (ping != null)
                {
                    ping.Dispose();
                }
            }
            return flag;
        }

        /// <summary>
        /// Times a full request and response to Url in milliseconds, connection setup included,
        /// with the default credentials attached. Any failure returns -1, including an HTTP error
        /// status, for which GetResponse throws.
        /// </summary>
        private double GetPingRoundtripTime(string Url)
        {
            double num = -1.0;
            try
            {
                WebRequest request = WebRequest.Create(Url);
                request.Credentials = CredentialCache.DefaultCredentials;
                Stopwatch stopwatch = Stopwatch.StartNew();
                WebResponse response = request.GetResponse();
                stopwatch.Stop();
                num = stopwatch.Elapsed.TotalMilliseconds;
                response.Close();
            }
            catch (Exception)
            {
            }
            return num;
        }

        /// <summary>
        /// Picks the data-centre code with the shortest measured round trip. dc_string in the
        /// user's INI section is a JSON array of objects mapping endpoint URL to code, such as
        /// [{"u1":"a","u2":"b"}]. Each URL is timed and the fastest one's code is returned. Returns
        /// empty when dc_string is empty or no endpoint answered.
        /// </summary>
        private string GetDCFlag()
        {
            string str = string.Empty;
            string userName = this.ini.Read("Username", "DesktopIconClick");
            string dcString = this.ini.Read("dc_string", userName);
            if (!string.IsNullOrEmpty(dcString))
            {
                // Malformed JSON throws. This method has no catch, so the exception reaches the
                // caller GetBackupDeployementToken, whose catch swallows it.
                List<Dictionary<string, string>> source = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(dcString);
                Dictionary<string, double> RoundTripDic = new Dictionary<string, double>();
                string country = this.ini.Read("Country", userName);
                bool bSkipIreland = false;
                // For these countries, any endpoint whose code is "i" (in any case) is not timed
                // at all.
                List<string> northAmericanCountries = new List<string> { "United States", "Canada", "Mexico", "Puerto Rico" };
                bSkipIreland = northAmericanCountries.Contains(country);
                source.ForEach(delegate (Dictionary<string, string> x) {
                    foreach (KeyValuePair<string, string> pair in x)
                    {
                        if (bSkipIreland && (pair.Value.ToLower() == "i"))
                        {
                            continue;
                        }
                        // Endpoints are timed one after another, so the wait grows with the list
                        // and happens inside the enable-backup click.
                        double pingRoundtripTime = this.GetPingRoundtripTime(pair.Key);
                        if (pingRoundtripTime != -1.0)
                        {
                            // Dictionary.Add throws on a repeated code, so two reachable URLs
                            // sharing a code abort the whole selection.
                            RoundTripDic.Add(pair.Value, pingRoundtripTime);
                        }
                    }
                });
                if (RoundTripDic.Count == 0)
                {
                    return "";
                }
                // Example: times {a: 120.5, b: 48.2} give "b". On a tie the first inserted code
                // wins, because OrderBy is stable.
                str = Enumerable.First<KeyValuePair<string, double>>(Enumerable.OrderBy<KeyValuePair<string, double>, double>(RoundTripDic, kvp => kvp.Value)).Key;
            }
            return str;
        }

        /// <summary>
        /// POSTs a form body to the backup service's enable-device endpoint and reports through the
        /// ref parameters. Status OK gives the deployment token and plan flag; UNAUTHORIZED with
        /// errors gives the first error description; a non-200 response that GetResponse did not
        /// throw for gives "NO INTERNET". Every exception is swallowed, including timeouts and the
        /// WebException for error codes, leaving the ref values as the caller set them.
        /// </summary>
        private void GetBackupDeployementToken(GroupListDataModel oldHeldItem, bool bDC_Flag, ref string Deployement_token, ref bool IsBackupEnabled, ref string errorType)
        {
            try
            {
                string accessToken = this.GetAccessToken();
                string proxyTopic = this.GetProxyTopic();
                string dCFlag = string.Empty;
                if (bDC_Flag)
                {
                    dCFlag = this.GetDCFlag();
                }
                string machineName = oldHeldItem.MachineName;
                string requestUriString = "https://web1.backup-service.example/rpcnew/api/360backup/enable/device";
                string stringToEscape = string.Empty;
                // The body always carries proxy_topic, token and host_desc. dc_flag is added only
                // when bDC_Flag is set, even if GetDCFlag returned empty.
                stringToEscape = bDC_Flag ? ((HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(accessToken) + "&" + HttpUtility.UrlEncode("dc_flag") + "=" + HttpUtility.UrlEncode(dCFlag) + "&" + HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(machineName))) : ((HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(accessToken) + "&" + HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(machineName)));
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(requestUriString);
                request.Timeout = this.HTTPTIMEOUT;
                request.Method = "POST";
                // The request keeps its default proxy but gives it the credentials from
                // GetProxyCredentials; the user name is logged, the password is not.
                IWebProxy proxy = request.Proxy;
                string proxyUserName = string.Empty;
                string proxyPassword = string.Empty;
                this.GetProxyCredentials(ref proxyUserName, ref proxyPassword);
                RPCSuiteLog.WriteLogFile("Proxy : GetBackupDeployementToken : UserName = " + proxyUserName);
                proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
                request.Proxy = proxy;
                // ASCII is enough because UrlEncode output is pure ASCII, and ContentLength must
                // equal this byte count.
                byte[] bytes = Encoding.ASCII.GetBytes(stringToEscape);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = bytes.Length;
                request.UserAgent = this.AGENT + App.Version;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    if ((response == null) || (response.StatusCode != HttpStatusCode.OK))
                    {
                        errorType = "NO INTERNET";
                    }
                    else
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        string json = reader.ReadToEnd();
                        response.Close();
                        reader.Close();
                        // A body that does not deserialize, or an OK status with a null message,
                        // throws here and is swallowed by the outer catch.
                        BackupDeployementJson json2 = JsonConvert.DeserializeObject<BackupDeployementJson>(json);
                        if (json2.status == "OK")
                        {
                            Deployement_token = json2.message.deployment_token;
                            IsBackupEnabled = json2.message.isBackupPlanEnabled;
                        }
                        else if ((json2.status == "UNAUTHORIZED") && (json2.errorsCount > 0))
                        {
                            errorType = json2.errors[0].description.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the remove-backup-agent confirmation for the row stored in ContextMenuClickedItem,
        /// which ManageBackupMenuList_Click sets. With no stored row the event is only marked
        /// handled.
        /// </summary>
        private void RemoveBackupAgent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.ContextMenuClickedItem != null)
                {
                    RemoveBackupAgentAlert alert = new RemoveBackupAgentAlert(this.ContextMenuClickedItem, this);
                    if (this == null)
                    {
                        alert.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (base.WindowState == WindowState.Minimized)
                    {
                        alert.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        alert.Owner = this;
                        base.Opacity = 0.3;
                    }
                    else
                    {
                        alert.Owner = this;
                        alert.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        base.Opacity = 0.3;
                    }
                    alert.ShowDialog();
                    base.Opacity = 1.0;
                    // Setting Topmost true and then false brings the main window to the front
                    // after the dialog closes without leaving it pinned on top.
                    base.Topmost = true;
                    base.Topmost = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RemoveBackupAgent [" + exception.ToString() + "]");
            }
        }

        /// <summary>
        /// Opens the browser manage-backup page for the context-menu row, gated by the same account
        /// and trial check as the enable button; status S or zero trial days get the upgrade dialog
        /// instead. There is no try block here, so a null ContextMenuClickedItem throws out of this
        /// handler.
        /// </summary>
        private void ManageBackup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string str = string.Empty;
            str = this.ini.Read("AccountStatus", "General Settings");
            string username = this.ini.Read("Username", "DesktopIconClick");
            string str3 = string.Empty;
            str3 = this.ini.Read("FreeTrailDays", username);
            if ((str != "S") || string.IsNullOrEmpty(str))
            {
                if (str3 != "0")
                {
                    GroupListDataModel contextMenuClickedItem = this.ContextMenuClickedItem;
                    string str5 = contextMenuClickedItem.MachineName;
                    string str6 = contextMenuClickedItem.Flag6;
                    string machineID = contextMenuClickedItem.MachineID;
                    string hostVersion = contextMenuClickedItem.HostVersion;
                    // Same fields as the enable page, but email comes first here.
                    string str9 = HttpUtility.UrlEncode("email") + "=" + HttpUtility.UrlEncode(username) + "&" + HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(str6) + "&" + HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(str5) + "&" + HttpUtility.UrlEncode("mid") + "=" + HttpUtility.UrlEncode(machineID) + "&" + HttpUtility.UrlEncode("ver") + "=" + HttpUtility.UrlEncode(hostVersion);
                    this.CallBackupUrl("https://login.backup-service.example/rpcnew/login?page=manage_backup&" + str9);
                    return;
                }
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            if (!this.bPopupOpned)
            {
                UpgradeBox box = new UpgradeBox(this)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                base.Opacity = 0.3;
                box.ShowDialog();
                box.Opacity = 1.0;
                base.Opacity = 1.0;
            }
        }

        /// <summary>
        /// Swaps the icon for the hover image and sets DisableContextMenu, which MouseLeave clears.
        /// The hand cursor is applied only when the window's own Cursor is not Wait.
        /// </summary>
        private void EnableBackupButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.DisableContextMenu = true;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/GridIcons/backup-hover@1x.png", UriKind.Relative));
            }
            if (base.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void EnableBackupButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.DisableContextMenu = false;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/GridIcons/backup@1x.png", UriKind.Relative));
            }
            if (base.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Decides which backup buttons a hovered row shows by writing the three visibility
        /// properties on the row model. Rows in the shared-computer group, or with group_info "-2",
        /// are left untouched. Enable can become visible only when the user's Backup_Plan_Activated
        /// is "false"; manage and activating are always collapsed here.
        /// </summary>
        private void ShowBackupButtonOnMouseOver(GroupListDataModel Item)
        {
            try
            {
                if (Item != null)
                {
                    if ((Item.CurrentGroupName == ObriTo.Properties.strings.ShareComputer) || (Item.group_info.Trim() == "-2"))
                    {
                        return;
                    }
                    string str = string.Empty;
                    string str2 = string.Empty;
                    // Passes for OS Constants.WindowsOS outside the shared group, or OS value 2 in
                    // any group; shared-group rows have already returned above.
                    if (((Item.CurrentGroupName != ObriTo.Properties.strings.ShareComputer) && (Item.MachineOS == Constants.WindowsOS)) || (Item.MachineOS == 2))
                    {
                        // Only rows with no connection status, or exactly the own-computer text,
                        // continue. That text uses a typographic apostrophe, so a plain apostrophe
                        // will not match.
                        if (string.IsNullOrEmpty(Item.ConnectionStatus) || (Item.ConnectionStatus == "You’re on this computer!"))
                        {
                            // Flag7 empty, "0" or "2" allows the enable button; any other value
                            // collapses all three.
                            if (string.IsNullOrEmpty(Item.Flag7) || ((Item.Flag7 == "0") || (Item.Flag7 == "2")))
                            {
                                str = this.ini.Read("Username", "DesktopIconClick");
                                str2 = this.ini.Read("Backup_Plan_Activated", str);
                                if (str2.ToLower() == "false")
                                {
                                    // Among those rows, MachineStatus 1 or 2 makes enable visible;
                                    // other statuses leave its current value unchanged.
                                    if ((Item.MachineStatus == 1) || (Item.MachineStatus == 2))
                                    {
                                        Item.ShowEnableBackupButton = Visibility.Visible;
                                    }
                                    Item.ShowManageBackupButton = Visibility.Collapsed;
                                    Item.ShowBackupActivatingButton = Visibility.Collapsed;
                                }
                                else
                                {
                                    Item.ShowManageBackupButton = Visibility.Collapsed;
                                    Item.ShowBackupActivatingButton = Visibility.Collapsed;
                                    Item.ShowEnableBackupButton = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                Item.ShowManageBackupButton = Visibility.Collapsed;
                                Item.ShowBackupActivatingButton = Visibility.Collapsed;
                                Item.ShowEnableBackupButton = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            Item.ShowManageBackupButton = Visibility.Collapsed;
                            Item.ShowBackupActivatingButton = Visibility.Collapsed;
                            Item.ShowEnableBackupButton = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        Item.ShowManageBackupButton = Visibility.Collapsed;
                        Item.ShowBackupActivatingButton = Visibility.Collapsed;
                        Item.ShowEnableBackupButton = Visibility.Collapsed;
                    }
                    // Ignores OS, connection status and Flag7. But str2 is read only in the nested
                    // branch above, so for rows that did not reach it str2 stays empty and this
                    // never fires. Example: a Windows row with a non-empty connection status other
                    // than the own-computer text keeps enable collapsed even with MachineStatus 0.
                    if (((Item.CurrentGroupName != ObriTo.Properties.strings.ShareComputer) && (Item.MachineStatus == 0)) && (str2.ToLower() == "false"))
                    {
                        Item.ShowEnableBackupButton = Visibility.Visible;
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ ShowBackupButtonOnMouseOver [" + exception.ToString() + "]");
            }
        }

        /// <summary>
        /// Collapses all three backup buttons for the row; a null row is ignored.
        /// </summary>
        private void HideBackupButtonOnMouseOver(GroupListDataModel Item)
        {
            try
            {
                if (Item != null)
                {
                    Item.ShowEnableBackupButton = Visibility.Collapsed;
                    Item.ShowManageBackupButton = Visibility.Collapsed;
                    Item.ShowBackupActivatingButton = Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ HideBackupButtonOnMouseOver [" + exception.ToString() + "]");
            }
        }

        /// <summary>
        /// Only Flag7 "3" yields Visible; any other value, null included, gives Collapsed.
        /// </summary>
        internal Visibility CheckForBackupButtonVisibilty(string Flag7)
        {
            try
            {
                if (Flag7 == "3")
                {
                    return Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Marks double-clicks as handled so they stop routing to parent elements.
        /// </summary>
        private void LoginButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        private void ManageBackupButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A left click opens the rectangle's own context menu above it. A sender that is not a
        /// Rectangle, or one without a menu, throws and the exception is ignored.
        /// </summary>
        private void rect1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    Rectangle rectangle = sender as Rectangle;
                    System.Windows.Controls.ContextMenu contextMenu = rectangle.ContextMenu;
                    contextMenu.PlacementTarget = rectangle;
                    contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    contextMenu.IsOpen = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the sender's context menu and records the clicked row in ContextMenuClickedItem
        /// for the remove-agent and manage-backup handlers. If the sender has no ContextMenu, the
        /// exception also skips the recording.
        /// </summary>
        private void ManageBackupMenuList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement element = sender as FrameworkElement;
                if (element != null)
                {
                    element.ContextMenu.IsOpen = true;
                }
                this.ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike the enable button, DisableContextMenu changes here only when the window cursor is
        /// not Wait.
        /// </summary>
        private void ManageBackupMenuList_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (base.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                    this.DisableContextMenu = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void ManageBackupMenuList_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (base.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    this.DisableContextMenu = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reconciles the ID in General Settings with the disk serials from HardDiskSerialNumber. A
        /// change is detected only at login, only when the machine is not a running configured
        /// service, and only when the stored SerialNumber and current |-separated lists share no
        /// entry. Then the ID becomes its part before the first underscore, plus _ and the first
        /// non-empty serial cut to ten characters, and UpdateHostDesc runs. The current serial list
        /// is written back on every call that does not throw.
        /// </summary>
        private void UpdateMACIDWithSerialNumber(bool IsDuringLogin = false)
        {
            try
            {
                bool isSerialNumberChanged = false;
                string serialNumber = string.Empty;
                string localMACID = this.GetLocalMACID();
                RPCSuiteLog.WriteLogFile("INI localMACID: " + localMACID);
                string localMACIDWithoutSerialNumber = this.GetLocalMACIDWithoutSerialNumber(localMACID);
                string apiSerialNumber = HardDiskSerialNumber();
                RPCSuiteLog.WriteLogFile("API SerialNumber: " + apiSerialNumber);
                if (IsDuringLogin)
                {
                    // ServiceType 2 or 3 together with ServiceStarted 1 counts as configured;
                    // values are trimmed before comparing.
                    bool isSelfMachineConfigured = (this.ini.Read("ServiceType", "General Settings").Trim() == "2") || (this.ini.Read("ServiceType", "General Settings").Trim() == "3");
                    isSelfMachineConfigured = isSelfMachineConfigured && (this.ini.Read("ServiceStarted", "General Settings").Trim() == "1");
                    RPCSuiteLog.WriteLogFile("IsSelfMachineConfigured : " + isSelfMachineConfigured.ToString());
                    if (!isSelfMachineConfigured)
                    {
                        // A serial of "0" is treated like an empty one and logged as empty.
                        if (!string.IsNullOrEmpty(apiSerialNumber) && !(apiSerialNumber == "0"))
                        {
                            string iniSerialNumber = this.ini.Read("SerialNumber", "General Settings").Trim();
                            RPCSuiteLog.WriteLogFile("INI SerialNumber : " + iniSerialNumber);
                            // An empty stored serial means no change is detected; the write below
                            // then records the current list for the next comparison.
                            if (!string.IsNullOrEmpty(iniSerialNumber) && !string.IsNullOrEmpty(apiSerialNumber))
                            {
                                if (!this.MatchFound(iniSerialNumber, apiSerialNumber))
                                {
                                    isSerialNumberChanged = true;
                                    serialNumber = this.GetFirstSerialNumber(apiSerialNumber);
                                    // Example: "ABCDEFGHIJKL|XYZ" gives first serial
                                    // "ABCDEFGHIJKL", which is cut to "ABCDEFGHIJ".
                                    if (serialNumber.Length > 10)
                                    {
                                        serialNumber = serialNumber.Substring(0, 10);
                                    }
                                }
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("SerialNumber is empty");
                        }
                    }
                }
                if (isSerialNumberChanged)
                {
                    // Uses the MAC part taken before the comparison, so an old serial suffix is
                    // replaced rather than appended to.
                    this.AppendSerialNumberToMacid(localMACIDWithoutSerialNumber, serialNumber);
                    this.UpdateHostDesc();
                }
                this.ini.Write("SerialNumber", apiSerialNumber, "General Settings");
                try
                {
                    GC.Collect();
                }
                catch (Exception exception)
                {
                    RPCSuiteLog.WriteLogFile("E @ UpdateMACIDWithSerialNumber GC Collect : [" + exception.ToString() + "]");
                }
                RPCSuiteLog.WriteLogFile("RPCSuite : UpdateMACIDWithSerialNumber : End");
            }
            catch (Exception exception2)
            {
                RPCSuiteLog.WriteLogFile("E @ UpdateMACIDWithSerialNumber: " + exception2.ToString());
            }
        }

        /// <summary>
        /// Returns the text before the first underscore, so "AABBCC_SN123" gives "AABBCC", and an
        /// ID with no underscore is returned whole. With no stored ID it falls back to
        /// GetMACAddress with an empty argument.
        /// </summary>
        private string GetLocalMACIDWithoutSerialNumber(string localMACID_SerialNumber)
        {
            string str = string.Empty;
            if (!string.IsNullOrEmpty(localMACID_SerialNumber))
            {
                string[] strArray = localMACID_SerialNumber.Split(new char[] { '_' });
                if (strArray.Length != 0)
                {
                    str = strArray[0];
                }
            }
            else
            {
                str = this.GetMACAddress(string.Empty);
            }
            RPCSuiteLog.WriteLogFile("LocalMACIDWithoutSerialNumber from INI: " + str);
            return str;
        }

        private string GetLocalMACID()
        {
            return this.ini.Read("ID", "General Settings").Trim();
        }

        /// <summary>
        /// True when any |-separated entry of the API list also appears in the INI list. Example:
        /// INI "A|B" and API "C|B" match on B. Empty entries count too, so two lists that both end
        /// in | match on the empty entry.
        /// </summary>
        private bool MatchFound(string INIString, string APIString)
        {
            string[] strArray = APIString.Split(new char[] { '|' });
            string[] strArray2 = INIString.Split(new char[] { '|' });
            foreach (string item in strArray)
            {
                if (Enumerable.Contains<string>(strArray2, item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first non-empty entry, so "|X1|X2" gives "X1"; the result is empty when
        /// every entry is empty.
        /// </summary>
        private string GetFirstSerialNumber(string SerialNumber)
        {
            string str = string.Empty;
            try
            {
                string[] strArray = SerialNumber.Split(new char[] { '|' });
                foreach (string str2 in strArray)
                {
                    if (!string.IsNullOrEmpty(str2))
                    {
                        str = str2;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ GetFirstSerialNumber : " + exception.ToString());
            }
            return str;
        }

        /// <summary>
        /// Writes the combined ID to the INI, the MACID field and both codec JSON settings, in that
        /// order. An exception stops the remaining updates and is only logged.
        /// </summary>
        private void AppendSerialNumberToMacid(string SerialMACID, string SerialNumber)
        {
            try
            {
                string str = SerialMACID + "_" + SerialNumber;
                this.ini.Write("ID", str, "General Settings");
                this.MACID = str;
                RPCSuiteLog.WriteLogFile("MACIDWithSerialNumber: " + str);
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(str);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(str);
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ AppendSerialNumberToMacid: " + exception.ToString());
            }
        }
    }
}
