/*
 * Listens for named system events signalled by a service process and turns each signal into a
 * change in the viewer: banners, preference panels, sticky notes, host lists, group details,
 * Windows-login settings and account information. Most listeners share one shape. An outer loop
 * opens the named EventWaitHandle and, if that throws, retries up to five times a second apart. An
 * inner loop waits, resets the event, reads the values the service left in the shared INI file or
 * in per-user host-list files, and acts on them. Because each listener blocks in WaitOne, UI work
 * goes through a Dispatcher and longer work goes to new threads, and a ThreadAbortException ends a
 * listener.
 */
using Microsoft.Win32;
using GalviRio.Listing;
using Ookii.Dialogs.Wpf;
using System;
using ObriTo.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;
using Panel = System.Windows.Controls.Panel;
using WindowState = System.Windows.WindowState;
using System.Management;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Hardcodet.Wpf.TaskbarNotification;
using Amazon.S3;
using System.Drawing.Drawing2D;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region ShowConfigureGridForEvent

        // ReceiveEvent for ShowConfigureGridForEvent Use case to show configurebanner when Account reactivated and system not configured
        private void ShowConfigureGridForEvent()
        {
            // Every step runs inside one try, so a failure in the rules below is only logged with
            // the "E @ SCGE" prefix, and the tray icon is not reset for that event. Exceptions
            // inside the queued dispatcher delegates happen later on the UI thread and are not
            // caught here.
            try
            {
                // The method does nothing unless the Login value in the DesktopIconClick section
                // is exactly "true". The comparison is case-sensitive, and when it fails not even
                // the tray icon reset at the end runs.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    // GetUserInformation runs synchronously before the account values are read, so
                    // any values it stores in the INI file are the ones the rules below see.
                    GetUserInformation();
                    string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                    string accountStatus = ConfigurationIniFile.GetInstance.Read("AccountStatus", "General Settings");
                    // The ecom flag is kept per user, in the section named by the logged-in user
                    // name, while account status and plan type come from the shared General
                    // Settings section.
                    string ecomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", sUserName);
                    string planType = ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");
                    
                    // Set for this user before any rule is checked, so it is written on every
                    // logged-in pass, whichever banner ends up shown.
                    ConfigurationIniFile.GetInstance.Write("ShowConfigureButtonForcefully", "true", sUserName);

                    // First rule, for paid accounts: ecom flag "y" or plan type "paid user", both
                    // compared lower-cased. For example, flag "Y", plan "Free" and status "S" give
                    // the reactivate banner, while the same account with status "A" skips this
                    // block and is tested by the next rules.
                    if (ecomFlag.ToLower() == "y" || planType.ToLower() == "paid user")
                    {
                        // Status is compared lower-cased, so "S" and "s" both count as suspended
                        // here.
                        if (accountStatus.ToLower() == "s")
                        {
                            // BeginInvoke only queues the delegate on the UI thread and returns,
                            // so the log line and the jump below run before the banners actually
                            // change.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                // Only a free-trial upper banner is cleared; any other upper
                                // banner stays while the reactivate lower banner is shown.
                                if (GetCurrentVisibleUpperBanner() == BannerTypes.FreeTrial)
                                {
                                    DisplayUpperBanner(BannerTypes.NoBanner);
                                }

                                // The reactivate banner replaces whatever lower banner was showing
                                // before.
                                DisplayLowerBanner(BannerTypes.ReActivate);
                              
                            }));

                            Log.WriteLogFile("Showing reactivate banner");
                            // Jumps past the configure rules but still reaches the tray icon reset
                            // at the end.
                            goto last;
                        }
                    }

                    // Second rule, for "ft", "s", "n" or empty flags. A paid account with status
                    // "s" never gets here, because the first rule already jumped to the end. For
                    // example, flag "n", plan "paid user", status "s" is handled above, while flag
                    // "n", plan "free", status "s" lands here.
                    if (ecomFlag.ToLower() == "ft" || ecomFlag.ToLower() == "s" || ecomFlag.ToLower() == "n" || string.IsNullOrEmpty(ecomFlag))
                    {
                        if (accountStatus.ToLower() == "s")
                        {
                            // Unlike the lower-cased tests around it, this comparison is exact:
                            // only uppercase "S" for both values picks the first message with a
                            // "false" parameter. Flag "s" with status "S" passes the earlier tests
                            // but takes the else branch with the second message.
                            if (ecomFlag == "S" && accountStatus == "S")
                            {
                                // The list carries the message text and a "false" second entry;
                                // DisplayLowerBanner decides what the second entry does.
                                List<string> ParamsList = new List<string> { GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage3, "false" };
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                                {
                                    DisplayLowerBanner(BannerTypes.UpGrade,ParamsList);

                                    Log.WriteLogFile("Showing upgrade lower banner for subuser");
                                }));
                            }
                            else
                            {
                                // Only the message text is passed here, with no second entry.
                                List<string> ParamsList = new List<string> { GalviRio.Properties.strings.String_YourAccountHasBeenSuspendedMessage2 };
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                                {
                                    DisplayLowerBanner(BannerTypes.UpGrade, ParamsList);
                                    Log.WriteLogFile("Account cancelled/suspended, so showing upgrade banner");
                                }));
                            }
                            // Both suspended branches skip the configure rules and go straight to
                            // the tray reset.
                            goto last;
                        }
                    }

                    // AB#1921

                    if (IsFullSuite() || IsRegularHost())
                    {
                        // Reached only when neither suspended rule matched, and only for
                        // full-suite or regular-host installations. Any other installation type
                        // gets no banner change from this method.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            // The user-type check runs inside the queued delegate, so it uses
                            // ObjUt as it stands when the UI thread runs the delegate, not as it
                            // stood when the event arrived.
                            if (ObjUt.User || ObjUt.SuperAdmin)
                            {
                                // The login value is read again on the UI thread because the
                                // queued delegate runs later than the first check. If the value is
                                // no longer "true" by then, nothing is changed.
                                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                                {
                                    // A regular host is configured straight away rather than
                                    // offered a banner. A full-suite machine shows the
                                    // configure-now banner only when this user's NotNow value is
                                    // "1", and otherwise hides the lower banner.
                                    if (IsRegularHost())
                                    {
                                        // Called on the UI thread: it reads its settings there and
                                        // moves the configuration itself to a separate thread.
                                        AutoConfigureRegHost();
                                    }
                                    else
                                    {
                                        // NotNow is read per user at the moment the delegate runs.
                                        if (ConfigurationIniFile.GetInstance.Read("NotNow", sUserName) == "1")
                                        {
                                            DisplayLowerBanner(BannerTypes.ConfigureNow);
                                            Log.WriteLogFile("Displaying CN lower banner @ SCGE");
                                        }
                                        else
                                        {
                                            DisplayLowerBanner(BannerTypes.NoBanner);
                                            Log.WriteLogFile("Displaying No lower banner @ SCGE");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Accounts for which neither User nor SuperAdmin is set get no
                                // lower banner.
                                DisplayLowerBanner(BannerTypes.NoBanner);
                                Log.WriteLogFile("Displaying No lower banner @ SCGE since user type SU / SA");
                            }
                        }));
                        // Logged as soon as the delegate is queued, whichever branch it later
                        // takes.
                        Log.WriteLogFile("Account reactivated and system not configured, so showing configbanner - WFSC");//#3595 Desktop Viewer - Configure Banner not showing when the server toggles the account to various states
                    }

                    // Every logged-in path that does not throw, including both jumps, ends here,
                    // so the tray icon is reset after each handled event.
                    last:

                    if (TrayNotifyIconObj != null)
                    {
                        TrayNotifyIconObj.ResetTrayIconForServiceForceEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SCGE [" + ex.ToString() + "]");//#3595 Desktop Viewer - Configure Banner not showing when the server toggles the account to various states
            }
        }

        /// <summary>
        /// Gathers the regular-host settings on the calling thread, then runs
        /// ConfigureAlwaysON.ConfigureHost on a new single-threaded-apartment thread and returns at
        /// once. Because the work is fire-and-forget, the caller is not blocked, and exceptions
        /// thrown on the new thread are not caught by this method's handler.
        /// </summary>
        private void AutoConfigureRegHost()
        {
            try
            {
                Log.WriteLogFile("Configuring Regular Host from ShowConfigureGridForEvent"); //#3595 Desktop Viewer - Configure Banner not showing when the server toggles the account to various states

                // The description goes through the Unicode INI reader, while the group name and
                // the key flag use the plain reader.
                string hostDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                string personalKey = string.Empty;
                string groupName = ConfigurationIniFile.GetInstance.Read("GroupName", "RegSettings");

                // Any value other than "1", including a missing one, fetches the machine's own
                // personal key. With the default key in use, an empty key is passed on.
                if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") != "1")
                {
                    personalKey = GetSelfMachinePersonalKey();
                }

                Thread thread = new Thread(new ThreadStart(() =>
                {
                    // The object is created and disposed on the new thread, and disposal follows
                    // as soon as ConfigureHost returns.
                    using (ConfigureAlwaysON frm = new ConfigureAlwaysON())
                        frm.ConfigureHost(hostDesc, personalKey, groupName);
                }));
                // The apartment state can only be set before Start; STA is what COM and Windows UI
                // objects created on the thread require.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AutoConfigureRegHost [" + ex.ToString() + "]");
            }
        }

        #endregion

        #region RPCBlankHostScreenOperationEvent

        /// <summary>
        /// Waits for the blank-host-screen driver signal and refreshes the Preference panel each
        /// time it arrives. Creating the handle is tried at most five times: each failure sleeps
        /// one second and adds one to the counter, and the fifth failure (counter 5, not below 5)
        /// ends the listener for good. Once the handle exists, the inner loop ends only on a thread
        /// abort.
        /// </summary>
        private void RPCBlankHostScreenOperationEvent()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    // A named EventWaitHandle opens the system-wide event if it already exists, or
                    // else creates it unsignalled. Manual reset means it stays signalled until
                    // Reset is called.
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("BlankHostScreenOperationEvent Waiting ; " + PredefinedGlobalEvents.GetInstance.EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP);

                                // Blocks with no timeout, so the loop advances only when the event
                                // is set or the thread is aborted.
                                objEvent.WaitOne();

                                Log.WriteLogFile("BlankHostScreenOperationEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_BHS_DRIVER_OPERATION_DONE_FROM_VIEWERHOSTKEYPOPUP);

                                // Needed because the event is manual-reset: without it, WaitOne
                                // would return at once on every pass and the loop would spin. A
                                // second set that lands between the wait and this reset is merged
                                // into the current pass.
                                objEvent.Reset();

                                // The panel is updated through a synchronous Invoke, so the
                                // listener does not wait for the next signal until the UI work has
                                // finished.
                                UpdateBlankHostScreenUI();
                            }
                            catch (ThreadAbortException)
                            {
                                // An abort is the only way out of the inner loop. The handle is
                                // closed here, and the break after the using block ends the
                                // listener without retrying.
                                objEvent.Close();

                                break;
                            }
                            catch (Exception ex)
                            {
                                // Any other error is logged and the loop goes back to waiting on
                                // the same handle.
                                Log.WriteLogFile("Preference : E @ BlankHostScreenOperationEvent : " + ex.ToString());
                            }
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Reached when creating or opening the named event throws; each such failure
                    // waits one second before the next attempt.
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Preference : Exception while creating event (" + iRetryCounter + ") at BlankHostScreenOperationEvent: " + ex.ToString());
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread through Invoke, which blocks the listener until it finishes. If
        /// there is no current Application, the call is skipped. If the dynamic content area does
        /// not currently show a Preference control, the signal has no visible effect.
        /// </summary>
        private void UpdateBlankHostScreenUI()
        {
            Application.Current?.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    if (LoadDynamicUserControl != null)
                    {
                        if (LoadDynamicUserControl.Content != null)
                        {
                            // "as" yields null when the content is any other control, which the
                            // check below turns into a no-op.
                            Preference objSettings = LoadDynamicUserControl.Content as Preference;

                            if (objSettings != null)
                            {
                                if (objSettings != null)
                                {
                                    objSettings.UpdateBlankHostScreenUI();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors inside the UI delegate are logged here on the UI thread, so they
                    // never reach the listener's own handler.
                    Log.WriteLogFile("E @ UpdateBlankHostScreenUI [" + ex.ToString() + "]");
                }
            }));
        }
        #endregion

        /// <summary>
        /// RPCBlankHostScreenOperationEvent -- End 
        /// </summary>
        #region RemotePrinterOperationEvent

        private void RemotePrinterOperationEvent()
        {
            // Same wait, reset and refresh cycle as the blank-screen listener, here for the
            // printer downloader's done event. Creation is tried five times one second apart, and
            // once the handle exists only a thread abort ends the loop.
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER))
                    {
                        while (true)
                        {
                            try
                            {  
                                Log.WriteLogFile("RemotePrinterOperationEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER);

                                objEvent.WaitOne();

                                Log.WriteLogFile("RemotePrinterOperationEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_OPERATION_DONE_FROM_PRINTER_DOWNLOADER);

                                // Reset right after waking, because a manual-reset event left set
                                // would make the next wait return immediately.
                                objEvent.Reset();

                                // Update in UI getprintdrivers
                                UpdatePrinterDriverUI();
                            }
                            catch (ThreadAbortException)
                            {
                                // The abort closes the handle and leaves the inner loop; the break
                                // after the using block then stops the listener.
                                objEvent.Close();

                                break;
                            }
                            catch (Exception ex)
                            {
                                // Other errors are logged and the wait starts again.
                                Log.WriteLogFile("Exception @ RemotePrinterOperationEvent : " + ex.ToString());
                            }
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating event (" + iRetryCounter + ") at RemotePrinterOperationEvent: " + ex.ToString());
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Synchronous dispatch to the UI thread, as for the blank-screen panel; nothing happens
        /// unless a Preference control is the current content.
        /// </summary>
        private void UpdatePrinterDriverUI()
        {
            Application.Current?.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    if (LoadDynamicUserControl != null)
                    {
                        if (LoadDynamicUserControl.Content != null)
                        {
                            // Null when another control is loaded, so the printer list is
                            // refreshed only while the Preference view is open.
                            Preference objSettings = LoadDynamicUserControl.Content as Preference;

                            if (objSettings != null)
                            {
                                if (objSettings != null)
                                {
                                    objSettings.UpdatePrinterDriverUI();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ UpdatePrinterDriverUI [" + ex.ToString() + "]");
                }
            }));
        }
        #endregion

        /// <summary>
        /// RemotePrinterOperationEvent -- End 
        /// </summary>
        #region WaitingForLeaveNoteEvent

        private void WaitingForLeaveNoteEvent()
        {
            // Waits for the sticky-note event and either shows a note window or extends the open
            // one with the viewer's name. The event is auto-reset: the system clears it as it
            // releases the waiter, so no Reset call is needed. Creation retries follow the same
            // five-attempt, one-second pattern as the other listeners.
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (System.Threading.EventWaitHandle objEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_STICKY_NOTE_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("Waiting For StickyNote Event : " + PredefinedGlobalEvents.GetInstance.EVENT_STICKY_NOTE_FROM_SERVICE);

                                objEvent.WaitOne();

                                Log.WriteLogFile("Received For StickyNote Event : " + PredefinedGlobalEvents.GetInstance.EVENT_STICKY_NOTE_FROM_SERVICE);
                                // The viewer name is stored in a field that the UI delegates below
                                // read. Because Invoke is synchronous, each delegate sees the name
                                // read for this signal.
                                stickyNoteViewerName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Username", "multiple_conn");
                                // An empty result from the Unicode reader falls back to the plain
                                // reader for the same key and section.
                                if (string.IsNullOrEmpty(stickyNoteViewerName))
                                {
                                    stickyNoteViewerName = ConfigurationIniFile.GetInstance.Read("Username", "multiple_conn");
                                }
                                // The static instance is checked on this thread. With no note
                                // open, a new one is created and shown; otherwise the viewer is
                                // added to the note held in the stickyNote field.
                                if (StickyNote.Instance == null)
                                {
                                    try
                                    {
                                        // The window is created and shown on the UI thread through
                                        // the window's own dispatcher.
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            stickyNote = new StickyNote(stickyNoteViewerName);
                                            stickyNote.Show();
                                        }));
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only the message is logged, and the listener keeps
                                        // waiting.
                                        Log.WriteLogFile(" E @ Launching StickyNote 1 : " + ex.Message);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            stickyNote.AddViewer(stickyNoteViewerName);
                                        }));
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile(" E @ Launching StickyNote 2 : " + ex.Message);
                                    }

                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Reached only when an abort escapes the inner loop. The empty catch there
                    // swallows other errors, and a caught ThreadAbortException is raised again by
                    // the runtime at the end of that catch, so it leaves the loop and lands in the
                    // handler below.
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Creation failures use the same one-second pause and five-attempt limit as
                    // the other listeners.
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating end session event (" + iRetryCounter + ") at Waiting For Leave Note Event: " + ex.Message);
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Event Receive EVENT_FULL_REFRESH_FROM_SERVICE

        /// <summary>
        /// Waits for the full-refresh event and reloads the whole host list from this user's .rpc
        /// file. Unlike most listeners, the handle is created once with no retry: if that throws,
        /// the outer catch logs it and the method returns.
        /// </summary>
        private void FullRefreshFromService()
        {
            try
            {
                EventWaitHandle Event = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FULL_REFRESH_FROM_SERVICE);

                while (true)
                {
                    try
                    {
                        Event.WaitOne();
                        // Reset before the file is read, so a signal set while it is read wakes
                        // the next pass.
                        Event.Reset();

                        // Signals that arrive while nobody is logged in are ignored.
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            try
                            {
                                // On a configured full-suite machine, an open host-list WebSocket
                                // is closed and dropped before the file is read. Any error while
                                // doing so is ignored, so the file is still read.
                                if (IsFullSuite() && IsMachineConfigured())
                                {
                                    if (webSockForHostList != null)
                                    {
                                        if (webSockForHostList.isConnected)
                                        {
                                            webSockForHostList.CloseConnection();
                                        }
                                        // The field is cleared even when the socket was not
                                        // connected.
                                        webSockForHostList = null;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // Counts read failures for this signal. Each failure sleeps 400 ms and
                            // tries again until the counter reaches 6, so there are at most seven
                            // attempts, about 2.4 seconds of waiting, before the error is logged.
                            int counter = 0;

                            while (true)
                            {
                                try
                                {
                                    // The user name is read on every attempt, so a retry picks up
                                    // a changed login.
                                    string sLoginUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                                    if (!String.IsNullOrEmpty(sLoginUserName))
                                    {
                                        // The file name is the Base64 of the UTF-8 user name. For
                                        // example, "ab" gives bytes 0x61 0x62 and "YWI=", so the
                                        // file is "YWI=.rpc". The folder is joined by plain
                                        // concatenation and must end with a separator.
                                        string base64EncodedString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sLoginUserName));
                                        string rpcFilePath = GetApplicationConfigurationFilesPath() + base64EncodedString + ".rpc";

                                        if (File.Exists(rpcFilePath))
                                        {
                                            string hostList;
                                            // The lock serialises this read with other code in the
                                            // process that takes ReadAndWriteRPCFileLockObject;
                                            // HandleHostDetails runs after the lock is released.
                                            lock (ReadAndWriteRPCFileLockObject)
                                            {
                                                hostList = File.ReadAllText(rpcFilePath);
                                            }

                                            // An empty file is read without error but changes
                                            // nothing.
                                            if (!String.IsNullOrEmpty(hostList))
                                            {
                                                HandleHostDetails(hostList);
                                            }
                                           
                                        }
                                        else
                                        {
                                            // A missing file is logged and not retried, because
                                            // the break below ends the loop.
                                            Log.WriteLogFile("File " + rpcFilePath + ".rpc not found");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile(".rpc file not found for user [" + sLoginUserName + "]");
                                    }
                                    // Every pass that does not throw ends the retry loop here,
                                    // whether or not a list was handled.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    if (counter < 6)
                                    {
                                        counter++;
                                        Thread.Sleep(400);
                                        continue;
                                    }

                                    // After the seventh failure the error is logged and the
                                    // listener waits for the next signal.
                                    Log.WriteLogFile("Exception reading new Host list: " + ex.ToString());
                                    break;
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort during the wait or the read ends the listener.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Other errors are logged and the loop waits again on the same handle.
                        Log.WriteLogFile("Error at waitone() for FullRefreshFromService: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ FullRefreshFromService() " + ex.ToString());
            }
        }

        #endregion

        #region Event Receiving EVENT_INC_REFRESH_FROM_SERVICE

        /// <summary>
        /// Incremental changes in host list
        /// </summary>
        private void IncrementalRefreshFromService()
        {
            // Waits for the incremental-refresh event, reads this user's .rpc_inc file and queues
            // changed content for processing. Content equal to the last one read is skipped, the
            // "cancelled user" marker starts cancellation handling and ends this listener, and "No
            // Hosts" is recorded but queues nothing. The handle is created once, with no retry.
            try
            {
                EventWaitHandle Event = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_INC_REFRESH_FROM_SERVICE);

                while (true)
                {
                    try
                    {
                        Event.WaitOne();
                        // Reset before the file is read, so a change signalled while it is read
                        // wakes the next pass.
                        Event.Reset();
                        // Reset on every signal, so each signal gets its own two attempts.
                        int counter = 0;
                        // Signals that arrive while nobody is logged in are consumed and ignored.
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            string hostList = string.Empty;
                            while (true)
                            {
                                try
                                {
                                    string sLoginUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");


                                    if (!String.IsNullOrEmpty(sLoginUserName))
                                    {
                                        string base64EncodedString = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sLoginUserName));
                                        // Same Base64 naming as the full list, with the ".rpc_inc"
                                        // extension instead.
                                        string rpcFilePath = GetApplicationConfigurationFilesPath() + base64EncodedString + ".rpc_inc";

                                        if (File.Exists(rpcFilePath))
                                        {
                                            string readHostList;
                                            lock (ReadAndWriteRPCFileLockObject)
                                            {
                                                readHostList = File.ReadAllText(rpcFilePath);

                                                // The raw content goes to the incremental log while
                                                // the lock is still held.
                                                Log.WriteIncLogFile("latest incremental List: " + readHostList.Trim());
                                            }

                                            // An empty file is only logged; the last-read text is
                                            // left as it was.
                                            if (String.IsNullOrEmpty(readHostList))
                                            {
                                                Log.WriteIncLogFile("No incremental hostlist to read from (empty file)");
                                            }
                                            else
                                            {
                                                hostList = readHostList;

                                                // Compares the trimmed text case-sensitively with
                                                // the last content read in the process. For example,
                                                // a file that differs only by a trailing newline
                                                // counts as unchanged, and nothing is queued.
                                                if (string.Compare(hostList.Trim(), App.LastReadHostList.Trim()) != 0)
                                                {
                                                    // Recorded before the content is acted on, so the
                                                    // same text is not handled twice even if queuing
                                                    // below throws.
                                                    App.LastReadHostList = hostList.Trim();
                                                    Log.WriteIncLogFile("Auto Refresh will be executed for Incremental");
                                                    // This marker means the account was cancelled. The
                                                    // cancel handler runs on its own thread, and the
                                                    // return ends this listener for good.
                                                    if (hostList.Trim() == "cancelled user")
                                                    {
                                                        // The new thread is kept in the shared
                                                        // CancelledAccountThread slot, which is passed by
                                                        // reference.
                                                        ThreadFunctions.CreateThread(HandleAccountCancelNotification, ref GetInstance.objListOfThreads.CancelledAccountThread);
                                                        return;
                                                    }
                                                    else if (hostList.Trim() != "No Hosts")
                                                    {
                                                        // The current number of hosts, or 0 when no complete
                                                        // list exists yet, is passed with the item; for
                                                        // example, 120 known hosts gives EnqueJson(objCQ,
                                                        // 120). How that number is used is up to CQJson.
                                                        int queue = 0;
                                                        if (CompleteHostList != null)
                                                        {
                                                            queue = CompleteHostList.Count;
                                                        }
                                                        CQJsonData objCQ = new CQJsonData();
                                                        objCQ.jsontype = CQType.IncrementalRefreshForList;
                                                        // The untrimmed file text is queued, although the
                                                        // comparisons above used the trimmed text.
                                                        objCQ.jsondata = readHostList;

                                                        CQJson.GetInstance.EnqueJson(objCQ, queue);
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            Log.WriteLogFile("File " + GetApplicationConfigurationFilesPath() + base64EncodedString + ".rpc_inc not found");
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLogFile(".rpcinc file not found for user [" + sLoginUserName + "]");
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    // A failed read is logged and retried once with no pause. The
                                    // first failure makes the counter 1 and loops; the second
                                    // makes it 2, resets it and gives up until the next signal.
                                    Log.WriteLogFile("Exception reading new Inc Host list: " + ex.ToString());
                                    counter++;
                                    if (counter < 2)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        counter = 0;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort ends the listener; the handle is not reused.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Other errors are logged and the loop goes back to waiting.
                        Log.WriteLogFile("Error at waitone() for IncrementalRefreshFromService : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ IncrementalRefreshFromService: [" + ex.ToString() + "]");
            }
        }

        #endregion

        #region EVENT_MACHINE_REMOVED_FROM_SERVICE

        /// <summary>
        /// Waits for the machine-removed event and removes the named machine from the host list.
        /// The machine value is read from the section named after the logged-in user, so the inner
        /// Read supplies the section name. An empty value is logged and nothing is removed.
        /// </summary>
        private void MachineRemovedFromService()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    // Creation is retried with the same five-attempt, one-second pattern as the
                    // other listeners.
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("MachineRemovedFromHostEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_SERVICE);

                                objEvent.WaitOne();

                                Log.WriteLogFile("MachineRemovedFromHostEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_MACHINE_REMOVED_FROM_SERVICE);

                                objEvent.Reset();
                                string removeHostFromConfiguredMachine = ConfigurationIniFile.GetInstance.Read("MachineRemoved", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                                Log.WriteLogFile("removeHostFromConfiguredMachine [" + removeHostFromConfiguredMachine + "]");
                                if (!string.IsNullOrEmpty(removeHostFromConfiguredMachine))
                                {
                                    RemoveMachineFromListForRemoveComputer(removeHostFromConfiguredMachine);
                                }
                                else
                                {
                                    Log.WriteLogFile("MachineRemoved string is null in ini");
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();
                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Exception at MachineRemovedFromServiceReceiveEvent: " + ex.Message);
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating remove host from configured Machine event (" + iRetryCounter + ") at MachineRemovedFromServiceReceiveEvent: " + ex.Message);
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Wait for group update event

        /// <summary>
        /// Waits for the group-update event and passes this user's update_group_details value to
        /// GroupListOperations. The value is passed on without an empty check, so what an empty
        /// value does is decided by UpdateGroupDetails.
        /// </summary>
        private void WaitForGroupUpdateEvent()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_GROUP_UPDATE_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("GroupUpdateEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_GROUP_UPDATE_FROM_SERVICE);

                                objEvent.WaitOne();

                                Log.WriteLogFile("GroupUpdateEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_GROUP_UPDATE_FROM_SERVICE);
                                objEvent.Reset();
                                // The user name is read on each signal, so the section tracks
                                // whoever is logged in at that moment.
                                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                string updateGroupDetails = ConfigurationIniFile.GetInstance.Read("update_group_details", sUserName);
  
                                GroupListOperations.GetInstance.UpdateGroupDetails(updateGroupDetails, true);
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();

                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Exception at WaitForGroupUpdateEvent: " + ex.Message);
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while GroupUpdateEvent event (" + iRetryCounter + ") at WaitForGroupUpdateEvent: " + ex.Message);
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        #endregion
        #region Wait for Mac FileVault Error

        /// <summary>
        /// Waits for the FileVault error event, reads this user's fileVaultError value and hands it
        /// to ShowFileVaultErrorWindow on a new STA thread. The listener does not wait for that
        /// thread, so each signal starts a separate one and the wait resumes at once.
        /// </summary>
        private void WaitForMACFileVaultErrorEvent()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FILE_VAULT_ERROR_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("MACFileVaultErrorEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_FILE_VAULT_ERROR_FROM_SERVICE);

                                objEvent.WaitOne();

                                Log.WriteLogFile("MACFileVaultErrorEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_FILE_VAULT_ERROR_FROM_SERVICE);

                                objEvent.Reset();
                                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                // Read from the section named by the current user name, and logged
                                // before use.
                                string fileVaultErrorResponse = ConfigurationIniFile.GetInstance.Read("fileVaultError", sUserName);
                                Log.WriteLogFile("WaitForMACFilevaultErrorEvent - FileVaultErrorResponse [" + fileVaultErrorResponse + "]");
                                try
                                {
                                    Thread thread = new Thread(new ThreadStart(() =>
                                    {
                                        ShowFileVaultErrorWindow(fileVaultErrorResponse);
                                    }));
                                    // Set before Start, as the apartment state cannot change
                                    // afterwards. A failure to create or start the thread is
                                    // dropped silently by the empty catch.
                                    thread.SetApartmentState(ApartmentState.STA);
                                    thread.Start();
                                }
                                catch (Exception)
                                {
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();

                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Exception at MACFileVaultErrorEvent: " + ex.Message);
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating event (" + iRetryCounter + ") at MACFileVaultErrorEvent: " + ex.ToString());
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        #endregion

        #region Enable Windows LOGIN
        /// <summary>
        /// Waits for the allow-Windows-login event and records the setting in two places: the INI
        /// file gets "1" under the key named by the user in the AWL section, then the host
        /// preference JSON is set to true.
        /// </summary>
        private void WaitForEnableWindowsLoginEvent()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("EnableWindowsLoginErrorEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE);

                                objEvent.WaitOne();

                                Log.WriteLogFile("EnableWindowsLoginErrorEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ALLOW_WINDOWS_LOGIN_FROM_SERVICE);

                                objEvent.Reset();
                                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                                // The argument order is key, value, section, as in the other
                                // writes here, so the user name is the key, not the section.
                                ConfigurationIniFile.GetInstance.Write(sUserName, "1", "AWL");
                                // Runs after the INI write; if it throws, the INI value has
                                // already changed and the error is only logged.
                                PerformanceHostJson.GetInstance.UpdateJsonSettingPreferenceChange(PerformanceHostPreference.AllowWindowsLogin, true);
                                
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();
                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Exception at EnableWindowsLoginErrorEvent: " + ex.Message);
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating event (" + iRetryCounter + ") at EnableWindowsLoginErrorEvent: " + ex.ToString());
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        #endregion

        #region Disable Windows LOGIN
        /// <summary>
        /// Mirror of the enable listener for the block event: writes "0" for the user in the AWL
        /// section and sets AllowWindowsLogin to false in the JSON. Each listener writes without
        /// checking the other, so when both events arrive close together, whichever runs last
        /// decides the stored value.
        /// </summary>
        private void WaitForDisableWindowsLoginEvent()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("DisableWindowsLoginErrorEvent: Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE);

                                objEvent.WaitOne();

                                Log.WriteLogFile("DisableWindowsLoginErrorEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_BLOCK_WINDOWS_LOGIN_FROM_SERVICE);

                                objEvent.Reset();
                                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                                ConfigurationIniFile.GetInstance.Write(sUserName, "0", "AWL");
                                PerformanceHostJson.GetInstance.UpdateJsonSettingPreferenceChange(PerformanceHostPreference.AllowWindowsLogin, false);
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();

                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Exception at DisableWindowsLoginErrorEvent: " + ex.Message);
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating event (" + iRetryCounter + ") at DisableWindowsLoginErrorEvent: " + ex.ToString());
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        #endregion
        #region AwaitUserComputerSettingChangedEventFromService
        /// <summary>
        /// Waits for the web computer-settings change event, then applies this user's
        /// UserComputerSetting value.
        /// </summary>
        private void AwaitUserComputerSettingChangedEventFromService()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                Log.WriteLogFile("Await User ComputerSetting Changed Event Service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE);
                                objEvent.WaitOne();

                                Log.WriteLogFile("Await User ComputerSetting Changed Event Service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_WEB_COMPUTER_SETTINGS_CHANGED_FROM_SERVICE);

                                objEvent.Reset();
                                // Two-second pause after each signal before the value is read.
                                // Because the reset has already happened, a signal that arrives
                                // during the pause is kept and triggers another pass.
                                System.Threading.Thread.Sleep(2000);
                                //#3127
                                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                string computerSettingsResponse = ConfigurationIniFile.GetInstance.Read("UserComputerSetting", sUserName);
                                // The value is passed on as read, including when it is empty.
                                ApplyUserComputerSettings(computerSettingsResponse);//#3258
                                
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();

                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ at Await User ComputerSetting Changed From Service: [" + ex.ToString()+"]");
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while Await User ComputerSetting Changed Service event (" + iRetryCounter + ") at AwaitUserComputerSettingChangedEventFromService: [" + ex.ToString() + "]");
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        #endregion
        #region AwaitForAccountUpgradeEventFromService


        /// <summary>
        /// Public, unlike the other listeners. Waits for the account-upgrade event, logs the
        /// UpgradeJason value, then starts GetUserInformation on a new thread kept in the
        /// GetUserTypeThread slot. The upgrade text itself is only logged.
        /// </summary>
        public void AwaitForAccountUpgradeEventFromService()
        {
            int iRetryCounter = 0;

            while (true)
            {
                try
                {
                    using (EventWaitHandle objEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADED_FROM_SERVICE))
                    {
                        while (true)
                        {
                            try
                            {
                                //#800
                                Log.WriteLogFile("Account Upgrade event from service Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADED_FROM_SERVICE);
                                objEvent.WaitOne();

                                Log.WriteLogFile("Account Upgrade event from service Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADED_FROM_SERVICE);

                                objEvent.Reset();

                                string sUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                                // Read only for the log line below.
                                string upgraderesponse = ConfigurationIniFile.GetInstance.Read("UpgradeJason", sUserName);

                                Log.WriteLogFile("^^^^^upgrade - received [" + upgraderesponse + "]");

                                // A new thread is requested for each signal, and the listener does
                                // not wait for it before waiting again.
                                ThreadFunctions.CreateThread(GetInstance.GetUserInformation, ref GetInstance.objListOfThreads.GetUserTypeThread);
                                
                            }
                            catch (ThreadAbortException)
                            {
                                objEvent.Close();
                                
                                break;
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ AFAU [" + ex.ToString() + "]");
                                // The continue has the same effect as falling through: the loop
                                // waits again.
                                continue;
                            }
                        }
                    }

                    break;
                }
                catch (ThreadAbortException)
                {
                    // Only this listener logs its abort before leaving.
                    Log.WriteLogFile("AFAU Thread aborted");
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iRetryCounter += 1;
                    Log.WriteLogFile("Exception while creating end session event (" + iRetryCounter + ") at UpgaredInfo_ReceiveEvent: [" + ex.ToString() + "]");
                    if (iRetryCounter < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }
        #endregion
    }
}
