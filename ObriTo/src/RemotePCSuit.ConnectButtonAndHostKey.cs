/*
 * Handles the connect actions of the host list in the main window and the host-key prompts that go
 * with them. Both connect button handlers resolve the clicked row's GroupListDataModel, pass a
 * one-second click guard and a network check, and then call ConnectButtonClick; the classic
 * handler also starts the recording space check and ends any stale RPCCoreViewer for the same
 * machine first. ConnectButtonClick holds _ConnectlockObject while it checks the account, tries
 * the performance viewer, and otherwise writes the host's settings into per-machine sections of
 * the shared ini before calling ConnectFunction. The key prompts, VerifyStoredCred and
 * AESDecrypted supply credentials and keys read from stored settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using GalviRio;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Management;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region MainWindow Connect

        /// <summary>
        /// Entry point for the classic connect button, which passes false for bLaunchPerfViewer so
        /// ConnectButtonClick skips the performance viewer and goes straight to the classic
        /// connection path.
        /// </summary>
        private void ClassicConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region hold connect button
                // The return inside this inner try leaves the whole handler, not just this region,
                // so a second click while the guard is set does no other work and leaves e.Handled
                // unset.
                try
                {
                    // AvoidMouseOverIssue stays true after this point, so every later click
                    // returns here until something clears the flag; the timer with a one-second
                    // interval is started so its Tick handler can run.
                    if (AvoidMouseOverIssue) return;
                    AvoidMouseOverIssue = true;
                    AvoidMouseOverIssuetimer.Interval = TimeSpan.FromSeconds(1);
                    AvoidMouseOverIssuetimer.Tick += AvoidMouseOverIssuetimer_Tick;
                    AvoidMouseOverIssuetimer.Start();
                }
                catch (Exception ex)
                {

                }
                #endregion

                #region Recording
                // Starts CheckRecordingSpaceLimit before the clicked row is resolved, so it runs
                // even when the click source has no GroupListDataModel context.
                try
                {
                    // Username is read from the DesktopIconClick section and used as the section
                    // name for that user's recording keys, so every user keeps separate
                    // RecordingAutomatically and RecordingLimit values.
                    IniFile ini1 = new IniFile("RPCSettings.ini");
                    string sUsername = ini1.Read("Username", "DesktopIconClick");
                    string reccordingAutomaticallyStatus = ini1.Read("RecordingAutomatically", sUsername);
                    string sRecordinglimit = ini1.Read("RecordingLimit", sUsername);
                    RPCSuiteLog.WriteLogFile("RecordingAutomatically [" + reccordingAutomaticallyStatus.ToString() + "][ RecordingLmt [" + sRecordinglimit.ToString() + "]");
                    // RecordingLimit validation will be handled in the perf
                    if (reccordingAutomaticallyStatus == "1" && sRecordinglimit != "0")
                    {
                        // The check runs on its own STA thread, so the click handler does not wait
                        // for it; a RecordingLimit of "0" or a status other than "1" skips it
                        // entirely.
                        Thread parentThread = new Thread(new ThreadStart(CheckRecordingSpaceLimit));
                        parentThread.SetApartmentState(ApartmentState.STA);
                        parentThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @  CheckRecordingSpaceLimit - CCB-Click" + ex.ToString());
                }
                #endregion

                GroupListDataModel heldItem = null;
                // If OriginalSource is not a FrameworkElement the property access throws
                // NullReferenceException, which the outer catch logs; a data context of another
                // type gives null and the connect is skipped.
                heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;

                if (heldItem != null)
                {
                    #region coreviewer check

                    // Any exception in this block, such as a process with too few arguments for
                    // cmdline[1], ends the scan of the remaining processes, because the try wraps
                    // the whole loop; the connect still goes ahead afterwards.
                    try
                    {
                        Process[] viewers = Process.GetProcessesByName("RPCCoreViewer");
                        foreach (Process p in viewers)
                        {
                            // cmdline[1] holds the machine id in Base64, and it is decoded with
                            // "0" as the second argument so it can be compared to
                            // heldItem.MachineID.
                            string[] cmdline = GetCommandLineArgs(p, "RPCCoreViewer");
                            RPCSuiteLog.WriteLogFile("cmdline count [" + cmdline.Count() + "]");
                            RPCSuiteLog.WriteLogFile("Connected Host MACID [" + heldItem.MachineID + "]");
                            RPCSuiteLog.WriteLogFile("cmdline[1].ToString() [" + cmdline[1].ToString() + "]");
                            string Macid1 = Utilities.ConvertFromBase64(cmdline[1].ToString(), "0");
                            RPCSuiteLog.WriteLogFile("After conversion [" + Macid1 + "]");
                            // A process is killed only when it has more than three arguments, its
                            // decoded id equals this row's MachineID, and its last argument is not
                            // LAUNCH_INSTANT; for example four arguments ending in LAUNCH_INSTANT
                            // leave that viewer running.
                            if (cmdline.Count() > 3 && heldItem.MachineID == Utilities.ConvertFromBase64(cmdline[1].ToString(), "0") &&
                                ("LAUNCH_INSTANT" != cmdline[cmdline.Length - 1])) //if same machine coreviewer is already running
                            {
                                p.Kill(); //kill the coreviewer before launching again (for older coreviewers)
                                RPCSuiteLog.WriteLogFile("Since old coreviewer in not responding state, so killing the same for launching new one [" + heldItem.MachineName + "]");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ killing previous coreviewer [" + ex.ToString() + "]");
                    }

                    #endregion

                    // When no network is available the handler returns before ConnectButtonClick
                    // and without marking the event handled.
                    if (IsNetWorkAvailable() == false)
                        return;
                    ConnectButtonClick(heldItem, false, "");
                }
                // Marking the event handled stops the routed click from bubbling further once a
                // row has been processed, or when no row was found.
                e.Handled = true;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" ex @ CCB [" + ex.ToString() + "]");
            }
        }



        /// <summary>
        /// Same click guard and row lookup as the classic handler but without the recording check
        /// or the stale viewer kill, and it passes true so ConnectButtonClick first tries the
        /// performance viewer; any exception here is dropped without logging.
        /// </summary>
        private void PerformanceConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region hold connect button
                try
                {
                    if (AvoidMouseOverIssue) return;
                    AvoidMouseOverIssue = true;
                    AvoidMouseOverIssuetimer.Interval = TimeSpan.FromSeconds(1);
                    AvoidMouseOverIssuetimer.Tick += AvoidMouseOverIssuetimer_Tick;
                    AvoidMouseOverIssuetimer.Start();
                }
                catch (Exception ex)
                {

                }
                #endregion

                GroupListDataModel heldItem = null;
                heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;

                if (heldItem != null)
                {
                    if (IsNetWorkAvailable() == false)
                        return;
                    // An empty shortcut handle is passed because this call comes from a list row
                    // rather than from a shortcut launch.
                    ConnectButtonClick(heldItem, true, "");
                }
                e.Handled = true;

            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Runs the full connect sequence for one host row under _ConnectlockObject: it checks the
        /// account state, resets the list UI, tries the performance viewer when asked, and
        /// otherwise checks for a running viewer, Flag5 and BlockMessage before writing the host's
        /// settings and calling ConnectFunction. Paths that finish inside the lock without
        /// returning set ConnectButtonEnable back to true, and every path where the account state
        /// forbids a connect ends in the UpgradeBox dialog unless bPopupOpned is set.
        /// </summary>
        private void ConnectButtonClick(GroupListDataModel oldHeldItem, bool bLaunchPerfViewer = true, string shortcuthandle = "")
        {
            try
            {
                #region Expiration check
                // AccountStatus is read from General Settings while FreeTrailDays is read from the
                // section named by the stored username, so the trial day count belongs to each
                // user.
                string acc_status = string.Empty;
                acc_status = ini.Read("AccountStatus", "General Settings");

                string days = string.Empty;
                // The branch below is taken for any AccountStatus except "S", empty included,
                // provided FreeTrailDays is not "0"; for example status "" with days "5" connects,
                // while status "S", or days "0", falls through to the upgrade dialog at the end.
                days = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                #endregion
                // Check whether the days left for the account
                if (acc_status != "S" || string.IsNullOrEmpty(acc_status))
                {
                    if (days != "0")
                    {
                        // The lock lets only one connect sequence at a time reset the list and
                        // write the shared ini sections; C# locks are re-entrant, so a nested call
                        // on the same thread is not blocked.
                        lock (_ConnectlockObject)
                        {
                            #region Updating UI

                            // Every child of every group is reset first, so only the row being
                            // connected gets its own visibility changes below; ToList snapshots
                            // both collections before iterating.
                            Ent_ObsColGrpHostListData.ToList().ForEach(CG =>
                            {
                                CG.Children.ToList().ForEach(MI =>
                                {
                                    HideHostGridItems(MI);
                                    MI.ContextMenuArrowButton = Visibility.Collapsed;
                                    MI.ShowKeyButton = Visibility.Collapsed;
                                    MI.ShowErrorHostKey = Visibility.Collapsed;
                                    MI.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);
                                    MI.IsItemSelected = false;
                                });
                            });
                            #endregion

                            // Credentials are synced for this machine before the performance
                            // viewer is tried, so that attempt and the classic path both run after
                            // the sync.
                            PerformanceCodecJson.Instance.SyncJsonAndXmlCredentials(oldHeldItem.MachineID, oldHeldItem.MachineName);

                            try
                            {
                                RPCSuiteLog.WriteLogFile("bLaunchPerfViewer: " + bLaunchPerfViewer.ToString());

                                // Because of the && operator ConnectPerformanceViewer is called
                                // only when bLaunchPerfViewer is true; if it returns false or
                                // throws, the code falls through to the classic path below.
                                if (bLaunchPerfViewer && ConnectPerformanceViewer(oldHeldItem, shortcuthandle))
                                {
                                    #region Updating UI

                                    // The return after this block leaves the method while still
                                    // inside the lock, so ConnectButtonEnable is not set back to
                                    // true on this path.
                                    HideHostGridItems(oldHeldItem);
                                    oldHeldItem.ContextMenuArrowButton = Visibility.Collapsed;
                                    oldHeldItem.ShowKeyButton = Visibility.Collapsed;
                                    RPCSuiteLog.WriteLogFile("Performance Viewer Launched So Return: " + oldHeldItem.MachineName);
                                    return;

                                    #endregion
                                }
                            }
                            catch (Exception Ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ConnectButton_Click - Performance [" + Ex.ToString() + "]");
                            }

                            // AccountStatus is read again here rather than reused; if it now
                            // equals "S", the upgrade dialog branch further down runs instead of
                            // the classic connect.
                            if (ini.Read("AccountStatus", "General Settings") != "S")
                            {
                                OnlineGridExpanded = false;

                                if (oldHeldItem != null)
                                {
                                    RPCSuiteLog.WriteLogFile("Connecting machine flag5 value [" + oldHeldItem.Flag5 + "]");

                                    #region coreviewer already running
                                    // The running viewer check applies only to rows with
                                    // MachineStatus 2 and a nonzero SelfComputer; other rows skip
                                    // straight to the Flag5 check.
                                    if (oldHeldItem.MachineStatus == 2 && oldHeldItem.SelfComputer != 0)
                                    {
                                        try
                                        {
                                            // GetProcessesByName returns an empty array when no
                                            // process matches, so the loop below then simply does
                                            // nothing.
                                            if (System.Diagnostics.Process.GetProcessesByName("RPCCoreViewer") is var pr && pr != null)
                                            {
                                                string[] titles = Array.ConvertAll(pr, p => p.MainWindowTitle);
                                                if (titles != null)
                                                {
                                                    foreach (string coreTitle in titles)
                                                    {
                                                        // Titles of 11 characters or fewer are skipped,
                                                        // since the last 11 characters are cut off before
                                                        // the comparison.
                                                        if (coreTitle != null && coreTitle.Length > 11)
                                                        {
                                                            // A title made of a machine name followed by an
                                                            // 11-character suffix leaves exactly that name,
                                                            // which must equal MachineName exactly, case
                                                            // included, for a match.
                                                            string coreTitleremovedsuffix = coreTitle.Substring(0, coreTitle.Length - 11);
                                                            if (!string.IsNullOrEmpty(coreTitleremovedsuffix)
                                                                && !string.IsNullOrEmpty(oldHeldItem.MachineName)
                                                                && coreTitleremovedsuffix == oldHeldItem.MachineName)
                                                            {
                                                                // On a match the connect, key and file transfer
                                                                // buttons are hidden and the method returns from
                                                                // inside the lock, so no new connection starts and
                                                                // ConnectButtonEnable is not set back to true.
                                                                oldHeldItem.ShowConnectButton = Visibility.Collapsed;
                                                                oldHeldItem.ShowKeyButton = Visibility.Collapsed;
                                                                oldHeldItem.ShowFTButton = Visibility.Collapsed;
                                                                string UserName5 = ini.Read("Username", "DesktopIconClick");
                                                                return;
                                                            }
                                                        }
                                                    }
                                                }
                                            }


                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("Exception @ checking if same coreviewer running: " + ex.ToString());
                                        }
                                    }
                                    #endregion

                                    // A Flag5 of "10" shows the connection denied message with the
                                    // maximum connections text and stops before any settings are
                                    // written.
                                    if (oldHeldItem.Flag5 == "10")
                                    {
                                        string caption10 = ObriTo.Properties.strings.Strings_ConnectionDenied;
                                        string msg10 = ObriTo.Properties.strings.Strings_MaxConnReached;
                                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, msg10, 1, caption10, 0, false, false);
                                        return;
                                    }

                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Connect click Flag5 value [" + oldHeldItem.Flag5 + "]");
                                        // The row is collapsed to a height of 36 with the key and
                                        // error parts hidden before the connect starts.
                                        oldHeldItem.ShowKeyButton = Visibility.Collapsed;
                                        oldHeldItem.ShowErrorHostKey = Visibility.Collapsed;
                                        oldHeldItem.GridHeight = 36;
                                        oldHeldItem.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);


                                        #region UI
                                        oldHeldItem.ContextMenuArrowButton = Visibility.Collapsed;
                                        #endregion 

                                        // BlockMessage "1" skips the whole connect and shows the
                                        // suspended account message on the row instead.
                                        if (oldHeldItem.BlockMessage != "1")
                                        {
                                            #region custome_t
                                            try
                                            {
                                                // The audio device check runs on a separate STA
                                                // thread and is not awaited, so the connect
                                                // continues while it runs.
                                                Thread parentThread1 = new Thread(new ThreadStart(CheckForAudioDevice));
                                                parentThread1.SetApartmentState(ApartmentState.STA);
                                                parentThread1.Start();
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception while checking CheckForAudioDevice - ConnectButtonClick [" + ex.ToString() + "]");

                                            }
                                            #endregion

                                            RPCSuiteLog.WriteLogFile("Going to connect machine [" + oldHeldItem.MachineName + "]");
                                            // Settings for this connection are written into the
                                            // ini section named by MachineID, so each host keeps
                                            // its own values.
                                            ini.Write("Flag8", oldHeldItem.Flag8, oldHeldItem.MachineID);
                                            try
                                            {
                                                // An empty Flag12 resets every deployment key for
                                                // the machine to empty and sets FTAllowed to "1".
                                                if (!string.IsNullOrEmpty(oldHeldItem.Flag12))
                                                {
                                                    // Deserialization comes before the raw Flag12 write,
                                                    // so malformed JSON throws here, is logged below,
                                                    // and leaves every key for this machine unchanged.
                                                    Flag12Root fR = JsonConvert.DeserializeObject<Flag12Root>(oldHeldItem.Flag12);
                                                    ini.Write("Flag12", oldHeldItem.Flag12, oldHeldItem.MachineID);
                                                    // A null result, as from a JSON null literal, stores
                                                    // only the raw Flag12 and leaves the other keys with
                                                    // whatever values they had before.
                                                    if (fR != null)
                                                    {
                                                        if (!string.IsNullOrEmpty(fR.bhs))
                                                        {
                                                            // The bhs value is written under two keys,
                                                            // bhs_deploy_insession and bhs_deployment, and both
                                                            // are emptied when it is missing.
                                                            ini.Write("bhs_deploy_insession", fR.bhs, oldHeldItem.MachineID);
                                                            ini.Write("bhs_deployment", fR.bhs, oldHeldItem.MachineID);
                                                        }
                                                        else
                                                        {
                                                            ini.Write("bhs_deploy_insession", "", oldHeldItem.MachineID);
                                                            ini.Write("bhs_deployment", "", oldHeldItem.MachineID);
                                                        }
                                                        if (!string.IsNullOrEmpty(fR.rs))
                                                        {
                                                            ini.Write("rs_deployment", fR.rs, oldHeldItem.MachineID);
                                                        }
                                                        else
                                                        {
                                                            ini.Write("rs_deployment", "", oldHeldItem.MachineID);
                                                        }
                                                        // A missing ft value sets file_transfer and
                                                        // FTAllowed to "1"; a present value is stored as
                                                        // given in file_transfer.
                                                        if (!string.IsNullOrEmpty(fR.ft))
                                                        {
                                                            ini.Write("file_transfer", fR.ft, oldHeldItem.MachineID);
                                                            // Only "2" sets FTAllowed to "0", and "0", "1" or
                                                            // "3" set it to "1"; any other ft value leaves
                                                            // FTAllowed as it was stored before.
                                                            if (fR.ft == "2")
                                                                ini.Write("FTAllowed", "0", oldHeldItem.MachineID);
                                                            else if (fR.ft == "0" || fR.ft == "1" || fR.ft == "3")
                                                                ini.Write("FTAllowed", "1", oldHeldItem.MachineID);
                                                        }
                                                        else
                                                        {
                                                            ini.Write("file_transfer", "1", oldHeldItem.MachineID);
                                                            ini.Write("FTAllowed", "1", oldHeldItem.MachineID);
                                                        }
                                                        if (!string.IsNullOrEmpty(fR.ls))
                                                        {
                                                            ini.Write("ls_deployment", fR.ls, oldHeldItem.MachineID);
                                                        }
                                                        else
                                                        {
                                                            ini.Write("ls_deployment", "", oldHeldItem.MachineID);
                                                        }
                                                        if (!string.IsNullOrEmpty(fR.bri))
                                                        {
                                                            ini.Write("bri_deployment", fR.bri, oldHeldItem.MachineID);
                                                        }
                                                        else
                                                        {
                                                            ini.Write("bri_deployment", "", oldHeldItem.MachineID);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    ini.Write("bhs_deploy_insession", "", oldHeldItem.MachineID);
                                                    ini.Write("bhs_deployment", "", oldHeldItem.MachineID);
                                                    ini.Write("rs_deployment", "", oldHeldItem.MachineID);
                                                    ini.Write("file_transfer", "", oldHeldItem.MachineID);
                                                    ini.Write("ls_deployment", "", oldHeldItem.MachineID);
                                                    ini.Write("bri_deployment", "", oldHeldItem.MachineID);
                                                    ini.Write("FTAllowed", "1", oldHeldItem.MachineID);
                                                }
                                            }
                                            catch (Exception Ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("E @ Fiag12 parsing [" + Ex.ToString() + "][" + oldHeldItem.Flag12 + "]");
                                            }
                                            #region Recording
                                            // This is the same recording check as in the classic
                                            // click handler, run here for calls that reach the
                                            // classic connect path.
                                            try
                                            {
                                                IniFile ini1 = new IniFile("RPCSettings.ini");
                                                string sUsername = ini1.Read("Username", "DesktopIconClick");
                                                string reccordingAutomaticallyStatus = ini1.Read("RecordingAutomatically", sUsername);
                                                string sRecordinglimit = ini1.Read("RecordingLimit", sUsername);
                                                RPCSuiteLog.WriteLogFile("RecordingAutomatically [" + reccordingAutomaticallyStatus.ToString() + "][ RecordingLmt [" + sRecordinglimit.ToString() + "]");

                                                // RecordingLimit validation will be handled in the perf
                                                if (reccordingAutomaticallyStatus == "1" && sRecordinglimit != "0")
                                                {
                                                    Thread parentThread = new Thread(new ThreadStart(CheckRecordingSpaceLimit));
                                                    parentThread.SetApartmentState(ApartmentState.STA);
                                                    parentThread.Start();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("E @  CheckRecordingSpaceLimit - CB-Click" + ex.ToString());
                                            }
                                            #endregion

                                            // ConnectFunction is called before the HostOSDetails,
                                            // flag5, FTHostIPAddress and hostpublicIP writes below
                                            // and before the key and OS credentials are cleared,
                                            // so those steps happen only after it returns.
                                            ConnectFunction(oldHeldItem);
                                            // IsSpecialCharacter sets UnicodeHost by reference,
                                            // and the same variable is then passed by reference to
                                            // every ConvertToBase64 call below.
                                            bool UnicodeHost = false;
                                            // For an empty or "0" Flag5 the section name depends
                                            // on the machine name: names that IsSpecialCharacter
                                            // flags are stored under their Base64 form, other
                                            // names under the plain name.
                                            if (string.IsNullOrEmpty(oldHeldItem.Flag5) || oldHeldItem.Flag5 == "0")
                                            {
                                                if (oldHeldItem.MachineOS == Constants.WindowsOS)
                                                {
                                                    // On Windows hosts, flag5 and a UnicodeHD marker of
                                                    // "1" or "0" are written as well, recording which
                                                    // form of section name was used.
                                                    if (Utilities.IsSpecialCharacter(oldHeldItem.MachineName, ref UnicodeHost))
                                                    {
                                                        ini.Write("HostOSDetails", oldHeldItem.HostOSDetail, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));
                                                        ini.Write("flag5", oldHeldItem.Flag5, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));
                                                        ini.Write("UnicodeHD", "1", Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));

                                                    }
                                                    else
                                                    {
                                                        ini.Write("HostOSDetails", oldHeldItem.HostOSDetail, oldHeldItem.MachineName);
                                                        ini.Write("flag5", oldHeldItem.Flag5, oldHeldItem.MachineName);
                                                        ini.Write("UnicodeHD", "0", oldHeldItem.MachineName);

                                                    }

                                                }
                                                else
                                                {

                                                    // Non-Windows hosts get only HostOSDetails, and only
                                                    // when the name needs the Base64 section; plain
                                                    // names write nothing in this branch.
                                                    if (Utilities.IsSpecialCharacter(oldHeldItem.MachineName, ref UnicodeHost))
                                                    {
                                                        ini.Write("HostOSDetails", oldHeldItem.HostOSDetail, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));
                                                    }
                                                }
                                            }
                                            else if (oldHeldItem.Flag5 == "1")
                                            {
                                                // A Flag5 of "1" always uses the Base64 section,
                                                // whatever characters the name has.
                                                ini.Write("HostOSDetails", oldHeldItem.HostOSDetail, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));
                                                ini.Write("flag5", oldHeldItem.Flag5, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));

                                            }
                                            // Whatever Flag5 is, HostOSDetails and flag5 are also
                                            // written under the MachineID section, so later reads
                                            // by machine id see them.
                                            ini.Write("HostOSDetails", oldHeldItem.HostOSDetail, oldHeldItem.MachineID);
                                            ini.Write("flag5", oldHeldItem.Flag5, oldHeldItem.MachineID);

                                            ini.Write("FTHostIPAddress", oldHeldItem.HostIPAddress, oldHeldItem.MachineID);

                                            #region Writing host public ip
                                            try
                                            {
                                                if (!string.IsNullOrEmpty(oldHeldItem.HostPublicIP))
                                                {
                                                    // Only the part before the first colon is kept, so a
                                                    // value of the form address:port stores just the
                                                    // address.
                                                    var hostPublicIP = oldHeldItem.HostPublicIP.Split(':')[0];
                                                    // The public address is written under the Base64
                                                    // form of the machine name even when the name has no
                                                    // special characters, and under MachineID as well.
                                                    ini.Write("hostpublicIP", hostPublicIP, Utilities.ConvertToBase64(oldHeldItem.MachineName, ref UnicodeHost));
                                                    ini.Write("hostpublicIP", hostPublicIP, oldHeldItem.MachineID);
                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("Host public ip empty");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ hostgetting public ip [" + ex.ToString() + "]");
                                            }
                                            #endregion

                                            RPCSuiteLog.WriteLogFile("Going to connect machine IP[" + oldHeldItem.HostIPAddress + "]");
                                            // RememberKey and SaveWinCred decide whether the key
                                            // and the Windows user and password stay on the row
                                            // after the connect; any value other than "1" clears
                                            // them.
                                            if (ini.Read("RememberKey", "Advanced Settings") != "1")
                                            {
                                                oldHeldItem.HostKey = "";
                                            }
                                            if (ini.Read("SaveWinCred", "Advanced Settings") != "1")
                                            {
                                                oldHeldItem.HostOSUser = "";
                                                oldHeldItem.HostOSPass = "";
                                            }


                                            try
                                            {

                                                // Newly discovered hosts are not yet in the heartbeat list of online machines and would appear offline
                                                // even after the coreviewer has connected to them, so the time at which the user clicked
                                                // the connect button is written here and the host is shown online in the first heartbeat record.
                                                IniFile ini1 = new IniFile("RPCSettings.ini");
                                                // The parts are not zero-padded, so with a
                                                // four-digit year the stored time is between 9 and
                                                // 14 digits long.
                                                string[] NowDateTimeInString = new string[]
                                                   {
                                            DateTime.Now.Year.ToString() , DateTime.Now.Month.ToString(),DateTime.Now.Day.ToString(),DateTime.Now.Hour.ToString(),DateTime.Now.Minute.ToString(),DateTime.Now.Second.ToString()
                                                   };
                                                string NowDateTime = String.Concat(NowDateTimeInString);
                                                string sUsername = ini1.Read("Username", "DesktopIconClick");
                                                // The click time goes under the current username's
                                                // section in RPCSettings.ini.
                                                ini1.Write("ConnectButtonClickTime", NowDateTime, sUsername);
                                            }

                                            catch (Exception)
                                            {
                                            }
                                        }

                                        else
                                        {
                                            oldHeldItem.ShowErrorHostKey = Visibility.Visible;
                                            oldHeldItem.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
                                        }
                                    }
                                }
                                // The cursor is reset only on the branch where the account status
                                // is not "S".
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }
                            else if (!bPopupOpned)
                            {
                                // The main window is dimmed to 0.3 opacity while the modal upgrade
                                // dialog is open and restored to full opacity after it closes.
                                UpgradeBox upgradeBox = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                                this.Opacity = 0.3;
                                upgradeBox.ShowDialog();
                                upgradeBox.Opacity = 1;
                                this.Opacity = 1;
                            }
                        }

                        // This line runs only when the lock block finishes without an earlier
                        // return, so the button is enabled again after a classic connect attempt,
                        // a suspended message or the upgrade dialog.
                        try
                        {
                            oldHeldItem.ConnectButtonEnable = true;
                        }
                        catch (Exception)
                        {
                        }
                        // Returning here keeps the code from also reaching the upgrade dialog at
                        // the end, which belongs to the expired or "S" account case.
                        return;
                    }
                }

                // Reached when AccountStatus is "S" or FreeTrailDays is "0", and the dialog is
                // skipped while bPopupOpned is set.
                if (!bPopupOpned)
                {
                    UpgradeBox upgradeBox = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    this.Opacity = 0.3;
                    upgradeBox.ShowDialog();
                    upgradeBox.Opacity = 1;
                    this.Opacity = 1;
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("E @ ConnectButtonClick1: " + e.ToString());
            }
        }

        /// <summary>
        /// Shows the host key prompt for one host and returns a four-slot array: key, Windows user,
        /// Windows password, and "true" or "false" for whether the dialog was accepted. On cancel
        /// exit is set to true and the first three slots stay null; if the dialog cannot be
        /// created, slot 3 stays null as well because it is set only afterwards.
        /// </summary>
        public string[] EnterHostKey(string HostDesc, string error, ref bool exit, string showPKUI, int hostOS1, string HostMacid)
        {
            exit = false;
            string[] NewHostKey = new string[4];
            try
            {
                string hostOS = hostOS1.ToString();
                // The numeric host OS is turned into its decimal string before it is passed to the
                // prompt.
                PromptForHostKey keyBox = new PromptForHostKey(HostDesc, error, showPKUI, hostOS, HostMacid, this);

                if (this == null)
                    keyBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                else if (this.WindowState == WindowState.Minimized)
                {
                    // When the main window is minimized the prompt is centered on the screen
                    // instead of on the owner, though it still has the window as its owner.
                    keyBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    keyBox.Owner = this;
                    this.Opacity = 0.3;
                }
                else
                {
                    keyBox.Owner = this;
                    keyBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                }

                // Hiding the prompt from the taskbar leaves the owner window as the only taskbar
                // entry while the prompt is open.
                keyBox.ShowInTaskbar = false;
                NewHostKey[3] = "false";
                // ShowDialog blocks until the prompt closes; only a true result copies the entered
                // values.
                if (keyBox.ShowDialog() == true)
                {
                    NewHostKey[0] = keyBox.NewHostKey;
                    NewHostKey[1] = keyBox.NewWinUser;
                    NewHostKey[2] = keyBox.NewWinPass;
                    NewHostKey[3] = "true";
                }
                else
                {
                    exit = true;
                    this.Opacity = 1;
                }
                Mouse.OverrideCursor = Cursors.Arrow;
                if (this != null)
                    this.Opacity = 1;
            }
            catch (Exception ex)
            {
                // Errors are logged and the window's opacity is restored, so the dimming applied
                // above does not stay after a failure.
                RPCSuiteLog.WriteLogFile("Ex @ EHK [" + ex.ToString() + "]");
                this.Opacity = 1;
            }
            return NewHostKey;
        }

        /// <summary>
        /// Shows the personal key dialog and returns the entered key, or an empty string with exit
        /// set to true when it is cancelled. Unlike EnterHostKey it has no try block, so exceptions
        /// from the dialog go to the caller.
        /// </summary>
        public String ChangePersonalKey(Window parent, String HostDesc, int type, ref Boolean exit)
        {
            exit = false;
            String personalKey = string.Empty;
            PersonalKey keyBox = new PersonalKey(type, HostDesc);
            // A null parent still gets assigned as Owner, which leaves the dialog without an
            // owner, centered on the screen; in every branch this window, not the parent, is
            // dimmed.
            if (parent == null)
            {
                keyBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                keyBox.Owner = parent;
                this.Opacity = 0.3;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                keyBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                keyBox.Owner = parent;
                this.Opacity = 0.3;
            }
            else
            {
                keyBox.Owner = parent;
                keyBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Opacity = 0.3;
            }

            if (keyBox.ShowDialog() == true)
            {
                personalKey = keyBox.NewHostKey;
            }
            else
                exit = true;
            // Opacity and the cursor are restored after the dialog whatever its result.
            Mouse.OverrideCursor = Cursors.Arrow;
            if (this != null)
                this.Opacity = 1;
            return personalKey;
        }



        /// <summary>
        /// Verify if user has stored credentials for a particular machine
        /// </summary>
        private void VerifyStoredCred(GroupListDataModel heldItem)
        {
            // Fills HostKey, HostOSUser and HostOSPass on the row from stored host descriptions,
            // matching entries by the machine name in lower case.
            if (heldItem != null)
            {
                string VerifyMachineName = heldItem.MachineName;
                if (!string.IsNullOrEmpty(VerifyMachineName))
                {
                    VerifyMachineName = VerifyMachineName.ToLower();
                }

                // Keys are lower-cased after null keys are dropped, so ToDictionary throws
                // ArgumentException if two stored keys differ only by case.
                Dictionary<string, string> HostKeys = new Dictionary<string, string>();
                ObriTo.Common.CommonUtilityFunctions.ReadHostDescriptionsXML(out HostKeys);
                HostKeys = HostKeys.Where(entry => entry.Key != null).ToDictionary(entry => entry.Key.ToLower(), entry => entry.Value);

                // RememberKey is set to "0" on every call with a row, before the entry count is
                // checked, and ConnectButtonClick clears HostKey whenever RememberKey is not "1".
                ini.Write("RememberKey", "0", "Advanced Settings");
                // With no stored entries all three values are cleared and the method returns, so
                // the later count checks are always true when reached.
                if (HostKeys.Count == 0)
                {
                    heldItem.HostKey = string.Empty;
                    heldItem.HostOSUser = string.Empty;
                    heldItem.HostOSPass = string.Empty;
                    return;
                }

                // HostKey is cleared first and then filled only when an entry exists; a null
                // MachineName with stored entries makes TryGetValue throw ArgumentNullException
                // here.
                if (heldItem.AllowPasswordChange == "1" || App.IsUser)
                {
                    string newKeyTemp = string.Empty;
                    heldItem.HostKey = string.Empty;
                    if (HostKeys.Count > 0)
                    {
                        HostKeys.TryGetValue(VerifyMachineName, out newKeyTemp);
                        if (!string.IsNullOrEmpty(newKeyTemp))
                        {
                            heldItem.HostKey = newKeyTemp;
                        }
                    }
                }
                if (heldItem.AllowWindowsLogin == "1")
                {
                    string newKeyTemp = string.Empty;
                    string osPassTemp = string.Empty;
                    // The OS credentials use the lower-cased name followed by a suffix, for
                    // example "HostA" gives "hostaosuser" and "hostaospass".
                    string osUserEntry = VerifyMachineName + "osuser";
                    string osPassEntry = VerifyMachineName + "ospass";
                    if (HostKeys.Count > 0)
                    {

                        // A missing user or password entry keeps whatever value the row already
                        // had instead of clearing it.
                        HostKeys.TryGetValue(osUserEntry, out newKeyTemp);
                        if (!string.IsNullOrEmpty(newKeyTemp))
                        {
                            heldItem.HostOSUser = newKeyTemp;
                        }
                        HostKeys.TryGetValue(osPassEntry, out osPassTemp);
                        if (!string.IsNullOrEmpty(osPassTemp))
                        {
                            heldItem.HostOSPass = osPassTemp;
                        }
                    }
                }
                // Rows that do not allow Windows login always end up with empty OS credentials.
                if (heldItem.AllowWindowsLogin != "1")
                {
                    heldItem.HostOSUser = string.Empty;
                    heldItem.HostOSPass = string.Empty;
                }
            }
        }

        /// <summary>
        /// Decrypts a personal key with CryptLib, using the SeaPerformance value from General
        /// Settings as the second argument after Base64 and ASCII decoding. An empty input returns
        /// an empty string without reading the file.
        /// </summary>
        public string AESDecrypted(string personalKey)
        {
            string perfPrskey = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(personalKey))
                {
                    CryptLib aesencr = new CryptLib();
                    // This local IniFile hides the class's ini field for the rest of the method.
                    IniFile ini = new IniFile("RPCSettings.ini");
                    byte[] data = Convert.FromBase64String(ini.Read("SeaPerformance", "General Settings"));
                    string decodedText = System.Text.Encoding.ASCII.GetString(data);
                    // PKdecrypt gets an empty third argument, and its result is returned directly.
                    perfPrskey = aesencr.PKdecrypt(personalKey, decodedText, string.Empty);
                    return perfPrskey;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AESDecrypted [" + ex.ToString() + "]");
            }
            // Reached for empty input or after a logged failure such as invalid Base64, in both
            // cases returning an empty string.
            return perfPrskey;
        }

        #endregion MainWindow Connect CLicks
    }
}
