using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Amazon.S3.Model;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Timers;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using static GalviRio.RemoteHostModel;
namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region GroupOperation

        /// <summary>
        /// the method is to show the context menu for a selected group
        /// </summary>
        /// <param name="contextMenuClickedGroup">clicked group item</param>
        /// <param name="offSet">horizontal offset of the menu</param>
        /// <returns>true if menu shows</returns>
        private bool IsContextMenuOpenedForSelectedGroup(RemoteHostModel contextMenuClickedGroup, int offSet)
        {
            try
            {
                // Group menus need a group name and the create-group right; otherwise false is
                // returned and the window's menu is left unchanged.
                if (!String.IsNullOrEmpty(contextMenuClickedGroup?.CurrentGroupName) && IsUserHasCreateGroupAccess())
                {
                    var _groupOperationListContextMenuObj = GetGroupContextMenuItemVisibility(contextMenuClickedGroup.CurrentGroupName);
                    if (_groupOperationListContextMenuObj != null)
                    {
                        ContextMenu _mnuGroupListContextMenu = (ContextMenu)Resources["GroupContextMenuItem"];
                        CreateGroupContextMenu(_mnuGroupListContextMenu, _groupOperationListContextMenuObj);
                        _mnuGroupListContextMenu.HorizontalOffset = offSet;
                        ContextMenu = _mnuGroupListContextMenu;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowContextMenuForSelectedGroup : " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Method to check access for create group
        /// </summary>
        /// <returns>Returns true if the user can access</returns>
        private bool IsUserHasCreateGroupAccess()
        {
            // A sub-admin who is also a group user has no create-group right; super admins always
            // do.
            return (ObjUt.SuperAdmin || (ObjUt.SubAdmin && !ObjUt.GroupUser));
        }

        /// <summary>
        /// Get Visibility of the context menu item for the Group operation
        /// </summary>
        /// <param name="clickedGroupName">Clicked group name</param>
        /// <returns>returns GroupContextMenuItemVisibilty object, contains visibility of group context menu</returns>
        private GroupContextMenu GetGroupContextMenuItemVisibility(string clickedGroupName)
        {
            // Returns null only if construction itself throws, which the caller treats as "no
            // menu".
            GroupContextMenu _radListGroupContextMenuItemVisibilty = null;
            try
            {
                _radListGroupContextMenuItemVisibilty = new GroupContextMenu();
                // The built-in Recently Accessed and Default groups can be neither renamed nor
                // deleted; Create Group is always offered.
                bool isDeleteEnabled = clickedGroupName != Properties.strings.RECENTLY_ACCESSED && clickedGroupName != Properties.strings.DEFAULT;
                _radListGroupContextMenuItemVisibilty.contextMenuRegion1.RenameGroup = isDeleteEnabled;
                _radListGroupContextMenuItemVisibilty.contextMenuRegion1.DeleteGroup = isDeleteEnabled;
                _radListGroupContextMenuItemVisibilty.contextMenuRegion2.CreateGroup = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetGroupContextMenuItemVisibility : " + ex.ToString());
            }
            return _radListGroupContextMenuItemVisibilty;
        }
        /// <summary>
        /// update visibilty of the group context menu item depends on onclicked item
        /// </summary>
        /// <param name="groupContextmenu">group context menu item</param>
        /// <param name="contextMenuItemObj">visibilty item</param>
        private void CreateGroupContextMenu(ContextMenu groupContextmenu, GroupContextMenu contextMenuItemObj)
        {
            try
            {
                foreach (var item in groupContextmenu.Items)
                {
                    if (item is FrameworkElement fe)
                    {
                        // Only items whose Tag is a group operation with an entry in the map are
                        // touched; anything else keeps its XAML visibility.
                        if (fe.Tag is ContextMenuGroupOperation eGroupOperation && GroupOperationVisibilityMap.TryGetValue(eGroupOperation, out var condition))
                        {
                            var menuItem = item as MenuItem;
                            if (menuItem == null)
                            {
                                var menuSeparator = item as Separator;
                                if (menuSeparator == null)
                                    continue;

                                // Separators are toggled through the same map so they hide
                                // together with the items they divide.
                                UpdateContextMenuSeparatorVisibilty(menuSeparator, condition(contextMenuItemObj));
                                continue;
                            }

                            UpdateContextMenuItemVisibilty(menuItem, condition(contextMenuItemObj));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CreateHostContextMenu: " + ex.ToString());
            }
        }
        #endregion GroupOperation

        #region Machine OPeration

        /// <summary>
        /// the method is to show the context menu for a selected host
        /// </summary>
        /// <param name="contextMenuClickedItem">clicked host item</param>
        /// <param name="offSet">horizontal offset of the menu</param>
        /// <returns>true if menu shows</returns>
        private bool IsContextMenuOpenedForSelectedHostComputer(RemoteHostModel contextMenuClickedItem, int offSet)
        {
            try
            {
                // The visibility object is disposed by the using block on every path, including
                // when the menu stays hidden.
                using (var _hostListContextMenuObj = GetHostContextMenuItemVisibility(contextMenuClickedItem))
                {
                    if (_hostListContextMenuObj != null)
                    {
                        ContextMenu _mnuHostListContextMenu = (ContextMenu)Resources["HostContextMenuItem"];

                        //assign _hostListContextMenuObj to _mnuHostListContextMenu
                        CreateHostContextMenu(_mnuHostListContextMenu, _hostListContextMenuObj, contextMenuClickedItem);

                        // The menu is only assigned when at least one item ended up visible;
                        // otherwise false is returned and the window's ContextMenu keeps its
                        // previous value.
                        if (_hostListContextMenuObj.IsContextMenuVisible)
                        {
                            _mnuHostListContextMenu.HorizontalOffset = offSet;
                            ContextMenu = _mnuHostListContextMenu;

                            if (contextMenuClickedItem != null)
                            {
                                // Records which host the open menu belongs to, so a later click on
                                // a menu item can find the machine, user, group and scheduler id.
                                UpdateHostContextMenuToDictionary(contextMenuClickedItem.MachineID, contextMenuClickedItem.UserName, contextMenuClickedItem.GroupInfo, contextMenuClickedItem.ResourceSchedulerUid);
                            }
                            // Region 1 is disposed here on the success path as well as by the
                            // using block, so its Dispose must tolerate being called twice.
                            _hostListContextMenuObj.contextMenuRegion1.Dispose();
                            return true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowContextMenuForSelectedHostComputer : " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Get Visibility of the context menu item for the Host Computer operation
        /// </summary>
        /// <param name="contextMenuClickedItem">Clicked host item</param>
        /// <returns>returns HostContextMenuVisibilty object, contains visibility of host context menu</returns>
        private HostContextMenu GetHostContextMenuItemVisibility(RemoteHostModel contextMenuClickedItem)
        {
            // Created before the try so a failure partway through still returns a usable object
            // with whatever flags were set before the exception.
            HostContextMenu _hostContextMenuVisibility = new HostContextMenu();

            try
            {
                /*   contextMenuClickedItem null condition check added as linux perf issue
                 *   cannot get list item click so both list and icon menu items will be visible
                 *   */
                if (contextMenuClickedItem != null)
                {
                    //validation properties
                    var isSelfComputer = contextMenuClickedItem.ShowSelfComputer == Visibility.Visible;
                    int hostStatus = contextMenuClickedItem.HostStatus;
                    int hostOS = contextMenuClickedItem.HostOS;
                    string hostName = contextMenuClickedItem.HostName;
                    string machineID = contextMenuClickedItem.MachineID;
                    // A GroupInfo of "-2" is not used as the group itself; the real group is
                    // looked up with GetOrginalGroupInfoFromRA so the later "-3" checks see the
                    // actual value.
                    string hostGroupInfo = contextMenuClickedItem.GroupInfo != "-2" ? contextMenuClickedItem.GroupInfo : GetOrginalGroupInfoFromRA(contextMenuClickedItem);
                    var userPlan = GetUserPlanTye();
                    int hostVersion = contextMenuClickedItem.iHostVersion;
                    string hostOSVersion = contextMenuClickedItem.HostOSVersion;
                    bool isSchedulerHost = contextMenuClickedItem.IsSchedulerItem;

                    int winHostOSVersion = 0;
                    if (hostOS == 1)
                    {
                        // HostOSVersion may be null, and Replace would then throw; the empty catch
                        // leaves the version at 0 rather than aborting the whole menu build.
                        try
                        {
                            // Windows OS versions are compared as digits with the dots removed, so
                            // "6.1" becomes 61 and "10.0" becomes 100. A version that does not
                            // parse leaves winHostOSVersion at 0, which hides Restart and Restart
                            // Safe for Windows hosts, since both need at least 61.
                            int.TryParse(contextMenuClickedItem.HostOSVersion.Replace(".", ""), out winHostOSVersion);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    //Context menu 1
                    _hostContextMenuVisibility.contextMenuRegion1.DisableNow = IsDisableNowVisibile(isSelfComputer, hostStatus);
                    // The classic viewer entry appears only in single-connect-button mode, for
                    // other computers with no display message and a version that passes the
                    // performance check, and only when the server-side connect button would be
                    // visible.
                    if (!IsDualConnectButton && !isSelfComputer && string.IsNullOrEmpty(contextMenuClickedItem.DisplayMessage) && VersionCheckForPerformanceHost(contextMenuClickedItem))
                    {
                        Visibility serversideButtonVisibility = Visibility.Collapsed;
                        Visibility clientsideButtonVisibility = Visibility.Collapsed;
                        IsConnectButtonVisible(contextMenuClickedItem, ref serversideButtonVisibility, ref clientsideButtonVisibility);
                        if (serversideButtonVisibility == Visibility.Visible)
                            _hostContextMenuVisibility.contextMenuRegion1.ClassicViewer = true;
                    }

                    _hostContextMenuVisibility.contextMenuRegion1.CommandLineViewer = IsCommandLineViewerVisible(isSelfComputer, hostStatus, hostOS, hostVersion, hostOSVersion);

                    //Context menu 2
                    _hostContextMenuVisibility.contextMenuRegion2.SelfPersonalKey = IsPersonalKeyVisibile(isSelfComputer, hostStatus);
                    if (IsShareComputerVisible(hostStatus, hostGroupInfo))
                    {
                        // Flag9 == "1" marks a host that is already shared, so Manage Share
                        // replaces Share Computer; the two are never shown together.
                        if (contextMenuClickedItem.Flag9 == "1")
                        {
                            _hostContextMenuVisibility.contextMenuRegion2.ManageShare = true;
                        }
                        else
                        {
                            _hostContextMenuVisibility.contextMenuRegion2.ShareComputer = true;
                        }
                    }

                    _hostContextMenuVisibility.contextMenuRegion2.EnableBackup = IsEnableBackupVisible(contextMenuClickedItem);

                    //Context menu 3
                    _hostContextMenuVisibility.contextMenuRegion3.Rename = IsRenameVisibile(hostStatus, hostGroupInfo, isSchedulerHost);
                    _hostContextMenuVisibility.contextMenuRegion3.Move = IsSupportsMoveComputer();
                    _hostContextMenuVisibility.contextMenuRegion3.Comments = IsCommentsVisible(hostGroupInfo);

                    //Context menu 4 (sub menu)
                    _hostContextMenuVisibility.contextMenuRegion4.DesktopShortcutRegion = GetDesktopShortCutSubRegion(hostName, machineID, isSelfComputer, hostOSVersion, hostOS, hostVersion, isSchedulerHost);

                    //Context menu 5
                    _hostContextMenuVisibility.contextMenuRegion5.Restart = IsRebootVisibile(isSelfComputer, hostStatus, hostOS, hostVersion, winHostOSVersion, hostOSVersion);
                    _hostContextMenuVisibility.contextMenuRegion5.RestartSafe = IsSafeRebootVisibile(isSelfComputer, hostStatus, hostOS, hostVersion, winHostOSVersion);

                    //Context menu 6
                    _hostContextMenuVisibility.contextMenuRegion6.ClearCredentials = IsClearCredVisibile(isSelfComputer, hostName, machineID);

                    //Context menu 7
                    _hostContextMenuVisibility.contextMenuRegion7.Remove = IsRemoveVisibile(isSelfComputer, hostStatus, hostOS, hostGroupInfo, isSchedulerHost);

                }
                else
                {
                   // With no clicked item, every entry stays at its default except Move, which
                   // depends only on the user's role and group count.
                   _hostContextMenuVisibility.contextMenuRegion3.Move = IsSupportsMoveComputer(); 
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetHostContextMenuItemVisibility : " + ex.ToString());
            }

            return _hostContextMenuVisibility;
        }

        /// <summary>
        /// update visibilty of the host context menu item depends on onclicked item
        /// </summary>
        /// <param name="hostContextMenu">host list context menu item</param>
        /// <param name="contextMenuItemObj">visibilty item</param>
        private void CreateHostContextMenu(ContextMenu hostContextMenu, HostContextMenu contextMenuItemObj, RemoteHostModel contextMenuClickedItem)
        {
            try
            {
                foreach (var item in hostContextMenu.Items)
                {
                    if (item is FrameworkElement fe)
                    {
                        // Items are matched by Tag against HostOperationVisibilityMap; untagged or
                        // unmapped items are left as defined in XAML.
                        if (fe.Tag is ContextMenuMachineOperation eMachineOperation && HostOperationVisibilityMap.TryGetValue(eMachineOperation, out var condition))
                        {
                            var menuItem = item as MenuItem;
                            if (menuItem == null)
                            {
                                var menuSeparator = item as Separator;
                                if (menuSeparator == null)
                                    continue;

                                UpdateContextMenuSeparatorVisibilty(menuSeparator, condition(contextMenuItemObj));
                                continue;
                            }

                            // These two operations need extra work before visibility is applied:
                            // the personal key header text and the shortcut submenu children.
                            switch (eMachineOperation)
                            {
                                case ContextMenuMachineOperation.SetPersonalKey:
                                    // A null clicked item gives an empty Flag1, which selects the
                                    // "set" header rather than "edit" when a header applies.
                                    string personalKeySet = contextMenuClickedItem != null ? contextMenuClickedItem.Flag1 : string.Empty;
                                    UpdatePersonalKeyContextMenuHeader(menuItem, contextMenuItemObj, personalKeySet, condition);
                                    break;
                                case ContextMenuMachineOperation.DesktopShortcut:
                                    // Submenu items are refreshed even when the parent ends up
                                    // hidden, so they are correct the next time it shows.
                                    UpdateDesktopShortcutContextMenuSubItems(menuItem, contextMenuItemObj);
                                    break;
                            }
                            UpdateContextMenuItemVisibilty(menuItem, condition(contextMenuItemObj));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CreateHostContextMenu: " + ex.ToString());
            }
        }

        /// <summary>
        /// Update desktop shortcut context menu sub items - which have desktop short cut parent
        /// </summary>
        /// <param name="hostMenuItem">Host context menu item</param>
        /// <param name="contextMenuItemObj">Host context menu items visibility</param>
        private void UpdateDesktopShortcutContextMenuSubItems(MenuItem hostMenuItem, HostContextMenu contextMenuItemObj)
        {
            foreach (var item in hostMenuItem.Items)
            {
                if(item is FrameworkElement fe)
                {
                    if(fe.Tag is ContextMenuMachineOperation eMachineOperation && HostOperationVisibilityMap.TryGetValue(eMachineOperation, out var condition))
                    {
                        var menuItem = item as MenuItem;
                        if (menuItem == null)
                        {
                            var menuSeparator = item as Separator;
                            if (menuSeparator == null)
                                continue;

                            UpdateContextMenuSeparatorVisibilty(menuSeparator, condition(contextMenuItemObj));
                            continue;
                        }
                        UpdateContextMenuItemVisibilty(menuItem, condition(contextMenuItemObj));
                    }
                }
            }
        }

        /// <summary>
        /// Update personal key context menu - header based on personal key set #
        /// </summary>
        /// <param name="hostMenuItem">Host context menu item</param>
        /// <param name="contextMenuItemObj">Host context menu visibility</param>
        /// <param name="setPersonalKey">Set personal key value</param>
        private void UpdatePersonalKeyContextMenuHeader(MenuItem hostMenuItem, HostContextMenu contextMenuItemObj, string setPersonalKey, Func<HostContextMenu, bool> visibilityFunc)
        {
            // The header is only rewritten when the item will be visible.
            if (visibilityFunc(contextMenuItemObj))
            {
                //get the item header
                string itemHeader = string.Empty;
                GetPersonalKeyHeader(setPersonalKey, ref itemHeader);
                hostMenuItem.Header = itemHeader;
            }
        }

        /// <summary>
        /// Method to check whether the disable now option to be visble or not
        /// </summary>
        /// <param name="isSelfComputer">Is self computer</param>
        /// <param name="machineStatus">Machine status #</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsDisableNowVisibile(bool isSelfComputer, int machineStatus)
        {
            //Condition to show disable now
            /* HostStatus : Off = 0, Online = 1, Away = 2
             * Disable now should display only if committed online status - 1 or away status - 2
             */
            if (isSelfComputer && machineStatus != (int)Status.Offline)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to check whether the personal key for self computer would to be visble or not
        /// </summary>
        /// <param name="isSelfComputer">Is self computer</param>
        /// <param name="machineStatus">Machine Status #</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsPersonalKeyVisibile(bool isSelfComputer, int machineStatus)
        {
            //Condition to show set personal key/ change personal key
            /* HostStatus : Off = 0, Online = 1, Away = 2
             * Personal Key should not display only if committed connecting status - 2
             */
            if (isSelfComputer && machineStatus != (int)Status.Connecting)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Menu header for personal key, either Set personal key / Change personal key
        /// </summary>
        /// <param name="personalKeySet">Set personal key</param>
        /// <param name="itemHeader">Host computer item header</param>
        private void GetPersonalKeyHeader(string personalKeySet, ref string itemHeader)
        {
            // Roles matching neither branch leave the header empty.
            if (ObjUt.SuperAdmin || (ObjUt.User && IsNewUser()))
            {
                // Flag1 == "1" means a personal key already exists, so the entry reads Edit Key
                // instead of Set Personal Key.
                itemHeader = personalKeySet == "1" ? Properties.strings.String_EditKey : Properties.strings.String_SetPersonalKey;
            }
            else if (ObjUt.User)
            {
                itemHeader = Properties.strings.String_ChangePK;
            }
        }

        /// <summary>
        /// Method to check whether the share option to be visble or not
        /// </summary>
        /// <param name="machineStatus">Machine Status #</param>
        /// <param name="groupInfo">Group Name</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsShareComputerVisible(int machineStatus, string groupInfo)
        {
            // Settings are stored in an INI section named after the signed-in user, read from the
            // DesktopIconClick section.
            var wanNamecha = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            var plancatedesc = ConfigurationIniFile.GetInstance.Read("plan_desc", wanNamecha);

            // Sharing is unavailable on the "consumer/soho" and "free" plans, compared
            // case-insensitively; a missing plan value counts as supported.
            bool isShareSupported = !(string.Equals(plancatedesc, "consumer/soho", System.StringComparison.OrdinalIgnoreCase) || string.Equals(plancatedesc, "free", System.StringComparison.OrdinalIgnoreCase));

            //Condition Share now
            /* HostStatus : Off = 0, Online = 1, Away = 2
            * Should not display the  option if the committed status is 2
            * Should not display the  option if the self computer info is "-3"
            */
            if ((ObjUt.User && isShareSupported) && machineStatus != (int)Status.Connecting && groupInfo != "-3")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to check whether the backup option to be visble or not
        /// </summary>
        /// <param name="hostItem">Host item</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsEnableBackupVisible(RemoteHostModel hostItem)
        {
            try
            {
                // Backup is offered only in the RemotePC product, and not for shared, "-3" or
                // scheduler hosts.
                if (ProductInfo.ProductType != ProductTypeEnum.RemotePC)
                {
                    return false;
                }
                if (hostItem.CurrentGroupName == Properties.strings.ShareComputer || hostItem.GroupInfo == "-3" || hostItem.IsSchedulerItem)
                {
                    return false;
                }

                if (ObjUt.User || ObjUt.SuperAdmin)
                {
                    if (hostItem.HostOS == (int)OSType.Windows || hostItem.HostOS == (int)OSType.Mac)//Windows & Mac
                    {
                        if (hostItem.HostStatus == (int)Status.Online || hostItem.HostStatus == (int)Status.Connecting)
                        {
                            // Flag7 empty, "0" or "2" allows the backup offer; any other value
                            // hides it.
                            if (string.IsNullOrEmpty(hostItem.Flag7) || hostItem.Flag7 == "0" || hostItem.Flag7 == "2")
                            {
                                var wanNamecha = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                var backuptabplan = ConfigurationIniFile.GetInstance.Read("Backup_Plan_Activated", wanNamecha);
                                // Shown only when backup is not yet activated; if the setting is
                                // missing, ToLower on null throws and the catch returns false.
                                if (backuptabplan.ToLower() == "false")
                                {
                                    return true;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ExIsEnableBackupVisible)
            {
                Log.WriteLogFile("E @ IsEnableBackupVisible [" + ExIsEnableBackupVisible.ToString() + "]");
            }
            return false;
        }

        /// <summary>
        /// Method to check whether the rename option to be visble or not
        /// </summary>
        /// <param name="machineStatus">Machine Status #</param>
        /// <param name="groupInfo">Group Info</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsRenameVisibile(int machineStatus, string groupInfo, bool isSchedulerHost)
        {
            //Scheduler host should not show this option
            if (isSchedulerHost)
            {
                return false;
            }

            //Condition to rename
            /* HostStatus : Off = 0, Online = 1, Away = 2
            * Should display the option only if the committed status is 1
            * Should not display the  option if the self computer info is "-3"
            */
            if (!ObjUt.SubUser && machineStatus == (int)Status.Online && groupInfo != "-3")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to check whether the restart option to be visble or not
        /// </summary>
        /// <param name="isSelfComputer"> Is self computer </param>
        /// <param name="machineStatus">Machine Status #</param>
        /// <param name="machineOS">machine OS #</param>
        /// <param name="hostVersion">Host version</param>
        /// <param name="winHostOSVersion">Windows Host OS version</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsRebootVisibile(bool isSelfComputer, int machineStatus, int machineOS, int hostVersion, int winHostOSVersion, string hostOSVersion)
        {
            if (!isSelfComputer && machineStatus == (int)Status.Online)
            {
                // Each OS has its own minimum host version; Linux builds whose OS version contains
                // "cli" or "pi" are excluded.
                if ((machineOS == (int)OSType.Mac && hostVersion > 769) || (machineOS == (int)OSType.Windows && hostVersion > 7614 && winHostOSVersion >= 61)
                    || (machineOS == (int)OSType.Linux && hostVersion >= 4102 && !hostOSVersion.Contains("cli") && !hostOSVersion.Contains("pi")))
                {
                    // Version checks pass first; the account-level setting can still hide the
                    // entry.
                    return IsReStartSupportforthisaccount();
                }
            }
            return false;
        }


        /// <summary>
        /// Method to check whether the restart safe option to be visble or not
        /// </summary>
        /// <param name="IsSelfComputer">Is self computer</param>
        /// <param name="MachineStatus">Machine Status #</param>
        /// <param name="MachineOS">machine OS #</param>
        /// <param name="HostVersion">Host version</param>
        /// <param name="HostOSVersion">Windows Host OS version</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsSafeRebootVisibile(bool IsSelfComputer, int MachineStatus, int MachineOS, int HostVersion, int HostOSVersion)
        {
            //Condition to restart safe
            /*Should display only othersside onnline computers fot the windows os platform */
            if (!IsSelfComputer && MachineStatus == (int)Status.Online && MachineOS == (int)OSType.Windows && HostVersion > 7614 && HostOSVersion >= 61)
            {
                return IsReStartSupportforthisaccount();
            }

            return false;
        }

        /// <summary>
        /// Method to check whether the restart supported for the logged in account
        /// </summary>
        /// <returns>returns true if supported else false</returns>
        private bool IsReStartSupportforthisaccount()
        {
            //Restart entry in rpc.ini file - null means not added (Server side admin controled )
            var wanNamecha = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            var remoteReboot = ConfigurationIniFile.GetInstance.Read("RemoteReboot", wanNamecha);
            // A missing RemoteReboot value allows restart; only "1" allows it when present, any
            // other value hides it.
            if (string.IsNullOrEmpty(remoteReboot) || remoteReboot == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to check whether the move computer is visble or not
        /// </summary>
        /// <returns>returns true if supported else false</returns>
        public bool IsSupportsMoveComputer()
        {
            // Plain users never get Move.
            if (!ObjUt.User)
            {
                if (ObjUt.SuperAdmin)
                {
                    // Moving needs a target, so at least two groups must exist.
                    if (GroupsList?.Count >= 2)
                    {
                        return true;
                    }
                }
                else if (ObjUt.SubAdmin)
                {
                    if (ObjUt.GroupUser)
                    {
                        // Group-user sub-admins count only groups whose TeamId is not "-1", and
                        // Move is hidden while the scheduler view is shown. A null GroupsList
                        // makes every comparison false.
                        if (GroupsList?.Where(x => x.TeamId != "-1").Count() >= 2 && !IsSchedulerUIVisible)
                        {
                            return true;
                        }
                    }
                    else if (GroupsList?.Count >= 2)
                    {
                        return true;
                    }
                }
                else if (ObjUt.SubUser)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Method to check whether the notes is visble or not
        /// </summary>
        /// <param name="groupInfo">Group Info</param>
        /// <returns>returns true if supported else false</returns>
        private bool IsCommentsVisible(string groupInfo)
        {
            if (groupInfo != "-3")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to check if credentials for clearing exist
        /// </summary>
        /// <param name="isSelfComputer">Is self computer</param>
        /// <param name="machineName">Machine Name</param>
        /// <param name="machineID">Machine ID</param>
        /// <returns>returns true if credentials exist else false</returns>
        private bool IsClearCredVisibile(bool isSelfComputer, string machineName, string machineID)
        {
            string hostInfoXMLKey = GetHostDescriptionXMLKey(machineName, machineID);
            // Shown for other computers when any of the three credential stores has an entry for
            // this host.
            if (!isSelfComputer && (IsCredentialsExistsInXML(hostInfoXMLKey) || IsCredentialsExistsInPerformanceJson(machineID) || IsCmdCredentialsExistsInXML(machineID)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to check whether the remove option to be visble or not
        /// </summary>
        /// <param name="isSelfComputer">Self computer info</param>
        /// <param name="machineStatus">Machine Status</param>
        /// <param name="machineOS">Machine OS</param>
        /// <param name="groupInfo">Group Name</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsRemoveVisibile(bool isSelfComputer, int machineStatus, int machineOS, string groupInfo, bool isSchedulerHost)
        {
            //Scheduler host should not show this option
            if (isSchedulerHost)
            {
                return false;
            }

            //Condition to remove
            if (IsRemoveSupportforthisaccount())
            {
                // This lets every other computer through and hides Remove for the local computer
                // only while it is connecting.
                if (!isSelfComputer || machineStatus != (int)Status.Connecting)
                {
                    if (groupInfo != "-3")
                    { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// Method to check whether the remove supports for the logged in account
        /// </summary>
        /// <returns>returns true if supported else false</returns>
        private bool IsRemoveSupportforthisaccount()
        {
            //Condition to show remove host option - For admin & user its allowed by default , for subadmin - delete only allowed if permission is true
            if (ObjUt.SuperAdmin || ObjUt.User)
            {
                return true;
            }
            else if (ObjUt.SubAdmin)
            {
                var wanNamecha = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var deletecomputer = ConfigurationIniFile.GetInstance.Read("delete_computer", wanNamecha);
                // Sub-admins need delete_computer set to "true", case-insensitive; a missing value
                // denies removal.
                if (!string.IsNullOrEmpty(deletecomputer))
                {
                    return deletecomputer.ToLower() == "true";
                }
            }
            return false;
        }

        /// <summary>
        /// Method to return desktop shortcut sub group (Having submenus for FT and RA)
        /// </summary>
        /// <param name="machineName">Machine name</param>
        /// <param name="machineID">Machine ID</param>
        /// <param name="isSelfMachine">True if self machine</param>
        /// <param name="hostOSVersion">Host OS Version</param>
        /// <param name="machineOS">Host OS</param>
        /// <param name="hostVersion">Host version</param>
        /// <param name="isSchedulerHost">Scheduler host</param>
        /// <returns>ContextMenuRegion4Sub - Visibity of 4th menu group - in radcontext menu</returns>
        private ContextMenuRegion4Sub GetDesktopShortCutSubRegion(string machineName, string machineID, bool isSelfMachine, string hostOSVersion, int machineOS, int hostVersion, bool isSchedulerHost)
        {
            ContextMenuRegion4Sub desktopShortCutSubRegion = new ContextMenuRegion4Sub();
            // Shortcuts are not offered for the local computer, scheduler hosts, the Store app,
            // Windows 7, or host names with special Windows characters.
            if (!isSelfMachine && !isSchedulerHost && !GalviRio.CommonClasses.IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI() && !CommonMethods.GetInstance.IsWindows7()
                && !UnicodeConversionUtility.GetInstance.IsWindowsSpecialChar(machineName))
            {
                // OS versions containing "-cb" get no remote access shortcut, but may still get a
                // file transfer one.
                if (!hostOSVersion.Contains("-cb"))
                {
                    var RAShortcutChk = GalviRio.CommonClasses.ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted(machineID, "RA");
                    // An existing .lnk switches the entry from Create to Delete, so exactly one of
                    // the pair is shown.
                    if (RAShortcutChk)
                    {
                        desktopShortCutSubRegion.contextMenuRegion4Sub1.DeleteRemoteAccessShortcut = true;
                    }
                    else
                    {
                        desktopShortCutSubRegion.contextMenuRegion4Sub1.CreateRemoteAccessShortcut = true;
                    }
                }

                if (IsFTEnabledForHost(machineOS, hostOSVersion, hostVersion) == Visibility.Visible)//FT
                {
                    var FTShortcutChk = GalviRio.CommonClasses.ShortcutFeatureMethods.GetInstance.ChecklnkFileExisted(machineID, "FT");
                    if (FTShortcutChk)
                    {
                        desktopShortCutSubRegion.contextMenuRegion4Sub2.DeleteFileTransferShortcut = true;
                    }
                    else
                    {
                        desktopShortCutSubRegion.contextMenuRegion4Sub2.CreateFileTransferShortcut = true;
                    }
                }
            }
            return desktopShortCutSubRegion;
        }

        /// <summary>
        /// Method to command line viwer is visible or not
        /// </summary>
        /// <param name="isSelfMachine">Is self machine</param>
        /// <param name="machineStatus">Machine Status #</param>
        /// <param name="machineOS">machine OS #</param>
        /// <param name="hostVersion">Host version</param>
        /// <param name="hostOSVersion">Host OS Version</param>
        /// <returns>returns true if menu to be visble else false</returns>
        private bool IsCommandLineViewerVisible(bool isSelfMachine, int machineStatus, int machineOS, int hostVersion, string hostOSVersion)
        {
            // Command line viewer needs another computer that is online or connecting, plus a
            // per-OS minimum host version; Linux "cli" and "pi" builds are excluded.
            if (!isSelfMachine && (machineStatus == (int)Status.Online || machineStatus == (int)Status.Connecting))
            {
                if ((machineOS == (int)OSType.Windows && hostVersion >= 7684)
                    || (machineOS == (int)OSType.Mac && hostVersion >= 7733)
                    || (machineOS == (int)OSType.Linux && hostVersion >= 4195 && !hostOSVersion.Contains("cli") && !hostOSVersion.Contains("pi")))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// to update the Visibilty of thr ContextMenu Item
        /// </summary>
        /// <param name="radMenuItem">Host Context menu item</param>
        /// <param name="isRadMenuVisible">menu item visibility</param>
        private void UpdateContextMenuItemVisibilty(MenuItem radMenuItem, bool isRadMenuVisible)
        {
            radMenuItem.Visibility = isRadMenuVisible ? Visibility.Visible : Visibility.Collapsed;
            // Hidden items are also disabled so keyboard access cannot trigger them.
            radMenuItem.IsEnabled = isRadMenuVisible;
        }

        /// <summary>
        /// to update the Visibility of the context menu separator
        /// </summary>
        /// <param name="radMenuSeparator">context menu Separator</param>
        /// <param name="isRadSeparatorVisible">separator visibility</param>
        private void UpdateContextMenuSeparatorVisibilty(Separator radMenuSeparator, bool isRadSeparatorVisible)
        {
            radMenuSeparator.Visibility = isRadSeparatorVisible ? Visibility.Visible : Visibility.Collapsed;
            radMenuSeparator.IsEnabled = isRadSeparatorVisible;
        }

        #endregion Machine OPeration

        #region RPC_With_CoreViewer

        /// <summary>
        /// the method creates the Pipe to read the any client call
        /// </summary>
        private void CreateCoreviewerPipe()
        {
            try
            {
                // Guards against starting a second server on the same pipe name when this method
                // is called again.
                if (CoreViewerPipeServer == null)
                {
                    //This is used for Linux, to read the pipe, as in Linux. we are using same pipe name
                    string _strPipeName = ConfigurationIniFile.GetInstance.Read("Pipe", "General Settings");
                    
                    // The pipe name is "RPC" followed by the configured suffix; an empty setting
                    // gives the plain name "RPC".
                    CoreViewerPipeServer = new Launch.CoreViewerPipeServer() { PipeName = @"\\.\pipe\RPC" + _strPipeName };
                    CoreViewerPipeServer.Start();

                    Log.WriteLogFile("CreateCoreviewerPipe created [" + _strPipeName + "]");

                    // The reader thread is started only when the pipe server is first created, so
                    // at most one reader runs for this window.
                    ThreadFunctions.CreateThread(ReadCoreViewerPipeMessages, ref objListOfThreads.ReadCoreViewerPipeMessagesThread);
                }
                else
                {
                    Log.WriteLogFile("CreateCoreviewerPipe already created");
                }
            }
            catch (Exception _exe)
            {
                Log.WriteLogFile("E @ CreateCoreviewerPipe : " + _exe.ToString());
            }
        }

        /// <summary>
        /// Reads pipe messages from Coreviewer client applications
        /// </summary>
        private void ReadCoreViewerPipeMessages()
        {
            Log.WriteLogFile("CoreViewer Pipe Message : ReadCoreViewerPipeMessages Started");

            while (true)
            {
                try
                {
                    try
                    {
                        // Blocks until the pipe queue signals a message. If the wait throws, the
                        // loop pauses 1.5 seconds and still tries to dequeue, so the dequeue must
                        // cope with an empty queue.
                        GalviRio.Launch.CoreViewerPipeMessageQue.GetInstance.CoreviewerMsgSemaphore.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages WaitOne : " + ex.ToString());
                        Thread.Sleep(1500);
                    }

                    string _strMsg = GalviRio.Launch.CoreViewerPipeMessageQue.GetInstance.DequeMessage();
                    Log.WriteLogFile("Pipe Message from CoreViewer : " + _strMsg);
                    // Messages are '|' separated; field 0 names the CoreViewerPipeMsg value and
                    // the whole list, including field 0, is passed on.
                    List<string> _objCoreviewerMessageParam = _strMsg.Split('|').ToList();

                    //pull pipe name from Coreviewer
                    string strCoreviewerPipeMsg = _objCoreviewerMessageParam.ElementAtOrDefault(0) ?? string.Empty;
                    if (!Enum.TryParse(strCoreviewerPipeMsg, out CoreViewerPipeMsg fileMsg))
                    {
                        Log.WriteLogFile("CoreViewer Pipe Message : Invalid protocol received: " + strCoreviewerPipeMsg);
                        // An unrecognised message type is skipped, and the reader goes on to
                        // wait for the next viewer message.
                        continue;
                    }

                    ProcessStatusMessageFromCoreViewer(fileMsg, _objCoreviewerMessageParam);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ ReadCoreViewerPipeMessages : " + ex.ToString());
                }
            }
        }
        #endregion RPC_With_CoreViewer
    }
}
