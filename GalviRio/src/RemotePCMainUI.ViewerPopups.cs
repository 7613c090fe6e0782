/*
 * Turns messages from the viewer process into per-host UI: error text and block countdowns on host
 * rows, and popups for multiple monitors, whiteboards, print screen, error boxes and chat. Each
 * incoming message is a list of strings; GetHostMachineNameFromCoreViewerMessage pulls out the
 * host name, and optional arguments follow from index 2. Several show paths start a new STA thread
 * and then build the window through Application.Current's Dispatcher, so window and row changes
 * happen on the UI thread. Each popup kind lives in a dictionary keyed by host description: an
 * entry is added before Show and removed in the window's Closing handler, so a present key means
 * that host's popup is open. Most methods log exceptions instead of rethrowing them.
 */
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using GalviRio.Properties;
using System;
using ObriTo;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Moves onto the UI thread with a synchronous Dispatcher.Invoke, so worker threads such as
        /// the RecheckAndUpdateErrorForHost loop can call it. When Application.Current is null, the
        /// ?. skips the whole update. Setting the message, making it visible and raising GridHeight
        /// to 70 go together; ClearErrorForHost reverses all three.
        /// </summary>
        private void UpdateErrorForHost(RemoteHostModel hostItem, string errorMsg)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                try
                {
                    hostItem.ErrorMessage = errorMsg;
                    hostItem.ShowError = Visibility.Visible;
                    hostItem.GridHeight = 70;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateErrorForHost : " + ex.ToString());
                }
            }
            ));
        }

        /// <summary>
        /// Resets the three properties UpdateErrorForHost sets: no message, collapsed, and row
        /// height 35. It does no dispatching of its own. In this document it is called only from
        /// inside RemoveErrorMsgForHost's Dispatcher.Invoke, so it relies on its caller for the
        /// thread it runs on.
        /// </summary>
        private void ClearErrorForHost(RemoteHostModel hostItem)
        {
            try
            {
                hostItem.ErrorMessage = string.Empty;
                hostItem.ShowError = Visibility.Collapsed;
                hostItem.GridHeight = 35;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ClearErrorForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Polls a host's row about every 100 ms and keeps its error text visible. It stops when
        /// the host status becomes 0, when the per-host flag from GetDisplayMsgDicForHost turns
        /// false, or when the ticks run out. It blocks with Thread.Sleep for the whole run, so
        /// calling it on the UI thread would freeze the window; the row changes go through
        /// UpdateErrorForHost's dispatcher call.
        /// </summary>
        private void RecheckAndUpdateErrorForHost(string machineID, string resource_SchedulerId, string errorMsg, bool isRecentlyAccessedGroup, int iBlockTime)
        {
            try
            {
                Thread.Sleep(100);
                // The loop length counts 100 ms ticks. Without a block time it runs 100 ticks,
                // about 10 seconds. With one it runs iBlockTime * 10 ticks, so iBlockTime is in
                // seconds: iBlockTime 30 gives 300 ticks, about 30 seconds plus the time each
                // lookup takes.
                int noOfSleeps = 100;
                if (iBlockTime > 0)
                {
                    noOfSleeps = iBlockTime * 10;
                }

                // sleepCount is advanced inside the body, after the display-flag check. A break
                // from that check therefore leaves the count unchanged, and the first pass that
                // reaches the row uses sleepCount 1.
                for (int sleepCount = 0; sleepCount < noOfSleeps; )
                {
                    // Check if need to continue processing or not
                    if (!GetDisplayMsgDicForHost(machineID))
                    {
                        break;
                    }
                    sleepCount++;
                    // The row is looked up again on every tick rather than cached. A null result
                    // only skips the row work for that tick; the tick still counts.
                    RemoteHostModel hostItem = GetHostToDisplayMessage(machineID, resource_SchedulerId, isRecentlyAccessedGroup);
                    if (hostItem != null)
                    {
                        // A HostStatus of 0 ends polling at once and leaves whatever message is on
                        // the row as it is.
                        if (hostItem.HostStatus == 0)
                        {
                            break;
                        }

                        // In the block case the remaining time is iBlockTime minus the whole
                        // elapsed seconds, found by integer division of the tick count. With
                        // iBlockTime 30 and sleepCount 25, 25 / 10 is 2, so the text is built for
                        // 28 seconds. GetBlockTimeMessage gets no host description here, so it
                        // only formats and writes nothing to the configuration file.
                        if (iBlockTime > 0)
                        {
                            // If Error Message already not shown
                            if (hostItem.ShowError == Visibility.Collapsed)
                            {
                                // convert secs to hr, min, sec format and update error message
                                string blockErrorMsg = GetBlockTimeMessage(iBlockTime - sleepCount / 10);
                                UpdateErrorForHost(hostItem, blockErrorMsg);
                            }
                            // If there is a change in message, update error message
                            else if (sleepCount % 10 == 0)
                            {
                                // convert secs to hr, min, sec format and update error message
                                string blockErrorMsg = GetBlockTimeMessage(iBlockTime - sleepCount / 10);
                                // The text is rebuilt only on every tenth tick, once per second.
                                // It is pushed to the row only when it differs from the errorMsg
                                // argument, not from the text currently on the row.
                                if (blockErrorMsg != errorMsg)
                                {
                                    UpdateErrorForHost(hostItem, blockErrorMsg);
                                }
                            }
                        }
                        else
                        {
                            // Wrong Password Case
                            // If Error Message already not shown, add Error Message
                            if (hostItem.ShowError == Visibility.Collapsed)
                            {
                                // Without a block time the text never changes, so it is applied
                                // again only when the message is found collapsed, for example
                                // after ClearErrorForHost ran during the polling window.
                                UpdateErrorForHost(hostItem, errorMsg);
                            }
                        }
                    }
                    // The sleep sits at the end of the body, so each tick does its checks first
                    // and then waits 100 ms. A host that is not found still costs a full tick.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RecheckAndUpdateErrorForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the row on the UI thread. When isShowSelection is set, it also rebuilds that
        /// row's buttons, but only if the row is selected and is the single selected item. With
        /// more than one selection the count check fails and the buttons are left alone.
        /// </summary>
        private void RemoveErrorMsgForHost(RemoteHostModel hostItem, bool isShowSelection = false)
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                try
                {
                    ClearErrorForHost(hostItem);
                    if (isShowSelection && hostItem.IsSelected && GetSelectedItemsCount() == 1)
                    {
                        PopuplateButtonsHostGridRow(hostItem, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ RemoveErrorMsgForHost : " + ex.ToString());
                }
            }
            ));
        }

        /// <summary>
        /// Turns a block-time reply into display text. A non-empty errorMsg is read as whole
        /// seconds: "90" sets iBlockTime to 90 and returns the String_FailedAttempts1 text from
        /// GetBlockTimeMessage. Text that does not parse leaves 0, which sets iBlockTime to 0 and
        /// returns an empty string. A null or empty errorMsg means a plain failed login: the
        /// invalid user name or password text is returned and iBlockTime keeps the caller's value.
        /// </summary>
        private string GetBlockTimeErrorForHost(string errorMsg, ref int iBlockTime)
        {
            string blockTimeMsg = string.Empty;
            try
            {
                int blockTimeSecs = 0;
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    int.TryParse(errorMsg, out blockTimeSecs);
                    blockTimeMsg = GetBlockTimeMessage(blockTimeSecs);
                    iBlockTime = blockTimeSecs;
                }
                else
                {
                    blockTimeMsg = strings.String_InvalidUserPass;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ GetBlockTimeErrorForHost : " + ex.ToString());
            }

            return blockTimeMsg;
        }

        /// <summary>
        /// Formats a block duration given in seconds. When hostDesc is given, it also stores the
        /// time at which the host may be tried again. Minutes win over seconds: 125 gives seconds 5
        /// and minutes 2, so the text is String_TooTofailed, 2 and String_Minutes, and the leftover
        /// 5 seconds are not shown. A minutes part of 1 (60 to 119 seconds) uses
        /// String_FailedAttempts1, exactly 1 second uses the literal "second", and 0 returns an
        /// empty string.
        /// </summary>
        public string GetBlockTimeMessage(int secs, string hostDesc = "")
        {
            int seconds = 0;
            int minutes = 0;
            string blockTimeText = string.Empty;
            try
            {
                // The original total is copied before secs is divided below. The stored allow time
                // has to add the full number of seconds, not the leftover minutes.
                double secsInDouble = Convert.ToDouble(secs.ToString());
                seconds = secs % 60;
                secs = secs / 60;
                minutes = secs % 60;

                if (minutes > 0)
                {
                    if (minutes == 1)
                    {
                        blockTimeText = strings.String_FailedAttempts1;
                    }
                    else
                    {
                        blockTimeText = strings.String_TooTofailed + " " + minutes.ToString() + " " + strings.String_Minutes;
                    }
                }
                else if (seconds > 0)
                {
                    if (seconds == 1)
                    {
                        blockTimeText = strings.String_TooTofailed + " " + seconds.ToString() + " second";
                    }
                    else
                    {
                        blockTimeText = strings.String_TooTofailed + " " + seconds.ToString() + " " + strings.String_Seconds;
                    }
                }

                // The stored value is the local end time of the block, formatted by
                // DateTime.ToString under the current culture, then '|', then the display text.
                // The host description is Base64-encoded first when UnicodeConversionUtility
                // reports special characters, and is used as is otherwise. Any code reading the
                // entry back must apply the same rule to find it.
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    // Need for wrong password attempt
                    DateTime dt = DateTime.Now;
                    DateTime d2 = dt.AddSeconds(secsInDouble);
                    if (UnicodeConversionUtility.GetInstance.IsSpecialCharacter(hostDesc))
                        ConfigurationIniFile.GetInstance.Write("ConnectAllowTime", d2.ToString() + '|' + blockTimeText.ToString(), UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc));
                    else
                        ConfigurationIniFile.GetInstance.Write("ConnectAllowTime", d2.ToString() + '|' + blockTimeText.ToString(), hostDesc);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ GetBlockTimeMessage Parsing [" + ex.ToString() + "]");
            }
            return blockTimeText;
        }

        /// <summary>
        /// Tears down per-host state when a viewer connection closes. A message without a host name
        /// is ignored.
        /// </summary>
        private void ProcessCoreViewerConnectionClosedMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                ProcessCoreViewerConnectionClosed(hostDesc);
            }
        }

        /// <summary>
        /// Closes the host's viewer popups first. It then clears the host's scheduler pool entry
        /// and removes it from the active and attended connection lists; each helper is passed the
        /// host description.
        /// </summary>
        private void ProcessCoreViewerConnectionClosed(string hostDesc)
        {
            // Close all popups
            CloseAllCoreViewerPipeMsgPopups(hostDesc, false);
            ClearSchedulerConnectionPoolDicWithMachineName(hostDesc);
            RemoveDeatilsFromActiveConnectionListWithMachineName(hostDesc);
            RemoveFromActiveAttendedConnectionListWithSessionID(hostDesc);
        }

        //This part of the code is wrapped using #pragma warning disable/restore CA1416, as
        //the warning is specific to mobile platform devices, the warning is only being suppressed for this code section.
        //It will not suppress warnings elsewhere in the application. Before suppressing this warning,
        //ensure your code does not target those platforms as these methods are only supported on Windows.
