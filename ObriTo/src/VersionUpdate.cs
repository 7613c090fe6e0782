/*
 * Shows a small update prompt in the bottom-right corner of the work area that offers to update
 * now, cancel, or postpone. The update buttons and the label start the downloader executable with
 * the UILaunch argument and then close the window. The label first checks an INI session flag, may
 * ask for confirmation, and falls back to the executable in the assembly's own folder. Picking an
 * entry in DaysCombo writes the current time and a day count through the INI file. The
 * bcallingFromSuite and IgnoreSelection flags decide whether a selection is recorded and whether
 * it closes the window, and hover handlers swap the cursor and the close icon.
 */
#region Headers
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Reflection;
using ObriTo.Common;
#endregion
namespace ObriTo
{
    public partial class VersionUpdate : Window
    {

        #region Declaration

        /// <summary>
        /// Settings file given by its bare name, so IniFile decides how the path is resolved; every
        /// INI read and write in this window goes through it.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// True when the suite opens the window; it keeps the first non-zero pick from closing the
        /// window, and every recorded selection clears it.
        /// </summary>
        bool bcallingFromSuite;
        /// <summary>
        /// While true, DaysCombo_SelectionChanged writes nothing and closes nothing.
        /// </summary>
        bool IgnoreSelection;
        #endregion
        
        #region Constructor 
        /// <summary>
        /// Constructor
        /// </summary>
        public VersionUpdate()
        {
           
            // Sets software rendering for the whole process before the window is built.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            this.SourceInitialized += WindowIconHelper.RemoveIcon;
            // Selects the first entry (one day) without setting IgnoreSelection, unlike the other
            // constructor, so a selection handler raised here would record that entry.
            DaysCombo.SelectedIndex = 0;
        }

        public VersionUpdate(bool bcallingFromSuite)
        {
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            this.SourceInitialized += WindowIconHelper.RemoveIcon;
            this.bcallingFromSuite = bcallingFromSuite;
            // Guards the initial selection, so a handler raised by it neither writes to the INI
            // file nor closes the window.
            IgnoreSelection = true;
            DaysCombo.SelectedIndex = 0;
            IgnoreSelection = false;
        }
        #endregion

