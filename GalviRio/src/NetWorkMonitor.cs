/*
 * Watches network connectivity for the app and reacts in the UI and in background API refreshes.
 * NetworkMonitor polls IsNetworkAvailable every 1.5 seconds and calls
 * DisplayOrRemoveNoInternetBanner only when the result flips. NetworkAvailabilityChanged writes
 * the same bInternetAvailable field and drives the same banner logic. A NetworkAddressChanged
 * handler, throttled to once per 5 seconds, restarts the local IP lookup and refreshes public IP,
 * user, group, scheduler and policy data. Each of those refreshes runs at once if its last
 * recorded trigger is older than three minutes or missing, and otherwise goes through that API's
 * own debouncer.
 */
using Newtonsoft.Json;
using System;

using System.Windows;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using NETWORKLIST;

namespace GalviRio
{
    /// <summary>
    /// Single process-wide instance reached through GetInstance, so every caller shares the
    /// connectivity fields and debouncers below.
    /// </summary>
    public class NetWorkMonitor
    {
        /// <summary>
        /// Last known connectivity result, used by UpdateNetworkBanner. It is written both by the
        /// polling loop and by NetworkAvailabilityChanged on different threads, with no lock.
        /// </summary>
        public bool bInternetAvailable;

        /// <summary>
        /// Outcome of the previous NetworkListManager check, used to detect a false-to-true
        /// transition. It starts as true, so the first successful check after startup does not
        /// relaunch the websocket thread.
        /// </summary>
        private bool _internetStatus { get; set; } = true;

        /// <summary>
        /// Each API has its own debouncer instance, so a pending delayed call for one API is kept
        /// apart from the others.
        /// </summary>
        private NonUIDebounceDispatcher IPdebounceTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher GetUserTypedebounceTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher PolicydebounceTimer = new NonUIDebounceDispatcher();

        private NonUIDebounceDispatcher DebounceGroupApiTimer = new NonUIDebounceDispatcher();
        private NonUIDebounceDispatcher DebounceSchedulerGroupApiTimer = new NonUIDebounceDispatcher();
        

        /// <summary>
        /// Overwritten on every IsNetworkAvailable call, and it is the value that method returns.
        /// </summary>
        public static bool bInternet = true;

        /// <summary>
        /// WinINet connectivity query. The flags output is read into a local and otherwise ignored,
        /// and the reserved argument must be 0.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true)]
        static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        #region Singleton


        /// <summary>
        /// Created lazily by GetInstance. _lockObject serialises the first creation.
        /// </summary>
        private static NetWorkMonitor instance = null;
        private static object _lockObject = new object();

        /// <summary>
        /// Private so that GetInstance is the only way to obtain an instance.
        /// </summary>
        private NetWorkMonitor()
        {

        }

        public static NetWorkMonitor GetInstance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists.
                // The inner test stops a thread that waited on the lock from building a second
                // instance.
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new NetWorkMonitor();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Network Monitor

