/*
 * Runs one login attempt for the main window on a background thread and turns the result into
 * window state, saved settings and helper threads. StartLoginThread holds lockStartLogin for the
 * whole attempt and calls m_rpcViewer.LoginAndDisplayHostList, then branches on the integer it
 * returns. Codes 1 and -3 open the host list and start many STA worker threads, while each
 * negative code shows its own message. A WebException instead carries a JSON error body whose
 * status and description pick the message. Control changes go through the Dispatcher, and the ini
 * Login flag written here gates later steps such as the codec threads and the configure prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ObriTo.Common;
using System.IO;
using System.Web;
using System.Net;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Timers;
using Microsoft.Win32;
using System.Web.Script.Serialization;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Management;
using Microsoft.Web.WebView2.Core;
using System.Web.Security;
using Microsoft.Web.WebView2.Wpf;
using RPSuiteProperties = ObriTo.Properties.strings;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
		
		#region Startlogin
        /// <summary>
        /// uName is the account name that is stored and used in lookups. pwd becomes
        /// m_viewerPassword for non-SSO logins, and ssouName becomes m_viewerUsername when
        /// bSSOLogin is set. u_name, u_password and serverComponent are passed unchanged to
        /// LoginAndDisplayHostList, which takes App.m_LoginPassword rather than pwd. The method
        /// does not return until the attempt has finished, including any modal dialog it opens, and
        /// it changes controls only through the Dispatcher.
        /// </summary>
        public void StartLoginThread(string uName, string pwd, string ssouName, string u_name, string u_password, ServerCommunicator serverComponent)
        {
            // Serializes whole attempts: a second call waits here until the first has finished its
            // branches, its finally block and the trailing steps. The worker threads started
            // inside are not covered by the lock and keep running after it is released.
            lock (lockStartLogin)
            {
                try
                {
                // FirstTimeLogin is set before anything else, and checkDeepFlag is always passed
                // as true to the login call below.
                FirstTimeLogin = true;
                    bool checkDeepFlag = true;

                        // With no viewer object nothing is sent to the server. The finally block
                        // and the steps after the try still run, including the topmost toggle, the
                        // Login-gated threads and the policy check.
                        if (null != m_rpcViewer)
                        {
                            try
                            {
                                // The tree, the selection and the cloned group list are emptied
                                // before the call, so a repeated login does not mix in hosts of
                                // the previous account. IsFreshLogin is set for the list fill that
                                // follows.
                                ClearHostsInTree();

                                IsFreshLogin = true;
                                SelectedNodes.Clear();
                                ClonedObsColGrpHostListData.Clear();
                                int nRet = 0;

                                RPCSuiteLog.WriteLogFile("^^^^Application login start");
                                // Fills OnlineList, InsessionList, OfflineList, m_isNewAccount and
                                // m_currentHostList through ref parameters and returns a status
                                // code that selects one branch below. It receives
                                // App.m_LoginPassword, which the success branch refreshes from the
                                // password box afterwards.
                                nRet = m_rpcViewer.LoginAndDisplayHostList(MACID, uName, App.m_LoginPassword, ref OnlineList, ref InsessionList, ref OfflineList, ref m_isNewAccount, ref m_currentHostList, u_name, u_password, checkDeepFlag, bSSOLogin, serverComponent);
                                RPCSuiteLog.WriteLogFile("^^^^Application login end");

                                bool isUsrLog = false;
                                // Codes 1 and -3 both count as success for the window and the
                                // helper threads. Only code 1 also runs the block after this
                                // chain: the e-commerce grid, the codec connection, the viewer
                                // launch and the logout and backup event threads. For example,
                                // with -3 the host list is shown but the logout event thread is
                                // not restarted.
                                if (nRet == 1 || nRet == -3)
                                {

                                // The recording path lookup runs on its own STA thread so the
                                // login path does not wait for it. The thread is held only in a
                                // local, so nothing here can abort it later.
                                Thread thSettings = new Thread(() => GetAndSetAutoRecordingPath());
                                thSettings.SetApartmentState(ApartmentState.STA);
                                thSettings.Start();

                                // Login=true in the DesktopIconClick section gates
                                // AutoLoginEnableAuthentication, the viewer launch check, the
                                // configure prompt and the codec and registration threads near the
                                // end. Several failure paths write false to the same key.
                                ini.Write("Login", "true", "DesktopIconClick");
                                // The shared CQJson instance is emptied before DequeueJsonThread
                                // is restarted further down, so the new dequeue thread starts on a
                                // cleared store.
                                ObriTo.Common.CQJson.GetInstance.ClearJson();
                                App.LoginFirstTime = true;
                                // previousAccount must be read here, before the Username key is
                                // overwritten with uName after the Invoke below. Reading it
                                // afterwards would compare against the new value.
                                previousAccount = ini.Read("Username", "DesktopIconClick");
                                // Invoke, unlike BeginInvoke, waits for the UI work to finish, so
                                // the password copy and grid switch are complete before this
                                // thread writes Username and reads settings. The null-conditional
                                // calls skip the whole block when there is no current Application
                                // or Dispatcher.
                                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        RPCSuiteLog.WriteLogFile("PreviousAccount [" + previousAccount + "] Current account ["+username.Text.ToString()+"]");
                                        // Switching accounts resets MinimizeTray to 0 in General
                                        // Settings and reapplies the tray state, so the previous
                                        // account's tray preference does not carry over. For
                                        // example, stored userA and typed userB resets it, while
                                        // the same name leaves it alone.
                                        if (previousAccount != username.Text.ToString())
                                        {
                                            ini.Write("MinimizeTray", "0", "General Settings");
                                            ShowTrayORHide();
                                        }
                                        // The typed password is copied into m_viewerPassword and
                                        // App.m_LoginPassword, and then the box is wiped. For
                                        // non-SSO logins m_viewerPassword is overwritten with pwd
                                        // a little later, so SSO logins are the ones that keep
                                        // this copy.
                                        m_viewerPassword = string.Copy(password.Password);
                                        App.m_LoginPassword = string.Copy(password.Password);
                                        password.Password = string.Empty;
                                        Trustedwindow_Grid.Visibility = Visibility.Collapsed;
                                    }
                                    catch (Exception ex) { }
                                    // These lines sit outside the try, so the grid switch to the
                                    // loading view still happens when the block above throws. A
                                    // throw here instead escapes Invoke and reaches the outer
                                    // handlers.
                                    Username = username.Text.ToString();

                                    LoggedInGrid.Visibility = Visibility.Collapsed;
                                    ComputersLoadGrid.Visibility = Visibility.Visible;
                                    LoginGrid.Visibility = Visibility.Collapsed;
                                    SignUpNowGrid.Visibility = Visibility.Collapsed;
                                    UpdateComputerLoadingVisibility(true);
                                }));

                                // Stores the uName parameter, not the textbox text. The ecomflag
                                // lookup below uses the same uName as a section name, and the
                                // shortcut code reads this key to find the current user's proxy
                                // topic.
                                ini.Write("Username", uName, "DesktopIconClick");
                                
                                isUsrLog = true;

                                try
                                {
                                    // Only the exact values 1 and 2 change App.bDeep. Any other
                                    // value, including an empty read, leaves the previous
                                    // App.bDeep in place rather than resetting it. For example,
                                    // DeepIntegration '0' after an earlier '2' keeps bDeep at 2.
                                    if (ini.Read("DeepIntegration", "General Settings") == "1")
                                    {
                                        App.bDeep = 1;
                                    }
                                    else if (ini.Read("DeepIntegration", "General Settings") == "2")
                                    {
                                        App.bDeep = 2;
                                    }
                                }
                                catch (Exception) { }

                                RPCSuiteLog.WriteLogFile("GetUserType Start");
                                GetUserType();
                                RPCSuiteLog.WriteLogFile("GetUserType End");
                                // Non-SSO logins keep uName and pwd as the viewer credentials. SSO
                                // logins take ssouName as the user and leave m_viewerPassword as
                                // the copy taken from the password box in the Invoke above.
                                if (!bSSOLogin)
                                {
                                    m_viewerUsername = uName;
                                    m_viewerPassword = pwd;
                                }
                                else
                                {
                                    m_viewerUsername = ssouName;
                                }
                                // GetGroupListFromBroker is called synchronously, so the tree
                                // build queued next is only queued after this call has returned.
                                GetGroupListFromBroker(false);
                                
                                // BeginInvoke queues the work and returns at once. Items queued at
                                // the same Normal priority run in the order queued, so this tree
                                // build runs before the free-trial grid, the expand icon update
                                // and the final bFreshLogin reset that are queued later.
                                Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                    new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        InitHostTree();

                                        CompleteListCheck_test();

                                        

                                        SelectedListName.Text = RPSuiteProperties.String_AlwaysOnRemote;
                                    })
                                        );
                                RPCSuiteLog.WriteLogFile("*****Before IsVirtualizingProperty");
                                // List virtualization is switched on for GroupHostListView unless
                                // IsCodecViewerWindows7 returns true. The current value is read
                                // first and set only when it is not already true. Invoke blocks
                                // until the UI thread has applied it, and any exception is
                                // swallowed.
                                if (IsCodecViewerWindows7() == false)
                                {
                                    try
                                    {
                                        System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                                        {
                                            if ((bool)GroupHostListView.GetValue(VirtualizingPanel.IsVirtualizingProperty) != true)
                                                GroupHostListView.SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
                                        }));
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                                RPCSuiteLog.WriteLogFile("*****Before SetScrollUnitPropertyAsItem");
                                SetScrollUnitPropertyAsItem();
                                RPCSuiteLog.WriteLogFile("*****After SetScrollUnitPropertyAsItem");
                                // The trial grids are considered only for the product name
                                // compared here, and only for normal users or super admins.
                                // ShowFreeTrialGrid always runs in that case, and the no-configure
                                // variant is added when the trimmed ServiceType is 2 or 3 and
                                // ServiceStarted is 1. For example, ServiceType ' 3 ' with
                                // ServiceStarted '1' shows both, while ServiceType '1' shows only
                                // the first.
                                if ("RemotePC" == App.ProductName)
                                {
                                    if (App.IsUser || App.IsSuperAdmin)
                                    {
                                        Dispatcher.BeginInvoke(
                                            System.Windows.Threading.DispatcherPriority.Normal,
                                                new System.Windows.Forms.MethodInvoker(() =>
                                                {
                                                    ShowFreeTrialGrid();

                                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                    {
                                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                                            {
                                                            ShowFreeTrialWithoutConfigureGrid();
                                                            RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid-SL");
                                                        }
                                                    }

                                                })
                                                    );
                                    }
                                }
                                RPCSuiteLog.WriteLogFile("****After freetrail grid show");
                                //Json dequeue thread
                                try
                                {
                                    // DequeueThread is a field, so a repeated login aborts the
                                    // instance still running before starting a new one, and the
                                    // field holds one instance at a time. Failures are logged and
                                    // do not stop the rest of the success path.
                                    if (DequeueThread != null && DequeueThread.IsAlive)
                                    {
                                        DequeueThread.Abort();
                                    }
                                    DequeueThread = new Thread(DequeueJsonThread);
                                    DequeueThread.SetApartmentState(ApartmentState.STA);
                                    DequeueThread.Start();
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("exception while StartLogin - DequeueThread [" + e.ToString() + "]");
                                }

                                // The condition is true unless ServiceType is 2 or 3 and
                                // ServiceStarted is 1 at the same time. For example, ServiceType
                                // '2' with ServiceStarted '0' takes the auto-refresh socket
                                // thread, while ServiceType '2' with ServiceStarted '1' takes
                                // RestartWebSocket(false). Each branch aborts a live thread in its
                                // own field first, but leaves the other branch's thread untouched.
                                if (!(ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") || (!(ini.Read("ServiceStarted", "General Settings").Trim() == "1")))
                                {
                                    if (null != SuiteWebsocketForRefreshThread && SuiteWebsocketForRefreshThread.IsAlive)
                                        SuiteWebsocketForRefreshThread.Abort();

                                    SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                                    SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                                    SuiteWebsocketForRefreshThread.Start();
                                }
                                else
                                {
                                    if (null != RestartWebSocketThread && RestartWebSocketThread.IsAlive)
                                        RestartWebSocketThread.Abort();

                                    RestartWebSocketThread = new Thread(() => RestartWebSocket(false));
                                    RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                                    RestartWebSocketThread.Start();
                                }



                                Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                    new System.Windows.Forms.MethodInvoker(() =>
                                    {

                                        // Normal users get no expand or collapse icon, and every
                                        // other account type does. bFreshLogin is set true in this
                                        // queued item and set back to false by the item queued
                                        // near the end of the method, which runs after this one.
                                        if (!(App.IsUser))
                                        {
                                            this.ExpandCollapseIcon.Visibility = Visibility.Visible;//collapse icon
                                        }
                                        else
                                        {
                                            this.ExpandCollapseIcon.Visibility = Visibility.Collapsed;//collapse icon
                                        }

                                        bFreshLogin = true;
                                    })
                                        );


                                // CheckForRM, PopulateUsername, ShowSuspendedMessage and
                                // CallCodecUpdate start from locals rather than fields. Unlike
                                // DequeueThread, they are not aborted when another login runs, and
                                // each is started once per successful attempt.
                                Thread recordCheckerThread = new Thread(CheckForRM);
                                recordCheckerThread.SetApartmentState(ApartmentState.STA);
                                recordCheckerThread.Start();

                                Thread checkForUsernameThread = new Thread(PopulateUsername);
                                checkForUsernameThread.SetApartmentState(ApartmentState.STA);
                                checkForUsernameThread.Start();

                                try
                                {
                                    // ShowSettingIcon and CheckForAudioDevice are wrapped
                                    // separately, so a failure to create or start one does not
                                    // stop the other or the threads after them.
                                    Thread thCheckForSettingIcon = new Thread(ShowSettingIcon);
                                    thCheckForSettingIcon.SetApartmentState(ApartmentState.STA);
                                    thCheckForSettingIcon.Start();
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while checking CheckForAudioDevice - StartLogin [" + e.ToString() + "]");
                                }

                                try
                                {
                                    Thread thCheckForAudioDevice = new Thread(CheckForAudioDevice);
                                    thCheckForAudioDevice.SetApartmentState(ApartmentState.STA);
                                    thCheckForAudioDevice.Start();
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception while checking CheckForAudioDevice - StartLogin [" + e.ToString() + "]");
                                }

                                Thread thShowSuspendedMessage = new Thread(ShowSuspendedMessage);
                                thShowSuspendedMessage.SetApartmentState(ApartmentState.STA);
                                thShowSuspendedMessage.Start();

                                Thread checkForCodecUpdate = new Thread(CallCodecUpdate);
                                checkForCodecUpdate.SetApartmentState(ApartmentState.STA);
                                checkForCodecUpdate.Start();


                                // IsWindows7andAbove and IsWindows10andAbove run as separate STA
                                // threads started in that order. Nothing waits for either to
                                // finish before the login continues.
                                Thread isWndows7thread = new Thread(IsWindows7andAbove);

                                isWndows7thread.SetApartmentState(ApartmentState.STA);
                                isWndows7thread.Start();

                        
                                Thread isWndows10thread = new Thread(IsWindows10andAbove);

                                isWndows10thread.SetApartmentState(ApartmentState.STA);
                                isWndows10thread.Start();


                                // Login was written as true earlier in this branch.
                                // AutoLoginEnableAuthentication starts only when the service is
                                // type 2 or 3 and started, PlanType is exactly 'Free User', and
                                // App.LAccountType() returns '1'. PlanType is not trimmed, so a
                                // trailing space fails the match.
                                if (ini.Read("Login", "DesktopIconClick") == "true")
                                {
                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    {
                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                                        {
                                            Thread thEnableAuth = new Thread(AutoLoginEnableAuthentication);
                                            thEnableAuth.SetApartmentState(ApartmentState.STA);
                                            thEnableAuth.Start();
                                        }
                                    }
                                }
                                try
                                {
                                    RPCSuiteLog.WriteLogFile("calling - GetFreeTrailDays Thread");
                                    // GetFreeTrailDays runs in the background. A failure to start
                                    // it is logged and the login continues.
                                    Thread thrFreeTrailDays = new Thread(GetFreeTrailDays);
                                    if (thrFreeTrailDays != null)
                                    {
                                        thrFreeTrailDays.SetApartmentState(ApartmentState.STA);
                                        thrFreeTrailDays.Start();
                                    }
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("exception while StartLogin - GetFreeTrailDays [" + e.ToString() + "]");
                                }
                                

                                try
                                {
                                    // Writes 0 to the List key in General Settings, which the log
                                    // text in the catch describes as making the online tab the
                                    // default. A failure only logs.
                                    ini.Write("List", "0", "General Settings");
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to Set \"online\" as default tab.");
                                }

                                Thread LaunchThreads = new Thread(LaunchRequiredThreads);
                                LaunchThreads.SetApartmentState(ApartmentState.STA);
                                LaunchThreads.Start();                               

                                try
                                {
                                    // AccountStatusChangeEventThread follows the same
                                    // abort-and-restart rule as the dequeue thread, so repeated
                                    // logins keep one waiter in the field.
                                    if (AccountStatusChangeEventThread != null && AccountStatusChangeEventThread.IsAlive)
                                    {
                                        AccountStatusChangeEventThread.Abort();
                                    }
                                    AccountStatusChangeEventThread = new Thread(WaitForAccountStatusChangeEvent);
                                    AccountStatusChangeEventThread.SetApartmentState(ApartmentState.STA);
                                    AccountStatusChangeEventThread.Start();
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("exception while Login - AccountStatusChangeEventThread [" + e.ToString() + "]");
                                }
                                // TrayStatusUpdateThread, SaveusernameInXML and ShowUpperGridIcons
                                // start without their own try blocks. An exception from one of
                                // them reaches the inner catch(Exception) below, which clears the
                                // form and writes Login as false even though it was written true
                                // above.
                                Thread uAccessMonitorThread = new Thread(TrayStatusUpdateThread);
                                uAccessMonitorThread.SetApartmentState(ApartmentState.STA);
                                uAccessMonitorThread.Start();

                                Thread UsernameStorage = new Thread(SaveusernameInXML);
                                UsernameStorage.SetApartmentState(ApartmentState.STA);
                                UsernameStorage.Start();

                                Thread topMoreControllersThread = new Thread(ShowUpperGridIcons);
                                topMoreControllersThread.SetApartmentState(ApartmentState.STA);
                                topMoreControllersThread.Start();

                                // ShortcutThread is replaced like the other field threads, and it
                                // starts only after the login state above has been saved to the
                                // ini.
                                if (null != ShortcutThread && ShortcutThread.IsAlive)
                                    ShortcutThread.Abort();
                                ShortcutThread = new Thread(ShortcutClickBeforeLoginVerifyThread);
                                ShortcutThread.SetApartmentState(ApartmentState.STA);
                                ShortcutThread.Start();

                            }
                            else
                                if (nRet == -1)
                            {
                                // For code -1, the no-internet message goes to LoginErrorText. For
                                // SSO logins the SSO button is also re-enabled and the same text
                                // is copied to SSOLoginErrorText. This branch does not write the
                                // Login key, so it keeps its earlier value.
                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            LoginErrorText.Text = RPSuiteProperties.String_MakeSureInternet;
                                            LoginErrorText.Visibility = Visibility.Visible;
                                            RPCSuiteLog.WriteLogFile("No Internet Connection");
                                            if (bSSOLogin)
                                            {
                                                EnableSSOLoginButton();
                                                SSOLoginErrorText.Text = LoginErrorText.Text;
                                                SSOLoginErrorText.Visibility = Visibility.Visible;
                                            }

                                        })
                                            );
                            }
                            else
                                    if (nRet == -2)
                            {

                                // Code -2 follows the same pattern as -1 with the older-version
                                // message. The log line is written from the login thread at once,
                                // possibly before the queued UI update has run.
                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            LoginErrorText.Text = RPSuiteProperties.String_DownloadOlderVersion;
                                            LoginErrorText.Visibility = Visibility.Visible;
                                            if (bSSOLogin)
                                            {
                                                EnableSSOLoginButton();
                                                SSOLoginErrorText.Text = RPSuiteProperties.String_DownloadOlderVersion;
                                                SSOLoginErrorText.Visibility = Visibility.Visible;
                                            }

                                        })
                                            );
                                RPCSuiteLog.WriteLogFile("Please download an older version of RemotePC for using this account.");
                            }
                            else
                                        if (nRet == -4)
                            {
                                // Code -4 always re-enables the SSO button and shows the
                                // invalid-address message on both the normal and the SSO error
                                // text, whether or not bSSOLogin is set.
                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            EnableSSOLoginButton();
                                            SSOLoginErrorText.Text = LoginErrorText.Text = RPSuiteProperties.String_InvalidEmailAddress;
                                            LoginErrorText.Visibility = Visibility.Visible;
                                            SSOLoginErrorText.Visibility = Visibility.Visible;
                                        })
                                            );
                                RPCSuiteLog.WriteLogFile("Invalid Email");
                                
                            }
                            else
                                            if (nRet == -5)
                            {
                                // Code -5 sets the text but keeps LoginErrorText collapsed, so no
                                // message is visible and only the log records the old account.
                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            LoginErrorText.Text = "Old User Account";
                                            LoginErrorText.Visibility = Visibility.Collapsed;
                                        })
                                            );
                                RPCSuiteLog.WriteLogFile("Old User Account");

                            }
                            else if (nRet == -6)
                            {
                                // Code -6 shows the trusted device grid instead of an error and
                                // hides the sign-up grid. CollapseTrustedBanner then runs on its
                                // own thread.
                                RPCSuiteLog.WriteLogFile("User enabled trusted device option : Showing trusted window");
                                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            Trustedwindow_Grid.Visibility = Visibility.Visible;
                                            SignUpNowGrid.Visibility = Visibility.Collapsed;
                                        })
                                );

                                Thread thrTrusteWin = new Thread(CollapseTrustedBanner);
                                thrTrusteWin.SetApartmentState(ApartmentState.STA);
                                thrTrusteWin.Start();
                            }
                            else if (nRet == -7)
                            {
                                // Code -7 ends the method. The shortcut module processes are
                                // killed, and return leaves from inside the try. The finally block
                                // still resets the cursor and loginClicked, but the topmost
                                // toggle, the WndProc hook, the Login-gated threads, the policy
                                // thread and the App.isFreshLogin reset are skipped. A failure to
                                // kill one process ends the loop for the rest and is logged.
                                RPCSuiteLog.WriteLogFile("[SLT] : 2Factor authentication popup win closed.");
                                try
                                {
                                    foreach (Process p in Process.GetProcessesByName("RemotePCShortcut"))
                                    {
                                        p.Kill();
                                    }
                                }
                                catch (Exception ex) { RPCSuiteLog.WriteLogFile("E @ KillShortcutModule @ 2FA cancelled ["+ex.ToString()+"]"); }
                                return;

                            }
                            else if (nRet == -8)
                            {
                                try
                                {
                                    // Code -8 shows a modal dialog from the login thread itself.
                                    // ShowDialog blocks here, with lockStartLogin still held,
                                    // until the user closes it, and then the field is cleared. The
                                    // flow then continues to the shortcut and banner steps like
                                    // the other failure codes.
                                    MonitorMsg = new MultipleMonitorMsg(RPSuiteProperties.String_TwoStepVerification);
                                    MonitorMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    MonitorMsg.ShowDialog();
                                    if (MonitorMsg != null)
                                    {
                                        MonitorMsg = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Exception : 2FA sub user window.");
                                }
                                RPCSuiteLog.WriteLogFile("[SLT] : 2Factor authentication call for sub user.");
                            }
                            else if (nRet == -9)
                            {
                                // Codes -9, -10, -13 and -14 follow the same pattern. The message
                                // goes to LoginErrorText, and for SSO logins only, the SSO button
                                // is re-enabled and a message is set on SSOLoginErrorText. For -9
                                // the SSO text uses a different resource than the normal text.
                                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    LoginErrorText.Text = RPSuiteProperties.String_PreferenceTwoStepUpdatedAccount;
                                    LoginErrorText.Visibility = Visibility.Visible;
                                    if (bSSOLogin)
                                    {
                                        EnableSSOLoginButton();
                                        SSOLoginErrorText.Text = RPSuiteProperties.String_PreferenceForTwoStep;
                                        SSOLoginErrorText.Visibility = Visibility.Visible;
                                    }
                                })
                                );
                                RPCSuiteLog.WriteLogFile("[SLT] : Retun result : 2FA Status has been changed");
                            }
                            else if (nRet == -10)
                            {
                                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    LoginErrorText.Text = RPSuiteProperties.String_AccountCancelled;
                                    LoginErrorText.Visibility = Visibility.Visible;
                                    if (bSSOLogin)
                                    {
                                        EnableSSOLoginButton();
                                        SSOLoginErrorText.Text = RPSuiteProperties.String_AccountCancelled;
                                        SSOLoginErrorText.Visibility = Visibility.Visible;
                                    }
                                })
                                );
                                RPCSuiteLog.WriteLogFile("[SLT] : Suite Login : Account cancelled.");
                            }
                            else if (nRet == -11)
                            {
                                // Code -11 marks the session as logged out in the ini, clears the
                                // shortcut-ready flag and pushes login-false codec values on a
                                // separate thread. The queued UI step clears the password, then,
                                // depending on bSSOLogin, shows the expired-SSO or the
                                // cannot-connect message and empties and focuses the matching user
                                // name box.
                                RPCSuiteLog.WriteLogFile("Login Failed -11");
                                ini.Write("Login", "false", "DesktopIconClick");
                                ini.Write("ShortcutConnectioneventReady", "0", "General Settings");

                                Thread thrUpdateCodecValues = new Thread(UpdateCodecValuesForLoginFalse);
                                thrUpdateCodecValues.SetApartmentState(ApartmentState.STA);
                                thrUpdateCodecValues.Start();

                                Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {

                                            password.Password = "";
                                            if (bSSOLogin)
                                            {
                                                EnableSSOLoginButton();
                                                SSOLoginErrorText.Text = RPSuiteProperties.String_SSOExpired;
                                                SSOLoginErrorText.Visibility = Visibility.Visible;

                                                ssousername.Text = "";
                                                ssousername.Focus();

                                            }
                                            else
                                            {
                                                LoginErrorText.Text = RPSuiteProperties.String_UnableConnectRemotePCServerTry;
                                                LoginErrorText.Visibility = Visibility.Visible;

                                                username.Text = "";
                                                username.Focus();
                                            }
                                        })
                                            );
                                RPCSuiteLog.WriteLogFile("[SLT] : No Internet connection : WebExceptionStatus.Timeout.");
                            }
                            else if (nRet == -12)
                            {

                                // Code -12 concerns SSO only: the SSO error text is set and the
                                // normal LoginErrorText is left as it was.
                                Dispatcher.BeginInvoke(
                                       System.Windows.Threading.DispatcherPriority.Normal,
                                           new System.Windows.Forms.MethodInvoker(() =>
                                           {
                                               EnableSSOLoginButton();
                                               SSOLoginErrorText.Text = RPSuiteProperties.String_NotSSOEnabled;
                                               SSOLoginErrorText.Visibility = Visibility.Visible;

                                           })
                                               );
                                RPCSuiteLog.WriteLogFile("Your account is not Single Sign-On enabled. Sign in to non-SSO account or contact admin to enable Single Sign-On.");
                            }
                            else if (nRet == -13)
                            {
                                RPCSuiteLog.WriteLogFile("[SLT] : 2Factor authentication was disabled.");
                                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    LoginErrorText.Visibility = Visibility.Visible;
                                    LoginErrorText.Text = RPSuiteProperties.String_TwoStepDisabled;
                                    if (bSSOLogin)
                                    {
                                        EnableSSOLoginButton();
                                        SSOLoginErrorText.Text = RPSuiteProperties.String_TwoStepDisabled;
                                        SSOLoginErrorText.Visibility = Visibility.Visible;
                                    }
                                })
                                );

                            }
                            else if (nRet == -14)
                            {
                                RPCSuiteLog.WriteLogFile("parent account free trail expired");
                                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                                {
                                    LoginErrorText.Visibility = Visibility.Visible;
                                    LoginErrorText.Text = RPSuiteProperties.String_ParentAccountFTExpired;
                                    if (bSSOLogin)
                                    {
                                        EnableSSOLoginButton();
                                        SSOLoginErrorText.Text = RPSuiteProperties.String_ParentAccountFTExpired;
                                        SSOLoginErrorText.Visibility = Visibility.Visible;
                                    }
                                })
                                );
                            }
                            else
                            {
                                // Any code not handled above, such as 0 or an unknown positive
                                // value, is treated as bad credentials. Login is written false and
                                // codec performance data is refreshed. When the service is type 2
                                // or 3 and started, unattended access is disabled and the setup
                                // text is reset before the invalid address or password message is
                                // shown.
                                ini.Write("Login", "false", "DesktopIconClick");
                                ini.Write("ShortcutConnectioneventReady", "0", "General Settings");

                                Thread thrUpdateCodecDetails = new Thread(UpdatePerformanceCodec);
                                thrUpdateCodecDetails.SetApartmentState(ApartmentState.STA);
                                thrUpdateCodecDetails.Start();

                                if (!isUsrLog)
                                {
                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    {
                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                        {
                                            DisableUnAttendedAccess(true, true);
                                            m_isUAccessSetup = false;
                                            SetupUAccessContent = RPSuiteProperties.String_ConfigureNow;

                                            Thread thrcodecHostDisabled = new Thread(CodecHostDisabled);

                                            thrcodecHostDisabled.SetApartmentState(ApartmentState.STA);
                                            thrcodecHostDisabled.Start();

                                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                        }
                                    }
                                }
                        

  

                                Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                    new System.Windows.Forms.MethodInvoker(() =>
                                    {
                                        EnableSSOLoginButton();
                                        LoginErrorText.Text = RPSuiteProperties.String_InvalidEmailAddressPassword;
                                        LoginErrorText.Visibility = Visibility.Visible;
                                    })
                                        );
                                RPCSuiteLog.WriteLogFile("Invalid Email or password");

                            }
                            // Only code 1 runs this block, and -3 skips it. ecomflag is read from
                            // an ini section named after uName, and AccountStatus from General
                            // Settings.
                            if (nRet == 1)
                            {

                                string ecomflag = ini.Read("ecomflag", uName);
                                string strCountStatus = ini.Read("AccountStatus", "General Settings");
                                RPCSuiteLog.WriteLogFile("RPCSuite : Login : ecomflag [" + uName + "]" + ecomflag + "]");
                                if ("RemotePC" == App.ProductName)
                                {

                                    // The one-time connect grid is considered only while LoginGrid
                                    // is collapsed, which the synchronous Invoke in the success
                                    // branch has already done. Either case ('Y', or 'S' with
                                    // AccountStatus 'Y') makes AlwaysOnRPCGrid span 2 columns, and
                                    // DeepIntegration 1 or 2 decides whether
                                    // ConnectOneTimeRPCGridDeep is visible. For example, ecomflag
                                    // 'S' with AccountStatus 'N' leaves both grids untouched.
                                    Dispatcher.BeginInvoke(
                                     System.Windows.Threading.DispatcherPriority.Normal,
                                         new System.Windows.Forms.MethodInvoker(() =>
                                         {
                                             if (ecomflag == "Y" && LoginGrid.Visibility == System.Windows.Visibility.Collapsed)
                                             {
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

                                             }
                                             else if (ecomflag == "S" && strCountStatus == "Y" && LoginGrid.Visibility == System.Windows.Visibility.Collapsed)
                                             {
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
                                             }
                                         })
                                             );
                                }

                                // For DeepIntegration 1 and 2, a new codec connection task
                                // replaces the old one. Cancel only signals the old token, so a
                                // task already running keeps going unless the code it runs
                                // observes that token. The token passed to the Task constructor
                                // matters only if it is cancelled before the task starts.
                                if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                                {
                                    RPCSuiteLog.WriteLogFile("CodecConnectionThread @ StartLogin2()");
                                    try
                                    {
                                        if (CodecConnectionTask != null && CodecConnectionTask.Status == TaskStatus.Running)
                                        {
                                            CodecCancellationTokenSource.Cancel();
                                        }
                                        CodecCancellationTokenSource = new CancellationTokenSource();
                                        CodecCancellationToken = CodecCancellationTokenSource.Token;
                                        CodecConnectionTask = new Task(() => CodecConnection(), CodecCancellationToken);
                                        CodecConnectionTask.Start();
                                    }
                                    catch (Exception e)
                                    {
                                        RPCSuiteLog.WriteLogFile("E @ CodecConnection - 1 [" + e.ToString());
                                    }
                                }

                                // An empty or '0' DeepIntegration means no deep mode. In that
                                // case, CodecViewerLaunchSwitch '1' opens the performance viewer
                                // by calling its click handler directly with null arguments. For
                                // the product name compared here, the call also needs Login 'true'
                                // and the user's NotNow key equal to '1'. Other product names
                                // launch without those checks.
                                string friipopup = string.Empty;
                                friipopup = ini.Read("DeepIntegration", "General Settings");
                                if (string.IsNullOrEmpty(friipopup) || friipopup == "0")
                                {
                                    try
                                    {
                                        string CodecViewerLaunchSwitch = ini.Read("CodecViewerLaunchSwitch", "General Settings");
                                        RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH StartLogin:" + CodecViewerLaunchSwitch);
                                        if (CodecViewerLaunchSwitch == "1")
                                        {
                                            if ("RemotePC" == App.ProductName)
                                            {
                                                string strCurUserName = ini.Read("Username", "DesktopIconClick");
                                                if (ini.Read("Login", "DesktopIconClick") == "true" && ini.Read("NotNow", strCurUserName) == "1")
                                                {
                                                    RPCPerformanceLabel_MouseDown(null, null);
                                                }
                                            }
                                            else
                                            {
                                                RPCPerformanceLabel_MouseDown(null, null);
                                            }
                                          
                                            RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH set to 1 ,launched successfully");
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH value is 0 ,so not launching");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        RPCSuiteLog.WriteLogFile("Exception while launching performance Viewer [" + e.ToString() + "]");
                                    }
                                }
                                
                                try
                                {
                                    // The logout and backup-activate waiters are restarted only
                                    // for code 1, each replacing a live instance in its field. A
                                    // failure to start one is logged and does not stop the other.
                                    if (LogoutEventThread != null && LogoutEventThread.IsAlive)
                                    {
                                        LogoutEventThread.Abort();
                                    }
                                    LogoutEventThread = new Thread(WaitForLogoutEvent);
                                    LogoutEventThread.SetApartmentState(ApartmentState.STA);
                                    LogoutEventThread.Start();
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("SLT - WaitForLogoutEvent [" + e.ToString() + "]");
                                }

                                try
                                {
                                    if (BackupActivateEventThread != null && BackupActivateEventThread.IsAlive)
                                    {
                                        BackupActivateEventThread.Abort();
                                    }
                                    BackupActivateEventThread = new Thread(WaitForBackupActivateEvent);
                                    BackupActivateEventThread.SetApartmentState(ApartmentState.STA);
                                    BackupActivateEventThread.Start();
                                }
                                catch (Exception e)
                                {
                                    RPCSuiteLog.WriteLogFile("E - BackupActivateEventThread [" + e.ToString() + "]");
                                }
                            }
                            // The steps from here on run for every status code except -7,
                            // including failure codes such as -1, because they follow the whole
                            // branch chain. UpdateMACIDWithSerialNumber(true) runs only for the
                            // product name compared here.
                            if (App.ProductName == "RemotePC")
                            {
                                RPCSuiteLog.WriteLogFile("StartLoginThread --> UpdateMACIDWithSerialNumber Initiated");
                                UpdateMACIDWithSerialNumber(true);
                            }

                            try
                            {
                                // CreateCoreviewerPipe runs before the shortcut check. If it
                                // throws, the shortcut handling, including the ShortcutLaunch
                                // reset, is skipped and the error is logged.
                                CreateCoreviewerPipe();
                                string strLaunchFromShortCut = ini.Read("ShortcutLaunch", "General Settings");
                                string strShortcutHostProxyTopic = ini.Read("ShortCutProxyTopic", "ShortCutHost");
                                // The current user's proxy topic is looked up with the stored user
                                // name as key in the AT section. It therefore depends on the
                                // Username key written in the success branch, and after a failed
                                // login it reflects the user stored earlier.
                                string strProxyTopicCurrentUser = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");
                                RPCSuiteLog.WriteLogFile("ShortcutHostProxyTopic [" + strShortcutHostProxyTopic + "]");
                                RPCSuiteLog.WriteLogFile("proxy_topic [" + strProxyTopicCurrentUser + "]");
                                // Shortcut handling runs when the app was started with the
                                // shortcut command parameter or when ShortcutLaunch is '1'. The
                                // host's proxy topic is compared first with the user's own topic,
                                // then with the parent topic from Parent_pt, and a match on either
                                // sets the RPCStartShortcut event. For example, a host topic equal
                                // to the parent topic but not the user's own still starts the
                                // shortcut.
                                if (App.bShortcutCmdParam || strLaunchFromShortCut == "1")
                                {
                                    // If either topic is empty, no event is set and the
                                    // ShortCutHost keys are left as they are, but ShortcutLaunch
                                    // is still reset to 0.
                                    if (!string.IsNullOrEmpty(strShortcutHostProxyTopic) && !string.IsNullOrEmpty(strProxyTopicCurrentUser))
                                    {
                                        if (strShortcutHostProxyTopic == strProxyTopicCurrentUser)
                                        {
                                            RPCSuiteLog.WriteLogFile("logged in user proxy topic and shortcut host user proxy topics are same");
                                            // The Global prefix puts the event in the machine-wide
                                            // kernel namespace, so a process in another session
                                            // can wait on it. A null handle is skipped.
                                            EventWaitHandle hRPCStartShortcut = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCStartShortcut");
                                            if (null != hRPCStartShortcut)
                                            {
                                                hRPCStartShortcut.Set();
                                            }
                                        }
                                        else
                                        {
                                            string strParentProxyTopicCurrentUser = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "Parent_pt");
                                            RPCSuiteLog.WriteLogFile("Parent proxy_topic [" + strParentProxyTopicCurrentUser + "]");
                                            if (!string.IsNullOrEmpty(strParentProxyTopicCurrentUser) && strShortcutHostProxyTopic == strParentProxyTopicCurrentUser)
                                            {
                                                RPCSuiteLog.WriteLogFile("logged in user parent proxy topic and shortcut host user proxy topics are same");
                                                EventWaitHandle hAdminSubRPCStartShortcut = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCStartShortcut");
                                                if (null != hAdminSubRPCStartShortcut)
                                                {
                                                    hAdminSubRPCStartShortcut.Set();
                                                }
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("logged in user proxy topic and shortcut host user proxy topics are not same");
                                                // With no match, the stored machine ID is appended
                                                // to the event name, so each shortcut module has its
                                                // own event. If getting or setting the event throws,
                                                // for example because the handle is null, the module
                                                // for that machine ID is killed instead.
                                                string strMachineID = ini.Read("ShortCutMachineID", "ShortCutHost");
                                                try
                                                {
                                                    EventWaitHandle hRPCHostNotInLoggedInAccount = ObriTo.Common.GlobalEvents.GetInstance.GetGlobalEventHandle("Global\\RPCHostNotInLoggedInAccount" + strMachineID);
                                                    hRPCHostNotInLoggedInAccount.Set();
                                                }
                                                catch (Exception e)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Shortcut module closed [" + strMachineID + "]");
                                                    KillShortcutModule(strMachineID);
                                                }
                                            }

                                        }
                                        // Both ShortCutHost keys are cleared after any of the
                                        // three outcomes, so a later login does not reuse this
                                        // shortcut request.
                                        ini.Write("ShortCutMachineID", "", "ShortCutHost");
                                        ini.Write("ShortCutProxyTopic", "", "ShortCutHost");
                                    }
                                    ini.Write("ShortcutLaunch", "0", "General Settings");
                                    RPCSuiteLog.WriteLogFile("Set the RPCStartShortcut event - Login");
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("bShortcutCmdParam [" + App.bShortcutCmdParam.ToString() + "] strLaunchFromShortCut [" + strLaunchFromShortCut + "]");
                                }
                            }
                            catch (Exception e)
                            {
                                RPCSuiteLog.WriteLogFile("E @ ShortCutServerThread - Login[" + e.ToString() + "]");
                            }


                            // ShowBanners starts for every code that gets this far, after the
                            // shortcut step.
                            Thread thrShowBanners = new Thread(ShowBanners);
                            thrShowBanners.SetApartmentState(ApartmentState.STA);
                            thrShowBanners.Start();

                        }
                        catch (WebException ex)
                        {

                            // A WebException from the login path lands here. Response is null when
                            // no reply was received, such as on a timeout. Reading its stream then
                            // throws, and the catch further down resets the form with the
                            // cannot-connect message.
                            RPCSuiteLog.WriteLogFile("Exception @ Start Login  " + ex.ToString());
                            try
                            {
                                using (StreamReader stream = new StreamReader(ex.Response.GetResponseStream()))
                                {
                                    string strStatus = string.Empty;
                                    string strErrorDescription = string.Empty;
                                    string strException;
                                    // The body is expected to be JSON with a status field and an
                                    // errors list. If parsing fails, or the body is not an object
                                    // so objMain is null, the inner catch logs it and strStatus
                                    // stays empty, which leads to the default case. The same body
                                    // is parsed a second time into
                                    // Login2FAuthentication.RootObject to take the first error's
                                    // description.
                                    try
                                    {
                                        strException = stream.ReadToEnd();

                                        RPCSuiteLog.WriteLogFile("Exception @ startLogin, Exception [" + strException + "]");
                                    JavaScriptSerializer objJavaScriptSerializer = new JavaScriptSerializer();
                                        objJavaScriptSerializer.MaxJsonLength = Int32.MaxValue;
                                        var objMain = (objJavaScriptSerializer.DeserializeObject(strException) as Dictionary<string, object>);
                                        object objStatus = new object();
                                        if (objMain.TryGetValue("status", out objStatus))
                                        {
                                            strStatus = objStatus.ToString();

                                            Login2FAuthentication.RootObject root = objJavaScriptSerializer.Deserialize<Login2FAuthentication.RootObject>(strException);
                                            // With no errors entry, FirstOrDefault yields null and
                                            // strErrorDescription becomes null. Plain ==
                                            // comparisons accept that, but the ToLower and
                                            // Contains calls in the cases below throw, which sends
                                            // control to the catch after this block.
                                            strErrorDescription = root.errors.FirstOrDefault()?.description;
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        RPCSuiteLog.WriteLogFile("[SLT] : Exception at WebException(Suite) " + e);

                                    }
                                    // Status is matched in lower case, so 'Forbidden' and
                                    // 'forbidden' take the same case. Descriptions are matched
                                    // exactly unless that comparison applies ToLower.
                                    switch (strStatus.ToLower())
                                    {

                                        case "forbidden":
                                            // 'Invalid login attempts' shows the failed-attempts
                                            // message. An 'ip blocked' description, in any case,
                                            // shows no message here and instead opens or creates
                                            // the global manual-reset Logoutforipblocked event and
                                            // sets it. Any other description shows the invalid
                                            // address or password message.
                                            if (strErrorDescription == "Invalid login attempts")
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_FailedAttempts1);
                                            }
                                            else
                                            {
                                                if (strErrorDescription.ToLower() == "ip blocked")
                                                {
                                                    EventWaitHandle LogoutEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Logoutforipblocked");
                                                    LogoutEvent.Set();
                                                    RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ SLT");
                                                }
                                                else
                                                {
                                                    PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddressPassword);
                                                }

                                            }
                                            break;
                                        case "unauthorized":
                                        // Descriptions are checked in this order: parent trial
                                        // expired, 2FA status changed (logged only, with no
                                        // message), four lower-cased spellings of a cancelled
                                        // user, invalid credentials, invalid token and suspended
                                        // parent account. Anything else shows the invalid address
                                        // message for SSO logins and the invalid address or
                                        // password message otherwise.
                                        if ((strErrorDescription.Contains("Parent account free triall expired")) || (strErrorDescription == "Parent account free trail expired") || (strErrorDescription == "Parent account free trail expired"))
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_ParentAccountFTExpired);
                                                RPCSuiteLog.WriteLogFile("^^^Account info : Parent account free trial expired");

                                            }
                                        else if (strErrorDescription == "2FA Status has been changed.")
                                        {
                                            RPCSuiteLog.WriteLogFile("^^^Account info : 2FA Status has been changed");
                                        }
                                        else if ((strErrorDescription.ToLower() == "canceled user") || (strErrorDescription.ToLower() == "cancelled user") || (strErrorDescription.ToLower() == "error: cancelled user") || (strErrorDescription.ToLower() == "error: canceled user"))
                                        {
                                            PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_AccountCancelled);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Your Account has been cancelled");
                                        }
                                        else if (strErrorDescription == "Invalid username or password")
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddressPassword);
                                                RPCSuiteLog.WriteLogFile("^^^Account info : Invalid email address or password");
                                            }
                                        else if (strErrorDescription == "Invalid token")
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddress);
                                                RPCSuiteLog.WriteLogFile("^^^Account info : Invalid token : Invalid email address");
                                            }
                                        else if (strErrorDescription == "Parent account suspended")
                                        {
                                            PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_ParentAccountSuspended);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Parent account suspended");
                                        }
                                        else
                                            {
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + strErrorDescription);
                                            if (bSSOLogin)
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddress);
                                            }
                                            else
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddressPassword);
                                            }
                                        }
                                            break;
                                    // A server error always shows the fixed text built here,
                                    // whatever the description says.
                                    case "internal_server_error":
                                        string strExeptMessage = "Unable to login. You can try again, contact your administrator/support team to ensure your IP is not blocked, or check your firewall settings";
                                        PrintErrorMessage(strErrorDescription, strExeptMessage);
                                        RPCSuiteLog.WriteLogFile("^^^Account info : An error occurred while generating passcode. Try again later");
                                        break;
                                        case "bad_request":
                                            // 'SSO_USER' means the account must sign in through
                                            // SSO and gets its own message. Other descriptions are
                                            // lowered before comparison: the authentication one
                                            // maps to the invalid address message, two others map
                                            // to the not-completed message, and the rest fall back
                                            // to invalid address or password.
                                            if(strErrorDescription == "SSO_USER")
                                        {
                                            PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_SSOEnabled1);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : Your account is Single Sign-On enabled. Sign in to SSO account");
                                        }
                                            else
                                        {
                                            if (strErrorDescription.ToLower() == "an error occured during authentiction. enter valid credentials.")
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddress);
                                                RPCSuiteLog.WriteLogFile("^^^Account info :" + strErrorDescription);
                                            }
                                         else if (strErrorDescription.ToLower() == "could not login. contact admin for assistance.")
                                            {
                                                PrintErrorMessage(strErrorDescription, RPSuiteProperties.LOGIN_NOT_COMPLETED);
                                                RPCSuiteLog.WriteLogFile("^^^Account info :" + strErrorDescription);
                                            }
                                        else if (strErrorDescription.ToLower() == "saml authentication has failed. contact admin for assistance.")
                                        {
                                            PrintErrorMessage(strErrorDescription, RPSuiteProperties.LOGIN_NOT_COMPLETED);
                                            RPCSuiteLog.WriteLogFile("^^^Account info :" + strErrorDescription);
                                        }
                                        else
                                            {
                                                    PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_InvalidEmailAddressPassword);
                                                    RPCSuiteLog.WriteLogFile("^^^Account info : Invalid email address or password");
                                            }
                                        }
                                            break;
                                        // Unknown statuses, and the empty status left by a failed
                                        // parse, show the generic try-again message.
                                        default:
                                            PrintErrorMessage(strErrorDescription, RPSuiteProperties.String_ErrorOccurredTry);
                                            RPCSuiteLog.WriteLogFile("^^^Account info : An error occurred. Try again");
                                            break;
                                    }
                                }
                            
                                // After any handled status, the SSO button is re-enabled whether
                                // or not bSSOLogin is set. This path does not write the Login key.
                                Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            EnableSSOLoginButton();
                                        })
                                );
                            }
                            catch (Exception)
                            {
                                // Any failure while reading or handling the error response,
                                // including a null Response, resets the session: Login is written
                                // false, the shortcut-ready flag is cleared, login-false codec
                                // values are pushed and the form is cleared. The ini writes and
                                // the thread start happen inside the queued UI item, so they run
                                // on the UI thread after the login thread has moved on.
                                Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                        new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            Thread thrUpdateCodecValues = new Thread(UpdateCodecValuesForLoginFalse);
                                            thrUpdateCodecValues.SetApartmentState(ApartmentState.STA);
                                            thrUpdateCodecValues.Start();

                                            ini.Write("Login", "false", "DesktopIconClick");
                                            ini.Write("ShortcutConnectioneventReady", "0", "General Settings");

                                            password.Password = "";
                                            if (!bSSOLogin)
                                            {
                                                username.Text = "";
                                                username.Focus();
                                            }
                                            else
                                            {
                                                ssousername.Text = "";
                                                ssousername.Focus();
                                                SSOLoginErrorText.Visibility = Visibility.Visible;
                                                SSOLoginErrorText.Text = RPSuiteProperties.String_SSOExpiredTry;
                                            }
                                            GeneralRefreshForXaml(false);

                                            RPCSuiteLog.WriteLogFile("RPCSuite : WebException inner : Login : Failed : Due to Timeout");
                                            LoginErrorText.Visibility = Visibility.Visible;
                                            LoginErrorText.Text = RPSuiteProperties.String_UnableConnectRemotePCServerTry;
                                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                        })
                                );
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception from the login path resets the session the same
                            // way. Here the ini writes and the codec thread start run on the login
                            // thread, and only the form changes are queued. Unlike the
                            // WebException path, SSO logins get no SSO error text here, only the
                            // normal cannot-connect message.
                            Dispatcher.BeginInvoke(new Action(() => { Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow; }));
                            
                                ini.Write("Login", "false", "DesktopIconClick");
                                ini.Write("ShortcutConnectioneventReady", "0", "General Settings");

                                Thread thrUpdateCodecValues = new Thread(UpdateCodecValuesForLoginFalse);
                                thrUpdateCodecValues.SetApartmentState(ApartmentState.STA);
                                thrUpdateCodecValues.Start();
                            Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                    new System.Windows.Forms.MethodInvoker(() =>
                                    {

                                        password.Password = "";

                                        if (!bSSOLogin)
                                        {
                                            username.Text = "";
                                            username.Focus();
                                        }
                                        else
                                        {
                                            ssousername.Text = "";
                                            ssousername.Focus();
                                        }
                                        GeneralRefreshForXaml(false);

                                        RPCSuiteLog.WriteLogFile("RPCSuite: WebException Outer : Login: Failed : Due to Timeout");
                                        LoginErrorText.Visibility = Visibility.Visible;
                                        LoginErrorText.Text = RPSuiteProperties.String_UnableConnectRemotePCServerTry;
                                    })
                                        );

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches exceptions thrown by the inner catch blocks themselves. It only
                    // logs, and execution goes on to the finally block and the steps after it.
                    RPCSuiteLog.WriteLogFile("ERROR in Start Login : " + ex.ToString());
                }
                finally
                {
                    // The finally block always queues this cleanup, also on the -7 return. It
                    // hides the user name suggestions, removes the cursor override and sets
                    // loginClicked to false.
                    Dispatcher.BeginInvoke(
                          System.Windows.Threading.DispatcherPriority.Normal,
                              new System.Windows.Forms.MethodInvoker(() =>
                              {
                                  try
                                  {
                                      UsernameIntellisense.Visibility = Visibility.Collapsed;
                                      System.Windows.Input.Mouse.OverrideCursor = null;
                                      loginClicked = false;
                                  }
                                  catch (Exception ex)
                                  {
                                      RPCSuiteLog.WriteLogFile(" E @ Intellisense collapsing time [" + ex.ToString() + "]");
                                  }
                              })
                                  );
                }
                

                // Queued after every item above, so it runs last among them. For a fresh install
                // or an SSO login, setting Topmost to true and back to false brings the window to
                // the front without leaving it pinned above other windows.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Windows.Forms.MethodInvoker(() =>
                        {


                            if ((App.bFreshInstall) || (bSSOLogin))
                            {
                                this.Topmost = true;
                                this.Topmost = false;
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("^^^Fresh Installation - Not HWND_TOPMOST ");
                            }

                            // If Login is 'true', the configure prompt appears unless the stored
                            // user's NotNow key is '1', and the sign-up grid is hidden either way.
                            IniFile settings = new IniFile("RPCSettings.ini");
                            string strUsername = settings.Read("Username", "DesktopIconClick");
                            if (settings.Read("Login", "DesktopIconClick") == "true")
                            {
                                if (settings.Read("NotNow", strUsername) != "1")
                                {
                                    ShowConfigurePromptGrid();
                                }
                                SignUpNowGrid.Visibility = Visibility.Collapsed;
                            }


                            bFreshLogin = false;
                            // Dispatcher.Invoke called from the dispatcher's own thread runs the
                            // action at once. The finally block's item, queued earlier, has
                            // already cleared the override, so the cursor ends as the arrow.
                            this.Dispatcher.Invoke(new Action(() => { Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;; }));
                        }));
                try
                {

                    // The WndProc hook is added only when SourceInitialized is raised, which WPF
                    // does when the window handle is created. Each call subscribes one more
                    // handler, and the lambda runs on the UI thread when the event fires.
                    this.SourceInitialized += (sender, e) =>
                    {
                        HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)
                       .AddHook(new HwndSourceHook(WndProc));
                    };
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ wndProc: " + ex.ToString());
                }


                // Login was written during this attempt by the success path and by most failure
                // paths. For codes that do not write it, such as -1, -2 or -8, the value left from
                // an earlier session decides whether the codec and registration threads start.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        try
                        {
                            // CodecPnoThread runs only for the product name compared here and
                            // replaces a live instance in its field. A failure is logged, and the
                            // two codec and registration threads below still start.
                            if (CodecPnoThread != null && CodecPnoThread.IsAlive)
                            {
                                CodecPnoThread.Abort();
                            }
                            CodecPnoThread = new Thread(CodecPnoUpdate);
                            CodecPnoThread.SetApartmentState(ApartmentState.STA);
                            CodecPnoThread.Start();
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("exception while StartLogin - CodecPnoUpdate [" + e.ToString() + "]");
                        }


                    }

                    Thread thrUpdateCodecDetails = new Thread(UpdateCodecPerformanceForFreshLogin);
                    thrUpdateCodecDetails.SetApartmentState(ApartmentState.STA);
                    thrUpdateCodecDetails.Start();

                    Thread thrUpdateJsonForRegistration = new Thread(UpdateJsonForRegistration);
                    thrUpdateJsonForRegistration.SetApartmentState(ApartmentState.STA);
                    thrUpdateJsonForRegistration.Start();
                }

                try
                {
                    // The policy thread starts only when GetUserPlanTye returns exactly
                    // 'enterprise' in lower case, and it replaces a live instance. Any error,
                    // including one from the plan lookup, is logged.
                    if (GetUserPlanTye() == "enterprise")
                    {
                        if (PolicyThread != null && PolicyThread.IsAlive)
                        {
                            PolicyThread.Abort();
                        }
                        PolicyThread = new Thread(ExecutePolicyGetURL);
                        PolicyThread.SetApartmentState(ApartmentState.STA);
                        PolicyThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ SLT[" + ex.ToString() + "]");
                }

                // App.isFreshLogin is cleared as the last step for every path that reaches it. The
                // -7 return skips it.
                App.isFreshLogin = false;
            }
        }
        #endregion
	}
}
