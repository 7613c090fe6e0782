/*
 * Runs background listeners, each blocking on a named manual-reset event in the Windows Global
 * namespace so that another process or session can wake this window. Each listener opens its
 * event, then loops: wait, log, reset the event, and act on data the signaller left in ini files.
 * That action may be forwarding a note over the host-list socket, starting a handler thread,
 * launching an executable, or signalling a follow-up named event. Failures while opening an event
 * are retried up to five times, a second apart; failures while handling a signal are logged and
 * the loop waits again, and a thread abort closes the handle and ends the listener. The
 * many-to-one listener works under _lockM2Object: it reads the viewer count and machine list,
 * updates the local host entry in CompleteHostList, shows or closes the BallonPopUp toast on the
 * dispatcher thread, and then signals Global\RPCAccessedHostUIEvent.
 */
namespace ObriTo
{
    using GalviRio;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.ServiceProcess;
    using System.Drawing;
    using System.Windows.Threading;
    using WebSocketClient;

    public partial class RemotePCSuit : Window
    {
        /// <summary>
        /// Listens on Global\RPCHostDashBoardRemoved for the notice that a host was removed from
        /// the web dashboard. It passes that notice on as Global\RPCRemoveMail only when the notice
        /// names this machine. The outer loop retries opening the event; the inner loop serves
        /// signals until the thread is aborted.
        /// </summary>
        private void WaitForRemoveHostBroadCastEvent()
        {
            // Counts failed attempts to open the event. Only the outer catch changes it, so once
            // the event is open, failures in the inner loop never use up retries.
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // Passing a name opens the existing kernel event if another process created it
                    // first, or else creates it unsignalled. With the Global\ prefix the name is
                    // shared across all sessions, so a process in another session can set it.
                    System.Threading.EventWaitHandle ew = new System.Threading.EventWaitHandle(false,
                    System.Threading.EventResetMode.ManualReset,
                    "Global\\RPCHostDashBoardRemoved");

                    // Serves one signal per pass. Ordinary exceptions are logged by the inner
                    // catch and the loop waits again, so only an abort leaves this loop.
                    while (true)
                    {
                        try
                        {
                            // Each wait and each wake-up is logged, so the gap between the two
                            // lines in the log shows how long the listener sat idle.
                            RPCSuiteLog.WriteLogFile("Wait For Remove Host BroadCast Event: Waiting");
                            // Blocks with no timeout until some process sets the event.
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("Wait For Remove Host BroadCast Event: Waiting Received");
                            // A manual-reset event stays signalled after WaitOne returns, so
                            // without this Reset every later WaitOne would return at once and the
                            // loop would spin. Sets that arrive before this Reset merge into one
                            // pass, while a Set during the handling below stays pending and makes
                            // the next WaitOne return immediately.
                            ew.Reset();

                            // The username selects which per-user message the signaller stored in
                            // HostDesc.ini.
                            string username = ini.Read("Username", "DesktopIconClick");

                            var RemoveBroadCastMess = new IniFileForUnicode("HostDesc.ini");
                            // Reads the JSON stored for this user under HostRemoved and parses it
                            // with Json.NET. If the text is not valid JSON or parses to null, the
                            // resulting exception is logged by the inner catch and nothing is
                            // signalled.
                            var removeBroad = JsonConvert.DeserializeObject<HostRemoveBroadMessage>(RemoveBroadCastMess.ReadUnicodeData("HostRemoved", username));

                            // The local machine ID comes from General Settings; when it is empty,
                            // GetMACAddress supplies one, and that value is what machine_id must
                            // equal.
                            string localMachineId = ini.Read("ID", "General Settings");
                            if (string.IsNullOrEmpty(localMachineId))
                            {
                                localMachineId = GetMACAddress(ini.Read("ID", "General Settings").Trim());
                            }
                            // Both checks are exact, case-sensitive string comparisons; a notice
                            // for another machine or of another type is only logged.
                            if (removeBroad.machine_id == localMachineId && removeBroad.type == "HostRemoved")
                            {
                                RPCSuiteLog.WriteLogFile("Machine / Host removed, It's removed from web portal dashboard [" + removeBroad.hostdesc + "]");
                                // Opening the same name and setting it hands the removal on to
                                // whatever waits on Global\RPCRemoveMail. Being manual-reset, it
                                // stays signalled until that waiter resets it.
                                var ew2 = new System.Threading.EventWaitHandle(false,
                                    System.Threading.EventResetMode.ManualReset, "Global\\RPCRemoveMail");
                                ew2.Set();
                            }
                            else
                            {
                                // The log line carries both the description and the type, which
                                // shows whether the machine or the type failed to match.
                                RPCSuiteLog.WriteLogFile("Machine / Host removed, It's not a current machine [" + removeBroad.hostdesc + "][" + removeBroad.type + "]");
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // On abort the handle is closed before leaving the inner loop. The
                            // runtime raises ThreadAbortException again at the end of this catch,
                            // so the outer catch also runs and ends the method.
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Only the message is logged, not the stack trace; the listener then
                            // goes back to waiting.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForRemoveHostBroadCastEvent: "
                                + ex.Message);
                        }
                    }
                    // Ends the method once the inner loop has been left, so the event is not
                    // opened again.
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // The event could not be opened: wait one second and try again. Worked count:
                    // failures one to four set retryCount to 1 through 4 and continue; the fifth
                    // sets it to 5 and the listener stops for good, so at most five attempts are
                    // made.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while Wait For RemoveHostBroadCast Event ("
                        + retryCount + ") at WaitForRemoveHostBroadCastEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Listens on Global\RPCCancel and, for each signal, runs HandleAccountCancelMsg on a new
        /// thread after a two-second pause.
        /// </summary>
        private void WaitForAccountCancelEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // Same named-event pattern as the other listeners, here on Global\RPCCancel.
                    System.Threading.EventWaitHandle ew = new System.Threading.EventWaitHandle(false,
                    System.Threading.EventResetMode.ManualReset,
                    "Global\\RPCCancel");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Wait For Account Cancel Event: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("Wait For Account Cancel Event: Waiting Received");
                            // Reset before the pause and the handler, so a new Set from here on is
                            // kept for the next pass instead of being cleared.
                            ew.Reset();
                            // The two-second pause holds off the handler and the next wait alike.
                            // A Set that arrives during the pause leaves the event signalled, so
                            // it is served on the next pass rather than lost.
                            Thread.Sleep(2000);
                            // The handler runs on its own foreground thread, so this loop returns
                            // to waiting without waiting for it; two quick signals can therefore
                            // run two handlers that overlap.
                            new Thread(new ThreadStart(HandleAccountCancelMsg)).Start();
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            // A failure to start the thread lands here and is logged; the cancel
                            // signal that caused it has already been reset and is not retried.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForAccountCancelEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Same five-attempt, one-second retry as the other listeners when the event
                    // cannot be opened.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForAccountCancelEvent event ("
                        + retryCount + ") at WaitForAccountCancelEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Listens on Global\LaunchRemotepcBHS and, for each signal, starts RemotepcBHS.exe from
        /// the install folder under this process's own user account.
        /// </summary>
        private void WaitForBHSEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // The event name here is the one a separate process must set to request the
                    // launch.
                    System.Threading.EventWaitHandle ew = new System.Threading.EventWaitHandle(false,
                    System.Threading.EventResetMode.ManualReset,
                    "Global\\LaunchRemotepcBHS");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Wait For BHS Event: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("Wait For BHS Event: Waiting Received");
                            ew.Reset();
                            // As in the cancel listener, the pause delays the next wait too; a
                            // signal set in the meantime stays pending.
                            Thread.Sleep(2000);

                            Process p = null;
                            // The path is built by plain concatenation, so App.InstallPath has to
                            // end with a directory separator. Each signal starts a new process;
                            // nothing here checks whether one is already running.
                            p = Process.Start(new ProcessStartInfo(App.InstallPath + "RemotepcBHS.exe"));
                            // Process.Start may return null when no new process was started;
                            // reading Id then throws and the inner catch logs the exception.
                            RPCSuiteLog.WriteLogFile("RPC : RemotepcBHS Launched in user mode with pid : " + p.Id);
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            // A missing executable or a refused start is logged here and the
                            // listener keeps waiting for the next request.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForBHSEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Opening the event failed; up to five attempts in total, one second apart.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while Wait For BHS Event ("
                        + retryCount + ") at WaitForBHSEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Listens on Global\RPCPasswordchange and starts HandlePasswordChangeMsg on a new thread
        /// for each signal, with no delay.
        /// </summary>
        private void WaitForPasswordChangeEvent()
        {
            int retryCount = 0;

            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle ew = null;
                    if (ew == null)
                        ew = new System.Threading.EventWaitHandle(false,
                        System.Threading.EventResetMode.ManualReset,
                        "Global\\RPCPasswordchange");

                    // Serves password-change signals until the thread is aborted.
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForPasswordChangeEvent: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForPasswordChangeEvent Received");
                            // Reset before the handler thread is started, so a second change
                            // signalled while the first is being shown is not cleared.
                            ew.Reset();
                            RPCSuiteLog.WriteLogFile("Dispalying password change popup 1");
                            // Handing off to a thread keeps this loop free to catch the next
                            // signal while the handler runs; repeated signals start repeated
                            // handlers.
                            new Thread(new ThreadStart(HandlePasswordChangeMsg)).Start();
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForPasswordChangeEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retry path for opening the event, same limits as the other listeners.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForPasswordChangeEvent event ("
                        + retryCount + ") at WaitForPasswordChangeEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Listens on Global\RPCUpdateComments and forwards the note text stored for the current
        /// user over webSockForHostList.
        /// </summary>
        private void WaitForCommentEvent()
        {
            int retryCount = 0;

            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle ew = null;
                    if (ew == null)
                        ew = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset,
                            "Global\\RPCUpdateComments");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForCommentEvent: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForCommentEvent Received");
                            ew.Reset();

                            // The username picks the ini key under which the signaller stored the
                            // note.
                            string username = ini.Read("Username", "DesktopIconClick");
                            // The text is read after the wake-up, so whatever is stored for this
                            // username at that moment is sent as is; it is not parsed or checked
                            // here.
                            string comment = ini.Read(username, "MessageTo Broadcast");
                            // When no socket exists the note is only logged as unsent; it is not
                            // kept for a later signal.
                            if (webSockForHostList != null)
                            {

                                // Sent synchronously on this listener thread; an exception from
                                // the send is logged by the inner catch.
                                webSockForHostList.SendData(comment);
                                // The full note text goes to the log on success.
                                RPCSuiteLog.WriteLogFile("Notes send  success: msg - " + comment);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Notes send Unsuccessful as Socket was null");
                            }



                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCommentEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retry path for opening Global\RPCUpdateComments; up to five attempts.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCommentEvent event ("
                        + retryCount + ") at WaitForCommentEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Listens on Global\RPCGroupUpdateRefresh and applies the group details stored for the
        /// current user.
        /// </summary>
        private void WaitForGroupUpdateEvent()
        {
            int retryCount = 0;

            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle ew = null;
                    if (ew == null)
                        ew = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset,
                            "Global\\RPCGroupUpdateRefresh");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("GroupUpdateEvent: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("GroupUpdateEvent Received");
                            ew.Reset();

                            // The same username key as the other listeners selects the stored
                            // request.
                            string username = ini.Read("Username", "DesktopIconClick");
                            // update_group_details holds the request text prepared by the
                            // signaller for this user.
                            string webRequest = ini.Read("update_group_details", username);

                            // Runs on this listener thread, so the next signal is not picked up
                            // until UpdateGroupDetails returns; its exceptions are logged by the
                            // inner catch.
                            UpdateGroupDetails(webRequest, true);
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForGroupUpdateEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retry path for opening the group-update event; up to five attempts.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while GroupUpdateEvent event ("
                        + retryCount + ") at WaitForGroupUpdateEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Listens on Global\RPCErrorReport and sends an error report built from the JSON stored
        /// for the current user.
        /// </summary>
        private void WaitForOTPErrorReportEvent()
        {
            int retryCount = 0;

            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle ew = null;
                    if (ew == null)
                        ew = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset,
                            "Global\\RPCErrorReport");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("OTPErrorReportEvent: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("OTPErrorReportEvent Received");
                            ew.Reset();

                            string username = ini.Read("Username", "DesktopIconClick");
                            // ErrorReport holds the JSON text read by
                            // SendErrorReportWithJsonInput.
                            string ErrorReport = ini.Read("ErrorReport", username);

                            // Runs synchronously; a parse or send failure surfaces here and is
                            // logged by the inner catch.
                            SendErrorReportWithJsonInput(ErrorReport);
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForOTPErrorReportEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retry path for opening the error-report event; up to five attempts.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while OTPErrorReportEvent event ("
                        + retryCount + ") at WaitForOTPErrorReportEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the stored JSON with JavaScriptSerializer and passes only its hostdesc field to
        /// SendErrorReport; the other text arguments are empty and the flag is false. Any other
        /// fields in the JSON are ignored here.
        /// </summary>
        private void SendErrorReportWithJsonInput(string ErrorReport)
        {
            var jsonSerializer = new JavaScriptSerializer();
            var SendReportDesc = new OTPErrorReportClass();
            // Exceptions from malformed JSON are not caught here; they go back to the listener
            // that called this method.
            SendReportDesc = jsonSerializer.Deserialize<OTPErrorReportClass>(ErrorReport);

            SendErrorReport(
                string.Empty,
                string.Empty,
                SendReportDesc.hostdesc,
                string.Empty,
                false);
        }
        /// <summary>
        /// Waits on "Global\BriveDor360Tray" and starts id_tray.exe and id_bglaunch.exe from the
        /// BriveDorWindows folder under the 32-bit Program Files. Each start has its own catch, so
        /// a failure of the first start does not stop the second.
        /// </summary>
        private void WaitForBriveDor360TrayLaunchEvent()
        {
            // Counts failed opens of the event, as in the other listeners.
            int retryCount = 0;

            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle ew = null;

                    if (ew == null)
                        ew = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset,
                            "Global\\BriveDor360Tray");

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("BriveDor360trayLaunchEvent: Waiting");
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("BriveDor360trayLaunchEvent Received");
                            // Reset before the launches, so a new request set while the programs
                            // start is served on the next pass.
                            ew.Reset();

                            try
                            {
                                RPCSuiteLog.WriteLogFile("Launching Idrivetray");
                                string pfx86 = string.Empty;
                                string param = string.Empty;
                                // ProgramFilesx86 picks the 32-bit Program Files folder on both
                                // 32-bit and 64-bit Windows; the subfolder is appended with its
                                // own leading backslash.
                                pfx86 = ProgramFilesx86();
                                string trayPath = pfx86 + "\\BriveDorWindows\\id_tray.exe";
                                param = string.Copy("minremotepc");
                                param += " ";
                                try
                                {
                                    // A missing file or a refused start throws here; ex.ToString()
                                    // logs the stack trace along with the message.
                                    Process.Start(new ProcessStartInfo(trayPath, param));
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ WaitForBriveDor360TrayLaunchEvent [" + ex.ToString() + "]");
                                }

                                // Same folder as the tray executable.
                                string bgPath = pfx86 + "\\BriveDorWindows\\id_bglaunch.exe";
                                string bgparam = string.Empty;
                                bgparam = string.Copy("mini");
                                bgparam = param + " ";
                                try
                                {
                                    Process.Start(new ProcessStartInfo(bgPath, bgparam));
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception @ launching bg Launcher [" + ex.ToString() + "]");
                                }
                                // Logged after both starts were attempted, whether or not either
                                // succeeded.
                                RPCSuiteLog.WriteLogFile("Launching trayPath [" + trayPath + "]");
                            }
                            catch (Exception ex)
                            {

                                // Catches failures in building the paths; the listener then waits
                                // for the next signal.
                                RPCSuiteLog.WriteLogFile(" Exception @ Launching Idrivetray [" + ex.ToString() + "]");
                            }


                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForBriveDor360TrayLaunchEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retry path for opening Global\BriveDor360Tray; up to five attempts.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while BriveDor360Tray event ("
                        + retryCount + ") at WaitForBriveDor360TrayLaunchEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// This method will wait for a event and receive this call when there is change in 
        /// the no of connected users and we can get the no from ini file. It will notify
        /// by launching a popup windows on the screen
        /// 
        /// </summary>
        private void WaitForMany2OneCountEvent()
        {
            int retryCount = 0;

            while (true)
            {
                try
                {
                    System.Threading.EventWaitHandle ew = null;
                    if (ew == null)
                        ew = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset,
                        "Global\\RPCMultipleConnSend");

                    while (true)
                    {

                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForMany2OneCountEvent: Waiting");
                            // Woken when another process sets Global\RPCMultipleConnSend after
                            // writing the multiple_conn values.
                            ew.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForMany2OneCountEvent Received");
                            ew.Reset();

                            // Held for the whole handling of one signal, including the host-list
                            // update, the refresh and the follow-up signal, so no other code that
                            // locks _lockM2Object runs in between. The popup updates queued with
                            // BeginInvoke below run later on the UI thread and are not covered by
                            // the lock.
                            lock (_lockM2Object)
                            {

                                try
                                {
                                    // WPF windows must be created on the dispatcher thread, so the
                                    // popup is created there; Invoke blocks until that is done. A
                                    // popup kept from an earlier signal is reused.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (BallonPopUp == null)
                                        {
                                            BallonPopUp = new ToastPopUp_New(this);
                                        }
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is logged and processing continues; the
                                    // queued UI update below creates the popup again if it is
                                    // still null.
                                    RPCSuiteLog.WriteLogFile("E@ BallonPopUp initialization [" + ex.ToString() + "]");
                                }
                                try
                                {
                                    // Shared by the host-list update and the popup update; it
                                    // holds whatever the most recent ConnectedViewerNames call
                                    // returned.
                                    string[] Viewernames = null;

                                    try
                                    {

                                        // Only entries whose ConnectionStatus equals this exact
                                        // text are considered. ToList takes a copy, so ForEach
                                        // walks a snapshot of the matching entries.
                                        CompleteHostList.Where(x => x.ConnectionStatus == "You’re on this computer!")
                                            .ToList().ForEach(x =>
                                            {
                                                // Within those entries, only MachineStatus 2 gets
                                                // its viewer fields updated; others are left as they
                                                // are.
                                                if (x.MachineStatus == 2)
                                                {
                                                    try
                                                    {
                                                        // Polls the ini values up to three times, a second
                                                        // apart, until viewer names are available.
                                                        int cnt = 0;
                                                        string ViewerCount2 = string.Empty;
                                                        while (true)
                                                        {
                                                            // Extra logging is switched on by EnableM2OLogs set
                                                            // to 1 in General Settings.
                                                            if (ini.Read("EnableM2OLogs",
                                                                "General Settings") == "1")
                                                            {
                                                                RPCSuiteLog.WriteLogFile("Connected Viewer Count5: " +
                                                                ini.Read("count", "multiple_conn"));
                                                                RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List5: " +
                                                                 ini.Read("machine_list", "multiple_conn"));
                                                            }


                                                            // Re-read on every pass, so a count written between
                                                            // passes is picked up.
                                                            ViewerCount2 = ini.Read("count", "multiple_conn");

                                                            if (ViewerCount2 != "0" && !string.IsNullOrEmpty(ViewerCount2))
                                                            {

                                                                Viewernames = ConnectedViewerNames();
                                                            }
                                                            cnt++;
                                                            // Worked cases: count "0" stops after one read;
                                                            // count "2" with names parsed stops after one read.
                                                            // A count set but no names after three reads gives
                                                            // up with Viewernames null, after two one-second
                                                            // sleeps. A non-null array from ConnectedViewerNames
                                                            // ends the loop at once, including one kept from an
                                                            // earlier call.
                                                            if (!(ViewerCount2 != "0") || Viewernames != null || cnt >= 3)
                                                            {
                                                                break;
                                                            }
                                                            System.Threading.Thread.Sleep(1000);
                                                        }

                                                        // A blank or "0" count leaves the entry's viewer
                                                        // fields as they were.
                                                        if (ViewerCount2 != "0" && !string.IsNullOrEmpty(ViewerCount2))
                                                        {

                                                            // The count is matched as text: "1" shows one viewer
                                                            // name, "2" shows up to two, and any other value,
                                                            // such as "5" or "01", goes to the default branch
                                                            // and shows the count itself in the third panel.
                                                            switch (ViewerCount2)
                                                            {

                                                                case "1":
                                                                    var ViewerMachine1 = "";
                                                                    if (Viewernames != null)
                                                                    {
                                                                        // The first slot can be null when the first
                                                                        // machine_list segment was empty or a duplicate,
                                                                        // hence the fallback to empty.
                                                                        ViewerMachine1 = Viewernames[0] ?? string.Empty;
                                                                    }
                                                                    if (string.IsNullOrEmpty(ViewerMachine1))
                                                                    {
                                                                        RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:1");
                                                                        // Leaving early keeps the entry's previous layout
                                                                        // when no name is known.
                                                                        break;
                                                                    }
                                                                    x.ViewerMachine1 = ViewerMachine1;

                                                                    x.ViewerComputerPanel1 = System.Windows.Visibility.Visible;
                                                                    x.ViewerComputerPanel2 = System.Windows.Visibility.Collapsed;
                                                                    x.ViewerComputerPanel3 = System.Windows.Visibility.Collapsed;
                                                                    RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer1 [" + ViewerMachine1 + "]");

                                                                    // Heights for the one-viewer layout; the two-viewer
                                                                    // layout below uses a taller GridHeight of 90.
                                                                    x.SelfComputerGridHeight = 85.0;
                                                                    x.SelfComputerOuterGridHeight = 90.0;
                                                                    x.GridHeight = 64.0;
                                                                    break;
                                                                case "2":
                                                                    var ViewerMachine11 = "";
                                                                    var ViewerMachine22 = "";
                                                                    if (Viewernames != null)
                                                                    {
                                                                        ViewerMachine11 = Viewernames[0] ?? string.Empty;
                                                                        ViewerMachine22 = Viewernames[1] ?? string.Empty;

                                                                    }
                                                                    // In the two-viewer case a missing name is only
                                                                    // logged; the panel for a missing name keeps
                                                                    // whatever visibility it had before.
                                                                    if (string.IsNullOrEmpty(ViewerMachine22))
                                                                    {
                                                                        RPCSuiteLog.WriteLogFile(" Viewer2 value is empty:2");
                                                                    }
                                                                    if (string.IsNullOrEmpty(ViewerMachine11))
                                                                    {
                                                                        RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:2");
                                                                    }
                                                                    if (!string.IsNullOrEmpty(ViewerMachine11))
                                                                    {
                                                                        x.ViewerMachine1 = ViewerMachine11;
                                                                        x.ViewerComputerPanel1 = System.Windows.Visibility.Visible;
                                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer1 [" + ViewerMachine11 + "]");
                                                                    }
                                                                    if (!string.IsNullOrEmpty(ViewerMachine22))
                                                                    {
                                                                        x.ViewerMachine2 = ViewerMachine22;
                                                                        x.ViewerComputerPanel2 = System.Windows.Visibility.Visible;
                                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer2 [" + ViewerMachine22 + "]");
                                                                    }
                                                                    // The third panel is always collapsed here, since
                                                                    // two names fit in panels one and two.
                                                                    x.ViewerComputerPanel3 = System.Windows.Visibility.Collapsed;

                                                                    x.SelfComputerGridHeight = 85.0;
                                                                    x.SelfComputerOuterGridHeight = 90.0;
                                                                    x.GridHeight = 90.0;
                                                                    break;
                                                                default:
                                                                    // For any other count the count text itself is put
                                                                    // in ViewerMachine3 instead of a name.
                                                                    string ViewerMachine33 = string.Empty;
                                                                    ViewerMachine33 = ViewerCount2.ToString();
                                                                    x.ViewerMachine3 = ViewerMachine33;


                                                                    // Only the third panel stays visible, so names from
                                                                    // an earlier one- or two-viewer state are hidden.
                                                                    x.ViewerComputerPanel1 = System.Windows.Visibility.Collapsed;
                                                                    x.ViewerComputerPanel2 = System.Windows.Visibility.Collapsed;
                                                                    x.ViewerComputerPanel3 = System.Windows.Visibility.Visible;
                                                                    RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer3 [" + ViewerMachine33 + "]");

                                                                    x.SelfComputerGridHeight = 85.0;
                                                                    x.SelfComputerOuterGridHeight = 90.0;
                                                                    x.GridHeight = 64.0;

                                                                    break;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                            });
                                    }
                                    catch (Exception ex)
                                    {
                                        // Reached when the query or the snapshot itself fails;
                                        // per-entry errors are dropped by the empty catch inside,
                                        // so the other entries are still processed.
                                        RPCSuiteLog.WriteLogFile("Exception @ updating many to one viewer data [" + ex.ToString() + "]");
                                    }

                                    try
                                    {
                                        // Refreshes the recently accessed list after the host
                                        // entries change; a failure is only logged and the popup
                                        // update still follows.
                                        RefreshRecentlyAccessMachineList();
                                    }
                                    catch (Exception ex)
                                    {

                                        RPCSuiteLog.WriteLogFile("Exception @ Refresh: " + ex.ToString());
                                    }

                                    // ViewerType in ConnectedMachine selects which in-session menu
                                    // variant is shown when the popup is hidden.
                                    string viewerType = ini.Read("ViewerType", "ConnectedMachine");
                                    // when the viewer count is different then multiple window
                                    //needs to be poped up
                                    string ViewerCount1 = ini.Read("count", "multiple_conn");
                                    // Uses IsNullOrWhiteSpace, so an empty count or one made of
                                    // spaces goes to neither branch below, and nothing is shown or
                                    // closed for it.
                                    if (ViewerCount1 != "0" && !string.IsNullOrWhiteSpace(ViewerCount1))
                                    {
                                        try
                                        {
                                            // Names are parsed again here, so the popup shows the
                                            // list as it is now, which may differ from the one
                                            // used for the host entries above.
                                            Viewernames = ConnectedViewerNames();


                                        }
                                        catch (Exception ex)
                                        {
                                            // On a parse failure Viewernames keeps its earlier
                                            // value and the popup is still updated with it.
                                            RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString());
                                        }
                                        // BeginInvoke queues the popup work on the UI thread and
                                        // returns at once; the lambda uses ViewerCount1 and
                                        // Viewernames, which are not changed after this point.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
                                        {
                                            if (BallonPopUp == null)
                                            {
                                                // Recreated here if a zero count closed it in
                                                // between or if it could not be created earlier.
                                                BallonPopUp = new ToastPopUp_New(this);
                                            }
                                            // Handlers are attached on every signal while the popup
                                            // instance survives. Any earlier copy is removed first,
                                            // so each handler stays attached only once.
                                            BallonPopUp.CloseConnectionEvent -= new EventHandler(CloseConnection);
                                            BallonPopUp.StartChatEvent -= new EventHandler(StartChat);
                                            BallonPopUp.CloseConnectionEvent += new EventHandler(CloseConnection);
                                            BallonPopUp.StartChatEvent += new EventHandler(StartChat);

                                            if (ViewerCount1 != "0" && !string.IsNullOrEmpty(ViewerCount1))
                                            {

                                                // Same text-based cases as the host-entry update,
                                                // applied to the toast controls instead.
                                                switch (ViewerCount1)
                                                {

                                                    case "1":
                                                        var ViewerMachine1 = "";
                                                        if (Viewernames != null)
                                                        {
                                                            ViewerMachine1 = Viewernames[0] ?? string.Empty;
                                                        }
                                                        if (string.IsNullOrEmpty(ViewerMachine1))
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:1");
                                                            break;
                                                        }
                                                        BallonPopUp.Viewer1.Text = ViewerMachine1;
                                                        BallonPopUp.Viewer1.ToolTip = ViewerMachine1;
                                                        // Only the single-viewer panel is visible; the
                                                        // two-viewer and view-all panels are collapsed.
                                                        BallonPopUp.ShowViewerViewAllToastpop.Visibility = System.Windows.Visibility.Collapsed;
                                                        BallonPopUp.ShowViewer2Toastpop.Visibility = System.Windows.Visibility.Collapsed;
                                                        BallonPopUp.ShowViewer1Toastpop.Visibility = System.Windows.Visibility.Visible;
                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : HostGoingToInsession :Viewer1 [" + ViewerMachine1 + "]");
                                                        break;
                                                    case "2":
                                                        var ViewerMachine11 = "";
                                                        var ViewerMachine22 = "";
                                                        if (Viewernames != null)
                                                        {
                                                            ViewerMachine11 = Viewernames[0] ?? string.Empty;
                                                            // The length check lets a one-element array under a
                                                            // count of "2" yield an empty second name instead of
                                                            // an exception.
                                                            ViewerMachine22 = Viewernames.Length > 1 ? (Viewernames[1] ?? string.Empty) : string.Empty;
                                                        }
                                                        if (string.IsNullOrEmpty(ViewerMachine22))
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" Viewer2 value is empty:2");
                                                        }
                                                        if (string.IsNullOrEmpty(ViewerMachine11))
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:2");
                                                        }
                                                        // Both text blocks are set even when a name is
                                                        // empty, so an empty slot shows blank rather than an
                                                        // old name.
                                                        BallonPopUp.Viewer1.Text = ViewerMachine11;
                                                        BallonPopUp.Viewer1.ToolTip = ViewerMachine11;
                                                        BallonPopUp.Viewer2.Text = ViewerMachine22;
                                                        BallonPopUp.Viewer2.ToolTip = ViewerMachine22;
                                                        BallonPopUp.ShowViewer1Toastpop.Visibility = System.Windows.Visibility.Visible;
                                                        BallonPopUp.ShowViewer2Toastpop.Visibility = System.Windows.Visibility.Visible;
                                                        BallonPopUp.ShowViewerViewAllToastpop.Visibility = System.Windows.Visibility.Collapsed;
                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : HostGoingToInsession :Viewer1 [" + ViewerMachine11 + "]");
                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : HostGoingToInsession :Viewer2 [" + ViewerMachine22 + "]");

                                                        break;
                                                    default:
                                                        string ViewerMachine33 = string.Empty;
                                                        ViewerMachine33 = ViewerCount1.ToString();
                                                        // The view-all panel shows the count, for example
                                                        // "4", not the names.
                                                        BallonPopUp.Viewer3.Text = ViewerMachine33;
                                                        BallonPopUp.ShowViewer1Toastpop.Visibility = System.Windows.Visibility.Collapsed;
                                                        BallonPopUp.ShowViewer2Toastpop.Visibility = System.Windows.Visibility.Collapsed;
                                                        BallonPopUp.ShowViewerViewAllToastpop.Visibility = System.Windows.Visibility.Visible;
                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer3 [" + ViewerMachine33 + "]");
                                                        break;
                                                }
                                            }
                                            // With ShowRPCNotifications set to 1 the popup is
                                            // shown; any other value hides it and shows the
                                            // in-session tray menu items instead.
                                            if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                                            {
                                                if (ViewerCount1 != "0" || !string.IsNullOrEmpty(ViewerCount1))
                                                {
                                                    BallonPopUp.Show();
                                                    try
                                                    {
                                                        // While the popup is visible the in-session items
                                                        // are hidden from the tray menu; a failure here is
                                                        // logged and the popup stays shown.
                                                        notifyIcon.HideInsessionMenuItems();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        RPCSuiteLog.WriteLogFile("Exception @ HideInsessionMenuItems : " + ex.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    BallonPopUp.Hide();
                                                    // ViewerType "6" selects the Linux variant of the
                                                    // in-session menu items; any other value uses the
                                                    // default set.
                                                    if (string.Compare(viewerType, "6") == 0)
                                                    {
                                                        notifyIcon.ShowInsessionMenuItemsForLinux();
                                                    }
                                                    else
                                                    {
                                                        notifyIcon.ShowInsessionMenuItems();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                BallonPopUp.Hide();
                                                if (string.Compare(viewerType, "6") == 0)
                                                {
                                                    notifyIcon.ShowInsessionMenuItemsForLinux();
                                                }
                                                else
                                                {
                                                    notifyIcon.ShowInsessionMenuItems();
                                                }
                                            }
                                        });
                                    }
                                    else if (ViewerCount1 == "0")
                                    {
                                        // A count of exactly "0" closes the popup on the UI thread
                                        // and clears the field, so the next nonzero count builds a
                                        // new popup.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,() =>
                                        {
                                            if (null != BallonPopUp)
                                            {
                                                BallonPopUp.Close();
                                                BallonPopUp = null;
                                            }
                                        });
                                        // Written on this thread right after queuing the close, so
                                        // it may be stored before the popup has actually closed.
                                        ini.Write("EndedByHost", "0", "ConnectedMachine");
                                    }
                                }
                                catch (Exception ex)
                                {

                                    // Errors anywhere in the update above are logged here; the
                                    // follow-up signal below is still sent.
                                    RPCSuiteLog.WriteLogFile(" Exception @ WaitForMany2OneCountEvent [" + ex.ToString() + "]");
                                }

                                try
                                {
                                    // Set after every signal, even when the update above failed,
                                    // since it has its own try; any process waiting on
                                    // Global\RPCAccessedHostUIEvent is woken once per handled
                                    // signal.
                                    System.Threading.EventWaitHandle ew1 = new System.Threading.EventWaitHandle(false,
                                             System.Threading.EventResetMode.ManualReset, "Global\\RPCAccessedHostUIEvent");
                                    ew1.Set();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception at ConnectedHostEvent : " + ex.ToString());
                                }
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            ew.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForMany2OneCountEvent: "
                                + ex.Message);
                        }
                    }
                    break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Retry path for opening Global\RPCMultipleConnSend; up to five attempts.
                    Thread.Sleep(1000);
                    ++retryCount;
                    RPCSuiteLog.WriteLogFile("Exception while M2O event ("
                        + retryCount + ") at WaitForMany2OneCountEvent: " + ex.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Parses machine_list from the multiple_conn section into viewer names. Entries are
        /// separated by '|' and each is split on ','; the second part is the name, stored with the
        /// first part in MachineListDict. Worked example: "m1,PC-A|m2,PC-B" gives ["PC-A", "PC-B"].
        /// The result is the ViewernamesArray field, not a fresh local.
        /// </summary>
        public string[] ConnectedViewerNames()
        {
            if (ini.Read("EnableM2OLogs"
                , "General Settings") == "1")
            {
                RPCSuiteLog.WriteLogFile("Connected Viewer Count7: " + ini.Read("count", "multiple_conn"));
                RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List7: " + ini.Read("machine_list", "multiple_conn"));
            }
            string ViewerCount1 = ini.Read("count", "multiple_conn");
            string ViewerMachine1 = string.Empty;
            string ViewerMachine2 = string.Empty;
            // For a count of "0" or empty, nothing is parsed and the array from the last parse,
            // possibly null, is returned.
            if (ViewerCount1 != "0" && !string.IsNullOrEmpty(ViewerCount1))
            {
                try
                {
                    string MachineList = ini.Read("machine_list", "multiple_conn");
                    // When machine_list is empty the dictionary and array are left unchanged and
                    // the previous array is returned.
                    if (!string.IsNullOrEmpty(MachineList))
                    {
                        // Cleared on each parse, so duplicates are only detected within one
                        // machine_list.
                        MachineListDict.Clear();
                        string[] key_arr = MachineList.Split('|');
                        if (key_arr != null)
                        {
                            // Sized by segment count, not by viewer count: "m1,PC-A|" gives two
                            // slots, the second left null because the trailing segment is empty.
                            ViewernamesArray = new string[key_arr.Length];
                            for (int cnt = 0; cnt < key_arr.Length; cnt++)
                            {
                                if (!string.IsNullOrEmpty(key_arr[cnt]))
                                {
                                    // A segment without a comma has no index 1, so reading
                                    // key_value[1] throws; the catch then returns the array filled
                                    // so far, with later slots null.
                                    string[] key_value = key_arr[cnt].Split(',');
                                    //if machine with same id is not present in dictionary then add to dictionary
                                    if (key_value != null)
                                        if (!MachineListDict.Contains(
                                            new System.Collections.Generic.KeyValuePair<string, string>(key_value[1], key_value[0])))
                                        {
                                            // Added only when the exact (name, id) pair is new:
                                            // "m1,PC-A|m1,PC-A" fills slot 0 and leaves slot 1
                                            // null, while the same name with a different id is
                                            // kept.
                                            MachineListDict.Add(new System.Collections.Generic.KeyValuePair<string, string>(key_value[1], key_value[0]));

                                            // The slot index follows the segment position, so
                                            // skipped segments leave nulls at their positions
                                            // rather than shifting later names down; callers fall
                                            // back to empty for that reason.
                                            ViewernamesArray[cnt] = key_value[1];
                                        }
                                }
                            }
                        }
                    }
                  
                        return ViewernamesArray;
                    
                }
                catch (Exception ex)
                {

                    RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString());
                    
                        return ViewernamesArray;
                    
                }
            }
            else
            {
                return ViewernamesArray;
            }
        }
        /// <summary>
        /// Helper method to get the 32 bit program files folder
        /// </summary>
        /// <returns>Path of the 32 bit program files folder</returns>
        public string ProgramFilesx86()
        {
            // Stays empty only if reading the environment throws; otherwise it holds the
            // variable's value, which is null when the variable is not set.
            string result = string.Empty;
            // An 8-byte IntPtr means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set only for
            // a 32-bit process under WOW64. Either way Windows is 64-bit, so ProgramFiles(x86) is
            // the 32-bit folder; otherwise ProgramFiles already is.
            try
            {
                //get the ProgramFiles32 path
                
                if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    //get the x86 program files path on a 64 bit OS
                    result = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    return result;

                }
                else
                {
                    //get the programfiles path os 32 bit OS
                    result=Environment.GetEnvironmentVariable("ProgramFiles");
                    
                }


            }
            catch (Exception ex)
            {

                // Logged, then the method falls through and returns the empty string.
                RPCSuiteLog.WriteLogFile("Exception @ ProgramFilesx86 [" + ex.ToString() + "]");
            }
            return result;

        }
    }
}
