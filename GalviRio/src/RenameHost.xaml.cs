/*
 * Lets the user type a new name for one host entry, validating as they type and again on OK. Input
 * flows from txtHostName into the trimmed NewHostname field, which both validators and the message
 * builders read. A valid OK disables the buttons and runs the rename on a background STA thread.
 * That thread either renames this machine (updates its script info, rewrites service flags in the
 * ini file, then notifies the service) or sends a JSON rename message for another host. Success or
 * failure is marshalled back to the UI thread, which then closes the window or shows the error and
 * re-enables the buttons.
 */
using GalviRio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static GalviRio.ExtensionClass;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RenameHost.xaml
    /// </summary>
    public partial class RenameHost : Window
    {
        /// <summary>
        /// Always holds the trimmed textbox text; it is updated on every text change and again on
        /// OK.
        /// </summary>
        public string NewHostname = string.Empty;

        /// <summary>
        /// The entry being renamed. Its ShowSelfComputer value picks the rename path, and its
        /// MachineID separates itself from other hosts in the duplicate check.
        /// </summary>
        private RemoteHostModel RenameComputerHostItem;

        /// <summary>
        /// Host build number, copied once. GetBroadcastMsgForRenameMachine compares it with 7663 to
        /// decide whether names are Base64-encoded.
        /// </summary>
        private int HostVersion;

        public RenameHost(RemoteHostModel hostItem)
        {
            try
            {
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();

                RenameComputerHostItem = hostItem;
                txtHostName.Text = RenameComputerHostItem.HostName;
                // Puts the caret after the existing name; Window_Loaded then selects the whole
                // text, so typing replaces it.
                txtHostName.CaretIndex = RenameComputerHostItem.HostName.Length;
                HostVersion = RenameComputerHostItem.iHostVersion;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ RenameHost : {ex.ToString()}");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtHostName.Focus();
            txtHostName.SelectAll();
        }

        private void HostName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // Trimming first means leading or trailing spaces neither fail validation nor
                // count toward a duplicate.
                NewHostname = txtHostName.Text.Trim();
                var errorMsg = string.Empty;
                // Live validation only restyles the OK button; it never disables it, so
                // btnHostOK_Click must validate again. For empty text the validator returns false
                // with an empty message, so the button dims but no error line appears.
                if (ValidatehostNameOnTextChanged(ref errorMsg))
                {
                    btnHostOK.Style = (Style)System.Windows.Application.Current.Resources["PopupWindowOKButtonStyle"];
                    txtHostNameError.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnHostOK.Style = (Style)System.Windows.Application.Current.Resources["PopupWindowOKDisableButtonStyle"];                  
                    txtHostNameError.Text = errorMsg;
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        txtHostNameError.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtHostNameError.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ HostName_TextChanged : {ex.ToString()}");
            }
        }

        private void btnHostOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var errorMsg = string.Empty;
                var isFocus = false;
                NewHostname = txtHostName.Text.Trim();

                // Full validation adds the blank-name message and the duplicate check on top of
                // the live rules.
                if (ValidateNewHostName(ref errorMsg, ref isFocus))
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Both buttons stay disabled while the rename runs. ShowErrorMsg re-enables
                    // them on a non-empty error, and success closes the window.
                    btnHostOK.IsEnabled = false;
                    btnHostCancel.IsEnabled = false;

                    // The rename runs off the UI thread. Every UI change it makes afterward goes
                    // through Dispatcher.Invoke inside RenameHostOperation.
                    var tthread = new System.Threading.Thread(() =>
                    {
                        RenameHostOperation();
                    });
                    tthread.SetApartmentState(System.Threading.ApartmentState.STA);
                    tthread.Start();
                }
                else
                {
                    ShowErrorMsg(errorMsg, isFocus);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ HostButtonOK_Click : {ex.ToString()}");
            }
        }

        private void btnHostClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ HostClose_Click : {ex.ToString()}");
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is limited to one exact product-name string with the main UI hidden. Any
            // exception from DragMove, such as the button already being released, is ignored.
            if ((RemotePCMainUI.GetInstance.GetProductName() == "RemotePC Host") && (!RemotePCMainUI.GetInstance.IsVisible))
            {
                try
                {
                    DragMove();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Blank input returns false with errorMsg cleared, so the caller hides the error text. An
        /// exception is logged and also returns false.
        /// </summary>
        private bool ValidatehostNameOnTextChanged(ref string errorMsg)
        {
            try
            {                
                if(!string.IsNullOrEmpty(NewHostname))
                {
                    return RemotePCMainUI.GetInstance.ValidateConfigureComputerName(NewHostname, ref errorMsg);
                }
                else
                {
                    errorMsg = string.Empty;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ ValidatehostNameOnTextChanged : {ex.ToString()}");
            }

            return false;
        }

        /// <summary>
        /// Checks run in this order: a blank name gives String_ComputerNameCannotBlank; a name
        /// rejected by ValidateConfigureComputerName keeps whatever message that call wrote; a
        /// duplicate gives String_ComputerNameExists. Every failure sets isFocus so the textbox
        /// regains focus.
        /// </summary>
        private bool ValidateNewHostName(ref string errorMsg, ref bool isFocus)
        {
            try
            {
                if (string.IsNullOrEmpty(NewHostname))
                {
                    errorMsg = strings.String_ComputerNameCannotBlank;
                    isFocus = true;
                    return false;
                }
                else if (RemotePCMainUI.GetInstance.ValidateConfigureComputerName(NewHostname, ref errorMsg))
                {
                    if (IsCurrentMachineExistsInList())
                    {
                        errorMsg = strings.String_ComputerNameExists;
                        isFocus = true;
                        return false;
                    }

                    UnicodeConversionUtility.GetInstance.IsSpecialCharacter(NewHostname);
                }
                else
                {
                    isFocus = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ ValidateNewHostName : {ex.ToString()}");
            }

            return true;
        }

        /// <summary>
        /// Matches on trimmed, lower-cased names and looks only at the first match; a null host
        /// list yields no match. A different machine with the same name is always a duplicate. The
        /// same machine counts only on an exact match. Example: renaming "Office" to "office" on
        /// its own entry finds itself, "Office" != "office", so the case-only rename is allowed;
        /// submitting "Office" unchanged is rejected.
        /// </summary>
        private bool IsCurrentMachineExistsInList()
        {
            var isExists = false;

            List<RemoteHostModel> modelList = RemotePCMainUI.GetInstance.CompleteHostList;
            RemoteHostModel item = modelList?.FirstOrDefault(x => x.HostName.Trim().ToLower() == NewHostname.Trim().ToLower());

            if (item != null)
            {
                if (item.MachineID == RenameComputerHostItem.MachineID)
                {
                    if (item.HostName == NewHostname.Trim())
                    {
                        isExists = true;
                    }
                }
                else
                {
                    isExists = true;
                }
            }

            return isExists;
        }

        /// <summary>
        /// ShowSelfComputer == 0 takes the local-machine path; any other value sends a rename
        /// message addressed to that host's machine and user.
        /// </summary>
        private void RenameHostOperation()
        {
            try
            {
                var errorMsg = string.Empty; var isSuccess = false;
                if (RenameComputerHostItem.ShowSelfComputer == 0)
                {
                    Log.WriteLogFile($"RenameHost : Self Machine Rename : {RenameComputerHostItem.HostName}");
                    isSuccess = RenameSelfMachine(ref errorMsg);
                }
                else
                {
                    Log.WriteLogFile($"RenameHost : Host Rename : {RenameComputerHostItem.HostName}");
                    isSuccess = SendBroadCastMessageForRename(ref errorMsg);
                }

                // Both outcomes are marshalled to the UI thread because this method runs on the
                // background thread.
                if(isSuccess)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => {
                        CloseShowDialog();
                    });
                }
                else
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(() => {
                        ShowErrorMsg(errorMsg, true);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ RenameHostOperation : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Order matters: UpdateHostInfoScript must succeed before anything else runs. After that
        /// come the broadcast message, the ini-driven service restart and the service notification,
        /// then the email alert, the name update and analytics. The user name read from
        /// DesktopIconClick is itself the key used to read the HostAT value.
        /// </summary>
        private bool RenameSelfMachine(ref string errorMsg)
        {
            try
            {
                var updateHostScriptError = UpdateHostScriptInfoError.None;
                var machineUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var loggedUser = ConfigurationIniFile.GetInstance.Read("HostAT", machineUserName);
                if (RemotePCMainUI.GetInstance.UpdateHostInfoScript(true, loggedUser, NewHostname.Trim(), ref updateHostScriptError))
                {
                    // Built after UpdateHostInfoScript, so the host_name read from the ini file
                    // inside reflects whatever that call stored.
                    var broadcastMsg = GetBroadcastMsgForRenameSelfMachine();
                    RestartServiceAfterRename();
                    EventsToService.GetInstance.NotifyRenameHostUpdateToService(broadcastMsg);

                    var oldHostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                    // Passes the entry's HostName together with the Host Description value
                    // currently in the ini file.
                    CommonMethods.GetInstance.RenameComputerEmailAlert(RenameComputerHostItem.HostName, oldHostName);

                    RemotePCMainUI.GetInstance.UpdateRemotePCHostNameToBriveDor360(false);

                    Log.WriteLogFile($"RenameHost : Self Machine Rename Done : {RenameComputerHostItem.HostName}");
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "1", "Success");
                    return true;
                }
                else
                {
                    // Only HostDescriptionnotavailable maps to the "already exists" message; every
                    // other error gets the generic retry text. Both cases record a failure in
                    // analytics.
                    if (updateHostScriptError == UpdateHostScriptInfoError.HostDescriptionnotavailable)
                    {
                        errorMsg = strings.String_ComputerAlreadyExists;
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "0", errorMsg);
                    }
                    else
                    {
                        errorMsg = strings.String_UnableRenameTry;
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.rename_computer, RenameComputerHostItem, "0", "0", errorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ RenameSelfMachine : {ex.ToString()}");
            }

            return false;
        }

        /// <summary>
        /// Returns false without setting serror when the message is empty, for example when
        /// building it threw.
        /// </summary>
        private bool SendBroadCastMessageForRename(ref string serror)
        {
            try
            {
                var broadcastMsg = GetBroadcastMsgForRenameMachine();
                if(!string.IsNullOrEmpty(broadcastMsg))
                {
                    // The message goes through the service only when the suite websocket is
                    // disabled, this machine is configured, and the target's HostOS is 1.
                    // Otherwise it is sent directly from this process.
                    if ((!RemotePCMainUI.GetInstance.IsEnableSuiteWebsocket) && RemotePCMainUI.GetInstance.IsMachineConfigured() && (RenameComputerHostItem.HostOS == 1))
                    {
                        EventsToService.GetInstance.NotifyRenameHostUpdateToService(broadcastMsg);
                        Log.WriteLogFile($"RenameHost : Host Rename Brodcast Message Sent to Service : {RenameComputerHostItem.HostName}");
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.SendBroadCastMessage(broadcastMsg);
                        Log.WriteLogFile($"RenameHost : Host Rename Brodcast Message Sent from Suite : {RenameComputerHostItem.HostName}");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ SendBroadCastMessageForRename : {ex.ToString()}");
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string if anything throws, which SendBroadCastMessageForRename treats
        /// as failure.
        /// </summary>
        private string GetBroadcastMsgForRenameMachine()
        {
            var broadcastMsg = string.Empty;
            try
            {
                var machineUserName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                var port = ConfigurationIniFile.GetInstance.Read(machineUserName, "AT");
                var flag5 = "0";
                var hostName = RenameComputerHostItem.HostName;
                var newName = NewHostname;
                var viewerIP = ConfigurationIniFile.GetInstance.Read("IP", "General Settings");

                // Only hosts with HostOS 1 and a build below 7663 get converted names. Each name
                // is replaced only when ConvertToBase64 reports it encoded, and flag5 becomes "1"
                // only when the new name was encoded. Example: HostOS 1 with version 7000 takes
                // this branch, while version 7663 sends both names as typed.
                if((RenameComputerHostItem.HostOS == 1) && (HostVersion < 7663))
                {
                    var isHostnameEncoded = false;
                    var isNewNameEncoded = false;
                    var hostBase64Name = ExtensionClass.ConvertToBase64(RenameComputerHostItem.HostName, ref isHostnameEncoded);
                    var newBase64Name = ExtensionClass.ConvertToBase64(NewHostname, ref isNewNameEncoded);
                    
                    if(isHostnameEncoded)
                    {
                        hostName = hostBase64Name;
                    }

                    if(isNewNameEncoded)
                    {
                        newName = newBase64Name;
                        flag5 = "1";
                    }
                }

                // The message is assembled by plain concatenation, so the field values are
                // inserted exactly as held.
                broadcastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + RenameComputerHostItem.MachineID + "\",\"to_username\":\"" + RenameComputerHostItem.UserName + "\",message_details:" +
                            "{\"type\":\"updatename\",\"hostdesc\":\"" + hostName + "\",\"newname\":\"" + newName + "\",\"viewer_pt\":\"" + port + "\",\"viewer_ip\":\"" + viewerIP + "\",\"flag5\":\"" + flag5 + "\"}}";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ GetBroadcastMsgForRenameMachine : {ex.ToString()}");
            }

            return broadcastMsg;
        }

        /// <summary>
        /// Unlike the remote message, this one is serialized with Newtonsoft.Json, and flag5 is
        /// always "0".
        /// </summary>
        private string GetBroadcastMsgForRenameSelfMachine()
        {
            var broadcastMsg = string.Empty;
            try
            {
                var broadcast = new RenameSelfHostBrodcastMsg()
                {
                    message_type = "HOST_DETAILS_UPDATE"
                };

                var hostDetail = new RenameSelfHostDetails() 
                {
                    host_name = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings")
                };
                hostDetail.flag5 = "0";

                broadcast.details = hostDetail;
                broadcastMsg = Newtonsoft.Json.JsonConvert.SerializeObject(broadcast);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ GetBroadcastMsgForRenameSelfMachine : {ex.ToString()}");
            }

            return broadcastMsg;
        }

        /// <summary>
        /// Each run rewrites the ServiceType and ServiceStarted flags, then asks the service to
        /// restart. Trace with Started "1": Type "3" becomes "1", then "3" again; Type "1" becomes
        /// "3"; Type "2" is reset to 0/0, then written back as "2"/"1". Any state with Started
        /// other than "1" ends as Type "2", Started "1".
        /// </summary>
        private void RestartServiceAfterRename()
        {
            try
            {
                // To cover Rename & Install service at sametime, Means later stop old service not both
                #region "Stop Timeout"
                if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "3" && ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "1", "General Settings");
                }
                else if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "2" && ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "0", "General Settings");
                    Log.WriteLogFile("+++ RSAR 0/0 - Removed sleep here");
                    Log.WriteLogFile("@@@@@@ Stopping Service ReStartServiceAfterRename");
                }
                #endregion
                #region "Start Timeout"
                // The stop block above may have just changed ServiceStarted, so it is read again
                // here rather than reused.
                if (ConfigurationIniFile.GetInstance.Read("ServiceStarted", "General Settings") == "1")
                {
                    if (ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim() == "1")
                    {
                        ConfigurationIniFile.GetInstance.Write("ServiceType", "3", "General Settings");
                    }
                    else
                    {
                        ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                        ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                    }
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                }
                #endregion

                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ RSAR setting service startevent 1/2");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ ReStartServiceAfterRename : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Runs on the UI thread via Dispatcher.Invoke; the wait cursor is cleared before the
        /// window closes.
        /// </summary>
        private void CloseShowDialog()
        {
            try
            {
                Mouse.OverrideCursor = null;
                Close();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ CloseShowDialog : {ex.ToString()}");
            }
        }

        /// <summary>
        /// An empty message does nothing: the cursor, the buttons and the error text all stay as
        /// they were.
        /// </summary>
        private void ShowErrorMsg(string errorMsg, bool isFocus)
        {
            try
            {
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    Mouse.OverrideCursor = null;
                    txtHostNameError.Visibility = Visibility.Visible;
                    txtHostNameError.Text = errorMsg;
                    btnHostOK.IsEnabled = true;
                    btnHostCancel.IsEnabled = true;

                    if(isFocus)
                    {
                        txtHostName.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"RenameHost : E @ ShowErrorMsg : {ex.ToString()}");
            }
        }
    }
}
