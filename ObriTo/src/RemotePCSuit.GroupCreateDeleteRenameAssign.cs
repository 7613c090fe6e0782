/*
 * Context-menu handlers of the main window for computer groups: they set up the desktop-shortcut
 * submenu, create, delete and rename a group, move computers between groups, and post a group
 * delete to the server. Each click handler first requires IsNetWorkAvailable, then reads
 * AccountStatus and FreeTrailDays from the ini store, and either opens its modal dialog or offers
 * an UpgradeBox instead. While a dialog is open the window is dimmed to 0.30 opacity and set back
 * to 1 after ShowDialog returns. Deletegroup builds a form body and hands it to DeletePostRequest,
 * which reports success with a toast and an ini entry, and turns server error statuses into log
 * entries, a message or a machine-wide logout event. The assign handler gathers the selected
 * computer rows and shows AssignGroup, and MoveComputerBasedOnMacID then moves each chosen
 * machine, reloads the tree and re-expands the groups that were open.
 */
namespace ObriTo
{
    using Microsoft.CSharp.RuntimeBinder;
    using Microsoft.Win32;
    using ObriTo.Properties;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceProcess;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Windows.Markup;

    public partial class RemotePCSuit : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        //T: To manage menu for shortcut
        private MenuItem ShoworHideDesktopShortcutMenu(GroupListDataModel ContextMenuClickedItem, bool bIsDesktopShortcutVisible, bool bIsShortcutCreateVisible, bool bIsShortcutDeleteVisible, 
                                bool bIsShortcutFTCreateVisible, bool bIsShortcutFTDeleteVisible, double dcontextMenuWidth, MenuItem radMenuItem)
        {
            //T:Sets the CreateDesktopShortcutHeader's property as shown in ContextMenuClickedItem Object
            AssigntoRadMenuItem(ref radMenuItem, bIsDesktopShortcutVisible, dcontextMenuWidth);
            // The parent submenu always gets the same fixed header text, and that text is also
            // recorded on the clicked item's ContextMenuShortcutHeader.
            radMenuItem.Header = " Manage Desktop Shortcuts";
            ContextMenuClickedItem.ContextMenuShortcutHeader = " Manage Desktop Shortcuts";
            //T:Sets the CreateAccessShortcutHeader's property as shown in ContextMenuClickedItem Object
            foreach (var child in radMenuItem.Items)
            {
                // Children are matched by their Name. A child that is neither a MenuItem nor a
                // Separator, or a MenuItem with a name not listed below, is left unchanged.
                MenuItem Item = child as MenuItem;
                if (Item != null)
                {
                    // Each of the four shortcut entries gets its own visibility flag and a fixed
                    // width of 215. Its header is taken from the matching property of the clicked
                    // item, so the header shows whatever text that model holds when the menu is
                    // built.
                    switch (Item.Name)
                    {
                        case "ContextMenuRemoteAccessShortcut":
                            AssigntoRadMenuItem(ref Item, bIsShortcutCreateVisible, 215d);
                            Item.Header = ContextMenuClickedItem.ContextMenuAccessShortcutHeader;
                            break;
                        case "ContextMenuDeleteRemoteAccessShortcut":
                            AssigntoRadMenuItem(ref Item, bIsShortcutDeleteVisible, 215d);
                            Item.Header = ContextMenuClickedItem.ContextMenuDeleteAccessShortcutHeader;
                            break;
                        case "ContextMenuFTShortcut":
                            AssigntoRadMenuItem(ref Item, bIsShortcutFTCreateVisible, 215d);
                            Item.Header = ContextMenuClickedItem.ContextMenuFileTransferShortcutHeader;
                            break;
                        case "ContextMenuDeleteFTShortcut":
                            AssigntoRadMenuItem(ref Item, bIsShortcutFTDeleteVisible, 215d);
                            Item.Header = ContextMenuClickedItem.ContextMenuDeleteFileTransferShortcutHeader;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Separator Item1 = child as Separator;
                    if (Item1 != null)
                    {
                        switch (Item1.Name)
                        {
                            case "ShortcutSeparator":
                                // The separator is shown only when at least one file-transfer
                                // entry and at least one remote-access entry are visible. Example:
                                // create=true, delete=false, FT create=false and FT delete=false
                                // gives (false) && (true), so the separator is hidden.
                                if ((bIsShortcutFTCreateVisible || bIsShortcutFTDeleteVisible) && (bIsShortcutDeleteVisible || bIsShortcutCreateVisible))
                                {
                                    AssigntoRadMenuSeparator(ref Item1, true, 215d);
                                }
                                else
                                {
                                    AssigntoRadMenuSeparator(ref Item1, false, 215d);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            // Returns radMenuItem, the variable that AssigntoRadMenuItem received by reference at
            // the start, after all its children are configured.
            return radMenuItem;
        }

        
        //T: To create new group
        private void ContextMenuCreateGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //T: If no Netowrok avilable then return
                if (!IsNetWorkAvailable())
                {
                    // Without a network the handler stops before reading any account state.
                    return;
                }

                //T: Check for sub license expired or Trial days over
                string SubFlag = string.Empty;
                SubFlag = ini.Read("AccountStatus", "General Settings");
                string FreeTrailDays = string.Empty;
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // The gate uses two ini values. When AccountStatus equals "S", the else branch
                // shows the upgrade prompt. For any other status, the group dialog opens only
                // while FreeTrailDays, read from the section named by the stored Username, is
                // anything other than "0"; a value of "0" also leads to the upgrade prompt.
                if (!SubFlag.Equals("S") || string.IsNullOrEmpty(SubFlag))
                {
                    if (!FreeTrailDays.Equals("0"))
                    {
                        string sSelectedName = string.Empty;
                        // CreateGroup receives the current team names from lstGroupNameID, an
                        // empty existing name and this window. The rename handler passes the
                        // current GroupName in the same position.
                        CreateGroup wind = new CreateGroup(lstGroupNameID.Select(x => x.team_name).ToList(), string.Empty, this);
                        if (this == null)
                        {
                            wind.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            // A minimized owner has no visible area to center on, so the dialog is
                            // centered on the screen instead. The dialog is still owned by this
                            // window in both cases.
                            if (WindowState == WindowState.Minimized)
                            {
                                wind.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                wind.Owner = this;
                                this.Opacity = .30;
                            }
                            else
                            {
                                wind.Owner = this;
                                wind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                // The main window is dimmed to 30% while the modal dialog is open.
                                // ShowDialog blocks until the dialog closes, so opacity is set
                                // back to 1 right after it.
                                this.Opacity = .30;
                            }
                        }
                        wind.ShowDialog();
                        this.Opacity = 1;
                        // After the dialog closes, the window is refreshed. Setting Topmost on and
                        // then off brings the window to the front without leaving it pinned above
                        // other windows.
                        Refresh(this);
                        this.Topmost = true;
                        this.Topmost = false;
                    }
                    else
                    {
                        // The upgrade prompt is shown only while bPopupOpned is false. When that
                        // flag is set, the click ends without any window.
                        if (!bPopupOpned)
                        {
                            UpgradeBox UpgBox = new UpgradeBox(this);
                            UpgBox.Owner = this;
                            UpgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = .30;
                            UpgBox.ShowDialog();
                            if (UpgBox != null)
                            {
                                UpgBox.Opacity = 1;
                            }
                            this.Opacity = 1;
                        }

                    }
                }
                else
                {

                    if (!bPopupOpned)
                    {
                        UpgradeBox UpgBox = new UpgradeBox(this);
                        UpgBox.Owner = this;
                        UpgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = .30;
                        UpgBox.ShowDialog();
                        if (UpgBox != null)
                        {
                            UpgBox.Opacity = 1;
                        }
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler, including one raised while a dialog is shown, is
                // logged and not rethrown.
                RPCSuiteLog.WriteLogFile("Exception while Creating group [" + ex.ToString() + "]");
            }
        }

        //T: To delete selected group
        private void ContextMenuDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //T: If no Netowrok avilable then return
                if (!IsNetWorkAvailable())
                {
                    return;
                }

                //T: Check for sub license expired or Trial days over
                string SubFlag = string.Empty;
                SubFlag = ini.Read("AccountStatus", "General Settings");
                string FreeTrailDays = string.Empty;
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Same network and ini gate as the create handler.
                if (!SubFlag.Equals("S") || string.IsNullOrEmpty(SubFlag))
                {
                    if (!FreeTrailDays.Equals("0"))
                    {
                        //T: Display confirmation box
                        DeleteGroupConfirmation Dgcwind = new DeleteGroupConfirmation(GroupName, this);
                        Dgcwind.ShowInTaskbar = false;
                        Dgcwind.Owner = this;
                        Dgcwind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The confirmation dialog is owned by this window, kept out of the taskbar
                        // and centered over it while the main window is dimmed.
                        this.Opacity = .30;
                        // ShowDialog returns null if the dialog closes without a DialogResult.
                        // Then b.Value throws, and the catch below treats that case as not confirmed.
                        bool? b;
                        // bK starts as false, so the delete runs only when the dialog explicitly
                        // returns true.
                        bool bK = false;
                        try
                        {
                            b = Dgcwind.ShowDialog();
                            bK = b.Value;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception while deleting group [" + ex.ToString() + "]");
                            // If showing or reading the confirmation fails, the delete does not go
                            // ahead.
                            bK = false;
                        }
                        //T: If group is removed then delete group and
                        try
                        {
                            // Only the local collection is updated here, through
                            // DeleteGroupFromObsCollection. Any failure in it is swallowed by the
                            // empty catch, so the opacity reset below still runs.
                            if (bK)
                            {
                                DeleteGroupFromObsCollection(GroupName);
                            }
                        }
                        catch (Exception) { }
                        this.Opacity = 1;
                    }
                    else
                    {
                        // The override cursor is set back to the arrow before the upgrade prompt,
                        // so no cursor override in effect stays over the dialog.
                        Mouse.OverrideCursor = Cursors.Arrow;
                        if (!bPopupOpned)
                        {
                            UpgradeBox UpgBox = new UpgradeBox(this);
                            UpgBox.Owner = this;
                            UpgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = .30;
                            UpgBox.ShowDialog();
                            if (UpgBox != null)
                            {
                                UpgBox.Opacity = 1;
                            }
                            this.Opacity = 1;
                        }

                    }
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (!bPopupOpned)
                    {
                        UpgradeBox UpgBox = new UpgradeBox(this);
                        UpgBox.Owner = this;
                        UpgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = .30;
                        UpgBox.ShowDialog();
                        if (UpgBox != null)
                        {
                            UpgBox.Opacity = 1;
                        }
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while Deleting group [" + ex.ToString() + "]");
            }
        }

        //T:Delete group web api
        public void Deletegroup(string Groupname)
        {
            // Endpoint that deletes a group on the server. The request itself is sent by
            // DeletePostRequest.
            string url = "https://web1.service.example/rpcnew/api/v1/computer/deleteGroup";
            string username = ini.Read("Username", "DesktopIconClick");
            // The personal token is stored under the current username's key in the AT section. The
            // viewer token has a fixed key in the same section.
            string PAT = ini.Read(username, "AT");
            string vAT = ini.Read("ViewerAT", "AT");
            string sPostData = string.Empty;
            // Builds an application/x-www-form-urlencoded body with three fields: token,
            // proxy_topic and group_name. Each name and value is URL-encoded, so separators inside
            // a value cannot split fields. Example: the group name "R&D Team" is sent as
            // group_name=R%26D+Team.
            sPostData += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(vAT) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(PAT) + "&" + HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(Groupname);
            // Deletegroup returns nothing. The outcome is reported only through the toast,
            // message, ini write and log entries in DeletePostRequest.
            DeletePostRequest(url, sPostData, Groupname);
        }

        //T: GroupManagement changing - functions _2
        /// <summary>
        /// To post the delete request to server after loggin in.
        /// </summary>
        private void DeletePostRequest(string url, string postData, string Groupname)
        {
            // 12000 ms, or 12 seconds, used only for request.Timeout. That timeout bounds both
            // obtaining the request stream and waiting for the response.
            int nReadWriteTimeOut = 12000;
            string response = string.Empty;
            ServerCommunicator ServerCom = new ServerCommunicator();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = nReadWriteTimeOut;
            request.Method = "POST";
            // The request's default proxy is kept and given credentials from
            // Utilities.GetProxyCredentials. If a local proxy is detected, PopulateLocalProxy then
            // configures the request with that proxy's host and port.
            IWebProxy proxy = request.Proxy;
            string ProxyUsername = string.Empty, ProxyPass = string.Empty;
            Utilities.GetProxyCredentials(ref ProxyUsername, ref ProxyPass);
            RPCSuiteLog.WriteLogFile("Proxy : Addgroup  : UserName = " + ProxyUsername);
            proxy.Credentials = new NetworkCredential(ProxyUsername, ProxyPass);
            request.Proxy = proxy;
            if (ServerCom.CheckIfThereIsLocalProxy(ref ServerCom.m_proxyName, ref ServerCom.m_proxyPort, ref ServerCom.m_proxyUsername, ref ServerCom.m_proxyPwd))
            {
                ServerCom.PopulateLocalProxy(ref request, ServerCom.m_proxyName, ServerCom.m_proxyPort);
            }

            // ASCII is enough here because the body is entirely URL-encoded, and UrlEncode turns
            // every non-ASCII character into percent-escaped bytes.
            byte[] bytes = Encoding.ASCII.GetBytes(postData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;
            // Opening and writing the request stream happen before the try. A connection failure
            // or timeout at this stage is therefore not handled in this method and propagates to
            // the caller.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();
            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                // Encoding.Default is the system's ANSI code page, and it is used to decode the
                // response body.
                StreamReader streamReader = new StreamReader(responseStream, Encoding.Default);
                response = streamReader.ReadToEnd();
                streamReader.Close();
                responseStream.Close();
                httpWebResponse.Close();

                // An empty body is ignored: nothing is shown, stored or removed.
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        string errorMessageReceived = string.Empty;
                        string sStatus = string.Empty;
                        JavaScriptSerializer javaScriptSerializer;
                        javaScriptSerializer = new JavaScriptSerializer();
                        javaScriptSerializer.MaxJsonLength = Int32.MaxValue;
                        // DeserializeObject yields a Dictionary<string, object> for a JSON object.
                        // A top-level array or a plain value makes the dictionary access below
                        // throw, and the empty catch then drops the response without any message.
                        ICollection data1 = javaScriptSerializer.DeserializeObject(response) as ICollection;
                        object s1 = new object();
                        // The typed MainObject parse runs only when a status key exists. Success
                        // requires both status "OK" and code 200; any other combination leaves the
                        // lists and the ini untouched.
                        if (((Dictionary<string, object>)data1).TryGetValue("status", out s1))
                        {
                            MainObject Data = javaScriptSerializer.Deserialize<MainObject>(response);
                            if ((Data.status == "OK") && (Data.code == 200))
                            {
                                // The response must contain message.group_info. If it does not,
                                // this property access throws and the empty catch skips the ini
                                // write, the toast and the list removal.
                                GroupNameID Temp = new GroupNameID();
                                Temp.team_id = Data.message.group_info.team_id;
                                Temp.team_name = Data.message.group_info.team_name;
                                Temp.team_user = Data.message.group_info.team_user;
                                Temp.team_computer = Data.message.group_info.team_computer;
                                var grpnameid = lstGroupNameID.Where(x => x.team_name == Groupname).ToList();

                                string sGroupName = string.Empty;
                                sGroupName = HttpUtility.UrlEncode(Groupname);
                                // The deleted name is stored URL-encoded as the "Old Group Name"
                                // entry of the Group Name section. A toast with code "3" is then
                                // shown for that group.
                                this.ini.Write("Old Group Name", sGroupName, "Group Name");
                                ShowGroupCreateToastMessage("3", Groupname,"");
                               
                                // The name is removed from GroupNamesList only when the list
                                // contains it.
                                if (GroupNamesList.Contains(Groupname))
                                    GroupNamesList.Remove(Groupname);
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (WebException ex)
            {
                RPCSuiteLog.WriteLogFile("web Ex @ DPR [" + ex.ToString() + "]");
                try
                {
                    // When the failure carries no HTTP response, as with a timeout or a
                    // name-resolution failure, ex.Response is null. The resulting exception is
                    // caught and logged by the outer catch.
                    using (System.IO.Stream errorResponse = ex.Response.GetResponseStream())
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(errorResponse))
                        {
                            string sStatus = string.Empty;
                            string errorDesc = string.Empty;
                            try
                            {
                                // The error body is read as a JSON object with a status field and
                                // an errors array. The description of the first error, or null
                                // when the array is empty, is kept for the switch below.
                                string strResponse = reader.ReadToEnd();
                                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                                ICollection data1 = javaScriptSerializer.DeserializeObject(strResponse) as ICollection;
                                object s1 = new object();
                                if (((Dictionary<string, object>)data1).TryGetValue("status", out s1))
                                {
                                    sStatus = s1.ToString();
                                    Login2FAuthentication.RootObject Data = javaScriptSerializer.Deserialize<Login2FAuthentication.RootObject>(strResponse);
                                    //T: To save error description
                                    errorDesc = Data.errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception e)
                            {
                                RPCSuiteLog.WriteLogFile("Deletegroup : Exception at WebException(Suite) " + e);
                            }

                            // sStatus stays empty when parsing failed, so control reaches the
                            // default branch, which only logs.
                            switch (sStatus)
                            {
                                case "FORBIDDEN":
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : " + errorDesc);
                                    // An "ip blocked" description, compared in lower case,
                                    // triggers the logout event unless the machine is in the
                                    // configured service state checked below.
                                    if (errorDesc.ToLower() == "ip blocked")
                                    {
                                        string StartType = ini.Read("ServiceType", "General Settings").Trim();
                                        string ServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
                                        // ServiceType "2" or "3" together with ServiceStarted "1"
                                        // is treated as the configured state. The inner break
                                        // leaves the switch, so no logout event is raised.
                                        if (StartType == "2" || StartType == "3")
                                        {
                                            if (ServiceStarted == "1")
                                            {
                                                RPCSuiteLog.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - MUI-DPR");
                                                response = string.Empty;
                                                break;
                                            }
                                        }
                                        // Opens or creates the machine-wide manual-reset event
                                        // named Global\Logoutforipblocked and signals it. Because
                                        // it is manual-reset, it stays signaled for every waiter,
                                        // in this or another process, until something resets it.
                                        EventWaitHandle IpblockedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Logoutforipblocked");

                                        IpblockedEvent.Set();
                                        RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ DPR");
                                    }
                                    response = string.Empty;
                                    break;
                                case "BAD_REQUEST":
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : " + errorDesc);
                                    response = string.Empty;
                                    // The server text "Group does not exist" is replaced with a
                                    // localized message built from String_Group, the group name
                                    // and String_HasBeenDeleted. Any other description is shown
                                    // unchanged.
                                    if (errorDesc == "Group does not exist")
                                    {
                                        errorDesc = ObriTo.Properties.strings.String_Group + Groupname + ObriTo.Properties.strings.String_HasBeenDeleted;
                                    }
                                    DisplayGeneralMessage(errorDesc, true);
                                    break;
                                // UNAUTHORIZED is only logged, and no message is shown.
                                case "UNAUTHORIZED":
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : " + errorDesc);
                                    response = string.Empty;
                                    break;
                                default:
                                    RPCSuiteLog.WriteLogFile("Deletegroup : HttpWebResponseHandler Suite : Unknown");
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("Exception while Deletegroup group: " + e.ToString());
                }
            }

        }

  
        //T: To rename the group selected
        private void ContextMenuRenameGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //T: If no Netowrok avilable then return
                if (!IsNetWorkAvailable())
                {
                    return;
                }

                //T: Check for sub license expired or Trial days over
                string SubFlag = string.Empty;
                SubFlag = ini.Read("AccountStatus", "General Settings");
                string FreeTrailDays = string.Empty;
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Same network and ini gate as the create and delete handlers.
                if (!SubFlag.Equals("S") || string.IsNullOrEmpty(SubFlag))
                {
                    if (!FreeTrailDays.Equals("0"))
                    {
                        // EditContextMenuClickedGroup runs before the dialog is built. The dialog
                        // then receives the current GroupName as the name being edited, together
                        // with all existing team names.
                        EditContextMenuClickedGroup();
                        CreateGroup wind = new CreateGroup(lstGroupNameID.Select(x => x.team_name).ToList(), GroupName, this);
                        if (this == null)
                        {
                            wind.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            if (WindowState == WindowState.Minimized)
                            {
                                wind.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                wind.Owner = this;
                                this.Opacity = .30;
                            }
                            else
                            {
                                wind.Owner = this;
                                wind.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                this.Opacity = .30;
                            }
                        }
                        wind.ShowDialog();
                        string sName = wind.strNewGroupName;
                        this.Opacity = 1;
                        // The Topmost toggle again brings the window to the front without pinning
                        // it. Unlike the create handler, no Refresh call follows the dialog here.
                        this.Topmost = true;
                        this.Topmost = false;
                    }
                    else
                    {
                        // This handler keeps the prompt in the upgradeBox field and, unlike the
                        // create and delete handlers, shows it without checking bPopupOpned.
                        upgradeBox = new UpgradeBox(this);
                        upgradeBox.Owner = this;
                        upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = .30;
                        upgradeBox.ShowDialog();
                        if (upgradeBox != null)
                        {
                            upgradeBox.Opacity = 1;
                        }
                        this.Opacity = 1;
                    }
                }
                else
                {

                    upgradeBox = new UpgradeBox(this);
                    upgradeBox.Owner = this;
                    upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = .30;
                    upgradeBox.ShowDialog();
                    if (upgradeBox != null)
                    {
                        upgradeBox.Opacity = 1;
                    }
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while Rename group [" + ex.ToString() + "]");
            }
        }

        //To suppress the scrolling of Datagrid by righ click of mouse 
        private void HostListView_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the tunneling preview event as handled stops the matching bubbling
            // right-button event from reaching handlers that skip handled events, so the grid's
            // own right-click handling does not run.
            e.Handled = true;
        }

        //T: To assign group
        private void ContextMenuAssignGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //T: If no Netowrok avilable then return
                if (!IsNetWorkAvailable())
                {
                    return;
                }

                //T: Check for sub license expired or Trial days over
                string SubFlag = string.Empty;
                SubFlag = ini.Read("AccountStatus", "General Settings");
                string FreeTrailDays = string.Empty;
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Same network and ini gate as the other group handlers.
                if (!SubFlag.Equals("S") || string.IsNullOrEmpty(SubFlag))
                {
                    if (!FreeTrailDays.Equals("0"))
                    {
                        //T: If no internet then display information
                        if (!bInternet)
                        {
                            // Besides IsNetWorkAvailable, this handler also requires the bInternet
                            // flag, and it shows a message and marks the event handled when the
                            // flag is false.
                            DisplayGeneralMessage("No network. Please check your connection.", true);
                            e.Handled = true;
                            return;
                        }
                        //to gather the selected computer and those computers are added to a list - SelectedNodes
                        bool bIsParentSelected = false;
                        // Selected children of every group in the tree are appended to the
                        // SelectedNodes field. This method does not clear that field before
                        // appending.
                        Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                        {
                            x.Children.Where(y => y.IsSelected).ToList().ForEach(z =>
                            {
                                SelectedNodes.Add(z);
                            });
                        });
                        // Only non-null computer rows, not group rows, are kept for the dialog.
                        List<GroupListDataModel> lstSelectednodes = SelectedNodes?.Where(x => x != null && !x.IsGroup).ToList();
                        // When no computer is selected, a right-clicked computer row becomes the
                        // single item to move. Example: with nothing selected, a right-click on a
                        // host gives a one-item list and sets bIsParentSelected to true.
                        if (lstSelectednodes.Count == 0 && ContextMenuClickedItem != null && ContextMenuClickedItem.IsGroup == false)
                        {
                            lstSelectednodes.Add(ContextMenuClickedItem);
                            bIsParentSelected = true;
                        }

                        // The handler stops without showing anything when there is neither a
                        // selection nor a right-clicked computer.
                        if (!((SelectedNodes?.Count > 0) || bIsParentSelected))
                        {
                            return;
                        }

                        AssignGroup Assgn = null;
                        // Both branches pass the group list and the filtered computer rows. In the
                        // fallback case, the list holds just the clicked item.
                        if (!bIsParentSelected)
                        {
                            Assgn = new AssignGroup(lstGroupNameID.ToList(), SelectedNodes?.Where(x => x != null && !x.IsGroup).ToList());
                        }
                        else
                        {
                            Assgn = new AssignGroup(lstGroupNameID.ToList(), lstSelectednodes);
                        }
                        if (this == null)
                        {
                            Assgn.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            if (WindowState == WindowState.Minimized)
                            {
                                Assgn.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                Assgn.Owner = this;
                                this.Opacity = .30;
                            }
                            else
                            {
                                Assgn.Owner = this;
                                Assgn.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                this.Opacity = .30;
                            }
                        }

                        // Only a DialogResult of true leads to a move. A result of false, or null
                        // when the window is closed, does nothing.
                        var bResult = Assgn.ShowDialog();
                        this.Opacity = 1;
                        if (bResult == true)
                        {
                            string NewlySelectedGroup = Assgn.NewlySelectedGroup;
                            List<string> MoveMacIds = Assgn.MoveMacIds;
                            // A move needs both a target group name and at least one machine ID
                            // chosen in the dialog.
                            if (!string.IsNullOrEmpty(NewlySelectedGroup) && MoveMacIds.Count > 0)
                                MoveComputerBasedOnMacID(NewlySelectedGroup, MoveMacIds);
                        }
                    }
                    else
                    {

                        try
                        {
                            upgradeBox = new UpgradeBox(this);
                            upgradeBox.Owner = this;
                            upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = .30;
                            upgradeBox.ShowDialog();
                            if (upgradeBox != null)
                            {
                                upgradeBox.Opacity = 1;
                            }
                            this.Opacity = 1;
                        }
                        catch (Exception Ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ AssignGroup Click showing UpgradeBox [" + Ex.ToString() + "]");
                        }
                    }
                }
                else
                {
                    try
                    {
                        upgradeBox = new UpgradeBox(this);
                        upgradeBox.Owner = this;
                        upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = .30;
                        upgradeBox.ShowDialog();
                        if (upgradeBox != null)
                        {
                            upgradeBox.Opacity = 1;
                        }
                        this.Opacity = 1;
                    }
                    catch (Exception Ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ AssignGroup Click showing UpgradeBox [" + Ex.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ContextmenuAssignGroup [" + ex.ToString() + "]");
            }
        }

        private void MoveComputerBasedOnMacID(string NewlySelectedGroup, List<string> MoveMacIds)
        {
            List<GroupListDataModel> lstExpandedList = new List<GroupListDataModel>();
            //Get the group which was expanded already
            lstExpandedList = Ent_ObsColGrpHostListData.ToList().Where(x => x.IsExpanded).ToList();
            MoveMacIds.ForEach(macid =>
            {
                // Empty IDs are skipped.
                if (!string.IsNullOrEmpty(macid))
                {
                    GroupListDataModel HostMachine = null;
                    // Looks up the host row by MachineID in CompleteHostList. When several rows
                    // match, the ForEach leaves the last one in HostMachine.
                    CompleteHostList.Where(x => x.MachineID == macid).ToList().ForEach(y =>
                    {
                        HostMachine = y;
                    });

                    if (HostMachine != null)
                    {
                        string GroupID = string.Empty;
                        // The localized DEFAULT name maps to the group ID "-1". Any other name is
                        // resolved through lstGroupNameID, taking the last team with that name.
                        if (NewlySelectedGroup == Properties.strings.DEFAULT) { GroupID = "-1"; }
                        else
                        {
                            GroupNameID MatchGroupName = null;
                            lstGroupNameID.Where(x => x.team_name == NewlySelectedGroup).ToList().ForEach(y =>
                            {
                                MatchGroupName = y;
                            });
                            if (MatchGroupName != null)
                            {
                                GroupID = MatchGroupName.team_id;
                            }
                        }
                        // When the name matches no known team, GroupID stays empty and this
                        // machine is skipped without a message. Otherwise UpdateMoveComputerList
                        // receives the host, the target name, the target ID and the host's current
                        // group_info.
                        if (!string.IsNullOrEmpty(GroupID))
                        {
                            UpdateMoveComputerList(HostMachine, NewlySelectedGroup, GroupID, HostMachine.group_info);
                        }
                    }
                }
            });
            // Dispatcher.Invoke runs the cursor reset on the UI thread and waits for it to finish.
            // The null-conditional calls skip the reset when there is no current Application.
            Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            })
            );
            // Reloads groups and machines, with all three flags false, before the expanded state
            // is restored.
            QueryGroupsAndMachinces(false, false, false);
            // Groups are matched by CurrentGroupName rather than by reference, so any row carrying
            // a previously expanded name is expanded again. Example: if Sales and Ops were open
            // before the move, every row named Sales or Ops is set to expanded.
            lstExpandedList.ForEach(x =>
            {
                Ent_ObsColGrpHostListData.ToList().Where(a => a.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(y =>
                {
                    y.IsExpanded = true;
                });
                ;
            });
        }

    }
}
