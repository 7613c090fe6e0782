/*
 * Turns status messages about remote hosts into window actions, cross-process signals and
 * host-list updates. UpdateOnlineList is the central path: it closes an auto-login popup on status
 * 1007, sets a named global wait handle chosen by the status ID and the host's MachineID, and
 * starts one thread per matching online host to run UpdateHostPipeDetails. When the message reads
 * as a connection in progress, it also restyles the host's row in the recently accessed group.
 * WinAutoLoginDic is shared between the launch and close paths, keyed by the host description. The
 * other handlers open PartnerUpgrade windows on the UI thread.
 */
using Newtonsoft.Json;
using ObriTo.Common;

using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shows an auto-login popup for a host and records it in WinAutoLoginDic so that status
        /// 1007 in UpdateOnlineList can find and close it. Dispatcher.Invoke runs synchronously on
        /// the UI thread, and an exception thrown inside it comes back to this caller's catch.
        /// </summary>
        private void LaunchWinAutoLoginPopup(string HostDesc, string strProfileName, string PID)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    WinAutoLoginPopup wpopup = new WinAutoLoginPopup(HostDesc, strProfileName, PID);
                    // Keeps at most one entry per host. For a repeated host description, only the
                    // dictionary entry is swapped for the new popup; this method does nothing to
                    // the earlier window.
                    if (!WinAutoLoginDic.ContainsKey(HostDesc))
                    {
                        WinAutoLoginDic.Add(HostDesc, wpopup);
                    }
                    else
                    {
                        WinAutoLoginDic.Remove(HostDesc);
                        WinAutoLoginDic.Add(HostDesc, wpopup);
                    }
                    wpopup.Show();
                    RPCSuiteLog.WriteLogFile("Launched winAuto popup for [" + HostDesc + "]");
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("WinAutoLogin :Exception while Launching LaunchWinAutoLoginPopup [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Opens an upgrade window in mode "1" for HostDescForUpdate when the RemotePartnerUpgrade
        /// field is null.
        /// </summary>
        private void launchForUpdate(object sender, EventArgs args)
        {
            try
            {
                if (RemotePartnerUpgrade == null)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        RemotePartnerUpgrade = new PartnerUpgrade("1", HostDescForUpdate);
                        RemotePartnerUpgrade.Show();
                    }));
                    // This runs after the synchronous Invoke has returned, so the field is null
                    // again as soon as the window has been shown, and the null check above passes
                    // on the next call.
                    RemotePartnerUpgrade = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception launching for update: " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens an upgrade window in mode "2" for HostDescForOLDUpdate, with no check for an
        /// existing window.
        /// </summary>
        private void launchForUpdateStatus(object sender, EventArgs args)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    // The local variable shadows the RemotePartnerUpgrade field, so this path
                    // leaves the field unchanged.
                    PartnerUpgrade RemotePartnerUpgrade = new PartnerUpgrade("2", HostDescForOLDUpdate);
                    RemotePartnerUpgrade.Show();
                }));
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception updating status: " + ex.ToString());
            }
        }

        private void UpdateOnlineList(string statusID, string hostDescTemp, string msg, string color)
        {
            try
            {
                string hostDesc = hostDescTemp;
                ini.Read("List", "General Settings");

                GroupListDataModel grpRecentlyAccessed = null;
                GroupListDataModel _host = null;

                // Lookup failures are swallowed, which leaves _host null. All later row updates
                // depend on _host being non-null, so they are then skipped.
                try
                {
                    // Grab the data for the recently accessed group
                    grpRecentlyAccessed = Ent_ObsColGrpHostListData.Where(x => x.group_name == ObriTo.Properties.strings.RECENTLY_ACCESSED).FirstOrDefault();
                    if (grpRecentlyAccessed != null)
                    {
                        // Matches on the untrimmed hostDesc, while the CompleteHostList lookups
                        // below compare against hostDesc.Trim().
                        _host = grpRecentlyAccessed != null ? grpRecentlyAccessed.Children.ToList().Where(x => x.MachineName == hostDesc).FirstOrDefault() : null;
                    }
                }
                catch (Exception)
                { }

                // Status 1007 closes the host's auto-login popup here and also falls through to
                // the "Connecting" event in the switch below.
                if (statusID == "1007")
                {
                    try
                    {
                        WinAutoLoginPopup popup = null;
                        WinAutoLoginDic.TryGetValue(hostDesc, out popup);
                        if (popup != null)
                        {
                            // The close and the dictionary removal run on the UI thread. If
                            // Application.Current is null, neither runs and nothing is logged.
                            Application.Current?.Dispatcher?.Invoke(new Action(() =>
                            {
                                try
                                {
                                    popup.Close();
                                    if (WinAutoLoginDic.ContainsKey(hostDesc))
                                    {
                                        WinAutoLoginDic.Remove(hostDesc);
                                    }
                                }
                                catch (Exception)
                                { }

                                RPCSuiteLog.WriteLogFile("received 1007 - WinAutoLogin Window Closed");

                            }));
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Did not find WinAutoLogin Window");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception while closing WinAutoLoginPopup [" + ex.ToString() + "]");
                    }
                }

                // Only hosts with a nonzero MachineStatus count. The first match's MachineID is
                // the suffix for the global event names of the switch below.
                var templstHost = this.CompleteHostList.Where(a => a.MachineName == hostDesc.Trim() && a.MachineStatus != 0).ToList();
                string machineID = string.Empty;

                // Set global event if status is 1001, 1002, 1004, 1007, 1032 and 1033
                if (templstHost.Count > 0)
                {
                    machineID = templstHost[0].MachineID;
                    switch (statusID)
                    {
                        // Each status maps to one event name prefix followed by the MachineID, for
                        // example "1002" with MachineID "42" sets "Global\Authenticated42". Any
                        // other status sets no event, and a null handle from GetGlobalEventHandle
                        // is ignored.
                        case "1001":
                        case "1007":
                            EventWaitHandle waiting = GlobalEvents.GetInstance.GetGlobalEventHandle(("Global\\Connecting" + machineID));
                            if (waiting != null)
                            {
                                waiting.Set();
                            }
                            break;

                        case "1002":
                            EventWaitHandle waiting1002 = GlobalEvents.GetInstance.GetGlobalEventHandle(("Global\\Authenticated" + machineID));
                            if (waiting1002 != null)
                            {
                                waiting1002.Set();
                            }
                            break;

                        case "1004":
                            EventWaitHandle waiting1004 = GlobalEvents.GetInstance.GetGlobalEventHandle(("Global\\Authenticating" + machineID));
                            if (waiting1004 != null)
                            {
                                waiting1004.Set();
                            }
                            break;
                        //1032 Permission Declined
                        case "1032":
                            EventWaitHandle offlineEvent1032 = GlobalEvents.GetInstance.GetGlobalEventHandle(("Global\\WaitingfortheDecline" + machineID));
                            if (offlineEvent1032 != null)
                            {
                                offlineEvent1032.Set();
                            }
                            break;
                        //1033 Permission Timeout
                        case "1033":
                            EventWaitHandle offlineEvent1033 = GlobalEvents.GetInstance.GetGlobalEventHandle(("Global\\WaitingforthePermission" + machineID));
                            if (offlineEvent1033 != null)
                            {
                                offlineEvent1033.Set();
                            }
                            break;
                    }
                }
                else
                {
                    try
                    {
                        // this event will be set in case of shortcut connections. m/c will not be in the list in this case.
                        // The machine ID then comes from the host's entry whatever its status.
                        machineID = this.CompleteHostList.Where(a => a.MachineName == hostDesc.Trim()).Select(a => a.MachineID).FirstOrDefault() ?? string.Empty;
                        // If the host is absent from CompleteHostList, machineID is empty and the
                        // event name is the bare prefix.
                        GlobalEvents.GetInstance.SetGlobalEvent("Global\\OfflineShortcut" + machineID.Trim());
                        RPCSuiteLog.WriteLogFile("Setting offline event to shortcut [" + machineID + "]");
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ while setting offlineshortcut event [" + ex.ToString() + "]");
                    }
                }

                // The online-count check only writes a log line and does not stop processing.
                if (!string.IsNullOrEmpty(hostDesc))
                {
                    if (this.CompleteHostList.Where(a => a.MachineStatus == 1 || a.MachineStatus == 2).ToList().Count == 0)
                    {
                        RPCSuiteLog.WriteLogFile("*** ONLINE List IS ZERO : " + hostDesc);
                    }

                    // The flag is true after this statement only if at least one online entry
                    // matched hostDesc, because each match sets it before starting its thread.
                    updatingConnectionStatus = false;
                    this.CompleteHostList.Where(a => a.MachineName == hostDesc.Trim() && a.MachineStatus != 0).ToList().ForEach(bk =>
                    {
                        try
                        {
                            updatingConnectionStatus = true;
                            // Each matching entry gets its own thread, so this method returns
                            // without waiting for UpdateHostPipeDetails. The threads run in no
                            // fixed order, and their exceptions are discarded.
                            Thread thread = new Thread(delegate ()
                            {
                                try
                                {
                                    UpdateHostPipeDetails(bk, statusID, hostDesc, msg, color);
                                }
                                catch (Exception)
                                { }
                            });
                            thread.Start();
                        }
                        catch (Exception)
                        { }
                    });

                    // _host comes from the recently accessed group and is handled apart from the
                    // CompleteHostList matches, so UpdateHostPipeDetails can run twice for one
                    // host name.
                    if (_host != null)
                    {
                        try
                        {
                            if (_host.MachineStatus != 0)
                            {
                                Thread thread = new Thread(delegate ()
                                {
                                    try
                                    {
                                        UpdateHostPipeDetails(_host, statusID, hostDesc, msg, color);
                                    }
                                    catch (Exception)
                                    { }
                                });
                                thread.Start();
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("HostDesc is Null or Empty: " + hostDesc);
                }

                // Because && binds tighter than ||, each clause carries its own null-or-empty
                // guard. Three of the checks are case-insensitive, but "Retrying" must match in
                // that exact case.
                if (!string.IsNullOrEmpty(msg) && msg.ToLower().Contains("connecting") ||
                    !string.IsNullOrEmpty(msg) && msg.ToLower().Contains("retrying connection") ||
                    !string.IsNullOrEmpty(msg) && msg.Contains("Retrying") ||
                    !string.IsNullOrEmpty(msg) && msg.ToLower().Contains("authenticating"))
                {
                    // The row properties are bound to the UI, so they are set on the UI thread.
                    // Invoke blocks this method until the update finishes.
                    System.Windows.Application.Current?.Dispatcher?.Invoke(new Action(() =>
                    {
                        // The row is only restyled while its host is online, meaning its
                        // MachineStatus is nonzero.
                        if (_host != null)
                        {
                            if (_host.MachineStatus != 0)
                            {
                                // Puts the row into its connecting state: a close icon replaces
                                // the context-menu arrow, any error key is hidden, and the status
                                // text shows the in-progress string in blue.
                                _host.ArrowIcon = "/Resources/hostlist_closeicon.png";
                                _host.ShowArrowIcon = Visibility.Visible;
                                _host.ContextMenuArrowButton = Visibility.Collapsed;
                                _host.CloseViewerButtonEnable = true;
                                _host.GridBgColour = "#F0F6FA";
                                _host.GridHeight = 36;
                                _host.ConnectMachineNameMargiin = new Thickness(-10, -2, 0, 7);
                                _host.ErrorHostKey = string.Empty;
                                _host.MachineNameMargin = new Thickness(64, -20, 0, 0);
                                _host.ConnectionStatusColor = Blue;
                                _host.ShowConnectionStatus = Visibility.Visible;
                                _host.ConnectionStatus = ObriTo.Properties.strings.String_ConnectingInProgress;
                                _host.ShowTextBox = Visibility.Collapsed;
                                HideHostGridItems(_host);
                                _host.ShowErrorHostKey = Visibility.Collapsed;
                                // For MachineOS 6, the file-transfer button is hidden on hosts
                                // older than 460 in dot-stripped version form.
                                if (_host.MachineOS == 6)
                                {
                                    int iversion = 0;
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(_host.HostVersion))
                                        {
                                            // Removing the dots turns "4.5.2" into 452, which is
                                            // below 460 and hides the button, while "4.6.0"
                                            // becomes 460 and keeps it. A version that fails to
                                            // parse stays at 0, which also hides the button.
                                            iversion = Convert.ToInt32(_host.HostVersion.Replace(".", ""));
                                        }
                                    }
                                    catch (Exception)
                                    { }
                                    // An empty HostVersion also leaves iversion at 0 and therefore
                                    // hides the button.
                                    if (iversion < 460)
                                    {
                                        _host.ShowFTButton = Visibility.Hidden;
                                    }
                                }
                                // Starts the progress animation last, after all other row
                                // properties are set.
                                _host.ShowAnimation = Visibility.Visible;

                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("_host went offline");
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("_host is null");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handlers let through, including exceptions from the
                // synchronous dispatcher call above, so that a status message never escapes this
                // method.
                RPCSuiteLog.WriteLogFile("E @ UpdateOnlineList: " + ex.ToString());
            }
        }
    }
}