#pragma warning disable CA1416
        private void ProcessMultiMonitorMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                // The monitor count is passed on as text. A message with only two items gives an
                // empty string.
                string numberOfMonitors = receivedCoreViewerMessageList.Count > 2 ? receivedCoreViewerMessageList[2] : string.Empty;

                // Launch popups in a separate thread
                System.Threading.Thread showPopupThread = new System.Threading.Thread(new System.Threading.ThreadStart(
                () =>
                {
                    ShowMultipleMonitorPopUp(hostDesc, numberOfMonitors);
                }
                ));
                // The thread is started as STA and never joined. This handler therefore returns at
                // once while ShowMultipleMonitorPopUp waits a second before acting.
                showPopupThread.SetApartmentState(System.Threading.ApartmentState.STA);
                showPopupThread.Start();
            }
        }

        /// <summary>
        /// After a one-second wait, shows at most one multiple-monitor notice per host. The window
        /// is added to MultiMonitorMsgDic before Show and removed by its own Closing handler.
        /// Another message for the same host is ignored while the notice is open and accepted again
        /// after it closes.
        /// </summary>
        private void ShowMultipleMonitorPopUp(string hostDesc, string numberOfMonitors)
        {
            try
            {
                Thread.Sleep(1000);
                if (!MultiMonitorMsgDic.ContainsKey(hostDesc))
                {
                    // The dictionary check runs on the worker thread, but the window is created
                    // inside the dispatcher call because WPF windows belong to the thread that
                    // creates them.
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                        try
                        {
                            MultipleMonitorMsg multipleMonitorMsg = new MultipleMonitorMsg(hostDesc, numberOfMonitors);

                            // Get Host Process ID with the help of Remote Host Model
                            IntPtr hostProcessHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                            MultiMonitorMsgDic.TryAdd(hostDesc, multipleMonitorMsg);

                            // The handler checks the key again before removing it, so a close
                            // after the entry is already gone does nothing. TryRemove's output
                            // window is discarded.
                            MultiMonitorMsgDic[hostDesc].Closing += (sender, e) =>
                            {
                                try
                                {
                                    if (MultiMonitorMsgDic.ContainsKey(hostDesc))
                                    {
                                        MultipleMonitorMsg tempMsg;
                                        MultiMonitorMsgDic.TryRemove(hostDesc, out tempMsg);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("E @ ShowMultipleMonitorPopUp Closing : " + ex.ToString());
                                }
                            };

                            // A non-zero viewer handle becomes the Win32 owner through
                            // WindowInteropHelper. The notice then stays above the viewer window,
                            // and CenterOwner centres it there. With IntPtr.Zero it opens unowned
                            // at its default position.
                            if (hostProcessHandle != IntPtr.Zero)
                            {
                                var wih = new System.Windows.Interop.WindowInteropHelper(multipleMonitorMsg);
                                wih.Owner = hostProcessHandle;
                                multipleMonitorMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            }

                            multipleMonitorMsg.Show();
                            // Clearing Topmost after Show leaves the notice in normal z-order,
                            // above its owner only.
                            multipleMonitorMsg.Topmost = false;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowMultipleMonitorPopUp 1 : " + ex.ToString());
                        }
                    }
                    ));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowMultipleMonitorPopUp : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closing the window is enough, because its Closing handler from ShowMultipleMonitorPopUp
        /// removes the dictionary entry. Nothing happens when no notice is open for the host.
        /// </summary>
        private void CloseMultipleMonitorPopUp(string sHostDesc)
        {
            try
            {
                if (MultiMonitorMsgDic.ContainsKey(sHostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                        try
                        {
                            MultiMonitorMsgDic[sHostDesc].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ 1080 1 : " + ex.ToString());
                        }
                    }
                    ));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseMultipleMonitorPopUp : " + ex.ToString());
            }
        }
