/*
 * Shows an internet-error dialog on behalf of a RemotePCSuit and coordinates with it through two
 * of its fields. IEW is cleared here so the owner knows the dialog is gone, and prs refers to the
 * proxy settings window. ProxySettings_Click keeps at most one proxy window open as a modal child
 * and clears prs once it closes. Closing this dialog also closes any proxy window still
 * referenced. The handlers catch their exceptions, and only ProxySettings_Click logs them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ObriTo
{
    public partial class InternetErrorWindow : System.Windows.Window
    {
        private RemotePCSuit rpcSuit;

        public InternetErrorWindow(RemotePCSuit rpc)
        {
            InitializeComponent();
            this.rpcSuit = rpc;
            // Mouse.OverrideCursor applies to the whole application, so any cursor override still
            // in force when this dialog opens is replaced by the arrow.
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the user move the window by pressing anywhere on it; WPF throws if the left
                // button is no longer down when DragMove runs, which the empty catch absorbs.
                this.DragMove();
            }
            catch (Exception) { }
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // IEW is cleared first so the owner can create a new dialog later, even if a
                // following step throws.
                rpcSuit.IEW = null;
                if (rpcSuit.prs != null)
                {
                    rpcSuit.prs.Close();
                }
                this.Close();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Performs the same cleanup as Window_Closed; Close then raises Closed, which runs it
        /// again, so both steps must tolerate repeating.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                rpcSuit.IEW = null;
                if (rpcSuit.prs != null)
                {
                    rpcSuit.prs.Close();
                }
                this.Close();
            }
            catch (Exception) { }
        }

        #region Cursor Enter/Leave Events for Buttons 
        /// <summary>
        /// Button Down - MouseEnter/MouseLeave Events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // The hand cursor is skipped while this window shows the wait cursor, so hovering
                // does not overwrite a busy indication.
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception) { }
        }
        private void OK_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception) { }
        }

        private void ProxySettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {     
                // A null prs means no proxy window is open; otherwise the existing one is brought
                // forward instead of opening a second.
                if (this.rpcSuit.prs == null)
                {
                    rpcSuit.prs = new ProxySettings();
                    rpcSuit.prs.ShowInTaskbar = false;
                    rpcSuit.prs.Owner = this;
                    rpcSuit.prs.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    try
                    {
                        // ShowDialog blocks here until the proxy window closes, and Owner keeps it
                        // above this dialog. Only after it returns is prs cleared, so a later
                        // click opens a fresh window.
                        bool result = this.rpcSuit.prs.ShowDialog().Value;
                        this.rpcSuit.prs = null;
                    }
                    catch (Exception err)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while closing proxy window - IEW[" + err.ToString() + "]");
                        // prs is also cleared when showing or closing the dialog throws, so one
                        // failure does not leave a stale reference that would block reopening.
                        this.rpcSuit.prs = null;
                    }
                }
                else
                {
                    this.rpcSuit.prs.Focus();
                    this.rpcSuit.prs.BringIntoView();
                }
            }
            catch (Exception err)
            {
                RPCSuiteLog.WriteLogFile("E @ ProxySettings IEW [" + err.ToString() + "]");
                rpcSuit.prs = null;
            }
        }

        private void ProxySettings_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                }
            }
            catch (Exception) { }
        }
        private void ProxySettings_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.Cursor != Cursors.Wait)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
