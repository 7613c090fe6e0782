/*
 * Asks the authentication server how many hosts the account may register, then counts how many of
 * the account's hosts are online or in session. It also drives the main window's panels for
 * setting up unattended access, choosing trial or suspension banners, and starting an instant
 * connection from a session ID. Most decisions read values from the INI file held in the ini field
 * and from App statics such as IsUser, IsSuperAdmin, nAllowedHostCount and CurrentHostCount. The
 * configure and connect click handlers share one gate: AccountStatus must not be "S" and
 * FreeTrailDays must not be "0". When the gate fails, an UpgradeBox is shown modally unless
 * bPopupOpned is set. Connection work runs on separate STA threads, while StartAnimationEvent
 * waits on a named system event to put the window into its connecting state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using WinForms = System.Windows.Forms;
using System.Diagnostics;
using System.Web;
using System.ServiceProcess;
using ObriTo.Properties;

using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Shell;
using System.Collections;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /*
		* This function will get all the allowed host count for a bHost.
		*/
        public void GetAllowedHostCout()
        {
            // Everything below runs inside one try whose catch is empty, so a network failure, an
            // error status that makes GetResponse throw, a parse error or a JSON shape mismatch
            // all end the method silently. Fields already assigned before the failure, such as
            // App.nAllowedHostCount, keep their new values. App.CurrentHostCount is written only
            // at the very end.
            try
            {
                // Get hosts allowed count
                string accesstoken = ini.Read("ViewerAT", "AT");
                string postData = "", streamResult = "";
                bool noNetworkFlag = false;
                // The form body has three fields: token, action with the fixed value "4", and
                // host_description, which carries the machine name converted by
                // Utilities.ConvertToBase64.
                postData = HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(accesstoken) + "&" + HttpUtility.UrlEncode("action") + "=" + System.Web.HttpUtility.UrlEncode("4") + "&" + HttpUtility.UrlEncode("host_description") + "=" + Utilities.ConvertToBase64(System.Environment.MachineName, ref noNetworkFlag);
                string sURI = "https://auth.example/cgi-bin/rpc/v1/Authenticate_new.cgi";
                // The ServerCommunicator supplies local proxy detection, the user-agent prefix and
                // the later host list request; this request itself is sent through HttpWebRequest.
                ServerCommunicator sc = new ServerCommunicator();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURI);
                // HttpWebRequest.Timeout is in milliseconds; HTTPTIMEOUT is defined elsewhere in
                // the class.
                request.Timeout = HTTPTIMEOUT;
                request.Method = "POST";
                IWebProxy wp = request.Proxy;
                string uname = string.Empty;
                string pwd = string.Empty;
                // Proxy credentials are filled by GetProxyCredentials and attached to the
                // request's default proxy; only the user name is written to the log.
                GetProxyCredentials(ref uname, ref pwd);
                RPCSuiteLog.WriteLogFile("Proxy : GetAllowedHostCout  : UserName = " + uname);
                wp.Credentials = new NetworkCredential(uname, pwd);
                // The default proxy is configured first, so when the communicator detects a local
                // proxy, PopulateLocalProxy runs afterwards and its settings are the last ones
                // applied to the request.
                request.Proxy = wp;

                #region  NATIVE_LOCAL_PROXY
                //added for native proxy
                if (sc.CheckIfThereIsLocalProxy(ref sc.m_proxyName, ref sc.m_proxyPort, ref sc.m_proxyUsername, ref sc.m_proxyPwd))
                    sc.PopulateLocalProxy(ref request, sc.m_proxyName, sc.m_proxyPort);
                #endregion

                // ASCII is enough here because every field is URL-encoded or Base64 text, and
                // ContentLength is taken from the same byte array that is written to the stream.
                byte[] postBytes = System.Text.Encoding.ASCII.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;
                // The user agent is the communicator's AGENT prefix followed by App.Version.
                request.UserAgent = sc.AGENT + App.Version;
                // The body is written and the request stream closed before GetResponse is called,
                // so the full form has been handed over before the reply is awaited.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();
                // HttpWebRequest.GetResponse throws a WebException for error status codes, so
                // those cases go to the outer catch. The OK test below therefore only filters out
                // other success codes.
                using (HttpWebResponse serverSubmitReply = (HttpWebResponse)request.GetResponse())
                {
                    if ((serverSubmitReply != null) && (serverSubmitReply.StatusCode == HttpStatusCode.OK))
                    {
                        StreamReader reader = new StreamReader(serverSubmitReply.GetResponseStream());
                        if (reader != null)
                        {
                            // The whole reply body is read into one string before any parsing.
                            streamResult = reader.ReadToEnd();
                            // Any reply containing ERROR ends the method after logging. The one
                            // exception is ERROR=NO_HOSTS_FOUND, which is let through so an
                            // account with no hosts can still report its allowed count. Both
                            // logging branches write the same text.
                            if (streamResult.Contains("ERROR") && (!streamResult.Contains("ERROR=NO_HOSTS_FOUND")))
                            {
                                if (streamResult.ToLower().Contains("token"))
                                {
                                    RPCSuiteLog.WriteLogFile("streamResult: " + streamResult);
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("streamResult: " + streamResult);
                                }
                                return;
                            }
                            // The count is taken from just after the &NUMHOSTSALLOWED= marker,
                            // which is 17 characters long, to the end of the reply, so the marker
                            // must be the last field. For a reply ending in "&NUMHOSTSALLOWED=5",
                            // Substring yields "5" and the count becomes 5. Trailing text such as
                            // "5&X=1" makes int.Parse throw. If the marker is absent, nothing
                            // further happens.
                            int allowedHostCount = streamResult.IndexOf("&NUMHOSTSALLOWED=", 0);
                            if (allowedHostCount != -1)
                            {
                                App.nAllowedHostCount = int.Parse(streamResult.Substring(allowedHostCount + 17));
                                string hostlist = "";
                                string completeErTeList = string.Empty;
                                string hostietails = "";
                                // The saved user name and the password box's current contents go
                                // with the token to GetHostList. It fills hostlist and hostietails
                                // by reference with two JSON documents, and the tally is
                                // recomputed only when it returns true.
                                string username = ini.Read("Username", "DesktopIconClick");
                                if (sc.GetHostList(accesstoken, username, password.Password, ref completeErTeList, ref hostlist, ref hostietails))
                                {
                                    // busy and free accumulate across both JSON documents, first
                                    // from the hosts array and then from host_details, and are
                                    // summed into App.CurrentHostCount at the end.
                                    int busy = 0, free = 0;
                                    if (!string.IsNullOrEmpty(hostlist))
                                    {
                                        // MaxJsonLength is raised to its maximum so a large host
                                        // list does not make the serializer throw.
                                        // DeserializeObject turns a JSON object into
                                        // Dictionary<string, object> and a JSON array into
                                        // object[], which the casts below rely on. A top level
                                        // that is not an object makes the foreach throw into the
                                        // outer catch.
                                        var serializerer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                                        var outerJson = serializerer.DeserializeObject(hostlist) as System.Collections.ICollection;

                                        object valueee = new object();
                                        int iHostCount = 0;
                                        foreach (KeyValuePair<string, object> outerPairr in outerJson)
                                        {
                                            // Keys are matched case-insensitively and the loop
                                            // stops at the first hosts key. If it is missing,
                                            // iHostCount stays 0 and the per-host loop is skipped.
                                            if (outerPairr.Key.ToLower() == "hosts")
                                            {
                                                valueee = outerPairr.Value;
                                                iHostCount = ((object[])outerPairr.Value).Length;
                                                break;
                                            }
                                        }

                                        if (iHostCount > 0)
                                        {
                                            for (int i = 0; i < iHostCount; i++)
                                            {
                                                try
                                                {
                                                    // Each entry is expected to be a JSON object.
                                                    // TryGetValue leaves the out value null when a key
                                                    // is absent, so a missing status or host_description
                                                    // makes ToString throw and the inner catch skips
                                                    // just that entry. The os and host_ip keys are
                                                    // optional.
                                                    object hostEntry = ((System.Object[])(valueee))[i];
                                                    int iCount = ((Dictionary<string, object>)hostEntry).Count;
                                                    System.Object value1 = new object();
                                                    System.Object value2 = new object();
                                                    System.Object value3 = new object();
                                                    System.String value1_T = string.Empty;
                                                    System.String value2_T = string.Empty;
                                                    System.String value3_T = string.Empty;
                                                    ((Dictionary<string, object>)hostEntry).TryGetValue("status", out value1);
                                                    ((Dictionary<string, object>)hostEntry).TryGetValue("host_description", out value2);
                                                    ((Dictionary<string, object>)hostEntry).TryGetValue("os", out value3);
                                                    value1_T = value1.ToString();
                                                    value2_T = value2.ToString();
                                                    if (value3 != null)
                                                        value3_T = value3.ToString();
                                                    System.String ip_addr;
                                                    System.Object value8 = new object();
                                                    ip_addr = string.Empty;
                                                    if (((Dictionary<string, object>)hostEntry).TryGetValue("host_ip", out value8))
                                                    {
                                                        ip_addr = value8.ToString();
                                                    }

                                                    // Only the status text affects the tally, compared
                                                    // case-sensitively: "Online" counts as free, "In
                                                    // Session" as busy, and any other value is ignored.
                                                    // For statuses Online, In Session and Offline the
                                                    // result is free 1, busy 1.
                                                    if (value1_T.Equals("Online"))
                                                    {
                                                        free++;
                                                    }
                                                    else if (value1_T.Equals("In Session"))
                                                    {
                                                        busy++;
                                                    }
                                                    else
                                                    {
                                                        //nothing
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    //nothing
                                                }
                                            }
                                        }
                                    }
                                    // The second document is scanned without a break, so both the
                                    // host_details array and the requested_user value can be
                                    // picked up. If host_details appears more than once, the last
                                    // one wins.
                                    if (!string.IsNullOrEmpty(hostietails))
                                    {
                                        var serializerer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                                        var outerJson = serializerer.DeserializeObject(hostietails) as System.Collections.ICollection;

                                        object valueee = new object();
                                        int iHostCount = 0;
                                        foreach (KeyValuePair<string, object> outerPairr in outerJson)
                                        {
                                            if (outerPairr.Key.ToLower() == "host_details")
                                            {
                                                valueee = outerPairr.Value;
                                                iHostCount = ((object[])outerPairr.Value).Length;
                                            }
                                            else if (outerPairr.Key.ToLower() == "requested_user")
                                            {
                                                // requested_user is compared with the AT value
                                                // stored under the logged-in user's own section of
                                                // RPCSettings.ini. Both are trimmed first, and
                                                // string.Compare is case-sensitive and
                                                // culture-aware. The check applies only when
                                                // App.IsUser or App.IsSuperAdmin is set.
                                                string requestedUser = outerPairr.Value.ToString();
                                                IniFile iniRPC = new IniFile("RPCSettings.ini");
                                                string username2 = iniRPC.Read("Username", "DesktopIconClick");
                                                string suToken = iniRPC.Read(username2, "AT");
                                                if (App.IsUser || App.IsSuperAdmin)
                                                {
                                                    if (string.Compare(requestedUser.Trim(), suToken.Trim()) != 0)
                                                    {
                                                        // On a mismatch the method logs both values and
                                                        // returns before App.CurrentHostCount is written, so
                                                        // the free and busy tallies gathered so far are
                                                        // discarded. The web socket restart below happens
                                                        // only while CompleteHostList holds fewer than 1000
                                                        // entries.
                                                        RPCSuiteLog.WriteLogFile("Logged in user and broker response user different - GetAllowedHostCount [" + requestedUser.Trim() + "][" + suToken.Trim() + "]");
                                                        if (CompleteHostList.Count < 1000)
                                                        {
                                                            try
                                                            {
                                                                // RestartWebSocketThread is a shared field. A
                                                                // restart thread still alive is aborted before a new
                                                                // STA thread is started to call
                                                                // RestartWebSocket(false).
                                                                if (RestartWebSocketThread != null)
                                                                {
                                                                    if (RestartWebSocketThread.IsAlive)
                                                                        RestartWebSocketThread.Abort();
                                                                }
                                                                RestartWebSocketThread = new Thread(() =>
                                                                {
                                                                    RestartWebSocket(false);
                                                                });
                                                                RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                                                                RestartWebSocketThread.Start();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                RPCSuiteLog.WriteLogFile("Exception @ GetAllowedHostCount[" + ex.ToString() + "]");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //nothing
                                                        }
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    //nothing
                                                }
                                            }
                                        }
                                        // valueee starts as a fresh object, so it is never null
                                        // here. The loop runs only when a host_details array with
                                        // at least one entry was found.
                                        if (valueee != null && iHostCount > 0)
                                        {
                                            for (int i = 0; i < iHostCount; i++)
                                            {
                                                try
                                                {
                                                    object hostEntry = ((System.Object[])(valueee))[i];
                                                    int iCount = ((Dictionary<string, object>)hostEntry).Count;
                                                    System.Object value1 = new object();
                                                    System.Object value3 = new object();
                                                    System.String value1_T = string.Empty;
                                                    System.String value3_T = string.Empty;
                                                    ((Dictionary<string, object>)hostEntry).TryGetValue("host_name", out value1);
                                                    // host_name and host_status are both required. A
                                                    // missing key leaves a null value whose ToString
                                                    // throws, and the inner catch skips that entry.
                                                    value1_T = value1.ToString();
                                                    ((Dictionary<string, object>)hostEntry).TryGetValue("host_status", out value3);
                                                    value3_T = value3.ToString();

                                                    // Status codes are compared as trimmed strings: "1"
                                                    // counts as free, "2" as busy, and other codes are
                                                    // not counted. For host_status values 1, 2, 2 and 0
                                                    // the tally adds free 1 and busy 2.
                                                    if ((value3_T.Trim()).Equals("1"))//Online
                                                    {
                                                        free++;
                                                    }
                                                    else if ((value3_T.Trim()).Equals("2"))//InSession
                                                    {
                                                        busy++;
                                                    }
                                                    else
                                                    {
                                                        //nothing
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    //nothing
                                                }
                                            }
                                        }
                                    }
                                    // The stored host count is the sum of free and busy over both
                                    // documents; hosts with other statuses are not included.
                                    // Example: hosts gives free 1, busy 1 and host_details gives
                                    // free 1, busy 2, so App.CurrentHostCount becomes 5.
                                    App.CurrentHostCount = free + busy;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Shows a window modally over ownerWindow: centred on it, not resizable, hidden from the
        /// taskbar and using the owner's margin. The owner is dimmed to 30% opacity for as long as
        /// ShowDialog blocks, then restored, and the dialog's result is returned.
        /// </summary>
        private bool ShowDialogEx(Window windowTobeShown, Window ownerWindow)
        {
            windowTobeShown.Owner = ownerWindow;
            if (ownerWindow != null)
            {
                windowTobeShown.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                windowTobeShown.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            windowTobeShown.ResizeMode = ResizeMode.NoResize;
            windowTobeShown.Margin = ownerWindow.Margin;
            windowTobeShown.ShowInTaskbar = false;
            ownerWindow.Opacity = 0.3;
            bool retValue = windowTobeShown.ShowDialog().Value;
            ownerWindow.Opacity = 1;
            return retValue;
        }
        /// <summary>
        /// Handles the configure unattended access command. The upper grid is made visible first,
        /// then the account gate decides between opening a configure panel and showing an
        /// UpgradeBox. Non-super-admin accounts go through enableUnattendedAccess. Super admins get
        /// the enterprise configure panel set up inline, with the other panels collapsed.
        /// </summary>
        private void ConfigureUnAttendedAccess_Click(object sender, RoutedEventArgs e)
        {
            if (UpperGrid.Visibility == Visibility.Collapsed)
            {
                UpperGrid.Visibility = Visibility.Visible;
            }
            else
            {
                //nothing
            }
            string primaryFlag = string.Empty;
            primaryFlag = ini.Read("AccountStatus", "General Settings");
            string freeTrialDays = string.Empty;
            freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // The panel opens only when AccountStatus is anything other than "S" and
            // FreeTrailDays, read from the logged-in user's section, is anything other than
            // exactly "0", including an empty value. A status of "S" or a trial count of "0" leads
            // to the upgrade dialog instead.
            if (primaryFlag != "S" || string.IsNullOrEmpty(primaryFlag))
            {
                if (freeTrialDays != "0")
                {
                    // Pending rename and selection state is cleared because the host list view is
                    // being replaced by a configure panel.
                    TobeRenamedList.Clear();
                    SelectedNodes.Clear();
                    if (ComputersLoadGrid.Visibility == Visibility.Visible)
                    {
                        ComputersLoadGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        //nothing
                    }
                    if (!App.IsSuperAdmin)
                    {
                        ComputerRemovedMessage.Visibility = Visibility.Collapsed;
                        CRAErrorText.Text = "";
                        CRAErrorText2.Text = "";
                        UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                        KeyDescription.Visibility = Visibility.Collapsed;
                        /* Added as part of session key generation change */
                        enableUnattendedAccess();
                    }
                    else
                    {
                        // The super-admin path does not call enableUnattendedAccess, so it
                        // collapses every other panel itself and shows the enterprise configure
                        // panel.
                        CRAErrorText.Text = "";
                        CRAErrorText2.Text = "";
                        EntConfigErrorMessage.Text = "";
                        EntConfigErrorMessage.Visibility = Visibility.Collapsed;
                        EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
                        ComputerRemovedMessage.Visibility = Visibility.Collapsed;
                        UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                        KeyDescription.Visibility = Visibility.Collapsed;
                        AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                        PreferenceGrid.Visibility = Visibility.Collapsed;
                        FeedbackGrid.Visibility = Visibility.Collapsed;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                        ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                        LoggedInGrid.Visibility = Visibility.Collapsed;
                        LoginGrid.Visibility = Visibility.Collapsed;
                        SSOLoginGrid.Visibility = Visibility.Collapsed;
                        SignUpNowGrid.Visibility = Visibility.Collapsed;
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        // The banner is chosen before the host description is filled in; the
                        // number in the log line tells which caller asked for it.
                        ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid4");
                        string username = ini.Read("Username", "DesktopIconClick");
                        string hostDescription = "";
                        // The host description comes from the RegSettings section of HostDesc.ini,
                        // read as Unicode; a blank value falls back to the machine name.
                        IniFileForUnicode iniHD = new IniFileForUnicode("HostDesc.ini");
                        hostDescription = iniHD.ReadUnicodeData("Host Description", "RegSettings").Trim();
                        if (string.IsNullOrEmpty(hostDescription.Trim()))
                            hostDescription = System.Environment.MachineName;
                        EnterPrisehostHostDesc.Text = hostDescription;
                        UpdateGroupComboBox();
                    }
                }
                else
                {
                    // No upgrade dialog is shown while bPopupOpned is set. ShowDialog blocks until
                    // the dialog closes, so the main window stays dimmed to 30% opacity for
                    // exactly that time.
                    if (!bPopupOpned)
                    {
                        UpgradeBox upgrade = new UpgradeBox(this)
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        this.Opacity = 0.3;
                        upgrade.ShowDialog();
                        upgrade.Opacity = 1;
                        this.Opacity = 1;
                    }
                    else
                    {
                        //nothing
                    }
                }
            }
            else
            {
                // A suspended account gets the same upgrade dialog, under the same bPopupOpned
                // guard.
                if (!bPopupOpned)
                {
                    UpgradeBox upgrade = new UpgradeBox(this)
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Opacity = 0.3;
                    upgrade.ShowDialog();
                    upgrade.Opacity = 1;
                    this.Opacity = 1;
                }
                else
                {
                    //nothing
                }
            }
        }
        /// <summary>
        /// Chooses which account banner shows at the bottom of the host list. With a non-empty
        /// trial count and a status other than "S", a count of "0" shows the upgrade banner. Any
        /// other count shows the days left, with the trial banner visible only in a logged-in
        /// session. Otherwise the per-user ecomflag and the status select a suspended-account
        /// message, applied later through the dispatcher.
        /// </summary>
        private void ShowFreeTrialWithoutConfigureGrid()
        {
            try
            {
                string freeTrialDays = string.Empty;
                freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                string strCountStatus = ini.Read("AccountStatus", "General Settings");
                // The first branch needs a trial count and a status other than "S"; an empty count
                // or a status of "S" falls through to the ecomflag checks below.
                if (!string.IsNullOrEmpty(freeTrialDays) && strCountStatus != "S")
                {
                    if (freeTrialDays == "0")
                    {
                        UpgradeGrid.Visibility = Visibility.Visible;
                        FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        IniFile iniss = new IniFile("RPCSettings.ini");
                        string planType = iniss.Read("PlanType", "General Settings");
                        if (planType.ToLower() == "paid user" && (strCountStatus.ToLower() == "s"))
                        {
                            UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage1;
                            Upgrade.Content = strings.String_Reactivate;
                        }
                        RPCSuiteLog.WriteLogFile("FreeTrailDays left so showing Upgrade banner");
                    }
                    else
                    {
                        // Both day labels show the count followed by the localized days suffix.
                        // The 34-pixel bottom margin on the host list leaves room for the trial
                        // banner.
                        DaysText.Text = freeTrialDays + strings.String_Days;
                        DaysText1.Text = freeTrialDays + strings.String_Days;
                        IniFile iniss = new IniFile("RPCSettings.ini");
                        if (iniss.Read("Login", "DesktopIconClick") == "true")
                        {
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Visible;
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                        }
                        else
                        {
                            //nothing
                        }
                        FreeTrialGrid.Visibility = Visibility.Collapsed;
                        UpgradeGrid.Visibility = Visibility.Collapsed;
                        RPCSuiteLog.WriteLogFile("FreeTrailDays left +[" + freeTrialDays + "] showing FreeTrail banner without configure grid.");
                    }
                }
                else
                {
                    // ecomflag is read from the logged-in user's section. "Y" with status "S"
                    // shows the suspended banner with a Reactivate button. "FT", "S", "N" or empty
                    // with status "S" is handled in the next branch. Every other combination
                    // leaves the banners unchanged.
                    string strEcomflag = ini.Read("ecomflag", ini.Read("Username", "DesktopIconClick"));
                    if (strEcomflag == "Y" && strCountStatus == "S")
                    {
                        // Dispatcher.BeginInvoke queues the banner change and returns at once. A
                        // caller on the UI thread that checks banner visibility right after this
                        // method returns still sees the old state.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new WinForms.MethodInvoker(() =>
                        {
                            UpgradeGrid.Visibility = Visibility.Visible;
                            IniFile iniss = new IniFile("RPCSettings.ini");
                            string planType = iniss.Read("PlanType", "General Settings");
                            string accountStatus = iniss.Read("AccountStatus", "General Settings");
                            if (planType.ToLower() == "paid user" && (accountStatus.ToLower() == "s"))
                            {
                                UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage1;
                                Upgrade.Content = strings.String_Reactivate;
                            }
                            else
                            {
                                //nothing
                            }
                            // The outer test already holds here, so this branch is taken and the
                            // message and caption end as the suspended message with Reactivate,
                            // whatever the plan type.
                            if (strEcomflag == "Y" && strCountStatus == "S")
                            {
                                UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage1;
                                Upgrade.Content = strings.String_Reactivate;
                            }
                            else if (strEcomflag == "FT" || strEcomflag == "S" || String.IsNullOrEmpty(strEcomflag) || strEcomflag == "N")
                            {
                                if (strCountStatus == "S")
                                {
                                    if (strEcomflag == "S" && strCountStatus == "S")
                                    {
                                        UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage3;
                                        Upgrade.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage2;
                                        Upgrade.Visibility = Visibility.Visible;
                                        Upgrade.Content = strings.String_UpgradeNow1;
                                        GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                                    }
                                }
                            }
                            FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                            FreeTrialGrid.Visibility = Visibility.Collapsed;
                            ConfigureNowGrid.Visibility = Visibility.Collapsed;
                            RPCSuiteLog.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");
                        }));
                    }
                    else if (strEcomflag == "FT" || strEcomflag == "S" || String.IsNullOrEmpty(strEcomflag) || strEcomflag == "N")
                    {
                        // Inside the lambda, ecomflag "S" shows the third suspended message and
                        // hides the Upgrade button. "FT", "N" or empty shows the second message
                        // with an Upgrade Now button and the 34-pixel margin. For ecomflag "N" and
                        // status "S", the banner shows the second message with Upgrade Now.
                        if (strCountStatus == "S")
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new WinForms.MethodInvoker(() =>
                            {
                                UpgradeGrid.Visibility = Visibility.Visible;
                                IniFile iniss = new IniFile("RPCSettings.ini");
                                string planType = iniss.Read("PlanType", "General Settings");
                                string accountStatus = iniss.Read("AccountStatus", "General Settings");
                                if (strEcomflag == "S" && strCountStatus == "S")
                                {
                                    UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage3;
                                    Upgrade.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    UpgradeMsg.Text = strings.String_YourAccountHasBeenSuspendedMessage2;
                                    Upgrade.Visibility = Visibility.Visible;
                                    Upgrade.Content = strings.String_UpgradeNow1;
                                    GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                                }
                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                                FreeTrialGrid.Visibility = Visibility.Collapsed;
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                RPCSuiteLog.WriteLogFile("Free Account cancelled/suspended, so showing upgrade banner");
                            }));
                        }
                        else
                        {
                            //nothing
                        }
                    }
                    else
                    {
                        //nothing
                    }
                }
            }
            catch(Exception e)
            {
                // Any failure is logged and the banners keep their previous state.
                RPCSuiteLog.WriteLogFile("Exception @ ShowFreeTrialWithoutConfigureGrid [" + e.ToString() + "]");
            }
        }
        /// <summary>
        /// Opens the configure panel for the current account type: App.IsUser gets the personal
        /// panel, everyone else the enterprise one. It hides the other panels, picks the login
        /// label from the Login flag and lets ShowFreeTrialWithoutConfigureGrid choose a banner. It
        /// then fills in the host description, clears both key boxes and leaves focus on the first
        /// field that still needs input.
        /// </summary>
        private void enableUnattendedAccess()
        {
            EntConfigErrorMessage.Text = "";
            EntConfigErrorMessage.Visibility = Visibility.Collapsed;
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
            }
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            FreeTrialGrid.Visibility = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            if (App.IsUser)
            {
                ConfigureRemoteAccess.Visibility = Visibility.Visible;
                // Error text longer than 100 characters is cut to 97 and given "...", so it stays
                // at 100. A 120-character message becomes 97 characters plus the ellipsis.
                if (KeyIsError.Text.Length > 100)
                {
                    KeyIsError.Text = KeyIsError.Text.Substring(0, 97) + "...";
                }
                else
                {
                    KeyIsError.Text = KeyIsError.Text;
                }
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            }
            else
            {
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                EnterPriseConfigureRemoteAccess.Visibility = Visibility.Visible;
            }
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            LoginGrid.Visibility = Visibility.Collapsed;
            SSOLoginGrid.Visibility = Visibility.Collapsed;
            SignUpNowGrid.Visibility = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            ShowFreeTrialWithoutConfigureGrid();
            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid5");
            // The bottom margin is dropped only when neither the sign-up nor the configure-now
            // banner shows and the list grid is hidden. The check at the end of the method sets
            // the margin again.
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed && ListGrid.Visibility != Visibility.Visible)
                GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
            string hostDescription = "";
            string accessKey = "";

            IniFileForUnicode iniHD = new IniFileForUnicode("HostDesc.ini");
            hostDescription = iniHD.ReadUnicodeData("Host Description", "RegSettings").Trim();
            if (string.IsNullOrEmpty(hostDescription.Trim()))
                hostDescription = System.Environment.MachineName;
            if (App.IsUser)
            {
                hostHostDesc.Text = hostDescription;
                hostHostDesc.Focus();
            }
            else
            {
                EnterPrisehostHostDesc.Text = hostDescription;
                EnterPrisehostHostDesc.Focus();
            }
            // accessKey is empty, so both key boxes are cleared every time the panel opens.
            hostHostKeyConfirm.Password = hostHostKey.Password = accessKey;
            // Focus passes through each field in turn; the final choice below decides where the
            // caret ends up.
            hostHostKey.Focus();
            hostHostKeyConfirm.Focus();
            enableRemoteAccess.Focus();
            // Focus goes to the first field that is still empty: description, then key, then
            // confirmation, otherwise the enable button. With the keys just cleared and a
            // description present, the key box gets focus.
            if (string.IsNullOrEmpty(hostHostDesc.Text.Trim()))
            {
                if (App.IsUser)
                {
                    hostHostDesc.Focus();
                }
                else
                {
                    EnterPrisehostHostDesc.Focus();
                }
            }
            else if (string.IsNullOrEmpty(hostHostKey.Password.Trim()))
            {
                hostHostKey.Focus();
            }
            else if (string.IsNullOrEmpty(hostHostKeyConfirm.Password.Trim()))
            {
                hostHostKeyConfirm.Focus();
            }
            else
            {
                enableRemoteAccess.Focus();
            }
            // A visible configure-now or trial banner needs the 34-pixel margin. With none
            // visible, the margin is zero unless the list grid is showing. A banner queued through
            // the dispatcher by ShowFreeTrialWithoutConfigureGrid is not yet visible when this
            // check runs.
            if (ConfigureNowGrid.Visibility == Visibility.Collapsed && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed && FreeTrialGrid.Visibility == Visibility.Collapsed)
            {
                if (ListGrid.Visibility != Visibility.Visible)
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
            }
        }
        /// <summary>
        /// Starts an attended connection to the session ID typed in SessionIdBox. Nothing happens
        /// without a network connection. The same account gate as the configure handler applies,
        /// and when the VPN setting in General Settings is "1" the click is ignored.
        /// </summary>
        private void instantConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsNetWorkAvailable())
                {
                    string primaryFlag = string.Empty;
                    primaryFlag = ini.Read("AccountStatus", "General Settings");
                    string freeTrialDays = string.Empty;
                    freeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                    if (primaryFlag != "S" || string.IsNullOrEmpty(primaryFlag))
                    {
                        if (freeTrialDays != "0")
                        {
                            if (ini.Read("VPN", "General Settings") != "1")
                            {
                                // The session box is locked and a wait cursor shown before
                                // InstantRemoteControl starts the connection thread and resets the
                                // cursor override.
                                SessionIdBox.IsEnabled = false;
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                RPCSuiteLog.WriteLogFile("OTA connect button clicked for [" + SessionIdBox.Text + "]");
                                InstantRemoteControl();
                                SessionIDIntellisense.Visibility = Visibility.Collapsed;
                                instantConnectClose.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            // The wait cursor override is cleared before the modal upgrade dialog
                            // opens.
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            if (!bPopupOpned)
                            {
                                UpgradeBox upgrade = new UpgradeBox(this)
                                {
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                };
                                this.Opacity = 0.3;
                                upgrade.ShowDialog();
                                upgrade.Opacity = 1;
                                this.Opacity = 1;
                            }
                            else
                            {
                                //nothing
                            }
                        }
                    }
                    else
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                        if (!bPopupOpned)
                        {
                            UpgradeBox upgrade = new UpgradeBox(this)
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            this.Opacity = 0.3;
                            upgrade.ShowDialog();
                            upgrade.Opacity = 1;
                            this.Opacity = 1;
                        }
                        else
                        {
                            //nothing
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Ëxception @  instantConnect_Click [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Cancels the instant-connection entry. It clears the session ID and refreshes the window
        /// state through GeneralRefreshForXaml and the host list items. If
        /// IsConfigurePromptGridVisible is set, the configure prompt is shown again.
        /// </summary>
        private void instantConnectClose_Click(object sender, RoutedEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("Cancel OTA connection - 1");
            SessionIdBox.Text = string.Empty;
            GeneralRefreshForXaml(false);
            GroupHostListView.Items.Refresh();
            if (IsConfigurePromptGridVisible)
            {
                ShowConfigurePromptGrid();
            }
        }

        /// <summary>
        /// Loops until the thread is aborted or event creation keeps failing, so it blocks
        /// whichever thread runs it. Each time the named event is signalled, it switches the window
        /// into its connecting state. Failures to create the event are retried up to five times,
        /// one second apart.
        /// </summary>
        private void StartAnimationEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // The Global\ prefix makes the event visible across all sessions on the
                    // machine. It is a manual-reset event, so it stays signalled until Reset is
                    // called.
                    EventWaitHandle animationEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCStartAnimation");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                            animationEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("EndSession Received");
                            // Without this Reset, the manual-reset event would stay signalled and
                            // WaitOne would return immediately on every pass.
                            animationEvent.Reset();
                            // WPF controls may only be touched on their owning thread, so the
                            // changes go through the dispatcher at Send priority, the highest.
                            // They match the first steps of InstantRemoteControl.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                            {
                                ErrorText.Visibility = Visibility.Collapsed;
                                ErrorText.Text = "";
                                ViewerUnableToConnect.Text = string.Empty;
                                ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                                SessionBtn.Visibility = Visibility.Collapsed;
                                ConnectingMsg.Content = strings.String_ConnectingInProgress;
                                ProgessRing1.Visibility = Visibility.Visible;
                                CancelInstantSessionBtn.Visibility = Visibility.Visible;
                                StartConnectStack.Visibility = Visibility.Visible;
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            // On abort the event handle is closed before leaving.
                            animationEvent.Close();
                            animationEvent = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at StartAnimationEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // After each creation failure the method waits one second and retries. After
                    // the fifth failure, about five seconds in, it gives up and the event is no
                    // longer watched.
                    Thread.Sleep(1000);
                    retryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating animation event (" + retryCount.ToString() + ") at StartAnimationEvent: " + ex.Message);
                    if (retryCount >= 5)
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the connecting state, then runs StartConnection on a new STA thread so the UI
        /// thread is not blocked. If starting fails, the error text is shown and the session box
        /// and connect button are restored.
        /// </summary>
        private void InstantRemoteControl()
        {
            try
            {
                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Text = "";
                ViewerUnableToConnect.Text = string.Empty;
                ViewerUnableToConnect.Visibility = Visibility.Collapsed;
                SessionBtn.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = strings.String_ConnectingInProgress;
                ProgessRing1.Visibility = Visibility.Visible;
                CancelInstantSessionBtn.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Visible;
                // The session ID is read here on the UI thread because WPF controls cannot be
                // accessed from the connection thread.
                string sessionId = SessionIdBox.Text;
                RPCSuiteLog.WriteLogFile("Attended Remote Control connection starting for [" + sessionId + "]");
                Thread connectThread = new Thread(() =>
                {
                    StartConnection(sessionId);
                });
                connectThread.SetApartmentState(ApartmentState.STA);
                connectThread.Start();
                // Only the thread start is awaited, not the connection itself; the cursor override
                // is cleared as soon as the thread is running.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("RPCSuite : InstantAccess : Failed : Exception " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                ErrorText.Visibility = Visibility.Collapsed;
                ErrorText.Text = "Unable to establish Instant CalvaBex Connection";
                ErrorText.Visibility = Visibility.Visible;
                DisableConnect.Visibility = Visibility.Collapsed;
                SessionBtn.Visibility = Visibility.Visible;
                SessionIdBox.IsEnabled = true;
                StartConnectStack.Visibility = Visibility.Collapsed;
                ConnectingMsg.Content = "";
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                SessionIdBox.IsEnabled = true;
                DisableConnect.Visibility = Visibility.Collapsed;
                return;
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Reports whether all three DLLs exist in the product's folder under the 32-bit Program
        /// Files path returned by ProgramFilesx86. Each file found is logged. If any is missing,
        /// the method logs that the DLLs are not ready and returns false. File.Exists also returns
        /// false for a path it cannot access.
        /// </summary>
        public bool IsUDPdllsExists()
        {
            bool ret = false;
            string programFilesX86 = ProgramFilesx86();
            string productname = string.Empty;

            // The install folder is "CalvaBex" only for that product name; any other product looks
            // under "CalvaBex Viewer".
            if ("CalvaBex" == App.ProductName)
                productname = "CalvaBex";
            else
                productname = "CalvaBex Viewer";

            string fileavcodec = programFilesX86 + "\\" + productname + "\\avcodec-59.dll";
            string fileavfilter = programFilesX86 + "\\" + productname + "\\avfilter-8.dll";
            string fileavformat = programFilesX86 + "\\" + productname + "\\avformat-59.dll";

            RPCSuiteLog.WriteLogFile("avcodec-59.dll path  [" + fileavcodec + "]");
            RPCSuiteLog.WriteLogFile("avfilter-8.dll path  [" + fileavfilter + "]");
            RPCSuiteLog.WriteLogFile("avformat-59.dll path [" + fileavformat + "]");

            bool bfileavformat = false;
            bool bfileavfilter = false;
            bool bfileavcodec = false;

            if (File.Exists(fileavcodec))
            {
                bfileavcodec = true;
                RPCSuiteLog.WriteLogFile("avcodec-59.dll copied");
            }

            if (File.Exists(fileavfilter))
            {
                bfileavfilter = true;
                RPCSuiteLog.WriteLogFile("avfilter-8.dll copied");
            }

            if (File.Exists(fileavformat))
            {
                bfileavformat = true;
                RPCSuiteLog.WriteLogFile("avformat-59.dll copied");
            }

            // All three must be present; with two of the three found the result is false.
            if ((bfileavcodec) && (bfileavfilter) && (bfileavformat))
            {
                ret = true;
            }
            else
            {
                RPCSuiteLog.WriteLogFile("RPC :UDP dlls not ready ");
            }

            return ret;
        }
    }
}
