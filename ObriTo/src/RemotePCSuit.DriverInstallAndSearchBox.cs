/*
 * Drives part of the main window: context-menu sizing, hover cursors and icon swaps, clearing the
 * search box, and the display-driver and printer-driver install buttons. A button click hides the
 * button behind an in-progress label and signals a named global event. Separate background loops
 * (DoWork, DoPrintDriverWork) wait on completion events, then read RPCSettings.ini to pick the
 * Install or Uninstall caption and re-enable the button through the Dispatcher. Two more loops
 * wait on a reboot event, which shows a tray balloon, and on a wallpaper-restore event, which
 * reapplies the wallpaper path stored in settings. Handlers share Mouse.OverrideCursor and the
 * PreferenceLoading and DisableContextMenu flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace ObriTo
{
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Returns the widest entry among the menu items flagged visible, giving one width for all
        /// shown items. For example, if only Remove (150) and Shortcut (230) are visible, the
        /// result is 230. If no flag is set, or an exception is logged, the result is 0.
        /// </summary>
        private double GetCommonContextMenuWidth(bool bIsPersonalKeyVisible, bool bIsRemoveVisible, bool bIsRenameVisible, bool bIsRebootVisible, bool bIsSafeRebootVisible, bool bIsMoveVisible, bool bIsClearCredVisible, bool bIsShareVisible, bool bIsShortcutCreateVisible, bool bIsDisableNowVisible, bool bIsCommentsVisible)
        {
            try
            {
                List<double> menuItemWidthsList = new List<double>();
                if (bIsPersonalKeyVisible)
                {
                    menuItemWidthsList.Add(200);
                }
                if (bIsRemoveVisible)
                {
                    menuItemWidthsList.Add(150);
                }
                if (bIsRenameVisible)
                {
                    menuItemWidthsList.Add(150);
                }
                if (bIsRebootVisible)
                {
                    menuItemWidthsList.Add(150);
                }
                if (bIsSafeRebootVisible)
                {
                    menuItemWidthsList.Add(200);
                }
                if (bIsMoveVisible)
                {
                    menuItemWidthsList.Add(100);
                }
                if (bIsClearCredVisible)
                {
                    menuItemWidthsList.Add(150);
                }
                if (bIsShareVisible)
                {
                    menuItemWidthsList.Add(150);
                }
                if(bIsShortcutCreateVisible)
                {
                    menuItemWidthsList.Add(230);
                }
                if (bIsDisableNowVisible)
                {
                    menuItemWidthsList.Add(150);
                }

                if(bIsCommentsVisible)
                {
                    menuItemWidthsList.Add(150);
                }
                // Max() throws on an empty sequence, so the count check covers the case where
                // every flag is false.
                if (menuItemWidthsList.Count > 0)
                {
                    return menuItemWidthsList.Max();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetCommonContextMenuWidth: " + ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// A visible item is shown, enabled and given the common width. An invisible item is hidden
        /// and disabled, and its width is left untouched. Hidden rather than Collapsed means the
        /// item still takes up its layout slot.
        /// </summary>
        private void AssigntoRadMenuItem(ref System.Windows.Controls.MenuItem radMenuItem,bool bIsRadMenuVisible, double dcontextMenuWidth)
        {
            try
            {
                if (bIsRadMenuVisible)
                {
                    radMenuItem.Visibility = Visibility.Visible;
                    radMenuItem.IsEnabled = true;
                    radMenuItem.Width = dcontextMenuWidth;
                }
                else
                {
                    radMenuItem.Visibility = Visibility.Hidden;
                    radMenuItem.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AssigntoRadMenuItem: " + ex.ToString());
            }
        }
        /// <summary>
        /// Applies the same visible and hidden rule as AssigntoRadMenuItem, this time to a menu
        /// separator.
        /// </summary>
        private void AssigntoRadMenuSeparator(ref System.Windows.Controls.Separator radMenuItem, bool bIsRadMenuVisible, double dcontextMenuWidth)
        {
            try
            {
                if (bIsRadMenuVisible)
                {
                    radMenuItem.Visibility = Visibility.Visible;
                    radMenuItem.IsEnabled = true;
                    radMenuItem.Width = dcontextMenuWidth;
                }
                else
                {
                    radMenuItem.Visibility = Visibility.Hidden;
                    radMenuItem.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AssigntoRadMenuItem: " + ex.ToString());
            }
        }
        /// <summary>
        /// Installs the DownArrowContextMenu resource as this element's context menu and gives
        /// every MenuItem entry a fixed width of 200. Entries that are not MenuItem, such as
        /// separators, fail the as-cast and are skipped. Any exception is swallowed without
        /// logging.
        /// </summary>
        private void SetContextMenusWidth()
        {
            try
            {
                this.ContextMenu = (ContextMenu)this.Resources["DownArrowContextMenu"];
                if (this.ContextMenu != null)
                {
                    foreach (var item in this.ContextMenu.Items)
                    {
                        var CMItem = item as MenuItem;
                        if(CMItem != null)
                        {
                            CMItem.Width = 200;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ;
            }
        }
        /// <summary>
        /// Takes the clicked row's model from the data context of the element that raised the
        /// event. It then gets this machine's ID from the ID entry in General Settings. If that
        /// entry is blank, it calls GetMACAddress and saves a non-empty result, so later clicks
        /// read it back from the file.
        /// </summary>
        private void PersonalKeyButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
            if (string.IsNullOrEmpty(ini.Read("ID", "General Settings").Trim()))
            {
                MACID = GetMACAddress(MACID);
                if (!string.IsNullOrEmpty(MACID))
                    ini.Write("ID", MACID, "General Settings");
            }
            else
            {
                MACID = ini.Read("ID", "General Settings").Trim();
            }

            // The personal-key action runs only for the row that is this machine. The status test
            // is an exact string match, including the typographic apostrophe, so any other status
            // text skips the action.
            if (ContextMenuClickedItem.MachineID == MACID && ContextMenuClickedItem.ConnectionStatus == "You’re on this computer!")
            {
                ContextMenuPersonalKey_Click(sender, e);
            }
        }
        /// <summary>
        /// Swaps the key icon to its hover image, and the leave handler restores the normal image.
        /// A sender that is not an Image is ignored.
        /// </summary>
        private void PersonalKeyIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/key-icon-hover.png"), UriKind.Relative));
            }
        }
        private void PersonalKeyIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/key-icon.png"), UriKind.Relative));
            }
        }
        /// <summary>
        /// Clearing ContextMenu means a right-click inside the search border opens no window menu.
        /// SetContextMenusWidth is what loads the menu again from resources.
        /// </summary>
        private void BorderForSearch_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.ContextMenu = null;
            }
            catch (Exception ex)
            {
                ;
            }
        }
        private void treeSearchBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// PreferenceLoading marks a check change made while preferences are being applied, and
        /// that change is not saved. The flag is cleared after one toggle, so any later user toggle
        /// calls UpdateRDPFlag.
        /// </summary>
        private void ConnectViaRDP_Checked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateRDPFlag();
            PreferenceLoading = false;
        }
        private void ConnectViaRDP_Unchecked(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateRDPFlag();
            PreferenceLoading = false;
        }
        /// <summary>
        /// The hand cursor is set only when the window is not showing the wait cursor, so busy
        /// feedback is not replaced. The leave handler uses the same check before restoring the
        /// arrow.
        /// </summary>
        private void ConnectViaRDP_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void ConnectViaRDP_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        //function to check if audio device available
        public bool IsAudioDeviceAvailabe()
        {
            // Returns true only when the native waveOutGetNumDevs call reports at least one output
            // device. If that call throws, for example because the native function cannot be
            // loaded, the error is logged and the result is false.
            bool isAvailable = false;
            List<String> audioDeviceList = new List<String>();
            try
            {
                UInt32 deviceCount = 0;
                try
                {
                    deviceCount = waveOutGetNumDevs();
                }
                catch (Exception ex)
                {
                    isAvailable = false;
                    RPCSuiteLog.WriteLogFile("Exception @ waveOutGetNumDevs [" + ex.ToString() + "]");
                    return isAvailable;
                }
                if (deviceCount > 0)
                    isAvailable = true;
                else
                    isAvailable = false;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while enumerating Audiodevices [" + ex.ToString() + "]");
            }
            return isAvailable;
        }
        /// <summary>
        /// Resets the search: the expanded-group name, the box text and the static Searchtext
        /// shared across instances are all emptied. The close icon then gives way to the search
        /// icon. Setting Handled stops the mouse-down from bubbling up to parent elements.
        /// </summary>
        private void SearchCloseImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.ExpandGroupName = string.Empty;
                treeSearchBox.Text = string.Empty;
                RemotePCSuit.Searchtext = string.Empty;
                SearchCloseImage.Visibility = Visibility.Hidden;
                Search.Visibility = Visibility.Visible;
                e.Handled = true;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Shows a text cursor over the search area with no wait-cursor check, unlike the other
        /// hover handlers.
        /// </summary>
        private void Search_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.IBeam; ;
        }
        private void Search_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
       
        /// <summary>
        /// Background loop for display-driver results. It opens or creates the named manual-reset
        /// event, then blocks on it again and again. On each signal it reads InstallDisplayDriver
        /// from the settings file: "1" makes the button offer Uninstall, and any other value makes
        /// it offer Install. UI changes go through Dispatcher.Invoke because this runs off the UI
        /// thread.
        /// </summary>
        private void DoWork()
        {
            int eventErrCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle m_simpleEvent = null;
                    if (m_simpleEvent == null)
                    {
                        // The Global prefix puts the event in the machine-wide namespace, so the
                        // process that finishes the driver work can signal the same name. If
                        // creation fails, for example from access rights, the error lands in the
                        // outer catch and creation is retried.
                        m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCBlankHostDriverOperationDone");
                    }

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("DriverOpDonehandle: Waiting");
                            m_simpleEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("DriverOpDonehandle Received");
                            // A manual-reset event stays signaled until it is reset. Without this
                            // reset, every later WaitOne would return at once and the loop would
                            // spin.
                            m_simpleEvent.Reset();

                            try
                            {
                                // A new IniFile is read on each signal so that the value written
                                // by the other side is picked up.
                                IniFile ini = new IniFile("RPCSettings.ini");
                                if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        BlankHostScreenLabel.Visibility = Visibility.Hidden;
                                        InstallDisplayDriver.Visibility = Visibility.Visible;
                                        InstallDisplayDriver.Content = Properties.strings.String_Uninstall;
                                    });
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        BlankHostScreenLabel.Visibility = Visibility.Hidden;
                                        InstallDisplayDriver.Visibility = Visibility.Visible;
                                        InstallDisplayDriver.Content = Properties.strings.String_Install;
                                    });
                                }
                                // Re-enables the button that InstallDisplayDriver_click disabled,
                                // which completes the cycle from click to done.
                                this.Dispatcher.Invoke(() =>
                                {
                                    InstallDisplayDriver.IsEnabled = true;
                                    Refresh(InstallDisplayDriver);
                                });
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            m_simpleEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at DriverOpDonehandle: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    eventErrCount += 1;
                    RPCSuiteLog.WriteLogFile("Exception while creating DriverOpDonehandleReceive event (" + eventErrCount + ") at DriverOpDonehandleReceiveEvent: " + ex.Message);
                    if (eventErrCount >= 5)
                        break;
                    else
                        continue;
                }
            }
        }

        /// <summary>
        /// Runs the same wait, reset and update cycle as DoWork, but for the printer-driver
        /// completion event and button. IsPrinterInstalled set to "1" selects the Uninstall
        /// caption.
        /// </summary>
        private void DoPrintDriverWork()
        {
            int eventErrCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle m_simpleEvent = null;
                    if (m_simpleEvent == null)
                    {
                        m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPrinterDriverOperationDone");
                    }

                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("PrinterDriverOpDonehandle: Waiting");
                            m_simpleEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("PrinterDriverOpDonehandle Received");
                            m_simpleEvent.Reset();

                            try
                            {
                                // Unlike DoWork, this pauses one second after the signal before
                                // reading the settings file.
                                Thread.Sleep(1000);
                                IniFile ini = new IniFile("RPCSettings.ini");
                                if (ini.Read("IsPrinterInstalled", "General Settings") == "1")
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        PrintScreenLabel.Visibility = Visibility.Hidden;
                                        InstallPrinterDriver.Visibility = Visibility.Visible;
                                        InstallPrinterDriver.Content = Properties.strings.String_Uninstall;
                                    });
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        PrintScreenLabel.Visibility = Visibility.Hidden;
                                        InstallPrinterDriver.Visibility = Visibility.Visible;
                                        InstallPrinterDriver.Content = Properties.strings.String_Install;
                                    });
                                }

                                this.Dispatcher.Invoke(() =>
                                {
                                    InstallPrinterDriver.IsEnabled = true;
                                    Refresh(InstallPrinterDriver);
                                });
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            m_simpleEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at PrinterDriverOpDonehandle: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    eventErrCount += 1;
                    RPCSuiteLog.WriteLogFile("Exception while creating PrinterDriverOpDonehandle event (" + eventErrCount + ") at PrinterDriverOpDonehandle: " + ex.Message);
                    if (eventErrCount >= 5)
                        break;
                    else
                        continue;
                }
            }
        }
        /// <summary>
        /// Background loop that waits on the remote-reboot event. Each signal shows a Windows Forms
        /// tray balloon for 5000 ms with the logged-out title and the admin-reboot text. Errors
        /// inside the loop are logged, and the next attempt follows after one second.
        /// </summary>
        private void WaitForRebootEvent()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        // A new event handle and a new NotifyIcon are created on each pass through
                        // the loop.
                        EventWaitHandle m_simpleEvent = null;
                        if (m_simpleEvent == null)
                        {
                            m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteReboot");
                        }

                        RPCSuiteLog.WriteLogFile("Reboot event: Waiting");
                        m_simpleEvent.WaitOne();
                        RPCSuiteLog.WriteLogFile("REboot event from service ");
                        m_simpleEvent.Reset();

                        System.Windows.Forms.NotifyIcon notification = new System.Windows.Forms.NotifyIcon();
                        notification.Visible = true;
                        notification.Icon = System.Drawing.SystemIcons.Information;
                        notification.BalloonTipTitle = Properties.strings.String_LoggedOutOfAccount;
                        notification.BalloonTipText = Properties.strings.String_AdminInitiatedReboot;
                        notification.ShowBalloonTip(5000);
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile(" E @ WaitForRebootEvent [" + ex.ToString() + "]");
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ WaitForRebootEvent [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Chooses the action from the current caption: the Install text signals the install event,
        /// and any other caption signals the uninstall event. Either way, the button is hidden and
        /// disabled and an in-progress label takes its place. DoWork restores the button when the
        /// completion event arrives.
        /// </summary>
        private void InstallDisplayDriver_click(object sender, System.Windows.RoutedEventArgs e)
        {
            InstallDisplayDriver.Background = new SolidColorBrush(Colors.Gray);
            if (InstallDisplayDriver.Content.ToString() == Properties.strings.String_Install)
            {
                InstallDisplayDriver.Visibility = Visibility.Hidden;
                BlankHostScreenLabel.Visibility = Visibility.Visible;
                BlankHostScreenLabel.Margin = new System.Windows.Thickness(320, -60, 0, 0);

                // A message longer than 25 characters is cut to its first 20 plus "...", and the
                // tooltip keeps the full text. For example, a 30-character message shows 20
                // characters and an ellipsis.
                if (Properties.strings.String_InstallMonitorDriverInprogress.Length > 25)
                {
                    BlankHostScreenLabel.Content = Properties.strings.String_InstallMonitorDriverInprogress.Substring(0, 20) + "...";
                }
                else
                {
                    BlankHostScreenLabel.Content = Properties.strings.String_InstallMonitorDriverInprogress;
                }
                BlankHostScreenLabel.ToolTip = Properties.strings.String_InstallMonitorDriverInprogress;
                InstallDisplayDriver.IsEnabled = false;
                Refresh(InstallDisplayDriver);

                try
                {
                    // Opens or creates the named event and signals it, and the driver work runs
                    // wherever that event is awaited. A failure here is only logged, and the label
                    // and disabled button stay as set above.
                    EventWaitHandle m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCBlankHostScreenInstall");
                    m_simpleEvent.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(" E @ RPCBlankHostScreenInstall [" + ex.ToString() + "]");
                }
            }
            else
            {
                InstallDisplayDriver.Visibility = Visibility.Hidden;
                BlankHostScreenLabel.Visibility = Visibility.Visible;
                // The uninstall label uses a smaller left margin and truncates only above 29
                // characters, still keeping 20.
                BlankHostScreenLabel.Margin = new System.Windows.Thickness(305, -60, 0, 0);

                if (Properties.strings.String_UninstallMonitorDriverInProgress.Length > 29)

                {
                    BlankHostScreenLabel.Content = Properties.strings.String_UninstallMonitorDriverInProgress.Substring(0, 20) + "...";
                }
                else
                {
                    BlankHostScreenLabel.Content = Properties.strings.String_UninstallMonitorDriverInProgress;
                }

                BlankHostScreenLabel.ToolTip = Properties.strings.String_UninstallMonitorDriverInProgress;
                InstallDisplayDriver.IsEnabled = false;
                Refresh(InstallDisplayDriver);

                try
                {
                    EventWaitHandle m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCBlankHostScreenUninstall");
                    m_simpleEvent.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(" E @ RPCBlankHostScreenUninstall [" + ex.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Printer counterpart of InstallPrinterDriver's display-driver twin,
        /// InstallDisplayDriver_click. For the Install caption it first requires IsNetWorkAvailable
        /// and returns with no layout change if that check fails. Otherwise it follows the same
        /// hide, label, disable and signal sequence, using RPCPrinterInstall or
        /// RPCPrinterUnInstall, and DoPrintDriverWork restores the button.
        /// </summary>
        private void InstallPrinterDriver_click(object sender, System.Windows.RoutedEventArgs e)
        {
            InstallPrinterDriver.Background = new SolidColorBrush(Colors.Gray);
            if (InstallPrinterDriver.Content.ToString() == Properties.strings.String_Install)
            {
                if (!IsNetWorkAvailable())
                    return;
                InstallPrinterDriver.Visibility = Visibility.Hidden;
                PrintScreenLabel.Visibility = Visibility.Visible;
                PrintScreenLabel.Margin = new System.Windows.Thickness(327, -60, 0, 0);
                // The install label truncates above 29 characters, keeping 20 plus "...", and the
                // tooltip shows the full text.
                if (Properties.strings.String_InstallPrinterDriverInProgress.Length > 29)
                {
                    PrintScreenLabel.Content = Properties.strings.String_InstallPrinterDriverInProgress.Substring(0, 20) + "...";
                }
                else
                {
                    PrintScreenLabel.Content = Properties.strings.String_InstallPrinterDriverInProgress;
                }
                PrintScreenLabel.ToolTip = Properties.strings.String_InstallPrinterDriverInProgress;
                InstallPrinterDriver.IsEnabled = false;
                Refresh(InstallPrinterDriver);

                // As with the display-driver path, a failure creating or setting this event is
                // logged; the button is then shown and enabled again.
                try
                {
                    EventWaitHandle m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPrinterInstall");
                    m_simpleEvent.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(" E @ RPCPrinterInstall [" + ex.ToString() + "]");
                    PrintScreenLabel.Visibility = Visibility.Hidden;
                    InstallPrinterDriver.Visibility = Visibility.Visible;
                    InstallPrinterDriver.IsEnabled = true;
                    Refresh(InstallPrinterDriver);
                }
            }
            else
            {
                // The uninstall path signals without any network check, and its label truncates
                // above 26 characters.
                InstallPrinterDriver.Visibility = Visibility.Hidden;
                PrintScreenLabel.Visibility = Visibility.Visible;
                PrintScreenLabel.Margin = new System.Windows.Thickness(312, -60, 0, 0);
                if (Properties.strings.String_UninstallPrinterDriver.Length > 26)
                {
                    PrintScreenLabel.Content = Properties.strings.String_UninstallPrinterDriver.Substring(0, 20) + "...";
                }
                else
                {
                    PrintScreenLabel.Content = Properties.strings.String_UninstallPrinterDriver;
                }
                PrintScreenLabel.ToolTip = Properties.strings.String_UninstallPrinterDriver;
                InstallPrinterDriver.IsEnabled = false;
                Refresh(InstallPrinterDriver);
                try
                {
                    EventWaitHandle m_simpleEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPrinterUnInstall");
                    m_simpleEvent.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile(" E @ RPCPrinterUnInstall [" + ex.ToString() + "]");
                    PrintScreenLabel.Visibility = Visibility.Hidden;
                    InstallPrinterDriver.Visibility = Visibility.Visible;
                    InstallPrinterDriver.IsEnabled = true;
                    Refresh(InstallPrinterDriver);
                }
            }
        }
        /// <summary>
        /// Uses the same wait-cursor-aware hand and arrow swap as the other hover handlers.
        /// </summary>
        private void ConfigureForBlockAndAllowIP_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void ConfigureForBlockAndAllowIP_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        private void ConfigureForBlockAndAllowIP_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        private void CloseIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        private void CloseIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Once the main screen is wider than 820, the window's minimum width follows it at 20
        /// less. For example, a width of 1000 sets MinWidth to 980, while 800 leaves MinWidth
        /// unchanged. An unset Width is NaN, which fails the comparison.
        /// </summary>
        private void MainScreen_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            try
            {
                if (this.MainScreen.Width > 820)
                {
                    this.MainWindow.MinWidth = this.MainScreen.Width - 20;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ MainScreen_SizeChanged: " + ex.ToString());
            }
        }
        /// <summary>
        /// Background loop that waits on the RPCRestoreWallpaper event. On each signal it reapplies
        /// WallPaperPath from General Settings through SystemParametersInfo with
        /// SPI_SETDESKWALLPAPER. An empty path skips the call, and errors are logged while the loop
        /// keeps waiting.
        /// </summary>
        public void MyRPCRestoreWallPaperWaitMethod()
        {
            try
            {
                string programDataPath;
                EventWaitHandle restoreEvent = null; if (restoreEvent == null) { restoreEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRestoreWallpaper"); }
                // Gets the name of the folder holding the running assembly. For example, a
                // location of C:\A\B\app.exe gives installDir C:\A\B and appDirName B. Only for
                // three known folder names is that name appended to the common application-data
                // path; otherwise the path stays the bare common folder.
                string location = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd(new char[] { '\\' });
                string installDir = location.Substring(0, location.LastIndexOf('\\') + 1).TrimEnd(new char[] { '\\' });
                string appDirName = installDir.Substring(installDir.LastIndexOf('\\') + 1);
                programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                switch (appDirName)
                {
                    case "RemotePC":
                        {
                            programDataPath = programDataPath + "\\" + appDirName;
                            break;
                        }
                    case "RemotePC Host":
                        {
                            programDataPath = programDataPath + "\\" + appDirName;
                            break;
                        }
                    case "RemotePC Viewer":
                        {
                            programDataPath = programDataPath + "\\" + appDirName;
                            break;
                        }
                }
                while (true)
                {
                    try
                    {
                        RPCSuiteLog.WriteLogFile("DEBUG_LOG : Wallpaper : Wait event");
                        restoreEvent.WaitOne();
                        restoreEvent.Reset();

                        string wallPaperPath = ini.Read("WallPaperPath", "General Settings");

                        if (wallPaperPath.Length != 0)
                        {
                            int res = SystemParametersInfo(

                                   SPI_SETDESKWALLPAPER,

                                   0,

                                   wallPaperPath,

                                   0x2);

                            // SystemParametersInfo returns nonzero on success, so any result of 1
                            // or more is logged as success together with the path.
                            if (res >= 1)
                            {
                                RPCSuiteLog.WriteLogFile("Wallpaper : SystemParametersInfo success!" + wallPaperPath);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Wallpaper : SystemParametersInfo failed !!" + wallPaperPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Wallpaper : Exception \n+" + ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Wallpaper : Exception \n+" + ex.Message);
            }
        }
        /// <summary>
        /// Opens the upgrade page with Process.Start. When the DesktopIconClick section records a
        /// login, it builds a query from the ViewerAT token read into tokan, the topic stored under
        /// the trimmed username key in the AT section, and op=upgrade. Otherwise it opens the login
        /// page.
        /// </summary>
        internal void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string urlAddress = string.Empty;

                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    IniFile settingFile = new IniFile("RPCSettings.ini");

                    string tokan = settingFile.Read("ViewerAT", "AT");
                    string username = ini.Read("Username", "DesktopIconClick");
                    string topicName = settingFile.Read(username.Trim(), "AT");

                    string Data = "";
                    // Every key and value is URL-encoded. For example, token "a b" with topic "t"
                    // gives "token=a+b&topic=t&op=upgrade", because UrlEncode turns spaces into
                    // '+'.
                    Data += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(tokan) + "&";
                    Data += HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(topicName) + "&";
                    Data += HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade");

                    urlAddress = "https://www.vendor.example/rpcnew/auto?" + Data;
                                       
                }
                else
                {
                    urlAddress = "https://www.vendor.example/rpcnew/login";
                }

                Process.Start(urlAddress);
            }
            catch (Exception ex)
            {
                // Any failure, including from the first Process.Start, falls back to opening the
                // login page; a failure there is logged.
                try
                {
                    Process.Start("https://www.vendor.example/rpcnew/login");
                }
                catch (Exception ex2)
                {
                    RPCSuiteLog.WriteLogFile("E @ Upgrade_Click: " + ex2.ToString());
                }
            }

        }

        /// <summary>
        /// Hover gives dark red text on a light red background, and leave restores red text on
        /// white. The cursor follows the same wait-cursor rule as elsewhere.
        /// </summary>
        private void Upgrade_MouseEnter(object sender, MouseEventArgs e)
        {
            Upgrade.Foreground = new SolidColorBrush(Color.FromArgb(255, 186, 44, 44));
            Upgrade.Background = new SolidColorBrush(Color.FromArgb(255, 255, 196, 196));
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        private void Upgrade_MouseLeave(object sender, MouseEventArgs e)
        {
            Upgrade.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 70, 82));
            Upgrade.Background = System.Windows.Media.Brushes.White;
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// The label text turns light blue while hovered and back to white on leave.
        /// </summary>
        private void LoggedInLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            LoggedInLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 220, 255));
        }
        private void LoggedInLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            LoggedInLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }
        /// <summary>
        /// Uses the same key-icon hover swap as PersonalKeyIcon, shared by the row button and the
        /// self-row button.
        /// </summary>
        private void PersonalKeyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/key-icon-hover.png"), UriKind.Relative));
            }
        }
        private void PersonalKeyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/key-icon.png"), UriKind.Relative));
            }
        }
        private void SelfPersonalKeyButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/key-icon-hover.png"), UriKind.Relative));
            }
        }
        private void SelfPersonalKeyButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/key-icon.png"), UriKind.Relative));
            }
        }
        /// <summary>
        /// DisableContextMenu stays true for as long as the pointer is over the file-transfer icon
        /// and is cleared on leave. The share and manage-share icons use the same pattern with
        /// their own images.
        /// </summary>
        private void FTBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            DisableContextMenu = true;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/GridIcons/filetransfer-hover@1x.png"), UriKind.Relative));
            }
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }
        private void FTBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            DisableContextMenu = false;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/GridIcons/filetransfer@1x.png"), UriKind.Relative));
            }
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        private void ShareBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            DisableContextMenu = true;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/GridIcons/share-hover@1x.png"), UriKind.Relative));
            }
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }

        }
        private void ShareBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            DisableContextMenu = false;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/GridIcons/share@1x.png"), UriKind.Relative));
            }
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Manage-share icon hover sets the flag, shows its hover image and sets the hand cursor
        /// unless the wait cursor is showing.
        /// </summary>
        private void ManageShareBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            DisableContextMenu = true;
            if (sender is Image)
            {
                (sender as Image).Source = new BitmapImage(new Uri(String.Format(@"{0}", @"/Resources/GridIcons/sharemanage-hoverpng.png"), UriKind.Relative));
            }
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }

        }
    }
}
