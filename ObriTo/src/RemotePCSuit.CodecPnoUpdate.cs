/*
 * Turns values stored in RPCSettings.ini into the codec and performance-codec JSON settings, and
 * drives parts of the login window used around auto-login. The three codec methods follow one
 * pattern. Each creates the JSON files, turns the comma-separated "pno" list into numbered
 * nearestServers entries, then copies user name, machine ID, broker, token and feature flags
 * through the CodecJson and PerformanceCodecJson singletons. CodecPnoAutoUpdate limits CodecJson
 * writes to a product-name match, and CodecPnoUpdateValuesAgain repeats the work after a 20-second
 * pause without logging. Slow work runs on new STA threads, and UI changes go through the
 * dispatcher.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace ObriTo
{
    public partial class RemotePCSuit : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Fills both codec JSON files from RPCSettings.ini and logs a one-line summary of what was
        /// applied. Each step runs in order inside one try block, so a failure part-way leaves the
        /// earlier updates in place and skips the rest, including the background user-type thread.
        /// </summary>
        private void CodecPnoUpdate()
        {
            try
            {
                // A local IniFile instance; the banner and group methods below use the class's ini
                // field instead.
                IniFile ini = new IniFile("RPCSettings.ini");
                string logDetail = "Codec Login Details: ";

                // CodecJson files are only created for the matching product name, but every
                // CodecJson update call later in this method still runs whatever the product.
                if ("RemotePC" == App.ProductName)
                {
                    {
                        CodecJson.Instance.JsonForCodecSettings();
                        CodecJson.Instance.JsonForCodecProxySettings();
                    }
                }
                PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings();
                
                RPCSuiteLog.WriteLogFile("Create Codec Json File in CodecPnoUpdate from Start Login Success");


                // "pno" holds comma-separated "url:latency" pairs. For example "hostA:40,hostB:75"
                // becomes server-1 {url: hostA, latency: 40} and server-2 {url: hostB, latency:
                // 75}.
                string pnoSiteCodecJson = ini.Read("pno", "RegSettings");
                if (pnoSiteCodecJson != string.Empty)
                {
                    string[] pnoMachineArray = pnoSiteCodecJson.Split(',');
                    int serialNo = 1;
                    Newtonsoft.Json.Linq.JObject codecProxySettings = new Newtonsoft.Json.Linq.JObject();
                    Newtonsoft.Json.Linq.JObject nearestServer = new Newtonsoft.Json.Linq.JObject();
                    foreach (string pnoMachineObject in pnoMachineArray)
                    {
                        // Only parts 0 and 1 of each entry are used. An entry with no ':' or a
                        // non-numeric latency throws here, and the outer catch then skips every
                        // later setting.
                        string[] codecServers = pnoMachineObject.Split(':');
                        Newtonsoft.Json.Linq.JObject codecServerDetail = new Newtonsoft.Json.Linq.JObject();
                        codecServerDetail["url"] = codecServers[0];
                        codecServerDetail["latency"] = Convert.ToInt32(codecServers[1]);
                        // Keys are numbered from 1 in list order, so the order in the ini value
                        // decides which entry becomes server-1.
                        string server = "server-" + serialNo;
                        nearestServer[server] = codecServerDetail;
                        serialNo += 1;
                    }
                    serialNo = 1;
                    codecProxySettings["nearestServers"] = nearestServer;
                    // preferredServer is written as an explicit JSON null, not left out, so the
                    // proxy settings always carry both keys.
                    codecProxySettings["preferredServer"] = null;

                    CodecJson.Instance.UpdateJsonProxySettingNearestServers(codecProxySettings);
                    RPCSuiteLog.WriteLogFile("Pno fetch for codec successful");
                }


                // The user name is also used as the ini section for the AllowWinAuth and HostAT
                // lookups below.
                string WinUsername = ini.Read("Username", "DesktopIconClick");
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(WinUsername);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(WinUsername);
                logDetail = logDetail + "UserName: " + WinUsername;

                // Only the exact string "1" enables Windows authentication; an empty or any other
                // value writes false.
                string AWL = ini.Read("AllowWinAuth", WinUsername);
                if (AWL == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                    logDetail += ", AWL: true";
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                    logDetail += ", AWL: false";
                }

                string MACID = ini.Read("ID", "General Settings").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                logDetail = logDetail + ", MACID: " + MACID;

                string Broker = ini.Read("WB", "Broker").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(Broker);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(Broker);
                logDetail = logDetail + ",Broker: " + Broker;

                // HostAT is read from the section named by the user name. The inner Read gives the
                // same value as WinUsername.
                string Token = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(Token);
                // Only whether a token exists is logged, never its value.
                logDetail = logDetail + ",HostToken: " + (string.IsNullOrEmpty(Token) ? "empty" : "present");
                
                string RemoveWP = ini.Read("RemoveWallpaper", "General Settings");
                if (RemoveWP == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                    logDetail += ", RemoveWallpaper: true";
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                    logDetail += ", RemoveWallpaper: false";
                }

                // As with the other flags, anything other than "1" turns access details off.
                if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                    logDetail += ", showAccessDetails: true";
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                    logDetail += ", showAccessDetails: false";
                }
               

                // The summary is written once, after all settings are applied, so an exception
                // above means no summary line appears.
                RPCSuiteLog.WriteLogFile(logDetail);

                // Fire-and-forget STA thread. Exceptions thrown inside
                // PerformanceUpdateuserTypeInfo_new are not caught by the surrounding catch, and
                // this method returns without waiting for it.
                Thread tmp = new Thread(
                    () =>
                    {
                        PerformanceUpdateuserTypeInfo_new();
                    });
                tmp.SetApartmentState(ApartmentState.STA);
                tmp.Start();
            }
            catch (Exception ex)
            {
                // Logs the full exception text, including the stack trace, under the same prefix
                // CodecPnoAutoUpdate uses.
                RPCSuiteLog.WriteLogFile("exception while CodecPnoUpdate " + " [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Auto-login variant of CodecPnoUpdate. Every CodecJson write is gated on the product-name
        /// match, while PerformanceCodecJson still receives user name, machine ID and broker in all
        /// cases. It also marks registration valid from the login and service flags.
        /// </summary>
        private void CodecPnoAutoUpdate()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string logDetail = "Codec Login Details: ";

                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.JsonForCodecSettings();
                    CodecJson.Instance.JsonForCodecProxySettings();
                }
                PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings();
                

                RPCSuiteLog.WriteLogFile("Create Codec Json File in CodecPnoUpdate from Start Login Success");

                string pnoSiteCodecJson = ini.Read("pno", "RegSettings");
                if (pnoSiteCodecJson != string.Empty)
                {
                    string[] pnoMachineArray = pnoSiteCodecJson.Split(',');
                    int serialNo = 1;
                    Newtonsoft.Json.Linq.JObject codecProxySettings = new Newtonsoft.Json.Linq.JObject();
                    Newtonsoft.Json.Linq.JObject nearestServer = new Newtonsoft.Json.Linq.JObject();
                    foreach (string pnoMachineObject in pnoMachineArray)
                    {
                        string[] codecServers = pnoMachineObject.Split(':');
                        Newtonsoft.Json.Linq.JObject codecServerDetail = new Newtonsoft.Json.Linq.JObject();
                        codecServerDetail["url"] = codecServers[0];
                        codecServerDetail["latency"] = Convert.ToInt32(codecServers[1]);
                        string server = "server-" + serialNo;
                        nearestServer[server] = codecServerDetail;
                        serialNo += 1;
                    }
                    serialNo = 1;
                    codecProxySettings["nearestServers"] = nearestServer;
                    codecProxySettings["preferredServer"] = null;
                    // For other products the nearest-server list is built but never stored, yet
                    // the success line below is still logged.
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonProxySettingNearestServers(codecProxySettings);
                    }
                   
                    RPCSuiteLog.WriteLogFile("Pno fetch for codec successful");
                }


                string WinUsername = ini.Read("Username", "DesktopIconClick");
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingRegistrationUserName(WinUsername);
                }
                // Performance codec settings are updated regardless of product, unlike the
                // CodecJson call just above.
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(WinUsername);
                logDetail = logDetail + "UserName: " + WinUsername;

                string AWL = ini.Read("AllowWinAuth", WinUsername);
                // The AWL part of the summary is only appended for the matching product, so the
                // log line's content depends on the product.
                if ("RemotePC" == App.ProductName)
                {
                    if (AWL == "1")
                    {
                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                        logDetail += ", AWL: true";
                    }
                    else
                    {
                        CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                        logDetail += ", AWL: false";
                    }
                }

                string MACID = ini.Read("ID", "General Settings").Trim();
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                }
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
                logDetail = logDetail + ", MACID: " + MACID;

                string Broker = ini.Read("WB", "Broker").Trim();
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(Broker);
                }
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(Broker);
                logDetail = logDetail + ",Broker: " + Broker;


                string Token = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                if ("RemotePC" == App.ProductName)
                {
                    CodecJson.Instance.UpdateJsonSettingRegistrationToken(Token);
                }
                // Unlike CodecJson, PerformanceCodecJson receives no token here;
                // CodecPnoUpdateValuesAgain gives it the viewer token instead.
                logDetail = logDetail + ",HostToken: " + (string.IsNullOrEmpty(Token) ? "empty" : "present");

                string RemoveWP = ini.Read("RemoveWallpaper", "General Settings");
                if ("RemotePC" == App.ProductName)
                {
                    if (RemoveWP == "1")
                    {
                        CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                        logDetail += ", RemoveWallpaper: true";
                    }
                    else
                    {
                        CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                        logDetail += ", RemoveWallpaper: false";
                    }

                    if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                    {
                        CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                        logDetail += ", showAccessDetails: true";
                    }
                    else
                    {
                        CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                        logDetail += ", showAccessDetails: false";
                    }
                }

                // Only the exact string "true" marks registration valid. Other values leave the
                // existing flag as it is rather than writing false.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    if ("RemotePC" == App.ProductName)
                    {
                        CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    }
                        
                }
                string ServiceType = ini.Read("ServiceType", "General Settings").Trim();

                // ServiceType "2" or "3" counts here, but only when ServiceStarted is exactly "1".
                if (ServiceType == "2" || ServiceType == "3")
                {
                    string ServiceStart = ini.Read("ServiceStarted", "General Settings").Trim();
                    if (ServiceStart == "1")
                    {
                        if ("RemotePC" == App.ProductName)
                        {
                            CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                            CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                            RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid at from AutoLogin");
                        }
                        
                    }
                }

                // The thread is started before the summary is logged, so its own log lines can
                // appear before the summary.
                Thread tmp = new Thread(
                   () =>
                   {
                       PerformanceUpdateuserTypeInfo_new();
                   });
                tmp.SetApartmentState(ApartmentState.STA);
                tmp.Start();
                RPCSuiteLog.WriteLogFile(logDetail);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception while CodecPnoUpdate " + " [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Re-applies the same settings as CodecPnoUpdate, without logging, after a fixed delay.
        /// The Sleep blocks its calling thread for 20 seconds, so calling it on the UI thread would
        /// freeze the window for that time.
        /// </summary>
        private void CodecPnoUpdateValuesAgain()
        {
            try
            {
                // 20000 ms = 20 seconds. Settings changed in the ini during this wait are picked
                // up, because the file is read after it.
                System.Threading.Thread.Sleep(20000);
                IniFile ini = new IniFile("RPCSettings.ini");


                string pnoSiteCodecJson = ini.Read("pno", "RegSettings");
                // Same "url:latency" parsing as in CodecPnoUpdate. Here the proxy list is always
                // written to CodecJson, with no product check.
                if (pnoSiteCodecJson != string.Empty)
                {
                    string[] pnoMachineArray = pnoSiteCodecJson.Split(',');
                    int serialNo = 1;
                    Newtonsoft.Json.Linq.JObject codecProxySettings = new Newtonsoft.Json.Linq.JObject();
                    Newtonsoft.Json.Linq.JObject nearestServer = new Newtonsoft.Json.Linq.JObject();
                    foreach (string pnoMachineObject in pnoMachineArray)
                    {
                        string[] codecServers = pnoMachineObject.Split(':');
                        Newtonsoft.Json.Linq.JObject codecServerDetail = new Newtonsoft.Json.Linq.JObject();
                        codecServerDetail["url"] = codecServers[0];
                        codecServerDetail["latency"] = Convert.ToInt32(codecServers[1]);
                        string server = "server-" + serialNo;
                        nearestServer[server] = codecServerDetail;
                        serialNo += 1;
                    }
                    serialNo = 1;
                    codecProxySettings["nearestServers"] = nearestServer;
                    codecProxySettings["preferredServer"] = null;

                    CodecJson.Instance.UpdateJsonProxySettingNearestServers(codecProxySettings);

                    
                }


                string WinUsername = ini.Read("Username", "DesktopIconClick");
                CodecJson.Instance.UpdateJsonSettingRegistrationUserName(WinUsername);
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationUserName(WinUsername);
    

                string AWL = ini.Read("AllowWinAuth", WinUsername);
                if (AWL == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableWindowsAuthentication(false);
                }

                string MACID = ini.Read("ID", "General Settings").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);               
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationMachineID(MACID);
             
                string Broker = ini.Read("WB", "Broker").Trim();
                CodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(Broker);               
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationBrokerServer(Broker);
          
                string Token = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                CodecJson.Instance.UpdateJsonSettingRegistrationToken(Token);
                // The viewer token comes from key ViewerAT in section "AT" and goes only to
                // PerformanceCodecJson, while the host token goes only to CodecJson.
                string TokenV = ini.Read("ViewerAT", "AT");               
                PerformanceCodecJson.Instance.UpdateJsonSettingRegistrationToken(TokenV);

                string RemoveWP = ini.Read("RemoveWallpaper", "General Settings");
                if (RemoveWP == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingEnableHideWallPaper(false);
                }

                if (ini.Read("ShowRPCNotifications", "General Settings") == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(true);
                }
                else
                {
                    CodecJson.Instance.UpdateJsonSettingshowAccessDetails(false);
                }
             
                string ServiceType = ini.Read("ServiceType", "General Settings").Trim();
                string ServiceStart = ini.Read("ServiceStarted", "General Settings").Trim();
                // Only ServiceType "2" qualifies here, whereas CodecPnoAutoUpdate also accepts
                // "3". Both codec files are marked registration-valid.
                if (ServiceType == "2" && ServiceStart == "1")
                {
                    CodecJson.Instance.UpdateJsonSettingConfiguredAsHost(true, false);
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                }
                // Login "true" sets registration valid on both files, even when the service check
                // above did not.
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    CodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                    PerformanceCodecJson.Instance.UpdateJsonSettingIsRegistrationValid(true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; there is no retry.
                RPCSuiteLog.WriteLogFile("Exception CodecPnoUpdateAgain [" + ex.ToString() + "]");
            }
          

        }

        /// <summary>
        /// Shows DisplayText on the normal or the SSO error label, depending on bSSOLogin, and
        /// always logs sError.
        /// </summary>
        private void PrintErrorMessage(string sError, string DisplayText)
        {
            try
            {
                // BeginInvoke only queues the work, so bSSOLogin is read when the dispatcher runs
                // the delegate, not at call time. Exceptions thrown inside the delegate are not
                // caught by this catch.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(() => {
                    if (!bSSOLogin)
                    {
                        LoginErrorText.Text = DisplayText;
                        LoginErrorText.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        SSOLoginErrorText.Text = DisplayText;
                        SSOLoginErrorText.Visibility = System.Windows.Visibility.Visible;
                    }
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ PrintErrorMessage [" + ex.ToString() + "]");
            }
            // Logged immediately after queuing, so the log entry usually comes before the label
            // changes on screen.
            RPCSuiteLog.WriteLogFile("[PEM] : RPCSuite : " + sError);
        }

        /// <summary>
        /// Hides the trusted banner after a delay. The Sleep blocks the calling thread for 10
        /// seconds, so it is meant to run off the UI thread.
        /// </summary>
        private void CollapseTrustedBanner()
        {
            System.Threading.Thread.Sleep(10000);
            // Invoke runs the UI change synchronously on the application's dispatcher. The
            // null-conditional operators skip it silently when there is no current application or
            // dispatcher. There is no try/catch, so exceptions reach the caller.
            System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
            {
                Trustedwindow_Grid.Visibility = System.Windows.Visibility.Collapsed;
                // The sign-up grid is shown only when Login is exactly "false"; a missing or other
                // value leaves its visibility unchanged.
                if (ini.Read("Login", "DesktopIconClick") == "false")
                {
                    SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                }
 
            }));
        }
        
        /// <summary>
        /// Same UI change as CollapseTrustedBanner with no delay or dispatcher hop. It touches the
        /// controls directly, so the caller must already be on the UI thread, or the exception is
        /// only logged.
        /// </summary>
        private void CollapseTrustedPrompt()
        {
            try
            {
                Trustedwindow_Grid.Visibility = System.Windows.Visibility.Collapsed;
                if (ini.Read("Login", "DesktopIconClick") == "false")
                {
                    SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception : CollapseTrustedPrompt : " + ex);
            }
        }
        /// <summary>
        /// Creates the codec JSON files and starts the user-type thread without copying any ini
        /// settings into them.
        /// </summary>
        private void LaunchGUType()
        {
            try
            {
                if ("RemotePC" == App.ProductName)
                {
                    {
                        CodecJson.Instance.JsonForCodecSettings();
                        CodecJson.Instance.JsonForCodecProxySettings();
                        RPCSuiteLog.WriteLogFile("Create Codec Json Files at AutoLogin");
                    }
                }
                // The performance codec file is created for every product, as in the other
                // methods.
                PerformanceCodecJson.Instance.JsonForPerformanceCodecSettings();

                Thread tmp = new Thread(
                () =>
                {
                    PerformanceUpdateuserTypeInfo_new();
                });

                tmp.SetApartmentState(ApartmentState.STA);
                tmp.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception while AutoLogin time - GetUserType " + " [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Refreshes the group list for the stored user when CanAccessGroups allows it, and
        /// rebuilds the group-to-host mapping when called after a connection drop.
        /// </summary>
        public void GetGroupListFromBroker(bool bFromInternetFlucation = false)
        {
            try
            {
                if (CanAccessGroups())
                {
                    var UserName = ini.Read("Username", "DesktopIconClick");
                    // Records when the group request was made, in the user's own section.
                    // DateTime.Now.ToString() uses the current culture's format, so the stored
                    // text depends on regional settings.
                    ini.Write("GroupApiTriggerTime", DateTime.Now.ToString(), UserName);
                    // lstGroupNameID is replaced on every call, including the normal path where no
                    // remapping follows.
                    lstGroupNameID = FetchGroupsWithHostList(UserName, bFromInternetFlucation, null);
                    // Remapping only happens on the connection-drop path and only when both the
                    // group list and CompleteHostList are non-empty; otherwise the fetched list is
                    // kept as it is.
                    if (bFromInternetFlucation && lstGroupNameID.Count > 0 && CompleteHostList.Count>0)
                    {
                        // The cloned collection is rebuilt from the new groups before
                        // QueryGroupsAndMachinces reads it.
                        ClonedObsColGrpHostListData = MapComputersToGroups(lstGroupNameID);
                        
                        QueryGroupsAndMachinces(false, false, true);
                    }                 
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("It's not a ent account");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ GetGroupListFromBroker [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Starts auto-login. It sets the wait cursor, makes sure a viewer exists, restarts the
        /// IP-block logout watcher, then runs StartAutoLoginThread on a new STA thread. The cursor
        /// is not restored here.
        /// </summary>
        public void StartAutoLogin(bool bFromDesktopClick)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // The viewer is created once and reused on later calls.
            if (m_rpcViewer == null)
            {
                m_rpcViewer = new ObriTo.RPC_Components.RPCViewer(this);
            }

            try
            {
                // An existing watcher thread is aborted before a new one starts, so at most one
                // watcher is left running after each call.
                if (LogoutIPBlockEventThread != null && LogoutIPBlockEventThread.IsAlive) LogoutIPBlockEventThread.Abort();
                LogoutIPBlockEventThread = new System.Threading.Thread(this.WaitForIPBlockedLogoutEvent);
                LogoutIPBlockEventThread.SetApartmentState(ApartmentState.STA);
                LogoutIPBlockEventThread.Start();
            }
            catch (Exception ex)
            {
                // A failure to restart the watcher is only logged, and auto-login still goes ahead
                // below.
                RPCSuiteLog.WriteLogFile("LDT - WaitForIPBlockedLogoutEvent [" + ex.ToString() + "]");
            }


            // The ServerCommunicator is created on the calling thread and handed to the background
            // thread through the lambda.
            ServerCommunicator serverComm = new ServerCommunicator();
            Thread tmp = new Thread(
            () =>
            {

                StartAutoLoginThread(serverComm);

            });

            // STA apartment, as with the other worker threads in this class. The method returns as
            // soon as the thread starts, without waiting for login to finish.
            tmp.SetApartmentState(ApartmentState.STA);
            tmp.Start();
        }
    }
}
