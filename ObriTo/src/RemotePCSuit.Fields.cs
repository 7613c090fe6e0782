using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WebSocketClient;

namespace ObriTo
{
    /// <summary>
    /// The window's fields that its pieces use and no piece declares: the listener threads, flags, timers,
    /// child windows and locks.
    /// </summary>
    public partial class RemotePCSuit
    {
        internal Thread AccessTokenCheckThread;
        internal Thread AccountCanceledEventThread;
        internal Thread AccountStatusChangeEventThread;
        internal Thread AccountSuspendedEventThread;
        internal Thread AddGroupEventThread;
        internal Thread AutoRefreshThread;
        internal Thread BHSThread;
        internal Thread BackupActivateEventThread;
        internal Thread CPUMonitorThread;
        internal Thread CallGroupApiThread;
        internal Thread CallUserTypeApiThread;
        internal Thread ChangePersonalKeyEventThread;
        internal Thread CodecConnectionThread;
        internal Thread CodecPnoThread;
        internal Thread CodecUpdateValuesAgain;
        internal Thread CommentsEventThread;
        internal Thread DPThread;
        internal Thread DeleteGroupEventThread;
        internal Thread DequeueThread;
        internal Thread DisableWindowsLoginThread;
        internal Thread EnableWindowsLoginThread;
        internal Thread EndInstantSessionReceiveEventthread;
        internal Thread EndSessionReceiveEventthread;
        internal Thread FetchCodecProxyPnoThread;
        internal Thread GroupAPICallAfterNetworkRestoredThread;
        internal Thread GroupUpdateRefreshThread;
        internal Thread LogoutEventThread;
        internal Thread LogoutIPBlockEventThread;
        internal Thread MACFilevaultErrorThread;
        internal Thread NetworkThread;
        internal Thread PasswordChangeEventThread;
        internal Thread PolicyThread;
        internal Thread PrinterInstallThread;
        internal Thread RemoveBackupAgentEventthread;
        internal Thread RemoveEmailEventthread;
        internal Thread RemoveHostFromViewerEventthread;
        internal Thread RemoveHostReceiveEventthread;
        internal Thread RenameEmailEventthread;
        internal Thread RenameGroupEventThread;
        internal Thread RenameReceiveEventthread;
        internal Thread RestoreWallpaperThread;
        internal Thread SSOChangeEventThread;
        internal Thread SendMessageToHostEventthread;
        internal Thread ShortCutServerThread;
        internal Thread ShortcutThread;
        internal Thread ShowFileVaultErrorThread;
        internal Thread SuitePingThread;
        internal Thread SuiteWebsocketForRefreshThread;
        internal Thread UPSCThread;
        internal Thread UPSThread;
        internal Thread UpgradeInfoEventThread;
        internal Thread UserTypeThread;
        internal Thread ViewerAutoRefreshThread;
        internal Thread ViewerIncAutoRefreshThread;
        internal Thread WaitForOTPErrorReportThread;
        internal Thread WaitForRPCVideoChatFromHostEventthread;
        internal Thread WaitForRemoveHostBroadCastEventThread;
        internal Thread WaitForRemoveHostFromServiceEventthread;
        internal Thread WaitforRebootEventThread;
        internal Thread WaitforRemoteRebootEventThread;
        internal Thread WhiteListedIPThread;
        internal Thread WinAutoLoginUIThread;
        internal Thread loginthread;
        internal Thread m_accMonitorThread;
        internal Thread m_accountStatus;
        internal Thread m_credentialMonitorThread;
        internal Thread m_serviceStart;
        internal Thread m_serviceStop;
        internal Thread m_websocketRefreshThread;

        internal bool AutoCloseInstant;
        internal bool AutoCloseunattendedDisable;
        internal bool CanMoveComputers;
        internal bool DisableContextMenu;
        internal bool FirstTimeLogin;
        internal bool IgnoreAutoRefresh;
        internal bool Intellisense;
        internal bool IsComputerLoadingVisibile;
        internal bool IsFetchHostListCalled;
        internal bool IsFreshLogin;
        internal bool IsListItemClicked;
        internal bool IsSendErrorReportPerformanceViewerSuccess;
        internal bool Istimevalid;
        internal bool Logout_AlwaysON_Disable;
        internal bool MouseEnterForSessionID;
        internal bool MouseEnterForUsername;
        internal bool NoHostForUser;
        internal bool OnlineGridExpanded;
        internal bool OverRide_AlwayaON_Disable;
        internal bool PreferenceLoading;
        internal DispatcherTimer ScreenshotNCloseTimer;
        internal bool ToastPopUpAlreadyDisplayed;
        internal bool ViewerLoggedIn;
        internal bool _IsDragging;
        internal bool bAccountSwitch;
        internal bool bAutoLogin;
        internal bool bConnectClick;
        internal bool bExitFromTray;
        internal bool bFreshLogin;
        internal bool bGroupApiSuccess;
        internal bool bHostlist_contextmenu_Opened;
        internal bool bLeftCntrol;
        internal bool bNetWorkRestarted;
        internal bool bPopupOpned;
        internal bool bRefreshButtonClick;
        internal bool bSSOLogin;
        internal bool bUserSettingsChanged;
        internal bool balloonVisFlagHelp1;
        internal bool balloonVisFlagHelp2;
        internal bool bidirectionalSliderCursor;
        internal bool exitFromTray;
        internal bool focusKeyDownUsername;
        internal bool focusKeydown;
        internal bool isAdminAuthBackgroundWorkerCreated;
        internal bool isContextMenuOpened;
        internal bool isInstanceActive;
        internal bool isSearch;
        internal bool loginClicked;
        internal bool m_isDisableActive;
        internal bool m_isUAccessSetup;
        internal bool m_onError;
        internal bool mouseclickdownSessionID;
        internal bool mouseclickdownUsername;
        internal bool noInternet;
        internal bool setupUnattendedClick;
        internal bool updatingConnectionStatus;

