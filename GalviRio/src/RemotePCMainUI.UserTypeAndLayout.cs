/*
 * Stores the results of a login call in the shared INI configuration and reads them back to work
 * out the user's role, whether the account counts as new, and the free-trial days left. It also
 * posts host-description and free-trial requests to web endpoints and records what the server
 * returns. Window helpers bring the main window to the front, resize and centre it, and swap the
 * connect-button style dictionary when the tree border's width crosses 780. Toast popup, tray icon
 * and host status window visibility are derived from the connected viewers and INI flags, and a
 * few menu click handlers delegate to shared methods. Most methods catch and log exceptions, so
 * failures leave earlier INI writes in place rather than reaching callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Services;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using IWshRuntimeLibrary;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;

using GalviRio.CommonClasses;
using System.Web.Script.Serialization;
using System.Windows.Media.Effects;
using System.Net.Sockets;
using System.Collections.ObjectModel;
using System.Security.Principal;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using GalviRio.Properties;

namespace GalviRio
{
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        #region Public Methods
        /// <summary>
        /// Copies fields of a login response into the INI singleton across the "DesktopIconClick",
        /// "General Settings", "AT", "Broker" and "RegSettings" sections, plus a section named
        /// after the username. Per-user values such as MaxHostCount, TrustedToken and
        /// AccountCreatedDate sit in that username section. Readers like IsNewUser and
        /// PopulateUserTypeFromInI must therefore read Username from "DesktopIconClick" first to
        /// find them. A failure partway leaves the keys already written in place.
        /// </summary>
        public void UpdateLoginResultToINI(LoginAPIMessageClass loginMsg)
        {
            try
            {
                //Update login user name  so that next time it will be default populated in login window.
                ConfigurationIniFile.GetInstance.Write("Login", "true", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("Username", loginMsg.username, "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("PlanType", loginMsg.plan_type, "General Settings");
                ConfigurationIniFile.GetInstance.Write("AccountStatus", loginMsg.account_status, "General Settings");
                // plan_desc is keyed per user, while PlanType and AccountStatus go into the shared
                // "General Settings" section, so those two reflect only the last login.
                ConfigurationIniFile.GetInstance.Write("plan_desc", loginMsg.plan_desc, loginMsg.username);
                // The access token is stored under the fixed key "ViewerAT".
                // GetAccoutFreeTrailDays and GetSantizeHostDescription read it back from there.
                ConfigurationIniFile.GetInstance.Write("ViewerAT", loginMsg.access_token, "AT");
                ConfigurationIniFile.GetInstance.Write("MaxHostCount", loginMsg.hosts_allowed.ToString(), loginMsg.username);
                ConfigurationIniFile.GetInstance.Write("TrustedToken", loginMsg.trust_token, loginMsg.username);
                ConfigurationIniFile.GetInstance.Write("FirstName", loginMsg.first_name, "General Settings");
                // The proxy topic uses the username itself as the key inside "AT".
                // GetAccoutFreeTrailDays and UpdateHostInfoScript rebuild that key from the stored
                // username to read it.
                ConfigurationIniFile.GetInstance.Write(loginMsg.username, loginMsg.proxy_topic, "AT");
                ConfigurationIniFile.GetInstance.Write("ecomflag", loginMsg.ecomFlag, loginMsg.username);
                ConfigurationIniFile.GetInstance.Write("Username", loginMsg.username, "RegSettings");

                // The date step has its own try, so a malformed creation date only logs, and the
                // broker, role and session-file updates below still run.
                try
                {
                    string date = loginMsg.parent_user_creation_date;
                    if (!string.IsNullOrEmpty(date))
                    {
                        // Keeps only the text before the first space, so a value made of a date
                        // part and a time part stores just the date part, which IsNewUser later
                        // hands to DateTime.TryParse.
                        string parts = date.Split(' ')[0];
                        if (!string.IsNullOrEmpty(parts))
                        {
                            ConfigurationIniFile.GetInstance.Write("AccountCreatedDate", parts, loginMsg.username);
                        }
                    }
                }
                catch (Exception ex1)
                {
                    Log.WriteLogFile("E @ date parsing [" + ex1.ToString() + "]");
                }

                // When the response has no broker, a fixed default host is written into loginMsg
                // itself, so the "WB" key is never left empty by this method.
                if (string.IsNullOrEmpty(loginMsg.broker_server))
                {
                    loginMsg.broker_server = "broker1.example";
                }
                ConfigurationIniFile.GetInstance.Write("WB", loginMsg.broker_server, "Broker");
                // The role flags and the JSON session file are written last, after every INI key
                // above has been stored.
                UpdateUserType(loginMsg.userType, loginMsg.username, loginMsg.comp_pref);
                SaveLoginCredentialsInJsonFile(loginMsg.username);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateLoginResultToINI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when a username is stored, that user's AccountCreatedDate exists, and
        /// that date parses to a value on or after a fixed cutoff. A missing key, a parse failure
        /// or any exception returns false.
        /// </summary>
        public bool IsNewUser()
        {
            try
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(username))
                {
                    // Get the AccountCreatedDate from the INI file, using the username as the section
                    string accountCreatedDate = ConfigurationIniFile.GetInstance.Read("AccountCreatedDate", username);
                    // Check if AccountCreatedDate is not null or empty
                    if (!string.IsNullOrEmpty(accountCreatedDate))
                    {
                        // The cutoff goes first and the stored date second. IsGivenDateLatest
                        // tests givenDate >= fixedDate, so a creation date equal to the cutoff
                        // counts as new.
                        return IsGivenDateLatest("2025-12-20", accountCreatedDate);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ isNewUser : " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Parses both strings with DateTime.TryParse under the current culture. If either one
        /// fails, it logs and returns false instead of throwing.
        /// </summary>
        private bool IsGivenDateLatest(string fixedDateStr, string givenDateStr)
        {
            // Parse both date strings into DateTime objects
            if (DateTime.TryParse(fixedDateStr, out DateTime fixedDate) && DateTime.TryParse(givenDateStr, out DateTime givenDate))
            {
                // Compare the dates and return the result
                return givenDate >= fixedDate;
            }
            else
            {
                Log.WriteLogFile("Invalid date string format");
                return false; // Return false for invalid date format
            }
        }

        /// <summary>
        /// Lower-cases the server's user type and compares it to four fixed strings, writing a
        /// "1"/"0" flag for each under the user's section. Since the strings differ, at most one
        /// flag is "1", and an unrecognised type writes all four as "0".
        /// </summary>
        public void UpdateUserType(string userType, string userName, string compPref)
        {
            string userVal = userType.ToLower() == ("user") ? "1" : "0";
            string subuserVal = userType.ToLower() == ("sub user") ? "1" : "0";
            string subadminVal = userType.ToLower() == ("admin sub user") ? "1" : "0";
            string superadminVal = userType.ToLower() == ("super admin") ? "1" : "0";

            // All four keys are written on every call, so a role from an earlier login on the same
            // username is overwritten rather than left behind.
            ConfigurationIniFile.GetInstance.Write("SubUser", subuserVal, userName);
            ConfigurationIniFile.GetInstance.Write("User", userVal, userName);
            ConfigurationIniFile.GetInstance.Write("SubAdmin", subadminVal, userName);
            ConfigurationIniFile.GetInstance.Write("SuperAdmin", superadminVal, userName);

            // GroupSubAdmin is "1" only when compPref equals "Groups" exactly (case-sensitive) and
            // the user is a sub user or admin sub user. Every other case writes "0", clearing any
            // earlier value.
            if (compPref == "Groups")
            {
                if (subuserVal == "1" || subadminVal == "1")
                {
                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "1", userName);
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", userName);
                }
            }
            else
            {
                ConfigurationIniFile.GetInstance.Write("GroupSubAdmin", "0", userName);
            }
        }

        /// <summary>
        /// Fills the in-memory ObjUt flags from the keys written by UpdateUserType, creating ObjUt
        /// on first use. When Login is not "true" nothing is read, and ObjUt keeps whatever it held
        /// before.
        /// </summary>
        public void PopulateUserTypeFromInI()
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (ObjUt == null)
                    {
                        ObjUt = new UserType();
                    }
                    string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    // Each flag is true only for the exact text "1". A missing key or any other
                    // value yields false.
                    ObjUt.SuperAdmin = ConfigurationIniFile.GetInstance.Read("SuperAdmin", username) == "1" ? true : false;
                    ObjUt.SubUser = ConfigurationIniFile.GetInstance.Read("SubUser", username) == "1" ? true : false;
                    ObjUt.SubAdmin = ConfigurationIniFile.GetInstance.Read("SubAdmin", username) == "1" ? true : false;
                    ObjUt.User = ConfigurationIniFile.GetInstance.Read("User", username) == "1" ? true : false;
                    // The GroupUser property is fed from the GroupSubAdmin key written by
                    // UpdateUserType.
                    ObjUt.GroupUser = ConfigurationIniFile.GetInstance.Read("GroupSubAdmin", username) == "1" ? true : false;
                    ObjUt.FreeSubUser = ConfigurationIniFile.GetInstance.Read("FreeSubUser", username) == "1" ? true : false;
                }
                else
                {
                    Log.WriteLogFile("PopulateUserTypeFromInI -  user is in not loggedin state");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GetUserType [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Turns the stored flags back into the lowercase strings UpdateUserType accepts. The
        /// checks run in priority order: super admin, admin sub user, sub user, then user. If no
        /// flag is "1" or reading fails, the result is an empty string.
        /// </summary>
        public string GetCurrentuserType()
        {
            string userType = String.Empty;
            try
            {
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (ConfigurationIniFile.GetInstance.Read("SuperAdmin", username) == "1")
                {
                    userType = "super admin";
                }
                else if (ConfigurationIniFile.GetInstance.Read("SubAdmin", username) == "1")
                {
                    userType = "admin sub user";
                }
                else if (ConfigurationIniFile.GetInstance.Read("SubUser", username) == "1")
                {
                    userType = "sub user";
                }
                else if (ConfigurationIniFile.GetInstance.Read("User", username) == "1")
                {
                    userType = "user";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ GCT [" + ex.ToString() + "]");
            }
            return userType;
        }

        /// <summary>
        /// Loads LoginSessionDetails.Json from the configuration folder, sets only the current
        /// username, and writes the whole object back, so other stored fields survive. If
        /// deserialising returns null, a fresh UserLoggedDetailsJson is saved instead.
        /// </summary>
        private void SaveLoginCredentialsInJsonFile(string username)
        {
            try
            {
                string autoLoginAccountDetails = GetApplicationConfigurationFilesPath() + "LoginSessionDetails.Json";
                UserLoggedDetailsJson accountDetails = ExtensionClass.DeSerialize<UserLoggedDetailsJson>(autoLoginAccountDetails) ?? new UserLoggedDetailsJson();
                accountDetails.Usernames.CurrentUserName = username;
                ExtensionClass.Serialize(autoLoginAccountDetails, accountDetails);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SaveLoginCredentialsInJsonFile [" + ex.ToString() + "]");
            }
        }

        #endregion

        /// <summary>
        /// Posts the viewer token and proxy topic to the free-trial endpoint with a 30000 ms client
        /// timeout and stores the outcome. It then marshals ShowFreeTrialGrid onto the UI thread
        /// whether the post succeeded or failed; only an exception skips that step.
        /// </summary>
        private void GetAccoutFreeTrailDays()
        {
            try
            {
                String msd = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                // The form body is token, then proxy_topic (read with the username as key in
                // "AT"), followed by the product code suffix from SetupProductTypeMapping.
                string parameters = "token=" + msd + "&proxy_topic=" + ConfigurationIniFile.GetInstance.Read(GetUsername(), "AT") + SetupProductTypeMapping.GetInstance.AppendProductCode();
                bool doPostStatus = false;

                string response = string.Empty;
                string error = string.Empty;

                // The using block disposes the WEBAPI client before the response and error strings
                // are examined.
                using (WEBAPI webHost = new WEBAPI(30000))
                {
                    doPostStatus = webHost.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.FreeTrialDays), parameters, ref response, ref error);
                }

                if (doPostStatus)
                {
                    Log.WriteLogFile("Get Accout FreeTrail Days - Result [" + response + "]");
                    if (!string.IsNullOrEmpty(response))
                    {
                        ParseGetFreeTrailDaysURLResponse(response);
                    }
                }
                else
                {
                    Log.WriteLogFile("Error getting FreeTrailDays: " + response);
                    Log.WriteLogFile("Error getting FreeTrailDays: " + error);
                    // An inactive-account error clears the stored trial days before
                    // HandleAccountUpdateStatus runs, so the grid shown afterwards does not
                    // present an old count.
                    if (!string.IsNullOrEmpty(error) && (error.Contains("Error: not an active user")))
                    {
                        ConfigurationIniFile.GetInstance.Write("FreeTrailDays", String.Empty, GetUsername());
                        HandleAccountUpdateStatus();
                    }
                }
                // Dispatcher.Invoke blocks until ShowFreeTrialGrid has run on the UI thread, which
                // lets this method be called from a worker thread.
                this.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        ShowFreeTrialGrid();
                    }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Get Accout FreeTrail Days [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Deserialises with Newtonsoft. Only a response whose status is "OK" and code is 200
        /// changes anything; other responses and parse exceptions leave FreeTrailDays as it was.
        /// </summary>
        private void ParseGetFreeTrailDaysURLResponse(string response)
        {
            try
            {
                FreeTraiAPIlResponse freeTrialResponse = JsonConvert.DeserializeObject<FreeTraiAPIlResponse>(response);
                if (freeTrialResponse.status == "OK" && freeTrialResponse.code == 200)
                {
                    // Only a FREE_TRIAL subscription writes trialDaysLeft. An empty trialDaysLeft
                    // then clears the key whatever the type. For any other type with days present,
                    // the previous stored value stays unchanged.
                    if (freeTrialResponse.message.subscription_type == "FREE_TRIAL")
                    {
                        ConfigurationIniFile.GetInstance.Write("FreeTrailDays", freeTrialResponse.message.trialDaysLeft, GetUsername());
                    }
                    if (string.IsNullOrEmpty(freeTrialResponse.message.trialDaysLeft))
                    {
                        ConfigurationIniFile.GetInstance.Write("FreeTrailDays", String.Empty, GetUsername());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PGTDResponse [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The refresh runs only when the network check passes and the account needs no upgrade;
        /// either failure records an analytics event and stops. On success it shows the loading
        /// control, starts the group fetch and, for schedule-access users, the scheduler fetch,
        /// then relaunches the web socket.
        /// </summary>
        public void RefreshList()
        {
            try
            {
                if (NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    // A true result from IsAccountNeedsToUpgrade(true) ends the refresh before any
                    // loading view appears or any fetch starts.
                    if (IsAccountNeedsToUpgrade(true))
                    {
                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0", "0", "account subscription pending", "", "", "");
                        return;
                    }

                    // MainWindowBackgroundControl is updated before display, so a later
                    // OpenMainUI(true) restores the loading view rather than an older one.
                    MainWindowBackgroundControl = UserControlTypes.ComputerLoading;
                    DisplayUserControl(UserControlTypes.ComputerLoading, null, true);
                    StartGetGroupDetailsTask();
                    if (IsScheduleAccessUser())
                    {
                        StartGetSchedulerDetailsTask();
                    }
                    // The flag is kept in a field as well as passed in, so it is still true after
                    // this method returns.
                    bRefreshButtonClick = true;
                    LaunchWebSocketThread(bRefreshButtonClick);
                }
                else
                {
                    AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.ui_refresh_click, null, "0", "0", "UI refresh failed due to network", "", "", "");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MainUI.RefreshContent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing unless the group was created on this machine. IsVirtualizingEnabled is set
        /// false before the null check, so it changes even when groupToSelect is null and the
        /// method returns early.
        /// </summary>
        public void ScrollToAndSelectGroup(RemoteHostModel groupToSelect, bool isCreatedByCurrentMachine)
        {
            if (isCreatedByCurrentMachine)
            {
                TreeView cboRemoteHostList = GetInstance.RemoteHostListTreeView;
                IsVirtualizingEnabled = false;
                if (groupToSelect == null)
                {
                    return;
                }

                // Queue the action to run at a lower priority after layout updates are done
                cboRemoteHostList.Dispatcher.InvokeAsync(() =>
                {
                    // Make sure no layout issues cause focus changes
                    cboRemoteHostList.UpdateLayout();
                    // Layout is forced first so the item's container exists. The group is then
                    // focused before GridSelectTreeViewHostItem marks it as selected.
                    FocusHostTreeViewItem(groupToSelect);

                    GridSelectTreeViewHostItem(groupToSelect, true);

                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and exceptions are caught here. It
        /// always brings the window forward. It redisplays MainWindowBackgroundControl only when
        /// bOpenControl is true and the current state is not one of the three excluded below.
        /// </summary>
        public async void OpenMainUI(bool bOpenControl = false)
        {
            try
            {
                await BringWindowToFrontAsync();

                // Check if we can launch control
                if (!bOpenControl)
                    return;

                // For the license, upgrade-plan and login states, the window is shown but the
                // displayed control is left unchanged.
                if (GetInstance.MainWindowBackgroundControl is
                    UserControlTypes.LicenseNotUpdated or
                    UserControlTypes.UpgradePlan or
                    UserControlTypes.LoginPanel)
                {
                    return;
                }

                DisplayUserControl(MainWindowBackgroundControl, null, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ OpenMainUI : " + ex.ToString());
            }

        }

        /// <summary>
        /// Works in two phases. On the UI thread it shows the window, restores it from minimized,
        /// raises it, activates and focuses it, and flushes rendering. After 100 ms it repeats the
        /// raise natively through SetForegroundWindow and two SetWindowPos calls on the window
        /// handle.
        /// </summary>
        public async Task BringWindowToFrontAsync()
        {
            try
            {
                // Make sure this runs on the UI thread
                await this.Dispatcher.InvokeAsync(() =>
                {
                    if (!this.IsVisible)
                    {
                        Show();
                    }

                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    // Setting Topmost to true and then false lifts the window above the others
                    // without leaving it pinned on top.
                    Topmost = true;
                    Topmost = false;
                    Activate();
                    this.Focus();
                    this.InvalidateVisual();   // Request a redraw
                    this.UpdateLayout();       // Ensure layout is updated

                    // Force the UI thread to process all queued rendering operations
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
                }, DispatcherPriority.Normal);

                // Give Windows some time to restore the window,Needed only for low end system
                await Task.Delay(100);

                // The Win32 step has its own try, so its failures are logged separately and the
                // UI-thread work already done stands.
                try
                {
                    var helper = new WindowInteropHelper(this);
                    IntPtr handle = helper.Handle;

                    // A zero handle means no native window exists yet, in which case the Win32
                    // step is skipped without logging.
                    if (handle != IntPtr.Zero)
                    {
                        SetForegroundWindow(handle);

                        // SWP_NOSIZE and SWP_NOMOVE make the zero size and position arguments
                        // ignored, so only z-order and visibility change. The TOPMOST then
                        // NOTOPMOST pair gives the same raise-without-pin effect natively.
                        SetWindowPos(handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW); // Force topmost
                        SetWindowPos(handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW); // Then drop it
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ BringWindowToFrontAsync Win32: " + ex.ToString());
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ BringWindowToFrontAsync: " + ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same sequence as BringWindowToFrontAsync but without the Topmost toggle,
        /// Focus or render flush. The wait depends on available memory, a zero handle is logged
        /// before returning, and Win32 exceptions are swallowed without logging.
        /// </summary>
        public async Task BringWindowToFrontAsync_old()
        {
            try
            {
                // Make sure this runs on the UI thread
                await this.Dispatcher.InvokeAsync(() =>
                {
                    if (!this.IsVisible)
                    {
                        Show();
                    }

                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    Activate();
                    this.InvalidateVisual(); // Request a redraw
                    this.UpdateLayout();     // Ensure layout is updated

                }, DispatcherPriority.Normal);

                // Give Windows some time to restore the window
                Log.WriteLogFile("memory check starts");
                // The memory check runs before the delay starts. For example, 150 MB available
                // gives a 1000 ms wait, while 500 MB gives 100 ms.
                await Task.Delay(MemoryIsLow(200) ? 1000 : 100);
                Log.WriteLogFile("memory check ends");

                try
                {
                    var helper = new WindowInteropHelper(this);
                    IntPtr handle = helper.Handle;

                    if (handle == IntPtr.Zero)
                    {
                        Log.WriteLogFile("Window handle is zero. Cannot bring to front.");
                        return;
                    }

                    SetForegroundWindow(handle);
                    SetWindowPos(handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
                    SetWindowPos(handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ Bring front [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Reads the "Memory"/"Available MBytes" performance counter once and compares it with
        /// strict less-than, so exactly the threshold is not low. Any exception prints to the
        /// console and returns false, which sends callers down the short-delay path.
        /// </summary>
        public static bool MemoryIsLow(long thresholdInMB = 200)
        {
            try
            {
                using var counter = new PerformanceCounter("Memory", "Available MBytes");
                return counter.NextValue() < thresholdInMB;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking memory: " + ex.Message);
                return false; // Assume it's fine if we can't check
            }
        }

        /// <summary>
        /// Blocks the calling thread for one second, then toggles Topmost through the application
        /// dispatcher. If the Application or its Dispatcher is null, the ?. operators skip the
        /// toggle. Called on the UI thread, the sleep freezes the UI for that second.
        /// </summary>
        public void BringMainUIFrontAfterLogin()
        {
            Thread.Sleep(1000);
            Application.Current?.Dispatcher?.Invoke(() =>
            {
                try
                {
                    this.Topmost = true;
                    this.Topmost = false;

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ BringMainUIFrontAfterLogin : " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Reloads the upper grid's remote access and more menus, clears its filter and resets the
        /// access dropdown. It then hides the scheduler UI and resets the filter type and search
        /// text. CanDisplayAttendedOption runs last, so it sees the reset values.
        /// </summary>
        private void UpdateUpperGrid()
        {
            try
            {
                ucUpperGrid.LoadRemoteAccessMenu(null, null);
                ucUpperGrid.LoadMoreMenu(null, null);
                ucUpperGrid.ClearFilter();
                ucUpperGrid.ResetAccessDropDown();

                IsSchedulerUIVisible = false;

                //Search window reset
                FilteredType = ComputerFilter.Default;
                SearchText = String.Empty;
                CanDisplayAttendedOption();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateUpperGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// Suite view is 840 pixels wide. RemoteDesktop gets a height of 600 and a MinHeight of
        /// 590; other products get 580 with MinHeight untouched. SetSize recentres the window on
        /// its screen.
        /// </summary>
        public void SetSuiteView()
        {
            if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                SetSize(840, 600);
                this.MinHeight = 590;
            }
            else
            {
                SetSize(840, 580);
            }
        }

        /// <summary>
        /// Compact view is a fixed 432 by 682, centred by SetSize on the current screen.
        /// </summary>
        public void SetCompactView()
        {
            SetSize(432, 682);
        }

        /// <summary>
        /// Centres the window in the working area of the monitor holding its handle, which excludes
        /// the taskbar. For example, a 1920 by 1040 working area at the origin with 840 by 600
        /// gives Left 540 and Top 220. Integer division drops half a pixel on odd differences.
        /// </summary>
        private void SetSize(int newWidth, int newHeight)
        {
            this.Width = newWidth;
            this.Height = newHeight;
            var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            this.Left = screen.WorkingArea.Left + ((screen.WorkingArea.Width - newWidth) / 2);
            this.Top = screen.WorkingArea.Top + ((screen.WorkingArea.Height - newHeight) / 2);
        }

        /// <summary>
        /// A DeepIntegration value of "3" turns the dual connect button on. No value turns it off
        /// here, so a true set elsewhere stays true. When dual is on, the compact or normal dual
        /// style is loaded depending on the stored width.
        /// </summary>
        private void CheckForDualConnectButton()
        {
            try
            {
                // Switching IsDualConnectButton based on UI option only  , If we switch this based on  the isCompactUI , we will flicker UI at first load (it will load two times , 1 time CompactUi , 2times normal UI)
                if (ConfigurationIniFile.GetInstance.Read("DeepIntegration", "General Settings") == "3")
                {
                    IsDualConnectButton = true;
                }
                if (IsDualConnectButton)
                {
                    string themeString = string.Empty;
                    // Uses the width last stored by UpdateStyleForTreeViewCenterGrid, not a fresh
                    // measurement of brdMainUI. At or below 780 counts as compact.
                    if (CurrentMainUITreeViewBroderWidth <= 780)
                    {
                        themeString = "Styles/ConnectButton/CompactDualButtonStyle.xaml";
                    }
                    else
                    {
                        themeString = "Styles/ConnectButton/NormalDualButtonStyle.xaml";
                    }
                    SwitchStyleForTreeViewCenterGrid(themeString);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckForDualConnectButton : " + ex.ToString());
            }

        }

        /// <summary>
        /// Changes the connect-button style only when brdMainUI's width crosses 780 relative to the
        /// stored width. For example, 700 to 900 loads a normal style and clears isCompactUI, while
        /// 900 to 850 leaves themeString empty, so nothing is switched.
        /// </summary>
        private void UpdateStyleForTreeViewCenterGrid()
        {
            try
            {
                double previousMainUITreeViewBroderWidth = CurrentMainUITreeViewBroderWidth;
                bool previousUIOption = isCompactUI;
                // The stored width is replaced before the greater-than-zero check. A zero width
                // from an unmeasured border is therefore recorded, and the next positive width is
                // compared against 0, which lies on the compact side.
                CurrentMainUITreeViewBroderWidth = brdMainUI.ActualWidth;

                if (CurrentMainUITreeViewBroderWidth > 0)
                {
                    string themeString = string.Empty;
                    if (previousMainUITreeViewBroderWidth <= 780)
                    {
                        if (CurrentMainUITreeViewBroderWidth > 780)
                        {
                            if (IsDualConnectButton)
                            {
                                themeString = "Styles/ConnectButton/NormalDualButtonStyle.xaml";
                            }
                            else
                            {
                                themeString = "Styles/ConnectButton/NormalButtonStyle.xaml";
                            }

                            isCompactUI = false;
                        }
                    }
                    else
                    {
                        if (CurrentMainUITreeViewBroderWidth <= 780)
                        {
                            if (IsDualConnectButton)
                            {
                                themeString = "Styles/ConnectButton/CompactDualButtonStyle.xaml";
                            }
                            else
                            {
                                themeString = "Styles/ConnectButton/CompactButtonStyle.xaml";
                            }
                            isCompactUI = true;
                        }
                    }

                    SwitchStyleForTreeViewCenterGrid(themeString);

                    // The first pass after login only clears IsInitialLogin. Later passes
                    // repopulate the tree only when isCompactUI actually flipped and the user is
                    // logged in, so a resize within one side does not reload the list.
                    if (IsInitialLogin)
                    {
                        IsInitialLogin = false;
                    }
                    //Avoid loading all time
                    else if ((previousUIOption != isCompactUI) && (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true"))
                    {
                        PopulateTreeView(false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateStyleForTreeViewCenterGrid : " + ex.ToString());
            }
        }

        /// <summary>
        /// An empty theme string means no change. Otherwise it removes every merged dictionary
        /// whose Source contains one of the four connect-button style paths, then adds the
        /// requested one, so afterwards the new file is the only one of the four still merged.
        /// ToList copies the collection, which allows removal while looping; dictionaries without a
        /// Source are kept.
        /// </summary>
        private void SwitchStyleForTreeViewCenterGrid(string switchTheme)
        {
            if (!string.IsNullOrEmpty(switchTheme))
            {
                Collection<ResourceDictionary> mergeDict = Application.Current.Resources.MergedDictionaries;
                foreach (var item in mergeDict.ToList())
                {
                    if (item.Source != null)
                    {
                        string path = item.Source.OriginalString;
                        if (path.Contains("Styles/ConnectButton/CompactButtonStyle.xaml") ||
                            path.Contains("Styles/ConnectButton/NormalButtonStyle.xaml") ||
                            path.Contains("Styles/ConnectButton/CompactDualButtonStyle.xaml") ||
                            path.Contains("Styles/ConnectButton/NormalDualButtonStyle.xaml"))
                        {
                            mergeDict.Remove(item);
                        }
                    }
                }

                // Load the new theme
                ResourceDictionary newStyleDict = new ResourceDictionary { Source = new Uri(switchTheme, UriKind.Relative) };
                mergeDict.Add(newStyleDict);
            }
        }

        /// <summary>
        /// Builds a URL-encoded form body of proxy_topic, token, host_description, host_status and
        /// machine_id plus the product code, and posts it to the UpdateHostInfo endpoint. It
        /// returns true only for code 200 with the message "success: update succeeded", compared
        /// case-insensitively. A recognised error text sets errorStatus; otherwise errorStatus
        /// keeps the caller's value.
        /// </summary>
        public bool UpdateHostInfoScript(bool isOnline, string token, string hostDesc, ref UpdateHostScriptInfoError errorStatus)
        {
            try
            {
                String hostMessage = string.Empty;
                //Use same token from login response always
                string token1 = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");// Changed for shared Username
                string machineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings");
                // isOnline true sends host_status "0" and false sends "1". Apart from that value,
                // the two bodies are identical.
                if (isOnline == true)
                {
                    hostMessage = System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(token1) + "&"
                    + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(token) + "&"
                    + System.Web.HttpUtility.UrlEncode("host_description") + "=" + System.Web.HttpUtility.UrlEncode(hostDesc, Encoding.UTF8) + "&"
                    + System.Web.HttpUtility.UrlEncode("host_status") + "=" + System.Web.HttpUtility.UrlEncode("0") + "&"
                    + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(machineID);
                }
                else if (isOnline == false)
                {
                    hostMessage = System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" + System.Web.HttpUtility.UrlEncode(token1) + "&"
                    + System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(token) + "&"
                    + System.Web.HttpUtility.UrlEncode("host_description") + "=" + System.Web.HttpUtility.UrlEncode(hostDesc, Encoding.UTF8) + "&"
                    + System.Web.HttpUtility.UrlEncode("host_status") + "=" + System.Web.HttpUtility.UrlEncode("1") + "&"
                    + System.Web.HttpUtility.UrlEncode("machine_id") + "=" + System.Web.HttpUtility.UrlEncode(machineID);
                }
                hostMessage += SetupProductTypeMapping.GetInstance.AppendProductCode();
                Log.WriteLogFile("UpdateHostInfoScript [" + hostDesc + "]");

                //InitWebHost
                bool doPostStatus = false;
                string response = string.Empty;
                string error = string.Empty;
                using (WEBAPI webHost = new WEBAPI(30000))
                {
                    doPostStatus = webHost.ExecutePostURL(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.UpdateHostInfo), hostMessage, ref response, ref error, true);
                }

                if (doPostStatus)
                {
                    Log.WriteLogFile("UHS : [" + response + "]");
                    if (!string.IsNullOrEmpty(response))
                    {
                        //success
                        //{"code":200,"message":{"line_code":1,"message":"success: update succeeded","host_description":"Test2021112"},"status":"OK"}
                        AntiXSSHostDesc antiXSSHostDesc = JsonConvert.DeserializeObject<AntiXSSHostDesc>(response);
                        // Any other 200 response or message falls through to the final return
                        // false without touching errorStatus.
                        if (antiXSSHostDesc.code == 200 && antiXSSHostDesc.message.message.ToLower() == "success: update succeeded")
                        {
                            Log.WriteLogFile("Using Previous Token Success");
                            //Update hostdescription in case AntiXSS replace certain character with - in host description
                            if (!String.IsNullOrEmpty(antiXSSHostDesc.message.host_description))
                            {
                                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("ScriptHostDesc", antiXSSHostDesc.message.host_description, "RegSettings");
                                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("Host Description", antiXSSHostDesc.message.host_description, "RegSettings");
                                ConfigurationIniFile.GetInstance.Write("ScriptHostDesc", UnicodeConversionUtility.GetInstance.ConvertToBase64(antiXSSHostDesc.message.host_description), "RegSettings");
                                ConfigurationIniFile.GetInstance.Write("Host Description", UnicodeConversionUtility.GetInstance.ConvertToBase64(antiXSSHostDesc.message.host_description), "RegSettings");
                            }
                            return true;
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(error) || String.IsNullOrEmpty(response))
                {
                    if (error.Contains("Host Description not available"))
                    {
                        errorStatus = UpdateHostScriptInfoError.HostDescriptionnotavailable;
                    }
                    else if (error.Contains("Error: No such Active Token Found") || error.Contains(strings.Strings_NoTokenFound))
                    {
                        errorStatus = UpdateHostScriptInfoError.NosuchActiveTokenFound;
                    }
                    else if (error.Contains("invalidtoken"))
                    {
                        errorStatus = UpdateHostScriptInfoError.invalidtoken;
                    }
                    else if (error.Contains("host_description can't be blank"))
                    {
                        errorStatus = UpdateHostScriptInfoError.host_descriptioncanotbeblank;
                    }
                    Log.WriteLogFile("UpdateHostInfoScript : [" + error + "]");
                }
                else
                {
                    Log.WriteLogFile("UpdateHostInfoScript : UpdateHostInfoScript Failed : " + error);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("UpdateHostInfoScript : E @ UpdateHostInfoScript : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        ///  some times host description update wont support some of the special characters that we are using for
        /// host desription , so after host description update we have to grab the supported host description from the API response
        /// 
        /// eg : [so] - this charaters was not supported and host description changed to [so-]
        /// </summary>
        public string GetSantizeHostDescription(string HostDesc)
        {
            string SantizeHostDesc = string.Empty;
            try
            {
                // for multihost support , use host token here
                string HostToken = ConfigurationIniFile.GetInstance.Read("HostAT", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                if (string.IsNullOrEmpty(HostToken))
                {
                    HostToken = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                }
                UpdateHostScriptInfoError errorStatus = UpdateHostScriptInfoError.None;
                bool UpdateStatus = UpdateHostInfoScript(true, HostToken, HostDesc, ref errorStatus);
                if (UpdateStatus)
                {
                    string UnicodeSupportDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                    SantizeHostDesc = UnicodeSupportDesc;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GSHD [" + ex.ToString() + "]");
            }
            return SantizeHostDesc;
        }

        #region Tray menu option

        /// <summary>
        /// Runs only for full-suite or regular-host products. A host counts as in session when the
        /// machine is configured and at least one viewer is connected. When showRPCNotifcatons is
        /// empty, the INI value is used instead, and only "1" shows the toast. The toast popup is
        /// created only while in session.
        /// </summary>
        public void ShowOrHideHostToastPopup(string showRPCNotifcatons = "" , List<ConnectedViewerInfoClass> allConnectedViewerDetails = null)
        {
            try
            {
                bool isProductMatches = (IsFullSuite() || IsRegularHost());
                if (isProductMatches)
                {
                    bool isShowToastPopup = false;
                    bool isHideToastPopUp = false;
                    bool isHostInSession = false;
                    // ReconnectionSuccess is read and cleared together, so RetainWhiteBoardDrawing
                    // runs once per reconnection.
                    bool isReconnectionSuccess = ReconnectionSuccess;
                    if (isReconnectionSuccess)
                    {
                        ReconnectionSuccess = false;
                    }

                    if (allConnectedViewerDetails == null)
                    {
                        // A null list triggers a fresh query of connected viewers; callers that
                        // already hold the list pass it in to skip that query.
                        allConnectedViewerDetails = GetAllConnctedViewersInfo();
                    }

                    if (IsMachineConfigured() && allConnectedViewerDetails.Count > 0)
                    {
                        if (HostToastPopUPObj == null)
                        {
                            HostToastPopUPObj = new ToastPopUP();
                        }

                        if (string.IsNullOrEmpty(showRPCNotifcatons))
                        {
                            showRPCNotifcatons = ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings");
                        }

                        isShowToastPopup = showRPCNotifcatons == "1";
                        // The hide-toast popup is shown only when the toast would be shown, the
                        // popup exists, and its IsHide is false.
                        isHideToastPopUp = isShowToastPopup && HideToastPopUpObj != null && !HideToastPopUpObj.IsHide;
                        isHostInSession = true;
                    }

                    string status = $"ShowOrHideHostToastPopup - isReconnectionSuccess : {isReconnectionSuccess} || isShowToastPopup : {isShowToastPopup}  ||  isHideToastPopUp : {isHideToastPopUp}  ||  isHostInSession : {isHostInSession}";
                    Log.WriteLogFile(status);
                    
                    // Branches are checked in order. Notifications on shows the populated toast.
                    // No session closes and discards it. Otherwise the toast is hidden if visible,
                    // or, if already hidden, only its toggle button is unchecked.
                    if (HostToastPopUPObj != null)
                    {
                        if (isReconnectionSuccess)
                            HostToastPopUPObj.RetainWhiteBoardDrawing();
                        
                        Log.WriteLogFile("Toast popup object is not null");
                        if (isShowToastPopup)
                        {
                            Log.WriteLogFile("isShowToastPopup [" + isShowToastPopup + "]");
                            HostToastPopUPObj.PopulateToastPopup(allConnectedViewerDetails);
                            HostToastPopUPObj.Show();
                        }
                        else if (!isHostInSession)
                        {
                            Log.WriteLogFile("HostToastPopUPObj Closing");
                            HostToastPopUPObj.Close();
                            HostToastPopUPObj = null;
                        }
                        else if (HostToastPopUPObj.IsVisible)
                        {
                            HostToastPopUPObj.Hide();
                            Log.WriteLogFile("HostToastPopUPObj hide");
                        }
                        else
                        {
                            HostToastPopUPObj.tgbtnShowHide.IsChecked = false;
                        }
                    }

                    if (HideToastPopUpObj != null)
                    {
                        Log.WriteLogFile("Hide Toast PopUp object is not null");
                        // When the hide-toast popup is shown, it takes the toast's place: the
                        // toast is still populated with current viewers but hidden.
                        if (isHideToastPopUp)
                        {
                            HostToastPopUPObj.PopulateToastPopup(allConnectedViewerDetails);
                            HostToastPopUPObj.Hide();
                            HideToastPopUpObj.Show();
                            Log.WriteLogFile("Hide Toast PopUp showing");
                        }
                        else
                        {
                            HideToastPopUpObj.Hide();
                            Log.WriteLogFile("Hide Toast PopUp hide");
                        }
                    }

                    // The tray menu is refreshed after every popup decision, so its items reflect
                    // the state just set.
                    UpdateSystemTrayOptionsAndStatus();

                    // For regular hosts, the status window is hidden during a session and shown
                    // when configured but idle. When the machine is not configured, neither call
                    // is made.
                    if (GetInstance.IsRegularHost())
                    {
                        if (isHostInSession)
                        {
                            HostConfigurationStatusWindow.GetInstance.Hide();
                        }
                        else if (IsMachineConfigured())
                        {
                            HostConfigurationStatusWindow.GetInstance.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowOrHideHostToastPopup : " + ex.ToString());
            }

        }

        /// <summary>
        /// Refreshes the tray menu when the icon exists. Otherwise ToggleNotifyIconVisibility
        /// creates it and sets its visibility.
        /// </summary>
        public void UpdateSystemTrayOptionsAndStatus()
        {
            try
            {
                if (TrayNotifyIconObj != null)
                {
                    TrayNotifyIconObj.UpdateContextMenuItems();
                }
                else
                {
                    ToggleNotifyIconVisibility();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ USTOS [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// A store-app UI never gets a tray icon, not even one created here. Logged out, the icon
        /// is always shown. Logged in, it is shown when MinimizeTray is empty or "0" and hidden for
        /// any other value.
        /// </summary>
        public void ToggleNotifyIconVisibility()
        {
            try
            {
                if (IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    return;
                }
                if (TrayNotifyIconObj == null)
                {
                    TrayNotifyIconObj = new TrayNotifyIcon();
                }
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    string minTray = ConfigurationIniFile.GetInstance.Read("MinimizeTray", "General Settings");
                    if (string.IsNullOrEmpty(minTray) || (minTray == "0"))
                    {
                        TrayNotifyIconObj.Show();
                        Log.WriteLogFile("Application is logged in case so showing tray");
                    }
                    else
                    {
                        TrayNotifyIconObj.Hide();
                        Log.WriteLogFile("Application is logged in case so hiding tray");
                    }
                }
                else
                {
                    TrayNotifyIconObj.Show();
                    Log.WriteLogFile("Application is not logged in case so showing tray");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToggleNotifyIconVisibility : " + ex.ToString());
            }
        }

        #endregion

        #region MenuCLICK

        private void menuSendErrorReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prevent duplicate Error report user control display
                if (LoadDynamicUserControl.Content is SendErrorReport)
                {
                    return;
                }
                DisplayUserControl(UserControlTypes.SendErrorReport, null, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuSendErrorReport_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Delegates to the CommonMethods singleton; any exception is logged so the click handler
        /// never throws.
        /// </summary>
        private void menuAboutCalvaBex_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonMethods.GetInstance.ShowAboutCalvaBexDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuAboutCalvaBex_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Logout is delegated to LogoutApplication, and exceptions are only logged, so the menu
        /// click itself never fails.
        /// </summary>
        private void menuLogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogoutApplication();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuLogOut_Click : " + ex.ToString());
            }
        }

        #endregion
    }
}
