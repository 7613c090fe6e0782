/*
 * Uploads a set of local files and folders from the viewer to the host over the shared
 * SocketCommunication channel. DoUpload drops over-long paths, announces the upload, sends the
 * source and destination roots and one entry per item, then reads the host's reply listing files
 * that already exist there. upload_data creates remote folders, asks the user about overwrites,
 * sorts the accepted files by size, and streams them through upload_file, optionally splitting
 * them between connection 0 and connection 1 on two threads. Each file is sent whole by
 * StartFileTransfer or, on a retry of an unchanged file, continued by InitiateResumeBackupV2H from
 * the offset the host reports, using the chunk framing of the two SendChunk methods. Both threads
 * read and write the same App static flags, the fields of this object and App.JsonArray, whose
 * per-file records are written to disk and posted by StartFTLogAPI on background threads.
 */
using System;
using ObriTo;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Linq;

namespace ObbeZa
{
    class CFTSubSet : CFTBase
    {
        #region "Private Members"
        /// <summary>
        /// In this class the encryptor is used by the two SendChunk methods, on the branch taken
        /// when neither the HTML5 web-socket connection types nor the host-type and version check
        /// allow plain bytes to be sent.
        /// </summary>
        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        /// <summary>
        /// Compresses each chunk of a file whose extension is not found in
        /// RPCConstants.EXCLUDE_EXTN, inside SendChunkForProcessingWithCompression.
        /// </summary>
        public CompressionHelper compressTool = new CompressionHelper();
        /// <summary>
        /// Set by the constructor or UpdateSocketAfterReconnection. Sends and receives in this
        /// class go through SocketCommunication.GetInstance, not this field; the field is only
        /// closed by ExecuteWithDelay, before each retry sleep and again when retries run out.
        /// </summary>
        private Socket m_sock = null;
        /// <summary>
        /// Kept only when the constructor gets no raw socket, or replaced by
        /// UpdateSocketAfterReconnection; ExecuteWithDelay closes it once the retry limit is
        /// reached.
        /// </summary>
        private WebSocketClient.RPCWebSocketClient m_WebSock = null;
        /// <summary>
        /// Second-connection web socket client, assigned only through
        /// UpdateSocketAfterReconnection.
        /// </summary>
        private WebSocketClient_Con2.RPCWebSocketClient_Con2 m_WebSock2 = null;
        /// <summary>
        /// Size of the file last started on connection 0, written by StartFileTransfer before any
        /// bytes are sent. On a retry upload_file compares it with the file on disk to decide
        /// between resume and restart.
        /// </summary>
        public long m_Size = 0;
        /// <summary>
        /// Same as m_Size, but for connection 1, so the two transfer threads do not overwrite each
        /// other's resume state.
        /// </summary>
        public long m_Size_Con2 = 0;
        /// <summary>
        /// Last-write time of the file last started on connection 0, as a "MM/dd/yyyy HH:mm:ss"
        /// invariant-culture string; together with m_Size it must match the file on disk for a
        /// resume.
        /// </summary>
        public string m_strLMD = string.Empty;
        /// <summary>
        /// Connection 1 counterpart of m_strLMD, written by StartFileTransfer when con is 1.
        /// </summary>
        public string m_strLMD_Con2 = string.Empty;
        /// <summary>
        /// Local paths the host reported as already present but with a different size or last-write
        /// time, or whose local details could not be read. upload_data asks the user whether to
        /// overwrite these.
        /// </summary>
        Dictionary<string, bool> excludedFileList = new Dictionary<string, bool>();
        /// <summary>
        /// Local paths whose host copy matches both size and last-write time; upload_data asks
        /// whether to replace them, and a refusal skips the file.
        /// </summary>
        Dictionary<string, bool> skipFileListV2H = new Dictionary<string, bool>();
        /// <summary>
        /// Browser object used for progress text, dialogs, connection state, the resume gate flag
        /// and the second connection.
        /// </summary>
        private Browser BInstance;
        /// <summary>
        /// Stopwatch shared with the caller; upload_data and upload_file start and stop it around
        /// transfers, and its elapsed time feeds the progress updates.
        /// </summary>
        private Stopwatch m_stopwatch;
        /// <summary>
        /// Starts as a reference to the caller's list, but DoUpload's filters replace it with new
        /// lists and upload_data reverses it in place.
        /// </summary>
        List<string> m_ftList = new List<string>();
        /// <summary>
        /// Maps each path in the reversed m_ftList to its index, filled by upload_data. When the
        /// host resumes a different file than expected, InitiateResumeBackupV2H looks the host's
        /// path up here to move the caller's loop index.
        /// </summary>
        Dictionary<string, int> V2HFileDict = new Dictionary<string, int>();
        #endregion


        #region Constructor
        /// <summary>
        /// Captures the browser, stopwatch, both root paths, the command type and the caller's
        /// list. Only one transport is stored: a non-null sock wins, and WebSock is kept only when
        /// sock is null.
        /// </summary>
        public CFTSubSet(Browser BrowserInstance, ref Stopwatch stopwatch,
                         string strSource_parent_path, string strDest_parent_path,
                         ft_type nCommandType, ref List<string> ftList, Socket sock = null,
                         WebSocketClient.RPCWebSocketClient WebSock = null)
        {
            BInstance = BrowserInstance;
            m_strSource_parent_path = strSource_parent_path;
            m_strDest_parent_path = strDest_parent_path;
            m_nCommandType = nCommandType;
            // At this point m_ftList is still the field initializer's own empty list, so clearing
            // it leaves the caller's list, assigned two lines below, untouched.
            if (m_ftList != null)
            {
                m_ftList.Clear();
            }
            // Starts the path-to-index map empty; upload_data fills it before any resume can look
            // it up.
            V2HFileDict = new Dictionary<string, int>();
            m_ftList = ftList;
            // If both sock and WebSock are passed, the web socket reference is dropped and
            // m_WebSock stays null.
            if (sock != null)
            {
                m_sock = sock;
            }
            else if (WebSock != null)
            {
                m_WebSock = WebSock;
            }
            m_stopwatch = stopwatch;
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Overwrites all three transport references, including with nulls, so ExecuteWithDelay
        /// later closes the connections from the latest reconnection rather than the ones from
        /// construction.
        /// </summary>
        public void UpdateSocketAfterReconnection(Socket sock, WebSocketClient.RPCWebSocketClient WebSock,WebSocketClient_Con2.RPCWebSocketClient_Con2 WebSock2)
        {
            m_sock = sock;
            m_WebSock = WebSock;
            m_WebSock2 = WebSock2;
        }

        //! Methods called from frm_filetransfer
        // --------------------------------------
        public void DoUpload()
        {
            // Marks the transfer direction globally; upload_data resets it to false when the host
            // refuses to create a folder. The do-while below repeats the whole list exchange after
            // socket failures, until it succeeds or ExecuteWithDelay gives up.
            Browser.ViewerToHost = true;
            // Retry keeps the do-while going; nRetryCount limits repeats through ExecuteWithDelay
            // and gates the one-time user notifications to the first failure.
            bool Retry = false;
            int nRetryCount = 0;
            do
            {
                try
                {


                    // Progress text is shown before filtering, so the skip messages below appear
                    // under it.
                    BInstance.UpdateProgress(Properties.strings.Text_Acquiringfiledetails);
                    // A local path of 248 characters or more is reported as skipped. For example,
                    // a 250-character path is logged with its length and named in the progress
                    // text, then removed by the next statement.
                    m_ftList.Where(x => x.Length >= 248).ToList().ForEach(x =>
                    {
                        RPCFTLog.WriteLogFile("strSubItem len " + x.Length);
                        BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + x);
                    });
                    // ToList builds a new list, so from here on m_ftList is no longer the caller's
                    // list object and the caller's list keeps the long paths.
                    m_ftList = m_ftList.Where(x => x.Length < 248).ToList();
                    // Second pass on the mapped destination: a path short enough locally can still
                    // be dropped when the destination root makes it long, for example a
                    // 240-character local path under a short source root mapped under a longer
                    // destination root.
                    m_ftList.Where(x => LocalToRemotePath(x, m_strSource_parent_path, m_strDest_parent_path).Length >= 248).ToList().ForEach(x =>
                    {
                        RPCFTLog.WriteLogFile("strSubItem len " + x.Length);
                        BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + x);
                    });

                    // After both filters every remaining entry is under 248 characters locally and
                    // after mapping with LocalToRemotePath.
                    m_ftList = m_ftList.Where(x => LocalToRemotePath(x, m_strSource_parent_path, m_strDest_parent_path).Length < 248).ToList();




                    // Cleared on each attempt so a retry after a socket failure does not keep
                    // entries from the previous host reply.
                    excludedFileList.Clear();
                    //! Prepare Viewer to send backup file list. 
                    byte[] arrNegAck = new byte[1];
                    // The one-byte upload command goes out before the list info; the host expects
                    // it first, and on a retry the whole sequence starts again from this byte.
                    arrNegAck[0] = NegAckResponse.RPC_FT_CMD_UPLOAD;
                    // The third argument selects connection 0, the primary channel used for the
                    // whole list exchange.
                    SocketCommunication.GetInstance.Send(arrNegAck, 1, 0);

                    //! 1. Send upload_list_info.
                    if (send_upload_list_info_to_host() == 1)
                    {
                        //!2 Get ack from host
                        get_upload_list_ack();
                    }
                    else
                        break;

                    // Reached only after send_upload_list_info_to_host returned 1 and the ack
                    // phase finished; a return of 0 (stop requested) or -1 (destination permission
                    // refused) breaks out before reading any ack, and the flags it set decide the
                    // branch after the loop.
                    Retry = false;
                    nRetryCount = 0;
                }
                catch (SocketException exception)
                {
                    // The pipe message goes out only once per failure run (nRetryCount 0) and only
                    // when not launched from the suite.
                    if (!App.suiteLaunch)
                    {
                        if (nRetryCount == 0)
                        {
                            BInstance.ClientPipe.WriteMessage("105" + "|" + "network break down");
                            RPCFTLog.WriteLogFile("network break down....." + exception.ToString());
                        }
                    }
                    // Marks the browser as disconnected before any retry, so other code sees the
                    // break while this thread sleeps.
                    BInstance.Connectionestablished = false;

                    if (nRetryCount == 0)
                    {
                        BInstance.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
                    }

                    // Connection state is sampled once and used both for logging and for the
                    // decision below.
                    bool isSocketConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCFTLog.WriteLogFile("exception: " + exception.ToString());
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + isSocketConnected);
                    }
                    // A suite reconnection thread is started only when suite-launched, no
                    // reconnection is already in progress and the socket is not connected. A new
                    // thread replaces the old one only if none exists or the previous one has
                    // finished.
                    if (App.suiteLaunch && !App.SuiteReconnect && !isSocketConnected)
                    {
                        if (BInstance.SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!BInstance.SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                    }
                    // ExecuteWithDelay sleeps 5 seconds and returns false for the first 100
                    // failures; on the next failure it sets App.abortFT and returns true, so the
                    // loop ends and the data phase below is skipped.
                    if (ExecuteWithDelay(ref Retry, ref nRetryCount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        break;
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // An ObjectDisposedException, which can arise when a socket closed by a retry
                    // is used again, goes through the same notify, reconnect and retry steps as a
                    // SocketException.
                    if (!App.suiteLaunch)
                    {
                        if (nRetryCount == 0)
                        {
                            BInstance.ClientPipe.WriteMessage("105" + "|" + "network break down");
                            RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                        }
                    }
                    // Same disconnected marking as in the SocketException handler.
                    BInstance.Connectionestablished = false;

                    if (nRetryCount == 0)
                    {
                        BInstance.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
                    }

                    bool isSocketConnected = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCFTLog.WriteLogFile("exception: " + ex.ToString());
                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + isSocketConnected);
                    }
                    if (App.suiteLaunch && !App.SuiteReconnect && !isSocketConnected)
                    {
                        if (BInstance.SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }
                        else if (!BInstance.SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection...");
                            BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                            if (BInstance.SuiteReconnectionThread != null)
                            {
                                BInstance.SuiteReconnectionThread.Start();
                            }
                        }

                    }
                    // Same retry limit as above; after 100 retries the abort flag is set and the
                    // loop ends.
                    if (ExecuteWithDelay(ref Retry, ref nRetryCount))
                    {
                        RPCFTLog.WriteLogFile("Connection failed...Retried in DoUpload");
                        
                        break;
                    }
                }
                catch (Exception ex)
                {
                    //! Error here. Release Socket in abnormal case.
                    RPCFTLog.WriteLogFile("exception at doupload: " + ex.ToString());
                    // Any other failure aborts without retry; abortFT keeps upload_data from
                    // running below.
                    App.abortFT = true;
                    break;
                }
            } while (Retry);