#pragma warning restore CA1416
        /// <summary>
        /// As with the multiple-monitor path, the whiteboard opens on a separate STA thread so this
        /// handler returns right away. The message carries only the host name, so
        /// ShowWhiteBoardPopup runs with its defaults, as a classic, non-performance host.
        /// </summary>
        private void ProcessWhiteBoardPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {

                // Launch popups in a separate thread
                System.Threading.Thread showPopupThread = new System.Threading.Thread(new System.Threading.ThreadStart(
                () =>
                {
                    ShowWhiteBoardPopup(hostDesc);
                }
                ));
                showPopupThread.SetApartmentState(System.Threading.ApartmentState.STA);
                showPopupThread.Start();
            }
        }

        /// <summary>
        /// Opens a host's whiteboard window, or shows it again. Hosts that pass
        /// VersionCheckForNewWhiteBoardSupport get a WhiteBoardToolBox tracked in
        /// NewWhiteBoardPopupDic; others get a WhiteBoardToolbar in OldWhiteBoardPopupDic. If one
        /// is already open for the host, it is restored to normal size and moved to the
        /// bottom-right corner instead of a second one being created. Any whiteboard error box for
        /// the host is closed first.
        /// </summary>
        private void ShowWhiteBoardPopup(string hostDesc, bool isPerformanceHost = false, string hostMachineID = "", string hostOS = "", int checkVersion = 0)
        {
            try
            {
                CloseWhiteBoardErrorPopup(hostDesc);
                // machineOS starts at 1 and is replaced only by the int.TryParse below. The
                // message-support check is therefore made with OS 1 and checkVersion alone, and
                // only when IsEnableSuiteWebsocket is set.
                int machineOS = 1;
                bool isHostSupportWhiteboardMsgTo = IsEnableSuiteWebsocket ?
                    VersionCheckForHostWhiteBoardMsgSupport(machineOS, checkVersion)
                    : false;
                if (!isPerformanceHost)
                {
                    string hostDescBase64 = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                    hostOS = ConfigurationIniFile.GetInstance.Read("HostOS", hostDescBase64);
                    hostMachineID = ConfigurationIniFile.GetInstance.Read("HostMachineID", hostDescBase64);
                    checkVersion = Convert.ToInt32(ConfigurationIniFile.GetInstance.Read("HostVersion", hostDescBase64).Replace(".", ""));
                    isHostSupportWhiteboardMsgTo = false;
                }

                // int.TryParse sets machineOS to 0 when hostOS is empty or not a number. That is
                // the case for a performance host called with the default hostOS.
                int.TryParse(hostOS, out machineOS);

                if (VersionCheckForNewWhiteBoardSupport(machineOS, checkVersion))
                {
                    if (!NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                WhiteBoardToolBox whiteBoardToolBox = new WhiteBoardToolBox(hostDesc, isHostSupportWhiteboardMsgTo, hostMachineID, isPerformanceHost);

                                // Get Host Process ID with the help of Remote Host Model
                                IntPtr coreViewerHandle = IntPtr.Zero;

                                // Performance and classic viewers are found by different helpers.
                                // A non-zero handle becomes the whiteboard's owner and gets the
                                // foreground back when the whiteboard closes.
                                if (isPerformanceHost)
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(hostDesc);
                                }
                                else
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                                }

                                // Registering before Show means a second request that arrives
                                // while this window is open takes the show-again branch below.
                                NewWhiteBoardPopupDic.TryAdd(hostDesc, whiteBoardToolBox);

                                whiteBoardToolBox.Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                                        {
                                            // The close message is sent here, inside the key
                                            // check, so it covers every way this window closes,
                                            // including CloseWhiteBoardPopup. That method
                                            // therefore only calls Close for new whiteboards.
                                            whiteBoardToolBox.SendWhiteBoardCloseMessage();
                                            WhiteBoardToolBox tempWhiteBoardToolBox;
                                            NewWhiteBoardPopupDic.TryRemove(hostDesc, out tempWhiteBoardToolBox);

                                            // After the entry is removed, focus returns to the
                                            // viewer window that owned the whiteboard.
                                            if (coreViewerHandle != IntPtr.Zero)
                                            {
                                                SetForegroundWindow(coreViewerHandle);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("E @ ShowWhiteBoardPopup - NewWhiteBoard Closing : " + ex.ToString());
                                    }
                                };

                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    var wih = new System.Windows.Interop.WindowInteropHelper(whiteBoardToolBox);
                                    wih.Owner = coreViewerHandle;
                                    whiteBoardToolBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }

                                whiteBoardToolBox.Show();
                                // A whiteboard_click analytics event is recorded after a
                                // successful Show, and a failure event from the catch below. The
                                // host is looked up by hostMachineID, which for classic hosts is
                                // the value read from the configuration file.
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "0", "1", "Whiteboard Launched Successfully", "", "", "");
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard : " + ex.ToString());
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "0", "0", "Whiteboard Launch failed", "", "", "");
                            }
                        }
                        ));
                    }
                    else
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                WhiteBoardToolBox tempWhiteBoardToolBox;
                                if (NewWhiteBoardPopupDic.TryGetValue(hostDesc, out tempWhiteBoardToolBox) && tempWhiteBoardToolBox != null)
                                {
                                    // Show-again path: restores a minimized whiteboard and moves
                                    // it to the bottom-right corner. A null entry is skipped.
                                    tempWhiteBoardToolBox.WindowState = WindowState.Normal;
                                    tempWhiteBoardToolBox.DisplayAtRightCornerBottom();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard WindowState : " + ex.ToString());
                            }
                        }
                        ));
                    }
                }
                else
                {
                    if (!OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                            try
                            {
                                // The old toolbar uses the same owner lookup as the new
                                // whiteboard. It differs only in its dictionary, its Closing
                                // handler and the absence of analytics events.
                                WhiteBoardToolbar whiteBoardToolBar = new WhiteBoardToolbar(hostDesc, isHostSupportWhiteboardMsgTo, hostMachineID, isPerformanceHost);

                                // Get Host Process ID with the help of Remote Host Model
                                IntPtr coreViewerHandle = IntPtr.Zero;

                                if (isPerformanceHost)
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(hostDesc);
                                }
                                else
                                {
                                    coreViewerHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                                }

                                OldWhiteBoardPopupDic.TryAdd(hostDesc, whiteBoardToolBar);

                                whiteBoardToolBar.Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        // Unlike the new whiteboard, this Closing handler sends no
                                        // close message. CloseWhiteBoardPopup sends one explicitly
                                        // before closing an old toolbar.
                                        if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                                        {
                                            WhiteBoardToolbar tempWhiteBoardToolBar;
                                            OldWhiteBoardPopupDic.TryRemove(hostDesc, out tempWhiteBoardToolBar);

                                            if (coreViewerHandle != IntPtr.Zero)
                                            {
                                                SetForegroundWindow(coreViewerHandle);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("E @ ShowWhiteBoardPopup - NewWhiteBoard Closing : " + ex.ToString());
                                    }
                                };

                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    var wih = new System.Windows.Interop.WindowInteropHelper(whiteBoardToolBar);
                                    wih.Owner = coreViewerHandle;
                                    whiteBoardToolBar.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }

                                whiteBoardToolBar.Show();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - OldWhiteBoard : " + ex.ToString());
                            }
                        }
                        ));
                    }
                    else
                    {
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                WhiteBoardToolbar tempWhiteBoardToolBar;
                                // The same show-again step as for the new whiteboard, applied to
                                // the old toolbar.
                                if (OldWhiteBoardPopupDic.TryGetValue(hostDesc, out tempWhiteBoardToolBar) && tempWhiteBoardToolBar != null)
                                {
                                    tempWhiteBoardToolBar.WindowState = WindowState.Normal;
                                    tempWhiteBoardToolBar.DisplayAtRightCornerBottom();
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup - NewWhiteBoard WindowState : " + ex.ToString());
                            }
                        }
                        ));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// True only for host OS 1 with a dot-stripped version of at least 7689. OS 1 with 7690
        /// passes; OS 1 with 7688, or any other OS, fails.
        /// </summary>
        private bool VersionCheckForHostWhiteBoardMsgSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == 1 && hostVersionNumber >= 7689)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes at most one whiteboard per call, checking the old dictionary first. The old
        /// toolbar is sent SendWhiteBoardCloseMessage before Close because its Closing handler does
        /// not send one. The new toolbox only needs Close, since its handler sends the message. In
        /// both cases the Closing handler removes the dictionary entry.
        /// </summary>
        private void CloseWhiteBoardPopup(string hostDesc)
        {
            try
            {
                if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    //This part of the code is wrapped using #pragma warning disable/restore CA1416, as
                    //the warning is specific to mobile platform devices, the warning is only being suppressed for this code section.
                    //It will not suppress warnings elsewhere in the application. Before suppressing this warning,
                    //ensure your code does not target those platforms as these methods are only supported on Windows.
#pragma warning disable CA1416
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                        try
                        {
                            OldWhiteBoardPopupDic[hostDesc].SendWhiteBoardCloseMessage();
                            OldWhiteBoardPopupDic[hostDesc].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ Close Old WhiteBoardPopup 1 : " + ex.ToString());
                        }
                    }
                    ));
