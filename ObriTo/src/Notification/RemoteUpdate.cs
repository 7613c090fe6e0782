/*
 * Shows a toast-style WPF notification, for example with wake-on-LAN progress text, and keeps it
 * stacked with other open windows in the bottom-right corner of the work area. Each constructor
 * except the parameterless one ends in the private single-title constructor, which loads the XAML,
 * hooks the main window's Closing event and stores the title; the NotificationType constructors
 * also reject values other than Information, Warning and Error. Show makes the window topmost,
 * places it through AdjustWindows and gives keyboard focus back to whatever had it. Closing shifts
 * the stacked windows and places again, and both steps compare only windows whose runtime type
 * name equals the name field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    /// Interaction logic for RemoteUpdate.xaml
    /// </summary>
    public partial class RemoteUpdate
    {
        /// <summary>
        /// Type name that selects which open windows take part in stacking; it holds the name of
        /// ToastPopUp_New, so placement and shifting look at windows of that type and not at other
        /// RemoteUpdate windows.
        /// </summary>
        private readonly string name = typeof(ToastPopUp_New).Name;

        private readonly string title;

        /// <summary>
        /// Serializes AdjustWindows; each instance has its own lock object, so it guards only
        /// against reentry on this window, not between windows.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Plain public delegate field, not an event; Button_Click invokes it directly, so it must
        /// be assigned before that button is clicked or the click throws NullReferenceException.
        /// </summary>
        public System.EventHandler CloseConnectionEvent;
        /// <summary>
        /// Runs the enum check in the two-argument constructor first, then replaces the body text
        /// with text.
        /// </summary>
        public RemoteUpdate(string title, string text, NotificationType notificationType, bool bCustomMessage = false)
            : this(title, notificationType)
        {
            this.TextBoxShortDescription.Text = text;
        }
        public RemoteUpdate()
        {
        }

        /// <summary>
        /// With wol false the body keeps its XAML text; with wol true it shows the generic
        /// wake-on-LAN text, or, when hostDesc is given, hostDesc placed between two resource
        /// strings. The this(title) call binds to the private one-parameter constructor, because C#
        /// prefers an overload that needs no omitted optional arguments; likewise a call with no
        /// arguments binds to the parameterless constructor, so these defaults apply only when a
        /// title is passed.
        /// </summary>
        public RemoteUpdate(string title = "RemoteUpdateNotification", bool wol = false, string hostDesc = "")
            : this(title)
        {
            if (wol == true)
            {
                if (String.IsNullOrEmpty(hostDesc))
                {
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.String_InitiateWOL;
                }
                else
                {
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.String_InitiatedWOLFor + hostDesc + ObriTo.Properties.strings.String_SomeTime;
                }
            }
        }

        /// <summary>
        /// Only the three listed values pass; any other value, such as a cast integer, throws
        /// ArgumentOutOfRangeException after the XAML is already loaded and the Closing handler
        /// attached, since this(title) runs first.
        /// </summary>
        private RemoteUpdate(string title, NotificationType notificationType)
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
        private RemoteUpdate(string title)
        {
            InitializeComponent();
            System.Windows.Application.Current.MainWindow.Closing += MainWindowClosing;
            this.title = title;
        }

        public object HyperlinkObjectForRaisedEvent { get; set; }





        /// <summary>
        /// Hides Window.BorderBrush with new, so only code typed as RemoteUpdate reaches the inner
        /// border; through a Window reference the window's own property is used. Background below
        /// works the same way.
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
        /// Focus is captured before base.Show and restored afterwards, so the popup gives focus
        /// back to the element that had it. AdjustWindows runs after base.Show because ActualWidth
        /// and ActualHeight are zero until the window has been laid out.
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
        /// Copies the delegate to a local before the null check, so a handler removed in between
        /// cannot cause a null invocation.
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
        /// Closes only when the pointer is not over the window, so hovering keeps the notification
        /// open after the animation ends; nothing in this class schedules another close.
        /// </summary>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!IsMouseOver)
                Close();

        }

        /// <summary>
        /// ClosedByUser is raised before Close, so subscribers run while the window is still open
        /// and before Closed triggers the stack shift.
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
        /// Each matching window above this one in the same column drops by this window's height to
        /// fill the gap: with this window at Top 840 and height 100, a window at Top 740 moves to
        /// 840. When WindowsExistToTheRight reports false, that window also moves right by this
        /// window's width. AdjustWindows then runs once more for this instance.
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
        /// Returns true only when at least one other matching window is open and the given left
        /// edge is the first column that AdjustWindows sets. The other window's own position is
        /// not compared.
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
        /// Puts this window 30 units left of the work area's right edge and at the bottom, then
        /// walks Application.Current.Windows in order, raising the target by the height of each
        /// matching window in the same column. Example: a 1920×1040 work area and a 300×100 window
        /// give Left 1590 and top 940; two 100-high windows already at Left 1590 lift it to 740.
        /// When top drops below zero, it moves one window width left to start a new column at the
        /// primary screen's working-area bottom, and later windows are compared against that new
        /// Left.
        /// </summary>
        private void AdjustWindows()
        {
            lock (lockObject)
            {
                var workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                this.Left = System.Windows.SystemParameters.WorkArea.Width - this.ActualWidth - 30;
                double top = System.Windows.SystemParameters.WorkArea.Height - this.ActualHeight;
                foreach (Window w in System.Windows.Application.Current.Windows)
                {
                    if (w.GetType().Name.Equals(name))
                    {
                        if (w != this)
                        {
                            // Every matching window is made topmost again on each placement, not
                            // only the ones in this column.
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
            // Passes the button's own sender and arguments through, so handlers receive the
            // clicked element, not the window.
            CloseConnectionEvent(sender, e);
        }

        /// <summary>
        /// Chains through the text constructor, so the body text and the type check both apply
        /// before the hyperlink object is stored.
        /// </summary>
        public RemoteUpdate(string title, string text, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, text, notificationType, false)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// AddRange appends to the description's existing inline content rather than replacing it,
        /// and this path skips the type check.
        /// </summary>
        public RemoteUpdate(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public RemoteUpdate(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
        }

        public RemoteUpdate(string title, string text, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null) : this(title)
        {
            this.TextBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);

            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }



        /// <summary>
        /// Sets only the text; HyperlinkObjectForRaisedEvent stays null.
        /// </summary>
        public RemoteUpdate(string title, string text, ImageSource imageSource) : this(title)
        {
            this.TextBoxShortDescription.Text = text;

        }



        public RemoteUpdate(string title, string text, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null) : this(title)
        {
            this.TextBoxShortDescription.Text = text;
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);

        }


        /// <summary>
        /// Mouse.OverrideCursor applies across the whole application, so the hand shows over every
        /// element until MouseLeave sets it back to Arrow; both handlers do nothing while this
        /// window's own Cursor is Wait.
        /// </summary>
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
