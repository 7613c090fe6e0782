/*
 * Supports the main window's performance viewer. It locates the codec engine and helper
 * executables under a performance app folder and probes them. It builds JSON MESSAGE_TO payloads
 * that SendBroadCastMessage delivers to hosts, and builds quoted command lines that start the chat
 * tool. Other processes are signalled through named manual-reset events and detected through named
 * mutexes, both keyed by machine id. Background housekeeping trims auto-recorded mp4 files to a
 * size limit and deletes dated log folders, then reschedules itself daily. The rest switches light
 * and dark themes, follows the system theme through a static event, and validates computer names
 * and personal keys from setup screens.
 */
using System;
using System.Windows;
using System.Media;
using GalviRio.CommonClasses;
using System.Timers;
using System.Diagnostics;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Resources;
using System.Runtime.Versioning;
using System.Windows.Controls;
using System.Security.Principal;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        public void SendWhiteBoardDataMessageToPerformanceHost(string performanceWhiteBoardViewerMsg, string hostMachineID)
        {
            try
            {
                // An unknown machine id yields null, and then nothing is sent or logged. The send
                // is silent rather than an error.
                RemoteHostModel hosItemWithMachineID = GetHosItemWithMachineID(hostMachineID);
                if (hosItemWithMachineID != null)
                {
                    // The recipient id is the host's stored MachineID as is. Unlike the settings
                    // broadcast, it is not passed through MachineIDToPerformanceHost.
                    PerformanceWhiteBoardDataMessageTO performanceWhiteBoardDataMessageTO = new PerformanceWhiteBoardDataMessageTO
                    {
                        message_type = "MESSAGE_TO",
                        to_machine_id = hosItemWithMachineID.MachineID,
                        to_username = hosItemWithMachineID.UserName
                    };
                    PerformanceWhiteBoardDataMessageToDetails performanceWhiteBoardDataMessageToDetails = new PerformanceWhiteBoardDataMessageToDetails();
                    performanceWhiteBoardDataMessageToDetails.type = "Whiteboard";
                    // The whiteboard text travels base64-encoded inside the JSON, so its own
                    // quotes and control characters cannot break the serialized envelope.
                    performanceWhiteBoardDataMessageToDetails.whiteboard_data = UnicodeConversionUtility.GetInstance.ConvertToBase64(performanceWhiteBoardViewerMsg);
                    performanceWhiteBoardDataMessageTO.message_details = performanceWhiteBoardDataMessageToDetails;
                    string whiteBoardMessage = JsonConvert.SerializeObject(performanceWhiteBoardDataMessageTO);
                    SendBroadCastMessage(whiteBoardMessage);
                    Log.WriteLogFile("Performance Viewer Launch Whiteboard MsgTo Sent " + whiteBoardMessage);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendWhiteBoardDataMessageToPerformanceHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether the codec engine is usable. It returns true only when the executable
        /// exists in the performance app folder and a trial run of it exits with code "50". A
        /// missing folder, a missing file, any other exit code or an exception all give false.
        /// </summary>
        private bool IsCodecFileExists()
        {
            try
            {
                string performanceRpcAppDir = GetPerformanceRpcAppDir();
                if (!string.IsNullOrEmpty(performanceRpcAppDir))
                {
                    string codecFilePath = Path.Combine(performanceRpcAppDir, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine) + ".exe");
                    if (File.Exists(codecFilePath))
                    {

                        // CheckCodecSupportFilesExists returns an empty string when the run
                        // failed, so failures also take this false branch.
                        if (!string.Equals(this.CheckCodecSupportFilesExists(codecFilePath), "50"))
                        {
                            Log.WriteLogFile("On checking supporting file the codec exit code obtained is not equal to 50");
                            return false;
                        }
                        return true;
                    }
                    Log.WriteLogFile("RPCCodecEngine doesn't exist - IsCodecFilesExist [" + codecFilePath + "]");
                }
                else
                {
                    Log.WriteLogFile("RPCCodecEngine directory doesn't exist - IsCodecFilesExist [" + performanceRpcAppDir + "]");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception occurred at IsCodecFileExists" + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Runs the codec executable once with no arguments and returns its exit code as text, or
        /// an empty string if starting or reading the code throws. The wait is bounded at five
        /// seconds. If the process is still running then, reading ExitCode throws, the catch logs
        /// it, and the caller receives the empty string.
        /// </summary>
        private string CheckCodecSupportFilesExists(string codecFilePath)
        {
            Log.WriteLogFile("CheckCodecSupportFilesExists");
            string exitCode = string.Empty;
            using (Process process = new Process())
            {
                try
                {
                    process.StartInfo.FileName = codecFilePath;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.UseShellExecute = false;
                    // SetErrorMode returns the previous mode. The inner call therefore sets the
                    // system default and yields the old flags, and the outer call adds the flags
                    // that suppress Windows fault and file-open dialogs, so a crash or a missing
                    // dependency cannot block on a modal box.
                    NativeMethods.SetErrorMode(NativeMethods.SetErrorMode(ErrorModes.SYSTEM_DEFAULT) | ErrorModes.SEM_NOGPFAULTERRORBOX | ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);
                    process.Start();
                    process.WaitForExit(5000);
                    exitCode = process.ExitCode.ToString();
                    Log.WriteLogFile("CCSF result: [" + exitCode + "]");
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception occurred on RPCCodecEngine launching: " + ex.ToString());
                }
            }
            return exitCode;
        }
        /// <summary>
        /// Builds the folder that holds the performance executables. Store installs use the
        /// application data path and other installs use the application path, followed by the
        /// performance folder and the rpc app subfolder joined with a backslash. The base path is
        /// joined by plain concatenation, so it must already end in a separator.
        /// </summary>
        private string GetPerformanceRpcAppDir()
        {
            string basePath = string.Empty;

            if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
            {
                basePath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
            }
            else
            {
                basePath = GetApplicationPath();
            }

            return basePath + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceFolder) + "\\" + SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceRpcAppFolder);
        }

        /// <summary>
        /// Reads the FileVersion resource of the codec engine executable. When the resource is
        /// null, or reading throws (for example because the file is missing), the fixed literal
        /// below is returned, so callers always get a version string.
        /// </summary>
        public string GetCodecEngineAssemblyVersion()
        {
            try
            {
                string performanceRpcAppDir = this.GetPerformanceRpcAppDir();
                string codecFilePath = Path.Combine(performanceRpcAppDir, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine) + ".exe");
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(codecFilePath);
                if (versionInfo.FileVersion != null)
                {
                    return versionInfo.FileVersion;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetCodecEngineAssemblyVersion : " + ex.ToString());
            }
            return "1.0.282.0";
        }

        /// <summary>
        /// Runs HardwareMonitorUtility.exe from the performance app folder with a fixed argument
        /// and stores its exit code in PerformanceHardWareStatus. If the exe is absent, only a log
        /// line is written and the status is left unchanged.
        /// </summary>
        private void LaunchHardWareMonitorUtility()
        {
            try
            {
                string performanceRpcAppDir = this.GetPerformanceRpcAppDir();
                string exeFilePath = Path.Combine(performanceRpcAppDir, "HardwareMonitorUtility.exe");
                if (File.Exists(exeFilePath))
                {
                    string arguments = "c79a4e0d-9f16-4a8a-9ef3-97d1168bda8c";
                    using (Process process = new Process())
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = exeFilePath,
                            Arguments = arguments,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true,
                        };

                        process.StartInfo = startInfo;
                        try
                        {

                            if (process.Start())
                            {
                                // WaitForExit has no timeout here, so the calling thread blocks
                                // until the utility ends.
                                process.WaitForExit();
                                // The signed exit code is cast to uint, so a negative code wraps:
                                // -1 becomes 4294967295.
                                this.PerformanceHardWareStatus = (uint)process.ExitCode;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception occurred on launching HardWareMonitorUtility: " + ex.Message);

                        }
                    }
                    return;
                }
                Log.WriteLogFile("Launch HardWare Monitor Utility exe doesn't exists at : " + exeFilePath);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LaunchHardWareMonitorUtility : " + ex.ToString());
            }
        }

        /// <summary>
        /// Maps a connection's machine id to the id the performance host is addressed by.
        /// Deep-integrated hosts keep the plain id; others get the "PH_" prefix, so "ABC" becomes
        /// "PH_ABC".
        /// </summary>
        private string MachineIDToPerformanceHost(string machineID, bool isHostServiceDeepIntegrated)
        {
            if (isHostServiceDeepIntegrated)
            {
                return machineID;
            }
            return "PH_" + machineID;
        }

        /// <summary>
        /// Reverses MachineIDToPerformanceHost by stripping a leading "PH_". The length must exceed
        /// 3, so "PH_ABC" becomes "ABC" while "PH_" alone and ids without the prefix come back
        /// unchanged. Null or blank input is returned as is.
        /// </summary>
        private string MachineIDFromPerformanceHost(string machineID)
        {
            if (!string.IsNullOrWhiteSpace(machineID) && machineID.Length > 3)
            {
                string prefix = machineID.Substring(0, 3);
                if (prefix == "PH_")
                {
                    machineID = machineID.Substring(3);
                }
            }
            return machineID;
        }

        /// <summary>
        /// Signals shutdown for one connection in a fixed order: the codec engine exit event first,
        /// then chat close for the id with "_Chat" appended, then the file-transfer abort event.
        /// Only closeMachineID is used to build the names.
        /// </summary>
        private void TriggerCodecProcessExitEvents(string hostMachineID, string closeMachineID)
        {
            this.SetCodeEngineExitAbortEvent(closeMachineID);
            this.CloseChatApp(closeMachineID + "_Chat");
            this.SetFTAbortEvent(closeMachineID);
        }

        /// <summary>
        /// Opens or creates the named manual-reset event for this machine id and sets it. A
        /// manual-reset event stays signalled, so a process that starts waiting later still sees
        /// it. Any failure is swallowed without logging.
        /// </summary>
        private void SetCodeEngineExitAbortEvent(string machineId)
        {
            try
            {
                string eventName = PredefinedGlobalEvents.GetInstance.EVENT_EXIT_ABORT_TO_CODEC_ENGINE_VIEWER + machineId;
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                eventWaitHandle.Set();
                Log.WriteLogFile("Performance Viewer Exit Connection Event set : " + eventName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as the abort event, but with the abnormal-exit event name, so the codec
        /// engine can tell an abnormal close from a normal one.
        /// </summary>
        private void SetCodeEngineExitAbnormalEvent(string machineId)
        {
            try
            {
                string eventName = PredefinedGlobalEvents.GetInstance.EVENT_EXIT_ABNORMAL_TO_CODEC_ENGINE_VIEWER + machineId;
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                eventWaitHandle.Set();
                Log.WriteLogFile("Performance Viewer Abnormal Exit Connection Event set : " + eventName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the chat exit event only when a mutex named with the global prefix plus this id
        /// exists, so no event is created when no chat process holds that name.
        /// </summary>
        private void CloseChatApp(string machineId)
        {
            if (this.IsPerformanceAppsRunning(PredefinedGlobalEvents.PrefixForGlobalEvents + machineId))
            {
                this.SetChatExitEvent(machineId);
            }
        }

        private void SetChatExitEvent(string machineId)
        {
            try
            {
                string eventName = PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_CODE_CHAT + machineId;
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                eventWaitHandle.Set();
                Log.WriteLogFile("Chat Exit Event is Set - " + eventName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets a named event asking the chat process for this id to come to the foreground.
        /// Failures are ignored.
        /// </summary>
        private void SetBringToFrontChatEvent(string machineId)
        {
            try
            {
                string eventName = PredefinedGlobalEvents.GetInstance.EVENT_BRING_TO_FRONT_CHAT + machineId;
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                eventWaitHandle.Set();
                Log.WriteLogFile("Chat Bring To front Event is Set - " + eventName);
            }
            catch (Exception)
            {
            }
        }

        private void SetFTAbortEvent(string machineId)
        {
            try
            {
                // The file-transfer abort name uses a literal prefix rather than the
                // PredefinedGlobalEvents table, so it carries no global event prefix.
                string eventName = "RPC-FTU-Abort-" + machineId;
                EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                eventWaitHandle.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when a mutex with the given name already exists, which is how a running
        /// helper process is detected. The opened handle is disposed at once, and any exception
        /// counts as not running.
        /// </summary>
        public bool IsPerformanceAppsRunning(string machineId)
        {
            bool result = false;
            try
            {
                Mutex mutex;
                result = Mutex.TryOpenExisting(machineId, out mutex);
                if (mutex != null) mutex.Dispose();
            }
            catch
            {
            }
            return result;
        }

        public void OnErrorReportLogNotified(int status, string message)
        {
            Log.WriteLogFile("OnErrorReportLogNotified : " + status.ToString());
        }

        /// <summary>
        /// Pushes the current per-device settings to every performance connection. Print, reboot
        /// and recording default to "1" unless the INI holds "0"; tray hiding and system auth
        /// default to "0" unless it holds "1"; file transfer is allowed unless "0".
        /// </summary>
        private void HandleUserComputerSettingChangeForPerformance()
        {
            string deviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string remotePrint = (ConfigurationIniFile.GetInstance.Read("remote_print", deviceId) == "0") ? "0" : "1";
            string remoteReboot = (ConfigurationIniFile.GetInstance.Read("RemoteReboot", deviceId) == "0") ? "0" : "1";
            string sessionRecording = (ConfigurationIniFile.GetInstance.Read("session_recording", deviceId) == "0") ? "0" : "1";
            string trayHidden = (ConfigurationIniFile.GetInstance.Read("hideTray", deviceId) == "1") ? "1" : "0";
            // Here the device id is the key and "AWL" the section, the reverse of the other reads.
            string systemAuth = (ConfigurationIniFile.GetInstance.Read(deviceId, "AWL") == "1") ? "1" : "0";
            bool isFileTransferAllowed = !(ConfigurationIniFile.GetInstance.Read("FTAllowed", deviceId) == "0");
            List<CodeEngineConnectionDetails> allCodeEngineConnectionDetailsFromList = this.GetAllCodeEngineConnectionDetailsFromList();
            if (allCodeEngineConnectionDetailsFromList != null)
            {
                List<string> list = new List<string>();
                foreach (CodeEngineConnectionDetails codeEngineConnectionDetails in allCodeEngineConnectionDetailsFromList)
                {
                    // Only connected sessions get the pipe command, for example
                    // "fTransfer:1,hTray:0,rPrint:1,rReboot:1,sAuth:0,sRecording:1"; the broadcast
                    // below is queued for every entry, connected or not.
                    if (codeEngineConnectionDetails.IsConnected)
                    {
                        // The numeric file-transfer mode combines the connection's policy id, its
                        // own EnableFT flag and the device-wide FTAllowed setting.
                        int enableFileTransferModeValue = this.GetEnableFileTransferModeValue(codeEngineConnectionDetails.PolicyUniqueId, codeEngineConnectionDetails.EnableFT, isFileTransferAllowed);
                        string webSettings = string.Format("fTransfer:{0},hTray:{1},rPrint:{2},rReboot:{3},sAuth:{4},sRecording:{5}", new object[]
                                {
                                    enableFileTransferModeValue,
                                    trayHidden,
                                    remotePrint,
                                    remoteReboot,
                                    systemAuth,
                                    sessionRecording
                                });
                        this.SendPipeDataToCodecEngine(RemotePCPerformanceGeneralCommands.UserWebSettingChange, webSettings, codeEngineConnectionDetails.MachineID, codeEngineConnectionDetails.UserTopic);
                    }
                    PerformanceViewerMsgToMessageDetailsClass performanceViewerMsgToMessageDetailsClass = new PerformanceViewerMsgToMessageDetailsClass
                    {
                        msg = "userWebSettingChange?enableRemotePrint=" + remotePrint
                    };
                    // Adds the logged-in user's data to the details by reference before
                    // serialization, so it ends up in the JSON below.
                    this.AppendLoginUserData(ref performanceViewerMsgToMessageDetailsClass, codeEngineConnectionDetails.UserTopic);
                    string item = JsonConvert.SerializeObject(new PerformanceViewerMsgToClass
                    {
                        message_type = "MESSAGE_TO",
                        message_details = performanceViewerMsgToMessageDetailsClass,
                        to_machine_id = this.MachineIDToPerformanceHost(codeEngineConnectionDetails.MachineID, codeEngineConnectionDetails.isHostServiceDeepIntegrated),
                        to_username = codeEngineConnectionDetails.UserTopic
                    });
                    list.Add(item);
                }
                // All queued messages go out in a single SendBroadCastMessage call, and nothing is
                // sent when the connection list is empty.
                if (list.Count > 0)
                {
                    this.SendBroadCastMessage(list);
                    Log.WriteLogFile("Performance Viewer User Computer Setting MsgTo Sent");
                }
            }
        }

        private void ParsePerformanceHostStartChatDetails(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            // The raw websocket JSON is deserialized again into chat-specific details. A null
            // result launches nothing.
            PerformanceStartChatClientMsgDetails performanceStartChatClientMsgDetails = JsonConvert.DeserializeObject<PerformanceStartChatClientMsgDetails>(json);
            if (performanceStartChatClientMsgDetails != null)
            {
                string performanceChatClientCommandLineArgs = this.GetPerformanceChatClientCommandLineArgs(phDetailsJsonObj, performanceStartChatClientMsgDetails);
                this.LaunchPerformanceChatExe(performanceChatClientCommandLineArgs);
            }
        }

        /// <summary>
        /// Builds the chat tool's argument string for a host that asked to start chat. The sender's
        /// id is stripped of "PH_" and looked up among codec connections. An unknown or
        /// disconnected host yields an empty string, which LaunchPerformanceChatExe ignores.
        /// </summary>
        public string GetPerformanceChatClientCommandLineArgs(PerformanceHostWebsocketJson phDetailsJsonObj, PerformanceStartChatClientMsgDetails perfChatMsgDetailsObj)
        {
            string mId = this.MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            CodeEngineConnectionDetails codeEngineConnectionDetailsFromList = this.GetCodeEngineConnectionDetailsFromList(mId);
            if (codeEngineConnectionDetailsFromList != null && codeEngineConnectionDetailsFromList.IsConnected)
            {
                string viewerId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                // For host "ABC" and viewer ID "123", this gives "PH_ABC_PV_123_Chat", the id the
                // chat process is started with.
                string machineId = "PH_" + mId + "_PV_" + viewerId + "_Chat";
                string bestProxy = perfChatMsgDetailsObj.serverUrl;
                string connectionId = perfChatMsgDetailsObj.connectionId;
                string remoteOS = string.Empty;
                string hostName = string.Empty;
                string from_username = phDetailsJsonObj.from_username;
                string hostVersion = perfChatMsgDetailsObj.hostVersion;
                RemoteHostModel codecHostItemFromData = this.GetCodecHostItemFromData(phDetailsJsonObj);
                if (codecHostItemFromData != null)
                {
                    hostName = codecHostItemFromData.HostName;
                    // Host name and OS are optional. If the host item is not found, both stay
                    // empty and GetPerformanceChatCmd omits their parameters.
                    remoteOS = this.ConvertHostOSToRemoteOS(codecHostItemFromData.HostOS);
                }
                return this.GetPerformanceChatCmd(machineId, bestProxy, connectionId, remoteOS, hostName, from_username, hostVersion, false);
            }
            return string.Empty;
        }

        /// <summary>
        /// Assembles one query-string-like argument wrapped in double quotes, escaping each value
        /// with the command-line rules below. Attended sessions take the token from the host user's
        /// section; others take the viewer token and add token_owner.
        /// </summary>
        private string GetPerformanceChatCmd(string machineId, string bestProxy, string connectionId, string remoteOS, string hostName, string hostUserName, string hostVersion, bool isAttended = false)
        {
            string deviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string accessToken = isAttended ? ConfigurationIniFile.GetInstance.Read("Access_token", hostUserName) : ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            string tokenOwner = ConfigurationIniFile.GetInstance.Read(deviceId, "AT");
            string endPoint = hostUserName;
            // token_owner is the device's stored AT entry when it is non-blank, and otherwise
            // falls back to the host user name.
            if (!string.IsNullOrWhiteSpace(tokenOwner))
            {
                if (endPoint != tokenOwner)
                {
                    endPoint = tokenOwner;
                }
            }
            string queryString = "action=connect_to_host_machine&serverEndpoint=wss://" + EscapeArgumentQuotes(bestProxy) + "/proxy/connect&username=" + EscapeArgumentQuotes(hostUserName) + "&machine_id=" + EscapeArgumentQuotes(machineId) + "&aesKey=" + EscapeArgumentQuotes(hostUserName) + "&token=" + EscapeArgumentQuotes(accessToken) + "&connection_id=" + EscapeArgumentQuotes(connectionId) + "&socketCount=1";
            if (!isAttended)
            {
                queryString = queryString + "&token_owner=" + EscapeArgumentQuotes(endPoint);
            }
            if (!string.IsNullOrEmpty(hostName))
            {
                // The machine name is wrapped in escaped quotes so spaces survive. Its trailing
                // backslashes are doubled first, so "PC\" cannot swallow the closing \".
                queryString = queryString + "&remote_machine_name=\\\"" + EscapeTrailingBackslashes(EscapeArgumentQuotes(hostName)) + "\\\"";
            }
            if (!string.IsNullOrEmpty(remoteOS))
            {
                queryString = queryString + "&remote_os=" + EscapeArgumentQuotes(remoteOS);
            }
            if (!string.IsNullOrEmpty(PredefinedGlobalEvents.PrefixForGlobalEvents))
            {
                // The event prefix is appended unescaped, so the chat process builds the same
                // global event names as this one.
                queryString = queryString + "&eventPrefix=" + PredefinedGlobalEvents.PrefixForGlobalEvents;
            }
            if (!string.IsNullOrEmpty(hostVersion))
            {
                queryString = this.AppendRemoteVersion(queryString, hostVersion);
            }
            // Trailing backslashes are doubled before the outer closing quote, so that quote still
            // ends the argument when the string ends in "\".
            return "\"" + EscapeTrailingBackslashes(queryString) + "\"";
        }

        /// <summary>
        /// Escapes quotes for a Windows command-line argument. Each quote gets a backslash, and any
        /// backslashes directly before it are doubled. For example a"b becomes a\"b, and a\"b
        /// becomes a\\\"b. Null and empty input are returned unchanged.
        /// </summary>
        private static string EscapeArgumentQuotes(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return System.Text.RegularExpressions.Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
        }

        /// <summary>
        /// Doubles only the run of backslashes at the very end, so C:\dir\ becomes C:\dir\\.
        /// Backslashes elsewhere are untouched.
        /// </summary>
        private static string EscapeTrailingBackslashes(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return System.Text.RegularExpressions.Regex.Replace(value, "(\\\\+)\\z", "$1$1");
        }

        /// <summary>
        /// Starts the chat executable from the Tools subfolder with the prepared argument string.
        /// An empty argument string means no chat should start, and a missing exe is only logged.
        /// </summary>
        private void LaunchPerformanceChatExe(string cmdLine)
        {
            if (!string.IsNullOrEmpty(cmdLine))
            {
                string chatExePath = Path.Combine(GetPerformanceRpcAppDir(), "Tools", SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecChat) + ".exe");
                if (File.Exists(chatExePath))
                {
                    // The path is quoted so a folder with spaces is passed as one file name.
                    chatExePath = "\"" + chatExePath + "\"";
                    using (Process process = Process.Start(new ProcessStartInfo(chatExePath, cmdLine)))
                    {
                        Log.WriteLogFile("RPC : Codec Chat Launched with pid : " + process.Id.ToString());
                        // The token value is masked with *** before logging, so the access token
                        // is not written to the log.
                        Log.WriteLogFile("RPC : Codec Chat Launched with cmd : " + System.Text.RegularExpressions.Regex.Replace(cmdLine, "token=[^&\"]*", "token=***"));
                        return;
                    }
                }
                Log.WriteLogFile("Performance Viewer Chat exe doesn't exists : " + chatExePath);
            }
        }
        /// <summary>
        /// Adds remote_version only when the host version parses equal to exactly 1.0.183.0. Any
        /// other version, including higher ones, leaves the arguments unchanged.
        /// </summary>
        private string AppendRemoteVersion(string args, string remoteVersion)
        {
            VersionInfo versionInfo = new VersionInfo(remoteVersion);
            VersionInfo versionInfo2 = new VersionInfo(1U, 0U, 183U, 0U);
            if (!string.IsNullOrEmpty(remoteVersion) && versionInfo == versionInfo2)
            {
                args = args + "&remote_version=" + EscapeArgumentQuotes(remoteVersion);
            }
            return args;
        }

        /// <summary>
        /// Enforces the per-device size limit on automatic recordings. It acts only when
        /// RecordingAutomatically is "1" and the limit is positive, and it deletes old files only
        /// when CanProceedPerformanceFilesCleanup agrees.
        /// </summary>
        private void CheckForStorageCleanupForPerformanceAutoRecording()
        {
            try
            {
                string deviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                bool isRecordingAutomatically = ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", deviceId) == "1";
                string recordingLimit = ConfigurationIniFile.GetInstance.Read("RecordingLimit", deviceId);
                if (string.IsNullOrEmpty(recordingLimit))
                {
                    recordingLimit = "0";
                }
                if (isRecordingAutomatically)
                {
                    int recordingLimitInMB = 0;
                    int.TryParse(recordingLimit, out recordingLimitInMB);
                    // The limit is in megabytes. A missing, zero, negative or non-numeric value
                    // leaves recordingLimitInMB at 0, which turns cleanup off.
                    if (recordingLimitInMB > 0)
                    {
                        // GetViewerRecordingPath resolves the folder for this device. A missing
                        // folder makes the DirectoryInfo scans throw, which the catch below logs.
                        string viewerRecordingPath = this.GetViewerRecordingPath(deviceId);
                        if (this.CanProceedPerformanceFilesCleanup(new DirectoryInfo(viewerRecordingPath), recordingLimitInMB))
                        {
                            this.DeletePerformanceFiles(viewerRecordingPath, recordingLimitInMB);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckforStorageCleanupForPerformanceAutoRecording : " + ex.ToString());
            }
        }

        /// <summary>
        /// Decides whether more files may be deleted. The answer is no when exactly one unlocked
        /// mp4 remains, or when the total size in megabytes is below maxSize. For limit 500 with
        /// 620 MB and three free files it returns true; at 480 MB it returns false.
        /// </summary>
        private bool CanProceedPerformanceFilesCleanup(DirectoryInfo dInfo, int maxSize)
        {
            if (this.GetPerformanceFilesNotinUse(dInfo).Length == 1)
            {
                return false;
            }
            if (this.GetTotalPerformanceFileSize(dInfo) < maxSize)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lists the top-level *.mp4 files that no other handle has open. Files still being
        /// recorded are never offered for deletion.
        /// </summary>
        private FileInfo[] GetPerformanceFilesNotinUse(DirectoryInfo dInfo)
        {
            return (from file in dInfo.GetFiles("*.mp4")
                    where this.IsPerformanceFileNotinUse(file)
                    select file).ToArray<FileInfo>();
        }
        /// <summary>
        /// Opening with FileShare.None succeeds only when no other process has the file open. The
        /// handle is closed at once. Only IOException counts as in use; other exceptions propagate
        /// to the caller's catch.
        /// </summary>
        private bool IsPerformanceFileNotinUse(FileInfo file)
        {
            try
            {
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
            }
            return false;
        }
        /// <summary>
        /// Sums the size of every file, of any type, in the folder and its subfolders recursively,
        /// and returns decimal megabytes. For example, 620,000,000 bytes gives 620.0. The total can
        /// therefore exceed what the mp4 files alone take.
        /// </summary>
        private double GetTotalPerformanceFileSize(DirectoryInfo dInfo)
        {
            double totalSize = 0.0;
            foreach (FileInfo fileInfo in dInfo.GetFiles())
            {
                totalSize += fileInfo.Length;
            }
            foreach (DirectoryInfo subDirectory in dInfo.GetDirectories())
            {
                totalSize += this.GetTotalPerformanceFileSize(subDirectory);
            }
            return totalSize / 1000000.0;
        }

        /// <summary>
        /// Deletes unlocked mp4 files oldest first by creation time. After each deletion it
        /// re-evaluates the stop rule, so it stops as soon as the total drops below the limit or
        /// one free file is left. A file that fails to delete is logged and the next one is tried.
        /// </summary>
        private void DeletePerformanceFiles(string path, int maxSize)
        {
            DirectoryInfo dInfo = new DirectoryInfo(path);
            foreach (FileInfo fileInfo in (from f in this.GetPerformanceFilesNotinUse(dInfo)
                                           orderby f.CreationTime
                                           select f).ToList<FileInfo>())
            {
                try
                {
                    fileInfo.Delete();
                    if (!this.CanProceedPerformanceFilesCleanup(dInfo, maxSize))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ DeletePerformanceFiles : " + ex.ToString());
                }
            }
        }
        /// <summary>
        /// Starts viewer log cleanup now, or about one day later when canDeleteNow is false. Each
        /// cleanup run ends by calling this again with false, so a single call starts a repeating
        /// daily cycle, and every call with true starts its own cycle.
        /// </summary>
        public void CleanupCodecLogs(bool canDeleteNow = true)
        {
            try
            {
                if (canDeleteNow)
                {
                    this.CleanupCodecLogThread();
                }
                else
                {
                    // The delay is the span from now to the same time tomorrow, about 24 hours.
                    // The continuation runs on a thread-pool thread.
                    Task.Delay(DateTime.Now.AddDays(1.0) - DateTime.Now).ContinueWith(delegate (Task x)
                    {
                        this.CleanupCodecLogThread();
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CleanupCodecLogs [" + ex.ToString() + "]");
            }
        }

        private void CleanupCodecLogThread()
        {
            try
            {
                // A background thread does not keep the process alive at exit, so a cleanup in
                // progress is abandoned when the app closes.
                new Thread(new ThreadStart(this.CleanupPerformanceViewerLogs))
                {
                    IsBackground = true
                }.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ cleanupCodecLogThread [" + ex.ToString() + "]");
            }
        }

        private void CleanupPerformanceViewerLogs()
        {
            try
            {
                string folderFileName = SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDisplayFolder);
                // For this product type two log folders under strApplicationDataFolderPath are
                // cleaned; every other type cleans one Viewer\Logs folder under strAppdataFolder.
                if (ProductInfo.ProductType == ProductTypeEnum.OmniPC_Home)
                {
                    string logPath = Path.Combine(this.strApplicationDataFolderPath, folderFileName + " Viewer", "Logs");
                    string logPath2 = Path.Combine(this.strApplicationDataFolderPath, folderFileName, "Logs");
                    this.CleanupCodecLogDirectory(logPath);
                    this.CleanupCodecLogDirectory(logPath2);
                }
                else
                {
                    string logPath3 = Path.Combine(this.strAppdataFolder, folderFileName, "Viewer", "Logs");
                    this.CleanupCodecLogDirectory(logPath3);
                }
                // Schedules the next run a day later. This is what makes the cleanup recur.
                this.CleanupCodecLogs(false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ cleanupPerformanceViewerLogs [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Removes dated subfolders of a log folder when they are more than five days old. Each
        /// subfolder name is parsed as a date with current culture rules; names that do not parse
        /// throw and are skipped silently. Any other failure inside the loop is also swallowed.
        /// </summary>
        private void CleanupCodecLogDirectory(string logPath)
        {
            try
            {
                if (System.IO.Directory.Exists(logPath))
                {
                    try
                    {
                        System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(logPath);
                        foreach (DirectoryInfo directoryInfo2 in directoryInfo.GetDirectories())
                        {
                            try
                            {
                                // A parsed date is midnight, so a folder dated exactly five days
                                // back is already older than now minus five days (unless now is
                                // exactly midnight) and gets deleted. A folder dated four days
                                // back is kept.
                                if (Convert.ToDateTime(directoryInfo2.Name) < DateTime.Now.AddDays(-5.0))
                                {
                                    this.ForceDeleteDirectory(directoryInfo2.FullName);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ cleanupCodecLogDirectory [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Deletes a folder tree even when items are read-only or hidden. It walks the tree with an
        /// explicit stack, clearing attributes on each folder and file and deleting the files. The
        /// final recursive delete then removes the emptied folders.
        /// </summary>
        private void ForceDeleteDirectory(string path)
        {
            DirectoryInfo directoryInfo;
            Stack<DirectoryInfo> stack = new Stack<DirectoryInfo>();
            directoryInfo = new DirectoryInfo(path);
            stack.Push(directoryInfo);
            while (stack.Count > 0)
            {
                DirectoryInfo directoryInfo2 = stack.Pop();
                // Clearing ReadOnly on the directories too lets the final Delete(true) remove
                // them; a read-only folder would otherwise stop it.
                directoryInfo2.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                foreach (DirectoryInfo item in directoryInfo2.GetDirectories())
                {
                    stack.Push(item);
                }
                foreach (FileInfo fileInfo in directoryInfo2.GetFiles())
                {
                    fileInfo.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive);
                    fileInfo.Delete();
                }
            }
            directoryInfo.Delete(true);
        }
        /// <summary>
        /// Saves the chosen theme and applies it. Any value other than "Dark" is treated as Light.
        /// The saved setting and the title-bar update always happen; the resource swap, global
        /// event and tray icon refresh happen only when the opposite theme's dictionary is still
        /// merged.
        /// </summary>
        public void SwitchTheme(string theme)
        {
            try
            {

                ConfigurationIniFile.GetInstance.Write("CurrentTheme", theme, "General Settings");
                string themeToRemove = (theme == "Dark") ? "LightTheme.xaml" : "DarkTheme.xaml";
                string themePath = (theme == "Dark") ? "Styles/DarkTheme.xaml" : "Styles/LightTheme.xaml";
                Collection<ResourceDictionary> mergedDictionaries = Application.Current.Resources.MergedDictionaries;
                // Invoke is synchronous, so the title bar is updated before the resource
                // dictionaries change.
                this.Dispatcher.Invoke(new Action(() =>
                  {
                      SetThemeToTitleBar(Application.Current.MainWindow, theme);
                  }));
                // The dictionary is found by the file name in its Source. If the requested theme
                // is already active, the opposite file is absent and nothing is swapped.
                ResourceDictionary resourceDictionary = mergedDictionaries.FirstOrDefault(delegate (ResourceDictionary d)
                {
                    return d.Source != null && d.Source.OriginalString.Contains(themeToRemove);
                });
                if (resourceDictionary != null)
                {
                    mergedDictionaries.Remove(resourceDictionary);
                    ResourceDictionary item = new ResourceDictionary
                    {
                        Source = new Uri(themePath, UriKind.Relative)
                    };
                    mergedDictionaries.Add(item);
                    // The named global event tells other modules to reload their theme. It is a
                    // manual-reset event, so it stays set after this call.
                    EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_DRAK_LIGHT_THEME);
                    eventWaitHandle.Set();
                    Log.WriteLogFile("## DarkAndLightTheme : For All Modules Theme Change Event Set " + PredefinedGlobalEvents.GetInstance.EVENT_CHANGE_DRAK_LIGHT_THEME);
                    if (this.TrayNotifyIconObj != null)
                    {
                        this.TrayNotifyIconObj.ChangeTrayIconUI();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("DarkAndLightTheme : Theme -> { " + theme + " }: E @ SwitchTheme : " + ex.ToString());
            }
        }
        /// <summary>
        /// Starts following the Windows theme when EnableSystemTheme is "1" in General Settings. It
        /// does not apply the current theme immediately.
        /// </summary>
        public void IsSystemThemeEnabled()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("EnableSystemTheme", "General Settings") == "1")
                {
                    SetSystemThemeTrigger();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ IsSystemThemeEnabled [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// The flag keeps the handler from being added twice to the static SystemEvents event,
        /// which would otherwise switch the theme twice per change.
        /// </summary>
        public void SetSystemThemeTrigger()
        {
            if (!SystemThemeEventIsSet)
            {
                Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
                SystemThemeEventIsSet = true;
            }
        }
        /// <summary>
        /// Unsubscribes only when subscribed, keeping SystemThemeEventIsSet in step with the real
        /// subscription.
        /// </summary>
        public void RemoveSystemThemeTrigger()
        {
            if (SystemThemeEventIsSet)
            {
                Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
                SystemThemeEventIsSet = false;
            }
        }
        /// <summary>
        /// Only General preference changes trigger a re-check; other categories are ignored.
        /// </summary>
        private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                EnableSystemTheme();
            }
        }
        /// <summary>
        /// Picks Dark or Light from the current Windows app mode and routes it through SwitchTheme,
        /// so the INI setting is overwritten with the system's choice.
        /// </summary>
        public void EnableSystemTheme()
        {
            if (CommonMethods.GetInstance.IsWindowsInDarkMode())
            {
                SwitchTheme("Dark");
            }
            else
            {
                SwitchTheme("Light");
            }
        }
        /// <summary>
        /// Sets the DWM immersive dark-mode attribute on the window's native title bar, with 1 only
        /// for "Dark" and 0 otherwise. Nothing happens until the window has a handle.
        /// </summary>
        public void SetThemeToTitleBar(Window window, string enableDarkMode)
        {
            try
            {
                IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                if (hWnd != IntPtr.Zero)
                {
                    int enableBit = ((enableDarkMode == "Dark") == true) ? 1 : 0;
                    int size = sizeof(int);
                    DwmSetWindowAttribute(hWnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref enableBit, size);
                    if (CommonMethods.GetInstance.IsWindows10())
                    {
                        const uint WM_NCACTIVATE = 0x0086;
                        // On Windows 10 the frame does not repaint by itself. Sending an inactive
                        // and then an active WM_NCACTIVATE forces the title bar to redraw in the
                        // new mode.
                        SendMessage(hWnd, WM_NCACTIVATE, new IntPtr(0), IntPtr.Zero);
                        SendMessage(hWnd, WM_NCACTIVATE, new IntPtr(1), IntPtr.Zero);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("SetThemeToTitleBar : Theme -> { " + enableDarkMode + " }: E @ SwitchTheme : " + ex.ToString());
            }
        }
        /// <summary>
        /// Checks a computer name's length, its URL-encoded length and emoji content, and sets
        /// errorMsg on the first failure. Null or empty names pass here, because
        /// ValidateUserCredentials rejects blanks first. An exception is logged and also returns
        /// true.
        /// </summary>
        public bool ValidateConfigureComputerName(string machineName, ref string errorMsg)
        {
            try
            {
                if (!string.IsNullOrEmpty(machineName))
                {
                    if (machineName.Length < 1 || machineName.Length > 50)
                    {
                        errorMsg = GalviRio.Properties.strings.String_ComputerName1to50Char;
                        return false;
                    }
                    // URL encoding expands non-ASCII text. "My PC" encodes to 5 characters, but 20
                    // characters that take two UTF-8 bytes each encode to 120 and are rejected.
                    string value = System.Web.HttpUtility.UrlEncode(machineName);
                    if (value.Length < 1 || value.Length > 50)
                    {
                        errorMsg = GalviRio.Properties.strings.Strings_ComputerNameLong;
                        return false;
                    }
                    if (IsEmojiCharacter(machineName))
                    {
                        errorMsg = GalviRio.Properties.strings.Strings_ComputerNameEmojis;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateConfigureComputerName : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Validates a personal key in a fixed order and reports only the first failure, with
        /// errorType naming the field to highlight. New users skip all checks unless the call comes
        /// from setting the key. An exception is logged and returns true.
        /// </summary>
        public bool ValidatePersonalKey(string personalKey, string confirmPersonalKey, ref string errorMsg, ref PreConfiguration errorType, bool bFromSetPersonalkey = false)
        {
            try
            {
                if (IsNewUser() && !bFromSetPersonalkey)
                {
                    return true;
                }
                if (string.IsNullOrEmpty(personalKey))
                {
                    errorMsg = GalviRio.Properties.strings.String_EnterValidPK;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (personalKey.StartsWith(" ") || personalKey.EndsWith(" "))
                {
                    errorMsg = GalviRio.Properties.strings.String_KeyShouldNotStartWithSpace;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (personalKey.Length < 4 || personalKey.Length > 25)
                {
                    errorMsg = GalviRio.Properties.strings.String_KeyMin4to25Char;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (!CommonMethods.GetInstance.IsValidPersonalKey(personalKey))
                {
                    errorMsg = GalviRio.Properties.strings.String_PKError;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (System.Text.Encoding.UTF8.GetBytes(personalKey).Length > 100)
                {
                    errorMsg = GalviRio.Properties.strings.String_PersonalKeyLong;
                    errorType = PreConfiguration.HostKey;
                    return false;
                }
                else if (personalKey != confirmPersonalKey)
                {
                    errorMsg = GalviRio.Properties.strings.String_KeyNoMatchTry;
                    errorType = PreConfiguration.ConfirmHostKey;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidatePersonalKey : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Validates the setup form in order: blank name, a name already in the list, name format,
        /// and then the personal key only when isEntuser is false. The first failure sets errorMsg
        /// and errorType and returns false; an exception is logged and returns true.
        /// </summary>
        public bool ValidateUserCredentials(string hostDesc, bool isEntuser, string personalKey, string confirmPersonalKey, ref string errorMsg, ref PreConfiguration errorType)
        {
            try
            {
                if (string.IsNullOrEmpty(hostDesc))
                {
                    errorMsg = GalviRio.Properties.strings.String_ComputerNameCannotBlank;
                    errorType = PreConfiguration.HostDescription;
                    return false;
                }
                if (CheckMachineNameExistsinList(hostDesc))
                {
                    errorMsg = GalviRio.Properties.strings.String_ComputerNameExists;
                    errorType = PreConfiguration.HostDescription;
                    return false;
                }
                // ValidateConfigureComputerName sets only the message, so the field type is set
                // here.
                if (!ValidateConfigureComputerName(hostDesc, ref errorMsg))
                {
                    errorType = PreConfiguration.HostDescription;
                    return false;
                }
                if (!isEntuser && !ValidatePersonalKey(personalKey, confirmPersonalKey, ref errorMsg, ref errorType))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateUserCredentials : " + ex.ToString());
            }
            return true;
        }
    }
}
