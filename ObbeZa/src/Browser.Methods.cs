using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Etier.IconHelper;
using Newtonsoft.Json;
using ObriTo;
using WebSocketClient;
using WebSocketClient_Con2;

namespace ObbeZa
{
    // Methods of the file-transfer window that its pieces call and that no piece defined, written from
    // their callers. Command bytes marked "assumed" are not in the checkout (the host's table is not
    // here); they are this viewer's choice, next to the ones the code sends as literals (17, 40, 41, 42,
    // 43, 45, 52, 54, 55, 56, 90, 91, 94, 171, 172, 231).
    public partial class Browser
    {
        private const byte CMD_LIST = 50;              // assumed: list a folder, binary entries
        private const byte CMD_LIST_JSON = 51;         // assumed: list a folder, JSON entries
        private const byte CMD_DELETE_FILE = 47;       // assumed
        private const byte CMD_DELETE_FOLDER = 48;     // assumed
        private const byte CMD_BACKUP_LIST = 49;       // assumed: expand a selection into files and sizes
        private const byte CMD_VIEWER_OSTYPE = 95;     // assumed: next to 94 (version exchange)
        private const byte CMD_AUTHENTICATION = 96;    // assumed
        private const byte CMD_SESSION_END = 97;       // assumed
        private const int DELETE_SUCCESS = 9;          // the delete reply RemoteDeleteFileAsyncOptimized checks

        #region Start and close

