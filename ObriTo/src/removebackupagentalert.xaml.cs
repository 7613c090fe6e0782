/*
 * Confirms and carries out removal of a backup agent from a machine chosen in a group list. The
 * constructor keeps the chosen item and the RemotePCSuit, and the remove handler later uses both.
 * On removal it reads settings from RPCSettings.ini and posts a form-encoded request carrying
 * tokens and machine details. It then signals one of two named system-wide events, depending on
 * whether the target is this machine. For another machine it first writes a JSON message into the
 * ini under the current user's section. Cancel only closes the window.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemoveBackupAgentAlert.xaml
    /// </summary>
    public partial class RemoveBackupAgentAlert : Window
    {
        /// <summary>
        /// Item chosen when the dialog opened; supplies MachineName, Flag6, MachineID and UserTopic
        /// for the request and the message.
        /// </summary>
        GroupListDataModel oldHeldItem;
        /// <summary>
        /// Suite that runs the web request and whose bPopupOpned flag decides whether the upgrade
        /// box may be shown.
        /// </summary>
        RemotePCSuit rpcSuite;
        public RemoveBackupAgentAlert(GroupListDataModel heldItem, RemotePCSuit remoteSuite)
        {
            oldHeldItem = heldItem;
            rpcSuite = remoteSuite;

            // Process-wide setting, applied before the markup loads.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            InitializeComponent();
            this.SourceInitialized += new EventHandler(ObriTo.Common.WindowIconHelper.RemoveIcon);
        }

        // Window events
        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        // Exit button events
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void KeyCancel_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void KeyCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Unlike the other dialog's leave handler, this forces an arrow rather than clearing
            // the override.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        // Remove button events
        private void RemoveAgentButton_MouseEnter(object sender, MouseEventArgs e)
        {
            RemoveAgentButton.Foreground = new SolidColorBrush(Colors.White);
        }

        private void RemoveAgentButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the button's non-hover text colour, undoing the white set on enter.
            RemoveAgentButton.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 100, 94));
        }

        /// <summary>
        /// Removal runs only when AccountStatus is not "S" and the per-user FreeTrailDays value is
        /// not "0". Every other case shows the upgrade prompt instead. Exceptions are logged and
        /// reported, and a failure leaves the dialog open.
        /// </summary>
        private void RemoveAgentButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is app-wide, so each branch below, including the catch, sets it
                // back to Arrow before closing or showing another window.
                Mouse.OverrideCursor = Cursors.Wait;
                IniFile ini = new IniFile("RPCSettings.ini");
                string AccountStatus = string.Empty;
                AccountStatus = ini.Read("AccountStatus", "General Settings");

                string ProductKey = string.Empty;
                // The section name is the Username value from DesktopIconClick, so FreeTrailDays
                // is read per user.
                ProductKey = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                if (AccountStatus != "S" || string.IsNullOrEmpty(AccountStatus))
                {
                    if (ProductKey != "0")
                    {
                        string Tpc;
                        Tpc = ini.Read("Username", "DesktopIconClick");
                        string TP;
                        // Reads the key named by the current username from the AT section.
                        TP = ini.Read(Tpc, "AT");
                        string VAT;
                        VAT = ini.Read("ViewerAT", "AT");
                        string MC = oldHeldItem.MachineName;
                        string CloudMachID = oldHeldItem.Flag6;
                        string postData;
                        // Each name and value is URL-encoded separately and joined as name=value
                        // pairs separated by &, giving
                        // token=…&proxy_topic=…&host_desc=…&cloud_machine_id=….
                        postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(VAT) + "&" +
                                   HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(TP) + "&" +
                                   HttpUtility.UrlEncode("host_desc") + "=" + HttpUtility.UrlEncode(MC) + "&" +
                                   HttpUtility.UrlEncode("cloud_machine_id") + "=" + HttpUtility.UrlEncode(CloudMachID);

                        // If this request throws, the catch runs, so no event is signalled and the
                        // dialog stays open.
                        CallRemoveBackupAgentUrl(postData);
                        // Compares this machine's stored ID, trimmed, with the target's MachineID
                        // to choose the remote case or the self case.
                        if (ini.Read("ID", "General Settings").Trim() != oldHeldItem.MachineID)
                        {
                            // JSON is built by concatenation, with status 0 and an empty
                            // deployment_token and group_name.
                            string reqMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + oldHeldItem.MachineID + "\",\"to_username\":\"" + oldHeldItem.UserTopic + "\",\"message_details\":{\"type\":\"cloud_backup\",\"status\":0,\"deployment_token\":\"\",\"group_name\":\"\"}}";
                            // Stored under key RemoveBackupAgent in the current user's section
                            // before the event is set, so the message is already written when
                            // waiters wake.
                            ini.Write("RemoveBackupAgent", reqMessage.ToString(), ini.Read("Username", "DesktopIconClick"));

                            System.Threading.EventWaitHandle wcfhandle;
                            // Opens or creates a manual-reset event in the Global namespace; after
                            // Set it stays signalled until reset, releasing every process that
                            // waits on that name.
                            wcfhandle = new System.Threading.EventWaitHandle(false,
                            System.Threading.EventResetMode.ManualReset, @"Global\RPCRemoveBackupAgent");
                            wcfhandle.Set();
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Removed Backup Agent for self machine");
                            System.Threading.EventWaitHandle wcfhandle;
                            // Same mechanism as the remote case but a different event name, and no
                            // message is written first.
                            wcfhandle = new System.Threading.EventWaitHandle(false,
                            System.Threading.EventResetMode.ManualReset, @"Global\RPCCloudBackupSelfRemove");
                            wcfhandle.Set();
                        }
                        Mouse.OverrideCursor = Cursors.Arrow;
                        // The dialog closes only after the request and the signal have both
                        // completed without an exception.
                        this.Close();
                    }
                    else
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        // The upgrade box is shown only when the suite's bPopupOpned flag is
                        // false; otherwise the click does nothing visible.
                        if (!rpcSuite.bPopupOpned)
                        {
                            UpgradeBox upBox = new UpgradeBox(rpcSuite);
                            upBox.Owner = this;
                            upBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            // Dims this dialog while the modal upgrade box is shown; ShowDialog
                            // blocks until it closes, and the opacity is then restored.
                            this.Opacity = 0.3;
                            upBox.ShowDialog();
                            upBox.Opacity = 1;
                            this.Opacity = 1;
                        }
                    }
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (!rpcSuite.bPopupOpned)
                    {
                        UpgradeBox upBox = new UpgradeBox(rpcSuite);
                        upBox.Owner = this;
                        upBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        upBox.ShowDialog();
                        upBox.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                RPCSuiteLog.WriteLogFile("Remove Backup Agent failed: " + ex.Message);
                // Owned by this window; the removal dialog stays open so the user can try again.
                MessageBox.Show(this, Properties.strings.String_ErrorOccurredTry);
            }
        }

        private void CallRemoveBackupAgentUrl(string PostData)
        {
            string urlResponse = string.Empty;
            // Sends the form data through the suite's ExecuteURL, which fills urlResponse by
            // reference.
            rpcSuite.ExecuteURL("https://web1.service.example/rpcnew/api/360backup/remove/device", ref urlResponse, PostData);

        }

    }
}
