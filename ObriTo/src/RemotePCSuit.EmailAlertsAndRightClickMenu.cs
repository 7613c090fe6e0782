/*
 * Partial window code that sends computer-change email alerts on background threads and handles
 * mouse, expand/collapse and right-click events for the group and computer lists. Each
 * Send…EmailAlert method starts an STA thread that runs its matching …Request method, which builds
 * an EmailAlerts object and logs the outcome; nothing here waits for those threads. The
 * expand/collapse handlers flip the shared App.IfGroupIsExpanded flag and keep the icon, the
 * tooltip and every group's IsExpanded in step with it. GroupListView_ContextMenuOpening decides
 * on each right-click whether to prepare the group menu, suppress it, or pass a computer entry to
 * OpenRightClickContextMenu, which computes per-item visibility flags, a shared width and the
 * separators on the window's DownArrowContextMenu resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObriTo.Common;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;

namespace ObriTo
{
    /// <summary>
    /// RemotePCSuit
    /// </summary>
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region Email Alert Methods
        /// <summary>
        /// This Method used to initiate email alert
        /// </summary>
        private void SendRemoveEmailAlert(string machinename)
        {
            // A null or empty name starts no thread and sends no alert.
            if (string.IsNullOrEmpty(machinename))
            {
                return;
            }
            try
            {
                // The lambda captures machinename and runs SendRemoveEmailAlertRequest on a new
                // thread, so the UI thread does not block while the alert is sent. The thread is
                // never joined, so this method returns before the outcome is known.
                Thread remveAlertThread = new Thread(() => SendRemoveEmailAlertRequest(machinename));
                // The apartment state can only be set before Start, which is why it is set here
                // first.
                remveAlertThread.SetApartmentState(ApartmentState.STA); ;
                remveAlertThread.Start();
            }
            catch (Exception ex)
            {
                // Only failures to create or start the thread reach this catch. Exceptions inside
                // the alert request are caught and logged on the worker thread itself.
                RPCSuiteLog.WriteLogFile("Error While Sending remove computer email alert. Exception : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to send email alert to remove computer
        /// </summary>
        private void SendRemoveEmailAlertRequest(string computerName)
        {
            // Guarded again, so a direct call with an empty name returns without creating
            // EmailAlerts or writing a log entry.
            if (string.IsNullOrEmpty(computerName))
            {
                return;
            }
            // A ref argument must be definitely assigned. Starting empty also means the failure
            // log prints an empty result when the call writes nothing back.
            string result = string.Empty;
            try
            {
                EmailAlerts removeAlert = new EmailAlerts();

                // Success is logged only when RemoveComputer returns true and also fills a
                // non-empty result. A true return with an empty result is logged as a failure.
                if (removeAlert.RemoveComputer(computerName, ref result) && !string.IsNullOrEmpty(result))
                {

                    // The result text returned through ref is written as is, for example whatever
                    // status text RemoveComputer produced.
                    RPCSuiteLog.WriteLogFile("Email Alert status for remove computer ,Result : " + result);

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for remove computer ,Result : " + result);
                }

            }
            catch (Exception ex)
            {
                // Exceptions thrown by EmailAlerts are logged here on the worker thread and go no
                // further.
                RPCSuiteLog.WriteLogFile("Error while sending email alert for  remove computer ,Error : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to initiate email alert
        /// </summary>
        public void SendRenameEmailAlert(string computerName, string newComputerName)
        {
            try
            {
                // Both names are base64-decoded inside the lambda, so ConvertFromBase64 runs on
                // the new thread. The emptiness check in SendRenameEmailAlertRequest therefore
                // applies to the decoded names. Unlike the other Send methods, nothing is checked
                // before the thread starts.
                Thread renameAlertThread = new Thread(() => SendRenameEmailAlertRequest(Utilities.ConvertFromBase64(computerName, "0"), Utilities.ConvertFromBase64(newComputerName, "0")));
                // STA is set before Start, as in the other alert launchers.
                renameAlertThread.SetApartmentState(ApartmentState.STA);
                renameAlertThread.Start();
            }
            catch (Exception ex)
            {
                // Logged on the calling thread when the thread cannot be created or started.
                RPCSuiteLog.WriteLogFile("Error While Sending Rename computer email alert. Exception : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to send email alert to rename computer
        /// </summary>
        private void SendRenameEmailAlertRequest(string computerName, string newComputerName)
        {
            // Both the decoded old name and the decoded new name must be non-empty before
            // RenameComputer is called; if either is missing, nothing is logged.
            if (string.IsNullOrEmpty(computerName) || string.IsNullOrEmpty(newComputerName))
            {
                return;
            }
            string result = string.Empty;
            try
            {
                EmailAlerts removeAlert = new EmailAlerts();

                // The rule is the same as for the remove alert: a true return with an empty result
                // still goes to the failure log.
                if (removeAlert.RenameComputer(computerName, newComputerName, ref result) && !string.IsNullOrEmpty(result))
                {

                    RPCSuiteLog.WriteLogFile("Email Alert status for rename computer ,Result : " + result);

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for rename computer ,Result : " + result);
                }

            }
            catch (Exception ex)
            {
                // Exceptions from EmailAlerts during rename are logged and swallowed on the worker
                // thread.
                RPCSuiteLog.WriteLogFile("Error while sending email alert for  rename computer ,Error : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to initiate email alert
        /// </summary>
        private void SendDisabledEmailAlert(string machineName)
        {
            // An empty machine name returns before any thread is created.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            try
            {
                // The disable alert runs on its own STA thread and is not awaited.
                Thread disableAlertThread = new Thread(() => SendDisabledEmailAlertRequest(machineName));
                disableAlertThread.SetApartmentState(ApartmentState.STA);
                disableAlertThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error While Sending disable computer email alert. Exception : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to send email alert to disable computer
        /// </summary>
        private void SendDisabledEmailAlertRequest(string machineName)
        {
            // The name is checked again, so a direct call with an empty name does nothing.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            string result = string.Empty;
            try
            {
                EmailAlerts removeAlert = new EmailAlerts();

                // The alert is logged as a success only for a true return from DisableComputer
                // with a non-empty result; any other outcome is logged as a failure.
                if (removeAlert.DisableComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
                {

                    RPCSuiteLog.WriteLogFile("Email Alert status for disbale computer ,Result : " + result);

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for disbale computer ,Result : " + result);
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while sending email alert for  disbale computer ,Error : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to initiate email alert
        /// </summary>
        private void SendRestartEmailAlert(string machineName)
        {
            // An empty machine name skips the restart alert entirely.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            try
            {
                // Runs SendRestartEmailAlertRequest on a new STA thread that is never joined.
                Thread restartAlertThread = new Thread(() => SendRestartEmailAlertRequest(machineName));
                restartAlertThread.SetApartmentState(ApartmentState.STA);
                restartAlertThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error While Sending restart computer email alert. Exception : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to send email alert to restart computer
        /// </summary>
        private void SendRestartEmailAlertRequest(string machineName)
        {
            // The same guard as the launcher, for direct calls.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            string result = string.Empty;
            try
            {
                EmailAlerts removeAlert = new EmailAlerts();

                // A true return from RestartComputer still counts as a failure in the log when
                // result comes back empty.
                if (removeAlert.RestartComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
                {

                    RPCSuiteLog.WriteLogFile("Email Alert status for restart computer ,Result : " + result);

                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for restart computer ,Result : " + result);
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while sending email alert for  restart computer ,Error : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to initiate email alert
        /// </summary>
        private void SendUnistallEmailAlert(string machineName)
        {
            // An empty machine name skips the uninstall alert.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            try
            {
                // Runs SendUnistallEmailAlertRequest on a new STA thread that is never joined.
                Thread unistallAlertThread = new Thread(() => SendUnistallEmailAlertRequest(machineName));
                unistallAlertThread.SetApartmentState(ApartmentState.STA);
                unistallAlertThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error While Sending unistall computer email alert. Exception : " + ex?.Message);
            }
        }

        /// <summary>
        /// This Method used to send email alert to unistall computer
        /// </summary>
        private void SendUnistallEmailAlertRequest(string machineName)
        {
            // The same guard as the launcher, for direct calls.
            if (string.IsNullOrEmpty(machineName))
            {
                return;
            }
            string result = string.Empty;
            try
            {
                EmailAlerts removeAlert = new EmailAlerts();

                // The outcome is decided by both the return value of UnistallComputer and a
                // non-empty result, as in the other alert requests.
                if (removeAlert.UnistallComputer(machineName, ref result) && !string.IsNullOrEmpty(result))
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status for unistall computer ,Result : " + result);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Email Alert status failed for unistall computer ,Result : " + result);
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while sending email alert for  unistall computer ,Error : " + ex?.Message);
            }
        }
        #endregion Email Alert Methods

        #region ExpandCollapseIcon_Click
        //2023-05-24
        //Bind function to show Expand and collapse title to mouseover event
        private void ExpandCollapseIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

            // Mouse.OverrideCursor affects the whole application. It is set to Hand only while the
            // window's own cursor is not Wait, so hovering never replaces a busy indicator.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }

            // The hover image shows the action a click would perform: when groups are expanded,
            // the collapse icon appears; otherwise, the expand icon.
            if (App.IfGroupIsExpanded)
            {
                // The image swap needs the sender to be an Image. The tooltip is set on
                // ExpandCollapseIcon by name, and only when that check passes.
                if (sender is Image)
                {
                    (sender as Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/collapse-icon-hover.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
                }
            }
            else
            {
                if (sender is Image)
                {
                    (sender as Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon-hover.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_ExpandGroups;
                }
            }
        }

        //2023-05-24
        //Bind function to show Expand and collapse title to mouseout event
        private void ExpandCollapseIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mirrors MouseEnter: the override goes back to Arrow rather than being cleared, and
            // this is again skipped while the window shows Wait.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }

            // Restores the non-hover icon that matches the current expand state, so after a click
            // the icon reflects the new state once the pointer leaves.
            if (App.IfGroupIsExpanded)
            {
                if (sender is Image)
                {
                    (sender as Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
                }
            }
            else
            {
                if (sender is Image)
                {
                    (sender as Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_ExpandGroups;
                }
            }
        }

        //2023-05-24
        private void ExpandCollapseIcon_Click_Orginal(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The only difference from ExpandCollapseIcon_Click is that this version calls
            // EnableVirtualization after expanding every group; the collapse branch is identical.
            try
            {
                // Calls that pass a null sender leave IsShowRecentlyAlways unchanged; any non-null
                // sender sets it to 1.
                if (sender != null)
                {
                    App.IsShowRecentlyAlways = 1;
                }
                if (!App.IfGroupIsExpanded)
                {
                    App.IfGroupIsExpanded = true;
                    App.IfExpandCollapseClick = true;
                    // ToList takes a snapshot of the group collection, and ForEach then sets
                    // IsExpanded on every group in it.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x => { x.IsExpanded = true; });
                    EnableVirtualization();
                    ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
                }
                else
                {
                    App.IfGroupIsExpanded = false;
                    App.IfExpandCollapseClick = true;
                    Ent_ObsColGrpHostListData.ToList().ForEach(x => { x.IsExpanded = false; });
                    ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_ExpandGroups;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ExpandCollapseIcon_Click [" + ex?.ToString() + "]");
            }
        }

        //2023-05-24
        private void ExpandCollapseIcon_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A null sender skips this flag, so code that calls the handler directly with null
                // does not set IsShowRecentlyAlways.
                if (sender != null)
                {
                    App.IsShowRecentlyAlways = 1;
                }
                // Toggles App.IfGroupIsExpanded and applies it to every group. After a click the
                // icon shows the opposite action; for example, after expanding, the collapse icon
                // and the collapse tooltip appear.
                if (!App.IfGroupIsExpanded)
                {
                    App.IfGroupIsExpanded = true;
                    // IfExpandCollapseClick is set to true on both branches and is not reset
                    // anywhere in this file.
                    App.IfExpandCollapseClick = true;
                    Ent_ObsColGrpHostListData.ToList().ForEach(x => { x.IsExpanded = true; });
                    ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_CollapseGroups;
                }
                else
                {
                    App.IfGroupIsExpanded = false;
                    App.IfExpandCollapseClick = true;
                    Ent_ObsColGrpHostListData.ToList().ForEach(x => { x.IsExpanded = false; });
                    ExpandCollapseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                    this.ExpandCollapseIcon.ToolTip = ObriTo.Properties.strings.String_ExpandGroups;
                }
                // Marking the event handled stops the mouse-down from bubbling further up the
                // icon's parent elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged with the full exception text, including the stack trace.
                RPCSuiteLog.WriteLogFile("Exception @ ExpandCollapseIcon_Click [" + ex?.ToString() + "]");
            }
        }

        #endregion ExpandCollapseIcon_Click

        #region NewToRPC_MouseEnter

        private void NewToRPC_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any pending rename selections are discarded before the sign-up page is opened.
            TobeRenamedList.Clear();
            try
            {
                // Process.Start with a web address opens it through the shell's default handler. A
                // failure is logged rather than shown to the user.
                System.Diagnostics.Process.Start("https://www.portal.example/signup");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception for Signup for old users: " + ex?.Message);
            }
        }

        #endregion NewToRPC_MouseEnter

        #region NewToRPC_MouseEnter

        private void NewToRPC_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Sets an application-wide cursor override, which NewToRPC_MouseLeave resets to Arrow.
            // Unlike the login label handlers, neither checks for the Wait cursor.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        #endregion NewToRPC_MouseEnter

        #region NewToRPC_MouseLeave
        private void NewToRPC_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion NewToRPC_MouseLeave

        #region FTBorder_MouseRightButtonUp_MouseRightButtonDown
        private void FTBorder_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        #endregion FTBorder_MouseRightButtonUp_MouseRightButtonDown

        #region OnlineComputerList_MouseRightButtonDown
        private void ComputerListRefresh()
        {
            // The stored list filter under General Settings selects which list handler runs again.
            // Each handler is called with null sender and event arguments.
            string PresentListView = "0";
            PresentListView = ini.Read("List", "General Settings");
            // Any string other than 0 to 3, including an empty one, takes the default branch and
            // shows all computers.
            switch (PresentListView)
            {
                //All
                case "0":
                    AllComputerList_Click(null, null);
                    break;
                //Online
                case "1":
                    OnlineComputerList_Click(null, null);
                    break;
                //InSession
                case "2":
                    InsessionComputerList_Click(null, null);
                    break;
                //Offline
                case "3":
                    OfflineComputerList_Click(null, null);
                    break;
                //Default
                default:
                    AllComputerList_Click(null, null);
                    break;
            }
        }
        #endregion

        #region RenameGrid_MouseDown

        private void RenameGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closes every inline rename editor: the pending list is cleared, and each host row's
            // rename grid is collapsed with its height reset to 36.
            TobeRenamedList.Clear();
            // ToList copies CompleteHostList, so ForEach runs over a snapshot while the rows are
            // updated.
            CompleteHostList.ToList().ForEach(x =>
            {
                x.RenameGrid = Visibility.Collapsed;
                x.GridHeight = 36;
            });
        }
        #endregion

        #region RenameStPanel_MouseLeftButtonDown

        private void RenameStPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The same reset as RenameGrid_MouseDown, for a click on the rename stack panel.
            TobeRenamedList.Clear();
            CompleteHostList.ToList().ForEach(x =>
            {
                x.RenameGrid = Visibility.Collapsed;
                x.GridHeight = 36;
            });
        }
        #endregion

        #region LoginLabelContent_MouseEnter
        private void LoginLabelContent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Skipped while the window's cursor is Wait, so hovering the login label never hides a
            // busy indicator.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        #endregion
        #region LoginLabelContent_MouseLeave
        private void LoginLabelContent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores Arrow only when the window is not showing Wait, matching the MouseEnter
            // check.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        #endregion

        #region ConnectionButton_MouseRightButtonDown

        private void ConnectionButton_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        #endregion

        #region GroupListView_ContextMenuOpening

        private void GroupListView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Opens a local IniFile for RPCSettings.ini, separate from the ini field used
            // elsewhere in this class.
            IniFile ini = new IniFile("RPCSettings.ini");
            // When the Login key under DesktopIconClick reads exactly false, no menu opens; any
            // other value lets the handler continue.
            if (ini.Read("Login", "DesktopIconClick") == "false")
            {
                e.Handled = true;
                return;
            }
            // Per-open state is reset first, so nothing from an earlier right-click carries over
            // to this one.
            HandleRequestToBringIntoView = true;
            ContextMenuClickedGroup = null;
            GroupName = string.Empty;
            // bHostlist_contextmenu_Opened acts as a one-shot flag. When set, it lets this open go
            // ahead even for group users and is cleared here; when unset, group users get no menu.
            if (!bHostlist_contextmenu_Opened)
            {
                if (App.IsGroupUser)
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                bHostlist_contextmenu_Opened = false;
            }

            try
            {
                try
                {
                    // If OriginalSource is not a FrameworkElement, the as-cast yields null and
                    // reading DataContext throws. Control then falls to the
                    // FrameworkContentElement cast for content elements such as text runs. If that
                    // cast also fails, the outer catch suppresses the menu.
                    ContextMenuClickedGroup = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                }
                catch (Exception)
                {
                    ContextMenuClickedGroup = ((System.Windows.FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                }

                // A DataContext that is not a GroupListDataModel gives null here and goes to the
                // else branch, which hides all four group items and suppresses the menu.
                if (ContextMenuClickedGroup != null)
                {
                    isContextMenuOpened = true;

                    // All group items start hidden, and the branches below reveal only those the
                    // user may use.
                    this.ContextMenuSeparatorGroup.Visibility = Visibility.Hidden;
                    this.ContextMenuRenameGroup.Visibility = Visibility.Hidden;
                    this.ContextMenuDeleteGroup.Visibility = Visibility.Hidden;
                    this.ContextMenuCreateGroup.Visibility = Visibility.Hidden;


                    GroupName = ContextMenuClickedGroup.group_name;
                    // A non-null group_name prepares the group menu. A null one hands the model to
                    // OpenRightClickContextMenu, which reads its machine fields and opens the
                    // window's own menu, so this event is marked handled first.
                    if (GroupName != null)
                    {
                        // Host selections are cleared and their grids hidden before the clicked
                        // group is marked selected, leaving this group as the only selection.
                        UnSelectAllHostGridItems();
                        HideAllSelectedHostGrid();
                        ContextMenuClickedGroup.IsSelected = true;
                        // Only super admins and sub admins get a group menu; for other users the
                        // event is handled and nothing opens.
                        if (App.IsSuperAdmin || App.IsSubAdmin)
                        {
                            // The recently accessed and default groups show only Create, with no
                            // Rename, Delete or separator. For example, right-clicking the default
                            // group shows a single item.
                            if (GroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED || GroupName == ObriTo.Properties.strings.DEFAULT)
                            {
                                this.ContextMenuRenameGroup.Visibility = Visibility.Hidden;
                                this.ContextMenuDeleteGroup.Visibility = Visibility.Hidden;
                                this.ContextMenuCreateGroup.Visibility = Visibility.Visible;
                                this.ContextMenuSeparatorGroup.Visibility = Visibility.Hidden;

                            }
                            else
                            {
                                this.ContextMenuSeparatorGroup.Visibility = Visibility.Visible;
                                this.ContextMenuRenameGroup.Visibility = Visibility.Visible;
                                this.ContextMenuDeleteGroup.Visibility = Visibility.Visible;
                                this.ContextMenuCreateGroup.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }


                    }
                    else
                    {
                        e.Handled = true;
                        OpenRightClickContextMenu(ContextMenuClickedGroup, e);
                    }
                }
                else
                {
                    e.Handled = true;
                    this.ContextMenuSeparatorGroup.Visibility = Visibility.Hidden;
                    this.ContextMenuRenameGroup.Visibility = Visibility.Hidden;
                    this.ContextMenuDeleteGroup.Visibility = Visibility.Hidden;
                    this.ContextMenuCreateGroup.Visibility = Visibility.Hidden;

                }
            }
            catch (Exception)
            {
                // Any exception while resolving or preparing the group menu suppresses the menu
                // without logging.
                e.Handled = true;
                return;
            }


        }

        #endregion

        /// <summary>
        /// Builds and opens the computer menu for one entry. It runs only when the account status
        /// is not S and FreeTrailDays is not 0; in every other case it falls through to the upgrade
        /// dialog at the end of the method.
        /// </summary>
        private void OpenRightClickContextMenu(GroupListDataModel ContextMenuClickedItem, System.Windows.Controls.ContextMenuEventArgs e)
        {
            try
            {
                string AccStatus = string.Empty;
                // The account status and the per-user trial value both come from the ini field,
                // not from the local file opened in the group handler.
                AccStatus = ini.Read("AccountStatus", "General Settings");
                //check the user is free version i.e freetrail day = 0
                string FreeTrailDays = string.Empty;
                // The section name is itself read from ini: the Username value under
                // DesktopIconClick selects the section that holds FreeTrailDays.
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Both an empty status and any status other than S enter this branch. The menu is
                // then built only when FreeTrailDays is not 0.
                if (AccStatus != "S" || string.IsNullOrEmpty(AccStatus))
                {
                    if (FreeTrailDays != "0")
                    {
                        // The window's ContextMenu is replaced with the shared
                        // DownArrowContextMenu resource. Each open reuses that one instance, so
                        // any item not reassigned below keeps its state from the previous open.
                        this.ContextMenu = (System.Windows.Controls.ContextMenu)this.Resources["DownArrowContextMenu"];
                        this.ContextMenu.HorizontalOffset = 0;

                        // A null item returns after the menu has been assigned but before any
                        // selection state changes, and without showing the upgrade dialog.
                        if (ContextMenuClickedItem == null)
                            return;

                        try
                        {
                            // ContextDict is cleared first, so it holds exactly one entry: keyed
                            // by the clicked machine's ID and topic, and pointing at the menu and
                            // the item's group_info.
                            ContextDict.Clear();

                            ContextMenuInfo ctxMenu = new ContextMenuInfo();
                            ctxMenu.MacId = ContextMenuClickedItem.MachineID;
                            ctxMenu.UserTopic = ContextMenuClickedItem.UserTopic;

                            ContextMenuInfoItem ctxMenuItems = new ContextMenuInfoItem();
                            ctxMenuItems.contextMenu = this.ContextMenu;
                            ctxMenuItems.GroupInfo = ContextMenuClickedItem.group_info;
                            ctxMenuItems.contextmenuinfo = ctxMenu;

                            ContextDict.Add(ctxMenu, ctxMenuItems);
                        }

                        catch (Exception ex)
                        {

                        }


                        IsListItemClicked = true;
                        ContextMenuClickedItem.IsItemSelected = true;
                        // The parameter shadows the field of the same name, and this assignment
                        // stores the clicked item in the window field.
                        this.ContextMenuClickedItem = ContextMenuClickedItem;



                        bool IsSelf = false;
                        int MachineStatus = ContextMenuClickedItem.MachineStatus;

                        int OS = ContextMenuClickedItem.MachineOS;
                        string UserPlanType = GetUserPlanTye();
                        string MACHINENAME = ContextMenuClickedItem.MachineName;
                        string MACHINEID = ContextMenuClickedItem.MachineID;
                        string MachineGrpInfoID = ContextMenuClickedItem.group_info;

                        // A SelfComputer value of 0 sets IsSelf. Every visibility helper below
                        // except IsMoveVisibile receives that flag.
                        if (ContextMenuClickedItem.SelfComputer == 0)
                        {
                            IsSelf = true;
                        }

                        // Dots are stripped and the rest parsed; for example, a HostVersion of
                        // 5.2.1 becomes 521. A value that does not parse leaves VersionNum at 0.
                        string Version = ContextMenuClickedItem.HostVersion.Replace(".", "");

                        int VersionNum = 0;
                        int.TryParse(Version, out VersionNum);

                        int OSDetail = 0;
                        // OSDetail is parsed only when MachineOS is 1; for example, 10.0 becomes
                        // 100. A failed conversion leaves it at 0, while OSDetailString keeps the
                        // raw text for IsRebootVisibile.
                        if (OS == 1)
                        {
                            try
                            {
                                OSDetail = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        var OSDetailString = ContextMenuClickedItem.HostOSDetail;



                        // Assignto Menu
                        bool IsPersonalKey = false;
                        // Every item flag starts false except IsComments, and every separator flag
                        // except IsCommentsSeparator. The logic below mostly turns flags on.
                        bool IsRename = false;
                        bool IsRemove = false;
                        bool IsReboot = false;
                        bool IsSafeReboot = false;
                        bool IsMove = false;
                        bool IsClearCredential = false;
                        bool IsShareComputer = false;
                        bool IsShortCut = false;
                        bool IsDisableNow = false;
                        bool IsComments = true;
                        bool IsShortCutComputerDesktop = false;
                        bool IsShortCutHostDownloads = false;
                        bool IsShortCutStartMenu = false;
                        bool IsShortCutAutoStart = false;
                        // Separator
                        bool IsPersonalKeySeparator = false;
                        bool IsRRSeparator = false;
                        bool IsDisaableNowSeparator = false;
                        bool IsRemoveSeparator = false;
                        bool IsCommentsSeparator = true;


                        string Shortcut1 = string.Empty;
                        string Shortcut2 = string.Empty;
                        string Shortcut3 = string.Empty;
                        string Shortcut4 = string.Empty;
                        string Shortcut5 = string.Empty;

                        //select in the grid
                        SelectGridHostItem(ContextMenuClickedItem, true);

                        List<GroupListDataModel> RemoveFromSelectedNodes = new List<GroupListDataModel>();

                        // Group nodes are unselected and dropped from SelectedNodes. The loop runs
                        // over a ToList copy, so Remove can change the original collection during
                        // iteration.
                        SelectedNodes.ToList().FindAll(x => x.IsGroup).ForEach(y => { y.IsSelected = false; SelectedNodes.Remove(y); });
                        // count totals the selected child rows across every group.
                        // SelectedNodeCount counts distinct MachineIDs in SelectedNodes, so the
                        // same machine selected in two groups counts once.
                        int count = 0;
                        //Count how many have been selected across any group and then switch the flags for contextmenu

                        Ent_ObsColGrpHostListData.ToList().ForEach(x => { x.Children.Where(y => y.IsSelected).ToList().ForEach(z => { count++; }); });

                        int SelectedNodeCount = SelectedNodes.ToList().Select(x => x.MachineID).ToList().Distinct().ToList().Count;


                        if (this.ContextMenu != null)
                        {
                            ContextMenuClickedItem.IsSelected = true;
                            try
                            {
                                // With two or more selected, for example two rows in different
                                // groups, only Move can be turned on, and only for enterprise-plan
                                // super admins or sub admins. IsComments keeps its default.
                                if (SelectedNodeCount > 1 || count > 1)
                                {
                                    if (GetUserPlanTye() == "enterprise" && (App.IsSuperAdmin || App.IsSubAdmin))
                                    {
                                        IsMove = IsMoveVisibile(UserPlanType, MachineGrpInfoID);
                                    }
                                }
                                else
                                {

                                    // With a single selection, each flag comes from its own
                                    // helper, which is given the self flag, machine status, OS,
                                    // version numbers or group_info as it needs.
                                    IsPersonalKey = IsPersonalKeyVisibile(IsSelf, MachineStatus, MachineGrpInfoID);
                                    IsRename = IsRenameVisibile(IsSelf, MachineStatus, OS, MachineGrpInfoID);
                                    IsRemove = IsRemoveVisibile(IsSelf, MachineStatus, OS, MachineGrpInfoID);
                                    IsReboot = IsRebootVisibile(IsSelf, MachineStatus, OS, VersionNum, OSDetail, OSDetailString);
                                    IsSafeReboot = IsSafeRebootVisibile(IsSelf, MachineStatus, OS, VersionNum, OSDetail);
                                    IsMove = IsMoveVisibile(UserPlanType, MachineGrpInfoID);
                                    IsClearCredential = IsClearCredVisibile(IsSelf, MACHINENAME, MACHINEID);
                                    IsDisableNow = IsDisableNowVisibile(IsSelf, MachineStatus);
                                    // The shortcut flags stay false on Windows 7, and when
                                    // Utilities.IsWindowsSpecialChar returns true for the machine
                                    // name. Otherwise IsShortCutVisible sets all four through its
                                    // out parameters.
                                    if (!IsWindows7() && !Utilities.IsWindowsSpecialChar(ContextMenuClickedItem.MachineName))
                                    {
                                        IsShortCutVisible(ContextMenuClickedItem, IsSelf, MachineStatus, out IsShortCutComputerDesktop, out IsShortCutHostDownloads, out IsShortCutStartMenu, out IsShortCutAutoStart);
                                    }
                                }
                                // The Shortcut parent item is shown when any one of its four
                                // sub-entries is shown.
                                if (IsShortCutComputerDesktop || IsShortCutHostDownloads || IsShortCutStartMenu || IsShortCutAutoStart)
                                {
                                    IsShortCut = true;
                                }

                                double widthMenu = 0;
                                // One width is computed from all the flags and later applied to
                                // every item and separator, so the visible entries line up.
                                widthMenu = GetCommonContextMenuWidth(IsPersonalKey, IsRemove, IsRename, IsReboot, IsSafeReboot, IsMove, IsClearCredential, IsShareComputer, IsShortCut, IsDisableNow, IsComments);
                                //After calculatiing comman max width

                                if (IsReboot || IsSafeReboot)
                                {
                                    // PersonalKeySeparator needs a reboot entry plus at least one
                                    // of the personal key, rename, move, shortcut or share
                                    // entries.
                                    if (IsPersonalKey || IsRename || IsMove || IsShortCut || IsShortCutHostDownloads || IsShareComputer)
                                    {
                                        IsPersonalKeySeparator = true;
                                    }
                                }
                                // RRSeparator appears only when a reboot entry and a
                                // clear-credentials or remove entry are both visible.
                                if (IsClearCredential || IsRemove)
                                {
                                    if (IsReboot || IsSafeReboot)
                                    {
                                        IsRRSeparator = true;
                                    }
                                }
                                // DisableNowSeparator needs Disable Now plus any of personal key,
                                // rename, move or remove. RemoveSeparator additionally needs
                                // Remove itself.
                                if (IsDisableNow)
                                {
                                    if (IsPersonalKey || IsRename || IsMove || IsRemove)
                                    {
                                        IsDisaableNowSeparator = true;
                                    }
                                }
                                if (IsDisableNow && IsRemove)
                                {

                                    if (IsPersonalKey || IsRename || IsMove)
                                    {
                                        IsRemoveSeparator = true;
                                    }
                                }
                                // Taken together, these three checks leave IsCommentsSeparator
                                // true exactly when Reboot or Remove is visible. For example, with
                                // Reboot hidden and Remove shown, the first check clears it and
                                // the third sets it again.
                                if (!IsReboot)
                                {
                                    IsCommentsSeparator = false;
                                }
                                else if (!IsRemove)
                                {
                                    IsCommentsSeparator = false;
                                }
                                if (IsReboot || IsRemove)
                                {
                                    IsCommentsSeparator = true;
                                }

                                // It is then cleared when PersonalKeySeparator is on and neither
                                // share nor shortcut entries are shown, and whenever SelfComputer
                                // is 0.
                                if (!IsShareComputer && !IsShortCut)
                                {
                                    if (IsPersonalKeySeparator)
                                    {
                                        IsCommentsSeparator = false;
                                    }
                                }

                                if (ContextMenuClickedItem.SelfComputer == 0)
                                {
                                    IsCommentsSeparator = false;
                                }

                                // Entries in the shared-computer group, or whose group_info trims
                                // to -2, lose both the Comments item and its separator.
                                if (ContextMenuClickedItem.CurrentGroupName == ObriTo.Properties.strings.ShareComputer || ContextMenuClickedItem.group_info.Trim() == "-2")
                                {
                                    IsComments = false;
                                    IsCommentsSeparator = false;
                                }


                                //Set Visibility condition for the viewmodel
                                foreach (var item in this.ContextMenu.Items)
                                {
                                    //Visibility of Menu Items
                                    MenuItem menuItem = item as MenuItem;
                                    // Items are matched by their XAML Name. A name not listed here
                                    // falls to default and keeps whatever state it already had.
                                    if (menuItem != null)
                                    {
                                        switch (menuItem.Name)
                                        {
                                            case "DownArrowContextMenuPersonalKey":
                                                AssigntoRadMenuItem(ref menuItem, IsPersonalKey, widthMenu);
                                                // The Personal Key header text is rebuilt from the
                                                // item's AllowPasswordChange, and only when the
                                                // entry is shown.
                                                if (IsPersonalKey)
                                                {
                                                    string strHeaderText = string.Empty;
                                                    string HostVersion = string.Empty;
                                                    GetPersonalKeyHeader(ContextMenuClickedItem.AllowPasswordChange, ref strHeaderText, ref HostVersion);
                                                    menuItem.Header = strHeaderText;
                                                }
                                                break;
                                            case "DownArrowContextMenuRename":
                                                AssigntoRadMenuItem(ref menuItem, IsRename, widthMenu);
                                                break;
                                            case "DownArrowContextMenuRemove":
                                                AssigntoRadMenuItem(ref menuItem, IsRemove, widthMenu);
                                                break;
                                            case "DownArrowContextMenuRemoteReboot":
                                                AssigntoRadMenuItem(ref menuItem, IsReboot, widthMenu);
                                                break;
                                            case "DownArrowContextMenuRemoteRebootSafe":
                                                AssigntoRadMenuItem(ref menuItem, IsSafeReboot, widthMenu);
                                                break;
                                            case "DownArrowContextMenuAssignGroup":
                                                AssigntoRadMenuItem(ref menuItem, IsMove, widthMenu);
                                                break;
                                            case "DownArrowContextMenuClearCredentials":
                                                AssigntoRadMenuItem(ref menuItem, IsClearCredential, widthMenu);
                                                break;
                                            case "DownArrowContextMenuSettings":
                                                // Settings is always disabled and collapsed on this
                                                // menu, whatever the flags say.
                                                menuItem.IsEnabled = false;
                                                menuItem.Visibility = System.Windows.Visibility.Collapsed;
                                                break;
                                            case "DownArrowContextMenuShareComputer":
                                                AssigntoRadMenuItem(ref menuItem, IsShareComputer, widthMenu);
                                                if (IsShareComputer)
                                                {
                                                    // The Share header text comes from
                                                    // ShareComputerHeader, using the item's
                                                    // ShowShareLabel.
                                                    menuItem.Header = ShareComputerHeader(ContextMenuClickedItem.ShowShareLabel);
                                                }
                                                break;
                                            case "ContextMenuShortcut":
                                                // ShoworHideDesktopShortcutMenu returns the item it
                                                // configures, and that return value replaces
                                                // menuItem for the rest of this iteration.
                                                menuItem = ShoworHideDesktopShortcutMenu(ContextMenuClickedItem, IsShortCut, IsShortCutComputerDesktop, IsShortCutHostDownloads, IsShortCutStartMenu, IsShortCutAutoStart, widthMenu, menuItem);
                                                break;
                                            case "DownArrowContextMenuDisableNow":
                                                AssigntoRadMenuItem(ref menuItem, IsDisableNow, widthMenu);
                                                break;
                                            case "DownArrowContextMenuComments":
                                                AssigntoRadMenuItem(ref menuItem, IsComments, widthMenu);
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    //Visibility of Separator
                                    System.Windows.Controls.Separator menuSeparator = item as System.Windows.Controls.Separator;
                                    if (menuSeparator != null)
                                    {
                                        switch (menuSeparator.Name)
                                        {
                                            case "PersonalKeySeparator":
                                                AssigntoRadMenuSeparator(ref menuSeparator, IsPersonalKeySeparator, widthMenu);
                                                break;
                                            case "RRSeparator":
                                                AssigntoRadMenuSeparator(ref menuSeparator, IsRRSeparator, widthMenu);
                                                break;
                                            case "ShortcutSeparator":
                                                // ShortcutSeparator is only ever forced visible,
                                                // when a Start menu or auto-start shortcut is shown.
                                                // Otherwise it is not reassigned and keeps its state
                                                // from the previous open of this shared menu.
                                                if (IsShortCutStartMenu || IsShortCutAutoStart)
                                                {
                                                    AssigntoRadMenuSeparator(ref menuSeparator, true, widthMenu);
                                                }

                                                break;
                                            case "DisableNowSeparator":
                                                AssigntoRadMenuSeparator(ref menuSeparator, IsDisaableNowSeparator, widthMenu);
                                                break;
                                            case "RemoveSeparator":
                                                AssigntoRadMenuSeparator(ref menuSeparator, IsRemoveSeparator, widthMenu);
                                                break;
                                            case "CommentsSeparator":
                                                AssigntoRadMenuSeparator(ref menuSeparator, IsCommentsSeparator, widthMenu);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception on down arrow context menyu click: " + ex.ToString());
                            }
                        }

                        if (ContextMenuClickedItem.IsItemSelected)
                        {
                            ContextMenuClickedItem.GridBgColour = "#c5eaf8";
                        }
                        else
                        {
                            ContextMenuClickedItem.GridBgColour = "#eaeef2";
                        }

                        // If every listed item flag is false, the event is handled and the menu is
                        // closed rather than opened empty. IsComments is false only in the
                        // shared-group case, so this can happen only there.
                        if (!(IsPersonalKey || IsRemove || IsRename || IsReboot || IsShortCut || IsSafeReboot || IsMove || IsClearCredential || IsComments))
                        {
                            e.Handled = true;
                            this.ContextMenu.IsOpen = false;
                        }
                        else
                        {
                            this.ContextMenu.IsOpen = true;
                        }
                        // Returning here skips the upgrade dialog below. That dialog is reached
                        // only when the account status is S or FreeTrailDays is 0.
                        return;
                    }
                }
                if (!bPopupOpned)
                {
                    // Shown only while bPopupOpned is false, as a modal dialog centred on this
                    // window.
                    UpgradeBox ObjUpgradeBox = new UpgradeBox(this)
                    {
                        Owner = this,
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                    };
                    // The window is dimmed to 30 percent opacity while the dialog is open.
                    // ShowDialog blocks until the dialog closes, and then both opacities are set
                    // back to full.
                    this.Opacity = 0.300;
                    ObjUpgradeBox.ShowDialog();
                    ObjUpgradeBox.Opacity = 1;
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                // Errors anywhere in building the menu, other than those caught by the inner
                // visibility pass, are logged with the full exception text.
                RPCSuiteLog.WriteLogFile("E @ ContextMenuArrowButton_Click: " + ex.ToString());
            }

        }

    }

}
