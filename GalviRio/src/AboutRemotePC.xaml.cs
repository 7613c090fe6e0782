/*
 * Shows the About dialog with the release version and date read from the configuration file. The
 * dialog closes from either button, and it can be dragged by the mouse only when the main window
 * is hidden on a regular host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalviRio
{
    public partial class AboutRemotePC : Window
    {
        public AboutRemotePC()
        {
            try
            {
                // ProcessRenderMode is process-wide, so this switches the whole application to
                // software rendering, not just this dialog. It is set before InitializeComponent
                // builds the visuals.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                InitializeComponent();
                string strReleaseVersion = ConfigurationIniFile.GetInstance.Read("ProductNewVersion", "General Settings");
                string strReleaseDate = ConfigurationIniFile.GetInstance.Read("ReleaseDate", "General Settings");
                // Builds text such as "X (Y)" from the two settings.
                tbReleaseVersionDate.Text = strReleaseVersion + " (" + strReleaseDate + ")";
            }
            catch (Exception e)
            {
                // A failure here is only logged, so the window still opens, possibly without its
                // version text.
                Log.WriteLogFile("E @ AboutRemotePC : " + e.ToString());
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (RemotePCMainUI.GetInstance.IsRegularHost() && !RemotePCMainUI.GetInstance.IsVisible)
            {
                // DragMove throws if the left button is no longer pressed, and that exception is
                // ignored.
                try { DragMove(); }
                catch (Exception) { }
            }
        }
    }
}
