/*
 * Presents a dialog for a remote host's screen capture and passes the user's choice to another
 * party through shared state. Depending on the type code passed in, it shows either a key-choice
 * panel or a captured-screenshot panel. Each action button writes a numeric type code into the
 * configuration INI section named by the host ID, and saving also writes the file path. It then
 * sets a named event built from the same ID and closes. The INI values are written before the
 * event is set, and Close and Cancel only close the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using Microsoft.Win32;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for PrintScreen.xaml
    /// </summary>
    public partial class PrintScreen : Window
    {
        /// <summary>
        /// Type code from the caller; only "1" and "2" change the layout.
        /// </summary>
        private string PrintScreenType = string.Empty;
        /// <summary>
        /// Serves both as the INI section for every write and as the input to the event name, so a
        /// host's settings and its signal share one key.
        /// </summary>
        private string HostMachineID = string.Empty;
        /// <summary>
        /// Host description that goes into the default screenshot file name.
        /// </summary>
        private string sHostDesc = string.Empty;
        public PrintScreen(string printScreenType, string hostMACID, string hostDesc)
        {
            try
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                InitializeComponent();
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.Topmost = true;
                this.Topmost = false;
                PrintScreenType = printScreenType;
                HostMachineID = hostMACID;
                sHostDesc = hostDesc;
                // Any other type code leaves the message text and both panels as the XAML defines
                // them.
                if(PrintScreenType == "1")
                {
                    tbPrintScreenMsg.Text = Properties.strings.String_PrintScreenKey;
                    brdScreenShot.Visibility = Visibility.Collapsed;
                    brdPrintKey.Visibility = Visibility.Visible;
                }
                else if (PrintScreenType == "2")
                {
                    tbPrintScreenMsg.Text = Properties.strings.String_ScreenShotCaptured;
                    brdScreenShot.Visibility = Visibility.Visible;
                    brdPrintKey.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreen : " + ex.ToString()); }
        }

        #region PrintScreen_MouseLeftButtonDown
        private void PrintScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreen_MouseLeftButtonDown : " + ex.ToString()); }
        }
        #endregion

        #region PrintScreenClose_Click
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreenClose_Click : " + ex.ToString()); }
        }
        #endregion

        #region btnSave_Click
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "BMP Image (*.bmp)|*.bmp|GIF Image (*.gif)|*.gif|JPEG Image (*.jpg,*.jpeg,*.jfif,*.jif)|*.jpg;*.jpeg;*.jfif;*.jif|PNG Image (*.png)|*.png|TIFF Image (*.tif,*.tiff)|*.tif;*.tiff";
                // Starts in a subfolder named after the product inside the user's Documents
                // folder.
                saveFileDialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
                // FilterIndex is 1-based, so 4 selects the fourth filter pair, PNG, which matches
                // the .png default name.
                saveFileDialog.FilterIndex = 4;
                // The default name joins the host description and a local timestamp in
                // yyyyMMdd_HHmmss form, so saves for one host sort by time; an empty description
                // leaves two adjacent underscores after ScreenShot.
                saveFileDialog.FileName = "ScreenShot_" + sHostDesc + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";

                // ShowDialog returns null or false on cancel, and both skip saving and leave this
                // window open.
                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    //Save file
                    if (!string.IsNullOrEmpty(HostMachineID))
                    {
                        // The save code and then the chosen path are written before signaling, so
                        // the path is already stored when the event is set.
                        ConfigurationIniFile.GetInstance.Write("PrintScreenType", "3", HostMachineID);
                        ConfigurationIniFile.GetInstance.Write("PrintScreenFilePath", saveFileDialog.FileName, HostMachineID);
                        TriggerPrintScreenEvent();
                        saveFileDialog = null;
                        this.Close();
                    }
                    else
                    {
                        // Without a host ID there is no section to write and no event to name, so
                        // the choice is only logged and the dialog stays open.
                        Log.WriteLogFile("PrintScreen save MacID : " + HostMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PrintScreen - btnSave_Click : " + ex.ToString());
                // After a failure the dialog still tries to close, and a second failure is logged
                // separately so neither exception escapes.
                try
                {
                    this.Close();
                }
                catch (Exception ex2)
                {
                    Log.WriteLogFile("E @ PrintScreen - btnSave_Click 1 : " + ex2.ToString());
                }
            }
        }
        #endregion

        #region btnCopy_Click
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copy, remote and local follow one pattern that differs only in the code: write a
                // distinct type code to the host's section, signal, then close.
                ConfigurationIniFile.GetInstance.Write("PrintScreenType", "4", HostMachineID);
                TriggerPrintScreenEvent();
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreen - btnCopy_Click : " + ex.ToString()); }
        }
        #endregion

        #region btnCancel_Click
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without writing or signaling, so no choice is passed on.
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreen - btnCancel_Click : " + ex.ToString()); }
        }
        #endregion

        #region btnRemote_Click
        private void btnRemote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationIniFile.GetInstance.Write("PrintScreenType", "1", HostMachineID);
                TriggerPrintScreenEvent();
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreen - btnRemote_Click : " + ex.ToString()); }
        }
        #endregion

        #region btnLocal_Click
        private void btnLocal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigurationIniFile.GetInstance.Write("PrintScreenType", "2", HostMachineID);
                TriggerPrintScreenEvent();
                this.Close();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ PrintScreen - btnLocal_Click : " + ex.ToString()); }
        }
        #endregion

        #region TriggerPrintScreenEvent
        private void TriggerPrintScreenEvent()
        {
            try
            {
                // Opens the named event if it exists or creates it unsignaled; because it
                // auto-resets, Set wakes one waiting thread, or stays signaled until the next wait
                // if none is waiting, so one click triggers one handling.
                EventWaitHandle WaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(HostMachineID));
                WaitHandle.Set();
            }
            catch (Exception ex)
            { Log.WriteLogFile("E @ TriggerPrintScreenEvent : " + ex.ToString()); }
        }
        #endregion
    }
}
