/*
 * Runs performance-host (codec) connections from the main window. It builds a connection request
 * for a host, sends it as a broadcast MESSAGE_TO, and handles the host's replies, which arrive as
 * query-string messages such as startViewer or hostNotReady. A fresh request registers connection
 * details in the Connecting state and starts a 30-second response timer, which several of the
 * replies stop. On startViewer the code stores the proxy index, opens a named pipe on its own
 * thread and launches the codec engine process. Saved host credentials live in the Performance
 * Viewer JSON settings and in per-machine settings_<machineID>.json files, which the clear methods
 * remove for one machine or for all of them.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window
    {
        /// <summary>
        /// Maps the logged-in account's INI flags to a role label. The checks run in a fixed order
        /// and the first flag equal to "1" wins, so an account flagged both SuperAdmin and User
        /// gets "Super Admin". With no flag set the result is an empty string.
        /// GetPerformanceViewerConnectionMessageDetails only compares the result against "sub
        /// user".
        /// </summary>
        private string GetUserTypeInfoForPerformance()
        {
            string userType = string.Empty;
            // The current account name is also the INI section that holds the role flags read
            // below.
            string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (ConfigurationIniFile.GetInstance.Read("SuperAdmin", userName) == "1")
            {
                userType = "Super Admin";
            }
            else if (ConfigurationIniFile.GetInstance.Read("SubAdmin", userName) == "1")
            {
                userType = "Admin Sub User";
            }
            else if (ConfigurationIniFile.GetInstance.Read("SubUser", userName) == "1")
            {
                userType = "Sub User";
            }
            else if (ConfigurationIniFile.GetInstance.Read("User", userName) == "1")
            {
                userType = "User";
            }
            return userType;
        }

        /// <summary>
        /// Resets the JSON login and user-type settings by writing freshly constructed default
        /// objects. Failures are only logged, so the caller carries on either way.
        /// </summary>
        private void UpdatePerformanceViewerJsonLogout()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Updated Performance Viewer Json File during Logout");
                PerformanceViewerLogin loginSettings = new PerformanceViewerLogin();
                PerformanceViewerJson.GetInstance.UpdateJsonSettingOnLogin(loginSettings);

                PerformanceViewerGetUserType getUserType = new PerformanceViewerGetUserType();
                PerformanceViewerJson.GetInstance.UpdateJsonSettingUserType(getUserType);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonLogout : " + ex.ToString());
            }
        }
        /// <summary>
        /// Passes the host's machine ID, name and Windows-authentication support value to
        /// SyncJsonAndXmlCredentials so the JSON and XML credential stores agree.
        /// UpdateCodecHostAuthenticationSuccess calls it after writing a new credential entry.
        /// </summary>
        private void UpdatePerformanceViewerJsonCredentials(RemoteHostModel hostItem)
        {
            try
            {
                string macID = hostItem.MachineID;
                string hostName = hostItem.HostName;
                string windowsAuthSupport = ValidateWindowsAuthSupport(hostItem);
                Log.WriteLogFile("Performance Viewer : Sync Credentials during Authentication : " + hostName);


                PerformanceViewerJson.GetInstance.SyncJsonAndXmlCredentials(macID, hostName, windowsAuthSupport);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ UpdatePerformanceViewerJsonCredentials : " + ex.ToString());
            }
        }
        /// <summary>
        /// Drops one machine's saved authentication from the shared JSON settings, then deletes
        /// that machine's app-launcher file. Both steps sit in one try block, so an exception in
        /// the first skips the second.
        /// </summary>
        private void ClearPerformanceViewerJsonCredentialsWithMachineID(string machineID)
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Clear Credentials : " + machineID);

                PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(machineID);

                ClearPerformanceViewerAppLauncherJsonCredentialsWithMachineID(machineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerJsonCredentialsWithMachineID : " + ex.ToString());
            }
        }
        /// <summary>
        /// Deletes settings_&lt;machineID&gt;.json from the Performance Viewer folder under
        /// strApplicationDataFolderPath, and does so only when the product type is Codec. A missing
        /// file is not an error. For machineID "abc" the file removed is settings_abc.json in that
        /// folder.
        /// </summary>
        private void ClearPerformanceViewerAppLauncherJsonCredentialsWithMachineID(string machineID)
        {
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.Codec)
                {
                    return;
                }
                string filepath = strApplicationDataFolderPath + "\\RemotePC Performance Viewer\\settings_" + machineID + ".json";
                if (File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                    Log.WriteLogFile("Performance Viewer : App Launcher Clear Credentials : " + machineID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerAppLauncherJsonCredentialsWithMachineID : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears every saved authentication at once by passing null as the authentication setting
        /// to the JSON store.
        /// </summary>
        public void ClearPerformanceViewerJsonCredentials()
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Clear All Credentials");
                PerformanceViewerJson.GetInstance.UpdateJsonSettingAuthentication(null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerJsonCredentials : " + ex.ToString());
            }
        }
        /// <summary>
        /// Deletes every settings_*.json file in the Performance Viewer folder, and only for the
        /// Codec product type.
        /// </summary>
        public void ClearPerformanceViewerAppLauncherJsonCredentials()
        {
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.Codec)
                {
                    return;
                }
                Log.WriteLogFile("Performance Viewer : Clear All App Launcher Credentials");

                // GetFiles throws if the folder does not exist; that case lands in the outer catch
                // and is logged.
                string[] files = System.IO.Directory.GetFiles(strApplicationDataFolderPath + "\\RemotePC Performance Viewer", "settings_*.json");
                foreach (string file in files)
                {
                    // Each delete has its own try, so one locked or failing file does not stop the
                    // rest from being removed.
                    try
                    {                        
                        System.IO.File.Delete(file);
                        Log.WriteLogFile("Deleted: " + file);                        
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Failed to delete " + file + ": " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ ClearPerformanceViewerAppLauncherJsonCredentials : " + ex.ToString());
            }
        }
        /// <summary>
        /// Reports whether usable remembered credentials exist, and returns false outside the Codec
        /// product type or on any exception. With an empty machineID any entry counts; otherwise
        /// only the first entry whose machineID matches is checked.
        /// </summary>
        public bool IsCredentialsExistsInPerformanceJson(string machineID = "")
        {
            bool isCredentialsExists = false;
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.Codec)
                {
                    return false;
                }
                bool fileExists = false;
                PerformanceViewerSettingsJsonDetails jsonCredentials = PerformanceViewerJson.GetInstance.ReadSettingsJsonFile(out fileExists);
                if(jsonCredentials != null)
                {
                    List<PerformanceViewerSessionSettingsDetails> jsonCredentialsList = jsonCredentials.sessionSettings;
                    if(jsonCredentialsList != null && jsonCredentialsList.Count > 0)
                    {
                        if (string.IsNullOrEmpty(machineID))
                        {
                            foreach (PerformanceViewerSessionSettingsDetails cred in jsonCredentialsList)
                            {
                                // An entry counts only when remember is true and it holds a
                                // personal key, a V2 personal key, or both a user name and a
                                // password. A user name alone, for example, does not count.
                                if (cred.authentication.remember)
                                {
                                    if (!string.IsNullOrEmpty(cred.authentication.personalKey) || !string.IsNullOrEmpty(cred.authentication.personalKeyV2) || (!string.IsNullOrEmpty(cred.authentication.userName) && !string.IsNullOrEmpty(cred.authentication.password)))
                                    {
                                        isCredentialsExists = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When several entries share a machine ID, only the first one is
                            // considered.
                            PerformanceViewerSessionSettingsDetails detail = jsonCredentialsList.Where(x => x.machineID == machineID)?.FirstOrDefault();
                            if(detail != null && detail.authentication.remember)
                            {
                                if (!string.IsNullOrEmpty(detail.authentication.personalKey) || !string.IsNullOrEmpty(detail.authentication.personalKeyV2) || (!string.IsNullOrEmpty(detail.authentication.userName) && !string.IsNullOrEmpty(detail.authentication.password)))
                                {
                                    isCredentialsExists = true;
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Performance Viewer : E @ IsCredentialsExistsInPerformanceJson : " + ex.ToString());
            }
            return isCredentialsExists;
        }
        /// <summary>
        /// Hands a machine over to a classic connection by finding its host entry and running
        /// HostGridIconsClick with the given command. The entry may not be in the host list yet, so
        /// the method polls up to 12 times with 2-second sleeps between tries. That is 11 sleeps,
        /// about 22 seconds at most, and it blocks the calling thread.
        /// </summary>
        private void SwitchFromPerformanceToClassic(string machineId, RemotePCPerfSwitchCmd CmdType, bool isSendCancelMsgTo = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(machineId))
                {
                    for (int i = 0; i < 12; i++)
                    {
                        RemoteHostModel codecHostItem = null;
                        // A session that came from the resource scheduler is looked up in
                        // CompleteHostListScheduler by its Resource_Scheduler_Id. Any other
                        // session, or none at all, is looked up in CompleteHostList by machine ID.
                        ActiveConnectionDetails sessionDetails = GetDeatilsFromActiveConnectionListWithMachineID(machineId);
                        if (sessionDetails == null || string.IsNullOrEmpty(sessionDetails.Resource_Scheduler_Id))
                        {
                            codecHostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == machineId);
                        }
                        else
                        {
                            codecHostItem = CompleteHostListScheduler?.FirstOrDefault(x => !string.IsNullOrEmpty(x.ResourceSchedulerUid) && x.ResourceSchedulerUid == sessionDetails.Resource_Scheduler_Id);
                        }

                        if (codecHostItem != null)
                        {
                            // When asked to, the code tells the host to cancel the pending
                            // performance connection before the switch happens.
                            if (isSendCancelMsgTo)
                            {
                                CancelConnectionToPerformanceHost(codecHostItem.MachineID, codecHostItem.UserName, VersionCheckForPerformanceHostDeepIntegration(codecHostItem));
                            }
                            // Invoke waits for HostGridIconsClick to finish on the UI dispatcher
                            // before this method returns.
                            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                HostGridIconsClick(codecHostItem, CmdType);
                            });
                            return;
                        }
                        else if (i < 11)
                        {
                            Thread.Sleep(2000);
                        }
                    }
                    Log.WriteLogFile("Performance Viewer : Host is not there in the list for this macid - [" + machineId + "]");
                }
                else
                {
                    Log.WriteLogFile("Performance Viewer : Couldn't find host as MacId is empty");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Performance Viewer : SwitchToClassicConnection - [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Starts a performance connection to a host. It returns false only when the codec files
        /// are missing. Every other path reaches the final return true, including a caught
        /// exception and a connection that is not continued.
        /// </summary>
        private bool ConnectToPerformanceHost(RemoteHostModel codecHostItem)
        {
            try
            {
                if (!IsCodecFileExists())
                {
                    Log.WriteLogFile("Codec application or supporting files are missing in the RpcAPP folder path");
                    return false;
                }

                // Core viewer state for the same machine is removed and its process killed before
                // the new codec connection details are added.
                RemoveCoreViewerDetails(codecHostItem.MachineID);

                KillCoreViewerIfRunning(codecHostItem.MachineID);

                CodeEngineConnectionDetails connecionDetails = new CodeEngineConnectionDetails();
                connecionDetails.MachineID = codecHostItem.MachineID;
                connecionDetails.UserTopic = codecHostItem.UserName;
                connecionDetails.HostOS = codecHostItem.HostOS;
                connecionDetails.HostVersion = codecHostItem.iHostVersion;
                connecionDetails.Resource_Scheduler_Id = codecHostItem.ResourceSchedulerUid;
                // The entry starts in the Connecting state.
                // ParsePerformanceHostAuthenticationSuccess moves it to AuthenticationSuccess when
                // the host answers startViewer.
                connecionDetails.ConnectionState = PerformanceHostConnectionState.Connecting;
                connecionDetails.isHostServiceDeepIntegrated = VersionCheckForPerformanceHostDeepIntegration(codecHostItem);

                AddCodeEngineConnectionDetailsToList(connecionDetails);

                bool canContinueConnection = false;

                AuthenticationPopupStatus popUpStatus = AuthenticationPopupStatus.None;

                AuthenticationCredentials hostAuthCredentials = new AuthenticationCredentials();
                // When authentication is not yet satisfied, a SHOW_AUTH_POPUP message for this
                // machine is fed into the same handler that receives pipe messages from the
                // Performance Viewer. That is how the popup is raised here.
                if (!VerifyAuthentication(codecHostItem, ref popUpStatus, ConnectionType.RemoteConnection, true))
                {
                    string messageString = ((int)TransferActions.SHOW_AUTH_POPUP).ToString() + "|" + codecHostItem.MachineID;
                    OnPipeMessageReceivedFromPerfViewer(messageString);
                }

                // Only two popup outcomes continue. No sends the request with empty credentials,
                // and LoadedSavedCred copies the host's saved personal key and OS user name and
                // password. Any other status sends nothing from here.
                if (popUpStatus == AuthenticationPopupStatus.No)
                {
                    canContinueConnection = true;
                }
                else if (popUpStatus == AuthenticationPopupStatus.LoadedSavedCred)
                {
                    hostAuthCredentials.HostPersonalKeyEntered = codecHostItem.HostKey;
                    hostAuthCredentials.HostProfileUsernameEntered = codecHostItem.HostOSUser;
                    hostAuthCredentials.HostProfilePasswordEntered = codecHostItem.HostOSPass;
                    canContinueConnection = true;
                }
                if (canContinueConnection)
                {
                    // The popup is closed through the same pipe-message handler before the request
                    // goes out.
                    string messageString = ((int)TransferActions.CloseAuthPopupSwitchClassicAccordingly).ToString() + "|" + codecHostItem.MachineID;
                    OnPipeMessageReceivedFromPerfViewer(messageString);
                    SendMessageToPerformanceHost(codecHostItem, hostAuthCredentials);
                }
            }
            catch(Exception e)
            {
                Log.WriteLogFile("E @ ConnectToPerformanceHost : " + e.ToString());
            }
            return true;
        }
        /// <summary>
        /// Sends the connection request as a broadcast. A fresh connection starts a 30000 ms
        /// response timer keyed by machine ID, which the startViewer, authenticateHostResponse and
        /// requestPermissionNeeded replies stop. A reconnection passes reconnectionDetails and
        /// starts no timer.
        /// </summary>
        public void SendMessageToPerformanceHost(RemoteHostModel codecHostItem, AuthenticationCredentials hostAuthCredentials, PerformanceReconnection reconnectionDetails = null)
        {
            string performanceConnectionCommandLine = GetPerformanceViewerBroadcastMsg(codecHostItem, hostAuthCredentials, reconnectionDetails);
            SendBroadCastMessage(performanceConnectionCommandLine);
            Log.WriteLogFile("Performance Viewer MsgTo Sent to " + codecHostItem.MachineID);
            if (reconnectionDetails == null)
            {
                StartConnectionTimer(ResponseFromHostMessageTo.PerformanceConnection, codecHostItem.MachineID, 30000);
            }
            else
            {
                Log.WriteLogFile("Reconnection to Performance Host, not starting connection timer");
            }
        }
        /// <summary>
        /// Wraps the query-string request in a MESSAGE_TO envelope addressed to the host's user
        /// name and to its machine ID. MachineIDToPerformanceHost converts that ID using the
        /// deep-integration version check. The envelope is then serialized with Json.NET.
        /// </summary>
        private string GetPerformanceViewerBroadcastMsg(RemoteHostModel codecHostItem, AuthenticationCredentials hostAuthCredentials, PerformanceReconnection reconnectionDetails)
        {
            PerformanceViewerMsgToMessageDetailsClass msg = GetPerformanceViewerConnectionMessageDetails(codecHostItem, hostAuthCredentials, reconnectionDetails);

            AppendLoginUserData(ref msg, codecHostItem.UserName);

            PerformanceViewerMsgToClass performanceMsgTo = new PerformanceViewerMsgToClass()
            {
                message_type = "MESSAGE_TO",
                message_details = msg,
                to_machine_id = MachineIDToPerformanceHost(codecHostItem.MachineID, VersionCheckForPerformanceHostDeepIntegration(codecHostItem)),
                to_username = codecHostItem.UserName
            };

            string performanceConnectionCommandLine = JsonConvert.SerializeObject(performanceMsgTo);
            return performanceConnectionCommandLine;
        }

        /// <summary>
        /// Adds the viewer's own user name and topic only when the logged-in account has a
        /// non-blank AT topic that differs from the host value passed as hostUserTopic. When the
        /// two match, both viewer fields stay unset.
        /// </summary>
        private void AppendLoginUserData(ref PerformanceViewerMsgToMessageDetailsClass msgData,string hostUserTopic)
        {
            string loginUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string loginUserTopic = ConfigurationIniFile.GetInstance.Read(loginUser, "AT");

            if (!string.IsNullOrWhiteSpace(loginUserTopic) && hostUserTopic != loginUserTopic)
            {
                msgData.viewer_username = loginUser;
                msgData.viewer_topicid = loginUserTopic;
            }
        }

        /// <summary>
        /// Builds the body of a connection request as a startHost query string. Values come from
        /// INI settings, the plan, the entered credentials and any reconnection data. Values left
        /// empty are dropped by ConvertToPerformanceQueryString, so the host never sees those keys.
        /// </summary>
        private PerformanceViewerMsgToMessageDetailsClass GetPerformanceViewerConnectionMessageDetails(RemoteHostModel codecHostItem, AuthenticationCredentials hostAuthCredentials, PerformanceReconnection reconnectionDetails)
        {
            string ViewerMacId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string RegisteredEmailId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string IPAddress = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
            string AccountTopic = ConfigurationIniFile.GetInstance.Read(RegisteredEmailId, "AT");
            string ViewerName = Environment.MachineName;

            string enableAuth = string.Empty;
            string enableFT = string.Empty;
            string enableRemotePrint = string.Empty;

            string pkgDesc = ConfigurationIniFile.GetInstance.Read("plan_desc", RegisteredEmailId);
            // Feature flags are set only for an enterprise plan, compared case-insensitively. On
            // any other plan enableAuth, enableFT and enableRemotePrint stay empty and are left
            // out of the request.
            if (!string.IsNullOrEmpty(pkgDesc) && pkgDesc.ToLower() == "enterprise")
            {
                enableAuth = "0";
                enableFT = "1";
                enableRemotePrint = "1";
                if (ConfigurationIniFile.GetInstance.Read(RegisteredEmailId, "AWL") == "1")//Authorized Windows Logon
                {
                    enableAuth = "1";
                }
                // A sub user loses file transfer or remote print when their account section sets
                // FTAllowed or remote_print to "0". Other roles keep both at "1".
                string userType = GetUserTypeInfoForPerformance();
                if (!string.IsNullOrEmpty(userType) && userType.ToLower() == "sub user")
                {
                    //File Transfer access
                    if (ConfigurationIniFile.GetInstance.Read("FTAllowed", RegisteredEmailId) == "0")
                    {
                        enableFT = "0";
                    }
                    //Remote Print access
                    if (ConfigurationIniFile.GetInstance.Read("remote_print", RegisteredEmailId) == "0")
                    {
                        enableRemotePrint = "0";
                    }
                }
            }
            string personalKey = string.Empty;
            string WindowsUserName = string.Empty;
            string WindowsPassword = string.Empty;
            // Credentials are sent encrypted. The personal key is encrypted in both forms so that
            // GetPerformanceV2PersonalKey can pick one by host version. A null credentials object
            // leaves all three fields empty.
            if (hostAuthCredentials != null)
            {
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostPersonalKeyEntered))
                {
                    string encrypted = CredentialManager.Instance.AESEncrypted(hostAuthCredentials.HostPersonalKeyEntered);
                    string encryptedV2Key = CredentialManager.Instance.AESEncryptedV2Key(hostAuthCredentials.HostPersonalKeyEntered);
                    personalKey = GetPerformanceV2PersonalKey(codecHostItem, encrypted, encryptedV2Key);
                }
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostProfileUsernameEntered))
                {
                    WindowsUserName = CredentialManager.Instance.AESEncrypted(hostAuthCredentials.HostProfileUsernameEntered);
                }
                if (!string.IsNullOrEmpty(hostAuthCredentials.HostProfilePasswordEntered))
                {
                    WindowsPassword = CredentialManager.Instance.AESEncrypted(hostAuthCredentials.HostProfilePasswordEntered);
                }
            }

            // allowDeny becomes "0" only when the host's section has both IsAllowedUser and
            // FTConnect equal to "1". IsAllowedUser is then cleared, and FTConnect is cleared on
            // every call, so the setting applies to one request only.
            string allowDeny = string.Empty;
            //FT through command line.
            if (ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("IsAllowedUser", codecHostItem.MachineID) == "1")
            {
                if (ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTConnect", codecHostItem.MachineID) == "1")
                {
                    allowDeny = "0";
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("IsAllowedUser", string.Empty, codecHostItem.MachineID);
                    Log.WriteLogFile("Since user is allowed through FT/CMD, so ignoring allow popup displaying at host side");
                }
            }
            ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTConnect", "", codecHostItem.MachineID);

            string lut = string.Empty;
            string lst = string.Empty;
            // lut and lst are filled only for scheduler items; otherwise they stay empty and are
            // omitted.
            if (codecHostItem.IsSchedulerItem)
            {
                SchedulerListOperations.GetInstance.GetSchedulerDetailsForCodecMsgTo(codecHostItem, ref lut, ref lst);
            }

            string isReconnection = string.Empty;
            string sessionKey = string.Empty;
            string connectionId = string.Empty;

            string bestProxy = string.Empty;

            // A reconnection reuses the session key, connection ID and best proxy from the earlier
            // session and sets isReconnection to "1". A fresh connection gets a new
            // timestamp-based connection ID and no session key.
            if (reconnectionDetails != null)
            {
                isReconnection = "1";
                sessionKey = reconnectionDetails.sessionKey;
                connectionId = reconnectionDetails.connectionId;
                bestProxy = reconnectionDetails.bestProxy;
            }
            else
            {
                connectionId = GetPerformanceViewerConnectionId();
            }

            // Reads the stored proxy index for this host, defaulting to "0" when it is absent or
            // blank. ParsePerformanceHostAuthenticationSuccess writes this key from the host's
            // reply.
            string proxyIndex = ConfigurationIniFile.GetInstance.Read("ProxyIndex", codecHostItem.MachineID);

            if (string.IsNullOrWhiteSpace(proxyIndex))
            {
                proxyIndex = "0";
            }

            Log.WriteLogFile("###Best Proxy - host connection : [" + codecHostItem.HostName + "] host Macid [" + codecHostItem.MachineID + "] best Proxy number [" + proxyIndex + "]");

            // machineId has the form "PH_<host ID>_PV_<viewer ID>", the same ID the
            // codecViewerExit case rebuilds to identify the session. fileTransferAuth is always
            // "False".
            PerformanceViewerMsgToMessageDetails msgDetails = new PerformanceViewerMsgToMessageDetails()
            {
                machineId = "PH_" + codecHostItem.MachineID + "_PV_" + ViewerMacId,
                userName = AccountTopic,
                viewerVersion = GetCodecEngineAssemblyVersion(),
                remoteOS = ConvertHostOSToRemoteOS((int)HostOS.WINDOWS),
                viewerIp = IPAddress,
                hostName = codecHostItem.HostName,
                viewerName = ViewerName,
                registeredEmailId = RegisteredEmailId,
                fileTransferAuth = "False",
                enableAuth = enableAuth,
                personalKey = personalKey,
                userNameWin = WindowsUserName,
                password = WindowsPassword,
                enableFT = enableFT,
                enableRemotePrint = enableRemotePrint,
                allowDeny = allowDeny,
                lut = lut,
                lst = lst,
                connectionId = connectionId,
                isReconnection = isReconnection,
                sessionKey = sessionKey,
                proxyIndex = proxyIndex,
                vproxy = bestProxy
            };
            string performanceConnectionCommandLine = ConvertToPerformanceQueryString(msgDetails);
            return new PerformanceViewerMsgToMessageDetailsClass() { msg = performanceConnectionCommandLine };
        }

        /// <summary>
        /// Translates a numeric OS code through a fixed table: 1→"0", 2→"1", 5→"2", 4→"3", 7→"4",
        /// 6→"5". Any other input gives "255"; for example, input 4 returns "3".
        /// </summary>
        private string ConvertHostOSToRemoteOS(int machineOS)
        {
            int os = 0;
            if (machineOS == 1)
            {
                os = 0;
            }
            else if (machineOS == 2)
            {
                os = 1;
            }
            else if (machineOS == 5)
            {
                os = 2;
            }
            else if (machineOS == 4)
            {
                os = 3;
            }
            else if (machineOS == 7)
            {
                os = 4;
            }
            else if (machineOS == 6)
            {
                os = 5;
            }
            else
            {
                os = 255;
            }
            return os.ToString();
        }
        /// <summary>
        /// Chooses which encrypted personal key to send. A host with a blank Flag10 is treated as
        /// upgraded. With Flag10 set, only a host whose HostOS is 1 is checked against
        /// IsLatestRemoteVersion, and every other host counts as not upgraded. The V2 form is used
        /// only when the host is upgraded and the V2 value is non-blank; otherwise the original
        /// form is sent.
        /// </summary>
        private string GetPerformanceV2PersonalKey(RemoteHostModel codecHostItem, string personalKeyEncrypted, string personalKeyEncryptedV2)
        {
            string hostVersion = codecHostItem.Flag10;
            bool isUpgraded = false;
            if (string.IsNullOrWhiteSpace(hostVersion))
            {
                isUpgraded = true;
            }
            else
            {
                if (codecHostItem.HostOS == 1)
                {
                    isUpgraded = CredentialManager.Instance.IsLatestRemoteVersion(new VersionInfo(hostVersion));
                }
            }
            if (isUpgraded && !string.IsNullOrWhiteSpace(personalKeyEncryptedV2))
            {
                return personalKeyEncryptedV2;
            }
            else
            {
                return personalKeyEncrypted;
            }
        }
        /// <summary>
        /// Returns the current UTC time as 15 digits: two-digit year, month, day, hour, minute,
        /// second and milliseconds. IDs made within the same millisecond are therefore equal.
        /// </summary>
        private string GetPerformanceViewerConnectionId()
        {
            return DateTimeOffset.UtcNow.ToString("yyMMddHHmmssfff");
        }
        /// <summary>
        /// Turns every public property of the details object into a key=value pair after the
        /// "startHost?" prefix, in the order GetProperties returns them, and skips null or
        /// whitespace values. Only viewerName is wrapped in double quotes; other values go in as
        /// their ToString text. With only hostName "PC1" and viewerName "DESK" set, the pairs are
        /// hostName=PC1 and viewerName="DESK", joined by '&amp;'.
        /// </summary>
        private string ConvertToPerformanceQueryString(PerformanceViewerMsgToMessageDetails msgDetails)
        {
            System.Reflection.PropertyInfo[] properties = typeof(PerformanceViewerMsgToMessageDetails).GetProperties();

            StringBuilder queryString = new StringBuilder("startHost?");

            foreach (System.Reflection.PropertyInfo property in properties)
            {
                string propertyName = property.Name;
                object propertyValue = property.GetValue(msgDetails);

                if (propertyValue != null && !string.IsNullOrWhiteSpace(propertyValue.ToString()))
                {
                    if (propertyName == "viewerName")
                    {
                        queryString.AppendFormat("{0}=\"{1}\"&", property.Name, propertyValue.ToString());
                    }
                    else
                    {
                        queryString.AppendFormat("{0}={1}&", property.Name, propertyValue.ToString());
                    }
                }
            }
            // The prefix means the length is always positive. When no pair was added, this trims
            // the '?' and leaves "startHost".
            if (queryString.Length > 0)
            {
                queryString.Length--; // Remove the last '&' character
            }
            return queryString.ToString();
        }
        /// <summary>
        /// Dispatches a host reply by the command that comes before '?' in its msg field, and turns
        /// the parameters after '?' into a JSON object for the parsers. For msg
        /// "startViewer?proxyIndex=2&amp;enableFT=1" the type is startViewer and the JSON holds
        /// proxyIndex "2" and enableFT "1". Unknown types are ignored, and any exception is logged.
        /// </summary>
        private void MessageReceivedFromCodecHost(string broadCastMsg)
        {
            try
            {
                Log.WriteLogFile("Performance Viewer MsgTo Received " + broadCastMsg);
                PerformanceHostWebsocketJson phDetailsJsonObj = JsonConvert.DeserializeObject<PerformanceHostWebsocketJson>(broadCastMsg);

                if (phDetailsJsonObj != null && !string.IsNullOrEmpty(phDetailsJsonObj.msg))
                {
                    string temp = phDetailsJsonObj.msg;
                    string messageType = GetFirstParameter(temp);
                    // Without a '?', IndexOf gives -1, so the whole msg is kept as the parameter
                    // text.
                    temp = temp.Substring(temp.IndexOf('?') + 1);
                    string jsonString = GetPerformanceViewerStringToJson(temp);

                    switch (messageType)
                    {
                        case "startViewer":
                            StopPerformanceHostConnectionTimer(MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id));
                            ParsePerformanceHostAuthenticationSuccess(phDetailsJsonObj, jsonString);
                            break;
                        case "hostNotReady":
                            HandleCodecHostFailedCase(phDetailsJsonObj, ConnectionProgressStatus.HostNotReady);
                            break;
                        case "startChatClient":
                            ParsePerformanceHostStartChatDetails(phDetailsJsonObj, jsonString);
                            break;
                        // Error 103 is recorded on the host's timing entry, if one exists, before
                        // the timer is stopped and the failure is parsed.
                        case "authenticateHostResponse":
                            string authMachineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                            PerformanceConnectionTimeInfo authTimeInfo;
                            if (_performanceConnectionTimeInfo.TryGetValue(authMachineID, out authTimeInfo))
                            {
                                authTimeInfo.ErrorCode = 103;
                                authTimeInfo.ErrorDescription = "Wrong Personal key and connected";
                            }
                            StopPerformanceHostConnectionTimer(authMachineID);
                            ParsePerformanceHostAuthenticationFailed(phDetailsJsonObj, jsonString);
                            break;

                        case "brokerNotReady":
                            HandleCodecHostFailedCase(phDetailsJsonObj, ConnectionProgressStatus.BrokerNotReady);
                            break;
                        case "codecViewerExit":
                            // Rebuilds the same PH_<host>_PV_<viewer> ID used in the request, so
                            // the exit events target the ended engine session.
                            string machineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                            string viewerMacId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                            string uniqueViewerID = "PH_" + machineID + "_PV_" + viewerMacId;
                            TriggerCodecProcessExitEvents(machineID, uniqueViewerID);
                            UpdateCodecConnectionClosed(machineID);
                            break;
                        // A permission request is treated as an authentication success: error 104
                        // is recorded, the timer is stopped and the credentials are saved, all
                        // before the permission handling runs.
                        case "requestPermissionNeeded":
                            string permissionMachineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
                            PerformanceConnectionTimeInfo permissionTimeInfo;
                            if (_performanceConnectionTimeInfo.TryGetValue(permissionMachineID, out permissionTimeInfo))
                            {
                                permissionTimeInfo.ErrorCode = 104;
                                permissionTimeInfo.ErrorDescription = "Allow-Deny enabled and connected";
                            }
                            StopPerformanceHostConnectionTimer(permissionMachineID);
                            UpdateCodecHostAuthenticationSuccess(permissionMachineID);
                            ParsePerformanceHostRequestPermissionNeeded(phDetailsJsonObj, jsonString);
                            break;
                        case "passSessionId":
                            ParsePerformanceHostSessionDetails(phDetailsJsonObj, jsonString);
                            break;
                        case "invalidToken":
                            HandleCodecHostFailedCase(phDetailsJsonObj, ConnectionProgressStatus.CodecInvalidTokenErrorSwitchToRegular);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MessageReceivedFromCodecHost : " + ex.ToString());
            }
        }
        /// <summary>
        /// Returns the text before the first '?', or the whole string when there is none. Null or
        /// empty input gives an empty string.
        /// </summary>
        private string GetFirstParameter(string urlString)
        {
            if (!string.IsNullOrEmpty(urlString))
            {
                string[] parameter = urlString.Split(new char[] { '?' });
                if(parameter.Length > 0)
                {
                    return parameter[0];
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Splits '&amp;'-separated parameters into a dictionary and serializes it as indented
        /// JSON. A key without '=' maps to an empty string, and a repeated key keeps its last
        /// value. For "k=a=b" only "a" is kept, because anything after a second '=' is dropped.
        /// </summary>
        private string GetPerformanceViewerStringToJson(string queryString)
        {
            Dictionary<string, string> paramsDictionary = new Dictionary<string, string>();
            string[] pairs = queryString.Split(new char[] { '&' });
            foreach (string pair in pairs)
            {
                string[] keyValue = pair.Split(new char[] { '=' });
                paramsDictionary[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
            }
            return JsonConvert.SerializeObject(paramsDictionary, Formatting.Indented);
        }
        /// <summary>
        /// Handles startViewer: marks the connection authenticated and saves credentials, then
        /// stores the host's proxy index. It then starts the pipe server and launches the codec
        /// engine with arguments built from the reply.
        /// </summary>
        private void ParsePerformanceHostAuthenticationSuccess(PerformanceHostWebsocketJson phDetailsJsonObj, string json)
        {
            string machineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.AuthenticationSuccess, machineID);

            UpdateCodecHostAuthenticationSuccess(machineID);

            PerformanceHostDetails msgDetails = JsonConvert.DeserializeObject<PerformanceHostDetails>(json);
            if (msgDetails != null)
            {
                // A blank proxyIndex from the host is stored as "0".
                if (!string.IsNullOrWhiteSpace(msgDetails.proxyIndex))
                {
                    ConfigurationIniFile.GetInstance.Write("ProxyIndex", msgDetails.proxyIndex, machineID);
                    Log.WriteLogFile("###Best Proxy - Index received from Host : " + msgDetails.proxyIndex);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", machineID);
                }
            }

            // If the host is not in the host list, nothing below runs, so no pipe or engine is
            // started.
            RemoteHostModel codecHostItem = GetCodecHostItemFromData(phDetailsJsonObj);
            if (codecHostItem != null)
            {
                string viewerMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

                // Any existing pipe for the machine is closed before a new one with the same name
                // is created.
                CloseCodeEnginePipeIfExists(codecHostItem.MachineID);

                // Colons are removed from the pipe name. With host ID "A:B" and viewer ID "V" the
                // name is RPCPH_AB_PV_V.
                string pipeName = "RPCPH_" + codecHostItem.MachineID + "_PV_" + viewerMachineID;
                pipeName = pipeName.Replace(":", string.Empty);

                // The pipe server runs on its own STA thread and is started before the engine
                // process, so the listener is already being set up when the engine launches.
                Thread pipeServerThread = new Thread(() => {
                    StartPipeConnectionWithCodecEngine(pipeName, codecHostItem.MachineID);
                });

                pipeServerThread.SetApartmentState(ApartmentState.STA);

                pipeServerThread.Start();

                PerformanceConnectionCommandLineArgs cmdConnectionArgs = GetPerformanceConnectionCommandLineArgs(msgDetails, codecHostItem);

                string commandLineArgsForHost = ConstructCommandLineForCodecEngine(cmdConnectionArgs);

                Log.WriteLogFile("Performance Viewer CodecEngine Command Line Args : " + commandLineArgsForHost);

                // The executable name comes from the product-type mapping. The path is quoted so a
                // path containing spaces is passed as one argument.
                Process codePH = Process.Start(new ProcessStartInfo("\"" + System.IO.Path.Combine(GetPerformanceRpcAppDir(), SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CodecEngine) + ".exe") + "\"", commandLineArgsForHost));
                Log.WriteLogFile("Performance Viewer : CodecEngine Launched with pid : " + codePH.Id);

                // The proxy index written above is reset to "0" once the engine has launched. The
                // next request built by GetPerformanceViewerConnectionMessageDetails therefore
                // sends "0" unless a later reply stores a new value.
                ConfigurationIniFile.GetInstance.Write("ProxyIndex", "0", codecHostItem.MachineID);
                Log.WriteLogFile("###Bestproxy - making index zero : CodecEngine Launched with pid : " + codePH.Id);
                
                int processId = codePH.Id;
                // EnableRaisingEvents must be true for Exited to fire; CodecEngineProcess_Exited
                // then handles the engine ending.
                codePH.EnableRaisingEvents = true;
                codePH.Exited += CodecEngineProcess_Exited;

                PopulateFlag12Values(codecHostItem);

                UpdateCodeEngineConnectionDetailsOnSuccess(codecHostItem.MachineID, processId, cmdConnectionArgs.url, codePH, msgDetails.policyUniqueId, msgDetails.enableFT, codecHostItem.HostName);
            }
        }
        /// <summary>
        /// Saves the credentials used for a host after the host accepts them. The saved-status flag
        /// is checked and then set before any work is done, so repeat calls for the same host
        /// return early while the flag stays set.
        /// </summary>
        private void UpdateCodecHostAuthenticationSuccess(string hostMachineID)
        {
            if (GetCodeEngineCredentialsSavedStatus(hostMachineID))
            {
                Log.WriteLogFile("Performance Viewer : Authenication Credentials Saved Previously so ignore");
                return;
            }
            UpdateCodeEngineCredentialsSavedStatus(hostMachineID);

            AuthenticationCredentials hostAuthcredentials = GetCodeEngineAuthDeatils(hostMachineID);
            if (hostAuthcredentials != null)
            {
                // Nothing is written when all three credential fields are empty.
                if (!string.IsNullOrEmpty(hostAuthcredentials.HostPersonalKeyEntered) || !string.IsNullOrEmpty(hostAuthcredentials.HostProfileUsernameEntered) || !string.IsNullOrEmpty(hostAuthcredentials.HostProfilePasswordEntered))
                {
                    PerformanceViewerSessionSettingsDetails authDetails = new PerformanceViewerSessionSettingsDetails();
                    PerformanceViewerAuthenticationDetails auth = new PerformanceViewerAuthenticationDetails();
                    authDetails.authentication = auth;
                    authDetails.machineID = MachineIDFromPerformanceHost(hostMachineID);
                    // Values are copied only when the user chose to remember them. Otherwise the
                    // entry is written with remember false and no values, which
                    // IsCredentialsExistsInPerformanceJson treats as having no credentials.
                    if (hostAuthcredentials.IsHostAuthenticationRemembered)
                    {
                        authDetails.authentication.remember = true;
                        if (!string.IsNullOrEmpty(hostAuthcredentials.HostPersonalKeyEntered))
                        {
                            authDetails.authentication.personalKey = hostAuthcredentials.HostPersonalKeyEntered;
                        }
                        if (!string.IsNullOrEmpty(hostAuthcredentials.HostProfileUsernameEntered))
                        {
                            authDetails.authentication.userName = hostAuthcredentials.HostProfileUsernameEntered;
                        }
                        if (!string.IsNullOrEmpty(hostAuthcredentials.HostProfilePasswordEntered))
                        {
                            authDetails.authentication.password = hostAuthcredentials.HostProfilePasswordEntered;
                        }
                    }
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingExistingAuthentication(authDetails);

                    RemoteHostModel codecHostItem = GetHosItemWithMachineID(hostMachineID);
                    if (codecHostItem != null)
                    {
                        UpdatePerformanceViewerJsonCredentials(codecHostItem);
                    }
                    // Outside the Codec product type the credentials are also written to the XML
                    // host file, with caching flag "1" or "0" taken from the remember choice.
                    // Unlike the JSON entry, this call receives the entered values even when they
                    // are not remembered.
                    if(ProductInfo.ProductType != ProductTypeEnum.Codec)
                    {
                        if(codecHostItem != null)
                        {
                            string isAuthCachingEnabled = hostAuthcredentials.IsHostAuthenticationRemembered ? "1" : "0";
                            string tempHostID = GetHostDescriptionXMLKey(codecHostItem.HostName, codecHostItem.MachineID);
                            UpdateCredentialsToXMLFile(tempHostID, isAuthCachingEnabled, hostAuthcredentials.HostPersonalKeyEntered, hostAuthcredentials.HostProfileUsernameEntered, hostAuthcredentials.HostProfilePasswordEntered);
                        }
                    }
                    // An open authentication window for this host is told of the success on the UI
                    // dispatcher thread.
                    GalviRio.PopUpWindows.HostAuthentication hostAuthComputerObj = GetHostAuthenticationComputerObjFromDic(MachineIDFromPerformanceHost(hostMachineID), ConnectionType.RemoteConnection);
                    if (hostAuthComputerObj != null)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            hostAuthComputerObj.AuthenticationSuccess();
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Finds the host list entry for the sender of a reply, after MachineIDFromPerformanceHost
        /// converts the reply's from_machine_id.
        /// </summary>
        private RemoteHostModel GetCodecHostItemFromData(PerformanceHostWebsocketJson phDetailsJsonObj)
        {
            string machineID = MachineIDFromPerformanceHost(phDetailsJsonObj.from_machine_id);
            return (GetHosItemWithMachineID(machineID));
        }
    }
}
