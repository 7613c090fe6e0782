using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        private bool RemoteRenameFolderAsync(string oldName, string newName)
        {
            // For the web-socket link types the connection is checked before anything is sent, so
            // a dead link gives the message and false without entering the retry loop.
            if (App.connType == Constants.HTML5_WEBSOCKET || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
            {
                bool conn = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (!conn)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFolderAsync Websockcheck : " + conn.ToString());
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                    return false;
                }
            }
            // isCreated becomes true only on RENAME_SUCCESS. The clash, failure and exception
            // paths all return false.
            bool isCreated = false;
            // waitBeforeClose stays true for the whole request and retry loop and is cleared only
            // after it. The early return above leaves before it is set.
            waitBeforeClose = true;
            bool repeat = true;
            int Loopcount = 0;
            do
            {
                try
                {
                    // The request is one header byte (3 here, 2 for a file rename), then for each
                    // of the old and new name a 4-byte length followed by the name bytes. Both
                    // renames share this layout, so the remote side tells them apart only by this
                    // byte.
                    byte[] header = { 3 };
                    byte[] ondata = Encoding.UTF8.GetBytes(oldName);
                    // The length is the UTF-8 byte count, not the character count. A name of one
                    // "é" sends length 2, so sending newName.Length instead would cut multi-byte
                    // names short.
                    int oLen = ondata.Length;
                    // BitConverter uses the machine's byte order, little-endian on x86, so "a/b"
                    // (3 bytes) goes out as 03 00 00 00 followed by the name.
                    byte[] ondataLen = BitConverter.GetBytes(oLen);
                    // These sends must stay in this order: header, old length, old name, new
                    // length, new name. The reader on the other end expects them in that sequence.
                    SocketCommunication.GetInstance.Send(header, 1, 0);
                    SocketCommunication.GetInstance.Send(ondataLen, 4, 0);
                    SocketCommunication.GetInstance.Send(ondata, oLen, 0);
                    byte[] nndata = Encoding.UTF8.GetBytes(newName);
                    int nLen = nndata.Length;
                    byte[] nndataLen = BitConverter.GetBytes(nLen);
                    SocketCommunication.GetInstance.Send(nndataLen, 4, 0);
                    SocketCommunication.GetInstance.Send(nndata, nLen, 0);

                    byte[] response;
                    response = new byte[4];
                    // The reply is always a single 4-byte status read in the same byte order.
                    // Every branch below decides on this value alone.
                    SocketCommunication.GetInstance.Receive(ref response, 4, 0, 0, false);
                    int res = BitConverter.ToInt32(response, 0);
                    // The overwrite prompt is shown only when RemotefolderNewName is set. With it
                    // null or empty, a FILE_EXIST status falls through to the generic failure
                    // branch and its message box.
                    if (res == (int)Constants.FILE_EXIST && !(string.IsNullOrEmpty(RemotefolderNewName)))
                    {
                        bool? ShowYesNoNrunBL = CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1);
                        // A Yes answer only logs and sends nothing back. Any other answer,
                        // including a closed dialog that gives null, sends FILE_EXIST_NO.
                        if (ShowYesNoNrunBL == true)
                        {
                            RPCFTLog.WriteLogFile("This destination already contains a folder named :'" + newName + "   Rename operation ignored.");
                        }
                        else 
                        {
                            // No reply is read after this status is sent, and the method still
                            // returns false for this path.
                            byte[] FileExistNo = BitConverter.GetBytes((int)Constants.FILE_EXIST_NO);
                            SocketCommunication.GetInstance.Send(FileExistNo, 4, 0);
                        }
                    }
                    else if (res == (int)Constants.RENAME_SUCCESS)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: ["+oldName + " to " + newName +"]"); 
                        isCreated = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("RemoteRename Folder Failed: " + res.ToString());
                        // Only when hostOsType is "4" does status -8 get the permission message,
                        // which names the old path. Every other host type shows the generic
                        // message for all failure codes.
                        if (App.hostOsType == "4")
                        {
                            if (res == -8) // permission denied
                                CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + oldName, 1);
                            else
                                CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                        }
                        else
                        { 
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                        }
                    }
                    // Any status read from the link ends the loop, success or not, so a refused
                    // rename is never retried. Only the socket and disposed-object handlers below
                    // can repeat the request.
                    repeat = false;
                    IsFolderAndFileInEditMode = false;
                }
                catch (SocketException se)
                {
                    // Edit mode is cleared before the link is torn down, so the item leaves edit
                    // mode even if a retry follows.
                    IsFolderAndFileInEditMode = false;
                    // The pipe message that reports a network break is sent only outside a suite
                    // launch. In a suite launch the reconnect thread logic below takes its place.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105" + Constants.PipeSeperator + "network break down");
                        RPCFTLog.WriteLogFile("network break down....." + se.ToString());
                    }
                    // Only the link that matches the current connection type is closed: the raw
                    // socket handler for the old client types, the web socket for the HTML5 types.
                    if (App.connType == (Constants.OLD_CLIENT) || (App.connType == Constants.OLD_CLIENT_HTTPS))
                    {
                        if (handler != null)
                        {
                            handler.Shutdown(SocketShutdown.Both);
                            handler.Close();
                        }
                    }
                    else if (App.connType == Constants.HTML5_WEBSOCKET || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket Exception in RemoteRenameFolderAsync: " + se.ToString());
                    // Connectionestablished is cleared before the status text is updated and
                    // before any retry, so other code sees the link as down while reconnecting.
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                    // When Suite fails to reconnect due to network issues and later tries to reconnect it should be stoped in RPCFT viewer. Issue # 51341.
                    bool WebSocketConn = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + WebSocketConn.ToString());
                    }
                    // A suite reconnect thread is started only if the suite launched this viewer,
                    // no suite reconnect is in progress and the socket reports not connected.
                    if (App.suiteLaunch == true && App.SuiteReconnect == false && WebSocketConn == false)
                    {
                        // At most one reconnect thread runs at a time. A new one replaces the
                        // field only when none exists yet or the previous one has finished.
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + se.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + se.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                    // ExecuteWithDelay advances Loopcount and may clear repeat. When it returns
                    // true the retries are used up and the loop ends with isCreated still false.
                    if (ExecuteWithDelay(ref repeat, ref Loopcount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename Folder");
                        break;
                    }
                }
                catch (ObjectDisposedException ode)
                {
                    // This handler repeats the socket handler's steps for a disposed socket or web
                    // socket, so both failure kinds take the same reconnect and retry path. It
                    // does not clear IsFolderAndFileInEditMode.
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105" + Constants.PipeSeperator + "network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ode.ToString());
                    }
                    if (App.connType == (Constants.OLD_CLIENT) || (App.connType == Constants.OLD_CLIENT_HTTPS))
                    {
                        if (handler != null)
                        {
                            handler.Shutdown(SocketShutdown.Both);
                            handler.Close();
                        }
                    }
                    else if (App.connType == Constants.HTML5_WEBSOCKET || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile("Socket Exception in RemoteRenameFolderAsync: " + ode.ToString());
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                    // When Suite fails to reconnect due to network issues and later tries to reconnect it should be stoped in RPCFT viewer. Issue # 51341.
                    bool WebSocketConn1 = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + WebSocketConn1.ToString());
                    }
                    if (App.suiteLaunch == true && App.SuiteReconnect == false && WebSocketConn1 == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + ode.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + ode.ToString());
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                    if (ExecuteWithDelay(ref repeat, ref Loopcount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename Folder");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotrenametheRemotefolder, 1);
                    repeat = false;
                    IsFolderAndFileInEditMode = false;
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFolderAsync: " + ex.ToString());
                }
            }
            while (repeat);
            // Cleared on every path that reaches the loop's end, including the break after retries
            // run out.
            waitBeforeClose = false;
            return isCreated;
        }

        /// <summary>
        /// Same request and reply handling as the folder rename, with header byte 2 and the file
        /// message texts. This method never changes IsFolderAndFileInEditMode.
        /// </summary>
        private bool RemoteRenameFileAsync(string oldName, string newName)
        {
            if (App.connType == Constants.HTML5_WEBSOCKET || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
            {
                bool conn = SocketCommunication.GetInstance.CheckIfWebSock1Connected();
                if (!conn)
                {
                    RPCFTLog.WriteLogFile("RemoteRenameFileAsync Websockcheck : " + conn.ToString());
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                    return false;
                }
            }
            bool isCreated = false;
            waitBeforeClose = true;
            bool repeat = true;
            int Loopcount = 0;
            do
            {
                try
                {
                    byte[] header = { 2 };
                    byte[] ondata = Encoding.UTF8.GetBytes(oldName);
                    int oLen = ondata.Length;
                    byte[] ondataLen = BitConverter.GetBytes(oLen);
                    SocketCommunication.GetInstance.Send(header, 1, 0);
                    SocketCommunication.GetInstance.Send(ondataLen, 4, 0);
                    SocketCommunication.GetInstance.Send(ondata, oLen, 0);
                    byte[] nndata = Encoding.UTF8.GetBytes(newName);
                    int nLen = nndata.Length;
                    byte[] nndataLen = BitConverter.GetBytes(nLen);
                    SocketCommunication.GetInstance.Send(nndataLen, 4, 0);
                    SocketCommunication.GetInstance.Send(nndata, nLen, 0);

                    byte[] response;
                    response = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref response, 4, 0, 0, false);
                    int res = BitConverter.ToInt32(response, 0);
                    // The raw status is logged before any branch runs, so codes with no branch of
                    // their own still show in the log.
                    RPCFTLog.WriteLogFile("Remote Rename ack : " + res.ToString());
                    if (res == (int)Constants.FILE_EXIST && !(string.IsNullOrEmpty(RemotefolderNewName)))
                    {
                        bool? ShowYesNoNrunBL = CommonUtilityFunctions.ShowMsgBox(this, "An item with this name already exists in the path '" + newName.Trim() + "'", 1);
                        if (ShowYesNoNrunBL == true)
                        {
                            RPCFTLog.WriteLogFile(Properties.strings.Message_Thisdestinationalreadycontainsafilenamed + newName + "   " + Properties.strings.Message_Renameoperationignored);
                        }
                        else
                        {
                            byte[] FileExistNo = BitConverter.GetBytes((int)Constants.FILE_EXIST_NO);
                            SocketCommunication.GetInstance.Send(FileExistNo, 4, 0);
                        }
                    }
                    else if (res == (int)Constants.RENAME_SUCCESS)
                    {
                        RPCFTLog.WriteLogFile("Remote Rename Success for: [" + oldName + " to " + newName +"]");
                        isCreated = true;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Remote Rename File failed : " + res.ToString());
                        if (App.hostOsType == "4")
                        {
                            if (res == -8) // permission denied
                                CommonUtilityFunctions.ShowMsgBox(this, "Action could not be completed as you do not have the required permissions." + oldName, 1);
                            else
                                CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                        }
                        else
                        { 
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                        }
                    }
                    // A status from the link ends the loop here too. Only the two link-failure
                    // handlers below can repeat the send.
                    repeat = false;
                }
                catch (SocketException se)                
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105" + Constants.PipeSeperator + "network break down");
                        RPCFTLog.WriteLogFile("network break down....." + se.ToString());
                    }
                    if (App.connType == (Constants.OLD_CLIENT) || (App.connType == Constants.OLD_CLIENT_HTTPS))
                    {
                        if (handler != null)
                        {
                            handler.Shutdown(SocketShutdown.Both);
                            handler.Close();
                        }
                    }
                    else if (App.connType == Constants.HTML5_WEBSOCKET || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile(" Socket Exception in RemoteRenameFile.... " + se.ToString());
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                    // When Suite fails to reconnect due to network issues and later tries to reconnect it should be stoped in RPCFT viewer. Issue # 51341.
                    bool WebSocketConn = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + WebSocketConn.ToString());
                    }
                    if (App.suiteLaunch == true && App.SuiteReconnect == false && WebSocketConn == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                    // Retry ends when ExecuteWithDelay reports the attempts are used up.
                    if (ExecuteWithDelay(ref repeat, ref Loopcount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename File");
                        break;
                    }
                }
                catch (ObjectDisposedException ode)
                {
                    if (!App.suiteLaunch)
                    {
                        ClientPipe.WriteMessage("105" + Constants.PipeSeperator + "network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ode.ToString());
                    }
                    if (App.connType == (Constants.OLD_CLIENT) || (App.connType == Constants.OLD_CLIENT_HTTPS))
                    {
                        if (handler != null)
                        {
                            handler.Shutdown(SocketShutdown.Both);
                            handler.Close();
                        }
                    }
                    else if (App.connType == Constants.HTML5_WEBSOCKET || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                    {
                        if (webSock != null)
                        {
                            webSock.CloseConnection();
                        }
                    }
                    RPCFTLog.WriteLogFile(" Socket Exception in RemoteRenameFile.... " + ode.ToString());
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

                    // When Suite fails to reconnect due to network issues and later tries to reconnect it should be stoped in RPCFT viewer. Issue # 51341.
                    bool WebSocketConn1 = SocketCommunication.GetInstance.CheckIfConnected();
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + WebSocketConn1.ToString());
                    }
                    if (App.suiteLaunch == true && App.SuiteReconnect == false && WebSocketConn1 == false)
                    {
                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                    if (ExecuteWithDelay(ref repeat, ref Loopcount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Rename File");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_CouldnotRenametheRemoteFile, 1);
                    RPCFTLog.WriteLogFile("Exception in RemoteRenameFile.... " + ex.ToString());
                    repeat = false;
                }
            }
            while (repeat);
            waitBeforeClose = false;
            return isCreated;
        }

        /// <summary>
        /// Returns the number of decimal digits in len: 345 gives 3, 7 gives 1, and 0 gives 0
        /// because the loop body never runs.
        /// </summary>
        private int GetNoOfDigits(int len)
        {
            int digitCount = 0;
            int Deno = 1;
            int num = len;
            // num is rebuilt from len each pass and divided by a growing power of ten. The loop
            // runs one pass past the last digit: for 345 it sees 345, 34, 3, then 0.
            while (num != 0)
            {
                num = len;
                num /= Deno;
                digitCount++;
                Deno *= 10;
            }
            if (digitCount == 0)
            {
                return 0;
            }
            else
            {
                // The extra pass is taken off here, so 345 counts 4 passes and returns 3. A
                // negative value counts its digits the same way, giving 2 for -45.
                return digitCount - 1;
            }
        }
    }
}
