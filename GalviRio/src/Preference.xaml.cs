/*
 * Backs the preferences screen. It reads settings from the configuration INI store into check
 * boxes, a quality combo box, an inactivity slider, theme toggles and recording fields, and writes
 * each user change straight back to that store. Many changes are also mirrored into the
 * performance viewer or host JSON, or applied to the live UI, through the main UI singleton. On
 * the grid's Loaded event it first works out which optional sections apply to this setup and role,
 * then fills the general, check-box and advanced sections in that order, and only then sets
 * IsPreferenceLoaded. Change handlers do nothing until that flag is true, so values set during
 * loading are not written back. A five-second timer refreshes the computer-sleep text while the
 * screen is in use, and leaving or reloading stops it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalviRio.CommonClasses;
using GalviRio.Properties;
using Ookii.Dialogs.Wpf;
using ObriTo;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for Preference.xaml
    /// </summary>
    public partial class Preference : System.Windows.Controls.UserControl, IDisposable
    {
        #region Dispose-method
        /// <summary>
        /// Set by the first Dispose call so that later calls, including the one from the finalizer,
        /// do no further work.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Follows the standard dispose pattern for both the explicit path (disposing true) and the
        /// finalizer path (disposing false); the only work either path does is setting
        /// disposedValue.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~Preference()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose has already run, so the finalizer is suppressed and the garbage collector
            // will not call ~Preference later.
            GC.SuppressFinalize(this);
        }

        #endregion Dispose-method

        /// <summary>
        /// The slider value last accepted. The jump logic in slInactivity_ValueChanged
        /// uses it to tell a repeat hit on 100 from a fresh arrival there.
        /// </summary>
        private int LastSliderValue = 30;
        /// <summary>
        /// Set when the slider is handled at 100 a second time and is snapped back to 94. The next
        /// time value 86 is handled, this flag makes the handler send the slider back to 94 instead
        /// of accepting 86, and the flag is then cleared.
        /// </summary>
        private bool BidirectionalSliderCursor = false;
        /// <summary>
        /// Maps each slider position to the INI timeout value in minutes and to the caption shown
        /// beside the slider. Positions run from 30 to 94 in steps of 8, then 100, and the INI
        /// value "1440" is paired with the Off caption at position 30. Lookups go both ways:
        /// PopulateInactivitySliderContent searches by TimeoutValue and slInactivity_ValueChanged
        /// searches by SliderIndex, so both columns must stay unique. For example, position 62 maps
        /// to "180" and the three-hour caption.
        /// </summary>
        private List<InactivitySetting> InactivitySettingsList = new List<InactivitySetting>
        {
            new InactivitySetting(30, "1440", Properties.strings.String_Off),
            new InactivitySetting(38, "30", Properties.strings.String_30Minutes),
            new InactivitySetting(46, "60", Properties.strings.String_1Hour),
            new InactivitySetting(54, "120", Properties.strings.String_2Hour),
            new InactivitySetting(62, "180", Properties.strings.String_3Hour),
            new InactivitySetting(70, "240", Properties.strings.String_4Hour),
            new InactivitySetting(78, "300", Properties.strings.String_5Hour),
            new InactivitySetting(86, "360", Properties.strings.String_6Hour),
            new InactivitySetting(94, "420", Properties.strings.String_7Hour),
            new InactivitySetting(100, "480", Properties.strings.String_8Hour)
        };

        /// <summary>
        /// False until PreferenceMainGrid_Loaded has filled every control, and set back to false by
        /// ReloadPreferenceUI before it refills them. The check box, combo box, slider and radio
        /// button handlers test this flag, so the Checked, SelectionChanged and ValueChanged events
        /// raised while controls are being filled neither write the just-read values back nor
        /// trigger side effects.
        /// </summary>
        private bool IsPreferenceLoaded = false;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler has to
        /// marshal to the dispatcher. BackFromPrefernce and ReloadPreferenceUI stop the timer and
        /// set this field to null, and LoadGeneralPreference builds a new timer when it finds null.
        /// </summary>
        private System.Timers.Timer objComputerSleepTimeTimer = new System.Timers.Timer(5000);

        /// <summary>
        /// Set when a left or right Ctrl key goes down in the recording limit box.
        /// RecordingQuotaTB_PreviewKeyDown reads it to let letter-range keys through, which makes
        /// Ctrl+A work.
        /// </summary>
        private bool IsLeftCtrl = false;

        public Preference()
        {
            try
            {
                Log.WriteLogFile("Preference : Start");
                // Switches the whole WPF process to software rendering before the XAML tree is
                // built; the setting applies process-wide, not only to this control. Any exception
                // here or in InitializeComponent is logged and swallowed, so the constructor never
                // throws to its caller.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                InitializeComponent();
                Log.WriteLogFile("Preference : End");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Preference : " + ex.ToString());
            }
        }

        // Check if preference controls are loaded
        private void PreferenceMainGrid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Loading");

                // The options object decides which optional sections are visible, and the three
                // loaders below all read it. They run in this order because the regular-host
                // branch at the end of LoadGeneralPreferenceCheckBoxes overrides the visibility
                // and margin of controls that were set up before it.
                PreferenceUIOptions objOptions = GetPreferenceUIOptionsVisibility();

                LoadGeneralPreference(objOptions);

                LoadGeneralPreferenceCheckBoxes(objOptions);

                LoadAdvancedPreference(objOptions);

                // Set only after all three loaders have finished; from this point user changes are
                // persisted. If a loader throws, the catch below logs the error and the flag stays
                // false, which leaves every change handler inactive.
                IsPreferenceLoaded = true;

                // Hides the back button for a regular host. BackFromPrefernce is public and can
                // still be called, and for a regular host it only navigates when the machine is
                // not configured.
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    btnBack.Visibility = System.Windows.Visibility.Collapsed;
                }

                Log.WriteLogFile("Preference : Loaded");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ Preference PreferenceMainGrid_Loaded : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the visibility flags from the product setup, the user's role and the OS.
        /// Host-session features need a full suite or regular host that is already configured:
        /// wallpaper removal, active-session connection, who-is-accessing and Wake-on-LAN always,
        /// Windows login only for the User role, blank host screen only on Windows Server, and
        /// remote print only on Windows 7 or later. Flags left unset keep whatever
        /// PreferenceUIOptions initializes them to.
        /// </summary>
        private PreferenceUIOptions GetPreferenceUIOptionsVisibility()
        {
            PreferenceUIOptions objOptions = new PreferenceUIOptions();

            if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsRegularHost())
            {
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    objOptions.RemoveWallPaper = true;
                    objOptions.ConnectViaActiveSession = true;

                    if (RemotePCMainUI.GetInstance.ObjUt.User)
                    {
                        objOptions.AllowWindowsLogin = true;
                    }

                    if (WindowsOperatingSystemHelper.IsWindowsServer())
                    {
                        objOptions.BlankHostScreen = true;
                    }

                    if (RemotePCMainUI.GetInstance.IsWindows7orAbove)
                    {
                        objOptions.RemotePrint = true;
                    }

                    objOptions.ShowWhoIsAccessing = true;
                    objOptions.WakeOnLan = true;
                }

                // Power options need the User or SuperAdmin role in a full suite or regular host,
                // whether or not the machine is configured.
                if (RemotePCMainUI.GetInstance.ObjUt.User || RemotePCMainUI.GetInstance.ObjUt.SuperAdmin)
                {
                    objOptions.SystemPowerOptions = true;
                    if (ProductInfo.SetupType == SetupTypeEnum.Normal || ProductInfo.SetupType == SetupTypeEnum.RegularHost)
                    {
                        // Virtual display is offered only for a Host product in a normal or
                        // regular-host setup that runs 64-bit Windows 10 or later, is not an ARM
                        // system and is not yet configured; all five conditions must hold.
                        if (ProductInfo.ProductType == ProductTypeEnum.Host && RemotePCMainUI.GetInstance.IsWindows10orAbove && Environment.Is64BitOperatingSystem && !SystemArch.IsArmSystem() && !RemotePCMainUI.GetInstance.IsMachineConfigured())
                        {
                            ConfigurationIniFile.GetInstance.Read("DriverInstallState", "Virtual Monitor");
                            objOptions.VirtualDisplay = true;
                        }
                    }
                }
            }

            // These two flags are set for every setup: hardware acceleration follows the Windows 7
            // or later check, and start-with-Windows is offered unless the UI runs as the Windows
            // Store app.
            objOptions.UseHardwareAcceleration = RemotePCMainUI.GetInstance.IsWindows7orAbove;
            objOptions.StartWithWindows = !IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI();

            return objOptions;
        }

        // Preference UI for general settings
        private void LoadGeneralPreference(PreferenceUIOptions preferenceUIOptions)
        {
            // quality selection
            cmbQuality.SelectedIndex = GetQualityComboBoxSelectedIndex();
            // WOL
            if (preferenceUIOptions.WakeOnLan)
            {
                brdWakeOnLAN.Visibility = System.Windows.Visibility.Visible;
                // Sets the button caption from the stored Wake-on-LAN data, choosing between the
                // configure caption and the edit caption.
                PopulateWakeOnLAN();
            }
            else
            {
                brdWakeOnLAN.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Inactivity Session
            PopulateInactivitySliderContent();

            //SleepControl
            if (preferenceUIOptions.SystemPowerOptions)
            {
                brdSleepSettings.Visibility = System.Windows.Visibility.Visible;
                // Shows the current sleep message at once; the timer then refreshes it every five
                // seconds.
                txtSleepTimerPref.Text = CommonMethods.GetInstance.GetComputerSleepTimeMsg();
                // The field is null after BackFromPrefernce or ReloadPreferenceUI has run, so a
                // fresh timer is built on the next load.
                if (objComputerSleepTimeTimer == null)
                {
                    objComputerSleepTimeTimer = new System.Timers.Timer(5000);
                }
                objComputerSleepTimeTimer.Elapsed += new System.Timers.ElapsedEventHandler(ComputerSleepTimeTimer_Elapsed);
                // Once started, the timer keeps running until BackFromPrefernce or
                // ReloadPreferenceUI stops it.
                objComputerSleepTimeTimer.Start();
            }
            else
            {
                brdSleepSettings.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        // Preference UI for general checkboxes
        private void LoadGeneralPreferenceCheckBoxes(PreferenceUIOptions preferenceUIOptions)
        {
            // The value of Username under DesktopIconClick names the INI section that holds
            // per-user keys such as AllowWinAuth.
            string sUname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            // remove wallpaper
            if (preferenceUIOptions.RemoveWallPaper)
            {
                chkRemoveWP.Visibility = System.Windows.Visibility.Visible;
                IsPreferenceOptionChecked(chkRemoveWP, "RemoveWallpaper", "General Settings", false);
            }
            else
            {
                chkRemoveWP.Visibility = System.Windows.Visibility.Collapsed;
            }

            // disable aero theme
            chkDisableAero.Visibility = System.Windows.Visibility.Collapsed; //for future use
            chkDisableFont.Visibility = System.Windows.Visibility.Collapsed;
            // show desktop notification
            IsPreferenceOptionChecked(chkShowDesktopNotifications, "Notify", "General Settings", false);

            // show who is accessing
            if (preferenceUIOptions.ShowWhoIsAccessing)
            {
                chkShowWhoIsAccessing.Visibility = System.Windows.Visibility.Visible;
                IsPreferenceOptionChecked(chkShowWhoIsAccessing, "ShowRPCNotifications", "General Settings", false);
            }
            else
            {
                chkShowWhoIsAccessing.Visibility = System.Windows.Visibility.Collapsed;
            }
            // send ctrl, alt, delete
            chkSendKeyCombinations.Visibility = System.Windows.Visibility.Collapsed; //for future use
            // enable LAN
            IsPreferenceOptionChecked(chkEnableLan, "EnableLan", "Network Settings", true);
            // H265
            chkEnableH265.Visibility = System.Windows.Visibility.Collapsed; //for future use
            // sync remote cursor
            chkSyncRemoteCursor.Visibility = System.Windows.Visibility.Collapsed; //for future use
            //enable coreviewer classic menu
            chkEnableCoreviewerClassicMenu.Visibility = System.Windows.Visibility.Collapsed; //for future use
                                                                                             // Hardware acceleration
            chkUseHardwareAcceleration.Visibility = System.Windows.Visibility.Collapsed; //for future use

            // Connecting via the active session defaults to checked when the INI has no
            // ConnectViaRDP value. Wallpaper removal and the notification options default to
            // unchecked instead.
            if (preferenceUIOptions.ConnectViaActiveSession)
            {
                chkConnectViaRDP.Visibility = System.Windows.Visibility.Visible;
                IsPreferenceOptionChecked(chkConnectViaRDP, "ConnectViaRDP", "General Settings", true);
            }
            else
            {
                chkConnectViaRDP.Visibility = System.Windows.Visibility.Collapsed;
            }

            // connect via windows login
            if (preferenceUIOptions.AllowWindowsLogin)
            {
                chkAllowWindowsLogin.Visibility = System.Windows.Visibility.Visible;
                // Read from the per-user section named by sUname rather than from General
                // Settings; UpdatePreferenceUICheckBoxOperation writes it to that same section.
                IsPreferenceOptionChecked(chkAllowWindowsLogin, "AllowWinAuth", sUname, false);
            }
            else
            {
                chkAllowWindowsLogin.Visibility = System.Windows.Visibility.Collapsed;
            }

            //start RPC with Windows
            if (preferenceUIOptions.StartWithWindows)
            {
                IsPreferenceOptionChecked(chkRemotePCWindowsStarup, "StartRPCWithWindows", "General Settings", true);
            }
            else
            {
                chkRemotePCWindowsStarup.Visibility = System.Windows.Visibility.Collapsed;
            }

            // minimize tray
            if (((ProductInfo.SetupType == SetupTypeEnum.Normal) && !RemotePCMainUI.GetInstance.ObjUt.User) || ((ProductInfo.SetupType == SetupTypeEnum.ViewerOnly) && IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI()))
            {
                // Tray minimizing is hidden for a normal setup without the User role and for a
                // viewer-only Store app. Otherwise it is filled and shown only for normal or
                // viewer-only setups, and for any other setup type its visibility is left as the
                // XAML sets it.
                chkMinimizeTray.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if ((ProductInfo.SetupType == SetupTypeEnum.Normal) || (ProductInfo.SetupType == SetupTypeEnum.ViewerOnly))
            {
                string sMinimizeTray = ConfigurationIniFile.GetInstance.Read("MinimizeTray", "General Settings");
                // Stored inverted: a MinimizeTray value of "1" shows the box unchecked, while "0",
                // an empty value or any other value shows it checked.
                // UpdatePreferenceUICheckBoxOperation writes "0" for checked and "1" for unchecked
                // to match.
                chkMinimizeTray.IsChecked = sMinimizeTray != "1" ? true : false;
                chkMinimizeTray.Visibility = System.Windows.Visibility.Visible;
            }

            // enable p2p
            string sP2p = ConfigurationIniFile.GetInstance.Read("disable_p2p", "General Settings");
            // disable_p2p is also inverted: the peer-to-peer box is checked unless the value is
            // exactly "1", and checking it writes "0".
            chkEnableUdp.IsChecked = sP2p != "1" ? true : false;

            // Compact view defaults to checked when unset.
            IsPreferenceOptionChecked(chkRemotePCCompactView, "CompactView", "General Settings", true);

            //get connection request permission
            if (RemotePCMainUI.GetInstance.IsRegularHost())
            {
                // A regular host sees a reduced screen. These controls are hidden whatever the
                // earlier branches set, and the connection-permission panel is shown instead.
                brdDisplayQuality.Visibility = System.Windows.Visibility.Collapsed;
                brdInActivity.Visibility = System.Windows.Visibility.Collapsed;
                chkEnableUdp.Visibility = System.Windows.Visibility.Collapsed;
                chkEnableLan.Visibility = System.Windows.Visibility.Collapsed;
                chkRemotePCWindowsStarup.Visibility = System.Windows.Visibility.Collapsed;
                chkMinimizeTray.Visibility = System.Windows.Visibility.Collapsed;
                chkShowDesktopNotifications.Visibility = System.Windows.Visibility.Collapsed;

                brdWakeOnLAN.Margin = new System.Windows.Thickness(12, 0, 8, 0);

                spConnectionPermission.Visibility = System.Windows.Visibility.Visible;
                IsPreferenceOptionChecked(chkConnectionRequestPermission, "HostAllowDeny", "UserAccess", false);
                // Passes the value just read, so the radio buttons' enabled state and selection
                // follow it. The call also writes HostAllowDeny back and pushes it to the host
                // JSON, even though nothing has changed.
                UpdateConnectionRequestPermissionValues(chkConnectionRequestPermission.IsChecked.Value);
            }
        }

        // Preference UI for advanced settings
        private void LoadAdvancedPreference(PreferenceUIOptions preferenceUIOptions)
        {
            // The driver sections only show Install or Uninstall according to the INI flags; the
            // actual install or uninstall goes to the service after a button click.
            if (preferenceUIOptions.BlankHostScreen)
            {
                brdBlankHostScreen.Visibility = System.Windows.Visibility.Visible;
                GetDriverStatus(txtBlankHostScreenButton, "InstallDisplayDriver", "General Settings");
            }
            else
            {
                brdBlankHostScreen.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (preferenceUIOptions.RemotePrint)
            {
                brdRemotePrinter.Visibility = System.Windows.Visibility.Visible;
                GetDriverStatus(txtRemotePrinterButton, "IsPrinterInstalled", "General Settings");
            }
            else
            {
                brdRemotePrinter.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Syncing Theme
            tglDarkTheme.IsChecked = ConfigurationIniFile.GetInstance.Read("DarkTheme", "General Settings") == "1" ? true : false;
            chkSystemDefaultTheme.IsChecked = ConfigurationIniFile.GetInstance.Read("EnableSystemTheme", "General Settings") == "1" ? true : false;
            // The dark-theme toggle can only be changed while the system theme is not being
            // followed.
            tglDarkTheme.IsEnabled = (chkSystemDefaultTheme.IsChecked == false);

            // A regular host gets no recording or credential sections. Other setups load their
            // recording settings from the per-user section.
            if (RemotePCMainUI.GetInstance.IsRegularHost())
            {
                brdSaveRecording.Visibility = System.Windows.Visibility.Collapsed;
                brdClearCredentials.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                string desktopNumber = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                string sRecFilePath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", desktopNumber);
                bool isEnabled = (ConfigurationIniFile.GetInstance.Read("RecordingAutomatically", desktopNumber) == "1") ? true : false;
                string recordingLimit = ConfigurationIniFile.GetInstance.Read("RecordingLimit", desktopNumber);

                // With no saved path, the default is the Documents folder plus the product name,
                // with a trailing backslash; if that lookup throws, C:\ is used instead. The
                // default is saved at once so later reads find it.
                if (string.IsNullOrEmpty(sRecFilePath))
                {
                    try
                    {
                        sRecFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name + "\\";
                    }
                    catch (Exception ex)
                    {
                        sRecFilePath = "C:\\";
                    }

                    // The path is written under two keys, the plain RecFilePath and one prefixed
                    // with the Windows user name and the section name, and is also sent to the
                    // viewer JSON; btnSaveRecording_Click writes the same three places.
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", sRecFilePath, desktopNumber);
                    ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + desktopNumber + "_RecFilePath", sRecFilePath, desktopNumber);
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(sRecFilePath);
                }
                // Stored paths end with a backslash and the text box shows them without it, so
                // "Documents\Name\" is shown as "Documents\Name".
                txtSaveRecording.Text = sRecFilePath.TrimEnd('\\');
                chkEnableAutoSessionRecording.IsChecked = isEnabled;
                if (String.IsNullOrEmpty(recordingLimit))
                {
                    // An unset limit is shown as 0.
                    recordingLimit = "0";
                }
                txtRecordingQuotaTB.Text = recordingLimit;

                // The quota box can only be edited while automatic recording is on; the
                // EnableAutoRecording case keeps this in step when the box is toggled.
                if (isEnabled == false)
                {
                    txtRecordingQuotaTB.IsEnabled = false;
                }

                // Syncing Theme
                tglDarkTheme.IsChecked = ConfigurationIniFile.GetInstance.Read("DarkTheme", "General Settings") == "1" ? true : false;
                chkSystemDefaultTheme.IsChecked = ConfigurationIniFile.GetInstance.Read("EnableSystemTheme", "General Settings") == "1" ? true : false;
                tglDarkTheme.IsEnabled = (chkSystemDefaultTheme.IsChecked == false);
            }

            // Visible only when GetPreferenceUIOptionsVisibility set the VirtualDisplay flag.
            brdVirtualDisplay.Visibility = preferenceUIOptions.VirtualDisplay == true ? Visibility.Visible : Visibility.Collapsed;
        }

        // Check if RemotePC driver installed to support Print from Remote feature.
        private bool IsRemotepCPrinterDriverInstalled()
        {
            // Queries WMI Win32_PrinterDriver and reports whether any driver with a non-empty name
            // contains "RemotePC" in the string form of the projected object. The anonymous type's
            // ToString includes the Name value, so the test is in effect a case-sensitive check on
            // the name. Any WMI failure is swallowed and the result stays false.
            bool bExist = false;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, DriverVersion, ProviderName FROM Win32_PrinterDriver"))
                {
                    bExist = searcher.Get()
                        .Cast<ManagementObject>()
                        .Select(driver => new
                        {
                            Name = driver["Name"]?.ToString(),
                        })
                        .Where(driver => !string.IsNullOrEmpty(driver.Name))
                        .Any(driver => driver.ToString().Contains("RemotePC"));
                }
            }
            catch (Exception ex)
            {

            }
            return bExist;
        }

        /// <summary>
        /// Maps an INI value to a check box: exactly "1" checks it, null or empty applies
        /// defaultValue, and anything else, such as "0" or " 1", unchecks it. Setting IsChecked
        /// raises Checked or Unchecked, and IsPreferenceLoaded keeps those events from writing
        /// during loading.
        /// </summary>
        private void IsPreferenceOptionChecked(System.Windows.Controls.CheckBox checkBoxItem, string key, string section, bool defaultValue)
        {
            try
            {
                string sValue = ConfigurationIniFile.GetInstance.Read(key, section);
                if (sValue == "1")
                {
                    checkBoxItem.IsChecked = true;
                }
                else if (string.IsNullOrEmpty(sValue))
                {
                    checkBoxItem.IsChecked = defaultValue;
                }
                else
                {
                    checkBoxItem.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ IsPreferenceOptionChecked : " + ex.ToString());
            }
        }

        /// <summary>
        /// The caption follows the INI flag: "1" means the driver is installed, so the button
        /// offers Uninstall; any other value offers Install.
        /// </summary>
        private void GetDriverStatus(System.Windows.Controls.TextBlock driverTextBlock, string key, string section)
        {
            try
            {
                if (ConfigurationIniFile.GetInstance.Read(key, section) == "1")
                {
                    driverTextBlock.Text = Properties.strings.String_Uninstall;
                }
                else
                {
                    driverTextBlock.Text = Properties.strings.String_Install;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("Preference : E @ GetDriverStatus : " + ex.ToString());
            }
        }

        //synching registry with Preference UI
        private int GetQualityComboBoxSelectedIndex()
        {
            // Index 0 (auto) is the fallback for an unset, unrecognised or unreadable value. After
            // trimming, "quality" gives 1 and "speed" gives 2, the same order in which
            // cmbQuality_SelectionChanged writes them.
            int i = 0; //Auto
            try
            {
                string selectedQuality = ConfigurationIniFile.GetInstance.Read("SelectedQuality", "General Settings");
                if (!string.IsNullOrEmpty(selectedQuality))
                {
                    if (selectedQuality.Trim() == "quality")
                    {
                        i = 1;
                    }
                    else if (selectedQuality.Trim() == "speed")
                    {
                        i = 2;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ GetQualityComboBoxSelectedIndex : " + ex.ToString());
            }
            return i;
        }

        private void PopulateInactivitySliderContent()
        {
            try
            {
                string inAcitivityValue = ConfigurationIniFile.GetInstance.Read("Inactivity", "General Settings");
                // Compares the stored string exactly with TimeoutValue, so "60" finds the one-hour
                // entry but "060" or an empty value does not.
                InactivitySetting inactivitySetting = InactivitySettingsList.Where(x => x.TimeoutValue == inAcitivityValue).FirstOrDefault();
                // Any stored value with no match is reset to Off: the slider goes to 30, the INI
                // gets "1440" and the viewer JSON timeout gets 0, so a bad or missing value is
                // repaired on load.
                if (inactivitySetting == null)
                {
                    slInactivity.Value = 30;
                    txtTime.Text = Properties.strings.String_Off;
                    ConfigurationIniFile.GetInstance.Write("Inactivity", "1440", "General Settings");
                    PerformanceViewerJson.GetInstance.UpdateJsonSettingInactiveTimeOut(0);
                }
                else
                {
                    // Setting Value raises ValueChanged, which returns early while
                    // IsPreferenceLoaded is false.
                    slInactivity.Value = inactivitySetting.SliderIndex;
                    txtTime.Text = inactivitySetting.DisplayText;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ PopulateInactivitySliderContent : " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the Wake-on-LAN button caption: if both the per-user WOLMID and WOL values are
        /// empty, the button shows String170; otherwise it shows the edit caption.
        /// btnWakeOnLan_Click calls this again after the dialog closes to refresh the caption.
        /// </summary>
        private void PopulateWakeOnLAN()
        {
            // user existence
            string sUname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

            // check if wol mediator data exist
            string sMid = ConfigurationIniFile.GetInstance.Read("WOLMID", sUname);

            // check if WOL data exist
            string sWOL = ConfigurationIniFile.GetInstance.Read("WOL", sUname);

            // mediator id nor wol exist, Configure
            if (string.IsNullOrEmpty(sMid) && string.IsNullOrEmpty(sWOL))
            {
                btnWakeOnLan.Content = Properties.strings.String170;
            }
            // mediator id or wol exist, edit
            else
            {
                btnWakeOnLan.Content = Properties.strings.String_Edit;
            }
        }


        // The preference events
        private void UpdatePreferenceUICheckBoxOperation(PreferenceUIOperation preferenceType, bool isChecked)
        {
            try
            {
                // Central write path for every tagged check box. It turns the new state into "1"
                // or "0", writes it under the key and section for that operation, and in some
                // cases also updates JSON settings, the service or the live UI. The INI write
                // comes first, so if a later side call throws, the exception is logged and the INI
                // change stays.
                Log.WriteLogFile("Preference type : " + preferenceType.ToString() + ", bChecked : " + isChecked.ToString());

                String value = isChecked == true ? "1" : "0";

                switch (preferenceType)
                {
                    case PreferenceUIOperation.RemoveWallPaper:
                        ConfigurationIniFile.GetInstance.Write("RemoveWallpaper", value, "General Settings");
                        RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.RemoveWallPaper, isChecked);
                        break;
                    case PreferenceUIOperation.DisableAeroTheme:
                        ConfigurationIniFile.GetInstance.Write("DisableAero", value, "General Settings");
                        break;
                    case PreferenceUIOperation.DisableFontSmothing:
                        ConfigurationIniFile.GetInstance.Write("FontSmothing", value, "General Settings");
                        break;
                    case PreferenceUIOperation.MinimizedSystemTray:
                        // Checked writes "0", matching the inverted read in
                        // LoadGeneralPreferenceCheckBoxes, and the notify icon is toggled at once.
                        value = isChecked == true ? "0" : "1"; //it is opposite. Checked = minimize its not minimized
                        ConfigurationIniFile.GetInstance.Write("MinimizeTray", value, "General Settings");
                        RemotePCMainUI.GetInstance.ToggleNotifyIconVisibility();
                        break;
                    case PreferenceUIOperation.ShowDesktopNotification:
                        ConfigurationIniFile.GetInstance.Write("Notify", value, "General Settings");
                        break;
                    case PreferenceUIOperation.ShowWhoIsAccessing:
                        ConfigurationIniFile.GetInstance.Write("ShowRPCNotifications", value, "General Settings");
                        // Runs on the UI dispatcher; Invoke blocks until the toast change
                        // completes, and the call is skipped when there is no current Application.
                        System.Windows.Application.Current?.Dispatcher.Invoke((Action)delegate
                        {
                            RemotePCMainUI.GetInstance.ShowOrHideHostToastPopup(value, null);
                        });
                        RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.ShowAccessDetails, isChecked);
                        break;
                    case PreferenceUIOperation.SendKeyCombinations:
                        ConfigurationIniFile.GetInstance.Write("KeyC", value, "General Settings");
                        break;
                    case PreferenceUIOperation.EnableLAN:
                        ConfigurationIniFile.GetInstance.Write("EnableLan", value, "Network Settings");
                        break;
                    case PreferenceUIOperation.EnableUDP:
                        // Checked writes "0", matching the inverted read of disable_p2p during
                        // loading.
                        value = isChecked == true ? "0" : "1"; //it is opposite.
                        ConfigurationIniFile.GetInstance.Write("disable_p2p", value, "General Settings");
                        break;
                    case PreferenceUIOperation.EnableH265:
                        ConfigurationIniFile.GetInstance.Write("profile", value, "encoder");
                        break;
                    case PreferenceUIOperation.SyncRemoteCursor:
                        ConfigurationIniFile.GetInstance.Write("CursorIcon", value, "Advanced Settings");
                        break;
                    case PreferenceUIOperation.EnableClassicMenu:
                        // Per-user keys are written in the section named by Username under
                        // DesktopIconClick, which is read afresh on each change.
                        string sUname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        ConfigurationIniFile.GetInstance.Write("CoreviewerClassicMenu", value, sUname);
                        break;
                    case PreferenceUIOperation.UseHardwareAcceleration:
                        ConfigurationIniFile.GetInstance.Write("ViewerHW", value, "Advanced Settings");
                        ConfigurationIniFile.GetInstance.Write("HostHW", value, "Advanced Settings");
                        break;
                    case PreferenceUIOperation.ConnectToRDP:
                        ConfigurationIniFile.GetInstance.Write("ConnectViaRDP", value, "General Settings");
                        break;
                    case PreferenceUIOperation.AllowWindowsLogin:
                        string Uname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        ConfigurationIniFile.GetInstance.Write("AllowWinAuth", value, Uname);
                        // After the per-user INI write, the service is notified and the host JSON
                        // is updated.
                        EventsToService.GetInstance.NotifyWindowsLoginChangeToService();
                        RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.AllowWindowsLogin, isChecked);
                        break;
                    case PreferenceUIOperation.StartRPCWithWindows:
                        // Besides writing the flag, this creates or deletes the startup shortcut;
                        // see UpdateStartRPCWithWindowsCheck.
                        UpdateStartRPCWithWindowsCheck(value);
                        break;
                    case PreferenceUIOperation.EnableAutoRecording:
                        string sUname_EnableAutoRecording = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        ConfigurationIniFile.GetInstance.Write("RecordingAutomatically", value, sUname_EnableAutoRecording);
                        // Keeps the quota box editable only while automatic recording is on.
                        txtRecordingQuotaTB.IsEnabled = isChecked;
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingEnableAutoRecording(isChecked);
                        break;
                    case PreferenceUIOperation.EnableSystemTheme:
                        ConfigurationIniFile.GetInstance.Write("EnableSystemTheme", value, "General Settings");
                        // Turning the system theme on calls EnableSystemTheme and
                        // SetSystemThemeTrigger and locks the dark toggle. Turning it off removes
                        // the trigger, unlocks the toggle and calls tglDarkTheme_Click directly to
                        // reapply the toggle's theme; passing null arguments is fine because that
                        // handler does not use them.
                        if (isChecked)
                        {
                            RemotePCMainUI.GetInstance.EnableSystemTheme();
                            RemotePCMainUI.GetInstance.SetSystemThemeTrigger();
                            tglDarkTheme.IsEnabled = false;
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.RemoveSystemThemeTrigger();
                            tglDarkTheme.IsEnabled = true;
                            tglDarkTheme_Click(null, null);
                        }
                        break;
                    case PreferenceUIOperation.CompactView:
                        ConfigurationIniFile.GetInstance.Write("CompactView", value, "General Settings");

                        if (isChecked)
                        {
                            RemotePCMainUI.GetInstance.SetCompactView();
                        }
                        else
                        {
                            RemotePCMainUI.GetInstance.SetSuiteView();
                        }
                        break;
                    case PreferenceUIOperation.ConnectionRequestPermission:
                        // UpdateConnectionRequestPermissionValues writes HostAllowDeny itself, so
                        // this case writes nothing of its own.
                        UpdateConnectionRequestPermissionValues(isChecked);
                        break;

                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdatePreferenceUICheckBoxOperation : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the flag first. For "1" it then adds a startup-folder shortcut, and for any other
        /// value it deletes the startup .lnk files. A failure in either shortcut step is logged
        /// after the INI has already changed.
        /// </summary>
        private void UpdateStartRPCWithWindowsCheck(string value)
        {
            try
            {
                ConfigurationIniFile.GetInstance.Write("StartRPCWithWindows", value, "General Settings");

                if (value == "1")
                {
                    CommonMethods.GetInstance.CreateStartupFolderShortcut();
                }
                else
                {
                    CommonMethods.GetInstance.DeleteFullStartupLnkFiles();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateStartRPCWithWindowsCheck : " + ex.ToString());
            }
        }

        // Shows the wake on lan window
        private void ShowWakeOnLanWindow()
        {
            try
            {
                WakeOnLan wolWindow = new WakeOnLan();
                System.Windows.Window CurrentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                // The dialog is owned by the main window only when that window exists and is
                // visible; otherwise it opens without an owner.
                if (CurrentWindow != null && CurrentWindow.IsVisible == true)
                {
                    wolWindow.Owner = CurrentWindow;
                }
				// Modal: returns only after the user closes the dialog, which lets
				// btnWakeOnLan_Click refresh the caption straight after this call.
				wolWindow.ShowDialogExtention();
            }
            catch (System.Exception ex)
            {
                Log.WriteLogFile("Preference : E @ ShowWakeOnLanWindow : " + ex.ToString());
            }
        }

        // Allows only digits to be typed into the recording limit box.
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
                // Runs on typed text: any character outside 0-9 sets Handled, which drops the
                // input before it reaches the box. Pastes are checked separately in
                // RecordingQuotaTB_Pasting.
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Preference NumberValidationTextBox : " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes HostAllowDeny as "1" or "0" and enables or disables the three action radio
        /// buttons to match. It then pushes the flag to the host JSON and selects the radio button
        /// for the stored HostAllowDenyAction.
        /// </summary>
        private void UpdateConnectionRequestPermissionValues(bool isChecked)
        {
            try
            {
                if (isChecked)
                {
                    //enablerequest = true the enable options of accept or deny will be shown
                    ConfigurationIniFile.GetInstance.Write("HostAllowDeny", "1", "UserAccess");
                    rdbConnectionRequestAutoReject.IsEnabled = true;
                    rdbConnectionRequestAutoConnect.IsEnabled = true;
                    rdbRequestExpriesAutoConnect.IsEnabled = true;

                }
                else
                {
                    //enablerequest = false the enable accept or deny options will be not be shown to host
                    ConfigurationIniFile.GetInstance.Write("HostAllowDeny", "0", "UserAccess");
                    rdbConnectionRequestAutoReject.IsEnabled = false;
                    rdbConnectionRequestAutoConnect.IsEnabled = false;
                    rdbRequestExpriesAutoConnect.IsEnabled = false;
                }
                RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.RequestPermision, isChecked);
                String sCheck = ConfigurationIniFile.GetInstance.Read("HostAllowDenyAction", "UserAccess");
                // Action codes: "1" is auto-reject, "2" auto-connect and "3" auto-connect when the
                // request expires. An unset or unknown value selects auto-reject on screen without
                // writing it here, and the selection is applied even when the buttons are
                // disabled.
                switch (sCheck)
                {
                    case "1":
                        rdbConnectionRequestAutoReject.IsChecked = true;
                        break;
                    case "2":
                        rdbConnectionRequestAutoConnect.IsChecked = true;
                        break;
                    case "3":
                        rdbRequestExpriesAutoConnect.IsChecked = true;
                        break;
                    default:
                        rdbConnectionRequestAutoReject.IsChecked = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateConnectionRequestPermissionValues : " + ex.ToString());
            }
        }
        #region Event Functions
        /// <summary>
        /// Called on a timer thread. The text block may only be touched on the UI thread, so the
        /// update goes through the dispatcher, and nothing happens when there is no current
        /// Application or dispatcher.
        /// </summary>
        private void ComputerSleepTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)delegate
            {
                txtSleepTimerPref.Text = CommonMethods.GetInstance.GetComputerSleepTimeMsg();
            });
        }

        // Back button click to close preference window
        private void btnPreferenceBack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BackFromPrefernce();
        }

        /// <summary>
        /// Stops the sleep timer and drops it, so a later load builds a new one. A regular host
        /// navigates to the ConfigureAlwaysON control only when the machine is not configured; a
        /// configured regular host stays on this screen. Other setups clear the displayed control.
        /// Both paths that navigate rotate the settings icon by -1.
        /// </summary>
        public void BackFromPrefernce()
        {
            try
            {
                Log.WriteLogFile("Preference : Back");
                if (objComputerSleepTimeTimer != null)
                {
                    objComputerSleepTimeTimer.Stop();
                }
                objComputerSleepTimeTimer = null;
                if (RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    if (!RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.ConfigureAlwaysON, null, true);
                        RemotePCMainUI.GetInstance.RotateSettingIcon(-1);
                    }
                }
                else
                {
                    RemotePCMainUI.GetInstance.RotateSettingIcon(-1);
                    RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.NoUserControl, null, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ btnPreferenceBack_Click : " + ex.ToString());
            }
        }

        // Preference UI checkboxes click event
        private void PreferenceUICheckBoxOperation_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checked and Unchecked both pass the new state to the shared handler; a check box is
            // saved on both transitions only if both events are hooked to these handlers.
            PreferenceUICheckBoxOperation_Click(sender, true);
        }

        // Preference UI checkboxes unclick event
        private void PreferenceUICheckBoxOperation_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            PreferenceUICheckBoxOperation_Click(sender, false);
        }

        private void PreferenceUICheckBoxOperation_Click(object sender, bool isChecked)
        {
            try
            {
                if (IsPreferenceLoaded)
                {
                    System.Windows.Controls.CheckBox checkBoxItem = sender as System.Windows.Controls.CheckBox;
                    if (checkBoxItem != null)
                    {
                        // The Tag must hold a boxed PreferenceUIOperation value; a null Tag or a
                        // Tag of another type throws here, and the change is only logged, not
                        // saved.
                        PreferenceUIOperation preferenceType = (PreferenceUIOperation)checkBoxItem.Tag;
                        // update registry
                        UpdatePreferenceUICheckBoxOperation(preferenceType, isChecked);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ PreferenceUICheckBoxOperation_Click : " + ex.ToString());
            }
        }

        // Preference UI combobox selection change eve
        private void cmbQuality_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (IsPreferenceLoaded)
            {
                try
                {
                    // Writes the same strings that GetQualityComboBoxSelectedIndex reads. Any
                    // other index, including -1 when nothing is selected, writes nothing.
                    if (cmbQuality.SelectedIndex == 0)
                    {
                        ConfigurationIniFile.GetInstance.Write("SelectedQuality", "auto", "General Settings");
                    }
                    else if (cmbQuality.SelectedIndex == 1)
                    {
                        ConfigurationIniFile.GetInstance.Write("SelectedQuality", "quality", "General Settings");
                    }
                    else if (cmbQuality.SelectedIndex == 2)
                    {
                        ConfigurationIniFile.GetInstance.Write("SelectedQuality", "speed", "General Settings");
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Preference : E @ QualityComboBox_SelectionChanged : " + ex.ToString());
                }
            }
        }

        private void btnBlankHostScreen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : BHS click");
                // Stays disabled until UpdateBlankHostScreenUI re-enables it.
                btnBlankHostScreen.IsEnabled = false;
                string sMessage = string.Empty;
                bool btnState = false;
                // An INI flag of "1" means the driver is installed, so the click asks the service
                // to uninstall (false); any other value asks it to install (true). The caption
                // shows a progress message until the status is refreshed.
                if (ConfigurationIniFile.GetInstance.Read("InstallDisplayDriver", "General Settings") == "1")
                {
                    sMessage = Properties.strings.String_UninstallMonitorDriverInProgress;
                }
                else
                {
                    sMessage = Properties.strings.String_InstallMonitorDriverInprogress;
                    btnState = true;
                }
                txtBlankHostScreenButton.Text = sMessage;
                EventsToService.GetInstance.NotifyBHSInstallUninstallToService(btnState);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ BlankHostScreenButton_Click : " + ex.ToString());
            }
        }

        private void btnRemotePrinter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Printer click");
                // Stays disabled until UpdatePrinterDriverUI re-enables it, and uses the same rule
                // as the blank-screen button: a flag of "1" requests uninstall and any other value
                // requests install.
                btnRemotePrinter.IsEnabled = false;
                string sMessage = string.Empty;
                bool btnState = false;

                if (ConfigurationIniFile.GetInstance.Read("IsPrinterInstalled", "General Settings") == "1")
                {
                    sMessage = Properties.strings.String_UninstallPrinterDriver;
                }
                else
                {
                    sMessage = Properties.strings.String_InstallPrinterDriverInProgress;
                    btnState = true;
                }
                txtRemotePrinterButton.Text = sMessage;
                EventsToService.GetInstance.NotifyPrinterInstallUninstallToService(btnState);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ RemotePrinterButton_Click : " + ex.ToString());
            }
        }

        private void ClearCredentials_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Clear Credentials click");
                // Goes ahead only when the confirmation dialog returns exactly true. Saved
                // credentials are then removed from the XML store and from the viewer JSON where
                // they exist, while RemoveUserCredentialsForCmd and the app-launcher JSON clear
                // run every time.
                if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(Properties.strings.Strings_ClearCredentials, Properties.strings.Strings_ClearSavedLoginCredMessage, RPCMessageBoxOperation.ClearCredentialsOfAllHosts) == true)
                {
                    Log.WriteLogFile("Preference : Clear Credentials click - YES");
                    if (RemotePCMainUI.GetInstance.IsAnyCredentialExistsInXML())
                    {
                        RemotePCMainUI.GetInstance.RemoveAllSavedCredentials();
                        string sUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                        Log.WriteLogFile("Preference : Clearing credentials for username: " + sUsername.ToString());
                    }

                    if (RemotePCMainUI.GetInstance.IsCredentialsExistsInPerformanceJson(""))
                    {
                        RemotePCMainUI.GetInstance.ClearPerformanceViewerJsonCredentials();
                        Log.WriteLogFile("Preference : Session Settings ClearCredentials_Click -> Clear");
                    }

                    RemotePCMainUI.GetInstance.RemoveUserCredentialsForCmd();
                    RemotePCMainUI.GetInstance.ClearPerformanceViewerAppLauncherJsonCredentials();
                }
                else
                {
                    Log.WriteLogFile("Preference : Clear Credentials click - NO");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ ClearCredentials_Click : " + ex.ToString());
            }
        }

        private void btnPowerSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Power Settings click");
                // Launches powercfg.cpl, the Power Options applet. The process object is disposed
                // at once and nothing waits for it; a null return from Process.Start is fine
                // inside a using statement.
                using (Process myProcess = Process.Start(new ProcessStartInfo("powercfg.cpl")))
                {
                    // do nothing
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ btnPowerSettings_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// PreviewKeyDown runs before the slider handles the key, so on Left the value-change logic
        /// runs again for the current position, not the new one. Pressing Left at 100 therefore
        /// handles 100 a second time, which triggers the snap to 94. A null event argument is fine
        /// because slInactivity_ValueChanged does not use it.
        /// </summary>
        private void slInactivity_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (IsPreferenceLoaded)
                {
                    if (e.Key == Key.Left)
                    {
                        slInactivity_ValueChanged(sender, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ InactivitySlider_PreviewKeyDown : " + ex.ToString());
            }
        }

        /// <summary>
        /// Saves the inactivity timeout for the slider's current position. It casts Value to int
        /// and looks it up in InactivitySettingsList; an unlisted position falls back to Off and is
        /// logged. Positions 86 and 100 have extra jump rules driven by LastSliderValue and
        /// BidirectionalSliderCursor. Setting slInactivity.Value inside this handler raises
        /// ValueChanged again at once, so the nested call does the saving and the outer call skips
        /// its own write.
        /// </summary>
        private void slInactivity_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (IsPreferenceLoaded)
                {
                    // Returns when the caption control has not been created.
                    if (txtTime == null)
                    {
                        return;
                    }
                    bool isChanged = true;
                    // The cast truncates, so 62.7 becomes 62; an unlisted position such as 63 gets
                    // the Off fallback and saves "1440".
                    int sliderIndex = (int)slInactivity.Value;
                    InactivitySetting inactivitySetting = InactivitySettingsList.Where(x => x.SliderIndex == sliderIndex).FirstOrDefault();
                    if (inactivitySetting == null)
                    {
                        inactivitySetting = new InactivitySetting(30, "1440", Properties.strings.String_Off);
                        Log.WriteLogFile("InactivitySlider_ValueChanged inactivityMapValue is null : " + sliderIndex.ToString());
                    }
                    switch (sliderIndex)
                    {
                        // At 86 the handler normally just records the position. If
                        // BidirectionalSliderCursor is set, the slider is sent back to 94 instead
                        // and the outer call writes nothing. The flag is cleared either way.
                        case 86:
                            if (BidirectionalSliderCursor == false)
                            {
                                LastSliderValue = 86;
                            }
                            else
                            {
                                slInactivity.Value = 94;
                                isChanged = false;
                            }
                            BidirectionalSliderCursor = false;
                            break;
                        // A fresh arrival at 100 records it and saves eight hours. Handling 100
                        // again while LastSliderValue is already 100 sets the flag and moves the
                        // slider to 94, and the nested call then saves seven hours and records 94.
                        case 100:
                            if (LastSliderValue == 100)
                            {
                                BidirectionalSliderCursor = true;
                                slInactivity.Value = 94;
                                isChanged = false;
                            }
                            else
                            {
                                LastSliderValue = 100;
                            }
                            break;
                        // Every other position, including unlisted ones, becomes the new
                        // LastSliderValue.
                        default:
                            LastSliderValue = sliderIndex;
                            break;
                    }
                    if (isChanged)
                    {
                        txtTime.Text = inactivitySetting.DisplayText;
                        ConfigurationIniFile.GetInstance.Write("Inactivity", inactivitySetting.TimeoutValue, "General Settings");
                        int ivalue = 0;
                        // Off is stored as "1440" in the INI but sent to the viewer JSON as 0.
                        // Other values are parsed, so "240" gives 240, and a failed parse leaves
                        // 0.
                        if (inactivitySetting.TimeoutValue != "1440")
                        {
                            int.TryParse(inactivitySetting.TimeoutValue, out ivalue);
                        }
                        PerformanceViewerJson.GetInstance.UpdateJsonSettingInactiveTimeOut(ivalue);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ InactivitySlider_ValueChanged : " + ex.ToString());
            }
        }

        private void btnSaveRecording_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Save Recording click");

                // The per-user section for the recording path, the same one that
                // LoadAdvancedPreference uses.
                string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                String defaultSaveRecordingPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductInfo.Name);
                string selectedPath = string.Empty;
                // Makes sure the default folder under Documents exists before the dialog opens on
                // it.
                if (!Directory.Exists(defaultSaveRecordingPath))
                {
                    Directory.CreateDirectory(defaultSaveRecordingPath);
                }

                VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog
                {
                    Description = Properties.strings.String_SelectTargetLocation,
                    ShowNewFolderButton = true,
                    UseDescriptionForTitle = true,
                    SelectedPath = defaultSaveRecordingPath
                };

                // Only a dialog result of true takes the chosen path; a cancelled dialog leaves
                // selectedPath empty.
                if (dialog.ShowDialog() == true)
                {
                    selectedPath = dialog.SelectedPath;
                    if (Directory.Exists(selectedPath))
                    {
                        Log.WriteLogFile("Preference : User Selected path is [" + selectedPath + "]");
                    }
                    else
                    {
                        Log.WriteLogFile("Preference : Selected path is not existed, so going with existing path");
                    }
                }
                string savedPath = string.Empty;
                // Any non-empty selection is used, with a backslash appended. Otherwise the stored
                // path is kept, or the same default as LoadAdvancedPreference when none is stored,
                // and the result is written back either way.
                if (!String.IsNullOrEmpty(selectedPath))
                {
                    savedPath = selectedPath + "\\";
                }
                else
                {
                    savedPath = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("RecFilePath", username);
                    if (string.IsNullOrEmpty(savedPath))
                    {
                        try
                        {
                            savedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProductInfo.Name + "\\";
                        }
                        catch (Exception ex)
                        {
                            savedPath = "C:\\";
                        }
                    }
                }
                // Makes the same three writes as LoadAdvancedPreference: the plain key, the
                // user-prefixed key and the viewer JSON. The text box shows the path without its
                // trailing backslash.
                txtSaveRecording.Text = savedPath.TrimEnd('\\');
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode("RecFilePath", savedPath, username);
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(Environment.UserName + "_" + username + "_RecFilePath", savedPath, username);
                PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingFilePath(savedPath);
                Log.WriteLogFile("Preference : Save Recording path : " + savedPath);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ SaveRecordingButton_Click : " + ex.ToString());
            }
        }

        private void btnWakeOnLan_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Wake On Lan click");
                // An unconfigured machine gets a confirmation message instead of the dialog; the
                // WOLSelectMediator operation passed with it decides what follows, and the result
                // is not used here.
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    ShowWakeOnLanWindow();
                    // Runs after the modal dialog closes, so a value saved in the dialog switches
                    // the caption to edit.
                    PopulateWakeOnLAN();
                }
                else
                {
                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(string.Format(Properties.strings.String_Confirmation, ProductInfo.Name), Properties.strings.String_ConfigureLAN, RPCMessageBoxOperation.WOLSelectMediator);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ WakeOnLanButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Cleans up and saves the recording size limit on every edit. Leading zeros are dropped
        /// from the stored value, so "0075" is saved as "75", and an empty or all-zero box saves
        /// "0". A digit string beyond the Int32 range throws in Convert.ToInt32; the exception is
        /// logged and nothing is saved.
        /// </summary>
        private void RecordingQuotaTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string sRecordingQuotaTB = string.Empty;
                try
                {
                    // Removes surrounding spaces and then leading zeros; the text box itself keeps
                    // what was typed.
                    sRecordingQuotaTB = txtRecordingQuotaTB.Text.Trim().TrimStart('0');
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Preference : E @ removing leading zeros");
                }
                // Text made only of whitespace returns without saving.
                if (String.IsNullOrEmpty(txtRecordingQuotaTB.Text.Trim()) && txtRecordingQuotaTB.Text.Length > 0)
                {
                    // For cases if user clicks space while editing this textbox. 
                    // This would not work if user has updated the existing value.
                    // Later the field get fixed.
                    return;
                }
                // Text with any character other than a digit, an apostrophe or a hyphen returns
                // without saving.
                if (IsTextpresentt(txtRecordingQuotaTB.Text))
                {
                    e.Handled = true;
                    return;
                }

                // Values above 40000 are replaced by 40000 in the box and the caret moves to the
                // end. Assigning Text raises this handler again, so the nested call saves 40000
                // before the outer call saves it as well.
                if (!String.IsNullOrEmpty(txtRecordingQuotaTB.Text.ToString()) && Convert.ToInt32(txtRecordingQuotaTB.Text.ToString()) > 40000)
                {
                    txtRecordingQuotaTB.Text = "40000";
                    txtRecordingQuotaTB.Focus();
                    txtRecordingQuotaTB.SelectionStart = txtRecordingQuotaTB.Text.Length;
                    sRecordingQuotaTB = "40000";
                }

                // Empty after trimming, for example "000", means a limit of 0.
                if (string.IsNullOrEmpty(sRecordingQuotaTB))
                {
                    sRecordingQuotaTB = "0";
                }

                string desktopNumber = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFile.GetInstance.Write("RecordingLimit", sRecordingQuotaTB, desktopNumber);
                PerformanceViewerJson.GetInstance.UpdateJsonSettingRecordingSizeLmit(sRecordingQuotaTB);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : Exception @ RecordingQuotaTB_TextChanged : " + ex.ToString());
            }
        }

        /// <summary>
        /// True when the text contains any character other than a digit, an apostrophe or a hyphen,
        /// so apostrophes and hyphens are not rejected by this check.
        /// </summary>
        private bool IsTextpresentt(string text)
        {
            Regex regex = new Regex("[^0-9'-]+"); //regex that matches disallowed text
            return regex.IsMatch(text);
        }

        /// <summary>
        /// Cancels a paste whose data is not text, or whose text contains anything other than
        /// digits. An empty string can be pasted, because the pattern needs at least one character
        /// to match.
        /// </summary>
        private void RecordingQuotaTB_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    String text = (String)e.DataObject.GetData(typeof(String));
                    Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
                    if (regex.IsMatch(text))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Preference RecordingQuotaTB_Pasting : " + ex.ToString());
            }
        }


        /// <summary>
        /// Filters keys before the box sees them. Top-row and numpad digits, Backspace, Delete,
        /// Left and Right pass. Once a Ctrl key has set IsLeftCtrl, any key from Key.A upward in
        /// the Key enumeration also passes, which covers Ctrl+A. Every other key is marked handled
        /// and dropped.
        /// </summary>
        private void RecordingQuotaTB_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
                {
                    IsLeftCtrl = true;
                }
                /* Interger from left keyboard and numpad are allowed*/
                /* NumPadKeys : key.NumPad0 - Key.NumPad9 */
                /* Number Keys : <Key.D0 - key.D9 */
                if (e.Key >= Key.D0 && e.Key <= Key.D9 || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Back || e.Key == Key.Delete)) // Number, Backspace or Delete
                {
                    e.Handled = false;
                }
                else if (IsLeftCtrl && e.Key >= Key.A) // Ctrl+A allowed
                {
                    e.Handled = false;
                }
                else if (e.Key == Key.Left || e.Key == Key.Right) // Arrow Left/Right key for Replace and editing purpose.
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true; //Stops further processing of this event
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Preference RecordingQuotaTB_PreviewKeyDown : " + ex.ToString());
            }
        }


        /// <summary>
        /// Writes DarkTheme and switches the live theme from the toggle's current state. It is also
        /// called with null arguments when the system theme is turned off. The work goes through
        /// the dispatcher and is skipped when no Application exists.
        /// </summary>
        private void tglDarkTheme_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke((Action)delegate
            {
                if (tglDarkTheme.IsChecked == true)
                {
                    ConfigurationIniFile.GetInstance.Write("DarkTheme", "1", "General Settings");
                    RemotePCMainUI.GetInstance.SwitchTheme("Dark");
                }
                else
                {
                    ConfigurationIniFile.GetInstance.Write("DarkTheme", "0", "General Settings");
                    RemotePCMainUI.GetInstance.SwitchTheme("Light");
                }
            });
        }

        /// <summary>
        /// The three action radio buttons keep their exclusivity by hand: each one clears the other
        /// two and then writes its action code. None of them does anything while loading, so the
        /// selection made then by UpdateConnectionRequestPermissionValues is not written.
        /// </summary>
        private void rdbConnectionRequestAutoReject_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsPreferenceLoaded)
            {
                return;
            }

            // Handling as radio buttons are not working as needed
            rdbConnectionRequestAutoConnect.IsChecked = false;
            rdbRequestExpriesAutoConnect.IsChecked = false;
            ConfigurationIniFile.GetInstance.Write("HostAllowDenyAction", "1", "UserAccess");
            // Reports the auto-reject button's own state, which is true when this handler runs
            // from its Checked event.
            RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.RequestDenyAction, (bool)rdbConnectionRequestAutoReject?.IsChecked);
        }

        private void rdbConnectionRequestAutoConnect_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsPreferenceLoaded)
            {
                return;
            }

            // Handling as radio buttons are not working as needed
            rdbConnectionRequestAutoReject.IsChecked = false;
            rdbRequestExpriesAutoConnect.IsChecked = false;
            ConfigurationIniFile.GetInstance.Write("HostAllowDenyAction", "2", "UserAccess");
            // Reports the auto-reject button's state, which the lines above have just set to
            // false.
            RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.RequestDenyAction, (bool)rdbConnectionRequestAutoReject?.IsChecked);
        }

        private void rdbRequestExpriesAutoConnect_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsPreferenceLoaded)
            {
                return;
            }

            // Handling as radio buttons are not working as needed
            rdbConnectionRequestAutoReject.IsChecked = false;
            rdbConnectionRequestAutoConnect.IsChecked = false;
            ConfigurationIniFile.GetInstance.Write("HostAllowDenyAction", "3", "UserAccess");
            // Reports this button's own state along with action code "3".
            RemotePCMainUI.GetInstance.UpdatePerformanceHostJsonPreferenceChange(PerformanceHostPreference.RequestDenyAction, (bool)rdbRequestExpriesAutoConnect?.IsChecked);
        }
        private void VirtualMonitorConfigureButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("Preference : Virtual Display Configure click");
                // The dialog is stored on the main UI instance while it is open and is owned by
                // the current parent window; the reference is cleared once the modal call returns.
                RemotePCMainUI.GetInstance.VirtualDisplayObj = new VirtualDisplay();
                RemotePCMainUI.GetInstance.VirtualDisplayObj.Owner = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
                RemotePCMainUI.GetInstance.VirtualDisplayObj.ShowDialogExtention();
                RemotePCMainUI.GetInstance.VirtualDisplayObj = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ VirtualMonitorConfigureButton_Click : " + ex.ToString());
            }
        }
        #endregion Event Functions

        #region "Public Function from other UI"
        /// <summary>
        /// Refreshes the Install or Uninstall caption from the INI flag and re-enables the button
        /// that btnBlankHostScreen_Click disabled.
        /// </summary>
        public void UpdateBlankHostScreenUI()
        {
            try
            {
                GetDriverStatus(txtBlankHostScreenButton, "InstallDisplayDriver", "General Settings");
                btnBlankHostScreen.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateBlankHostScreenUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Refreshes the printer driver caption from the INI flag and re-enables the button that
        /// btnRemotePrinter_Click disabled.
        /// </summary>
        public void UpdatePrinterDriverUI()
        {
            try
            {
                GetDriverStatus(txtRemotePrinterButton, "IsPrinterInstalled", "General Settings");
                btnRemotePrinter.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ UpdateBlankHostScreenUI : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reruns the full load. It first clears IsPreferenceLoaded so control updates are not
        /// written back, then stops and drops the sleep timer so that LoadGeneralPreference builds
        /// a new one, and finally calls the Loaded handler directly with null arguments, which that
        /// handler does not use.
        /// </summary>
        public void ReloadPreferenceUI()
        {
            try
            {
                IsPreferenceLoaded = false;
                try
                {
                    if (objComputerSleepTimeTimer != null)
                    {
                        objComputerSleepTimeTimer.Stop();
                        objComputerSleepTimeTimer = null;
                    }
                }
                catch (Exception)
                {
                }
                PreferenceMainGrid_Loaded(null, null);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Preference : E @ ReloadPreferenceUI : " + ex.ToString());
            }
        }
        #endregion "Public Function from other UI"
    }
}
