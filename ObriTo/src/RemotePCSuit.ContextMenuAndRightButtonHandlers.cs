/*
 * Handles the host list's context menu and the window's mouse and preference events. The
 * delete-shortcut action scans desktop .lnk files and matches them against the clicked host and
 * the signed-in user. It then removes the matching files and the per-user shortcut entry in
 * HostDesc.ini. The comments action opens a modal dialog for the same clicked host. Most of the
 * remaining handlers only clear a context menu, usually the window's own through CloseContextMenu.
 * The others filter pastes into a numeric box, store the classic coreviewer menu setting per user,
 * swap the hover cursor, and gate H.265 updates on the PreferenceLoading flag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Security.Policy;
using System.Security.Authentication;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Diagnostics.Eventing;
using System.ComponentModel.DataAnnotations;
using System.Security;
using System.Windows.Media.Animation;
using System.IO.Compression;
using Path = System.IO.Path;
using System.Data;
using System.Management;
using System.Reflection.Emit;
using static ObriTo.RemotePCSuit;
using System.Web.UI;
using System.Windows.Automation.Peers;
using System.ServiceProcess;
using static System.Net.Mime.MediaTypeNames;
using System.Web;


namespace ObriTo
{
    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// Removes desktop shortcuts for the host in ContextMenuClickedItem. Each .lnk is decoded
        /// by GetShortcutInfo into a pipe-separated string, and the host ID, user email and an "FT"
        /// marker are compared. The loop does not stop at the first match, so every matching
        /// shortcut is deleted, and the HostDesc.ini key and message are repeated for each one. Any
        /// exception ends the scan, leaving later shortcuts in place, and is written to the suite
        /// log.
        /// </summary>
        private void ContextMenuDeleteFTShortcut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user name read here forms the "ShortCut_" key removed from HostDesc.ini for
                // each match below.
                IniFile ini = new IniFile("RPCSettings.ini");
                string userName = ini.Read("Username", "DesktopIconClick");

                IniFileForUnicode RPCHostDesc = new IniFileForUnicode("HostDesc.ini");

                // Only .lnk files directly in the user's desktop folder are listed; subfolders are
                // not searched.
                var di = new DirectoryInfo(System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                foreach (var dr in di.GetFiles("*.lnk"))
                {
                    string lnkfile = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + dr;

                    string lnkData = string.Empty;
                    GetShortcutInfo(lnkfile, out lnkData, "");

                    // Shortcuts for which GetShortcutInfo yields nothing are skipped without
                    // touching them.
                    if (!string.IsNullOrEmpty(lnkData))
                    {
                        string[] shortcuttArray = lnkData.Split('|');
                        // The value compared with field 2 is read using the trimmed user name
                        // together with "AT". It is read again for each shortcut in the loop.
                        string email = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");
                        // The marker's position depends on the field count. For example,
                        // "id|a|mail|b|FT|c" has six fields and is checked at index 4, while
                        // "id|a|mail|FT|c" has five and is checked at index 3. Any other count is
                        // ignored.
                        if (shortcuttArray.Count() == 6)
                        {
                            if (shortcuttArray[0] == ContextMenuClickedItem.MachineID && shortcuttArray[2] == email && shortcuttArray[4] == "FT")
                            {
                                // The file is deleted before the INI key. If DeleteKey throws, the
                                // shortcut is already gone and the catch below ends the loop.
                                File.Delete(lnkfile);
                                RPCHostDesc.DeleteKey(ContextMenuClickedItem.MachineID, "ShortCut_" + userName);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is removed", false);
                            }
                        }
                        else if (shortcuttArray.Count() == 5)
                        {
                            if (shortcuttArray[0] == ContextMenuClickedItem.MachineID && shortcuttArray[2] == email && shortcuttArray[3] == "FT")
                            {
                                File.Delete(lnkfile);
                                RPCHostDesc.DeleteKey(ContextMenuClickedItem.MachineID, "ShortCut_" + userName);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is removed", false);
                            }
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ContextMenuDeleteFTShortcut_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Opens the comments dialog for the clicked host. Nothing happens without a network or
        /// when the host has no machine ID.
        /// </summary>
        private void ContextMenuComments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns silently here; this method shows no message when the network check
                // fails.
                if (!IsNetWorkAvailable())
                {
                    return;
                }

                if(!string.IsNullOrWhiteSpace(ContextMenuClickedItem.MachineID))
                {
                    // The main window is dimmed while the modal dialog is up. Because ShowDialog
                    // blocks until the dialog closes, the opacity is restored only after it
                    // closes.
                    this.Opacity = 0.5;
                    Comments comments = new Comments(ContextMenuClickedItem, this);
                    // Setting Owner keeps the dialog above this window and ties it to this
                    // window's lifetime.
                    comments.Owner = this;
                    comments.ShowDialog();
                    this.Opacity = 1;
                }
            }

            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ContextMenuComments_Click [" + ex.ToString() + "]");
            }
        }

        private void hostHostKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void hostHostKey_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void hostHostKeyConfirm_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void hostHostKeyConfirm_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Lets only digit-only text be pasted into the recording quota box; anything else cancels
        /// the paste. Only the pasted text is checked, not the box's resulting content.
        /// </summary>
        private void RecordingQuotaTB_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                // The pattern matches any run of non-digits. "250" passes, but "25a", "-5", " 7"
                // and "1.5" are rejected. An empty string has nothing to match, so it passes.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
                if (regex.IsMatch(text))
                {
                    // CancelCommand stops the whole paste, so no part of a mixed string is
                    // inserted.
                    e.CancelCommand();
                }
            }
            else
            {
                // Data with no string form, such as an image or file list, is always refused.
                e.CancelCommand();
            }
        }


        /// <summary>
        /// Stores "1" for CoreviewerClassicMenu on the shared ini field, passing the user name read
        /// from DesktopIconClick as the third argument, so the setting is kept per user.
        /// </summary>
        private void CoreviewerClassicMenu_Checked(object sender, RoutedEventArgs e)
        {
            string strUserName = ini.Read("Username", "DesktopIconClick");
            ini.Write("CoreviewerClassicMenu", "1", strUserName);
            RPCSuiteLog.WriteLogFile("$$$$$$Classic coreviewer menu enabled");
        }

        /// <summary>
        /// Mirror of the Checked handler, storing "0" for the same user-scoped key.
        /// </summary>
        private void CoreviewerClassicMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            string strUserName = ini.Read("Username", "DesktopIconClick");
            ini.Write("CoreviewerClassicMenu", "0", strUserName);
            RPCSuiteLog.WriteLogFile("$$$$$$Classic coreviewer menu disabled");
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, not just this item. The check
        /// leaves a window wait cursor in place so hovering does not hide a busy state.
        /// </summary>
        private void CoreviewerClassicMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Sets Arrow as the override rather than clearing it, so an application-wide override
        /// stays in force after the pointer leaves.
        /// </summary>
        private void CoreviewerClassicMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// This and the many mouse-down, right-button, closing and opening handlers below mostly
        /// just call CloseContextMenu. Each click on these elements clears the window-level context
        /// menu.
        /// </summary>
        private void SettingsIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Clears only the Window's own ContextMenu property; menus assigned to child elements are
        /// not affected. Any exception is swallowed, so callers never see a failure.
        /// </summary>
        private void CloseContextMenu()
        {
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception ex)
            {
            }
        }
        private void LogoutArrow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownForHostList1Dummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownImage1Dummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AccessInstantLabelContentDummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void ConnectOneTimeRPCGridMenuItemDummy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SelectedListName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownForHostList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void HelpIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameForDisplayLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Dot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameDisplayStack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UpperGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void optionsToolStripMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LogoutMenu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        
        private void UsernameDisplayStack_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Runs as the host list's menu closes, clearing the window-level menu at the same time.
        /// </summary>
        private void HostListView_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Same as the host list case, for the self-computer connect panel's menu.
        /// </summary>
        private void SelfComputerConnectStackpanel_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// The right-button handlers from here on clear the window menu when these elements are
        /// right-clicked. e.Handled is never set, so the event keeps routing.
        /// </summary>
        private void RefreshIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Search_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SearchCloseImage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SelectedListName_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DropDownForHostList_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoggedInLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LogoutMenu_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameDisplayStack_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Dot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UsernameForDisplayLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LogoutArrow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void sendFeedbackToolStripMenuItem1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Label_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void UpperGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AlwaysOnRPCGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoginLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoginLabelContent_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Menu_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void helpToolStripMenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void optionsToolStripMenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void SettingsIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void menu1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void DockPanelGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void VersionLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MeetingButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MeetingStackPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void CertificateErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoginAccountLabelSelect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Path_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void Grid_MouseRightButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoggedInListViewSelect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void TextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void IconPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void TBLine1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void AddGroupIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void TBLine_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void ExpandCollapseIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LoggedInLabelSelect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Unlike most handlers here, this clears AttendedGrid's own menu rather than the window's,
        /// whichever grid raised the event.
        /// </summary>
        private void Grid_MouseRightButtonDown_4(object sender, MouseButtonEventArgs e)
        {
            this.AttendedGrid.ContextMenu = null;
        }

        /// <summary>
        /// Clears the menu on this element itself, so a right-click on it shows no menu of its own.
        /// </summary>
        private void AttendedtabMenuDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.AttendedtabMenuDummy.ContextMenu = null;
        }

        /// <summary>
        /// Clears the element's own menu, not the window's, unlike the matching mouse-down handler
        /// that calls CloseContextMenu.
        /// </summary>
        private void ConnectOneTimeRPCGridMenuItemDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ConnectOneTimeRPCGridMenuItemDummy.ContextMenu = null;
        }

        private void StackPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// Targets DropDownImage1Dummy's own menu property directly.
        /// </summary>
        private void DropDownImage1Dummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DropDownImage1Dummy.ContextMenu = null;
        }

        private void DockPanel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_MouseRightButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void ConnectOneTimeRPCGridDeep_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// The label handler and the content handler below both clear
        /// AccessInstantLabelContentDummy's menu, even when the event comes from the label.
        /// </summary>
        private void AccessInstantlabelDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AccessInstantLabelContentDummy.ContextMenu = null;
        }

        private void AccessInstantLabelContentDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AccessInstantLabelContentDummy.ContextMenu = null;
        }

        /// <summary>
        /// Clears the window menu directly, with the same effect as CloseContextMenu but without
        /// its try/catch.
        /// </summary>
        private void DropDownForHostList1Dummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
           this.ContextMenu = null;
        }

        /// <summary>
        /// Clears ConnectUserDummy's own menu; ConnectUser1 below clears the window's instead.
        /// </summary>
        private void ConnectUserDummy_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
          ConnectUserDummy.ContextMenu = null;
        }

        private void ConnectUser1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void MainWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void InternetErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void LocalProxyErrorMessage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        private void HelpIcon_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// These opening handlers clear the window menu as a context menu is about to open.
        /// e.Handled is left false, so WPF carries on with the opening.
        /// </summary>
        private void menu1_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void MenuItem_ContextMenuOpening_1(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void ConnectOneTimeRPCGridDeep_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void AccessInstantlabelDummy_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        private void AttendedtabMenuDummy_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// PreferenceLoading suppresses UpdateH265Enable for a change made while preferences load.
        /// The flag is cleared after any single Checked or Unchecked event, so it suppresses at
        /// most one event. For example, if the loader sets the flag and then checks the box, the
        /// update is skipped and the flag becomes false, and a later user click calls
        /// UpdateH265Enable.
        /// </summary>
        private void enableh265_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.PreferenceLoading))
            {
                UpdateH265Enable();
            }
            this.PreferenceLoading = false;
        }

        /// <summary>
        /// Mirror of the Checked handler. Both directions call the same UpdateH265Enable, which
        /// works out the new state itself rather than being given it.
        /// </summary>
        private void enableh265_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(this.PreferenceLoading))
            {
                UpdateH265Enable();
            }
            this.PreferenceLoading = false;
        }
    }
}
