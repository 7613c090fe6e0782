/*
 * Error dialog with OK and close buttons plus a proxy-settings button. The proxy button is hidden
 * when the local proxy is automated or the user is not logged in. When clicked, it opens the
 * shared proxy settings window held by RemotePCMainUI, parented to the current main window when
 * that window is visible. The hover handlers swap in a hand cursor unless a wait cursor is
 * showing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for NetWorkErrorWindow.xaml
    /// </summary>
    public partial class NetWorkErrorWindow : Window
    {
        public NetWorkErrorWindow()
        {
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            this.InitializeComponent();
            // Hidden when Is_LocalProxy_Automated is "1" or the DesktopIconClick Login flag is
            // "false"; any other values, including empty ones, leave the button visible.
            if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1" || ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
            {
                btnProxySettings.Visibility = Visibility.Collapsed;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnProxySettings_Click(object sender, RoutedEventArgs e)
        {
            Window owner = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
            // WPF throws if Owner is set to a window that has never been shown, so ownership is
            // only assigned when the parent is visible.
            if (owner != null && owner.IsVisible)
            {
                RemotePCMainUI.GetInstance.objProxySetting.Owner = owner;
            }
            RemotePCMainUI.GetInstance.objProxySetting.ShowDialogExtention();
            // The shared reference is cleared right after ShowDialogExtention returns.
            RemotePCMainUI.GetInstance.objProxySetting = null;
        }

        private void ProxySettings_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    // Mouse.OverrideCursor applies to the whole application, so MouseLeave must
                    // reset it to null or the hand cursor would persist elsewhere.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void ProxySettings_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
