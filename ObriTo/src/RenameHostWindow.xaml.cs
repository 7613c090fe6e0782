/*
 * A modal dialog for renaming a host entry, which checks the typed name as it changes and again
 * when OK is pressed. When the entry is the local computer, OKButton_Click asks the server to
 * rename it and writes the new name to the local settings files. It may also start a worker thread
 * that posts the rename to a web API. When the entry is another computer, it builds a MESSAGE_TO
 * payload for that machine. For Windows targets the payload and the old and new names go into ini
 * files and a machine-wide named event is set. Other targets get the payload through a temporary
 * websocket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using ObriTo;
using WebSocketClient;
using ObriTo.Common;
using System.Security.Cryptography;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RenameHostWindow.xaml
    /// </summary>
    public partial class RenameHostWindow : Window
    {
        /// <summary>
        /// Win32 style index and the maximize and minimize style bits, used with the user32
        /// GetWindowLong and SetWindowLong imports below, which read and write a window's style
        /// value.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000; // maximize button
        private const int WS_MINIMIZEBOX = 0x20000; // minimize button

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        /// <summary>
        /// Name the entry had when the dialog opened. It is later written as OldHostname, either
        /// plain or base64 depending on the stored flag5.
        /// </summary>
        private string _oldHostName = string.Empty;
        /// <summary>
        /// Backing field for NewHostname. The duplicate scan in OKButton_Click reads it directly.
        /// </summary>
        private string _newHostname;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Settings file shared by the dialog's methods. The remote branch of OKButton_Click and
        /// CallBriveDor360Rename each open their own instance of the same file.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Tree of groups and their machines, scanned for a clashing name. It is null with the
        /// one-argument constructor, and then the scan is skipped.
        /// </summary>
        private List<GroupListDataModel> completeList { get; set; }
        /// <summary>
        /// The tree entry being renamed. Its MachineName, MachineOS, HostVersion, MachineID and
        /// SelfComputer decide which rename path OKButton_Click takes.
        /// </summary>
        private GroupListDataModel ClickedContextMenu;
        /// <summary>
        /// Set only by the three-argument constructor. It is used to send the rename e-mail alert
        /// when the target is the local machine ID.
        /// </summary>
        private RemotePCSuit rpcSuit;
        ServerCommunicator newServerComm = new ServerCommunicator();

        /// <summary>
        /// Every assignment raises PropertyChanged for "NewHostname". This includes the
        /// server-supplied name that replaces the typed one in OKButton_Click.
        /// </summary>
        public string NewHostname
        {
            get { return _newHostname; }
            set
            {
                _newHostname = value;
                UpdatePropertyChanged("NewHostname");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached, so an unsubscribed
        /// event raises nothing.
        /// </summary>
        private void UpdatePropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public RenameHostWindow(GroupListDataModel _clickedContextmenu)
        {
            // ProcessRenderMode applies to the whole WPF process, not only this window, so it
            // switches every window to software rendering.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            this.InitializeComponent();
            // RemoveIcon is hooked to SourceInitialized, which fires once the native window handle
            // exists.
            this.SourceInitialized += new System.EventHandler(WindowIconHelper.RemoveIcon);
            ClickedContextMenu = _clickedContextmenu;
            _oldHostName = _clickedContextmenu.MachineName;
            // Setting Text fires EditHostComputerBox_TextChanged, so NewHostname and the OK button
            // state already match the current name when the dialog appears.
            EditHostComputerBox.Text = _oldHostName;
        }

        public RenameHostWindow(GroupListDataModel _clickedContextmenu, List<GroupListDataModel> _completeList, RemotePCSuit objSuite)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            this.InitializeComponent();
            this.SourceInitialized += new System.EventHandler(WindowIconHelper.RemoveIcon);
            ClickedContextMenu = _clickedContextmenu;
            _oldHostName = _clickedContextmenu.MachineName;
            EditHostComputerBox.Text = _oldHostName;
            completeList = _completeList;
            // Puts the caret in the name box so the user can edit the current name straight away.
            EditHostComputerBox.Focus();
            rpcSuit = objSuite;
        }

        /// <summary>
        /// Recomputes NewHostname and the OK button state on every edit. A name for which
        /// Utilities.IsSpecialCharacter returns true is measured by its URL-encoded length first.
        /// If that length falls outside 1 to 50, the method disables OK and returns before the
        /// plain length rules run. For example, six characters that each need three UTF-8 bytes
        /// encode to 54 characters and are refused, even though the raw text is only six long.
        /// </summary>
        private void EditHostComputerBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            NewHostname = EditHostComputerBox.Text.ToString();
            bool isEncoded = false;
            if (Utilities.IsSpecialCharacter(NewHostname, ref isEncoded))
            {
                string encodedHostName = HttpUtility.UrlEncode(NewHostname);
                if (encodedHostName.Length < 1 || encodedHostName.Length > 50)
                {
                    ResultDes.Visibility = Visibility.Visible;
                    OKButton.Style = this.Resources["AddButtonDisableStyle"] as Style;
                    OKButton.IsEnabled = false;
                    ResultDes.Text = ObriTo.Properties.strings.Strings_ComputerNameLong;
                    return;
                }
            }
            // Plain length rules on the raw, untrimmed text. 1 to 50 characters enables OK and
            // hides the message. Over 50 shows the 1-to-50 message. Empty disables OK without
            // showing any message.
            if (EditHostComputerBox.Text.Length >= 1 && EditHostComputerBox.Text.Length <= 50)
            {
                OKButton.IsEnabled = true;
                ResultDes.Visibility = Visibility.Hidden;
                OKButton.Style = this.Resources["AddButtonStyle"] as Style;
            }
            else if (EditHostComputerBox.Text.Length > 50)
            {
                ResultDes.Visibility = Visibility.Visible;
                OKButton.Style = this.Resources["AddButtonDisableStyle"] as Style;
                OKButton.IsEnabled = false;
                ResultDes.Text = ObriTo.Properties.strings.String_ComputerName1to50Char;
            }
            else
            {
                OKButton.Style = this.Resources["AddButtonDisableStyle"] as Style;
                OKButton.IsEnabled = false;
                ResultDes.Text = string.Empty;
                ResultDes.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The pattern accepts one or more ASCII letters, digits, underscores, spaces, apostrophes
        /// or hyphens from start to end. An empty string does not match.
        /// </summary>
        public static bool isAlphaNumericSpaceOrUnderscore(string strToCheck)
        {
            var regex = new Regex("^[a-zA-Z0-9_ '-]+$");
            return regex.IsMatch(strToCheck);
        }

        /// <summary>
        /// Runs before typed text is inserted and shows the 1-to-50 message once the box already
        /// holds 50 characters. The event is not marked handled, so the character is still inserted
        /// and TextChanged then disables OK.
        /// </summary>
        private void EditHostComputerBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {

            if (EditHostComputerBox.Text.Length >= 50)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_ComputerName1to50Char;
                return;
            }

        }

        /// <summary>
        /// Returns true for a name containing "|" or ":", or any UTF-16 surrogate code unit.
        /// Characters outside the Basic Multilingual Plane, such as most emoji, are stored as
        /// surrogate pairs and match \p{Cs}.
        /// </summary>
        public bool isEmojiCharacter(string strToCheck)
        {
            var regex = new Regex(@"\p{Cs}");
            return strToCheck.Contains("|") || strToCheck.Contains(":") || regex.IsMatch(strToCheck);
        }

        /// <summary>
        /// Checks run in this order: duplicates in completeList, URL-encoded length, same as the
        /// current name, blank, characters refused by isEmojiCharacter, trimmed length, and minimum
        /// host versions for multibyte names. The first failing check shows its message and
        /// returns, leaving the dialog open. Only a name that passes every check reaches the
        /// local-or-remote branch.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            bool hasException = false;
            // Despite its name, this holds the trimmed, lower-cased new name. It feeds the
            // URL-encoded length check further down.
            string oldfilename = this.NewHostname.Trim().ToLower();

            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                bool _isvalidName = true;
                if (completeList != null)
                {
                    // Only the non-group children of group entries are compared, and case is
                    // ignored on both sides, so "PC-One" clashes with "pc-one ". Top-level entries
                    // that are not groups are not compared.
                    completeList.ForEach(x =>
                    {

                        if (x != null && x.IsGroup)
                        {
                            x.Children.ToList().ForEach(y =>
                            {
                                if (y != null && !y.IsGroup)
                                {
                                    if (y.MachineName.Trim().ToLower() == _newHostname.Trim().ToLower())
                                    {
                                        _isvalidName = false;
                                    }
                                }
                            });
                        }
                    });
                }

                if (_isvalidName == false)
                {
                    Mouse.OverrideCursor = Cursors.Hand;
                    ResultDes.Visibility = Visibility.Visible;
                    ResultDes.Text = ObriTo.Properties.strings.String_ComputerNameExists;
                    e.Handled = true;
                    EditHostComputerBox.Focus();
                    return;
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }

            // The version string is turned into an integer by dropping its dots, so "7.6.34"
            // becomes 7634, and the thresholds below (7634, 7649, 420, 7663) are compared against
            // that concatenated form. A missing HostVersion or one with non-digit characters
            // leaves the version at 0.
            int hostVersion = 0;
            int.TryParse(ClickedContextMenu.HostVersion?.Replace(".", ""), out hostVersion);
            bool isMultiByteEncoded = false;
            // Same encoded-length rule as in TextChanged, applied to the trimmed, lower-cased
            // name. isMultiByteEncoded is set here by reference and drives the version checks
            // below.
            if (Utilities.IsSpecialCharacter(oldfilename, ref isMultiByteEncoded))
            {
                string encodedHostName = HttpUtility.UrlEncode(oldfilename);
                if (encodedHostName.Length < 1 || encodedHostName.Length > 50)
                {
                    ResultDes.Visibility = Visibility.Visible;
                    ResultDes.Text = ObriTo.Properties.strings.Strings_ComputerNameLong;
                    EditHostComputerBox.Focus();
                    Mouse.OverrideCursor = Cursors.Hand;
                    return;
                }
            }
            // Renaming to the current name, ignoring case and surrounding spaces, is refused with
            // the already-exists message.
            if (NewHostname.Trim().ToLower() == ClickedContextMenu.MachineName.Trim().ToLower())
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            if (string.IsNullOrEmpty(NewHostname.Trim()))
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            else if (isEmojiCharacter(NewHostname))
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.Strings_ComputerNameEmojis;
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            else if (NewHostname.Trim().Length < 1 || NewHostname.Trim().Length > 50)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_ComputerName1to50Char;
                EditHostComputerBox.Focus();
                Mouse.OverrideCursor = Cursors.Hand;
                return;
            }
            else if (isMultiByteEncoded && ClickedContextMenu.MachineOS == 2 && hostVersion < 7634)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_LatestVersion;
                return;
            }
            else if (isMultiByteEncoded && ClickedContextMenu.MachineOS == Constants.WindowsOS && hostVersion < 7649)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_LatestVersion;
                return;
            }
           else if (isMultiByteEncoded && ClickedContextMenu.MachineOS == Constants.LinuxOS  && hostVersion < 420)
            {
                ResultDes.Visibility = Visibility.Visible;
                ResultDes.Text = ObriTo.Properties.strings.String_LatestVersion;
                return;
            }

            string rawContentToSent = string.Empty;

            // SelfComputer being Visible selects the local-machine path, where the server is
            // updated first. Every other entry takes the remote path, which only builds a message
            // for the target machine.
            if (ClickedContextMenu.SelfComputer == Visibility.Visible)
            {
                string hostAT = string.Empty;
                // The token comes from HostAT in the section named by the stored username, read
                // from the DesktopIconClick section.
                hostAT = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                int _statuscode = 0;
                string _localName = string.Empty;
                // On success the server may return a name in _localName. On failure _statuscode
                // picks the message: 2 means the name already exists, and any other value gets the
                // generic retry message.
                if (newServerComm.UpdateHostInfoScript(true, hostAT, NewHostname.Trim(), ref _statuscode, ref _localName))
                {
                    // For hosts at 7663 or above, a HOST_DETAILS_UPDATE payload is built from the
                    // typed name. After that, the server-returned name, if not empty, replaces
                    // NewHostname for every following write.
                    if (hostVersion >= 7663)
                    {
                        rawContentToSent = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"host_name\":\"" + NewHostname.Trim() + "\",\"flag5\":\"0\"}}";
                        IniFileForUnicode iniUnicode = new IniFileForUnicode("HostDesc.ini");
                        if (!string.IsNullOrEmpty(_localName))
                        {
                            NewHostname = _localName;
                        }
                        iniUnicode.WriteUnicode("ScriptHostDesc", NewHostname.Trim(), "RegSettings");
                        iniUnicode.WriteUnicode("Host Description", NewHostname.Trim(), "RegSettings");
                        // This call is made only for its side effect on isMultiByteEncoded, and
                        // its returned string is discarded. The flag then decides whether
                        // RPCSettings.ini gets base64 or plain text. HostDesc.ini always gets the
                        // plain name through WriteUnicode.
                        Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded);
                        if (isMultiByteEncoded)
                        {
                            ini.Write("ScriptHostDesc", Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded), "RegSettings");
                            ini.Write("Host Description", Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded), "RegSettings");
                        }
                        else
                        {
                            ini.Write("ScriptHostDesc", NewHostname.Trim(), "RegSettings");
                            ini.Write("Host Description", NewHostname.Trim(), "RegSettings");
                        }
                    }
                    else
                    {
                        Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded);
                        if (isMultiByteEncoded)
                        {
                            ini.Write("ScriptHostDesc", Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded), "RegSettings");
                            ini.Write("Host Description", Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded), "RegSettings");
                            IniFileForUnicode iniUnicode = new IniFileForUnicode("HostDesc.ini");
                            iniUnicode.WriteUnicode("ScriptHostDesc", NewHostname.Trim(), "RegSettings");
                            iniUnicode.WriteUnicode("Host Description", NewHostname.Trim(), "RegSettings");
                        }
                        else
                        {
                            ini.Write("ScriptHostDesc", NewHostname.Trim(), "RegSettings");
                            ini.Write("Host Description", NewHostname.Trim(), "RegSettings");
                            IniFileForUnicode iniUnicode = new IniFileForUnicode("HostDesc.ini");
                            iniUnicode.WriteUnicode("ScriptHostDesc", NewHostname.Trim(), "RegSettings");
                            iniUnicode.WriteUnicode("Host Description", NewHostname.Trim(), "RegSettings");
                        }
                    }
                    // ServiceType and ServiceStarted are read again after each write, so the two
                    // blocks combine. Example: type 3 and started 1 is written to 1 here, and then
                    // the next block writes it back to 3, so nothing changes overall. Type 2 and
                    // started 1 becomes 0 and 0 here. The next block then sees started 0 and
                    // rewrites 2 and 1, which also runs the codec settings updates.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3" && ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                    else if (ini.Read("ServiceType", "General Settings").Trim() == "2" && ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        ini.Write("ServiceStarted", "0", "General Settings");
                        ini.Write("ServiceType", "0", "General Settings");
                        RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 17");
                    }

                    // When the service is marked started and its type is 1, the type becomes 3.
                    // Any other type, or a service not marked started, ends as type 2 with
                    // ServiceStarted 1. In those cases PerformanceCodecJson is marked
                    // registration-valid. CodecJson is also updated when App.ProductName matches
                    // the compared name.
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        if (ini.Read("ServiceType", "General Settings").Trim() == "1")
                        {
                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        {
                            ini.Write("ServiceType", "2", "General Settings");
                            ini.Write("ServiceStarted", "1", "General Settings");
                            if (App.ProductName == "RemotePC")
                            {
                                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                RPCSuiteLog.WriteLogFile("Codec Host Enabled from Rename Host Service Started");
                            }
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                        }
                    }
                    else
                    {
                        ini.Write("ServiceType", "2", "General Settings");
                        ini.Write("ServiceStarted", "1", "General Settings");
                        if (App.ProductName == "RemotePC")
                        {
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled from Rename Host");
                        }
                        PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    }

                    try
                    {
                        string userName = ini.Read("Username", "DesktopIconClick");
                        // flag7 is read from the section named after the stored username. Only the
                        // exact value "1" starts the API rename. Any other value, including empty,
                        // only writes a log line.
                        string flag7 = ini.Read("flag7", userName);
                        if (flag7 == "1")
                        {
                            RPCSuiteLog.WriteLogFile("[Flag7 value is 1, so calling DorvoRio360 rename api -4 ]");
                            // The rename call runs on a separate STA thread so its 15-second wait
                            // and the HTTP request do not block this dialog. Any exception thrown
                            // while starting it is logged and the rename still completes.
                            Thread th = new Thread(CallBriveDor360Rename);
                            th.SetApartmentState(ApartmentState.STA);
                            th.Start();
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("[Flag7 value is zero or null, so not calling DorvoRio360 rename api]");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("[Exception @ Rename BriveDor360 [" + ex.ToString() + "]");
                    }

                }
                else
                {
                    // A failed server update leaves the dialog open with the name box focused.
                    // Nothing below, including the settings writes and event signalling, runs on
                    // this path.
                    if (_statuscode == 2)
                    {
                        ResultDes.Visibility = Visibility.Visible;
                        ResultDes.Text = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                        hasException = true;
                        Mouse.OverrideCursor = Cursors.Hand;
                        EditHostComputerBox.Focus();
                        return;
                    }
                    else
                    {
                        ResultDes.Visibility = Visibility.Visible;
                        ResultDes.Text = ObriTo.Properties.strings.String_UnableRenameTry;
                        hasException = true;
                        Mouse.OverrideCursor = Cursors.Hand;
                        EditHostComputerBox.Focus();
                        return;
                    }
                }
            }
            else
            {
                //remote
                int hostversion = 0;
                try
                {
                    if (!string.IsNullOrEmpty(ClickedContextMenu.HostVersion))
                    {
                        // Unlike the TryParse above, Convert.ToInt32 throws on a non-numeric
                        // version. The empty catch then leaves hostversion at 0, which selects the
                        // pre-7663 payload.
                        hostversion = Convert.ToInt32(ClickedContextMenu.HostVersion.Replace(".", ""));
                    }
                }
                catch (Exception)
                {
                }
                IniFile ini = new IniFile("RPCSettings.ini");
                string localUsername = ini?.Read("Username", "DesktopIconClick");
                // The viewer token is read from the AT section, using the local username as the
                // key.
                string viewerUserToken = ini?.Read(localUsername, "AT");
                // Targets at 7663 or above always get plain names and flag5 "0". Older targets get
                // base64 names and flag5 "1" only when the new name is multibyte and the target
                // runs WindowsOS. Otherwise they get plain names and flag5 "0".
                if (hostversion >= 7663)
                {
                    rawContentToSent = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ClickedContextMenu.MachineID + "\",\"to_username\":\"" + ClickedContextMenu.UserTopic + "\",message_details: {\"type\":\"updatename\",\"hostdesc\":\"" + ClickedContextMenu.MachineName + "\",\"newname\":\"" + NewHostname.Trim() + "\",\"viewer_pt\":\"" + viewerUserToken + "\",\"flag5\":\"0\"}}";
                }
                else
                {
                    // Called only to refresh isMultiByteEncoded from the untrimmed new name, and
                    // the returned string is discarded.
                    Utilities.ConvertToBase64(NewHostname, ref isMultiByteEncoded);
                    if (isMultiByteEncoded && ClickedContextMenu.MachineOS == Constants.WindowsOS)
                    {
                        rawContentToSent =
                            "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ClickedContextMenu.MachineID +
                            "\",\"to_username\":\"" + ClickedContextMenu.UserTopic +
                            "\",message_details: {\"type\":\"updatename\",\"hostdesc\":\"" + Utilities.ConvertToBase64(ClickedContextMenu.MachineName, ref isMultiByteEncoded) + "\",\"newname\":\"" +
                            Utilities.ConvertToBase64(NewHostname.Trim(), ref isMultiByteEncoded) + "\",\"viewer_pt\":\"" + viewerUserToken +"\",\"flag5\":\"1\"}}";
                    }
                    else
                    {
                        rawContentToSent =
                            "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + ClickedContextMenu.MachineID +
                            "\",\"to_username\":\"" + ClickedContextMenu.UserTopic +
                            "\",message_details: {\"type\":\"updatename\",\"hostdesc\":\"" + ClickedContextMenu.MachineName + "\",\"newname\":\"" +
                            NewHostname.Trim() + "\",\"viewer_pt\":\"" + viewerUserToken + "\",\"flag5\":\"0\"}}";
                    }
                }
            }

            // hasException is set only on the server-failure paths, which return right away, so
            // every run that reaches this point goes on to deliver the rename.
            if (!hasException)
            {
                // Windows targets, local or remote, are handled by writing the payload and the
                // names to ini files and then setting a named event. Other targets are sent the
                // payload over a websocket.
                if (ClickedContextMenu.MachineOS == Constants.WindowsOS)
                {
                    IniFileForUnicode infileUnicode = new IniFileForUnicode("HostDesc.ini");
                    // The payload is stored in the Rename Broadcast section of HostDesc.ini, keyed
                    // by the stored username.
                    infileUnicode.WriteUnicode(ini.Read("Username", "DesktopIconClick"), rawContentToSent, "Rename Broadcast");


                    // flag5 is read before it is overwritten below, so OldHostname follows the
                    // encoding of the previous rename. Example: if the last rename stored flag5
                    // "1", the old name is written in base64 now, even when it is plain ASCII. A
                    // flag5 value other than empty, "0" or "1" writes no OldHostname.
                    string _flag5 = ini.Read("flag5", "RegSettings");
                    if (string.IsNullOrEmpty(_flag5) || _flag5 == "0")
                    {
                        ini.Write("OldHostname", _oldHostName, ini.Read("Username", "DesktopIconClick"));
                    }
                    else if (_flag5 == "1")
                    {
                        ini.Write("OldHostname", Utilities.ConvertToBase64(_oldHostName, ref isMultiByteEncoded), ini.Read("Username", "DesktopIconClick"));

                    }

                    string hostdesc = string.Empty;
                    // Resets isMultiByteEncoded from the new name, since earlier calls may have
                    // changed it. The flag then picks both the NewHostname encoding and the flag5
                    // value stored for the next rename.
                    Utilities.ConvertToBase64(NewHostname, ref isMultiByteEncoded);
                    if (isMultiByteEncoded)
                    {
                        ini.Write("NewHostname", Utilities.ConvertToBase64(NewHostname, ref isMultiByteEncoded), ini.Read("Username", "DesktopIconClick"));
                        ini.Write("flag5", "1", "RegSettings");
                    }
                    else
                    {
                        ini.Write("NewHostname", NewHostname, ini.Read("Username", "DesktopIconClick"));
                        ini.Write("flag5", "0", "RegSettings");
                    }

                    // The named event is Global, so it is shared across sessions on this machine.
                    // All of the ini values above are written before Set is called. The handle is
                    // created in manual-reset mode and stays signalled until something resets it.
                    EventWaitHandle renameWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRenameHost");
                    renameWaitHandle.Set();



                    string localMachineID = ini.Read("ID", "General Settings");
                    // The e-mail alert is sent only when the target's MachineID matches the local
                    // ID in General Settings, after trimming both. It uses the entry's original
                    // MachineName and the final NewHostname.
                    if (ClickedContextMenu.MachineID.Trim() == localMachineID.Trim())
                    {
                        rpcSuit.SendRenameEmailAlert(ClickedContextMenu.MachineName, NewHostname);
                    }

                }
                else
                {
                    try
                    {
                        // A temporary websocket is opened for this one message. If it is null or
                        // not connected, nothing is sent and no error is shown, and the dialog
                        // still closes as successful.
                        WebSocketClient.RPCWebSocketClient ws = CommonUtilityFunctions.CreateTempWebSocket("_rename");
                        if (ws != null && ws.isConnected)
                        {
                            ws.SendData(rawContentToSent);
                            //Wait until the message is sent
                            //so that closing the websocket won't cancel it
                            Thread.Sleep(1000);
                            ws.CloseConnection();
                            ws = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the websocket throws, the same rename event used for Windows targets
                        // is set instead.
                        EventWaitHandle renameWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\RPCRenameHost");
                        renameWaitHandle.Set();
                    }
                }
            }

            // Every path that did not return early ends here. It sets DialogResult to true, clears
            // the static SelectedNodes collection and restores the hand cursor before closing.
            RPCSuiteLog.WriteLogFile("Rename event set");
            DialogResult = true;
            RemotePCSuit.SelectedNodes.Clear();
            Mouse.OverrideCursor = Cursors.Hand;
            Close();
        }

        /// <summary>
        /// Runs on the worker thread started by OKButton_Click. It waits 15 seconds and then reads
        /// the settings, including the Host Description that OKButton_Click wrote before starting
        /// this thread. It posts the rename as a form body and returns nothing; results appear only
        /// in the log.
        /// </summary>
        private void CallBriveDor360Rename()
        {
            Thread.Sleep(15000);
            string url = "https://api.hostservice.example/rpcnew/api/v1/computer/rename";
            IniFile ini = new IniFile("RPCSettings.ini");
            string userName = ini.Read("Username", "DesktopIconClick");
            string identifier = ini.Read("cloud_backup_id", userName);
            string proxy_topic = ini.Read(userName, "AT");
            string token = ini.Read("ViewerAT", "AT");
            // Host Description may hold base64 or plain text depending on the earlier write.
            // ConvertFromBase64 receives it together with the "0" argument.
            string newDeviceName = Utilities.ConvertFromBase64(ini.Read("Host Description", "RegSettings"), "0");
            string RPCVersion = ini.Read("ProductVersion", "General Settings");
            string ProxyUsername = ini.Read("ProxyUsername", "LocalProxy");
            string ProxyPassword = ini.Read("ProxyPassword", "LocalProxy");
            string jsonString = string.Empty;

            // Each field name and value is URL-encoded and joined with "&" and "=" into
            // application/x-www-form-urlencoded form. identifier.ToString() throws if the
            // cloud_backup_id read returns null, and that exception ends the thread.
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(token) + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxy_topic) + "&" + HttpUtility.UrlEncode("newdevice_name") + "=" + HttpUtility.UrlEncode(newDeviceName) + "&" + HttpUtility.UrlEncode("identifier") + "=" + HttpUtility.UrlEncode(identifier.ToString());
            string postResult = string.Empty;

            RenameBriveDor360PostRequest(url, postData, RPCVersion, ProxyUsername, ProxyPassword);

        }

        /// <summary>
        /// Sends the POST and parses the JSON reply. A 200 reply with status "OK" and code "200"
        /// logs the message field. An error reply whose first error description is "ip blocked" may
        /// signal a logout and close the dialog. Every other outcome is only logged.
        /// </summary>
        private void RenameBriveDor360PostRequest(string url, string postData, string RPCVersion, string PorxyUsername, string ProxyPassword)
        {
            // These ServicePointManager settings apply to the whole process, so every later HTTP
            // request in the application uses TLS 1.2 and this certificate callback.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(Login2FAuthentication.ValidateServerCertificate);

            string jsonString = string.Empty;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

            // Redirects are not followed, the connection is not reused, and the whole request may
            // take 60 seconds while each stream read or write may take 30.
            request.AllowAutoRedirect = false;
            request.KeepAlive = false;
            request.Timeout = 60000;
            request.ReadWriteTimeout = 30000;
            request.Method = "POST";

            // The default system proxy and the given credentials are used only when both a proxy
            // username and password are stored. Otherwise the request keeps its default proxy
            // settings.
            if (!string.IsNullOrEmpty(PorxyUsername) && !string.IsNullOrEmpty(ProxyPassword))
            {
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Credentials = new NetworkCredential(PorxyUsername, ProxyPassword);
                request.Proxy.Credentials = new NetworkCredential(PorxyUsername, ProxyPassword);
            }

            // ASCII is enough here because UrlEncode output contains only ASCII characters.
            // ContentLength must equal this byte count, or writing the body fails.
            byte[] postDataBytes = Encoding.ASCII.GetBytes(postData);

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = postDataBytes.Length;
            // The user agent carries the product version read from General Settings.
            request.UserAgent = "RemotePC Windows:" + RPCVersion;
            try
            {
                var stream = request.GetRequestStream();
                stream.Write(postDataBytes, 0, postDataBytes.Length);
                stream.Close();

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {

                    var reader = new StreamReader(response.GetResponseStream());
                    var result = reader.ReadToEnd();
                    RPCSuiteLog.WriteLogFile("result : [" + result + "]");
                    var serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;
                    // The reply is cast to Dictionary<string, object>, which is the shape
                    // JavaScriptSerializer produces for a JSON object. A reply that is not a JSON
                    // object makes the cast or lookup throw, and the outer catch logs it.
                    ICollection c = serializer.DeserializeObject(result) as ICollection;
                    object objVal = new object();
                    string status = string.Empty;
                    string statusCode = string.Empty;
                    string message = string.Empty;
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        if (((Dictionary<string, object>)(object)c).TryGetValue("status", out objVal))
                        {
                            status = objVal.ToString();
                            if (((Dictionary<string, object>)(object)c).TryGetValue("code", out objVal))
                            {
                                statusCode = objVal.ToString();
                            }
                            // A numeric JSON code deserializes as an int, and ToString turns 200
                            // into "200", so both string comparisons can match.
                            if (status == "OK" && statusCode == "200")
                            {
                                if (((Dictionary<string, object>)(object)c).TryGetValue("message", out objVal))
                                {
                                    message = objVal.ToString();
                                    RPCSuiteLog.WriteLogFile("BriveDor360 Rename Result : [" + message + "]");
                                }
                            }
                        }


                    }
                    else
                    {
                        jsonString = "NO INTERNET";
                    }

                    response.Close();
                    reader.Close();

                    return;
                }
            }
            catch (WebException exc)
            {
                try
                {
                    string status = string.Empty;
                    string errorMessage = string.Empty;
                    // exc.Response is null when no HTTP response arrived, for example on a timeout
                    // or DNS failure. The exception that follows is caught by the handler below
                    // this block.
                    using (var receviedResponse = exc.Response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(receviedResponse))
                        {
                            try
                            {
                                var result = reader.ReadToEnd();
                                var serializer = new JavaScriptSerializer();
                                serializer.MaxJsonLength = Int32.MaxValue;
                                ICollection c = serializer.DeserializeObject(result) as ICollection;
                                object objVal = new object();
                                if (((Dictionary<string, object>)(object)c).TryGetValue("status", out objVal))
                                {
                                    status = objVal.ToString();
                                    // The same body is deserialized a second time into
                                    // Login2FAuthentication.RootObject to read the first error
                                    // description. FirstOrDefault with ?. leaves errorMessage null
                                    // when the errors list is empty.
                                    var resp = serializer.Deserialize<Login2FAuthentication.RootObject>(result);
                                    errorMessage = resp.errors.FirstOrDefault()?.description;
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception at BriveDor360 Rename " + ex);
                            }
                            // Only FORBIDDEN leaves the switch and reaches the ip-blocked check.
                            // Every other status, including an empty one after a parse failure,
                            // logs the error message and returns.
                            switch (status)
                            {
                                case "FORBIDDEN":
                                    break;
                                case "UNAUTHORIZED":
                                    RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorMessage);
                                    return;
                                case "INTERNAL_SERVER_ERROR":
                                    RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorMessage);
                                    return;
                                case "BAD_REQUEST":
                                    RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorMessage);
                                    return;
                                default:
                                    RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorMessage);
                                    return;

                            }
                            RPCSuiteLog.WriteLogFile("Exception Error type @ BriveDor360 Rename : " + errorMessage);
                            // The comparison ignores case. A machine configured as a service, with
                            // type 2 or 3 and started 1, logs and ignores the block. Any other
                            // state sets the global logout event and closes this dialog.
                            if (errorMessage != null && errorMessage.ToLower() == "ip blocked")
                            {
                                string ServiceType = ini.Read("ServiceType", "General Settings").Trim();
                                string ServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();

                                if (ServiceType == "2" || ServiceType == "3")
                                {
                                    if (ServiceStarted == "1")
                                    {
                                        RPCSuiteLog.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - MUI-R360");
                                        return;
                                    }
                                }

                                EventWaitHandle logoutWaitHandleipblocked = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\Logoutforipblocked");
                                logoutWaitHandleipblocked.Set();
                                RPCSuiteLog.WriteLogFile("Logoutforipblocked event set @ RIDrive360");
                                // This runs on the worker thread, so the window is closed on
                                // the UI thread.
                                this.Dispatcher.Invoke(new Action(() => this.Close()));
                            }

                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("exception @ Brivedor360 Rename : [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception @ Brivedor360 Rename outer catch : [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Hover feedback: while the window's own Cursor is not Wait and OK is enabled, entering
        /// the button shows the hand cursor.
        /// </summary>
        private void OKButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                if (OKButton.IsEnabled == true)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// Leaving the enabled OK button restores the arrow, under the same check on the window's
        /// Cursor.
        /// </summary>
        private void OKButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                if (OKButton.IsEnabled == true)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Setting DialogResult to false is what ShowDialog returns to the caller. Close is called
        /// as well.
        /// </summary>
        private void KeyCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();

        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is no longer pressed.
        /// That exception is logged here and not passed on.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Renamehost Window Drag [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Cancel button hover shows the hand cursor unless the window's Cursor is Wait. Unlike the
        /// OK button, there is no enabled check.
        /// </summary>
        private void KeyCancel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// Leaving the Cancel button restores the arrow cursor, under the same check on the
        /// window's Cursor.
        /// </summary>
        private void KeyCancel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// The close icon cancels the same way as the Cancel button, returning false from
        /// ShowDialog.
        /// </summary>
        private void CloseIcon_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
