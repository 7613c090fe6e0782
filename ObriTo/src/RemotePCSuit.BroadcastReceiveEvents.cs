/*
 * Listens on named system-wide wait handles and reacts when another process or thread signals one.
 * Most handlers read a prepared message from the ini files and send it over webSockForHostList.
 * Others restart the web socket, update the UI or update the machine list. Each handler runs the
 * same loop. It opens its handle, blocks on WaitOne, resets the handle so the next wait blocks
 * again, does its work, and waits again. Creating a handle is retried up to five times with a
 * one-second pause, and a thread abort closes the handle and ends the loop. RetryPnoUpdate and
 * HDPnoUpdate turn comma-separated "url:latency" ini entries into a nearestServers JSON object for
 * CodecJson.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using ObriTo.Common;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using WebSocketClient;
using static System.Net.Mime.MediaTypeNames;
using System.Threading;
using System.Windows.Resources;
using System.Security.RightsManagement;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        /// <summary>
        /// Builds the nearestServers JSON from the "pno" entry at most once. RetryCounter counts
        /// every call. Counter stays 0 until an update succeeds, so an empty entry is read again on
        /// each later call, and the first call after a success disposes timer.
        /// </summary>
        public void RetryPnoUpdate()
        {
            // Incremented on every call, whether or not any update happens.
            RetryCounter += 1;
            // Counter is only raised after a successful update, so this branch runs until the
            // first non-empty pno list has been sent to CodecJson.
            if (Counter == 0)
            {
                // An empty or missing value skips the update and leaves Counter at 0, so the next
                // call tries again.
                string pnoList = ini.Read("pno", "RegSettings");
                if (!string.IsNullOrEmpty(pnoList))
                {
                    // Every comma-separated piece is used, including empty ones. An empty piece
                    // has no ':' part, so serverArray[1] throws and the update is abandoned.
                    string[] pnoArray = pnoList.Split(',');
                    int i = 1;
                    JObject finalJson = new JObject();
                    JObject nestedJson = new JObject();
                    foreach (string pno in pnoArray)
                    {
                        // Only the text before the first ':' becomes url, and the text after it
                        // must be the latency. For "hostA:40", url is "hostA" and latency is 40.
                        string[] serverArray = pno.Split(':');
                        JObject serverJson = new JObject();
                        serverJson["url"] = serverArray[0];
                        // Convert.ToInt32 throws FormatException on a non-numeric latency, which
                        // aborts the whole update before CodecJson is called.
                        serverJson["latency"] = Convert.ToInt32(serverArray[1]);
                        // Keys are numbered from 1 in list order. "hostA:40,hostB:15" gives
                        // server-1 = {url hostA, latency 40} and server-2 = {url hostB, latency
                        // 15}.
                        string Node = "server-" + i;
                        nestedJson[Node] = serverJson;
                        i++;
                    }
                    i = 1;
                    finalJson["nearestServers"] = nestedJson;
                    // preferredServer is written as an explicit JSON null next to the server list.
                    finalJson["preferredServer"] = null;
                    CodecJson.Instance.UpdateJsonProxySettingNearestServers(finalJson);
                    // Marks the update as done, so the next call goes to the else branch and
                    // disposes timer instead of rebuilding the JSON.
                    Counter++;
                }
            }
            else
            {
                // Reached on every call after the first successful update.
                timer.Dispose();
            }

        }

        /// <summary>
        /// Builds the same nearestServers JSON as RetryPnoUpdate, from the five entries hdpno1 to
        /// hdpno5 instead of one list. It runs on every call, with no counter or timer.
        /// </summary>
        public void HDPnoUpdate()
        {
            string hdpno1 = ini.Read("hdpno1", "RegSettings");
            string hdpno2 = ini.Read("hdpno2", "RegSettings");
            string hdpno3 = ini.Read("hdpno3", "RegSettings");
            string hdpno4 = ini.Read("hdpno4", "RegSettings");
            string hdpno5 = ini.Read("hdpno5", "RegSettings");
            // Joins the five values with commas, so an unset entry leaves an empty piece between
            // commas rather than removing a separator.
            string pnoList = hdpno1 + "," + hdpno2 + "," + hdpno3 + "," + hdpno4 + "," + hdpno5;
            RPCSuiteLog.WriteLogFile("Codec :HDPnoUpdate  hit");
            if (!string.IsNullOrEmpty(pnoList))
            {
                string[] pnoArray = pnoList.Split(',');
                int i = 1;
                JObject finalJson = new JObject();
                JObject nestedJson = new JObject();
                foreach (string pno in pnoArray)
                {
                    // Skips the empty pieces left by unset hdpno entries, so server numbering
                    // stays contiguous. With hdpno1 = "hostA:5", hdpno2 empty and hdpno3 =
                    // "hostB:9", the result is server-1 = hostA and server-2 = hostB.
                    if (!string.IsNullOrEmpty(pno))
                    {
                        string[] serverArray = pno.Split(':');
                        JObject serverJson = new JObject();
                        serverJson["url"] = serverArray[0];
                        serverJson["latency"] = Convert.ToInt32(serverArray[1]);
                        // i only advances for non-empty entries, so at most server-1 to server-5
                        // are produced.
                        string Node = "server-" + i;
                        nestedJson[Node] = serverJson;
                        i++;
                    }
                }
                i = 1;
                finalJson["nearestServers"] = nestedJson;
                finalJson["preferredServer"] = null;
                CodecJson.Instance.UpdateJsonProxySettingNearestServers(finalJson);
            }
        }

        /// <summary>
        /// Waits for the global RestartWebSocketEvent signal. Each time it is set, it replaces any
        /// running RestartWebSocketThread with a new one that calls RestartWebSocket(false).
        /// </summary>
        private void RestartWebSocketEvent()
        {
            // Counts failures to create or open the handle. The outer loop gives up after the
            // fifth.
            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        // A named EventWaitHandle opens the existing event if another process
                        // already created it under this name, or creates it otherwise. It starts
                        // unsignalled and stays signalled after Set until Reset is called. The
                        // Global\ prefix puts the name in the namespace shared by all sessions.
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RestartWebSocketEvent");
                    }
                    // Inner loop serves one signal per pass. Ordinary exceptions are logged and
                    // the loop keeps waiting on the same handle.
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RestartWebSocketEvent: Waiting");
                            // Blocks this thread with no timeout until another party sets the
                            // event.
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("RestartWebSocketEvent Received");
                            // The event is manual-reset, so without this Reset every later WaitOne
                            // would return at once and the restart would repeat in a tight loop.
                            dataSentEvent.Reset();
                            RPCSuiteLog.WriteLogFile("Receive group_update from broker - restarting Websocket");
                            try
                            {
                                // Aborts a restart that is still running, so that the field only
                                // ever refers to one live restart thread.
                                if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                                {
                                    RestartWebSocketThread.Abort();
                                }
                                // The restart runs on its own thread, so this listener returns to
                                // WaitOne at once, and RestartWebSocketThread keeps the reference
                                // for the next abort.
                                RestartWebSocketThread = new Thread(() => RestartWebSocket(false));
                                // The apartment state must be set before Start. RestartWebSocket
                                // runs in a single-threaded apartment.
                                RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                                RestartWebSocketThread.Start();

                            }
                            catch (Exception e) { RPCSuiteLog.WriteLogFile("Exception @ group_update case [" + e.ToString() + "]"); }
                        }
                        catch (ThreadAbortException)
                        {
                            // On abort the handle is closed before leaving. The runtime raises the
                            // abort again at the end of this catch, so the outer catch also runs.
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RestartWebSocketEvent: " + eWhileLoop.Message);
                        }
                    }
                    // Reached only after the inner loop breaks on abort, and ends the method
                    // rather than recreating the handle.
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    // Waits one second before retrying handle creation. iExceptionCount 1 to 4
                    // continues and 5 breaks, so there are at most five attempts.
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating RestartWebSocketEvent (" + iExceptionCount + ") at RestartWebSocketEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }

        }

        /// <summary>
        /// Waits on Global\RPCAccountUpgrade. On each signal it refreshes the user type, clears
        /// FreeTrailDays, hides the four trial and upgrade grids, and restarts the web socket the
        /// same way as RestartWebSocketEvent.
        /// </summary>
        private void UpgaredInfo_ReceiveEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCAccountUpgrade");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("UpgradeInfo : Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("UpgradeInfo : Received");
                            dataSentEvent.Reset();
                            // Runs on this listener thread before the UI is touched.
                            GetUserType();
                            string myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            // Writes an empty string to the FreeTrailDays entry read from the
                            // account value in myPrsnlEmail.
                            ini.Write("FreeTrailDays", string.Empty, myPrsnlEmail);

                            // The grids belong to the UI thread, so they are changed through the
                            // Dispatcher. Invoke blocks until that work finishes. If there is no
                            // current Application or Dispatcher, the ?. operators skip the UI
                            // update and the restart still happens.
                            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                FreeTrialWithoutConfigureGrid.Visibility = Visibility.Hidden;
                                FreeTrialGrid.Visibility = Visibility.Hidden;
                                UpgradeGrid.Visibility = Visibility.Hidden;
                                ConfigureNowGrid.Visibility = Visibility.Hidden;

                            });

                            // Same single-restart rule as in RestartWebSocketEvent: a running
                            // restart thread is aborted before a new STA thread is started.
                            if (RestartWebSocketThread != null && RestartWebSocketThread.IsAlive)
                            {
                                RestartWebSocketThread.Abort();
                            }
                            RestartWebSocketThread = new Thread(() => RestartWebSocket(false));
                            RestartWebSocketThread.SetApartmentState(ApartmentState.STA);
                            RestartWebSocketThread.Start();

                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at UpgaredInfo_ReceiveEvent: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating end session event (" + iExceptionCount + ") at UpgaredInfo_ReceiveEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }

        }

        /// <summary>
        /// Waits on Global\RPCDeleteGroupSuite and forwards the stored "Delete Group Broadcast"
        /// message over webSockForHostList. The message is looked up by the account value read from
        /// DesktopIconClick.
        /// </summary>
        private void DeleteGroupBroadcastEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCDeleteGroupSuite");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("DeleteGroupEvent: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("DeleteGroupEvent Received");
                            dataSentEvent.Reset();
                            string myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            // The message is prepared elsewhere and stored in the ini before the
                            // event is set. This handler only reads and sends it.
                            string obj = ini.Read(myPrsnlEmail, "Delete Group Broadcast");
                            // With no socket, the message is only logged as unsent. The signal has
                            // already been reset, so it is not retried.
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                RPCSuiteLog.WriteLogFile("Delete Group Broadcast msg sent - ");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Delete Group Broadcast Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Delete Group Broadcast: " + eWhileLoop.ToString());
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating  Delete Group Broadcast event (" + iExceptionCount + ") at DeleteGroupBroadcastEvent: " + e.ToString());
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }

        }

        /// <summary>
        /// Same flow as DeleteGroupBroadcastEvent, for Global\RPCRenameGroupSuite and the "Rename
        /// Group Broadcast" entry.
        /// </summary>
        private void RenameGroupBroadcastEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameGroupSuite");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RenameGroupEvent: Waiting");
                            dataSentEvent.WaitOne();
                            // The log text says AddGroupEvent although this handler serves the
                            // rename-group event, so logs from the two handlers look alike.
                            RPCSuiteLog.WriteLogFile("AddGroupEvent Received");
                            dataSentEvent.Reset();
                            string myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            string obj = ini.Read(myPrsnlEmail, "Rename Group Broadcast");

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                RPCSuiteLog.WriteLogFile("Rename Group Broadcast msg sent - ");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Rename Group Broadcast Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Rename Group Broadcast: " + eWhileLoop.ToString());
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating  Rename Group Broadcast event (" + iExceptionCount + ") at RenameGroupBroadcastEvent: " + e.ToString());
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }

        }

        /// <summary>
        /// Same flow as DeleteGroupBroadcastEvent, for Global\RPCAddGroupSuite and the "Add Group
        /// Broadcast" entry.
        /// </summary>
        private void AddGroupBroadcastEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCAddGroupSuite");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("AddGroupEvent: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("AddGroupEvent Received");
                            dataSentEvent.Reset();
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            var obj = ini.Read(myPrsnlEmail, "Add Group Broadcast");


                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                RPCSuiteLog.WriteLogFile("Add Group Broadcast msg sent - ");
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Add Group Broadcast Unsuccessful as Socket was null");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Add Group Broadcast: " + eWhileLoop.ToString());
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating  Add Group Broadcast event (" + iExceptionCount + ") at AddGroupBroadcastEvent: " + e.ToString());
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }

        }

        /// <summary>
        /// Waits on Global\RPCRemoveBackupAgent and sends the stored remove-backup-agent message
        /// over webSockForHostList. Its log messages use the "Rename" wording.
        /// </summary>
        private void RemoveBackupAgentReceiveEvent()
        {
            int iExceptionCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoveBackupAgent");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Remove BackupAgent Event: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("Remove BackupAgent Event Received");
                            dataSentEvent.Reset();

                            string settingsIniPath = "RPCSettings.ini";
                            IniFile settingsIni = new IniFile(settingsIniPath);
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            // The arguments are the other way round from most handlers here:
                            // "RemoveBackupAgent" comes first and the account value second.
                            var obj = ini.Read("RemoveBackupAgent", myPrsnlEmail);

                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                // Pauses 100 ms after sending before the loop goes back to
                                // waiting.
                                System.Threading.Thread.Sleep(100);

                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Rename Unsuccessful as Socket was null");

                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Rename: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating Rename event (" + iExceptionCount + ") at RenameHostReceiveEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Waits on Global\RPCRenameHost and sends two messages in order. The first is the rename
        /// broadcast from HostDesc.ini, read with the Unicode reader, and the second is the "Rename
        /// flag5" entry from the main ini.
        /// </summary>
        private void RenameHostReceiveEvent()
        {
            int iExceptionCount = 0;

            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRenameHost");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Rename: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("Rename Received");
                            dataSentEvent.Reset();
                            string nameIniPath = "HostDesc.ini";
                            // HostDesc.ini is read through IniFileForUnicode, not ini, which is
                            // the path for the rename text.
                            IniFileForUnicode nameIni = new IniFileForUnicode(nameIniPath);
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            // The account value from the main ini selects the entry in
                            // HostDesc.ini.
                            var obj = nameIni.ReadUnicodeData(myPrsnlEmail, "Rename Broadcast");
                            var myPrsnlEmail1 = ini.Read("Username", "DesktopIconClick");
                            var flag5 = ini.Read(myPrsnlEmail1, "Rename flag5");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                // Inserts 100 ms between the rename broadcast and the flag5
                                // message, so the rename is sent first.
                                System.Threading.Thread.Sleep(100);

                                // Sent on the same socket right after the rename. If the first
                                // SendData throws, this is skipped and the exception is logged.
                                webSockForHostList.SendData(flag5);

                                RPCSuiteLog.WriteLogFile("Rename success: msg - " + obj);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Rename Unsuccessful as Socket was null");

                            }

                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at Rename: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating Rename event (" + iExceptionCount + ") at RenameHostReceiveEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Waits on Global\RPCMessageToHost and forwards the stored "MessageTo Broadcast" text over
        /// webSockForHostList. The full message is logged on success.
        /// </summary>
        private void SendMessageToHostEvent()
        {
            int iExceptionCount = 0;
            // Logged once per thread start, before the first attempt to create the handle.
            RPCSuiteLog.WriteLogFile("SendMessageToHostEvent Start");
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCMessageToHost");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("MessageTo: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("MessageTo Received");
                            dataSentEvent.Reset();
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            var obj = ini.Read(myPrsnlEmail, "MessageTo Broadcast");
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                RPCSuiteLog.WriteLogFile("MessageTo success: msg - " + obj);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("MessageTo Unsuccessful as Socket was null");

                            }

                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at MessageTo: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    // Unlike the other handlers, failures to create the handle are not logged. The
                    // five-attempt, one-second retry is the same.
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Waits on Global\RPCRemoveHost, marks the computer as removed, and sends the "Remove
        /// Host" and "Remove Host Broadcast" messages in that order.
        /// </summary>
        private void RemoveHostReceiveEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCRemoveHost");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("RemoveHost: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("RemoveHost Received");
                            dataSentEvent.Reset();
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            var obj = ini.Read(myPrsnlEmail, "Remove Host");
                            // Both entries are read before anything is sent, so a missing entry is
                            // sent as whatever ini.Read returns for it.
                            var obj1 = ini.Read(myPrsnlEmail, "Remove Host Broadcast");


                            // Set before the socket check, so the flag is true even when nothing
                            // can be sent.
                            IsComputerRemoved = true;
                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);
                                webSockForHostList.SendData(obj1);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Unable to remove, try after some time");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at RemoveHostReceiveEvent: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating remove event (" + iExceptionCount + ") at RemoveHostReceiveEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Waits on Global\MachineRemovedFromViewer and sends the "MachineRemoved Broadcast"
        /// message. If webSockForHostList is null, it falls back to a temporary socket.
        /// </summary>
        private void MachineRemovedFromViewerReceiveEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\MachineRemovedFromViewer");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("MachineRemovedFromViewerEvent: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("MachineRemovedFromViewerEvent Received");
                            dataSentEvent.Reset();
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            var obj = ini.Read(myPrsnlEmail, "MachineRemoved Broadcast");
                            RPCSuiteLog.WriteLogFile("removeHost From ViewerMessage " + obj);
                            if (webSockForHostList != null)
                            {
                                // When the socket exists but is not connected, nothing is sent and
                                // nothing is logged, and the handler goes back to waiting.
                                if (webSockForHostList.isConnected)
                                {
                                    webSockForHostList.SendData(obj);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Falls back to a short-lived socket made by
                                    // CreateTempWebSocket with the "_delete" argument. It is used
                                    // only if that call returns a connected client.
                                    WebSocketClient.RPCWebSocketClient webSocketClient = CommonUtilityFunctions.CreateTempWebSocket("_delete");
                                    if (webSocketClient != null)
                                    {
                                        if (webSocketClient.isConnected)
                                        {
                                            webSocketClient.SendData(obj);
                                            // Waits one second after sending before closing the
                                            // temporary connection, giving the send time to go
                                            // out.
                                            System.Threading.Thread.Sleep(1000);
                                            webSocketClient.CloseConnection();
                                            webSocketClient = null;
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                }
                                // Written whenever webSockForHostList is null, even if the
                                // temporary socket sent the message. Any exception from the
                                // fallback is discarded before this point.
                                RPCSuiteLog.WriteLogFile("Unable to remove host from viewer, try after some time");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at MachineRemovedFromViewerReceiveEvent: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating remove host from viewer event (" + iExceptionCount + ") at MachineRemovedFromViewerReceiveEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Waits on Global\RPCMachineRemoved, reads the "MachineRemoved" value stored under the
        /// account, and passes it to RemoveMachineFromListForRemoveComputer. Nothing is sent on the
        /// socket.
        /// </summary>
        private void MachineRemovedFromServiceReceiveEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCMachineRemoved");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("MachineRemovedFromHostEvent: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("MachineRemovedFromHostEvent Received");
                            dataSentEvent.Reset();
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            // Arguments are in the same order as in RemoveBackupAgentReceiveEvent:
                            // "MachineRemoved" first, account value second.
                            var machineRemoved = ini.Read("MachineRemoved", myPrsnlEmail);
                            RPCSuiteLog.WriteLogFile("removeHostFromConfiguredMachine [" + machineRemoved + "]");
                            if (!string.IsNullOrEmpty(machineRemoved))
                            {
                                // Failures in the list update are caught here and logged with the
                                // full exception, so a bad value never reaches the inner loop's
                                // handler.
                                try { RemoveMachineFromListForRemoveComputer(machineRemoved); }
                                catch (Exception e) { RPCSuiteLog.WriteLogFile("E @ MachineRemovedFromServiceReceiveEvent While Parsing Json [" + e.ToString() + "]"); }
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("MachineRemoved string is null in ini");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at MachineRemovedFromServiceReceiveEvent: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating remove host from configured Machine event (" + iExceptionCount + ") at MachineRemovedFromServiceReceiveEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Waits on Global\RPCChangePKey and forwards the stored "Change Personal Key" message over
        /// webSockForHostList.
        /// </summary>
        private void WaitForPersonalKeyChangeEvent()
        {

            int iExceptionCount = 0;
            while (true)
            {
                try
                {
                    EventWaitHandle dataSentEvent = null;

                    if (dataSentEvent == null)
                    {
                        dataSentEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCChangePKey");
                    }
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("Change Key: Waiting");
                            dataSentEvent.WaitOne();
                            RPCSuiteLog.WriteLogFile("Change Key Received");
                            dataSentEvent.Reset();
                            var myPrsnlEmail = ini.Read("Username", "DesktopIconClick");
                            // The message text comes only from the ini entry. This handler does
                            // not build or check it, and sends it as read.
                            var obj = ini.Read(myPrsnlEmail, "Change Personal Key");


                            if (webSockForHostList != null)
                            {
                                webSockForHostList.SendData(obj);

                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("Unable to change personal key, try after some time");
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            dataSentEvent.Close();
                            break;
                        }
                        catch (Exception eWhileLoop)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForPersonalKeyChangeEvent: " + eWhileLoop.Message);
                        }
                    }
                    break;
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Thread.Sleep(1000);
                    iExceptionCount++;
                    RPCSuiteLog.WriteLogFile("Exception while creating change personal key event (" + iExceptionCount + ") at WaitForPersonalKeyChangeEvent: " + e.Message);
                    if (iExceptionCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }
    }
}
