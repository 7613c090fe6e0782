/*
 * Launches the file-transfer viewer, or the command-line viewer, for a remote host, and keeps
 * lock-guarded lookups over the active connection and attended-session lists. A button click runs
 * network and account checks, then LaunchFileTransferToHost validates the host's Flag12 JSON, any
 * running viewer, block state and authentication. When suite messaging applies, the launch is
 * deferred: a host-state entry is queued, a MESSAGE_TO JSON is broadcast to the host and a 5000 ms
 * timer starts. Otherwise ProcessFileTransfer writes per-host INI values, builds an encrypted,
 * space-separated argument string and starts the viewer exe. The viewer's pid is stored in the INI
 * so IsFileTransferWindowRunning can later find that window and bring it to the front.
 */
using System;
using WebSocketClient;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;

using Hardcodet.Wpf.TaskbarNotification;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using WebSocketSharp;
using GalviRio.CommonClasses;
using System.Security.Policy;
using System.Diagnostics.Eventing.Reader;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region ActiveConnectionDetailsList

        /// <summary>
        /// Searches under _lockActiveSessionDetailsObject with an exact, case-sensitive string
        /// match. It returns null when the list is null or has no match, and the first match in
        /// list order when several entries share the host name.
        /// </summary>
        private ActiveConnectionDetails GetDeatilsFrommActiveConnectionListWithMachineName(string HostMachineName)
        {
            lock (_lockActiveSessionDetailsObject)
                return ActiveConnectionDetailsList?.FirstOrDefault(x => x.HostMachineName == HostMachineName);
        }

        /// <summary>
        /// Process does not overload ==, so this matches by object reference. A separately obtained
        /// Process object for the same pid will not match.
        /// </summary>
        private ActiveConnectionDetails GetDeatilsFrommActiveConnectionListWithProcess(Process viewerProcess)
        {
            lock (_lockActiveSessionDetailsObject)
                return ActiveConnectionDetailsList?.FirstOrDefault(x => x.CoreViewerProcess == viewerProcess);
        }

        /// <summary>
        /// Returns the element that is last in list order, or null when the list is null or empty.
        /// </summary>
        private ActiveConnectionDetails GetLatestDeatilsFrommActiveConnectionList()
        {
            lock (_lockActiveSessionDetailsObject)
                return ActiveConnectionDetailsList?.LastOrDefault();
        }

        /// <summary>
        /// The ?? false makes a null list count as "host not present".
        /// </summary>
        private bool GetIfHostIsInActiveConnectionList(string HostMachineName)
        {
            lock (_lockActiveSessionDetailsObject)
                return ActiveConnectionDetailsList?.Any(x => x.HostMachineName == HostMachineName) ?? false;
        }
        #endregion


        #region ActiveAttendedSessionsList

        /// <summary>
        /// Works as an upsert keyed on requested_user. Existing entries for that user are removed
        /// first, which also closes their tracked websockets, and then the new entry is appended.
        /// The list is created lazily on first add.
        /// </summary>
        public void AddToActiveAttendedConnectionList(AttendedSessionIDDetails ATsessionDetails)
        {
            
            try
            {
                lock (_lockActiveAttendedSessionDetailsObject)
                {
                    // Remove takes the same lock again on this thread; C# lock is reentrant, so
                    // this nested call does not deadlock.
                    RemoveFromActiveAttendedConnectionListWithSessionID(ATsessionDetails.requested_user);
                    if (ActiveAttendedConnectionDetailsList == null)
                    {
                        ActiveAttendedConnectionDetailsList = new List<AttendedSessionIDDetails>();
                    }
                    ActiveAttendedConnectionDetailsList.Add(ATsessionDetails);

                }
            }
            catch (Exception x) { Log.WriteLogFile("Exception @ AddToActiveAttendedConnectionList : " + x.ToString());  }
        }

        /// <summary>
        /// Matches the argument against requested_user and removes every matching entry. For each
        /// removed entry, the websocket tracked under the machine_id of its first host_details
        /// element is closed and dropped from AttendedWebsocketTracker.
        /// </summary>
        private void RemoveFromActiveAttendedConnectionListWithSessionID(string ATsessionID)
        {
            try
            {
                lock (_lockActiveAttendedSessionDetailsObject)
                {
                    // The matches are copied with ToList so the foreach below can remove items
                    // from the source list without invalidating the enumeration.
                    List<AttendedSessionIDDetails> itemsToRemove = ActiveAttendedConnectionDetailsList?.Where(x => x.requested_user == ATsessionID).ToList();

                    if (itemsToRemove != null)
                    {
                        foreach (var item in itemsToRemove)
                        {
                            if (ActiveAttendedConnectionDetailsList.Contains(item) == true)
                            {
                                ActiveAttendedConnectionDetailsList.Remove(item);
                                // The ?. guards only a null first element. An empty or null
                                // host_details throws here, and the catch logs it and skips any
                                // remaining items.
                                string machineID = item.host_details[0]?.machine_id;

                                // When machine_id is null or empty, the entry is still removed
                                // from the list, but no websocket is touched.
                                if (!string.IsNullOrEmpty(machineID) && AttendedWebsocketTracker.TryGetValue(machineID, out RPCWebSocketClient ws))
                                {
                                    ws?.CloseConnection();
                                    // The tracker entry is removed even if ws itself was null, so
                                    // a stale key does not remain.
                                    AttendedWebsocketTracker.Remove(machineID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) { Log.WriteLogFile("Exception @ RemoveFromActiveAttendedConnectionListWithSessionID : " + e.ToString()); }
        }

        /// <summary>
        /// Lookup by requested_user; returns null when the list is null or has no match.
        /// </summary>
        public AttendedSessionIDDetails GetItemFromAttendedActiveConnectionListSessionID(string ATsessionID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
                return ActiveAttendedConnectionDetailsList?.FirstOrDefault(x => x.requested_user == ATsessionID);
        }

        /// <summary>
        /// Compares only the first host_details element of each entry. Nothing catches an entry
        /// with empty or null host_details, so the exception leaves this method.
        /// </summary>
        public AttendedSessionIDDetails GetItemFromAttendedActiveConnectionListMachineID(string MachineID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
                return ActiveAttendedConnectionDetailsList?.FirstOrDefault(x => x.host_details[0].machine_id == MachineID);
        }

        /// <summary>
        /// Same key as the lookup above; a null list gives false.
        /// </summary>
        private bool GetIfHostIsInAttendedActiveConnectionList(string ATsessionID)
        {
            lock (_lockActiveAttendedSessionDetailsObject)
                return ActiveAttendedConnectionDetailsList?.Any(x => x.requested_user == ATsessionID) ?? false;
        }

        #endregion

        /// <summary>
        /// Click handler for the per-host file-transfer button. It stops early when the network
        /// check or the account-upgrade check says so. The button stays disabled for the whole
        /// launch attempt.
        /// </summary>
        private void FileTransferButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowNetWorkErrorWindow returning false means the launch does not proceed.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                    return;

                if (IsAccountNeedsToUpgrade(true))
                    return;

                // The cast assumes the sender is a Button; anything else gives null, and the next
                // line throws into the outer catch.
                Button b = sender as Button;
                b.IsEnabled = false;
                // This inner try exists so that b.IsEnabled = true below still runs when the
                // launch throws.
                try
                {
                    // File transfer from remote list
                    RemoteHostModel hostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                    if (null != hostItem && null != hostItem)
                    {
                        // Selects the clicked host in the tree/grid before launching, passing true
                        // as the second argument.
                        GridSelectTreeViewHostItem(hostItem, true);
                        // The perf-viewer flag is the inverse of
                        // IsPerformanceViewerDeepIntegration. This path passes an empty shortcut
                        // handle and isPerformanceViewerFT false, so authentication is not
                        // skipped.
                        LaunchFileTransferToHost(hostItem, !IsPerformanceViewerDeepIntegration, "",  false);
                    }
                }
                catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ FileTransferButton_Click 1 : " + ex); }

                b.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ FileTransferButton_Click : " + ex);
            }
        }

        #region File Transfer -Host Selection

        /// <summary>
        /// Validation runs only for the Default operation type; any other type goes straight to
        /// authentication. With isPerformanceViewerFT true, VerifyAuthentication is skipped.
        /// </summary>
        public void LaunchFileTransferToHost(RemoteHostModel hostItem, bool isLaunchPerfViewer, string shortcutHandle, bool isPerformanceViewerFT, ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.Default)
        {
            try
            {
                Log.WriteLogFile("File Transfer Host : " + hostItem.HostName + ", PerfViewer: " + isLaunchPerfViewer);
                bool isSuiteMsgTo = false;
                // isSuiteMsgTo becomes true only when the suite websocket is enabled and the host
                // passes the OS/version check, for example OS 1 with version 7689 or higher.
                if (IsEnableSuiteWebsocket)
                {
                    isSuiteMsgTo = VersionCheckForHostGetHostStateSupport(hostItem.HostOS, hostItem.iHostVersion);
                }
                if (operationType == ResponseFromHostMessageTo.Default)
                {
                    // The three checks run in order and each one returning false aborts the
                    // launch. Scheduler items get an extra allow-connection check.
                    if (!ValidateHostFlag12(hostItem))
                        return;
                    if (!ValidateFTToHost(hostItem, isSuiteMsgTo, isPerformanceViewerFT,false))
                        return;

                    if (hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, ResponseFromHostMessageTo.SchedulerFileTransfer))
                        return;
                }

                AuthenticationPopupStatus AuthenticationStatus = AuthenticationPopupStatus.None;
                // Only when authentication succeeds, or is skipped for the perf-viewer case, does
                // the method choose between the deferred and direct launch paths.
                if (isPerformanceViewerFT || VerifyAuthentication(hostItem, ref AuthenticationStatus, ConnectionType.FileTransfer, false, false, "", 0, false, null))
                {
                    // On a Default request with suite messaging, nothing is launched here. When
                    // this method is called again with a non-Default operationType, this condition
                    // is false and ProcessFileTransfer runs directly.
                    if (isSuiteMsgTo && operationType == ResponseFromHostMessageTo.Default)
                    {
                        GetHostStateDetails getHostStateDetails = PopulateGetHostStateDetailsForFT(ResponseFromHostMessageTo.FileTransfer, hostItem.MachineID, hostItem.UserName, hostItem.HostName, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass, isPerformanceViewerFT, hostItem.ResourceSchedulerUid);
                        AddDetailsToGetHostStateList(getHostStateDetails);
                        SendFileTransferStartMessageToRPCHost(hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion, isPerformanceViewerFT);
                        // The timer is keyed by operation and machine ID, with a 5000 ms interval.
                        StartConnectionTimer(ResponseFromHostMessageTo.FileTransfer, hostItem.MachineID, 5000);
                    }
                    else
                    {
                        ProcessFileTransfer(hostItem, isPerformanceViewerFT, isSuiteMsgTo);
                    }
                }
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ LaunchFileTransferToHost : " + ex); }
        }

        /// <summary>
        /// The order matters. The INI values and command line are prepared first, then the launch
        /// key is recorded and the suite message sent, and the viewer process is started last.
        /// </summary>
        private void ProcessFileTransfer (RemoteHostModel hostItem, bool isPerformanceViewerFT, bool isSuiteMsgTo)
        {
            try
            {
                bool isLanConnection = false;
                // isLanConnection is filled through the ref parameter. On an exception the
                // returned cmdLine is empty, but the launch below still proceeds with it.
                string cmdLine = PopulateINIValuesAndGetCmdForFileTransferLaunch(hostItem, isSuiteMsgTo, isPerformanceViewerFT, false, ref isLanConnection);
                // The date/time components are concatenated without zero padding, so keys can
                // collide. For example, month 1 with day 12 and month 11 with day 2 both give
                // "112". The resolution is one second.
                string launchSchedulerKey = DateTime.Now.Year.ToString()
                    + DateTime.Now.Month.ToString()
                    + DateTime.Now.Day.ToString()
                    + DateTime.Now.Hour.ToString()
                    + DateTime.Now.Minute.ToString()
                    + DateTime.Now.Second.ToString();

                // Stores the timestamp key under the base64-encoded host name section, using the
                // same key/value/section argument order as the other Write calls.
                ConfigurationIniFile.GetInstance.Write("UnattendedFTLaunch", launchSchedulerKey, UnicodeConversionUtility.GetInstance.ConvertToBase64(hostItem.HostName));
                if (isSuiteMsgTo)
                {
                    FileTransferMessageTo fileTransferMessageTo = new FileTransferMessageTo();
                    // Only the suite flow sends this message.
                    // PopulateINIValuesAndGetCmdForFileTransferLaunch forces isLanConnection to
                    // false for that flow.
                    fileTransferMessageTo.SendMessageToHost(hostItem, isLanConnection);
                    Log.WriteLogFile("FT N Flow : " + hostItem.HostName);
                }
                else
                    Log.WriteLogFile("FT P Flow : " + hostItem.HostName);

                // Passes false, so the file-transfer exe, not the command-line exe, is started and
                // its pid goes to FtPid.
                LaunchFileTransfer(cmdLine, hostItem.MachineID, false);
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ ProccessFileTransfer : " + ex); }
        }

        /// <summary>
        /// Handles a host reported as signed out. Because
        /// VersionCheckForFTHostLaunchInSignOutStateSupport returns false for every input, the
        /// error-popup branch is the one that runs.
        /// </summary>
        private void ProcessFileTransferOnHostSignOutState(GetHostStateDetails getHostStateDetails, RemoteHostModel hostItem, bool isPerfViewer)
        {
            if (VersionCheckForFTHostLaunchInSignOutStateSupport(hostItem.HostOS, hostItem.iHostVersion))
            {
                if (!string.IsNullOrEmpty(getHostStateDetails.WinAuthUserName) && !string.IsNullOrEmpty(getHostStateDetails.WinAuthPassword))
                {
                    // The host key is cleared so the viewer gets the Windows credentials instead.
                    hostItem.HostKey = string.Empty;
                    hostItem.HostOSUser = getHostStateDetails.WinAuthUserName;
                    hostItem.HostOSPass = getHostStateDetails.WinAuthPassword;
                    ProcessFileTransfer(hostItem, isPerfViewer, true);
                }
                else
                {
                    ConnectionAuthentication connAuth = ConnectionAuthentication.WindowsLogin;
                    AuthenticationCredentials hostAuthenticationCredentials = new AuthenticationCredentials();
                    // The authentication window is shown synchronously on the UI thread. If
                    // Application.Current is null, nothing is shown and no launch happens.
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        if (ShowHostAuthenticationWindow(connAuth, hostItem, false, true, ref hostAuthenticationCredentials, "", 0, ConnectionType.FileTransfer))
                        {
                            // Applies the credentials entered in the dialog to hostItem before
                            // ProcessFileTransfer reads them.
                            UpdateAuthresult(hostItem, false, hostAuthenticationCredentials);
                            ProcessFileTransfer(hostItem, isPerfViewer, true);
                        }
                    }));
                }
            }
            else
            {
                // The "feature not on" confirmation flag simply mirrors isPerfViewer.
                bool isFeatureNotOnConfirmation = isPerfViewer;
                ShowFileTransferErrorPopup(getHostStateDetails.HostMachineName, isPerfViewer, isFeatureNotOnConfirmation);
            }
        }

        /// <summary>
        /// Returns true only for OS code 1 with version at least 7689. For example, version 7688
        /// gives false, as does any other OS code.
        /// </summary>
        private bool VersionCheckForHostGetHostStateSupport(int hostMachineOS, int hostVersionNumber)
        {
            if (hostMachineOS == 1 &&
                hostVersionNumber >= 7689)
                return true;

            return false;
        }

        /// <summary>
        /// Returns false for every OS and version.
        /// </summary>
        private bool VersionCheckForFTHostLaunchInSignOutStateSupport(int hostMachineOS, int hostVersionNumber)
        {
            return false;
        }

        /// <summary>
        /// Parses Flag12 as JSON. An "ft" field equal to "2" shows the disabled message box and
        /// returns false. An empty Flag12 clears six deployment keys for the machine and allows the
        /// launch. Parse errors are logged and also allow it.
        /// </summary>
        private bool ValidateHostFlag12(RemoteHostModel hostItem)
        {
            try
            {
                if (!string.IsNullOrEmpty(hostItem.Flag12))
                {
                    var flag12 = JsonConvert.DeserializeObject<Flag12JsonClass>(hostItem.Flag12);

                    if (flag12 != null && flag12.ft == "2")
                    {
                        Log.WriteLogFile("FT disable for this remote machine [" + hostItem.HostName.ToString() + "]");
                        CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), GalviRio.Properties.strings.String_RACLine1 + " " + GalviRio.Properties.strings.String_RACLine2, RPCMessageBoxOperation.FileTransferError);
                        return false;
                    }
                }
                else
                {
                    // Writes an empty value for each key under the machine-ID section, so stale
                    // per-machine settings are reset.
                    ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("file_transfer", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, hostItem.MachineID);
                    ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, hostItem.MachineID);
                }
            }
            catch (Exception ex) { Log.WriteLogFile("E @ SNC Fiag12 parsing [" + ex + "][" + hostItem.Flag12 + "]"); }

            return true;
        }

        /// <summary>
        /// Returns false when a viewer for the host is already running or a host-state request is
        /// pending. It also returns false when the host is suspended or blocked. isSkipAuth
        /// bypasses only the block checks, and any unexpected exception results in true.
        /// </summary>
        private bool ValidateFTToHost(RemoteHostModel hostItem, bool isSuiteMsgTo, bool isSkipAuth, bool isCommandLineViewer)
        {
            try
            {
                if (IsFileTransferWindowRunning(hostItem.MachineID, isSuiteMsgTo, isCommandLineViewer))
                    return false;

                if (isSkipAuth)
                    return true;

                // When BlockMessage is "1", the suspension message is shown and false is returned.
                // Otherwise an unexpired block time returns false.
                if (hostItem.BlockMessage != "1")
                {
                    try
                    {
                        int remainingMinutes = 0;
                        // IsBlockTimeExpired fills remainingMinutes by ref, and that value is then
                        // used to build the popup text.
                        if (!IsBlockTimeExpired(hostItem, ref remainingMinutes))
                        {
                            string popupDescription = GetBlockTimeMessage(remainingMinutes, hostItem.HostName);
                            // isEnable is true only when GroupInfo is exactly the string "-2".
                            bool isEnable = hostItem.GroupInfo == "-2";
                            PopulateErrorMsgForHost(hostItem, popupDescription, isEnable);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception in the block-time check is logged and the launch is still
                        // allowed.
                        Log.WriteLogFile("Exception @ UnAttened FT, showing many attempts failed case [" + ex.ToString() + "]");
                    }
                }
                else
                {
                    bool isEnable = hostItem.GroupInfo == "-2";
                    PopulateErrorMsgForHost(hostItem, GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage, isEnable);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ ValidateFTToHost : " + ex);
            }

            return true;
        }

        /// <summary>
        /// Reports true when a host-state request is still in progress for this machine. It also
        /// reports true when the stored pid belongs to a live process whose name is the expected
        /// viewer exe; in that case the window is brought forward.
        /// </summary>
        private bool IsFileTransferWindowRunning(string hostMachineID, bool isSuiteMsgTo, bool isCommandLineViewer)
        {
            try
            {
                if (isSuiteMsgTo && IsPreviousHostStateMessageInProgress(hostMachineID, ResponseFromHostMessageTo.FileTransfer))
                    return true;

                string tempStr = string.Empty;
                if (isCommandLineViewer)
                {
                    // The command-line viewer and the file-transfer viewer track their pids under
                    // separate keys, FtCMDPid and FtPid, so both can run for one host.
                    tempStr = ConfigurationIniFile.GetInstance.Read("FtCMDPid", hostMachineID);
                }
                else
                {
                    tempStr = ConfigurationIniFile.GetInstance.Read("FtPid", hostMachineID);
                }
                
                int FTPid = 0;
                if (!string.IsNullOrEmpty(tempStr))
                {
                    // A non-numeric value leaves FTPid at 0. A pid with no running process makes
                    // GetProcessById throw ArgumentException, which the empty catch swallows, so
                    // the result is "not running".
                    Int32.TryParse(tempStr, out FTPid);
                    Process FTProcess = null;

                    try
                    {
                        FTProcess = Process.GetProcessById(FTPid);

                        bool isPidStatus = false;
                        if (isCommandLineViewer)
                        {
                            // The process name is compared because pids are reused. A stale pid
                            // now owned by another program fails this check.
                            isPidStatus = (FTProcess?.ProcessName == SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine));
                        } else
                        {
                            isPidStatus = (FTProcess?.ProcessName == SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer));
                        }
                        

                        if (isPidStatus)
                        {
                            // The MainWindowHandle of the existing viewer is passed to
                            // BringWindowForeground instead of starting a second instance.
                            StaticElements.BringWindowForeground(FTProcess.MainWindowHandle);
                            Log.WriteLogFile("ObbeZa running bring front : " + hostMachineID);
                            return true;
                        }
                    }
                    catch (Exception) { }  // Writelog will generate unnecessary logs
                }
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ IsFileTransferWindowRunning : " + ex); }

            return false;
        }

        /// <summary>
        /// Writes per-host INI values under the machine-ID section, and some also under the base64
        /// host-name section. It decides LAN versus relay and returns the argument string from
        /// GetFTCommandLineParameters. On an exception it logs and returns an empty string.
        /// </summary>
        private string PopulateINIValuesAndGetCmdForFileTransferLaunch(RemoteHostModel hostItem, bool isSuiteMsgTo, bool isPerformanceViewerFT, bool isCommandLineViewer, ref bool isLanConnection)
        {
            string cmdLine = string.Empty;

            try
            {
                // Parameters
                string hostMachineDesc = hostItem.HostName;
                string hostMachineID = hostItem.MachineID;
                string hostMachineOS = hostItem.HostOS.ToString();
                string hostOSVersion = hostItem.HostOSVersion;
                string hostVersionStr = hostItem.Version;
                int hostVersionNumber = hostItem.iHostVersion;
                string hostUserTopic = hostItem.UserName;
                string hostIPAddress = hostItem.HostIPAddress;
                string flag2 = hostItem.Flag2;
                string hostProxyIP = hostItem.Proxy;

                // Variables
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string accessToken = ConfigurationIniFile.GetInstance.Read(userName, "AT");
                accessToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string brokerIP = ConfigurationIniFile.GetInstance.Read("WB", "Broker");

                // The base64 host name serves as a second INI section, so viewer-side values can
                // be found by either the host name or the machine ID.
                string machineDescStr = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostMachineDesc);

                // Host public ip needed viewer to detect which viewer can able to connect to host machine.
                try
                {
                    if (!string.IsNullOrEmpty(flag2))
                    {
                        // Keeps the text before the first colon, so "host:port" becomes "host". A
                        // Flag2 with no colon is used whole.
                        string hostIP = flag2.Split(':')[0];
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", hostIP, machineDescStr);
                        ConfigurationIniFile.GetInstance.Write("hostpublicIP", hostIP, hostMachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("File Transfer : Host public ip empty");
                    }
                }
                catch (Exception ex) { Log.WriteLogFile("File Transfer : Exception @ hostgetting public ip [" + ex.ToString() + "]"); }

                // An empty local IP is replaced by a fixed fallback, so the first command-line
                // argument is never empty.
                if (string.IsNullOrEmpty(hostIPAddress))
                {
                    Log.WriteLogFile("File Transfer : hostipaddress empty - so setting [1.1.1.1]");
                    hostIPAddress = "1.1.1.1";
                }

                DefaultKeyCheck(hostItem);
                WriteBestProxies(hostProxyIP, hostMachineDesc, hostMachineID, machineDescStr);
                ConfigurationIniFile.GetInstance.Write("HostOS", hostMachineOS, machineDescStr);
                ConfigurationIniFile.GetInstance.Write("HostOS", hostMachineOS, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("Attended", "0", hostMachineID);
                ConfigurationIniFile.GetInstance.Write("HostOSDetails", hostOSVersion, hostMachineID);
                ConfigurationIniFile.GetInstance.Write("FTHostIPAddress", hostIPAddress, hostMachineID);

                // The command-line viewer writes its ReadXML setting from Flag3 or from the AWL
                // value, depending on ObjUt.User. It then clears the OS user and password so no
                // credential arguments are appended. isLanConnection keeps the caller's value
                // here.
                if (isCommandLineViewer)
                {
                    // CMD Ut selected should be replaced based xml tag 
                    if (ObjUt.User == true)
                    {
                        ConfigurationIniFile.GetInstance.Write(hostMachineDesc + "ReadXML", hostItem.Flag3, "CmdUtility_Settings");
                    }
                    else
                    {
                        string AddAccName = ConfigurationIniFile.GetInstance.Read(userName, "AWL");
                        ConfigurationIniFile.GetInstance.Write(hostMachineDesc + "ReadXML", AddAccName, "CmdUtility_Settings");
                    }

                    hostItem.HostOSUser = string.Empty;
                    hostItem.HostOSPass = string.Empty;
                }
                else if (isSuiteMsgTo)
                    isLanConnection = false;
                else
                    isLanConnection = IsFTConnectionTypeLAN(flag2, hostIPAddress, hostMachineOS);

                // "1" when the host key contains special characters, otherwise "0". It is always
                // "0" for the command-line viewer.
                string isHostPkUnicode = UnicodeConversionUtility.GetInstance.IsSpecialCharacterForPK(hostItem.HostKey) == true ? "1" : "0";
                if (isCommandLineViewer)
                    isHostPkUnicode = "0";

                ConfigurationIniFile.GetInstance.Write("IsHostPKUnicode", isHostPkUnicode, hostMachineID);

                // The viewer code passed to PopulateSchedulerHostDetails is "_cl" for the
                // command-line viewer and "_ft" otherwise.
                string viewerCode = isCommandLineViewer ? "_cl" : "_ft";
                PopulateSchedulerHostDetails(hostItem, viewerCode);

                cmdLine = GetFTCommandLineParameters(isCommandLineViewer, isPerformanceViewerFT, hostMachineID, hostMachineDesc, hostMachineOS, hostVersionStr, hostVersionNumber
                                    , hostUserTopic, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass, flag2, hostIPAddress, accessToken, brokerIP, isLanConnection);
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ PopulateINIValuesAndGetCmdForFileTransferLaunch : " + ex); }

            return cmdLine;
        }

        /// <summary>
        /// Argument order: IP, "0", LAN flag, mode code, user topic, machine ID, description, pass
        /// key, version, broker, description again, access token, then the optional user and
        /// password. Mode codes are 11 or 3 on LAN (perf or not) and 10, 12 or 4 otherwise
        /// (command-line, perf, plain).
        /// </summary>
        private string GetFTCommandLineParameters(bool isCommandLineViewer, bool isPerformanceViewerFT
            , string hostMachineID, string hostDesc, string machineOS, string hostVersion, int iHostVersion
            , string hostUserTopic, string hostKey, string hostWinUserName, string hostWinPassword
            , string hostFlag2, string hostIPAddress, string accessToken, string brokerIP, bool isLanConnection)
        {
            string cmdLine = string.Empty;
            List<string> cmdLineBuilder = new List<string>();

            // The pass key comes from GetEncrHostKey. For the command-line viewer it is replaced
            // by an encrypted "0".
            string hostPassKey = GetEncrHostKey(machineOS, iHostVersion, hostKey);

            EncryptCommandLinePara(hostDesc);
            string hostDescStr = EncryptCommandLinePara(hostDesc);
            cmdLineBuilder.Add(EncryptCommandLinePara(hostIPAddress));
            cmdLineBuilder.Add(EncryptCommandLinePara("0"));

            if (isCommandLineViewer)
                hostPassKey = EncryptCommandLinePara("0");

            if (isLanConnection == true)
            {
                cmdLineBuilder.Add(EncryptCommandLinePara("1"));
                if (isPerformanceViewerFT)
                    cmdLineBuilder.Add(EncryptCommandLinePara("11"));
                else
                    cmdLineBuilder.Add(EncryptCommandLinePara("3"));
            }
            else
            {
                cmdLineBuilder.Add(EncryptCommandLinePara("0"));
                if (isCommandLineViewer)
                    cmdLineBuilder.Add(EncryptCommandLinePara("10"));
                else if (isPerformanceViewerFT)
                    cmdLineBuilder.Add(EncryptCommandLinePara("12"));
                else
                    cmdLineBuilder.Add(EncryptCommandLinePara("4"));
            }

            cmdLineBuilder.Add(EncryptCommandLinePara(hostUserTopic));
            cmdLineBuilder.Add(EncryptCommandLinePara(hostMachineID));
            cmdLineBuilder.Add(EncryptCommandLinePara(hostDesc));
            cmdLineBuilder.Add(hostPassKey);
            cmdLineBuilder.Add(EncryptCommandLinePara(hostVersion));
            cmdLineBuilder.Add(EncryptCommandLinePara(brokerIP));
            cmdLineBuilder.Add(hostDescStr);
            // The access token is appended as read from the INI, without going through
            // EncryptCommandLinePara.
            cmdLineBuilder.Add(accessToken);

            if (!string.IsNullOrEmpty(hostWinUserName))
            {
                hostWinUserName = GetDomainName(hostWinUserName);
                cmdLineBuilder.Add(EncryptCommandLinePara(hostWinUserName));
            }

            if (!string.IsNullOrEmpty(hostWinPassword))
            {
                cmdLineBuilder.Add(EncryptCommandLinePara(hostWinPassword));
            }

            // Joins the arguments with single spaces. The list always has at least twelve items,
            // so index 0 exists.
            cmdLine = cmdLineBuilder[0];
            for (int i = 1; i < cmdLineBuilder.Count; i++)
            {
                cmdLine = cmdLine + " " + cmdLineBuilder[i];
            }

            return cmdLine;
        }

        public string GetDomainName(string hostWinUserNameInput)
        {
            string updatedHostWinUserNameInput = hostWinUserNameInput;
            try
            {
                string backslashPattern = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$";

                string singleBackslashPattern = @"^(?<domain>[^\\]+)\\(?<username>.+)$";

                string at_pattern = @"^(?<username>[^@]+)@(?<domain>.+)$";

                Match match = Regex.Match(hostWinUserNameInput, backslashPattern);
                if (!match.Success)
                {
                   match = Regex.Match(hostWinUserNameInput, singleBackslashPattern);
                }

                if (!match.Success)
                {
                    match = Regex.Match(hostWinUserNameInput, at_pattern);
                }

                if (match.Success)
                {
                    string domain = match.Groups["domain"].Value;
                    string username = match.Groups["username"].Value;
                    updatedHostWinUserNameInput = domain + @"\" + username;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ GetDomainName : " + ex);
            }

            return updatedHostWinUserNameInput;
        }

        /// <summary>
        /// Starts the viewer exe from the application directory, or from the Store app data path
        /// when running as a Store app. The new pid is stored so IsFileTransferWindowRunning can
        /// find the window later.
        /// </summary>
        private void LaunchFileTransfer(string cmdLine, string hostMachineID, bool isCommandLineViewer)
        {
            try
            {
                string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();
                // Keeps everything up to and including the last backslash, so the exe name can be
                // appended directly.
                string runningPath = exePath.Substring(0, exePath.LastIndexOf('\\') + 1);

                // Windows Store
                if (CommonClasses.IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                    runningPath = CommonClasses.IsWindowsStoreApp.GetInstance.GetApplicationDataPath();

                string processName = runningPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer) + ".exe";

                if (isCommandLineViewer)
                    processName = runningPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine) + ".exe";


                Log.WriteLogFile("File Transfer : ObbeZa exe path : " + processName);
                // Disposing the Process object releases only the handle; the started viewer keeps
                // running.
                using (Process p = Process.Start(new ProcessStartInfo(processName, cmdLine)))
                {
                    int Pid = p.Id;
                    if (isCommandLineViewer)
                        ConfigurationIniFile.GetInstance.Write("FtCMDPid", Pid.ToString(), hostMachineID);
                    else
                        ConfigurationIniFile.GetInstance.Write("FtPid", Pid.ToString(), hostMachineID);

                    Log.WriteLogFile("File Transfer : ObbeZa Launched with pid : " + p.Id.ToString());

                    // The shortcut close event is signalled only for the file-transfer viewer,
                    // keyed by machine ID.
                    if (!isCommandLineViewer)
                        CommonClasses.ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, hostMachineID);
                }
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ LaunchFileTransfer : " + ex); }
        }

        /// <summary>
        /// Chooses LAN for host OS "1" or "2" when disable_ftlan is not "1". The host's public IP
        /// (before any colon) must equal the viewer's stored public IP after trimming. The local IP
        /// must also be non-empty and answer a ping. Any other case, or an exception, gives false.
        /// </summary>
        private bool IsFTConnectionTypeLAN(string hostPublicIP, string hostLocalIP, string machineOS)
        {
            bool isLanConnection = false;

            try
            {
                string isDisableFTLan = ConfigurationIniFile.GetInstance.Read("disable_ftlan", "General Settings");
                if (machineOS == "1" ||
                     machineOS == "2")
                {
                    if (isDisableFTLan != "1")
                    {
                   
                        Log.WriteLogFile("File Transfer : HostPublicIP : " + hostPublicIP + ", HostLocalIP : " + hostLocalIP);

                        if (!string.IsNullOrEmpty(hostPublicIP))
                        {
                            string hostPublicIpSplit = string.Empty;
                            string viewerPublicIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                            Log.WriteLogFile("File Transfer : ViewerPublic : " + viewerPublicIP);

                            if (hostPublicIP.Contains(":"))
                                hostPublicIpSplit = hostPublicIP.Substring(0, hostPublicIP.IndexOf(':'));
                            else
                                hostPublicIpSplit = hostPublicIP;

                            Log.WriteLogFile("File Transfer : HostPublicIP after trim : " + hostPublicIpSplit);

                            if (!string.IsNullOrEmpty(viewerPublicIP) && !string.IsNullOrEmpty(hostPublicIpSplit))
                            {
                                // Matching public IPs mean both sides share a network address, and
                                // the ping then confirms the local address is reachable.
                                if (viewerPublicIP.Trim() == hostPublicIpSplit.Trim() && !string.IsNullOrEmpty(hostLocalIP))
                                {
                                    if (PingFTHostLanIP(hostLocalIP))
                                    {
                                        Log.WriteLogFile("File Transfer : Launch FT Lan Connection");
                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("File Transfer : IsFTConnectionTypeLAN : Public IP of Viewer is Empty");
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("File Transfer : IsFTConnectionTypeLAN : Public IP of Host is Empty");
                        }
                    }
                }
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ IsFTConnectionTypeLAN : " + ex); }

            return isLanConnection;
        }

        public bool PingFTHostLanIP(string nameOrAddress)
        {
            try
            {
                using (Ping pinger = new Ping())
                {
                    // Uses a 50 ms timeout, so a slow reply counts as unreachable. Exceptions, for
                    // example from an unresolvable name, are logged and give false.
                    PingReply reply = pinger.Send(nameOrAddress, 50);
                    if (reply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex) { Log.WriteLogFile("File Transfer : E @ PingHostLanIP : " + ex); }

            return false;
        }

        /// <summary>
        /// Asks the host for its state before a file transfer. The JSON carries message_type
        /// "MESSAGE_TO", the target machine and user, and details with operation "file_transfer".
        /// connection_type is "2" for the perf viewer and "1" otherwise. Send failures are logged,
        /// not rethrown.
        /// </summary>
        public void SendFileTransferStartMessageToRPCHost(string hostMachineID, string hostUserTopic, int hostOS, int hostVersion, bool isPerformanceViewerFT)
        {
            try
            {
                HostLoggInStateMessageToDetails hostLoggInStateMessageToDetails = new HostLoggInStateMessageToDetails
                {
                    type = GetHostStateTypeToSendHost(hostOS, hostVersion),
                    operation = "file_transfer",
                    connection_type = isPerformanceViewerFT ? "2" : "1",
                };

                HostLoggInStateMessageTo hostLoggInStateMessageTo = new HostLoggInStateMessageTo
                {
                    message_type = "MESSAGE_TO",
                    to_machine_id = hostMachineID,
                    to_username = hostUserTopic,
                    message_details = hostLoggInStateMessageToDetails,
                };

                string message = JsonConvert.SerializeObject(hostLoggInStateMessageTo);
                SendBroadCastMessage(message);
                Log.WriteLogFile("File Transfer MsgTo Sent " + message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendFileTransferStartMessageToRPCHost : " + ex);
            }
        }

        #endregion
    }
}
