/*
 * Configures this computer for remote access and keeps the host lists in step with it. The
 * enterprise path runs EntHostEnable, which checks the computer name typed into
 * EnterPrisehostHostDesc, loads the stored access key, records the selected group in the ini
 * settings and then calls AutoEnableRemoteAccess. The non-enterprise path starts from
 * enableRemoteAccess_Click, hops through a worker thread back onto the UI dispatcher and runs
 * EnableRemoteAccess. Both enable methods set IgnoreAutoRefresh and a wait cursor while they work.
 * The two remaining methods change the entry for this machine in the host lists so that it shows
 * as offline.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using ObriTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Validates the name in the order duplicate, encoded length, blank, raw length, emoji,
        /// trimmed length, and returns at the first failure. Such a return skips everything after
        /// the outer try, including the write of DisableConfigurePromptWindow.
        /// </summary>
        private void EntHostEnable()
        {
            bool UpdateSpecialCharacter = false;

            // Any exception from here on is caught by the outer catch, which logs it and puts the
            // Enable Now button back.
            try
            {
                var _currentHostName = EnterPrisehostHostDesc.Text;
                
                // The duplicate check has its own catch, so an error while scanning the lists is
                // logged and validation carries on as if no duplicate was found.
                try
                {
                    // Compares names trimmed and lower-cased against every child of every group in
                    // the cloned list, so "Office-PC " matches "office-pc".
                    if (!string.IsNullOrEmpty(_currentHostName) && ClonedObsColGrpHostListData.ToList().Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                    {
                        var _macID = ini.Read("ID", "General Settings").Trim();
                        // Rejects the name only when no entry pairs it with this machine's own ID.
                        // If the list has "Office-PC" under ID A1 and the ini ID is A1, the user
                        // is re-using their own name and passes. With an ini ID of B2 the name
                        // belongs to another machine and is refused.
                        if (!ClonedObsColGrpHostListData.Any(x => x != null && x.Children.ToList().Any(y => y != null && y?.MachineID?.Trim()?.ToLower() == _macID?.ToLower() && y.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                        {
                            EnterPrisehostHostDesc.Focus();
                            EntConfigErrorMessage.Visibility = Visibility.Visible;
                            EntConfigErrorMessage.Text = Properties.strings.String_ComputerNameExists;
                            return;
                        }
                    }
                }
                catch (Exception ex) { RPCSuiteLog.WriteLogFile($"Error in {MethodBase.GetCurrentMethod().Name},Error : {ex?.Message}"); }

                // Swaps in the disabled button and passes both buttons to Refresh before the long
                // synchronous work that follows on this thread.
                EnableNowDisableButton.Visibility = Visibility.Visible;
                EnableNow.Visibility = Visibility.Hidden;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);

                EntConfigErrorMessage.Visibility = Visibility.Hidden;

                // Only names with special characters get this check, and it measures the
                // URL-encoded form. A space encodes to "+" (one character) and "&" to "%26"
                // (three), so seventeen ampersands make 51 characters and are refused even though
                // the raw name is 17 long.
                if (Utilities.IsSpecialCharacter(EnterPrisehostHostDesc.Text, ref UpdateSpecialCharacter))
                {
                    string _str = HttpUtility.UrlEncode(EnterPrisehostHostDesc.Text);

                    if (_str.Length < 1 || _str.Length > 50)
                    {
                        EntConfigErrorMessage.Visibility = Visibility.Visible;
                        EntConfigErrorMessage.Text = Properties.strings.Strings_ComputerNameLong;
                        return;
                    }
                }

                if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    EntConfigErrorMessage.Text = Properties.strings.String_ComputerNameCannotBlank;
                    return;
                }

                // Counts the raw text, so leading and trailing spaces still count toward the
                // 50-character limit here.
                if (EnterPrisehostHostDesc.Text.Length < 1 || EnterPrisehostHostDesc.Text.Length > 50)
                {
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    EntConfigErrorMessage.Text = Properties.strings.String_ComputerName1to50Char;
                    return;
                }

                if (isEmojiCharacter(EnterPrisehostHostDesc.Text))
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    EntConfigErrorMessage.Text = Properties.strings.Strings_ComputerNameEmojis;
                    return;
                }

                // A name made only of spaces passes the blank check above, because it is not
                // empty, but fails here with a trimmed length of 0. The box is then rewritten with
                // the trimmed text so the user can see the problem.
                if (EnterPrisehostHostDesc.Text.Trim().Length < 1 || EnterPrisehostHostDesc.Text.Trim().Length > 50)
                {
                    EnterPrisehostHostDesc.Focus();
                    EntConfigErrorMessage.Visibility = Visibility.Visible;
                    EntConfigErrorMessage.Text = Properties.strings.String_ComputerName1to50Char;
                    EnterPrisehostHostDesc.Text = EnterPrisehostHostDesc.Text.Trim();
                    return;
                }

                // SelectedGrop must be set by now; if it is null, the outer catch handles the
                // exception and restores the buttons.
                SelectedGroupInfo = SelectedGrop.team_id;
                KeyDescription.Visibility = Visibility.Hidden;

                // The current user name taken from DesktopIconClick serves as a section name or
                // key in several reads and writes below.
                string _username = ini.Read("Username", "DesktopIconClick");
                string eKeyValue = "";
                string _hosthostdesc = "";

                // Validation has already ensured the text is not empty, so the fallbacks
                // (HostDesc.ini, then the Windows machine name) only matter if that guarantee
                // changes.
                if (!string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                {
                    _hosthostdesc = EnterPrisehostHostDesc.Text;
                }
                else
                {
                    IniFileForUnicode ini1 = new IniFileForUnicode("HostDesc.ini");
                    _hosthostdesc = ini1.ReadUnicodeData("Host Description", "RegSettings").Trim();
                }

                // Write takes key, value, section, so the group id is stored under the per-user
                // section.
                ini.Write("group_info", SelectedGroupInfo, _username);

                if (string.IsNullOrEmpty(_hosthostdesc.Trim()))
                {
                    _hosthostdesc = System.Environment.MachineName;
                }

                EnterPrisehostHostDesc.Text = _hosthostdesc;
                // The user's AT token, read from the AT section under the user-name key, is one
                // source for the access key below.
                eKeyValue = ini.Read($"{_username.Trim()}", "AT");

                string _registeredUsername = ini.Read("Username", "RegSettings");

                string _IsDefaultkey = ini.Read("IsDefaultkey", "RegSettings");

                // Machine removed case check
                var chk_machine_removed = true;

                // chk_machine_removed stays true unless a registered user name exists and differs,
                // ignoring case, from the current user.
                if (_registeredUsername != string.Empty && _registeredUsername != "")
                {
                    if (_username.ToLower() != _registeredUsername.ToLower())
                        chk_machine_removed = false;
                }
                else
                    RPCSuiteLog.WriteLogFile("SameUser");

                // If the default-key flag is anything other than "0", or a different user
                // registered the machine, the key is the first four characters of the AT token,
                // falling back to HostPT. Otherwise the stored Access Password is decrypted. A
                // token shorter than four characters makes Substring throw, and the outer catch
                // handles it.
                if (_IsDefaultkey != "0" || !chk_machine_removed)
                {
                    if (!string.IsNullOrEmpty(eKeyValue.Trim()))
                    {
                        eKeyValue = eKeyValue.Substring(0, 4);
                    }
                    else
                    {
                        eKeyValue = ini.Read($"HostPT", $"{_username.Trim()}");

                        if (!string.IsNullOrEmpty(eKeyValue.Trim()))
                        {
                            eKeyValue = eKeyValue.Substring(0, 4);
                        }
                    }
                }
                else
                {
                    eKeyValue = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                }

                // Both password boxes get the same value, so the confirmation always matches the
                // key.
                hostHostKeyConfirm.Password = hostHostKey.Password = eKeyValue;

                #region-------ENTERPRISE KEY-------

                // With team_id "42" this builds
                // {"message_type":"HOST_DETAILS_UPDATE","details":{"group_info":"42"}}. It is
                // stored under the user-name key in the "GroupInfo Broadcast" section.
                string _hostgoupinfojson = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"group_info\":\"" + SelectedGroupInfo.Trim() + "\"}}";
                ini.Write($"{_username}", _hostgoupinfojson, "GroupInfo Broadcast");
                #endregion

                RPCSuiteLog.WriteLogFile("Application EntConfigure start");

                // Does nothing unless the app user is a super admin; see its own guard.
                AutoEnableRemoteAccess();

                RPCSuiteLog.WriteLogFile("Application EntConfigure end");

                UpdateAllowWindowsLogin(false);

                EnableNowDisableButton.Visibility = Visibility.Hidden;
                EnableNow.Visibility = Visibility.Visible;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Exception @ Configure unattend access [{ex.ToString()}]");

                EnableNowDisableButton.Visibility = Visibility.Hidden;
                EnableNow.Visibility = Visibility.Visible;

                Refresh(EnableNow);
                Refresh(EnableNowDisableButton);
            }

            // Reached after success or after a caught exception, but not after a validation
            // return.
            var _usernmme = ini.Read("Username", "DesktopIconClick");
            ini.Write("DisableConfigurePromptWindow", "1", _usernmme);
            IsConfigurePromptGridVisible = false;

            // The prompt grid is hidden here only when the enterprise configure panel is
            // collapsed.
            if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed)
                HideConfigurePromptGrid();
        }

        /// <summary>
        /// Returns at once with no message when the network check fails.
        /// </summary>
        private void enableRemoteAccess_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsNetWorkAvailable())
                    return;

                KeyDescription.Visibility = Visibility.Hidden;

                RPCSuiteLog.WriteLogFile("Application Soho/Team Configure start");

                // The STA thread does nothing itself except block on Dispatcher.Invoke, so
                // EnableRemoteAccess runs on the UI thread after this handler has returned.
                System.Threading.Thread configureaccount = new System.Threading.Thread(ConfigureNonEnterpriseAccounts);
                configureaccount.SetApartmentState(ApartmentState.STA);
                configureaccount.Start();
            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("E @ enableRemoteAccess_Click: " + ex.ToString()); }
        }

        private void ConfigureNonEnterpriseAccounts()
        {
            try
            {
                // When Application.Current or its dispatcher is null, nothing runs and nothing is
                // logged.
                Application.Current?.Dispatcher?.Invoke(() => { EnableRemoteAccess(); });
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile($"Exception @ ConfigureNonEnterpriseAccounts [{ex.ToString()}]");
            }
        }

        /// <summary>
        /// IgnoreAutoRefresh stays true for the whole attempt. Because the catch swallows failures,
        /// the reset at the end runs whenever the try is reached, and finally always restores the
        /// arrow cursor.
        /// </summary>
        private void EnableRemoteAccess()
        {
            IgnoreAutoRefresh = true;
            Mouse.OverrideCursor = Cursors.Wait;

            // The MAC-ID update runs only for the product named "RemotePC", before any credential
            // check.
            if (App.ProductName == "RemotePC")
            {
                RPCSuiteLog.WriteLogFile("EnableRemoteAccess --> UpdateMACIDWithSerialNumber Initiated");
                UpdateMACIDWithSerialNumber(false);
            }

            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = Visibility.Hidden;

            try
            {
                // When the credentials are not valid, TryEnablingHost is not called and no error
                // text is set in this method.
                if (ValidateUserCredentials())
                {
                    RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");
                    TryEnablingHost();
                }
            }
            catch (Exception ex)
            {
                CRAErrorText.Text = Properties.strings.String_UnableConnectRemotePCServerTry;
                RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            IgnoreAutoRefresh = false;
        }

        /// <summary>
        /// The outer guard means only super admins go further; for other users the call changes
        /// nothing, not even the cursor.
        /// </summary>
        private void AutoEnableRemoteAccess()
        {
            if (App.IsSuperAdmin)
            {
                IgnoreAutoRefresh = true;

                CRAErrorText.Text = "";
                CRAErrorText2.Text = "";
                UpgradeAccountBtn.Visibility = Visibility.Hidden;
                Mouse.OverrideCursor = Cursors.Wait;

                var ErrMsg = string.Empty;
                var isAlreadyExists = false;

                try
                {
                    if (App.IsSuperAdmin || App.IsSubAdmin || App.IsSubUser)
                    {

                        // An empty name marks the attempt as isAlreadyExists and skips enabling;
                        // no message is shown by this branch and the method falls through to the
                        // end.
                        if (string.IsNullOrEmpty(EnterPrisehostHostDesc.Text))
                        {
                            ErrMsg = App.IsSuperAdmin ? Properties.strings.String_ComputerNameCannotBlank : Properties.strings.String_ComputerNameCannotBlank;
                            isAlreadyExists = true;
                        }
                        else
                            if (!TryAutoEnablingHost(ref isAlreadyExists))
                        {
                            // A name that the enable call reports as taken shows the
                            // duplicate-name error and returns. The finally block still resets the
                            // cursor, and IgnoreAutoRefresh is cleared just before the return.
                            if (isAlreadyExists)
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                EnterPrisehostHostDesc.Focus();
                                EntConfigErrorMessage.Visibility = Visibility.Visible;
                                EntConfigErrorMessage.Text = Properties.strings.String_ComputerNameExists;
                                IgnoreAutoRefresh = false;

                                return;
                            }
                        }
                        else
                        {
                            try
                            {
                                RPCSuiteLog.WriteLogFile($"Computer enabled successfully");
                                // On success this shows this machine in the list, then writes the
                                // registration machine ID and tokens into the codec settings.
                                ShowSelfMachineQuickly(true);

                                if ("RemotePC" == App.ProductName)
                                {
                                    // The host-role settings and the HostAT token are written only
                                    // for the "RemotePC" product. The performance codec settings
                                    // below are written for every product.
                                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                    RPCSuiteLog.WriteLogFile("Enabled from AutoEnableRemoteAccess");
                                    CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                                    var _hostat_configure = ini.Read($"HostAT", ini.Read("Username", "DesktopIconClick"));
                                    CodecJson.Instance.UpdateJsonSettingRegistrationToken(_hostat_configure);
                                }

                                ini.Read($"HostAT", ini.Read("Username", "DesktopIconClick"));
                                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                                var _viewerat_config = ini.Read($"ViewerAT", "AT");
                                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(_viewerat_config);

                                // Makes the tray option checked and locked and stores MinimizeTray
                                // as "0", so a configured host cannot be hidden from the tray from
                                // this screen.
                                ShowHidechkBox.IsEnabled = false;
                                ShowHidechkBox.IsChecked = true;
                                ini.Write("MinimizeTray", "0", "General Settings");

                                // When no tray icon exists yet, LaunchNotifyIconForTray is
                                // expected to assign notifyIcon. If it does not, ShowNotifyIcon
                                // throws and the surrounding catch only logs it.
                                if (notifyIcon != null)
                                {
                                    notifyIcon.ShowNotifyIcon();
                                }
                                else
                                {
                                    LaunchNotifyIconForTray(this);
                                    notifyIcon.ShowNotifyIcon();
                                }
                            }
                            catch (Exception e) { RPCSuiteLog.WriteLogFile("Exception @ Showing tray while system configuration time. [" + e.ToString() + "]"); }
                        }
                    }
                    else if (AutoValidateUserCredentials(ref isAlreadyExists, ref ErrMsg))
                    {
                        RPCSuiteLog.WriteLogFile("RPCSuite : enableRemoteAccess entered...");

                        isAlreadyExists = false;
                        if (!TryAutoEnablingHost(ref isAlreadyExists))
                        {
                            if (isAlreadyExists)
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;

                                Mouse.OverrideCursor = Cursors.Arrow;
                                EnterPrisehostHostDesc.Focus();
                                EntConfigErrorMessage.Visibility = Visibility.Visible;
                                EntConfigErrorMessage.Text = Properties.strings.String_ComputerNameExists;
                                IgnoreAutoRefresh = false;
                                return;
                            }

                            try
                            {
                                RPCSuiteLog.WriteLogFile($"Computer enabled successfully");

                                if ("RemotePC" == App.ProductName)
                                {
                                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                    RPCSuiteLog.WriteLogFile("Enabled from AutoEnableRemoteAccess");
                                    CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                                    var _hostat_configure = ini.Read($"HostAT", ini.Read("Username", "DesktopIconClick"));
                                    CodecJson.Instance.UpdateJsonSettingRegistrationToken(_hostat_configure);
                                }

                                ini.Read($"HostAT", ini.Read("Username", "DesktopIconClick"));
                                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                                var _viewerat_config = ini.Read($"ViewerAT", "AT");
                                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(_viewerat_config);

                                ShowHidechkBox.IsEnabled = false;
                                ShowHidechkBox.IsChecked = true;
                                ini.Write("MinimizeTray", "0", "General Settings");

                                if (notifyIcon != null)
                                {
                                    notifyIcon.ShowNotifyIcon();
                                }
                                else
                                {
                                    LaunchNotifyIconForTray(this);
                                    notifyIcon.ShowNotifyIcon();
                                }
                            }
                            catch (Exception e) { RPCSuiteLog.WriteLogFile("Exception 1 @ Showing tray while system configuration time. [" + e.ToString() + "]"); }
                        }
                    }
                    else
                    {
                        // Failed credential validation shows the duplicate-name message and
                        // returns; finally still resets the cursor.
                        Mouse.OverrideCursor = Cursors.Arrow;
                        EnterPrisehostHostDesc.Focus();
                        EntConfigErrorMessage.Visibility = Visibility.Visible;
                        EntConfigErrorMessage.Text = Properties.strings.String_ComputerNameExists;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception shows the generic server-connection error instead of the name
                    // error.
                    CRAErrorText.Text = Properties.strings.String_UnableConnectRemotePCServerTry;
                    RPCSuiteLog.WriteLogFile("Exception (ERA) while enabling host " + ex.Message);
                }
                finally
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }

                IgnoreAutoRefresh = false;
            }
        }

        /// <summary>
        /// Make self machine offline quickly
        /// </summary>
        private void MakeSelfMachineOfflineQuickly()
        {
            // Scans every group of the enterprise list for children shown as this computer. When
            // several match, the last one visited wins, because each match overwrites
            // OfflineMachineGroup.
            GroupListDataModel OfflineMachineGroup = null;
            Ent_ObsColGrpHostListData.ToList().ForEach(x =>
            {
                x.Children.ToList().Where(y => y.SelfComputer == Visibility.Visible).ToList().ForEach(z => OfflineMachineGroup = z);
            });

            if (OfflineMachineGroup != null)
            {
                // Resets status, icon, colour and every action button to the offline look, then
                // pushes the change to both lists through UpdateEntAndClonedList.
                OfflineMachineGroup.MachineStatus = 0;
                OfflineMachineGroup.MachineIcon = GetMachineIcon(0, 3);
                OfflineMachineGroup.IsOnline = false;
                OfflineMachineGroup.ShowArrowIcon = Visibility.Collapsed;
                OfflineMachineGroup.HDColour = "#8a8a8a";
                OfflineMachineGroup.ShowConnectButton = Visibility.Collapsed;
                // Collapsing SelfComputer means a second call no longer finds this entry and makes
                // no changes.
                OfflineMachineGroup.SelfComputer = Visibility.Collapsed;
                OfflineMachineGroup.AllowPasswordChange = "0";
                OfflineMachineGroup.ConnectionStatus = "";
                OfflineMachineGroup.ShowSelfKeyButton = Visibility.Collapsed;
                OfflineMachineGroup.Flag7 = "";
                OfflineMachineGroup.ShowEnableBackupButton = OfflineMachineGroup.ShowManageBackupButton = OfflineMachineGroup.ShowBackupActivatingButton = Visibility.Collapsed;
                UpdateEntAndClonedList(OfflineMachineGroup);
            }
        }

        /// <summary>
        /// Makes the selfmachine offline at this period
        /// </summary>
        private void ShowSelfOfflineMachineQuickly()
        {
            // Works from the ID in RPCSettings.ini rather than the SelfComputer flag, and targets
            // the cloned list rather than the enterprise one.
            try
            {
                IniFile ini1 = new IniFile("RPCSettings.ini");
                string MachineID = ini1.Read("ID", "General Settings");

                string plan_desc = string.Empty;
                plan_desc = ini1.Read("plan_desc", $"{ini1.Read("Username", "DesktopIconClick").Trim()}");

                ini1.Read($"{ini1.Read("Username", "DesktopIconClick").Trim()}", "AT");

                ClonedObsColGrpHostListData.ForEach(x =>
                {
                    // MachineID is compared exactly, with no trimming or lower-casing, unlike the
                    // duplicate check in EntHostEnable. Each group marks its own matching children
                    // offline through MakeOffline.
                    x.Children.ToList().Where(y => y.MachineID == MachineID).ToList().ForEach(z => x.MakeOffline(z));
                });

                string GroupName = string.Empty;

                if (!string.IsNullOrEmpty(plan_desc))
                {
                    plan_desc = plan_desc.ToLower();
                }

                // Enterprise plans use the selected team's name. Other plans use the localized "My
                // Computers" for more than one host, "My Computer" for exactly one, and an empty
                // name when the list is empty.
                if (plan_desc == "enterprise")
                {
                    if (SelectedGrop != null)
                    {
                        GroupName = SelectedGrop.team_name;
                    }
                }
                else
                {
                    if (CompleteHostList.Count > 1)
                        GroupName = Properties.strings.String_MyComputers;
                    else if (CompleteHostList.Count == 1)
                        GroupName = Properties.strings.String_MyComputer;
                }

                ClonedObsColGrpHostListData.Where(x => x.CurrentGroupName == GroupName).ToList().ForEach(x =>
                {
                    // Only enterprise groups get their count label rewritten; a group with 3
                    // children shows " (3)".
                    if (plan_desc.ToLower() == "enterprise")
                        x.HostListCount = $" ({x.Children.Count.ToString()})";
                });

                List<GroupListDataModel> GroupsExpestataed = new List<GroupListDataModel>();

                // Expanded groups are recorded before the re-query so their state can be restored
                // after it.
                GroupsExpestataed = Ent_ObsColGrpHostListData.ToList().Where(x => x.IsExpanded).ToList();

                QueryGroupsAndMachinces(false, false, false);

                GroupsExpestataed.ForEach(x =>
                {
                    // Groups are matched by CurrentGroupName rather than by reference, so
                    // expansion is restored even if the query replaced the group objects.
                    Ent_ObsColGrpHostListData.ToList().Where(a => a.CurrentGroupName == x.CurrentGroupName).ToList().ForEach(y =>
                    {
                        y.IsExpanded = true;
                    });
                });
            }
            catch (Exception) { RPCSuiteLog.WriteLogFile("E @ ShowSelfOfflineMachineQuickly"); }
        }
    }
}