        #region Events
        /// <summary>
        /// close btn - CloseMenuStripItem_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseMenuStripItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_Click [" + ex.ToString() + "]");
            }
        }

        private void CloseMenuStripItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Leaves the cursor alone while the window shows the wait cursor; OverrideCursor
                // applies to the whole application, not just this item.
                if (this.Cursor != Cursors.Wait)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;

                }

                // Loads the hover image from a path relative to the application; a missing
                // resource ends in the catch and is only logged.
                CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn-hvr.png", UriKind.Relative));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_MouseEnter [" + ex.ToString() + "]");
            }
        }

        private void CloseMenuStripItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }

                // Restores the normal close icon.
                CloseIcon.Source = new BitmapImage(new Uri("/Resources/windows_close-btn.png", UriKind.Relative));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_MouseLeave [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Bottom right launch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WorkArea excludes the taskbar, so the window sits just above it at the right
                // edge. This relies on Width and Height holding fixed values, because they are NaN
                // when the window sizes itself automatically.
                Rect r = SystemParameters.WorkArea;
                this.Left = r.Right - this.Width;
                this.Top = r.Bottom - this.Height;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception while launching versionUpdate window [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Based on the selctedItem perform certain action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DaysCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // IgnoreSelection is true only while the suite constructor selects the first
                // entry.
                if (!IgnoreSelection)
                {
                    // Index maps to day count as 0 to 1, 1 to 2, 2 to 5, 3 to 10 and 4 to 15; any
                    // other index writes nothing. For index 3, the stored text is the current time
                    // in the current culture's format followed by _10.
                    if (DaysCombo.SelectedIndex == 0)
                    {
                        string updateDate = DateTime.Now.ToString() + "_" + "1";
                        WriteValueIntoIni(updateDate);
                    }
                    else if (DaysCombo.SelectedIndex == 1)
                    {
                        string updateDate = DateTime.Now.ToString() + "_" + "2";
                        WriteValueIntoIni(updateDate);

                    }
                    else if (DaysCombo.SelectedIndex == 2)
                    {
                        string updateDate = DateTime.Now.ToString() + "_" + "5";
                        WriteValueIntoIni(updateDate);

                    }
                    else if (DaysCombo.SelectedIndex == 3)
                    {
                        string updateDate = DateTime.Now.ToString() + "_" + "10";
                        WriteValueIntoIni(updateDate);

                    }
                    else if (DaysCombo.SelectedIndex == 4)
                    {
                        string updateDate = DateTime.Now.ToString() + "_" + "15";
                        WriteValueIntoIni(updateDate);
                    }
                    // Only a non-zero pick can close the window, and only when bcallingFromSuite
                    // is false. Every path clears that flag, so a window opened by the suite stays
                    // open on its first recorded pick and closes on the next non-zero one.
                    // Example: picking index 2 writes _5 and the window stays open; then picking
                    // index 3 writes _10 and the window closes.
                    if (DaysCombo.SelectedIndex != 0)
                    {
                        if (!bcallingFromSuite)
                        {
                            this.Close();
                            bcallingFromSuite = false;
                        }
                        else
                        {
                            bcallingFromSuite = false;
                        }
                    }
                    else
                        bcallingFromSuite = false;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ DaysCombo_SelectionChanged [" + ex.ToString() + "]");
            }
            // Cleared even after an exception, so a failed pick does not block later ones.
            IgnoreSelection = false;
        }
        /// <summary>
        /// UI combobox
        /// </summary>
        /// <param name="date"></param>
        public void WriteValueIntoIni(string date)
        {
            // The value is passed with the names UpdateDate and DesktopIconClick; their roles are
            // set by IniFile.Write.
            ini.Write("UpdateDate", date, "DesktopIconClick");
        }


        /// <summary>
        /// UPDATE_BTN: launch downloader UI on button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process rpcDownloaderProcess = new System.Diagnostics.Process();
                // Uses the bare file name, so the working directory or search path decides which
                // downloader runs; unlike Label_MouseDown, there is no fallback to the assembly
                // folder.
                rpcDownloaderProcess.StartInfo.FileName = "RPCDownloader.exe";
                rpcDownloaderProcess.StartInfo.Arguments = "UILaunch";
                rpcDownloaderProcess.Start();
                // Closes only after Start returns; if the start fails, the catch logs it and the
                // prompt stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateBtn_Click [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// CANCEL_BTN:  Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CancelBtn_Click [" + ex.ToString() + "]");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CloseMenuStripItem_Click [" + ex.ToString() + "]");
            }
        }
        private void UpgradeTextBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same launch as UpdateBtn_Click, for the text button.
                System.Diagnostics.Process rpcDownloaderProcess = new System.Diagnostics.Process();
                rpcDownloaderProcess.StartInfo.FileName = "RPCDownloader.exe";
                rpcDownloaderProcess.StartInfo.Arguments = "UILaunch";
                rpcDownloaderProcess.Start();
                this.Close();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpgradeTextBtn_Click [" + ex.ToString() + "]");
            }
        }

        private void Label_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                // Same cursor rule as the close item: no change while the wait cursor shows.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Label_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
            try
            {
                // DragMove throws when the left button is no longer pressed, and that case is only
                // logged.
                this.DragMove();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ vesrion update - Window_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        private void UpdateBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                // Same cursor rule as the other hover handlers.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void UpdateBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void CancelBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void CancelBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // An InSession value of 1 means a confirmation dialog must approve the update first;
            // any other value, including a missing one, launches at once.
            if (ini.Read("InSession", "General Settings") == "1")
            {
                UpdateSetupConfirmation updateSetupConfirmation = new UpdateSetupConfirmation();
                // If the dialog is refused, nothing launches and the prompt stays open.
                if (updateSetupConfirmation.ShowDialog().Value == true)
                {
                    try
                    {
                        System.Diagnostics.Process rpcDownloaderProcess = new System.Diagnostics.Process();
                        rpcDownloaderProcess.StartInfo.FileName = "RPCDownloader.exe";
                        rpcDownloaderProcess.StartInfo.Arguments = "UILaunch";
                        rpcDownloaderProcess.Start();
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception launching downloader from version update window: " + ex.ToString());

                        // Fallback path is this assembly's folder plus the downloader name, so
                        // C:\A\B\app.exe gives C:\A\B\ followed by the file name; this second try
                        // passes no UILaunch argument.
                        string RPMBoatFolderPath = Assembly.GetExecutingAssembly().Location;
                        
                        try
                        {
                            System.Diagnostics.Process rpcDownloaderProcess = new System.Diagnostics.Process();
                            rpcDownloaderProcess.StartInfo.FileName = RPMBoatFolderPath.Substring(0, RPMBoatFolderPath.LastIndexOf('\\') + 1) + "RPCDownloader.exe";
                            rpcDownloaderProcess.Start();
                        }
                        catch (Exception ex2) {
                            RPCSuiteLog.WriteLogFile("Exception launching downloader(2) at "+ RPMBoatFolderPath + ": " + ex2.ToString());
                        }
                    }

                    // Closes whether or not either launch worked, because failures are only
                    // logged.
                    this.Close();
                    return;
                }


            }
            else
            {
                try
                {
                    System.Diagnostics.Process rpcDownloaderProcess = new System.Diagnostics.Process();
                    rpcDownloaderProcess.StartInfo.FileName = "RPCDownloader.exe";
                    rpcDownloaderProcess.StartInfo.Arguments = "UILaunch";
                    rpcDownloaderProcess.Start();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception launching downloader: " + ex.ToString());

                    // Same two-step launch as in the confirmed branch: bare name with UILaunch
                    // first, then the assembly folder path without arguments.
                    string RPMBoatFolderPath = Assembly.GetExecutingAssembly().Location;
                    try
                    {
                        System.Diagnostics.Process rpcDownloaderProcess = new System.Diagnostics.Process();
                        rpcDownloaderProcess.StartInfo.FileName = RPMBoatFolderPath.Substring(0, RPMBoatFolderPath.LastIndexOf('\\') + 1) + "RPCDownloader.exe";
                        rpcDownloaderProcess.Start();
                    }
                    catch (Exception ex2)
                    {
                        RPCSuiteLog.WriteLogFile("Exception launching downloader(2) at " + RPMBoatFolderPath + ": " + ex2.ToString());
                    }
                }

                // Closes after the launch attempts, even when both failed.
                this.Close();
            }
        }
        #endregion Events

    }
}
