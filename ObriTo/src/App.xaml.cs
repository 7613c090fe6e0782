using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// The program's start: the statics the window and its dialogs read, the start-up switches,
    /// then the main window (OpenMainWindow, in App.Window.cs).
    /// </summary>
    public partial class App : Application
    {
        // Product and paths
        public static string ProductName = "RemotePC";
        public static string InstallPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\";
        public static string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemotePC\\";
        public static string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string CurrentInstalledSetupVersion = string.Empty;
        public static string ShortcutFolderName = "RemotePC";
        public static string PipePartialName = string.Empty;
        public static bool IsWindows7orAbove;
        public static bool IsWindows10orAbove;

        // Start-up switches
        public static bool bShortcutCmdParam;
        public static bool bFromtray;
        public static bool reInstall;
        public static bool bFreshInstall;
        public static bool bRestore;
        public static bool bSimulateLogin;
        public static bool UILaunchedAfterSystemRestarted;
        public static bool bBHSDriverInstallFromDeployementID;

        // Account and role, set from the login answer
        public static bool IsUser;
        public static bool IsSuperAdmin;
        public static bool IsSubAdmin;
        public static bool IsSubUser;
        public static bool IsGroupUser;
        public static bool IsGroupSubAdmin;
        public static string UserPlantype = string.Empty;
        public static string UserTypePlanDescription = string.Empty;
        public static string SSO_User_Name = string.Empty;
        public static string m_LoginPassword = string.Empty;
        public static bool m_bRememberCheck;
        public static bool m_bRememberAutoLogin;
        public static bool bAllowWindowsLogin;
        public static bool isFreshLogin;
        public static bool LoginFirstTime;
        public static bool HasPasswordChanged;
        public static int nAllowedHostCount;
        public static int CurrentHostCount;
        public static string AWLAllowed = string.Empty;

        // Two-step login hand-over
        public static string sRetun2FA = string.Empty;
        public static Dictionary<string, object> oReturn2FA;
        public static string Login2FAVer;

        // Host list and UI state
        public static string LastReadHostList = string.Empty;
        public static Dictionary<string, int> OldHostListData = new Dictionary<string, int>();
        public static bool AppBusy;
        public static bool IfGroupIsExpanded;
        public static bool IfExpandCollapseClick;
        public static bool IsListEmpty;
        public static bool isRefreshActive;
        public static bool showErrorMessage;
        public static bool IsDoubleClick;
        public static bool IsRemoveCalledFromSettings;
        public static int IsShowRecentlyAlways;
        public static string ConnectedHost = string.Empty;
        public static string FTCurrentHostPageMachineID = string.Empty;

        // Viewer and connection
        public static int bDeep;
        /// <summary>Set by the websocket client when the server's certificate fails.</summary>
        public static bool bCertfailed { get { return WebSocketClient.RPCWebSocketClient.bCertfailed; } set { WebSocketClient.RPCWebSocketClient.bCertfailed = value; } }
        public static bool IsPerformancePipeConnectionSuccess;
        public static Dictionary<string, string> ProxyFullList = new Dictionary<string, string>();
        public static Dictionary<string, string> ProxyRtt = new Dictionary<string, string>();

        /// <summary>Lets the JSON queue's consumer through once for each message put in.</summary>
        public static Semaphore semaphore = ObriTo.Common.CQJson.semaphore;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);
            // The INI files and the log live in the data folder.
            IniFile.DataPath = dataPath;

            Version os = Environment.OSVersion.Version;
            IsWindows7orAbove = os >= new Version(6, 1);
            IsWindows10orAbove = os.Major >= 10;

            foreach (string arg in e.Args)
            {
                switch (arg.Trim().TrimStart('-', '/').ToLower())
                {
                    case "shortcut": bShortcutCmdParam = true; break;
                    case "reinstall": reInstall = true; break;
                    case "freshinstall": bFreshInstall = true; break;
                    case "restore": bRestore = true; break;
                }
            }

            IniFile ini = new IniFile("RPCSettings.ini");
            PipePartialName = ini.Read("Pipe", "General Settings").Trim();
            CurrentInstalledSetupVersion = ini.Read("ProductVersion", "General Settings");
            UILaunchedAfterSystemRestarted = ini.Read("UILaunchedAfterSystemRestart", "General Settings").Trim() == "true";
            RPCSuiteLog.WriteLogFile("App start [" + Version + "] args [" + string.Join(" ", e.Args) + "]");

            OpenMainWindow();
        }

        /// <summary>Opens the main window and starts what the window leaves to the App.</summary>
        partial void OpenMainWindow();

        /// <summary>The account type ("1" for a lone free account) that the login wrote for the signed-in user.</summary>
        public static string LAccountType()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            return ini.Read("Account_type", ini.Read("Username", "DesktopIconClick")).Trim();
        }

        /// <summary>
        /// Puts a shortcut to this program in the user's Startup folder, so it starts with Windows: the
        /// links that CalvaBexWindowsStarup_Unchecked removes. RemotePC starts by the INI flag alone.
        /// </summary>
        public static void CreateStartupLink()
        {
            string linkName;
            if (ProductName == "CalvaBex")
                linkName = "CalvaBexUIU.lnk";
            else if (ProductName == "RPCViewer")
                linkName = "RPCViewerUIU.lnk";
            else
                return;
            string linkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), linkName);
            object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            object link = shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { linkPath });
            Type linkType = link.GetType();
            linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { Assembly.GetExecutingAssembly().Location });
            linkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { InstallPath });
            linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
            RPCSuiteLog.WriteLogFile("Startup link created [" + linkPath + "]");
        }

        /// <summary>The IPv4 address of the first working adapter of the given type, or "".</summary>
        public static string GetLocalIPv4(NetworkInterfaceType type)
        {
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == type && item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            return ip.Address.ToString();
                    }
                }
            }
            return string.Empty;
        }
    }
}
