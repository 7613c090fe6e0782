/*
 * A WPF user control that gathers a host description, a personal key typed twice and, for
 * enterprise-style accounts, a group, and then registers this machine as a remote host. The
 * constructor fills in the name from the unicode INI file and chooses which panel to show. The
 * enable button validates input on the UI thread, then starts an STA worker that runs
 * ConfigureHost. ConfigureHost calls EnableHost, which either refreshes an existing host token or
 * posts a fresh configure request whose reply ParseConfigureHostResponse stores as INI keys. It
 * then writes settings, restarts the service and returns to the UI thread through the Dispatcher
 * for every control update. State is shared through the INI files, the RemotePCMainUI singleton
 * and the IsEntUser field, which is set once in the constructor and later read from the worker
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using GalviRio.PopUpWindows;

namespace GalviRio
{
    public partial class ConfigureAlwaysON : UserControl, IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) so that later Dispose calls, including the finalizer's, skip the
        /// block.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Negation of ObjUt.User, computed once in the constructor. It decides which panel is
        /// shown, whether a group is read, whether the personal key is cleared before saving,
        /// whether MinimizeTray is written, and where focus goes on load.
        /// </summary>
        private bool IsEntUser;
        /// <summary>
        /// Group names for cmbGroup with DEFAULT forced to the first slot. Each rebuild assigns a
        /// new List instance to ItemsSource, because a plain List raises no change notifications
        /// and editing it in place would not refresh the combo box.
        /// </summary>
        private List<string> GroupsToDisplayList = new List<string>();
        /// <summary>
        /// All setup runs inside one try, so a failure at any step is logged and leaves the control
        /// only partly initialised instead of throwing to the caller.
        /// </summary>
        public ConfigureAlwaysON()
        {
            try
            {
                // ProcessRenderMode is a static, process-wide setting, so this turns off hardware
                // rendering for every window in the process, not just this control.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                // The stored description is trimmed. If it is empty or only whitespace, the
                // machine name is used, so the box is never shown blank on first display.
                string hostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();

                if (string.IsNullOrEmpty(hostName.Trim()))
                {
                    hostName = Environment.MachineName;
                }

                txtComputerName.Text = hostName;

                // Enterprise branch: shows the group picker. Otherwise the new-user check decides
                // whether the non-enterprise panel appears at all.
                IsEntUser = !RemotePCMainUI.GetInstance.ObjUt.User;
                if (IsEntUser)
                {
                    spNonEnt.Visibility = Visibility.Collapsed;
                    spEnt.Visibility = Visibility.Visible;
                    // Example: GroupsList team names ["Sales", DEFAULT, "Ops"] become ["Sales",
                    // "Ops"] after the filter, then [DEFAULT, "Sales", "Ops"] after the insert. A
                    // null GroupsList gives just [DEFAULT]. Only entries equal to DEFAULT are
                    // removed, so DEFAULT appears once; other repeated names stay.
                    GroupsToDisplayList = RemotePCMainUI.GetInstance.GroupsList?.Select(x => x.TeamName).Where(y => y != Properties.strings.DEFAULT).ToList() ?? new List<string>();
                    GroupsToDisplayList.Insert(0, Properties.strings.DEFAULT);
                    cmbGroup.ItemsSource = GroupsToDisplayList;

                    // This machine is matched in CompleteHostList by the "ID" value under "General
                    // Settings". Its GroupInfo is then matched against TeamId to preselect its
                    // current group. If either lookup fails, nothing is selected, and
                    // ConfigureHost later receives a null group name.
                    string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                    var selfMachineRecord = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == machineID);
                    if (selfMachineRecord != null)
                    {
                        var record = RemotePCMainUI.GetInstance.GroupsList?.FirstOrDefault(x => x.TeamId == selfMachineRecord.GroupInfo);
                        if (record != null)
                        {
                            cmbGroup.SelectedItem = record.TeamName;
                        }
                    }
                }
                else
                {
                    // New users see neither panel. Existing non-enterprise users see only the
                    // non-enterprise panel.
                    if (RemotePCMainUI.GetInstance.IsNewUser())
                    {
                        spNonEnt.Visibility = Visibility.Collapsed;
                        spEnt.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        spNonEnt.Visibility = Visibility.Visible;
                        spEnt.Visibility = Visibility.Collapsed;
                    }
                }

                #region Hide back buton for configure with free trial
                // For a regular host the back button is hidden, so the only way out of this screen
                // is to finish configuring. The free-trial grid is shown at the same time.
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    btnConfigureGridBack.Visibility = Visibility.Collapsed;
                    RemotePCMainUI.GetInstance.ShowFreeTrialGrid();
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureAlwaysON : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only flips disposedValue. The disposing flag does not change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~ConfigureAlwaysON()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each edit first clears the error and swaps the real enable button back in. An empty or
        /// whitespace-only name therefore leaves the button enabled with no message, and validation
        /// then only has to turn the error state on.
        /// </summary>
        private void ComputerName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                txtConfigureError.Text = "";
                txtConfigureError.Visibility = Visibility.Collapsed;
                btnEnableNowdisable.Visibility = Visibility.Collapsed;
                btnEnableNow.Visibility = Visibility.Visible;
                #region Validate Computer Name     
                string hostName = txtComputerName.Text.Trim();
                string errorMessage = string.Empty;
                if (string.IsNullOrEmpty(hostName))
                {
                    return;
                }

                // The error text and disabled button are shown only when validation fails and also
                // returns a message. A false result with an empty message leaves the button
                // enabled.
                if (!RemotePCMainUI.GetInstance.ValidateConfigureComputerName(hostName, ref errorMessage))
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        txtComputerName.Focus();
                        txtConfigureError.Visibility = Visibility.Visible;
                        txtConfigureError.Text = errorMessage;
                        // btnEnableNowdisable and btnEnableNow are swapped by visibility rather
                        // than toggling IsEnabled. Every path that shows one collapses the other.
                        btnEnableNowdisable.Visibility = Visibility.Visible;
                        btnEnableNow.Visibility = Visibility.Collapsed;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ComputerName_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the key into pwPersonalKeyShow so the plain-text box holds the same value when
        /// the visibility toggle reveals it. Only the error text is cleared here; the error block's
        /// visibility is left as it was.
        /// </summary>
        private void PersonalKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                txtConfigureError.Text = "";

                pwPersonalKeyShow.Text = pwPersonalKey.Password;
                // The limit applies to the trimmed key. Example: 26 visible characters show the
                // message and 25 do not. Leading and trailing spaces don't count toward the limit.
                if (pwPersonalKey.Password.Trim().Length > 25)
                {
                    pwPersonalKey.Focus();
                    txtConfigureError.Text = GalviRio.Properties.strings.String_Key4to15Char;
                    txtConfigureError.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ PersonalKeyBox_PasswordChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// Puts the caret at the end of whichever of the two key boxes is currently visible. The
        /// visibility switch itself is not done in this handler.
        /// </summary>
        private void BtnTogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (pwPersonalKeyShow.Visibility == Visibility.Visible)
            {
                pwPersonalKeyShow.Focus();
                pwPersonalKeyShow.Select(pwPersonalKeyShow.Text.Length, 0);
            }
            else
            {
                pwPersonalKey.Focus();
                // PasswordBox exposes no public Select, so its non-public Select(start, length) is
                // called by reflection with start equal to the key length and length 0. This
                // places a caret at the end without selecting text, and it depends on that
                // non-public method existing on PasswordBox.
                typeof(PasswordBox).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pwPersonalKey, new object[] { pwPersonalKey.Password.Length, 0 });
            }
        }

        /// <summary>
        /// Keeps the plain-text confirm box in step with the masked one, as the personal key
        /// handler does.
        /// </summary>
        private void ConfirmPersonalKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            pwConfirmPersonalKeyShow.Text = pwConfirmPersonalKey.Password;
        }

        private void BtnToggleConfirmPasswordVisibility_Click(object sender, RoutedEventArgs e)
        {
            if (pwConfirmPersonalKeyShow.Visibility == Visibility.Visible)
            {
                pwConfirmPersonalKeyShow.Focus();
                pwConfirmPersonalKeyShow.Select(pwConfirmPersonalKeyShow.Text.Length, 0);
            }
            else
            {
                pwConfirmPersonalKey.Focus();
                // Same reflection call as the first toggle, applied to the confirm box.
                typeof(PasswordBox).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pwConfirmPersonalKey, new object[] { pwConfirmPersonalKey.Password.Length, 0 });
            }
        }

        private void btnConfigureGridBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns to the main view with no user control displayed.
                RemotePCMainUI.GetInstance.DisplayUserControl(GalviRio.UserControlTypes.NoUserControl, null, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureGridBackButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the UI thread. Network and account-upgrade checks come first and return
        /// silently, leaving the buttons untouched, because those helpers are expected to show
        /// their own windows.
        /// </summary>
        private void btnEnableNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnEnableNow.Focus();

                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                string hostDesc = txtComputerName.Text.Trim();
                // Passwords are taken as typed, without trimming, while the host description is
                // trimmed.
                string personalKey = pwPersonalKey.Password;
                string confirmPersonalKey = pwConfirmPersonalKey.Password;
                string errorString = string.Empty;
                PreConfiguration preConfiguration = PreConfiguration.None;

                string groupName = string.Empty;

                // The disabled button is shown before validation starts. The Refresh calls force
                // both buttons to redraw immediately, so the user sees the change before the work
                // that follows.
                btnEnableNowdisable.Visibility = Visibility.Visible;
                btnEnableNow.Visibility = Visibility.Collapsed;

                CommonMethods.GetInstance.Refresh(btnEnableNowdisable);
                CommonMethods.GetInstance.Refresh(btnEnableNow); //to Avoid the button focus issue

                // ValidateUserCredentials reports which field failed through preConfiguration.
                // Focus then moves to that field, both through the element and through the
                // keyboard, and the enable button is restored so the user can retry.
                if (!RemotePCMainUI.GetInstance.ValidateUserCredentials(hostDesc, IsEntUser, personalKey, confirmPersonalKey, ref errorString, ref preConfiguration))
                {
                    if (!string.IsNullOrEmpty(errorString))
                    {
                        txtConfigureError.Visibility = System.Windows.Visibility.Visible;
                        txtConfigureError.Text = errorString;

                        if (preConfiguration == PreConfiguration.HostDescription)
                        {
                            txtComputerName.Focus();
                            Keyboard.Focus(txtComputerName);
                        }
                        else if (preConfiguration == PreConfiguration.HostKey)
                        {
                            pwPersonalKey.Focus();
                            Keyboard.Focus(pwPersonalKey);
                        }
                        else if (preConfiguration == PreConfiguration.ConfirmHostKey)
                        {
                            pwConfirmPersonalKey.Focus();
                            Keyboard.Focus(pwConfirmPersonalKey);
                        }

                        btnEnableNowdisable.Visibility = Visibility.Collapsed;
                        btnEnableNow.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // The wait cursor is set here on the UI thread. ConfigureHost clears it
                    // through ClearCursor when it finishes, on both the success and the failure
                    // path.
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (IsEntUser)
                    {
                        // The group is read from the combo box on the UI thread before the worker
                        // starts, since the worker cannot touch controls. Non-enterprise users
                        // keep the empty string it was initialised to.
                        groupName = cmbGroup.SelectedItem?.ToString();
                    }
                    // The worker is STA because ConfigureHost and the code it calls may create WPF
                    // objects. Blocking work such as EnableHost's retries stays off the UI thread.
                    var configureHostThread = new Thread(() =>
                    {
                        ConfigureHost(hostDesc, personalKey, groupName);
                    });
                    configureHostThread.SetApartmentState(ApartmentState.STA);
                    configureHostThread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ EnableNowButton_Click : " + ex.ToString());
            }
        }

       
        /// <summary>
        /// Any key pressed while the copy warning is open only closes it, and the key still reaches
        /// the box. Ctrl+C and Ctrl+X are always swallowed; the warning appears only if the box
        /// holds non-blank text. Example: Ctrl+C on an empty box does nothing visible.
        /// </summary>
        private void pwPersonalKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
            }
            else if ((e.Key == Key.C || e.Key == Key.X) && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                if (!string.IsNullOrEmpty(passwordBox.Password.Trim()))
                {
                    CopyErrorPopup.PlacementTarget = passwordBox;
                    CopyErrorPopup.IsOpen = true;
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// A click on the surrounding border also dismisses the copy warning.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CopyErrorPopup.IsOpen)
            {
                CopyErrorPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs on the worker thread. Every control access goes through Dispatcher.Invoke, directly
        /// or through UpdateError. The order on success is: signal the force-restart event, swap
        /// the thread sets, store the personal key, fix the session flag, start the service, start
        /// the post-configure update, save the group, and refresh the UI.
        /// </summary>
        public void ConfigureHost(string machineName, string personalKey, string groupName)
        {
            try
            {
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string tpcAT = ConfigurationIniFile.GetInstance.Read(userName, "AT");
                string vtAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                string login = ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick");
                HostConfigureError errorType = HostConfigureError.None;
                bool isFreshConfigure = false;

                string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");

                var selfMachineRecord = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == machineID);

                // A machine ID missing from CompleteHostList marks this as a first-time configure.
                // The flag is passed on to UpdateValuesAfterConfigure.
                if (selfMachineRecord == null)
                {
                    //If this record is going to configure first time
                    isFreshConfigure = true;
                    Log.WriteLogFile("Configure Host : Fresh Configure - SEA true");
                }
                else
                {
                    Log.WriteLogFile("Configure Host : Configured - SEA false : " + selfMachineRecord.HostName);
                }

                // EnableHost can block for a long time: up to 12 attempts with 5-second sleeps in
                // between, plus each request's own time.
                if (EnableHost(ref machineName, ref errorType))
                {
                    try
                    {
                        // Only the exact string "true" triggers this. The named manual-reset event
                        // is opened or created unsignaled and then Set. The INI flag is written
                        // back to "false" so a later configure does not signal again.
                        string strForceRestart = ConfigurationIniFile.GetInstance.Read("ShowConfigureButtonForcefully", userName);
                        if (strForceRestart == "true")
                        {
                            var setRPCForceRestartEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_FORCE_RESTART_TO_SERVICE);
                            setRPCForceRestartEvent.Set();
                            ConfigurationIniFile.GetInstance.Write("ShowConfigureButtonForcefully", "false", userName);
                            Log.WriteLogFile("####### Set RPCForceServiceRestart event - TAEH " + PredefinedGlobalEvents.GetInstance.EVENT_FORCE_RESTART_TO_SERVICE);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("####### E @ while Setting the event - TAEH [" + ex.ToString() + "]");
                    }

                    ConfigurationIniFile.GetInstance.Write("ShowDefaultGroup", "True", userName);

                    // The non-configured threads are stopped before the configured ones start, so
                    // the two sets don't run side by side.
                    RemotePCMainUI.GetInstance.StopNonConfiguredCaseThreads();
                    RemotePCMainUI.GetInstance.StartConfiguredCaseThreads();

                    // Enterprise and new users have the stored personal key cleared, whatever was
                    // typed.
                    if (IsEntUser || RemotePCMainUI.GetInstance.IsNewUser())
                    {
                        personalKey = string.Empty;
                    }
                    RemotePCMainUI.GetInstance.UpdatePersonalKey(personalKey);

                    // Any InSession value other than "1", including a missing or empty one, is
                    // normalised to "0".
                    if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings") != "1")
                    {
                        ConfigurationIniFile.GetInstance.Write("InSession", "0", "General Settings");
                    }

                    StartRemotePCService();

                    // Started and not joined, so the GroupName write and the UI refresh below may
                    // run before UpdateValuesAfterConfigure completes.
                    var updateValuesAfterConfigureThread = new Thread(() =>
                    {
                        RemotePCMainUI.GetInstance.UpdateValuesAfterConfigure(IsEntUser, isFreshConfigure, machineName, groupName);
                    });
                    updateValuesAfterConfigureThread.SetApartmentState(ApartmentState.STA);
                    updateValuesAfterConfigureThread.Start();

                    // Written for every user type. For non-enterprise users this is the empty
                    // string from the click handler.
                    ConfigurationIniFile.GetInstance.Write("GroupName", groupName, "RegSettings");

                     try
                    {
                        if (!RemotePCMainUI.GetInstance.IsRegularHost())
                        {
                            GalviRio.Listing.Incremental.GetInstance.ShowSelfMachineOnlineQuickly(IsEntUser, groupName);
                        }
                        RemotePCMainUI.GetInstance.ClearCursor();
                        if (IsEntUser)
                        {
                            ConfigurationIniFile.GetInstance.Write("MinimizeTray", "0", "General Settings");
                        }
                        // Invoke is synchronous: the worker waits until the tray and view updates
                        // finish on the UI thread. If there is no current Application or
                        // Dispatcher, the UI step is skipped.
                        System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            RemotePCMainUI.GetInstance.UpdateSystemTrayOptionsAndStatus();
                            RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                            if (RemotePCMainUI.GetInstance.IsRegularHost())
                            {
                                RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(true);
                            }
                            else
                            {
                                RemotePCMainUI.GetInstance.DisplayUserControl(GalviRio.UserControlTypes.NoUserControl, null, true);
                            }
                        });
                    }
                    catch (Exception) { }
                }
                else
                {
                    // Maps the EnableHost error to what the user sees. Invalid app password and
                    // every unrecognised error show the same failed-to-configure text.
                    // UnAuthorized shows no message, but the buttons are still restored below.
                    if (errorType == HostConfigureError.HostDescriptionExists)
                    {
                        UpdateError(GalviRio.Properties.strings.String_ComputerNameExistsTryDiffName);
                    }
                    else if (errorType == HostConfigureError.UnAuthorized)
                    {
                    }
                    else if (errorType == HostConfigureError.CanceledUser)
                    {
                        Log.WriteLogFile("ConfigureHost Account info : Your Account has been cancelled : TAEH");
                        // Account cancellation is handled on its own thread, which CreateThread
                        // stores in CancelledAccountThread through the ref argument.
                        ThreadFunctions.CreateThread(new Action(RemotePCMainUI.GetInstance.HandleAccountCancelNotification), ref RemotePCMainUI.GetInstance.objListOfThreads.CancelledAccountThread);
                    }
                    else if (errorType == HostConfigureError.InvalidAppPassword)
                    {
                        UpdateError(GalviRio.Properties.strings.String_FailedToConfigure);
                    }
                    else
                    {
                        UpdateError(GalviRio.Properties.strings.String_FailedToConfigure);
                    }

                    // The enable button is restored on every failure path so the user can try
                    // again.
                    System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        btnEnableNow.Visibility = Visibility.Visible;
                        btnEnableNowdisable.Visibility = Visibility.Collapsed;
                    });
                }
                RemotePCMainUI.GetInstance.ClearCursor();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureNonEntHost : " + ex.ToString());
            }
        }

        

        /// <summary>
        /// Reads HostAT from the section named by the stored username. With a token, it posts the
        /// machine ID and a JSON device_list that wraps the token under regular.host.token. Without
        /// one, it deletes the HostId and HostPT keys instead.
        /// </summary>
        private void DeactivateExistingHostToken()
        {
            try
            {
                string token = ConfigurationIniFile.GetInstance.Read("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if (!string.IsNullOrEmpty(token))
                {
                    string jsonData = "{" + "\"regular\":{\"host\":{\"token\":\"" + token + "\"}}" + "}";

                    string postData = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(ConfigurationIniFile.GetInstance.Read("ID", "General Settings")) + "&" +
                                          HttpUtility.UrlEncode("device_list") + "=" + HttpUtility.UrlEncode(jsonData) + SetupProductTypeMapping.GetInstance.AppendProductCode();

                    string response = string.Empty;
                    bool status = false;
                    string errorMessage = string.Empty;
                    // The WEBAPI instance is disposed as soon as the post returns, whatever the
                    // outcome.
                    using (WEBAPI webAPIDeactivate = new WEBAPI(30000))
                    {
                        status = webAPIDeactivate.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.DeactivateHostToken), postData, ref response, ref errorMessage, false, RemotePCMainUI.SubscribeBy.Deafult);
                    }

                    if (status)
                    {
                        if (!string.IsNullOrEmpty(response))
                        {
                            DeactivateTokenResult result = JsonConvert.DeserializeObject<DeactivateTokenResult>(response);
                            // HostAT is removed only when the request succeeded and the reply's
                            // msg contains "Success". If msg is null, Contains throws and the
                            // outer catch logs it, leaving the key in place.
                            if (result != null && result.msg.Contains("Success"))
                            {
                                ConfigurationIniFile.GetInstance.DeleteKey("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                                Log.WriteLogFile("existing token deactivated Successfully");
                            }
                        }
                    }

                }
                else
                {
                    ConfigurationIniFile.GetInstance.DeleteKey("HostId", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    ConfigurationIniFile.GetInstance.DeleteKey("HostPT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DEHT [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The reply is two-level JSON. The outer object must have status "OK" and code 200, and
        /// its message field is itself a JSON string parsed into HostConfigureMessage. Each parse
        /// has its own catch, so malformed JSON returns false and leaves errorMsg unchanged.
        /// </summary>
        private bool ParseConfigureHostResponse(string response, ref string errorMsg)
        {
            bool isValid = false;
            try
            {
                HostConfigureJson resData = null;
                HostConfigureMessage msgData = null;
                try
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        resData = JsonConvert.DeserializeObject<HostConfigureJson>(response);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ PCHR - HCJ [" + ex.ToString() + "]");
                }

                // Null-conditional access means a null or unparsable outer object simply skips the
                // inner parse.
                if (resData?.status == "OK" && resData?.code == 200)
                {
                    string message = resData.message;
                    try
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            msgData = JsonConvert.DeserializeObject<HostConfigureMessage>(message);
                        }
                        else
                        {
                            Log.WriteLogFile("HostConfigureJson message is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ PCHR - HCM [" + ex.ToString() + "]");
                    }
                }

                // Example: a message of {"error":1,"message":"Error: A host with this
                // host_description already exists"} returns false with that text in errorMsg,
                // which EnableHost maps to HostDescriptionExists.
                if (msgData != null)
                {
                    if (msgData.error == 0)
                    {
                        string at = msgData.access_token;
                        string ReceiveTopic = msgData.proxy_topic;

                        string usernameAlias = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                        // access_token is stored under both HostAT and HostId in the username's
                        // section. The next EnableHost call finds HostAT and takes the update path
                        // instead of a fresh configure.
                        ConfigurationIniFile.GetInstance.Write("HostAT", at, usernameAlias);
                        ConfigurationIniFile.GetInstance.Write("HostId", at, usernameAlias);
                        ConfigurationIniFile.GetInstance.Write("HostPT", ReceiveTopic, usernameAlias);
                        // The description the server returns is stored four times: as Base64
                        // through ConfigurationIniFile and as unicode text through
                        // ConfigurationIniFileForUnicode, each under both "Host Description" and
                        // "ScriptHostDesc". The constructor reads the unicode "Host Description".
                        ConfigurationIniFile.GetInstance.Write("Host Description", UnicodeConversionUtility.GetInstance.ConvertToBase64(msgData.host_description), "RegSettings");
                        ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", UnicodeConversionUtility.GetInstance.ConvertToBase64(msgData.host_description), "RegSettings");
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", msgData.host_description, "RegSettings");
                        ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", msgData.host_description, "RegSettings");
                        isValid = true;
                    }
                    else
                    {
                        errorMsg = msgData.message;
                        isValid = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ParseRegisterHostResponse : " + ex.ToString());
            }
            return isValid;
        }

        /// <summary>
        /// Builds a form-urlencoded body in which every key and value is URL-encoded separately.
        /// Values missing from the INI files are sent as whatever Read returns for them. The
        /// product code string is appended as given, with no separator added here.
        /// </summary>
        private string GetConfigureHostPostData(string shostDesc)
        {
            string postData = string.Empty;
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            string tpcAT = ConfigurationIniFile.GetInstance.Read(username, "AT");
            string appPassword = ConfigurationIniFile.GetInstance.Read("AppPassword", username);
            string vtAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
            string trustedToken = ConfigurationIniFile.GetInstance.Read("TrustedToken", username);
            string machineId = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
            string productVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            var os_version = Environment.OSVersion.ToString();

            postData = postData + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(vtAT) + "&" +
                                  HttpUtility.UrlEncode("topic_id") + "=" + HttpUtility.UrlEncode(tpcAT) + "&" +
                                  HttpUtility.UrlEncode("app_pwd") + "=" + HttpUtility.UrlEncode(appPassword) + "&" +
                                  HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(machineId) + "&" +
                                  HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(shostDesc, System.Text.Encoding.UTF8) + "&" +
                                  HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode(os_version) + "&" +
                                  HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(productVersion) + "&" +
                                  HttpUtility.UrlEncode("trust_token") + "=" + HttpUtility.UrlEncode(trustedToken) +
                                  SetupProductTypeMapping.GetInstance.AppendProductCode();
            return postData;
        }

        /// <summary>
        /// Safe to call from the worker thread because all control access is marshalled through
        /// Dispatcher.Invoke. Focus returns to the name box only for the name-already-exists
        /// message. Any exception is swallowed.
        /// </summary>
        private void UpdateError(string serror)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                {
                    txtConfigureError.Visibility = System.Windows.Visibility.Visible;
                    txtConfigureError.Text = serror;
                    if (serror == GalviRio.Properties.strings.String_ComputerNameExistsTryDiffName)
                    {
                        txtComputerName.Focus();
                    }
                });
            }
            catch (Exception){}
        }

        /// <summary>
        /// With a stored host token, the existing host is updated. A taken description ends the
        /// call with HostDescriptionExists, and any other failure clears the token and loops into
        /// the fresh-configure path, which cannot return to the update path. An exception returns
        /// false with errorType unchanged.
        /// </summary>
        private bool EnableHost(ref string hostDesc, ref HostConfigureError errorType)
        {
            try
            {
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string hostToken = ConfigurationIniFile.GetInstance.Read("HostAT", userName);

                // One counter is shared by every retryable error kind. Failures 1 to 11 each sleep
                // 5 seconds and retry; the 12th sets errorType and returns false. That is 12
                // requests and 55 seconds of sleeping in the worst case.
                int counter = 0;
                while (true)
                {
                    if (string.IsNullOrEmpty(hostToken))
                    {
                        string postData = GetConfigureHostPostData(hostDesc);
                        string errorMsg = string.Empty;
                        if (ConfigureHostComputer(postData, ref errorMsg))
                        {
                            return true;
                        }
                        else if (errorMsg.Contains("Error: A host with this host_description already exists"))
                        {
                            errorType = HostConfigureError.HostDescriptionExists;
                        }
                        else if (errorMsg.Contains("Error: Invalid combination of username and/or app_password"))
                        {
                            Log.WriteLogFile("EnableHost failed : Invalid combination of username and/or app_password");
                            counter++;
                            if (counter < 12)
                            {
                                Thread.Sleep(5000);
                                continue;
                            }
                            else
                            {
                                errorType = HostConfigureError.InvalidAppPassword;
                            }
                        }
                        else if (errorMsg == GalviRio.Properties.strings.String_canceled_user)
                        {
                            errorType = HostConfigureError.CanceledUser;
                        }
                        else if (errorMsg == "UNAUTHORIZED")
                        {
                            Log.WriteLogFile("EnableHost failed : UNAUTHORIZED");
                            counter++;
                            if (counter < 12)
                            {
                                Thread.Sleep(5000);
                                continue;
                            }
                            else
                            {
                                errorType = HostConfigureError.UnAuthorized;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("EnableHost failed : None");
                            counter++;
                            if (counter < 12)
                            {
                                Thread.Sleep(5000);
                                continue;
                            }
                            else
                            {
                                // After the retries run out, an unrecognised error is reported as
                                // None, which ConfigureHost shows as the generic failure message.
                                errorType = HostConfigureError.None;
                            }
                        }
                        return false;
                    }
                    else
                    {
                        #region Update HOst info
                        UpdateHostScriptInfoError er = UpdateHostScriptInfoError.None;
                        if (RemotePCMainUI.GetInstance.UpdateHostInfoScript(true, hostToken, hostDesc, ref er))
                        {
                            return true;
                        }
                        else
                        {
                            if (er == UpdateHostScriptInfoError.HostDescriptionnotavailable)
                            {
                                errorType = HostConfigureError.HostDescriptionExists;
                                return false;
                            }
                            else
                            {
                                // Clearing the token sends the next pass through the
                                // fresh-configure branch with the same description.
                                hostToken = string.Empty;
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ EnableNonEntHost : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Called only after a successful configure. Remember-me is forced on, and a full RM is
        /// also requested, only when it was "0". Any other value, including a missing one, is left
        /// as is.
        /// </summary>
        private void StartRemotePCService()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings") == "0")
                {
                    ConfigurationIniFile.GetInstance.Write("RememberMe", "1", "General Settings");
                    ConfigurationIniFile.GetInstance.Write("ForceFullRM", "1", "General Settings");
                }

                ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");

                // The ServiceType values map as follows: "1" becomes "3", "2" and "3" stay
                // unchanged, and anything else, including empty, becomes "2". The service restart
                // notice is sent after this value is settled.
                string strServiceType = ConfigurationIniFile.GetInstance.Read("ServiceType", "General Settings").Trim();
                if (strServiceType == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "3", "General Settings");
                }
                else if (strServiceType == "2" || strServiceType == "3")
                {

                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("ServiceType", "2", "General Settings");
                }
                EventsToService.GetInstance.NotifyServiceRestartToService();
                Log.WriteLogFile("+++ SRS setting service startevent 1/2");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ StartRemotePCService : " + ex.ToString());
            }
        }

        /// <summary>
        /// A successful post only means the request completed. The result comes from
        /// ParseConfigureHostResponse. On transport failure, WEBAPI's error text becomes errorMsg,
        /// and EnableHost classifies it to choose between retrying and stopping.
        /// </summary>
        private bool ConfigureHostComputer(string postData, ref string errorMsg)
        {
            bool isValid = false;
            try
            {
                Log.WriteLogFile("Configure Host : ConfigureHostComputerAsFresh");
                bool status = false;
                string response = string.Empty;
                string errorMessage = string.Empty;
                using (WEBAPI webAPIRegister = new WEBAPI(30000))
                {
                    status = webAPIRegister.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.ConfigureHost), postData, ref response, ref errorMessage, true, RemotePCMainUI.SubscribeBy.HostConfigure);
                }

                if (status)
                {
                    Log.WriteLogFile("Configure Host : ConfigureHost Computer Success : " + response);
                    return ParseConfigureHostResponse(response, ref errorMsg);
                }
                else
                {
                    errorMsg = errorMessage;
                    Log.WriteLogFile("Configure Host : ConfigureHost Failed : " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ ConfigureHost : " + ex.ToString());
            }
            return isValid;
        }

        /// <summary>
        /// Rebuilds the group list the same way the constructor does. It does nothing for
        /// non-enterprise users, who have no group picker.
        /// </summary>
        public void RefreshGroupComboBox()
        {
            try
            {
                if (IsEntUser)
                {
                    GroupsToDisplayList = RemotePCMainUI.GetInstance.GroupsList?.Select(x => x.TeamName).Where(y => y != Properties.strings.DEFAULT).ToList() ?? new List<string>();
                    GroupsToDisplayList.Insert(0, Properties.strings.DEFAULT);
                    cmbGroup.ItemsSource = GroupsToDisplayList;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Configure Host : E @ UpdateGroupComboBox : " + ex.ToString());
            }
        }

        /// <summary>
        /// Only non-enterprise users get focus placed in the personal key box on load. Enterprise
        /// users keep WPF's default focus.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsEntUser)
            {
                pwPersonalKey.Focus();
                Keyboard.Focus(pwPersonalKey);
            }
        }
    }
}
