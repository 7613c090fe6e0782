/*
 * Drives the top bar of the host listing: a search box, an Online/In-session/Offline filter, a
 * switch between the regular and scheduler listings, and a role- and width-dependent set of
 * refresh, create-group and expand/collapse controls. Search text changes are debounced, then run
 * on a background thread. Filter changes and listing switches each abort the previous thread and
 * start a new STA thread. Every path ends in a rebuild that maps computers into groups off the UI
 * thread, decides which groups start expanded, then swaps the bound collection and refreshes the
 * more-options layout through the dispatcher. State shared across these paths: the lower-cased
 * search text, per-listing "default state" flags, snapshots of which groups were expanded, and the
 * search and filter recorded at the last listing switch, all alongside fields on
 * RemotePCMainUI.GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Security.Cryptography;
using GalviRio.Properties;
using GalviRio.Listing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for UpperGrid.xaml
    /// </summary>
    public partial class UpperGrid : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Dispose(bool), which only flips this flag, so later calls from Dispose or the
        /// finalizer return at the guard and do nothing more.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
                return;
            disposedValue = true;
        }

        /// <summary>
        /// The finalizer passes false and reaches the same flag check as an explicit Dispose.
        /// </summary>
        ~UpperGrid()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs the same flag update, then GC.SuppressFinalize stops the finalizer from running
        /// later for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The constructor sets DataContext to this control, so bindings on its own properties
        /// refresh through this event; the name passed must match the property exactly, including
        /// spellings such as "IsDiaplsyAttendedOption".
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private bool _isGroupsExists;
        /// <summary>
        /// The setter raises the notification on every assignment, even when the value does not
        /// change. imgMoreOption_MouseDown and UpdateExpandCollapseBtn compute it from the group
        /// count of whichever listing is visible.
        /// </summary>
        public bool IsGroupsExists
        {
            get
            {
                return _isGroupsExists;
            }
            set
            {
                _isGroupsExists = value;
                OnPropertyChanged("IsGroupsExists");
            }
        }

        /// <summary>
        /// Restarted by every search keystroke, so the search thread is launched only once typing
        /// has paused for 100 ms.
        /// </summary>
        DebounceDispatcher DebounceTimer = new DebounceDispatcher();
        /// <summary>
        /// Trimmed, lower-cased search text. It is written on the UI thread and read by
        /// ProcessSearchInThread and ProccessFilterInThread on background threads.
        /// </summary>
        string Searchtext = string.Empty;
        /// <summary>
        /// True while the regular listing (this flag) or the scheduler listing (the next one) has
        /// an empty search and the Default filter. The Fetch methods take a snapshot only while
        /// their flag is true and then clear it, so the snapshot shows the expansion from just
        /// before the first search or filter.
        /// </summary>
        bool IsListingDeafultState = true;
        bool IsScheduleListingDeafultState = true;
        /// <summary>
        /// Keys of the groups that were expanded at the moment the listing left its default state:
        /// GroupInfo for the regular listing, ResourceSchedulerUid for the scheduler listing. They
        /// are applied again when that listing returns to default.
        /// </summary>
        HashSet<string> ExpandedGroupsDuringDefaultState = new HashSet<string>();
        HashSet<string> ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
        /// <summary>
        /// Filter and search recorded at the last regular/scheduler switch; both directions share
        /// them. The next switch compares them with the current values to choose between retaining,
        /// expanding all, or restoring the defaults.
        /// </summary>
        ComputerFilter PreviousFilter = ComputerFilter.Default;
        string PreviousSearch = string.Empty;
        /// <summary>
        /// Expanded keys of the listing being left at each switch. They are applied again when
        /// switching back to it with an unchanged search and filter.
        /// </summary>
        HashSet<string> PrevioussExpandedGroups = new HashSet<string>();
        HashSet<string> PrevioussExpandedScheduleGroups = new HashSet<string>();



        RelayCommand moreOptionsOperationCmd;
        /// <summary>
        /// Creates one RelayCommand on the first get and returns that same instance afterwards; its
        /// parameter goes to MoreOptionsOperation, which casts it to MoreOptions.
        /// </summary>
        public RelayCommand MoreOptionsOperationCommand
        {
            get
            {
                if (moreOptionsOperationCmd == null)
                {
                    moreOptionsOperationCmd = new RelayCommand(param => MoreOptionsOperation(param));
                }
                return moreOptionsOperationCmd;

            }
        }

        private bool _isDisplayAttendedOption = true;
        /// <summary>
        /// The backing field starts true; the setter raises the change notification under the
        /// property's exact name.
        /// </summary>
        public bool IsDiaplsyAttendedOption
        {
            get
            {
                return _isDisplayAttendedOption;
            }
            set
            {
                _isDisplayAttendedOption = value;
                OnPropertyChanged("IsDiaplsyAttendedOption");
            }
        }

        /// <summary>
        /// Set true by ClearFilter. Only the scheduler branch of SwitchMapElementsAndExpandGroups
        /// consumes it: it expands that listing's first group once and resets the flag.
        /// </summary>
        bool IsFreshLogin = false;

        public UpperGrid()
        {
            // ProcessRenderMode applies to the whole process, so software-only rendering affects
            // every window in the application, not just this control. It is set before
            // InitializeComponent.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();

            // Bindings inside this control resolve against its own members, such as
            // MoreOptionsOperationCommand and IsGroupsExists.
            DataContext = this;

            #region SubAdmin

            // The attended-access menu is hidden whenever ProductInfo.ProductType is anything
            // other than 0.
            if (ProductInfo.ProductType != 0)
                menuAttendedAccess.Visibility = Visibility.Collapsed; 
            #endregion


        }

        private void ConnectAttendedUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result from ShowNetWorkErrorWindow stops the handler before the connect
                // view is shown. Any exception is logged instead of escaping the WPF event.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return;

                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConnectAttendedUser);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : Exception @ ConnectAttendedUser_Click [" + error.ToString() + "]");
            }
        }

        private void InviteAttendedUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return;

                // Shows InviteUser as a dialog owned by the main window through
                // ShowDialogExtention, after the same network check.
                ExtensionMethodsHelper.ShowDialogExtention<InviteUser>(new InviteUser() { Owner = RemotePCMainUI.GetInstance });
            }
            catch (Exception error)
            {
                // On failure, the main window's Opacity is set back to 1 before the error is
                // logged.
                RemotePCMainUI.GetInstance.Opacity = 1;
                Log.WriteLogFile("UpperGrid : Exception @ Invite_User_Click [" + error.ToString() + "]");
            }
        }
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // For whitespace-only text such as "   ", Trim gives an empty string while Length
                // is 3. The cursor override is cleared and the handler returns, so no search runs
                // and Searchtext keeps its previous value. A truly empty box has Length 0 and
                // continues, which resets the listing.
                if (string.IsNullOrEmpty(txtSearch.Text.Trim()) && txtSearch.Text.Length > 0)
                { 
                    Mouse.OverrideCursor = null;
                    return;
                }
                if (sender == null)
                {
                    e.Handled = true;
                }
                // Stored trimmed and lower-cased; for example " Lab " becomes "lab".
                Searchtext = txtSearch.Text.Trim().ToLower();
                // The clear button replaces the magnifier icon whenever there is text to clear.
                if (!string.IsNullOrEmpty(Searchtext))
                {
                    btnSearchClear.Visibility = Visibility.Visible;
                    imgSearch.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnSearchClear.Visibility = Visibility.Collapsed;
                    imgSearch.Visibility = Visibility.Visible;
                }
                // When Login/DesktopIconClick reads "false", only the icons above are updated; no
                // listing bookkeeping or search runs.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
                    return;

                Log.WriteLogFile("UpperGrid : search : " + Searchtext);

                // Only the visible listing's state is touched. An empty search with the Default
                // filter marks it default again; otherwise the Fetch method snapshots the
                // expansion if this is the first step away from default. Example: group A
                // expanded, type "x" → {A} saved and flag cleared; "xy" → snapshot unchanged;
                // clear the box → flag true, so A is expanded again.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                    {
                        IsScheduleListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedScheduleGroups();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                    {
                        IsListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedGroups();
                    }
                }

                // Each call restarts the 100 ms wait. When it ends, ProcessSearchInThread runs on
                // a thread stored in the main window's SearchThread slot, so typing "abc" quickly
                // produces one search for "abc".
                DebounceTimer.Debounce(100,
                        parm =>
                        {
                            ThreadFunctions.CreateThread(() => ProcessSearchInThread(), ref RemotePCMainUI.GetInstance.objListOfThreads.SearchThread);
                        }, null
                    );
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ txtSearch_TextChanged [" + error.ToString() + "]");
            }
        }

        private void btnSearchClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting Text raises txtSearch_TextChanged, which carries out the listing reset;
                // Focus puts the caret back in the box.
                txtSearch.Text = string.Empty;
                txtSearch.Focus();
                e.Handled = true;
                Log.WriteLogFile("UpperGrid : Clear Search");
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ btnSearchClear_Click [" + error.ToString() + "]");
            }
        }

        private void AllComputerList_Click(object sender, RoutedEventArgs e)
        {
            // Only writes a log entry; FilteredType and the listing are left as they are.
            Log.WriteLogFile("UpperGrid : All Computers");
        }

        private void OnlineComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Filter Online Computers");
                menuFilter.Visibility = Visibility.Collapsed; // After clicking Filter Icon -> .. Filter hamBurger Icon should be hidden.
                brdFiltered.Visibility = Visibility.Visible; // While Clicking Others Filter Types -> .. Selected Filter type Display Box should be displayed.
                lblFiltered.Content = strings.String_Online; // Display that perticular filter type in the selected filter display box.
                brdFiltered.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#91C5F0");  // It should display in Light Blue color; this border color is also varies with others.
                brdFiltered.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E3F2FF");   // It should display in Light Blue color; this Background color is also varies with others.
                lblFiltered.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#0071bc"); // It should display in Blue color; this Foreground color is also varies with others.
                // The filter badge changes synchronously on the UI thread; UpdateFilterUIList then
                // sets FilteredType and rebuilds the listing on a background thread.
                UpdateFilterUIList(ComputerFilter.Online);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ OnlineComputerList_Click : " + error.ToString());
            }
        }

        private void InsessionComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Filter Insession Computers");
                menuFilter.Visibility = Visibility.Collapsed; // After clicking Filter Icon -> .. Filter hamBurger Icon should be hidden.
                brdFiltered.Visibility = Visibility.Visible; // While Clicking Others Filter Types -> .. Selected Filter type Display Box should be displayed.
                lblFiltered.Content = strings.String_InSession; // Display that perticular filter type in the selected filter display box.
                brdFiltered.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#91C5F0");  // It should display in Light Blue color; this border color is also varies with others.
                brdFiltered.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E3F2FF");   // It should display in Light Blue color; this Background color is also varies with others.
                lblFiltered.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#0071bc"); // It should display in Blue color; this Foreground color is also varies with others.
                // Same sequence as the Online handler, with the in-session label and filter value.
                UpdateFilterUIList(ComputerFilter.Insession);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ InsessionComputerList_Click : " + error.ToString());
            }
        }

        private void OfflineComputerList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Filter Offline Computers");
                menuFilter.Visibility = Visibility.Collapsed; // After clicking Filter Icon -> .. Filter hamBurger Icon should be hidden.
                brdFiltered.Visibility = Visibility.Visible; // While Clicking Others Filter Types -> .. Selected Filter type Display Box should be displayed.
                lblFiltered.Content = strings.String_Offline; // Display that perticular filter type in the selected filter display box.
                brdFiltered.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#A4A6A9");  // It should display in Gray color; this border color is also varies with others.
                brdFiltered.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#EFF0F1");   // It should display in Gray color; this Background color is also varies with others.
                lblFiltered.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#686E77"); // It should display in Dark Gray color; this Foreground color is also varies with others.
                // Same sequence again, with the offline label, gray brushes and the Offline filter
                // value.
                UpdateFilterUIList(ComputerFilter.Offline);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ OfflineComputerList_Click : " + error.ToString());
            }
        }

        private void FilterCloseSvg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Log.WriteLogFile("UpperGrid : Clear Filter");
                // ClearFilter restores the filter icon and sets IsFreshLogin before the Default
                // filter is applied and the listing is rebuilt.
                ClearFilter();
                UpdateFilterUIList(ComputerFilter.Default);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ FilterCloseSvg_MouseLeftButtonDown : " + error.ToString());
            }
        }
        //whenever the imgmoreoption is seleced it lists out the context based on the conditions like if user is Standard User then all optios are not displayed otherwise the corresponding options of the buttons 
        private void imgMoreOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stays false for the User role, and in that case IsGroupsExists also keeps
                // whatever value it last had.
                bool isInExpandedState = false;

                // For any other role, group existence and expanded state are read from whichever
                // listing is currently visible.
                if (!RemotePCMainUI.GetInstance.ObjUt.User)
                {
                    if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                    {
                        IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0;
                        isInExpandedState = RemotePCMainUI.GetInstance.IsSchedulerGroupsInExpandedState();
                    }
                    else
                    {
                        IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0;
                        isInExpandedState = RemotePCMainUI.GetInstance.IsGroupsInExpandedState();
                    }

                }

                // The Expand item is shown when groups are collapsed and Collapse when they are
                // expanded; neither is shown when there are no groups.
                if (IsGroupsExists)
                {
                    if (isInExpandedState)
                    {
                        miExpand.Visibility = Visibility.Collapsed;
                        miCollapse.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        miCollapse.Visibility = Visibility.Collapsed;
                        miExpand.Visibility = Visibility.Visible;
                    }
                    // After the item is chosen, IsGroupsExists is forced false when the Create
                    // group item is hidden. MoreOptionsSwitch hides that item for non-admin roles
                    // in narrow windows.
                    if (miCreateGroup.Visibility == Visibility.Collapsed)
                        IsGroupsExists = false;
                }
                else
                {
                    miCollapse.Visibility = Visibility.Collapsed;
                    miExpand.Visibility = Visibility.Collapsed;
                }


                // The separator appears only together with the Create group item.
                MoreOptionsSeparator.Visibility = miCreateGroup.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ imgMoreOption_MouseDown : " + error.ToString());
            }
        }
        private void ScheduleAccessDropDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header label is switched first, then the switch thread starts with false,
                // meaning toward the scheduler listing. The thread is launched even when the
                // header already showed schedule access.
                SwitchMenuFromRemoteToScheduleAccess();
                LaunchRegularToScheduleSwitchThread(false);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ ScheduleAccessDropDown_Click : " + error.ToString());
            }
        }

        private void RemoteAccessDropDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ApplyTemplate builds the template parts so FindName can find the header
                // TextBlock even if the menu has never been shown.
                MenuItem item = menuRemoteAccess;
                item.ApplyTemplate();
                var tbx = item.Template.FindName("AccessInstantLabelContent", item) as TextBlock;
                if (tbx != null)
                {
                    // If the header already shows remote access, the handler returns before any
                    // thread is launched.
                    if (tbx.Text == GalviRio.Properties.strings.String_RemoteAccess)
                        return;
                    tbx.Text = GalviRio.Properties.strings.String_RemoteAccess;
                    miScheduleAccess.Visibility = Visibility.Visible; // To make appear listed Schedule Access option.
                    miRemoteAccess.Visibility = Visibility.Collapsed; // To hide the Remote access option, since it is active.
                }
                // Runs even when the header TextBlock was not found; true switches to the regular
                // listing.
                LaunchRegularToScheduleSwitchThread(true);
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoteAccessDropDown_Click : " + error.ToString());
            }
        }

        private void UpperGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Both methods recompute from current sizes and ignore the event args, which lets
                // LoadMoreMenu call this handler with nulls.
                MoreOptionsSwitch();
                AttendedAccessSwitch();
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ UpperGrid_SizeChanged : " + error.ToString());
            }
        }

        private void ProcessSearchInThread()
        {
            try
            {
                RemotePCMainUI.GetInstance.SearchText = Searchtext;
                Log.WriteLogFile("UpperGrid : Run Search : " + Searchtext);
                // Also publishes Searchtext to RemotePCMainUI.SearchText, which the access-type
                // switch compares against PreviousSearch.
                bool isExpandGroups = !string.IsNullOrEmpty(Searchtext);
                // A non-default filter also expands every group, so matches stay visible. Example:
                // empty search with the Online filter gives true.
                if (RemotePCMainUI.GetInstance.FilteredType != ComputerFilter.Default)
                {
                    isExpandGroups = true;
                }
                // The rebuild uses the default-state flags already updated by
                // txtSearch_TextChanged on the UI thread.
                MapElementsAndExpandGroups(isExpandGroups);
            }
            catch (ThreadAbortException) { }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ ProcessSearchInThread [" + error.ToString() + "]");
            }
        }

        /****************** Filter UI Update functions and thread to update filter ******************/

        private void UpdateFilterUIList(ComputerFilter filterType)
        {
            try
            {
                // FilteredType is set before the thread starts, so ProccessFilterInThread and the
                // mapping code read the new value.
                RemotePCMainUI.GetInstance.FilteredType = filterType;
                try
                {
                    // Aborting a filter thread that is still running stops an older filter's
                    // result from being assigned after a newer one. Exceptions from the check or
                    // the abort are ignored.
                    if (RemotePCMainUI.GetInstance.FilterThread != null)
                    {
                        if (RemotePCMainUI.GetInstance.FilterThread.IsAlive)
                            RemotePCMainUI.GetInstance.FilterThread.Abort();
                    }
                }
                catch (Exception) { }

                RemotePCMainUI.GetInstance.FilterThread = new Thread(() =>
                {
                    ProccessFilterInThread();
                });
                // The apartment state must be set before Start; each filter run gets a fresh STA
                // thread.
                RemotePCMainUI.GetInstance.FilterThread.SetApartmentState(ApartmentState.STA);
                RemotePCMainUI.GetInstance.FilterThread.Start();
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ UpdateFilterUIList : " + error.ToString());
            }
        }

        private void ProccessFilterInThread()
        {
            try
            {
                // True when either a filter or a search is active.
                bool isExpandGroups = ((RemotePCMainUI.GetInstance.FilteredType != ComputerFilter.Default || !String.IsNullOrEmpty(Searchtext)) ? true : false);

                // Repeats the bookkeeping from txtSearch_TextChanged, because a filter change
                // alone can move a listing into or out of default state. Example: no search, pick
                // Offline → snapshot taken; close the filter → Default with empty search → flag
                // true → expansion restored.
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                    {
                        IsScheduleListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedScheduleGroups();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(Searchtext) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                    {
                        IsListingDeafultState = true;
                    }
                    else
                    {
                        FetchDefaultStateExpandedGroups();
                    }
                }

                MapElementsAndExpandGroups(isExpandGroups);
            }
            catch (ThreadAbortException) { }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ ProccessFilterInThread [" + error.ToString() + "]");
            }
        }

        private void MapElementsAndExpandGroups(bool isExpandGroups)
        {
            try
            {
                // Selection is cleared before the bound collection is replaced.
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    // Mapping runs on the calling background thread; only the assignment is
                    // marshalled to the UI thread.
                    var mapppedGroups = SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup(false, false);
                    // Precedence: expand all when searching or filtering; otherwise, in default
                    // state, re-expand the snapshot keys; otherwise keep the expansion as the
                    // mapping returned it.
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }
                    else if (IsScheduleListingDeafultState)
                    {
                        foreach (var host in mapppedGroups)
                        {
                            if (ExpandedScheduleGroupsDuringDefaultState.Contains(host.ResourceSchedulerUid))
                            {
                                host.IsGroupExpanded = true;

                            }
                        }
                    }
                    // Invoke blocks until the UI thread has swapped in a new ObservableCollection,
                    // refreshed the view and rerun the more-options layout, since the group count
                    // may have changed. If Application.Current is null, the update is skipped.
                    System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
                else
                {
                    // Regular-listing counterpart of the branch above; groups are matched by
                    // GroupInfo.
                    var mapppedGroups = MappingElements.GetInstance.MapComputersToGroups(false, false);
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }
                    else if (IsListingDeafultState)
                    {
                        foreach (var host in mapppedGroups)
                        {
                            if (ExpandedGroupsDuringDefaultState.Contains(host.GroupInfo))
                            {
                                host.IsGroupExpanded = true;

                            }
                        }
                    }
                    System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ MapElementsAndExpandGroups [" + error.ToString() + "]");
            }
        }

        #region Fetch Default State Expanded groups

        /// <summary>
        /// Snapshots the expanded GroupInfo keys only while the flag is true, otherwise keeping the
        /// earlier snapshot, and always clears the flag. A null collection gives an empty set.
        /// </summary>
        private void FetchDefaultStateExpandedGroups()
        {
            if (IsListingDeafultState)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                {
                    ExpandedGroupsDuringDefaultState = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColData.Where(x => x.IsGroupExpanded).Select(y => y.GroupInfo));
                }
                else
                {
                    ExpandedGroupsDuringDefaultState = new HashSet<string>();
                }
            }
            IsListingDeafultState = false;
        }

        /// <summary>
        /// Scheduler counterpart, keyed by ResourceSchedulerUid, with the same take-once-then-clear
        /// rule.
        /// </summary>
        private void FetchDefaultStateExpandedScheduleGroups()
        {
            if (IsScheduleListingDeafultState)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                {
                    ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Where(x => x.IsGroupExpanded).Select(y => y.ResourceSchedulerUid));
                }
                else
                {
                    ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
                }
            }
            IsScheduleListingDeafultState = false;
        }

        #endregion

        #region Regular to Schedule switch thread and functions

        /// <summary>
        /// true means scheduler to regular, false means regular to scheduler. Any live previous
        /// switch thread is aborted so quick toggles cannot race; errors from that abort are
        /// ignored before a new STA thread starts.
        /// </summary>
        public void LaunchRegularToScheduleSwitchThread(bool isSwitchToRemote)
        {
            try
            {
                if (RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread != null)
                {
                    if (RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.IsAlive)
                        RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.Abort();
                }
            }
            catch (Exception) { }

            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread = new Thread(() =>
            {
                RegularToScheduleSwitchThread(isSwitchToRemote);
            });
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.SetApartmentState(ApartmentState.STA);
            RemotePCMainUI.GetInstance.RemoteToScheduleSwitchThread.Start();
        }

        /// <summary>
        /// Snapshots the listing being left, decides how the destination listing expands, records
        /// the search and filter, saves the outgoing expansion, then flips IsSchedulerUIVisible and
        /// rebuilds.
        /// </summary>
        private void RegularToScheduleSwitchThread(bool isSwitchToRemote)
        {
            try
            {
                if (isSwitchToRemote)
                {
                    // Leaving the scheduler listing, so its default-state expansion is captured if
                    // it was still in default state.
                    FetchDefaultStateExpandedScheduleGroups();
                    bool contains = false;
                    bool conatinsExpanded = false;

                    // Unchanged search and filter: default marks the destination default,
                    // otherwise it retains its earlier expansion. Changed and non-default: expand
                    // all. Example: search "lab" in regular, switch to scheduler → expand all;
                    // switch back still on "lab" → retain.
                    if (PreviousFilter == RemotePCMainUI.GetInstance.FilteredType && PreviousSearch == RemotePCMainUI.GetInstance.SearchText)
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsListingDeafultState = true;
                        }
                        else
                        {
                            conatinsExpanded = true;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsListingDeafultState = true;
                        }
                        else
                        {
                            contains = true;
                        }
                    }
                    // Recorded only after the comparison, so the next switch compares against this
                    // one.
                    PreviousFilter = RemotePCMainUI.GetInstance.FilteredType;
                    PreviousSearch = RemotePCMainUI.GetInstance.SearchText;

                    // Saves the scheduler's expanded keys so a later switch back with the same
                    // search and filter can restore them.
                    if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler != null)
                    {
                        PrevioussExpandedScheduleGroups = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler
                            ?.Where(x => x.IsGroupExpanded).Select(y => y.ResourceSchedulerUid));
                    }
                    // Flipped before the rebuild so SwitchMapElementsAndExpandGroups takes the
                    // regular branch.
                    RemotePCMainUI.GetInstance.IsSchedulerUIVisible = false;
                    SwitchMapElementsAndExpandGroups(contains, conatinsExpanded);
                }
                else
                {
                    // Mirror image for leaving the regular listing: it snapshots the regular
                    // groups and decides the scheduler listing's expansion.
                    FetchDefaultStateExpandedGroups();
                    bool contains = false;
                    bool conatinsExpanded = false;

                    if (PreviousFilter == RemotePCMainUI.GetInstance.FilteredType && PreviousSearch == RemotePCMainUI.GetInstance.SearchText)
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsScheduleListingDeafultState = true;
                        }
                        else
                        {
                            conatinsExpanded = true;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(RemotePCMainUI.GetInstance.SearchText) && RemotePCMainUI.GetInstance.FilteredType == ComputerFilter.Default)
                        {
                            IsScheduleListingDeafultState = true;
                        }
                        else
                        {
                            contains = true;
                        }
                    }
                    PreviousFilter = RemotePCMainUI.GetInstance.FilteredType;
                    PreviousSearch = RemotePCMainUI.GetInstance.SearchText;

                    // Saves the regular listing's expanded GroupInfo keys for a later switch back.
                    if (RemotePCMainUI.GetInstance.RemoteHostObsColData != null)
                    {
                        PrevioussExpandedGroups = new HashSet<string>(RemotePCMainUI.GetInstance.RemoteHostObsColData.Where(x => x.IsGroupExpanded).Select(y => y.GroupInfo));
                    }
                    // Flipped before the rebuild so the scheduler branch runs.
                    RemotePCMainUI.GetInstance.IsSchedulerUIVisible = true;
                    SwitchMapElementsAndExpandGroups(contains, conatinsExpanded);
                }
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ RegularToScheduleSwitchThread : " + error.ToString());
            }
        }

        /// <summary>
        /// Same rebuild as MapElementsAndExpandGroups with a third option. Precedence: expand all,
        /// then default-state snapshot, then the keys saved at the previous switch.
        /// </summary>
        private void SwitchMapElementsAndExpandGroups(bool isExpandGroups, bool isRetainsExpandGroups)
        {
            try
            {
                RemotePCMainUI.GetInstance.DeselectAllHostItems();
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    var mapppedGroups = SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup(false, false);
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }
                    else if (IsScheduleListingDeafultState)
                    {
                        foreach (var host in mapppedGroups)
                        {
                            if (ExpandedScheduleGroupsDuringDefaultState.Contains(host.ResourceSchedulerUid))
                            {
                                host.IsGroupExpanded = true;
                            }
                        }
                    }
                    else if (isRetainsExpandGroups)
                    {
                        foreach (var host in mapppedGroups)
                        {
                            if (PrevioussExpandedScheduleGroups.Contains(host.ResourceSchedulerUid))
                            {
                                host.IsGroupExpanded = true;
                            }
                        }
                    }

                    // Consumed once: after ClearFilter, the next scheduler rebuild here also
                    // expands the first group, if there is one.
                    if (IsFreshLogin)
                    {
                        IsFreshLogin = false;
                        var host = mapppedGroups.FirstOrDefault();
                        if (host != null)
                        {
                            host.IsGroupExpanded = true;
                        }
                    }

                    System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
                else
                {
                    // Regular branch, using the same precedence keyed by GroupInfo; IsFreshLogin
                    // is not consulted here.
                    var mapppedGroups = MappingElements.GetInstance.MapComputersToGroups(false, false);
                    if (isExpandGroups)
                    {
                        mapppedGroups.ForEach(x => x.IsGroupExpanded = true);
                    }
                    else if (IsListingDeafultState)
                    {
                        foreach (var host in mapppedGroups)
                        {
                            if (ExpandedGroupsDuringDefaultState.Contains(host.GroupInfo))
                            {
                                host.IsGroupExpanded = true;
                            }
                        }
                    }
                    else if (isRetainsExpandGroups)
                    {
                        foreach (var host in mapppedGroups)
                        {
                            if (PrevioussExpandedGroups.Contains(host.GroupInfo))
                            {
                                host.IsGroupExpanded = true;
                            }
                        }
                    }
                    System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                    {
                        RemotePCMainUI.GetInstance.RemoteHostObsColData = new ObservableCollection<RemoteHostModel>(mapppedGroups);
                        RemotePCMainUI.GetInstance.UpdateUIView();
                        UpdateMoreOptions();
                    }));
                }
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ SwitchMapElementsAndExpandGroups [" + error.ToString() + "]");
            }
        }

        #endregion



        /// <summary>
        /// Places the attended-access menu on the right when its column is at least 220 wide,
        /// otherwise on the left; it runs on the UI thread through the dispatcher.
        /// </summary>
        private void AttendedAccessSwitch()
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                {
                    Window window = Window.GetWindow(this);
                    if (colAttendedAccess.ActualWidth >= 220)
                        menuAttendedAccess.HorizontalAlignment = HorizontalAlignment.Right;
                    else
                        menuAttendedAccess.HorizontalAlignment = HorizontalAlignment.Left;
                }));
            }
            catch (Exception error)

            {
                Log.WriteLogFile("UpperGrid : E @ AttendedAccessSwitch : " + error.ToString());

            }

        }



        /// <summary>
        /// Chooses between inline buttons and the overflow menu by role, group count and window
        /// size. The User role and roles without groups get refresh only.
        /// </summary>
        private void MoreOptionsSwitch()
        {
            try
            {
                if (!RemotePCMainUI.GetInstance.ObjUt.User)
                {
                    // && binds tighter than ||, so this reads SuperAdmin, or SubAdmin that is not
                    // GroupUser.
                    if (RemotePCMainUI.GetInstance.ObjUt.SuperAdmin || RemotePCMainUI.GetInstance.ObjUt.SubAdmin && !(RemotePCMainUI.GetInstance.ObjUt.GroupUser))
                    {
                        Window window = Window.GetWindow(this);
                        // Wide means main window Width at least 525 or maximized; a 500-wide
                        // restored window gets the overflow menu instead.
                        if (RemotePCMainUI.GetInstance.Width >= 525 || window.WindowState == WindowState.Maximized)
                        {
                            // The inline expand/collapse panel appears only when the visible
                            // listing has groups.
                            if (GroupCountCheck())
                            {
                                spExpandCollapse.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                spExpandCollapse.Visibility = Visibility.Collapsed;
                            }
                            spButton.Visibility = Visibility.Visible;
                            btnRefresh.Visibility = Visibility.Visible;
                            spCreate.Visibility = Visibility.Visible;
                            menuMoreOptions.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            menuMoreOptions.Visibility = Visibility.Visible;
                            miCreateGroup.Visibility = Visibility.Visible;
                            btnRefresh.Visibility = Visibility.Collapsed;
                            spButton.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // Other non-User roles never get Create group. With groups they get inline
                        // buttons when wide or the menu when narrow; without groups, refresh only.
                        if (GroupCountCheck())
                        {
                            Window window = Window.GetWindow(this);
                            if (RemotePCMainUI.GetInstance.Width >= 525 || window.WindowState == WindowState.Maximized)
                            {
                                menuMoreOptions.Visibility = Visibility.Collapsed;
                                spButton.Visibility = Visibility.Visible;
                                btnRefresh.Visibility = Visibility.Visible;
                                spCreate.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                menuMoreOptions.Visibility = Visibility.Visible;
                                miCreateGroup.Visibility = Visibility.Collapsed;
                                btnRefresh.Visibility = Visibility.Collapsed;
                                spButton.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            menuMoreOptions.Visibility = Visibility.Collapsed;
                            btnRefresh.Visibility = Visibility.Visible;
                            spButton.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    // The User role always gets just the refresh button.
                    menuMoreOptions.Visibility = Visibility.Collapsed;
                    btnRefresh.Visibility = Visibility.Visible;
                    spButton.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ MoreOptionsSwitch : " + error.ToString());
            }
        }
        /// <summary>
        /// null?.Count &gt; 0 evaluates to false, so a missing collection counts as no groups.
        /// </summary>
        private bool GroupCountCheck()
        {
            if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0)
                    return true;
            }
            else
            {
                if (RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0)
                    return true;
            }
            return false;
        }
        /*This function occurs whe user clicks moreoptions context of each perticular group and process the “IsGroupExpanded” property.*/
        private void MoreOptionsOperation(object actionType)
        {
            try
            {
                // The parameter is cast to MoreOptions; a wrong type throws and is logged by the
                // outer catch.
                switch ((MoreOptions)actionType)
                {
                    case MoreOptions.Refresh:
                        try
                        {
                            RemotePCMainUI.GetInstance.RefreshList();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ MoreOptions.Refresh : " + ex.ToString());
                        }
                        break;
                    case MoreOptions.CreateGroup:
                        try
                        {
                            // A return here leaves the whole method when the network check or
                            // upgrade check fails.
                            if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                                return;
                            if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                                return;
                            RemotePCMainUI.GetInstance.GroupContextMenuOperationCommand(ContextMenuGroupOperation.CreateGroup);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ MoreOptions.CreateGroup : " + ex.ToString());
                        }
                        break;
                    case MoreOptions.Expand:
                        if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                        {
                            // ToList iterates over a copy of the collection, setting
                            // IsGroupExpanded on every group of the visible listing.
                            RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.ToList()?.ForEach(x => x.IsGroupExpanded = true);
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.RemoteHostObsColData?.ToList()?.ForEach(x => x.IsGroupExpanded = true);
                        }
                        // The inline buttons swap so the opposite action is offered next.
                        BtnExpand.Visibility = Visibility.Collapsed;
                        BtnCollapse.Visibility = Visibility.Visible;
                        break;
                    case MoreOptions.Collapse:
                        if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                        {
                            RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.ToList()?.ForEach(x => x.IsGroupExpanded = false);
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.RemoteHostObsColData?.ToList()?.ForEach(x => x.IsGroupExpanded = false);
                        }
                        BtnExpand.Visibility = Visibility.Visible;
                        BtnCollapse.Visibility = Visibility.Collapsed;
                        break;

                }
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ MoreOptionsOperation : " + error.ToString());

            }
        }

        /// <summary>
        /// Inline-button counterpart of imgMoreOption_MouseDown. It uses the same role and listing
        /// checks, but without the Create group adjustment.
        /// </summary>
        public void UpdateExpandCollapseBtn()
        {
            bool isInExpandedState = false;

            if (!RemotePCMainUI.GetInstance.ObjUt.User)
            {
                if (RemotePCMainUI.GetInstance.IsSchedulerUIVisible)
                {
                    IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColDataScheduler?.Count > 0;
                    isInExpandedState = RemotePCMainUI.GetInstance.IsSchedulerGroupsInExpandedState();
                }
                else
                {
                    IsGroupsExists = RemotePCMainUI.GetInstance.RemoteHostObsColData?.Count > 0;
                    isInExpandedState = RemotePCMainUI.GetInstance.IsGroupsInExpandedState();
                }

            }

            if (IsGroupsExists)
            {
                if (isInExpandedState)
                {
                    BtnExpand.Visibility = Visibility.Collapsed;
                    BtnCollapse.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnCollapse.Visibility = Visibility.Collapsed;
                    BtnExpand.Visibility = Visibility.Visible;
                }
            }
            else
            {
                BtnCollapse.Visibility = Visibility.Collapsed;
                BtnExpand.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns every search and expansion field to its initial value and makes the regular
        /// listing the visible one; FilteredType is not touched here.
        /// </summary>
        void ResetSearchAndFilterVariables()
        {
            Searchtext = string.Empty;
            IsListingDeafultState = true;
            IsScheduleListingDeafultState = true;
            ExpandedGroupsDuringDefaultState = new HashSet<string>();
            ExpandedScheduleGroupsDuringDefaultState = new HashSet<string>();
            PreviousFilter = ComputerFilter.Default;
            PreviousSearch = string.Empty;
            PrevioussExpandedGroups = new HashSet<string>();
            PrevioussExpandedScheduleGroups = new HashSet<string>();
            RemotePCMainUI.GetInstance.IsSchedulerUIVisible = false;
        }

        #region SubAdmin

        /// <summary>
        /// Shows the access-type dropdown only when schedule access is enabled for the user;
        /// otherwise a plain remote-access label is shown.
        /// </summary>
        public void LoadRemoteAccessMenu(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                {
                    if (RemotePCMainUI.GetInstance.IsScheduleAccessForUserEnabled() == false)
                    {
                        menuAccessTypeOptions.Visibility = Visibility.Collapsed;
                        tbRemoteAccess.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        menuAccessTypeOptions.Visibility = Visibility.Visible;
                        tbRemoteAccess.Visibility = Visibility.Collapsed;
                    }
                }));
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ LoadRemoteAccessMenu : " + error.ToString());
            }
        }

        /// <summary>
        /// Switches the header label to schedule access and swaps the menu items; it returns early
        /// if the label already shows it.
        /// </summary>
        public void SwitchMenuFromRemoteToScheduleAccess()
        {
            try
            {
                MenuItem item = menuRemoteAccess;
                item.ApplyTemplate();
                var tbx = item.Template.FindName("AccessInstantLabelContent", item) as TextBlock;
                if (tbx != null)
                {
                    if (tbx.Text == GalviRio.Properties.strings.String_ScheduleAccess)
                        return;
                    tbx.Text = GalviRio.Properties.strings.String_ScheduleAccess;
                    miScheduleAccess.Visibility = Visibility.Collapsed; // To hide the Schedule access option, since it is active.
                    miRemoteAccess.Visibility = Visibility.Visible; // To make appear listed Remote Access option.
                }
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ SwitchMenuFromRemoteToScheduleAccess : " + error.ToString());
            }
        }
        #endregion SubAdmin

        /// <summary>
        /// Clearing the text raises txtSearch_TextChanged, then the size-based layout reruns, and
        /// after that the search state is reset.
        /// </summary>
        public void LoadMoreMenu(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(new System.Action(() =>
                {
                    txtSearch.Text = string.Empty;
                    UpperGrid_SizeChanged(null, null);
                }));
                ResetSearchAndFilterVariables();
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ LoadMoreMenu : " + error.ToString());
            }
        }

        /// <summary>
        /// Sets IsFreshLogin for the next scheduler rebuild, then restores the filter icon and
        /// hides the badge on the UI thread.
        /// </summary>
        public void ClearFilter()
        {
            IsFreshLogin = true;
            System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
            {
                menuFilter.Visibility = Visibility.Visible; // It should display again, since the filter is cleared wheile pressing close button.
                brdFiltered.Visibility = Visibility.Collapsed; // This Selected filter display box.
                lblFiltered.Content = "";  // while empty, it will displayed filter.
            }));
        }

        /*Whenever User Enters Into CalvaBex Manager In "Schedule" Access, It should Display "Remote" Access - This function does the Job*/
        public void ResetAccessDropDown()
        {
            try
            {
                // Sets the header to remote access without checking its current text; no thread
                // starts and IsSchedulerUIVisible is unchanged.
                System.Windows.Application.Current?.Dispatcher.Invoke((System.Action)(() =>
                {
                    MenuItem item = menuRemoteAccess;
                    item.ApplyTemplate();
                    var tbx = item.Template.FindName("AccessInstantLabelContent", item) as TextBlock;
                    if (tbx != null)
                    {
                        tbx.Text = GalviRio.Properties.strings.String_RemoteAccess;
                    }
                    miRemoteAccess.Visibility = Visibility.Collapsed; // To hide the Remote access option, since it is active.
                    miScheduleAccess.Visibility = Visibility.Visible; // To make appear listed Schedule Access option.
                }));
            }
            catch (Exception error)
            {
                Log.WriteLogFile("UpperGrid : E @ RemoteAccessDropDown_Click : " + error.ToString());
            }
        }

        /*Public fucntion are access in other xaml (this function update "more options" based on the situation */
        public void UpdateMoreOptions()
        {
            // Public entry point for other views; the mapping rebuilds also call it after swapping
            // a collection.
            MoreOptionsSwitch();
        }


        /// <summary>
        /// WPF IsVisible is true only while an element is rendered, so this is true when any listed
        /// menu item is showing.
        /// </summary>
        public bool IsMenuItemOpenedState()
        {
            return (miRemoteAccess.IsVisible || miScheduleAccess.IsVisible || miConnectAttendedUser.IsVisible || miOnlineComputerList.IsVisible
                || miInsessionComputerList.IsVisible || miOfflineComputerList.IsVisible || miRefresh.IsVisible || miCreateGroup.IsVisible
                || miExpand.IsVisible || miCollapse.IsVisible);
        }
    }
}
