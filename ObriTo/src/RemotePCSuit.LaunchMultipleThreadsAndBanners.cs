/*
 * Drives the main window's startup state from RPCSettings.ini. The "ServiceType" key ("2" or "3")
 * and the "ServiceStarted" key ("1") together decide whether the machine counts as a started host.
 * That decision picks the tray icon state, the banner grids, the codec JSON settings and which
 * listener threads are launched. UI changes go onto the WPF dispatcher through synchronous Invoke
 * calls, so a caller on a worker thread blocks until the UI work finishes. Listener threads live
 * in instance fields, and each relaunch replaces the thread held in its field. Codec settings go
 * to the CodecJson and PerformanceCodecJson singletons, and CodecJson is written only for the
 * "RemotePC" product.
 */
namespace ObriTo
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Xml.Linq;

    public partial class RemotePCSuit : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Remove WhiteboardErrorPopup from dictionary and close it in main thread
        /// </summary>
        /// <param name="sHostDesc"></param>
        private void CloseWhiteBoardErrorPopup(string sHostDesc)
        {
            // The outer try covers the dictionary lookup on the calling thread. Exceptions thrown
            // inside the dispatched delegate are caught and logged separately under the "1" tag.
            try
            {
                // The key check runs on the calling thread before dispatching, and an absent key
                // dispatches nothing. If Application.Current is null, the ?. skips the close
                // entirely and the entry stays in the dictionary.
                if (this.WhiteBoardErrorPopupDic.ContainsKey(sHostDesc))
                {
                    Application.Current?.Dispatcher.Invoke((new System.Action(() =>
                    {
                        try
                        {
                            // Close runs before Remove, so if Close throws, the entry stays in the
                            // dictionary and the exception is logged. If the key disappeared
                            // between the check and this delegate, the indexer throws and that
                            // exception is logged the same way.
                            this.WhiteBoardErrorPopupDic[sHostDesc].Close();
                            this.WhiteBoardErrorPopupDic.Remove(sHostDesc);
                        }
                        catch (Exception exp)
                        {
                            RPCSuiteLog.WriteLogFile("E @ CloseWhiteBoardErrorPopup 1 : " + exp.ToString());
                        }
                    })));
                }
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("E @ CloseWhiteBoardErrorPopup : " + exp.ToString());
            }
        }

        private void HeadersTrim()
        {
        }

        private void UILoadPostGetGroups2()
        {
            // Runs synchronously on the window's dispatcher. Nothing changes unless at least one
            // of the two configure-remote-access panels is collapsed.
            this.Dispatcher.Invoke(delegate
            {
                if (EnterPriseConfigureRemoteAccess.Visibility == Visibility.Collapsed || ConfigureRemoteAccess.Visibility == Visibility.Collapsed)
                {
                    // A visible configure prompt takes priority: ShowConfigurePromptGrid is
                    // called, and the return leaves only the delegate, so none of the group grids
                    // below are touched.
                    if (ConfigurePromptGrid.Visibility == Visibility.Visible)
                    {
                        ShowConfigurePromptGrid();
                        return;
                    }
                    else
                    {
                        GroupGrid.Visibility = Visibility.Visible;
                        UpperGrid.Visibility = Visibility.Visible;

                        // Hidden rather than Collapsed keeps ListGrid's layout space reserved
                        // while it is invisible.
                        ListGrid.Visibility = Visibility.Hidden;

                        // GetComputerLoadingVisibility chooses between the loading grid and the
                        // logged-in grid with its down-arrow animation. Only the chosen grid is
                        // made visible; the other keeps whatever visibility it already had.
                        if (GetComputerLoadingVisibility())
                        {
                            ComputersLoadGrid.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LoggedInGrid.Visibility = Visibility.Visible;
                            ShowDownArrowAnimation();
                        }
                        GroupHostListView.Visibility = Visibility.Visible;

                        RPCSuiteLog.WriteLogFile("^^^LoggedInGrid collapsed");
                    }
                }
            });
        }

        private void UpdateTrayIcon()
        {
            // Runs on the dispatcher. It resets the selected list caption and calls
            // CompleteListCheck before the tray icon is touched, and both steps happen even when
            // notifyIcon is null.
            this.Dispatcher.Invoke(delegate
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                SelectedListName.Text = Properties.strings.String_AlwaysOnRemote;
                this.CompleteListCheck();
                if (notifyIcon != null)
                {
                    // State 2 is set for a host-type service ("2" or "3") that has started with
                    // InSession "1". State 1 is set when the service has started but InSession is
                    // anything else, and state 0 covers everything else. For example, ServiceType
                    // " 3 " trims to "3", and with ServiceStarted "1" and InSession "0" the result
                    // is state 1. InSession is compared untrimmed, so " 1" counts as not in
                    // session.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                            if (ini.Read("InSession", "General Settings") == "1")
                                notifyIcon.UpdateNotifyIcon(2);
                            else
                                notifyIcon.UpdateNotifyIcon(1);
                            // Leaves the delegate so the fallback state 0 below does not overwrite
                            // state 1 or 2.
                            return;
                        }
                    }
                    notifyIcon.UpdateNotifyIcon(0);
                }
            });
        }

        private void UAWL()
        {
            // Uses Application.Current's dispatcher rather than the window's, and blocks until
            // UpdateAllowWindowsLogin(true) returns.
            Application.Current.Dispatcher.Invoke(delegate
            {
                this.UpdateAllowWindowsLogin(true);
            });
        }

        private void LaunchMultipleVariousThreads()
        {
            // The condition is the negation of "host-type service and started". The block
            // therefore runs for non-host service types and for host setups whose service has not
            // started. For example, ServiceType "3" with ServiceStarted "0" enters the block,
            // while ServiceType "2" with ServiceStarted "1" skips it.
            if ((!(ini.Read("ServiceType", "General Settings").Trim() == "2") &&
                 !(ini.Read("ServiceType", "General Settings").Trim() == "3")) ||
                !(ini.Read("ServiceStarted", "General Settings").Trim() == "1"))
            {
                // Every listener follows the same pattern: abort a still-alive thread held in the
                // field, then replace the field with a new STA thread and start it. The field is
                // reassigned without waiting, because Thread.Abort only requests termination of
                // the old thread.
                if (AccessTokenCheckThread != null && AccessTokenCheckThread.IsAlive)
                    AccessTokenCheckThread.Abort();

                AccessTokenCheckThread = new Thread(new ThreadStart(CheckIfATValidThread));
                AccessTokenCheckThread.SetApartmentState(ApartmentState.STA);
                AccessTokenCheckThread.Start();

                if (SuitePingThread != null && SuitePingThread.IsAlive)
                    SuitePingThread.Abort();
                this.SuitePingThread = new Thread(new ThreadStart(this.StartPingForProxies));
                this.SuitePingThread.SetApartmentState(ApartmentState.STA);
                this.SuitePingThread.Start();

                if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                    RemoveHostReceiveEventthread.Abort();
                this.RemoveHostReceiveEventthread = new Thread(new ThreadStart(this.RemoveHostReceiveEvent));
                this.RemoveHostReceiveEventthread.SetApartmentState(ApartmentState.STA);
                this.RemoveHostReceiveEventthread.Start();

                // Only super admins get the personal key change listener.
                if (App.IsSuperAdmin)
                {
                    if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        ChangePersonalKeyEventThread.Abort();
                    this.ChangePersonalKeyEventThread = new Thread(new ThreadStart(this.WaitForPersonalKeyChangeEvent));
                    this.ChangePersonalKeyEventThread.SetApartmentState(ApartmentState.STA);
                    this.ChangePersonalKeyEventThread.Start();
                }

                if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                    EndSessionReceiveEventthread.Abort();
                this.EndSessionReceiveEventthread = new Thread(new ThreadStart(this.EndSessionReceiveEvent));
                this.EndSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                this.EndSessionReceiveEventthread.Start();

                if (EndInstantSessionReceiveEventthread != null && EndInstantSessionReceiveEventthread.IsAlive)
                    EndInstantSessionReceiveEventthread.Abort();
                this.EndInstantSessionReceiveEventthread = new Thread(new ThreadStart(this.EndInstantSessionReceiveEvent));
                this.EndInstantSessionReceiveEventthread.SetApartmentState(ApartmentState.STA);
                this.EndInstantSessionReceiveEventthread.Start();

                if (this.RenameReceiveEventthread != null && this.RenameReceiveEventthread.IsAlive)
                    this.RenameReceiveEventthread.Abort();
                this.RenameReceiveEventthread = new Thread(new ThreadStart(this.RenameHostReceiveEvent));
                this.RenameReceiveEventthread.SetApartmentState(ApartmentState.STA);
                this.RenameReceiveEventthread.Start();

                // The three group broadcast listeners (delete, add and rename) start for every
                // role except App.IsUser.
                if (!App.IsUser)
                {
                    if (this.DeleteGroupEventThread != null && this.DeleteGroupEventThread.IsAlive)
                        this.DeleteGroupEventThread.Abort();
                    this.DeleteGroupEventThread = new Thread(new ThreadStart(this.DeleteGroupBroadcastEvent));
                    this.DeleteGroupEventThread.SetApartmentState(ApartmentState.STA);
                    this.DeleteGroupEventThread.Start();

                    if (this.AddGroupEventThread != null && this.AddGroupEventThread.IsAlive)
                        this.AddGroupEventThread.Abort();
                    this.AddGroupEventThread = new Thread(new ThreadStart(this.AddGroupBroadcastEvent));
                    this.AddGroupEventThread.SetApartmentState(ApartmentState.STA);
                    this.AddGroupEventThread.Start();

                    if (this.RenameGroupEventThread != null && this.RenameGroupEventThread.IsAlive)
                        this.RenameGroupEventThread.Abort();
                    this.RenameGroupEventThread = new Thread(new ThreadStart(this.RenameGroupBroadcastEvent));
                    this.RenameGroupEventThread.SetApartmentState(ApartmentState.STA);
                    this.RenameGroupEventThread.Start();
                }

                if (SendMessageToHostEventthread != null && SendMessageToHostEventthread.IsAlive)
                    SendMessageToHostEventthread.Abort();
                this.SendMessageToHostEventthread = new Thread(new ThreadStart(this.SendMessageToHostEvent));
                this.SendMessageToHostEventthread.SetApartmentState(ApartmentState.STA);
                this.SendMessageToHostEventthread.Start();

                if (CommentsEventThread != null && CommentsEventThread.IsAlive)
                    CommentsEventThread.Abort();
                this.CommentsEventThread = new Thread(new ThreadStart(this.WaitForCommentEvent));
                this.CommentsEventThread.SetApartmentState(ApartmentState.STA);
                this.CommentsEventThread.Start();
            }

            // From here on the listeners start regardless of service state or role, including on a
            // started host.
            if (this.RenameEmailEventthread != null && this.RenameEmailEventthread.IsAlive)
                this.RenameEmailEventthread.Abort();
            this.RenameEmailEventthread = new Thread(new ThreadStart(this.RenameMailEvent));
            this.RenameEmailEventthread.SetApartmentState(ApartmentState.STA);
            this.RenameEmailEventthread.Start();

            if (this.RemoveEmailEventthread != null && this.RemoveEmailEventthread.IsAlive)
                this.RemoveEmailEventthread.Abort();
            this.RemoveEmailEventthread = new Thread(new ThreadStart(this.RemoveMailEvent));
            this.RemoveEmailEventthread.SetApartmentState(ApartmentState.STA);
            this.RemoveEmailEventthread.Start();

            if (this.RemoveHostFromViewerEventthread != null && this.RemoveHostFromViewerEventthread.IsAlive)
                this.RemoveHostFromViewerEventthread.Abort();
            this.RemoveHostFromViewerEventthread = new Thread(new ThreadStart(this.MachineRemovedFromViewerReceiveEvent));
            this.RemoveHostFromViewerEventthread.SetApartmentState(ApartmentState.STA);
            this.RemoveHostFromViewerEventthread.Start();

            if (this.RemoveBackupAgentEventthread != null && this.RemoveBackupAgentEventthread.IsAlive)
                this.RemoveBackupAgentEventthread.Abort();
            this.RemoveBackupAgentEventthread = new Thread(new ThreadStart(this.RemoveBackupAgentReceiveEvent));
            this.RemoveBackupAgentEventthread.SetApartmentState(ApartmentState.STA);
            this.RemoveBackupAgentEventthread.Start();

            // Only the account status listener is wrapped, so an exception while creating or
            // starting it is logged instead of propagating. An exception from any earlier thread
            // start leaves the method before the later threads are started.
            try
            {
                if (AccountStatusChangeEventThread != null && AccountStatusChangeEventThread.IsAlive)
                    AccountStatusChangeEventThread.Abort();
                this.AccountStatusChangeEventThread = new Thread(new ThreadStart(this.WaitForAccountStatusChangeEvent));
                this.AccountStatusChangeEventThread.SetApartmentState(ApartmentState.STA);
                this.AccountStatusChangeEventThread.Start();
            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("exception while AutoLogin - AccountStatusChangeEventThread [" + exp.ToString() + "]");
            }
        }

        private void ToastPopupThread()
        {
            // Opens its own IniFile instance. No toasts are built unless ChangeList has entries
            // and Notify is exactly "1".
            IniFile ini = new IniFile("RPCSettings.ini");
            if (ChangeList.Count > 0)
            {
                if ((ini.Read("Notify", "General Settings")) == "1")
                {
                    // The queue is cleared first so that messages left over from an earlier call
                    // are not shown again.
                    ChangeListQueue.Clear();
                    int i = 0;
                    foreach (KeyValuePair<string, string> pair in ChangeList)
                    {
                        // The counter is incremented before the check, so the third pair triggers
                        // the break. At most two entries, taken in ChangeList's enumeration order,
                        // become messages.
                        i++;
                        if (i > 2)
                            break;
                        string dummyUser = string.Empty;
                        string realUser = string.Empty;
                        realUser = pair.Key;
                        // Keys longer than 10 characters are cut to their first 9 characters plus
                        // "...". For example, "abcdefghijk" (11 characters) becomes
                        // "abcdefghi...", while a 10-character key is kept whole.
                        if (pair.Key.Length > 10)
                        {
                            dummyUser = realUser.Substring(0, 9) + "...";
                        }
                        else
                        {
                            dummyUser = realUser;
                        }
                        string message = dummyUser + Properties.strings.Strings_Is + pair.Value;
                        ChangeListQueue.Enqueue(message);
                    }

                    while (ChangeListQueue.Count > 0)
                    {
                        string msg = ChangeListQueue.Dequeue();
                        // Each message gets its own thread, which synchronously invokes
                        // DisplayFeedbackResult on the dispatcher. Because msg is declared inside
                        // the loop, each lambda captures its own message rather than the last one
                        // dequeued.
                        var Popup = new Thread(() =>
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                            {
                                this.DisplayFeedbackResult(msg, false, "");
                            }));
                        });
                        Popup.Start();
                    }
                }
            }
        }

        private void CodecViewerAndCodecHostUpdate()
        {
            IniFile ini = new IniFile("RPCSettings.ini");

            #region codecViewer
            // Personal key settings are written only for the "RemotePC" product, and only when
            // EntepriseUser is "0" and the service has started.
            if ("RemotePC" == App.ProductName)
            {
                var strInstallerType = ini.Read("EntepriseUser", "RPCEnterprise");
                var strServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();
                if (strInstallerType == "0" && strServiceStarted == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);

                    // The stored Access Password is decrypted first. When isPKUnicode is "1" the
                    // decrypted text also goes through ConvertFromBase64; otherwise it is used as
                    // the key directly.
                    var personalKeyDecrypt = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                    var DecryptedKey = string.Empty;
                    if (ini.Read("isPKUnicode", "RegSettings") == "1")
                    {
                        DecryptedKey = Utilities.ConvertFromBase64(personalKeyDecrypt, "0");
                    }
                    else
                    {
                        DecryptedKey = personalKeyDecrypt;
                    }
                    CodecJson.Instance.UpdateJsonSettingPersonalKey(DecryptedKey);
                }
            }
            #endregion

            #region HostCodec
            var InKeyConn = ini.Read("Inactivity", "General Settings");
            // An empty Inactivity value leaves the inactivity timeout unchanged.
            if (InKeyConn != "")
            {
                // "1440" maps to 0, and any other value is parsed as an integer, so "30" sets 30.
                // A non-numeric value makes int.Parse throw a FormatException, which this method
                // does not catch, so it reaches the caller.
                if (InKeyConn == "1440")
                {
                    PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(0);
                }
                else
                {
                    PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(int.Parse(InKeyConn));
                }
            }
            #endregion

        }
        private void ShowDownBanners()
        {
            // Runs synchronously on the dispatcher and sets banner visibility in two stages: first
            // by role and service state, then by the account status override.
            this.Dispatcher.Invoke(new Action(delegate
            {
                bool serviceAlreadyStarted = false;
                // Users and super admins get the configure or free-trial banners. Any other role
                // has both the configure and sign-up banners collapsed and the host list margin
                // reset to zero.
                if (App.IsUser || App.IsSuperAdmin)
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        IniFile ini = new IniFile("RPCSettings.ini");
                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")//OnlyHost,FullService
                        {
                            // A started host-type service hides both banners and sets
                            // serviceAlreadyStarted, which skips the configure-grid logic below.
                            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                //OH OR FS and service is already started
                                ConfigureNowGrid.Visibility = Visibility.Collapsed;

                                SignUpNowGrid.Visibility = Visibility.Collapsed;

                                serviceAlreadyStarted = true;
                            }
                        }
                        if (!serviceAlreadyStarted && ConfigurePromptGrid.Visibility == Visibility.Collapsed)
                        {
                            // When Login under DesktopIconClick is "true", a still-alive
                            // AutoRefreshThread is aborted. ConfigureNowGrid is then shown only if
                            // the NotNow key, in the section named by the stored Username, is "1".
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                                    AutoRefreshThread.Abort();

                                if (ini.Read("NotNow", ini.Read("Username", "DesktopIconClick")) == "1")
                                    ConfigureNowGrid.Visibility = Visibility.Visible;
                            }

                            RPCSuiteLog.WriteLogFile("Showing configure grid @SDB");
                        }
                    }
                    else
                    {
                        // Products other than "RemotePC" swap the configure banner for the
                        // free-trial-without-configure grid.
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                        this.ShowFreeTrialWithoutConfigureGrid();
                        RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid13");
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                    GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                }
                IniFile ini1 = new IniFile("RPCSettings.ini");
                string accountStatus = ini1.Read("AccountStatus", "General Settings");
                string userName = ini1.Read("Username", "DesktopIconClick");
                // AccountStatus "S" overrides the branches above. UpgradeGrid is shown, and the
                // free-trial and configure grids are collapsed at the end of this block, whatever
                // was set earlier.
                if (accountStatus == "S")
                {
                    UpgradeGrid.Visibility = Visibility.Visible;
                    accountStatus = ini1.Read("AccountStatus", "General Settings");
                    // ecomflag is read from the section named by the stored Username. "Y" gives
                    // the reactivate text, and "S" gives the third message and hides the button.
                    // "FT", "N" or an empty value gives the second message with an Upgrade Now
                    // button. Any other value leaves UpgradeMsg and Upgrade unchanged, but
                    // UpgradeGrid is still shown.
                    string ecomflag = ini1.Read("ecomflag", userName);
                    if (ecomflag == "Y" && accountStatus == "S")
                    {
                        UpgradeMsg.Text = Properties.strings.String_YourAccountHasBeenSuspendedMessage1;
                        Upgrade.Content = Properties.strings.String_Reactivate;
                    }
                    else if (ecomflag == "FT" || ecomflag == "S" || string.IsNullOrEmpty(ecomflag) || ecomflag == "N")
                    {
                        if (accountStatus == "S")
                        {
                            if (ecomflag == "S" && accountStatus == "S")
                            {
                                UpgradeMsg.Text = Properties.strings.String_YourAccountHasBeenSuspendedMessage3;
                                Upgrade.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                UpgradeMsg.Text = Properties.strings.String_YourAccountHasBeenSuspendedMessage2;
                                Upgrade.Visibility = Visibility.Visible;
                                Upgrade.Content = Properties.strings.String_UpgradeNow;
                            }
                        }
                    }
                    FreeTrialWithoutConfigureGrid.Visibility = Visibility.Collapsed;
                    FreeTrialGrid.Visibility = Visibility.Collapsed;
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }));

        }

        private void UpdateCodecJsonValues()
        {

            // The grid changes run synchronously on the dispatcher. The codec updates after this
            // call run on the calling thread once the UI work has finished.
            this.Dispatcher.Invoke(delegate
            {
                // DeepIntegration "1" or "2" shows the deep one-time connect grid; any other value
                // collapses it. AlwaysOnRPCGrid spans two columns in both branches.
                if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                {
                    ConnectOneTimeRPCGridDeep.Visibility = Visibility.Visible;
                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                }
                else
                {
                    ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                }
            });

            // Registration is marked valid here unconditionally and independently of the host
            // check below. CodecJson is updated only for "RemotePC", while PerformanceCodecJson is
            // always updated.
            if ("RemotePC" == App.ProductName)
            {
                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
            }
            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);

            try
            {
                // Reads go through the shared ini field rather than a new IniFile. Only a started
                // host-type service is marked as a configured host. Any exception from these reads
                // or updates is logged instead of propagating.
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")//OnlyHost,FullService
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid at from AutoLogin");
                        }
                        PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AutoLogin case [" + ex.ToString() + "]");
            }
        }
    }
}
