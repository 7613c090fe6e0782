/*
 * Keeps per-account settings in the INI configuration. Most reads and writes go to the section
 * named by the device id stored under "Username" in "DesktopIconClick", and the main window uses
 * these helpers to decide login, configuration, upgrade and scheduling state. Computer settings
 * and user preferences from the server are copied into that section. A named global event then
 * announces the policy change, and a changed in-session indicator or SSO flag leads to a websocket
 * relaunch or a forced logout. Several endless loops block on named cross-process events and react
 * either on the UI dispatcher or by starting processes. The trigger-time helpers store timestamps
 * in one fixed invariant format and later turn them back into elapsed minutes or seconds.
 */
namespace GalviRio
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using GalviRio.CommonClasses;
    using GalviRio.Properties;
    using System;
using ObriTo;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Management.Instrumentation;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using WinFormMouseButtons = System.Windows.Forms.MouseButtons;

    /// <summary>
    /// RemotePCMainUI
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies per-computer permissions from an API response into the INI. When SubUser is "1"
        /// for the device, each field is written only if the response carries a non-empty value, so
        /// absent fields keep their previous INI values; FTAllowed is the exception and defaults to
        /// "1". Any other account type gets "1" for all eight keys. Exceptions anywhere are logged
        /// and swallowed, so writes that ran before the failure stay in the file.
        /// </summary>
        public void UpdateUserComputerSettings(userComputerSettingsJson userComputerSettings, bool isUserTypeApiCall)
        {
            try
            {
                // Becomes true only when the in-session indicator really changes value; it alone
                // decides whether the websocket is relaunched at the end of the method.
                bool isInSessionStatusModified = false;

                // Every write below uses this device id as its section. The two exceptions are the
                // "enterprise" copy of remote_print and the AWL entry.
                var deviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                // Only sub-users take their permissions from the response; every other account
                // falls through to the branch that grants everything.
                if (ConfigurationIniFile.GetInstance.Read("SubUser", deviceId) == "1")
                {
                    // File transfer is reduced to "1" or "0". Any non-empty value other than "1"
                    // disables it, for example "2" writes "0", while a missing or empty value
                    // enables it.
                    if (!string.IsNullOrEmpty(userComputerSettings.file_transfer))
                    {
                        if (userComputerSettings.file_transfer.ToString() == "1")
                        {
                            ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", deviceId);
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("FTAllowed", "0", deviceId);
                        }
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", deviceId);
                    }

                    // These fields are written as received, without normalising. An empty field
                    // leaves the previously stored value in place rather than clearing it.
                    if (!string.IsNullOrEmpty(userComputerSettings.concurrent_remote_sessions))
                    {
                        ConfigurationIniFile.GetInstance.Write("concurrent_remote_sessions", userComputerSettings.concurrent_remote_sessions, deviceId);
                    }

                    if (!string.IsNullOrEmpty(userComputerSettings.remote_reboot))
                    {
                        ConfigurationIniFile.GetInstance.Write("RemoteReboot", userComputerSettings.remote_reboot.ToString(), deviceId);
                    }

                    if (!string.IsNullOrEmpty(userComputerSettings.session_recording))
                    {
                        ConfigurationIniFile.GetInstance.Write("session_recording", userComputerSettings.session_recording.ToString(), deviceId);
                    }

                    if (!string.IsNullOrEmpty(userComputerSettings.video_chat_presession))
                    {
                        ConfigurationIniFile.GetInstance.Write("video_chat_presession", userComputerSettings.video_chat_presession.ToString(), deviceId);
                    }

                    if (!string.IsNullOrEmpty(userComputerSettings.remote_print))
                    {
                        ConfigurationIniFile.GetInstance.Write("remote_print", userComputerSettings.remote_print, deviceId);
                        // When the device section does not have User set to "1", the same remote
                        // print value is also mirrored into the "enterprise" section.
                        if (!(ConfigurationIniFile.GetInstance.Read("User", deviceId) == "1"))
                        {
                            ConfigurationIniFile.GetInstance.Write("remote_print", userComputerSettings.remote_print, "enterprise");
                        }
                    }

                    if (!string.IsNullOrEmpty(userComputerSettings.in_session_indicator))
                    {

                        // The old value is read before it is overwritten so the two can be
                        // compared below.
                        var previousIndicatorSetting = ConfigurationIniFile.GetInstance.Read("in-session_indicator", deviceId);

                        ConfigurationIniFile.GetInstance.Write("in-session_indicator", userComputerSettings.in_session_indicator, deviceId);

                        // With nothing stored yet, only a new "0" counts as a change: empty to "0"
                        // triggers the relaunch, empty to "1" does not. Once a value is stored,
                        // any difference counts, such as "1" to "0" or "0" to "1".
                        if (string.IsNullOrEmpty(previousIndicatorSetting))
                        {
                            if (userComputerSettings.in_session_indicator == "0")
                            {
                                Log.WriteLogFile("previous Insession Indicator : " + previousIndicatorSetting + ", updated Insession Indicator : " + userComputerSettings.in_session_indicator + " - changed");
                                isInSessionStatusModified = true;
                            }
                        }
                        else
                        {
                            if (previousIndicatorSetting != userComputerSettings.in_session_indicator)
                            {
                                Log.WriteLogFile("previous Insession Indicator : " + previousIndicatorSetting + ", updated Insession Indicator : " + userComputerSettings.in_session_indicator + " - changed");
                                isInSessionStatusModified = true;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(userComputerSettings.remote_sound))
                    {
                        ConfigurationIniFile.GetInstance.Write("ResumeSound", userComputerSettings.remote_sound, deviceId);
                    }
                }
                else
                {
                    // Admin user writing all with default value 1
                    ConfigurationIniFile.GetInstance.Write("FTAllowed", "1", deviceId);
                    ConfigurationIniFile.GetInstance.Write("concurrent_remote_sessions", "1", deviceId);
                    ConfigurationIniFile.GetInstance.Write("RemoteReboot", "1", deviceId);
                    ConfigurationIniFile.GetInstance.Write("session_recording", "1", deviceId);
                    ConfigurationIniFile.GetInstance.Write("video_chat_presession", "1", deviceId);
                    ConfigurationIniFile.GetInstance.Write("remote_print", "1", deviceId);
                    // Forcing the indicator to "1" here does not set isInSessionStatusModified, so
                    // this branch never triggers the websocket relaunch.
                    ConfigurationIniFile.GetInstance.Write("in-session_indicator", "1", deviceId);
                    ConfigurationIniFile.GetInstance.Write("ResumeSound", "1", deviceId);
                }

                // The comparison is case-insensitive, so "Enterprise" also matches. Note that the
                // AWL write reverses the usual order: the key is the device id and the section is
                // "AWL". A sys_auth of "1" writes "1"; any other value, including null, writes
                // "0".
                if (ConfigurationIniFile.GetInstance.Read("plan_desc", deviceId).ToLower() == "enterprise")
                {
                    if (userComputerSettings.sys_auth == "1")
                    {
                        ConfigurationIniFile.GetInstance.Write(deviceId, "1", "AWL");
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write(deviceId, "0", "AWL");
                    }
                }
                // The named policy-change event is set only after every write above has finished,
                // so anything waiting on it reads the updated values. A failure to get or set the
                // handle is ignored.
                try
                {
                    ShortcutFeatureMethods.GetInstance.GetGlobalEventHandle(PredefinedGlobalEvents.GetInstance.EVENT_FT_POLICY_CHANGE).Set();
                }
                catch (Exception)
                {
                }
                if (isInSessionStatusModified)
                {

                    Log.WriteLogFile("InSession Indicator Changed So Restaring Websocket");

                    // The relaunch runs on a new STA thread, so this method returns without
                    // waiting for the websocket to restart.
                    Thread autoRelaunchAppThread = new Thread(() =>
                    {
                        LaunchWebSocketThread(false);
                    });
                    autoRelaunchAppThread.SetApartmentState(ApartmentState.STA);
                    autoRelaunchAppThread.Start();
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ userComputerSettings parsing [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Stores the role, delete permission, SSO flag, computer preference and 2FA state for the
        /// current device id. It returns false only when an SSO flag is already stored and differs
        /// from the API value. In that case it prompts for logout, clears the tree view, aborts two
        /// worker threads and skips the remaining writes. In every other case it returns true,
        /// including a null argument and a caught exception.
        /// </summary>
        private bool UpdateUserPreference(UpdateUserSettings userPreferences)
        {
            try
            {
                //updating users properties to config file
                if (userPreferences != null)
                {
                    string deviceID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                    // The two role flags are always written as a pair, so afterwards exactly one
                    // of SubAdmin and SubUser is "1".
                    if (userPreferences.is_admin == true)
                    {
                        ConfigurationIniFile.GetInstance.Write("SubAdmin", "1", deviceID);
                        ConfigurationIniFile.GetInstance.Write("SubUser", "0", deviceID);
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", deviceID);
                        ConfigurationIniFile.GetInstance.Write("SubUser", "1", deviceID);
                    }


                    ConfigurationIniFile.GetInstance.Write("delete_computer", (userPreferences.delete_computer).ToString(), deviceID);

                    string storedSso_flag = string.Empty;
                    storedSso_flag = ConfigurationIniFile.GetInstance.Read("sso_flag", deviceID);

                    var ssoFromApi = string.Empty;
                    // The API value is compared case-insensitively and stored in lower case, so
                    // "True" from the API matches a stored "true".
                    ssoFromApi = userPreferences.sso_flag.ToString();

                    if (!string.IsNullOrEmpty(ssoFromApi))
                    {
                        // Both a first-time write (nothing stored yet) and an unchanged flag keep
                        // the session, and LogoutRequired is cleared to "0".
                        if (string.IsNullOrEmpty(storedSso_flag) || storedSso_flag.ToLower() == ssoFromApi.ToLower())
                        {
                            ConfigurationIniFile.GetInstance.Write("sso_flag", ssoFromApi.ToLower(), deviceID);
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0", deviceID);
                        }
                        else if (!string.IsNullOrEmpty(storedSso_flag))
                        {
                            // Reached when a stored flag exists and differs after lowercasing, for
                            // example stored "false" and API "True".
                            Log.WriteLogFile("SSO accoutn preferences changed ");
                            ConfigurationIniFile.GetInstance.Write("sso_flag", ssoFromApi.ToLower(), deviceID);
                            // The new flag and LogoutRequired "1" are saved before the dialog. If
                            // the user does not confirm, they remain as written, because only a
                            // confirming result calls LogoutRememberMeUntick.
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", deviceID);

                            string dispMsg = strings.String_TheSsoSettingsForYourAccountHaveBeenUpdatedMessage;
                            // Invoke blocks until the dialog closes, so the tree view clearing and
                            // thread aborts below happen only after the user responds.
                            Application.Current?.Dispatcher?.Invoke((Action)delegate
                            {
                                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), dispMsg, RPCMessageBoxOperation.LogOutInvalidToken))
                                {
                                    LogoutRememberMeUntick();
                                }
                            });
                            ClearTreeViewItems();
                            // Both thread fields are passed by ref so AbortThread can act on the
                            // stored references themselves.
                            ThreadFunctions.AbortThread(ref objListOfThreads.DequeueThread);
                            ThreadFunctions.AbortThread(ref objListOfThreads.SuiteWebsocketForRefreshThread);
                            return false;
                        }
                    }

                    // "Groups" turns on group-based sub-admin, and "All Comps" and "Selected
                    // Comps" turn it off. Any other value leaves GroupSubAdmin as it was, while
                    // comp_pref itself is still stored on the next line.
                    switch (userPreferences.comp_pref)
                    {
                        case "Groups":
                            ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", deviceID);
                            break;
                        case "All Comps":
                        case "Selected Comps":
                            ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", deviceID);
                            break;
                        default:
                            break;
                    }

                    ConfigurationIniFile.GetInstance.Write("comp_pref", userPreferences.comp_pref, deviceID);
                    ConfigurationIniFile.GetInstance.Write("2fa_enabled", userPreferences.status_2FA.ToString(), deviceID);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ UUP [" + e.ToString());
            }
            // This line is reached both after a successful update and after a logged exception.
            return true;
        }

        private void ValidatePublicIP()
        {
            try
            {
                string strPublicIp = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");
                if (string.IsNullOrEmpty(strPublicIp) || strPublicIp == "1.1.1.1")
                {
                    strPublicIp = CommonMethods.GetInstance.GetPublicIP();
                    Log.WriteLogFile("PublicIP from JSP [" + strPublicIp + "]");

                    if (!string.IsNullOrEmpty(strPublicIp))
                        ConfigurationIniFile.GetInstance.Write("IP", strPublicIp, "General Settings");
                    else
                    {
                        try
                        {
                            // Short pause before the single retry of the public IP lookup.
                            Thread.Sleep(100);
                            // Try again
                            strPublicIp = CommonMethods.GetInstance.GetPublicIP();
                            if (!string.IsNullOrEmpty(strPublicIp))
                                ConfigurationIniFile.GetInstance.Write("IP", strPublicIp, "General Settings");
                            else
                            {
                                // Check if still fails Write localip into ini file
                                Log.WriteLogFile("GetPublicIP api not retuned any value, so writing localip in ini file");
                                // The fallback asks specifically for the Ethernet interface type.
                                string localIP = CommonMethods.GetInstance.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                                if (!string.IsNullOrEmpty(localIP))
                                {
                                    ConfigurationIniFile.GetInstance.Write("IP", localIP, "General Settings");
                                }
                                }

                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ ValidatePublicIP 1 [" + e.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ ValidatePublicIP : " + e.ToString());
            }
        }

        // To wait for VirtualDriver changed events from Viewer Service to update UI while exiting API user goto Ready to connect page and delete/change the virtual driver
        private void WaitForVirtualDriverModifiedEventFromViewerService()
        {
            // Runs for the whole life of its thread. The outer loop opens the named manual-reset
            // event, and the inner loop waits on it, re-arms it and refreshes the virtual display.
            // Errors while handling a signal are logged and the inner loop waits again on the same
            // handle. Only a failure in the outer body counts toward the retry limit, and a
            // ThreadAbortException ends the method.
            int trials = 0;
            // Failures are counted without ever being reset: trials 1 to 4 sleep one second and
            // retry, and the fifth failure leaves the loop.
            while (true)
            {
                try
                {
                    // The event is manual-reset, so once signalled it stays set until Reset. The
                    // Reset after WaitOne re-arms it; without that, WaitOne would return at once
                    // on every pass.
                    EventWaitHandle eventWait = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For Virtual Driver Modified Event From VService Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE);
                            eventWait.WaitOne();
                            Log.WriteLogFile("Wait For Virtual Driver Modified Event From VService Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_VMD_MODIFIED_FROM_VIEWERSERVICE);
                            // The reset happens before the refresh, so a signal that arrives
                            // during the refresh stays set and is handled on the next pass.
                            // Several such signals collapse into one.
                            eventWait.Reset();

                            // Nothing happens for a signal when no virtual display object exists.
                            // Otherwise both calls run synchronously on the UI dispatcher, and
                            // waiting resumes only after both finish.
                            if (VirtualDisplayObj != null)
                            {
                                //If it is received from Hostviewer service then need to update monitor counts
                                Application.Current?.Dispatcher?.Invoke((Action)delegate
                                {
                                    VirtualDisplayObj.UpdateAddDisplayDriver();
                                    VirtualDisplayObj.LoadVirtualMonitorData();
                                });
                            }
                        }
                        catch (ThreadAbortException) { eventWait.Close(); return; }
                        catch (Exception e)
                        {
                            // The handle is kept and the inner loop goes straight back to waiting.
                            Log.WriteLogFile("E @ at Wait for Virtual Driver Modified Event : [" + e.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    trials++;
                    Log.WriteLogFile("Exception while Wait For Virtual Driver Modified Event event (" + trials + ") at WaitForVirtualDriverModifiedEventFromService: [" + e.ToString() + "]");
                    if (trials < 5) continue;
                    else break;
                }
            }
        }

        //will wait for the eventdetails in executed and launch brivedor360 tray icons and bglaunch
        private void WaitForBriveDor360TrayLaunchEventFromDownloader()
        {
            // Uses the same wait, reset and retry structure as the virtual display loop. On each
            // signal it starts two executables under the folder returned by ProgramFilesx86. Each
            // launch has its own try, so a failure starting one does not prevent the other.
            int trials = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventWait = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Wait For Brivedor 360 Tray Event From Downloader Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER);
                            eventWait.WaitOne();
                            Log.WriteLogFile("Wait For Brivedor 360 Tray Event From Downloader Waiting Received : " + PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TRAY_FROM_DOWNLOADER);
                            eventWait.Reset();
                            try
                            {
                                Log.WriteLogFile("Launching Idrivetray");
                                string programFilesX86 = ProgramFilesx86();

                                // The executable path is plain concatenation onto the folder
                                // returned by ProgramFilesx86.
                                var idTrayPath = programFilesX86 + @"\IDriveWindows\id_tray.exe"; // For x86 machine
                                string idTrayArguments = string.Empty;
                                // The tray arguments become "minremotepc " (the copied literal
                                // plus a trailing space).
                                idTrayArguments = string.Copy("minremotepc");
                                idTrayArguments += " ";
                                try
                                {
                                    Process process = Process.Start(new ProcessStartInfo(idTrayPath, idTrayArguments));
                                    Log.WriteLogFile(string.Format("Launched id_tray : {0} from {1}", process.Id, idTrayPath));

                                }
                                catch (Exception e)
                                {
                                    Log.WriteLogFile("Exception @ launching id_tray [" + e.ToString() + "]");
                                }

                                // The background launcher sits in the same folder as the tray
                                // executable.
                                var idBgLaunchPath = programFilesX86 + @"\IDriveWindows\id_bglaunch.exe";// For x86
                                string bgLaunchArguments = string.Empty;
                                bgLaunchArguments = string.Copy("mini");
                                bgLaunchArguments = idTrayArguments + " ";
                                try
                                {
                                    Process process1 = Process.Start(new ProcessStartInfo(idBgLaunchPath, bgLaunchArguments));
                                    Log.WriteLogFile(string.Format("Launched id_bglaunch : {0} from {1}", process1.Id, idBgLaunchPath));
                                }
                                catch (Exception e)
                                {
                                    Log.WriteLogFile("Exception @ launching id_bglaunch [" + e.ToString() + "]");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile(" Exception @ Launching id_tray/id_bglaunch [" + e.ToString() + "]");
                            }
                        }
                        catch (ThreadAbortException) { eventWait.Close(); return; }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ at Wait for Brivedor 360 Tray Event : [" + e.ToString() + "]");
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    trials++;
                    Log.WriteLogFile("Exception while Wait For Brivedor 360 Tray Event (" + trials + ") at WaitForBriveDor360TrayLaunchEventFromDownloader: [" + e.ToString() + "]");
                    if (trials < 5) continue;
                    else break;
                }
            }
        }

        /// <summary>
        /// Returns true only when the trimmed ServiceType in "General Settings" is "2" or "3". For
        /// example, " 3 " counts, while "1" or an empty value does not. A read error also gives
        /// false.
        /// </summary>
        public bool IsMachineConfigured()
        {
            bool isMachineConfigured = false;
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "2" ||
                    ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    isMachineConfigured = true;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @ IsMachineConfigured [" + e.ToString() + "]");
            }
            return isMachineConfigured;
        }

        public bool IsAccoutLoginAndNotConfigured()
        {
            // The check is exact and case-sensitive, so any stored value other than "true" means
            // not logged in.
            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
            {
                // Example: with Login "true", ServiceType "2" and the suite websocket off, this
                // returns false. Turning the websocket on makes it true.
                if (IsEnableSuiteWebsocket || !IsMachineConfigured())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false only when both the stored device id and the given name are non-empty and
        /// string.Compare finds them different; case matters, so "AB" and "ab" differ. If either
        /// value is empty, the users count as the same. The outcome is also recorded as "true" or
        /// "false" under PreviousAndCurrentUserSame.
        /// </summary>
        public bool IsLoggedinUserAndPreviousLoggedinUserSame(string userName)
        {
            string currentDeviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            if (!string.IsNullOrEmpty(currentDeviceId) && !string.IsNullOrEmpty(userName) && string.Compare(currentDeviceId, userName) != 0)
            {
                ConfigurationIniFile.GetInstance.Write("PreviousAndCurrentUserSame", "false", "General Settings");
                return false;
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("PreviousAndCurrentUserSame", "true", "General Settings");
                return true;
            }
        }

        /// <summary>
        /// An upgrade is needed when AccountStatus is exactly "S" or the device's FreeTrailDays is
        /// "0". Examples: status "A" with days "5" gives false, status "S" with days "5" gives
        /// true, and an empty status with days "0" gives true. An exception before the decision
        /// leaves the result false.
        /// </summary>
        public bool IsAccountNeedsToUpgrade(bool isShowUpgradePopUp = true)
        {
            bool isAccountNeedsToUpgrade = false;
            try
            {
                string accountStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                string freeTrailDays = ConfigurationIniFile.GetInstance.Read("FreeTrailDays", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if ((string.IsNullOrWhiteSpace(accountStatus) || accountStatus != "S") && (freeTrailDays != "0"))
                {

                    isAccountNeedsToUpgrade = false;
                }
                else
                {
                    isAccountNeedsToUpgrade = true;
                    if (isShowUpgradePopUp)
                    {
                        ShowUpgradePopup();
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Exception @ CheckAccountStatus: " + e.ToString());
            }

            return isAccountNeedsToUpgrade;
        }

        /// <summary>
        /// With no box pending, a new one is created, owned by the current parent window, shown
        /// modally and then disposed. A pending box is shown with ShowDialog instead. In both cases
        /// the field is cleared afterwards, so the next call starts with a fresh box.
        /// </summary>
        public void ShowUpgradePopup()
        {
            if (objUpgradeBox == null)
            {
                objUpgradeBox = new UpgradeBox();
                objUpgradeBox.Owner = GetCurrentParrentWindow();
                objUpgradeBox.ShowDialogExtention<UpgradeBox>();
                objUpgradeBox.Dispose();
            }
            else
            {
                objUpgradeBox.ShowDialog();
            }
            objUpgradeBox = null;
        }

        /// <summary>
        /// Dialogs stack on the most recently added popup in the owner list, and the main window is
        /// used when the list is empty. If an exception occurs, the method returns null.
        /// </summary>
        public System.Windows.Window GetCurrentParrentWindow()
        {
            System.Windows.Window currentParrentWindow = null;
            try
            {
                currentParrentWindow = GetInstance.IsAnyPopUpWindowDisplayingOwnerObjectList.AsQueryable().LastOrDefault();
                if (currentParrentWindow == null)
                {
                    currentParrentWindow = RemotePCMainUI.GetInstance;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GCPW [" + e.ToString() + "]");
            }

            return currentParrentWindow;
        }

        //without disablling host
        public void LogoutApplicationIncaseOfInvalidTokenValidation(bool isDisableHost = false, string strErrorMessage = "")
        {
            // Runs synchronously on this window's dispatcher. When no message is given, the
            // generic connect error text is shown.
            Dispatcher.Invoke((Action)delegate
            {
                string message = string.Empty;
                if (string.IsNullOrEmpty(strErrorMessage))
                {
                    message = strings.Connect_Error;
                }
                else
                {
                    message = strErrorMessage;
                }
                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), message, RPCMessageBoxOperation.PasswordChanged))
                {
                    // LogoutRequired is cleared to "0" before LogoutApplication runs, but only
                    // when the user confirms the dialog.
                    ConfigurationIniFile.GetInstance.Write("LogoutRequired", "0", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    LogoutApplication(isDisableHost, true, "");
                }

                // The cursor override is cleared whether or not the user confirmed.
                Mouse.OverrideCursor = null;
            });
        }

        /// <summary>
        /// Stores DateTime.Now under the given key in the device section, using a fixed pattern and
        /// the invariant culture. The GetPreviousTriggerTime helpers parse that same pattern
        /// exactly, and both sides use local time.
        /// </summary>
        public void WriteCurrentTriggerTime(string key)
        {
            try
            {
                // Define the format that matches what you're trying to save in .ini
                string format = "yyyy-MM-dd HH:mm:ss";

                // Get the current time in the desired format
                string currentTime = DateTime.Now.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

                // Write the current time to .ini file with the specified format
                ConfigurationIniFile.GetInstance.Write(key, currentTime, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ WriteCurrentTriggerTime : " + e.ToString());
            }
        }

        public string GetPreviousTriggerTime(string key)
        {
            // Returns the raw stored text, which callers pass to the minute or second helpers
            // below.
            return ConfigurationIniFile.GetInstance.Read(key, ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
        }

        /// <summary>
        /// Tries the exact storage pattern first and falls back to Convert.ToDateTime under the
        /// current culture. Text that neither can parse returns 0. Example: a value written 90
        /// seconds ago gives 1.5, and a stored time later than now gives a negative result.
        /// </summary>
        public double GetPreviousTriggerTimeInMinutes(string triggerTime)
        {
            double timeDifference = 0;
            try
            {
                DateTime parsedTime;
                // You must use the exact format string that corresponds to the actual format of `triggerTime`
                string format = "yyyy-MM-dd HH:mm:ss";

                // Attempt to parse the date with the exact format
                if (!DateTime.TryParseExact(triggerTime, format,
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            System.Globalization.DateTimeStyles.None,
                                            out parsedTime))
                {
                    // Fall back to a general parse if the exact format parsing fails
                    try
                    {
                        parsedTime = Convert.ToDateTime(triggerTime); // This line might throw an exception if the date is not in a recognizable format
                    }
                    catch
                    {
                        return timeDifference; // Return 0 if parsing fails
                    }
                }

                // Both sides are local times, matching the DateTime.Now used by
                // WriteCurrentTriggerTime.
                TimeSpan span = DateTime.Now - parsedTime;
                timeDifference = span.TotalMinutes;
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetPreviousTriggerTimeInMinutes : " + e.ToString());
            }
            return timeDifference;
        }

        /// <summary>
        /// Uses the same parsing as the minute version but returns TotalSeconds, so a value written
        /// 90 seconds ago gives 90. A result of 0 comes both from unparsable text and from a value
        /// written this very second.
        /// </summary>
        public double GetPreviousTriggerTimeInSeconds(string triggerTime)
        {
            double timeDifference = 0;
            try
            {
                DateTime parsedTime;
                string format = "yyyy-MM-dd HH:mm:ss"; // Ensure this matches the .ini save format

                // Attempt to parse using the exact format first
                if (!DateTime.TryParseExact(triggerTime, format,
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            System.Globalization.DateTimeStyles.None,
                                            out parsedTime))
                {
                    // Fall back to a general parse if the exact format parsing fails
                    try
                    {
                        parsedTime = Convert.ToDateTime(triggerTime); // This line might throw an exception if the date is not in a recognizable format
                    }
                    catch
                    {
                        return timeDifference; // Return 0 if parsing fails
                    }
                }

                TimeSpan span = DateTime.Now - parsedTime;
                timeDifference = span.TotalSeconds;
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ GetPreviousTriggerTimeInSeconds : " + e.ToString());
            }
            return timeDifference;
        }
        /// <summary>
        /// True only when scheduling is enabled ("1") and ObjUt.User is false, with either SubUser
        /// true or SubAdmin and GroupUser both true. For example, SubAdmin true with GroupUser
        /// false gives false.
        /// </summary>
        public bool IsScheduleAccessUser()
        {
            if (ObjUt.User == false && (ObjUt.SubUser == true || (ObjUt.SubAdmin == true && ObjUt.GroupUser == true)))
            {
                if (strSchedulerEnabled == "1")
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsScheduleAccessForUserEnabled()
        {
            if (IsScheduleAccessUser())
            {
                // A null group list makes the lifted comparison false, so a missing list counts
                // the same as an empty one.
                if (ResourceSchedulerGroupList?.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With an empty key, IsDefaultkey becomes "1" and the key is taken from the first four
        /// characters of the value stored under the device id in "AT". For example, "abcdefg" gives
        /// "abcd", while "abc" leaves the key empty. The key is then base64-encoded, AES-encrypted
        /// and written to both INI files. The service is notified only after both writes.
        /// </summary>
        public void UpdatePersonalKey(string sPersonalKey)
        {
            try
            {
                if (string.IsNullOrEmpty(sPersonalKey))
                {
                    ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "1", "RegSettings");
                    string devicId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string loginName = ConfigurationIniFile.GetInstance.Read(devicId, "AT");
                    if (!string.IsNullOrEmpty(loginName))
                    {
                        if (loginName.Length >= 4)
                        {
                            sPersonalKey = loginName.Substring(0, 4);
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Update Personal Key Proxy topic is empty : " + loginName);
                    }
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("IsDefaultkey", "0", "RegSettings");
                }
                bool isUnicode = false;
                // ConvertToBase64ForPK reports through isUnicode whether Unicode conversion was
                // needed. That flag is saved as isPKUnicode next to the encrypted key so both are
                // stored together.
                string strPK = CommonMethods.AesHostKeyEncrypt(UnicodeConversionUtility.GetInstance.ConvertToBase64ForPK(sPersonalKey, ref isUnicode));
                string strIsUnicode = isUnicode == true ? "1" : "0";


                ConfigurationIniFile.GetInstance.Write("isPKUnicode", strIsUnicode, "RegSettings");
                ConfigurationIniFile.GetInstance.Write("Access Password", strPK, "RegSettings");
                ConfigurationPKIniFile.GetInstance.Write("Access Password", strPK, "RegSettings");
                EventsToService.GetInstance.NotifyPersonalKeyChangeToService();
                UpdatePerformanceHostJsonSetChangePersonalKey();
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ UpdatePersonalKey : " + e.ToString());
            }
        }

        /// <summary>
        /// Clears the override cursor on the UI dispatcher. It does nothing without a current
        /// Application, and any error is ignored.
        /// </summary>
        public void ClearCursor()
        {
            try
            {
                Application.Current?.Dispatcher?.Invoke((Action)delegate
                {
                    Mouse.OverrideCursor = null;
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// In deep-integration mode the connected viewers are split by type. Any non-performance
        /// viewer opens chat through the service, and any performance viewer sends SHOW_HOST_STATUS
        /// down the pipe; a mixed list does both, and a null or empty list does neither. Outside
        /// that mode, chat always goes through the service.
        /// </summary>
        public void LaunchHostChat()
        {
            try
            {
                if(IsPerformanceHostDeepIntegration)
                {
                    var lisViewer = GetAllConnctedViewersInfo();
                    if(lisViewer != null)
                    {
                        if(lisViewer.Any(x => !IsPerformanceConnectedViewer(x.viewerMachineID)))
                        {
                            EventsToService.GetInstance.NotifyOpenChatToService();
                        }

                        if(lisViewer.Any(x => IsPerformanceConnectedViewer(x.viewerMachineID)))
                        {
                            // The command is sent twice over: as the decimal text of its numeric
                            // code and as the code itself.
                            string strCommand = ((int)RPCAcessDetailsCommandCodes.SHOW_HOST_STATUS).ToString();
                            RPCPipeWithPerformanceServiceForDetails.WriteAccesspipe(strCommand, (int)RPCAcessDetailsCommandCodes.SHOW_HOST_STATUS);
                        }
                    }
                }
                else
                {
                    EventsToService.GetInstance.NotifyOpenChatToService();
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ LaunchHostChat : " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the lower-cased plan_desc for the current device; a null read becomes an empty
        /// string.
        /// </summary>
        public string GetUserPlanTye()
        {
            string deviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            return ConfigurationIniFile.GetInstance.Read("plan_desc", deviceId)?.ToLower() ?? string.Empty;
        }

        public void UpdateEnableNotNowValueInINI()
        {
            try
            {
                // Acts only while the option is visible. Hiding it first means repeated calls
                // write NotNow "1" only once.
                if (IsEnableNotNowIsVisible)
                {
                    IsEnableNotNowIsVisible = false;
                    var deviceId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    ConfigurationIniFile.GetInstance.Write("NotNow", "1", deviceId);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Enable And Not Now : E @ UpdateNotNowValueInINI : " + e.ToString());
            }
        }

        /// <summary>
        /// Waits on the named IP-blocked event and logs out on the UI thread each time it fires. An
        /// exception while handling a signal closes the handle and breaks to the outer loop, which
        /// opens a fresh handle without counting a trial. Only failures in the outer body count
        /// toward the limit of five, with a one-second sleep between them.
        /// </summary>
        private void AwaitForIPBlockedLogoutEvent()
        {
            int trials = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventForIPBlockedLogout = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await For IP Blocked Logout Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            eventForIPBlockedLogout.WaitOne();
                            Log.WriteLogFile("Await For IP Blocked Logout Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            eventForIPBlockedLogout.Reset();

                            try
                            {
                                // Invoke is synchronous, so the next wait begins only after
                                // LogoutApplication returns.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    // invoking logout on UI level
                                    string dispMsg = strings.String_AccessDeniedIP + " " + ConfigurationIniFile.GetInstance.Read("IP", "General Settings") + " " + strings.String_ContactAdmin;
                                    LogoutApplication(false, true, dispMsg);
                                });
                            }
                            catch (Exception e)
                            {
                                Log.WriteLogFile("E @ ABLE [" + e.ToString() + "]");
                            }


                        }
                        catch (ThreadAbortException) { eventForIPBlockedLogout.Close(); return; }
                        catch (Exception e)
                        {
                            // This handle is closed before the break because the outer loop opens
                            // a new one for the same named event.
                            eventForIPBlockedLogout.Close();
                            Log.WriteLogFile("Exception at WaitForIPBlockedLogoutEvent: " + e.Message);
                            break;
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    trials++;
                    Log.WriteLogFile("Exception while WaitForIPBlockedLogoutEvent event (" + trials + ") at WaitForIPBlockedLogoutEvent: " + e.Message);
                    if (trials < 5) continue;
                    else break;
                }
            }
        }

        /// <summary>
        /// Follows the same structure as the IP-blocked loop. On each signal, GetWhiteListedIPs is
        /// called directly on this waiting thread rather than on the UI dispatcher. Both abort
        /// handlers log the full exception before leaving.
        /// </summary>
        private void AwaitForIPWhiteListEvent()
        {
            int trials = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle eventForIPWhiteListEvent = null;
                    if (eventForIPWhiteListEvent == null)
                    {
                        eventForIPWhiteListEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                    }

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await For IP White List Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                            eventForIPWhiteListEvent.WaitOne();
                            Log.WriteLogFile("Await For IP WhiteListEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_IP_WHITE_LIST);
                            // Resetting before the refresh means a signal that arrives while the
                            // list is being fetched stays set and triggers one more fetch; several
                            // such signals collapse into one.
                            eventForIPWhiteListEvent.Reset();

                            GetWhiteListedIPs();
                        }
                        catch (ThreadAbortException ex) { eventForIPWhiteListEvent.Close(); Log.WriteLogFile("E @ Await For IP WhiteList Event - ThreadAbortException inner: [" + ex.ToString() + "]"); return; }
                        catch (Exception e)
                        {
                            // An error closes the handle and returns to the outer loop, which
                            // opens a new handle without counting a trial.
                            eventForIPWhiteListEvent.Close();
                            Log.WriteLogFile("E @ Await For IP WhiteList Event: [" + e.ToString() + "]");
                            break;
                        }
                    }
                }
                catch (ThreadAbortException ex) { Log.WriteLogFile("E @ Await For IP WhiteList Event - ThreadAbortException outer: [" + ex.ToString() + "]"); break; }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    trials++;
                    Log.WriteLogFile("E @ while Await For IP WhiteList Event event (" + trials + ") at Await For IP WhiteList Event: [" + e.ToString() + "]");
                    if (trials < 5) continue;
                    else break;
                }
            }
        }

    }
}