#pragma warning restore CA1416

                }
                else if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                        try
                        {
                            NewWhiteBoardPopupDic[hostDesc].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ Close New WhiteBoardPopup 1 : " + ex.ToString());
                        }
                    }
                    ));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseWhiteBoardPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Locks the host's whiteboard while its viewer reconnects; WBPopUpReconnectionSuccess
        /// undoes this with EnableInteraction. Both check the old dictionary before the new one,
        /// act only on the first match, and do nothing when no whiteboard is open for the host.
        /// </summary>
        private void WBPopUpGoingForReconnection(string hostDesc)
        {
            try
            {
                //This part of the code is wrapped using #pragma warning disable/restore CA1416, as
                //the warning is specific to mobile platform devices, the warning is only being suppressed for this code section.
                //It will not suppress warnings elsewhere in the application. Before suppressing this warning,
                //ensure your code does not target those platforms as these methods are only supported on Windows.
#pragma warning disable CA1416
                Log.WriteLogFile("WBPopUpGoingForReconnection - Block Interaction of hostDesc : " + hostDesc);
                if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            OldWhiteBoardPopupDic[hostDesc].BlockInteraction();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("WBPopUpGoingForReconnection : E @ BlockInteraction Old WhiteBoardPopup 1 : " + ex.ToString());
                        }
                    }
                    ));
                }
                else if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            NewWhiteBoardPopupDic[hostDesc].BlockInteraction();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("WBPopUpGoingForReconnection : E @ BlockInteraction New WhiteBoardPopup 1 : " + ex.ToString());
                        }
                    }
                    ));
                }
