/*
 * Manages desktop .lnk shortcuts that launch a separate shortcut executable for a remote host, and
 * serves the named-event exchange through which that executable asks this app to connect or
 * cancel. Creating or deleting a link first reads every desktop link's arguments, a pipe-separated
 * record of machine ID, host name, login value, host topic and link type, and compares them with
 * the request; links are written through the WSH COM shortcut object. AwaitStartConnectingEvent
 * loops on a global start event, reads each request from the configuration file, and hands it to
 * StartNewConnection on a new STA thread. StartNewConnection waits for the host lists, starts a
 * per-host cancel listener thread, then replies to the shortcut process by setting named events
 * whose names end in the machine ID. Listener threads share a lock-guarded dictionary of
 * cancellation sources and read their own token through a thread-static field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Windows.Input;
using Newtonsoft.Json;
using GalviRio.CommonClasses;
using GalviRio.Properties;

namespace GalviRio.CommonClasses
{
    class ShortcutFeatureMethods
    {
        /// <summary>
        /// Called after a link for a special-character host name has been renamed into place, so
        /// the shell picks up the change.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Guards creation of the single instance in GetInstance.
        /// </summary>
        private static object _lockObject = new object();
        private static ShortcutFeatureMethods instance = null;
        // One cancel listener per machine, proxy topic and scheduler ID. A newer listener for the
        // same key replaces the older one.
        private static readonly object _closeListenerLock = new object();
        /// <summary>
        /// Keys are "machineID|proxyTopic|schedulerID" as built in StartNewConnection; each value
        /// is the source whose token the matching AwaitForCloseFromShortcutEvent thread waits on.
        /// Touch it only under _closeListenerLock, because several StartNewConnection threads can
        /// run at the same time.
        /// </summary>
        private static Dictionary<string, CancellationTokenSource> _closeListeners = new Dictionary<string, CancellationTokenSource>();
        /// <summary>
        /// Each thread has its own copy: the listener thread started in StartNewConnection assigns
        /// it before calling AwaitForCloseFromShortcutEvent, so concurrent listeners never see each
        /// other's token. On a thread that never assigned it, it is the default token, which is
        /// never cancelled.
        /// </summary>
        [ThreadStatic]
        private static CancellationToken _closeListenerToken;
        /// <summary>
        /// Private, so the only instance is the one handed out by GetInstance.
        /// </summary>
        private ShortcutFeatureMethods()
        {

        }

        /// <summary>
        /// Double-checked locking: the unlocked null test skips the lock once the instance exists,
        /// and the second test inside the lock stops two threads that both saw null from building
        /// two instances.
        /// </summary>
        public static ShortcutFeatureMethods GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new ShortcutFeatureMethods();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Both create operations go to CreateDesktopShortCutForHost and both delete operations to
        /// DeleteDesktopShortCutForHost; any other operation does nothing. Exceptions from either
        /// call are logged here and not rethrown.
        /// </summary>
        public void DesktopShortcutOperation(ContextMenuMachineOperation type, RemoteHostModel desktopShortCutItem)
        {
            try
            {
                switch (type)
                {
                    case ContextMenuMachineOperation.CreateRemoteAccessShortcut:
                    case ContextMenuMachineOperation.CreateFileTransferShortcut:
                        CreateDesktopShortCutForHost(desktopShortCutItem.MachineID, desktopShortCutItem.HostName, desktopShortCutItem.HostOS, 
                            desktopShortCutItem.UserName, type);
                        break;
                    case ContextMenuMachineOperation.DeleteRemoteAccessShortcut:
                    case ContextMenuMachineOperation.DeleteFileTransferShortcut:
                        DeleteDesktopShortCutForHost(desktopShortCutItem.MachineID, desktopShortCutItem.HostName, desktopShortCutItem.HostOS, 
                            desktopShortCutItem.UserName,
                            type);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile(String.Format("E @ DesktopShortcutOperation [{0}]", ex));
            }
        }

        /// <summary>
        /// CheckShortcutExistance returns true when creation should go ahead, and false when a link
        /// for this machine and type already belongs to the current account or the user declined to
        /// replace one. On false nothing else here runs and no link is written.
        /// </summary>
        public void CreateDesktopShortCutForHost(string MachineID, string MachineName, int MachineOS, string UserTopic, ContextMenuMachineOperation type)
        {
            // Only CreateRemoteAccessShortcut gives "RA"; every other type, file transfer
            // included, gives "FT".
            string linkType = type == ContextMenuMachineOperation.CreateRemoteAccessShortcut ? "RA" : "FT";
            string Shortcutname = "";
            bool bShortCutAlreadyExisted = CheckShortcutExistance(MachineID, MachineName, linkType, out Shortcutname);
            if (bShortCutAlreadyExisted)
            {
                bool bFT = type == ContextMenuMachineOperation.CreateFileTransferShortcut;
                try
                {
                    // The inner read gets the current user name from the DesktopIconClick section;
                    // the outer read takes the value stored under that name in the AT section.
                    // That value becomes the third argument field of the link and is what later
                    // scans compare to decide whether a link belongs to this account.
                    string loginuser = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"), "AT");
                    string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                    // For a special-character name the link is written under a fixed temporary
                    // name and renamed afterwards, and its arguments carry "0" instead of the
                    // quoted host name.
                    bool isUnicode = UnicodeConversionUtility.GetInstance.IsSpecialCharacter(MachineName);

                    string shortCutLinkFilePath = string.Empty;
                    string UnicodeshortCutLinkFilePath = string.Empty;

                    // shortCutLinkFilePath is where the link is saved; UnicodeshortCutLinkFilePath
                    // is its final name, and the two are equal unless isUnicode is true.
                    GetShortcutLinkFilePath(desktopPath, MachineName, bFT, isUnicode, out shortCutLinkFilePath, out UnicodeshortCutLinkFilePath);
                        
                    // loginuser fills the third argument field and UserTopic the fourth.
                    GenerateDesktopShortcutLink(shortCutLinkFilePath, MachineID, MachineName, MachineOS, loginuser, UserTopic, bFT, isUnicode);
                    // Has to follow GenerateDesktopShortcutLink because it moves the file just
                    // saved; it does nothing when isUnicode is false.
                    HandleCreateDesktopShortCutUnicodeFile(shortCutLinkFilePath,UnicodeshortCutLinkFilePath, isUnicode);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Ex @ CreateDesktopShortcut [" + ex.ToString() + "]");
                }

                // These steps sit outside the try, so the host is recorded under the section
                // "ShortCut_" plus the user name, and the success message is shown, even when
                // writing the link threw and was only logged.
                string usrname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                ConfigurationIniFileForUnicode.GetInstance.WriteUnicode(MachineID, MachineName, "ShortCut_" + usrname);
                string displayMessage = string.Empty;
                if (linkType == "RA")
                {
                    displayMessage = MachineName + " - " + strings.Strings_RemoteSession + strings.Strings_ShortcutCreated;
                }
                else
                {
                    displayMessage = MachineName + " - " + strings.Strings_FileTransfer + strings.Strings_ShortcutCreated;
                }

                CommonMethods.GetInstance.DisplayNotification(displayMessage, false, 5);
            }
        }

        /// <summary>
        /// When a matching link belongs to another account, the user is asked only if a file named
        /// after the host already sits on the desktop or the matched link's name equals the host
        /// name; otherwise, and when no link matched at all, creation proceeds with no prompt.
        /// </summary>
        public bool CheckShortcutExistance(string MachineID, string MachineName, string linkType, out string Shortcutname)
        {
            bool bDailogueResult = false;

            bool bExisted = false;
            bool bExistedButNotSameAccount = false;
            CheckAnylnkFileExistedWithSameMacid(MachineID, linkType, out bExisted, out bExistedButNotSameAccount, out Shortcutname);

            if (bExisted == true)
            {
                // A link for this machine and type already exists for the current account, so the
                // user is told its name and creation is refused.
                CommonMethods.GetInstance.DisplayNotification(strings.Strings_ShortcutExisted + " " + Shortcutname, false, 5);
                return false;
            }
            else if (bExistedButNotSameAccount == true)
            {

                Log.WriteLogFile("MachineName : " + MachineName + ", ShortcutName : " + Shortcutname);
                // Only the non-RemoteDesktop suffixes are checked here; for host "PC1" the test
                // looks for "<Desktop>\PC1.lnk" with "RA" and "<Desktop>\PC1_File Transfer.lnk"
                // with "FT".
                string strLinkType = linkType == "RA" ? ".lnk" : "_File Transfer.lnk";
                bool bShortcutExisted = System.IO.File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), MachineName + strLinkType));
                
                if (bShortcutExisted || Shortcutname == MachineName)
                {
                Log.WriteLogFile("Shortcut is replacing");
                    bDailogueResult = false;
                    // Dispatcher.Invoke runs the dialog on the main UI thread and blocks this
                    // thread until the user answers, so bDailogueResult holds the answer when
                    // tested below.
                    RemotePCMainUI.GetInstance.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                        delegate
                        {
                            bDailogueResult = CommonMethods.GetInstance.ShowMessageBoxDialogWindow(strings.String_ReplaceHeader, strings.TheShortcut + " \"" + MachineName + "\" " + strings.String_AlreadyExistsDoyouWantToReplaceShortcut, RPCMessageBoxOperation.DesktopShortcutReplace);
                        }));
                    // true lets CreateDesktopShortCutForHost save over the existing file at the
                    // same path.
                    if (bDailogueResult == true)
                    {
                        return true;
                    }
                    else
                    {
                    Log.WriteLogFile("We have skipped shortcut replacement");
                        return false;
                    }
                }
                else
                {
                Log.WriteLogFile("creating shortcut with host description : " + MachineName);
                    return true;
                }
            }
            else
            {
                // no link file found so creating new one
                return true;
            }
        }

        /// <summary>
        /// Scans the desktop's .lnk files and stops at the first one whose record has this machine
        /// ID and link type. Of the two flags, bExisted is set when that link's login field equals
        /// the current account's value and bExistedButNotSameAccount when it differs, so at most
        /// one is true. An exception ends the scan with whatever was set and is only logged.
        /// </summary>
        public void CheckAnylnkFileExistedWithSameMacid(string Macid, string LinkType, out bool bExisted, out bool bExistedButNotSameAccount, out string Shortcutname)
        {
            bExisted = false;
            bExistedButNotSameAccount = false;
            Shortcutname = string.Empty;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                
                foreach (FileInfo file in dir.GetFiles("*.lnk"))
                {
                    // Files are listed from DesktopDirectory, but each path handed to the shell is
                    // rebuilt on the Desktop folder.
                    string link_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), file.Name);
                    string cmdargs = GetShortcutInfo(link_name, LinkType);
                    // Empty means the link does not target the shortcut executable or could not be
                    // read; such links are skipped.
                    if (string.IsNullOrEmpty(cmdargs) == false)
                    {
                        // GetHostShortcutExistsInfo resets all three outputs on each call, so only
                        // the values from the link where the loop stops are left.
                        GetHostShortcutExistsInfo(Macid, LinkType, cmdargs, out bExisted, out bExistedButNotSameAccount, out Shortcutname);
                        if (bExisted == true || bExistedButNotSameAccount == true)
                        {
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile(string.Format("E @ CheckAnylnkFileExistedWithSameMacid [{0}]", ex));
            }
        }

        /// <summary>
        /// Returns true if any desktop link targeting the shortcut executable has this machine ID,
        /// this link type and the current account's login value, the same three-field test
        /// DeleteDesktopShortCutForHost applies before deleting. Exceptions are logged and the
        /// result found so far is returned.
        /// </summary>
        public bool ChecklnkFileExisted(string Macid, string LinkType)
        {
            bool bExisted = false;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                foreach (FileInfo file in dir.GetFiles("*.lnk"))
                {
                    string link_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), file.Name);
                    string cmdargs = GetShortcutInfo(link_name, LinkType);
                    if (string.IsNullOrEmpty(cmdargs) == false)
                    {
                        // Read again for every candidate link; the user name is trimmed before
                        // being used as the key.
                        string loginuser = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");
                        string[] values = cmdargs.Split('|');
                        // values[Length - 2] is the link type and values[2] the login field.
                        // Example: "M1|\"PC1\"|u@a|h@b|RA|PC1" splits into 6 parts, so values[0]
                        // is "M1", values[2] is "u@a" and values[4] is "RA".
                        if (values.Length == 5 || values.Length == 6)
                        {
                            if (values[0] == Macid && values[values.Length - 2] == LinkType && values[2] == loginuser)
                            {
                                bExisted = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ChecklnkFileExisted [" + ex.ToString() + "]");
            }
            return bExisted;
        }

        /// <summary>
        /// Reads a link through the shell's COM automation objects. Returns the link's arguments, a
        /// "|" and the item name when the target's file name without extension equals the shortcut
        /// executable's name; an empty string when the target differs or any step throws; and a
        /// message text when the item is missing or is not a link. LinkType plays no part in the
        /// result.
        /// </summary>
        public string GetShortcutInfo(string full_name, string LinkType)
        {
            string cmdargs = string.Empty;
            try
            {
                // http://msdn.microsoft.com/en-us/library/windows/desktop/bb776891(v=vs.85).aspx describes constants
                const string _GUID = "13709620-C279-11CE-A49E-444553540000";
                // Creates the COM object registered under this CLSID; the cast below needs it to
                // implement Shell32.Shell.
                Type sh_type = Marshal.GetTypeFromCLSID(new Guid(_GUID));

                // def: Basic shell object
                Shell32.Shell shell = (Shell32.Shell)Activator.CreateInstance(sh_type);

                // def: Name of folder. Eg: Source Folder
                string folder_name = full_name.Substring(0, full_name.LastIndexOf("\\"));

                // def: Name of file. Eg: File.lnk
                string file_name = full_name.Substring(full_name.LastIndexOf("\\") + 1);

                // def: Shell folder type variable. this stands for parent folder of 
                //      which ever folder we have selected/need to check
                Shell32.Folder shell_folder = shell.NameSpace(folder_name);

                // Looks the file up by name inside its parent folder's items.
                Shell32.FolderItem file = shell_folder.Items().Item(file_name);
                if (file == null)
                {
                    // These messages are non-empty, so callers treat them as records; a Windows
                    // path cannot hold '|', so they split into one part and fail the 5-or-6-field
                    // test.
                    return "Cannot find shortcut file '" + full_name + "'";
                }

                // def: check if the item is the file we need to check
                if (!file.IsLink)
                {
                    return "File '" + full_name + "' isn't a shortcut.";
                }

                // def: Inbuilt classes of ShellLinkObject class
                Shell32.ShellLinkObject link = (Shell32.ShellLinkObject)file.GetLink;
                // result to get the details of the shortcut file
                string name = file.Name;
                string description = link.Description;  // def: Desription of the shortcut
                string target = link.Path;  // def: Actual target file which should be either a .exe or .msi
                string work_dir = link.WorkingDirectory;  // def: Working Folder, which will be same as the installed location
                // Only links pointing at the shortcut executable are reported; any other link on
                // the desktop yields an empty string.
                if (Path.GetFileNameWithoutExtension(
                    target) == SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut))
                {
                    // Example: arguments "M1|\"PC1\"|u@a|h@b|FT" and item name N give
                    // "M1|\"PC1\"|u@a|h@b|FT|N", six fields.
                    cmdargs = link.Arguments + "|" + name;
                }
            }
            catch (Exception ex)
            {
                return "";
            }

            return cmdargs;
        }

        /// <summary>
        /// Parses one link record. Shortcutname comes from the last field for every record with 5
        /// or 6 fields, even when machine or type differ; the flags change only when the first
        /// field equals Macid and the second-to-last equals LinkType, and then exactly one becomes
        /// true depending on whether the third field equals the current account's login value. Any
        /// other field count is logged and leaves all outputs at their reset values.
        /// </summary>
        public void GetHostShortcutExistsInfo(string Macid, string LinkType, string cmdargs, out bool bExisted, out bool bExistedButNotSameAccount, out string Shortcutname)
        {
            bExisted = false;
            bExistedButNotSameAccount = false;
            Shortcutname = string.Empty;
            Log.WriteLogFile(" GetHostShortcutExistsInfo - cmdargs [" + cmdargs + "]");
            string loginuser = ConfigurationIniFile.GetInstance.Read(ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick").Trim(), "AT");
            string[] values = cmdargs.Split('|');
            if (values.Length == 5 || values.Length == 6)
            {
                Shortcutname = values[values.Length - 1];
                if (values[0] == Macid && values[values.Length - 2] == LinkType)
                {
                    bExisted = values[2] == loginuser ? true : false;
                    bExistedButNotSameAccount = values[2] != loginuser ? true : false;
                }
            }
            else
            {
                Log.WriteLogFile(string.Format("Not a valid shortcut info count @ GetHostShortcutExistsInfo [{0}]", values.Length));
            }
        }

        /// <summary>
        /// Suffixes depend on the product: RemoteDesktop uses "_RD.lnk" or "_RD_File Transfer.lnk",
        /// other products ".lnk" or "_File Transfer.lnk". Example: desktop D, host "PC1", file
        /// transfer, other product gives "D\PC1_File Transfer.lnk" for both; with isUnicode the
        /// first becomes "D\0000_File Transfer.lnk" and the second keeps the real name.
        /// </summary>
        public void GetShortcutLinkFilePath(string desktopPath, string Hostname, bool bFT, bool isUnicode, out string shortCutLinkFilePath, out string UnicodeshortCutLinkFilePath)
        {
            string hostname = isUnicode ? "0000" : Hostname;
            string FT_Linkextention = string.Empty; 
            if(ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
            {
                FT_Linkextention = bFT ? "_RD_File Transfer.lnk" : "_RD.lnk";
            }
            else
            {
                FT_Linkextention = bFT ? "_File Transfer.lnk" : ".lnk";
            }
            shortCutLinkFilePath = System.IO.Path.Combine(desktopPath, hostname + FT_Linkextention);

            UnicodeshortCutLinkFilePath = System.IO.Path.Combine(desktopPath, Hostname + FT_Linkextention);
        }

        /// <summary>
        /// Target is the shortcut executable in the running assembly's folder, arguments come from
        /// PrepareDesktopShortCutArguments, and the icon depends on the host OS and link kind. Save
        /// writes the file, replacing any at that path; exceptions are only logged, so the caller
        /// is not told when no link was written.
        /// </summary>
        public void GenerateDesktopShortcutLink(string shortCutLinkFilePath, string Macid, string Hostname, int MachineOS, string proxy_topic, string host_proxy_topic, bool bFT, bool isUnicode)
        {
            try
            {
                Type t = Marshal.GetTypeFromCLSID(new Guid("F935DC22-1CF0-11D0-ADB9-00C04FD58A0B"));
                IWshRuntimeLibrary.IWshShell_Class wsh = Activator.CreateInstance(t) as IWshRuntimeLibrary.IWshShell_Class;
                var shortcut = wsh.CreateShortcut(shortCutLinkFilePath) as IWshRuntimeLibrary.IWshShortcut;
                // Everything up to and including the last backslash is the assembly's folder;
                // "C:\App\Main.dll" gives "C:\App\", so the target becomes "C:\App\" plus the
                // executable name plus ".exe".
                string AssemblyLocation = Assembly.GetExecutingAssembly().Location.ToString();
                shortcut.TargetPath = AssemblyLocation.Substring(0, AssemblyLocation.LastIndexOf('\\') + 1) + SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut) +".exe";
                shortcut.WorkingDirectory = AssemblyLocation.Substring(0, AssemblyLocation.LastIndexOf('\\') + 1);
                shortcut.WindowStyle = 1;
                shortcut.Arguments = PrepareDesktopShortCutArguments(Macid, Hostname, proxy_topic, host_proxy_topic, bFT, isUnicode);
                // To add icon
                string TempLocation = AssemblyLocation.Substring(0, AssemblyLocation.LastIndexOf('\\') + 1);
                // Keyed by MachineOS; in each pair Key is the file-transfer icon and Value the
                // remote-session icon.
                Dictionary<int, KeyValuePair<string, string>> iconMap = new Dictionary<int, KeyValuePair<string, string>>
                {
                    { 1, new KeyValuePair<string, string>("ft_icon_windows.ico", "rs_windows.ico") },
                    { 2, new KeyValuePair<string, string>("ft_icon_mac.ico", "rs_mac.ico") },
                    { 4, new KeyValuePair<string, string>("ft_icon_android.ico", "rs_android.ico") },
                    { 5, new KeyValuePair<string, string>("ft_icon_iOS.ico", "rs_iOS.ico") },
                    { 6, new KeyValuePair<string, string>("ft_icon_linux.ico", "rs_linux.ico") }
                };

                // Example: MachineOS 2 with bFT true picks "ft_icon_mac.ico"; a value not in the
                // map, such as 3, falls back to the default icon for both kinds.
                if (iconMap.TryGetValue(MachineOS, out var icons))
                {
                    shortcut.IconLocation = TempLocation + (bFT ? icons.Key : icons.Value);
                }
                else
                {
                    shortcut.IconLocation = TempLocation + "calvabex_noBorder.ico";
                }

                shortcut.Save();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CSLF [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Builds the record the link passes to the shortcut executable and that the scans in this
        /// class read back by index: machine ID, host name, login value, host topic, link type.
        /// Example: ("M1", "PC 1", "u@a", "h@b", false, false) gives "M1|\"PC 1\"|u@a|h@b|RA"; with
        /// isUnicode the second field is "0". Values must not contain '|', since readers locate
        /// fields by position.
        /// </summary>
        public string PrepareDesktopShortCutArguments(string Macid, string Hostname, string proxy_topic, string host_proxy_topic, bool bFT, bool isUnicode)
        {
            string FTLinkextention = bFT ? "FT" : "RA";
            string hostname = isUnicode ? "0" : "\"" + Hostname + "\"";
            return Macid + "|" + hostname + "|" + proxy_topic + "|" + host_proxy_topic + "|" + FTLinkextention;
        }

        /// <summary>
        /// Renames a special-character host's link from its temporary name to the real host-name
        /// path. The existing destination is deleted first because File.Move throws when the
        /// destination exists. Does nothing when isUnicode is false.
        /// </summary>
        public void HandleCreateDesktopShortCutUnicodeFile(string shortCutLinkFilePath, string UnicodeshortCutLinkFilePath, bool isUnicode)
        {
            if (isUnicode)
            {
                if (File.Exists(UnicodeshortCutLinkFilePath))
                {
                    File.Delete(UnicodeshortCutLinkFilePath);
                }
                File.Move(shortCutLinkFilePath, UnicodeshortCutLinkFilePath);
                if(File.Exists(shortCutLinkFilePath))
                {
                  File.Delete(shortCutLinkFilePath);
                }
                SHChangeNotify(0x8000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Deletes every desktop link targeting the shortcut executable whose record has this
        /// machine ID, link type and the current account's login value, with one notification per
        /// deleted link. The loop does not stop at a match, so duplicates are all removed; an
        /// exception, such as a failed delete, ends the scan and is logged.
        /// </summary>
        public void DeleteDesktopShortCutForHost(string MachineID, string MachineName, int MachineOS, string UserTopic, ContextMenuMachineOperation type)
        {
            try
            {
                string usrname = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                // Only DeleteRemoteAccessShortcut gives "RA"; every other type gives "FT".
                string linktype = type == ContextMenuMachineOperation.DeleteRemoteAccessShortcut ? "RA" : "FT";
                DirectoryInfo dir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                foreach (FileInfo file in dir.GetFiles("*.lnk"))
                {
                    string link_name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), file.Name);
                    string cmdargs = GetShortcutInfo(link_name, linktype);
                    if (string.IsNullOrEmpty(cmdargs) == false)
                    {
                        string loginuser = ConfigurationIniFile.GetInstance.Read(usrname, "AT");
                        string[] values = cmdargs.Split('|');
                        if (values.Length == 5 || values.Length == 6)
                        {
                            if (values[0] == MachineID && values[values.Length - 2] == linktype && values[2] == loginuser)
                            {
                                System.IO.File.Delete(link_name);
                                if (linktype == "RA")
                                {
                                    CommonMethods.GetInstance.DisplayNotification(MachineName + " - " + strings.Strings_RemoteSession + strings.Strings_ShortcutRemoved, false, 5);
                                }
                                else
                                {
                                    CommonMethods.GetInstance.DisplayNotification(MachineName + " - " + strings.Strings_FileTransfer + strings.Strings_ShortcutRemoved, false, 5);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ContextMenuDeleteRemoteAccessShortcut_Click [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Kills each running shortcut-executable process whose command line's second
        /// space-separated token has machineId as its first '|' field, the field
        /// PrepareDesktopShortCutArguments writes first. A process whose command line cannot be
        /// read gives too few tokens and is left running. The first exception, for example from
        /// Kill, ends the loop and is logged.
        /// </summary>
        public void KillShortcutModule(string machineId)
        {
            try
            {
                Process[] pname = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                foreach (Process process in pname)
                {
                    string[] cmdargs = GetCommandLineArgsForShortcut(process, SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                    Log.WriteLogFile("cmdline count [" + cmdargs.Count().ToString() + "]");
                    Log.WriteLogFile("Shortcut Host MACID [" + machineId + "]");

                    // Index 1 is read below, so at least two tokens are required.
                    if (cmdargs.Count() > 1)
                    {
                        string[] values = cmdargs[1].Split('|');
                        Log.WriteLogFile("macid [" + values[0].ToString() + "]");
                        if (machineId == values[0].ToString())
                        {
                            process.Kill();
                            Log.WriteLogFile("CalvaBexShortcut killed [" + machineId + "]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillShortcutModule [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Gets a process's command line through WMI, removes the shortcut executable's full path
        /// from it, and splits the rest on spaces. A null command line or an exception gives an
        /// empty array; an empty command line splits into one empty token, which
        /// KillShortcutModule's count check skips.
        /// </summary>
        private string[] GetCommandLineArgsForShortcut(Process process, string strMadulename)
        {
            try
            {
                // Trimming, cutting at the last backslash and trimming again leaves the assembly's
                // folder with no trailing backslash, so filePath gets exactly one separator before
                // the file name.
                string AssemblyLocation = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                string TempLocation = AssemblyLocation.Substring(0, AssemblyLocation.LastIndexOf('\\') + 1).TrimEnd('\\');
                string filePath = TempLocation + "\\" + strMadulename + ".exe";

                string cmdLine = this.ExtractCommandLineFromWin32(process);
                if (cmdLine != null)
                {
                    cmdLine = cmdLine.Replace(filePath, "").Trim();
                    Log.WriteLogFile("GetCommandLineArgsForShortcut : " + cmdLine.ToString());
                    return cmdLine.Split(' ');
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetCommandLineArgs : " + ex.ToString());
            }
            return new string[0];
        }

        /// <summary>
        /// Queries Win32_Process for this process ID and returns its CommandLine text. Gives null
        /// when no row matches or the value is null, and string.Empty when the query throws, so
        /// callers must handle both. SingleOrDefault expects at most one row, which holds because
        /// running processes have distinct IDs.
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (var objects = searcher.Get())
                {
                    return objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Blocks until the named event or the token's wait handle is signalled. Returns 0 for the
        /// event, 1 for the token, -2 whenever cancellation was requested by the time the wait
        /// ended, and -1 if the wait threw. WaitAny reports the lowest index when both are
        /// signalled, which is why cancellation is checked separately afterwards.
        /// </summary>
        public int WaitEvent(EventWaitHandle Eventname, CancellationToken token)
        {
            int index = -1;
            try
            {
                index = WaitHandle.WaitAny(new WaitHandle[] { Eventname, token.WaitHandle });
                if (token.IsCancellationRequested)
                {
                    Log.WriteLogFile("StartConnecting event Cancellation requested so Exiting.");
                    index = -2;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ WaitEvent - [" + ex.ToString() + "]");
            }
            return index;
        }
        /// <summary>
        /// Serves start requests from the shortcut executable for the life of the thread. After
        /// each signal of the global start event, the request fields are read from the
        /// configuration file in the current user's section and StartNewConnection is started on a
        /// fresh STA thread. An error while serving closes the event and recreates it; an error
        /// while creating it is retried after a second, and the method returns after five such
        /// failures or on thread abort.
        /// </summary>
        public void AwaitStartConnectingEvent()
        {
            // Counts failures in the outer try only and is never reset, so five of them over the
            // method's whole run end it.
            int consequentexceptioncount = 0;
            while (true)
            {
                try
                {
                    // Manual-reset and initially unsignalled; if an event of this name already
                    // exists, this opens it instead.
                    EventWaitHandle myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_START_CONNECTING_FROM_SHORTCUT);
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("AwaitStartConnectingEvent Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_START_CONNECTING_FROM_SHORTCUT);
                            myEvent.WaitOne();
                            // Written right after waking, before any check, so it is set even for
                            // requests that are later dropped.
                            ConfigurationIniFile.GetInstance.Write("ShortcutConnectioneventReady", "1", "General Settings");
                            Log.WriteLogFile("AwaitStartConnectingEvent Received : " + PredefinedGlobalEvents.GetInstance.EVENT_START_CONNECTING_FROM_SHORTCUT);
                            // A manual-reset event stays signalled, so without Reset the next
                            // WaitOne would return at once and the same request would be served
                            // again and again.
                            myEvent.Reset();

                            // Requests arriving while not logged in are dropped with no reply
                            // event to the shortcut process.
                            if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                            {
                                Log.WriteLogFile("Application is not in loggedin state, so ignoring shortcut connection event");
                                continue;
                            }
                            string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");

                            string ShortcutConnectionType = ConfigurationIniFile.GetInstance.Read("ShortcutConnectionType", username);
                            string ShortCutMachineID = ConfigurationIniFile.GetInstance.Read("ShortCutMachineID", username);
                            string ShortCutMachineProfile = ConfigurationIniFile.GetInstance.Read("ShortCutMachineProfile", username);
                            string ShortCutProxyTopic = ConfigurationIniFile.GetInstance.Read("ShortCutProxyTopic", username);

                            // Served only when the Windows user recorded with the request equals
                            // this process's user; otherwise the shortcut processes for that
                            // machine are killed.
                            if (ShortCutMachineProfile != Environment.UserName)
                            {
                                Log.WriteLogFile("Shortcut profile [" + ShortCutMachineProfile + "] and current profiles[" + Environment.UserName + "] are different so ignoring connection.");
                                this.KillShortcutModule(ShortCutMachineID);
                                continue;
                            }
                            else
                            {
                                Log.WriteLogFile("Shortcut profile [" + ShortCutMachineProfile + "] and current profiles[" + Environment.UserName + "] both are same so initiated connection.");
                            }

                            string strShortcutWindowHandle = ConfigurationIniFile.GetInstance.Read("ShortCutHandle", username);
                            Log.WriteLogFile("ShortCutMachineID [" + ShortCutMachineID + "]");
                            string resourceSchID = ConfigurationIniFile.GetInstance.Read("ShortCutResourceSchedulerID", username);
                            Log.WriteLogFile("resourceSchID [" + resourceSchID + "]");

                            // Any value other than "FT", including an empty one, is treated as a
                            // remote-session request.
                            if (ShortcutConnectionType == "FT")
                            {
                                string usertype = ConfigurationIniFile.GetInstance.Read("SubUser", username);
                                string admintype = ConfigurationIniFile.GetInstance.Read("SubAdmin", username);
                                // Sub-users and sub-admins first wait for the host list and check
                                // that file transfer is enabled for the host; other accounts go
                                // straight to StartNewConnection.
                                if (usertype == "1" || admintype == "1")
                                {
                                    RemoteHostModel ShortCutHeldItem = null;
                                    int nRetryCount = 0;

                                    // Polls once a second; when nRetryCount reaches 60, after
                                    // about a minute, the loop breaks and the test below tells the
                                    // shortcut process no host was found.
                                    while (RemotePCMainUI.GetInstance.CompleteHostList.Count == 0)
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        nRetryCount++;
                                        if (nRetryCount >= 60)
                                        {
                                            break;
                                        }
                                        Log.WriteLogFile("ASCE - nRetryCount [" + nRetryCount.ToString() + "]");
                                    }
                                    if (nRetryCount >= 60)
                                    {
                                        Thread.Sleep(2000);
                                        Log.WriteLogFile("ASCE - list null");
                                        // The machine ID passed as the second argument is appended
                                        // to the event name.
                                        SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_NO_HOST_TO_SHORTCUT, ShortCutMachineID);

                                    }
                                    else
                                    {
                                        // If no host matches, nothing is started and no reply
                                        // event is sent.
                                        ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID.Trim() == ShortCutMachineID.Trim());

                                        if (ShortCutHeldItem != null)
                                        {
                                            // Collapsed from IsFTEnabledForHost stops the launch;
                                            // the user sees a message on the UI thread and the
                                            // loop goes back to waiting.
                                            if (RemotePCMainUI.GetInstance.IsFTEnabledForHost(ShortCutHeldItem.HostOS, ShortCutHeldItem.HostOSVersion, ShortCutHeldItem.iHostVersion) == Visibility.Collapsed)
                                            {
                                                string dispMsg = "File transfer feature is disabled. Contact admin for assistance.";
                                                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>                                                 
                                                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(RemotePCMainUI.GetInstance.GetProductName(), dispMsg, RPCMessageBoxOperation.Shortcut)
                                                );                                             
                                                continue;
                                            }
                                            Log.WriteLogFile("FT launching from shortcut");
                                            // A separate STA thread keeps StartNewConnection's
                                            // long waits from blocking this loop; the final true
                                            // selects file transfer.
                                            Thread ftThread = new Thread(() =>
                                            {
                                                StartNewConnection(ShortCutMachineID, strShortcutWindowHandle, ShortCutProxyTopic, "", true);
                                            });
                                            ftThread.SetApartmentState(ApartmentState.STA);
                                            ftThread.Start();
                                        }

                                    }
                                    
                                }
                                else
                                {
                                    Log.WriteLogFile("FT launching from shortcut");
                                    Thread ftThread = new Thread(() =>
                                    {
                                        StartNewConnection(ShortCutMachineID, strShortcutWindowHandle, ShortCutProxyTopic, "", true);
                                    });
                                    ftThread.SetApartmentState(ApartmentState.STA);
                                    ftThread.Start();

                                }
                            }
                            else
                            {
                                Log.WriteLogFile("Coreviewer launching from shortcut");
                                // resourceSchID is passed on so StartNewConnection searches the
                                // scheduler host list when it is non-empty.
                                Thread connectionThread = new Thread(() =>
                                {
                                    StartNewConnection(ShortCutMachineID, strShortcutWindowHandle, ShortCutProxyTopic, resourceSchID);
                                });
                                connectionThread.SetApartmentState(ApartmentState.STA);
                                connectionThread.Start();
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            // Thread abort closes the handle and ends the method; any other
                            // exception closes it and breaks to the outer loop, which opens a new
                            // handle.
                            myEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            myEvent.Close();
                            Log.WriteLogFile("Exception at AwaitStartConnectingEvent: " + ex.Message);
                            // Recreate the event and serve it again
                            break;
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    consequentexceptioncount++;
                    Log.WriteLogFile($"Exception while AwaitStartConnectingEvent event ({consequentexceptioncount}) at AwaitStartConnectingEvent: " + ex.Message);
                    if (consequentexceptioncount >= 5)
                    {
                        break;
                    }
                }


            }
        }

        /// <summary>
        /// Runs one shortcut-initiated connection. Waits up to about a minute for the relevant host
        /// list, starts a cancel listener for this host, then polls for the host and answers the
        /// shortcut process with a named event for each refusal: offline, in progress, file
        /// transfer blocked, already open, concurrent sessions disabled, Android busy or not found.
        /// When all checks pass, it launches the file transfer or remote session on the UI
        /// dispatcher. An empty machine ID does nothing; exceptions are only logged.
        /// </summary>
        public void StartNewConnection(string ShortCutMachineID, string shortcuthandle, string ShortCutProxyTopic, string resourceSchID, bool bShortcutFT = false, bool bLaunchAfterLogin = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(ShortCutMachineID))
                {

                    RemoteHostModel ShortCutHeldItem = null;
                    int nRetryCount = 0;

                    // An empty scheduler ID means a normal host found in CompleteHostList;
                    // otherwise the host is searched in CompleteHostListScheduler by machine ID
                    // and scheduler ID.
                    if (string.IsNullOrEmpty(resourceSchID))
                    {
                        // Polls once a second, counting a null list as empty; after 60 tries the
                        // shortcut process is told no host exists and the method returns.
                        while ((RemotePCMainUI.GetInstance.CompleteHostList?.Count ?? 0) == 0)
                        {
                            System.Threading.Thread.Sleep(1000);
                            nRetryCount++;
                            if (nRetryCount >= 60)
                            {
                                break;
                            }
                            Log.WriteLogFile("StartNewConnection -nRetryCount [" + nRetryCount.ToString() + "]");
                        }
                        if (nRetryCount >= 60)
                        {
                            Thread.Sleep(2000);
                            Log.WriteLogFile("StartNewConnection - list null");
                            SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_NO_HOST_TO_SHORTCUT, ShortCutMachineID);
                            return;

                        }
                    }
                    else
                    {
                        while ((RemotePCMainUI.GetInstance.CompleteHostListScheduler?.Count ?? 0) == 0)
                        {
                            System.Threading.Thread.Sleep(1000);
                            nRetryCount++;
                            if (nRetryCount >= 60)
                            {
                                break;
                            }
                            Log.WriteLogFile("StartNewConnection -nRetryCount [" + nRetryCount.ToString() + "]");
                        }
                        if (nRetryCount >= 60)
                        {
                            Thread.Sleep(2000);
                            Log.WriteLogFile("StartNewConnection - list null");
                            SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_NO_HOST_TO_SHORTCUT, ShortCutMachineID);
                            return;

                        }
                    }
                    // Registers this call's source under "machineID|proxyTopic|schedulerID" and
                    // cancels any earlier source for the same key, so the older listener thread
                    // gets -2 from WaitEvent and exits. Done under the lock because
                    // StartNewConnection runs on several threads at once.
                    CancellationTokenSource closeListenerCts = new CancellationTokenSource();
                    lock (_closeListenerLock)
                    {
                        CancellationTokenSource previousCts;
                        string listenerKey = ShortCutMachineID + "|" + ShortCutProxyTopic + "|" + resourceSchID;
                        if (_closeListeners.TryGetValue(listenerKey, out previousCts))
                        {
                            previousCts.Cancel();
                        }
                        _closeListeners[listenerKey] = closeListenerCts;
                    }
                    // The token is copied into a local and handed to the new thread, which stores
                    // it in the thread-static field itself; assigning the field here would set
                    // only this thread's copy.
                    CancellationToken closeListenerToken = closeListenerCts.Token;
                    Thread t = new Thread(() =>
                    {
                        _closeListenerToken = closeListenerToken;
                        AwaitForCloseFromShortcutEvent(ShortCutMachineID, ShortCutProxyTopic, resourceSchID);
                    });
                    // A background thread does not keep the process alive at exit.
                    t.IsBackground = true;
                    t.SetApartmentState(ApartmentState.STA);
                    t.Start();
                    int nRetryCount2 = 0;
                    while (true)
                    {
                        if (string.IsNullOrEmpty(resourceSchID))
                        {
                            // For accounts whose User value is "1", the host's UserName must also
                            // equal the proxy topic; other accounts match on machine ID alone.
                            if (ConfigurationIniFile.GetInstance.Read("User", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "1")
                            {
                                ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID.Trim() == ShortCutMachineID.Trim() && x.UserName == ShortCutProxyTopic);
                            }
                            else
                            {
                                ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID.Trim() == ShortCutMachineID.Trim());
                            }
                        }
                        else
                        {
                            ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID.Trim() == ShortCutMachineID.Trim() && x.ResourceSchedulerUid == resourceSchID);
                        }


                        if (ShortCutHeldItem != null)
                        {

                            // HostStatus 0 is treated as offline and the list is checked again
                            // every 2 seconds; when nRetryCount2 reaches 8, about 16 seconds, the
                            // shortcut is closed, the user told, and the method returns. The
                            // counter is shared with the not-found retries below.
                            if (ShortCutHeldItem.HostStatus == 0)
                            {
                                if (nRetryCount2 >= 8)
                                {
                                    try
                                    {
                                        // The close event is set before and after the message box;
                                        // if setting it throws, every running shortcut-executable
                                        // process is killed instead.
                                        SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, ShortCutMachineID);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile(" E @ SNC [" + ex.ToString() + "]");
                                        Process[] pname = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                                        foreach (Process process in pname)
                                        {
                                            process.Kill();
                                        }
                                    }

                                    Log.WriteLogFile("Shortcut Host is in offline [" + ShortCutHeldItem.HostName + "]");
                                    String dispMsg = string.Format(strings.String_ShortcutOfflineMSG, ProductInfo.Name);

                                    System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                                    CommonMethods.GetInstance.ShowMessageBoxDialogWindow(RemotePCMainUI.GetInstance.GetProductName(), dispMsg, RPCMessageBoxOperation.Shortcut));

                                    try
                                    {
                                        SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, ShortCutMachineID);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile(" E @ SNC [" + ex.ToString() + "]");
                                        Process[] pname = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                                        foreach (Process process in pname)
                                        {
                                            process.Kill();
                                        }
                                    }
                                    return;
                                }
                                else
                                {
                                    Thread.Sleep(2000);
                                    nRetryCount2++;
                                    Log.WriteLogFile("Shortcut Host is in offline - Checking list again");
                                    continue;
                                }
                            }
                            else
                            {
                                // A non-empty DisplayMessage is treated as a connection already in
                                // progress; a remote session stops and tells the shortcut, while a
                                // file transfer carries on.
                                if (string.IsNullOrEmpty(ShortCutHeldItem.DisplayMessage) == false)
                                {
                                    if (bShortcutFT == false)
                                    {
                                        // Here the machine ID is joined into the name and ""
                                        // passed; SetEvent concatenates both, so the name matches
                                        // passing the ID separately.
                                        SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CONNECTION_IN_PROGRESS_TO_SHORTCUT + ShortCutMachineID, "");
                                        Log.WriteLogFile("Shortcut Host is already in Progress, so closing");
                                        return;
                                    }
                                }

                                try
                                {
                                    if(bShortcutFT == true)
                                    {
                                        // Flag12 holds JSON; ft "2" means file transfer is blocked
                                        // and the shortcut is told. When Flag12 is empty, six
                                        // per-host deployment keys in the machine's section are
                                        // cleared instead. A parse failure is logged and the
                                        // launch continues.
                                        if (string.IsNullOrEmpty(ShortCutHeldItem.Flag12) == false)
                                        {
                                            Flag12Class fclass = JsonConvert.DeserializeObject<Flag12Class>(ShortCutHeldItem.Flag12);
                                            if (fclass != null)
                                            {
                                                if (fclass.ft == "2")//blocked
                                                {
                                                    SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_FT_BLOCKED_TO_SHORTCUT, ShortCutMachineID);
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            ConfigurationIniFile.GetInstance.Write("bhs_deploy_insession", string.Empty, ShortCutHeldItem.MachineID);
                                            ConfigurationIniFile.GetInstance.Write("bhs_deployment", string.Empty, ShortCutHeldItem.MachineID);
                                            ConfigurationIniFile.GetInstance.Write("rs_deployment", string.Empty, ShortCutHeldItem.MachineID);
                                            ConfigurationIniFile.GetInstance.Write("file_transfer", string.Empty, ShortCutHeldItem.MachineID);
                                            ConfigurationIniFile.GetInstance.Write("ls_deployment", string.Empty, ShortCutHeldItem.MachineID);
                                            ConfigurationIniFile.GetInstance.Write("bri_deployment", string.Empty, ShortCutHeldItem.MachineID);
                                        }
                                    }
                                   
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("E @ SNC Fiag12 parsing [" + ex.ToString() + "][" + ShortCutHeldItem.Flag12 + "]");
                                }

                                // Each check looks for an open viewer for this host name; if one
                                // is found, the shortcut is told a connection exists and nothing
                                // new starts. || skips the performance check when the classic one
                                // is already true.
                                bool bFTorRARunning = false;
                                if(bShortcutFT == true)
                                {
                                    if (CommonMethods.GetInstance.IsClassicFTRunningAndBringFront(ShortCutHeldItem.HostName) || CommonMethods.GetInstance.IsPerformanceFTRunningAndBringFront(ShortCutHeldItem.HostName))
                                    {
                                        Log.WriteLogFile("Performance Host is insession, so FT launch denying");
                                        bFTorRARunning = true;
                                    }
                                }
                                else
                                {
                                    if (CommonMethods.GetInstance.IsClassicCoreViewerRunningAndBringFront(ShortCutHeldItem.HostName) || CommonMethods.GetInstance.IsPerformanceCoreViewerRunningAndBringFront(ShortCutHeldItem.HostName))
                                    {
                                        Log.WriteLogFile("Classic Host is insession, so FT launch denying");
                                        bFTorRARunning = true;
                                    }
                                }

                                if (bFTorRARunning)
                                {
                                    Log.WriteLogFile("Shortcut Host already in insession  [" + ShortCutHeldItem.HostName + "]");
                                    SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CONNECTION_EXIST_TO_SHORTCUT + ShortCutMachineID, "");
                                    return;
                                }

                                //check concurrent sessions enabled or not
                                if (bShortcutFT == false)
                                {
                                    // With concurrent_remote_sessions "0", a remote session is
                                    // refused when HostStatus is 2 or the in-session indicator is
                                    // disabled for the host; file transfers skip this check.
                                    if (ConfigurationIniFile.GetInstance.Read("concurrent_remote_sessions", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "0")
                                    {
                                        if (ShortCutHeldItem.HostStatus == 2 || RemotePCMainUI.GetInstance.IsInsessionIndicatorDisabled(ShortCutHeldItem))
                                        {
                                            Log.WriteLogFile("Concurrent Sessions are disabled, so not allowing connection through shortcut");
                                            SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CONCURRENT_DISABLE_TO_SHORTCUT + ShortCutMachineID, "");
                                            return;
                                        }
                                    }
                                }

                                // For HostOS 4 with HostStatus 2 a remote session is refused,
                                // while a file transfer is allowed.
                                if (ShortCutHeldItem.HostOS == 4)// Android
                                {
                                    if (ShortCutHeldItem.HostStatus == 2)
                                    {
                                        if (bShortcutFT == false)
                                        {
                                            Log.WriteLogFile("Andriod host already in session, so not allowing connection through shortcut");
                                            SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CONNECTION_DENIED_TO_SHORTCUT + ShortCutMachineID, "");
                                            return;
                                        }
                                    }
                                }

                                // The launch runs synchronously on the WPF dispatcher; with no
                                // current application nothing is launched and the method still
                                // returns.
                                System.Windows.Application app = System.Windows.Application.Current;
                                app?.Dispatcher.Invoke(() =>
                                {
                                    if (bShortcutFT == true)
                                    {
                                        
                                        // bLaunchAfterLogin true forces the classic launcher with
                                        // no window handle; calls made from this class leave it
                                        // false.
                                        if (bLaunchAfterLogin == false)
                                        {
                                            RemotePCMainUI.GetInstance.LaunchFileTransferToHost(ShortCutHeldItem, true, shortcuthandle, false);
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("Pefromance FT launch failed, So going for classic ft - SLAL");
                                            RemotePCMainUI.GetInstance.LaunchFileTransferToHost(ShortCutHeldItem, false, string.Empty, false);
                                        }                                        
                                    }
                                    else
                                    {
                                        if (bLaunchAfterLogin == false)
                                        {
                                            // The performance connection needs DeepIntegration 1,
                                            // 2 or 3 in General Settings and a non-empty window
                                            // handle; every other case uses the classic
                                            // connection.
                                            if (ConfigurationIniFile.GetInstance.Read("DeepIntegration", "General Settings") == "1" ||
                                            ConfigurationIniFile.GetInstance.Read("DeepIntegration", "General Settings") == "2" ||
                                            ConfigurationIniFile.GetInstance.Read("DeepIntegration", "General Settings") == "3")
                                            {
                                                Log.WriteLogFile("StartNewConnection - before Performance ConnectButtonClick");
                                                if (!string.IsNullOrEmpty(shortcuthandle))
                                                {
                                                    Log.WriteLogFile("StartNewConnection - shortcut handle not null, so going to performance connection");
                                                    RemotePCMainUI.GetInstance.LaunchConnectionToHost(ShortCutHeldItem, true, shortcuthandle);
                                                }
                                                else
                                                {
                                                    Log.WriteLogFile("StartNewConnection - shortcut handle null, so going to classic connection");
                                                    RemotePCMainUI.GetInstance.LaunchConnectionToHost(ShortCutHeldItem, false, "", false);
                                                }
                                            }
                                            else
                                            {
                                                Log.WriteLogFile("StartNewConnection - it's not a deep integration, going with classic");
                                                RemotePCMainUI.GetInstance.LaunchConnectionToHost(ShortCutHeldItem, false, "", false);
                                            }
                                        }
                                        else
                                        {
                                            Log.WriteLogFile("StartNewConnection - going with classic connection");
                                            RemotePCMainUI.GetInstance.LaunchConnectionToHost(ShortCutHeldItem, false, "", false);
                                        }
                                        // Analytics are recorded for remote sessions only,
                                        // whichever launcher was chosen.
                                        AnalyticsData.GetInstance.CaptureAnalyticsData(AnalitycsEventType.desktop_shortcut_click, ShortCutHeldItem, "", "", "", "", "", "");
                                    }
                                });
                            }
                            // Reached for every found host that is not offline, launched or
                            // refused, so the loop repeats only while the host is missing or
                            // offline.
                            return;
                        }
                        else
                        {
                            // A missing host is looked for again every 2 seconds; once
                            // nRetryCount2 reaches 5 the loop exits and no host is reported.
                            if (nRetryCount2 >= 5)
                            {
                                break;
                            }
                            else
                            {
                                Thread.Sleep(2000);
                                nRetryCount2++;
                                Log.WriteLogFile("Not found this host computer in list - Checking list again");
                            }
                        }
                    }
                    // The event name is the no-host name followed by the machine ID.
                    SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_NO_HOST_TO_SHORTCUT + ShortCutMachineID, "");
                    Log.WriteLogFile("StartNewConnection - No Host found");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ StartNewConnection [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Body of one host's cancel listener thread, started by StartNewConnection. Waits on the
        /// manual-reset event named by the cancel event plus the machine ID and on this thread's
        /// token; on each signal it resets the event, finds the host with the same rules as
        /// StartNewConnection but without trimming IDs, and cancels its session. The token is
        /// cancelled only when a newer StartNewConnection registers the same key, which ends this
        /// thread.
        /// </summary>
        private void AwaitForCloseFromShortcutEvent(string ShortcutMacid, string ShortcutProxyTopic, string resourceSchID)
        {
            /**
             * my event must be created with the same name like Desktopshortcut.
             */
            int consequentexceptioncount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle myEvent = null;
                    if (myEvent == null)
                    {
                        myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_CONNECTION_FROM_SHORTCUT + ShortcutMacid);
                    }
                    while (true)
                    {
                        try
                        {
                            Log.WriteLogFile("Await For Close From Shortcut Event Waiting : " + PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_CONNECTION_FROM_SHORTCUT + ShortcutMacid);
                            // -2 means the token was cancelled and the listener ends; -1 from a
                            // failed wait, or 1, just waits again.
                            int waitIndex = WaitEvent(myEvent, _closeListenerToken);
                            if (waitIndex == -2)
                            {
                                myEvent.Close();
                                return;
                            }
                            if (waitIndex != 0)
                            {
                                continue;
                            }
                            Log.WriteLogFile("Await For Close From Shortcut Event Received : " + PredefinedGlobalEvents.GetInstance.EVENT_CANCEL_CONNECTION_FROM_SHORTCUT + ShortcutMacid);
                            // Reset before handling, so a later signal from the shortcut process
                            // counts as a new request.
                            myEvent.Reset();
                            Log.WriteLogFile("Going to cancel host macid [" + ShortcutMacid + "]");


                            try
                            {
                                RemoteHostModel ShortCutHeldItem = null;
                                if (string.IsNullOrEmpty(resourceSchID))
                                {
                                    if (ConfigurationIniFile.GetInstance.Read("User", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick")) == "1")
                                    {
                                        ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == ShortcutMacid && x.UserName == ShortcutProxyTopic && !string.IsNullOrEmpty(ShortcutMacid));
                                    }
                                    else
                                    {
                                        ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostList?.FirstOrDefault(x => x.MachineID == ShortcutMacid && !string.IsNullOrEmpty(ShortcutMacid));
                                    }
                                }
                                else
                                {
                                    ShortCutHeldItem = RemotePCMainUI.GetInstance.CompleteHostListScheduler?.FirstOrDefault(x => x.MachineID == ShortcutMacid && x.ResourceSchedulerUid == resourceSchID && !string.IsNullOrEmpty(ShortcutMacid));
                                }



                                // With no matching host, the cancel request is dropped without
                                // notice.
                                if (ShortCutHeldItem != null)
                                {
                                    RemotePCMainUI.GetInstance.CancelHostSession(ShortCutHeldItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ CancelOngoingConnection [" + ex.ToString() + "]");
                            }

                        }
                        catch (ThreadAbortException ex)
                        {
                            myEvent.Close();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception at Await For Close From ShortcutEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException ex)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    consequentexceptioncount++;
                    Log.WriteLogFile($"Exception while Await Close From ShortcutEvent event ({consequentexceptioncount}) at AwaitForCloseFromShortcutEvent: [" + ex.ToString() + "]");
                    if (consequentexceptioncount >= 5)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Like GetCommandLineArgsForShortcut, but also removes the path under a "legacy" subfolder
        /// and all double quotes before splitting on spaces. A null from
        /// ExtractCommandLineFromWin32 makes Replace throw, and the catch returns an empty array.
        /// </summary>
        private string[] GetCommandLineArgs(Process process, string strMadulename)
        {
            try
            {
                string AssemblyLocation = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                string TempLocation = AssemblyLocation.Substring(0, AssemblyLocation.LastIndexOf('\\') + 1).TrimEnd('\\');
                string filePath = TempLocation + "\\" + strMadulename + ".exe";
                string filePath_Archive = TempLocation + "\\legacy\\" + strMadulename + ".exe";

                return this.ExtractCommandLineFromWin32(process).Replace(filePath, "").Replace(filePath_Archive, "").Replace("\"", "").Trim().Split(' ');
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetCommandLineArgs : [" + ex.ToString() + "]");
            }
            return new string[0];
        }

        /// <summary>
        /// Signals the event named strEventname + strMacid so a waiting shortcut process wakes. It
        /// first creates or opens the event with default security; if that throws,
        /// GetGlobalEventHandle tries again with an access rule for everyone or by opening the
        /// existing event. Failures on both paths are only logged.
        /// </summary>
        public void SetEvent(string strEventname, string strMacid = "")
        {
            try
            {
                // Manual-reset, so once set the event stays signalled until a waiter resets it.
                System.Threading.EventWaitHandle myEvent = new EventWaitHandle(false, EventResetMode.ManualReset, strEventname + strMacid);
                myEvent.Set();
            }
            catch (Exception ex)
            {
                try
                {
                    GetGlobalEventHandle(strEventname + strMacid).Set();
                }
                catch (Exception e)
                {
                    Log.WriteLogFile("E @ while setting Globalevent" + strEventname + "[" + ex.ToString() + "]");
                }
            }
        }

        /// <summary>
        /// Serialises GetGlobalEventHandle across all threads.
        /// </summary>
        static object lockFunction = new object();
        /// <summary>
        /// Creates or opens a manual-reset named event whose security grants full control to the
        /// everyone SID, so processes under other accounts can open it. If creation throws
        /// UnauthorizedAccessException, it opens the existing event instead. Returns null when both
        /// fail, and SetEvent then throws on Set and logs.
        /// </summary>
        public EventWaitHandle GetGlobalEventHandle(string strEventname)
        {
            lock (lockFunction)
            {
                EventWaitHandle eventHandle = null;
                try
                {
                    if (eventHandle == null)
                    {
                        // Create an EventWaitHandleAccessRule object.
                        EventWaitHandleAccessRule rule =
                            new EventWaitHandleAccessRule(
                                new SecurityIdentifier(
                                    WellKnownSidType.WorldSid, null),
                                EventWaitHandleRights.FullControl,
                                AccessControlType.Allow);

                        // Create an EventWaitHandleSecurity object.
                        EventWaitHandleSecurity eventSecurity =
                            new EventWaitHandleSecurity();

                        // Add the EventWaitHandleAccessRule to the 
                        // EventWaitHandleSecurity object. 
                        eventSecurity.AddAccessRule(rule);

                        bool createdNew = false;
                        try
                        {
                            // If an event of this name already exists, the constructor opens it,
                            // createdNew stays false, and eventSecurity is not applied.
                            eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, strEventname, out createdNew, eventSecurity);
                        }
                        catch (System.UnauthorizedAccessException ex)
                        {

                            try
                            {
                                // Modify allows Set and Reset, Synchronize allows waiting; full
                                // control is not requested, since the existing event's security
                                // may refuse it.
                                eventHandle = EventWaitHandle.OpenExisting(strEventname, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize);
                                if (eventHandle != null)
                                {
                                    try
                                    {
                                        return eventHandle;
                                    }
                                    catch (Exception ex2)
                                    {
                                        Log.WriteLogFile("UA @ GGEH  [" + strEventname + "][" + ex2.ToString() + "]");
                                    }
                                }
                                else
                                {
                                    Log.WriteLogFile(strEventname + " Event creation is null");
                                }
                            }
                            catch (Exception ex2)
                            {
                                Log.WriteLogFile("E @ OpenExisting event [" + strEventname + "][" + ex2.ToString() + "]");
                            }
                        }
                    }

                    return eventHandle;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ GetGlobalEventHandle event [" + ex.ToString() + "]");
                    return eventHandle;
                }
            }
        }
    }

}
