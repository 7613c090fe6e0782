/*
 * Ends, cancels and wakes remote hosts from the main window's host grid, and decides when that
 * grid's tooltips should show. Click handlers first check network state, and some also check the
 * account level. They take the clicked host from the control's DataContext and then route the
 * work. A standard viewer session ends by stopping the local viewer process whose decrypted
 * command-line machine ID matches the host, then sending an end-session message through the
 * service or a direct broadcast. Performance sessions use the performance pipe or command channel
 * instead. Exceptions are caught and mostly logged rather than rethrown.
 */
using System;
using ObriTo;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO.Compression;
using System.Management;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Linq;
using Microsoft.Web.WebView2.Core;
using GalviRio.CommonClasses;

namespace GalviRio
{
    /// <summary>
    /// Interaction logic for RemotePCMainUI.xaml
    /// </summary>
    public partial class RemotePCMainUI : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Ends every connected viewer session in two separate passes. Standard viewers are sent to
        /// the service as one ID string. When deep integration is on, performance viewers are sent
        /// as a pipe message and then cleared from the local list.
        /// </summary>
        public void CloseAllConnectedSessionHosts()
        {
            try
            {
                // Only non-performance viewers are collected here, because performance viewers are
                // handled further down over their own pipe.
                List<string> connectedHostsIDs = GetAllConnctedViewersInfo().Where(x => !IsPerformanceConnectedViewer(x.viewerMachineID)).Select(y => y.viewerMachineID).ToList();
                string IDs = "";

                foreach (string id in connectedHostsIDs)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Each non-empty ID is prefixed with the separator, so the joined string
                        // starts with a pipe. For example, IDs A and B give "|A|B".
                        IDs += "|" + id;
                    }
                    else
                    {
                        IDs = id;
                    }
                }

