/*
 * Loads the preferences page of the RemotePCSuit window from settings files and writes the user's
 * later changes back. Preferences_Loaded hooks the window for display power notifications. It then
 * reads RPCSettings.ini, plus HostDesc.ini for the recording folder, and sets each checkbox, combo
 * box, slider and driver button. Options are hidden according to service type, product name,
 * Windows version and account role. Before setting a control it raises the shared
 * PreferenceLoading flag, so the matching Checked or Unchecked handler skips its usual write
 * through an Update method or a direct ini write and only clears the flag. Wake-on-LAN uses its
 * own ignoreUncheck flag instead, and the back button saves and returns to the main view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Management;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ObriTo.Common;

using System.Security.AccessControl;
namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        private void Preferences_Loaded()
        {
            // EnsureHandle creates the native window handle even if the window has not been shown
            // yet, so the power registration and hook below have an HWND to attach to.
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);

            IntPtr windowHandle = interopHelper.EnsureHandle();

            // With flags 0 (DEVICE_NOTIFY_WINDOW_HANDLE), Windows delivers console display on/off
            // changes as WM_POWERBROADCAST messages to this window, and the hook added next routes
            // them to HwndHook. Each call to this method registers and hooks again.
            _ScreenStateNotify = NativeMethods.RegisterPowerSettingNotification(windowHandle, ref NativeMethods.GUID_CONSOLE_DISPLAY_STATE, 0);
            _HwndSource = HwndSource.FromHwnd(windowHandle);
            _HwndSource.AddHook(HwndHook);

            // ServiceType 2 or 3 together with ServiceStarted 1 marks a configured, running host.
            // Only then are the wallpaper option and, on Windows Server, the display driver button
            // offered. The same test is repeated further down for the driver buttons.
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    ConfigureNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                    SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                    removeWPCheck.Visibility = System.Windows.Visibility.Visible;
                    removeWPCheckLb.Visibility = System.Windows.Visibility.Visible;
                    if (IsWindowsServer())
                    {
                        InstallDisplayDriver.Visibility = Visibility.Visible;
                        BlankHostScreenBorder.Visibility = Visibility.Visible;
                        BlankHostScreenBorder.Margin = new Thickness(150, 0, 150, 0);

                        // A value of "1" means the display driver is installed, so the button
                        // offers to uninstall it.
                        if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                        {
                            InstallDisplayDriver.Content = ObriTo.Properties.strings.String_Uninstall;
                        }
                    }
                    else
                    {
                        InstallDisplayDriver.Visibility = Visibility.Hidden;
                        BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Hidden;
                    removeWPCheck.Visibility = System.Windows.Visibility.Collapsed;
                    removeWPCheckLb.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                InstallDisplayDriver.Visibility = Visibility.Hidden;
                removeWPCheck.Visibility = System.Windows.Visibility.Collapsed;
                removeWPCheckLb.Visibility = System.Windows.Visibility.Collapsed;
            }


            // Reads above this point use whatever ini instance the window already held; from here
            // on every read and write goes through a fresh instance over RPCSettings.ini.
            ini = new IniFile("RPCSettings.ini");


            try
            {
                // Per-user settings sit in a section named after the logged-in user, and that name
                // is itself read from the DesktopIconClick section.
                if (ini.Read("CoreviewerClassicMenu", ini.Read("Username", "DesktopIconClick")) == "1")
                {
                    // PreferenceLoading is raised before every programmatic IsChecked change so
                    // the handler does not persist it. If the value does not actually change, WPF
                    // raises no Checked or Unchecked event, and the flag stays true until a later
                    // handler or the reset at the end of this method clears it.
                    PreferenceLoading = true;
                    CoreviewerClassicMenu.IsChecked = true;
                }
                else
                {
                    PreferenceLoading = true;
                    CoreviewerClassicMenu.IsChecked = false;
                }
            }
            catch (Exception)
            {}

            // Enable Lan Code Begin

            string regenablelan = string.Empty;

            regenablelan = ini.Read("EnableLan", "Network Settings");

            // A missing value counts as enabled and is written back as "1", so later reads find an
            // explicit setting.
            if (regenablelan == "1" || regenablelan == string.Empty)
            {

                PreferenceLoading = true;
                enableLanCombo.IsChecked = true;
                ini.Write("EnableLan", "1", "Network Settings");
            }
            else if (regenablelan == "0")
            {
                PreferenceLoading = true;
                enableLanCombo.IsChecked = false;
            }

            // Enable Lan Preference Code End

            if (Environment.Is64BitProcess == true)
            {


                // UDP Setting

                string udpenable = string.Empty;
                // The key is inverted: disable_p2p "0" or missing ticks the UDP box, "1" unticks
                // it, and any other value leaves the box as it was. The option exists only for
                // 64-bit processes; otherwise the box and its label are hidden.
                udpenable = ini.Read("disable_p2p", "General Settings");

                if (udpenable == "0" || udpenable == string.Empty)
                {
                    enableUdpCombo.IsChecked = true;
                }
                else if (udpenable == "1")
                {
                    enableUdpCombo.IsChecked = false;
                }
            }
            else
            {
                enableUdpCombo.Visibility = System.Windows.Visibility.Collapsed;
                enableudplabel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // UDP Setting Ends

            // H.265 Setting

            string reghpvid = string.Empty;
            // profile "1" or missing ticks the H.265 box and stores "1"; "0" unticks it; any other
            // value changes nothing.
            reghpvid = ini.Read("profile", "encoder");

            if (reghpvid == "1" || reghpvid == string.Empty)
            {
                PreferenceLoading = true;
                enableh265.IsChecked = true;
                ini.Write("profile", "1", "encoder");
            }
            else if (reghpvid == "0")
            {
                PreferenceLoading = true;
                enableh265.IsChecked = false;
            }

            // H.265 Setting Ends


            try
            {

                // Recording Setting Starts
                bool isRecordingON = false;
                string quotaStored = string.Empty;

                // Both recording keys are read from the per-user section before focus is cleared
                // and the quota box is filled.
                string recOn = ini.Read("RecordingAutomatically", ini.Read("Username", "DesktopIconClick"));
                string recLimit = ini.Read("RecordingLimit", ini.Read("Username", "DesktopIconClick"));
                try
                {
                    // Focus is taken off the quota box before its Text is replaced. A failure here
                    // is only logged, so loading continues.
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(RecordingQuotaTB), null);
                    System.Windows.Input.Keyboard.ClearFocus();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ clearing focus[" + ex.ToString() + "]");
                }
                // An empty or "0" limit is shown and forwarded as "0"; any other string, numeric
                // or not, is passed through unchanged.
                if (String.IsNullOrEmpty(recLimit) || recLimit == "0")
                {
                    RecordingQuotaTB.Text = "0";
                    quotaStored = "0";
                }
                else
                {
                    RecordingQuotaTB.Text = recLimit;
                    quotaStored = recLimit;
                }
                // Only "1" turns recording on and enables the quota box. "0" or empty turns both
                // off, and any other value leaves the controls as they were while isRecordingON
                // stays false.
                if (recOn == "1")
                {
                    chkRecording.IsChecked = true;
                    RecordingQuotaTB.IsEnabled = true;
                    isRecordingON = true;
                }
                else if (recOn == "0" || string.IsNullOrEmpty(recOn))
                {
                    chkRecording.IsChecked = false;
                    RecordingQuotaTB.IsEnabled = false;
                }

                // The codec settings receive the effective state and quota; for example recOn "1"
                // with RecordingLimit "500" sends (true, "500"). Any exception in this block is
                // swallowed, so the rest of the page still loads.
                PerformanceCodecJson.Instance.UpdateJsonSettingPreferenceSettings(isRecordingON, quotaStored);
                // Recording Setting Ends
            }
            catch (Exception)
            {
            }



            // Enable Auto Startup Code Begin

            string regautostartup = string.Empty;
            regautostartup = ini.Read("StartRPCWithWindows", "General Settings");
            // "1" or missing ticks start-with-Windows, "0" unticks it, and any other value leaves
            // the box unchanged.
            if (regautostartup == "1" || "" == regautostartup)
            {
                RemotePCWindowsStarup.IsChecked = true;
            }
            else if (regautostartup == "0")
            {
                RemotePCWindowsStarup.IsChecked = false;
            }


            // MinimizeTray "1" means the tray icon is hidden, so the "show" box is unticked. Every
            // other value ticks it and is normalised to "0" in the file. Outside the RemotePC
            // product "1" is also rewritten, so the key ends up holding "0" or "1".
            string reghidetray = ini.Read("MinimizeTray", "General Settings");
            if ("RemotePC" == App.ProductName)
            {
                if (reghidetray == "1")//Hide tray icon if only 1
                {
                    ShowHidechkBox.IsChecked = false;
                }
                else
                {
                    ShowHidechkBox.IsChecked = true;
                    ini.Write("MinimizeTray", "0", "General Settings");
                }
            }
            else
            {
                if (reghidetray == "1")//Hide tray icon if only 1
                {
                    ShowHidechkBox.IsChecked = false;
                    ini.Write("MinimizeTray", "1", "General Settings");
                }
                else
                {
                    ShowHidechkBox.IsChecked = true;
                    ini.Write("MinimizeTray", "0", "General Settings");
                }
            }
            // The recording folder is read with the Unicode ini reader from HostDesc.ini, under
            // the same per-user section name.
            string userName = ini.Read("Username", "DesktopIconClick");
            IniFileForUnicode ini_hostdesc = new IniFileForUnicode("HostDesc.ini");
            string recfilepath = ini_hostdesc.ReadUnicodeData("RecFilePath", userName);
            if (recfilepath != "")
            {
                SaveRecordingTextBox.Text = recfilepath;
            }
            else
            {
                try
                {
                    // Without a stored path, the default is a RemotePC folder under the user's
                    // Documents (SpecialFolder.Personal), falling back to C:\ if the folder lookup
                    // throws.
                    SaveRecordingTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RemotePC\\";
                }
                catch (Exception)
                {
                    SaveRecordingTextBox.Text = "C:\\";
                }
            }


            // Wallpaper Settings

            if (ini.Read("RemoveWallpaper", "General Settings") == "1")
            {
                // Only an explicit "1" ticks this box; otherwise it keeps its state from the
                // markup. Aero, font smoothing, remember key, prevent sleep, sound and
                // notifications below follow the same rule.
                PreferenceLoading = true;
                removeWPCheck.IsChecked = true;
            }

            // Disable Aero
            if (ini.Read("DisableAero", "General Settings") == "1")
            {
                PreferenceLoading = true;
                aeroCheck.IsChecked = true;
            }

            // Show / Hide RPC Notifications


            if ("RemotePC" == App.ProductName)
            {
                // Show / Hide RPC Notifications
                if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                {
                    // Only "1" ticks the notifications box; any other value, including a missing
                    // key, unticks it. Other products hide the box and SRNB instead.
                    PreferenceLoading = true;
                    ShowRemoteaccessNotificationschkBox.IsChecked = true;
                }
                else
                {
                    PreferenceLoading = true;
                    ShowRemoteaccessNotificationschkBox.IsChecked = false;
                }
            }
            else
            {
                ShowRemoteaccessNotificationschkBox.Visibility = Visibility.Collapsed;
                SRNB.Visibility = Visibility.Collapsed;
            }

            // Inactivity
            string inactivity = ini.Read("Inactivity", "General Settings");
            if (inactivity != "")
            {
                PreferenceLoading = true;
                int value;
                // INA_Slider_Dic maps the stored string to a slider position. TryGetValue leaves
                // value at 0 for an unknown key, and 0 falls back to 30, the same as a missing
                // setting.
                INA_Slider_Dic.TryGetValue(inactivity, out value);
                if (value == 0)
                    value = 30;
                UpdateInactivitySlider(value);
            }
            else
            {
                PreferenceLoading = true;
                // With no stored value, the slider is set to 30 while "1440" is written to the
                // file and the codec JSON inactivity timeout is set to 0.
                UpdateInactivitySlider(30);
                ini.Write("Inactivity", "1440", "General Settings");
                PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(0);
            }

            if (ini.Read("FontSmothing", "General Settings") == "1")
            {
                PreferenceLoading = true;
                checkBoxFont.IsChecked = true;
            }

            if ("RemotePC" == App.ProductName)
            {
                // Only the RemotePC product offers Connect via RDP. "1" or missing ticks it, and
                // "0" unticks it.
                ConnectViaRDP.Visibility = Visibility.Visible;
                // Connect via RDP
                string ConnViaRDP = ini.Read("ConnectViaRDP", "General Settings");
                if (ConnViaRDP == "1" || ConnViaRDP == "")
                {
                    PreferenceLoading = true;
                    ConnectViaRDP.IsChecked = true;
                }
                else if (ConnViaRDP == "0")
                {
                    PreferenceLoading = true;
                    ConnectViaRDP.IsChecked = false;
                }
            }
            else
            {
                ConnectViaRDP.Visibility = Visibility.Collapsed;
                RPCSuiteLog.WriteLogFile("Not showing ConnectViaRDP option, since it's a Viewer ");
            }




            // AllowWindowsLoginVis starts collapsed. It becomes visible only for a configured host
            // whose plan is not "enterprise", and the product check further down can collapse it
            // again.
            AllowWindowsLoginVis = System.Windows.Visibility.Collapsed;
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                string username = ini.Read("Username", "DesktopIconClick");
                // plan_desc is trimmed only for the log line; the comparison is exact, so
                // "enterprise" with other casing or surrounding spaces counts as a different plan.
                string planDescription = ini.Read("plan_desc", username);
                RPCSuiteLog.WriteLogFile("User type for AWL: " + planDescription.Trim().ToString() + "," + username.ToString());
                if (planDescription == "enterprise")
                {
                    AllowWindowsLoginVis = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    AllowWindowsLoginVis = System.Windows.Visibility.Visible;
                    // The AWL flag is stored in the AWL section with the user name as key. A
                    // ticked box enables Windows authentication in the codec JSON only for the
                    // RemotePC product, while the unticked branch disables it for every product.
                    if (ini.Read(username, "AWL") == "1")
                    {
                        PreferenceLoading = true;
                        AllowWindowsLoginCB.IsChecked = true;
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                        }
                    }
                    else
                    {
                        PreferenceLoading = true;
                        AllowWindowsLoginCB.IsChecked = false;
                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                        RPCSuiteLog.WriteLogFile("UpdateJsonSettingEnableWindowsAuthentication case 17: false");
                    }
                }
            }
            else
            {
                AllowWindowsLoginVis = System.Windows.Visibility.Collapsed;
            }
            // Install/Uninstall for Host    

            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                // IsWindows10andAbove is called before the version flags below are consulted; no
                // result is kept here.
                IsWindows10andAbove();
                if (IsWindowsServer())
                {
                    InstallDisplayDriver.Visibility = Visibility.Visible;
                    BlankHostScreenBorder.Visibility = Visibility.Visible;
                    BlankHostScreenBorder.Margin = new Thickness(150, 0, 150, 0);

                    // Both branches hide the label and show the button; only the caption differs,
                    // Uninstall when InstallDisplayDriver is "1" and Install otherwise.
                    if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                    {
                        BlankHostScreenLabel.Visibility = Visibility.Collapsed;

                        InstallDisplayDriver.Visibility = Visibility.Visible;
                        InstallDisplayDriver.Content = ObriTo.Properties.strings.String_Uninstall;
                    }
                    else
                    {
                        BlankHostScreenLabel.Visibility = Visibility.Collapsed;

                        InstallDisplayDriver.Visibility = Visibility.Visible;
                        InstallDisplayDriver.Content = ObriTo.Properties.strings.String_Install;
                    }
                }
                else
                {
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Collapsed;
                }
                if (App.IsWindows7orAbove)
                {
                    // On Windows 7 or later the printer driver button follows the same pattern,
                    // keyed on IsPrinterInstalled. Both margin branches give 150,5,150,0.
                    PrintScreenBorder.Visibility = Visibility.Visible;
                    InstallPrinterDriver.Visibility = Visibility.Visible;

                    // Move down PrintScreen Driver Visibility
                    if (BlankHostScreenBorder.Visibility == Visibility.Collapsed)
                        PrintScreenBorder.Margin = new Thickness(150, 5, 150, 0);
                    else
                        PrintScreenBorder.Margin = new Thickness(150, 5, 150, 0);

                    if (ini.Read("IsPrinterInstalled", "General Settings") == "1")
                    {
                        PrintScreenLabel.Visibility = Visibility.Collapsed;

                        InstallPrinterDriver.Visibility = Visibility.Visible;
                        InstallPrinterDriver.Content = ObriTo.Properties.strings.String_Uninstall;
                    }
                    else
                    {
                        PrintScreenLabel.Visibility = Visibility.Collapsed;

                        InstallPrinterDriver.Visibility = Visibility.Visible;
                        InstallPrinterDriver.Content = ObriTo.Properties.strings.String_Install;
                    }
                }
                else
                {
                    PrintScreenBorder.Visibility = Visibility.Collapsed;
                    InstallPrinterDriver.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // For a host that is unconfigured or not started, the display button is collapsed
                // on Windows 10 or later and the printer button on Windows 7 or later; on older
                // versions they keep what the first block set.
                IsWindows10andAbove();
                if (App.IsWindows10orAbove)
                {
                    BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                    InstallDisplayDriver.Visibility = Visibility.Collapsed;
                }
                if (App.IsWindows7orAbove)
                {
                    PrintScreenBorder.Visibility = Visibility.Collapsed;
                    InstallPrinterDriver.Visibility = Visibility.Collapsed;
                }
            }

            // Hardware acceleration
            if (App.IsWindows7orAbove)
            {

                // Hardware acceleration defaults to ticked: any value other than "0", including a
                // missing key, ticks the box.
                if (ini.Read("HostHW", "Advanced Settings") == "0")   //if it is "0", it's software rendering
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = false;
                }
                else
                {
                    PreferenceLoading = true;
                    HWAcclr.IsChecked = true;
                }
            }

            if (ini.Read("RememberKey", "Advanced Settings") == "1")
            {
                PreferenceLoading = true;
                RemberHostKey.IsChecked = true;
            }

            if (ini.Read("PreventSleep", "General Settings") == "1")
            {
                PreferenceLoading = true;
                Hibernate.IsChecked = true;
            }

            string receiveSound = ini.Read("ReceiveSound", "General Settings");
            if (receiveSound == "1")
            {
                PreferenceLoading = true;
                RemoteSound.IsChecked = true;
            }
            string show_notification = ini.Read("Notify", "General Settings");
            if (show_notification == "1")
            {
                PreferenceLoading = true;
                ShowNotifications.IsChecked = true;
            }

            // Unlike the neighbouring boxes, KeyC is ticked for any value except "0", so a missing
            // key counts as enabled.
            if (ini.Read("KeyC", "General Settings").Trim() != "0")
            {
                PreferenceLoading = true;
                KeyCombination.IsChecked = true;
            }

            string reg_regselectedqualityauto = ini.Read("SelectedQuality", "General Settings");

            // The stored word maps to the combo index: "quality" to 1, "speed" to 2, and anything
            // else (including "auto" or missing) to 0. This matches the order
            // QualityComboBox_SelectionChanged writes back.
            if (reg_regselectedqualityauto.Trim() == "quality")
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 1;
            }
            else if(reg_regselectedqualityauto.Trim() == "speed")
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 2;
            }
            else
            {
                PreferenceLoading = true;
                QualityComboBox.SelectedIndex = 0;
            }

            // WOL
            if (string.IsNullOrEmpty(ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick")).Trim()) && string.IsNullOrEmpty(ini.Read("WOL", ini.Read("Username", "DesktopIconClick")).Trim()))
            {
                // When neither WOLMID nor WOL has a value in the user's section, the button shows
                // String170; otherwise it shows Edit.
                ConfigureForWOL.Content = ObriTo.Properties.strings.String170;
            }
            else
            {
                ConfigureForWOL.Content = ObriTo.Properties.strings.String_Edit;
            }


            #region NoPlanChanges
            /* Viewer Pro but logged in as Host -> only except the below properties */
            if ("RemotePC" != App.ProductName)
            {
                // Products other than RemotePC lose the Wake-on-LAN panel, the sleep option and
                // Windows login, whatever the account role.
                WOLPanel.Visibility = Visibility.Collapsed;
                HibernateLine.Visibility = Visibility.Collapsed;
                Hibernate.Visibility = Visibility.Collapsed;
                AllowWindowsLoginVis = System.Windows.Visibility.Collapsed;
            }

            if (App.IsSubUser || App.IsSubAdmin)
            {
                // Sub users and sub admins never get Wake-on-LAN or the sleep option.
                WOLPanel.Visibility = Visibility.Collapsed;
                HibernateLine.Visibility = Visibility.Collapsed;
                Hibernate.Visibility = Visibility.Collapsed;
                }
                if (App.IsUser || App.IsSuperAdmin)
                {
                // Despite the indentation, only the WOLPanel assignment belongs to the if/else.
                // The two Hibernate lines after it run for every User or SuperAdmin, so those
                // roles also never see the sleep option.
                if ("RemotePC" != App.ProductName)
                    WOLPanel.Visibility = Visibility.Collapsed;
                else
                    WOLPanel.Visibility = Visibility.Visible;
                    HibernateLine.Visibility = Visibility.Collapsed;
                    Hibernate.Visibility = Visibility.Collapsed;
                }
            #endregion
            
            try
            {
                if (App.IsUser || App.IsSuperAdmin)
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        // Users and super admins of the RemotePC product get the taller border
                        // with the computer sleep rows. Other roles get the short border with
                        // those rows hidden. A User or SuperAdmin of another product falls into
                        // neither branch and keeps the current layout.
                        WLBorder.Height = 375;
                        SleepSettingsStack.Visibility = System.Windows.Visibility.Visible;
                        SleepSettingsLine.Visibility = System.Windows.Visibility.Visible;
                        SleepSettingsLine1.Visibility = System.Windows.Visibility.Visible;

                        // The sleep time is passed on as seconds; for example 1800 gives " sleep
                        // after 30 " plus the localized minutes word, and 0 shows " never sleep".
                        PowerSettingsBuffer = GetComputerSleepTime();
                        if (PowerSettingsBuffer != 0)
                            SleepTimerPref.Text = " sleep after " + ConvertSecondsToMinHr(PowerSettingsBuffer);
                        else
                            SleepTimerPref.Text = " never sleep";
                    }
                }
                else
                {
                    SleepSettingsStack.Visibility = System.Windows.Visibility.Collapsed; ;
                    SleepSettingsLine.Visibility = System.Windows.Visibility.Collapsed;
                    SleepSettingsLine1.Visibility = System.Windows.Visibility.Collapsed;
                    WLBorder.Height = 175;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("PL [" + ex.ToString() + "]");
            }
            // Hide RPC if Tray Policy is Hide
            string getStatus = ini.Read("MinimizeTray", "General Settings");

            // The tray value is read again after the earlier normalisation. "1" hides the notify
            // icon through the dispatcher, and the log line is written for any non-empty value.
            if (!string.IsNullOrEmpty(getStatus))
            {
                if (getStatus.ToString().ToLower() == "1")
                {
                    if(notifyIcon != null)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            notifyIcon.Visibility = Visibility.Collapsed;
                        });
                    }else
                    {
                        RPCSuiteLog.WriteLogFile("Notification icon null 1");
                    }
                }
                RPCSuiteLog.WriteLogFile("Hide tray received from policy computer settings");
            }
            // Clears any flag left set by an assignment that raised no event, so the next user
            // click is persisted, then moves keyboard focus to the back button.
            PreferenceLoading = false;
            BackFromPreference.Focus();
        }

        /// <summary>
        /// Formats a duration as whole hours, or as whole minutes when under an hour, followed by
        /// the localized unit word and a trailing space. 0 seconds returns the localized Never.
        /// </summary>
        private string ConvertSecondsToMinHr(double secs)
        {
            string secstr = string.Empty;
            try
            {
                if (secs == 0)
                {
                    return secstr = ObriTo.Properties.strings.Strings_Never;
                }
                TimeSpan time = TimeSpan.FromSeconds(secs);

                // Only hours and minutes reach the format string; the seconds and milliseconds
                // arguments are ignored. For 5400 s the text is "01h:30m", split into "01h" and
                // "30m".
                string[] tempobj1 = (string.Format("{0:D2}h:{1:D2}m", time.Hours, time.Minutes, time.Seconds, time.Milliseconds)).Split(':');
                // With at least one hour the minutes are dropped: "01h" loses its leading zero and
                // gives "1 " plus the hours word. TimeSpan.Hours is the 0–23 hour part, so 90000 s
                // (one day and one hour) also gives 1 hour.
                if (tempobj1[0] != "00h")
                {
                    if ((tempobj1[0].Substring(0, 1)) == "0")
                        secstr = tempobj1[0].Substring(1, 1) + " " + ObriTo.Properties.strings.Strings_Hours + " ";
                    else
                        secstr = tempobj1[0].Substring(0, 2) + " " + ObriTo.Properties.strings.Strings_Hours + " ";
                }
                else
                {
                    // Under an hour, minutes are treated the same way: 300 s gives "05m" and so "5
                    // " plus the minutes word. Any duration below one minute gives "0".
                    if ((tempobj1[1].Substring(0, 1)) == "0")
                    {
                        secstr = tempobj1[1].Substring(1, 1).ToString() + " " + ObriTo.Properties.strings.Strings_Mins + " ";
                    }
                    else
                    {
                        secstr = tempobj1[1].Substring(0, 2).ToString() + " " + ObriTo.Properties.strings.Strings_Mins + " ";
                    }
                }
            }
            catch (Exception)
            {
            }
            // If an exception occurs, whatever was built so far is returned, usually an empty
            // string.
            return secstr;
        }

        // Wallpaper Settings

        private void removeWPCheck_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Changes made while loading are skipped; a real click calls UpdateWallpaperRemoval,
            // the same method for both directions. The flag is cleared either way, so each raise
            // of PreferenceLoading suppresses at most one event.
            if (!PreferenceLoading)
            UpdateWallpaperRemoval();
            PreferenceLoading = false;
        }

        private void removeWPCheck_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            UpdateWallpaperRemoval();
            PreferenceLoading = false;
        }

        // Disable Aero
        private void aeroCheck_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same guard as the wallpaper box; a real click calls UpdateDisableAero for either
            // direction.
            if (!PreferenceLoading)
                UpdateDisableAero();
            PreferenceLoading = false;
        }

        private void aeroCheck_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                UpdateDisableAero();
            PreferenceLoading = false;
        }

        private void checkBoxFont_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Font smoothing uses the same guard and one update method for tick and untick.
            if (!PreferenceLoading)
            {
                UpdateFontSmoothing();
            }
            PreferenceLoading = false;
        }

        private void checkBoxFont_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateFontSmoothing();
            }
            PreferenceLoading = false;
        }


            /* Enable/disable LAN toggle code */
        private void enableLanCombo_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The LAN box persists through UpdateLANEnable only for user clicks, not for the
            // assignment made during loading.
            if (!PreferenceLoading)
            {
                UpdateLANEnable();
            }

            PreferenceLoading = false;
        }

        private void enableLanCombo_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateLANEnable();
            }
            PreferenceLoading = false;
        }

        private void enableUdpCombo_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The UDP box follows the same guard; UpdateUdpEnable handles both directions.
            if (!PreferenceLoading)
            {
                UpdateUdpEnable();
            }

            PreferenceLoading = false;
        }

        private void enableUdpCombo_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateUdpEnable();
            }
            PreferenceLoading = false;
        }

        private void HWAcclr_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hardware acceleration changes go through UpdateHWAcclr once loading is over.
            if (!PreferenceLoading)
            {
                UpdateHWAcclr();
            }
            PreferenceLoading = false;
        }

        private void HWAcclr_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateHWAcclr();
            }
            PreferenceLoading = false;
        }

        private void TB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The toolbar box is not set in Preferences_Loaded, but it still shares the guard, so
            // a pending flag from loading would swallow its first change.
            if (!PreferenceLoading)
            {
                UpdateToolBar();
            }
            PreferenceLoading = false;
        }

        private void TB_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateToolBar();
            }
            PreferenceLoading = false;
        }

        private void SetCursor_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cursor box follows the same guard and calls UpdateSetCursor for either
            // direction.
            if (!PreferenceLoading)
            {
                UpdateSetCursor();
            }
            PreferenceLoading = false;
        }

        private void SetCursor_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateSetCursor();
            }
            PreferenceLoading = false;
        }

        private void RemberHostKey_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The remember-key box persists through UpdateRememberKey for user clicks only.
            if (!PreferenceLoading)
            {
                UpdateRememberKey();
            }
            PreferenceLoading = false;
        }

        private void RemberHostKey_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateRememberKey();
            }
            PreferenceLoading = false;
        }

        private void inactivityTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A text change persists nothing here; it only clears the flag, so a text update
            // during loading uses up a pending PreferenceLoading.
            PreferenceLoading = false;
        }

        private void enableAutoUpdate_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Auto update follows the same guard and calls UpdateAutoUpdate for either direction.
            if (!PreferenceLoading)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        private void enableAutoUpdate_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateAutoUpdate();
            }
            PreferenceLoading = false;
        }

        private void Rememberme_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // There is no PreferenceLoading guard here: every tick writes RememberMe "1" and
            // mirrors it to both the normal and the SSO remember boxes. Setting a box that already
            // holds the value raises no event, so the mirroring cannot loop.
            ini.Write("RememberMe", "1", "General Settings");

            Remember_CheckBox.IsChecked = true;
            SSORemember_CheckBox.IsChecked = true;

            RPCSuiteLog.WriteLogFile("Rememberme_Checked, RM tick");
        }

        private void Rememberme_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // An untick writes "0" and clears both remember boxes the same way.
            ini.Write("RememberMe", "0", "General Settings");

            Remember_CheckBox.IsChecked = false;
            SSORemember_CheckBox.IsChecked = false;
        
            
            RPCSuiteLog.WriteLogFile("Rememberme_Checked, RM untick");

        }

        // Quality selection
        private void QualityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only indices 0–2 are written; no selection (index −1) leaves the stored value
            // unchanged.
            if (!PreferenceLoading)
            {
                if (QualityComboBox.SelectedIndex == 0)
                    ini.Write("SelectedQuality", "auto", "General Settings");
                else if (QualityComboBox.SelectedIndex == 1)
                    ini.Write("SelectedQuality", "quality", "General Settings");
                else if (QualityComboBox.SelectedIndex == 2)
                    ini.Write("SelectedQuality", "speed", "General Settings");
            }
            PreferenceLoading = false;
        }

        // Back from Preferences
        private void BackFromPreference_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Leaving preferences sets the minimum width to the main screen width less 20, saves,
            // refreshes the main view and host list, then shows the configure prompt again if it
            // is flagged visible.
            MainWindow.MinWidth = MainScreen.Width - 20;
            PreferenceSaveClick();
            GeneralRefreshForXaml(false);
            GroupHostListView.Items.Refresh();
            if (IsConfigurePromptGridVisible)
            {
                ShowConfigurePromptGrid();
            }
        }

        private void BackFromPreference_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The cursor override is skipped while the window shows the wait cursor, so a busy
            // indicator is not replaced.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;

            BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn_hover.png", UriKind.Relative));
            // The tooltip defaults to returning to login. When Login is "true", List values 0–3
            // pick which computer list it names, and any other value keeps the login text.
            BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToLogin;

            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("List", "General Settings") == "0")
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToAlwaysON;
                else if (ini.Read("List", "General Settings") == "1")
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToOnlineComputers;
                else if (ini.Read("List", "General Settings") == "2")
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToInSessionComputers;
                else if (ini.Read("List", "General Settings") == "3")
                    BackFromPreference.ToolTip = ObriTo.Properties.strings.String_BackToOfflineComputers;
            }
        }

        private void BackFromPreference_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the arrow cursor (unless waiting) and the normal button image.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            BackFromPreference.Source = new BitmapImage(new Uri("/Resources/back_btn.png", UriKind.Relative));
        }

        // Hibernate
        private void Hibernate_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The sleep box writes PreventSleep directly instead of going through an Update
            // method.
            if (!PreferenceLoading)
                ini.Write("PreventSleep", "0", "General Settings");
            PreferenceLoading = false;
        }

        private void Hibernate_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("PreventSleep", "1", "General Settings");
            PreferenceLoading = false;
        }

        // Lock On Session End
        private void LockOnSessionEnd_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Lock-on-session-end uses the shared guard and one update method for both directions.
            if (!PreferenceLoading)
            {
                UpdateLockOnSessionEnd();
            }
            PreferenceLoading = false;
        }

        private void LockOnSessionEnd_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                UpdateLockOnSessionEnd();
            }
            PreferenceLoading = false;
        }

        // Remote Sound Check/Uncheck
        private void RemoteSound_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Remote sound writes ReceiveSound "1" or "0" directly for user clicks only.
            if (!PreferenceLoading)
                ini.Write("ReceiveSound", "1", "General Settings");
            PreferenceLoading = false;
        }

        private void RemoteSound_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("ReceiveSound", "0", "General Settings");
            PreferenceLoading = false;
        }

        // Show Notifications
        private void ShowNotifications_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Notifications write Notify "1" or "0" directly for user clicks only.
            if (!PreferenceLoading)
                ini.Write("Notify", "1", "General Settings");
            PreferenceLoading = false;
        }

        private void ShowNotifications_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("Notify", "0", "General Settings");
            PreferenceLoading = false;
        }

        // Show KeyCombination
        private void KeyCombination_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // KeyC is written as "1" or "0"; Preferences_Loaded treats every value except "0" as
            // ticked.
            if (!PreferenceLoading)
                ini.Write("KeyC", "1", "General Settings");
            PreferenceLoading = false;
        }

        private void KeyCombination_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!PreferenceLoading)
                ini.Write("KeyC", "0", "General Settings");
            PreferenceLoading = false;
        }

        // WOL
        bool ignoreUncheck = false;
        /// <summary>
        /// Ticking Wake-on-LAN opens the WakeOnLAN dialog only for a configured, running host,
        /// dimming this window to 0.3 opacity while it is modal. A dialog that does not return
        /// true, or an unconfigured host, sets ignoreUncheck so the next Unchecked event leaves the
        /// stored WOLMID alone.
        /// </summary>
        private void WakeOnLan_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    WakeOnLAN wol = new WakeOnLAN();
                    if (wol != null)
                    {
                        wol.Margin = this.Margin;
                        this.Opacity = 0.3;
                        // ShowDialog blocks until the dialog closes; a false result marks the
                        // change as not confirmed.
                        if (!wol.ShowDialog().Value)
                        {
                            ignoreUncheck = true;
                        }
                        this.Opacity = 1;
                    }
                }
                else
                {
                    ignoreUncheck = true;
                    ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ConfigureThisError);
                }
            }
            else
            {
                ignoreUncheck = true;
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ConfigureThisError);
            }
        }

        private void WakeOnLan_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears WOLMID in the RegSettings section only for a real untick. The flag is always
            // reset afterwards, so it suppresses at most one event.
            if (!ignoreUncheck)
            {
                ini.Write("WOLMID", "", "RegSettings");
            }
            ignoreUncheck = false;
        }

        /// <summary>
        /// The hooked source and the power notification handle are kept in fields so they outlive
        /// Preferences_Loaded.
        /// </summary>
        private HwndSource _HwndSource;
        private IntPtr _ScreenStateNotify;
    }
}
