/*
 * Handles what the main window does around sign-in. Closing the window hides it instead of ending
 * the app, and a successful login normalizes settings, refreshes the UI through the dispatcher and
 * starts many worker threads. Most shared state lives in the ConfigurationIniFile singleton, read
 * as Read(key, section) and written as Write(key, value, section); per-user sections are named by
 * the user name stored under DESKTOP_ICON_CLICK. LoginSuccess must run PopulateUserTypeFromInI and
 * UpdateIniPostLogin before it reads ObjUt flags or starts threads, and each thread gets a slot in
 * objListOfThreads. Several threads block on named system events, and one replays desktop
 * shortcuts clicked before login, then deletes their files.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using GalviRio.Properties;
using Ookii.Dialogs.Wpf;
using System;
using ObriTo.Common;
using GalviRio.CommonClasses;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using System.Runtime.InteropServices;
using MessageBox = System.Windows.MessageBox;
using Combobox = System.Windows.Controls.ComboBox;
using System.Security.Cryptography;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Cancels the close and hides the window, so the window object survives and can be shown
        /// again. Each step is wrapped so that a failure is logged, but e.Cancel is set only at the
        /// very end. An exception raised before that point therefore skips the cancel, and the
        /// close goes ahead.
        /// </summary>
        private void MainUI_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Log.WriteLogFile("MainUI Closing");
                try
                {
                    // When _isUserClose is false, Shutdown is requested, but the handler does not
                    // stop there: the sleep check, hiding and cancelling below still run.
                    if (!_isUserClose)
                    {
                        Log.WriteLogFile("Application close triggered unintentionally, hence closing the application");
                        Application.Current.Shutdown();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ quitting application for system shutdown popup case [" + ex.ToString() + "]");
                }

                // The sleep-setting prompt is offered only on a configured machine, and it is
                // shown from inside the closing handler, before the window is hidden.
                if (IsMachineConfigured())
                {
                    Log.WriteLogFile("Since Machine is configured, checking for sleep settings");
                    CheckSleepSetting();
                }

                // Visibility must be read before the next line sets it to Hidden; with the two
                // lines swapped, this check would never pass and UIOpenedState would never be
                // written. This handler only ever writes "1" here.
                if (this.Visibility == Visibility.Visible)
                {
                    ConfigurationIniFile.GetInstance.Write("UIOpenedState", "1", Constants.Section.GENERAL_SETTINGS);
                }

                this.Visibility = Visibility.Hidden;

                try
                {
                    // Messages are cleared only when the dynamic content host exists and currently
                    // holds a UserLogin control; any other content, or no content, is left alone.
                    if (GetInstance.LoadDynamicUserControl != null && GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        UserLogin ulogin = GetInstance.LoadDynamicUserControl.Content as UserLogin;
                        if (ulogin != null)
                        {
                            ulogin?.ClearMessages();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Login Clear Messages UserControl [" + ex.ToString() + "]");
                }

                // Both conditions must hold: the DESKTOP_ICON_CLICK login marker is the string
                // "true", and the remember-me flag is anything other than "1", including empty.
                // Only then is the tray's remember-me item unticked, and only if the tray icon
                // object exists.
                if (ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.LOGIN, Constants.ConfigIni.DESKTOP_ICON_CLICK) == "true"
                && ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.REMEMBER_ME, Constants.Section.GENERAL_SETTINGS) != "1")
                {
                    if (TrayNotifyIconObj != null)
                    {
                        TrayNotifyIconObj.UpdateContextMenuItemsRememberMeUntick();
                    }
                }

                Log.WriteLogFile("Application moved to the background");

                // Setting Cancel is what keeps the window from being destroyed. A null e, as when
                // the method is called directly, still gets all the hiding and saving above.
                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI_Closing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Does its work at most once for each time strReInstall is set. The flag is cleared before
        /// the host description is read, so even if sanitizing throws, later calls do nothing until
        /// the flag is set again. An empty or missing host description skips the sanitizer.
        /// </summary>
        private void ValidateSanitizedHost()
        {
            try
            {
                if (strReInstall && IsMachineConfigured())
                {
                    strReInstall = false;
                    string strHostDescription = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData(Constants.ConfigIni.HOST_DESCRIPTION, Constants.Section.REG_SETTINGS);

                    if (!string.IsNullOrEmpty(strHostDescription))
                    {
                        GetSantizeHostDescription(strHostDescription);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ hostdesc sanitization [" + ex.ToString() + "]");
            }
        }

        /**************************************************************************
        * Function Name  : CheckSleepSetting
        * Description    : Show dialog to change sleep settings if needed
        ***************************************************************************/
        private void CheckSleepSetting()
        {
            try
            {
                // The prompt appears only when SETTINGS_POWER, trimmed, equals DefaultValues.ZERO
                // or is empty, and the computer's sleep time is non-zero. For example, an empty
                // value with a sleep time of 30 shows the dialog. A stored ONE, or a sleep time of
                // 0, shows nothing.
                if (ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.SETTINGS_POWER, Constants.Section.GENERAL_SETTINGS).Trim() == Constants.DefaultValues.ZERO || ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.SETTINGS_POWER, Constants.Section.GENERAL_SETTINGS).Trim() == "")
                {
                    if (CommonMethods.GetInstance.GetComputerSleepTime() != 0)
                    {
                        try
                        {
                            /* Intervene In WPF ModalFrame Navigation */
                            ChangeSleepSetting cbPowerInfo = new ChangeSleepSetting { Owner = GetCurrentParrentWindow() };
                            // The dialog's Owner is GetCurrentParrentWindow. The inner catch means
                            // a dialog failure is logged as a launch error rather than reaching
                            // the outer CheckSleepSetting handler.
                            ExtensionMethodsHelper.ShowDialogExtention(cbPowerInfo);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ launchPowersettingInfo : " + ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CSS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Entry point after a successful sign-in. A regular host hands off to HostLoginSuccess and
        /// returns at once. Otherwise settings are normalized, per-user values are copied, the UI
        /// is switched to the loading view asynchronously, and a long series of worker threads is
        /// started. A second early exit happens on an automatic login whose per-user
        /// LOGOUT_REQUIRED flag is ONE. Any exception is logged, and the remaining steps are
        /// skipped.
        /// </summary>
        public void LoginSuccess(bool bAutoLogin)
        {
            try
            {
                Log.WriteLogFile("Login Success and is it AutoLogin :[" + bAutoLogin + "]");
                // IsInitialLogin is set before the host branch, so it is true on both paths.
                IsInitialLogin = true;
                if (IsRegularHost())
                {
                    HostLoginSuccess(bAutoLogin);
                    return;
                }

                // The user type must be loaded before the ObjUt checks further down, and the INI
                // defaults must be in place before the threads started below read them.
                PopulateUserTypeFromInI();
                UpdateIniPostLogin();

                // The return value is discarded; only the call's own side effects matter here.
                CommonMethods.GetInstance.IsWindows7andAbove();

                /* Essential To Reset The Property To Empty,
                 * So That In SubUser Login, In The Drive Selection Page The User Portal Option Will Be Selected */
                ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.USERNAME, string.Empty, Constants.Section.GENERAL_SETTINGS);


                // These threads start before the UI update is queued, so they may run before or
                // after the loading view appears.
                ThreadFunctions.CreateThread(AwaitForIPBlockedLogoutEvent, ref objListOfThreads.AwaitForIPBlockedLogoutEventThread);
                ThreadFunctions.CreateThread(AwaitForIPWhiteListEvent, ref objListOfThreads.AwaitForIPWhiteListEventThread);

                ThreadFunctions.CreateThread(GetAndSetAutoRecordingPath, ref objListOfThreads.PopulateAutoRecordingPathThread);


                // The user name comes from the USERNAME key in the DESKTOP_ICON_CLICK section, not
                // from the GENERAL_SETTINGS key just cleared, so that clearing does not affect
                // this read. The name is copied into REG_SETTINGS only when non-empty; an empty
                // read leaves any earlier REG_SETTINGS value in place.
                string strLoggedInUser = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.USERNAME, Constants.ConfigIni.DESKTOP_ICON_CLICK);
                if (!string.IsNullOrEmpty(strLoggedInUser))
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.USERNAME, strLoggedInUser, Constants.Section.REG_SETTINGS);
                }

                // IsEnableNotNowIsVisible becomes true only when all of these hold: a full suite,
                // a User or SuperAdmin account, a per-user "NotNow" value other than "1" (missing
                // counts), and an unconfigured machine. This method never sets it back to false.
                // The queued dispatcher callback below reads it to choose the EnableAndNotNow view
                // over the loading view.
                if (IsFullSuite())
                {
                    if (ObjUt.User || ObjUt.SuperAdmin)
                    {
                        //NotNow (1) and NotNow not defined
                        if (ConfigurationIniFile.GetInstance.Read("NotNow", strLoggedInUser) != "1" && !IsMachineConfigured())
                        {
                            IsEnableNotNowIsVisible = true;
                        }
                    }
                }

                //To update system mac ids with respect to its serial number
                ThreadFunctions.CreateBoolParameterThread(CommonMethods.GetInstance.UpdateSystemMacIDWithSerialNumber, ref objListOfThreads.UpdateSystemMacIDWithSerialNumberthread, true);

                // BeginInvoke only queues this work on the UI thread and returns, so the rest of
                // LoginSuccess carries on while the view is switched. Inside, a SignUpNow lower
                // banner is removed, one of two user controls is shown, and the user icon,
                // settings icon and upper grid are refreshed.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    MainWindowBackgroundControl = UserControlTypes.ComputerLoading;

                    if (GetCurrentVisibleLowerBanner() == BannerTypes.SignUpNow)
                    {
                        DisplayLowerBanner(BannerTypes.NoBanner);
                        Log.WriteLogFile("Calling No lower banner after LS and remove SN banner");
                    }

                    if (IsEnableNotNowIsVisible)
                    {
                        DisplayUserControl(UserControlTypes.EnableAndNotNow, null);
                    }
                    else
                    {
                        DisplayUserControl(UserControlTypes.ComputerLoading, null);
                    }

                    DisplayUserAndSettingIcon();
                    UpdateUpperGrid();
                }));
                // The JSON queue is cleared before DequeueJson is started further down, so that
                // thread begins with an empty queue on this login.
                CQJson.GetInstance.ClearJson();

                // When bUserAccountPlaneChanged is set, user information, free-trial, printer,
                // audio and dequeue threads are not restarted. The flag is cleared here so the
                // next login takes the full path. On this path the free-trial query repeats only
                // for the RemoteDesktop product.
                if (!bUserAccountPlaneChanged)
                {
                    // On an automatic login, GetUserInformation runs on the calling thread and
                    // finishes before the LOGOUT_REQUIRED check. On a manual login it gets its own
                    // thread, and the method continues at once.
                    if (bAutoLogin)
                    {
                        GetUserInformation();
                        // LOGOUT_REQUIRED is read from the section named by the signed-in user.
                        // When it equals ONE, it is reset to ZERO and the method returns, so no
                        // web socket, group, scheduler or listener threads start on this login.
                        // Example: user "u1" with ONE in section "u1" gets ZERO written back,
                        // followed by an early return.
                        if (ConfigurationIniFile.GetInstance.Read(Constants.Section.LOGOUT_REQUIRED, ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.USERNAME, Constants.ConfigIni.DESKTOP_ICON_CLICK)) == Constants.DefaultValues.ONE)
                        {
                            ConfigurationIniFile.GetInstance.Write(Constants.Section.LOGOUT_REQUIRED, Constants.DefaultValues.ZERO, ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.USERNAME, Constants.ConfigIni.DESKTOP_ICON_CLICK));
                            return;
                        }
                    }
                    else
                    {
                        ThreadFunctions.CreateThread(GetUserInformation, ref objListOfThreads.GetUserTypeThread);
                    }

                    // These four threads start on both the automatic and the manual path, once the
                    // LOGOUT_REQUIRED check has passed.
                    ThreadFunctions.CreateThread(GetAccoutFreeTrailDays, ref objListOfThreads.GetFreeTrialThread);

                    ThreadFunctions.CreateThread(WriteLocalPrinters, ref objListOfThreads.FetchLocalPrinterInfoThread);
                    ThreadFunctions.CreateThread(CommonMethods.GetInstance.CheckForAudioDevice, ref objListOfThreads.CheckAudioDeviceConnectedORNotThread);
                    ThreadFunctions.CreateThread(DequeueJson, ref objListOfThreads.DequeueThread);

                }
                else
                {
                    bUserAccountPlaneChanged = false;
                    if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                    {
                        ThreadFunctions.CreateThread(GetAccoutFreeTrailDays, ref objListOfThreads.GetFreeTrialThread);
                    }
                }
                // Everything from here on runs on every path that reaches it, whether or not the
                // account plan changed. IsFreshLogin is set before the group details task starts.
                LaunchWebSocketThread(false);
                IsFreshLogin = true;
                StartGetGroupDetailsTask();

                // Scheduler details are fetched only for schedule-access users; the
                // configured-case threads start only when IsMachineConfigured returns true.
                if (IsScheduleAccessUser())
                {
                    StartGetSchedulerDetailsTask();
                }
                // This call comes in addition to the one in the queued callback above, and it runs
                // on whichever thread called LoginSuccess.
                UpdateUpperGrid();

                if (IsMachineConfigured())
                {
                    StartConfiguredCaseThreads();
                }

                #region CoreViewer Login Custom Controls
                // Performance viewer login work is split across two threads, each with its own
                // slot.
                ThreadFunctions.CreateThread(StartPerformanceViewerConnection, ref objListOfThreads.PerformanceViewerLoginThread);
                ThreadFunctions.CreateThread(UpdatePerformanceHostJsonLogin, ref objListOfThreads.PerformanceHostLoginThread);
                #endregion

                ThreadFunctions.CreateThread(AwaitForAccountStatusChangeEvent, ref objListOfThreads.AwaitForAccountStatusChangeEventThread);

                // The shortcut replay thread can poll for minutes while host lists load, so
                // running it as a thread keeps that wait off this method.
                ThreadFunctions.CreateThread(ProcessPreLoginDesktopHostsShortcutClick, ref objListOfThreads.ProcessPreLoginShortcutClicksThread);
                ThreadFunctions.CreateThread(AwaitForAccountUpgrade, ref objListOfThreads.AwaitAccountUpgradeEventThread);
                ThreadFunctions.CreateThread(AwaitForAudioEventFromService, ref objListOfThreads.AwaitForAudioEventthread);

                // Unlike the BeginInvoke above, Invoke waits until the tray and toast updates
                // finish on the UI thread. The null-conditional operators skip the block when
                // there is no application or dispatcher.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    UpdateSystemTrayOptionsAndStatus();
                    ShowOrHideHostToastPopup("");
                    Log.WriteLogFile("Update Toastpopup");
                    ToggleNotifyIconVisibility();
                    Log.WriteLogFile("Update Tray");
                });
                ThreadFunctions.CreateThread(AwaitShowConfigureNowButtonEventFromService, ref GetInstance.objListOfThreads.AwaitShowConfigureNowButtonEventFromServiceEventThread);
                ThreadFunctions.CreateThread(AwaitAccountCancelEvent, ref GetInstance.objListOfThreads.AwaitAccountCancelEventThread);
                ThreadFunctions.CreateThread(AwaitLogoutForCertErrorEvent, ref GetInstance.objListOfThreads.AwaitLogoutForCertErrorEventThread);
                ThreadFunctions.CreateThread(ValidatePublicIP, ref GetInstance.objListOfThreads.ValidatePublicIPThread);
                ThreadFunctions.CreateThread(WaitForVirtualDriverModifiedEventFromViewerService, ref objListOfThreads.WaitForVirtualDriverModifiedThread);
                Log.WriteLogFile("Update Loaded Threads");

                // The pipe is created only after all the listener threads above have been started.
                CreateCoreviewerPipe();

                // The hardware monitor utility is launched only under deep integration.
                if (IsPerformanceViewerDeepIntegration)
                {
                    ThreadFunctions.CreateThread(LaunchHardWareMonitorUtility, ref GetInstance.objListOfThreads.PerformanceViewerLaunchHardWareMonitorUtilityThread);
                }

                // UpdateFlag6 can sleep for 20 seconds before signalling, which is why it runs as
                // a thread and does not hold up the rest of login.
                ThreadFunctions.CreateThread(UpdateFlag6, ref objListOfThreads.AwaitForFlag6UpdateEventThread);

                ThreadFunctions.CreateThread(WaitForBriveDor360TrayLaunchEventFromDownloader, ref objListOfThreads.WaitForBriveDor360TrayLaunchEventThread);
                ThreadFunctions.CreateThread(WaitForEnableWindowsLoginEvent, ref objListOfThreads.EnableWindowsLoginFromServiceThread);
                ThreadFunctions.CreateThread(WaitForDisableWindowsLoginEvent, ref objListOfThreads.DisableWindowsLoginFromServiceThread);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed; threads already started keep running.
                Log.WriteLogFile("E @ LoginSuccess : " + e.ToString());
            }
        }

        /// <summary>
        /// Display the user logged in first letter
        /// </summary>
        private void DisplayUserAndSettingIcon()
        {
            try
            {
                string UserName = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.USERNAME, Constants.ConfigIni.DESKTOP_ICON_CLICK);

                // With a name such as "user1", the badge shows "U" and the tooltip shows "user1".
                // An empty name leaves both icons and the badge as they were.
                if (!string.IsNullOrEmpty(UserName))
                {
                    ShowSettingsIcon = Visibility.Visible;
                    ShowUserIcon = Visibility.Visible;
                    txtUserNameFirstLetterDisplay.Text = UserName.Substring(0, 1).ToUpper();
                    txtUserNameFirstLetterDisplay.ToolTip = UserName;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ DisplayUserAndSettingIcon : " + e.Message);
            }
        }

        /// <summary>
        /// Function Name: UpdateFlag6 - Notifies the service once, when flag7 and a cloud backup id are set for the logged in user
        /// </summary>
        public void UpdateFlag6()
        {
            try
            {
                // Acts only on a configured machine, and only while the per-user "UpdateFlag6" key
                // is blank; writing "1" at the end makes the signal happen once per user. It also
                // needs "flag7" to be exactly "1" and a non-blank "cloud_backup_id", all read from
                // the signed-in user's section. Example: flag7 "1", an id present and UpdateFlag6
                // empty lead to a 20 s wait, the event set, and UpdateFlag6 written as "1".
                if (IsMachineConfigured())
                {
                    Log.WriteLogFile("^^^^UpdateFlag6 Checking");
                    string username = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.USERNAME, Constants.ConfigIni.DESKTOP_ICON_CLICK);
                    string bupdflag6 = ConfigurationIniFile.GetInstance.Read("UpdateFlag6", username);
                    Log.WriteLogFile("^^^^UpdateFlag6 value [" + bupdflag6 + "] LoggedIn User [" + username + "]");
                    if (string.IsNullOrWhiteSpace(bupdflag6))
                    {

                        string strFlag7 = ConfigurationIniFile.GetInstance.Read("flag7", username);
                        if (strFlag7 == "1")
                        {
                            string cbId = ConfigurationIniFile.GetInstance.Read("cloud_backup_id", username);
                            Log.WriteLogFile("^^^^sFlag7 value [" + strFlag7 + "] cloudBackupId [" + cbId + "]");
                            if (!string.IsNullOrWhiteSpace(cbId))
                            {
                                // Waits 20000 ms on this thread before signalling. The flag is
                                // written only after Set, so an exception before that point leaves
                                // it blank, and the next call tries again.
                                Thread.Sleep(20000);
                                // The named event is opened or created as manual-reset and then
                                // set, so it stays signalled until whoever waits on it resets it.
                                EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_BRIVEDOR360_TO_SERVICE);
                                eventHandle.Set();
                                ConfigurationIniFile.GetInstance.Write("UpdateFlag6", "1", username);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("^^^^ Ex @ UpdateFlag6  [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// This Method Will Update In All Configurations.ini File (After Each Successful Login)
        /// </summary>
        public void UpdateIniPostLogin()
        {
            try
            {
                // PREVENT_SLEEP is normalized to two values: empty or ONE becomes ONE, and
                // anything else becomes ZERO. For example, a stored "2" is rewritten as ZERO.
                string strPreventSleep = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.PREVENT_SLEEP, Constants.Section.GENERAL_SETTINGS);

                //By Default, Set 1 In Ini, If It Is Not Set. Otherwise, Set 0
                Log.WriteLogFile("^^^^strPreventSleep value - [" + strPreventSleep + "]");
                if (string.IsNullOrEmpty(strPreventSleep) || strPreventSleep == Constants.DefaultValues.ONE)
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.PREVENT_SLEEP, Constants.DefaultValues.ONE, Constants.Section.GENERAL_SETTINGS);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.PREVENT_SLEEP, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                }

                string strEnableLan = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.ENABLE_LAN, Constants.Section.NETWORK_SETTINGS);

                Log.WriteLogFile("^^^^EnableLan value - [" + strEnableLan + "]");
                // ENABLE_LAN is filled in only when empty, and an existing value is kept. The
                // inactivity block below can still overwrite it with ONE.
                if (string.IsNullOrEmpty(strEnableLan))
                {
                    Log.WriteLogFile("^^^^EnableLan - 1");
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.ENABLE_LAN, Constants.DefaultValues.ONE, Constants.Section.NETWORK_SETTINGS);
                }
                else
                {
                    Log.WriteLogFile("^^^^EnableLan - 0");
                }
                // NOTIFY and SHOW_RPC_NOTIFICATIONS get ZERO only when empty, whereas AUTO_UPDATE
                // is forced to ONE on every login, whatever it held.
                if (string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.NOTIFY, Constants.Section.GENERAL_SETTINGS)))
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.NOTIFY, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                }
                ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.AUTO_UPDATE, Constants.DefaultValues.ONE, Constants.Section.ADVANCED_SETTINGS);
                if (string.IsNullOrEmpty(ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.SHOW_RPC_NOTIFICATIONS, Constants.Section.GENERAL_SETTINGS)))
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.SHOW_RPC_NOTIFICATIONS, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                }
                // An empty or "-1" inactivity value, after trimming, resets a group of settings.
                // CHECK_UDP, DISABLE_AERO and AUTO_LOCK become ZERO, INACTIVITY becomes
                // DEFAULT_TIMEOUT_IN_MINS, the performance viewer JSON timeout becomes 0, and
                // ENABLE_LAN becomes ONE. Any other inactivity value leaves all of these
                // untouched.
                if (ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.INACTIVITY, Constants.Section.GENERAL_SETTINGS).Trim() == "" || ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.INACTIVITY, Constants.Section.GENERAL_SETTINGS).Trim() == "-1")
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.CHECK_UDP, Constants.DefaultValues.ZERO, Constants.Section.ADVANCED_SETTINGS);
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.DISABLE_AERO, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.AUTO_LOCK, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.INACTIVITY, Constants.CustomizeSettings.DEFAULT_TIMEOUT_IN_MINS, Constants.Section.GENERAL_SETTINGS);

                    PerformanceViewerJson.GetInstance.UpdateJsonSettingInactiveTimeOut(0);

                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.ENABLE_LAN, Constants.DefaultValues.ONE, Constants.Section.NETWORK_SETTINGS);
                }
                // FONT_SMOOTHING is normalized the opposite way from PREVENT_SLEEP: empty or ZERO
                // becomes ZERO, and anything else becomes ONE.
                string fontsmoothing = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.FONT_SMOOTHING, Constants.Section.GENERAL_SETTINGS);
                if (string.IsNullOrEmpty(fontsmoothing) || fontsmoothing == Constants.DefaultValues.ZERO)
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.FONT_SMOOTHING, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.FONT_SMOOTHING, Constants.DefaultValues.ONE, Constants.Section.GENERAL_SETTINGS);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Ex @ UPV [" + e.ToString());
            }
        }

        /// <summary>
        /// When the given user differs from the previous one, per-account state is reset.
        /// MINIMIZE_TRAY goes to ZERO; on a configured machine the service flags are zeroed and a
        /// restart is notified; the tray icon is toggled on the UI thread; and performance viewer
        /// credentials are cleared. A matching user changes nothing. There is no catch here, so
        /// exceptions reach the caller.
        /// </summary>
        public void ValidateCurrentUserSameAsPrevious(string username)
        {
            string strPreviousDeskLogonUser = ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.USERNAME, Constants.ConfigIni.DESKTOP_ICON_CLICK);

            if (!IsLoggedinUserAndPreviousLoggedinUserSame(username))
            {
                ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.MINIMIZE_TRAY, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);

                if (IsMachineConfigured())
                {
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.SERVICE_STARTED, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                    ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.SERVICE_TYPE, Constants.DefaultValues.ZERO, Constants.Section.GENERAL_SETTINGS);
                    EventsToService.GetInstance.NotifyServiceRestartToService();
                    Log.WriteLogFile("+++ VCUSP setting service startevent 0/0");
                    Log.WriteLogFile("@ startLogin, previous account logged without remember me tick, so removing all instances of previous account ");
                }

                // Invoke blocks until the tray toggle finishes; with no current application the
                // call is skipped.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    ToggleNotifyIconVisibility();
                });

                ClearPerformanceViewerJsonCredentials();
                Log.WriteLogFile("Session Settings UpdateLoginCredentials account switched -> Clear");
            }
        }

        /// <summary>
        /// Queries the WMI Win32_Printer class, joins every printer Name with the PIPE separator,
        /// and stores the result under LP. Example: printers "P1" and "P2" give "P1", then PIPE,
        /// then "P2". With no printers, an empty string is written. If the query throws, the catch
        /// logs it and LP is not written.
        /// </summary>
        public void WriteLocalPrinters()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * from Win32_Printer");

                string strPrinterNames = string.Empty;
                foreach (ManagementObject printer in searcher.Get())
                {
                    object oPrinterName = printer.GetPropertyValue("Name");
                    // The separator is added only once the string is non-empty, so none comes
                    // before the first name.
                    if (!string.IsNullOrEmpty(strPrinterNames))
                    {
                        strPrinterNames = strPrinterNames + Constants.DefaultValues.PIPE + oPrinterName;
                    }
                    else
                    {
                        strPrinterNames += oPrinterName;
                    }
                }
                Log.WriteLogFile("Local System printers : [" + strPrinterNames + "]");
                ConfigurationIniFile.GetInstance.Write(Constants.ConfigIni.LP, strPrinterNames, Constants.Section.GENERAL_SETTINGS);
            }
            catch (Exception e)
            {
                Log.WriteLogFile("E @ LocalPrinters : [" + e.ToString() + "]");
            }
        }



        /// <summary>
        /// Function Name   : AwaitForAccountUpgrade
        /// Description     : Waits for the event to display the Upgrade message when the account plan is upgraded in other machines.
        /// </summary>
        public void AwaitForAccountUpgrade()
        {
            // Each outer pass opens the named manual-reset event; the inner loop then waits,
            // resets and calls HandleAccountUpgradeNotification, indefinitely. A handler failure
            // jumps back to Loop and opens the event again without counting. A failure to open the
            // event sleeps 1 s and is counted. The count is never reset, so the fifth such failure
            // over the thread's life ends it. A ThreadAbortException in the inner loop closes the
            // handle and returns.
            int iExceptionCount = 0;
        Loop:
            while (true)
            {
                try
                {
                    EventWaitHandle eventhandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADE_FROM_SERVICE);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Account Upgrade event Waiting " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADE_FROM_SERVICE);
                            eventhandle.WaitOne();
                            Log.WriteLogFile("Account Upgrade event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_ACCOUNT_UPGRADE_FROM_SERVICE);
                            // Reset is needed because the event is manual-reset: left signalled,
                            // WaitOne would return at once and the handler would run in a tight
                            // loop. Resetting before the handler runs also keeps any signal that
                            // arrives during handling for the next pass.
                            eventhandle.Reset();
                            HandleAccountUpgradeNotification();

                        }
                        catch (ThreadAbortException)
                        {
                            eventhandle.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ AFAU [" + e.ToString() + "]");
                            // goto Loop leaves both loops and restarts the outer one, which
                            // creates a fresh handle; these restarts do not add to
                            // iExceptionCount.
                            goto Loop;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    Log.WriteLogFile("AFAU Thread aborted"); break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    Log.WriteLogFile("Exception while creating end session event (" + iExceptionCount + ") at UpgaredInfo_ReceiveEvent: " + ex.Message);

                    // Trace: failures one to four leave the count below 5 and retry; the fifth
                    // makes it 5 and breaks.
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same wait-reset-handle pattern as AwaitForAccountUpgrade, but for the audio
        /// event: each signal reruns CheckForAudioDevice. Handler errors restart from Loop without
        /// being counted. Event creation errors are retried after 1 s, up to five in total. An
        /// abort closes the handle from the inner catch, or breaks without logging from the outer
        /// one.
        /// </summary>
        private void AwaitForAudioEventFromService()
        {
            int iExceptionCount = 0;

        Loop:
            while (true)
            {
                try
                {
                    EventWaitHandle eventhandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_AUDIO_FROM_SERVICE);

                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("RPCAudioEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_AUDIO_FROM_SERVICE);
                            eventhandle.WaitOne();
                            Log.WriteLogFile("RPCAudioEvent event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_AUDIO_FROM_SERVICE);
                            // Because the reset comes before CheckForAudioDevice, a signal that
                            // arrives while the check runs stays set and is handled on the next
                            // pass.
                            eventhandle.Reset();
                            Log.WriteLogFile("*****IsAudioDeviceAvailabe calling @ AwaitForAudioEventFromService");
                            CommonMethods.GetInstance.CheckForAudioDevice();
                        }
                        catch (ThreadAbortException)
                        {
                            eventhandle.Close();
                            return;
                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("Exception at WaitForAudioEventFromService: " + e.Message);
                            goto Loop;
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    Log.WriteLogFile("Exception while creating Audio event (" + iExceptionCount + ") at AwaitForAudioEventFromService: " + ex.Message);

                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Replays desktop shortcuts clicked before login. For the signed-in account, it waits for
        /// the account topic and reads each file in the folder named by that topic's Base64 form.
        /// It then waits for host lists and starts a connection for each shortcut saved under the
        /// current Windows profile. Next, every other account folder listed in the click file
        /// produces error boxes and is deleted. Finally, the current folder and the click file are
        /// removed, so nothing is replayed twice.
        /// </summary>
        public void ProcessPreLoginDesktopHostsShortcutClick()
        {
            try
            {
                int iCount = 0;

                // All work needs the DESKTOP_ICON_CLICK login marker to be "true". Everything
                // after the dialogs also needs ShortcutConnection in "General Settings" to be "1";
                // the dialogs are shown before that second check.
                if (ConfigurationIniFile.GetInstance.Read(Constants.ConfigIni.LOGIN, Constants.ConfigIni.DESKTOP_ICON_CLICK) == "true")
                {
                    string strApplicationHandle = System.String.Empty;

                    string strdirectoryPath = System.String.Empty;
                    // Invoke runs both dialogs on the UI thread and waits for them before any
                    // polling starts.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        ShortcutErrorDialogs();
                        ShortcutInfoDialog();
                        Log.WriteLogFile("Dialogs Shortcut");
                    });

                    if (ConfigurationIniFile.GetInstance.Read("ShortcutConnection", "General Settings") == "1")
                    {
                        string strAccountTopic;
                        // Polls every 2 s for the topic stored under the user-name key in section
                        // "AT". iCount counts sleeps, so the read is tried 31 times over about 60
                        // s. If the topic is still empty, the method returns without touching any
                        // shortcut files.
                        while (true)
                        {
                            strAccountTopic = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");

                            if (!string.IsNullOrEmpty(strAccountTopic))
                            {
                                break;
                            }
                            else
                            {
                                if (iCount >= 30)
                                {
                                    Log.WriteLogFile("User proxy topic is null, so existing PPDHSC thread");
                                    return;
                                }
                                Thread.Sleep(2000);
                                iCount++;
                            }
                        }
                        int intervalCount = 0;
                        // The topic is read again, this time with the user name trimmed. Its UTF-8
                        // bytes are Base64-encoded to form the folder name: for example, topic
                        // "abc" gives folder "YWJj" under the configuration files path. A missing
                        // folder leaves the file list empty and goes straight to the second phase.
                        strAccountTopic = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");
                        byte[] AT = System.Text.Encoding.UTF8.GetBytes(strAccountTopic);
                        string strDirpath = Convert.ToBase64String(AT);
                        strdirectoryPath = GetApplicationConfigurationFilesPath() + strDirpath + "\\";
                        List<string> filenames = new List<string>();
                        if (Directory.Exists(strdirectoryPath))
                        {
                            filenames = Directory.GetFiles(strdirectoryPath).ToList();
                        }

                        foreach (string filename in filenames)
                        {
                            FileInfo fileInfo = new FileInfo(filename);
                            string strShortCutFilename = fileInfo.Name;
                            int iIndex = strShortCutFilename.LastIndexOf('.');
                            strShortCutFilename = strShortCutFilename.Substring(0, iIndex);

                            string strHd = string.Empty;
                            string strOperation = string.Empty;
                            string ShortCutMachineID = string.Empty;
                            string strShortCutProfile = string.Empty;
                            string ShortCutProxyTopic = string.Empty;
                            string resourceSchID = string.Empty;

                            // Each line is split on CHAR_SEPARATOR into fields: 0 machine id, 1
                            // host description, 3 proxy topic, 4 operation, 5 Windows profile, and
                            // an optional 6 scheduler resource id; field 2 is not read. If a file
                            // has several lines, the last line's values are used. A line with
                            // fewer than six fields throws, and the outer catch then ends the
                            // whole method, cleanup included.
                            string[] filecontent = File.ReadAllLines(filename);
                            foreach (string hd in filecontent)
                            {
                                var hds = hd.Split(Constants.ConfigIni.CHAR_SEPARATOR);
                                strHd = hds[1];
                                strOperation = hds[4].Trim();
                                ShortCutMachineID = hds[0];
                                strShortCutProfile = hds[5].Trim();
                                ShortCutProxyTopic = hds[3].Trim();
                                if (hds.Length > 6)
                                {
                                    resourceSchID = hds[6].Trim();
                                }
                            }
                            Log.WriteLogFile("ShortCutMachineProfile [" + strShortCutProfile + " ] Current profile [" + WindowsIdentity.GetCurrent().Name + "] ");
                            // A shortcut saved under a different Windows profile is logged and
                            // skipped.
                            if (strShortCutProfile != WindowsIdentity.GetCurrent().Name)
                            {
                                Log.WriteLogFile("Hostdescription [" + strHd + " ] Shortcut profile [" + strShortCutProfile + "] and current profiles[" + Environment.UserName + "] are different so ignoring connection.");
                                continue;
                            }
                            Log.WriteLogFile("resourceSchID [" + resourceSchID + "]");
                            var item = new RemoteHostModel();

                            // Waits for host data, using CompleteHostList and RemoteHostObsColData
                            // when there is no scheduler id, and the scheduler lists when there is
                            // one. Once the complete list has items, the displayed list is polled
                            // for about 12 s. While the complete list is empty, each pass sleeps 2
                            // s until intervalCount passes 100, roughly 200 s. intervalCount is
                            // declared outside the file loop, so all files share that budget.
                            while (true)
                            {
                                if (string.IsNullOrEmpty(resourceSchID))
                                {
                                    if (CompleteHostList != null && CompleteHostList.Count > 0)
                                    {
                                        int i = 0;
                                        while (true)
                                        {
                                            if (RemoteHostObsColData != null && RemoteHostObsColData.Count > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                Thread.Sleep(2000);
                                                // Trace: sleeps with i from 0 to 4 continue and
                                                // raise i to 5, and the sixth sleep finds i at 5 and
                                                // gives up. The shortcut is then processed with the
                                                // lists as they are.
                                                if (i < 5)
                                                {
                                                    i++;
                                                    continue;
                                                }
                                                else
                                                {
                                                    Log.WriteLogFile("User Computer count zero");
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(2000);
                                        if (intervalCount < 100)
                                        {
                                            intervalCount++;
                                            continue;
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("User Computers count zero");
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (CompleteHostListScheduler != null && CompleteHostListScheduler.Count > 0)
                                    {
                                        int i = 0;
                                        while (true)
                                        {
                                            if (RemoteHostObsColDataScheduler != null && RemoteHostObsColDataScheduler.Count > 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                Thread.Sleep(2000);
                                                if (i < 5)
                                                {
                                                    i++;
                                                    continue;
                                                }
                                                else
                                                {
                                                    Log.WriteLogFile("User Computer count zero");
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(2000);
                                        if (intervalCount < 100)
                                        {
                                            intervalCount++;
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("User Computers count zero");
                                            break;
                                        }
                                    }

                                }
                            }

                            // For file transfer, SubUser and SubAdmin accounts are matched against
                            // the loaded hosts by machine id, and the FT permission for that host
                            // is checked. Other account types start the shortcut connection directly.
                            if (strOperation == Constants.ConfigIni.FT)
                            {
                                if (ObjUt.SubUser || ObjUt.SubAdmin)
                                {
                                    RemoteHostModel shortCutHeldItem = null;

                                    // The host is found by MachineID in the displayed list, or in
                                    // the scheduler list when a scheduler id is present. If
                                    // several hosts match, the last one wins. If none match, no
                                    // connection starts and no message is shown.
                                    if (string.IsNullOrEmpty(resourceSchID))
                                    {
                                        RemoteHostObsColData.ToList().ForEach(sci =>
                                        {
                                            if (ShortCutMachineID == sci.MachineID)
                                            {
                                                shortCutHeldItem = sci;
                                            }
                                        });
                                    }
                                    else
                                    {
                                        RemoteHostObsColDataScheduler?.ToList().ForEach(sci =>
                                        {
                                            if (ShortCutMachineID == sci.MachineID)
                                            {
                                                shortCutHeldItem = sci;
                                            }
                                        });
                                    }

                                    if (shortCutHeldItem != null)
                                    {
                                        // A Collapsed or Hidden result from IsFTEnabledForHost
                                        // shows the disabled message, titled with the host name,
                                        // and starts nothing. Any other result starts the
                                        // connection.
                                        if (IsFTEnabledForHost(shortCutHeldItem.HostOS, shortCutHeldItem.HostOSVersion, shortCutHeldItem.iHostVersion) == Visibility.Collapsed || IsFTEnabledForHost(shortCutHeldItem.HostOS, shortCutHeldItem.HostOSVersion, shortCutHeldItem.iHostVersion) == Visibility.Hidden)
                                        {
                                            string ftDisabledMsg = "File transfer feature is disabled. Contact admin for assistance.";
                                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(shortCutHeldItem.HostName, ftDisabledMsg, RPCMessageBoxOperation.Default);
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("FT launching from shortcut");
                                            // Each connection gets its own new thread, set to STA
                                            // before Start, which is the apartment WPF needs for
                                            // any window created on that thread; setting it after
                                            // Start would throw. The last two arguments are true,
                                            // true on this path and false, true for other
                                            // operations.
                                            var th = new Thread(() => ShortcutFeatureMethods.GetInstance.StartNewConnection(ShortCutMachineID, string.Empty, ShortCutProxyTopic, resourceSchID, true, true));
                                            th.SetApartmentState(ApartmentState.STA);
                                            th.Start();
                                        }
                                    }
                                }
                                else
                                {
                                    // Accounts other than SubUser and SubAdmin skip the host
                                    // lookup and the permission check, and connect directly.
                                    Log.WriteLogFile("FT launching from shortcut");
                                    var th = new Thread(() => ShortcutFeatureMethods.GetInstance.StartNewConnection(ShortCutMachineID, string.Empty, ShortCutProxyTopic, resourceSchID, true, true));
                                    th.SetApartmentState(ApartmentState.STA);
                                    th.Start();
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("Connection started from shortcut");
                                var th = new Thread(() => ShortcutFeatureMethods.GetInstance.StartNewConnection(ShortCutMachineID, string.Empty, ShortCutProxyTopic, resourceSchID, false, true));
                                th.SetApartmentState(ApartmentState.STA);
                                th.Start();
                            }
                        }

                        // Second phase: the click file holds Base64 folder names separated by
                        // CHAR_SEPARATOR. Each name whose decoded UTF-8 text differs from the
                        // current topic belongs to another account. An error box is shown for
                        // every line in that folder's files with more than four fields, and the
                        // folder is then deleted with its contents. The current account's folder
                        // is skipped here and removed below.
                        string filepath = GetApplicationConfigurationFilesPath() + Constants.ConfigIni.SHORTCUT_CLICK_FILENAME;
                        try
                        {
                            if (File.Exists(filepath))
                            {
                                string[] shortCutContent = File.ReadAllLines(filepath);
                                foreach (string content in shortCutContent)
                                {
                                    Log.WriteLogFile("Shortcut Clicks Filename line [" + content + "]");
                                    if (!string.IsNullOrEmpty(content))
                                    {
                                        string[] st = content.Split(Constants.ConfigIni.CHAR_SEPARATOR);

                                        if (st.Count() > 0)
                                        {
                                            foreach (string item in st)
                                            {
                                                if (!string.IsNullOrEmpty(item))
                                                {
                                                    // A name that is not valid Base64 throws
                                                    // FormatException. The catch below logs it and skips
                                                    // the rest of this phase, but the cleanup block
                                                    // still runs because it has its own try.
                                                    byte[] base64EncodedBytes = Convert.FromBase64String(item);
                                                    /* Current User Is Already Validated */
                                                    if (Encoding.UTF8.GetString(base64EncodedBytes) != strAccountTopic)
                                                    {
                                                        string strDirpath1 = GetApplicationConfigurationFilesPath() + item + "\\";
                                                        if (Directory.Exists(strDirpath1))
                                                        {
                                                            string[] directoryFiles = Directory.GetFiles(strDirpath1);
                                                            foreach (var files in directoryFiles)
                                                            {
                                                                FileInfo fileInfo1 = new FileInfo(files);
                                                                string strShortCutFilename = fileInfo1.Name;
                                                                string strHd = string.Empty;
                                                                string strShortCutProfile = string.Empty;

                                                                var lines = File.ReadAllLines(files);
                                                                foreach (var line in lines)
                                                                {
                                                                    Log.WriteLogFile("not loggedin proxy topic shortcut file [" + files + "][" + line + "]");
                                                                    var hds = line.Split(Constants.ConfigIni.CHAR_SEPARATOR);
                                                                    if (hds.Count() > 4)
                                                                    {
                                                                        strShortCutProfile = hds[1];

                                                                        // Invoke waits for each message box, so one box
                                                                        // appears per qualifying line, one after another.
                                                                        Application.Current?.Dispatcher?.Invoke(() =>
                                                                        {
                                                                            CommonMethods.GetInstance.ShowMessageBoxDialogWindow(GetProductName(), strings.ShortcutErrorMessage, RPCMessageBoxOperation.Shortcut);
                                                                        });
                                                                    }
                                                                    else
                                                                    {
                                                                        Log.WriteLogFile("Hostdescription not existed[" + files + "]");
                                                                    }
                                                                }
                                                            }
                                                            // The folder is deleted recursively once all its
                                                            // files have been read, so these shortcuts are not
                                                            // reported again.
                                                            Directory.Delete(strDirpath1, true);
                                                        }
                                                        else
                                                        {
                                                            Log.WriteLogFile("Folder not existed [" + strDirpath1 + "]");
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ SCBLVT [" + ex.ToString() + "]");
                        }

                        try
                        {
                            // Runs after both phases, even if the second one failed. It deletes
                            // the current account's folder and the click file so the same
                            // shortcuts are not replayed on a later login.
                            if (!string.IsNullOrEmpty(strdirectoryPath) && Directory.Exists(strdirectoryPath))
                            {
                                Directory.Delete(strdirectoryPath, true);
                            }

                            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
                            {
                                File.Delete(filepath);
                            }
                                
                        }

                        catch (Exception e)
                        {
                            Log.WriteLogFile("E @ while deleteing [" + strdirectoryPath + "] [" + e.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PPLDHSC [" + ex.ToString() + "]");
            }
        }
    }
}
