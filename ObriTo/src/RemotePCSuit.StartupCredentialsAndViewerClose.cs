/*
 * Holds the main window's handlers for the meeting link, notification and tray toggles, host-key
 * checks, the recording folder, instant-session cancel, startup shortcuts, saved credentials and
 * closing connected viewers. Most handlers save their choice as key/value pairs in INI sections
 * through the shared ini field or a new IniFile, and some also mirror it into a JSON settings
 * object. Work done in other processes is triggered by setting named kernel events in the Global\
 * namespace, which are visible across sessions. Where the other side needs data, such as which
 * machine to disconnect or the end-session message, that data is written to the INI file first.
 * Cursor changes use Mouse.OverrideCursor, which applies to the whole application, so each
 * MouseEnter that sets the hand cursor has a MouseLeave that puts the arrow back.
 */
#region NameSpaces

using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using Control = System.Windows.Controls.Control;
using Panel = System.Windows.Controls.Panel;
using TextBox = System.Windows.Controls.TextBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Cursors = System.Windows.Input.Cursors;
using WebSocketClient;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using System.Diagnostics.Eventing;

#endregion NameSpaces

namespace ObriTo
{
    /// <summary>
    /// This class represents the WPF Window and handles window actions for the main window.
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the web meeting page in the default browser. When the "Login" key in section
        /// "DesktopIconClick" is "true" and that user's "2FAEnable" value is exactly "NO", it opens
        /// an auto-login address instead, built from the stored token and topic. A logged-in user
        /// with any other 2FA value, including an empty one, gets no page at all. Any exception
        /// falls back to the plain meeting page.
        /// </summary>
        private void MeetingButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A second IniFile over RPCSettings.ini supplies the token values from section
                // "AT". The login flag, the username and the 2FA flag come from the shared ini
                // field instead.
                var iniFile = new IniFile("RPCSettings.ini");
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    string acctokenvalue = iniFile.Read("ViewerAT", "AT");
                    string username = ini.Read("Username", "DesktopIconClick");
                    // The topic is stored under a key equal to the trimmed username, in section
                    // "AT".
                    string topicvalue = iniFile.Read(username.Trim(), "AT");

