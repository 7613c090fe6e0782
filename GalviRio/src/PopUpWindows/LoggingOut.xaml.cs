/*
 * Lets the user answer through a dialog result. Yes sets it to true; No and Close set it to false.
 * The window can be dragged only when the main UI conditions in the mouse handler hold.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio.PopUpWindows
{
   
    public partial class LoggingOut : Window
    {
        
        public LoggingOut()
        {
            // ProcessRenderMode is process-wide, so every window in the process switches to
            // software rendering, not only this one.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Assigning DialogResult throws unless the window was opened with ShowDialog; the
                // catch logs that, and Close is then skipped.
                this.DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoggingOut - btnYes_Click : " + ex.ToString());
            }
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoggingOut - btnNo_Click : " + ex.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LoggingOut - btnClose_Click : " + ex.ToString());
            }
        }


        #region code to move the window
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is allowed only when the main UI reports a regular host and is hidden;
            // DragMove throws if the left button is no longer down, and that is swallowed.
            if (RemotePCMainUI.GetInstance.IsRegularHost() && !RemotePCMainUI.GetInstance.IsVisible)
            {
                try
                { this.DragMove(); }
                catch (Exception)
                { }
            }
        }
        #endregion
    }
}
