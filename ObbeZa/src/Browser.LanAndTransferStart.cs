/*
 * Sets up a direct LAN channel for file transfer and starts transfers in either direction from
 * this window. LanConnection picks a free TCP port and sends a discovery datagram carrying that
 * port and the viewer's details to App.IP on UDP port 5960. It then starts a listener thread and a
 * one-shot 2-second timer. AcceptCallback takes the first incoming connection as the main transfer
 * socket and a second one for a parallel channel, while TimeOut marks LAN as failed if nothing
 * connected in time. The two click handlers check the paths, gather the selected items into
 * m_InputList, lock the panels and run the upload or download on a worker thread, and WindowsPath
 * converts remote paths into Windows form.
 */
using System;
using ObriTo;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using WebSocketClient;
using WebSocketClient_Con2;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Scans ports 25100 to 27099 and returns the first one with no active TCP listener. For
        /// example, if 25100 and 25101 are listening, the result is 25102. It returns 0 when every
        /// port in the range is taken. Only listening sockets are checked, so a port used by an
        /// outgoing connection can still be chosen.
        /// </summary>
        private int GetOpenPort()
        {
            int minimumPort = 25100;
            int maximumPort = 27100;
            // Takes one snapshot of the listeners before the loop, so a port taken after this call
            // is not seen.
            List<int> portArray = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(p => p.Port).ToList<int>();
            int validPort = 0;
            for (int port = minimumPort; port < maximumPort; port++)
            {
                if (!portArray.Contains(port))
                {
                    validPort = port;
                    break;
                }
            }
            return validPort;
        }

        /// <summary>
        /// Announces this viewer to the host and prepares to accept its connection back. It must
        /// run before LanConnectionListenerThread, because it sets App.port, which that thread
        /// binds to. Success or failure is reported through IsLanConnSuccess and LANFailed, not
        /// through a return value.
        /// </summary>
        public void LanConnection()
        {
            string localIP = string.Empty;
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            // The loop does not stop at the first IPv4 address, so the last IPv4 entry in the
            // host's address list is the one kept.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                }
            }

            // No IPv4 address at all: the method returns without setting LANFailed, unlike the
            // loopback case below.
            if (localIP == string.Empty)
            {
                RPCFTLog.WriteLogFile("IP not found");
                return;
            }

            // Only a loopback address means there is no usable network, so LANFailed is set and
            // the caller can move on to the websocket path.
            if (localIP == "127.0.0.1")
            {
                RPCFTLog.WriteLogFile("No Internet. Retrying using websocket.");
                LANFailed = true;
                return;
            }

            HostDiscovery hostDiscovery = new HostDiscovery();
            LANServerSocket = null;
            // Address 0 and port 0 bind the sending UDP socket to any local interface on a port
            // the OS chooses; only the destination port matters for the discovery message.
            IPEndPoint clientEndPoint = new IPEndPoint(0, 0);

            int specificPort = GetOpenPort();
            // LanPort and App.port both get the chosen port. If GetOpenPort found nothing, they
            // both get 0.
            LanPort = specificPort;
            Socket discoverySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);

            if (discoverySocket != null)
            {
                discoverySocket.Bind(clientEndPoint);

                try
                {
                    // This second local address lookup is only sent when the session-id version
                    // check passes.
                    String LocalIP = GetLocalIPAddress();

                    IniFile iniHelper = new IniFile("RPCSettings.ini");

                    // The host description field carries the host MAC id when App.bunicode is set,
                    // otherwise the plain host description.
                    if (App.bunicode)
                    {
                        hostDiscovery.m_hostDesc = App.hostMacID;
                    }
                    else
                    {
                        hostDiscovery.m_hostDesc = App.hostdesc;
                    }
                    hostDiscovery.m_hostIP = string.Empty;
                    hostDiscovery.m_msgType = Convert.ToInt32(RPCConstants.MessageType.ViewerDiscovery);
                    hostDiscovery.m_userName = App.username;
                    // The port goes through htonl before it is stored, so the host reads it in
                    // network byte order from the serialized structure.
                    hostDiscovery.m_port = htonl(specificPort);
                    hostDiscovery.m_ViewerType = Convert.ToInt32(RPCConstants.ViewerType.FileTransfer);
                    string firstName = iniHelper.Read("FirstName", "General Settings");
                    string email = iniHelper.Read("UserName", "DesktopIconClick");
                    hostDiscovery.m_firstName = firstName;
                    hostDiscovery.m_hostOsname = App.hostOSUser;
                    hostDiscovery.m_hostOspass = App.hostOSPass;
                    // Each optional field below is filled only when its version check returns zero
                    // or more. Otherwise the field keeps the value HostDiscovery starts with.
                    if (VersionCheckForAllowDeny() >= 0)
                    {
                        hostDiscovery.m_allowDenySupport = 1;
                    }
                    else
                    {
                        hostDiscovery.m_allowDenySupport = 0;
                    }

                    if (App.SuiteReconnect)
                    {
                        hostDiscovery.m_reconnect = 1;
                    }
                    else
                    {
                        hostDiscovery.m_reconnect = 0;
                    }
                    hostDiscovery.m_WinAutoLogin = 0;
                    if (VersionCheckForSessionId() >= 0)
                    {
                        hostDiscovery.m_LocalIP = LocalIP;
                        hostDiscovery.m_EmailID = email;
                    }
                    if (VersionCheckForLanValidation() >= 0)
                    {
                        hostDiscovery.m_proxyTopic = App.proxyTopic;
                        hostDiscovery.m_viewerToken = App.token;
                    }
                    if (VersionCheckForManyToOne() >= 0)
                    {
                        hostDiscovery.m_viewer_u_desc = App.viewermacid;
                    }
                    RPCFTLog.WriteLogFile("hostDiscovery.m_hostOsname: " + hostDiscovery.m_allowDenySupport.ToString());
                    RPCFTLog.WriteLogFile("hostDiscovery.m_hostOspass: " + hostDiscovery.m_reconnect.ToString());
                    // Sent to App.IP on UDP port 5960. The host is expected to connect back to the
                    // TCP port carried in m_port.
                    IPEndPoint broadcast = new IPEndPoint(IPAddress.Parse(App.IP), 5960);
                    byte[] discoveryBytes = Serialize(hostDiscovery);
                    discoverySocket.SendTo(discoveryBytes, broadcast);
                    // App.port must be set before the listener thread starts, because that thread
                    // binds to App.port rather than to specificPort.
                    App.port = specificPort;

                    // The listener thread only binds, listens and calls BeginAccept before it
                    // returns. The accept itself completes on an I/O callback thread.
                    LanListenerThread = new Thread(LanConnectionListenerThread);
                    LanListenerThread.SetApartmentState(ApartmentState.STA);
                    if(LanListenerThread != null)
                    {
                        LanListenerThread.Start();
                    }
                    // A period of -1 makes the timer fire once, 2000 ms after this point, and
                    // never again. TimeOut then checks whether the host connected within those two
                    // seconds.
                    LanTimeoutTimer = new System.Threading.Timer((e) =>
                    {
                        TimeOut(null);   
                    }, null, 2000, -1);
                }
                catch (Exception Ex)
                {
                    // Failures in building or sending the discovery message are only logged, and
                    // LANFailed is left unchanged.
                    RPCFTLog.WriteLogFile("Exception in LanConnection.... " + Ex.ToString());
                }
            }

        }
        /// <summary>
        /// Runs on a timer thread. It does nothing once the first accept has set IsLanConnSuccess.
        /// Otherwise it marks LAN as failed and closes the listening socket. Closing the socket
        /// completes any pending BeginAccept, and EndAccept then throws inside AcceptCallback,
        /// where the exception is only logged.
        /// </summary>
        private void TimeOut(object state)
        {
            if (!IsLanConnSuccess)
            {
                if ((LanListenerThread != null) && (!IsLanSecondConnSucess))
                {
                    RPCFTLog.WriteLogFile("LAN Timeout");
                    LANFailed = true;
                    if (LanListenerThread.IsAlive == true)
                    {
                        LanListenerThread.Abort();
                    }
                    // An empty catch handles a socket that is still null because the listener
                    // thread has not run yet, or one that is already closed.
                    try
                    {
                        LANServerSocket.Shutdown(SocketShutdown.Both);
                        LANServerSocket.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the first websocket connection is checked for a timeout; the state argument is
        /// not read. If the websocket has not connected, it sets WSFailed and pings the proxy only
        /// to log whether it is reachable. For HTML5 websocket connections it also starts
        /// StartSuiteReconnection on a new thread, and in every failed case it closes webSock.
        /// </summary>
        private void TimeOutForWS(object state)
        {
            if (!IsWSConnSuccess)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    bool isOnline = App.PingHost(App.proxy);
                    RPCFTLog.WriteLogFile("Ping to Proxy : " + App.proxy + " is " + isOnline.ToString());
                }
                catch (Exception)
                {

                }
                // Only the HTML5 websocket connection type moves on to the suite reconnection
                // thread. For other types the method just closes the socket.
                if(App.connType == Constants.HTML5_WEBSOCKET)
                {
                    IsFirstConnectionShiftToSuiteFT = true;

                    SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                    if (SuiteReconnectionThread != null)
                    {
                        SuiteReconnectionThread.Start();
                    }
                }
                try
                {
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }


        /// <summary>
        /// Checks the same shared IsWSConnSuccess flag as TimeOutForWS, but on failure it only
        /// closes webSock2. It neither pings the proxy nor starts a reconnection.
        /// </summary>
        private void TimeOutForWS_Con2(object state)
        {
            if (!IsWSConnSuccess)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    if (webSock2 != null)
                    {
                        webSock2.CloseConnection();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock 2 Connection Success : timeout check");
            }
        }
        /// <summary>
        /// Binds a TCP listening socket to any local address on App.port and starts an asynchronous
        /// accept. The socket is passed as the async state so AcceptCallback can call EndAccept on
        /// it. A failed bind or listen sets LANFailed so the connection logic can fall back.
        /// </summary>
        public void LanConnectionListenerThread()
        {
            RPCFTLog.WriteLogFile("Starting LAN Thread: " + App.port.ToString());

            LANServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

            if (LANServerSocket != null)
            {
                IPEndPoint tempEndPoint = new IPEndPoint(0, App.port);
                try
                {
                    LANServerSocket.Bind(tempEndPoint);
                    RPCFTLog.WriteLogFile(" LANServerSocket Connection State: " + LANServerSocket.Connected.ToString());
                    try
                    {
                        // A backlog of 10 lets pending connections queue while AcceptCallback is
                        // still handling the first one.
                        LANServerSocket.Listen(10);
                        RPCFTLog.WriteLogFile("Lan Listen Start");
                        aCallback1 = new AsyncCallback(AcceptCallback);
                        LANServerSocket.BeginAccept(aCallback1, LANServerSocket);
                    }
                    catch (Exception ex)
                    {
                        LANFailed = true;

                        RPCFTLog.WriteLogFile("RPC : LAN : Create : listen failed" + ex.ToString());
                    }
                }
                catch (Exception ex)
                {
                    LANFailed = true;
                    RPCFTLog.WriteLogFile("RPC : LAN : Create : bind failed....." + ex.ToString());
                }
            }
            else
            {
                LANFailed = true;
                RPCFTLog.WriteLogFile("RPC : LAN : Create : Failed.....");
            }
        }

        /// <summary>
        /// Blocking Send calls on this socket throw after 20 seconds, and blocking Receive calls
        /// after 25 seconds, instead of waiting forever.
        /// </summary>
        public void SetTimeoutForSocket(Socket sock)
        {
            sock.SendTimeout = 20000;
            sock.ReceiveTimeout = 25000;
        }

        /// <summary>
        /// Handles the host's first connection, which becomes LANAcceptedSocket, the main transfer
        /// socket. It then blocks on a second Accept on the same listening socket. Both connections
        /// must arrive before the transfer grid is enabled. Any failure in this chain, including
        /// EndAccept after TimeOut closed the listener, is only logged.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            RPCFTLog.WriteLogFile("DEBUG_LOG : AcceptCallback");

            Socket tempServerSocket = null;
            try
            {
                RPCFTLog.WriteLogFile("LAN Connection Accept");
                tempServerSocket = (Socket)ar.AsyncState;
                LANAcceptedSocket = tempServerSocket.EndAccept(ar);

                // Setting this flag right after EndAccept stops TimeOut from closing the listener
                // while the second connection is still awaited.
                IsLanConnSuccess = true;
                RPCFTLog.WriteLogFile("LAN Connection Success");
                RPCFTLog.WriteLogFile("Connection Status: " + LANAcceptedSocket.Connected.ToString());

                // Leaves Nagle's algorithm on, so small writes may be combined before they are
                // sent.
                LANAcceptedSocket.NoDelay = false;
                SetTimeoutForSocket(LANAcceptedSocket);
                // From this point the SocketCommunication singleton uses this accepted socket for
                // its traffic.
                SocketCommunication.GetInstance.SetSocketObject(LANAcceptedSocket);
                // Accept is synchronous, so this callback thread waits here until the host opens a
                // second connection or the socket is closed.
                tempServerSocket.Listen(5);
                LANSecondSocket = tempServerSocket.Accept();
                RPCFTLog.WriteLogFile("Second Connection Status: " + LANSecondSocket.Connected.ToString());
               
                // The grid belongs to the UI thread, so it is enabled through the Dispatcher from
                // this I/O callback thread.
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    FTGrid.IsEnabled = true;
                    FTGrid.Opacity = 1;
                }));

                // Stops any receiver thread left from an earlier connection before a new one is
                // started for LANSecondSocket.
                if (SecondConnForLan != null && SecondConnForLan.IsAlive == true)
                {
                    SecondConnForLan.Abort();
                }
                SecondConnForLan = new Thread(ReceiveForSecondConn);
                SecondConnForLan.SetApartmentState(ApartmentState.STA);
                if(SecondConnForLan != null)
                {
                    SecondConnForLan.Start();
                    RPCFTLog.WriteLogFile("Launched Second Connection Thread");
                }
                    

                // The parallel suite connection is started only when the second socket is
                // connected and the dual-engine version check returns zero or more.
                if (LANSecondSocket.Connected && Browser.VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Launched Second Connection After Dual thred Thread");
                    StartParallel_SecLANConnectionForSuite();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in AcceptCallback....." + e.ToString());
            }
        }

        /// <summary>
        /// Starts an upload from the viewer's left pane to the host path in the right pane. The
        /// source must be a real folder, not empty, a single backslash or the Computer root.
        /// Trailing backslashes are trimmed first, so "Computer\" also fails. The destination path
        /// gets the same check.
        /// </summary>
        private void viewerToHost_Click(object sender, RoutedEventArgs e)
        {
            if (RPCConstants.LeftSourcePath != "\\" && RPCConstants.LeftSourcePath.TrimEnd(new char[] { '\\' }) != "Computer" && RPCConstants.LeftSourcePath != "")
            {
                if (RPCConstants.RightSourcePath != "" && RPCConstants.RightSourcePath.TrimEnd(new char[] { '\\' }) != "Computer" && RPCConstants.RightSourcePath != "\\")
                {
                    if(LeftFolderListing.SelectedItems.Count != 0)
                    {
                        // Clears every abort and error flag left by an earlier transfer, so the
                        // new transfer does not stop at once.
                        App.abortInsufficientSpace = false;
                        App.abortFT = false;
                        App.stopFT = false;
                        App.H2VStop = false;
                        App.error = false;
                        App.V2HDestPerIssue = false;
                        App.V2HPartialTransferFailure = false;
                        App.V2HReadFailure = false;
                        Browser.ViewerToHost = true;
                        m_InputList = new CArchiveList();
                        // After a single-item drag, the dragged row is taken by its saved index
                        // instead of from SelectedItems. The drag flag and the index are reset
                        // afterwards so the next click uses the selection.
                        if (m_bIsDragSingle && m_iLeftListIndex >= 0 && (LeftFolderListing.SelectedItems.Count == 1))
                        {
                            try
                            {
                                FolderItem item = (LeftFolderListing.Items[m_iLeftListIndex] as FolderItem);
                                if (item.isFolder)
                                {
                                    // A trailing backslash marks a folder entry, which sets it
                                    // apart from a file path in m_InputList.
                                    string path = item.Path + "\\";
                                    m_InputList.add(path);
                                }
                                else
                                    m_InputList.add(item.Path);
                                m_bIsDragSingle = false;
                                m_iLeftListIndex = -1;
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Exception : viewerToHost_Click :" + ex);
                            }
                        }
                        else
                        {
                            foreach (FolderItem item in LeftFolderListing.SelectedItems)
                            {
                                if (item.isFolder)
                                {
                                    string path = item.Path + "\\";
                                    m_InputList.add(path);
                                }
                                else
                                    m_InputList.add(item.Path);
                            }
                            m_bIsDragSingle = false;
                            m_iLeftListIndex = -1;
                        }
                        // An upload thread that is still running is aborted before the new one is
                        // started, so only one upload writes to the sockets at a time.
                        if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                        {
                            ViewerTohostThread.Abort();
                        }
                        ViewerTohostThread = new Thread(new ThreadStart(StartFTV2H));
                        ViewerTohostThread.SetApartmentState(ApartmentState.STA);
                        ViewerTohostThread.Start();

                        // Panels, lists and both transfer buttons stop taking input while the
                        // upload runs.
                        LeftTopPanel.IsHitTestVisible = false;
                        RightTopPanel.IsHitTestVisible = false;
                        LocalRefresh.IsHitTestVisible = false;
                        RemoteRefresh.IsHitTestVisible = false;
                        RightFolderListing.IsHitTestVisible = false;
                        LeftFolderListing.IsHitTestVisible = false;
                        viewerToHost.IsEnabled = false;
                        hostToViewer.IsEnabled = false;
                    }
                    else
                    {
                        // With nothing selected, a hint is shown and backupTimer is armed for 3
                        // seconds; backupTimer_Tick then clears the text. Each pass through here
                        // adds one more Tick handler.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            this.ReconnectionMessage.Text = global::ObbeZa.Properties.strings.Message_Selectfiles_folderstotransfer;
                            if (backupTimer != null)
                            {
                                backupTimer.Interval = new TimeSpan(0, 0, 0, 0, 3000);
                                backupTimer.IsEnabled = true;
                                backupTimer.Tick += new EventHandler(backupTimer_Tick);
                            }
                        }));                       
                    }                   
                }
                else
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Selectvaliddestinationpath, (int)RPCConstants.MessageType.SimpleError, "");
                    }));
                }
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Selectvalidsourcepaths, (int)RPCConstants.MessageType.SimpleError, "");
                }));
            }
        }

        /// <summary>
        /// Runs on the upload thread. It marks websocket 1 as busy for the whole upload and turns
        /// on the UDP connection flags when those connections are enabled. It then uploads
        /// m_InputList over the LAN socket and webSock. The busy flags are released after the try
        /// block, so they are freed even if the upload throws.
        /// </summary>
        private void StartFTV2H()
        {
            App.IsWebSocket1Free = false;
            App.IsUdpSocket1Free = true;
            if (App.IsEnableUdpConnection)
            {
                App.IsUdpConnection = true;
            }
            if (App.IsEnableUdpConnection2)
            {
                App.IsUdpConnection2 = true;
            }
            try
            {
                ft = new CFileTransfer(this);
                ft.DoUpload(m_InputList, LANAcceptedSocket, webSock, true);
                // The two _VTH flags are cleared only after DoUpload returns normally, not when it
                // throws.
                isRemAllChkdForOvrride_VTH = false;
                isRemAllChkdForSkip_VTH = false;
            }
            catch (Exception exp)
            {
                RPCFTLog.WriteLogFile("E @ StartFTV2H : " + exp.ToString());
            }
            App.IsWebSocket1Free = true;
            App.IsUdpSocket1Free = true;
        }

        /// <summary>
        /// Resumes the upload held by the current ft object, so it does nothing if no upload has
        /// been started. All three transports are passed as they are, and any of them may be null
        /// as long as one is not.
        /// </summary>
        private void StartFTV2HForResume()
        {
            if (ft != null)
            {
                if (LANAcceptedSocket != null || webSock != null || webSock2 != null)
                {
                    ft.ResumeV2h(LANAcceptedSocket, webSock, webSock2);
                }
            }
        }

        /// <summary>
        /// Checks write access by creating a file with a random name in dirPath. A buffer size of 1
        /// and DeleteOnClose mean the probe file is removed when it is disposed. Any exception
        /// counts as not writable. With throwIfFails set, the original exception is rethrown with
        /// its stack trace intact instead of returning false.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                using (var fs = File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                    RPCFTLog.WriteLogFile("Dir: " + dirPath + " is writable");
                return true;
            }
            catch
            {
                RPCFTLog.WriteLogFile("Dir: " + dirPath + " doesn't have write permissions");
                if (throwIfFails)
                    throw;
                else
                    return false;
            }
        }

        /// <summary>
        /// Starts a download from the host path in the right pane into the local folder in the left
        /// pane. The same path checks as viewerToHost_Click are applied with the two sides swapped.
        /// The local folder must also pass IsDirectoryWritable before any item is queued.
        /// </summary>
        private void hostToViewer_Click(object sender, RoutedEventArgs e)
        {
            // This flag is set before validation, so it stays set even when the click is rejected.
            Isprogressbaropen = true;
            if (RPCConstants.RightSourcePath != "" && RPCConstants.RightSourcePath.TrimEnd(new char[] { '\\' }) != "Computer" && RPCConstants.RightSourcePath != "\\")
            {
                App.abortInsufficientSpace = false;
                App.abortFT = false;
                App.stopFT = false;
                App.H2VStop = false;
                App.error = false;
                App.H2VPartialTransferFailure = false;
                if (RPCConstants.LeftSourcePath != "\\" && RPCConstants.LeftSourcePath.TrimEnd(new char[] { '\\' }) != "Computer" && RPCConstants.LeftSourcePath != "")
                {
                    // Trailing backslashes are trimmed and exactly one is added back, so
                    // "C:\Data\\" and "C:\Data" are both probed as "C:\Data\".
                    if (!IsDirectoryWritable(RPCConstants.LeftSourcePath.TrimEnd(new char[] { '\\' }) + "\\"))
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission);
                        return;
                    }
                    m_InputList = new CArchiveList();
                    if (RightFolderListing.SelectedItems.Count != 0)
                    {
                        // HostToViewer is set only once at least one item is selected, so a
                        // rejected click leaves it unchanged.
                        Browser.HostToViewer = true;
                        if (m_bIsDragSingle && m_iRightListIndex >= 0 && (RightFolderListing.SelectedItems.Count == 1))
                        {
                            try
                            {
                                FolderItem item = (RightFolderListing.Items[m_iRightListIndex] as FolderItem);
                                if (item.isFolder)
                                {
                                    string path = item.Path + "\\";
                                    m_InputList.add(path);
                                }
                                else
                                    m_InputList.add(item.Path);
                                m_bIsDragSingle = false;
                                m_iRightListIndex = -1;
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Exception : hostToViewer_Click : " + ex);
                            }
                        }
                        else
                        {
                            foreach (FolderItem item in RightFolderListing.SelectedItems)
                            {
                                RPCFTLog.WriteLogFile("DROP : Path :" + item.Path);
                                if (item.isFolder)
                                {
                                    string path = item.Path + "\\";
                                    m_InputList.add(path);
                                }
                                else
                                    m_InputList.add(item.Path);
                            }
                            m_bIsDragSingle = false;
                            m_iRightListIndex = -1;
                        }
                        if (HostToViewerThread != null && HostToViewerThread.IsAlive)
                        {
                            HostToViewerThread.Abort();
                        }
                        // Started without an argument, so H2VRestoreThread receives null for obj.
                        HostToViewerThread = new Thread(new ParameterizedThreadStart(H2VRestoreThread));
                        HostToViewerThread.SetApartmentState(ApartmentState.STA);
                        HostToViewerThread.Start();
                        LeftTopPanel.IsHitTestVisible = false;
                        RightTopPanel.IsHitTestVisible = false;
                        LocalRefresh.IsHitTestVisible = false;
                        RemoteRefresh.IsHitTestVisible = false;
                        RightFolderListing.IsHitTestVisible = false;
                        LeftFolderListing.IsHitTestVisible = false;
                        hostToViewer.IsEnabled = false;
                        viewerToHost.IsEnabled = false;
                    }
                    else
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            this.ReconnectionMessage.Text = global::ObbeZa.Properties.strings.Message_Selectfiles_folderstotransfer;
                            if (backupTimer != null)
                            {
                                backupTimer.Interval = new TimeSpan(0, 0, 0, 0, 3000);
                                backupTimer.IsEnabled = true;
                                backupTimer.Tick += new EventHandler(backupTimer_Tick);
                            }
                        }));
                    }                   
                }
                else
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Selectvaliddestinationpath, (int)RPCConstants.MessageType.SimpleError, "");
                    }));
                }
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Selectvalidsourcepaths, (int)RPCConstants.MessageType.SimpleError, "");
                }));
            }
        }

        /// <summary>
        /// Clears the hint text that the empty-selection branches showed.
        /// </summary>
        void backupTimer_Tick(object sender, EventArgs e)
        {
            this.ReconnectionMessage.Text = string.Empty;
        }

        /// <summary>
        /// Disables printTimer first, so each enabling leads to one check. If the first websocket
        /// has not connected, it sets WSFailed, shows the connection-failed status and closes
        /// webSock, with errors in that cleanup ignored.
        /// </summary>
        void PrintTimer_Tick(object sender, EventArgs e)
        {
            printTimer.IsEnabled = false;
            RPCFTLog.WriteLogFile("TimeOutForWSPrint Start");
            if (!IsWSConnSuccess)
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                WSFailed = true;
                try
                {
                    UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                    if (webSock != null)
                    {
                        webSock.CloseConnection();
                    }   
                }
                catch (Exception)
                {
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Connec Success : timeout check");
            }
        }

        /// <summary>
        /// Runs on the download thread. It marks the socket flags, resets progress state and asks
        /// the host for details of m_InputList through InitiateBackupFromHost. The download runs
        /// only if that step succeeds and no abort or stop flag was raised in the meantime.
        /// Afterwards it restores input to the panels on the UI thread. The socket flags are
        /// released after the outer catch, so they are freed even on failure.
        /// </summary>
        private void H2VRestoreThread(object obj)
        {
            App.IsWebSocket1Free = false;
            App.IsUdpSocket1Free = true;
            if (App.IsEnableUdpConnection)
            {
                App.IsUdpConnection = true;
            }
            if (App.IsEnableUdpConnection2)
            {
                App.IsUdpConnection2 = true;
            }
            try
            {
                H2VBackupList.Clear();
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Acquiringfiledetails + "...");
                App.previousFile1 = string.Empty;
                App.previousFile2 = string.Empty;

                try
                {
                    // A failure while showing the progress bar is logged but does not stop the
                    // transfer.
                    OnProgressBarStatusChanged("Start", 0, "0", 0);
                    FTP_Show();
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("exception while intializing ftp " + ex.ToString());
                }

                bool isNotEnoughDiskSpace = false;
                // A false result ends the download. isNotEnoughDiskSpace, set by reference, tells
                // a low-disk abort apart from any other failure in the progress message.
                if (InitiateBackupFromHost(m_InputList, ref isNotEnoughDiskSpace))
                {
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Transferringfile_s);
                    // Checked again after the details step, because the user may have stopped or
                    // aborted while it ran.
                    if (!App.abortFT && !App.H2VStop)
                    {
                        StartH2VBackup();

                        if (App.JsonArray.Count > 0)
                        {
                            // Works on a copy of App.JsonArray. Each entry is appended as raw text
                            // with a comma, and the last comma is trimmed. For example, entries
                            // {"a":1} and {"b":2} become [{"a":1},{"b":2}]. Each entry must
                            // therefore already be valid JSON.
                            List<string> jsonlist = new List<string>(App.JsonArray);
                            string jsonarray = "[";
                            foreach (string jsonitem in jsonlist)
                            {
                                jsonarray = jsonarray + jsonitem + ",";
                            }
                            jsonarray = jsonarray.TrimEnd(new char[] { ',' }) + "]";

                            IniFile pathfile = new IniFile("Path.INI");
                            string filePath = pathfile.Read("path", "Path");

                            string Json_FileName = RPCConstants.RandomString(4) + "_ft.json";
                            // The directory read from Path.INI is joined to the name by plain
                            // concatenation, so it must end with a path separator. The name is
                            // four random characters followed by "_ft.json".
                            string Json_FilePath = filePath + Json_FileName;
                            File.WriteAllText(Json_FilePath, jsonarray);

                            // The log file is passed to StartFTLogAPI on its own thread, so the
                            // download thread does not wait for it.
                            Thread ftarchived = new Thread(new ParameterizedThreadStart(StartFTLogAPI));
                            ftarchived.SetApartmentState(ApartmentState.STA);
                            ftarchived.Start(Json_FilePath);
                            App.JsonArray.Clear();
                        }
                    }
                    else
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Filetransferaborted);
                    }
                }
                else if (isNotEnoughDiskSpace)
                {
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);
                }
                else
                {
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Filetransferaborted);
                }

                UpdateButtonVisibility();
                UpdateLocalList();
                Browser.HostToViewer = false;
                // This method runs on a worker thread, so the panels are re-enabled through the
                // Dispatcher.
                Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                {
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;
                }));
            }
            catch (Exception e)
            {
                // On an exception the progress text changes to a disconnect message, but the
                // panels are not re-enabled here.
                UpdateProgress("File transfer Disconnected");
                RPCFTLog.WriteLogFile("FT exception " + e.ToString());
            }
            App.IsWebSocket1Free = true;
            App.IsUdpSocket1Free = true;
        }

        /// <summary>
        /// Converts a path from the host into Windows form. A hostOsType of "1" returns the path
        /// unchanged. Otherwise forward slashes become backslashes, leading backslashes are removed
        /// and a drive colon is added when needed. For example, "/C/Users" becomes "\C\Users", then
        /// "C\Users", then "C:\Users".
        /// </summary>
        public string WindowsPath(string filepath)
        {
            if (App.hostOsType == "1")
                return filepath;
            else
            {
                // For paths with forward slashes, any backslashes and colons in the text are
                // removed before the slashes are converted. So "C:/x" first becomes "C/x".
                if (filepath.Contains('/'))
                {
                    filepath = filepath.Replace("\\", "").Replace(":","");
                }
                filepath = filepath.Replace('/', '\\');
                // The root "\" is returned as is, so trimming cannot turn it into an empty string.
                if (filepath != "\\")
                {
                    filepath = filepath.TrimStart(new char[] { '\\' });

                    // For a Helpdesk product with a Mac host, or when RPC_FT_H_OSTYPE is 7, the
                    // path is returned without a drive colon.
                    if ((App.strProductname == "Helpdesk" && App.ISHostMAC) || Browser.RPC_FT_H_OSTYPE == 7)
                        return filepath;
                    // A colon goes in front of the first backslash, so "D\Docs" becomes "D:\Docs".
                    // A single letter such as "D" becomes "D:\". A longer name with no backslash,
                    // such as "Users", is left unchanged.
                    if (App.hostOsType != "4" && !filepath.Contains(':'))
                    {
                        var slashIndex = filepath.IndexOf('\\');
                        if (slashIndex != -1)
                            filepath = filepath.Insert(slashIndex, ":");
                        else if (filepath.Length == 1)
                        {
                            filepath = filepath.Insert(1, ":");
                            filepath = filepath.Insert(2, "\\");
                        }
                    }
                    return filepath;
                }
                else
                    return filepath;
            }
        }
    }
}