        /// <summary>
        /// Starts the connection to the host once the window is up: suite launches (the suite's
        /// arguments) go through initializeGeneralFlow, which tries LAN first and then the broker.
        /// </summary>
        private void ObbeZa_Loaded(object sender, RoutedEventArgs e)
        {
            iRPCVersionNo = HostVersionNumber();
            hostos = App.hostOsType;
            LocalComputerName.Text = Environment.MachineName;
            RemoteComputerName.Text = App.decodedhostdesc;
            // The local folder SaveDirectory kept for this host, or the nearest one that still exists
            // (the drive list when there is none).
            EnumerateExistingFolders(new IniFileForUnicode("HostDesc.ini").ReadUnicodeData("FTLocalPath", App.hostMacID));
            FTGridDisable();
            ConnectingGrid.Visibility = Visibility.Visible;
            // Cancel's Yes sets the stop event; this thread stops the running transfer on it.
            Thread stopListener = new Thread(StopFileTransferEvent);
            stopListener.IsBackground = true;
            stopListener.Start();
            Thread start = new Thread(() =>
            {
                initializeGeneralFlow();
                Dispatcher.Invoke(new Action(() => ConnectingGrid.Visibility = Visibility.Collapsed));
                if (IsLanConnSuccess || IsWSConnSuccess)
                {
                    Connectionestablished = true;
                    // The same exchange initializeGeneralFlow makes after a reconnection.
                    SendViewerVer_GetHostVer();
                    SendViewer_OSType();
                    if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET)
                    {
                        // The websocket link's keep-alive, as worker_DoWork starts it.
                        WebSockKeepAliveThread = new Thread(KeepWebSocket1Alive);
                        WebSockKeepAliveThread.IsBackground = true;
                        WebSockKeepAliveThread.Start();
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        FTGrid.IsEnabled = true;
                        FTGrid.Opacity = 1;
                    }));
                    // The remote folder SaveDirectory kept for this host, when the host takes it
                    // (SendInitialPath); else the remote drives.
                    string remotePath = new IniFileForUnicode("HostDesc.ini").ReadUnicodeData("FTRemotePath", App.hostMacID);
                    if (!string.IsNullOrEmpty(remotePath) && remotePath != "Computer" && SendInitialPath(remotePath))
                    {
                        PopulateRemoteFolders(remotePath);
                    }
                    else
                    {
                        PopulateRemoteFolders("Computer");
                    }
                }
            });
            start.SetApartmentState(ApartmentState.STA);
            start.IsBackground = true;
            start.Start();
        }

        /// <summary>Connects again after the link was lost: LAN when the type allows it, else the broker.</summary>
        private void StartConnection(bool reconnection)
        {
            RPCFTLog.WriteLogFile("StartConnection : reconnection [" + reconnection + "] connType [" + App.connType + "]");
            initializeGeneralFlow(reconnection);
            if (IsLanConnSuccess || IsWSConnSuccess)
            {
                Connectionestablished = true;
                UpdateConnectionStatus("");
                RefreshRemoteFolderListing(RPCConstants.RightSourcePath);
            }
        }

        /// <summary>Starts the host's listener for a direct LAN connection (LanConnection does the discovery).</summary>
        private void initializeSocket()
        {
            try
            {
                LanConnection();
            }
            catch (Exception ex)
            {
                LANFailed = true;
                RPCFTLog.WriteLogFile("initializeSocket : " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the broker to send the host to this viewer (the same request the print flow makes),
        /// then waits for the broker's answer naming the proxy (App.proxy) the data connection goes
        /// through; count is the attempt number.
        /// </summary>
        private bool WebsockBroker(int count)
        {
            RPCFTLog.WriteLogFile("WebsockBroker attempt : " + count);
            return WebsockBrokerForRemotePrinting() && GentrateBestProxyUsingWebSocketCall();
        }

        /// <summary>
        /// Opens the data websocket through the best proxy once the broker has passed the request on,
        /// and makes it the transport of connection 0.
        /// </summary>
        private void initializeClientSocketForWebSocket(bool reconnection)
        {
            try
            {
                string hostAT = settingsIni.Read(App.username, "AT");
                string proxyHost = string.IsNullOrEmpty(App.proxy) ? App.WebSocketBroker : App.proxy;
                string url = "wss://" + proxyHost + "/proxy/remotehosts?username=" + hostAT + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token;
                webSock = new RPCWebSocketClient(url, webSockProxy[0], webSockProxy[1], webSockProxy[2], false);
                IsWSConnSuccess = webSock.isConnected;
                if (IsWSConnSuccess)
                {
                    SocketCommunication.GetInstance.SetWebSocketObject(webSock);
                    App.connType = Constants.HTTPS_HTML5_WEBSOCKET;
                    Connectionestablished = true;
                    // The reconnection is over, as initializeGeneralFlow's LAN branch marks it, so a
                    // later loss starts another.
                    App.SuiteReconnect = false;
                    UpdateConnectionStatus("");
                    if (reconnection && ViewerToHost)
                    {
                        // The running upload takes the new link.
                        StartFTV2HForResume();
                    }
                }
                RPCFTLog.WriteLogFile("initializeClientSocketForWebSocket : reconnection [" + reconnection + "] connected [" + IsWSConnSuccess + "]");
            }
            catch (Exception ex)
            {
                IsWSConnSuccess = false;
                RPCFTLog.WriteLogFile("E @ initializeClientSocketForWebSocket : " + ex);
            }
        }

        /// <summary>The connection-2 websocket for parallel transfers over the relay.</summary>
        public void StartParallel_SecTCPConnection()
        {
            try
            {
                if (webSock2 != null && webSock2.isConnected_Con2)
                {
                    return;
                }
                string hostAT = settingsIni.Read(App.username, "AT");
                string proxyHost = string.IsNullOrEmpty(App.proxy) ? App.WebSocketBroker : App.proxy;
                string url = "wss://" + proxyHost + "/proxy/remotehosts?username=" + hostAT + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&con=2";
                webSock2 = new RPCWebSocketClient_Con2(url, webSockProxy[0], webSockProxy[1], webSockProxy[2]);
                if (webSock2.isConnected_Con2)
                {
                    SocketCommunication.GetInstance.SetWebSocketObject(webSock2);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ StartParallel_SecTCPConnection : " + ex);
            }
        }

        /// <summary>The host's second LAN connection becomes connection 1.</summary>
        private void StartParallel_SecLANConnectionForSuite()
        {
            if (LANSecondSocket != null && LANSecondSocket.Connected)
            {
                SetTimeoutForSocket(LANSecondSocket);
                SocketCommunication.GetInstance.SetSocketObject(LANSecondSocket, 1);
                IsLanSecondConnSucess = true;
            }
        }

        /// <summary>Keeps the second LAN connection open for parallel transfers until the window closes.</summary>
        private void ReceiveForSecondConn()
        {
            StartParallel_SecLANConnectionForSuite();
        }

        /// <summary>
        /// Sends the viewer's token to the host after a reconnection, so the host takes the new link
        /// for the same session.
        /// </summary>
        private void Authentication(bool reconnection)
        {
            try
            {
                byte[] token = Encoding.UTF8.GetBytes(App.token ?? string.Empty);
                SocketCommunication.GetInstance.Send(new byte[] { CMD_AUTHENTICATION }, 1, 0);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(token.Length), 4, 0);
                SocketCommunication.GetInstance.Send(token, token.Length, 0);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ Authentication : " + ex.Message);
            }
        }

        /// <summary>Tells the host which OS the viewer runs on (1 = Windows).</summary>
        private void SendViewer_OSType()
        {
            try
            {
                SocketCommunication.GetInstance.Send(new byte[] { CMD_VIEWER_OSTYPE }, 1, 0);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes((int)RPCConstants.OsType.Windows), 4, 0);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendViewer_OSType : " + ex.Message);
            }
        }

        /// <summary>
        /// UDP pairing is not available in this build: the UDP sockets are never opened, so every
        /// transfer stays on the TCP or websocket connection.
        /// </summary>
        private void SendUDPLocalPairInfo(int con)
        {
            RPCFTLog.WriteLogFile("SendUDPLocalPairInfo : UDP not available, con " + con);
            if (con == 0) App.IsEnableUdpConnection = false; else App.IsEnableUdpConnection2 = false;
        }

        /// <summary>Reports the end of the session to the host.</summary>
        private void UpdateSessionEndTime(bool reconnection)
        {
            try
            {
                if (SocketCommunication.GetInstance.CheckIfConnected() || SocketCommunication.GetInstance.CheckIfWebSock1Connected())
                {
                    SocketCommunication.GetInstance.Send(new byte[] { CMD_SESSION_END }, 1, 0);
                }
                IsStartSession = false;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UpdateSessionEndTime : " + ex.Message);
            }
        }

        /// <summary>Closes the connections when the user closes the window.</summary>
        private void UserClose()
        {
            App.IsFTUIOpen = false;
            try
            {
                if (LANAcceptedSocket != null) LANAcceptedSocket.Close();
                if (LANSecondSocket != null) LANSecondSocket.Close();
                if (webSock != null) webSock.CloseConnection();
                if (webSock2 != null) webSock2.CloseConnection();
                if (newWebSockBroker != null) newWebSockBroker.CloseConnection();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ UserClose : " + ex.Message);
            }
            Application.Current.Shutdown();
        }

        /// <summary>Ends the program after a connection that cannot be recovered.</summary>
        public void OnClose()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                waitBeforeClose = false;
                UserClose();
            }));
        }

        /// <summary>
        /// A failed request: the connection is marked lost and, in suite mode, one suite reconnection
        /// thread is started (as the engine's retry loops do).
        /// </summary>
        private void InitiateReconnection(string where, int con, string detail)
        {
            RPCFTLog.WriteLogFile("InitiateReconnection @ " + where + " con " + con + " : " + detail);
            Connectionestablished = false;
            UpdateConnectionStatus(Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
            if (!App.suiteLaunch)
            {
                ClientPipe.WriteMessage("105" + Constants.PipeSeperator + "network break down");
            }
            CheckForReconnection(where, con);
        }

        private void CheckForReconnection(string where, int con)
        {
            bool isConnected = SocketCommunication.GetInstance.CheckIfConnected() || SocketCommunication.GetInstance.CheckIfWebSock1Connected();
            if (isConnected || App.SuiteReconnect)
            {
                return;
            }
            if (SuiteReconnectionThread == null || !SuiteReconnectionThread.IsAlive)
            {
                RPCFTLog.WriteLogFile("Reconnection from " + where + " con " + con);
                SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
                SuiteReconnectionThread.Start();
            }
        }

        /// <summary>
        /// Waits 5 seconds before the next try, up to 20 tries; returns true (and sets abortFT) when
        /// they are used up, which ends the caller's retry loop.
        /// </summary>
        private bool ExecuteWithDelay(ref bool repeat, ref int loopCount)
        {
            if (loopCount < 20)
            {
                loopCount++;
                repeat = true;
                Thread.Sleep(5000);
                return false;
            }
            App.abortFT = true;
            repeat = false;
            UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
            return true;
        }

        #endregion

        #region Status shown in the window

        public void UpdateProgress(string message, int con = 0)
        {
            Dispatcher.Invoke(new Action(() => Progress.Text = message));
            UpdateMultipleTransferLogsUI(message);
        }

        /// <summary>Adds a line to the transfer log box.</summary>
        private void UpdateMultipleTransferLogsUI(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                LogBlock.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + message + Environment.NewLine);
                LogBlock.ScrollToEnd();
            }));
        }

        public void UpdateConnectionStatus(string message)
        {
            Dispatcher.Invoke(new Action(() => ReconnectionMessage.Text = message));
        }

        private void ShowNoInternetGridForDuration(int milliseconds)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                grdNoInternet.Visibility = Visibility.Visible;
                DispatcherTimer hide = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
                hide.Tick += (s, e) => { hide.Stop(); grdNoInternet.Visibility = Visibility.Collapsed; };
                hide.Start();
            }));
        }

        /// <summary>Shows the icon of the remote location next to the remote computer's name.</summary>
        private void UpdateRightComboboxIcon(string path)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                FolderItem item = RemoteDropDownList.FirstOrDefault(x => x.Path == path || x.DisplayName == path);
                RemoteComputer.Source = item != null ? item.Image : null;
            }));
        }

        // Bytes of the running file on each connection, as its chunks are reported.
        private readonly string[] progressPath = new string[2];
        private readonly long[] progressBytes = new long[2];

        /// <summary>
        /// Progress of the running file: the engine reports the bytes of each chunk, which add up per
        /// connection until another file (or the same one again) starts; the bar (0-100) and the text
        /// show the percentage of the file.
        /// </summary>
        public void UpdateComment(string path, long chunkBytes, long fileSize, TimeSpan elapsed, int con, Action<string, long, string, int> progress = null)
        {
            if (progressPath[con] != path || progressBytes[con] >= fileSize)
            {
                progressPath[con] = path;
                progressBytes[con] = 0;
            }
            progressBytes[con] += chunkBytes;
            long percentage = fileSize > 0 ? Math.Min(100, (progressBytes[con] * 100) / fileSize) : 100;
            if (progress != null)
            {
                progress(path, percentage, percentage + "%", con);
            }
            else
            {
                OnProgressBarStatusChanged(path, percentage, percentage + "%", con);
            }
        }

        /// <summary>The panes take no input while a transfer runs.</summary>
        public void FTGridDisable()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                FTGrid.IsEnabled = false;
                FTGrid.Opacity = 0.3;
            }));
        }

        /// <summary>Hides the progress panel and gives the panes back.</summary>
        public void FTP_Close()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                FTProgress.Visibility = Visibility.Collapsed;
                ConfirmationGrid.Visibility = Visibility.Collapsed;
                FTGrid.IsEnabled = true;
                FTGrid.Opacity = 1;
            }));
        }

        /// <summary>After a download: the progress panel goes and the transfer buttons follow the selections.</summary>
        private void UpdateButtonVisibility()
        {
            FTP_Close();
            UpdateArrow();
        }

        /// <summary>After an upload: the same as UpdateButtonVisibility.</summary>
        public void UpdateButtonVisibilityAfterUpload()
        {
            UpdateButtonVisibility();
        }

        /// <summary>The transfer buttons are usable when something is selected on their side.</summary>
        public void UpdateArrow()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                viewerToHost.IsEnabled = LeftFolderListing.SelectedItems.Count > 0;
                hostToViewer.IsEnabled = RightFolderListing.SelectedItems.Count > 0;
            }));
        }

        /// <summary>
        /// A selection in either pane decides what its buttons can do: the transfer buttons
        /// (UpdateArrow), and inside a folder the pane's Delete, which stays disabled until an item
        /// is selected.
        /// </summary>
        private void FolderListing_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateArrow();
            bool bLeft = sender == LeftFolderListing;
            Button deleteBtn = bLeft ? LeftTopPanelDeleteBtn : RightTopPanelDeleteBtn;
            bool bInFolder = bLeft ? RPCConstants.IsFolderPath(RPCConstants.LeftSourcePath) : IsRemoteNotInRoot;
            deleteBtn.IsEnabled = bInFolder && (bLeft ? LeftFolderListing.SelectedItems.Count : RightFolderListing.SelectedItems.Count) > 0;
            deleteBtn.Opacity = deleteBtn.IsEnabled ? 1d : 0.5;
        }

        /// <summary>Lists the current remote folder again (after an upload).</summary>
        public void UpdateRemoteList(bool wait)
        {
            RefreshRemoteFolderListing(RPCConstants.RightSourcePath, wait);
        }

        /// <summary>Lists the current local folder again (after a download).</summary>
        private void UpdateLocalList()
        {
            Dispatcher.Invoke(new Action(() => RefreshFolderListing(RPCConstants.LeftSourcePath)));
        }

        #endregion

        #region Local pane

        /// <summary>The local pane's root: the drives, each also in the header's drop-down.</summary>
        private void PopulateFolders(string path)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                LeftFolderList.Clear();
                LeftFolderListing.ItemsSource = LeftFolderList;
                localDropDownDict.Clear();
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    string name = drive.Name;
                    try
                    {
                        if (drive.IsReady && !string.IsNullOrEmpty(drive.VolumeLabel))
                        {
                            name = drive.VolumeLabel + " (" + drive.Name.TrimEnd('\\') + ")";
                        }
                    }
                    catch (Exception)
                    {
                    }
                    LeftFolderList.Add(new FolderItem
                    {
                        isFolder = true,
                        Folder = name,
                        DisplayName = name,
                        Path = drive.Name,
                        nType = 4,
                        Image = IconReader.GetFolderIcon(drive.Name, IconReader.IconSize.Small, IconReader.FolderType.Closed),
                    });
                    localDropDownDict[name] = drive.Name;
                }
                LeftHeader.ItemsSource = LeftFolderList.ToList();
                LeftHeader.Text = Properties.strings.Header_Computer;
                RPCConstants.LeftSourcePath = path;
                ItemsCountMessage = LeftFolderList.Count + " " + Properties.strings.Text_Folders;
                // At the drive list there is nothing to go up to or create in, as LocalHome_Click sets it.
                EnableLocalFolderButtons(false);
                UpdatePreviousPathToLocalQueue(path);
            }));
        }

        /// <summary>Home, Up and New Folder of the local pane, greyed while disabled.</summary>
        private void EnableLocalFolderButtons(bool enabled)
        {
            double opacity = enabled ? 1d : 0.5;
            LocalHome.IsEnabled = LocalFolderUp.IsEnabled = LeftTopPanelCreateNewFolderBtn.IsEnabled = enabled;
            LocalHome.Opacity = LocalFolderUp.Opacity = LeftTopPanelCreateNewFolderBtn.Opacity = opacity;
        }

        /// <summary>Opens a local folder: its contents in the pane and its path in the header.</summary>
        private void EnumerateFolder(string path)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                RefreshFolderListing(path);
                RPCConstants.LeftSourcePath = path;
                LeftHeader.Text = path;
                // Inside a folder Home, Up and New Folder act again (the drive list disables them).
                EnableLocalFolderButtons(true);
                UpdatePreviousPathToLocalQueue(path);
            }));
        }

        /// <summary>
        /// Goes back one entry in the local history, as RemoteFolderPrevious_Click does on the remote
        /// side; a folder that no longer exists is not opened.
        /// </summary>
        private void LocalFolderPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (PreviousLocalFolderPaths.Count > 0)
                {
                    string sPreviousPath = PreviousLocalFolderPaths.Pop();
                    if (sPreviousPath == "Computer" || Directory.Exists(sPreviousPath))
                    {
                        // Tracked before the listing, so going back pushes nothing.
                        sPreviousLocalQueuePath = sPreviousPath;
                        if (sPreviousPath == "Computer")
                        {
                            LocalHome_Click(sender, e);
                        }
                        else
                        {
                            EnumerateFolder(sPreviousPath);
                        }
                    }
                    else
                    {
                        UpdateMultipleTransferLogsUI("Folder path " + sPreviousPath + " does not exist at local computer");
                        CommonUtilityFunctions.ShowMsgBox(this, "'" + sPreviousPath + "' is unavaiable", 1, Strings.ERROR);
                    }
                }
                UpdatePreviousLocalFolderButtonUI();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderPrevious_Click " + ex.ToString());
            }
        }

        /// <summary>
        /// The local back stack: the folder shown is pushed only when a different one replaces it, as
        /// UpdatePreviousPathToRemoteQueue does.
        /// </summary>
        private void UpdatePreviousPathToLocalQueue(string sFolderpath)
        {
            if (!string.IsNullOrEmpty(sFolderpath) && sFolderpath != sPreviousLocalQueuePath)
            {
                if (!string.IsNullOrEmpty(sPreviousLocalQueuePath))
                {
                    PreviousLocalFolderPaths.Push(sPreviousLocalQueuePath);
                }
                sPreviousLocalQueuePath = sFolderpath;
            }
            UpdatePreviousLocalFolderButtonUI();
        }

        /// <summary>Back is enabled while the local history has entries, greyed at 0.5 when it is empty.</summary>
        private void UpdatePreviousLocalFolderButtonUI()
        {
            LocalFolderPrevious.IsEnabled = PreviousLocalFolderPaths.Count > 0;
            LocalFolderPrevious.Opacity = LocalFolderPrevious.IsEnabled ? 1d : 0.5;
        }

        /// <summary>
        /// Type-ahead in a pane: selects the next item whose name starts with the typed text, after the
        /// one selected now.
        /// </summary>
        private void FolderListingSearch(string text, string side)
        {
            ListBox list = side == "left" ? (ListBox)LeftFolderListing : null;
            System.Collections.IList items = side == "left" ? (System.Collections.IList)LeftFolderList : RightFolderList;
            object selected = side == "left" ? LeftFolderListing.SelectedItem : RightFolderListing.SelectedItem;
            int start = selected != null ? items.IndexOf(selected) + 1 : 0;
            for (int i = 0; i < items.Count; i++)
            {
                FolderItem item = items[(start + i) % items.Count] as FolderItem;
                if (item != null && (item.Folder ?? item.DisplayName ?? string.Empty).StartsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    if (list != null)
                    {
                        list.SelectedItem = item;
                        list.ScrollIntoView(item);
                    }
                    else
                    {
                        RightFolderListing.SelectedItem = item;
                        RightFolderListing.ScrollIntoView(item);
                    }
                    return;
                }
            }
        }

        /// <summary>Puts the selected local item's name into edit mode; false when it cannot be edited.</summary>
        private bool SetCurrentItemInEditMode(bool editMode, object sender)
        {
            LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
            if (LeftCurrentContextItem == null)
            {
                return false;
            }
            foreach (Borgstrup.EditableTextBlock.EditableTextBlock block in FindVisualChildren<Borgstrup.EditableTextBlock.EditableTextBlock>(LeftFolderListing))
            {
                if (block.Text == LeftCurrentContextItem.Folder && block.IsEditable)
                {
                    block.IsInEditMode = editMode;
                    _isFolderInRename = editMode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Renames the local item whose name was edited to the typed name.</summary>
        private void LocalRename(object sender)
        {
            Borgstrup.EditableTextBlock.EditableTextBlock block = sender as Borgstrup.EditableTextBlock.EditableTextBlock;
            FolderItem item = LeftCurrentContextItem;
            _isFolderInRename = false;
            if (block == null || item == null || string.IsNullOrWhiteSpace(block.Text))
            {
                return;
            }
            string newName = block.Text.Trim();
            string newPath = Path.Combine(Path.GetDirectoryName(item.Path.TrimEnd('\\')), newName);
            if (string.Equals(newPath, item.Path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            try
            {
                if (item.isFolder)
                {
                    Directory.Move(item.Path, newPath);
                }
                else
                {
                    File.Move(item.Path, newPath);
                }
                item.Path = newPath;
                item.Folder = newName;
                UpdateProgress(Properties.strings.Text_Successfullyrenamedthefilefolder + " : " + newName);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("LocalRename : " + ex.Message);
                CommonUtilityFunctions.ShowMsgBox(this, ex.Message, 1);
            }
            RefreshFolderListing(RPCConstants.LeftSourcePath);
        }

        /// <summary>Free bytes on the drive ("C:" or "C:\").</summary>
        private long GetDriveFreeSpace(string drive)
        {
            try
            {
                return new DriveInfo(drive.TrimEnd('\\') + "\\").AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("GetDriveFreeSpace : " + ex.Message);
                return 0;
            }
        }

        /// <summary>Puts the keyboard focus on a cell of the remote list.</summary>
        private void SetFocusOnCell(DataGrid grid, int row, int column)
        {
            if (row < 0 || row >= grid.Items.Count || column < 0 || column >= grid.Columns.Count)
            {
                return;
            }
            grid.CurrentCell = new DataGridCellInfo(grid.Items[row], grid.Columns[column]);
            grid.ScrollIntoView(grid.Items[row]);
            grid.Focus();
        }

        #endregion

        #region Remote listing and commands

        /// <summary>Whether the host lists folders as JSON (newer hosts).</summary>
        private bool VersionCheckForListJson()
        {
            return CheckHostVersion(7700, 780) >= 0;
        }

        /// <summary>
        /// Lists a remote folder ("\" is the host's drives) into the remote pane: command, the path's
        /// byte count and the UTF-8 path; the host answers with the number of entries and one fixed-size
        /// entry (HtoVStruct) each.
        /// </summary>
        private bool ListFiles(string path, bool wait = false, int con = 0, bool bUDPtransfer = false)
        {
            byte[] pathBytes = Encoding.UTF8.GetBytes(path);
            SocketCommunication.GetInstance.Send(new byte[] { CMD_LIST }, 1, con);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathBytes.Length), 4, con);
            SocketCommunication.GetInstance.Send(pathBytes, pathBytes.Length, con);
            byte[] countBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref countBytes, 4, wait ? -1 : 0, con);
            int count = BitConverter.ToInt32(countBytes, 0);
            if (count < 0)
            {
                return false;
            }
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(HtoVStruct));
            List<FolderItem> items = new List<FolderItem>();
            for (int i = 0; i < count; i++)
            {
                byte[] entry = new byte[size];
                SocketCommunication.GetInstance.Receive(ref entry, size, 0, con);
                HtoVStruct h = new HtoVStruct();
                DeSerialize(entry, ref h);
                items.Add(ToFolderItem(h.m_type, h.m_name, h.m_FullPath, h.lsize, string.Empty));
            }
            ShowRemoteItems(items);
            return true;
        }

        private class RemoteEntry
        {
            public string name { get; set; }
            public string path { get; set; }
            public int type { get; set; }
            public string size { get; set; }
            public string date { get; set; }
        }

        /// <summary>
        /// Lists a remote folder as JSON: the same request with its own command; the host answers with
        /// the byte count and a UTF-8 JSON array of {name, path, type, size, date}.
        /// </summary>
        private bool ListFilesJson(string path, bool bUpdateHeader, int con, bool bUDPtransfer)
        {
            byte[] pathBytes = Encoding.UTF8.GetBytes(path);
            SocketCommunication.GetInstance.Send(new byte[] { CMD_LIST_JSON }, 1, con);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathBytes.Length), 4, con);
            SocketCommunication.GetInstance.Send(pathBytes, pathBytes.Length, con);
            byte[] lenBytes = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lenBytes, 4, 0, con);
            int len = BitConverter.ToInt32(lenBytes, 0);
            if (len < 0)
            {
                return false;
            }
            byte[] json = new byte[len];
            if (len > 0)
            {
                SocketCommunication.GetInstance.Receive(ref json, len, 0, con);
            }
            List<RemoteEntry> entries = JsonConvert.DeserializeObject<List<RemoteEntry>>(Encoding.UTF8.GetString(json)) ?? new List<RemoteEntry>();
            ShowRemoteItems(entries.Select(x => ToFolderItem(x.type, x.name, x.path, x.size, x.date)).ToList());
            return true;
        }

        // Entry types as the host sends them: 1 folder, 2 file, 4 drive.
        private FolderItem ToFolderItem(int type, string name, string path, string size, string date)
        {
            bool folder = type != 2;
            long bytes;
            long.TryParse(size, out bytes);
            return new FolderItem
            {
                isFolder = folder,
                nType = type,
                Folder = name,
                DisplayName = name,
                Path = path,
                Size = folder ? string.Empty : SizeConvertor(size),
                SizeInBytes = bytes,
                ModifiedDate = date,
                Image = folder ? IconReader.GetFolderIcon(name, IconReader.IconSize.Small, IconReader.FolderType.Closed)
                               : IconReader.GetFileIcon(name, IconReader.IconSize.Small, false),
            };
        }

        private void ShowRemoteItems(List<FolderItem> items)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                RightFolderList.Clear();
                foreach (FolderItem item in items.Where(x => x.isFolder).Concat(items.Where(x => !x.isFolder)))
                {
                    RightFolderList.Add(item);
                }
                int folders = items.Count(x => x.isFolder);
                RemoteItemCountDis.Text = folders + " " + Properties.strings.Text_Folders + ", " + (items.Count - folders) + " " + Properties.strings.Text_Files;
            }));
        }

        /// <summary>Deletes a remote file: command, byte count, UTF-8 path; 1 when the host answers 9.</summary>
        private int RemoteDeleteFileAsync(string path)
        {
            return RemoteDelete(CMD_DELETE_FILE, path);
        }

        private int RemoteDeleteFolderAsync(string path)
        {
            return RemoteDelete(CMD_DELETE_FOLDER, path);
        }

        private int RemoteDelete(byte command, string path)
        {
            waitBeforeClose = true;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(path);
                SocketCommunication.GetInstance.Send(new byte[] { command }, 1, 0);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(data.Length), 4, 0);
                SocketCommunication.GetInstance.Send(data, data.Length, 0);
                byte[] reply = new byte[4];
                SocketCommunication.GetInstance.Receive(ref reply, 4, 0, 0);
                return BitConverter.ToInt32(reply, 0) == DELETE_SUCCESS ? 1 : 0;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                InitiateReconnection("RemoteDelete", 0, ex.ToString());
                return 0;
            }
            finally
            {
                waitBeforeClose = false;
            }
        }

        /// <summary>
        /// Expands the remote selection into the files to download: command, the number of paths, each
        /// path (byte count + UTF-8); the host answers with entries (byte count, UTF-8 path, 8-byte size)
        /// closed by a 0 count. Fills H2VBackupList and FileSizeArray; notEnoughSpace is set when the
        /// total does not fit on the local drive.
        /// </summary>
        private bool InitiateBackupFromHost(CArchiveList list, ref bool notEnoughSpace)
        {
            try
            {
                SocketCommunication.GetInstance.Send(new byte[] { CMD_BACKUP_LIST }, 1, 0, true);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(list.Items.Count), 4, 0, true);
                foreach (string path in list.Items)
                {
                    byte[] p = Encoding.UTF8.GetBytes(path);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(p.Length), 4, 0, true);
                    SocketCommunication.GetInstance.Send(p, p.Length, 0, true);
                }
                H2VBackupList.Clear();
                FileSizeArray.Clear();
                ExistingItemDictionary.Clear();
                TotalBackupSetSize = 0;
                while (true)
                {
                    byte[] lenBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lenBytes, 4, -1, 0, true);
                    int len = BitConverter.ToInt32(lenBytes, 0);
                    if (len <= 0 || App.stopFT || App.H2VStop)
                    {
                        break;
                    }
                    byte[] p = new byte[len];
                    SocketCommunication.GetInstance.Receive(ref p, len, 0, 0, true);
                    byte[] sizeBytes = new byte[8];
                    SocketCommunication.GetInstance.Receive(ref sizeBytes, 8, 0, 0, true);
                    string path = Encoding.UTF8.GetString(p);
                    long size = BitConverter.ToInt64(sizeBytes, 0);
                    H2VBackupList.Add(new KeyValuePair<string, long>(path, size));
                    FileSizeArray[path] = size;
                    // StartH2VBackup asks before a file that is already in the local folder is overwritten.
                    ExistingItemDictionary[path] = File.Exists(LocalPathOf(path));
                    TotalBackupSetSize += size;
                }
                TotalBackupFileCount = H2VBackupList.Count;
                string drive = RPCConstants.LeftSourcePath.Replace('/', '\\').TrimStart('\\').Split('\\')[0];
                notEnoughSpace = GetDriveFreeSpace(drive) < TotalBackupSetSize;
                if (notEnoughSpace)
                {
                    UpdateProgress(Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain);
                }
                return !notEnoughSpace && H2VBackupList.Count > 0;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitiateBackupFromHost : " + ex);
                return false;
            }
        }

        /// <summary>
        /// Receives the file the host sends after a download request: its 8-byte size, then chunks
        /// (4-byte count + data) until a 0 count; written under the local folder with the path it has
        /// below the remote folder. Always true: Download_File takes false as a switch to UDP, which
        /// this build does not open; a file that ends short marks the download partial instead.
        /// </summary>
        private bool ReceiveCommandFromHost(ref Stopwatch watch, string strPath, int con)
        {
            string localPath = LocalPathOf(strPath);
            byte[] sizeBytes = new byte[8];
            SocketCommunication.GetInstance.Receive(ref sizeBytes, 8, -1, con, true);
            long fileSize = BitConverter.ToInt64(sizeBytes, 0);
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            long done = 0;
            using (FileStream fs = new FileStream(localPath, FileMode.Create, FileAccess.Write))
            {
                while (true)
                {
                    byte[] lenBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lenBytes, 4, 0, con, true);
                    int len = BitConverter.ToInt32(lenBytes, 0);
                    if (len <= 0)
                    {
                        break;
                    }
                    byte[] chunk = new byte[len];
                    SocketCommunication.GetInstance.Receive(ref chunk, len, 0, con, true);
                    fs.Write(chunk, 0, len);
                    done += len;
                    UpdateComment(strPath, len, fileSize, watch.Elapsed, con);
                    if (App.stopFT || App.abortFT || App.H2VStop)
                    {
                        break;
                    }
                }
            }
            if (done < fileSize && !(App.stopFT || App.abortFT || App.H2VStop))
            {
                App.H2VPartialTransferFailure = true;
            }
            return true;
        }

        /// <summary>Where a remote file lands: its path below the remote folder, under the local folder.</summary>
        private static string LocalPathOf(string strPath)
        {
            string relative = strPath.Substring(Math.Min(RPCConstants.RightSourcePath.TrimEnd('\\').Length, strPath.Length)).TrimStart('\\', '/');
            return Path.Combine(RPCConstants.LeftSourcePath, relative.Replace('/', '\\'));
        }

        #endregion

        #region Printing and transfer log

        /// <summary>The print flow's connection to the host: the same relay websocket as the transfer.</summary>
        private void InitializeRPCPrintClientSocketForWebSocket(bool reconnection)
        {
            initializeClientSocketForWebSocket(reconnection);
        }

        /// <summary>
        /// Receives the document the host's printer driver sends after its name, size and date (chunks
        /// of a 4-byte count and data, closed by a 0 count; the same framing as a download), saves it
        /// under the data folder and prints it.
        /// </summary>
        private void StartPrintEngine(string extension, string fileName)
        {
            RPCFTLog.WriteLogFile("StartPrintEngine [" + fileName + "] [" + extension + "]");
            string folder = App.dataPath.TrimEnd('\\') + "\\RemotePC";
            Directory.CreateDirectory(folder);
            string localPath = Path.Combine(folder, fileName);
            using (FileStream fs = new FileStream(localPath, FileMode.Create, FileAccess.Write))
            {
                while (true)
                {
                    byte[] lenBytes = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lenBytes, 4, 0, 0, false);
                    int len = BitConverter.ToInt32(lenBytes, 0);
                    if (len <= 0)
                    {
                        break;
                    }
                    byte[] chunk = new byte[len];
                    SocketCommunication.GetInstance.Receive(ref chunk, len, 0, 0, false);
                    fs.Write(chunk, 0, len);
                }
            }
            PrintImage(localPath);
        }

        /// <summary>The transfer log is posted as the engine does it (CFTSubSet.StartFTLogAPI).</summary>
        private void StartFTLogAPI(object jsonFilePath)
        {
            new CFTSubSet(this, ref stopwatch, RPCConstants.RightSourcePath, RPCConstants.LeftSourcePath, ft_type.ft_upload, ref emptyList).StartFTLogAPI(jsonFilePath);
        }

        private List<string> emptyList = new List<string>();

        #endregion

        #region Host version checks

        private static int HostVersionNumber()
        {
            int v;
            int.TryParse(new string((App.hostVersion ?? string.Empty).Where(char.IsDigit).ToArray()), out v);
            return v;
        }

        /// <summary>
        /// 0 or more when the host (Windows or Mac, by its version digits) has a feature; Linux and
        /// Android hosts ("6", "4") have them all, as in SendViewerVer_GetHostVer.
        /// </summary>
        private static int CheckHostVersion(int windows, int mac)
        {
            if (App.hostOsType == "6" || App.hostOsType == "4")
            {
                return 1;
            }
            int v = HostVersionNumber();
            return v.CompareTo(App.ISHostMAC ? mac : windows);
        }

        public static int VersionCheckForAckFix() { return CheckHostVersion(7612, 765); }
        public static int VersionCheckForAckAfter25Chunk() { return CheckHostVersion(7630, 770); }
        public static int VersionCheckForAckAfter25ChunkForV2HResume() { return CheckHostVersion(7640, 775); }
        public static int VersionCheckForDualEngine() { return CheckHostVersion(7630, 770); }
        public static int VersionCheckForRemoveEncryption() { return CheckHostVersion(7640, 775); }
        public static int VersionCheckForSessionId() { return CheckHostVersion(7620, 766); }
        private int VersionCheckForAllowDeny() { return CheckHostVersion(7612, 765); }
        private int VersionCheckForLanValidation() { return CheckHostVersion(7620, 766); }
        private int VersionCheckForManyToOne() { return CheckHostVersion(7640, 775); }
        private bool VersionCheckForOptimizedDeleteSupport() { return CheckHostVersion(7640, 775) >= 0; }
        private bool VersionCheckForUdpSupport() { return false; }

        /// <summary>Whether connection con has been switched to UDP for the upload.</summary>
        public static bool SwichToUdpCheck(int con)
        {
            return con == 0 ? App.V2HSwitchToUdp : App.V2HSwitchToUdp2;
        }

        /// <summary>A byte count as text: "512 bytes", "1.5 KB", "2.25 MB", "1.02 GB".</summary>
        public static string SizeConvertor(string bytesText)
        {
            double bytes;
            if (!double.TryParse(bytesText, out bytes))
            {
                return bytesText;
            }
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            int unit = 0;
            while (bytes >= 1024 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return unit == 0 ? bytes + " bytes" : Math.Round(bytes, 2) + " " + units[unit];
        }

        private static int htonl(int value)
        {
            return IPAddress.HostToNetworkOrder(value);
        }

        /// <summary>The first IPv4 address of this machine that is not the loopback.</summary>
        private string GetLocalIPAddress()
        {
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                {
                    App.ViewerLocalIP = ip.ToString();
                    return App.ViewerLocalIP;
                }
            }
            return "127.0.0.1";
        }

        #endregion
    }
}
