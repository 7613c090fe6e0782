/*
 * Handles dragging hosts between groups in the host list and switching the login screen between
 * normal and SSO sign-in, plus small key, input and hover handlers. A drag starts in the
 * mouse-move handler once the pointer has moved past the system drag distance from the point saved
 * on left-button down. The drop handler then reads SelectedNodes rather than the drag data, builds
 * the list of host IDs to move, and calls the move service host by host on a worker task.
 * Drag-over and drop share the same permission, connectivity, account-status and CanMoveComputers
 * checks, and both refuse the Recently Accessed group. The SSO part toggles which login grid is
 * shown and fills the username suggestion list from the stored usernames.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs an Up or Down key press with a call to Grid_MouseLeave. The key-up handler below
        /// makes the matching Grid_MouseEnter call, so arrow-key moves run as a leave-then-enter
        /// pair. Both pass the key event as sender and null as event args.
        /// </summary>
        private void GroupHostListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e is null)
                    return;

                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    Grid_MouseLeave(e, null);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("RPC host list key down selection " + ex.ToString());
            }
        }

        /// <summary>
        /// Release half of the arrow-key pair started in GroupHostListView_PreviewKeyDown; other
        /// keys are ignored.
        /// </summary>
        private void GroupHostListView_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e is null)
                    return;

                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    Grid_MouseEnter(e, null);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("RPC host list key up selection " + ex.ToString());
            }
        }

        /// <summary>
        /// Decides whether a left-button drag on the host list becomes a move. Each refusing guard
        /// marks the event handled, so the bubbling MouseMove is not raised to other handlers. The
        /// one exception is when the clicked item's context-menu arrow is visible: that case
        /// returns without marking the event handled.
        /// </summary>
        private void GroupHostListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // _IsDragging stays true for the whole of DoDragDrop, so mouse moves raised during
                // an ongoing drag don't start a second one.
                if (e.LeftButton == MouseButtonState.Pressed && !_IsDragging)
                {

                    if (ContextMenuClickedItem?.ContextMenuArrowButton == Visibility.Visible)
                    {
                        return;
                    }

                    if (!App.IsSuperAdmin && !App.IsSubAdmin)
                    {
                        e.Handled = true;
                        return;
                    }

                    if (!bInternet)
                    {
                        e.Handled = true;
                        return;
                    }

                    // An AccountStatus of "S" in General Settings blocks moves; DragOver and Drop
                    // make the same check.
                    if (ini.Read("AccountStatus", "General Settings") == "S")
                    {
                        e.Handled = true;
                        return;
                    }

                    if (!CanMoveComputers)
                    {
                        e.Handled = true;
                        return;
                    }

                    // The source may be a content element such as a Run inside text, which is not
                    // a FrameworkElement. The fallback cast covers that case, and any other source
                    // type throws inside the empty catch, leaving node null.
                    var node = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;
                    if (node == null)
                    {
                        try
                        {
                            node = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                        }
                        catch (Exception) { }
                    }

                    // Group rows can't be dragged. A null node, with no data item under the
                    // pointer, still goes on to the distance check.
                    if (node != null && node.IsGroup)
                    {
                        e.Handled = true;
                        return;
                    }

                    // _startPoint is taken with the same null (root) reference, so both points
                    // share coordinates. Example: with a vertical minimum of 4, a start at
                    // (100,50) and a pointer at (100,54) gives 4 > 4, which is false, so there is
                    // no drag yet; at (100,55) the drag starts.
                    Point mousePos = e.GetPosition(null);
                    if (Math.Abs(mousePos.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePos.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // The source is matched by its type-name string, so pressing on a Thumb
                        // (such as a scroll bar grip) or on a Rectangle never starts a drag.
                        if (e.OriginalSource.ToString() != "System.Windows.Controls.Primitives.Thumb")
                        {
                            RPCSuiteLog.WriteLogFile(e.OriginalSource.ToString());
                            if (e.OriginalSource.ToString() != "System.Windows.Shapes.Rectangle")
                            {
                                RPCSuiteLog.WriteLogFile(e.OriginalSource.ToString());
                                StartDrag(e);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs the WPF drag loop for the current selection. DoDragDrop blocks until the drop ends,
        /// so _IsDragging stays true for the whole drag, and the finally resets it even when the
        /// drag throws. The payload is an empty string with the Move effect; the drop handler works
        /// from SelectedNodes instead.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {
            try
            {
                _IsDragging = true;

                RPCSuiteLog.WriteLogFile("SelectedNodes count [" + SelectedNodes.Count.ToString() + "]");

                // Starts as true so that an empty or null selection counts as only groups and no
                // drag begins. TrueForAll then allows a drag when at least one selected node is a
                // host; for example, two groups and one host give false, so the drag starts.
                bool bSelectedGroups = true;
                if (SelectedNodes != null && SelectedNodes.ToList().Count > 0)
                {
                    bSelectedGroups = SelectedNodes.ToList().TrueForAll(x => x.IsGroup == true);
                }

                if (!bSelectedGroups)
                {
                    try
                    {
                        DragDrop.DoDragDrop(GroupHostListView, string.Empty, DragDropEffects.Move);
                    }
                    catch (Exception){}
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Start drag else part");
                }
            }
            catch (Exception) { }
            finally { _IsDragging = false; }
        }

        /// <summary>
        /// Records where the press began, relative to the window root; PreviewMouseMove measures
        /// the drag distance from this point.
        /// </summary>
        private void GroupHostListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _startPoint = e.GetPosition(null);
            }
            catch (Exception)
            {            
            }
        }

        /// <summary>
        /// Sets the drop feedback while dragging over the list. It repeats the drop handler's
        /// guards, then shows None over the Recently Accessed group, over any host whose
        /// CurrentGroupName is that group, and over anything whose data is not a
        /// GroupListDataModel. All other targets leave Effects as it arrived.
        /// </summary>
        private void GroupHostListView_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                if (!App.IsSuperAdmin && !App.IsSubAdmin)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (!bInternet)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (ini.Read("AccountStatus", "General Settings") == "S")
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (!CanMoveComputers)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                // The DataContext is kept uncast here, so any data context that is not the model
                // reaches the final else branch and gets None.
                var node = (e.OriginalSource as FrameworkElement)?.DataContext;
                if (node == null)
                {
                    try
                    {
                        node = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                    }
                    catch (Exception) { }
                }

                if (node != null && node is GroupListDataModel)
                {
                    GroupListDataModel currentNode = node as GroupListDataModel;
                    if (currentNode != null)
                    {
                        if (currentNode.IsGroup)
                        {
                            if (currentNode.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED)
                            {
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                                return;
                            }
                        }
                        else 
                        {
                            if (currentNode.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED)
                            {
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// async void wrapper: the caller has no task to await and regains control at the first
        /// await while the ten-second display runs on. Exceptions from the display are not observed
        /// by the caller.
        /// </summary>
        public async void ShowErrorMessage(GroupListDataModel host, bool bShowConnectionBlockMsg, string BlockTimeStr)
        {
            await PutTaskDelay(host, bShowConnectionBlockMsg, BlockTimeStr);
        }

        /// <summary>
        /// Shows a login error on a host row for about ten seconds, then clears it. The body runs
        /// on a thread-pool thread and polls App.showErrorMessage continuously until ten seconds
        /// after the start. While the flag is true, each pass rewrites the error text, the row
        /// height of 60 and the shifted margin on host and on matching Recently Accessed rows. When
        /// the time is up it restores the height of 36 and the normal margin, resets the flag and
        /// clears the saved connected host.
        /// </summary>
        private async Task PutTaskDelay(GroupListDataModel host, bool bShowConnectionBlockMsg, string BlockTimeStr)
        {
            await Task.Run(() =>
            {
                DateTime thresholdTimeForErrorMessage = DateTime.Now.AddSeconds(10);

                RPCSuiteLog.WriteLogFile("DateTime :" + DateTime.Now.ToString());
                RPCSuiteLog.WriteLogFile("DateTime :" + thresholdTimeForErrorMessage.ToString());
                while (DateTime.Now <= thresholdTimeForErrorMessage)
                {
                    if (App.showErrorMessage)
                    {
                        // bShowConnectionBlockMsg chooses the caller's block text over the fixed
                        // invalid-credentials string.
                        if (bShowConnectionBlockMsg)
                        {
                            host.ErrorHostKey = BlockTimeStr;
                        }
                        else
                        {
                            host.ErrorHostKey = ObriTo.Properties.strings.String_InvalidUserPass;
                        }
                        host.ShowErrorHostKey = Visibility.Visible;
                        host.GridHeight = 60;
                        host.ConnectMachineNameMargiin = new Thickness(-10, -8, 0, 7);

                        string tempPassword = string.Empty;
                        // The connectedhost entry in AWL is split on '|'. An empty or "0" second
                        // field means the first field is used as is, "1" sends it through
                        // Utilities.ConvertFromBase64, and any other marker leaves the value
                        // empty. Example: "abc|1" gives ConvertFromBase64("abc", "0"), while "abc"
                        // alone gives "abc".
                        string[] savedPassword = (ini.Read("connectedhost", "AWL")).Split('|');
                        if (savedPassword.Length > 1)
                        {
                            if (string.IsNullOrEmpty(savedPassword[1]) || savedPassword[1] == "0")
                            {
                                tempPassword = savedPassword[0];
                            }
                            else if (savedPassword[1] == "1")
                            {
                                tempPassword = Utilities.ConvertFromBase64(savedPassword[0], "0");
                            }
                        }
                        else
                        {
                            tempPassword = savedPassword[0];
                        }

                        // Rows under the Recently Accessed group are matched by MachineID and
                        // given the same error state, so the message also shows there.
                        Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y =>
                        {
                            y.Children.ToList().ForEach(z =>
                            {
                                if (z.MachineID == host.MachineID)
                                {
                                    if (bShowConnectionBlockMsg)
                                    {
                                        z.ErrorHostKey = BlockTimeStr;
                                    }
                                    else
                                    {
                                        z.ErrorHostKey = ObriTo.Properties.strings.String_InvalidUserPass;
                                    }
                                    z.ShowErrorHostKey = Visibility.Visible;
                                    z.GridHeight = 60;
                                    z.ConnectMachineNameMargiin = new Thickness(-10, -8, 0, 7);
                                }
                            });
                        });
                    }
                }

                // The reset runs even if the flag never became true, so every call ends by
                // clearing the host's error state and the saved connected host.
                App.showErrorMessage = false;
                host.ErrorHostKey = string.Empty;
                host.ShowErrorHostKey = Visibility.Collapsed;
                host.GridHeight = 36;
                host.ErrorHostKey = string.Empty;
                host.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);

                string tempPassword1 = string.Empty;
                // Same split-and-decode rule as inside the loop, applied to the entry as it stands
                // after the ten seconds.
                string[] savedPassword1 = (ini.Read("connectedhost", "AWL")).Split('|');
                if (savedPassword1.Length > 1)
                {
                    if (string.IsNullOrEmpty(savedPassword1[1]) || savedPassword1[1] == "0")
                    {
                        tempPassword1 = savedPassword1[0];
                    }
                    else if (savedPassword1[1] == "1")
                    {
                        tempPassword1 = Utilities.ConvertFromBase64(savedPassword1[0], "0");
                    }
                }
                else
                {
                    tempPassword1 = savedPassword1[0];
                }

                Ent_ObsColGrpHostListData.ToList().Where(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).ToList().ForEach(y =>
                {
                    y.Children.ToList().ForEach(z =>
                    {
                        if (z.MachineID == host.MachineID)
                        {
                            z.ErrorHostKey = string.Empty;
                            z.ShowErrorHostKey = Visibility.Collapsed;
                            z.GridHeight = 36;
                            z.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);
                        }
                    });
                });

                // Writing an empty value clears connectedhost in the AWL section, and
                // App.ConnectedHost is cleared along with it.
                ini.Write("connectedhost", "", "AWL");
                App.ConnectedHost = string.Empty;

                RPCSuiteLog.WriteLogFile("DateTime collapse eerror message :" + DateTime.Now.ToString());
            });
        }

        /// <summary>
        /// Moves the selected hosts into the group under the drop point. Dropping on a group row
        /// targets that group; dropping on a host row targets the group whose number is in that
        /// host's group_info. The move list is taken from SelectedNodes before they are cleared.
        /// Each host is then sent to the move service in turn on a worker task, and the final
        /// result goes to HandleMoveResponse.
        /// </summary>
        private async void GroupHostListView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (!App.IsSuperAdmin && !App.IsSubAdmin)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (!bInternet)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (ini.Read("AccountStatus", "General Settings") == "S")
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (!CanMoveComputers)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                string tempGroupName = string.Empty;
                // Same two-step data lookup as in PreviewMouseMove. A null result falls through to
                // the else branch below.
                GroupListDataModel _groupListData = (e.OriginalSource as FrameworkElement)?.DataContext as GroupListDataModel;
                if (_groupListData == null)
                {
                    try
                    {
                        _groupListData = ((FrameworkContentElement)e.OriginalSource).DataContext as GroupListDataModel;
                    }
                    catch (Exception) { }
                }

                // Group-row target: its Groupinfonumber decides which selected hosts already
                // belong there and are left out.
                if (_groupListData != null && _groupListData.IsGroup)
                {
                    // Both names are checked, so Recently Accessed is refused whether the row's
                    // own name or its current group name matches.
                    if (_groupListData.CurrentGroupName == ObriTo.Properties.strings.RECENTLY_ACCESSED || _groupListData.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED)
                    {
                        e.Handled = true;
                        e.Effects = DragDropEffects.None;
                        return;
                    }

                    var _hostMoveList = GetHostMoveList(_groupListData.Groupinfonumber);
                    var _hostMoveComputerList = GetHostMoveComputerList(_groupListData.Groupinfonumber);

                    // Nothing to move, for example when every selected host is already in this
                    // group, so the drop is refused.
                    if (_hostMoveList.Count == 0)
                    {
                        e.Handled = true;
                        e.Effects = DragDropEffects.None;
                        return;
                    }

                    var _moveComputer = ObriTo.Common.MoveComputers.GetInstance;
                    Tuple<bool, int, string> _result = null;
                    // Clearing has to come after GetHostMoveList, because that list is built from
                    // SelectedNodes; clearing first would leave it empty.
                    SelectedNodes.Clear();

                    await Task.Run(async () =>
                    {
                        // For each host ID, a do-while retries the call. A null result while the
                        // application still exists sleeps ten seconds, and continue jumps to the
                        // while test, so the retry repeats only while IsUnauthorized reports false
                        // for that null. A non-null result, a null with no Application.Current, or
                        // an exception (which sets null) reaches break, and the loop moves on to
                        // the next host.
                        foreach (string _hostMoveId in _hostMoveList)
                        {
                            do
                            {
                                try
                                {
                                    _result = await _moveComputer.MoveComputer(_hostMoveId, _groupListData.group_name);
                                    if (_result == null && Application.Current != null)
                                    {
                                        Thread.Sleep(1000 * 10);
                                        continue;
                                    }
                                }
                                catch (Exception) { _result = null; }
                                break;
                            }
                            while (!ObriTo.Common.Networking.IsUnauthorized(_result));
                        }
                    });

                    // _result holds only the outcome of the last host sent, and it is null if that
                    // last call threw.
                    HandleMoveResponse(_result, _hostMoveList);

                    return;
                }
                else
                {
                    // Host-row target, or no row at all: group_info is parsed as the target group
                    // number. With no data item under the pointer, reading group_info throws
                    // inside this try, so the number stays 0 and the drop does nothing. A
                    // non-numeric group_info has the same result.
                    int _newGroupInfoNumber = 0;
                    try
                    {
                        if (!string.IsNullOrEmpty(_groupListData.group_info))
                        {
                            _newGroupInfoNumber = Convert.ToInt32(_groupListData.group_info);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (_newGroupInfoNumber != 0)
                    {
                        var _hostMoveList = GetHostMoveList(_newGroupInfoNumber);
                        var _hostMoveComputerList = GetHostMoveComputerList(_groupListData.Groupinfonumber);

                        if (_hostMoveList.Count == 0)
                        {
                            e.Handled = true;
                            e.Effects = DragDropEffects.None;
                            return;
                        }

                        var _moveComputer = ObriTo.Common.MoveComputers.GetInstance;
                        // _newGroupName below is null when no group node at the top level of
                        // Ent_ObsColGrpHostListData has that number, and in that case the null is
                        // what reaches MoveComputer.
                        Tuple<bool, int, string> _result = null;
                        // The service takes the group by name: the name of the group node with that number.
                        string _newGroupName = Ent_ObsColGrpHostListData.FirstOrDefault(x => x.IsGroup && x.Groupinfonumber == _newGroupInfoNumber)?.group_name;
                        SelectedNodes.Clear();

                        await Task.Run(async () =>
                        {
                            // Same retry rule as in the group-row branch: a null result is retried
                            // every ten seconds while IsUnauthorized reports false for it.
                            foreach (string _hostMoveId in _hostMoveList)
                            {
                                do
                                {
                                    try
                                    {
                                        _result = await _moveComputer.MoveComputer(_hostMoveId, _newGroupName);
                                        if (_result == null && Application.Current != null)
                                        {
                                            Thread.Sleep(1000 * 10);
                                            continue;
                                        }
                                    }
                                    catch (Exception) { _result = null; }
                                    break;
                                }
                                while (!ObriTo.Common.Networking.IsUnauthorized(_result));
                            }
                        });

                        HandleMoveResponse(_result, _hostMoveList);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Auto-scrolls the list while a drag hovers near its edges, once per PreviewDragOver
        /// event.
        /// </summary>
        private void GroupHostListView_PreviewDragOver(object sender, DragEventArgs e)
        {
            Scroll(sender as UIElement, e);
        }

        /// <summary>
        /// Same filter as GetHostMoveList, but it returns machine names instead of IDs.
        /// </summary>
        private List<string> GetHostMoveComputerList(int _groupInfoNumber)
        {
            var _hostMoveList = new List<string>();
            try
            {
                _hostMoveList = (from x in SelectedNodes.ToList()
                                 where x != null && x.group_info != _groupInfoNumber.ToString() && !x.IsGroup
                                 select x.MachineName).ToList();
            }
            catch (Exception)
            {                
            }
            return _hostMoveList;
        }

        /// <summary>
        /// Returns the MachineIDs of selected hosts that are not already in the target group,
        /// skipping nulls and group nodes. Membership is a string comparison of group_info with the
        /// number's text: target 5 skips a host with group_info "5" but keeps one with "05". Any
        /// exception gives an empty list, which the drop handler treats as nothing to move.
        /// </summary>
        private List<string> GetHostMoveList(int _groupInfoNumber)
        {
            var _hostMoveList = new List<string>();
            try
            {
                _hostMoveList = (from x in SelectedNodes.ToList()
                                 where x != null && x.group_info != _groupInfoNumber.ToString() && !x.IsGroup
                                 select x.MachineID).ToList();
            }
            catch (Exception)
            {                
            }

            return _hostMoveList;
        }        

        /// <summary>
        /// Scrolls one line toward the edge the pointer is near. For a TabControl it uses the
        /// ScrollViewer above the TabPanel and gives up if a panel is found without one. Otherwise
        /// it takes the first ScrollViewer found below the target.
        /// </summary>
        private static void Scroll(DependencyObject visualTarget, DragEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = null;
                if (visualTarget is TabControl)
                {
                    var tabPanel = visualTarget.GetVisualDescendent<TabPanel>();


                    if (tabPanel != null)
                    {
                        scrollViewer = tabPanel.GetVisualAncestor<ScrollViewer>();
                        if (scrollViewer == null)
                        {
                            return;
                        }
                    }
                }

                scrollViewer = scrollViewer ?? visualTarget.GetVisualDescendent<ScrollViewer>();

                if (scrollViewer != null)
                {
                    var p = e.GetPosition(scrollViewer);
                    // Edge band width is twice the font size, capped at half the viewer height.
                    // Example: FontSize 12 and height 300 give min(24, 150) = 24, so the band is
                    // the outer 24 px; with height 30, min(24, 15) = 15. The same height-based
                    // band is also used for the left and right edges.
                    double leeway = Math.Min(scrollViewer.FontSize * 2, scrollViewer.ActualHeight / 2);

                    // The else-if chain scrolls in only one direction per event, horizontal before
                    // vertical. Each test also needs room to scroll, so LineRight stops once
                    // HorizontalOffset reaches ExtentWidth minus ViewportWidth.
                    if (p.X >= scrollViewer.ActualWidth - leeway && scrollViewer.HorizontalOffset < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth)
                    {
                        scrollViewer.LineRight();
                    }
                    else if (p.X < leeway && scrollViewer.HorizontalOffset > 0)
                    {
                        scrollViewer.LineLeft();
                    }
                    else if (p.Y >= scrollViewer.ActualHeight - leeway && scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight)
                    {
                        scrollViewer.LineDown();
                    }
                    else if (p.Y < leeway && scrollViewer.VerticalOffset > 0)
                    {
                        scrollViewer.LineUp();
                    }
                }
            }
            catch (Exception) { }
        }
        private void InactivitySlider_KeyUp(object sender, KeyEventArgs e)
        {
            
        }


        /// <summary>
        /// The Left key also calls the value-changed handler directly, with null event args.
        /// </summary>
        private void InactivitySlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
                InactivitySlider_ValueChanged(sender, null);
        }

        /// <summary>
        /// Marking the event handled drops the typed text whenever it contains any character other
        /// than a digit or '+'. Example: "7" or "+" get through, while "a" or "-" are rejected.
        /// </summary>
        private void fbContactNo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9+]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Switches the login screen to SSO: shows the SSO grid and button, hides the normal grid,
        /// and clears and hides both error texts.
        /// </summary>
        private void SSOButton_Click(object sender, RoutedEventArgs e)
        {
            bSSOLogin = true;
            SSOLoginGrid.Visibility = System.Windows.Visibility.Visible;
            SSOLoginButton.Visibility = System.Windows.Visibility.Visible;
            LoginGrid.Visibility = System.Windows.Visibility.Hidden;

            SSOLoginErrorText.Text = LoginErrorText.Text = "";
            LoginErrorText.Visibility = System.Windows.Visibility.Hidden;
            SSOLoginErrorText.Visibility = System.Windows.Visibility.Hidden;

            try
            {
                // bAccountSwitch is set before the username is filled in. A text change raises
                // ssousername_TextChanged, which sets it back to false.
                bAccountSwitch = true;
                ssousername.Focus();
                Keyboard.Focus(ssousername);
                Refresh(ssousername);

                // With RememberMe set to "1", the last stored username is filled in.
                if (ini.Read("RememberMe", "General Settings") == "1")
                    ssousername.Text = ini.Read("Username", "DesktopIconClick");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The hand cursor is applied only when the window isn't showing the wait cursor, so a busy
        /// state keeps its cursor.
        /// </summary>
        private void AllowWindowsLogin_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
        private void AllowWindowsLogin_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// PreferenceLoading suppresses exactly one update: the next Checked or Unchecked event
        /// skips the write and clears the flag. It has to be set just before a change made in code.
        /// If IsChecked is then set to its current value, no event fires, and the flag swallows the
        /// next real click instead.
        /// </summary>
        private void AllowWindowsLogin_Checked(object sender, RoutedEventArgs e)
        {
            if(!PreferenceLoading)
                UpdateAllowWindowsLogin();

            PreferenceLoading = false;
        }

        private void AllowWindowsLogin_Unchecked(object sender, RoutedEventArgs e)
        {
            if(!PreferenceLoading)
                UpdateAllowWindowsLogin();

            PreferenceLoading = false;
        }

        /// <summary>
        /// Persists the Allow Windows Login setting and notifies the service side. The per-user
        /// flag lives in the AWL section, keyed by the stored username. It is mirrored as
        /// AllowWinAuth under two sections (the Username property and the stored username), and
        /// into the JSON settings for one product name. Enterprise plans hide the checkbox and only
        /// mirror the stored flag; other plans show it and either mirror the flag (autoLogin) or
        /// first write the checkbox state.
        /// </summary>
        private void UpdateAllowWindowsLogin(bool autoLogin = false)
        {
            string _username = String.Empty;
            string encryptedUsername = string.Empty;

            _username = ini.Read("Username", "DesktopIconClick");
            string winSingleSignOn = ini.Read(_username, "AWL");

            // The plan match is case-insensitive through ToLower. A stored flag other than "1" or
            // "0", for example empty when it was never saved, writes nothing in this branch.
            if (ObriTo.App.UserTypePlanDescription.ToLower() == "enterprise")
            {
                // Dispatcher.Invoke makes the visibility change on the UI thread even when this
                // method is called from another thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.AllowWindowsLoginVis = Visibility.Collapsed;
                }));

                if (winSingleSignOn == "1")
                {
                    ini.Write("AllowWinAuth", "1", Username);
                    ini.Write("AllowWinAuth", "1", ini.Read("Username", "DesktopIconClick"));

                    // The JSON setting changes only when App.ProductName equals the literal in
                    // this check.
                    if (ObriTo.App.ProductName == "RemotePC")
                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);  //  AWL = 1
                }
                else if (winSingleSignOn == "0")
                {
                    ini.Write("AllowWinAuth", "0", Username);
                    ini.Write("AllowWinAuth", "0", ini.Read("Username", "DesktopIconClick"));

                    if (ObriTo.App.ProductName == "RemotePC")
                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.AllowWindowsLoginVis = Visibility.Visible;
                }));
                if (autoLogin)
                {
                    winSingleSignOn = ini.Read(_username, "AWL");

                    if (winSingleSignOn == "1")
                    {
                        ini.Write("AllowWinAuth", "1", Username);
                        ini.Write("AllowWinAuth", "1", ini.Read("Username", "DesktopIconClick"));

                        if (ObriTo.App.ProductName == "RemotePC")
                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);  //  AWL = 1
                    }
                    else if (winSingleSignOn == "0")
                    {
                        ini.Write("AllowWinAuth", "0", Username);
                        ini.Write("AllowWinAuth", "0", ini.Read("Username", "DesktopIconClick"));

                        if (ObriTo.App.ProductName == "RemotePC")
                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                    }
                }
                else
                {
                    // For a manual change, the checkbox state becomes the new per-user flag before
                    // mirroring, so AWL, both AllowWinAuth entries and the JSON setting end up
                    // equal.
                    if (AllowWindowsLoginCB.IsChecked == true)
                    {
                        ini.Write(_username, "1", "AWL");
                        ini.Write("AllowWinAuth", "1", Username);
                        ini.Write("AllowWinAuth", "1", ini.Read("Username", "DesktopIconClick"));

                        if (ObriTo.App.ProductName == "RemotePC")
                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                    }
                    else
                    {
                        ini.Write(_username, "0", "AWL");
                        ini.Write("AllowWinAuth", "0", Username);
                        ini.Write("AllowWinAuth", "0", ini.Read("Username", "DesktopIconClick"));

                        if (ObriTo.App.ProductName == "RemotePC")
                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                    }
                }
            }
            // The event is signalled only when ServiceType is "2" or "3" and ServiceStarted is
            // "1"; otherwise only a log line is written.
            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                // Opens or creates the machine-wide named event (Global\ prefix, manual reset,
                // initially unsignalled) and sets it, so a process waiting on that name wakes up.
                // Because it is manual-reset, it stays signalled until something resets it.
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCAllowWindowAuthEventforService");
                waitHandle.Set();
                RPCSuiteLog.WriteLogFile("Enable/Disable windows login event set from service");
            }
            else
                RPCSuiteLog.WriteLogFile("unable to set allow windows login event as machine is not configured or service is not running");
        }

        /// <summary>
        /// Hover highlight for the SSO label: a hand cursor and a fixed color, applied only when
        /// the window isn't on the wait cursor. A sender that isn't a Label throws, and the
        /// exception is swallowed.
        /// </summary>
        private void SSOLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#005d9b");

                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                    (sender as Label).Foreground = new System.Windows.Media.SolidColorBrush(c);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Restores the arrow cursor and the label's other fixed color, with the same wait-cursor
        /// rule.
        /// </summary>
        private void SSOLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0071bc");

                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    (sender as Label).Foreground = new System.Windows.Media.SolidColorBrush(c);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Switches back to username-and-password login. Unlike the SSO switch, the RememberMe
        /// prefill runs outside the try and also moves focus on to the password box.
        /// </summary>
        private void NonSSOButton_Click(object sender, RoutedEventArgs e)
        {
            bSSOLogin = false;
            SSOLoginGrid.Visibility = System.Windows.Visibility.Hidden;
            LoginGrid.Visibility = System.Windows.Visibility.Visible;

            SSOLoginErrorText.Text = LoginErrorText.Text = "";
            LoginErrorText.Visibility = System.Windows.Visibility.Hidden;
            SSOLoginErrorText.Visibility = System.Windows.Visibility.Hidden;

            try
            {
                bAccountSwitch = true;
                username.Focus();
                Keyboard.Focus(username);
                Refresh(username);
            }
            catch (Exception) { }

            if (ini.Read("RememberMe", "General Settings") == "1")
            {
                username.Text = ini.Read("Username", "DesktopIconClick");
                password.Focus();
                Keyboard.Focus(password);
            }
        }
        /// <summary>
        /// Picking a suggestion fills both the normal and the SSO username boxes, so either grid
        /// shows it, then hides the list and focuses the password box. mouseclickdownUsername is
        /// set even when nothing is selected.
        /// </summary>
        private void UsernameIntellisense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                mouseclickdownUsername = true;

                if (UsernameIntellisense.SelectedItem != null)
                {
                    username.Text = UsernameIntellisense.SelectedItem.ToString();
                    ssousername.Text = UsernameIntellisense.SelectedItem.ToString();
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    password.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }


        private void MeetingButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void MeetingButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Opens a fixed web address through the shell, which hands it to the default handler.
        /// </summary>
        private void MeetingButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.meetings.example/meeting.htm");
        }

        private void ssousername_GotFocus(object sender, RoutedEventArgs e)
        {
            Intellisense = true;
        }

        /// <summary>
        /// A click in the SSO box rebuilds the suggestions through IntellisenseForUsername before
        /// setting Intellisense.
        /// </summary>
        private void ssousername_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntellisenseForUsername();
            Intellisense = true;
        }

        /// <summary>
        /// Leaving the SSO box always hides the suggestion list.
        /// </summary>
        private void ssousername_LostFocus(object sender, RoutedEventArgs e)
        {
            UsernameIntellisense.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the username suggestion list. Opening it checks the box for the active mode:
        /// username when not in SSO, ssousername in SSO. If that box has text, the whole stored
        /// list is copied into StoredUsernameSearchList and bound; if it is empty, the complete
        /// list is bound directly, so every stored name is offered either way. The list shows only
        /// when it has at least one item.
        /// </summary>
        private void SSODropDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UsernameIntellisense.Visibility == Visibility.Visible)
            {
                UsernameIntellisense.Visibility = Visibility.Collapsed;
            }
            else
            {
                StoredUsernameSearchList.Clear();
                if (!bSSOLogin)
                {
                    if (!string.IsNullOrEmpty(username.Text.Trim()))
                    {
                        foreach (var item in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(item);
                        }
                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                }
                else
                {
                    if (!string.IsNullOrEmpty(ssousername.Text.Trim()))
                    {
                        foreach (var item in StoredUsernameCompleteList)
                        {
                            StoredUsernameSearchList.Add(item);
                        }
                        UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                    }
                    else
                    {
                        UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                    }
                }
                UsernameIntellisense.Items.Refresh();
                // ItemsSource is read back as a List<String>; a list with no items leaves the
                // suggestion box hidden.
                if (((List<String>)UsernameIntellisense.ItemsSource).Count > 0)
                {
                    Intellisense = true;
                    UsernameIntellisense.Visibility = Visibility.Visible;
                }
            }
            // Marking the click handled stops the bubbling event here, so elements under the
            // drop-down arrow don't also react to it.
            e.Handled = true;
        }

        /// <summary>
        /// Any text change, including a programmatic prefill, rebuilds the suggestions and ends the
        /// account-switch state.
        /// </summary>
        private void ssousername_TextChanged(object sender, TextChangedEventArgs e)
        {
            IntellisenseForUsername();
            bAccountSwitch = false;
        }
    }
}
