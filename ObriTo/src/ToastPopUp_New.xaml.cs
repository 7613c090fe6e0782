/*
 * Shows a small topmost popup in the corner of the host screen that lists connected viewers and
 * carries two whiteboard toolbars driving one shared ink overlay window. Viewer data comes from
 * the multiple_conn section of an ini file, parsed at construction and then every 10 seconds on a
 * dispatcher timer. Three background threads wait on named global events: one for end of session,
 * which raises CloseConnectionEvent; one that switches to the whiteboard layout; and one that
 * reads a JSON command file and applies pen, eraser, clear or capture commands. Those threads and
 * the toolbar handlers share the overlay, toolSelected and the tool flags, with thread work
 * marshalled through the UI dispatcher. Closing the window closes the overlay and aborts the
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SysPath = System.IO.Path;
using WPFColorConverter = System.Windows.Media.ColorConverter;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ToastPopUp_New.xaml
    /// </summary>
    public partial class ToastPopUp_New : Window
    {
        #region Delegates and Events

        public event EventHandler<EventArgs> ClosedByUser;
        /// <summary>
        /// Public delegate field rather than an event. WaitEndSessionEvent invokes it on its own
        /// background thread with null sender and null args each time the end-session signal
        /// arrives, so handlers must marshal any UI work themselves. If nothing was assigned, that
        /// invoke throws inside the waiter loop.
        /// </summary>
        public EventHandler CloseConnectionEvent;
        /// <summary>
        /// Invoked directly by ChatButton_MouseLeftButtonDown with the clicked element and the
        /// mouse args, so it must be assigned before the chat button can be used.
        /// </summary>
        public EventHandler StartChatEvent;

        /// <summary>
        /// Parameterless delegate type that lets Refresh pass an empty anonymous method to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void NoArgDelegate();

        /// <summary>
        /// Raises ClosedByUser with this window as sender; the null check makes raising it without
        /// subscribers a no-op.
        /// </summary>
        protected virtual void OnClosedByUser(EventArgs e)
        {
            if (this.ClosedByUser != null)
            {
                ClosedByUser(this, e);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Compact form shown in place of this window when its IsHide is false. Show, Hide and
        /// imgHideButton route between the two forms, and the Closed handler closes it and clears
        /// the field.
        /// </summary>
        public HideToastPopUp objHideToastPopUp;

        /// <summary>
        /// Created only when the ini connection count is present and not "0"; it ticks every 10
        /// seconds on the UI thread and reparses the viewer list each time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer Timer;

        /// <summary>
        /// Name of the global manual-reset event opened by WaitForWhiteBoardToolEvent; the thread
        /// reads this field once when it starts, so it must hold the name before the thread runs.
        /// </summary>
        private string WhiteBoardToolEvent = "Global\\WH_RPCWhiteboardToolEvent";
        /// <summary>
        /// Full localized name of the last tool picked in either toolbar, never the shortened
        /// label, or empty before any pick. HideToggleButton_Checked compares it against the
        /// localized names to restore that tool.
        /// </summary>
        private string toolSelected = string.Empty;

        /// <summary>
        /// Singleton window that lists every viewer; the view-all handler fetches Instance again
        /// before each use.
        /// </summary>
        DisplayConnectedViewerWindow launchWindow = DisplayConnectedViewerWindow.Instance;

        /// <summary>
        /// Whether the host whiteboard toolbar is open; OpenWhiteBoard flips it and
        /// HostToolbarClose clears it.
        /// </summary>
        public bool ShowHostWhiteBoardToolbar = false;
        /// <summary>
        /// False until the overlay has been shown once. OpenWhiteBoard uses it to choose between
        /// first-time setup with no tool and restoring the last tool; the host toolbar close
        /// handler resets it.
        /// </summary>
        public bool ShowCanvas = false;
        /// <summary>
        /// Last tool chosen in either toolbar. The click handlers set exactly one of the three and
        /// clear the others, and OpenWhiteBoard reads them in cursor, pen, eraser order.
        /// </summary>
        private bool cursorChecked = false;
        private bool penChecked = false;
        private bool eraserChecked = false;

        /// <summary>
        /// Main application window: it owns and is dimmed behind the viewer list dialog, and is
        /// asked about network availability before a viewer is disconnected.
        /// </summary>
        private RemotePCSuit objRemotePCSuit;
        private WhiteboardCapturePopUp objWhiteboardCapturePopUp;
        /// <summary>
        /// Ink overlay window shared by both toolbars and by the remote tool commands; its
        /// InkCanvas holds the strokes, editing mode, eraser shape and drawing attributes.
        /// </summary>
        public GalviRio.WhiteboardCanvas Whiteboard = new GalviRio.WhiteboardCanvas();

        /// <summary>
        /// Waiter threads for the tool, open-whiteboard and end-session signals. InitializeThreads
        /// starts them and the Closed handler aborts any that are still alive.
        /// </summary>
        private System.Threading.Thread WhiteBoardToolThread;
        private System.Threading.Thread WhiteBoardEventThread;
        private System.Threading.Thread EndSessionEventThread;

        /// <summary>
        /// ini holds the connection settings (the multiple_conn section, ViewerType, Viewer and the
        /// per-viewer capture setting); json is used here only for Jsonpath, the command file read
        /// by WaitForWhiteBoardToolEvent.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        IniFile json = new IniFile("RPCWhiteboard.txt");

        /// <summary>
        /// Filled by InitializeDefaultListData and bound by LoadData to both toolbars, so the two
        /// panels list the same item objects.
        /// </summary>
        private List<SolidColorBrush> solidColorList;
        private List<SizeItem> sizeItemList;
        private List<SizeItem> eraserSizeItemList;

        /// <summary>
        /// Pairs of viewer name and session id parsed from the ini machine_list. The list is
        /// cleared and rebuilt on each refresh, and an exact duplicate pair is kept once.
        /// </summary>
        public List<KeyValuePair<string, string>> MachineListDict = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Viewer names by their position in machine_list. A slot stays null for an empty or
        /// duplicate entry, which GenerateConnectedMachineList turns into empty text.
        /// </summary>
        public string[] ViewernamesArray;
        #endregion

        #region Constructor
        /// <summary>
        /// Links the popup to the main window, builds toolbar data, starts the waiter threads and,
        /// when the ini counts any viewers, fills the list at once and then every 10 seconds. An
        /// exception at any step skips the remaining setup and is only logged, leaving a partly
        /// set-up window.
        /// </summary>
        public ToastPopUp_New(RemotePCSuit rpc)
        {
            try
            {
                // InitializeComponent must run first, because every later step touches named XAML
                // elements.
                InitializeComponent();
                this.objRemotePCSuit = rpc;
                this.objHideToastPopUp = new HideToastPopUp(this);

                // Keeps the popup in the bottom-right corner after a resolution or monitor change.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

                TextBoxShortDescription.Text = ObriTo.Properties.strings.String_RemotelyAccessedBy;
                TextBoxShortDescription.ToolTip = TextBoxShortDescription.Text;
                TextBoxShortDescription.Margin = new Thickness(15.0, 10.0, 0.0, 45.0);
                // Labels are shortened before anything reads them; the tool click handlers depend
                // on the "..." marker this leaves.
                DisplayControlsContentWithDots();
                // The lists are bound before the tool thread starts, so a pen command arriving
                // right away can already index colorList.Items.
                LoadData();
                InitializeThreads();

                #region Timer for Refreshing Connected Machine List
                // A missing key reads as null and becomes empty, so neither a missing count nor
                // "0" starts the timer.
                string multipleConnectionValue = this.ini.Read("count", "multiple_conn") ?? string.Empty;
                if (multipleConnectionValue != "0" && !string.IsNullOrEmpty(multipleConnectionValue))
                {
                    try
                    {
                        // Filling the list here avoids an empty popup until the first 10-second
                        // tick.
                        RefreshConnectedMachineList(null, null);
                        Timer = new System.Windows.Threading.DispatcherTimer();
                        Timer.Interval = TimeSpan.FromSeconds(10);
                        Timer.Tick += new EventHandler(RefreshConnectedMachineList);
                        Timer.Start();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception in Refreshconnected list running timer: " + ex.ToString());
                    }

                }
                #endregion Timer for Refreshing List
                #region Linux
                // String.Compare returns 0 only for an exact match, so only the ViewerType value
                // "6", logged as the Linux popup, hides chat and the host whiteboard icon and
                // narrows the grid to 300.
                if (String.Compare(ini.Read("ViewerType", "ConnectedMachine"), "6") == 0)
                {
                    RPCSuiteLog.WriteLogFile("Linux Toast Popup");
                    ChatButton.Visibility = Visibility.Hidden;
                    HostWhiteboardToolbarIcon.Visibility = Visibility.Hidden;

                    MainGrid.Width = 300.0;
                }
                #endregion
                #region WB
                // InitializeThreads has normally set this field already, so this block starts the
                // tool thread only when that step left it null.
                if (WhiteBoardToolThread == null)
                {
                    WhiteBoardToolEvent = "Global\\WH_RPCWhiteboardToolEvent";
                    WhiteBoardToolThread = new Thread(WaitForWhiteBoardToolEvent);
                    WhiteBoardToolThread.Start();
                }
                #endregion
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @Constructor: " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Shortens the first toolbar's labels. Pen text longer than 3 characters keeps 2 plus
        /// "...", cursor and eraser text longer than 6 keeps 3 plus "...", and the full localized
        /// name goes into the tooltip. A 7-character cursor label becomes 6 characters: 3 letters
        /// and the dots. DrawGroup_Click reads the tooltip back whenever it sees the dots. Any
        /// exception is only logged.
        /// </summary>
        private void DisplayControlsContentWithDots()
        {

            try
            {
                if (this.PenText.Text.Length > 3)
                {
                    this.PenText.Text = string.Concat(this.PenText.Text.Substring(0, 2), "...");
                    this.PenText.ToolTip = ObriTo.Properties.strings.String_Pen;
                }
                else
                {
                    this.PenText.Text = this.PenText.Text;
                }
                if (this.CursorText.Text.Length > 6)
                {
                    this.CursorText.Text = string.Concat(this.CursorText.Text.Substring(0, 3), "...");
                    this.CursorText.ToolTip = ObriTo.Properties.strings.String_Cursor;
                }
                else
                {
                    this.CursorText.Text = this.CursorText.Text;
                }
                if (this.EraserText.Text.Length > 6)
                {
                    this.EraserText.Text = string.Concat(this.EraserText.Text.Substring(0, 3), "...");
                    this.EraserText.ToolTip = ObriTo.Properties.strings.String_Eraser;
                }
                else
                {
                    this.EraserText.Text = this.EraserText.Text;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @DisplayControlsContentWithDots: " + ex.ToString());
            }
        }

        /// <summary>
        /// Hides Window.Show with new, so only calls made through a ToastPopUp_New reference take
        /// this path. When IsHide is true the full popup is shown topmost and unowned, and the
        /// element that had keyboard focus before showing gets it back; otherwise the compact
        /// HideToastPopUp is shown instead.
        /// </summary>
        public new void Show()
        {
            if (objHideToastPopUp.IsHide)
            {
                IInputElement focusedElement = Keyboard.FocusedElement;
                Topmost = true;
                base.Show();
                this.Owner = null;
                this.Closed += new EventHandler(this.NotificationWindowClosed);

                // The type test is false for null, so focus is restored only when some element
                // held it.
                if (focusedElement is IInputElement)
                {
                    focusedElement.Focusable = true;
                    Keyboard.Focus(focusedElement);
                }
            }
            else
            {
                objHideToastPopUp.Show();
            }
        }

        /// <summary>
        /// Hides the compact form as well, so neither form stays on screen.
        /// </summary>
        public new void Hide()
        {
            objHideToastPopUp.Hide();
            base.Hide();
        }
        /// <summary>
        /// Starts each of the three waiter threads in a single-threaded apartment, but only when
        /// its field is null or the old thread has ended, so calling this again does not duplicate
        /// live threads. Each start has its own try, so one failure does not stop the others.
        /// </summary>
        private void InitializeThreads()
        {
            #region WhiteBoardToolThread
            try
            {
                if ((WhiteBoardToolThread == null) || ((WhiteBoardToolThread != null) && (!WhiteBoardToolThread.IsAlive)))
                {
                    WhiteBoardToolThread = new Thread(WaitForWhiteBoardToolEvent);
                    WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardToolThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardToolThread -ToastPopUp_New [" + ex.ToString() + "]");
            }
            #endregion

            #region WhiteBoardEventThread
            try
            {
                if ((WhiteBoardEventThread == null) || ((WhiteBoardEventThread != null) && (!WhiteBoardEventThread.IsAlive)))
                {
                    WhiteBoardEventThread = new Thread(WaitForOpenWhiteBoardEvent);
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex.ToString() + "]");
            }
            #endregion

            #region EndSessionEventThread
            try
            {
                if ((EndSessionEventThread == null) || ((EndSessionEventThread != null) && (!EndSessionEventThread.IsAlive)))
                {
                    EndSessionEventThread = new Thread(WaitEndSessionEvent);
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex.ToString() + "]");
            }
            #endregion EndSessionEvent

        }

        /// <summary>
        /// SystemEvents_DisplaySettingsChanged
        /// </summary>
        /// <param name="sender">Argument sender</param>
        /// <param name="e">Argument e</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            DisplayAtRightCornerBottom();
        }

        /// <summary>
        /// DisplayAtRightCorner
        /// </summary>
        private void DisplayAtRightCornerBottom()
        {
            // Puts the window's bottom-right corner at the work area's width and height. With a
            // 1920 by 1040 work area and a 300 by 150 window, Left becomes 1620 and Top 890.
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            this.Top = SystemParameters.WorkArea.Height - this.Height;
        }

        private void NotificationWindowClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs from the constructor and on each timer tick. A count of "0" closes the popup.
        /// Otherwise machine_list is split on '|' into entries of the form id,name:
        /// "S1,ViewerA|S2,ViewerB" gives the pairs (ViewerA, S1) and (ViewerB, S2) and puts ViewerA
        /// and ViewerB in slots 0 and 1. The count then decides which rows show, and the UI is
        /// flushed.
        /// </summary>
        private void RefreshConnectedMachineList(object sender, EventArgs e)
        {
            string multipleConnectionValue = this.ini.Read("count", "multiple_conn") ?? string.Empty;
            if (multipleConnectionValue == "0")
            {
                // After Close, the next test is false for "0", so nothing more runs in this call.
                this.Close();
            }
            if (multipleConnectionValue != "0" && !string.IsNullOrEmpty(multipleConnectionValue))
            {
                try
                {
                    string machinelist = this.ini.Read("machine_list", "multiple_conn");
                    if (!string.IsNullOrEmpty(machinelist))
                    {
                        // Cleared only when a new list exists; an empty machine_list keeps the
                        // previous pairs and names.
                        MachineListDict.Clear();
                        string[] viewerlist = machinelist.Split('|');
                        if (viewerlist != null)
                        {
                            // Sized by the number of entries, including the empty one a trailing
                            // '|' leaves, so slot i always matches entry i.
                            ViewernamesArray = new string[viewerlist.Length];

                            for (int i = 0; i < viewerlist.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(viewerlist[i]))
                                {
                                    // An entry without a comma makes viewerdata[1] throw. The
                                    // outer catch logs it and skips the rest of the list, the row
                                    // update and the flush for this call.
                                    string[] viewerdata = viewerlist[i].Split(',');

                                    if (viewerdata != null)
                                    {
                                        // An exact duplicate pair is stored once and its slot is
                                        // left null, though the label below is still written.
                                        if (!MachineListDict.Contains(new KeyValuePair<string, string>(viewerdata[1], viewerdata[0])))
                                        {
                                            MachineListDict.Add(new KeyValuePair<string, string>(viewerdata[1], viewerdata[0]));
                                            ViewernamesArray[i] = viewerdata[1];
                                        }

                                        try
                                        {
                                            // The first two entries are written to the labels
                                            // here, but GenerateConnectedMachineList rewrites them
                                            // from the array according to the count.
                                            if (i == 0)
                                            {
                                                this.Viewer1.Text = viewerdata[1];
                                                this.Viewer1.ToolTip = viewerdata[1];
                                            }
                                            else if (i == 1)
                                            {
                                                this.Viewer2.Text = viewerdata[1];
                                                this.Viewer2.ToolTip = viewerdata[1];
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            RPCSuiteLog.WriteLogFile("E @ RCM [" + ex.ToString() + "]");
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // Also runs when machine_list was empty, using the names kept from the
                    // previous call.
                    GenerateConnectedMachineList();
                    try
                    {
                        Refresh(this.MainGrid);
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception in refreshing toastpopup: " + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Queues an empty delegate at ApplicationIdle priority and waits for it, so the dispatcher
        /// first handles all pending higher-priority work such as layout and rendering; the labels
        /// changed by the caller are drawn before this returns. Any exception is ignored.
        /// </summary>
        private static void Refresh(DependencyObject obj)
        {
            try
            {
                obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, (NoArgDelegate)delegate { });
            }
            catch (Exception) { }
        }
        /// <summary>
        /// generate viewer name list after parsing the ini values
        /// </summary>
        private void GenerateConnectedMachineList()
        {
            try
            {
                // Nothing happens until a list has been parsed, because the array is null before
                // then. The count is read again rather than taken from the caller: "1" shows only
                // the first row, "2" both rows with names from slots 0 and 1, and any other
                // nonzero text, such as "3", hides both and shows the view-all row with the count
                // as its text.
                if (ViewernamesArray != null)
                {
                    #region ini check
                    string multipleConnectionValue = this.ini.Read("count", "multiple_conn") ?? string.Empty;
                    if (multipleConnectionValue != "0" && !string.IsNullOrEmpty(multipleConnectionValue))
                    {
                        if (multipleConnectionValue == "1")
                        {
                            Viewer1.Text = ViewernamesArray[0] ?? string.Empty;
                            Viewer1.ToolTip = ViewernamesArray[0] ?? string.Empty;
                            Viewer2.Text = string.Empty;
                            ShowViewer1Toastpop.Visibility = Visibility.Visible;
                            ShowViewer2Toastpop.Visibility = Visibility.Collapsed;
                            ShowViewerViewAllToastpop.Visibility = Visibility.Collapsed;
                        }
                        else if (multipleConnectionValue == "2")
                        {
                            Viewer1.Text = ViewernamesArray[0] ?? string.Empty;
                            Viewer2.Text = ViewernamesArray[1] ?? string.Empty;
                            Viewer1.ToolTip = ViewernamesArray[0] ?? string.Empty;
                            Viewer2.ToolTip = ViewernamesArray[1] ?? string.Empty;
                            ShowViewer1Toastpop.Visibility = Visibility.Visible;
                            ShowViewer2Toastpop.Visibility = Visibility.Visible;
                            ShowViewerViewAllToastpop.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            Viewer3.Text = Convert.ToString(multipleConnectionValue);
                            Viewer1.Text = string.Empty;
                            Viewer2.Text = string.Empty;
                            ShowViewer1Toastpop.Visibility = Visibility.Collapsed;
                            ShowViewer2Toastpop.Visibility = Visibility.Collapsed;
                            ShowViewerViewAllToastpop.Visibility = Visibility.Visible;
                        }
                    }
                    else if (multipleConnectionValue == "0")
                    {
                        this.Close();
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GenerateConnectedMachineList: " + ex.ToString());
            }
        }
        /// <summary>
        /// Loops for the life of the window on its own thread. It opens or creates the global
        /// end-session event, waits, and on each signal resets it and calls CloseConnectionEvent
        /// from this thread. Failures while waiting reopen the handle; failures while opening it
        /// are retried at most 5 times.
        /// </summary>
        private void WaitEndSessionEvent()
        {
            int loopCount = 0;
            while (true)
            {
                EventWaitHandle Event_EndSession = null;
                try
                {
                    Event_EndSession = null;
                    if (Event_EndSession == null)
                    {
                        // A named EventWaitHandle opens the existing event when there is one and
                        // otherwise creates it unsignaled; the Global\ prefix puts the name in the
                        // namespace shared by all sessions.
                        Event_EndSession = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndSessionEvent");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitEndSessionEvent: Waiting");

                            Event_EndSession.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitEndSessionEvent Received");

                            // The reset is required: a manual-reset event stays signaled, so
                            // without it WaitOne would return at once on every pass.
                            Event_EndSession.Reset();

                            CloseConnectionEvent.Invoke(null, null);

                        }
                        catch (ThreadAbortException)
                        {
                            // An Abort from the Closed handler lands here while the thread is
                            // blocked in WaitOne; the handle is closed and the thread ends.
                            Event_EndSession.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            // A failure while waiting or in the handler closes the handle and
                            // breaks to the outer loop, which opens a new handle and waits again.
                            // This path never raises loopCount, so it retries without limit.
                            Event_EndSession.Close();
                            RPCSuiteLog.WriteLogFile("Exception at WaitEndSessionEvent 1: " + ex.Message);
                            break;
                        }

                    }
                }
                catch (ThreadAbortException ex)
                {
                    Event_EndSession.Close();
                    RPCSuiteLog.WriteLogFile("Exception at WaitEndSessionEvent 2: " + ex.Message);
                    break;
                }
                catch (Exception e)
                {
                    // Only failures to open the handle are counted. Each waits a second, and the
                    // fifth (loopCount 5, where 5 < 5 is false) ends the thread for good.
                    Thread.Sleep(1000);
                    loopCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitEndSessionEvent  (" + loopCount + ") at WaitEndSessionEvent: " + e.ToString());
                    if (loopCount < 5) continue;
                    break;
                }
            }
        }
        /// <summary>
        /// Same open, wait, reset loop as WaitEndSessionEvent, for the open-whiteboard event. Each
        /// signal switches the popup to its whiteboard layout on the UI thread: whiteboard grid on,
        /// main grid collapsed, overlay shown with its ink hidden, the three tool buttons checked,
        /// the popup shown at 290 by 170, and the cross cursor applied.
        /// </summary>
        private void WaitForOpenWhiteBoardEvent()
        {
            int loopCount = 0;
            while (true)
            {
                EventWaitHandle Event_Whiteboard = null;
                try
                {
                    Event_Whiteboard = null;
                    if (Event_Whiteboard == null)
                    {
                        Event_Whiteboard = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOpenWhiteBoardEvent");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("OpenWhiteBoardEvent: Waiting");

                            Event_Whiteboard.WaitOne();
                            RPCSuiteLog.WriteLogFile("OpenWhiteBoardEvent Received");

                            Event_Whiteboard.Reset();

                            // Invoke blocks this thread until the UI work is done. With no current
                            // Application or dispatcher, the null-conditional calls skip the work
                            // and the signal is just consumed.
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                #region ShowWhiteBoard
                                WBoardGrid.Visibility = Visibility.Visible;

                                MainToastPopupGrid.Visibility = Visibility.Collapsed;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                Whiteboard.Show();
                                Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
                                Cursor.IsChecked = true;

                                Pen.IsChecked = true;
                                Eraser.IsChecked = true;
                                // Goes through this class's Show, so IsHide decides whether the
                                // full popup or the compact one appears.
                                this.Show();
                                this.Width = 290;
                                this.Height = 170;
                                Mouse.OverrideCursor = CrossCursor();
                                #endregion
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            Event_Whiteboard.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Waits a second before the handle is reopened, which limits how fast
                            // a failing UI action can repeat.
                            Thread.Sleep(1000);
                            Event_Whiteboard.Close();
                            RPCSuiteLog.WriteLogFile("Exception at WaitForOpenWhiteBoardEvent 1: " + ex.Message);
                            break;
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    Event_Whiteboard.Close();
                    RPCSuiteLog.WriteLogFile("Exception at WaitForOpenWhiteBoardEvent 2: " + ex.Message);
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    loopCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForOpenWhiteBoardEvent  (" + loopCount + ") at WaitForOpenWhiteBoardEvent: " + e.Message);
                    if (loopCount < 5) continue;
                    break;
                }
            }
        }


        /// <summary>
        /// Toggles the host toolbar. Opening it the first time shows the overlay with its ink
        /// hidden and no tool; later openings restore the cross cursor and the tool recorded in
        /// cursorChecked, penChecked or eraserChecked, and show the ink. Closing unchecks the tools
        /// and hides the ink but keeps the strokes and ShowCanvas. Both paths then shorten both
        /// toolbars' labels.
        /// </summary>
        public void  OpenWhiteBoard()
        {
            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            if (!ShowHostWhiteBoardToolbar)
            {
                HideToggleButton.IsChecked = false;

                WhiteBoardGridBorder.BorderThickness = new Thickness(1);
                ShowHostWhiteBoardToolbar = true;
                HostWhiteboardToolbarIcon.Visibility = Visibility.Hidden;
                PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
                if (!ShowCanvas)
                {
                    ShowCanvas = true;
                    Whiteboard.InkCanvas.Background = Brushes.Transparent;
                    Whiteboard.Show();
                    Whiteboard.InkCanvas.Visibility = Visibility.Hidden;

                    Cursor.IsChecked = false;
                    Pen.IsChecked = false;
                    Eraser.IsChecked = false;
                }
                else
                {
                    Mouse.OverrideCursor = CrossCursor();
                    if (cursorChecked)
                    {
                        Cursor.IsChecked = true;
                    }
                    else if (penChecked)
                    {
                        Pen.IsChecked = true;

                    }
                    else if (eraserChecked)
                    {

                        Eraser.IsChecked = true;
                    }
                    Whiteboard.Visibility = Visibility.Visible;
                    Whiteboard.InkCanvas.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Cursor.IsChecked = false;
                Pen.IsChecked = false;
                Eraser.IsChecked = false;
                WhiteBoardGridBorder.BorderThickness = new Thickness(0);
                HideToggleButton.IsChecked = false;
                Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
                ShowHostWhiteBoardToolbar = false;
                PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Hidden;
                HostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
            }
            // Labels longer than the limit are cut, and the full localized name goes into the
            // tooltip. For a 5-character pen label, the text becomes its first 2 characters plus
            // "...".
            if (this.PenText.Text.Length > 3)
            {
                this.PenText.Text = string.Concat(this.PenText.Text.Substring(0, 2), "...");
                this.PenText.ToolTip = ObriTo.Properties.strings.String_Pen;
            }
            else
            {
                this.PenText.Text = this.PenText.Text;
            }
            // Repeated calls leave labels stable: a cursor label already cut to 3 letters plus
            // dots is 6 characters, not over 6, so it stays, and a cut pen label is 5 characters,
            // over 3, but cutting it again gives the same text.
            if (this.CursorText.Text.Length > 6)
            {
                this.CursorText.Text = string.Concat(this.CursorText.Text.Substring(0, 3), "...");
                this.CursorText.ToolTip = ObriTo.Properties.strings.String_Cursor;
            }
            else
            {
                this.CursorText.Text = this.CursorText.Text;
            }
            if (this.EraserText.Text.Length > 6)
            {
                this.EraserText.Text = string.Concat(this.EraserText.Text.Substring(0, 3), "...");
                this.EraserText.ToolTip = ObriTo.Properties.strings.String_Eraser;
            }
            else
            {
                this.EraserText.Text = this.EraserText.Text;
            }
            // The second toolbar's labels get the same limits, which DrawGroup1_Click relies on.
            if (this.PenText1.Text.Length > 3)
            {
                this.PenText1.Text = string.Concat(this.PenText1.Text.Substring(0, 2), "...");
                this.PenText1.ToolTip = ObriTo.Properties.strings.String_Pen;
            }
            else
            {
                this.PenText1.Text = this.PenText1.Text;
            }
            if (this.CursorText1.Text.Length > 6)
            {
                this.CursorText1.Text = string.Concat(this.CursorText1.Text.Substring(0, 3), "...");
                this.CursorText1.ToolTip = ObriTo.Properties.strings.String_Cursor;
            }
            else
            {
                this.CursorText1.Text = this.CursorText1.Text;
            }
            if (this.EraserText1.Text.Length > 6)
            {
                this.EraserText1.Text = string.Concat(this.EraserText1.Text.Substring(0, 3), "...");
                this.EraserText1.ToolTip = ObriTo.Properties.strings.String_Eraser;
            }
            else
            {
                this.EraserText1.Text = this.EraserText1.Text;
            }
        }

        /// <summary>
        /// Handles tool command 6. It captures the primary screen from the work-area origin into a
        /// JPEG in a Desktop folder named after the ini Viewer value, then shows the capture popup,
        /// or, when that viewer's WhiteBoardCapturePopUp setting is "1", only sets the global
        /// mobile-save event.
        /// </summary>
        private void CaptureFromMobile()
        {
            RPCSuiteLog.WriteLogFile("Captured from mobile");
            #region Capture
            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            double left = desktopWorkingArea.Left;
            double top = desktopWorkingArea.Top;
            double screenwidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight;
            // Converts device-independent units to pixels. At 150% scaling M11 and M22 are 1.5, so
            // a screen of 1280 by 720 units gives a 1920 by 1080 bitmap.
            System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            ImageFormat imageformat = ImageFormat.Jpeg;
            string currentViewer = string.Empty;
            string Viewer = ini.Read("Viewer", "ConnectedMachine");

            // An empty Viewer setting gives a folder named New Folder.
            if (Viewer == string.Empty)
                Viewer = "New Folder";
            string myPhotos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // CreateDirectory also succeeds when the folder exists, so these calls can run on
            // every capture.
            Directory.CreateDirectory(myPhotos + "/RemotePC Whiteboard");
            Directory.CreateDirectory(myPhotos + "/RemotePC Whiteboard/" + Viewer);
            // The time stamp is year, day, unpadded month, then hour, minute and second.
            string path = myPhotos + "/RemotePC Whiteboard/" + Viewer + "/IMG " + DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".jpg";
            using (Bitmap capturedBitmap = new Bitmap((int)Math.Round(screenwidth * toDevice.M11), (int)Math.Round(screenheight * toDevice.M22)))
            {
                //Creating a new Graphics object
                using (Graphics g = Graphics.FromImage(capturedBitmap))
                {
                    // The popup is fully transparent only around the copy, so it is absent from
                    // the image while the overlay's strokes stay on screen.
                    this.Opacity = 0;
                    g.CopyFromScreen((int)Math.Round(left * toDevice.M11), (int)Math.Round(top * toDevice.M22), 0, 0, capturedBitmap.Size);
                    //4.Saving Image 
                    capturedBitmap.Save(path, imageformat);
                    this.Opacity = 1;
                }
            }

            // Read per viewer: the section is the viewer folder name and the key is
            // WhiteBoardCapturePopUp.
            if (ini.Read("WhiteBoardCapturePopUp", Viewer) != "1")
            {
                objWhiteboardCapturePopUp = WhiteboardCapturePopUp.GetInstance();
                objWhiteboardCapturePopUp.Show();
            }
            else
            {
                // This method only sets the manual-reset event; it neither resets nor keeps the
                // handle.
                EventWaitHandle Event_SaveLogPopup = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCSaveWhiteboardImageMobile");
                Event_SaveLogPopup.Set();
            }
            #endregion
        }

        /// <summary>
        /// Binds the same three lists to both toolbars; InitializeDefaultListData runs first so no
        /// ItemsSource is set to null.
        /// </summary>
        private void LoadData()
        {
            InitializeDefaultListData();

            this.SizeList.ItemsSource = sizeItemList;
            this.EraserSizeList.ItemsSource = eraserSizeItemList;
            this.colorList.ItemsSource = solidColorList;

            this.SizeList1.ItemsSource = sizeItemList;
            this.EraserSizeList1.ItemsSource = eraserSizeItemList;
            this.colorList1.ItemsSource = solidColorList;
        }
        /// <summary>
        /// Builds the 15-brush palette, where index 0 is also the fallback for a negative remote
        /// pen color, and the two size lists. Pen value runs from 2 to 12 in steps of 2 and eraser
        /// value from 5 to 30 in steps of 5; value is the width the handlers apply.
        /// </summary>
        private void InitializeDefaultListData()
        {
            solidColorList = new List<SolidColorBrush>()
            {
                (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"),
                (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
            };

            sizeItemList = new List<SizeItem>() {
                new SizeItem(){diameter =3,margin =10,value=2},
                new SizeItem(){diameter =5,margin =9,value=4},
                new SizeItem(){diameter =8,margin =8,value=6},
                new SizeItem(){diameter =10,margin =7,value=8},
                new SizeItem(){diameter =12,margin =6,value=10},
                new SizeItem(){diameter =13,margin =5,value=12}
            };

            eraserSizeItemList = new List<SizeItem>() {new SizeItem(){diameter =3,margin =10,value=5},
                new SizeItem(){diameter =5,margin =9,value=10},
                new SizeItem(){diameter =8,margin =8,value=15},
                new SizeItem(){diameter =10,margin =7,value=20},
                new SizeItem(){diameter =12,margin =6,value=25},
                new SizeItem(){diameter =13,margin =5,value=30}};
        }
        /// <summary>
        /// Runs on its own thread. Each signal of the named tool event is reset and answered by
        /// reading the command file at json.Jsonpath(), parsing it as a flat string-to-string JSON
        /// object and applying it on the UI thread. With state "1" the ink layer is shown and tool
        /// selects: 1 arrow with no editing, 2 pen, 3 eraser, 4 clear, 5 clear then arrow, 6
        /// capture. State "0" shows the overlay with its ink hidden.
        /// </summary>
        public void WaitForWhiteBoardToolEvent()
        {
            EventWaitHandle Event_WhiteboardTool = null;

            try
            {
                if (Event_WhiteboardTool == null)
                {

                    // If creating the handle fails it stays null, the first WaitOne throws, and
                    // the null test in the catch below ends the thread.
                    Event_WhiteboardTool = new EventWaitHandle(false, EventResetMode.ManualReset, WhiteBoardToolEvent);
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("E @ WaitForWhiteBoardToolEvent [" + e.ToString() + "]");
            }

            // Any exception from reading or applying a command, such as a missing key, skips that
            // command. The loop then waits for the next signal.
            while (true)
            {
                try
                {
                    Event_WhiteboardTool.WaitOne();
                    RPCSuiteLog.WriteLogFile("WaitOne Received");

                    Event_WhiteboardTool.Reset();

                    // Invoke blocks until the command has been applied, so the next signal is not
                    // handled before this one finishes.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        string contents = string.Empty;
                        using (StreamReader sr = new StreamReader(json.Jsonpath()))
                        {
                            try
                            {
                                string line;
                                // Lines are joined with their breaks dropped; JSON whose line
                                // breaks fall between tokens parses the same either way.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    contents += line;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Unable to read Whiteboard text file: " + ex.ToString());
                            }
                        }

                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // Lifts the default length limit so a large command file still
                        // deserializes.
                        serializer.MaxJsonLength = Int32.MaxValue;

                        Dictionary<string, string> WhiteBoardToolData = serializer.Deserialize<Dictionary<string, string>>(contents);
                        RPCSuiteLog.WriteLogFile("** Whiteboard Message: " + contents.ToString());
                        if (WhiteBoardToolData["state"] == "1")
                        {
                            // The first command also marks the canvas as shown, so a later
                            // OpenWhiteBoard takes its restore path.
                            if (!ShowCanvas)
                            {
                                ShowCanvas = true;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                            }

                            Whiteboard.Show();
                            Whiteboard.InkCanvas.Visibility = Visibility.Visible;

                            if (WhiteBoardToolData["tool"] == "1")
                            {
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                Mouse.OverrideCursor = Cursors.Arrow;
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                            }
                            else if (WhiteBoardToolData["tool"] == "2")
                            {
                                int colorstring = 0;
                                int penwidth = 0;
                                // Alpha 17 of 255, about 7 percent white, is the fill used
                                // whenever pen or eraser is active; arrow mode uses a fully
                                // transparent fill.
                                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                Mouse.OverrideCursor = CrossCursor();
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                                // pen_color is an index into the 15-entry palette. A negative
                                // index falls back to entry 0, and an index of 15 or more throws
                                // and skips the command.
                                if (int.TryParse(WhiteBoardToolData["pen_color"], out colorstring))
                                {
                                    if (colorstring >= 0)
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(colorList.Items[colorstring].ToString());
                                    else
                                        Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                }
                                else { RPCSuiteLog.WriteLogFile("Cannot Parse Pen color"); }

                                // Width and height get the same value, giving a round pen of that
                                // many units.
                                if (int.TryParse(WhiteBoardToolData["pen_width"], out penwidth))
                                {
                                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = penwidth;
                                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = penwidth;
                                }
                                else { RPCSuiteLog.WriteLogFile("Cannot Parse Pen width"); }
                            }
                            else if (WhiteBoardToolData["tool"] == "3")
                            {
                                int eraserwidth = 0;
                                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                Mouse.OverrideCursor = CrossCursor();
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                                // An unparsable eraser_width keeps the previous eraser shape, with
                                // no log entry.
                                if (int.TryParse(WhiteBoardToolData["eraser_width"], out eraserwidth))
                                {
                                    Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(eraserwidth, eraserwidth);
                                }
                            }
                            else if (WhiteBoardToolData["tool"] == "4")
                            {
                                if (Whiteboard.InkCanvas != null)
                                {
                                    Whiteboard.InkCanvas.Strokes.Clear();
                                    Whiteboard.InkCanvas.Children.Clear();
                                }
                            }
                            else if (WhiteBoardToolData["tool"] == "5")
                            {
                                if (Whiteboard.InkCanvas != null)
                                {
                                    Whiteboard.InkCanvas.Strokes.Clear();
                                    Whiteboard.InkCanvas.Children.Clear();
                                }

                                // Besides switching to arrow and no editing, command 5 also checks
                                // the host toolbar's Cursor button.
                                Cursor.IsChecked = true;
                                #region cursor
                                Mouse.OverrideCursor = Cursors.Arrow;
                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                #endregion
                            }
                            else if (WhiteBoardToolData["tool"] == "6")
                            {
                                CaptureFromMobile();
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }
                        }
                        else if (WhiteBoardToolData["state"] == "0")
                        {
                            // State "0" keeps the strokes and the tool settings; it only hides the
                            // ink layer.
                            if (!ShowCanvas)
                            {
                                ShowCanvas = true;
                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                            }

                            Whiteboard.Show();
                            Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
                        }
                    }));
                }
                catch (ThreadAbortException)
                {
                    Event_WhiteboardTool.Close();
                    break;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("WhiteBoard  Viewer Toolbar: " + ex.Message);
                    // Only a handle that was never created ends the loop here; any other failure
                    // goes back to waiting for the next signal.
                    if (Event_WhiteboardTool == null) break;
                }
            }
        }

        /// <summary>
        /// Turns an embedded image resource into a cursor stream: the whole resource is copied into
        /// a buffer, the header type field and the first entry's hotspot are patched, and the bytes
        /// go into a new MemoryStream rewound to 0 for the Cursor constructor.
        /// </summary>
        private Stream GetCursorFromICO(Uri uri, byte hotspotx, byte hotspoty)
        {
            Stream iconStream = Application.GetResourceStream(uri).Stream;

            var buffer = new byte[iconStream.Length];
            iconStream.Read(buffer, 0, (int)iconStream.Length);

            buffer[2] = 2; // indicate that this ico is .cur file:
                           // 1 is .ico
                           // 2 is .cur

            buffer[10] = hotspotx;
            // In the cursor format, bytes 10 and 12 of the first directory entry hold the hotspot
            // x and y. Only their low bytes are written, so each coordinate stays within 0 to 255.
            buffer[12] = hotspoty;

            MemoryStream cursorStream = new MemoryStream();
            cursorStream.Write(buffer, 0, (int)iconStream.Length);
            cursorStream.Position = 0;

            return cursorStream;
        }
        /// <summary>
        /// Builds a new cursor from the rpc_cross resource with its hotspot at (10, 10) on every
        /// call; callers assign it to Mouse.OverrideCursor, which applies to the whole application.
        /// </summary>
        private Cursor CrossCursor()
        {
            Uri uri = new Uri(@"/Resources/WhiteBoard/rpc_cross.cur", UriKind.Relative);
            return new Cursor(GetCursorFromICO(uri, 10, 10));
        }

        /// <summary>
        /// Rebuilds the name-to-session pairs straight from the ini rather than from
        /// MachineListDict, so it sees the current list. The session id of the last entry whose
        /// name equals viewerName is written to SessionCloseList, then the global close-connection
        /// event is set. With no match the id written is empty and the event is still set.
        /// </summary>
        private void CloseConnectedViewer(string viewerName)
        {
            try
            {
                string machinelist = this.ini.Read("machine_list", "multiple_conn") ?? string.Empty;
                List<KeyValuePair<string, string>> CurrentMachineListDict = new List<KeyValuePair<string, string>>();
                if (!string.IsNullOrEmpty(machinelist))
                {
                    string[] viewerlists = machinelist.Split('|');
                    if (viewerlists != null)
                    {
                        for (int i = 0; i < viewerlists.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(viewerlists[i]))
                            {
                                string[] viewerdata = viewerlists[i].Split(',');

                                if (viewerdata != null && !CurrentMachineListDict.Contains(new KeyValuePair<string, string>(viewerdata[1], viewerdata[0])))
                                {
                                    CurrentMachineListDict.Add(new KeyValuePair<string, string>(viewerdata[1], viewerdata[0]));
                                }
                            }
                        }
                    }
                }

                if (CurrentMachineListDict != null)
                {
                    string sessionID = string.Empty;
                    foreach (var item in CurrentMachineListDict)
                    {
                        if (viewerName == item.Key.ToString())
                        {
                            sessionID = item.Value.ToString();
                        }
                    }
                    // The id is written before the event is set, so anything woken by the event
                    // finds the value already in the ini.
                    ini.Write("SessionCloseList", sessionID, "multiple_conn");
                    EventWaitHandle Event_CloseConnectedViewer = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCCloseConnection");
                    Event_CloseConnectedViewer.Set();
                    RPCSuiteLog.WriteLogFile("Disconnecting: " + sessionID);


                }
            }

            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Positions the window once it has loaded; DisplaySettingsChanged repeats this
                // later.
                DisplayAtRightCornerBottom();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in Window_Loaded " + ex.ToString());
            }
        }
        private void Cancel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Close raises Closed, whose handler shuts the overlay, the capture popup, the
                // waiter threads and the compact form.
                this.Close();
            }
            catch (Exception)
            {
            }
            
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down; that exception is
                // ignored.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void WhiteBoardButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Whiteboard
                // Any exception from OpenWhiteBoard is ignored, leaving the toolbar in whatever
                // state it had reached.
                OpenWhiteBoard();
                #endregion
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs whenever the show toggle becomes checked, including when a tool click checks it. It
        /// enables capture and clear in both toolbars, shows the ink and reapplies the tool named
        /// in toolSelected to both toolbars by comparing it with the localized names. With no tool
        /// picked yet, editing stays off and all six tool buttons are unchecked.
        /// </summary>
        private void HideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Capture.IsEnabled = true;
                this.Capture1.IsEnabled = true;
                this.Clear.IsEnabled = true;
                this.Clear1.IsEnabled = true;
                Whiteboard.InkCanvas.Visibility = Visibility.Visible;

                if (toolSelected == string.Empty)
                {
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;

                    this.Whiteboard.InkCanvas.Background = Brushes.Transparent;

                    this.Cursor.IsChecked = false;
                    this.Pen.IsChecked = false;
                    this.Eraser.IsChecked = false;

                    this.Cursor1.IsChecked = false;
                    this.Pen1.IsChecked = false;
                    this.Eraser1.IsChecked = false;
                }
                else if (toolSelected == ObriTo.Properties.strings.String_Cursor)
                {
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;

                    this.Whiteboard.InkCanvas.Background = Brushes.Transparent;

                    this.Cursor.IsChecked = true;
                    this.Cursor1.IsChecked = true;

                }
                else if (toolSelected == ObriTo.Properties.strings.String_Pen)
                {
                    this.Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                    this.Pen.IsChecked = true;
                    this.Pen1.IsChecked = true;


                }
                else if (toolSelected == ObriTo.Properties.strings.String_Eraser)
                {
                    this.Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    this.Eraser.IsChecked = true;
                    this.Eraser1.IsChecked = true;


                }

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Hides the ink layer and disables capture and clear in both toolbars; strokes are kept,
        /// so checking the toggle again shows them.
        /// </summary>
        private void HideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor.IsChecked = false;
                this.Cursor1.IsChecked = false;

                this.Pen.IsChecked = false;
                this.Pen1.IsChecked = false;

                this.Eraser.IsChecked = false;
                this.Eraser1.IsChecked = false;

                this.Capture.IsEnabled = false;
                this.Capture1.IsEnabled = false;
                this.Clear.IsEnabled = false;
                this.Clear1.IsEnabled = false;
                Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Tool click in the second toolbar. The button's content must be a Border holding a
        /// StackPanel whose second child is the label TextBlock, or the casts throw and the empty
        /// catch ends the handler. A label containing "..." is mapped back to the full name from
        /// its tooltip, which the comparisons below need.
        /// </summary>
        private void DrawGroup1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Capture1.IsEnabled = true;
                this.Clear1.IsEnabled = true;
                Whiteboard.InkCanvas.Visibility = Visibility.Visible;
                TextBlock rbContent = (TextBlock)((StackPanel)((Border)(sender as RadioButton).Content).Child).Children[1];

                string toolselected = rbContent.Text.ToString();
                if (toolselected.Contains("..."))
                {
                    toolselected = rbContent.ToolTip.ToString();
                }
                // toolSelected is set before the toggle is checked, so HideToggleButton_Checked,
                // which runs only if the toggle changes state, applies this tool and not the
                // previous one.
                this.toolSelected = toolselected;

                this.HideToggleButton.IsChecked = true;

                #region OperationPanel1
                // Only the second toolbar's borders change; the first toolbar's highlights are
                // left as they were.
                if (toolselected == ObriTo.Properties.strings.String_Cursor)
                {
                    cursorChecked = true;
                    penChecked = false;
                    eraserChecked = false;

                    this.CursorBorder1.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");
                    this.PenBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.PenDropDownButtonBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserDropDownBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                    this.Whiteboard.InkCanvas.Background = Brushes.Transparent;


                }
                else if (toolselected == ObriTo.Properties.strings.String_Pen)
                {
                    cursorChecked = false;
                    penChecked = true;
                    eraserChecked = false;
                    this.CursorBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.PenBorder1.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");
                    this.EraserBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.PenDropDownButtonBorder1.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");
                    this.EraserDropDownBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                    //Set Default Values
                    this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(this.colorList.SelectedItem.ToString());
                    // Pen defaults come from the first toolbar's colorList and SizeList. If
                    // nothing is selected there, the conversion throws and the empty catch skips
                    // the width, leaving the borders already highlighted.
                    SizeItem sizeItem = (SizeItem)this.SizeList.SelectedItem;
                    int size = sizeItem.value;
                    this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = size;
                    this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = size;

                }
                else if (toolselected == ObriTo.Properties.strings.String_Eraser)
                {
                    cursorChecked = false;
                    penChecked = false;
                    eraserChecked = true;

                    this.CursorBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.PenBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserBorder1.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");

                    this.PenDropDownButtonBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserDropDownBorder1.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");

                    this.Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    // With the third eraser item selected, value 15 gives a 15 by 15 elliptical
                    // eraser.
                    int size = ((SizeItem)this.EraserSizeList.SelectedItem).value;
                    this.Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(size, size);

                }
                #endregion
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Tool click in the first toolbar, with the same steps as DrawGroup1_Click, except that it
        /// enables capture and clear in both toolbars, makes the overlay window itself visible and
        /// highlights the first toolbar's borders.
        /// </summary>
        private void DrawGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Capture.IsEnabled = true;
                this.Capture1.IsEnabled = true;
                this.Clear.IsEnabled = true;
                this.Clear1.IsEnabled = true;
                Whiteboard.Visibility = Visibility.Visible;
                Whiteboard.InkCanvas.Visibility = Visibility.Visible;
                TextBlock rbContent = (TextBlock)((StackPanel)((Border)(sender as RadioButton).Content).Child).Children[1];

                string toolselected = rbContent.Text.ToString();
                if (toolselected.Contains("..."))
                {
                    toolselected = rbContent.ToolTip.ToString();
                }
                this.toolSelected = toolselected;

                this.HideToggleButton.IsChecked = true;

                #region OperationPanel
                if (toolselected == ObriTo.Properties.strings.String_Cursor)
                {
                    cursorChecked = true;
                    penChecked = false;
                    eraserChecked = false;
                    this.CursorBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");
                    this.PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                    this.Whiteboard.InkCanvas.Background = Brushes.Transparent;


                }
                else if (toolselected == ObriTo.Properties.strings.String_Pen)
                {
                    cursorChecked = false;
                    penChecked = true;
                    eraserChecked = false;
                    this.CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.PenBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");
                    this.EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                    this.PenDropDownButtonBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");
                    this.EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);


                    this.Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;

                    //Set Default Values
                    this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(this.colorList.SelectedItem.ToString());
                    SizeItem sizeItem = (SizeItem)this.SizeList.SelectedItem;
                    int size = sizeItem.value;
                    this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = size;
                    this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = size;

                }
                else if (toolselected == ObriTo.Properties.strings.String_Eraser)
                {
                    cursorChecked = false;
                    penChecked = false;
                    eraserChecked = true;
                    this.CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");

                    this.PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    this.EraserDropDownBorder.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#71c4e0");

                    this.Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    int size = ((SizeItem)this.EraserSizeList.SelectedItem).value;
                    this.Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(size, size);

                }
                #endregion
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Asks for a file name, then captures the primary screen with this popup transparent, as
        /// CaptureFromMobile does, and saves it; finally restores opacity even if the copy or save
        /// throws. Afterwards both toolbars return to the cursor tool with editing off, whether or
        /// not the dialog was accepted.
        /// </summary>
        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                #region captureCode
                var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
                double left = desktopWorkingArea.Left;
                double top = desktopWorkingArea.Top;
                double screenwidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight;
                System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                Microsoft.Win32.SaveFileDialog savefile = new Microsoft.Win32.SaveFileDialog();
                savefile.FileName = "RPCWhiteboard";
                savefile.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";

                ImageFormat imageformat = ImageFormat.Png;
                // ShowDialog returns true only when the user confirms a file name; cancel skips
                // the capture.
                if (savefile.ShowDialog() == true)
                {
                    using (Bitmap capturedBitmap = new Bitmap((int)Math.Round(screenwidth * toDevice.M11), (int)Math.Round(screenheight * toDevice.M22)))
                    {
                        //Creating a new Graphics object
                        using (Graphics g = Graphics.FromImage(capturedBitmap))
                        {
                            this.Opacity = 0;
                            try
                            {
                                g.CopyFromScreen((int)Math.Round(left * toDevice.M11), (int)Math.Round(top * toDevice.M22), 0, 0, capturedBitmap.Size);
                                //4.Saving Image 
                                capturedBitmap.Save(savefile.FileName, imageformat);
                            }
                            finally
                            {
                                this.Opacity = 1;
                            }
                        }
                    }
                }
                #endregion
                this.Cursor.IsChecked = true;
                this.Cursor1.IsChecked = true;
                Mouse.OverrideCursor = Cursors.Arrow;
                this.Whiteboard.InkCanvas.Background = Brushes.Transparent;
                this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same capture as Capture_Click; afterwards only the second toolbar's cursor button is
        /// checked.
        /// </summary>
        private void Capture1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region captureCode
                var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
                double left = desktopWorkingArea.Left;
                double top = desktopWorkingArea.Top;
                double screenwidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight;
                System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                Microsoft.Win32.SaveFileDialog savefile = new Microsoft.Win32.SaveFileDialog();
                savefile.FileName = "RPCWhiteboard";
                savefile.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";

                ImageFormat imageformat = ImageFormat.Png;
                if (savefile.ShowDialog() == true)
                {
                    using (Bitmap capturedBitmap = new Bitmap((int)Math.Round(screenwidth * toDevice.M11), (int)Math.Round(screenheight * toDevice.M22)))
                    {
                        //Creating a new Graphics object
                        using (Graphics g = Graphics.FromImage(capturedBitmap))
                        {
                            this.Opacity = 0;
                            try
                            {
                                g.CopyFromScreen((int)Math.Round(left * toDevice.M11), (int)Math.Round(top * toDevice.M22), 0, 0, capturedBitmap.Size);
                                //4.Saving Image 
                                capturedBitmap.Save(savefile.FileName, imageformat);
                            }
                            finally
                            {
                                this.Opacity = 1;
                            }
                        }
                    }
                }
                #endregion
                this.Cursor1.IsChecked = true;
                Mouse.OverrideCursor = Cursors.Arrow;
                this.Whiteboard.InkCanvas.Background = Brushes.Transparent;
                this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the strokes and child elements of the ink canvas; the active tool and its
        /// settings stay.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
        }
        /// <summary>
        /// Same as Clear_Click; both toolbars clear the one shared canvas.
        /// </summary>
        private void Clear1_Click(object sender, RoutedEventArgs e)
        {
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
        }

        /// <summary>
        /// A SolidColorBrush's ToString gives its color as text, which ColorConverter parses back
        /// into the pen color; the pen popup closes after the pick.
        /// </summary>
        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(e.AddedItems[0].ToString());
            this.PenPopUp.IsOpen = false;
        }

        private void colorList1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(e.AddedItems[0].ToString());
            this.PenPopUp1.IsOpen = false;
        }

        /// <summary>
        /// Applies the selected item's value as a round pen size; the fourth item, value 8, gives
        /// an 8 by 8 pen. A cleared selection throws inside the try and is ignored.
        /// </summary>
        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                double size = ((SizeItem)this.SizeList.SelectedItem).value;
                this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = size;
                this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = size;
                this.PenPopUp.IsOpen = false;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same as SizeList_SelectionChanged for the second toolbar's list and popup.
        /// </summary>
        private void SizeList1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                double size = ((SizeItem)this.SizeList1.SelectedItem).value;
                this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = size;
                this.Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = size;
                this.PenPopUp1.IsOpen = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the pen button first, then opens its size and color popup.
        /// </summary>
        private void PenDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            this.Pen.IsChecked = true;
            this.PenPopUp.IsOpen = true;
        }
        /// <summary>
        /// Same for the second toolbar's pen button and popup.
        /// </summary>
        private void PenDropDownButton1_Click(object sender, RoutedEventArgs e)
        {
            this.Pen1.IsChecked = true;
            this.PenPopUp1.IsOpen = true;
        }

        /// <summary>
        /// Checks the eraser button first, then opens its size popup.
        /// </summary>
        private void EraserDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            this.Eraser.IsChecked = true;
            this.EraserPopUp.IsOpen = true;
        }
        private void EraserDropDownButton1_Click(object sender, RoutedEventArgs e)
        {
            this.Eraser1.IsChecked = true;
            this.EraserPopUp1.IsOpen = true;
        }

        /// <summary>
        /// The eraser value is used for both ellipse axes; the last item, value 30, gives a 30 by
        /// 30 eraser. The popup closes afterwards.
        /// </summary>
        private void EraserSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int size = ((SizeItem)this.EraserSizeList.SelectedItem).value;
                this.Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(size, size);
                this.EraserPopUp.IsOpen = false;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same as EraserSizeList_SelectionChanged for the second toolbar's list and popup.
        /// </summary>
        private void EraserSizeList1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int size = ((SizeItem)this.EraserSizeList1.SelectedItem).value;
                this.Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(size, size);
                this.EraserPopUp1.IsOpen = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cleanup after close: the overlay and the capture popup close, each live waiter thread is
        /// aborted, which raises ThreadAbortException in its wait so it closes its handle, and the
        /// compact form is closed and cleared. One failure skips every later step and is only
        /// logged.
        /// </summary>
        private void ToastPopUpNew_Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (Whiteboard != null)
                {
                    Whiteboard.Close();
                }
                if (objWhiteboardCapturePopUp != null)
                {
                    objWhiteboardCapturePopUp.Close();
                }
                if ((WhiteBoardToolThread != null) && (WhiteBoardToolThread.IsAlive))
                {
                    WhiteBoardToolThread.Abort();
                }
                if ((WhiteBoardEventThread != null) && (WhiteBoardEventThread.IsAlive))
                {
                    WhiteBoardEventThread.Abort();
                }
                if ((EndSessionEventThread != null) && (EndSessionEventThread.IsAlive))
                {
                    EndSessionEventThread.Abort();
                }
                if (objHideToastPopUp != null)
                {
                    objHideToastPopUp.Close();
                    objHideToastPopUp = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ ToastPopUpNew_Window_Closed [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Closes the host toolbar and wipes the drawing. ShowHostWhiteBoardToolbar and ShowCanvas
        /// both become false, so the next OpenWhiteBoard opens as if for the first time, with no
        /// tool selected.
        /// </summary>
        private void HostToolbarClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowHostWhiteBoardToolbar = false;
            this.ShowCanvas = false;
            this.Cursor.IsChecked = false;
            this.Pen.IsChecked = false;
            this.Eraser.IsChecked = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
            this.WhiteBoardGridBorder.BorderThickness = new Thickness(0);
            this.Whiteboard.InkCanvas.Background = Brushes.Transparent;
            Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
            PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Hidden;
            HostWhiteboardToolbarIcon.Visibility = Visibility.Visible;
            HideToggleButton.IsChecked = false;

            this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
        }
        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so entering the popup switches to
        /// the arrow and leaving restores the tool's cursor.
        /// </summary>
        private void ToastPopUpNew_Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ToastPopUpNew_Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

            // Pen or eraser on the host toolbar brings back the cross; cursor also resets the ink
            // canvas to no editing and a transparent fill. With nothing checked the arrow set on
            // entry stays.
            if (Pen.IsChecked == true || Eraser.IsChecked == true)
            {
                Mouse.OverrideCursor = CrossCursor();
            }
            else if (this.Cursor.IsChecked == true)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                this.Whiteboard.InkCanvas.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Popups restore the cross on leave regardless of tool, since they open only from the pen
        /// and eraser drop-downs, which check that tool first.
        /// </summary>
        private void PenPopUp_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void PenPopUp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = CrossCursor();
        }

        /// <summary>
        /// The arrow is shown while the pointer is over the eraser popup, as for the pen popup.
        /// </summary>
        private void EraserPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clears the drop-down button's background while hovered.
        /// </summary>
        private void PenDropDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PenDropDownButton.Background = Brushes.Transparent;
        }

        private void EraserDropDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            EraserDropDownButton.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Leaving the eraser popup brings the cross back, matching the pen popup.
        /// </summary>
        private void EraserPopUp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = CrossCursor();
        }

        /// <summary>
        /// Marks the routed event handled so handlers further up the tree that skip handled events
        /// do not also run.
        /// </summary>
        private void ChatButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("Start chat Button Clicked");
            StartChatEvent(sender, e);
            e.Handled = true;
        }
        /// <summary>
        /// Hides the overlay window and its ink, resets the cursor and calls this class's Hide,
        /// which also hides the compact form; strokes are kept.
        /// </summary>
        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            Whiteboard.InkCanvas.Visibility = Visibility.Hidden;
            Whiteboard.Visibility = Visibility.Collapsed;
            Mouse.OverrideCursor = Cursors.Arrow;
            this.Hide();
        }
        /// <summary>
        /// Does nothing while the main window reports no network. The name shown in the row is
        /// passed on and matched against the ini names, so a row not yet refreshed after the list
        /// changed may match no session.
        /// </summary>
        private void Viewer1CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!objRemotePCSuit.IsNetWorkAvailable())
                {
                    return;
                }
                else
                {
                    CloseConnectedViewer(this.Viewer1.Text.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Viewer1Close [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same as the first row's close button, for the name shown in Viewer2.
        /// </summary>
        private void Viewer2CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!objRemotePCSuit.IsNetWorkAvailable())
                {
                    return;
                }
                else
                {
                    CloseConnectedViewer(this.Viewer2.Text.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Viewer2Close [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The hand cursor marks the close button; leaving restores the arrow.
        /// </summary>
        private void Viewer1CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Viewer1CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Viewer2CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Viewer2CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Opens the full viewer list. An active pen is first dropped to no editing with a
        /// transparent fill. The dialog is owned by the main window when there is one, otherwise by
        /// this popup, and that owner is dimmed to 0.3 until ShowDialog returns.
        /// </summary>
        private void Viewer3ViewAllLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.penChecked)
            {
                cursorChecked = false;
                penChecked = false;
                eraserChecked = false;
                this.PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                this.EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                this.PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                this.EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                this.Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                this.Whiteboard.InkCanvas.Background = Brushes.Transparent;
            }
            launchWindow = DisplayConnectedViewerWindow.Instance;
            if (launchWindow != null)
            {
                try
                {
                    launchWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                    if (this == null)
                    {
                        launchWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (this.WindowState == WindowState.Minimized)
                    {
                        launchWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (objRemotePCSuit != null)
                        {
                            launchWindow.Owner = objRemotePCSuit;
                            objRemotePCSuit.Opacity = 0.3;
                        }
                        else
                        {
                            launchWindow.Owner = this;
                            this.Opacity = 0.3;
                        }

                    }
                    else
                    {
                        if (objRemotePCSuit != null)
                        {
                            launchWindow.Owner = objRemotePCSuit;
                            objRemotePCSuit.Opacity = 0.3;
                        }
                        else
                        {
                            launchWindow.Owner = this;
                            this.Opacity = 0.30;
                        }
                        launchWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    launchWindow.ShowInTaskbar = false;

                    // Called on the UI thread, so Invoke runs the dialog at once and blocks here
                    // until it closes.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        launchWindow.ShowDialog();
                    }));
                    if (objRemotePCSuit != null)
                    {
                        objRemotePCSuit.Opacity = 1;
                    }
                    if (this != null)
                    {
                        this.Opacity = 1;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the dialog is closed and both windows get their full opacity
                    // back.
                    RPCSuiteLog.WriteLogFile("Exception @ launching display connected window: " + ex.ToString());
                    launchWindow.Close();
                    this.Opacity = 1;
                    objRemotePCSuit.Opacity = 1;
                }
            }
        }

        private void Viewer3ViewAllLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Viewer3ViewAllLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Switches to the compact form. The base Hide is used so the compact form is not hidden
        /// along with this one, and setting IsHide to false makes later Show calls show the compact
        /// form.
        /// </summary>
        private void imgHideButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.Hide();
            objHideToastPopUp.IsHide = false;
            objHideToastPopUp.Show();
        }
        /// <summary>
        /// Measures the text in the block's font and size. When it fits within the rendered width,
        /// the opening is marked handled, which cancels it, so the tooltip only appears for text
        /// cut off by layout. A sender that is not a TextBlock throws and is only logged.
        /// </summary>
        private void ToastPopUPTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                var text = new FormattedText(textBlock.Text, System.Threading.Thread.CurrentThread.CurrentCulture,
                               textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
                if (text.Width <= textBlock.ActualWidth) e.Handled = true;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ToastPopUPTextBlock_ToolTipOpening : " + ex.ToString());
            }
        }
    }
}
