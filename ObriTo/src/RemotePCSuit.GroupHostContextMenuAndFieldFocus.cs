/*
 * Event handlers for the main window's host list, session-ID box, sign-in fields and toolbar
 * icons, plus a few helpers they call. Several handlers gate paid features on values read from an
 * INI file: an account status not equal to "S" and a trial-days value other than "0" let the
 * action proceed, and any other result opens a modal upgrade dialog. The host-list context-menu
 * handler works from shared window state: the clicked item, the SelectedNodes collection and the
 * selection flags on every group and child in Ent_ObsColGrpHostListData. Hover handlers only swap
 * the cursor or icon images, and focus handlers toggle the caption labels of the key-entry fields.
 */
namespace ObriTo
{
    using System;
    using GalviRio;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;

    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Event Subscriptions

        /// <summary>
        /// This event fires when use clicks on Chat Icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a network the click does nothing at all, and no upgrade prompt or log
                // entry is produced.
                if (!IsNetWorkAvailable())
                {
                    return;
                }
                string CheckAccountType = string.Empty;
                CheckAccountType = ini.Read("AccountStatus", "General Settings");
                string FreeTrailDays = string.Empty;
                // The trial-days key is read from a section whose name is itself read from the
                // stored username, so this lookup depends on that earlier value.
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // An account status of "S" skips the feature and goes straight to the upgrade
                // dialog in the else branch. Any other status, including an empty one, goes on to
                // the trial-days check.
                if ((CheckAccountType != "S" || string.IsNullOrEmpty(CheckAccountType)))
                {
                    if (FreeTrailDays != "0")
                    {
                        GroupListDataModel HostListItemClicked = null;
                        try
                        {
                            // If the click source is not a FrameworkElement, the cast yields null
                            // and reading DataContext throws. The exception is logged, the item
                            // stays null, and the call below is skipped.
                            HostListItemClicked = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        }
                        catch (Exception Ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception @ Chat_Click 1 [" + Ex.ToString() + "]");
                        }
                        if (HostListItemClicked != null)
                        {
                            CallVideoChatAPI(HostListItemClicked);
                        }
                    }
                    else
                    {
                        // bPopupOpned stops a second upgrade dialog from stacking on one already
                        // open. The owner is dimmed to 0.3 while ShowDialog blocks, and full
                        // opacity is restored once the dialog closes.
                        if (!bPopupOpned)
                        {
                            UpgradeBox UpgradePopup = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            this.Opacity = 0.3;
                            UpgradePopup.ShowDialog();
                            UpgradePopup.Opacity = 1.0;
                            this.Opacity = 1.0;
                        }
                    }
                }  //end of if check for account type
                else
                {
                    if (!bPopupOpned)
                    {
                        UpgradeBox UpgradePopup = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        this.Opacity = 0.3;
                        UpgradePopup.ShowDialog();
                        UpgradePopup.Opacity = 1.0;
                        this.Opacity = 1.0;
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Chat_Click [" + Ex.ToString() + "]");
            }
        }

