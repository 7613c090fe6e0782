/*
 * Runs the window's remote-access button in one of two modes, chosen by m_isDisableActive. In
 * disable mode it picks a confirmation prompt from the ini "InSession" flag and the
 * AutoCloseunattended, logout and Disable arguments. Once confirmed, it stops the remote service,
 * sends a host update with false to the server, sets Program.g_uAccessStatus to success and closes
 * the window. In enable mode ValidateUserCredentials checks the computer name in hostHostDesc and
 * the personal key in hostHostKey and hostHostKeyConfirm, and only then calls TryEnablingHost.
 * AutoValidateUserCredentials runs the same field checks but reports failures through its ref
 * arguments and message boxes instead of CRAErrorText.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Web;
using ObriTo.Common;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The three flags only choose which prompt is shown, or whether any is shown, in disable
        /// mode; they are ignored in enable mode. Every disable path that goes ahead ends with
        /// this.Close(), so the caller sees the result only through Program.g_uAccessStatus.
        /// </summary>
        public void StartEnableRemoteAccess(bool AutoCloseunattended = false, bool logout = false, bool Disable = false)
        {

            try
            {

                // Error texts from an earlier attempt are cleared and the upgrade button is hidden
                // first. Only a failure in this attempt can then show them.
                this.CRAErrorText.Text = "";
                this.CRAErrorText2.Text = "";
                this.UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                if (m_isDisableActive) //disable remote access
                {
                    try
                    {
                        ServerCommunicator helper = new ServerCommunicator();
                        // ini.Read takes key then section, as its other calls here show. So HostAT
                        // is read from the section whose name is the "Username" value under
                        // "DesktopIconClick".
                        var HostAt = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                        // Only the exact string "1" counts as an active session; a missing or any
                        // other value falls to the not-in-session branch.
                        if (ini.Read("InSession", "General Settings") == "1")
                        {
                            // While a session is active, all three branches below show the same
                            // active-session prompt and do the same steps whatever
                            // AutoCloseunattended and logout are. These are the only branches that
                            // reset "InSession" to "0".
                            if (AutoCloseunattended)
                            {
                                if (!logout)
                                {
                                    // The wait cursor is cleared so the prompt is usable.
                                    // Declining puts the wait cursor back and leaves the service,
                                    // the server record and the window unchanged.
                                    Mouse.OverrideCursor = null;
                                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_RemoteSessionIsActiveMessage, 3, Properties.strings.String_TonfOutError) == true)
                                    {

                                        Mouse.OverrideCursor = Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        // The local service is stopped before the server is told
                                        // the host is off. Program.g_uAccessStatus is set just
                                        // before Close, so it is in place when the window is gone.
                                        StopRemotePCService();

                                        int retCode1_ = 0;
                                        string errorMessage1_ = string.Empty;
                                        // Only a non-empty name kept by the server is acted on, and it is
                                        // written into the computer-name box. The return code is
                                        // not examined.
                                        helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                        if (!string.IsNullOrEmpty(errorMessage1_))
                                        {
                                            hostHostDesc.Text = errorMessage1_;
                                        }
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        // Resetting the flag here means a later call takes the
                                        // not-in-session path instead of showing the
                                        // active-session prompt again.
                                        ini.Write("InSession", "0", "General Settings");
                                        this.Close();

                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Wait;
                                    }

                                }
                                else
                                {
                                    Mouse.OverrideCursor = null;
                                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_RemoteSessionIsActiveMessage, 3, Properties.strings.String_TonfOutError) == true)
                                    {

                                        Mouse.OverrideCursor = Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();
                                        int retCode1_ = 0;
                                        string errorMessage1_ = string.Empty;
                                        helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                        if (!string.IsNullOrEmpty(errorMessage1_))
                                        {
                                            hostHostDesc.Text = errorMessage1_;
                                        }
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        ini.Write("InSession", "0", "General Settings");
                                        this.Close();

                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Wait;
                                    }
                                }
                            }
                            else
                            {
                                Mouse.OverrideCursor = null;
                                if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_RemoteSessionIsActiveMessage, 3, Properties.strings.String_TonfOutError) == true)
                                {

                                    Mouse.OverrideCursor = Cursors.Wait;
                                    RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                    StopRemotePCService();
                                    int retCode1_ = 0;
                                    string errorMessage1_ = string.Empty;
                                    helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                    if (!string.IsNullOrEmpty(errorMessage1_))
                                    {
                                        hostHostDesc.Text = errorMessage1_;
                                    }
                                    Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                    ini.Write("InSession", "0", "General Settings");
                                    this.Close();

                                }
                                else
                                {
                                    Mouse.OverrideCursor = Cursors.Wait;
                                }
                            }
                        }
                        else
                        {
                            // Outside a session, Disable takes precedence over logout.
                            // Disable=true gives the configured-for-remote-access prompt,
                            // logout=false gives the variant ending in 1, and logout=true alone
                            // gives the logging-out prompt.
                            if (AutoCloseunattended)
                            {
                                if (Disable == true)
                                {
                                    Mouse.OverrideCursor = null;
                                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_ThisComputerIsCurrentlyConfiguredForRemoteAccessMessage, 3, Properties.strings.String_TonfOutError) == true)
                                    {

                                        Mouse.OverrideCursor = Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();
                                        int retCode1_ = 0;
                                        string errorMessage1_ = string.Empty;
                                        helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                        if (!string.IsNullOrEmpty(errorMessage1_))
                                        {
                                            hostHostDesc.Text = errorMessage1_;
                                        }
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        // Unlike the in-session branches, this path and the other
                                        // not-in-session paths leave the "InSession" value as it
                                        // is.
                                        this.Close();

                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Wait;
                                    }
                                }
                                else if (!logout)
                                {
                                    Mouse.OverrideCursor = null;
                                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_ThisComputerIsCurrentlyConfiguredForRemoteAccessMessage1, 3, Properties.strings.String_TonfOutError) == true)
                                    {

                                        Mouse.OverrideCursor = Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();
                                        int retCode1_ = 0;
                                        string errorMessage1_ = string.Empty;
                                        helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                        if (!string.IsNullOrEmpty(errorMessage1_))
                                        {
                                            hostHostDesc.Text = errorMessage1_;
                                        }
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        this.Close();
                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Wait;
                                    }
                                }
                                else
                                {
                                    Mouse.OverrideCursor = null;
                                    if (CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_LoggingOutFromYourAccountWillDisableRemoteAccessOnThisMachineMessage, 3, Properties.strings.String_TonfOutError) == true)
                                    {

                                        Mouse.OverrideCursor = Cursors.Wait;
                                        RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                        StopRemotePCService();

                                        int retCode1_ = 0;
                                        string errorMessage1_ = string.Empty;
                                        helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                        if (!string.IsNullOrEmpty(errorMessage1_))
                                        {
                                            hostHostDesc.Text = errorMessage1_;
                                        }
                                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                        this.Close();

                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Wait;
                                    }
                                }
                            }
                            else
                            {
                                // Outside a session and without AutoCloseunattended, disabling
                                // goes ahead with no prompt and without touching the cursor.
                                RPCSuiteLog.WriteLogFile("SERVICE STOPPED AT START ENABLE REMOTE ACCESS");
                                StopRemotePCService();
                                int retCode1_ = 0;
                                string errorMessage1_ = string.Empty;
                                helper.UpdateHostInfoScript(false, HostAt, hostHostDesc.Text, ref retCode1_, ref errorMessage1_);
                                if (!string.IsNullOrEmpty(errorMessage1_))
                                {
                                    hostHostDesc.Text = errorMessage1_;
                                }
                                Program.g_uAccessStatus = Program.UACCESS_SUCCESS;
                                this.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the disable steps, the prompt included, leaves the
                        // window open with the generic server error text. The exception is logged
                        // under the "disabling" wording.
                        CRAErrorText.Text = Properties.strings.String_UnableConnectRemotePCServerTry;
                        RPCSuiteLog.WriteLogFile("Exception while disabling host Message " + ex.Message +
                                                   " Stack Trace " + ex.StackTrace);
                    }
                }
                else
                {
                    //validate and enable
                    if (ValidateUserCredentials())
                    {
                        //If valid try enabling stuff
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : UnChanged Info : Try Enable");
                        // TryEnablingHost is reached only when every check passes. On failure
                        // ValidateUserCredentials has already focused the field and set
                        // CRAErrorText.
                        TryEnablingHost();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything escaping validation or TryEnablingHost, and anything thrown
                // while resetting the error texts.
                CRAErrorText.Text = Properties.strings.String_UnableConnectRemotePCServerTry;
                RPCSuiteLog.WriteLogFile("Exception while enabling host Message " + ex.Message +
                                           " Stack Trace " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. Each failure focuses the
        /// offending control, writes a message into CRAErrorText, makes it visible and returns
        /// false. So the user sees only one problem per attempt.
        /// </summary>
        private bool ValidateUserCredentials()
        {
            bool specialCharAvail = false;
            bool isValid = true;

            try
            {
                var _currentHostName = hostHostDesc.Text;
                // The duplicate-name check runs only for a non-empty name. Names are compared
                // trimmed and lower-cased across the Children of every group in
                // ClonedObsColGrpHostListData, with null groups and null children skipped.
                if (!string.IsNullOrEmpty(_currentHostName))
                {
                    //Check whether name exists in hosts
                    if (ClonedObsColGrpHostListData.ToList().Any(x => x != null
                    && x.Children.ToList().Any(y => y != null && y?.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                    {
                        // A name already in the list is accepted only if some child has both that
                        // name and this machine's ID from "General Settings". Example: the list
                        // has "Office" under ID "B7" and this machine's ID is "C2". Typing "
                        // office " then fails with String_ComputerNameExists, while the machine B7
                        // could keep the name.
                        var _macID = ini.Read("ID", "General Settings").Trim();
                        if (!ClonedObsColGrpHostListData.Any(x => x != null
                        && x.Children.ToList().Any(y => y != null && y?.MachineID?.Trim()?.ToLower() == _macID?.ToLower() && y.MachineName?.Trim()?.ToLower() == _currentHostName?.Trim()?.ToLower())))
                        {
                            hostHostDesc.Focus();
                            CRAErrorText.Text = Properties.strings.String_ComputerNameExists;
                            CRAErrorText.Visibility = Visibility.Visible;
                            return false; ;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in the duplicate check is only logged, and validation goes on with
                // the remaining checks as if the name were free.
                RPCSuiteLog.WriteLogFile($"Error in {MethodBase.GetCurrentMethod().Name},Error : {ex?.Message}");
            }

            // When Utilities.IsSpecialCharacter returns true, the URL-encoded length must be 1 to
            // 50. Non-ASCII letters grow when encoded: "é" becomes "%c3%a9", six characters. So
            // nine of them give 54 and fail even though the typed length is 9. The box is trimmed
            // on failure.
            if (Utilities.IsSpecialCharacter(hostHostDesc.Text, ref specialCharAvail))
            {
                var encodedText = HttpUtility.UrlEncode(hostHostDesc.Text);
                if (encodedText.Length < 1 || encodedText.Length > 50)
                {
                    hostHostDesc.Focus();
                    CRAErrorText.Visibility = Visibility.Visible;
                    CRAErrorText.Text = Properties.strings.Strings_ComputerNameLong;
                    hostHostDesc.Text = hostHostDesc.Text.Trim();
                    return false;
                }
            }

            // This check comes after the encoding check, so an empty name is caught here unless
            // the special-character branch already failed.
            if (string.IsNullOrEmpty(hostHostDesc.Text))
            {
                hostHostDesc.Focus();
                CRAErrorText.Text = Properties.strings.String_ComputerNameCannotBlank;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }

            // isEmojiCharacter also rejects '|' and ':'. The cursor is reset to an arrow here, and
            // only here.
            if (isEmojiCharacter(hostHostDesc.Text))
            {
                this.Cursor = Cursors.Arrow;
                hostHostDesc.Focus();
                CRAErrorText.Text = "Computer Name Cannot Contain '|'  or Emojis";
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // The length is measured after trimming, so a name of only spaces fails here with
            // length 0. The box is rewritten with the trimmed text so the user sees what was
            // measured.
            if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                hostHostDesc.Focus();
                CRAErrorText.Text = Properties.strings.String_ComputerName1to50Char;
                CRAErrorText.Visibility = Visibility.Visible;
                hostHostDesc.Text = hostHostDesc.Text.Trim();
                return false;
            }
            if (string.IsNullOrEmpty(hostHostKey.Password))
            {
                hostHostKey.Focus();
                CRAErrorText.Text = Properties.strings.String_EnterValidPK;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // A key with a leading or trailing space is rejected rather than trimmed. Trimming
            // would change the key the user thinks they set.
            if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                hostHostKey.Focus();
                CRAErrorText.Text = Properties.strings.String_EnterNewCompName;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // The key length in characters must be 4 to 25 inclusive: "abc" fails, "abcd" passes.
            if (hostHostKey.Password.Length < 4 || hostHostKey.Password.Length > 25)
            {
                hostHostKey.Focus();
                CRAErrorText.Text = Properties.strings.String_KeyMin4to15Char;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }
            // string.Equals on strings is ordinal and case-sensitive, so "Key1" and "key1" do not
            // match. The focus goes to the confirm box.
            if (!hostHostKey.Password.Equals(hostHostKeyConfirm.Password))
            {
                hostHostKeyConfirm.Focus();
                CRAErrorText.Text = Properties.strings.String_KeyNoMatchTry;
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }

            var errString = false;
            // The limit of 100 applies to the value returned by Utilities.ConvertToBase64ForPK,
            // not to the typed key. The errString flag set by that call is not checked here.
            var encodedPK = Utilities.ConvertToBase64ForPK(hostHostKey.Password, ref errString);
            if (encodedPK.Length > 100)
            {
                hostHostKey.Focus();
                CRAErrorText.Text = "Personal Key is too long";
                CRAErrorText.Visibility = Visibility.Visible;
                return false;
            }

            // isValid is never changed after its initial true, so reaching this line means every
            // check passed.
            return isValid;
        }

        /// <summary>
        /// Runs the same name and key checks as ValidateUserCredentials, but without the
        /// duplicate-name check and the encoded key length check. It does not touch CRAErrorText or
        /// trim the box. Name problems go back through error, and changeCompName becomes true only
        /// for a blank name or one failing isEmojiCharacter. Key problems are shown in message
        /// boxes, and error is left as passed in.
        /// </summary>
        private bool AutoValidateUserCredentials(ref bool changeCompName, ref string error)
        {
            bool specialCharAvail = false;
            // changeCompName is reset on entry so a value left from an earlier call is never
            // returned. error is set only on a name failure.
            changeCompName = false;
            bool isValid = true;
            if (Utilities.IsSpecialCharacter(hostHostDesc.Text, ref specialCharAvail))
            {
                var encodedText = HttpUtility.UrlEncode(hostHostDesc.Text);
                if (encodedText.Length < 1 || encodedText.Length > 50)
                {
                    error = Properties.strings.Strings_ComputerNameLong;
                    return false;
                }
            }

            if (string.IsNullOrEmpty(hostHostDesc.Text))
            {
                error = Properties.strings.String_ComputerNameCannotBlank;
                changeCompName = true;
                return false;
            }

            if (isEmojiCharacter(hostHostDesc.Text))
            {
                this.Cursor = Cursors.Arrow;
                error = Properties.strings.Strings_ComputerNameEmojis;
                changeCompName = true;
                return false;
            }
            // A name of only spaces reaches this check and fails with length 0, but changeCompName
            // stays false, unlike the blank-name case above.
            if (hostHostDesc.Text.Trim().Length < 1 || hostHostDesc.Text.Trim().Length > 50)
            {
                error = Properties.strings.String_ComputerName1to50Char;
                return false;
            }
            if (string.IsNullOrEmpty(hostHostKey.Password))
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_EnterValidKey, CommonUtilityFunctions.OkError);
                return false;
            }
            if (hostHostKey.Password.StartsWith(" ") || hostHostKey.Password.EndsWith(" "))
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_EnterNewCompName, CommonUtilityFunctions.OkError);
                return false;
            }
            if (hostHostKey.Password.Length < 4 || hostHostKey.Password.Length > 25)
            {
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_HostKeyConatin4to15Char, CommonUtilityFunctions.OkError);
                return false;
            }
            // Only this key check moves the focus, to the confirm box, before its message box.
            if (!hostHostKey.Password.Equals(hostHostKeyConfirm.Password))
            {
                hostHostKeyConfirm.Focus();
                CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.String_TheConfirmError, CommonUtilityFunctions.OkError);
                return false;
            }
            return isValid;
        }

        /// <summary>
        /// Accepts one or more ASCII letters, digits, underscores, spaces, apostrophes or hyphens
        /// across the whole string. "Lab-PC_2" matches, while "Lab.PC" and "" do not. A null
        /// argument makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public static bool isAlphaNumericSpaceOrUnderscore(string strToCheck)
        {
            Regex rg = new Regex("^[a-zA-Z0-9_ '-]+$");
            return rg.IsMatch(strToCheck);
        }

        public static bool isEmojiCharacter(string strToCheck)
        {
            // \p{Cs} matches UTF-16 surrogate code units. .NET strings store characters outside
            // the Basic Multilingual Plane, which includes most emoji, as surrogate pairs, so
            // "PC😀" matches. Emoji inside the Basic Multilingual Plane are not caught by this
            // pattern.
            Regex rg = new Regex(@"\p{Cs}");
            // '|' and ':' are rejected along with surrogates, so "Lab:1" returns true. A null
            // string throws NullReferenceException from Contains before the regex runs.
            if (strToCheck.Contains("|") || strToCheck.Contains(":") || rg.IsMatch(strToCheck))
                return true;
            else
                return false;
        }
    }
}
