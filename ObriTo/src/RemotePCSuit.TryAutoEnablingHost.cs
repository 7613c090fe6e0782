/*
 * Enables this computer as an unattended-access host. TryAutoEnablingHost reads the stored
 * username and host description, asks the server through ServerCommunicator whether the host may
 * be enabled, and turns the returned code into either the full enable sequence or an error
 * outcome. The enable sequence stops several background threads, stores user data through
 * RPCRegitryAPIs and two INI files, starts the service, and launches policy, rename and
 * group-update threads. It also records success in the shared Program.g_uAccessStatus, which the
 * status block after UpdateHostStatus reads to update the window. SetGroupUpdateEvent is the
 * delayed worker that signals a named group-refresh event, and ExecuteGetURL is a GET helper that
 * reports success only for a 200 JSON response.
 */
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using ObriTo.Common;
using ObriTo.Properties;
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.XPath;

namespace ObriTo
{
	public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Setup Access        

        /// <summary>
        /// Returns true only when the enable branch, reached by code 1 or by code 3 on a paid plan,
        /// finishes without throwing. Every other outcome returns false. CompNameError is set to
        /// true only for code 2 and is left untouched otherwise, so the caller can tell a duplicate
        /// host description apart from other failures.
        /// </summary>
        public bool TryAutoEnablingHost(ref bool CompNameError)
        {
            // settingsIni reads RPCSettings.ini. The separate ini field used later holds General
            // Settings values such as PlanType and InSession, plus per-user sections whose section
            // name is the Username value stored under DesktopIconClick.
            IniFile settingsIni = new IniFile("RPCSettings.ini");
            RPCSuiteLog.WriteLogFile("Start TryAutoEnablingHost");
            // Stays null when this machine counts as freshly configured. A non-null value later
            // suppresses the add-computer email alert in both the personal and the enterprise
            // branches.
            GroupListDataModel CheckConfiguredMachineIDExistsInList = null;
            try
            {
                string sMachineID = settingsIni.Read("ID", "General Settings");
                // Takes the first entry in CompleteHostList whose MachineID equals the configured
                // ID. If no entry has that ID, the machine counts as a fresh configuration.
                CheckConfiguredMachineIDExistsInList = CompleteHostList.Where(x => x.MachineID == sMachineID)?.FirstOrDefault();

                string ConfiguringHostDesc = null;
                // Personal users describe the host in hostHostDesc and all other roles use
                // EnterPrisehostHostDesc. The same split decides which text the lookup below
                // matches against.
                if (App.IsUser)
                {
                    ConfiguringHostDesc = hostHostDesc.Text.ToString();

                }
                else
                {
                    ConfiguringHostDesc = EnterPrisehostHostDesc.Text.ToString();
                }

                // A matching ID is kept only if some listed host also carries the description now
                // being configured. For example, an ID that is listed under a host named
                // differently from the current text yields null here and is treated as fresh.
                if (CheckConfiguredMachineIDExistsInList != null)
                {
                    //Check if deleted, then also we will be here; so check in the host list also if this computer name the same
                    CheckConfiguredMachineIDExistsInList = CompleteHostList.Where(x => x.MachineName == ConfiguringHostDesc)?.FirstOrDefault();
                }

                // The two outcomes differ only in the log line here. The real effect is on the
                // email alert sent later in the enable branch.
                if (CheckConfiguredMachineIDExistsInList == null)
                {
                    RPCSuiteLog.WriteLogFile("Fresh Configure - SEA true");
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Configured - SEA false : " + CheckConfiguredMachineIDExistsInList.MachineName);
                }
            }
            catch (Exception ex) { }

            bool isSetupAsHost = false;
            ServerCommunicator autoEnableHostCommunicator = new ServerCommunicator(this);
            string viewerAT = string.Empty;
            // The viewer access token from the AT section is sent to the server along with the
            // credentials in the availability check.
            viewerAT = settingsIni.Read("ViewerAT", "AT");

            string username = string.Empty;
            string loginType = settingsIni.Read("Login", "DesktopIconClick");
            username = settingsIni.Read("Username", "DesktopIconClick");
            // Without a username in RPCSettings.ini, the method stops before the server call and
            // before touching any shared state, so g_uAccessStatus keeps its previous value.
            if (string.IsNullOrEmpty(username))
            {
                RPCSuiteLog.WriteLogFile("TryAutoEnablingHost failed due to username NULL");
                return false;
            }
            if (autoEnableHostCommunicator != null)
            {

                //Availability check for Free/paid users for the desired host name
                string isHostnameCheckMessage = string.Empty;
                string hostGUID = "";
                Boolean isBillingAlreadyDone = false;

                try
                {
                    // The allowed host count is loaded from the user's MaxHostCount entry only
                    // while the global is still below 1. A non-numeric value makes int.Parse
                    // throw, which the outer catch turns into the failed-to-configure message.
                    if (Program.g_allowedHosts < 1)
                    {
                        string sAllowedCount = ini.Read("MaxHostCount", username);
                        if (!string.IsNullOrEmpty(sAllowedCount))
                            Program.g_allowedHosts = int.Parse(sAllowedCount);
                    }

                    string hostDesc = String.Empty;

                    // The description sent to the server is chosen by the super admin, sub admin
                    // and sub user flags. Any role outside those three uses the personal
                    // hostHostDesc box.
                    if (App.IsSuperAdmin || App.IsSubAdmin || App.IsSubUser)
                    {
                        hostDesc = EnterPrisehostHostDesc.Text.ToString();
                    }
                    else
                    {
                        hostDesc = hostHostDesc.Text.ToString();
                    }

                    // The server code is handled below: 1 enable, 2 description already used, 3
                    // maximum hosts reached, 4 older version, 5 invalid name, 6 log out, 7 account
                    // cancelled, and anything else is a generic failure. The ref arguments bring
                    // back the host GUID, the new-user flag and the billing flag, which
                    // StoreUserData needs later.
                    int ret = autoEnableHostCommunicator.CheckIfThisHostCanBeEnabled(MACID, viewerAT, username, App.m_LoginPassword,
                        hostDesc, ref isHostnameCheckMessage, ref hostGUID, ref m_isNewUser, ref isBillingAlreadyDone);
                    // Code 3 becomes 1 for paid plans, so a paid account past its limit is still
                    // enabled. A free plan, or a plan matching neither string, keeps 3 and reaches
                    // the max-hosts branch. Either the stored PlanType or App.UserPlantype can
                    // trigger each case, and free is checked first.
                    if (ret == 3)
                    {
                        string sMaxAllowedCount = ini.Read("PlanType", "General Settings");
                        
                        if (sMaxAllowedCount == "Free User" || App.UserPlantype == "Free User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan free account exceeded the maximum number of computers.");
                            ret = 3;

                        }
                        else if (sMaxAllowedCount == "Paid User" || App.UserPlantype == "Paid User")
                        {
                            RPCSuiteLog.WriteLogFile("User plan Paid account Max Hosts Reached, Additional hosts will be charged");
                            
                            ret = 1;
                        }
                       
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
                    }
                    // Any live auto-refresh thread is aborted before a new STA thread running
                    // AutoRefresh starts, so only one refresher remains from this path.
                    if (ret == 1)
                    {
                        // unattended access setup.

                        //Start Autorefresh thread here:::
                        if (AutoRefreshThread != null && AutoRefreshThread.IsAlive)
                        {
                            AutoRefreshThread.Abort();
                        }

                        AutoRefreshThread = new Thread(new ThreadStart(AutoRefresh));
                        if (AutoRefreshThread != null)
                        {
                            AutoRefreshThread.SetApartmentState(ApartmentState.STA);
                            AutoRefreshThread.Start();
                        }

                        isSetupAsHost = true;
                        ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Can Enable");

                        // The remove, personal-key, end-session, websocket-refresh, ping, rename
                        // and backup-agent threads are aborted if alive. None of them is restarted
                        // within this method.
                        if (RemoveHostReceiveEventthread != null && RemoveHostReceiveEventthread.IsAlive)
                        {
                            RemoveHostReceiveEventthread.Abort();
                        }

                        if (ChangePersonalKeyEventThread != null && ChangePersonalKeyEventThread.IsAlive)
                        {
                            ChangePersonalKeyEventThread.Abort();
                        }

                        if (EndSessionReceiveEventthread != null && EndSessionReceiveEventthread.IsAlive)
                        {
                            EndSessionReceiveEventthread.Abort();
                        }


                        if (SuiteWebsocketForRefreshThread != null && SuiteWebsocketForRefreshThread.IsAlive)
                        {
                            SuiteWebsocketForRefreshThread.Abort();
                        }
                        if (SuitePingThread != null && SuitePingThread.IsAlive)
                        {
                            SuitePingThread.Abort();
                        }
                        if (RenameReceiveEventthread != null && RenameReceiveEventthread.IsAlive)
                        {
                            RenameReceiveEventthread.Abort();
                        }
                        if (RemoveBackupAgentEventthread != null && RemoveBackupAgentEventthread.IsAlive)
                        {
                            RemoveBackupAgentEventthread.Abort();
                        }

                        /* Apped WOL ID to message for sent to WSS */

                        string wolMacId = ini.Read("WOLMID", ini.Read("Username", "DesktopIconClick"));
                        // The HOST_DETAILS_UPDATE JSON carries the WOL id read from the user's
                        // WOLMID entry. It is only stored under WOL Updated in the per-user
                        // section here, not sent.
                        string JsonMsg = "{\"message_type\":\"HOST_DETAILS_UPDATE\",\"details\":{\"wol\":\"" + wolMacId + "\"}}";
                        ini.Write("WOL Updated", JsonMsg, ini.Read("Username", "DesktopIconClick"));


                        RPCRegitryAPIs regAPI = new RPCRegitryAPIs();
                        // The Username field is refreshed from the ini before StoreUserData and
                        // the RegSettings write below use it.
                        Username = ini.Read("Username", "DesktopIconClick");
                        if (App.IsUser)
                        {

                            regAPI.StoreUserData(Username, string.Empty, hostHostDesc.Text.Trim(),
                                        hostHostKey.Password, hostGUID, true, m_isNewUser, hostHostDesc.Text, false, isBillingAlreadyDone, false, "");

                            // The add-computer email goes out only when the earlier lookup found
                            // no entry matching both ID and description, so reconfiguring an
                            // already listed host sends no alert.
                            if (CheckConfiguredMachineIDExistsInList == null)
                            {
                                //Send add computer email alert
                                SendAddEmailAlert(hostHostDesc.Text.ToString());

                            }
                            RPCSuiteLog.WriteLogFile("RPC : TryAutoEnablingHost -Isuer - Sent Add computer mail");

                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("^^^StoreUserData : TryAutoEnablingHost - Start");
                            regAPI.StoreUserData(Username, string.Empty, EnterPrisehostHostDesc.Text.Trim(),
                                        hostHostKey.Password, hostGUID, true, m_isNewUser, EnterPrisehostHostDesc.Text, false, isBillingAlreadyDone, false, "");
                            RPCSuiteLog.WriteLogFile("^^^StoreUserData : TryAutoEnablingHost - end");

                            if (CheckConfiguredMachineIDExistsInList == null)
                            {
                                //Send add computer email alert
                                SendAddEmailAlert(EnterPrisehostHostDesc.Text.Trim());

                            }
                        }
                        //Below part moved from uCaccessComplete to here; as we need to start the service right away when entered enterprise pwd
                        if (ini.Read("InSession", "General Settings") != "1")
                        {
                            // Any InSession value other than 1, including a missing one, is
                            // normalised to 0, while an existing 1 is left as it is.
                            ini.Write("InSession", "0", "General Settings");
                        }

                        // From here on the global reports success. The status block near the end
                        // of the method reads it to switch the window to the ready state.
                        Program.g_uAccessStatus = Program.UACCESS_SUCCESS;

                        // ConvertToBase64 reports through useBase64 whether it encoded the
                        // description. The flag5 entry written below in the ini RegSettings
                        // section records that choice as 1 or 0 next to ScriptHostDesc.
                        bool useBase64 = false;
                        if (App.IsUser)
                        {

                            settingsIni.Write("ScriptHostDesc", Utilities.ConvertToBase64(hostHostDesc.Text, ref useBase64), "RegSettings");
                        }
                        else
                        {
                            settingsIni.Write("ScriptHostDesc", Utilities.ConvertToBase64(EnterPrisehostHostDesc.Text, ref useBase64), "RegSettings");
                        }


                        settingsIni.Write("Username", Username, "RegSettings");
                        
                        if (useBase64)
                        {
                            ini.Write("flag5", "1", "RegSettings");
                        }
                        else
                        {
                            ini.Write("flag5", "0", "RegSettings");
                        }

                        StartRemotePCService();

                        string planType = string.Empty;
                        planType = ini.Read("plan_desc", ini.Read("Username", "DesktopIconClick"));
                        //check for Enterprise , trigger policy json url
                        if (planType.ToLower() == "enterprise")
                        {
                            // The plan check is case-insensitive through ToLower. An enterprise
                            // plan starts an STA thread running ExecutePolicyGetURL; any other
                            // plan runs UpdateComputerSettings on its own STA thread with the
                            // fixed argument set shown.
                            PolicyThread = new Thread(new ThreadStart(ExecutePolicyGetURL));
                            PolicyThread.SetApartmentState(ApartmentState.STA);
                            PolicyThread.Start();
                        }else
                        {
                            RPCSuiteLog.WriteLogFile("clear previous values");
                            Thread policyThread = new Thread(new ThreadStart((System.Action)(() =>
                            {
                                CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, true, true, "", "");

                            })));
                            policyThread.SetApartmentState(ApartmentState.STA);
                            policyThread.Start();

                        }

                        // This runs only when App.ProductName equals the checked name, and it
                        // marks the JSON settings as configured as host. The same call is made
                        // again in the success block with false as the second argument.
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, true);
                            RPCSuiteLog.WriteLogFile("Enabled from AutoEnable");
                        }

