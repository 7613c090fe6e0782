/*
 * Error dialog for a shortcut host. It shows a generic shortcut error header or, when a message is
 * supplied, that message with an offline header and tooltip, and it closes on OK.
 */
using System.Windows;
using System.Windows.Input;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ShortcutError.xaml
    /// </summary>
    public partial class ShortcutError : Window
    {
        public ShortcutError(string Hostdesc, string strDisplayErrorMessage = "")
        {
            // Forces software rendering for the whole process, before the window is built.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
			InitializeComponent();
			tbheader.Text = Hostdesc  + " ShortCut Error";

            if (!string.IsNullOrEmpty(strDisplayErrorMessage))
            {
                tbShortcut.Text = strDisplayErrorMessage;
                tbheader.Text = Hostdesc + " is offline";
                tbheader.ToolTip = Hostdesc + " is offline";
            }
            SourceInitialized += WindowIconHelper.RemoveIcon;

        }

		/// <summary>
		/// Dragging with the left button anywhere on the window moves it.
		/// </summary>
		private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		private void OK_MouseEnter(object sender, MouseEventArgs e)
		{
			// Forces the hand cursor only when the window is not in the wait state.
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Hand;
		}

		private void OK_MouseLeave(object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait)
				Mouse.OverrideCursor = Cursors.Arrow;
		}
	}
}
