/*
 * Finds, closes and launches the helper processes for file transfer, command line and performance
 * viewing, and decides how a user must authenticate before connecting to a remote host. Running
 * helpers are matched to a host by reading their command lines and comparing positional tokens
 * with the host's machine ID. VerifyAuthentication is the entry point for authentication. It
 * clears the host's in-memory credentials, reloads saved ones from the XML store or from values a
 * file-transfer helper left in the ini file, and works out which credentials are still missing.
 * Only then does it open the modal HostAuthentication dialog, and it saves what the user entered
 * back to the XML and JSON stores.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using GalviRio.PopUpWindows;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using GalviRio.CommonClasses;
using WebSocketSharp;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region FOR PERFORMANCE
        /// <summary>
        /// Scans every running file-transfer process and kills the first one whose decoded
        /// command-line token 5 equals machineID and whose decoded token 3 is "11" or "12". It
        /// returns true only when a process was killed. A failure on one process is logged and the
        /// scan moves on to the next.
        /// </summary>
        private bool KillRunningFileTransferForPerformance(string machineID)
        {
            try
            {
                // The process name comes from the product mapping without the ".exe" suffix, as
                // GetProcessesByName requires.
                Process[] proclist = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer));
                foreach (Process proc in proclist)
                {
                    try
                    {
                        string[] stringSeparators = GetFileTransferCommandLineArgs(proc);

                        // Positional tokens 3 and 5 are read, so at least six tokens are needed;
                        // shorter command lines are skipped.
                        if (stringSeparators.Count() > 5)
                        {
                            string procIdentifier = UnicodeConversionUtility.GetInstance.ConvertFromBase64(stringSeparators[3], "0");

                            string strProcMAchineID = UnicodeConversionUtility.GetInstance.ConvertFromBase64(stringSeparators[5], "0");

                            if (machineID == strProcMAchineID)
                            {
                                // Both checks must pass; a process for the same host with any
                                // other identifier is left running.
                                if (procIdentifier == "11" || procIdentifier == "12")
                                {
                                    proc.Kill();
                                    // The FtPid entry under the host's machine-ID section is
                                    // blanked so that no stale process ID stays recorded for this
                                    // host.
                                    ConfigurationIniFile.GetInstance.Write("FtPid", "", strProcMAchineID);

                                    Log.WriteLogFile("File Transfer Closed");
                                    // Returning here stops the scan, so at most one process is
                                    // killed per call.
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ KillRunningFileTransferForPerformance inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillRunningFileTransferForPerformance : " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Turns a running helper's command line into positional tokens by removing the helper's
        /// own executable path and all double quotes, then splitting on single spaces. For example,
        /// "C:\App\FT.exe" a b c becomes a b c, which gives ["a","b","c"]. It returns an empty
        /// array when the command line is empty or unreadable, and callers treat that as "too few
        /// tokens".
        /// </summary>
        private string[] GetFileTransferCommandLineArgs(Process process)
        {
            try
            {
                // A null result is allowed here; the length log prints blank and the emptiness
                // check below skips parsing.
                string filetransferArgs = ExtractCommandLineFromWin32(process);

                Log.WriteLogFile("existing FT cmdline length " + filetransferArgs?.Length);

                if (!string.IsNullOrEmpty(filetransferArgs))
                {
                    string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString();

                    // Keeps the trailing backslash, so appending the executable name below forms a
                    // full path.
                    string dllDirectoryPath = exePath.Substring(0, exePath.LastIndexOf('\\') + 1);

                    if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                    {
                        // Store-packaged installs run the helper from the application data path,
                        // so that location replaces the assembly directory.
                        dllDirectoryPath = IsWindowsStoreApp.GetInstance.GetApplicationDataPath();
                    }
                    string ftFileInMachine = dllDirectoryPath + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.FileTransfer) + ".exe";
                    // The replace is an exact substring match, so the path must match the one in
                    // the command line character for character to be stripped.
                    filetransferArgs = filetransferArgs.Replace(ftFileInMachine, "");
                    // Quotes are removed only after the path is stripped, so the quoted path can
                    // be matched first; the trim drops the space left at the front.
                    filetransferArgs = filetransferArgs.Replace("\"", "").Trim();
                    // Split on a single space keeps empty entries, so two spaces in a row add an
                    // empty token and shift every later index.
                    return filetransferArgs.Split(' ');
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetFileTransferCommandLineArgs : " + ex.ToString());
            }

            // A fresh empty array is returned rather than null, so callers can call Count()
            // without a null check.
            return new string[0];
        }

        /// <summary>
        /// Opens the command-line tool for a host by launching the file-transfer helper in
        /// command-line mode. Only a Default operationType goes through the block, file-transfer
        /// and scheduler checks; any other value skips straight to the launch. When any check
        /// fails, the method returns without launching.
        /// </summary>
        private void LaunchCommandLineToHost(RemoteHostModel hostItem, ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.Default)
        {
            try
            {
                Log.WriteLogFile("Command Line Host : " + hostItem.HostName);
                // Non-default operation types come from a host response that has already passed
                // these checks, so they go straight to the launch.
                if (operationType == ResponseFromHostMessageTo.Default)
                {
                    string errorMsg = string.Empty;
                    if (IsCommandLineUtilityBlocked(hostItem.MachineID, hostItem.HostName, ref errorMsg))
                    {
                        Log.WriteLogFile("Command Line Host : " + hostItem.HostName + ", " + errorMsg);
                        // Hosts whose GroupInfo is "-2" get the block message as a toast; all
                        // others get it through the host's normal error display.
                        bool showToastMessage = hostItem.GroupInfo == "-2";
                        PopulateErrorMsgForHost(hostItem, errorMsg, showToastMessage, false, 0);
                        return;
                    }

                    // The three boolean arguments select the command-line variant of the
                    // file-transfer validation; that method reports its own errors, so the return
                    // here is silent.
                    if (!ValidateFTToHost(hostItem, false, false, true))
                    {
                        return;
                    }

                    // Scheduler items also need the scheduler's permission; a refusal ends the
                    // launch.
                    if (hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, ResponseFromHostMessageTo.SchedulerCommandLine))
                    {
                        return;
                    }

                }


                // LoadCredentialsFromFileTransfer consumes its flag as it reads it. When it
                // returns "1", it has already started wiping this host's stored credentials, so
                // the JSON refresh is skipped.
                if (LoadCredentialsFromFileTransfer(hostItem) != "1")
                {
                    UpdatePerformanceViewerJsonCredentials(hostItem);
                }

                bool isAllowSendSystemInfo = false;
                string launchCmd = PopulateINIValuesAndGetCmdForFileTransferLaunch(hostItem, false, false, true, ref isAllowSendSystemInfo);

                // Written under the host's machine-ID section before the launch, so the helper can
                // read it as it starts.
                ConfigurationIniFile.GetInstance.Write("MessageToViaSuitePipeForFT", "1", hostItem.MachineID);

                LaunchFileTransfer(launchCmd, hostItem.MachineID, true);

                // The date and time parts are joined without zero padding; for example 9:05:03
                // contributes "953". The value only needs to change between launches.
                string ftConnectId = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                // This entry's section name is the Base64 form of the host name, not the machine
                // ID used by the other entries.
                ConfigurationIniFile.GetInstance.Write("UnattendedFTLaunch", ftConnectId, UnicodeConversionUtility.GetInstance.ConvertToBase64(hostItem.HostName));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ LaunchCommandLineToHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true and fills errorMsg while a block stored for the host is less than two
        /// minutes old. The remaining time is two minutes minus the elapsed time. For example, a
        /// block set 30 s ago leaves 1:30, which shows "2 minutes."; one set 1:45 ago leaves 0:15,
        /// which shows "15 seconds."; one set 1:59 ago shows "01 second.".
        /// </summary>
        private bool IsCommandLineUtilityBlocked(string hostMachineID, string hostName, ref string errorMsg)
        {
            try
            {
                // The block time is stored under the key "<machineID>Blocked" in the
                // CmdUtility_Settings section; an empty value means no block.
                string blockedDateTime = ConfigurationIniFile.GetInstance.Read(hostMachineID + "Blocked", "CmdUtility_Settings");

                if (!string.IsNullOrEmpty(blockedDateTime))
                {
                    // The stored value must match dd:MM:yyyy:HH:mm:ss exactly; any other form
                    // throws, and the catch below returns false.
                    DateTime dt1 = DateTime.ParseExact(blockedDateTime, "dd:MM:yyyy:HH:mm:ss", null);
                    TimeSpan ts = DateTime.Now - dt1;
                    TimeSpan ts2 = new TimeSpan(0, 0, 2, 0, 0);
                    // Remaining wait time, which is positive whenever the elapsed time is under
                    // two minutes.
                    TimeSpan ts3 = ts2.Subtract(ts);
                    if (ts.TotalMinutes < 2)
                    {
                        errorMsg = "Command line utility is blocked due to multiple incorrect attempts. Try again after ";
                        // Whole minutes remaining are rounded up to "2 minutes.", and exactly 1:00
                        // reads "a minute."; below one minute the seconds are printed two-digit.
                        if (ts3.Minutes > 0)
                        {
                            if (ts3.Minutes == 1 && ts3.Seconds > 0)
                            {
                                errorMsg = errorMsg + "2 minutes.";
                            }
                            else if (ts3.Minutes == 1 && ts3.Seconds == 0)
                            {
                                errorMsg = errorMsg + "a minute.";
                            }
                        }
                        else if (ts3.Seconds > 0)
                        {
                            // D2 pads to two digits, so one second prints as "01 second.".
                            if (ts3.Seconds == 1)
                            {
                                errorMsg = errorMsg + ts3.Seconds.ToString("D2") + " second.";
                            }
                            else
                            {
                                errorMsg = errorMsg + ts3.Seconds.ToString("D2") + " seconds.";
                            }
                        }
                        // Returning here leaves the block entry in place, so later calls keep
                        // refusing until two minutes have passed.
                        return true;
                    }
                }

                // Irrespective of success / fail, remove the block ini entry
                ConfigurationIniFile.GetInstance.Write(hostMachineID + "Blocked", "", "CmdUtility_Settings");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("File Transfer : E @ IsCommandLineUtilityBlocked : " + ex.ToString());
            }
            // The block entry is blanked only when no block was found or the block is at least two
            // minutes old. Both an active block and a parse failure leave before that write.
            return false;
        }

        /// <summary>
        /// Removes every command-line block by deleting the whole CmdUtility_Settings section, then
        /// asks every command-line viewer process to close.
        /// </summary>
        private void CloseAllCommandLineViewer()
        {
            try
            {
                // The section is deleted first, so blocks are gone even if closing a viewer throws
                // part-way through the loop.
                ConfigurationIniFile.GetInstance.DeleteSection("CmdUtility_Settings");
                Process[] proclist = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.CommandLine));
                foreach (Process proc in proclist)
                {
                    proc.CloseMainWindow();
                    // Process.Close only releases this object's handle; it does not end the
                    // process. Shutdown depends on the viewer honouring CloseMainWindow.
                    proc.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CloseAllCommandLineViewer " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a map from decrypted token 5 to decrypted token 6 of each running process with
        /// the given name. When two processes share an identifier, the later one in the process
        /// list wins. It returns an empty map when nothing matches or listing fails.
        /// </summary>
        private Dictionary<string, string> GetRunningFileTransferProccess(string processName)
        {
            Dictionary<string, string> processList = new Dictionary<string, string>();
            try
            {
                Process[] proclist = Process.GetProcessesByName(processName);
                foreach (Process proc in proclist)
                {
                    try
                    {
                        string[] stringSeparators = GetCoreViewerCommandLineArgs(proc, processName);

                        // Token 6 is read, so at least seven tokens are required.
                        if (stringSeparators.Count() > 6)
                        {
                            string procIdentifier = DecryptCommandLinePara(stringSeparators[5].ToString());

                            string launchedDateTime = DecryptCommandLinePara(stringSeparators[6].ToString());

                            // The indexer assignment overwrites rather than throws on a duplicate
                            // key.
                            processList[procIdentifier] = launchedDateTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ GetRunningFileTransferProccess inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetRunningFileTransferProccess : " + ex.ToString());
            }

            return processList;
        }

        /// <summary>
        /// Closes the first process of the given name whose decrypted token 5 equals machineID. It
        /// asks the process to close, waits up to ten seconds, and force-kills it only if it is
        /// still running. It returns true as soon as one process has been handled, and false when
        /// none matched or every attempt threw.
        /// </summary>
        private bool CloseRunningFT(string machineID, string processName)
        {
            try
            {
                Process[] proclist = Process.GetProcessesByName(processName);
                foreach (Process proc in proclist)
                {
                    try
                    {
                        string[] stringSeparators = GetCoreViewerCommandLineArgs(proc, processName);

                        // The length test comes first, so DecryptCommandLinePara never sees an
                        // index past the end.
                        if (stringSeparators.Count() > 5 && machineID == DecryptCommandLinePara(stringSeparators[5].ToString()))
                        {
                            //Already running process closed
                            Log.WriteLogFile("Before going to kill " + processName + " processID " + proc.Id.ToString() + " ]");
                            proc.CloseMainWindow();
                            // Gives the process up to 10 000 ms to exit on its own before Kill is
                            // used.
                            proc.WaitForExit(10000);

                            if (proc != null && !proc.HasExited)
                            {
                                proc.Kill();
                                Log.WriteLogFile("Already running " + processName + " force killed for host connection [ " + machineID + " ]");
                            }
                            else
                            {
                                Log.WriteLogFile("Already running " + processName + " killed for host connection [ " + machineID + " ]");
                            }
                            // Only the first matching process is closed; any others for the same
                            // host keep running.
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ CloseRunningFT inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseRunningFT : " + ex.ToString());
            }

            return false;
        }
        #endregion

        #region HOST AUTHENTICATION

        /// <summary>
        /// Prepares a host's credentials and decides whether the user must be asked for more. It
        /// returns false only when the authentication dialog was shown and not confirmed; an
        /// exception is logged and leaves the result true. authPopUpStatus reports what happened:
        /// None (nothing needed or saved), LoadedSavedCred, Success or Closed. On a retry from the
        /// performance viewer (isisPerformaceRetryFromAuth), the JSON refresh, the saved-credential
        /// load and the file-transfer hand-off are all skipped, so the dialog opens from empty
        /// credentials.
        /// </summary>
        private bool VerifyAuthentication(RemoteHostModel hostItem, ref AuthenticationPopupStatus authPopUpStatus, ConnectionType operationType, bool isPerformaceAuth = false, bool isisPerformaceRetryFromAuth = false, string errorMsg = "", int waitTime = 0, bool isSwitchFromPerformance = false, ActiveConnectionDetails activeConnectionDetails = null)
        {
            bool isAuthenticateGood = true;
            try
            {
                // Brings the JSON credentials up to date before LoadSavedCredentials reads the XML
                // store.
                if (!isisPerformaceRetryFromAuth)
                {
                    UpdatePerformanceViewerJsonCredentials(hostItem);
                }
                // Defaults to ticked; LoadSavedCredentials turns it off only when the stored
                // remember flag is exactly "0".
                bool isRememberMeTicked = true;
                hostItem.HostKey = string.Empty;
                hostItem.HostOSUser = string.Empty;
                hostItem.HostOSPass = string.Empty;

                // Flag3 is overwritten before credentials are loaded, because both loading and
                // GetAuthenticationType use it to decide whether Windows credentials apply.
                string winAuthValue = ValidateWindowsAuthSupport(hostItem);

                hostItem.Flag3 = winAuthValue;

                if (!isisPerformaceRetryFromAuth)
                {
                    // Fills HostKey, HostOSUser and HostOSPass from the XML store where the host's
                    // flags allow.
                    LoadSavedCredentials(hostItem, ref isRememberMeTicked);
                }

                // When switching from a performance session, any non-empty credentials that
                // session already used replace the loaded ones, so the user is not asked again.
                if (isSwitchFromPerformance && activeConnectionDetails != null)
                {
                    if (!string.IsNullOrEmpty(activeConnectionDetails.HostKey))
                        hostItem.HostKey = activeConnectionDetails.HostKey;
                    if (!string.IsNullOrEmpty(activeConnectionDetails.HostOSUser))
                        hostItem.HostOSUser = activeConnectionDetails.HostOSUser;
                    if (!string.IsNullOrEmpty(activeConnectionDetails.HostOSPass))
                        hostItem.HostOSPass = activeConnectionDetails.HostOSPass;
                }
                // The result is None when every needed credential is already present.
                ConnectionAuthentication connectionAuthenticationType = GetAuthenticationType(hostItem);

                // The file-transfer helper is told what the host requires, judged from its flags
                // alone, even when saved credentials already cover it.
                if (operationType == ConnectionType.FileTransfer)
                {
                    ConnectionAuthentication ftConnectionAuthenticationType = FTGetAuthenticationType(hostItem);
                    ConfigurationIniFile.GetInstance.Write("AuthType", ftConnectionAuthenticationType.ToString(), hostItem.MachineID);
                }

                // From here a prompt may be needed, either through the file-transfer hand-off or
                // through the dialog.
                if (connectionAuthenticationType != ConnectionAuthentication.None)
                {
                    if (isPerformaceAuth)
                    {
                        UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.Authenticating, hostItem.MachineID);
                    }

                    AuthenticationCredentials hostAuthenticationCredentials = new AuthenticationCredentials();

                    string ftConnect = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTConnect", hostItem.MachineID);
                    // FTConnect = "1" means the file-transfer helper left credentials in the ini
                    // file for this host. They are used once and cleared before any dialog opens.
                    if ((!string.IsNullOrEmpty(ftConnect)) && ftConnect == "1" && !isisPerformaceRetryFromAuth)
                    {
                        try
                        {
                            authPopUpStatus = AuthenticationPopupStatus.LoadedSavedCred;

                            if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTKP", hostItem.MachineID)))
                            {
                                // Each value is stored as Base64 of UTF-8 text; an invalid Base64
                                // value throws into the inner catch, which leaves authPopUpStatus
                                // at LoadedSavedCred.
                                byte[] ftPKBytes = Convert.FromBase64String(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTKP", hostItem.MachineID));
                                hostAuthenticationCredentials.HostPersonalKeyEntered = System.Text.Encoding.UTF8.GetString(ftPKBytes);
                            }
                            if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAU", hostItem.MachineID)))
                            {
                                byte[] ftWAUbytes = Convert.FromBase64String(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAU", hostItem.MachineID));
                                hostAuthenticationCredentials.HostProfileUsernameEntered = System.Text.Encoding.UTF8.GetString(ftWAUbytes);
                            }
                            if (!string.IsNullOrEmpty(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAP", hostItem.MachineID)))
                            {
                                byte[] ftWAPbytes = Convert.FromBase64String(ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("FTWAP", hostItem.MachineID));
                                hostAuthenticationCredentials.HostProfilePasswordEntered = System.Text.Encoding.UTF8.GetString(ftWAPbytes);
                            }

                            // Clears the handed-over values right after reading, so they are used
                            // once only.
                            ClearSavedCredentialsInIni(hostItem.MachineID);

                            UpdateAuthresult(hostItem, isPerformaceAuth, hostAuthenticationCredentials);
                            // Recomputed after applying the handed-over values, so the dialog
                            // opens only for credentials that are still missing.
                            connectionAuthenticationType = GetAuthenticationType(hostItem);

                            // When nothing is still missing, the status stays LoadedSavedCred and
                            // no dialog is shown.
                            if (connectionAuthenticationType != ConnectionAuthentication.None)
                            {
                                authPopUpStatus = LaunchAuthenticationWindow(hostItem, operationType, isPerformaceAuth, errorMsg, waitTime, ref isAuthenticateGood, isRememberMeTicked, connectionAuthenticationType, ref hostAuthenticationCredentials);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("ex @ Connection from FT case [" + ex.ToString() + "]");
                        }
                    }
                    else
                    {
                        authPopUpStatus = LaunchAuthenticationWindow(hostItem, operationType, isPerformaceAuth, errorMsg, waitTime, ref isAuthenticateGood, isRememberMeTicked, connectionAuthenticationType, ref hostAuthenticationCredentials);
                    }
                }
                else
                {
                    // No prompt is needed. A performance session is still moved to Authenticating
                    // so its state advances as it would after a prompt.
                    if (isPerformaceAuth)
                    {
                        UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.Authenticating, hostItem.MachineID); // For Success case consider there as success.
                    }

                    // Distinguishes "nothing was required or saved" from "saved credentials were
                    // applied".
                    if (string.IsNullOrEmpty(hostItem.HostKey) && string.IsNullOrEmpty(hostItem.HostOSUser) && string.IsNullOrEmpty(hostItem.HostOSPass))
                    {
                        authPopUpStatus = AuthenticationPopupStatus.None;
                    }
                    else
                    {
                        authPopUpStatus = AuthenticationPopupStatus.LoadedSavedCred;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ VerifyAuthentication : " + ex.ToString());
            }

            // False only after the dialog is closed without confirming, through
            // LaunchAuthenticationWindow's ref argument.
            return isAuthenticateGood;
        }

        /// <summary>
        /// Shows the dialog and turns its outcome into a status. On confirm, the entered
        /// credentials are applied and saved through UpdateAuthresult.
        /// </summary>
        private AuthenticationPopupStatus LaunchAuthenticationWindow(RemoteHostModel hostItem, ConnectionType operationType, bool isPerformaceAuth, string errorMsg, int waitTime, ref bool isAuthenticateVerified, bool isRememberMeTicked, ConnectionAuthentication connectionAuthenticationType, ref AuthenticationCredentials hostAuthenticationCredentials)
        {
            AuthenticationPopupStatus authPopUpStatus;
            if (ShowHostAuthenticationWindow(connectionAuthenticationType, hostItem, isPerformaceAuth, isRememberMeTicked, ref hostAuthenticationCredentials, errorMsg, waitTime, operationType))
            {
                authPopUpStatus = AuthenticationPopupStatus.Success;
                UpdateAuthresult(hostItem, isPerformaceAuth, hostAuthenticationCredentials);
            }
            else
            {
                // Cancelling a performance authentication also removes the session's connection
                // details, so no half-authenticated entry is left in the list.
                isAuthenticateVerified = false;
                authPopUpStatus = AuthenticationPopupStatus.Closed;
                if (isPerformaceAuth)
                {
                    UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.AuthenticationCancelled, hostItem.MachineID); // For Closed case consider there as Cancel
                    RemoveCodeEngineConnectionDetailsFromList(hostItem.MachineID);
                }
            }

            return authPopUpStatus;
        }

        /// <summary>
        /// Blanks the three credential values the file-transfer helper handed over for a host.
        /// </summary>
        private void ClearSavedCredentialsInIni(string strHostMacid)
        {
            try
            {
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTKP", "", strHostMacid);
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTWAU", "", strHostMacid);
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTWAP", "", strHostMacid);

                string strAllowedUser = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("IsAllowedUser", strHostMacid);

                // When IsAllowedUser is "1", FTConnect stays set. The next VerifyAuthentication
                // takes the hand-off branch again, finds the values blank and falls through to the
                // dialog if credentials are missing.
                if (strAllowedUser != "1")
                {
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("FTConnect", "", strHostMacid);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Csc [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Copies the credentials collected from the dialog or the hand-off onto the host and into
        /// the temporary store. For normal connections it then persists them to the XML store and
        /// rebuilds the JSON copy; performance sessions only get their state set to success.
        /// </summary>
        private void UpdateAuthresult(RemoteHostModel hostItem, bool isPerformaceAuth, AuthenticationCredentials hostAuthenticationCredentials)
        {
            hostItem.HostKey = hostAuthenticationCredentials.HostPersonalKeyEntered;
            hostItem.HostOSUser = hostAuthenticationCredentials.HostProfileUsernameEntered;
            hostItem.HostOSPass = hostAuthenticationCredentials.HostProfilePasswordEntered;

            UpdateTempCredentials(hostItem.MachineID, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass);

            // The personal key and password are logged only as "***" or blank; the user name is
            // logged as entered.
            Log.WriteLogFile("Hostkey [" + (string.IsNullOrEmpty(hostItem.HostKey) ? "" : "***") + "]  HostOSUser[" + hostItem.HostOSUser + "] HostOSPass [" + (string.IsNullOrEmpty(hostItem.HostOSPass) ? "" : "***") + "]");

            // Performance authentications are not written to the XML or JSON stores.
            if (isPerformaceAuth)
            {
                UpdateCodeEngineConnectionStatus(PerformanceHostConnectionState.AuthenticationSuccess, hostItem.MachineID); // For Success case consider there as success.
            }

            else
            {
                string hostKeyRememberVal = hostAuthenticationCredentials.IsHostAuthenticationRemembered ? "1" : "0";
                string hostDescriptionXMLKey = GetHostDescriptionXMLKey(hostItem.HostName, hostItem.MachineID);
                // With the remember flag "0", the host's XML credentials are deleted instead of
                // saved; see UpdateCredentialsToXMLFile.
                UpdateCredentialsToXMLFile(hostDescriptionXMLKey, hostKeyRememberVal, hostItem.HostKey, hostItem.HostOSUser, hostItem.HostOSPass);

                // force reload the saved credential in JSON if it has XML credential.
                PerformanceViewerJson.GetInstance.RemoveJsonSettingAuthentication(hostItem.MachineID);
                // The JSON entry is removed before syncing so the sync starts from the XML just
                // written rather than merging with older values.
                PerformanceViewerJson.GetInstance.SyncXmlToJsonCredentials(hostItem.MachineID, hostItem.HostName, hostItem.Flag3);
            }
        }

        /// <summary>
        /// Returns the Windows-login requirement to use for the host. It starts from Flag3 and is
        /// replaced only when ObjUt.User is false and HostOS is 1, 2 or 6. In that case the ini
        /// value decides: "1" gives "1", while a missing or any other value gives "0".
        /// </summary>
        private string ValidateWindowsAuthSupport(RemoteHostModel hostItem)
        {
            string winAuthValue = hostItem.Flag3;
            //Win Auth value from DB is for windows supported operating system (WANOS). but in case of
            // some of the windows os like janta, the need of WAU and WAP is not required.
            // during at this situation check the IsAllowedWindowsLogin variable availabe on main host .ini file.

            try
            {
                // When ObjUt.User is true, Flag3 is used unchanged.
                if (ObjUt.User == false)
                {
                    if (hostItem.HostOS == 1 || hostItem.HostOS == 2 || hostItem.HostOS == 6)
                    {
                        // The AWL lookup uses the value stored under Username in DesktopIconClick,
                        // not the host's own machine ID.
                        string hostMacID = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        string setWinow = ConfigurationIniFile.GetInstance.Read(hostMacID, "AWL");

                        // Only an exact "1" turns Windows login on; an empty value turns it off.
                        if (setWinow == "1")
                        {
                            winAuthValue = "1";
                        }
                        else
                        {
                            winAuthValue = "0";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ ValidateWindowsAuthSupport : " + ex.ToString());
            }

            return winAuthValue;
        }

        /// <summary>
        /// Loads remembered credentials from the XML store onto the host. The personal key is
        /// loaded only under the same ObjUt.User, IsNewUser and Flag1 conditions
        /// GetAuthenticationType uses to require it, and Windows credentials only when Flag3 is
        /// "1".
        /// </summary>
        private void LoadSavedCredentials(RemoteHostModel hostItem, ref bool isRememberMe)
        {
            try
            {
                // Skipped when a file-transfer reset was just consumed, because that call is
                // already wiping this host's stored credentials.
                if (LoadCredentialsFromFileTransfer(hostItem) != "1")
                {
                    string rememberHostKey = string.Empty;
                    string personalKey = string.Empty;
                    string winUserName = string.Empty;
                    string winPassword = string.Empty;
                    GetCredentialsFromXMLFile(hostItem.HostName, hostItem.MachineID, hostItem.Flag3, ref rememberHostKey, ref personalKey, ref winUserName, ref winPassword);

                    if (rememberHostKey == "1")
                    {

                        // When ObjUt.User is true and IsNewUser() also holds, Flag1 must be "1";
                        // otherwise either Flag1 "1" or ObjUt.User is enough.
                        if (ObjUt.User && IsNewUser())
                        {
                            if (hostItem.Flag1 == "1")
                            {
                                hostItem.HostKey = personalKey;
                            }
                        }
                        else if ((hostItem.Flag1 == "1") || ObjUt.User)
                        {
                            hostItem.HostKey = personalKey;
                        }
                        if (hostItem.Flag3 == "1")
                        {
                            hostItem.HostOSUser = winUserName;
                            hostItem.HostOSPass = winPassword;
                        }
                    }

                    // A missing or empty remember flag counts as ticked; only "0" unticks it.
                    isRememberMe = rememberHostKey == "0" ? false : true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ LoadSavedCred : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reads and consumes the "FTOSCred Valid" flag for a host. When it is "1", the flag is
        /// blanked, the host's in-memory credentials are cleared, and a background thread removes
        /// every stored credential for the host. It returns the value read, so "1" comes back only
        /// on the first call after the flag is set.
        /// </summary>
        private string LoadCredentialsFromFileTransfer(RemoteHostModel HostItem)
        {
            string FTOSCredValid = string.Empty;
            try
            {
                FTOSCredValid = ConfigurationIniFile.GetInstance.Read("FTOSCred Valid", HostItem.MachineID);
                if (FTOSCredValid == "1")
                {
                    Log.WriteLogFile(HostItem.HostName + " : FTOSCred is 1");
                    // The flag is cleared before the wipe starts, so a second call does not start
                    // another wipe.
                    ConfigurationIniFile.GetInstance.Write("FTOSCred Valid", "", HostItem.MachineID);
                    HostItem.HostKey = string.Empty;
                    HostItem.HostOSUser = string.Empty;
                    HostItem.HostOSPass = string.Empty;

                    // The thread is not awaited, so the XML, JSON and command-line credential
                    // removal may still be running when the caller continues.
                    new Thread(() =>
                    {
                        ClearCredentialsOfHost(HostItem.MachineID, HostItem.HostName);
                    }).Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ LoadCredntialsFromFileTransfer : " + ex.ToString());
            }

            // Callers compare against "1"; empty is returned when the flag is absent or reading
            // threw.
            return FTOSCredValid;
        }

        /// <summary>
        /// Chooses what to ask the user for, given the credentials already on the host. For
        /// example, with ObjUt.User false, Flag1 "1", Flag3 "1", an empty key and empty OS user and
        /// password, the result is PersonalKeyAndWindowsLogin. If the key is present, the result is
        /// None whatever the Windows fields hold.
        /// </summary>
        private ConnectionAuthentication GetAuthenticationType(RemoteHostModel hostItem)
        {
            ConnectionAuthentication authenticationType = ConnectionAuthentication.None;
            try
            {
                // When ObjUt.User and IsNewUser() both hold, a personal key is asked for only when
                // Flag1 is "1"; otherwise the result stays None.
                if (ObjUt.User && IsNewUser())
                {
                    if (hostItem.Flag1 == "1" && string.IsNullOrEmpty(hostItem.HostKey))
                    {
                        if (hostItem.Flag3 == "1")
                        {
                            if (string.IsNullOrEmpty(hostItem.HostOSUser) && string.IsNullOrEmpty(hostItem.HostOSPass))
                            {
                                authenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                            }
                        }
                        else
                        {
                            authenticationType = ConnectionAuthentication.PersonalKey;
                        }
                    }
                }
                else if ((hostItem.Flag1 == "1") || ObjUt.User)
                {
                    // A personal key is needed here. With Flag3 "1", both Windows fields must also
                    // be empty for a prompt; if either one is set, the result is None.
                    if (string.IsNullOrEmpty(hostItem.HostKey))
                    {
                        if (hostItem.Flag3 == "1")
                        {
                            if (string.IsNullOrEmpty(hostItem.HostOSUser) && string.IsNullOrEmpty(hostItem.HostOSPass))
                            {
                                authenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                            }
                        }
                        else
                        {
                            authenticationType = ConnectionAuthentication.PersonalKey;
                        }
                    }
                }
                else
                {
                    // No personal key applies, so only Windows login can be asked for, and only
                    // when both Windows fields are empty.
                    if ((hostItem.Flag3 == "1") && string.IsNullOrEmpty(hostItem.HostOSUser) && string.IsNullOrEmpty(hostItem.HostOSPass))
                    {
                        authenticationType = ConnectionAuthentication.WindowsLogin;
                    }
                }
                Log.WriteLogFile("Authentication : type : " + authenticationType.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ GetAuthenticationType : " + ex.ToString());
            }
            return authenticationType;
        }

        /// <summary>
        /// Same branch structure as GetAuthenticationType but ignores credentials already present.
        /// It reports what the host's flags require, for example PersonalKeyAndWindowsLogin when
        /// Flag1 and Flag3 are both "1" and ObjUt.User is false.
        /// </summary>
        private ConnectionAuthentication FTGetAuthenticationType(RemoteHostModel hostItem)
        {
            ConnectionAuthentication ftAuthenticationType = ConnectionAuthentication.None;
            try
            {
                if (ObjUt.User && IsNewUser())
                {
                    if (hostItem.Flag1 == "1")
                    {
                        if (hostItem.Flag3 == "1")
                        {
                            ftAuthenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                        }
                        else
                        {
                            ftAuthenticationType = ConnectionAuthentication.PersonalKey;
                        }
                    }
                }
                else if ((hostItem.Flag1 == "1") || ObjUt.User)
                {
                    if (hostItem.Flag3 == "1")
                    {
                        ftAuthenticationType = ConnectionAuthentication.PersonalKeyAndWindowsLogin;
                    }
                    else
                    {
                        ftAuthenticationType = ConnectionAuthentication.PersonalKey;
                    }
                }
                else
                {
                    if ((hostItem.Flag3 == "1"))
                    {
                        ftAuthenticationType = ConnectionAuthentication.WindowsLogin;
                    }
                }
                Log.WriteLogFile("FT Authentication : type : " + ftAuthenticationType.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ GetAuthenticationType : " + ex.ToString());
            }
            return ftAuthenticationType;
        }

        /// <summary>
        /// Shows the authentication dialog modally over the main window and returns whether the
        /// user confirmed it. The credentials entered are passed back through the ref argument. It
        /// returns false when an exception occurs.
        /// </summary>
        private bool ShowHostAuthenticationWindow(ConnectionAuthentication connectionAuthenticationType, RemoteHostModel hostAuthenticationComputer, bool isPerformaceAuth, bool isRememberMeTicked, ref AuthenticationCredentials hostAuthenticationCredentials, string errorMsg, int waitTime, ConnectionType operationType)
        {
            bool dialogRes = false;
            try
            {
                // Restores or shows the main window first, so the modal dialog has a visible owner
                // to appear over.
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                else if (IsVisible == false)
                {
                    GetInstance.Show();
                }

                GetInstance.Activate();

                HostAuthentication hostAuth = new HostAuthentication(connectionAuthenticationType, hostAuthenticationComputer, isPerformaceAuth, isRememberMeTicked, errorMsg, waitTime);
                hostAuth.Owner = this;

                // While the dialog is open it is registered under machine ID plus operation type,
                // so other code can reach it through GetHostAuthenticationComputerObjFromDic.
                AddHostAuthenticationComputerObjToDic(hostAuthenticationComputer.MachineID, hostAuth, operationType);
                dialogRes = hostAuth.ShowDialogExtention();
                // Read after the dialog closes, whether or not the user confirmed it.
                hostAuthenticationCredentials = hostAuth.HostAuthenticationCredentials;

                // Unregistered once the modal call returns, so lookups return null again after the
                // dialog has closed.
                RemoveHostAuthenticationComputerObjFromDic(hostAuthenticationComputer.MachineID, operationType);
                hostAuth = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ ShowHostAuthenticationWindow : " + ex.ToString());
            }
            return dialogRes;
        }

        /// <summary>
        /// Removes a host's stored credentials from the XML store (values and remember flag), the
        /// JSON store and the command-line store, in that order. A failure stops the remaining
        /// steps and is logged.
        /// </summary>
        private void ClearCredentialsOfHost(string machineID, string machineName)
        {
            try
            {
                string hostDescriptionXMLKey = GetHostDescriptionXMLKey(machineName, machineID);
                RemoveSavedCredentials(hostDescriptionXMLKey);
                ClearPerformanceViewerJsonCredentialsWithMachineID(machineID);
                RemoveSavedCmdCredentials(machineID);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Authentication : E @ ClearCredentialsOfHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Registers an open dialog for a host and operation, replacing any earlier entry with the
        /// same key.
        /// </summary>
        private void AddHostAuthenticationComputerObjToDic(string hostMachineID, HostAuthentication hostAuthenticationComputerObj, ConnectionType OperationType)
        {
            lock (_lockHostAuthenticationWindowObject)
            {
                // The key joins the machine ID and the enum name, for example "ABC" and
                // FileTransfer give "ABCFileTransfer", so one host can have a separate dialog per
                // operation type.
                HostAuthenticationWindowObjDictionary[hostMachineID + OperationType.ToString()] = hostAuthenticationComputerObj;
            }
        }

        /// <summary>
        /// Returns the open dialog for a host and operation, or null when none is registered; the
        /// lock keeps the check and the read consistent with additions and removals.
        /// </summary>
        private HostAuthentication GetHostAuthenticationComputerObjFromDic(string hostMachineID, ConnectionType OperationType)
        {
            lock (_lockHostAuthenticationWindowObject)
            {
                if (HostAuthenticationWindowObjDictionary.ContainsKey(hostMachineID + OperationType.ToString()))
                {
                    return HostAuthenticationWindowObjDictionary[hostMachineID + OperationType.ToString()];
                }
            }
            return null;
        }

        /// <summary>
        /// Removing a key that is absent does nothing.
        /// </summary>
        private void RemoveHostAuthenticationComputerObjFromDic(string hostMachineID, ConnectionType OperationType)
        {
            lock (_lockHostAuthenticationWindowObject)
            {
                if (HostAuthenticationWindowObjDictionary.ContainsKey(hostMachineID + OperationType.ToString()))
                {
                    HostAuthenticationWindowObjDictionary.Remove(hostMachineID + OperationType.ToString());
                }
            }
        }
        #endregion

        #region CREDENTIALS FOR HOST IN XML
        /// <summary>
        /// For RemotePC the XML credential entries are keyed by machine name; for every other
        /// product type they are keyed by machine ID.
        /// </summary>
        public string GetHostDescriptionXMLKey(string machineName, string machineID)
        {
            if (ProductInfo.ProductType != ProductTypeEnum.RemotePC)
            {
                return machineID;
            }
            return machineName;
        }

        /// <summary>
        /// Root element name of the credential XML, chosen by product type the same way as the key.
        /// </summary>
        public string GetHostDescriptionXMLRootNode()
        {
            if (ProductInfo.ProductType != ProductTypeEnum.RemotePC)
            {
                return "RemoteDesktop";
            }
            return "RemotePC";
        }

        /// <summary>
        /// Saves or forgets a host's credentials. Only "1" saves the values and sets the remember
        /// flag to "1"; any other value deletes the saved values but keeps a remember entry of "0".
        /// </summary>
        public void UpdateCredentialsToXMLFile(string hostDesc, string rememberHostKey, string personalKey, string winUserName, string winPassword)
        {
            if (rememberHostKey == "1")
            {
                AddToHostDescriptionRMXML(hostDesc, "1");
                AddToHostDescriptionXML(hostDesc, personalKey, winUserName, winPassword);
            }
            else
            {
                // Deletion comes first, so an old personal key or password does not survive a
                // "don't remember" choice.
                DeleteHostDesc(hostDesc, "");
                AddToHostDescriptionRMXML(hostDesc, "0");
            }
        }

        /// <summary>
        /// Reads remembered credentials for a host. hostDesc arrives as the machine name and is
        /// turned into the product's XML key here. Values are read only when the remember flag is
        /// "1". If Windows login applies and no Windows credentials were found, credentials saved
        /// for the command-line tool are used and written back to the XML store.
        /// </summary>
        public void GetCredentialsFromXMLFile(string hostDesc, string machineID, string winAuthValue, ref string rememberHostKey, ref string personalKey, ref string winUserName, ref string winPassword)
        {
            // Callers pass the host name; this converts it, so passing an already converted key
            // converts it again.
            hostDesc = GetHostDescriptionXMLKey(hostDesc, machineID);
            ReadHostDescriptionRMXML(hostDesc, ref rememberHostKey);

            if (rememberHostKey == "1")
            {
                Dictionary<string, string> dictValue;
                ReadHostDescriptionsXML(out dictValue);

                if (dictValue?.Count > 0)
                {
                    // The stored entries are copied into a case-insensitive map with lowercase
                    // keys; null keys are dropped, and keys differing only in case keep the last
                    // value.
                    var comparer = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                    foreach (KeyValuePair<string, string> entry in dictValue.Where(entry => entry.Key != null))
                        comparer[entry.Key.ToLower()] = entry.Value;

                    dictValue = comparer;

                    // Values are found by key suffix: key "Office-PC" reads "office-pc",
                    // "office-pcosuser" and "office-pcospass".
                    dictValue.TryGetValue(hostDesc.ToLower(), out personalKey);
                    string hostOSUser = hostDesc.ToLower() + "osuser";
                    string hostOSPass = hostDesc.ToLower() + "ospass";
                    dictValue.TryGetValue(hostOSUser, out winUserName);
                    dictValue.TryGetValue(hostOSPass, out winPassword);
                }
            }

            // The fallback runs even when the remember flag was not "1", because the Windows
            // fields are then still empty.
            if (winAuthValue == "1" && string.IsNullOrEmpty(winUserName) && string.IsNullOrEmpty(winPassword))
            {
                string cmdHostUser = string.Empty;
                string cmdHostPasswd = string.Empty;

                // Both the command-line user and password must be non-empty before they are used.
                ReadCmdHostDescFromXml(machineID, ref cmdHostUser, ref cmdHostPasswd);

                if (!string.IsNullOrEmpty(cmdHostUser) && !string.IsNullOrEmpty(cmdHostPasswd))
                {
                    winUserName = cmdHostUser;
                    winPassword = cmdHostPasswd;

                    // Saves with remember "1", but the ref rememberHostKey keeps the value read
                    // above, so the caller acts on the old flag until the next read.
                    UpdateCredentialsToXMLFile(hostDesc, "1", personalKey, winUserName, winPassword);
                }
            }
        }

        /// <summary>
        /// Clears both credential files, each under its own lock, so another thread can see the
        /// values cleared while the remember flags remain.
        /// </summary>
        public void RemoveAllSavedCredentials()
        {
            lock (_lockXMLObject)
            {
                WriteHostDescriptionsXML(null, "deleteUser", null, false);
            }

            lock (_lockRMXMLObject)
            {
                WriteHostDescriptionsRMXML(null, "deleteUser", null, false);
            }
        }

        /// <summary>
        /// Unlike UpdateCredentialsToXMLFile with "0", this removes the remember entry too, so a
        /// later read finds no flag at all.
        /// </summary>
        public void RemoveSavedCredentials(string hostDesc)
        {
            DeleteHostDesc(hostDesc, "");
            DeleteRMHostDesc(hostDesc, "");
        }

        public bool IsCredentialsExistsInXML(string hostDesc)
        {
            return CheckHostDescXML(hostDesc);
        }

        public bool IsAnyCredentialExistsInXML()
        {
            return CheckHostDescXML("");
        }
        #endregion
    }
}
