/*
 * Works out the running Windows release from Environment.OSVersion and the native version
 * structure, and uses the result to start single-threaded-apartment worker threads. It reads INI
 * files to map machine ids to desktop shortcut names, and deletes the shortcuts of machines that
 * are no longer in the group host list. Window state is exposed through bindable properties that
 * raise PropertyChanged, and the group combo box and the move-computers permission are kept in
 * step with the group list. A connectivity check restarts the websocket and group-list threads,
 * chosen by INI settings, when the connection goes from offline to online. It also supplies a TLS
 * certificate validation callback and a loading flag guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Concurrent;
using Microsoft.Win32;
using ObriTo.Properties;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Logic

        /// <summary>
        /// Checks whether the OS version is above 6.0 and, if so, sets App.IsWindows7orAbove and
        /// restarts the printer-driver worker. The decision uses only the Version from
        /// Environment.OSVersion; if the GetVersionEx call fails, that is logged and the check goes
        /// on. Any other exception is caught by the outer handler and logged, so callers never see
        /// one.
        /// </summary>
        public void IsWindows7andAbove()
        {
            try
            {
                OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
                OperatingSystem os = Environment.OSVersion;
                osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                Version version = os.Version;
                try
                {
                    GetVersionEx(ref osVersionInfo);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
                }
                // Worked case: 6.1 passes the Minor test, 6.0 fails it, and any Major of 7 or
                // more, such as 10.0, passes on the first test. This method only ever sets the
                // flag to true and never resets it.
                if ((version.Major > 6) || (version.Major == 6 && version.Minor > 0))
                {
                    App.IsWindows7orAbove = true;
                    if (App.IsWindows7orAbove)
                    {
                        try
                        {
                            // Aborting a worker that is still running before replacing the field
                            // keeps a single printer-driver thread referenced by
                            // PrinterInstallThread. A second call therefore restarts the work
                            // instead of running two copies side by side.
                            if (PrinterInstallThread != null && PrinterInstallThread.IsAlive)
                            {
                                PrinterInstallThread.Abort();
                            }
                            PrinterInstallThread = new Thread(DoPrintDriverWork);
                            // The apartment state has to be set before Start, because a thread's
                            // apartment cannot be changed once it is running.
                            PrinterInstallThread.SetApartmentState(ApartmentState.STA);
                            PrinterInstallThread.Start();
                        }
                        catch (Exception e)
                        {
                            RPCSuiteLog.WriteLogFile("exception while StartLogin - DoWork [" + e.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception e45)
            {
                RPCSuiteLog.WriteLogFile("E @ IsWindows7andAbove [" + e45.ToString() + "]");
            }
        }
        public bool HandleRequestToBringIntoView { get; set; }
        /// <summary>
        /// Reads every raw entry of one INI section as "key=value" strings. The call fills the
        /// 32767-byte unmanaged buffer with null-terminated entries, and its returned count marks
        /// where the data ends. The loop then walks the buffer by address, reading one ANSI string
        /// at a time and stepping past its terminator. The buffer is freed before returning.
        /// Example: a section holding "A=1" and "BB=2" copies 9 characters. Reading at offset 0
        /// gives "A=1" with the next offset at 4, then "BB=2" with the next offset at 9, and the
        /// loop stops at end address 9.
        /// </summary>
        private static string[] GetAllKeysInIniFileSection(string strSectionName, string strIniFileName)
        {
            IntPtr buffer = Marshal.AllocHGlobal(32767);

            uint charactersCopied = IniFileForUnicode.GetPrivateProfileSection(
                                        strSectionName, buffer, (uint)32767, strIniFileName);

            long bufferElementAddress = buffer.ToInt64();
            long endAddress = bufferElementAddress + charactersCopied;
            // Starting from an empty array means a missing or empty section, which copies 0
            // characters, returns a zero-length array without entering the loop.
            string[] sectionValues = new string[0];

            while (bufferElementAddress < endAddress)
            {
                int currentSectionValueIndex = sectionValues.Length;
                // Each entry grows the array by exactly one slot, so the result keeps the entries
                // in buffer order with no spare elements.
                Array.Resize(ref sectionValues, currentSectionValueIndex + 1);
                string bufferElementValue = Marshal.PtrToStringAnsi(new IntPtr(bufferElementAddress));
                sectionValues[currentSectionValueIndex] = bufferElementValue;
                // PtrToStringAnsi stops at the terminating null, so the address advances by the
                // string's length plus one to land on the first byte of the next entry.
                bufferElementAddress = bufferElementAddress + (bufferElementValue.Length + 1);
            }

            Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;

            return sectionValues;
        }

        /// <summary>
        /// Deletes the desktop shortcut for one machine. The user name read from RPCSettings.ini
        /// selects the HostDesc.ini section "ShortCut_" plus that name, and the value stored there
        /// under MachineID is the shortcut's host name. Example: user name "user1" and entry
        /// "M1=Office" in section ShortCut_user1 give the path Desktop\Office.lnk, which is deleted
        /// only if it exists. The INI entry itself is left in place.
        /// </summary>
        private void RemoveShortcut(string MachineID)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string strUsername = ini.Read("Username", "DesktopIconClick");
            IniFileForUnicode writer = new IniFileForUnicode("HostDesc.ini");
            // Reading HostName
            string strHostname = writer.Read(MachineID, "ShortCut_" + strUsername);

            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The file name is built directly from the stored host name, so it must match the name
            // the shortcut was created with for the delete to find it.
            string remPath = path + "\\" + strHostname + ".lnk";
            if (File.Exists(remPath))
            {
                File.Delete(remPath);
            }
        }
        /// <summary>
        /// Deletes desktop shortcuts for machines that no longer appear in the given group list.
        /// Every entry of the user's ShortCut_ section is split into a machine id and a host name,
        /// and the id is looked for among the Children of every group. For each id with no match,
        /// Desktop\&lt;host name&gt;.lnk is deleted if that file exists. The INI entries are not
        /// removed here, so a later call sees the same ids again and finds no file to delete.
        /// </summary>
        private void RemoveShortcutList(List<GroupListDataModel> OriginalObsColGrpHostListData)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string strUsername = ini.Read("Username", "DesktopIconClick");
            IniFileForUnicode writer = new IniFileForUnicode("HostDesc.ini");

            // The full path, App.dataPath plus HostDesc.ini, is passed because the helper hands
            // the file name straight to the INI section read.
            string[] allkeys = GetAllKeysInIniFileSection("ShortCut_" + strUsername, App.dataPath + "HostDesc.ini"); 
            for (int i = 0; i < allkeys.Count(); i++)
            {
                // Splitting at '=' turns "M1=Office" into ["M1", "Office"]. Index 1 is read
                // further down, so each entry is expected to contain an '='. A host name that
                // itself contains '=' is cut at that character.
                string[] arryMacAndHostName = allkeys[i].Split('=');

                // The scan does not stop at the first match: every child of every group is
                // compared, and the flag only moves from false to true.
                bool bMacidExists = false;
                OriginalObsColGrpHostListData.ToList().ForEach(x =>
                {
                    x.Children.ToList().ForEach(y =>
                    {
                        if (y.MachineID == arryMacAndHostName[0])
                        {
                            bMacidExists = true;
                        }
                    });
                });

                //If mac id not exists, remove desktop shortcut with hostname
                if (!bMacidExists)
                {
                    string path = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string remPath = path + "\\" + arryMacAndHostName[1] + ".lnk";
                    if (File.Exists(remPath))
                    {
                        File.Delete(remPath);
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as IsWindows7andAbove with a threshold of Major 10. When the
        /// threshold is met, it sets App.IsWindows10orAbove and restarts BHSThread running DoWork
        /// as a single-threaded apartment. A GetVersionEx failure is logged and ignored, and
        /// exceptions from starting the thread are logged.
        /// </summary>
        public void IsWindows10andAbove()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            Version version = os.Version;
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
           
            // Version.Minor is never negative, so the second test reduces to Major equal to 10:
            // 10.0 passes and 6.3 does not.
            if ((version.Major > 10) || (version.Major == 10 && version.Minor >= 0))
            {
                App.IsWindows10orAbove = true;
                if (App.IsWindows10orAbove)
                {
                    try
                    {
                        // Aborting the old thread first keeps a single DoWork worker referenced by
                        // BHSThread.
                        if (BHSThread != null && BHSThread.IsAlive)
                        {
                            BHSThread.Abort();
                        }
                        BHSThread = new Thread(DoWork);
                        BHSThread.SetApartmentState(ApartmentState.STA);
                        BHSThread.Start();
                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("exception while StartLogin - DoWork [" + e.ToString() + "]");
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when GetOSName yields exactly "Windows 10". A Major 10 server, which
        /// GetOSName names "Windows Server 2016" or its (DC) form, returns false. If GetOSName
        /// throws, the exception is logged and the registry ProductName under the WOW6432Node
        /// CurrentVersion key is checked for "Windows 10" instead. An exception raised by that
        /// fallback is not caught here and reaches the caller.
        /// </summary>
        public static bool IsWindows10()
        {
            try
            {
                string strOSName = GetOSName();
                if (strOSName == "Windows 10")
                    return true;

                return false;
            }
            catch(Exception e23)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsWindows10 [" + e23.ToString() + "]");
                string keyName = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion";
                if (Registry.LocalMachine.OpenSubKey(keyName).GetValue("ProductName").ToString().Contains("Windows 10"))
                {
                    return true;
                }
                return false;
            }
            
        }
        /// <summary>
        /// Returns true only for version 6.1, which is also logged, and false for every other
        /// version read without error. If reading the version throws, the exception is logged and
        /// the method returns true.
        /// </summary>
        public bool IsWindows7()
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                Version version = os.Version;

                if (version.Major == 6 && version.Minor == 1)
                {
                    RPCSuiteLog.WriteLogFile("WIndows 7, Major: " + version.Major.ToString() + ", Minor: " + version.Minor.ToString());
                    return true;
                }
                return false;
            }
            catch (Exception e24)
            {
                RPCSuiteLog.WriteLogFile("E @ IsWindows7, ex: " + e24.ToString());
            }
            return true;
        }
        /// <summary>
        /// Delegates to WindowsOperatingSystemHelper.IsWindowsServer. Any exception gives false and
        /// is written to the console instead of the log file.
        /// </summary>
        public bool IsWindowsServer()
        {
            bool windowsServer = false;
            try
            {
                windowsServer = WindowsOperatingSystemHelper.IsWindowsServer();
            }
            catch(Exception e)
            {
                windowsServer = false;
                Console.WriteLine("$$$$$E @ IsWindowsServer [" + e.ToString() + "]");
            }
            return windowsServer;
        }
        /// <summary>
        /// Applies the same 6.1 test as IsWindows7 under its own log tag. On an exception it logs
        /// both the exception and an unknown-OS note, then returns true.
        /// </summary>
        public bool IsCodecViewerWindows7()
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                Version version = os.Version;

                if (version.Major == 6 && version.Minor == 1)
                {
                    RPCSuiteLog.WriteLogFile("WIndows 7, Major: " + version.Major.ToString() + ", Minor: " + version.Minor.ToString());
                    return true;
                }
                return false;
            }
            catch (Exception e24)
            {
                RPCSuiteLog.WriteLogFile("E @ IsCodecViewerWindows7, ex: " + e24.ToString());
            }
            RPCSuiteLog.WriteLogFile("UnKnown OSInfo");
            return true;
        }

        /// <summary>
        /// Returns true for 6.2 and 6.3, which GetOSName names Windows 8 and Windows 8.1 on
        /// workstations. Servers with those numbers also pass, since the product type is not
        /// checked here. If reading the version throws, the exception is logged and the method
        /// returns true.
        /// </summary>
        public bool IsWindows8()
        {
            try
            {
                OperatingSystem os = Environment.OSVersion;
                Version version = os.Version;

                if (version.Major == 6)
                {
                    if (version.Minor == 2 || version.Minor == 3)
                    {
                        RPCSuiteLog.WriteLogFile("WIndows 8, Major: " + version.Major.ToString() + ", Minor: " + version.Minor.ToString());
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e24)
            {
                RPCSuiteLog.WriteLogFile("E @ IsWindows8, ex: " + e24.ToString());
            }
            RPCSuiteLog.WriteLogFile("@@@UnKnown OSInfo - IsWindows8");
            return true;
        }

        /// <summary>
        /// Builds a display name from the platform id, the Major and Minor of
        /// Environment.OSVersion, and the product type in the native version structure. In the 5.2,
        /// 6.x and 10 branches, wProductType 3 gives the server name, 2 gives that name with
        /// "(DC)", and any other value gives the workstation name. Combinations not listed, such as
        /// 6.4, Major 11 or a non-Windows platform, leave "UNKNOWN".
        /// </summary>
        public static string GetOSName()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;
            // The size field is set before the native call, which reads it to know which structure
            // layout it was given.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            Version version = os.Version;
            try
            {
                // If the structure is not filled, it keeps its zeroed fields, so wProductType is 0
                // and every branch below falls back to the workstation name.
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Cannot distinguish between server and workstation");
            }
            string osName = "UNKNOWN";
            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // Only Minor is checked for this platform; a Minor other than 0, 10 or 90
                        // leaves "UNKNOWN".
                        switch (version.Minor)
                        {
                            case 0:
                                osName = "Windows 95";
                                break;
                            case 10:
                                if (version.Revision.ToString() == "2222A")
                                    osName = "Windows 98 Second Edition";
                                else
                                    osName = "Windows 98";
                                break;
                            case 90:
                                osName = "Windows Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        // Major picks the family and Minor the release within it. Major values
                        // other than 3, 4, 5, 6 and 10, and Minor values not listed under 5 or 6,
                        // leave "UNKNOWN".
                        switch (version.Major)
                        {
                            case 3:
                                osName = "Windows NT 3.51";
                                break;
                            case 4:
                                osName = "Windows NT 4.0";
                                break;
                            case 5:
                                if (version.Minor == 0)
                                    osName = "Windows 2000";
                                else if (version.Minor == 1)
                                    osName = "Windows XP";
                                else if (version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            osName = "Windows Server 2003 (or 2003 R2)";
                                        }
                                        else if (osVersionInfo.wProductType == 2)
                                        {
                                            osName = "Windows Server 2003 (or 2003 R2) (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows XP";
                                        }
                                    }
                                    catch (Exception e424)
                                    {
                                        osName = "Windows XP";
                                    }
                                }
                                break;
                            // Worked case: 6.1 with wProductType 1 gives "Windows 7", with 3 gives
                            // "Windows Server 2008 R2", and with 2 gives "Windows Server 2008 R2
                            // (DC)".
                            case 6:
                                if (version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            osName = "Windows Server 2008";
                                        }
                                        else if (osVersionInfo.wProductType == 2)
                                        {
                                            osName = "Windows Server 2008 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows Vista";
                                        }
                                    }
                                    catch (Exception e356)
                                    {
                                        osName = "Windows Vista";
                                    }
                                }
                                else if (version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            osName = "Windows Server 2008 R2";
                                        }
                                        else if (osVersionInfo.wProductType == 2)
                                        {
                                            osName = "Windows Server 2008 R2 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows 7";
                                        }
                                    }
                                    catch (Exception e435)
                                    {
                                        osName = "Windows 7";
                                    }
                                }
                                else if (version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            osName = "Windows Server 2012";
                                        }
                                        else if (osVersionInfo.wProductType == 2)
                                        {
                                            osName = "Windows Server 2012 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows 8";
                                        }
                                    }
                                    catch (Exception e425)
                                    {
                                        osName = "Windows 8";
                                    }
                                }
                                else if (version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            osName = "Windows Server 2012 R2";
                                        }
                                        else if (osVersionInfo.wProductType == 2)
                                        {
                                            osName = "Windows Server 2012 R2 (DC)";
                                        }
                                        else
                                        {
                                            osName = "Windows 8.1";
                                        }
                                    }
                                    catch (Exception e25)
                                    {
                                        osName = "Windows 8.1";
                                    }
                                }
                                break;
                            // The name depends only on Major 10 and the product type, not on Minor
                            // or build. Every Major 10 server is therefore reported as "Windows
                            // Server 2016" and every workstation as "Windows 10", the exact string
                            // IsWindows10 compares against.
                            case 10:
                                try
                                {
                                    if (osVersionInfo.wProductType == 3)
                                    {
                                        osName = "Windows Server 2016";
                                    }
                                    else if (osVersionInfo.wProductType == 2)
                                    {
                                        osName = "Windows Server 2016 (DC)";
                                    }
                                    else
                                    {
                                        osName = "Windows 10";
                                    }
                                }
                                catch (Exception e2)
                                {
                                    RPCSuiteLog.WriteLogFile("exception differentiating server from workstation: " + e2.Message);
                                    osName = "Windows 10";
                                }
                                break;
                        }
                        break;
                    }
            }
            return osName;
        }
        #endregion
        /// <summary>
        /// Static, so one selection collection is shared by every instance of this window.
        /// </summary>
        public static ObservableCollection<GroupListDataModel> SelectedNodes { get; set; }
        private bool AvoidMouseOverIssue { get; set; }
        /// <summary>
        /// Assigning a new collection raises a change notification so bindings pick up the new
        /// instance. Additions and removals inside the collection are reported by
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<GroupListDataModel> Ent_ObsColGrpHostListData
        {
            get { return _ent_ObsColGrpHostListData; }
            set
            {
                _ent_ObsColGrpHostListData = value;
                OnPropertyChanged("Ent_ObsColGrpHostListData");
            }
        }

        public IntPtr applicationHandle { get; set; }

        /// <summary>
        /// FindWindow with a null class name matches any top-level window whose title equals the
        /// argument, and returns IntPtr.Zero when none does.
        /// </summary>
        public IntPtr GetHandleWindow(string title)
        {
            return FindWindow(null, title);
        }
        /// <summary>
        /// ExpandGroupName and LastExpandGroupName only store their fields and raise no change
        /// notification, so a binding to them does not refresh on assignment.
        /// </summary>
        public string ExpandGroupName { 
            get {
                return _expandGroupName;
            } 
            set {
                _expandGroupName = value;
            } }

        public string LastExpandGroupName
        {
            get
            {
                return _lastExpandGroupName;
            }
            set
            {
                _lastExpandGroupName = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null test skips raising the event when nothing has subscribed.
        /// </summary>
        private void FirePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        // control the state of instant access button 
        public bool InstantAccessButtonEnabled
        {
            get { return _instantAccessButtonEnabled; }
            set
            {
                _instantAccessButtonEnabled = value;
                FirePropertyChangedEvent("InstantAccessButtonEnabled");
            }
        }

        /// <summary>
        /// Each of these three visibility properties notifies under its own name, so bindings to
        /// each one update independently.
        /// </summary>
        public System.Windows.Visibility ShowOnlineLV { get { return _showOnlineLV; } set { _showOnlineLV = value; FirePropertyChangedEvent("ShowOnlineLV"); } }
        public System.Windows.Visibility ShowInsessionLV { get { return _showInsessionLV; } set { _showInsessionLV = value; FirePropertyChangedEvent("ShowInsessionLV"); } }
        public System.Windows.Visibility ShowOfflineLV { get { return _showOfflineLV; } set { _showOfflineLV = value; FirePropertyChangedEvent("ShowOfflineLV"); } }
        public string NoListContent
        {
            get { return _noListContent; }
            set
            {
                _noListContent = value;
                FirePropertyChangedEvent("NoListContent");
            }
        }
        public System.Windows.Visibility AllowWindowsLoginVis
        {
            get { return _allowWindowsLoginVis; }
            set
            {
                _allowWindowsLoginVis = value;
                OnPropertyChanged("AllowWindowsLoginVis");
            }
        }

        public string VersionText { get; set; }
        // user name box
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                FirePropertyChangedEvent("Username");
            }
        }

        // Session ID box
        public string SessionIDEditText
        {
            get { return _sessionIDEditText; }
            set
            {
                _sessionIDEditText = value;
                FirePropertyChangedEvent("SessionIDEditText");
            }
        }

        // control the state of setup button 
        public bool SetupUAccessEnabled
        {
            get { return _setupUAccessEnabled; }
            set
            {
                _setupUAccessEnabled = value;
                FirePropertyChangedEvent("SetupUAccessEnabled");
            }
        }

        // control setup button display
        public string SetupUAccessContent
        {
            get { return _setupUAccessContent; }
            set
            {
                _setupUAccessContent = value;
                FirePropertyChangedEvent("SetupUAccessContent");
            }
        }

        public string RpcHostStatusColor
        {
            get { return _rpcHostStatusColor; }
            set
            {
                _rpcHostStatusColor = value;
                FirePropertyChangedEvent("RpcHostStatusColor");
            }
        }

        // control state of connect button 
        public bool ConnectButtonEnabled
        {
            get { return _connectButtonEnabled; }
            set
            {
                _connectButtonEnabled = value;
                FirePropertyChangedEvent("ConnectButtonEnabled");
            }
        }

        /// <summary>
        /// A null assignment is ignored and keeps the previous list, yet the change notification is
        /// still raised. Otherwise the list is stored, the combo box is rebuilt, and
        /// CanMoveComputers is derived from the count. One group for a group user gives false; one
        /// group for any other user, or two or more groups, gives true; an empty list gives false.
        /// Example: three groups give true and log the count 3.
        /// </summary>
        public List<GroupNameID> lstGroupNameID 
        { 
            get 
            { 
                return _lstGroupNameID; 
            }
            set
            {
                if(value != null)
                {
                    _lstGroupNameID = value;
                    // UpdateGroupComboBox reads the list through this property's getter, so the
                    // field must be assigned before the call.
                    UpdateGroupComboBox();

                    if (_lstGroupNameID != null && _lstGroupNameID.Count >= 1)
                    {
                        if (_lstGroupNameID.Count == 1 && App.IsGroupUser)
                        {
                            CanMoveComputers = false;
                        }
                        else
                        {
                            CanMoveComputers = true;
                            RPCSuiteLog.WriteLogFile("Move computer option enabled, since group count [" + _lstGroupNameID.Count + "]");
                        }
                    }
                    else
                    {
                        CanMoveComputers = false;
                        RPCSuiteLog.WriteLogFile("Move computer option disabled");
                    }
                }
                FirePropertyChangedEvent("lstGroupNameID");
            }            
        }

        /// <summary>
        /// Update the data in group selection combobox
        /// </summary>
        private void UpdateGroupComboBox()
        {
            try
            {
                // Works on a copy of lstGroupNameID, so the stored list itself is never modified.
                // It adds a DEFAULT entry with team_id "-1" only when no entry already carries the
                // DEFAULT name, then sorts the copy and hands it to the UI thread. Exceptions are
                // logged rather than thrown, so a failed rebuild leaves the combo box as it was.
                GroupNameID _defualtGroup = new GroupNameID { team_id = "-1", team_name = Properties.strings.DEFAULT };
                List<GroupNameID> _groupList = lstGroupNameID.ToList();

                if (!_groupList.ToList().Any(x => x.team_name == Properties.strings.DEFAULT))
                {
                    _groupList.Add(_defualtGroup);
                }

                // Ordering descending on a bool puts true first, so the DEFAULT entry leads and
                // the rest follow by name: ["B", "A"] becomes [DEFAULT, "A", "B"].
                _groupList = _groupList.OrderByDescending(x => x.team_name == Properties.strings.DEFAULT).ThenBy(x => x.team_name).ToList();

                // BeginInvoke queues the update on the window's dispatcher and returns at once, so
                // the setter can run on a background thread. The combo box changes later on the UI
                // thread, using the list and default entry captured here.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                    delegate ()
                    {
                        GroupCombobox.SelectedItem = _defualtGroup;
                        GroupCombobox.ItemsSource = _groupList;
                    }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ UpdateGroupComboBox : " + ex.ToString());
            }
        }
        /// <summary>
        /// for Getting the selected group in combobox
        /// </summary>
        private GroupNameID SelectedGrop { get; set; }

        #region UIRelated
        /// <summary>
        /// Checks connectivity with InternetGetConnectedState on each call. When offline, it shows
        /// the banner, aborts the refresh-websocket thread and clears _internetStatus. When online
        /// while _internetStatus is false, it closes IEW, restarts the group-list thread and
        /// restarts websocket work, then sets _internetStatus. The recovery work therefore runs
        /// once per offline-to-online transition rather than on every online check. All exceptions
        /// are caught and logged.
        /// </summary>
        private void IsConnectedtoInternet(object sender, EventArgs e)
        {
            try
            {
                int intDesc;
                bInternet = InternetGetConnectedState(out intDesc, 0);

                if (!bInternet)
                {
                    // UI elements are touched only through the application dispatcher, and Invoke
                    // waits for the change. The null-conditional calls skip the change when there
                    // is no current application or dispatcher.
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(()=> {
                        if (InternetErrorMessage.Visibility == Visibility.Collapsed)
                        {
                            InternetErrorMessage.Visibility = Visibility.Visible;
                        }
                    }));

                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                    {
                        SuiteWebsocketForRefreshThread.Abort();
                    }
                    // Clearing the flag is what arms the recovery branch for the next online
                    // check.
                    _internetStatus = false;
                }
                else
                {
                    if (!_internetStatus)
                    {
                        try
                        {
                            // With the Login flag set to "true", the banner is hidden and IEW is
                            // closed. Otherwise only IEW is closed and the banner is left as it
                            // is.
                            if (ini.Read("Login", "DesktopIconClick") == "true")
                            {
                                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() => {
                                    if (InternetErrorMessage.Visibility == Visibility.Visible)
                                    {
                                        InternetErrorMessage.Visibility = Visibility.Collapsed;
                                    }
                                    try
                                    {
                                        if (IEW != null)
                                        {
                                            if (IEW.IsVisible)
                                            {
                                                IEW.Close();
                                            }
                                        }
                                        else
                                        {
                                            IEW.Close();
                                        }
                                    }
                                    catch (Exception e66464)
                                    {
                                    }
                                }));
                            }
                            else
                            {
                                System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() => {
                                    if (IEW != null && IEW.IsVisible)
                                    {
                                        IEW.Close();
                                    }
                                }));
                            }
                            try
                            {
                                // The lock stops two overlapping checks from both replacing the
                                // group-list thread at once. The old thread is aborted before the
                                // new one starts.
                                lock (GroupApiInternetlockFunction)
                                {
                                    if (GroupAPICallAfterNetworkRestoredThread != null && GroupAPICallAfterNetworkRestoredThread.IsAlive)
                                    {
                                        GroupAPICallAfterNetworkRestoredThread.Abort();
                                    }

                                    GroupAPICallAfterNetworkRestoredThread = new Thread(() => {CallGroupAPIAfterNetworkRestored(); });
                                    GroupAPICallAfterNetworkRestoredThread.SetApartmentState(ApartmentState.STA);
                                    GroupAPICallAfterNetworkRestoredThread.Start();
                                }
                            }
                            catch (Exception e1)
                            {
                                RPCSuiteLog.WriteLogFile("E @ ICI while calling group api [" + e1.ToString() + "]");
                            }

                            // Worked cases: ServiceType "2" or "3" with ServiceStarted "1"
                            // restarts the websocket through RestartWebSocket(false). ServiceType
                            // 2 or 3 with any other ServiceStarted value, or any other
                            // ServiceType, starts StartNewWesockAutoRefresh instead. In every case
                            // a live thread of that kind is aborted first.
                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    RPCSuiteLog.WriteLogFile("WebSocket Restarting After network up");
                                    if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                                    {
                                        RestartWebSocketThread.Abort();
                                    }
                                    RestartWebSocketThread = new Thread(() => RestartWebSocket(false));
                                    RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                                    RestartWebSocketThread.Start();
                                }
                                else
                                {
                                    RPCSuiteLog.WriteLogFile("Since machine not configured, so restarting websocket after network up");
                                    if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                                    {
                                        SuiteWebsocketForRefreshThread.Abort();
                                    }
                                    SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                                    SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                                    SuiteWebsocketForRefreshThread.Start();
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Since machine not configured, so restarting websocket after network up");
                                if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                                {
                                    SuiteWebsocketForRefreshThread.Abort();
                                }
                                SuiteWebsocketForRefreshThread = new Thread(StartNewWesockAutoRefresh);
                                SuiteWebsocketForRefreshThread.SetApartmentState(ApartmentState.STA);
                                SuiteWebsocketForRefreshThread.Start();
                            }
                            RPCSuiteLog.WriteLogFile("Network came, set the event for service to restart websocket");
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Error in restarting websocket after internet is available,Error : " + ex?.Message);
                        }
                    }
                    // The flag is set even when the restart above failed and was logged, so the
                    // recovery branch does not run again until a later check finds the connection
                    // down.
                    _internetStatus = true;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsConnectedtoInternet : " + ex.ToString());
            }
        }

        /// <summary>
        /// Calls Group Api after network restored
        /// </summary>
        private void CallGroupAPIAfterNetworkRestored()
        {
            // Calls the group API only if the last call failed, meaning bGroupApiSuccess is false,
            // and CanAccessGroups allows it. The last trigger time is kept through the ini field,
            // in the section named by the current user name. The call is made now when more than 3
            // minutes have passed or the UI was launched after a restart; otherwise it is
            // deferred. With no stored time, the current time is recorded and the API is called
            // once.
            if (!bGroupApiSuccess && CanAccessGroups())
            {
                RPCSuiteLog.WriteLogFile("Previously group api failed, so that calling group api");

                double nMinutes = 0;
                string strGroupApiTriggerTime = ini.Read("GroupApiTriggerTime", ini.Read("Username", "DesktopIconClick"));

                if (!string.IsNullOrEmpty(strGroupApiTriggerTime))
                {
                    // The stored text is parsed with Convert.ToDateTime and written with
                    // DateTime.Now.ToString, both in the current culture, so the round trip
                    // depends on that culture staying the same.
                    DateTime previousCallTime = Convert.ToDateTime(strGroupApiTriggerTime);
                    nMinutes = DateTime.Now.Subtract(previousCallTime).TotalMinutes;
                    RPCSuiteLog.WriteLogFile("After network resotred - difference between previous GroupApiTriggerTime and present[" + nMinutes + "][" + App.UILaunchedAfterSystemRestarted.ToString() + "]");

                    // Worked case: a stored time two minutes ago gives nMinutes 2, so unless
                    // App.UILaunchedAfterSystemRestarted is set the call is deferred; five minutes
                    // ago gives 5 and calls now. The restart flag is cleared after use, so later
                    // recoveries rely on the time test alone. The stored time is not updated on
                    // this path.
                    if (nMinutes > 3 || App.UILaunchedAfterSystemRestarted)
                    {
                        LaunchGetGroupListFromBrokerThread();
                        
                        App.UILaunchedAfterSystemRestarted = false;
                        RPCSuiteLog.WriteLogFile("After network resotred - difference between previous GroupApiTriggerTime [" + nMinutes + "] and UI launched after restart system[" + App.UILaunchedAfterSystemRestarted.ToString() + "]");
                    }
                    else //Call After 3 min, so that we can avoid multiple times calling group api
                    {
                        // The deferred call also goes through LaunchGetGroupListFromBrokerThread,
                        // so it replaces rather than duplicates a running group-list thread.
                        debounceGroupApiTimer.Debounce(180000, (parm) => { //3 * 60 * 1000 //for 3 minute
                            RPCSuiteLog.WriteLogFile("Calling Get GroupList From Broker after network resotred - dbt");
                            LaunchGetGroupListFromBrokerThread();
                        }, null);
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("GroupApiTriggerTime is null, so calling group api one time");
                    ini.Write("GroupApiTriggerTime", DateTime.Now.ToString(), ini.Read("Username", "DesktopIconClick"));
                    LaunchGetGroupListFromBrokerThread();
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("Ignoring group api calling after network up");
            }
        }

        /// <summary>
        /// Aborts a live group-list thread before starting a new STA thread that runs
        /// GetGroupListFromBroker(true). Both the immediate and the deferred paths use this, so
        /// CallGroupApiThread refers to the latest request.
        /// </summary>
        private void LaunchGetGroupListFromBrokerThread()
        {
            if (CallGroupApiThread != null && CallGroupApiThread.IsAlive)
            {
                CallGroupApiThread.Abort();
            }

            CallGroupApiThread = new Thread(() => GetGroupListFromBroker(true));
            CallGroupApiThread.SetApartmentState(ApartmentState.STA);
            CallGroupApiThread.Start();
        }
        #endregion

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature, where returning true accepts
        /// the server certificate. No policy errors means acceptance. When chain errors are
        /// flagged, each chain status is inspected: a self-signed certificate with status
        /// UntrustedRoot is rejected with its own log line, and any other status besides NoError is
        /// also rejected. Policy errors that include no chain error, such as a name mismatch alone,
        /// are rejected.
        /// </summary>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                return true;
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {

                        // Subject equal to Issuer is what marks a certificate as self-signed for
                        // this check. Only that case paired with UntrustedRoot gets the separate
                        // log message, since any status other than NoError leads to false anyway.
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are invalid. 
                            RPCSuiteLog.WriteLogFile("RPC : Certificate Validation : Suit: Self-signed certificates with an untrusted root are invalid. ");
                            return false;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                RPCSuiteLog.WriteLogFile("RPC : Certificate Validation : Suit :  the certificate is invalid ");
                                // If there are any other errors in the certificate chain, the certificate is invalid, so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, no status in the certificate chain 
                // reported an error, so return true.
                return true;
            }
            else
            {
                // In all other cases, return false.
                RPCSuiteLog.WriteLogFile("RPC : Certificate Validation : Suite : If there are errors in the certificate chain, look at each error to determine the cause. ");
                return false;
            }
        }

        /// <summary>
        /// Reads and writes of IsComputerLoadingVisibile go through the same lock object, so a
        /// thread calling GetComputerLoadingVisibility sees the last value written by
        /// UpdateComputerLoadingVisibility.
        /// </summary>
        public void UpdateComputerLoadingVisibility(bool value)
        {
            lock (_lockComputerLoadingObject)
            {
                IsComputerLoadingVisibile = value;
            }
        }
        public bool GetComputerLoadingVisibility()
        {
            lock (_lockComputerLoadingObject)
            {
                return IsComputerLoadingVisibile;
            }
        }
    }
}
