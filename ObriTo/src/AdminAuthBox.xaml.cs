/*
 * A WPF dialog that asks for a username and password, shows a caller-chosen status message, and on
 * OK passes the helper's topic, machine, connection and host values to the RemotePCSuit it was
 * given. The dialog then hides itself. Placeholder labels appear over the two fields while they
 * are empty.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ObriTo.Properties;
using System.Threading;
using System.Windows.Controls;

namespace ObriTo
{
    public partial class AdminAuthBox : Window
    {

        /// <summary>
        /// Created empty in the constructor; its UserTopic, MachineID, ConnectionID and HostIP are
        /// what OK sends.
        /// </summary>
        public AdminAuthBoxHelper objAABoxHelper;
        private RemotePCSuit remotePCSuitObj = null;

        public AdminAuthBox(string status, RemotePCSuit rpcSuite)
        {
            InitializeComponent();
            objAABoxHelper = new AdminAuthBoxHelper();
            remotePCSuitObj = rpcSuite;

            try
            {
                string AppDir = string.Empty;
                string cultureName = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AdminAuthBox [" + Ex.ToString() + "]");
            }

            // Only these two exact strings change StatusBox; any other status leaves the text
            // defined in the XAML.
            if(status == "Enter valid credentials")
            {
                StatusBox.Text = ObriTo.Properties.strings.Enter_Valid_cred;
            }
            if (status == "You must enter valid credentials of an administrator account")
            {
                StatusBox.Text = "You must enter valid credentials of an administrator account";
            }
            winusername.Focus();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Trimming makes whitespace-only input count as empty; a password such as " abc "
            // trims to 3 characters and is rejected by the length check, while "abcd" passes.
            if (winusername.Text.Trim() == "" || winpassword.Password.Trim() == "")
            {
                StatusBox.Text = ObriTo.Properties.strings.Enter_Cred;
                return;
            }
            else if (winpassword.Password.Trim().Length < 4)
            {
                StatusBox.Text = ObriTo.Properties.strings.Pass_Min6;
                return;
            }
            //Send the Admin Auth Box Credentials
            remotePCSuitObj.SendAdminAuthBoxMsgTo(objAABoxHelper.UserTopic, objAABoxHelper.MachineID, objAABoxHelper.ConnectionID, objAABoxHelper.HostIP,true);
            // Hiding rather than closing keeps this window instance alive, so it can be shown
            // again.
            this.Hide();
        }

        private void button_no_Click(object sender, RoutedEventArgs e) { Close(); }

        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // Leaves a wait cursor alone, so busy feedback is not replaced by the hand.
            if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Hand;
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            // DragMove requires the left button to be down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
        private void winpassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(winpassword.Password))
            {
                AuthPWPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                AuthPWPlaceholder.Visibility = Visibility.Collapsed;

            }
        }

        private void winusername_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(winusername.Text))
            {
                AuthUNPlaceholder.Visibility = Visibility.Visible;
            }
            else
            {
                AuthUNPlaceholder.Visibility = Visibility.Collapsed;

            }
        }
    }
}