                        try
                        {
                            // flag7 in the per-user section picks the follow-up. A value of 1
                            // starts the rename thread, a value of 3 clears the flag and signals
                            // an event, and any other value does nothing. A failure in either path
                            // is only logged and does not stop the enable sequence.
                            string flag7Value = ini.Read("flag7", ini.Read("Username", "DesktopIconClick"));
                            if (flag7Value == "1")
                            {
                                RPCSuiteLog.WriteLogFile("[Flag7 value is 1, so calling DorvoRio360 rename api -2]");
                                Thread BriveDor360RenameInstallerAPIThread = new Thread(new ThreadStart(CallBriveDor360Rename));
                                BriveDor360RenameInstallerAPIThread.SetApartmentState(ApartmentState.STA);
                                BriveDor360RenameInstallerAPIThread.Start();
                            }
                            else if (flag7Value == "3")
                            {
                                //Rename Thread Not Needed Here.. because we are going to send host desc as empty in share api.
                                RPCSuiteLog.WriteLogFile("[Flag7 value is zero or null, so not calling DorvoRio360 rename api]");
                                ini.Write("flag7", "0", ini.Read("Username", "DesktopIconClick"));

                                RPCSuiteLog.WriteLogFile("BriveDor360 Setup installation not succeded");
                                // Because flag7 was set to 0 just before, this branch does not
                                // repeat on the next run. Setting the global manual-reset event
                                // releases any process waiting on that name.
                                EventWaitHandle BriveDor360EventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\BriveDor360");
                                BriveDor360EventHandle.Set();
                            }
                        }
                        catch (Exception exSetup360)
                        {
                            RPCSuiteLog.WriteLogFile("[Exception @ Rename BriveDor360 [" + exSetup360.ToString() + "]");
                        }

