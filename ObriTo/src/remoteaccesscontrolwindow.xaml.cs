/*
 * Shows a dialog whose single button closes it. The constructor switches the process to software
 * rendering before loading the markup, and removes the window icon once the native window exists.
 * Hovering the button sets the app-wide cursor to a hand unless the window shows a wait cursor,
 * and leaving clears the override.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemoteAccessControlWindow.xaml
    /// </summary>
    public partial class RemoteAccessControlWindow : Window
    {
        public RemoteAccessControlWindow()
        {
            try
            {
                // ProcessRenderMode affects every window in the process, and it is set before
                // InitializeComponent so this window's markup is rendered in software mode.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                this.SourceInitialized += new EventHandler(ObriTo.Common.WindowIconHelper.RemoveIcon);
            }
            catch (Exception)
            { }
        }

        // Exit button events
        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Mouse.OverrideCursor applies to the whole application, so the hand is skipped
                // while this window's cursor is the wait cursor.
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                } 
            }
            catch (Exception)
            { }
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            // Setting null hands the cursor back to each element's own Cursor setting instead of
            // forcing an arrow.
            Mouse.OverrideCursor = null;
        }

        private void rpcMsgOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from closing is swallowed, so a failed close leaves the dialog
                // open without notice.
                this.Close();
            }
            catch (Exception)
            { }
        }
    }
}
