/*
 * Builds the arguments for the external codec engine viewer, turns them into a command line, and
 * then runs a named-pipe server that the engine reports connection progress through.
 * GetPerformanceConnectionCommandLineArgs gathers the values from the settings INI file, the
 * host's performance details and the selected host item, using helpers for the recording path,
 * file transfer mode, host IP and session key. ConstructCommandLineForCodecEngine flattens that
 * object by reflection into "--name=value" switches. StartPipeConnectionWithCodecEngine reads pipe
 * lines on a worker thread and passes each one to ProcessPipeDataFromCodecEngine, which parses
 * "type|machineId|..." messages into a status enum. ProcessCodecEngineConnectionStatus then acts
 * on each status, updating host item state, per-host timing in _performanceConnectionTimeInfo and
 * the stored proxy index, and starting reconnection, file transfer or whiteboard launches.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Timers;
using System.Threading;
using Path = System.IO.Path;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics.Eventing;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Windows.Media.Animation;
using System.Resources;
using System.Linq;
using Hardcodet.Wpf.TaskbarNotification;
using System.Web.UI.WebControls;
using System.Management;
using Ookii.Dialogs.Wpf;
using System.Runtime;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System.IO.Pipes;
using System.Security.Cryptography;


namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads settings for the user named in the "DesktopIconClick" section and merges them with
        /// the host details into one argument object. When ObjUt.User is true, the feature flags
        /// come straight from performanceHostDetailsObj and auto-login comes from
        /// codecHostItem.Flag3. Otherwise the flags come from the INI file when the user type is
        /// "sub user", and auto-login comes from that user's entry in the "AWL" section.
        /// </summary>
        private PerformanceConnectionCommandLineArgs GetPerformanceConnectionCommandLineArgs(PerformanceHostDetails performanceHostDetailsObj, RemoteHostModel codecHostItem)
        {
            string id = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string tokenController = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            string userNameForSettingsFile = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            // Only the exact value "1" turns automatic recording on, so a missing or any other
            // value leaves it off.
            bool automaticRecording = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", userNameForSettingsFile) == "1" ? true : false;
            string limitFileSize = ConfigurationIniFile.GetInstance.Read("RecordingLimit", userNameForSettingsFile);
            string leftForConnectionToDropOrLock = ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings");
            string savedLoginForDesktopIconUser = ConfigurationIniFile.GetInstance.Read(userNameForSettingsFile, "AWL");
            bool autoLogin = ObjUt.User ? (codecHostItem.Flag3 == "1") : (savedLoginForDesktopIconUser == "1");
            string recordingPath = GetViewerRecordingPath(userNameForSettingsFile);
            int autoDropInterval = 0;
            // A value of "1440", a missing value or a non-numeric value all leave the inactivity
            // timeout at 0. Any other integer, for example "30", is passed through as 30.
            if (leftForConnectionToDropOrLock != "1440")
            {
                int temp;
                if (int.TryParse(leftForConnectionToDropOrLock, out temp))
                {
                    autoDropInterval = temp;
                }
            }
            string viewerName = System.Environment.MachineName;
            // This user's app token is read from the "AT" section. When it is non-blank and
            // differs from the host item's user name, it becomes the token owner. For example,
            // host user "a" with token "b" sends tokenOwner=b.
            string appToken = ConfigurationIniFile.GetInstance.Read(userNameForSettingsFile, "AT");

            string tokenOwner = codecHostItem.UserName;
            if (!string.IsNullOrWhiteSpace(appToken) && tokenOwner != appToken)
            {
                tokenOwner = appToken;
            }

            // These defaults hold when neither branch overrides them. In the non-ObjUt path, only
            // a "sub user" reads the INI keys, and any value other than "0", including a missing
            // one, keeps a feature enabled.
            int enableFileTransfer = 0;
            bool isFTEnabledForUserAccount = true;
            bool isRestartOptionEnabledInPolicy = true;
            bool enableRemotePrint = true;
            bool isSessionRecordingEnabledForUserAccount = true;
            if (ObjUt.User)
            {
                enableFileTransfer = (performanceHostDetailsObj.enableFT == true) ? 1 : 0;
                isRestartOptionEnabledInPolicy = performanceHostDetailsObj.enableRestart;
                enableRemotePrint = true;
                isSessionRecordingEnabledForUserAccount = performanceHostDetailsObj.enableRecording;
            }
            else
            {
                string userTypeString = GetUserTypeInfoForPerformance();
                if (!String.IsNullOrEmpty(userTypeString) && userTypeString.ToLower() == "sub user")
                {
                    isFTEnabledForUserAccount = !(ConfigurationIniFile.GetInstance.Read("FTAllowed", userNameForSettingsFile) == "0");
                    isRestartOptionEnabledInPolicy = !(ConfigurationIniFile.GetInstance.Read("RemoteReboot", userNameForSettingsFile) == "0");
                    enableRemotePrint = !(ConfigurationIniFile.GetInstance.Read("remote_print", userNameForSettingsFile) == "0");
                    isSessionRecordingEnabledForUserAccount = !(ConfigurationIniFile.GetInstance.Read("session_recording", userNameForSettingsFile) == "0");
                }
                // The INI flag is combined with the policy ID and the host's FT flag to give the
                // numeric mode that is sent to the engine (see GetEnableFileTransferModeValue).
                enableFileTransfer = GetEnableFileTransferModeValue(performanceHostDetailsObj.policyUniqueId, performanceHostDetailsObj.enableFT, isFTEnabledForUserAccount);
            }

            bool udpSupport = true;
            // A global "disable_p2p" value of "1" turns UDP off no matter what the host details
            // say. Any other value defers to the host's enableUDP.
            if (ConfigurationIniFile.GetInstance.Read("disable_p2p", "General Settings") == "1")
            {
                udpSupport = false;
            }
            else
            {
                udpSupport = performanceHostDetailsObj.enableUDP;
            }
            // These stay empty unless the item is a scheduler item. Empty values are later left
            // out of the command line entirely, because ConstructCommandLineForCodecEngine skips
            // blank values.
            string isScheduled = string.Empty, bhsBriScheduledAccess = string.Empty, scheduleStartTimeStamp = string.Empty, scheduleEndTimeStamp = string.Empty, sessionDisconnectOnScheduleEnd = string.Empty, notifyUserBeforeDisconnectFromHost = string.Empty;
            if (codecHostItem.IsSchedulerItem)
            {
                isScheduled = "1";
                SchedulerListOperations.GetInstance.GetSchedulerDetailsForCodecCmdArgs(codecHostItem, performanceHostDetailsObj.policyUniqueId, ref bhsBriScheduledAccess, ref scheduleStartTimeStamp, ref scheduleEndTimeStamp, ref sessionDisconnectOnScheduleEnd, ref notifyUserBeforeDisconnectFromHost);
            }

            // The proxy index is stored per machine, in a section named by the host's MachineID.
            // It is rewritten when the engine sends a ProxyIndex message, and a blank value falls
            // back to "0".
            var bestProxy = ConfigurationIniFile.GetInstance.Read("ProxyIndex", codecHostItem.MachineID);
            if (string.IsNullOrWhiteSpace(bestProxy))
            {
                bestProxy = "0";
            }

            Log.WriteLogFile("###Best Proxy - While launching codecviewer- Proxy number [" + bestProxy + "]");
            // Each property name here is used verbatim as a codec engine switch name, so renaming
            // a property changes the command line. machineId is built as "PH_<MachineID>_PV_<id>",
            // for example "PH_ABC_PV_7". ProcessPipeDataFromCodecEngine relies on those markers to
            // recover "ABC" from pipe messages.
            PerformanceConnectionCommandLineArgs config = new PerformanceConnectionCommandLineArgs()
            {
                enableConsole = 1,// Console logs enabled with value 1.
                appMode = "viewer",
                url = performanceHostDetailsObj.serverUrl,
                useSSL = (performanceHostDetailsObj.useSSL == true) ? 1 : 0,
                userName = codecHostItem.UserName,
                machineId = "PH_" + codecHostItem.MachineID + "_PV_" + id,
                machineDesc = codecHostItem.HostName,
                token = tokenController,
                enableUDP = (udpSupport == true) ? 1 : 0, // Set 1 or 0 based on user settings for trying P2P or not
                enableClipboard = (performanceHostDetailsObj.enableClipboard == true) ? 1 : 0,
                udpSwitchingDelay = 3,
                enableFileTransfer = enableFileTransfer,
                enableRemotePrint = (enableRemotePrint == true) ? 1 : 0, // Sending 0 or 1 based on the user account identification
                hostIP = GetHostPublicIp(codecHostItem.Flag2),
                tokenOwner = tokenOwner, // tokenOwner refers to the username of app token which is currently used to connect
                sessionKey = GetPerformanceViewerSessionKey(performanceHostDetailsObj.sessionKey),
                connectionId = performanceHostDetailsObj.connectionId,
                remoteVersion = performanceHostDetailsObj.hostVersion,
                viewerName = viewerName,
                parentProcessId = 0,
                hardwareStatus = PerformanceHardWareStatus,
                enableChat = (performanceHostDetailsObj.enableChat == true) ? 1 : 0,
                enableWhiteboard = (performanceHostDetailsObj.enableWhiteboard == true) ? 1 : 0,
                enableRecording = isSessionRecordingEnabledForUserAccount ? 1 : 0, // Sending 0 or 1 based on the user account identification
                enableBHS = (performanceHostDetailsObj.enableBHS == true) ? 1 : 0,
                enableTakeScreenshot = (performanceHostDetailsObj.enableTakeScreenshot == true) ? 1 : 0,
                enableBlockRemoteInput = (performanceHostDetailsObj.enableBlockInput == true) ? 1 : 0,
                enableRestart = isRestartOptionEnabledInPolicy ? 1 : 0,
                inactivityTimeout = autoDropInterval,
                enableAutoLogin = (autoLogin == true) ? 1 : 0,
                enableRemoteSound = (performanceHostDetailsObj.enableRemoteSound == true) ? 1 : 0,
                enableLockOnSessionEnd = (performanceHostDetailsObj.lockOnSessionEnd == true) ? 1 : 0,
                enableAutoRecording = (automaticRecording == true) ? 1 : 0,
                attendedAccess = 0,
                deploymentId = performanceHostDetailsObj.deploymentId,
                policyId = performanceHostDetailsObj.policyUniqueId,
                recordingPath = recordingPath,
                encryptKeySelectMode = codecHostItem.HostOS == (int)HostOS.Linux ? "1" : string.Empty,
                enableClassicFT = 1,
                enableClassicWhiteboard = VersionCheckForHostWhiteBoardMsgSupport(codecHostItem.HostOS, codecHostItem.iHostVersion) ? 1 : 0,
                enableScheduledAccess = isScheduled,
                enableBHSBRIScheduledAccess = bhsBriScheduledAccess,
                scheduledStartTime = scheduleStartTimeStamp,
                scheduledEndTime = scheduleEndTimeStamp,
                sessionDisconnectOnSheduleEnd = sessionDisconnectOnScheduleEnd,
                notifyUserBeforeSessionEnd = notifyUserBeforeDisconnectFromHost,
                uiProcessId = Process.GetCurrentProcess().Id,
                eventPrefix = PredefinedGlobalEvents.PrefixForGlobalEvents,
                proxyIndex = bestProxy
            };
            return config;
        }

        /// <summary>
        /// Returns the per-user recording folder from the Unicode settings file, or the blank value
        /// unchanged. A missing folder is created when possible, and creation errors are swallowed.
        /// Trailing backslashes are trimmed in every non-blank case, so "C:\Rec\" becomes "C:\Rec".
        /// </summary>
        private string GetViewerRecordingPath(string userName)
        {
            string rfp = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", userName);
            if (!string.IsNullOrWhiteSpace(rfp))
            {
                //Check added to handle corrupted/empty file path sent from settings file.
                if (!System.IO.Directory.Exists(rfp))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(rfp);
                    }
                    catch{}
                }
                rfp = rfp.TrimEnd('\\');
            }
            return rfp;
        }

        /// <summary>
        /// Maps the policy and account flags to the engine's file transfer mode. With a policy ID,
        /// the result is 2 when both the account and the policy allow FT, 3 when only the account
        /// allows it, 4 when only the policy allows it, and 5 when neither does. Without a policy
        /// ID, enableFT is ignored and the result is 1 or 0 from the account flag alone.
        /// </summary>
        private int GetEnableFileTransferModeValue(string policyUniqueId, bool enableFT, bool isFTEnabledForUserAccount)
        {
            int enableFileTransferValue = 0;
            if (!string.IsNullOrWhiteSpace(policyUniqueId))
            {
                bool ftEnabledForPolicy = enableFT;
                if (isFTEnabledForUserAccount == true)
                {
                    if (ftEnabledForPolicy)
                    {
                        enableFileTransferValue = 2;
                    }
                    else
                    {
                        enableFileTransferValue = 3;
                    }
                }
                else
                {
                    if (ftEnabledForPolicy)
                    {
                        enableFileTransferValue = 4;
                    }
                    else
                    {
                        enableFileTransferValue = 5;
                    }
                }
            }
            else
            {
                enableFileTransferValue = isFTEnabledForUserAccount == true ? 1 : 0;
            }
            return enableFileTransferValue;
        }

        private string GetHostPublicIp(string hostPublicIPWithPort)
        {
            string hostPublicIP = "127.0.0.1";
            if (!String.IsNullOrEmpty(hostPublicIPWithPort))
            {
                // Split always returns at least one element, so ips[0] exists even when the string
                // has no colon, in which case the whole string is returned.
                string[] ips = hostPublicIPWithPort.Split(':');
                if (ips.Length > 0)
                {
                    hostPublicIP = ips[0];
                }
            }
            return hostPublicIP;
        }
       
        /// <summary>
        /// Decrypts the stored session key through CredentialManager and re-encodes the plain value
        /// as Base64 for the engine. If the input or the decrypted value is blank, the result is
        /// empty, and the sessionKey switch is then left out of the command line.
        /// </summary>
        private string GetPerformanceViewerSessionKey(string sessionKey)
        {
            String decryptedSessionKey = String.Empty;
            String newSessionKeyEncoded = string.Empty;
            if (!String.IsNullOrWhiteSpace(sessionKey))
            {
                decryptedSessionKey = CredentialManager.Instance.AESDecryptedV2Key(sessionKey);
            }
            if (!String.IsNullOrWhiteSpace(decryptedSessionKey))
            {
                newSessionKeyEncoded = CredentialManager.Instance.EnocdeToBase64String(decryptedSessionKey);
            }
            return newSessionKeyEncoded;
        }

        /// <summary>
        /// Walks every public property of the argument type by reflection and emits " --name=value"
        /// for each non-null, non-blank value, in the order GetProperties returns them. Integer
        /// zeros still appear, because "0" is not blank. Only machineDesc, recordingPath and
        /// viewerName are quoted, with inner quotes backslash-escaped, so a machineDesc of My "PC"
        /// becomes --machineDesc="My \"PC\"".
        /// </summary>
        private string ConstructCommandLineForCodecEngine(PerformanceConnectionCommandLineArgs config)
        {
            // Just append the values.
            StringBuilder cmdLine = new StringBuilder();
            foreach (var item in typeof(PerformanceConnectionCommandLineArgs).GetProperties()) // Get all the properties. Property name refers the parameter name in codec engine.
            {
                string paramName = item.Name;

                object paramValue = item.GetValue(config);
                if (paramValue != null)
                {
                    string paraValueString = paramValue.ToString();

                    if (!String.IsNullOrWhiteSpace(paraValueString))
                    {

                        if (paramName == "machineDesc" || paramName == "recordingPath" || paramName == "viewerName") // If parameter value is a string, it should be encoded in quotes.
                        {
                            cmdLine.Append(" --" + paramName + "=\"" + paraValueString.Replace("\"", "\\\"") + "\"");
                        }
                        else
                        {
                            cmdLine.Append(" --" + paramName + "=" + paraValueString );
                        }
                    }

                }

            }
            // TrimStart removes the leading space added before the first switch.
            return cmdLine.ToString().TrimStart();

        }

        /// <summary>
        /// Creates a single-instance, message-mode pipe and registers it against the host machine
        /// ID through UpdateCodeEnginePipeDetails before waiting. WaitForConnection blocks until
        /// the codec engine connects, which is why this runs on a worker thread. Any failure while
        /// creating the pipe or waiting for it is logged by the outer catch, and the method
        /// returns.
        /// </summary>
        private void StartPipeConnectionWithCodecEngine(string pipeName, string hostMachineID)
        {
            try
            {
                Log.WriteLogFile("Pipe Connection with CodecEngine : " + pipeName);
                NamedPipeServerStream pipeLine = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                UpdateCodeEnginePipeDetails(pipeLine, hostMachineID);
                pipeLine.WaitForConnection();

                Log.WriteLogFile("Pipe Connection with CodecEngine Accepted: " + pipeName);
                using (StreamReader connWithPipeClient = new StreamReader(pipeLine))//Allocates the resource only after Client is connected, Hence Pipe Connect is called from worker thread.
                {
                    // Reading continues only while the host is still marked as having a connected
                    // engine and the pipe is connected. Clearing either condition ends the loop,
                    // and the using block then disposes the reader.
                    while (IsCodecEngineConnected(hostMachineID) && pipeLine?.IsConnected == true)
                    {
                        try
                        {
                            // A null or blank line causes a 10 ms sleep instead of processing,
                            // which keeps the loop from spinning. An exception from a single read
                            // is logged, and the loop re-checks its conditions rather than
                            // exiting.
                            string message = connWithPipeClient.ReadLine();
                            if (!String.IsNullOrWhiteSpace(message))
                            {
                                Log.WriteLogFile("Pipe Data from CodecEngine : " + message);
                                ProcessPipeDataFromCodecEngine(message);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }

                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ StartPipeConnectionWithCodecEngine 1 : " + ex.ToString());
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartPipeConnectionWithCodecEngine : " + ex.ToString());
            }

        }

        /// <summary>
        /// Expects "Type|PH_&lt;machineId&gt;_PV...|..." with at least three fields, so
        /// "ConnectionSuccess|PH_ABC_PV_7|x" yields the type ConnectionSuccess and the machine ID
        /// "ABC". Messages with fewer fields are ignored. A type name that Enum.Parse does not
        /// recognise, or an ID without both markers that makes Substring throw, is caught and
        /// logged, and the message is dropped.
        /// </summary>
        private void ProcessPipeDataFromCodecEngine(string message)
        {
            try
            {
                string[] splittedMsg = message.Split('|');
                if (splittedMsg.Length > 2)
                {
                    string messageType = splittedMsg[0];
                    string machineIDStr = splittedMsg[1];
                    // IndexOf("PH_") + 3 points just past the prefix, and the substring runs up to
                    // "_PV". For "PH_ABC_PV_7", sIndex is 3, eIndex is 6, and the length is 3.
                    int sIndex = machineIDStr.IndexOf("PH_") + 3;
                    int eIndex = machineIDStr.IndexOf("_PV");
                    string machineID = machineIDStr.Substring(sIndex, eIndex - sIndex);

                    if (!string.IsNullOrEmpty(machineID))
                    {
                        CodeEngineConnectionProgressStatus progressType = (CodeEngineConnectionProgressStatus)Enum.Parse(typeof(CodeEngineConnectionProgressStatus), messageType);
                        ProcessCodecEngineConnectionStatus(progressType, machineID, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ProcessPipeDataFromCodecEngine : " + ex.ToString());
            }
        }

        /// <summary>
        /// Acts on one parsed engine status for a host, on the pipe reader thread. The full pipe
        /// message is passed along because some statuses carry extra '|'-separated fields after the
        /// machine ID. The chat, FT, authentication and permission statuses listed at the end fall
        /// through to default and are deliberately ignored.
        /// </summary>
        private void ProcessCodecEngineConnectionStatus(CodeEngineConnectionProgressStatus statusType, String hostMachineID, string pipeMsg)
        {
            RemoteHostModel codecHostItem = null;
            switch (statusType)
            {
                case CodeEngineConnectionProgressStatus.ConnectionSuccess: //Connection Success             
                    UpdateHostItemPipeMessage(statusType, hostMachineID);                    
                    break;
                case CodeEngineConnectionProgressStatus.SetStartTime: //First frame also sent.                   
                    Log.WriteLogFile("First frame received in Codec");
                    // Ping results are sent to the server only when connection details for this
                    // host are still in the list. Otherwise this status has no effect.
                    CodeEngineConnectionDetails codeEngineConnectionDetailsForPingTimeSendToServer = GetCodeEngineConnectionDetailsFromList(hostMachineID);
                    if (codeEngineConnectionDetailsForPingTimeSendToServer != null)
                    {
                        SendViewerPingResultsOfServer(hostMachineID, codeEngineConnectionDetailsForPingTimeSendToServer.UserTopic, codeEngineConnectionDetailsForPingTimeSendToServer.isHostServiceDeepIntegrated);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.ConnectionFlowUpdate:
                    ProcessConnectionFlowUpdateMessage(hostMachineID, pipeMsg);
                    break;
                case CodeEngineConnectionProgressStatus.ConnectionType: //Based on Performance settings Connection type(P2P/Proxy) is sent here.
                    UpdateHostItemPipeMessage(statusType, hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.CodecClosed://Attached with CodecExited and KillCodec
                    UpdateCodecConnectionClosed(hostMachineID);
                    break;
                case CodeEngineConnectionProgressStatus.InvalidToken://Invalid Token sent as part of Connectionflowupdate
                    // Re-emits the status in the "status|machineId" form that
                    // OnPipeMessageReceivedFromPerfViewer handles, using the
                    // ConnectionProgressStatus name rather than the codec engine enum.
                    string invalidTokenMsg = ConnectionProgressStatus.InvalidToken.ToString() + "|" + hostMachineID;
                    OnPipeMessageReceivedFromPerfViewer(invalidTokenMsg);
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicFT:
                    codecHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItem != null)
                    {
                        // File transfer launch touches UI objects, so it is marshalled
                        // synchronously onto the UI dispatcher from the pipe thread. If
                        // Application.Current is null, nothing runs.
                        System.Windows.Application.Current?.Dispatcher.Invoke(() => //handle UI Synchronization
                        {
                            LaunchFileTransferToHost(codecHostItem, false, "", true, ResponseFromHostMessageTo.Default);
                        });
                    }
                    break;
                case CodeEngineConnectionProgressStatus.LaunchClassicWhiteBoard:
                    {
                        CodeEngineConnectionDetails wbCodeEngineConnectionDetails =  GetCodeEngineConnectionDetailsFromList(hostMachineID);
                        if (wbCodeEngineConnectionDetails != null)
                        {
                            var respFromHostMsg = ResponseFromHostMessageTo.WhiteBoard;
                            // A second whiteboard request for the same host is ignored while an
                            // earlier one is still pending. Otherwise the request is recorded in
                            // the host-state list, the start message is sent, and a 5000 ms
                            // timeout timer is started for the response.
                            if (IsPreviousHostStateMessageInProgress(hostMachineID, respFromHostMsg))
                            {
                                break;
                            }
                            GetHostStateDetails mHostStateDetailsObj = new GetHostStateDetails()
                            {
                                HostMachineId = hostMachineID,
                                UserTopic = wbCodeEngineConnectionDetails.UserTopic,
                                Resource_Scheduler_Id = wbCodeEngineConnectionDetails.Resource_Scheduler_Id,
                                Operation = respFromHostMsg
                            };

                            AddDetailsToGetHostStateList(mHostStateDetailsObj);
                            SendWhiteBoardStartMessageToRPCHost(wbCodeEngineConnectionDetails);
                            int connTimeWhiteBoardOpen = 5000; //Maximum Connection timeout expected for WhiteBoard Launch
                            StartConnectionTimer(respFromHostMsg, hostMachineID, connTimeWhiteBoardOpen);
                            AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.whiteboard_click, GetHosItemWithMachineID(hostMachineID), "1", "1", "Whiteboard Launched Successfully", "", "", "");
                        }
                        break;
                    }
                case CodeEngineConnectionProgressStatus.HostUnlocked:
                    // When the host reports it is unlocked, any whiteboard or file transfer error
                    // popups for that host name are closed. This happens only when the name can be
                    // resolved from the machine ID.
                    string codecHostName = GetCodecHostNameFromMachineID(hostMachineID);
                    if (!string.IsNullOrEmpty(codecHostName))
                    {
                        CloseWhiteBoardErrorPopup(codecHostName);
                        CloseFileTransferErrorPopup(codecHostName);
                    }
                    break;
                case CodeEngineConnectionProgressStatus.BHS:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bhs_enable, GetHosItemWithMachineID(hostMachineID), "1", "1", "bhs enabled Successfully", "", "", "");
                    break;
                case CodeEngineConnectionProgressStatus.BRI:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.bri_enable, GetHosItemWithMachineID(hostMachineID), "1", "1", "bri enabled Successfully", "", "", "");
                    break;
                case CodeEngineConnectionProgressStatus.RTT:
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.connect_round_trip, GetHosItemWithMachineID(hostMachineID), "1", "1", "", "", "RttValue", "");
                    break;
                    case CodeEngineConnectionProgressStatus.ShowSessionStartNotification:
                        {
                            // The optional third field is the user name shown in the notification.
                            // It is empty when absent, and nothing is shown if the host item is
                            // not found.
                            string[] splittedMsg = pipeMsg.Split('|');
                            string userName = splittedMsg.Length > 2 ? splittedMsg[2] : string.Empty;
                            var hostItem = GetHosItemWithMachineID(hostMachineID);
                            if (hostItem != null)
                            {
                                DisplaySessionStartNotification(hostItem.HostName, userName);
                            }
                            break;
                        }
                    case CodeEngineConnectionProgressStatus.ShowSessionEndNotification:
                        {
                            string[] splittedMsg = pipeMsg.Split('|');
                            string userName1 = splittedMsg.Length > 2 ? splittedMsg[2] : string.Empty; 
                            var hostItem = GetHosItemWithMachineID(hostMachineID);
                            if (hostItem != null)
                            {
                                DisplaySessionEndNotification(hostItem.HostName, userName1);
                            }
                            break;
                        }
                    case CodeEngineConnectionProgressStatus.ReconnectionAttempt:
                        {
                            Log.WriteLogFile("Reconnection Attempt Request Received : " + pipeMsg);
                            // The optional fields are, in order, the session key, the connection
                            // ID and the best proxy. Missing fields become empty strings.
                            string[] splittedMsg = pipeMsg.Split('|');
                            string sessionKey = splittedMsg.Length > 2 ? splittedMsg[2] : string.Empty;
                            string connectionId = splittedMsg.Length > 3 ? splittedMsg[3] : string.Empty;
                            var bestProxy = splittedMsg.Length > 4 ? splittedMsg[4] : string.Empty;
                            var hostItem = GetHosItemWithMachineID(hostMachineID);
                            if (hostItem != null)
                            {
                                PerformanceReconnection performanceHostDetailsObj = new PerformanceReconnection()
                                {
                                    sessionKey = sessionKey,
                                    connectionId = connectionId,
                                    bestProxy = bestProxy
                                };

                                // The timing entry is marked as a reconnection before the request
                                // goes to the host, so the recorded connection time reflects the
                                // retry.
                                if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo hostInfo))
                                {
                                    hostInfo.ErrorCode = (int)ConnectionProgressStatus.ReconnectionAttempt;
                                    hostInfo.ErrorDescription = "Reconnection";
                                }
                                SendMessageToPerformanceHost(hostItem, new AuthenticationCredentials(), performanceHostDetailsObj);
                            }
                            else
                            {
                                Log.WriteLogFile("Host Item not found for Reconnection Attempt, item may not exists or offline, MachineID: " + hostMachineID);
                            }
                        }
                        break;
                    case CodeEngineConnectionProgressStatus.ProxyIndex:
                        {
                            // The field after the machine ID is logged as an error code, and the
                            // next field is the new proxy index. The index is saved in the host's
                            // INI section, where GetPerformanceConnectionCommandLineArgs reads it
                            // on the next launch. A blank index resets it to "0".
                            var splittedMsg = pipeMsg.Split('|');
                            var errorCode = splittedMsg.Length > 2 ? splittedMsg[2] : string.Empty;
                            var proxyIndex = splittedMsg.Length > 3 ? splittedMsg[3] : string.Empty;
                            Log.WriteLogFile("###Best Proxy -Changing best Proxy : ProcessCodecEngineConnectionStatus , MAC ID: " + hostMachineID + ", Error Msg: " + errorCode + ", Proxy Index " + proxyIndex);
                            if (!string.IsNullOrWhiteSpace(proxyIndex))
                            {
                                ConfigurationIniFile.GetInstance.Write("ProxyIndex", proxyIndex, hostMachineID);
                            }
                            else
                            {
                                ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", hostMachineID);
                            }
                            // The timing entry is marked as connected through another proxy, and
                            // the viewer is then relaunched for the host so that it picks up the
                            // stored index.
                            if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo hostInfo))
                            {
                                hostInfo.ErrorCode = (int)ConnectionProgressStatus.PerformanceConnected;
                                hostInfo.ErrorDescription = "Connected with 2nd/other proxy";
                            }
                           
                            ConnectToPerformanceHost(GetHosItemWithMachineID(hostMachineID));
                            Log.WriteLogFile("###Best Proxy -launching performance Viewer after bestproxy recieved");
                         }
                        break;
                    case CodeEngineConnectionProgressStatus.ChatStarted:
                    case CodeEngineConnectionProgressStatus.ChatClosed:
                    case CodeEngineConnectionProgressStatus.FTUStarted:

                    case CodeEngineConnectionProgressStatus.FTUClosed:
                    case CodeEngineConnectionProgressStatus.Authenticating:
                    case CodeEngineConnectionProgressStatus.WaitingforthePermission:
                    case CodeEngineConnectionProgressStatus.AuthenticationCancelled:
                    case CodeEngineConnectionProgressStatus.PermissionDenied:
                    case CodeEngineConnectionProgressStatus.AuthenticationSuccess:
                    default:
                    break;
            }
        }

        /// <summary>
        /// Uses case-insensitive substring checks on the raw message to capture two timing points
        /// for the host's entry in _performanceConnectionTimeInfo. Messages that match neither
        /// phrase are ignored.
        /// </summary>
        private void ProcessConnectionFlowUpdateMessage(string hostMachineID, string pipeMsg)
        {
            if (pipeMsg.ToLower().Contains("first frame rendered")) //[CM_ConnectionFlowInfo][0] First frame rendered OR First frame rendered
            {
                // this is Final Stage for calculating Connection Time
                try
                {
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out var info))
                    {
                        // The connection time is written on the thread pool so that the pipe
                        // reader is not held up by that call. A host with no entry is only logged.
                        Task.Run(() => CallPerformanceConnectionTimeDB(hostMachineID, info, ""));
                    }
                    else
                    {
                        Log.WriteLogFile("##############Start time not found for host " + hostMachineID);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("##############ex @ calculating performance connection time  " + ex.ToString());
                }
            }
            else if (pipeMsg.ToLower().Contains("channel-0 remote connected"))
            {
                // when this msg appears,its 2nd time viewer is siginng to server & workflow will end
                try
                {
                    if (_performanceConnectionTimeInfo.TryGetValue(hostMachineID, out PerformanceConnectionTimeInfo info))
                    {
                        // The elapsed time since StartTime is stored in milliseconds with two
                        // decimals, so 1234.567 becomes "1234.57". The subtraction uses UtcNow, so
                        // it is correct only if StartTime was recorded in UTC.
                        TimeSpan duration = DateTime.UtcNow - info.StartTime;
                        var proxyPairTime = duration.TotalMilliseconds;
                        info.ProxyPairTime = proxyPairTime.ToString("F2");
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("##############ex @ calculating ProxyPairTime  " + ex.ToString());
                }
            }
        }

    }
}