                        RPCSuiteLog.WriteLogFile("Share api moved to service");

                        try
                        {
                            // On Windows Server the display-driver button and the blank-screen
                            // border are shown. The button label reads uninstall when
                            // InstallDisplayDriver is 1 and install otherwise.
                            if (IsWindowsServer())
                            {
                                InstallDisplayDriver.Visibility = Visibility.Visible;
                                BlankHostScreenBorder.Visibility = Visibility.Visible;
                                BlankHostScreenBorder.Margin = new Thickness(20, 160, 20, 0);

                                if (ini.Read("InstallDisplayDriver", "General Settings") == "1")
                                {
                                    InstallDisplayDriver.Content = ObriTo.Properties.strings.String_UninstallMonitorDriver;
                                }
                                else
                                {
                                    InstallDisplayDriver.Content = ObriTo.Properties.strings.String_InstallMonitorDriver;
                                }
                            }
                            else
                            {
                                InstallDisplayDriver.Visibility = Visibility.Hidden;
                                BlankHostScreenBorder.Visibility = Visibility.Collapsed;
                            }                
                        }
                        catch (Exception displayEx)
                        {
                            RPCSuiteLog.WriteLogFile("Exception@ TryAutoEnablingHost [" + displayEx.ToString() + "]");
                        }

