/*
 * Drives keyboard navigation, drag-and-drop and column sizing for two tree views of remote hosts
 * in the main window: a scheduler tree and a host tree. Arrow keys are handled entirely in preview
 * handlers. They work out the neighbouring item from a two-level model of groups in
 * RemoteHostObsColDataScheduler with hosts in each group's Children, then select it with
 * GridSelectTreeViewHostItem and move keyboard focus to its container. On the host tree, a mouse
 * drag past a small threshold starts a drag, and a drop on a group hands the selected machine IDs
 * to MoveComputerDragAndDrop on a new thread. Scroll changes toggle IsSchedulerScrollBarVisible
 * and recompute the bound column widths. State shared between handlers includes
 * IsDraggingTreeViewItem, LastMouseDownPoint and LastCtrlKeyboardNavigationItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window
    {
        #region Scheduler_Page

        #region Properties

        public void CollapseButtonsSchedulerGroupGridRow(RemoteHostModel heldItem)
        { }

        /// <summary>
        /// Setting this raises OnPropertyChanged so anything bound to it can resize;
        /// GetSchedulerTreeViewWidth is the writer shown here.
        /// </summary>
        public double HostSchedulerTreeViewGridWidth
        {
            get { return _hostSchedulerTreeViewGridWidth; }
            set { _hostSchedulerTreeViewGridWidth = value; OnPropertyChanged("HostSchedulerTreeViewGridWidth"); }
        }

        /// <summary>
        /// The string passed to OnPropertyChanged matches this property's name exactly as spelled,
        /// including "Nam"; bindings find the change by that string, so the two must be renamed
        /// together.
        /// </summary>
        public double HostSchedulerTreeViewMachineNamGridWidth
        {
            get { return _hostSchedulerTreeViewMachineNameGridWidth; }
            set { _hostSchedulerTreeViewMachineNameGridWidth = value; OnPropertyChanged("HostSchedulerTreeViewMachineNamGridWidth"); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Replaces the TreeView's own key handling for the scheduler tree. Ctrl+A is swallowed,
        /// arrow keys move from the last selected item, and every other key is also marked handled.
        /// Nothing moves when no item is selected or the chosen neighbour is null.
        /// </summary>
        private void RemoteHostListSchedulerTreeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Keyboard.IsKeyDown reads the live key state rather than e.Key, so this also
                // fires when A is already held and Ctrl is the key just pressed.
                if (Keyboard.IsKeyDown(Key.A))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        e.Handled = true; return;
                    }
                }

                RemoteHostModel nextItem = null;

                if (e.Key == Key.Down)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetNextSchedulerTreeViewItem(lastSelectedItem);
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetPreviousSchedulerTreeViewItem(lastSelectedItem);
                    }
                }
                else if (e.Key == Key.Right)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetNextSchedulerRightTreeViewItem(lastSelectedItem);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetPreviousSchedulerLeftTreeViewItem(lastSelectedItem);
                    }
                }

                if (nextItem != null)
                {
                    // Passes true in the position where the host tree passes its isSingleSelection
                    // flag; focus is moved only after the selection has changed.
                    GridSelectTreeViewHostItem(nextItem, true);

                    FocusSchedulerTreeViewItem(nextItem);
                }

                // Marking every key handled, not only the arrows, keeps the built-in TreeView
                // navigation from also moving the selection.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListSchedulerTreeView_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Computes the row below in display order. An expanded group with children goes to its
        /// first child; a collapsed or empty group goes to the next top-level entry. A host goes to
        /// its next sibling, or to the group after its parent when it is the last child. Returns
        /// null at the end of the list, when no parent is found, or after a logged exception.
        /// </summary>
        private RemoteHostModel GetNextSchedulerTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel returnNextItem = null;

            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup == true)
                    {
                        if (currentSelectedItem.IsGroupExpanded == true)
                        {
                            if (currentSelectedItem.Children.Count > 0)
                            {
                                returnNextItem = currentSelectedItem.Children.FirstOrDefault();
                            }
                            else
                            {
                                // SkipWhile up to the current item, then Skip(1), yields the item
                                // after it. For [G1, G2, G3] and current G2 this is G3; for G3, or
                                // for an item not in the collection, it is null.
                                returnNextItem = RemoteHostObsColDataScheduler.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                        else
                        {
                            returnNextItem = RemoteHostObsColDataScheduler.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        }
                    }
                    else
                    {
                        // The parent group is the first top-level entry whose ResourceSchedulerUid
                        // equals the host's.
                        var currentHostSelectedGroupItem = RemoteHostObsColDataScheduler.FirstOrDefault(x => x.ResourceSchedulerUid == currentSelectedItem.ResourceSchedulerUid);
                        if (currentHostSelectedGroupItem != null)
                        {
                            var itemLocationInsideGroup = currentHostSelectedGroupItem.Children.IndexOf(currentSelectedItem);
                            // Example: with 3 children and the host at index 2, Count - 1 == 2, so
                            // navigation leaves the group for the next top-level entry. Index -1
                            // (host not found) falls to the else branch, which then returns null.
                            if (currentHostSelectedGroupItem.Children.Count - 1 == itemLocationInsideGroup)
                            {
                                returnNextItem = RemoteHostObsColDataScheduler.SkipWhile(x => x != currentHostSelectedGroupItem).Skip(1).FirstOrDefault();
                            }
                            else
                            {
                                returnNextItem = currentHostSelectedGroupItem.Children.SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetNextSchedulerTreeViewItem : " + ex.ToString());
            }

            return returnNextItem;
        }

        /// <summary>
        /// Computes the row above in display order. A group goes to the previous top-level entry,
        /// or to that entry's last child when it is expanded and non-empty. A host goes to its
        /// parent group when it is the first child, otherwise to the preceding sibling. The first
        /// group yields null.
        /// </summary>
        private RemoteHostModel GetPreviousSchedulerTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel returnNextItem = null;

            try
            {
                if (currentSelectedItem != null)
                {
                    if (currentSelectedItem.IsGroup == true)
                    {
                        // Reversing the sequence turns "item after current" into "item before
                        // current": for [G1, G2, G3] and current G2 the reversed order is [G3, G2,
                        // G1], giving G1.
                        var previousItem = RemoteHostObsColDataScheduler.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                        if (previousItem != null)
                        {
                            if (previousItem.IsGroupExpanded == true)
                            {
                                if (previousItem.Children.Count > 0)
                                {
                                    returnNextItem = previousItem.Children.LastOrDefault();
                                }
                                else
                                {
                                    returnNextItem = previousItem;
                                }
                            }
                            else
                            {
                                returnNextItem = previousItem;
                            }
                        }
                    }
                    else
                    {
                        // Parent is matched by ResourceSchedulerUid, the same rule the Down
                        // navigation uses.
                        var parentGroupOfCurrentHost = RemoteHostObsColDataScheduler.Where(x => x.ResourceSchedulerUid == currentSelectedItem.ResourceSchedulerUid).FirstOrDefault();
                        if (parentGroupOfCurrentHost != null)
                        {
                            if (parentGroupOfCurrentHost.Children.IndexOf(currentSelectedItem) == 0)
                            {
                                returnNextItem = parentGroupOfCurrentHost;
                            }
                            else
                            {
                                // Same reversal as for groups, applied inside the parent's
                                // Children to get the preceding sibling.
                                returnNextItem = parentGroupOfCurrentHost.Children.Reverse().SkipWhile(x => x != currentSelectedItem).Skip(1).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPreviousSchedulerTreeViewItem : " + ex.ToString());
            }

            return returnNextItem;
        }

        /// <summary>
        /// Right arrow on a collapsed group only expands it and returns null, so the selection
        /// stays on the group. On an expanded group it moves to the first child. Hosts, null and
        /// empty expanded groups return null.
        /// </summary>
        private RemoteHostModel GetNextSchedulerRightTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel returnNextItem = null;

            if (currentSelectedItem?.IsGroup == true)
            {
                if (currentSelectedItem.IsGroupExpanded == true)
                {
                    if (currentSelectedItem.Children.Count > 0)
                    {
                        returnNextItem = currentSelectedItem.Children.FirstOrDefault();
                    }
                }
                else
                {
                    currentSelectedItem.IsGroupExpanded = true;
                }
            }

            return returnNextItem;
        }

        /// <summary>
        /// Left arrow on an expanded group collapses it and returns null, so the selection stays.
        /// On a host it returns the first top-level entry with the same CurrentGroupName; the
        /// scheduler's other helpers match by ResourceSchedulerUid instead.
        /// </summary>
        private RemoteHostModel GetPreviousSchedulerLeftTreeViewItem(RemoteHostModel currentSelectedItem)
        {
            RemoteHostModel returnNextItem = null;

            if (currentSelectedItem != null)
            {
                if (currentSelectedItem.IsGroup == true)
                {
                    if (currentSelectedItem.IsGroupExpanded == true)
                    {
                        currentSelectedItem.IsGroupExpanded = false;
                    }
                }
                else
                {
                    var parentGroupOfCurrentHost = RemoteHostObsColDataScheduler.Where(x => x.CurrentGroupName == currentSelectedItem.CurrentGroupName).FirstOrDefault();
                    if (parentGroupOfCurrentHost != null)
                    {
                        returnNextItem = parentGroupOfCurrentHost;
                    }
                }
            }

            return returnNextItem;
        }

        /// <summary>
        /// Group containers belong to the tree's own ItemContainerGenerator, but a host's container
        /// is generated by its parent group's TreeViewItem. That is why hosts need the group
        /// container first. A null focusItem throws inside the try and is only logged.
        /// </summary>
        private void FocusSchedulerTreeViewItem(RemoteHostModel focusItem)
        {
            try
            {
                if (focusItem.IsGroup == true)
                {
                    var schedulerItem = GetTreeViewItemForItemFromSchedulerTreeView(focusItem);
                    AddFocusToHostTreeViewItem(schedulerItem);
                }
                else
                {
                    var schedulerParentGroup = RemoteHostObsColDataScheduler.FirstOrDefault(x => x.ResourceSchedulerUid == focusItem.ResourceSchedulerUid);
                    if (schedulerParentGroup != null)
                    {
                        var groupItem = GetTreeViewItemForItemFromSchedulerTreeView(schedulerParentGroup);
                        if (groupItem != null)
                        {
                            // Forces layout so the group generates its child containers; right
                            // after an expansion ContainerFromItem can otherwise still return
                            // null.
                            groupItem.UpdateLayout();
                            var currentSchedulerItem = (TreeViewItem)groupItem.ItemContainerGenerator.ContainerFromItem(focusItem);
                            AddFocusToHostTreeViewItem(currentSchedulerItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ FocusSchedulerHostTreeViewItem : " + ex.ToString());
            }
        }

        /// <summary>
        /// ContainerFromItem returns null while a container has not been generated yet, so the
        /// lookup runs one layout pass and tries again. The result can still be null, for example
        /// for a host, which is not a direct item of the tree.
        /// </summary>
        private TreeViewItem GetTreeViewItemForItemFromSchedulerTreeView(RemoteHostModel item)
        {
            TreeViewItem treeViewItem = (TreeViewItem)RemoteHostListSchedulerTreeView.ItemContainerGenerator.ContainerFromItem(item);
            if (treeViewItem == null)
            {
                RemoteHostListSchedulerTreeView.UpdateLayout();
                treeViewItem = (TreeViewItem)RemoteHostListSchedulerTreeView.ItemContainerGenerator.ContainerFromItem(item);
            }
            return treeViewItem;
        }

        /// <summary>
        /// Runs for scroll events from any ScrollViewer inside the scheduler tree. It keeps the
        /// offset pinned near the bottom and tracks whether a vertical scrollbar is needed.
        /// </summary>
        private void RemoteHostListSchedulerTreeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;
                if (scrollViewer != null)
                {
                    //below code added for list staying in last even when scrollbar size changed based on child data binding.
                    double diffOffset = 5;
                    // Example: ScrollableHeight 400 with offset 398 is within the 5-unit margin,
                    // so the offset is set to 395; an offset of 390 is left alone.
                    if (scrollViewer.VerticalOffset >= (scrollViewer.ScrollableHeight - diffOffset))
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight - diffOffset);
                    }


                    // Content taller than the viewport means a scrollbar shows. Widths are
                    // recomputed only when the flag actually flips, not on every scroll.
                    if (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight)
                    {
                        if (IsSchedulerScrollBarVisible == false)
                        {
                            IsSchedulerScrollBarVisible = true;
                            GetSchedulerTreeViewWidth();
                        }
                    }
                    else
                    {
                        if (IsSchedulerScrollBarVisible == true)
                        {
                            IsSchedulerScrollBarVisible = false;
                            GetSchedulerTreeViewWidth();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListSchedulerTreeView_ScrollChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Derives both scheduler column widths from the rounded width of brdMainUI. The grid width
        /// is that width minus 8 when the scrollbar shows. The machine-name width is half of what
        /// remains after subtracting 150, or 354 once the width exceeds 780. Example: 1000.4 rounds
        /// to 1000, minus 8 is 992, and (992 - 354) / 2 = 319; 600 without a scrollbar gives (600 -
        /// 150) / 2 = 225.
        /// </summary>
        private void GetSchedulerTreeViewWidth()
        {
            try
            {
                int treeViewScrollbarWidth = 0;
                if (IsSchedulerScrollBarVisible == true)
                {
                    treeViewScrollbarWidth = 8;
                }

                double actualWidth = brdMainUI.ActualWidth;
                actualWidth = Math.Round(actualWidth, 0);

                // When the border is no wider than the scrollbar allowance (such as 0 before
                // layout), the grid width keeps its previous value, and the machine-name step
                // below works from that old value.
                if (actualWidth > treeViewScrollbarWidth)
                {
                    HostSchedulerTreeViewGridWidth = actualWidth - treeViewScrollbarWidth;
                }

                double machineNameWidth = 150;
                if (actualWidth > 780)
                {
                    machineNameWidth = 354;
                }

                // The comparison reads the property, so it sees the value just assigned or the
                // unchanged one; no width is set if the grid is not wider than the subtracted
                // amount.
                if (HostSchedulerTreeViewGridWidth > machineNameWidth)
                {
                    HostSchedulerTreeViewMachineNamGridWidth = (HostSchedulerTreeViewGridWidth - machineNameWidth) / 2;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetSchedulerTreeViewWidth : " + ex.ToString());
            }
        }

        #endregion

        #endregion

        #region Host_Page

        #region Properties

        /// <summary>
        /// Masks Keyboard.Modifiers, so this is true when either Ctrl key is held, whatever other
        /// modifiers are down.
        /// </summary>
        private bool IsControlKeyDown
        {
            get
            {
                return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            }
        }

        private bool IsShiftKeyDown
        {
            get
            {
                return (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
            }
        }

        /// <summary>
        /// Host-tree counterpart of HostSchedulerTreeViewGridWidth. The change notification uses
        /// the same literal-name rule.
        /// </summary>
        public double HostTreeViewGridWidth
        {
            get { return _hostTreeViewGridWidth; }
            set { _hostTreeViewGridWidth = value; OnPropertyChanged("HostTreeViewGridWidth"); }
        }

        /// <summary>
        /// The OnPropertyChanged string must keep the "Nam" spelling of this property name.
        /// </summary>
        public double HostTreeViewMachineNamGridWidth
        {
            get { return _hostTreeViewMachineNameGridWidth; }
            set { _hostTreeViewMachineNameGridWidth = value; OnPropertyChanged("HostTreeViewMachineNamGridWidth"); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Arms a possible drag and records where it started, in tree-view coordinates. MouseMove
        /// compares against this point, and MouseLeftButtonUp disarms it. Exceptions are swallowed
        /// without logging.
        /// </summary>
        private void RemoteHostListTreeView_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            try
            {
                IsDraggingTreeViewItem = true;

                LastMouseDownPoint = e.GetPosition(RemoteHostListTreeView);
            }
            catch (Exception) { }
        }

        private void RemoteHostListTreeView_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            try
            {
                IsDraggingTreeViewItem = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Starts a Move drag only when all of these hold: the left button is down, no context
        /// menu, error-report menu or upper-grid menu is open, the selection is not a single group,
        /// the drag is armed, moving computers is supported, the pointer is not on a scrollbar, and
        /// it has moved more than 10 units on either axis.
        /// </summary>
        private void RemoteHostListTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (ContextMenu != null && ContextMenu.IsVisible == true)
                    {
                        return;
                    }

                    if (menuSendErrorReport.IsVisible == true)
                    {
                        return;
                    }

                    if (ucUpperGrid.IsMenuItemOpenedState() == true)
                    {
                        return;
                    }

                    // A lone selected group cannot be dragged; with more than one item selected,
                    // groups may be part of the selection.
                    if (GetSelectedItemsCount() == 1 && GetFirstSelectedItem().IsGroup)
                    {
                        return;
                    }

                    if (IsDraggingTreeViewItem == false)
                    {
                        return;
                    }

                    if (IsSupportsMoveComputer() == true)
                    {
                        // Perform DragOver validation
                        for (DependencyObject d = e.OriginalSource as DependencyObject; d != null; d = VisualTreeHelper.GetParent(d))
                        {
                            if (d is System.Windows.Controls.Primitives.ScrollBar)
                            {
                                return;
                            }
                        }

                        Point currentPosition = e.GetPosition(RemoteHostListTreeView);

                        // Example: mouse down at (100, 50), now at (105, 62) gives a Y distance of
                        // 12 > 10, so the drag starts. DoDragDrop blocks until the drop ends. Its
                        // payload is an empty string because the Drop handler reads the current
                        // selection, not e.Data.
                        if ((Math.Abs(currentPosition.X - LastMouseDownPoint.X) > 10.0) ||
                            (Math.Abs(currentPosition.Y - LastMouseDownPoint.Y) > 10.0))
                        {
                            // Initialize the drag & drop operation
                            DragDrop.DoDragDrop(RemoteHostListTreeView, string.Empty, DragDropEffects.Move);
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Moves every selected host into the group under the drop point. Effects is set to None
        /// first, so the result DoDragDrop returns does not depend on whether a move starts. A drop
        /// outside any group row gives an empty name and does nothing.
        /// </summary>
        private void RemoteHostListTreeView_Drop(object sender, DragEventArgs e)
        {
            string targetItemGroupName;

            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                targetItemGroupName = GetNearestGroupName(e.OriginalSource as UIElement);

                if (!string.IsNullOrEmpty(targetItemGroupName))
                {
                    // The localized display name of the default group is mapped to the fixed name
                    // "Default" before comparing and moving.
                    if (targetItemGroupName == Properties.strings.DEFAULT)
                    {
                        targetItemGroupName = "Default";
                    }

                    var firstSelectedItems = GetSelectedItems();

                    // Ordinary rows are kept if they are not already in the target.
                    // Recently-accessed rows are compared by their original group instead.
                    // Example: A in G1, B in G2 and C recently accessed from G2, dropped on G2,
                    // yields only A.
                    var moveHostMACIDlist = firstSelectedItems.Where(x => x.CurrentGroupName != Properties.strings.RECENTLY_ACCESSED && x.CurrentGroupName != targetItemGroupName).Select(x => x.MachineID).ToList();
                    var moveHostMACIDlist_RA = firstSelectedItems.Where(x => x.CurrentGroupName == Properties.strings.RECENTLY_ACCESSED && GetOrginalGroupNameFromRA(x) != targetItemGroupName).Select(x => x.MachineID).ToList();
                    moveHostMACIDlist.AddRange(moveHostMACIDlist_RA);
                    // Distinct stops a host that is selected both in its group and under Recently
                    // Accessed from being sent twice; null or empty IDs are removed.
                    moveHostMACIDlist = moveHostMACIDlist.Distinct().Where(x => !string.IsNullOrEmpty(x)).ToList();

                    if (moveHostMACIDlist.Count > 0)
                    {
                        // MoveComputerDragAndDrop runs off the UI thread on a new STA thread, so
                        // any work it does on the window's controls has to go through the
                        // Dispatcher. The thread is not marked as background.
                        System.Threading.Thread WorkerThread = new System.Threading.Thread(delegate ()
                        {
                            MoveComputerDragAndDrop(targetItemGroupName, moveHostMACIDlist);
                        });

                        WorkerThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        WorkerThread.Start();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Auto-scrolls the host tree while something is dragged over it.
        /// </summary>
        private void RemoteHostListTreeView_PreviewDragOver(object sender, DragEventArgs e)
        {
            var element = sender as UIElement;
            Scroll(element, e);
        }

        /// <summary>
        /// Scrolls one line when the drag pointer is inside an edge band of the ScrollViewer and
        /// there is room to scroll that way. For a TabControl the viewer comes from
        /// GetVisualAncestor of its TabPanel and the method returns if that is null; otherwise
        /// GetVisualDescendent supplies it. Only one direction moves per event, and horizontal is
        /// checked first.
        /// </summary>
        private static void Scroll(DependencyObject visualTarget, DragEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = null;
                if (visualTarget is TabControl)
                {
                    //검색결과를 스크롤하면 해당 스크롤을 사용을 못함. 따라서 스크롤 타겟을 탭패널에서 찾는다..
                    var panel = visualTarget.GetVisualDescendent<TabPanel>();
                    if (panel != null)
                    {
                        scrollViewer = panel.GetVisualAncestor<ScrollViewer>();
                        if (scrollViewer == null)
                        {
                            return; //auto scroll off
                        }
                    }
                }

                scrollViewer = scrollViewer ?? visualTarget.GetVisualDescendent<ScrollViewer>();
                if (scrollViewer != null)
                {
                    var target = e.GetPosition(scrollViewer);
                    // Band width is the smaller of two font heights and half the viewer height.
                    // Example: FontSize 12 and height 300 give 24, so a pointer at Y 280 (≥ 276)
                    // scrolls down unless the view is already at the bottom.
                    var scrollSize = Math.Min(scrollViewer.FontSize * 2, scrollViewer.ActualHeight / 2);

                    if ((target.X >= scrollViewer.ActualWidth - scrollSize) && scrollViewer.HorizontalOffset < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth)
                        scrollViewer.LineRight();
                    else if (target.X < scrollSize && scrollViewer.HorizontalOffset > 0)
                        scrollViewer.LineLeft();
                    else if ((target.Y >= scrollViewer.ActualHeight - scrollSize) && scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight)
                        scrollViewer.LineDown();
                    else if (target.Y < scrollSize && scrollViewer.VerticalOffset > 0)
                        scrollViewer.LineUp();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Keyboard overload, used by Ctrl+Up/Down on the host tree. It picks the ScrollViewer the
        /// same way, then moves one line in the arrow's direction unless already at that limit; all
        /// other keys do nothing.
        /// </summary>
        private static void Scroll(DependencyObject visualTarget, KeyEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = null;
                if (visualTarget is TabControl)
                {
                    //검색결과를 스크롤하면 해당 스크롤을 사용을 못함. 따라서 스크롤 타겟을 탭패널에서 찾는다..
                    var panel = visualTarget.GetVisualDescendent<TabPanel>();
                    if (panel != null)
                    {
                        scrollViewer = panel.GetVisualAncestor<ScrollViewer>();
                        if (scrollViewer == null)
                        {
                            return; //auto scroll off
                        }
                    }
                }

                scrollViewer = scrollViewer ?? visualTarget.GetVisualDescendent<ScrollViewer>();
                if (scrollViewer != null)
                {
                    var scrollSize = Math.Min(scrollViewer.FontSize * 2, scrollViewer.ActualHeight / 2);

                    switch (e.Key)
                    {
                        case Key.Right:
                            if (scrollViewer.HorizontalOffset < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth)
                                scrollViewer.LineRight();
                            break;
                        case Key.Left:
                            if (scrollViewer.HorizontalOffset > 0)
                                scrollViewer.LineLeft();
                            break;
                        case Key.Down:
                            if (scrollViewer.VerticalOffset < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight)
                                scrollViewer.LineDown();
                            break;
                        case Key.Up:
                            if (scrollViewer.VerticalOffset > 0)
                                scrollViewer.LineUp();
                            break;
                        default:

                            break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// DragOver, DragEnter and DragLeave all recompute the effect from the element under the
        /// pointer.
        /// </summary>
        private void RemoteHostListTreeView_DragOver(object sender, DragEventArgs e)
        {
            UpdateDragDropEffect(e);
        }

        private void RemoteHostListTreeView_DragEnter(object sender, DragEventArgs e)
        {
            UpdateDragDropEffect(e);
        }

        private void RemoteHostListTreeView_DragLeave(object sender, DragEventArgs e)
        {
            UpdateDragDropEffect(e);
        }

        /// <summary>
        /// Shows No-drop over rows of the Recently Accessed group and Move everywhere else,
        /// including over empty space where no group name is found.
        /// </summary>
        private void UpdateDragDropEffect(DragEventArgs e)
        {
            try
            {
                if (GetNearestGroupName(e.OriginalSource as UIElement) == Properties.strings.RECENTLY_ACCESSED)
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                }

                e.Handled = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Climbs the visual tree to the nearest TreeViewItem and returns the CurrentGroupName of
        /// the RemoteHostModel in its Header. Returns an empty string for a null element, no
        /// TreeViewItem ancestor, a different header type, or an exception.
        /// </summary>
        private string GetNearestGroupName(UIElement element)
        {
            try
            {
                if (element != null)
                {
                    DependencyObject dep = element;

                    // search up the visual tree until a TreeViewItem is found
                    while (dep != null && !(dep is TreeViewItem))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    TreeViewItem treeViewItem = dep as TreeViewItem;
                    if (treeViewItem != null)
                    {
                        var hostItem = treeViewItem.Header as RemoteHostModel;
                        if (hostItem != null)
                        {
                            return hostItem.CurrentGroupName;
                        }
                    }
                }
            }
            catch (Exception) { }

            return string.Empty;
        }

        /// <summary>
        /// Replaces the host tree's key handling. Ctrl+A selects all host items when moving
        /// computers is supported. Ctrl+Up/Down clears the selection but remembers where it was.
        /// Plain or Shift arrows move or extend the selection, and every key ends up marked
        /// handled.
        /// </summary>
        private void RemoteHostListTreeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.A))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (IsSupportsMoveComputer())
                        {
                            // Deselects first so that AddMultipleItemsToSelectedList starts from
                            // an empty selection.
                            DeselectAllHostItems();
                            var allHostItems = GetAllHostItems();
                            AddMultipleItemsToSelectedList(allHostItems);
                        }

                        e.Handled = true; return;
                    }
                }

                // Any Ctrl combination other than Ctrl+A is consumed here. Only Up and Down have
                // an effect; Ctrl+Left/Right does nothing.
                if (IsControlKeyDown)
                {
                    if (e.Key == Key.Down || e.Key == Key.Up)
                    {
                        if (GetSelectedItemsCount() > 0)
                        {
                            RemoteHostModel currentSelectedtem = GetLastSelectedItem();
                            // The anchor is updated only when something is selected, so repeated
                            // Ctrl+Down presses with nothing selected keep the original anchor.
                            LastCtrlKeyboardNavigationItem = currentSelectedtem;
                        }

                        foreach (var item in GetSelectedItems())
                        {
                            if (item.IsGroup == false)
                            {
                                CollapseButtonsInHostGridRow(item);
                            }
                        }

                        DeselectAllHostItems();
                        // With the selection cleared, the view scrolls one line instead of moving
                        // a selection.
                        Scroll(sender as UIElement, e);
                    }

                    e.Handled = true; return;
                }

                RemoteHostModel nextItem = null;
                // Stays true unless ValidateShiftSelection finds a host to extend to.
                bool isSingleSelection = true;
                bool isDownDirection = e.Key == Key.Down;

                if (e.Key == Key.Down)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetNextTreeViewItem(lastSelectedItem);

                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            ValidateShiftSelection(ref isSingleSelection, lastSelectedItem, ref nextItem, isDownDirection);
                        }

                        // A real selection now drives navigation, so the Ctrl anchor is dropped.
                        LastCtrlKeyboardNavigationItem = null;
                    }
                    else if (LastCtrlKeyboardNavigationItem != null)
                    {
                        nextItem = GetNextTreeViewItem(LastCtrlKeyboardNavigationItem);
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            ValidateShiftSelection(ref isSingleSelection, LastCtrlKeyboardNavigationItem, ref nextItem, isDownDirection);
                        }
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetPreviousTreeViewItem(lastSelectedItem);

                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            ValidateShiftSelection(ref isSingleSelection, lastSelectedItem, ref nextItem, isDownDirection);
                        }

                        LastCtrlKeyboardNavigationItem = null;
                    }
                    else if (LastCtrlKeyboardNavigationItem != null)
                    {
                        nextItem = GetPreviousTreeViewItem(LastCtrlKeyboardNavigationItem);
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            ValidateShiftSelection(ref isSingleSelection, LastCtrlKeyboardNavigationItem, ref nextItem, isDownDirection);
                        }
                    }
                }
                else if (e.Key == Key.Right)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetNextRightTreeViewItem(lastSelectedItem);
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (GetSelectedItemsCount() > 0)
                    {
                        var lastSelectedItem = GetLastSelectedItem();

                        nextItem = GetPreviousLeftTreeViewItem(lastSelectedItem);
                    }
                }

                if (nextItem != null)
                {
                    // Previously selected hosts other than the target have
                    // CollapseButtonsInHostGridRow called on them before the selection changes.
                    foreach (var item in GetSelectedItems())
                    {
                        if (item.IsGroup == false && item != nextItem)
                        {
                            CollapseButtonsInHostGridRow(item);
                        }
                    }

                    GridSelectTreeViewHostItem(nextItem, isSingleSelection);

                    // The null-conditional skips BringIntoView when the tree's own generator has
                    // no container for nextItem, as happens for an item that is not one of its
                    // direct Items.
                    FocusHostTreeViewItem(nextItem);

                    (RemoteHostListTreeView.ItemContainerGenerator.ContainerFromItem(nextItem) as FrameworkElement)?.BringIntoView();
                }

                // Handling every key keeps the default TreeView navigation from fighting the
                // selection set above.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoteHostListTreeView_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shift-extension steps over group rows in the travel direction until it reaches a host or
        /// null, so the range only adds hosts. When a host is found, isSingleSelection becomes
        /// false so GridSelectTreeViewHostItem adds to the selection. When none is found, nextItem
        /// ends up null and the caller changes nothing.
        /// </summary>
        private void ValidateShiftSelection(ref bool isSingleSelection, RemoteHostModel lastSelectedItem, ref RemoteHostModel nextItem, bool isDownDirection)
        {
            while (nextItem != null && nextItem.IsGroup == true)
            {
                nextItem = isDownDirection ? GetNextTreeViewItem(nextItem) : GetPreviousTreeViewItem(nextItem);
            }

            if (lastSelectedItem != null)
            {
                // A group anchor gets CollapseButtonsInHostGridRow called on it, because the
                // selection is moving past it to a host.
                if (lastSelectedItem.IsGroup == true)
                {
                    CollapseButtonsInHostGridRow(lastSelectedItem);
                }
            }

            if (nextItem != null)
            {
                isSingleSelection = false;
            }
        }
        #endregion

        #endregion
    }
}
