/*
 * The main window of the remote-access client: a single WPF window that binds to itself and shows
 * the remote hosts and the scheduler resources in two tree views. Host and scheduler lists are
 * built by MappingElements and SchedulerMappingElements. The top group is expanded on a first
 * fill, the list goes to a scroll-keeping update, and context-menu checks then run on the UI
 * dispatcher. Incremental broker responses are parsed into host and scheduler lists and handed to
 * the Incremental singletons. Dictionaries keyed by strings track popups, timers, pools and
 * authentication state, and window events cover loading, F5 refresh and resizing.
 */
using System;
using ObriTo;
using WebSocketClient;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Management;
using GalviRio;
using GalviRio.Listing;
using Timer = System.Threading.Timer;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.IO.Compression;
using System.Security.Cryptography;
using System.ServiceProcess;
using GalviRio.PopUpWindows;
using GalviRio.Listing;

namespace GalviRio
{
    public partial class RemotePCMainUI : System.Windows.Window, INotifyPropertyChanged
    {
        #region Private Data Members

        //Mapping with ProductName
        public string strProductname { get; set; } = string.Empty;
        /// <summary>
        /// These public fields start as empty strings and are meant to be assigned by callers
        /// before use.
        /// </summary>
        public string strProductExename = string.Empty;
        public string strProductNameWithoutExt = string.Empty;
        public string PipePartialName = string.Empty;
        public string SilentInstall = string.Empty;
        public string ProductVersion = string.Empty;

        //for RPC Shortcut
        public string StrPipePartialName = string.Empty;
        public string StrSilentInstall = string.Empty;
        public string StrProductVersion = string.Empty;
        public string strFreshInstallation = string.Empty;
        public string strSchedulerEnabled = string.Empty;
        public string LogPath = string.Empty;
        public string IncLogPath = string.Empty;
        public string FolderName = string.Empty;
        /// <summary>
        /// This is the per-user roaming ApplicationData folder, resolved once when the window is
        /// constructed; strApplicationDataFolderPath below is the machine-wide
        /// CommonApplicationData folder instead.
        /// </summary>
        public string strAppdataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        private Dictionary<ContextMenuInfo, ContextMenuInfoItem> ContextDict = new Dictionary<ContextMenuInfo, ContextMenuInfoItem>();

        /// <summary>
        /// Maps each group context-menu operation to a selector that reads its visibility flag from
        /// a GroupContextMenu, so visibility is looked up by operation and not through a switch.
        /// For example, RenameGroup reads contextMenuRegion1.RenameGroup. Looking up an operation
        /// that has no entry through the indexer throws KeyNotFoundException, so a new enum value
        /// needs a line here.
        /// </summary>
        private Dictionary<ContextMenuGroupOperation, Func<GroupContextMenu, bool>> GroupOperationVisibilityMap = new Dictionary<ContextMenuGroupOperation, Func<GroupContextMenu, bool>>()
        {
            { ContextMenuGroupOperation.RenameGroup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.RenameGroup},
            { ContextMenuGroupOperation.DeleteGroup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.DeleteGroup},
            { ContextMenuGroupOperation.CreateGroup, contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.CreateGroup},
            { ContextMenuGroupOperation.Separator1,  contextMenuItemObj => contextMenuItemObj.Separator1},
        };

