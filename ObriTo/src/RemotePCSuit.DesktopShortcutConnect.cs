/*
 * Implements the desktop-shortcut path into an already running client: it writes shortcut files,
 * waits for a shortcut process to ask for a connection, finds the host and either starts the
 * session or reports back why not. CreateDesktopShortCut saves a .lnk that starts
 * RemotePCShortcut.exe with pipe-separated arguments. KillShortcutModule later reads the same
 * arguments back from running processes to pick out the one for a machine.
 * WaitForStartConnectingEvent blocks on a named global event, reads the request from the shared
 * ini and hands it to a launch thread. StartNewConnection checks host lists, online state, policy
 * flags and existing windows, then answers through per-machine global events or
 * CompleteSessionSetup. The recording-path setup, list placeholder, session-switch logging and the
 * pipe listener that reorders the host list run alongside this.
 */
using Microsoft.Win32;
using ObriTo.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Settles the folder where session recordings are saved and stores the same value in both
        /// ini keys, the JSON codec settings and, when it changes, the text box. The value is used
        /// only if the folder exists and passes HasWriteAccessToFolder, or can be created.
        /// Otherwise it falls back to the RemotePC folder under the user's Documents. Every failure
        /// is logged and none is rethrown.
        /// </summary>
        private void GetAndSetAutoRecordingPath()
        {
            try
            {
                // The logged-in account name is both the ini section and part of the profile key,
                // so each pairing of Windows user and account has its own entry.
                string sUserName = ini.Read("Username", "DesktopIconClick");

                // Recording paths are kept in HostDesc.ini through the Unicode reader, apart from
                // the RPCSettings data held in ini.
                IniFileForUnicode IniUnicode = new IniFileForUnicode("HostDesc.ini");
                // The profile key is "<Windows user>_<account>_RecFilePath". For Windows user "w"
                // and account "a" it is "w_a_RecFilePath", read from section "a".
                string RecFilePathForProfileLocal = IniUnicode.ReadUnicodeData(Environment.UserName + "_" + sUserName + "_RecFilePath", sUserName);
                RPCSuiteLog.WriteLogFile("ProfileRecFilePath - [" + RecFilePathForProfileLocal + "]");
                string SessionRecordingPath = string.Empty;
                // A non-empty per-profile value wins and overwrites the shared RecFilePath key. If
                // it is empty, the shared value is copied into the per-profile key, so after this
                // step the two keys hold the same text.
                if (!string.IsNullOrEmpty(RecFilePathForProfileLocal))
                {
                    SessionRecordingPath = RecFilePathForProfileLocal;
                    IniUnicode.WriteUnicode("RecFilePath", SessionRecordingPath, sUserName);
                }
                else
                {
                    // This may still be empty. Directory.Exists("") is false, and
                    // Directory.CreateDirectory("") throws, so an empty path ends in the Documents
                    // fallback below.
                    SessionRecordingPath = IniUnicode.ReadUnicodeData("RecFilePath", sUserName);
                    IniUnicode.WriteUnicode(Environment.UserName + "_" + sUserName + "_RecFilePath", SessionRecordingPath, sUserName);
                }
                // The codec JSON gets the chosen path before it has been checked. The branches
                // below overwrite it when a fallback is used.
                PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SessionRecordingPath);
                // An existing folder is only checked for access. A missing one is created.
                if (Directory.Exists(SessionRecordingPath))
                {
                    // HasWriteAccessToFolder returns false only when reading the folder's ACL is
                    // refused, so a folder whose ACL is readable is kept.
                    if (!HasWriteAccessToFolder(SessionRecordingPath))
                    {
                        // The text box belongs to the UI thread, and the ini and JSON writes are
                        // done in the same delegate so all four stay in step.
                        this.Dispatcher.Invoke(() =>
                        {
                            // Fallback folder, for example "<Documents>\RemotePC\". It is not
                            // created here.
                            SaveRecordingTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\RemotePC\";
                            IniUnicode.WriteUnicode("RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            IniUnicode.WriteUnicode(Environment.UserName + "_" + sUserName + "_RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SaveRecordingTextBox.Text);
                            RPCSuiteLog.WriteLogFile("RecFilePath is not accessable for this profile, keeping default one only [" + SaveRecordingTextBox.Text.ToString() + "]");
                        });
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("RecFilePath is accessable for this profile, keeping existing one only [" + SessionRecordingPath + "]");
                    }
                }
                else
                {
                    // An inner try is used so a failed create turns into the fallback path instead
                    // of reaching the outer handler with no path stored.
                    try
                    {
                        // CreateDirectory also creates any missing parent folders. On success the
                        // new folder becomes the text box value and is written back to both keys
                        // and the JSON.
                        Directory.CreateDirectory(SessionRecordingPath);
                        this.Dispatcher.Invoke(() =>
                        {
                            SaveRecordingTextBox.Text = SessionRecordingPath;
                            IniUnicode.WriteUnicode("RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            IniUnicode.WriteUnicode(Environment.UserName + "_" + sUserName + "_RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SaveRecordingTextBox.Text);
                        });
                    }
                    catch (Exception crex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ - [" + crex.ToString() + "]");
                        // Same fallback as for a folder without access: the Documents path
                        // replaces the unusable one everywhere.
                        this.Dispatcher.Invoke(() =>
                        {
                            SaveRecordingTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\RemotePC\";
                            IniUnicode.WriteUnicode("RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            IniUnicode.WriteUnicode(Environment.UserName + "_" + sUserName + "_RecFilePath", SaveRecordingTextBox.Text, sUserName);
                            PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SaveRecordingTextBox.Text);
                        });
                    }
                }
                // Logs the path chosen before any fallback. When a fallback was taken, this
                // differs from the text box.
                RPCSuiteLog.WriteLogFile("SessionRecordingPath - [" + SessionRecordingPath + "]");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ RPC cons while setting RecFilePath [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Reports write access by whether Directory.GetAccessControl succeeds. Only
        /// UnauthorizedAccessException maps to false. Any other exception, such as a missing
        /// folder, leaves the method and reaches the caller.
        /// </summary>
        public static bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to get a list of security permissions from the folder. 
                // This will raise an exception if the path is read only or do not have access to view the permissions. 
                Directory.GetAccessControl(folderPath);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
        /// <summary>
        /// Fills the empty-list placeholder for user and super-admin accounts when there are no
        /// hosts and no groups. Setup hints stay hidden when the ini records service type "2" or
        /// "3" with the service started. In all other empty cases the list grid shows the
        /// no-computers message.
        /// </summary>
        private void ShowDownArrowAnimation()
        {
            // Other account kinds leave the placeholder untouched.
            if (App.IsUser || App.IsSuperAdmin)
            {
                if (CompleteHostList.Count == 0 && lstGroupNameID.Count == 0)
                {
                    // ServiceType is read twice and trimmed each time, so " 2 " also matches.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            SetupUAccessForNoHost.Visibility = Visibility.Hidden;
                            SetupUAccessForNoHostGroup.Visibility = Visibility.Hidden;
                            return;
                        }
                    }
                    // The setup hint panels are shown only under this product name. The message
                    // and grid below are set for every product.
                    if (App.ProductName == "RemotePC")
                    {
                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                        SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                    }
                    NoListContent = ObriTo.Properties.strings.NO_COMPUTERS_ADDED_YET;
                    ListGrid.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Creates a desktop .lnk that starts RemotePCShortcut.exe from this assembly's folder for
        /// one host, either for a remote session ("RA") or for file transfer ("FT") when bFT is
        /// set. The argument string is Macid|"Hostname"|Username|topic|RA, for example
        /// ABC|"Office"|u1|t1|RA. Icon choice follows strHostType. Any failure is logged and the
        /// method returns without a shortcut or with a partly written one.
        /// </summary>
        public static void CreateDesktopShortCut(string strHostType, string Hostname, string Macid, string host_proxy_topic, bool bFT = false)
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                // A two-step lookup: the DesktopIconClick Username value is trimmed and used as
                // the key inside section "AT". The result is the Username placed in the arguments.
                string Username = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");
                bool Islaunchingwithoutname = false;
                // Only the flag set through ref is used here; the return value is discarded. That
                // flag selects the placeholder-file path below.
                Utilities.ConvertToBase64(Hostname, ref Islaunchingwithoutname);
                dynamic wsh = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string strShortcutPath1 = string.Empty, NewShortCutFile = string.Empty;
                // Without the flag, the shortcut is written directly under the host name, with
                // "_File Transfer" added for FT.
                if (!Islaunchingwithoutname)
                {
                    if (!bFT)
                        strShortcutPath1 = desktopPath + "\\" + Hostname + ".lnk";
                    else
                        strShortcutPath1 = desktopPath + "\\" + Hostname + "_File Transfer.lnk";
                }
                else
                {
                    if (!bFT)
                    {
                        // With the flag, the .lnk is first saved as a fixed "0000" file and then
                        // renamed to the host name after Save.
                        strShortcutPath1 = desktopPath + "\\0000.lnk";
                        NewShortCutFile = desktopPath + "\\" + Hostname + ".lnk";
                    }
                    else
                    {
                        strShortcutPath1 = desktopPath + "\\0000_File Transfer.lnk";
                        NewShortCutFile = desktopPath + "\\" + Hostname + "_File Transfer.lnk";
                    }
                }

                // WScript.Shell.CreateShortcut returns a shortcut object in memory. Nothing is
                // written to disk until Save.
                dynamic objWSHShell = wsh.CreateShortcut(strShortcutPath1);
                var s = Assembly.GetExecutingAssembly().Location.ToString();

                // Everything up to and including the last backslash of the assembly location is
                // the folder. For "C:\A\x.exe" that is "C:\A\", which becomes
                // "C:\A\RemotePCShortcut.exe".
                objWSHShell.TargetPath = s.Substring(0, s.LastIndexOf('\\') + 1) + "RemotePCShortcut.exe";
                objWSHShell.WorkingDirectory = s.Substring(0, s.LastIndexOf('\\') + 1);
                objWSHShell.WindowStyle = 1;
                if (!bFT)
                {
                    // With the flag set, a literal 0 takes the place of the quoted host name. The
                    // machine id is always the first field, and KillShortcutModule matches on it.
                    if (!Islaunchingwithoutname)
                        objWSHShell.Arguments = Macid + "|\"" + Hostname + "\"|" + Username + "|" + host_proxy_topic + "|RA";
                    else
                        objWSHShell.Arguments = Macid + "|0|" + Username + "|" + host_proxy_topic + "|RA";
                }
                else
                {
                    if (!Islaunchingwithoutname)
                        objWSHShell.Arguments = Macid + "|\"" + Hostname + "\"|" + Username + "|" + host_proxy_topic + "|FT";
                    else
                        objWSHShell.Arguments = Macid + "|0|" + Username + "|" + host_proxy_topic + "|FT";
                }

                // Host type codes "1", "2", "4", "5" and "6" each pick one FT icon and one session
                // icon. Any other code, "3" included, falls to the default icon for both kinds.
                switch (strHostType)
                {
                    case "1":
                        if (bFT)
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "filetransfer_windows.ico";
                        else
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "remoteSession_windows.ico";
                        break;
                    case "2":
                        if (bFT)
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "filetransfer_mac.ico";
                        else
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "remoteSession_mac.ico";
                        break;
                    case "4":
                        if (bFT)
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "ft_android.ico";
                        else
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "remoteSession_android.ico";
                        break;
                    case "5":
                        if (bFT)
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "ft_iOS.ico";
                        else
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "remoteSession_iOS.ico";
                        break;
                    case "6":
                        if (bFT)
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "ft_linux.ico";
                        else
                            objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "remoteSession_linux.ico";
                        break;
                    // The default branch does not depend on bFT.
                    default:
                        objWSHShell.IconLocation = s.Substring(0, s.LastIndexOf('\\') + 1) + "remotepc_noBorder.ico";
                        break;
                }
                // The .lnk file exists on disk only after this call.
                objWSHShell.Save();
                try
                {
                    // The rename has its own try, so a failure here is logged separately and the
                    // already saved "0000" file stays on the desktop.
                    if (Islaunchingwithoutname)
                    {
                        if (File.Exists(NewShortCutFile))
                            File.Delete(NewShortCutFile);
                        // An existing file with the target name is deleted first, because
                        // File.Move fails when the destination already exists. After a successful
                        // move the source is gone, so the following Delete has no file to act on.
                        File.Move(strShortcutPath1, NewShortCutFile);
                        File.Delete(strShortcutPath1);
                        // Tells the shell that something changed so the desktop view picks up the
                        // renamed shortcut.
                        SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Ex @ CreateDesktopShortcut,File rename [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Ex @ CreateDesktopShortcut [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Only logs lock, logoff, logon and unlock. All other session-switch reasons are ignored.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionSwitchReason.SessionLock:
                    RPCSuiteLog.WriteLogFile("SessionLock ");
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionLogoff:
                    RPCSuiteLog.WriteLogFile("SessionLogoff");
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionLogon:
                    RPCSuiteLog.WriteLogFile("SessionLogon");
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    RPCSuiteLog.WriteLogFile("SessionUnlock");
                    break;
            }
        }
        /// <summary>
        /// Stores the result of GetComputerSleepTime in PowerSettingsBuffer. If that call throws,
        /// the error is logged and the field keeps its old value.
        /// </summary>
        private void GetSystemSleepTime()
        {
            try
            {
                PowerSettingsBuffer = GetComputerSleepTime();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetSystemSleepTime [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Background loop that serves shortcut connection requests signalled through the
        /// manual-reset event Global\StartConnecting. After each wake it checks the login state and
        /// Windows profile from the ini, starts a cancel listener for the machine and launches FT
        /// or the core viewer on a new STA thread. It then goes back to waiting. Failures while
        /// waiting or launching are logged and the wait resumes. Failures outside that loop are
        /// retried at most five times, one second apart, before the method gives up.
        /// </summary>
        private void WaitForStartConnectingEvent()
        {
            // Counts outer failures only and is never reset, so five failures over the whole life
            // of the thread end the loop.
            int nRetryCount = 0;
            while (true)
            {
                try
                {
                    // An existing handle from GlobalEvents is used first. Otherwise the named
                    // event is created non-signalled in manual-reset mode.
                    EventWaitHandle waitHandle = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\StartConnecting");
                    if (waitHandle == null)
                        waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\StartConnecting");

                    while (true)
                    {
                        try
                        {
                            string username, shortcutType, ShortCutMachineID, ShortcutProfile, ShortCutProxyTopic;
                            while (true)
                            {
                                RPCSuiteLog.WriteLogFile("WaitForStartConnectingEvent: Waiting");
                                // Written before every wait, so the ini records that a listener is
                                // waiting even after a request has been rejected.
                                ini.Write("ShortcutConnectioneventReady", "1", "General Settings");
                                // Blocks with no timeout. Only a signal from another process or a
                                // thread abort ends the wait.
                                waitHandle.WaitOne();
                                RPCSuiteLog.WriteLogFile("WaitForStartConnectingEvent Received");
                                // Manual-reset events stay signalled. Without Reset, the next
                                // WaitOne would return at once and the same request would be
                                // handled again.
                                waitHandle.Reset();
                                // The request is dropped, not queued, while the ini does not
                                // record Login "true". The loop simply waits for the next signal.
                                if (ini.Read("Login", "DesktopIconClick") != "true")
                                {
                                    RPCSuiteLog.WriteLogFile("Application is not in loggedin state, so ignoring shortcut connection event");
                                    continue;
                                }
                                username = ini.Read("Username", "DesktopIconClick");
                                shortcutType = ini.Read("ShortcutConnectionType", username);
                                ShortCutMachineID = ini.Read("ShortCutMachineID", username);
                                ShortcutProfile = ini.Read("ShortCutMachineProfile", username);
                                ShortCutProxyTopic = ini.Read("ShortCutProxyTopic", username);
                                // The shortcut writes the Windows profile it ran under. A request
                                // from another profile is refused, and that machine's shortcut
                                // process is killed so it does not wait for an answer.
                                if (ShortcutProfile != Environment.UserName)
                                {
                                    RPCSuiteLog.WriteLogFile("Shortcut profile [" + ShortcutProfile + "] and current profiles[" + Environment.UserName + "] are different so ignoring connection.");
                                    KillShortcutModule(ShortCutMachineID);
                                    continue;
                                }
                                break;
                            }
                            RPCSuiteLog.WriteLogFile("Shortcut profile [" + ShortcutProfile + "] and current profiles[" + Environment.UserName + "] both are same so initiated connection.");
                            string shortcuthandle = ini.Read("ShortCutHandle", username);
                            RPCSuiteLog.WriteLogFile("ShortCutMachineID [" + ShortCutMachineID + "]");
                            // The shortcut cancels its request through Global\CancelConnection<id>: one listener for each machine.
                            string cancelMachineID = ShortCutMachineID;
                            if (ShortcutCancelListeners.Add(cancelMachineID))
                                new Thread(() => WaitForCloseFromShortcutEvent(cancelMachineID)) { IsBackground = true }.Start();
                            // "FT" means file transfer. Any other value, including an empty one,
                            // takes the core viewer path.
                            if (shortcutType == "FT")
                            {
                                // Sub-users and sub-admins are checked against the host's FT
                                // permission first. Other accounts launch FT directly and pass the
                                // shortcut handle.
                                if (App.IsSubUser || App.IsSubAdmin)
                                {
                                    GroupListDataModel ShortCutHeldItem = null;
                                    // The delegate's return leaves only the delegate, so the whole
                                    // list is scanned and a later match replaces an earlier one.
                                    Ent_ObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                                    {
                                        if (groupItemList.MachineID == ShortCutMachineID)
                                        {
                                            ShortCutHeldItem = groupItemList;
                                            return;
                                        }
                                    });
                                    // The cloned list is searched only when the main list had no
                                    // match.
                                    if (ShortCutHeldItem == null)
                                        ClonedObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                                        {
                                            if (groupItemList.MachineID == ShortCutMachineID)
                                            {
                                                ShortCutHeldItem = groupItemList;
                                                return;
                                            }
                                        });
                                    if (ShortCutHeldItem != null)
                                    {
                                        // A host with FT disabled gets a message box and no
                                        // launch. A host that is not found launches nothing and
                                        // logs nothing.
                                        if (!IsFTEnabledForHost(ShortCutHeldItem))
                                        {
                                            String msg = "File transfer feature is disabled. Contact admin for assistance.";
                                            ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, msg, (int)DialogBoxType.OKBox);
                                            // Goes back to the start of the waiting loop without
                                            // starting a thread.
                                            continue;
                                        }
                                        RPCSuiteLog.WriteLogFile("FT launching from shortcut");
                                        // Each launch gets its own STA thread, the apartment COM
                                        // and WPF UI code need, and this loop returns to waiting
                                        // at once.
                                        Thread t = new Thread(() => LaunchFT(ShortCutMachineID));
                                        t.SetApartmentState(ApartmentState.STA);
                                        t.Start();
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("FT launching from shortcut");
                                    // The shortcut handle from the ini is passed only on this
                                    // path. The sub-user path above calls LaunchFT with the
                                    // machine id alone.
                                    Thread t = new Thread(() => LaunchFT(ShortCutMachineID, shortcuthandle));
                                    t.SetApartmentState(ApartmentState.STA);
                                    t.Start();
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Coreviewer launching from shortcut");
                                // Core viewer launches also receive the proxy topic the shortcut
                                // wrote to the ini.
                                Thread t = new Thread(() => LaunchRAfromCore(ShortCutMachineID, shortcuthandle, ShortCutProxyTopic));
                                t.SetApartmentState(ApartmentState.STA);
                                t.Start();
                            }
                        }
                        catch (ThreadAbortException) { waitHandle.Close(); return; }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForStartConnectingEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException) { break; }
                catch (Exception ex)
                {
                    // Waits one second before reopening the event, so a repeating failure does not
                    // spin.
                    Thread.Sleep(1000);
                    nRetryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForStartConnectingEvent event (" + nRetryCount + ") at WaitForStartConnectingEvent: " + ex.Message);
                    // Allows four retries. On the fifth failure the thread ends and shortcut
                    // requests are no longer served.
                    if (nRetryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Resolves a shortcut request against the host lists and answers the shortcut process
        /// through per-machine global events: RPCNoHost, OfflineShortcut, FTBlocked,
        /// ConcurrentDisable or Connectionexist. Otherwise it opens the session through
        /// CompleteSessionSetup on the UI thread. It blocks the calling thread with sleeps, so it
        /// must not run on the dispatcher. The while(true) loop below runs once, except for the
        /// offline rechecks.
        /// </summary>
        private void StartNewConnection(string ShortCutMachineID, string shortcuthandle, string ShortCutProxyTopic, bool bShortcutFT = false, bool bLaunchAfterLogin = false)
        {
            try
            {
                // An empty machine id does nothing at all and sends no event.
                if (!string.IsNullOrEmpty(ShortCutMachineID))
                {
                    GroupListDataModel ShortCutHeldItem = null;
                    int retrycount = 0;
                    // Polls once a second until the host list has entries. Example: if the list
                    // never fills, retrycount goes from 1 to 60 and the loop stops after about 60
                    // seconds.
                    while (true)
                    {
                        if (Ent_ObsColGrpHostListData.Count > 0)
                            break;
                        Thread.Sleep(1000);
                        retrycount++;
                        if (retrycount < 60)
                            RPCSuiteLog.WriteLogFile("StartNewConnection -nRetryCount [" + retrycount + "]");
                        else
                            break;
                    }
                    // The list is still empty after polling, so the shortcut is told there is no
                    // host after a further two-second pause.
                    if (Ent_ObsColGrpHostListData.Count == 0)
                    {
                        Thread.Sleep(2000);
                        RPCSuiteLog.WriteLogFile("StartNewConnection - list null");
                        try
                        {
                            // GlobalEvents supplies an existing handle. The event is only set,
                            // never created, here.
                            EventWaitHandle waitHandle = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCNoHost" + ShortCutMachineID);
                            if (waitHandle != null)
                                waitHandle.Set();
                            else
                                RPCSuiteLog.WriteLogFile("StartConnectingEvent is null [" + ShortCutMachineID + "]");
                        }
                        catch (Exception)
                        {
                            // Any exception kills every RemotePCShortcut process, not only the one
                            // for this machine.
                            foreach (Process clsProcess in Process.GetProcessesByName("RemotePCShortcut"))
                            {
                                clsProcess.Kill();
                            }
                        }
                        return;
                    }
                    // Started before the host is known, on its own STA thread, and is not waited
                    // for.
                    Thread t = new Thread(() => OpenPreferencesWindowNoHost(ShortCutMachineID));
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    int nCount = 0;

                    // Counts two-second rechecks while the host is reported offline.
                    while (true)
                    {
                        // Plain users match on MachineID only. Other accounts also accept a group
                        // item whose CommussionedMachineIds contains the id.
                        if (App.IsUser)
                            Ent_ObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                            {
                                if (groupItemList.MachineID == ShortCutMachineID)
                                {
                                    ShortCutHeldItem = groupItemList;
                                    return;
                                }
                            });
                        else
                            Ent_ObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                            {
                                if (groupItemList.MachineID == ShortCutMachineID || groupItemList.CommussionedMachineIds.Contains(ShortCutMachineID))
                                {
                                    ShortCutHeldItem = groupItemList;
                                    return;
                                }
                            });

                        // The cloned list is the fallback and uses the same matching rule per
                        // account kind. The found item is kept across rechecks.
                        if (ShortCutHeldItem == null)
                            if (App.IsUser)
                                ClonedObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                                {
                                    if (groupItemList.MachineID == ShortCutMachineID)
                                    {
                                        ShortCutHeldItem = groupItemList;
                                        return;
                                    }
                                });
                            else
                                ClonedObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                                {
                                    if (groupItemList.MachineID == ShortCutMachineID || groupItemList.CommussionedMachineIds.Contains(ShortCutMachineID))
                                    {
                                        ShortCutHeldItem = groupItemList;
                                        return;
                                    }
                                });

                        // A found host goes through offline, FT policy, concurrency and
                        // duplicate-window checks in that order. Each refusal signals one event
                        // and breaks.
                        if (ShortCutHeldItem != null)
                        {
                            // Offline hosts are rechecked every two seconds. nCount runs 0 to 7
                            // with a sleep after each check, so about 16 seconds pass before the
                            // ninth check gives up.
                            if (ShortCutHeldItem.MachineStatus == (int)MachineStatus.Off)
                            {
                                // Giving up signals Global\OfflineShortcut plus the trimmed id. If
                                // that throws, all shortcut processes are killed.
                                if (nCount >= 8)
                                {
                                    RPCSuiteLog.WriteLogFile("Shortcut Host is in offline [" + ShortCutHeldItem.MachineName + "]");
                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                                    {
                                    }));
                                    try
                                    {
                                        // SetGlobalEvent is used here. Other branches look up the
                                        // handle and set it themselves.
                                        ObriTo.Common.GlobalEvents.GetInstance.SetGlobalEvent("Global\\OfflineShortcut" + ShortCutMachineID.Trim());
                                    }
                                    catch (Exception)
                                    {
                                        foreach (Process clsProcess in Process.GetProcessesByName("RemotePCShortcut"))
                                        {
                                            clsProcess.Kill();
                                        }
                                    }
                                    break;
                                }
                                else
                                {
                                    // continue repeats the list scan, so a status change in the
                                    // lists is seen on the next pass.
                                    Thread.Sleep(2000);
                                    nCount++;
                                    RPCSuiteLog.WriteLogFile("Shortcut Host is in offline - Checking list again");
                                    continue;
                                }
                            }

                            try
                            {
                                // FT requests consult the host's Flag12 JSON. Session requests
                                // skip this block.
                                if (bShortcutFT)
                                {
                                    if (!string.IsNullOrEmpty(ShortCutHeldItem.Flag12))
                                    {
                                        // Flag12 is parsed as Flag12Root. A parse error is caught
                                        // just below and logged with the raw text, and the
                                        // connection goes on.
                                        Flag12Root Root = Newtonsoft.Json.JsonConvert.DeserializeObject<Flag12Root>(ShortCutHeldItem.Flag12);
                                        if (Root != null)
                                        {
                                            // ft "2" refuses the transfer through Global\FTBlocked
                                            // and ends the request. Other values go on.
                                            if (Root.ft == "2")
                                            {
                                                try
                                                {
                                                    ObriTo.Common.GlobalEvents.GetInstance.SetGlobalEvent("Global\\FTBlocked" + ShortCutMachineID.Trim());
                                                }
                                                catch (Exception)
                                                {
                                                    RPCSuiteLog.WriteLogFile("E @ FTBlocked setting event");
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When Flag12 is empty, these six per-machine ini keys are
                                        // cleared to empty strings before the connection goes on.
                                        ini.Write("bhs_deploy_insession", "", ShortCutHeldItem.MachineID);
                                        ini.Write("bhs_deployment", "", ShortCutHeldItem.MachineID);
                                        ini.Write("rs_deployment", "", ShortCutHeldItem.MachineID);
                                        ini.Write("file_transfer", "", ShortCutHeldItem.MachineID);
                                        ini.Write("ls_deployment", "", ShortCutHeldItem.MachineID);
                                        ini.Write("bri_deployment", "", ShortCutHeldItem.MachineID);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ SNC Fiag12 parsing [" + ex.ToString() + "][" + ShortCutHeldItem.Flag12 + "]");
                            }

                            // Refuses a remote session, not FT, when the account's
                            // concurrent_remote_sessions setting is "0" and the host is already in
                            // session. The section is looked up again through the DesktopIconClick
                            // Username.
                            if (!bShortcutFT && ini.Read("concurrent_remote_sessions", ini.Read("Username", "DesktopIconClick")) == "0" && ShortCutHeldItem.MachineStatus == (int)MachineStatus.Insession)
                            {
                                RPCSuiteLog.WriteLogFile("Concurrent Sessions are disabled, so not allowing connection through shortcut");
                                try
                                {
                                    ObriTo.Common.GlobalEvents.GetInstance.SetGlobalEvent("Global\\ConcurrentDisable" + ShortCutMachineID.Trim());
                                }
                                catch (Exception)
                                {
                                    RPCSuiteLog.WriteLogFile("E @ ConcurrentDisable setting event");
                                }
                                break;
                            }
                            // Set when a matching viewer or FT window was found. The helpers also
                            // bring that window to the front.
                            bool isHostAlreadyInFT = false;
                            if (bShortcutFT)
                            {
                                // The classic and performance FT windows are both checked. The ||
                                // stops at the first one found, so only that one is brought
                                // forward.
                                if (IsClassicFTRunningAndBringFront(ShortCutHeldItem.MachineName) || IsPerformanceFTRunningAndBringFront(ShortCutHeldItem.MachineName))
                                {
                                    RPCSuiteLog.WriteLogFile("Performance Host is insession, so FT launch denying");
                                    isHostAlreadyInFT = true;
                                }
                            }
                            else
                            {
                                if (IsClassicCoreViewerRunningAndBringFront(ShortCutHeldItem.MachineName) || IsPerformanceCoreViewerRunningAndBringFront(ShortCutHeldItem.MachineName))
                                {
                                    RPCSuiteLog.WriteLogFile("Classic Host is insession, so FT launch denying");
                                    isHostAlreadyInFT = true;
                                }
                            }

                            // An existing window means no new session. The shortcut is told
                            // through Connectionexist, and on an exception the shortcut for this
                            // machine is killed.
                            if (isHostAlreadyInFT)
                            {
                                RPCSuiteLog.WriteLogFile("Shortcut Host already in insession  [" + ShortCutHeldItem.MachineName + "]");
                                try
                                {
                                    // Null only gets a log line. Unlike the not-found branch
                                    // below, no kill follows here.
                                    EventWaitHandle waitHandle = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\Connectionexist" + ShortCutMachineID.Trim());
                                    if (waitHandle != null)
                                        waitHandle.Set();
                                    else
                                        RPCSuiteLog.WriteLogFile("ConnectionExitEvent is null [" + ShortCutMachineID + "]");
                                }
                                catch (Exception)
                                {
                                    KillShortcutModule(ShortCutHeldItem.MachineID);
                                }
                                break;
                            }

                            // CompleteSessionSetup runs synchronously on the dispatcher, so this
                            // thread waits until the setup call returns.
                            this.Dispatcher.Invoke(new Action(delegate
                            {
                                CompleteSessionSetup(ShortCutHeldItem, shortcuthandle, ShortCutProxyTopic, bShortcutFT, bLaunchAfterLogin);
                            }));
                        }
                        else
                        {
                            // No matching host in either list. After two seconds the shortcut is
                            // told through RPCNoHost. If that is not possible, its process is
                            // killed.
                            Thread.Sleep(2000);
                            try
                            {
                                EventWaitHandle waitHandle = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCNoHost" + ShortCutMachineID);
                                if (waitHandle != null)
                                    waitHandle.Set();
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("StartConnectingEvent null [" + ShortCutMachineID + "]");
                                    KillShortcutModule(ShortCutMachineID);
                                }
                            }
                            catch (Exception)
                            {
                                KillShortcutModule(ShortCutMachineID);
                            }
                            RPCSuiteLog.WriteLogFile("StartNewConnection - No Host found");
                        }
                        // Leaves after the first pass. Only the offline branch loops again.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ StartNewConnection [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Kills each RemotePCShortcut process whose arguments begin with the given machine id. The
        /// second command-line element holds the pipe-separated string CreateDesktopShortCut
        /// stores, so field 0 is the machine id. Errors are logged and processes not yet checked
        /// are left alone.
        /// </summary>
        private void KillShortcutModule(string machineId)
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName("RemotePCShortcut"))
                {
                    // The result is expected to list the executable first and the shortcut
                    // argument string second.
                    String[] cmdline = GetCommandLineArgsForShortcut(process, "RemotePCShortcut");
                    RPCSuiteLog.WriteLogFile("cmdline count [" + cmdline.Count() + "]");
                    RPCSuiteLog.WriteLogFile("Shortcut Host MACID [" + machineId + "]");
                    if (cmdline.Count() > 0)
                    {
                        // Example: "ABC|\"Office\"|u1|t1|RA" splits into ABC, "Office", u1, t1,
                        // RA, and "ABC" is compared with machineId.
                        var shortcutparameters = cmdline[1].Split('|');
                        RPCSuiteLog.WriteLogFile("macid [" + shortcutparameters[0].ToString() + "]");
                        // An exact, case-sensitive comparison, so ids must be written the same way
                        // on both sides.
                        if (machineId == shortcutparameters[0].ToString())
                        {
                            process.Kill();
                            RPCSuiteLog.WriteLogFile("RemotePCShortcut killed [" + machineId + "]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ KillShortcutModule [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Finds an RPCCoreViewer process whose main window title contains "&lt;host&gt; - ",
        /// brings that window forward and returns true. This is a substring test, so host "Office"
        /// also matches a title containing "MyOffice - ". Every exception yields false or the value
        /// reached so far.
        /// </summary>
        public bool IsClassicCoreViewerRunningAndBringFront(string strHostDescription)
        {
            bool retVal = false;
            try
            {
                foreach (Process clsProcess in Process.GetProcessesByName("RPCCoreViewer"))
                {
                    // Processes with no main window have an empty title and are skipped.
                    if (clsProcess.MainWindowTitle != "" && clsProcess.MainWindowTitle.Contains(strHostDescription + " - "))
                    {
                        try
                        {
                            IntPtr handle = clsProcess.MainWindowHandle;
                            // A minimized window is first shown again through ShowWindowAsync,
                            // then given focus.
                            if (IsIconic(handle))
                            {
                                ShowWindowAsync(handle, 9);
                            }
                            // Make RemoteApp window Foreground!
                            SetForegroundWindow(handle);
                            retVal = true;
                            break;
                        }
                        catch (Exception) { break; }
                    }
                }
            }
            catch (Exception) { }
            return retVal;
        }
        /// <summary>
        /// Same as the classic core viewer check, for ObbeZa windows whose title contains
        /// "File Transfer : &lt;host&gt;".
        /// </summary>
        public bool IsClassicFTRunningAndBringFront(string strHostDescription)
        {
            bool retVal = false;
            try
            {
                // Only the first matching window is handled. break stops the search even when
                // bringing it forward fails.
                foreach (Process clsProcess in Process.GetProcessesByName("ObbeZa"))
                {
                    if (clsProcess.MainWindowTitle != "" && clsProcess.MainWindowTitle.Contains("File Transfer : " + strHostDescription))
                    {
                        try
                        {
                            IntPtr handle = clsProcess.MainWindowHandle;
                            if (IsIconic(handle))
                            {
                                ShowWindowAsync(handle, 9);
                            }
                            // Make RemoteApp window Foreground!
                            SetForegroundWindow(handle);
                            retVal = true;
                            break;
                        }
                        catch (Exception) { break; }
                    }
                }
            }
            catch (Exception) { }
            return retVal;
        }

        /// <summary>
        /// Looks up the performance viewer window by its exact title "&lt;host&gt; - RemotePC
        /// Performance" through GetHandleWindow. If one exists, it is restored when minimized,
        /// brought to the front and true is returned. Exceptions are logged and give false.
        /// </summary>
        public bool IsPerformanceCoreViewerRunningAndBringFront(string strHostDescription)
        {
            try
            {
                IntPtr hWnd = IntPtr.Zero;
                string windowName = strHostDescription + " - RemotePC Performance";
                hWnd = GetHandleWindow(windowName);
                // A handle that prints as "0" is IntPtr.Zero, meaning no window was found.
                if (hWnd.ToString() != "0")
                {
                    if (IsIconic(hWnd))
                    {
                        ShowWindowAsync(hWnd, 9);
                    }
                    // Make RemoteApp window Foreground!
                    SetForegroundWindow(hWnd);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsPerformanceCoreViewerRunningAndBringFront: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same lookup as the performance viewer check, with the title "File Transfer to
        /// &lt;host&gt;", for the performance FT window.
        /// </summary>
        public bool IsPerformanceFTRunningAndBringFront(string strHostDescription)
        {
            try
            {
                IntPtr hWnd = IntPtr.Zero;
                string windowName = "File Transfer to " + strHostDescription;
                hWnd = GetHandleWindow(windowName);
                if (hWnd.ToString() != "0")
                {
                    if (IsIconic(hWnd))
                    {
                        ShowWindowAsync(hWnd, 9);
                    }
                    // Make RemoteApp window Foreground!
                    SetForegroundWindow(hWnd);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsPerformanceFTRunningAndBringFront: " + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Parses a status message from the shortcut in the form "&lt;status&gt;|&lt;machine
        /// id&gt;" and logs it. The status has to name a ShortCutProgressStatus member. Empty input
        /// is logged and ignored. Nothing besides logging is done with the result.
        /// </summary>
        private void onShortCutMessageRecieved(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    RPCSuiteLog.WriteLogFile("onShortCutMessageRecieved - empty string received");
                    return;
                }
                // A message without "|" yields one element, and the machine id stays empty.
                string[] split = message.Split('|');
                string ShortCutMachineID = string.Empty;
                if (split.Length > 1)
                    ShortCutMachineID = split[1];

                // Enum.Parse throws on a name that is not in the enum, also accepts numeric text,
                // and the catch below turns either failure into a log line.
                ShortCutProgressStatus status = (ShortCutProgressStatus)Enum.Parse(typeof(ShortCutProgressStatus), split[0]);
                RPCSuiteLog.WriteLogFile("onShortCutMessageRecieved , MAC ID: " + ShortCutMachineID + ", status Type: " + status + ", protocol : " + split[0]);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ onMessageRecieved(): " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs a background listener that accepts one pipe client at a time and reads a single
        /// line holding a machine id. The loop never ends; an exception is logged, the server
        /// instance is released, and the next pass starts after one second.
        /// </summary>
        private void StartServer()
        {
            // Runs on a task so the blocking WaitForConnection calls stay off the calling thread.
            Task.Factory.StartNew(() =>
            {
                NamedPipeServerStream pipeServer = null;
                while (true)
                {
                    try
                    {
                        // pipeServer is null at the start of each pass. It is reset after a
                        // successful read and by the catch, so every pass builds a new server.
                        if (pipeServer == null)
                        {
                            string ShortCutMachineID = string.Empty;
                            // Constructed with only a name: one server instance on this name,
                            // accepting a single client at a time.
                            pipeServer = new NamedPipeServerStream("SuiteConnectionPipe2022");
                            pipeServer.WaitForConnection();
                            StreamReader sr = new StreamReader(pipeServer);
                            // Reads one line only. Anything the client sends after the first
                            // newline is dropped when the pipe closes.
                            ShortCutMachineID = sr.ReadLine();
                            Thread.Sleep(10);
                            // The pipe is released before the host list is touched, so a slow
                            // lookup does not hold the client connected.
                            pipeServer.Disconnect();
                            pipeServer.Close();
                            pipeServer.Dispose();
                            pipeServer = null;
                            // A null or empty line, from a client that closed without writing, is
                            // ignored.
                            if (!string.IsNullOrEmpty(ShortCutMachineID))
                            {
                                // Searches the main list, then the cloned list. A later match
                                // replaces an earlier one, as in the other lookups.
                                GroupListDataModel ShortCutHeldItem = null;
                                Ent_ObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                                {
                                    if (groupItemList.MachineID == ShortCutMachineID)
                                    {
                                        ShortCutHeldItem = groupItemList;
                                        return;
                                    }
                                });
                                if (ShortCutHeldItem == null)
                                    ClonedObsColGrpHostListData.ToList<GroupListDataModel>().ForEach(delegate (GroupListDataModel groupItemList)
                                    {
                                        if (groupItemList.MachineID == ShortCutMachineID)
                                        {
                                            ShortCutHeldItem = groupItemList;
                                            return;
                                        }
                                    });

                                // Reordering runs on the dispatcher because the host collection is
                                // bound to the UI.
                                if (ShortCutHeldItem != null)
                                {
                                    this.Dispatcher.Invoke(new Action(delegate
                                    {
                                        // Moves the item to the top of the main list only when its
                                        // converted LastConnectedTime is later than seven days
                                        // after the current UTC time. An item found only in the
                                        // cloned list gives IndexOf -1, which makes Move throw;
                                        // the dispatcher passes the exception back here, and the
                                        // catch logs it.
                                        if (DateTimeHelper.ConvertUtcToLocal(ShortCutHeldItem.LastConnectedTime) > DateTimeHelper.ConvertUtcToLocal(DateTime.UtcNow.AddDays(7)))
                                            Ent_ObsColGrpHostListData.Move(Ent_ObsColGrpHostListData.IndexOf(ShortCutHeldItem), 0);
                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ StartServer [" + ex.ToString() + "]");
                        if (pipeServer != null)
                        {
                            pipeServer.Dispose();
                            pipeServer = null;
                        }
                        Thread.Sleep(1000);
                    }
                }
            });
        }
    }
}
