using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Interop;

namespace Notification
{
    /// <summary>
    /// Interaction logic for ToastPopUp.xaml
    /// </summary>
    public partial class ToastPopUp : Window
    {
        private string title;
        private readonly string name = typeof(ToastPopUp).Name;
        private volatile Object lockObject = new Object();

        /// <summary>
        /// Initializes a new instance of ToastPopUp
        /// </summary>
        public ToastPopUp()
        {
        }

        /// <summary>
        /// Initializes a new instances of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="notificationType"></param>
        public ToastPopUp(string title, string text, ObriTo.NotificationType notificationType, bool bCustomMessage = false)
            : this(title, notificationType)
        {
            if (bCustomMessage == true)
            {
                TextBoxShortDescription.Text = text;
                CloseConnectionBtn.Visibility = Visibility.Hidden;
                TextBoxShortDescription.VerticalAlignment = VerticalAlignment.Center;
                TextBoxShortDescription.Margin = new Thickness(90, -10, 3, -6.761);
            }
            else
            {
                if (text.Length > 13)
                    text = text.Substring(0, 11) + "..";
                if (text.Trim() == "@JALVERAWeb")
                {
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.String_RemotelyAccessedViaJALVERAViewerLite;
                    TextBoxShortDescription.Margin = new Thickness(90, 35, 3, 0);
                }
                else
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.String_RemotelyAccessedBy + text + "\"";
                CloseConnectionBtn.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Initializes a new instances of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="hyperlinkText"></param>
        /// <param name="notificationType"></param>
        /// <param name="hyperlinkObjectForRaisedEvent">
        /// This is the string argument for the 'HyperlinkButtonClicked' event
        /// </param>
        public ToastPopUp(string title, string text, string hyperlinkText, ObriTo.NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, text, notificationType, false)
        {
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            this.SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Initializes a new instances of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        /// <param name="textInlines"></param>
        /// <param name="hyperlinkText"></param>
        /// <param name="imageSource"></param>
        /// <param name="hyperlinkObjectForRaisedEvent">
        /// This is the string argument for the 'HyperlinkButtonClicked' event
        /// </param>
        public ToastPopUp(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            this.SetHyperLinkButton(hyperlinkText);
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Initializes a new instances of
        /// </summary>
        /// <param name="title"></param>
        /// <param name="textInlines"></param>
        /// <param name="hyperlinkText"></param>
        /// <param name="notificationType"></param>
        /// <param name="hyperlinkObjectForRaisedEvent">
        /// This is the string argument for the 'HyperlinkButtonClicked' event
        /// </param>
        public ToastPopUp(string title, List<Inline> textInlines, string hyperlinkText, ObriTo.NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            this.TextBoxShortDescription.Inlines.AddRange(textInlines);
            this.SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Initializes a new instances
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="hyperlinkText"></param>
        /// <param name="imageSource"></param>
        /// <param name="hyperlinkObjectForRaisedEvent">
        /// This is the string argument for the 'HyperlinkButtonClicked' event
        /// </param>
        public ToastPopUp(string title, string text, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Text = text;
            this.SetHyperLinkButton(hyperlinkText);
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        /// <summary>
        /// Initializes a new instances of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="imageSource"></param>
        public ToastPopUp(string title, string text, ImageSource imageSource)
            : this(title)
        {
            this.TextBoxShortDescription.Text = text;
        }

        /// <summary>
        /// Initializes a new instance of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="hyperlinkText"></param>
        /// <param name="imageSource"></param>
        /// <param name="hyperlinkObjectForRaisedEvent">
        /// This is the string argument for the 'HyperlinkButtonClicked' event
        /// </param>
        public ToastPopUp(string title, string text, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.TextBoxShortDescription.Text = text;
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            this.SetHyperLinkButton(hyperlinkText);
        }
  
        /// <summary>
        /// Initializes a new instance of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        /// <param name="notificationType"></param>
        private ToastPopUp(string title, ObriTo.NotificationType notificationType)
            : this(title)
        {
            switch (notificationType)
            {
                case ObriTo.NotificationType.Information:
                    break;
                case ObriTo.NotificationType.Warning:
                    break;
                case ObriTo.NotificationType.Error:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("notificationType");
            }
        }

        /// <summary>
        /// Initializes a new instance of ToastPopUp
        /// </summary>
        /// <param name="title"></param>
        private ToastPopUp(string title)
        {
            this.InitializeComponent();
            System.Windows.Application.Current.MainWindow.Closing += new CancelEventHandler(this.MainWindowClosing);
            this.title = title;
        }

        /// <summary>
        /// Gets or sets the border brush
        /// </summary>
        public System.Windows.Media.Brush BorderBrush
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

        /// <summary>
        /// Gets or sets the background
        /// </summary>
        public System.Windows.Media.Brush Background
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

        public object HyperlinkObjectForRaisedEvent { get; set; }

        public EventHandler CloseConnectionEvent;

        /// <summary>
        /// Event for when the notification is closed.
        /// </summary>
        public event EventHandler<EventArgs> ClosedByUser;

        #region show/hide

        /// <summary>
        /// To show this popup.
        /// </summary>
        public new void Show()
        {
            var focus = Keyboard.FocusedElement;

            this.Topmost = true;
            base.Show();
            this.Owner = null;
            this.Closed += new EventHandler(this.NotificationWindowClosed);

            this.AdjustWindows();

            if (focus != null)
            {
                focus.Focusable = true;
                Keyboard.Focus(focus);
            }
        }

        /// <summary>
        /// Not implemented. Use Show() to show this.
        /// </summary>
        public new void ShowDialog()
        {
            throw new NotImplementedException("ShowDialog() is not supported.  Use Show() instead.");
        }

        #endregion show/hide

        #region event handling

        /// <summary>
        /// To fire event when notification is closed by the cross button.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnClosedByUser(EventArgs e)
        {
            EventHandler<EventArgs> handler = this.ClosedByUser;
            if (handler != null)
                handler(this, e);
        }

        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {

        }

        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!this.IsMouseOver)
                this.Close();
        }

        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.OnClosedByUser(new EventArgs());
            this.Close();
        }

        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
        }

        #endregion end events

        #region window locating

        /// <summary>
        /// Fires when this close so that the other windows can be adjusted
        /// downwards if needed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.GetType().Name.Equals(this.name) && window != this)
                {
                    if (window.Top < this.Top && window.Left == this.Left)
                    {
                        window.Top = window.Top + this.ActualHeight;
                        if (!this.WindowsExistToTheRight(this.Left))
                            window.Left = window.Left + this.ActualWidth;
                    }
                }
            }

            this.AdjustWindows();
        }

