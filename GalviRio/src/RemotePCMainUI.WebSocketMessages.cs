/*
 * Runs the consumer side of a JSON work queue and reacts to account, host and list events for the
 * main window. DequeueJson waits on the shared App.semaphore and takes one CQJsonData item from
 * CQJson per signal. It routes the item by its jsontype to list refresh, host removal, group,
 * scheduler or self-machine handlers, and sends anything else to plain text event handlers. The
 * account handlers read user state from ConfigurationIniFile, choose banners or log the user out,
 * and marshal UI work onto the WPF dispatcher. The rest of the file sends broadcast messages over
 * the main, per-session or short-lived temporary websocket connections.
 */
using Newtonsoft.Json;
using GalviRio.Listing;
using GalviRio.Properties;
using System;
using ObriTo.Common;
using WebSocketClient;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using WebSocketSharp;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Long-running consumer loop that exits only on a thread abort. Each pass blocks on the
        /// semaphore, dequeues one item, and dispatches it. A null item means nothing was queued,
        /// so the pass does nothing.
        /// </summary>
        private void DequeueJson()
        {
            try
            {
                Log.WriteLogFile("Start DJT");
                string outString = string.Empty;
                while (true)
                {
                    try
                    {
                        // If the wait itself throws, the loop logs, pauses 1.5 s and still goes on
                        // to try a dequeue, so a failing semaphore cannot spin the CPU.
                        App.semaphore.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ waitone [" + ex.ToString() + "]");
                        System.Threading.Thread.Sleep(1500);
                    }
                    try
                    {
                        // Only the queue item carries the type, so the switch below relies on the
                        // producer setting jsontype to match the payload.
                        CQJsonData OutCQDataObj = CQJson.GetInstance.DequeJson();
                        if (OutCQDataObj != null)
                        {
                            outString = OutCQDataObj.jsondata;

                            switch (OutCQDataObj.jsontype)
                            {

                                // Incremental updates are logged to the separate incremental log
                                // before they are applied, so their raw JSON can be traced.
                                case CQType.IncrementalRefreshForList:
                                    Log.WriteIncLogFile("Incremental Refresh - DJS  : [" + outString + "]");
                                    ExecuteIncrementalRefresh(outString);
                                    break;
                                case CQType.FullRefreshForList:
                                    ExecuteFullRefresh(outString);
                                    break;
                                case CQType.RemoveHostMachinesFromList:
                                    Log.WriteIncLogFile("Remove Host - DJS  : [" + outString + "]");
                                    RemoveMachineFromListForRemoveComputer(outString);
                                    break;
                                case CQType.GroupOperationForList:
                                    GroupListOperations.GetInstance.UpdateGroupDetails(outString);
                                    break;
                                // Both self-machine types share one handler, which is given the
                                // whole item rather than just the string, because it reads
                                // jsontype to decide online (1) or offline (0).
                                case CQType.IncrementalSelfOnlineRefreshForList:
                                case CQType.IncrementalSelfOfflineRefreshForList:
                                    UpdateIncrementalSelfMachineForList(OutCQDataObj);
                                    break;
                                case CQType.SchedulerOperationForList:
                                    SchedulerListOperations.GetInstance.UpdateSchedulerEventData(outString);
                                    break;
                                // Unrecognised types are treated as plain service event strings
                                // such as "cancelled user". HandleDefaultCase tests the string
                                // against each known event.
                                default:
                                    Log.WriteLogFile("OutString : DJS [" + outString + "]");
                                    HandleDefaultCase(outString);
                                    break;
                            };
                        }
                    }
                    catch (System.Threading.ThreadAbortException ex)
                    {
                        Log.WriteLogFile("E @ DT Abort [" + ex.ToString() + "]");
                        break;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ DT [" + ex.ToString() + "]");
                        // Some abort paths surface as a wrapped exception, so the text is also
                        // checked for the abort message. Any other error pauses 100 ms and the
                        // loop continues with the next item.
                        if (!ex.ToString().Contains("Thread was being aborted"))
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        else
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ DequeueJsonThread() [" + ex.ToString() + "]");
            }

        }



        /// <summary>
        /// Maps an exact event string to its handler. Each handler trims and checks the string
        /// again, so they still match here. For any other string, the string is queued back as a
        /// FullRefreshForList item with 0 as the second argument, so the dequeue loop picks it up
        /// as a full list refresh.
        /// </summary>
        private void HandleHostDetails(string outString)
        {
            switch (outString)
            {
                case "cancelled user":
                    HandleCanceledUser(outString);
                    break;
                case "invalid token crash":
                    HandleInvalidTokenCrash(outString);
                    break;

                case "removed host":
                    HandleRemoveHost(outString);
                    break;

                default:
                    CQJsonData obj = new CQJsonData();
                    obj.jsontype = CQType.FullRefreshForList;
                    obj.jsondata = outString;
                    CQJson.GetInstance.EnqueJson(obj, 0);
                    break;
            }
        }

        /// <summary>
        /// Offers the string to all three event handlers in turn. Each handler acts only when the
        /// trimmed string equals its own event text, and the three texts differ, so at most one of
        /// them reacts. Each handler also catches its own errors.
        /// </summary>
        private void HandleDefaultCase(string outString)
        {
            try
            {
                HandleCanceledUser(outString);
                HandleInvalidTokenCrash(outString);
                HandleRemoveHost(outString);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" E @ HDC [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Reacts to "cancelled user", ignoring surrounding whitespace. A null string makes Trim
        /// throw, and that exception is caught and logged here.
        /// </summary>
        private void HandleCanceledUser(string OutString)
        {
            try
            {
                if (OutString.Trim() == "cancelled user")
                {
                    Log.WriteLogFile("Cancelled user ");
                    // The cancel handling runs on another thread because it blocks on the
                    // dispatcher and a dialog. The thread slot in objListOfThreads is passed by
                    // ref so the helper can manage it.
                    ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref GetInstance.objListOfThreads.CancelledAccountThread);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HCU [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Reacts to "removed host" by starting HandleHostRemovedMsg on a new thread. ClearCursor
        /// then runs at once on this thread, without waiting for the removal to finish.
        /// </summary>
        private void HandleRemoveHost(string OutString)
        {

            try
            {
                if (OutString.Trim() == "removed host")
                {
                    Log.WriteLogFile("removed host event from Service - DJ");
                    System.Threading.Thread removehostThread = new System.Threading.Thread(HandleHostRemovedMsg);
                    removehostThread.Start();
                    ClearCursor();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HRH [" + ex.ToString() + "]");
            }
        }



        /// <summary>
        /// On "invalid token crash", the steps run in this order: the service is stopped,
        /// LaunchWebSocketThread is called with false, and the configure grid is shown on its own
        /// tracked thread.
        /// </summary>
        private void HandleInvalidTokenCrash(string OutString)
        {
            try
            {
                if (OutString.Trim() == "invalid token crash")
                {
                    Log.WriteLogFile("invalid token crash received from Service");
                    StopRemotePCService();
                    LaunchWebSocketThread(false);
                    ThreadFunctions.CreateThread(ShowConfigureGridForEvent, ref GetInstance.objListOfThreads.AwaitForShowConfigureGridthread);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HITC [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Copies two backup flags from the notification JSON into the INI section named after the
        /// current username, read from DesktopIconClick. Each flag has its own try block, so a
        /// missing or null field skips only that write. If the JSON deserialises to null, both
        /// reads throw and are swallowed, and nothing is written.
        /// </summary>
        private void HandleBRIVEDOR360Notification(string outString)
        {

            try
            {
                string Username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                GalviRio.UPDATEIDRIVE360DETAILS objUserDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<UPDATEIDRIVE360DETAILS>(outString);

                try
                {
                    // The string from ToString is checked for empty before writing, so an empty
                    // value never overwrites a stored flag.
                    string Backup_Plan_Activated = objUserDetails.is_backup_plan_activated.ToString();
                    if (!string.IsNullOrEmpty(Backup_Plan_Activated))
                    {
                        ConfigurationIniFile.GetInstance.Write("Backup_Plan_Activated", Backup_Plan_Activated.ToString(), Username);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    string is_backup_user_registered = objUserDetails.is_backup_user_registered.ToString();
                    if (!string.IsNullOrEmpty(is_backup_user_registered))
                    {
                        ConfigurationIniFile.GetInstance.Write("Backup_User_Registered", is_backup_user_registered.ToString(), Username);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HandleBRIVEDOR360Notification [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Recomputes the upper and lower banners from INI state, and only when Login is "true".
        /// Schangdin holds AccountStatus, and flagi holds the ecomflag stored under the user's own
        /// section. The path splits on whether this machine is configured. Example: with flagi "ft"
        /// and status "s" on an unconfigured machine, the upgrade banner with message 2 is shown.
        /// With flagi "y" and status "n", no banner call is made.
        /// </summary>
        private void HandleAccountUpdateStatus()
        {

            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                string Schangdin = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                string Username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string flagi = ConfigurationIniFile.GetInstance.Read("ecomflag", Username);
                string planchange = ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");

                // Unconfigured machine: banners reflect the account flag and the account status.
                if (!IsMachineConfigured())
                {
                    // An active ecom flag with suspended status shows the reactivate banner. A
                    // visible free-trial upper banner is cleared first so the two banners do not
                    // show together.
                    if (flagi.ToLower() == "y" && Schangdin.ToLower() == "s")
                    {
                        RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (GetCurrentVisibleUpperBanner() == BannerTypes.FreeTrial)
                                DisplayUpperBanner(BannerTypes.NoBanner, false, null);

                            DisplayLowerBanner(BannerTypes.ReActivate, null);
                        }));
                        Log.WriteLogFile("Showing reactivate lower banner");
                    }
                    else if (flagi.ToLower() == "ft" || flagi.ToLower() == "f" || flagi.ToLower() == "s" || flagi.ToLower() == "n" || string.IsNullOrEmpty(flagi))
                    {

                        if (Schangdin.ToLower() == "s")
                        {
                            // This check is case-sensitive, unlike the ToLower checks around it.
                            // Only an uppercase "S" for both values selects message 3 with a
                            // "false" parameter and returns early, skipping the free/active checks
                            // below. A lowercase "s" falls through to message 2.
                            if (flagi == "S" && Schangdin == "S")
                            {
                                List<string> ParamsList = new List<string>() { GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage3, "false" };
                                RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    GetInstance.DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                }));
                                Log.WriteLogFile("Showing upgrade lower banner for subuser");
                                return;
                            }
                            else
                            {
                                List<string> ParamsList = new List<string>() { GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage2 };
                                RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    GetInstance.DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                }));
                            }
                            Log.WriteLogFile("Account cancelled/suspended, so showing upgrade lower banner");

                        }


                    }
                    // This check is separate from the suspended checks above, so it also runs
                    // after the message 2 banner. A free flag with active status shows the Free
                    // upper banner.
                    if (flagi.ToLower() == "f" && Schangdin.ToLower() == "y")
                    {
                        RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            GetInstance.DisplayUpperBanner(BannerTypes.Free, false, null);
                        }));
                    }
                    else if (flagi.ToLower() == "y" && Schangdin.ToLower() == "y")
                    {
                        // Active paid account: full-suite builds prompt configuration for User or
                        // SuperAdmin roles. Other builds get no lower banner.
                        if (IsFullSuite())
                        {
                            if (IsMachineConfigured())
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner, null);
                                Log.WriteLogFile("Displaying No lower banner @ HAUS");
                            }

                            else
                            {
                                RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    if (ObjUt.User || ObjUt.SuperAdmin)
                                    {
                                        DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                        Log.WriteLogFile("Displaying CN lower banner @ HAUS");
                                    }
                                    else
                                    {
                                        DisplayLowerBanner(BannerTypes.NoBanner, null);
                                        Log.WriteLogFile("Displaying No lower banner @ HAUS");
                                    }
                                }));
                            }
                        }
                        else
                        {
                            DisplayLowerBanner(BannerTypes.NoBanner, null);
                            Log.WriteLogFile("Displaying No lower banner for viewer build @ HAUS");
                        }
                    }
                }
                else
                {
                    if (IsMachineConfigured())
                    {
                        RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (!GetInstance.IsAccountNeedsToUpgrade(false))
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner, null);
                            }
                        }));

                        Log.WriteLogFile("Machine configured, remove lower banner");

                    }
                    else if (IsFullSuite())
                    {
                        RemotePCMainUI.GetInstance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (ObjUt.User || ObjUt.SuperAdmin)
                            {
                                DisplayLowerBanner(BannerTypes.ConfigureNow, null);
                                Log.WriteLogFile("Displaying CN lower banner @ HAUS");
                            }
                            else
                            {
                                DisplayLowerBanner(BannerTypes.NoBanner, null);
                                Log.WriteLogFile("Displaying No lower banner @ HAUS");
                            }
                        }));
                    }
                }
            }
        }


        /// <summary>
        /// Handles an upgrade event. It clears the stored free-trial days, hides the upper banner
        /// synchronously on the UI thread, calls GetUserInformation, and then recomputes banners
        /// from the INI values. The success notice shows for 5 seconds, and only when AccountStatus
        /// is now "y".
        /// </summary>
        private void HandleAccountUpgradeNotification()
        {
            try
            {
                string Username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("FreeTrailDays", string.Empty, Username);
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    GetInstance.DisplayUpperBanner(BannerTypes.NoBanner, false, null);
                });
                GetUserInformation();
                HandleAccountUpdateStatus();

                if (ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings").ToLower() == "y")
                {
                    CommonMethods.GetInstance.DisplayNotification(GalviRio.Properties.strings.Strings_AccountHasBeenUpgraded, true, 5);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ upgrade_info [" + ex.ToString() + "]");
            }
            // This line is logged whether or not the block above threw.
            Log.WriteLogFile("Receive upgrade_info from broker");

            try
            {
                // Runs in a separate try, so a failure above does not stop a configured machine
                // from starting a one-time websocket on its tracked thread.
                if (IsMachineConfigured())
                {
                    ThreadFunctions.CreateThread(CreateOneTimeWebSocket, ref GetInstance.objListOfThreads.RestartWebSocketThread);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" E @ Receive upgrade_info from broker [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Clears the cursor, then on the UI thread logs out before the dialog is shown. The
        /// sub_user and sub_admin types get the admin-suspended text. Any other type, including the
        /// default empty string, gets the account-cancelled text. If there is no
        /// Application.Current, only the cursor is cleared.
        /// </summary>
        public void HandleAccountSuspendedNotification(string sUserType = "")
        {
            try
            {
                ClearCursor();
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    LogoutApplication(true);
                    if (sUserType == "sub_user" || sUserType == "sub_admin")
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.Srinng_adminSuspended, RPCMessageBoxOperation.LogOutInvalidToken);
                    }
                    else
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_AccountCancelled, RPCMessageBoxOperation.LogOutInvalidToken);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception Handling Account cancel change: " + ex.Message);
            }
        }

        /// <summary>
        /// Logs out on the UI thread and shows the deactivated-by-admin dialog. The configured
        /// state is only logged, and logout happens in both cases.
        /// </summary>
        public void HandleAccountDeletedNotification()
        {

            try
            {
                ClearCursor();
                string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string ecomflag = ConfigurationIniFile.GetInstance.Read("ecomflag", UserName);
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (IsMachineConfigured())
                    {
                        Log.WriteLogFile("Account deleted notitifcation recieved but machine configured state");
                    }
                    LogoutApplication(true);

                    Log.WriteLogFile("Account deleted notitifcation recieved,machine not configured state so logout application");
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_AccountDeactivatedByAdmin, RPCMessageBoxOperation.LogOutInvalidToken);

                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception Handling Account deleted change: " + ex.Message);
            }
        }

        /// <summary>
        /// Like the deleted handler, but the dialog text depends on the stored ecomflag. An exact
        /// uppercase "S" shows the canceled-by-admin text, and any other value shows the generic
        /// account-cancelled text.
        /// </summary>
        public void HandleAccountCancelNotification()
        {
            try
            {
                ClearCursor();
                string UserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string strEcomflag = ConfigurationIniFile.GetInstance.Read("ecomflag", UserName);
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (IsMachineConfigured())
                    {
                        Log.WriteLogFile("Account cancel notitifcation recieved but machine configured state");
                    }
                    LogoutApplication(true);

                    Log.WriteLogFile("Account cancel notitifcation recieved,machine not configured state so logout application");
                    if (strEcomflag == "S")
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.Strings_AccountCanceledByAdmin, RPCMessageBoxOperation.LogOutInvalidToken);
                    }
                    else
                    {
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_AccountCancelled, RPCMessageBoxOperation.LogOutInvalidToken);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception Handling Account cancel change: " + ex.Message);
            }
        }

        /// <summary>
        /// Worker-thread body started by HandleRemoveHost. It disables the host with the Remove
        /// reason and logs any exception, so the thread does not die unhandled.
        /// </summary>
        public void HandleHostRemovedMsg()
        {
            try
            {
                DisableHost(DeactivateHostSystem.Remove);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ HHR [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this thread waits while the dialog is open. Logout
        /// happens only when the dialog returns true. ClearCursor runs after the dialog has closed.
        /// </summary>
        private void HandlePasswordChangeNotification()
        {
            try
            {
                string sDisplayText = GalviRio.Properties.strings.String_ThePasswordForThisAccountHasBeenChangedMessage;
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), sDisplayText, RPCMessageBoxOperation.PasswordChanged))
                    {
                        LogoutApplication(true);
                    }
                });
                ClearCursor();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception Handle Password Change Notification: " + ex.Message);
            }
        }

        /// <summary>
        /// Tries to open a short-lived broker websocket, up to 21 attempts about 500 ms apart.
        /// Example: if every attempt fails, counter reaches 21 after the 21st try, with 20 sleeps
        /// (about 10 s) in between. The socket is then returned unconnected, not null, so callers
        /// must check isConnected.
        /// </summary>
        private RPCWebSocketClient CreateTempWebSocket(string type)
        {
            RPCWebSocketClient webSocketTemp = null;
            Log.WriteLogFile("Create Temp WebSocket");
            string websocketWssURL = string.Empty;
            int counter = 0;
            while (true)
            {
                // The values are read again on each attempt, so a token or broker change written
                // during the retries is used on the next try. The user value comes from the AT
                // section, under a key equal to the stored username.
                string User_Name = ConfigurationIniFile.GetInstance.Read(
                           ConfigurationIniFile.GetInstance.Read("Username",
                           "DesktopIconClick"), "AT");
                string Access_Token = ConfigurationIniFile.GetInstance.Read(
                            "ViewerAT", "AT");
                string BrokerName = ConfigurationIniFile.GetInstance.Read("WB", "Broker");
                // An empty broker setting falls back to a fixed default host so the URL can still
                // be built.
                if (string.IsNullOrEmpty(BrokerName))
                {
                    BrokerName = "broker1.example";
                }

                // The type text is appended verbatim right after the machine_id value, so it must
                // begin with its own separator if it adds another query parameter.
                websocketWssURL = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}" + type,
                    BrokerName, User_Name, Access_Token, ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim());

                // The previous failed attempt's socket is closed, if it is still connected, and
                // dropped before a new one is made, so only one temporary socket is live at a
                // time.
                if (webSocketTemp != null)
                {
                    if (webSocketTemp.isConnected)
                    {
                        webSocketTemp.CloseConnection();
                    }
                    webSocketTemp = null;
                }
                string LocalProxyUrl = string.Empty;
                string LocalProxyUserName = string.Empty;
                string LocalProxyPassword = string.Empty;
                // Proxy address and credentials are passed only when a local proxy is configured.
                // Otherwise all three are empty strings.
                if (CommonMethods.GetInstance.IsLocalProxyConfigured())
                {
                    LocalProxyUrl = CommonMethods.GetInstance.GenerateLocalProxyUrl();
                    LocalProxyUserName = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                    LocalProxyPassword = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                }
                webSocketTemp = new RPCWebSocketClient(websocketWssURL, LocalProxyUrl, LocalProxyUserName, LocalProxyPassword);

                // The constructor is expected to connect, so the state is checked right after
                // construction.
                if (webSocketTemp.isConnected)
                {
                    break;
                }

                counter++;
                if (counter >= 21)
                    return webSocketTemp;

                System.Threading.Thread.Sleep(500);
            }
            Log.WriteLogFile("temp WebsockBroker Created for " + type + " to MAC");
            return webSocketTemp;
        }

        /// <summary>
        /// Sends each non-empty message on a temporary socket, then waits one second before closing
        /// so the sends have time to go out. If the temp socket comes back unconnected, nothing is
        /// sent. Only an exception switches to the main host-list socket, which is used there
        /// without a connection check.
        /// </summary>
        public void CreateTempWebSockAndBrodCastMsg(List<string> broadCastMsgsList, string type)
        {
            try
            {
                try
                {
                    var rpctempSocket = CreateTempWebSocket(type);
                    if (rpctempSocket != null && rpctempSocket.isConnected)
                    {
                        broadCastMsgsList.ForEach(broadCastMessage =>
                        {
                            if (!string.IsNullOrEmpty(broadCastMessage))
                            {
                                rpctempSocket.SendData(broadCastMessage);
                            }
                        });
                        System.Threading.Thread.Sleep(1000);
                        rpctempSocket.CloseConnection();
                        rpctempSocket = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Temp Websocket Send Failed for : " + type + ", : " + ex.ToString());

                    // Fallback path: messages are resent on the long-lived main socket if it
                    // exists. An exception here, such as from a null list, is caught by the outer
                    // try.
                    if (webSockForHostList != null)
                    {
                        broadCastMsgsList.ForEach(broadCastMessage =>
                        {
                            if (!string.IsNullOrEmpty(broadCastMessage))
                            {
                                webSockForHostList.SendData(broadCastMessage);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CreateTempWebSockAndBrodCastMsg : " + ex.ToString());
            }
        }


        /// <summary>
        /// List overload: sends each non-empty message on the main socket without checking
        /// isConnected, unlike the single-message overload, and leaves send errors to the catch. A
        /// null main socket only logs.
        /// </summary>
        public void SendBroadCastMessage(List<string> broadCastMsgsList)
        {
            try
            {
                if (webSockForHostList != null)
                {
                    broadCastMsgsList.ForEach(broadCastMessage =>
                    {
                        if (!string.IsNullOrEmpty(broadCastMessage))
                        {
                            webSockForHostList.SendData(broadCastMessage);
                        }
                    });
                    Log.WriteLogFile("Send BroadCastMessage @ WSML");
                }
                else
                {
                    Log.WriteLogFile("Send BroadCastMessage : Temp Suite as Main socket is null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendBroadCastMessages : [" + ex.ToString() + "]");
            }
        }


        /// <summary>
        /// Single-message overload: sends only when the main socket exists, is connected and the
        /// message is non-empty. Each failed check is logged separately.
        /// </summary>
        public void SendBroadCastMessage(string broadCastMsg)
        {
            try
            {
                if (webSockForHostList != null)
                {
                    if (webSockForHostList.isConnected)
                    {
                        if (!string.IsNullOrEmpty(broadCastMsg))
                        {
                            webSockForHostList.SendData(broadCastMsg);
                            Log.WriteLogFile("Send BroadCastMessage @ WSM");
                        }
                        else
                        {
                            Log.WriteLogFile("Send BroadCastMessage @ WSM IsNullOrEmpty: " + broadCastMsg);
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Websocket is in not connected state");
                    }
                }
                else
                {
                    Log.WriteLogFile("No Websocket connection established");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendBroadCastMessage : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same checks as the single-message send, but on the socket found in
        /// AttendedWebsocketTracker under the given attended session id. An unknown id only logs.
        /// </summary>
        public void SendAttendedBroadCastMessage(string broadCastMsg, string ATsessionID)
        {
            try
            {
                RPCWebSocketClient webSockForHostListAttended = null;
                if (AttendedWebsocketTracker.TryGetValue(ATsessionID, out webSockForHostListAttended))
                {
                    if (webSockForHostListAttended.isConnected)
                    {
                        if (!string.IsNullOrEmpty(broadCastMsg))
                        {
                            webSockForHostListAttended.SendData(broadCastMsg);
                            Log.WriteLogFile("Send Attended BroadCastMessage @ WSM");
                        }
                        else
                        {
                            Log.WriteLogFile("Send Attended BroadCastMessage @ WSM IsNullOrEmpty: " + broadCastMsg);
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Websocket is in not connected state");
                    }
                }
                else
                {
                    Log.WriteLogFile("No Websocket connection established");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendBroadCastMessage : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Accepts two JSON shapes. The bulk shape, with a host_details list, is tried first, and
        /// each machine_id/proxy_topic pair is removed in list order. If that fails to parse, or
        /// has no host_details, the text is parsed as a single removed machine. Example: a
        /// single-machine payload parses as bulk with host_details null (Newtonsoft ignores unknown
        /// members by default), so it takes the single path. Empty input does nothing.
        /// </summary>
        private void RemoveMachineFromListForRemoveComputer(string outString)
        {
            try
            {
                if (!string.IsNullOrEmpty(outString))
                {
                    RemoveHostMessageDetailsAll objAll = null;
                    try
                    {
                        objAll = Newtonsoft.Json.JsonConvert.DeserializeObject<RemoveHostMessageDetailsAll>(outString);
                    }
                    catch (Exception) { }
                    if (objAll != null)
                    {
                        if (objAll.host_details != null)
                        {
                            foreach (RemoveHostHostDetailsAll item in objAll.host_details)
                            {
                                Listing.Incremental.GetInstance.ProcessRemoveHost(item.machine_id, item.proxy_topic);
                            }
                        }
                        else
                        {
                            MachineRemovedClass objSingle = null;
                            try
                            {
                                objSingle = Newtonsoft.Json.JsonConvert.DeserializeObject<MachineRemovedClass>(outString);
                            }
                            catch (Exception) { }
                            if (objSingle != null)
                            {
                                Listing.Incremental.GetInstance.ProcessRemoveHost(objSingle.machine_id, objSingle.proxy_topic);
                            }
                        }
                    }
                    else
                    {
                        MachineRemovedClass objSingle = null;
                        try
                        {
                            objSingle = Newtonsoft.Json.JsonConvert.DeserializeObject<MachineRemovedClass>(outString);
                        }
                        catch (Exception) { }
                        if (objSingle != null)
                        {
                            Listing.Incremental.GetInstance.ProcessRemoveHost(objSingle.machine_id, objSingle.proxy_topic);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoveMachineFromListForRemoveComputer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies an online or offline change for a single host. It sets the model's icon before
        /// handing it to incremental list processing.
        /// </summary>
        private void UpdateIncrementalSelfMachineForList(CQJsonData OutCQDataObj)
        {
            try
            {
                RemoteHostModel objModel = JsonConvert.DeserializeObject<RemoteHostModel>(OutCQDataObj.jsondata);
                if (objModel != null)
                {
                    // Online items get 1 and offline items get 0. This value selects the icon
                    // variant in both icon methods.
                    var isOnline = OutCQDataObj.jsontype == CQType.IncrementalSelfOnlineRefreshForList ? 1 : 0;
                    //if it is the sharedComputer change its model icon
                    var isSharedComputerRefresh = false;
                    // Only User-type accounts can mark a shared-computer refresh. The model must
                    // belong to the username stored in the AT section and have Flag9 equal to "1".
                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        string username = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");

                        if (objModel.UserName == username && objModel.Flag9 == "1")
                        {
                            isSharedComputerRefresh = true;
                        }
                    }
                    if (isSharedComputerRefresh)
                    {
                        // Shared computers use their own icon set. All other hosts use the
                        // standard machine icon.
                        objModel.MachineIcon = PopulateListItems.GetInstance.GetSharedComputerMachineIcon(1, isOnline);
                    }
                    else
                    {
                        objModel.MachineIcon = PopulateListItems.GetInstance.GetMachineIcon(1, isOnline);
                    }
                    Incremental.GetInstance.ProcessIncrementalHostChange(objModel);
                }
            }
            catch (Exception ex)
            {
                // Errors go to the incremental log alongside the other incremental refresh traces.
                Log.WriteIncLogFile("Self Incremental Refresh - UpdateIncrementalSelfMachineForList ex : [" + ex.ToString() + "]");
            }
        }

    }
}