        internal Action<string, string, string> updateCon;
        internal CancellationToken CodecCancellationToken;
        internal Dictionary<string, int> ViewerProcessIdForHostsDictionary = new Dictionary<string, int>();
        internal DispatcherTimer timerHostClose;
        internal GroupListDataModel lastHeldItem;
        internal Queue<string> ChangeListQueue = new Queue<string>();
        internal HashSet<string> ShortcutCancelListeners = new HashSet<string>();
        internal Window DownloadCompleted;
        internal Window NotificationforScreenshot;
        internal bool bInternet = true;
        internal bool bSelfCompterOnline;
        internal bool bSelfComputerInsession;
        internal const int SPI_SETDESKWALLPAPER = 0x0014;
        internal const int VER_SUITE_BLADE = 0x00000400;
        internal const string Blue = "#2f8ee5";
        internal const string Green = "#35ac19";
        internal const string RTC = "#35ac19";
        internal const string Red = "#f65a5a";
        internal int Counter;
        internal int WinOrMac;
        internal static Guid GUID_SLEEP_AFTER = new Guid("29F6C1DB-86DA-48C5-9FDB-F2B67B1F44DA");
        internal static Guid GUID_SLEEP_SUBGROUP = new Guid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20");
        internal static ManagementScope oManagementScope;
        internal static object textlockFunction = new object();
        public event EventHandler PartnerUpgradeForHost;
        public event EventHandler PartnerUpgradeMessage;
        public static Dictionary<string, WhiteBoardToolbar> ViewerWhiteboardToolbarThreadDict { get { return WhiteBoardToolbar.ViewerWhiteboardToolbarThreadDict; } }
        public static Dictionary<string, int> instantSessionIds = new Dictionary<string, int>();
        public static Dictionary<string, string> OnlineHoststryingConnection = new Dictionary<string, string>();
        public static string Searchtext = string.Empty;

        internal object GroupApiInternetlockFunction = new object();
        internal object _ConnectlockObject = new object();
        internal object _grouplockObject = new object();
        internal object _lockComputerLoadingObject = new object();
        internal object _lockM2Object = new object();
        internal object lockStartLogin = new object();

        internal DispatcherTimer ErrorTimer;
        internal DispatcherTimer FreeTrialBannerTimer;
        internal DispatcherTimer GroupMoveMessageTimer;
        internal DispatcherTimer KeyDesribe;
        internal DispatcherTimer NotificationCloseTimer;
        internal DispatcherTimer PerformanceViewerTimer;
        internal DispatcherTimer RestartWebSocketTimer;
        internal DispatcherTimer timerHelp1;
        internal DispatcherTimer timerViewerClose;

        internal string PRINTERNAME = string.Empty;
        internal string Pipe_HostDesc = string.Empty;
        internal string _lastExpandGroupName = string.Empty;
        internal string m_instHostDesc = string.Empty;
        internal string m_instHostkey = string.Empty;
        internal string m_instMachineID = string.Empty;
        internal string m_instPassword = string.Empty;
        internal string m_instUsername = string.Empty;

        internal RPCWebSocketClient rpcSocketForAttended;
        internal RPCWebSocketClient webSockForHostList;
        internal RPCWebSocketClient webSockForInstant;

        internal int RetryCounter;
        internal int RetryCounterForPerformanceViewer;
        internal int lastSliderValue;

        internal double leftprev;
        internal double topprev;
        internal double windowActualWidth;

        internal Visibility _showInsessionLV;
        internal Visibility _showOfflineLV;
        internal Visibility _showOnlineLV;

        internal GroupListDataModel ContextMenuClickedGroup;
        internal GroupListDataModel ContextMenuClickedItem;

        internal HelpWindow BalloonDown;
        internal HelpWindow BalloonUp;

        internal byte[] beginIP;
        internal byte[] endIP;

        internal Point _startPoint;
        internal Point location;

        internal DateTime _time1;
        internal DateTime _time2;

        internal NotifyIcon notifyIcon;

        internal ToastPopUp_New BallonPopUp;

        internal UpgradeBox upgradeBox;

        internal InternetErrorWindow IEW;

        internal StickyNote stickyNote;

        internal AdminAuthBox authbox;

        internal RPC_Components.RPCViewer m_rpcViewer;

        internal ProxySettings prs;

        internal Notification.RemoteUpdate NotificationForWOl;

        internal RPCMessageBox msgbx;

        internal string[] ViewernamesArray;

        internal ChangeSleepSettings CSSWindow;

        internal Task CodecConnectionTask;

        internal VideoChat objvideoChat;

        internal BackgroundWorker authboxBackgroundWorker;

        internal CancellationTokenSource CodecCancellationTokenSource;

        internal ProcessStartInfo psi;

        internal MultipleMonitorMsg MonitorMsg;

        internal Random m_randomGenerator = new Random();

        internal PartnerUpgrade RemotePartnerUpgrade;

        internal Server serverHandler;

        internal System.Threading.Timer timer;

        internal Inviteuser Inuser;

        internal Process proc;
    }
}
