/*
 * Handles several parts of the remote-PC window: moving a host between group nodes of the computer
 * tree, reporting the server's move result in a banner that hides itself, group header and
 * expander mouse handling, the inactivity-timeout slider, and checks on the computer description
 * boxes. A move updates two shared collections together: CompleteHostList, the flat host list, and
 * ClonedObsColGrpHostListData, the group nodes and their Children. It then rebuilds the
 * recent-access node. HandleMoveResponse turns a status-coded tuple into a message through
 * DisplayGeneralMessage, whose DispatcherTimer field runs Timer_GroupMoveMessageTimer to hide the
 * banner after three seconds. The slider handler maps fixed positions to timeout minutes, saved to
 * the ini and JSON settings, and carries lastSliderValue and bidirectionalSliderCursor across
 * calls; UpdateInactivitySlider sets a position from code, which runs that handler again when the
 * value changes.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Web;
using System.Web.UI;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Net.Security;
using Microsoft.Win32;
using System.Web.UI.HtmlControls;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using System.Management;
using System.Security.Authentication;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using System.Xml.Linq;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Point = System.Windows.Point;
using ListView = System.Windows.Controls.ListView;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Moves HostMachine from the node whose group_info is OldGroupInfo to the node for
        /// NewlySelectedGroup, where "-1" or "NULL" (in any case) mean the "-1" bucket, then
        /// refreshes the recent-access node. HostMachine must be non-null, and the instance itself
        /// is edited and placed in the tree, so one object ends up both in CompleteHostList and in
        /// a group's Children.
        /// </summary>
        private void UpdateMoveComputerList(GroupListDataModel HostMachine, string NewlySelectedGroup, string NewGroupInfo, string OldGroupInfo)
        {
            // A host without a name leaves both collections untouched.
            if (!string.IsNullOrEmpty(HostMachine.MachineName))
            {
                // Remove the host and re-add the host to populate correctly in Groups and Recent Access
                GroupListDataModel RemoveHostFromList = new GroupListDataModel();
                // The copy takes the fields of the last entry that matches name, ID and non-group;
                // with no match it keeps its default field values. Contains and Remove then
                // compare through GroupListDataModel's equality, so whether the stored entry is
                // found depends on that type.
                CompleteHostList.Where(x => x.MachineName == HostMachine.MachineName && x.MachineID == HostMachine.MachineID && x.IsGroup == false).ToList().ForEach(x =>
                {
                    RemoveHostFromList.MachineName = x.MachineName;
                    RemoveHostFromList.MachineID = x.MachineID;
                    RemoveHostFromList.IsGroup = x.IsGroup;
                });
                if (CompleteHostList.Contains(RemoveHostFromList))
                {
                    CompleteHostList.Remove(RemoveHostFromList);
                }
                // Update the CompleteHostList to include the new group_info for the host.
                HostMachine.group_info = NewGroupInfo;
                // Reset the Host Selection if any.
                HostMachine.IsSelected = false;
                CollaspeHostGrid(HostMachine);
                // Re-add the host, if not already exists.
                if (!CompleteHostList.Contains(HostMachine))
                {
                    CompleteHostList.Add(HostMachine);
                }
                // AddHost is the same object as HostMachine, so the index written in the loop
                // below lands on HostMachine.
                GroupListDataModel AddHost = HostMachine;
                GroupListDataModel RemoveHost = null;
                // Each non-recent node goes through at most one branch, in this order: add for a
                // "-1"/"NULL" target, add for a matching target, then look up the host in the old
                // group. A node whose group_info equals both the target and OldGroupInfo is only
                // added to. NewlySelectedGroup must be non-null unless it is "-1", since ToUpper
                // is called on it.
                ClonedObsColGrpHostListData.Where(a => a.CurrentGroupName != Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(x =>
                {
                    // A target of "-1" or "NULL" adds the host only to the "-1" bucket.
                    if (x.IsGroup && (NewlySelectedGroup == "-1" || NewlySelectedGroup.ToUpper() == "NULL") && x.group_info == "-1")
                    {
                        x.IsExpanded = true;
                        // The host takes the slot after the node's MaxElementCount; for example, a
                        // count of 4 gives index 5. If several nodes match, the last one's count
                        // wins, because every branch writes to the same object.
                        AddHost.index = x.MaxElementCount + 1;
                        x.Children.Add(AddHost);
                    }
                    else if (x.IsGroup && x.group_info == NewlySelectedGroup)
                    {
                        x.IsExpanded = true;
                        AddHost.index = x.MaxElementCount + 1;
                        x.Children.Add(AddHost);
                    }
                    else if (x.IsGroup && x.group_info == OldGroupInfo)
                    {
                        // This is to remove from the child element from Non-Empty group
                        RemoveHost = x.Children.Where(c => c.MachineID == HostMachine.MachineID).ToList().FirstOrDefault();
                    }
                    else if (x.IsGroup && !string.IsNullOrEmpty(OldGroupInfo) && OldGroupInfo.ToUpper() == "NULL" && x.group_info == "-1")
                    {
                        // An old group of "NULL" means the host sat in the "-1" bucket. The first
                        // match found there is kept, while a match in a node equal to OldGroupInfo
                        // replaces any earlier one.
                        if (RemoveHost == null)
                        {
                            RemoveHost = x.Children.Where(c => c.MachineID == HostMachine.MachineID).ToList().FirstOrDefault();

                        }
                    }
                });
                if (RemoveHost != null)
                {
                    // Removal runs over the old group, or the "-1" bucket when the old group is
                    // "NULL". RemoveHost is the instance found in the old group's children.
                    ClonedObsColGrpHostListData.Where(p => p.group_info == OldGroupInfo || (!string.IsNullOrEmpty(OldGroupInfo) && OldGroupInfo.ToUpper() == "NULL" && p.group_info == "-1")).ToList().ForEach(x =>
                    {
                        x.Children.Remove(RemoveHost);
                    });
                }
                // To add No Group hosts at No group index.
                if (string.IsNullOrEmpty(HostMachine.group_info) || HostMachine.group_info == "-1")
                {
                    // With group nodes present, the host goes to every non-recent node whose index
                    // is -1. Each of those nodes is expanded, even one that already held the host.
                    if (ClonedObsColGrpHostListData.Count > 0)
                    {
                        // Nodes already filled in the loop above are not added to again.
                        ClonedObsColGrpHostListData.Where(x => (x.index == -1 && x.CurrentGroupName != Properties.strings.RECENTLY_ACCESSED)).ToList().ForEach(x => { if (!x.Children.Contains(HostMachine)) { x.Children.Add(HostMachine); } x.IsExpanded = true; });
                    }
                    else
                    {
                        // An empty tree is rebuilt from lstGroupNameID through
                        // MapComputersToGroups instead, and only when CompleteHostList has
                        // entries; when both are empty, nothing is added.
                        if (CompleteHostList.Count > 0)
                        {
                            // The collection is replaced here rather than filled, and only the
                            // "-1" or empty-group nodes of the new one are opened.
                            ClonedObsColGrpHostListData = MapComputersToGroups(lstGroupNameID);

                            //To expand the nongroup nodes default
                            ClonedObsColGrpHostListData.Where(x => (x.group_info == "-1" || string.IsNullOrEmpty(x.group_info))).ToList().ForEach(x => { x.IsExpanded = true; });

                        }
                    }
                }
                else
                {
                    // A host with a real group is appended to every node with that group_info.
                    // Nodes already filled in the loop above are not added to again.
                    ClonedObsColGrpHostListData.Where(a => a.group_info == HostMachine.group_info).ToList().ForEach(x => { if (!x.Children.Contains(HostMachine)) { x.Children.Add(HostMachine); } x.IsExpanded = true; ; });
                }
                // To get all the recently accessed host list hosts. 
                List<GroupListDataModel> RASelectedList = new List<GroupListDataModel>();
                ClonedObsColGrpHostListData.Where(x => x.index == -2).ToList().ForEach(x => RASelectedList.Add(x));
                List<string> RASelectedMacId = RASelectedList.Select(x => x.MachineID).ToList();
                // Update Recent Access List
                var rtempGroupObject = GetRecentAccessGroup();
                // To update recent access group.
                if (rtempGroupObject != null)
                {
                    // Same copy-and-compare pattern as at the top. The copy takes the fields of
                    // the last recent-access node, and whether it is removed depends on
                    // GroupListDataModel's equality.
                    GroupListDataModel RemoveRAFromList = new GroupListDataModel();
                    ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(x =>
                    {
                        RemoveRAFromList.MachineName = x.MachineName;
                        RemoveRAFromList.MachineID = x.MachineID;
                        RemoveRAFromList.IsGroup = x.IsGroup;
                    });
                    if (ClonedObsColGrpHostListData.Contains(RemoveRAFromList))
                    {
                        ClonedObsColGrpHostListData.Remove(RemoveRAFromList);
                    }
                    // The object from GetRecentAccessGroup is appended to the end when not already
                    // present. This runs before the index -2 reset below, so if the new node has
                    // index -2, its Children are replaced with an empty collection too.
                    if (!ClonedObsColGrpHostListData.Contains(rtempGroupObject))
                    {
                        ClonedObsColGrpHostListData.Add(rtempGroupObject);
                    }
                }
                // To assign group hosts index. 
                ClonedObsColGrpHostListData.Where(x => x.index == -2).ToList().ForEach(x => { x.Children = new ObservableCollection<GroupListDataModel>(); });
            }
        }

        /// <summary>
        /// Reads Item2 as the status code and Item3 as the server text; Item1 is not read, and only
        /// 200 returns true. Example: (true, 200, "Computers moved successful") with one entry in
        /// _hostMoveList shows the localized single-computer message. Two entries, or any other
        /// text with 200, show "Computers have been moved".
        /// </summary>
        private bool HandleMoveResponse(Tuple<bool, int, string> _result, List<string> _hostMoveList)
        {
            bool result = false;
            // A null Item3 makes ToString throw before anything is shown. The empty catch then
            // returns false with no message.
            try
            {
                // A null tuple returns false with no message.
                if (_result != null)
                {
                    switch (_result.Item2)
                    {
                        case 200:
                            {
                                string message = "Computers have been moved";
                                if (_result.Item3.ToString() == "Computers moved successful")
                                {
                                    if (_hostMoveList != null && _hostMoveList.Count == 1)
                                    {
                                        message = Properties.strings.String_ComputerMoved;
                                    }
                                }
                                DisplayGeneralMessage(message, false);
                                result = true;
                            }
                            break;
                        // 400, 401 and 500 show the server text as a red error and return false;
                        // any other code returns false without a message.
                        case 400:
                            DisplayGeneralMessage(_result.Item3.ToString(), true);
                            result = false;
                            break;
                        case 401:
                            DisplayGeneralMessage(_result.Item3.ToString(), true);
                            result = false;
                            break;
                        case 500:
                            DisplayGeneralMessage(_result.Item3.ToString(), true);
                            result = false;
                            break;
                        default:
                            result = false;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Shows _message in the GeneralMessage banner, red for errors and black otherwise, and
        /// arms the shared timer that hides it after 3000 ms. A banner already showing is emptied
        /// and hidden first, so the new text replaces it.
        /// </summary>
        private void DisplayGeneralMessage(string _message, bool _isError = true)
        {
            try
            {
                if (GeneralMessage.Visibility == Visibility.Visible)
                {
                    GeneralMessage.Text = string.Empty;
                    GeneralMessage.Visibility = Visibility.Collapsed;
                    GeneralMessageBorder.Visibility = Visibility.Collapsed;
                }
                if (_isError)
                {
                    GeneralMessage.Foreground = Brushes.Red;
                    // This exact server text is swapped for the localized string; every other
                    // error text is shown as received.
                    if (_message == "Group does not exit to move computer")
                    {
                        GeneralMessage.Text = Properties.strings.Group_doesnot_exist_move;
                    }
                    else
                    {
                        GeneralMessage.Text = _message;
                    }
                    GeneralMessageBorder.Visibility = Visibility.Visible;
                    GeneralMessage.Visibility = Visibility.Visible;
                }
                else if ((!_isError))
                {
                    GeneralMessage.Text = _message;
                    GeneralMessage.Foreground = Brushes.Black;
                    GeneralMessageBorder.Visibility = Visibility.Visible;
                    GeneralMessage.Visibility = Visibility.Visible;
                }
                // The timer is created once and reused across calls; setting IsEnabled to true
                // starts it.
                if (GroupMoveMessageTimer == null)
                {
                    GroupMoveMessageTimer = new DispatcherTimer();
                }
                GroupMoveMessageTimer.Interval = TimeSpan.FromMilliseconds(3000);
                GroupMoveMessageTimer.IsEnabled = true;
                GroupMoveMessageTimer.Tick += Timer_GroupMoveMessageTimer;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Hides the banner and stops the timer, so each arming leads to a single hide.
        /// </summary>
        private void Timer_GroupMoveMessageTimer(object sender, EventArgs e)
        {
            if (GeneralMessage.Visibility == Visibility.Visible)
            {
                GeneralMessageBorder.Visibility = Visibility.Collapsed;
                GeneralMessage.Visibility = Visibility.Collapsed;
            }
            if (GroupMoveMessageTimer != null)
            {
                GroupMoveMessageTimer.IsEnabled = false;
                GroupMoveMessageTimer.Stop();
            }
            if (GeneralMessage.Visibility == Visibility.Visible)
            {
                GeneralMessageBorder.Visibility = Visibility.Collapsed;
                GeneralMessage.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Marking the preview event handled stops the right-button release from routing on to this
        /// element's other handlers.
        /// </summary>
        private void Disablebutton_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Left empty and not marked handled, so right-button releases on the connection button
        /// route on as usual.
        /// </summary>
        private void ConnectionButton_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The right-button release is swallowed, as in Disablebutton_PreviewMouseRightButtonUp.
        /// </summary>
        private void EndSessionButton_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The right-button release is swallowed here too.
        /// </summary>
        private void FTBorder_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The right-button release is swallowed here too.
        /// </summary>
        private void PersonalKeyButton_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Switches to the hand cursor on hover and resets every host row in
        /// Ent_ObsColGrpHostListData to "#ffffff". Rows whose GridBgColour is exactly "#c5eaf8"
        /// keep that colour.
        /// </summary>
        private void Expander_MouseEnter(object sender, MouseEventArgs e)
        {
            // This reads the window's Cursor rather than Mouse.OverrideCursor, unlike the combo
            // box handlers below.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            /*
             * Computer Name highlights for all the grid if the cursor is in arrow button
             */
            Ent_ObsColGrpHostListData.ToList().ForEach(x => x.Children.ToList().ForEach(y =>
            {
                if (y.GridBgColour != "#c5eaf8")
                {
                    y.GridBgColour = "#ffffff";
                }
            }));
        }

        /// <summary>
        /// Restores the arrow cursor under the same window-cursor check as Expander_MouseEnter.
        /// </summary>
        private void Expander_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Swallowing the right-button press stops it from routing on to the list and its items.
        /// </summary>
        private void GroupHostListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Clears host-row selection first, then selects the clicked group header and flips its
        /// expanded state.
        /// </summary>
        private void GroupHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideAllSelectedHostGrid();

            UnSelectAllHostGridItems();
            try
            {
                if (sender is Grid)
                {
                    // The header Grid's DataContext is the group; a DataContext of another type
                    // gives null, and then nothing is toggled.
                    ContextMenuClickedGroup = (sender as Grid).DataContext as GroupListDataModel;
                }
            }
            catch (Exception)
            {
            }
            if (ContextMenuClickedGroup != null)
            {
                ContextMenuClickedGroup.IsSelected = true;
                ContextMenuClickedGroup.IsExpanded = !ContextMenuClickedGroup.IsExpanded;
                // Every node that shares the clicked group's CurrentGroupName gets the same state,
                // so copies of a group in the tree open and close together.
                ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ContextMenuClickedGroup.CurrentGroupName)
               .ToList().ForEach(y => y.IsExpanded = ContextMenuClickedGroup.IsExpanded);
            }
        }
        /// <summary>
        /// Does nothing while bConnectClick is set. Finds the clicked group from the Border's
        /// DataContext or from the element that raised the event. Then sets each node with the same
        /// name to the opposite of the clicked group's current IsExpanded.
        /// </summary>
        private void GroupHeaderImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!bConnectClick)
            {
                
                try
                {
                    if (sender is System.Windows.Controls.Border)
                    {
                        ContextMenuClickedGroup = (sender as System.Windows.Controls.Border).DataContext as GroupListDataModel;
                    }
                    else if (sender is System.Web.UI.WebControls.Image)
                    {
                        ContextMenuClickedGroup = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    }
                    else if (sender is System.Windows.Controls.Image)
                    {
                        ContextMenuClickedGroup = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    }
                }
                catch (Exception)
                {
                    // If the first lookup throws, the event source is read as a FrameworkElement
                    // or else as a FrameworkContentElement; errors here are dropped.
                    try
                    {
                        if (e.OriginalSource is FrameworkElement)
                        {
                            ContextMenuClickedGroup = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        }
                        else
                        {
                            ContextMenuClickedGroup = (e.OriginalSource as FrameworkContentElement).DataContext as GroupListDataModel;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Only group nodes toggle; a host row under the cursor changes nothing.
                if (ContextMenuClickedGroup != null && ContextMenuClickedGroup.IsGroup)
                {
                    ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == ContextMenuClickedGroup.CurrentGroupName)
                 .ToList().ForEach(y => y.IsExpanded = !ContextMenuClickedGroup.IsExpanded);
                }
            }
        }

        private void GroupHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows the expand arrow only on group rows. Host rows get Hidden, which, unlike
        /// Collapsed, keeps the element's layout space.
        /// </summary>
        private void Expander_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GroupListDataModel _DataObject = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                if (_DataObject != null && _DataObject.IsGroup)
                {
                    (e.OriginalSource as FrameworkElement).Visibility = Visibility.Visible;
                }
                else
                {
                    (e.OriginalSource as FrameworkElement).Visibility = Visibility.Hidden;
                }
            }

            catch (Exception _Ex)
            {
                // A source that is not a FrameworkElement throws on the lines above and is only
                // logged.
                RPCSuiteLog.WriteLogFile("Exception for expand/collapse arrow" + _Ex.ToString());
            }
        }

        /// <summary>
        /// Only clears PreferenceLoading, on the first selection change after it was set.
        /// </summary>
        private void InactivityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            {
                if (PreferenceLoading)
                {
                    PreferenceLoading = false;
                }
            }
        }

        /// <summary>
        /// Hand cursor on hover, unless a wait override is active.
        /// </summary>
        private void InactivityComboBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Back to the arrow under the same wait check.
        /// </summary>
        private void InactivityComboBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Slider positions map to timeouts: 38 is 30 minutes, 46 is 1 hour, each further step of 8
        /// adds an hour up to 94 at 7 hours, and 100 is 8 hours. Each known stop sets TimeLabel and
        /// writes the minutes to the ini key "Inactivity" in "General Settings" and to the JSON
        /// setting. Any other value changes only lastSliderValue.
        /// </summary>
        private void InactivitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                int valueOfSlider = (int)InactivitySlider.Value;
                // Returns while TimeLabel is still null, before any setting is written.
                if (TimeLabel == null)
                {
                    return;
                }
                // Any stop other than 100 becomes the last value, so a later move to 100 is taken
                // as a fresh arrival there.
                if (valueOfSlider != 100)
                {
                    lastSliderValue = valueOfSlider;
                }
                switch (valueOfSlider)
                {
                    // Off writes 1440 to the ini file but 0 to the JSON setting.
                    case 30:
                        {
                            TimeLabel.Text = Properties.strings.String_Off;

                            ini.Write("Inactivity", "1440", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(0);
                            break;
                        }
                    case 38:
                        {
                            TimeLabel.Text = Properties.strings.String_30Minutes;
                            ini.Write("Inactivity", "30", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(30);
                            break;
                        }
                    case 46:
                        {
                            TimeLabel.Text = Properties.strings.String_1Hour;
                            ini.Write("Inactivity", "60", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(60);
                            break;
                        }
                    case 54:
                        {
                            TimeLabel.Text = Properties.strings.String_2Hour;
                            ini.Write("Inactivity", "120", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(120);
                            break;
                        }
                    case 62:
                        {
                            TimeLabel.Text = Properties.strings.String_3Hour;
                            ini.Write("Inactivity", "180", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(180);
                            break;
                        }
                    case 70:
                        {
                            TimeLabel.Text = Properties.strings.String_4Hour;
                            ini.Write("Inactivity", "240", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(240);
                            break;
                        }
                    case 78:
                        {
                            TimeLabel.Text = Properties.strings.String_5Hour;
                            ini.Write("Inactivity", "300", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(300);
                            break;
                        }
                    case 86:
                        {
                            // 86 depends on bidirectionalSliderCursor. When it is clear, 86 is the
                            // 6-hour stop; when it is set, the slider is pushed back to 94, which
                            // runs this handler again for 7 hours. The flag is cleared either way,
                            // so the redirect happens once.
                            if (!bidirectionalSliderCursor)
                            {
                                TimeLabel.Text = Properties.strings.String_6Hour;
                                ini.Write("Inactivity", "360", "General Settings");
                                PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(360);
                                lastSliderValue = 86;
                            }
                            else
                            {
                                valueOfSlider = 94;
                                InactivitySlider.Value = 94;
                            }
                            bidirectionalSliderCursor = false;
                            break;
                        }
                    case 94:
                        {
                            TimeLabel.Text = Properties.strings.String_7Hour;
                            ini.Write("Inactivity", "420", "General Settings");
                            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(420);
                            break;
                        }
                    case 100:
                        {
                            // Reaching 100 while lastSliderValue is already 100 sets the flag and
                            // moves the slider to 94. Example: the nested call at 94 writes 420
                            // and records lastSliderValue 94; a later move to 86 is sent back to
                            // 94 once, and after that 86 gives 6 hours.
                            if (lastSliderValue == 100)
                            {
                                bidirectionalSliderCursor = true;
                                valueOfSlider = 94;
                                InactivitySlider.Value = 94;
                            }
                            else
                            {
                                TimeLabel.Text = Properties.strings.String_8Hour;
                                ini.Write("Inactivity", "480", "General Settings");
                                PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(480);
                                lastSliderValue = 100;
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ InactivitySlider_ValueChanged [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Sets the slider from code to a position on the same 30-to-100 scale, not to minutes.
        /// Assigning InactivitySlider.Value runs InactivitySlider_ValueChanged when the value
        /// differs, which writes the ini and JSON settings again. An unknown position leaves the
        /// label as it was but is still assigned to the slider.
        /// </summary>
        private void UpdateInactivitySlider(int TimeOut)
        {
            switch (TimeOut)
            {
                case 30:
                    {
                        TimeLabel.Text = Properties.strings.String_Off;
                        break;
                    }
                case 38:
                    {
                        TimeLabel.Text = Properties.strings.String_30Minutes;
                        break;
                    }
                case 46:
                    {
                        TimeLabel.Text = Properties.strings.String_1Hour;
                        break;
                    }
                case 54:
                    {
                        TimeLabel.Text = Properties.strings.String_2Hour;
                        break;
                    }
                case 62:
                    {
                        TimeLabel.Text = Properties.strings.String_3Hour;
                        break;
                    }
                case 70:
                    {
                        TimeLabel.Text = Properties.strings.String_4Hour;
                        break;
                    }
                case 78:
                    {
                        TimeLabel.Text = Properties.strings.String_5Hour;
                        break;
                    }
                case 86:
                    {
                        TimeLabel.Text = Properties.strings.String_6Hour;
                        break;
                    }
                case 94:
                    {
                        TimeLabel.Text = Properties.strings.String_7Hour;
                        break;
                    }
                case 100:
                    {
                        TimeLabel.Text = Properties.strings.String_8Hour;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            InactivitySlider.Value = TimeOut;
        }
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Re-checks the description on every edit and shows at most one error in CRAErrorText.
        /// </summary>
        private void hostHostDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            CRAErrorText.Text = "";
            CRAErrorText.Visibility = Visibility.Collapsed;
            bool isValidDesc = false;
            // When Utilities.IsSpecialCharacter returns true, the URL-encoded form must be 1 to 50
            // characters long. Example: 20 "&" characters are 20 as typed but encode to 60 ("%26"
            // each), so they fail here.
            if (Utilities.IsSpecialCharacter(hostHostDesc.Text, ref isValidDesc)) // If special characters present check length
            {
                string Desc = HttpUtility.UrlEncode(hostHostDesc.Text);
                if (Desc.Length < 1 || Desc.Length > 50)
                {
                    hostHostDesc.Focus();
                    CRAErrorText.Visibility = Visibility.Visible;
                    CRAErrorText.Text = Properties.strings.Strings_ComputerNameLong;
                    // Writing the trimmed text raises TextChanged again when it differs, so the
                    // checks rerun on the trimmed value.
                    hostHostDesc.Text = hostHostDesc.Text.Trim();
                    return;
                }
            }
            // Empty text clears the error instead of showing the length message.
            if (string.IsNullOrEmpty(hostHostDesc.Text))
            {
                CRAErrorText.Text = "";
                CRAErrorText.Visibility = Visibility.Collapsed;
                return;
            }
            if (isEmojiCharacter(hostHostDesc.Text))
            {
                hostHostDesc.Focus();
                CRAErrorText.Visibility = Visibility.Visible;
                CRAErrorText.Text = Properties.strings.Strings_ComputerNameEmojis;
                return;
            }
            // Whitespace-only text passes the empty check but trims to length 0 and fails here.
            if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                hostHostDesc.Focus();
                CRAErrorText.Visibility = Visibility.Visible;
                CRAErrorText.Text = Properties.strings.String_ComputerName1to50Char;
                // Trims the same way as above, with the plain-length message.
                hostHostDesc.Text = hostHostDesc.Text.Trim();
                return;
            }
        }
        /// <summary>
        /// Any edit to the enterprise description switches from EnableNowDisableButton to
        /// EnableNow, before any check runs, even for text that then fails. Only the emoji check
        /// and the trimmed 1-to-50 check apply here, with no URL-encoded length check.
        /// </summary>
        private void EnterPrisehostHostDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                EnableNowDisableButton.Visibility = Visibility.Collapsed;
                EnableNow.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {

            }
            EntConfigErrorMessage.Text = "";
            EntConfigErrorMessage.Visibility = Visibility.Collapsed;
            if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
            {
                EntConfigErrorMessage.Text = "";
                EntConfigErrorMessage.Visibility = Visibility.Collapsed;
                return;
            }
            if (isEmojiCharacter(EnterPrisehostHostDesc.Text))
            {
                EnterPrisehostHostDesc.Focus();
                EntConfigErrorMessage.Visibility = Visibility.Visible;
                EntConfigErrorMessage.Text = Properties.strings.Strings_ComputerNameEmojis;
                return;
            }
            if (EnterPrisehostHostDesc.Text.Trim().Length < 1 || EnterPrisehostHostDesc.Text.Trim().Length > 50)
            {
                EnterPrisehostHostDesc.Focus();
                EntConfigErrorMessage.Visibility = Visibility.Visible;
                EntConfigErrorMessage.Text = Properties.strings.String_ComputerName1to50Char;
                EnterPrisehostHostDesc.Text = EnterPrisehostHostDesc.Text.Trim();
                return;
            }
        }
        /// <summary>
        /// Resets row colours as Expander_MouseEnter does, without changing the cursor.
        /// </summary>
        private void GroupHeader_MouseEnter_1(object sender, MouseEventArgs e)
        {
            Ent_ObsColGrpHostListData.ToList().ForEach(x => x.Children.ToList().ForEach(y =>
            {
                if (y.GridBgColour != "#c5eaf8")
                {
                    y.GridBgColour = "#ffffff";
                }
            }));
        }

        /// <summary>
        /// Resets row colours as GroupHeader_MouseEnter_1 does.
        /// </summary>
        private void ToggledGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            Ent_ObsColGrpHostListData.ToList().ForEach(x => x.Children.ToList().ForEach(y =>
            {
                if (y.GridBgColour != "#c5eaf8")
                {
                    y.GridBgColour = "#ffffff";
                }
            }));
        }
        private void MultiSelectGroupHostListView_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #region "search box-events"
        /// <summary>
        /// Tag holds the search prompt while the box is blank; it is cleared here when focus
        /// arrives on blank or whitespace text.
        /// </summary>
        private void treeSearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(treeSearchBox.Text.Trim()))
            {
                treeSearchBox.Tag = string.Empty;
            }
        }

        /// <summary>
        /// Puts the prompt back into Tag when focus leaves and the text is still blank or
        /// whitespace.
        /// </summary>
        private void treeSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(treeSearchBox.Text.Trim()))
            {
                treeSearchBox.Tag = Properties.strings.String_Search;
            }
        }
        #endregion

        private void SessionIdBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hides ErrorText only when it shows the remote-connection error, clears TobeRenamedList,
        /// and marks the click handled so it routes no further.
        /// </summary>
        private void AccessRemoteComputerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ErrorText.Text == Properties.strings.String_RemoteConnectionError)
                ErrorText.Visibility = Visibility.Collapsed;
            TobeRenamedList.Clear();
            e.Handled = true;
        }

        /// <summary>
        /// The tooltip shows the lowercased name from ssousername when bSSOLogin is set, and from
        /// username otherwise.
        /// </summary>
        private void UsernameDisplayStack_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (!bSSOLogin)
                {
                    UsernameDisplayStack.ToolTip = username.Text.ToString().ToLower();
                }
                else
                {
                    UsernameDisplayStack.ToolTip = ssousername.Text.ToString().ToLower();
                }
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ UsernameDisplayStack_MouseEnter [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// A click on the dock panel closes the username suggestions.
        /// </summary>
        private void DockPanelGrid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            CollapseUserIntellisense();
        }
        /// <summary>
        /// The suggestions are hidden only while the normal or the SSO login grid is visible.
        /// </summary>
        private void CollapseUserIntellisense()
        {
            try
            {
                if (LoginGrid.Visibility == Visibility.Visible || SSOLoginGrid.Visibility == Visibility.Visible)
                {
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Ctrl+A selects every host in expanded group nodes of Ent_ObsColGrpHostListData and
        /// clears selection on group nodes; hosts in collapsed groups are left as they were.
        /// </summary>
        private void GroupHostListView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Reads live key state through Keyboard rather than e.Key, so A must be down
                // together with either Ctrl key.
                if (Keyboard.IsKeyDown(Key.A))
                {
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        // Select-all works only on the "enterprise" plan, for users who are not
                        // sub-users, and with CanMoveComputers set.
                        if (!(GetUserPlanTye() == "enterprise"))
                        {
                            return;
                        }

                        if (App.IsSubUser == true)
                        {
                            return;
                        }

                        if (!CanMoveComputers)
                        {
                            return;
                        }
                        Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                        {
                            if (x != null && x.IsGroup && x.IsExpanded)
                            {
                                x.Children.ToList().ForEach(y => { if (!y.IsSelected) { y.IsSelected = true; } });
                            }
                            if (x != null && x.IsGroup && x.IsSelected)
                            {
                                x.IsSelected = false;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Error in {System.Reflection.MethodBase.GetCurrentMethod().Name} ,Error :  " + ex?.Message);
            }
        }

        /// <summary>
        /// Shows the 1-to-50 message when the text is already 50 or more characters long as any key
        /// goes down; the key itself is not blocked.
        /// </summary>
        private void EnterPrisehostHostDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EntConfigErrorMessage.Visibility = Visibility.Collapsed;
            if (EnterPrisehostHostDesc.Text.Length >= 50)
            {
                EntConfigErrorMessage.Text = Properties.strings.String_ComputerName1to50Char;
                EntConfigErrorMessage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the same length notice for the remote-access description box.
        /// </summary>
        private void hostHostDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CRAErrorText.Visibility = Visibility.Collapsed;
            if (hostHostDesc.Text.Length >= 50)
            {
                CRAErrorText.Text = Properties.strings.String_ComputerName1to50Char;
                CRAErrorText.Visibility = Visibility.Visible;
            }
        }
    }

  }
