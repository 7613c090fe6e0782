/*
 * Decides which account banners appear, which action buttons each host row in the grid shows, and
 * which viewers are listed on the local machine's own row. Banner and row decisions combine INI
 * settings read through ConfigurationIniFile with each RemoteHostModel's status, OS code, version
 * and any open viewer windows, and turn the result into WPF Visibility values.
 * PopuplateButtonsHostGridRow is the main row entry point and calls the smaller predicates that
 * follow it. Connected viewers come from the "multiple_conn" INI section, plus performance viewers
 * when IsPerformanceHostDeepIntegration is set. ShowSelfMachineDetails pushes that list to the
 * self rows on the UI thread and then signals a named event. CloseConnectedViewer disconnects a
 * single viewer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Threading;

using GalviRio.Properties;
using Hardcodet.Wpf.TaskbarNotification;
using Ookii.Dialogs.Wpf;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// This method show free trail banner for calvabex free user through config file.
        /// </summary>
        public void ShowFreeTrialGrid()
        {
            // The whole banner decision is wrapped, so any failure while reading settings or
            // switching banners is logged and leaves the banners as they were.
            try
            {
                // Banners are considered only when "Login" in the "DesktopIconClick" section reads
                // exactly "true". Any other value, including an empty one, goes to the log-only
                // branch.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    var currentUserControl = GetCurrentVisibleUserControl();
                    // A visible user control suppresses banners unless IsRegularHost() is true. On
                    // a regular host the check falls through even while a control is shown.
                    if (currentUserControl != UserControlTypes.NoUserControl && IsRegularHost() == false)
                    {
                        Log.WriteLogFile("Not require to show any Freetrail/Reactivate/Upgrade banners for : " + currentUserControl.ToString());
                        return;
                    }

                    // The initial list is only a default, because the out argument below replaces
                    // it.
                    List<string> FTInfoLst = new List<string>();
                    string ftmessage = string.Empty;
                    string strBannerVisibilityFlag = string.Empty;
                    string strFTBannerTitle = string.Empty;

                    // ShouldShowAccountStatusBanner decides whether any account banner applies.
                    // Its list supplies the message, title and visibility flag as entries 0, 1 and
                    // 2.
                    if (ShouldShowAccountStatusBanner(out FTInfoLst))
                    {
                        // Both current banners are captured before any change, so each branch can
                        // clear a banner that would conflict with the one it shows.
                        BannerTypes upBanner = GetCurrentVisibleUpperBanner();
                        BannerTypes lwBanner = GetCurrentVisibleLowerBanner();

                        // Nothing changes unless an upper banner is currently visible. The lower
                        // banner is only switched on this path.
                        if (upBanner != BannerTypes.NoBanner)
                        {
                            // If the list has fewer than three entries, the failing index read is
                            // absorbed by the empty catch and earlier assignments are kept. For
                            // example, a one-entry list sets only ftmessage, so title and flag
                            // stay empty and the chain below ends in the free-trial branch.
                            try
                            {
                                if (FTInfoLst.Count > 0)
                                {
                                    ftmessage = FTInfoLst[0];
                                    strFTBannerTitle = FTInfoLst[1];
                                    strBannerVisibilityFlag = FTInfoLst[2];
                                }
                            }
                            catch (Exception ex1)
                            {
                            }

                            // Branches are tested in order. The flag is compared as the exact
                            // strings "true" and "false", and the title is compared against
                            // localized resource strings, so a title in any other form falls to
                            // the last branch.
                            if (strBannerVisibilityFlag == "true" && strFTBannerTitle == strings.String_Reactivate)
                            {
                                // Reactivate replaces only a free-trial upper banner. Other upper
                                // banners stay alongside it.
                                if (upBanner == BannerTypes.FreeTrial)
                                {
                                    DisplayUpperBanner(BannerTypes.NoBanner, false);
                                }

                                Log.WriteLogFile("showing ReActivate banner");
                                DisplayLowerBanner(BannerTypes.ReActivate);
                            }
                            else if (strBannerVisibilityFlag == "true" && strFTBannerTitle == strings.String_FreeTrial)
                            {
                                Log.WriteLogFile("showing Free banner");
                                // Only the upper banner changes here, and any lower banner is left
                                // as it is.
                                DisplayUpperBanner(BannerTypes.Free, false);
                            }
                            else if (strBannerVisibilityFlag == "true" && strFTBannerTitle == strings.String_UpgradeNow1
                                && ConfigurationIniFile.GetInstance.Read("FreeTrailDays", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "0")
                            {
                                // This branch also requires "FreeTrailDays", read from the section
                                // named after the stored username, to be "0". With flag "true", an
                                // upgrade title and days "3", none of the branches above match, so
                                // the final free-trial branch runs.
                                Log.WriteLogFile("showing ReActivate UpGrade");
                                // Unlike the first Reactivate branch, this overload also receives
                                // FTInfoLst.
                                DisplayLowerBanner(BannerTypes.UpGrade, FTInfoLst);

                                // The upper free or free-trial banner is cleared once the lower
                                // banner is up, so the two are not shown together.
                                if (upBanner == BannerTypes.FreeTrial || upBanner == BannerTypes.Free)
                                {
                                    DisplayUpperBanner(BannerTypes.NoBanner, false);
                                }
                            }
                            else if (strBannerVisibilityFlag == "false")
                            {
                                // A "false" flag shows Reactivate whatever the title is.
                                Log.WriteLogFile("showing ReActivate banner");
                                DisplayLowerBanner(BannerTypes.ReActivate, FTInfoLst);

                                if (upBanner == BannerTypes.FreeTrial || upBanner == BannerTypes.Free)
                                {
                                    DisplayUpperBanner(BannerTypes.NoBanner, false);
                                }
                            }
                            else
                            {
                                // Reached for any other flag value, including an empty one, and
                                // for a "true" flag whose title matched none of the branches
                                // above.
                                Log.WriteLogFile("showing freetrail banner");
                                DisplayUpperBanner(BannerTypes.FreeTrial, false);

                                // Only these three lower banner kinds are cleared. A SignUpNow
                                // lower banner, for example, stays visible.
                                if (lwBanner == BannerTypes.ReActivate || lwBanner == BannerTypes.UpGrade || lwBanner == BannerTypes.FreeTrial)
                                {
                                    DisplayLowerBanner(BannerTypes.NoBanner);
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("Not require to show any freetrail banners");
                    }
                }
                else
                {
                    Log.WriteLogFile("Since usershow any freetrail banners");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(" ex @ sft [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Acts only while BannerCollapseTimer exists: it stops the timer and switches the lower
        /// banner to SignUpNow. With no timer, nothing changes.
        /// </summary>
        public void RemoveTrustedBanner()
        {
            try
            {
                if (BannerCollapseTimer != null)
                {
                    BannerCollapseTimer.Stop();
                    DisplayLowerBanner(BannerTypes.SignUpNow);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ RemoveTrustedBanner [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets ucUpperGrid.IsDiaplsyAttendedOption from the user's plan. Product types other than
        /// Business return early and leave the flag as it was.
        /// </summary>
        private void CanDisplayAttendedOption()
        {
            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.Business)
                {
                    return;
                }

                // Both reads fetch the same key, so plan_desc and ecomflag are looked up in the
                // same per-user section.
                string uid = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string SimpleUserId = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string plandesc = ConfigurationIniFile.GetInstance.Read("plan_desc", SimpleUserId);
                string EcomFlag = ConfigurationIniFile.GetInstance.Read("ecomflag", uid);
                string uPackageName = ConfigurationIniFile.GetInstance.Read("PlanType", "General Settings");

                // Comparisons are case-insensitive through ToLower. For example, plan "Free" with
                // ecomflag "N" hides the attended option, while the same plan with "Y" shows it,
                // as does any plan outside the four listed.
                if ((plandesc.ToLower() == "consumer/soho" || plandesc.ToLower() == "free" || plandesc.ToLower() == "consumer" || plandesc.ToLower() == "soho") && EcomFlag.ToLower() != "y")
                {
                    ucUpperGrid.IsDiaplsyAttendedOption = false;
                }
                else
                {
                    ucUpperGrid.IsDiaplsyAttendedOption = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CanDisplayAttendedOption : " + ex.ToString());
            }
        }

        /// <summary>
        /// Hides the connect, separator, file-transfer, more-menu and chat buttons of one row.
        /// ShowEndSession, ShowCancelButton and ShowDisplayMessage are not touched, so callers set
        /// those themselves.
        /// </summary>
        public void CollapseButtonsInHostGridRow(RemoteHostModel heldItem)
        {
            try
            {
                heldItem.ShowPerfConnectButton = Visibility.Collapsed;
                heldItem.ShowClassicConnectButton = Visibility.Collapsed;
                heldItem.ShowConnectSeperator = Visibility.Collapsed;
                heldItem.ShowFTButton = Visibility.Collapsed;
                heldItem.ShowContextMenuMoreButton = Visibility.Collapsed;
                heldItem.ShowChatButton = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CollaspeHostGrid: " + ex.ToString());
            }
        }

        /// <summary>
        /// Recomputes a host row's button visibilities from its current state. Rows with an empty
        /// HostName are left untouched. Passing isShowConnectButton as false makes the connect
        /// buttons Hidden, so they keep their layout space.
        /// </summary>
        public void PopuplateButtonsHostGridRow(RemoteHostModel heldItem, bool isShowConnectButton = true)
        {
            try
            {
                if (!string.IsNullOrEmpty(heldItem.HostName))
                {
                    // The local machine's own row gets only the more-menu button recomputed. Its
                    // other buttons keep their previous values.
                    if (heldItem.ShowSelfComputer == Visibility.Visible)
                    {
                        heldItem.ShowContextMenuMoreButton = BoolToVisibility(IsContextMenuMoreVisible(heldItem));
                    }
                    else if (!string.IsNullOrEmpty(heldItem.DisplayMessage))
                    {
                        // A pending message takes over the row: every action button collapses, and
                        // Cancel is offered except when the message is the refused-connection
                        // text.
                        heldItem.ShowDisplayMessage = Visibility.Visible;
                        heldItem.ShowCancelButton = (heldItem.DisplayMessage == strings.String_RemoteUserRefusedConn1) ? Visibility.Collapsed : Visibility.Visible;
                        CollapseButtonsInHostGridRow(heldItem);
                    }
                    else
                    {
                        // Values are computed into locals and assigned to the row together at the
                        // end. If a helper throws partway, the catch logs it and the row keeps all
                        // of its previous visibilities.
                        Visibility endSession = Visibility.Collapsed,
                            ftButton = Visibility.Collapsed,
                            contextMenuMoreButton = Visibility.Collapsed,
                            chatButton = Visibility.Collapsed;
                        Visibility classicVisible = Visibility.Collapsed,
                            performanceVisible = Visibility.Collapsed,
                            connectSeparator = Visibility.Collapsed;

                        // End session replaces the connect and file-transfer buttons when the host
                        // is in status 2 and fails VersionCheckForHostSupportM2O. For example, OS
                        // code 1 at version 7600 in status 2 shows End session, with chat and the
                        // menu still computed below.
                        if (!VersionCheckForHostSupportM2O(heldItem.iHostVersion, heldItem.HostOS) && heldItem.HostStatus == 2)
                        {
                            endSession = Visibility.Visible;
                        }
                        else
                        {
                            IsConnectButtonVisible(heldItem, ref classicVisible, ref performanceVisible);
                            if (!isShowConnectButton)
                            {
                                // Hidden rather than Collapsed keeps the buttons' layout slots, so
                                // the rest of the row does not shift.
                                classicVisible = Visibility.Hidden;
                                performanceVisible = Visibility.Hidden;
                            }
                            ftButton = IsFTButtonVisible(heldItem);
                        }

                        // Chat and the more-menu button are computed on both paths, so they can
                        // appear next to End session.
                        chatButton = IsChatButtonVisible(heldItem.HostStatus, heldItem.HostOS, heldItem.iHostVersion);
                        contextMenuMoreButton = BoolToVisibility(IsContextMenuMoreVisible(heldItem));

                        // The separator is visible only when classic connect and at least one of
                        // file transfer or chat are visible. Otherwise it is Collapsed beside End
                        // session and Hidden elsewhere; for example, classic visible with file
                        // transfer and chat hidden gives Hidden.
                        if (classicVisible == Visibility.Visible && (ftButton == Visibility.Visible || chatButton == Visibility.Visible))
                        {
                            connectSeparator = Visibility.Visible;
                        }
                        else
                        {
                            connectSeparator = endSession == Visibility.Visible ? Visibility.Collapsed : Visibility.Hidden;
                        }

                        heldItem.ShowClassicConnectButton = classicVisible;
                        heldItem.ShowPerfConnectButton = performanceVisible;
                        heldItem.ShowFTButton = ftButton;
                        heldItem.ShowEndSession = endSession;
                        heldItem.ShowContextMenuMoreButton = contextMenuMoreButton;
                        heldItem.ShowChatButton = chatButton;
                        heldItem.ShowConnectSeperator = connectSeparator;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PopuplateButtonsHostGridRow: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true for any row whose GroupInfo is not "-3". For "-3" rows it is true only when
        /// at least one menu entry would show: reboot, command-line viewer, clear credentials or
        /// desktop shortcut. Exceptions are logged and give false.
        /// </summary>
        private bool IsContextMenuMoreVisible(RemoteHostModel hostItem)
        {
            try
            {
                if (hostItem.GroupInfo == "-3")
                {
                    // isCommercialPlan is fixed to false, so every helper below is evaluated for
                    // the non-commercial case.
                    bool isCommercialPlan = false;
                    int hostStatus = hostItem.HostStatus;
                    int machineos = hostItem.HostOS;
                    int hostVersion = hostItem.iHostVersion;
                    string machineName = hostItem.HostName;
                    string macid = hostItem.MachineID;

                    // For OS code 1 the dotted HostOSVersion is flattened to an integer, e.g.
                    // "10.0.1" becomes 1001, and any parse failure leaves 0. Other OS codes always
                    // pass 0.
                    int iHostOSVersion = 0;
                    if (machineos == 1)
                    {
                        try
                        {
                            iHostOSVersion = Convert.ToInt32(hostItem.HostOSVersion.Replace(".", ""));
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    string strHostOSVersion = hostItem.HostOSVersion;

                    // Checks run in order and return at the first visible entry, so later helpers
                    // are not called once one succeeds.
                    if (IsRebootVisibile(isCommercialPlan, hostStatus, machineos, hostVersion, iHostOSVersion, strHostOSVersion))
                    {
                        return true;
                    }

                    if (IsCommandLineViewerVisible(isCommercialPlan, hostStatus, machineos, hostVersion, strHostOSVersion))
                    {
                        return true;
                    }

                    if (IsClearCredVisibile(isCommercialPlan, machineName, macid))
                    {
                        return true;
                    }

                    if (GetDesktopShortCutSubRegion(machineName, macid, isCommercialPlan, hostItem.HostOSVersion, machineos, hostVersion, hostItem.IsSchedulerItem).IsRegionVisible)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ IsContextMenuMoreVisible: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed, never Hidden, so a false result also frees
        /// the element's layout space.
        /// </summary>
        private Visibility BoolToVisibility(bool isVisible)
        {
            try
            {
                if (isVisible)
                {
                    return Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ BoolToVisibility : " + ex.ToString());
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Visible only when ObjUt.User is false and personalKeySet is "1". The local machine then
        /// also needs status 1, other hosts need status 1 or 2, and every other case is Collapsed.
        /// </summary>
        private Visibility IsPersonalKeyButtonVisible(int machineStatus, string personalKeySet, bool isSelfMachine)
        {
            if (ObjUt.User == false && personalKeySet == "1")
            {
                if (isSelfMachine)
                {
                    if (machineStatus == 1)
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    if (machineStatus == 1 || machineStatus == 2)
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }


        /// <summary>
        /// True only when the host version reaches the minimum for its OS code: 7663 for code 1,
        /// 7710 for code 2, 460 for code 6. Any other OS code is false, and OS 1 at 7663 passes
        /// while 7662 fails.
        /// </summary>
        public bool VersionCheckForHostSupportM2O(int hostVersion, int machineOS)
        {
            if ((machineOS == 1 && hostVersion >= 7663) || (machineOS == 2 && hostVersion >= 7710) || (machineOS == 6 && hostVersion >= 460))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the two connect-button visibilities for a host whose status is not 0. For status 0
        /// both ref arguments keep the caller's values, which PopuplateButtonsHostGridRow
        /// initializes to Collapsed.
        /// </summary>
        private void IsConnectButtonVisible(RemoteHostModel heldItem, ref Visibility classicVisible, ref Visibility performanceVisible)
        {
            if (heldItem.HostStatus != 0)/*Host machine is Online*/
            {
                // A "-cb" marker in HostOSVersion hides both buttons before any window is checked.
                if (heldItem.HostOSVersion.Contains("-cb"))
                {
                    classicVisible = Visibility.Hidden;
                    performanceVisible = Visibility.Hidden;
                    return;
                }

                // An open regular viewer window whose title names this host hides both buttons.
                if (CheckRegularConnectedORNotExists(heldItem.HostName))
                {
                    classicVisible = Visibility.Hidden;
                    performanceVisible = Visibility.Hidden;
                    return;
                }

                // If the host passes the performance version check, both buttons show unless a
                // performance viewer window for it is open. Otherwise only classic shows and
                // performance is Hidden.
                if (VersionCheckForPerformanceConnection(heldItem))
                {
                    if (CheckPerfConnectedORNotExists(heldItem.HostName))
                    {
                        classicVisible = Visibility.Hidden;
                        performanceVisible = Visibility.Hidden;
                        return;
                    }

                    classicVisible = Visibility.Visible;
                    performanceVisible = Visibility.Visible;
                }
                else
                {
                    classicVisible = Visibility.Visible;
                    performanceVisible = Visibility.Hidden;
                }

                // Runs last and can override either outcome above, hiding both buttons when
                // concurrent sessions are disabled for this host.
                if (IsConcurrentSessionDisable(heldItem))
                {
                    classicVisible = Visibility.Hidden;
                    performanceVisible = Visibility.Hidden;
                    return;
                }
            }
        }

        /// <summary>
        /// Single-answer form of the connect check. It returns false for status 0, a "-cb" marker,
        /// a running classic viewer, a running performance viewer when supported, OS 4 in status 2,
        /// or disabled concurrent sessions. It asks CommonMethods about running viewers instead of
        /// scanning window titles, and it adds the OS 4 rule that the ref overload lacks.
        /// </summary>
        private bool IsConnectButtonVisible(RemoteHostModel heldItem)
        {
            if (heldItem.HostStatus == 0)
            {
                return false;
            }

            if (heldItem.HostOSVersion.Contains("-cb"))
            {
                return false;
            }

            if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(heldItem.HostName))
            {
                return false;
            }

            if (VersionCheckForPerformanceConnection(heldItem))
            {
                if (CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(heldItem.HostName))
                {
                    return false;
                }
            }

            if ((heldItem.HostOS == 4) && (heldItem.HostStatus == 2))
            {
                return false;
            }

            if (IsConcurrentSessionDisable(heldItem))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the expected window title as the machine name followed by the performance header
        /// text, and reports true when GetHandleWindow finds a handle. Exceptions are logged and
        /// count as not connected.
        /// </summary>
        public bool CheckPerfConnectedORNotExists(string machineName)
        {
            try
            {
                IntPtr H_WND = IntPtr.Zero;
                string titleName = machineName + SetupProductTypeMapping.GetInstance.GetHeaderName(HeaderNameEnum.Performance);
                H_WND = CommonMethods.GetInstance.GetHandleWindow(titleName);

                // The handle is compared through its string form, so only a zero handle reads as
                // no window.
                if (H_WND.ToString() != "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckPerfConnectedORNotExists : " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Collects main-window titles of both core viewer executables (GetCoreViewerExeName with
        /// false and with true). Returns true when any title contains the machine name followed by
        /// " - ", e.g. "PC1" matches "PC1 - Session".
        /// </summary>
        public bool CheckRegularConnectedORNotExists(string machineName)
        {
            try
            {
                // Errors while collecting or scanning titles are swallowed here and end in false
                // without a log entry.
                try
                {
                    List<string> crtXitlist = new List<string>();
                    crtXitlist.AddRange(this.GetListOfWindowsTitle(GetCoreViewerExeName(false)));
                    crtXitlist.AddRange(this.GetListOfWindowsTitle(GetCoreViewerExeName(true)));
                    foreach (string title in crtXitlist)
                    {
                        if (title.Contains($"{machineName} - "))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckRegularConnectedORNotExists: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Gathers the non-empty main-window titles of every process with the given name. Processes
        /// without a main window report an empty title and are skipped, and on an error the titles
        /// gathered so far are returned.
        /// </summary>
        public List<string> GetListOfWindowsTitle(string processName)
        {
            List<string> titles = new List<string>();
            try
            {
                // Process.GetProcessesByName matches the bare process name, so the argument is
                // compared without a file extension.
                Process[] allProcess = Process.GetProcessesByName(processName);
                foreach (Process process in allProcess)
                {
                    if (process.MainWindowTitle != "")
                    {
                        titles.Add(process.MainWindowTitle);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ while getting windows titles [" + ex.ToString() + "]");
            }
            return titles;
        }

        /// <summary>
        /// True only when the user's "concurrent_remote_sessions" is "0" and either the host is in
        /// status 2 or IsInsessionIndicatorDisabled holds. Any other setting value, including an
        /// empty one, allows connecting.
        /// </summary>
        private bool IsConcurrentSessionDisable(RemoteHostModel heldItem)
        {
            string uid = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (ConfigurationIniFile.GetInstance.Read("concurrent_remote_sessions", uid) == "0")
            {
                if (heldItem.HostStatus == 2 || IsInsessionIndicatorDisabled(heldItem))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Applies only to sub-users: true when their "in-session_indicator" setting is "0" and the
        /// host row has DisableInsessionIndicator set.
        /// </summary>
        public bool IsInsessionIndicatorDisabled(RemoteHostModel heldItem)
        {
            if (ObjUt.SubUser)
            {
                string uid = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                if (ConfigurationIniFile.GetInstance.Read("in-session_indicator", uid) == "0")
                {
                    if (heldItem.DisableInsessionIndicator)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// A host in status 0 gets a Collapsed file-transfer button. Otherwise IsFTEnabledForHost
        /// decides.
        /// </summary>
        private Visibility IsFTButtonVisible(RemoteHostModel heldItem)
        {
            if (heldItem.HostStatus == 0)
            {
                return Visibility.Collapsed;
            }
            return IsFTEnabledForHost(heldItem.HostOS, heldItem.HostOSVersion, heldItem.iHostVersion);
        }

        /// <summary>
        /// Collapsed when the user's "FTAllowed" is "0". For OS code 6 the button is Hidden below
        /// the version limits. Every other case is Visible, including all other OS codes.
        /// </summary>
        public Visibility IsFTEnabledForHost(int machineOS, string hostOSDetail, int hostVersion)
        {
            string uid = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            if (ConfigurationIniFile.GetInstance.Read("FTAllowed", uid) == "0")
            {
                return Visibility.Collapsed;
            }

            if (machineOS == 6)
            {
                // && binds tighter than ||, so this reads (cli and below 4182) or below 460. A
                // "-cli" host at version 1000 is Hidden, while a non-cli host at 1000 is Visible.
                if (hostOSDetail.Contains("-cli") && hostVersion < 4182
                    || hostVersion < 460)
                {
                    return Visibility.Hidden;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Looks for a window whose title is built as File Transfer to followed by the quoted
        /// machine name, and reports true for a non-zero handle. Exceptions are logged and give
        /// false.
        /// </summary>
        public bool CheckPerfFTConnectedORNotExists(string machineName)
        {
            try
            {
                IntPtr H_WND = IntPtr.Zero;
                string titleName = "File Transfer to \"" + machineName + "\"";
                H_WND = CommonMethods.GetInstance.GetHandleWindow(titleName);

                if (H_WND.ToString() != "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CheckPerfFTConnectedORNotExists: " + ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Chat requires the Business product type, host status 1 or 2, and a version at the OS
        /// minimum: 7669 for code 1, 7720 for code 2, 4123 for code 6. The "video_chat_presession"
        /// setting must also allow it.
        /// </summary>
        private Visibility IsChatButtonVisible(int machineStatus, int machineOS, int hostVersion)
        {

            if (ProductInfo.ProductType != ProductTypeEnum.Business)
            {
                return Visibility.Collapsed;
            }

            if (machineStatus == 1 || machineStatus == 2)
            {
                if ((machineOS == 1 && hostVersion >= 7669) || (machineOS == 2 && hostVersion >= 7720)
                    || (machineOS == 6 && hostVersion >= 4123))
                {
                    string uid = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                    string videoChat = ConfigurationIniFile.GetInstance.Read("video_chat_presession", uid);
                    // An empty setting counts as enabled, so users without the key still see the
                    // button. Any value other than "1" hides it.
                    if (string.IsNullOrEmpty(videoChat) || (videoChat == "1"))
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the viewers window in its modal form.
        /// </summary>
        private void ViewAllViewersButton_Click(object sender, RoutedEventArgs e)
        {
            ShowViewAllViewersWindow(false);
        }

        /// <summary>
        /// Brings this window forward and opens the AccessedHost viewer list, unless
        /// AccessedHost.Instance shows one is already open. From a toast it opens modeless;
        /// otherwise ShowDialogExtention opens it.
        /// </summary>
        public void ShowViewAllViewersWindow(bool fromToastPopUp = false)
        {
            try
            {
                // A minimized window is only restored. Show is called when the window is not
                // visible and IsRegularHost() is false, so a hidden regular host is activated
                // without being shown.
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                else if (!IsVisible && IsRegularHost() == false)
                {
                    GetInstance.Show();
                }

                GetInstance.Activate();

                if (AccessedHost.Instance == null)
                {

                    AccessedHost ahtemp = new AccessedHost(GetAllConnctedViewersInfo(), fromToastPopUp)
                    {
                        Owner = GetCurrentParrentWindow()
                    };

                    if (fromToastPopUp)
                    {
                        // Dimming to 0.3 and turning off hit testing block input to this window
                        // without blocking the caller. The Closing handler below restores both.
                        this.Opacity = 0.3;
                        this.IsHitTestVisible = false;

                        ahtemp.Show();
                        ahtemp.Closing += new System.ComponentModel.CancelEventHandler((object sender, CancelEventArgs e) =>
                        {
                            this.Opacity = 1;
                            this.IsHitTestVisible = true;
                        });
                    }
                    else
                    {
                        ahtemp.ShowDialogExtention();
                    }

                    ahtemp = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ShowViewAllViewersWindow : " + ex.ToString());
            }
        }

        private void ConnectedViewerCancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's Tag carries the viewer machine ID. A non-Button sender, a
                // non-string Tag or an empty ID does nothing.
                if ((sender as System.Windows.Controls.Button) is System.Windows.Controls.Button viewerCancelBtn
                    && (viewerCancelBtn.Tag as string) is string viewerMachineID
                    && !string.IsNullOrEmpty(viewerMachineID))
                {
                    CloseConnectedViewer(viewerMachineID);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ConnectedViewerCancelClick : " + ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes the local machine's rows with the current viewer list, updates the toast popup
        /// and sticky note on the UI thread, then signals a named event.
        /// </summary>
        public void ShowSelfMachineDetails()
        {
            try
            {
                // Two rows can represent this machine: one in CompleteHostList and one among the
                // children of the "-2" group in RemoteHostObsColData. Either may be absent.
                var list = CompleteHostList;
                var list2 = RemoteHostObsColData;
                RemoteHostModel selfMachine = list?.FirstOrDefault(x => x.ShowSelfComputer == Visibility.Visible);
                RemoteHostModel raSelfMachine = list2?.FirstOrDefault(x => x.GroupInfo == "-2")?.Children?.FirstOrDefault(y => y.ShowSelfComputer == Visibility.Visible);
                // The viewer list is read once before dispatching, so both rows, the toast and the
                // sticky note get the same snapshot.
                List<ConnectedViewerInfoClass> allConnectedViewerDetails = GetAllConnctedViewersInfo();
                // Dispatcher.Invoke runs synchronously, so the event below is set only after the
                // UI update finishes. If Application.Current is null, the UI work is skipped but
                // the event is still set.
                System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    if (selfMachine != null)
                    {
                        PopulateSelfMachineConnectedViewers(selfMachine, allConnectedViewerDetails);
                    }
                    if (raSelfMachine != null)
                    {
                        PopulateSelfMachineConnectedViewers(raSelfMachine, allConnectedViewerDetails);
                    }

                    ShowOrHideHostToastPopup("", allConnectedViewerDetails);

                    // The sticky note is updated only while StickyNote.Instance is set.
                    if (StickyNote.Instance != null)
                    {
                        stickyNote.RemoveViewer(allConnectedViewerDetails);
                    }
                }));

                //To notify Accessed host to get data from this class instatead of from services
                try
                {
                    // This constructor opens or creates the system-wide named event. ManualReset
                    // keeps it signalled for every waiter until it is reset.
                    System.Threading.EventWaitHandle eventWaitHandle = new System.Threading.EventWaitHandle(false,
                    System.Threading.EventResetMode.ManualReset,
                    PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);

                    eventWaitHandle.Set();
                    Log.WriteLogFile("SSMD event set : " + PredefinedGlobalEvents.GetInstance.EVENT_REFRESH_ACCESSED_HOST_UI);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception at ConnectedHostEvent : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception at ShowSelfMachineDetails : " + ex.ToString());
            }
        }


        /// <summary>
        /// Lays out the self-machine row by viewer count: one viewer fills slot 1 (height 70), two
        /// fill both slots (105), three or more show only the count (70), and none clears
        /// everything (35). A null list is fetched with GetAllConnctedViewersInfo.
        /// </summary>
        public void PopulateSelfMachineConnectedViewers(RemoteHostModel hostMachineItem, List<ConnectedViewerInfoClass> allConnectedViewerDetails = null)
        {
            try
            {
                if (allConnectedViewerDetails == null)
                {
                    allConnectedViewerDetails = GetAllConnctedViewersInfo();
                }

                if (allConnectedViewerDetails.Count > 0)
                {
                    if (allConnectedViewerDetails.Count == 1)
                    {
                        hostMachineItem.ShowConnectedViewer1 = Visibility.Visible;
                        hostMachineItem.ConnectedViewer1Name = allConnectedViewerDetails[0].viewerName;
                        hostMachineItem.ConnectedViewer1MACID = allConnectedViewerDetails[0].viewerMachineID;

                        hostMachineItem.ShowConnectedViewer2 = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewer2Name = string.Empty;
                        hostMachineItem.ConnectedViewer2MACID = string.Empty;

                        hostMachineItem.ShowAllConnectedViewers = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewersCount = string.Empty;

                        hostMachineItem.GridHeight = 70;
                    }
                    else if (allConnectedViewerDetails.Count == 2)
                    {
                        hostMachineItem.ShowConnectedViewer1 = Visibility.Visible;
                        hostMachineItem.ConnectedViewer1Name = allConnectedViewerDetails[0].viewerName;
                        hostMachineItem.ConnectedViewer1MACID = allConnectedViewerDetails[0].viewerMachineID;

                        hostMachineItem.ShowConnectedViewer2 = Visibility.Visible;
                        hostMachineItem.ConnectedViewer2Name = allConnectedViewerDetails[1].viewerName;
                        hostMachineItem.ConnectedViewer2MACID = allConnectedViewerDetails[1].viewerMachineID;

                        hostMachineItem.ShowAllConnectedViewers = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewersCount = string.Empty;

                        hostMachineItem.GridHeight = 105;
                    }
                    else
                    {
                        // With three or more viewers the names are not listed; four viewers, for
                        // example, set ConnectedViewersCount to "4".
                        hostMachineItem.ShowConnectedViewer1 = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewer1Name = string.Empty;
                        hostMachineItem.ConnectedViewer1MACID = string.Empty;

                        hostMachineItem.ShowConnectedViewer2 = Visibility.Collapsed;
                        hostMachineItem.ConnectedViewer2Name = string.Empty;
                        hostMachineItem.ConnectedViewer2MACID = string.Empty;

                        hostMachineItem.ShowAllConnectedViewers = Visibility.Visible;
                        hostMachineItem.ConnectedViewersCount = allConnectedViewerDetails.Count.ToString();

                        hostMachineItem.GridHeight = 70;
                    }
                }
                else
                {
                    hostMachineItem.ShowConnectedViewer1 = Visibility.Collapsed;
                    hostMachineItem.ConnectedViewer1Name = string.Empty;
                    hostMachineItem.ConnectedViewer1MACID = string.Empty;

                    hostMachineItem.ShowConnectedViewer2 = Visibility.Collapsed;
                    hostMachineItem.ConnectedViewer2Name = string.Empty;
                    hostMachineItem.ConnectedViewer2MACID = string.Empty;

                    hostMachineItem.ShowAllConnectedViewers = Visibility.Collapsed;
                    hostMachineItem.ConnectedViewersCount = string.Empty;

                    hostMachineItem.GridHeight = 35;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ PopulateSelfMachineConnectedViewers : " + ex.ToString());
            }
        }
        /// <summary>
        /// Builds the viewer list from the "multiple_conn" section and then appends performance
        /// viewers. For both "count" and "machine_list", the Unicode reader is tried first and the
        /// plain reader is used when it returns empty.
        /// </summary>
        public List<ConnectedViewerInfoClass> GetAllConnctedViewersInfo()
        {
            List<ConnectedViewerInfoClass> allConnectedViewerDetails = new List<ConnectedViewerInfoClass>();
            try
            {
                string machineidListResult = string.Empty;
                string idCount = string.Empty;

                idCount = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("count", "multiple_conn");

                if (string.IsNullOrEmpty(idCount))
                {
                    idCount = ConfigurationIniFile.GetInstance.Read("count", "multiple_conn");
                }

                string idlist = string.Empty;
                string viewerName = string.Empty;
                string viewerMachineID = string.Empty;
                string viewerMACID = string.Empty;
                // A missing or "0" count skips the list entirely, even when machine_list has
                // entries.
                if (!string.IsNullOrEmpty(idCount) && idCount != "0")
                {
                    try
                    {

                        machineidListResult = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("machine_list", "multiple_conn");

                        if (string.IsNullOrEmpty(machineidListResult))
                        {
                            machineidListResult = ConfigurationIniFile.GetInstance.Read("machine_list", "multiple_conn");
                        }

                        if (!string.IsNullOrEmpty(machineidListResult))
                        {
                            // Entries are '|'-separated "id,name" pairs. For example,
                            // "A1,ViewerA|B2,|A1,Other" yields A1 with ViewerA and B2 with
                            // Unknown, and the second A1 is skipped.
                            string[] machidList = machineidListResult.Split('|');

                            if (machidList != null)
                            {
                                for (int i = 0; i < machidList.Length; i++)
                                {
                                    if (!string.IsNullOrEmpty(machidList[i]))
                                    {
                                        viewerMACID = string.Empty;
                                        viewerName = string.Empty;

                                        string[] viewerInfoList = machidList[i].Split(',');
                                        // An entry with no comma leaves the ID empty and is
                                        // dropped. Fields after the second are ignored.
                                        if (viewerInfoList != null && viewerInfoList.Length > 1)
                                        {
                                            viewerMACID = viewerInfoList[0];
                                            viewerName = viewerInfoList[1];
                                        }

                                        if (!string.IsNullOrEmpty(viewerMACID))
                                        {
                                            if (string.IsNullOrEmpty(viewerName))
                                            {
                                                viewerName = "Unknown";
                                            }

                                            // Duplicates are matched by machine ID, and the first
                                            // name seen is kept.
                                            var isAdded = allConnectedViewerDetails.FirstOrDefault(x => x.viewerMachineID == viewerMACID);
                                            if (isAdded == null)
                                            {
                                                ConnectedViewerInfoClass connInfo = new ConnectedViewerInfoClass();
                                                connInfo.viewerMachineID = viewerMACID;
                                                connInfo.viewerName = viewerName;

                                                allConnectedViewerDetails.Add(connInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }

            Log.WriteLogFile("Classic Connected Viewers : " + allConnectedViewerDetails.Count.ToString());
            // Performance viewers are appended as returned, after the classic entries. This step
            // is outside the try blocks, so its exceptions reach the caller.
            if (IsPerformanceHostDeepIntegration)
            {
                List<ConnectedViewerInfoClass> allPerformanceConnectedViewerDetails = GetPerformanceConnectedViewers();
                Log.WriteLogFile("Performance Connected Viewers : " + allPerformanceConnectedViewerDetails.Count.ToString());

                allConnectedViewerDetails.AddRange(allPerformanceConnectedViewerDetails);
            }

            return allConnectedViewerDetails;
        }
        /// <summary>
        /// Disconnects one viewer by ID. With deep integration on, a performance viewer gets a pipe
        /// message and is removed from the local list; any other ID is passed to the service. Empty
        /// IDs are ignored.
        /// </summary>
        public void CloseConnectedViewer(string viewerMachineID)
        {
            try
            {
                if (!string.IsNullOrEmpty(viewerMachineID))
                {
                    if (IsPerformanceHostDeepIntegration && IsPerformanceConnectedViewer(viewerMachineID))
                    {
                        Log.WriteLogFile("Performance Host Disconnecting : " + viewerMachineID);
                        int nKey = 1001;
                        // The pipe message is the key and the ID joined by '|', e.g. "1001|A1",
                        // and it is written with the same key.
                        string strKey = nKey.ToString() + "|" + viewerMachineID;
                        RPCPipeWithPerformanceServiceForDetails.WriteAccesspipe(strKey, nKey);
                        // The viewer is removed locally right after the write, without waiting for
                        // any reply.
                        RemoveFromPerformanceConnectedViewers(viewerMachineID);
                    }
                    else
                    {
                        Log.WriteLogFile("Disconnecting : " + viewerMachineID);
                        EventsToService.GetInstance.NotifyCloseConnectedViewerSessionToService(viewerMachineID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseConnectedViewer : " + ex.ToString());
            }
        }

    }
}