                        // The group-info refresh runs on its own STA thread because
                        // SetGroupUpdateEvent waits 8 seconds before signalling, which would
                        // otherwise block the caller.
                        Thread setGroupUpdateEventThread = new Thread(new ThreadStart(SetGroupUpdateEvent));
                        setGroupUpdateEventThread.SetApartmentState(ApartmentState.STA);
                        setGroupUpdateEventThread.Start();

                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Enabled");
                        ini.Write("ShowDefaultGroup", "True", ini.Read("Username", "DesktopIconClick"));
                    }
                    else if (ret == 2)
                    {
                        // Code 2 reports the taken description through CompNameError and returns
                        // at once, without changing g_uAccessStatus or calling UpdateHostStatus.
                        CompNameError = true;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Already Used");
                        return false;
                    }
                    else if (ret == 3)
                    {
                        // Code 3 shows the limit message and sets the upgrade status but does not
                        // return, so UpdateHostStatus still runs and the method ends with false.
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_ExceededMaxCompAllowed, 1, "", 0, false, false);
                        Program.g_uAccessStatus = Program.UACCESS_UPGRADE;
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");

                    }
                    else if (ret == 4)
                    {
                        // Code 4 only shows the older-version message. The status is not changed,
                        // and execution continues to UpdateHostStatus.
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DownloadOlderVersion, ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                    }
                    else if (ret == 5)
                    {
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_InvalidNameAllowedSpecialChar, ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : HD Invalid");
                        return false;
                    }
                    else if (ret == 6)
                    {
                        // Logout runs on a separate thread and the method returns immediately with
                        // false.
                        new System.Threading.Thread(new ThreadStart(HandleLogOut)).Start();
                        return false;
                    }
                    else if (ret == 7)
                    {
                        // Code 7 sets the global RPCCancel event and returns only when Login is
                        // true. Otherwise it falls through to UpdateHostStatus without showing a
                        // message.
                        RPCSuiteLog.WriteLogFile("^^^Account info : Your Account has been cancelled : TAEH");
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            EventWaitHandle CancelEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCCancel");
                            CancelEventHandle.Set();
                            return false;
                        }
                    }
                    else
                    {
                        
                        ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_FailedToConfigure, ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                        RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : TEH : Unknown result " + ret.ToString());
                        return false;
                    }
                }
                catch (Exception excep)
                {
                    // Any exception from the server call or the enable sequence shows the generic
                    // failure message, skips UpdateHostStatus and returns false. This includes
                    // exceptions thrown after success was recorded at UACCESS_SUCCESS.
                    ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_FailedToConfigure, ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                    RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Exception ( " + excep.ToString() + " )");
                    return false;
                }
            }
            else
            {
                // This else pairs with the null check on the communicator and is the only place in
                // this method that sets UACCESS_ERROR.
                Program.g_uAccessStatus = Program.UACCESS_ERROR;
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Error");
            }

            // UpdateHostStatus runs for every outcome that did not return early. The branches
            // after it react to g_uAccessStatus, which this method sets only on success, upgrade
            // or error; for codes 4 and 7 without Login, they see whatever value the global
            // already held.
            UpdateHostStatus();
            if (Program.g_uAccessStatus == Program.UACCESS_SUCCESS)
            {
                //Force Stop EnableInstantAccess 
                EnableInstantAccess = false;

                // The window switches to its configured state. m_isUAccessSetup becomes true, and
                // the setup button now offers to disable access.
                m_isUAccessSetup = true;
                SetupUAccessContent = ObriTo.Properties.strings.String_DisableAccess;
                if ("RemotePC" == App.ProductName)
                {
                    // The host access token from the per-user section is written into the JSON
                    // settings as the registration token, while PerformanceCodecJson below
                    // receives the viewer token instead.
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                    RPCSuiteLog.WriteLogFile("Enabled from AutoEnable Success");
                    string hostAT = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                    CodecJson.Instance.UpdateJsonSettingRegistrationToken(hostAT);
                }

                string hostATFF = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                string viewerATTT = ini.Read("ViewerAT", "AT");
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(viewerATTT);

                StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;
                // The status text and the secure icon show the ready state. The configure-now grid
                // and the no-host-group setup prompt are hidden.
                StatusMessageImage.Source = new BitmapImage(new Uri(@"/Resources/secureicon.png", UriKind.Relative));

                ConfigureNowGrid.Visibility = Visibility.Collapsed;

                if (SetupUAccessForNoHostGroup.Visibility == Visibility.Visible)
                    SetupUAccessForNoHostGroup.Visibility = Visibility.Collapsed;


                if (notifyIcon != null)
                {
                    notifyIcon.UpdateNotifyIcon(1);
                }

				// Both the account monitor and the credential monitor are aborted if alive, but
				// only the credential monitor is started again, as an STA thread.
				if (m_accMonitorThread != null && m_accMonitorThread.IsAlive)
                {
                    m_accMonitorThread.Abort();
                }
                if (m_credentialMonitorThread != null && m_credentialMonitorThread.IsAlive)
                {
                    m_credentialMonitorThread.Abort();
                }

                //This thread will monitor changes in UAC , Encryption Key and Password
                m_credentialMonitorThread = new Thread(new ThreadStart(MonitorAccountCredentialChanges));

                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (E).");
                    m_credentialMonitorThread.SetApartmentState(ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    Thread.Sleep(10);
                }

                // The final refresh runs only on success, after all status fields above are
                // updated.
                GeneralRefreshForXaml(false);

            }
            else if (Program.g_uAccessStatus == Program.UACCESS_INVALID)
            {
                ObriTo.Common.CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_InValidCredTryLater, ObriTo.Common.CommonUtilityFunctions.OkError, "", 0, false, false);
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Invalid Credentials");

            }
            else if (Program.g_uAccessStatus == Program.UACCESS_ERROR)
            {
                // When the server cannot be reached, the error text is shown, SessionIdBox is
                // re-enabled, and a timer is armed to run Timer_TickViewerClose after 7000 ms. An
                // existing timer object is reused rather than replaced.
                ViewerUnableToConnect.Text = ObriTo.Properties.strings.String_UnableConnectRemotePCServerTry;
                ViewerUnableToConnect.Visibility = Visibility.Visible;
                SessionIdBox.IsEnabled = true;
                if (timerViewerClose == null)
                {
                    timerViewerClose = new DispatcherTimer();
                }
                timerViewerClose.Interval = TimeSpan.FromMilliseconds(7000);
                timerViewerClose.IsEnabled = true;
                timerViewerClose.Tick += new EventHandler(Timer_TickViewerClose);
                RPCSuiteLog.WriteLogFile("{0} RPCSuite : Setup Unattaneded Access : Unable to contact Server");
            }
            else if (Program.g_uAccessStatus == Program.UACCESS_UPGRADE)
            {
                RPCSuiteLog.WriteLogFile("RPCSuite : Setup Unattaneded Access : Max Hosts Reached");
            }

            RPCSuiteLog.WriteLogFile("End TryAutoEnablingHost");
            return isSetupAsHost;
        }

        /// <summary>
        /// Runs on a worker thread. It waits 8 seconds, then sets the global manual-reset
        /// RPCGroupInfoUpdate event, but only for super admins; other roles return without
        /// signalling. A failure to open or set the event is only logged.
        /// </summary>
        private static void SetGroupUpdateEvent()
        {
			Thread.Sleep(8000);

			if (App.IsSuperAdmin)
            {
                try
                {
                    //IPC to refresh GroupInfo in case of changes from shell
                    EventWaitHandle eventWaitHandle = new EventWaitHandle(false,
                          EventResetMode.ManualReset, "Global\\RPCGroupInfoUpdate");
                    eventWaitHandle.Set();
                }
                catch (Exception excepRef)
                {
                    RPCSuiteLog.WriteLogFile(" E @ SetGroupUpdateEvent [" + excepRef.ToString() + "]");
                }
            }
        }

		/// <summary>
		/// Returns true only for a 200 response whose content type contains application/json, with
		/// the body copied into result. A failed check sets result to NO INTERNET and returns
		/// false, while an exception returns false and leaves result unchanged.
		/// </summary>
		private bool ExecuteGetURL(string url, ref string result)
        {
            bool getURLSuccess = true;
            //get http response for the url requested
            try
            {
                // ServicePointManager callbacks are process-wide, so ValidateServerCertificate
                // also applies to every later HTTPS request in the process, not just this one.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);
                urlRequest.Timeout = HTTPTIMEOUT;
                urlRequest.Method = WebRequestMethods.Http.Get;
                urlRequest.UserAgent = AGENT + App.Version;
                // GetResponse throws a WebException for error statuses such as 404 or 500, and
                // that lands in the catch. The non-OK branch below is therefore reached by
                // responses such as a 204, or a 200 that is not JSON.
                using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                {
                    if (urlResponse != null)
                    {
                        string contentType = urlResponse.ContentType.ToString();
                        bool isJSON = false;
                        // Both spellings are accepted. For example, application/json;
                        // charset=utf-8 contains the second form and counts as JSON, while
                        // text/html fails both checks.
                        if (contentType.Contains("application / json") || contentType.Contains("application/json"))
                        {
                            isJSON = true;
                        }
                        if (urlResponse.StatusCode == HttpStatusCode.OK && isJSON)
                        {
                            StreamReader urlResposebStream = new StreamReader(urlResponse.GetResponseStream());
                            result = urlResposebStream.ReadToEnd();
                            urlResponse.Close();
                            urlResposebStream.Close();
                            getURLSuccess = true;
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                            result = "NO INTERNET";
                            getURLSuccess = false;
                        }
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                        result = "NO INTERNET";
                        getURLSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                getURLSuccess = false;
                RPCSuiteLog.WriteLogFile("exeption: " + ex.Message);
            }
            return getURLSuccess;
        }

        #endregion Setup Access
    }
}
