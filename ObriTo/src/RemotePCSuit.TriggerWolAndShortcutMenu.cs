/*
 * Part of the main window's code-behind. It switches the instant-access panel between its
 * "generate" and "share" layouts, moves focus through the host-key boxes, and shows timed
 * notifications. It also sends Wake-on-LAN requests for a host in one of three ways: directly on
 * the local network, through mediator hosts over a websocket, or to a public address. Last, it
 * creates desktop shortcuts and opens the rename or upgrade dialogs from the host context menu.
 * The ini settings field, CompleteHostList, webSockForHostList and the notification timers are
 * shared state. Named global events (Global\RPCWOLviasuite, Global\RPCEndInSession,
 * Global\RPCSuite) signal outside waiters, and OTAConfiguredFromwebReceiveEvent loops on one of
 * them and calls CallInstantChanges, which pushes its UI work through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net.NetworkInformation;
using WebSocketClient;
using System.Windows.Threading;
using System.Security.Cryptography.X509Certificates;
using Notification;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using ObriTo.Common;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Point = System.Windows.Point;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        #region CRA Related

        /// <summary>
        /// Runs when the refresh button's visibility changes but acts only when it has become
        /// Visible. It hides the ID and key stacks and pushes the title, message and buttons down
        /// to fill the empty space. Hiding the button undoes nothing here; the share layout comes
        /// back only through EndSessionBtn_IsVisibleChanged.
        /// </summary>
        private void RefreshInstantAccessBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                //display the difference between cancel button and session open
                InstantAccessIDStack.Visibility = Visibility.Collapsed;
                InstantKeyStack.Visibility = Visibility.Collapsed;
                // These margins are the counterpart of the ones in EndSessionBtn_IsVisibleChanged,
                // so the two layouts must be adjusted together when any element moves. For
                // example, the refresh button goes from a top margin of 20 in the share layout to
                // 86 here.
                RefreshInstantAccessBtn.Margin = new Thickness(0, 86, 0, 142);
                GenrateSessionId.Margin = new Thickness(0, 50, 0, 0);
                ProvideInstantDisplayMessage.Text = ObriTo.Properties.strings.String_GenerateAccessIDKey;
                ProvideInstantTitle.Margin = new Thickness(0, 131, 0, 0);
                ProvideInstantDisplayMessage.Margin = new Thickness(0, 168, 0, 0);
            }
        }

        /// <summary>
        /// Mirror of the refresh handler. When the end-session button becomes Visible, the ID and
        /// key stacks are shown, the elements move up with smaller margins, and the message
        /// switches to the share text.
        /// </summary>
        private void EndSessionBtn_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                InstantAccessIDStack.Visibility = Visibility.Visible;
                InstantKeyStack.Visibility = Visibility.Visible;
                RefreshInstantAccessBtn.Margin = new Thickness(0, 20, 0, 60);
                GenrateSessionId.Margin = new Thickness(0, 20, 0, 0);
                ProvideInstantDisplayMessage.Text = ObriTo.Properties.strings.String_ShareIDKey;
                ProvideInstantTitle.Margin = new Thickness(0, 60, 0, 0);
                ProvideInstantDisplayMessage.Margin = new Thickness(0, 100, 0, 0);
            }
        }

        #endregion

        #region RPCSuite Event Handlers

        /// <summary>
        /// About calvabex
        /// </summary>
        private void AboutCalvaBex_Click(object sender, RoutedEventArgs e)
        {
            // Invoke is synchronous, so the click handler does not return until the about dialog
            // call on the window's dispatcher has finished.
            Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                 delegate ()
                 {
                     CommonUtilityFunctions.AboutCalvaBex(this);
                 }));
        }

        /// <summary>
        /// To show the description for host key
        /// </summary>
        private void HelpForKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both error lines are cleared and the upgrade button is hidden, so the key
            // description is the only message shown in that area.
            CRAErrorText.Text = "";
            CRAErrorText2.Text = "";
            UpgradeAccountBtn.Visibility = System.Windows.Visibility.Collapsed;
            KeyDescription.Visibility = System.Windows.Visibility.Visible;
            //Counter for Hiding the description for host key
            if (KeyDesribe == null)

            {
                // The timer is created on the first click and reused after that;
                // HideKeyDescription is the handler attached to its Tick.
                KeyDesribe = new DispatcherTimer();
            }
            // Setting IsEnabled to true starts the timer, so the description stays on screen for
            // about 7000 ms (7 s) before the first tick.
            KeyDesribe.Interval = TimeSpan.FromMilliseconds(7000);
            KeyDesribe.IsEnabled = true;
            KeyDesribe.Tick += new EventHandler(HideKeyDescription);

        }

        /// <summary>
        /// Gives keyboard focus to whichever element raised Loaded, so typing can start at once. If
        /// the sender is not a UIElement, the handler returns without doing anything, and focus
        /// errors are logged instead of rethrown.
        /// </summary>
        private void HostKeyBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UIElement element = sender as UIElement;
                if (element == null)
                    return;
                element.Focus();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception focusing on host key: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves focus forward through the key boxes: when the focused box holds exactly one
        /// character, focus moves to the next element in tab order. If the sender is not a
        /// PasswordBox, obj is null, and the resulting exception is caught and logged.
        /// </summary>
        private void HostKeyBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                TraversalRequest request =
                            new TraversalRequest(FocusNavigationDirection.Next);
                IInputElement FocusedElement = Keyboard.FocusedElement;
                {
                    PasswordBox obj = sender as PasswordBox;
                    // Focus moves only for changes made while this box has focus; a Password value
                    // set from code on an unfocused box leaves focus where it is.
                    if (obj.IsFocused)
                    {
                        // Length must equal 1, so the move happens on the first character only.
                        // Pasting several characters, or deleting back to empty, leaves focus in
                        // place.
                        if (obj.Password.Length == 1)
                        {
                            obj.MoveFocus(request);
                            obj.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("exception during Password Change: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether this machine is named in a pipe-separated WOL string. Each field from
        /// index 2 onward is compared, trimmed, against the local host description from
        /// HostDesc.ini and against the local ID from the General Settings section of ini.
        /// </summary>
        private bool CheckIfCurrentHostPresent(string listOfHostDesc)
        {
            IniFileForUnicode hostdesc = new IniFileForUnicode("HostDesc.ini");
            string current_host_desc = hostdesc.ReadUnicodeData("Host Description", "RegSettings").Trim();
            bool bIsCurrentHostPresent = false;
            String[] listOfHostDetails = listOfHostDesc.Split('|');

            // Indices 0 and 1 are skipped because in the "1|" format index 1 carries the mediator
            // MAC id, read at the local-broadcast step below. Example: "1|AA|DeskA|DeskB" with
            // local description "DeskB" checks "DeskA", then "DeskB", and returns true.
            for (int i = 2; i < listOfHostDetails.Length; i++)
            {
                // Both comparisons are exact and case-sensitive after trimming; the local ID is
                // read from the ini again on every loop pass.
                if (listOfHostDetails[i].Trim() == current_host_desc || listOfHostDetails[i].Trim() == ini.Read("ID", "General Settings").Trim())
                {
                    bIsCurrentHostPresent = true;
                    break;
                }
            }
            return bIsCurrentHostPresent;
        }

        /// <summary>
        /// Wake on lan function
        /// </summary>
        private void TriggerWOL_Click(object sender, RoutedEventArgs e)
        {
            // The whole handler sits in one try block, so any failure is logged under
            // "TriggerWOL_Click" and the click ends quietly; with no network it returns before
            // touching anything.
            try
            {
                if (!IsNetWorkAvailable())
                {
                    return;
                }
                // The clicked element's DataContext is the host row. If the source has none,
                // heldItem is null and the next line throws into the outer catch.
                GroupListDataModel heldItem = (e.OriginalSource as FrameworkElement).DataContext as GroupListDataModel;
                RPCSuiteLog.WriteLogFile("WOL Click - heldItem [" + heldItem.MachineName + "]");

                // The prefix of WOLString picks the path: "1|" means local or mediator sending,
                // and "2|" means a public address. Any other prefix only saves the MAC id and
                // signals the first event.
                String SavedMediators = heldItem.WOLString.Trim();
                String HostPublicIp = heldItem.HostPublicIP;
                String SavedMacID = heldItem.MachineID;
                string Username = ini.Read("Username", "DesktopIconClick");
                // The MAC id is written to the ini before the event below is set, so a waiter
                // woken by that event can read the current value.
                ini.Write("Wolmacid", SavedMacID, Username);
                RPCSuiteLog.WriteLogFile("Save Mac Id into the ini");
                //WOLMirror
                try
                {
                    // Opens or creates a machine-wide manual-reset event and signals it; it stays
                    // signaled until some party resets it. A failure here, for example no right to
                    // the Global namespace, is logged and the click carries on.
                    EventWaitHandle e1 = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCWOLviasuite");
                    e1.Set();
                }
                catch (Exception ex)
                {

                    RPCSuiteLog.WriteLogFile("E @ RPCWOLviasuite [" + ex.ToString() + "]");
                }

                RPCSuiteLog.WriteLogFile("Set the event for the WOL");

                RPCSuiteLog.WriteLogFile("WOL Click - SavedMediators [" + SavedMediators + "]");
                string[] WolStrinfArr = SavedMediators.Split('|');
                if (SavedMediators.StartsWith("1|"))
                {

                    // A local broadcast is attempted only when ServiceType is "2", ServiceStarted
                    // is "1", and this machine is itself one of the entries in the WOL string.
                    // Otherwise the request goes through mediators in the else branch.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2"
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && CheckIfCurrentHostPresent(SavedMediators))
                    {
                        // The packet is sent on a separate thread so the UI is not blocked. The
                        // thread catches its own exceptions because an unhandled exception on a
                        // background thread ends the process.
                        Thread wolThreadLocal = new Thread(() =>
                        {
                            try
                            {
                                CBroadCastData cBCD = new CBroadCastData(9, false, "0");
                                // Index 1 of the split WOL string is the MAC id given to the WOL
                                // client. The array was split on the UI thread, and the lambda
                                // captures it.
                                String mediatorMacid = WolStrinfArr[1];
                                RPCSuiteLog.WriteLogFile("WOL Click - First Mediator MacID [" + mediatorMacid + "]");
                                CWolClient wc = new CWolClient(mediatorMacid);
                                wc.BroadcastMagicPacket(ref cBCD);
                                RPCSuiteLog.WriteLogFile("WOL Click - First Mediator - After BroadcastMagicPacket");
                            }
                            catch (Exception ex)
                            {
                                RPCSuiteLog.WriteLogFile("Unable to use WOL(Local): exception: " + ex.ToString());
                            }
                        });
                        wolThreadLocal.Start();

                        // With more than three fields, the whole WOL string is also packed into a
                        // broadcast message. That message is stored in the ini under "End Session
                        // Broadcast" and keyed by the username before Global\RPCEndInSession is
                        // set.
                        if (WolStrinfArr.Length > 3)
                        {
                            string mirrorState = string.Empty;
                            // The {0} placeholder is filled with Replace, since string.Format
                            // would throw on the literal JSON braces. For example, "1|AA|B|C"
                            // becomes "wolData":"1|AA|B|C".
                            mirrorState = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                            mirrorState = mirrorState.Replace("{0}", SavedMediators);
                            RPCSuiteLog.WriteLogFile("WOL Click - broadcastMsg [" + mirrorState + "]");
                            ini.Write(ini.Read("Username", "DesktopIconClick"), mirrorState, "End Session Broadcast");
                            try
                            {
                                EventWaitHandle e1 = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCEndInSession");
                                e1.Set();
                            }
                            catch (Exception ex)
                            {

                                RPCSuiteLog.WriteLogFile("E @ TWOL [" + ex.ToString() + "]");
                            }
                            RPCSuiteLog.WriteLogFile("WOL event set");
                        }
                    }
                    else // Send WOL Broadcast via mediators
                    {
                        // Mediator path: it builds a list of unique "machineid|username" targets
                        // from the host list, then sends each one a directed WOL message.
                        string mirrorState = string.Empty;

                        try
                        {
                            //WOL Mirror 
                            MediatorListHandle MediatorObj = new MediatorListHandle();
                            // wolString holds the split fields. macidstring collects the targets,
                            // and its Contains check keeps each target only once, logging any
                            // duplicates.
                            MediatorObj.wolString = SavedMediators.Split('|');
                            MediatorObj.macidstring = new List<string>();

                            { //For Host List Mediator MacID's
                                // For each field from index 1 onward, the code makes three passes
                                // over CompleteHostList, matching hosts on MachineID, on
                                // MachineKey, or on an entry of their own WOL string. Every target
                                // pairs wolString[1] with the matched host's UserName. Example:
                                // fields ["1","AA","BB"] and a host with MachineID "BB" and
                                // UserName "u1" give "AA|u1".
                                for (int j = 1; j < MediatorObj.wolString.Count(); j++)
                                {
                                    // ToList produces a List so that ForEach is available, and the
                                    // loop walks that copy instead of the live collection.
                                    CompleteHostList.ToList().ForEach((x) =>
                                    {
                                        if (x.MachineID == MediatorObj.wolString[j])
                                        {
                                            string macIDddd = MediatorObj.wolString[1] + "|" + x.UserName;
                                            if (MediatorObj.macidstring != null && !MediatorObj.macidstring.Contains(macIDddd))
                                            {
                                                MediatorObj.macidstring.Add(macIDddd);
                                                RPCSuiteLog.WriteLogFile("WOL Click - Found MACID in host list [" + macIDddd + "]");
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("WOL Click - Duplicate MacID[" + macIDddd + "]");
                                            }
                                        }
                                    });
                                    CompleteHostList.ToList().ForEach((x) =>
                                    {
                                        if (x.MachineKey == MediatorObj.wolString[j])
                                        {
                                            string macIDddd = MediatorObj.wolString[1] + "|" + x.UserName;
                                            if (MediatorObj.macidstring != null && !MediatorObj.macidstring.Contains(macIDddd))
                                            {
                                                MediatorObj.macidstring.Add(macIDddd);
                                                RPCSuiteLog.WriteLogFile("WOL Click - Found HostKey in host list [" + macIDddd + "]");
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("WOL Click - Duplicate HostKey [" + macIDddd + "]");
                                            }
                                        }
                                    });
                                    CompleteHostList.ToList().ForEach((x) =>
                                    {
                                        // A host matches here when its WOL string contains the
                                        // field and the field also starts with one of that host's
                                        // own entries from index 1 onward. Example: host "1|AA|BB"
                                        // with field "BB" matches, because "BB" starts with "BB".
                                        if (x.WOLString.Contains(MediatorObj.wolString[j]))
                                        {
                                            string[] strinfarr = x.WOLString.Split('|');
                                            for (int i = 1; i < strinfarr.Length; i++)
                                            {
                                                if (MediatorObj.wolString[j].StartsWith(strinfarr[i]))
                                                {
                                                    string macIDddd = MediatorObj.wolString[1] + "|" + x.UserName;
                                                    if (MediatorObj.macidstring != null && !MediatorObj.macidstring.Contains(macIDddd))
                                                    {
                                                        MediatorObj.macidstring.Add(macIDddd);
                                                        RPCSuiteLog.WriteLogFile("WOL Click - Found in subnet list [" + macIDddd + "]");
                                                    }
                                                    else
                                                    {
                                                        RPCSuiteLog.WriteLogFile("WOL Click - Duplicate in  subnet list [" + macIDddd + "]");
                                                    }
                                                }
                                            }

                                        }
                                    });
                                }
                            }

                            #region WOL

                            // websocket is non-null only when a temporary socket is created, which
                            // tells the cleanup below whether this method owns a socket to close.
                            RPCWebSocketClient websocket = null;

                            // The shared host-list socket is used when it exists; otherwise a
                            // temporary socket is built from the ini settings just for this send.
                            if (webSockForHostList == null)
                            {
                                websocket = CreateTempWebSocket();

                            }


                            foreach (String mediatorMacid in MediatorObj.macidstring)
                            {
                                string[] strmacIdData = mediatorMacid.Split('|');
                                // The target string is split into {1}, the machine id, and {2},
                                // the username, and then {0} is filled with the full WOL string.
                                // Example: "AA|u1" becomes to_machine_id "AA" and to_username
                                // "u1".
                                mirrorState = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"{1}\",\"to_username\":\"{2}\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                                mirrorState = mirrorState.Replace("{1}", strmacIdData[0]);
                                mirrorState = mirrorState.Replace("{2}", strmacIdData[1]);
                                mirrorState = mirrorState.Replace("{0}", SavedMediators);

                                if (webSockForHostList != null)
                                {
                                    webSockForHostList.SendData(mirrorState);

                                    RPCSuiteLog.WriteLogFile("WOL MESSAGE_TO to Mediator MacID [" + strmacIdData[0] + "][" + mirrorState + "]");
                                }
                                else
                                {
                                    // If CreateTempWebSocket returned null, this call throws, and
                                    // control passes to the catch below.
                                    websocket.SendData(mirrorState);
                                    RPCSuiteLog.WriteLogFile("WOL MESSAGE_TO to Mediator MacID [" + strmacIdData[0] + "][" + mirrorState + "]");
                                }

                            }

                            // Only the temporary socket is closed, and only when it reports being
                            // connected; the reference is cleared in every case. The shared socket
                            // is left open.
                            if (websocket != null)
                            {
                                if (websocket.isConnected)
                                {
                                    websocket.CloseConnection();
                                }
                                websocket = null;
                            }

                            #endregion
                        }
                        catch (Exception ex)
                        {

                            // On any exception in the mediator path, the code falls back to one
                            // broadcast of the WOL string. That broadcast goes only through the
                            // shared socket, so nothing is sent when that socket is null.
                            RPCSuiteLog.WriteLogFile("Exception @ WOL MESSAGE_TO, sowe are going to MESSAGE_BROADCAST [" + ex.ToString() + "]");

                            mirrorState = "{\"message_type\":\"MESSAGE_BROADCAST\",message_details:{\"type\":\"WolDetails\",\"wolData\":\"{0}\"}}";
                            mirrorState = mirrorState.Replace("{0}", SavedMediators);
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(mirrorState);
                                RPCSuiteLog.WriteLogFile("WOL BroadCostMessage  - [" + mirrorState + "]");
                            }
                        }
                        RPCSuiteLog.WriteLogFile("WOL event set");
                    }
                    // Any earlier WOL notification is closed first, so only one is on screen at a
                    // time.
                    if (NotificationForWOl != null)
                    {
                        NotificationForWOl.Close();
                    }
                    NotificationForWOl = new RemoteUpdate("RemoteUpdateNotification", true, heldItem.MachineName);
                    NotificationForWOl.Show();

                    #region NotificationCounter
                    // The timer is created once and reused. NotificationClose closes the window on
                    // the tick about 7000 ms later and disables the timer.
                    if (NotificationCloseTimer == null)
                    {
                        NotificationCloseTimer = new DispatcherTimer();
                    }
                    NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                    NotificationCloseTimer.IsEnabled = true;
                    NotificationCloseTimer.Tick += new EventHandler(NotificationClose);
                    #endregion
                }
                else if (SavedMediators.StartsWith("2|"))
                {
                    RPCSuiteLog.WriteLogFile("WOL Click - Public IP [" + SavedMediators + "]");

                    // In the "2|" format, field 1 holds one or more comma-separated MAC ids, and
                    // fields 2 and 3 go into CBroadCastData, with field 3 converted to an int. The
                    // string must split into exactly four fields, otherwise nothing is sent.
                    String[] SavedWolParametrs = SavedMediators.Split('|');

                    if (SavedWolParametrs.Length == 4)
                    {
                        try
                        {
                            Thread wolThreadPublic = new Thread(() =>
                            {
                                try
                                {
                                    // Convert.ToInt32 throws on a field 3 that is not numeric; the
                                    // exception is caught and logged inside the thread, and the
                                    // other thread runs on its own.
                                    CBroadCastData cBCD = new CBroadCastData(Convert.ToInt32(SavedWolParametrs[3]), true, SavedWolParametrs[2]);
                                    String[] AllMacIds = SavedWolParametrs[1].Split(',');

                                    // One magic packet is sent per comma-separated MAC id. For
                                    // example, "AA,BB" sends to "AA" and then to "BB", all with
                                    // the same broadcast settings.
                                    for (int i = 0; i < AllMacIds.Length; i++)
                                    {
                                        CWolClient wc = new CWolClient(AllMacIds[i]);
                                        wc.BroadcastMagicPacket(ref cBCD);
                                        RPCSuiteLog.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket - macID -" + AllMacIds[i]);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                }
                            });
                            wolThreadPublic.Start();

                            // The second thread passes the whole of field 1 to a single WOL client
                            // without splitting it, so with one MAC id it repeats the first
                            // thread's send.
                            Thread wolThreadPublicExact = new Thread(() =>
                            {
                                try
                                {
                                    CBroadCastData cBCD = new CBroadCastData(Convert.ToInt32(SavedWolParametrs[3]), true, SavedWolParametrs[2]);
                                    CWolClient wc = new CWolClient(SavedWolParametrs[1]);
                                    wc.BroadcastMagicPacket(ref cBCD);
                                    RPCSuiteLog.WriteLogFile("WOL Click - Public IPBroadcastMagicPacket");

                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Unable to use WOL(Public): exception: " + ex.ToString());
                                }
                            });
                            wolThreadPublicExact.Start();

                            if (NotificationForWOl != null)
                            {
                                NotificationForWOl.Close();
                            }
                            NotificationForWOl = new RemoteUpdate("RemoteUpdateNotification", true, heldItem.MachineName);
                            NotificationForWOl.Show();
                            #region NotificationCounter
                            if (NotificationCloseTimer == null)
                            {
                                NotificationCloseTimer = new DispatcherTimer();
                            }
                            NotificationCloseTimer.Interval = TimeSpan.FromMilliseconds(7000);
                            NotificationCloseTimer.IsEnabled = true;
                            NotificationCloseTimer.Tick += new EventHandler(NotificationClose);
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Unable to use WOL: exception: " + ex.ToString());
                        }
                    }
                }
                //WOLMirror end
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("TriggerWOL_Click: exception: " + ex.ToString());
            }
        }


        /// <summary>
        /// Builds a websocket client from ini settings: the broker host, the current user's token,
        /// the viewer token and the local ID with "_wol" appended. Example: ID "123" gives
        /// machine_id=123_wol. Any exception is logged, and null is returned in that case.
        /// </summary>
        public RPCWebSocketClient CreateTempWebSocket()
        {
            RPCWebSocketClient websocket = null;
            try
            {


                string username = ini.Read("Username", "DesktopIconClick");

                string ar_t = ini.Read(username, "AT");
                string Viewer_t = ini.Read("ViewerAT", "AT");

                String broker = ini.Read("WB", "Broker");

                // A missing or empty broker setting falls back to the built-in default host.
                if (string.IsNullOrEmpty(broker))
                {
                    broker = "broker1.example";
                }
                string websocketURl = string.Format("wss://{0}/proxy/remotehosts?username={1}&action=connect&token={2}&machine_id={3}_wol", broker, ar_t, Viewer_t, ini.Read("ID", "General Settings").Trim());

                string pIp = string.Empty;
                string pPort = string.Empty;
                string pUserName = string.Empty;
                string pPassword = string.Empty;
                string proxyurl = string.Empty;


                string proxyType = ini.Read("proxytype", "Proxy Settings");
                if (proxyType == "1" || proxyType == "2")
                {
                    pIp = ini.Read("proxyip", "Proxy Settings");
                    pPort = ini.Read("proxyport", "Proxy Settings");
                    pUserName = ini.Read("username", "Proxy Settings");
                    pPassword = ini.Read("password", "Proxy Settings");

                    if (pIp != null && pIp != string.Empty)
                    {
                        proxyurl = "http://" + pIp + ":" + pPort;
                    }
                }
                // This only constructs the client; callers check isConnected themselves before
                // closing it.
                websocket = new RPCWebSocketClient(websocketURl, proxyurl, pUserName, pPassword);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CreateTempWebSocket [" + ex.ToString() + "]");


            }

            return websocket;
        }

        /// <summary>
        /// Close the notification after 7 sec
        /// </summary>
        private void NotificationClose(object sender, EventArgs e)
        {
            // Tick handler for the WOL notification: it closes and clears the window, then
            // disables the timer so it fires once per start.
            if (NotificationForWOl != null)
            {
                NotificationForWOl.Close();
            }
            NotificationForWOl = null;
            NotificationCloseTimer.IsEnabled = false;
        }

        /// <summary>
        /// Close the Screenshot Notification after 7 sec
        /// </summary>
        private void ScreenshotNotificationClose(object sender, EventArgs e)
        {
            // Same pattern as NotificationClose, but for the screenshot notification window and
            // its own timer.
            if (NotificationforScreenshot != null)
            {
                NotificationforScreenshot.Close();
            }
            NotificationforScreenshot = null;
            ScreenshotNCloseTimer.IsEnabled = false;
        }

        #endregion

        #region Intant Access Functionality
        /// <summary>
        /// Called from the event-wait thread, so all UI work goes through Dispatcher.Invoke. The
        /// first block loads the instant-access ID and decrypted key from the ini, shows them, and
        /// sets the ready-to-connect status. The second block shows or hides the sign-up and
        /// configure grids based on login state, role and service state.
        /// </summary>
        private void CallInstantChanges()
        {
            try
            {
               
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                    delegate ()
                {
                        m_instUsername = ini.Read("Username", "RegSettings Instant");
                        // The instant key is stored encrypted in the ini and is decrypted with
                        // AesHostKeyDecrypt before being shown in the key box.
                        m_instHostkey = RPCRegitryAPIs.AesHostKeyDecrypt(ini.Read("Access Password", "RegSettings Instant"));
                        sessionIDBox.Text = m_instUsername;
                        sessionHostKeyBox.Text = m_instHostkey;
                        ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                        RpcHostStatusColor = RTC;
                        StatusMessageText.Text = ObriTo.Properties.strings.String_ReadyToConnect;
                        StatusMessageImage.Source = new BitmapImage(new Uri(@"/Resources/secureicon.png", UriKind.Relative));
                        // generatedSessionID is taken from the box after it has been filled, so it
                        // matches the ID shown on screen.
                        generatedSessionID = sessionIDBox.Text;
                }));
                    RPCSuiteLog.WriteLogFile("RPCSuite : Instant Access : Enabled");
            }
            catch (System.ObjectDisposedException)
            {
                RPCSuiteLog.WriteLogFile("The Instant Access dialog was closed before the instant access ID was generated and a \"ObjectDisposedException\" was thrown .");
            }

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(
                          delegate ()
                          {
                              // Login is stored as the string "true". Any other value, including a
                              // missing one, shows the sign-up grid and hides the configure grid.
                              if (ini.Read("Login", "DesktopIconClick") == "true")
                              {
                                  SignUpNowGrid.Visibility = System.Windows.Visibility.Collapsed;
                                  if (App.IsUser || App.IsSuperAdmin)
                                  {
                                      // The product-name comparison picks ShowFreeTrialGrid for
                                      // one product and the variant without the configure grid for
                                      // every other product.
                                      if ("CalvaBex" == App.ProductName)
                                      {
                                          ShowFreeTrialGrid();
                                      }
                                      else
                                      {
                                          ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                          ShowFreeTrialWithoutConfigureGrid();
                                          RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid25");
                                      }
                                      // A running service of type "2" or "3" hides the configure
                                      // grid even after ShowFreeTrialGrid has run.
                                      if ((ini.Read("ServiceType", "General Settings").Trim() == "2"
                                              || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                              && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                      {
                                          ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                          ShowFreeTrialWithoutConfigureGrid();
                                          RPCSuiteLog.WriteLogFile("ShowFreeTrialWithoutConfigureGrid26");
                                      }

                                  }
                                  else
                                  {
                                      ConfigureNowGrid.Visibility = Visibility.Collapsed;
                                  }
                              }
                              else
                              {
                                  SignUpNowGrid.Visibility = System.Windows.Visibility.Visible;
                                  ConfigureNowGrid.Visibility = Visibility.Collapsed;
                              }


                              // The bottom margin of 34 leaves room for a visible sign-up or
                              // configure grid. The margin is set to zero only when both are
                              // hidden and ListGrid is not visible; otherwise it is left as it
                              // was.
                              if (SignUpNowGrid.Visibility == System.Windows.Visibility.Collapsed && ConfigureNowGrid.Visibility == System.Windows.Visibility.Collapsed)
                              {
                                  if (ListGrid.Visibility != System.Windows.Visibility.Visible)
                                      GroupHostListView.Margin = new Thickness(0, 0, 0, 0);
                              }
                              else
                              {
                                  GroupHostListView.Margin = new Thickness(0, 0, 0, 34);
                              }
                          }));


            

        }

        /// <summary>
        /// Background loop on Global\RPCSuite. Each signal refreshes the instant-access UI and sets
        /// the close-session button state. Exceptions inside the wait loop are logged and waiting
        /// goes on, while a ThreadAbortException ends the loop.
        /// </summary>
        private void OTAConfiguredFromwebReceiveEvent()
        {
            int Count = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle handle = null;
                    if (handle == null)
                    {
                        handle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCSuite");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("EndSession: Waiting");
                            handle.WaitOne();

                            RPCSuiteLog.WriteLogFile("EndSession Received");
                            CallInstantChanges();
                            ShowCancelOrRefreshButton(InstantSesssionState.CloseSession);
                            // The event is manual-reset, so without this Reset, WaitOne would
                            // return at once on the next pass and the loop would spin.
                            handle.Reset();

                        }
                        catch (ThreadAbortException)
                        {
                            handle.Close();
                            return;
                        }
                        catch (Exception ex)
                        {

                            RPCSuiteLog.WriteLogFile("Exception at OTAConfiguredFromwebReceiveEvent: " + ex.Message);
                        }

                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    Count++;
                    if (Count < 5)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Deletes the desktop .lnk files listed in the "ShortCut_&lt;username&gt;" section of
        /// HostDesc.ini, where each entry is "key=value" and the value is the shortcut name.
        /// Example: "AA=Office PC" removes Desktop\Office PC.lnk. Missing files are skipped, and an
        /// entry without '=' throws to the caller.
        /// </summary>
        private void RemoveShortcutList()
        {
            // This local ini shadows the class's ini field for the rest of the method.
            IniFile ini = new IniFile("RPCSettings.ini");
            string Username = ini.Read("Username", "DesktopIconClick");

            IniFileForUnicode iniUn = new IniFileForUnicode("HostDesc.ini");
            string[] KeyList = GetAllKeysInIniFileSection("ShortCut_" + Username, App.dataPath + "HostDesc.ini");

            for (int i = 0; i < KeyList.Count(); i++)
            {
                String[] KeyValue = KeyList[i].Split('=');
                string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + KeyValue[1] + ".lnk";
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);
            }
        }
        #endregion

        #region ARA Functionality
        /// <summary>
        /// Creates a desktop shortcut for the right-clicked host and records its name in the
        /// "ShortCut_&lt;username&gt;" section of HostDesc.ini, the section RemoveShortcutList
        /// reads. The out values from CheckAnylnkFileExistedWithSameMacid choose between replacing,
        /// reporting an existing name, or creating a new shortcut. Errors from creation are
        /// swallowed without a message.
        /// </summary>
        private void ContextMenuShortcut_Click(object sender, RoutedEventArgs e)
        {
            if (ContextMenuClickedItem != null)
            {
                bool isHostNameShortcut = false;
                bool isSameShortcut = false;
                String ExistedMatchingMacidShortName = String.Empty;
                bool IsNameAlreadyExisted = false;
                #region CheckMacidShortCutExisted
                CheckAnylnkFileExistedWithSameMacid(ContextMenuClickedItem.MachineID, "RA", out isHostNameShortcut, out isSameShortcut, out  ExistedMatchingMacidShortName);

                // When a shortcut for the same machine exists and a file named after the host is
                // already on the desktop, the user is asked whether to replace it. Choosing not to
                // replace returns without changes.
                if (isSameShortcut)
                {
                    if (System.IO.File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" + ContextMenuClickedItem.MachineName + ".lnk"))
                    {
                        IsNameAlreadyExisted = true;
                    }
                    if (IsNameAlreadyExisted)
                    {
                        ShortcutReplaceWindow shortcutWindow = new ShortcutReplaceWindow(ContextMenuClickedItem.MachineName);
                        shortcutWindow.Owner = this;
                        shortcutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The main window is dimmed to 0.3 opacity while the modal dialog is open
                        // and restored to 1 after it closes.
                        this.Opacity = 0.3;
                        shortcutWindow.ShowDialog();
                        shortcutWindow.Opacity = 1;
                        this.Opacity = 1;
                        if (shortcutWindow.bReplace == true)
                        {
                            try
                            {
                                CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ContextMenuClickedItem.MachineName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, bFT: false);
                                IniFileForUnicode hostNameIni = new IniFileForUnicode("HostDesc.ini");
                                hostNameIni.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is replaced");
                                return;
                            }
                            catch (Exception)
                            { }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("We have skipped shortcut replacement");
                            return;
                        }
                    }
                    // When the existing shortcut already has the host's name, replacement keeps
                    // that name after confirmation. No return follows a successful replace, but
                    // the creation block below is still skipped because isSameShortcut is true.
                    if (ExistedMatchingMacidShortName.ToString() == ContextMenuClickedItem.MachineName.ToString())
                    {
                        RPCSuiteLog.WriteLogFile("Shortcut is replacing");
                        ShortcutReplaceWindow shortcutWindow = new ShortcutReplaceWindow(ExistedMatchingMacidShortName);
                        shortcutWindow.Owner = this;
                        shortcutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this.Opacity = 0.3;
                        shortcutWindow.ShowDialog();
                        shortcutWindow.Opacity = 1;
                        this.Opacity = 1;
                        if (shortcutWindow.bReplace == true)
                        {
                            try
                            {
                                CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ExistedMatchingMacidShortName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, bFT: false);

                                IniFileForUnicode hostNameIni = new IniFileForUnicode("HostDesc.ini");
                                hostNameIni.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);
                                DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is replaced");

                            }
                            catch (Exception)
                            { }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("We have skipped shortcut replacement");
                            return;
                        }
                    }
                    else
                    {
                        // The existing shortcut has a different name, so a new one is created
                        // under the host name without asking.
                        RPCSuiteLog.WriteLogFile("Since existing shortcut name and Host description are different, so creating shortcut with host description");
                        try
                        {
                            CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ContextMenuClickedItem.MachineName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, bFT: false);
                            IniFileForUnicode hostNameIni = new IniFileForUnicode("HostDesc.ini");
                            hostNameIni.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);
                            DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is created");

                        }
                        catch (Exception)
                        { }
                    }
                }
                // In this case only a message is shown; no shortcut is created or recorded.
                if (isHostNameShortcut)
                {
                    DisplayGeneralMessage(" Shortcut is already existed with name " + ExistedMatchingMacidShortName);
                }

                #endregion

                #region CreateTriggeredShortCut
                // A new shortcut is created only when neither an existing machine shortcut nor a
                // host-name shortcut was reported.
                if (!isHostNameShortcut && !isSameShortcut)
                {
                    try
                    {
                        CreateDesktopShortCut(ContextMenuClickedItem.MachineOS.ToString(), ContextMenuClickedItem.MachineName, ContextMenuClickedItem.MachineID, ContextMenuClickedItem.UserTopic, bFT: false);
                        IniFileForUnicode hostNameIni = new IniFileForUnicode("HostDesc.ini");
                        hostNameIni.WriteUnicode(ContextMenuClickedItem.MachineID, ContextMenuClickedItem.MachineName, "ShortCut_" + Username);
                        DisplayGeneralMessage(ContextMenuClickedItem.MachineName + " Shortcut is created");

                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Needs the network. The rename dialog opens when AccountStatus is empty or not "S" and
        /// the trial-day count for the current user is not "0". Examples: "T" with "5" opens
        /// rename; "S", or "T" with "0", opens the upgrade box unless bPopupOpned is set.
        /// </summary>
        private void ContextMenuRename_Click(object sender, RoutedEventArgs e)
        {

            if (ContextMenuClickedItem != null)
            {
                if (!IsNetWorkAvailable())
                {
                    return;
                }
                string holdingItem = ContextMenuClickedItem.MachineName;
                string accountStatus = string.Empty;
                accountStatus = ini.Read("AccountStatus", "General Settings");
                string freeDaysCount = string.Empty;
                freeDaysCount = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));

                if (accountStatus != "S" || string.IsNullOrEmpty(accountStatus))
                {
                    if (!(freeDaysCount == "0"))
                    {

                        // The cloned host list is passed as a copy, or as null when the collection
                        // is null.
                        RenameHostWindow RenameHostWindow = new RenameHostWindow(ContextMenuClickedItem, ClonedObsColGrpHostListData?.ToList(), this);

                        if (this == null)
                        {
                            RenameHostWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else if (WindowState == WindowState.Minimized)
                        {
                            RenameHostWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            RenameHostWindow.Owner = this;
                            this.Opacity = 0.3;
                        }
                        else
                        {
                            RenameHostWindow.Owner = this;
                            RenameHostWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this.Opacity = 0.3;
                        }

                        bool res = RenameHostWindow.ShowDialog().Value;
                        this.Opacity = 1;
                        // Switching Topmost on and then off brings the main window to the front
                        // after the dialog closes without keeping it pinned above other windows.
                        this.Topmost = true;
                        this.Topmost = false;

                        return;
                    }
                }

                // The upgrade box is skipped while bPopupOpned is set; otherwise it opens modally
                // over the dimmed main window.
                if (!bPopupOpned)
                {
                    UpgradeBox UpgradeBox = new UpgradeBox(this);
                    UpgradeBox.Owner = this;
                    UpgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.Opacity = 0.3;
                    UpgradeBox.ShowDialog();
                    UpgradeBox.Opacity = 1;
                    this.Opacity = 1;
                }
            }
        }
        #endregion

    }
}