        private bool WindowsExistToTheRight(double left)
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.GetType().Name.Equals(this.name) && window != this)
                {
                    System.Drawing.Rectangle screenDimensions = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                    if (left == SystemParameters.WorkArea.Width - this.ActualWidth - 30)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used to position the window when spawned.  Windows appear from the bottom up overlapping when needed.
        /// </summary>
        private void AdjustWindows()
        {
            lock (this.lockObject)
            {
                System.Drawing.Rectangle screenDimensions = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

                // same the placement across the x axis for all popups
                this.Left = SystemParameters.WorkArea.Width - this.ActualWidth - 30;
                double newTopPlacement = SystemParameters.WorkArea.Height - this.ActualHeight;

                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window.GetType().Name.Equals(this.name) && window != this)
                    {
                        window.Topmost = true;
                        if (this.Left == window.Left)
                            newTopPlacement = newTopPlacement - window.ActualHeight;

                        if (newTopPlacement < 0)
                        {
                            this.Left -= this.ActualWidth;
                            newTopPlacement = screenDimensions.Bottom - this.ActualHeight;
                        }
                    }
                }

                this.Top = newTopPlacement;
            }
        }

        private void SetHyperLinkButton(string hyperlinkText)
        {
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CloseConnectionEvent.Invoke(sender, e);
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void CloseConnectionBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void CloseConnectionBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
