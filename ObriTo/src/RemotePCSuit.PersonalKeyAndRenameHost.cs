/*
 * Handles two context-menu actions on a computer in the host list: setting its personal key and
 * renaming it. Each action first checks its preconditions, then branches on whether the clicked
 * item is the local machine (SelfComputer visible) or a remote one. For a remote machine it builds
 * a MESSAGE_TO JSON string, stores it in an INI file under the current username and sets a
 * system-wide named event. For the local machine it writes the new key or name into INI and codec
 * JSON settings before setting its own event. Both actions share ContextMenuClickedItem, the ini
 * objects and the host list collections, and they log failures and report them with a message box.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.CodeDom.Compiler;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;
using System.IO.Compression;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Linq.Expressions;
using System.Timers;
using System.Windows.Media.Effects;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using ObriTo.Common;
using static ObriTo.Common.CommonUtilityFunctions;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Sets or resets the personal key of the clicked computer. It runs only when the network
        /// check passes and the account is allowed; otherwise it shows the upgrade dialog. The key
        /// comes from ChangePersonalKey. For a remote machine it is handed over as an encrypted
        /// value inside a JSON message. For the local machine it is stored, AES-encrypted, in two
        /// INI files and mirrored into the codec settings.
        /// </summary>
        private void ContextMenuPersonalKey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsNetWorkAvailable())
                    return;

                string FreeTrailDays = string.Empty;
                string accountStatus = string.Empty;

                accountStatus = ini.Read("AccountStatus", "General Settings");
                // The trial-day count lives in a section named after the current username, which
                // is itself read from the DesktopIconClick section.
                FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                // The key can be changed only when AccountStatus is not "S" and FreeTrailDays is
                // not "0". For example, status "T" with "5" days continues, status "T" with "0"
                // days shows the upgrade box, and status "S" always shows the upgrade box. An
                // empty status already differs from "S", so the IsNullOrEmpty test adds no new
                // case.
                if (((accountStatus != "S") || String.IsNullOrEmpty(accountStatus)) && FreeTrailDays != "0")
                {
                    if (ContextMenuClickedItem == null)
                    {
                        // If OriginalSource is not a FrameworkElement, the as-cast yields null and
                        // reading DataContext throws. The outer catch then logs the error and
                        // shows the generic message box.
                        ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                    }

                    if (ContextMenuClickedItem != null)
                    {
                        bool isCancelled = false;

                        // Sets the mode passed to the key dialog. It is 0 by default and 1 when
                        // the item allows password change. App.IsUser overrides both to 2, because
                        // it is checked last.
                        int isAdmin = 0;
                        if (ContextMenuClickedItem.AllowPasswordChange == "1")
                            isAdmin = 1;

                        if (App.IsUser)
                            isAdmin = 2;
                        // The dialog returns the chosen key and sets isCancelled through ref.
                        // Nothing is written when the user cancels.
                        string password = ChangePersonalKey(this, ContextMenuClickedItem.MachineName, isAdmin, ref isCancelled);
                        if (isCancelled == false)
                        {

                            // A remote machine gets a MESSAGE_TO payload and the method returns
                            // early. The local machine falls through to the code below, which
                            // stores the key itself.
                            if (ContextMenuClickedItem.SelfComputer != Visibility.Visible)
                            {
                                string Json = string.Empty;
                                bool IsUnicode = false;

                                // The literal "RMV" returned by the dialog is sent as an empty
                                // pkeyset. Any other value is encrypted first. Both payloads
                                // identify the target by MachineID and UserTopic and carry the
                                // Base64 machine name as hostdesc.
                                if (password == "RMV")
                                {
                                    Json = "{" +
                                            "\"message_type\":\"MESSAGE_TO\"" +
                                            "," + "\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\"" +
                                            "," + "\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\"" +
                                            "," +
                                                 "message_details:{" +
                                                    "\"type\":\"" + "personalkey" + "\"" +
                                                    "," + "\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref IsUnicode) + "\"" +
                                                    "," + "\"pkeyset\":\"" + "" + "\"" +
                                            "}" +
                                        "}";
                                }
                                else
                                {
                                    string encryptedPassword = string.Empty;
                                    // EncryptPasswords fills encryptedPassword through ref from
                                    // the trimmed key. Leading and trailing spaces typed in the
                                    // dialog are therefore never sent.
                                    EncryptPasswords(password.Trim(), ref encryptedPassword);
                                    Json = "{" +
                                            "\"message_type\":\"MESSAGE_TO\"" +
                                            "," + "\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\"" +
                                            "," + "\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\"" +
                                            "," +
                                                 "message_details:{" +
                                                    "\"type\":\"" + "personalkey" + "\"" +
                                                    "," + "\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref IsUnicode) + "\"" +
                                                    "," + "\"pkeyset\":\"" + encryptedPassword + "\"" +
                                            "}" +
                                        "}";
                                }
                                // The payload is stored under the current username in the "Change
                                // Personal Key" section. The event set next carries no data, so
                                // the INI entry must be written before the event is set.
                                ini.Write(ini.Read("Username", "DesktopIconClick"), Json, "Change Personal Key");

                                try
                                {
                                    // The event is opened or created by name in the Global
                                    // namespace and set as manual-reset, so it stays signalled
                                    // until something resets it. If creating it throws, the error
                                    // is only logged and the method still logs the event as set
                                    // and returns.
                                    EventWaitHandle clrRPCPKeyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangePKey");
                                    clrRPCPKeyEvent.Set();
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("E @ CMPK [" + ex.ToString() + "]");
                                }

                                RPCSuiteLog.WriteLogFile("Change Personal Key event set");

                                return;
                            }

                            // pkeyset records in IsDefaultkey whether the local key was reset to
                            // its default ("1") or set by the user ("0").
                            string pkeyset = "0";

                            if (password == "RMV")
                            {
                                // On "RMV" the local key becomes the first four characters of
                                // UserTopic. If UserTopic is shorter than four characters,
                                // Substring throws and the outer catch reports the error.
                                password = ContextMenuClickedItem.UserTopic.Substring(0, 4);
                                pkeyset = "1";
                                if ("RemotePC" == App.ProductName)
                                {
                                    // On reset, the RemotePC build also clears the codec's
                                    // personal key and turns off personal-key authentication
                                    // before the new key is stored.
                                    CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                }
                            }

                            ini.Write("IsDefaultkey", pkeyset, "RegSettings");
                            string finalPK = string.Empty;
                            bool IsUnicode1 = false;
                            // ConvertToBase64ForPK reports through IsUnicode1 whether the key
                            // needed Unicode handling. That flag is saved as isPKUnicode "1" or
                            // "0" next to the key.
                            string encryptHK1 = Utilities.ConvertToBase64ForPK(password, ref IsUnicode1);
                            if (IsUnicode1 == true)
                            {
                                ini.Write("isPKUnicode", "1", "RegSettings");
                            }
                            else
                            {
                                ini.Write("isPKUnicode", "0", "RegSettings");
                            }
                            // The Base64 form is AES-encrypted once, and the same ciphertext is
                            // written to both ini and ConfigIni, so the two files keep matching
                            // values.
                            finalPK = RPCRegitryAPIs.AesHostKeyEncrypt(encryptHK1);
                            ini.Write("Access Password", finalPK, "RegSettings");
                            ConfigIni.Write("Access Password", finalPK, "RegSettings");

                            if ("RemotePC" == App.ProductName)
                            {
                                string username = ini.Read("Username", "RegSettings");
                                // The first four characters of HostPT, read from the section named
                                // by the RegSettings username, are compared with the new key after
                                // trimming. A match clears and disables the codec personal key,
                                // and any other key is stored and enabled. A HostPT shorter than
                                // four characters throws here.
                                string hostPT = ini.Read("HostPT", username).Substring(0, 4);
                                if (password.Trim() == hostPT.Trim())
                                {
                                    CodecJson.Instance.UpdateJsonSettingPersonalKey(string.Empty);
                                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                                }
                                else
                                {
                                    CodecJson.Instance.UpdateJsonSettingPersonalKey(password);
                                    CodecJson.Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                                }
                            }
                            try
                            {
                                // This is the local-machine counterpart of RPCChangePKey. If
                                // creating the event fails, the failure is logged and the success
                                // line below is still written.
                                EventWaitHandle clrRPCSelfPKeyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangeSelfPKey");
                                clrRPCSelfPKeyEvent.Set();
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("E @ RPCChangeSelfPKey [" + ex.ToString() + "]");
                            }
                            RPCSuiteLog.WriteLogFile("Change Self Personal Key event set");
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Context was null");
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_Tey,
                        ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                    }
                }
                else
                {
                    // This path is taken when the account status is "S" or the trial days are "0".
                    // The cursor is reset so a wait cursor from earlier does not stay during the
                    // dialog.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

                    // bPopupOpned keeps a second upgrade dialog from opening. While the modal
                    // dialog is open the main window is dimmed to 30% opacity, and both opacities
                    // return to 1 after ShowDialog returns.
                    if (!bPopupOpned)
                    {
                        UpgradeBox upg = new UpgradeBox(this);
                        upg.Owner = this;
                        upg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        upg.ShowDialog();
                        upg.Opacity = 1;
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception, including null DataContext and Substring failures,
                // ends here: it is logged in full and the user sees the generic message box.
                RPCSuiteLog.WriteLogFile("error: " + ex.ToString());
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_Tey,
                ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
            }


        }


        /// <summary>
        /// This method validates NewHostname and renames the clicked computer. Checks run in a
        /// fixed order and the first failure ends the method: the new name's encoded length,
        /// the same name, a blank name, emoji, a length of 1 to 50, and duplicates.
        /// </summary>
        private void RenameHost(string NewHostname)
        {
            try
            {
                // Clears any earlier error. Height 32 is the normal rename row, and each failed
                // check below raises it to 52 to make room for the error text.
                ContextMenuClickedItem.RenameComputerGridHeight = 32;
                ContextMenuClickedItem.RenameError = "";

                // Builds a case-insensitive set of existing computer names from
                // App.OldHostListData. Only entries with value 1 or 2 are kept, and after
                // lowercasing the first occurrence of a duplicate wins. For example, "PC-A"→1 and
                // "pc-a"→2 leave only "pc-a"→1.
                Dictionary<string, int> ComputerList = new Dictionary<string, int>();

                string value = string.Empty;
                value = NewHostname;
                int value1 = 0;

                if (App.OldHostListData.Count > 0)
                {
                    foreach (KeyValuePair<string, int> item in App.OldHostListData)
                    {
                        if (item.Value == 1)
                        {
                            if (!ComputerList.ContainsKey(item.Key.ToLower()))
                            {
                                ComputerList.Add(item.Key.ToLower(), 1);
                            }
                        }
                        else if (item.Value == 2)
                        {
                            if (!ComputerList.ContainsKey(item.Key.ToLower()))
                            {
                                ComputerList.Add(item.Key.ToLower(), 2);
                            }
                        }
                    }
                }

                ServerCommunicator communicator = new ServerCommunicator(this);
                bool renameSpecChar = false;
                if (Utilities.IsSpecialCharacter(value.Trim(), ref renameSpecChar))
                {
                    // This checks the new name. When that name has special
                    // characters and is longer than 50 characters once URL-encoded, the rename is
                    // refused. For example, 20 characters that each encode to 3 give 60, which is
                    // over the limit.
                    string strForRenameEncoded = HttpUtility.UrlEncode(value.Trim());
                    if (strForRenameEncoded.Length < 1 || strForRenameEncoded.Length > 50)
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        ContextMenuClickedItem.RenameComputerGridHeight = 52;
                        ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.Strings_ComputerNameLong;
                        return;
                    }
                }

                // The comparison ignores case and outer spaces, so renaming "Office" to " office "
                // is refused and shows the already-exists message.
                if (value.Trim().ToLower() == ContextMenuClickedItem.MachineName.Trim().ToLower())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                    return;
                }

                // This check runs after the encoded-length check above, so that check also sees a
                // blank name.
                if (string.IsNullOrEmpty(value.Trim()))
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                    return;
                }

                if (isEmojiCharacter(value))
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.Strings_ComputerNameEmojis;
                    return;
                }

                // The length limit counts UTF-16 characters of the trimmed name. For example, 51
                // ASCII letters fail, while 50 pass as long as the encoded-length check above also
                // passed.
                if (value.Trim().Length < 1 || value.Trim().Length > 50)
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerName1to50Char;
                    return;
                }

                // Keys were lowercased when the list was built, so the lookup matches names that
                // differ only in case.
                if (ComputerList.TryGetValue(value.ToLower(), out value1))
                {

                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                    return;
                }

                string formattedData = string.Empty;

                // A local computer is renamed through the server first and then in the local
                // settings. A remote computer only gets a rename message for its own host to
                // apply.
                if (ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                {
                    string hostAt = string.Empty;
                    // HostAT is read from the section named after the current username.
                    hostAt = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                    int nCode = 0;
                    string strCode = string.Empty;
                    // On success the server may return a name in strCode, which replaces the typed
                    // name for every later write. The broadcast, the INI keys and the tree all use
                    // the server's form.
                    if (communicator.UpdateHostInfoScript(true, hostAt, value.Trim(), ref nCode, ref strCode))
                    {
                        if (!string.IsNullOrEmpty(strCode))
                            value = strCode;
                        OnlineGridExpanded = false;
                        ContextMenuClickedItem.RenameGrid = Visibility.Collapsed;
                        ContextMenuClickedItem.RenameError = "";

                        // The local broadcast carries the plain trimmed name, not Base64, inside a
                        // HOST_DETAILS_UPDATE message.
                        formattedData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"host_name\":\"" + value.Trim() + "\"}}";


                        // Temporarily changes the service flags while the description is written.
                        // ServiceType 3 with ServiceStarted 1 becomes type 1. Type 2 with
                        // ServiceStarted 1 becomes type 0 with ServiceStarted 0. Other states are
                        // left as they are.
                        if (ini.Read("ServiceType", "General Settings").Trim() == "3"
                            && ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            ini.Write("ServiceType", "1", "General Settings");
                        }
                        else if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                            && ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");

                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 15");
                        }

                        bool IsUnicode = false;
                        // The name is stored twice in Base64 in RegSettings and twice as plain
                        // Unicode in HostDesc.ini. All four writes use the same trimmed value.
                        ini.Write("ScriptHostDesc", Utilities.ConvertToBase64(value.Trim(), ref IsUnicode), "RegSettings");
                        ini.Write("Host Description", Utilities.ConvertToBase64(value.Trim(), ref IsUnicode), "RegSettings");
                        IniFileForUnicode HostDescINI = new IniFileForUnicode("HostDesc.ini");
                        HostDescINI.WriteUnicode("ScriptHostDesc", value.Trim(), "RegSettings");
                        HostDescINI.WriteUnicode("Host Description", value.Trim(), "RegSettings");

                        // Restores the flags after the writes. Tracing each start state: 3/started
                        // becomes 1 and then back to 3; 2/started becomes 0/stopped and then
                        // 2/started; 1/started becomes 3; any stopped state ends as 2/started.
                        // Every branch except the one that sets type 3 also marks registration
                        // valid in the codec settings.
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

                                if ("RemotePC" == App.ProductName)
                                {
                                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                    RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Rename Host Service Started");
                                }
                                PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            }
                        }
                        else
                        {
                            ini.Write("ServiceType", "2", "General Settings");
                            ini.Write("ServiceStarted", "1", "General Settings");

                            if ("RemotePC" == App.ProductName)
                            {
                                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Rename Host");
                            }
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                        }

                        // Renames matching entries in the visible group list. Only groups whose
                        // Groupinfonumber equals the numeric group_info are searched, and within
                        // each group only the first child with the old name is changed.
                        if (bInternet)
                        {
                            try
                            {
                                // Convert.ToInt32 throws if group_info is not numeric. That
                                // exception is caught just below and logged, and the INI changes
                                // already made stay in place.
                                List<GroupListDataModel> grp = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                                string machinename = ContextMenuClickedItem.MachineName;

                                if (grp != null)
                                {
                                    foreach (var item in grp.ToList())
                                    {
                                        var machine = item.Children.ToList().FirstOrDefault(x => x.MachineName == machinename);
                                        // Filter through the second level and determine what to do
                                        if (machine != null)
                                        {
                                            machine.MachineName = value;
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ RenameHost [" + ex.ToString() + "]");
                            }
                        }
                    }
                    else
                    {
                        // nCode 2 from the server is shown inline as a duplicate name. Any other
                        // failure shows a message box and leaves the settings and the tree
                        // untouched.
                        if (nCode == 2) {
                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                            ContextMenuClickedItem.RenameComputerGridHeight = 52;
                            ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                            return;
                        }

                        RPCSuiteLog.WriteLogFile("Updating Host Info Failed");
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableRenameTry,
                        ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                        return;
                    }
                }
                else
                {
                    // For a remote computer the rename row is closed right away, before any
                    // message is stored or signalled.
                    OnlineGridExpanded = false;
                    ContextMenuClickedItem.RenameGrid = Visibility.Collapsed;
                    ContextMenuClickedItem.RenameError = "";

                    try
                    {
                        if (!string.IsNullOrEmpty(ContextMenuClickedItem.HostVersion))
                            Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
                    }
                    catch (Exception)
                    {

                    }

                    // PT is read from a fresh RPCSettings.ini handle, keyed by the current
                    // username under AT, and sent as viewer_pt.
                    IniFile File = new IniFile("RPCSettings.ini");
                    string SectionName = File.Read("Username", "DesktopIconClick");
                    string PT = File.Read(SectionName, "AT");

                    bool IsUnicode = false;
                    // Both the old and the new name are Base64-encoded. The shared IsUnicode flag
                    // ends up holding the result of the second call only.
                    formattedData = "{" +
                              "\"message_type\":\"MESSAGE_TO\"" +
                              "," + "\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\"" +
                              "," + "\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\"" +
                              "," + "message_details: {\"type\":\"updatename\"" +
                                  "," + "\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref IsUnicode) + "\"" +
                                  "," + "\"newname\":\"" + Utilities.ConvertToBase64(value.Trim(), ref IsUnicode) + "\"" +
                                  "," + "\"viewer_pt\":\"" + PT + "\"" +

                                  "}" +
                              "}";
                }
                // Both branches store their payload in the "Rename Broadcast" section of
                // HostDesc.ini under the current username. This write must come before the event
                // is set.
                IniFileForUnicode HostDescINI1 = new IniFileForUnicode("HostDesc.ini");
                HostDescINI1.WriteUnicode(ini.Read("Username", "DesktopIconClick"), formattedData, "Rename Broadcast");

                try
                {
                    // Setting the Global RPCRenameHost event follows the same pattern as the
                    // personal-key events. A failure is only logged, and the tree update below
                    // still runs.
                    EventWaitHandle clrRPCRenameHost = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameHost");
                    clrRPCRenameHost.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ RPCRenameHost [" + ex.ToString() + "]");
                }

                RPCSuiteLog.WriteLogFile("Rename event set");

                // For a local rename the tree is searched again here. machinename is re-read from
                // ContextMenuClickedItem, so it reflects any earlier change to that item.
                if (bInternet)
                {
                    try
                    {

                        List<GroupListDataModel> grp = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                        string machinename = ContextMenuClickedItem.MachineName;

                        if (grp != null)
                        {
                            foreach (var item in grp.ToList())
                            {
                                var machine = item.Children.ToList().FirstOrDefault(x => x.MachineName == machinename);
                                // Filter through the second level and determine what to do
                                if (machine != null)
                                {
                                    machine.MachineName = value;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ RenameHost-1 [" + ex.ToString() + "]");
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors that escape the inner catches are logged and reported with the
                // rename-failed message. The validation row height and text stay as they were.
                RPCSuiteLog.WriteLogFile("error in rename: " + ex.ToString());
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableRenameTry,
                ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
            }
        }

        /// <summary>
        /// Same checks and writes as RenameHost, but the new name comes from the rename text box of
        /// the clicked row. Here the tree is updated before the event is set, and the pending
        /// rename list is cleared on success.
        /// </summary>
        private void RenameHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ContextMenuClickedItem.RenameComputerGridHeight = 32;
                ContextMenuClickedItem.RenameError = "";

                Dictionary<string, int> ComputerList = new Dictionary<string, int>();

                string value = string.Empty;

                // Scans every TextBox named RenameComputer and takes the trimmed text of the one
                // whose row has the clicked machine's name; if several match, the last one wins.
                // With no match the name stays empty and fails the blank check. A DataContext that
                // is not a GroupListDataModel makes the cast throw into the outer catch.
                foreach (var item in FindVisualChildren<TextBox>(this))
                {
                    if (item.Name == "RenameComputer")
                    {
                        if (((GroupListDataModel)item.DataContext).MachineName == ContextMenuClickedItem.MachineName)
                        {
                            value = item.Text.Trim();
                        }
                    }
                }

                int value1 = 0;

                // Builds the same lowercased list of existing names, keeping only values 1 and 2,
                // as RenameHost does.
                if (App.OldHostListData.Count > 0)
                {
                    foreach (KeyValuePair<string, int> item in App.OldHostListData)
                    {
                        if (item.Value == 1)
                        {
                            if (!ComputerList.ContainsKey(item.Key.ToLower()))
                            {
                                ComputerList.Add(item.Key.ToLower(), 1);
                            }
                        }
                        else if (item.Value == 2)
                        {
                            if (!ComputerList.ContainsKey(item.Key.ToLower()))
                            {
                                ComputerList.Add(item.Key.ToLower(), 2);
                            }
                        }
                    }
                }

                ServerCommunicator communicator = new ServerCommunicator(this);
                bool renameSpecChar = false;

                // The URL-encoded limit applies only when IsSpecialCharacter reports true. For
                // example, 10 characters that each take two UTF-8 bytes encode to 10 × 6 = 60
                // characters and are refused, even though 10 is within the plain 1–50 limit
                // checked later.
                if (Utilities.IsSpecialCharacter(value.Trim(), ref renameSpecChar))
                {
                    string strForRenameEncoded = HttpUtility.UrlEncode(value.Trim());
                    if (strForRenameEncoded.Length < 1 || strForRenameEncoded.Length > 50)
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        ContextMenuClickedItem.RenameComputerGridHeight = 52;
                        ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.Strings_ComputerNameLong;
                        return;
                    }
                }

                // This check runs before the blank and emoji checks, so an unchanged name always
                // gets the already-exists message.
                if (value.Trim().ToLower() == ContextMenuClickedItem.MachineName.Trim().ToLower())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                    return;
                }

                if (string.IsNullOrEmpty(value.Trim()))
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerNameCannotBlank;
                    return;
                }

                if (isEmojiCharacter(value))
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.Strings_ComputerNameEmojis;
                    return;
                }

                if (value.Trim().Length < 1 || value.Trim().Length > 50)
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerName1to50Char;
                    return;
                }

                // value was trimmed when it was read, so this lookup and the length check above
                // use the same string.
                if (ComputerList.TryGetValue(value.ToLower(), out value1))
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                    ContextMenuClickedItem.RenameComputerGridHeight = 52;
                    ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                    return;
                }

                string formattedData = string.Empty;

                // Picks the same local-versus-remote branch as RenameHost, based on SelfComputer.
                if (ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                {
                    string hostAt = string.Empty;
                    hostAt = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));

                    int nCode = 0;
                    string strCode = string.Empty;
                    // A name returned by the server in strCode replaces the typed one, exactly as
                    // in RenameHost.
                    if (communicator.UpdateHostInfoScript(true, hostAt, value.Trim(), ref nCode, ref strCode))
                    {
                        if (!string.IsNullOrEmpty(strCode))
                            value = strCode;
                        OnlineGridExpanded = false;
                        ContextMenuClickedItem.RenameGrid = Visibility.Collapsed;
                        ContextMenuClickedItem.RenameError = "";

                        formattedData = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"host_name\":\"" + value.Trim() + "\"}}";

                        // Same temporary flag changes as in RenameHost. Only the log tag differs,
                        // so the two paths can be told apart in the log.
                        if (ini.Read("ServiceType", "General Settings").Trim() == "3"
                            && ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            ini.Write("ServiceType", "1", "General Settings");
                        }
                        else if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                            && ini.Read("ServiceStarted", "General Settings") == "1")
                        {
                            ini.Write("ServiceStarted", "0", "General Settings");
                            ini.Write("ServiceType", "0", "General Settings");

                            RPCSuiteLog.WriteLogFile("@@@@@@ Stopping Service 16");
                        }

                        // isNonAsciiChar is filled by the encoder and is not read afterwards. The
                        // stored values are the Base64 and plain Unicode forms of the final name.
                        bool isNonAsciiChar = false;
                        ini.Write("ScriptHostDesc", Utilities.ConvertToBase64(value.Trim(), ref isNonAsciiChar), "RegSettings");
                        ini.Write("Host Description", Utilities.ConvertToBase64(value.Trim(), ref isNonAsciiChar), "RegSettings");

                        IniFileForUnicode HostDescINI2 = new IniFileForUnicode("HostDesc.ini");
                        HostDescINI2.WriteUnicode("ScriptHostDesc", value.Trim(), "RegSettings");
                        HostDescINI2.WriteUnicode("Host Description", value.Trim(), "RegSettings");

                        // Restores the service flags with the same state trace as RenameHost,
                        // ending as 3/started or 2/started.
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

                                if ("RemotePC" == App.ProductName)
                                {
                                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                    RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Rename Host Click Service Started");
                                }
                                PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            }
                        }
                        else
                        {
                            ini.Write("ServiceType", "2", "General Settings");
                            ini.Write("ServiceStarted", "1", "General Settings");
                            if ("RemotePC" == App.ProductName)
                            {
                                CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                                CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                                RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Rename Host Click");
                            }
                            PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                        }

                        // Exceptions from this tree update, such as a non-numeric group_info, are
                        // swallowed without logging in this method.
                        if (bInternet)
                        {
                            try
                            {
                                List<GroupListDataModel> grp = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                                string machinename = ContextMenuClickedItem.MachineName;

                                if (grp != null)
                                {
                                    foreach (var item in grp.ToList())
                                    {
                                        var machine = item.Children.ToList().FirstOrDefault(x => x.MachineName == machinename);
                                        // Filter through the second level and determine what to do
                                        if (machine != null)
                                        {
                                            machine.MachineName = value;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    else
                    {
                        // A duplicate reported by the server is shown inline. Other failures reset
                        // the cursor, show the rename-failed box and return before anything is
                        // stored.
                        if (nCode == 2)
                        {
                            this.Cursor = System.Windows.Input.Cursors.Arrow;
                            ContextMenuClickedItem.RenameComputerGridHeight = 52;
                            ContextMenuClickedItem.RenameError = ObriTo.Properties.strings.String_ComputerAlreadyExists;
                            return;
                        }

                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        RPCSuiteLog.WriteLogFile("Updating Host Info Failed");
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableRenameTry,
                        ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                        return;
                    }
                }
                else
                {
                    // The remote branch closes the rename row at once and only prepares the
                    // message. No local name settings change.
                    OnlineGridExpanded = false;
                    ContextMenuClickedItem.RenameGrid = Visibility.Collapsed;
                    ContextMenuClickedItem.RenameError = "";

                    try
                    {
                        if (!string.IsNullOrEmpty(ContextMenuClickedItem.HostVersion))
                            Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
                    }
                    catch (Exception)
                    {

                    }

                    // PT comes from RPCSettings.ini, keyed by the username from DesktopIconClick
                    // under AT, and is sent as viewer_pt.
                    IniFile File = new IniFile("RPCSettings.ini");
                    string SectionName = File?.Read("Username", "DesktopIconClick");
                    string PT = File?.Read(SectionName, "AT");
                    bool isNonAsciiChar = false;
                    // Old and new names are sent Base64-encoded, with the receiving machine
                    // identified by MachineID and UserTopic.
                    formattedData = "{" +
                              "\"message_type\":\"MESSAGE_TO\"" +
                              "," + "\"to_machine_id\":\"" + ContextMenuClickedItem.MachineID + "\"" +
                              "," + "\"to_username\":\"" + ContextMenuClickedItem.UserTopic + "\"" +
                              "," + "message_details: {\"type\":\"updatename\"" +
                                  "," + "\"hostdesc\":\"" + Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref isNonAsciiChar) + "\"" +
                                  "," + "\"newname\":\"" + Utilities.ConvertToBase64(value.Trim(), ref isNonAsciiChar) + "\"" +
                                  "," + "\"viewer_pt\":\"" + PT + "\"" +

                                  "}" +
                              "}";
                }

                // The payload is stored in the "Rename Broadcast" section under the current
                // username, before the tree update and before the event is set.
                IniFileForUnicode HostDescINI3 = new IniFileForUnicode("HostDesc.ini");
                HostDescINI3.WriteUnicode(ini.Read("Username", "DesktopIconClick"), formattedData, "Rename Broadcast");


                // In this method the tree is renamed before the event is set, and for a local
                // rename it is searched a second time after the update inside the branch.
                if (bInternet)
                {
                    try
                    {

                        List<GroupListDataModel> grp = Ent_ObsColGrpHostListData.ToList().Where(x => x.Groupinfonumber == Convert.ToInt32(ContextMenuClickedItem.group_info)).ToList();
                        string machinename = ContextMenuClickedItem.MachineName;

                        if (grp != null)
                        {
                            foreach (var item in grp.ToList())
                            {
                                var machine = item.Children.ToList().FirstOrDefault(x => x.MachineName == machinename);
                                // Filter through the second level and determine what to do
                                if (machine != null)
                                {
                                    machine.MachineName = value;
                                }
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                }

                try
                {
                    // Failure to open or set the Global event is logged with its own tag. The
                    // method then still logs success and clears the pending list.
                    EventWaitHandle clrRPCRenameHost = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameHost");
                    clrRPCRenameHost.Set();
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ RPCRenameHost1 [" + ex.ToString() + "]");
                }

                RPCSuiteLog.WriteLogFile("Rename event set");
                // TobeRenamedList is cleared only when the whole method reaches its end. Every
                // early return from a failed check leaves the list as it was.
                TobeRenamedList.Clear();
            }
            catch (Exception ex)
            {
                // On an unexpected error the row height is reset to 37 before the error is logged
                // and the message box is shown.
                ContextMenuClickedItem.GridHeight = 37;
                RPCSuiteLog.WriteLogFile("error in rename: " + ex.ToString());
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableRenameTry,
                ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
            }
        }


        /// <summary>
        /// Clears a shown rename error as soon as the user edits the name, without running any
        /// checks.
        /// </summary>
        private void RenameComputer_TextChanged(object sender, TextChangedEventArgs e)
        {
            GroupListDataModel newListItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
            if (newListItem != null)
            {
                // The row is reset to height 37 only when an error is showing, so typing in a
                // clean row does not change its layout. If the edited element has no
                // GroupListDataModel context, nothing happens.
                if (newListItem.RenameError != "")
                {
                    newListItem.RenameComputerGridHeight = 37;
                    newListItem.RenameError = "";
                }
            }
        }
    }
}