        /// <summary>
        /// The same lookup for host context menus. Shortcut entries reach through
        /// DesktopShortcutRegion into its two sub-regions, and every level is dereferenced only
        /// when the selector runs. A null region on the HostContextMenu therefore surfaces as a
        /// NullReferenceException at that call, not when this map is built.
        /// </summary>
        private Dictionary<ContextMenuMachineOperation, Func<HostContextMenu, bool>> HostOperationVisibilityMap = new Dictionary<ContextMenuMachineOperation, Func<HostContextMenu, bool>>()
        {
            { ContextMenuMachineOperation.DisableNow,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.DisableNow },
            { ContextMenuMachineOperation.ClassicViewer,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.ClassicViewer },
            { ContextMenuMachineOperation.CommandLineViewer,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion1.CommandLineViewer },
            { ContextMenuMachineOperation.SetPersonalKey,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.SelfPersonalKey },
            { ContextMenuMachineOperation.ShareComputer,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.ShareComputer },
            { ContextMenuMachineOperation.ManageShare,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.ManageShare },
            { ContextMenuMachineOperation.EnableBackup,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion2.EnableBackup },
            { ContextMenuMachineOperation.Rename,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion3.Rename },
            { ContextMenuMachineOperation.Move,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion3.Move },
            { ContextMenuMachineOperation.Comments,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion3.Comments },
            { ContextMenuMachineOperation.DesktopShortcut,  contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcut },
            {ContextMenuMachineOperation.CreateRemoteAccessShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub1.CreateRemoteAccessShortcut},
            { ContextMenuMachineOperation.DeleteRemoteAccessShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub1.DeleteRemoteAccessShortcut},
            { ContextMenuMachineOperation.CreateFileTransferShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub2.CreateFileTransferShortcut },
            { ContextMenuMachineOperation.DeleteFileTransferShortcut, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.contextMenuRegion4Sub2.DeleteFileTransferShortcut},
            { ContextMenuMachineOperation.Restart, contextMenuItemObj => contextMenuItemObj.contextMenuRegion5.Restart },
            { ContextMenuMachineOperation.RestartSafe, contextMenuItemObj => contextMenuItemObj.contextMenuRegion5.RestartSafe },
            { ContextMenuMachineOperation.ClearCredentials, contextMenuItemObj => contextMenuItemObj.contextMenuRegion6.ClearCredentials},
            { ContextMenuMachineOperation.Remove, contextMenuItemObj => contextMenuItemObj.contextMenuRegion7.Remove},
            { ContextMenuMachineOperation.Separator1, contextMenuItemObj => contextMenuItemObj.Separator1},
            { ContextMenuMachineOperation.Separator2, contextMenuItemObj => contextMenuItemObj.Separator2},
            { ContextMenuMachineOperation.Separator3, contextMenuItemObj => contextMenuItemObj.Separator3},
            { ContextMenuMachineOperation.DesktopShortcutSubSeparator, contextMenuItemObj => contextMenuItemObj.contextMenuRegion4.DesktopShortcutRegion.Region4SubSeparator},
            { ContextMenuMachineOperation.Separator4, contextMenuItemObj => contextMenuItemObj.Separator4},
            { ContextMenuMachineOperation.Separator5, contextMenuItemObj => contextMenuItemObj.Separator5},
            { ContextMenuMachineOperation.Separator6, contextMenuItemObj => contextMenuItemObj.Separator6},
        };

        ConcurrentDictionary<string, bool> displayMsgDic = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// The concurrent dictionaries let entries be added and removed from different threads
        /// without outside locking; the popup maps hold one window per string key.
        /// </summary>
        public ConcurrentDictionary<string, MultipleMonitorMsg> MultiMonitorMsgDic = new ConcurrentDictionary<string, MultipleMonitorMsg>();
        public ConcurrentDictionary<string, WhiteBoardToolbar> OldWhiteBoardPopupDic = new ConcurrentDictionary<string, WhiteBoardToolbar>();
        public ConcurrentDictionary<string, WhiteBoardToolBox> NewWhiteBoardPopupDic = new ConcurrentDictionary<string, WhiteBoardToolBox>();
        /// <summary>
        /// The key pairs a string with an operation, so one string can hold a separate message box
        /// for each RPCMessageBoxOperation at the same time.
        /// </summary>
        public ConcurrentDictionary<Tuple<string, RPCMessageBoxOperation>, RPCMsgBox> RPCMsgBoxPopupDic = new ConcurrentDictionary<Tuple<string, RPCMessageBoxOperation>, RPCMsgBox>();
        public ConcurrentDictionary<string, PrintScreen> PrintScreenPopupDic = new ConcurrentDictionary<string, PrintScreen>();

