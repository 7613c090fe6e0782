/*
 * Tracks one performance-viewer (codec engine) session per host in a list that is shared and
 * guarded by `_lockPerformanceSessionDetailsObject`. Entries are added, updated with process, pipe
 * and credential data, and removed or torn down by closing the pipe and then the viewer process.
 * Websocket replies from a performance host (session ID, authentication failure, permission
 * needed) are turned into "<status int>|<machineID>" strings. Those strings go to
 * `OnPipeMessageReceivedFromPerfViewer`, the same entry point the codec engine's pipe messages
 * use. Outgoing host messages are "MESSAGE_TO" objects serialized with Newtonsoft and sent through
 * `SendBroadCastMessage`. Commands to the codec engine are ASCII "<command int>|<msg>" writes on
 * the session's named pipe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using GalviRio.PopUpWindows;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Tears down everything tied to one host's codec session. The host name is resolved first,
        /// because `GetCodecHostNameFromMachineID` looks in the session list before the entry is
        /// removed below.
        /// </summary>
        private void UpdateCodecConnectionClosed(string hostMachineID)
        {
            // Check performance storage when codec connection closed - Start
            Thread thdStorageCleanupForPerformance = new Thread(delegate ()
            {
                // The storage check runs on its own STA thread, so this method carries on without
                // waiting for it.
                CheckForStorageCleanupForPerformanceAutoRecording();
            });
            thdStorageCleanupForPerformance.SetApartmentState(ApartmentState.STA);
            thdStorageCleanupForPerformance.Start();
            // Check performance storage when codec connection closed - End

            string hostName = GetCodecHostNameFromMachineID(hostMachineID);

            // Removing the entry also closes its pipe, disposes its process and stops the host's
            // connection timer. After this point the list no longer knows the host.
            RemoveCodeEngineConnectionDetailsFromList(hostMachineID);
            // Reports CodecClosed through the same handler that parses pipe messages, as "<int of
            // CodecClosed>|<hostMachineID>".
            UpdateHostItemPipeMessage(CodeEngineConnectionProgressStatus.CodecClosed, hostMachineID);
            KillRunningFileTransferForPerformance(hostMachineID);

            string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            // For host "A1" and local ID "B2" the topic is "PH_A1_PV_B2_Chat", the cancel-message
            // ID from `SendCodecSessionCancelMessageToHost` plus "_Chat".
            string topic = "PH_" + hostMachineID + "_PV_" + machineID + "_Chat";
            CloseChatApp(topic);

            // Whiteboard and error popups are found by host name, so they are left alone when
            // neither the session list nor the host items gave one.
            if (string.IsNullOrEmpty(hostName))
            {
                return;
            }

            CloseWhiteBoardPopup(hostName);
            CloseWhiteBoardErrorPopup(hostName);
            CloseFileTransferErrorPopup(hostName);
        }

        /// <summary>
        /// Looks in the session list first, then falls back to the host item with the same machine
        /// ID. Each miss is logged, and an empty string comes back when both lookups fail.
        /// </summary>
        private string GetCodecHostNameFromMachineID(string hostMachineID)
        {
            string hostName = string.Empty;
            CodeEngineConnectionDetails codecDetailsItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            if (codecDetailsItem != null)
            {
                hostName = codecDetailsItem.HostName;
            }
            else
            {
                Log.WriteLogFile(hostMachineID + " : Codec Connection Closed - Codec details not found in list");

                var hostItem = GetHosItemWithMachineID(hostMachineID);
                if (hostItem != null)
                {
                    hostName = hostItem.HostName;
                }
                else
                {
                    Log.WriteLogFile(hostMachineID + " : Codec Connection Closed - Host item not found in list");
                }
            }
            return hostName;
        }

        /// <summary>
        /// Requires a session entry for `hostMachineID`, because its `ProxyServer` and `UserTopic`
        /// are read directly. The ping is timed against the entry's proxy server and sent back to
        /// the host's user topic.
        /// </summary>
        private void SendViewerPingResultsOfServer(string hostMachineID, string userTopic, bool isHostServiceDeepIntegrated)
        {
            var codecItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            var returnValue = CommonMethods.GetInstance.GetPingTimeForPerformance(codecItem.ProxyServer);
            PerformanceViewerMsgToMessageDetailsClass messageToMessageDetails = new PerformanceViewerMsgToMessageDetailsClass();
            // With a ping value of 42 the payload reads "viewerPingResult?viewerPingValue=42".
            messageToMessageDetails.msg = "viewerPingResult" + "?" + "viewerPingValue" + "=" + returnValue.ToString();
            AppendLoginUserData(ref messageToMessageDetails, userTopic);
            var performanceViewerMsgToMessageObj = new PerformanceViewerMsgToClass
            {
                message_type = "MESSAGE_TO",
                message_details = messageToMessageDetails,
                to_machine_id = MachineIDToPerformanceHost(hostMachineID, isHostServiceDeepIntegrated),
                to_username = codecItem.UserTopic
            };
            // The address uses `MachineIDToPerformanceHost`, so the host receives the ID in its
            // performance-host form together with the stored user topic.
            var jsonString = JsonConvert.SerializeObject(performanceViewerMsgToMessageObj);
            SendBroadCastMessage(jsonString);
            Log.WriteLogFile("Performance Viewer Viewer Ping Results MsgTo Sent " + jsonString);
        }

        /// <summary>
        /// Wraps a status in the "&lt;int status&gt;|&lt;machineID&gt;" form that
        /// `OnPipeMessageReceivedFromPerfViewer` parses, so local events reuse the pipe-message
        /// path.
        /// </summary>
        private void UpdateHostItemPipeMessage(CodeEngineConnectionProgressStatus statusType, string hostMachineID)
        {
            string msg = ((int)statusType).ToString() + "|" + hostMachineID;
            OnPipeMessageReceivedFromPerfViewer(msg);
        }

        /// <summary>
        /// Sends a command to the codec engine of the session whose machine ID and user topic both
        /// match. `machineID` arrives in performance-host form and is converted before the
        /// comparison. Failures are logged and not rethrown.
        /// </summary>
        private void SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands command, string msg, string machineID, string userTopic)
        {
            try
            {
                lock (_lockPerformanceSessionDetailsObject)
                {
                    // `FirstOrDefault` takes the earliest match. A null list or no match leaves
                    // `detailsObject` null, and that goes to the not-connected branch.
                    var detailsObject = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == MachineIDFromPerformanceHost(machineID) && 
                            x.UserTopic == userTopic).FirstOrDefault();
                    var pipeServer = detailsObject?.NamedPipeServer;
                    // A command value of 3 with msg "abc" becomes "3|abc".
                    string pipeOutMsg = ((int)command).ToString() + "|" + msg;
                    if (pipeServer != null && pipeServer.IsConnected)
                    {
                        // `Encoding.ASCII` turns any non-ASCII character into '?', so the message
                        // text is expected to be ASCII.
                        byte[] msgBytes = Encoding.ASCII.GetBytes(pipeOutMsg);
                        // The write is started and not awaited, so the method returns and releases
                        // the lock before the write finishes.
                        pipeServer.WriteAsync(msgBytes, 0, msgBytes.Length);
                        Log.WriteLogFile("Message send to " + pipeServer.GetImpersonationUserName() + " pipe: " + pipeOutMsg);
                    }
                    else
                    {
                        Log.WriteLogFile("Pipe Object is null or not connected @ SendPipeDataToCodecEngine msg : " + pipeOutMsg);
                    }
                }
            }
            catch(Exception er)
            {
                Log.WriteLogFile("E @ SendPipeDataToCodecEngine : "+ er.ToString());
            }
        }

        /// <summary>
        /// Handles a session ID sent by a host. Null or empty IDs are ignored. Otherwise the ID is
        /// written to the configuration file under the host's plain machine ID and passed to that
        /// host's codec engine as a SessionId pipe command.
        /// </summary>
        private void ParsePerformanceHostSessionDetails(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            var sessionIDJson = JsonConvert.DeserializeObject<PerformanceSessionIDMsgDetails>(json);
            string sessionID = sessionIDJson.sessionId;
            if (!string.IsNullOrEmpty(sessionID))
            {
                string hostMachineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                ConfigurationIniFile.GetInstance.Write("FTSessionID", sessionID, hostMachineID);
                // The raw `from_machine_id` is passed here because `SendPipeDataToCodecEngine`
                // does its own conversion.
                SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands.SessionId, sessionID, phDetailsJsonObj.from_machine_id, phDetailsJsonObj.from_username);
            }
        }

        /// <summary>
        /// Maps an authentication failure to an error key and shows it. If an auth popup is already
        /// open for the host, it is updated in place. If not, but a codec host item exists, the
        /// popup is reopened through `VerifyAuthentication`. Nothing happens when the reply says
        /// authenticated, or when neither the popup nor the host item is found.
        /// </summary>
        private void ParsePerformanceHostAuthenticationFailed(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            var hostAuthFailedJson = JsonConvert.DeserializeObject<PerformanceAuthFailMsgDetails>(json);
            string errorMsg = string.Empty;
            // Verify Authentication failed
            if (!hostAuthFailedJson.isAuthenticated)
            {
                // Set for "too many attempts" and for every credential error, but not for a lock,
                // so a locked host keeps its saved authentication.
                bool clearAuthHistory = false;
                var codecHostItem = GetCodecHostItemFromData(phDetailsJsonObj);
                HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id), ConnectionType.RemoteConnection);
                if (hostAuthComputerObj != null)
                {
                    // Already Authentication Popup is opened
                    int waitTime = 0;
                    // Failed Attempts Exceed
                    if (hostAuthFailedJson.waitTime > 0)
                    {
                        waitTime = hostAuthFailedJson.waitTime;
                        if (hostAuthFailedJson.isLocked)
                        {
                            errorMsg = "LockedAuthentication";
                        }
                        else
                        {
                            errorMsg = "TooManyFailedAttempts";
                            clearAuthHistory = true;
                        }
                    }
                    else
                    {
                        // Personal Key Authentication Failed
                        if (hostAuthFailedJson.authenticatedType == "windows" &&  hostAuthFailedJson.hostLoggedInDifferentAccount)
                        {
                            errorMsg = "HostLoggedInDiffUser";
                        }
                        else if(hostAuthFailedJson.authenticatedType == "windows")
                        {
                            errorMsg = "IUOPassword";
                        }
                        else
                        {
                            errorMsg = "InvalidPersonalKey";
                        }
                        clearAuthHistory = true;
                    }

                    // If some error found clear the disallowed authentications
                    if (clearAuthHistory)
                    {
                        // Drops the stored authentication setting for the host and, when the host
                        // item is known, its saved credentials keyed by host name and machine ID.
                        // The next attempt then cannot reuse them.
                        PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                        if(codecHostItem != null)
                        {
                            string key = GetHostDescriptionXMLKey(codecHostItem.HostName, codecHostItem.MachineID);
                            RemoveSavedCredentials(key);
                        }
                    }
                    // If LockedAuthentication,too many login attempts then keep openPerform Authentication Popup
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        // Every path above sets `errorMsg`, so this branch always ends here. The
                        // popup is a WPF window and is updated through the dispatcher. Setting
                        // `Topmost` to true then false brings it to the front without leaving it
                        // pinned.
                        App.Current?.Dispatcher.Invoke((Action)delegate
                        {
                            hostAuthComputerObj.AuthenticationFailed(errorMsg, waitTime);
                            hostAuthComputerObj.Topmost = true;
                            hostAuthComputerObj.Topmost = false;
                        });
                        return;
                    }
                }
                else if(codecHostItem != null)
                {
                    // If no Authentication Popup is opened then open popup and display error message
                    int waitTime = 0;
                    // Failed Attempts Exceed
                    if(hostAuthFailedJson.waitTime > 0)
                    {
                        waitTime = hostAuthFailedJson.waitTime;
                        if (hostAuthFailedJson.isLocked)
                        {
                            errorMsg = "LockedAuthentication";
                        }
                        else
                        {
                            errorMsg = "TooManyFailedAttempts";
                            clearAuthHistory = true;
                        }
                    }
                    else
                    {
                        // Personal Key Authentication Failed
                        if (hostAuthFailedJson.authenticatedType == "windows" && hostAuthFailedJson.hostLoggedInDifferentAccount)
                        {
                            // This branch uses "EnterValid..." keys, while the open-popup branch
                            // uses "IUOPassword" and "InvalidPersonalKey", because here a fresh
                            // popup is opened.
                            errorMsg = "HostLoggedInDiffUser";
                        }
                        else if (hostAuthFailedJson.authenticatedType == "windows")
                        {
                            errorMsg = "EnterValidWindowsCredentials";
                        }
                        else
                        {
                            errorMsg = "EnterValidPersonalKey";
                        }
                        clearAuthHistory = true;
                    }

                    // If some error found clear the disallowed authentications
                    if (clearAuthHistory)
                    {
                        PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                        if (codecHostItem != null)
                        {
                            string key = GetHostDescriptionXMLKey(codecHostItem.HostName, codecHostItem.MachineID);
                            RemoveSavedCredentials(key);
                        }
                    }

                    // If user cancelled authentication popup dont do anything
                    if (GetCodeEngineConnectionStatus(codecHostItem.MachineID) == PerformanceHostConnectionState.AuthenticationCancelled)
                    {
                        // A session marked AuthenticationCancelled gets no new popup and no status
                        // message.
                        return;
                    }

                    // If some errors is there then open authentication popup again and sement error message
                    AuthenticationPopupStatus AuthPopUpStatus = AuthenticationPopupStatus.None;
                    // ShowPopup is reported before the popup opens. `Invoke` then blocks until
                    // `VerifyAuthentication` returns on the UI thread.
                    OnPipeMessageReceivedFromPerfViewer(((int)CodeEngineConnectionProgressStatus.ShowPopup).ToString() + "|" + codecHostItem.MachineID);
                    App.Current?.Dispatcher.Invoke((Action)delegate
                    {
                        if (!(VerifyAuthentication(codecHostItem, ref AuthPopUpStatus, ConnectionType.RemoteConnection,true,true, errorMsg, waitTime)))
                        {
                            // A false result from `VerifyAuthentication` is reported as "<int of
                            // VerificationFailed>|<machineID>".
                            string msgVerification = ((int)CodeEngineConnectionProgressStatus.VerificationFailed).ToString() + "|" + codecHostItem.MachineID;
                            OnPipeMessageReceivedFromPerfViewer(msgVerification);
                        }
                    });
                    
                }
            }
        }

        /// <summary>
        /// Turns the host's `permissionStatus` text into a `ConnectionProgressStatus` by name and
        /// reports it. Text that fails to parse is logged and dropped.
        /// </summary>
        private void ParsePerformanceHostRequestPermissionNeeded(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            var requestPermissionNeededJson = JsonConvert.DeserializeObject<PerformanceRequestPermissionMsgDetails>(json);
            string permissionStatusResult = requestPermissionNeededJson.permissionStatus;
            int messageToSendNext;

            if (!Enum.TryParse(permissionStatusResult, out ConnectionProgressStatus status))
            {
                Log.WriteLogFile("Performance Viewer : Invalid permissionStatus received: " + permissionStatusResult);
                return;
            }

            // Only WaitingforthePermission maps to WaitingForHostPermission. PermissionDenied and
            // any other value that parses, including numeric strings that `Enum.TryParse` accepts,
            // are reported as UserRejectConnection.
            switch (status)
            {
                case ConnectionProgressStatus.WaitingforthePermission:
                    string hostMachineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                    messageToSendNext = ((int)CodeEngineConnectionProgressStatus.WaitingForHostPermission);
                    string msg = messageToSendNext.ToString() + "|" + hostMachineID;
                    OnPipeMessageReceivedFromPerfViewer(msg);
                    break;
                case ConnectionProgressStatus.PermissionDenied:
                default:
                    string hostMachineIDRejected = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                    messageToSendNext = ((int)CodeEngineConnectionProgressStatus.UserRejectConnection);
                    string msgRejectt = messageToSendNext.ToString() + "|" + hostMachineIDRejected;
                    OnPipeMessageReceivedFromPerfViewer(msgRejectt);
                    break;
            }
        }

        /// <summary>
        /// Cancels a pending or running session. The host is told first, then the local engine is
        /// stopped. The entry is fetched before removal, because removal disposes and clears its
        /// `ViewerProcess`, and the kill below needs it.
        /// </summary>
        private void CancelConnectionToPerformanceHost(string hostMachineID, string hostUserName,bool isHostServiceDeepIntegrated)
        {
            string getMachineIDResult = SendCodecSessionCancelMessageToHost(hostMachineID,hostUserName, isHostServiceDeepIntegrated);

            var codecDetailsItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
            KillCodeEngineIfRunningOnCancelConnection(codecDetailsItem);
            // Exit events get the "PH_<host>_PV_<local>" ID that the cancel message carried.
            TriggerCodecProcessExitEvents(hostMachineID, getMachineIDResult);
            // Runs last. It closes the pipe, disposes the already killed process and stops the
            // connection timer.
            RemoveCodeEngineConnectionDetailsFromList(hostMachineID);
        }

        /// <summary>
        /// Builds and sends "codecHostExit?machineId=PH_&lt;host&gt;_PV_&lt;local&gt;" to the
        /// host's user name and returns that ID. With host "A1" and local "B2" it returns
        /// "PH_A1_PV_B2".
        /// </summary>
        private string SendCodecSessionCancelMessageToHost(string hostMachineID, string hostUserName, bool isHostServiceDeepIntegrated)
        {
            string localMachineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            var  getMachineIDResult = "PH_" + hostMachineID + "_PV_" + localMachineId;
            PerformanceViewerMsgToMessageDetailsClass messageToMessageDetails = new PerformanceViewerMsgToMessageDetailsClass();
            messageToMessageDetails.msg = "codecHostExit" + "?" + "machineId" + "=" + getMachineIDResult;
            AppendLoginUserData(ref messageToMessageDetails, hostUserName);
            var performanceViewerMsgToMessageObj = new PerformanceViewerMsgToClass
            {
                message_type = "MESSAGE_TO",
                message_details = messageToMessageDetails,
                to_machine_id = MachineIDToPerformanceHost(hostMachineID, isHostServiceDeepIntegrated),
                to_username = hostUserName
            };
            var jsonString = JsonConvert.SerializeObject(performanceViewerMsgToMessageObj);
            SendBroadCastMessage(jsonString);
            Log.WriteLogFile("Performance Viewer Cancel Connection MsgTo Sent " + jsonString);
            return getMachineIDResult;
        }

        /// <summary>
        /// Kills the engine only if a process is attached and still running. A null entry does
        /// nothing. Exceptions, such as querying a process that never started, are logged.
        /// </summary>
        private void KillCodeEngineIfRunningOnCancelConnection(CodeEngineConnectionDetails codecDetailsItem)
        {
            try
            {
                if (codecDetailsItem != null)
                {
                    Process p = codecDetailsItem.ViewerProcess;
                    if (p != null && p.HasExited == false)
                    {
                        Log.WriteLogFile("Performance Viewer Cancel Connection Kill CodecEngine");
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ KCCConnection [" + e.ToString() + "]");
            }
        }

        /*
         Close Codec Engine If Running
         */
        private bool CloseCodeEngineIfRunning(string hostMachineID)
        {
            // Returns true once a running engine was found and asked to close, whether it then
            // exited on its own or was killed. Returns false when there is no entry, no process,
            // the process had already exited, or an exception occurred before the close request.
            bool isKilled = false;
            try
            {
                var codecItem = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                if (codecItem != null)
                {
                    Process p = codecItem.ViewerProcess;
                    if (p != null && p.HasExited == false)
                    {
                        // `CloseMainWindow` asks the engine to close normally, which gives it up
                        // to ten seconds before a forced kill.
                        p.CloseMainWindow();
                        isKilled = true;
                        int pWaitTime = 10 * 1000; // 10 seconds
                        p.WaitForExit(pWaitTime);
                        if (p != null && p.HasExited == false)
                        {
                            p.Kill();
                            Log.WriteLogFile("Already running codecengine force killed for host connection [ " + hostMachineID + "]");
                        }
                        else
                        {
                            Log.WriteLogFile("Already running codecengine killed for host connection [ " + hostMachineID + "]");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ CloseCodeEngineIfRunnning [" + e.ToString() + "]");
            }
            return isKilled;
        }

        private void HandleCodecHostFailedCase(PerformanceHostWebsocketJson phDetailsJsonObj, ConnectionProgressStatus statusType)
        {
            // Stops the host's connection timer first, so it does not fire for a host already
            // marked failed.
            StopPerformanceHostConnectionTimer(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
            string hostMachineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            ClosePerfAuthAndSyncCredentialsForFailedCases(hostMachineID);
            string msg = ((int)statusType).ToString() + "|" + hostMachineID;
            // Forwards the integer value of the `ConnectionProgressStatus` in the
            // "<int>|<machineID>" form.
            OnPipeMessageReceivedFromPerfViewer(msg);
        }

        /// <summary>
        /// Closes the host's open authentication window, if any, on the UI thread.
        /// </summary>
        private void ClosePerfAuthAndSyncCredentialsForFailedCases(string hostMachineID)
        {
            GalviRio.PopUpWindows.HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(hostMachineID, ConnectionType.RemoteConnection);
            if (hostAuthComputerObj != null)
            {
                App.Current?.Dispatcher.Invoke((Action)delegate
                {
                    hostAuthComputerObj.CloseAuthWindow();
                });
            }
        }

        /// <summary>
        /// Keeps at most one entry per machine ID and user topic pair among entries added here.
        /// Older duplicates are removed, and their pipes and engine processes are closed and killed
        /// before the new entry is appended. The list is created on first use.
        /// </summary>
        private void AddCodeEngineConnectionDetailsToList(CodeEngineConnectionDetails codeEngineConnectionDetailsObj)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                // Remove duplicate ins ame list with same machineID and userTopic
                var duplicateItems = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == codeEngineConnectionDetailsObj.MachineID &&
                    x.UserTopic == codeEngineConnectionDetailsObj.UserTopic).ToList();
                if (duplicateItems != null)
                {
                    foreach (var item in duplicateItems)
                    {
                        // Removing from the list is safe here because the loop walks the `ToList`
                        // copy, not the list itself.
                        PerformanceViewerSessionDetailsList.Remove(item);
                        StopCodecEnginePipeConnection(item, true);
                    }
                }

                if (PerformanceViewerSessionDetailsList == null)
                {
                    PerformanceViewerSessionDetailsList = new List<CodeEngineConnectionDetails>();
                }

                PerformanceViewerSessionDetailsList.Add(codeEngineConnectionDetailsObj);
            }
        }

        /// <summary>
        /// Sets the state on every entry with this machine ID, across all user topics. A null list
        /// does nothing.
        /// </summary>
        private void UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState hostConnectionState, string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                if (PerformanceViewerSessionDetailsList == null)
                {
                    return;
                }
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                detailsItem.ForEach(y => y.ConnectionState = hostConnectionState);
            }
        }

        /// <summary>
        /// Reads the first entry for the machine ID. Default comes back when the list is null or
        /// has no match.
        /// </summary>
        private PerformanceHostConnectionState GetCodeEngineConnectionStatus(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).FirstOrDefault();
                if (detailsItem != null)
                {
                    return detailsItem.ConnectionState;
                }
            }
            return PerformanceHostConnectionState.Default;
        }

        /// <summary>
        /// Marks every entry for the machine as having saved credentials. This method only ever
        /// sets the flag to true.
        /// </summary>
        private void UpdateCodeEngineCredentialsSavedStatus(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                if (PerformanceViewerSessionDetailsList == null)
                {
                    return;
                }
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                detailsItem.ForEach(y => y.IsCredentialsSaved = true);
            }
        }

        /// <summary>
        /// Reads the flag from the first matching entry. False when there is none.
        /// </summary>
        private bool GetCodeEngineCredentialsSavedStatus(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).FirstOrDefault();
                if (detailsItem != null)
                {
                    return detailsItem.IsCredentialsSaved;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the remember flag, personal key and Windows user name and password from the
        /// credentials into every entry for the host.
        /// </summary>
        public void UpdateCodeEngineAuthDeatils(AuthenticationCredentials hostAuthCredentials, string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                if (PerformanceViewerSessionDetailsList == null)
                {
                    return;
                }
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                detailsItem.ForEach(y =>
                {
                    y.IsRememberTicked = hostAuthCredentials.IsHostAuthenticationRemembered;
                    y.PersonalKey = hostAuthCredentials.HostPersonalKeyEntered;
                    y.WinUserName = hostAuthCredentials.HostProfileUsernameEntered;
                    y.WinPassword = hostAuthCredentials.HostProfilePasswordEntered;
                });
            }
        }

        /// <summary>
        /// Always returns a new object. When several entries match, the last one's values win,
        /// because each pass overwrites the fields. When none match, the fields keep their
        /// defaults.
        /// </summary>
        private AuthenticationCredentials GetCodeEngineAuthDeatils(string hostMachineID)
        {
            AuthenticationCredentials hostAuthCredentials = new AuthenticationCredentials();
            lock (_lockPerformanceSessionDetailsObject)
            {
                if (PerformanceViewerSessionDetailsList != null)
                {
                    var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                    detailsItem.ForEach(y =>
                    {
                        hostAuthCredentials.IsHostAuthenticationRemembered = y.IsRememberTicked;
                        hostAuthCredentials.HostPersonalKeyEntered = y.PersonalKey;
                        hostAuthCredentials.HostProfileUsernameEntered = y.WinUserName;
                        hostAuthCredentials.HostProfilePasswordEntered = y.WinPassword;
                    });
                }
            }
            return hostAuthCredentials;
        }

        /// <summary>
        /// Called once the engine has started. It marks every entry for the host as
        /// CodecEngineLaunched and connected, and stores the process, proxy URL, policy ID,
        /// file-transfer flag and host name. With no matching entry nothing is recorded.
        /// </summary>
        private void UpdateCodeEngineConnectionDetailsOnSuccess(string hostMachineID, int processId, string url, Process viewerProcess, 
            string policyUniqueId, bool isenableFT, string hostName)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                if (PerformanceViewerSessionDetailsList == null)
                {
                    return;
                }
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();
                detailsItem.ForEach(y => 
                                        {
                                            y.ConnectionState = PerformanceHostConnectionState.CodecEngineLaunched;
                                            y.ProccessID = processId;
                                            y.IsConnected = true;
                                            y.ProxyServer = url;
                                            y.ViewerProcess = viewerProcess;
                                            y.PolicyUniqueId = policyUniqueId;
                                            y.EnableFT = isenableFT;
                                            y.HostName = hostName;
                                        }
                );
            }
        }

        /// <summary>
        /// Attaches the pipe server to every entry for the host. `SendPipeDataToCodecEngine` later
        /// reads it back by machine ID and user topic.
        /// </summary>
        private void UpdateCodeEnginePipeDetails(NamedPipeServerStream pipeServerStream, string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                if (PerformanceViewerSessionDetailsList == null)
                {
                    return;
                }
                var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).ToList();

                detailsItem.ForEach(y => { y.NamedPipeServer = pipeServerStream; });
            }
        }

        /// <summary>
        /// Closes the first matching entry's pipe and kills its engine, but leaves the entry in the
        /// list. Exceptions end the method quietly.
        /// </summary>
        private void CloseCodeEnginePipeIfExists(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                try
                {
                    var detailsItem = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).FirstOrDefault();
                    if (detailsItem != null)
                    {
                        StopCodecEnginePipeConnection(detailsItem, true);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The pipe is closed before the process. By default the process is only disposed, not
        /// killed.
        /// </summary>
        private void StopCodecEnginePipeConnection(CodeEngineConnectionDetails codecItem, bool isKillCodecEngine = false)
        {
            CloseCodecNamedPipeServer(codecItem);
            CloseCodecViewerProcess(codecItem, isKillCodecEngine);
        }

        /// <summary>
        /// Each step has its own try block, so a failure in one still lets the rest run, and the
        /// reference is cleared at the end.
        /// </summary>
        private void CloseCodecViewerProcess(CodeEngineConnectionDetails codecItem, bool isKillCodecEngine = false)
        {
            try
            {
                if (codecItem.ViewerProcess != null)
                {
                    try
                    {
                        // Detaching `CodecEngineProcess_Exited` first means a deliberate kill is
                        // not logged as an engine exit.
                        codecItem.ViewerProcess.Exited -= new EventHandler(CodecEngineProcess_Exited);
                    }catch(Exception) { }

                    if (isKillCodecEngine)
                    {
                        try
                        {
                            codecItem.ViewerProcess.Kill();
                        }catch(Exception) { }
                    }

                    try
                    {
                        codecItem.ViewerProcess.Dispose();
                    }catch(Exception) { }

                    codecItem.ViewerProcess = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Close, then Dispose, then clear the reference, so later calls see null and skip the
        /// work.
        /// </summary>
        private void CloseCodecNamedPipeServer(CodeEngineConnectionDetails codecItem)
        {
            try
            {
                if (codecItem.NamedPipeServer != null)
                {
                    try
                    {
                        codecItem.NamedPipeServer.Close();
                    }catch(Exception) { }

                    try
                    {
                        codecItem.NamedPipeServer.Dispose();
                    }
                    catch (Exception) { }

                    codecItem.NamedPipeServer = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes only the first entry for the machine ID. Its pipe is closed and its process
        /// disposed without a kill.
        /// </summary>
        private void RemoveCodeEngineConnectionDetailsFromList(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                try
                {
                    var detailsObj = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).FirstOrDefault();
                    if (detailsObj != null)
                    {
                        PerformanceViewerSessionDetailsList.Remove(detailsObj);
                        StopCodecEnginePipeConnection(detailsObj);
                    }
                }
                catch (Exception)
                {
                }
            }
            // The timer is stopped outside the lock, even when no entry was found.
            StopPerformanceHostConnectionTimer(hostMachineID);
        }

        /// <summary>
        /// Returns null when the list is null or has no entry for the machine ID. With several user
        /// topics it returns the earliest added.
        /// </summary>
        private CodeEngineConnectionDetails GetCodeEngineConnectionDetailsFromList(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var detailsObj = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).FirstOrDefault();
                return detailsObj;
            }
        }

        /// <summary>
        /// Returns the shared list itself, or null. The lock covers only reading the field, so
        /// callers that enumerate the list do so outside the lock.
        /// </summary>
        private List<CodeEngineConnectionDetails> GetAllCodeEngineConnectionDetailsFromList()
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                return PerformanceViewerSessionDetailsList;
            }
        }

        /// <summary>
        /// True whenever an entry exists for the machine ID, whatever its `ConnectionState` or
        /// `IsConnected` value.
        /// </summary>
        private bool IsCodecEngineConnected(string hostMachineID)
        {
            lock (_lockPerformanceSessionDetailsObject)
            {
                var detailsObj = PerformanceViewerSessionDetailsList?.Where(x => x.MachineID == hostMachineID).FirstOrDefault();
                if(detailsObj != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs the exited engine's ID and exit code. Exceptions, for example when the exit code
        /// cannot be read, are swallowed.
        /// </summary>
        private void CodecEngineProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                var viewerProcess = sender as Process;
                if (viewerProcess != null)
                {
                    Log.WriteLogFile("CodecEngine process exited: Id : " + viewerProcess.Id + ", Exit Code : " + viewerProcess.ExitCode);
                }
            }
            catch (Exception)
            {
            }
        }

        private void StopPerformanceHostConnectionTimer(string key)
        {
            // The timer is identified by the PerformanceConnection operation plus the host machine
            // ID, so this object is built only to name the timer to stop.
            var hostConnectionTimerObject = new HostConnectionTimer
            {
                Operation = ResponseFromHostMessageTo.PerformanceConnection,
                HostMachineID = key
            };
            StopConnectionTimer(hostConnectionTimerObject);
        }

        /// <summary>
        /// Asks the host to start a whiteboard with operation "whiteboard" and connection_type "2".
        /// The message type depends on the host's OS and version. Unlike the other sends, the
        /// entry's `MachineID` is used as it is for `to_machine_id`. Failures are logged.
        /// </summary>
        public void SendWhiteBoardStartMessageToRPCHost(CodeEngineConnectionDetails codecItemDetails)
        {
            try
            {
                HostLoggInStateMessageTo hostStateMessageTo = new HostLoggInStateMessageTo
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = codecItemDetails.MachineID,
                    to_username = codecItemDetails.UserTopic
                };
                HostLoggInStateMessageToDetails messageDetails = new HostLoggInStateMessageToDetails();
                messageDetails.type = GetHostStateTypeToSendHost(codecItemDetails.HostOS, codecItemDetails.HostVersion);
                messageDetails.operation = "whiteboard";
                messageDetails.connection_type = "2";
                hostStateMessageTo.message_details = messageDetails;
                var jsonRequest = JsonConvert.SerializeObject(hostStateMessageTo);
                SendBroadCastMessage(jsonRequest);
                Log.WriteLogFile("Performance Viewer Launch Whiteboard MsgTo Sent " + jsonRequest);
            }
            catch (Exception er)
            {
                Log.WriteLogFile("E @ SendWhiteBoardStartMessageToRPCHost : " + er.ToString());
            }
        }
    }
}
