/*
 * Asks whether an existing shortcut should be replaced. The caller reads the public bReplace field
 * after the dialog closes: true only when Replace was clicked, false for Cancel or any other way
 * of closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ShortcutReplaceWindow.xaml
    /// </summary>
    public partial class ShortcutReplaceWindow : Window
    {
        public bool bReplace;
        public ShortcutReplaceWindow(string shortcutname)
        {
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
			InitializeComponent();
            // The shortcut name is placed in quotes in the prompt as given, without trimming or
            // length checks.
            replaceLabel.Text = "The shortcut \"" + shortcutname + "\"" + " already exists. Do you want to replace the existing shortcut?";
            SourceInitialized += WindowIconHelper.RemoveIcon;
        }

        // event handler for Replace button
        private void Replace_Click(object sender, RoutedEventArgs e)
        {
            bReplace = true;
            this.Close();
        }

        /// <summary>
        /// The hand cursor is forced only when the window is not showing the wait cursor.
        /// </summary>
        private void Replace_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Resets OverrideCursor to null, which restores normal cursor lookup rather than forcing
        /// the arrow, even while the wait cursor shows.
        /// </summary>
        private void Replace_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        // event handler for Cancel button
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            bReplace = false;
            this.Close();
        }

        private void KeyCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void KeyCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
}
