/*
 * Decides which action buttons a host row in the computer list shows and which entries of its
 * down-arrow context menu appear, and finds desktop shortcuts made for a given machine.
 * HostReselection takes the selected GroupListDataModel and sets its Visibility properties from
 * its status, self-computer flag, role flags on App, OS, host version and values read through ini.
 * It checks open RPCCoreViewer windows at the start and again at the end, so a host with an open
 * viewer ends with its connect, key and file-transfer buttons collapsed.
 * ContextMenuArrowButton_Click loads the menu resource, clears every other host's buttons, asks
 * the visibility helpers which entries apply, works out separators and a shared width from their
 * answers, and applies them by walking the menu items by name. When the account values block the
 * menu, it shows an upgrade dialog instead.
 */
using ObriTo.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;

namespace ObriTo
{
    public partial class RemotePCSuit :Window, INotifyPropertyChanged
    {
        #region Methods
        /// <summary>
        /// Scans every .lnk file on the user's desktop and compares its pipe-separated arguments
        /// with Macid, LinkType and the stored username. bExisted reports a match on all three.
        /// bExistedButNotSameAccount reports a shortcut for the same machine and type that was made
        /// under a different username. Nothing is returned beyond the two flags, and any exception
        /// is logged rather than thrown.
        /// </summary>
        private void ChecklnkFileExisted(string Macid, string LinkType, out bool bExisted, out bool bExistedButNotSameAccount)
        {
            // Both flags start false. Once set they are never cleared, so if different shortcuts
            // match in different ways, both flags can end up true.
            bExisted = false; bExistedButNotSameAccount = false;
            try
            {
                string folderDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                DirectoryInfo dInfoDesktop = new DirectoryInfo(folderDesktop);
                // Only the top level of the desktop folder is searched, and only files ending in
                // .lnk.
                FileInfo[] allfileDesktop = dInfoDesktop.GetFiles("*.lnk");

                foreach (FileInfo file in allfileDesktop)
                {
                    // GetShortcutInfo splits this path at its last backslash into a folder and a
                    // file name, so the path must stay backslash-separated.
                    string pathDesktop = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), @"\", file);

                    string strargs = string.Empty;
                    // The error text returned by GetShortcutInfo is ignored here. On any failure,
                    // args stays empty and the file is skipped by the check below.
                    GetShortcutInfo(pathDesktop, out strargs, LinkType);
                    if (!string.IsNullOrEmpty(strargs))
                    {
                        // The text is the link's arguments followed by "|" and the shortcut name.
                        // For example, arguments "M1|x|bob|T" on a shortcut named "Host" give
                        // ["M1","x","bob","T","Host"]. That is five elements, so LinkType is
                        // compared with arr[3].
                        string[] arr = strargs.Split('|');

                        // The stored username is read and then passed as the first argument of a
                        // second read with "AT". The result is compared with arr[2]. Both reads
                        // repeat for every shortcut that yields arguments.
                        string _Username = ini.Read(ini.Read("Username", "DesktopIconClick").Trim(), "AT");

                        // With exactly five elements the type is in arr[3]. With any other count
                        // it is taken from arr[4], one position further along.
                        if (arr.Count() == 5)
                        {
                            if (arr[0] == Macid && arr[2] == _Username && arr[3] == LinkType)
                            {
                                bExisted = true;
                            }
                            else if (arr[0] == Macid && arr[2] != _Username && arr[3] == LinkType)
                            {
                                bExistedButNotSameAccount = true;
                            }
                        }
                        else
                        {
                            // An array with fewer than five elements makes arr[4] throw
                            // IndexOutOfRangeException. The outer catch then ends the whole scan,
                            // and the flags keep whatever was found before that file.
                            if (arr[0] == Macid && arr[2] == _Username && arr[4] == LinkType)
                            {
                                bExisted = true;
                            }
                            else if (arr[0] == Macid && arr[2] != _Username && arr[4] == LinkType)
                            {
                                bExistedButNotSameAccount = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging is the only reaction to a failure, so the caller sees only the flags set
                // before the exception.
                RPCSuiteLog.WriteLogFile("E @ ChecklnkFileExisted [" + ex.ToString() + "]");
            }
        }

        // This method fills the <code>args</code> param with the shortcut's arguments
        // and name, and returns an error message or an empty string
        private string GetShortcutInfo(string full_name, out string args, string LinkType="")
        {
            string name = string.Empty;
            string description = string.Empty;
            string target_path = string.Empty;
            string working_directory = string.Empty;
            // args is cleared first, so every early return and every exception leaves it empty.
            // ChecklnkFileExisted relies on this to skip files.
            args = "";
            try
            {
                // Create Shell object.
                Type shell_type = Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"));
                // The shell object is late-bound through dynamic, so its members are resolved at
                // run time. A missing member raises a binder exception, which the catch below
                // turns into its message.
                dynamic shell = Activator.CreateInstance(shell_type);

                // Get the shortcut's FolderItem.
                string dir_name = full_name.Substring(0, full_name.LastIndexOf(@"\"));
                // A name with no backslash makes LastIndexOf return -1. Substring(0, -1) then
                // throws, and the catch reports the message.
                string file_name = full_name.Substring(full_name.LastIndexOf(@"\") + 1);
                dynamic folder = shell.NameSpace(dir_name);
                // Items().Item(name) yields null when the folder holds no such entry, which the
                // next check handles.
                dynamic folder_item = folder.Items().Item(file_name);

                // See if the folder item is for a link.
                if (folder_item == null)
                {
                    return "Cannot find shortcut file '" + full_name + "'";
                }
                else if (!folder_item.IsLink)
                {
                    return "File '" + full_name + "' isn't a shortcut.";
                }
                else
                {
                    // GetLink exposes the link's own properties, including Arguments. It is only
                    // reached after IsLink has been confirmed.
                    dynamic link = folder_item.GetLink();

                    // Get the link's properties.
                    name = folder_item.Name;
                    description = link.Description;
                    target_path = link.Path;
                    working_directory = link.WorkingDirectory;

                    // The link arguments and the shortcut's name are joined with "|". Arguments
                    // "a|b" on a shortcut named "Host" become "a|b|Host". Callers split on "|" and
                    // count on the name being the last element.
                    args = link.Arguments + "|" + name;
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The exception message doubles as the error result. args keeps the empty value
                // set at the start.
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads a .lnk file's target path straight from the Shell Link binary format, without the
        /// COM shell object. Any failure, including a wrong extension, yields an empty string.
        /// </summary>
        private string GetShortcutTarget(string file)
        {
            try
            {
                // ToLower makes the extension test case-insensitive. The exception thrown here is
                // caught below and becomes the empty-string result.
                if (Path.GetExtension(file).ToLower() != ".lnk")
                {
                    throw new Exception("Supplied file must be a .LNK file");
                }

                // The stream is released when the BinaryReader in the using block is disposed,
                // because the reader owns it.
                FileStream fileStream = File.Open(file, FileMode.Open, FileAccess.Read);
                using (System.IO.BinaryReader fileReader = new BinaryReader(fileStream))
                {
                    fileStream.Seek(0x14, SeekOrigin.Begin);     // Seek to header.
                    uint flags = fileReader.ReadUInt32();        // Read header flags.
                    if ((flags & 1) == 1)
                    {                      // Bit 1 set means we have to
                                           // skip the shell item ID list.
                        fileStream.Seek(0x4c, SeekOrigin.Begin); // Seek to the end of the header.
                        uint offset = fileReader.ReadUInt16();   // Read the length of the Shell item ID list.
                        // The two-byte length was read at 0x4C, so the position is now 0x4E. The
                        // seek lands at 0x4E plus that length, the first byte after the ID list.
                        fileStream.Seek(offset, SeekOrigin.Current);       // Seek past it (to the file locator info).
                    }

                    long fileInfoStartsAt = fileStream.Position;       // Store the offset where the file info
                                                                       // structure begins.
                    uint totalStructLength = fileReader.ReadUInt32(); // read the length of the whole struct.
                    // The four-byte length has just been read, so skipping 0xC more lands at
                    // fileInfoStartsAt + 16. That is where the offset of the base path is stored.
                    fileStream.Seek(0xc, SeekOrigin.Current);      // seek to offset to base pathname.
                    uint fileOffset = fileReader.ReadUInt32();     // read offset to base pathname.
                                                                   // the offset is from the beginning of the file info struct (fileInfoStartsAt).
                    fileStream.Seek((fileInfoStartsAt + fileOffset), SeekOrigin.Begin);    // Seek to beginning of
                                                                                           // base pathname (target).
                    long pathLength = (totalStructLength + fileInfoStartsAt) - fileStream.Position - 2; // read
                                                                                                        // the base pathname. I don't need the 2 terminating nulls.
                    char[] linkTarget = fileReader.ReadChars((int)pathLength);

                    var link = new string(linkTarget);

                    // When the text contains a double null, the result is built from two parts.
                    // The first is the text before the double null. The second is whatever follows
                    // the first null after the next double backslash.
                    var begin = link.IndexOf("\0\0");
                    if (begin > -1)
                    {
                        // If no double backslash follows, IndexOf gives -1 and begin1 becomes 1.
                        // The null search then starts at index 1 of the whole text.
                        var begin1 = link.IndexOf("\\\\", begin + 2) + 2;
                        begin1 = link.IndexOf('\0', begin1) + 1;
                        string returnPath = "";
                        returnPath = link.Substring(0, begin);
                        var end1 = link.Substring(begin1);
                        // For example, "C:\a\0\0x\\\\srv\0rest" gives "C:\a" plus "rest", which is
                        // "C:\arest".
                        return returnPath + end1;
                    }
                    return link;
                }
            }
            catch
            {
                // Unreadable, truncated or non-.lnk files all come back as an empty string, so
                // callers cannot tell the failures apart.
                return "";
            }
        }

        /// <summary>
        /// Sets the menu header text for the safe-reboot entry from the localized String_RestMode.
        /// ItemToolTip is only written when the text gets shortened.
        /// </summary>
        private void GetSafeRebootHeader(ref string ItemHeader, ref string ItemToolTip)
        {

            ItemHeader = ObriTo.Properties.strings.String_RestMode;
            // Headers longer than 29 characters are cut. A 40-character text becomes its first 29
            // characters plus "...", which is 32 characters, and the full text moves to the
            // tooltip. Text of 29 characters or fewer is left whole, and the tooltip keeps its
            // incoming value.
            if (ItemHeader.Length > 29)
            {
                ItemToolTip = ItemHeader;
                ItemHeader = ItemHeader.Substring(0, 29) + "...";
            }
        }
        /// <summary>
        /// The move-to-group entry is offered only on the "enterprise" plan, with CanMoveComputers
        /// set, for a super or sub admin, and when group_info is not "-2". Every other combination,
        /// and any exception, gives false.
        /// </summary>
        private bool IsMoveVisibile(string UserPlanTye, string group_info)
        {
            try
            {
                if (UserPlanTye == "enterprise" && CanMoveComputers)
                {
                    if (App.IsSuperAdmin || App.IsSubAdmin)
                    {
                        // group_info is compared as text, so "-2" must match exactly. A value with
                        // surrounding spaces passes this test.
                        if (group_info != "-2")
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsMoveVisibile: " + ex.ToString());
            }

            return false;
        }
        /// <summary>
        /// Clear credentials applies only to other computers. At least one of two things must hold:
        /// CheckHostDescXML finds the machine name, or checkCredExits finds the machine ID.
        /// Exceptions are logged and count as false.
        /// </summary>
        private bool IsClearCredVisibile(bool IsSelfComputer, string MachineName, string MachineID)
        {
            try
            {
                if (!IsSelfComputer)
                {
                    // The short-circuit OR skips the credential lookup by ID whenever the name
                    // check already succeeded.
                    if (ObriTo.Common.CommonUtilityFunctions.CheckHostDescXML(MachineName) || checkCredExits(MachineID))
                        return true;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsClearCredVisibile: " + ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Share computer is offered only to App.IsUser accounts. The plan must not be
        /// "consumer/soho" in any letter case, the host must not be in SELFINSESSION state, and
        /// group_info must not be "-2".
        /// </summary>
        private bool IsShareComputerVisible(int MachineStatus, string group_info)
        {
            string _Username = ini.Read("Username", "DesktopIconClick");
            // The stored username becomes the second argument of this read, so each user has their
            // own plan_desc value.
            string PlanType = ini.Read("plan_desc", _Username);
            if (App.IsUser && PlanType.ToLower() != "consumer/soho" && MachineStatus != (int)MACHINE_STATUS.SELFINSESSION
                && group_info != "-2")
                return true;
            else
                return false;
        }
        private string ShareComputerHeader(Visibility ShowShareLabel)
        {
            // A visible share label means the host is already shared, so the manage text is used.
            // Both texts get a leading space.
            if (ShowShareLabel == Visibility.Visible)
                return " " + ObriTo.Properties.strings.String_ManageShareComputer;
            else
                return " " + ObriTo.Properties.strings.String_ShareComputer;
        }
        private bool IsSelfComputerInsession(int MachineStatus)
        {
            if (MachineStatus == (int)MACHINE_STATUS.SELFINSESSION)
                return true;
            else
                return false;
        }
        /// <summary>
        /// False maps to Collapsed rather than Hidden, so the element gives up its layout space
        /// instead of leaving a gap.
        /// </summary>
        private Visibility BoolToVisibility(bool bIsVisible)
        {
            try
            {
                if (bIsVisible)
                    return System.Windows.Visibility.Visible;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ AssigntoRadMenuItem: " + ex.ToString());
            }
            return System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Reselection of the Selected host based on the Online and offline state of the selectd host
        /// Item parameter is SelectedNodes top position.
        /// </summary>
        /// <param name="hostItem"></param>
        private void HostReselection(GroupListDataModel hostItem)
        {
            try
            {
                // The first block below may collapse buttons and return early. All later steps run
                // only when no viewer window matches this host.
                GroupListDataModel Item = hostItem;
                //Code to disable the button if the CoreViewer already running the host
                try
                {
                    // An empty process list gives an empty array, so the loop simply does nothing.
                    // A window with no title yields an empty string, which the length test skips.
                    string[] windowTitles = Array.ConvertAll(Process.GetProcessesByName("RPCCoreViewer"), p => p.MainWindowTitle);
                    if (windowTitles != null)
                    {
                        foreach (string title in windowTitles)
                        {
                            if (title != null && title.Length > 11)
                            {
                                // The last 11 characters of each viewer title are dropped and the
                                // rest is compared with the machine name. A 20-character title,
                                // for example, is compared as its first 9 characters. Titles of 11
                                // characters or fewer are ignored.
                                string gettitle = title.Substring(0, title.Length - 11);
                                if (!string.IsNullOrEmpty(gettitle))
                                {
                                    if (!string.IsNullOrEmpty(Item.MachineName))
                                    {
                                        if (gettitle == Item.MachineName)
                                        {
                                            // A host already open in a viewer loses its connect,
                                            // key and file-transfer buttons.
                                            Item.ShowConnectButton = Visibility.Collapsed;
                                            Item.ShowKeyButton = Visibility.Collapsed;
                                            Item.ShowFTButton = Visibility.Collapsed;
                                            string _Username = ini.Read("Username", "DesktopIconClick");
                                            string FTAllowed = string.Empty;
                                            FTAllowed = ini.Read("FTAllowed", _Username);
                                            // This return leaves the whole method. Status text,
                                            // context-menu arrow and end-session settings are not
                                            // refreshed for a host that has a viewer open.
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed process query is only logged. Reselection then goes on as if no
                    // viewer were open.
                    RPCSuiteLog.WriteLogFile("Exception @ checking if same coreviewer running: " + ex.ToString());
                }
                //End Code 
                if (Item != null && SelectedNodes.Count == 1)
                {
                    if (Item.MachineStatus == (int)MACHINE_STATUS.ONLINE || Item.MachineStatus == (int)MACHINE_STATUS.SELFINSESSION)
                    {
                        ShowBackupButtonOnMouseOver(Item);
                    }
                    // The status line is shown for every message except the self-computer notice.
                    // The comparison uses the exact text, including its typographic apostrophe.
                    if (!string.IsNullOrEmpty(Item.ConnectionStatus) && Item.ConnectionStatus.Trim() != "You’re on this computer!")
                        Item.ShowConnectionStatus = Visibility.Visible;

                    if (!string.IsNullOrEmpty(Item.MachineName))
                    {
                        Item.IsItemSelected = true;
                        if (Item.ConnectionStatus == "Enter a valid key")
                        {
                            // The invalid-key message is dropped on reselection, which lets the
                            // empty-status checks below treat the host as ready.
                            Item.ConnectionStatus = string.Empty;
                        }

                        #region IsOnline
                        // An online host with no pending status message gets its context menu,
                        // arrow and connect button.
                        if (Item.IsOnline && string.IsNullOrEmpty(Item.ConnectionStatus))
                        {
                            Item.ShowContextMenu = Visibility.Visible;
                            if (Item.ContextMenuArrowButton == Visibility.Collapsed)
                                Item.ContextMenuArrowButton = Visibility.Visible;
                            Item.ShowConnectButton = Visibility.Visible;
                            string _Username = ini.Read("Username", "DesktopIconClick");
                            string FTAllowed = string.Empty;
                            FTAllowed = ini.Read("FTAllowed", _Username);
                            // FTAllowed set to "1" or missing shows file transfer. Any other value
                            // uses Hidden, which keeps the button's space in the row.
                            if (FTAllowed == "1" || string.IsNullOrEmpty(FTAllowed))
                                Item.ShowFTButton = Visibility.Visible;
                            else
                                Item.ShowFTButton = Visibility.Hidden;

                            if (Item.ShowEndSession == Visibility.Visible)
                            {
                                int MachineVersion = Convert.ToInt32(Item.HostVersion.Replace(".", ""));
                                if ((Item.MachineOS == (int)GUZOSTYPE.Windows && MachineVersion >= 7663) ||
                                    (Item.MachineOS == (int)GUZOSTYPE.Mac && MachineVersion >= 7710) ||
                                    (Item.MachineOS == (int)GUZOSTYPE.Linux && MachineVersion >= 460))
                                {
                                    // Hosts at or above their OS's limit use the newer end-session
                                    // flow. Linux hosts whose OS detail contains "-cli" also lose
                                    // file transfer.
                                    Item.ShowOldEndSession = System.Windows.Visibility.Collapsed;
                                    if (Item.MachineOS == (int)GUZOSTYPE.Linux)
                                    {
                                        if (Item.HostOSDetail.Contains("-cli"))
                                            Item.ShowFTButton = Visibility.Hidden;
                                    }
                                }
                                else//enable end session for Old MAC version..
                                {
                                    // Below the limit, the host keeps only the older end-session
                                    // option. Connect, file transfer and key are collapsed, and
                                    // the older option is shown unless this is the user's own
                                    // computer.
                                    Item.ShowConnectButton = Visibility.Collapsed;
                                    Item.ShowFTButton = Visibility.Collapsed;
                                    Item.ShowKeyButton = Visibility.Collapsed;
                                    if (Item.SelfComputer != Visibility.Visible)
                                        Item.ShowOldEndSession = System.Windows.Visibility.Visible;
                                }

                            }

                            // For every role except App.IsUser, the key button follows
                            // AllowPasswordChange. Users keep whatever the earlier steps set.
                            if (!App.IsUser)
                            {
                                if (Item.AllowPasswordChange == "1")
                                    Item.ShowKeyButton = Visibility.Visible;
                                else
                                    Item.ShowKeyButton = Visibility.Collapsed;
                            }

                            // The user's own computer never shows connect, file transfer or key,
                            // whatever the earlier steps set.
                            if (Item.SelfComputer == Visibility.Visible)
                            {
                                Item.ShowConnectButton = Visibility.Collapsed;
                                Item.ShowFTButton = Visibility.Collapsed;
                                Item.ShowKeyButton = Visibility.Collapsed;
                                ShowBackupButtonOnMouseOver(Item);
                            }
                        }
                        #endregion

                        #region MachineStatus - Insession
                        // In-session hosts are handled separately from IsOnline. A host can pass
                        // through both blocks, and the later one's settings win.
                        if (Item.MachineStatus == (int)MACHINE_STATUS.SELFINSESSION)
                        {
                            Item.ShowEndSession = Visibility.Visible;
                            // ShowEndSession was set just above, so this test always passes and
                            // every in-session host goes through the version check.
                            if (Item.ShowEndSession == Visibility.Visible)
                            {
                                int MachineVersion = Convert.ToInt32(Item.HostVersion.Replace(".", ""));
                                if ((Item.MachineOS == (int)GUZOSTYPE.Windows && MachineVersion >= 7663) ||
                                    (Item.MachineOS == (int)GUZOSTYPE.Mac && MachineVersion >= 7710) ||
                                    (Item.MachineOS == (int)GUZOSTYPE.Linux && MachineVersion >= 460))
                                {
                                    // For other computers at a supported version, the action
                                    // buttons come back only when no status message is pending.
                                    if (Item.SelfComputer != Visibility.Visible)
                                    {
                                        Item.ShowOldEndSession = System.Windows.Visibility.Collapsed;
                                        if (string.IsNullOrEmpty(Item.ConnectionStatus))
                                        {
                                            if (Item.ContextMenuArrowButton == Visibility.Collapsed)
                                                Item.ContextMenuArrowButton = Visibility.Visible;

                                            Item.ShowConnectButton = Visibility.Visible;
                                            ShowBackupButtonOnMouseOver(Item);
                                            string _Username = ini.Read("Username", "DesktopIconClick");
                                            string FTAllowed = string.Empty;
                                            FTAllowed = ini.Read("FTAllowed", _Username);
                                            if (FTAllowed == "1" || string.IsNullOrEmpty(FTAllowed))
                                                Item.ShowFTButton = Visibility.Visible;
                                            else
                                                Item.ShowFTButton = Visibility.Hidden;

                                            if (Item.AllowPasswordChange == "1")
                                                Item.ShowKeyButton = Visibility.Visible;
                                            else
                                                Item.ShowKeyButton = Visibility.Collapsed;
                                        }
                                    }

                                }
                                else//enable end session for Old versions which does not support..
                                {
                                    if (Item.SelfComputer != Visibility.Visible)
                                        Item.ShowOldEndSession = System.Windows.Visibility.Visible;
                                }

                                // Outside the enterprise plan, in-session hosts lose the arrow
                                // here. The admin check right after can still turn it back on.
                                if (GetUserPlanTye() != "enterprise")
                                    Item.ContextMenuArrowButton = System.Windows.Visibility.Collapsed;
                            }

                            // For admins, CanMoveComputers alone decides the arrow at this point,
                            // overriding the plan check above.
                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                if (CanMoveComputers)
                                    Item.ContextMenuArrowButton = System.Windows.Visibility.Visible;
                                else
                                    Item.ContextMenuArrowButton = Visibility.Collapsed;

                            }

                            // The user's own in-session computer never offers end session. Other
                            // computers with an empty status get the action buttons again,
                            // followed by the same version check.
                            if (Item.SelfComputer == Visibility.Visible)
                            {
                                Item.ShowEndSession = Visibility.Collapsed;
                                RPCSuiteLog.WriteLogFile("EndSession Button Collapsed, since it' a selfcomputer");
                            }
                            else if (string.IsNullOrEmpty(Item.ConnectionStatus) && Item.SelfComputer != Visibility.Visible)//enable connect,FT button only for remote computers alone.
                            {
                                // ShowFTButton is made visible and then immediately set again from
                                // FTAllowed, so the FTAllowed rule has the final word.
                                Item.ShowConnectButton = Visibility.Visible;
                                Item.ShowFTButton = Visibility.Visible;
                                ShowBackupButtonOnMouseOver(Item);
                                string _Username = ini.Read("Username", "DesktopIconClick");
                                string FTAllowed = string.Empty;
                                FTAllowed = ini.Read("FTAllowed", _Username);
                                if (FTAllowed == "1" || string.IsNullOrEmpty(FTAllowed))
                                    Item.ShowFTButton = Visibility.Visible;
                                else
                                    Item.ShowFTButton = Visibility.Hidden;

                                if (Item.AllowPasswordChange == "1")
                                    Item.ShowKeyButton = Visibility.Visible;
                                else
                                    Item.ShowKeyButton = Visibility.Collapsed;

                                if (Item.ShowEndSession == Visibility.Visible)
                                {
                                    int MachineVersion = Convert.ToInt32(Item.HostVersion.Replace(".", ""));
                                    if ((Item.MachineOS == (int)GUZOSTYPE.Windows && MachineVersion >= 7663) ||
                                           (Item.MachineOS == (int)GUZOSTYPE.Mac && MachineVersion >= 7710) ||
                                        (Item.MachineOS == (int)GUZOSTYPE.Linux && MachineVersion >= 460))
                                    {
                                        Item.ShowOldEndSession = System.Windows.Visibility.Collapsed;
                                        if (Item.MachineOS == (int)GUZOSTYPE.Linux)
                                        {
                                            if (Item.HostOSDetail.Contains("-cli"))
                                                Item.ShowFTButton = Visibility.Hidden;
                                        }
                                    }
                                    else
                                    {
                                        Item.ShowConnectButton = Visibility.Collapsed;
                                        Item.ShowFTButton = Visibility.Collapsed;
                                        Item.ShowKeyButton = Visibility.Collapsed;
                                        if (Item.SelfComputer != Visibility.Visible)
                                            Item.ShowOldEndSession = System.Windows.Visibility.Visible;
                                    }
                                }

                            }
                        }

                        #endregion MachineStatus - Insession
                        // Admins always get the arrow for online or offline hosts that have no
                        // pending status.
                        if (App.IsSuperAdmin || App.IsSubAdmin)
                        {
                            if (Item.MachineStatus == (int)MACHINE_STATUS.ONLINE || Item.MachineStatus == (int)MACHINE_STATUS.OFFLINE)
                            {
                                if ((string.IsNullOrEmpty(Item.ConnectionStatus) && Item.ContextMenuArrowButton == Visibility.Collapsed))
                                {
                                    Item.ContextMenuArrowButton = Visibility.Visible;
                                }
                            }

                        }
                        // The user's own online computer gets the arrow. The next test does the
                        // same without requiring an empty status, so a status message does not
                        // remove it.
                        if (Item.MachineStatus == (int)MACHINE_STATUS.ONLINE && Item.SelfComputer == Visibility.Visible && string.IsNullOrEmpty(Item.ConnectionStatus) && Item.ContextMenuArrowButton == Visibility.Collapsed)
                        {
                            Item.ContextMenuArrowButton = Visibility.Visible;
                        }


                        if (Item.MachineStatus == (int)MACHINE_STATUS.ONLINE && Item.SelfComputer == Visibility.Visible && Item.ContextMenuArrowButton == Visibility.Collapsed)
                        {
                            Item.ContextMenuArrowButton = Visibility.Visible;
                        }

                        // For enterprise in-session hosts with no status, the arrow for admins
                        // again follows CanMoveComputers. For everyone else it follows the same
                        // per-OS version limits used above.
                        if (Item.MachineStatus == (int)MACHINE_STATUS.SELFINSESSION && string.IsNullOrEmpty(Item.ConnectionStatus)
                            && GetUserPlanTye() == "enterprise")
                        {
                            if (App.IsSuperAdmin || App.IsSubAdmin)
                            {
                                if (CanMoveComputers)
                                    Item.ContextMenuArrowButton = Visibility.Visible;
                                else
                                    Item.ContextMenuArrowButton = Visibility.Collapsed;
                                Item.ConnectionStatus = string.Empty;
                            }
                            else//For FT / OLD GO endpoints
                            {
                                // The version is converted again here. A non-numeric HostVersion
                                // ends the method through the outer catch, leaving the remaining
                                // steps undone.
                                int MachineVersion = Convert.ToInt32(Item.HostVersion.Replace(".", ""));
                                if ((Item.MachineOS == (int)GUZOSTYPE.Windows && MachineVersion >= 7663) ||
                                    (Item.MachineOS == (int)GUZOSTYPE.Mac && MachineVersion >= 7710) ||
                                        (Item.MachineOS == (int)GUZOSTYPE.Linux && MachineVersion >= 460))
                                {
                                    if (Item.ContextMenuArrowButton == Visibility.Collapsed)
                                        Item.ContextMenuArrowButton = Visibility.Visible;

                                }
                                else
                                    Item.ContextMenuArrowButton = Visibility.Collapsed;

                            }
                        }

                        // Offline hosts always get the arrow, except for sub-users, who lose it
                        // right after.
                        if (Item.MachineStatus == (int)MACHINE_STATUS.OFFLINE && Item.ContextMenuArrowButton == Visibility.Collapsed)
                        {
                            Item.ContextMenuArrowButton = Visibility.Visible;
                        }

                        if (Item.MachineStatus == (int)MACHINE_STATUS.OFFLINE)
                        {
                            Item.ContextMenuArrowButton = Visibility.Visible;
                            if (App.IsSubUser)
                            {
                                Item.ContextMenuArrowButton = Visibility.Collapsed;
                            }
                        }

                        // Linux hosts not in session lose file transfer below version 460 or when
                        // the OS detail contains "-cli". For example, "4.5.9" becomes 459, which
                        // is below the limit.
                        if (Item.MachineOS == (int)GUZOSTYPE.Linux && Item.MachineStatus != (int)MACHINE_STATUS.SELFINSESSION)
                        {
                            int MachineOSVersion = Convert.ToInt32(Item.HostVersion.Replace(".", ""));
                            if (MachineOSVersion < 460 || Item.HostOSDetail.Contains("-cli"))
                            {
                                Item.ShowFTButton = Visibility.Hidden;
                            }
                        }

                        // Linux hosts hide the arrow from sub-users, but an online one with no
                        // status still keeps its connect button.
                        if (Item.MachineOS == (int)GUZOSTYPE.Linux && App.IsSubUser)
                        {
                            Item.ContextMenuArrowButton = Visibility.Collapsed;
                            if (Item.MachineStatus == (int)MACHINE_STATUS.ONLINE && string.IsNullOrEmpty(Item.ConnectionStatus))
                            {
                                Item.ShowConnectButton = Visibility.Visible;
                            }
                        }

                        // This runs after the Linux sub-user rule. An in-session host that passes
                        // VersionCheckForNewSettings can therefore get its arrow back even in that
                        // case.
                        if (Item.MachineStatus == (int)MACHINE_STATUS.SELFINSESSION )
                        {
                            if (VersionCheckForNewSettings(Item.HostVersion, Item.MachineOS.ToString()) && Item.ContextMenuArrowButton == Visibility.Collapsed)
                                Item.ContextMenuArrowButton = Visibility.Visible;
                        }

                        //This is to Disable the button for the CoreViewer already running host
                        try
                        {
                            // The viewer check runs again, last of all, so a host that opened in a
                            // viewer while this method ran ends with its buttons collapsed. This
                            // overrides every setting above.
                            string[] windowTitles = Array.ConvertAll(Process.GetProcessesByName("RPCCoreViewer"), p => p.MainWindowTitle);
                            if (windowTitles != null)
                            {
                                foreach (string title in windowTitles)
                                {
                                    if (title != null && title.Length > 11)
                                    {
                                        string gettitle = title.Substring(0, title.Length - 11);
                                        if (!string.IsNullOrEmpty(gettitle))
                                        {
                                            if (!string.IsNullOrEmpty(Item.MachineName))
                                            {
                                                if (gettitle == Item.MachineName)
                                                {
                                                    Item.ShowConnectButton = Visibility.Collapsed;
                                                    Item.ShowKeyButton = Visibility.Collapsed;
                                                    Item.ShowFTButton = Visibility.Collapsed;
                                                    string _Username = ini.Read("Username", "DesktopIconClick");
                                                    string FTAllowed = string.Empty;
                                                    FTAllowed = ini.Read("FTAllowed", _Username);
                                                    // File transfer ends up Hidden instead of Collapsed
                                                    // only for Linux "-cli" hosts when FTAllowed is set
                                                    // to a value other than "1". The version converted
                                                    // just below is not used, but non-numeric text there
                                                    // still throws into the catch that follows.
                                                    if (FTAllowed != "1")
                                                        if (!string.IsNullOrEmpty(FTAllowed))
                                                            if (Item.MachineOS == (int)GUZOSTYPE.Linux)
                                                            {
                                                                int MachineOSVersion = Convert.ToInt32(Item.HostVersion.Replace(".", ""));
                                                                if (Item.HostOSDetail.Contains("-cli"))
                                                                {
                                                                    Item.ShowFTButton = Visibility.Hidden;
                                                                }
                                                            }
                                                    // Only the first matching viewer window is acted on.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged only. The button settings made earlier in the method stay in
                            // place.
                            RPCSuiteLog.WriteLogFile("Exception @ checking if same coreviewer running: " + ex.ToString());
                        }
                        //End Code
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion Methods      

        #region Context Menu Button Events 
        /// <summary>
        /// Opens the host's down-arrow context menu when the account allows it, otherwise shows the
        /// upgrade dialog. Which menu entries and separators appear is worked out fresh on each
        /// click from the clicked host's data.
        /// </summary>
        private void ContextMenuArrowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string AccountStatus = string.Empty;
                // Both values are read from ini on every click, so changes to them take effect
                // without a restart.
                AccountStatus = ini.Read("AccountStatus", "General Settings");

                string FreeTrialDays = string.Empty;
                // The key name "FreeTrailDays" is read under the stored username, so each user has
                // their own value.
                FreeTrialDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                // An empty or missing status passes this test. Only the exact value "S" sends the
                // click to the upgrade dialog.
                if (AccountStatus != "S" || string.IsNullOrEmpty(AccountStatus))
                {
                    // A trial-days value of "0" also blocks the menu. Any other value, empty
                    // included, lets it open.
                    if (FreeTrialDays != "0")
                    {
                        // The resource menu becomes the window's ContextMenu before the clicked
                        // item is known. It stays assigned even if the item check below returns
                        // early.
                        this.ContextMenu = (ContextMenu)this.Resources["DownArrowContextMenu"];
                        this.ContextMenu.HorizontalOffset = 20;
                        #region UnselectOthers

                        // The clicked element's DataContext identifies the host. A source that is
                        // not a FrameworkElement causes a null dereference, which the outer catch
                        // logs.
                        ContextMenuClickedItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                        // A click whose DataContext is not a GroupListDataModel does nothing
                        // further. The menu does not open and the upgrade dialog is not shown.
                        if (ContextMenuClickedItem == null) return;

                        // Every other host in every group loses its action buttons, arrow and
                        // selection, so only the clicked host looks active while the menu is open.
                        // ToList takes snapshots, so the changes do not disturb the loops.
                        Ent_ObsColGrpHostListData.ToList().ForEach(x =>
                        {
                            x.Children.ToList().Where(z => z != ContextMenuClickedItem).ToList().ForEach(y =>
                            {
                                y.ShowConnectButton = Visibility.Collapsed;
                                y.ShowFTButton = Visibility.Collapsed;
                                y.ContextMenuArrowButton = Visibility.Collapsed;
                                y.ShowKeyButton = Visibility.Collapsed;
                                y.IsSelected = false;
                            });
                        });

                        #endregion UnselectOthers

                        #region Variables

                        bool bIsSelfComputer = false;
                        int MachineStatus = ContextMenuClickedItem.MachineStatus;
                        int MachineOS = ContextMenuClickedItem.MachineOS;
                        string UserPlanTye = GetUserPlanTye();
                        string MachineName = ContextMenuClickedItem.MachineName;
                        string MachineID = ContextMenuClickedItem.MachineID;
                        string group_info = ContextMenuClickedItem.group_info;

                        if (ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                        { bIsSelfComputer = true; }

                        // Non-numeric version text leaves MachineOSVersionInt at 0 through
                        // TryParse instead of throwing. A null HostVersion would still throw at
                        // Replace.
                        string MachineOSVersion = ContextMenuClickedItem.HostVersion.Replace(".", "");
                        int MachineOSVersionInt = 0; int.TryParse(MachineOSVersion, out MachineOSVersionInt);

                        int MacOSVersionInt = 0;
                        // MacOSVersionInt is filled from HostOSDetail only for Windows hosts.
                        // Unparsable detail text leaves it at 0.
                        if (MachineOS == (int)GUZOSTYPE.Windows)
                        {
                            try
                            {
                                MacOSVersionInt = Convert.ToInt32(ContextMenuClickedItem.HostOSDetail.Replace(".", ""));
                            }
                            catch (Exception)
                            {
                            }
                        }
                        string HostOSDetail = ContextMenuClickedItem.HostOSDetail;

                        bool bIsPersonalKeyVisible = false;
                        bool bIsRenameVisible = false;
                        bool bIsRemoveVisible = false;
                        bool bIsRRVisible = false;
                        bool bIsSafeRRVisible = false;
                        bool bIsMoveVisible = false;
                        // Comments starts visible and is hidden later only for the share-computer
                        // group. The comments separator likewise starts visible and is then
                        // recomputed.
                        bool bIsComments = true;
                        bool bIsClearCredVisible = false;
                        bool bIsShareComputerVisible = false;
                        bool bIsShortCutVisible = false;
                        bool bbIsCreateNewComputerShortcut = false;
                        bool bIsBackUpDesktopShortcut = false;
                        bool bIsOpenInServerShortcut = false;
                        bool bIsOpenLocationShortcut = false;
                        bool bIsDisableNowVisible = false;
                        bool bbIsCommonSeparator = true;

                        bool bbIsPKSeparator = false;
                        bool bbIsRRSeparator = false;
                        bool bbIsDisbleNowSeparator = false;
                        bool bbIsRemoveSeparator = false;

                        string strHeaderPK = string.Empty;
                        string strToolTipPK = string.Empty;

                        string strHeaderSafeRR = string.Empty;
                        string strToolTipSafeRR = string.Empty;

                        string strHeaderSC = string.Empty;
                        string strToolTipSC = string.Empty;

                        #endregion Variables

                        // The menu entries are only configured when the resource lookup produced a
                        // menu. A failure inside is logged, and the opening logic further down
                        // still runs.
                        if (this.ContextMenu != null)
                        {
                            // IsSelected marks the host while its menu is open. The other hosts
                            // were cleared above.
                            ContextMenuClickedItem.IsSelected = true;
                            #region EnableDisableContextMenu
                            try
                            {
                                #region MenuVisibility
                                bIsPersonalKeyVisible = IsPersonalKeyVisibile(bIsSelfComputer, MachineStatus, group_info);
                                bIsRenameVisible = IsRenameVisibile(bIsSelfComputer, MachineStatus, MachineOS, group_info);
                                bIsRemoveVisible = IsRemoveVisibile(bIsSelfComputer, MachineStatus, MachineOS, group_info);

                                // Reboot and safe reboot both depend on the parsed host version
                                // and the Windows detail number. Zeros from failed parsing go into
                                // the checks as they are.
                                bIsRRVisible = IsRebootVisibile(bIsSelfComputer, MachineStatus, MachineOS, MachineOSVersionInt, MacOSVersionInt, HostOSDetail);

                                bIsSafeRRVisible = IsSafeRebootVisibile(bIsSelfComputer, MachineStatus, MachineOS, MachineOSVersionInt, MacOSVersionInt);

                                bIsMoveVisible = IsMoveVisibile(UserPlanTye, group_info);

                                bIsClearCredVisible = IsClearCredVisibile(bIsSelfComputer, MachineName, MachineID);

                                // Shortcut entries are considered only when not running on Windows
                                // 7 and when the machine name has no Windows special characters.
                                // Otherwise all four shortcut flags stay false.
                                if (!IsWindows7() && !Utilities.IsWindowsSpecialChar(ContextMenuClickedItem.MachineName))
                                    IsShortCutVisible(ContextMenuClickedItem, bIsSelfComputer, MachineStatus, out bIsBackUpDesktopShortcut, out bIsOpenLocationShortcut, out bIsOpenInServerShortcut, out bbIsCreateNewComputerShortcut);

                                bIsDisableNowVisible = IsDisableNowVisibile(bIsSelfComputer, MachineStatus);

                                // The shortcut submenu is shown if any one of its four entries
                                // applies.
                                if (bIsBackUpDesktopShortcut || bIsOpenLocationShortcut || bIsOpenInServerShortcut || bbIsCreateNewComputerShortcut)
                                {
                                    bIsShortCutVisible = true;
                                }

                                double dbWidth = 0;
                                // The shared width is computed while bIsComments is still true.
                                // Hiding comments for shared computers further down does not
                                // change the width.
                                dbWidth = GetCommonContextMenuWidth(bIsPersonalKeyVisible, bIsRemoveVisible, bIsRenameVisible, bIsRRVisible, bIsSafeRRVisible, bIsMoveVisible, bIsClearCredVisible,
                                    bIsShareComputerVisible, bIsShortCutVisible, bIsDisableNowVisible, bIsComments);

                                // The personal-key separator goes above the reboot entries only
                                // when a reboot entry and at least one of the listed entries are
                                // both visible.
                                if ((bIsRRVisible || bIsSafeRRVisible) &&
                                    (bIsPersonalKeyVisible || bIsRenameVisible || bIsMoveVisible ||
                                    bIsBackUpDesktopShortcut || bIsOpenLocationShortcut ||
                                     bIsShareComputerVisible))
                                {
                                    bbIsPKSeparator = true;
                                }

                                // The reboot separator appears only when a reboot entry is
                                // followed by clear credentials or remove.
                                if ((bIsClearCredVisible || bIsRemoveVisible) &&
                                    (bIsRRVisible || bIsSafeRRVisible))
                                    bbIsRRSeparator = true;

                                // The disable-now separator needs disable-now and at least one of
                                // key, rename, move or remove.
                                if (bIsDisableNowVisible &&
                                    (bIsPersonalKeyVisible || bIsRenameVisible || bIsMoveVisible || bIsRemoveVisible))
                                    bbIsDisbleNowSeparator = true;

                                // The remove separator needs both disable-now and remove, plus one
                                // of key, rename or move.
                                if (bIsDisableNowVisible && bIsRemoveVisible &&
                                    (bIsPersonalKeyVisible || bIsRenameVisible || bIsMoveVisible))
                                    bbIsRemoveSeparator = true;

                                // These two steps set the comments separator to true exactly when
                                // reboot or remove is visible. For example, reboot hidden and
                                // remove shown gives false at the first step and true at the
                                // second.
                                if (!bIsRRVisible) bbIsCommonSeparator = false;
                                else if (!bIsRemoveVisible) bbIsCommonSeparator = false;

                                if (bIsRRVisible || bIsRemoveVisible) bbIsCommonSeparator = true;

                                // When the personal-key separator is showing and there is no
                                // shortcut or share entry, the comments separator is dropped.
                                if (!(bIsShortCutVisible || bIsShareComputerVisible) && bbIsPKSeparator)
                                {
                                    bbIsCommonSeparator = false;
                                }

                                // The user's own computer never shows the comments separator.
                                if (ContextMenuClickedItem.SelfComputer == Visibility.Visible)
                                    bbIsCommonSeparator = false;

                                // Hosts in the share-computer group, matched by localized group
                                // name or by group_info "-2", lose both the comments entry and its
                                // separator.
                                if (ContextMenuClickedItem.CurrentGroupName == ObriTo.Properties.strings.ShareComputer || ContextMenuClickedItem.group_info.Trim() == "-2")
                                {
                                    bIsComments = false;
                                    bbIsCommonSeparator = false;
                                }

                                // Menu items and separators are matched by their Name, so renaming
                                // them in the resource breaks this mapping. Unknown names are left
                                // as they are.
                                foreach (object obj in this.ContextMenu.Items)
                                {
                                    MenuItem ContextItem = obj as MenuItem;
                                    if (ContextItem != null)
                                    {
                                        switch (ContextItem.Name)
                                        {
                                            case "DownArrowContextMenuPersonalKey":
                                                AssigntoRadMenuItem(ref ContextItem, bIsPersonalKeyVisible, dbWidth);
                                                // The personal-key header text depends on the host's
                                                // AllowPasswordChange value. Only the header is
                                                // applied here, and the tooltip text is not used.
                                                if (bIsPersonalKeyVisible)
                                                {
                                                    #region ModifyPersonalKeyHeader
                                                    strHeaderPK = string.Empty;
                                                    strToolTipPK = string.Empty;
                                                    GetPersonalKeyHeader(ContextMenuClickedItem.AllowPasswordChange, ref strHeaderPK, ref strToolTipPK);
                                                    ContextItem.Header = strHeaderPK;
                                                    #endregion ModifyPersonalKeyHeader
                                                }
                                                break;
                                            case "DownArrowContextMenuRename":
                                                AssigntoRadMenuItem(ref ContextItem, bIsRenameVisible, dbWidth);
                                                break;
                                            case "DownArrowContextMenuRemove":
                                                AssigntoRadMenuItem(ref ContextItem, bIsRemoveVisible, dbWidth);
                                                break;
                                            case "DownArrowContextMenuRemoteReboot":
                                                AssigntoRadMenuItem(ref ContextItem, bIsRRVisible, dbWidth);
                                                break;
                                            case "DownArrowContextMenuRemoteRebootSafe":
                                                AssigntoRadMenuItem(ref ContextItem, bIsSafeRRVisible, dbWidth);
                                                break;
                                            case "DownArrowContextMenuAssignGroup":
                                                AssigntoRadMenuItem(ref ContextItem, bIsMoveVisible, dbWidth);
                                                break;
                                            case "DownArrowContextMenuComments":
                                                AssigntoRadMenuItem(ref ContextItem, bIsComments, dbWidth);
                                                break;
                                            case "DownArrowContextMenuClearCredentials":
                                                AssigntoRadMenuItem(ref ContextItem, bIsClearCredVisible, dbWidth);
                                                break;
                                            case "DownArrowContextMenuSettings":
                                                // Settings is always disabled and collapsed in this
                                                // menu.
                                                ContextItem.IsEnabled = false;
                                                ContextItem.Visibility = Visibility.Collapsed;
                                                break;
                                            case "DownArrowContextMenuShareComputer":
                                                AssigntoRadMenuItem(ref ContextItem, bIsShareComputerVisible, dbWidth);
                                                if (bIsShareComputerVisible)
                                                {
                                                    // A visible share label switches the header to the
                                                    // manage text.
                                                    ContextItem.Header = ShareComputerHeader(ContextMenuClickedItem.ShowShareLabel);
                                                }
                                                break;
                                            case "ContextMenuShortcut":
                                                // The shortcut entry's submenu and visibility are
                                                // set by ShoworHideDesktopShortcutMenu, whose
                                                // returned MenuItem replaces the local reference.
                                                ContextItem = ShoworHideDesktopShortcutMenu(ContextMenuClickedItem, bIsShortCutVisible, bIsBackUpDesktopShortcut,
                                                    bIsOpenLocationShortcut, bIsOpenInServerShortcut, bbIsCreateNewComputerShortcut, dbWidth, ContextItem);
                                                break;
                                            case "DownArrowContextMenuDisableNow":
                                                AssigntoRadMenuItem(ref ContextItem, bIsDisableNowVisible, dbWidth);
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        Separator ContextItemSep = obj as Separator;
                                        if (ContextItemSep != null)
                                        {
                                            switch (ContextItemSep.Name)
                                            {
                                                case "PersonalKeySeparator":
                                                    AssigntoRadMenuSeparator(ref ContextItemSep, bbIsPKSeparator, dbWidth);
                                                    break;
                                                case "RRSeparator":
                                                    AssigntoRadMenuSeparator(ref ContextItemSep, bbIsRRSeparator, dbWidth);
                                                    break;
                                                case "ShortcutSeparator":
                                                    // This separator is only ever turned on here. When
                                                    // neither flag applies it is left unchanged from the
                                                    // previous opening.
                                                    if (bIsOpenInServerShortcut || bbIsCreateNewComputerShortcut)
                                                        AssigntoRadMenuSeparator(ref ContextItemSep, true, dbWidth);
                                                    break;
                                                case "DisableNowSeparator":
                                                    AssigntoRadMenuSeparator(ref ContextItemSep, bbIsDisbleNowSeparator, dbWidth);
                                                    break;
                                                case "RemoveSeparator":
                                                    AssigntoRadMenuSeparator(ref ContextItemSep, bbIsRemoveSeparator, dbWidth);
                                                    break;
                                                case "CommentsSeparator":
                                                    AssigntoRadMenuSeparator(ref ContextItemSep, bbIsCommonSeparator, dbWidth);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                                #endregion MenuVisibility
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Exception on down arrow context menyu click: " + ex.ToString());
                            }
                            #endregion EnableDisableContextMenu
                        }

                        // The background follows IsItemSelected, which HostReselection sets,
                        // rather than the IsSelected flag set above.
                        if (ContextMenuClickedItem.IsItemSelected)
                            ContextMenuClickedItem.GridBgColour = "#c5eaf8"; //SELECTED HOST BACKGROUND COLOUR
                        else
                            ContextMenuClickedItem.GridBgColour = "#eaeef2"; //NORMAL HOST BACKGROUND COLOUR

                        // When no entry at all is visible, the click is marked handled and the
                        // menu is closed rather than opened empty. Share computer is not part of
                        // this test.
                        if (!(bIsPersonalKeyVisible || bIsRemoveVisible || bIsRenameVisible || bIsRRVisible || bIsSafeRRVisible ||
                            bIsMoveVisible || bIsClearCredVisible || bIsShortCutVisible
                            || bIsDisableNowVisible || bIsComments))
                        {
                            e.Handled = true;
                            this.ContextMenu.IsOpen = false;
                        }
                        else
                        {
                            this.ContextMenu.IsOpen = true;
                        }
                        // Returning here means the upgrade dialog below is reached only when the
                        // account or trial check fails.
                        return;
                    }
                }

                // The upgrade dialog appears only when bPopupOpned is false.
                if (bPopupOpned == false)
                {
                    UpgradeBox objUpgradeBox = new UpgradeBox(this) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    // The window is dimmed while the modal dialog is shown. ShowDialog blocks
                    // until the dialog closes, and then the opacity is restored.
                    this.Opacity = 0.3;
                    objUpgradeBox.ShowDialog();
                    objUpgradeBox.Opacity = 1;
                    this.Opacity = 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler is logged and the click is otherwise ignored.
                RPCSuiteLog.WriteLogFile("E @ ContextMenuArrowButton_Click: " + ex.ToString());
            }
        }
        #endregion Context Menu Button Events 
    }
}
