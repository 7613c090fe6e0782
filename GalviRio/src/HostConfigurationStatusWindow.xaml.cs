/*
 * A small status window that sits in the bottom-right corner of the screen's work area. It shows
 * the signed-in user's initial, the host description and whether remote access is configured, and
 * offers menus for an error report, an about dialog and logout. A single shared window is kept in
 * a static field: GetInstance creates it lazily, SetInstance replaces it, and closing the window
 * or logging out sets it back to null. Logout asks for confirmation, disables the host and sends
 * the main UI back to a login or single sign-on screen. It then clears stored account settings,
 * refreshes the tray and closes this window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for HostConfigurationStatusWindow.xaml
    /// </summary>
    public partial class HostConfigurationStatusWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the shared window on first use under a lock. The outer check tests only for null,
        /// so any non-null instance is returned as is. Because Window_Closed and LogoutApplication
        /// reset the field, the next call after a close builds a fresh window.
        /// </summary>
        public static HostConfigurationStatusWindow GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObjectForMainUI)
                    {
                        if (instance == null || !instance.IsLoaded)
                        {
                            instance = new HostConfigurationStatusWindow();
                        }
                    }
                }
                return instance;
            }
        }
        private static object _lockObjectForMainUI = new object();
        private static HostConfigurationStatusWindow instance = null;
        /// <summary>
        /// Replaces the shared window without taking the lock. Passing null makes the next
        /// GetInstance call create a new window.
        /// </summary>
        public static void SetInstance(HostConfigurationStatusWindow window)
        {
            instance = window;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public HostConfigurationStatusWindow()
        {
            InitializeComponent();
            // The Write calls below pass key, value and section in that order, so this reads key
            // "Username" from section "DesktopIconClick".
            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
            if (!string.IsNullOrEmpty(username))
            {
                // For example, "alice" shows "A" and the full name appears as the tooltip. An
                // empty or missing name leaves the badge at its XAML defaults.
                txtUserNameFirstLetterDisplay.Text = username.Substring(0, 1).ToUpper();
                txtUserNameFirstLetterDisplay.ToolTip = username;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This is read on every Loaded event, so a new window always shows the current stored
            // description.
            txtHostDescription.Text = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings");
            DisplayAtRightCornerBottom(); //Display at right corner bottom
        }

        private void DisplayAtRightCornerBottom()
        {
            try
            {
                // With a 1920x1040 work area and a 300x200 window, Left becomes 1620 and Top
                // becomes 840.
                Left = SystemParameters.WorkArea.Width - Width;
                Top = SystemParameters.WorkArea.Height - Height;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ DisplayAtRightCornerBottom : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns true only when every step up to closing the window is reached. It returns false
        /// if the user cancels or if an exception escapes an earlier step.
        /// </summary>
        private bool LogoutApplication()
        {
            bool loggedOut = false;
            try
            {
                string messageToDisplay = string.Empty;
                string userName = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                Log.WriteLogFile("Logout initiated");
                bool logoutConfirmationMessage = CommonMethods.GetInstance.ShowLogOutMessageBoxDialogWindow(strings.String_LoggingOutFromYourAccountWillDisableAlwaysOnRemoteAccessOnThisMachineMessage);
                // The host is disabled only after the user confirms. Cancelling returns false
                // before any setting is touched.
                if (logoutConfirmationMessage)
                    RemotePCMainUI.GetInstance.DisableHost(DeactivateHostSystem.LogoutApplication);
                else
                {
                    Log.WriteLogFile("Logout operation cancelled");
                    return loggedOut;
                }
                string isSSOUser = ConfigurationIniFile.GetInstance.Read("IsSSOuser", userName);
                // A missing or "false" flag leads to the regular login screen, and any other value
                // leads to the single sign-on screen.
                if (string.IsNullOrEmpty(isSSOUser) || isSSOUser == "false")
                {
                    if (!string.IsNullOrEmpty(messageToDisplay))
                    {
                        // The data list carries a name followed by its value.
                        List<string> datastrings = new List<string>() { "Message", messageToDisplay };
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, datastrings, true);
                    }
                    else RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.UserLogin, null, true);
                }
                else
                {
                    if (!string.IsNullOrEmpty(messageToDisplay))
                    {
                        List<string> datastrings = new List<string>() { "Message", messageToDisplay };
                        RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SingleSignON, datastrings, true);
                    }
                    else RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SingleSignON, null, true);
                }
                // The flag is cleared only after it has been used to pick the screen above. It is
                // stored in a section named after the user.
                ConfigurationIniFile.GetInstance.Write("IsSSOuser", string.Empty, userName);
                // These writes have their own try block, so a failed write is logged and the
                // logout still goes on.
                try
                {
                    ConfigurationIniFile.GetInstance.Write("AccountStatus", string.Empty, "General Settings");
                    ConfigurationIniFile.GetInstance.Write("Login", "false", "DesktopIconClick");
                    ConfigurationIniFile.GetInstance.Write("RememberKey", "0", "Advanced Settings");
                    ConfigurationIniFile.GetInstance.Write("SaveWinCred", "0", "Advanced Settings");
                    ConfigurationIniFile.GetInstance.Write("update_group_details", string.Empty, userName);
                    ConfigurationIniFile.GetInstance.Write("ConnectButtonClickTime", string.Empty, userName);
                    ConfigurationIniFile.GetInstance.Write("ViewerAT", string.Empty, "AT");
                    ConfigurationIniFile.GetInstance.Write("ShortcutConnectioneventReady", "0", "General Settings");
                    Log.WriteLogFile("Regular Host status window -> Cleared the user details");
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("Exception while deleting ini entires [" + e.ToString() + "]");
                }

                try
                {
                    // The tray and banner updates run on the application's UI thread. If there is
                    // no current application or dispatcher, they are skipped. Any exception is
                    // swallowed so the remaining logout steps still run.
                    System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                    {
                        RemotePCMainUI.GetInstance.UpdateSystemTrayOptionsAndStatus();
                        RemotePCMainUI.GetInstance.ReleaseUpperBannerUserControlObject();
                        RemotePCMainUI.GetInstance.ucUpperGrid.txtSearch.Clear(); //Clear search text on logout
                    });
                }
                catch (Exception)
                {
                }
                RemotePCMainUI.GetInstance.CloseVideoChatWindowIfOpened();
                RemotePCMainUI.GetInstance.OpenMainUI(false);
                loggedOut = true;
                // Closing the window also raises Window_Closed, which clears the same field.
                Close(); //Close this window on logout
                instance = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ LogoutApplication : " + ex.ToString());
            }
            return loggedOut;
        }
        /// <summary>
        /// Refreshes the status text from the main UI's configured state. Only one of the online
        /// and offline icons is visible at a time.
        /// </summary>
        public void UpdateStatusWindow()
        {
            try
            {
                if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                {
                    tbStatusMsg.Text = GalviRio.Properties.strings.Stings_RemoteAccessConfigured;
                    imgWindowsOnlineMachineIcon.Visibility = Visibility.Visible;
                    imgWindowsOfflineMachineIcon.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tbStatusMsg.Text = GalviRio.Properties.strings.Sting_RemoteAccessNotConfigured;
                    imgWindowsOnlineMachineIcon.Visibility = Visibility.Collapsed;
                    imgWindowsOfflineMachineIcon.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E@DisplayStatusWindow : " + ex.ToString());
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Click event handler for Send Error Report Menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuSendErrorReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The error report control is loaded first, so it is already in place when the
                // main UI opens.
                RemotePCMainUI.GetInstance.DisplayUserControl(UserControlTypes.SendErrorReport, null, true); //DisplaySendErrorReport
                RemotePCMainUI.GetInstance.OpenMainUI(true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuSendErrorReport_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Click event handler for About RemotePC Menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuAboutRemotePC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonMethods.GetInstance.ShowAboutRemotePCDialogWindow();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuAboutRemotePC_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Click event handler for Log Out Menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuLogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The result is ignored here. LogoutApplication logs its own failures, so this
                // catch only sees errors thrown outside its try block.
                LogoutApplication();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ menuLogOut_Click : " + ex.ToString());
            }
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // WPF's DragMove throws when the left mouse button is not pressed, and that case
                // is swallowed here.
                DragMove();
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // A closed WPF window cannot be shown again. Clearing the field lets GetInstance
                // build a new window the next time it is asked.
                instance = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
