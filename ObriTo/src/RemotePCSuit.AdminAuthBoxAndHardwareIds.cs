/*
 * Gathers machine identifiers from WMI and from network interfaces, and makes the host description
 * unique within the host list. It also styles and toggles the login controls, picks visibility and
 * icons for shared computers, and runs the admin-credential flow. Each identifier helper logs its
 * errors and returns a string, which may be empty, instead of throwing. In the credential flow,
 * LaunchAdminAuthBox opens an AdminAuthBox. SendAdminAuthBoxMsgTo stores the credentials, sends
 * them as JSON over a temporary websocket, starts WaitForRecevingData on its own thread, and
 * starts a BackgroundWorker that waits on a named global event. The reader sets that event when a
 * ValidateCred reply arrives, and the worker's completion reopens the box unless the connection
 * has been marked validated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using System.Threading;
using ObriTo.Common;
using System.Net.NetworkInformation;
using System.Management;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Net;
using System.Security.Principal;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Runtime.CompilerServices;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region SystemBasedDetails
        /// <summary>
        /// Enumerates every Win32_DiskDrive and reduces each serial number to ASCII letters and
        /// digits. It joins the non-empty results with "|" in enumeration order, so serials "
        /// WD-123 " and "S2X_9" give "WD123|S2X9". Drives whose serial is empty before or after
        /// cleaning are logged and skipped. Any exception ends the enumeration and is logged, and
        /// whatever was joined up to that point is returned, which can be an empty string.
        /// </summary>
        private static string HardDiskSerialNumber()
        {
            string value = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject wmi_HD in searcher.Get())
                {
                    string strHardDiskSerialNumber = wmi_HD.GetPropertyValue("SerialNumber").ToString().Trim();
                    if (!string.IsNullOrEmpty(strHardDiskSerialNumber))
                    {
                        try
                        {
                            // Strips every character outside A-Z, a-z and 0-9, so dashes, spaces
                            // and underscores disappear. If nothing is left, the else branch below
                            // logs it.
                            strHardDiskSerialNumber = Regex.Replace(strHardDiskSerialNumber, @"[^A-Za-z0-9]", "");
                        }
                        catch (Exception Ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ HardDiskSerialNumber 1 : " + Ex.ToString());
                        }
                        if (!string.IsNullOrEmpty(strHardDiskSerialNumber))
                        {
                            // The first serial is taken as is and later ones are prefixed with
                            // "|", so the result never starts with a separator.
                            if (string.IsNullOrEmpty(value))
                            {
                                value = strHardDiskSerialNumber;
                            }
                            else
                            {
                                value = value + "|" + strHardDiskSerialNumber;
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("one of the Hard disks serial number empty 1");
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("one of the Hard disks serial number empty 2");
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ HardDiskSerialNumber : " + exception.ToString());
            }
            RPCSuiteLog.WriteLogFile("Full Hard Disk SerialNumber: " + value);
            try
            {
                GC.Collect();
            }
            catch (Exception exGC)
            {
                RPCSuiteLog.WriteLogFile("E @ HardDiskSerialNumber GC Collect : [" + exGC.ToString() + "]");
            }
            return value;
        }
        /// <summary>
        /// Returns the last six characters of the first unicast address whose text contains "fe80",
        /// searching adapters in enumeration order, after removing ":" and "%". For
        /// "fe80::1a2b:3c4d:5e6f%12" the stripped text is "fe801a2b3c4d5e6f12" and the result is
        /// "5e6f12", so the scope index digits stay in. It returns empty if no adapter matches or
        /// on an error.
        /// </summary>
        private static string GetAdapterPhysicalAddress()
        {
            string addressV6 = string.Empty;
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    var address = adapter.GetIPProperties().UnicastAddresses.Where(x => x.Address.ToString().Contains("fe80")).Select(x => x.Address).FirstOrDefault();
                    if (address != null)
                    {
                        addressV6 = address.ToString().Replace(":", "").Replace("%", "");
                        addressV6 = addressV6.Substring(addressV6.Length - 6);
                        // Stops at the first adapter with a match, so later adapters are never
                        // read.
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ GetAdapterPhysicalAddress: " + exception.ToString());
            }
            return addressV6;
        }
        private string GetSerialNumber()
        {
            ManagementObjectSearcher ms1 = new ManagementObjectSearcher("select * from Win32_Processor");
            string serial = "";
            ms1.Query = new ObjectQuery("select * from Win32_BIOS");
            foreach (ManagementObject wmi_HD in ms1.Get())
            {
                serial = serial + wmi_HD.GetPropertyValue("SerialNumber").ToString();

                MessageBox.Show("From Win32_BIOS : " + serial);
            }
            return string.Empty;
        }
        /// <summary>
        /// Connects to the local root\CIMV2 namespace and reads UUID from
        /// Win32_ComputerSystemProduct, keeping the first non-empty value. It then removes the
        /// dashes and keeps at most the first ten characters. For example,
        /// "12345678-9ABC-DEF0-1234-56789ABCDEF0" becomes "123456789A". A WMI error is logged and
        /// leaves the value empty.
        /// </summary>
        private string GetUUID()
        {
            string uUID = string.Empty;
            try
            {
                string scope = String.Format(@"\\{0}\root\CIMV2", "localhost");
                ManagementScope MgmtScope = new ManagementScope(scope);
                MgmtScope.Connect();
                ObjectQuery selectQuery = new ObjectQuery("SELECT UUID FROM Win32_ComputerSystemProduct");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(MgmtScope, selectQuery);
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    uUID = managementObject["UUID"].ToString();
                    if (!string.IsNullOrEmpty(uUID))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetUUID: " + ex.ToString());
            }
            // The full UUID is logged before it is shortened. Values of ten characters or fewer
            // after the dashes are removed are returned whole.
            RPCSuiteLog.WriteLogFile("Full UUID: " + uUID);
            uUID = uUID.Replace("-", "");
            if (uUID.Length > 10)
            {
                uUID = uUID.Substring(0, 10);
            }
            return uUID;
        }
        /// <summary>
        /// Uses the same "fe80" match as GetAdapterPhysicalAddress but keeps the first six
        /// characters instead of the last. It scans the interfaces the caller passes in and returns
        /// on the first match, so "fe80::1a2b:3c4d:5e6f%12" gives "fe801a".
        /// </summary>
        private string GetIPV6(NetworkInterface[] interfaces)
        {
            string mIPV6 = string.Empty;
            try
            {
                foreach (NetworkInterface interfaceInfo in interfaces)
                {
                    foreach (UnicastIPAddressInformation ipInfo in interfaceInfo.GetIPProperties().UnicastAddresses)
                    {
                        if (ipInfo.Address.ToString().Contains("fe80"))
                        {
                            mIPV6 = ipInfo.Address.ToString().Replace(":", "").Replace("%", "");

                            if (mIPV6.Length > 6)
                            {
                                mIPV6 = mIPV6.Substring(0, 6);
                            }
                            return mIPV6;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ GetIPV6 : " + exception.ToString());
            }
            // Reached only when nothing matched or an exception occurred. It applies the same
            // six-character cap on that path.
            if (mIPV6.Length > 6)
            {
                mIPV6 = mIPV6.Substring(0, 6);
            }
            return mIPV6;
        }
        /// <summary>
        /// Callers can fetch the interfaces once and pass the same array to both GetIPV6 and
        /// GetAllIPV6Address, so both scan one snapshot.
        /// </summary>
        private NetworkInterface[] GetAllNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }
        /// <summary>
        /// For each interface, takes only its first "fe80" address, strips ":" and "%", and joins
        /// the per-interface values with "|" without truncating them. Interfaces without a match
        /// add nothing. An exception ends the scan and returns what was joined so far.
        /// </summary>
        private string GetAllIPV6Address(NetworkInterface[] interfaces)
        {
            string iPV6 = string.Empty;
            try
            {
                foreach (NetworkInterface interfaceInfo in interfaces)
                {
                    foreach (UnicastIPAddressInformation ipInfo in interfaceInfo.GetIPProperties().UnicastAddresses)
                    {
                        if (ipInfo.Address.ToString().Contains("fe80"))
                        {
                            string remIPV6 = ipInfo.Address.ToString().Replace(":", "").Replace("%", "");
                            if (string.IsNullOrEmpty(iPV6))
                            {
                                iPV6 = remIPV6;
                            }
                            else
                            {
                                iPV6 = iPV6 + "|" + remIPV6;
                            }
                            // This break only leaves the inner loop, so the scan continues with
                            // the next interface.
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ GetAllIPV6Address : " + exception.ToString());
            }
            return iPV6;
        }
        /// <summary>
        /// Reads the host description from HostDesc.ini, falling back to the machine name when it
        /// is blank. While CompleteHostList holds a MachineName equal to the candidate, it tries
        /// the name plus "_Cloned" and a counter starting at 1. The first free name is then written
        /// under both "Host Description" and "ScriptHostDesc" to ini and to the Unicode file.
        /// </summary>
        private void UpdateHostDesc()
        {
            try
            {
                IniFileForUnicode ConfigWinUnicode;
                ConfigWinUnicode = new IniFileForUnicode("HostDesc.ini");

                string configHostDesc = ConfigWinUnicode.ReadUnicodeData("Host Description", "RegSettings").Trim();
                if (string.IsNullOrEmpty(configHostDesc))
                {
                    configHostDesc = System.Environment.MachineName;
                }
                int i = 1;
                string tempConfigHostDesc = configHostDesc;
                if (!string.IsNullOrEmpty(tempConfigHostDesc))
                {
                    // Each candidate is built from the original configHostDesc, not from the
                    // previous candidate, so suffixes do not pile up: "PC" is tried as
                    // "PC_Cloned1", then "PC_Cloned2". The loop ends only when no entry matches.
                    while (CheckHostDescExists(tempConfigHostDesc))
                    {
                        // Names longer than 39 characters are cut to their first 38 before the
                        // suffix. A 45-character name with i = 1 therefore becomes 38 + 7 + 1 = 46
                        // characters, while a name of exactly 39 keeps its length and becomes 47.
                        if (configHostDesc.Length > 39)
                        {
                            tempConfigHostDesc = configHostDesc.Substring(0, 38) + "_Cloned" + i.ToString();
                        }
                        else
                        {
                            tempConfigHostDesc = configHostDesc + "_Cloned" + i.ToString();
                        }
                        i = i + 1;
                    }

                    // The same value goes to both the ini object and the Unicode file, and under
                    // both keys, so readers of either store see one name.
                    ini.Write("Host Description", tempConfigHostDesc, "RegSettings");
                    ini.Write("ScriptHostDesc", tempConfigHostDesc, "RegSettings");

                    ConfigWinUnicode.WriteUnicode("Host Description", tempConfigHostDesc, "RegSettings");
                    ConfigWinUnicode.WriteUnicode("ScriptHostDesc", tempConfigHostDesc, "RegSettings");
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ UpdateHostDesc: " + exception.ToString());
            }

        }
        /// <summary>
        /// Compares HostDesc exactly and case-sensitively against MachineName of each entry in
        /// CompleteHostList. An exception is logged and treated as "not found", which ends the loop
        /// in UpdateHostDesc.
        /// </summary>
        private bool CheckHostDescExists(string HostDesc)
        {
            try
            {
                List<GroupListDataModel> checkList = new List<GroupListDataModel>();
                checkList = CompleteHostList.Where(x => x.MachineName == HostDesc).ToList();
                if (checkList.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ CheckHostDescExists: " + exception.ToString());
            }
            return false;
        }
        /// <summary>
        /// Acts only when ServiceType in "General Settings" is "2" or "3" and ServiceStarted is
        /// "1". In that case it writes ServiceStarted "0", waits five seconds and writes "1" again.
        /// Any other values leave the ini unchanged. The values are re-read and trimmed for the
        /// tests, while the logged copies are untrimmed.
        /// </summary>
        private void RestartService()
        {
            try
            {
                string config_ServiceType = ini.Read("ServiceType", "General Settings");
                string config_ServiceStarted = ini.Read("ServiceStarted", "General Settings");

                RPCSuiteLog.WriteLogFile(string.Format("MACIDWithSerialNumber: {0} {1} {2} ", "ServiceType", "-", config_ServiceType));
                RPCSuiteLog.WriteLogFile(string.Format("MACIDWithSerialNumber: {0} {1}  {2}", "ServiceStarted", "-", config_ServiceStarted));
                if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                {
                    if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        RPCSuiteLog.WriteLogFile(string.Format("MACIDWithSerialNumber:  Setting  {0} to 0", "ServiceStarted"));
                        ini.Write("ServiceStarted", "0", "General Settings");
                        // This sleep blocks the calling thread for the full 5000 ms. If it runs on
                        // the UI thread, the window stops responding for that time.
                        System.Threading.Thread.Sleep(5000);
                        ini.Write("ServiceStarted", "1", "General Settings");
                        RPCSuiteLog.WriteLogFile(string.Format("MACIDWithSerialNumber:  Setting  {0}  to 1", "ServiceStarted"));
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("E @ RestartService: " + exception.ToString());
            }
        }
        #endregion

        #region Check box without DLL
        /// <summary>
        /// The focus handlers darken the label to gray 64 on focus and lighten it to gray 128 when
        /// focus is lost. The forgot-password handlers below do the same between two blues.
        /// </summary>
        private void Remember_CheckBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Remember_CheckBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
        }
        private void Remember_CheckBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Remember_CheckBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
        }
        private void ForgotPasswordButton_GotFocus(object sender, RoutedEventArgs e)
        {
            ForgotPasswordButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 44, 176, 226));
        }
        private void ForgotPasswordButton_LostFocus(object sender, RoutedEventArgs e)
        {
            ForgotPasswordButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 113, 188));
        }

        /// <summary>
        /// Enter flips IsChecked. A null (indeterminate) state is not true, so Enter turns it into
        /// true.
        /// </summary>
        private void Remember_CheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (Remember_CheckBox.IsChecked == true)
                    {
                        Remember_CheckBox.IsChecked = false;
                        RPCSuiteLog.WriteLogFile("Remember_CheckBox_KeyDown, RM untick");
                    }
                    else
                    {
                        Remember_CheckBox.IsChecked = true;
                        RPCSuiteLog.WriteLogFile("Remember_CheckBox_KeyDown, RM tick");
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Remember_CheckBox_KeyDown [" + exception.ToString());
            }
        }

        /// <summary>
        /// Enter here and a mouse click below both pass the portal address to Process.Start, which
        /// opens it with the default handler. A failure is only logged.
        /// </summary>
        private void ForgotPasswordButton_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    Process.Start("https://www.portal.example/account/forgotPassword");
                }

            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ForgotPasswordButton_KeyDown [" + exception.ToString());
            }
        }
        private void ForgotPasswordButton_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("https://www.portal.example/account/forgotPassword");
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Ex @ ForgotPasswordButton_Click [" + exception.ToString() + "]");
            }
        }


        #region Rem_chkbox Enter SSO
        /// <summary>
        /// Enter sets SSORemember_CheckBox and Remember_CheckBox together, so both end in the same
        /// state after each press.
        /// </summary>
        private void SSORemember_CheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    
                    if (SSORemember_CheckBox.IsChecked == true)
                    {
                        SSORemember_CheckBox.IsChecked = false;
                        Remember_CheckBox.IsChecked = false;
                        RPCSuiteLog.WriteLogFile("SSORemember_CheckBox_KeyDown, RM tick");
                    }
                    else
                    {
                        SSORemember_CheckBox.IsChecked = true;
                        Remember_CheckBox.IsChecked = true;
                        RPCSuiteLog.WriteLogFile("SSORemember_CheckBox_KeyDown, RM untick");
                    }
                }
            }
            catch (Exception exception)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SSORemember_CheckBox_KeyDown [" + exception.ToString());
            }
        }
        private void SSORemember_CheckBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SSORemember_CheckBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
        }
        private void SSORemember_CheckBox_LostFocus(object sender, RoutedEventArgs e)
        {
            SSORemember_CheckBox.Foreground = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
        }
        #endregion
        #endregion

      
        /// <summary>
        /// Returns Visible only when the current user's "User" value is "1", that user's "AT" value
        /// equals proxytopic, and flag9 is "1". The current user is read from "Username" in
        /// "DesktopIconClick", and both values are read from that user's section. Every other
        /// combination, and any exception, yields Collapsed. For example, User "1", AT "abc",
        /// proxytopic "abc" and flag9 "1" gives Visible, and changing flag9 to "0" gives Collapsed.
        /// </summary>
        public Visibility CheckForShareComputer(string proxytopic, string flag9, string groupInfo)
        {
            Visibility val = Visibility.Collapsed;
            try
            {
                string strCurrentUser = ini.Read("Username", "DesktopIconClick");
                string s_user = ini.Read("User", strCurrentUser);
                if (s_user == "1" && ini.Read(strCurrentUser, "AT") != proxytopic && flag9 == "1")
                {
                    val = Visibility.Collapsed;
                }
                else if (s_user == "1" && ini.Read(strCurrentUser, "AT") == proxytopic && flag9 == "1")
                {
                    val = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in CheckForShareComputer : " + ex.ToString());
            }
            return val;
        }
        /// <summary>
        /// Chooses the icon by host status (1 online, 2 in session, 3 offline) and machine type (1
        /// mac, 3 android, 5 linux, any other value Windows). A status outside 1 to 3 keeps the
        /// Windows online default. For example, type 5 with status 2 gives
        /// "/Resources/linux-insession.gif". The in-session images are GIFs directly under
        /// /Resources, while the others are PNGs under Sharecomputericon.
        /// </summary>
        public string GetShareMachineIcon(int strMachineType, int strHostStatus)
        {
            string strSharedMachineIcon = "/Resources/Sharecomputericon/Windows_online_1.png";
            switch (strHostStatus)
            {
                case 1:
                    if (strMachineType == 1)
                        strSharedMachineIcon = "/Resources/Sharecomputericon/mac_online.png";
                    else if (strMachineType == 3)
                        strSharedMachineIcon = "/Resources/Sharecomputericon/android-online.png";
                    else if (strMachineType == 5)
                        strSharedMachineIcon = "/Resources/Sharecomputericon/linux-online.png";
                    else
                        strSharedMachineIcon = "/Resources/Sharecomputericon/Windows_online_1.png";
                    break;
                case 2:
                    if (strMachineType == 1)
                        strSharedMachineIcon = "/Resources/mac_insession_1.gif";
                    else if (strMachineType == 3)
                        strSharedMachineIcon = "/Resources/android-insession-1x.gif";
                    else if (strMachineType == 5)
                        strSharedMachineIcon = "/Resources/linux-insession.gif";
                    else
                        strSharedMachineIcon = "/Resources/Windows_insession_1.gif";
                    break;
                case 3:
                    if (strMachineType == 1)
                        strSharedMachineIcon = "/Resources/Sharecomputericon/mac_offline.png";
                    else if (strMachineType == 3)
                        strSharedMachineIcon = "/Resources/Sharecomputericon/android-offline.png";
                    else if (strMachineType == 5)
                        strSharedMachineIcon = "/Resources/Sharecomputericon/linux-offline.png";
                    else
                        strSharedMachineIcon = "/Resources/Sharecomputericon/Windows_offline_1.png";
                    break;

            }
            return strSharedMachineIcon;
        }
        /// <summary>
        /// Returns Visible when the current user's "User" value is not "1". It also returns Visible
        /// when that value is "1" and the user's "AT" value equals proxytopic. It returns Collapsed
        /// only when the value is "1" and AT differs, or when an exception occurs.
        /// </summary>
        public Visibility HideContextMenuForSharedByComputer(string proxytopic, string flag9)
        {
            Visibility val = Visibility.Collapsed;
            try
            {
                string strCurrentUser = ini.Read("Username", "DesktopIconClick");
                string s_user = ini.Read("User", strCurrentUser);

                if (s_user == "1" && ini.Read(strCurrentUser, "AT") == proxytopic)
                {
                    val = Visibility.Visible;
                }
                if (s_user != "1")
                {
                    val = Visibility.Visible;
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception in HideContextMenuForSharedByComputer : " + ex1.ToString());
            }
            return val;
        }
        /// <summary>
        /// Does nothing without a network. Otherwise it closes the DownArrowContextMenu resource
        /// and opens ShareComputer when the clicked item's ShowShareLabel is Collapsed, or
        /// ManageComputer when it is Visible. A Hidden value opens neither. The main window is
        /// dimmed to half opacity while the modal dialog is open and restored when ShowDialog
        /// returns.
        /// </summary>
        private void ContextMenuShareComputer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsNetWorkAvailable())
                    return;
                this.ContextMenu = (ContextMenu)Resources["DownArrowContextMenu"];
                if (this.ContextMenu != null)
                {
                    this.ContextMenu.IsOpen = false;
                }
                if (ContextMenuClickedItem != null)
                {
                    if (ContextMenuClickedItem.ShowShareLabel == Visibility.Collapsed)
                    {
                        this.Opacity = 0.5;
                        ShareComputer ShareComputerPopup = new ShareComputer(this, ContextMenuClickedItem);
                        ShareComputerPopup.ShowDialog();
                        this.Opacity = 1;
                    }
                    else if (ContextMenuClickedItem.ShowShareLabel == Visibility.Visible)
                    {
                        this.Opacity = 0.5;
                        ManageComputer ManageComputerPopup = new ManageComputer(this, ContextMenuClickedItem);
                        ManageComputerPopup.ShowDialog();
                        this.Opacity = 1;
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        
        #region
        /// <summary>
        /// Calls the group-move message timer's handler directly with null for both sender and
        /// args, so whatever it does on a tick happens at once.
        /// </summary>
        private void PopupClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Timer_GroupMoveMessageTimer(null, null);
        }
        #endregion

        #region AdminAuthBox
        /// <summary>
        /// Expects a "|"-separated message. Field 1 is the machine ID and field 2 the user topic,
        /// which also serves as the machine name and the connection ID; field 0 is not read. For
        /// "X|M42|topicA", the host IP is read from the ini section "M42". A message with fewer
        /// than three fields throws, the exception is swallowed, and no box opens.
        /// </summary>
        public void LaunchAdminAuthBox(string msg)
        {
            try
            {
                string userTopic = string.Empty;
                string machineID = string.Empty;
                string machineName = string.Empty;
                string hostIP = string.Empty;

                string[] Params = msg.Split('|');

                machineID = Params[1];
                userTopic = Params[2];
                machineName = userTopic;
                hostIP = ini.Read("HostIP", machineID);

                // authboxconnectionID is one shared field, later read by
                // authboxWorker_RunCompleted. A newer launch overwrites it, so the completion
                // handler checks the most recent connection's flag.
                authboxconnectionID = userTopic;
                authboxValidated[authboxconnectionID] = false;
                authboxStatus[authboxconnectionID] = "Host Online";

                // machineName and userTopic are the same string here, so the first and third
                // arguments of authboxOpen match.
                authboxOpen(machineName, machineID, userTopic, hostIP);
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Authbox which is created for adding credentials
        /// </summary>
        private void authboxOpen(string userTopic, string machineID, string connectionID, string hostIP)
        {
            // Indexing authboxStatus throws for an unknown connection, and the exception is caught
            // and logged. LaunchAdminAuthBox fills that entry first, and WaitForRecevingData may
            // replace it with an error text, so a reopened box shows why validation failed. The
            // worker is created lazily, guarded by isAdminAuthBackgroundWorkerCreated.
            try
            {
                // An existing box for this connection is closed through Dispatcher.Invoke, so
                // Close runs on the window's own thread whichever thread calls this. The entry is
                // then removed so the Add at the end does not collide.
                if (authboxObjects.ContainsKey(connectionID))
                {
                    Dispatcher.Invoke(() =>
                    {
                        (authboxObjects[connectionID] as AdminAuthBox).Close();
                    });
                    authboxObjects.Remove(connectionID);
                }
                authbox = new AdminAuthBox(authboxStatus[connectionID], this);
                if (!isAdminAuthBackgroundWorkerCreated)
                {
                    CreateAdminAuthBackgroundWorker();
                }
                // When CredValidated is "True" for this host IP, the stored username is shown. If
                // that username is non-empty, the password box gets the marker "rpcxxx" instead of
                // the stored value. SendAdminAuthBoxMsgTo recognizes the marker and reuses the
                // stored encrypted password.
                if (ini.Read("CredValidated", hostIP) == "True")
                {
                    authbox.winusername.Text = ini.Read("WinUsername", hostIP);
                    if (authbox.winusername.Text == "")
                    {
                        authbox.winpassword.Password = "";
                    }
                    else
                    {
                        authbox.winpassword.Password = "rpcxxx";
                    }
                }
                authbox.winusername.SelectAll();
                authbox.objAABoxHelper.UserTopic = userTopic;
                authbox.objAABoxHelper.MachineID = machineID;
                authbox.objAABoxHelper.ConnectionID = connectionID;
                authbox.objAABoxHelper.HostIP = hostIP;
                // Setting Topmost to true and then false brings the box to the front without
                // leaving it pinned above other windows.
                authbox.Topmost = true;
                authbox.Topmost = false;
                authbox.Show();
                authbox.Activate();
                if (!authboxObjects.ContainsKey(connectionID))
                {
                    authboxObjects.Add(connectionID, authbox);
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception in Authbox Open - " + ex1.ToString());
            }
        }
        /// <summary>
        /// Builds the single worker used for every validation wait. DoWork blocks on the named
        /// event off the UI thread, and RunWorkerCompleted decides whether to reopen the box.
        /// </summary>
        private void CreateAdminAuthBackgroundWorker()
        {
            authboxBackgroundWorker = new BackgroundWorker();
            authboxBackgroundWorker.WorkerReportsProgress = false;
            authboxBackgroundWorker.DoWork += authboxWaitForValidation;
            authboxBackgroundWorker.RunWorkerCompleted += authboxWorker_RunCompleted;
            
        }

        /// <summary>
        /// Only forgets the credential popup entry for the connection and does not close the
        /// window. A missing key is a no-op.
        /// </summary>
        public void RemoveObjectsFromDict(string ConnectionID)
        {
            try
            {
                #region WindowsAdminCredobjects
                if (windowsAdminCredobjects.ContainsKey(ConnectionID))
                {
                    windowsAdminCredobjects.Remove(ConnectionID);
                }
                #endregion
            }
            catch (Exception ex1)
            {

                RPCSuiteLog.WriteLogFile("Exception in RemoveConnectionIDFromDict - " + ex1.ToString());
            }
        }
        /// <summary>
        /// Closes admin popup when viewer closed from Drawing host UI
        /// </summary>
        /// <param name="connectionID"></param>
        public void CloseAdminPopupWhenViewerClosed(string connectionID)
        {
            // Closes both the WindowsAdminCredPopup and the AdminAuthBox for the connection on the
            // dispatcher and removes their entries. Any exception is swallowed.
            try
            {
                #region WindowsAdminCredobjects
                if (windowsAdminCredobjects.ContainsKey(connectionID))
                {
                    Dispatcher.Invoke(() =>
                    {
                        (windowsAdminCredobjects[connectionID] as WindowsAdminCredPopup).Close();
                    });
                    windowsAdminCredobjects.Remove(connectionID);
                }
                #endregion
                if (authboxObjects.ContainsKey(connectionID))
                {
                    Dispatcher.Invoke(() =>
                    {
                        (authboxObjects[connectionID] as AdminAuthBox).Close();
                    });
                    authboxObjects.Remove(connectionID);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the credentials from the open authbox and saves them in the host IP's section with
        /// CredValidated reset to "False". It builds an adminAuth JSON message and sends it over a
        /// temporary attended websocket, then starts the reply reader and the validation wait.
        /// authbox must be non-null when this is called, since it is read before the try block.
        /// </summary>
        public void SendAdminAuthBoxMsgTo(string userTopic, string machineID, string connectionID, string hostIP, bool frmCoreviewer = false)
        {
            string currentUser = ini.Read("Username", "DesktopIconClick");
            string winpassword = string.Empty;
            string winusername = string.Empty;

            // The marker together with a validated host means the password field was left as
            // prefilled, so the stored, already encrypted value is reused. A typed password equal
            // to the marker is treated the same way. Otherwise the typed text is encrypted into
            // winpassword.
            if (authbox.winpassword.Password == "rpcxxx" && ini.Read("CredValidated", hostIP) == "True")
            {
                winpassword = ini.Read("WinPassword", hostIP);
            }
            else
            {
                EncryptPasswords(authbox.winpassword.Password, ref winpassword);
            }
            

            winusername = authbox.winusername.Text;
            ini.Write("WinUsername", winusername, hostIP);
            ini.Write("WinPassword", winpassword, hostIP);
            ini.Write("CredValidated", "False", hostIP);

            try
            {
                // "CORP\alice" gives domainName "CORP" and accountUsername "alice". A name without
                // a backslash uses the template without domainName. With more backslashes, as in
                // "a\b\c", the domain is "a" and the account is "c".
                string[] splitWinUsername = winusername.Split('\\');
                string msg;
                if (splitWinUsername.Length == 1)
                {
                    // The templates use numbered placeholders filled by string.Replace rather than
                    // string.Format, because the literal JSON braces would otherwise need escaping
                    // for Format.
                    msg = @"{""message_type"":""MESSAGE_TO"",""to_machine_id"":""{0}"",""from_machine_id"":""{3}"",""to_username"":""{1}"",""from_username"":""{6}"",message_details:{""type"":""adminAuth"",""hostdesc"":""{2}"",""accountUsername"":""{5}"",""accountPassword"":""{4}"",""timeStamp"":""{7}""}}";
                }
                else
                {
                    msg = @"{""message_type"":""MESSAGE_TO"",""to_machine_id"":""{0}"",""from_machine_id"":""{3}"",""to_username"":""{1}"",""from_username"":""{6}"",message_details:{""type"":""adminAuth"",""hostdesc"":""{2}"",""domainName"":""{8}"",""accountUsername"":""{5}"",""accountPassword"":""{4}"",""timeStamp"":""{7}""}}";
                    msg = msg.Replace("{8}", splitWinUsername[0]);
                }
                msg = msg.Replace("{1}", userTopic);
                msg = msg.Replace("{0}", machineID);
                msg = msg.Replace("{2}", connectionID);
                msg = msg.Replace("{4}", winpassword);
                msg = msg.Replace("{5}", splitWinUsername[splitWinUsername.Length - 1]);
                // {3} is this machine's MACID, {6} the signed-in user, and {7} a 14-digit local
                // timestamp: month, day, four-digit year, 24-hour hour, minute and second.
                msg = msg.Replace("{3}", MACID);
                msg = msg.Replace("{6}", currentUser);
                msg = msg.Replace("{7}", DateTime.Now.ToString("MMddyyyyHHmmss"));

                // The finished message, including the encrypted password, is stored under the
                // current user's key in the "MessageTo Broadcast" section.
                ini.Write(ini.Read("Username", "DesktopIconClick"), msg, "MessageTo Broadcast");
                int retryCount = 0;
                // A null socket is retried after a one-second sleep until retryCount reaches 3.
                // That means at most four creation attempts and three seconds of waiting. A socket
                // that is non-null but not connected is logged and not retried.
                do
                {
                    rpcSocketForAttended = ObriTo.Common.CommonUtilityFunctions.CreateTempWebSocketForAttended("_ATT", machineID);
                    if (rpcSocketForAttended != null)
                    {
                        if (rpcSocketForAttended.isConnected)
                        {
                            rpcSocketForAttended.SendData(msg);
                            // The encrypted password is masked before logging. The empty case is
                            // skipped because String.Replace throws when the value to replace is
                            // empty.
                            string logMsg = string.IsNullOrEmpty(winpassword) ? msg : msg.Replace(winpassword, "****");
                            RPCSuiteLog.WriteLogFile("MessageTo success: msg SendAdminAuthBox - " + logMsg);
                            // Receiving blocks, so the reader runs on its own thread. The box is
                            // closed and the field cleared only after a successful send, and
                            // otherwise the box stays open.
                            System.Threading.Thread rpcSocketForAttendedThread = new System.Threading.Thread(() =>
                            {
                                WaitForRecevingData();
                            });
                            rpcSocketForAttendedThread.Start();
                            authbox.Close();
                            authbox = null;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("rpcSocketForAttended : Instant websocket Closed ");
                        }
                        break;
                    }
                    else
                    {
                        if (retryCount >= 3)
                        {
                            RPCSuiteLog.WriteLogFile("Websocket(rpcSocketForAttended) creation failed");
                            break;
                        }
                        RPCSuiteLog.WriteLogFile("Websocket(rpcSocketForAttended) null, retry count [" + retryCount + "]");
                        System.Threading.Thread.Sleep(1000);
                        retryCount++;
                    }
                } while (true);

                // The wait for validation starts even when the send failed. In that case it blocks
                // until some other source sets the event, or for 30 seconds, after which the box
                // opens again.
                AuthboxBackgroundWorker(userTopic,machineID,connectionID,hostIP);
                
                RPCSuiteLog.WriteLogFile("MessageTo sent event set: Admin Authorization");
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception in sending Credentials (authboxOpen) - " + ex1.ToString());
            }
        }
        /// <summary>
        /// While the socket stays connected, reads two messages per pass. "ConnectionClosed" clears
        /// the socket, closes the box and exits. Other messages that are not host details are
        /// parsed as JSON, and type, ack, hostdesc and hostip are picked out case-insensitively. A
        /// ValidateCred reply with a non-empty ack signals the named event. An ack of "0" first
        /// records an error status and blanks the stored credentials for that host IP. Parse errors
        /// are logged and the loop continues.
        /// </summary>
        private void WaitForRecevingData()
        {
            try
            {
                while (rpcSocketForAttended != null && rpcSocketForAttended.isConnected)
                {
                    string outString = rpcSocketForAttended.RecieveDataAsString();
                    string outString1 = rpcSocketForAttended.RecieveDataAsString();
                    RPCSuiteLog.WriteLogFile("AdminAuthBox Response : " + outString);
                    RPCSuiteLog.WriteLogFile("AdminAuthBox Response1 : " + outString1);
                    // If the second message is the ValidateCred reply, it replaces the first.
                    // Otherwise the first is processed and the second is dropped.
                    if (outString1.Contains(@"""type"":""ValidateCred"""))
                        outString = outString1;

                    try
                    {
                        if (outString == "ConnectionClosed")
                        {

                            RPCSuiteLog.WriteLogFile("Waiting for AdminAuthBox Response : Recevied : ConnectionClosed : outString = " + outString);
                            rpcSocketForAttended = null;
                            authbox.Close();
                            authbox = null;
                            return;
                        }
                        else if (!outString.Contains(@"""type"":""host_details""") && !outString.Contains(@"""type"":""incremental_host_details"""))
                        {
                            JavaScriptSerializer jS = new JavaScriptSerializer();
                            jS.MaxJsonLength = Int32.MaxValue;
                            // For a JSON object, JavaScriptSerializer.DeserializeObject returns a
                            // Dictionary<string, object>, whose entries enumerate as KeyValuePair
                            // items; the casts below depend on that.
                            System.Collections.ICollection valueCollection = jS.DeserializeObject(outString) as System.Collections.ICollection;
                            string strType = string.Empty;
                            string strAck = string.Empty;
                            string strhostdesc = string.Empty;
                            string strHostIP = string.Empty;
                            foreach (var item in valueCollection)
                            {
                                if (((KeyValuePair<string, object>)item).Key.ToLower() == "type")
                                {
                                    strType = ((KeyValuePair<string, object>)item).Value.ToString();
                                }
                                else if (((KeyValuePair<string, object>)item).Key.ToLower() == "ack")
                                {
                                    strAck = ((KeyValuePair<string, object>)item).Value.ToString();
                                }
                                else if (((KeyValuePair<string, object>)item).Key.ToLower() == "hostdesc")
                                {
                                    strhostdesc = ((KeyValuePair<string, object>)item).Value.ToString();
                                }
                                else if (((KeyValuePair<string, object>)item).Key.ToLower() == "hostip")
                                {
                                    strHostIP = ((KeyValuePair<string, object>)item).Value.ToString();
                                }
                            }
                            if (!String.IsNullOrEmpty(strType))
                            {
                                switch (strType.ToLower())
                                {
                                    case "validatecred":
                                        RPCSuiteLog.WriteLogFile("Type " + strType + " received from broker");
                                        if (!String.IsNullOrEmpty(strAck))
                                        {
                                            if (strAck == "0")
                                            {
                                                // This text becomes the label of the next
                                                // AdminAuthBox that authboxOpen opens for this
                                                // connection.
                                                authboxStatus[strhostdesc] = "You must enter valid credentials of an administrator account";
                                                ini.Write("WinUsername", "", strHostIP);
                                                ini.Write("WinPassword", "", strHostIP);
                                            }
                                            // The name joins the fixed prefix with the echoed
                                            // hostdesc and must match the name
                                            // authboxWaitForValidation opened from the connection
                                            // ID sent as {2}. The Global\ prefix places the event
                                            // in the global kernel namespace, so an event that
                                            // already exists is opened rather than created.
                                            // Disposing this handle leaves the event alive while
                                            // the worker still holds its own handle.
                                            EventWaitHandle evWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostValidation" + strhostdesc);
                                            evWaitHandle.Set();
                                            evWaitHandle.Dispose();
                                            RPCSuiteLog.WriteLogFile(@"Global\RPCHostValidation set");
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    catch(Exception excep)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ WaitForRecevingData : " + excep.StackTrace);
                    } 
                    if (rpcSocketForAttended != null && rpcSocketForAttended.isConnected)
                    {
                        RPCSuiteLog.WriteLogFile("Waiting for AdminAuthBox Response : rpcSocketForAttended isConnected : " + rpcSocketForAttended.isConnected);
                    }
                }
                if (rpcSocketForAttended != null && !rpcSocketForAttended.isConnected)
                {
                    RPCSuiteLog.WriteLogFile("Waiting for AdminAuthBox Response : rpcSocketForAttended isConnected : " + rpcSocketForAttended.isConnected);
                }
            }
            catch (Exception exe)
            {
                RPCSuiteLog.WriteLogFile(" E @ WaitForRecevingData [" + exe.ToString() + "]");
            }
        }
        /// <summary>
        /// Runs after each wait ends, whether by signal or by the 30-second timeout. Unless
        /// authboxValidated is true for the current authboxconnectionID, it reopens the box with
        /// the values the wait carried. The stored machineName, which is the connection ID, becomes
        /// the third argument.
        /// </summary>
        void authboxWorker_RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!authboxValidated[authboxconnectionID])
            {
                authVariables val = e.Result as authVariables;
                authboxOpen(val.userTopic, val.machineID, val.machineName, val.hostIP);
            }
        }
        /// <summary>
        /// Packs the parameters into authVariables so DoWork gets them as e.Argument and hands them
        /// back through e.Result.
        /// </summary>
        void AuthboxBackgroundWorker(string userTopic, string machineID, string connectionID, string hostIP)
        {
            if (authboxBackgroundWorker.IsBusy)
            {
                authboxBackgroundWorker.CancelAsync();
            }
            authVariables val = new authVariables();
            val.machineName = connectionID;
            val.machineID = machineID;
            val.userTopic = userTopic;
            val.hostIP = hostIP;
            authboxBackgroundWorker.RunWorkerAsync(val);
        }
        /// <summary>
        /// Opens or creates the manual-reset event named after the connection ID and blocks the
        /// worker thread for up to 30000 ms. The result of WaitOne is not checked, so a timeout and
        /// a signal log the same line and reach the completion handler in the same way. The
        /// argument is passed through unchanged as the result.
        /// </summary>
        void authboxWaitForValidation(object sender, DoWorkEventArgs e)
        {
            EventWaitHandle _Evh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCHostValidation" + (e.Argument as authVariables).machineName);
            RPCSuiteLog.WriteLogFile("Waiting for Host Validation");
            _Evh.WaitOne(30000);
            RPCSuiteLog.WriteLogFile("Host Validation event received");
            _Evh.Close();
            _Evh.Dispose();
            e.Result = e.Argument as authVariables;
        }
        #endregion
    }
}
