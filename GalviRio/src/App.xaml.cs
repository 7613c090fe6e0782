using System;
using System.Threading;
using System.Windows;
using GalviRio.CommonClasses;

namespace GalviRio
{
    /// <summary>
    /// The program's start: one suite per Windows user, the main window, the background listeners
    /// and, when the user stayed signed in, the session.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Released once for each item CQJson queues; the host-list dequeue thread waits on it.
        /// </summary>
        public static Semaphore semaphore = ObriTo.Common.CQJson.semaphore;

        /// <summary>
        /// The host list last read from the service's file, so the same list is applied once.
        /// </summary>
        public static string LastReadHostList = string.Empty;

        private EventWaitHandle openSuiteEvent;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // A second start for the same user asks the running suite to open its window, then
            // ends.
            bool createdNew;
            openSuiteEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_OPEN_SUITE, out createdNew);
            if (!createdNew)
            {
                Log.WriteLogFile("Suite already running, asking it to open its window");
                openSuiteEvent.Set();
                Shutdown();
                return;
            }

            // The websocket client signals a refused certificate on the event this suite waits on.
            WebSocketClient.RPCWebSocketClient.CertErrorEventName = PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_CERT_ERROR;

            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
            MainWindow = mainUI;
            if (ConfigurationIniFile.GetInstance.Read("CurrentTheme", "General Settings") == "Dark")
            {
                mainUI.SwitchTheme("Dark");
            }
            // With the system theme chosen in the preferences, the window follows Windows' theme.
            mainUI.IsSystemThemeEnabled();

            ThreadFunctions.CreateThread(WaitForOpenSuiteEvent, ref mainUI.objListOfThreads.UIOpenThread);
            ThreadFunctions.CreateThread(NetWorkMonitor.GetInstance.NetworkMonitor, ref mainUI.objListOfThreads.NetworkMonitorThread);
            NetWorkMonitor.GetInstance.LaunchNetWorkMonitor();
            ThreadFunctions.CreateThread(NetWorkMonitor.GetInstance.LaunchNetworkAddressChangedEventHandler, ref mainUI.objListOfThreads.NetworkAddressChangedEventHandlerThread);
            ProxyChangeDetector.GetInstance.StartRegistryWatcher();
            AnalyticsData.GetInstance.InitilizeAnalyticsTimer();
            ThreadFunctions.CreateThread(ShortcutFeatureMethods.GetInstance.AwaitStartConnectingEvent, ref mainUI.objListOfThreads.AwaitStartConnectingEventThread);
            ThreadFunctions.CreateThread(mainUI.LaunchPipeConnectionWithPerformanceHostService, ref mainUI.objListOfThreads.ClientPipeThread);
            mainUI.CleanupCodecLogs();

            // A regular host shows its status window instead of the main window.
            if (!mainUI.IsRegularHost())
            {
                mainUI.Show();
            }

            // A user who stayed signed in goes straight back to the session, on a worker thread as
            // every sign-in runs LoginSuccess; anyone else signs in on the panel of the way they
            // signed in last (as LogoutRememberMeUntick picks it), with the sign-up banner below.
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                ThreadFunctions.CreateThread(mainUI.CallAutoLogin, ref mainUI.objListOfThreads.AutoLoginThread);
            }
            else
            {
                bool isSSOUser = ConfigurationIniFile.GetInstance.Read("IsSSOuser", mainUI.GetUsername()) == "true";
                mainUI.DisplayUserControl(isSSOUser ? UserControlTypes.SingleSignON : UserControlTypes.UserLogin, null, true);
                mainUI.DisplayLowerBanner(BannerTypes.SignUpNow);
                mainUI.ToggleNotifyIconVisibility();
            }
        }

        /// <summary>
        /// Runs for the life of the process: each later start of the suite opens the window, on
        /// the window's thread.
        /// </summary>
        private void WaitForOpenSuiteEvent()
        {
            while (true)
            {
                openSuiteEvent.WaitOne();
                Log.WriteLogFile("Open suite event received");
                RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
                mainUI.Dispatcher.Invoke(() => mainUI.OpenMainUI(true));
            }
        }
    }
}