        private void SessionBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application. Skipping it while the window
            // shows the Wait cursor keeps a busy indicator from being replaced by the hand.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void instantConnectClose_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void instantConnectClose_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            // The pending-rename list is emptied before the sign-up page is opened in the default
            // handler. A failure to launch is logged and nothing else changes.
            TobeRenamedList.Clear();
            try
            {
                Process.Start("https://www.vendor.example/rpcnew/signup");
            }
            catch (Exception ExP)
            {
                RPCSuiteLog.WriteLogFile("Exception for Signup for old users: " + ExP.Message);
            }
        }

        private void KnowMore_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the sign-up handler, this has no try/catch, so an exception from
            // Process.Start leaves the handler.
            Process.Start("https://www.vendor.example/faq_security#sec8");
        }

        /// <summary>
        /// Rebuilds the session-ID suggestion dropdown from the box's trimmed text. Empty text
        /// shows the full stored list, and other text shows only the stored IDs that start with it.
        /// The dropdown is collapsed when there is nothing to show.
        /// </summary>
        private void IntellisenseForInstant()
        {

            ErrorText.Visibility = Visibility.Collapsed;
            if (SessionIdBox.Text.Trim() == string.Empty)
            {
                StoredSessionIDSearchList.Clear();
                // Refresh after each Clear keeps the bound ItemsControl from holding stale item
                // containers for the emptied list.
                SessionIDIntellisense.Items.Refresh();
                if (StoredSessionIDCompleteList.Count > 0)
                {
                    SessionIDIntellisense.ItemsSource = StoredSessionIDCompleteList;
                    SessionIDIntellisense.Items.Refresh();
                    SessionIDIntellisense.Visibility = Visibility.Visible;
                    SessionIDIntellisense.Opacity = 1.0;
                }
                else
                {
                    SessionIDIntellisense.Items.Refresh();
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                ErrorText.Visibility = Visibility.Collapsed;
                StoredSessionIDSearchList.Clear();
                SessionIDIntellisense.Items.Refresh();
                foreach (string host in StoredSessionIDCompleteList)
                {
                    // The match is a case-sensitive prefix match on trimmed input. For example,
                    // typing " 12 " matches a stored "1234" but not "2123".
                    if (host.StartsWith(SessionIdBox.Text.Trim()))
                    {
                        StoredSessionIDSearchList.Add(host);
                    }
                }
                if (StoredSessionIDSearchList.Count > 0)
                {
                    SessionIDIntellisense.ItemsSource = StoredSessionIDSearchList;
                    SessionIDIntellisense.Items.Refresh();
                    SessionIDIntellisense.Visibility = Visibility.Visible;
                    SessionIDIntellisense.Opacity = 1.0;
                }
                else
                {
                    SessionIDIntellisense.Items.Refresh();
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void Label_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Label_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void username_GotFocus(object sender, RoutedEventArgs e)
        {
            Intellisense = true;
        }

        private void username_LostFocus(object sender, RoutedEventArgs e)
        {
            UsernameIntellisense.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Clicking the dropdown arrow toggles the username suggestion list. An open list is
        /// closed; otherwise the list is filled and shown if it has entries.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UsernameIntellisense.Visibility == System.Windows.Visibility.Visible)
            {
                UsernameIntellisense.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                StoredUsernameSearchList.Clear();
                // The bSSOLogin flag picks which text box decides between the copied search list
                // and the complete list. In both branches the search list receives every stored
                // username unfiltered, so the entries shown are the same either way.
                if (!bSSOLogin)
                {
                    if (!String.IsNullOrEmpty(username.Text.Trim()))
                    {
                        foreach (string list in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(list);
                        }
                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(ssousername.Text.Trim()))
                    {
                        foreach (string list in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(list);
                        }
                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                    }
                }
                UsernameIntellisense.Items.Refresh();
                // The list opens only when its source has at least one entry. An empty store
                // leaves it collapsed and leaves Intellisense unchanged.
                if ((UsernameIntellisense.ItemsSource as List<string>).Count > 0)
                {
                    Intellisense = true;
                    UsernameIntellisense.Visibility = System.Windows.Visibility.Visible;
                }
            }
            // Marking the event handled stops the click from bubbling to parent elements, which
            // could otherwise react to it or move focus.
            e.Handled = true;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // While AvoidMouseOverIssue is set, the click is ignored completely.
            if (AvoidMouseOverIssue)
            {
                return;
            }
            // The flag is set before DisableUnAttendedAccess runs, so that call and anything it
            // triggers can see it. Afterwards the driver prompt and blank-screen panels are hidden
            // and the cursor is reset.
            AutoCloseunattendedDisable = true;
            DisableUnAttendedAccess(false, true);
            InstallDisplayDriver.Visibility = Visibility.Collapsed;
            BlankHostScreenBorder.Visibility = Visibility.Collapsed;
            Mouse.OverrideCursor = Cursors.Arrow;
        }  //end of method Button_Click_2

        private void MainScreen_Activated(object sender, EventArgs e)
        {
        }

        private void optionsToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;

            // A new BitmapImage is built from the relative resource URI on every hover, and the
            // icon is swapped back on leave.
            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting-icon-hover.png", UriKind.Relative));
        }

        private void optionsToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;

            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting-icon.png", UriKind.Relative));
        }

        private void helpToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;

            // Entering Help resets the settings icon to its normal image, so only one of the two
            // toolbar icons shows its hover state.
            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting-icon.png", UriKind.Relative));
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/help-icon-hover.png", UriKind.Relative));
        }

        private void helpToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/help-icon.png", UriKind.Relative));

        }

        private void RefreshIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;

            // Several refresh images can share this handler. The hover image is set on whichever
            // Image raised the event, and senders of other types keep their content.
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/refresh-hover@1x.png", UriKind.Relative));
            }
        }

        private void RefreshIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;

            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri("/Resources/refresh@1x.png", UriKind.Relative));
            }
        }
        private void SessionIdBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // As a Preview (tunnelling) event, this clears the Tag before the text box itself
            // handles the mouse press.
            SessionIdBox.Tag = string.Empty;
        }

        /// <summary>
        /// When we perform right click on HostList and ContextMenu opens, we get its width through this method.
        /// so that we can display Arrow button in separate grid coloumn and dont disturb Textalignement.
        /// </summary>
        private GroupListDataModel GetContextMenuWidth(GroupListDataModel ContextMenuClickedItem)
        {
            if (VersionCheckForNewSettings(ContextMenuClickedItem.HostVersion, ContextMenuClickedItem.MachineOS.ToString()))
            {
                // The local computer gets neither the settings entry nor its separator, and
                // returns before any width is set.
                if (ContextMenuClickedItem.SelfComputer == System.Windows.Visibility.Visible)
                {
                    ContextMenuClickedItem.ShowContextMenuSettings = System.Windows.Visibility.Collapsed;
                    ContextMenuClickedItem.ShowContextMenuSettingsLineSeparator = System.Windows.Visibility.Collapsed;
                    return ContextMenuClickedItem;
                }
                else
                {
                    ContextMenuClickedItem.ShowContextMenuSettings = System.Windows.Visibility.Visible;
                }

                // The settings entry and its separator take the width of the first visible entry,
                // checked in order: assign-group, then rename, then remote-reboot. If none is
                // visible, the separator is hidden and the settings width falls back to 150.
                if (ContextMenuClickedItem.ShowContextMenuAssignGroup == System.Windows.Visibility.Visible)
                {
                    ContextMenuClickedItem.ShowContextMenuSettingsLineSeparator = System.Windows.Visibility.Visible;
                    ContextMenuClickedItem.ContextMenuSettingsWidthLineSeparator = ContextMenuClickedItem.ContextMenuAssignGroupWidth;
                    ContextMenuClickedItem.ContextMenuSettingsWidth = ContextMenuClickedItem.ContextMenuAssignGroupWidth;

                }
                else if (ContextMenuClickedItem.ShowContextMenuRename == System.Windows.Visibility.Visible)
                {
                    ContextMenuClickedItem.ShowContextMenuSettingsLineSeparator = System.Windows.Visibility.Visible;
                    ContextMenuClickedItem.ContextMenuSettingsWidthLineSeparator = ContextMenuClickedItem.ContextMenuRenameWidth;
                    ContextMenuClickedItem.ContextMenuSettingsWidth = ContextMenuClickedItem.ContextMenuRenameWidth;


                }
                else if (ContextMenuClickedItem.ShowContextMenuRemoteReboot == System.Windows.Visibility.Visible)
                {
                    ContextMenuClickedItem.ShowContextMenuSettingsLineSeparator = System.Windows.Visibility.Visible;
                    ContextMenuClickedItem.ContextMenuSettingsWidthLineSeparator = ContextMenuClickedItem.ContextMenuRemoteRebootWidth;
                    ContextMenuClickedItem.ContextMenuSettingsWidth = ContextMenuClickedItem.ContextMenuRemoteRebootWidth;
                }
                else
                {
                    ContextMenuClickedItem.ShowContextMenuSettingsLineSeparator = System.Windows.Visibility.Collapsed;
                    ContextMenuClickedItem.ContextMenuSettingsWidth = 150;
                }
                if (ContextMenuClickedItem.MachineStatus == 2)
                {
                    ContextMenuClickedItem.ShowContextMenuSettings = System.Windows.Visibility.Visible;
                }
                // On this path the remove entry is always hidden, whatever it was before.
                ContextMenuClickedItem.ShowContextMenuRemove = System.Windows.Visibility.Collapsed;
                RPCSuiteLog.WriteLogFile("ShowContextMenuSettings: " + ContextMenuClickedItem.ShowContextMenuSettings + " and ShowContextMenuSettingsLineSeparator :" + ContextMenuClickedItem.ShowContextMenuSettingsLineSeparator);
                return ContextMenuClickedItem;
            }
            else
            {
                return ContextMenuClickedItem;
            }
        }

        private bool VersionCheckForNewSettings(string HostVersion, string MachineOS)
        {
            // Returns false for any host version and OS.
            return false;
        }

        /// <summary>
        /// Fills in the host context menu for the right-clicked row and updates the selection to
        /// match. It suppresses the menu by setting e.Handled in several cases: login is off, menus
        /// are disabled, the source has no host item, the account is gated, or the item has no
        /// machine name.
        /// </summary>
        private void GroupHostListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            IniFile ContextMenuIni = new IniFile("RPCSettings.ini");
            // A stored Login value of "false" under DesktopIconClick cancels the menu before any
            // selection state is changed.
            if (ContextMenuIni.Read("Login", "DesktopIconClick") == "false")
            {
                e.Handled = true;
                return;
            }

            // The previously clicked item is cleared first, so a stale item from an earlier menu
            // is never reused.
            ContextMenuClickedItem = null;

            if (App.IsGroupUser)
            {
                bHostlist_contextmenu_Opened = true;
            }

            if (DisableContextMenu)
            {
                e.Handled = true;
                return;
            }

            if (ContextMenuClickedItem == null)
            {
                try
                {
                    ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                }
                catch (Exception)
                {
                    // When the source is a content element such as a text run, the first cast
                    // gives null and reading DataContext throws. The retry casts it as
                    // FrameworkContentElement instead, and an exception there leaves the handler.
                    ContextMenuClickedItem = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                }
            }

            if (ContextMenuClickedItem != null)
            {
                try
                {
                    // Selection is reset unless exactly Ctrl, exactly Shift, or at least Ctrl and
                    // Shift together are held. A plain right-click, or Ctrl+Alt, clears prior
                    // selections so that only the clicked row ends up selected.
                    if (!((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift) || Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift))
                    {
                        HideAllSelectedHostGrid();
                        // Right-clicking a row that is already selected keeps the multi-selection,
                        // so the menu can act on it.
                        if (!ContextMenuClickedItem.IsSelected)
                        {
                            SelectedNodes.Clear();

                            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                            {
                                x.Children.ToList()
                                .ForEach(
                                y =>
                                {
                                    y.IsItemSelected = false;
                                    y.IsSelected = false;
                                });
                            });
                        }
                    }

                    // Group-level rows are always deselected, whatever the modifiers, because the
                    // menu applies to hosts and not to groups.
                    Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                            {
                                x.IsItemSelected = false;
                                x.IsSelected = false;
                            });
                }
                catch (Exception Ex)
                {
                    RPCSuiteLog.WriteLogFile("Error when opening context menu ,Error : " + Ex.Message);
                }
                string CheckAccountType = string.Empty;
                CheckAccountType = ContextMenuIni.Read("AccountStatus", "General Settings");

                string FreeTrailDays = string.Empty;
                FreeTrailDays = ContextMenuIni.Read("FreeTrailDays", ContextMenuIni.Read("Username", "DesktopIconClick"));

                if ((CheckAccountType != "S" || string.IsNullOrEmpty(CheckAccountType)))
                {
                    if (FreeTrailDays != "0")
                    {
                        if (ContextMenuClickedItem != null && !string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
                        {
                            // Plain users get a full grid unselect, and the clicked item is not
                            // added to SelectedNodes. Other users keep the item in SelectedNodes
                            // for multi-host actions.
                            if (App.IsUser)
                                UnSelectAllHostGridItems();
                            ContextMenuClickedItem.IsItemSelected = true;
                            ContextMenuClickedItem.IsSelected = true;
                            if (!App.IsUser)
                            {
                                SelectedNodes.Add(ContextMenuClickedItem);
                            }

                            // A copy of SelectedNodes is iterated, so removing group nodes from
                            // the real collection inside the loop is permitted.
                            SelectedNodes.ToList().Where(x => x.IsGroup == true).ToList().ForEach(y => { y.IsSelected = false; SelectedNodes.Remove(y); });
                            int Count = 0;
                            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                                            {
                                                x.Children.Where(y => y.IsSelected).ToList().ForEach(z => { Count++; });
                                            });

                            // If the selection spans more than one distinct MachineID, or more
                            // than one child is selected across all groups, the single-host grid
                            // is hidden. The return happens before e.Handled is set, so the menu
                            // still opens, and the GC.Collect below is skipped. For example, two
                            // selected hosts give Count 2 and take this path.
                            if (SelectedNodes.ToList().Select(x => x.MachineID).ToList().Distinct().ToList().Count > 1 || Count > 1)
                            {
                                HideAllSelectedHostGrid();
                                return;
                            }
                            // Reached only when exactly one host is involved. The grid is filled
                            // from the clicked item.
                            PopuplatHostGrid(ContextMenuClickedItem);
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                    }  //end of if check for free trail count
                    else
                    {
                        if (!bPopupOpned)
                        {
                            UpgradeBox UpgradePopup = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            this.Opacity = 0.3;
                            UpgradePopup.ShowDialog();
                            UpgradePopup.Opacity = 1.0;
                            this.Opacity = 1.0;
                        }
                        // After the upgrade dialog the menu is suppressed, so no gated actions
                        // appear.
                        e.Handled = true;
                    }
                }  //end of if check for account type
                else
                {
                    if (!bPopupOpned)
                    {
                        UpgradeBox UpgradePopup = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        this.Opacity = 0.3;
                        UpgradePopup.ShowDialog();
                        UpgradePopup.Opacity = 1.0;
                        this.Opacity = 1.0;
                    }
                    e.Handled = true;
                }
            }
            else
                e.Handled = true;

            // This runs on every path through the handler that does not return early.
            try
            {
                /**
                * To release Mem used by QCount, for window popup after a context menu click
                * */
                GC.Collect();
            }
            catch
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Reports whether remembered credentials exist in the session settings, either for one
        /// machine or for any machine when MachineID is empty. An entry counts only if remember is
        /// set and it has a personal key, a V2 personal key, or both a user name and a password.
        /// For example, an entry with remember true and a user name but an empty password does not
        /// count.
        /// </summary>
        public bool checkCredExits(string MachineID = "")
        {
            bool CredExits = false;
            try
            {
                List<PerformanceViewerSessionSettingsDetails> SessionSettingList = new List<PerformanceViewerSessionSettingsDetails>();
                SessionSettingList = PromptForHostKey.GetSessionSettingList();
                if (SessionSettingList != null && SessionSettingList.Count > 0)
                {
                    // With an empty MachineID, any qualifying entry sets the result. The
                    // per-machine pass below then also runs and compares each machineID against
                    // the empty string.
                    if (string.IsNullOrEmpty(MachineID))
                    {
                        SessionSettingList.ForEach(x =>
                        {
                            if (x.authentication.remember)
                            {
                                if (!string.IsNullOrEmpty(x.authentication.personalKey) || !string.IsNullOrEmpty(x.authentication.personalKeyV2) || (!string.IsNullOrEmpty(x.authentication.userName) && !string.IsNullOrEmpty(x.authentication.password)))
                                {
                                    CredExits = true;
                                }
                            }
                        });
                    }
                    SessionSettingList.ForEach(x =>
                    {
                        if (x.machineID == MachineID)
                        {
                            if (x.authentication.remember)
                            {
                                if (!string.IsNullOrEmpty(x.authentication.personalKey) || !string.IsNullOrEmpty(x.authentication.personalKeyV2) || (!string.IsNullOrEmpty(x.authentication.userName) && !string.IsNullOrEmpty(x.authentication.password)))
                                {
                                    // The flag is only ever set to true, so one qualifying entry
                                    // is enough, and later entries cannot clear it.
                                    CredExits = true;
                                }
                            }
                        }
                    });
                }
            }
            catch (Exception Ex)
            {
                // A failure while loading or scanning is logged, and the method returns whatever
                // had been found before the exception, which is false if nothing had.
                RPCSuiteLog.WriteLogFile("E @ checkCredExits [" + Ex.Message + "]");
            }

            return CredExits;
        }

        private void optionsToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            // Keyboard focus on the options item puts the help icon back to its plain image and
            // shows the settings icon in its focused state.
            HelpIcon.Source = new BitmapImage(new Uri("/Resources/help.png", UriKind.Relative));
            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting_hover.png", UriKind.Relative));
        }

        private void optionsToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            SettingsIcon.Source = new BitmapImage(new Uri("/Resources/setting.png", UriKind.Relative));
        }

        private void RefreshIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Wait cursor also blocks the hover handlers from overriding it while the
                // restart is being launched.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                bRefreshButtonClick = true;
                //Restart the WebSocket whenever users click the refresh button
                try
                {
                    if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                    {
                        // Any restart still running is aborted before a new one starts, so that
                        // only one restart thread is live at a time.
                        RestartWebSocketThread.Abort();
                    }
                    RestartWebSocketThread = new Thread(() => RestartWebSocket(true));
                    // The restart thread is set to single-threaded apartment before Start, which
                    // is required for setting the apartment state.
                    RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                    RestartWebSocketThread.Start();
                    RPCSuiteLog.WriteLogFile("^^^^ restarted webscoket");
                }
                catch (Exception exp)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ group_update case [" + exp.ToString() + "]");
                }
                // The cursor is restored as soon as the thread is started, not when the restart
                // finishes. The per-host connecting list and the updating flag are then reset, so
                // status updates begin fresh.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                OnlineHoststryingConnection.Clear();
                updatingConnectionStatus = false;
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception : RefreshIcon_MouseDown : " + Ex);
            }

        }

        private void hostHostDesc_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the description field shows its caption and hides the shared key
            // description text.
            HostNameDisplayText.Visibility = Visibility.Visible;
            KeyDescription.Visibility = Visibility.Collapsed;
        }

        private void hostHostDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            HostDescriptionLabelDisplay();
        }

        /// <summary>
        /// This only ever sets the caption to Visible, so an empty field leaves it in whatever
        /// state focus left it.
        /// </summary>
        private void HostDescriptionLabelDisplay()
        {
            if (!(hostHostDesc.Text.Trim() == string.Empty))
            {
                HostNameDisplayText.Visibility = Visibility.Visible;
            }
        }

        private void hostHostKey_GotFocus(object sender, RoutedEventArgs e)
        {
            HostKeyDisplayText.Visibility = Visibility.Visible;
            KeyDescription.Visibility = Visibility.Collapsed;
        }

        private void hostHostKey_LostFocus(object sender, RoutedEventArgs e)
        {
            HostKeyLabelDisplay();
        }

        private void HostKeyLabelDisplay()
        {
            // Reads PasswordBox.Password. Whitespace-only input counts as empty here.
            if (!(hostHostKey.Password.Trim() == string.Empty))
            {
                HostKeyDisplayText.Visibility = Visibility.Visible;
            }
        }

        private void hostHostKeyConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            ConfirmKeyDisplayText.Visibility = Visibility.Visible;
            KeyDescription.Visibility = Visibility.Collapsed;
        }

        private void hostHostKeyConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            ConfirmKeyLabelDisplay();
        }

        private void hostHostKeyConfirm_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the confirm field submits the remote-access setup directly.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    EnableRemoteAccess();
                }
                finally
                {
                    // The finally block restores the arrow cursor even when EnableRemoteAccess
                    // throws, so the application cursor is not left stuck on Wait.
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
        }

        private void ConfirmKeyLabelDisplay()
        {
            if (!(hostHostKeyConfirm.Password.Trim() == string.Empty))
            {
                ConfirmKeyDisplayText.Visibility = Visibility.Visible;
            }
        }
        #endregion Event Subscriptions

        #region Common Methods

        /// <summary>
        /// Stops the service on a background thread
        /// </summary>
        public void StopCalvaBexService()
        {
            this.Cursor = Cursors.Wait;
            Thread t = new Thread(new ThreadStart(StopRPCServiceThread));
            if (t != null)
            {
                t.Start();
            }
            Thread.Sleep(5000);
            this.Cursor = Cursors.Arrow;
        }

        #endregion Common Methods
    }

}
