/*
 * Shows a small topmost notification in the lower-right of the work area, stacked in columns with
 * any other open windows of the same type. Show saves the keyboard focus, shows the window,
 * positions it, then restores the focus. When a window closes, same-column siblings above it slide
 * down by its height and layout runs again. Clicking the window closes it, and dragging moves it.
 */
using ObriTo.Common;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for PersonalKeyNotification.xaml
    /// </summary>
    public partial class PersonalKeyNotification : Window
    {
        #region Data member

        /// <summary>
        /// Sibling notifications are recognised by comparing each application window's type name
        /// with this value.
        /// </summary>
        private readonly string name = typeof(PersonalKeyNotification).Name;
        
        private volatile object lockObject = new object();

        #endregion Data member

        public PersonalKeyNotification(string title, string text, NotificationType notificationType, bool bCustomMessage = false)
        {
            InitializeComponent();
            RPCSuiteLog.WriteLogFile("Notification text : [" + text + "]");

            // A trimmed text of under 50 characters is shown whole, while 50 or more becomes the
            // first 40 plus "...". A null text throws at Trim.
            if (text.Trim().Length < 50)
                Description.Text = text.Trim();
            else
                Description.Text = text.Trim().Substring(0, 40) + "...";
        }

        public new void Show()
        {

            // Focus is captured before base.Show, because showing the window can take keyboard
            // focus away from the element.
            IInputElement myFocusedElement = Keyboard.FocusedElement;
            
            this.Topmost = true;
            base.Show();
            this.Owner = null;

            Closed += NotificationWindowClosed;

            // This first placement uses the declared Width and Height. AdjustWindows then
            // overwrites Left and Top using the ActualWidth and ActualHeight values that exist
            // after Show.
            DisplayAtRightCornerBottom();
            AdjustWindows();

            if (myFocusedElement != null)
            {
                myFocusedElement.Focusable = true;
                Keyboard.Focus(myFocusedElement);
            }

        }

        private void DisplayAtRightCornerBottom()
        {
            Left = SystemParameters.WorkArea.Width - Width;
            Top = SystemParameters.WorkArea.Height - Height;
        }

        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                // Only siblings in the same column and above the closing window move. Each moves
                // down by the closing window's height to fill its slot.
                if (window.GetType().Name.Equals(name) && window != this && window.Top < Top && window.Left == Left)
                {
                    window.Top = window.Top + ActualHeight;
                    // Siblings also shift right by one width unless the closing window was in the
                    // rightmost column, at work-area width minus its width minus 30.
                    if (!WindowsExistToTheRight(Left))
                    {
                        window.Left = window.Left + ActualWidth;
                    }
                }
            }

            AdjustWindows();
        }

        private bool WindowsExistToTheRight(double left)
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.GetType().Name.Equals(name) && window != this)
                {
                    // The test uses only the passed left and this window's width, so it is true
                    // when any sibling exists and left is the rightmost column position.
                    if (left == SystemParameters.WorkArea.Width - ActualWidth - 30)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void AdjustWindows()
        {
            try
            {
                lock (lockObject)
                {
                    Rectangle rect = Screen.PrimaryScreen.WorkingArea;
                    // Example: a 1920×1040 work area and a 300×100 window give Left 1590 and
                    // newTop 940. Two siblings already at Left 1590 lower newTop to 740.
                    Left = SystemParameters.WorkArea.Width - ActualWidth - 30;
                    double newTop = SystemParameters.WorkArea.Height - ActualHeight;
                    foreach (Window window in System.Windows.Application.Current.Windows)
                    {
                        if (window.GetType().Name.Equals(name) && window != this)
                        {
                            window.Topmost = true;
                            if (Left == window.Left)
                            {
                                newTop -= window.ActualHeight;
                            }

                            // When the column overflows the top, the window moves one width left
                            // and restarts at the bottom. Later siblings are then compared against
                            // the new Left. rect comes from WinForms Screen, not SystemParameters.
                            if (newTop < 0)
                            {
                                Left -= ActualWidth;
                                newTop = rect.Bottom - ActualHeight;
                            }
                        }
                    }
                    Top = newTop;
                }
            }
            catch (Exception ex)
            {
                // On failure the error is only logged, and Left keeps whatever value was last
                // assigned.
                RPCSuiteLog.WriteLogFile("E @ AW [" + ex.ToString() + "]");
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, and that exception is
                // swallowed here.
                this.DragMove();
            }
            catch (Exception)
            {
                
            }
        }

        private void ScreenShotWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Closing raises Closed, which runs NotificationWindowClosed to restack the
                // remaining windows.
                this.Close();
            }
            catch (Exception)
            {
                
            }
        }

        private void ScreenShotWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // OverrideCursor is application-wide, so leaving clears the override for every
                // window.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
            catch (Exception)
            {
                
            }
        }

        private void ScreenShotWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
            }
            catch (Exception)
            {
                
            }
        }
    }
}
