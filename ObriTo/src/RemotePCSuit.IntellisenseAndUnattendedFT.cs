/*
 * Handles keyboard and mouse input for the username and session-ID suggestion lists, and the click
 * that starts an unattended file transfer to a listed machine. Key presses in the username box
 * move through the suggestions, accept one, delete a stored username and rewrite the stored XML,
 * or start a login. The mouse enter and leave handlers set MouseEnterForUsername and
 * MouseEnterForSessionID, and the key handler reads MouseEnterForUsername to decide whether arrow
 * keys move the selection. The file-transfer click checks the network, the account status and the
 * free-trial value from the ini file, and then the machine's Flag12 JSON. When DeepIntegration
 * allows it, the click tries ConnectPerformanceViewerFT first and falls back to ClassicFTLaunch;
 * accounts that fail the checks get an UpgradeBox instead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Event which will be fired when pressing keys into the username textbox.
        /// </summary>
        /// <param name="sender">Username textbox</param>
        /// <param name="e">Key event which the user trigger at the textbox.</param>
        private void username_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Marking Space as handled keeps it from reaching the textbox, so a space can
                // never be typed into the username.
                if (e.Key == Key.Space)
                {
                    e.Handled = true;
                }
                // Escape hides the list but does not return, so the key still goes through the
                // checks below.
                if (e.Key == Key.Escape)
                {
                    CollapseUserIntellisense();
                }
                #region Username delete option key

                // Delete always returns after this block, so it never reaches the Return or arrow
                // handling. It removes an entry only when the list is visible, has items and has a
                // selection.
                if (e.Key == Key.Delete)
                {
                    if (UsernameIntellisense.HasItems && UsernameIntellisense.Visibility == Visibility.Visible && UsernameIntellisense.SelectedIndex != -1)
                    {
                        // The complete list is changed by value and the search list by the list
                        // box's SelectedIndex. The two stay in step only while the list box shows
                        // the search list in the same order.
                        StoredUsernameCompleteList.Remove(UsernameIntellisense.SelectedItem.ToString());
                        StoredUsernameSearchList.RemoveAt(UsernameIntellisense.SelectedIndex);
                        // Refresh makes the list box redraw from the list that was just changed.
                        UsernameIntellisense.Items.Refresh();
                        try
                        {
                            var curDir = AppDomain.CurrentDomain.BaseDirectory;

                            // The file name is appended straight onto App.dataPath, so that path
                            // must end with a directory separator.
                            curDir = App.dataPath;

                            // Create an XML-Document and the root (parent) element
                            XElement SessionIDRoot = new XElement("Data",
                                                    new XElement("SessionIDs",
                                                        StoredSessionIDCompleteList.Select(emp => new XElement("sessionID", emp))));

                            //add the userNames and store to the child element
                            SessionIDRoot.Add(new XElement("Usernames",
                                StoredUsernameCompleteList.Select(emp => new XElement("Username", emp))));
                            // The whole file is rewritten as Data, holding SessionIDs/sessionID
                            // and Usernames/Username, so session IDs are saved again along with
                            // the shortened username list. Any save error is swallowed by the
                            // empty catch.
                            SessionIDRoot.Save(curDir + "StoredValues.xml");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return;
                }
                #endregion Username delete option key

                #region Return key for username intellisense

                //taking in if condition availability of sso login
                if (e.Key == Key.Return && UsernameIntellisense.HasItems && UsernameIntellisense.SelectedValue != null)
                {
                    // Return with a selected suggestion copies it into the username box, sets
                    // focusKeyDownUsername and moves focus to the password box.
                    username.Text = UsernameIntellisense.SelectedValue.ToString();
                    focusKeyDownUsername = true;
                    password.Focus();

                    ///fill stored username in ssousername text box
                    if (bSSOLogin)
                    {
                        // In SSO mode the same value also goes to ssousername. SSOButton is made
                        // focusable before Focus is called, because WPF will not focus an element
                        // that is not focusable.
                        ssousername.Text = UsernameIntellisense.SelectedValue.ToString();
                        SSOButton.Focusable = true;
                        SSOButton.Focus();
                    }

                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                }

                #endregion Return key for username intellisense

                #region Arrow keys down and up for username intellisense

                else if (!MouseEnterForUsername)
                {
                    // This branch runs for any other key only while the pointer is off the list,
                    // because entering the list clears its selection. Up with nothing selected
                    // only shows the list, and only if the search list has entries. At index 0 the
                    // selection stays at 0; otherwise it moves up one, for example from 3 to 2.
                    if (e.Key == Key.Up)
                    {
                        if (UsernameIntellisense.SelectedItem == null)
                        {
                            if (StoredUsernameSearchList.Count > 0)
                                UsernameIntellisense.Visibility = Visibility.Visible;
                        }
                        else if (UsernameIntellisense.SelectedIndex == 0)
                        {
                            UsernameIntellisense.SelectedIndex = 0;
                        }
                        else
                        {
                            UsernameIntellisense.SelectedIndex -= 1;
                        }

                        // ContainerFromItem returns null when nothing is selected or the row has
                        // no generated container, hence the check before scrolling.
                        var item = UsernameIntellisense.ItemContainerGenerator.ContainerFromItem(UsernameIntellisense.SelectedItem) as ListBoxItem;
                        if (item != null) item.BringIntoView();
                    }
                    else if (e.Key == Key.Down)
                    {
                        // Down with nothing selected selects the first row. At the last index
                        // (Count - 1) it stays put, so with 5 entries index 4 stays 4; otherwise
                        // it moves down one.
                        if (UsernameIntellisense.SelectedItem == null)
                        {
                            UsernameIntellisense.SelectedIndex = 0;
                            if (StoredUsernameSearchList.Count > 0)
                                UsernameIntellisense.Visibility = Visibility.Visible;
                        }
                        else if (UsernameIntellisense.SelectedIndex == StoredUsernameSearchList.Count - 1)
                        {
                            UsernameIntellisense.SelectedIndex = StoredUsernameSearchList.Count - 1;
                        }
                        else
                        {
                            UsernameIntellisense.SelectedIndex += 1;
                        }

                        var item = UsernameIntellisense.ItemContainerGenerator.ContainerFromItem(UsernameIntellisense.SelectedItem) as ListBoxItem;
                        if (item != null) item.BringIntoView();
                    }

                    //check for sso login and then show the intellisense
                    if (bSSOLogin)
                    {
                        // The list is rebuilt only when the box being used, ssousername in SSO
                        // mode or username otherwise, is blank after trimming.
                        if (string.IsNullOrEmpty(ssousername.Text.Trim()))
                        {
                            IntellisenseForUsername();
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(username.Text.Trim()))
                        {
                            IntellisenseForUsername();
                        }
                    }
                }

                #endregion Arrow keys down and up for username intellisense

                else
                {
                    // This branch is reached only while the pointer is over the list. Return there
                    // starts a login, but only if the list is collapsed.
                    if (UsernameIntellisense.Visibility == Visibility.Collapsed && e.Key == Key.Return)
                    {
                        if (e.Key == Key.Return)
                        {
                            e.Handled = true;
                            // LoginButton_Click receives a null sender and null event args here.
                            LoginButton_Click(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception in the handler is logged and not rethrown, so a failure never
                // leaves the key event unfinished.
                RPCSuiteLog.WriteLogFile("Exception @ username_PreviewKeyDown [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Event which will be triggered when mouse cursor enters intellisense box which holds the last input sessionids.
        /// </summary>
        /// <param name="sender">Intellisense box.</param>
        /// <param name="e">Mouse event which occurs</param>
        private void SessionIDIntellisense_MouseEnter(object sender, MouseEventArgs e)
        {
            // Clearing the selection stops a highlighted row from being taken by Return. The flag
            // switches the key handler away from arrow navigation. The hand cursor is set for the
            // whole application through OverrideCursor until MouseLeave puts the arrow back.
            SessionIDIntellisense.SelectedIndex = -1;
            MouseEnterForSessionID = true;
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void UsernameIntellisense_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Same as the session-ID handler, but without the cursor change.
                UsernameIntellisense.SelectedIndex = -1;
                MouseEnterForUsername = true;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_MouseEnter [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Event which will be triggered when mouse cursor leaves from intellisense box which holds the last input sessionids.
        /// </summary>
        /// <param name="sender">Intellisense box.</param>
        /// <param name="e">Mouse event which occurs</param>
        private void SessionIDIntellisense_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resetting the flag lets arrow keys move the session-ID selection again.
            MouseEnterForSessionID = false;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void UsernameIntellisense_MouseLeave(object sender, MouseEventArgs e)
        {
            // Resetting the flag lets the username key handler use arrow keys again.
            MouseEnterForUsername = false;
        }

        /// <summary>
        /// Event which will triggered when user select a sessionid from the intellisense box.
        /// </summary>
        /// <param name="sender">Intellisense box.</param>
        /// <param name="e">Mouse down event.</param>
        private void SessionIDIntellisense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The flag is set on every click, even when no row is selected.
                mouseclickdownSessionID = true;
                if (SessionIDIntellisense.SelectedItem != null)
                {
                    // The chosen ID fills the box, and the list and error text are hidden before
                    // focus moves to HostKeyForInstant.
                    SessionIdBox.Text = SessionIDIntellisense.SelectedItem.ToString();
                    SessionIDIntellisense.Visibility = Visibility.Collapsed;
                    ErrorText.Visibility = Visibility.Collapsed;
                    HostKeyForInstant.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SessionIDIntellisense_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        private void UsernameIntellisense_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Preview event, so it runs before the list box handles the click itself.
                mouseclickdownUsername = true;
                if (UsernameIntellisense.SelectedItem != null)
                {
                    username.Text = UsernameIntellisense.SelectedItem.ToString();
                    // Unlike the Return path, which fills ssousername only in SSO mode, a click
                    // copies the value to both boxes every time.
                    ssousername.Text = username.Text;
                    UsernameIntellisense.Visibility = Visibility.Collapsed;
                    password.Focus();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UsernameIntellisense_PreviewMouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Connect to performance viewer for Desktop Unattended FT
        /// </summary>
        /// <param name="CodecHeldItem"></param>
        /// <returns></returns>
        public bool ConnectPerformanceViewerFT(GroupListDataModel CodecHeldItem, string shortcuthandle = "")
        {
            try
            {
                // The performance path returns true only after a request goes over the pipe; every
                // other path returns false, so the caller can fall back to the classic launch.
                if (!App.IsPerformancePipeConnectionSuccess)
                {
                    RPCSuiteLog.WriteLogFile("Performance Pipe Connection is Failed so return False @ ConnectPerformanceViewerFT, " + CodecHeldItem.MachineName);
                    return false;
                }
                if (CodecHeldItem != null)
                {
                    // All three must hold: RemotedataStatus "1" or "2", iHostVersion at least
                    // 7665, and MachineOS converting to 1. A non-numeric MachineOS makes
                    // Convert.ToInt32 throw, which ends in the catch and returns false.
                    if ((CodecHeldItem.RemotedataStatus == "1" || CodecHeldItem.RemotedataStatus == "2") && CodecHeldItem.iHostVersion >= 7665 && Convert.ToInt32(CodecHeldItem.MachineOS) == 1)
                    {
                        // The viewer process must already be running, and its pipe must also
                        // report as connected.
                        if (Process.GetProcessesByName("RPCPerfViewer").Length > 0)
                        {
                            if (pipeClient.IsPerfPipeConnected()) 
                            {
                                // A blank MachineID falls through to the final return false
                                // without a log line.
                                if (!string.IsNullOrWhiteSpace(CodecHeldItem.MachineID)) 
                                {
                                    RPCSuiteLog.WriteLogFile("Codec Performance FT start before: " + CodecHeldItem.MachineName);
                                    // The request carries the machine ID, this window's handle and
                                    // the optional shortcut handle. The item is then marked as the
                                    // last one sent to the performance viewer.
                                    pipeClient.ConnectToFTU(CodecHeldItem.MachineID, this.applicationHandle, shortcuthandle);
                                    CodecHeldItem.IsLastClickedPerfFT = true;
                                    RPCSuiteLog.WriteLogFile("Codec Performance FT started: " + CodecHeldItem.MachineName);
                                    return true;
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("No Launch of Performance FT as Pipe is not Connected: " + CodecHeldItem.MachineName);
                            }
                        }
                        else
                        {
                            // The log records whether the viewer executable exists under the
                            // install path, to tell a missing install from a process that is not
                            // running.
                            RPCSuiteLog.WriteLogFile($"No Launch of Performance FT as RPCPerfViewer.exe not running: {CodecHeldItem.MachineName}, and Performance File Path: {File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe")}");
                        }

                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("No Launch of Performance FT as RemotedataStatus: " + CodecHeldItem.RemotedataStatus + " and Version : " + CodecHeldItem.iHostVersion + " , " + CodecHeldItem.MachineName);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ConnectPerformanceViewer - Performance Connect [" + ex.ToString() + "] " + CodecHeldItem.MachineName);
                return false;
            }

            return false;
        }
        /// <summary>
        /// Desktop unattended file transfer starts here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnAttendedFT_Click(object sender, RoutedEventArgs e)
        {
            // Without a network the click does nothing and shows no message.
            if (!IsNetWorkAvailable())  //Network check
            {
                return;
            }
            string accountstatus = string.Empty;
            accountstatus = ini.Read("AccountStatus", "General Settings");
            string freetrial = string.Empty;
            // The free-trial value is read from a section whose name is the Username value stored
            // under DesktopIconClick.
            freetrial = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // Only a status other than "S" continues; "S" goes straight to the UpgradeBox branch
            // below.
            if (accountstatus != "S" || string.IsNullOrEmpty(accountstatus))
            {
                // A free-trial value of "0" shows the UpgradeBox; any other value, including
                // empty, goes on to the transfer.
                if (freetrial != "0")
                {
                    // The machine comes from the DataContext of the element that was clicked. A
                    // missing element throws into the outer catch, skipping the performance path.
                    var frameworkElement = e.OriginalSource as FrameworkElement;
                    GroupListDataModel CodecHeldItem = null;
                    //Free trial v2 here to block sessions
                    try
                    {
                        CodecHeldItem = frameworkElement.DataContext as GroupListDataModel;
                        try
                        {
                            if (!string.IsNullOrEmpty(CodecHeldItem.Flag12))
                            {
                                // Flag12 is JSON, and an ft value of "2" blocks file transfer for
                                // this machine. A modal notice is shown with the main window
                                // dimmed to 0.3 opacity until it closes.
                                Flag12Root flag12Root = JsonConvert.DeserializeObject<Flag12Root>(CodecHeldItem.Flag12);
                                if (flag12Root != null && flag12Root.ft == "2")
                                {
                                    RPCSuiteLog.WriteLogFile("FT disable for this remote machine [" + CodecHeldItem.MachineName.ToString() + "]");
                                    RemoteAccessControlWindow rtc = new RemoteAccessControlWindow();
                                    rtc.Owner = this;
                                    rtc.Topmost = true;
                                    rtc.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    this.Opacity = 0.3;
                                    rtc.ShowDialog();
                                    this.Opacity = 1;
                                    return;
                                }
                            }
                            else
                            {
                                // With no Flag12, an empty value is written for six deployment and
                                // transfer keys, each passed the machine ID.
                                ini.Write("bhs_deploy_insession", "", CodecHeldItem.MachineID);
                                ini.Write("bhs_deployment", "", CodecHeldItem.MachineID);
                                ini.Write("rs_deployment", "", CodecHeldItem.MachineID);
                                ini.Write("file_transfer", "", CodecHeldItem.MachineID);
                                ini.Write("ls_deployment", "", CodecHeldItem.MachineID);
                                ini.Write("bri_deployment", "", CodecHeldItem.MachineID);
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ SNC Fiag12 parsing [" + ex.ToString() + "][" + CodecHeldItem.Flag12 + "]");
                        }
                        // DeepIntegration "1" or "2" tries the performance viewer first. A true
                        // result ends the click; false or an exception here falls through to the
                        // classic launch.
                        if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                        {
                            if (ConnectPerformanceViewerFT(CodecHeldItem))
                            {
                                return;
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_Click - Performance [" + ex2.ToString() + "]");
                    }
                    try
                    {
                        // CodecHeldItem stays null when the clicked element's DataContext is not a
                        // GroupListDataModel; then only a log line is written.
                        if (CodecHeldItem != null)
                        {
                            ClassicFTLaunch(CodecHeldItem);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Held Item is Null @ UnAttendedFT_Click - ClassicFTLaunch");
                        }
                    }
                    catch (Exception ex3)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_Click - ClassicFTLaunch [" + ex3.ToString() + "]");
                    }
                }
                else
                {
                    try
                    {
                        // bPopupOpned prevents a second UpgradeBox from opening over one already
                        // shown. The main window is dimmed while the modal box is open.
                        this.Cursor = Cursors.Arrow;
                        if (!bPopupOpned)
                        {
                            UpgradeBox UnAttendedAccessBox = new UpgradeBox(this);
                            UnAttendedAccessBox.Owner = this;
                            UnAttendedAccessBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            //No Admin
                            this.Opacity = 0.3;
                            UnAttendedAccessBox.ShowDialog();
                            UnAttendedAccessBox.Opacity = 1;
                            this.Opacity = 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_Click - while showing UpgradeBox [" + ex.ToString() + "]");
                    }
                }
            }
            else
            {
                try
                {
                    // Same UpgradeBox flow as the free-trial branch, reached here when
                    // AccountStatus is "S".
                    this.Cursor = Cursors.Arrow;
                    if (!bPopupOpned)
                    {
                        UpgradeBox UnAttendedAccessBox = new UpgradeBox(this);
                        UnAttendedAccessBox.Owner = this;
                        UnAttendedAccessBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        //No Admin
                        this.Opacity = 0.3;
                        UnAttendedAccessBox.ShowDialog();
                        UnAttendedAccessBox.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ UnAttendedFT_Click - while showing UpgradeBox [" + ex.ToString() + "]");
                }
            }
        }
    }
}
