using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using GalviRio.CommonClasses;
using Microsoft.Win32;

namespace GalviRio
{
    /// <summary>
    /// Helpers the suite's windows share: message boxes and notifications, the running viewers'
    /// windows, proxy settings, OS and machine details, the personal-key encryption and the e-mail
    /// alerts.
    /// </summary>
    public class CommonMethods
    {
        private static readonly object _lockObject = new object();
        private static CommonMethods instance = null;

        public static CommonMethods GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new CommonMethods();
                        }
                    }
                }
                return instance;
            }
        }

        private CommonMethods()
        {
        }

        /// <summary>The message box on screen, so that it can be closed from elsewhere.</summary>
        public RPCMsgBox objMessageBox { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);
        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
        [DllImport("powrprof.dll")]
        private static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, out IntPtr ActivePolicyGuid);
        [DllImport("powrprof.dll")]
        private static extern uint PowerReadACValue(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingGuid, ref Guid PowerSettingGuid, ref int Type, out int Buffer, ref uint BufferSize);
        [DllImport("powrprof.dll")]
        private static extern uint PowerReadDCValue(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingGuid, ref Guid PowerSettingGuid, ref int Type, out int Buffer, ref uint BufferSize);

        private static Guid GUID_SLEEP_SUBGROUP = new Guid("238C9FA8-0AAD-41ED-83F4-97BE242C8F20");
        private static Guid GUID_SLEEP_AFTER = new Guid("29F6C1DB-86DA-48C5-9FDB-F2B67B1F44DA");
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        #region Message boxes and notifications

        public bool ShowMessageBoxDialogWindow(string title, string message, RPCMessageBoxOperation operation)
        {
            bool result = false;
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    objMessageBox = new RPCMsgBox(title, message, true, operation);
                    result = objMessageBox.ShowDialog() == true;
                    objMessageBox = null;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowMessageBoxDialogWindow : " + ex.ToString());
            }
            return result;
        }

        public bool ShowLogOutMessageBoxDialogWindow(string message)
        {
            return ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), message, RPCMessageBoxOperation.Default);
        }

        /// <summary>
        /// Shows a message in a small window at the bottom right of the screen that closes itself
        /// after the given seconds; the callers give the seconds with either flag (a session notice
        /// stays up for 15 with false), so the flag does not keep the window open.
        /// </summary>
        public void DisplayNotification(string message, bool autoClose = true, int seconds = 5)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TextBlock text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) };
                    Window notification = new Window
                    {
                        Content = text,
                        Width = 320,
                        SizeToContent = SizeToContent.Height,
                        WindowStyle = WindowStyle.ToolWindow,
                        ResizeMode = ResizeMode.NoResize,
                        Topmost = true,
                        ShowInTaskbar = false,
                        ShowActivated = false,
                        Title = ProductInfo.Name
                    };
                    notification.Loaded += (s, e) =>
                    {
                        notification.Left = SystemParameters.WorkArea.Right - notification.ActualWidth - 8;
                        notification.Top = SystemParameters.WorkArea.Bottom - notification.ActualHeight - 8;
                    };
                    DispatcherTimer closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                    closeTimer.Tick += (s, e) => { closeTimer.Stop(); notification.Close(); };
                    closeTimer.Start();
                    notification.Show();
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisplayNotification : " + ex.ToString());
            }
        }

        public void ShowAboutCalvaBexDialogWindow()
        {
            ShowAboutRemotePCDialogWindow();
        }

        public void ShowAboutRemotePCDialogWindow()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() => new AboutRemotePC().ShowDialog()));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowAboutRemotePCDialogWindow : " + ex.ToString());
            }
        }

        /// <summary>Lets the button redraw at once (it keeps a stale focus look otherwise).</summary>
        public void Refresh(Button button)
        {
            button.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        #endregion

        #region Running viewers

        public IntPtr GetHandleWindow(string title)
        {
            return FindWindow(null, title);
        }

        private static bool BringFront(IntPtr handle)
        {
            StaticElements.BringWindowForeground(handle);
            return handle != IntPtr.Zero;
        }

        /// <summary>Main window of a running process of the given exe whose title contains the text.</summary>
        private IntPtr GetProcessWindow(ExeNameEnum exe, string titlePart)
        {
            try
            {
                string processName = Path.GetFileNameWithoutExtension(SetupProductTypeMapping.GetInstance.GetExeName(exe));
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    if (process.MainWindowTitle != "" && process.MainWindowTitle.Contains(titlePart))
                    {
                        return process.MainWindowHandle;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetProcessWindow : " + ex.ToString());
            }
            return IntPtr.Zero;
        }

        public IntPtr GetClassicCoreViewerRunningHandle(string hostDescription)
        {
            return GetProcessWindow(ExeNameEnum.CoreViewer, hostDescription + " - ");
        }

        public IntPtr GetPerformanceCoreViewerRunningHandle(string hostDescription)
        {
            return GetHandleWindow(hostDescription + " - " + RpcAppDefName + " Performance");
        }

        private static string RpcAppDefName
        {
            get { return ProductInfo.Name; }
        }

        public bool IsClassicCoreViewerRunningAndBringFront(string hostDescription)
        {
            return BringFront(GetClassicCoreViewerRunningHandle(hostDescription));
        }

        public bool IsPerformanceCoreViewerRunningAndBringFront(string hostDescription)
        {
            return BringFront(GetPerformanceCoreViewerRunningHandle(hostDescription));
        }

        public bool IsClassicFTRunningAndBringFront(string hostDescription)
        {
            return BringFront(GetProcessWindow(ExeNameEnum.FileTransfer, "File Transfer : " + hostDescription));
        }

        public bool IsPerformanceFTRunningAndBringFront(string hostDescription)
        {
            return BringFront(GetHandleWindow("File Transfer to " + hostDescription));
        }

        /// <summary>Ends the desktop-shortcut helpers that wait for a connection.</summary>
        public void KillShortcutExecutables()
        {
            try
            {
                string processName = Path.GetFileNameWithoutExtension(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KllShortcutExecutables : " + ex.ToString());
            }
        }

        #endregion

        #region Screen

        public RECT SystemDisplayRect()
        {
            RECT rect = new RECT();
            rect.left = (int)SystemParameters.VirtualScreenLeft;
            rect.top = (int)SystemParameters.VirtualScreenTop;
            rect.right = rect.left + (int)SystemParameters.VirtualScreenWidth;
            rect.bottom = rect.top + (int)SystemParameters.VirtualScreenHeight;
            return rect;
        }

        /// <summary>Work area of the monitor the window is on, in device-independent units.</summary>
        public RECT GetDpiAwareDisplayRect(Window window)
        {
            RECT rect = SystemDisplayRect();
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                MONITORINFO info = new MONITORINFO();
                info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                if (GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref info))
                {
                    PresentationSource source = PresentationSource.FromVisual(window);
                    double scaleX = source != null ? source.CompositionTarget.TransformFromDevice.M11 : 1.0;
                    double scaleY = source != null ? source.CompositionTarget.TransformFromDevice.M22 : 1.0;
                    rect.left = (int)(info.rcWork.left * scaleX);
                    rect.top = (int)(info.rcWork.top * scaleY);
                    rect.right = (int)(info.rcWork.right * scaleX);
                    rect.bottom = (int)(info.rcWork.bottom * scaleY);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetDpiAwareDisplayRect : " + ex.ToString());
            }
            return rect;
        }

        #endregion

        #region Proxy

        /// <summary>A proxy is set in the proxy settings (detected or typed in).</summary>
        public bool IsProxyEnabled()
        {
            string proxyType = ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");
            return proxyType == "1" || proxyType == "2" || ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1";
        }

        public bool IsLocalProxyConfigured()
        {
            return ConfigurationIniFile.GetInstance.Read("enableProxy", "LocalProxy") == "1"
                && !string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read("IPAddress", "LocalProxy"));
        }

        public string GenerateLocalProxyUrl()
        {
            return "http://" + ConfigurationIniFile.GetInstance.Read("IPAddress", "LocalProxy") + ":" + ConfigurationIniFile.GetInstance.Read("ProxyPort", "LocalProxy");
        }

        /// <summary>
        /// Reads the system proxy for the web API: the proxy's address goes to the proxy settings,
        /// and Is_LocalProxy_Automated tells whether the requests go through it ("1") or directly
        /// ("0"); false when the API is reached directly.
        /// </summary>
        public bool FetchConfiguredProxyDetails()
        {
            try
            {
                Uri target = new Uri(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Login));
                IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
                Uri proxyUri = systemProxy.GetProxy(target);
                if (proxyUri == null || proxyUri == target || systemProxy.IsBypassed(target))
                {
                    ConfigurationIniFile.GetInstance.Write("Is_LocalProxy_Automated", "0", "General Settings");
                    return false;
                }
                ConfigurationIniFile.GetInstance.Write("Is_LocalProxy_Automated", "1", "General Settings");
                ConfigurationIniFile.GetInstance.Write("proxyip", proxyUri.Host, "Proxy Settings");
                ConfigurationIniFile.GetInstance.Write("proxyport", proxyUri.Port.ToString(), "Proxy Settings");
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ FetchConfiguredProxyDetails : " + ex.ToString());
            }
            return false;
        }

        /// <summary>Asks the user for proxy credentials; true when they were entered.</summary>
        public bool LaunchProxyAuthDialogWindow()
        {
            bool result = false;
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    result = new PopUpWindows.ProxyAuthentication().ShowDialog() == true;
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LaunchProxyAuthDialogWindow : " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Sends a request through the proxy with the saved credentials; when the proxy asks for
        /// authentication (407) the user is asked for them.
        /// </summary>
        public void CheckProxyAuthentication()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Login));
                request.Method = "HEAD";
                request.Timeout = 12000;
                request.Proxy = WebRequest.GetSystemWebProxy();
                request.Proxy.Credentials = new NetworkCredential(ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings"), ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings"));
                using (request.GetResponse())
                {
                }
            }
            catch (WebException wex)
            {
                HttpWebResponse response = wex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    LaunchProxyAuthDialogWindow();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckProxyAuthentication : " + ex.ToString());
            }
        }

        /// <summary>
        /// Accepts a clean certificate, or a self-signed one whose only fault is its untrusted root.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 && chain != null && chain.ChainStatus != null)
            {
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    if (!(certificate.Subject == certificate.Issuer && status.Status == X509ChainStatusFlags.UntrustedRoot) && status.Status != X509ChainStatusFlags.NoError)
                    {
                        Log.WriteLogFile("Certificate Validation : the certificate is invalid");
                        return false;
                    }
                }
                return (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) == 0;
            }
            Log.WriteLogFile("Certificate Validation : " + sslPolicyErrors.ToString());
            return false;
        }

        #endregion

        #region Network

        /// <summary>This computer's public IP as the suite's server sees it ({"remoteIp": ...}); empty on failure.</summary>
        public string GetPublicIP()
        {
            string publicIP = string.Empty;
            try
            {
                using (WebClient client = new WebClient())
                {
                    string reply = client.DownloadString(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.PublicIP));
                    NetWorkMonitor.PublicIPResultParser result = Newtonsoft.Json.JsonConvert.DeserializeObject<NetWorkMonitor.PublicIPResultParser>(reply);
                    publicIP = result?.remoteIp?.Trim() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPublicIP : " + ex.Message);
            }
            return publicIP;
        }

        public string GetLocalIPv4(NetworkInterfaceType type)
        {
            string output = string.Empty;
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == type && item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            output = ip.Address.ToString();
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>Keeps this computer's local IPv4 address in the settings (HostLocalIP).</summary>
        public void GetCurrentLocalIPAddress()
        {
            try
            {
                string localIP = GetLocalIPv4(NetworkInterfaceType.Ethernet);
                if (string.IsNullOrEmpty(localIP))
                {
                    localIP = GetLocalIPv4(NetworkInterfaceType.Wireless80211);
                }
                ConfigurationIniFile.GetInstance.Write("HostLocalIP", localIP, "General Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetCurrentLocalIPAddress : " + ex.ToString());
            }
        }

        /// <summary>Round trip to the proxy server in milliseconds, or -1 when it does not answer.</summary>
        public long GetPingTimeForPerformance(string proxyServer)
        {
            try
            {
                string host = proxyServer;
                Uri uri;
                if (Uri.TryCreate(proxyServer, UriKind.Absolute, out uri))
                {
                    host = uri.Host;
                }
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(host, 3000);
                    if (reply.Status == IPStatus.Success)
                    {
                        return reply.RoundtripTime;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPingTimeForPerformance : " + ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Serial numbers of the machine's disks, letters and digits only, joined by '|'.
        /// </summary>
        private static string HardDiskSerialNumber()
        {
            StringBuilder serials = new StringBuilder();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        string serial = System.Text.RegularExpressions.Regex.Replace(Convert.ToString(disk["SerialNumber"]).Trim(), @"[^A-Za-z0-9]", "");
                        if (!string.IsNullOrEmpty(serial))
                        {
                            if (serials.Length > 0)
                            {
                                serials.Append("|");
                            }
                            serials.Append(serial);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HardDiskSerialNumber : " + ex.ToString());
            }
            return serials.ToString();
        }

        /// <summary>
        /// Tells a cloned machine from its original: the machine ID ([General Settings] ID,
        /// "&lt;mac&gt;[_&lt;serial&gt;]") gets the first disk serial (10 characters at most) when, at
        /// login on a machine not configured as a host, none of the stored disk serials is among
        /// the machine's. The serials are stored each time for the next comparison.
        /// </summary>
        public void UpdateSystemMacIDWithSerialNumber(bool isDuringLogin)
        {
            try
            {
                string serialNumbers = HardDiskSerialNumber();
                if (isDuringLogin && !RemotePCMainUI.GetInstance.IsMachineConfigured() && !string.IsNullOrEmpty(serialNumbers) && serialNumbers != "0")
                {
                    string storedSerialNumbers = ConfigurationIniFile.GetInstance.Read("SerialNumber", "General Settings").Trim();
                    if (!string.IsNullOrEmpty(storedSerialNumbers) && !serialNumbers.Split('|').Any(x => storedSerialNumbers.Split('|').Contains(x)))
                    {
                        string firstSerialNumber = serialNumbers.Split('|').FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? string.Empty;
                        if (firstSerialNumber.Length > 10)
                        {
                            firstSerialNumber = firstSerialNumber.Substring(0, 10);
                        }
                        string machineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim().Split('_')[0] + "_" + firstSerialNumber;
                        ConfigurationIniFile.GetInstance.Write("ID", machineId, "General Settings");
                        PerformanceHostJson.GetInstance.UpdateJsonSettingForMacidWithSerialNumber(machineId);
                        Log.WriteLogFile("MACIDWithSerialNumber: " + machineId);
                    }
                }
                ConfigurationIniFile.GetInstance.Write("SerialNumber", serialNumbers, "General Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateSystemMacIDWithSerialNumber : " + ex.ToString());
            }
        }

        #endregion

        #region Machine and OS

        [DllImport("winmm.dll")]
        private static extern uint waveOutGetNumDevs();

        /// <summary>
        /// Keeps in the settings (AudioDevice "1"/"0") whether an audio output device is present,
        /// for the viewers that play the host's sound.
        /// </summary>
        public void CheckForAudioDevice()
        {
            bool isAudioDevice = false;
            try
            {
                isAudioDevice = waveOutGetNumDevs() > 0;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckForAudioDevice : " + ex.ToString());
            }
            ConfigurationIniFile.GetInstance.Write("AudioDevice", isAudioDevice ? "1" : "0", "General Settings");
        }

        /// <summary>Sleep-after time of the active power scheme in seconds; 0 means never.</summary>
        public int GetComputerSleepTime()
        {
            int sleepTime = 0;
            try
            {
                IntPtr schemePointer;
                PowerGetActiveScheme(IntPtr.Zero, out schemePointer);
                Guid activeScheme = (Guid)Marshal.PtrToStructure(schemePointer, typeof(Guid));
                int valueType = 0;
                uint bufferSize = 4;
                System.Windows.Forms.PowerLineStatus lineStatus = System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus;
                if (lineStatus == System.Windows.Forms.PowerLineStatus.Online)
                {
                    PowerReadACValue(IntPtr.Zero, ref activeScheme, ref GUID_SLEEP_SUBGROUP, ref GUID_SLEEP_AFTER, ref valueType, out sleepTime, ref bufferSize);
                }
                else if (lineStatus == System.Windows.Forms.PowerLineStatus.Offline)
                {
                    PowerReadDCValue(IntPtr.Zero, ref activeScheme, ref GUID_SLEEP_SUBGROUP, ref GUID_SLEEP_AFTER, ref valueType, out sleepTime, ref bufferSize);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetComputerSleepTime : " + ex.ToString());
            }
            return sleepTime;
        }

        public string GetComputerSleepTimeMsg()
        {
            int minutes = GetComputerSleepTime() / 60;
            if (minutes == 0)
            {
                return Properties.strings.String_Off;
            }
            if (minutes % 60 == 0)
            {
                return (minutes / 60).ToString() + " " + Properties.strings.hours;
            }
            return minutes.ToString() + " " + Properties.strings.String_Minutes;
        }

        public void IsWindows7andAbove()
        {
            Version version = Environment.OSVersion.Version;
            RemotePCMainUI.GetInstance.IsWindows7orAbove = version.Major > 6 || (version.Major == 6 && version.Minor >= 1);
            RemotePCMainUI.GetInstance.IsWindows10orAbove = IsWindows10();
        }

        public bool IsWindows7()
        {
            Version version = Environment.OSVersion.Version;
            return version.Major == 6 && version.Minor == 1;
        }

        /// <summary>Windows 10 or later (the version the manifest-less process sees is read from the registry).</summary>
        public bool IsWindows10()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    object major = key?.GetValue("CurrentMajorVersionNumber");
                    if (major != null)
                    {
                        return Convert.ToInt32(major) >= 10;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsWindows10 : " + ex.Message);
            }
            return Environment.OSVersion.Version.Major >= 10;
        }

        public bool IsWindowsInDarkMode()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
                {
                    object value = key?.GetValue("AppsUseLightTheme");
                    return value != null && Convert.ToInt32(value) == 0;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsWindowsInDarkMode : " + ex.Message);
            }
            return false;
        }

        /// <summary>The Windows edition's name (e.g. "Microsoft Windows 11 Pro") from WMI.</summary>
        public OSInfo GetWindowsOSInfo()
        {
            OSInfo osInfo = new OSInfo();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        osInfo.fullName = Convert.ToString(os["Caption"]);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetWindowsOSInfo : " + ex.Message);
            }
            return osInfo;
        }

        public string GetOSName()
        {
            string name = GetWindowsOSInfo().fullName;
            return string.IsNullOrEmpty(name) ? Environment.OSVersion.ToString() : name;
        }

        /// <summary>Marketing name of the Windows version.</summary>
        public string GetCustomOSName()
        {
            Version version = Environment.OSVersion.Version;
            switch (version.Major)
            {
                case 5:
                    return version.Minor == 0 ? "Windows 2000" : "Windows XP";
                case 6:
                    switch (version.Minor)
                    {
                        case 0: return "Windows Vista";
                        case 1: return "Windows 7";
                        case 2: return "Windows 8";
                        case 3: return "Windows 8.1";
                    }
                    break;
                case 10:
                    return "Windows 10";
            }
            return Environment.OSVersion.ToString();
        }

        /// <summary>One processor name a line, from WMI.</summary>
        public string GetProcessorDetail()
        {
            StringBuilder result = new StringBuilder();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor"))
                {
                    foreach (ManagementObject processor in searcher.Get())
                    {
                        if (result.Length > 0)
                        {
                            result.Append(Environment.NewLine);
                        }
                        result.Append(Convert.ToString(processor["Name"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetProcessorDetail : " + ex.Message);
            }
            return result.ToString();
        }

        /// <summary>State of the suite's host service, or "Not Configured" when it is not installed.</summary>
        public string CheckRPCServiceStatus()
        {
            try
            {
                using (ServiceController service = new ServiceController(SetupProductTypeMapping.GetInstance.GetServiceName(ServiceNameEnum.RPC)))
                {
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.Running: return "Running";
                        case ServiceControllerStatus.Stopped: return "Stopped";
                        case ServiceControllerStatus.Paused: return "Paused";
                        case ServiceControllerStatus.StopPending: return "Stopping";
                        case ServiceControllerStatus.StartPending: return "Starting";
                        default: return "Status Changing";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckRPCServiceStatus : " + ex.Message);
                return "Not Configured";
            }
        }

        public string Get10DigitRandomString()
        {
            const string range = "abcdefghijklmnopqrstuvwxyz0123456789";
            Random random = new Random();
            return new string(Enumerable.Range(0, 10).Select(x => range[random.Next(0, range.Length)]).ToArray());
        }

        /// <summary>A personal key holds no control characters and no emoji (surrogate pairs).</summary>
        public bool IsValidPersonalKey(string personalKey)
        {
            return !personalKey.Any(c => char.IsControl(c) || char.IsSurrogate(c));
        }

        #endregion

        #region Start with Windows

        private string StartupLinkPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), ProductInfo.Name + ".lnk");
            }
        }

        /// <summary>Starts the program with Windows: a shortcut to it in the user's Startup folder.</summary>
        public void CreateStartupFolderShortcut()
        {
            try
            {
                IWshRuntimeLibrary.IWshShell_Class wsh = (IWshRuntimeLibrary.IWshShell_Class)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("F935DC22-1CF0-11D0-ADB9-00C04FD58A0B")));
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(StartupLinkPath);
                shortcut.TargetPath = Process.GetCurrentProcess().MainModule.FileName;
                shortcut.WorkingDirectory = Path.GetDirectoryName(shortcut.TargetPath);
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CreateStartupFolderShortcut : " + ex.ToString());
            }
        }

        public void DeleteFullStartupLnkFiles()
        {
            try
            {
                if (File.Exists(StartupLinkPath))
                {
                    File.Delete(StartupLinkPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DeleteFullStartupLnkFiles : " + ex.ToString());
            }
        }

        #endregion

        #region Personal key encryption

        // The key and IV are the ones the host service and the other programs of the suite use for
        // the stored personal key ("Access Password").
        private static readonly byte[] aesKey = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");
        private static readonly byte[] aesIV = Encoding.ASCII.GetBytes("AES_IV_PLACEHLDR");

        public static string AesHostKeyEncrypt(string plainText)
        {
            string cipherText = string.Empty;
            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aes.CreateEncryptor(aesKey, aesIV), CryptoStreamMode.Write))
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        cipherText = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }
            }
            return cipherText;
        }

        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string decrypted = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(encryptedHostkey)))
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(aesKey, aesIV), CryptoStreamMode.Read))
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt, Encoding.ASCII))
                    {
                        decrypted = srDecrypt.ReadToEnd().TrimEnd((char)0);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return decrypted;
        }

        #endregion

        #region E-mail alerts

        private void SendEmailAlert(EmailAlertsCommand command, string computerName, string newComputerName = "", string destinationGroup = "")
        {
            EmailAlertData emailAlertData = new EmailAlertData
            {
                command = command,
                ComputerName = computerName,
                NewComputerName = newComputerName,
                DestinationGroup = destinationGroup
            };
            new Thread(() => new EmailAlerts().SendEmailAlertsAPICall(emailAlertData)) { IsBackground = true }.Start();
        }

        public void AddComputerEmailAlert(string computerName)
        {
            SendEmailAlert(EmailAlertsCommand.AddComputer, computerName);
        }

        public void RemoveComputerEmailAlert(string computerName)
        {
            SendEmailAlert(EmailAlertsCommand.RemoveComputer, computerName);
        }

        /// <summary>
        /// The caller passes the name the list still shows, then the description stored after the
        /// update (the new name).
        /// </summary>
        public void RenameComputerEmailAlert(string oldComputerName, string newComputerName)
        {
            SendEmailAlert(EmailAlertsCommand.RenameComputer, oldComputerName, newComputerName);
        }

        public void MoveComputerEmailAlert(string computerNames, string groupName)
        {
            SendEmailAlert(EmailAlertsCommand.MoveComputer, computerNames, string.Empty, groupName);
        }

        /// <summary>
        /// Alert that this computer was disabled (by the user, a sign-out or an exit; the alert
        /// is the same). Sent before returning, because an exit follows.
        /// </summary>
        public void DisableComputerEmailAlert(string computerName, bool isSignedOut)
        {
            new EmailAlerts().SendEmailAlertsAPICall(new EmailAlertData { command = EmailAlertsCommand.DisabledComputer, ComputerName = computerName });
        }

        #endregion
    }
}
