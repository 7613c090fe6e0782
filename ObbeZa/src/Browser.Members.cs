using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ObriTo;
using WebSocketClient;
using WebSocketClient_Con2;

namespace ObbeZa
{
    /// <summary>
    /// The members of the file-transfer window that its pieces use and that no piece defined: the
    /// constructor and start, the state fields, and the methods written from their callers.
    /// </summary>
    public partial class Browser
    {
        public event PropertyChangedEventHandler PropertyChanged;

        // Build version of the host's viewer protocol that VER_SUITE_SINGLEUSERTS-sized name buffers use.
        private const int VER_SUITE_SINGLEUSERTS = 0x100;

        // Direction of the running transfer.
        public static bool ViewerToHost;
        public static bool HostToViewer;
        /// <summary>Host OS code as the host reports it on connect (7 marks a host that acks each transfer).</summary>
        public static int RPC_FT_H_OSTYPE;

        // Connections to the host.
        public Socket LANAcceptedSocket;
        public Socket LANServerSocket;
        public Socket LANSecondSocket;
        public RPCWebSocketClient webSock;
        public RPCWebSocketClient newWebSockBroker;
        public RPCWebSocketClient_Con2 webSock2;
        public PipeClient ClientPipe = new PipeClient();
        private AsyncCallback aCallback1;
        private int LanPort;
        private System.Threading.Timer LanTimeoutTimer;
        private readonly object _lockWebsockStringSendObject = new object();
        public string OwnerTopicID = string.Empty;
        // The proxy (URI, user, password) WebsockBrokerForRemotePrinting reads for the broker; the data
        // websockets go through the same.
        private string[] webSockProxy = { string.Empty, string.Empty, string.Empty };
        private string hostos = string.Empty;
        private int proxyretrycount;
        private int iRPCVersionNo;
        public bool Connectionestablished;
        private bool IsLanConnSuccess, IsLanSecondConnSucess, IsWSConnSuccess, LANFailed, WSFailed, IsHostLogOffState;
        private bool IsFirstConnectionShiftToSuiteFT, IsStartSession;
        public bool Flag_NeedWebSock2;
        public bool startresumefunctionality = true;

        // Threads.
        public Thread SuiteReconnectionThread;
        private Thread HostToViewerThread, ViewerTohostThread, SecondConnForLan, SendUDPLocalPairInfoThread, WebSockKeepAliveThread, LanListenerThread;

        // Transfer state.
        private CFileTransfer ft;
        private CArchiveList m_InputList = new CArchiveList();
        private Stopwatch stopwatch = new Stopwatch();
        public long TotalBackupSetSize;
        public long TotalBackupFileCount;
        private List<KeyValuePair<string, long>> H2VBackupList = new List<KeyValuePair<string, long>>();
        private Dictionary<string, bool> ExistingItemDictionary = new Dictionary<string, bool>();
        private Dictionary<string, long> FileSizeArray = new Dictionary<string, long>();
        private Dictionary<string, bool> skipFileListH2V = new Dictionary<string, bool>();
        private string strH2VResumeFilePath = string.Empty, strH2VResumeFilePath_Con2 = string.Empty;
        public bool bOverrideCancelled;
        public bool isRemAllChkdForOvrride, isRemAllChkdForSkip, remDlgResultForOvrride, remDlgResultForskip;
        public bool isRemAllChkdForOvrride_VTH, isRemAllChkdForSkip_VTH, remDlgResultForOvrride_VTH, remDlgResultForskip_VTH;
        private bool Isprogressbaropen, waitBeforeClose;
        private DispatcherTimer backupTimer, printTimer;
        private IniFile settingsIni = new IniFile("RPCSettings.ini");

        // Printing.
        private System.Drawing.Image objPrintImage;
        private System.Drawing.Imaging.FrameDimension objDimension;
        private int intPage;

        // The two panes.
        public ObservableCollection<FolderItem> LeftFolderList = new ObservableCollection<FolderItem>();
        public ObservableCollection<FolderItem> RightFolderList = new ObservableCollection<FolderItem>();
        public ObservableCollection<FolderItem> RemoteDropDownList = new ObservableCollection<FolderItem>();
        private Dictionary<string, string> RemoteDropDownDict = new Dictionary<string, string>();
        private Dictionary<string, bool> RemoteDropDownDrivesDict = new Dictionary<string, bool>();
        private Dictionary<string, string> localDropDownDict = new Dictionary<string, string>();
        private Dictionary<string, List<string>> RightListingCache = new Dictionary<string, List<string>>();
        private Stack<string> PreviousRemoteFolderPaths = new Stack<string>();
        private string sPreviousRemoteQueuePath = string.Empty, previouspath = string.Empty, RemotefolderNewName = string.Empty;
        // The local pane's Back history, kept as the remote one is.
        private Stack<string> PreviousLocalFolderPaths = new Stack<string>();
        private string sPreviousLocalQueuePath = string.Empty;
        private FolderItem LeftCurrentContextItem, RightCurrentContextItem;
        private int m_iLeftListIndex = -1, m_iRightListIndex = -1;
        private bool m_bIsDragSingle;
        private double previousleftColumnWidth;
        private bool IsCtlPressed, IsRightClickOnheader, IsPathChangedFromDropDown, IsRemoteNotInRoot, bRemoteHeaderChangeFromListing;
        private bool LeftEdit, RightEdit, RightCurrentCellEditMode, IsFolderAndFileInEditMode, IsManualKeyBoardFocus, IsRenameCallMultipletime;
        private bool _isFolderInRename, _isRightFolderBusy, anyWhereClick, isEnterpressed, rightRemoteRename;

        private string itemsCountMessage = string.Empty;
        /// <summary>"n Folders, m Files" of the local pane, shown under it.</summary>
        public string ItemsCountMessage
        {
            get { return itemsCountMessage; }
            set { itemsCountMessage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemsCountMessage")); }
        }

        /// <summary>The error body of the transfer-log web API (JSON).</summary>
        public class RootObject
        {
            public List<Error> errors { get; set; }
        }

        public class Error
        {
            public string description { get; set; }
        }

        public Browser()
        {
            InitializeComponent();
            LeftFolderListing.ItemsSource = LeftFolderList;
            RightFolderListing.ItemsSource = RightFolderList;
            RightHeader.ItemsSource = RemoteDropDownList;
            backupTimer = new DispatcherTimer();
        }
    }
}
