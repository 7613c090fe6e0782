/*
 * Dialog for setting, changing or removing the personal key of one remote host. The constructor
 * sets captions and chooses which action buttons show according to the requested operation. The OK
 * button validates the two entered keys through RemotePCMainUI and stores the key, while the
 * remove button asks for confirmation and then stores an empty key. Each PasswordBox is mirrored
 * into a plain-text companion box so its value can be shown in clear. Key handlers block copy and
 * cut from a filled PasswordBox and flag values longer than 25 characters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Interaction logic for PersonalKey.xaml
    /// </summary>
    public partial class PersonalKey : Window
    {
        #region Constructor
        public PersonalKey(ContextMenuMachineOperation personalKeyOperationType, RemoteHostModel computerHostItem)
        {
            try
            {
                // ProcessRenderMode is a process-wide setting, so this switches every window in
                // the application to software rendering, not only this dialog.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();

                txtPersonalKey.ToolTip = computerHostItem.HostName;
                // Only SetPersonalKey and EditPersonalKey are handled; any other operation leaves
                // the captions and button visibility as declared in the XAML.
                switch (personalKeyOperationType)
                {
                    case ContextMenuMachineOperation.SetPersonalKey:
                        txtPersonalKey.Text = $"{Properties.strings.String_SetPersonalKey} - {computerHostItem.HostName}";
                        btnSetPersonalKeyOK.Visibility = Visibility.Visible;
                        btnRemovePersonalKey.Visibility = Visibility.Collapsed;
                        btnChangePersonalKey.Visibility = Visibility.Collapsed;
                        break;
                    case ContextMenuMachineOperation.EditPersonalKey:
                        txtPersonalKey.Text = $"{Properties.strings.String_ChangePK} - {computerHostItem.HostName}";
                        txtPersonalKeyMessage.Text = Properties.strings.Strings_ChangePersonalKeyMsg;
                        txtPersonalKeyInfo1.Text = Properties.strings.String_EnternewPK;
                        txtPersonalKeyInfo2.Text = Properties.strings.String_ConfirmNewPK;
                        btnSetPersonalKeyOK.Visibility = Visibility.Collapsed;
                        btnChangePersonalKey.Visibility = Visibility.Visible;
                        // Remove is offered when ObjUt.User is false or IsNewUser() returns true;
                        // otherwise the edit dialog only allows changing the key.
                        btnRemovePersonalKey.Visibility = RemotePCMainUI.GetInstance.ObjUt.User == false || RemotePCMainUI.GetInstance.IsNewUser() == true ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }

                // Focus starts in the new-key box for both operations.
                this.pwNewPersonalKey.Focus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PersonalKey : " + ex.ToString());
            }
        }
        #endregion Constructor

        #region Events
        private void PersonalKeyClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validation is delegated to ValidatePersonalKey, which returns an error text and a
        /// PreConfiguration status through its ref parameters. The status decides where focus goes
        /// back: HostKey selects the new-key box and ConfirmHostKey the confirm box.
        /// </summary>
        private void SetPersonalKeyButtonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                // Moves focus onto the clicked button while validation runs; on a failed check,
                // focus is set back to one of the key boxes below.
                button.Focus();
                txtPersonalKeyError.Text = String.Empty;
                txtPersonalKeyError.Visibility = Visibility.Collapsed;
                String pwPersonalKey = pwNewPersonalKey.Password;
                String confirmPersonalKey = pwConfirmNewPersonalKey.Password;
                String ErrMsg = String.Empty;
                PreConfiguration status = PreConfiguration.None;
                if (!RemotePCMainUI.GetInstance.ValidatePersonalKey(pwPersonalKey, confirmPersonalKey, ref ErrMsg, ref status, true))
                {
                    // A failed check with an empty error text changes nothing on screen and leaves
                    // the dialog open.
                    if (!String.IsNullOrEmpty(ErrMsg))
                    {
                        txtPersonalKeyError.Text = ErrMsg;
                        txtPersonalKeyError.ToolTip = ErrMsg;
                        txtPersonalKeyError.Visibility = Visibility.Visible;
                        if (status == PreConfiguration.HostKey)
                        {
                            this.pwNewPersonalKey.Focus();
                        }
                        else if (status == PreConfiguration.ConfirmHostKey)
                        {
                            this.pwConfirmNewPersonalKey.Focus();
                        }
                    }
                }
                else 
                {
                    // On success the key is saved, a notification is shown and the dialog closes.
                    RemotePCMainUI.GetInstance.UpdatePersonalKey(pwPersonalKey);
                    CommonMethods.GetInstance.DisplayNotification(Properties.strings.Strings_PKUpdated, true, 5);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PersonalKeyButtonOK_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Clears any earlier error, copies the password into the plain-text companion box, and
        /// shows the length message once more than 25 characters are present. Entry is not blocked,
        /// so the user can keep typing past that point.
        /// </summary>
        private void NewPersonalKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                txtPersonalKeyError.Text = string.Empty;
                txtPersonalKeyError.Visibility = Visibility.Collapsed;
                this.pwNewPersonalKeyShow.Text = this.pwNewPersonalKey.Password;
                if (this.pwNewPersonalKey.Password.Length > 25)
                {
                    this.pwNewPersonalKey.Focus();
                    txtPersonalKeyError.Text = Properties.strings.String_Key4to15Char;
                    txtPersonalKeyError.ToolTip = Properties.strings.String_Key4to15Char;
                    txtPersonalKeyError.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ NewPersonalKey_PasswordChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Checks which of the pair is currently visible and puts focus, with the caret at the end,
        /// on that one. PasswordBox has no public Select, so its non-public Select(start, length)
        /// is called through reflection with start equal to the password length and length 0, which
        /// leaves the caret after the last character.
        /// </summary>
        private void BtnToggleNewPasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (this.pwNewPersonalKeyShow.Visibility == Visibility.Visible)
            {
                this.pwNewPersonalKeyShow.Focus();
                this.pwNewPersonalKeyShow.Select(this.pwNewPersonalKeyShow.Text.Length, 0);
            }
            else
            {
                this.pwNewPersonalKey.Focus();
                var method = typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                method.Invoke(this.pwNewPersonalKey, new object[] { this.pwNewPersonalKey.Password.Length, 0 });
            }
        }

        /// <summary>
        /// Only mirrors the confirm box into its plain-text companion; unlike the new-key box, no
        /// length check runs here.
        /// </summary>
        private void ConfirmNewPersonalKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {

                this.pwConfirmNewPersonalKeyShow.Text = this.pwConfirmNewPersonalKey.Password;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ConfirmNewPersonalKey_PasswordChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Same logic as the new-key toggle, applied to the confirm pair.
        /// </summary>
        private void BtnToggleConfirmNewPasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (this.pwConfirmNewPersonalKeyShow.Visibility == Visibility.Visible)
            {
                this.pwConfirmNewPersonalKeyShow.Focus();
                this.pwConfirmNewPersonalKeyShow.Select(this.pwConfirmNewPersonalKeyShow.Text.Length, 0);
            }
            else
            {
                this.pwConfirmNewPersonalKey.Focus();
                var method = typeof(PasswordBox).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                method.Invoke(this.pwConfirmNewPersonalKey, new object[] { this.pwConfirmNewPersonalKey.Password.Length, 0 });
            }
        }

        /// <summary>
        /// Shared by both the password boxes and the plain-text boxes. As a preview handler it
        /// reads the value before the pressed key is applied, so the length check sees the old
        /// text. For example, with 25 characters typed, the 26th keystroke passes unflagged and
        /// only the following key shows the error. Enter returns at once and leaves any current
        /// error visible.
        /// </summary>
        private void pwPersonalKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) return;
            string pwdValue = string.Empty;
            txtPersonalKeyError.Text = String.Empty;
            txtPersonalKeyError.Visibility = Visibility.Collapsed;
            if (sender is PasswordBox)
            {
                pwdValue = (sender as PasswordBox).Password;
            }
            else if (sender is TextBox)
            {
                pwdValue = (sender as TextBox).Text;
            }

            if ((e.Key == Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) ||
                (e.Key == Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control)))
            {
                // CTRL+C or CTRL+X detected

                if (!String.IsNullOrEmpty(pwdValue.Trim()) && sender is PasswordBox)
                {
                    // Copy and cut are refused only for a PasswordBox holding non-blank text; the
                    // plain-text boxes still allow them. The popup is anchored to the box that
                    // received the keys.
                    CopyErrorPopup.PlacementTarget = (UIElement)sender;
                    CopyErrorPopup.IsOpen = true;
                    e.Handled = true; // Prevents the default copy action

                    // Each blocked keystroke creates its own timer, which closes the popup after
                    // 1.5 seconds and stops itself after that first tick.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1.5);
                    timer.Tick += (s, args) => 
                    {
                        CopyErrorPopup.IsOpen = false;
                        timer.Stop(); // Stop the timer after it fires
                    };
                    timer.Start();
                }
            }

            
            // Focus stays on the box that raised the event, and the same 25-character message used
            // by the PasswordChanged handler is shown.
            if (pwdValue.Length > 25)
            {
                ((UIElement)sender).Focus();
                txtPersonalKeyError.Text = Properties.strings.String_Key4to15Char;
                txtPersonalKeyError.ToolTip = Properties.strings.String_Key4to15Char;
                txtPersonalKeyError.Visibility = Visibility.Visible;
            }
        }
        #endregion Events

        #region Button Events

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {


            // Dragging the dialog by its body is allowed only for a regular host while the main
            // window is hidden. DragMove throws when the left mouse button is no longer down, and
            // that exception is ignored here.
            if (RemotePCMainUI.GetInstance.IsRegularHost() == true && RemotePCMainUI.GetInstance.IsVisible == false)
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception) { }
            }
        }
        #endregion Button Events

        #region RemovePersonalKey
        /// <summary>
        /// Asks for confirmation first; only a true response passes an empty string to
        /// UpdatePersonalKey and closes the dialog.
        /// </summary>
        private void RemovePersonalKeyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool response = CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name),
                    Properties.strings.String_TeyOutError, RPCMessageBoxOperation.RemovePersonalKey);

                if (response == true)
                {
                    RemotePCMainUI.GetInstance.UpdatePersonalKey("");
                    this.Close();
                }
                // Runs whether or not the removal was confirmed, so the remove button also loses
                // focus when the dialog stays open after a cancel.
                RemotePCMainUI.ClearFocusFromElement(btnRemovePersonalKey);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemovePersonalKeyButton_Click : " + ex.ToString());
            }
        }
        #endregion RemovePersonalKey

        #region Cancel Button
        private void btnCancelPersonalKey_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion Cancel Button
    }
}
