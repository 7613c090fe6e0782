/*
 * Applies one incremental host update, received as JSON, to the host list, and opens backup links
 * through the shell. ExecuteIncRefresh parses the payload and takes the first entry of
 * host_details. When the broker's user does not match the signed-in account, it drops that entry
 * and may restart the web socket; otherwise it fills a new GroupListDataModel from it. The row is
 * built one way when the host's machine_id equals this computer's ID and another way for every
 * other host, with status "1", "2" or "0" choosing icons, panels and named events. Settings come
 * from the shared ini object throughout, and the finished row is handed on the application
 * dispatcher to UpdateEntAndClonedList and then EditContextMenuClickedItem.
 */
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Management;
using System.IO.Compression;
using System.ServiceProcess;
using System.Security.Principal;
using System.Runtime.Remoting.Contexts;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static ObriTo.Common.CommonUtilityFunctions;
using Newtonsoft.Json;
using ObriTo.Properties;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Web;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using Color = System.Drawing.Color;
using ListBox = System.Windows.Controls.ListBox;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using Microsoft.Web.WebView2.Wpf;
using Path = System.IO.Path;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Only the feedback notice and the list update are marshalled to a dispatcher; the rest
        /// runs on the calling thread. Every failure ends in the log: inner catches log or swallow
        /// a single step, the fill catch returns, and the outer catch records only the message
        /// text. Nothing is returned, so a dropped update shows up only in the log.
        /// </summary>
        public void ExecuteIncRefresh(string json)
        {
            try
            {
                // Both flags are cleared before any parsing. An update that returns early or fails
                // therefore leaves Windows login disallowed, and only the self-computer branches
                // for status "1" and "2" set bAllowWindowsLogin back to true.
                App.AWLAllowed = string.Empty;
                App.bAllowWindowsLogin = false;
                // This is set before any check and is never reset in this method, so it stays true
                // even when one of the early returns below drops the update.
                HandleRequestToBringIntoView = true;
                Dictionary<string, string> results;
                ReadHostDescriptionsXML(out results);
                string UserNm = "";
                IniFileForUnicode iniUC = new IniFileForUnicode("HostDesc.ini");
                string LastUserName = iniUC.ReadUnicodeData("Host Description", "RegSettings").Trim();
                UserNm = LastUserName = ini.Read("Username", "DesktopIconClick");


                // Parent_pt is read from the section named after the current username. When it is
                // non-empty and differs from requested_user, the update counts as shared by
                // another account (isSharedBy), which exempts it from the user-mismatch rejection
                // below.
                string ParentPTKey = ini.Read("Parent_pt", LastUserName);
                string ComputerID = string.Empty;
                // A configured ID in General Settings takes priority, and the MAC-based value is
                // used only when that ID is blank after trimming. This is the value machine_id
                // must equal for the host to be drawn as this computer.
                if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
                {
                    ComputerID = GetMACAddress(ComputerID);
                }
                else
                {
                    ComputerID = ini.Read("ID", "General Settings").Trim();
                }

                // MaxJsonLength is raised to int.MaxValue so that a large host payload is not
                // rejected by the serializer's default length limit.
                JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                // The parsed result is discarded. The call only makes a malformed payload throw
                // here, so the outer catch logs it before any row is built.
                serializer.DeserializeObject(json);
                bool isSharedBy = false;
                ExecuteIncRefreshJsonData ExecuteIncRefreshJsonData1 = null;
                var HostMachine = new GroupListDataModel();
                try
                {
                    if (!string.IsNullOrEmpty(json))
                    {
                        // Newtonsoft does the binding to ExecuteIncRefreshJsonData. Only
                        // requested_user and host_details are used afterwards, and of the hosts
                        // only the first one.
                        ExecuteIncRefreshJsonData1 = JsonConvert.DeserializeObject<ExecuteIncRefreshJsonData>(json);
                        if (ExecuteIncRefreshJsonData1 != null)
                        {
                            List<ExecuteIncRefreshJson> lj = new List<ExecuteIncRefreshJson>();
                            lj = ExecuteIncRefreshJsonData1.host_details;
                            string RequestedUserName = ExecuteIncRefreshJsonData1.requested_user;


                            try
                            {
                                // A blank requested_user or an empty host list ends the method
                                // with no list update. A null host_details makes lj.Count throw
                                // here; the catch below only logs it, and the next lj.Count then
                                // throws into the fill catch, which returns.
                                if (string.IsNullOrWhiteSpace(RequestedUserName) || string.IsNullOrEmpty(RequestedUserName) || lj.Count == 0)
                                {
                                    RPCSuiteLog.WriteLogFile($"requested user null");
                                    return;
                                }
                            }
                            catch (Exception Ex)
                            {
                                RPCSuiteLog.WriteLogFile($"E @ requested user check [{Ex.ToString()}]");
                            }

                            // string.Compare is case-sensitive, so a requested_user of "UserA"
                            // against a Parent_pt of "usera" still marks the update as shared.
                            if (!string.IsNullOrEmpty(ParentPTKey) && string.Compare(RequestedUserName.Trim(), ParentPTKey.Trim()) != 0)
                            {
                                isSharedBy = true;
                            }


                            // RPCSettings.ini is read through a separate handle. The username
                            // found under DesktopIconClick names the key whose value in the AT
                            // section becomes OrgUsername, the name that requested_user is checked
                            // against below.
                            IniFile ini1 = new IniFile("RPCSettings.ini");
                            var UsernameKey = ini1?.Read("Username", "DesktopIconClick");
                            var OrgUsername = ini1?.Read(UsernameKey, "AT");
                            ExecuteIncRefreshJson LocalExecuteOnj = null;
                            var LoggedInID = string.Empty;

                            if (lj.Count > 0)
                            {
                                // Only the first host is processed. Its flag9 is kept in
                                // LoggedInID because a value of "1" lets a mismatched user through
                                // the check below.
                                LocalExecuteOnj = lj.FirstOrDefault();
                                LoggedInID = LocalExecuteOnj.flag9;
                            }

                            // For user and super-admin logins, an update is rejected when it is
                            // not shared, names a different user than OrgUsername, and has flag9
                            // other than "1". Example: requested_user "userA", OrgUsername "userB"
                            // and flag9 "0" log the mismatch and return without touching the list.
                            if (App.IsUser || App.IsSuperAdmin)
                            {
                                if (!isSharedBy && (string.Compare(RequestedUserName.Trim(), OrgUsername.Trim()) != 0 ) && (LoggedInID != "1"))
                                {
                                    RPCSuiteLog.WriteLogFile($"Logged in user and broker response user different - Inc refresh [{RequestedUserName.Trim()}][{OrgUsername.Trim()}]");

                                    // The socket is restarted only while the full list holds fewer
                                    // than 1000 hosts. With 1000 or more, the update is still
                                    // dropped by the return below, just without a restart.
                                    if (CompleteHostList.Count < 1000)
                                    {
                                        try
                                        {
                                            // An older restart thread that is still alive is
                                            // aborted before a new one is created. The new thread
                                            // runs RestartWebSocket(false) in an STA apartment,
                                            // and a failure to start it is only logged.
                                            if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                                            {
                                                RestartWebSocketThread.Abort();
                                            }

                                            RestartWebSocketThread = new Thread(() => RestartWebSocket(false));
                                            RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                                            RestartWebSocketThread.Start();
                                        }
                                        catch (Exception Ex)
                                        {
                                            RPCSuiteLog.WriteLogFile($"Exception @ DorefreshIncremental[{Ex.ToString()}]");
                                        }

                                    }

                                    return;
                                }
                            }

                            if (LocalExecuteOnj != null)
                            {
                                bool ServiceStarted = false;
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        ServiceStarted = true;
                                    }
                                }

                                bool SelfMachineCheckFlag = UserNm.Trim() == LastUserName.Trim();
                                var IDCheckForFlag = false;
                                // IDCheckForFlag is computed only when App.ProductName equals the
                                // product string tested here. For any other product it stays
                                // false, and the host is always filled by the other-computer
                                // branch of the ID check.
                                if ("RemotePC" == App.ProductName)
                                {
                                    IDCheckForFlag = ComputerID.Trim() == LocalExecuteOnj.machine_id;
                                }

                                // When this flag is false, neither row branch runs, and
                                // HostMachine only gets Flag7 and the backup-button visibility set
                                // below.
                                if (SelfMachineCheckFlag)
                                {
                                    // The host is this computer, so its reported status is first
                                    // overridden from local service settings and the row is then
                                    // built from the result.
                                    if (IDCheckForFlag)
                                    {
                                        RPCSuiteLog.WriteLogFile("SST : EIR" + LocalExecuteOnj.host_status);
                                        // With ServiceType "2" or "3" and ServiceStarted "1", a
                                        // reported "0" becomes "1" while "1" and "2" stay as sent.
                                        // Otherwise the status becomes "0". Example: ServiceType
                                        // "3", ServiceStarted "0" and a reported "2" give "0", so
                                        // the offline branch runs.
                                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                        {
                                            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                            {
                                                if (LocalExecuteOnj.host_status == "0")
                                                {
                                                    RPCSuiteLog.WriteLogFile("EIR : Since Machine is configured, but we received as offline, so we are showing machine online forcefully");
                                                    LocalExecuteOnj.host_status = "1";
                                                }
                                            }
                                            else
                                            {
                                                LocalExecuteOnj.host_status = "0";
                                                RPCSuiteLog.WriteLogFile("EIR : Since Machine is not configured, so showing self machine offline");
                                            }

                                        }
                                        else
                                        {
                                            LocalExecuteOnj.host_status = "0";
                                            RPCSuiteLog.WriteLogFile("EIR : Since Machine is not configured, so showing self machine offline");
                                        }

                                        // The status is logged before and after the override, so
                                        // the log shows both the broker's value and the value the
                                        // row is built from.
                                        RPCSuiteLog.WriteLogFile("SST : EIR" + LocalExecuteOnj.host_status);
                                        // Sound and rename support come from the viewer's checks
                                        // on iversion and ihost_os. The self row sets them for
                                        // every status, while other hosts get them only when
                                        // online or in session.
                                        HostMachine.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                        HostMachine.HostVersion = LocalExecuteOnj.version;
                                        HostMachine.UserTopic = LocalExecuteOnj.username;
                                        HostMachine.AllowRename = m_rpcViewer.CheckForRenameSupport(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                        HostMachine.MachineName = LocalExecuteOnj.host_name;
                                        HostMachine.Flag5 = LocalExecuteOnj.flag5;
                                        HostMachine.Flag6 = LocalExecuteOnj.flag6;
                                        HostMachine.Flag8 = LocalExecuteOnj.flag8;
                                        HostMachine.Flag9 = LocalExecuteOnj.flag9;
                                        HostMachine.Flag12 = LocalExecuteOnj.flag12;
                                        HostMachine.HostOSDetail = LocalExecuteOnj.host_os_version;
                                        HostMachine.AllowPasswordChange = LocalExecuteOnj.flag1;
                                        HostMachine.Comments = LocalExecuteOnj.comments;
                                        HostMachine.AllowWindowsLogin = LocalExecuteOnj.flag3;
                                        // An empty group_info is stored as "-1". For IsUser
                                        // logins, group_info may later become "-2" for hosts that
                                        // are not this computer and whose context menu is hidden.
                                        if (string.IsNullOrEmpty(LocalExecuteOnj.group_info))
                                        {
                                            HostMachine.group_info = "-1";
                                        }
                                        else
                                        {
                                            HostMachine.group_info = LocalExecuteOnj.group_info;
                                        }


                                        HostMachine.HostPublicIP = LocalExecuteOnj.flag2;
                                        HostMachine.MachineEthernetID = LocalExecuteOnj.flag4;
                                        HostMachine.RemotedataStatus = LocalExecuteOnj.remotedata_status;
                                        HostMachine.MachineID = LocalExecuteOnj.machine_id;
                                        HostMachine.MachineOS = LocalExecuteOnj.ihost_os;
                                        HostMachine.HostIPAddress = LocalExecuteOnj.host_ip;
                                        HostMachine.BlockMessage = LocalExecuteOnj.block;
                                        // The start and end times of the last viewer session are
                                        // formatted for display, and HostRecentAccessTime uses a
                                        // separate format derived from the same start time.
                                        HostMachine.HostLastAccessStartTime = GetFormattedDateTime(LocalExecuteOnj.viewer_last_session_time);
                                        HostMachine.HostLastAccessEndTime = GetFormattedDateTime(LocalExecuteOnj.viewer_session_close_time);
                                        HostMachine.HostRecentAccessTime = GetDateFormateForHRATime(LocalExecuteOnj.viewer_last_session_time);
                                        HostMachine.HostProxyAddress = LocalExecuteOnj.proxy;
                                        HostMachine.ShowShareLabel = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info);
                                        // The self row always keeps its context menu, so the "-2"
                                        // regrouping near the end never applies to it.
                                        HostMachine.SharedByHideContextMenu = Visibility.Visible;
                                        HostMachine.GridBgColour = "#FFFFFF";
                                        // MachineType 5 hides ShowFTButton. For any other type the
                                        // property keeps the model's default on the self row.
                                        if (LocalExecuteOnj.MachineType == 5)
                                        {
                                            HostMachine.ShowFTButton = Visibility.Hidden;
                                        }

                                        if (LocalExecuteOnj.host_status == "1")
                                        {
                                            // A CheckForShareComputer result of 0 selects the
                                            // shared-machine icon set, and any other value selects
                                            // the normal set. The second argument is 1 in this
                                            // online branch, 2 in the in-session branch and 3 in
                                            // the offline branches.
                                            HostMachine.MachineIcon = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info) == 0 ? GetShareMachineIcon(LocalExecuteOnj.MachineType, 1) : GetMachineIcon(LocalExecuteOnj.MachineType, 1);
                                            HostMachine.IsOnline = true;
                                            HostMachine.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                            HostMachine.MachineStatus = 1;
                                            HostMachine.ShowArrowIcon = Visibility.Collapsed;

                                            // In the self row's online layout, the status text is
                                            // stored but collapsed, and the name margin is pulled
                                            // up by 20 to fit the 32-high self grid.
                                            HostMachine.ConnectionStatus = "You’re on this computer!";
                                            HostMachine.ConnectionStatusColor = Blue;
                                            HostMachine.SelfComputerGridHeight = 32;
                                            HostMachine.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                            HostMachine.ShowConnectionStatus = Visibility.Collapsed;
                                            HostMachine.SelfComputer = Visibility.Visible;
                                            HostMachine.MachineName = LocalExecuteOnj.host_name;
                                            App.bAllowWindowsLogin = true;

                                            RPCSuiteLog.WriteLogFile("Self Computer Online");
                                            // The self key button is shown only when flag1 is "1"
                                            // and either the login is not IsUser or IsFreeUser()
                                            // is false. It is then collapsed again for the listed
                                            // plans. For an IsUser login on a free account,
                                            // ShowSelfKeyButton keeps the model's default.
                                            if (LocalExecuteOnj.flag1 == "1")
                                            {
                                                if (!App.IsUser || !IsFreeUser())
                                                {
                                                    HostMachine.ShowSelfKeyButton = Visibility.Visible;
                                                    var NewUserName = ini.Read("Username", "DesktopIconClick");
                                                    var PlanDesc = ini.Read("plan_desc", NewUserName);
                                                    // Plan matching goes through ToLower, so "Team" or
                                                    // "SOHO" in plan_desc also collapse the button.
                                                    if (PlanDesc.ToLower() == "team" || PlanDesc.ToLower() == "consumer/soho" || PlanDesc.ToLower() == "consumer" || PlanDesc.ToLower() == "soho")
                                                    {
                                                        HostMachine.ShowSelfKeyButton = Visibility.Collapsed;
                                                    }
                                                }
                                                
                                            }
                                            else
                                            {
                                                HostMachine.ShowSelfKeyButton = Visibility.Collapsed;
                                            }

                                            
                                            try
                                            {
                                                RPCSuiteLog.WriteLogFile("Self Computer - DorefreshForIncremental");
                                                // The tray icon follows the same rule as the status
                                                // override above: it gets 1 only when ServiceType is
                                                // "2" or "3" and ServiceStarted is "1", and 0
                                                // otherwise. A missing notifyIcon is only logged.
                                                if (notifyIcon != null)
                                                {
                                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                                                        ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                    {
                                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                        {

                                                            notifyIcon.UpdateNotifyIcon(1);
                                                        }
                                                        else
                                                        {
                                                            notifyIcon.UpdateNotifyIcon(0);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        notifyIcon.UpdateNotifyIcon(0);
                                                    }
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("Self Computer (notifyIcon != null) - DorefreshForIncremental");
                                                }
                                                // Sticky-note editing is stopped whenever the self
                                                // computer comes through as online. Failures in this
                                                // block are logged and do not stop the row update.
                                                if (stickyNote != null)
                                                    stickyNote.StopEditing();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile($"Exception in - DorefreshForIncremental [{ex.ToString()}]");
                                            }
                                        }
                                        else if (LocalExecuteOnj.host_status == "2")
                                        {
                                            // Status "2" means this computer is in a session. The
                                            // row is marked as not online, and the connected
                                            // viewers are read back from the multiple_conn section
                                            // of the settings file.
                                            HostMachine.MachineIcon = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info) == 0 ? GetShareMachineIcon(LocalExecuteOnj.MachineType, 2) : GetMachineIcon(LocalExecuteOnj.MachineType, 2);
                                            HostMachine.IsOnline = false;
                                            HostMachine.MachineStatus = 2;
                                            HostMachine.ConnectionStatus = "You’re on this computer!";
                                            HostMachine.ConnectionStatusColor = Blue;
                                            HostMachine.MachineNameMargin = new Thickness(64, 0, 0, 0);
                                            HostMachine.ShowConnectionStatus = Visibility.Collapsed;
                                            HostMachine.SelfComputer = Visibility.Visible;
                                            HostMachine.MachineName = LocalExecuteOnj.host_name;
                                            RPCSuiteLog.WriteLogFile("Self Computer InSession");
                                            if ("RemotePC" == App.ProductName)
                                            {
                                                try
                                                {
                                                    // The extra logging of count and machine_list
                                                    // happens only when EnableM2OLogs is "1".
                                                    if (ini.Read("EnableM2OLogs", "General Settings") == "1")
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Connected Viewer Count15: " + ini.Read("count", "multiple_conn").ToString());
                                                        RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List15: " + ini.Read("machine_list", "multiple_conn").ToString());
                                                    }

                                                    // The count is a string, and "0" or an empty value
                                                    // leaves the viewer panels alone. If
                                                    // ConnectedViewerNames throws, OutArray stays null
                                                    // and the cases below treat every name as empty.
                                                    var ConnectedViewerCount = ini.Read("count", "multiple_conn");
                                                    string[] OutArray = null;
                                                    try
                                                    {
                                                        OutArray = ConnectedViewerNames();
                                                    }
                                                    catch (Exception OutEx1)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + OutEx1.ToString());
                                                    }

                                                    if (ConnectedViewerCount != "0" && !string.IsNullOrEmpty(ConnectedViewerCount))
                                                    {
                                                        // Example: count "1" with names {"PC-A"} shows only
                                                        // panel 1, at grid height 64. Count "2" with
                                                        // {"PC-A","PC-B"} shows panels 1 and 2 at height 90.
                                                        // Any other value, such as "3", shows only panel 3,
                                                        // which holds the count text rather than a name.
                                                        switch (ConnectedViewerCount)
                                                        {
                                                            case "1":
                                                                string viewer1 = string.Empty;
                                                                if (OutArray != null)
                                                                {
                                                                    viewer1 = OutArray[0];
                                                                }

                                                                // An empty first name ends the case early, so every
                                                                // viewer panel and grid height keeps the model's
                                                                // default.
                                                                if (string.IsNullOrEmpty(viewer1))
                                                                {
                                                                    RPCSuiteLog.WriteLogFile($" Viewer1 value is empty:1");
                                                                    break;
                                                                }

                                                                HostMachine.ViewerMachine1 = viewer1;
                                                                HostMachine.ViewerComputerPanel1 = Visibility.Visible;
                                                                HostMachine.ViewerComputerPanel2 = Visibility.Collapsed;
                                                                HostMachine.ViewerComputerPanel3 = Visibility.Collapsed;
                                                                RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer1 [" + viewer1 + "]");
                                                                HostMachine.SelfComputerGridHeight = 85;
                                                                HostMachine.SelfComputerOuterGridHeight = 90;
                                                                HostMachine.GridHeight = 64;
                                                                break;
                                                            case "2":
                                                                string viewer21 = string.Empty;
                                                                string viewer22 = string.Empty;
                                                                // Both names are read by index, so an array with
                                                                // fewer than two entries throws here; case "1" does
                                                                // the same with an empty array. The empty catch of
                                                                // this block swallows the exception, and the rest of
                                                                // the case is skipped.
                                                                if (OutArray != null)
                                                                {
                                                                    viewer21 = OutArray[0];
                                                                    viewer22 = OutArray[1];
                                                                }

                                                                if (string.IsNullOrEmpty(viewer22))
                                                                {
                                                                    RPCSuiteLog.WriteLogFile($" Viewer2 value is empty:2");
                                                                }

                                                                if (string.IsNullOrEmpty(viewer21))
                                                                {
                                                                    RPCSuiteLog.WriteLogFile($" Viewer1 value is empty:2");
                                                                }

                                                                // Each name fills its own panel, so an empty name
                                                                // leaves only that panel untouched, while panel 3 is
                                                                // always collapsed for a count of two.
                                                                if (!string.IsNullOrEmpty(viewer21))
                                                                {
                                                                    HostMachine.ViewerMachine1 = viewer21;
                                                                    HostMachine.ViewerComputerPanel1 = Visibility.Visible;
                                                                    RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer1 [" + viewer21 + "]");
                                                                }

                                                                if (!string.IsNullOrEmpty(viewer22))
                                                                {
                                                                    HostMachine.ViewerMachine2 = viewer22;
                                                                    HostMachine.ViewerComputerPanel2 = Visibility.Visible;
                                                                    RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer2 [" + viewer22 + "]");
                                                                }

                                                                HostMachine.ViewerComputerPanel3 = Visibility.Collapsed;
                                                                HostMachine.SelfComputerGridHeight = 85;
                                                                HostMachine.SelfComputerOuterGridHeight = 90;
                                                                HostMachine.GridHeight = 90;

                                                                break;
                                                            default:
                                                                // For three or more viewers, the count itself is
                                                                // shown as a number in panel 3 instead of a list of
                                                                // names.
                                                                string ViewerCount = string.Empty;
                                                                ViewerCount = ConnectedViewerCount.ToString();
                                                                HostMachine.ViewerMachine3 = ViewerCount;
                                                                HostMachine.ViewerComputerPanel1 = Visibility.Collapsed;
                                                                HostMachine.ViewerComputerPanel2 = Visibility.Collapsed;
                                                                HostMachine.ViewerComputerPanel3 = Visibility.Visible;
                                                                RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer3 [" + ViewerCount + "]");
                                                                HostMachine.SelfComputerGridHeight = 85;
                                                                HostMachine.SelfComputerOuterGridHeight = 90;
                                                                HostMachine.GridHeight = 64;
                                                                break;
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }

                                            // Windows login is allowed again for the self computer
                                            // in session, whether or not the viewer block above
                                            // succeeded.
                                            App.bAllowWindowsLogin = true;

                                            // A ConnectAllowTime entry stored under this host's
                                            // name is cleared once the computer is in session. The
                                            // write is skipped when no entry exists.
                                            if (!string.IsNullOrEmpty(ini.Read("ConnectAllowTime", LocalExecuteOnj.host_name)))
                                            {
                                                ini.Write("ConnectAllowTime", string.Empty, LocalExecuteOnj.host_name);
                                            }
                                        }
                                        else if (LocalExecuteOnj.host_status == "0")
                                        {
                                            // The self computer is offline, either as reported or
                                            // as forced above. It always gets the normal icon set
                                            // with variant 3, a greyed name and no connect button.
                                            // Wake-on-LAN is offered only when wol is non-blank
                                            // after trimming.
                                            HostMachine.MachineIcon = GetMachineIcon(LocalExecuteOnj.MachineType, 3);
                                            HostMachine.IsOnline = false;
                                            HostMachine.ShowArrowIcon = Visibility.Collapsed;
                                            HostMachine.HDColour = "#8a8a8a";
                                            HostMachine.ShowConnectButton = Visibility.Collapsed;
                                            if (!string.IsNullOrEmpty(LocalExecuteOnj.wol.Trim()))
                                            {
                                                HostMachine.WOLEnabled = Visibility.Visible;
                                                HostMachine.WOLString = LocalExecuteOnj.wol;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This branch handles any host whose machine_id differs
                                        // from this computer's ID. It copies the same fields as
                                        // the self row, except that context-menu visibility comes
                                        // from HideContextMenuForSharedByComputer, and sound,
                                        // rename and ShowFTButton are set only for status "1" and
                                        // "2".
                                        HostMachine.HostVersion = LocalExecuteOnj.version;
                                        HostMachine.UserTopic = LocalExecuteOnj.username;
                                        HostMachine.MachineName = LocalExecuteOnj.host_name;
                                        HostMachine.Flag5 = LocalExecuteOnj.flag5;
                                        HostMachine.Flag6 = LocalExecuteOnj.flag6;
                                        HostMachine.Flag8 = LocalExecuteOnj.flag8;
                                        HostMachine.Flag9 = LocalExecuteOnj.flag9;
                                        HostMachine.Flag12 = LocalExecuteOnj.flag12;
                                        HostMachine.HostOSDetail = LocalExecuteOnj.host_os_version;
                                        HostMachine.AllowPasswordChange = LocalExecuteOnj.flag1;
                                        HostMachine.Comments = LocalExecuteOnj.comments;
                                        HostMachine.AllowWindowsLogin = LocalExecuteOnj.flag3;
                                        if (string.IsNullOrEmpty(LocalExecuteOnj.group_info))
                                        {
                                            HostMachine.group_info = "-1";
                                        }
                                        else
                                        {
                                            HostMachine.group_info = LocalExecuteOnj.group_info;
                                        }
                                        HostMachine.HostPublicIP = LocalExecuteOnj.flag2;
                                        HostMachine.MachineEthernetID = LocalExecuteOnj.flag4;
                                        HostMachine.RemotedataStatus = LocalExecuteOnj.remotedata_status;
                                        HostMachine.MachineID = LocalExecuteOnj.machine_id;
                                        HostMachine.MachineOS = LocalExecuteOnj.ihost_os;
                                        HostMachine.HostIPAddress = LocalExecuteOnj.host_ip;
                                        HostMachine.BlockMessage = LocalExecuteOnj.block;
                                        HostMachine.HostLastAccessStartTime = GetFormattedDateTime(LocalExecuteOnj.viewer_last_session_time);
                                        HostMachine.HostLastAccessEndTime = GetFormattedDateTime(LocalExecuteOnj.viewer_session_close_time);
                                        HostMachine.HostRecentAccessTime = GetDateFormateForHRATime(LocalExecuteOnj.viewer_last_session_time);
                                        HostMachine.HostProxyAddress = LocalExecuteOnj.proxy;
                                        HostMachine.GridBgColour = "#FFFFFF";
                                        HostMachine.ShowShareLabel = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info);
                                        HostMachine.SharedByHideContextMenu = HideContextMenuForSharedByComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9);

                                        if (LocalExecuteOnj.host_status == "1")
                                        {
                                            HostMachine.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                            HostMachine.AllowRename = m_rpcViewer.CheckForRenameSupport(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                            // MachineType 5 gives Hidden and every other type
                                            // gives Collapsed. Neither shows the button, but
                                            // Hidden still reserves its layout space in WPF.
                                            HostMachine.ShowFTButton = LocalExecuteOnj.MachineType == 5 ? Visibility.Hidden : Visibility.Collapsed;

                                            HostMachine.MachineIcon = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info) == 0 ? GetShareMachineIcon(LocalExecuteOnj.MachineType, 1) : GetMachineIcon(LocalExecuteOnj.MachineType, 1);
                                            HostMachine.IsOnline = true;
                                            HostMachine.ArrowIcon = "/Resources/ExpandCollapseIcon/computer-dropdown.png";
                                            HostMachine.MachineStatus = 1;
                                            HostMachine.ShowArrowIcon = Visibility.Collapsed;
                                            HostMachine.ShowKeyButton = LocalExecuteOnj.flag1 == "1" ? Visibility.Collapsed : Visibility.Collapsed;
                                        }
                                        else if (LocalExecuteOnj.host_status == "2")
                                        {
                                            HostMachine.SupportsIntegratedSound = m_rpcViewer.CheckForSoundSupport(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                            HostMachine.AllowRename = m_rpcViewer.CheckForRenameSupport(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                            HostMachine.ShowFTButton = LocalExecuteOnj.MachineType == 5 ? Visibility.Hidden : Visibility.Collapsed;
                                            HostMachine.MachineIcon = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info) == 0 ? GetShareMachineIcon(LocalExecuteOnj.MachineType, 2) : GetMachineIcon(LocalExecuteOnj.MachineType, 2);
                                            HostMachine.IsOnline = false;
                                            HostMachine.MachineStatus = 2;
                                            // In session, the end-session icon and tooltip are
                                            // set, and ShowEndSession and ShowOldEndSession depend
                                            // on the host's version and OS values.
                                            HostMachine.EndSessionIcon = "/Resources/endsession.png";
                                            HostMachine.ArrowToolTip = Properties.strings.String_EndSession;
                                            HostMachine.ShowEndSession = m_rpcViewer.CheckForEndSession(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                            HostMachine.ShowOldEndSession = VersionCheckForShowOldEndSession(LocalExecuteOnj.iversion, LocalExecuteOnj.ihost_os);
                                            try
                                            {
                                                // This signals the machine-wide named manual-reset
                                                // event for this MachineID. It reuses a handle from
                                                // GlobalEvents when one exists and creates the event
                                                // otherwise. Being manual-reset, the event stays
                                                // signalled for every waiter until something resets
                                                // it. Any failure is swallowed.
                                                string CloseWNObjName = "Global\\CloseShortut" + HostMachine.MachineID;
                                                EventWaitHandle objEventWaitHandleClose = GlobalEvents.GetInstance.GetGlobalEventHandle(CloseWNObjName);
                                                if (objEventWaitHandleClose == null)
                                                {
                                                    objEventWaitHandleClose = new EventWaitHandle(false, EventResetMode.ManualReset, CloseWNObjName);
                                                }

                                                objEventWaitHandleClose.Set();
                                                RPCSuiteLog.WriteLogFile("CS window, if any");
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        else if (LocalExecuteOnj.host_status == "0")
                                        {
                                            // Unlike the self row, an offline host here can get
                                            // the shared icon set. WOLEnabled is set explicitly
                                            // either way, and WOLString is always copied, even
                                            // when blank.
                                            HostMachine.MachineIcon = CheckForShareComputer(LocalExecuteOnj.username, LocalExecuteOnj.flag9, LocalExecuteOnj.group_info) == 0 ? GetShareMachineIcon(LocalExecuteOnj.MachineType, 3) : GetMachineIcon(LocalExecuteOnj.MachineType, 3);
                                            HostMachine.IsOnline = false;
                                            HostMachine.ShowArrowIcon = Visibility.Collapsed;
                                            HostMachine.HDColour = "#8a8a8a";
                                            HostMachine.ShowConnectButton = Visibility.Collapsed;
                                            HostMachine.WOLEnabled = !string.IsNullOrEmpty(LocalExecuteOnj.wol.Trim()) ? Visibility.Visible : Visibility.Collapsed;
                                            HostMachine.WOLString = LocalExecuteOnj.wol;

                                            try
                                            {
                                                // The signalling is the same as in the in-session
                                                // branch, but it uses the OfflineShortcut event name
                                                // for this MachineID.
                                                string CloseWNObjName = "Global\\OfflineShortcut" + HostMachine.MachineID;
                                                EventWaitHandle objEventWaitHandleClose = GlobalEvents.GetInstance.GetGlobalEventHandle(CloseWNObjName);
                                                if (objEventWaitHandleClose == null)
                                                {
                                                    objEventWaitHandleClose = new EventWaitHandle(false, EventResetMode.ManualReset, CloseWNObjName);
                                                }

                                                objEventWaitHandleClose.Set();
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                // Every host's backup state (flag7), as the full list sets it (RPCViewer.ToModel):
                                // "3" shows the row's Manage backup button.
                                HostMachine.Flag7 = LocalExecuteOnj.flag7;
                                HostMachine.ShowManageBackupButton = CheckForBackupButtonVisibilty(LocalExecuteOnj.flag7);
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // Any failure while parsing or filling HostMachine is logged here. The
                    // notice and list update below are then skipped.
                    RPCSuiteLog.WriteLogFile($"Exception @ ExecuteIncRefresh fill [{Ex.ToString()}]");
                    return;
                }

                try
                {
                    // The online/offline notice appears only when Notify is "1" in General
                    // Settings. Any error while building it is swallowed and does not stop the
                    // list update.
                    if (ini.Read("Notify", "General Settings") == "1")
                    {
                        string msg = string.Empty;
                        string tooltip = string.Empty;
                        string MachineNameMsgStr = string.Empty;
                        string MachineNameStr = string.Empty;
                        MachineNameStr = HostMachine.MachineName;

                        // Names longer than 10 characters are cut to their first 9 plus "...":
                        // "ACCOUNTING-PC" (13 characters) becomes "ACCOUNTIN...", while a name of
                        // exactly 10 is kept whole. The tooltip always carries the full name.
                        if (MachineNameStr.Length > 10)
                        {
                            MachineNameMsgStr = MachineNameStr.Substring(0, 9) + "...";
                        }
                        else
                        {
                            MachineNameMsgStr = MachineNameStr;
                        }

                        // Only MachineStatus 1 and 0 produce a notice. An in-session host (2)
                        // leaves msg empty, so nothing is shown.
                        if (HostMachine.MachineStatus == 1)
                        {
                            msg = MachineNameMsgStr + Properties.strings.String_IsOnline + ".";
                            tooltip = MachineNameStr + Properties.strings.String_IsOnline + ".";
                        }
                        else if (HostMachine.MachineStatus == 0)
                        {
                            msg = MachineNameMsgStr + Properties.strings.String_IsOffline + ".";
                            tooltip = MachineNameStr + Properties.strings.String_IsOffline + ".";
                        }

                        if (!string.IsNullOrEmpty(msg))
                        {
                            // A short-lived thread makes the blocking Dispatcher.Invoke call, so
                            // this method does not wait for DisplayFeedbackResult to finish.
                            new Thread(delegate ()
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate ()
                                {
                                    DisplayFeedbackResult(msg, false, tooltip);
                                });
                            }).Start();
                        }
                    }
                }
                catch (Exception)
                {
                }

                if (App.IsUser)
                {
                    // Only IsUser logins are affected, and because the self row keeps
                    // SharedByHideContextMenu Visible, this computer is never regrouped.
                    if (HostMachine.SharedByHideContextMenu == Visibility.Collapsed && HostMachine.SelfComputer != Visibility.Visible)
                    {
                        //Put GID -2 if the host is not logged in user's machine
                        HostMachine.group_info = "-2";
                    }
                }
                // UpdateEntAndClonedList runs before EditContextMenuClickedItem, both
                // synchronously on the application dispatcher. When there is no current
                // Application, the update is skipped without error.
                Application.Current?.Dispatcher.Invoke(new Action(() => { UpdateEntAndClonedList(HostMachine); EditContextMenuClickedItem(HostMachine); }));

                try
                {
                    // A full garbage collection is forced after every incremental update that
                    // reaches this point. A failure here is only logged.
                    System.GC.Collect();
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("E@ IR - GC collect");
                }
            }
            catch (Exception exJson)
            {
                // Only the exception message is logged here, whereas the inner catches log the
                // full exception text.
                RPCSuiteLog.WriteLogFile("Exception @ ExecuteIncRefresh " + exJson.Message);
            }
        }

        /// <summary>
        /// The URL is started through ProcessStartInfo defaults, which on .NET Framework use shell
        /// execute, so the system's default handler opens it. Exceptions from Process.Start are not
        /// caught here and reach the caller.
        /// </summary>
        private void CallBackupUrl(string Url)
        {
            Process.Start(new ProcessStartInfo(Url));
        }
    }
}