#pragma warning restore CA1416
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WBPopUpGoingForReconnection : E @ WBPopUpGoingForReconnection : " + ex.ToString());
            }
        }

        /// <summary>
        /// Counterpart of WBPopUpGoingForReconnection. It picks the window through the same
        /// old-then-new lookup, so it re-enables the window that call locked.
        /// </summary>
        private void WBPopUpReconnectionSuccess(string hostDesc)
        {
            try
            {
                //This part of the code is wrapped using #pragma warning disable/restore CA1416, as
                //the warning is specific to mobile platform devices, the warning is only being suppressed for this code section.
                //It will not suppress warnings elsewhere in the application. Before suppressing this warning,
                //ensure your code does not target those platforms as these methods are only supported on Windows.
#pragma warning disable CA1416
                Log.WriteLogFile("WBPopUpReconnectionSuccess - Enable Interaction of hostDesc : " + hostDesc);
                if (OldWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            OldWhiteBoardPopupDic[hostDesc].EnableInteraction();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("WBPopUpReconnectionSuccess : E @ EnableInteraction Old WhiteBoardPopup 1 : " + ex.ToString());
                        }
                    }
                    ));
                }
                else if (NewWhiteBoardPopupDic.ContainsKey(hostDesc))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            NewWhiteBoardPopupDic[hostDesc].EnableInteraction();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("WBPopUpReconnectionSuccess : E @ EnableInteraction New WhiteBoardPopup : " + ex.ToString());
                        }
                    }
                    ));
                }