            //! 4. Data transfer. call API upload_data
            if (!App.abortFT && !App.H2VStop && !App.stopFT && !App.abortInsufficientSpace && !App.V2HDestPerIssue)
            {
                // Data transfer runs only when no abort, stop, host-side compression stop,
                // low-space or permission flag was raised during the list exchange. The stopwatch
                // runs only around upload_data, which receives the field by reference.
                BInstance.UpdateProgress(Properties.strings.Text_Transferringfile_s);
                m_stopwatch.Start();
                upload_data(ref m_stopwatch);
                m_stopwatch.Stop();
            }
            else
            {

                // The permission message takes priority over the generic stopped message when
                // several flags are set.
                if (App.V2HDestPerIssue)
                {
                    BInstance.UpdateProgress(Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission);
                }
                else
                {
                    BInstance.UpdateProgress(Properties.strings.Message_Filetransferstopped);
                }
            }
        }
        //! -------------------------------------

        private string LocalToRemotePath(string filepath, string FromPath, string ToPath)
        {
            // Maps a local path to the destination by cutting the FromPath prefix and any leading
            // backslashes, then prepending ToPath as it is. Example: filepath "C:\data\a\b.txt"
            // with FromPath "C:\data" leaves "\a\b.txt", then "a\b.txt", and ToPath "D:\dst\"
            // gives "D:\dst\a\b.txt".
            string remote_path = string.Empty;
            // filepath must be at least as long as FromPath; a shorter one makes Substring throw.
            string strSubItem = filepath.Substring(FromPath.Length);

            // TrimStart removes every leading backslash, not just one, so "\\a" also becomes "a".
            if (strSubItem.StartsWith("\\"))
            {
                strSubItem = strSubItem.TrimStart(new char[] { '\\' });
            }
            // No separator is inserted here, so the result contains one between root and item only
            // if ToPath ends with a backslash.
            remote_path = ToPath + strSubItem;
            return remote_path;
        }


        /// <summary>
        /// Shared retry policy for the upload loops. Returns false after closing m_sock and
        /// sleeping, asking the caller to repeat, and true when the caller must give up.
        /// </summary>
        private bool ExecuteWithDelay(ref bool Retry, ref int nRetryCount)
        {
            // nRetryCount counts from 0 to 100: calls made with 0 through 99 each add one and wait
            // 5000 ms, so up to 100 retries take about 500 seconds of sleeping before the call
            // that sees 100 aborts.
            if (nRetryCount < 100)
            {
                nRetryCount++;
                Retry = true;
                if (m_sock != null)
                {
                    m_sock.Close();
                }

                // Blocks the calling thread for 5 seconds; on the UI thread this would freeze the
                // window, so callers run on worker threads.
                System.Threading.Thread.Sleep(5000);
                return false;
            }
            else
            {
                // Giving up sets the global abort flag that DoUpload, upload_data and upload_file
                // check before doing more work, and closes both transports.
                App.abortFT = true;
                if (m_sock != null)
                {
                    m_sock.Close();
                }
                if (m_WebSock != null)
                {
                    m_WebSock.CloseConnection();
                }
                RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection");
                BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);

                return true; ;
            }

        }

        /// <summary>
        /// Sends the upload list to the host on connection 0 and returns 1 when the host should now
        /// reply, 0 when a stop was requested, and -1 when the host refused write permission. The
        /// wire format is length-prefixed: int32 byte count then UTF-8 bytes, with integers in the
        /// machine's byte order as BitConverter produces them.
        /// </summary>
        public int send_upload_list_info_to_host()
        {
            // nState stays 1 unless stopFT is seen while building the list.
            int nState = 1;
            int strLen = 0;
            byte[] arrLen;


            // Example: a source root "C:\data" is 7 UTF-8 bytes, so the int32 prefix 7 goes out as
            // four bytes, followed by the seven path bytes.
            byte[] arrSrcPath = System.Text.Encoding.UTF8.GetBytes(m_strSource_parent_path);
            strLen = arrSrcPath.Length;
            arrLen = BitConverter.GetBytes(strLen);

            // Extra logging only when the testing flag is on; the bytes on the wire do not depend
            // on it.
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("source len: " + strLen);
            }
            // The length and the bytes are separate sends; the host reads 4 bytes first and then
            // exactly that many path bytes.
            SocketCommunication.GetInstance.Send(arrLen, 4, 0);

            SocketCommunication.GetInstance.Send(arrSrcPath, strLen, 0);
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("source path: " + m_strSource_parent_path);
            }

            // Destination root is framed like the source root, right after it.
            byte[] arrDstPath = System.Text.Encoding.UTF8.GetBytes(m_strDest_parent_path);
            int nDstPath = arrDstPath.Length;
            byte[] arrDst = BitConverter.GetBytes(nDstPath);

            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("destination len: " + nDstPath);
            }
            SocketCommunication.GetInstance.Send(arrDst, 4, 0);

            SocketCommunication.GetInstance.Send(arrDstPath, nDstPath, 0);
            if (App.TestingLogEnable)
            {
                RPCFTLog.WriteLogFile("destination path: " + m_strDest_parent_path);
            }

            // The dots of App.hostVersion are removed and the rest is read as an integer, so a
            // version "7.3.2" becomes 732, which exceeds 731, and "7.3.1" becomes 731, which does
            // not. A non-numeric version makes Convert.ToInt32 throw, which DoUpload's general
            // handler turns into an abort. When this check passes the host sends a 4-byte
            // permission reply before any file entries.
            if (Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731 
                || App.hostOsType == "6" || App.hostOsType=="4")
            {
                int nAck = 0;
                byte[] arrV2HAck = new byte[4];

                // Blocks until the host answers; nothing else is sent while waiting.
                SocketCommunication.GetInstance.Receive(ref arrV2HAck, 4, 0);
                nAck = BitConverter.ToInt32(arrV2HAck, 0);
                // Any non-zero reply is a refusal: the permission flag set here makes DoUpload
                // show the permission message, and the method returns -1 without sending entries
                // or a terminator.
                if (nAck != 0)
                {
                    App.V2HDestPerIssue = true;
                    RPCFTLog.WriteLogFile("Received permission issue for V2H transfer " + nAck);
                    return -1;
                }
            }

            // One entry per list item in list order; the host's later reply refers back to these
            // items by path.
            foreach (string strSrcPath in m_ftList)
            {
                // Each item must start with the source root; the remainder, minus leading
                // backslashes, is joined to the destination root with exactly one backslash.
                string strSubItem = strSrcPath.Substring(m_strSource_parent_path.Length);
                string remote_path = string.Empty;
                if (strSubItem.StartsWith("\\"))
                {
                    strSubItem = strSubItem.TrimStart(new char[] { '\\' });
                }

                // Example: root "D:\dst" and item "a\b.txt" give "D:\dst\a\b.txt"; root "D:\dst\"
                // gives the same result without doubling the separator.
                if (m_strDest_parent_path.EndsWith("\\"))
                {
                    remote_path = m_strDest_parent_path + strSubItem;
                }
                else
                {
                    remote_path = m_strDest_parent_path + "\\" + strSubItem;
                }
                // An entry is skipped only when its mapped path ends with a backslash and the host
                // is not a Mac; everything else, including folder paths without a trailing
                // backslash, is sent.
                if (!(remote_path.EndsWith("\\") && !App.ISHostMAC))
                {
                    //! This is a file
                    if (App.stopFT)
                    {
                        // Leaving the loop on a stop still falls through to the terminator below,
                        // which then carries -5.
                        break;
                    }
                    // Entry path is sent UTF-8 encoded with its byte count, not its character
                    // count, as the prefix.
                    byte[] arrRemote = System.Text.Encoding.UTF8.GetBytes(remote_path);
                    strLen = arrRemote.Length;

                    SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(strLen), 4, 0);
                    SocketCommunication.GetInstance.Send(arrRemote, strLen, 0);


                    // With the space check enabled every entry also carries an int64 size, an
                    // int32 length and a last-write string, so the host reads three extra fields
                    // per entry only in this mode.
                    if (App.CheckForInsufficientSpace)
                    {
                        // Anything that is not an existing directory is treated as a file here; a
                        // missing file makes FileInfo.Length throw and the exception reaches
                        // DoUpload.
                        if (!Directory.Exists(strSrcPath))
                        {
                            FileInfo fi = new FileInfo(strSrcPath);
                            long nFileSize = fi.Length;
                            // Two-digit month, day, hour, minute and second with a four-digit year
                            // on a 24-hour clock; the invariant culture keeps "/" and ":" fixed
                            // whatever the machine's regional settings, so the host can compare
                            // the string directly.
                            string strLMD = fi.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                            byte[] arrFileSize = BitConverter.GetBytes(nFileSize);
                            byte[] arrLMD = Encoding.UTF8.GetBytes(strLMD);
                            int strLMDLen = arrLMD.Length;
                            byte[] arrLMDLen = BitConverter.GetBytes(strLMDLen);

                            SocketCommunication.GetInstance.Send(arrFileSize, 8, 0);
                            SocketCommunication.GetInstance.Send(arrLMDLen, 4, 0);
                            SocketCommunication.GetInstance.Send(arrLMD, strLMDLen, 0);
                        }
                        //! Sending empty for directory
                        else
                        {
                            // Directories are sent as size 0 and the one-character string "0",
                            // which keeps the entry layout the same for the host.
                            long nFileSize = 0;
                            string strLMD = "0";

                            byte[] arrFileSize = BitConverter.GetBytes(nFileSize);
                            byte[] arrLMD = Encoding.UTF8.GetBytes(strLMD);
                            int strLMDLen = arrLMD.Length;
                            byte[] arrLMDLen = BitConverter.GetBytes(strLMDLen);

                            SocketCommunication.GetInstance.Send(arrFileSize, 8, 0);
                            SocketCommunication.GetInstance.Send(arrLMDLen, 4, 0);
                            SocketCommunication.GetInstance.Send(arrLMD, strLMDLen, 0);

                        }
                    }
                }
            }

            if (!App.stopFT)
            {
                //! Sending dummy len (0) will let the host know that all files have been sent in Preview pane

                strLen = 0;
            }
            else
            {
                // -5 in place of the zero terminator tells the host the list was cut short by a
                // stop, and nState 0 makes DoUpload leave its loop without reading an ack.
                strLen = -5;
                nState = 0;
            }

            // The terminator is sent on both paths, so the host always sees the end of the list
            // unless the permission check returned early.
            SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(strLen), 4, 0);



            // 1 means the list went out completely and the caller must now read the host's reply
            // with get_upload_list_ack.
            return nState;

        }

        /// <summary>
        /// Reads 4-byte command codes from the host until RPC_FT_CMD_UPLOAD_ACK_END arrives. An
        /// UPLOAD_ACK code is followed by a list of entries (path, int64 size, last-write string)
        /// that already exist at the destination; each is compared with the local file and sorted
        /// into skipFileListV2H or excludedFileList for upload_data.
        /// </summary>
        public int get_upload_list_ack()
        {
            // Returns 1 normally and 0 when the host reports that compression was aborted.
            RPCFTLog.WriteLogFile("get_upload_list_ack - start");
            int nState = 1;
            // Reset to -1 before each read so a failed read does not reuse the previous code.
            int nChoice = -1;

            do
            {
                //!\ Read command.
                nChoice = -1;
                // Blocks until 4 bytes arrive; a socket failure here surfaces in DoUpload's
                // handlers and restarts the whole list exchange.
                byte[] arrChoice = new byte[4];
                SocketCommunication.GetInstance.Receive(ref arrChoice, 4, 0);
                nChoice = BitConverter.ToInt32(arrChoice, 0);


                RPCFTLog.WriteLogFile("Ack type : [" + nChoice + "]");
                // Codes not listed below fall through the switch and the loop simply reads the
                // next code.
                switch (nChoice)
                {
                    case NegAckResponse.RPC_FT_CMD_UPLOAD_ACK:
                            //! data transfered is list of source file which should not be upload.

                            excludedFileList.Clear();
                            // Both lists are cleared for every UPLOAD_ACK message, so only the
                            // entries of the last such message count.
                            skipFileListV2H.Clear();

                            // Entry lengths are read until one is zero or negative; that value
                            // ends the list.
                            int strLen = 0;

                            do
                            {

                                byte[] arrLen = new byte[4];
                                SocketCommunication.GetInstance.Receive(ref arrLen, 4, 0);
                                strLen = BitConverter.ToInt32(arrLen, 0);
                                // This sentinel length ends the whole exchange at once:
                                // App.H2VStop is set, 0 is returned, and neither ACK_END nor the
                                // space byte below is read. DoUpload then skips upload_data
                                // because H2VStop is set.
                                if(strLen == NegAckResponse.RPC_FT_CMD_V2H_COMPRESSION_ABORTED)
                                {
                                    App.H2VStop = true;
                                    nState = 0;
                                    return nState;
                                }

                                // A non-positive length other than the sentinel carries no path
                                // and ends the inner loop.
                                if (strLen > 0)
                                {
                                    //! Fetch path
                                    byte[] arrName = new byte[strLen];
                                    SocketCommunication.GetInstance.Receive(ref arrName, strLen, 0);
                                    string strSubItem = System.Text.Encoding.UTF8.GetString(arrName, 0, strLen);
                                    // The host's path is converted by WindowsPath and then used
                                    // both as a local file path and as the dictionary key that
                                    // upload_data looks up by m_ftList entry, so it must match
                                    // those entries exactly; the dictionaries use the default
                                    // case-sensitive string comparison.
                                    strSubItem = BInstance.WindowsPath(strSubItem);
                                    // The size, last-write length and last-write bytes are read
                                    // for every entry, even directories, so the stream stays
                                    // aligned for the next entry.
                                    byte[] arrV2HFileSize = new byte[8];
                                    SocketCommunication.GetInstance.Receive(ref arrV2HFileSize, 8, 0);
                                    long v2hfilesize = BitConverter.ToInt64(arrV2HFileSize, 0);

                                    byte[] arrV2HLMDLen = new byte[4];
                                    SocketCommunication.GetInstance.Receive(ref arrV2HLMDLen, 4, 0);
                                    int nV2HLMDLen = BitConverter.ToInt32(arrV2HLMDLen, 0);

                                    byte[] arrV2HLMD = new byte[nV2HLMDLen];
                                    SocketCommunication.GetInstance.Receive(ref arrV2HLMD, nV2HLMDLen, 0);
                                    string strV2HLMD = System.Text.Encoding.UTF8.GetString(arrV2HLMD, 0, nV2HLMDLen);

                                    // Directories are read but not classified; only files can land
                                    // in either list.
                                    if (!Directory.Exists(strSubItem))
                                    {
                                        try
                                        {
                                            FileInfo tmpfile = new FileInfo(strSubItem);
                                            long v2hcurrentfilesize = tmpfile.Length;
                                            string v2hcurrentfileLMD = tmpfile.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                                            // Example: the host reports 1024 bytes and the same
                                            // last-write string as the local file, so the path
                                            // goes to the skip list as an identical copy; if the
                                            // host reports 2048 bytes for a 1024-byte local file,
                                            // it goes to the excluded list instead. Both strings
                                            // are trimmed before comparing.
                                            if ((v2hfilesize == v2hcurrentfilesize) && (v2hcurrentfileLMD.Trim() == strV2HLMD.Trim()))
                                            {
                                                // ContainsKey guards keep a path reported twice from
                                                // throwing on Add.
                                                if (!skipFileListV2H.ContainsKey(strSubItem))
                                                {
                                                    skipFileListV2H.Add(strSubItem, true);
                                                }
                                            }
                                            else
                                            {
                                                if (!excludedFileList.ContainsKey(strSubItem))
                                                {
                                                    excludedFileList.Add(strSubItem, true);
                                                }
                                            }

                                        }
                                        catch (Exception ex)
                                        {

                                            // If the local file cannot be read it is treated as
                                            // different, so the user is asked about overwriting
                                            // rather than the file being skipped silently.
                                            if (!excludedFileList.ContainsKey(strSubItem))
                                            {
                                                excludedFileList.Add(strSubItem, true);
                                            }

                                            RPCFTLog.WriteLogFile("exception comparing files: " + ex.ToString());
                                        }

                                    }
                                }
                            } while (strLen > 0);
                            // Ends the switch case; the outer loop then reads the next command
                            // code.
                            break;
                    
                    // Only logged; the loop continues waiting for more codes.
                    case NegAckResponse.RPC_FT_CMD_SKIPITEM:
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("Received RPC_FT_CMD_SKIPITEM!!");
                        }
                        break;
                    // ACK_END ends the outer loop through its while condition.
                    case NegAckResponse.RPC_FT_CMD_UPLOAD_ACK_END:
                        RPCFTLog.WriteLogFile("Received RPC_FT_CMD_UPLOAD_ACK_END!!");
                        break;
                }

            } while (nChoice != NegAckResponse.RPC_FT_CMD_UPLOAD_ACK_END);
            // The host sends one more byte when the space check is on and no permission refusal
            // was recorded; a 0 means the destination lacks space.
            if (App.CheckForInsufficientSpace && !App.V2HDestPerIssue)
            {
                byte[] arrV2HPayload = new byte[1];
                SocketCommunication.GetInstance.Receive(ref arrV2HPayload, 1, 0);
                // Dispatcher.Invoke runs the message box on the browser's UI thread and waits for
                // it to close, so this thread is blocked until the user dismisses it.
                if (arrV2HPayload[0] == 0)
                {
                    BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                    {
                        CommonUtilityFunctions.ShowMsgBox(BInstance, Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain, 1, "CalvaBex");
                    }));
                    // Set after the message box, so DoUpload skips upload_data and shows the
                    // stopped message.
                    App.abortInsufficientSpace = true;
                }
            }

            // Still 1 here, even when low space was found; the abort flag, not the return value,
            // reports that case.
            return nState;
        }

        /// <summary>
        /// Fills the two ref strings from the proxy section of the settings file only when the
        /// proxy type is "1" or "2"; otherwise the caller's values are left as they were, which
        /// StartFTLogAPI passes as empty strings.
        /// </summary>
        public void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string pflag = ini.Read("proxytype", "Proxy Settings");
            if (pflag == "1" || pflag == "2")
            {
                Proxy_Uname = ini.Read("username", "Proxy Settings");
                Proxy_password = ini.Read("password", "Proxy Settings");
            }
        }

        /// <summary>
        /// Runs the data phase: a first pass creates remote folders and decides, with user prompts,
        /// which files to send, then the accepted files are sent one by one or split across two
        /// connections, and finally the loop-complete byte is sent unless the transfer was aborted.
        /// </summary>
        public void upload_data(ref Stopwatch stopwatch)
        {
            // Reversing and then walking from the last index down visits items in their original
            // order while giving them reversed indices. Example: [A, B, C] becomes [C, B, A]; the
            // loop visits A at 2, B at 1, C at 0, and V2HFileDict records A→2, B→1, C→0.
            m_ftList.Reverse();
            long totalTrasferSize = 0;
            // Collects accepted files and their sizes; its keys are the only files sent below, so
            // skipped or refused files never reach upload_file.
            Dictionary<string, long> temp_FTDict = new Dictionary<string, long>();
            for (int item = m_ftList.Count - 1; item >= 0; item--)
            {
                // Only the first index seen for a path is kept, so a duplicate path does not throw
                // here.
                if (!V2HFileDict.ContainsKey(m_ftList[item]))
                {
                    V2HFileDict.Add(m_ftList[item], item);
                }
                bool Retry = false;
                int nRetryCount = 0;
                string remote_path = string.Empty;

                // Folders are created on the host one at a time, in list order, before any file
                // data is sent.
                if (Directory.Exists(m_ftList[item]))
                {
                    // Folder creation is skipped for a Mac host unless the version check or one of
                    // the two host OS type values allows it.
                    if (!App.ISHostMAC || (App.ISHostMAC && Browser.VersionCheckForAckFix() >= 0 
                        || (App.hostOsType == "6" || App.hostOsType == "4")))
                    {
                        Retry = false;
                        nRetryCount = 0;
                        do
                        {
                            //Only for folder have to be tested, but tested fine for files too
                            int counter = 0;
                            // startresumefunctionality gates work after a reconnection; the loop
                            // polls every 100 ms, logging on the first poll and on every 50th
                            // (about 5 seconds apart).
                            while (!BInstance.startresumefunctionality)
                            {
                                counter++;
                                if (counter == 1)
                                    RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg Start - upload_data Dir");
                                else if (counter % 50 == 0)
                                    RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg - upload_data Dir");
                                // After 1001 polls, about 100 seconds, the transfer is treated as
                                // stuck: CloseFTforStuckState is called, falling back to an abort
                                // and OnClose if it throws.
                                if (counter > 1000)
                                {
                                    RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg End - upload_data Dir");
                                    try
                                    {
                                        RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ upload_data Popup Dir");
                                        BInstance.CloseFTforStuckState();
                                        RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ upload_data Dir");
                                    }
                                    catch (Exception Ex)
                                    {
                                        RPCFTLog.WriteLogFile("E @ upload_data Websocket Close 1 : " + Ex.ToString());
                                        App.abortFT = true;
                                        try
                                        {
                                            BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
                                            BInstance.OnClose();
                                        }
                                        catch (Exception)
                                        {
                                            RPCFTLog.WriteLogFile("E @ upload_data Websocket Close 2 : " + Ex.ToString());
                                        }
                                    }
                                    // Leaves upload_data entirely, so remaining items, the file
                                    // transfers and the loop-complete byte are all skipped.
                                    return;
                                }
                                Thread.Sleep(100);
                            }
                            try
                            {
                                // Same mapping as in send_upload_list_info_to_host, so the folder
                                // path sent here matches the entry the host saw in the list.
                                string strSubItem = m_ftList[item].Substring(m_strSource_parent_path.Length);
                                remote_path = string.Empty;

                                if (strSubItem.StartsWith("\\"))
                                {
                                    strSubItem = strSubItem.TrimStart(new char[] { '\\' });
                                }

                                if (m_strDest_parent_path.EndsWith("\\"))
                                {
                                    remote_path = m_strDest_parent_path + strSubItem;
                                }
                                else
                                {
                                    remote_path = m_strDest_parent_path + "\\" + strSubItem;
                                }

                                RPCFTLog.WriteLogFile("upload_data. Dest FilePath" + remote_path);
                                // A failed folder creation is treated as a permission problem that
                                // ends the whole upload: the direction flag is cleared, abortFT
                                // set and upload_data returns without sending the loop-complete
                                // byte.
                                if (RemoteNewFolderForAsync(remote_path, 0) == false)
                                {
                                    Browser.ViewerToHost = false;
                                    App.abortFT = true;
                                    RPCFTLog.WriteLogFile("Backup Failed due to permission problem. Try for different destination.");
                                    return;
                                }
                                // Success resets the retry state so the do-while ends.
                                Retry = false;
                                nRetryCount = 0;
                            }
                            catch (Exception exc)
                            {
                                // Clearing the gate makes the next attempt wait in the polling
                                // loop above until the flag is set true again.
                                BInstance.startresumefunctionality = false;
                                if (!App.suiteLaunch)
                                {
                                    if (nRetryCount == 0)
                                    {
                                        BInstance.ClientPipe.WriteMessage("105" + "|" + "network break down");
                                        RPCFTLog.WriteLogFile("105|network break down....." + exc.ToString());
                                    }
                                }
                                // Same notify and reconnect handling as in DoUpload, except the
                                // suite state line is logged unconditionally here.
                                BInstance.Connectionestablished = false;

                                if (nRetryCount == 0)
                                {
                                    BInstance.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
                                }

                                bool isSocketConnected = SocketCommunication.GetInstance.CheckIfConnected();
                                RPCFTLog.WriteLogFile("exception: " + exc.ToString());
                                RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + isSocketConnected);
                                // Suite reconnection is started under the same conditions as in
                                // DoUpload.
                                if (App.suiteLaunch && !App.SuiteReconnect && !isSocketConnected)
                                {
                                    if (BInstance.SuiteReconnectionThread == null)
                                    {
                                        RPCFTLog.WriteLogFile("Launching Suite Reconnection thread");
                                        BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                                        if (BInstance.SuiteReconnectionThread != null)
                                        {
                                            BInstance.SuiteReconnectionThread.Start();
                                        }
                                    }
                                    else if (!BInstance.SuiteReconnectionThread.IsAlive)
                                    {
                                        RPCFTLog.WriteLogFile("Launching Suite reconnection thread");
                                        BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                                        if (BInstance.SuiteReconnectionThread != null)
                                        {
                                            BInstance.SuiteReconnectionThread.Start();
                                        }
                                    }

                                }
                                // When retries run out the do-while ends, but the for loop
                                // continues with the next item while App.abortFT is set; the abort
                                // flag later suppresses the file transfers' work and the
                                // loop-complete byte.
                                if (ExecuteWithDelay(ref Retry, ref nRetryCount))
                                {
                                    break;
                                }
                            }

                        } while (Retry);
                    }

                }

                else
                {
                    // Files start as accepted; the two lookups below can turn this off through the
                    // user's answer.
                    bool bOverride = true;
                    FileInfo newfile = new FileInfo(m_ftList[item]);
                    // Only files that still exist locally are checked against the host's lists.
                    if (File.Exists(m_ftList[item]))
                    {
                        bool IsExcludedFile = false;
                        // TryGetValue leaves IsExcludedFile false when the path is not in the
                        // list, so unlisted files are not prompted for.
                        excludedFileList.TryGetValue(m_ftList[item], out IsExcludedFile);

                        if (IsExcludedFile)
                        {
                            // Until the user ticks "remember for all", every excluded file gets a
                            // dialog, run on the UI thread with Dispatcher.Invoke, which waits for
                            // the answer; the dialog sets isRemAllChkdForOvrride_VTH through its
                            // ref argument.
                            if (!BInstance.isRemAllChkdForOvrride_VTH)
                            {
                                BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                                {
                                    if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, m_ftList[item] + " " + Properties.strings.Message_existsinRemoteComputerDoyouwanttooverwritetheexistingfile,
                                                               ref BInstance.isRemAllChkdForOvrride_VTH, 3, "CalvaBex"))
                                    {
                                        BInstance.remDlgResultForOvrride_VTH = false;
                                        BInstance.bOverrideCancelled = true;
                                        BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + m_ftList[item]);
                                        bOverride = false;
                                    }
                                    else
                                    {
                                        BInstance.bOverrideCancelled = false;
                                    }

                                }));
                            }
                            else
                            {
                                // Once "remember for all" is ticked, the stored
                                // remDlgResultForOvrride_VTH decides without another dialog.
                                bOverride = BInstance.remDlgResultForOvrride_VTH;
                            }
                        }

                        IsExcludedFile = false;
                        // The same boolean is reused for the skip list; it is reset to false first
                        // so the result of the previous lookup cannot leak into this one.
                        skipFileListV2H.TryGetValue(m_ftList[item], out IsExcludedFile);

                        if (IsExcludedFile)
                        {
                            try
                            {
                                // Same dialog pattern for files whose host copy is identical,
                                // using the separate remember flag and stored answer for the
                                // replace question.
                                if (!BInstance.isRemAllChkdForSkip_VTH)
                                {
                                    BInstance.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
                                    {
                                        if (
                                         !CommonUtilityFunctions.ShowMsgBoxWithRemAll(null, 
                                         m_ftList[item] + " " + Properties.strings.Message_existsinRemoteComputerDoyouwanttoreplacetheexistingfile, 
                                         ref BInstance.isRemAllChkdForSkip_VTH, 3, "CalvaBex"))
                                        {
                                            BInstance.remDlgResultForskip_VTH = false;
                                            bOverride = false;
                                            BInstance.bOverrideCancelled = true;
                                            BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + m_ftList[item]);
                                        }
                                        else
                                        {
                                            BInstance.bOverrideCancelled = false;
                                        }
                                    }));
                                }
                                else
                                {
                                    // A remembered refusal also marks the override as cancelled
                                    // and reports the file as skipped, the same as answering no in
                                    // the dialog.
                                    bOverride = BInstance.remDlgResultForskip_VTH;
                                    if (!bOverride)
                                    {
                                        BInstance.bOverrideCancelled = true;
                                        BInstance.UpdateProgress(Properties.strings.Text_Skipped + " : " + m_ftList[item]);
                                    }
                                    else
                                    {
                                        BInstance.bOverrideCancelled = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Exception updating status for skipped file: " + ex.ToString());
                            }
                        }
                    }

                    // Only accepted files add to the chunk size and the transfer dictionary; Add
                    // requires each path to appear once in m_ftList.
                    if (bOverride)
                    {
                        // totalTrasferSize is used only for the log line below; the parallel
                        // decision uses BInstance.TotalBackupSetSize instead.
                        totalTrasferSize += newfile.Length;
                        temp_FTDict.Add(m_ftList[item], newfile.Length);

                    }
                }
            }

            //! asynchronous parallel or normal
            RPCFTLog.WriteLogFile("Total size to be transferred : " + BInstance.TotalBackupSetSize);
            // Both sizes are logged so the whole backup set can be compared with the part being
            // sent now.
            RPCFTLog.WriteLogFile("Actual size to be transferred for current chunk : " + totalTrasferSize);
            try
            {
                //Descending order
                temp_FTDict = temp_FTDict.OrderByDescending(c => c.Value).ToDictionary(x => x.Key, x => x.Value);
                // Parallel mode needs a backup set over 10 × 1048576 = 10,485,760 bytes, more than
                // one accepted file, and a host passing the dual-engine version check; otherwise
                // every file goes over connection 0.
                if (BInstance.TotalBackupSetSize > (1048576 * 10) && temp_FTDict.Count() > 1 
                    && Browser.VersionCheckForDualEngine() >= 0)
                {
                    RPCFTLog.WriteLogFile("Parallel transfer");
                    // For the two RDC connection types without UDP on connection 2, a second TCP
                    // connection is requested, with the Parallel_Connection byte on connection 0
                    // and StartParallel_SecTCPConnection, but only when the second web socket is
                    // missing or not connected.
                    if(App.connType == (int)ConnectionType.CON_RDC_RELAY || App.connType == (int)ConnectionType.CON_RDC_DIRECT)
                    {
                        if (!App.IsUdpConnection2)
                        {
                            if ((BInstance.webSock2 == null ||
                                    (BInstance.webSock2 != null && !BInstance.webSock2.isConnected_Con2)))
                            {
                                byte[] arrNegAck = new byte[1];
                                arrNegAck[0] = NegAckResponse.RPC_FT_CMD_Parallel_Connection;

                                SocketCommunication.GetInstance.Send(arrNegAck, 1, 0);
                                BInstance.StartParallel_SecTCPConnection();
                            }
                        }

                    }
                    // Raised before the worker starts; StartThreadforFT_VToH clears it when it
                    // finishes.
                    BInstance.Flag_NeedWebSock2 = true;
                    // The worker sends the odd positions on connection 1 while this thread sends
                    // the even ones on connection 0; both share m_stopwatch, App flags and
                    // App.JsonArray.
                    Thread parallel_FT = new Thread(() =>
                    {
                        StartThreadforFT_VToH(temp_FTDict);
                    });
                    // The worker runs in a single-threaded apartment, like the log-posting threads
                    // below.
                    parallel_FT.SetApartmentState(ApartmentState.STA);
                    parallel_FT.Start();


                    // Marks which transport connection 0 is using: with UDP enabled the UDP socket
                    // is busy and the web socket free, otherwise the reverse.
                    if (App.IsEnableUdpConnection)
                    {
                        
                        App.IsUdpConnection = true;
                        App.IsWebSocket1Free = true;
                        App.IsUdpSocket1Free = false;
                        
                    }
                    else
                    {
                       
                        App.IsWebSocket1Free = false;
                        App.IsUdpSocket1Free = true;

                    }

                    // The loop variable is passed by ref to upload_file, which can hand it to
                    // InitiateResumeBackupV2H; if the host resumes another file, that method can
                    // reset it, so the next position is not always file + 2.
                    for (int file = 0; file < temp_FTDict.Count(); file = file + 2)
                    {
                        if (App.stopFT)
                        {
                            break;
                        }
                        // ElementAt walks the dictionary to the position each time, so the order
                        // read here is the order produced by the sort above.
                        KeyValuePair<string, long> pair = temp_FTDict.ElementAt(file);
                      
                        // The last argument selects connection 0.
                        upload_file(pair.Key, ref m_stopwatch, ref file, 0);
                    }

                    // Connection 0's flags are put back to the idle state once its half is done,
                    // whatever the worker is still doing.
                    App.IsUdpSocket1Free = true;
                    App.IsWebSocket1Free = false;
                    

                    // Any remaining per-file records are joined into one JSON array, written to a
                    // file with a random four-character prefix in the folder named in Path.INI,
                    // and posted by StartFTLogAPI on a new thread; the list is then cleared, while
                    // the worker may still be adding its own records.
                    if (App.JsonArray.Count != 0)
                    {
                        List<string> strList = new List<string>(App.JsonArray);
                        var jsonstr = "[";
                        foreach (var item in strList)
                        {
                            jsonstr = jsonstr + item + ",";
                        }
                        jsonstr = jsonstr.TrimEnd(new Char[] { ',' }) + "]";

                        // The folder path from Path.INI is joined to the file name without a
                        // separator, so it must end with one.
                        var ini = new IniFile("Path.INI");
                        string logfullpath = ini.Read("path", "Path");

                        var jsonfilename = RPCConstants.RandomString(4) + "_ft.json";
                        var jsonfilefullpath = logfullpath + jsonfilename;
                        System.IO.File.WriteAllText(jsonfilefullpath, jsonstr);
                        Thread thread1 = new Thread(new ParameterizedThreadStart(StartFTLogAPI));
                        thread1.SetApartmentState(ApartmentState.STA);
                        thread1.Start(jsonfilefullpath);
                        App.JsonArray.Clear();
                    }

                    if (parallel_FT != null)
                    {
                        RPCFTLog.WriteLogFile("Parallel transfer half part finished : " + parallel_FT.IsAlive);

                        // Join waits for connection 1 to finish, so the loop-complete byte below
                        // is sent only after both halves are done.
                        if (parallel_FT.IsAlive)
                        {
                            parallel_FT.Join();
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("parallel_FT is null");
                    }
                   
                    RPCFTLog.WriteLogFile("after join");

                }
                else
                {
                    // Sequential mode sends every accepted file over connection 0, in size order.
                    RPCFTLog.WriteLogFile("Normal transfer block");

                    if (App.IsEnableUdpConnection)
                    {
                        App.IsUdpConnection = true;
                        App.IsWebSocket1Free = true;
                        App.IsUdpSocket1Free = false;
                    }
                    else
                    {
                        App.IsWebSocket1Free = false;
                        App.IsUdpSocket1Free = true;
                    }

                    // The index is again passed by ref, so a resume of a different file can move
                    // it.
                    for (int file = 0; file < temp_FTDict.Count(); file++)
                    {
                        if (App.stopFT)
                        {
                            break;
                        }
                        KeyValuePair<string, long> pair = temp_FTDict.ElementAt(file);
                       
                        upload_file(pair.Key, ref m_stopwatch, ref file, 0);
                    }

                    // Same reset of connection 0's flags as in parallel mode.
                    App.IsUdpSocket1Free = true;
                    App.IsWebSocket1Free = false;



                    // Same flush of pending records as in parallel mode.
                    if (App.JsonArray.Count != 0)
                    {

                        List<string> strList = new List<string>(App.JsonArray);
                        var jsonstr = "[";
                        foreach (var item in strList)
                        {
                            jsonstr = jsonstr + item + ",";
                        }
                        jsonstr = jsonstr.TrimEnd(new Char[] { ',' }) + "]";

                        var ini = new IniFile("Path.INI");
                        string logfullpath = ini.Read("path", "Path");

                        var jsonfilename = RPCConstants.RandomString(4) + "_ft.json";
                        var jsonfilefullpath = logfullpath + jsonfilename;
                        System.IO.File.WriteAllText(jsonfilefullpath, jsonstr);
                        Thread thread1 = new Thread(new ParameterizedThreadStart(StartFTLogAPI));
                        thread1.SetApartmentState(ApartmentState.STA);
                        thread1.Start(jsonfilefullpath);
                        App.JsonArray.Clear();
                    }

                }

            }
            catch (Exception e)
            {
                // Any exception during the transfer phase marks the upload aborted, which also
                // suppresses the loop-complete byte below.
                App.abortFT = true;
                RPCFTLog.WriteLogFile("Exception while uploading : " + e.Message);
            }

            try
            {
                // The host gets the loop-complete byte only after a transfer that did not abort; a
                // failure to send it is just logged.
                if(!App.abortFT)
                {
                    //send loop complete
                    byte[] arrNegAck = new byte[1];
                    arrNegAck[0] = NegAckResponse.RPC_FT_CMD_LOOP_COMPLETE_V2H;

                    SocketCommunication.GetInstance.Send(arrNegAck, 1, 0);
                   
                }

            }
            catch (Exception )
            {
                RPCFTLog.WriteLogFile("Could not send Loop Complete to host");
            }
            


        }
        /// <summary>
        /// Worker for connection 1 in parallel mode. Sets connection 1's transport flags, sends
        /// every odd position of the size-sorted dictionary through upload_file, closes a UDP
        /// second connection with a handshake, then frees the flags and flushes its records.
        /// </summary>
        private void StartThreadforFT_VToH(Dictionary<string, long> temp_FTDict)
        {

            // With UDP enabled for connection 2 the UDP socket is marked busy and the web socket
            // free, mirroring the settings upload_data makes for connection 0.
            if (App.IsEnableUdpConnection2)
            {
               
                App.IsUdpSocket2Free = false;               
                App.IsUdpConnection2 = true;
                App.IsWebSocket2Free = true;
            }
            else
            {
               
                App.IsUdpSocket2Free = true;               
                App.IsWebSocket2Free = false;
            }

            // Example: with five files this sends positions 1 and 3; with one file the loop sends
            // nothing, though upload_data only runs this thread for more than one file.
            for (int file = 1; file < temp_FTDict.Count(); file = file + 2)
            {
                if (App.stopFT)
                {
                    break;
                }
                KeyValuePair<string, long> pair = temp_FTDict.ElementAt(file);

                // The last argument selects connection 1; like the main loop, the index is passed
                // by ref and can be moved by a resume.
                upload_file(pair.Key, ref m_stopwatch, ref file, 1);
            }

            // For a UDP second connection the ready-to-close PDU is sent and the thread blocks
            // until a 4-byte ack arrives, so the flags below are freed only after the host has
            // agreed to close.
            if (App.IsUdpConnection2)
            {
                byte[] arrConByte = new byte[1];
                arrConByte[0] = ((byte)PDU.PDU_Ready_To_Close_Socket_Con2);
                SocketCommunication.GetInstance.Send(arrConByte, 1, 1,true);

                //Wait till we get ack
                byte[] arrayAck_con2 = new byte[4];
                RPCFTLog.WriteLogFile("Waiting for ack 2 from host (V2H)");
                SocketCommunication.GetInstance.Receive(ref arrayAck_con2, 4, -1, 1, true);

            }
            
            // Clearing the flag and freeing both socket flags for connection 2 tells other code
            // the second connection is idle.
            BInstance.Flag_NeedWebSock2 = false;
            App.IsWebSocket2Free = true;
            App.IsUdpSocket2Free = true;
            // Flushes records added by this thread; it shares App.JsonArray with the main thread,
            // which may flush the same list around the same time.
            if (App.JsonArray.Count != 0)
            {

                List<string> strList = new List<string>(App.JsonArray);
                var jsonstr = "[";
                foreach (var item in strList)
                {
                    jsonstr = jsonstr + item + ",";
                }
                jsonstr = jsonstr.TrimEnd(new Char[] { ',' }) + "]";

                var ini = new IniFile("Path.INI");
                string logfullpath = ini.Read("path", "Path");

                var jsonfilename = RPCConstants.RandomString(4) + "_ft.json";
                var jsonfilefullpath = logfullpath + jsonfilename;
                System.IO.File.WriteAllText(jsonfilefullpath, jsonstr);
                Thread thread1 = new Thread(new ParameterizedThreadStart(StartFTLogAPI));
                thread1.SetApartmentState(ApartmentState.STA);
                thread1.Start(jsonfilefullpath);
                App.JsonArray.Clear();
            }
    
            RPCFTLog.WriteLogFile("Parallel thread ended");
        }

        /// <summary>
        /// Sends one file over the chosen connection (0 or 1) and retries until it succeeds or the
        /// retry limit is hit. The first attempt sends byte 17 and a full transfer; a retry after a
        /// failure or a UDP switch resumes the file if its size and last-write time are unchanged,
        /// otherwise sends 17 again and restarts it.
        /// </summary>
        public void upload_file(string strPath, ref Stopwatch stopwatch, ref int item,int con = 0)
        {
            RPCFTLog.WriteLogFile("upload_file Log con : "+con+" and " + strPath);

            // CHUNK_SIZE is the buffer size passed to both transfer methods; their short-read
            // checks compare against it.
            int nBytesPerSend = NegAckResponse.CHUNK_SIZE;

            // A pending request to switch to UDP is consumed once, at the start of the next file
            // on that connection, by setting that connection's UDP and socket-free flags.
            if(con == 0)
            {
                if(App.V2HSwitchToUdp)
                {
                    App.V2HSwitchToUdp = false;
                    App.IsEnableUdpConnection = true;
                    App.IsUdpConnection = true;
                    App.IsUdpSocket1Free = false;
                    App.IsWebSocket1Free = true;
                    RPCFTLog.WriteLogFile("Switch to UDP upload file 1");

                }
            }
            else if(con == 1)
            {
                if (App.V2HSwitchToUdp2)
                {
                    App.V2HSwitchToUdp2 = false;
                    App.IsEnableUdpConnection2 = true;
                    App.IsUdpConnection2 = true;
                    App.IsUdpSocket2Free = false;
                    App.IsWebSocket2Free = true;

                    RPCFTLog.WriteLogFile("Switch to UDP 2 upload file 1");

                }

            }

            //! Open the file and send
            string socketedFile = string.Empty;
            // Nothing is sent when a stop or abort is already in effect; the caller's loop then
            // moves on or ends.
            if (!App.stopFT)
            {
                bool Retry = false;
                int nRetryCount = 0;
                if (!App.abortFT)
                {
                    // Retry count starts at zero for each file.
                    nRetryCount = 0;
                    do
                    {
                        //Only for file have to be tested
                        int counter = 0;
                        // Same 100 ms polling gate as for folders; after about 100 seconds the
                        // transfer is closed as stuck and this method returns, leaving the caller
                        // to continue with its next file.
                        while (!BInstance.startresumefunctionality)
                        {
                            counter++;
                            if (counter == 1)
                                RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg Start - upload_file");
                            else if (counter % 50 == 0)
                                RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg - upload_file");
                            if (counter > 1000)
                            {
                                RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg End - upload_file");
                                try
                                {
                                    RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ upload_file Popup");
                                    BInstance.CloseFTforStuckState();
                                    RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ upload_file");
                                }
                                catch (Exception Ex)
                                {
                                    RPCFTLog.WriteLogFile("E @ upload_file Websocket Close 1 : " + Ex.ToString());
                                    App.abortFT = true;
                                    try
                                    {
                                        BInstance.UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
                                        BInstance.OnClose();
                                    }
                                    catch (Exception)
                                    {
                                        RPCFTLog.WriteLogFile("E @ upload_file Websocket Close 2 : " + Ex.ToString());
                                    }
                                }
                                return;
                            }
                            Thread.Sleep(100);
                        }
                        try
                        {

                            // Starts true so a retry pass that sends nothing ends the loop.
                            bool bStatus = true;
                        
                            // A retry pass is one that follows a failure or a switch to UDP;
                            // socketedFile then holds the file being resent.
                            if (Retry)
                            {
                                //send the file path to be transferred again
                                if (socketedFile != string.Empty)
                                {
                                    // CheckFTProgressBar is called before the file details are
                                    // read again.
                                    BInstance.CheckFTProgressBar();
                                    FileInfo newfile = new FileInfo(socketedFile);

                                    long currentfilesize = newfile.Length;
                                    string currentfileLMD = newfile.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    bool filestatus = false;
                                    // Example: StartFileTransfer recorded 1,048,576 bytes and a
                                    // last-write string for connection 0; if the file on disk
                                    // still has both, the transfer resumes, but if it was edited
                                    // and now reports a new time or size, it restarts from the
                                    // beginning.
                                    if (con == 0)
                                        filestatus = (m_strLMD == currentfileLMD && m_Size == currentfilesize);
                                    else
                                        filestatus = (m_strLMD_Con2 == currentfileLMD && m_Size_Con2 == currentfilesize);
                                    if (filestatus)
                                    {

                                        //Sending the resume file command to the host
                                        byte[] arrNegAck = new byte[1];
                                        // The resume command tells the host to report the path and
                                        // byte count it already holds, which
                                        // InitiateResumeBackupV2H reads next.
                                        arrNegAck[0] = NegAckResponse.RPC_FT_CMD_V2H_RESUME_FILE;

                                        RPCFTLog.WriteLogFile("sending 35 command from resume with : " + con);
                                        // The fourth argument is passed as true here, as on every
                                        // send of the transfer itself.
                                        SocketCommunication.GetInstance.Send(arrNegAck, 1, con, true);
                                        if (!stopwatch.IsRunning)
                                        {
                                            stopwatch.Start();
                                        }
                                        // The index is passed by ref so a resume of a different
                                        // file can move the caller's position.
                                        bStatus = InitiateResumeBackupV2H(socketedFile, ref stopwatch, ref item, con, nBytesPerSend);
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile(socketedFile + " was changed at the Viewer.");
                                        byte[] arrNegAck = new byte[1];
                                        // The literal byte 17 is the same byte sent before a first
                                        // attempt, so a changed file is sent as new.
                                        arrNegAck[0] = 17;
                                        RPCFTLog.WriteLogFile("sending 17 command from resume with : " + con);
                                        SocketCommunication.GetInstance.Send(arrNegAck, 1, con, true);
                                        socketedFile = string.Empty;
                                        // socketedFile is cleared first, so if this restart fails
                                        // the handlers below set it again to this path.
                                        bStatus = StartFileTransfer(strPath, ref stopwatch, con, nBytesPerSend);
                                    }


                                }

                            }
                            else
                            {
                                // First attempt: byte 17 on the chosen connection, then the full
                                // file.
                                RPCFTLog.WriteLogFile("sending 17 command with : " + con);
                                byte[] arrNegAck = new byte[1];
                                arrNegAck[0] = 17;

                                SocketCommunication.GetInstance.Send(arrNegAck, 1, con, true);
                                socketedFile = string.Empty;

                                

                                bStatus = StartFileTransfer(strPath, ref stopwatch, con, nBytesPerSend);

                            }
                            // True covers completion, a stop, a host NAK and local read failures;
                            // none of these is retried.
                            if (bStatus)
                            {
                                Retry = false;
                                nRetryCount = 0;
                            }
                            else
                            {
                                // False from either transfer method means a switch to UDP was
                                // detected mid-file: this connection's UDP flags are set, the path
                                // is kept for a resume, and after a 100 ms pause the
                                // ready-to-close PDU is sent and the thread blocks for the host's
                                // 4-byte ack before the retry pass.
                                Retry = true;
                                if(con == 0)
                                {
                                    App.IsEnableUdpConnection = true;
                                    App.IsUdpConnection = true;
                                    App.IsUdpSocket1Free = false;
                                    App.IsWebSocket1Free = true;
                                    socketedFile = strPath;
                                    Thread.Sleep(100);
                                    RPCFTLog.WriteLogFile("Switch to UDP upload file con 0 2");

                                }
                                else if(con == 1)
                                {
                                    App.IsEnableUdpConnection2 = true;
                                    App.IsUdpConnection2 = true;
                                    App.IsUdpSocket2Free = false;
                                    App.IsWebSocket2Free = true;

                                    socketedFile = strPath;
                                    Thread.Sleep(100);
                                    RPCFTLog.WriteLogFile("Switch to UDP 2 upload file con 1 2");

                                }
                                // The PDU goes out on the same connection the file was using; here
                                // no fourth argument is passed.
                                byte[] arrConByte = new byte[1];
                                arrConByte[0] = ((byte)PDU.PDU_Ready_To_Close_Socket_Con2);
                                SocketCommunication.GetInstance.Send(arrConByte, 1, con);

                                //Wait till we get ack
                                byte[] arrayAck = new byte[4];
                                RPCFTLog.WriteLogFile("Waiting for ack from host (V2H) switch to udp : " + con);
                                // Blocks until the host acknowledges, so the retry pass starts
                                // only after the host is ready for it.
                                SocketCommunication.GetInstance.Receive(ref arrayAck, 4, -1, con);
                                RPCFTLog.WriteLogFile("Received for ack from host (V2H) switch to udp : " + con);

                            }
                        }

                        catch (ThreadAbortException ex)
                        {
                            // A ThreadAbortException is only logged; the runtime raises it again
                            // at the end of this catch block, so the thread still ends.
                            RPCFTLog.WriteLogFile(" Thread aborted : " + ex.InnerException);
                        }
                        catch (Exception exc)
                        {
                            RPCFTLog.WriteLogFile("Entering into exception block while uploading data with con : " + con);
                            // Other exceptions clear the resume gate, remember the file for a
                            // resume, and stop the stopwatch so the elapsed time does not include
                            // the outage.
                            BInstance.startresumefunctionality = false;
                            if (!App.suiteLaunch)
                            {
                                if (nRetryCount == 0)
                                {
                                    BInstance.ClientPipe.WriteMessage("105" + "|" + "network break down");
                                    RPCFTLog.WriteLogFile("network break down....." + exc.ToString());
                                }
                            }
                            // The path is kept so the next pass compares the recorded size and
                            // last-write time and can resume instead of restarting.
                            socketedFile = strPath;
                            if (stopwatch.IsRunning)
                            {
                                stopwatch.Stop();
                            }
                            // Connection 1 retries at once, waiting only in the polling gate,
                            // without counting retries or touching the connection status; the
                            // retry limit and status updates apply to connection 0 only.
                            if(con != 0)
                            {
                                Retry = true;
                                continue;
                            }

                            // For connection 0 the browser is marked disconnected and the retry
                            // status is shown once per failure run.
                            BInstance.Connectionestablished = false;

                            if (nRetryCount == 0)
                            {
                                BInstance.UpdateConnectionStatus(Properties.strings.ReconnectionMessage_ConnectionfailedRetrying);
                            }

                            // The retry delay happens before the logging and reconnection below,
                            // so on a retry the suite reconnection starts after the 5-second
                            // sleep.
                            if (ExecuteWithDelay(ref Retry, ref nRetryCount))
                            {
                                break;
                            }


                            RPCFTLog.WriteLogFile(" ResumeFile backup filepath  " + socketedFile);

                            // Connection state is sampled after the sleep.
                            bool isSocketConnected = SocketCommunication.GetInstance.CheckIfConnected();
                            RPCFTLog.WriteLogFile("exception: " + exc.ToString());
                            if (App.TestingLogEnable)
                            {
                                RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + isSocketConnected);
                            }
                            if (App.suiteLaunch && !App.SuiteReconnect && !isSocketConnected)
                            {
                                // In suite mode the second web socket is closed before
                                // reconnecting, so connection 1 also has to be re-established.
                                if (BInstance.webSock2 != null)
                                {
                                    BInstance.webSock2.CloseConnection();
                                }
                                if (BInstance.SuiteReconnectionThread == null)
                                {
                                    RPCFTLog.WriteLogFile("Suite Reconnection...");
                                    BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                                    if (BInstance.SuiteReconnectionThread != null)
                                    {
                                        BInstance.SuiteReconnectionThread.Start();
                                    }
                                }
                                else if (!BInstance.SuiteReconnectionThread.IsAlive)
                                {
                                    RPCFTLog.WriteLogFile("Suite reconnection...");
                                    BInstance.SuiteReconnectionThread = new Thread(new ThreadStart(BInstance.StartSuiteReconnection));
                                    if (BInstance.SuiteReconnectionThread != null)
                                    {
                                        BInstance.SuiteReconnectionThread.Start();
                                    }
                                }
                               
                            }
                        }
                        
                    } while (Retry);
                }
            }
        }

        /// <summary>
        /// Sends one file from the start and returns false only when a switch to UDP is detected
        /// mid-file; completion, a stop, a host NAK and local read failures all return true. Wire
        /// order: int32 path length, path, int64 size, int32 last-write length, last-write string,
        /// then chunks, then an int32 result (0 done, -5 stopped).
        /// </summary>
        private bool StartFileTransfer(string strSourceFilePath, ref Stopwatch stopwatch, int con, int _bufferSize)
        {
            // Stays true on every path except the UDP switch, which returns false directly.
            bool bStatusV2HBackup = true;
            RPCFTLog.WriteLogFile("StartFileTransfer Log with con : " + con + " and " + strSourceFilePath);

            bool IsExtension = false;
            int nAckChunk = 0;
            string strDestFilePath = string.Empty;
            // Same destination mapping as the list and folder steps, so the path the host receives
            // matches the entry it saw in the list.
            string strSubItem = strSourceFilePath.Substring(m_strSource_parent_path.Length);

            if (strSubItem.StartsWith("\\"))
            {
                strSubItem = strSubItem.TrimStart(new char[] { '\\' });
            }

            if (m_strDest_parent_path.EndsWith("\\"))
            {
                strDestFilePath = m_strDest_parent_path + strSubItem;
            }
            else
            {
                strDestFilePath = m_strDest_parent_path + "\\" + strSubItem;
            }
            RPCFTLog.WriteLogFile("path: " + strDestFilePath); 

            string nExtension = Path.GetExtension(strSourceFilePath);
            // Membership is tested by searching RPCConstants.EXCLUDE_EXTN for the extension
            // followed by "|"; a listed extension sends chunks uncompressed.
            IsExtension = RPCConstants.EXCLUDE_EXTN.Contains(nExtension + "|");

            FileInfo file = new FileInfo(strSourceFilePath);
            long fileSize = 0;
            String strLMD = String.Empty;

            // The size and last-write string are stored per connection before any bytes go out, so
            // if the transfer breaks midway upload_file can later check whether the file is
            // unchanged.
            if (con == 0)
            {
                fileSize = m_Size = file.Length;
                strLMD = m_strLMD = file.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                fileSize = m_Size_Con2 = file.Length;
                strLMD = m_strLMD_Con2 = file.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }

            //! Prepare file path
            byte[] arrDestFilePath = System.Text.Encoding.UTF8.GetBytes(strDestFilePath);
            int strLen = arrDestFilePath.Length;
            byte[] arrStrLen = System.BitConverter.GetBytes(strLen);

            RPCFTLog.WriteLogFile(" FilePath  [" + strDestFilePath + "]");

            // Size is sent as an 8-byte int64, so files beyond 2 GB keep their full length.
            byte[] arrFileLen = System.BitConverter.GetBytes(fileSize);
            byte[] arrLMD = System.Text.Encoding.UTF8.GetBytes(strLMD);

            int strLMDLen = arrLMD.Length;
            byte[] arrLMDLen = BitConverter.GetBytes(strLMDLen);

            // The per-file log record: name after the last backslash, human-readable size,
            // transfer type, host and machine ids, IP addresses, and a viewer name taken from
            // settings.
            FileDetails objPayload = new FileDetails();
            objPayload.file_name = strSourceFilePath.Substring(strSourceFilePath.LastIndexOf('\\') + 1);
            objPayload.file_size = Browser.SizeConvertor(fileSize.ToString());
            objPayload.transfer_type = RPCConstants.FT_UPLOAD;
            objPayload.viewer_type = "1";
            objPayload.host_name = App.decodedhostdesc;
            objPayload.machine_id = App.MACID;
            objPayload.transfer_status = string.Empty;
            IniFile rpciniGetCredentialsFT = new IniFile("RPCSettings.ini");
            // Read once per file; the settings file is opened again for every transfer.
            string strValHostDesc = rpciniGetCredentialsFT.Read("Host Description", "RegSettings");
            string strconnectmodelocalcons = rpciniGetCredentialsFT.Read("ServiceType", "General Settings");
            // The two old client types use the local IP known to App; other types read the IP from
            // settings.
            if (App.connType == Constants.OLD_CLIENT || App.connType == Constants.OLD_CLIENT_HTTPS)
            {
                objPayload.viewer_ip = App.ViewerLocalIP;
            }
            else
            {
                objPayload.viewer_ip = rpciniGetCredentialsFT.Read("IP", "General Settings");
            }

            objPayload.host_ip = rpciniGetCredentialsFT.Read("hostpublicIP", App.hostMacID);
            // The host description is used as viewer name only when both it and the service type
            // are set; otherwise the profile name is used.
            if (!string.IsNullOrEmpty(strValHostDesc) && !string.IsNullOrEmpty(strconnectmodelocalcons))
            {
                objPayload.viewer_name = strValHostDesc;
            }
            else
            {
                objPayload.viewer_name = rpciniGetCredentialsFT.Read("ProfileName", "General Settings");
            }
            try
            {

                // FileShare.ReadWrite lets the file be opened while other programs have it open
                // for writing; the using block closes it on every path, including the explicit
                // Dispose calls.
                using (FileStream streamSrc = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read,FileShare.ReadWrite))
                {
                    // The first buffer is the smaller of the chunk size and the file length. A
                    // file shorter than one chunk fits in one read, and a zero-length file gets a
                    // zero-length buffer, so Read returns 0.
                    long bytesRead = Math.Min(_bufferSize, streamSrc.Length);

                    byte[] arrReadBuf = new byte[bytesRead];

                    // Total bytes read in this session.
                    int nRead = 0;
                    int nSum = 0;


                    // The cast is safe because bytesRead is at most the int chunk size.
                    int bytesCopied = (int)bytesRead;
                    try
                    {
                        // A read failure counts as an empty file: the header is still sent and
                        // then the zero terminator.
                        nRead = streamSrc.Read(arrReadBuf, 0, bytesCopied);


                    }
                    catch (Exception)
                    {
                        nRead = 0;
                    }

                    //! initiate transfer.
                    SocketCommunication.GetInstance.Send(arrStrLen, 4, con,true);
                    // The header is sent before the read result is checked, so the host receives
                    // it even for an empty or unreadable first chunk.
                    SocketCommunication.GetInstance.Send(arrDestFilePath, strLen, con,true);

                    //! Send file details to host
                    SocketCommunication.GetInstance.Send(arrFileLen, 8, con,true);
                    SocketCommunication.GetInstance.Send(arrLMDLen, 4, con,true);
                    SocketCommunication.GetInstance.Send(arrLMD, strLMDLen, con,true);

                    // Nothing to send: after the header the int32 0 terminator goes out, a success
                    // record with zero transferred bytes is added, and the method returns without
                    // a size-based log flush.
                    if (nRead == 0)
                    {
                        SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(0), 4, con, true);
                        streamSrc.Dispose();
                        objPayload.transferred_size = Browser.SizeConvertor(nSum.ToString());
                        objPayload.transfer_status = RPCConstants.FT_SUCCESS;
                        string json = JsonConvert.SerializeObject(objPayload);
                        if (!App.JsonArray.Contains(json))
                        {
                            App.JsonArray.Add(json);
                        }
                        return bStatusV2HBackup;
                    }

                    //! Send data.
                    int versioncheckfix = Browser.VersionCheckForAckFix();
                    // Two host version checks decide acks: a negative fix check means no per-chunk
                    // acks are read, and a passing 25-chunk check means an ack is read only after
                    // every 25th chunk.
                    int versioncheckfor25chunkacksend = Browser.VersionCheckForAckAfter25Chunk();
                    int nChunkCount = 0;

                    // Each pass sends the current buffer, then either stops on a short read, or
                    // reads the next block; a short next block is sent as the last chunk inside
                    // the same pass, and a full block waits for an optional ack and loops.
                    while (nRead > 0)
                    {
                        // A stop leaves the loop without sending more chunks; the -5 result below
                        // tells the host.
                        if (App.stopFT)
                        {
                            break;
                        }
                        //! This is supposed to detect connection with udp
                        if (Browser.SwichToUdpCheck(con))
                        {
                            //Indicating MB to switch to udp;
                            byte[] ArrLen = System.BitConverter.GetBytes(NegAckResponse.RPC_FT_CMD_PATH_SEND_UPLOAD_DATA);
                            // A detected UDP switch replaces the next chunk's length with the
                            // PATH_SEND_UPLOAD_DATA sentinel, closes the file and returns false,
                            // so upload_file switches transport and then tries a resume.
                            SocketCommunication.GetInstance.Send(ArrLen, 4, con, true);

                            RPCFTLog.WriteLogFile("V2H StartFileTransfer -50 Len Sent : " + con);
                            streamSrc.Dispose();
                            return false;
                        }

                        // nAckChunk counts chunks but is not read after this.
                        nAckChunk = nAckChunk + 1;
                        if (IsExtension == false)
                        {
                            // The SendChunk methods zero the array after sending, so the buffer is
                            // cleared before the next Read fills it.
                            SendChunkForProcessingWithCompression(arrReadBuf, arrReadBuf.Length, con);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(arrReadBuf, arrReadBuf.Length, con);
                        }
                        
                        nChunkCount++;
                        nSum += nRead;
                        if (BInstance != null)
                        {
                            // This progress call passes ProgressBarStatusChangedcallback, which
                            // forwards status changes to the browser; the tail-chunk call below
                            // passes none.
                            BInstance.UpdateComment(strSourceFilePath, arrReadBuf.Length, fileSize, stopwatch.Elapsed,con, ProgressBarStatusChangedcallback);
                           
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("BInstance - NULL");
                        }


                        // A first read shorter than a chunk means the file ends with this chunk.
                        // Example: a file half a chunk long is sent as one chunk and the loop ends
                        // here.
                        if (nRead < _bufferSize)
                        {
                            RPCFTLog.WriteLogFile("File less than 50KB 1");
                            if (versioncheckfix < 0)
                            {
                                break;
                            }

                            byte[] arrPayload = new byte[1];
                            // With 25-chunk acks the final ack is read only when the chunk count
                            // is a multiple of 25; otherwise the loop ends without waiting.
                            // Without that mode an ack is read after the last chunk.
                            if(versioncheckfor25chunkacksend >= 0)
                            {
                                if (nChunkCount % 25 == 0)
                                {
                                    SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con, true);
                                    RPCFTLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received : " + con);
                                }
                                else
                                    break;
                            }
                            else
                                SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con,true);

                            break;
                        }

                        try
                        {
                            // The next block is read into the same buffer at full chunk size; a
                            // read failure ends the loop as if the file had ended.
                            nRead = streamSrc.Read(arrReadBuf, 0, _bufferSize);
                        }
                        catch (Exception)
                        {
                            nRead = 0;
                        }
                        // A short but non-empty read is the file's tail: it is copied into an
                        // array of exactly that length so only the bytes read are sent. Example: a
                        // file of 2.5 chunks sends a full chunk, reads a second full one, sends
                        // it, and then reads a half chunk here, giving 3 chunks in all.
                        if (nRead < _bufferSize && nRead > 0)
                        {
                            byte[] arrReadBuf1 = new byte[nRead];
                            int i = 0;
                            while (i < nRead)
                            {
                                arrReadBuf1[i] = arrReadBuf[i];
                                i += 1;
                            }

                            // The ack for the previous full chunk is read before the tail is sent,
                            // under the same version rules as the loop's normal ack.
                            if (versioncheckfix >= 0)
                            {
                                byte[] arrPayload = new byte[1];

                                if (versioncheckfor25chunkacksend >= 0)
                                {

                                    if (nChunkCount % 25 == 0)
                                    {
                                        SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con, true);
                                        RPCFTLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received : " + con);
                                    }
                                }
                                else
                                    SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con,true);

                                
                            }
                            if(App.stopFT)
                            {
                                break;
                            }
                            if (IsExtension == false)
                            {
                                SendChunkForProcessingWithCompression(arrReadBuf1, arrReadBuf1.Length, con);
                            }
                            else
                            {
                                SendChunkForProcessingWithoutCompression(arrReadBuf1, arrReadBuf1.Length, con);
                            }

                            nChunkCount++;
                            nSum += nRead;

                            // Both buffers are zeroed; arrReadBuf1.Length below is still the tail
                            // length, since clearing does not resize.
                            Array.Clear(arrReadBuf, 0, arrReadBuf.Length);
                            Array.Clear(arrReadBuf1, 0, arrReadBuf1.Length);
                            if (BInstance != null)
                            {
                                // Progress for the tail is reported before its final ack is read.
                                BInstance.UpdateComment(strSourceFilePath, arrReadBuf1.Length,fileSize,stopwatch.Elapsed,con);
                            }

                            // Hosts failing the fix check get no final ack; the loop just ends.
                            if (versioncheckfix < 0)
                            {
                                break;
                            }

                            // Final ack after the tail follows the same 25-chunk rule as the
                            // short-first-read case.
                            byte[] arrPayload1 = new byte[1];
                            if (versioncheckfor25chunkacksend >= 0)
                            {
                                if (nChunkCount % 25 == 0)
                                {
                                    SocketCommunication.GetInstance.Receive(ref arrPayload1, 1, 0, con, true);
                                    RPCFTLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received : " + con);
                                }
                                else
                                    break;
                            }
                            else
                                SocketCommunication.GetInstance.Receive(ref arrPayload1, 1, 0, con, true);

                            break;
                        }


                        // After a full chunk the host's one-byte ack is read: for every chunk in
                        // the older mode, or after every 25th chunk when the 25-chunk mode
                        // applies. A file that is an exact number of chunks ends when the next
                        // Read returns 0.
                        if (versioncheckfix >= 0)
                        {

                            byte[] arrAck = new byte[1];

                            bool bCheckforAck = false;
                            if (versioncheckfor25chunkacksend >= 0)
                            {
                                if(nChunkCount % 25 == 0)
                                {
                                    bCheckforAck = true;
                                    RPCFTLog.WriteLogFile("StartFileTransfer V2H 25 Ack Received : " + con);
                                }
                            }
                            else
                                bCheckforAck = true;

                            //to wait for sending 1 byte from host so moved after new version check and not before
                            if(bCheckforAck)
                                SocketCommunication.GetInstance.Receive(ref arrAck, 1, 0, con, true);

                            // The NAK test only sees host data on chunks where an ack was read. On
                            // a NAK the stop state is sent, an aborted record is added and flushed
                            // at once, and true is returned so upload_file does not retry.
                            if (arrAck[0] == (byte)Nak.NAK_STOP_TRANSFER)
                            {
                                RPCFTLog.WriteLogFile("Upload Stopped by host");
                                streamSrc.Dispose();
                                byte[] strTransferStateLen = System.BitConverter.GetBytes(NegAckResponse.RPC_FT_CMD_V2H_SENDING_STOPPED);
                                 
                                SocketCommunication.GetInstance.Send(strTransferStateLen, 4, con, true);
                                RPCFTLog.WriteLogFile("Stop next chunk of data");
                                objPayload.transferred_size = Browser.SizeConvertor(nSum.ToString());
                                objPayload.transfer_status = RPCConstants.FT_ABORTED;
                                var abortedjson = JsonConvert.SerializeObject(objPayload);
                                if (!App.JsonArray.Contains(abortedjson))
                                {
                                    App.JsonArray.Add(abortedjson);
                                }
                                UploadTransferLogsToWeb();
                                return bStatusV2HBackup;
                            }
                        }

                    }
                    


                    streamSrc.Dispose();

                    // The closing int32 is 0 for a completed file and -5 when a stop was
                    // requested.
                    int transferresult = 0;
                    objPayload.transferred_size = Browser.SizeConvertor(nSum.ToString());
                    if (App.stopFT)
                    {
                        transferresult = -5;
                        objPayload.transfer_status = RPCConstants.FT_ABORTED;
                    }
                    else
                    {
                        objPayload.transfer_status = RPCConstants.FT_SUCCESS;
                    }
                    byte[] strTransferState = System.BitConverter.GetBytes(transferresult);
                    // The result is sent even after a stop, so the host knows this file ended.
                    SocketCommunication.GetInstance.Send(strTransferState, 4, con, true);

                    //if this is the abort case clear the receiver ack
                    try
                    {
                        if (App.stopFT)
                        {
                            // On a stop over UDP for this connection the ready-to-close PDU is
                            // sent and its 4-byte ack read, so the stream holds nothing else when
                            // the transfer ends; failures here are only logged.
                            if((con == 0 && App.IsUdpConnection) || (con == 1 && App.IsUdpConnection2))
                            {
                                byte[] arrConByte = new byte[1];
                                arrConByte[0] = ((byte)PDU.PDU_Ready_To_Close_Socket_Con2);
                                SocketCommunication.GetInstance.Send(arrConByte, 1, con, true);

                                //Wait till we get ack
                                byte[] arrayAck = new byte[4];
                                RPCFTLog.WriteLogFile("Waiting for abort ack from host con : " + con);
                                SocketCommunication.GetInstance.Receive(ref arrayAck, 4, 0, con, true);
                                int AckFromHost = BitConverter.ToInt32(arrayAck, 0);
                                RPCFTLog.WriteLogFile("got abort ack from host ack : " + AckFromHost + ", con : " + con);
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("Start Transfer Abort : " + e.ToString());
                    }


                    string jsonn = JsonConvert.SerializeObject(objPayload);
                    if (!App.JsonArray.Contains(jsonn))
                    {
                        App.JsonArray.Add(jsonn);
                    }

                    // Records are flushed only when more than 2000 are pending or a stop is in
                    // effect; otherwise they wait for the final flush in upload_data.
                    UploadTransferLogsWhenFull();

                    RPCFTLog.WriteLogFile("Upload Finished : " + con);
                }
             

            }
            catch (UnauthorizedAccessException ex)
            {
                // Access errors on the local file set V2HReadFailure and send int32 0 on the
                // connection; true is returned so the file is not retried.
                App.V2HReadFailure = true;
                RPCFTLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file, error: " + ex.ToString());
                SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(0), 4, con, true);
                return bStatusV2HBackup;


            }
            catch (IOException ex)
            {
                // I/O errors are handled like access errors: flag set, zero sent, no retry. Socket
                // send failures that surface as IOException also land here.
                App.V2HReadFailure = true;
                RPCFTLog.WriteLogFile("System.IO.IOException - when trying to fetch file, error: " + ex.ToString());
                SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(0), 4, con, true);
                return bStatusV2HBackup;
            }
            // Normal completion and stop both return true.
            return bStatusV2HBackup;

        }




        /// <summary>
        /// Continues a file the host already holds in part. After the resume command from
        /// upload_file, the host sends an int32 path length, the path and an int64 byte count; the
        /// local file is read from that offset and sent with the same chunk framing, ack rules and
        /// closing result as StartFileTransfer.
        /// </summary>
        private bool InitiateResumeBackupV2H(string strResumeFilePath, ref Stopwatch stopwatch, ref int indexNum, int con
            ,int _bufferSize)
        {
            RPCFTLog.WriteLogFile("InitiateResumeBackupV2H start");
            bool bStatusV2HBackup = true;
            
            long filesize = 0;

            int nAckChunk = 0;

            //! To get File size
            FileInfo file = new FileInfo(strResumeFilePath);
            filesize = file.Length;
            bool IsExtension = false;
            var extension = Path.GetExtension(strResumeFilePath);
            // Same extension test as StartFileTransfer, so a resumed file uses the same
            // compression choice.
            IsExtension = RPCConstants.EXCLUDE_EXTN.Contains(extension + "|");

            string strSubItem = strResumeFilePath.Substring(m_strSource_parent_path.Length);
            string remote_path = string.Empty;

            if (strSubItem.StartsWith("\\"))
            {
                strSubItem = strSubItem.TrimStart(new char[] { '\\' });
            }

            if (m_strDest_parent_path.EndsWith("\\"))
            {
                remote_path = m_strDest_parent_path + strSubItem;
            }
            else
            {
                remote_path = m_strDest_parent_path + "\\" + strSubItem;
            }

            byte[] arrLen = new byte[4];
            // The host's reply is read on the same connection the resume command went out on.
            SocketCommunication.GetInstance.Receive(ref arrLen, 4, 0, con,true);
            int strLen = BitConverter.ToInt32(arrLen, 0);

            // A length below 1 means the host has nothing to resume; true is returned without
            // sending anything, so upload_file does not retry.
            if (strLen < 1)
            {
                RPCFTLog.WriteLogFile("Resume Length < 1 received from host");
                return bStatusV2HBackup;
            }
            //! Get path
            byte[] arrName = new byte[strLen];
            SocketCommunication.GetInstance.Receive(ref arrName, strLen, 0,con,true);

            // The path is converted by WindowsPath before comparing it with the path this side
            // expects.
            string path = System.Text.Encoding.UTF8.GetString(arrName);
            path = BInstance.WindowsPath(path);

            // When the host names a different file, its index from V2HFileDict moves the caller's
            // loop variable. Example: an index of 5 sets indexNum to 4; an index of 0 or 1 leaves
            // it unchanged and only logs, and an unknown path logs a mismatch.
            if (path.Trim() != remote_path.Trim())
            {
                RPCFTLog.WriteLogFile("newPath: " + path + " TempItem: " + remote_path);
                int tempindexNum = -1;

                if (V2HFileDict.TryGetValue(path.Trim(), out tempindexNum))
                {
                    if (tempindexNum > 1)
                    {
                        indexNum = tempindexNum - 1;
                    }
                    else if (tempindexNum == 0)
                    {
                        RPCFTLog.WriteLogFile("temp = 0");
                    }
                    else
                        RPCFTLog.WriteLogFile("V2H RESUME ERROR DUE TO INVALID OUT VALUE " + tempindexNum);
                }
                else
                {
                    RPCFTLog.WriteLogFile("V2H RESUME ERROR DUE TO MISMATCH IN FILPATH RECEIVED FROM HOST");
                }
            }
            else
            {
                RPCFTLog.WriteLogFile("MATCH: newPath: " + path + " TempItem: " + remote_path);
            }

            byte[] arrRemoteLen = new byte[8];
            SocketCommunication.GetInstance.Receive(ref arrRemoteLen, 8, 0,con,true);
            // The offset is the number of bytes the host already holds; the stream seeks there
            // before reading.
            Int64 remote_len = BitConverter.ToInt64(arrRemoteLen, 0);


            //Transferred Size
            FileDetails objPayload = new FileDetails();

            IniFile rpciniGetCredentialsFT = new IniFile("RPCSettings.ini");
            objPayload.file_name = strResumeFilePath.Substring(strResumeFilePath.LastIndexOf('\\') + 1);
            // The record's file_size is filled from the host's offset, not the local file length.
            objPayload.file_size = Browser.SizeConvertor(remote_len.ToString());
            objPayload.transfer_type = RPCConstants.FT_UPLOAD;
            objPayload.viewer_type = "1";
            objPayload.host_name = App.decodedhostdesc;
            objPayload.machine_id = App.MACID;
            objPayload.transfer_status = RPCConstants.FT_SUCCESS;

            string strValHostDesc = rpciniGetCredentialsFT.Read("Host Description", "RegSettings");
            string strconnectmodelocalcons = rpciniGetCredentialsFT.Read("ServiceType", "General Settings");

            if (App.connType == Constants.OLD_CLIENT || App.connType == Constants.OLD_CLIENT_HTTPS)
            {
                objPayload.viewer_ip = App.ViewerLocalIP;
            }
            else 
            {
                objPayload.viewer_ip = rpciniGetCredentialsFT.Read("IP", "General Settings");
            }

            objPayload.host_ip = rpciniGetCredentialsFT.Read("hostpublicIP", App.hostMacID);
            if (!string.IsNullOrEmpty(strValHostDesc) && !string.IsNullOrEmpty(strconnectmodelocalcons))
            {
                objPayload.viewer_name = strValHostDesc;
            }
            else
            {
                objPayload.viewer_name = rpciniGetCredentialsFT.Read("ProfileName", "General Settings");
            }



            int transferFileSize = 0;
            try
            {

                //Exisitng file
                FileStream sourceFileStream1 = new FileStream(strResumeFilePath, FileMode.Open, FileAccess.Read,FileShare.ReadWrite);


                // The buffer is the smaller of the chunk size and the whole file length, not the
                // remaining part; the Seek below then places the first read at the host's offset.
                long bytesRead1 = Math.Min(_bufferSize, sourceFileStream1.Length);

                byte[] arrReadBuf = new byte[bytesRead1];
                sourceFileStream1.Seek(remote_len, SeekOrigin.Begin);

                int nRead = 0;
                try
                {
                    // A read failure counts as no data left.
                    nRead = sourceFileStream1.Read(arrReadBuf, 0, Convert.ToInt32(bytesRead1));
                }
                catch (Exception)
                {
                    nRead = 0;
                }

                // A short first read shrinks the buffer to the bytes read, so the first chunk is
                // sent at its exact length.
                if (nRead > 0 && nRead < arrReadBuf.Length)
                {
                    Array.Resize(ref arrReadBuf, nRead);
                }

                // Offset at or past the end: only the int32 0 result is sent and a success record
                // with zero transferred bytes is added.
                if (nRead == 0)
                {
                    sourceFileStream1.Dispose();
                    byte[] arrTransferState = System.BitConverter.GetBytes(0);
                    SocketCommunication.GetInstance.Send(arrTransferState, 4, con, true);
                    objPayload.transferred_size = Browser.SizeConvertor(transferFileSize.ToString());
                    objPayload.transfer_status = RPCConstants.FT_SUCCESS;

                    string json1 = JsonConvert.SerializeObject(objPayload);
                    if (!App.JsonArray.Contains(json1))
                    {
                        App.JsonArray.Add(json1);
                    }
                    return bStatusV2HBackup;
                }

                //! Send data.
                int versioncheckfix = Browser.VersionCheckForAckFix();
                // The 25-chunk ack rule here uses its own version check for resumes, which can
                // differ from the one used for full transfers.
                int versioncheckfor25chunkacksend = Browser.VersionCheckForAckAfter25ChunkForV2HResume(); 
                int nChunkCount = 0;

                // Same loop structure as StartFileTransfer: send, stop on a short read, read the
                // next block, send a short tail inside the pass, or wait for an ack and loop.
                while (nRead > 0)
                {
                    if (App.stopFT)
                    {
                        break;
                    }

                    if (Browser.SwichToUdpCheck(con))
                    {
                        //Indicating MB to switch to udp;
                        byte[] ArrLen = System.BitConverter.GetBytes(NegAckResponse.RPC_FT_CMD_PATH_SEND_UPLOAD_DATA);
                        SocketCommunication.GetInstance.Send(ArrLen, 4, con, true);

                        RPCFTLog.WriteLogFile("V2H InitiateResumeBackupV2H -50 Len Sent : " + con);
                        sourceFileStream1.Dispose();
                        return false;
                    }


                    // Chunk framing matches StartFileTransfer, so the host handles resumed chunks
                    // the same way.
                    if (IsExtension == false)
                    {
                        SendChunkForProcessingWithCompression(arrReadBuf, arrReadBuf.Length, con);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(arrReadBuf, arrReadBuf.Length, con);
                    }
                    nAckChunk = nAckChunk + 1;
                    nChunkCount++;
                    // transferFileSize counts only bytes sent in this session, not the part the
                    // host already had.
                    transferFileSize += nRead;

                    Array.Clear(arrReadBuf, 0, arrReadBuf.Length);

                    if (BInstance != null)

                    {
                        // This progress call uses the local file size as the total and passes the
                        // status callback.
                        BInstance.UpdateComment(strResumeFilePath, arrReadBuf.Length, filesize, stopwatch.Elapsed,con,ProgressBarStatusChangedcallback);
                      
                    }

                    // A short read ends the file; the final ack follows the same version rules as
                    // in StartFileTransfer.
                    if (nRead < _bufferSize)
                    {
                        RPCFTLog.WriteLogFile("File less than 50KB 1");

                        if (versioncheckfix < 0)
                        {
                            break;
                        }


                        byte[] arrPayload = new byte[1];

                        if (versioncheckfor25chunkacksend >= 0)
                        {
                            if (nChunkCount % 25 == 0)
                            {
                                SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con, true);
                                RPCFTLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received : " + con);
                            }
                            else
                                break;
                        }
                        else
                            SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con, true);


                        break;
                    }

                    try
                    {
                        // The next block goes into the same buffer, which the SendChunk method has
                        // zeroed.
                        nRead = sourceFileStream1.Read(arrReadBuf, 0, _bufferSize);
                    }
                    catch (Exception)
                    {
                        nRead = 0;
                    }

                    // A short non-empty read is the tail, copied into an exact-length array before
                    // sending.
                    if (nRead < _bufferSize && nRead > 0)
                    {

                        byte[] arrReadBuf1 = new byte[nRead];
                        int i = 0;
                        while (i < nRead)
                        {
                            arrReadBuf1[i] = arrReadBuf[i];
                            i += 1;
                        }

                        // The ack for the previous full chunk is read before the tail goes out.
                        if (versioncheckfix >= 0)
                        {
                            byte[] arrPayload = new byte[1];

                            if (versioncheckfor25chunkacksend >= 0)
                            {
                                if (nChunkCount % 25 == 0)
                                {
                                    SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con, true);
                                    RPCFTLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received : " + con);
                                }
                            }
                            else
                                SocketCommunication.GetInstance.Receive(ref arrPayload, 1, 0, con,true);

                        }
                        if (App.stopFT)
                        {
                            break;
                        }
                        if (IsExtension == false)
                        {
                            SendChunkForProcessingWithCompression(arrReadBuf1, arrReadBuf1.Length, con);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(arrReadBuf1, arrReadBuf1.Length, con);
                        }
                        nAckChunk = nAckChunk + 1;
                        nChunkCount++;
                        transferFileSize += nRead;

                        if (BInstance != null)
                        {
                            // Tail progress is reported with remote_len as the total.
                            BInstance.UpdateComment(strResumeFilePath, arrReadBuf1.Length, remote_len, stopwatch.Elapsed,con);
                        }

                        // Hosts failing the fix check get no final ack.
                        if (versioncheckfix < 0)
                        {
                            break;
                        }

                        byte[] arrPayload1 = new byte[1];

                        if (versioncheckfor25chunkacksend >= 0)
                        {
                            if (nChunkCount % 25 == 0)
                            {
                                SocketCommunication.GetInstance.Receive(ref arrPayload1, 1, 0, con, true);
                                RPCFTLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received : " + con);
                            }
                            else
                                break;
                        }
                        else
                            SocketCommunication.GetInstance.Receive(ref arrPayload1, 1,0,con, true);

                        break;
                    }

                    //! Wait for ack from host machine to send 

                    if (versioncheckfix >= 0)
                    {

                        // Per-chunk or every-25th-chunk ack, same as StartFileTransfer.
                        byte[] arrAck = new byte[1];

                        bool bCheckforAck = false;
                        if (versioncheckfor25chunkacksend >= 0)
                        {
                            if (nChunkCount % 25 == 0)
                            {
                                bCheckforAck = true;
                                RPCFTLog.WriteLogFile("InitiateResumeBackup V2H 25 Ack Received : " + con);
                            }
                        }
                        else
                            bCheckforAck = true;

                        //to wait for sending 1 byte from host so moved after new version check and not before
                        if (bCheckforAck)
                            SocketCommunication.GetInstance.Receive(ref arrAck, 1, 0, con,true);

                        // A host NAK stops the resume the same way as a full transfer: stop state
                        // sent, aborted record flushed at once, true returned.
                        if (arrAck[0] == (byte)Nak.NAK_STOP_TRANSFER)
                        {
                            RPCFTLog.WriteLogFile("Upload Stopped by host");
                            sourceFileStream1.Dispose();
                            byte[] strTransferStateLen = System.BitConverter.GetBytes(NegAckResponse.RPC_FT_CMD_V2H_SENDING_STOPPED);

                            SocketCommunication.GetInstance.Send(strTransferStateLen, 4, con,true);
                            RPCFTLog.WriteLogFile("Stop next chunk of data");

                            objPayload.transferred_size = Browser.SizeConvertor(transferFileSize.ToString());
                            objPayload.transfer_status = RPCConstants.FT_ABORTED;
                            var abortedjson = JsonConvert.SerializeObject(objPayload);
                            if (!App.JsonArray.Contains(abortedjson))
                            {
                                App.JsonArray.Add(abortedjson);
                            }
                            UploadTransferLogsToWeb();
                            return bStatusV2HBackup;
                        }
                    }

                }
                
                // Normal end: the stream is disposed explicitly, since it is not wrapped in a
                // using block.
                sourceFileStream1.Dispose();

                // Closing result: 0 for done, -5 for a stop.
                int transferresult = 0;
                objPayload.transferred_size = Browser.SizeConvertor(transferFileSize.ToString());
                if (App.stopFT)
                {
                    transferresult = -5;
                    objPayload.transfer_status = RPCConstants.FT_ABORTED;
                }
                else
                {
                    objPayload.transfer_status = RPCConstants.FT_SUCCESS;
                }
                byte[] strTransferState = System.BitConverter.GetBytes(transferresult);
                SocketCommunication.GetInstance.Send(strTransferState, 4, con,true);

                try
                {
                    // Same UDP close handshake on a stop as at the end of StartFileTransfer.
                    if (App.stopFT)
                    {
                        if ((con == 0 && App.IsUdpConnection) || (con == 1 && App.IsUdpConnection2))
                        {
                            byte[] arrConByte = new byte[1];
                            arrConByte[0] = ((byte)PDU.PDU_Ready_To_Close_Socket_Con2);
                            SocketCommunication.GetInstance.Send(arrConByte, 1, con, true);

                            //Wait till we get ack
                            byte[] arrayAck = new byte[4];
                            RPCFTLog.WriteLogFile("Waiting for abort ack from host con : " + con);
                            SocketCommunication.GetInstance.Receive(ref arrayAck, 4, 0, con, true);
                            int AckFromHost = BitConverter.ToInt32(arrayAck, 0);
                            RPCFTLog.WriteLogFile("got abort ack from host ack : " + AckFromHost + ", con : " + con);
                        }
                    }

                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Intiate Resume Transfer Abort : " + e.ToString());
                }
                string json = JsonConvert.SerializeObject(objPayload);
                if (!App.JsonArray.Contains(json))
                {
                    App.JsonArray.Add(json);
                }
                UploadTransferLogsWhenFull();

                RPCFTLog.WriteLogFile("InitiateResumeBackupV2H End");
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors set V2HReadFailure and send int32 0; no retry follows.
                App.V2HReadFailure = true;
                RPCFTLog.WriteLogFile("UnauthorizedAccessException - when trying to fetch file");
                byte[] strTransferState = System.BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(strTransferState, 4, con,true);
                return bStatusV2HBackup;


            }
            catch (IOException)
            {
                App.V2HReadFailure = true;
                RPCFTLog.WriteLogFile("System.IO.IOException - when trying to fetch file");
                byte[] strTransferState = System.BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(strTransferState, 4, con,true);
                return bStatusV2HBackup;
            }
            return bStatusV2HBackup;

        }


        /// <summary>
        /// Keeps App.JsonArray bounded. More than 2000 pending records are written to a
        /// random-named file, posted on a new thread and cleared; on a stop, whatever remains is
        /// also written to the fixed name "ft.json", which is neither posted nor cleared, so each
        /// such call overwrites that file.
        /// </summary>
        private void UploadTransferLogsWhenFull()
        {
            try
            {
                // Example: the 2001st record triggers a flush, and the list starts again from
                // empty.
                if (App.JsonArray.Count > 2000)
                {
                    List<string> strList = new List<string>(App.JsonArray);
                    var jsonstr = "[";
                    foreach (var item in strList)
                    {
                        jsonstr = jsonstr + item + ",";
                    }
                    jsonstr = jsonstr.TrimEnd(new Char[] { ',' }) + "]";

                    var ini = new IniFile("Path.INI");
                    string logfullpath = ini.Read("path", "Path");

                    var jsonfilename = RPCConstants.RandomString(4) + "_ft.json";
                    var jsonfilefullpath = logfullpath + jsonfilename;
                    System.IO.File.WriteAllText(jsonfilefullpath, jsonstr);
                    Thread thread1 = new Thread(new ParameterizedThreadStart(StartFTLogAPI));
                    thread1.SetApartmentState(ApartmentState.STA);
                    thread1.Start(jsonfilefullpath);
                    App.JsonArray.Clear();
                }
             
                // This check runs after the size flush, so on a stop right after a flush the fixed
                // file holds "[]".
                if (App.stopFT)
                {

                    List<string> strList = new List<string>(App.JsonArray);
                    var jsonstr = "[";
                    foreach (var item in strList)
                    {
                        jsonstr = jsonstr + item + ",";
                    }
                    jsonstr = jsonstr.TrimEnd(new Char[] { ',' }) + "]";

                    var ini = new IniFile("Path.INI");
                    string logfullpath = ini.Read("path", "Path");

                    // A fixed name, so only the latest stop's records stay in that file.
                    var jsonfilename = "ft.json";
                    var jsonfilefullpath = logfullpath + jsonfilename;
                    System.IO.File.WriteAllText(jsonfilefullpath, jsonstr);

                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UploadTransferLogsWhenFull : " + e.ToString());
            }
        }

        /// <summary>
        /// Flushes every pending record at once, used when the host stops a transfer; an empty list
        /// produces the file content "[]".
        /// </summary>
        private void UploadTransferLogsToWeb()
        {
            try
            {
                // Copying first means records added by the other transfer thread during the join
                // are not in this list; the Clear at the end still removes them.
                List<string> strList = new List<string>(App.JsonArray);
                var jsonstr = "[";
                foreach (var item in strList)
                {
                    jsonstr = jsonstr + item + ",";
                }
                // Records are joined with commas inside brackets. Example: records {"a":1} and
                // {"b":2} give [{"a":1},{"b":2}]; the trailing comma is trimmed first.
                jsonstr = jsonstr.TrimEnd(new Char[] { ',' }) + "]";

                var ini = new IniFile("Path.INI");
                string logfullpath = ini.Read("path", "Path");

                var jsonfilename = RPCConstants.RandomString(4) + "_ft.json";
                var jsonfilefullpath = logfullpath + jsonfilename;
                System.IO.File.WriteAllText(jsonfilefullpath, jsonstr);
                Thread thread1 = new Thread(new ParameterizedThreadStart(StartFTLogAPI));
                thread1.SetApartmentState(ApartmentState.STA);
                thread1.Start(jsonfilefullpath);
                App.JsonArray.Clear();

            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UploadTransferLogsToWeb : " + e.ToString());
            }
        }
        /// <summary>
        /// Posts one JSON log file, whose path comes in as obj, to the file-transfer log API, but
        /// only when the session-id version check passes and the product name differs from the one
        /// excluded value. Runs on its own thread; every failure is only logged.
        /// </summary>
        public void StartFTLogAPI(object obj)
        {
            // When the condition fails, the file is neither posted nor deleted.
            if (Browser.VersionCheckForSessionId() >= 0 && App.strProductname != "Helpdesk")
            {

                var _jsonfilepath = obj.ToString();
                RPCFTLog.WriteLogFile("Json Filename - [" + _jsonfilepath + "]");

                IniFile settingsIni = new IniFile("RPCSettings.ini");
                string ftsessionid = settingsIni.Read("FTSessionID", App.hostMacID);
                string username = settingsIni.Read("Username", "DesktopIconClick");
                string email = settingsIni.Read(username, "AT");
                string viewerATID = settingsIni.Read("ViewerAT", "AT");
                string productVersion = settingsIni.Read("ProductVersion", "General Settings");
                // Parameters go in the query string, each name and value URL-encoded; the session
                // id, token and e-mail come from settings and the token owner from the browser.
                string sPostData = HttpUtility.UrlEncode("session_id") + "=" + HttpUtility.UrlEncode(ftsessionid)
                                                                               + "&" + HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(viewerATID)
                                                                               + "&" + HttpUtility.UrlEncode("token_owner") + "=" + HttpUtility.UrlEncode(BInstance.OwnerTopicID)
                                                                               + "&" + HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(email)
                                                                               + "&" + HttpUtility.UrlEncode("transfer_type") + "=" + HttpUtility.UrlEncode("UPLOAD")
                                                                               + " & " + HttpUtility.UrlEncode("Trasnfer_status ") + "=" + HttpUtility.UrlEncode("SUCCESS");

                RPCFTLog.WriteLogFile("UploadFTLog - sPostData - [session_id=" + ftsessionid + "]");


                try
                {
                    // The request is a POST whose query carries the parameters and whose body is
                    // the JSON file.
                    HttpWebRequest objHttpWebRequestfetch1 = (HttpWebRequest)WebRequest.Create("https://api.example/api/v2/filetransfer/logs?" + sPostData);
                    // Timeout is in milliseconds: 12000 allows 12 seconds for the request and
                    // response.
                    objHttpWebRequestfetch1.Timeout = 12000;
                    objHttpWebRequestfetch1.Method = "POST";

                    // The request's default proxy object gets its credentials replaced by those
                    // from settings, which are empty strings when no proxy type is set.
                    var wrFileTemp1 = objHttpWebRequestfetch1.Proxy;

                    string p_name = string.Empty;
                    string p_pwd = string.Empty;
                    GetProxyCredentials(ref p_name, ref p_pwd);

                    wrFileTemp1.Credentials = new NetworkCredential(p_name, p_pwd);

                    objHttpWebRequestfetch1.Proxy = wrFileTemp1;

                    // The whole file is read as text and sent as a UTF-8 JSON body; ContentLength
                    // is its byte count, not its character count.
                    string requestJSONStr1 = File.ReadAllText(_jsonfilepath);
                    byte[] data = Encoding.UTF8.GetBytes(requestJSONStr1);
                    objHttpWebRequestfetch1.ContentType = "application/json";
                    objHttpWebRequestfetch1.ContentLength = data.Length;
                    objHttpWebRequestfetch1.UserAgent = "CalvaBex Windows:" + productVersion;

                    var newStream1 = objHttpWebRequestfetch1.GetRequestStream();
                    newStream1.Write(data, 0, data.Length);
                    newStream1.Close();

                    // GetResponse throws WebException for error statuses, so those reach the
                    // WebException handler below rather than the status check here.
                    HttpWebResponse objHttpWebResponseData = (HttpWebResponse)objHttpWebRequestfetch1.GetResponse();
                    if (objHttpWebResponseData != null)
                    {
                        if (objHttpWebResponseData.StatusCode != HttpStatusCode.OK)
                        {

                            RPCFTLog.WriteLogFile("NO INTERNET: UploadFTLog - " + objHttpWebResponseData.StatusCode.ToString());

                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("NO INTERNET: UploadFTLog : response null");

                    }


                    try
                    {
                        RPCFTLog.WriteLogFile("Json File path [" + _jsonfilepath + "]");

                        // The file is deleted only after a response was received; when the request
                        // throws, the file stays on disk.
                        File.Delete(_jsonfilepath);
                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("Exception while deleting json file [" + e.ToString() + "]");
                    }



                    StreamReader objReaderStrem = new StreamReader(objHttpWebResponseData.GetResponseStream());

                    string authResult = objReaderStrem.ReadToEnd();

                    RPCFTLog.WriteLogFile("UploadFTLog - authResult - [" + authResult + "]");


                    var jss = new JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    // The response must be a JSON object; otherwise dict is null and the outer
                    // catch logs the resulting exception.
                    var dict = jss.DeserializeObject(authResult) as Dictionary<string, object>;

                    var code = new object();
                    code = string.Empty;
                    string headcode = string.Empty;
                    string finalcode = string.Empty;
                    if (dict.TryGetValue("code", out code))
                    {
                        finalcode = code.ToString();
                    }
                    // A code of "200" in the body leads to the message object, whose total,
                    // failures and successfull counts are read into locals.
                    if (finalcode == "200")
                    {
                        if (dict.TryGetValue("message", out code))
                        {
                            code.ToString();
                            var status = new object();
                            var total = string.Empty;
                            var failures = string.Empty;
                            var successfull = string.Empty;

                            if (((Dictionary<string, object>)code).TryGetValue("total", out status))
                            {
                                total = status.ToString();
                            }
                            if (((Dictionary<string, object>)code).TryGetValue("failures", out status))
                            {
                                failures = status.ToString();
                            }
                            if (((Dictionary<string, object>)code).TryGetValue("successfull", out status))
                            {
                                successfull = status.ToString();
                            }

                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("Start time api given wrong result");
                    }
                }
                catch (WebException webException)
                {
                    // A timeout is logged; its Response is then normally null, so the inner try
                    // below fails and only logs.
                    if (webException.Status == WebExceptionStatus.Timeout)
                        RPCFTLog.WriteLogFile("UploadFTLog - WebRequest timeout[" + webException.ToString() + "]");

                    try
                    {
                        // The error body is read as JSON; its status and the first error
                        // description choose the log line below.
                        using (Stream stream = webException.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string status = string.Empty;
                            string error = string.Empty;

                            try
                            {
                                var json = reader.ReadToEnd();

                                JavaScriptSerializer jss = new JavaScriptSerializer();
                                jss.MaxJsonLength = Int32.MaxValue;
                                var dict = jss.DeserializeObject(json) as Dictionary<string, object>;
                                var code = new object();
                                if (dict.TryGetValue("status", out code))
                                {
                                    status = code.ToString();
                                    // The description comes from the first entry of the errors
                                    // list; an empty list gives null through FirstOrDefault and
                                    // the null-conditional access.
                                    error = jss.Deserialize<Browser.RootObject>(json).errors.FirstOrDefault()?.description;
                                }

                            }
                            catch (Exception e)
                            {
                                RPCFTLog.WriteLogFile(" UploadFTLog - WebException [ " + e);
                            }
                            // An empty status, from an unreadable body, goes to the default case.
                            switch (status)
                            {
                                case "FORBIDDEN":
                                    RPCFTLog.WriteLogFile(" UploadFTLog - FORBIDDEN [ " + error);
                                    break;
                                case "UNAUTHORIZED":
                                    if (error == "Canceled User")
                                    {
                                        RPCFTLog.WriteLogFile(" UploadFTLog - UNAUTHORIZED [ " + error);
                                    }
                                    else if (error == "Invalid username or password")
                                    {
                                        RPCFTLog.WriteLogFile("UploadFTLog - UNAUTHORIZED [ " + error);
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile("UploadFTLog - UNAUTHORIZED " + error);
                                    }
                                    break;
                                case "INTERNAL_SERVER_ERROR":
                                    RPCFTLog.WriteLogFile("UploadFTLog - INTERNAL_SERVER_ERROR [" + error + "]");
                                    break;
                                case "BAD_REQUEST":
                                    RPCFTLog.WriteLogFile("BAD_REQUEST [" + error + "]");
                                    break;
                                default:
                                    RPCFTLog.WriteLogFile("Error occured error type [" + error + "]");
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        RPCFTLog.WriteLogFile("Exception @ UploadFTLog Inner :  Exception [" + e + "]");
                    }
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Exception @ UploadFTLog Outer :  Exception [" + e + "]");
                }
            }
        }

        /// <summary>
        /// Adapter passed to UpdateComment for full-size chunks; it forwards progress status, with
        /// the connection number, to the browser.
        /// </summary>
        private void ProgressBarStatusChangedcallback(string currentpath, long rate, string displaymessage,int con)
        {
           BInstance.OnProgressBarStatusChanged(currentpath, rate, displaymessage,con);
        }

        #endregion

        /// <summary>
        /// Frames a chunk sent as-is: int32 original length, int32 0 meaning not compressed, then
        /// either the raw bytes or an int32 cipher length followed by the ciphertext. Zeroes the
        /// caller's array afterwards.
        /// </summary>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength, int con= 0)
        {


            // The original length comes first so the receiver can size its buffer before it learns
            // the payload format.
            byte[] arrChunkCompressedLen = System.BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(arrChunkCompressedLen, 4, con,true);

            //! Send 0 to convey that chunk is not compressed.
            byte[] arrChunkWCompressState = System.BitConverter.GetBytes(0);
            // This 0 stands where the compressed variant puts its compressed length, which lets
            // the receiver tell the two formats apart.
            SocketCommunication.GetInstance.Send(arrChunkWCompressState, 4, con,true);
            var checkversionbeforeremoveenc = Browser.VersionCheckForRemoveEncryption();

            // Plain bytes are sent for the two HTML5 web-socket connection types, or for host OS
            // type "2" when the remove-encryption version check passes; other connections get the
            // encrypted form.
            if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET || (App.hostOsType == "2" && checkversionbeforeremoveenc >= 0))
            {
                SocketCommunication.GetInstance.Send(fileContents, fileContents.Length, con,true);
            }
            else
            {
                byte[] cipheredData = encryptTool.EncryptData(fileContents);

                byte[] arrChunkLen = System.BitConverter.GetBytes(cipheredData.Length);
                SocketCommunication.GetInstance.Send(arrChunkLen, 4, con,true);
                //! Send data.
                SocketCommunication.GetInstance.Send(cipheredData, cipheredData.Length, con,true);
                Array.Clear(cipheredData, 0, cipheredData.Length);
            }
            // The caller's buffer is cleared here, which is why the transfer loops can read
            // straight into the same array again.
            Array.Clear(fileContents, 0, fileContents.Length);
        }

        /// <summary>
        /// Frames a compressed chunk: int32 original length, int32 compressed length, then either
        /// the compressed bytes or an int32 cipher length and the ciphertext. Example: a 1000-byte
        /// chunk compressing to 400 bytes goes out as 1000, 400 and 400 bytes, or as 1000, 400, the
        /// cipher length and the ciphertext.
        /// </summary>
        public void SendChunkForProcessingWithCompression(byte[] fileContents, long dataLength, int con = 0)
        {
            // The original length lets the receiver check or size the decompressed chunk.
            byte[] arrChunkStrLen = System.BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(arrChunkStrLen, 4, con,true);


            // Compression runs on every chunk; the result is what gets encrypted and sent.
            byte[] compressedChunk = compressTool.compressFileAndWriteToFile(fileContents);
            int compressedChunkLength = compressedChunk.Length;

            var checkversionbeforeremoveenc = Browser.VersionCheckForRemoveEncryption();

            // Same plain-versus-encrypted choice as the uncompressed variant.
            if (App.connType == Constants.HTML5_WEBSOCKET || App.connType == Constants.HTTPS_HTML5_WEBSOCKET || (App.hostOsType == "2" && checkversionbeforeremoveenc >= 0))
            {
                byte[] arrChunkLen = System.BitConverter.GetBytes(compressedChunkLength);
                SocketCommunication.GetInstance.Send(arrChunkLen, 4, con,true);
                //! Send data.
                SocketCommunication.GetInstance.Send(compressedChunk, compressedChunkLength, con,true);
            }
            else
            {
                //! Send chunk length
                byte[] arrChunkLen = System.BitConverter.GetBytes(compressedChunkLength);
                // On the encrypted path the compressed length still goes out before the cipher
                // length, so the receiver gets both sizes.
                SocketCommunication.GetInstance.Send(arrChunkLen, 4, con,true);

                //! Encrypt data
                byte[] cipheredData = encryptTool.EncryptData(compressedChunk);

                //! Send updated length
                int cipheredDataLength = cipheredData.Length;
                byte[] arrcipheredFileLen = System.BitConverter.GetBytes(cipheredDataLength);
                SocketCommunication.GetInstance.Send(arrcipheredFileLen, 4, con,true);
                //! Send data.
                SocketCommunication.GetInstance.Send(cipheredData, cipheredDataLength, con,true);
                Array.Clear(cipheredData, 0, cipheredData.Length);
            }



            // Both the caller's buffer and the compressed copy are zeroed after sending.
            Array.Clear(fileContents, 0, fileContents.Length);
            Array.Clear(compressedChunk, 0, compressedChunk.Length);

        }


        /// <summary>
        /// Asks the host to create a folder and waits for the answer on the given connection. Sends
        /// the ACK_NEW_FOLDER byte, an int32 UTF-8 byte count and the name, then reads an int32
        /// reply; ACK_END means created, anything else is logged as a failure and returns false.
        /// </summary>
        private bool RemoteNewFolderForAsync(string folderName, int con)
        {
            //! Prepare and send ACK
            byte[] arrAck = new byte[1];
            // The single command byte tells the host that a folder name follows.
            arrAck[0] = (byte)Ack.ACK_NEW_FOLDER;

            //! Convert folder name
            byte[] arrName = System.Text.Encoding.UTF8.GetBytes(folderName);
            int strLen = arrName.Length;

            //! Send ack
            SocketCommunication.GetInstance.Send(arrAck, 1, con,true);

            SocketCommunication.GetInstance.Send(System.BitConverter.GetBytes(strLen), 4, con,true);

            SocketCommunication.GetInstance.Send(arrName, strLen, con,true);

            //Receive receipt from host. This is to make it in sync with host
            byte[] buffer = new byte[4];
            // Blocks until the host replies, keeping folder creation in step with the host before
            // the next item is sent.
            SocketCommunication.GetInstance.Receive(ref buffer, 4, 0, con,true);
            //! Receive data
            if (BitConverter.ToInt32(buffer, 0) == (int)Ack.ACK_END)
            {
                // Only ACK_END counts as success; upload_data treats false as a permission problem
                // and aborts the upload.
                return true;
            }
            else
            {
                RPCFTLog.WriteLogFile("Folder creation failed : " + folderName);
            }
            return false;
        }

    }
}
