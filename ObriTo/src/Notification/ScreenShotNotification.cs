/*
 * Shows a notification that a screenshot was saved, with the saved path shortened for display and
 * clickable to open the image, stacked in the bottom-right corner with other windows of this type.
 * Each constructor except the parameterless one ends in the private title constructor, which loads
 * the XAML, hooks the main window's Closing event and stores the title; the NotificationType
 * constructors also reject unlisted enum values. Only the constructor taking text and a
 * NotificationType, and the hyperlink constructor chained to it, record ScreenshotPath, which the
 * description's mouse handlers read to choose the cursor and to open the file. Show places the
 * window through AdjustWindows, and closing shifts the remaining windows before placing again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using ObriTo;

namespace Notification
{
    /// <summary>
    /// Interaction logic for ScreenShotNotification.xaml
    /// </summary>
    public partial class ScreenShotNotification
    {
        /// <summary>
        /// Stacking compares windows against this type's own name, so only other
        /// ScreenShotNotification windows are moved or counted.
        /// </summary>
        private readonly string name = typeof(ScreenShotNotification).Name;

        private readonly string title;

        /// <summary>
        /// Per-instance lock for AdjustWindows; it guards only against reentry on this window.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Path as passed to the constructor, untrimmed; it stays empty for whitespace-only text
        /// and in constructors that do not chain to the text-and-type one, which turns off both the
        /// hand cursor and click-to-open.
        /// </summary>
        private string ScreenshotPath = string.Empty;

        /// <summary>
        /// Plain delegate field invoked directly by Button_Click, so it must be assigned before
        /// that button is clicked or the click throws NullReferenceException.
        /// </summary>
        public System.EventHandler CloseConnectionEvent;
        /// <summary>
        /// Trim is called on text at once, so a null text throws NullReferenceException.
        /// Whitespace-only text shows the desktop message and leaves the path empty. Otherwise the
        /// path is kept as given, and the trimmed text follows the success message: under 50
        /// characters it is shown whole, else its first 47 characters plus "..." make exactly 50.
        /// Example: a 72-character path shows characters 0 to 46 followed by "...".
        /// </summary>
        public ScreenShotNotification(string title, string text, NotificationType notificationType, bool bCustomMessage = false)
            : this(title, notificationType)
        {
            ScreenshotPath = "";
           if (String.IsNullOrEmpty(text.Trim()))
           {
               TextBoxShortDescription.Text = ObriTo.Properties.strings.String_ScreenShotSavedDesktop;
               return;
           }

           ScreenshotPath = text;

           if (text.Trim().Length < 50)
           {
               TextBoxShortDescription.Text = ObriTo.Properties.strings.String_ScreenShotSavedSuccessfully + text.Trim();
           }
           else
           {
               TextBoxShortDescription.Text = ObriTo.Properties.strings.String_ScreenShotSavedSuccessfully + text.Trim().Substring(0, 47) + "...";
           }
        }
        public ScreenShotNotification()
        {
        }

        /// <summary>
        /// Only Information, Warning and Error pass; any other value throws
        /// ArgumentOutOfRangeException after this(title) has already loaded the XAML and attached
        /// the Closing handler.
        /// </summary>
        private ScreenShotNotification(string title, NotificationType notificationType)
            : this(title)
        {
            switch (notificationType)
            {

                case NotificationType.Information:
                case NotificationType.Warning:
                case NotificationType.Error:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("notificationType");
            }

        }

        /// <summary>
        /// Requires Application.Current and its MainWindow to exist, since the Closing subscription
        /// dereferences both.
        /// </summary>
        private ScreenShotNotification(string title)
        {
            InitializeComponent();
            System.Windows.Application.Current.MainWindow.Closing += MainWindowClosing;
            this.title = title;
        }

        public object HyperlinkObjectForRaisedEvent { get; set; }

        /// <summary>
        /// Hides Window.BorderBrush with new, so only code typed as ScreenShotNotification reaches
        /// the inner border; Background below works the same way.
        /// </summary>
        public new System.Windows.Media.Brush BorderBrush
        {
            get
            {
                return this.borderBackground.BorderBrush;
            }
            set
            {
                this.borderBackground.BorderBrush = value;
            }
        }

        public new System.Windows.Media.Brush Background
        {
            get
            {
                return this.borderBackground.Background;
            }
            set
            {
                this.borderBackground.Background = value;
            }
        }

        /// <summary>
        /// Focus is captured before base.Show and restored afterwards. AdjustWindows runs after
        /// showing because ActualWidth and ActualHeight are zero until the window has been laid
        /// out.
        /// </summary>
        public new void Show()
        {
            IInputElement focusedElement = Keyboard.FocusedElement;
            Topmost = true;

            base.Show();
            Owner = null;
            Closed += NotificationWindowClosed;
            AdjustWindows();

            if (focusedElement != null)
            {
                focusedElement.Focusable = true;
                Keyboard.Focus(focusedElement);
            }
        }

        /// <summary>
        /// Because this hides rather than overrides, a call through a Window reference still runs
        /// Window.ShowDialog.
        /// </summary>
        public new void ShowDialog()
        {
            // since multiple windows won't appear in a modal state, this is over-ridden
            throw new NotImplementedException("ShowDialog() is not supported.  Use Show() instead.");
        }

        public event EventHandler<EventArgs> ClosedByUser;
        /// <summary>
        /// The local copy keeps the null check and the call on the same delegate even if a handler
        /// is removed in between.
        /// </summary>
        protected virtual void OnClosedByUser(EventArgs e)
        {
            var handler = this.ClosedByUser;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hovering keeps the window open when the animation ends; nothing in this class schedules
        /// another close.
        /// </summary>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!IsMouseOver)
                Close();

        }

        /// <summary>
        /// Subscribers to ClosedByUser run before Close, so the window is still open and not yet
        /// shifted out of the stack.
        /// </summary>
        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnClosedByUser(new EventArgs());
            Close();
        }

        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Windows of this type that sit higher in the same column drop by this window's height:
        /// with this window at Top 600 and height 120, one at Top 480 moves to 600. When
        /// WindowsExistToTheRight reports false, each one moved also shifts right by this window's
        /// width, and AdjustWindows then runs once more for this instance.
        /// </summary>
        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (w.GetType().Name.Equals(name))
                {
                    if (w != this)
                    {
                        if (w.Top < this.Top && w.Left == this.Left)
                        {
                            w.Top = w.Top + this.ActualHeight;
                            if (WindowsExistToTheRight(this.Left) == false)
                                w.Left = w.Left + this.ActualWidth;

                        }
                    }
                }
            }
            AdjustWindows();
        }

        /// <summary>
        /// True when any other window of this type is open and left equals the first-column Left
        /// that AdjustWindows assigns; the other window's own position is not checked, and with no
        /// other such window the result is false.
        /// </summary>
        private bool WindowsExistToTheRight(double left)
        {

            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (w.GetType().Name.Equals(name))
                {
                    if (w != this)
                    {
                        if (left == System.Windows.SystemParameters.WorkArea.Width - this.ActualWidth - 30)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Starts at 30 units inside the work area's right edge and at its bottom, then subtracts
        /// the height of each other window of this type at the same Left. Example: a 1366×728 work
        /// area and a 350×120 window give Left 986 and top 608; one such window already at Left 986
        /// lifts it to 488. If top falls below zero, the window moves one width left and restarts
        /// from the primary screen's working-area bottom.
        /// </summary>
        private void AdjustWindows()
        {
            lock (lockObject)
            {
                var workingArea = Screen.PrimaryScreen.WorkingArea;

                this.Left = System.Windows.SystemParameters.WorkArea.Width - this.ActualWidth - 30;
                double top = System.Windows.SystemParameters.WorkArea.Height - this.ActualHeight;
                foreach (Window w in System.Windows.Application.Current.Windows)
                {
                    if (w.GetType().Name.Equals(name))
                    {
                        if (w != this)
                        {
                            w.Topmost = true;
                            if (this.Left == w.Left)
                            {
                                top -= w.ActualHeight;
                            }
                            if (top < 0)
                            {
                                this.Left -= this.ActualWidth;
                                top = workingArea.Bottom - this.ActualHeight;
                            }
                        }
                    }
                }
                this.Top = top;
            }
        }

        private void SetHyperLinkButton(string hyperlinkText)
        {
            if (string.IsNullOrEmpty(hyperlinkText))
            {
                return;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CloseConnectionEvent(sender, e);
        }

        /// <summary>
        /// Chains through the text-and-type constructor, so text is taken as the screenshot path
        /// and shortened there.
        /// </summary>
        public ScreenShotNotification(string title, string text, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, text, notificationType, false)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// AddRange appends to the description's existing inlines rather than replacing them;
        /// ScreenshotPath stays empty.
        /// </summary>
        public ScreenShotNotification(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public ScreenShotNotification(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
        }

        public ScreenShotNotification(string title, string text, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);

            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }



        /// <summary>
        /// Sets only the text; the path stays empty, so the description is not clickable.
        /// </summary>
        public ScreenShotNotification(string title, string text, ImageSource imageSource)
            : this(title)
        {
            this.TextBoxShortDescription.Text = text;

        }



        public ScreenShotNotification(string title, string text, string hyperlinkText, System.Windows.Media.ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Text = text;
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);

        }
        /// <summary>
        /// OverrideCursor applies across the whole application until MouseLeave resets it to Arrow;
        /// unlike the RemoteUpdate handlers, no Wait cursor check is made.
        /// </summary>
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;

        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void CloseConnectionBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void CloseConnectionBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

        }

        /// <summary>
        /// The hand shows only when a path was recorded, matching the condition in MouseDown;
        /// MouseLeave resets to Arrow either way.
        /// </summary>
        private void TextBoxShortDescription_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!string.IsNullOrEmpty(ScreenshotPath.Trim()))
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void TextBoxShortDescription_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// The trimmed path is passed to Process.Start, so surrounding spaces in the stored value
        /// do not matter.
        /// </summary>
        private void TextBoxShortDescription_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(ScreenshotPath.Trim()))
            {
                // Process.Start on a file path shell-executes it on .NET Framework, opening the
                // image in its associated program. A missing file or missing association throws
                // from here and is logged.
                try
                {
                    System.Diagnostics.Process.Start(ScreenshotPath.Trim());
                }
                catch (Exception oExp)
                {
                    RPCSuiteLog.WriteLogFile("Exception while opening screen shot [" + oExp.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is not down at the time
        /// of the call; the empty catch drops that and any other exception, so the press never
        /// propagates an error.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                this.DragMove();
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Closing here raises Closed, which runs NotificationWindowClosed and shifts the other
        /// windows; any exception is logged instead of propagating.
        /// </summary>
        private void ScreenShotWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception oExp)
            {
                RPCSuiteLog.WriteLogFile("Exception while closing screen shot window ["+oExp.ToString()+"]");
            }
        }
    }
}
