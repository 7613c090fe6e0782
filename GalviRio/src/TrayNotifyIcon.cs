/*
 * Builds and drives the application's system-tray icon: a Hardcodet TaskbarIcon with a WPF context
 * menu whose items, icon image and tooltip follow the login, configuration and session state read
 * from ConfigurationIniFile and the RemotePCMainUI singleton. Construction creates the icon,
 * builds every menu item once, and then runs UpdateContextMenuItems, which first refreshes the
 * icon through UpdateTrayIcon and then shows or collapses items; callers run it again whenever
 * that state changes. While the host is in session, a separate thread cycles six icon frames until
 * the volatile IsStopInsessionAnimation flag is raised. Click handlers mostly forward to
 * RemotePCMainUI and other singletons, and most entry points catch and log their own exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Hardcodet.Wpf.TaskbarNotification;
using Icon = System.Drawing.Icon;

namespace GalviRio
{
    //Tray System Notification Icon Functionality
    public class TrayNotifyIcon : FrameworkElement
    {
        /// <summary>
        /// CalvaBex Tray Notify Icon
        /// </summary>
        private TaskbarIcon RPCTrayNotifyIcon;
        /// <summary>
        /// CalvaBex Tray Notifiy Icon Context Menu
        /// </summary>
        private System.Windows.Controls.ContextMenu TrayIconContextMenu;
        /// <summary>
        /// Status text last chosen by UpdateTrayIcon or ResetTrayIconForServiceForceEvent. It is
        /// handed to SetTrayIconTooltip, which may shorten it before display, so this field can
        /// hold more text than the tooltip shows.
        /// </summary>
        private string BaloonTipMessage = string.Empty;
        /// <summary>
        /// Thread for animating tray icon when host user is in session
        /// </summary>
        private Thread InsessionAnimationThread = null;
        /// <summary>
        /// Flag value to stop animating the tray icon when host moves out of session to another state
        /// </summary>
        public volatile bool IsStopInsessionAnimation = false;
        /// <summary>
        /// In session animation tray icon images array
        /// </summary>
        private Icon[] InsessionIcons = new Icon[6];
        /// <summary>
        /// Flag to differentiate Windows 11 and Below Windows OS
        /// </summary>
        private bool IsWindows11OS = false;
        #region Tray Icon constructor
        /// <summary>
        /// Deriving from FrameworkElement gives this object FindResource. The element sits in no
        /// visual tree, so style keys such as TrayIconContextMenuStyle resolve through
        /// application-level resources.
        /// </summary>
        public TrayNotifyIcon()
        {
            //Create a notify icon
            InitializeNotifyIcon();
        }
        #endregion

        #region Init notify icon
        /// <summary>
        /// The null check makes a repeated call a no-op, so a second tray icon is never created.
        /// The order of steps matters: IsWindows11OS must be set before any icon path is built,
        /// because GetTrayIconBasePaths reads it. CreateContextMenuItems must run before
        /// UpdateContextMenuItems, because the latter sets Visibility on the menu fields the former
        /// assigns.
        /// </summary>
        private void InitializeNotifyIcon()
        {
            try
            {
                if (RPCTrayNotifyIcon == null)
                {
                    OSInfo OSInfo = CommonMethods.GetInstance.GetWindowsOSInfo();
                    // A substring match on the OS full name. When it is true, GetTrayIconBasePaths
                    // picks the 22-pixel icon folders instead of the 16-pixel ones.
                    IsWindows11OS = OSInfo.fullName.Contains("Windows 11");

                    //Create a notify icon
                    RPCTrayNotifyIcon = new Hardcodet.Wpf.TaskbarNotification.TaskbarIcon();

                    //Initialize notify icon events
                    RPCTrayNotifyIcon.TrayLeftMouseDown += new RoutedEventHandler(OnMouseClick);
                    // The right-click handler only asks RemotePCMainUI to refresh tray options.
                    // TaskbarIcon opens the menu itself, because its ContextMenu property is
                    // assigned in CreateContextMenuItems.
                    RPCTrayNotifyIcon.TrayRightMouseDown += new RoutedEventHandler(OnMouseRighClick);
                    RPCTrayNotifyIcon.TrayMouseDoubleClick += new RoutedEventHandler(OnDoubleClick);
                    // Builds and attaches the menu. UpdateContextMenuItems then sets the first
                    // icon, the tooltip and the item visibility from the current state.
                    CreateContextMenuItems();
                    UpdateContextMenuItems();
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged, so the constructor still returns normally,
                // possibly with a partly built icon or menu.
                Log.WriteLogFile("E @ InitializeNotifyIcon : " + ex);
            }
        }
        #endregion

        #region Create Context Menu Items
        /// <summary>
        /// Builds a fresh ContextMenu. CreateMenuItem appends each item to TrayIconContextMenu as
        /// it is made, so the order of the calls below is the on-screen order. The last two numbers
        /// on each call are the icon image height and width, for example 16 by 16 for web access.
        /// Calling the method again replaces the menu and reassigns every item field.
        /// RPCTrayNotifyIcon must already exist when the menu is attached near the end.
        /// </summary>
        public void CreateContextMenuItems()
        {
            try
            {
                TrayIconContextMenu = new ContextMenu();
                TrayIconContextMenu.Name = "OpenTrayIconContextMenu";
                TrayIconContextMenu.Items.Clear();
                // FindResource throws if the key is missing. That throw skips all item creation
                // and leaves the icon without this menu, and the exception is only logged below.
                TrayIconContextMenu.Style = (Style)FindResource("TrayIconContextMenuStyle");

                //open web access website
                WebAccessMenuItem = CreateMenuItem("OpenWebAccessMenuItem", "web_access_icon", string.Format(GalviRio.Properties.strings.String_RPCWebAccess, ProductInfo.Name), WebAccessMenuItem_Click, 16, 16);
                //Disable Menu Separator
                DisableMenuSeparator = CreateSeparatorMenuItem();
                //open disable menu
                DisableMenuItem = CreateMenuItem("OpenDisableMenuItem", "disable_calvaBex_icon", string.Format(GalviRio.Properties.strings.String_DisableRPC, ProductInfo.Name), DisableMenuItem_Click, 17, 17);
                //Enable Menu Separator
                EnbleMenuSeparator = CreateSeparatorMenuItem();
                //open enable calvabex/allow rpc menu
                EnableMenuItem = CreateMenuItem("OpenEnableMenuItem", "enable_calvaBex_icon", string.Format(GalviRio.Properties.strings.String_EnableRPC, ProductInfo.Name), EnbleMenuItem_Click, 17, 17);
                //Preference Menu Separator
                PreferenceMenuSeparator = CreateSeparatorMenuItem();
                //open prefernce
                PreferenceMenuItem = CreateMenuItem("OpenPreferenceMenuItem", "preferences_icon", GalviRio.Properties.strings.String_Preferences, PreferenceMenuItem_Click, 16, 16);
                //Proxy Settings Menu Separator
                ProxySettingsMenuSeparator = CreateSeparatorMenuItem();
                //open PROXY SETTINGS 
                ProxySettingsMenuItem = CreateMenuItem("OpenProxySettingsMenuItem", "proxy_settings_icon", GalviRio.Properties.strings.String_Proxy_settings, ProxySettingsMenuItem_Click, 17, 17);
                //StatusWindowMenuSeparator
                StatusWindowMenuSeparator = CreateSeparatorMenuItem();
                //open status window
                StatusWindowMenuItem = CreateMenuItem("OpenStatusWindowMenuItem", "open_status_window_iconDrawingImage", GalviRio.Properties.strings.String_StatusWindow, StatusWindowMenuItem_Click, 16, 16);
                //ChangeComputerNameMenuSeparator
                ChangeComputerNameMenuSeparator = CreateSeparatorMenuItem();
                //Change Host Computer Name
                ChangeComputerNameMenuItem = CreateMenuItem("OpenChangeComputerNameMenuItem", "Change_Computer_Name_iconDrawingImage", GalviRio.Properties.strings.String_ChangeComputerName, ChangeComputerNameMenuItem_Click, 16, 16);
                //SetPersonalKeyMenuSeparator
                SetPersonalKeyMenuSeparator = CreateSeparatorMenuItem();
                //Set/Change Personal Key
                SetPersonalKeyMenuItem = CreateMenuItem("OpenSetPersonalKeyMenuItem", "setpersonalkey_iconDrawingImage", GalviRio.Properties.strings.String_SetPersonalKey, SetPersonalKeyMenuItem_Click, 16, 16);
                //CHAT AND WHITEBOARD SEPARATOR
                ChatWhiteboardEndSessionMenuSeparator = CreateSeparatorMenuItem();
                //open chat
                ChatMenuItem = CreateMenuItem("OpenChatMenuItem", "chat_icon", GalviRio.Properties.strings.String_Chat, ChatMenuItem_Click, 19, 19);
                //open whiteboard
                WhiteboardMenuItem = CreateMenuItem("OpeneWhiteboardMenuItem", "tray_whiteboard_icon", GalviRio.Properties.strings.String_Whiteboard, WhiteboardMenuItem_Click, 15, 15);
                //end session
                EndSessionMenuItem = CreateMenuItem("OpenEndSessionMenuItem", "tray_end_session_icon", GalviRio.Properties.strings.String_EndSession, EndSessionMenuItem_Click, 18, 18);
                //Help Menu Separator
                HelpMenuSeparator = CreateSeparatorMenuItem();
                //open help
                HelpMenuItem = CreateMenuItem("OpenHelpMenuItem", "calvaBex_Help_icon", string.Format(GalviRio.Properties.strings.String_RPCHelp, ProductInfo.Name), HelpMenuItem_Click, 18, 18);
                //SendErrorReportMenuSeparator
                SendErrorReportMenuSeparator = CreateSeparatorMenuItem();
                //open send error
                SendErrorReportMenuItem = CreateMenuItem("OpenSendErrorReportMenuItem", "error_report_icon", GalviRio.Properties.strings.String_SendErrorReport, SendErrorReportMenuItem_Click, 15, 15);
                //About Menu Separator
                AboutMenuSeparator = CreateSeparatorMenuItem();
                //open about
                AboutMenuItem = CreateMenuItem("OpenAboutMenuItem", SetupProductTypeMapping.GetInstance.GetIconName(IconNameEnum.TrayAbout), string.Format(GalviRio.Properties.strings.String_AboutRPC, ProductInfo.Name), AboutMenuItem_Click, 19, 19);
                //Exit Menu Separator
                ExitMenuSeparator = CreateSeparatorMenuItem();
                //open exit
                ExitMenuItem = CreateMenuItem("OpenExitMenuItem", "exit_icon", GalviRio.Properties.strings.String_Exit, ExitMenuItem_Click, 15, 15);

                // Attaching the menu here is what lets TaskbarIcon open it on right-click.
                RPCTrayNotifyIcon.ContextMenu = TrayIconContextMenu;
                // Runs on every opening, so the menu is repositioned to the current cursor each
                // time, not just once.
                this.TrayIconContextMenu.Opened += (s, e) =>
                {
                    AdjustContextMenuToMousePoint();
                };
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - CreateContextMenuItems : " + ex);
            }
        }

        /// <summary>
        /// Converts the cursor position from WinForms device pixels to WPF device-independent units
        /// and pins the menu there. The factor is the working-area width of the screen under the
        /// cursor divided by SystemParameters.PrimaryScreenWidth, which is already in DIPs.
        /// Example: at 150% scaling on a 1920-pixel-wide screen with a bottom taskbar, the factor
        /// is 1920 / 1280 = 1.5, so a cursor at (1800, 1050) maps to (1200, 700). The working area
        /// excludes the taskbar, so a taskbar docked at the side lowers the factor.
        /// </summary>
        private void AdjustContextMenuToMousePoint()
        {
            try
            {

                System.Drawing.Point mousePosition = System.Windows.Forms.Cursor.Position;
                // WorkingArea.Width is an int and PrimaryScreenWidth is a double, so this is
                // floating-point division and the fraction is kept.
                double ScalingFactor = System.Windows.Forms.Screen.FromPoint(mousePosition).WorkingArea.Width / System.Windows.SystemParameters.PrimaryScreenWidth;
                double correctedX = mousePosition.X / ScalingFactor;
                double correctedY = mousePosition.Y / ScalingFactor;

                // With AbsolutePoint, the offsets are measured from the top-left of the screen and
                // not from any placement target, so the corrected coordinates apply directly.
                TrayIconContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint;
                TrayIconContextMenu.HorizontalOffset = correctedX;
                TrayIconContextMenu.VerticalOffset = correctedY;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - AdjustContextMenuToMousePoint : " + ex);
            }
        }

        //Change style dynamically for tray Icons
        public void ChangeTrayIconUI()
        {
            // Clearing Style first forces WPF to apply the style again, even when FindResource
            // returns the same Style instance. This lets a changed resource dictionary take
            // effect. The method has no try/catch, so a missing key or a null ContextMenu throws
            // to the caller.
            RPCTrayNotifyIcon.ContextMenu.Style = null;
            RPCTrayNotifyIcon.ContextMenu.Style = (Style)FindResource("TrayIconContextMenuStyle");

            // OfType skips any item that is not a MenuItem, so only menu items are restyled here.
            foreach (MenuItem item in RPCTrayNotifyIcon.ContextMenu.Items.OfType<MenuItem>())
            {
                item.Style = null;
                item.Style = (Style)FindResource("TrayIconContextMenuItemStyle");
            }
        }
        #endregion

        #region Update Context Menu Items
        /// <summary>
        /// Works out visibility in two passes. The first pass applies to any full-suite or
        /// regular-host login. The second pass applies to regular hosts only and can override the
        /// first. Example: a logged-in, configured regular host in session, with the notifications
        /// setting not equal to "1", gets disable and chat, whiteboard and end session from the
        /// first pass. The second pass adds status window and personal key and hides change
        /// computer name. Web access, proxy, help, error report, about and exit are never toggled
        /// here and stay visible.
        /// </summary>
        public void UpdateContextMenuItems()
        {
            try
            {
                // Refreshes the icon and tooltip first. This also stops or starts the in-session
                // animation to match the current state.
                UpdateTrayIcon();
                bool isShowDisableMenuItem = false;
                bool isShowEnableMenuItem = false;
                bool isShowPreferencesMenuItem = false;
                bool isShowChatWhiteboardEndsessionMenuItem = false;

                // Login is recognised only by the exact string "true". Any other value, including
                // a missing key, counts as logged out, and then all flags below stay false.
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())
                    {
                        if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                        {
                            isShowDisableMenuItem = true;
                            // Chat, whiteboard and end session appear only when this setting is
                            // not "1" and the machine is in session.
                            if ((ConfigurationIniFile.GetInstance.Read("ShowRPCNotifications", "General Settings") != "1"))
                            {
                                if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                                {
                                    isShowChatWhiteboardEndsessionMenuItem = true;
                                }
                            }
                        }

                        else if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                        {
                            // An unconfigured host offers enable only to User or SuperAdmin
                            // accounts. Other roles get neither enable nor disable.
                            isShowEnableMenuItem = true;
                        }

                    }
                    // Preferences is offered to any logged-in user, whatever the product type,
                    // unless the regular-host pass turns it off below.
                    isShowPreferencesMenuItem = true;
                }

                bool isShowStatusWindowMenuItem = false;
                bool isShowChangeComputerNameMenuItem = false;
                bool isShowSetPersonalKeyMenuItem = false;

                // The regular-host pass repeats the configured check so that it can add host-only
                // items and override the flags from the first pass.
                if (RemotePCMainUI.GetInstance.IsRegularHost() && (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true"))
                {
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        isShowStatusWindowMenuItem = true;
                        isShowChangeComputerNameMenuItem = true;
                        isShowDisableMenuItem = true;
                        isShowSetPersonalKeyMenuItem = true;
                        if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                        {
                            // Renaming is withheld while this machine is in a session, even though
                            // the item was just enabled.
                            isShowChangeComputerNameMenuItem = false;
                        }
                        // The header is chosen before visibility is applied. An existing non-new
                        // User sees "change". Otherwise an IsDefaultkey value of "0" gives "edit".
                        // Any other value, including empty, gives "set".
                        if (!RemotePCMainUI.GetInstance.IsNewUser() && RemotePCMainUI.GetInstance.ObjUt.User)
                        {
                            SetPersonalKeyMenuItem.Header = GalviRio.Properties.strings.String_ChangePK;
                        }
                        else if (ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings") == "0")
                        {
                            SetPersonalKeyMenuItem.Header = GalviRio.Properties.strings.String_EditKey;
                        }
                        else
                        {
                            SetPersonalKeyMenuItem.Header = GalviRio.Properties.strings.String_SetPersonalKey;
                        }
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                    {
                        isShowEnableMenuItem = true;
                    }
                    else if (RemotePCMainUI.GetInstance.ObjUt.SubAdmin || RemotePCMainUI.GetInstance.ObjUt.SubUser)
                    {
                        // Sub-admin or sub-user accounts on an unconfigured regular host lose
                        // Preferences, although the first pass granted it.
                        isShowPreferencesMenuItem = false;
                    }
                }

                // Each item and its separator share one flag, so they are shown or collapsed
                // together.
                DisableMenuSeparator.Visibility = (isShowDisableMenuItem ? Visibility.Visible : Visibility.Collapsed);
                DisableMenuItem.Visibility = (isShowDisableMenuItem ? Visibility.Visible : Visibility.Collapsed);

                EnbleMenuSeparator.Visibility = (isShowEnableMenuItem ? Visibility.Visible : Visibility.Collapsed);
                EnableMenuItem.Visibility = (isShowEnableMenuItem ? Visibility.Visible : Visibility.Collapsed);

                PreferenceMenuSeparator.Visibility = (isShowPreferencesMenuItem ? Visibility.Visible : Visibility.Collapsed);
                PreferenceMenuItem.Visibility = (isShowPreferencesMenuItem ? Visibility.Visible : Visibility.Collapsed);

                ChatWhiteboardEndSessionMenuSeparator.Visibility = (isShowChatWhiteboardEndsessionMenuItem ? Visibility.Visible : Visibility.Collapsed);
                ChatMenuItem.Visibility = (isShowChatWhiteboardEndsessionMenuItem ? Visibility.Visible : Visibility.Collapsed);
                WhiteboardMenuItem.Visibility = (isShowChatWhiteboardEndsessionMenuItem ? Visibility.Visible : Visibility.Collapsed);
                EndSessionMenuItem.Visibility = (isShowChatWhiteboardEndsessionMenuItem ? Visibility.Visible : Visibility.Collapsed);

                StatusWindowMenuItem.Visibility = (isShowStatusWindowMenuItem ? Visibility.Visible : Visibility.Collapsed);
                ChangeComputerNameMenuItem.Visibility = (isShowChangeComputerNameMenuItem ? Visibility.Visible : Visibility.Collapsed);
                SetPersonalKeyMenuItem.Visibility = (isShowSetPersonalKeyMenuItem ? Visibility.Visible : Visibility.Collapsed);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateContextMenuItems : " + ex);
            }
        }

        /// <summary>
        /// Unconditionally collapses Enable and Preferences with their separators. The next
        /// UpdateContextMenuItems call recomputes them and may show them again.
        /// </summary>
        public void UpdateContextMenuItemsRememberMeUntick()
        {
            try
            {
                EnbleMenuSeparator.Visibility = Visibility.Collapsed;
                EnableMenuItem.Visibility = Visibility.Collapsed;
                PreferenceMenuSeparator.Visibility = Visibility.Collapsed;
                PreferenceMenuItem.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateContextMenuItemsRememberMeUntick : " + ex);
            }
        }

        //Update tray icon based on host setup status [Configured/Out of Session/In Session/Not Configured/ Viewer ]
        private void UpdateTrayIcon()
        {
            // Picks the icon and status text from a three-way host state, or from the viewer
            // branch when the product is neither full suite nor regular host. Icon paths combine
            // the folder from GetTrayIconBasePaths with a state prefix. For example, on a
            // non-Windows-11 system with a product icon name "Abc", the configured state loads
            // "/Resources/TrayIcons/Icons/16Abc/configure16Abc.ico".
            try
            {
                //0: host not configured; 1: host configured, not in session; 2: host in session
                int trayStatusIconIndex = 0;
                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                        {
                            trayStatusIconIndex = 2;
                        }
                        else
                        {
                            trayStatusIconIndex = 1;
                        }
                    }
                }
                string iconSourceBasePath, trayIconName;
                GetTrayIconBasePaths(out iconSourceBasePath, out trayIconName);
                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    // Raising the stop flag lets any running animation loop leave at its next
                    // check, within one 165 ms frame, so it stops overwriting the static icon
                    // chosen below. The viewer branch never touches the flag.
                    StopAnimateInsessionTray();
                    if (trayStatusIconIndex == 1)
                    {
                        RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "configure" + trayIconName + ".ico");
                        BaloonTipMessage = GalviRio.Properties.strings.String_RPCEnabled + System.Environment.NewLine + ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    }
                    else if (trayStatusIconIndex == 2)
                    {
                        try
                        {
                            // An existing animation thread is aborted before a new one starts, so
                            // only one loop writes frames. Any exception from the abort is
                            // ignored.
                            if (this.InsessionAnimationThread != null && this.InsessionAnimationThread.IsAlive)
                            {
                                this.InsessionAnimationThread.Abort();
                            }
                        }
                        catch (Exception) { }
                        // animate main tray icon to indicate session has started
                        this.InsessionAnimationThread = new Thread(AnimateInsessionTray);
                        // The new thread resets IsStopInsessionAnimation to false itself in
                        // AnimateInsessionTray, which undoes the stop raised just above.
                        this.InsessionAnimationThread.Start();
                        BaloonTipMessage = GalviRio.Properties.strings.String_RPCInSession + System.Environment.NewLine + ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    }
                    else if (trayStatusIconIndex == 0)
                    {
                        // An unconfigured host shows the online icon with the not-configured text
                        // when logged in. Otherwise it shows the offline icon with the sign-in
                        // prompt.
                        if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                        {
                            RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "online" + trayIconName + ".ico");
                            BaloonTipMessage = GalviRio.Properties.strings.String_RPCNotConfigured;
                        }
                        else
                        {
                            RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "offline" + trayIconName + ".ico");
                            BaloonTipMessage = string.Format(GalviRio.Properties.strings.String_SignInRPC, ProductInfo.Name);
                        }
                    }
                }
                else
                {
                    // Viewer icons carry an underscore after the prefix, for example
                    // "viewer_online_16Abc.ico" inside the same size-and-product folder.
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                    {
                        RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "viewer_online_" + trayIconName + ".ico");
                        BaloonTipMessage = string.Format(GalviRio.Properties.strings.LOGIN_BUTTON_TITLERPCViewer, ProductInfo.Name);
                    }
                    else
                    {
                        RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "viewer_offline_" + trayIconName + ".ico");
                        BaloonTipMessage = string.Format(GalviRio.Properties.strings.String_SigninRPCViewer, ProductInfo.Name);
                    }
                }
                // Every branch ends here, so the tooltip always follows the state text just
                // chosen. In the in-session case that happens before the animation has shown its
                // first frame.
                SetTrayIconTooltip(BaloonTipMessage);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateTrayIcon : " + ex);
            }
        }

        /// <summary>
        /// Both outputs derive from one name: the size prefix ("16", or "22" on Windows 11)
        /// followed by the product's tray icon name. The folder is named after it. Example: with
        /// product name "Abc" on Windows 11, iconName is "22Abc" and the base path is
        /// "/Resources/TrayIcons/Icons/22Abc/".
        /// </summary>
        private void GetTrayIconBasePaths(out string iconSourceBasePath, out string iconName)
        {
            string productName = SetupProductTypeMapping.GetInstance.GetIconName(IconNameEnum.Tray);
            iconName = IsWindows11OS == false ? "16" : "22";
            iconName = iconName + productName;
            iconSourceBasePath = "/Resources/TrayIcons/Icons/" + iconName + "/";
        }
        /// <summary>
        /// Perform trim and set tool tip text;
        /// UTF-8 char count and bytes lenght can't be use as one to one mapping for unicode chars
        /// </summary>
        /// <param name="notifyIconText"></param>
        private void SetTrayIconTooltip(string notifyIconText)
        {
            // Text longer than 62 UTF-16 characters is cut to at most 59 UTF-8 bytes and "..." is
            // appended, so the result is at most 62 bytes. Example: 70 ASCII characters become the
            // first 59 plus "..." for 62 characters. 63 three-byte characters become 19 characters
            // (57 bytes) plus "...", because 20 would need 60 bytes. Text of 62 characters or
            // fewer is left untouched, whatever its byte count.
            try
            {
                try
                {
                    Log.WriteLogFile("Tray tooltip [" + notifyIconText + "]");
                    string tooltipText = notifyIconText.Length > 62 ? TrimUnicodeStringToByteLength(notifyIconText, 59) + "..." : notifyIconText;
                    Log.WriteLogFile("Tray applied tooltip [" + tooltipText + "]");
                    // The assignment is marshalled to the application dispatcher and blocks until
                    // it finishes, so this method can be called from any thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        RPCTrayNotifyIcon.ToolTipText = tooltipText;
                    }));
                }
                catch (Exception ex)
                {

                    // Fallback: the tooltip becomes the stored username, without the length check.
                    // The inner catch only logs, so on a second failure the tooltip keeps its
                    // previous text.
                    Log.WriteLogFile("E @ UNI [" + ex.ToString() + "] [" + notifyIconText + "]");
                    try
                    {
                        string tooltipText = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            RPCTrayNotifyIcon.ToolTipText = tooltipText;
                        }));
                    }
                    catch (Exception exx)
                    {
                        Log.WriteLogFile("E @ UNI 2 [" + exx.ToString() + "] [" + notifyIconText + "]");
                        
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        //https://stackoverflow.com/questions/30225396/c-sharp-how-to-get-first-x-bytes-of-a-string/30225678#30225678
        /// <summary>
        /// Trim a string to a certain number of bytes see additional details of Encoding.UTF8 byte count https://stackoverflow.com/a/8364555/11693037
        /// </summary>
        /// <param name="input"></param>
        /// <param name="maxBytes"></param>
        /// <returns></returns>
        private string TrimUnicodeStringToByteLength(string input, int maxBytes)
        {
            // Checks the full byte count first, so an input that already fits is returned
            // unchanged. Otherwise the loop drops one UTF-16 character at a time from the end
            // until the prefix fits. Example: "ab€" with maxBytes 4 is 5 bytes, since € takes 3.
            // Three characters still give 5 bytes, two characters give 2 bytes, so the result is
            // "ab".
            if (Encoding.UTF8.GetBytes(input).Length > maxBytes)
            {
                // « trim and ensure valid decode

                int charCount = input.Length;

                while (Encoding.UTF8.GetByteCount(input.Substring(0, charCount)) > maxBytes)
                {
                    charCount--;
                }

                return input.Substring(0, charCount);
            }

            return input;
        }
        /// <summary>
        /// explicit reset of tray icon for service controller
        /// </summary>
        public void ResetTrayIconForServiceForceEvent()
        {
            // Forces the not-configured look (online icon when logged in, offline icon otherwise)
            // without consulting configuration or session state. It leaves the animation flag and
            // thread as they are.
            try
            {
                string iconSourceBasePath;
                string trayIconName;
                GetTrayIconBasePaths(out iconSourceBasePath, out trayIconName);
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "online" + trayIconName + ".ico");
                    BaloonTipMessage = GalviRio.Properties.strings.String_RPCNotConfigured;
                }
                else
                {
                    RPCTrayNotifyIcon.Icon = FromImageSource(iconSourceBasePath + "offline" + trayIconName + ".ico");
                    BaloonTipMessage = string.Format(GalviRio.Properties.strings.String_SignInRPC, ProductInfo.Name);
                }
                SetTrayIconTooltip(BaloonTipMessage);
            }
            catch (Exception ex)
            {

                Log.WriteLogFile("E @ ResetTrayIconForServiceForceEvent [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs on the animation thread. It clears the stop flag, loads all six frames, and then
        /// loops. Loading every frame before the loop means a missing frame resource ends the
        /// thread through the catch before any frame is shown. The abort that UpdateTrayIcon may
        /// request lands in the ThreadAbortException catch and is not logged.
        /// </summary>
        private void AnimateInsessionTray()
        {
            try
            {
                IsStopInsessionAnimation = false;
                string iconSourceBasePath;
                string trayIconName;
                GetTrayIconBasePaths(out iconSourceBasePath, out trayIconName);
                this.InsessionIcons = new Icon[6];
                for (int i = 0; i < this.InsessionIcons.Length; i++)
                {
                    // The "_0" prefix plus i + 1 yields "_01" through "_06", for example
                    // "insession16Abc_03.ico" for the third frame.
                    this.InsessionIcons[i] = FromImageSource($"{iconSourceBasePath}insession{trayIconName}_0{i + 1}.ico");
                }
                StartAnimationInsessionTray();
            }
            catch(ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TI - AIT : " + ex);
            }
        }
        /// <summary>
        /// Shows the frames in a cycle until IsStopInsessionAnimation becomes true. Six frames at
        /// 165 ms each make one cycle of about 0.99 s. The flag is checked once per frame, so a
        /// stop takes effect within one sleep.
        /// </summary>
        private void StartAnimationInsessionTray()
        {
            int inSessionIconIndex = 0;
            while (this.IsStopInsessionAnimation == false)
            {
                RPCTrayNotifyIcon.Icon = this.InsessionIcons[inSessionIconIndex];
                System.Threading.Thread.Sleep(165);
                inSessionIconIndex++;
                // Wraps the index back to the first frame after the last, so the index never
                // reaches the array length.
                if (inSessionIconIndex == this.InsessionIcons.Length)
                {
                    inSessionIconIndex = 0;
                }

            }
        }

        /// <summary>
        /// Only raises the volatile flag and returns without waiting. The loop notices it at its
        /// next check.
        /// </summary>
        private void StopAnimateInsessionTray()
        {
            try
            {
                IsStopInsessionAnimation = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - StopAnimateInsessionTray : " + ex);
            }
        }
        #endregion

        #region Create Context Menu Item
        /// <summary>
        /// Menu item fields are assigned in CreateContextMenuItems. They stay null until then, or
        /// if CreateMenuItem fails, and UpdateContextMenuItems reads them directly.
        /// </summary>
        MenuItem WebAccessMenuItem;
        MenuItem EnableMenuItem;
        MenuItem DisableMenuItem;
        MenuItem PreferenceMenuItem;
        MenuItem ProxySettingsMenuItem;
        MenuItem ChatMenuItem;
        MenuItem WhiteboardMenuItem;
        MenuItem EndSessionMenuItem;
        MenuItem HelpMenuItem;
        MenuItem SendErrorReportMenuItem;
        MenuItem AboutMenuItem;
        MenuItem ExitMenuItem;
        MenuItem StatusWindowMenuItem;
        MenuItem ChangeComputerNameMenuItem;
        MenuItem SetPersonalKeyMenuItem;
        Separator DisableMenuSeparator;
        Separator EnbleMenuSeparator;
        Separator PreferenceMenuSeparator;
        Separator ProxySettingsMenuSeparator;
        Separator ChatWhiteboardEndSessionMenuSeparator;
        Separator HelpMenuSeparator;
        Separator SendErrorReportMenuSeparator;
        Separator AboutMenuSeparator;
        Separator ExitMenuSeparator;
        Separator StatusWindowMenuSeparator;
        Separator ChangeComputerNameMenuSeparator;
        Separator SetPersonalKeyMenuSeparator;
        private const int MenuItemWidth = 152;
        private const int MenuItemHeight = 22;

        /// <summary>
        /// Parameter order is height before width. A missing image key gives a null image source
        /// through TryFindResource, so the item shows no icon. A missing style key makes
        /// FindResource throw, and the method then returns null. The item is added to
        /// TrayIconContextMenu, so that field must already hold a menu.
        /// </summary>
        private MenuItem CreateMenuItem(string name, string imageName, string text, RoutedEventHandler onClick, int height = 15, int width = 15)
        {
            try
            {
                MenuItem menuItem = new MenuItem
                {
                    Name = name,
                    Icon = new Image
                    {
                        // Set the image source from the application resources
                        Source = (ImageSource)System.Windows.Application.Current.TryFindResource(imageName),
                        Height = height,
                        Width = width
                    },
                    // Set the header text
                    Header = text,
                    Style = (Style)FindResource("TrayIconContextMenuItemStyle")
                };

                // Subscribe to the MenuItem.Click event handler to handle user actions on the context menu item 
                menuItem.Click += onClick;

                // Add the menu item to the context menu
                TrayIconContextMenu.Items.Add(menuItem);
                return menuItem;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ TrayNotifyIcon - CreateMenuItem ({name}) : " + ex);
                return null;
            }
        }

        /// <summary>
        /// Makes a separator with a 15-unit left indent, 4 units above and below, and a grey brush.
        /// Unlike CreateMenuItem, it does not touch TrayIconContextMenu. Any failure is logged and
        /// null is returned.
        /// </summary>
        public Separator CreateSeparatorMenuItem()
        {
            try
            {
                return new Separator
                {
                    Margin = new Thickness(15, 4, 0, 4),
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"))
                };
            }
            catch (Exception ex)
            {
                Log.WriteLogFile($"E @ TrayNotifyIcon - CreateSeparatorMenuItem : " + ex);
                return null;
            }
        }
        #endregion

        #region Context Menu Items Click Event Functions
        /// <summary>
        /// Stops silently when IsAccountNeedsToUpgrade returns true. Otherwise the web login URL is
        /// opened through the shell. The using block disposes the returned Process, and a null
        /// result is allowed, since C# skips Dispose on null.
        /// </summary>
        public void WebAccessMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - WebAccess");
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }
                using (System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.WebLoginPage)))
                {
                    Log.WriteLogFile("Launch Web Access Url from Tray");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - WebAccessMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// The upgrade gate comes first. Then an INI value is recorded, the ConfigureAlwaysON
        /// control is loaded only when it is not already current, and the main window is shown.
        /// </summary>
        public void EnbleMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Enable");
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                RemotePCMainUI.GetInstance.UpdateEnableNotNowValueInINI();

                if (RemotePCMainUI.GetInstance.IsDifferenetCurrentUserControl(UserControlTypes.ConfigureAlwaysON))
                {
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                }
                OpenMainUIFromTray();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - EnbleMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// The network check runs before the upgrade check, and either can end the handler. A
        /// non-regular host gets the main window opened before the confirmation dialog. Declining
        /// the dialog changes nothing. On confirmation, a regular host switches to
        /// ConfigureAlwaysON and closes the status window, and any other host switches to
        /// NoUserControl.
        /// </summary>
        public void DisableMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Disable");
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                if (!RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    OpenMainUIFromTray();
                }

                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(GalviRio.Properties.strings.String_Confirmation, ProductInfo.Name), GalviRio.Properties.strings.String_AreYouSure, RPCMessageBoxOperation.DisableNow))
                {
                    if (RemotePCMainUI.GetInstance.IsRegularHost())
                    {
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                        HostConfigurationStatusWindow.GetInstance.Close();
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - DisableMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// The upgrade check runs before the network check here, the reverse of the Disable
        /// handler. The Preference control is reloaded only when it is not already current, and
        /// then the main window is shown.
        /// </summary>
        public void PreferenceMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Preference");
                if (RemotePCMainUI.GetInstance.IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (RemotePCMainUI.GetInstance.IsDifferenetCurrentUserControl(UserControlTypes.Preference))
                {
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.Preference, null, true);
                }
                OpenMainUIFromTray();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - PreferenceMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// The non-null objProxySetting reference marks an open dialog, so clicks made while it
        /// exists do nothing. It is cleared after ShowDialogExtention returns.
        /// </summary>
        public void ProxySettingsMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (RemotePCMainUI.GetInstance.objProxySetting == null)
                {
                    RemotePCMainUI.GetInstance.objProxySetting = new ProxySetting();
                    Log.WriteLogFile("TrayNotifyIcon - ProxySettings");

                    System.Windows.Window owner = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                    // The dialog is owned by the current parent window only when that window is
                    // visible. Otherwise the dialog is centred on the screen.
                    if (owner != null && owner.IsVisible)
                    {
                        RemotePCMainUI.GetInstance.objProxySetting.Owner = owner;
                        RemotePCMainUI.GetInstance.Activate();
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.objProxySetting.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    RemotePCMainUI.GetInstance.objProxySetting.ShowDialogExtention();
                    RemotePCMainUI.GetInstance.objProxySetting = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - ProxySettingsMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Chat launching is left entirely to RemotePCMainUI.
        /// </summary>
        public void ChatMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Chat");
                RemotePCMainUI.GetInstance.LaunchHostChat();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - ChatMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Reuses the one HostToastPopUPObj. The first use creates it. If the tray whiteboard is
        /// already open it is only focused. Otherwise the whiteboard is populated again and shown.
        /// </summary>
        public void WhiteboardMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - WhiteBoard");
                if (RemotePCMainUI.GetInstance.HostToastPopUPObj == null)
                {
                    RemotePCMainUI.GetInstance.HostToastPopUPObj = new ToastPopUP();
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.PopulateWhiteBoard();
                    RemotePCMainUI.GetInstance.HostToastPopUPObj.Show();
                }
                else
                {
                    if (RemotePCMainUI.GetInstance.HostToastPopUPObj.bIsTrayWBOpened)
                    {
                        RemotePCMainUI.GetInstance.HostToastPopUPObj.Focus();
                        RemotePCMainUI.GetInstance.HostToastPopUPObj.BringIntoView();
                    }
                    else
                    {
                        RemotePCMainUI.GetInstance.HostToastPopUPObj.PopulateWhiteBoard();
                        RemotePCMainUI.GetInstance.HostToastPopUPObj.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - WhiteboardMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Ends every connected session through RemotePCMainUI, with no confirmation step here.
        /// </summary>
        public void EndSessionMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - End Session");
                RemotePCMainUI.GetInstance.CloseAllConnectedSessionHosts();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - EndSessionMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Opens the help and support URL through the shell. Errors such as no registered handler
        /// are logged.
        /// </summary>
        public void HelpMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Help");
                System.Diagnostics.Process.Start(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.HelpSupportPage));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - HelpMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Only non-regular hosts go through the remember-me logout check. Then the error-report
        /// control is loaded and the main window is shown.
        /// </summary>
        public void SendErrorReportMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Error Report");
                if (!RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    CheckForLogoutRememberMeUntick();
                }

                UpdateCurrentUserControlType();
                OpenMainUIFromTray();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - SendErrorReportMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Acts only while the main window is not visible. It logs out when the user is logged in
        /// without RememberMe set to "1", and also when the user is not logged in at all. A
        /// logged-in user with RememberMe "1", or a visible main window, is left alone.
        /// </summary>
        private void CheckForLogoutRememberMeUntick()
        {
            if (RemotePCMainUI.GetInstance.Visibility != Visibility.Visible)
            {
                if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true")
                {
                    if (ConfigurationIniFile.GetInstance.Read("RememberMe", "General Settings") != "1")
                    {
                        RemotePCMainUI.GetInstance.LogoutRememberMeUntick();
                    }
                }
                else
                {
                    RemotePCMainUI.GetInstance.LogoutRememberMeUntick();
                }
            }
        }

        /// <summary>
        /// When the error report is not already showing, and the user is logged out, this records
        /// which login-type control is loaded (UserLogin, SingleSignON, TwoStepVerification or
        /// TwoStepVerificationViaGoogle). It then loads SendErrorReport and passes the recorded
        /// control to it. The capture must happen before DisplayUserControl replaces Content. If
        /// SendErrorReport is already current, nothing is captured and nothing changes.
        /// </summary>
        private void UpdateCurrentUserControlType()
        {
            try
            {
                UserControlTypes currentUC = RemotePCMainUI.GetInstance.GetCurrentVisibleUserControl();
                object PreviousUserControls = null;
                if (currentUC != UserControlTypes.SendErrorReport)
                {
                    // Capture happens only when logged out and when a dynamic control is actually
                    // loaded. Any other content leaves PreviousUserControls null.
                    if ((ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true") && (RemotePCMainUI.GetInstance.LoadDynamicUserControl != null) && RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content != null)
                    {
                        UserLogin objUL = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as UserLogin;
                        if (objUL != null)
                        {
                            PreviousUserControls = objUL;
                        }
                        else
                        {
                            SingleSignON objSO = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as SingleSignON;
                            if (objSO != null)
                            {
                                PreviousUserControls = objSO;
                            }
                            else
                            {
                                TwoStepVerification objTV = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as TwoStepVerification;
                                if (objTV != null)
                                {
                                    PreviousUserControls = objTV;
                                }
                                else
                                {
                                    TwoStepVerificationViaGoogle objTVG = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as TwoStepVerificationViaGoogle;
                                    if (objTVG != null)
                                    {
                                        PreviousUserControls = objTVG;
                                    }
                                }

                            }
                        }

                    }

                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SendErrorReport, null, true);
                }

                // With nothing captured, the new report control gets no previous control. The type
                // test guards against some other control having been loaded.
                if (PreviousUserControls != null)
                {
                    if (RemotePCMainUI.GetInstance.LoadDynamicUserControl?.Content != null)
                    {

                        SendErrorReport objUL = RemotePCMainUI.GetInstance.LoadDynamicUserControl.Content as SendErrorReport;
                        if (objUL != null)
                        {

                            objUL?.UpdatePreviousUserControl(PreviousUserControls);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Log.WriteLogFile("E @ TrayNotifyIcon - UpdateCurrentUserControlType : " + ex);
            }

        }
        /// <summary>
        /// The About dialog is shown through CommonMethods.
        /// </summary>
        public void AboutMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - About");
                CommonMethods.GetInstance.ShowAboutCalvaBexDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - AboutMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// The logout check runs for every host type. Only non-regular hosts then get the main
        /// window. The exit confirmation in CloseApplication follows in both cases.
        /// </summary>
        public void ExitMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Exit");

                CheckForLogoutRememberMeUntick();
                if (!RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    OpenMainUIFromTray();
                }

                CloseApplication();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - ExitMenuItem_Click : " + ex);
            }
        }

        /// <summary>
        /// Chooses the prompt from state. A logged-in, configured full-suite or regular host gets
        /// an in-session or out-of-session warning, and anyone else gets the plain exit question.
        /// Declining does nothing. Confirming ends the process with code 0, and a configured host
        /// is first disabled with the ExitFromTray reason.
        /// </summary>
        private void CloseApplication()
        {
            try
            {
                string msg = string.Empty;
                bool isHostSetupConfigured = false;

                bool isDesktopIconClick = ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "true";
                bool isMachineConfigured = RemotePCMainUI.GetInstance.IsMachineConfigured();

                if ((isDesktopIconClick && (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())) && isMachineConfigured)
                {
                    isHostSetupConfigured = true;
                    if (RemotePCMainUI.GetInstance.IsSelfMachineInSession())
                    {
                        msg = GalviRio.Properties.strings.String_DoYouError3;
                    }
                    else
                    {
                        msg = GalviRio.Properties.strings.String_DoYouError1;
                    }
                }
                else
                {
                    msg = GalviRio.Properties.strings.String_ExitQuestion;
                }

                bool status = CommonMethods.GetInstance.ShowMessageBoxDialogWindow(ProductInfo.Name, msg, RPCMessageBoxOperation.TrayExit);
                Log.WriteLogFile(" TrayNotifyIcon - CloseApplication Status : " + status);
                if (status)
                {
                    if (isHostSetupConfigured)
                    {
                        // DisableHost must finish before Environment.Exit, because Exit terminates
                        // the process and nothing after it runs.
                        RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.ExitFromTray);
                        Environment.Exit(0);
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - CloseApplication : " + ex);
            }
        }
        #endregion

        #region Notify Icon Mouse Events
        /// <summary>
        /// Refreshes tray options and status through RemotePCMainUI. The menu itself is opened by
        /// TaskbarIcon.
        /// </summary>
        private void OnMouseRighClick(object sender, RoutedEventArgs e)
        {
            try
            {
                RemotePCMainUI.GetInstance.UpdateSystemTrayOptionsAndStatus();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OnMouseRighClick : " + ex);
            }
        }
        /// <summary>
        /// A configured regular host gets the status window. Any other case opens the main window.
        /// The remember-me logout check runs first, so a logout can happen before either window
        /// appears.
        /// </summary>
        private void OnMouseClick(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Left Click");
                CheckForLogoutRememberMeUntick();
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(true);
                    }
                    else
                    {
                        OpenMainUIFromTray();
                    }
                }
                else
                {
                    OpenMainUIFromTray();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OnMouseClick : " + ex);
            }
        }

        /// <summary>
        /// The same routing as a single left click: remember-me check, then the status window for a
        /// configured regular host, otherwise the main window.
        /// </summary>
        private void OnDoubleClick(object sender, EventArgs e)
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - Double Click");
                CheckForLogoutRememberMeUntick();
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(true);
                    }
                    else
                    {
                        OpenMainUIFromTray();
                    }
                }
                else
                {
                    OpenMainUIFromTray();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OnDoubleClick : " + ex);
            }

        }

        /// <summary>
        /// All tray paths that show the main window go through this one logged call, with the flag
        /// set to true.
        /// </summary>
        private void OpenMainUIFromTray()
        {
            try
            {
                Log.WriteLogFile("TrayNotifyIcon - OpenMainUIFromTray");
                RemotePCMainUI.GetInstance.OpenMainUI(true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - OpenMainUIFromTray : " + ex);
            }
        }
        #endregion

        #region Tray Utility Methods
        /// <summary>
        /// Call to show toolbar icon
        /// </summary>
        public void Show()
        {
            // Only toggles the TaskbarIcon's visibility. The icon and the menu objects are kept.
            try
            {
                RPCTrayNotifyIcon.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - Show : [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Call to hide toolbar icon
        /// </summary>
        public void Hide()
        {
            try
            {
                RPCTrayNotifyIcon.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - Hide : " + ex);
            }
        }

        /// <summary>
        /// Loads an .ico from the application's own resources using a relative pack URI, such as
        /// "/Resources/TrayIcons/Icons/16Abc/online16Abc.ico". There is no try/catch, so a missing
        /// resource throws to the caller's handler.
        /// </summary>
        private Icon FromImageSource(string imageSource)
        {
            var resourceStream = System.Windows.Application.GetResourceStream(new Uri(imageSource, UriKind.Relative));
            var iconStream = resourceStream.Stream;
            return new Icon(iconStream);
        }
        #endregion

        /// <summary>
        /// Queries WMI Win32_ComputerSystem and returns true on the first row whose manufacturer
        /// and model both contain the tested substrings, ignoring case. A missing property becomes
        /// an empty string and never matches. Any WMI failure is logged and the result is false.
        /// </summary>
        public bool IsSurfacePro()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        string manufacturer = item["Manufacturer"]?.ToString() ?? string.Empty;
                        string model = item["Model"]?.ToString() ?? string.Empty;

                        if (manufacturer.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            model.IndexOf("Surface Pro", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Log.WriteLogFile("Device is SurfacePro, Hiding TrayContextMenu Icons");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - IsSurfacePro : [" + ex.ToString() + "]");
            }

            return false;
        }

        /// <summary>
        /// Opens the status window with the flag set to false, whereas the icon click handlers pass
        /// true.
        /// </summary>
        public void StatusWindowMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                RemotePCMainUI.GetInstance.ShowHostConfigurationStatusWindow(false);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - StatusWindowMenuItem_Click : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// After the network check, describes this machine to the rename window: the host name and
        /// version from the INI files, HostOS 1 and ShowSelfComputer visible. Once ShowRenameWindow
        /// returns, a visible status window has its description text reloaded from the INI file, so
        /// it reflects any rename saved there.
        /// </summary>
        public void ChangeComputerNameMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                RemoteHostModel objRHM = new RemoteHostModel(false);
                objRHM.HostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                objRHM.Version = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                objRHM.HostOS = 1;
                objRHM.ShowSelfComputer = Visibility.Visible;
                RemotePCMainUI.GetInstance.ShowRenameWindow(objRHM);
                if (HostConfigurationStatusWindow.GetInstance.IsVisible)
                {
                    HostConfigurationStatusWindow.GetInstance.txtHostDescription.Text = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - StatusWindowMenuItem_Click : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Builds the same self-computer model as the rename handler. Flag1 inverts IsDefaultkey:
        /// "0" gives "1", and any other value, including empty, gives "0".
        /// </summary>
        public void SetPersonalKeyMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }
                RemoteHostModel objRHM = new RemoteHostModel(false);
                objRHM.HostName = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
                objRHM.Version = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                objRHM.HostOS = 1;
                objRHM.ShowSelfComputer = Visibility.Visible;
                string isDefaultKey = ConfigurationIniFile.GetInstance.Read("IsDefaultkey", "RegSettings");
                objRHM.Flag1 = isDefaultKey == "0" ? "1" : "0";
                RemotePCMainUI.GetInstance.ShowSetPersonalKeyWindow(objRHM);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TrayNotifyIcon - SetPersonalKeyMenuItem_Click : [" + ex.ToString() + "]");
            }
        }
    }
}
