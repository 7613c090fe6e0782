/*
 * Handles signing out of the window's session and refreshing the signed-in user's account details.
 * LogoutApplication may disable the host after a prompt, then stops worker threads, clears the
 * user's INI entries and cached lists, starts threads that notify the performance viewer and host,
 * and shows either the standard login view or the single-sign-on view. GetUserInformation posts
 * the stored token to the user-type web API and hands the reply to ParseGetUserTypeURLResponse,
 * which writes role flags, plan, account status and broker into the INI file; invalid-token and
 * IP-blocked replies lead to a logout instead. All these methods share the ConfigurationIniFile
 * singleton: "Login" under "DesktopIconClick" gates the refresh, and the user name stored there
 * names the section that holds the per-user keys. The Release and GetCurrent helpers read or
 * dispose the user controls and banners hosted in the window's content presenters and banner
 * containers.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using GalviRio.Properties;
using GalviRio.UserControls;
using System;
using ObriTo.Common;
using ObriTo;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using WebSocketSharp;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Windows.Interop;
using Ookii.Dialogs.Wpf;
using Amazon.Runtime.Internal.Util;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using Microsoft.Web.WebView2.Core;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Methods
        #region UI
        /// <summary>
        /// Clear all treeview items
        /// </summary>
        private void ClearTreeViewItems()
        {
            // Each collection is cleared before its field is set to null, so any other reference
            // to the same list instance also sees it empty. The ?. guards make a second call do
            // nothing once the fields are null. An exception is logged and skips every step after
            // it.
            try
            {
                // The two observable collections are cleared inside Dispatcher.Invoke, so their
                // change notifications are raised on the UI thread. Invoke blocks until the lambda
                // finishes, which means they are emptied before the plain lists below. If
                // Application.Current is null, the lambda never runs and these two fields keep
                // their contents.
                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    RemoteHostObsColData?.Clear();
                    RemoteHostObsColData = null;
                    RemoteHostObsColDataScheduler?.Clear();
                    RemoteHostObsColDataScheduler = null;
                }));

                // The remaining lists are cleared on the calling thread, after the dispatcher call
                // has returned.
                CompleteHostList?.Clear();
                CompleteHostList = null;

                CompleteHostListScheduler?.Clear();
                CompleteHostListScheduler = null;

                GroupsList?.Clear();
                GroupsList = null;

                ResourcesDetailsList?.Clear();
                ResourcesDetailsList = null;

                SchedulerDetailsList?.Clear();
                SchedulerDetailsList = null;

                ResourceSchedulerGroupList?.Clear();
                ResourceSchedulerGroupList = null;

                SelectedItemsList?.Clear();
                SelectedItemsList = null;

                PerformanceViewerSessionDetailsList?.Clear();
                PerformanceViewerSessionDetailsList = null;

                ActiveConnectionDetailsList?.Clear();
                ActiveConnectionDetailsList = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ClearTreeViewItems : " + ex.ToString());
            }
        }

        /// <summary>
        /// Ends the remembered login without touching the host tokens, the host registration or the
        /// worker threads. LogoutApplication clears all of those. ParseGetUserTypeURLResponse calls
        /// this method when a token is found invalid, and then aborts the threads itself.
        /// </summary>
        public void LogoutRememberMeUntick()
        {
            try
            {
                // Setting "Login" to "false" is what GetUserInformation and
                // ReleaseUserControlObject test, so later refreshes see the session as ended. An
                // empty AccountStatus matches what LogoutApplication writes.
                ConfigurationIniFile.GetInstance.Write("AccountStatus", string.Empty, "General Settings");
                ConfigurationIniFile.GetInstance.Write("RememberKey", "0", "Advanced Settings");
                ConfigurationIniFile.GetInstance.Write("SaveWinCred", "0", "Advanced Settings");
                ConfigurationIniFile.GetInstance.Write("Login", "false", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("ShortcutConnectioneventReady", "0", "General Settings");

                ClearCursor();

                // Shortcut executables are killed here only when IsRegularHost returns false.
                if (!IsRegularHost())
                {
                    CommonMethods.GetInstance.KillShortcutExecutables();
                }

                // The SSO flag lives in the current user's section, and that section's name is
                // itself read from "Username" under "DesktopIconClick". Any value other than
                // exactly "true", including an empty one, leads to the standard login view.
                if (ConfigurationIniFile.GetInstance.Read("IsSSOuser", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "true")
                {
                    DisplayUserControl(UserControlTypes.SingleSignON, null, true);
                }
                else
                {
                    DisplayUserControl(UserControlTypes.UserLogin, null, true);
                }

                // The tray options are refreshed after the view switch, so they reflect the
                // logged-out state.
                UpdateSystemTrayOptionsAndStatus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ LRU [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// bLogoutWithoutMessageBox skips the confirmation prompt. bLogoutWithoutDisableHost skips
        /// disabling the host and keeps the host tokens and registration. A non-empty
        /// strErrorMessage is passed to the login view that is shown at the end. The order is:
        /// confirm or disable the host, stop threads, clear settings, clear the UI, start the
        /// notification threads, then switch the view.
        /// </summary>
        public void LogoutApplication(bool bLogoutWithoutMessageBox = false, bool bLogoutWithoutDisableHost = false,string strErrorMessage = "")
        {
            Log.WriteLogFile("Logout initiated");

            // With bLogoutWithoutDisableHost true, neither the prompt nor DisableHost runs. The
            // same flag later keeps HostAT, HostPT, HostId and the RegSettings user name, and
            // skips the host notification thread. An unconfigured machine also gets no prompt.
            if (!bLogoutWithoutDisableHost)
            {
                if (IsMachineConfigured())
                {
                    if (!bLogoutWithoutMessageBox)
                    {
                        // If the user declines the dialog, the method returns before any setting
                        // or thread is changed. This cancellation is the only early exit from the
                        // method.
                        bool bDisableHost = CommonMethods.GetInstance.ShowLogOutMessageBoxDialogWindow(GalviRio.Properties.strings.String_LoggingOutFromYourAccountWillDisableAlwaysOnRemoteAccessOnThisMachineMessage);

                        if (bDisableHost == true)
                        {
                            DisableHost(DeactivateHostSystem.LogoutApplication);
                        }
                        else
                        {
                            Log.WriteLogFile("Logout operation cancelled");
                            ClearCursor();
                            return;
                        }
                    }
                    else
                    {
                        // Without a message box, a configured machine has its host disabled
                        // unconditionally.
                        DisableHost(DeactivateHostSystem.LogoutApplication);
                    }
                }
            }
            else
            {
                Log.WriteLogFile("Logout initiated without disbling host");
            }
            IsEnableNotNowIsVisible = false;

            // Both threads are stopped before the login entries below are cleared, so neither is
            // still running while the user's settings are reset.
            ThreadFunctions.AbortThread(ref objListOfThreads.DequeueThread);
            ThreadFunctions.AbortThread(ref objListOfThreads.SuiteWebsocketForRefreshThread);

            CQJson.GetInstance.ClearJson();
            CommonMethods.GetInstance.KillShortcutExecutables();

            // The user name is read before any clearing, because the per-user keys are written to
            // the section named by it. The "Username" entry under "DesktopIconClick" is not
            // cleared in this method; only the one under "RegSettings" is.
            string strCurrentUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            try
            {
                ConfigurationIniFile.GetInstance.Write("AccountStatus", "", "General Settings");
                ConfigurationIniFile.GetInstance.Write("Login", "false", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("RememberKey", "0", "Advanced Settings");
                ConfigurationIniFile.GetInstance.Write("SaveWinCred", "0", "Advanced Settings");
                // These per-user entries are cleared on every logout. The viewer token in the "AT"
                // section is cleared as well.
                ConfigurationIniFile.GetInstance.Write("update_group_details", string.Empty, strCurrentUser);
                ConfigurationIniFile.GetInstance.Write("ConnectButtonClickTime", string.Empty, strCurrentUser);
                ConfigurationIniFile.GetInstance.Write("ViewerAT", string.Empty, "AT");
                ConfigurationIniFile.GetInstance.Write("ShortcutConnectioneventReady", "0", "General Settings");

                if (!bLogoutWithoutDisableHost)
                {
                    // The host tokens, host id and registered user name are cleared only when the
                    // host was disabled above. A logout that keeps the host running keeps them.
                    ConfigurationIniFile.GetInstance.Write("HostAT", string.Empty, strCurrentUser);
                    ConfigurationIniFile.GetInstance.Write("HostPT", string.Empty, strCurrentUser);
                    ConfigurationIniFile.GetInstance.Write("HostId", string.Empty, strCurrentUser);
                    ConfigurationIniFile.GetInstance.Write("Username", string.Empty, "RegSettings");
                    ConfigurationIniFile.GetInstance.Write("WOL Updated", string.Empty, strCurrentUser);
                }

                Log.WriteLogFile("Cleared the user details");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception while deleting ini entires [" + ex.ToString() + "]");
            }

            // The cached lists are cleared after the settings, and the cursor is reset once more
            // because the prompt path may have changed it.
            ClearTreeViewItems();
            ClearCursor();

            // The two viewer notification threads are started on every logout, while the host
            // notification thread is started only when the host was disabled. The method does not
            // wait for any of them.
            ThreadFunctions.CreateThread(new Action(UpdatePerformanceViewerJsonLogout), ref objListOfThreads.PerformanceViewerLogoutThread);
            ThreadFunctions.CreateThread(new Action(ClosePipeConnectionWithPerfViewer), ref objListOfThreads.PerformanceViewerCloseConnectionThread);

            if (!bLogoutWithoutDisableHost)
            {
                ThreadFunctions.CreateThread(new Action(UpdatePerformanceHostJsonLogout), ref objListOfThreads.PerformanceHostLogoutThread);
            }

            CloseAllCommandLineViewer();

            // The SSO flag is read here, before it is cleared further down, and decides which
            // login view is shown next.
            string strIsSSOUser = ConfigurationIniFile.GetInstance.Read("IsSSOuser", strCurrentUser);

            try
            {
                // The tray, the notify icon, the upper banner and the search box are updated on
                // the UI thread. Any exception from them is swallowed, so the login view is still
                // shown.
                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                {
                    UpdateSystemTrayOptionsAndStatus();
                    ToggleNotifyIconVisibility();
                    ReleaseUpperBannerUserControlObject();
                    ucUpperGrid.txtSearch.Clear();
                }));
            }
            catch (Exception) { }

            // An empty value or "false" leads to UserLogin; any other value, for example "true",
            // leads to SingleSignON. With an error message, the view receives the two-item list
            // {"Message", text}, so the message can be shown on the login screen.
            if (string.IsNullOrEmpty(strIsSSOUser) || strIsSSOUser == "false")
            {
                if (!string.IsNullOrEmpty(strErrorMessage))
                {
                    List<string> lstTokenIssues = new List<string>() { "Message", strErrorMessage };
                    DisplayUserControl(UserControlTypes.UserLogin, lstTokenIssues, true);
                }
                else
                {
                    DisplayUserControl(UserControlTypes.UserLogin, null, true);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(strErrorMessage))
                {
                    List<string> lstTokenIssues = new List<string>() { "Message", strErrorMessage };
                    DisplayUserControl(UserControlTypes.SingleSignON, lstTokenIssues, true);
                }
                else
                {
                    DisplayUserControl(UserControlTypes.SingleSignON, null, true);
                }
            }
            try
            {
                // On a regular host, the host configuration status window is closed if it exists,
                // and the main UI is opened again. Exceptions here are ignored so the remaining
                // cleanup still runs.
                if (IsRegularHost())
                {
                    HostConfigurationStatusWindow objHostConfigStatusInstance = HostConfigurationStatusWindow.GetInstance;
                    if (objHostConfigStatusInstance != null)
                    {
                        objHostConfigStatusInstance.Close();
                    }

                    OpenMainUI(true);
                }
            }
            catch (Exception) { }

            // The SSO flag is cleared only after it has chosen the view. A later logout without a
            // new login then falls back to the standard login view.
            ConfigurationIniFile.GetInstance.Write("IsSSOuser", string.Empty, strCurrentUser);

            // The attended session ids are emptied before the field is dropped, so other holders
            // of the same list also see it empty.
            if (AttendedSessionIDList != null)
            {
                AttendedSessionIDList.Clear();
                AttendedSessionIDList = null;
            }

            CloseVideoChatWindowIfOpened();
        }

        /// <summary>
        /// Runs LoginSuccess(true) on the calling thread. Only afterwards, and only on a configured
        /// machine, does it start the policy request on its own thread. Any exception is logged and
        /// not rethrown.
        /// </summary>
        public void CallAutoLogin()
        {
            try
            {
                LoginSuccess(true);

                if (IsMachineConfigured())
                {
                    if (ObjUt.User == false)
                    {
                        /* Donot call Enterprise Policy API, in case of an individual user */
                        ThreadFunctions.CreateThread(new Action(EnterPrisePolicySettings.GetInstance.GetPolicyInformation), ref objListOfThreads.GetPolicyInformationThread);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CAL [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Called before removing the user control from Load user control
        /// </summary>
        private void ReleaseUserControlObject()
        {
            // Runs on the UI thread. Exactly six control types in the dynamic host are disposed;
            // any other type is only detached by setting Content to null. A ConnectAttendedUser in
            // the attended host is disposed only when no attended connection is running. Otherwise
            // it is hidden, so the session keeps its control.
            try
            {
                // The lambda is invoked only when Application.Current is not null; the Dispatcher
                // of an existing application is used without a null check.
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    if (LoadDynamicUserControl.Content != null)
                    {
                        object loadedUserControl = LoadDynamicUserControl.Content;

                        //Release user login 
                        if (loadedUserControl is UserLogin)
                        {
                            (loadedUserControl as UserLogin).Dispose();
                        }
                        else if (loadedUserControl is ConfigureAlwaysON)
                        {
                            (loadedUserControl as ConfigureAlwaysON).Dispose();
                        }
                        else if (loadedUserControl is SendErrorReport)
                        {
                            (loadedUserControl as SendErrorReport).Dispose();
                        }
                        else if (loadedUserControl is TwoStepVerification)
                        {
                            (loadedUserControl as TwoStepVerification).Dispose();
                        }
                        else if (loadedUserControl is Preference)
                        {
                            (loadedUserControl as Preference).Dispose();
                        }
                        else if (loadedUserControl is UpperGrid)
                        {
                            (loadedUserControl as UpperGrid).Dispose();
                        }

                        // Content is cleared for every type, so the next control can be loaded
                        // into the empty host.
                        LoadDynamicUserControl.Content = null;
                    }

                    if (LoadConnectAttendeUserXaml.Content != null)
                    {
                        object loadedUserControl = LoadConnectAttendeUserXaml.Content;

                        if (loadedUserControl is ConnectAttendedUser)
                        {
                            ConnectAttendedUser objConnectAttendedUserXaml = (loadedUserControl as ConnectAttendedUser);
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false")
                            {
                                //Intermittent if Host is offline when an Attended session is in-progres.. so forcefully trying to make sure the 
                                //state is changed
                                objConnectAttendedUserXaml.IsAttendedConnectionInProgress = false;
                            }

                            // A control that is still in a connection is hidden and keeps its
                            // Content. Because GetCurrentVisibleUserControl counts this host only
                            // while it is Visible, the hidden control is then reported as no
                            // control at all.
                            if (!objConnectAttendedUserXaml.IsAttendedConnectionInProgress)
                            {
                                objConnectAttendedUserXaml.Dispose();
                                LoadConnectAttendeUserXaml.Content = null;
                            }
                            else
                            {
                                //Hide the user control
                                LoadConnectAttendeUserXaml.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ReleaseUserControlObject " + ex.ToString());
            }
        }

        /// <summary>
        /// Get Current visible user control
        /// </summary>
        /// <returns></returns>
        public UserControlTypes GetCurrentVisibleUserControl()
        {
            // Starts as NoUserControl and keeps that value for any type not matched below, such as
            // UpperGrid or TwoStepVerification. The dynamic host wins over the attended host.
            // Reading Content from a non-UI thread makes WPF throw; the exception is logged and
            // NoUserControl is returned.
            UserControlTypes enumUserControlType = UserControlTypes.NoUserControl;

            try
            {
                if (LoadDynamicUserControl.Content != null)
                {
                    object loadedUserControl = LoadDynamicUserControl.Content;

                    if (loadedUserControl is ConfigureAlwaysON)
                    {
                        enumUserControlType = UserControlTypes.ConfigureAlwaysON;
                    }
                    else if (loadedUserControl is Preference)
                    {
                        enumUserControlType = UserControlTypes.Preference;
                    }
                    else if (loadedUserControl is SendErrorReport)
                    {
                        enumUserControlType = UserControlTypes.SendErrorReport;
                    }
                    else if (loadedUserControl is ConnectAttendedUser)
                    {
                        enumUserControlType = UserControlTypes.ConnectAttendedUser;
                    }
                    else if (loadedUserControl is Comments)
                    {
                        enumUserControlType = UserControlTypes.Comments;
                    }
                    else if (loadedUserControl is GalviRio.UserControls.EnableAndNotNow)
                    {
                        enumUserControlType = UserControlTypes.EnableAndNotNow;
                    }
                    else if (loadedUserControl is UserLogin)
                    {
                        enumUserControlType = UserControlTypes.UserLogin;
                    }
                    else if (loadedUserControl is SingleSignON)
                    {
                        enumUserControlType = UserControlTypes.SingleSignON;
                    }
                }
                else if (LoadConnectAttendeUserXaml.Content != null && (LoadConnectAttendeUserXaml.Content is ConnectAttendedUser) && LoadConnectAttendeUserXaml.Visibility == Visibility.Visible)
                {
                    enumUserControlType = UserControlTypes.ConnectAttendedUser;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ GetUserControlObject " + ex.ToString());
            }

            return enumUserControlType;
        }

        /// <summary>
        /// To check if User control is different
        /// </summary>
        /// <param name="userControlType"></param>
        /// <returns></returns>
        public bool IsDifferenetCurrentUserControl(UserControlTypes userControlType)
        {
            // Returns true when the requested type differs from the one on screen. For example,
            // passing NoUserControl while nothing is loaded returns false.
            UserControlTypes currentVisibleUserControl = GetCurrentVisibleUserControl();

            return !(userControlType == currentVisibleUserControl);
        }

        /// <summary>
        /// Get Current visible Upper Banner
        /// </summary>
        /// <returns></returns>
        private BannerTypes GetCurrentVisibleUpperBanner()
        {
            // FreeTrial is the only type recognised here. Any other upper banner, including
            // NoInternet, is reported as NoBanner.
            BannerTypes enumBannerType = BannerTypes.NoBanner;

            if (LoadDynamicUpperBannerUserControl.Content != null)
            {
                object loadedUserControl = LoadDynamicUpperBannerUserControl.Content;

                if (loadedUserControl is FreeTrial)
                {
                    enumBannerType = BannerTypes.FreeTrial;
                }
            }

            return enumBannerType;
        }

        /// <summary>
        /// Function to GetCurrentVisibleLowerBanner
        /// </summary>
        /// <returns></returns>
        public BannerTypes GetCurrentVisibleLowerBanner()
        {
            // First the type of item 0 in the list is mapped; the four types are distinct, so at
            // most one of these checks matches. Then, when the wrap panel holds more than two
            // children, the first SignUpNow, ReActivate or Upgrade child found overrides that
            // result. For example, if item 0 is ConfigureNow and the third child is Upgrade, the
            // method returns UpGrade. ConfigureNow is detected only in the list.
            BannerTypes enumBannerType = BannerTypes.NoBanner;
            
            try
            {
                if (lstLowerBanners.Items.Count > 0)
                {
                    if (lstLowerBanners.Items[0] is SignUpNowBanner)
                    {
                        enumBannerType = BannerTypes.SignUpNow;
                    }

                    if (lstLowerBanners.Items[0] is ReActivate)
                    {
                        enumBannerType = BannerTypes.ReActivate;
                    }

                    if (lstLowerBanners.Items[0] is Upgrade)
                    {
                        enumBannerType = BannerTypes.UpGrade;
                    }

                    if (lstLowerBanners.Items[0] is ConfigureNow)
                    {
                        enumBannerType = BannerTypes.ConfigureNow;
                    }

                }
                // The threshold of two matches ReleaseLowerBannerUserControlObject, which never
                // removes the children at indexes 0 and 1. The loop still scans all children,
                // including those two.
                if (wrpBannersContainer.Children.Count >2)
                {
                    foreach (var item in wrpBannersContainer.Children)
                    {
                        if (item is SignUpNowBanner)
                        {
                            enumBannerType = BannerTypes.SignUpNow;
                            break;
                        }

                        if (item is ReActivate)
                        {
                            enumBannerType = BannerTypes.ReActivate;
                            break;
                        }

                        if (item is Upgrade)
                        {
                            enumBannerType = BannerTypes.UpGrade;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.WriteLogFile("Ex @ GCVLB [" + ex.ToString());
            }
            return enumBannerType;
        }

        /// <summary>
        /// Called before removing the user control from Load user control
        /// </summary>
        public void ReleaseUpperBannerUserControlObject()
        {
            // FreeTrial and NoInternet are disposed; the host is emptied for whatever type it
            // holds. LogoutApplication calls this method from inside a dispatcher call.
            try
            {
                if (LoadDynamicUpperBannerUserControl.Content != null)
                {
                    object loadedUserControl = LoadDynamicUpperBannerUserControl.Content;

                    //Release Free trail
                    if (loadedUserControl is FreeTrial)
                    {
                        (loadedUserControl as FreeTrial).Dispose();
                    }

                    if (loadedUserControl is NoInternet)
                    {
                        (loadedUserControl as NoInternet).Dispose();
                    }

                    LoadDynamicUpperBannerUserControl.Content = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ReleaseUpperBannerUserControlObject " + ex.ToString());
            }
        }

        /// <summary>
        /// To release trusted banner as per requirement
        /// </summary>
        private void ReleaseTrustedBannerUserControlObject()
        {
            // Unlike ReleaseLowerBannerUserControlObject, this method scans every index, including
            // 0 and 1, and removes only TrustedBanner children.
            try
            {
                if (wrpBannersContainer.Children.Count > 0)
                {
                    // The children are copied to a list first. Removing from a UIElementCollection
                    // while enumerating it directly would invalidate the enumerator.
                    foreach (var item in wrpBannersContainer.Children.Cast<UIElement>().ToList())
                    {
                        if (item != null && item is TrustedBanner)
                        {
                            (item as TrustedBanner).Dispose();

                            wrpBannersContainer.Children.Remove(item as TrustedBanner);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RTBU [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Called before removing the user control from Load user control
        /// </summary>
        private void ReleaseLowerBannerUserControlObject()
        {
            try
            {
                // Only ConfigureNow and SignUpNow items are disposed. Every item, of any type, is
                // then removed by the single Clear after the loop, because changing Items inside
                // the foreach would invalidate the enumeration.
                if (lstLowerBanners.Items.Count > 0)
                {
                    foreach (object item in lstLowerBanners.Items)
                    {
                        if (item != null)
                        {
                            //Release ConfigureNow banner
                            if (item is ConfigureNow)
                            {
                                (item as ConfigureNow).Dispose();
                            }

                            //Release signup now banner
                            if (item is SignUpNowBanner)
                            {
                                (item as SignUpNowBanner).Dispose();
                            }
                        }
                    }

                    lstLowerBanners.Items.Clear();
                }

                // The loop walks backward from the last child down to index 2, so a removal never
                // shifts an index that is still to be visited. With five children it visits 4, 3
                // and 2. Children of other types stay in place, and indexes 0 and 1 are never
                // touched.
                if (wrpBannersContainer.Children.Count > 2)
                {
                    for (int i = wrpBannersContainer.Children.Count - 1; i >= 2; i--)
                    {
                        var item = wrpBannersContainer.Children[i];
                        if (item != null)
                        {
                            if (item is FreeTrial)
                            {
                                (item as FreeTrial).Dispose();
                                wrpBannersContainer.Children.Remove(item as FreeTrial);
                            }
                            if (item is Upgrade)
                            {
                                (item as Upgrade).Dispose();
                                wrpBannersContainer.Children.Remove(item as Upgrade);
                            }
                            //Release Reactivate
                            if (item is ReActivate)
                            {
                                (item as ReActivate).Dispose();
                                wrpBannersContainer.Children.Remove(item as ReActivate);
                            }

                            if (item is TrustedBanner)
                            {
                                (item as TrustedBanner).Dispose();
                                wrpBannersContainer.Children.Remove(item as TrustedBanner);
                            }
                        }

                    }
                    // The count is reset to 2, the number of leading children this method never
                    // visits.
                    LowerWrapItemCount = 2;


                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ReleaseLowerBannerUserControlObject " + ex.ToString());
            }
        }

        /// <summary>
        /// Grt user type information
        /// </summary>
        public void GetUserInformation()
        {
            // Does nothing unless "Login" reads "true". The request body is the form string
            // "token=…&proxy_topic=…" followed by whatever AppendProductCode returns. The token
            // comes from ViewerAT in the "AT" section, and the topic from the entry in that same
            // section keyed by the user name. The value 30000 is passed to WEBAPI.
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                {
                    Log.WriteLogFile("Comingout from GetUserInformation, since account got logged out");
                    return;
                }

                /* Before make a user info api call, write the ticks - so that it will be used, while
                 making a parallel main page api call.. */
                WriteCurrentTriggerTime("UserInfoApiTriggerTime");

                bool bResult = false;
                string strResult = string.Empty;
                string strWebExecptionResponse = string.Empty;
                string strJson = "token=" + ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT") + "&proxy_topic=" + ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT") + SetupProductTypeMapping.GetInstance.AppendProductCode();

                using (WEBAPI webapi = new WEBAPI(30000))
                {
                    bResult = webapi.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UserType), strJson, ref strResult, ref strWebExecptionResponse, false, SubscribeBy.Deafult);
                }

                // A successful reply goes to the parser. A failed one is checked first for the
                // IP-blocked flag and then, only if that flag is not "1", for the invalid-token
                // text in the error response.
                if (bResult)
                {
                    Log.WriteLogFile("GetUserInformation - Result [" + strResult + "]");
                    ParseGetUserTypeURLResponse(strResult);
                }
                else
                {
                    Log.WriteLogFile("Error getting user type response: [" + strResult + "] and webExecptionResponse [" + strWebExecptionResponse + "]");

                    string strIPblocked = ConfigurationIniFile.GetInstance.Read("ipblocked", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                    Log.WriteLogFile("strIPblocked [" + strIPblocked + "]");
                    // When the flag is "1" on a configured machine, the method only logs and
                    // carries on with the rest of the refresh. On an unconfigured machine, it
                    // signals the named event, resets the flag to "0" so the next failure does not
                    // signal again, and returns without repopulating the user type.
                    if (strIPblocked == "1")
                    {
                        if (IsMachineConfigured())
                        {
                            /* It is assumed that FreetTrial user should not work as regular
                            host.. So configured settings should not impact them */
                            Log.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - usertype");
                        }
                        else
                        {
                            // A named EventWaitHandle opens the existing system event if one with
                            // that name already exists. Setting this manual-reset event releases
                            // every thread waiting on that name.
                            EventWaitHandle gotEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);
                            gotEventWaitHandle.Set();

                            ConfigurationIniFile.GetInstance.Write("ipblocked", "0", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                            Log.WriteLogFile("Logout for ipblocked - usertype " + PredefinedGlobalEvents.GetInstance.EVENT_LOGOUT_FOR_IP_BLOCKED);

                            return;
                        }                        
                    }
                    /* Error: No such Active Token Found - in case of DH Error, "No such Active Token Found" error should be handled else it will cause invalid session */
                    else if (strWebExecptionResponse.Contains("Error: No such Active Token Found") || strWebExecptionResponse.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                    {
                        // LogoutRequired is written before the logout runs. The logout is invoked
                        // synchronously on the UI thread, and the return skips the user-type
                        // repopulation and the notification threads.
                        Log.WriteLogFile("Token got invalidated so calling logout the application");
                        ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            LogoutApplicationIncaseOfInvalidTokenValidation(false, "");
                        }));
                        return;
                    }
                }
                
                // The login state is read again after the request. If a logout happened in the
                // meantime, the values are not repopulated from the INI file.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    /* Get the same from INI file -- to avoid any mismatch.. as this Main thread and credentials validation call both update this field
                     * and can get mixed/populated twice */
                    PopulateUserTypeFromInI();
                }

                // Both notification threads start after every reply that did not return early
                // above, whether the request succeeded or failed.
                ThreadFunctions.CreateThread(new Action(UpdatePerformanceViewerJsonUserType), ref objListOfThreads.PerformanceViewerGetUserTypeThread);
                ThreadFunctions.CreateThread(new Action(UpdatePerformanceHostJsonUserType), ref objListOfThreads.PerformanceHostGetUserTypeThread);

                // The flag is set by ParseGetUserTypeURLResponse when the stored plan_desc differs
                // from the one received. LoginSuccess(false) then runs on its own thread.
                if (bUserAccountPlaneChanged)
                {
                    ThreadFunctions.CreateBoolParameterThread(new Action<bool>(GetInstance.LoginSuccess), ref GetInstance.objListOfThreads.LoginSucessThread, false);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ - GetUserInformation [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Works in two phases. The first deserializes the reply and stores the backup, parent,
        /// admin, creation-date and dc-flag values; if it throws, the catch checks for an
        /// invalid-token error and may log out and return. The second phase runs whenever a reply
        /// object exists. It stores the plan, the role flags, the account status and the broker,
        /// then passes the computer settings on.
        /// </summary>
        private void ParseGetUserTypeURLResponse(string response)
        {
            try
            {
                string strCurrentUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                bool bIsPaidUser = false;

                NewUserTypeJson objUserTypeJson = null;
                user_type_infoJson objUpdateUserInfo = null;

                try
                {
                    if (!string.IsNullOrEmpty(response))
                    {
                        // An empty response leaves objUserTypeJson null, so the second phase is
                        // skipped and nothing is written.
                        objUserTypeJson = JsonConvert.DeserializeObject<NewUserTypeJson>(response);

                        if (!string.IsNullOrEmpty(objUserTypeJson.message.user_type_info))
                        {
                            string strIsBackupPlanActivated = objUserTypeJson.message.is_backup_plan_activated;
                            string strIsBackupAvailable = objUserTypeJson.message.is_backup_user_registered;
                            string strParentPT = objUserTypeJson.message.parent_pt;

                            ConfigurationIniFile.GetInstance.Write("Backup_Plan_Activated", strIsBackupPlanActivated.ToString(), strCurrentUser);
                            ConfigurationIniFile.GetInstance.Write("Backup_User_Registered", strIsBackupAvailable.ToString(), strCurrentUser);
                            ConfigurationIniFile.GetInstance.Write("Parent_pt", strParentPT, strCurrentUser);

                            // user_type_info arrives as a JSON string nested inside the message.
                            // It is deserialized a second time and attached as user_type_info1,
                            // which the second phase reads.
                            objUpdateUserInfo = JsonConvert.DeserializeObject<user_type_infoJson>(objUserTypeJson.message.user_type_info);
                            objUserTypeJson.message.user_type_info1 = objUpdateUserInfo;

                            if (objUserTypeJson.message.userPreferences != null)
                            {
                                ConfigurationIniFile.GetInstance.Write("is_admin", objUserTypeJson.message.userPreferences.is_admin.ToString(), strCurrentUser);
                            }

                            try
                            {
                                string strReleaseNotesCreatedDate = objUserTypeJson.message.user_type_info1.parent_user_creation_date;
                                if (!string.IsNullOrEmpty(strReleaseNotesCreatedDate))
                                {
                                    // Only the text before the first space is stored. A value with
                                    // no space is stored whole, because Split then returns a
                                    // single element.
                                    string[] _date = strReleaseNotesCreatedDate.Split(' ');

                                    var strReleaseNotesCreatedDate1 = _date[0];
                                    if (!string.IsNullOrEmpty(strReleaseNotesCreatedDate1))
                                    {
                                        ConfigurationIniFile.GetInstance.Write("AccountCreatedDate", strReleaseNotesCreatedDate1, strCurrentUser);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ date parsing [" + ex.ToString() + "]");
                            }
                        }

                        /* If user type api is errored, this "dc_flags_avialable" field may not populate, so safeguard with "if-condition"..
                        This is added to support staggering feature on App start */
                        if (objUserTypeJson.message.backup_dcflags_available != null && objUserTypeJson.message.backup_dcflags_available.Count > 0)
                        {
                            var strSerializeObject = JsonConvert.SerializeObject(objUserTypeJson.message.backup_dcflags_available);
                            ConfigurationIniFile.GetInstance.Write("dc_string", strSerializeObject.ToString(), strCurrentUser);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch runs both when the reply is not user-type JSON, in which case
                    // objUserTypeJson is null, and when a later step throws after a successful
                    // deserialize. If the ErrorJson deserialize itself throws, control passes to
                    // the outer catch at the end.
                    bool bFoundAlreadyLogin = false;

                    // A response that is not user type JSON is read again as an error object; one
                    // with no error description gives an empty header.
                    string errorHeader = JsonConvert.DeserializeObject<ErrorJson>(response)?.errors?.FirstOrDefault()?.description ?? string.Empty;
                    if (errorHeader.Contains("Error: No such Active Token Found") || errorHeader.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                    {
                        bFoundAlreadyLogin = true;
                    }

                    // Runs only when the reply object exists and no token error was found yet. An
                    // UNAUTHORIZED status is only logged; any other status sets LogoutRequired to
                    // "1". The errors field is then parsed again as a list of dictionaries.
                    if (!bFoundAlreadyLogin && objUserTypeJson != null)
                    {
                        if (objUserTypeJson.status == "UNAUTHORIZED")
                        {
                            Log.WriteLogFile("Exception # GetUserInformation : UNAUTHORIZED");
                        }
                        else
                        {
                            ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", strCurrentUser);
                        }

                        if (!string.IsNullOrEmpty(objUserTypeJson.errors))
                        {
                            try
                            {
                                List<Dictionary<string, string>> objListMessages = JsonConvert.DeserializeObject<ErrorResponse>(response).errors;
                                if (objListMessages.Count > 0)
                                {
                                    // Only the first error dictionary is scanned. The first value
                                    // that contains either token-error text ends the loop.
                                    foreach (var iValue in objListMessages[0])
                                    {
                                        string strValue = iValue.Value.ToString();
                                        if (strValue.Contains("Error: No such Active Token Found") || strValue.Contains(GalviRio.Properties.strings.Strings_NoTokenFound))
                                        {
                                            bFoundAlreadyLogin = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                    // An invalid token while still logged in leads to a logout only when
                    // AutoUpdateConfigure is empty or "0" and ShowInvalidTokenPopup is "true".
                    // Whenever AutoUpdateConfigure is empty or "0", the method returns and skips
                    // the second phase. Any other AutoUpdateConfigure value falls through to the
                    // log line and the second phase.
                    if (bFoundAlreadyLogin && ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        string strAutoUpdateConfigure = string.Empty;
                        strAutoUpdateConfigure = ConfigurationIniFile.GetInstance.Read("AutoUpdateConfigure", "General Settings");
                        if (string.IsNullOrEmpty(strAutoUpdateConfigure) || strAutoUpdateConfigure == "0")
                        {
                            if (ConfigurationIniFile.GetInstance.Read("ShowInvalidTokenPopup", "General Settings") == "true")
                            {
                                ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", strCurrentUser);
                                Log.WriteLogFile("Logout initiated due to invalid token");
                                Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    // The remember-me logout runs on the UI thread. The threads
                                    // and cached lists are then stopped and cleared here, because
                                    // LogoutRememberMeUntick does not touch them.
                                    LogoutRememberMeUntick();
                                }));

                                ThreadFunctions.AbortThread(ref objListOfThreads.DequeueThread);
                                ThreadFunctions.AbortThread(ref objListOfThreads.SuiteWebsocketForRefreshThread);
                                ClearTreeViewItems();

                            }
                            else
                            {
                                Log.WriteLogFile("*****Ignoring Logout even though invalid token - Since UI is launched without user involement - GUT1");
                            }
                            return;
                        }
                        else
                        {
                            Log.WriteLogFile("AutoUpdateConfigure is true (GU), so not dispalying token inavalid alert");
                        }
                    }

                    Log.WriteLogFile("Exception # GetUserInformation 3: " + ex.Message);
                }

                try
                {
                    // Reached after a clean first phase and after a catch that did not return. An
                    // exception inside is logged together with the full response.
                    if (objUserTypeJson != null)
                    {
                        try
                        {

                            UpdateUserPreference(objUserTypeJson.message.userPreferences);
                            // The stored plan is read before it is overwritten, so a change can be
                            // detected. For example, stored "standard" and received "Enterprise"
                            // differ after lowercasing and set the change flag. An empty stored
                            // value, as on a first login, never sets it.
                            string strCurrentPlan = ConfigurationIniFile.GetInstance.Read("plan_desc", strCurrentUser);
                            string strCurrentUserType = GetCurrentuserType();

                            if (objUserTypeJson.message.user_type_info1.plan_desc != null)
                            {
                                if (!string.IsNullOrEmpty(strCurrentPlan) && strCurrentPlan.ToLower() != objUserTypeJson.message.user_type_info1.plan_desc.ToLower())
                                {
                                    Log.WriteLogFile("User account plan changed form [" + strCurrentPlan + "] to [" + objUserTypeJson.message.user_type_info1.plan_desc + "]");
                                    bUserAccountPlaneChanged = true;
                                }
                                if (!string.IsNullOrEmpty(strCurrentUserType) && strCurrentUserType.ToLower() != objUserTypeJson.message.user_type_info1.userType.ToLower())
                                {
                                    Log.WriteLogFile("User type changed.. current type [" + strCurrentUserType + "] and changed to [" + objUserTypeJson.message.user_type_info1.userType + "]");
                                }

                                // Plan description and plan name are stored in lowercase, matching
                                // the lowercased comparison above.
                                ConfigurationIniFile.GetInstance.Write("plan_desc", objUserTypeJson.message.user_type_info1.plan_desc.ToLower(), strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("plan_name", objUserTypeJson.message.user_type_info1.plan_name.ToLower(), strCurrentUser);

                                try
                                {
                                    // Only the enterprise plan writes the AWL entry. The key is
                                    // the user name, and the value is "1" only when sys_auth is
                                    // exactly "1", otherwise "0". Other plans leave that entry
                                    // unchanged.
                                    if (objUserTypeJson.message.user_type_info1.plan_desc.ToLower() == "enterprise")
                                    {
                                        Log.WriteLogFile("^^^GetUserInformation - sysauth [" + objUserTypeJson.message.userComputerSettings.sys_auth.ToString() + "]");
                                        if (objUserTypeJson.message.userComputerSettings.sys_auth == "1")
                                        {
                                            ConfigurationIniFile.GetInstance.Write(strCurrentUser, "1", "AWL");
                                        }
                                        else
                                        {
                                            ConfigurationIniFile.GetInstance.Write(strCurrentUser, "0", "AWL");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("Exception @ while reading comp_pref [" + ex.ToString() + "]");
                                }
                            }

                            // Each of the four known user types sets its own flag to "1" and the
                            // other role flags to "0". Any other type writes no role flags.
                            // GroupSubAdmin is read and written back, which turns any value other
                            // than "1" into "0"; for example, "yes" becomes "0".
                            if (objUserTypeJson.message.user_type_info1.userType.ToLower() == "sub user")
                            {
                                ConfigurationIniFile.GetInstance.Write("SubUser", "1", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("User", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("EntepriseUser", "1", "enterprise");

                                if (ConfigurationIniFile.GetInstance.Read("GroupSubAdmin", strCurrentUser) == "1")
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", strCurrentUser);
                                    Log.WriteLogFile("Logged in user is subuser and group admin role");
                                }
                                else
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strCurrentUser);
                                    Log.WriteLogFile("Logged in user is subuser, not a group admin role");
                                }
                            }
                            else if (objUserTypeJson.message.user_type_info1.userType.ToLower() == "user")
                            {
                                ConfigurationIniFile.GetInstance.Write("User", "1", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SubUser", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("EntepriseUser", "0", "enterprise");
                            }
                            else if (objUserTypeJson.message.user_type_info1.userType.ToLower() == "admin sub user")
                            {
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "1", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SubUser", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("User", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("EntepriseUser", "1", "enterprise");

                                if (ConfigurationIniFile.GetInstance.Read("GroupSubAdmin", strCurrentUser) == "1")
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", strCurrentUser);
                                    Log.WriteLogFile("Logged in user is subadmin and group admin role");
                                }
                                else
                                {
                                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strCurrentUser);
                                    Log.WriteLogFile("Logged in user is subAdmin, not a group admin role");
                                }
                            }
                            else if (objUserTypeJson.message.user_type_info1.userType.ToLower() == "super admin")
                            {
                                ConfigurationIniFile.GetInstance.Write("SuperAdmin", "1", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SubUser", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("User", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("SubAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", strCurrentUser);
                                ConfigurationIniFile.GetInstance.Write("EntepriseUser", "1", "enterprise");
                            }

                            // This is the same key that both logout methods clear.
                            ConfigurationIniFile.GetInstance.Write("AccountStatus", objUserTypeJson.message.user_type_info1.account_status, "General Settings");

                            // A case-insensitive "yes" marks the user as paid and writes PlanType.
                            // Any other value writes no PlanType, so the earlier value remains.
                            if (objUserTypeJson.message.user_type_info1.paid_subscription.ToLower() == "yes")
                            {
                                ConfigurationIniFile.GetInstance.Write("PlanType", "Paid User", "General Settings");
                                bIsPaidUser = true;

                                Log.WriteLogFile("RemotePC User paid_subscription: [" + objUserTypeJson.message.user_type_info1.paid_subscription + "] ");
                            }
                            else
                            {
                                bIsPaidUser = false;
                            }

                            ConfigurationIniFile.GetInstance.Write("ecomflag", objUserTypeJson.message.user_type_info1.ecomFlag, strCurrentUser);

                            //Trial subuser 
                            if (objUserTypeJson.message.user_type_info1.ecomFlag == "S" && !bIsPaidUser)
                            {
                                ConfigurationIniFile.GetInstance.Write("FreeSubUser", "1", strCurrentUser);
                            }

                            Log.WriteLogFile("broker_server [" + objUserTypeJson.message.user_type_info1.broker_server + "]");
                            // The broker is written only when it differs from the stored one. On a
                            // configured machine, ServiceStarted is then written "0" and, 100 ms
                            // later, "1"; the key ends at "1" but changes twice.
                            if (ConfigurationIniFile.GetInstance.Read("WB", "Broker") != objUserTypeJson.message.user_type_info1.broker_server)
                            {
                                ConfigurationIniFile.GetInstance.Write("WB", objUserTypeJson.message.user_type_info1.broker_server, "Broker");

                                /* Broker change should happen only on service restart, so service flap is reqiuered in case of conifgruation user */
                                if (IsMachineConfigured())
                                {
                                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "0", "General Settings");
                                    System.Threading.Thread.Sleep(100);
                                    ConfigurationIniFile.GetInstance.Write("ServiceStarted", "1", "General Settings");
                                }
                            }
                            else
                            {
                                Log.WriteLogFile("@@@@@ previous and current broker_server is same");
                            }

                            // The computer settings from the same reply are applied last, with
                            // true passed as the second argument.
                            UpdateUserComputerSettings(objUserTypeJson.message.userComputerSettings, true);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("E @ PGUT: [" + ex.ToString() + "][" + response + "]");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception # GetUserInformation 1: " + ex.ToString());
                }


            }
            catch (Exception ex)
            {
                // Anything thrown outside the inner handlers ends here. The full response and the
                // message are logged, and the INI file keeps whatever was written before the
                // exception.
                Log.WriteLogFile("Exception getting usertype from result: " + response);
                Log.WriteLogFile("Error-" + ex.Message);
                //Nothing to do. lets keep the default
            }
        }
        #endregion
        #endregion Methods
    }
}
