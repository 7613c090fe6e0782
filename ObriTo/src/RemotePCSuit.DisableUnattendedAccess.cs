/*
 * Turns off unattended remote access on this machine and returns the window to a disconnected
 * state. DisableUnAttendedAccess picks one of three paths from two flags and can hand off to a
 * matching disable method, two of which are defined here. Both of those methods write the shared
 * ini and ConfigIni settings and clear the wake-on-LAN detail. They signal machine-wide named
 * events and abort and restart the background listener threads held in this class's fields. They
 * then mark the host status as disconnected, send a disabled alert and finish a codec settings
 * update on a separate STA thread.
 */
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Entry point for disabling. OverRide_AlwayaON_Disable takes precedence over
        /// Logout_AlwaysON_Disable, and the last branch handles neither flag being set. On each
        /// path the matching disable method is called here only when suppressMessage is true.
        /// Otherwise the message box is shown, receiving suppressMessage and refresh, and this
        /// method does nothing more itself.
        /// </summary>
        private void DisableUnAttendedAccess(bool suppressMessage = false, bool refresh = true)
        {
            // The override branch uses the message box variant that takes a note argument, and it
            // leaves UpperGrid's visibility as it is.
            if (OverRide_AlwayaON_Disable)
            {
                // Short-circuit: with suppressMessage true no box is shown and the condition holds
                // at once.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBoxWithNote(this, strings.String_ThisComputerIsCurrentlyConfiguredForAlwaysOnRemoteAccessMessage, "1", (int)ENUM_BTNS.BTNS_YESNO, strings.String_TonfOutError, (int)ENUM_ICON.ICON_WARNING, suppressMessage, refresh))
                {
                    // The prompt's answer is not acted on here; only the suppressed path reaches
                    // the disable call.
                    if (suppressMessage)
                    {
                        OverRide_AlwayaON_Disable_Method(suppressMessage, refresh);
                    }
                }
            }
            else if (Logout_AlwaysON_Disable)
            {
                // PreferenceGrid counts as shown when it is Visible or Hidden, and UpperGrid is
                // then collapsed. Only a collapsed PreferenceGrid brings UpperGrid back.
                if (PreferenceGrid.Visibility != Visibility.Collapsed)
                {
                    UpperGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    UpperGrid.Visibility = Visibility.Visible;
                }
                // The logout branch asks with a question icon, and the plain branch below uses an
                // error icon. Both use yes/no buttons and the same title string.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBox(this, strings.String_LoggingOutFromYourAccountWillDisableAlwaysOnRemoteAccessOnThisMachineMessage, (int)ENUM_BTNS.BTNS_YESNO, strings.String_TonfOutError, (int)ENUM_ICON.ICON_QUESTION, suppressMessage, refresh))
                {
                    if (suppressMessage)
                    {
                        Logout_AlwaysON_Disable_Method(suppressMessage, refresh);
                    }
                }
            }
            else
            {
                // Same UpperGrid toggle as the logout branch, so the two grids are never shown
                // together when the prompt appears.
                if (PreferenceGrid.Visibility != Visibility.Collapsed)
                {
                    UpperGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    UpperGrid.Visibility = Visibility.Visible;
                }
                // With suppressMessage true the box is skipped and AlwaysON_Disable_Method runs
                // straight away.
                if (suppressMessage || CommonUtilityFunctions.ShowMsgBox(this, strings.String_AreYouError, (int)ENUM_BTNS.BTNS_YESNO, strings.String_TonfOutError, (int)ENUM_ICON.ICON_ERROR, suppressMessage, refresh))
                {
                    if (suppressMessage)
                    {
                        AlwaysON_Disable_Method(suppressMessage, refresh);
                    }
                }
            }
        }

        /// <summary>
        /// Full disable for the plain case. It resets remember-me if it was forced, clears the
        /// wake-on-LAN detail and marks the service as stopped with type "0". It then restarts
        /// every listener thread, resets or clears the access key depending on App.IsUser, and
        /// updates the status UI and tray. Later steps still run after an exception inside the
        /// large try block, because it is caught and only its message is logged.
        /// </summary>
        public void AlwaysON_Disable_Method(bool suppressMessage, bool refresh)
        {
            RPCSuiteLog.WriteLogFile("Disable started");
            // Called before any setting is changed, so the free-trial grid appears even if a later
            // step fails.
            ShowFreeTrialGrid();

            // Remember-me is switched off only when ForceFullRM was "1". ForceFullRM is reset too,
            // so a second call skips this block. Both checkboxes are unticked so the UI matches
            // the stored "0".
            if (ini.Read("ForceFullRM", "General Settings") == "1")
            {
                ini.Write("RememberMe", "0", "General Settings");

                ini.Write("ForceFullRM", "0", "General Settings");

                Remember_CheckBox.IsChecked = false;

                SSORemember_CheckBox.IsChecked = false;
            }

            // JSON payload that reports an empty wol value in a HOST_DETAILS_UPDATE message.
            string wol = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
            // The payload goes under the key "WOL Updated" in a section named by the Username
            // value from DesktopIconClick, so each user name has its own entry.
            ini.Write("WOL Updated", wol, ini.Read("Username", "DesktopIconClick"));
            try
            {
                // A name with the Global\ prefix lives in the machine-wide kernel namespace, so
                // waiters in other sessions can see it. Setting this manual-reset event wakes
                // every waiter until it is reset. A failure, such as lacking rights to the global
                // namespace, is only logged.
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                waitHandle.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ RPCWolUpdate [" + ex.ToString() + "]");
            }
            RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
            // Stretch back down if was opened
            OnlineGridExpanded = false;
            // Mouse.OverrideCursor applies to the whole WPF application, and this method does not
            // restore it.
            Mouse.OverrideCursor = Cursors.Wait;
            RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage.ToString());
            ShowSelfOfflineMachineQuickly();

            // ServiceStarted "0" together with ServiceType "0" records the stopped, unconfigured
            // state in General Settings.
            ini.Write("ServiceStarted", "0", "General Settings");

            ini.Write("ServiceType", "0", "General Settings");

            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 7");
            // Each listener below follows one pattern: abort the old thread if it is still alive,
            // then start a new STA thread on the same handler. Calling this twice therefore leaves
            // one thread per field, not two.
            if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
            {
                AutoRefreshThread.Abort();
            }

            // Sets the setup prompt back to the configure-now text.
            SetupUAccessContent = strings.String_ConfigureNow;
            try
            {
                // The tray icon and balloon may never have been created, hence the null checks.
                // BallonPopUp is set to null after closing so a later disable does not close it
                // twice.
                if (notifyIcon != null)
                {
                    notifyIcon.UpdateNotifyIcon(0);
                }
                if (BallonPopUp != null)
                {
                    BallonPopUp.Close();
                    BallonPopUp = null;
                }

                if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                {
                    RemoveHostReceiveEventthread.Abort();
                }
                RemoveHostReceiveEventthread = new Thread(new ThreadStart(RemoveHostReceiveEvent));
                RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RemoveHostReceiveEventthread.Start();

                if (RemoveHostFromViewerEventthread != null && RemoveHostFromViewerEventthread.IsAlive)
                {
                    RemoveHostFromViewerEventthread.Abort();
                }
                RemoveHostFromViewerEventthread = new Thread(new ThreadStart(MachineRemovedFromViewerReceiveEvent));
                RemoveHostFromViewerEventthread.SetApartmentState(ApartmentState.STA);
                RemoveHostFromViewerEventthread.Start();

                if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
                {
                    RenameEmailEventthread.Abort();
                }
                RenameEmailEventthread = new Thread(new ThreadStart(RenameMailEvent));
                RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
                RenameEmailEventthread.Start();

                if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
                {
                    RemoveEmailEventthread.Abort();
                }
                RemoveEmailEventthread = new Thread(new ThreadStart(RemoveMailEvent));
                RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
                RemoveEmailEventthread.Start();

                // The personal-key change listener is restarted only for super admins. For other
                // users any existing thread in that field is left as it is.
                if (App.IsSuperAdmin)
                {
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                    {
                        ChangePersonalKeyEventThread.Abort();
                    }
                    ChangePersonalKeyEventThread = new Thread(new ThreadStart(WaitForPersonalKeyChangeEvent));
                    ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                    ChangePersonalKeyEventThread.Start();
                }



                if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                {
                    EndSessionReceiveEventthread.Abort();
                }
                EndSessionReceiveEventthread = new Thread(new ThreadStart(EndSessionReceiveEvent));
                EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                EndSessionReceiveEventthread.Start();

                if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                {
                    RenameReceiveEventthread.Abort();
                }
                RenameReceiveEventthread = new Thread(new ThreadStart(RenameHostReceiveEvent));
                RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                RenameReceiveEventthread.Start();

                if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                {
                    RemoveBackupAgentEventthread.Abort();
                }
                RemoveBackupAgentEventthread = new Thread(new ThreadStart(RemoveBackupAgentReceiveEvent));
                RemoveBackupAgentEventthread.SetApartmentState(ApartmentState.STA);
                RemoveBackupAgentEventthread.Start();

                // Group add, delete and rename listeners and the key reset below apply only when
                // App.IsUser is false. For users the else branch clears the access password
                // instead.
                if (!App.IsUser)
                {
                    if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                    {
                        DeleteGroupEventThread.Abort();
                    }
                    DeleteGroupEventThread = new Thread(new ThreadStart(DeleteGroupBroadcastEvent));
                    DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                    DeleteGroupEventThread.Start();

                    if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                    {
                        AddGroupEventThread.Abort();
                    }
                    AddGroupEventThread = new Thread(new ThreadStart(AddGroupBroadcastEvent));
                    AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                    AddGroupEventThread.Start();
                    if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                    {
                        RenameGroupEventThread.Abort();
                    }
                    RenameGroupEventThread = new Thread(new ThreadStart(RenameGroupBroadcastEvent));
                    RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                    RenameGroupEventThread.Start();


                    // HostPT is stored in a section named after the RegSettings user name, so the
                    // lookup has two steps.
                    string username = ini.Read("Username", "RegSettings");
                    string hostpt = ini.Read("HostPT", username);

                    // The key is the first four characters of HostPT. A value shorter than four
                    // characters leaves the key as it is, so the listeners and UI updates after
                    // this point still run.
                    if (hostpt != null && hostpt.Length >= 4)
                    {
                        string isdefaultkey = "0";
                        string key = hostpt.Substring(0, 4);
                        isdefaultkey = "1";
                        // IsDefaultkey is written as "1", marking the derived key as the default
                        // one.
                        ini.Write("IsDefaultkey", isdefaultkey, "RegSettings");

                        string encWithAES = string.Empty;
                        // The four-character key is stored encrypted, with the same ciphertext
                        // written to both ini and ConfigIni so they agree. For example, a HostPT
                        // of "abcdefgh" gives the key "abcd".
                        encWithAES = RPCRegitryAPIs.AesHostKeyEncrypt(key);
                        ini.Write("Access Password", encWithAES, "RegSettings");
                        ConfigIni.Write("Access Password", encWithAES, "RegSettings");
                        // When App.ProductName equals the literal checked here, the codec JSON
                        // personal key is also emptied and personal-key authentication is turned
                        // off.
                        if (App.ProductName == "RemotePC")
                        {
                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        }
                        try
                        {
                            // Signals the global change-key event after the new key is stored, so
                            // waiters read the updated value. A failure is only logged.
                            EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                            eventWaitHandle.Set();
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile(" E @ RPCChangeSelfPKey [" + ex.ToString() + "]");
                        }
                    }
                }
                else
                {
                    // For users, the access password is emptied in both stores, not derived from
                    // HostPT.
                    ini.Write("Access Password", string.Empty, "RegSettings");
                    ConfigIni.Write("Access Password", string.Empty, "RegSettings");
                }

                // The host-message and comment listeners are restarted for every kind of account.
                if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                {
                    SendMessageToHostEventthread.Abort();
                }
                SendMessageToHostEventthread = new Thread(new ThreadStart(SendMessageToHostEvent));
                SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                SendMessageToHostEventthread.Start();

                if (CommentsEventThread != null && CommentsEventThread.IsAlive)
                {
                    CommentsEventThread.Abort();
                }
                CommentsEventThread = new Thread(new ThreadStart(WaitForCommentEvent));
                CommentsEventThread.SetApartmentState(ApartmentState.STA);
                CommentsEventThread.Start();
                // Status colour, text and icon are all set to disconnected. This runs on the
                // calling thread because it touches WPF elements.
                RpcHostStatusColor = Red;
                StatusMessageText.Text = strings.String_Disconnected;
                StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
                RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");
                try
                {
                    // The show/hide checkbox is re-enabled. The tray icon is hidden when
                    // MinimizeTray is "1" and shown for any other value, including a missing one.
                    // Errors here are ignored so the rest of the disable continues.
                    ShowHidechkBox.IsEnabled = true;
                    string minimizetray = ini.Read("MinimizeTray", "General Settings");
                    if (notifyIcon != null)
                    {
                        if (minimizetray == "1")
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray  - DUAA1");
                        }
                        else
                        {
                            notifyIcon.ShowNotifyIcon();
                            RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray  - DUAA1");
                        }
                    }
                }
                catch (Exception)
                {
                }
                // The websocket auto-refresh thread is restarted last among the threads, after the
                // status UI is set.
                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                {
                    SuiteWebsocketForRefreshThread.Abort();
                }
                SuiteWebsocketForRefreshThread = new Thread(new ThreadStart(StartNewWesockAutoRefresh));
                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                SuiteWebsocketForRefreshThread.Start();

                // With refresh false, both the XAML refresh and the group host list refresh are
                // skipped.
                if (refresh)
                {
                    GeneralRefreshForXaml(false);
                    GroupHostListView.Items.Refresh();
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in DisableUnAttendedAccess: " + ex.Message);
            }
            // These two visibility changes sit outside the try, so they run even if the block
            // above threw.
            BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;

            InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
            try
            {
                // The host description is read from a separate Unicode ini and trimmed, and
                // non-users are sent a disabled alert with it. Any failure here is swallowed so
                // the final step still runs.
                IniFileForUnicode iniUnicode1 = new IniFileForUnicode("HostDesc.ini");
                string hostDesc = iniUnicode1.ReadUnicodeData("Host Description", "RegSettings").Trim();
                if (!App.IsUser)
                {
                    SendDisabledEmailAlert(hostDesc);
                }
            }
            catch (Exception)
            {
            }
            // UpdateDisableValues runs on its own STA thread, so "Disable End" is logged without
            // waiting for it to finish.
            Thread thread = new Thread(() =>
            {
                UpdateDisableValues();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            RPCSuiteLog.WriteLogFile("Disable End");
        }

        /// <summary>
        /// Disable path used when logging out. It resets remember-me, marks the user as logged out,
        /// resets or clears the access key and clears the wake-on-LAN detail. Unlike the plain
        /// path, it keeps service type "3" alive by rewriting it as "1", and it enables instant
        /// access. Its listener restarts are not inside a try block.
        /// </summary>
        public void Logout_AlwaysON_Disable_Method(bool suppressMessage, bool refresh)
        {
            try
            {
                if (ini.Read("ForceFullRM", "General Settings") == "1")
                {
                    ini.Write("RememberMe", "0", "General Settings");

                    ini.Write("ForceFullRM", "0", "General Settings");

                    Remember_CheckBox.IsChecked = false;


                    SSORemember_CheckBox.IsChecked = false;
                }

                // Login is recorded as "false" under DesktopIconClick, and
                // ShortcutConnectioneventReady is reset to "0".
                ini.Write("Login", "false", "DesktopIconClick");
                ini.Write("ShortcutConnectioneventReady", "0", "General Settings");

                // UpdateValuesInCode is queued on the thread pool and not awaited, so it may run
                // at the same time as the rest of this method.
                Task.Factory.StartNew(UpdateValuesInCode);
                // If reading the description throws, the alert is skipped, but the writes above
                // have already been made.
                IniFileForUnicode iniUnicode2 = new IniFileForUnicode("HostDesc.ini");
                string hostDesc = iniUnicode2.ReadUnicodeData("Host Description", "RegSettings").Trim();
                if (!App.IsUser)
                {
                    SendDisabledEmailAlert(hostDesc);
                }
            }
            catch (Exception)
            {
            }
            // Here the key reset is outside any try block and runs only when HostPT has at least
            // four characters. The key is the first four characters of HostPT.
            if (!App.IsUser)
            {
                // The same two-step HostPT lookup and four-character key as the plain path.
                // IsNullOrEmpty and the length check both protect Substring: a HostPT of "ab" has
                // length 2, which skips the block and leaves the stored key as it is.
                string username = ini.Read("Username", "RegSettings");
                string hostpt = string.Empty;
                hostpt = ini.Read("HostPT", username);

                if (!String.IsNullOrEmpty(hostpt) && hostpt.Length >= 4)
                {
                    string isdefaultkey = "0";
                    string key = hostpt.Substring(0, 4);
                    isdefaultkey = "1";
                    ini.Write("IsDefaultkey", isdefaultkey, "RegSettings");

                    string encWithAES = string.Empty;
                    encWithAES = RPCRegitryAPIs.AesHostKeyEncrypt(key);
                    ini.Write("Access Password", encWithAES, "RegSettings");
                    ConfigIni.Write("Access Password", encWithAES, "RegSettings");
                    if (App.ProductName == "RemotePC")
                    {
                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    }
                    try
                    {
                        // The log tag differs from the plain path's, so the two callers can be
                        // told apart in the log.
                        EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                        eventWaitHandle.Set();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ RPCChangeSelfPKey1 [" + ex.ToString() + "]");
                    }
                }
            }
            else
            {
                // For users, the access password is emptied in both stores.
                ini.Write("Access Password", string.Empty, "RegSettings");
                ConfigIni.Write("Access Password", string.Empty, "RegSettings");
            }
            // Same wake-on-LAN reset as the plain path, with its own log tag on failure.
            string wol = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"\"}}";
            ini.Write("WOL Updated", wol, ini.Read("Username", "DesktopIconClick"));
            try
            {
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWolUpdate");
                waitHandle.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ LADM [" + ex.ToString() + "]");
            }
            RPCSuiteLog.WriteLogFile("WOL Disabled on host disable");
            // Stretch back down if was opened
            OnlineGridExpanded = false;
            Mouse.OverrideCursor = Cursors.Wait;
            RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed: " + suppressMessage.ToString());
            // Only when ServiceType is not "3" is the machine shown offline, ServiceStarted reset
            // and the balloon closed. When it is "3", those steps are skipped and ServiceType is
            // rewritten as "1".
            if (ini.Read("ServiceType", "General Settings").Trim() != "3")
            {
                ShowSelfOfflineMachineQuickly();

                ini.Write("ServiceStarted", "0", "General Settings");
                RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS - supressed, Service Started 2: 0");
                if (BallonPopUp != null)
                {
                    BallonPopUp.Close();
                    BallonPopUp = null;
                }
            }
            else
            {
                ini.Write("ServiceType", "1", "General Settings");

            }
            // Both paths reset the setup prompt, but only this one sets EnableInstantAccess.
            SetupUAccessContent = strings.String_ConfigureNow;
            EnableInstantAccess = true;
            if (notifyIcon != null)
            {
                notifyIcon.UpdateNotifyIcon(0);
            }
            // The refresh listener is restarted only when Login reads "true" and ServiceType is
            // neither "2" nor "3". A ServiceType that was "3" now reads "1" after the write above,
            // so it passes the second test.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("ServiceType", "General Settings").Trim() != "2" && ini.Read("ServiceType", "General Settings").Trim() != "3")
                {
                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                    {
                        SuiteWebsocketForRefreshThread.Abort();
                    }
                    SuiteWebsocketForRefreshThread = new Thread(new ThreadStart(StartNewWesockAutoRefresh));
                    SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                    SuiteWebsocketForRefreshThread.Start();
                }
            }

            // The same abort-and-restart pattern as the plain path. Here the viewer-removal
            // listener is restarted before the host-removal one.
            if (RemoveHostFromViewerEventthread != null && RemoveHostFromViewerEventthread.IsAlive)
            {
                RemoveHostFromViewerEventthread.Abort();
            }
            RemoveHostFromViewerEventthread = new Thread(new ThreadStart(MachineRemovedFromViewerReceiveEvent));
            RemoveHostFromViewerEventthread.SetApartmentState(ApartmentState.STA);
            RemoveHostFromViewerEventthread.Start();

            if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
            {
                RemoveHostReceiveEventthread.Abort();
            }
            RemoveHostReceiveEventthread = new Thread(new ThreadStart(RemoveHostReceiveEvent));
            RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
            RemoveHostReceiveEventthread.Start();

            if (RenameEmailEventthread != null && RenameEmailEventthread.IsAlive)
            {
                RenameEmailEventthread.Abort();
            }
            RenameEmailEventthread = new Thread(new ThreadStart(RenameMailEvent));
            RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
            RenameEmailEventthread.Start();

            if (RemoveEmailEventthread != null && RemoveEmailEventthread.IsAlive)
            {
                RemoveEmailEventthread.Abort();
            }
            RemoveEmailEventthread = new Thread(new ThreadStart(RemoveMailEvent));
            RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
            RemoveEmailEventthread.Start();

            // Personal-key listener for super admins only, and group listeners for non-users only,
            // as in the plain path.
            if (App.IsSuperAdmin)
            {
                if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                {
                    ChangePersonalKeyEventThread.Abort();
                }
                ChangePersonalKeyEventThread = new Thread(new ThreadStart(WaitForPersonalKeyChangeEvent));
                ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                ChangePersonalKeyEventThread.Start();
            }

            if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
            {
                EndSessionReceiveEventthread.Abort();
            }
            EndSessionReceiveEventthread = new Thread(new ThreadStart(EndSessionReceiveEvent));
            EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
            EndSessionReceiveEventthread.Start();

            if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
            {
                RenameReceiveEventthread.Abort();
            }
            RenameReceiveEventthread = new Thread(new ThreadStart(RenameHostReceiveEvent));
            RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
            RenameReceiveEventthread.Start();

            if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
            {
                RemoveBackupAgentEventthread.Abort();
            }
            RemoveBackupAgentEventthread = new Thread(new ThreadStart(RemoveBackupAgentReceiveEvent));
            RemoveBackupAgentEventthread.SetApartmentState(ApartmentState.STA);
            RemoveBackupAgentEventthread.Start();

            if (!App.IsUser)
            {
                if (DeleteGroupEventThread != null && DeleteGroupEventThread.IsAlive)
                {
                    DeleteGroupEventThread.Abort();
                }
                DeleteGroupEventThread = new Thread(new ThreadStart(DeleteGroupBroadcastEvent));
                DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                DeleteGroupEventThread.Start();

                if (AddGroupEventThread != null && AddGroupEventThread.IsAlive)
                {
                    AddGroupEventThread.Abort();
                }
                AddGroupEventThread = new Thread(new ThreadStart(AddGroupBroadcastEvent));
                AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                AddGroupEventThread.Start();

                if (RenameGroupEventThread != null && RenameGroupEventThread.IsAlive)
                {
                    RenameGroupEventThread.Abort();
                }
                RenameGroupEventThread = new Thread(new ThreadStart(RenameGroupBroadcastEvent));
                RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                RenameGroupEventThread.Start();
            }


            // Sets the same disconnected colour, text and icon as the plain path.
            RpcHostStatusColor = Red;
            StatusMessageText.Text = strings.String_Disconnected;
            StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/Disconnected.png", UriKind.Relative));
            RPCSuiteLog.WriteLogFile(" RPCSuite : RemotePC : Disabled");
            try
            {
                ShowHidechkBox.IsEnabled = true;
                string minimizetray = ini.Read("MinimizeTray", "General Settings");
                if (notifyIcon != null)
                {
                    if (minimizetray == "1")
                    {
                        notifyIcon.HideNotifyIcon();
                        RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray - DUAA");
                    }
                    else
                    {
                        notifyIcon.ShowNotifyIcon();
                        RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray - DUAA");
                    }
                }
            }
            catch (Exception)
            {
            }
            // With refresh true, only the XAML refresh runs here. The group host list is not
            // refreshed on this path.
            if (refresh)
            {
                GeneralRefreshForXaml(false);
            }
            // Runs regardless of refresh.
            BlankHostScreenBorder.Visibility = System.Windows.Visibility.Collapsed;

            InstallDisplayDriver.Visibility = System.Windows.Visibility.Hidden;
            // AlwaysOnRPCGrid is widened to span three columns, a layout change made only on the
            // logout path.
            Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
            // The codec update runs on its own STA thread, and this method returns without waiting
            // for it.
            Thread thread = new Thread(() =>
            {
                UpdateDisabledValuesInCodec();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
