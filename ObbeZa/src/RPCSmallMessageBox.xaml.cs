/*
 * Shows a draggable modal message dialog configured entirely in its constructor from a display
 * type, an optional header and a flag that can hide the single button of type 1. Heading and logo
 * selection, the 70-character centring rule and the per-type button setup follow the same steps as
 * RPCMessageBoxWithRemAll. There is no checkbox, though, so the click handlers only set
 * DialogResult and close. The dialog must be opened with ShowDialog for setting DialogResult to be
 * allowed.
 */
using ObbeZa.Properties;
using System;
using GalviRio;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for RPCSmallMessageBox.xaml
    /// </summary>
    public partial class RPCSmallMessageBox : Window
    {
        /// <summary>
        /// Read by Button_Click_1 to tell whether the dialog was built as type 1; it stays zero
        /// when the parameterless constructor is used.
        /// </summary>
        private int m_nDisplayType = 0;

        public RPCSmallMessageBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RPCSmallMessageBox"/> class.
        /// </summary>
        /// <param name="displayString">The display string.</param>
        /// <param name="displayType">Type of the display.</param>
        /// <param name="header">Custom header msg header.</param>
        public RPCSmallMessageBox(string displayString, int displayType = 1, string header = "",bool hideokbutton = false)
        {
            this.InitializeComponent();
            // The type is saved before any branching so the click handler can still use it after
            // construction.
            this.m_nDisplayType = displayType;
            bool isNeedHorizontalAlignment = false;

            // Messages of at most 70 characters get centred in display types 0 to 3.
            if (displayString.Length <= 70)
            {
                isNeedHorizontalAlignment = true;
            }

            this.rpcLabel.Text = displayString;

            // An empty header means the localized confirmation heading with the product name; the
            // Helpdesk check below overrides both cases.
            if (header == "")
            {
                this.headingLabel.Content = string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name);
            }
            else
            {
                this.headingLabel.Content = header;
            }
            if(App.strProductname == "Helpdesk")
            {
                try
                {
                    this.headingLabel.Content = "Helpdesk";
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }
            

            // Type 0 shows only rpcMsgOk in a fixed 250 by 150 layout, with the message centred
            // above it.
            if (displayType == 0)
            {
                this.rpcMsgOk.Visibility = Visibility.Visible;
                this.rpcMsgOk.Focus();
                this.rpcLabel.Margin = new Thickness(19, 67, 0, 0);
                this.rpcLabel.Width = 204.113;
                this.rpcLabel.Height = 30;
                this.rpcLabel.TextAlignment = TextAlignment.Center;
                this.rpcMsgOk.Margin = new Thickness(130, 90, 0, 0);
                this.rpcMsgCancel.Visibility = Visibility.Hidden;
                this.Height = 150;
                this.Width = 250;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            // Type 1 shows rpcMsgCancel alone, relabelled OK and focused.
            if (displayType == 1)
            {
                this.rpcMsgCancel.Content = strings.String_OK;
                this.rpcMsgCancel.Focus();
                this.rpcMsgCancel.Visibility = Visibility.Visible;
                this.rpcMsgOk.Visibility = Visibility.Hidden;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
                // This runs after the button was made visible, so with hideokbutton set, type 1
                // shows no button at all; the flag has no effect for other types.
                if(hideokbutton)
                {
                    this.rpcMsgCancel.Visibility = Visibility.Hidden;
                }
            }

            // Type 3 renames the buttons Yes and No; type 2 and any other value keep the markup's
            // labels.
            if (displayType == 3)
            {
                this.rpcMsgOk.Content = strings.String_Yes;
                this.rpcMsgOk.Focus();
                this.rpcMsgCancel.Content = strings.String_No;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (displayType == 2)
            {
                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            // A failure to load the Helpdesk logo is logged and leaves the markup's image in
            // place.
            if(App.strProductname == "Helpdesk")
            {
                try
                {
                    this.SmallMessageBoxLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Reports acceptance in every display type.
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Type 1 maps this handler to acceptance as well; all other types report false.
            if (this.m_nDisplayType == 1)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }

            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the window with the pointer while the left button stays pressed.
            DragMove();
        }

        private void rpcMsgOk_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The override is application-wide; it is skipped while the window shows the wait
            // cursor.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Handles the rpcMsgOk MouseLeave event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void rpcMsgOk_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Sets Arrow rather than clearing the override, so the arrow remains forced for the
            // whole application.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
    }
}
