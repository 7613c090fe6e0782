/*
 * Shows the viewers currently connected to this machine in a list, lets the user end one session
 * or all of them, and keeps the list current from a background thread. The constructor fills
 * ConnectedMachineInfoList and starts WaitForConnectedHostEvent. That method waits on a named
 * system event, rebuilds the list from RemotePCMainUI and rebinds it on the UI thread. The button
 * handlers and the watcher share ConnectedMachineInfoList, the static Instance and a thread slot
 * in RemotePCMainUI.GetInstance.objListOfThreads. Every button path that closes the window stops
 * the watcher through that slot before CloseDialogWindow runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for AccessedHost.xaml
    /// </summary>
    public partial class AccessedHost : Window
    {
        /// <summary>
        /// Set to the newest window by the constructor and cleared in CloseDialogWindow, so it is
        /// null once the window has closed through that method.
        /// </summary>
        public static AccessedHost Instance;
        /// <summary>
        /// A plain List has no change notification, so every change is followed by resetting
        /// ItemsSource and calling Items.Refresh; the watcher thread replaces it wholesale on each
        /// refresh signal.
        /// </summary>
        private List<AccessedHostConnectedViewerInfo> ConnectedMachineInfoList = new List<AccessedHostConnectedViewerInfo>();
        /// <summary>
        /// Decides whether CloseDialogWindow sets DialogResult.
        /// </summary>
        private bool FromToastPopUp = false;

        public AccessedHost(List<ConnectedViewerInfoClass> allConnectedViewerInfo, bool fromToastPopUp)
        {
            try
            {
                // ProcessRenderMode is process-wide, so this switches the whole application to
                // software rendering, not just this window.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                Instance = this;
                // Each entry keeps only viewerName and viewerMachineID; an empty input gives an
                // empty list, and the window stays open until a refresh signal reports zero
                // viewers or a button closes it.
                ConnectedMachineInfoList = allConnectedViewerInfo.Select(x => new AccessedHostConnectedViewerInfo { MachineName = x.viewerName, MachineID = x.viewerMachineID }).ToList();
                lstboxMachinesList.ItemsSource = ConnectedMachineInfoList;
                // The watcher's thread is stored in the shared slot that KillRunningThread later
                // passes to ThreadFunctions.AbortThread.
                ThreadFunctions.CreateThread(() => WaitForConnectedHostEvent(), ref RemotePCMainUI.GetInstance.objListOfThreads.WaitForConnectedHostEventAtAccessedHostThread);
                FromToastPopUp = fromToastPopUp;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AccessedHost : " + ex.ToString());
            }
            // Assigned again after the catch so the flag is set even when an earlier step in the
            // try throws.
            FromToastPopUp = fromToastPopUp;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The watcher is stopped before closing so it cannot rebind the list or close the
                // window afterwards.
                KillRunningThread();
                ConnectedMachineInfoList.Clear();
                CloseDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AccessedHost - btnClose_Click : " + ex.ToString());
            }
        }

        private void CloseSessionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's DataContext is the bound row; anything that is not an
                // AccessedHostConnectedViewerInfo makes the cast null and the click does nothing.
                var item = (sender as FrameworkElement).DataContext;
                var selectedItem = item as AccessedHostConnectedViewerInfo;
                if (selectedItem != null)
                {
                    // The row is looked up again by machine ID instead of removing selectedItem,
                    // because the watcher may have replaced the list with new objects since the
                    // row was bound.
                    RemotePCMainUI.GetInstance.CloseConnectedViewer(selectedItem.MachineID);
                    var selectResult = ConnectedMachineInfoList?.FirstOrDefault(x => x.MachineID == selectedItem.MachineID);
                    if (selectResult != null)
                    {
                        ConnectedMachineInfoList.Remove(selectResult);
                        lstboxMachinesList.ItemsSource = ConnectedMachineInfoList;
                        lstboxMachinesList.Items.Refresh();
                    }

                    // Removing the last row closes the window, e.g. one viewer listed, its close
                    // button clicked, the count drops from 1 to 0.
                    if(ConnectedMachineInfoList.Count == 0)
                    {
                        KillRunningThread();
                        ConnectedMachineInfoList.Clear();
                        CloseDialogWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AccessedHost - CloseSessionButton_Click : " + ex.ToString());
            }
        }

        private void btnDisconnectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                KillRunningThread();
                ConnectedMachineInfoList.Clear();
                // The local list is emptied before RemotePCMainUI is asked to end every session.
                RemotePCMainUI.GetInstance.CloseAllConnectedSessionHosts();
                CloseDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AccessedHost - btnDisconnectAll_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the watcher thread. The outer loop creates the named manual-reset event,
        /// retrying on failure; the inner loop waits for it, rebuilds the list and rebinds it. It
        /// leaves when a refresh finds no viewers and then closes the window, while a
        /// ThreadAbortException ends it at once.
        /// </summary>
        private void WaitForConnectedHostEvent()
        {
            int retryCount = 0;
            bool isConnectionCount0 = false;

            while (true)
            {
                try
                {
                    // Creates or opens the system-wide event with this name, so another component
                    // can signal this thread; the initial state false means it waits for the first
                    // signal.
                    EventWaitHandle objectEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("WaitForConnectedHostEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);
                            objectEvent.WaitOne();
                            Log.WriteLogFile("WaitForConnectedHostEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);
                            // A manual-reset event stays signalled, so without this Reset the next
                            // WaitOne would return at once and the loop would spin.
                            objectEvent.Reset();

                            var allConnectedhosts = RemotePCMainUI.GetInstance.GetAllConnctedViewersInfo(); 
                            ConnectedMachineInfoList = allConnectedhosts.Select(x => new AccessedHostConnectedViewerInfo { MachineName = x.viewerName, MachineID = x.viewerMachineID }).ToList();

                            // Invoke blocks until the UI thread has rebound the list; with no
                            // Application the rebinding is skipped but the count check below still
                            // runs.
                            System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                            {
                                try
                                {
                                    lstboxMachinesList.ItemsSource = ConnectedMachineInfoList;
                                    lstboxMachinesList.Items.Refresh();
                                }
                                catch (Exception) { };
                            });

                            // The count comes from the fresh host list, so a signal that reports
                            // zero viewers ends both loops and leads to the window closing.
                            if (allConnectedhosts.Count == 0) 
                            {
                                isConnectionCount0 = true;
                                break; 
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // The handle to the named event is closed before the thread ends.
                            objectEvent.Close();
                            objectEvent = null;
                            return;
                        }
                        catch (Exception e)
                        {
                            // Other errors in one refresh are logged and the thread goes back to
                            // waiting.
                            Log.WriteLogFile("Exception at WaitForConnectedHostEvent: " + e.Message);
                        }
                    };
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception e)
                {
                    // Only event creation failures reach here: failures set retryCount to 1, 2, 3
                    // and 4 and continue, the fifth sets it to 5 and falls to the break, so at
                    // most five attempts are made, one second apart.
                    Thread.Sleep(1000);
                    retryCount++;
                    Log.WriteLogFile("Exception while creating event (" + retryCount + ") at WaitForConnectedHostEvent: " + e.ToString());
                    if (retryCount < 5) continue;
                }
                // Reached after the inner loop breaks on zero viewers or after the fifth failed
                // creation; either way the outer loop ends.
                break;
            };

            // Only the zero-viewer case closes the window; giving up on event creation leaves it
            // open.
            if (isConnectionCount0) 
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(delegate
                {
                    CloseDialogWindow();
                });
            }
        }

        /// <summary>
        /// Failures are logged and swallowed so the calling close path still runs.
        /// </summary>
        private void KillRunningThread()
        {
            try
            {
                ThreadFunctions.AbortThread(ref RemotePCMainUI.GetInstance.objListOfThreads.WaitForConnectedHostEventAtAccessedHostThread);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillRunningThread : " + ex.ToString());
            }
        }

        private void CloseDialogWindow()
        {
            try
            {
                // WPF only accepts DialogResult on a window opened with ShowDialog; it is set here
                // only when FromToastPopUp is false.
                if (!FromToastPopUp)
                {
                    this.DialogResult = false;
                }
                // Instance is cleared before Close so code checking it no longer sees this window.
                Instance = null;
                this.Close();
            }
            catch (Exception ex) { }
        }

        private void lstboxMachinesList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;
                if (scrollViewer != null)
                {
                    // An extent taller than the viewport means the list scrolls, and the close
                    // button's left margin drops from 6 to 3.
                    if (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight)
                    {
                        btnClose.Margin = new Thickness(3, 0, 0, 0);
                    }
                    else
                    {
                        btnClose.Margin = new Thickness(6, 0, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ AccessedHost - lstboxMachinesList_ScrollChanged : " + ex.ToString());
            }
        }
    }
}