#pragma warning restore CA1416
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("WBPopUpReconnectionSuccess : E @ WBPopUpReconnectionSuccess : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the whiteboard error box on a separate STA thread, always treating the viewer as
        /// classic rather than performance.
        /// </summary>
        private void ProcessWhiteBoardErrorPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {

                // Launch popups in a separate thread
                System.Threading.Thread showPopupThread = new System.Threading.Thread(new System.Threading.ThreadStart(
                () =>
                {
                    ShowWhiteBoardErrorPopup(hostDesc, false);
                }
                ));
                showPopupThread.SetApartmentState(System.Threading.ApartmentState.STA);
                showPopupThread.Start();
            }
        }

        /// <summary>
        /// One close message clears both the whiteboard error box and the chat error box for the
        /// host.
        /// </summary>
        private void ProcessCloseWhiteBoardErrorPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                CloseWhiteBoardErrorPopup(hostDesc);
                CloseChatErrorPopup(hostDesc);
            }
        }

        /// <summary>
        /// Replaces the whiteboard with an error box. The whiteboard window and any earlier
        /// whiteboard error box are closed first, so only the new box remains. The box is
        /// registered under the host and the WhiteboardError operation, the same pair
        /// CloseWhiteBoardErrorPopup uses to find it again.
        /// </summary>
        private void ShowWhiteBoardErrorPopup(string hostDesc, bool isPerfViewer)
        {
            try
            {
                CloseWhiteBoardPopup(hostDesc);
                CloseWhiteBoardErrorPopup(hostDesc);
                PopulateDictonaryAndShowMessageBox(hostDesc, RPCMessageBoxOperation.WhiteboardError, strings.String_Whiteboard, strings.String_UnlocktheremotecomputertoaccessWhiteboard, false, isPerfViewer, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowWhiteBoardErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// ShowWhiteBoardPopup also calls this at its start, so opening the whiteboard dismisses
        /// any error box still shown for the same host.
        /// </summary>
        private void CloseWhiteBoardErrorPopup(string hostDesc)
        {
            try
            {
                CloseRPCMsgBoxPopupFromDictionary(hostDesc, RPCMessageBoxOperation.WhiteboardError);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseWhiteBoardErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// The saved image path comes from index 2 and is placed after a line break. When it is
        /// absent, the notification still shows, with an empty path.
        /// </summary>
        private void ProcessScreenShotNotification(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                string imagePath = string.Empty;
                if (receivedCoreViewerMessageList.Count > 2)
                {
                    imagePath = receivedCoreViewerMessageList[2];
                }
                string notification = strings.String_ScreenShotSavedSuccessfully + ": \n" + imagePath;
                CommonMethods.GetInstance.DisplayNotification(notification, false, 5);
            }
        }

        /// <summary>
        /// Index 2 carries the print screen type and index 3 the viewer's process ID. Each defaults
        /// to an empty string when missing.
        /// </summary>
        private void ProcessPrintScreenPopupMessage(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            if (!string.IsNullOrEmpty(hostDesc))
            {
                string coreViewerProcessID = string.Empty;
                string printScreenType = string.Empty;

                if (receivedCoreViewerMessageList.Count > 2)
                {
                    printScreenType = receivedCoreViewerMessageList[2];
                }

                if (receivedCoreViewerMessageList.Count > 3)
                {
                    coreViewerProcessID = receivedCoreViewerMessageList[3];
                }

                // Launch popups in a separate thread
                System.Threading.Thread showPopupThread = new System.Threading.Thread(new System.Threading.ThreadStart(
                () =>
                {
                    ShowPrintScreenPopup(hostDesc, printScreenType, coreViewerProcessID);
                }
                ));
                showPopupThread.SetApartmentState(System.Threading.ApartmentState.STA);
                showPopupThread.Start();
            }
        }

        /// <summary>
        /// Shows a fresh print screen window for the host. ClosePrintScreenPopup runs first and
        /// closes synchronously through the dispatcher, and the window's Closing handler removes
        /// its entry during Close. The ContainsKey check below therefore normally finds the key
        /// gone and opens a new window. The host must be found by name in the host list; otherwise
        /// only a log line is written.
        /// </summary>
        private void ShowPrintScreenPopup(string hostDesc, string printScreenType, string coreViewerProcessID)
        {
            try
            {
                ClosePrintScreenPopup(hostDesc);
                if (!PrintScreenPopupDic.ContainsKey(hostDesc))
                {
                    RemoteHostModel hostItem = GetHosItemWithMachineName(hostDesc, false);
                    if (hostItem != null)
                    {
                        //This part of the code is wrapped using #pragma warning disable/restore CA1416, as
                        //the warning is specific to mobile platform devices, the warning is only being suppressed for this code section.
                        //It will not suppress warnings elsewhere in the application. Before suppressing this warning,
                        //ensure your code does not target those platforms as these methods are only supported on Windows.
#pragma warning disable CA1416
                        System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                            try
                            {
                                PrintScreen printScreen = new PrintScreen(printScreenType, hostItem.MachineID, hostDesc);

                                // Get Host Process ID with the help of Remote Host Model
                                IntPtr coreViewerHandle = IntPtr.Zero;
                                // The owner handle comes from the process ID in the message. An
                                // empty or non-numeric ID parses to 0, and the window opens
                                // unowned. Process.GetProcessById throws when no such process is
                                // running; the inner catch logs it and no window is shown or
                                // registered. A process without a main window gives IntPtr.Zero,
                                // so again there is no owner.
                                int iProcessID = 0;
                                int.TryParse(coreViewerProcessID, out iProcessID);
                                if (iProcessID != 0)
                                {
                                    Process process = Process.GetProcessById(iProcessID);
                                    coreViewerHandle = process.MainWindowHandle;
                                }

                                // Registered before Show, like the other popups, so the Closing
                                // handler below has an entry to remove.
                                PrintScreenPopupDic.TryAdd(hostDesc, printScreen);

                                printScreen.Closing += (sender, e) =>
                                {
                                    try
                                    {
                                        if (PrintScreenPopupDic.ContainsKey(hostDesc))
                                        {
                                            PrintScreen tempPrintScreen;
                                            PrintScreenPopupDic.TryRemove(hostDesc, out tempPrintScreen);

                                            if (coreViewerHandle != IntPtr.Zero)
                                            {
                                                SetForegroundWindow(coreViewerHandle);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("E @ ShowPrintScreenPopup Closing : " + ex.ToString());
                                    }
                                };

                                if (coreViewerHandle != IntPtr.Zero)
                                {
                                    var wih = new System.Windows.Interop.WindowInteropHelper(printScreen);
                                    wih.Owner = coreViewerHandle;
                                    printScreen.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                }

                                printScreen.Show();
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowPrintScreenPopup 1 : " + ex.ToString());
                            }
                        }
                        ));
#pragma warning restore CA1416
                    }
                    else
                    {
                        Log.WriteLogFile("CoreViewer Pipe Message : ShowPrintScreenPopup HostItem is NULL");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowPrintScreenPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// The Closing handler added in ShowPrintScreenPopup removes the entry, so this method only
        /// calls Close.
        /// </summary>
        private void ClosePrintScreenPopup(string hostDesc)
        {
            try
            {
                if (PrintScreenPopupDic.ContainsKey(hostDesc))
                {
                    //This part of the code is wrapped using #pragma warning disable/restore CA1416, as
                    //the warning is specific to mobile platform devices, the warning is only being suppressed for this code section.
                    //It will not suppress warnings elsewhere in the application. Before suppressing this warning,
                    //ensure your code does not target those platforms as these methods are only supported on Windows.
#pragma warning disable CA1416
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() => {
                        try
                        {
                            PrintScreenPopupDic[hostDesc].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ ClosePrintScreenPopup 1 : " + ex.ToString());
                        }
                    }
                    ));
#pragma warning restore CA1416
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ClosePrintScreenPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces any earlier file-transfer error box for the host with a new one. It passes the
        /// host description in the argument where the whiteboard error box passes
        /// String_Whiteboard.
        /// </summary>
        private void ShowFileTransferErrorPopup(string hostDesc, bool isPerfViewer, bool isAssignParentWindow = true)
        {
            try
            {
                CloseFileTransferErrorPopup(hostDesc);
                PopulateDictonaryAndShowMessageBox(hostDesc, RPCMessageBoxOperation.FileTransferError, hostDesc, strings.File_Transfer_Login_Message, false, isPerfViewer, isAssignParentWindow);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowFileTransferErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Looks the box up by host and FileTransferError, the same pair ShowFileTransferErrorPopup
        /// registers it under.
        /// </summary>
        private void CloseFileTransferErrorPopup(string hostDesc)
        {
            try
            {
                CloseRPCMsgBoxPopupFromDictionary(hostDesc, RPCMessageBoxOperation.FileTransferError);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseFileTransferErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles a chat request from the viewer. The host is looked up by name in the host list,
        /// then in the attended connection list; if neither finds it, nothing happens. If a chat is
        /// already running for the host, an event is signalled to bring it to the front instead of
        /// starting another.
        /// </summary>
        private void ProcessClassicChat(List<string> receivedCoreViewerMessageList)
        {
            try
            {
                string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                RemoteHostModel hostItem = GetHosItemWithMachineName(hostDesc, false);

                // While launching Chat from attended connections, we are launching for attended session machine
                // Get the connection detail and check whether machine is in attended connection pool
                bool isAttended = false;
                // The attended fallback runs only when the normal lookup returned null and the
                // host is in the attended active connection list. isAttended then steers the
                // launch below.
                if (hostItem == null && GetIfHostIsInAttendedActiveConnectionList(hostDesc))
                {
                    isAttended = true;
                    hostItem = GetRemoteHostModelOfAttendedHostItem(hostDesc, false);
                }

                if (hostItem != null)
                {
                    string chatMachineID = GetChatMachineID(hostItem);
                    // A running chat is detected by a global event whose name is
                    // PredefinedGlobalEvents.PrefixForGlobalEvents followed by the chat machine
                    // ID.
                    if (IsPerformanceAppsRunning(PredefinedGlobalEvents.PrefixForGlobalEvents + chatMachineID))
                    {
                        Log.WriteLogFile("ProcessClassicChat - Chat already present so set event to Bring old Chat to front ");
                        SetBringToFrontChatEvent(hostItem.MachineID);
                        return;
                    }

                    bool isClickWithOutUIMode = false;
                    // An index 2 value equal to "Toolbar" (case-sensitive) marks a click on the
                    // viewer toolbar. Any other value, or a missing index, is treated as a click
                    // from the host's toast popup.
                    if (receivedCoreViewerMessageList.Count > 2 && receivedCoreViewerMessageList[2] == "Toolbar")
                    {
                        isClickWithOutUIMode = true;
                    }

                    // A toolbar click on a non-attended host does not launch chat directly. It
                    // records a pending Chat host-state request, sends the chat start message to
                    // the host and starts a timer with 5000. If a request is already in progress
                    // for this host and operation, the call returns without sending anything.
                    if (isClickWithOutUIMode && !isAttended)
                    {
                        Log.WriteLogFile("ProcessClassicChat : CoreViewer ToolBar Click");

                        string hostMachineId = hostItem.MachineID;
                        ResponseFromHostMessageTo operation = ResponseFromHostMessageTo.Chat;

                        if (IsPreviousHostStateMessageInProgress(hostMachineId, operation))
                        {
                            return;
                        }
                        // The recorded details pair the host's machine ID with the Chat operation.
                        // This is the same pair passed to IsPreviousHostStateMessageInProgress and
                        // StartConnectionTimer.
                        GetHostStateDetails hostDetails = new GetHostStateDetails()
                        {
                            HostMachineId = hostMachineId,
                            UserTopic = hostItem.UserName,
                            Resource_Scheduler_Id = hostItem.ResourceSchedulerUid,
                            Operation = operation
                        };
                        AddDetailsToGetHostStateList(hostDetails);
                        SendChatStartMessageToRPCHost(hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion, false);
                        StartConnectionTimer(operation, hostMachineId, 5000);
                    }
                    else
                    {
                        // Attended hosts and toast-popup clicks launch chat directly, with
                        // isAttended passed on.
                        string mode = isClickWithOutUIMode ? "ToolBar" : "Host ToastPopUp";
                        Log.WriteLogFile(string.Format("ProcessClassicChat : {0} Chat Click | isAttended : {1}", mode, isAttended));
                        SendChatMessageToHostAndLaunchChat(hostItem, isAttended);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessClassicChat : " + ex.ToString());
            }
        }
    }
}
