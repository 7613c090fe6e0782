/*
 * Handles two context-menu actions on a listed remote computer: restarting it (normally or in safe
 * mode) and removing it from the account. A restart first tries a performance-viewer handoff. If
 * that does not take it, the code checks account status, asks for confirmation and builds a JSON
 * text message. The message goes out one of three ways: stored in RPCConfig.ini with a named
 * global event signalled, sent over the shared host-list socket, or sent over a temporary socket
 * on a worker thread. A removal calls the server first, then stores three JSON messages built by
 * the Get* helpers in the ini, starts worker threads, drops the host from the in-memory lists,
 * signals events and finally resets the tray icon and upgrade-menu state. Both handlers act on the
 * shared ContextMenuClickedItem, the ini settings object and the window's lists.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using ObriTo.Common;
using System;
using GalviRio;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using WebSocketClient;
using Timer = System.Timers.Timer;
using WinForms = System.Windows.Forms;
using Cursors = System.Windows.Input.Cursors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Web;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;


namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region Event Handlers

        /// <summary>
        /// One handler serves four menu items. The sender's Name alone decides between a normal and
        /// a safe-mode restart, so a new menu item needs one of the four names below or it sends no
        /// valid restart type.
        /// </summary>
        private void ContextMenuRemoteReboot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Launch Remote reboot, RemoteRebootsafemode for Performance Viewer
                try
                {
                    // Without a network the handler ends before any prompt, ini write or message,
                    // and the cursor is left as it was.
                    if (!IsNetWorkAvailable())
                        return;
                    #region Restart/Safeboot
                    // _type stays empty when the sender's name matches none of the four names; in
                    // that case the performance-viewer attempt is skipped and only a log line is
                    // written.
                    string _type = string.Empty;
                    if (((MenuItem)sender).Name == "ContextMenuRemoteRebootSafe" ||
                         ((MenuItem)sender).Name == "DownArrowContextMenuRemoteRebootSafe"
                        )
                        _type = "RestartSafeMode";
                    else if (((MenuItem)sender).Name == "ContextMenuRemoteReboot" ||
                          ((MenuItem)sender).Name == "DownArrowContextMenuRemoteReboot"
                        )
                        _type = "Restart";

                    if (!string.IsNullOrEmpty(_type))
                    {
                        // DeepIntegration set to "1" or "2" hands the restart to
                        // RestartPerformanceViewer; because of the short-circuit &&, that method
                        // runs only when the setting matches, and a true result ends the handler
                        // before any confirmation or broadcast.
                        if (((ini.Read("DeepIntegration", "General Settings") == "1") || (ini.Read("DeepIntegration", "General Settings") == "2"))
                            && RestartPerformanceViewer(ContextMenuClickedItem, _type))
                        {
                            RPCSuiteLog.WriteLogFile("Restart/RestartSafeModePerformanceViewer, type: " + _type + " Launched So Return: " + ContextMenuClickedItem.MachineName);
                            return;
                        }
                    }
                    else
                        RPCSuiteLog.WriteLogFile("Restart/RestartSafeModePerformanceViewer, type: " + _type);
                    #endregion
                }
                catch (Exception ex1)
                {
                    // A failure in the performance-viewer attempt is only logged; control falls
                    // through to the ordinary restart path below.
                    RPCSuiteLog.WriteLogFile("Exception @ ContextMenuRemoteReboot - Performance [" + ex1.ToString() + "]");
                }
                #endregion

                #region Restart/Safeboot
                bool bBase64conversionSuccess = false;
                string accountstatus = string.Empty;
                accountstatus = ini.Read("AccountStatus", "General Settings");
                string isfreetrial = string.Empty;
                // The free-trial value is read from a section named after the logged-in username,
                // so each user has their own entry.
                isfreetrial = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Restart proceeds only when AccountStatus is anything other than "S" and the
                // trial value is not "0"; either check failing drops through to the upgrade box at
                // the end of this block.
                if (accountstatus != "S" || string.IsNullOrEmpty(accountstatus))
                {
                    if (isfreetrial != "0")
                    {
                        string machinename = string.Empty;
                        try
                        {
                            // Long names are shortened for the prompt: a 25-character name becomes
                            // its first 19 characters plus "...", 22 characters in all, while
                            // names of 20 or 21 characters are shown whole. An empty name leaves
                            // the prompt with no name.
                            if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
                                if (ContextMenuClickedItem.MachineName.Length > 21)
                                    machinename = ContextMenuClickedItem.MachineName.Substring(0, 19) + "...";
                                else
                                    machinename = ContextMenuClickedItem.MachineName;
                        }
                        catch (Exception ex)
                        {

                        }

                        // Answering No returns at once, so nothing is stored or sent.
                        if (!CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DoYouWishToRestart + machinename + "? " + Environment.NewLine + ObriTo.Properties.strings.String_YourComputerWillGoOfflineBriefly, CommonUtilityFunctions.YesNoQuestion, ObriTo.Properties.strings.String_RestartComputer))
                            return;

                        if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineName))
                        {
                            #region

                            string broadcastMsg = string.Empty;
                            int version = 0;
                            try
                            {
                                if (!string.IsNullOrEmpty(ContextMenuClickedItem.HostVersion))
                                    version = Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
                            }
                            catch (Exception ex)
                            {
                            }

                            // The placeholders are filled with string.Replace rather than
                            // string.Format, so the JSON braces in the template need no doubling;
                            // each value is inserted exactly as it is, without encoding.
                            broadcastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{3}\",\"to_username\":\"{2}\",message_details:{\"type\":\"RemoteReboot\",\"hostdesc\":\"{0}\",\"rtype\":\"{1}\"}}";



                            // The user topic fills to_username and the machine ID fills
                            // to_machine_id, which address the message to that one host.
                            broadcastMsg = broadcastMsg.Replace("{2}", ContextMenuClickedItem.UserTopic);
                            broadcastMsg = broadcastMsg.Replace("{3}", ContextMenuClickedItem.MachineID);
                            // Hosts at 7663 or above get the plain machine name as hostdesc. Older
                            // Windows hosts get it Base64-encoded, and older hosts on any other OS
                            // get it plain.
                            if (version >= 7663)
                            {
                                broadcastMsg = broadcastMsg.Replace("{0}", ContextMenuClickedItem.MachineName);
                            }
                            else
                            {
                                if (ContextMenuClickedItem.MachineOS == Constants.WindowsOS)
                                    broadcastMsg = broadcastMsg.Replace("{0}", Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref bBase64conversionSuccess));
                                else
                                    broadcastMsg = broadcastMsg.Replace("{0}", ContextMenuClickedItem.MachineName);
                            }

                            // rtype becomes "2" for the two safe-mode items and "1" for the two
                            // normal items; these are the values the receiving side gets as the
                            // restart type.
                            if (((MenuItem)sender).Name == "ContextMenuRemoteRebootSafe" ||
                                 ((MenuItem)sender).Name == "DownArrowContextMenuRemoteRebootSafe")
                            {
                                broadcastMsg = broadcastMsg.Replace("{1}", "2");
                            }
                            if (((MenuItem)sender).Name == "ContextMenuRemoteReboot" ||
                                 ((MenuItem)sender).Name == "DownArrowContextMenuRemoteReboot")
                            {
                                broadcastMsg = broadcastMsg.Replace("{1}", "1");
                            }

                            // The full message is logged with the sender name, which shows which
                            // menu item produced which rtype.
                            RPCSuiteLog.WriteLogFile(broadcastMsg + "sender name " + ((MenuItem)sender).Name);

                            // For Windows and Linux hosts the message is first stored in
                            // RPCConfig.ini under "RemoteReboot Broadcast", keyed by username. It
                            // is written before any event is set, so whatever reacts to the event
                            // finds the message already stored.
                            if (ContextMenuClickedItem.MachineOS == Constants.WindowsOS || ContextMenuClickedItem.MachineOS == Constants.LinuxOS)
                            {
                                IniFile CustomSettings = new IniFile("RPCConfig.ini");
                                CustomSettings.Write(ini.Read("Username", "DesktopIconClick"), broadcastMsg, "RemoteReboot Broadcast");

                                // The event route is used only when ServiceType is "2" or "3" and
                                // ServiceStarted is "1"; otherwise the message goes over the
                                // existing host-list socket if there is one.
                                if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                                    ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    try
                                    {
                                        // The "Global\" prefix puts the event in the machine-wide
                                        // namespace so it is shared across sessions. The
                                        // constructor opens the event if it already exists, and a
                                        // manual-reset event stays signalled after Set until
                                        // something resets it.
                                        var eventhandler = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
                                        eventhandler.Set();
                                    }
                                    catch (Exception ex4)
                                    {
                                        RPCSuiteLog.WriteLogFile(" E @ CRR [" + ex4.ToString() + "]");
                                    }
                                }
                                else if (webSockForHostList != null)
                                {
                                    // The success line is written right after SendData returns;
                                    // this path does not check the socket's connection state
                                    // first.
                                    webSockForHostList.SendData(broadcastMsg);
                                    RPCSuiteLog.WriteLogFile("RemoteReboot send  success: msg - " + broadcastMsg);
                                }
                                else
                                {
                                    // With no socket, the restart is dropped and only logged, yet
                                    // the item's tooltip and end-session state below are still
                                    // cleared.
                                    RPCSuiteLog.WriteLogFile("RemoteReboot send Unsuccessful as Socket was null");
                                }
                            }
                            else
                            {
                                // Hosts on other operating systems get a temporary socket opened
                                // on a separate STA thread, so the connect and the pause before
                                // closing do not hold up the UI thread.
                                Thread rebootThread = new Thread(() =>
                                {
                                    TempWebSocketForRestart(broadcastMsg);
                                });
                                rebootThread.SetApartmentState(ApartmentState.STA);
                                rebootThread.Start();
                            }

                            RPCSuiteLog.WriteLogFile("RemoteReboot event set");
                            // These UI resets run after every delivery path, whether or not the
                            // message actually went out.
                            ContextMenuClickedItem.ArrowToolTip = "";
                            ContextMenuClickedItem.ShowEndSession = Visibility.Collapsed;
                            return;
                            #endregion
                        }

                        // Reached only when the clicked item has no machine name; nothing is sent.
                        RPCSuiteLog.WriteLogFile("RemoteReboot event was unsuccessful as machine name couldn't be found");
                        return;
                    }
                }
                // The upgrade box is shown only if no popup is already open (bPopupOpned), so
                // repeated clicks do not stack dialogs.
                Mouse.OverrideCursor = Cursors.Arrow;
                if (!bPopupOpned)
                {

                    UpgradeBox alertdialog = new UpgradeBox(this)
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    // The main window is dimmed while the modal box is shown and restored to full
                    // opacity once ShowDialog returns.
                    Opacity = 0.3;
                    alertdialog.ShowDialog();
                    alertdialog.Opacity = 1;
                    this.Opacity = 1;
                }
                #endregion
            }
            catch (UnauthorizedAccessException permException)
            {
                // Permission failures are only logged, with no prompt or fallback.
                RPCSuiteLog.WriteLogFile("RemoteReboot  UnauthorizedAccessException Exception: " + permException.Message);
            }
            catch (Exception exception)
            {
                // Any other failure offers the user a fallback restart. That restart is sent
                // without the rtype field, so it carries no safe-mode choice.
                RPCSuiteLog.WriteLogFile("RemoteReboot Exception: " + exception.Message);
                try
                {
                    if (CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_DoYouError2, CommonUtilityFunctions.YesNoQuestion, "CalvaBex"))
                    {
                        if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
                        {
                            string restartString = string.Empty;
                            #region
                            try
                            {
                                if (!string.IsNullOrEmpty(ContextMenuClickedItem.HostVersion))
                                    Convert.ToInt32(ContextMenuClickedItem.HostVersion.Replace(".", ""));
                            }
                            catch (Exception ex)
                            {
                            }

                            bool bBase64conversionSuccess = false;
                            if (ContextMenuClickedItem.MachineOS == Constants.WindowsOS)
                            {
                                // string.Format is used here, so literal JSON braces are doubled.
                                // Windows hosts get the machine name Base64-encoded and all others
                                // get it plain.
                                restartString = string.Format("{{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"to_username\":\"{1}\",message_details:{{\"type\":\"RemoteReboot\",\"hostdesc\":\"{2}\"}}}}", ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, Utilities.ConvertToBase64(ContextMenuClickedItem.MachineName, ref bBase64conversionSuccess));
                            }
                            else
                            {
                                restartString = string.Format("{{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{0}\",\"to_username\":\"{1}\",message_details:{{\"type\":\"RemoteReboot\",\"hostdesc\":\"{2}\"}}}}", ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, ContextMenuClickedItem.MachineName);
                            }
                            #endregion
                            // Fallback delivery depends only on OS. Windows hosts always use the
                            // ini-plus-event route, with no service-type check, and every other OS
                            // tries a temporary socket.
                            if (ContextMenuClickedItem.MachineOS == Constants.WindowsOS)
                            {
                                #region
                                // Same RPCConfig.ini section and username key as the main path, so
                                // this message replaces any earlier restart message stored for
                                // this user.
                                IniFile CustomSettings = new IniFile("RPCConfig.ini");
                                CustomSettings.Write(ini.Read("Username", "DesktopIconClick"), restartString, "RemoteReboot Broadcast");

                                try
                                {
                                    var eventhandler = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
                                    eventhandler.Set();
                                }
                                catch (Exception ex4)
                                {
                                    RPCSuiteLog.WriteLogFile(" E @ CRR1 [" + ex4.ToString() + "]");
                                }
                                #endregion
                            }
                            else
                            {
                                #region
                                try
                                {
                                    // The temporary socket is used only when it was created and
                                    // reports connected; otherwise nothing is sent and nothing is
                                    // logged.
                                    RPCWebSocketClient tempWebSock = CommonUtilityFunctions.CreateTempWebSocket("_remotereboot");
                                    if (tempWebSock != null && tempWebSock.isConnected)
                                    {
                                        tempWebSock.SendData(restartString);
                                        // The one-second wait sits between sending and closing,
                                        // and it blocks the UI thread here because this fallback
                                        // runs on the handler's own thread.
                                        System.Threading.Thread.Sleep(1000);
                                        tempWebSock.CloseConnection();
                                        tempWebSock = null;
                                    }
                                }
                                catch (Exception ex5)
                                {
                                    // If the temporary socket throws, the named global event is
                                    // signalled as a last resort, even though nothing was written
                                    // to the ini in this branch.
                                    var eventhandler = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
                                    eventhandler.Set();
                                }
                                #endregion
                            }

                            // Logged and the item's UI reset whichever fallback route ran.
                            RPCSuiteLog.WriteLogFile("Remote reboot event set");
                            ContextMenuClickedItem.ArrowToolTip = "";
                            ContextMenuClickedItem.ShowEndSession = Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception exception2)
                {
                    // A failure anywhere in the fallback shows an error box and logs the full
                    // exception.
                    CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_TessOutError, CommonUtilityFunctions.OkError);
                    RPCSuiteLog.WriteLogFile("error: " + exception2.ToString());
                }
            }
        }

        /// <summary>
        /// Worker-thread body for the main restart on other operating systems. It opens a temporary
        /// socket tagged "_remotereboot" and sends only when the socket reports connected, pausing
        /// 500 ms before closing. If the socket is missing or not connected, nothing happens and
        /// nothing is logged; an exception is logged and the global restart event is signalled
        /// instead.
        /// </summary>
        private static void TempWebSocketForRestart(string broadcastMsg)
        {
            try
            {
                RPCWebSocketClient tempWebSock = CommonUtilityFunctions.CreateTempWebSocket("_remotereboot");
                if (tempWebSock != null && tempWebSock.isConnected)
                {
                    tempWebSock.SendData(broadcastMsg);
                    System.Threading.Thread.Sleep(500);
                    tempWebSock.CloseConnection();
                    tempWebSock = null;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" E @  TWFR [" + ex.ToString() + "]");
                var eventhandler = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoteRebootEvent");
                eventhandler.Set();
            }
        }

        /// <summary>
        /// Removal proceeds in a fixed order: confirmation, then server deletion, then local ini
        /// messages and events, then tray and menu state. The server call comes first so a failed
        /// delete leaves everything local unchanged.
        /// </summary>
        private void ContextMenuRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same early exit as the restart handler: with no network nothing is changed.
                if (!IsNetWorkAvailable())
                    return;

                string accountstatus = string.Empty;
                string isfreetrial = string.Empty;
                accountstatus = ini.Read("AccountStatus", "General Settings");
                isfreetrial = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
                // Same account gate as the restart path, combined into one condition: a status
                // other than "S" and a trial value other than "0". Failing it shows the upgrade
                // box instead.
                if ((accountstatus != "S" || string.IsNullOrEmpty(accountstatus)) && isfreetrial != "0")
                {
                    // The confirmation window receives the machine name to display, and the window
                    // is centered on the screen rather than on its owner.
                    DeleteHostConfirmationWindow subWindow = new DeleteHostConfirmationWindow(ContextMenuClickedItem.MachineName);
                    subWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    subWindow.Owner = this;

                    // Makes the parent window semi transparent //
                    Opacity = 0.3;
                    // show child windowsed modal //
                    bool? dialogResult = subWindow.ShowDialog();
                    // reset the transparency //
                    Opacity = 1.0;

                    // Only an explicit true result from the dialog removes the host; false skips
                    // straight to the tray and menu updates below.
                    if (dialogResult.Value == true)
                    {
                        RPCSuiteLog.WriteLogFile("User selected YES for remove host");
                        // Refresh runs before the wait cursor is set and before the server call,
                        // which blocks this handler until it returns.
                        Refresh(this);
                        Mouse.OverrideCursor = Cursors.Wait;
                        // When the server delete fails, the cursor is restored and the handler
                        // returns, so no ini entries, events or tray changes happen.
                        if (!CallDeleteHostScript())
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            return;
                        }
                        // IsComputerRemoved is set only after the server has confirmed the delete.
                        this.IsComputerRemoved = true;

                        // Without a machine ID the messages, events and list removal are all
                        // skipped, but the tray and menu logic below still runs.
                        if (!string.IsNullOrEmpty(ContextMenuClickedItem.MachineID))
                        {
                            // Both builders return an empty string on failure, and that empty
                            // value is still logged and written to the ini.
                            string strRemoveHostString = GetRemoveHostMessageType(ContextMenuClickedItem);
                            string strBroadcastRemoveHostString = GetBrocastMsgForRemoveMachine(ContextMenuClickedItem);
                            RPCSuiteLog.WriteLogFile("RemoveHostString [" + strRemoveHostString + "]");
                            RPCSuiteLog.WriteLogFile("RemoveHostString [" + strBroadcastRemoveHostString + "]");

                            // The two messages go into the "Remove Host" and "Remove Host
                            // Broadcast" sections, each keyed by the logged-in username, so a
                            // later removal replaces the earlier entry.
                            ini.Write(ini.Read("Username", "DesktopIconClick"), strRemoveHostString, "Remove Host");
                            ini.Write(ini.Read("Username", "DesktopIconClick"), strBroadcastRemoveHostString, "Remove Host Broadcast");

                            // Three STA worker threads are started and never joined. The handler
                            // carries on while they run, and RemoveLastAccessInf reads
                            // ContextMenuClickedItem on its own thread.
                            Thread threadLastAccess = new Thread(RemoveLastAccessInf);
                            threadLastAccess.SetApartmentState(ApartmentState.STA);
                            threadLastAccess.Start();



                            Thread threadDeleteComments = new Thread(DeleteComments);
                            threadDeleteComments.SetApartmentState(ApartmentState.STA);
                            threadDeleteComments.Start();

                            Thread threadSetRemoveEvent = new Thread(SetRemoveHostEvent);
                            threadSetRemoveEvent.SetApartmentState(ApartmentState.STA);
                            threadSetRemoveEvent.Start();

                            try
                            {
                                // A failed email alert is logged and does not stop the removal.
                                SendRemoveEmailAlert(ContextMenuClickedItem.MachineName);
                            }
                            catch (Exception exc)
                            {
                                RPCSuiteLog.WriteLogFile("Exception @ SendRemoveEmail [" + exc.ToString() + "]");
                            }

                            try
                            {
                                // A third message, a MESSAGE_BROADCAST of type MachineRemoved, is
                                // stored under "MachineRemoved Broadcast" before the item leaves
                                // the lists and before the MachineRemovedFromViewer event is set.
                                string strBroadcastRemoveMachineString = GetBrocastAllMsgForRemoveMachine(ContextMenuClickedItem);
                                RPCSuiteLog.WriteLogFile("MachineRemoved Broadcast [" + strBroadcastRemoveMachineString + "]");
                                ini.Write(ini.Read("Username", "DesktopIconClick"), strBroadcastRemoveMachineString, "MachineRemoved Broadcast");


                                if (ContextMenuClickedItem != null)
                                {
                                    RPCSuiteLog.WriteLogFile("Removing " + ContextMenuClickedItem.MachineName + "From list");
                                    // Removal from the lists is matched by machine ID together
                                    // with user topic, not by the item reference.
                                    RemoveFromEntAndClonedList(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic);
                                }

                                try
                                {
                                    // Signalled after the list removal, so anything reacting to
                                    // the event sees the host already gone from the viewer lists.
                                    var eventHandler = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\MachineRemovedFromViewer");
                                    eventHandler.Set();
                                }
                                catch (Exception ex2)
                                {
                                    RPCSuiteLog.WriteLogFile(" E @ CRC [" + ex2.ToString() + "]");
                                }
                                RPCSuiteLog.WriteLogFile("MachineRemoved From Viewer Event Set");
                            }
                            catch (Exception exc)
                            {
                                // A failure in this block skips the list removal or the event, but
                                // the unattended-access check below still runs.
                                RPCSuiteLog.WriteLogFile("Exception @ remove row from list [" + exc.ToString() + "]");
                                Mouse.OverrideCursor = Cursors.Arrow;
                            }


                            // Unattended access is turned off only in the CalvaBex product, only
                            // when the removed machine is this computer (MACID), and only when the
                            // service type is "2" or "3" and the service has started.
                            if ("CalvaBex" == App.ProductName)
                            {
                                RPCSuiteLog.WriteLogFile("Product name : [" + App.ProductName + "]");
                                if (ContextMenuClickedItem.MachineID == MACID &&
                                    (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                                    ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                {
                                    DisableUnAttendedAccess(true, true);
                                }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Product name is Viewer");
                            }
                            // MinimizeTray is cleared to an empty string. With no service running,
                            // the tray logic below then falls through to its last branch and shows
                            // the icon.
                            ini.Write("MinimizeTray", "", "General Settings");
                        }

                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("User selected NO option for remove host");
                    }

                    // Tray and menu state is recomputed whether or not the host was removed. Only
                    // a logged-in Free User whose LAccountType is "1" keeps the upgrade menu, with
                    // the tray untouched; every other case hides the upgrade and separator menus
                    // and applies the tray rules.
                    if (ini.Read("PlanType", "General Settings") == "Free User" && App.LAccountType() == "1")
                    {
                        if (ini.Read("Login", "DesktopIconClick") == "true")
                        {
                            ShowUpgradeMenu();
                        }
                        else
                        {
                            HideUpgradeMenu();
                            HideSeparatorMenu();
                            // A running service (ServiceType "2" or "3" with ServiceStarted "1")
                            // forces the tray icon on: the minimize checkbox is locked checked and
                            // MinimizeTray is set to "0".
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                                    ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                ShowHidechkBox.IsEnabled = false;
                                ShowHidechkBox.IsChecked = true;
                                ini.Write("MinimizeTray", "0", "General Settings");
                                if(notifyIcon != null)
                                {
                                    notifyIcon.ShowNotifyIcon();
                                }
                                else
                                {
                                    // ShowNotifyIcon right after this call relies on
                                    // LaunchNotifyIconForTray having assigned notifyIcon.
                                    LaunchNotifyIconForTray(this);
                                    notifyIcon.ShowNotifyIcon();
                                }
                            }
                            else if (ini.Read("MinimizeTray", "General Settings") == "1")
                            {
                                // Without a running service, MinimizeTray "1" hides the tray icon;
                                // any other value, including the empty string written above, shows
                                // it.
                                notifyIcon.HideNotifyIcon();
                                RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray - CMRC");
                            }
                            else
                            {
                                notifyIcon.ShowNotifyIcon();
                                RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray - CMRC");
                            }
                        }
                    }
                    else
                    {
                        // Same tray rules as the branch above, applied to every plan other than
                        // the logged-in Free User case.
                        HideUpgradeMenu();
                        HideSeparatorMenu();
                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") &&
                                    ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            ShowHidechkBox.IsEnabled = false;
                            ShowHidechkBox.IsChecked = true;
                            ini.Write("MinimizeTray", "0", "General Settings");
                            if (notifyIcon != null)
                            {
                                notifyIcon.ShowNotifyIcon();
                            }
                            else
                            {
                                LaunchNotifyIconForTray(this);
                                notifyIcon.ShowNotifyIcon();
                            }
                        }
                        else if (ini.Read("MinimizeTray", "General Settings") == "1")
                        {
                            notifyIcon.HideNotifyIcon();
                            RPCSuiteLog.WriteLogFile("MinimizeTray value true, so hiding tray - CMRC1");
                        }
                        else
                        {
                            notifyIcon.ShowNotifyIcon();
                            RPCSuiteLog.WriteLogFile("MinimizeTray value false, so showing tray - CMRC1");
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Restricted accounts get the upgrade box instead of the removal dialog,
                        // and only when no popup is already open.
                        if (!bPopupOpned)
                        {
                            UpgradeBox alertdialog = new UpgradeBox(this)

                            {
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            Opacity = 0.3;
                            alertdialog.ShowDialog();
                            alertdialog.Opacity = 1;
                            Opacity = 1;
                        }
                    }
                    catch (Exception exc)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Remove Click showing UpgradeBox [" + exc.ToString() + "]");
                    }
                }
                // The cursor is restored on every normal exit except the two early returns; the
                // failed-delete return restores it itself.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (UnauthorizedAccessException ex1)
            {
                // Both catch blocks restore the arrow cursor, since a failure after the wait
                // cursor was set would otherwise leave it in place.
                RPCSuiteLog.WriteLogFile("REMOVE Exception: [" + ex1.ToString() + "]");
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" Exception @ RemoveHost: [" + ex.ToString() + "]");
                Mouse.OverrideCursor = Cursors.Arrow;
            }

        }

        /// <summary>
        /// Closes the open context menu that belongs to a given host. Entries match on MacId and
        /// UserTopic when App.IsUser is set, and on MacId alone otherwise. The loop does not stop
        /// at a match, so the last matching entry wins; with no match nothing changes.
        /// </summary>
        private void ClosingContextMenuCheck(string MachineID, string UserTopic)
        {
            try
            {
                ContextMenuInfoItem Con = null;

                foreach (KeyValuePair<ContextMenuInfo, ContextMenuInfoItem> pair in ContextDict)
                {
                    if (App.IsUser)
                    {
                        if (pair.Key.MacId == MachineID && pair.Key.UserTopic == UserTopic)
                        {
                            Con = pair.Value;
                        }
                    }
                    else
                    {
                        if (pair.Key.MacId == MachineID)
                        {
                            Con = pair.Value;
                        }
                    }
                }
                if (Con != null)
                {
                    ContextMenu mt = null;
                    mt = Con.contextMenu;
                    // Only a menu that is currently open is closed; a closed or missing menu is
                    // left alone and the method returns.
                    if (mt != null && mt.IsOpen == true)
                    {
                        mt.IsOpen = false;
                    }
                    return;
                }
            }
            catch (Exception exc)
            {
                RPCSuiteLog.WriteLogFile("E @ ClosingContextMenuCheck [" + exc.ToString() + "]");
            }
        }

        /// <summary>
        /// Builds the MESSAGE_TO message of type HostRemoved, addressed to the removed host's
        /// machine ID and user topic. It carries the host's trimmed name Base64-encoded, this
        /// computer's name, and this viewer's description from HostDesc.ini, also Base64-encoded.
        /// Each of those three fields is filled in its own try, so a failure leaves that one field
        /// unset and the rest is still serialized. Any other failure is logged and the empty string
        /// is returned.
        /// </summary>
        private string GetBrocastMsgForRemoveMachine(GroupListDataModel ClickedContextMenu)
        {
            string strjSonString = string.Empty;
            try
            {
                IniFile CustomSettings = new IniFile("RPCSettings.ini");
                string Username = CustomSettings.Read("Username", "DesktopIconClick");
                bool bBase64conversionSuccess = false;

                IniFileForUnicode CustomSettingsForHostDesc = new IniFileForUnicode("HostDesc.ini");
                string viewerhostdesc = "";
                viewerhostdesc = CustomSettingsForHostDesc.ReadUnicodeData("Host Description", "RegSettings").Trim();
                // The access token read here is not placed into the message.
                string tokenFromFile = CustomSettings.Read(Username, "AT");
                RemoveHostBrodcastMsg objRmHostBroadCastMsg = new RemoveHostBrodcastMsg();
                RemoveHostMessageDetails objRmHostMessageDetails = new RemoveHostMessageDetails();

                //*** Initilize the parameters ***

                objRmHostBroadCastMsg.message_type = "MESSAGE_TO";
                objRmHostBroadCastMsg.to_machine_id = ClickedContextMenu.MachineID;
                objRmHostBroadCastMsg.to_username = ClickedContextMenu.UserTopic;

                objRmHostMessageDetails.type = "HostRemoved";
                objRmHostMessageDetails.machine_id = ClickedContextMenu.MachineID;
                // viewer_type is fixed at "1" in all three message builders.
                objRmHostMessageDetails.viewer_type = "1";
                try
                {
                    objRmHostMessageDetails.hostdesc = Utilities.ConvertToBase64(ClickedContextMenu.MachineName.Trim(), ref bBase64conversionSuccess);
                }
                catch (Exception)
                {
                }
                try
                {
                    objRmHostMessageDetails.viewer_name = Environment.MachineName;
                }
                catch (Exception)
                {
                }
                try
                {
                    objRmHostMessageDetails.viewer_hostdesc = Utilities.ConvertToBase64(viewerhostdesc, ref bBase64conversionSuccess);
                }
                catch (Exception)
                {
                }

                objRmHostBroadCastMsg.message_details = objRmHostMessageDetails;

                // Newtonsoft serializes the objects, so unlike the hand-built restart string, the
                // field values here are JSON-escaped.
                strjSonString = JsonConvert.SerializeObject(objRmHostBroadCastMsg);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetBrocastMsgForRemoveMachine : " + ex.ToString());
            }
            return strjSonString;
        }
        /// <summary>
        /// Builds the MESSAGE_BROADCAST message of type MachineRemoved. Its host_details list
        /// always holds exactly one entry, carrying the machine ID, the user topic as proxy_topic,
        /// the group info and this viewer's name and Base64-encoded description. Unlike the
        /// HostRemoved message, it carries no host name. On failure it logs and returns the empty
        /// string.
        /// </summary>
        private string GetBrocastAllMsgForRemoveMachine(GroupListDataModel ClickedContextMenu)
        {
            string strjSonString = string.Empty;
            try
            {
                IniFile CustomSettings = new IniFile("RPCSettings.ini");
                string Username = CustomSettings.Read("Username", "DesktopIconClick");
                string tokenFromFile = CustomSettings.Read(Username, "AT");

                bool bBase64conversionSuccess = false;

                IniFileForUnicode CustomSettingsForHostDesc = new IniFileForUnicode("HostDesc.ini");
                string viewerhostdesc = "";
                viewerhostdesc = CustomSettingsForHostDesc.ReadUnicodeData("Host Description", "RegSettings").Trim();
                RemoveHostBrodcastAllMsg objRmHostAllBroadCastMsg = new RemoveHostBrodcastAllMsg();
                RemoveHostMessageDetailsAll hostMessageDetails = new RemoveHostMessageDetailsAll();
                RemoveHostHostDetailsAll hostHostDetails = new RemoveHostHostDetailsAll();

                //*** Initilize the parameters ***

                objRmHostAllBroadCastMsg.message_type = "MESSAGE_BROADCAST";
                hostHostDetails.machine_id = ClickedContextMenu.MachineID;
                hostHostDetails.proxy_topic = ClickedContextMenu.UserTopic;
                hostHostDetails.group_info = ClickedContextMenu.group_info;
                hostHostDetails.viewer_type = "1";
                try
                {
                    hostHostDetails.viewer_name = Environment.MachineName;
                }
                catch (Exception)
                {
                }
                try
                {
                    hostHostDetails.viewer_hostdesc = Utilities.ConvertToBase64(viewerhostdesc, ref bBase64conversionSuccess);
                }
                catch (Exception)
                {
                }

                // The host details go in a list even for a single host, so the broadcast keeps a
                // list shape in its JSON.
                List<RemoveHostHostDetailsAll> allHosts = new List<RemoveHostHostDetailsAll>();
                allHosts.Add(hostHostDetails);
                hostMessageDetails.host_details = allHosts;
                hostMessageDetails.type = "MachineRemoved";
                objRmHostAllBroadCastMsg.message_details = hostMessageDetails;

                strjSonString = JsonConvert.SerializeObject(objRmHostAllBroadCastMsg);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetBrocastMsgForRemoveMachine : " + ex.ToString());
            }
            return strjSonString;
        }

        /// <summary>
        /// Builds the REMOVE_HOST message. Its payload sits under "details" rather than
        /// "message_details", and it names the host owner through machine_owner, filled from the
        /// user topic. On failure it logs and returns the empty string.
        /// </summary>
        private string GetRemoveHostMessageType(GroupListDataModel ClickedContextMenu) // GetRemoveHostMessageType
        {
            string strjSonString = string.Empty;
            try
            {
                IniFile CustomSettings = new IniFile("RPCSettings.ini");
                string Username = CustomSettings.Read("Username", "DesktopIconClick");
                string tokenFromFile = CustomSettings.Read(Username, "AT");

                bool bBase64conversionSuccess = false;

                IniFileForUnicode CustomSettingsForHostDesc = new IniFileForUnicode("HostDesc.ini");
                string viewerhostdesc = "";
                viewerhostdesc = CustomSettingsForHostDesc.ReadUnicodeData("Host Description", "RegSettings").Trim();
                RemoveHostMsgType objRmHostMsgType = new RemoveHostMsgType();
                RemoveHostMsgTypeDetails removehostMessageDetails = new RemoveHostMsgTypeDetails();
                //*** Initilize the parameters ***
                objRmHostMsgType.message_type = "REMOVE_HOST";
                removehostMessageDetails.machine_id = ClickedContextMenu.MachineID;
                removehostMessageDetails.machine_owner = ClickedContextMenu.UserTopic;
                removehostMessageDetails.viewer_type = "1";
                try
                {
                    removehostMessageDetails.viewer_name = Environment.MachineName;
                }
                catch (Exception)
                {
                }
                try
                {
                    removehostMessageDetails.viewer_hostdesc = Utilities.ConvertToBase64(viewerhostdesc, ref bBase64conversionSuccess);
                }
                catch (Exception)
                {
                }
                objRmHostMsgType.details = removehostMessageDetails;
                strjSonString = JsonConvert.SerializeObject(objRmHostMsgType);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GRHM [" + ex.ToString() + "]");
            }
            return strjSonString;
        }

        /// <summary>
        /// To remove the context menu to further server calls
        /// </summary>
        private void ClosingContextMenuCheckWithGroupInfo()
        {
            // Con ends up as the value of the final pair enumerated; an empty ContextDict leaves
            // it null and nothing happens.
            try
            {
                ContextMenuInfoItem Con = null;
                string GroupInfo = "";
                string MacId = "";
                string usertopic = "";
                foreach (KeyValuePair<ContextMenuInfo, ContextMenuInfoItem> pair in ContextDict)
                {
                    Con = pair.Value;
                }
                if (Con != null)
                {
                    GroupInfo = Con.GroupInfo;
                    if (Con.contextmenuinfo != null)
                    {
                        MacId = Con.contextmenuinfo.MacId;
                        usertopic = Con.contextmenuinfo.UserTopic;
                        bool ItemExits = false;
                        // Groups are matched by comparing Groupinfonumber as a string with the
                        // stored GroupInfo, so "3" matches group number 3.
                        Ent_ObsColGrpHostListData.Where(x => (x.Groupinfonumber.ToString() == GroupInfo))
                                    .ToList()
                                    .ForEach(y =>
                                    {
                                        if (App.IsUser)
                                        {
                                            if (y.Children.Where(a => (a.MachineID == MacId && a.UserTopic == usertopic)).Count() > 0)
                                            {
                                                ItemExits = true;
                                                // This return exits only the current ForEach lambda,
                                                // not the method. Later groups are still scanned,
                                                // and ItemExits stays true once set.
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            if (y.Children.Where(a => (a.MachineID == MacId)).Count() > 0)
                                            {
                                                ItemExits = true;
                                                return;
                                            }
                                        }
                                    });

                        // The menu is closed only when the host is no longer a child of any
                        // matching group, that is, when the item it was opened for has disappeared
                        // from the list.
                        if (!ItemExits)
                        {
                            ContextMenu mt = null;
                            mt = Con.contextMenu;
                            if (mt != null && mt.IsOpen == true)
                            {
                                mt.IsOpen = false;
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                RPCSuiteLog.WriteLogFile("E @ ClosingContextMenuCheckWithGroupInfo [" + exc.ToString() + "]");
            }
        }

        /// <summary>
        /// Asks the server to delete the host using MACID, the viewer credentials and the machine
        /// name. On success it drops the host from the online or offline list (never this computer
        /// itself), kills any viewer process recorded for it and removes it from the
        /// connection-attempt table. It returns true as soon as the server reports success, so a
        /// later exception is logged but the result stays true.
        /// </summary>
        private bool CallDeleteHostScript()
        {
            bool success = false;
            try
            {
                ServerCommunicator serverCommunicator = new ServerCommunicator();
                if (serverCommunicator != null)
                {
                    string responseText = "";
                    bool bresult = serverCommunicator.DeleteHostInfoJsp(MACID, m_viewerUsername, m_viewerPassword, ContextMenuClickedItem.MachineName, ref responseText);

                    if (bresult)
                    {
                        success = true;
                        // Only hosts other than this computer (SelfComputer collapsed) are
                        // removed, and only from the list matching their current status; any other
                        // status leaves both lists untouched.
                        if (ContextMenuClickedItem.SelfComputer == Visibility.Collapsed)
                        {
                            if (ContextMenuClickedItem.MachineStatus == Constants.MachineStatus.ONLINE)
                                OnlineList.Remove(ContextMenuClickedItem);
                            else if (ContextMenuClickedItem.MachineStatus == Constants.MachineStatus.OFFLINE)
                                OfflineList.Remove(ContextMenuClickedItem);
                        }
                        int nProcessId = 0;
                        // TryGetValue leaves nProcessId at 0 when no process is recorded, and 0 is
                        // treated as none.
                        ViewerProcessIdForHostsDictionary.TryGetValue(ContextMenuClickedItem.MachineName, out nProcessId);

                        if (nProcessId != 0)
                        {
                            try
                            {
                                ViewerProcessIdForHostsDictionary.Remove(ContextMenuClickedItem.MachineName);
                                KillProcessByID(nProcessId, false);
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        // When the last pending connection entry is removed,
                        // updatingConnectionStatus is cleared.
                        if (OnlineHoststryingConnection.ContainsKey(ContextMenuClickedItem.MachineName))
                            OnlineHoststryingConnection.Remove(ContextMenuClickedItem.MachineName);

                        if (OnlineHoststryingConnection.Count == 0)
                            updatingConnectionStatus = false;
                    }
                    else
                    {
                        // The error box is marshalled to the UI thread through the dispatcher, and
                        // the null-conditional skips it when there is no current Application.
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            CommonUtilityFunctions.ShowMsgBox(this, ObriTo.Properties.strings.String_UnableToError, CommonUtilityFunctions.OkError);
                        }));
                    }
                    // The server's response text is logged on both success and failure.
                    RPCSuiteLog.WriteLogFile("REMOVE result: " + responseText);
                }
            }
            catch (Exception exc)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CallDeleteHostScript [" + exc.ToString() + "]");
            }
            return success;
        }

        /// <summary>
        /// Signals the machine-wide RPCRemoveHost event from its worker thread; a failure is logged
        /// and nothing else happens.
        /// </summary>
        private static void SetRemoveHostEvent()
        {
            try
            {
                var eventHandler = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoveHost");
                eventHandler.Set();
                RPCSuiteLog.WriteLogFile("Remove Host event set");
            }
            catch (Exception exc)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SetRemoveHostEvent [" + exc.ToString() + "]");
            }
        }

        private void DeleteComments()
        {
            try
            {
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("exception in computer comments remove: " + ex1.ToString());
            }
        }
        /// <summary>
        /// Runs on a worker thread and posts the username and the clicked host's machine ID as form
        /// parameters through ExecuteURL. Both values are URL-encoded, so a username like "a
        /// b&amp;c" is sent as "a+b%26c" and cannot break the parameter string. The response
        /// payload is logged on success and on failure.
        /// </summary>
        private void RemoveLastAccessInf()
        {
            try
            {
                string u = "https://service.example/api/removeLastAccessInfo";
                string payload = string.Empty;
                string parameters = "username=" + HttpUtility.UrlEncode(ini.Read("Username", "DesktopIconClick"))
                    + "&machine_id=" + HttpUtility.UrlEncode(ContextMenuClickedItem.MachineID);
                if (ExecuteURL(u, ref payload, parameters))
                {
                    RPCSuiteLog.WriteLogFile("web update for remove host success: " + payload);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("web update for remove host failed: " + payload);
                }
            }
            catch (Exception exc)
            {
                RPCSuiteLog.WriteLogFile("exception updating web with remove host: " + exc.ToString());
            }
        }
        #endregion Methods
    }
}
