/*
 * Shows, in a single reused window, the machines connected as viewers, read from the
 * "multiple_conn" section of RPCSettings.ini. The list is refreshed in three ways: on Loaded, on
 * every tick of a 5-second DispatcherTimer, and when a background thread is woken by the named
 * event "Global\\RPCAccessedHostUIEvent". A refresh parses machine_list into MachineListDict and
 * rebuilds ConnectedViewerListData, which is bound to ViewerList, and a count of "0" closes the
 * window. Each disconnect action writes MAC IDs to SessionCloseList and then sets
 * "Global\\RPCCloseConnection". Window_Closed clears the open flag that the listener thread
 * checks, stops the timer and drops the shared instance, so the next Instance access builds a
 * fresh window.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading;
using System.Management;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for DisplayConnectedViewerWindow.xaml
    /// </summary>
    public partial class DisplayConnectedViewerWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Every read and write in this window goes through this file, in the sections
        /// "multiple_conn" and "General Settings".
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Key is the viewer name (second comma field) and Value is the MAC ID (first field); for
        /// example, the segment "AA-BB,PC1" becomes ("PC1", "AA-BB"). Disconnect-all also builds
        /// its list from these pairs.
        /// </summary>
        public List<KeyValuePair<string, string>> MachineListDict = new List<KeyValuePair<string, string>>();
        DispatcherTimer Timer;

        /// <summary>
        /// Has one slot per '|' segment; slots for empty or repeated segments stay null.
        /// GenerateConnectedMachineList only tests it for null.
        /// </summary>
        public string[] ViewernamesArray;

        /// <summary>
        /// Set after construction and cleared in Window_Closed; the listener thread reads it to
        /// decide whether to keep running.
        /// </summary>
        bool bIsWindowOpen = false;

        #region Binding Variables

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber removed between the check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        //----------------------------------------------------------//

        public List<ConnectedViewerMachineModel> ConnectedViewerListData
        {
            get { return _ConnectedViewerListData; }
            set
            {
                _ConnectedViewerListData = value;
                OnPropertyChanged("ConnectedViewerListData");
            }
        }

        /// <summary>
        /// Starts as an empty list, so the Clear in GenerateConnectedMachineList never runs on
        /// null.
        /// </summary>
        private List<ConnectedViewerMachineModel> _ConnectedViewerListData = new List<ConnectedViewerMachineModel>();


        private static DisplayConnectedViewerWindow instance = null;

        /// <summary>
        /// The timer starts before InitializeComponent, so its first tick comes 5 seconds later. A
        /// failure in either step is logged and construction carries on.
        /// </summary>
        private DisplayConnectedViewerWindow()
        {
            try
            {
                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromSeconds(5);
                Timer.Tick += RefreshConnectedMachineList;
                Timer.Start();
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception in running timer: " + e.ToString());
            }
            try
            {
                // This setting is process-wide and applies to every window, not just this one.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("Exception in InitializeComponent: " + E.ToString());
            }
            // Set even when InitializeComponent failed, so the listener thread still treats the
            // window as open.
            bIsWindowOpen = true;

            try
            {
                // Background listener for the global refresh signal; it blocks in WaitOne until the
                // signal fires, so it runs as a background thread and does not keep the process
                // alive.
                Thread t = new Thread(new ThreadStart(WaitForRefreshConnectedMachineListUIEvent));
                t.IsBackground = true;
                //Making it STA Thread
                t.SetApartmentState(ApartmentState.STA);
                // If the thread fails to start, the exception is swallowed and the window
                // refreshes only through the timer and Loaded.
                t.Start();
            }
            catch (Exception)
            {

            }
        }

        public static DisplayConnectedViewerWindow Instance
        {
            get
            {
                if (instance == null)
                {
                    // Runs on the first access and again after Window_Closed has reset the field
                    // to null.
                    instance = new DisplayConnectedViewerWindow();
                }
                return instance;
            }
        }

        private void RefreshConnectedMachineList(object sender, EventArgs e)
        {
            // Extra diagnostic logging, written only when EnableM2OLogs is "1".
            if (ini.Read("EnableM2OLogs", "General Settings") == "1")
            {
                RPCSuiteLog.WriteLogFile("Connected Viewer Count1: " + ini.Read("count", "multiple_conn").ToString());
                RPCSuiteLog.WriteLogFile("Connected Viewer MAchine List: " + ini.Read("machine_list", "multiple_conn").ToString());
            }
            string connected_m_count = ini.Read("count", "multiple_conn");
            // A count of "0" means no viewers remain, so the window closes itself, and
            // Window_Closed then stops the timer. An empty count matches neither branch and
            // changes nothing.
            if (connected_m_count == "0" && !string.IsNullOrEmpty(connected_m_count))
            {
                Close();
            }
            // The count is only compared with "0" and never parsed, so any other non-empty text,
            // even non-numeric, triggers a parse.
            if (connected_m_count != "0" && !string.IsNullOrEmpty(connected_m_count))
            {
                try
                {
                    string connected_m_list = ini.Read("machine_list", "multiple_conn");
                    if (!string.IsNullOrEmpty(connected_m_list))
                    {
                        // Cleared before parsing so the list holds only what the ini lists now. If
                        // machine_list is empty, this is skipped and the previous entries are
                        // shown again.
                        MachineListDict.Clear();
                        // Example: "AA,PC1|BB,PC2|" gives three segments; the trailing empty one
                        // is skipped, and ViewernamesArray gets length 3.
                        string[] connected_machine_array = connected_m_list.Split('|');
                        if (connected_machine_array != null)
                        {
                            ViewernamesArray = new string[connected_machine_array.Length];
                            for (int i = 0; i < connected_machine_array.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(connected_machine_array[i]))
                                {
                                    // A segment with no comma makes machine_array[1] throw. The
                                    // catch below logs it, and the list is not rebuilt on that
                                    // pass.
                                    string[] machine_array = connected_machine_array[i].Split(',');
                                    if (machine_array != null)
                                    {
                                        //Here's an issue with multiple viewers trying to connect together. Hence adding this condition
                                        if (!(MachineListDict.Contains(new KeyValuePair<string, string>(machine_array[1], machine_array[0]))))
                                        {
                                            // Contains compares the whole pair, so a repeated
                                            // name/MAC pair is added once, while the same name
                                            // with a different MAC is kept twice.
                                            MachineListDict.Add(new KeyValuePair<string, string>(machine_array[1], machine_array[0]));

                                            ViewernamesArray[i] = machine_array[1];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    GenerateConnectedMachineList();
                }
                catch (Exception obj_Exception)
                {
                    RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + obj_Exception.ToString());
                }
            }
        }

        // method to take dynamic machine list from ini and set to the UI
        private void GenerateConnectedMachineList()
        {
            try
            {
                // Rebuilds the same list instance in place. While ViewernamesArray is null, no
                // parse has run yet, so the list stays empty.
                ConnectedViewerListData.Clear();

                if (ViewernamesArray != null)
                {
                    foreach (KeyValuePair<string, string> machine in MachineListDict)
                    {
                        ConnectedViewerMachineModel obj_ConnectedMachineModelData = new ConnectedViewerMachineModel();

                        obj_ConnectedMachineModelData.ConnectedMachineName = machine.Key.ToString();
                        obj_ConnectedMachineModelData.ConnectedMachineMACID = machine.Value.ToString();

                        ConnectedViewerListData.Add(obj_ConnectedMachineModelData);
                    }

                    ViewerList.ItemsSource = ConnectedViewerListData;
                    // ItemsSource is the same List object each time, which raises no change
                    // notifications, so refreshing the default view makes ViewerList re-read its
                    // items.
                    CollectionViewSource.GetDefaultView(ConnectedViewerListData).Refresh();
                }
            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GenerateConnectedMachineList: " + E.ToString());
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                bIsWindowOpen = false;
                // Clearing the flag first lets the listener thread exit after its next wake-up.
                // Stopping the timer prevents ticks after close, and nulling instance makes
                // Instance build a new window.
                Timer?.Stop();
                this.Close();
                instance = null;
            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("Exception @ accessed from windows close [" + E.ToString() + "]");
            }
        }

        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the list at once instead of waiting up to 5 seconds for the first timer tick.
            RefreshConnectedMachineList(sender, e);
        }



        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MachineListDict != null)
                {
                    string MachineMACID = string.Empty;
                    string session_list = string.Empty;

                    // Joins every MAC with a trailing pipe; for example, MACs "AA" and "BB" give
                    // "AA|BB|".
                    foreach (KeyValuePair<string, string> machine in MachineListDict)
                    {
                        MachineMACID = machine.Value.ToString();
                        session_list = session_list + MachineMACID + "|";
                    }
                    // The list is written before the event is set, so it is already in the ini
                    // when the signal fires.
                    ini.Write("SessionCloseList", session_list, "multiple_conn");
                    try
                    {
                        // Opens the named manual-reset event, or creates it if it does not exist;
                        // Set leaves it signaled until someone resets it.
                        EventWaitHandle Event = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCCloseConnection");
                        Event.Set();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ RPCCloseConnection event [" + ex.ToString() + "]");
                    }
                    RPCSuiteLog.WriteLogFile("Disconnecting: " + session_list);
                }
                // The window closes whether or not there were entries to disconnect, and it also
                // closes after a logged exception.
                this.Close();
            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Disconnecting all the viewers: " + E.ToString());
                this.Close();
            }
        }

        private void DisconnectButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application. It is left alone while the
            // window shows the wait cursor.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void DisconnectButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void CloseViewer_Click(object sender, RoutedEventArgs e)
        {
            // The work is queued with BeginInvoke at Normal priority, so it runs after the click
            // handler returns.
            this.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            (System.Windows.Forms.MethodInvoker)(() =>
            {
                try
                {
                    // The row's model comes from the clicked element's DataContext. If
                    // OriginalSource is not a FrameworkElement, the resulting null access is
                    // caught and logged below.
                    ConnectedViewerMachineModel obj_ConnectedMachineModelData = (e.OriginalSource as FrameworkElement).DataContext as ConnectedViewerMachineModel;

                    if (obj_ConnectedMachineModelData != null)
                    {
                        // Writes a single MAC with no trailing pipe, replacing whatever
                        // SessionCloseList held before.
                        ini.Write("SessionCloseList", obj_ConnectedMachineModelData.ConnectedMachineMACID, "multiple_conn");
                        try
                        {
                            EventWaitHandle Event = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCCloseConnection");
                            Event.Set();
                        }
                        catch (Exception E)
                        {
                            RPCSuiteLog.WriteLogFile(" E @ RPCCloseConnection event 1 [" + E.ToString() + "]");
                        }
                        RPCSuiteLog.WriteLogFile("Disconnecting: " + obj_ConnectedMachineModelData.ConnectedMachineName + ": " + obj_ConnectedMachineModelData.ConnectedMachineMACID);
                    }

                    // Runs even when no model was found; it re-reads the ini, so the row stays
                    // until machine_list itself changes.
                    RefreshConnectedMachineList(sender, e);
                }
                catch (Exception E)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ disconnecting viewer : " + E.ToString());
                }
            })
            );
        }

        private void CloseViewer_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Same hover cursor handling as the Disconnect button.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void CloseViewer_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Event to wait for refreshing list of connected machine which is initiated after the connect functionality 
        /// </summary>
        private void WaitForRefreshConnectedMachineListUIEvent()
        {
            // Opens the named global manual-reset event, or creates it if it does not exist.
            EventWaitHandle m_AccessedHostUIEvent = null;
            try
            {
                m_AccessedHostUIEvent = null;
                if (m_AccessedHostUIEvent == null)
                {
                    m_AccessedHostUIEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCAccessedHostUIEvent");
                }

                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("WaitForConnectedHostEvent: Waiting");
                        // Blocks until the event is set. The Reset that follows is needed because
                        // a manual-reset event stays signaled, and without it WaitOne would return
                        // again at once.
                        m_AccessedHostUIEvent.WaitOne();
                        RPCSuiteLog.WriteLogFile("WaitForConnectedHostEvent Received");
                        m_AccessedHostUIEvent.Reset();
                        // The flag is checked only after a wake-up, so after the window closes
                        // this thread stays blocked until the next signal and then exits.
                        if (bIsWindowOpen)
                        {
                            // Invoke is synchronous, so the next wait starts only after the
                            // refresh on the UI thread has finished. If there is no current
                            // Application, the refresh is skipped.
                            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                try
                                {
                                    RefreshConnectedMachineList(null, null);
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception at WaitForConnectedHostEvent @ RefreshConnectedMachineList: " + e.ToString());
                                }
                            });
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("DisplayConnectedViewerWindow is in closed state");
                            break;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // On thread abort, the handle is closed and the loop ends.
                        m_AccessedHostUIEvent.Close();
                        break;
                    }
                    catch (Exception ex)
                    {
                        Thread.Sleep(1000);
                        m_AccessedHostUIEvent.Close();
                        RPCSuiteLog.WriteLogFile("Exception at WaitForConnectedHostEvent 1: " + ex.Message);
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at WaitForConnectedHostEvent 2: " + ex.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at WaitForConnectedHostEvent 3: " + ex.Message);
            }
        }
    }
}
