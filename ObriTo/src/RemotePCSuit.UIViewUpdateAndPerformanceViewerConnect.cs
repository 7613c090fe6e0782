/*
 * Refreshes the host-group list window and forwards connect, cancel, restart and error-report
 * requests for a host to a separate performance viewer over a pipe client. UpdateUIView sorts the
 * groups, swaps in a new observable collection on the UI thread and hands it to
 * UpdateEmptyAndGroupList, which picks either the list panels or an empty-state panel and message.
 * The performance methods share one gate sequence: the pipe-success flag, the host's status,
 * version and OS values, a running RPCPerfViewer process, a connected pipe and a non-empty
 * MachineID. ConnectPerformanceViewer clears IsLastClickedPerfFT, and
 * CancelConnectionPerformanceViewer reads it to pick which cancel to send. The connect click and
 * the shortcut cancel watcher both find running RPCCoreViewer processes through WMI command lines
 * and kill those whose decoded argument matches the host's MachineID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Policy;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Timers;
using Path = System.IO.Path;
using System.Management;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using MessageBox = System.Windows.MessageBox;
using ListViewItem = System.Windows.Controls.ListViewItem;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using Drawing = System.Drawing;
using System.Windows.Media.Effects;
using ObriTo.Common;
using ObriTo.Properties;
using System.Windows.Ink;
using Microsoft.Web.WebView2.Wpf;
using System.Web.UI.WebControls;
using Microsoft.Web.WebView2.Core;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using System.Windows.Automation;
using FileMode = System.IO.FileMode;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Update UI
        /// <summary>
        /// Rebuilds the bound group collection and refreshes the surrounding panels and the
        /// expand/collapse icon. SearchPattern is passed through so the empty-state message can
        /// tell "no results" from "no computers". SwitchtoMainWindow forces the list refresh even
        /// while some setup panels are open. Exceptions are logged and swallowed, so a failed
        /// refresh leaves the previous view in place.
        /// </summary>
        private void UpdateUIView(List<GroupListDataModel> FinalObsColGrpHostListData, string SearchPattern = "", bool SwitchtoMainWindow = false)
        {
            bool Collaspe = false;
            try
            {
                // Quits before touching any UI when the DesktopIconClick section's Login value is
                // not exactly "true"; a missing value also stops the refresh here.
                if (ini.Read("Login", "DesktopIconClick") != "true")
                {
                    RPCSuiteLog.WriteIncLogFile("^^^Application logout inititated, so quiting from here");
                    return;
                }

                // Sorting happens on a copy, so the caller's list keeps its own order.
                FinalObsColGrpHostListData = FinalObsColGrpHostListData.OrderBy(x => x.index).ToList();

                // Collaspe becomes true only when every group is expanded. An empty list also
                // gives true, because no group is collapsed.
                if (FinalObsColGrpHostListData.Where(x => x.IsExpanded == false).ToList().Count == 0)
                {
                    Collaspe = true;
                }

                // Invoke runs the block on the UI thread and waits for it to finish. When
                // Application.Current is null, the block is skipped and nothing is refreshed.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    Ent_ObsColGrpHostListData = new ObservableCollection<GroupListDataModel>(FinalObsColGrpHostListData);
                    // The new collection is always stored in Ent_ObsColGrpHostListData, which the
                    // performance methods walk later. It is bound to the ListView only when
                    // CompleteHostList holds fewer than 6000 hosts. At 6000 or more, the control
                    // keeps whatever source it had before.
                    if (CompleteHostList.Count < 6000)
                    {
                        GroupHostListView.ItemsSource = Ent_ObsColGrpHostListData;
                        GroupHostListView.Items.Refresh();
                    }

                    bool UIStatus = false;

                    //New UI scenarios
                    if (SwitchtoMainWindow)
                    {
                        // When a switch is requested, the main UI is restored only if one of these
                        // three panels is showing and the loading grid is collapsed. The list
                        // refresh goes ahead whether or not the switch happened.
                        if ((EnterPriseConfigureRemoteAccess.Visibility == Visibility.Visible ||
                            ConfigurePromptGrid.Visibility == Visibility.Visible ||
                            AccessRemoteComputerGrid.Visibility == Visibility.Visible))
                        {
                            if (ComputersLoadGrid.Visibility == Visibility.Collapsed)
                                SwitchToMainUI();
                        }

                        UIStatus = true;
                    }
                    else
                    {
                        // Without a switch request, the refresh runs only when all seven overlay
                        // panels are collapsed. If any one is visible, the list panels are left
                        // untouched so the panel on screen is not replaced.
                        UIStatus = (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed &&
                        FeedbackGrid.Visibility == Visibility.Collapsed &&
                        ConfigureRemoteAccess.Visibility == Visibility.Collapsed &&
                        PreferenceGrid.Visibility == Visibility.Collapsed &&
                        AccessRemoteComputerGrid.Visibility == Visibility.Collapsed &&
                        ProvideInstantAccessGrid.Visibility == Visibility.Collapsed &&
                        ConfigurePromptGrid.Visibility == Visibility.Collapsed);
                    }

                    // A fresh collection is built from the sorted list, so UpdateEmptyAndGroupList
                    // counts the same items that were just bound.
                    if (UIStatus)
                    {
                        UpdateEmptyAndGroupList(new ObservableCollection<GroupListDataModel>(FinalObsColGrpHostListData), SearchPattern);
                    }

                    // The icon shows the action the next click would take. When all groups are
                    // expanded it offers collapse, and App.IfGroupIsExpanded records that state
                    // for other code to read.
                    if (Collaspe)
                    {
                        ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/collapse-icon.png", UriKind.Relative));
                        ExpandCollapseIcon.ToolTip = Properties.strings.String_CollapseGroups;
                        App.IfGroupIsExpanded = true;
                    }
                    else
                    {
                        ExpandCollapseIcon.Source = new BitmapImage(new Uri("/Resources/expand-icon.png", UriKind.Relative));
                        ExpandCollapseIcon.ToolTip = Properties.strings.String_ExpandGroups;
                        App.IfGroupIsExpanded = false;
                    }
                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ UpdateUIView[" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Shows the group list when there is at least one group. Otherwise it shows the empty
        /// panel and sets NoListContent to the message that fits the search, the settings and the
        /// user role.
        /// </summary>
        private void UpdateEmptyAndGroupList(ObservableCollection<GroupListDataModel> FinalObsColGrpHostListData, string SearchPattern)
        {
            try
            {
                // With groups present, each panel is changed only if it is in the wrong state, so
                // the list and group grids become visible and the empty and no-host setup panels
                // become collapsed.
                if (FinalObsColGrpHostListData.Count > 0)
                {
                    if (EmptyList.Visibility == Visibility.Visible)
                    {
                        EmptyList.Visibility = Visibility.Collapsed;
                    }

                    if (GroupHostListView.Visibility == Visibility.Collapsed)
                    {
                        GroupHostListView.Visibility = Visibility.Visible;
                    }

                    if (GroupGrid.Visibility == Visibility.Collapsed)
                    {
                        GroupGrid.Visibility = Visibility.Visible;
                    }

                    if (UpperGrid.Visibility == Visibility.Collapsed)
                    {
                        UpperGrid.Visibility = Visibility.Visible;
                    }

                    if (ListGrid.Visibility == Visibility.Visible)
                    {
                        ListGrid.Visibility = Visibility.Collapsed;
                    }

                    if (SetupUAccessForNoHost.Visibility == Visibility.Visible)
                    {
                        SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                    }

                    if (SetupUAccessForNoHostGroup.Visibility == Visibility.Visible)
                    {
                        SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                    }

                }
                else if (FinalObsColGrpHostListData.Count == 0)
                {
                    // For zero groups, the empty panel and list grid replace the group list and
                    // group grid, while the upper grid stays visible.
                    EmptyList.Visibility = Visibility.Visible;
                    GroupHostListView.Visibility = Visibility.Collapsed;

                    ListGrid.Visibility = Visibility.Visible;
                    GroupGrid.Visibility = Visibility.Collapsed;

                    UpperGrid.Visibility = Visibility.Visible;

                    // A non-empty search pattern always gives the no-search-result message,
                    // whatever the settings say.
                    if (string.IsNullOrEmpty(SearchPattern))
                    {
                        // The remaining choices depend on the General Settings value List being
                        // "0". Any other value, or none, gives the NO_COMPUTERS message.
                        if (ini.Read("List", "General Settings") == "0")
                        {
                            // Only users flagged as IsUser or IsSuperAdmin can reach the setup
                            // panels. All other roles get NO_COMPUTERS.
                            if ((App.IsUser || App.IsSuperAdmin))
                            {
                                if (App.ProductName == "RemotePC")
                                {
                                    // The setup panels and their message are used only when
                                    // ProductName matches this value and ServiceType is "2" or
                                    // "3". For other product names, only the
                                    // NO_COMPUTERS_ADDED_YET text is set.
                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                        || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    {
                                        // With ServiceStarted equal to "1", the setup panels are
                                        // hidden, the message is cleared and the loading grid is
                                        // shown in place of an empty-state prompt.
                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                        {
                                            SetupUAccessForNoHost.Visibility = Visibility.Collapsed;
                                            SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;
                                            NoListContent = string.Empty;
                                            ComputersLoadGrid.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            // If the service has not started, the setup panels are
                                            // shown together with the not-added-yet message.
                                            SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                            SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                            NoListContent = Properties.strings.NO_COMPUTERS_ADDED_YET;
                                        }

                                    }
                                    else
                                    {
                                        SetupUAccessForNoHost.Visibility = Visibility.Visible;
                                        SetupUAccessForNoHostGroup.Visibility = Visibility.Visible;
                                        NoListContent = Properties.strings.NO_COMPUTERS_ADDED_YET;
                                    }
                                }
                                else
                                {
                                    NoListContent = Properties.strings.NO_COMPUTERS_ADDED_YET;
                                }
                            }
                            else
                            {
                                NoListContent = Properties.strings.NO_COMPUTERS;
                            }
                        }
                        else
                        {
                            NoListContent = Properties.strings.NO_COMPUTERS;
                        }
                    }
                    else
                    {
                        NoListContent = Properties.strings.String_NoSearchResult;
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ UpdateEmptyAndGroupList [" + ex.ToString() + "]");
            }
        }

        #endregion

        /// <summary>
        /// This function map machine type and returns int for sorting
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private int GetMachinceIType(string type)
        {
            // Turns a type string into an int used for sorting. "1" gives the HostOs.OsMac value,
            // "2" gives 2 and "3" gives 0. Any other string, including null, falls through the
            // switch and gives -1.
            int iMachineType = -1;
            try
            {
                switch (type)
                {
                    case "1":
                        iMachineType = (int)HostOs.OsMac;
                        break;
                    case "2":
                        iMachineType = 2;
                        break;
                    case "3":
                        iMachineType = 0;
                        break;
                }
            }
            catch (Exception ex) { }
            return iMachineType;
        }

        #region Search

        /// <summary>
        /// Handles edits in the search box by saving the trimmed, lower-cased text and scheduling a
        /// debounced search on a fresh STA thread.
        /// </summary>
        private void treeSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text made only of whitespace leaves the current results as they are and resets
                // the cursor. Truly empty text passes this check, so clearing the box still runs a
                // search with an empty Searchtext.
                if (string.IsNullOrEmpty(treeSearchBox.Text.Trim()) && treeSearchBox.Text.Length > 0)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    RPCSuiteLog.WriteLogFile("@@@@search criteria is empty");
                    return;
                }

                if (sender == null)
                {
                    e.Handled = true;
                }

                // The text goes into the shared Searchtext field. The debounced callback starts
                // RunSearchInThread without any argument, so that field is the only path the text
                // takes.
                Searchtext = treeSearchBox.Text.Trim().ToLower();
                // Debounce is given 100 as its interval. Each new keystroke within that window
                // resets the pending call, so a burst of typing starts one search thread, not one
                // per key.
                SearchdebounceTimer.Debounce(100, (parm) =>
                {
                    Thread t = new Thread(RunSearchInThread);
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ treeSearchBox_TextChanged[" + ex.ToString() + "]");
            }
        }

        #endregion

        /// <summary>
        /// Maps a host's OS value and state to an icon resource path. Online states give PNGs and
        /// in-session states give animated GIFs. Mac, Android and Linux get their own images, and
        /// every other OS value uses the Windows image.
        /// </summary>
        public string GetMachineIcon(int strMachineType, int strHostStatus)// host status 3 for offline, 2 for inconnectionsession, osmac macincon
        {
            string url = "/Resources/Windows_online_1.png";
            // A state other than online, in-session or offline matches no case and keeps the
            // Windows online default. For example, (HostOs.OsLinux, HostState.Offline) returns
            // "/Resources/linux-offline.png".
            switch (strHostStatus)
            {
                case (int)HostState.Online:
                    if (strMachineType == (int)HostOs.OsMac)//user mac
                    {
                        url = "/Resources/mac_online_1.png";
                    }
                    else if (strMachineType == (int)HostOs.Android)
                    {
                        url = "/Resources/android-online.png";
                    }
                    else if (strMachineType == (int)HostOs.OsLinux)
                    {
                        url = "/Resources/linux-online.png";
                    }
                    else
                    {
                        url = "/Resources/Windows_online_1.png";
                    }
                    break;
                case (int)HostState.InConnectionSession:
                    if (strMachineType == (int)HostOs.OsMac)//user mac
                    {
                        url = "/Resources/mac_insession_1.gif";
                    }
                    else if (strMachineType == (int)HostOs.Android)
                    {
                        url = "/Resources/android-insession-1x.gif";
                    }
                    else if (strMachineType == (int)HostOs.OsLinux)
                    {
                        url = "/Resources/linux-insession.gif";
                    }
                    else
                    {
                        url = "/Resources/Windows_insession_1.gif";
                    }
                    break;
                case (int)HostState.Offline:
                    if (strMachineType == (int)HostOs.OsMac)//user mac
                    {
                        url = "/Resources/mac_offline_1.png";
                    }
                    else if (strMachineType == (int)HostOs.Android)
                    {
                        url = "/Resources/android-offline.png";
                    }
                    else if (strMachineType == (int)HostOs.OsLinux)
                    {
                        url = "/Resources/linux-offline.png";
                    }
                    else
                    {

                        url = "/Resources/Windows_offline_1.png";
                    }
                    break;
            }
            return url;
        }

        /// <summary>
        /// Toggles between recording _time1 and _time2 on alternate calls. It returns true when the
        /// gap between the two stored times is more than 1.5 seconds in either direction.
        /// </summary>
        private bool CalcualteTime()
        {
            var IsTimeDisplay = false;
            TimeSpan tickingdifferenceinSecondsNegative = new TimeSpan();
            // Odd calls refresh _time1 and even calls refresh _time2, so Istimevalid tracks which
            // half of the pair comes next.
            if (Istimevalid == false)
            {
                _time1 = DateTime.Now;
                Istimevalid = true;
            }
            else
            {
                _time2 = DateTime.Now;
                Istimevalid = false;
            }

            // The difference is computed on every call. On an even call it measures the pair just
            // completed: a second call 2 s after the first gives +2 s, which is over the limit, so
            // the result is true. On an odd call, _time2 is from the previous pair and is older
            // than the new _time1, so the value is negative. Starting a new pair 5 s after the
            // last one gives -5 s, which is below -1.5 s, so the result is also true.
            TimeSpan difference = _time2 - _time1;
            TimeSpan tickingdifference = TimeSpan.Parse("00:00:01.5");
            tickingdifferenceinSecondsNegative = TimeSpan.Parse("-00:00:01.5");
            if (difference > tickingdifference || difference < tickingdifferenceinSecondsNegative)
            {
                IsTimeDisplay = true;
            }
            RPCSuiteLog.WriteLogFile("_time1:" + _time1.ToString().Trim());
            RPCSuiteLog.WriteLogFile("_time2:" + _time2.ToString().Trim());
            RPCSuiteLog.WriteLogFile("time diff:" + difference.ToString().Trim());
            RPCSuiteLog.WriteLogFile("time diff:" + difference.ToString().Trim());
            return IsTimeDisplay;
        }

        /// <summary>
        /// Asks the performance viewer to connect to the given host, passing the window handle and
        /// an optional shortcut handle. Returns true only after the request has been sent. It
        /// returns false when any gate fails, when MachineID is blank (with no log line), or on an
        /// exception.
        /// </summary>
        public bool ConnectPerformanceViewer(GroupListDataModel CodecHeldItem, string shortcuthandle = "")
        {
            try
            {
                // App.IsPerformancePipeConnectionSuccess is checked first, so no process lookup or
                // pipe call is made once the pipe setup has failed.
                if (!App.IsPerformancePipeConnectionSuccess)
                {
                    RPCSuiteLog.WriteLogFile("Performance Pipe Connection is Failed so return False @ ConnectPerformanceViewer, " + CodecHeldItem.MachineName);
                    return false;
                }

                // Only hosts with RemotedataStatus "1" or "2", iHostVersion of at least 7665 and
                // MachineOS equal to 1 are sent to the performance viewer. The same test is
                // repeated in the cancel and restart methods.
                if ((CodecHeldItem.RemotedataStatus == "1" || CodecHeldItem.RemotedataStatus == "2")
                    && CodecHeldItem.iHostVersion >= 7665 && CodecHeldItem.MachineOS == 1)
                {
                    // The viewer process must be running and the pipe must report connected. If
                    // the process is missing, the log records whether the viewer executable exists
                    // under the install path, which separates "not installed" from "not started".
                    if (System.Diagnostics.Process.GetProcessesByName("RPCPerfViewer").Length > 0)
                    {
                        if (pipeClient.IsPerfPipeConnected())
                        {
                            if (!string.IsNullOrWhiteSpace(CodecHeldItem.MachineID))
                            {
                                #region Remove performance items 

                                // Before connecting, every host in every group of the bound
                                // collection is reset to its plain look. Per-host buttons and
                                // error markers are hidden, the name margin is restored and
                                // selection is cleared, so no stale controls stay on screen.
                                Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                                {
                                    x.Children.ToList().ForEach(y =>
                                    {
                                        HideHostGridItems(y);
                                        y.ContextMenuArrowButton = Visibility.Collapsed;
                                        y.ShowKeyButton = Visibility.Collapsed;
                                        y.ShowErrorHostKey = Visibility.Collapsed;
                                        y.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);
                                        y.IsItemSelected = false;
                                    });
                                });

                                #endregion

                                RPCSuiteLog.WriteLogFile("Performance Viewer start before: " + CodecHeldItem.MachineName);
                                // After the connect request, IsLastClickedPerfFT is set to false.
                                // CancelConnectionPerformanceViewer reads this flag, so a later
                                // cancel for this host sends the plain cancel, not the FT cancel.
                                pipeClient.ConnectToHost(CodecHeldItem.MachineID, applicationHandle, shortcuthandle);
                                CodecHeldItem.IsLastClickedPerfFT = false;
                                RPCSuiteLog.WriteLogFile("Performance Viewer started: " + CodecHeldItem.MachineName);
                                return true;
                            }

                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("No Launch of Performance Viewer as Pipe is not Connected: " + CodecHeldItem.MachineName);
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("No Launch of Performance Viewer as RPCPerfViewer.exe not running: " + CodecHeldItem.MachineName + ", and Performance File Path: " + File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"));
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("No Launch of Performance Viewer as RemotedataStatus: " + CodecHeldItem.RemotedataStatus + " and Version : " + CodecHeldItem.iHostVersion + " , " + CodecHeldItem.MachineName);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ConnectPerformanceViewer - Performance Connect [" + ex.ToString() + "] " + CodecHeldItem.MachineName);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Runs as a blocking loop that waits on the global "CancelConnection" event for one
        /// MachineID. On each signal it kills the matching viewer processes and cancels that host's
        /// connection on the UI thread. It is meant for a background thread, since WaitOne blocks
        /// without a timeout.
        /// </summary>
        private void WaitForCloseFromShortcutEvent(string ShortcutMacid)
        {
            // retry counts only failures that escape the inner loop, such as the event lookup
            // throwing. Each one waits a second, and the fifth ends the method.
            int retry = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle myEvent = null;

                    if (myEvent == null)
                        myEvent = GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\CancelConnection" + ShortcutMacid);

                    // The inner loop re-arms after every signal, so one watcher handles any number
                    // of cancel requests for the same host.
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForCloseFromShortcutEvent: Waiting");
                            // WaitOne blocks until another process or thread signals the named
                            // event. Reset runs straight after, so the next pass waits for a new
                            // signal and does not fire again at once on the old one.
                            myEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForCloseFromShortcutEvent Received");
                            myEvent.Reset();
                            RPCSuiteLog.WriteLogFile("Going to cancel host macid [" + ShortcutMacid + "]");
                            try
                            {
                                #region Kill Corespondent CoreViewer

                                // Only viewer processes with more than three arguments whose
                                // decoded third argument equals ShortcutMacid are killed. A
                                // failure while killing is logged without stopping the cancel that
                                // follows.
                                foreach (Process process in Process.GetProcessesByName("RPCCoreViewer"))
                                {
                                    string[] args = GetCommandLineArgs(process, "RPCCoreViewer");

                                    if (args.Count() > 3 && ShortcutMacid == Utilities.ConvertFromBase64(args[2].ToString(), "0"))
                                    {
                                        process.Kill();
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ killing coreviewer [" + ex.ToString() + "]");
                            }

                            // Canceling Connection
                            try
                            {
                                // The host is looked up by MachineID in CompleteHostList, and the
                                // first match is used. An empty ShortcutMacid matches nothing, so
                                // only the log line is written.
                                List<GroupListDataModel> CanceledHeldItem = CompleteHostList.Where(x => x.MachineID == ShortcutMacid && !string.IsNullOrEmpty(ShortcutMacid)).ToList();

                                if (CanceledHeldItem.Count > 0)
                                {
                                    // CancelOngoingConnection is marshalled with Invoke because
                                    // this loop runs off the UI thread. It receives a null sender
                                    // and the matched host.
                                    Application.Current?.Dispatcher?.Invoke(() =>
                                    {
                                        CancelOngoingConnection(null, CanceledHeldItem[0]);
                                    });
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Cancelled Host count null");
                                }

                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ CancelOngoingConnection [" + ex.ToString() + "]");
                            }

                        }
                        catch (ThreadAbortException)
                        {
                            // On thread abort, the event handle is closed and the method returns,
                            // which ends both loops. Any other exception inside the loop is logged
                            // and the wait starts again.
                            myEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCloseFromShortcutEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Failures from the outer block are retried after a one-second sleep. The
                    // fifth consecutive one breaks out for good.
                    Thread.Sleep(1000);
                    retry++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCloseFromShortcutEvent event (" + retry + ") at WaitForCloseFromShortcutEvent: " + ex.Message);
                    if (retry >= 5)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a plain cancel for the given MachineID, but only when the pipe reports connected.
        /// It does not check the pipe-success flag or the host rules used by the other methods, and
        /// any exception is swallowed silently.
        /// </summary>
        public void CancelConnectionFromShortcut(string strMacid)
        {
            try
            {
                if (pipeClient.IsPerfPipeConnected())
                {
                    pipeClient.CancelConnection(strMacid);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Sends a cancel to the performance viewer for the host, using the same gates as
        /// ConnectPerformanceViewer. Returns true once a cancel has been sent.
        /// </summary>
        public bool CancelConnectionPerformanceViewer(GroupListDataModel CodecHeldItem)
        {
            try
            {
                if (!App.IsPerformancePipeConnectionSuccess)
                {
                    RPCSuiteLog.WriteLogFile("Performance Pipe Connection is Failed so return False @ CancelConnectionPerformanceViewer, " + CodecHeldItem.MachineName);
                    return false;
                }

                if ((CodecHeldItem.RemotedataStatus == "1" || CodecHeldItem.RemotedataStatus == "2")
                    && CodecHeldItem.iHostVersion >= 7665 && CodecHeldItem.MachineOS == 1)
                {
                    if (System.Diagnostics.Process.GetProcessesByName("RPCPerfViewer").Length > 0)
                    {
                        if (pipeClient.IsPerfPipeConnected())
                        {
                            if (!string.IsNullOrWhiteSpace(CodecHeldItem.MachineID))
                            {
                                RPCSuiteLog.WriteLogFile("Cancel Connection PerformanceViewer start before: " + CodecHeldItem.MachineName);

                                RPCSuiteLog.WriteLogFile("IsLastClickedPerfFT: " + CodecHeldItem.IsLastClickedPerfFT);
                                // IsLastClickedPerfFT chooses the cancel kind. When it is set,
                                // CancelFTConnection is sent, and otherwise CancelConnection.
                                // ConnectPerformanceViewer clears the flag, so after a viewer
                                // connect the plain cancel is used.
                                if (CodecHeldItem.IsLastClickedPerfFT)
                                {
                                    pipeClient.CancelFTConnection(CodecHeldItem.MachineID);
                                }
                                else
                                {
                                    pipeClient.CancelConnection(CodecHeldItem.MachineID);
                                }

                                RPCSuiteLog.WriteLogFile("Cancel Connection PerformanceViewer started: " + CodecHeldItem.MachineName);
                                return true;
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("No Launch of Cancel Connection PerformanceViewer as Pipe is not Connected: " + CodecHeldItem.MachineName);
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("No Launch of Cancel Connection PerformanceViewer as RPCPerfViewer.exe not running: " + CodecHeldItem.MachineName + ", and Performance File Path: " + File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"));
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("No Launch of Cancel Connection PerformanceViewer as RemotedataStatus: " + CodecHeldItem.RemotedataStatus + " and Version : " + CodecHeldItem.iHostVersion + " , " + CodecHeldItem.MachineName);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ConnectPerformanceViewer - Performance Connect [" + ex.ToString() + "] " + CodecHeldItem.MachineName);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Asks the performance viewer to send an error report. It needs only the pipe-success
        /// flag, a running viewer process and a connected pipe. No host is involved, and true means
        /// the request was written to the pipe.
        /// </summary>
        public bool SendErrorReportPerformanceViewer()
        {
            try
            {
                if (!App.IsPerformancePipeConnectionSuccess)
                {
                    RPCSuiteLog.WriteLogFile("Performance Pipe Connection is Failed so return False @ SendErrorReportPerformanceViewer");
                    return false;
                }

                if (System.Diagnostics.Process.GetProcessesByName("RPCPerfViewer").Length > 0)
                {
                    if (pipeClient.IsPerfPipeConnected())
                    {
                        RPCSuiteLog.WriteLogFile("SendErrorReportPerformanceViewer PerformanceViewer start before");
                        // SendErrorReport is always called with false from here.
                        pipeClient.SendErrorReport(false);
                        RPCSuiteLog.WriteLogFile("SendErrorReportPerformanceViewer PerformanceViewer started");
                        return true;
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("No Launch of SendErrorReportPerformanceViewer PerformanceViewer as Pipe is not Connected");
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("No Launch of SendErrorReportPerformanceViewer PerformanceViewer as RPCPerfViewer.exe not running: , and Performance File Path: " + File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"));
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SendErrorReportPerformanceViewer [" + ex.ToString() + "] ");
                return false;
            }
            return false;
        }
        /// <summary>
        /// Requests a normal or safe-mode restart of the host through the performance viewer, using
        /// the same gates as the connect path. type must be exactly "Restart" or "RestartSafeMode"
        /// to send anything.
        /// </summary>
        public bool RestartPerformanceViewer(GroupListDataModel CodecHeldItem, string type)
        {
            try
            {
                if (!App.IsPerformancePipeConnectionSuccess)
                {
                    RPCSuiteLog.WriteLogFile("Performance Pipe Connection is Failed so return False @ Restart/RestartSafeMode PerformanceViewer, " + CodecHeldItem.MachineName);
                    return false;
                }

                if ((CodecHeldItem.RemotedataStatus == "1" || CodecHeldItem.RemotedataStatus == "2")
                    && CodecHeldItem.iHostVersion >= 7665 && CodecHeldItem.MachineOS == 1)
                {
                    if (System.Diagnostics.Process.GetProcessesByName("RPCPerfViewer").Length > 0)
                    {
                        if (pipeClient.IsPerfPipeConnected())
                        {
                            if (!string.IsNullOrWhiteSpace(CodecHeldItem.MachineID))
                            {
                                if (type == "Restart")
                                {
                                    RPCSuiteLog.WriteLogFile("Performance Restart start before: " + CodecHeldItem.MachineName);
                                    pipeClient.Restart(CodecHeldItem.MachineID, applicationHandle);
                                    RPCSuiteLog.WriteLogFile("Performance Restart started: " + CodecHeldItem.MachineName);
                                }
                                else if (type == "RestartSafeMode")
                                {
                                    RPCSuiteLog.WriteLogFile("Performance RestartSafeMode start before: " + CodecHeldItem.MachineName);
                                    pipeClient.RestartSafeMode(CodecHeldItem.MachineID, applicationHandle);
                                    RPCSuiteLog.WriteLogFile("Performance RestartSafeMode started: " + CodecHeldItem.MachineName);
                                }
                                // true is returned once the gates pass, even when type matched
                                // neither value and no restart request was sent.
                                return true;
                            }

                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("No Launch of Restart/RestartSafeMode as Pipe is not Connected: " + CodecHeldItem.MachineName);
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("No Launch of Restart/RestartSafeMode as RPCPerfViewer.exe not running: " + CodecHeldItem.MachineName + ", and Performance File Path: " + File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe"));
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("No Launch of Restart/RestartSafeMode as RemotedataStatus: " + CodecHeldItem.RemotedataStatus + " and Version : " + CodecHeldItem.iHostVersion + " , " + CodecHeldItem.MachineName);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Restart/RestartSafeMode [" + ex.ToString() + "] " + CodecHeldItem.MachineName);
                return false;
            }
            return false;
        }

        #region Buttons Click

        /// <summary>
        /// Handles a host's Connect button. It ignores clicks for a short while after one is
        /// accepted, may start a recording-space check, kills a stale viewer for the same host,
        /// checks the network and then passes the host to ConnectButtonClick.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // While AvoidMouseOverIssue is set, further clicks return at once. The flag is
                    // set here and a one-second timer is started so its Tick handler can run. Each
                    // accepted click subscribes the Tick handler again before starting the timer.
                    if (AvoidMouseOverIssue == true) return;

                    AvoidMouseOverIssue = true;
                    AvoidMouseOverIssuetimer.Interval = TimeSpan.FromSeconds(1);
                    AvoidMouseOverIssuetimer.Tick += AvoidMouseOverIssuetimer_Tick;
                    AvoidMouseOverIssuetimer.Start();
                }
                catch (Exception ex) { }

                #region Limiting by space and record Files check starts here

                try
                {
                    // Recording settings are read from RPCSettings.ini, in the section named after
                    // the username stored under DesktopIconClick. The space check runs on its own
                    // STA thread only when automatic recording is "1" and the limit is not "0", so
                    // the click is not delayed by it.
                    IniFile iniS = new IniFile("RPCSettings.ini");
                    var username = iniS.Read("Username", "DesktopIconClick");
                    var RecordingAutomatically = iniS.Read("RecordingAutomatically", username);
                    var RecordingLmt = iniS.Read("RecordingLimit", username);

                    RPCSuiteLog.WriteLogFile("RecordingAutomatically [" + RecordingAutomatically + "][ RecordingLmt [" + RecordingLmt + "]");
                    if (RecordingAutomatically == "1" && RecordingLmt != "0")
                    {
                        Thread t = new Thread(CheckRecordingSpaceLimit);
                        t.SetApartmentState(ApartmentState.STA);
                        t.Start();
                    }
                }
                catch (Exception e1)
                {
                    RPCSuiteLog.WriteLogFile("E @  CheckRecordingSpaceLimit - CB-Click" + e1.ToString());
                }

                #endregion


                GroupListDataModel CodecHeldItem = null;
                // The host comes from the DataContext of the element that raised the event. A
                // click whose source has no GroupListDataModel context skips the connect path but
                // is still marked handled.
                CodecHeldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                if (CodecHeldItem != null)
                {
                    try
                    {
                        #region Kill Corespondent CoreViewer

                        // A viewer process is killed only when it has more than three arguments,
                        // its decoded second argument equals the clicked host's MachineID, and its
                        // last argument is not LAUNCH_INSTANT. This clears an old viewer for the
                        // same host before a new one is launched.
                        foreach (Process process in Process.GetProcessesByName("RPCCoreViewer"))
                        {
                            string[] args = GetCommandLineArgs(process, "RPCCoreViewer");

                            RPCSuiteLog.WriteLogFile("cmdline count [" + args.Count() + "]");
                            RPCSuiteLog.WriteLogFile("Connected Host MACID [" + CodecHeldItem.MachineID + "]");

                            if (args.Count() > 3)
                            {
                                RPCSuiteLog.WriteLogFile("cmdline[1].ToString() [" + args[1].ToString() + "]");
                                var MachineIDCMD = Utilities.ConvertFromBase64(args[1].ToString(), "0");
                                RPCSuiteLog.WriteLogFile("After conversion [" + MachineIDCMD + "]");

                                if (CodecHeldItem.MachineID == Utilities.ConvertFromBase64(args[1].ToString(), "0") && args[args.Length - 1] != "LAUNCH_INSTANT")
                                {
                                    process.Kill();
                                    RPCSuiteLog.WriteLogFile("Since old coreviewer in not responding state, so killing the same for launching new one [" + CodecHeldItem.MachineName + "]");
                                }
                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ killing previous coreviewer [" + ex.ToString() + "]");
                    }

                    #region Connect Click

                    #region Check network is connected or not
                    // With no network, the method returns before setting e.Handled, so the event
                    // keeps routing.
                    if (!IsNetWorkAvailable())
                        return;
                    #endregion

                    // The DeepIntegration setting decides whether ConnectButtonClick gets true as
                    // its second argument.
                    if (ini.Read("DeepIntegration", "General Settings") == "1")
                    {
                        ConnectButtonClick(CodecHeldItem, true);
                    }
                    else
                    {
                        ConnectButtonClick(CodecHeldItem);
                    }
                    #endregion
                }
                e.Handled = true;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns a process's command-line tokens after removing the module's path in this
        /// assembly's folder. Unlike GetCommandLineArgs, it leaves quotes and the legacy path in
        /// place. Any failure is logged and gives an empty array.
        /// </summary>
        private string[] GetCommandLineArgsForShortcut(Process process, string strMadulename)
        {
            try
            {
                // The install folder is the assembly's path cut at its last backslash and trimmed
                // of it, so ExePath is that folder plus "\" plus the module name and ".exe".
                string _MyinstallPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                String curLocation = _MyinstallPath.Substring(0, (_MyinstallPath.LastIndexOf('\\') + 1)).TrimEnd('\\');
                var ExePath = curLocation + "\\" + strMadulename + ".exe";

                string cmdLine = ExtractCommandLineFromWin32(process);
                cmdLine = cmdLine.Replace(ExePath, "").Trim();
                RPCSuiteLog.WriteLogFile("GetCommandLineArgsForShortcut : " + cmdLine);
                // Splitting on single spaces keeps empty entries where spaces repeat, so argument
                // positions count those entries too.
                return cmdLine.Split(' ');
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetCommandLineArgs : " + ex.ToString());
            }
            return new string[] { };
        }


        /// <summary>
        /// Gives the arguments of a running module process by removing its full executable path,
        /// whether under the install folder or its legacy subfolder, then removing every quote and
        /// splitting on spaces. A failure, including a null command line from the WMI lookup, is
        /// logged and gives an empty array.
        /// </summary>
        private string[] GetCommandLineArgs(Process process, string strMadulename)
        {
            try
            {

                string _MyinstallPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                String curLocation = _MyinstallPath.Substring(0, (_MyinstallPath.LastIndexOf('\\') + 1)).TrimEnd('\\');

                var ExePath = curLocation + "\\" + strMadulename + ".exe";
                var legacyExePath = curLocation + "\\legacy\\" + strMadulename + ".exe";
                string cmdLine = ExtractCommandLineFromWin32(process);
                // Removing the paths before the quotes matters, because the quotes around the path
                // are left as a stray "" otherwise. For example, a command line made of the quoted
                // viewer path followed by a, b and c becomes "a b c" and splits into three tokens.
                // Quotes inside arguments are removed too, so a quoted argument containing spaces
                // splits into several tokens.
                cmdLine = cmdLine.Replace(ExePath, "").Replace(legacyExePath, "").Replace("\"", "").Trim(); ;

                return cmdLine.Split(' ');
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetCommandLineArgs : " + ex.ToString());
            }
            return new string[] { };
        }

        /// <summary>
        /// Reads a process's full command line from the Win32_Process WMI class by process id.
        /// </summary>
        string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    using (ManagementObjectCollection objects = searcher.Get())
                    {
                        // The id filter gives at most one row. The result is null when no row
                        // matches or CommandLine is null, which callers then hit when they call
                        // Replace.
                        return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }

            // An empty string is returned only when the query throws, for example when WMI is
            // unavailable.
            return string.Empty;
        }
        #endregion
    }
}
