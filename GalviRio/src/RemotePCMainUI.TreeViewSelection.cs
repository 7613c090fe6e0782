/*
 * Handles navigation, mouse selection and column sizing for a two-level host tree. The top level,
 * RemoteHostObsColData, holds group items, each group holds host items in Children, and a host's
 * group is found by matching CurrentGroupName. Navigation helpers work out the next or previous
 * model item in display order, and FocusHostTreeViewItem then finds that item's generated
 * TreeViewItem container and focuses it. Mouse handlers send clicks through
 * GridSelectTreeViewHostItem, which picks single, Ctrl-toggle or Shift-range selection from the
 * IsControlKeyDown and IsShiftKeyDown flags and the LastShiftItem and LastCtrlItem anchors.
 * Selected items live in SelectedItemsList, an ordered, duplicate-free list guarded by
 * _lockObjectSelection, whose first and last entries act as range anchors. Scroll changes
 * recompute column widths whenever the vertical scroll bar appears or disappears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalviRio;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Host List Tree View Actions

        #region Navigation based on KeyBoard Arrow keys
        /// <summary>
        /// Returns the item below currentSelectedItem in display order, or null when there is none
        /// or the input is null. An expanded group with children steps into its first child, and
        /// any other group steps to the next top-level group. A host steps to its next sibling or,
        /// when it is the last child, to the group after its parent, so the last child of the last
        /// group yields null. Exceptions are logged and give null.
        /// </summary>
        private RemoteHostModel GetNextTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel item = null;
            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup)
                    {
                        if (currentSelectedItem.IsGroupExpanded)
                        {
                            // An expanded but empty group is treated like a collapsed one and
                            // moves on to the next group.
                            if (currentSelectedItem.Children.Count > 0)
                            {
                                item = currentSelectedItem.Children.FirstOrDefault();
                            }
                            else
                            {
                                // SkipWhile drops every entry up to this group and Skip(1) drops
                                // the group itself, which leaves the following group, or null at
                                // the end of the list.
                                item = RemoteHostObsColData.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                        else
                        {
                            item = RemoteHostObsColData.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        }
                    }
                    else
                    {
                        // The parent is the first top-level item whose CurrentGroupName matches.
                        // If none matches, item stays null.
                        RemoteHostModel currentSelectedGroupItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == currentSelectedItem.CurrentGroupName).FirstOrDefault();
                        if (currentSelectedGroupItem != null)
                        {
                            int index = currentSelectedGroupItem.Children.IndexOf(currentSelectedItem);
                            // Example: with three children, index 2 equals Count - 1, so the move
                            // leaves the group instead of going to a sibling.
                            if (currentSelectedGroupItem.Children.Count - 1 == index)
                            {
                                item = RemoteHostObsColData.SkipWhile(x => x != currentSelectedGroupItem).Skip(1).FirstOrDefault();
                            }
                            else
                            {
                                item = currentSelectedGroupItem.Children.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetNextTreeViewItem : " + ex.ToString());

            }
            return item;
        }
        /// <summary>
        /// Mirror of GetNextTreeViewItem, returning the item above. For a group, it looks at the
        /// preceding top-level group and returns that group's last child if it is expanded and has
        /// children, otherwise the group itself; the first group yields null. For a host, the first
        /// child goes up to its own group and any other child goes to its previous sibling.
        /// </summary>
        private RemoteHostModel GetPreviousTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel item = null;

            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup)
                    {
                        // Reverse turns the SkipWhile/Skip(1) idiom into a lookup of the preceding
                        // top-level entry.
                        var upperItem = RemoteHostObsColData.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        if (upperItem != null)
                        {
                            if (upperItem.IsGroupExpanded)
                            {
                                if (upperItem.Children.Count > 0)
                                {
                                    item = upperItem.Children.LastOrDefault();
                                }
                                else
                                {
                                    item = upperItem;
                                }
                            }
                            else
                            {
                                item = upperItem;
                            }
                        }
                    }
                    else
                    {
                        var currentSelectedGroupItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == currentSelectedItem.CurrentGroupName).FirstOrDefault();
                        if (currentSelectedGroupItem != null)
                        {
                            // The first child moves up to its own group header rather than into
                            // another group.
                            if (currentSelectedGroupItem.Children.IndexOf(currentSelectedItem) == 0)
                            {
                                item = currentSelectedGroupItem;
                            }
                            else
                            {
                                item = currentSelectedGroupItem.Children.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPreviousTreeViewItem : " + ex.ToString());

            }
            return item;
        }
        /// <summary>
        /// A collapsed group is expanded and null is returned, so focus stays on it. An already
        /// expanded group with children returns its first child. Hosts, empty expanded groups and
        /// null all return null.
        /// </summary>
        private RemoteHostModel GetNextRightTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel temp = null;
            if (currentSelectedItem?.IsGroup == true)
            {
                if (currentSelectedItem.IsGroupExpanded)
                {
                    if (currentSelectedItem.Children.Count > 0)
                    {
                        temp = currentSelectedItem.Children.FirstOrDefault();
                    }
                }
                else
                {
                    currentSelectedItem.IsGroupExpanded = true;
                }
            }
            return temp;
        }
        /// <summary>
        /// An expanded group is collapsed and null is returned. A host returns its parent group, so
        /// repeated calls go from host to group to a collapsed group. Collapsed groups and null
        /// give null.
        /// </summary>
        private RemoteHostModel GetPreviousLeftTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel temp = null;
            if (currentSelectedItem != null)
            {
                if (currentSelectedItem.IsGroup)
                {
                    if (currentSelectedItem.IsGroupExpanded)
                    {
                        currentSelectedItem.IsGroupExpanded = false;
                    }
                }
                else
                {
                    var upperItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == currentSelectedItem.CurrentGroupName).FirstOrDefault();
                    if (upperItem != null)
                    {
                        temp = upperItem;
                    }
                }
            }
            return temp;
        }
        /// <summary>
        /// Moves keyboard focus to the row of focusItem. A group's container comes straight from
        /// the tree's generator, but a host's container is generated by its parent group's
        /// TreeViewItem, so the parent's container is found first. A null focusItem throws inside
        /// the try and is only logged.
        /// </summary>
        private void FocusHostTreeViewItem(RemoteHostModel focusItem)
        {
            try
            {
                if (focusItem.IsGroup)
                {
                    var focusTreeViewItem = GetTreeViewItemForItemFromTreeView(focusItem);
                    AddFocusToHostTreeViewItem(focusTreeViewItem);
                }
                else
                {
                    var focusItemParent = RemoteHostObsColData.Where(x => x.CurrentGroupName == focusItem.CurrentGroupName).FirstOrDefault();
                    if (focusItemParent != null)
                    {
                        var parentTreeViewItem = GetTreeViewItemForItemFromTreeView(focusItemParent);
                        if (parentTreeViewItem != null)
                        {
                            // Forces the parent to generate its child containers, which may not
                            // exist yet right after the group was expanded. Without this,
                            // ContainerFromItem can return null and nothing gets focus.
                            parentTreeViewItem.UpdateLayout();
                            var focusTreeViewItem = parentTreeViewItem.ItemContainerGenerator.ContainerFromItem(focusItem) as TreeViewItem;
                            AddFocusToHostTreeViewItem(focusTreeViewItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ FocusHostTreeViewItem : " + ex.ToString());

            }
        }
        /// <summary>
        /// Looks up the container in the tree's own generator. If it has not been generated yet, a
        /// layout pass is forced and the lookup is tried once more. The result stays null for items
        /// that are not top-level entries, so this only finds groups.
        /// </summary>
        private TreeViewItem GetTreeViewItemForItemFromTreeView(RemoteHostModel item)
        {
            var treeViewItem = RemoteHostListTreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (treeViewItem == null)
            {
                RemoteHostListTreeView.UpdateLayout();
                treeViewItem = RemoteHostListTreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            }
            return treeViewItem;
        }
        /// <summary>
        /// Null containers are ignored. Focusable is set before Focus because Focus does nothing on
        /// an element that cannot take focus, and BringIntoView scrolls the row into sight first.
        /// </summary>
        private void AddFocusToHostTreeViewItem(TreeViewItem focusTreeViewItem)
        {
            if (focusTreeViewItem != null)
            {
                if (focusTreeViewItem is IInputElement element)
                {
                    element.Focusable = true;
                    focusTreeViewItem.BringIntoView();
                    element.Focus();
                }
            }
        }
        /// <summary>
        /// Flattens the hosts of every group, in group order and then child order. Group items
        /// themselves are not included, and a null collection gives an empty list.
        /// </summary>
        private List<RemoteHostModel> GetAllHostItems()
        {
            List<RemoteHostModel> selectionList = new List<RemoteHostModel>();
            try
            {
                RemoteHostObsColData?.ToList().ForEach(x =>
                {
                    selectionList.AddRange(x.Children.ToList());
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetAllHostItems : " + ex.ToString());
            }
            return selectionList;
        }
        #endregion

        #region TreeView Render and Change Functions
        /// <summary>
        /// Tracks whether the vertical scroll bar shows, judged by the content height exceeding the
        /// viewport height. Widths are recalculated only when that state flips, not on every scroll
        /// event.
        /// </summary>
        private void RemoteHostListTreeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                var scrollViewer = e.OriginalSource as ScrollViewer;
                if (scrollViewer != null)
                {
                    if (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight)
                    {
                        if (!IsScrollBarVisible)
                        {
                            IsScrollBarVisible = true;
                            GetTreeViewWidth();
                        }
                    }
                    else
                    {
                        if (IsScrollBarVisible)
                        {
                            IsScrollBarVisible = false;
                            GetTreeViewWidth();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListTreeView_ScrollChanged : " + ex.ToString());

            }
        }
        /// <summary>
        /// Sets HostTreeViewGridWidth to the rounded width of brdMainUI, less 8 while the scroll
        /// bar shows. It then halves what is left after remoteHostWidth, which is 150, or 354 once
        /// the grid is wider than 780. Example: a width of 1000.4 with the bar visible rounds to
        /// 1000, gives 992, uses 354 and yields (992 - 354) / 2 = 319. Without the bar, a width of
        /// 600 gives (600 - 150) / 2 = 225.
        /// </summary>
        private void GetTreeViewWidth()
        {
            try
            {
                int scrollBarWidth = 0;
                if (IsScrollBarVisible)
                {
                    scrollBarWidth = 8;
                }
                double tempWidth = brdMainUI.ActualWidth;
                tempWidth = Math.Round(tempWidth, 0);
                // If the border is no wider than the deduction, HostTreeViewGridWidth keeps its
                // earlier value. Likewise, the machine-name width below is left unchanged when the
                // grid is not wider than remoteHostWidth.
                if (tempWidth > scrollBarWidth)
                {
                    HostTreeViewGridWidth = tempWidth - scrollBarWidth;
                }
                double remoteHostWidth = (double)150;
                if (HostTreeViewGridWidth > 780)
                {
                    remoteHostWidth = 354;
                }
                if (HostTreeViewGridWidth > remoteHostWidth)
                {
                    HostTreeViewMachineNamGridWidth = (HostTreeViewGridWidth - remoteHostWidth) / 2;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetTreeViewWidth : " + ex.ToString());

            }
        }
        #endregion

        #region Host List TreeView - Event Handling for Header Region
        /// <summary>
        /// A left click on a group header selects that group alone, then toggles its expansion and
        /// refreshes ucUpperGrid's expand/collapse button to match. A sender that is not a
        /// FrameworkElement throws and is logged.
        /// </summary>
        private void GroupHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (item != null)
                {
                    GridSelectTreeViewHostItem(item, true);
                    item.IsGroupExpanded = !item.IsGroupExpanded;
                    ucUpperGrid.UpdateExpandCollapseBtn();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupHeader_MouseLeftButtonDown: " + ex.ToString());

            }
        }

        /// <summary>
        /// A right click selects only the group under the pointer and drops any multi-selection.
        /// </summary>
        private void GroupHeader_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupHeader_MouseRightButtonUp: " + ex.ToString());
            }
        }

        /// <summary>
        /// Selects the clicked group alone and refreshes ucUpperGrid's expand/collapse button.
        /// </summary>
        private void GroupExpander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
                ucUpperGrid.UpdateExpandCollapseBtn();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupExpander_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same as GroupHeader_MouseLeftButtonDown for scheduler groups, except that ucUpperGrid is
        /// not refreshed.
        /// </summary>
        private void SchedulerGroupHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (item != null)
                {
                    GridSelectTreeViewHostItem(item, true);
                    item.IsGroupExpanded = !item.IsGroupExpanded;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupHeader_MouseLeftButtonDown: " + ex.ToString());
            }
        }

        private void SchedulerGroupHeader_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupHeader_MouseRightButtonUp: " + ex.ToString());
            }
        }

        private void SchedulerGroupExpander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectOnlySingleHostItem(sender);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroupExpander_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the scheduler group row's buttons on hover, but not while the right button is
        /// held. LastMouseOverItem is recorded so the matching MouseLeave can still find the item
        /// when the sender's DataContext is not a RemoteHostModel.
        /// </summary>
        private void SchedulerGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (item != null)
                {
                    if (e.RightButton != MouseButtonState.Pressed)
                    {
                        item.IsMouseOver = true;
                        PopuplateButtonsSchedulerGroupGridRow(item);
                        LastMouseOverItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroup_MouseEnter: " + ex.ToString());
            }
        }
        /// <summary>
        /// Clears the hover flag but hides the buttons only when the group is not selected, so a
        /// selected group keeps them.
        /// </summary>
        private void SchedulerGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel ?? LastMouseOverItem;
                if (item != null)
                {
                    item.IsMouseOver = false;
                    if (!item.IsSelected)
                    {
                        CollapseButtonsSchedulerGroupGridRow(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SchedulerGroup_MouseLeave: " + ex.ToString());
            }
        }

        #endregion

        #region Host List TreeView - Event Handling for child tree items
        /// <summary>
        /// Host version of the hover logic: it sets IsMouseOver, shows the row buttons and
        /// remembers the item for MouseLeave. It is skipped while the right button is pressed.
        /// </summary>
        private void HostItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (item != null)
                {
                    if (e.RightButton != MouseButtonState.Pressed)
                    {
                        item.IsMouseOver = true;
                        PopuplateButtonsHostGridRow(item, true);
                        LastMouseOverItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseEnter: " + ex.ToString());
            }
        }
        /// <summary>
        /// A selected host keeps its buttons after the pointer leaves only when it is the sole
        /// selection. In a multi-selection, or when the host is unselected, the buttons are
        /// collapsed.
        /// </summary>
        private void HostItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel ?? LastMouseOverItem;
                if (item != null)
                {
                    item.IsMouseOver = false;
                    if (item.IsSelected)
                    {
                        if (GetSelectedItemsCount() > 1)
                        {
                            CollapseButtonsInHostGridRow(item);
                        }
                    }
                    else
                    {
                        CollapseButtonsInHostGridRow(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseLeave: " + ex.ToString());
            }
        }
        /// <summary>
        /// Shared handler for left presses and right releases. With no Ctrl or Shift: a left press
        /// on a host inside a multi-selection only records MouseDownHostItem and leaves the outcome
        /// to MouseLeftButtonUp. Any other left press selects the host alone. Any other button
        /// selects it alone only when it was not already selected, so right-clicking inside a
        /// selection keeps that selection. With Ctrl or Shift, the last selected entry's buttons
        /// are collapsed (a group is deselected instead) before the click is passed on as a
        /// multi-select.
        /// </summary>
        private void HostItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (item != null)
                {
                    if (!IsShiftKeyDown && !IsControlKeyDown)
                    {
                        if (e.ChangedButton == MouseButton.Left)
                        {
                            if (item.IsSelected && GetSelectedItemsCount() > 1)
                            {
                                MouseDownHostItem = item;
                            }
                            else
                            {
                                GridSelectTreeViewHostItem(item, true);
                            }
                        }
                        else if (!item.IsSelected)
                        {
                            GridSelectTreeViewHostItem(item, true);
                        }
                    }
                    else
                    {
                        var lastItem = GetLastSelectedItem();
                        if (lastItem != null)
                        {
                            if (lastItem.IsGroup)
                            {
                                GridDeselect(lastItem);
                            }
                            else
                            {
                                CollapseButtonsInHostGridRow(lastItem);
                            }
                        }
                        GridSelectTreeViewHostItem(item, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseDown : " + ex.ToString());

            }
        }
        /// <summary>
        /// Forwards to HostItem_MouseDown, where ChangedButton is Left.
        /// </summary>
        private void HostItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HostItem_MouseDown(sender, e);
        }

        /// <summary>
        /// Completes a press that HostItem_MouseDown deferred. Releasing on the same host while
        /// several items are selected calls GridSelectTreeViewHostItem, which, with no modifier key
        /// held, clears the others and keeps only this host. MouseDownHostItem is cleared on every
        /// release, so a stale press cannot take effect later.
        /// </summary>
        private void HostItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var control = sender as FrameworkElement;
                if (GetSelectedItemsCount() > 1)
                {
                    var item = control.DataContext as RemoteHostModel;
                    if (item != null && item == MouseDownHostItem)
                    {
                        GridSelectTreeViewHostItem(item, false);
                    }
                }
                MouseDownHostItem = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HostItem_MouseLeftButtonUp : " + ex.ToString());

            }
        }
        /// <summary>
        /// Right releases reuse HostItem_MouseDown with ChangedButton Right, so only the
        /// not-yet-selected branch can change the selection.
        /// </summary>
        private void HostItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            HostItem_MouseDown(sender, e);
        }
        #endregion

        #region SelectedItem List
        /// <summary>
        /// Creates the list on first use and ignores duplicates. Each item therefore appears once
        /// and keeps the position of its first addition, and that order decides what
        /// GetFirstSelectedItem and GetLastSelectedItem return.
        /// </summary>
        private void AddToSelectedList(RemoteHostModel treeViewItem)
        {
            lock (_lockObjectSelection)
            {
                if (SelectedItemsList == null)
                {
                    SelectedItemsList = new List<RemoteHostModel>();
                }
                if (!SelectedItemsList.Contains(treeViewItem))
                {
                    SelectedItemsList.Add(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Clears IsSelected unless isResetSelected is false; in that case the entry is removed but
        /// the item's flag is left as it was, as RemoveAllselectedHostItemsDuringMapping relies on.
        /// For an item not in the list, only the flag changes. A null list is tolerated.
        /// </summary>
        public void RemoveFromSelectedList(RemoteHostModel treeViewItem, bool isResetSelected = true)
        {
            lock (_lockObjectSelection)
            {
                if (isResetSelected)
                {
                    treeViewItem.IsSelected = false;
                }
                if (SelectedItemsList?.Contains(treeViewItem) == true)
                {
                    SelectedItemsList.Remove(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Returns 0 while the list has not been created.
        /// </summary>
        public int GetSelectedItemsCount()
        {
            lock (_lockObjectSelection)
            {
                return SelectedItemsList?.Count ?? 0;
            }
        }

        /// <summary>
        /// Returns a new list and never null, so callers can deselect items while iterating without
        /// changing the collection they enumerate.
        /// </summary>
        public List<RemoteHostModel> GetSelectedItems()
        {
            lock (_lockObjectSelection)
            {
                return SelectedItemsList?.Select(x => x)?.ToList() ?? new List<RemoteHostModel>();
            }
        }

        /// <summary>
        /// Null when nothing is selected. After a Shift range this is the range's anchor, because
        /// ranges are added starting from the anchor.
        /// </summary>
        public RemoteHostModel GetFirstSelectedItem()
        {
            lock (_lockObjectSelection)
            {
                return SelectedItemsList?.FirstOrDefault();
            }
        }

        /// <summary>
        /// The most recently added entry, which serves as the starting anchor for the next Shift
        /// click.
        /// </summary>
        public RemoteHostModel GetLastSelectedItem()
        {
            lock (_lockObjectSelection)
            {
                return SelectedItemsList?.LastOrDefault();
            }
        }

        /// <summary>
        /// False while the list has not been created.
        /// </summary>
        public bool IsItemContainsSelectionList(RemoteHostModel item)
        {
            lock (_lockObjectSelection)
            {
                return SelectedItemsList?.Contains(item) ?? false;
            }
        }
        #endregion

        /// <summary>
        /// Makes the sender's model item the only selection. Senders whose DataContext is not a
        /// RemoteHostModel are ignored.
        /// </summary>
        private void SelectOnlySingleHostItem(object sender)
        {
            try
            {
                var item = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (item != null)
                {
                    GridSelectTreeViewHostItem(item, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SelectOnlySingleHostItem: " + ex.ToString());

            }
        }

        /// <summary>
        /// Central selection entry. A plain click, a forced single selection, or
        /// IsSupportsMoveComputer returning false clears the selection and both anchors, then
        /// selects treeViewItem; GridChangeSelectedState always selects on an empty list. Ctrl
        /// toggles the item and makes it LastCtrlItem, while Shift builds a range and clears
        /// LastCtrlItem. Ctrl wins when both keys are down.
        /// </summary>
        private void GridSelectTreeViewHostItem(RemoteHostModel treeViewItem, bool isSingleSelection)
        {
            if ((!IsControlKeyDown && !IsShiftKeyDown) || isSingleSelection || !IsSupportsMoveComputer())
            {
                DeselectAllHostItems();
                LastShiftItem = null;
                LastCtrlItem = null;
                GridChangeSelectedState(treeViewItem);
            }
            else if (IsControlKeyDown)
            {
                GridChangeSelectedState(treeViewItem);
                LastCtrlItem = treeViewItem;
            }
            else if (IsShiftKeyDown)
            {
                HandleSelectionWithShift(treeViewItem);
                LastCtrlItem = null;
            }
        }
        /// <summary>
        /// Toggles membership. An unselected item is selected and, if it is a host, its row buttons
        /// are shown; a selected item is deselected.
        /// </summary>
        private void GridChangeSelectedState(RemoteHostModel treeViewItem)
        {
            if (!IsItemContainsSelectionList(treeViewItem))
            {
                AssignToSelectedList(treeViewItem);
                if (!treeViewItem.IsGroup)
                {
                    PopuplateButtonsHostGridRow(treeViewItem, true);
                }
            }
            else
            {
                GridDeselect(treeViewItem);
            }
        }
        /// <summary>
        /// Sets the flag and adds the entry together, since the hover handlers read IsSelected
        /// while the selection anchors come from the list.
        /// </summary>
        public void AssignToSelectedList(RemoteHostModel treeViewItem)
        {
            treeViewItem.IsSelected = true;
            AddToSelectedList(treeViewItem);
        }
        /// <summary>
        /// Removes the entry, clears IsSelected and, for hosts, hides the row buttons.
        /// </summary>
        public void GridDeselect(RemoteHostModel treeViewItem)
        {
            RemoveFromSelectedList(treeViewItem);
            if (!treeViewItem.IsGroup)
            {
                CollapseButtonsInHostGridRow(treeViewItem);
            }
        }
        /// <summary>
        /// Extends or rebuilds a Shift range from an anchor to currentSelectedTreeViewItem. The
        /// anchor is normally the last selected entry, which is the previous Shift target, and
        /// ranges are added anchor-first. Example in one group A–E: click B, then Shift-click D to
        /// get [B, C, D]. Shift-click E adds D..E, giving [B, C, D, E]. Shift-click A reverses
        /// direction, so the list is cleared and A..B is added reversed as [B, A], keeping B first.
        /// With no selection, or an empty range, the item is just toggled.
        /// </summary>
        private void HandleSelectionWithShift(RemoteHostModel currentSelectedTreeViewItem)
        {
            bool IsProceeded = false;
            var lastItem = GetLastSelectedItem();
            // Shift-clicking the only selected item changes nothing and leaves LastShiftItem as it
            // was.
            if (lastItem == currentSelectedTreeViewItem && GetSelectedItemsCount() == 1)
            {
                return;
            }
            else if (lastItem != null)
            {
                bool oldPreviousViewState = false;
                // First Shift click after a plain or Ctrl selection: the old selection is cleared,
                // but lastItem, read above, remains the anchor.
                if (LastShiftItem == null)
                {
                    DeselectAllHostItems();
                }
                else
                {
                    // Direction of the previous range, from its first entry to the previous Shift
                    // target. It is compared below to detect a reversal.
                    oldPreviousViewState = GetSelectedViewIsFromTop(GetFirstSelectedItem(), LastShiftItem);
                    // A Ctrl click happened since the last Shift click. If it deselected an item,
                    // the anchor falls back to the first selected item, and the selection is
                    // rebuilt in either case.
                    if (LastCtrlItem != null)
                    {
                        if (!LastCtrlItem.IsSelected)
                        {
                            lastItem = GetFirstSelectedItem();
                        }
                        DeselectAllHostItems();
                    }
                }

                // Shift-clicking inside the current selection shrinks it: the range is redone from
                // the first selected item.
                if (IsItemContainsSelectionList(currentSelectedTreeViewItem))
                {
                    lastItem = GetFirstSelectedItem();
                    DeselectAllHostItems();
                }

                RemoteHostModel startTreeViewItem = null;
                RemoteHostModel endTreeViewItem = null;
                startTreeViewItem = lastItem;
                endTreeViewItem = currentSelectedTreeViewItem;

                // Ranges are always collected top to bottom, so start and end are swapped when the
                // click lies above the anchor.
                bool ViewIsFromTop = GetSelectedViewIsFromTop(startTreeViewItem, endTreeViewItem);
                if (!ViewIsFromTop)
                {
                    startTreeViewItem = currentSelectedTreeViewItem;
                    endTreeViewItem = lastItem;
                }
                // When the direction has flipped since the previous range, the far end becomes the
                // first selected item (the range's anchor) and the old selection is dropped.
                if (LastShiftItem != null && oldPreviousViewState != ViewIsFromTop)
                {
                    var firstSelectedItemOnDifferentView = GetFirstSelectedItem();
                    if (firstSelectedItemOnDifferentView != null)
                    {
                        if (ViewIsFromTop)
                        {
                            startTreeViewItem = firstSelectedItemOnDifferentView;
                        }
                        else
                        {
                            endTreeViewItem = firstSelectedItemOnDifferentView;
                        }
                    }
                    DeselectAllHostItems();
                }
                if (startTreeViewItem != null && endTreeViewItem != null)
                {
                    List<RemoteHostModel> rangeSelectionTreeViewList = GetRangeofItemsFromList(startTreeViewItem, endTreeViewItem);
                    if (rangeSelectionTreeViewList.Count > 0)
                    {
                        // Reversing an upward range keeps the anchor first in the list, which the
                        // next Shift click relies on.
                        if (!ViewIsFromTop)
                        {
                            rangeSelectionTreeViewList.Reverse();
                        }
                        AddMultipleItemsToSelectedList(rangeSelectionTreeViewList);
                        // Only the clicked host's buttons are shown; the other items in the range
                        // just get IsSelected.
                        PopuplateButtonsHostGridRow(currentSelectedTreeViewItem, true);
                        IsProceeded = true;
                    }
                }
            }
            // Recorded even when the fallback toggle runs, so the next Shift click treats this
            // item as the previous target.
            LastShiftItem = currentSelectedTreeViewItem;
            if (!IsProceeded)
            {
                GridChangeSelectedState(currentSelectedTreeViewItem);
            }
        }
        /// <summary>
        /// Returns true when endHostItem lies below startHostItem or at the same position. Within
        /// one group the child indices are compared, and across groups only the group positions
        /// count. If a parent cannot be found, both indices stay -1 and the result is true. A null
        /// argument throws, is logged, and also gives true.
        /// </summary>
        private bool GetSelectedViewIsFromTop(RemoteHostModel startHostItem, RemoteHostModel endHostItem)
        {
            bool isTop = true;
            try
            {
                int startItemIndex = -1;
                int endItemIndex = -1;
                if (startHostItem.CurrentGroupName == endHostItem.CurrentGroupName)
                {
                    var parentItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == startHostItem.CurrentGroupName).FirstOrDefault();
                    if (parentItem != null)
                    {
                        startItemIndex = parentItem.Children.IndexOf(startHostItem);
                        endItemIndex = parentItem.Children.IndexOf(endHostItem);
                    }
                }
                else
                {
                    var startParentItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == startHostItem.CurrentGroupName).FirstOrDefault();
                    var endParentItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == endHostItem.CurrentGroupName).FirstOrDefault();
                    if (startParentItem != null && endParentItem != null)
                    {
                        startItemIndex = RemoteHostObsColData.IndexOf(startParentItem);
                        endItemIndex = RemoteHostObsColData.IndexOf(endParentItem);
                    }
                }
                if (endItemIndex > startItemIndex)
                {
                    isTop = true;
                }
                else if (startItemIndex > endItemIndex)
                {
                    isTop = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetSelectedViewIsFromTop : " + ex.ToString());

            }
            return isTop;
        }
        /// <summary>
        /// Collects the hosts from startHostItem down to endHostItem inclusive, in display order,
        /// so start must not lie below end. Within a group, indices 1 and 3 give Skip(1).Take(3),
        /// the children at 1, 2 and 3; if end comes before start the count is not positive and the
        /// list is empty. When only one argument is non-null, the result holds just that item.
        /// </summary>
        private List<RemoteHostModel> GetRangeofItemsFromList(RemoteHostModel startHostItem, RemoteHostModel endHostItem)
        {
            List<RemoteHostModel> returnList = new List<RemoteHostModel>();
            if (startHostItem != null && endHostItem != null)
            {
                var startParentItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == startHostItem.CurrentGroupName).FirstOrDefault();
                var endParentItem = RemoteHostObsColData.Where(x => x.CurrentGroupName == endHostItem.CurrentGroupName).FirstOrDefault();
                if (startParentItem != null && endParentItem != null)
                {
                    if (startParentItem == endParentItem)
                    {
                        var startItemIndex = startParentItem.Children.IndexOf(startHostItem);
                        var takeValue = startParentItem.Children.IndexOf(endHostItem) - startItemIndex + 1;
                        returnList = startParentItem.Children.Skip(startItemIndex)
                            .Take(takeValue).ToList();
                    }
                    else
                    {
                        // Across groups, the tail of the start group is collected by recursing
                        // within it. An empty start group gives null here, and the recursive call
                        // then returns only startHostItem.
                        var lastItemOfStartParent = startParentItem.Children.LastOrDefault();
                        var leftItems = GetRangeofItemsFromList(startHostItem, lastItemOfStartParent);
                        returnList.AddRange(leftItems);
                        // Example: parents at indices 0 and 3 give skip 1 and take 2, so every
                        // child of groups 1 and 2 is included. Adjacent groups give take 0 and add
                        // nothing in between.
                        var skipValueOfCommonParentItem = RemoteHostObsColData.IndexOf(startParentItem) + 1;
                        var takeValueOfCommonParentItem = RemoteHostObsColData.IndexOf(endParentItem) - skipValueOfCommonParentItem;
                        if (takeValueOfCommonParentItem > 0)
                        {
                            RemoteHostObsColData.Skip(skipValueOfCommonParentItem).Take(takeValueOfCommonParentItem).ToList().ForEach(x =>
                            {
                                returnList.AddRange(x.Children);
                            });
                        }
                        // Head of the end group, collected by recursing within it. An empty end
                        // group gives null, and the call then returns only endHostItem.
                        var firstItemOfEndParent = endParentItem.Children.FirstOrDefault();
                        var rightItems = GetRangeofItemsFromList(firstItemOfEndParent, endHostItem);
                        returnList.AddRange(rightItems);
                    }
                }
            }
            else if (startHostItem != null)
            {
                returnList.Add(startHostItem);
            }
            else if (endHostItem != null)
            {
                returnList.Add(endHostItem);
            }
            return returnList;
        }
        /// <summary>
        /// Selects each item in the given order. AddToSelectedList skips duplicates, so entries
        /// already present keep their positions.
        /// </summary>
        private void AddMultipleItemsToSelectedList(List<RemoteHostModel> selectionList)
        {
            if (selectionList.Count > 0)
            {
                selectionList.ForEach(x =>
                {
                    AssignToSelectedList(x);
                });
            }
        }
        /// <summary>
        /// Iterates a snapshot from GetSelectedItems because GridDeselect removes entries from
        /// SelectedItemsList during the loop.
        /// </summary>
        public void DeselectAllHostItems()
        {
            foreach (var item in GetSelectedItems())
            {
                GridDeselect(item);
            }
        }
        /// <summary>
        /// Drops selected entries of one kind from the list without touching their IsSelected flags
        /// or buttons: scheduler items when isScheduler is true, all other items otherwise.
        /// </summary>
        public void RemoveAllselectedHostItemsDuringMapping(bool isScheduler = false)
        {
            foreach (var item in GetSelectedItems())
            {
                if (item.IsSchedulerItem)
                {
                    if (isScheduler)
                    {
                        RemoveFromSelectedList(item, false);
                    }
                }
                else
                {
                    if (!isScheduler)
                    {
                        RemoveFromSelectedList(item, false);
                    }
                }
            }
        }
        #endregion
    }
}
