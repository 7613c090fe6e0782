/*
 * Handles the RemotePCSuit window's UI events: hover cursors, closing the RPCPerfViewer process,
 * the configure-prompt Enable and Not Now buttons, the refresh icon, opening the power settings
 * panel, and a per-host version check. Both prompt buttons write the same three flags into
 * RPCSettings.ini, in the section named by the username stored under DesktopIconClick. Enable then
 * either starts unattended-access configuration or shows a modal UpgradeBox. Refresh restarts
 * three worker threads kept in shared fields, aborting any live one first, and picks one of two
 * websocket restarts from values in the shared ini instance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Performance Viewer

        /// <summary>
        /// Turning the toggle off stores CodecViewerLaunchSwitch as "0", then asks every running
        /// RPCPerfViewer process to close through its main window rather than killing it. If none
        /// are running, the loop does nothing. Any failure is only logged.
        /// </summary>
        private void PerformanceViewerTg_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ini.Write("CodecViewerLaunchSwitch", "0", "General Settings");

                Process[] RPCPRocessName = Process.GetProcessesByName("RPCPerfViewer");
                foreach (Process p in RPCPRocessName)
                {
                    p.CloseMainWindow();
                }
            }

            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while closing RPCPerfViewer [" + ex.ToString() + "]");
            }

        }

        #region FORMAT_CHANGES_PENDING

        /// <summary>
        /// A left double-click reuses the MouseDown handler with null sender and args, so that
        /// handler must work without them.
        /// </summary>
        private void InstantLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                InstantLabel_MouseDown(null, null);
            }
        }




        /// <summary>
        /// Right-button down and up are both marked handled, so these routed events stop at the
        /// label and go no further up the tree.
        /// </summary>
        private void InstantLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void InstantLabel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Hover handlers like this one switch the global Mouse.OverrideCursor between Hand and
        /// Arrow. They are skipped while the window's own Cursor is Wait, so a busy cursor is left
        /// alone.
        /// </summary>
        private void PerformanceViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void PerformanceViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void RPCPerformanceGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        private void RPCPerformanceGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion

        #region Config Update Changes


        /// <summary>
        /// The color and cursor are set through Dispatcher.Invoke on the UI thread. Hovering turns
        /// the text white, and leaving restores ARGB (255, 255, 100, 94).
        /// </summary>
        private void RPCPromptEnableButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                RPCPromptEnableButton.Foreground = new SolidColorBrush(Colors.White);

                if (Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }));
        }

        private void RPCPromptEnableButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                RPCPromptEnableButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 100, 94));

                if (Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }));
        }

        private void NotNowCancelButton_MouseEnter(object sender, MouseEventArgs e)
        {

            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void NotNowCancelButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The prompt flags are written and the grid hidden first, and a failure there is only
        /// logged. The rest then runs no matter what. Unless the account status is "S" and trial
        /// days are not "0", the prompt collapses, unattended configuration starts, and the method
        /// returns. Otherwise the upgrade dialog is shown.
        /// </summary>
        private void RPCPromptEnableButton_Click(object sender, RoutedEventArgs e)
        {
            RPCSuiteLog.WriteLogFile("EnableButton Clicked");

            try
            {
                // A separate IniFile on RPCSettings.ini is used here. Each flag goes into the
                // section named by the username, so the flags are kept per user.
                IniFile iniS = new IniFile("RPCSettings.ini");

                string username = iniS.Read("Username", "DesktopIconClick");
                iniS.Write("NotNow", "1", username);
                iniS.Write("DisableConfigurePromptWindow", "1", username);
                iniS.Write("DontShowEnableUI", "1", username);

                IsConfigurePromptGridVisible = false;
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile($"E @ while writitng ini file entires RPCPromptEnableButton_Click [{exception.ToString()}]");
            }

            string sAccountStatus = string.Empty;

            sAccountStatus = ini.Read("AccountStatus", "General Settings");

            string sTrialCountDays = string.Empty;
            // The trial day count is read through the shared ini instance, not iniS, from the same
            // per-user section.
            sTrialCountDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));


            // An empty status already differs from "S", so this branch runs for any status except
            // exactly "S". For example, status "" with FreeTrailDays "5" starts configuration.
            // Status "S", or FreeTrailDays "0", falls through to the upgrade dialog.
            if ((sAccountStatus != "S") ||
            string.IsNullOrEmpty(sAccountStatus))
            {
                if (sTrialCountDays != "0")
                {
                    ConfigurePromptGrid.Visibility = System.Windows.Visibility.Collapsed;
                    ConfigureUnAttendedAccess_Click(null, null);
                    RPCSuiteLog.WriteLogFile($"After ConfigureUnAttendedAccess_Click");
                    return;
                }
            }

            // bPopupOpned keeps a second popup from opening over an existing one. ShowDialog
            // blocks until the UpgradeBox closes, and only then is the main window's 0.3 dimming
            // undone.
            if (!bPopupOpned)
            {
                UpgradeBox UpgradeBoxWindow = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                this.Opacity = 0.3;
                UpgradeBoxWindow.ShowDialog();
                UpgradeBoxWindow.Opacity = 1;
                this.Opacity = 1;
            }
        }


        /// <summary>
        /// Writes the same three per-user flags as the Enable button, but without a try/catch
        /// around the ini access.
        /// </summary>
        private void NotNowCancelButton_Click(object sender, RoutedEventArgs e)
        {
            IniFile iniS = new IniFile("RPCSettings.ini");
            string username_Val = iniS.Read("Username", "DesktopIconClick");
            iniS.Write("NotNow", "1", username_Val);
            iniS.Write("DisableConfigurePromptWindow", "1", username_Val);
            iniS.Write("DontShowEnableUI", "1", username_Val);

            IsConfigurePromptGridVisible = false;


            // The prompt grid is hidden only while the enterprise configure panel is collapsed.
            // Even so, the group and machine list is queried again afterward.
            if (EnterPriseConfigureRemoteAccess.Visibility == System.Windows.Visibility.Collapsed)
            {
                HideConfigurePromptGrid();
            }

        
            QueryGroupsAndMachinces(false, false, false);
        }

        #endregion

        #region Connect Remote computer changes



        private void IconPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void IconPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Does nothing when no network is available. Otherwise it sets bRefreshButtonClick,
        /// restarts the user-type and group-list threads, and shows the loading state. It then
        /// restarts one of two websocket threads and clears the pending connection state. It does
        /// not wait for any of the threads.
        /// </summary>
        private void RefreshIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (!IsNetWorkAvailable()) return;

                try
                {
                    bRefreshButtonClick = true;


                    // Each thread restart has its own empty catch, so a failure starting one
                    // thread does not stop the next from starting.
                    try
                    {
                        if (CallUserTypeApiThread != null)
                        {
                            if (CallUserTypeApiThread.IsAlive)
                            {
                                CallUserTypeApiThread.Abort();
                            }
                        }

                        CallUserTypeApiThread = new Thread(() =>
                        {
                            GetUserType();
                        });
                        // The apartment state must be set before Start; setting it on a started
                        // thread throws, which the empty catch would silently swallow.
                        CallUserTypeApiThread.SetApartmentState(ApartmentState.STA);
                        CallUserTypeApiThread.Start();
                    }
                    catch (Exception) { }


                    try
                    {
                        if (CallGroupApiThread != null)
                        {
                            if (CallGroupApiThread.IsAlive)
                            {
                                CallGroupApiThread.Abort();
                            }
                        }

                        CallGroupApiThread = new Thread(() =>
                        {
                            GetGroupListFromBroker(false);
                        });
                        CallGroupApiThread.SetApartmentState(ApartmentState.STA);
                        CallGroupApiThread.Start();
                    }
                    catch (Exception)
                    { }






                    // The logged-in grid is swapped for the loading grid only when none of these
                    // six panels is showing, so an open panel stays in front.
                    if
                   (
                   EnterPriseConfigureRemoteAccess.Visibility == System.Windows.Visibility.Collapsed &&
                   FeedbackGrid.Visibility == System.Windows.Visibility.Collapsed &&
                    ConfigureRemoteAccess.Visibility == System.Windows.Visibility.Collapsed &&
                    PreferenceGrid.Visibility == System.Windows.Visibility.Collapsed &&
                    AccessRemoteComputerGrid.Visibility == System.Windows.Visibility.Collapsed &&
                    ProvideInstantAccessGrid.Visibility == System.Windows.Visibility.Collapsed
                    )
                    {
                        LoggedInGrid.Visibility = System.Windows.Visibility.Collapsed;

                        ComputersLoadGrid.Visibility = System.Windows.Visibility.Visible;

                        Refresh(LoggedInGrid);
                        Refresh(ComputersLoadGrid);
                    }

                    // The loading indicator is switched on whether or not the grid swap above
                    // happened.
                    UpdateComputerLoadingVisibility(true);

                    // Values are trimmed before comparing. For example, ServiceType " 3 " with
                    // ServiceStarted "1" restarts through RestartWebSocket(false). ServiceType
                    // "1", or ServiceStarted "0", starts StartNewWesockAutoRefresh on a new thread
                    // instead.
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" ||
                        ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                        ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        RPCSuiteLog.WriteLogFile($"Since machine configured, restarted webscoket");

                        if (RestartWebSocketThread != null)
                        {
                            if (RestartWebSocketThread.IsAlive)
                            {
                                RestartWebSocketThread.Abort();
                            }
                        }

                        RestartWebSocketThread = new Thread(() =>
                        {
                            RestartWebSocket(false);
                        });

                        RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                        RestartWebSocketThread.Start();
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile($"Since machine not configured, SuiteWebsocketForRefreshThread restart");

                            if (SuiteWebsocketForRefreshThread != null)
                            {
                                if (SuiteWebsocketForRefreshThread.IsAlive)
                                {
                                    SuiteWebsocketForRefreshThread.Abort();
                                }
                            }

                        SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);

                        SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                        SuiteWebsocketForRefreshThread.Start();
                    }


                }
                catch (Exception exc)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ group_update case [" + exc.ToString() + "]");
                }

                // These run right after the threads are started, not after they finish. Marking
                // the event handled stops it from routing further.
                OnlineHoststryingConnection.Clear();
                updatingConnectionStatus = false;
                e.Handled = true;
            }
            catch (Exception exception)
            {
                // Any failure resets the cursor to Arrow, so a Hand or Wait override is not left
                // in place.
                Mouse.OverrideCursor = Cursors.Arrow;
                RPCSuiteLog.WriteLogFile($"Exception : RefreshIcon_MouseDown : {exception}");
            }
        }



        #endregion



        #region Preference Changes

        /// <summary>
        /// Unlike the other hover handlers, these two set the cursor even while the window shows
        /// Wait.
        /// </summary>
        private void PowerSettingsButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }


        private void PowerSettingsButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void PowerSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Starting powercfg.cpl opens the Windows Power Options control panel applet.
            System.Diagnostics.Process.Start(new ProcessStartInfo("powercfg.cpl"));
        }

        #endregion

        #region Attended Tab

        private void AttendedtabMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void AttendedtabMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns Collapsed when the host version meets the minimum for its OS code: 7663 for 1,
        /// 7710 for 2, and 460 for 6. Any other OS code always gives Visible. For example, OS 2
        /// with version 7700 gives Visible, and OS 6 with version 460 gives Collapsed. Because
        /// &amp;&amp; binds tighter than ||, each OS code is paired with its own threshold.
        /// </summary>
        private Visibility VersionCheckForShowOldEndSession(int HostVersion, int HostMachineOS)
        {
            if (HostMachineOS == 1 &&
                HostVersion >= 7663
                ||
                (HostMachineOS == 2 &&
                HostVersion >= 7710)
                ||
                (
                HostMachineOS == 6 &&
                HostVersion >= 460
                )
                )
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
        #endregion
    }
}
