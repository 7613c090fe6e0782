/*
 * Sets up the main window's background state. Account plan data from the server becomes host,
 * access-control and feature settings pushed to CodecJson. INI defaults are normalized, host
 * tokens refreshed, and a set of long-running threads started that each block on an event and
 * react when it fires. Helpers query printers through WMI, resolve the machine's public IP, pick a
 * stable MAC address, and handle small window events. Nearly every method reads or writes the
 * shared ini object, which serves as the hand-off point between them. InitilizeVariables starts
 * ValidatePublicIP on its own thread and does not wait for it, so the "IP" key may still be
 * unwritten when initialization returns.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Notification;
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DataGrid = System.Windows.Controls.DataGrid;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using DragEventHandler = System.Windows.Forms.DragEventHandler;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using UIElement = System.Windows.UIElement;
using ToolTip = System.Windows.Controls.ToolTip;
using Microsoft.Web.WebView2.Wpf;
using Color = System.Drawing.Color;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuite.xaml
    /// </summary>
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds fresh settings, access and feature objects from the ServiceStarted flag and the
        /// message fields. All three go to CodecJson in the one call at the end. Any exception
        /// before that call, such as a null plan_desc, is logged, and nothing is pushed for that
        /// message.
        /// </summary>
        public void UpdateCodecHostJsonValuesGetUserType(UserTypeMessage UserTypeMessageObject)
        {
            try
            {
                SettingsJsonData setting = new SettingsJsonData();
                AccessControlSettings access = new AccessControlSettings();
                Features features = new Features();
                // Only the exact trimmed value "1" counts as a started service; empty, missing or
                // any other value takes the disabled branches below.
                String ServiceStatus = ini.Read("ServiceStarted", "General Settings").Trim();
                // The plan comparison ignores case through ToLower, so "Enterprise" and
                // "ENTERPRISE" both take this branch.
                if (UserTypeMessageObject.plan_desc.ToLower() == "enterprise")
                {
                    if (ServiceStatus == "1")
                    {
                        setting.enableHost = true;
                        setting.configuredAsHost = true;
                        RPCSuiteLog.WriteLogFile("Codec Host Enabled from GetUserType - ENT");

                        // In the enterprise branch the personal key is published only when
                        // IsDefaultkey is exactly "0"; any other value, including missing, clears
                        // the key and turns key authentication off.
                        String isDefalultkey = ini.Read("IsDefaultkey", "RegSettings");

                        // The stored access password is decrypted first. When isPKUnicode is "1",
                        // the decrypted text is itself base64 and is decoded again to get the real
                        // key; otherwise the decrypted text is used as is.
                        String PersonalKey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                        string ActualPersonalKey = string.Empty;
                        if (ini.Read("isPKUnicode", "RegSettings") == "1")
                        {
                            ActualPersonalKey = Utilities.ConvertFromBase64(PersonalKey);
                        }
                        else
                        {
                            ActualPersonalKey = PersonalKey;
                        }
                        if (isDefalultkey == "0")
                        {
                            access.personalKey = ActualPersonalKey;
                            access.enablePersonalKeyAuthentication = true;
                        }
                        else
                        {
                            access.personalKey = string.Empty;
                            access.enablePersonalKeyAuthentication = false;
                        }
                    }
                    else
                    {
                        // With the service not started, hosting is off and the personal key is
                        // cleared, whatever the stored password holds.
                        setting.enableHost = false;
                        setting.configuredAsHost = false;
                        RPCSuiteLog.WriteLogFile("Codec Host Disabled from GetUserType - ENT");
                        access.personalKey = string.Empty;
                        access.enablePersonalKeyAuthentication = false;
                    }
                    // Windows authentication is set only in the enterprise branch, from sys_auth,
                    // where "1" is true and anything else false; the non-enterprise branch leaves
                    // that field as the object was constructed.
                    if (UserTypeMessageObject.sys_auth == "1")
                    {
                        access.enableWindowsAuthentication = true;
                    }
                    else
                    {
                        access.enableWindowsAuthentication = false;
                    }
                }
                else
                {
                    // Unlike the enterprise path, a started non-enterprise host always publishes
                    // its decrypted key with key authentication on, without consulting
                    // IsDefaultkey.
                    if (ServiceStatus == "1")
                    {
                        setting.enableHost = true;
                        setting.configuredAsHost = true;
                        RPCSuiteLog.WriteLogFile("Codec Host Enabled from GetUserType - Non-ENT");
                        String PersonalKey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings"));
                        string ActualPersonalKey = string.Empty;
                        if (ini.Read("isPKUnicode", "RegSettings") == "1")
                        {
                            ActualPersonalKey = Utilities.ConvertFromBase64(PersonalKey);
                        }
                        else
                        {
                            ActualPersonalKey = PersonalKey;
                        }
                        access.personalKey = ActualPersonalKey;
                        access.enablePersonalKeyAuthentication = true;
                    }
                    else
                    {
                        setting.enableHost = false;
                        setting.configuredAsHost = false;
                        RPCSuiteLog.WriteLogFile("Codec Host Disabled from GetUserType - Non-ENT");
                        access.personalKey = string.Empty;
                        access.enablePersonalKeyAuthentication = false;
                    }
                }

                // Each feature flag below is true only for the exact string "1"; empty or any
                // other value gives false. File transfer and clipboard share the single
                // file_transfer flag.
                if (UserTypeMessageObject.file_transfer == "1")
                {
                    features.enableFileTransfer = true;
                    features.enableClipboard = true;
                }
                else
                {
                    features.enableFileTransfer = false;
                    features.enableClipboard = false;
                }

                if (UserTypeMessageObject.blank_host_screen == "1")
                {
                    features.enableBHS = true;
                }
                else
                {
                    features.enableBHS = false;
                }

                if (UserTypeMessageObject.block_remote_input == "1")
                {
                    features.enableBlockInput = true;
                }
                else
                {
                    features.enableBlockInput = false;
                }


                if (UserTypeMessageObject.remote_reboot == "1")
                {
                    features.enableRestart = true;
                }
                else
                {
                    features.enableRestart = false;
                }
                // The three objects are pushed together, so every field set above reaches the
                // codec in the same update.
                CodecJson.Instance.UpdateJsonValuesGetUserType(setting, access, features);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateCodecHostJsonValuesGetUserType [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Runs as an endless background loop that opens or creates a named manual-reset event and
        /// re-reads codec values each time the event is signaled. The "Global\" prefix places the
        /// event in the machine-wide kernel namespace, so a process in another session, such as a
        /// service, can signal it.
        /// </summary>
        private void WaitForCodecJsonUpdateEventFromService()
        {
            System.Threading.EventWaitHandle codecUpdateEvent = null;
            int iError = 0;
            while (true)
            {
                try
                {
                    if (codecUpdateEvent == null)
                    {
                        // The handle is created only once and reused; it is recreated only if an
                        // earlier attempt left it null.
                        codecUpdateEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\CodecRefreshFromService");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("CodecJsonUpdateEventFromService: Waiting");

                            // Blocks the thread indefinitely until another process sets the event.
                            codecUpdateEvent.WaitOne();

                            RPCSuiteLog.WriteLogFile("CodecJsonUpdateEventFromService Received");

                            // The reset comes before the refresh, so a signal set while
                            // CodecPnoUpdateValuesAgain is running stays set and triggers one more
                            // pass instead of being lost. Because the event is manual-reset,
                            // skipping the reset would make WaitOne return at once on every loop
                            // and spin.
                            codecUpdateEvent.Reset();

                            try
                            {
                                RPCSuiteLog.WriteLogFile(" Again updating codec values");
                                // Failures in the refresh are logged here so the inner loop keeps
                                // waiting for the next signal.
                                CodecPnoUpdateValuesAgain();
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile(" Exception @ WaitForCodecJsonUpdateEventFromService [" + ex.ToString() + "]");
                            }
                        }
                        catch (ThreadAbortException ex)
                        {
                            // Reached when the thread is aborted; the handle is closed. The
                            // runtime rethrows a ThreadAbortException at the end of each catch
                            // block, so the outer handler also sees it and the thread ends.
                            codecUpdateEvent.Close();
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Any other error in one wait cycle is logged and the inner loop
                            // continues with the same handle.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForCodecJsonUpdateEventFromService: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Mostly reached when the event cannot be created. The thread waits one second
                    // and retries. iError is never reset, so failures count over the thread's
                    // whole life: failures 1 to 4 retry, and the fifth ends the thread, which then
                    // no longer listens for refreshes.
                    System.Threading.Thread.Sleep(1000);
                    iError++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForCodecJsonUpdateEventFromService event (" + iError.ToString() + ") at WaitForCodecJsonUpdateEventFromService: " + ex.Message);
                    if (iError < 5)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks WMI for Win32_Printer entries whose Name equals sPrinterName and returns true when
        /// at least one matches. Any failure, including a null name, is logged and gives false.
        /// Each call assigns a new connected scope to the static oManagementScope, replacing the
        /// previous one.
        /// </summary>
        public static bool IsPrinterInstalled(string sPrinterName)
        {
            int iCnt = 0;

            try
            {
                // Connect to the management scope
                oManagementScope = new ManagementScope(ManagementPath.DefaultPath);
                oManagementScope.Connect();

                // Query the printers
                SelectQuery oSelectQuery = new SelectQuery();
                // Escaping keeps the name inside the quoted WQL literal. Backslashes are doubled
                // first, then each single quote gets a backslash, so "\\host\Q'1" becomes
                // "\\\\host\\Q\'1". Reversing the order would double the backslashes added for
                // quotes.
                oSelectQuery.QueryString = "SELECT * FROM Win32_Printer WHERE Name = '" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

                ManagementObjectSearcher oObjectSearcher =
                    new ManagementObjectSearcher(oManagementScope, oSelectQuery);

                // Get the count from the result
                iCnt = oObjectSearcher.Get().Count;
            }
            catch (Exception ex)
            {
                // The timestamp goes into the message text as well as whatever the logger itself
                // records.
                RPCSuiteLog.WriteLogFile("[Exception]" + DateTime.Now.ToString() + "[IsPrinterInstalled - " + ex.ToString() + "]");
            }

            // Return the flag
            return iCnt > 0;
        }

        private void AddDeletePrinterCheck(string printervalue)
        {
            try
            {
                // The INI section is named after the user stored under DesktopIconClick, so each
                // user keeps a separate remote_print value.
                string SelectedUser = ini.Read("Username", "DesktopIconClick");
                ini.Write("remote_print", printervalue, SelectedUser);
                if (!string.IsNullOrEmpty(printervalue))
                {
                    if (printervalue == "1")
                    {
                        if (!IsPrinterInstalled(PRINTERNAME))
                        {
                        }
                    }
                    else if (printervalue == "0")
                    {
                    }
                }
                else
                {
                    IsPrinterInstalled(PRINTERNAME);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Add/Delete printer [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Thin wrapper that forwards to AddRemotePCPrinter.
        /// </summary>
        private void AddRPCPrinter()
        {
            AddRemotePCPrinter();
        }

        /// <summary>
        /// Thin wrapper that forwards to DeleteRemotePCPrinter.
        /// </summary>
        private void DeleteRPCPrinter()
        {
            DeleteRemotePCPrinter();

        }

        /// <summary>
        /// Lists every printer known to WMI and stores their names joined by "|" under LP. For
        /// example, printers "A" and "B" give "A|B", and no printers give an empty string. The
        /// write happens only after the loop, so an exception while enumerating leaves the old LP
        /// value in place.
        /// </summary>
        private void WriteLocalPrinters()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * from Win32_Printer");
                string LPs = string.Empty;
                foreach (ManagementObject printer in searcher.Get())
                {
                    object printerName = printer.GetPropertyValue("Name");
                    // A separator is added only once LPs already holds text, so the string never
                    // starts with "|".
                    if (!string.IsNullOrEmpty(LPs))
                    {
                        LPs = LPs + "|" + printerName;
                    }
                    else
                    {
                        LPs = LPs + printerName;
                    }
                }
                ini.Write("LP", LPs, "General Settings");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception in WriteLocalPrinters : " + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes INI defaults, refreshes host tokens, starts the event-listener threads, and
        /// pushes recording preferences, in that order. Everything sits in one try block, so an
        /// exception at any step is logged and all later steps are skipped, including starting the
        /// remaining threads.
        /// </summary>
        private void InitilizeVariables()
        {
            try
            {
                // The public IP lookup runs on its own thread so its network calls do not hold up
                // startup. The thread is not joined.
                Thread t = new Thread(() =>
                {
                    ValidatePublicIP();
                });
                t.Start();
                //Prevent Sleep
                string strPreventSleep = string.Empty;
                strPreventSleep = ini.Read("PreventSleep", "General Settings");
                RPCSuiteLog.WriteLogFile("^^^^strPreventSleep value - [" + strPreventSleep + "]");
                // PreventSleep is normalized to "0" or "1": empty or "1" becomes "1", and any
                // other value, for example "yes", becomes "0".
                if (string.IsNullOrEmpty(strPreventSleep) || strPreventSleep == "1")
                {
                    ini.Write("PreventSleep", "1", "General Settings");
                }
                else
                {
                    ini.Write("PreventSleep", "0", "General Settings");
                }

                string strEnableLan = string.Empty;
                strEnableLan = ini.Read("EnableLan", "Network Settings");
                RPCSuiteLog.WriteLogFile("^^^^EnableLan value - [" + strEnableLan + "]");
                //EnableLan
                if (string.IsNullOrEmpty(strEnableLan))
                {
                    RPCSuiteLog.WriteLogFile("^^^^EnableLan - 1");
                    ini.Write("EnableLan", "1", "Network Settings");
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("^^^^EnableLan - 0");
                }
                // Notify and ShowRPCNotifications default to "0" only when absent. AutoUpdate,
                // just below, is forced to "1" on every run regardless of its stored value.
                if (string.IsNullOrEmpty(ini.Read("Notify", "General Settings")))
                {
                    ini.Write("Notify", "0", "General Settings");
                }

                //Default Auto update for all
                ini.Write("AutoUpdate", "1", "Advanced Settings");

                if (string.IsNullOrEmpty(ini.Read("ShowRPCNotifications", "General Settings")))
                {
                    ini.Write("ShowRPCNotifications", "0", "General Settings");
                }
                //7.0.5 - check app is rc or rv and change ini accordingly
                if ("RemotePC" == App.ProductName)
                {
                    // When the product name matches the literal checked, the codec's
                    // showAccessDetails follows ShowRPCNotifications, true only for "1".
                    if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                    {
                        CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                    }
                    else
                    {
                        CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                    }
                }
                // as there are no server values in the RUI for this setting, we will do a one time restore to defaults
                if (ini.Read("Inactivity", "General Settings").Trim() == "" || ini.Read("Inactivity", "General Settings").Trim() == "-1")   //7.0.5.5
                {
                    // This block runs only when Inactivity is blank or "-1". It writes Inactivity
                    // as "1440", so later runs skip it unless something sets the value back. It
                    // resets UDP checking, Aero, auto-lock, LAN and the broker address, and sets
                    // the codec inactivity timeout to 0.
                    ini.Write("CheckUDP", "0", "Advanced Settings");
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                    }
                    ini.Write("DisableAero", "0", "General Settings");
                    ini.Write("AutoLock", "0", "General Settings");

                    ini.Write("Inactivity", "1440", "General Settings");
                    PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(0);


                    ini.Write("EnableLan", "1", "Network Settings");
                    ini.Write("IPAddress", "203.0.113.10", "Broker");
                }

                //Font Smothing
                string strFontSmothing = string.Empty;
                strFontSmothing = ini.Read("FontSmothing", "General Settings");
                // FontSmothing is normalized the same way: empty or "0" gives "0", and any other
                // value gives "1".
                if (string.IsNullOrEmpty(strFontSmothing) || strFontSmothing == "0")
                {
                    ini.Write("FontSmothing", "0", "General Settings");
                }
                else
                {
                    ini.Write("FontSmothing", "1", "General Settings");
                }
                // The HostAT refresh runs only when the per-user HostAT is blank, ServiceType is
                // "2" or "3", and ServiceStarted is "1".
                if (ini.Read("HostAT", ini.Read("Username", "DesktopIconClick")).Trim() == "")  //7.2.2 - HostAT refresh call
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            String Username = ini.Read("Username", "RegSettings");
                            // The host description comes from a separate Unicode INI file. Both it
                            // and the RegSettings username must be non-empty, or ServiceStarted is
                            // set to "0" below.
                            IniFileForUnicode ConfigurationINIForUnico = new IniFileForUnicode("HostDesc.ini");
                            string Password_HostDesc = ConfigurationINIForUnico.ReadUnicodeData("Host Description", "RegSettings").Trim();
                            if (Username != string.Empty && Password_HostDesc != string.Empty)
                            {
                                ServerCommunicator objserver = new ServerCommunicator();
                                String strProcessId = string.Empty;
                                if (strProcessId == "CANCELLED USER" || strProcessId == "CANCELED USER" || strProcessId == "AUTHENTICATION FAILED")
                                {
                                    ini.Write("ServiceStarted", "0", "General Settings");
                                    RPCSuiteLog.WriteLogFile("CANCELLED USER/AUTHENTICATION FAILED - Service Started: 0");
                                }
                                else if (String.IsNullOrEmpty(strProcessId))
                                {
                                    // The token stored under RegSettings is copied into the
                                    // per-user section. The host codec receives it when the
                                    // product name matches, and the performance codec receives the
                                    // ViewerAT value from the AT section. With no stored token,
                                    // only a log line is written.
                                    string strWCFAT = ini.Read("HostAT", "RegSettings");  //7.5.4_H7 - one app one WCF call
                                    if (!string.IsNullOrEmpty(strWCFAT))
                                    {
                                        ini.Write("HostAT", strWCFAT, ini.Read("Username", "DesktopIconClick"));

                                        //7.2.2 - HostAT as service refresh at codec
                                        if ("RemotePC" == App.ProductName)
                                        {
                                            CodecJson.Instance.UpdateJsonSettingRegistrationToken(strWCFAT);
                                        }
                                        String ViewerAT = ini.Read("ViewerAT", "AT");

                                        PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(ViewerAT);
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't find valid token - couldn't generate one too");
                                    }
                                }
                            }
                            else
                            {
                                ini.Write("ServiceStarted", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("Stopping service - Cstr");
                            }
                        }
                    }
                }
                // When the per-user HostPT is blank, it is filled from the AT section entry keyed
                // by the username itself. This requires the same service type and started state,
                // plus a non-empty username.
                if (ini.Read("HostPT", ini.Read("Username", "DesktopIconClick")).Trim() == "")
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" && !string.IsNullOrEmpty(ini.Read("Username", "DesktopIconClick").Trim()))
                        {
                            ini.Write("HostPT", ini.Read(ini.Read("Username", "DesktopIconClick"), "AT"), ini.Read("Username", "DesktopIconClick"));
                        }
                    }
                }

                // The credential monitor thread uses a single-threaded apartment; the 10 ms sleep
                // gives it a brief head start before the remaining threads are created.
                m_credentialMonitorThread = new Thread(MonitorAccountCredentialChanges);
                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (C).");
                    m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    Thread.Sleep(10);
                }

                // Each listener thread below follows the same pattern: if a previous thread is
                // still alive it is aborted, then a fresh STA thread is stored in the field and
                // started. Calling this method again therefore replaces the listeners instead of
                // stacking extra copies.
                if (ViewerAutoRefreshThread != null)
                {
                    if (ViewerAutoRefreshThread.IsAlive)
                    {
                        ViewerAutoRefreshThread.Abort();
                    }
                }

                ViewerAutoRefreshThread = new Thread(new ThreadStart(ViewerAutoRefresh));
                if (ViewerAutoRefreshThread != null)
                {
                    ViewerAutoRefreshThread.SetApartmentState(ApartmentState.STA);
                    ViewerAutoRefreshThread.Start();
                }

                if (ViewerIncAutoRefreshThread != null)
                {
                    if (ViewerIncAutoRefreshThread.IsAlive)
                    {
                        ViewerIncAutoRefreshThread.Abort();
                    }
                }
                ViewerIncAutoRefreshThread = new Thread(new ThreadStart(ViewerAutoRefreshForIncremental_old));
                if (ViewerIncAutoRefreshThread != null)
                {
                    ViewerIncAutoRefreshThread.SetApartmentState(ApartmentState.STA);
                    ViewerIncAutoRefreshThread.Start();
                }

                if (m_serviceStart != null)
                {
                    if (m_serviceStart.IsAlive)
                    {
                        m_serviceStart.Abort();
                    }
                }
                // The session start and stop listeners are created only when the product name
                // matches the literal checked.
                if ("RemotePC" == App.ProductName)
                {
                    m_serviceStart = new Thread(new ThreadStart(HostGoingToInsession));
                    if (m_serviceStart != null)
                    {
                        m_serviceStart.SetApartmentState(ApartmentState.STA);
                        m_serviceStart.Start();
                    }
                    if (m_serviceStop != null)
                    {
                        if (m_serviceStop.IsAlive)
                        {
                            m_serviceStop.Abort();
                        }

                    }
                    // HostComingOutOfInsession takes a parameter; calling Start without an
                    // argument passes null to it.
                    m_serviceStop = new Thread(new ParameterizedThreadStart(HostComingOutOfInsession));
                    if (m_serviceStart != null)
                    {
                        m_serviceStop.SetApartmentState(ApartmentState.STA);
                        m_serviceStop.Start();
                    }
                }

                if (UPSCThread != null)
                {
                    if (UPSCThread.IsAlive)
                    {
                        UPSCThread.Abort();
                    }
                }
                // Three policy listeners follow: update computer policy, update policy settings
                // and delete policy, each replaced with the abort-and-restart pattern.
                UPSCThread = new Thread(new ThreadStart(WaitForUpdatePolicySettingComputerEvent));
                if (UPSCThread != null)
                {
                    UPSCThread.SetApartmentState(ApartmentState.STA);
                    UPSCThread.Start();
                }
                if (UPSThread != null)
                {
                    if (UPSThread.IsAlive)
                    {
                        UPSThread.Abort();
                    }
                }
                UPSThread = new Thread(new ThreadStart(WaitForUpdatePolicySettingsEvent));
                if (UPSThread != null)
                {
                    UPSThread.SetApartmentState(ApartmentState.STA);
                    UPSThread.Start();
                }
                if (DPThread != null)
                {
                    if (DPThread.IsAlive)
                    {
                        DPThread.Abort();
                    }
                }
                DPThread = new Thread(new ThreadStart(WaitForDeletePolicyEvent));
                if (DPThread != null)
                {
                    DPThread.SetApartmentState(ApartmentState.STA);
                    DPThread.Start();
                }

                if (m_accountStatus != null)
                {
                    if (m_accountStatus.IsAlive)
                    {
                        m_accountStatus.Abort();
                    }
                }

                // The account validation listener is started without a null check, since a newly
                // constructed Thread is never null.
                m_accountStatus = new Thread(WaitForAccountValidationEvent);

                m_accountStatus.SetApartmentState(ApartmentState.STA);
                m_accountStatus.Start();

                if (m_websocketRefreshThread != null)
                {
                    if (m_websocketRefreshThread.IsAlive)
                    {
                        m_websocketRefreshThread.Abort();
                    }
                }
                m_websocketRefreshThread = new Thread(RestartWebSocketEvent);
                if (m_websocketRefreshThread != null)
                {
                    m_websocketRefreshThread.SetApartmentState(ApartmentState.STA);
                    m_websocketRefreshThread.Start();
                }


                // After a reinstall, host info is sent to the server once, but only for service
                // type "2" or "3" with the service started. The flag is cleared first, so later
                // calls in this process skip the block.
                if (App.reInstall == true)
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            App.reInstall = false;
                            ServerCommunicator _server = new ServerCommunicator(this);
                            string HostAT = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                            string HostDesription = ini.Read("Host Description", "RegSettings");
                            int updatecode = 0;
                            string updatecoderef = string.Empty;

                            _server.UpdateHostInfoScript(true, HostAT, HostDesription, ref updatecode, ref updatecoderef);
                        }
                    }
                }
                try
                {
                    RPCSuiteLog.WriteLogFile("RPCSuite : Login Details : Populated");
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("RPCSuite : Login Details : Failed");
                }

                // The leave-note listener is started without keeping a reference, so it is never
                // aborted or replaced here. It receives a null parameter and runs in the default
                // multithreaded apartment.
                new Thread(new ParameterizedThreadStart(WaitingForLeaveNoteEvent)).Start();
                // Any pending RemoteUpdate flag is cleared to "0" at each initialization.
                if (ini.Read("RemoteUpdate", "General Settings") == "1")
                {
                    ini.Write("RemoteUpdate", "0", "General Settings");       //7.5.3, not needed since we do not want the foreground viewers will be interrupted for the remote update email
                }
                try
                {
                    bool isRecordingEnabled = false;
                    string recordingTimeLimited = string.Empty;

                    // Recording preferences are read from the per-user section. An empty or "0"
                    // limit becomes "0", and any other limit is passed through as its stored
                    // string. Automatic recording is on only when the stored value is "1". Any
                    // failure here is silently ignored.
                    string sRecordingAutomatically = ini.Read("RecordingAutomatically", ini.Read("Username", "DesktopIconClick"));
                    string sTimelmt = ini.Read("RecordingLimit", ini.Read("Username", "DesktopIconClick"));

                    if (string.IsNullOrEmpty(sTimelmt) || sTimelmt == "0")
                    {
                        recordingTimeLimited = "0";
                    }
                    else
                    {
                        recordingTimeLimited = sTimelmt;
                    }

                    if (sRecordingAutomatically == "1")
                    {
                        isRecordingEnabled = true;
                    }
                    PerformanceCodecJson.Instance.UpdateJsonSettingPreferenceSettings(isRecordingEnabled, recordingTimeLimited);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // The log keeps only the exception message; the steps after the failing one do not
                // run.
                RPCSuiteLog.WriteLogFile("error at InitilizeVariables: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Resolves the machine's public IP only when the stored value is empty or equals the
        /// literal compared against. It tries GetPublicIP, retries once after 100 ms, and then
        /// falls back to the local Ethernet IPv4 address. The outer catch repeats the same sequence
        /// without the stored-value check, so an error while reading the INI still leads to a
        /// lookup.
        /// </summary>
        private void ValidatePublicIP()
        {
            try
            {
                String IP = ini.Read("IP", "General Settings");

                if (String.IsNullOrEmpty(IP) || IP == "1.1.1.1")  //7.5.6.2 - if string with "1.1.1.1" do the ip check
                {
                    String strPublicIp = GetPublicIP();
                    RPCSuiteLog.WriteLogFile("getPublicIP from JSP [" + strPublicIp + "]");
                    if (!string.IsNullOrEmpty(strPublicIp))
                    {
                        ini.Write("IP", strPublicIp, "General Settings");
                    }
                    else
                    {
                        try
                        {
                            Thread.Sleep(100);
                            strPublicIp = GetPublicIP();
                            if (!string.IsNullOrEmpty(strPublicIp))
                            {
                                ini.Write("IP", strPublicIp, "General Settings");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("getRemoteIP api not retuned any value, so writing localip in ini file");
                                // The fallback records the local Ethernet address, so the stored
                                // IP may be a private address when both public lookups return
                                // nothing.
                                string strLocalIp = App.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                                ini.Write("IP", strLocalIp, "General Settings");
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception while calling getRemoteIP [" + ex.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception)
            {
                String strPublicIp = GetPublicIP();
                RPCSuiteLog.WriteLogFile("getPublicIP from JSP [" + strPublicIp + "]");
                if (!string.IsNullOrEmpty(strPublicIp))
                {
                    ini.Write("IP", strPublicIp, "General Settings");
                }
                else
                {
                    Thread.Sleep(100);
                    strPublicIp = GetPublicIP();
                    if (!string.IsNullOrEmpty(strPublicIp))
                    {
                        ini.Write("IP", strPublicIp, "General Settings");
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("getRemoteIP api not retuned any value, so writing localip in ini file");
                        string strLocalIp = App.GetLocalIPv4(NetworkInterfaceType.Ethernet);
                        ini.Write("IP", strLocalIp, "General Settings");
                    }
                }
            }
        }

        private void TimeoutForWindow(object state)
        {
            try
            {
                // The window must be closed on the UI thread that owns it, so the close is
                // marshaled through the window's Dispatcher. The null check runs inside the
                // delegate, on that thread.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate
                {
                    if (DownloadCompleted != null)
                    {
                        DownloadCompleted.Close();
                    }
                });

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception closing Main Window: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the physical address of the first Ethernet interface that is up, in the order
        /// the system lists them. Wireless and other interface types are ignored, and the result is
        /// null when none qualify.
        /// </summary>
        public static PhysicalAddress GetMacAddress()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nic.OperationalStatus == OperationalStatus.Up)
                {
                    return nic.GetPhysicalAddress();
                }
            }
            return null;
        }

        /// <summary>
        /// Picks a MAC address while preferring continuity. When PrevMACID is given, it returns
        /// that address if it is still present; otherwise it returns the first candidate seen.
        /// Colons are stripped from WMI values so they compare directly with
        /// PhysicalAddress.ToString output. The comparison with PrevMACID is an exact,
        /// case-sensitive string match. A null PrevMACID throws at the Trim call.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        {
            string MACAddress = String.Empty;

            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string CurMACAddress = string.Empty;
                try
                {
                    //Calling win32 apis
                    ManagementObjectSearcher objWMI = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject obj in objWMI.Get())
                    {
                        // Only adapters whose PNPDeviceID contains "PCI\" are considered in this
                        // WMI pass.
                        if (obj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            MACAddress = obj["MACAddress"].ToString();
                            MACAddress = MACAddress.Replace(":", String.Empty);
                            // Trace with PCI adapters A then B and PrevMACID equal to B: A does
                            // not match, so CurMACAddress becomes A and MACAddress is cleared; B
                            // matches, so CurMACAddress becomes B and the loop stops. If PrevMACID
                            // is absent, CurMACAddress stays A and MACAddress ends empty, which
                            // triggers the fallback pass.
                            if (PrevMACID == MACAddress)
                            {
                                CurMACAddress = MACAddress;
                                break;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(CurMACAddress.Trim()))
                                {
                                    CurMACAddress = MACAddress;
                                }
                                MACAddress = String.Empty;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                // The fallback scans every network interface, loopback included, for an exact
                // match with PrevMACID. A first candidate found in the PCI pass is kept, because
                // CurMACAddress is filled only while it is still empty.
                if (string.IsNullOrEmpty(MACAddress.Trim()))
                {
                    foreach (NetworkInterface nwInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (MACAddress != String.Empty)
                        {
                            break;
                        }
                        nwInterface.GetIPProperties();
                        MACAddress = nwInterface.GetPhysicalAddress().ToString();
                        if (PrevMACID == MACAddress)
                        {
                            CurMACAddress = MACAddress;
                            break;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(CurMACAddress.Trim()))
                            {
                                CurMACAddress = MACAddress;
                            }
                            MACAddress = String.Empty;
                        }

                    }
                }

                // CurMACAddress wins whenever it is non-empty, either as the exact match or as the
                // first candidate seen, so the result is empty only when neither pass found any
                // address.
                if (!string.IsNullOrEmpty(CurMACAddress.Trim()))
                {
                    MACAddress = CurMACAddress;
                }
            }
            else
            {
                // With no previous ID, the first PCI adapter's MAC is used. Failing that, the loop
                // takes the first interface with a non-empty physical address; interfaces such as
                // loopback, whose address string is empty, are passed over because the loop
                // continues until MACAddress is non-empty.
                try
                {
                    //Calling win32 apis
                    ManagementObjectSearcher objWMI = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject obj in objWMI.Get())
                    {
                        if (obj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            MACAddress = obj["MACAddress"].ToString();
                            MACAddress = MACAddress.Replace(":", String.Empty);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                if (string.IsNullOrEmpty(MACAddress.Trim()))
                {
                    foreach (NetworkInterface nwInterface in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (MACAddress != String.Empty)
                        {
                            break;
                        }
                        nwInterface.GetIPProperties();
                        MACAddress = nwInterface.GetPhysicalAddress().ToString();
                    }
                }
            }
            try
            {
                // When the product name matches the literal checked, a non-empty address gets a
                // "_Viewer" suffix. The Contains check prevents the suffix from being added twice,
                // and an empty address stays empty.
                if ("RPCViewer" == App.ProductName && !string.IsNullOrEmpty(MACAddress) && !(MACAddress.Contains("_Viewer")))
                {
                    MACAddress = MACAddress + "_Viewer";
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ checking _Viewer in macid -rpc [" + ex.ToString() + "]");
            }
            return MACAddress;
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave it null at invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void MainScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove lets the user drag the window by this area. It throws when the left
                // mouse button is not pressed, and that exception is swallowed here.
                DragMove();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns false when the process has already exited and true once Kill has been attempted;
        /// with waitForExit it also blocks until the process ends. Process.GetProcessById throws
        /// when no process has that id, and this method does not catch it, so the caller receives
        /// the exception.
        /// </summary>
        private bool KillProcessByID(int id, bool waitForExit = false)
        {
            using (var processToKill = Process.GetProcessById(id))
            {
                if (processToKill == null || processToKill.HasExited)
                {
                    return false;
                }
                try
                {
                    processToKill.Kill();
                }
                catch (Exception ex)
                {
                    return true;
                }
                if (waitForExit)
                {
                    processToKill.WaitForExit();
                }
                return true;
            }
        }

        void Arrow_Click(object sender, RoutedEventArgs e)
        {
            GroupListDataModel group = null;

            // The click is forwarded to CancelOngoingConnection with the routed event args and a
            // null group.
            CancelOngoingConnection(e, group);
        }
    }
}