        public Dictionary<string, object> AdminCredobjectsDict = new Dictionary<string, object>();
        public Dictionary<string, object> AdminAuthenticationobjectsDict = new Dictionary<string, object>();
        private Dictionary<string, global::GalviRio.PopUpWindows.HostAuthentication> HostAuthenticationWindowObjDictionary = new Dictionary<string, global::GalviRio.PopUpWindows.HostAuthentication>();
        /// <summary>
        /// ComputerFilter.Default is the value that GetDisplayUserControlForEmptyList treats as "no
        /// filter applied".
        /// </summary>
        public ComputerFilter FilteredType = ComputerFilter.Default;
        public string SearchText = string.Empty;

        public string strApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public string strWindowsProfileName = Environment.UserName;

        public CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Bindable flag backed by _isVirtualizingEnabled, which starts as true. The setter raises
        /// PropertyChanged on every assignment, even when the value does not change, so bound
        /// targets re-read it each time.
        /// </summary>
        public bool IsVirtualizingEnabled
        {
            get
            {
                return _isVirtualizingEnabled;
            }
            set
            {
                _isVirtualizingEnabled = value;
                OnPropertyChanged(nameof(IsVirtualizingEnabled));
            }
        }
        private bool _isVirtualizingEnabled = true;
        public ListOfThreads objListOfThreads = new ListOfThreads();

        /// <summary>
        /// Its User and SuperAdmin flags choose the empty-list control. User also decides whether
        /// hosts are matched by MachineID alone or by MachineID and UserName together.
        /// </summary>
        public UserType ObjUt = new UserType();

        public List<Tuple<string, int>> AttendedSessionIDList = new List<Tuple<string, int>>();
        public UserControlTypes MainWindowBackgroundControl = UserControlTypes.NoUserControl;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread, so its handler can touch UI
        /// elements directly.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer BannerCollapseTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// This holds every value that GetDisplayUserControlForEmptyList can return, plus
        /// NoUserControl, ComputerLoading and ShowTreeView.
        /// </summary>
        private List<UserControlTypes> UpperGridVisibleUserControlList = new List<UserControlTypes> { UserControlTypes.NoUserControl, UserControlTypes.ComputerLoading, UserControlTypes.ShowTreeView, UserControlTypes.NoComputersAddedYet, UserControlTypes.NoComputersAddedYetConfigure, UserControlTypes.NoComputers, UserControlTypes.NoComputersFilter, UserControlTypes.NoSearchResults };
        private Visibility toshowBannersContainer = Visibility.Collapsed;
        /// <summary>
        /// The hex string is parsed once per window by BrushConverter and cast to SolidColorBrush.
        /// </summary>
        private Brush MainGridBackgroundcolor = (SolidColorBrush)(new BrushConverter().ConvertFrom("#F5F6FA"));
        private Visibility showUserIcon = Visibility.Collapsed;
        private Visibility showSettingsIcon = Visibility.Collapsed;
        private Visibility toShowTreeView = System.Windows.Visibility.Collapsed;
        private Visibility toShowSchedulerTreeView = System.Windows.Visibility.Collapsed;
        private Visibility toShowUpperGrid = System.Windows.Visibility.Collapsed;
        private Visibility ToshowmainUI = System.Windows.Visibility.Collapsed;
        private string stickyNoteViewerName = string.Empty;

        public Dictionary<string, RPCWebSocketClient> AttendedWebsocketTracker = new Dictionary<string, RPCWebSocketClient>();

        /// <summary>
        /// These are the starting widths; GetTreeViewWidth and GetSchedulerTreeViewWidth recompute
        /// layout on each SizeChanged.
        /// </summary>
        private double _hostSchedulerTreeViewGridWidth = 400d;
        private double _hostSchedulerTreeViewMachineNameGridWidth = 200; //dont remove 
        private double _hostTreeViewGridWidth = 400;
        private double _hostTreeViewMachineNameGridWidth = 200;        //dont remove 
        private Dictionary<string, object> videoChatobjectsdict = new Dictionary<string, object>();
        public bool IsEnableSuiteWebsocket = true;

        private NonUIDebounceDispatcher GetUserTypedebounceTimer = new NonUIDebounceDispatcher();
        private DebounceDispatcher SearchdebounceTimer = new DebounceDispatcher();
        private readonly object _lockObjectShowUI = new object();
        public List<Window> CloseWindowsAtAllPopupsClosedList = new List<Window>();
        public List<Window> IsAnyPopUpWindowDisplayingOwnerObjectList = new List<Window>();

