/*
 * Sets up the main window: field initialisers create the INI readers, host lists and debounce
 * dispatchers before the constructor body runs. The constructor sets process-wide rendering, TLS
 * and certificate-validation options, loads the XAML, and chooses the login or loading view from
 * the Login flag in the DesktopIconClick INI section. Most further work runs on separate STA
 * threads; where a field holds the thread, any predecessor still running is aborted before the
 * field is reassigned. Controls are touched only after InitializeComponent, and the Remember Me
 * setting decides which username box is prefilled and focused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Variable

        public string authboxconnectionID = string.Empty;
        Dictionary<string, bool> authboxValidated = new Dictionary<string, bool>();
        Dictionary<string, string> authboxStatus = new Dictionary<string, string>();
        Dictionary<string, Object> authboxObjects = new Dictionary<string, Object>();
        Dictionary<string, Object> windowsAdminCredobjects = new Dictionary<string, Object>();
        Dictionary<string, Object> videoChatobjectsdict = new Dictionary<string, Object>();

        /* For Getting the Agent information At Server Side */
        public string AGENT = "RemotePC Windows:";
        Dictionary<string, string> ChangeList = new Dictionary<string, string>();

        /// <summary>
        /// Both readers are created during field initialisation, which runs before the constructor
        /// body, so the settings reads at the top of the constructor can already use them.
        /// RPCConfig.ini is also written further down through a separate IniFile instance.
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");
        private IniFile ConfigIni = new IniFile("RPCConfig.ini");

        // To remember Power settings In/A values in case of Attended installation
        private int PowerSettingsBuffer = -1;

        private string m_currentHostList = "";//check whether current list is search or not

        //to restore left panel to normal position:true in case of new user- restore height
        public bool isExpandFirstTime = true; 

        //Datastructures for search

        Dictionary<ContextMenuInfo, ContextMenuInfoItem> ContextDict = new Dictionary<ContextMenuInfo, ContextMenuInfoItem>();//ContextMenu Actions
        public List<GroupListDataModel> ToMoveComputer = new List<GroupListDataModel>();

        public string previousAccount = string.Empty;

        /// <summary>
        /// Created here but given no interval and not started in this constructor, so whatever uses
        /// it has to configure and start it. A DispatcherTimer binds to the dispatcher of the
        /// thread that creates it, here the window's thread, so its Tick runs on the UI thread.
        /// </summary>
        System.Windows.Threading.DispatcherTimer AvoidMouseOverIssuetimer =
            new System.Windows.Threading.DispatcherTimer();

        public List<GroupListDataModel> CompleteHostList = new List<GroupListDataModel>(); //For All Computers(complete list w.r.t search text)- used for CopyTo-to get the parent id

        public List<GroupListDataModel> OnlineList = new List<GroupListDataModel>(); //For Online List
        public List<GroupListDataModel> InsessionList = new List<GroupListDataModel>(); //For Insession List
        public List<GroupListDataModel> OfflineList = new List<GroupListDataModel>(); //For Offline List

        //These keep the complete list of computers after ListOffline api call-so that on search first search in this list and show only on modify the complete and obscolgroup lists
        List<GroupListDataModel> tempCompleteList = new List<GroupListDataModel>();
        List<GroupListDataModel> tempOnlineList = new List<GroupListDataModel>();
        List<GroupListDataModel> tempInsessionList = new List<GroupListDataModel>();
        List<GroupListDataModel> tempOfflineList = new List<GroupListDataModel>(); 

        /// <summary>
        /// A list of pairs rather than a dictionary: duplicate keys are allowed and every lookup
        /// scans the list. A caller that wants one entry per machine has to check for an existing
        /// pair before adding.
        /// </summary>
        public List<KeyValuePair<string, string>> MachineListDict = new List<KeyValuePair<string, string>>(); //so that the machine tool bar details are not fetch again and again

        private ObservableCollection<GroupListDataModel> _ent_ObsColGrpHostListData = new ObservableCollection<GroupListDataModel>(); //ObservableCollection To handle the hierarchies of the tree list view
        public List<GroupListDataModel> OriginalObsColGrpHostListData = new List<GroupListDataModel>(); //Every time get from api, for compare the changes
        public List<GroupListDataModel> ClonedObsColGrpHostListData = new List<GroupListDataModel>(); //copy of the original - after all process so that we can copymove favorites back and forth

        //To Handle the search operation / identify whether this is complete list or searched list
        /*
         We have two list to store the id and username- one for complete host list and other for search list: 
         initially complete list - we search the typed letter or sentence then make new list searchlist to bind
         now we update complete list to bind while removing the search text
         Finally the keys are remapped                     
         */
        List<string> StoredSessionIDCompleteList = new List<string>();
        List<string> StoredSessionIDSearchList = new List<string>();

        List<string> StoredUsernameCompleteList = new List<string>();
        List<string> StoredUsernameSearchList = new List<string>();

        //For multiple computers info
        List<string> MultipleUsernameList = new List<string>();

        //For Reverting Back the displayed usernames after renaming and there is a username property in contextmenusetevent
        List<string> TobeRenamedList = new List<string>();

        //to pass with cross thread to monitoragents for displaying the viewer name in the stickynote
        private string stickyNoteViewerName = string.Empty;
        private string LastInstantViewerAT = string.Empty;

        //start up
        private bool m_isNewUser = true; //This variable helps to check whether it is a new login or an existing user

        //for host direct instant connection
        private string hostUserName = string.Empty;
        private string hostPassword = string.Empty;

        // Standard Device Accessors
        private IntPtr _Attributes = IntPtr.Zero;
        /// <summary>
        /// Evaluated once during field initialisation, so it holds the account the process runs as
        /// when the window is created. Impersonation started later does not change this value.
        /// </summary>
        private WindowsIdentity _user = WindowsIdentity.GetCurrent();

        /// <summary>
        /// With a dictionary of message boxes keyed by string, later code can find the box created
        /// for the same key. Add with a key that is already present throws, so callers must check
        /// first or use the indexer.
        /// </summary>
        private Dictionary<string, RPCMessageBox> printscreentypeMessagebox = new Dictionary<string, RPCMessageBox>();

        //expanded list items while updating the list while polling
        public List<string> AllComputerExpandGroupList = new List<string>();
        public List<string> OnLineExpandGroupList = new List<string>();
        public List<string> OffLineExpandGroupList = new List<string>();
        public List<string> InSessionExpandGroupList = new List<string>();

        #endregion

        #region GroupName Retrieval

        private string m_viewerUsername = "";
        private string m_viewerPassword = "";
        private bool EnableInstantAccess = true;

        private string m_p2pServerIPAddress = "";
        public string HostDescForUpdate = string.Empty;
        public string HostDescForOLDUpdate = string.Empty;

        #region Home screen Tool bar fields

        string CName = string.Empty;
        string MACID = string.Empty;
        string OSName = string.Empty;
        public Dictionary<string, string> ToolBarDic = new Dictionary<string, string>();
        public Dictionary<string, bool> HealthDataDic = new Dictionary<string, bool>();
        public Dictionary<string, string> HealthDataStaticDic = new Dictionary<string, string>();
        public Dictionary<string, bool> MultipleMon = new Dictionary<string, bool>();
        public Dictionary<string, WinAutoLoginPopup> WinAutoLoginDic = new Dictionary<string, WinAutoLoginPopup>();

        #endregion

        #endregion

        #region HandleMinimizeAndMaximize
        /// <summary>
        /// Win32 values of the system-command window message and its minimize command code.
        /// </summary>
        private int SC_MINIMIZE = 0xF020;
        private int SYSCOMMAND = 0x0112;
        #endregion

        #region PipeConnection
        /// <summary>
        /// Created together with the window, before the constructor body runs. The constructor
        /// never calls this pipe client.
        /// </summary>
        private RPCPerformancePipe pipeClient = new RPCPerformancePipe();

        #endregion

        private string _expandGroupName = string.Empty;
        private string HostOSVer = string.Empty;
        private string SelectedGroupInfo = string.Empty;
        public bool bShowDefaultGroup = true;
        public List<string> GroupNamesList = new List<string>();
        /// <summary>
        /// Five separate debounce objects, one per trigger (user type lookup, search, policy, IP
        /// and group API), so each trigger is timed on its own instance. Only the search one is a
        /// DebounceDispatcher; the other four are the NonUI variant.
        /// </summary>
        private GalviRio.NonUIDebounceDispatcher GetUserTypedebounceTimer = new GalviRio.NonUIDebounceDispatcher();
        private GalviRio.DebounceDispatcher SearchdebounceTimer = new GalviRio.DebounceDispatcher();
        private GalviRio.NonUIDebounceDispatcher PolicydebounceTimer = new GalviRio.NonUIDebounceDispatcher();
        private GalviRio.NonUIDebounceDispatcher IPdebounceTimer = new GalviRio.NonUIDebounceDispatcher();
        private GalviRio.NonUIDebounceDispatcher debounceGroupApiTimer = new GalviRio.NonUIDebounceDispatcher();

        private bool _instantAccessButtonEnabled = true;
        private string _noListContent = string.Empty;

        private Visibility _allowWindowsLoginVis = Visibility.Collapsed;
        private Dictionary<string, int> INA_Slider_Dic = new Dictionary<string, int>();
        private string _username = "";
        private string _sessionIDEditText = "";
        private bool _setupUAccessEnabled = true;
        /// <summary>
        /// Resolved from the localized resource strings when the field initialiser runs, so it uses
        /// the UI culture in effect at that moment.
        /// </summary>
        private string _setupUAccessContent = ObriTo.Properties.strings.String_ConfigureNow;
        private string _rpcHostStatusColor = "#f65a5a";
        private string storedSessionIDText = string.Empty;

        public string generatedSessionID = string.Empty;
        //Alert Sounds 
        private string WhiteBoardCheckedEvent = string.Empty;
        private string WhiteBoardUnCheckedEvent = string.Empty;

        #region WindowsUsernamelogin
        private bool m_isNewAccount = true;
        #endregion
        #region For Group Name Count

        #region GroupNamesList-server-side

        private List<GroupNameID> _lstGroupNameID = new List<GroupNameID>();
        #endregion
        #endregion

        #region For InternetConnectivity

        /// <summary>
        /// Internet connectivity status
        /// </summary>
        private bool _internetStatus { get; set; } = true;
        private bool _connectButtonEnabled = true;

        Dictionary<string, ShortCutNamedServerPipe> ShortDic = new Dictionary<string, ShortCutNamedServerPipe>();
        public string strInstantID = string.Empty;
        #endregion

        #region RPCMessageBox

        public Dictionary<string, RPCMessageBox> WhiteBoardErrorPopupDic = new Dictionary<string, RPCMessageBox>();

        #endregion
        #region License

        private int HTTPTIMEOUT = 12000;
        private int m_maxForHostDesc = 99;
        private int m_maxForPwd = 9999;
        private int m_machineID = 999999999;

        #endregion
        #region DateTime 

        private string m_fullData = "";

        #endregion
        #region Save Recording Files Path

        /// <summary>
        /// Default recording folder: a subfolder of the user's Personal (Documents) folder, joined
        /// with a literal backslash.
        /// </summary>
        private string _SaveRecordingFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RemotePC";
        /// <summary>
        /// PerformanceCodecJson.pathForPVCodecJson is joined to the file name with no separator
        /// between them, so it must already end in a path separator for this to name a file inside
        /// that folder.
        /// </summary>
        public string Settings_PVCodecpath = PerformanceCodecJson.pathForPVCodecJson + "settings.json";

        #endregion

        #region PerformanceViewerErrorReporting Fields

        private string SendErrorReportPerformanceViewerPath = "";
        #endregion

        public string GroupName = string.Empty;


        #region Feedback
        private string _fbUsernameText = "";
        private string _fbContactNoText = "";
        private string _fbMsgText = "";
        #endregion

        #region Constructor

        /// <summary>
        /// Runs on the thread that creates the window. Most steps are wrapped in their own try, so
        /// an error in one is logged or ignored and the steps after it still run. Thread starts
        /// outside a try are the exception: an error there ends the constructor.
        /// </summary>
        public RemotePCSuit()
        {
            //for Laptop HighDPI compatibility (using GDI+ rather than DirectX)
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            // Both this setting and the render mode above are process-wide and are set before
            // InitializeComponent and before any thread starts. Because SecurityProtocol is
            // assigned rather than added to, every later ServicePointManager connection in the
            // process is limited to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            RPCSuiteLog.WriteLogFile("InitializeComponent");

            string ServicesDown_CheckINI = ini.Read("ServiceStarted", "General Settings").Trim();

            //Create the codec json files for both proxy and non-proxy settings
            if (App.ProductName == "RemotePC")
            {
                // Both codec JSON files are written on this thread, and only when App.ProductName
                // matches this check. The same check gates the CPU monitor, codec update,
                // many-to-one count, proxy PNO and service-list threads further down.
                CodecJson.Instance.JsonForCodecSettings();
                CodecJson.Instance.JsonForCodecProxySettings();
                RPCSuiteLog.WriteLogFile("Create Codec Json Files in RemotePCSuit");
            }

            // Restart pattern used for each thread kept in a field: a previous thread that is
            // still alive is aborted, then a new thread is created on the wait method.
            // SetApartmentState must be called before Start; calling it afterwards throws.
            if (ShortCutServerThread != null && ShortCutServerThread.IsAlive)
            {
                ShortCutServerThread.Abort();
            }
            ShortCutServerThread = new Thread(WaitForStartConnectingEvent);
            ShortCutServerThread.SetApartmentState(ApartmentState.STA);
            ShortCutServerThread.Start();
            // Performance json settings
            Thread BandWidthThread = new Thread(PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings);
            // Threads held only in local variables, like this one, are started once, and nothing
            // keeps a reference that could stop them later. None of the threads in this
            // constructor sets IsBackground, so each is a foreground thread and keeps the process
            // alive until its method returns.
            BandWidthThread.SetApartmentState(ApartmentState.STA);
            BandWidthThread.Start();

            HandleRequestToBringIntoView = false;
            // The collection is created and its change handler attached before the XAML loads, so
            // the handler is in place before anything else can add to SelectedNodes.
            SelectedNodes = new ObservableCollection<GroupListDataModel>();
            SelectedNodes.CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedNodes_CollectionChanged);

            if (NetworkThread != null && NetworkThread.IsAlive)
            {
                NetworkThread.Abort();
            }
            NetworkThread = new Thread(NetWorkMonitor);
            NetworkThread.SetApartmentState(ApartmentState.STA);
            NetworkThread.Start();

            if (App.ProductName == "RemotePC")
            {
                //Start CPU monitoring thread
                if (CPUMonitorThread != null && CPUMonitorThread.IsAlive)
                {
                    CPUMonitorThread.Abort();
                }
                CPUMonitorThread = new Thread(CPUMonitor);
                CPUMonitorThread.SetApartmentState(ApartmentState.STA);
                CPUMonitorThread.Start();
            }
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;

            #region Loading Helper
            // InitializeComponent creates the named controls. Every later access to username,
            // password, labels and grids depends on it having run. If it throws, the exception is
            // logged and the later blocks that touch controls fall back on their own catches.
            try
            {
                InitializeComponent();
                // Clears the AutoUpdateProcessStarted value in General Settings by writing an
                // empty string each time the window is built.
                ini.Write("AutoUpdateProcessStarted", "", "General Settings");
                // A Login key equal to "true" in the DesktopIconClick section selects the
                // signed-in startup path. Any other result, including a missing key, keeps the
                // login form and focuses the username box.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    //Set focus to the login username
                    username.Focus();

                }
                else
                {
                    // Signed-in path only: the recording-path lookup runs on its own thread, and
                    // the window-procedure hook is attached.
                    Thread RecordingPath = new Thread(GetAndSetAutoRecordingPath);
                    RecordingPath.SetApartmentState(ApartmentState.STA);
                    RecordingPath.Start();
                    try
                    {
                        // The hook is added inside SourceInitialized because the native window
                        // handle does not exist until then; WindowInteropHelper.Handle would be
                        // zero if read earlier in the constructor. The try covers only the
                        // subscription, not the hook call, which runs later inside the event.
                        this.SourceInitialized += delegate
                        {
                            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(new HwndSourceHook(WndProc));
                        };
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ wndProc: " + ex.ToString());
                    }

                    if (ini.Read("Login", "DesktopIconClick") != "true")
                    {
                        username.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ InitializeComponent [" + ex.ToString() + "]");
            }
            #endregion

            #region Codec method

            if (App.ProductName == "RemotePC")
            {
                try
                {
                    // Started only for the product checked above. Any failure while restarting
                    // this thread is ignored.
                    if (CodecUpdateValuesAgain != null && CodecUpdateValuesAgain.IsAlive)
                    {
                        CodecUpdateValuesAgain.Abort();
                    }
                    CodecUpdateValuesAgain = new Thread(WaitForCodecJsonUpdateEventFromService);
                    CodecUpdateValuesAgain.SetApartmentState(ApartmentState.STA);
                    CodecUpdateValuesAgain.Start();
                }
                catch (Exception)
                {
                }
            }

            #endregion

            #region For Remember The username if the Revert Remember Me Is True

            try
            {
                // bSSOLogin decides which box is prefilled and focused: the regular username box,
                // or ssousername for single sign-on.
                if (bSSOLogin == false)//This is to pre-populate the username only for non-SSO based login
                {
                    // RememberMe equal to "1" prefills the saved name from the Username key in the
                    // DesktopIconClick section. With a saved name, focus moves straight to the
                    // password box; with an empty one it stays on username.
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        username.Text = ini.Read("Username", "DesktopIconClick");
                        if (!string.IsNullOrEmpty(username.Text.ToString()))
                        {
                            password.Focus();
                        }
                        else
                        {
                            username.Focus();
                        }
                    }
                    else
                    {
                        username.Focus();
                    }
                }
                else
                {
                    // The SSO box is focused whatever RememberMe holds; the setting only decides
                    // whether it is prefilled.
                    if (ini.Read("RememberMe", "General Settings") == "1")
                    {
                        ssousername.Text = ini.Read("Username", "DesktopIconClick");
                        ssousername.Focus();
                    }
                    else
                    {
                        ssousername.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while reading Remember me option [" + ex.ToString() + "]");
            }
            #endregion

            try
            {
                // These three run alongside the rest of the constructor, which never waits for
                // them. Code that reads the stored values, MAC details or Windows 7 result must
                // allow for them arriving after the window is already up.
                Thread ReadValuesSavedBeforeInitialzeComponent = new Thread(ReadStoredValuesxml);
                ReadValuesSavedBeforeInitialzeComponent.SetApartmentState(ApartmentState.STA);
                ReadValuesSavedBeforeInitialzeComponent.Start();
                Thread UpdateMachinedetails = new Thread(PopulateSystemMACID);
                UpdateMachinedetails.SetApartmentState(ApartmentState.STA);
                UpdateMachinedetails.Start();
                //For Windows7 32-bit
                Thread WInvers = new Thread(CheckForWin7);
                WInvers.SetApartmentState(ApartmentState.STA);
                WInvers.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PopulateSystemMACID Couldn't get system information [" + ex.ToString() + "]");
            }
            try
            {
                // Assigned to the static ServicePointManager callback, so
                // ValidateServerCertificate decides certificate acceptance for every HTTPS request
                // made through it in the process. Any callback set before this one is replaced.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception certificate: " + ex.ToString());
            }
            try
            {
                Trusted_Label.Text = ObriTo.Properties.strings.String_TrustedDevice;
                // Setting the window as its own data context lets XAML bindings read this class's
                // properties, with updates arriving through INotifyPropertyChanged.
                this.DataContext = this;
                // Stores UpdateConnectingMsg in the updateCon delegate field, so other code can
                // raise connecting-message updates through the delegate.
                updateCon = UpdateConnectingMsg;
                // Long localized labels are cut to fit: above a length limit the text is truncated
                // and "..." appended. For example, a 20-character NewToRPC text exceeds 17, keeps
                // its first 14 characters and ends up 17 characters long with the ellipsis.
                if (NewToRPC.Text.Length > 17)
                {
                    string message = NewToRPC.Text.Substring(0, 14);
                    NewToRPC.Text = message + "...";
                }
                else
                {
                    NewToRPC.Text = NewToRPC.Text;
                }
                // Content is an object, so it is read through ToString. A 15-character caption
                // exceeds 11, keeps 11 characters and shows as 14 with the ellipsis.
                if (Remember_CheckBox.Content.ToString().Length > 11)
                {
                    string message = Remember_CheckBox.Content.ToString().Substring(0, 11);
                    Remember_CheckBox.Content = message + "...";
                }
                else
                {
                    Remember_CheckBox.Content = Remember_CheckBox.Content;
                }
                // Limit and cut length differ here: text longer than 17 is cut to 13, so an
                // 18-character label becomes 16 characters.
                if (ForgotPasswordButton.Text.Length > 17)
                {
                    string message = ForgotPasswordButton.Text.ToString().Substring(0, 13);
                    ForgotPasswordButton.Text = message + "...";
                }
                else
                {
                    ForgotPasswordButton.Text = ForgotPasswordButton.Text;
                }
                // Cut at the same length as the limit: a 30-character label keeps 24 characters
                // and becomes 27.
                if (SSOLabel.Text.Length > 24)
                {
                    string message = SSOLabel.Text.ToString().Substring(0, 24);
                    SSOLabel.Text = message + "...";
                }
                else
                {
                    SSOLabel.Text = SSOLabel.Text;
                }
                // The cut length (12) is one more than the limit (11). The branch needs at least
                // 12 characters, so Substring(0, 12) stays in range. A 20-character label becomes
                // 15 characters.
                if (ForgotPasswordLabel1.Text.Length > 11)
                {
                    string message = ForgotPasswordLabel1.Text.ToString().Substring(0, 12);
                    ForgotPasswordLabel1.Text = message + "...";
                }
                else
                {
                    ForgotPasswordLabel1.Text = ForgotPasswordLabel1.Text;
                }
                //Forcefully login grid to set off - for ssousername issue solved
                ConfigurePromptGrid.Visibility = Visibility.Collapsed;
                username.Visibility = Visibility.Visible;

                PartnerUpgradeForHost += launchForUpdate;
                PartnerUpgradeMessage += launchForUpdateStatus;
            }
            catch (Exception ex)
            {
            }

            #region  For Enable disable login grid
            try
            {
                // Picks the starting view from the same Login flag read earlier. When not signed
                // in, the login layout is refreshed and the username suggestion list hidden. When
                // signed in, the computers grid is shown in its loading state instead of
                // LoggedInGrid.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    GeneralRefreshForXaml(false);
                    username.Focus();
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    ComputersLoadGrid.Visibility = Visibility.Visible;
                    UpdateComputerLoadingVisibility(true);

                    RefreshControl(LoggedInGrid);
                    RefreshControl(ComputersLoadGrid);
                }
            }
            catch (Exception)
            {

            }
            #endregion
            // No field keeps a reference to these local-variable threads, so nothing in this class
            // can stop them after they start.
            Thread ReadValuesSavedBeforeInitialzeComponentToReadVariables = new Thread(InitilizeVariables);
            ReadValuesSavedBeforeInitialzeComponentToReadVariables.SetApartmentState(ApartmentState.STA);
            ReadValuesSavedBeforeInitialzeComponentToReadVariables.Start();

            Thread WriteLocalPrintersThread = new Thread(WriteLocalPrinters);
            WriteLocalPrintersThread.SetApartmentState(ApartmentState.STA);
            WriteLocalPrintersThread.Start();

            Thread AudioThread = new Thread(WaitForAudioEventFromService);
            AudioThread.SetApartmentState(ApartmentState.STA);
            AudioThread.Start();

            // The blank-host-screen helper starts when the service sets Global\LaunchRemotepcBHS.
            Thread BHSLaunchThread = new Thread(WaitForBHSEvent);
            BHSLaunchThread.SetApartmentState(ApartmentState.STA);
            BHSLaunchThread.Start();

            // The trial days and banner are read again every 24 hours while signed in.
            LaunchFreetrailGridTimer();

            #region Threads to handle reboot events

            // Thread to take care of reboot services incase of client app exit
            try
            {
                // Each reboot listener has its own try, so a failure starting the first still lets
                // the second start. Exceptions here are dropped without logging.
                if (WaitforRebootEventThread != null && WaitforRebootEventThread.IsAlive)
                {
                    WaitforRebootEventThread.Abort();
                }
                WaitforRebootEventThread = new Thread(new ThreadStart(WaitForRebootEvent));
                WaitforRebootEventThread.SetApartmentState(ApartmentState.STA);
                WaitforRebootEventThread.Start();
            }
            catch (Exception ex)
            {
            }
            try
            {
                if (WaitforRemoteRebootEventThread != null && WaitforRemoteRebootEventThread.IsAlive)
                {
                    WaitforRemoteRebootEventThread.Abort();
                }
                WaitforRemoteRebootEventThread = new Thread(new ThreadStart(RemoteRebootReceiveEvent));
                WaitforRemoteRebootEventThread.SetApartmentState(ApartmentState.STA);
                WaitforRemoteRebootEventThread.Start();
            }
            catch (Exception ex)
            {
            }
            #endregion

            // Thread to enable and disable windows login botton thread
            if (EnableWindowsLoginThread != null && EnableWindowsLoginThread.IsAlive)
            {
                EnableWindowsLoginThread.Abort();
            }
            // The enable and disable listeners are separate threads with their own wait methods.
            // They start outside any try, so an exception here ends the constructor before the
            // threads that follow.
            EnableWindowsLoginThread = new Thread(new ThreadStart(EnableWindowsLoginEvent));
            EnableWindowsLoginThread.SetApartmentState(ApartmentState.STA);
            EnableWindowsLoginThread.Start();

            if (DisableWindowsLoginThread != null && DisableWindowsLoginThread.IsAlive)
            {
                DisableWindowsLoginThread.Abort();
            }
            DisableWindowsLoginThread = new Thread(new ThreadStart(DisableWindowsLoginEvent));
            DisableWindowsLoginThread.SetApartmentState(ApartmentState.STA);
            DisableWindowsLoginThread.Start();

            #region Thread to Upgrade the RPC Version of the machine

            if (UpgradeInfoEventThread != null && UpgradeInfoEventThread.IsAlive)
            {
                UpgradeInfoEventThread.Abort();
            }
            UpgradeInfoEventThread = new Thread(new ThreadStart(UpgaredInfo_ReceiveEvent));
            UpgradeInfoEventThread.SetApartmentState(ApartmentState.STA);
            UpgradeInfoEventThread.Start();
            #endregion

            #region Thread to take care of notification thread event
            if (PasswordChangeEventThread != null && PasswordChangeEventThread.IsAlive)
            {
                PasswordChangeEventThread.Abort();
            }
            PasswordChangeEventThread = new Thread(new ThreadStart(WaitForPasswordChangeEvent));
            PasswordChangeEventThread.SetApartmentState(ApartmentState.STA);
            PasswordChangeEventThread.Start();

            if (AccountSuspendedEventThread != null && AccountSuspendedEventThread.IsAlive)
            {
                AccountSuspendedEventThread.Abort();
            }
            AccountSuspendedEventThread = new Thread(new ThreadStart(WaitForAccountSuspenedEvent));
            AccountSuspendedEventThread.SetApartmentState(ApartmentState.STA);
            AccountSuspendedEventThread.Start();

            if (AccountCanceledEventThread != null && AccountCanceledEventThread.IsAlive)
            {
                AccountCanceledEventThread.Abort();
            }
            AccountCanceledEventThread = new Thread(new ThreadStart(WaitForAccountCancelEvent));
            AccountCanceledEventThread.SetApartmentState(ApartmentState.STA);
            AccountCanceledEventThread.Start();

            if (SSOChangeEventThread != null && SSOChangeEventThread.IsAlive)
            {
                SSOChangeEventThread.Abort();
            }
            SSOChangeEventThread = new Thread(new ThreadStart(WaitForSSOChangeEvent));
            SSOChangeEventThread.SetApartmentState(ApartmentState.STA);
            SSOChangeEventThread.Start();
            if (MACFilevaultErrorThread != null && MACFilevaultErrorThread.IsAlive)
            {
                MACFilevaultErrorThread.Abort();
            }

            MACFilevaultErrorThread = new Thread(new ThreadStart(WaitForMACFilevaultErrorEvent));
            MACFilevaultErrorThread.SetApartmentState(ApartmentState.STA);
            MACFilevaultErrorThread.Start();

            //Recognition of add group or delete group event
            if (GroupUpdateRefreshThread != null && GroupUpdateRefreshThread.IsAlive)
            {
                GroupUpdateRefreshThread.Abort();
            }
            GroupUpdateRefreshThread = new Thread(new ThreadStart(WaitForGroupUpdateEvent));
            GroupUpdateRefreshThread.SetApartmentState(ApartmentState.STA);
            GroupUpdateRefreshThread.Start();

            //For OTP Request Error
            if (WaitForOTPErrorReportThread != null && WaitForOTPErrorReportThread.IsAlive)
            {
                WaitForOTPErrorReportThread.Abort();
            }
            WaitForOTPErrorReportThread = new Thread(new ThreadStart(WaitForOTPErrorReportEvent));
            WaitForOTPErrorReportThread.SetApartmentState(ApartmentState.STA);
            WaitForOTPErrorReportThread.Start();

            if (RestoreWallpaperThread != null && RestoreWallpaperThread.IsAlive)
            {
                RestoreWallpaperThread.Abort();
            }
            RestoreWallpaperThread = new Thread(new ThreadStart(MyRPCRestoreWallPaperWaitMethod));
            RestoreWallpaperThread.SetApartmentState(ApartmentState.STA);
            RestoreWallpaperThread.Start();

            //Winautologin UI
            if (WinAutoLoginUIThread != null && WinAutoLoginUIThread.IsAlive)
            {
                WinAutoLoginUIThread.Abort();
            }
            WinAutoLoginUIThread = new Thread(new ThreadStart(WaitForWinAutoLoginEvent));
            WinAutoLoginUIThread.SetApartmentState(ApartmentState.STA);
            WinAutoLoginUIThread.Start();
            #endregion

            Thread InactivitySliderPopulation = new Thread(InactivitySliderDic);
            InactivitySliderPopulation.SetApartmentState(ApartmentState.STA);
            InactivitySliderPopulation.Start();


            Thread RetrypnoThread = new Thread(RetryPnoUpdateThread);
            RetrypnoThread.SetApartmentState(ApartmentState.STA);
            RetrypnoThread.Start();

            // App.bCertfailed is read only once, here. On the UI thread, Dispatcher.Invoke runs
            // the action at once. The ?. chain skips the call when there is no current Application
            // or dispatcher.
            if (App.bCertfailed)
            {
                System.Windows.Application.Current?.Dispatcher?.Invoke(new System.Action(() =>
                {
                    CertificateErrorMessage.Visibility = Visibility.Visible;
                }));
            }

            #region Network Change

            try
            {
                //Initial Ipaddress populated

                Thread GetLocalIPThread = new Thread(GetLocalIPAddress);
                // The first local IP lookup runs on its own thread; the handler below covers later
                // address changes.
                GetLocalIPThread.SetApartmentState(ApartmentState.STA);
                GetLocalIPThread.Start();

                //Network Address change event call
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(AddressChangedCallback);
                // NetworkAddressChanged is a static event, so while subscribed the handler keeps
                // this window reachable. Removing before adding leaves this instance's handler
                // attached only once, even if this code runs again for the same object.
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ NetworkChange api call [" + ex.ToString() + "]");
            }

            #endregion

            try
            {
                Thread AnimationThread = new Thread(StartAnimationEvent);
                AnimationThread.SetApartmentState(ApartmentState.STA);
                AnimationThread.Start();
            }
            catch (Exception ex)
            {
            }

            #region Trayiconlaunch for 360
            try
            {
                // The tray launch listener starts for every product; the many-to-one count
                // listener starts only under the product check.
                Thread Launch360PlanEventThread = new Thread(WaitForBriveDor360TrayLaunchEvent);
                Launch360PlanEventThread.SetApartmentState(ApartmentState.STA);
                Launch360PlanEventThread.Start();

                //For many to one count
                if (App.ProductName == "RemotePC")
                {
                    Thread ManyMachinecountThread = new Thread(WaitForMany2OneCountEvent);
                    ManyMachinecountThread.SetApartmentState(ApartmentState.STA);
                    ManyMachinecountThread.Start();
                }
            }
            catch (Exception ex)
            {
            }
            #endregion

            if (App.ProductName == "RemotePC")
            {
                //Partner Proxy error PNO update call
                try
                {
                    if (FetchCodecProxyPnoThread != null && FetchCodecProxyPnoThread.IsAlive)
                    {
                        FetchCodecProxyPnoThread.Abort();
                    }
                    FetchCodecProxyPnoThread = new Thread(FetchCodecProxyPnoEvent);
                    FetchCodecProxyPnoThread.SetApartmentState(ApartmentState.STA);
                    FetchCodecProxyPnoThread.Start();
                }
                catch (Exception ex)
                {
                }

                //For Service List Mode
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    // Service list mode: ServiceType "2" or "3" together with ServiceStarted "1"
                    // starts the two remove-host listeners, and any other combination starts
                    // neither. The values are trimmed, so spaces around them in the INI do not
                    // change the result.
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        //Remove Host From Service
                        if (WaitForRemoveHostFromServiceEventthread != null && WaitForRemoveHostFromServiceEventthread.IsAlive)
                        {
                            WaitForRemoveHostFromServiceEventthread.Abort();
                        }
                        WaitForRemoveHostFromServiceEventthread = new Thread(MachineRemovedFromServiceReceiveEvent);
                        WaitForRemoveHostFromServiceEventthread.SetApartmentState(ApartmentState.STA);
                        WaitForRemoveHostFromServiceEventthread.Start();
                        if (WaitForRemoveHostBroadCastEventThread != null && WaitForRemoveHostBroadCastEventThread.IsAlive)
                        {
                            WaitForRemoveHostBroadCastEventThread.Abort();
                        }
                        WaitForRemoveHostBroadCastEventThread = new Thread(WaitForRemoveHostBroadCastEvent);
                        WaitForRemoveHostBroadCastEventThread.SetApartmentState(ApartmentState.STA);
                        WaitForRemoveHostBroadCastEventThread.Start();
                    }
                }
            }

            //To restart the websocket for every 24hrs
            try
            {
                // This DispatcherTimer belongs to the window's dispatcher, so
                // RestartWebsocketAfter24Hours runs on the UI thread. The first tick comes 24
                // hours after Start, not at startup, and the timer keeps repeating every 24 hours
                // until it is stopped.
                RestartWebSocketTimer = new DispatcherTimer();
                RestartWebSocketTimer.Interval = TimeSpan.FromHours(24);
                RestartWebSocketTimer.Tick += new EventHandler(RestartWebsocketAfter24Hours);
                RestartWebSocketTimer.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ RestartWebsocketAfter24Hours [" + ex.ToString() + "]");
            }
            try
            {
                // Reads ProductVersion through a fresh IniFile opened on the same file name as the
                // ini field. An empty or missing value leaves the label as the XAML defined it.
                IniFile inis = new IniFile("RPCSettings.ini");
                string Bversion = inis.Read("ProductVersion", "General Settings");
                if (!string.IsNullOrEmpty(Bversion))
                {
                    VersionLabel.Content = "Version " + Bversion;
                }
            }
            catch (Exception ex)
            {

            }
            //To read configini accesspassword - so that it wont be null for older versions, and password also saved in this ini file
            try
            {
                // The copy runs only when RPCConfig.ini is absent under App.dataPath: a non-empty
                // Access Password from the RegSettings section of RPCSettings.ini goes into the
                // same section of RPCConfig.ini. When the password is empty nothing is written, so
                // the check repeats on the next start.
                if (!System.IO.File.Exists(App.dataPath + "\\RPCConfig.ini"))
                {
                    //AccessPassword for backward compatibility
                    string strpassword = ini.Read("Access Password", "RegSettings");
                    if (!string.IsNullOrEmpty(strpassword))
                    {
                        IniFile ini1 = new IniFile("RPCConfig.ini");
                        ini1.Write("Access Password", strpassword, "RegSettings");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ while creating config ini [" + ex.ToString() + "]");
            }
            //Set to 840px for first time
            this.Width = 840;
            //Fetch the system sleep time
            try
            {
                // Setting Width in code overrides any width from the XAML loaded above. The system
                // sleep time is then fetched on its own thread.
                Thread GetSysleepTimeThread = new Thread(GetSystemSleepTime);
                GetSysleepTimeThread.SetApartmentState(ApartmentState.STA);
                GetSysleepTimeThread.Start();

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetSystemSleepTime [" + ex.ToString() + "]");
            }

            //Thread to handle the video chat request from host
            WaitForRPCVideoChatFromHostEventthread = new Thread(WaitForRPCVideoChatFromHostEvent);
            // Unlike most of the field-held threads above, this one and the IP whitelist thread
            // are assigned without first checking for a running predecessor.
            WaitForRPCVideoChatFromHostEventthread.SetApartmentState(ApartmentState.STA);
            WaitForRPCVideoChatFromHostEventthread.Start();

            /*for white listed ip alignment*/
            WhiteListedIPThread = new Thread(WaitForIPWhiteListEvent);
            WhiteListedIPThread.SetApartmentState(ApartmentState.STA);
            WhiteListedIPThread.Start();

            #region Policy event threads

            // The policy listeners are the last steps of the constructor, so they start only if
            // nothing above threw outside a try. Each one uses the abort-and-restart pattern.
            if (UPSCThread != null && UPSCThread.IsAlive)
            {
                UPSCThread.Abort();
            }
            UPSCThread = new Thread(new ThreadStart(WaitForUpdatePolicySettingComputerEvent));
            if (UPSCThread != null)
            {
                UPSCThread.SetApartmentState(ApartmentState.STA);
                UPSCThread.Start();
            }
            if (UPSThread != null && UPSThread.IsAlive)
            {
                UPSThread.Abort();
            }
            UPSThread = new Thread(new ThreadStart(WaitForUpdatePolicySettingsEvent));
            if (UPSThread != null)
            {
                UPSThread.SetApartmentState(ApartmentState.STA);
                UPSThread.Start();
            }
            if (DPThread != null && DPThread.IsAlive)
            {
                DPThread.Abort();
            }
            DPThread = new Thread(new ThreadStart(WaitForDeletePolicyEvent));
            if (DPThread != null)
            {
                DPThread.SetApartmentState(ApartmentState.STA);
                DPThread.Start();
            }
            #endregion
        }

        #endregion
    }
}
