/*
 * Closes the window from the tray and also holds several window, timer and system-event handlers.
 * CloseApplication brings the window up and guards against re-entry with App.AppBusy. It picks a
 * confirmation prompt from the "InSession" and "ServiceStarted" values in the ini "General
 * Settings" section. On Yes it resets those flags, stops background threads, closes the host-list
 * socket, clears stored registration for one product name, kills shortcut helper processes, closes
 * the codec connection and ends the process. The Loaded handler builds two help balloon windows,
 * syncs checkboxes and App flags from ini values, and subscribes to session-ending and power-mode
 * system events. The remaining handlers hide balloons, timed panels and the key description, and
 * convert a WPF bitmap to a System.Drawing bitmap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Net.NetworkInformation;
using System.Windows.Interop;
using System.IO.Compression;
using System.ServiceProcess;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using ObriTo.Common;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Closing Event for Tray Close option
        /// <summary>
        /// Handles the tray Close option. There are three exit prompts in the try block and two
        /// more in the catch block. Each Yes answer runs the same teardown and ends in
        /// Environment.Exit(0), so nothing after it in that branch runs. A No answer falls through
        /// to the App.AppBusy release at the end of the block.
        /// </summary>
        private void CloseApplication(object sender, EventArgs args)
        {
            try
            {
                // Closing CSSWindow comes first, and any exception from it is ignored so the rest
                // of the exit flow still runs.
                try {
                    CSSWindow.Close();
                } catch (Exception ex) { }

                // bExitFromTray is set only for the duration of the OpenCalvaBexFromTray call. This
                // tells that handler the window is being surfaced for an exit, so the confirmation
                // dialog below has a visible owner.
                bExitFromTray = true;
                OpenRemotePCFromTray(null, null);
                bExitFromTray = false;

                // Re-entry guard. If App.AppBusy is already set, the call returns without a
                // prompt. Otherwise it claims the flag here, and the No paths release it again
                // further down.
                if (App.AppBusy)
                {
                    return;
                }
                App.AppBusy = true;

                // The ini values are compared as exact strings. A missing value or anything other
                // than "1" moves on to the next check. For example, if InSession and
                // ServiceStarted are both "1", only the String_DoYouError3 prompt is shown.
                if (ini.Read("InSession", "General Settings") == "1")
                {

                    // With MsgButton.YesNo, only a true return, a Yes answer, starts the shutdown.
                    // False leaves this branch, and the guard is released below.
                    if (CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DoYouError3, (int)MsgButton.YesNo, "CalvaBex", 0, false, false))
                    {

                        // These flags are written to "0" before any teardown step. If a later step
                        // throws, the catch block re-reads ServiceStarted, finds "0", and shows
                        // the plain exit question instead of the service prompt.
                        ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile(@"@@@@@@ Stopping Service 10");
                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                        {
                            // The tray icon is hidden before the process ends. The null check
                            // covers a run in which no tray icon was created.
                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Closing Application, so hiding tray - CA");
                            }
                        }

                        // exitFromTray is set before this.Close() at the end of the branch, so
                        // anything that reads it while the window closes sees that the exit came
                        // from the tray.
                        exitFromTray = true;

                        // The instant-access session is closed only when isInstanceActive is set,
                        // and its InstantInSession flag is then cleared. The general InSession
                        // flag is written to "0" afterwards in every case.
                        if (isInstanceActive)
                        {
                            CloseInstantAccessSession(false);
                            ini.Write("InstantInSession", "0", "General Settings");
                        }

                        ini.Write("InSession", "0", "General Settings");

                        // Each worker thread is aborted only when its field is non-null and
                        // IsAlive, so threads that never started or have already finished are
                        // skipped. The event receivers go first, then the refresh, token-check,
                        // ping, rename and backup-agent threads.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                            ChangePersonalKeyEventThread.Abort();
                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                            EndSessionReceiveEventthread.Abort();

                        // Both auto-refresh threads and the websocket refresh thread are stopped
                        // before the host-list socket below is closed.
                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            AutoRefreshThread.Abort();

                        if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                            ViewerAutoRefreshThread.Abort();

                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();

                        if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                            AccessTokenCheckThread.Abort();
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                            SuitePingThread.Abort();

                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                            RenameReceiveEventthread.Abort();

                        if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                            RemoveBackupAgentEventthread.Abort();

                        // The host-list socket is asked to close only while isConnected is true.
                        // The field is nulled either way, so no later step reuses the old
                        // instance.
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected == true)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }

                        // The stored registration is wiped only for the CalvaBex product. The wipe
                        // covers the validity flag, user, broker, token, email, machine id, host
                        // role and personal key, so the next launch needs a fresh registration.
                        if ("CalvaBex" == App.ProductName)
                        {

                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                            CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                            RPCSuiteLog.WriteLogFile("Codec Host Disabled, Registration InValid from Close Application End Session");

                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);

                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        }

                        // The performance registration is invalidated only when RememberMe is
                        // exactly "0". An empty or missing value leaves it valid, which matches
                        // MainScreen_Loaded treating an empty RememberMe as ticked.
                        if (ini.Read("RememberMe", "General Settings") == "0")
                        {
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                        }
                        try
                        {


                            // Every running CalvaBexShortcut helper is killed. A failure on one
                            // process stops the loop and is logged; it does not block the exit.
                            foreach (var activeShortcutProcess in Process.GetProcessesByName("CalvaBexShortcut"))
                            {
                                activeShortcutProcess.Kill();
                            }
                        }
                        catch (Exception exProcess)
                        {
                            RPCSuiteLog.WriteLogFile("E @ CloseApplication while killing shortcut modules [" + exProcess.ToString() + "]");
                        }
                        RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ CloseApplication 1");
                        // The codec connection is closed after the helper processes are killed and
                        // before the window closes.
                        CloseCodecConnection();
                        // App.AppBusy and App.bRestore are cleared before this.Close(), so
                        // handlers that run during closing see an idle, non-restoring state.
                        App.AppBusy = false;

                        App.bRestore = false;

                        this.Close();
                        // Environment.Exit(0) ends the process with exit code 0, whatever other
                        // threads are still running. No code after it in this branch runs.
                        Environment.Exit(0);

                    }

                }
                else if (ini.Read("ServiceStarted", "General Settings") == "1")
                {

                    // This prompt is used when a service is flagged as started but no session is
                    // flagged.
                    if (CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DoYouError1, (int)MsgButton.YesNo, "CalvaBex", 0, false, false))
                    {

                        // This is the same teardown as in the InSession branch, step for step.
                        // Only the log tags differ: "11", "CA2" and "CloseApplication 2". A change
                        // to one copy should be made to all of them.
                        ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile(@"@@@@@@ Stopping Service 11");

                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                        {
                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Closing Application, so hiding tray  - CA2");
                            }
                        }

                        exitFromTray = true;

                        // As in the first branch, the instant-access session and its flag are
                        // cleared before the InSession flag.
                        if (isInstanceActive)
                        {
                            CloseInstantAccessSession(false);
                            ini.Write("InstantInSession", "0", "General Settings");
                        }
                        ini.Write("InSession", "0", "General Settings");

                        // Same abort rule as before: each thread is stopped only if it exists and
                        // is still alive.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();

                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                            ChangePersonalKeyEventThread.Abort();

                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                            EndSessionReceiveEventthread.Abort();

                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            AutoRefreshThread.Abort();

                        if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                            ViewerAutoRefreshThread.Abort();
                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();

                        if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                            AccessTokenCheckThread.Abort();
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                            SuitePingThread.Abort();

                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                            RenameReceiveEventthread.Abort();

                        if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                            RemoveBackupAgentEventthread.Abort();

                        // The socket is closed only when connected, and the field is always
                        // nulled.
                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected == true)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }

                        // Stored registration is cleared only when App.ProductName matches this
                        // literal.
                        if ("CalvaBex" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                            CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                            RPCSuiteLog.WriteLogFile("Codec Host Disabled, Registration InValid from Close Application Disable");

                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);

                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        }

                        // Same RememberMe rule as before: only an exact "0" invalidates the
                        // performance registration.
                        if (ini.Read("RememberMe", "General Settings") == "0")
                        {
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                        }

                        try
                        {

                            // Every running shortcut helper is killed. The first failure ends the
                            // loop and is logged, and the exit goes on.
                            foreach (var activeProcess in Process.GetProcessesByName("CalvaBexShortcut"))
                            {
                                activeProcess.Kill();
                            }
                        }
                        catch (Exception exProcess)
                        {
                            RPCSuiteLog.WriteLogFile("E @ CloseApplication while killing shortcut modules [" + exProcess.ToString() + "]");
                        }
                        RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ CloseApplication 2");
                        // The codec connection is closed, then the flags are cleared, the window
                        // is closed and the process ends.
                        CloseCodecConnection();

                        App.AppBusy = false;
                        App.bRestore = false;
                        this.Close();
                        Environment.Exit(0);
                    }
                }
                else if (CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ExitQuestion, (int)MsgButton.YesNo, "CalvaBex", 0, false, false))
                {
                    // Reached when neither flag is "1" and the user confirms String_ExitQuestion.
                    // This is the same teardown again, tagged "12", "CA3" and "CloseApplication
                    // 3".
                    ini.Write("ShortcutConnectioneventReady", "0", "General Settings");
                    ini.Write("ServiceStarted", "0", "General Settings");
                    ini.Write("ServiceType", "0", "General Settings");
                    RPCSuiteLog.WriteLogFile(@"@@@@@@ Stopping Service 12");

                    RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                    {
                        if (notifyIcon != null)
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Closing Application, so hiding tray CA3");
                        }
                    }

                    exitFromTray = true;

                    // The instant session is cleared here as well, even though InSession was not
                    // "1" on this path.
                    if (isInstanceActive)
                    {
                        CloseInstantAccessSession(false);
                        ini.Write("InstantInSession", "0", "General Settings");
                    }
                    ini.Write("InSession", "0", "General Settings");

                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        ChangePersonalKeyEventThread.Abort();
                    if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        EndSessionReceiveEventthread.Abort();
                    if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                        AutoRefreshThread.Abort();

                    if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                        ViewerAutoRefreshThread.Abort();

                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        SuiteWebsocketForRefreshThread.Abort();

                    if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                        AccessTokenCheckThread.Abort();
                    if (SuitePingThread != null && SuitePingThread.IsAlive)
                        SuitePingThread.Abort();

                    if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        RenameReceiveEventthread.Abort();

                    if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                        RemoveBackupAgentEventthread.Abort();


                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected == true)
                        {
                            webSockForHostList.CloseConnection();
                        }
                        webSockForHostList = null;
                    }

                    if ("CalvaBex" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                        CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                        RPCSuiteLog.WriteLogFile("Codec Host Disabled, Registration InValid from Close Application Exit");

                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);

                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    }

                    // Only an exact "0" for RememberMe invalidates the performance registration.
                    if (ini.Read("RememberMe", "General Settings") == "0")
                    {
                        PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                    }
                    try
                    {

                        foreach (var activeProcess in Process.GetProcessesByName("CalvaBexShortcut"))
                        {
                            activeProcess.Kill();
                        }

                    }
                    catch (Exception exProcess)
                    {
                        RPCSuiteLog.WriteLogFile("E @ CloseApplication while killing shortcut modules [" + exProcess.ToString() + "]");
                    }
                    RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ CloseApplication 3");
                    // The connection is closed just before App.AppBusy is released and the process
                    // exits.
                    CloseCodecConnection();
                    App.AppBusy = false;
                    App.bRestore = false;
                    this.Close();
                    Environment.Exit(0);
                }
                else
                {
                    try
                    {
                        // Reached only when the user declines the plain exit question. If the
                        // configure prompt grid is flagged as visible, it is shown again so the
                        // window returns to that state.
                        if (IsConfigurePromptGridVisible)
                        {
                            ShowConfigurePromptGrid();
                        }
                    }
                    catch (Exception exEx)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ On RaiseEvent [" + exEx.ToString() + "]");
                    }
                }
                // Releases the re-entry guard for every No answer. Yes answers have already exited
                // the process before this line.
                App.AppBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception thrown in the try block lands here, including one thrown partway
                // through a Yes teardown. The guard is released and then claimed again so that the
                // fallback prompt runs under it.
                App.AppBusy = false;


                if (App.AppBusy)
                {
                    return;
                }
                App.AppBusy = true;

                // The fallback checks only ServiceStarted, not InSession. A state flagged as
                // session-only therefore gets the plain exit question here.
                if (ini.Read("ServiceStarted", "General Settings") == "1")
                {

                    if (CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DoYouError1, (int)MsgButton.YesNo, "CalvaBex", 0, false, false))
                    {
                        // Unlike the teardowns in the try block, this one does not write
                        // ShortcutConnectioneventReady. The remaining steps match, tagged "13",
                        // "CA4" and "CloseApplication 4".
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile(@"@@@@@@ Stopping Service 13");

                        RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                        {
                            if (notifyIcon != null)
                            {
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("Closing Application, so hiding tray CA4");
                            }
                        }

                        exitFromTray = true;

                        if (isInstanceActive)
                        {
                            CloseInstantAccessSession(false);
                            ini.Write("InstantInSession", "0", "General Settings");
                        }
                        ini.Write("InSession", "0", "General Settings");

                        // The same abort rule applies: each thread is stopped only when non-null
                        // and alive.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                            RemoveHostReceiveEventthread.Abort();
                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                            ChangePersonalKeyEventThread.Abort();
                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                            EndSessionReceiveEventthread.Abort();
                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                            AutoRefreshThread.Abort();

                        if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                            ViewerAutoRefreshThread.Abort();

                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                            SuiteWebsocketForRefreshThread.Abort();

                        if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                            AccessTokenCheckThread.Abort();
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                            SuitePingThread.Abort();

                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                            RenameReceiveEventthread.Abort();

                        if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                            RemoveBackupAgentEventthread.Abort();

                        if (webSockForHostList != null)
                        {
                            if (webSockForHostList.isConnected == true)
                            {
                                webSockForHostList.CloseConnection();
                            }
                            webSockForHostList = null;
                        }

                        // Stored registration is cleared only for the matching product name, as in
                        // the other branches.
                        if ("CalvaBex" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                            CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                            CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                            RPCSuiteLog.WriteLogFile("Codec Host Disabled, Registration InValid from Close Application Disable Expection");

                            CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);

                            CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        }

                        if (ini.Read("RememberMe", "General Settings") == "0")
                        {
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                        }
                        try
                        {


                            // The helper processes are killed in a guarded loop, and a failure is
                            // logged without blocking the exit.
                            foreach (var activeShortcutProcess in Process.GetProcessesByName("CalvaBexShortcut"))
                            {
                                activeShortcutProcess.Kill();
                            }
                        }
                        catch (Exception exProcess)
                        {
                            RPCSuiteLog.WriteLogFile("E @ CloseApplication while killing shortcut modules [" + exProcess.ToString() + "]");
                        }
                        RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ CloseApplication 4");
                        CloseCodecConnection();

                        App.AppBusy = false;
                        App.bRestore = false;
                        this.Close();
                        Environment.Exit(0);
                    }

                }

                else if (CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ExitQuestion, (int)MsgButton.YesNo, "CalvaBex", 0, false, false))
                {
                    // The fallback teardown after a Yes to String_ExitQuestion. It also skips
                    // ShortcutConnectioneventReady and is tagged "14", "CA5" and "CloseApplication
                    // 5".
                    ini.Write("ServiceStarted", "0", "General Settings");
                    ini.Write("ServiceType", "0", "General Settings");
                    RPCSuiteLog.WriteLogFile(@"@@@@@@ Stopping Service 14");

                    RPCSuiteLog.WriteLogFile("RPCSuite : RPCService : Stopped - Closing Application");

                    {
                        if (notifyIcon != null)
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Closing Application, so hiding tray CA5");
                        }
                    }

                    exitFromTray = true;

                    if (isInstanceActive)
                    {
                        CloseInstantAccessSession(false);
                        ini.Write("InstantInSession", "0", "General Settings");
                    }
                    ini.Write("InSession", "0", "General Settings");

                    if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        RemoveHostReceiveEventthread.Abort();
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        ChangePersonalKeyEventThread.Abort();
                    if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        EndSessionReceiveEventthread.Abort();
                    if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                        AutoRefreshThread.Abort();

                    if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                        ViewerAutoRefreshThread.Abort();

                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        SuiteWebsocketForRefreshThread.Abort();

                    if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                        AccessTokenCheckThread.Abort();
                    if (SuitePingThread != null && SuitePingThread.IsAlive)
                        SuitePingThread.Abort();

                    if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        RenameReceiveEventthread.Abort();

                    if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                        RemoveBackupAgentEventthread.Abort();

                    if (webSockForHostList != null)
                    {
                        if (webSockForHostList.isConnected == true)
                        {
                            webSockForHostList.CloseConnection();
                        }
                        webSockForHostList = null;
                    }

                    // Same product-name gate for clearing stored registration.
                    if ("CalvaBex" == App.ProductName)
                    {

                        CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                        CodecJson.Instance.UpdateJsonSettingRegistrationUserName(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationToken(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationEmailAddress(null);
                        CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(null);
                        CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(false, false);
                        RPCSuiteLog.WriteLogFile("Codec Host Disabled, Registration InValid from Close Application Exit Expection");

                        CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);

                        CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                    }

                    // Only an exact "0" for RememberMe invalidates the performance registration.
                    if (ini.Read("RememberMe", "General Settings") == "0")
                    {
                        PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                    }
                    try
                    {

                        foreach (var activeProcess in Process.GetProcessesByName("CalvaBexShortcut"))
                        {
                            activeProcess.Kill();
                        }

                    }
                    catch (Exception exProcess)
                    {
                        RPCSuiteLog.WriteLogFile("E @ CloseApplication while killing shortcut modules [" + exProcess.ToString() + "]");
                    }
                    RPCSuiteLog.WriteLogFile("CloseCodecConnection  @ CloseApplication 5");
                    // The codec connection is closed last, before the flags are reset and the
                    // process exits.
                    CloseCodecConnection();
                    App.AppBusy = false;
                    App.bRestore = false;
                    this.Close();
                    Environment.Exit(0);
                }
                // Releases the guard when the user declines both fallback prompts.
                App.AppBusy = false;

            }

        }
        #endregion

        #region Providing Tooltip when sliding CalvaBex
        /// <summary>
        /// The balloon positions come from the control's screen location at the moment the balloon
        /// was shown, so both balloons are hidden and their flags cleared whenever the window
        /// moves. The sender's Top and Left are then copied onto this window.
        /// </summary>
        private void MainScreen_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                if (BalloonUp != null)
                {
                    BalloonUp.Hide();
                    balloonVisFlagHelp1 = false;
                }

                if (BalloonDown != null)
                {
                    BalloonDown.Hide();
                    balloonVisFlagHelp2 = false;
                }

                // A sender that is not a Window throws InvalidCastException here. The catch logs
                // the message, and the position is left unchanged.
                Window senderWin = (Window)sender;
                this.Top = senderWin.Top;
                this.Left = senderWin.Left;
            }
            catch(Exception exc)
            {
                RPCSuiteLog.WriteLogFile("E @ MainScreen_LocationChanged " + exc.Message);
            }
        }
        #endregion

        #region Helping Tips Functionalities

        #region Timer Tick functionalities
        /// <summary>
        /// Raised when timerHelp1 fires, 5000 ms after Help1_MouseDown. It hides the upper balloon,
        /// clears its flag and stops the timer, so the balloon closes once per show.
        /// </summary>
        private void Timer_TickHelp1(Object sender, EventArgs e)
        {
            this.BalloonUp.Hide();
            balloonVisFlagHelp1 = false;
            timerHelp1.IsEnabled = false;
            timerHelp1.Stop();
        }

        /// <summary>
        /// Hides the unable-to-connect panel if it is visible, then stops both the viewer and host
        /// close timers, whichever of the two raised this tick.
        /// </summary>
        private void Timer_TickViewerClose(Object sender, EventArgs e)
        {
            if (ViewerUnableToConnect.Visibility == Visibility.Visible)
            {
                ViewerUnableToConnect.Visibility = Visibility.Hidden;
            }

            if (timerViewerClose != null)
            {
                timerViewerClose.IsEnabled = false;
                timerViewerClose.Stop();
            }
            if (timerHostClose != null)
            {
                timerHostClose.IsEnabled = false;
                timerHostClose.Stop();
            }
        }

        /// <summary>
        /// The description is switched to Hidden only when it is not Collapsed. A Collapsed
        /// description stays Collapsed and takes no layout space. The KeyDesribe timer is then
        /// stopped, so the hide runs once per start.
        /// </summary>
        private void HideKeyDescription(Object sender, EventArgs e)
        {
            if (KeyDescription.Visibility != Visibility.Collapsed)
            {
                KeyDescription.Visibility = Visibility.Hidden;
            }
            if (KeyDesribe != null)
            {
                KeyDesribe.IsEnabled = false;
                KeyDesribe.Stop();
            }
        }
        #endregion

        #region Display Place of Balloon Tip
        /// <summary>
        /// PointToScreen returns device pixels, and TransformFromDevice converts them to the
        /// device-independent units that Window.Left and Top use. For example, at 150% scaling a
        /// control at pixel (300, 150) maps to (200, 100). PointToScreen throws if the control is
        /// not connected to a presentation source.
        /// </summary>
        private Point GetControlPosition(Control myControl)
        {
            Point relativeLocation = myControl.PointToScreen(new Point(0, 0));
            PresentationSource source = PresentationSource.FromVisual(myControl);

            return source.CompositionTarget.TransformFromDevice.Transform(relativeLocation);
        }
        #endregion

        #region Click Functions

        /// <summary>
        /// Creates the timer on the first click only, places the upper balloon relative to the
        /// Help1 control, shows it, and starts a 5000 ms countdown whose tick hides the balloon
        /// again.
        /// </summary>
        private void Help1_MouseDown(object sender, RoutedEventArgs e)
        {
            if (timerHelp1 == null)
            {
                timerHelp1 = new System.Windows.Threading.DispatcherTimer();
            }

            this.location = GetControlPosition(this.Help1);

            // The balloon is offset 25 units left of and 18 units below Help1's top-left corner. A
            // control at (400, 120) puts the balloon at (375, 138).
            this.BalloonUp.Left = location.X - 25;
            this.BalloonUp.Top = location.Y + 18;

            this.BalloonUp.Show();

            // Records the main window's position at the moment the balloon is shown.
            leftprev = this.Left;
            topprev = this.Top;

            balloonVisFlagHelp1 = true;
                        
            // Setting the interval and enabling the timer starts the countdown, and
            // Timer_TickHelp1 then hides the balloon.
            timerHelp1.Interval = TimeSpan.FromMilliseconds(5000);
            timerHelp1.IsEnabled = true;
            timerHelp1.Tick += new EventHandler(Timer_TickHelp1);
            this.BalloonUp.Focus();
        }
        #endregion
        #endregion

        #region BitMap extension for Setting
        /// <summary>
        /// Converts a WPF bitmap source to a System.Drawing bitmap by encoding it as a single-frame
        /// BMP into a memory stream and then building the GDI+ bitmap from that stream.
        /// </summary>
        private System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                bitmap = new System.Drawing.Bitmap(outStream);
            }
            return bitmap;
        }
        #endregion

        #region Screen loading function
        /// <summary>
        /// Runs once the window is loaded. The whole body is in one try, so an exception logs only
        /// its message and skips every later step, including the system-event subscriptions at the
        /// end.
        /// </summary>
        private void MainScreen_Loaded(object sender, RoutedEventArgs e)

        {
            try
            {
                this.BalloonDown = new HelpWindow(this, ObriTo.Properties.strings.String_Configure);
                this.BalloonUp = new HelpWindow(this, ObriTo.Properties.strings.String_SetupOTA);

                // Setting Owner keeps each balloon above the main window and closes or minimises
                // it together with the main window.
                this.BalloonDown.Owner = this;
                this.BalloonUp.Owner = this;
                this.VersionText = ObriTo.Properties.strings.String_Version + "7.4.7";

                CreateCoreviewerPipe();
                string sToolBar = ini.Read("ToolBar", "General Settings");
                // An empty ToolBar value or "1" is rewritten to "0", and any other value is left
                // alone. After this step the stored value is never empty or "1".
                if (string.IsNullOrEmpty(sToolBar) || sToolBar == "1")
                {
                    ini.Write("ToolBar", "0", "General Settings");
                }

                string sDeepIntegration = string.Empty;
                sDeepIntegration = ini.Read("DeepIntegration", "General Settings");
                // The performance viewer is opened at load only when DeepIntegration is empty or
                // "0", Login/DesktopIconClick is "true" and CodecViewerLaunchSwitch is "1". The
                // call passes a null sender and null event args.
                if (string.IsNullOrEmpty(sDeepIntegration) || sDeepIntegration == "0")
                {
                    if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("CodecViewerLaunchSwitch", "General Settings") == "1")
                    {

                        RPCPerformanceLabel_MouseDown(null, null);

                    }
                    AdjustRPCSuitPositionForPErformanceViewer();
                }

                string sIsLaunchedAfterInstall1 = ini.Read("IsLaunchedAfterInstall", "General Settings");

                // Bindings in the window resolve against this instance, which raises
                // PropertyChanged for its own properties.
                this.DataContext = this;

                // Focusing the username box is queued on the dispatcher at Input priority instead
                // of being done directly, so it runs after this handler returns.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate ()
                {

                    username.Focus();

                }));


                string sRememberMe = ini.Read("RememberMe", "General Settings");

                // An empty or "1" RememberMe ticks both remember checkboxes and sets both App
                // flags. Any other value unticks them and clears both flags.
                if (string.IsNullOrEmpty(sRememberMe) || sRememberMe == "1")
                {

                    Remember_CheckBox.IsChecked = true;
                    SSORemember_CheckBox.IsChecked = true;

                    App.m_bRememberAutoLogin = true;
                    App.m_bRememberCheck = true;
                    RPCSuiteLog.WriteLogFile("MainScreen loaded case, RM tick");
                }
                else
                {

                    Remember_CheckBox.IsChecked = false;
                    SSORemember_CheckBox.IsChecked = false;

                    App.m_bRememberAutoLogin = false;
                    App.m_bRememberCheck = false;
                    RPCSuiteLog.WriteLogFile("MainScreen loaded case, RM untick");

                }

                // Overrides the auto-login flag set above, with the opposite sense: empty or "0"
                // gives true, and "1" gives false. Any other value keeps the RememberMe result.
                // For example, RememberMe "0" with RememberAutoLogin missing ends with
                // m_bRememberAutoLogin true.
                string sRememberAutoLogin = ini.Read("RememberAutoLogin", "General Settings");

                if (string.IsNullOrEmpty(sRememberAutoLogin) || sRememberAutoLogin == "0")
                {
                    App.m_bRememberAutoLogin = true;
                }

                else if (sRememberAutoLogin == "1")
                {

                    App.m_bRememberAutoLogin = false;
                }


                string sSetCursor = ini.Read("CursorIcon", "Advanced Settings");

                // The cursor option is read from "Advanced Settings", and an empty value or "1"
                // ticks it.
                if (string.IsNullOrEmpty(sSetCursor) || sSetCursor == "1")
                {

                    this.SetCursor.IsChecked = true;
                }
                else
                {

                    this.SetCursor.IsChecked = false;

                }



                // These static SystemEvents subscriptions are made last, so an earlier exception
                // leaves them unregistered. Each run of this handler adds one more subscription of
                // each.
                SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
                SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowermodeChanged);
            }

            catch(Exception exc)
            {
                RPCSuiteLog.WriteLogFile("E @ MainScreen_Loaded " + exc.Message);
            }
        }

        /// <summary>
        /// On Resume the window is activated. StatusChange and Suspend are only logged. Any
        /// exception is swallowed so the system event does not fail.
        /// </summary>
        private void SystemEvents_PowermodeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("SystemEvents_PowermodeChanged [" + e.Mode.ToString() + "]");
            try
            {
                if (e.Mode == Microsoft.Win32.PowerModes.Resume)
                {
                    this.Activate();
                }
                else if (e.Mode == Microsoft.Win32.PowerModes.StatusChange)
                {
                    RPCSuiteLog.WriteLogFile("SystemEvents_PowermodeChanged - StatusChange ");
                }
                else if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
                {
                    RPCSuiteLog.WriteLogFile("The operating system is about to be suspended");
                }
            }
            catch (Exception Ex1)
            {

            }
        }

        public void AdjustRPCSuitPositionForPErformanceViewer()
        {
        }
        #endregion

        #region Azure Session Logoff
        /// <summary>
        /// Records in the ini that the user is logging off or shutting down, and resets
        /// OpenUIEventCreated to "0". e.Cancel is not touched, so the logoff or shutdown goes
        /// ahead.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {

            RPCSuiteLog.WriteLogFile("Session logoof/Shutdown");
            ini.Write("Logoff-Shutdown", "1", "General Settings");
            ini.Write("OpenUIEventCreated", "0", "General Settings");
        }
        #endregion

        #region Broker Server - Status Change
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Suspend:
                    break;
                case Microsoft.Win32.PowerModes.Resume:
                    break;
                case Microsoft.Win32.PowerModes.StatusChange:
                    break;
            }
        }
        #endregion
    }
}
