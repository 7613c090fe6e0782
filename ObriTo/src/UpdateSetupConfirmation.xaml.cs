/*
 * Shows a borderless confirmation dialog whose DialogResult tells the caller whether to go on:
 * Proceed sets true, while Cancel and the close menu item set false. The hover handlers switch the
 * application-wide cursor to a hand and back, and a left press anywhere on the window drags it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for UpdateSetupConfirmation.xaml
    /// </summary>
    public partial class UpdateSetupConfirmation : Window
    {
        public UpdateSetupConfirmation()
        {
            // ProcessRenderMode is a static, process-wide setting, so from here on every WPF
            // window in the process renders in software, not only this one.
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            // Hooked before the window gets its native handle, so the icon is removed when
            // SourceInitialized fires on first show.
            SourceInitialized += Common.WindowIconHelper.RemoveIcon;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult also ends the dialog; false
            // reports a cancel to the caller.
            this.DialogResult = false;
            this.Close();
        }

        private void ProceedBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application; this check looks only at this
            // window's own Cursor, so a window showing the wait cursor keeps it.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void ProceedBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void ProceedBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CloseMenuStripItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void CloseMenuStripItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void CloseMenuStripItem_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down; the
                // empty catch drops that and any other error.
                DragMove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs after the window has closed. A true result from Proceed is kept; any other result
        /// becomes false, and the second Close has no window left to close.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.DialogResult == true)
            {
                return;
            }
            this.DialogResult = false;
            this.Close();
        }
    }
}
