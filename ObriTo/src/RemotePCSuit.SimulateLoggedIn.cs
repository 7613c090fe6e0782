/*
 * Puts the suite window into its logged-in state by way of a simulated login. SimulateLoggedIn
 * sets the shared App flags and ini entries, derives the user's role from per-user ini keys, loads
 * the host and group lists, lays out the grids and tray icon, and (re)starts the background event
 * threads. Before starting each thread it aborts any live earlier instance held in the same field.
 * CheckIfATValidThread is one of those threads: it polls the stored access token and starts cancel
 * or password-change handling. The other methods are helpers used around login and connection.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Windows.Documents;
using ObriTo.Common;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Web;
using Microsoft.Web.WebView2.Wpf;
using System.ComponentModel;
using System.Windows.Interop;
using DataFormats = System.Windows.Forms.DataFormats;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using MessageBox = System.Windows.MessageBox;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using Grid = System.Windows.Controls.Grid;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using ScrollEventArgs = System.Windows.Controls.Primitives.ScrollEventArgs;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using System.Windows.Automation.Peers;
using System.Windows.Shell;







namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>

    public partial class RemotePCSuit : Window, IComponentConnector, IStyleConnector, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs on the window's thread because it reads and sets controls directly. The order
        /// matters: role flags must be set before the grid, icon and thread choices below, because
        /// every one of those reads App.IsUser, IsSubUser, IsSubAdmin or IsSuperAdmin.
        /// </summary>
        private void SimulateLoggedIn()
        {
            // Marks the session as simulated and writes Login=true under DesktopIconClick.
            // CheckIfATValidThread keeps looping only while that value stays "true".
            App.bSimulateLogin = true;
            ServerCommunicator Webconnect = new ServerCommunicator(this);
            ini.Write("Login", "true", "DesktopIconClick");
            // CodecJson is updated only for the RemotePC product, while PerformanceCodecJson is
            // updated for every product.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            ViewerLoggedIn = true;
            // The name typed in the login box is stored under both DesktopIconClick and
            // RegSettings. Later reads of Username in DesktopIconClick, such as the NotNow and
            // group-fetch checks, rely on this value.
            ini.Write("Username", username.Text, "DesktopIconClick");
            ini.Write("Username", username.Text, "RegSettings");
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(username.Text);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(username.Text);
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                    {
                        System.Threading.Thread AutoLoginThread = new System.Threading.Thread(AutoLoginEnableAuthentication);
                        AutoLoginThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        AutoLoginThread.Start();
                    }
                }
            }
            // The SSO text box supplies the name when bSSOLogin is set. That name becomes the ini
            // section used for the role lookups below.
            if (!bSSOLogin)
            {
                Username = username.Text.Trim();
            }
            else
            {
                Username = ssousername.Text.Trim();
            }
            // The four role checks run in order, and each one that matches clears the other three
            // flags, so the last "1" wins. For example, if both User and SubAdmin are "1", the
            // result is SubAdmin only. If none is "1", the flags keep whatever values they already
            // had.
            if (ini.Read("User", Username.Trim()) == "1")
            {
                App.IsUser = true;
                App.IsSubUser = false;
                App.IsSubAdmin = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("Simulated login - user");
            }
            if (ini.Read("SubUser", Username.Trim()) == "1")
            {
                App.IsSubUser = true;
                App.IsUser = false;
                App.IsSubAdmin = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("Simulated login - Sub user");
            }
            if (ini.Read("SubAdmin", Username.Trim()) == "1")
            {
                App.IsSubAdmin = true;
                App.IsUser = false;
                App.IsSubUser = false;
                App.IsSuperAdmin = false;
                RPCSuiteLog.WriteLogFile("simulated login - Sub admin");
            }
            if (ini.Read("SuperAdmin", Username.Trim()) == "1")
            {
                App.IsSuperAdmin = true;
                App.IsUser = false;
                App.IsSubUser = false;
                App.IsSubAdmin = false;
                RPCSuiteLog.WriteLogFile("simulated login - Super admin");
            }
            // Sets List to "0" so that the online list is the default tab. A failure is logged and
            // ignored, and the login goes on.
            try
            {
                ini.Write("List", "0", "General Settings");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
            }
            // The configure and sign-up prompts apply only to plain users and super admins; every
            // other role has both grids collapsed.
            if (App.IsUser || App.IsSuperAdmin)
            {
                if ("RemotePC" == App.ProductName)
                {
                    // Reads a fresh IniFile on RPCSettings.ini rather than the ini field. The
                    // service counts as started only with type "2" or "3" and ServiceStarted "1".
                    IniFile settingsIni = new IniFile("RPCSettings.ini");
                    bool serviceStarted = (settingsIni.Read("ServiceType", "General Settings").Trim() == "2" || settingsIni.Read("ServiceType", "General Settings").Trim() == "3")
                        && settingsIni.Read("ServiceStarted", "General Settings").Trim() == "1";
                    if (serviceStarted)
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        SignUpNowGrid.Visibility = Visibility.Collapsed;
                    }
                    else if (ConfigurePromptGrid.Visibility == Visibility.Collapsed)
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            {
                                AutoRefreshThread.Abort();
                            }
                            if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
                            {
                                ConfigureNowGrid.Visibility = Visibility.Visible;
                            }
                        }
                        RPCSuiteLog.WriteLogFile("Showing configure grid @ SL");
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    ShowFreeTrialWithoutConfigureGrid();
                    RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid14");
                }
                // Runs after both product branches. It collapses the prompts again whenever the
                // service is running, which overrides what ShowFreeTrialWithoutConfigureGrid may
                // have shown.
                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
            }
            // The group controls and the GROUPS header appear for sub admins and super admins.
            // Plain users and sub users get the All Computers header instead.
            if (!App.IsUser && !App.IsSubUser)
            {
                AddGroupIcon.Visibility = Visibility.Visible;
                TBLine.Visibility = Visibility.Visible;
                AllComputerList.Header = Properties.strings.GROUPS;
            }
            else
            {
                AddGroupIcon.Visibility = Visibility.Collapsed;
                TBLine.Visibility = Visibility.Collapsed;
                AllComputerList.Header = Properties.strings.String_AllComp;
            }
            if (!App.IsUser)
            {
                ExpandCollapseIcon.Visibility = Visibility.Visible;
            }
            else
            {
                ExpandCollapseIcon.Visibility = Visibility.Collapsed;
            }
            // GetHostList fills the three strings by ref. The user details and the notify text are
            // then handed to PopulateAndDisplayHostList, which fills the Online, In-session,
            // Offline and complete lists, the group map ht, and the flags for whether this
            // computer is online or in session.
            Dictionary<string, string> ht = new Dictionary<string, string>();
            string m_tLstMachineDetails = "";
            string m_tLstUserDetails = "";
            string m_YoutubeNotify = "";
            string ViewerAT = ini.Read("ViewerAT", "AT");
            if (!bSSOLogin)
            {
                Webconnect.GetHostList(ViewerAT, username.Text, password.Password, ref m_tLstMachineDetails, ref m_tLstUserDetails, ref m_YoutubeNotify);
            }
            else
            {
                Webconnect.GetHostList(ViewerAT, ssousername.Text, password.Password, ref m_tLstMachineDetails, ref m_tLstUserDetails, ref m_YoutubeNotify);
            }
            bool allMachinesSameName = false;

            m_rpcViewer.PopulateAndDisplayHostList(m_tLstUserDetails,
                ref OnlineList, ref InsessionList, ref OfflineList, ref CompleteHostList, m_YoutubeNotify,
                ref allMachinesSameName, ref ht, ref bSelfCompterOnline, ref bSelfComputerInsession);

            // This is the negation of the service-running test, so the listener threads start only
            // when the service is not type "2" or "3", or is not started. Each block aborts a live
            // earlier thread in its field before replacing it, so calling SimulateLoggedIn again
            // leaves only one listener per event.
            if ((!(ini.Read("ServiceType", "General Settings").Trim() == "2")
                && !(ini.Read("ServiceType", "General Settings").Trim() == "3"))
                || !(ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    SuiteWebsocketForRefreshThread.Abort();
                }
                SuiteWebsocketForRefreshThread = new System.Threading.Thread(StartNewWesockAutoRefresh);
                SuiteWebsocketForRefreshThread.SetApartmentState(System.Threading.ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();

                if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                {
                    AccessTokenCheckThread.Abort();
                }
                AccessTokenCheckThread = new System.Threading.Thread(CheckIfATValidThread);
                AccessTokenCheckThread.SetApartmentState(System.Threading.ApartmentState.STA);
                AccessTokenCheckThread.Start();


                if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                {
                    RenameEmailEventthread.Abort();
                }
                RenameEmailEventthread = new System.Threading.Thread(RenameMailEvent);
                RenameEmailEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                RenameEmailEventthread.Start();

                if (RemoveHostFromViewerEventthread != null && RemoveHostFromViewerEventthread.IsAlive)
                {
                    RemoveHostFromViewerEventthread.Abort();
                }
                RemoveHostFromViewerEventthread = new System.Threading.Thread(MachineRemovedFromViewerReceiveEvent);
                RemoveHostFromViewerEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                RemoveHostFromViewerEventthread.Start();

                if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                {
                    RemoveHostReceiveEventthread.Abort();
                }
                RemoveHostReceiveEventthread = new System.Threading.Thread(RemoveHostReceiveEvent);
                RemoveHostReceiveEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                RemoveHostReceiveEventthread.Start();

                // The personal-key change listener runs only for super admins.
                if (App.IsSuperAdmin)
                {
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                    {
                        ChangePersonalKeyEventThread.Abort();
                    }
                    ChangePersonalKeyEventThread = new System.Threading.Thread(WaitForPersonalKeyChangeEvent);
                    ChangePersonalKeyEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    ChangePersonalKeyEventThread.Start();
                }
                if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                {
                    EndSessionReceiveEventthread.Abort();
                }
                EndSessionReceiveEventthread = new System.Threading.Thread(EndSessionReceiveEvent);
                EndSessionReceiveEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                EndSessionReceiveEventthread.Start();

                if (EndInstantSessionReceiveEventthread != null && EndInstantSessionReceiveEventthread.IsAlive)
                {
                    EndInstantSessionReceiveEventthread.Abort();
                }
                EndInstantSessionReceiveEventthread = new System.Threading.Thread(EndInstantSessionReceiveEvent);
                EndInstantSessionReceiveEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                EndInstantSessionReceiveEventthread.Start();

                if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                {
                    RenameReceiveEventthread.Abort();
                }
                RenameReceiveEventthread = new System.Threading.Thread(RenameHostReceiveEvent);
                RenameReceiveEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                RenameReceiveEventthread.Start();


                if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                {
                    RemoveBackupAgentEventthread.Abort();
                }
                RemoveBackupAgentEventthread = new System.Threading.Thread(RemoveBackupAgentReceiveEvent);
                RemoveBackupAgentEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                RemoveBackupAgentEventthread.Start();

                // The group add, delete and rename broadcast listeners are skipped for plain
                // users, matching the hidden group controls above.
                if (!(App.IsUser))
                {
                    if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                    {
                        DeleteGroupEventThread.Abort();
                    }
                    DeleteGroupEventThread = new System.Threading.Thread(DeleteGroupBroadcastEvent);
                    DeleteGroupEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    DeleteGroupEventThread.Start();

                    if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                    {
                        AddGroupEventThread.Abort();
                    }
                    AddGroupEventThread = new System.Threading.Thread(AddGroupBroadcastEvent);
                    AddGroupEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    AddGroupEventThread.Start();

                    if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                    {
                        RenameGroupEventThread.Abort();
                    }
                    RenameGroupEventThread = new System.Threading.Thread(RenameGroupBroadcastEvent);
                    RenameGroupEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    RenameGroupEventThread.Start();
                }

                if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                {
                    SendMessageToHostEventthread.Abort();
                }
                SendMessageToHostEventthread = new System.Threading.Thread(SendMessageToHostEvent);
                SendMessageToHostEventthread.SetApartmentState(System.Threading.ApartmentState.STA);
                SendMessageToHostEventthread.Start();

                if (CommentsEventThread != null && CommentsEventThread.IsAlive)
                {
                    CommentsEventThread.Abort();
                }
                CommentsEventThread = new System.Threading.Thread(WaitForCommentEvent);
                CommentsEventThread.SetApartmentState(System.Threading.ApartmentState.STA);
                CommentsEventThread.Start();
            }
            // The password is kept only on the non-SSO path. With SSO, m_viewerPassword keeps its
            // earlier value.
            if (!bSSOLogin)
            {
                m_viewerUsername = username.Text;
                m_viewerPassword = password.Password;
            }
            else
            {
                m_viewerUsername = ssousername.Text;
            }
            // InitHostTree hides the login grid and shows the password-changed grid if
            // App.HasPasswordChanged is set.
            InitHostTree();

            // Groups are fetched only when the stored user's User flag is exactly "0". Otherwise
            // lstGroupNameID keeps its current contents. The trigger time is written under the
            // section named by Username, not by loggedInUsername.
            string loggedInUsername = ini.Read("Username", "DesktopIconClick");
            if (ini.Read("User", loggedInUsername) == "0")
            {
                ini.Write("GroupApiTriggerTime", DateTime.Now.ToString(), Username);
                lstGroupNameID = FetchGroupsWithHostList(Username, false, null);
            }
            // The grouped view is shown by default. If the mapped collection is empty, the code
            // below swaps to the flat list grid with an empty-list message.
            Ent_ObsColGrpHostListData = new ObservableCollection<GroupListDataModel>(MapComputersToGroups(lstGroupNameID));
            GroupGrid.Visibility = Visibility.Visible;
            UpperGrid.Visibility = Visibility.Visible;
            ListGrid.Visibility = Visibility.Collapsed;
            GroupHostListView.Visibility = Visibility.Visible;
            GroupHostListView.Items.Refresh();

            if (Ent_ObsColGrpHostListData.Count == 0)
            {
                EmptyList.Visibility = Visibility.Visible;
                GroupHostListView.Visibility = Visibility.Collapsed;
                ListGrid.Visibility = Visibility.Visible;
                GroupGrid.Visibility = Visibility.Collapsed;
                // List was set to "0" at the start of the method, so this branch normally selects
                // NO_COMPUTERS_ADDED_YET. NO_COMPUTERS is used only if the stored value differs.
                if (ini.Read("List", "General Settings") == "0")
                {
                    NoListContent = Properties.strings.NO_COMPUTERS_ADDED_YET;
                }
                else
                {
                    NoListContent = Properties.strings.NO_COMPUTERS;
                }
            }
            SelectedListName.Text = Properties.strings.String_AlwaysOnRemote;
            CompleteListCheck();
            // The tray icon state is 2 when the service is running and InSession is "1", 1 when
            // the service is running without a session, and 0 in every other case.
            if (notifyIcon != null)
            {
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        if (ListGrid.Visibility != Visibility.Visible)
                            GroupHostListView.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                        if (ini.Read("InSession", "General Settings") == "1")
                            notifyIcon.UpdateNotifyIcon(2);
                        else
                            notifyIcon.UpdateNotifyIcon(1);
                    }
                    else
                        notifyIcon.UpdateNotifyIcon(0);
                }
                else
                    notifyIcon.UpdateNotifyIcon(0);
            }
            LoggedInLabel.Visibility = Visibility.Visible;
            LoginLabel.Visibility = Visibility.Collapsed;
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            LogoutMenu.Visibility = Visibility.Visible;
            ComputerRemovedMessage.Visibility = Visibility.Collapsed;
            // This compares the list's height exactly with 430. Only at that height is a 34-unit
            // bottom margin reserved.
            if (GroupHostListView.Height == 430)
            {
                GroupHostListView.Margin = new System.Windows.Thickness(0, 0, 0, 34);
            }
            // ecomflag is read from the section named by the stored user name, because the local
            // username hides the text box within this block. Flag "Y" alone, or "S" together with
            // AccountStatus "Y", applies the layout, but only while the login grid is collapsed.
            try
            {
                string account_status = ini.Read("AccountStatus", "General Settings");
                string username = ini.Read("Username", "DesktopIconClick");
                string ecomflag = ini.Read("ecomflag", username);
                if (ecomflag == "Y" && LoginGrid.Visibility == Visibility.Collapsed)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Both outcomes span AlwaysOnRPCGrid over two columns. Only the visibility
                        // of the one-time connect grid depends on DeepIntegration being "1" or
                        // "2".
                        if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                        {
                            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Visible;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                        }
                        else
                        {
                            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                        }
                    });
                }
                else if (ecomflag == "S" && account_status == "Y" && LoginGrid.Visibility == Visibility.Collapsed)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                        {
                            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Visible;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                        }
                        else
                        {
                            ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
                            Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
            }
            // Shows the options menu and the tray preference item. Any exception here is swallowed
            // so the login finishes.
            try
            {
                optionsToolStripMenuItem.Visibility = Visibility.Visible;
                if (notifyIcon != null)
                {
                    this.notifyIcon.ShowPreferenceMenuItem();
                }
            }
            catch (Exception ex)
            {
            }
            RPCSuiteLog.WriteLogFile("RPCSuite: Login: Success: No Internet");
            // Called last, after the views and threads are set up.
            this.UpdateAllowWindowsLogin(false);
        }
        /// <summary>
        /// Empties the four host collections that PopulateAndDisplayHostList fills by ref.
        /// </summary>
        private void ClearHostsInTree()
        {

            CompleteHostList.Clear();
            OnlineList.Clear();
            OfflineList.Clear();
            InsessionList.Clear();
        }
        public bool IsEmailAddress(string providedText)
        {
            // match method of RegularExpression class is applied to match the string
            return Regex.IsMatch(providedText, "^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$");
        }
        private void InitHostTree()
        {
            // LoginButton is disabled so that the login cannot be submitted again while the
            // logged-in view is active.
            LoginGrid.Visibility = Visibility.Collapsed;
            if (!App.HasPasswordChanged)
            {
                PasswordChangedGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoggedInGrid.Visibility = Visibility.Collapsed;
                PasswordChangedGrid.Visibility = Visibility.Visible;
            }
            LoginButton.IsEnabled = false;
        }
        /// <summary>
        /// Turns the text into UTF-8 bytes and returns them as Base64 with no line breaks. For
        /// example, "ab" becomes "YWI=". DecryptPasswords reverses this.
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] byt = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = Convert.ToBase64String(byt, Base64FormattingOptions.None);
        }
        /// <summary>
        /// Decodes Base64 back to UTF-8 text, so DecryptPasswords(EncryptPasswords(x)) returns x.
        /// Input that is not valid Base64 makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] b = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(b);
        }
        /// <summary>
        /// Returns the result of ConnectToHost, or false when there is no selection or no viewer.
        /// Only a null selection shows a message box; a null viewer fails silently.
        /// </summary>
        private bool ConnectToSelectedHost(GroupListDataModel selectedItem)
        {
            if (selectedItem != null)
            {
                if (m_rpcViewer != null)
                {
                    RPCSuiteLog.WriteLogFile("selectedItem.HostIPAddress " + selectedItem.HostIPAddress);
                    string os = string.Empty;
                    os = selectedItem.HostOSDetail;
                    // HostOSVer keeps only the text before the first dot, so "10.0.19045" gives
                    // "10".
                    HostOSVer = os.Split('.')[0];
                    WinOrMac = selectedItem.MachineOS;
                    return ConnectToHost(selectedItem.MachineName, selectedItem.HostKey, selectedItem.HostIPAddress, false,
                        selectedItem.SupportsIntegratedSound, selectedItem.HostVersion, selectedItem.MachineID, selectedItem.UserTopic, selectedItem.HostOSDetail, selectedItem.HostPublicIP, selectedItem.HostProxyAddress, selectedItem.HostOSUser, selectedItem.HostOSPass, selectedItem.MachineOS.ToString(), "1", selectedItem.Flag5);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_CeleMediator, CommonUtilityFunctions.OkError, "", 0, false, false);
                return false;
            }
        }
        /// <summary>
        /// Background loop that reads ViewerAT once per pass, then sleeps. A cancelled account or a
        /// failed authentication ends the thread after the handling thread is started. So does any
        /// exception inside the loop body. SimulateLoggedIn aborts a live instance before starting
        /// a new one, so ThreadAbortException is caught without logging.
        /// </summary>
        public void CheckIfATValidThread()
        {
            string tLst = "";
            string ATUserDetails = string.Empty;
            string viewerUsername = ini.Read(m_viewerUsername, "AT");
            ServerCommunicator Webconnect = new ServerCommunicator();
            try
            {
                while (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    try
                    {
                        // The value is read from a fresh IniFile on RPCSettings.ini. If it is "NO
                        // INTERNET" or blank, the code falls back to the ini field's value and
                        // just waits for the next pass.
                        IniFile ini1 = new IniFile("RPCSettings.ini");
                        tLst = ini1.Read("ViewerAT", "AT");
                        if ((tLst == "NO INTERNET") || string.IsNullOrEmpty(tLst.Trim()))
                        {
                            tLst = ini.Read("ViewerAT", "AT");
                        }
                        else
                        {
                            // Both spellings of the cancelled marker are accepted.
                            if (tLst == "CANCELLED USER" || tLst == "CANCELED USER")
                            {
                                Thread t = new Thread(HandleAccountCancelMsg);
                                t.Start();
                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                return;
                            }
                            if (tLst == "AUTHENTICATION FAILED")
                            {
                                // When the service is type "2" or "3" and started, a failed
                                // authentication only sets App.HasPasswordChanged, which
                                // InitHostTree reads to show the password-changed grid. In every
                                // other case a thread runs HandlePasswordChangeMsg.
                                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        RPCSuiteLog.WriteLogFile("AT Validation failed, given result Authentication failed because of Password has been changed"); App.HasPasswordChanged = true;
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Dispalying password change popup 5");
                                        Thread t = new Thread(HandlePasswordChangeMsg);
                                        t.Start();
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Dispalying password change popup 5");
                                    Thread t = new Thread(HandlePasswordChangeMsg);
                                    t.Start();
                                }
                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tLst = ini.Read("ViewerAT", "AT");
                        RPCSuiteLog.WriteLogFile("Connect to host exception: " + ex.ToString());
                        return;
                    }
                    // The loop condition is re-read only after this sleep. Clearing the Login flag
                    // therefore stops the thread at the next wake-up, unless the thread is aborted
                    // first.
                    System.Threading.Thread.Sleep(3600000 * 10); // 10 hours
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at CheckIfATValidThread: " + ex.ToString());
            }
            return;
        }

        /// <summary>
        /// Does nothing for a null or empty list. Otherwise it writes the same proxy keys into two
        /// ini sections: one named from the user name via Utilities.ConvertToBase64, and one named
        /// by the host machine ID.
        /// </summary>
        private void SaveBestProxy(string _ProxyList, string _UserName, string HostMachinID)
        {
            if (!string.IsNullOrEmpty(_ProxyList))
            {
                string Proxy1 = "";
                string Proxy2 = "";
                string[] TProxyList = _ProxyList.Split(',');
                bool tError = false;
                string hproxieskeyname = Utilities.ConvertToBase64(_UserName, ref tError);
                if (TProxyList.Length >= 1)
                {
                    try
                    {
                        // The keys are numbered from 1 and the entries are stored untrimmed. For
                        // example, "p1,p2,p3" writes HostBestProxy1 to HostBestProxy3 and sets
                        // HostBestProxyCount to "3".
                        for (int Indx_proxy = 1; Indx_proxy <= TProxyList.Length; Indx_proxy++)
                        {
                            ini.Write("HostBestProxy" + Indx_proxy, TProxyList[Indx_proxy - 1], hproxieskeyname);
                            ini.Write("HostBestProxy" + Indx_proxy, TProxyList[Indx_proxy - 1], HostMachinID);
                        }

                        ini.Write("HostBestProxyCount", TProxyList.Length.ToString(), hproxieskeyname);
                        ini.Write("HostBestProxyCount", TProxyList.Length.ToString(), HostMachinID);
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while writing best proxies in ini file, so we are going to old method. [" + ex.ToString() + "]");
                        // The fallback stores only the first two entries, trimmed, under
                        // HostBestProxy and HostSecondBestProxy. The second key is written as
                        // empty text when the list has one entry.
                        if (TProxyList.Length >= 1)
                        {
                            Proxy1 = TProxyList[0].Trim();
                        }
                        if (TProxyList.Length >= 2)
                        {
                            Proxy2 = TProxyList[1].Trim();
                        }
                        ini.Write("HostBestProxy", Proxy1, hproxieskeyname);
                        ini.Write("HostSecondBestProxy", Proxy2, hproxieskeyname);
                        ini.Write("HostBestProxy", Proxy1, HostMachinID);
                        ini.Write("HostSecondBestProxy", Proxy2, HostMachinID);
                    }
                }
            }
        }
    }
}
