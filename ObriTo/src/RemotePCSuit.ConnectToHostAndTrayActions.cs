/*
 * Starts a separate viewer process for a chosen remote host and handles the actions offered from
 * the tray icon and from closing the main window. ConnectToHost reads settings from the ini file
 * and picks LAN or TCP transport by comparing the viewer's and host's public IPs. It then encrypts
 * each connection field and joins them in a fixed order into one space-separated command line. It
 * picks a viewer executable and starts it, falling back to an impersonated launch, and records the
 * process id per host description. Closing the window only hides it, and the tray handlers reopen
 * it, check for updates through CompareVersionStrings, signal a named event that ends the current
 * session and toggle unattended access. Much of this work runs on new STA threads, and the code
 * shares state through the ini file and App static flags.
 */
using System;
using GalviRio;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using System.Linq;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Management;
using ObriTo.Common;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Xml.Linq;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.Core;
using System.Windows.Controls.Primitives;
using System.Net.Security;
using System.Net.Sockets;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true once a viewer process has been started, by either the direct launch or the
        /// impersonation fallback. It returns false when a pre-Windows 7 session key reports a
        /// cancelled account or failed authentication, when that check throws, or when both
        /// launches fail. The viewer reads its arguments by position, so the order in which fields
        /// are appended to the command line below is part of the contract with that process.
        /// </summary>
        public bool ConnectToHost(string hostDesc, string hostKey, string hostipaddress, bool hasLocalProxy, bool soundSupported, string HostVersion, string HostMachineID, string HostUserTopic, string HostOSDetail, string HostPublicIP,
            string HostProxyList, string OSUser, string OSPass, string MachineOS, string HostMode, string flag5 = "0")
        {
            // An empty host IP is replaced with a fixed address, so the encrypted IP field in the
            // command line is always built from a non-empty value.
            if (String.IsNullOrEmpty(hostipaddress))
            {
                RPCSuiteLog.WriteLogFile("hostipaddress null - ConnectTOhsot - so setting [1.1.1.1]");
                hostipaddress = "1.1.1.1";
            }

            // Runs before any checks below, so the proxy list is saved even when the connection is
            // later refused or fails to launch.
            SaveBestProxy(HostProxyList, hostDesc, HostMachineID);
            bool retVal = false;

            #region LAN Enhancement
            // Stays plain "GO_TCP", with no ":UNATTENDED" suffix, whenever either public IP is
            // unknown. Only the branch where both IPs are present appends the suffix.
            string hostTransMode = "GO_TCP";
            if (!String.IsNullOrEmpty(HostPublicIP))
            {
                string viewerPublicIP = string.Empty;
                viewerPublicIP = ini.Read("IP", "General Settings");

                string hostPubIP = string.Empty;
                // Host public IPs may carry a port after a colon, and only the part before the
                // first colon is compared. For example, "a.b.c.d:port" becomes "a.b.c.d".
                if (HostPublicIP.Contains(":"))
                {
                    hostPubIP = HostPublicIP.Substring(0, HostPublicIP.IndexOf(':'));
                }
                else
                {
                    hostPubIP = HostPublicIP;
                }

                if (!string.IsNullOrEmpty(viewerPublicIP) && !string.IsNullOrEmpty(hostPubIP))
                {
                    // If the viewer's stored public IP equals the host's, both are taken to sit
                    // behind the same public address, so the LAN transport is chosen. Any
                    // difference falls back to TCP.
                    if (viewerPublicIP == hostPubIP)
                    {
                        hostTransMode = "GO_LAN";
                    }
                    else
                    {
                        hostTransMode = "GO_TCP";
                    }
                    // Gives either "GO_LAN:UNATTENDED" or "GO_TCP:UNATTENDED", which is passed
                    // unencrypted as one argument near the end of the command line.
                    hostTransMode += ":UNATTENDED";
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Viewer is Empty (OR) Public IP of Host is Empty");
                }
            }
            else
            {
                RPCSuiteLog.WriteLogFile("LAN Enhancement : Public IP of Host is Empty");
            }
            #endregion

            String sessionKey = String.Empty;
            String proxyTopic = String.Empty;
            // The proxy topic is keyed by the viewer's username in the AT section. It is only
            // checked further down, to log when it is missing.
            proxyTopic = ini.Read(m_viewerUsername, "AT");

            // The session key is appended to the command line as read, without the encryption
            // applied to the other fields.
            sessionKey = ini.Read("ViewerAT", "AT");
            bool isUnicodeHostdesc = false;

            // When OS credentials are supplied, the lowercased and trimmed host description is
            // stored as base64 together with flag5, separated by "|". Otherwise the entry is
            // cleared, so a stale host is not left behind from an earlier connection.
            if (!String.IsNullOrEmpty(OSUser))
            {
                ini.Write("connectedhost", Utilities.ConvertToBase64(hostDesc.ToLower().Trim(), ref isUnicodeHostdesc) + "|" + flag5, "AWL");
            }
            else
            {
                ini.Write("connectedhost", "", "AWL");
            }

            // The session-key status check runs only below Windows 7. On newer systems the key is
            // used as read, whatever its value.
            if (!App.IsWindows7orAbove)
            {
                try
                {
                    ServerCommunicator comm = new ServerCommunicator();
                    if (comm != null)
                    {
                        sessionKey = ini.Read("ViewerAT", "AT");
                        // A missing or "NO INTERNET" key re-reads the same entry and the
                        // connection goes on. Only the cancelled and authentication-failed values
                        // stop it.
                        if (sessionKey == "NO INTERNET" || String.IsNullOrEmpty(sessionKey.Trim()))
                        {
                            sessionKey = ini.Read("ViewerAT", "AT");
                        }
                        else if (sessionKey == "CANCELLED USER" || sessionKey == "CANCELED USER")
                        {
                            // Both spellings of the cancelled-account value are accepted. The
                            // message runs on its own thread, and the cursor is reset here because
                            // this method returns before any launch.
                            Thread th = new Thread(HandleAccountCancelMsg);
                            th.Start();
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return false;
                        }
                        else if (sessionKey == "AUTHENTICATION FAILED")
                        {
                            RPCSuiteLog.WriteLogFile("Dispalying password change popup 6");
                            Thread th = new Thread(HandlePasswordChangeMsg);
                            th.Start();
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during the status check aborts the connection with false and
                    // launches nothing.
                    sessionKey = ini.Read("ViewerAT", "AT");
                    RPCSuiteLog.WriteLogFile("Connect to host exception: " + ex.ToString());
                    return false;
                }
            }

            // Stores the host description in HostDesc.ini, in a section named by the host machine
            // id, through the Unicode-aware writer. Failures are swallowed so they never block the
            // connection.
            try
            {
                bool bUnicode = false;
                // The return value is discarded here; only the bUnicode flag is set, and nothing
                // later in the method reads it.
                Utilities.ConvertToBase64(hostDesc, ref bUnicode);
                byte[] hostDescBytes = System.Text.Encoding.Unicode.GetBytes(hostDesc);
                RPCSuiteLog.WriteLogFile("Going to Connect Machine MID [" + HostMachineID + "]");
                IniFileForUnicode iniFU = new IniFileForUnicode("HostDesc.ini");
                iniFU.WriteUnicode("HostDesc", Encoding.Unicode.GetString(hostDescBytes), HostMachineID);
                RPCSuiteLog.WriteLogFile("After ini updation");
            }
            catch (Exception)
            {
            }

            if (proxyTopic.Trim() == String.Empty)
            {
                RPCSuiteLog.WriteLogFile("proxyTopic is not found");
            }

            String broker = ini.Read("WB", "Broker");

            string strEncUsername = string.Empty;

            string strEncPass = string.Empty;
            // The encrypted host user topic is the first positional argument and also seeds the
            // command string below.
            EncryptPasswords(HostUserTopic, ref strEncUsername);
            EncryptPasswords(m_viewerPassword, ref strEncPass);
            int iHostVersion = 0;
            try
            {
                if (!string.IsNullOrEmpty(HostVersion))
                {
                    // The dots are dropped to form one integer, so "7.6.49" becomes 7649. Versions
                    // with different part widths therefore compare only approximately, so for OS
                    // codes "1" and "2" the version is also compared part by part below. A
                    // non-numeric version leaves the value at 0, which selects the older key
                    // encryption.
                    iHostVersion = Convert.ToInt32(HostVersion.Replace(".", ""));
                }
            }
            catch (Exception) { }

            string strEncHostKey = string.Empty;
            // Chooses how the host key is encrypted from the host OS code and version. For OS "1",
            // version "7.6.50" gives 7650 ≥ 7649 and uses the newer scheme. "7.10.1" gives 7101 <
            // 7649, but the part-by-part compare sees 10 > 6 and also selects it. OS "6" only
            // needs the joined number to reach 440, for example "4.4.0". Every other OS code, and
            // every version that fails to parse, uses EncryptPasswords.
            if ((MachineOS == "1" && (iHostVersion >= 7649 || CompareVersionStrings(HostVersion, "7.6.49") > 0)) || (MachineOS == "2" && (iHostVersion >= 7634 || CompareVersionStrings(HostVersion, "7.6.34") > 0)) || (MachineOS == "6" && iHostVersion >= 440))
            {
                Utilities.EncryptHostKey(hostKey, ref strEncHostKey);
            }
            else
            {
                EncryptPasswords(hostKey, ref strEncHostKey);
            }

            string strEncHostDesc = string.Empty;
            // This call overwrites the Unicode flag set by the earlier connectedhost write. When
            // the description needs Unicode, the base64 text is sent instead of the encrypted
            // form.
            string base64EncryptedHD = Utilities.ConvertToBase64(hostDesc, ref isUnicodeHostdesc);

            if (isUnicodeHostdesc)
            {
                strEncHostDesc = base64EncryptedHD;
                // Writes the UnicodeHD key into a section named by the base64 description,
                // recording "1" or "0" for whether this host's description went out as base64.
                ini.Write("UnicodeHD", "1", base64EncryptedHD);
            }
            else
            {
                EncryptPasswords(hostDesc, ref strEncHostDesc);
                ini.Write("UnicodeHD", "0", base64EncryptedHD);
            }

            // Encrypted "1" and "0" are built once and reused as the fixed fifth and sixth
            // arguments and as the value of the sound flag.
            string strEncOnFlag = string.Empty;
            EncryptPasswords("1", ref strEncOnFlag);
            string strEncOffFlag = string.Empty;
            EncryptPasswords("0", ref strEncOffFlag);
            string strEncIP = string.Empty;
            EncryptPasswords(hostipaddress, ref strEncIP);

            String strEncBroker = String.Empty;
            EncryptPasswords(broker, ref strEncBroker);

            string strUserHostDesc = string.Empty;
            bool bIsUnicodeUserHD = false;
            // A second description field is produced the same way. Its Unicode flag also decides
            // whether the trailing HOSTDESC_UNICODE marker is added.
            string base64EncryptedUserHD = Utilities.ConvertToBase64(hostDesc, ref bIsUnicodeUserHD);
            if (bIsUnicodeUserHD)
            {
                strUserHostDesc = base64EncryptedUserHD;
            }
            else
            {
                EncryptPasswords(hostDesc, ref strUserHostDesc);
            }

            string strEncHOSTMID = string.Empty;
            EncryptPasswords(HostMachineID, ref strEncHOSTMID);

            string strEncHOSTVER = string.Empty;
            EncryptPasswords(HostVersion, ref strEncHOSTVER);

            string strEncHOSTCAPTION = string.Empty;
            EncryptPasswords(HostOSDetail, ref strEncHOSTCAPTION);

            string strEncUser = String.Empty;
            EncryptPasswords(OSUser, ref strEncUser);

            string strEncOSPass = String.Empty;
            EncryptPasswords(OSPass, ref strEncOSPass);

            string strEncHostMode = String.Empty;
            EncryptPasswords(HostMode, ref strEncHostMode);

            // The argument order is: user topic, machine id, host key, description, on flag, off
            // flag, broker, IP, user description, sound flag, host version, and the OS caption on
            // Windows 7 or later. These are followed by host mode, session key and transport, then
            // the optional OS user, OS password and Unicode marker.
            string cmd = string.Copy(strEncUsername);
            cmd += " ";
            cmd += strEncHOSTMID;
            cmd += " ";
            cmd += strEncHostKey;
            cmd += " ";
            cmd += strEncHostDesc;
            cmd += " ";
            cmd += strEncOnFlag;
            cmd += " ";
            cmd += strEncOffFlag;
            cmd += " ";
            cmd += strEncBroker;
            cmd += " ";
            cmd += strEncIP;
            cmd += " ";
            cmd += strUserHostDesc;
            cmd += " ";

            // Sound is requested only when the host supports it and the viewer's ReceiveSound
            // setting is "1". In every other case the encrypted off flag is sent.
            if (soundSupported == true && ini.Read("ReceiveSound", "General Settings") == "1")
            {
                cmd += strEncOnFlag;
            }
            else
            {
                cmd += strEncOffFlag;
            }


            cmd += " ";
            cmd += strEncHOSTVER;

            // The caption is included only on Windows 7 or later. On older systems each later
            // argument therefore sits one position earlier.
            if (App.IsWindows7orAbove)
            {
                cmd += " ";
                cmd += strEncHOSTCAPTION;
            }

            cmd += " ";
            cmd += strEncHostMode;

            cmd += " ";
            cmd += sessionKey;

            cmd += " ";
            cmd += hostTransMode;

            // The OS user and password are appended only when their encrypted values are
            // non-empty. If they are absent, the command line simply ends sooner, and no empty
            // slot is left in their place.
            if (strEncUser != "")
            {
                cmd += " ";
                cmd += strEncUser;
            }

            if (strEncOSPass != "")
            {
                cmd += " ";
                cmd += strEncOSPass;
            }
            
            if (bIsUnicodeUserHD)
            {
                cmd += " ";
                cmd += "HOSTDESC_UNICODE";
            }
            
            

            try
            {
                string sExe = string.Empty;
                // The classic-menu setting is read from a section named by the logged-in username.
                // An empty value or "0" selects the standard viewer.
                string CoreviewerClassic = ini.Read("CoreviewerClassicMenu", ini.Read("Username", "DesktopIconClick"));

                RPCSuiteLog.WriteLogFile("$$$$CTH : Coreviewer Classic Menu Value [" + CoreviewerClassic + "]");

                // When the UDP libraries are present, or the OS is 32-bit, the viewer is taken
                // from the install root. A 64-bit OS without those libraries uses the legacy
                // subfolder. In each case the classic-menu variant is used only if its file
                // exists; otherwise the standard executable is used.
                if (IsUDPdllsExists())
                {
                    if (string.IsNullOrEmpty(CoreviewerClassic) || CoreviewerClassic == "0" )
                    {
                        sExe = App.InstallPath + "RPCCoreViewer.exe";
                    }
                    else
                    {
                        if (System.IO.File.Exists(App.InstallPath + "RPCCoreViewerL.exe"))
                        {
                            sExe = App.InstallPath + "RPCCoreViewerL.exe";
                            RPCSuiteLog.WriteLogFile("$$$$CTH : CoreViewerL Launched for classic menu");
                        }
                        else
                        {
                            sExe = App.InstallPath + "RPCCoreViewer.exe";
                        }
                    }
                }
                else
                {
                    if (!Environment.Is64BitOperatingSystem)
                    {
                        if (string.IsNullOrEmpty(CoreviewerClassic) || CoreviewerClassic == "0")
                        {
                            sExe = App.InstallPath + "RPCCoreViewer.exe";
                        }
                        else
                        {
                            if (System.IO.File.Exists(App.InstallPath + "RPCCoreViewerL.exe"))
                            {
                                sExe = App.InstallPath + "RPCCoreViewerL.exe";
                                RPCSuiteLog.WriteLogFile("$$$$CTH 1 : CoreViewerL Launched for classic menu");
                            }
                            else
                            {
                                sExe = App.InstallPath + "RPCCoreViewer.exe";
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(CoreviewerClassic) || CoreviewerClassic == "0")
                        {
                            sExe = App.InstallPath + "legacy\\RPCCoreViewer.exe";
                        }
                        else
                        {
                            if (System.IO.File.Exists(App.InstallPath + "legacy\\RPCCoreViewerL.exe"))
                            {
                                sExe = App.InstallPath + "legacy\\RPCCoreViewerL.exe";
                                RPCSuiteLog.WriteLogFile("$$$$CTH 2 : CoreViewerL Launched for classic menu");
                            }
                            else
                            {
                                sExe = App.InstallPath + "legacy\\RPCCoreViewer.exe";
                            }
                        }
                    }
                }
                RPCSuiteLog.WriteLogFile("RPC : CoreViewer exe path : " + sExe);
                Process p = null;
                // Any exception from here on, including a failed start or the bookkeeping that
                // follows, sends control to the impersonation fallback in the catch block.
                p = System.Diagnostics.Process.Start(new ProcessStartInfo(sExe, cmd));
                RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with pid : " + p.Id.ToString());
                RPCSuiteLog.WriteLogFile("RPC : CoreViewer Launched in user mode with command line arguments");
                // Waits half a second after a successful start before the host is recorded and
                // true is returned.
                Thread.Sleep(500);
                retVal = true;


                // The existing entry is removed first because Dictionary.Add throws on a duplicate
                // key. Reconnecting to the same host description therefore replaces the stored
                // process id.
                if (ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc))
                {
                    ViewerProcessIdForHostsDictionary.Remove(hostDesc);
                }

                ViewerProcessIdForHostsDictionary.Add(hostDesc, p.Id);
                // Disposing releases only the Process handle. The id has already been copied into
                // the dictionary, and the viewer process keeps running.
                p.Dispose();
                try { GC.Collect(); } catch (Exception) { }

            }
            catch (Exception ex)
            {
                try
                {
                    RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex.ToString() + "], so going with Impersonation method  ");           
                    // The fallback always starts the standard viewer by its bare file name,
                    // whichever executable was chosen above, and passes the same argument string.
                    int iPID = ImpersonationUtils.LaunchAsCurrentUser("RPCCoreViewer.exe " + cmd, "RPCCoreViewer.exe");
                    retVal = true;

                    if (ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc))
                    {
                        ViewerProcessIdForHostsDictionary.Remove(hostDesc);
                    }

                    ViewerProcessIdForHostsDictionary.Add(hostDesc, iPID);
                    try { GC.Collect(); } catch (Exception) { }

                    RPCSuiteLog.WriteLogFile("RPC:  Viewer Launched in user mode after Impersonation.");

                }
                catch (Exception exc)
                {
                    // If the fallback also fails, retVal stays false and the caller sees the
                    // connection as not started.
                    RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + exc.ToString() + "]");
                }
            }
            return retVal;

        }
        /// <summary>
        /// Turns a window close into a hide by cancelling it, so the application keeps running in
        /// the tray. Callers may pass a null e when they invoke this directly.
        /// </summary>
        private void MainScreen_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                string sService = ini.Read("ServiceType", "General Settings").Trim();
                string sServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();

                // The power-settings prompt is offered only when service type "2" is configured
                // and the service has been started.
                if (sService == "2" && sServiceStarted == "1")
                {
                    launchPowersettingInfo();
                }
                
                if (Visibility == Visibility.Visible)
                {
                    // Records that the UI was open when it was closed, but only if the window was
                    // actually visible at that moment.
                    ini.Write("UIOpenedState", "1", "General Settings");
                }
                Visibility = Visibility.Hidden;

                if (e != null)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception) { }

            // Tray restoration runs on a separate STA thread, so this handler returns at once and
            // its two-second wait does not block the UI.
            Thread th = new Thread(new ThreadStart(PostSettingsAfterUIClose));
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        /// <summary>
        /// Runs after the main window has been hidden. It stops the performance-viewer retry timer,
        /// clears the certificate-failure flag and rebuilds the tray icon. Two seconds later, if
        /// the user is not logged in, it ends any running RemotePCShortcut processes.
        /// </summary>
        private void PostSettingsAfterUIClose()
        {
            try
            {
                try
                {
                    if (PerformanceViewerTimer != null)
                    {
                        PerformanceViewerTimer.Stop();
                    }
                }
                catch (Exception) { }

                App.bCertfailed = false;
                LaunchNotifyIconForTray(this);

                try
                {
                    // This delay runs on the background thread started by MainScreen_Closing, not
                    // on the UI thread.
                    System.Threading.Thread.Sleep(2000);
                    if (ini.Read("Login", "DesktopIconClick") == "false")
                    {
                        Process[] ps = Process.GetProcessesByName("RemotePCShortcut");
                        foreach (Process p in ps)
                        {
                            p.Kill();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("E @ PSA [" + ex.ToString() + "]");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PostSettingsAfterUIClose [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Offers the sleep-settings dialog only to user or super-admin accounts that have not
        /// already answered it, meaning SettingsPower is empty or "0". It is also skipped when the
        /// machine's current sleep time reads as 0.
        /// </summary>
        private void launchPowersettingInfo()
        {
            if (App.IsUser || App.IsSuperAdmin)
            {
                if (ini.Read("SettingsPower", "General Settings").Trim() == "0" || ini.Read("SettingsPower", "General Settings").Trim() == "")
                {
                    PowerSettingsBuffer = RemotePCSuit.GetComputerSleepTime();
                    if (PowerSettingsBuffer != 0)
                    {
                        try
                        {
                            CSSWindow = new ChangeSleepSettings(PowerSettingsBuffer);
                            if (this == null)
                            {
                                CSSWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            else
                            {
                                // A minimized owner cannot be centered on, so the dialog is
                                // centered on the screen while still being owned by this window.
                                if (this.WindowState == WindowState.Minimized)
                                {
                                    CSSWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    CSSWindow.Owner = this;
                                    // The main window is dimmed to 0.3 opacity while the modal
                                    // dialog is open, and set back to full opacity after
                                    // ShowDialog returns.
                                    this.Opacity = 0.3;
                                }
                                else
                                {
                                    CSSWindow.Owner = this;
                                    CSSWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    this.Opacity = 0.3;
                                }
                            }
                            CSSWindow.ShowInTaskbar = false;
                            CSSWindow.ShowDialog();
                            this.Opacity = 1.0;
                        }
                        catch (Exception) { }
                    }
                }




            }
        }

        /// <summary>
        /// Returns the sleep-after timeout of the active power scheme, in seconds, for whichever
        /// power source is in use: AC when online, DC when on battery. An unknown power status or
        /// any exception leaves 0, which launchPowersettingInfo treats as no prompt needed.
        /// </summary>
        public static int GetComputerSleepTime()
        {
            int iSleepTime = 0;
            try
            {
                IntPtr ptrPowerSchemeGuid = IntPtr.Zero;
                PowerGetActiveScheme(IntPtr.Zero, out ptrPowerSchemeGuid);
                Guid activeSchemeGuid = (Guid)Marshal.PtrToStructure(ptrPowerSchemeGuid, typeof(Guid));
                // read AC value.
                int acValueIndex = 0;
                // Passed by reference as the size of the value being read; 4 matches the single
                // int received in iSleepTime.
                uint iStorageType = 4;

                // determine whether computer is running on external power or battery.
                WinForms.PowerLineStatus powerLineStatus = System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus;
                if (powerLineStatus == WinForms.PowerLineStatus.Online)
                    PowerReadACValue(IntPtr.Zero, ref activeSchemeGuid, ref GUID_SLEEP_SUBGROUP, ref GUID_SLEEP_AFTER, ref acValueIndex, out iSleepTime, ref iStorageType);
                else if (powerLineStatus == WinForms.PowerLineStatus.Offline)
                    PowerReadDCValue(IntPtr.Zero, ref activeSchemeGuid, ref GUID_SLEEP_SUBGROUP, ref GUID_SLEEP_AFTER, ref acValueIndex, out iSleepTime, ref iStorageType);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetComputerSleepTime [" + ex.ToString() + "]");
            }
            return iSleepTime;
        }

        /// <summary>
        /// Ends the current session from the tray. It marks the session as ended by the host,
        /// closes any active instant-access session, and signals the named global event. It then
        /// closes the balloon popup and resets the tray icon state.
        /// </summary>
        private void CloseConnection(object sender, EventArgs args)
        {
            try
            {
                ini.Write("EndedByHost", "1", "ConnectedMachine");
                // With both flags false, this creates an auto-reset event that starts unsignalled,
                // or opens the existing event of that name. Either way, a process waiting on it is
                // released once by SetEvent below.
                IntPtr eventHandle = CreateEvent(_Attributes, false, false, "Global\\RPCStopCurrentSession");

                try
                {
                    // The instant-access session is closed and its flag cleared before the stop
                    // event is signalled.
                    if (ini.Read("InstantInSession", "General Settings").Trim() == "1" && isInstanceActive == true)
                    {
                        AutoCloseInstant = false;
                        CloseInstantAccessSession(true);
                        ini.Write("InstantInSession", "0", "General Settings");
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Instant CloseConnection [" + ex.ToString() + "]");
                }

                if (eventHandle != IntPtr.Zero)
                {
                    bool newValue = SetEvent(eventHandle);
                }
                CloseHandle(eventHandle);

                BallonPopUp.Close();

                if (notifyIcon != null)
                {
                    string sService = ini.Read("ServiceType", "General Settings").Trim();
                    string sServiceStarted = ini.Read("ServiceStarted", "General Settings").Trim();

                    // The tray icon shows state 1 only when service type "2" or "3" is running
                    // with ServiceStarted "1". Every other combination shows state 0.
                    if (sService == "2" || sService == "3")
                    {
                        if (sServiceStarted == "1")
                        {
                            GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                            notifyIcon.UpdateNotifyIcon(1);
                        }
                        else
                        {
                            notifyIcon.UpdateNotifyIcon(0);
                        }
                    }
                    else
                    {
                        notifyIcon.UpdateNotifyIcon(0);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @ CloseConnection [" + ex.ToString() + "]");
            }
        }

        private void UpgradeRemotePC(object sender, EventArgs args)
        {
            // Asked from the tray: GetRemotePCVersion also says when the installed version is the latest.
            App.bFromtray = true;
            Thread th = new Thread(new ThreadStart(GetRemotePCVersion));
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }

        /// <summary>
        /// Asks the update endpoint for the latest version, retrying once if the answer is empty,
        /// and compares it with the installed ProductVersion. A result of 0 means up to date, and
        /// the confirmation dialog is shown only for checks started from the tray. A result of 1
        /// means the server version is newer, which opens the update dialog. A result of -1,
        /// including a missing version on either side, shows nothing.
        /// </summary>
        private void GetRemotePCVersion()
        {
            try
            {


                String strWV = string.Empty;
                strWV = CommonUtilityFunctions.GetRPCVersion("https://web1.update-service.example/rpcnew/getOSVersion?os=win-new");
                if (string.IsNullOrEmpty(strWV))
                {
                    strWV = CommonUtilityFunctions.GetRPCVersion("https://web1.update-service.example/rpcnew/getOSVersion?os=win-new");
                }
                RPCSuiteLog.WriteLogFile("WV: " + strWV);
                // This local ini shadows the class field, so the version is always read from
                // RPCSettings.ini.
                IniFile ini = new IniFile("RPCSettings.ini");
                App.CurrentInstalledSetupVersion = ini.Read("ProductVersion", "General Settings");

                int iValue = -1;
                string LocalVersion = string.Empty;
                if (!string.IsNullOrEmpty(App.CurrentInstalledSetupVersion) && !string.IsNullOrEmpty(strWV))
                {
                    // Keeps the text after the first space. For example, "X 7.6.49" becomes
                    // "7.6.49". Without a space, IndexOf returns -1 and the whole string is kept.
                    int index = App.CurrentInstalledSetupVersion.IndexOf(' ');
                    LocalVersion = App.CurrentInstalledSetupVersion.Substring(index + 1);
                    RPCSuiteLog.WriteLogFile("WV: " + strWV + ", LV: " + LocalVersion);

                    iValue = CompareVersionStrings(strWV, LocalVersion);
                }
                RPCSuiteLog.WriteLogFile("Version check Result: " + iValue.ToString() + " W: " + strWV + " L: " + LocalVersion);


                if (iValue == 0)
                {
                    try
                    {
                        if (App.bFromtray)
                        {
                            // Only one up-to-date dialog is created at a time, and the tray flag
                            // is reset only after that dialog closes.
                            if (App.ShowCFU == null)
                            {
                                App.ShowCFU = new CheckForUpdate();
                                App.ShowCFU.ShowDialog();
                                App.bFromtray = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Launching CheckForUpdate Window: [" + ex.ToString() + "]");
                    }
                }
                else if (iValue == 1)
                {
                    if (App.VU == null)
                    {
                        App.VU = new VersionUpdate();
                        App.VU.ShowDialog();
                    }
                    // The update dialog reference is cleared after ShowDialog returns, so a later
                    // check can open the dialog again.
                    App.VU = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at UpgradeRemotePC " + ex.Message);
            }

        }

        /// <summary>
        /// Compares dotted versions numerically, part by part, over the parts both strings share.
        /// It returns 1 as soon as a web part is larger and -1 as soon as one is smaller. For
        /// example, "7.10" against "7.6" gives 1 because 10 &gt; 6. Strings with the same number of
        /// parts that match everywhere give 0. Any non-numeric part throws inside the try, and the
        /// method then returns -1.
        /// </summary>
        private int CompareVersionStrings(string webVersion, string LocalVersion)
        {
            int retVal = -1;
            try
            {
                string[] webVersionSplit = webVersion.Split('.');
                string[] LocalVersionSplit = LocalVersion.Split('.');

                int iCommonCount = webVersionSplit.Length;

                if (LocalVersionSplit.Length < iCommonCount)
                {
                    iCommonCount = LocalVersionSplit.Length;
                }

                if (iCommonCount > 0)
                {
                    for (int j = 0; j < iCommonCount; j++)
                    {
                        int webVersionContinousNumber = Convert.ToInt32(webVersionSplit[j]);
                        int LocalVersionContinousNumber = Convert.ToInt32(LocalVersionSplit[j]);

                        if (webVersionContinousNumber > LocalVersionContinousNumber)
                            return 1;

                        if (webVersionContinousNumber < LocalVersionContinousNumber)
                            return -1;
                    }
                    // When the web version has more parts and its next part is above zero, it
                    // counts as newer. For example, "7.6.1" against "7.6" returns 1.
                    if (webVersionSplit.Length != LocalVersionSplit.Length)
                    {
                        if (webVersionSplit.Length > LocalVersionSplit.Length)
                        {
                            int continousNumber = Convert.ToInt32(webVersionSplit[iCommonCount]);
                            if (continousNumber > 0)
                                return 1;
                        }
                        else if (webVersionSplit.Length < LocalVersionSplit.Length)
                        {
                            int continousNumber = Convert.ToInt32(webVersionSplit[iCommonCount]);
                            if (continousNumber > 0)
                                return -1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }

            }
            catch (Exception)
            {

            }
            return retVal;
        }

        /// <summary>
        /// Brings the main window back from the tray. If RememberMe is "0" and the window was
        /// hidden, the user is logged out first and the grid layout is reset for the logged-out
        /// state. Otherwise a background thread refreshes plan data and restarts the watcher
        /// threads. In both cases the window is then shown, restored from minimized and activated.
        /// </summary>
        private void OpenRemotePCFromTray(object sender, EventArgs args)
        {
            try
            {
                if (ini.Read("RememberMe", "General Settings") == "0" && (this.Visibility == Visibility.Hidden || this.Visibility == Visibility.Collapsed))
                {
                    LogoutFormTry_Click();

                    // Column spans depend on product and login state. For one product, a logged-in
                    // user gets span 2, with the one-time grid shown only when deep integration is
                    // "1" or "2". For the viewer-only product, a logged-in user gets span 1 with
                    // deep integration and 2 without. A logged-out user gets span 3 in both
                    // products.
                    if (App.ProductName == "RemotePC")
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                                {
                                    ConnectOneTimeRPCGridDeep.Visibility = Visibility.Visible;
                                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                                }
                                else
                                {
                                    ConnectOneTimeRPCGridDeep.Visibility = Visibility.Collapsed;
                                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                                }
                            });
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                            });
                        }
                    }
                    else if (App.ProductName == "RPCViewer")
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                if (ini.Read("DeepIntegration", "General Settings") == "1" || ini.Read("DeepIntegration", "General Settings") == "2")
                                {
                                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 1);
                                }
                                else
                                {
                                    Grid.SetColumnSpan(AlwaysOnRPCGrid, 2);
                                }
                            });
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                Grid.SetColumnSpan(AlwaysOnRPCGrid, 3);
                            });
                        }
                    }

                    if (notifyIcon != null)
                    {
                        notifyIcon.HidePreferenceMenuItem();
                    }
                    // Marks registration as invalid in the performance codec JSON settings, as
                    // part of the logout branch.
                    PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(false);
                }
                else
                {
                    Thread th = new Thread(new ThreadStart(LaunchDifferentThreadBeforeUILaunch));
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                }

                this.Visibility = Visibility.Visible;

                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                if (this.IsVisible == true)
                {
                    this.Activate();
                    // Setting Topmost and clearing it again brings the window in front of other
                    // windows without leaving it pinned on top.
                    this.Topmost = true;
                    this.Topmost = false;
                }
                else
                {
                    this.Show();
                    this.Topmost = true;
                    this.Topmost = false;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception at OpenRemotePCFromTray for refresh: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on its own STA thread when the tray reopens a window whose session was kept.
        /// Enterprise plans refresh the group list first. The method then replaces each of the
        /// three watcher threads, aborting any that is still alive so only one of each runs.
        /// </summary>
        private void LaunchDifferentThreadBeforeUILaunch()
        {
            if (GetUserPlanTye() == "enterprise")
            {
                UpdateGroupComboBox();
            }

            try
            {
                if (LogoutEventThread != null && LogoutEventThread.IsAlive == true)
                {
                    LogoutEventThread.Abort();
                }
                LogoutEventThread = new Thread(new ThreadStart(WaitForLogoutEvent));
                LogoutEventThread.SetApartmentState(ApartmentState.STA);
                LogoutEventThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("LDT - WaitForLogoutEvent [" + ex.ToString() + "]");
            }

            try
            {
                if (LogoutIPBlockEventThread != null && LogoutIPBlockEventThread.IsAlive == true)
                {
                    LogoutIPBlockEventThread.Abort();
                }

                LogoutIPBlockEventThread = new Thread(WaitForIPBlockedLogoutEvent);
                LogoutIPBlockEventThread.SetApartmentState(ApartmentState.STA);
                LogoutIPBlockEventThread.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("LDT - WaitForIPBlockedLogoutEvent [" + ex.ToString() + "]");
            }

            try
            {
                if (UserTypeThread != null)
                {
                    if (UserTypeThread.IsAlive == true)
                    {
                        UserTypeThread.Abort();
                    }
                }

                UserTypeThread = new Thread(GetUserType);
                if (UserTypeThread != null)
                {
                    UserTypeThread.SetApartmentState(ApartmentState.STA);
                    UserTypeThread.Start();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("OpenRemotePCFromTray - GetUserType [" + ex.ToString() + "]");
            }

            string sDeepIntegration = String.Empty;
            sDeepIntegration = ini.Read("DeepIntegration", "General Settings");
            // The performance viewer is launched from here only without deep integration and only
            // for a double-click. The flag is cleared first, so each double-click triggers at most
            // one launch.
            if (string.IsNullOrEmpty(sDeepIntegration) || sDeepIntegration == "0")
            {
                if (!bExitFromTray && App.IsDoubleClick)
                {
                    App.IsDoubleClick = false;
                    Thread th = new Thread(new ThreadStart(LaunchPreferenceViewerFromTray));
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                }
            }
        }

        /// <summary>
        /// Posts its work to the UI dispatcher and returns straight away. The work runs only for a
        /// logged-in account whose status is not "S", whose trial days are not "0" and whose
        /// CodecViewerLaunchSwitch is "1". If no performance viewer is running, it is started next
        /// to the main window; otherwise the running one is brought forward.
        /// </summary>
        public void LaunchPreferenceViewerFromTray()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new WinForms.MethodInvoker(() =>
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    string accountstatus = string.Empty;
                    accountstatus = ini.Read("AccountStatus", "General Settings");

                    string freeTrailDays = string.Empty;
                    freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                    // Any status other than "S" passes this test, including an empty one.
                    if (accountstatus != "S" || string.IsNullOrEmpty(accountstatus))
                    {
                        if (freeTrailDays != "0")
                        {
                            string CODECVIEWERLAUNCH = ini.Read("CodecViewerLaunchSwitch", "General Settings");
                            RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH OpenFromTray :" + CODECVIEWERLAUNCH);

                            if (CODECVIEWERLAUNCH == "1")
                            {
                                Process[] processes = Process.GetProcessesByName("RPCPerfViewer");
                                if (processes.Length == 0)
                                {
                                    if ((System.IO.File.Exists(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe")))
                                    {
                                        IniFile settingsIni = new IniFile("RPCSettings.ini");
                                        if (settingsIni.Read("Login", "DesktopIconClick") == "true" && settingsIni.Read("Login", "DesktopIconClick") == "true")
                                        {
                                            double screenWidthLogin = System.Windows.SystemParameters.PrimaryScreenWidth;
                                            double screenHeightLogin = System.Windows.SystemParameters.PrimaryScreenHeight;
                                            double LoginScreenWidth = this.Width;
                                            double LoginScreenHeight = this.Height;
                                            // Moves the main window so its center sits one third
                                            // of the way across the primary screen. With a
                                            // 1920-pixel screen and an 800-pixel window, Left
                                            // becomes 640 - 400 = 240.
                                            Left = (screenWidthLogin / 3) - (LoginScreenWidth / 2);
                                        }
                                        double yPosition = Top;
                                        // The performance viewer is placed 10 pixels inside the
                                        // window's right edge. Continuing the example, xPosition
                                        // is 240 + 800 - 10 = 1030.
                                        double xPosition = Left + this.Width - 10;
                                        String cmdLine = "integrationMode=true xPos=" + xPosition + " yPos=" + yPosition;
                                        RPCSuiteLog.WriteLogFile("cmdLine [" + cmdLine + "]");
                                        // Left or Top can still be NaN if the window has no
                                        // position yet, and in that case no launch is attempted.
                                        if (xPosition.ToString() != "NaN" && yPosition.ToString() != "NaN")
                                        {
                                            try
                                            {
                                                RPCSuiteLog.WriteLogFile("RPCPerfViewer exe path [" + App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe]");
                                                Process.Start(new ProcessStartInfo(App.InstallPath + "RemotePCPerformance\\RPCPerfViewer.exe", cmdLine));

                                                RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH set to null ,RPCPerformanceLabel_MouseDown");
                                                try
                                                {
                                                    if (PerformanceViewerTimer != null)
                                                    {
                                                        // After a successful launch, the retry timer and its
                                                        // counter are cleared so no further launch attempts
                                                        // are made.
                                                        PerformanceViewerTimer.Stop();
                                                        PerformanceViewerTimer = null;
                                                        RetryCounterForPerformanceViewer = 0;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    RPCSuiteLog.WriteLogFile("Exception @ while stopping PerformanceViewerTimer [" + ex.ToString() + "]");
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCSuiteLog.WriteLogFile("Exception @ RPCPerformanceLabel_MouseDown [" + ex.ToString() + "]");
                                            }
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("Positions are NAN, so not launching Performance Viewer");
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        Process p1 = processes[0];
                                        // 9 is the Win32 SW_RESTORE command. A minimized viewer is
                                        // restored first, because bringing it to the foreground
                                        // alone would leave it minimized.
                                        int SW_Restore = 9;
                                        IntPtr hWnd = p1.MainWindowHandle;
                                        if (IsIconic(hWnd))
                                        {
                                            ShowWindowAsync(hWnd, SW_Restore);
                                        }
                                        SetForegroundWindow(hWnd);
                                    }
                                    catch { }
                                }
                                RPCSuiteLog.WriteLogFile("Codec launch :CODECVIEWERLAUNCH set to 1 ,launched successfully");
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Reopens the main window before showing preferences, so the preference view appears on a
        /// visible window.
        /// </summary>
        private void PreferenceFromTray(object sender, EventArgs args)
        {
            OpenRemotePCFromTray(null, null);
            ShowPreferenceWindow();
        }

        private void FeedbackFromTray(object sender, EventArgs args)
        {
            // The feedback fields are cleared on every open from the tray, so text from an earlier
            // attempt is not shown again.
            OpenRemotePCFromTray(null, null);
            fbUsername.Text = "";
            fbContactNo.Text = "";
            fbMsg.Text = "";
            ShowFeedbackWindow();
        }

        /// <summary>
        /// Toggles unattended access from the tray. For an account that passes the status and trial
        /// checks, a running service of type "2" or "3" is disabled; any other state is enabled.
        /// Accounts that fail those checks get the upgrade dialog instead, unless another popup is
        /// already open.
        /// </summary>
        private void EnableDisableRPCFromTray(object sender, EventArgs args)
        {
            string accountstatus = string.Empty;
            accountstatus = ini.Read("AccountStatus", "General Settings");

            string freeTrailDays = string.Empty;
            freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

            if (accountstatus != "S" || string.IsNullOrEmpty(accountstatus))
            {
                if (freeTrailDays != "0")
                {
                    ComputerRemovedMessage.Visibility = Visibility.Collapsed;
                    if (UpperGrid.Visibility == Visibility.Collapsed)
                    {
                        UpperGrid.Visibility = Visibility.Visible;
                    }
                    try
                    {
                        OpenRemotePCFromTray(null, null);

                        // AppBusy stops a second toggle from starting while one is in progress. It
                        // is cleared both after the toggle and in the catch block.
                        if (!App.AppBusy)
                        {
                            App.AppBusy = true;

                            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                            {
                                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    AutoCloseunattendedDisable = true;
                                    DisableUnAttendedAccess(false, true);
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }
                                else
                                {
                                    CRAErrorText.Text = "";
                                    CRAErrorText2.Text = "";
                                    UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                                    enableUnattendedAccess();
                                }
                            }
                            else
                            {
                                CRAErrorText.Text = "";
                                CRAErrorText2.Text = "";
                                UpgradeAccountBtn.Visibility = Visibility.Collapsed;
                                enableUnattendedAccess();
                            }

                            App.AppBusy = false;
                        }
                        ConfigurePromptGrid.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while Enabling/Disabling from Tray " + ex.Message);
                        App.AppBusy = false;
                    }

                    // Returning here stops an account that passed the checks from also seeing the
                    // upgrade dialog below.
                    return;
                }
            }

            if (!bPopupOpned)
            {
                UpgradeBox UB = new UpgradeBox(this);
                UB.Owner = this;
                UB.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The owner is dimmed while the modal upgrade dialog is open and set back to full
                // opacity after it closes.
                this.Opacity = 0.3;
                UB.ShowDialog();
                UB.Opacity = 1.0;
                this.Opacity = 1;
            }
        }
    }
}
