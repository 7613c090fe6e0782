/*
 * Runs background listeners that each block on a named event in the Windows Global namespace
 * (session start, session end, show tray, hide tray, leave note) and react by updating the tray
 * icon, status text, sticky note and the self-computer entry's viewer panels. The ini settings
 * file is the shared state: these handlers read flags such as ServiceType, InSession and the
 * multiple_conn count from it and write others back. Each listener loops forever on the thread
 * that calls it, sends UI work to the WPF Dispatcher and starts extra threads for slower steps
 * such as launching a helper process and polling for the viewer name. Also here are focus handlers
 * for the session ID and host key boxes, and two routines that choose the placeholder message and
 * setup prompts when a host or group list is empty.
 */
namespace ObriTo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Management;
    using System.Reflection;    
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using MessageBox = System.Windows.MessageBox;
    using Microsoft.Win32;
    using ObriTo.Properties;
    using System.Resources;
    using Application = System.Windows.Forms.Application;
    using System.Diagnostics;
    using System.Windows.Markup;
    using System.Windows.Media.TextFormatting;
    using Encoding = System.Text.Encoding;
    using Microsoft.Web.WebView2.Core;
    using ComboBox = System.Windows.Controls.ComboBox;
    using Point = System.Windows.Point;

    public partial class RemotePCSuit : INotifyPropertyChanged
    {
        #region Host events

        // This event is invoked by RPCService when device is going for insession
        private void HostGoingToInsession()
        {
            // The outer try catches failures outside the per-pass try, chiefly opening the named
            // handle; once it catches one, the method returns and this listener stops for good.
            try
            {
                EventWaitHandle _handleHostGoingToInsession = null;

                if (_handleHostGoingToInsession == null)
                {
                    // AutoReset means each Set releases exactly one WaitOne and the event then
                    // clears itself, so one signal drives one pass of the loop. If the named event
                    // already exists, this constructor opens that same kernel object rather than
                    // creating a separate one.
                    _handleHostGoingToInsession = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\RPCSessionStart");
                }

                // The loop has no exit, so this method holds its calling thread for the life of
                // the process and must not run on the UI thread, where it would freeze the
                // Dispatcher.
                while (true)
                {
                // The per-pass try keeps one failed pass from ending the listener; its catch logs
                // only ex.Message and the loop goes back to waiting.
                try
                {
                    RPCSuiteLog.WriteLogFile("Waiting for Host Going To Insession");
                    _handleHostGoingToInsession.WaitOne();
                    RPCSuiteLog.WriteLogFile("Host Going To Insession");
                    // CloseInstant is reset to "0" at every session start;
                    // HostComingOutOfInsession only closes the instant-access session when
                    // CloseInstant is "1", so this clears any earlier value before the new session
                    // runs.
                    ini.Write("CloseInstant", "0", "General Settings");

                    // Dispatcher.Invoke is synchronous: this thread waits until the tray and
                    // status updates have run on the UI thread, so they are in place before the
                    // worker thread below is started.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (notifyIcon != null)
                        {
                            // The tray icon changes only when InstantInSession or InSession is
                            // "1"; in every other case the icon stays as it is, although the
                            // status text and colour below still switch to connected.
                            if (ini.Read("InstantInSession", "General Settings") == "1" || ini.Read("InSession", "General Settings") == "1")
                            {
                                RPCSuiteLog.WriteLogFile("^^^^^ Host Going To Insession - Updating tray icon");
                                notifyIcon.UpdateNotifyIcon(2);
                            }

                        }


                        StatusMessageText.Text = ObriTo.Properties.strings.String_Connected;
                        StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/Connected.png", UriKind.Relative));
                        RpcHostStatusColor = Green;
                        #region RDIAddSTARTS

                        try
                        {
                                // Opens or creates the Global\RPCMultipleConnSend event and sets
                                // it. Being ManualReset, it stays signalled for every waiter until
                                // something calls Reset on it.
                                EventWaitHandle _AcceptClientToServerConnectionEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCMultipleConnSend");
                                _AcceptClientToServerConnectionEvent.Set();
                        }
                        catch (Exception ex)
                        {
                            // A failure here is only logged; the status text, image and colour
                            // already set in this callback stay as they are.
                            RPCSuiteLog.WriteLogFile(" E @ RPCMultipleConnSend [" + ex.ToString() + "]");

                        }

                        #endregion

                    }));

                    // Each session start gets its own thread for the registry lookup, helper
                    // launch, name polling and panel update, so the listener returns to WaitOne at
                    // once. The thread is not marked IsBackground, so while it runs it keeps the
                    // process alive.
                    new Thread(() =>
                    {
                        // If the registry lookup fails, these stay empty and the executable below
                        // is started by file name alone, with no folder in front.
                        string AppFolderPath = "";
                        string PathString = "";
                        string AppFolderPathWithSlash = "";
                        try
                        {
                            bool Is64BitOs = false;

                            // IntPtr.Size reports the bitness of this process: 4 bytes in a 32-bit
                            // process and 8 in a 64-bit one.
                            if (IntPtr.Size == 4)
                            {
                                Is64BitOs = false;
                            }
                            else
                            {
                                Is64BitOs = true;
                            }

                            string RegPath;
                            if (Is64BitOs)
                            {
                                // A 64-bit process reads the WOW6432Node branch, which is where
                                // Windows keeps registry keys written by 32-bit applications.
                                RegPath = "SOFTWARE\\WOW6432Node\\RemotePC";
                            }
                            else
                            {
                                RegPath = "SOFTWARE\\RemotePC";
                            }

                               // OpenSubKey opens the key read-only and returns null when it is
                               // absent, in which case the path strings keep their empty defaults.
                               using (RegistryKey regKeyvalue = Registry.LocalMachine.OpenSubKey(RegPath))
                            {
                                if (regKeyvalue != null)
                                {
                                    // The InstallPath value is read as text; the trailing
                                    // backslash added below lets the executable name be joined
                                    // straight onto it.
                                    PathString = regKeyvalue.GetValue("InstallPath").ToString();

                                    if (PathString != null)
                                    {
                                        AppFolderPath = PathString.ToString();
                                        AppFolderPathWithSlash = AppFolderPath.ToString() + "\\";
                                    }
                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            // The exception is logged and the launch is still attempted, with an
                            // empty folder prefix.
                            RPCSuiteLog.WriteLogFile("Exception @ while reading app path [" + Ex.ToString() + "]");
                        }

                       
                        // The second constructor argument is the argument string handed to the
                        // started executable, not a second program name.
                        psi = new ProcessStartInfo(AppFolderPathWithSlash + "RpcDND_Console.exe", "RPC_DND_Console.exe");
                        // UseShellExecute must be false for RedirectStandardOutput to be allowed;
                        // with it true, Start throws InvalidOperationException when output is
                        // redirected.
                        psi.UseShellExecute = false;
                        psi.RedirectStandardOutput = true;
                        psi.CreateNoWindow = true;
                        // The install folder becomes the child's working directory, so its
                        // relative paths resolve there; when the string is empty the child
                        // inherits this process's current directory.
                        psi.WorkingDirectory = AppFolderPathWithSlash;
                        // psi and proc are fields of the class, so every session start replaces
                        // the references kept from the previous one.
                        proc = new Process();
                        proc.StartInfo = psi;
                       
                       
                            try
                        {
                            // A launch failure is only logged; the name polling and panel update
                            // below run either way.
                            proc.Start();

                                RPCSuiteLog.WriteLogFile("RpcDND_Console launched successfully!!");
                            }
                            catch(Exception Ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ Launching RpcDnd_console [" + Ex.ToString() + "]");
                            }
                        
                    try
                    {
                        // The loop acts as a bounded wait: up to 8 reads 500 ms apart, about 4
                        // seconds in all, stopping at the first non-empty name, so a name written
                        // to the ini shortly after the session signal is still picked up.
                        string viewerName = string.Empty;
                        int current = 0;
                        while (current < 8)
                        {
                             // GetUserPlanTye is compared after lowercasing, so "Enterprise" and
                             // "ENTERPRISE" take the same branch.
                             if (GetUserPlanTye().ToLower().ToString() == "enterprise")
                            {
                                // For the enterprise plan FirstName under General Settings is
                                // preferred, and Viewer under ConnectedMachine is the fallback
                                // when FirstName is empty; other plans go straight to Viewer.
                                viewerName = ini.Read("FirstName", "General Settings"); //for DE12216
                                if (string.IsNullOrEmpty(viewerName))
                                {
                                    viewerName = ini.Read("Viewer", "ConnectedMachine");
                                }
                            }
                            else
                            {
                                viewerName = ini.Read("Viewer", "ConnectedMachine");
                            }

                            if (!string.IsNullOrEmpty(viewerName))
                                break;
                            else
                            {
                                Thread.Sleep(500);
                                current++;
                            }
                        }
                        // stickyNoteViewerName is a field shared with WaitingForLeaveNoteEvent,
                        // which writes it from a different ini key; the viewer panel update below
                        // runs only when this read is non-empty.
                        stickyNoteViewerName = ini.Read("Viewer", "ConnectedMachine");
                        if (!string.IsNullOrEmpty(stickyNoteViewerName))
                        {
                            stickyNoteViewerName = ini.Read("Viewer", "ConnectedMachine");
                            for (int i = 0; (string.IsNullOrEmpty(stickyNoteViewerName) && i < 10); i++)
                            {
                                stickyNoteViewerName = ini.Read("Viewer", "ConnectedMachine");
                                Thread.Sleep(500);
                            }

                            var viewerType = ini.Read("ViewerType", "ConnectedMachine");

                            // If an open sticky note already belongs to the viewer that just
                            // connected, editing is resumed. BeginInvoke queues the call without
                            // waiting, and the static string.Equals accepts null on either side.
                            if ((stickyNote != null) && (string.Equals(stickyNote.StickycomputerName, stickyNoteViewerName)))
                            {
                                var Dispatcher1 = this.Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    stickyNote.StartEditing();
                                }));
                            }

                            // Picks host entries whose ConnectionStatus equals this literal
                            // exactly, including its typographic apostrophe, so any change to that
                            // text must match character for character. ToList takes a snapshot
                            // before ForEach walks it.
                            CompleteHostList.Where(x => x.ConnectionStatus == "You’re on this computer!").ToList().ForEach(x =>
                            {
                                // Viewer panels are updated only for an entry whose MachineStatus
                                // equals the Online value of DevicePage2Status.
                                if (x.MachineStatus == (int)(DevicePage2Status.Online))
                                {

                                    #region Toast Popup Changes 

                                    try
                                    {
                                        // The extra count and machine-list logging happens only
                                        // when EnableM2OLogs is "1".
                                        if (ini.Read("EnableM2OLogs", "General Settings") == "1")
                                        {
                                            RPCSuiteLog.WriteLogFile("Connected Viewer Count10: " + ini.Read("count", "multiple_conn").ToString());
                                            RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List10: " + ini.Read("machine_list", "multiple_conn").ToString());
                                        }
                                        // The count stays a string and is matched as text: "0" or
                                        // an empty value skips the panel update entirely.
                                        string viewerCount = ini.Read("count", "multiple_conn");
                                        string[] concheckdata = null;
                                        try
                                        {
                                            // If ConnectedViewerNames throws, concheckdata stays
                                            // null and the cases below treat every viewer name as
                                            // empty.
                                            concheckdata = ConnectedViewerNames();
                                        }
                                        catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString()); }
                                        if (viewerCount != "0" && !(string.IsNullOrEmpty(viewerCount)))
                                        {

                                            // "1" and "2" fill named panels; any other non-empty
                                            // value other than "0", such as "3" or "12", falls to
                                            // the default case.
                                            switch (viewerCount)
                                            {
                                                case "1":
                                                    {
                                                        string viewerComputer = string.Empty;
                                                        // An empty array throws when index 0 is read; the
                                                        // catch below logs it and this entry is left
                                                        // unchanged.
                                                        if( concheckdata!=null)
                                                          viewerComputer = concheckdata[0] ?? string.Empty;
                                                        if (string.IsNullOrEmpty(viewerComputer))
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:1");
                                                        }
                                                        else
                                                        {
                                                            x.ViewerMachine1 = viewerComputer;
                                                            x.ViewerComputerPanel1 = Visibility.Visible;
                                                            x.ViewerComputerPanel2 = Visibility.Collapsed;
                                                            x.ViewerComputerPanel3 = Visibility.Collapsed;
                                                            RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer1 [" + viewerComputer + "]");
                                                            // With one viewer the heights are 85, 90 and 64; the
                                                            // two-viewer case raises GridHeight to 90, and the
                                                            // default case keeps 64.
                                                            x.SelfComputerGridHeight = 85;
                                                            x.SelfComputerOuterGridHeight = 90;
                                                            x.GridHeight = 64;
                                                        }
                                                        break;
                                                    }
                                                case "2":
                                                    {
                                                        string viewerComputer1 = string.Empty;
                                                        string viewerComputer2 = string.Empty;
                                                       
                                                        // If the array has only one element, reading index 1
                                                        // throws before any property of x is set, so the
                                                        // catch below logs and the entry is left as it was.
                                                        if (concheckdata != null)
                                                        {
                                                            viewerComputer1 = concheckdata[0] ?? string.Empty;
                                                            viewerComputer2 = concheckdata[1] ?? string.Empty;
                                                        }
                                                        if (string.IsNullOrEmpty(viewerComputer2))
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" Viewer2 value is empty:2");
                                                        }
                                                        if (string.IsNullOrEmpty(viewerComputer1))
                                                        {
                                                            RPCSuiteLog.WriteLogFile(" Viewer1 value is empty:2");
                                                        }
                                                        // Each panel is made visible only when its name is
                                                        // non-empty; unlike the one-viewer case, an empty
                                                        // name does not collapse its panel, so that panel
                                                        // keeps whatever visibility it had.
                                                        if (!string.IsNullOrEmpty(viewerComputer1))
                                                        {
                                                            x.ViewerMachine1 = viewerComputer1;
                                                            x.ViewerComputerPanel1 = Visibility.Visible;
                                                            RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer1 [" + viewerComputer1 + "]");
                                                        }
                                                        if (!string.IsNullOrEmpty(viewerComputer2))
                                                        {
                                                            x.ViewerMachine2 = viewerComputer2;
                                                            x.ViewerComputerPanel2 = Visibility.Visible;
                                                            RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer2 [" + viewerComputer2 + "]");
                                                        }
                                                        x.ViewerComputerPanel3 = Visibility.Collapsed;
                                                        x.SelfComputerGridHeight = 85;
                                                        x.SelfComputerOuterGridHeight = 90;
                                                        x.GridHeight = 90;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        // The default case stores the count string itself in
                                                        // ViewerMachine3, so a count of "3" shows the text
                                                        // "3" in the third panel, with only that panel
                                                        // visible.
                                                        string viewerComputer3 = string.Empty;
                                                        viewerComputer3 = viewerCount.ToString();
                                                        x.ViewerMachine3 = viewerComputer3;
                                                        x.ViewerComputerPanel1 = Visibility.Collapsed;
                                                        x.ViewerComputerPanel2 = Visibility.Collapsed;
                                                        x.ViewerComputerPanel3 = Visibility.Visible;
                                                        RPCSuiteLog.WriteLogFile("^^^ M2O : ExceuteIncRefresh :Viewer3 [" + viewerComputer3 + "]");
                                                        x.SelfComputerGridHeight = 85;
                                                        x.SelfComputerOuterGridHeight = 90;
                                                        x.GridHeight = 64;
                                                        break;
                                                    }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception @ updating viewer details in toast popup [" + ex.ToString() + "]");
                                    }
                                    #endregion
                                }
                                
                            });
                            // EndedByHost is reset to "0" only on this path, after the panel pass,
                            // when a viewer name was found.
                            ini.Write("EndedByHost", "0", "ConnectedMachine");
                        }
                        else
                        {
                            // On this path no panel changes are made and EndedByHost keeps its
                            // previous value.
                            RPCSuiteLog.WriteLogFile("Viewer name is empty, so not showing ToastPopu");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception ex Message " + ex.Message + " Stack Trace " + ex.StackTrace);
                    }
                    }).Start();

                }
                catch (Exception ex)
                {
                    // The loop continues after this, so the next signal is still handled.
                    RPCSuiteLog.WriteLogFile("Error at waitone() for GoingToInsessionEvent: " + ex.Message);
                }
                }
            }
            catch (Exception ex)
            {
                // Reached only if the handle could not be opened or something escaped the inner
                // catch; the listener then ends.
                RPCSuiteLog.WriteLogFile("E @ HGT [" + ex.ToString() + "]");
            }

        }

        // This event is invoked by RPCService to hide notification icon
        public void HideTrayEvent()
        {
            try
            {
                EventWaitHandle _handleHideTrayEvent = null;

                if (_handleHideTrayEvent == null)
                {
                    // AutoReset on Global\RPCHideTray, so each signal hides the icon once and the
                    // event rearms itself.
                    _handleHideTrayEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\RPCHideTray");
                }

                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("Waiting for HideTray Event");

                        _handleHideTrayEvent.WaitOne();
                        RPCSuiteLog.WriteLogFile("Received HideTray Event");

                        // With no notifyIcon the signal is consumed and nothing happens, including
                        // no restart of the user type thread.
                        if (notifyIcon != null)
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("Hide 23");

                            // A still-running earlier GetUserType thread is aborted before a new
                            // one is created, so UserTypeThread tracks at most one live worker.
                            if (UserTypeThread != null)
                            {
                                if (UserTypeThread.IsAlive)
                                    UserTypeThread.Abort();
                            }
                            UserTypeThread = new Thread(this.GetUserType);
                            if (UserTypeThread != null)
                            {
                                // SetApartmentState has to be called before Start; an STA thread
                                // is what WPF and COM objects need in order to be created on it.
                                UserTypeThread.SetApartmentState(ApartmentState.STA);
                                UserTypeThread.Start();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Logs the full exception text and then waits for the next HideTray
                        // signal.
                        RPCSuiteLog.WriteLogFile("Exception while waiting for HideTray Event" + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when the handle cannot be opened or an error escapes the loop; the
                // listener then ends.
                RPCSuiteLog.WriteLogFile("Exception outer catch while waiting for HideTray Event" + ex.ToString());
            }
        }

        // This event is invoked by RPCService to show notification icon
        public void ShowTrayEvent()
        {
            try
            {
                EventWaitHandle _handleShowTrayEvent = null;

                if (_handleShowTrayEvent == null)
                {
                    // AutoReset on Global\RPCShowTray, mirroring the hide listener with its own
                    // separate named event.
                    _handleShowTrayEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\RPCShowTray");
                }

                while (true)
                {
                try
                {
                    RPCSuiteLog.WriteLogFile("Waiting for ShowTray Event");

                    _handleShowTrayEvent.WaitOne();
                    RPCSuiteLog.WriteLogFile("Received ShowTray Event");
                    // The same rule as the hide listener: without a notifyIcon the signal has no
                    // effect.
                    if (notifyIcon != null)
                    {
                        // After showing the icon, GetUserType is run again on a fresh STA thread,
                        // exactly as after hiding it.
                        notifyIcon.ShowNotifyIcon();
                        if (UserTypeThread != null)
                        {
                            // Any earlier GetUserType worker still alive is aborted first, so only
                            // the newest one is referenced by UserTypeThread.
                            if (UserTypeThread.IsAlive)
                                UserTypeThread.Abort();
                        }
                        UserTypeThread = new Thread(this.GetUserType);
                        if (UserTypeThread != null)
                        {
                            UserTypeThread.SetApartmentState(ApartmentState.STA);
                            UserTypeThread.Start();
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Per-pass failures are logged and the loop returns to waiting for ShowTray.
                    RPCSuiteLog.WriteLogFile("Exception while waiting for ShowTray Event" + ex.ToString());
                }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception outer catch while waiting for ShowTray Event" + ex.ToString());
            }
        }

        /// <summary>
        /// The Object parameter fits the ParameterizedThreadStart and WaitCallback delegate shape;
        /// the body never reads it.
        /// </summary>
        private void WaitingForLeaveNoteEvent(Object obj)
        {
            try
            {
                EventWaitHandle WaitingForLeaveNoteEvent = null;

                if (WaitingForLeaveNoteEvent == null)
                {
                    // AutoReset on Global\RPCLeaveNote, so one signal opens or retargets the note
                    // once.
                    WaitingForLeaveNoteEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\RPCLeaveNote");
                }

                while (true)
                {
                        try
                        {
                    RPCSuiteLog.WriteLogFile("Waiting For LeaveNote Event");
                    WaitingForLeaveNoteEvent.WaitOne();
                    RPCSuiteLog.WriteLogFile("Leave Note Event Recvd...");

                    // Here the viewer name comes from UserName under multiple_conn, not from
                    // Viewer under ConnectedMachine as in the session-start handler; both write
                    // the same shared field.
                    stickyNoteViewerName = ini.Read("UserName", "multiple_conn");

                    // No note open: a new window is built. An open note for a different computer
                    // is retitled and reused below. An open note for the same computer is left
                    // alone.
                    if (stickyNote == null)
                    {
                        // The STA thread only blocks on Dispatcher.Invoke; the StickyNote window
                        // itself is created and owned by the Dispatcher's thread.
                        Thread StartStickyNote = new Thread(() =>
                        {
                            try
                            {
                                this.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    // The lambda reads the stickyNoteViewerName field when it
                                    // runs, not when the thread was created, so a later write to
                                    // the field before the UI thread gets here changes the name
                                    // used.
                                    stickyNote = new StickyNote(stickyNoteViewerName);
                                    stickyNote.Show();
                                    // CloseStickyNote clears the stickyNote field, so the next
                                    // leave-note signal goes down the create branch again.
                                    stickyNote.closeStickyNote += new EventHandler(CloseStickyNote);
                                }));
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception in Launching Leave Note " + ex.Message);
                            }
                        });
                        StartStickyNote.SetApartmentState(ApartmentState.STA);
                        StartStickyNote.Start();
                    }
                    else if (!(string.Equals(stickyNote.StickycomputerName, stickyNoteViewerName)))
                    {
                        Thread EditStickyNote = new Thread(() =>
                        {
                            try
                            {
                                this.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    // The header is personalised only when the name is non-empty
                                    // and does not contain "@RPCWeb"; otherwise the generic title
                                    // is shown.
                                    if (!string.IsNullOrEmpty(stickyNoteViewerName) && !stickyNoteViewerName.Contains("@RPCWeb"))
                                    {
                                        string text = stickyNoteViewerName;
                                        // Long names are cut to 15 characters plus "...": a
                                        // 20-character name becomes 18 characters and then gets
                                        // "'s Note" appended, while the tooltip below keeps the
                                        // full name.
                                        if (text.Length > 15)
                                        {
                                            text = text.Substring(0, 15) + "...";
                                        }
                                        stickyNote.Header.Text = text + "'s Note";
                                        stickyNote.Header.ToolTip = stickyNoteViewerName;
                                    }
                                    else
                                    {
                                        stickyNote.Header.Text = "Sticky Note";
                                    }
                                    // The stored computer name is updated so that a later signal
                                    // for this same viewer takes the no-change path.
                                    stickyNote.StickycomputerName = stickyNoteViewerName;
                                    stickyNote.Activate();
                                    stickyNote.StickyTextBox.Focus();
                                    // Subscribes again on each retitle; when closeStickyNote then
                                    // fires with several handlers attached, the first call closes
                                    // and clears the note and later calls find stickyNote null and
                                    // return.
                                    stickyNote.closeStickyNote += new EventHandler(CloseStickyNote);
                                }));
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception in Launching Leave Note " + ex.Message);
                            }
                        });
                        EditStickyNote.SetApartmentState(ApartmentState.STA);
                        EditStickyNote.Start();
                    }
                        }
                        catch
                        {

                        }

                    }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-pass try end up here, and the listener stops.
                RPCSuiteLog.WriteLogFile(" E @ WaitingForLeaveNoteEvent [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The null check makes repeated calls harmless, and clearing the field tells the
        /// leave-note and session handlers that no note is open.
        /// </summary>
        private void CloseStickyNote(object sender, EventArgs e)
        {
            if (stickyNote != null)
            {
                stickyNote.Close();
                stickyNote = null;
            }
        }
        
        // This event is invoked by RPCService when device is comming out of insession
        private void HostComingOutOfInsession(Object obj)
        {
            try
            {
                EventWaitHandle _handleHostComingOutOfInsession = null;

                if (_handleHostComingOutOfInsession == null)
                {
                    // AutoReset on Global\RPCSessionEnd, the counterpart of the session-start
                    // event.
                    _handleHostComingOutOfInsession = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\RPCSessionEnd");
                }
                while (true)
                {
                    try
                    {
                        _handleHostComingOutOfInsession.WaitOne();

                        
                        #region Changing icon with Insession

                         // ViewerType is cleared first, before any branch, so even the early
                         // instant-access path below resets it.
                         ini.Write("ViewerType", "0", "ConnectedMachine");  

                        RPCSuiteLog.WriteLogFile("Host coming Out of remote session");

                         // Every flag read here is trimmed, so surrounding whitespace in the ini
                         // does not change the outcome.
                         if ((ini.Read("ServiceType", "General Settings").Trim() == "1") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                         {
                            // Only when ServiceType is "1" or "3" and ServiceStarted,
                            // InstantInSession and CloseInstant are all "1" is the instant-access
                            // session closed.
                            if ((ini.Read("ServiceStarted", "General Settings").Trim() == "1") && (ini.Read("InstantInSession", "General Settings").Trim() == "1") && (ini.Read("CloseInstant", "General Settings").Trim() == "1"))
                            {
                                 // CloseInstant is cleared before closing, so a single end signal
                                 // triggers the close at most once.
                                 ini.Write("CloseInstant", "0", "General Settings");
                              
                                    // Invoke waits, so the continue below runs only after
                                    // CloseInstantAccessSession has returned and InstantInSession
                                    // has been written on the UI thread.
                                    this.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        CloseInstantAccessSession(true);
                                        ini.Write("InstantInSession", "0", "General Settings");
                            }));
                                                              
                                // Skips the tray icon, balloon, sticky note and status resets for
                                // this signal and goes straight back to waiting.
                                continue;
                            }
                            
                        }
                        // BeginInvoke queues the work without waiting, at DataBind priority, which
                        // runs below Normal items already in the Dispatcher queue; the listener
                        // may already be waiting for the next signal when this executes.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(() =>
                        {
                            if (notifyIcon != null)
                            {
                                // Icon choice: ServiceType "2" or "3", started and InSession "1"
                                // gives RPC_IS_INSESSION; started with InSession not "1" gives
                                // RPC_IS_ONLINE; not started, or any other ServiceType, gives
                                // RPC_IS_OFFLINE. For example "3", "1", "0" yields RPC_IS_ONLINE.
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        if (ini.Read("InSession", "General Settings") == "1")
                                        {
                                            RPCSuiteLog.WriteLogFile("notification icon updating RPC_IS_INSESSION in Host coming out of insession");
                                            notifyIcon.UpdateNotifyIcon((int)RPCCommunicationCodes.RPC_IS_INSESSION);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("notification icon updating RPC_IS_ONLINE in Host coming out of insession");
                                            notifyIcon.UpdateNotifyIcon((int)RPCCommunicationCodes.RPC_IS_ONLINE);
                                        }
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("notification icon updating RPC_IS_OFFLINE in Host coming out of insession");
                                        notifyIcon.UpdateNotifyIcon((int)RPCCommunicationCodes.RPC_IS_OFFLINE);
                                    }
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("notification icon updating RPC_IS_OFFLINE in Host coming out of insession");
                                    notifyIcon.UpdateNotifyIcon((int)RPCCommunicationCodes.RPC_IS_OFFLINE);
                                }
                                // The in-session menu items are hidden whichever icon was chosen,
                                // as long as notifyIcon exists.
                                notifyIcon.HideInsessionMenuItems();
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("notification icon null in Host coming out of insession");
                            }

                            // This multiple_conn count drives both the balloon close below and the
                            // sticky note editing state.
                            var showToolTip = ini.Read("count", "multiple_conn");

                            try
                            {
                                // The balloon is closed only when the count is exactly "0"; an
                                // empty count leaves it open, and any error from Close is ignored
                                // by the empty catch.
                                if ((BallonPopUp != null) && !string.IsNullOrEmpty(showToolTip) && showToolTip == "0")
                                {
                                    BallonPopUp.Close();
                                    BallonPopUp = null;
                                }
                            }
                            catch { }

                            #endregion
                            if (stickyNote != null)
                            {

                                if (ini.Read("EnableM2OLogs", "General Settings") == "1")
                                {
                                    RPCSuiteLog.WriteLogFile("Connected Viewer Count12: " + ini.Read("count", "multiple_conn").ToString());
                                    RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List12: " + ini.Read("machine_list", "multiple_conn").ToString());
                                }


                                // A non-empty count other than "0", such as "2", keeps the note in
                                // editing mode; "0" or an empty value stops editing.
                                if (showToolTip != "0" && !(string.IsNullOrEmpty(showToolTip)))
                                {
                                    stickyNote.StartEditing();
                                }
                                else
                                {
                                    stickyNote.StopEditing();
                                }
                            }
                            // Returns the status area to the ready state, the reverse of the
                            // connected text, image and colour set at session start.
                            StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;
                            StatusMessageImage.Source = new BitmapImage(new Uri("/Resources/secureicon.png", UriKind.Relative));
                            RpcHostStatusColor = RTC;
                        }));
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Error at waitone() for ComingOutOfInsessionEvent: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ HostComingOutOfInsession [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the Intellisense flag and clears both the error text and the viewer connection
        /// message when the session ID box gains focus.
        /// </summary>
        private void SessionIdBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Intellisense = true;
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
            ErrorText.Text = "";
            ViewerUnableToConnect.Text = string.Empty;
            ViewerUnableToConnect.Visibility = System.Windows.Visibility.Collapsed;

        }
        /// <summary>
        /// Hides the error text and collapses the session ID suggestion list if it is showing, so
        /// it does not stay open over the host key box.
        /// </summary>
        private void HostKeyForInstant_GotFocus(object sender, RoutedEventArgs e)
        {
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
            if (SessionIDIntellisense.Visibility == Visibility.Visible)
            {
                SessionIDIntellisense.Visibility = Visibility.Collapsed;
            }

        }
       
        #endregion

        /// <summary>
        /// Acts only when CompleteHostList is non-null. An empty list shows EmptyList, decides the
        /// setup prompts, picks NoListContent and sets App.IsListEmpty to true; a non-empty list
        /// only sets App.IsListEmpty to false.
        /// </summary>
        private void CompleteListCheck()
        {
            string FreeTrialRemainingDays = string.Empty;
            string strAccountStatus = string.Empty;

            // Collapsed first, so the prompt shows only when one of the branches below sets it
            // Visible.
            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
            UpperGrid.Visibility = System.Windows.Visibility.Visible;
            if (CompleteHostList != null)
            {
                // for DE11089
                var groupCount = 0;
                 // Any entry in GroupNamesList blocks the setup prompts below, since each of them
                 // requires groupCount to be 0.
                 groupCount = GroupNamesList.Count; // for DE11089
                if (CompleteHostList.Count <= 0)
                {
                    EmptyList.Visibility = System.Windows.Visibility.Visible;
                    strAccountStatus = string.Empty;
                    strAccountStatus = ini.Read("AccountStatus", "General Settings");
                    FreeTrialRemainingDays = string.Empty;
                    // FreeTrailDays is read from a per-user section whose name is the Username
                    // value stored under DesktopIconClick.
                    FreeTrialRemainingDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                    // Any AccountStatus other than "S", including an empty one, goes on to the
                    // prompt checks.
                    if ((strAccountStatus != "S") || (string.IsNullOrEmpty(strAccountStatus)))
                    {
                        // The prompt is considered only for accounts that are neither sub-admin
                        // nor sub-user, whose trial-days value is not "0" and that have no groups.
                        if (App.IsSubAdmin != true && App.IsSubUser != true && FreeTrialRemainingDays != "0"&& groupCount==0)
                        {
                            // Only when App.ProductName equals this literal product string is the
                            // prompt allowed; otherwise both setup prompts are collapsed.
                            if ("RemotePC" == App.ProductName)
                            {
                                // Visible unless ServiceType is "2" or "3" and ServiceStarted is
                                // "1". For example ServiceType "1" shows it, "2" with
                                // ServiceStarted "0" shows it, and "3" with ServiceStarted "1"
                                // hides it.
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                }
                                else
                                    SetupUAccessForNoHost.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    // Message priority: an active search wins, then no internet, then
                    // NoHostForUser; when none of these holds, the NO_COMPUTERS text is used.
                    if (isSearch) //Added for search functionality
                        NoListContent = ObriTo.Properties.strings.String_NoSearchResult;
                    else if (noInternet)
                        NoListContent = ObriTo.Properties.strings.String_NoInternetAvailable;
                    else if (NoHostForUser)
                    {
                        // List "0" selects the not-added-yet message; any other value, including
                        // empty, selects NO_COMPUTERS.
                        if (ini.Read("List", "General Settings") == "0")
                            NoListContent = ObriTo.Properties.strings.NO_COMPUTERS_ADDED_YET;
                        else
                            NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;
                        // The group prompt path needs all of these: the service is not a started
                        // type "2" or "3", the user is IsUser or IsSuperAdmin, the product name
                        // matches, the host list is empty and ShowDefaultGroup for this user is
                        // not "True".
                        if (!(((ini.Read("ServiceType", "General Settings") == "2") || (ini.Read("ServiceType", "General Settings") == "3")) && (ini.Read("ServiceStarted", "General Settings") == "1"))
                            && (App.IsUser || App.IsSuperAdmin) && ("RemotePC" == App.ProductName) && (CompleteHostList.Count <= 0) && (ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick")) != "True"))
                        {
                            //DE8286
                            if ("RemotePC" == App.ProductName)
                            {

                                FreeTrialRemainingDays = string.Empty;
                                // The trial-days value is read again from the same per-user
                                // section before the nested checks.
                                FreeTrialRemainingDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                                if ((strAccountStatus != "S") || (string.IsNullOrEmpty(strAccountStatus)))
                                {
                                    if ((FreeTrialRemainingDays != "0") && (groupCount == 0) ) 
                                    {

                                        if ("RemotePC" == App.ProductName)
                                        {
                                            if (App.IsUser || App.IsSuperAdmin)
                                            {
                                                // Within this branch both prompts become visible
                                                // together, and they are collapsed together only
                                                // when the trimmed ServiceType is "2" or "3" and
                                                // ServiceStarted is "1".
                                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                                                {
                                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                                    }
                                                    else
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                    }
                                                }
                                                else
                                                {
                                                    SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                    SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                            SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                        NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;

                    // App.IsListEmpty is a flag on App, visible outside this class, and is set on
                    // both branches whenever the host list is non-null.
                    App.IsListEmpty = true;
                }
                else
                {
                    App.IsListEmpty = false;
                }
            }
        }

        /// <summary>
        /// Makes the same decisions as CompleteListCheck, but tests ClonedObsColGrpHostListData for
        /// emptiness and also uses its count as groupCount, so inside the empty branch groupCount
        /// is always 0.
        /// </summary>
        private void CompleteListCheck_test()
        {
            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
            UpperGrid.Visibility = System.Windows.Visibility.Visible;
            if (ClonedObsColGrpHostListData != null)
            {
                //for DE11089
                var groupCount = 0;
                // The cloned list's own count stands in for the group count that CompleteListCheck
                // takes from GroupNamesList.
                groupCount = ClonedObsColGrpHostListData.Count;  // for DE11089

                if (ClonedObsColGrpHostListData.Count <= 0)
                {
                    EmptyList.Visibility = System.Windows.Visibility.Visible;
                    var strAccountStatus = string.Empty;
                    strAccountStatus = ini.Read("AccountStatus", "General Settings");
                    var FreeTrialRemainingDays = string.Empty;
                    FreeTrialRemainingDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                    // The same account-status rule as above: any value other than "S", including
                    // empty, continues to the prompt checks.
                    if ((strAccountStatus != "S") || (string.IsNullOrEmpty(strAccountStatus)))
                    {
                        if (App.IsSubAdmin != true && App.IsSubUser != true && FreeTrialRemainingDays != "0" && groupCount==0)
                        {
                            if ("RemotePC" == App.ProductName)
                            {
                                // Same visibility table as CompleteListCheck: the prompt is hidden
                                // only for a started ServiceType "2" or "3".
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                                {
                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                    {
                                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                }
                                else
                                    SetupUAccessForNoHost.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    // Same message priority as in CompleteListCheck: search, then no internet,
                    // then NoHostForUser, then NO_COMPUTERS.
                    if (isSearch) //Added for search functionality
                        NoListContent = ObriTo.Properties.strings.String_NoSearchResult;
                    else if (noInternet)
                        NoListContent = ObriTo.Properties.strings.String_NoInternetAvailable;
                    else if (NoHostForUser)
                    {
                        if (ini.Read("List", "General Settings") == "0")
                            NoListContent = ObriTo.Properties.strings.NO_COMPUTERS_ADDED_YET;
                        else
                            NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;
                        // This condition still checks CompleteHostList.Count rather than the
                        // cloned list, so the group prompts here depend on both lists being empty.
                        if (!(((ini.Read("ServiceType", "General Settings") == "2") || (ini.Read("ServiceType", "General Settings") == "3")) && (ini.Read("ServiceStarted", "General Settings") == "1"))
                            && (App.IsUser || App.IsSuperAdmin) && ("RemotePC" == App.ProductName) && (CompleteHostList.Count <= 0) && (ini.Read("ShowDefaultGroup", ini.Read("Username", "DesktopIconClick")) != "True"))
                        {
                            //DE8286
                            if ("RemotePC" == App.ProductName)
                            {

                                FreeTrialRemainingDays = string.Empty;
                                FreeTrialRemainingDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                                if ((strAccountStatus != "S") || (string.IsNullOrEmpty(strAccountStatus)))
                                {
                                    // Because groupCount equals the cloned list's count, which is
                                    // 0 in this branch, only the trial-days value can block this
                                    // step.
                                    if ((FreeTrialRemainingDays != "0") && (groupCount==0)) // Key Bug - 26539 // DE10218
                                    {

                                        if ("RemotePC" == App.ProductName) 
                                        {
                                            if (App.IsUser || App.IsSuperAdmin)
                                            {
                                                // Both prompts are shown together unless the trimmed
                                                // ServiceType is "2" or "3" with ServiceStarted "1",
                                                // which collapses both.
                                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2") || (ini.Read("ServiceType", "General Settings").Trim() == "3"))
                                                {
                                                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                                    }
                                                    else
                                                    {
                                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                    }
                                                }
                                                else
                                                {
                                                    SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                                    SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                            SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                        NoListContent = ObriTo.Properties.strings.NO_COMPUTERS;

                    // App.IsListEmpty follows the cloned list here, so whichever of the two checks
                    // ran last decides the flag's value.
                    App.IsListEmpty = true;
                }
                else
                {
                    App.IsListEmpty = false;
                }
            }
        }
    }
}
