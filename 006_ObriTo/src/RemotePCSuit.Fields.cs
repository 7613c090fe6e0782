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
        private Thread AccessTokenCheckThread;
        private Thread AccountCanceledEventThread;
        private Thread AccountStatusChangeEventThread;
        private Thread AccountSuspendedEventThread;
        private Thread AddGroupEventThread;
        private Thread AutoRefreshThread;
        private Thread BHSThread;
        private Thread BackupActivateEventThread;
        private Thread CPUMonitorThread;
        private Thread CallGroupApiThread;
        private Thread CallUserTypeApiThread;
        private Thread ChangePersonalKeyEventThread;
        private Thread CodecConnectionThread;
        private Thread CodecPnoThread;
        private Thread CodecUpdateValuesAgain;
        private Thread CommentsEventThread;
        private Thread DPThread;
        private Thread DeleteGroupEventThread;
        private Thread DequeueThread;
        private Thread DisableWindowsLoginThread;
        private Thread EnableWindowsLoginThread;
        private Thread EndInstantSessionReceiveEventthread;
        private Thread EndSessionReceiveEventthread;
        private Thread FetchCodecProxyPnoThread;
        private Thread GroupAPICallAfterNetworkRestoredThread;
        private Thread GroupUpdateRefreshThread;
        private Thread LogoutEventThread;
        private Thread LogoutIPBlockEventThread;
        private Thread MACFilevaultErrorThread;
        private Thread NetworkThread;
        private Thread PasswordChangeEventThread;
        private Thread PolicyThread;
        private Thread PrinterInstallThread;
        private Thread RemoveBackupAgentEventthread;
        private Thread RemoveEmailEventthread;
        private Thread RemoveHostFromViewerEventthread;
        private Thread RemoveHostReceiveEventthread;
        private Thread RenameEmailEventthread;
        private Thread RenameGroupEventThread;
        private Thread RenameReceiveEventthread;
        private Thread RestoreWallpaperThread;
        private Thread SSOChangeEventThread;
        private Thread SendMessageToHostEventthread;
        private Thread ShortCutServerThread;
        private Thread ShortcutThread;
        private Thread ShowFileVaultErrorThread;
        private Thread SuitePingThread;
        private Thread SuiteWebsocketForRefreshThread;
        private Thread UPSCThread;
        private Thread UPSThread;
        private Thread UpgradeInfoEventThread;
        private Thread UserTypeThread;
        private Thread ViewerAutoRefreshThread;
        private Thread ViewerIncAutoRefreshThread;
        private Thread WaitForOTPErrorReportThread;
        private Thread WaitForRPCVideoChatFromHostEventthread;
        private Thread WaitForRemoveHostBroadCastEventThread;
        private Thread WaitForRemoveHostFromServiceEventthread;
        private Thread WaitforRebootEventThread;
        private Thread WaitforRemoteRebootEventThread;
        private Thread WhiteListedIPThread;
        private Thread WinAutoLoginUIThread;
        private Thread loginthread;
        private Thread m_accMonitorThread;
        private Thread m_accountStatus;
        private Thread m_credentialMonitorThread;
        private Thread m_serviceStart;
        private Thread m_serviceStop;
        private Thread m_websocketRefreshThread;

        private bool AutoCloseInstant;
        private bool AutoCloseunattendedDisable;
        private bool CanMoveComputers;
        private bool DisableContextMenu;
        private bool FirstTimeLogin;
        private bool IgnoreAutoRefresh;
        private bool Intellisense;
        private bool IsComputerLoadingVisibile;
        private bool IsFetchHostListCalled;
        private bool IsFreshLogin;
        private bool IsListItemClicked;
        private bool IsSendErrorReportPerformanceViewerSuccess;
        private bool Istimevalid;
        private bool Logout_AlwaysON_Disable;
        private bool MouseEnterForSessionID;
        private bool MouseEnterForUsername;
        private bool NoHostForUser;
        private bool OnlineGridExpanded;
        private bool OverRide_AlwayaON_Disable;
        private bool PreferenceLoading;
        private DispatcherTimer ScreenshotNCloseTimer;
        private bool ToastPopUpAlreadyDisplayed;
        private bool ViewerLoggedIn;
        private bool _IsDragging;
        private bool bAccountSwitch;
        private bool bAutoLogin;
        private bool bConnectClick;
        private bool bExitFromTray;
        private bool bFreshLogin;
        private bool bGroupApiSuccess;
        private bool bHostlist_contextmenu_Opened;
        private bool bLeftCntrol;
        private bool bNetWorkRestarted;
        private bool bPopupOpned;
        private bool bRefreshButtonClick;
        private bool bSSOLogin;
        private bool bUserSettingsChanged;
        private bool balloonVisFlagHelp1;
        private bool balloonVisFlagHelp2;
        private bool bidirectionalSliderCursor;
        private bool exitFromTray;
        private bool focusKeyDownUsername;
        private bool focusKeydown;
        private bool isAdminAuthBackgroundWorkerCreated;
        private bool isContextMenuOpened;
        private bool isInstanceActive;
        private bool isSearch;
        private bool loginClicked;
        private bool m_isDisableActive;
        private bool m_isUAccessSetup;
        private bool m_onError;
        private bool mouseclickdownSessionID;
        private bool mouseclickdownUsername;
        private bool noInternet;
        private bool setupUnattendedClick;
        private bool updatingConnectionStatus;

        private Action<string, string, string> updateCon;
        private CancellationToken CodecCancellationToken;
        private Dictionary<string, int> ViewerProcessIdForHostsDictionary = new Dictionary<string, int>();
        private DispatcherTimer timerHostClose;
        private GroupListDataModel lastHeldItem;
        private Queue<string> ChangeListQueue = new Queue<string>();
        private Window DownloadCompleted;
        private Window NotificationforScreenshot;
        private bool bInternet = true;
        private bool bSelfCompterOnline;
        private bool bSelfComputerInsession;
        private const int SPI_SETDESKWALLPAPER = 0x0014;
        private const int VER_SUITE_BLADE = 0x00000400;
        private const string Blue = "#2f8ee5";
        private const string Green = "#35ac19";
        private const string RTC = "#35ac19";
        private const string Red = "#f65a5a";
        private int Counter;
        private int WinOrMac;
        private static Guid GUID_SLEEP_AFTER = new Guid("29F6C1DB-86DA-48C5-9FDB-F2B67B1F44DA");
        private static Guid GUID_SLEEP_SUBGROUP = new Guid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20");
        private static ManagementScope oManagementScope;
        private static object textlockFunction = new object();
        public event EventHandler PartnerUpgradeForHost;
        public event EventHandler PartnerUpgradeMessage;
        public static Dictionary<string, WhiteBoardToolbar> ViewerWhiteboardToolbarThreadDict = new Dictionary<string, WhiteBoardToolbar>();
        public static Dictionary<string, int> instantSessionIds = new Dictionary<string, int>();
        public static Dictionary<string, string> OnlineHoststryingConnection = new Dictionary<string, string>();
        public static string Searchtext = string.Empty;

        private object GroupApiInternetlockFunction = new object();
        private object _ConnectlockObject = new object();
        private object _grouplockObject = new object();
        private object _lockComputerLoadingObject = new object();
        private object _lockM2Object = new object();
        private object lockStartLogin = new object();

        private DispatcherTimer ErrorTimer;
        private DispatcherTimer FreeTrialBannerTimer;
        private DispatcherTimer GroupMoveMessageTimer;
        private DispatcherTimer KeyDesribe;
        private DispatcherTimer NotificationCloseTimer;
        private DispatcherTimer PerformanceViewerTimer;
        private DispatcherTimer RestartWebSocketTimer;
        private DispatcherTimer timerHelp1;
        private DispatcherTimer timerViewerClose;

        private string PRINTERNAME = string.Empty;
        private string Pipe_HostDesc = string.Empty;
        private string _lastExpandGroupName = string.Empty;
        private string m_instHostDesc = string.Empty;
        private string m_instHostkey = string.Empty;
        private string m_instMachineID = string.Empty;
        private string m_instPassword = string.Empty;
        private string m_instUsername = string.Empty;

        private RPCWebSocketClient rpcSocketForAttended;
        private RPCWebSocketClient webSockForHostList;
        private RPCWebSocketClient webSockForInstant;

        private int RetryCounter;
        private int RetryCounterForPerformanceViewer;
        private int lastSliderValue;

        private double leftprev;
        private double topprev;
        private double windowActualWidth;

        private Visibility _showInsessionLV;
        private Visibility _showOfflineLV;
        private Visibility _showOnlineLV;

        private GroupListDataModel ContextMenuClickedGroup;
        private GroupListDataModel ContextMenuClickedItem;

        private HelpWindow BalloonDown;
        private HelpWindow BalloonUp;

        private byte[] beginIP;
        private byte[] endIP;

        private Point _startPoint;
        private Point location;

        private DateTime _time1;
        private DateTime _time2;

        private NotifyIcon notifyIcon;

        private ToastPopUp_New BallonPopUp;

        private UpgradeBox upgradeBox;

        private InternetErrorWindow IEW;

        private StickyNote stickyNote;

        private AdminAuthBox authbox;

        private RPC_Components.RPCViewer m_rpcViewer;

        private ProxySettings prs;

        private Notification.RemoteUpdate NotificationForWOl;

        private RPCMessageBox msgbx;

        private string[] ViewernamesArray;

        private ChangeSleepSettings CSSWindow;

        private Task CodecConnectionTask;

        private VideoChat objvideoChat;

        private BackgroundWorker authboxBackgroundWorker;

        private CancellationTokenSource CodecCancellationTokenSource;

        private ProcessStartInfo psi;

        private MultipleMonitorMsg MonitorMsg;

        private Random m_randomGenerator = new Random();

        private PartnerUpgrade RemotePartnerUpgrade;

        private Server serverHandler;

        private System.Threading.Timer timer;

        private Inviteuser Inuser;

        private Process proc;
    }
}
