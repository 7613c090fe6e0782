/*
 * Shows a topmost popup saying a remote computer has several monitors, or, through the one-string
 * constructor, a plain message panel. The monitor popup is tied to a caller-owned dictionary keyed
 * by host description and to a named wait handle with that same name. Closing it by either button
 * removes the host's entry, and a background thread closes the window when the handle is signaled.
 * The checkbox state is only acted on when the OK button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MultipleMonitorMsg.xaml
    /// </summary>
    public partial class MultipleMonitorMsg : Window
    {
        /// <summary>
        /// Mirrors the checkbox through its Checked and Unchecked handlers; read only in
        /// Button_Click.
        /// </summary>
        private bool CheckBox = false;
        private string HostDes = string.Empty;
        private string m_nMonitorNo = string.Empty;
        public string Message = string.Empty;
        private IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// The caller's dictionary, kept as the same object, so removing this host here is seen by
        /// the caller.
        /// </summary>
        private Dictionary<string, bool> MultipleMon;
        public MultipleMonitorMsg(string HostD, string NoMonitor, ref Dictionary<string, bool> Dic)
        {
            // ProcessRenderMode is process-wide, so this forces software rendering for every WPF
            // window in the process, not just this one.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            SourceInitialized += ObriTo.Common.WindowIconHelper.RemoveIcon;
            MessageGrid.Visibility = System.Windows.Visibility.Visible;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            MultipleMon = Dic;
            HostDes = HostD;
            m_nMonitorNo = NoMonitor;
            // Names over 30 characters show their first 29 plus "...", with the full name as
            // tooltip; a 40-character name shows 32 characters, while one of exactly 30 is shown
            // whole.
            if (HostDes.Length > 30)
            {
                MultiplMonWindowName.Content = HostDes.Substring(0, 29) + "...";
                MultiplMonWindowName.ToolTip = HostDes;
            }
            else
            {
                MultiplMonWindowName.Content = HostD;
            }
            // Background so it cannot keep the process alive after the windows close; it waits for
            // the named handle and closes this popup.
            Thread thread = new Thread(WaitForCloseEvent);
            thread.IsBackground = true;
            thread.Start();
            MoniterMsg.Text = ObriTo.Properties.strings.String_RemoteComputerHas + " " + NoMonitor + " " + ObriTo.Properties.strings.String_SwitchMonitorPopUpMessage;
        }

        /// <summary>
        /// Message-only variant: larger fixed size, shows SubUser_Grid and starts no wait thread,
        /// so no named handle can close it.
        /// </summary>
        public MultipleMonitorMsg(string sMessage)
        {
            InitializeComponent();
            Height = 260;
            Width = 510;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Topmost = true;
            SubUser_Grid.Visibility = Visibility.Visible;

            if (sMessage.Length > 30)
            {
                MultiplMonWindowName.Content = sMessage.Substring(0, 29) + "...";
                MultiplMonWindowName.ToolTip = sMessage;
            }
            else
            {
                MultiplMonWindowName.Content = sMessage;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void MulMonMsg_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox = true;
        }
        private void MulMonMsg_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox = false;
        }
        private void MulMonMsg_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so the hand is skipped while
            // this window shows the wait cursor.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }

        }

        private void MulMonMsg_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

        }

        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Writes to RPCSettings.ini only when the checkbox is ticked; leaving it clear writes
        /// nothing. Then this host's entry is dropped from the shared dictionary before closing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBox)
            {
                ini.Write("MonitorMsg", "0", "General Settings");
            }
            if (MultipleMon.ContainsKey(HostDes))
            {
                MultipleMon.Remove(HostDes);
            }
            Close();
        }
        private void Verification_Button(object sender, RoutedEventArgs e)
        {
            // Opens the account login page with the default handler for the URL, then closes.
            System.Diagnostics.Process.Start("https://www.vendor.example/account/login");
            Close();
        }
        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {

                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void xToolStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Swaps the close icon to its hover image; MouseLeave and LostFocus restore the normal
            // one.
            this.CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            this.CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
        }

        private void xToolStripMenuItem_LostFocus(object sender, RoutedEventArgs e)
        {
            this.CloseIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
        }

        /// <summary>
        /// Same cleanup as Button_Click without the settings write.
        /// </summary>
        private void xToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MultipleMon.ContainsKey(HostDes))
            {
                MultipleMon.Remove(HostDes);
            }
            Close();
        }

        /// <summary>
        /// The outer loop creates or opens the named handle and retries up to five times, a second
        /// apart, if that fails; the inner loop serves each signal until the thread is aborted.
        /// </summary>
        private void WaitForCloseEvent()
        {
            int tryCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle SignalEvent = null;

                    if (SignalEvent == null)
                        SignalEvent = new EventWaitHandle(false, EventResetMode.ManualReset, HostDes);

                    while (true)
                    {
                        try
                        {
                            SignalEvent.WaitOne();
                            // A ManualReset handle stays signaled after WaitOne, so without this
                            // reset the next WaitOne would return at once and loop without
                            // waiting.
                            SignalEvent.Reset();
                            // Close must run on the window's UI thread, so it is marshalled
                            // through the Dispatcher and this thread blocks until it finishes.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                Close();
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            SignalEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCloseEvent : " + ex.Message);
                        }
                    }

                }
                catch (ThreadAbortException) { break; }
                catch (Exception exc)
                {
                    Thread.Sleep(1000);
                    tryCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCloseEvent : " + exc.Message);
                    if (tryCount >= 5)
                        break;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
