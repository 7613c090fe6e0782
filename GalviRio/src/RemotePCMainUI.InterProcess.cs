/*
 * Keeps a host-side JSON settings store in step with the INI configuration. It also tracks viewers
 * reported over a notification pipe, and hooks the window's message loop so other processes can
 * send commands with WM_COPYDATA. The JSON methods each read ConfigurationIniFile values, fill a
 * small settings object and pass it to the PerformanceHostJson singleton;
 * GetHostPersonalKeyDetails supplies the personal key to three of them. Pipe messages are
 * pipe-delimited strings that add or remove entries in AllConnectedPerformanceViewersList under
 * _lockObjectPerfViewersConnections. WndProc is installed in OnSourceInitialized, and
 * HandleMessage can dim and lock the window until another process exits.
 */
using System;
using WebSocketClient;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Reflection;
using WebSocketSharp;
using WinForms = System.Windows.Forms;
using System.IO.Compression;
using System.Windows.Interop;
using Newtonsoft.Json;
using System.Management;
using System.Diagnostics;
using Drawing = System.Drawing;
using System.Security.Cryptography;
using System.Timers;
using GalviRio.Launch;
using Hardcodet.Wpf.TaskbarNotification;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        public bool IsSuiteRestartAfterSignIn = false;
        #region Delaring Win32 Structures 
        //https://www.pinvoke.net/default.aspx/Constants/WM.html#:~:text=WM_WININICHANGE%20Message.
        //https://learn.microsoft.com/en-us/windows/win32/gdi/wm-displaychange
        //https://docs.microsoft.com/en-us/windows/win32/dlgbox/wm-queryendsession
        //https://docs.microsoft.com/en-us/windows/win32/shutdown/wm-endsession
        //https://www.pinvoke.net/default.aspx/Constants/WM.html
        const int WM_COPYDATA = 0x4A;
        /// <summary>
        /// Both this and WM_DPICHANGED lead WndProc to queue ForceFullUIRefresh, so a resolution or
        /// DPI change redraws the window.
        /// </summary>
        const int WM_DISPLAYCHANGE = 0x007E;
        /// <summary>
        /// WndProc only logs this message and leaves handled false, so the default window procedure
        /// gives the answer to the shutdown query.
        /// </summary>
        const int WM_QUERYENDSESSION = 0x0011;
        const int WM_ENDSESSION = 0x0016;
        /// <summary>
        /// For this message the low four bits of wParam are used by the system, so WndProc masks
        /// them off before comparing with the SC_ values below.
        /// </summary>
        const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// A left click on the non-client area whose hit-test code is HTCAPTION starts a title-bar
        /// drag; WndProc swallows it while _isMoveLocked is true.
        /// </summary>
        const int WM_NCLBUTTONDOWN = 0x00A1;
        const int HTCAPTION = 0x0002;
        /// <summary>
        /// These three system commands are blocked while _isMoveLocked is true; an unblocked
        /// SC_CLOSE also sets _isUserClose.
        /// </summary>
        const int SC_CLOSE = 0xF060;
        const int SC_MINIMIZE = 0xF020;
        const int SC_MAXIMIZE = 0xF030;
        const int WM_DPICHANGED = 0x02E0;
        
        /// <summary>
        /// Sequential layout matches the Win32 COPYDATASTRUCT, so Marshal.PtrToStructure can read
        /// it from the lParam of WM_COPYDATA. WndProc only reads lpData, treating it as a pointer
        /// to a MsgCmd.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public UIntPtr dwData;
            public uint cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Three 4-byte integers in sequence, 12 bytes in all. HandleMessage acts only on module 1
        /// with command 1 and then treats value as a process id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MsgCmd
        {
            [MarshalAsAttribute(UnmanagedType.I4)]
            public int module;

            [MarshalAsAttribute(UnmanagedType.I4)]
            public int command;

            [MarshalAsAttribute(UnmanagedType.I4)]
            public int value;
        }
        #endregion

        #region Main UI Member Variables
        /// <summary>
        /// True from the moment HandleMessage dims the window until the watched process exits;
        /// while set, WndProc drops close, minimize, maximize and caption drags.
        /// </summary>
        bool _isMoveLocked = false;
        /// <summary>
        /// Set by WndProc when an SC_CLOSE system command arrives, whether from the system menu or
        /// the caption close button.
        /// </summary>
        private bool _isUserClose = false;

        #region Performance Viewer Connection Member Variables
        public bool IsPerformancePipeConnectionSuccess = false;
        RPCPerformancePipe PerfViewerPipeClient = null;
        /// <summary>
        /// Replaced on each call of StartPerformanceViewerConnection; the token source below
        /// belongs to the latest task, and a still-running earlier task has its source cancelled
        /// first.
        /// </summary>
        System.Threading.Tasks.Task PipeConnectionWithPerfViewerTask = null;
        CancellationToken PipeConnectionWithPerfViewerCancellationToken;
        CancellationTokenSource PipeConnectionWithPerfViewerCancellationTokenSource;
        uint PerformanceHardWareStatus = 0;
        /// <summary>
        /// Starts as null.
        /// </summary>
        List<CodeEngineConnectionDetails> PerformanceViewerSessionDetailsList = null;
        bool SystemThemeEventIsSet = false;
        /// <summary>
        /// pvAttribute is passed by reference and cbAttribute must give its byte size, which is
        /// sizeof(int) for DWMWA_USE_IMMERSIVE_DARK_MODE.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, int dwAttribute, ref int pvAttribute, int cbAttribute);
        const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        #endregion

        private List<GetHostStateDetails> GetHostStateDetailsList = null;
        private bool ReconnectionSuccess = false;
        private bool IsContextMenuOperationOpen = false;
        private RelayCommand hostOperationCmd = null;
        private RelayCommand groupOperationCmd = null;
        GalviRio.Launch.CoreViewerPipeServer CoreViewerPipeServer = null;
        private List<ActiveConnectionDetails> ActiveConnectionDetailsList = null;
        private List<AttendedSessionIDDetails> ActiveAttendedConnectionDetailsList = null;
        public List<RemoteHostModel> CompleteHostList = new List<RemoteHostModel>();
        ObservableCollection<RemoteHostModel> _remotehostobscoldata = new ObservableCollection<RemoteHostModel>();
        public Task GetGroupDetailsTask = null;
        CancellationToken GetGroupDetailsCancellationToken;
        CancellationTokenSource GetGroupDetailsCancellationTokenSource;
        public Task GetSchedulerDetailsTask = null;
        CancellationToken GetSchedulerDetailsCancellationToken;
        CancellationTokenSource GetSchedulerDetailsCancellationTokenSource;
        public bool IsFreshLogin = false;
        public bool IsInitialLogin = false;
        public List<RemoteHostModel> CompleteHostListScheduler = new List<RemoteHostModel>();
        public List<ResourceDetails> ResourcesDetailsList = new List<ResourceDetails>();
        public List<SchedulerDetails> SchedulerDetailsList = new List<SchedulerDetails>();
        public List<ResourceSchedulerGroup> ResourceSchedulerGroupList = new List<ResourceSchedulerGroup>();
        ObservableCollection<RemoteHostModel> _remotehostobscoldataScheduler = new ObservableCollection<RemoteHostModel>();

        private bool _isSchedulerUI = false;

        public Thread FilterThread = null;

        public Thread RemoteToScheduleSwitchThread = null;

        public bool isCompactUI = false;
        ///<summary>
        /// bUIWebSocketFailed - using for set true when UI websocket fail to closed and get set false when UI websocket->WebSocketMaxRetryEventHandler
        ///</summary>
        /// 
        public bool bUIWebSocketFailed = false;

        public bool IsWindows7orAbove = true;
        public bool IsWindows10orAbove = false;

        public bool IsDualConnectButton;

        public bool isCreatedByCurrentMachine = false;

        public ToastPopUP HostToastPopUPObj;
        public HideToastPopUp HideToastPopUpObj = null;

        public TrayNotifyIcon TrayNotifyIconObj;

        public ProxySetting objProxySetting;
        StickyNote stickyNote = null;

        public NetWorkErrorWindow NetWorkErrorWindowObj;

        private double CurrentMainUITreeViewBroderWidth = 0.0;

        /// <summary>
        /// The SWP_ flags are combined as uFlags for SetWindowPos; NOMOVE together with NOSIZE
        /// makes the call ignore the X, Y, cx and cy arguments.
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_SHOWWINDOW = 0x0040;
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public UpgradeBox objUpgradeBox = null;

        public bool IsShowLoginGrid = false;
        public bool strReInstall = true;

        public bool bUserSettingsChanged = false;
        public bool IsEnableNotNowIsVisible = false;
        public bool bUserAccountPlaneChanged = false;

        public bool bRefreshButtonClick = false;

        public bool bWindowsStoreApp = false;
        public RPCWebSocketClient webSockForHostList = null;
        public RPCWebSocketClient restartWebSockForHostList = null;
        public RPCWebSocketClient webSocketForAttended = null;

        /// <summary>
        /// Starts as IntPtr.Zero, meaning no handle is held yet.
        /// </summary>
        public IntPtr _ScreenStateNotify = IntPtr.Zero;
        #endregion

        public VirtualDisplay VirtualDisplayObj = null;

        private int lowerWrapItemCount;
        private HorizontalAlignment lowerbannersCPHA;
        private bool IsSchedulerScrollBarVisible;
        private bool IsScrollBarVisible;
        private Point LastMouseDownPoint;
        private bool IsDraggingTreeViewItem;
        private RemoteHostModel LastCtrlKeyboardNavigationItem;
        private RemoteHostModel LastMouseOverItem;
        private RemoteHostModel MouseDownHostItem;
        /// <summary>
        /// Public list that starts empty, so readers never see null.
        /// </summary>
        public List<RemoteHostModel> SelectedItemsList = new List<RemoteHostModel>();
        private RemoteHostModel LastShiftItem;
        private RemoteHostModel LastCtrlItem;

        /// <summary>
        /// The argument arrives as object and is cast here. A value of another type throws
        /// InvalidCastException, which is only logged, so the caller never sees a failure. The
        /// policy update runs only for a full suite or a regular host.
        /// </summary>
        public void UpdatePerformanceHostJsonComputerSetting(object performanceHostJsonComputerSettingsObj)
        {
            try
            {
                PerformanceHostComputerSettings performanceHostComputerSettings = (PerformanceHostComputerSettings)performanceHostJsonComputerSettingsObj;

                if (IsFullSuite() || IsRegularHost())
                {
                    PerformanceHostJson.GetInstance.UpdateComputerSettingsJsonForPolicy(performanceHostComputerSettings);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @ UPHJC [" + e.ToString());
            }
        }

        /// <summary>
        /// Unlike the other update methods here, this one applies no suite or host check, so every
        /// caller's change reaches the JSON store. UpdatePerformanceHostJsonUserType uses it for
        /// the AllowWindowsLogin preference.
        /// </summary>
        public void UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference hostCodecPeferenceEnum, bool value)
        {
            try
            {
                Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Preference Change Cmd : " + hostCodecPeferenceEnum.ToString() + ", value : " + value.ToString());
                PerformanceHostJson.GetInstance.UpdateJsonSettingPreferenceChange(hostCodecPeferenceEnum, value);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonPreferenceChange : " + ex.ToString());
            }
        }

        /// <summary>
        /// When Login in DesktopIconClick is not "true", only MachineID and HostConfigured are
        /// filled. The other PerformanceHostLogin fields keep their defaults and are still written,
        /// so the stored login section shows a logged-out host.
        /// </summary>
        private void UpdatePerformanceHostJsonLogin()
        {
            try
            {
                // Excluding NA because it does not allow to login 
                if (IsFullSuite() || IsRegularHost())
                {
                    Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Login");
                    PerformanceHostLogin performanceHostLogin = new PerformanceHostLogin();
                    string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
                    performanceHostLogin.MachineID = machineID;
                    performanceHostLogin.HostConfigured = IsMachineConfigured();
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        performanceHostLogin.Login = true;
                        performanceHostLogin.EmailAddress = UserName;
                        // The display name is stored under the email address as key in the "AT"
                        // section, while the token below lives in a section named after that
                        // email.
                        performanceHostLogin.UserName = ConfigurationIniFile.GetInstance.Read(UserName, "AT");
                        performanceHostLogin.Token = ConfigurationIniFile.GetInstance.Read("HostAT", UserName);
                        string broker = ConfigurationIniFile.GetInstance.Read("WB", "Broker");

                        if (!string.IsNullOrEmpty(broker))
                        {
                            broker = "wss://" + broker;
                        }
                        performanceHostLogin.Broker = broker;
                        // add personal key here, Personal key is not a part of user type without login it will give undefined in json creation
                        Boolean enablePersonalKeyValue;
                        string personalKeyValue;
                        // The personal key is filled only on the logged-in path;
                        // GetHostPersonalKeyDetails returns false and an empty key when the
                        // machine is not configured.
                        GetHostPersonalKeyDetails(out enablePersonalKeyValue, out personalKeyValue);
                        performanceHostLogin.EnablePersonalKey = enablePersonalKeyValue;
                        performanceHostLogin.PersonalKey = personalKeyValue;

                        // Windows authentication is turned on only when ObjUt.User is true and the
                        // per-user AllowWinAuth value is exactly "1"; any other case leaves the
                        // default.
                        if (this.ObjUt.User && (ConfigurationIniFile.GetInstance.Read("AllowWinAuth", UserName) == "1"))
                        {
                            performanceHostLogin.EnableWindowsAuth = true;
                        }
                        if (ConfigurationIniFile.GetInstance.Read("RemoveWallpaper", "General Settings") == "1")
                        {
                            performanceHostLogin.RemoveWallpaper = true;
                        }
                        if(ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings") == "1")
                        {
                            performanceHostLogin.showAccessDetails = true;
                        }

                    }
                    PerformanceHostJson.GetInstance.UpdateJsonSettingOnLogin(performanceHostLogin);
                    // The log copy is an anonymous object listing chosen fields, so Token and
                    // PersonalKey are written to the JSON store but not to the log.
                    string asString = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    {
                        performanceHostLogin.MachineID,
                        performanceHostLogin.HostConfigured,
                        performanceHostLogin.Login,
                        performanceHostLogin.EmailAddress,
                        performanceHostLogin.UserName,
                        performanceHostLogin.Broker,
                        performanceHostLogin.EnablePersonalKey,
                        performanceHostLogin.EnableWindowsAuth,
                        performanceHostLogin.RemoveWallpaper,
                        performanceHostLogin.showAccessDetails
                    });
                    Log.WriteLogFile("Performance Host : Login : " + asString);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonLogin : " + e.ToString());
            }
        }

        /// <summary>
        /// For an account owner (ObjUt.User false), the AllowWindowsLogin preference is pushed
        /// first from the per-user AWL value, where "1" means true. File transfer and restart then
        /// start enabled and can only be switched off for a sub user.
        /// </summary>
        private void UpdatePerformanceHostJsonUserType()
        {
            try
            {
                Log.WriteLogFile("Performance Host : Updated Performance Host Json File during UserType");
                string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (!this.ObjUt.User)
                {
                    bool isAllowWindowsLogon = ConfigurationIniFile.GetInstance.Read(UserName, "AWL") == "1";
                    UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.AllowWindowsLogin, isAllowWindowsLogon);
                }
                PerformanceHostUserType performanceHostUserType = new PerformanceHostUserType();
                // we don't want to block perf viewiers have to connect with basic features in start up.                
                performanceHostUserType.EnableFileTransfer = true;
                performanceHostUserType.EnableRestart = true;
                string userType = GetUserTypeInfoForPerformance();
                // The comparison lowercases the type first, so "Sub User" also matches. For
                // example, FTAllowed "0" with RemoteReboot "1" gives EnableFileTransfer false and
                // EnableRestart true.
                if (!string.IsNullOrEmpty(userType) && userType.ToLower() == "sub user")
                {
                    if (ConfigurationIniFile.GetInstance.Read("FTAllowed", UserName) == "0")
                    {
                        performanceHostUserType.EnableFileTransfer = false;
                    }
                    if (ConfigurationIniFile.GetInstance.Read("RemoteReboot", UserName) == "0")
                    {
                        performanceHostUserType.EnableRestart = false;
                    }
                }
                PerformanceHostJson.GetInstance.UpdateJsonSettingUserType(performanceHostUserType);
                string asString = Newtonsoft.Json.JsonConvert.SerializeObject(performanceHostUserType);
                Log.WriteLogFile("Performance Host : UserType : " + asString);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonUserType : " + e.ToString());
            }
        }

        /// <summary>
        /// Not login in create login performace object if anything not there will be null.
        /// </summary>
        private void UpdatePerformanceHostJsonLogout()
        {
            try
            {
                Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Logout");
                PerformanceHostLogin performanceHostLogin = new PerformanceHostLogin();
                PerformanceHostJson.GetInstance.UpdateJsonSettingOnLogin(performanceHostLogin);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonLogout : " + e.ToString());
            }
        }

        /// <summary>
        /// Re-reads the key through GetHostPersonalKeyDetails, so an unconfigured machine writes
        /// false and an empty key, no matter what is stored.
        /// </summary>
        private void UpdatePerformanceHostJsonSetChangePersonalKey()
        {
            try
            {
                Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Personal Key change");
                Boolean enablePersonalKeyValue;
                string personalKeyValue;
                GetHostPersonalKeyDetails(out enablePersonalKeyValue, out personalKeyValue);
                PerformanceHostJson.GetInstance.UpdateJsonSettingPersonalKey(enablePersonalKeyValue, personalKeyValue);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonSetChangePersonalKey : " + e.ToString());
            }
        }

        /// <summary>
        /// When the machine is not configured, HostConfigured, the personal key fields and Token
        /// keep their defaults. Disabling therefore also clears the stored key and token.
        /// </summary>
        private void UpdatePerformanceHostJsonEnableDisable()
        {
            try
            {
                Log.WriteLogFile("Performance Host : Updated Performance Host Json File during Enable/Disable");
                PerformanceHostConfigure performanceHostConfigure = new PerformanceHostConfigure();
                if (IsMachineConfigured())
                {
                    performanceHostConfigure.HostConfigured = true;
                    Boolean enablePersonalKeyValue;
                    string personalKeyValue;
                    GetHostPersonalKeyDetails(out enablePersonalKeyValue, out personalKeyValue);
                    performanceHostConfigure.EnablePersonalKey = enablePersonalKeyValue;
                    performanceHostConfigure.PersonalKey = personalKeyValue;
                    string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    performanceHostConfigure.Token = ConfigurationIniFile.GetInstance.Read("HostAT", UserName);
                   
                }
                PerformanceHostJson.GetInstance.UpdateJsonSettingHostConfigureState(performanceHostConfigure);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ UpdatePerformanceHostJsonEnableDisable : " + e.ToString());
            }
        }

        /// <summary>
        /// Both outputs are set before the try block, so any exception leaves false and an empty
        /// string. The enable flag is derived only from whether a key was found. A sub user
        /// (ObjUt.User true) always reads the key, while an owner reads it only when IsDefaultkey
        /// is not "1".
        /// </summary>
        private void GetHostPersonalKeyDetails(out Boolean isEnablePersonalKey, out string personalKey)
        {
            isEnablePersonalKey = false;
            personalKey = String.Empty;
            try
            {
                if (IsMachineConfigured())
                {
                    if (this.ObjUt.User)  //for sub users,need to show  PK if it is configured                   
                    {
                        personalKey = GetSelfMachinePersonalKey();
                    }
                    else //for account owner no check for property isDefault key,need to show  PK if it is configured 
                    {
                        if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") != "1")
                        {
                            personalKey = GetSelfMachinePersonalKey();
                        }
                    }
                }
                if (!string.IsNullOrEmpty(personalKey))
                {
                    isEnablePersonalKey = true;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ GetHostPersonalKeyDetails : " + e.ToString());
            }
        }

        /// <summary>
        /// Decrypts the stored Access Password. When isPKUnicode is "1", the result is further
        /// converted from Base64. If decryption or conversion throws, the method logs the error and
        /// returns the empty string it started with.
        /// </summary>
        private string GetSelfMachinePersonalKey()
        {
            string personalKey = string.Empty;
            try
            {
                string accessPasswordstr = CommonMethods.AesHostKeyDecrypt(ConfigurationIniFile.GetInstance.Read("Access Password", "RegSettings")); 
                if (ConfigurationIniFile.GetInstance.Read("isPKUnicode", "RegSettings") == "1")
                {
                    personalKey = UnicodeConversionUtility.GetInstance.ConvertFromBase64(accessPasswordstr, "0");
                }
                else
                {
                    personalKey = accessPasswordstr;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : E @ GetSelfMachinePersonalKey : " + e.ToString());
            }
            return personalKey;
        }

        /// <summary>
        /// Starts the notification pipe client only in deep-integration mode; otherwise it only
        /// logs, and no connect or disconnect messages arrive.
        /// </summary>
        public void LaunchPipeConnectionWithPerformanceHostService()
        {
            try
            {
                if (this.IsPerformanceHostDeepIntegration)
                {
                    Log.WriteLogFile("Start AcessNotificationPipe");
                    RPCPipeWithPerformanceService.StartAccessDetailPipeClient("AcessNotificationPipe");
                }
                else
                {
                    Log.WriteLogFile("It's not a Performance Host DeepIntegration so not starting AcessNotificationPipe");
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @ LaunchPipeConnectionWithPerformanceHostService [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Messages have the form code|name|machine|authType, and missing parts become empty
        /// strings. A name that is present but blank becomes "Unknown". For example,
        /// 1001|"V"|M1|Key adds viewer M1 named V (Key). A message without a machine name is
        /// ignored for both connect and disconnect.
        /// </summary>
        public void OnPipeMessageReceivedFromPerformanceService(string notificationPipeName, string message)
        {
            try
            {
                Log.WriteLogFile(notificationPipeName + " -> OnPipeMessageReceivedFromPerformanceService : " + message);
                string[] msgArr = message.Split('|');
                string msgCode = msgArr[0];
                string Field1 = msgArr.Length > 1 ? string.IsNullOrWhiteSpace(msgArr[1]) ? "Unknown" : msgArr[1] : string.Empty;
                string viewerMachineName = msgArr.Length > 2 ? msgArr[2] : string.Empty;
                string authType = msgArr.Length > 3 ? msgArr[3] : string.Empty;

                if (msgCode == "1001")//for Viewer Connect message
                {
                    if (!string.IsNullOrWhiteSpace(viewerMachineName))
                    {
                        // Only the outer double quotes are stripped, and the auth type is appended
                        // in parentheses when one was sent.
                        Field1 = Field1.Trim('\"');
                        if (!string.IsNullOrEmpty(authType))
                        {
                            Field1 = Field1 + " (" + authType + ")";
                        }
                        ConnectedViewerInfoClass cvInfoItem = new ConnectedViewerInfoClass();
                        cvInfoItem.viewerMachineID = viewerMachineName;
                        cvInfoItem.viewerName = Field1;
                        AddToPerformanceConnectedViewers(cvInfoItem);
                        // Each change to the viewer list is followed by ShowSelfMachineDetails, so
                        // the shown details reflect the new list.
                        ShowSelfMachineDetails();
                    }
                }
                else if (msgCode == "1002")//for Viewer Disconnect message
                {
                    if (!string.IsNullOrWhiteSpace(viewerMachineName))
                    {
                        RemoveFromPerformanceConnectedViewers(viewerMachineName);
                        ShowSelfMachineDetails();
                    }
                }
                else if (msgCode == "1005") //Duplicate AccessPipe connection available
                {
                    // Code 1005 starts a client on a pipe with a different name from the one
                    // opened in LaunchPipeConnectionWithPerformanceHostService.
                    RPCPipeWithPerformanceServiceForDetails.StartAccessDetailPipeClient("AcessDetailsNotificationPipe");
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Host : Exception @ OnPipeMessageReceivedFromPerformanceService [" + e.Message + "]");
            }
        }

        /// <summary>
        /// Looks up by exact, case-sensitive machine id without taking
        /// _lockObjectPerfViewersConnections.
        /// </summary>
        public bool IsPerformanceConnectedViewer(string viewerMachineId)
        {
            if (this.AllConnectedPerformanceViewersList.FirstOrDefault(x => x.viewerMachineID == viewerMachineId) != null)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the same list instance that the add, remove and clear paths modify.
        /// </summary>
        private List<ConnectedViewerInfoClass> GetPerformanceConnectedViewers()
        {
            return AllConnectedPerformanceViewersList;
        }

        /// <summary>
        /// Removing any entry with the same machine id before adding keeps at most one entry per
        /// id. A reconnecting viewer therefore replaces its earlier name and auth type.
        /// </summary>
        private void AddToPerformanceConnectedViewers(ConnectedViewerInfoClass cvInfoItem)
        {
            lock (_lockObjectPerfViewersConnections)
            {
                RemovePerformanceConnectedViewers(cvInfoItem.viewerMachineID);
                AllConnectedPerformanceViewersList.Add(cvInfoItem);
            }
        }

        private void RemoveFromPerformanceConnectedViewers(string viewerMachineID)
        {
            lock (_lockObjectPerfViewersConnections)
            {
                RemovePerformanceConnectedViewers(viewerMachineID);
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold _lockObjectPerfViewersConnections. It
        /// removes only the first match and does nothing when the id is absent.
        /// </summary>
        private void RemovePerformanceConnectedViewers(string viewerMachineID)
        {
            ConnectedViewerInfoClass cvToRemove = AllConnectedPerformanceViewersList.FirstOrDefault(x => x.viewerMachineID == viewerMachineID);

            if (cvToRemove != null)
            {
                AllConnectedPerformanceViewersList.Remove(cvToRemove);
            }
        }

        public void ClearFromPerformanceConnectedViewers()//while stopping access pipe
        {
            lock (_lockObjectPerfViewersConnections)
            {
                AllConnectedPerformanceViewersList.Clear();
            }
        }
        #region InterProcess Communication to handle instances
        /// <summary>
        /// The window handle exists from this point on, so this is where the message hook can be
        /// attached.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            InterProcessCommunication();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the block synchronously on the UI thread. If the handle is still
        /// zero, no hook is added, and WM_COPYDATA commands and the move lock then have no effect.
        /// </summary>
        public void InterProcessCommunication()
        {
            var helper = new WindowInteropHelper(this);
            this.Dispatcher.Invoke(() =>
            {

                try
                {
                    if (helper.Handle != IntPtr.Zero)
                        HwndSource.FromHwnd(helper.Handle).AddHook(WndProc);
                }
                catch (Exception ex) { Log.WriteLogFile("E @ InterProcessCommunication() Adding Hook Exception : " + ex.ToString()); }
            });
            Log.WriteLogFile("InterProcessCommunication() Started ");
        }

        /// <summary>
        /// Always returns IntPtr.Zero. It sets handled to true only for WM_COPYDATA and for
        /// commands or drags blocked by the move lock, so every other message still reaches the
        /// default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                //This method will be called whenever a windows message event occurs  
                if (msg == WM_COPYDATA)
                {
                    // lParam points to the sender's COPYDATASTRUCT, and its lpData is read as a
                    // MsgCmd, so the sender must place the three integers in that order.
                    COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                    MsgCmd msgCmd = (MsgCmd)Marshal.PtrToStructure(cds.lpData, typeof(MsgCmd));
                    HandleMessage(msgCmd);
                    handled = true;
                }
                else if (msg == WM_SYSCOMMAND)
                {
                    // Example: a wParam of 0xF061 becomes 0xF060 after masking and is treated as
                    // SC_CLOSE.
                    int cmd = wParam.ToInt32() & 0xFFF0;
                    if (_isMoveLocked && (cmd == SC_CLOSE || cmd == SC_MINIMIZE || cmd == SC_MAXIMIZE))
                    {
                        handled = true;
                        return IntPtr.Zero; // block the command
                    }
                    if (cmd == SC_CLOSE)
                    {
                        _isUserClose = true;
                        Log.WriteLogFile("WM_SYSCOMMAND SC_CLOSE received: user initiated close.");
                    }
                }
                else if (msg == WM_QUERYENDSESSION)
                {
                    Log.WriteLogFile("******Shutdown popup detected! Preparing for shutdown*******");
                    // Leaving handled false lets the default window procedure answer the query, so
                    // this window does not hold up the shutdown.
                    handled = false;
                }
                else if (msg == WM_ENDSESSION && wParam.ToInt32() == 1)
                {
                    Log.WriteLogFile("******System is now shutting down.************");
                }
                else
                {
                    if (_isMoveLocked && msg == WM_NCLBUTTONDOWN && wParam.ToInt32() == HTCAPTION)
                    {
                        handled = true;
                        return IntPtr.Zero; // block the drag
                    }
                    if (msg == WM_DISPLAYCHANGE || msg == WM_DPICHANGED)
                    {
                        try
                        {
                            // Queued at Background priority so the refresh runs after pending
                            // layout and input work. Any failure to queue it is ignored so message
                            // processing carries on.
                            this.Dispatcher.BeginInvoke(new Action(ForceFullUIRefresh), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ WndProc() Exception : " + ex.ToString());
            }
            return IntPtr.Zero;
        }

        protected override void OnActivated(EventArgs e)
        {
            try
            {
                base.OnActivated(e);
                // ContextIdle runs the refresh only after the dispatcher has finished
                // higher-priority work from the activation.
                Dispatcher.BeginInvoke(new Action(ForceFullUIRefresh), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OnActivated()  : [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Switching the logo grid to Collapsed and back forces WPF to measure and arrange it
        /// again. The whole window is then invalidated. The two try blocks are separate, so a
        /// failure in the logo step still lets the window refresh run.
        /// </summary>
        private void ForceFullUIRefresh()
        {
            try
            {
                grdLogoGrid.Visibility = Visibility.Collapsed;
                grdLogoGrid.Visibility = Visibility.Visible;
                grdLogoGrid.InvalidateMeasure();
                grdLogoGrid.InvalidateArrange();
                grdLogoGrid.InvalidateVisual();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ForceFullUIRefresh : [" + ex.ToString() + "]");
            }

            try
            {

                this.InvalidateVisual();
                this.UpdateLayout();

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ForceFullUIRefresh-1 : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Module 1 with command 1 restores a minimized window and subscribes to the exit of the
        /// process whose id is in value. It then dims the window to 0.3 opacity, stops hit testing
        /// and sets the move lock. All other module and command pairs are only logged.
        /// </summary>
        private void HandleMessage(MsgCmd msgCmd)
        {
            Log.WriteLogFile(string.Format("HandleMessage() - Received From Module -> Module : {0}, Command : {1}, Value : {2}", msgCmd.module, msgCmd.command, msgCmd.value));
            try
            {
                if (msgCmd.module == 1 && msgCmd.command == 1)
                {
                    if (this.WindowState == WindowState.Minimized)
                        this.WindowState = WindowState.Normal;

                    // This runs before the window is dimmed. If no process has that id,
                    // GetProcessById throws ArgumentException, and the catch block keeps the
                    // window at full opacity without setting the lock.
                    SetModuleExistedEvent(msgCmd.value);
                    this.Opacity = 0.3;
                    this.IsHitTestVisible = false;
                    _isMoveLocked = true;
                }
            }
            catch (Exception ex)
            {
                // Restores opacity and hit testing; _isMoveLocked is set only after those steps
                // succeed, so it is still false on this path.
                this.Opacity = 1;
                this.IsHitTestVisible = true;
                Log.WriteLogFile("E @ HandleMessage() Exception : " + ex.ToString());
            }
        }

        /// <summary>
        /// EnableRaisingEvents must be true for Process.Exited to fire. ModuleProcessExited is the
        /// only place that clears the dimming and the move lock.
        /// </summary>
        private void SetModuleExistedEvent(int processId)
        {
            Process process = Process.GetProcessById(processId);

            if (process != null)
            {
                process.EnableRaisingEvents = true;
                process.Exited += ModuleProcessExited;
            }
            else
            {
                Log.WriteLogFile("HandleMessage() : Module Process is Null");
            }
        }

        /// <summary>
        /// Process.Exited is raised on a thread other than the UI thread, so the reset of opacity,
        /// hit testing and the move lock is sent through Dispatcher.Invoke.
        /// </summary>
        private void ModuleProcessExited(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.Opacity = 1;
                this.IsHitTestVisible = true;
                _isMoveLocked = false;
            });
        }

        private IntPtr ApplicationHandle { get; set; }
        #endregion
        /// <summary>
        /// The viewer JSON login is always updated first. In deep-integration mode the method then
        /// returns without starting a pipe task, and otherwise a task starts only when Login in
        /// DesktopIconClick is "true".
        /// </summary>
        void StartPerformanceViewerConnection()
        {
            try
            {
                UpdatePerformanceViewerJsonLogin();
                if (IsPerformanceViewerDeepIntegration)
                    return;
                Log.WriteLogFile("Performance Viewer : StartPerformanceViewerConnection");
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (PipeConnectionWithPerfViewerTask != null && PipeConnectionWithPerfViewerTask.Status == TaskStatus.Running)
                    {
                        // Only a task in the Running state is cancelled. Cancel only signals the
                        // old token, so that task stops only if StartPipeConnectionWithPerfViewer
                        // checks it.
                        PipeConnectionWithPerfViewerCancellationTokenSource.Cancel();
                    }

                    PipeConnectionWithPerfViewerCancellationTokenSource = new CancellationTokenSource();
                    PipeConnectionWithPerfViewerCancellationToken = PipeConnectionWithPerfViewerCancellationTokenSource.Token;
                    // Passing the new token to the Task constructor means that if the token is
                    // cancelled before Start, the task is not run.
                    PipeConnectionWithPerfViewerTask = new Task(StartPipeConnectionWithPerfViewer, PipeConnectionWithPerfViewerCancellationToken);
                    PipeConnectionWithPerfViewerTask.Start();
                }
                else
                    Log.WriteLogFile("Performance Viewer : StartPerformanceViewerConnection : Not Launching Perfviewer as Login is not true");
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Viewer : E @ StartPerformanceViewerConnection : " + e.ToString());
            }
        }
    }
}
