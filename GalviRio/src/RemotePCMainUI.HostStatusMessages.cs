/*
 * Turns each CoreViewerPipeMsg status message and its string list into changes on the matching
 * classic host rows, shortcut events, analytics records, broadcasts and popups.
 * ProcessStatusMessageFromCoreViewer switches on the message type. Most connection states go
 * through UpdateClassicHostsUI, which finds the non-idle rows for the machine named in the message
 * and runs an action on each row: show a status line (PopulateDisplayMsgForHost), show an error
 * (PopulateErrorMsgForHost) or clear the row (RemoveDisplayMsgForHost). Timed clearing runs on new
 * threads that sleep and poll, and displayMsgDic is a per-machine flag shared between those
 * threads and the row updates. Block times are kept per machine ID in the configuration INI file
 * as seconds plus a start stamp; they are saved on a block error and blanked on Authenticating or
 * Authenticated.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using GalviRio.CommonClasses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The machine name for every case is read from the list by
        /// GetHostMachineNameFromCoreViewerMessage, and some types carry extra data in element 2
        /// (block value, round-trip value). The outer catch logs any exception thrown by a case. It
        /// also skips the rest of that case and the final "executed" log line, so a throw in a row
        /// action means the close handling and analytics for that message do not run.
        /// </summary>
        private void ProcessStatusMessageFromCoreViewer(CoreViewerPipeMsg statusType, List<string> receivedCoreViewerMessageList)
        {
            try
            {
                switch (statusType)
                {
                    case CoreViewerPipeMsg.BroadCastMsg:
                        {
                            ProcessBroadCastMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.AttendedBroadCastMsg:
                        {
                            ProcessAttendedBroadCastMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.FileTransferBroadCastMsg:
                        {
                            ProcessBroadCastMessageForFT(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.Connecting:
                        {
                            // Connecting and RetryConnection show the same in-progress text with
                            // spinner and cancel button. They do not clear it on a timer, and both
                            // raise the same connecting shortcut event.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_ConnectingInProgress,
                                    true, false, false, false);
                            },PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                            break;
                        }
                    case CoreViewerPipeMsg.Authenticated:
                        {
                            // Blanking the stored block here means a later block error starts from
                            // the viewer's value, not from an old window. The row is reset with
                            // buttons restored, passing false for isShowConnectButton.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                ResetBlockTimeDetails(hostItem);
                                RemoveDisplayMsgForHost(hostItem, true, false, false); },PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATED_TO_SHORTCUT);
                            // The scheduler pool update and the analytics record both run after
                            // the row update and read the same message list.
                            UpdateSchedulerPreviousConnectionPoolForClassic(receivedCoreViewerMessageList);
                            string hostMachineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            // Success is recorded as connect_after_retry with "1" as the fourth
                            // argument; the failure cases below use the same event with "0" and
                            // their own text.
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry , GetHosItemWithMachineName(hostMachineName, false),"0","1", "Successfully Connected", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.Authenticating:
                        {
                            // Authenticating also blanks any stored block for the machine, so
                            // IsBlockTimeExpired reports no block for it from then on.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                ResetBlockTimeDetails(hostItem);
                                PopulateDisplayMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_Authenticating, //v3.9
                                    true); },PredefinedGlobalEvents.GetInstance.EVENT_AUTHENTICATING_TO_SHORTCUT);
                            break;
                        }
                    case CoreViewerPipeMsg.RetryConnection:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                PopulateDisplayMsgForHost(hostItem, GalviRio.Properties.strings.String_ConnectingInProgress,
                                    true, false, false, false);
                            },PredefinedGlobalEvents.GetInstance.EVENT_CONNECTING_TO_SHORTCUT);
                            break;
                        }
                    case CoreViewerPipeMsg.CancellConnection:
                        {
                            // Cancel clears the row, restores buttons if the row is hovered or the
                            // only selection, and then runs the shared connection-closed handling.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                RemoveDisplayMsgForHost(hostItem, true); },PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_CONNECTION_FROM_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.WaitingForRemoteUser:
                        {
                            // The waiting text keeps the spinner and the cancel button, and stays
                            // until a later status replaces it.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                PopulateDisplayMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_WaitRemoteUser, true); },PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_PERMISSION_TO_SHORTCUT);
                            break;
                        }
                    case CoreViewerPipeMsg.RefusedConnection:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                // A GroupInfo of exactly "-2" switches the later row lookups to
                                // the group-search variant. Refusal is the only case here that
                                // sets isClearMsgAfterTimeOut. Its text therefore goes away on a
                                // background thread after about five seconds, with no spinner and
                                // no cancel button.
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                PopulateDisplayMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_RemoteUserRefusedConn1, false, true,//v3.9
                                isAccessedFromGroupSearch, true); },PredefinedGlobalEvents.GetInstance.EVENT_WAITING_FOR_DECLINE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.UnableToConnectError:
                        {
                            // The error cases share one order: error text on the rows, the close
                            // shortcut event, connection-closed handling, then analytics where
                            // present. The last flag of PopulateErrorMsgForHost decides whether
                            // credentials are cleared, and it is false here.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_UnableConnect,
                                isAccessedFromGroupSearch, false); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            string hostMachineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(hostMachineName, false),"0","0", "Unable To Connect", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.EnterValidKeyError:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                // Passing true clears the host's stored credentials on a
                                // background thread, unless the row came from the group search.
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_EnterValidKey,
                            isAccessedFromGroupSearch, true); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.UnableToConnectTryAgainError:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                // Same handling as UnableToConnectError with a different text and
                                // analytics description; credentials are kept.
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_UnableToConnectTry,//v3.9
                            isAccessedFromGroupSearch, false); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            string hostMachineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(hostMachineName, false),"0","0", "Unable to connect try again", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.ConnectionFailureError:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_ConnFailure,
                            isAccessedFromGroupSearch, false); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            string hostMachineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(hostMachineName, false),"0","0", "connection failure", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.TooManyFailedAttemptsError:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                // Too many failed attempts also clears credentials, like the
                                // invalid-key case, and is still recorded under
                                // connect_after_retry.
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_TooManyFailedAttemptsMessage,
                            isAccessedFromGroupSearch, true); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            string hostMachineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_after_retry, GetHosItemWithMachineName(hostMachineName, false), "0", "0", "Too many failed attempts", "", "","");
                            break;
                        }
                    case CoreViewerPipeMsg.BlockTimeError:
                        {
                            // Element 2 holds the block value from the viewer. A list of two or
                            // fewer items leaves blockStr empty, and GetBlockTimeErrorForHost
                            // works from that.
                            string blockStr = string.Empty;
                            if (receivedCoreViewerMessageList?.Count > 2)
                            {
                                blockStr = receivedCoreViewerMessageList[2];
                            }
                            int blockTimeValue = 0;
                            // GetBlockTimeErrorForHost returns the message text and writes the
                            // value it used back through the ref argument.
                            string blockTimeErrorMsg = GetBlockTimeErrorForHost(blockStr, ref blockTimeValue);
                            // The viewer's value is kept in iBlockTime, and blockTimeValue is
                            // reset to 0 so the lambda can tell whether a remaining time still has
                            // to be worked out.
                            int iBlockTime = blockTimeValue;
                            blockTimeValue = 0;
                            // blockTimeValue and blockTimeErrorMsg are captured by the lambda. The
                            // first non-idle row sets them, and later rows of the same machine
                            // skip both checks and reuse that text and value.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                // The block the viewer reports is kept for the host, so the check
                                // below and the next connect or file transfer click see its window.
                                if (iBlockTime > 0)
                                {
                                    SaveBlockTimeDetails(hostItem, iBlockTime);
                                }
                                // A block that is still running replaces the text with one built
                                // from the remaining whole seconds. If the viewer sent a value, it
                                // was saved just above, so the remaining time comes from that
                                // fresh save.
                                if (blockTimeValue == 0 && !IsBlockTimeExpired(hostItem, ref blockTimeValue))
                                {
                                    blockTimeErrorMsg = GetBlockTimeErrorForHost("" + blockTimeValue, ref blockTimeValue);
                                }
                                // This branch is reached when the viewer sent no usable value and
                                // no unexpired block is stored. A default of 20, logged as
                                // seconds, is used so the row still shows a block message.
                                if (blockTimeValue == 0) // still zero - for old controllers
                                {
                                    blockTimeValue = 20;
                                    blockTimeErrorMsg = GetBlockTimeErrorForHost("" + blockTimeValue, ref blockTimeValue);
                                    Log.WriteLogFile("BT for host <" + hostItem.MachineName + "> Set to Default [20] secs");
                                }
                                // iBlockTime is passed on so the error display can hand it to
                                // RecheckAndUpdateErrorForHost. Credentials are cleared, as the
                                // true flag asks.
                                PopulateErrorMsgForHost(hostItem,
                                blockTimeErrorMsg,
                            isAccessedFromGroupSearch, true, iBlockTime); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            // The logged value is whatever the lambda left. It is 0 if no non-idle
                            // row matched or the attended-session check stopped
                            // UpdateClassicHostsUI.
                            Log.WriteLogFile("Host blocked [" + blockTimeValue.ToString() + "] mins, closing shortcut");
                            break;
                        }
                    case CoreViewerPipeMsg.IPBlockError:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                // An IP block shows the general remote connection error text,
                                // keeps credentials and stores no block time.
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_RemoteConnectionError,//v3.9
                            isAccessedFromGroupSearch, false); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            Log.WriteLogFile("IP blocked, closing shortcut");
                            break;
                        }
                    case CoreViewerPipeMsg.CoreViewerClosed:
                        {
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                RemoveDisplayMsgForHost(hostItem, true); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.CoreViewerExited:
                        {
                            // Exit only matters for a machine still in the active connection list.
                            // Otherwise the method returns at once and even the "executed" log
                            // line is skipped.
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            if (!GetIfHostIsInActiveConnectionList(machineName))
                                return;
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                RemoveDisplayMsgForHost(hostItem, true); },PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            // Close handling here takes the machine name, while the other closing
                            // cases pass the whole message list.
                            ProcessCoreViewerConnectionClosed(machineName);
                            break;
                        }
                    case CoreViewerPipeMsg.MultiMonitor:
                        {
                            ProcessMultiMonitorMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.ShowWhiteBoardPopup:
                        {
                            ProcessWhiteBoardPopupMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.ShowScreenShotNotification:
                        {
                            ProcessScreenShotNotification(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.TokenValidationFailedLogout:
                        {
                            Log.WriteLogFile("Received 2004 from coreviewer");
                            ProcessTokenValidationFailedMessage(receivedCoreViewerMessageList, "");
                            break;
                        }
                    case CoreViewerPipeMsg.ShowPrintScreenPopup:
                        {
                            ProcessPrintScreenPopupMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.ShowWhiteBoardErrorPopup:
                        {
                            ProcessWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.CloseWhiteBoardErrorPopup:
                        {
                            ProcessCloseWhiteBoardErrorPopupMessage(receivedCoreViewerMessageList);
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            // Once the whiteboard error popup is closed, reconnection success is
                            // reported for the same machine.
                            WBPopUpReconnectionSuccess(machineName);
                            break;
                        }
                    case CoreViewerPipeMsg.LaunchClassicChat:
                        {
                            ProcessClassicChat(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.ShowSessionStartEndNotification:
                        {
                            //Handle classic session time left notification
                            Log.WriteLogFile("Received 2029 to show session time left notification");
                            ProcessClassicSessionStartEndNotification(receivedCoreViewerMessageList);
                            break;
                        }
                    case CoreViewerPipeMsg.ReConnectAsAdmin:
                    {
                        ProcessReConnectAsAdminMessage(receivedCoreViewerMessageList);
                        break;
                    }
                    case CoreViewerPipeMsg.Reconnection:
                        {
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            // Reconnection closes the popups tied to this machine and leaves the
                            // host row unchanged.
                            CloseAllCoreViewerPipeMsgPopups(machineName, true);
                            break;
                        }
                    // This case and the next three only record analytics for the named host; they
                    // change no row and raise no shortcut event.
                    case CoreViewerPipeMsg.BHS:
                        {
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bhs_enable, GetHosItemWithMachineName(machineName, false), "0", "1", "bhs enabled successfully", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.BRI:
                        {
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bri_enable, GetHosItemWithMachineName(machineName, false), "0", "1", "bri enabled successfully", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.RedirectMic:
                        {
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.redirect_mic_click, GetHosItemWithMachineName(machineName, false), "0", "1", "redirect mic enabled successfully", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.RedirectUSB:
                        {
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.usb_redirection_click, GetHosItemWithMachineName(machineName, false), "0", "1", "usb redirection enabled successfully", "", "", "");
                            break;
                        }
                    case CoreViewerPipeMsg.Rtt:
                        {
                            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
                            // The round-trip value from element 2 is sent only when the list
                            // exists and has at least three items; otherwise nothing is recorded.
                            if(receivedCoreViewerMessageList != null && receivedCoreViewerMessageList.Count > 2)
                            {
                                AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_round_trip, GetHosItemWithMachineName(machineName, false), "0", "1", "", "", receivedCoreViewerMessageList[2], "");
                            }
                            break;
                        }
                    case CoreViewerPipeMsg.LinuxHeadLess:
                        {
                            Log.WriteLogFile("Recieved Linux headLess message from coreviewer");
                            // Reported as an error that keeps credentials, then closed like the
                            // other failures.
                            UpdateClassicHostsUI(receivedCoreViewerMessageList, (hostItem) =>
                            {
                                bool isAccessedFromGroupSearch = hostItem.GroupInfo == "-2";
                                PopulateErrorMsgForHost(hostItem,
                                GalviRio.Properties.strings.String_MonitorlessNotSupported,
                            isAccessedFromGroupSearch, false); }, PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT);
                            ProcessCoreViewerConnectionClosedMessage(receivedCoreViewerMessageList);
                            break;
                        }
                    default:
                        {
                            // Unknown types are logged and still reach the "executed" log line
                            // below.
                            Log.WriteLogFile("Unknown message [" + statusType.ToString() + "]");
                            break;
                        }
                }
                Log.WriteLogFile("CoreViewer Pipe Message : " + statusType.ToString() + " executed");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ProcessStatusMessageFromCoreViewer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies action to every row of the named machine whose status is not Idle, then signals
        /// shortcutEventName for the first such row's MachineID. When CheckForAttendedSessionStatus
        /// returns true, neither the action nor the event runs. Exceptions from action are not
        /// caught here, so they reach the caller's catch and the event is skipped. An empty event
        /// name sets nothing, and a machine with no non-idle row only logs that fact.
        /// </summary>
        private void UpdateClassicHostsUI(List<string> receivedCoreViewerMessageList,
            Action<RemoteHostModel> action,string shortcutEventName = "")
        {
            if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
                return;

            string machineName = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            List<RemoteHostModel> hostItems = GetHostMachineItems("", machineName);
            // Idle rows are left alone, so with no active row for the machine the action never
            // runs.
            hostItems = hostItems.Where(x => x.HostStatus != (int)HostStatusValue.Idle).ToList();
            foreach (RemoteHostModel hostItem in hostItems)
            {
                action(hostItem);
            }
            try
            {
                if (!string.IsNullOrEmpty(shortcutEventName)) {
                    var host = hostItems.FirstOrDefault();
                    if (host != null) { 
                        Log.WriteLogFile("classic connection shortcut event set name : " + shortcutEventName + host.MachineID);
                        ShortcutFeatureMethods.GetInstance.SetEvent(shortcutEventName, host.MachineID);
                    }
                    else {
                        Log.WriteLogFile("classic connection host list item null, not setting : " + shortcutEventName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI Shortcut : " + e.ToString());
            }
        }

        /// <summary>
        /// Forwards the text in element 1. It goes to the service when the suite websocket is off
        /// and the machine is configured, and through SendBroadCastMessage otherwise. A list of
        /// fewer than two items or an empty text does nothing, and any exception is swallowed
        /// without a log entry.
        /// </summary>
        private void ProcessBroadCastMessage(List<string> receivedCoreViewerMessageList)
        {
            if (receivedCoreViewerMessageList.Count > 1)
            {
                string broadCastMessage = receivedCoreViewerMessageList[1];
                if (!String.IsNullOrEmpty(broadCastMessage))
                {
                    try
                    {
                        if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                        {
                             EventsToService.GetInstance.NotifyConnectMessageTotoService(broadCastMessage);
                        }
                        else
                        {
                            SendBroadCastMessage(broadCastMessage);
                            Log.WriteLogFile("CoreViewer Pipe Message : Connect to Host Brodcast Done");
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }
            }
        }
        /// <summary>
        /// Same routing as ProcessBroadCastMessage, but the text is element 3, so the list needs at
        /// least four items.
        /// </summary>
        private void ProcessBroadCastMessageForFT(List<string> receivedCoreViewerMessageList)
        {
            if (receivedCoreViewerMessageList.Count > 3)
            {
                string broadCastMessage = receivedCoreViewerMessageList[3];
                if (!String.IsNullOrEmpty(broadCastMessage))
                {
                    try
                    {
                        if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                        {
                            EventsToService.GetInstance.NotifyConnectMessageTotoService(broadCastMessage);
                        }
                        else
                        {
                            SendBroadCastMessage(broadCastMessage);
                            Log.WriteLogFile("FT Pipe Message : FT Connect to Host Brodcast Done");
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }
            }
        }
        /// <summary>
        /// Shows a status line on a row unless its end-session control is visible; in that case the
        /// row is left as it is. The row update finishes before this returns. With
        /// isClearMsgAfterTimeOut, a new thread keeps re-applying the text for about five seconds
        /// and then clears it.
        /// </summary>
        private void PopulateDisplayMsgForHost(RemoteHostModel hostItem, string message,
            bool isShowAnimation = false, bool isClearMsgAfterTimeOut = false, bool isRecentlyAccessedGroup = false, bool isRemoveCancel = false)
        {
            if (hostItem.ShowEndSession == Visibility.Visible)
            {
                return;
            }
            UpdateConnectionStatusMsgHostRow(hostItem, message, isShowAnimation, isRemoveCancel);
            if (isClearMsgAfterTimeOut)
            {
                // The sleeps and polling run on a separate Thread so the caller is not held up. A
                // Thread created this way is a foreground thread, so it can keep the process
                // running until it finishes.
                Thread t = new Thread(delegate ()
                {
                    ShowDisplayMsgForHost(hostItem, message, isShowAnimation, isRecentlyAccessedGroup, isRemoveCancel);
                });
                t.Start();
            }
        }
        /// <summary>
        /// Removing the machine's flag first stops any polling loop that is still re-applying an
        /// older message for it. Dispatcher.Invoke runs the row changes on the UI thread and waits
        /// for them. When Application.Current is null, the flag is still removed but the row is not
        /// touched.
        /// </summary>
        private void UpdateConnectionStatusMsgHostRow(RemoteHostModel hostItem, string message,
            bool isShowAnimation, bool isRemoveCancel)
        {
            RemoveDisplayMsgDicForHost(hostItem);
            Application.Current?.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    // Buttons and any error are hidden first, so only the message, the optional
                    // cancel button and the optional spinner remain.
                    CollapseButtonsInHostGridRow(hostItem);
                    ClearErrorForHost(hostItem);
                    hostItem.ShowDisplayMessage = Visibility.Visible;
                    hostItem.ShowCancelButton = (isRemoveCancel) ? Visibility.Collapsed : Visibility.Visible;
                    hostItem.DisplayMessage = message;
                    hostItem.ShowAnimation = (isShowAnimation) ? Visibility.Visible : Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateConnectionStatusMsgHostRow : " + ex.ToString());
                }
            });
        }
        /// <summary>
        /// Runs on its own thread. It sets the flag, lets
        /// RecheckAndUpdateConnectionStatusMsgHostRow hold the text while the flag lasts, then
        /// removes the flag and waits 200 ms. It then looks the row up again by MachineID and
        /// scheduler ID and clears it, so the clear reaches the row shown now, not only the object
        /// captured at the start. An empty message skips all of it.
        /// </summary>
        private void ShowDisplayMsgForHost(RemoteHostModel hostItem, string message,
            bool isShowAnimation, bool isRecentlyAccessedGroup, bool isRemoveCancel)
        {
            try
            {
                if (!string.IsNullOrEmpty(message))
                {
                    AddDisplayMsgDicForHost(hostItem);
                    RecheckAndUpdateConnectionStatusMsgHostRow(hostItem.MachineID, hostItem.ResourceSchedulerUid, message, isShowAnimation, isRecentlyAccessedGroup, isRemoveCancel);
                    RemoveDisplayMsgDicForHost(hostItem);
                    System.Threading.Thread.Sleep(200);
                    RemoteHostModel updatedHostItem = GetHostToDisplayMessage(hostItem.MachineID, hostItem.ResourceSchedulerUid, isRecentlyAccessedGroup);
                    if (updatedHostItem != null)
                    {
                        RemoveDisplayMsgForHost(updatedHostItem, true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowDisplayMsgForHost : " + ex.ToString());
            }
        }
        /// <summary>
        /// Polls every 100 ms, at most 50 times, which is about 5.1 seconds including the first
        /// wait, and puts the message back whenever the current row has lost it. It stops early
        /// when the machine's flag is gone, which any newer status or error for that machine
        /// causes, or when the row turns Idle.
        /// </summary>
        private void RecheckAndUpdateConnectionStatusMsgHostRow(string machineID, string resource_SchedulerId,
            string message, bool isShowAnimation, bool isRecentlyAccessedGroup, bool isRemoveCancel)
        {
            try
            {
                System.Threading.Thread.Sleep(100);
                int counter = 0;
                while (counter < 50)
                {
                    if (!GetDisplayMsgDicForHost(machineID))
                        break;
                    ++counter;

                    // The row is fetched again on each pass. A missing row does not end the loop;
                    // the loop just waits for the next pass.
                    RemoteHostModel updatedHostItem = GetHostToDisplayMessage(machineID, resource_SchedulerId, isRecentlyAccessedGroup);
                    if (updatedHostItem != null)
                    {
                        if (updatedHostItem.HostStatus == (int)HostStatusValue.Idle)
                        {
                            break;
                        }
                        if (updatedHostItem.ShowDisplayMessage == Visibility.Collapsed)
                        {
                            UpdateConnectionStatusMsgHostRow(updatedHostItem, message, isShowAnimation, isRemoveCancel);
                        }
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RecheckAndUpdateConnectionStatusMsgHostRow : " + ex.ToString());
            }
        }
        /// <summary>
        /// Hides the message, cancel button and spinner. With isShowSelection, buttons return only
        /// when the row is under the mouse or is the single selected row. isShowConnectButton is
        /// passed to PopuplateButtonsHostGridRow, and isHideFT then hides the file transfer button.
        /// Without a current Application nothing changes.
        /// </summary>
        private void RemoveDisplayMsgForHost(RemoteHostModel hostItem, bool isShowSelection = false,bool isHideFT = false, bool isShowConnectButton = true)
        {
            Application.Current?.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    hostItem.ShowDisplayMessage = Visibility.Collapsed;
                    hostItem.ShowCancelButton = Visibility.Collapsed;
                    hostItem.DisplayMessage = String.Empty;
                    hostItem.ShowAnimation = Visibility.Collapsed;
                    if (isShowSelection)
                    {
                        if (hostItem.IsMouseOver || (hostItem.IsSelected && GetSelectedItemsCount() == 1))
                        {
                            PopuplateButtonsHostGridRow(hostItem, isShowConnectButton);
                            if (isHideFT)
                            {
                                hostItem.ShowFTButton = Visibility.Hidden;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ RemoveDisplayMsgForHost : " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Marks that a timed message or error for this machine is still being held. The key is
        /// MachineID, so all rows and threads for one machine share a single flag, and a second add
        /// leaves one entry.
        /// </summary>
        public void AddDisplayMsgDicForHost(RemoteHostModel hostItem)
        {
            try
            {
                if (!displayMsgDic.ContainsKey(hostItem.MachineID))
                {
                    displayMsgDic.TryAdd(hostItem.MachineID, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ AddDisplayMsgDicForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the machine's flag; a missing key is a no-op. Whichever caller removes it stops
        /// every polling loop for that machine, not only its own.
        /// </summary>
        public void RemoveDisplayMsgDicForHost(RemoteHostModel hostItem)
        {
            try
            {
                if (displayMsgDic.ContainsKey(hostItem.MachineID))
                {
                    bool status;
                    displayMsgDic.TryRemove(hostItem.MachineID, out status);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ RemoveDisplayMsgDicForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only the presence of the key is checked; the stored value is never read. An exception is
        /// logged and reported as absent.
        /// </summary>
        public bool GetDisplayMsgDicForHost(string machineID)
        {
            try
            {
                if (displayMsgDic.ContainsKey(machineID))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ GetDisplayMsgDicForHost : " + ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Clears any status line on the UI thread, then shows the error from a new thread, so the
        /// caller returns before the error's polling and clearing end. Removing the flag first
        /// stops a status loop that would otherwise write text back over the error. With
        /// isClearCredentials on a row not from the group search, a second thread calls
        /// ClearCredentialsOfHost with the row's machine ID and host name.
        /// </summary>
        private void PopulateErrorMsgForHost(RemoteHostModel hostItem, string errorMsg, bool isRecentlyAccessedGroup,
            bool isClearCredentials = false, int iBlockTime = 0)
        {
            try
            {
                RemoveDisplayMsgDicForHost(hostItem);
                Application.Current?.Dispatcher.Invoke((Action)delegate
                {
                    CollapseButtonsInHostGridRow(hostItem);
                    hostItem.ShowDisplayMessage = Visibility.Collapsed;
                    hostItem.ShowCancelButton = Visibility.Collapsed;
                    hostItem.DisplayMessage = String.Empty;
                    hostItem.ShowAnimation = Visibility.Collapsed;
                    ClearErrorForHost(hostItem);
                });
                Thread t = new Thread(delegate ()
                {
                    ShowErrorForHost(hostItem, errorMsg, isRecentlyAccessedGroup, iBlockTime);
                });
                t.Start();
                if (isClearCredentials && !isRecentlyAccessedGroup)
                {
                    string hostName = hostItem.HostName;
                    Thread t1 = new Thread(delegate ()
                    {
                        ClearCredentialsOfHost(hostItem.MachineID, hostItem.HostName);
                    });
                    t1.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ PopulateErrorMsgForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes empty BlockTime and StartTime for the machine ID. IsBlockTimeExpired reads those
        /// empty values as no block.
        /// </summary>
        private void ResetBlockTimeDetails(RemoteHostModel hostItem)
        {
            string machineId = hostItem.MachineID;
            ConfigurationIniFile MyIni = ConfigurationIniFile.GetInstance;
            MyIni.Write("BlockTime", "", machineId);
            MyIni.Write("StartTime", "", machineId);
        }
        /// <summary>
        /// Stores the block length and the current local time as yyyyMMddHHmmss under the machine
        /// ID; for example, a value of 300 is written as "300". A failure is written to the
        /// console, not to the log file.
        /// </summary>
        private void SaveBlockTimeDetails(RemoteHostModel hostItem, int iBlockTime)
        {
            try
            {
                string machineId = hostItem.MachineID;
                ConfigurationIniFile MyIni = ConfigurationIniFile.GetInstance;
                DateTime startTime = DateTime.Now;

                Log.WriteLogFile($"Block time {iBlockTime} Starttime {startTime}");
                MyIni.Write("BlockTime", iBlockTime.ToString(), machineId);
                MyIni.Write("StartTime", startTime.ToString("yyyyMMddHHmmss"), machineId);

            }
            catch (Exception ex)
            {
                Console.WriteLine("CoreViewer Pipe Message : E @ SaveBlockDetails : " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true (not blocked) in any of these cases: a value is missing, the length is "0",
        /// non-numeric or not positive, the stamp does not parse, the window has passed, or
        /// anything throws. Otherwise it writes the remaining seconds, rounded up, to
        /// iTimeRemaining and returns false. On every true path iTimeRemaining keeps the value the
        /// caller passed in.
        /// </summary>
        private bool IsBlockTimeExpired(RemoteHostModel hostItem, ref int iTimeRemaining)
        {
            try
            {
                string machineId = hostItem.MachineID;
                ConfigurationIniFile MyIni = ConfigurationIniFile.GetInstance;

                string blockTimeForHostSetting = MyIni.Read("BlockTime", machineId);
                string startTimeForHostSetting = MyIni.Read("StartTime", machineId);

                if (string.IsNullOrEmpty(blockTimeForHostSetting) || //no blocktime saved
                    blockTimeForHostSetting == "0" ||
                    string.IsNullOrEmpty(startTimeForHostSetting))
                    return true;

                // A failed parse leaves storedBlockTime at 0, which the next check treats as
                // expired.
                _ = int.TryParse(blockTimeForHostSetting, out var storedBlockTime);
                if (storedBlockTime <= 0)
                    return true;


                DateTime storedUtc;
                // The stamp must match the 14-digit pattern exactly, and it is read as UTC and
                // kept as UTC.
                if (!DateTime.TryParseExact(
                        startTimeForHostSetting,
                        "yyyyMMddHHmmss",

                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                        out storedUtc))
                    return true;

                // The stored length is counted as seconds.
                DateTime expiryUtc = storedUtc.AddSeconds(storedBlockTime);

                if (DateTime.Now >= expiryUtc)
                    return true;

                TimeSpan remaining = (expiryUtc - DateTime.Now);
                // Rounding up keeps a running block from reporting 0: 179.2 seconds left gives
                // 180, and 0.3 gives 1.
                iTimeRemaining = (int)Math.Ceiling(remaining.TotalSeconds);
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ IsBlockExpired : " + ex.Message);
                return true; // safe default: treat as not blocked
            }
        }
        /// <summary>
        /// Error counterpart of ShowDisplayMsgForHost, run on its own thread. It sets the flag,
        /// shows the error, and lets RecheckAndUpdateErrorForHost hold it, passing iBlockTime. It
        /// then removes the flag, waits 200 ms and clears the error on the row found now. An empty
        /// errorMsg skips all of it.
        /// </summary>
        private void ShowErrorForHost(RemoteHostModel hostItem, string errorMsg,
            bool isRecentlyAccessedGroup, int iBlockTime)
        {
            try
            {
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    AddDisplayMsgDicForHost(hostItem);

                    UpdateErrorForHost(hostItem, errorMsg);
                    RecheckAndUpdateErrorForHost(hostItem.MachineID, hostItem.ResourceSchedulerUid, errorMsg, isRecentlyAccessedGroup, iBlockTime);
                    RemoveDisplayMsgDicForHost(hostItem);
                    System.Threading.Thread.Sleep(200);

                    RemoteHostModel updatedHostItem = GetHostToDisplayMessage(hostItem.MachineID, hostItem.ResourceSchedulerUid, isRecentlyAccessedGroup);
                    if (updatedHostItem != null)
                    {
                        RemoveErrorMsgForHost(updatedHostItem, true);
                        // For a row not from the group search, the row found by the group-search
                        // lookup is cleared as well. This happens only when the first lookup found
                        // a row.
                        if (!isRecentlyAccessedGroup)
                        {
                            RemoteHostModel updatedHostItem2 = GetHostToDisplayMessage(hostItem.MachineID, hostItem.ResourceSchedulerUid, true);
                            if (updatedHostItem2 != null)
                            {
                                RemoveErrorMsgForHost(updatedHostItem2, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowErrorForHost : " + ex.ToString());
            }
        }
    }
}
