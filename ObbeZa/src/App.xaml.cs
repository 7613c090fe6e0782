using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using ObriTo;

namespace ObbeZa
{
    /// <summary>
    /// The program's start: reads the launch arguments into the statics the window and the transfer
    /// engine share, then opens the file-transfer window.
    /// </summary>
    public partial class App : Application
    {
        // Connection to the host, from the launch arguments and the launcher's INI entries.
        public static int connType;
        public static bool suiteLaunch;
        public static bool SuiteReconnect;
        public static string IP = string.Empty;
        public static int port;
        public static string proxy = string.Empty;
        public static string username = string.Empty;
        public static string token = string.Empty;
        public static string proxyTopic = string.Empty;
        public static string hostMacID = string.Empty;
        public static string MACID = string.Empty;
        public static bool ISHostMAC;
        public static string viewermacid = string.Empty;
        public static string uniqueid = string.Empty;
        public static string hostdesc = string.Empty;
        public static string decodedhostdesc = string.Empty;
        public static string hostVersion = string.Empty;
        public static int m_iFTHostVersion;
        public static string hostOsType = string.Empty;
        public static string hostOSUser = string.Empty;
        public static string hostOSPass = string.Empty;
        public static string ViewerLocalIP = string.Empty;
        public static string WebSocketBroker = string.Empty;
        public static bool bunicode;

        // Transfer state shared by the window and the engine's threads.
        public static bool stopFT;
        public static bool abortFT;
        public static bool H2VStop;
        public static bool abortInsufficientSpace;
        public static bool CheckForInsufficientSpace;
        public static Dictionary<int, bool> IsWebSocketFreeDic = new Dictionary<int, bool> { { 0, true }, { 1, true } };
        // The older pieces name the slots of IsWebSocketFreeDic so: one busy flag for each connection.
        public static bool IsWebSocket1Free { get { return IsWebSocketFreeDic[0]; } set { IsWebSocketFreeDic[0] = value; } }
        public static bool IsWebSocket2Free { get { return IsWebSocketFreeDic[1]; } set { IsWebSocketFreeDic[1] = value; } }
        public static bool IsUdpSocket1Free = true;
        public static bool IsUdpSocket2Free = true;
        public static bool IsUdpConnection;
        public static bool IsUdpConnection2;
        public static bool IsEnableUdpConnection;
        public static bool IsEnableUdpConnection2;
        public static bool V2HSwitchToUdp;
        public static bool V2HSwitchToUdp2;
        public static bool H2VSwitchToUdp;
        public static bool H2VSwitchToUdp2;
        public static bool V2HDestPerIssue;
        public static bool V2HReadFailure;
        public static bool V2HPartialTransferFailure;
        public static bool H2VPartialTransferFailure;
        public static bool bContinue;
        public static bool error;
        public static string previousFile1 = string.Empty;
        public static string previousFile2 = string.Empty;
        public static bool P2D;
        public static bool P2LP;

        public static List<string> JsonArray = new List<string>();
        public static bool TestingLogEnable;
        public static string SelectedPrinter = string.Empty;
        public static bool IsFTUIOpen;
        public static string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\RemotePC\";
        public static string strProductname = "RemotePC";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            IniFile.DataPath = dataPath;
            try
            {
                Directory.CreateDirectory(dataPath);
            }
            catch (Exception)
            {
            }

            LaunchArguments args = LaunchArguments.Parse(e.Args);
            if (args == null)
            {
                RPCFTLog.WriteLogFile("ObbeZa : launch arguments missing or unreadable (" + e.Args.Length + ")");
                Shutdown();
                return;
            }
            IP = args.HostIP;
            connType = args.ConnType;
            username = args.UserName;
            hostMacID = args.HostMachineID;
            MACID = args.HostMachineID;
            uniqueid = args.HostMachineID;
            hostdesc = args.HostDescription;
            decodedhostdesc = args.HostDescription;
            hostVersion = args.HostVersion;
            WebSocketBroker = args.Broker;
            proxyTopic = args.ProxyTopic;
            token = args.AccessToken;
            hostOSUser = args.HostOSUser;
            hostOSPass = args.HostOSPass;

            // The host's OS and name encoding, where the launcher wrote them.
            args.ReadHostSettings(new IniFile("RPCSettings.ini").Read);
            hostOsType = args.HostOS;
            ISHostMAC = hostOsType == ((int)RPCConstants.OsType.MacOs).ToString();
            bunicode = args.UnicodeHostName;
            RPCFTLog.WriteLogFile("ObbeZa started : connType [" + connType + "] host OS [" + hostOsType + "] host version [" + hostVersion + "]");

            IsFTUIOpen = true;
            MainWindow = new Browser();
            MainWindow.Show();
        }

        /// <summary>Whether the host answers a ping within 3 seconds.</summary>
        public static bool PingHost(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send(host, 3000).Status == IPStatus.Success;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("PingHost : " + ex.Message);
                return false;
            }
        }

        /// <summary>Windows 8 is NT 6.2.</summary>
        public static bool IsWindows8andAbove()
        {
            return Environment.OSVersion.Version >= new Version(6, 2);
        }
    }
}