                // This notification has its own try block, so a failure here is logged and the
                // performance pass below still runs.
                try
                {
                    // An empty string means no standard viewer was collected, and in that case the
                    // service is not notified at all.
                    if (!string.IsNullOrEmpty(IDs))
                    {
                        Log.WriteLogFile("Disconnecting All : " + IDs);
                        EventsToService.GetInstance.NotifyCloseConnectedViewerSessionToService(IDs);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(" E @ RPCCloseConnection event @ CloseAllConnectedSessionHosts [" + ex.ToString() + "]");
                }

                if (IsPerformanceHostDeepIntegration)
                {
                    // The connected-viewer list is read a second time here, this time keeping only
                    // the performance viewers.
                    List<string> connectedPerfHostsIDs = GetAllConnctedViewersInfo().Where(x => IsPerformanceConnectedViewer(x.viewerMachineID)).Select(y => y.viewerMachineID).ToList();

                    if (connectedPerfHostsIDs != null && connectedPerfHostsIDs.Count > 0)
                    {
                        Log.WriteLogFile("Performance Host Disconnecting All");
                        string endperfrommachineids = "";
                        // The numeric value of the cancel enum member is used twice: as the text
                        // prefix of the message and as the pipe message code argument.
                        int pipeMessage = Convert.ToInt32(PipeMessageFromViewerToRemotePc.CancelPerformanceHostSession);
                        foreach (string macid in connectedPerfHostsIDs)
                        {
                            endperfrommachineids += "|" + macid;
                        }
                        // The message is the numeric code followed by "|id" for each viewer. For
                        // viewers A and B it has the form "<code>|A|B".
                        String endPerfhostString = pipeMessage.ToString() + endperfrommachineids;

                        RPCPipeWithPerformanceServiceForDetails.WriteAccesspipe(endPerfhostString, pipeMessage);
                        // The local performance-viewer list is cleared right after the pipe write,
                        // without waiting for any reply.
                        ClearFromPerformanceConnectedViewers();
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CloseAllConnectedSessionHosts : " + ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether this machine is currently in a session. Without deep integration, only
        /// the "InSession" flag in the "General Settings" INI section counts. With deep
        /// integration, any connected performance viewer also makes the result true.
        /// </summary>
        public bool IsSelfMachineInSession()
        {
            bool SelfMachineinSession = false;

            if (IsPerformanceHostDeepIntegration)
            {
                // The INI flag counts only when it is exactly "1". Any other value, including an
                // empty one, falls through to the viewer check.
                if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings") == "1")
                {
                    SelfMachineinSession = true;
                }
                else
                {
                    var m_connectedViewer = GetAllConnctedViewersInfo();

                    // A null viewer list is treated the same as an empty one, so the result stays
                    // false.
                    if (m_connectedViewer != null && m_connectedViewer.Any(x => IsPerformanceConnectedViewer(x.viewerMachineID)))
                    {
                        SelfMachineinSession = true;
                    }
                }

            }
            else if (ConfigurationIniFile.GetInstance.Read("InSession", "General Settings") == "1")
            {
                return true;
            }

            return SelfMachineinSession;
        }

        /// <summary>
        /// Ends a session from the grid's End Session button. The steps are: check the network,
        /// select the host, reject clicks that come too soon after Connect, ask for confirmation,
        /// stop the local viewer, then tell the host. The button loses focus afterwards even when
        /// the session is not ended.
        /// </summary>
        void EndSessionbutton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the network error window reports a problem, the handler stops here, so
                // nothing is selected and the button keeps its focus.
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                RemoteHostModel endSessionHostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (endSessionHostItem != null && endSessionHostItem != null)
                {
                    // The host is selected in the grid and tree first, so that later UI steps act
                    // on the item that was clicked.
                    GridSelectTreeViewHostItem(endSessionHostItem, true);
                    if (ValidateHostEndSession())
                    {
                        Log.WriteLogFile("Initiate Endsession : " + endSessionHostItem.HostName);
                        if (CommonMethods.GetInstance.ShowMessageBoxDialogWindow(endSessionHostItem.HostName, Properties.strings.String_RemoteSessionIsActiveMessage, RPCMessageBoxOperation.EndsessionConfirmationPopup) == true)
                        {
                            // Viewer details are removed before the process is killed.
                            // ProcessCoreViewerConnectionClosed runs only when a matching viewer
                            // process was actually killed.
                            RemoveCoreViewerDetails(endSessionHostItem.MachineID);
                            if (KillCoreViewerIfRunning(endSessionHostItem.MachineID)) { ProcessCoreViewerConnectionClosed(endSessionHostItem.HostName); }

                            // The end-session message is sent whether or not a local viewer
                            // process was found.
                            SendEndSessionForHost(endSessionHostItem);
                        }
                    }
                }

                System.Windows.Controls.Button currentButton = sender as System.Windows.Controls.Button;
                if (currentButton != null)
                {
                    ClearFocusFromElement(currentButton);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ OldEndSessionbutton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Blocks End Session right after a Connect click. It reads the last user from the
        /// "DesktopIconClick" section, then that user's "ConnectButtonClickTime" value, and
        /// subtracts it from a number built by joining the current year, month, day, hour, minute
        /// and second. A result of 1 or 2 blocks the click. Zero, negative, larger or unreadable
        /// values allow it, and so does any exception.
        /// </summary>
        bool ValidateHostEndSession()
        {
            try
            {
                String LastLogedUser = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                String ConnectionTimestampValue = ConfigurationIniFile.GetInstance.Read("ConnectButtonClickTime", LastLogedUser);
                if (!String.IsNullOrEmpty(ConnectionTimestampValue))
                {
                    long ConnectionTimestampSeconds = Convert.ToInt64(ConnectionTimestampValue);
                    long TimeDiff = Convert.ToInt64(DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString()) - ConnectionTimestampSeconds;
                    Log.WriteLogFile("^^^^^^^ timeDiff Connect Click [" + TimeDiff.ToString() + "]");
                    if (TimeDiff < 3 && TimeDiff > 0)
                    {
                        Log.WriteLogFile("EndSession Click Connect Button Click, blocking endsession");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ValidateHostEndSession : " + ex.ToString());
            }
            return true;
        }

        /// <summary>
        /// Close button on a grid row. It selects the row's host and hands it to CancelHostSession.
        /// Unlike the End Session button, there is no network check, no time check and no
        /// confirmation.
        /// </summary>
        void GridHostCloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("GridHostCloseButton_Click");
                RemoteHostModel endSessionHostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;

                if (endSessionHostItem != null && endSessionHostItem != null)
                {
                    Log.WriteLogFile("hostname [" + endSessionHostItem.HostName + "]");
                    GridSelectTreeViewHostItem(endSessionHostItem, true);

                    CancelHostSession(endSessionHostItem);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("CoreViewer Pipe Message : E @ GridHostCloseButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Cancels a host session in one of two ways, chosen by the active-connection entry for the
        /// host's machine ID. A performance connection is sent a cancel command and a viewer-closed
        /// message is fed to the local handler. Any other case, including no entry, goes down the
        /// standard viewer path. In both cases a close event is then signalled to the desktop
        /// shortcut.
        /// </summary>
        public void CancelHostSession(RemoteHostModel hostitem)
        {
            try
            {
                ActiveConnectionDetails activeConnectionDetails = GetDeatilsFromActiveConnectionListWithMachineID(hostitem.MachineID);
                if (activeConnectionDetails != null && activeConnectionDetails.IsPerformanceConnection)
                {
                    RemoveDisplayMsgDicForHost(hostitem);
                    SendProtocolToPerformanceViewer(hostitem, RemotePCPerformanceCommand.CancelConnection, "");
                    // The message is built as the numeric enum value, a pipe and the machine ID.
                    // It is passed straight to the performance-viewer message handler, so the same
                    // close handling runs as if the viewer had reported it.
                    string viewerclosed = ((int)CoreViewerPipeMsg.CoreViewerClosed).ToString() + "|" + hostitem.MachineID;
                    OnPipeMessageReceivedFromPerfViewer(viewerclosed);
                }
                else
                {
                    RemoveCoreViewerDetails(hostitem.MachineID);
                    // The viewer-key popup is closed through a named event that carries the host
                    // name, not the machine ID.
                    TriggerCloseViewerKeyPopupEvent(hostitem.HostName);
                    KillCoreViewerIfRunning(hostitem.MachineID);
                    SendEndSessionForHost(hostitem);
                    RemoveDisplayMsgDicForHost(hostitem);
                    string hostname = UnicodeConversionUtility.GetInstance.ConvertToBase64(hostitem.HostName);
                    // This message differs from the performance branch: it uses the enum member's
                    // name rather than its number, and the Base64-encoded host name rather than
                    // the machine ID, followed by fixed disconnect text.
                    string message = CoreViewerPipeMsg.CoreViewerClosed.ToString() + "|" + hostname + "|" + "Connection Disconnected";
                    GalviRio.Launch.CoreViewerPipeMessageQue.GetInstance.EnqueMessage(message);
                    Log.WriteLogFile("Cancel host session : 1018 enqued");
                }

                try
                {
                    // Signals the shortcut close event with the machine ID. If signalling throws,
                    // every process with the desktop-shortcut exe name is killed instead, for all
                    // hosts.
                    GalviRio.CommonClasses.ShortcutFeatureMethods.GetInstance.SetEvent(PredefinedGlobalEvents.GetInstance.EVENT_CLOSE_TO_SHORTCUT, hostitem.MachineID);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile(" E @ CHS [" + ex.ToString() + "]");
                    Process[] processes = Process.GetProcessesByName(SetupProductTypeMapping.GetInstance.GetExeName(ExeNameEnum.DesktopShortcut));
                    foreach (Process process in processes)
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CancelHostSession : " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens or creates a named manual-reset event for the given machine name and sets it. A
        /// named event is visible system-wide, so another process waiting on the same name is
        /// released.
        /// </summary>
        void TriggerCloseViewerKeyPopupEvent(String machineName)
        {
            try
            {
                string EventName = PredefinedGlobalEvents.GetInstance.GET_EVENT_CANCEL_TO_VIEWERHOSTKEYPOPUP(machineName);
                EventWaitHandle CMD_SET = new EventWaitHandle(false, EventResetMode.ManualReset, EventName);
                CMD_SET.Set();
                Log.WriteLogFile("TCVKPUP event set : " + EventName);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ TriggerCloseViewerKeyPopupEvent : " + ex.ToString());
            }
        }

        /// <summary>
        /// The || stops at the first success. The exe name for false is tried first, and the exe
        /// name for true is tried only when no matching process was killed under the first name.
        /// </summary>
        bool KillCoreViewerIfRunning(String machineID)
        {
            return (KillRunningCoreViewer(machineID, GetCoreViewerExeName(false)) || KillRunningCoreViewer(machineID, GetCoreViewerExeName(true)));
        }

        /// <summary>
        /// Same order and short-circuit as KillCoreViewerIfRunning, but it asks the window to close
        /// before killing the process.
        /// </summary>
        bool CloseCoreViewerIfRunning(string machineID)
        {
            return (CloseRunningCoreViewer(machineID, GetCoreViewerExeName(false)) || CloseRunningCoreViewer(machineID, GetCoreViewerExeName(true)));
        }

        /// <summary>
        /// Kills the first running process with the given name whose parsed arguments match the
        /// machine ID. It returns true right after that one kill, so any later matching process is
        /// left running. A failure on one process is logged and the scan moves on to the next.
        /// </summary>
        bool KillRunningCoreViewer(String machineID, String processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process process in processes)
                {
                    try
                    {
                        string[] commandLineStrings = GetCoreViewerCommandLineArgs(process, processName);
                        // More than three arguments are required before argument 1 and the last
                        // argument are read. Shorter or empty command lines never match.
                        if (commandLineStrings.Count() > 3)
                        {
                            // Argument 1 is decrypted and compared exactly with the machine ID. A
                            // process whose last argument is "LAUNCH_INSTANT" is never killed
                            // here.
                            if ((machineID == DecryptCommandLinePara(commandLineStrings[1].ToString())) && ("LAUNCH_INSTANT" != commandLineStrings[commandLineStrings.Length - 1]))
                            {
                                Log.WriteLogFile("Before going to kill coreveiwer processID [ " + process.Id + "]");
                                process.Kill();
                                Log.WriteLogFile("Already running coreviewer killed for host connection [ " + machineID + "]");
                                return true;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ KillRunningCoreViewer inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillRunningCoreViewer : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Same matching as KillRunningCoreViewer, but it asks each match to close its main window
        /// and waits up to 10 seconds before force-killing it. It does not stop at the first match,
        /// so several processes can be closed. It returns true when at least one matched.
        /// </summary>
        bool CloseRunningCoreViewer(String machineID, String processName)
        {
            bool isProcesskilled = false;
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process process in processes)
                {
                    try
                    {
                        string[] commandLineStrings = GetCoreViewerCommandLineArgs(process, processName);
                        if (commandLineStrings.Count() > 3)
                        {
                            if ((machineID == DecryptCommandLinePara(commandLineStrings[1].ToString())) && ("LAUNCH_INSTANT" != commandLineStrings[commandLineStrings.Length - 1]))
                            {
                                Log.WriteLogFile("Before going to kill coreveiwer processID [ " + process.Id + "]");
                                process.CloseMainWindow();
                                // The result is set before the wait, so a match counts as closed
                                // even if the later kill throws.
                                isProcesskilled = true;
                                // WaitForExit takes milliseconds, so this waits up to 10 seconds
                                // for the process to exit on its own.
                                process.WaitForExit(10000);
                                
                                if (process != null && !process.HasExited)
                                {
                                    process.Kill();
                                    Log.WriteLogFile("Already running coreviewer force killed for host connection [ " + machineID + "]");
                                }
                                else
                                {
                                    Log.WriteLogFile("Already running coreviewer killed for host connection [ " + machineID + "]");
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ KillRunningCoreViewer inner : " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ KillRunningCoreViewer : " + ex.ToString());
            }
            return isProcesskilled;
        }

        /// <summary>
        /// Sends the end-session message to the host. When the suite websocket is off and the
        /// machine is configured, the service delivers it. Otherwise it is broadcast directly.
        /// Exceptions from either way of sending are dropped without a log entry.
        /// </summary>
        void SendEndSessionForHost(RemoteHostModel endSessionHostItem)
        {
            try
            {
                string endSessionMessage = GetBroadcastMsgForEndSession(endSessionHostItem);

                // GetBroadcastMsgForEndSession returns an empty string only when building the
                // message threw, for example on a null host. In that case nothing is sent.
                if (!String.IsNullOrEmpty(endSessionMessage))
                {
                    try
                    {
                        if (!IsEnableSuiteWebsocket && IsMachineConfigured())
                        {
                            EventsToService.GetInstance.NotifyEndSessionToHostToService(endSessionMessage);
                        }
                        else
                        {
                            SendBroadCastMessage(endSessionMessage);
                            Log.WriteLogFile("EndSession Broadcast Done");
                        }
                        
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ SendEndSessionForHost : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the end-session message by string concatenation. It is addressed to the host's
        /// machine ID and user name, with type "EndInsession", the host description and this
        /// computer's name. The values are inserted as they are.
        /// </summary>
        string GetBroadcastMsgForEndSession(RemoteHostModel endSessionHostItem)
        {
            string broadCastMsg = String.Empty;
            try
            {
                broadCastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + endSessionHostItem.MachineID + "\",\"to_username\":\"" + endSessionHostItem.UserName +
                               "\",message_details:{\"type\":\"EndInsession\",\"hostdesc\":\"" + endSessionHostItem.HostName + "\",\"computerName\":\"" + Environment.MachineName + "\"}}";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetBroadcastMsgForEndSession : " + ex.ToString());
            }
            return broadCastMsg;
        }

        /// <summary>
        /// Returns a viewer process's arguments with the exe path removed, so that index 1 is the
        /// second argument after the exe. Example: "\"&lt;dir&gt;\\&lt;name&gt;.exe\" a b c d"
        /// becomes "\"\" a b c d" after the path replace, then "a b c d" once quotes are removed
        /// and the text is trimmed, then [a, b, c, d]. It returns an empty array on an empty
        /// command line or an exception.
        /// </summary>
        string[] GetCoreViewerCommandLineArgs(Process process, String moduleName)
        {
            try
            {
                string exeLocation = Assembly.GetExecutingAssembly().Location.ToString().TrimEnd('\\');
                string appFilePath = String.Empty;
                if (!CommonClasses.IsWindowsStoreApp.GetInstance.IsWindowsStoreAppUI())
                {
                    // This keeps everything before the last backslash of this assembly's path,
                    // which is the folder the viewer exe is expected in.
                    appFilePath = exeLocation.Substring(0, exeLocation.LastIndexOf('\\') + 1).TrimEnd('\\');
                }
                else
                {
                    // Windows store app
                    appFilePath = CommonClasses.IsWindowsStoreApp.GetInstance.GetApplicationDataPath().TrimEnd('\\');
                }

                String commandline = String.Empty;
                String coreViewerPath = appFilePath + "\\" + moduleName + ".exe";
                // A copy in the "legacy" subfolder is stripped the same way, so both install
                // locations yield the same argument layout.
                String legacyCoreViewerPath = appFilePath + "\\legacy\\" + moduleName + ".exe";
                commandline = ExtractCommandLineFromWin32(process);
                Log.WriteLogFile("existing coreviewer cmdline length " + commandline?.Length);
                if (!String.IsNullOrEmpty(commandline))
                {
                    commandline = commandline.Replace(coreViewerPath, "");
                    commandline = commandline.Replace(legacyCoreViewerPath, "");
                    commandline = commandline.Replace("\"", "").Trim();
                    // Splitting on single spaces means an argument that contains a space is cut
                    // into several entries.
                    return commandline.Split(' ');
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GetCoreViewerCommandLineArgs : " + ex.ToString());
            }
            return new String[0];
        }

        /// <summary>
        /// Reads a process's full command line with a WMI query on Win32_Process. It returns null
        /// when there is no row or the value is null, and an empty string on an exception. The
        /// caller treats both as no command line.
        /// </summary>
        private string ExtractCommandLineFromWin32(Process process)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    // SingleOrDefault allows at most one row per process ID; a second row would
                    // throw and land in the catch below.
                    return results.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ExtractCommandLineFromWin32 : " + ex.ToString());
            }
            return String.Empty;
        }

        /// <summary>
        /// Opens the set-personal-key operation for one host. It does nothing when the network
        /// check fails or the account needs an upgrade.
        /// </summary>
        void GridHostPersonalKeyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                // Selection is reduced to the clicked row first, because the context-menu command
                // acts on the current selection.
                SelectOnlySingleHostItem(sender);
                HostContextMenuOperationCommand(ContextMenuMachineOperation.SetPersonalKey);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GridHostPersonalKeyButton_Click : " + ex.ToString());
            }

        }

        /// <summary>
        /// Starts or brings forward a video chat for the clicked host. When the sender is not a
        /// FrameworkElement, the host is taken from the event's original source, first as a
        /// FrameworkElement and then as a FrameworkContentElement.
        /// </summary>
        void VideoChatButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                var baseObj = sender as FrameworkElement;
                if (baseObj != null)
                {
                    Log.WriteLogFile("Clicked baseObj not null");
                    RemoteHostModel selectedItem = baseObj.DataContext as RemoteHostModel;
                    if (selectedItem != null)
                    {
                        if (selectedItem != null)
                        {
                            LaunchVideoChat(selectedItem);
                        }
                        else
                        {
                            Log.WriteLogFile("Clicked host item null, so not launching video chat");
                        }
                    }
                }
                else
                {
                    Log.WriteLogFile("Clicked baseObj is null, so trying to get clicked item in different way");
                    RemoteHostModel selectedItem = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as RemoteHostModel;
                    if (selectedItem == null)
                    {
                        selectedItem = (e.OriginalSource as System.Windows.FrameworkContentElement).DataContext as RemoteHostModel;
                    }

                    if (selectedItem != null)
                    {
                        LaunchVideoChat(selectedItem);
                    }
                    else
                    {
                        Log.WriteLogFile("Clicked host item null, so not launching video chat - 1");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ VideoChatButton_Click [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Wakes the selected host using its WakeOnLan string, whose fields are separated by "|". A
        /// leading "1" means the local path and "2" means the public path. Other values do nothing.
        /// The handler does nothing for groups, or when more than one item ends up selected.
        /// </summary>
        void GridHostWOLButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!NetWorkMonitor.GetInstance.ShowNetWorkErrorWindow())
                {
                    return;
                }

                if (IsAccountNeedsToUpgrade(true))
                {
                    return;
                }

                SelectOnlySingleHostItem(sender);
                var item = GetSelectedItemsCount() > 1 ? null : GetFirstSelectedItem();

                if (item != null && !item.IsGroup)
                {
                    string macId = item.MachineID;
                    // The service is told about the wake request before any packet is sent, and
                    // this happens for every WakeOnLan type.
                    EventsToService.GetInstance.NotifyWOLToHostUpdateToService(macId);

                    string wolValue = item.WakeOnLan;
                    String[] hostWOLArray = wolValue.Split('|');
                    if (wolValue.StartsWith("1|")) // Check for Local WOL
                    {
                        // Packets are sent from this machine only when it is configured and its
                        // own description or ID is listed from field 2 on. Otherwise other hosts
                        // are asked to do it.
                        if (IsMachineConfigured() && CheckIfCurrentHostPresent(wolValue))
                        {
                            Thread WOLThread = new Thread(() =>
                            {
                                try
                                {
                                    // The magic packet goes to the MAC in field 1 on a separate
                                    // thread, so the UI thread does not wait for the send.
                                    CBroadCastData objBroadCast = new CBroadCastData(9, false, "0");
                                    String mediatorMacAddress = hostWOLArray[1];
                                    Log.WriteLogFile("WOL Click - First Mediator MacID [" + mediatorMacAddress + "]");
                                    CWolClient objWolClient = new CWolClient(mediatorMacAddress);
                                    objWolClient.BroadcastMagicPacket(ref objBroadCast);
                                    Log.WriteLogFile("WOL Click - First Mediator - After BroadcastMagicPacket");
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLogFile("Unable to use WOL(Local): exception: " + ex.ToString());
                                }
                            });
                            WOLThread.Start();

                            // With more than three fields, the full WakeOnLan string is also
                            // broadcast to all machines as a WolDetails message, through the
                            // service call used for end-session messages.
                            if (hostWOLArray.Length > 3)
                            {

                                string broadcastMsg = String.Empty;
                                broadcastMsg = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                                broadcastMsg = broadcastMsg.Replace("{0}", wolValue);
                                Log.WriteLogFile("WOL Click - broadcastMsg [" + broadcastMsg + "]");
                                EventsToService.GetInstance.NotifyEndSessionToHostToService(broadcastMsg);
                            }
                        }
                        else
                        {
                            Dictionary<string, string> machineIDUserNameDict = new Dictionary<string, string>();
                            List<string> messageList = new List<string>();

                            // Field 1 onward is matched against the full host list: by exact
                            // machine ID, or by the value appearing in Flag4, WakeOnLan or the
                            // machine ID. For example, "1|M|D" looks up hosts for "M" and for "D".
                            for (int index = 1; index < hostWOLArray.Count(); index++)
                            {
                                String wolvalue = hostWOLArray[index];
                                List<RemoteHostModel> hostList = CompleteHostList?.Where(x => x.MachineID == wolvalue || x.Flag4.Contains(wolvalue) ||
                                                                                              x.WakeOnLan.Contains(wolvalue) || x.MachineID.Contains(wolvalue))?.ToList();

                                if (hostList == null) { hostList = new List<RemoteHostModel>(); }

                                foreach (var host in hostList)
                                {
                                    // Machine IDs are deduplicated, and the first user name found
                                    // for each machine is kept. This gives one message per machine
                                    // even when it matches several fields.
                                    if (!machineIDUserNameDict.ContainsKey(host.MachineID))
                                    {
                                        machineIDUserNameDict.Add(host.MachineID, host.UserName);
                                    }
                                }
                            }

                            foreach (var machineidkey in machineIDUserNameDict.Keys)
                            {
                                // Each matched host gets its own MESSAGE_TO carrying the whole
                                // WakeOnLan string, so the receiving machine can send the packet
                                // itself.
                                string broadcastMsg = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + machineidkey + "\",\"to_username\":\"" + machineIDUserNameDict[machineidkey] +
                                    "\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"" + wolValue + "\"}}";
                                messageList.Add(broadcastMsg);
                            }
                            if (messageList.Count > 0)
                            {
                                SendBroadCastMessage(messageList);
                            }

                        }
                        // The "initiated" notice is shown on both local paths, whether or not any
                        // packet or message was actually sent.
                        string wolMsg = Properties.strings.String_InitiatedWOLFor + " " + item.HostName + Properties.strings.String_SomeTime;
                        CommonMethods.GetInstance.DisplayNotification(wolMsg, true, 5);
                    }
                    else if (wolValue.StartsWith("2|"))// Check for Public Network WOL
                    {
                        Log.WriteLogFile("WOL Click - Public IP [" + wolValue + "]");
                        string[] savedWolParametrs = wolValue.Split(new Char[] { '|' });
                        // The public path needs exactly four fields. Field 1 is the target, field
                        // 2 is passed as is to the broadcast data, and field 3 is converted to an
                        // integer. Any other field count does nothing and shows no notice.
                        if (savedWolParametrs.Length == 4)
                        {
                            try
                            {
                                Thread WOLThread = new Thread(() =>
                                {
                                    try
                                    {
                                        CBroadCastData objBroadCast = new CBroadCastData(Convert.ToInt32(savedWolParametrs[3]), true, savedWolParametrs[2]);
                                        // Field 1 may hold several comma-separated entries, and
                                        // one packet is sent to each entry in turn.
                                        string[] wolParameter = savedWolParametrs[1].Split(new Char[] { ',' });
                                        for (int nIndex = 0; nIndex < wolParameter.Length; nIndex++)
                                        {
                                            CWolClient objWolClient = new CWolClient(wolParameter[nIndex]);
                                            objWolClient.BroadcastMagicPacket(ref objBroadCast);
                                            Log.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket - macID -" + wolParameter[nIndex]);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                    }
                                });
                                WOLThread.Start();

                                // A second thread sends one more packet using field 1 unsplit.
                                // With "2|A,B|x|9" the first thread targets A and B, and this one
                                // targets "A,B".
                                Thread TempWOLThread = new Thread(() =>
                                {
                                    try
                                    {
                                        CBroadCastData objBroadCast = new CBroadCastData(Convert.ToInt32(savedWolParametrs[3]), true, savedWolParametrs[2]);
                                        CWolClient objWolClient = new CWolClient(savedWolParametrs[1]);
                                        objWolClient.BroadcastMagicPacket(ref objBroadCast);
                                        Log.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket");
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                    }
                                });
                                TempWOLThread.Start();
                                // The notice is shown as soon as both threads are started, before
                                // they finish.
                                string WOLmsg = Properties.strings.String_InitiatedWOLFor + " " + item.HostName + Properties.strings.String_SomeTime;
                                CommonMethods.GetInstance.DisplayNotification(WOLmsg, true, 5);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("Unable to use WOL: exception: " + ex.ToString());
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GridHostWOLButton_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when this machine's host description or ID, read from the INI files and
        /// trimmed, equals one of the fields from index 2 on. Fields 0 and 1 are skipped. For
        /// "1|MAC|DescA|ID9" only DescA and ID9 are compared.
        /// </summary>
        bool CheckIfCurrentHostPresent(string listOfHostDesc)
        {
            string ownMachineDesc = ConfigurationIniFileForUnicode.GetInstance.ReadUnicodeData("Host Description", "RegSettings").Trim();
            string ownMachineID = ConfigurationIniFile.GetInstance.Read("ID", "General Settings").Trim();
            bool isSelfMachineListed = false;
            string[] arr = listOfHostDesc.Split(new char[] { '|' });
            for (int count = 2; count < arr.Length; count++)
            {
                if (arr[count] == ownMachineDesc || arr[count] == ownMachineID)
                {
                    isSelfMachineListed = true;
                    break;
                }
            }
            return isSelfMachineListed;
        }

        /// <summary>
        /// Opens the video chat for a host. Open windows are kept in videoChatobjectsdict by
        /// machine ID. For the default operation type, an existing window is brought forward
        /// instead of opening another, and scheduler items must pass validation. Any other
        /// operation type skips both checks and calls the API directly.
        /// </summary>
        void LaunchVideoChat(RemoteHostModel hostItem, ResponseFromHostMessageTo operationType = ResponseFromHostMessageTo.Default)
        {
            try
            {
                
                // The dictionary is created on first use, so every later lookup can rely on it not
                // being null.
                if (videoChatobjectsdict == null)
                {
                    videoChatobjectsdict = new Dictionary<string, Object>();
                }

                if (operationType == ResponseFromHostMessageTo.Default)
                {
                    GridSelectTreeViewHostItem(hostItem, true);
                    if (videoChatobjectsdict.ContainsKey(hostItem.MachineID))
                    {
                        var Videochat = (videoChatobjectsdict[hostItem.MachineID] as VideoChat);
                        Videochat.BringIntoView();
                        Videochat.Focus();

                        // Setting Topmost on and then off raises the window above the others
                        // without leaving it pinned on top. Activate then gives it focus.
                        Videochat.Topmost = true;
                        Videochat.Topmost = false;
                        Videochat.Activate();
                        Log.WriteLogFile("VideoChatobjects dictionary contains macid " + hostItem.MachineID + " ,videochat is running, so not launching video chat");
                        return;
                    }

                    if (hostItem.IsSchedulerItem && !ValidateSchedulerAllowConnection(hostItem, ResponseFromHostMessageTo.SchedulerVideoChat))
                    {
                        return;
                    }
                }
                CallVideoChatAPI(hostItem);
                Log.WriteLogFile("Clicked host item not null, so launching video chat");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ LaunchVideoChat [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Returns the group name of the host-list entry with the same machine ID. When ObjUt.User
        /// is true the user name must match as well. It returns an empty string when no entry
        /// matches or the list is null.
        /// </summary>
        public string GetOrginalGroupNameFromRA(RemoteHostModel raHostItem) // Added for Schduler RA
        {
            var orginalHostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == raHostItem.MachineID && (!ObjUt.User || x.UserName == raHostItem.UserName));
            if (orginalHostItem != null) { return orginalHostItem.CurrentGroupName; }
            return "";
        }

        /// <summary>
        /// Same lookup as GetOrginalGroupNameFromRA, but it returns the entry's GroupInfo, or "-1"
        /// when no entry matches.
        /// </summary>
        public string GetOrginalGroupInfoFromRA(RemoteHostModel raHostItem) // Added for Schduler RA
        {
            var orginalHostItem = CompleteHostList?.FirstOrDefault(x => x.MachineID == raHostItem.MachineID && (!ObjUt.User || x.UserName == raHostItem.UserName));
            if (orginalHostItem != null) { return orginalHostItem.GroupInfo; }
            return "-1";
        }

        public void PopuplateButtonsSchedulerGroupGridRow(RemoteHostModel heldItem)
        {
        }

        /// <summary>
        /// Shows the machine-name tooltip only when the text is wider than the space it is drawn
        /// in. The width is measured with FormattedText using the TextBlock's own font settings,
        /// and both widths are rounded to two decimals. Marking the event handled stops the tooltip
        /// from opening.
        /// </summary>
        private void MachineNameTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel hostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (hostItem != null)
                {
                    var textBlock = sender as TextBlock;

                    Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                    var size = new FormattedText(textBlock.Text, System.Threading.Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);

                    double textWidth = Math.Round(size.Width, 2);
                    double actualWidth = Math.Round(textBlock.ActualWidth, 2);

                    bool showToolTip = false;

                    if (hostItem.ShowSelfComputer == Visibility.Visible)
                    {
                        showToolTip = (textWidth > actualWidth);
                    }
                    else
                    {
                        showToolTip = (textWidth > actualWidth);
                    }

                    if (!showToolTip)
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MachineNameTextBlock_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// The group tooltip shows only when HostListCount contains the localized "computer in
        /// group" text, compared without regard to case, and the group name plus count is wider
        /// than the TextBlock. That combined text also becomes the tooltip's content. In every
        /// other case the tooltip is suppressed.
        /// </summary>
        private void GroupHostCount_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel hostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (hostItem != null)
                {
                    bool showToolTip = false;

                    if (hostItem.HostListCount.ContainsWithIgnoreCase(Properties.strings.String_ComputerInGroup, StringComparison.OrdinalIgnoreCase))
                    {
                        string hostCount = hostItem.GroupName + hostItem.HostListCount;

                        var textBlock = sender as TextBlock;
                        Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                        var size = new FormattedText(hostCount, System.Threading.Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);

                        double textWidth = Math.Round(size.Width, 2);
                        double actualWidth = Math.Round(textBlock.ActualWidth, 2);

                        textBlock.ToolTip = hostCount;
                        showToolTip = (textWidth > actualWidth);
                    }

                    if (!showToolTip)
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ GroupHostCount_ToolTipOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Like the machine-name check, but both widths are rounded to whole units. Text that is
        /// 100.4 wide in a 100.0 space rounds to 100 on both sides, so its tooltip is suppressed.
        /// </summary>
        private void SchedulerNameTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                RemoteHostModel hostItem = (sender as FrameworkElement).DataContext as RemoteHostModel;
                if (hostItem != null)
                {
                    var textBlock = sender as TextBlock;

                    Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                    var size = new FormattedText(textBlock.Text, System.Threading.Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);

                    double textWidth = Math.Round(size.Width, 0);
                    double actualWidth = Math.Round(textBlock.ActualWidth, 0);

                    if (!(textWidth > actualWidth))
                        e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ MachineNameTextBlock_ToolTipOpening : " + ex.ToString());
            }
        }
    }
}