                    if (ini.Read("2FAEnable", username.Trim()) == "NO")
                    {
                        string data = "";
                        // Each name and each value is URL-encoded, so the query reads
                        // token=…&topic=…&op=login, and an '&' or '=' inside the token is escaped
                        // and cannot split the query.
                        data += HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(acctokenvalue) + "&" + HttpUtility.UrlEncode("topic") + "=" + HttpUtility.UrlEncode(topicvalue) + "&" + HttpUtility.UrlEncode("op") + "=" + HttpUtility.UrlEncode("login");
                        // Process.Start with a URL passes it to the shell, which opens it in the
                        // default browser.
                        System.Diagnostics.Process.Start(
                                "https://www.vendor-portal.example/rpcnew/auto?" + data);
                    }
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.vendor-portal.example/meeting.htm");
                }
            }
            catch (Exception ex)
            {
                // The same fallback page is opened after logging, so a failed read still leaves
                // the user on the meeting page.
                RPCSuiteLog.WriteLogFile("Exception While click on Meeting button: " + ex.ToString());
                System.Diagnostics.Process.Start("https://www.vendor-portal.example/meeting.htm");
            }
        }

        #region Ballon PopUp

        /*All mouse (left) handlers handlers are expanded here.
         * Checkbox wiith unchecked and checked events related
         * to system settings.
         */

        #region Start Remote access notifications on PC check box Unchecked and Checked

        /* Focus is made on starting the viewer or host by clicking remote access notification on PC chekbox
         * Once we click on the show remote access notifications on PC checkbox Unchecked and Checked Enevts will be fired
         * Based on check and un-check the action will be taken
         */
        private void ShowRemoteaccessNotificationschkBox_Checked(object sender, RoutedEventArgs e)
        {
            // PreferenceLoading skips the save while the checkbox is being set from stored
            // settings, so loading does not write back. The flag is cleared right after, so only
            // the first Checked or Unchecked event after it is set is skipped.
            if (!PreferenceLoading)
            {
                ini.Write("ShowRPCNotifications", "1", "General Settings");
                // For one product name the flag is also mirrored into the JSON settings through
                // CodecJson.
                if (App.ProductName == "CalvaBex")
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                }

            }
            PreferenceLoading = false;
            try
            {
                // Only during a regular session or an instant session (either value "1") is the
                // popup shown. Otherwise the setting is only saved.
                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                {
                    if (BallonPopUp != null)
                    {
                        // Puts the popup into toast mode: the whiteboard and its ink canvas are
                        // hidden and the toast grid is shown before Show is called.
                        BallonPopUp.Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                        BallonPopUp.Whiteboard.Visibility = Visibility.Hidden;
                        BallonPopUp.MainToastPopupGrid.Visibility = Visibility.Visible;
                        BallonPopUp.WBoardGrid.Visibility = Visibility.Hidden;
                        BallonPopUp.Show();
                        if (notifyIcon != null)
                        {
                            // While the toast popup is visible, the tray's in-session menu items
                            // are hidden. The Unchecked handler reverses this.
                            notifyIcon.HideInsessionMenuItems();
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("BallonPopup instance is null, So creating instance");

                        // With no popup instance here, the machine-wide named event
                        // Global\RPCSessionStart is set. With AutoReset, one waiting thread is
                        // released and the event resets itself. The handle is not kept after Set.
                        EventWaitHandle InsessionStart = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\RPCSessionStart");
                        InsessionStart.Set();
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ShowRemoteaccessNotificationschkBox [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: it saves "0", clears the toast-shown flag, and during a
        /// session hides the popup and whiteboard and restores the tray's in-session items.
        /// Exceptions in the session part are swallowed without logging.
        /// </summary>
        private void ShowRemoteaccessNotificationschkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!PreferenceLoading)
            {
                ini.Write("ShowRPCNotifications", "0", "General Settings");
                if (App.ProductName == "CalvaBex")
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                }
            }
            PreferenceLoading = false;

            // Cleared on every uncheck, even outside a session and even while preferences are
            // loading.
            ToastPopUpAlreadyDisplayed = false;

            try
            {
                if (ini.Read("InSession", "General Settings") == "1" || ini.Read("InstantInSession", "General Settings") == "1")
                {
                    if (BallonPopUp != null)
                    {
                        BallonPopUp.Hide();

                        // The whiteboard is hidden only when the popup has one, and Hide is called
                        // again after that.
                        if (BallonPopUp.Whiteboard != null)
                        {
                            BallonPopUp.Whiteboard.InkCanvas.Visibility = Visibility.Collapsed;
                            BallonPopUp.Whiteboard.Visibility = Visibility.Hidden;
                            BallonPopUp.Hide();
                        }

                        if (notifyIcon != null)
                        {
                            // ViewerType "6" in section "ConnectedMachine" selects the Linux set
                            // of tray menu items. Any other value, including empty, selects the
                            // default set.
                            if (string.Compare(ini.Read("ViewerType", "ConnectedMachine"), "6") == 0)
                            {
                                notifyIcon.ShowInsessionMenuItemsForLinux();
                            }
                            else
                            {
                                notifyIcon.ShowInsessionMenuItems();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// The hand cursor is applied only when the window is not showing the wait cursor, so a
        /// busy indicator is not replaced by hovering.
        /// </summary>
        private void ShowRemoteaccessNotificationschkBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }
        private void ShowRemoteaccessNotificationschkBox_MouseLeave(object sender, MouseEventArgs e)
        {
            // The same wait-cursor check applies on leave, so the override is only reset when the
            // window is not busy.
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion Start Remote access notifications on PC check box Unchecked and Checked

        #endregion Ballon PopUp

        #region Instant Connect

        private void fbContactNo_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Returns true for top-row digit keys D0–D9 and keypad keys NumPad0–NumPad9, relying on
        /// each run being contiguous in the Key enum. For example, Key.NumPad5 fails the first
        /// range but lies inside the second, so it returns true. Key.A lies between the two runs,
        /// is below NumPad0, and returns false.
        /// </summary>
        private bool IsNumberKey(System.Windows.Input.Key inKey)
        {
            if (inKey >= System.Windows.Input.Key.D0 && inKey <= System.Windows.Input.Key.D9)
                return true;
            else
            {
                if (inKey < System.Windows.Input.Key.NumPad0 || inKey > System.Windows.Input.Key.NumPad9)
                    return false;
                else
                    return true;
            }
        }



        /// <summary>
        /// True for Delete, Backspace (Key.Back) and Tab: keys that edit or move focus rather than
        /// type a character.
        /// </summary>
        private bool IsDelOrBackspaceOrTabKey(System.Windows.Input.Key inKey)
        {
            return inKey == System.Windows.Input.Key.Delete || inKey == System.Windows.Input.Key.Back || inKey == System.Windows.Input.Key.Tab;
        }
        #region Show and Hide notify system traychkBox Checked And UnChecked



        /// <summary>
        /// Saves MinimizeTray "0" and shows the tray icon. Nothing is saved when notifyIcon is
        /// null, so the setting changes only when an icon exists.
        /// </summary>
        private void ShowHidechkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (notifyIcon != null)
            {
                ini.Write("MinimizeTray", "0", "General Settings");
                notifyIcon.ShowNotifyIcon();

            }
        }

        /// <summary>
        /// Saves MinimizeTray "1" and hides the tray icon, again only when notifyIcon exists.
        /// </summary>
        private void ShowHidechkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (notifyIcon != null)
            {
                ini.Write("MinimizeTray", "1", "General Settings");
                notifyIcon.HideNotifyIcon();
                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray checked");

            }
        }

        private void ShowHidechkBox_MouseEnter(object sender, MouseEventArgs e)
        {

        }
        private void ShowHidechkBox_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        #endregion Show and Hide notify system traychkBox Checked And UnChecked

        #region Host key  password and confirm password handlers

        /// <summary>
        /// Checks the host key on every change. A leading or trailing space, or more than 25
        /// characters after trimming, shows a message, refocuses the field and returns early. Early
        /// return leaves CRAErrorText2 as it was. For example, "abc " fails the first test, a
        /// 26-character key fails the second, and an empty key passes and clears both error texts.
        /// </summary>
        private void hostHostKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            CRAErrorText.Text = "";
            if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                hostHostKey.Focus();
                CRAErrorText.Text = Properties.strings.String_EnterNewCompName;
                CRAErrorText.Visibility = Visibility.Visible;
                return;
            }
            if (hostHostKey.Password.Trim().Length > 25)
            {
                hostHostKey.Focus();
                CRAErrorText.Text = Properties.strings.String_Key4to15Char;
                CRAErrorText.Visibility = Visibility.Visible;
                return;
            }
            CRAErrorText.Text = string.Empty;
            CRAErrorText2.Text = string.Empty;
            CRAErrorText2.Visibility = Visibility.Hidden;


        }

        /// <summary>
        /// The same rules applied to the confirm field. Neither handler compares the two fields
        /// with each other.
        /// </summary>
        private void hostHostKeyConfirm_PasswordChanged(object sender, RoutedEventArgs e)
        {
            CRAErrorText.Text = "";

            if (hostHostKeyConfirm.Password.StartsWith(" ") || hostHostKeyConfirm.Password.EndsWith(" "))
            {
                hostHostKeyConfirm.Focus();
                CRAErrorText.Text = Properties.strings.String_EnterNewCompName;
                CRAErrorText.Visibility = Visibility.Visible;
                return;
            }
            if (hostHostKeyConfirm.Password.Trim().Length > 25)
            {
                hostHostKeyConfirm.Focus();
                CRAErrorText.Text = Properties.strings.String_Key4to15Char;
                CRAErrorText.Visibility = Visibility.Visible;
                return;
            }
            CRAErrorText.Text = string.Empty;
            CRAErrorText2.Text = string.Empty;
            CRAErrorText2.Visibility = Visibility.Hidden;

        }

        #endregion Host key  password and confirm password handlers

        #region Number validations

        /// <summary>
        /// Marks the text input as handled, which cancels it, when it contains any character other
        /// than 0–9. For example, "7" is accepted, while "7a" or "-" is rejected.
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }


        #endregion Number validations



        #region SaveRecordingFilesBrowse button clicked

        private void SaveRecordingFilesBrowse_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// Lets the user pick a folder for session recordings, decides the final path with
        /// fallbacks, then saves it in two INI keys and in the JSON settings.
        /// </summary>
        private void SaveRecordingFilesBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The username comes from RPCSettings.ini. The recording path lives in HostDesc.ini,
            // is read and written through the Unicode INI class, and sits in a section named after
            // that username.
            IniFile iniFileName = new IniFile("RPCSettings.ini");
            IniFileForUnicode iniFile = new IniFileForUnicode("HostDesc.ini");
            string username = iniFileName.Read("Username", "DesktopIconClick");

            try
            {
                FolderBrowserDialogEx saveRecordFile = new FolderBrowserDialogEx();
                saveRecordFile.Description = "Select target location for the session recordings";
                saveRecordFile.ShowNewFolderButton = true;
                saveRecordFile.ShowEditBox = true;
                saveRecordFile.ShowBothFilesAndFolders = true;
                saveRecordFile.ShowFullPathInEditBox = true;
                saveRecordFile.RootFolder = System.Environment.SpecialFolder.MyComputer;
                try
                {
                    bool notfound = true;
                    // A background thread polls for a top-level window titled "Browse For Folder"
                    // until one exists, then sets its caption. The captured notfound local stops
                    // the loop. The thread starts before ShowDialog, so it is already running when
                    // the dialog opens.
                    new Thread(() =>
                    {
                        while (notfound)
                        {
                            IntPtr IWindow = FindWindow(null, @"Browse For Folder");
                            if (IWindow != IntPtr.Zero)
                            {
                                notfound = false;
                                SetWindowText(IWindow, @"Browse For Folder");
                            }
                        }

                    }).Start();

                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("ex@SaveRecordingFB [" + ex.ToString() + "]");
                }

                // The OK result only drives logging. The path decision below reads SelectedPath
                // whatever the dialog returned.
                if (saveRecordFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string myDoc = saveRecordFile.SelectedPath;
                    if (System.IO.Directory.Exists(saveRecordFile.SelectedPath))
                    {
                        RPCSuiteLog.WriteLogFile("&&&&&User Selected path is [" + myDoc.ToString() + "]");
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("&&&&&&Selected path is not existed, so going with existing path");
                    }
                }
                // The chosen path is tried first, with a trailing backslash added. If none was
                // chosen, the fallback order is the saved RecFilePath for this user, then
                // Documents\CalvaBex\, then C:\.
                if (saveRecordFile.SelectedPath != "")
                {
                    // A backslash is appended so the stored path ends with a separator; for
                    // example, D:\Rec becomes D:\Rec\.
                    SaveRecordingTextBox.Text = saveRecordFile.SelectedPath + @"\";
                }
                else
                {
                    string ipath = iniFile.ReadUnicodeData("RecFilePath", username);
                    if (ipath != "")
                    {
                        SaveRecordingTextBox.Text = ipath;
                    }
                    else
                    {
                        try
                        {
                            // SpecialFolder.Personal is the user's Documents folder. C:\ is used
                            // only if building this path throws.
                            SaveRecordingTextBox.Text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\RemotePC\";
                        }
                        catch (Exception)
                        {
                            SaveRecordingTextBox.Text = @"C:\";
                        }
                    }
                }

            }
            catch (Exception E)
            {
                RPCSuiteLog.WriteLogFile("E@ open file broswer dialog [" + E.ToString() + "]");
            }
            // These saves run even when the try block failed, so whatever the text box holds,
            // possibly unchanged, is stored. It goes under RecFilePath and under a key joining the
            // Windows user name and the account username, both in the user's section, and is then
            // pushed to the JSON settings.
            iniFile.WriteUnicode("RecFilePath", SaveRecordingTextBox.Text, username);
            iniFile.WriteUnicode(System.Environment.UserName + "_" + username + "_RecFilePath", SaveRecordingTextBox.Text, username);
            PerformanceCodecJson.Instance.UpdateJsonSettingRecordingFilePath(SaveRecordingTextBox.Text);
        }

        private void SaveRecordingFilesBrowse_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion SaveRecordingFilesBrowse button clicked

        /// <summary>
        /// The tooltip mirrors the full path whenever there is text. Empty text only blanks the
        /// tooltip; it does not turn the tooltip service off.
        /// </summary>
        private void SaveRecordingTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SaveRecordingTextBox.Text.Length > 0)
            {
                ToolTipService.SetIsEnabled(SaveRecordingTextBox, true);
                SaveRecordingTextBox.ToolTip = SaveRecordingTextBox.Text;
            }
            else
            {
                SaveRecordingTextBox.ToolTip = "";
            }
        }

        #region "Instant Connect Events"

        // Section Event Handlers
        private void DisconnectAttended_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the regular session first, then cancels the instant session. Both calls pass
            // null arguments, which the cancel handler does not use.
            EndSessionBtn_Click(null, null);
            CancelInstantSessionBtn_Click_1(null, null);
        }

        /// <summary>
        /// Cancels the instant session button click event handler.
        /// This function sends the EndInstantSessionIPC to the connected host on the instant sessionID that is provided.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void CancelInstantSessionBtn_Click_1(object sender, MouseButtonEventArgs e)
        {
            // Flow: build and send an end-session message to the host, set the global end-session
            // event, wait for the viewer's process id and kill that process, then reset the
            // session-ID controls. Each stage has its own catch, so the UI reset at the end still
            // runs after a failure.
            try
            {
                RPCSuiteLog.WriteLogFile("Cancel OTA connection - 2");
                // Sending end instant session to connected host
                strInstantID = SessionIdBox.Text.Trim();
                SessionIdBox.IsEnabled = true;

                try
                {
                    // The host's machine id is read from key Connected_Instant_HostMACID in a
                    // section named after the instant session ID.
                    String HostMachineid = ini.Read("Connected_Instant_HostMACID", strInstantID);
                    // The markers {0}–{3} are filled with string.Replace. string.Format would
                    // treat the JSON's own braces as format items. For example, with instant ID
                    // 123456 and host id H1, to_username and hostdesc become "123456",
                    // to_machine_id becomes "H1", and computerName becomes this machine's name.
                    string broadcastMessage = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"{0}\",\"computerName\":\"{1}\"}}";
                    broadcastMessage = broadcastMessage.Replace("{2}", strInstantID);
                    broadcastMessage = broadcastMessage.Replace("{3}", HostMachineid);
                    broadcastMessage = broadcastMessage.Replace("{0}", strInstantID);
                    broadcastMessage = broadcastMessage.Replace("{1}", System.Environment.MachineName);
                    RPCSuiteLog.WriteLogFile("Instant end session broadcast message [" + broadcastMessage + "]");

                    // A copy of the message is stored under the logged-in username in section
                    // End_Instant_Session_Broadcast. It is written before sending, so it exists
                    // even when the socket is null.
                    ini.Write(ini.Read("Username", "DesktopIconClick"), broadcastMessage, "End_Instant_Session_Broadcast");

                    if (webSockForInstant != null)
                    {
                        webSockForInstant.SendData(broadcastMessage);
                        RPCSuiteLog.WriteLogFile("End session success: msg - " + broadcastMessage);
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Ensession Unsuccessful as Socket was null");

                    }
                    // A ManualReset named event stays signalled after Set until something resets
                    // it, releasing every thread that waits on Global\RPCInstantEndInSession.
                    EventWaitHandle zEventWaitHandleInstantStart = new EventWaitHandle(false,
                                                     EventResetMode.ManualReset, @"Global\RPCInstantEndInSession");
                    zEventWaitHandleInstantStart.Set();


                    #region KillInstantViewer

                    try
                    {
                        // Waits up to about 3 seconds for the viewer's process id. It checks
                        // instantSessionIds for this instant ID up to 7 times, sleeping 500 ms
                        // between checks (6 sleeps). It stops early on a nonzero id. If the
                        // dictionary has entries but not this key, the indexer throws
                        // KeyNotFoundException, and the empty catch below ends the attempt.
                        int timesec = 0;
                        int insessionid = 0;
                        while (true)
                        {
                            if (instantSessionIds.Count != 0)
                            {
                                insessionid = RemotePCSuit.instantSessionIds[strInstantID];
                                if (insessionid != 0)
                                {
                                    break;
                                }
                            }
                            if (timesec >= 6)
                            {
                                break;
                            }
                            timesec++;
                            Thread.Sleep(500);
                        }

                        if (insessionid != 0)
                        {
                            int retrycount = 0;

                            while (true)
                            {
                                // Looks up the process by id and kills it. If no process has that
                                // id, GetProcessById throws ArgumentException, which falls into
                                // the empty catch.
                                Process currentProcess = Process.GetProcessById(insessionid);

                                if (currentProcess != null)
                                {
                                    currentProcess.Kill();
                                    break;
                                }

                                if (retrycount >= 3)
                                {
                                    RPCSuiteLog.WriteLogFile("Viewer Exe is not getting terminated... ");
                                    break;
                                }
                                RPCSuiteLog.WriteLogFile("Viewer Exe is not found retry count [" + retrycount + "]");
                                Thread.Sleep(1000);
                            }
                        }
                        
                    }
                    catch (Exception ex)
                    {

                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // Exceptions whose message contains "is not running" are not logged; all
                    // others are written with their stack trace.
                    if (!ex.Message.Contains("is not running"))
                    {
                        RPCSuiteLog.WriteLogFile("Exception in killing the viewer process... " + ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                }

                // Resets the instant-connect controls. Inside the inner try, the session box is
                // cleared and focused, SessionBtn ends hidden and DisableConnect ends visible,
                // overriding the values set just above.
                ErrorText.Text = string.Empty;

                SessionBtn.Visibility = Visibility.Visible;
                instantConnectClose.Visibility = Visibility.Visible;
                StartConnectStack.Visibility = Visibility.Hidden;

                DisableConnect.Visibility = Visibility.Hidden;

                SessionIdBox.IsEnabled = true;
                try
                {
                    SessionIdBox.Text = string.Empty;
                    SessionIdBox.Focus();
                    Keyboard.Focus(SessionIdBox);
                    SessionBtn.Visibility = Visibility.Hidden;
                    DisableConnect.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                RPCSuiteLog.WriteLogFile("Exception in killing the viewer process...  " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Repeated after the outer try, so the error text and panel states are reset even when
            // an exception skipped the block above.
            ErrorText.Text = string.Empty;
            instantConnectClose.Visibility = Visibility.Visible;

            StartConnectStack.Visibility = Visibility.Hidden;
        }

        private void AttendedLink_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AttendedLink_MouseEnter [" + Ex.ToString() + "]");
            }
        }

        private void AttendedLink_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ AttendedLink_MouseLeave [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Opens the Inviteuser window modally, owned by this window, with the main window dimmed
        /// to 0.3 opacity. Opacity returns to 1 after the dialog closes, or in the catch if showing
        /// it fails.
        /// </summary>
        private void AttendedLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Inuser = new Inviteuser();
                Inuser.Owner = this;
                Opacity = 0.3;
                Inuser.ShowDialog();
                this.Opacity = 1;
            }
            catch (Exception Ex)
            {
                this.Opacity = 1;
                RPCSuiteLog.WriteLogFile("Exception while launching attended website [" + Ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Saves StartRPCWithWindows "0" and deletes the Startup-folder shortcuts that belong to
        /// the current product name. Any other product name only has the setting saved.
        /// </summary>
        private void CalvaBexWindowsStarup_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                iniFile.Write("StartRPCWithWindows", "0", "General Settings");
                if (App.ProductName == "CalvaBex")
                {
                    DeleteFullStartupLnkFiles();
                }
                else if (App.ProductName == "RPCViewer")
                {
                    DeleteViewerStartupLnkFiles();
                }
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CalvaBexWindowsStarup_Unchecked [" + Ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Deletes two shortcut names from the current user's Startup folder (SpecialFolder.Startup
        /// is per user). A name that does not exist is skipped by the File.Exists check. A failed
        /// delete throws to the caller's catch.
        /// </summary>
        private static void DeleteFullStartupLnkFiles()
        {
            string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            RPCSuiteLog.WriteLogFile("Windows Startup folder : [" + startupFolderPath + "]");

            string fullShortcutPath = startupFolderPath + "\\" + "CalvaBexUIU.lnk";
            if (File.Exists(fullShortcutPath))
            {
                File.Delete(fullShortcutPath);
                RPCSuiteLog.WriteLogFile("lnk file deleted : [" + fullShortcutPath + "]");
            }
            string oldShortcutPath = startupFolderPath + "\\" + "CalvaBex.lnk";
            if (File.Exists(oldShortcutPath))
            {
                File.Delete(oldShortcutPath);
                RPCSuiteLog.WriteLogFile("lnk file deleted : [" + oldShortcutPath + "]");
            }
        }
        /// <summary>
        /// Same approach for the viewer product, covering three shortcut names. Each is checked and
        /// deleted on its own, so any mix of present and missing files is handled.
        /// </summary>
        private static void DeleteViewerStartupLnkFiles()
        {
            string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            RPCSuiteLog.WriteLogFile("Windows Startup folder : [" + startupFolderPath + "]");

            string viewerUIUShortcutPath = startupFolderPath + "\\" + "RPCViewerUIU.lnk";
            if (File.Exists(viewerUIUShortcutPath))
            {
                File.Delete(viewerUIUShortcutPath);
                RPCSuiteLog.WriteLogFile("lnk file deleted : [" + viewerUIUShortcutPath + "]");
            }
            string v1Shortcutpath = startupFolderPath + "\\" + "CalvaBexViewer.lnk";
            if (File.Exists(v1Shortcutpath))
            {
                File.Delete(v1Shortcutpath);
                RPCSuiteLog.WriteLogFile("lnk file deleted : [" + v1Shortcutpath + "]");
            }
            string viewerShortcutPath = startupFolderPath + "\\" + "RPCViewer.lnk";
            if (File.Exists(viewerShortcutPath))
            {
                File.Delete(viewerShortcutPath);
                RPCSuiteLog.WriteLogFile("lnk file deleted : [" + viewerShortcutPath + "]");
            }
        }

        /// <summary>
        /// Saves StartRPCWithWindows "1" and asks App to create the startup link, whatever the
        /// product name.
        /// </summary>
        private void CalvaBexWindowsStarup_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                IniFile iniFile = new IniFile("RPCSettings.ini");
                iniFile.Write("StartRPCWithWindows", "1", "General Settings");

                App.CreateStartupLink();
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CalvaBexWindowsStarup_Checked [" + Ex.ToString() + "]");
            }
        }

        private void CalvaBexWindowsStarup_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CalvaBexWindowsStarup_MouseEnter [" + Ex.ToString() + "]");
            }
        }

        private void CalvaBexWindowsStarup_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception Ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CalvaBexWindowsStarup_MouseLeave [" + Ex.ToString() + "]");
            }
        }

        private void RemoveSavedCred_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void RemoveSavedCred_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removing a saved credential needs both an AccountStatus other than "S" and a
        /// FreeTrailDays value other than "0". Note that isTrailExpired holds AccountStatus and
        /// accStatus holds FreeTrailDays. For example, AccountStatus "S" or FreeTrailDays "0" leads
        /// to the upgrade box instead. Only UnauthorizedAccessException is caught here.
        /// </summary>
        private void ContextMenuDeleteCred_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string accStatus = string.Empty;
                string isTrailExpired = string.Empty;

                isTrailExpired = ini.Read("AccountStatus", "General Settings");
                accStatus = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                if ((isTrailExpired != "S" || string.IsNullOrEmpty(isTrailExpired)) && (accStatus != "0"))
                {
                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Strings_DoYouWishToRemoveSavedCred + " " + ContextMenuClickedItem.MachineName + "?", 3, "", 0, false))
                    {
                        // After confirmation, the host description is deleted by machine name and
                        // the JSON authentication entry by machine ID. These are two different
                        // keys from the same right-clicked item.
                        CommonUtilityFunctions.DeleteHostDesc(ContextMenuClickedItem.MachineName, "");
                        PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(ContextMenuClickedItem.MachineID);
                    }
                }
                else
                {
                    try
                    {
                        // When bPopupOpned is set, no upgrade box is shown and the click does
                        // nothing more.
                        if (!bPopupOpned)
                        {
                            UpgradeBox newWindow = new UpgradeBox(this)
                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            Opacity = 0.3;
                            newWindow.ShowDialog();
                            newWindow.Opacity = 1;
                            Opacity = 1;
                        }
                    }
                    catch (Exception UpgradeShowEx)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Remove Click showing UpgradeBox [" + UpgradeShowEx.ToString() + "]");
                    }
                }

            }
            catch (UnauthorizedAccessException exp)
            {
                RPCSuiteLog.WriteLogFile("REMOVE Exception: [" + exp.ToString() + "]");
            }

        }

        #region "Clear cred button"

        private void ClearCredentialsButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void ClearCredentialsButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// After the user confirms, this clears saved logins in two stores independently. The
        /// user's entries are removed from the host description XML if it exists, and the JSON
        /// authentication setting is set to null if checkCredExits reports saved credentials.
        /// Failure in either is logged by the inner catch.
        /// </summary>
        private void ClearCredentialsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Strings_ClearSavedLoginCredMessage, 3, Properties.strings.Strings_ClearCredentials))
                {
                    try
                    {
                        if (CommonUtilityFunctions.CheckHostDescXML(""))
                        {
                            CommonUtilityFunctions.WriteHostDescriptionsXML(null, "deleteUser", null);
                            string username = ini.Read("Username", "DesktopIconClick");
                            RPCSuiteLog.WriteLogFile("Clearing credentials for username: " + username.ToString());
                        }

                        if (checkCredExits(""))
                        {
                            PerformanceCodecJson.Instance.UpdateJsonSettingAuthentication(null);
                            RPCSuiteLog.WriteLogFile("Session Settings 9 -> Clear");
                        }
                    }
                    catch (Exception GroupListRightClickEx)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while removing saved credentials: " + GroupListRightClickEx.ToString());
                    }
                }

            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("EXception @ checking for host desc: " + ex.ToString());
            }
        }
        #endregion "Clear cred button"

        #region KillViwerProcess
        /// <summary>
        /// Closes the viewer in slot 0 of ViewernamesArray. Without a network connection it returns
        /// silently. An empty slot sends an empty name, which matches no entry in
        /// CloseConnectedViewer.
        /// </summary>
        private void Viewer1CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsNetWorkAvailable())
                {
                    return;
                }
                string viewerName = string.Empty;
                if (!string.IsNullOrEmpty(ViewernamesArray[0]))
                {
                    viewerName = ViewernamesArray[0];
                }
                CloseConnectedViewer(viewerName);

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Viewer1CloseButton_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Same as the first close button, but for slot 1 of ViewernamesArray.
        /// </summary>
        private void Viewer2CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsNetWorkAvailable())
                {
                    return;
                }
                string viewerName = string.Empty;
                if (!string.IsNullOrEmpty(ViewernamesArray[1]))
                {
                    viewerName = ViewernamesArray[1];
                }
                CloseConnectedViewer(viewerName);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Viewer2CloseButton_MouseLeftButtonDown [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Parses "machine_list" in section "multiple_conn" as '|'-separated entries, each
        /// "first,second", and stores the pair as (second, first). For example,
        /// "PC1,user1|PC2,user2" gives (user1, PC1) and (user2, PC2). A viewerName of "user2" then
        /// writes "PC2" to SessionCloseList and sets Global\RPCCloseConnection. With no match, an
        /// empty string is written and the event is still set.
        /// </summary>
        private void CloseConnectedViewer(String viewerName)
        {
            try
            {
                String viewerlist = ini.Read("machine_list", "multiple_conn");
                List<KeyValuePair<string, string>> newList = new List<KeyValuePair<string, string>>();
                if (!string.IsNullOrEmpty(viewerlist))
                {
                    String[] viewerString = viewerlist.Split('|');

                    if (viewerString != null)
                    {
                        for (int key = 0; key < viewerString.Length; key++)
                        {
                            if (!string.IsNullOrEmpty(viewerString[key]))
                            {
                                // An entry without a comma makes index 1 throw
                                // IndexOutOfRangeException. The catch below then logs it, and
                                // neither the write nor the event happens.
                                String[] viewerStringArray = viewerString[key].Split(',');
                                if (viewerStringArray != null)
                                {
                                    // KeyValuePair compares by value, so repeated entries are
                                    // added only once.
                                    if (!newList.Contains(new KeyValuePair<string, string>(viewerStringArray[1], viewerStringArray[0])))
                                    {
                                        newList.Add(new KeyValuePair<string, string>(viewerStringArray[1], viewerStringArray[0]));
                                    }
                                }

                            }
                        }
                    }
                }
                if ((newList != null))
                {
                    string viewerMachinename = string.Empty;
                    foreach (KeyValuePair<string, string> item in newList)
                    {
                        // Every pair is scanned with no break, so if several entries share the
                        // viewer name, the last one's machine wins.
                        if (viewerName == item.Key.ToString())
                        {
                            viewerMachinename = item.Value.ToString();
                        }
                    }
                    // The machine name is written before the event is set, so the value is in
                    // place when the event fires. The event handle is not kept after Set.
                    ini.Write("SessionCloseList", viewerMachinename, "multiple_conn");
                    EventWaitHandle zEventWaitHandleInstantStart = new EventWaitHandle(false,
                                        EventResetMode.ManualReset, @"Global\RPCCloseConnection");
                    zEventWaitHandleInstantStart.Set();
                    RPCSuiteLog.WriteLogFile("Disconnecting: " + viewerMachinename);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in parsing ini viewer count value: " + ex.ToString());
            }
        }

        private void Viewer2CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Viewer2CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Viewer1CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Viewer1CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void Viewer3ViewAll_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Shows the singleton connected-viewers window modally, hidden from the taskbar. It is
        /// centred on screen when the main window is minimized, otherwise centred on its owner, and
        /// in both cases the main window is dimmed to 0.3. On an exception the window is closed and
        /// opacity restored.
        /// </summary>
        private void Viewer3ViewAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DisplayConnectedViewerWindow viewerdisplay = DisplayConnectedViewerWindow.Instance;
            if (viewerdisplay != null)
            {
                try
                {
                    viewerdisplay.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    if (this == null)
                    {
                        viewerdisplay.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        if (this.WindowState == WindowState.Minimized)
                        {
                            viewerdisplay.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            viewerdisplay.Owner = this;
                            this.Opacity = 0.3;
                        }
                        else
                        {
                            viewerdisplay.Owner = this;
                            viewerdisplay.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            this.Opacity = 0.3;
                        }
                    }
                    viewerdisplay.ShowInTaskbar = false;
                    viewerdisplay.ShowDialog();
                    if (this != null)
                    {
                        this.Opacity = 1;
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ launching display connected window: " + ex.ToString());
                    viewerdisplay.Close();
                    this.Opacity = 1;
                }
            }

        }

        private void Viewer3ViewAll_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion

        #endregion "Instant Connect Events"

        private void RPCPerformanceLabel_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button event handled stops the routed event from reaching handlers
            // further along its route.
            e.Handled = true;
        }

        private void RPCPerformanceLabel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Saves CodecViewerLaunchSwitch "1", then calls the performance label's MouseDown handler
        /// directly with bAutoLogin set true, and clears the flag afterwards. The flag is true only
        /// for that call. If the call throws, the reset is skipped and bAutoLogin stays true.
        /// </summary>
        private void PerformanceViewerTg_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ini.Write("CodecViewerLaunchSwitch", "1", "General Settings");
                bAutoLogin = true;

                RPCPerformanceLabel_MouseDown(null, null);
                bAutoLogin = false;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PerformanceViewerTg_Checked [" + ex.ToString() + "]");
            }
        }

        #endregion Instant Connect
    }
}
