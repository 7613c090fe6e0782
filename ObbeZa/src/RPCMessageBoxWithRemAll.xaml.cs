/*
 * Shows a draggable modal message dialog that also carries the RemAllChkd checkbox. The
 * constructor chooses the heading, button labels, button visibility and layout from the display
 * type it is given. After that, only the two click handlers change state: each sets DialogResult,
 * copies the checkbox into ChkBoxForRemAll and closes. Callers open it with ShowDialog, because
 * WPF only allows DialogResult on a window shown that way, and read both results after it returns.
 */
using ObbeZa.Properties;
using System;
using GalviRio;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for RPCMessageBoxWithRemAll.xaml
    /// </summary>
    public partial class RPCMessageBoxWithRemAll : Window
    {
        /********************************************************
        * Purpose : To do the variable declaration
        * Input   : NA
        * Output  : NA
        *********************************************************/
        private int m_nDisplayType = 0;
        /// <summary>
        /// Stays false until a button handler copies the checkbox into it, or until it is set
        /// through the property, so it only reflects the checkbox once the dialog has closed.
        /// </summary>
        private bool chkBoxForRemAll = false;

        /********************************************************
        * Purpose : To do RPCMessageBoxWithRemAl
        * Input   : NA
        * Output  : NA
        *********************************************************/
        public RPCMessageBoxWithRemAll()
        {
            this.InitializeComponent();
        }
        /********************************************************
        * Purpose : To check ChkBoxForRemAll
        * Input   : NA
        * Output  : NA
        *********************************************************/
        public bool ChkBoxForRemAll
        {
            get { return chkBoxForRemAll; }
            set { chkBoxForRemAll = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RPCMessageBoxWithRemAll"/> class.
        /// </summary>
        /// <param name="displayString">The display string.</param>
        /// <param name="displayType">Type of the display.</param>
        /// <param name="header">Custom header</param>
        public RPCMessageBoxWithRemAll(string displayString, int displayType = 1, string header = "")
        {
            // InitializeComponent has to run first because every later step reads or writes
            // controls created from the markup.
            this.InitializeComponent();
            // A checkbox label longer than 30 characters is cut to its first 24 plus an ellipsis,
            // and the full text moves to the tooltip; a 40-character label shows as 27 characters.
            if (RemAllChkd.Content.ToString().Length > 30)
            {
                RemAllChkd.ToolTip = RemAllChkd.Content.ToString();
                RemAllChkd.Content = RemAllChkd.Content.ToString().Substring(0, 24) + "...";
            }
            else
            {
                RemAllChkd.Content = RemAllChkd.Content;
            }

            this.m_nDisplayType = displayType;
            bool isNeedHorizontalAlignment = false;

            // A message of up to 70 characters is centred horizontally in display types 0 to 3,
            // while a 71-character message keeps the markup's alignment.
            if (displayString.Length <= 70)
            {
                isNeedHorizontalAlignment = true;
            }
            this.rpcLabel.Text = displayString;
            // An empty header selects the localized confirmation heading with the product name
            // filled in; any other header is shown as given.
            if (header == "")
            {
                this.headingLabel.Content = string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name);
            }
            else
            {
                this.headingLabel.Content = header;
            }
            // For Helpdesk, this heading replaces whatever was chosen above, including a custom
            // header.
            if (App.strProductname == "Helpdesk")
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
            // Type 0 is a compact 250 by 150 window showing only rpcMsgOk, with the message
            // repositioned and centred; the fixed margins assume that size.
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

            // Type 1 shows a single button, rpcMsgCancel relabelled OK and focused, with rpcMsgOk
            // hidden.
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
            }

            // Type 3 relabels the pair Yes and No and focuses Yes. Type 2 keeps the markup's
            // labels and only applies centring, and any other value leaves the buttons as the
            // markup defines them.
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
            // If loading the Helpdesk image throws, the exception is logged and the markup's logo
            // stays.
            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    this.MessageBoxLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }
        }

        /********************************************************
        * Purpose : To do button click functionalities
        * Input   : sender, e
        * Output  : NA
        *********************************************************/
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            // The checkbox is copied before closing so the caller can still read it through
            // ChkBoxForRemAll after ShowDialog returns.
            ChkBoxForRemAll = RemAllChkd.IsChecked.Value;
            this.Close();
        }

        /********************************************************
        * Purpose : To do button _1 click functionalities
        * Input   : sender, e
        * Output  : NA
        *********************************************************/
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Display type 1 reports true here too, so in that mode both handlers signal
            // acceptance; every other type reports false.
            if (this.m_nDisplayType == 1)
            {
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
            ChkBoxForRemAll = RemAllChkd.IsChecked.Value;
            this.Close();
        }

        /********************************************************
        * Purpose : To do mouse click down functionalities
        * Input   : sender, e
        * Output  : NA
        *********************************************************/
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button stays pressed; WPF requires that
            // button to be down when it is called.
            DragMove();
        }

        /********************************************************
        * Purpose : To do rpc msg on mouse enter cursor functionalities
        * Input   : sender, e
        * Output  : NA
        *********************************************************/
        private void rpcMsgOk_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this control; the
            // check keeps a window showing the wait cursor from having it replaced.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /********************************************************
        * Purpose : To do rpc msg on mouse leave cursor functionalities
        * Input   : sender, e
        * Output  : NA
        *********************************************************/
        private void rpcMsgOk_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving sets the override to Arrow rather than clearing it, so the arrow stays
            // forced application-wide until the override changes again.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
    }
}