        /// <summary>
        /// Blocking loop that never returns, so it has to run on its own thread. After an exception
        /// it logs and restarts from the initial check, which pushes the banner state again.
        /// </summary>
        public void NetworkMonitor()
        {
            while (true)
            {
                try
                {
                    // The first result is applied to the banner unconditionally, so the UI matches
                    // reality at startup and after each restart of the outer loop.
                    bInternetAvailable = IsNetworkAvailable();
                    DisplayOrRemoveNoInternetBanner(bInternetAvailable);
                    // Only changes reach the banner. For example, results true, true, false,
                    // false, true produce two banner calls: one with false and one with true.
                    while (true)
                    {
                        bool tmp = IsNetworkAvailable();
                        if (bInternetAvailable != tmp)
                        {
                            bInternetAvailable = tmp;
                            DisplayOrRemoveNoInternetBanner(bInternetAvailable);
                        }
                        // A change is noticed at most about 1.5 seconds after it happens, plus the
                        // time the check itself takes.
                        Thread.Sleep(1500);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ NM [" + ex.ToString() + "]");
                }
            }
        }
        
        /// <summary>
        /// Combines WinINet, NetworkInterface and a NetworkListManager COM query into one answer.
        /// It also has side effects: it aborts the websocket refresh thread and cancels the pending
        /// token when offline, and relaunches the websocket thread when connectivity returns.
        /// </summary>
        public bool IsNetworkAvailable()
        {
            int Desc;
            bInternet = InternetGetConnectedState(out Desc, 0);
            bool bAvail = NetworkInterface.GetIsNetworkAvailable();

            // The condition reduces to bAvail being true, because both values of bInternet are
            // accepted. When bAvail is false, the COM check is skipped and the method returns
            // whatever InternetGetConnectedState reported.
            if ((bInternet == true && bAvail == true) || (bInternet == false && bAvail == true))
            {
                try
                {
                    // Activates the COM class with this CLSID and casts it to NetworkListManager.
                    // A new object is created on every call, that is, every 1.5 seconds from the
                    // polling loop.
                    NetworkListManager networkListManager = (NetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
                    bool _hasInternet = networkListManager.IsConnectedToInternet;

                    if (_hasInternet == true)
                    {
                        bInternet = true;
                        // The websocket thread is relaunched only on a transition from offline to
                        // online, and only when the Login setting DesktopIconClick reads "true".
                        // Repeated online results leave it alone.
                        if (_internetStatus == false && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            
                            RemotePCMainUI.GetInstance.LaunchWebSocketThread(false);
                        }
                        _internetStatus = true;
                    }
                    else
                    {
                        // On loss of internet, the refresh thread is aborted and _internetStatus
                        // is cleared. The next online result therefore counts as a transition and
                        // triggers a relaunch.
                        bInternet = false;
                        ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
                        _internetStatus = false;
                        try
                        {
                            // The token source is set to null after Cancel, so a later disconnect
                            // finds null and does not cancel it again. Exceptions from Cancel are
                            // swallowed so the state already updated stays in place.
                            if(RemotePCMainUI.GetInstance.cancellationTokenSource != null)
                            {
                                RemotePCMainUI.GetInstance.cancellationTokenSource.Cancel();
                                RemotePCMainUI.GetInstance.cancellationTokenSource = null;
                            }
                        }
                        catch(Exception)
                        {
                        }
                        
                    }
                }
                catch (Exception)
                {
                    // Any failure of the COM activation or query counts as offline.
                    // _internetStatus and the websocket thread are left unchanged on this path.
                    bInternet = false;
                }
            }
            else
            {
                // When no interface is up, _internetStatus is cleared so the next online result
                // relaunches the websocket. bInternet still holds the WinINet answer.
                _internetStatus = false;
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.SuiteWebsocketForRefreshThread);
                
            }

            return bInternet;
        }


        /// <summary>
        /// Returns true when online. When offline it shows the network error window modally and
        /// returns false, so a caller can stop its action. The window is created here, so this must
        /// be called on the UI thread.
        /// </summary>
        public bool ShowNetWorkErrorWindow()
        {
            bool returnType = false;
            if (!IsNetworkAvailable())
            {
                
                // Reuses an error window that already exists instead of creating a second one.
                if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj == null)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj = new NetWorkErrorWindow();
                }

                Window window = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                // WPF rejects an Owner that has never been shown, so the owner is set only when
                // the parent window is visible.
                if (window != null && window.IsVisible == true)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Owner = window;
                }
                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.ShowDialogExtention<NetWorkErrorWindow>();
                // The reference is cleared once the dialog call returns. Other code that tests
                // NetWorkErrorWindowObj for null then sees no open error window, and the next
                // outage builds a fresh one.
                RemotePCMainUI.GetInstance.NetWorkErrorWindowObj = null;
                returnType = false;
            }
            else
            {
                // When online, any error window still visible is closed and the parent's opacity
                // is restored to fully opaque.
                if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null && RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible == true)
                {
                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                    RemotePCMainUI.GetInstance.GetCurrentParrentWindow().Opacity = 1;
                    Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                }
                returnType = true;
            }

            return returnType;
        }

        public class PublicIPResultParser
        {
            /// <summary>
            /// Holds a single remoteIp string value.
            /// </summary>
            public string remoteIp { set; get; }
        }


        // Network change event handler

        public void LaunchNetworkAddressChangedEventHandler()
        {
            // Removing the handler before adding it means repeated calls leave exactly one
            // subscription. Removing a handler that was never added does nothing.
            try
            {
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(AddressChangedCallback);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Ex @ LaunchNetworkAddressChangedEventHandler [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Static throttle state shared by all address-change events. lastEventTime starts at
        /// DateTime.MinValue, so the first event always passes.
        /// </summary>
        static readonly object lockObject = new object();
        static DateTime lastEventTime = DateTime.MinValue;


        /// <summary>
        /// Runs on a thread raised by NetworkChange, not on the UI thread. It does nothing unless
        /// the Login setting DesktopIconClick is "true".
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    Log.WriteLogFile("Address Changed Call Back Event");
                    try
                    {
                        lock (lockObject)
                        {
                            // Events within 5000 ms of the last accepted one are dropped, and only
                            // accepted events move lastEventTime. For example, events at 0 s, 3 s
                            // and 6 s: 0 s is accepted, 3 s is dropped, 6 s is accepted.
                            if ((DateTime.Now - lastEventTime).TotalMilliseconds > 5000)
                            {
                                lastEventTime = DateTime.Now;

                                // The local IP lookup gets its own thread. The other refreshes
                                // decide for themselves whether to call now or debounce.
                                ThreadFunctions.CreateThread(CommonMethods.GetInstance.GetCurrentLocalIPAddress, ref RemotePCMainUI.GetInstance.objListOfThreads.GetCurrentLocalIPAddressThread);
                                GetPublicIPAfterNetworkRestored();
                                GetUserInformationAfterNetworkRestored();
                                GetGroupDetailsAfterNetworkRestored();
                                // Scheduler data is refreshed only for schedule-access users, and
                                // policy data only when the machine is configured.
                                if (RemotePCMainUI.GetInstance.IsScheduleAccessUser())
                                {
                                    GetSchedulerDetailsAfterNetworkRestored();
                                }
                                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                                {
                                    GetPolicyDetailsAfterNetworkRestored();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ AddressChangedCallback 1 [" + ex.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AddressChangedCallback [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Refreshes the public IP after a network change. If no previous trigger time is stored,
        /// it calls once now. It also calls now if more than three minutes have passed, and
        /// otherwise hands the call to IPdebounceTimer.
        /// </summary>
        private void GetPublicIPAfterNetworkRestored()
        {
            try
            {
                String previousTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("PublicIPApiTriggerTime");
                Log.WriteLogFile("After network resotred - PublicIPApiTriggerTime [" + previousTriggerTime + "]");
                if (!String.IsNullOrEmpty(previousTriggerTime))
                {
                    double minutes = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(previousTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous PublicIPApiTriggerTime and present[" + minutes + "]");

                    // The comparison is strict. For example, 5 minutes calls now, while 2 or
                    // exactly 3 minutes go to the debouncer.
                    if (minutes > 3)
                    {
                        //Call API
                        ThreadFunctions.CreateThread(GetPublicIPFornetWorkFluctuation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPublicIPFornetWorkFluctuationThread);
                        Log.WriteLogFile("After network resotred - difference between previous PublicIPApiTriggerTime [" + minutes + "]");
                    }
                    else
                    {
                        // The delay is 3 * 60000 = 180000 ms, that is, three minutes. The delegate
                        // runs the same thread start as the immediate branch.
                        IPdebounceTimer.Debounce(3 * 60000, delegate {
                            Log.WriteLogFile("Get public IP after network fluctuation");
                            
                            ThreadFunctions.CreateThread(GetPublicIPFornetWorkFluctuation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPublicIPFornetWorkFluctuationThread);

                        }, null);
                    }
                }
                else // No previous trigger
                {
                    // An empty or missing trigger time counts as never called, so the API is
                    // called immediately, once.
                    Log.WriteLogFile("PublicIPApiTriggerTime is null, so calling publicIP api one time");
                    ThreadFunctions.CreateThread(GetPublicIPFornetWorkFluctuation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPublicIPFornetWorkFluctuationThread);
                }
                
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPublicIPAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Fetches the public IP and stores it under IP in General Settings, then signals the IP
        /// refresh event. An empty result leaves the stored IP unchanged but still signals the
        /// event.
        /// </summary>
        private void GetPublicIPFornetWorkFluctuation()
        {
            try
            {
                String PublicIp = CommonMethods.GetInstance.GetPublicIP();
                if (!String.IsNullOrEmpty(PublicIp))
                {
                    ConfigurationIniFile.GetInstance.Write("IP", PublicIp.ToString(), "General Settings");
                }
                
                Log.WriteLogFile("Network router restarted : Public IP Address [" + PublicIp.ToString() + "]");

                // IP refresh to service
                try
                {
                    // Opens or creates the manual-reset named event and sets it. Any waiter on the
                    // same name, in this process or another, is released, and the event stays
                    // signalled until someone resets it. A failure here is logged on its own, so
                    // the IP already written is kept.
                    EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_IP_ADDRESS_REFRESH_TO_SERVICE);
                    eventHandle.Set();
                    Log.WriteLogFile("GPIPFNF event set : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_ADDRESS_REFRESH_TO_SERVICE);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(" E @ GetPublicIPFornetWorkFluctuation - Refresh Event [" + ex.ToString() + "]");
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetPublic IPFornetWork Fluctuation [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same three-way choice as the public IP refresh, applied to GetUserInformation with
        /// GetUserTypedebounceTimer and the UserInfoApiTriggerTime stamp.
        /// </summary>
        private void GetUserInformationAfterNetworkRestored()
        {

            try
            {
                String previousTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("UserInfoApiTriggerTime");
                Log.WriteLogFile("After network resotred - UserInfoApiTriggerTime [" + previousTriggerTime + "]");
                if (!String.IsNullOrEmpty(previousTriggerTime))
                {
                    double minutes = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(previousTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous UserInfoApiTriggerTime and present[" + minutes + "]");
                    // More than three minutes since the last user info call runs it now. For
                    // example, 1.5 minutes waits for the 180000 ms debounce.
                    if (minutes > 3)
                    {
                        //Call API
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.GetUserInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetUserTypeThread);
                        Log.WriteLogFile("After network resotred - difference between previous UserInfoApiTriggerTime [" + minutes + "]");
                    }
                    else
                    {
                        GetUserTypedebounceTimer.Debounce(3 * 60000, delegate {
                            Log.WriteLogFile("Calling UserInfo api after network resotred");
                            ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.GetUserInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetUserTypeThread);
                        }, null);
                    }
                }
                else // No previous trigger
                {
                    Log.WriteLogFile("UserInfoApiTriggerTime is null, so calling userInfo api one time");
                    ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.GetUserInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetUserTypeThread);
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("E @ GetUserInformationAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Refreshes group details on the GroupAPICallNetworkChangeThead slot, using the same
        /// three-minute rule as the other refreshes.
        /// </summary>
        private void GetGroupDetailsAfterNetworkRestored()
        {
            try
            {
                // It returns early without any call when ObjUt.User is true.
                if (RemotePCMainUI.GetInstance.ObjUt.User == true)
                {
                    
                    return;
                }
                String previousTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("GroupApiTriggerTime");
                Log.WriteLogFile("After network resotred - GroupApiTriggerTime [" + previousTriggerTime + "]");
                if (!String.IsNullOrEmpty(previousTriggerTime))
                {
                    double minutes = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(previousTriggerTime);
                    string isUILaunchedAterSystemRestart = ConfigurationIniFile.GetInstance.Read("UILaunchedAfterSystemRestart", "General Settings");
                    Log.WriteLogFile("After network resotred - difference between previous GroupApiTriggerTime and present[" + minutes + "] [" + isUILaunchedAterSystemRestart + "]");
                    // UILaunchedAfterSystemRestart set to "true" forces an immediate call and is
                    // then reset to "false", so only the first refresh after a restart skips the
                    // debounce. For example, 1 minute with the flag set calls now, and the next
                    // event within three minutes is debounced. The flag is read and cleared only
                    // when a trigger time exists.
                    if (minutes > 3 || isUILaunchedAterSystemRestart == "true")
                    {
                        // CallGetGroupDetails runs on its own thread with the argument true.
                        ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetGroupDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.GroupAPICallNetworkChangeThead, true);
                        ConfigurationIniFile.GetInstance.Write("UILaunchedAfterSystemRestart", "false", "General Settings");
                        Log.WriteLogFile("After network resotred - difference between previous GroupApiTriggerTime [" + minutes + "]");
                    }
                    else
                    {
                        DebounceGroupApiTimer.Debounce(3 * 60000, delegate {

                            Log.WriteLogFile("Calling Get GroupList From Broker after network resotred - dbt");

                            ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetGroupDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.GroupAPICallNetworkChangeThead, true);
                        }, null);
                    }
                }
                else // No previous trigger
                {
                    Log.WriteLogFile("GroupApiTriggerTime is null, so calling group api one time");
                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetGroupDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.GroupAPICallNetworkChangeThead, true);
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Ex @ GetGroupDetailsAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Scheduler refresh, following the same three-minute rule with its own debouncer and
        /// SchedulerAPICallNetworkChangeThead. It has no restart flag.
        /// </summary>
        private void GetSchedulerDetailsAfterNetworkRestored()
        {
            try
            {
                String previousTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("SchedulerApiTriggerTime");
                Log.WriteLogFile("After network resotred - SchedulerApiTriggerTime [" + previousTriggerTime + "]");
                if (!String.IsNullOrEmpty(previousTriggerTime))
                {
                    double minutes = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(previousTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous SchedulerApiTriggerTime and present[" + minutes + "]");
                    if (minutes > 3)
                    {
                        ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetSchedulerDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                        Log.WriteLogFile("After network resotred - difference between previous SchedulerApiTriggerTime [" + minutes + "]");
                    }
                    else
                    {
                        DebounceSchedulerGroupApiTimer.Debounce(3 * 60000, delegate {

                            Log.WriteLogFile("Calling Get Scheduler Details From Broker after network resotred - dbt");

                            ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetSchedulerDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                        }, null);
                    }
                }
                else // No previous trigger
                {
                    Log.WriteLogFile("SchedulerApiTriggerTime is null, so calling group api one time");
                    ThreadFunctions.CreateBoolParameterThread(RemotePCMainUI.GetInstance.CallGetSchedulerDetails, ref RemotePCMainUI.GetInstance.objListOfThreads.SchedulerAPICallNetworkChangeThead, true);
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Ex @ GetSchedulerDetailsAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Policy refresh following the same three-minute rule, on the GetPolicyInformationThread
        /// slot.
        /// </summary>
        private void GetPolicyDetailsAfterNetworkRestored()
        {
            try
            {
                // It is skipped when ObjUt.User is true or the install is viewer-only, so neither
                // case ever requests policy data here.
                if (RemotePCMainUI.GetInstance.ObjUt.User == true)
                {
                    return;
                }
                if (RemotePCMainUI.GetInstance.IsViewerOnly())
                {
                    return;
                }
                String previousTriggerTime = RemotePCMainUI.GetInstance.GetPreviousTriggerTime("PolicyTriggerTime");
                Log.WriteLogFile("After network resotred - PolicyTriggerTime [" + previousTriggerTime + "]");
                if (!String.IsNullOrEmpty(previousTriggerTime))
                {
                    double minutes = RemotePCMainUI.GetInstance.GetPreviousTriggerTimeInMinutes(previousTriggerTime);
                    Log.WriteLogFile("After network resotred - difference between previous PolicyTriggerTime and present[" + minutes + "]");
                    if (minutes > 3)
                    {
                        //Call API
                        ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPolicyInformationThread);
                        Log.WriteLogFile("After network resotred - difference between previous PolicyTriggerTime [" + minutes + "]");
                    }
                    else
                    {
                        PolicydebounceTimer.Debounce(3 * 60000, delegate {
                            Log.WriteLogFile("Calling policy info after network resotred");
                            ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPolicyInformationThread);
                        }, null);
                    }
                }
                else // No previous trigger
                {
                    Log.WriteLogFile("Calling policy info since PolicyTriggerTime is null");
                    ThreadFunctions.CreateThread(EnterPrisePolicySettings.GetInstance.GetPolicyInformation, ref RemotePCMainUI.GetInstance.objListOfThreads.GetPolicyInformationThread);
                }

            }
            catch(Exception ex)
            {
                Log.WriteLogFile("E @ GetPolicyDetailsAfterNetworkRestored [" + ex.ToString() + "]");
            }
        }



        /// <summary>
        /// When DesktopIconClick is "true", it switches the no-internet banner and, on recovery,
        /// closes the error window. Otherwise it only closes a visible error window once the
        /// network is back. Dispatcher.Invoke blocks the calling thread until the UI work finishes.
        /// If Application.Current is null, nothing runs.
        /// </summary>
        private void DisplayOrRemoveNoInternetBanner(bool networkStatus)
        {
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                {
                    if (networkStatus == false)
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {

                            RemotePCMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoInternet, false);
                            Log.WriteLogFile("##### Displayed NoInternet Banner");
                        }));
                    }
                    else
                    {
                        // On recovery, it clears the banner, shows the free trial grid, and tears
                        // down a visible error window.
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {

                            RemotePCMainUI.GetInstance.DisplayUpperBanner(BannerTypes.NoBanner, false);
                            RemotePCMainUI.GetInstance.ShowFreeTrialGrid();
                            Log.WriteLogFile("##### Removed NoInternet Banner");
                            if (RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null && RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible == true)
                            {

                                Window window = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                                // If the current parent is not the error window itself, every
                                // window in the popup list except the main window is closed. The
                                // list is then emptied and the main window's opacity is restored.
                                // Otherwise only the error window is closed.
                                if (window != RemotePCMainUI.GetInstance.NetWorkErrorWindowObj)
                                {
                                    foreach (Window IsAnyPopUpWindowDisplayingOwnerObject in RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                                    {
                                        if (IsAnyPopUpWindowDisplayingOwnerObject != RemotePCMainUI.GetInstance)
                                        {
                                            IsAnyPopUpWindowDisplayingOwnerObject.Close();
                                        }
                                    }
                                    RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                                    RemotePCMainUI.GetInstance.Opacity = 1;
                                }
                                else
                                {
                                    RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                                    window.Opacity = 1;
                                }
                                

                                Log.WriteLogFile("NetWorkErrorWindow closed since network up");
                            }
                        }));
                    }
                }
            }
            else
            {
                // This branch never shows a banner. It acts only when the network is up and an
                // error window is still visible.
                if (networkStatus == true && RemotePCMainUI.GetInstance.NetWorkErrorWindowObj != null && RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.IsVisible == true)
                {
                    Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        Window window = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                        if (window != RemotePCMainUI.GetInstance.NetWorkErrorWindowObj)
                        {
                            foreach (Window IsAnyPopUpWindowDisplayingOwnerObject in RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList)
                            {
                                if (IsAnyPopUpWindowDisplayingOwnerObject != RemotePCMainUI.GetInstance)
                                {
                                    IsAnyPopUpWindowDisplayingOwnerObject.Close();
                                }
                            }
                            RemotePCMainUI.GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.Clear();
                            RemotePCMainUI.GetInstance.Opacity = 1;
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.NetWorkErrorWindowObj.Close();
                            window.Opacity = 1;
                        }
                       
                    }));
                    // Written after Invoke returns, so it follows the window cleanup.
                    Log.WriteLogFile("NetWorkErrorWindow closed since network up - not logged in case");
                }
            }
            
        }
        #endregion


        // Network availability changed event handler

        public void LaunchNetWorkMonitor()
        {
            // Unlike the address handler, there is no removal first, so this must be called once
            // or the handler runs once per call.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);
        }

        /// <summary>
        /// Sets bInternetAvailable straight from the event, cancels and clears the pending token
        /// source on loss, then updates the banner. Because it writes the field the polling loop
        /// compares against, the loop will not call the banner again for the same state.
        /// </summary>
        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            
            try
            {
                if (e.IsAvailable)
                {
                    bInternetAvailable = true;
                    Log.WriteLogFile("System Network is available");
                }
                else
                {
                    bInternetAvailable = false;
                    Log.WriteLogFile("System Network is not available");
                    try
                    {
                        if (RemotePCMainUI.GetInstance.cancellationTokenSource != null)
                        {
                            RemotePCMainUI.GetInstance.cancellationTokenSource.Cancel();
                            RemotePCMainUI.GetInstance.cancellationTokenSource = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                DisplayOrRemoveNoInternetBanner(bInternetAvailable);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NAC [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Re-applies the banner only while offline. When the last known state is online, it does
        /// nothing.
        /// </summary>
        public void UpdateNetworkBanner()
        {
            if (bInternetAvailable == false)
            {
                DisplayOrRemoveNoInternetBanner(bInternetAvailable);
            }
        }

    }
}
