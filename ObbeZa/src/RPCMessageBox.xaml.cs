using ObbeZa.Properties;
using System;
using GalviRio;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for RPCMessageBox.xaml
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        private int m_nDisplayType = 0;

        public RPCMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RPCMessageBox"/> class.
        /// </summary>
        /// <param name="displayString">The display string.</param>
        /// <param name="displayType">Type of the display.</param>
        /// <param name="header">Custom header msg header.</param>
        public RPCMessageBox(string displayString, int displayType = 1, string header = "")
        {
            this.InitializeComponent();
            this.m_nDisplayType = displayType;
            bool isNeedHorizontalAlignment = false;

            if (displayString.Length <= 70)
            {
                isNeedHorizontalAlignment = true;
            }

            this.rpcLabel.Text = (displayString.Length > 120) ? displayString.Substring(0, 117) + "..." : displayString;
            this.rpcLabel.ToolTip = displayString;

            if (header == "")
            {
                this.headingLabel.Content = string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name);
            }
            else
            {
                this.headingLabel.Content = header;
            }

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

            if (displayType == 0)
            {
                this.rpcMsgOk.Visibility = Visibility.Visible;
                this.rpcMsgOk.Focus();
                this.rpcLabel.Width = 204.113;
                this.rpcLabel.Height = 40;
                this.rpcLabel.Margin = new Thickness(10, 15, 10, 0);
                this.rpcLabel.TextAlignment = TextAlignment.Center;
                this.rpcMsgOk.Margin = new Thickness(130, 0, 0, 0);
                this.rpcMsgCancel.Visibility = Visibility.Hidden;
                this.Height = 150;
                this.Width = 250;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (displayType == 1)
            {
                this.Height = 185;
                this.rpcMsgOk.Content = strings.String_OK;
                this.rpcMsgOk.Focus();

                // To center align with vertical center in both locations
                this.rpcLabel.VerticalAlignment = VerticalAlignment.Center;
                this.rpcLabel.Margin = new Thickness(10, 0, 10, 0);

                this.rpcMsgOk.Margin = new Thickness(290, 0, 0, 0);
                this.rpcMsgCancel.Visibility = Visibility.Hidden;
                this.rpcMsgOk.Visibility = Visibility.Visible;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (displayType == 3)
            {
                this.rpcMsgOk.Content = strings.String_Yes;
                this.rpcMsgOk.Focus();
                this.rpcLabel.Margin = new Thickness(10, 50, 10, 0);
                this.rpcMsgCancel.Margin = new Thickness(300, 0, 0, 0);
                this.rpcMsgOk.Margin = new Thickness(100, 0, 0, 0);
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

            if (displayType == 4)
            {
                this.rpcMsgOk.Content = strings.String_Yes;
                this.rpcMsgOk.Focus();
                this.rpcMsgCancel.Content = strings.String_No;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }

                this.Width = 320;
                this.Height = 180;
                this.rpcLabel.Width = 275;
                this.rpcLabel.Margin = new Thickness(10, 15, 10, 10);
                this.rpcMsgOk.Margin = new Thickness(10, 0, 0, 0);
                this.rpcMsgCancel.Margin = new Thickness(200, 0, 0, 0);
            }

            if (displayType == 5)
            {
                this.rpcMsgOk.Content = "Save and close";
                this.rpcMsgOk.Width = 115;
                this.rpcMsgOk.Focus();
                this.rpcMsgCancel.Content = "Close";
                this.rpcMsgCancel.Width = 115;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (displayType == 6)
            {
                this.Height = 185;
                this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                this.rpcLabel.VerticalAlignment = VerticalAlignment.Center;
                this.rpcMsgCancel.Visibility = Visibility.Hidden;
                this.rpcMsgOk.Visibility = Visibility.Hidden;

                if (isNeedHorizontalAlignment)
                {
                    this.rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    this.MessageBoxLogo.Visibility = Visibility.Visible;
                    this.MessageBoxLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the Button_1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="MouseButtonEventArgs"/> instance
        /// containing the event data.
        /// </param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Handles the rpcMsgOk MouseEnter event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void rpcMsgOk_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Mouse.OverrideCursor != Cursors.Wait)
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
            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handles the Click event of the btnClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