        public bool IsPerformanceHostDeepIntegration = true;
        /// <summary>
        /// These are two separate pipe instances, one of them used for details, so the two flows do
        /// not share one object.
        /// </summary>
        public RPCAcessDetailsNotificationPipe RPCPipeWithPerformanceService = new RPCAcessDetailsNotificationPipe();
        public RPCAcessDetailsNotificationPipe RPCPipeWithPerformanceServiceForDetails = new RPCAcessDetailsNotificationPipe();

        private List<ConnectedViewerInfoClass> AllConnectedPerformanceViewersList = new List<ConnectedViewerInfoClass>();
        public string SendErrorReportPerformanceViewerPath = string.Empty;
        private Dictionary<String, PerformanceConnectionTimeInfo> _performanceConnectionTimeInfo = new Dictionary<string, PerformanceConnectionTimeInfo>();


        private Dictionary<string, bool> authboxValidated = new Dictionary<string, bool>();
        private Dictionary<string, string> authboxStatus = new Dictionary<string, string>();
        private Dictionary<string, object> authboxObjects = new Dictionary<string, object>();

        public bool IsPerformanceViewerDeepIntegration = true;

        /// <summary>
        /// The key pairs a string with a response kind, so one string can have a separate timer for
        /// each ResponseFromHostMessageTo. System.Threading.Timer callbacks run on thread-pool
        /// threads, and the concurrent dictionary lets those threads add or remove entries.
        /// </summary>
        public ConcurrentDictionary<Tuple<string, ResponseFromHostMessageTo>, System.Threading.Timer> ConnectionTimersDic = new ConcurrentDictionary<Tuple<string, ResponseFromHostMessageTo>, System.Threading.Timer>();

        /// <summary>
        /// Translates operation strings into response kinds, for example
        /// "scheduler_commandline_viewer" to SchedulerCommandLine. The default comparer is
        /// case-sensitive, so "Chat" would not match "chat".
        /// </summary>
        private Dictionary<string, ResponseFromHostMessageTo> HostStateOperationToResponseMap = new Dictionary<string, ResponseFromHostMessageTo>()
        {
            { "file_transfer" , ResponseFromHostMessageTo.FileTransfer },
            { "whiteboard" , ResponseFromHostMessageTo.WhiteBoard },
            { "chat" , ResponseFromHostMessageTo.Chat },
            { "scheduler_connection" , ResponseFromHostMessageTo.SchedulerConnection },
            { "scheduler_file_transfer" , ResponseFromHostMessageTo.SchedulerFileTransfer },
            { "scheduler_commandline_viewer" , ResponseFromHostMessageTo.SchedulerCommandLine },
            { "scheduler_video_chat" , ResponseFromHostMessageTo.SchedulerVideoChat }
        };

        public ConcurrentDictionary<string, SchedulerConnectionPool> SchedulerConnectionPoolDic = new ConcurrentDictionary<string, SchedulerConnectionPool>();

        /// <summary>
        /// Marked readonly so the object that is locked on can never be swapped while another
        /// thread holds it.
        /// </summary>
        public readonly object ReadAndWriteRPCFileLockObject = new object();

        #endregion

