/*
 * Builds and sends chat messages for remote hosts, launches the local chat client, shows classic
 * session start and end notices, and keeps one popup box per host and popup kind. Chat messages
 * are wrapped in a MESSAGE_TO JSON envelope. Attended sessions get them addressed to one machine
 * id; all other sessions get them through the broadcast path. Popups are held in
 * RPCMsgBoxPopupDic, keyed by host description and operation, and each popup's Closing handler
 * removes its own entry, so opening and closing must both go through that dictionary. Host lookups
 * resolve a host description or machine id through the active-connection details into the ordinary
 * or the scheduler host list, and fall back to attended-session data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Hardcodet.Wpf.TaskbarNotification;
using Newtonsoft.Json;
using GalviRio.CommonClasses;
using GalviRio.Properties;


namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region  #################### Chat ##################################

        /// <summary>
        /// Asks the host to start a chat operation. The state type comes from the host's OS and
        /// version rather than being fixed, and the connection type is always "1". Attended
        /// sessions send the message to the host's machine id; all others use the broadcast path.
        /// Any exception is logged and swallowed, so callers get no signal of failure.
        /// </summary>
        public void SendChatStartMessageToRPCHost(string hostMachineID, string hostUserTopic, int hostOS, int hostVersion, bool isAttended = false)
        {
            try
            {
                HostLoggInStateMessageTo hostLoggInStateMessageTo = new HostLoggInStateMessageTo();
                hostLoggInStateMessageTo.message_type = "MESSAGE_TO";
                hostLoggInStateMessageTo.to_machine_id = hostMachineID;
                hostLoggInStateMessageTo.to_username = hostUserTopic;

                HostLoggInStateMessageToDetails messageDetails = new HostLoggInStateMessageToDetails();


                messageDetails.type = GetHostStateTypeToSendHost(hostOS, hostVersion);
                messageDetails.operation = "chat";
                messageDetails.connection_type = "1";

                hostLoggInStateMessageTo.message_details = messageDetails;

                string sendMessage = JsonConvert.SerializeObject(hostLoggInStateMessageTo);

                if (isAttended) SendAttendedBroadCastMessage(sendMessage, hostMachineID);
                else SendBroadCastMessage(sendMessage);

                Log.WriteLogFile("Chat MsgTo Sent " + sendMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendChatStartMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Send Chat Message to chosen host and launch chat exe
        /// </summary>
        private void SendChatMessageToHostAndLaunchChat(RemoteHostModel hostItem, bool isAttended = false)
        {
            try
            {
                // The chat machine id is built once and used in both the data message and the chat
                // command line, so the host side and the local chat client receive the same value.
                string machineID = GetChatMachineID(hostItem);
                string bestProxy = GetBestProxyOfHost(hostItem.Proxy);
                string connectionID = GetPerformanceViewerConnectionId();
                string remoteOs = hostItem.HostOS.ToString();
                string desiredHost = hostItem.HostName;
                string hostUserTopic = hostItem.UserName;
                // launchType stays empty, so the command line is always built without a launch
                // type from this path.
                string launchType = string.Empty;
                string remote_machine_name = System.Environment.MachineName;
                // The details sent to the host carry a fixed remote_os of "1" and this machine's
                // name. The command line below receives the host's own OS value from hostItem
                // instead.
                ChatDetails chatDetails = new ChatDetails()
                {
                    best_proxy = bestProxy,
                    machine_id = machineID,
                    connection_id = connectionID,
                    remote_machine_name = remote_machine_name,
                    remote_os = 1.ToString(),
                };

                // SendChatDataMessageToRPCHost catches its own exceptions, so the chat executable
                // is still launched when sending fails. Only failures in building the command line
                // or launching reach the catch below.
                SendChatDataMessageToRPCHost(hostItem, chatDetails, isAttended);
                string chatCmdLine = GetPerformanceChatCmd(machineID, bestProxy, connectionID, remoteOs, desiredHost, hostUserTopic, launchType, isAttended);
                LaunchPerformanceChatExe(chatCmdLine);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendChatMessageToHostAndLaunchChat : " + ex.ToString());
            }
        }

        /// <summary>
        /// Takes the first entry of a comma-separated proxy list and drops everything from its last
        /// colon, so "a.b:443,c.d:80" gives "a.b". Split always returns at least one element. An
        /// entry with no colon, or one starting with a colon such as ":443", falls through to the
        /// fixed fallback. A null list also ends at the fallback, after its NullReferenceException
        /// is logged.
        /// </summary>
        private string GetBestProxyOfHost(string hostProxyAddress)
        {
            try
            {
                string[] hostProxys = hostProxyAddress.Split(',');
                if (hostProxys.Length > 0)
                {
                    string bestProxy = hostProxys[0];
                    int colonLocation = bestProxy.LastIndexOf(":");
                    if (colonLocation > 0)
                        return bestProxy.Substring(0, colonLocation);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetBestProxyOfHost : " + ex.ToString());
            }

            return "proxy.example";
        }


        /// <summary>
        /// Send the chat message
        /// </summary>
        public void SendChatDataMessageToRPCHost(RemoteHostModel hostItem, ChatDetails chatDetails, bool isAttended = false)
        {
            try
            {
                // Unlike the chat start message, this envelope takes the machine id and user name
                // straight from hostItem, and its type is the literal "Chat".
                ChatMessageTO chatMessageTo = new ChatMessageTO();
                chatMessageTo.message_type = "MESSAGE_TO";
                chatMessageTo.to_machine_id = hostItem.MachineID;
                chatMessageTo.to_username = hostItem.UserName;

                ChatDataMessageToDetails messageDetails = new ChatDataMessageToDetails();
                messageDetails.type = "Chat";

                // The chat details are serialized to JSON and then Base64-encoded, so the host
                // receives a whole JSON document as one encoded field inside the outer JSON
                // envelope.
                var chatDetailsJsonData = JsonConvert.SerializeObject(chatDetails);
                messageDetails.chat_details = UnicodeConversionUtility.GetInstance.ConvertToBase64(chatDetailsJsonData);

                chatMessageTo.message_details = messageDetails;
                string sendMessage = JsonConvert.SerializeObject(chatMessageTo);

                // Same routing rule as the chat start message: attended sessions target
                // hostItem.MachineID directly.
                if (isAttended) SendAttendedBroadCastMessage(sendMessage, hostItem.MachineID);
                else SendBroadCastMessage(sendMessage);

                Log.WriteLogFile("Classic Launch Chat MsgTo Sent " + sendMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendChatDataMessageToRPCHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the chat login error box for a host and replaces any box already open. The close
        /// comes first because PopulateDictonaryAndShowMessageBox does nothing while a box for the
        /// same host and ChatError type is still registered. Closing runs that box's Closing
        /// handler, which removes the entry. The host description is also the title, and the owner
        /// is looked up as a classic core viewer window.
        /// </summary>
        private void ShowChatErrorPopup(string hostDesc)
        {
            try
            {
                //close if already open
                CloseChatErrorPopup(hostDesc);
                PopulateDictonaryAndShowMessageBox(hostDesc, RPCMessageBoxOperation.ChatError, hostDesc, strings.Chat_Login_Message, false, false, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ ShowChatErrorPopup : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the registered ChatError box for this host if one exists; otherwise it does
        /// nothing.
        /// </summary>
        private void CloseChatErrorPopup(string hostDesc)
        {
            try
            {
                CloseRPCMsgBoxPopupFromDictionary(hostDesc, RPCMessageBoxOperation.ChatError);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseChatErrorPopup : " + ex.ToString());
            }
        }


        /// <summary>
        /// Joins the local ID from General Settings, an underscore, the host machine id and the
        /// "_ClassicChat" suffix. For ID "A1" and host "H9" the result is "A1_H9_ClassicChat". Both
        /// launching and closing chat call this, so the format must give the same value for a host
        /// in both places.
        /// </summary>
        string GetChatMachineID(RemoteHostModel hostItem)
        {
            string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings") + "_" + hostItem.MachineID;

            return machineID + "_ClassicChat";
        }

        /// <summary>
        /// Returns true only for host OS 1 at version 7689 or later, or host OS 2 at 7737 or later.
        /// Any other OS value, including 0 from a failed parse, gives false. The result decides
        /// whether CloseAllCoreViewerPipeMsgPopups closes the chat app.
        /// </summary>
        bool VersionCheckForHostCodecChatSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == 1)
            {
                if (hostVersionNumber >= 7689)
                    return true;
            }
            else if (hostMachineOS == 2)
            {
                if (hostVersionNumber >= 7737)
                    return true;
            }

            return false;
        }

        #endregion

        #region ######################################### Notification ######################################

        /// <summary>
        /// Same shape as the chat check, with thresholds of 7682 for OS 1 and 7737 for OS 2; any
        /// other OS returns false.
        /// </summary>
        private bool VersionCheckForNewWhiteBoardSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == 1)
            {
                if (hostVersionNumber >= 7682)
                    return true;
            }
            else if (hostMachineOS == 2)
            {
                if (hostVersionNumber >= 7737)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Whiteboard retention applies only to OS 1 from version 7694. Every other OS returns
        /// false, so on reconnection such hosts have their whiteboard popup closed rather than
        /// kept.
        /// </summary>
        bool VersionCheckForWBRetention(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == 1)
            {
                if (hostVersionNumber >= 7694)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Expects a core viewer message list where entry 1 is the Base64 host name, entry 2 the
        /// timeout, and entry 3 an optional "END" marker. Only an exact "END" at index 3 gives the
        /// end notice; a shorter list or any other value gives the start notice. A missing timeout
        /// becomes an empty string. For [x, name, "5", "END"] the end notice is shown with 5
        /// minutes.
        /// </summary>
        private void ProcessClassicSessionStartEndNotification(List<string> receivedCoreViewerMessageList)
        {
            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);
            string timeOut = receivedCoreViewerMessageList.Count > 2 ? receivedCoreViewerMessageList[2] : "";

            if (receivedCoreViewerMessageList.Count > 3 && receivedCoreViewerMessageList[3] == "END")
                DisplaySessionEndNotification(hostDesc, timeOut);
            else DisplaySessionStartNotification(hostDesc, timeOut);
        }

        /// <summary>
        /// Classic :  Perf session Notification
        /// </summary>
        private void DisplaySessionStartNotification(string hostDesc, string timeOut)
        {
            // Uses the singular unit only when the timeout text is exactly "1"; "01" or an empty
            // string gets the plural form. The format receives the host, the timeout text and the
            // unit as arguments 0 to 2.
            string minTime = timeOut == "1" ? strings.minute : strings.String_Minutes;
            
            string message = string.Format(strings.Remote_Session_Disconnect_Notice, hostDesc, timeOut, minTime);
            CommonMethods.GetInstance.DisplayNotification(message, false, 15);
        }

        /// <summary>
        /// Classic :  Perf session end Notification
        /// </summary>
        private void DisplaySessionEndNotification(string hostDesc, string timeOut)
        {
            // Mirrors the start notice and differs only in the resource string used.
            string minTime = timeOut == "1" ? strings.minute : strings.String_Minutes;
            string message = string.Format(strings.Remote_Session_Auto_Disconnect, hostDesc, timeOut, minTime);
            
            CommonMethods.GetInstance.DisplayNotification(message, false, 15);
        }


        /// <summary>
        /// Shows one non-blocking box per host description and operation type, stored in
        /// RPCMsgBoxPopupDic under a Tuple key. Tuple compares by value, so a fresh Tuple.Create
        /// with the same pair finds the existing entry. When a box for the pair is already
        /// registered, the call does nothing, so callers that want a replacement close the old box
        /// first. All window work runs synchronously on the UI thread through the dispatcher; if
        /// there is no current Application, nothing is shown.
        /// </summary>
        private void PopulateDictonaryAndShowMessageBox(string hostDesc, RPCMessageBoxOperation type, string titleMsg, string displayMsg, bool isShowDialog, bool isPerfViewer, bool isAssignParentWindow = true)
        {
            try
            {
                if (!RPCMsgBoxPopupDic.ContainsKey(Tuple.Create(hostDesc, type)))
                {

                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)delegate
                    {
                        try
                        {
                            IntPtr coreViewerWindowHandle = IntPtr.Zero;

                            // With isAssignParentWindow set, the owner is the running performance
                            // or classic core viewer window for this host, chosen by isPerfViewer.
                            // A zero handle leaves the box without an owner.
                            if (isAssignParentWindow)
                            {
                                if (isPerfViewer)
                                    coreViewerWindowHandle = CommonMethods.GetInstance.GetPerformanceCoreViewerRunningHandle(hostDesc);
                                else
                                    coreViewerWindowHandle = CommonMethods.GetInstance.GetClassicCoreViewerRunningHandle(hostDesc);
                            }

                            
                            RPCMsgBox rpcMsgBox = new RPCMsgBox(titleMsg, displayMsg, isShowDialog, type);

                            if (coreViewerWindowHandle != IntPtr.Zero)
                            {
                                // Only a native handle is available for the core viewer window, so
                                // the owner is set through WindowInteropHelper rather than the
                                // Window.Owner property.
                                var helper = new WindowInteropHelper(rpcMsgBox);
                                helper.Owner = coreViewerWindowHandle;
                            }

                            rpcMsgBox.Activate();
                            rpcMsgBox.Focus();
                            rpcMsgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                            // Topmost is turned on before Show and off right after it, so the box
                            // opens in front of other windows without staying pinned above them.
                            rpcMsgBox.Topmost = true;
                            // The entry is registered before Show, and the Closing handler below
                            // removes it. A closed box therefore no longer blocks a new one for
                            // the same host and type.
                            RPCMsgBoxPopupDic.TryAdd(Tuple.Create(hostDesc, type), rpcMsgBox);
                            rpcMsgBox.Closing += (sender, e) =>
                            {
                                try
                                {
                                    // A fresh tuple with the same host and type matches the stored
                                    // key; the removed window reference is discarded.
                                    if (RPCMsgBoxPopupDic.ContainsKey(Tuple.Create(hostDesc, type)))
                                    {
                                        RPCMsgBox nouse;
                                        RPCMsgBoxPopupDic.TryRemove(Tuple.Create(hostDesc, type), out nouse);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("E @ PopulateDictonaryAndShowMessageBox Closing : " + ex.ToString());
                                }
                            };
                            rpcMsgBox.Show();
                            rpcMsgBox.Topmost = false;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ PopulateDictonaryAndShowMessageBox 1 : " + ex.ToString());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ PopulateDictonaryAndShowMessageBox : " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the registered box for the host and type on the UI thread. Close raises the box's
        /// Closing handler, which removes the dictionary entry, so the pair can be shown again
        /// afterwards. If the entry disappears between the check and the dispatched call, the
        /// indexer throws and the inner catch logs it.
        /// </summary>
        private void CloseRPCMsgBoxPopupFromDictionary(string hostDesc, RPCMessageBoxOperation type)
        {
            try
            {
                if (RPCMsgBoxPopupDic.ContainsKey(Tuple.Create(hostDesc, type)))
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke((Action)delegate
                    {
                        try
                        {
                            RPCMsgBoxPopupDic[Tuple.Create(hostDesc, type)].Close();
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseRPCMsgBoxPopupFromDictionary 1 : " + ex.ToString());
                        }
                    });

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseRPCMsgBoxPopupFromDictionary : " + ex.ToString());
            }
        }



        /// <summary>
        /// Tears down every popup tied to one host's core viewer, in order: multi-monitor,
        /// whiteboard, whiteboard error, print screen, chat error, attended admin popups, and
        /// finally the chat app. With Reconnection set, and stored OS and version that allow
        /// whiteboard retention, the whiteboard popup goes to the reconnection path instead of
        /// being closed. Stored settings are read under the Base64 form of the host description.
        /// </summary>
        private void CloseAllCoreViewerPipeMsgPopups(string hostDesc, bool Reconnection = false)
        {
            
            try
            {
                CloseMultipleMonitorPopUp(hostDesc);

                int hostOs = 1;
                var hostDescEncoded = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostDesc);
                string hostOsStr = ConfigurationIniFile.GetInstance.Read("HostOS", hostDescEncoded);
                // Dots are stripped before parsing, so a stored version such as "7.6.94" becomes
                // 7694 and can be compared with the thresholds in the version checks. A missing or
                // non-numeric value gives 0, which fails every version check.
                int.TryParse(ConfigurationIniFile.GetInstance.Read("HostVersion", hostDescEncoded)?.Replace(".", ""), out int hostVersion);
                // int.TryParse writes 0 when it fails, so the initial 1 is replaced. A missing or
                // non-numeric HostOS therefore fails the retention check.
                int.TryParse(hostOsStr, out hostOs);

                Log.WriteLogFile($"CloseAllCoreViewerPipeMsgPopups - Reconnection : {Reconnection} || HostOs : {hostOs} || HostVersion : {hostVersion}");
                // For OS 1, a version of 7694 or above with Reconnection set keeps the whiteboard
                // popup. Version 7693, a close without reconnection, or OS 2 closes it instead.
                if (Reconnection && VersionCheckForWBRetention(hostOs, hostVersion))
                    WBPopUpGoingForReconnection(hostDesc);
                else
                    CloseWhiteBoardPopup(hostDesc);

                CloseWhiteBoardErrorPopup(hostDesc);
                ClosePrintScreenPopup(hostDesc);

                CloseChatErrorPopup(hostDesc);

                // Admin popups are closed only when the host description equals the first item of
                // an attended session entry.
                if (AttendedSessionIDList != null)
                {
                    var t = AttendedSessionIDList.FirstOrDefault(a => a.Item1 == hostDesc);
                    if (t != null && t.Item1.Contains(hostDesc))
                    {
                        CloseAdminPopupsWhenViewerClosed(hostDesc);
                    }
                }

                // On reconnection the lookup ignores HostStatus, so an offline host can still be
                // found. If no listed host matches, the description is tried as an attended
                // session id.
                RemoteHostModel hostItem = GetHosItemWithMachineName(hostDesc,Reconnection);
                if (hostItem == null)
                {
                    hostItem = GetRemoteHostModelOfAttendedHostItem(hostDesc);
                }

                // The chat app is closed only for hosts that pass the codec chat version check.
                // The id comes from GetChatMachineID, the same method used when launching chat.
                if (hostItem != null && VersionCheckForHostCodecChatSupport(hostItem.HostOS, hostItem.iHostVersion))
                {
                    string machineID = GetChatMachineID(hostItem);
                    CloseChatApp(machineID);
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ CloseAllCoreViewerPipeMsgPopups : " + ex.ToString());
            }
        }

        #endregion

        #region ######################################### cc namewise list   token failed

        /// <summary>
        /// Handles a token validation failure reported by the core viewer. Attended sessions are
        /// passed to UpdateAttendedSessionStatus and end here. For other sessions, a host found in
        /// the host lists triggers the application logout, while an unknown host is only logged. An
        /// optional shortcut event name is then signalled as a Global\\ named event for the host's
        /// machine id, which requires that same host lookup to have succeeded.
        /// </summary>
        private void ProcessTokenValidationFailedMessage(List<string> receivedCoreViewerMessageList, string shortcutEventName = "")
        {
            if (CheckForAttendedSessionStatus(receivedCoreViewerMessageList))
            {
                return;
            }

            string hostDesc = GetHostMachineNameFromCoreViewerMessage(receivedCoreViewerMessageList);

            RemoteHostModel hostItem = null;

            // An empty host description skips the logout, but the shortcut block still runs and,
            // with no host item, only logs.
            if (!string.IsNullOrEmpty(hostDesc))
            {
                hostItem = GetHosItemWithMachineName(hostDesc);

                if (hostItem != null)
                {
                    LogoutApplicationIncaseOfInvalidTokenValidation();
                }
                else
                {
                    Log.WriteLogFile($"Received 2004 from coreviewer,ignoring this message, since it's attended host [{hostDesc}]");
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(shortcutEventName))
                {
                    Log.WriteLogFile("shortcut event set for " + shortcutEventName);
                    if (hostItem != null)
                    {
                        Log.WriteLogFile("shortcut event set name Global\\" + shortcutEventName + hostItem.MachineID);
                        GalviRio.CommonClasses.ShortcutFeatureMethods.GetInstance.SetEvent("Global\\" + shortcutEventName, hostItem.MachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("host list item null, not setting " + shortcutEventName);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ UpdateClassicHostsUI Shortcut : " + ex.ToString());
            }
        }

        /// <summary>
        /// Indexes entry 1 directly, so the list must have at least two entries. The raw, still
        /// encoded entry is compared with the first item of each attended session entry, and a
        /// match updates that session's status and returns true.
        /// </summary>
        private bool CheckForAttendedSessionStatus(List<string> receivedCoreViewerMessageList)
        {
            if (AttendedSessionIDList != null)
            {
                var t = AttendedSessionIDList.FirstOrDefault(a => a.Item1 == receivedCoreViewerMessageList[1]);
                if (t != null && t.Item1.Contains(receivedCoreViewerMessageList[1]))
                {
                    UpdateAttendedSessionStatus(receivedCoreViewerMessageList);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entry 1 of a core viewer message holds the host name in Base64 and is decoded here. A
        /// list with fewer than two entries gives an empty string.
        /// </summary>
        private string GetHostMachineNameFromCoreViewerMessage(List<string> receivedCoreViewerMessageList)
        {
            if (receivedCoreViewerMessageList.Count > 1)
            {
                string cc_name_str = receivedCoreViewerMessageList[1];
                return UnicodeConversionUtility.GetInstance.ConvertFromBase64(cc_name_str, "0");
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects listed hosts with nonzero HostStatus that match a machine id or a host
        /// description, found through the active-connection details. When both arguments are given,
        /// the description lookup replaces the machine id result. When a lookup finds no active
        /// connection, a placeholder holding just that id or name is used, so the search still
        /// runs. With neither argument the result is an empty list.
        /// </summary>
        private List<RemoteHostModel> GetHostMachineItems(string machineId, string hostDesc)
        {
            List<RemoteHostModel> hostItems = new List<RemoteHostModel>();

            ActiveConnectionDetails sessiondetails = null;
            if (!string.IsNullOrEmpty(machineId))
            {
                sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(machineId);

                if (sessiondetails == null)
                {
                    sessiondetails = new ActiveConnectionDetails();
                    sessiondetails.HostMachineId = machineId;
                }
            }

            if (!string.IsNullOrEmpty(hostDesc))
            {
                sessiondetails = GetDeatilsFrommActiveConnectionListWithMachineName(hostDesc);

                if (sessiondetails == null)
                {
                    sessiondetails = new ActiveConnectionDetails();
                    sessiondetails.HostMachineName = hostDesc;
                }
            }

            // Without a scheduler id, matches come from CompleteHostList plus the group whose
            // GroupInfo is "-2"; with one, only CompleteHostListScheduler is searched. In both
            // branches a machine id takes priority over a host name.
            if(sessiondetails != null)
            {
                if (string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
                {
                    if (!string.IsNullOrEmpty(sessiondetails.HostMachineId))
                    {
                        hostItems = this.CompleteHostList?.Where(x => x.MachineID == sessiondetails.HostMachineId && x.HostStatus != 0).ToList() ?? new List<RemoteHostModel>();
                       

                        // Only the first matching child of that group is appended after the list
                        // matches.
                        var ungroupedHost = this.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children?.FirstOrDefault(y => y.MachineID == sessiondetails.HostMachineId && y.HostStatus != 0);
                        if (ungroupedHost != null)
                        {
                            hostItems.Add(ungroupedHost);
                        }
                    }
                    else if (!string.IsNullOrEmpty(sessiondetails.HostMachineName))
                    {
                        hostItems = this.CompleteHostList?.Where(x => x.HostName == sessiondetails.HostMachineName && x.HostStatus != 0).ToList() ?? new List<RemoteHostModel>();


                        var ungroupedHost = this.RemoteHostObsColData?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children?.FirstOrDefault(y => y.HostName == sessiondetails.HostMachineName && y.HostStatus != 0);
                        if (ungroupedHost != null)
                        {
                            hostItems.Add(ungroupedHost);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(sessiondetails.HostMachineId))
                    {
                        // Scheduler matches compare machine id or name and HostStatus only. The
                        // scheduler id itself is not compared here, so all entries for that
                        // machine with nonzero status are returned.
                        hostItems = this.CompleteHostListScheduler?.Where(x => x.MachineID == sessiondetails.HostMachineId && x.HostStatus != 0)?.ToList() ?? new List<RemoteHostModel>();
                    }
                    else if (!string.IsNullOrEmpty(sessiondetails.HostMachineName))
                    {
                        hostItems = this.CompleteHostListScheduler?.Where(x => x.HostName == sessiondetails.HostMachineName && x.HostStatus != 0)?.ToList() ?? new List<RemoteHostModel>();
                    }
                }
            }


            return hostItems;
        }

        /// <summary>
        /// Resolves a host description to one host item. Without an active connection, the
        /// description is matched against HostName. With one, the connection's machine id is used,
        /// and in the scheduler list the scheduler id must match as well. Reconnection drops the
        /// HostStatus filter so offline hosts are still returned. The result is null when nothing
        /// matches or the searched list is null.
        /// </summary>
        private RemoteHostModel GetHosItemWithMachineName(string hostDesc, bool Reconnection = false)
        {
            RemoteHostModel hostItem = null;
            ActiveConnectionDetails sessiondetails = GetDeatilsFrommActiveConnectionListWithMachineName(hostDesc);

            if (sessiondetails == null)
            {
                if (!Reconnection)
                    hostItem = this.CompleteHostList?.FirstOrDefault(x => x.HostName == hostDesc && x.HostStatus != 0);
                else
                    hostItem = this.CompleteHostList?.FirstOrDefault(x => x.HostName == hostDesc);
            }
            else
            {
                if (string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
                {
                    if (!Reconnection)
                        hostItem = this.CompleteHostList?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId && x.HostStatus != 0);
                    else
                        hostItem = this.CompleteHostList?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId);
                }
                else
                {
                    if (!Reconnection)
                        hostItem = this.CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id && x.HostStatus != 0);
                    else
                        hostItem = this.CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == sessiondetails.HostMachineId && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id);
                }
            }

            return hostItem;
        }

        /// <summary>
        /// Builds a host model from attended-session data, found by machine id or by session id.
        /// Only the first host_details entry is used, so that list must not be empty. The scheduler
        /// id is set to an empty string, and the result is null when no attended entry is found.
        /// </summary>
        private RemoteHostModel GetRemoteHostModelOfAttendedHostItem(string ATsessionID, bool isMachineID = false)
        {
            RemoteHostModel remoteHostModel = null;

            var atHostObject = isMachineID ? GetItemFromAttendedActiveConnectionListMachineID(ATsessionID) : 
                                                    GetItemFromAttendedActiveConnectionListSessionID(ATsessionID);

            if (atHostObject != null)
            {
                AttendedAccessHostDetail hostItem = atHostObject?.host_details[0];
                remoteHostModel = new RemoteHostModel(false);
                remoteHostModel.MachineID = hostItem.machine_id;
                remoteHostModel.UserName = hostItem.username;
                remoteHostModel.ResourceSchedulerUid = "";
                remoteHostModel.Proxy = hostItem.proxy;
                remoteHostModel.HostName = hostItem.host_name;
                remoteHostModel.Version = hostItem.version;
                // Dots are stripped from host_os before parsing. A non-numeric value gives OS 0,
                // which fails each version check shown above.
                int.TryParse(hostItem.host_os.Replace(".", ""), out int operatingSystem);
                remoteHostModel.HostOS = operatingSystem;
            }

            return remoteHostModel;
        }

        /// <summary>
        /// Searches CompleteHostList when there is no active connection or the connection has no
        /// scheduler id. Otherwise it searches the scheduler list, matching both machine id and
        /// scheduler id. Both paths require a nonzero HostStatus and return null when nothing
        /// matches.
        /// </summary>
        private RemoteHostModel GetHosItemWithMachineID(string hostMachineID)
        {
            RemoteHostModel hostItem = null;
            ActiveConnectionDetails sessiondetails = GetDeatilsFromActiveConnectionListWithMachineID(hostMachineID);

            if (sessiondetails == null || string.IsNullOrEmpty(sessiondetails.Resource_Scheduler_Id))
            {
                hostItem = this.CompleteHostList?.FirstOrDefault(x => x.MachineID == hostMachineID && x.HostStatus != 0);
            }
            else
            {
                hostItem = this.CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == hostMachineID && x.ResourceSchedulerUid == sessiondetails.Resource_Scheduler_Id && x.HostStatus != 0);
            }

            return hostItem;
        }

        /// <summary>
        /// Same choice as the overload above, but the caller supplies the scheduler id instead of
        /// it being read from the active connection. A null or empty id selects CompleteHostList.
        /// </summary>
        private RemoteHostModel GetHosItemWithMachineID(string hostMachineID, string resource_Scheduler_Id)
        {
            RemoteHostModel hostItem = null;

            if (string.IsNullOrEmpty(resource_Scheduler_Id))
                hostItem = this.CompleteHostList?.FirstOrDefault(x => x.MachineID == hostMachineID && x.HostStatus != 0);
            else
                hostItem = this.CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == hostMachineID && x.ResourceSchedulerUid == resource_Scheduler_Id && x.HostStatus != 0);

            return hostItem;
        }



        #endregion

    }
}
