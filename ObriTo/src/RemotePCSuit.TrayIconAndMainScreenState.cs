/*
 * Handles the main window's tray icon, Return-key and mouse input on the login and connect
 * controls, username suggestions, window-state persistence and host-list selection, all inside one
 * partial window class. Most decisions come from string values read through the shared ini object,
 * such as service type, session flags and MinimizeTray, and several handlers write values back
 * that later calls read again. LaunchNotifyIconForTray creates the tray object once, wires its
 * events and picks an icon state, then starts a short STA thread whose work is marshalled back
 * onto the window dispatcher to show or hide the icon. The thin tray wrappers rely on notifyIcon
 * already existing, except HideUpgradeMenu and HideSeparatorMenu, which check for null. One-shot
 * flags such as focusKeydown, focusKeyDownUsername and Intellisense are cleared by the handler
 * they affect, so each suppresses a single event.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Web;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Turns unattended access off from the tray context menu: the auto-close flag is set
        /// first, then DisableUnAttendedAccess(false, true) runs, then the display-driver and
        /// blank-screen panels are collapsed; any exception is logged with an "E @" prefix.
        /// </summary>
        private void ContextMenuDisableNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AutoCloseunattendedDisable = true;
                DisableUnAttendedAccess(false, true);
                InstallDisplayDriver.Visibility = Visibility.Collapsed;
                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            { RPCSuiteLog.WriteLogFile("E @ ContextMenuDisableNow_Click : " + ex.ToString()); }
            // Sits outside the try block, so the arrow cursor is restored even when disabling
            // throws.
            global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Arrow;
        }

        #region Minimize Context Menu
        /// <summary>
        /// Any key clears the connect error text; only Return while the session button is visible
        /// can start a connection.
        /// </summary>
        private void SessionBtn_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;
            ErrorText.Text = "";

            if (e.Key == System.Windows.Input.Key.Return || e.Key == global::System.Windows.Input.Key.Return)
            {
                if (SessionBtn.Visibility == Visibility.Visible)
                {
                    // focusKeydown is a one-shot skip: when it is set, this Return press does not
                    // connect and the flag is cleared, so the next Return press connects normally.
                    if (!focusKeydown)
                    {
                        // Marking the event handled stops the Return press from routing further
                        // once this handler has acted on it.
                        e.Handled = true;
                        // The connect controls are swapped for the "connecting" message before the
                        // connect call, so the button cannot be pressed again while it runs.
                        DisableConnect.Visibility = Visibility.Collapsed;
                        SessionBtn.Visibility = Visibility.Collapsed;
                        ConnectingMsg.Content = ObriTo.Properties.strings.String_ConnectingInProgress;
                        StartConnectStack.Visibility = Visibility.Visible;
                        // Sender and arguments are passed as null, so the click handler is called
                        // here without any event data.
                        instantConnect_Click(null, null);
                        // Resets the cursor once instantConnect_Click has returned.
                        global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Arrow;
                    }
                    else focusKeydown = false;
                }
            }
        }

        /// <summary>
        /// Forwards to the tray object without a null check, so LaunchNotifyIconForTray must have
        /// created notifyIcon first.
        /// </summary>
        public void HideRemotePCTrayBtn()
        {
            notifyIcon.HideOpenRemotePCButton();
        }

        /// <summary>
        /// Same precondition as HideRemotePCTrayBtn: notifyIcon must already exist.
        /// </summary>
        public void ShowRemotePCTrayBtn()
        {
            notifyIcon.ShowOpenRemotePCButton();
        }

        /// <summary>
        /// Calls straight through, so notifyIcon must already exist.
        /// </summary>
        public void ShowUpgradeMenu()
        {
            notifyIcon.ShowUpgradeMenu();
        }

        /// <summary>
        /// Does nothing when the tray object has not been created yet, so it can run before
        /// LaunchNotifyIconForTray.
        /// </summary>
        public void HideUpgradeMenu()
        {
            if (notifyIcon != null)
                notifyIcon.HideUpgradeMenu();
        }

        /// <summary>
        /// Null-conditional call plus a catch: a missing tray object is skipped and any exception
        /// from the tray object is only logged.
        /// </summary>
        public void HideSeparatorMenu()
        {
            try
            {
                notifyIcon?.HideSeparator();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in HideSeprator:" + ex.ToString());
            }
        }

        /// <summary>
        /// Creates or refreshes the tray icon and sets its state from the INI file. The rpcsuite
        /// argument is only passed on when the service is running; the other branch always passes
        /// this window.
        /// </summary>
        public void LaunchNotifyIconForTray(RemotePCSuit rpcsuite = null)
        {
            #region Rpc Tray State decisions - New
            // The service-running branch picks the tray mode from session flags; the other branch
            // picks it from ViewerLoggedIn.
            if (IsRPCServiceRunning())
            {
                // The tray object is built only once; later calls just show the open button again.
                if (notifyIcon == null)
                {
                    // Mode 2 only when InSession is "1" and InstantInSession is not "1"; for
                    // example InSession=1 with InstantInSession=1 gives mode 1, as does any
                    // InSession other than "1".
                    if (ini.Read("InSession", "General Settings") == "1" && ini.Read("InstantInSession", "General Settings") != "1")
                        notifyIcon = new NotifyIcon(2, rpcsuite);
                    else
                        notifyIcon = new NotifyIcon(1, rpcsuite);
                    // The six event handlers are attached only when the object is created, so
                    // calling this method again never subscribes them twice.
                    notifyIcon.openEvent += new EventHandler(OpenRemotePCFromTray);
                    notifyIcon.enableDisableRPCEvent += new EventHandler(EnableDisableRPCFromTray);
                    notifyIcon.PreferenceRPCEvent += new EventHandler(PreferenceFromTray);
                    notifyIcon.SendErrorRPCEvent += new EventHandler(FeedbackFromTray);
                    notifyIcon.closeEvent += new EventHandler(CloseApplication);
                    notifyIcon.UpdateEvent += new EventHandler(UpgradeRemotePC);
                }
                else
                    notifyIcon.ShowOpenRemotePCButton();

                // The Add Computers item appears only for a "Free User" plan whose LAccountType()
                // is "1" and whose allowed host count is above 1; an allowed count of exactly 1
                // still hides it.
                if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                {
                    if (App.nAllowedHostCount > 1)
                    {
                        notifyIcon.ShowAddComputers();
                    }
                    else
                    {
                        notifyIcon.HideAddComputers();
                    }
                }
                else
                {
                    notifyIcon.HideAddComputers();
                }
            }
            #endregion
            else
            #region Old Rpc Tray State decisions
            {
                // Mode 0 when ViewerLoggedIn is true, otherwise mode 3.
                if (notifyIcon == null)
                {
                    if (ViewerLoggedIn)
                        notifyIcon = new NotifyIcon(0, this);
                    else
                        notifyIcon = new NotifyIcon(3, this);
                    notifyIcon.openEvent += new EventHandler(OpenRemotePCFromTray);
                    notifyIcon.enableDisableRPCEvent += new EventHandler(EnableDisableRPCFromTray);
                    notifyIcon.PreferenceRPCEvent += new EventHandler(PreferenceFromTray);
                    notifyIcon.SendErrorRPCEvent += new EventHandler(FeedbackFromTray);
                    notifyIcon.closeEvent += new EventHandler(CloseApplication);
                    notifyIcon.UpdateEvent += new EventHandler(UpgradeRemotePC);
                }
                else
                    notifyIcon.ShowOpenRemotePCButton();
            }
            #endregion

            // The STA worker only marshals ShowHideNotifyIcon back onto the dispatcher; this
            // method does not wait for it, so the icon show/hide can land after the
            // UpdateNotifyIcon calls below have run.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(ShowHideNotifyIcon));
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();

            try
            {
                // Only service types "2" and "3", after trimming, can yield the online or
                // in-session icon; any other value, including empty, falls to the offline branch.
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    // With the service started, the icon is 2 when InSession is "1" and 1
                    // otherwise.
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        if (ini.Read("InSession", "General Settings") == "1")
                        {
                            notifyIcon.UpdateNotifyIcon(2);
                            RPCSuiteLog.WriteLogFile("LNFT - 1 : Updated insession tray ");
                        }
                        else
                        {
                            notifyIcon.UpdateNotifyIcon(1);
                            RPCSuiteLog.WriteLogFile("LNFT - 2 : Updated online tray ");
                        }
                    }
                    else //If Host is Offline
                    {
                        // The offline icon is 4 when the desktop-icon login flag is exactly
                        // "true", otherwise 0.
                        if (ini.Read("Login", "DesktopIconClick") == "true")     // state of the deskop icon click
                            notifyIcon.UpdateNotifyIcon(4);
                        else
                            notifyIcon.UpdateNotifyIcon(0);
                        RPCSuiteLog.WriteLogFile("LNFT - 2 : Updated offline tray ");
                    }
                }
                else
                {
                    // Same offline choice as the started-but-offline case above, so both offline
                    // routes give the same icon.
                    if (ini.Read("Login", "DesktopIconClick") == "true")     // state of the deskop icon click
                        notifyIcon.UpdateNotifyIcon(4);
                    else
                        notifyIcon.UpdateNotifyIcon(0);
                    RPCSuiteLog.WriteLogFile("LNFT - 2 : Updated offline tray ");
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged and not rethrown; the show/hide thread has already been
                // started by this point.
                RPCSuiteLog.WriteLogFile("Ex : LNFT  : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs on the STA worker started by LaunchNotifyIconForTray. The whole body is passed to
        /// Dispatcher.Invoke, so the worker blocks until the UI thread has run it.
        /// </summary>
        private void ShowHideNotifyIcon()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Only the two product names checked here change tray visibility; for any
                    // other App.ProductName the icon is left as is and only the open button is
                    // hidden.
                    if ("RemotePC" == App.ProductName)
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")     // state of the deskop icon click
                        {
                            // In every branch the result depends only on MinimizeTray: "1" hides
                            // the icon, any other value shows it and writes "0" back, so a missing
                            // or empty key ends up stored as "0".
                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                ini.Write("MinimizeTray", "1", "General Settings");
                                ini.Write("MinimizeTray", "1", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                ini.Write("MinimizeTray", "0", "General Settings");
                                ini.Write("MinimizeTray", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray");
                            }
                        }
                        else
                        {
                            string username = ini.Read("Username", "DesktopIconClick");
                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                ini.Write("MinimizeTray", "1", "General Settings");
                                ini.Write("MinimizeTray", "1", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 7");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                ini.Write("MinimizeTray", "0", "General Settings");
                                ini.Write("MinimizeTray", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 7");
                            }
                        }
                    }
                    else if ("RPCViewer" == App.ProductName)
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")     // state of the deskop icon click
                        {
                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                ini.Write("MinimizeTray", "1", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 3");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                ini.Write("MinimizeTray", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 3");
                            }
                        }
                        else
                        {
                            if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                notifyIcon.HideNotifyIcon();
                                ini.Write("MinimizeTray", "1", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray 2");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                ini.Write("MinimizeTray", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray 2");
                            }
                        }
                    }

                    #region tray changes
                    // Runs after the show/hide choice for every product name.
                    HideRemotePCTrayBtn();
                    #endregion
                }));
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the dispatched lambda are passed back through Invoke
                // and logged here on the worker thread.
                RPCSuiteLog.WriteLogFile("Exception @ StartProcess while doing tray show manupulation [" + ex.ToString() + "]");
            }
        }

        #endregion

        /// <summary>
        /// Return submits the login unless focusKeyDownUsername is set. In that case this
        /// keystroke, whatever key it is, only clears the flag.
        /// </summary>
        private void password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!focusKeyDownUsername)
            {
                if (e.Key == System.Windows.Input.Key.Return || e.Key == global::System.Windows.Input.Key.Return)
                {
                    e.Handled = true;
                    // LoginButton_Click is called with null sender and arguments.
                    LoginButton_Click(null, null);
                }
            }
            else
                focusKeyDownUsername = false;
        }

        /// <summary>
        /// Suggestions are computed while bAccountSwitch still holds its old value; the flag is
        /// cleared afterwards, so an account switch affects only the first text change after it.
        /// </summary>
        private void username_TextChanged(object sender, TextChangedEventArgs e)
        {
            IntellisenseForUsername();
            bAccountSwitch = false;
        }

        /// <summary>
        /// Fills and shows the username suggestion popup from StoredUsernameCompleteList, based on
        /// either the normal or the SSO username box. Errors are logged and the popup stays as it
        /// was.
        /// </summary>
        private void IntellisenseForUsername()
        {
            try
            {
                LoginErrorText.Visibility = Visibility.Collapsed;
                // The search list is emptied and the popup refreshed on every call, so stale
                // matches are gone before new ones are added.
                StoredUsernameSearchList.Clear();
                UsernameIntellisense.Items.Refresh();

                // bSSOLogin picks which text box is read; both branches share the same lists and
                // the same popup.
                if (!this.bSSOLogin)
                {
                    // Writing the trimmed text back to a WPF TextBox raises TextChanged when the
                    // value differs, so input with leading or trailing spaces re-enters this
                    // method through username_TextChanged.
                    if (!string.IsNullOrEmpty(this.username.Text)) this.username.Text = this.username.Text.Trim();

                    // Empty input shows the full stored list, and only while a login grid is
                    // visible.
                    if (this.username.Text.Trim() == String.Empty)
                    {
                        if (StoredUsernameCompleteList.Count < 1)
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                        else
                        {
                            if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                            {
                                this.UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                                // The first entry is preselected only when the popup was hidden,
                                // so a selection the user moved to survives repeated calls.
                                if (UsernameIntellisense.Visibility != Visibility.Visible) UsernameIntellisense.SelectedIndex = 0;
                                UsernameIntellisense.Visibility = Visibility.Visible;
                                UsernameIntellisense.Items.Refresh();
                            }
                            else
                                this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        foreach (string sUsername in StoredUsernameCompleteList)
                        {
                            // Prefix match with string.StartsWith(string), which is case- and
                            // culture-sensitive: typing "ab" matches "abc@x" but not "Abc@x".
                            if (sUsername.StartsWith(this.username.Text.Trim())) StoredUsernameSearchList.Add(sUsername);
                        }

                        // Right after an account switch, exactly one match collapses the popup
                        // instead of showing a single entry; with no match it is collapsed in any
                        // case.
                        if (bAccountSwitch && StoredUsernameSearchList.Count == 1)
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                        else if (StoredUsernameSearchList.Count < 1)
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                        else
                        {
                            // Matches are shown only while the login or SSO grid is visible;
                            // otherwise the popup is collapsed even when there are matches.
                            if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                            {
                                this.UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                                UsernameIntellisense.Items.Refresh();
                                this.UsernameIntellisense.Visibility = Visibility.Visible;
                            }
                            else
                                this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    // Same trimming step as the normal username box, applied to the SSO field.
                    if (!string.IsNullOrEmpty(this.ssousername.Text)) this.ssousername.Text = this.ssousername.Text.Trim();

                    if (this.ssousername.Text.Trim() == String.Empty)
                    {
                        if (StoredUsernameCompleteList.Count < 1)
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                        else
                        {
                            if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                            {
                                this.UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
                                // Same rule as the normal branch: preselect the first entry only
                                // when the popup was hidden.
                                if (UsernameIntellisense.Visibility != Visibility.Visible) UsernameIntellisense.SelectedIndex = 0;
                                UsernameIntellisense.Items.Refresh();
                                UsernameIntellisense.Visibility = Visibility.Visible;
                            }
                            else
                                this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        foreach (string sUsername in StoredUsernameCompleteList)
                        {
                            if (sUsername.StartsWith(this.ssousername.Text.Trim())) StoredUsernameSearchList.Add(sUsername);
                        }

                        if (bAccountSwitch && StoredUsernameSearchList.Count == 1)
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                        else if (StoredUsernameSearchList.Count < 1)
                            UsernameIntellisense.Visibility = Visibility.Collapsed;
                        else
                        {
                            if (LoginGrid.IsVisible || SSOLoginGrid.IsVisible)
                            {
                                // In the SSO branch the filtered list also preselects the first
                                // entry when the popup was hidden; the normal branch does this
                                // only for the full list.
                                this.UsernameIntellisense.ItemsSource = StoredUsernameSearchList;
                                if (UsernameIntellisense.Visibility != Visibility.Visible) UsernameIntellisense.SelectedIndex = 0;
                                UsernameIntellisense.Items.Refresh();
                                this.UsernameIntellisense.Visibility = Visibility.Visible;
                            }
                            else
                                this.UsernameIntellisense.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IntellisenseForUsername [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Any change to the password hides a visible login error.
        /// </summary>
        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (LoginErrorText.Visibility != Visibility.Collapsed)
            {
                LoginErrorText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides the per-host key error for the row that received focus. A non-FrameworkElement
        /// source throws, and the exception is caught and logged below.
        /// </summary>
        private void HostKeyBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Type castored
                GroupListDataModel heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                // Null when the focused element's DataContext is not a host row; then only the
                // shared error text is handled.
                if (heldItem != null)
                {
                    heldItem.ShowErrorHostKey = Visibility.Collapsed;
                }
                // The shared ErrorText is cleared only while the session button is visible.
                if (SessionBtn.Visibility == Visibility.Visible)
                {
                    ErrorText.Visibility = Visibility.Collapsed;
                    ErrorText.Text = string.Empty;
                    ErrorText.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception in HostKeyBox_GotFocus: " + ex.ToString());
            }
        }

        /// <summary>
        /// The Label gets the enter color and the mouse a hand cursor; both are skipped while the
        /// window's own Cursor is Wait, so a busy cursor is not replaced.
        /// </summary>
        private void ForgotPasswordButton_MouseEnter(object sender, MouseEventArgs e)
        {
            Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#005d9b");
            if (this.Cursor != global::System.Windows.Input.Cursors.Wait)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Hand;
                (sender as Label).Foreground = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Restores the leave color and the arrow cursor under the same Wait-cursor condition as
        /// the enter handler.
        /// </summary>
        private void ForgotPasswordButton_MouseLeave(object sender, MouseEventArgs e)
        {
            Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#0071bc");
            if (this.Cursor != global::System.Windows.Input.Cursors.Wait)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Arrow;
                (sender as Label).Foreground = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Same hover behaviour as the Label version, for the TextBlock used by the localized link.
        /// </summary>
        private void ForgotPasswordButtonLocalized_MouseEnter(object sender, MouseEventArgs e)
        {
            Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#005d9b");
            if (this.Cursor != global::System.Windows.Input.Cursors.Wait)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Hand;
                (sender as TextBlock).Foreground = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Leave counterpart for the TextBlock link, with the same Wait-cursor condition.
        /// </summary>
        private void ForgotPasswordButtonLocalized_MouseLeave(object sender, MouseEventArgs e)
        {
            Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#0071bc");
            if (this.Cursor != global::System.Windows.Input.Cursors.Wait)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Arrow;
                (sender as TextBlock).Foreground = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Menu-row hover highlight: enter sets LightBlue and leave sets Transparent. The sender is
        /// cast with as Label, so the handler is meant only for Label elements.
        /// </summary>
        private void logoutStripMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void logoutStripMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Same LightBlue hover highlight, for a Label sender.
        /// </summary>
        private void ConnectUser_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void ConnectUser_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Same LightBlue hover highlight, for a Label sender.
        /// </summary>
        private void SendErrorReport_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void SendErrorReport_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Same LightBlue hover highlight, for a Label sender.
        /// </summary>
        private void AboutRemotePC_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void AboutRemotePC_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Same LightBlue hover highlight, for a Label sender.
        /// </summary>
        private void OnlineHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightBlue;
        }

        private void OnlineHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// Keeps the window width across minimize and restore: the width is remembered in
        /// windowActualWidth and in the INI "MainScreen" key on minimize, and reapplied or capped
        /// on restore.
        /// </summary>
        private void MainScreen_StateChanged_Old(object sender, EventArgs e)
        {
            try
            {
                WindowState minmizeStatus = this.WindowState;
                if (minmizeStatus == WindowState.Minimized)
                {
                    windowActualWidth = this.Width;
                }
                if (minmizeStatus == System.Windows.WindowState.Normal)
                {
                    // Posted with BeginInvoke, so it runs after this handler returns, while the
                    // width assignment just below runs at once.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Application.Current.MainWindow.SizeToContent = SizeToContent.Width;
                        Application.Current.MainWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        Application.Current.MainWindow.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    }), System.Windows.Threading.DispatcherPriority.Send);
                    if (this.ActualWidth != windowActualWidth)
                    {
                        this.Width = windowActualWidth;
                    }
                }
                // Queued at Background priority for every state change, so the layout pass comes
                // after the Send-priority work above.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Application.Current.MainWindow.UpdateLayout();
                }), System.Windows.Threading.DispatcherPriority.Background);

                if (minmizeStatus == System.Windows.WindowState.Normal)
                {
                    var widthValue = Convert.ToDouble(ini.Read("MainScreen", "Window Dimension"));
                    // Only shrinks: with 900 saved and an actual width of 1100 the window is set
                    // to 900; a saved 0 means nothing was recorded and is skipped.
                    if (widthValue != 0 && MainScreen.ActualWidth > widthValue)
                    {
                        Application.Current.MainWindow = this;
                        Refresh(this);
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Application.Current.MainWindow.Width = widthValue;
                            Application.Current.MainWindow.UpdateLayout();
                        }), System.Windows.Threading.DispatcherPriority.Send);
                        Refresh(this);
                        RPCSuiteLog.WriteLogFile("Width MainScreen: " + MainScreen.Width);
                    }
                    // Reset to "0" after restoring, so a later restore without a new minimize does
                    // not reuse the old width.
                    ini.Write("MainScreen", "0", "Window Dimension");
                }
                else
                {
                    ini.Write("MainScreen", MainScreen.ActualWidth.ToString(), "Window Dimension");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ MainScreen_StateChanged " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the minimized flag and the width in the INI file. On restore, both keys go back
        /// to "0"; any state other than Normal writes the current width.
        /// </summary>
        private void MainScreen_StateChanged(object sender, EventArgs e)
        {
            try
            {
                WindowState minmizeStatus = this.WindowState;
                // Written only for Minimized; Maximized leaves WindowMinimizedState unchanged but
                // still takes the else branch below.
                if (minmizeStatus == WindowState.Minimized)
                    ini.Write("WindowMinimizedState", "1", "General Settings");
                if (minmizeStatus == System.Windows.WindowState.Normal)
                {
                    // Posted at Send priority with BeginInvoke, so it runs after this handler, not
                    // inline.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Application.Current.MainWindow.SizeToContent = SizeToContent.Width;
                        Application.Current.MainWindow.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        Application.Current.MainWindow.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    }), System.Windows.Threading.DispatcherPriority.Send);

                    // Here the saved width is only compared and logged; the window width itself is
                    // not changed.
                    var widthValue = Convert.ToDouble(ini.Read("MainScreen", "Window Dimension"));
                    if (widthValue != 0 && MainScreen.ActualWidth > widthValue)
                    {
                        Application.Current.MainWindow = this;
                        RPCSuiteLog.WriteLogFile("Width MainScreen: " + MainScreen.Width);
                    }
                    // Both keys are cleared together on restore, so the next start sees neither a
                    // pending width nor a minimized state.
                    ini.Write("MainScreen", "0", "Window Dimension");
                    ini.Write("WindowMinimizedState", "0", "General Settings");
                }
                else
                {
                    // The layout update is only queued; ActualWidth is read and saved below before
                    // that pass runs.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Application.Current.MainWindow.UpdateLayout();
                    }), System.Windows.Threading.DispatcherPriority.Send);

                    ini.Write("MainScreen", MainScreen.ActualWidth.ToString(), "Window Dimension");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ MainScreen_StateChanged " + ex.Message);
            }
        }

        /// <summary>
        /// Hand cursor on hover, unless the window is showing the Wait cursor.
        /// </summary>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != global::System.Windows.Input.Cursors.Wait)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// Arrow cursor on leave, under the same Wait-cursor condition.
        /// </summary>
        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != global::System.Windows.Input.Cursors.Wait)
            {
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the account login page in the browser. The catch opens the same page, so the page
        /// opens whether or not reading the settings fails.
        /// </summary>
        private void UpgradeAccountBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Values come from a separate RPCSettings.ini, while the username key comes from
                // the shared ini object.
                IniFile settings = new IniFile("RPCSettings.ini");
                string vAuthToken = settings.Read("ViewerAT", "AT");
                string hostname = ini.Read("Username", "DesktopIconClick");
                string vAuthWS = settings.Read(hostname.Trim(), "AT");

                string postData = "";

                postData += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(vAuthToken) + "&" +
                               HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(vAuthWS) + "&" +
                               HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("upgrade");

                Process.Start("https://www.vendor.example/rpcnew/login?from=upg");
            }
            catch (Exception)
            {
                Process.Start("https://www.vendor.example/rpcnew/login?from=upg");
            }
        }

        /// <summary>
        /// Return in a host key box connects to the host bound to that row, or shows the suspension
        /// message when the row is blocked.
        /// </summary>
        private void HostKeyBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == global::System.Windows.Input.Key.Return ||
                e.Key == global::System.Windows.Input.Key.Return)
            {
                // Suppress the error sound
                e.Handled = true;

                // Type castored
                GroupListDataModel heldItem = null;
                heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                if (heldItem != null)
                {
                    // Any BlockMessage other than "1", including null, goes on to connect.
                    if (heldItem.BlockMessage != "1")
                        ConnectFunction(heldItem);
                    else
                    {
                        // A blocked row gets a height of 36, its error line shown and the
                        // suspension text set, and no connection is made.
                        heldItem.GridHeight = 36;
                        heldItem.ShowErrorHostKey = Visibility.Visible;
                        heldItem.ErrorHostKey = ObriTo.Properties.strings.String_YourAccountHasBeenSuspendedMessage;
                    }
                }
                else
                {
                    // Reached when the key event comes from an element whose DataContext is not a
                    // host row.
                    RPCSuiteLog.WriteLogFile("Selected HostItem null / empty");
                }
            }
        }

        /// <summary>
        /// A click on the window background closes the context menu, both balloons and the
        /// suggestion popups; marking the event handled stops it from routing further.
        /// </summary>
        private void MainScreen_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                this.ContextMenu = null;
                if (BalloonUp != null)
                {
                    BalloonUp.Hide();
                    // Each balloon's visibility flag is reset together with hiding it, so the flag
                    // always matches what is on screen.
                    balloonVisFlagHelp1 = false;
                }

                if (BalloonDown != null)
                {
                    BalloonDown.Hide();
                    balloonVisFlagHelp2 = false;
                }
                // Intellisense is a one-shot skip: when set, this click leaves the popups open and
                // clears the flag, so the next click closes them.
                if (!Intellisense)
                {
                    if (this.SessionIDIntellisense.Visibility == Visibility.Visible) SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    if (this.UsernameIntellisense.Visibility == Visibility.Visible) UsernameIntellisense.Visibility = Visibility.Collapsed;
                }
                else Intellisense = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ MainScreen_MouseDown "
                    + ex.Message);
            }
        }

        /// <summary>
        /// Focus arriving anywhere in the window does the same balloon and popup cleanup as a mouse
        /// click, but leaves the context menu and the event's Handled state alone.
        /// </summary>
        private void MainScreen_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (BalloonUp != null)
            {
                BalloonUp.Hide();
                balloonVisFlagHelp1 = false;
            }

            if (BalloonDown != null)
            {
                BalloonDown.Hide();
                balloonVisFlagHelp2 = false;
            }
            if (!Intellisense)
            {
                if (this.SessionIDIntellisense.Visibility == Visibility.Visible) SessionIDIntellisense.Visibility = Visibility.Collapsed;
                if (this.UsernameIntellisense.Visibility == Visibility.Visible) UsernameIntellisense.Visibility = Visibility.Collapsed;
            }
            else Intellisense = false;
        }

        /// <summary>
        /// Losing focus hides only the balloons; the popups and the Intellisense flag are left
        /// untouched.
        /// </summary>
        private void MainScreen_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (BalloonUp != null)
            {
                BalloonUp.Hide();
                balloonVisFlagHelp1 = false;
            }

            if (BalloonDown != null)
            {
                BalloonDown.Hide();
                balloonVisFlagHelp2 = false;
            }
        }

        /// <summary>
        /// Left click in the host list: closes the username popup, then either clears all row
        /// selection or selects the clicked row. Every exception is swallowed.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                CollapseUserIntellisense();

                // Only the exact value "false" stops here; any other value, including empty,
                // continues to selection handling.
                if (ini.Read("Login", "DesktopIconClick") == "false")
                    return;

                // Type castored
                GroupListDataModel heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                // A click outside a host row clears the arrow, key button, rename grid and
                // selection on every child of every group and forgets lastHeldItem.
                if (heldItem == null)
                {
                    try
                    {
                        this.Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                        {
                            x.Children.ToList().ForEach(y =>
                            {
                                HideHostGridItems(y);
                                y.ContextMenuArrowButton = Visibility.Collapsed;
                                y.ShowKeyButton = Visibility.Collapsed;
                                y.RenameGrid = Visibility.Collapsed;
                                y.IsItemSelected = false;
                            });
                        });
                        e.Handled = true;
                        lastHeldItem = null;
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
                // Reached only when the click hit a host row, or when clearing the rows above
                // threw.
                GridLeftSelect(heldItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies a left click to row selection. For App.IsUser it is always a single selection;
        /// otherwise a click can only remove a row from a multi-selection.
        /// </summary>
        private void GridLeftSelect(GroupListDataModel heldItem)
        {
            try
            {
                if (App.IsUser)
                {
                    // All rows are unselected first, so exactly the clicked row ends up selected.
                    UnSelectAllHostGridItems();
                    SelectGridHostItem(heldItem);
                }
                else
                {
                    int selectedCount = 0;
                    // The count comes from ClonedObsColGrpHostListData and the IsSelected property
                    // of each child.
                    ClonedObsColGrpHostListData.ForEach(x =>
                    {
                        x.Children.Where(y => y.IsSelected).ToList().ForEach(z => selectedCount++);
                    });
                    // With more than one row selected, clicking a selected row deselects it (3
                    // selected becomes 2), and clicking an unselected row does nothing.
                    if (selectedCount > 1)
                    {
                        if (heldItem.IsSelected)
                        {
                            heldItem.IsItemSelected = false;
                            // ToList copies the matching entries first, so removing them from
                            // SelectedNodes does not change the sequence being walked; every entry
                            // with that MachineID is removed.
                            SelectedNodes.Where(x => x.MachineID == heldItem.MachineID).ToList().ForEach(x => SelectedNodes.Remove(x));
                        }
                    }
                    else
                    {
                        // With zero or one row selected, the clicked row is selected through
                        // SelectGridHostItem.
                        SelectGridHostItem(heldItem);
                    }
                }
                try
                {
                    // A full garbage collection is requested after every selection change; any
                    // exception from it is ignored.
                    System.GC.Collect();
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {

            }
        }
    }
}
