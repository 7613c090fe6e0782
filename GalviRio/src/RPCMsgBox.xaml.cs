/*
 * Shows a small modal or modeless prompt whose buttons, labels and drag behaviour depend on the
 * RPCMessageBoxOperation passed in. The constructor sets that layout once, and the button handlers
 * later read both the stored type and the flag that says whether the window was opened with
 * ShowDialog. The OK and Cancel handlers report a DialogResult only in dialog mode. OK for
 * DisableNow is the one path that does work before closing: it starts a background thread, and
 * that thread closes the window through the application dispatcher when it finishes.
 */
using GalviRio.Properties;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RPCMsgBox.xaml
    /// </summary>
    public partial class RPCMsgBox : Window
    {
        /// <summary>
        /// When true, the handlers assign DialogResult. WPF throws InvalidOperationException if
        /// DialogResult is set on a window that was not opened with ShowDialog, so the caller must
        /// pass true only for ShowDialog.
        /// </summary>
        bool IsShowDialog;
        /// <summary>
        /// Set once in the constructor; it drives the button layout, what btnOK_Click does, and
        /// whether the window can be dragged.
        /// </summary>
        RPCMessageBoxOperation MessageBoxType;

        public RPCMsgBox(string titleMsg, string displayMsg, bool isShowDialog, RPCMessageBoxOperation operationType)
        {
            try
            {
                // ProcessRenderMode is process-wide, so this switches every WPF window in the
                // process to software rendering, not just this one.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();

                IsShowDialog = isShowDialog;
                MessageBoxType = operationType;

                tbMsgBoxTitle.Text = titleMsg;
                tbMessage.Text = displayMsg;

                // Operation types not listed here keep the buttons exactly as the XAML declares
                // them.
                switch (MessageBoxType)
                {
                    // Single-button variants hide OK and relabel Cancel as OK, making it the
                    // default so Enter triggers it. The label matters: btnCancel_Click compares
                    // Content with strings.String_OK to decide the result.
                    case RPCMessageBoxOperation.WhiteboardError:
                    case RPCMessageBoxOperation.EndsessionConfirmationPopup:
                    case RPCMessageBoxOperation.Filevault:
                    case RPCMessageBoxOperation.CancelledAccount:
                    case RPCMessageBoxOperation.RemoveHostFailed:
                    case RPCMessageBoxOperation.WOLSelectMediator:
                    case RPCMessageBoxOperation.Shortcut:
                    case RPCMessageBoxOperation.LogOutInvalidToken:
                    case RPCMessageBoxOperation.FileTransferError:
                    case RPCMessageBoxOperation.ChatError:
                    case RPCMessageBoxOperation.CannotConnectNotAvailable:
                    case RPCMessageBoxOperation.CannotConnectIdleTimeOut:
                    case RPCMessageBoxOperation.CannotConnectOldSchHost:
                    case RPCMessageBoxOperation.VirtualDisplay2Monitors:
                        btnOK.Visibility = Visibility.Collapsed;
                        btnCancel.Content = strings.String_OK;
                        btnCancel.IsDefault = true;
                        btnCancel.Style = (Style)Application.Current.Resources["PopupWindowOKButtonStyle"];
                        break;

                    // Like the single-button group, but the close button is hidden too and Cancel
                    // keeps its XAML style, leaving one way out.
                    case RPCMessageBoxOperation.PasswordChanged:
                        btnOK.Visibility = Visibility.Collapsed;
                        btnCancel.Content = strings.String_OK;
                        btnClose.Visibility = Visibility.Collapsed;
                        btnCancel.IsDefault = true;
                        break;

                    // Confirmation variants keep both buttons and only give OK an action-specific
                    // label.
                    case RPCMessageBoxOperation.ClearCredentialsOfHost:
                    case RPCMessageBoxOperation.ClearCredentialsOfAllHosts:
                        btnOK.Content = strings.Strings_ClearCred;
                        break;

                    case RPCMessageBoxOperation.DisableNow:
                        btnOK.Content = strings.Disable;
                        break;

                    case RPCMessageBoxOperation.TrayExit:
                        btnOK.Content = strings.String_Exit;
                        break;

                    case RPCMessageBoxOperation.RemovePersonalKey:
                        btnOK.Content = strings.String_Remove;
                        break;

                    case RPCMessageBoxOperation.DesktopShortcutReplace:
                        btnOK.Content = strings.String_Replace;
                        break;
                }

            }
            catch (Exception ex)
            {
                // A failure part-way through construction is logged and swallowed, so the window
                // can still appear with only part of its layout applied.
                Log.WriteLogFile("E @ RPCMsgBox : " + ex.ToString());
            }
        }

        #region Events
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsShowDialog)
                {
                    DialogResult = false;
                }
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBox - btnClose_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Cancel doubles as the single OK button in the relabelled variants.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsShowDialog)
                {
                    // The result comes from the button's current text. For ChatError the Content
                    // was set to String_OK, so a click reports true. A Cancel label reports false,
                    // and any other label leaves DialogResult unassigned before Close.
                    if (btnCancel.Content.ToString() == strings.String_OK)
                    {
                        DialogResult = true;
                    }
                    else if (btnCancel.Content.ToString() == strings.String_Cancel)
                    {
                        DialogResult = false;
                    }
                }
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBox - btnCancel_Click : " + ex.ToString());
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsShowDialog)
                {
                    DialogResult = true;
                }

                // DialogResult has already been assigned above, before the disable work starts.
                if (MessageBoxType == RPCMessageBoxOperation.DisableNow)
                {
                    // The wait cursor stays until something resets Mouse.OverrideCursor; this
                    // handler never resets it.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // The disable work runs off the UI thread so the window stays responsive. The
                    // thread is set to STA before Start, which is the only point where the
                    // apartment can still be chosen. Close happens only when DisableNowOperation
                    // finishes.
                    var tthread = new System.Threading.Thread(() =>
                    {
                        DisableNowOperation();
                    });
                    tthread.SetApartmentState(System.Threading.ApartmentState.STA);
                    tthread.Start();
                }
                else
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBox - btnOK_Click : " + ex.ToString());
            }
        }

        private void RPCMsgBoxWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Dragging is allowed for the three error types, or whenever the main UI reports a
                // regular host. DragMove throws if the left button is no longer pressed, and the
                // catch only logs that.
                if (MessageBoxType == RPCMessageBoxOperation.WhiteboardError ||
                    MessageBoxType == RPCMessageBoxOperation.FileTransferError ||
                    MessageBoxType == RPCMessageBoxOperation.ChatError ||
                    RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RPCMsgBoxWindow_MouseLeftButtonDown : " + ex.ToString());
            }
        }
        #endregion Events

        #region Functions

        /// <summary>
        /// Runs on the background thread started by btnOK_Click.
        /// </summary>
        private void DisableNowOperation()
        {
            try
            {
                Log.WriteLogFile("DisableNow Ok Start");
                RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.DisableNow);
                RemotePCMainUI.GetInstance.ClearCursor();
                Log.WriteLogFile("DisableNow Ok End");
                // The window belongs to the UI thread, so Close has to be marshalled through the
                // dispatcher. The null-conditionals skip the close entirely when there is no
                // current Application or dispatcher.
                System.Windows.Application.Current?.Dispatcher?.Invoke(() => { Close(); });
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ DisableNowOperation : {ex.ToString()}");
            }
        }
        #endregion
    }

}