        /// <summary>
        /// Lazily creates the single window with double-checked locking. The outer null test skips
        /// the lock once the instance exists. The inner test stops a second construction when two
        /// threads both pass the first test before either one assigns. Because the constructor is
        /// private, code outside the class reaches the window only through this property.
        /// </summary>
        public static RemotePCMainUI GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectForMainUI)
                    {
                        if (instance == null)
                        {
                            instance = new RemotePCMainUI();
                        }
                    }
                }
                return instance;
            }
        }

        private RemotePCMainUI()
        {
            // RenderOptions.ProcessRenderMode applies to the whole process, so every WPF window it
            // opens renders in software from here on.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;
            // The DataContext is set before InitializeComponent so that the XAML bindings created
            // there resolve straight away against this window's own properties, such as
            // IsVirtualizingEnabled.
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the remote-access tree and returns true when the mapped list is empty.
        /// Expanding the top group on a first fill, scroll retention, the context-menu check and
        /// the notify-icon toggle all follow from that one mapping. The two dispatcher calls run
        /// synchronously and block this thread until they finish. When Application.Current is null
        /// they are skipped.
        /// </summary>
        private bool PopulateTreeView(bool isPreviousHostListEmpty = false, bool isFreshLoginUser = false)
        {
            bool isNoInfoData = false;

            Log.WriteLogFile($"MapComputersToGroups Start");

            // The ObservableCollection constructor copies the mapped items into a new collection,
            // and the tree update works on that copy.
            var mappedItems = new ObservableCollection<RemoteHostModel>(MappingElements.GetInstance.MapComputersToGroups(true, true));

            Log.WriteLogFile($"MapComputersToGroups End");

            isNoInfoData = mappedItems.Count == 0;

            // This is true only for a fresh login by a schedule-access user with zero hosts. A
            // single host, or a user without schedule access, makes it false.
            bool isNoInfoSchedulerData = isFreshLoginUser && IsScheduleAccessUser() && isNoInfoData;

            if (isPreviousHostListEmpty)
            {
                ExpandTopGroupItemInList(mappedItems);
            }

            RetainScrollViewAndUpdateTreeViewList(mappedItems, isNoInfoSchedulerData);

            Application.Current?.Dispatcher.Invoke(() =>
            {
                ClosingContextMenuCheckWithGroupInfo();
            });

            Application.Current?.Dispatcher.Invoke(() =>
            {
                ToggleNotifyIconVisibility();
            });

            Log.WriteLogFile($"PopulateTreeView End");

            return isNoInfoData;
        }

        /// <summary>
        /// Makes sure scheduler details are loaded before the scheduler tree is built. If a fetch
        /// task exists, the method waits for it and clears it. If there is none and the login is
        /// fresh, it starts one and waits. Otherwise it builds the tree from the data already
        /// present. If the task faulted, Wait throws an AggregateException, so
        /// GetSchedulerDetailsTask stays set and the tree is not rebuilt.
        /// </summary>
        private void PopulateSchedulerDetails(bool isPreviousHostListEmpty, bool isFreshLoginUser, bool isNoSchedulerDetails, bool isRemoteAccessEmptyList)
        {
            if (GetSchedulerDetailsTask != null)
            {
                if (!GetSchedulerDetailsTask.IsCompleted)
                {
                    GetSchedulerDetailsTask.Wait();
                }
                GetSchedulerDetailsTask = null;
            }
            else if (isFreshLoginUser)
            {
                // The next line reads GetSchedulerDetailsTask right after this call, so
                // StartGetSchedulerDetailsTask must leave it assigned.
                StartGetSchedulerDetailsTask();

                if (!GetSchedulerDetailsTask.IsCompleted)
                {
                    GetSchedulerDetailsTask.Wait();
                }
                GetSchedulerDetailsTask = null;
            }

            PopulateSchedulerTreeView(isPreviousHostListEmpty, isNoSchedulerDetails, isRemoteAccessEmptyList);
        }

        /// <summary>
        /// Rebuilds the scheduler tree and, when scheduler details exist, checks running scheduler
        /// connections on a separate thread so the caller does not wait for it. Unlike the host
        /// tree, the first item is expanded whatever its groupIndex.
        /// </summary>
        private void PopulateSchedulerTreeView(bool isPreviousHostListEmpty = false, bool isNoSchedulerDetails = false, bool isRemoteAccessEmptyList = false)
        {
            Log.WriteLogFile($"MapComputersToSchedulerGroups Start");

            var mappedItems = new ObservableCollection<RemoteHostModel>(SchedulerMappingElements.GetInstance.MapComputersToResourceSchedulerGroup(true, true));

            Log.WriteLogFile($"MapComputersToSchedulerGroups End");

            if (isPreviousHostListEmpty)
            {
                var item = mappedItems.FirstOrDefault();
                if (item != null)
                {
                    item.IsGroupExpanded = true;
                }
            }

            RetainSchedulerScrollViewAndUpdateTreeViewList(mappedItems, isRemoteAccessEmptyList);

            Application.Current?.Dispatcher.Invoke(() =>
            {
                ClosingContextMenuCheckWithGroupInfo();
            });

            if (!isNoSchedulerDetails)
            {
                System.Threading.Thread OperationThread = new System.Threading.Thread(() =>
                {
                    VerifyRunningSchedulerConnections();
                });
                // STA is the apartment WPF requires on any thread that creates windows or
                // controls. The thread is not marked as background, so it keeps the process alive
                // until it ends.
                OperationThread.SetApartmentState(System.Threading.ApartmentState.STA);
                OperationThread.Start();
            }
            else
            {
                Log.WriteLogFile("No closing sessions as schedule_hostdetails is null");
            }
        }



        /// <summary>
        /// Expands the first item whose groupIndex is negative. If no item has a negative
        /// groupIndex, nothing is expanded and the list is left as it is.
        /// </summary>
        private void ExpandTopGroupItemInList(ObservableCollection<RemoteHostModel> mappedItems)
        {
            var objModel = mappedItems.FirstOrDefault(x => x.groupIndex < 0);
            if (objModel != null)
            {
                objModel.IsGroupExpanded = true;
            }
        }

        /// <summary>
        /// Chooses the placeholder shown when a list is empty. Any non-empty search gives
        /// NoSearchResults, whatever the filter. With an empty search, a non-default filter gives
        /// NoComputersFilter. With the default filter, a User or SuperAdmin gets
        /// NoComputersAddedYetConfigure on the full suite and NoComputersAddedYet otherwise, and
        /// anyone else gets NoComputers. Every path assigns a value, so the starting NoUserControl
        /// is never returned.
        /// </summary>
        private UserControlTypes GetDisplayUserControlForEmptyList()
        {
            UserControlTypes userControlType = UserControlTypes.NoUserControl;

            var filter_obj_search = GetSearchPatternAndType();

            // IsNullOrEmpty treats a search of only spaces as non-empty, so it leads to
            // NoSearchResults.
            if (string.IsNullOrEmpty(filter_obj_search.search))
            {
                //If search is empty
                //Filtered By

                if (filter_obj_search.filter == ComputerFilter.Default)
                {
                    if (ObjUt.User == true || ObjUt.SuperAdmin == true)
                    {
                        if (IsFullSuite())
                        {
                            userControlType = UserControlTypes.NoComputersAddedYetConfigure;
                        }
                        else
                        {
                            userControlType = UserControlTypes.NoComputersAddedYet;
                        }
                    }
                    else
                    {
                        userControlType = UserControlTypes.NoComputers;
                    }
                }
                else
                {
                    userControlType = UserControlTypes.NoComputersFilter;
                }
            }
            else
            {
                //If search is not empty List all with search
                userControlType = UserControlTypes.NoSearchResults;
            }

            return userControlType;
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first match. Given a Border whose children are a Grid holding a ScrollViewer and then a
        /// second ScrollViewer, a search for ScrollViewer returns the one inside the Grid. The
        /// starting object itself is never tested, and any exception during the walk ends the
        /// search with null.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Builds one scheduler row for each entry in scheduleHostDetails, in that order, by
        /// matching machine_id to MachineID. Entries with no match, or with a Mac host, add
        /// nothing. Two entries with the same machine_id give two rows with their own uids.
        /// ResourceSchedulerUid joins the two ids, so resource "r1" and scheduler "s9" give
        /// "r1_s9".
        /// </summary>
        public List<RemoteHostModel> GetSchedulerCompleteHost(List<RemoteHostModel> schCompleteList, List<SchedulerHostDetailJson> scheduleHostDetails)
        {
            List<RemoteHostModel> completeList = new List<RemoteHostModel>();

            foreach (var schedulerItem in scheduleHostDetails)
            {
                var item = schCompleteList.FirstOrDefault(x => x.MachineID == schedulerItem.machine_id);

                if (item != null && item.HostOS != (int)CalvaBexSchedulerPerformance.OSTypes.Mac) // Mac- Temporarily disabled for scheduler operations
                {
                    // The scheduler fields are set on the object that DeepCopy returns, not on the
                    // item found in schCompleteList.
                    var schedulerModelItem = item.DeepCopy();
                    schedulerModelItem.SchedulerUid = schedulerItem.scheduler_uid;
                    schedulerModelItem.ResourceUid = schedulerItem.resource_uid;
                    schedulerModelItem.IsSchedulerItem = true;
                    schedulerModelItem.ResourceSchedulerUid = schedulerModelItem.ResourceUid + "_" + schedulerModelItem.SchedulerUid;

                    completeList.Add(schedulerModelItem);
                }
            }
            return completeList;
        }

        /// <summary>
        /// On the dispatcher, refreshes the description in an open Comments pane from
        /// CompleteHostList. When ObjUt.User is false the host is matched by MachineID only; when
        /// it is true, UserName must match as well. If no host matches, the pane is left as it is.
        /// </summary>
        private void UpdateDescriptionIfCommentWindowOpen()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        object OpenedWindowObj = LoadDynamicUserControl.Content;

                        if (OpenedWindowObj is Comments)
                        {
                            // The pane stays shown in the content area, so it is updated in
                            // place and not disposed here.
                            Comments objcom = (Comments)OpenedWindowObj;
                            {
                                if (objcom != null)
                                {
                                    var objModel = CompleteHostList?.FirstOrDefault(x => x.MachineID == objcom.hostDetails.MachineID && (ObjUt.User == false || x.UserName == objcom.hostDetails.UserName));

                                    if (objModel != null)
                                    {
                                        //Auto Update description if changed by superadmin
                                        objcom.AutoUpdateDescription(objModel);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile($"E UpdateDescriptionIfCommentWindowOpen : {ex.ToString()}");
                }
            });
        }

        /// <summary>
        /// Carries over only the in-progress messages (connecting, authenticating and waiting for
        /// the remote user) from the current CompleteHostList onto the matching hosts in the new
        /// list. Any other message is not copied. The comparison is against localized resource
        /// strings, so both sides must come from the same UI language.
        /// </summary>
        private void RetainDisplayMessages(ref List<RemoteHostModel> completeList)
        {
            try
            {
                if (CompleteHostList != null)
                {
                    var visibleMessageList = CompleteHostList.Where(x => !string.IsNullOrEmpty(x.DisplayMessage)).ToList();

                    foreach (var hostDisplayMsgitem in visibleMessageList)
                    {
                        var item = completeList.FirstOrDefault(x => x.MachineID == hostDisplayMsgitem.MachineID && (ObjUt.User == false || x.UserName == hostDisplayMsgitem.UserName));

                        if (item != null)
                        {
                            // Retain connecting status
                            if (hostDisplayMsgitem.DisplayMessage == Properties.strings.String_ConnectingInProgress
                                || hostDisplayMsgitem.DisplayMessage == Properties.strings.String_Authenticating
                                || hostDisplayMsgitem.DisplayMessage == Properties.strings.String_WaitRemoteUser)
                            {
                                PopulateDisplayMsgForHost(
                                    item,
                                    hostDisplayMsgitem.DisplayMessage,
                                    true, false, false, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E ListUpdate @ RetainDisplayMessages : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Applies one broker change message. Only the first parsed host is passed on, and only if
        /// it has a HostName. For scheduler hosts, a non-empty details list sends the whole list
        /// with its details to UpdateListForMachinesAddedIncrementalRefreshScheduler; otherwise
        /// only the first host goes to ProcessIncrementalSchedulerHostChange. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void ExecuteIncrementalRefresh(string brokerResponseJson)
        {
            try
            {
                var objHostDetailsJsondata = PopulateListItems.GetInstance.GetHostDetailsJsonData(brokerResponseJson, false);

                if (objHostDetailsJsondata != null)
                {
                    List<RemoteHostModel> newHost_CompleteHostList = new List<RemoteHostModel>();
                    List<RemoteHostModel> newScheduler_CompleteHostList = new List<RemoteHostModel>();
                    List<SchedulerHostDetailJson> schedulerhostDetails = new List<SchedulerHostDetailJson>();

                    bool isSchedulerAvailable = false;
                    PopulateListItems.GetInstance.PopulateCompleteHostListFromJson(objHostDetailsJsondata, ref newHost_CompleteHostList, ref newScheduler_CompleteHostList, ref schedulerhostDetails, false, ref isSchedulerAvailable);


                    if (newHost_CompleteHostList.Count > 0)
                    {
                        var newmachine = newHost_CompleteHostList[0];

                        if (newmachine != null && !string.IsNullOrEmpty(newmachine.HostName))
                        {
                            Incremental.GetInstance.ProcessIncrementalHostChange(newmachine);
                        }
                    }

                    if (newScheduler_CompleteHostList.Count > 0)
                    {
                        if (schedulerhostDetails != null && schedulerhostDetails.Count > 0)
                        {
                            SchedulerIncremental.GetInstance.UpdateListForMachinesAddedIncrementalRefreshScheduler(newScheduler_CompleteHostList, schedulerhostDetails);
                        }
                        else
                        {
                            var newmachine = newScheduler_CompleteHostList[0];

                            if (newmachine != null && !string.IsNullOrEmpty(newmachine.HostName))
                            {
                                SchedulerIncremental.GetInstance.ProcessIncrementalSchedulerHostChange(newmachine);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ ListUpdate ExecuteIncrementalRefresh [{ex.ToString()}]");
            }
        }
        #region Control Events

        /// <summary>
        /// Runs once the window is loaded. All the steps share one try block, so a failure in any
        /// step skips the rest; for example, an error while applying the theme leaves the window
        /// handle unwritten.
        /// </summary>
        private void MainUI_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Main Window Loaded");

                this.DataContext = this;

                Log.WriteLogFile("Main Window Data Context Assigned");

                UpdateVersionLabelAndLogo();

                CheckForDualConnectButton();

                string selectedTheme = ConfigurationIniFile.GetInstance.Read("CurrentTheme", "General Settings");
                // The theme is applied to Application.Current.MainWindow, which may be a different
                // window from this one.
                SetThemeToTitleBar(System.Windows.Application.Current.MainWindow, selectedTheme);

                // The handle is non-zero by the time Loaded fires, and IntPtr.ToString writes it
                // to the ini file as a decimal string.
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                ConfigurationIniFile.GetInstance.Write("CompactUIHandle", hwnd.ToString(),"General Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the version label from the ini file, for example "v 7.0.1 (Viewer)" in viewer-only
        /// mode and "v 7.0.1" otherwise. For RemoteDesktop the logo is 200 wide and the label is
        /// indented 40 from the left and pulled up 20 by its negative top margin.
        /// </summary>
        private void UpdateVersionLabelAndLogo()
        {
            try
            {
                string updatedVersion = ConfigurationIniFile.GetInstance.Read(SetupProductTypeMapping.GetInstance.GetIniKeyName(IniKeyEnum.VersionNumberBelowLogo), "General Settings");

                if (IsViewerOnly())
                {
                    VersionLabel.Content = $"v {updatedVersion} (Viewer)";
                }
                else
                {
                    VersionLabel.Content = $"v {updatedVersion}";
                }

                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    this.svgRPCLogo.Width = 200;
                    this.VersionLabel.Margin = new Thickness(40, -20, 0, 0);
                }
            }

            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ UpdateLogoAndVersionLabel : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Preview events tunnel down from the window, so any open context menu closes before a
        /// child element handles the new right-click.
        /// </summary>
        private void MainUI_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CloseContextMenu();
        }

        /// <summary>
        /// The ini value must be exactly "true"; the comparison is case-sensitive, so "True" does
        /// not trigger a refresh. Marking the key as handled stops F5 from reaching other controls.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //F5 Button Usage: the list's refresh, so only while signed in (the loaders' test)
            if (e.Key == Key.F5 && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                RefreshList();
                e.Handled = true;
            }
        }

        /// <summary>
        /// SizeChanged also fires on the first layout pass, so both tree widths and the centre grid
        /// style are set once even if the user never resizes. The widths are computed before the
        /// style is updated.
        /// </summary>
        private void brdMainUI_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                GetTreeViewWidth();
                GetSchedulerTreeViewWidth();
                UpdateStyleForTreeViewCenterGrid();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ brdMainUI_SizeChanged : " + ex.ToString());
            }
        }
        #endregion
    }
}
