/*
 * Uploads a selected list of files and folders between the local and remote sides in batches, and
 * reports progress and outcome in the browser window. DoUpload picks the source and destination
 * roots from the direction flag, has calculate_total_progress_info total the item count and size,
 * then takes up to 100 paths at a time from m_file_lst_enum and hands each batch to a new
 * CFTSubSet over the stored socket or web socket. Global App flags are checked between batches, so
 * a stop, network abort, low-space or permission condition ends the loop early. After a clean
 * finish, a completion byte is sent and, for some hosts, a status reply is awaited, with reconnect
 * retries handled by ExecuteWithDelay. CFTEventLog is a locked string queue whose flag Add sets
 * and GetEventList clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Windows.Threading;
using ObbeZa;
using WebSocketClient;
using WebSocketClient_Con2;


/// <summary>
/// Thread-safe list of event strings: producers call Add, a consumer blocks in Wait_for_event and
/// then drains the list with GetEventList.
/// </summary>
internal class CFTEventLog
{
    /// <summary>
    /// Set by Add and cleared by GetEventList whether or not anything was drained; Wait_for_event
    /// polls it.
    /// </summary>
    private bool m_bevent_flag;
    private List<string> m_strList;
    private readonly object m_lock = new object();

    public CFTEventLog()
    {
        m_bevent_flag = false;
        m_strList = new List<string>();
    }

    ~CFTEventLog()
    {
        if (m_strList != null)
        {
            m_strList.Clear();
            m_strList = null;
        }
    }

    public void Add(string strItem)
    {
        lock (m_lock)
        {
            m_strList.Add(strItem);
            m_bevent_flag = true;
        }
    }

    /// <summary>
    /// Polls every 2 seconds, so an Add is noticed up to 2 seconds late; it never times out and
    /// only ever returns true.
    /// </summary>
    public bool Wait_for_event()
    {
        while (m_bevent_flag == false)
            Thread.Sleep(2000);
        return true;
    }

    /// <summary>
    /// Empties the caller's list first, then moves all stored items into it under the lock. Returns
    /// 1 when at least one item moved and -1 when none, leaving the caller's list empty in that
    /// case.
    /// </summary>
    public int GetEventList(ref List<string> evtOutLst)
    {
        int rstat = 1;
        evtOutLst.Clear();
        lock (m_lock)
        {
            if (m_strList != null)
            {
                if (m_strList.Count() > 0)
                {
                    foreach (string tempName in m_strList)
                    {
                        evtOutLst.Add(tempName);
                    }
                    m_strList.Clear();
                }
                else
                    rstat = -1;
            }
            else
                rstat = -1;
            m_bevent_flag = false;
        }
        return rstat;
    }
};

/// <summary>
/// Holds the source root, destination root and command type that the derived transfer class fills
/// in before sending.
/// </summary>
internal class CFTBase
{
    protected string m_strSource_parent_path;
    protected string m_strDest_parent_path;
    protected ft_type m_nCommandType;

    public CFTBase() { }
};

internal class CFileTransfer : CFTBase
{
    private CArchiveList m_InputList;                         // List of files\folders selected/dropped
    private CFileListEnumerator m_file_lst_enum;              // File List enumerator object
    private CProgressInfo m_progress_info;                    // Progress info object
    /// <summary>
    /// Created in the constructor; nothing else in this class reads or writes it.
    /// </summary>
    private CFTEventLog m_event_log;
    /// <summary>
    /// At most one of rpcSock and rpcWebSock is replaced per DoUpload call, with the plain socket
    /// preferred. A null argument leaves the value from an earlier call in place.
    /// </summary>
    System.Net.Sockets.Socket rpcSock;
    RPCWebSocketClient rpcWebSock;
    /// <summary>
    /// Batch currently being sent; null until the first batch starts, and replaced for every
    /// following batch.
    /// </summary>
    CFTSubSet mainSet;

    ObbeZa.Browser BInstance;

    /// <summary>
    /// AbortThread aborts it only when it is set and still alive.
    /// </summary>
    Thread mainThrd;

    public CFileTransfer(ObbeZa.Browser BrowserInstance)
    {
        RPCFTLog.WriteLogFile("File transfer started...");
        BInstance = BrowserInstance;
        m_InputList = new CArchiveList();
        m_file_lst_enum = new CFileListEnumerator();
        m_progress_info = new CProgressInfo();
        m_event_log = new CFTEventLog();
    }

    /// <summary>
    /// Passes reconnected sockets on to the batch in progress; before the first batch exists it
    /// does nothing.
    /// </summary>
    public void ResumeV2h(System.Net.Sockets.Socket NewSock, RPCWebSocketClient WebSock, RPCWebSocketClient_Con2 webshock2)
    {
        if (mainSet != null)
        {
            mainSet.UpdateSocketAfterReconnection(NewSock, WebSock, webshock2);
        }
    }

    public void AbortThread()
    {
        if (mainThrd != null && mainThrd.IsAlive)
        {
            mainThrd.Abort();
        }
    }

    /// <summary>
    /// Returns the last GetNextSet status, or 1 when stopFT was already set and enumeration was
    /// skipped. A break out of the batch loop leaves the positive status of the batch just sent.
    /// </summary>
    public int DoUpload(CArchiveList m_SendInputList, Socket sock = null, RPCWebSocketClient m_WebSock = null, bool bIsViewerToHostBackup = true)
    {
        int rstat = 1;

        BInstance.FTGridDisable();
        BInstance.OnProgressBarStatusChanged("Start", 0, "0", 0);
        BInstance.FTP_Show();

        BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Acquiringfiledetails);

        // Initialize sender\receiver class objects

        m_InputList = m_SendInputList;

        if (sock != null)
        {
            rpcSock = sock;
        }
        else if (m_WebSock != null)
        {
            rpcWebSock = m_WebSock;
        }

        // True sends from the left root to the right root; false swaps the two, so the same batch
        // code serves both directions.
        if (bIsViewerToHostBackup)
        {
            m_strSource_parent_path = ObbeZa.RPCConstants.LeftSourcePath;
            m_strDest_parent_path = ObbeZa.RPCConstants.RightSourcePath;
        }
        else
        {
            m_strSource_parent_path = ObbeZa.RPCConstants.RightSourcePath;
            m_strDest_parent_path = ObbeZa.RPCConstants.LeftSourcePath;
        }

        RPCFTLog.WriteLogFile("File transfer SourcePath :  " + m_strSource_parent_path);
        RPCFTLog.WriteLogFile("File transfer DestinationPath :  " + m_strDest_parent_path);

        m_nCommandType = ft_type.ft_upload;
        // Each preparation step is guarded separately, so a stop request raised during enumeration
        // skips the remaining steps.
        if (!ObbeZa.App.stopFT)
        {
            m_file_lst_enum.Init_input_list(ref m_InputList);          // Enumerate the input list
        }
        if (!ObbeZa.App.stopFT)
        {
            calculate_total_progress_info();             // Enumerate the list for more info
        }
        List<string> nextSetLst = new List<string>();
        long fileCount = 0;
        if (!ObbeZa.App.stopFT)
        {
            // Fetches at most 100 paths; a status of zero or less means nothing is left and the
            // loop below never runs.
            rstat = m_file_lst_enum.GetNextSet(ref nextSetLst, 100);
        }

        // The same stopwatch is passed by reference to every batch, so timing runs across the
        // whole upload.
        System.Diagnostics.Stopwatch stop = new System.Diagnostics.Stopwatch();
        stop.Start();

        ObbeZa.App.previousFile1 = string.Empty;
        ObbeZa.App.previousFile2 = string.Empty;

        if (!ObbeZa.App.stopFT)
        {
            while (rstat > 0)
            {
                // Each batch gets a fresh CFTSubSet built from the current roots, command type and
                // connections.
                mainSet = new CFTSubSet(BInstance, ref stop, m_strSource_parent_path, m_strDest_parent_path, m_nCommandType, ref nextSetLst, rpcSock, rpcWebSock);
                mainSet.DoUpload();

                // Counted before the shared list is cleared and refilled by reference. For
                // example, 250 paths arrive as 100, 100 and 50, giving 250 when no break occurs.
                fileCount += nextSetLst.Count();
                nextSetLst.Clear();

                // A destination permission problem ends the loop without a message of its own; the
                // other flags below log and show their reason.
                if (ObbeZa.App.V2HDestPerIssue)
                {
                    break;
                }

                if (ObbeZa.App.abortInsufficientSpace)
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to Low disk space in destination");
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);
                    break;
                }

                if (ObbeZa.App.stopFT)
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation");
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransferaborted);
                    break;
                }

                if (ObbeZa.App.abortFT)
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain);
                    break;
                }

                if (ObbeZa.App.H2VStop)
                {
                    RPCFTLog.WriteLogFile("File transfer aborted due to Stop Operation during acknowledgement");
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransferaborted);
                    break;
                }

                rstat = m_file_lst_enum.GetNextSet(ref nextSetLst, 100);
            }
        }

        if (stop.IsRunning)
        {
            stop.Stop();
        }

        // Only a run that ended with no stop, abort, space or permission flag sends the one-byte
        // value 41 through the shared SocketCommunication instance.
        if (!ObbeZa.App.abortFT && !ObbeZa.App.stopFT && !ObbeZa.App.H2VStop && !ObbeZa.App.abortInsufficientSpace && !ObbeZa.App.V2HDestPerIssue)
        {
            byte[] data1 = new byte[1];

            data1[0] = 41;
            bool Retry = false;
            int nRetry = 0;
            do
            {
                try
                {
                    ObbeZa.SocketCommunication.GetInstance.Send(data1, 1, 0, true);
                    // The version string loses its dots before parsing, so "7.3.2" becomes 732 and
                    // waits for a reply, while "7.3.1" gives 731 and waits only if either OS type
                    // check matches.
                    if (Convert.ToInt32(ObbeZa.App.hostVersion.Replace(".", "").Trim()) > 731 || ObbeZa.Browser.RPC_FT_H_OSTYPE == 7 || ObbeZa.App.hostOsType == "4")
                    {
                        byte[] data2 = new byte[4];
                        ObbeZa.RPCFTLog.WriteLogFile("Waiting for ack from host (V2H)");
                        ObbeZa.SocketCommunication.GetInstance.Receive(ref data2, 4, -1, 0, true);
                        // A reply of zero means the host reported no write failures; any other
                        // value marks a partial transfer failure. The progress panel is closed
                        // only on this reply path.
                        int rsp = BitConverter.ToInt32(data2, 0);
                        ObbeZa.RPCFTLog.WriteLogFile("got ack from host (V2H)" + rsp.ToString());
                        if (rsp == 0)
                        {
                            if (ObbeZa.App.V2HReadFailure)
                            {
                                BInstance.UpdateProgress(ObbeZa.Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                                ObbeZa.RPCFTLog.WriteLogFile("Viewer read issue: One or more file(s) didn't transfer successfully");
                            }
                            ObbeZa.App.V2HPartialTransferFailure = false;
                        }
                        else
                        {
                            ObbeZa.App.V2HPartialTransferFailure = true;
                            BInstance.UpdateProgress(ObbeZa.Properties.strings.Message_Anerroroccurredwhiletransferringoneormorefilesastheydonothavereadwritepermission);
                            ObbeZa.RPCFTLog.WriteLogFile("Host write issue: One or more file(s) didn't transfer successfully" + rsp.ToString());
                        }
                        BInstance.FTP_Close();
                    }
                    // Reaching here means the send (and any reply) succeeded, so the retry loop
                    // ends.
                    nRetry = 0;
                    Retry = false;
                }
                catch (Exception e)
                {
                    // Any exception, including one from the send or receive, is treated as a lost
                    // connection. The pipe notice and the reconnect status are shown only on the
                    // first failure (nRetry 0), not on each retry.
                    RPCFTLog.WriteLogFile("Doupload..... + Exception [" + e.ToString() + "]");
                    Retry = true;
                    if (!ObbeZa.App.suiteLaunch && nRetry == 0)
                    {
                        BInstance.ClientPipe.WriteMessage("105|network break down");
                        ObbeZa.RPCFTLog.WriteLogFile("network break down.....");
                    }
                    BInstance.Connectionestablished = false;
                    if (nRetry == 0)
                    {
                        BInstance.UpdateConnectionStatus(ObbeZa.Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
                    }
                    bool isConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    if (ObbeZa.App.TestingLogEnable)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile("suiteLaunch: " + ObbeZa.App.suiteLaunch + " IsReconnecting: " + ObbeZa.App.SuiteReconnect + " SocketConnected: " + isConnected);
                    }
                    // In suite mode a reconnection thread is started only when none is
                    // reconnecting and the socket check says the link is down.
                    if (ObbeZa.App.suiteLaunch && !ObbeZa.App.SuiteReconnect && !isConnected)
                    {
                        // A new thread is created when none exists or the previous one has
                        // finished; a thread that is still alive is left running.
                        if (BInstance.SuiteReconnectionThread == null)
                        {
                            ObbeZa.RPCFTLog.WriteLogFile("Suite Reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(BInstance.StartSuiteReconnection);
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!BInstance.SuiteReconnectionThread.IsAlive)
                        {
                            ObbeZa.RPCFTLog.WriteLogFile("Suite reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(BInstance.StartSuiteReconnection);
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                    }
                    // Returns true once 20 retries are used up; abortFT is then set and the send
                    // is not attempted again.
                    if (ExecuteWithDelay(ref Retry, ref nRetry))
                    {
                        ObbeZa.RPCFTLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }

                }

            } while (Retry == true);
            ObbeZa.RPCFTLog.WriteLogFile("Total item count : " + fileCount.ToString());
        }

        // Cleared whatever the outcome, together with the UI restore steps that follow.
        ObbeZa.Browser.ViewerToHost = false;

        BInstance.UpdateButtonVisibilityAfterUpload();


        BInstance.UpdateRemoteList(true);
        BInstance.UpdateArrow();
        // Invoke blocks until the dispatcher thread has made the panels and refresh controls
        // clickable again.
        BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
        {
            BInstance.LeftTopPanel.IsHitTestVisible = true;
            BInstance.RightTopPanel.IsHitTestVisible = true;
            BInstance.LocalRefresh.IsHitTestVisible = true;
            BInstance.RemoteRefresh.IsHitTestVisible = true;
            BInstance.RightFolderListing.IsHitTestVisible = true;
            BInstance.LeftFolderListing.IsHitTestVisible = true;
        });

        // When a space, partial-failure, permission or read flag is set, no final message is shown
        // here and the earlier error text stays. Otherwise it shows aborted, skipped (when the
        // overwrite prompt was cancelled) or complete.
        if (!ObbeZa.App.abortInsufficientSpace && !ObbeZa.App.V2HPartialTransferFailure && !ObbeZa.App.V2HDestPerIssue && !ObbeZa.App.V2HReadFailure)
        {
            if (!ObbeZa.App.abortFT && !ObbeZa.App.stopFT && !ObbeZa.App.H2VStop)
            {
                if (BInstance.bOverrideCancelled)
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_SkippedtheFiletransfer);
                }
                else
                {
                    BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransfercomplete);
                }
            }
            else
            {
                BInstance.UpdateProgress(ObbeZa.Properties.strings.Text_Filetransferaborted);
            }
        }
        return rstat;
    }

    /// <summary>
    /// Cuts string1 back one folder at a time until string2 contains it. For "C:\a\b\" and
    /// "C:\a\c": "C:\a\b\" is not found, TrimEnd gives "C:\a\b", the last backslash is at index 4,
    /// and "C:\a\" is found and returned. When no backslash remains, the result is empty.
    /// </summary>
    private string returnCommonString(string string1, string string2)
    {
        string resultString = string.Empty;
        if (!string.IsNullOrEmpty(string1.Trim()) && !string.IsNullOrEmpty(string2.Trim()))
        {
            if (!(string2.Contains(string1.Trim())))
            {
                string1 = string1.Substring(0, string1.TrimEnd('\\').LastIndexOf("\\") + 1);
                resultString = returnCommonString(string1, string2);
            }
            else
            {
                resultString = string1.Trim();
            }
        }
        return resultString;
    }
    /// <summary>
    /// Below 20 attempts it adds one to the count, closes whichever connections are set, sleeps 5
    /// seconds and returns false so the caller retries. That allows at most 20 waits, about 100
    /// seconds. At the limit it sets abortFT, closes the connections, reports the failure and
    /// returns true.
    /// </summary>
    private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
    {
        int iRetryInterval = 5000;
        int iNoOfTimes = 20;
        if (nRetryCount < iNoOfTimes)
        {
            nRetryCount = nRetryCount + 1;
            Retry = true;
            if (rpcSock != null)
            {
                rpcSock.Close();
            }
            if (rpcWebSock != null)
            {
                rpcWebSock.CloseConnection();
            }
            Thread.Sleep(iRetryInterval);
            return false;
        }
        else
        {
            ObbeZa.App.abortFT = true;
            if (rpcSock != null)
            {
                rpcSock.Close();
            }
            if (rpcWebSock != null)
            {
                rpcWebSock.CloseConnection();
            }

            ObbeZa.RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
            BInstance.UpdateProgress(ObbeZa.Properties.strings.Error_UnabletotransferfileTryagain);
            return true;
        }
    }

    /// <summary>
    /// Counts with its own enumerator over m_InputList rather than m_file_lst_enum, adding each
    /// group of up to 1000 items to m_progress_info's running totals.
    /// </summary>
    public void calculate_total_progress_info()
    {
        CFileListEnumerator tempEnumerator = new CFileListEnumerator(ref m_InputList);
        long tempListSize = 0;
        long tempListCount = 0;

        if (ObbeZa.App.stopFT)
        {
            return;
        }

        int rstat = tempEnumerator.GetNextSetInfo(ref tempListCount, ref tempListSize, 1000);

        if (!ObbeZa.App.stopFT)
        {
            while (rstat > 0)
            {
                m_progress_info.inc_total_files(tempListCount);
                m_progress_info.add_to_total_size(tempListSize);

                rstat = tempEnumerator.GetNextSetInfo(ref tempListCount, ref tempListSize, 1000);
                if (ObbeZa.App.stopFT)
                {
                    break;
                }
                // A 10 ms pause between groups of 1000 items while counting.
                System.Threading.Thread.Sleep(10);
            }
        }

        // Totals are published even after an early stop, so they may cover only part of the list.
        BInstance.TotalBackupSetSize = m_progress_info.get_total_size();
        BInstance.TotalBackupFileCount = m_progress_info.get_total_files();

        ObbeZa.RPCFTLog.WriteLogFile("Total item(s) count = " + BInstance.TotalBackupFileCount);
        ObbeZa.RPCFTLog.WriteLogFile("Total Backup set size = " + BInstance.TotalBackupSetSize);
    }
};
