/*
 * Runs the file-transfer browser window's local pane and its connection upkeep. A background wait
 * on a named system-wide event stops a running transfer on the UI thread. The stop is sent to the
 * peer over the channel App.connType selects, a second LAN socket or a websocket, and the worker
 * thread is aborted instead when that channel is down. Local-pane handlers move between folders
 * and show or hide context-menu items by selection count. Handshake helpers send path and version
 * data through the SocketCommunication singleton and read 4-byte replies, and keep-alive threads
 * send one byte per minute while App.IsFTUIOpen holds.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Shapes;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Net.Sockets;
using ObbeZa.Properties;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Media.Effects;
using Odyssey.Controls;
using WebSocketClient_Con2;
using System.Windows.Controls.Primitives;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Meant to run on its own thread, because WaitOne blocks until the named event is
        /// signalled. The outer loop retries creating the event, and the inner loop handles one
        /// signal per pass. The method returns only on ThreadAbortException or after the fifth
        /// failed attempt to create the event.
        /// </summary>
        void StopFileTransferEvent()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // The Global\ prefix plus App.uniqueid names a handle visible across sessions,
                    // so another process can signal it. If the name already exists, the
                    // constructor opens that event instead of creating a new one. Any failure here
                    // goes to the retry catch below.
                    EventWaitHandle evt = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\StopFileTransfer" + App.uniqueid);
                    while (true)
                    {
                        try
                        {
                            evt.WaitOne();
                            // A manual-reset event stays signalled after WaitOne returns. Without
                            // this Reset the next WaitOne would return at once, and the stop
                            // handler would run again on every pass.
                            evt.Reset();
                            // Invoke blocks this thread until StopFileTransferProgressbar finishes
                            // on the UI thread. A signal that arrives meanwhile is picked up by
                            // the next WaitOne.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                StopFileTransferProgressbar();
                            }));
                        }
                        catch (ThreadAbortException)
                        {
                            // Closing the handle and breaking ends the inner loop, and the break
                            // that follows then leaves the outer loop, so the thread exits.
                            evt.Close();
                            break;
                        }
                        catch (Exception e)
                        {
                            // Any other failure is only logged, and the loop goes back to waiting
                            // on the same handle.
                            RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception at StopFileTransferEvent: " + e.Message);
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
                    // Each failure waits one second before the next try. retryCount goes 1, 2, 3,
                    // 4 and continues each time; at 5 the loop breaks, so at most five creation
                    // attempts are made.
                    Thread.Sleep(1000);
                    retryCount = retryCount + 1;
                    RPCFTLog.WriteLogFile("StopFileTransferEvent : Exception while creating  event (" + retryCount + ") at WaitForWindowCloseEvent: " + e.Message);
                    if (retryCount < 5)
                        continue;
                    else
                        break;
                }
            }
        }


        /// <summary>
        /// Runs on the UI thread. It acts only while neither App.stopFT nor App.H2VStop is set, so
        /// a stop already in progress is not sent twice. In that case it only shows a short wait
        /// cursor as feedback. Every other path first makes both panes and both refresh buttons
        /// clickable again.
        /// </summary>
        void StopFileTransferProgressbar()
        {
            if (!App.stopFT && !App.H2VStop)
            {
                try
                {
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;
                    RPCFTLog.WriteLogFile("FileTransfer aborted by user");
                    // Host-to-viewer: App.H2VStop is set only after the stop byte is actually
                    // sent. When the channel exists but is disconnected, HostToViewerThread is
                    // aborted instead. When the socket object is null, only the panes are
                    // unlocked.
                    if (HostToViewer)
                    {
                        if (App.connType == Constants.OLD_CLIENT || App.connType == Constants.OLD_CLIENT_HTTPS)
                        {
                            if (LANSecondSocket != null)
                            {
                                if (LANSecondSocket.Connected)
                                {
                                    App.H2VStop = true;
                                    // The one-byte value 45 goes out on the second LAN socket. The
                                    // websocket branches send the same number as the decimal
                                    // string "45".
                                    byte[] abort = new byte[1];
                                    abort[0] = 45;
                                    LANSecondSocket.Send(abort, 1, SocketFlags.None);
                                    RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                                }
                                else
                                {
                                    if (HostToViewerThread != null)
                                    {
                                        if (HostToViewerThread.IsAlive)
                                        {
                                            HostToViewerThread.Abort();
                                            UpdateButtonVisibility();
                                        }
                                    }
                                }
                            }
                        }
                        else if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
                        {
                            if (webSock != null)
                            {
                                if (webSock.isConnected)
                                {
                                    App.H2VStop = true;
                                    // Holding _lockWebsockStringSendObject keeps this send from
                                    // interleaving with other string sends that take the same lock
                                    // on webSock.
                                    lock ( _lockWebsockStringSendObject )
                                    {
                                        webSock.SendData(45.ToString());
                                        RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                                    }
                                }
                                else
                                {
                                    if (HostToViewerThread != null)
                                    {
                                        if (HostToViewerThread.IsAlive)
                                        {
                                            HostToViewerThread.Abort();
                                            UpdateButtonVisibility();
                                        }
                                    }
                                }
                            }
                            // Written for both websocket connection types, whether or not anything
                            // was sent.
                            RPCFTLog.WriteLogFile("websock connection");

                        }
                    }
                    else if (ViewerToHost)
                    {
                        // Viewer-to-host: unlike the host-to-viewer branch, App.stopFT is set
                        // before any send is tried and whatever the connection state is. The stop
                        // value is then sent on whichever channel is connected.
                        RPCFTLog.WriteLogFile("V2H FileTransfer aborted by user");
                        App.stopFT = true;
                        if (App.connType == Constants.OLD_CLIENT || App.connType == Constants.OLD_CLIENT_HTTPS)
                        {
                            if (LANSecondSocket != null && LANSecondSocket.Connected)
                            {
                                byte[] abort = new byte[1];
                                abort[0] = 45;
                                LANSecondSocket.Send(abort, 1, SocketFlags.None);
                                RPCFTLog.WriteLogFile("LAN: V2H FileTransfer aborted by user");
                            }
                        }
                        else if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
                        {
                            if (webSock != null && webSock.isConnected)
                            {
                                lock (_lockWebsockStringSendObject)
                                {
                                    webSock.SendData(45.ToString());
                                    RPCFTLog.WriteLogFile("WS: V2H FileTransfer aborted by user");
                                }
                            }
                        }
                        // If SocketCommunication reports no connection, the peer cannot have
                        // received the stop. The local ft worker is then aborted directly, and the
                        // buttons are refreshed to match.
                        if (!SocketCommunication.GetInstance.CheckIfConnected() && ft != null)
                        {
                            ft.AbortThread();
                            UpdateButtonVisibility();
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("UNKNOWN Stop.");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in Stop_Click " + ex.ToString());
                }
            }
            else
            {
                // The wait cursor is set and reset within this one UI-thread call, with a 100 ms
                // sleep in between.
                Mouse.OverrideCursor = Cursors.Wait;
                Thread.Sleep(100);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Each websocket is closed only if it reports itself connected; webSock2 is checked
        /// through isConnected_Con2. Each close sits in its own try, so a failure on the first does
        /// not stop the second. All exceptions are dropped without logging.
        /// </summary>
        public void CloseExistingWebSockets()
        {
            try
            {
                if (webSock != null)
                {
                    if (webSock.isConnected)
                    {
                        try
                        {
                            webSock.CloseConnection();
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                if (webSock2 != null)
                {
                    if (webSock2.isConnected_Con2)
                    {
                        try
                        {
                            webSock2.CloseConnection();
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }



        private void LocalRefresh_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // "Computer" is the header text used for the drive list. There the source path becomes
            // "\" and nothing is re-listed. For any other header the header text becomes the
            // source path and is listed again.
            if (LeftHeader.Text.ToString() == "Computer")
            {
                RPCConstants.LeftSourcePath = @"\";
            }
            else
            {
                RPCConstants.LeftSourcePath = LeftHeader.Text.ToString();
                RefreshFolderListing(LeftHeader.Text.ToString());
            }
            RPCFTLog.WriteLogFile("Local Refreshed...Path :[" + RPCConstants.LeftSourcePath + "]");
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void RightBar_PopulateItems(object sender, BreadcrumbItemEventArgs e)
        {
        }

        private void RightBar_BreadcrumbItemDropDownOpened(object sender, BreadcrumbItemEventArgs e)
        {
        }

        private void LeftFolderListing_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click clears LeftEdit before the context menu opens.
            LeftEdit = false;
        }

        // 47376: "Rename" is visible on multiple files
        private void LeftFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // On the drive list the menu is suppressed by marking the event handled. Delete
            // visibility is still set further down.
            if (LeftHeader.Text.ToString() == "Computer")
            {
                e.Handled = true;
            }

            if (IsRightClickOnheader)
            {
                RightNewFolder.Visibility = Visibility.Collapsed;

                e.Handled = true;
            }
            else
            {
                // Rename needs exactly one selected item. Delete, set below, needs one or more, so
                // two selected files show Delete but not Rename.
                if (LeftFolderListing.SelectedItems.Count == 1)
                {
                    LeftRename.Visibility = Visibility.Visible;
                }
                else
                {
                    LeftRename.Visibility = Visibility.Collapsed;
                }
            }

            if (LeftFolderListing.SelectedItems.Count > 0)
            {
                LeftDelete.Visibility = Visibility.Visible;
            }
            else
            {
                LeftDelete.Visibility = Visibility.Collapsed;
            }
        }

        private void RightFolderListing_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Same rules as the left pane's menu, plus New Folder: it is hidden and the menu
            // suppressed for a header click, and shown otherwise.
            if (RightHeader.Text.ToString() == "Computer")
            {
                e.Handled = true;
            }
            if (IsRightClickOnheader)
            {
                RightNewFolder.Visibility = Visibility.Collapsed;

                e.Handled = true;
            }
            else
            {
                RightNewFolder.Visibility = Visibility.Visible;
            }

            if (RightFolderListing.SelectedItems.Count == 1)
            {
                RightRename.Visibility = Visibility.Visible;
            }
            else
            {
                RightRename.Visibility = Visibility.Collapsed;
            }

            if (RightFolderListing.SelectedItems.Count > 0)
            {
                RightDelete.Visibility = Visibility.Visible;
            }
            else
            {
                RightDelete.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Returns the local pane to the drive list. Home, Up, New Folder and Delete are then
        /// disabled and dimmed to 0.5 opacity, since none of them applies at that level. Invoke
        /// from the UI thread runs the block inline.
        /// </summary>
        private void LocalHome_Click(object sender, RoutedEventArgs e)
        {
            PopulateFolders("Computer");
            this.Dispatcher.Invoke(new Action(() =>
            {
                LocalHome.IsEnabled = false;
                LocalHome.Opacity = 0.5;
                LocalFolderUp.IsEnabled = false;
                LocalFolderUp.Opacity = 0.5;
                LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                LeftTopPanelDeleteBtn.Opacity = 0.5;
                LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                LeftTopPanelDeleteBtn.IsEnabled = false;
                UpdateProgress("");
            }));

        }

        private void EnumerateExistingFolders(string sLocPath)
        {
            string existingfolderpath = sLocPath;
            try
            {
                // Drops the last backslash segment until the path exists or no backslash is left.
                // For example, if only C:\a exists, "C:\a\b\c" becomes "C:\a\b" and then "C:\a",
                // which is listed. If nothing below the drive exists, trimming reaches "C:", which
                // has no backslash, and the drive list is shown.
                while (!System.IO.Directory.Exists(existingfolderpath) && existingfolderpath.Contains("\\"))
                {
                    existingfolderpath = existingfolderpath.Substring(0, existingfolderpath.LastIndexOf('\\'));
                }

                if (existingfolderpath.Contains('\\'))
                {
                    EnumerateFolder(existingfolderpath);
                }
                else
                {
                    PopulateFolders("Computer");
                }
            }
            catch (Exception e)
            {
                // A null path fails on Directory.Exists or Contains and ends up logged here.
                RPCFTLog.WriteLogFile("FT-Initiator : Exception EnumerateExistingFolders : " + e?.ToString());
            }

        }

        /// <summary>
        /// Points the remote pane at sPath and sends it to the peer. Returns true only when the
        /// 4-byte reply equals 92; any exception returns false. The header, RightSourcePath and
        /// button states change before the handshake, so they stay changed even when it fails.
        /// </summary>
        private bool SendInitialPath(string sPath)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RightHeader.Text = sPath;
                    RPCConstants.RightSourcePath = RightHeader.Text.Trim();
                    RemoteHome.IsEnabled = true;
                    RemoteHome.Opacity = 1;
                    RemoteFolderUp.IsEnabled = true;
                    RemoteFolderUp.Opacity = 1;
                    RightTopPanelCreateNewFolderBtn.IsEnabled = true;
                    RightTopPanelCreateNewFolderBtn.Opacity = 1;
                    // Remote Delete starts disabled and dimmed, even though the other remote
                    // navigation buttons are enabled.
                    RightTopPanelDeleteBtn.IsEnabled = false;
                    RightTopPanelDeleteBtn.Opacity = 0.5;

                }));

                try
                {
                    byte[] buf = new byte[1];
                    buf[0] = 91;

                    RPCFTLog.WriteLogFile("RPC_FT_SEND_INITIALPATH : " + buf[0]);

                    // Wire format: the single byte 91, then the UTF-8 byte count as a 4-byte
                    // BitConverter integer, then the bytes. BitConverter uses machine byte order,
                    // which is little-endian on x86 and x64. For example, "D:\Docs" is 7 bytes,
                    // sent as 07 00 00 00 and then the 7 path bytes.
                    byte[] PathBytes = Encoding.UTF8.GetBytes(sPath);
                    byte[] PackLen = BitConverter.GetBytes(PathBytes.Length);

                    SocketCommunication.GetInstance.Send(buf, 1, 0);
                    SocketCommunication.GetInstance.Send(PackLen, 4, 0);
                    SocketCommunication.GetInstance.Send(PathBytes, PathBytes.Length, 0);
                }
                catch (Exception e)
                {
                    // A send failure is only logged. The code still goes on to wait for the 4-byte
                    // reply below.
                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendInitialPath : " + e?.ToString());
                }


                byte[] ackBuf = new byte[4];
                SocketCommunication.GetInstance.Receive(ref ackBuf, 4, 0, 0);
                int iAck = BitConverter.ToInt32(ackBuf, 0);

                RPCFTLog.WriteLogFile("RPC_FT_SEND_INITIALPATH Ack : " + iAck);
                if (iAck == 92)
                    return true;
                else
                    return false;

            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ SendInitialPath : [" + e.ToString() + "]");
                return false;
            }
        }

        private void SendViewerVer_GetHostVer()
        {
            // The exchange runs when a non-Mac host has iRPCVersionNo above 7611, when a Mac host
            // has it above 764, or when hostOsType is "6" or "4". A non-Mac host at exactly 7611
            // fails the first test and, with another OS type, skips the exchange.
            if (((!App.ISHostMAC) && (iRPCVersionNo > 7611)) || ((App.ISHostMAC) && (iRPCVersionNo > 764)) || (App.hostOsType == "6" || App.hostOsType == "4"))
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Viewer Version : [" + 12 + "]");
                try
                {
                    byte[] buf = new byte[1];
                    // Sends the byte 94 and then the integer 12 as 4 bytes. The 4-byte reply is
                    // read into App.m_iFTHostVersion. On an exception that field keeps its earlier
                    // value, and that value is what gets logged.
                    buf[0] = 94;

                    SocketCommunication.GetInstance.Send(buf, 1, 0);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(12), 4, 0);
                    byte[] ver = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref ver, 4, 0, 0);
                    App.m_iFTHostVersion = BitConverter.ToInt32(ver, 0);
                }
                catch (SocketException socketEx)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : SocketException SendViewerVer_GetHostVer : " + socketEx?.ToString());
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerVer_GetHostVer : " + e?.ToString());
                }
                RPCFTLog.WriteLogFile("FT-Initiator : Host Version : [" + App.m_iFTHostVersion + "]");
            }
            else
            {
                RPCFTLog.WriteLogFile("FT-Initiator : Host RemotePC Version : [" + 12 + "] is Old, Stoped new features");
            }
        }

        /// <summary>
        /// Right-clicks return early, and on the drive list they are also marked handled. Otherwise
        /// the click point is hit-tested against LeftFolderListing and the result walked up the
        /// visual tree. Empty space clears focus and selection, and a column header only clears
        /// focus. An item click is forwarded to LeftFolderListing_MouseDoubleClick unless an edit
        /// is in progress.
        /// </summary>
        private void LeftList_MoseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Right Click
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                if (LeftHeader.Text.ToString() == "Computer")
                {
                    e.Handled = true;
                }
                return;
            }

            Point p = e.GetPosition((UIElement)sender);

            HitTestResult result = VisualTreeHelper.HitTest(LeftFolderListing, p);

            ListBoxItem lstBoxItem = VisualHelperClass.GetParentOfType<ListBoxItem>(result.VisualHit);
            GridViewColumnHeader TopHeader = VisualHelperClass.GetParentOfType<GridViewColumnHeader>(result.VisualHit);

            if (lstBoxItem == null && TopHeader == null)
            {
                IsManualKeyBoardFocus = true;
                Keyboard.ClearFocus();
                LeftFolderListing.SelectedItem = null;
            }
            else if (lstBoxItem == null && TopHeader != null)
            {
                IsManualKeyBoardFocus = true;
                Keyboard.ClearFocus();
                //No Need to handle click event on empty or column header space
                return;

            }
            else
            {
                if (IsFolderAndFileInEditMode)
                {
                    return;
                }
                //check the flag and reset the column width
                if (_isFolderInRename)
                {
                    LeftName.Width = previousleftColumnWidth;
                    _isFolderInRename = false;
                }
                LeftFolderListing_MouseDoubleClick(sender, e);

            }
        }

        /// <summary>
        /// Reverses the two bytes: 0x1234 becomes 0x3412. The &amp; 0xFF after the arithmetic shift
        /// drops the sign bits, so 0x80FF gives 0xFF80 and not a sign-filled value.
        /// </summary>
        public static Int16 SwapInt16(Int16 v)
        {
            return ((Int16)((((v) & 0xFF) << 8) |
                         (((v) >> 8) & 0xFF)));
        }

        public static UInt16 SwapUInt16(UInt16 v)
        {
            return ((UInt16)((((v) & 0xFF) << 8) |
                                  (((v) >> 8) & 0xFF)));
        }


        /// <summary>
        /// Swaps each 16-bit half, then swaps the halves: 0x11223344 becomes 0x44332211. The &amp;
        /// 0xFFFF masks stop the Int16 result's sign extension from spilling into the other half.
        /// </summary>
        public static Int32 SwapInt32(Int32 v)
        {
            return ((Int32)((((SwapInt16((Int16)v)) & 0xFFFF) << 16) |
                         (((SwapInt16((Int16)((v) >> 16))) & 0xFFFF))));
        }

        public static UInt32 SwapUInt32(UInt32 v)
        {
            return ((uint)((((SwapUInt16((UInt16)v)) & 0xFFFF) << 16) |
                         (((SwapUInt16((UInt16)((v) >> 16))) & 0xFFFF))));
        }


        /// <summary>
        /// Same scheme at 64 bits. Int32 &amp; 0xFFFFFFFF promotes both to long and clears the sign
        /// extension before the 32-bit shift.
        /// </summary>
        public static Int64 SwapInt64(Int64 v)
        {
            return ((Int64)((((SwapInt32((Int32)v)) & 0xFFFFFFFF) << 32) |
                         (((SwapInt32((Int32)((v) >> 32))) & 0xFFFFFFFF))));
        }

        /// <summary>
        /// Unsigned version of the same scheme. The UL masks keep the 32-bit halves in 64-bit
        /// arithmetic before the shift.
        /// </summary>
        public static UInt64 SwapUInt64(UInt64 v)
        {
            return ((UInt64)((((SwapUInt32((UInt32)v)) & 0xFFFFFFFFUL) << 32) |
                         (((SwapUInt32((UInt32)((v) >> 32))) & 0xFFFFFFFFUL))));
        }
        /// <summary>
        /// Stores the last pane paths in HostDesc.ini under App.hostMacID. When settingsIni reads
        /// "1" for IsHostServerMachine, it writes an empty FTRemotePath and leaves FTLocalPath
        /// alone. Otherwise it writes both header texts. The writes are marshalled through Invoke
        /// because they read controls, so the method can be called from a background thread.
        /// </summary>
        private void SaveDirectory()
        {
            try
            {
                ObriTo.IniFileForUnicode IniUnicode = new ObriTo.IniFileForUnicode("HostDesc.ini");
                if (settingsIni.Read("IsHostServerMachine", App.hostMacID) == "1")
                    IniUnicode.WriteUnicode("FTRemotePath", "", App.hostMacID);
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IniUnicode.WriteUnicode("FTLocalPath", LeftHeader.Text, App.hostMacID);
                        IniUnicode.WriteUnicode("FTRemotePath", RightHeader.Text, App.hostMacID);
                    }));
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception : SaveDirectory : " + e?.ToString());
            }

        }

        /// <summary>
        /// Sets only the local stop flag for the active direction: App.H2VStop for host-to-viewer,
        /// App.stopFT for viewer-to-host, and neither when no direction is active. Unlike
        /// StopFileTransferProgressbar, it sends nothing to the peer and aborts no thread. It then
        /// unlocks the panes synchronously on the UI thread.
        /// </summary>
        private void StopFileTransfer()
        {

            if (HostToViewer)
            {
                App.H2VStop = true;
            }
            else if (ViewerToHost)
            {
                App.stopFT = true;
            }



            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                LeftTopPanel.IsHitTestVisible = true;
                RightTopPanel.IsHitTestVisible = true;
                LocalRefresh.IsHitTestVisible = true;
                RemoteRefresh.IsHitTestVisible = true;
                RightFolderListing.IsHitTestVisible = true;
                LeftFolderListing.IsHitTestVisible = true;
            }));

        }

        private void LocalFolderUp_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("");
            try
            {
                // Computes the parent of the shown folder. "C:\a\b\" trims to "C:\a\b" and goes up
                // to "C:\a\". "C:\a" goes up to "C:", which gets a trailing backslash and becomes
                // "C:\". "C:\" trims to "C:", whose length of 2 maps to "\", the drive list.
                if (LeftHeader.Text != "Computer")
                {
                    string sParent = LeftHeader.Text.TrimEnd(new char[] { '\\' });

                    string sParentDir = string.Empty;

                    if (sParent.Length > 2)                         // c:\
                    {
                        if (sParent.LastIndexOf("\\") > 0)          // to handle computer root e.g.: x:\ 
                            sParentDir = sParent.Substring(0, sParent.LastIndexOf("\\"));
                        else
                            sParentDir = @"\";                      //Root folder in windows
                    }
                    else
                        sParentDir = @"\";

                    string sParentPathArg = sParentDir;

                    if (!sParentDir.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                    {
                        sParentPathArg = sParentDir + '\\';
                    }

                    if (sParentPathArg == @"\")     //Root folder in windows
                    {
                        PopulateFolders("Computer");
                    }

                    else
                    {
                        EnumerateFolder(sParentPathArg);
                    }
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderUp_Click " + ex.ToString());
            }
            // The cursor is restored after the catch, so a failure while listing does not leave
            // the wait cursor showing.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void ObbeZa_Activated(object sender, EventArgs e)
        {
        }

        #region BackGround Thread - November 11
        /// <summary>
        /// RunWorkerAsync returns at once, and worker_DoWork runs on a thread-pool thread. This
        /// catch covers only setting the worker up. Exceptions thrown inside DoWork are captured by
        /// BackgroundWorker and do not reach it.
        /// </summary>
        private void LaunchUI(object obj)
        {
            try
            {
                RPCFTLog.WriteLogFile("Launching InitializeSocketThread");

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in Launching UI " + e.ToString());
            }
        }

        private void InitializeSocketThread()
        {

            // Skipped entirely when App.connType is 5. Otherwise initializeSocket blocks this
            // background thread, and the pane updates that follow run synchronously through
            // Invoke.
            if (App.connType != 5) //Not needed if it is websocket V2H FT
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                }));
                initializeSocket();  //Happening in background thread

                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    // After initialization the panes and refresh buttons become clickable and
                    // remote refresh is shown. The two direction toggles end up disabled.
                    viewerToHost.IsEnabled = true;
                    hostToViewer.IsEnabled = true;
                    RemoteRefresh.Visibility = Visibility.Visible;
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;
                    viewerToHost.IsEnabled = false;
                    hostToViewer.IsEnabled = false;
                }));
            }
        }

        #region WebSock for KeepWebSocket1Alive
        /// <summary>
        /// Socket setup runs first. For websocket connection types, channel 1 is then marked free
        /// and any earlier keep-alive thread is aborted before a new one starts. This keeps
        /// WebSockKeepAliveThread to a single running instance.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            InitializeSocketThread();
            if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
            {
                App.IsWebSocket1Free = true;

                if (WebSockKeepAliveThread != null)
                {
                    if (WebSockKeepAliveThread.IsAlive)
                    {
                        WebSockKeepAliveThread.Abort();
                    }

                }

                WebSockKeepAliveThread = new Thread(KeepWebSocket1Alive);
                WebSockKeepAliveThread.SetApartmentState(ApartmentState.STA);
                WebSockKeepAliveThread.Start();
            }
        }

        /// <summary>
        /// Waits 60 seconds before the first check, then checks once per minute while
        /// App.IsFTUIOpen is true. After ObbeZa_Closing clears that flag, the loop ends within
        /// about a minute. The outer catch also absorbs the ThreadAbortException from
        /// worker_DoWork's Abort, which still ends the thread.
        /// </summary>
        public void KeepWebSocket1Alive()
        {
            try
            {
                Thread.Sleep(1000 * 60);
                while (App.IsFTUIOpen)
                {
                    try { 
                        if (App.IsWebSocket1Free && SocketCommunication.GetInstance.CheckIfWebSock1Connected()) //to avoid sending while next section is sending the data
                        {
                            byte[] ThreadBuf = new byte[1];
                            ThreadBuf[0] = 171;
                            SocketCommunication.GetInstance.Send(ThreadBuf, 1, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ KeepWebSocket1Alive : " + ex.ToString());
                    }
                    RPCFTLog.WriteLogFile("IsWebSocket1Free : " + App.IsWebSocket1Free);
                    Thread.Sleep(1000 * 60);
                }
            }
            catch (Exception e)
            {
                //just to avoid background thread to throw exception
            }
        }
        #endregion 

        #region UDP keep-alive thread
        /// <summary>
        /// con selects the channel. 0 uses UDP socket 1 with App.IsUdpSocket1Free and send index 0,
        /// and 1 uses socket 2 with App.IsUdpSocket2Free and index 1. Any other value only sleeps
        /// each minute. Timing and exit follow the same 60-second, App.IsFTUIOpen scheme as
        /// KeepWebSocket1Alive.
        /// </summary>
        public void KeepUdpSocketAlive(int con =0)
        {
            try
            {

                Thread.Sleep(1000 * 60);
                while (App.IsFTUIOpen)
                {
                    try { 
                        if(con == 0)
                        {
                            if (App.IsUdpSocket1Free && SocketCommunication.GetInstance.CheckIfUdpSock1Connected()) //to avoid sending while next section is sending the data
                            {
                                byte[] ThreadBuf = new byte[1];
                                ThreadBuf[0] = 171;
                                SocketCommunication.GetInstance.Send(ThreadBuf, 1, 0,true);
                            }
                            RPCFTLog.WriteLogFile("IsUdpSocket1Free : " + App.IsUdpSocket1Free);
                        }
                        else if(con == 1)
                        {
                            if (App.IsUdpSocket2Free && SocketCommunication.GetInstance.CheckIfUdpSock2Connected()) //to avoid sending while next section is sending the data
                            {
                                byte[] ThreadBuf = new byte[1];
                                ThreadBuf[0] = 171;
                                SocketCommunication.GetInstance.Send(ThreadBuf, 1, 1,true);
                            }
                            RPCFTLog.WriteLogFile("IsUdpSocket2Free : " + App.IsUdpSocket2Free);
                        }
                    

                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ KeepUdpSocketAlive : " + ex.ToString());
                    }
                    Thread.Sleep(1000 * 60);
                }

            }
            catch (Exception e)
            {
                //just to avoid background thread to throw exception
            }
        }
        #endregion

        #endregion

        private void RightBar_SelectedBreadcrumbChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // A source that is not a BreadcrumbBar gives null here. The next line then throws,
                // and the catch below drops the error.
                Odyssey.Controls.BreadcrumbBar source = e.Source as Odyssey.Controls.BreadcrumbBar;
                BreadcrumbItem item = source.SelectedBreadcrumb;

                RPCConstants.RightSourcePath = source.PathFromBreadcrumbItem(item);
                // Only the drive level "Computer" is rebuilt from RightListingCache, and only if
                // it is cached. Every other breadcrumb selection just updates RightSourcePath.
                if (RPCConstants.RightSourcePath == "Computer" && RightListingCache.ContainsKey(RPCConstants.RightSourcePath))

                {
                    RightFolderList.Clear();
                    foreach (string subFolderPrefix in RightListingCache[RPCConstants.RightSourcePath])
                    {

                        // Cache entries have the form name|path|date, and any entry that does not
                        // split into exactly three parts is skipped. For example, "C:|C:\|NA"
                        // gives Folder "C:" and Path "C:\", and "NA" leaves ModifiedDate unset.
                        // All rebuilt entries are marked as folders.
                        string[] s = subFolderPrefix.Split('|');
                        if (s.Count() == 3)
                        {
                            FolderItem subfolderitem = new FolderItem();
                            subfolderitem.Folder = s[0];
                            subfolderitem.Path = s[1];
                            if (s[2] != "NA")
                            {
                                subfolderitem.ModifiedDate = s[2];
                            }

                            subfolderitem.isFolder = true;
                            RightFolderList.Add(subfolderitem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void StatusImagedown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the comments panel and swaps the up and down arrows. A 1-pixel top border is
            // drawn only while the panel is shown.
            if (Comments.Visibility == Visibility.Visible)
            {
                StatusImagedown.Visibility = Visibility.Visible;
                StatusImageUp.Visibility = Visibility.Collapsed;
                Comments.Visibility = Visibility.Collapsed;
                CommentsThickness.BorderThickness = new Thickness(0, 0, 0, 0);
            }
            else
            {
                CommentsThickness.BorderThickness = new Thickness(0, 1, 0, 0);
                Comments.Visibility = Visibility.Visible;
                StatusImageUp.Visibility = Visibility.Visible;
                StatusImagedown.Visibility = Visibility.Collapsed;
            }
        }

        private void EditableTextBlock_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The local rename is committed on focus loss unless IsRenameCallMultipletime is set.
            // RightName is reset to a width of 140 either way.
            if (!IsRenameCallMultipletime)
            {
                LocalRename(sender);
            }
            RightName.Width = 140;
        }

        private void ObbeZa_Closing(object sender, CancelEventArgs e)
        {
            RPCFTLog.WriteLogFile("Start Closing");


            // Cleared first, so the keep-alive loops see App.IsFTUIOpen false on their next check.
            // The transfer prompt is shown only when App.stopFT is not already set and a direction
            // is active. If the message box returns false, closing is cancelled.
            App.IsFTUIOpen = false;
            if (!App.stopFT)
            {
                if (ViewerToHost || HostToViewer)
                {
                    if (!CommonUtilityFunctions.ShowMsgBox(this, strings.Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer, 3, ""))
                    {
                        e.Cancel = true;
                    }
                }
            }
            RPCFTLog.WriteLogFile("End Closing");
        }

        private void RightBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
