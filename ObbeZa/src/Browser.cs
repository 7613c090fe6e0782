/*
 * Downloads a list of host files to this machine. StartH2VBackup asks about files that already
 * exist or are flagged for skipping, keeps the accepted ones, and sorts them largest first. It
 * then downloads them one after another on connection 0, or, when the total is large enough,
 * splits alternate entries between the calling thread (connection 0) and a worker thread
 * (connection 1). Download_File sends one request per file and loops to resume after a UDP switch
 * or a recoverable error. Both threads share the App stop flags, checked after every file, along
 * with the socket-free flags, the stopwatch and the remembered dialog answers; UI work always goes
 * through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Printing;
using ObbeZa.Properties;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Windows.Threading;

using System.Linq;
using System.Windows.Input;

namespace ObbeZa
{
    partial class Browser
    {

        /// <summary>
        /// Runs the whole transfer in three steps: filter, transfer, finish. Only after both
        /// transfer halves return does it refresh the listing, send the end command and read the
        /// host's ack, so that final ack covers every file sent on either connection.
        /// </summary>
        private void StartH2VBackup()
        {
            if (H2VBackupList != null)
            {
                H2VBackupList.Reverse();
            }

            bool ignoreAvailableSizeCheck = false;
            string drive = string.Empty;
            try
            {
                // A null list throws here and the catch below logs it. That leaves drive empty and
                // ignoreAvailableSizeCheck false, so every file gets its own disk-space check
                // later.
                if (H2VBackupList.Count > 0)
                {
                    // Takes the drive from the local target path: "/C:/Users/x" becomes
                    // "\C:\Users\x", then "C:\Users\x", and its first segment "C:" is the drive.
                    string[] tempHToVSourcePath = RPCConstants.LeftSourcePath.Replace('/', '\\').TrimStart('\\').Split('\\');
                    drive = tempHToVSourcePath[0];

                    if (GetDriveFreeSpace(drive) > TotalBackupSetSize)
                    {
                        ignoreAvailableSizeCheck = true;
                    }
                }
            }
            catch(Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception getting Initial drive data " + ex.Message);
            }

            // Holds only the accepted paths and their sizes; totalSize is their sum, and the
            // parallel-or-sequential choice below is based on it.
            Dictionary<string, long> temp_FTDict = new Dictionary<string, long>();
            long totalSize = 0;
            // A null H2VBackupList passes the guard above and is treated here as an empty list.
            for (int i = ((H2VBackupList == null ? 0 : H2VBackupList.Count) - 1); i >= 0; i--)
            {
                // The loop runs indices from last to first, so entries are visited in reverse of
                // their current order in H2VBackupList.
                string path = H2VBackupList.ElementAt(i).Key;
                // Starts as accepted; each prompt or remembered answer below may turn it off.
                bool Override = true;
                bool backUp_versioning = false;
                // TryGetValue leaves backUp_versioning false for paths missing from
                // ExistingItemDictionary, so only entries mapped to true trigger the overwrite
                // question.
                ExistingItemDictionary.TryGetValue(path, out backUp_versioning);
                if (backUp_versioning)
                {
                    // Once the user ticks the remember box, the dialog sets isRemAllChkdForOvrride
                    // through its ref argument. Later existing files then reuse
                    // remDlgResultForOvrride without asking again.
                    if (!isRemAllChkdForOvrride)
                    {
                        // Dispatcher.Invoke blocks until the dialog delegate finishes, so Override
                        // and the remembered answer set inside it are already in place when the
                        // loop continues.
                        this.Dispatcher.Invoke(delegate
                        {

                            if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(
                                    null, path + " " + Properties.strings.Message_existsinthisComputerDoyouwanttooverridetheexistingfile, ref isRemAllChkdForOvrride, 3
                                    , "RemotePC"))
                            {
                                remDlgResultForOvrride = false;
                                Override = false;
                                bOverrideCancelled = true;
                                UpdateProgress(Properties.strings.Text_Skipped + " : " + path);
                            }
                            else
                            {
                                remDlgResultForOvrride = true;
                                bOverrideCancelled = false;
                            }
                        });

                    }
                    else
                    {
                        // Remembered answer path: a stored "no" skips this file and reports it,
                        // just as the dialog's no branch does.
                        Override = remDlgResultForOvrride;
                        if (Override == false)
                        {
                            bOverrideCancelled = true;
                            UpdateProgress(Properties.strings.Text_Skipped + " : " + path);
                        }
                        else
                        {
                            bOverrideCancelled = false;
                        }
                    }
                }

                // skipFileListH2V holds two kinds of path. A true entry is dropped without asking;
                // a false entry gets the replace question, or the remembered answer once its
                // remember box is ticked.
                if (skipFileListH2V.Keys.Contains(path))
                {
                    if (skipFileListH2V[path])
                    {
                        // Without a remembered choice, the stored skip answer goes back to false
                        // before this file is dropped.
                        if (!isRemAllChkdForSkip)
                            remDlgResultForskip = false;
                        Override = false;
                        bOverrideCancelled = true;
                        UpdateProgress(Properties.strings.Text_Skipped + " : " + path);
                    }

                    // When the entry is true, the file is skipped above and neither branch below
                    // runs, so a remembered answer is kept for later paths.
                    if (!isRemAllChkdForSkip && !skipFileListH2V[path])
                    {
                        this.Dispatcher.Invoke(delegate
                        {
                            if (!CommonUtilityFunctions.ShowMsgBoxWithRemAll(
                                    null, path + " " + Properties.strings.Message_existsinthisComputerDoyouwanttoreplacetheexistingfile, ref isRemAllChkdForSkip, 3
                                    , "RemotePC"))
                            {
                                remDlgResultForskip = false;
                                Override = false;
                                bOverrideCancelled = true;
                                UpdateProgress(Properties.strings.Text_Skipped + " : " + path);
                            }
                            else
                            {
                                remDlgResultForskip = true;
                                bOverrideCancelled = false;
                            }
                        });
                    }
                    else if (!skipFileListH2V[path])
                    {
                        // Remembered replace answer: it becomes this file's decision directly.
                        Override = remDlgResultForskip;
                        if (Override == false)
                        {
                            bOverrideCancelled = true;
                            UpdateProgress(Properties.strings.Text_Skipped + " : " + path);
                        }
                        else
                        {
                            bOverrideCancelled = false;
                        }
                    }
                }

                // Only accepted files add their size to the total and go into the transfer set.
                if (Override == true)
                {
                    totalSize += H2VBackupList.ElementAt(i).Value;
                    temp_FTDict.Add(path, H2VBackupList.ElementAt(i).Value);
                }
                
                // A stop, abort or H2V stop request ends filtering at once; entries not reached
                // yet are left out of the set and out of the total.
                if (App.stopFT || App.abortFT || App.H2VStop)
                {
                    if (App.TestingLogEnable)
                        RPCFTLog.WriteLogFile("For Loop Break...");
                    break;
                }
            }
            // From here on, TotalBackupSetSize is the size of what will actually be requested, not
            // of the original list.
            TotalBackupSetSize = totalSize;
            RPCFTLog.WriteLogFile("Total size to be download : " + totalSize);

            try
            {
                // Sorting largest first makes the alternating split fair. With sizes 50, 40, 30
                // and 20, connection 0 gets 50 and 30 while connection 1 gets 40 and 20.
                temp_FTDict = temp_FTDict.OrderByDescending(c => c.Value).ToDictionary(x => x.Key, x => x.Value);
                //If the total size is greater than 10 MB opening one more connection if remaining files are more than one.
                if (totalSize > 10485760 && temp_FTDict.Count() > 1 && (VersionCheckForDualEngine() >= 0))
                {
                    RPCFTLog.WriteLogFile("Parallel transfer  H to V contype : " + App.connType.ToString());
                    // On the WebSocket connection types, a second connection is requested only
                    // when connection 2 is neither on UDP nor already connected. The request is a
                    // one-byte command sent on connection 0, after which the second TCP connection
                    // is started, all before the worker thread begins.
                    if ((App.connType == Constants.HTML5_WEBSOCKET) || (App.connType == Constants.HTTPS_HTML5_WEBSOCKET))
                    {
                        if (!App.IsUdpConnection2 && (webSock2 == null || (webSock2 != null && !webSock2.isConnected_Con2)))
                        {
                            //Send Negotiation commands
                            byte[] byteSendNego = new byte[1];
                            byteSendNego[0] = NegAckResponse.RPC_FT_CMD_Parallel_Connection;
                            SocketCommunication.GetInstance.Send(byteSendNego, 1, 0, false);
                            StartParallel_SecTCPConnection();
                        }
                    }
                    
                    // While this flag is set, the ObjectDisposedException handler in Download_File
                    // also checks connection 2. The worker clears it when it ends.
                    Flag_NeedWebSock2 = true;
                    stopwatch.Reset();
                    stopwatch.Start();

                    // The worker downloads the odd indices on connection 1, while this thread
                    // takes the even ones. Both read temp_FTDict, which is not changed after this
                    // point.
                    Thread FT_Thread = new Thread(() => StartThreadforFT_HToV(temp_FTDict, drive, ignoreAvailableSizeCheck));
                    FT_Thread.SetApartmentState(ApartmentState.STA);
                    FT_Thread.Start();

                    // Sets connection 1's socket flags. With UDP enabled, the UDP socket is marked
                    // busy and the WebSocket free; otherwise the WebSocket is marked busy.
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
                    // Indices 0, 2, 4 and so on; with five files this thread takes entries 0, 2
                    // and 4.
                    for (int i = 0; i < temp_FTDict.Count; i = i + 2)
                    {
                        Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck);

                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable)
                                RPCFTLog.WriteLogFile("For Loop Break...");
                            break;
                        }
                    }
                    RPCFTLog.WriteLogFile("Parallel transfer half part finished");
                    // Puts connection 1's flags back to the WebSocket-in-use state once this half
                    // is done, whether it finished or stopped.
                    App.IsUdpSocket1Free = true;
                    App.IsWebSocket1Free = false;
                    try
                    {
                        // Waits for the second half before going on, so the refresh and end
                        // command below never run while connection 1 is still transferring. A
                        // failed join is only logged.
                        if (FT_Thread.ThreadState != System.Threading.ThreadState.Unstarted && FT_Thread.IsAlive)
                            FT_Thread.Join();
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("exception while joining threads");
                    }

                    RPCFTLog.WriteLogFile("after join");

                }
                else
                {
                    // Sequential path: every accepted file goes in size order over connection 0.
                    RPCFTLog.WriteLogFile("Normal transfer block");
                    stopwatch.Reset();
                    stopwatch.Start();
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
                    for (int i = 0; i < temp_FTDict.Count; i++)
                    {
                        Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck);

                        if (App.stopFT || App.abortFT || App.H2VStop)
                        {
                            if (App.TestingLogEnable)
                                RPCFTLog.WriteLogFile("For Loop Break...");
                            break;
                        }
                    }
                    App.IsUdpSocket1Free = true;
                    App.IsWebSocket1Free = false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while H to V download : " + ex.Message);
            }
            // Clears both remember choices so that the next transfer asks again.
            isRemAllChkdForOvrride = false;
            isRemAllChkdForSkip = false;
            // Refreshes the local folder view on the UI thread, with a wait cursor shown during
            // the refresh.
            this.Dispatcher.Invoke(delegate
            {
                Mouse.OverrideCursor = Cursors.Wait;
                RefreshFolderListing(RPCConstants.LeftSourcePath);
                Mouse.OverrideCursor = Cursors.Arrow;
            });

            // The end-of-transfer command, byte 52 on connection 0, is sent only when no stop flag
            // is set; otherwise the transfer is reported as aborted.
            if (!App.stopFT && !App.abortFT && !App.H2VStop)
            {
                byte[] byteSend = new byte[1];
                byteSend[0] = 52;
                SocketCommunication.GetInstance.Send(byteSend, 1, 0, true);
                
                // The host version string has its dots removed and is read as an integer. Only
                // hosts above 731, or with the listed OS type values, are waited on for a 4-byte
                // ack.
                if ((Convert.ToInt32(App.hostVersion.Replace(".", "").Trim()) > 731) || RPC_FT_H_OSTYPE == 7 || App.hostOsType == "6" || App.hostOsType == "4")
                {
                    byte[] receivedData = new byte[4];                   
                    RPCFTLog.WriteLogFile("Waiting for ack from host");
                    SocketCommunication.GetInstance.Receive(ref receivedData, 4, -1, 0, true);
                    // The ack is decoded in this machine's byte order. Zero is treated as
                    // host-side success, and any other value as a host-side failure.
                    int val = BitConverter.ToInt32(receivedData, 0);
                    RPCFTLog.WriteLogFile("got ack from host : " + val);
                    if (val == 0)
                    {
                        // H2VPartialTransferFailure is set by Download_File when a file is dropped
                        // for low disk space. In that case the progress panel stays open and a
                        // partial failure is reported.
                        if (!App.H2VPartialTransferFailure)
                        {
                            // DataBind priority queues the close of the progress panel and the
                            // re-enable of the grid on the UI thread.
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)delegate
                            {
                                FTP_Close();
                                FTGrid.IsEnabled = true;
                                FTGrid.Opacity = 1;
                            });
                            // bOverrideCancelled holds the last value written during filtering.
                            // That last write decides between the "skipped" message and the plain
                            // success message.
                            if (bOverrideCancelled)
                                UpdateProgress(Properties.strings.Text_SkippedFiletransfer);
                            else
                                UpdateProgress(Properties.strings.Text_Filetransfersuccessfullycompleted);
                            RPCFTLog.WriteLogFile("File transfer successfully completed");
                        }
                        else
                        {
                            UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully);
                            RPCFTLog.WriteLogFile(" Viewer issue: One or more file(s) didn't transfer successfully");
                        }
                    }
                    else
                    {
                        // A non-zero ack reports failure and, unlike the viewer-side failure path,
                        // also closes the progress panel.
                        UpdateProgress(Properties.strings.Text_Oneormorefilesdidnottransfersucessfully);
                        RPCFTLog.WriteLogFile("Host Issue: One or more file(s) didn't transfer successfully");
                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)delegate
                        {
                            FTP_Close();
                            FTGrid.IsEnabled = true;
                            FTGrid.Opacity = 1;
                        });
                    }
                }
            }
            else
            {
                UpdateProgress(Properties.strings.Text_Filetransferaborted);
            }

            // The stopwatch may already have stopped in Download_File after an error or low disk
            // space, hence the check.
            if (stopwatch.IsRunning)
            {
                stopwatch.Stop();
            }
        }

        /// <summary>
        /// Dims the file grid to 0.3 opacity while the progress panel is showing. Download_File
        /// calls it before each resume request to bring back the busy look.
        /// </summary>
        public void CheckFTProgressBar()
        {
            this.Dispatcher.Invoke(delegate
            {
                if (FTProgress.Visibility == Visibility.Visible && FTGrid.Opacity != 0.3)
                {
                    FTGrid.Opacity = 0.3;
                }
            });
        }

        /// <summary>
        /// Shows the progress overlay: the grid is dimmed, the progress panel is shown, and the
        /// confirmation area is swapped for the cancel area. For one product name the logo image is
        /// replaced, and a load failure is only logged.
        /// </summary>
        public void FTP_Show()
        {
            this.Dispatcher.Invoke(delegate
            {
                FTGrid.Opacity = 0.3;
                FTProgress.Visibility = Visibility.Visible;

                if (App.strProductname == "Helpdesk")
                {
                    try
                    {
                        ConfirmationLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Images/Helpdesk/Helpdesk-logo.png", System.UriKind.Relative));
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile(ex.ToString());
                    }
                }

                ConfirmationGrid.Visibility = Visibility.Collapsed;
                CancelGrid.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// The worker side of the parallel transfer. It downloads the odd indices of the sorted set
        /// on connection 1 and then releases that connection's state.
        /// </summary>
        private void StartThreadforFT_HToV(Dictionary<string, long> temp_FTDict, string drive, bool ignoreAvailableSizeCheck)
        {
            RPCFTLog.WriteLogFile("Entered in H to V parallel transfer files");
            // Mirrors the connection 1 setup: with UDP enabled for connection 2, the UDP socket is
            // marked busy and the WebSocket free.
            if (App.IsEnableUdpConnection2)
            {
                App.IsUdpConnection2 = true;
                App.IsUdpSocket2Free = false;
                App.IsWebSocket2Free = true;
            }
            else
            {            
                App.IsUdpSocket2Free = true;
                App.IsWebSocket2Free = false;
            }
            try
            {
                // With five files this covers indices 1 and 3. An exception in any download ends
                // this half and is logged, not passed to StartH2VBackup.
                for (int i = 1; i < temp_FTDict.Count; i = i + 2)
                {
                    Download_File(temp_FTDict.ElementAt(i).Key, drive, ignoreAvailableSizeCheck, 1);

                    if (App.stopFT || App.abortFT || App.H2VStop)
                    {
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile("For Loop Break...");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile(" Exception in 2nd thread" +ex.ToString());
            }

            // When connection 2 ended on UDP, a close PDU goes out on connection 1, and the thread
            // blocks until the host's 4-byte ack arrives before releasing the flags.
            if(App.IsUdpConnection2)
            {
                byte[] byteSend = new byte[1];
                byteSend[0] = (byte)PDU.PDU_Ready_To_Close_Socket_Con2;
                SocketCommunication.GetInstance.Send(byteSend, 1, 1, true);
                byte[] receivedData = new byte[4];                
                RPCFTLog.WriteLogFile("Waiting for ack 2 from host");
                SocketCommunication.GetInstance.Receive(ref receivedData, 4, -1, 1, true);
                int val = BitConverter.ToInt32(receivedData, 0);                
                RPCFTLog.WriteLogFile("got ack 2 from host : " + val);
            }

            // Once cleared, these flags stop Download_File's error handler from checking
            // connection 2 and mark both sockets of connection 2 as free.
            Flag_NeedWebSock2 = false;
            App.IsWebSocket2Free = true;
            App.IsUdpSocket2Free = true;

            RPCFTLog.WriteLogFile("parallel thread H to V ended");
        }

        /// <summary>
        /// Downloads one file over connection con (0 or 1). Each pass waits for
        /// startresumefunctionality, sends a start or resume request, and hands the reply to
        /// ReceiveCommandFromHost. The do-while repeats only while resumeResponseStatus is true,
        /// which happens after a UDP switch or a recoverable error.
        /// </summary>
        private void Download_File(string strPath, string drive, bool ignoreAvailableSizeCheck, int con = 0)
        {
            // False means the next request is a fresh start (byte 42); true means a resume (byte
            // 43).
            bool resumeResponseStatus = false;
            // Counts retries for ExecuteWithDelay. While it is zero, the first network-break
            // message is sent to the pipe.
            int localRetryCount = 0;
            if (con == 0)
            {
                // A pending UDP switch request for this connection is consumed once, before the
                // first request. The flag is cleared and the connection is marked as UDP.
                if(App.H2VSwitchToUdp)
                {
                    App.H2VSwitchToUdp = false;
                    App.IsEnableUdpConnection = true;
                    App.IsUdpConnection = true;
                    App.IsUdpSocket1Free = false;
                    App.IsWebSocket1Free = true;
                    RPCFTLog.WriteLogFile("Switch to UDP download file 1 : " +con);
                }
            }
            else if(con == 1)
            {
                if (App.H2VSwitchToUdp2)
                {
                    App.H2VSwitchToUdp2 = false;
                    App.IsEnableUdpConnection2 = true;
                    App.IsUdpConnection2 = true;
                    App.IsUdpSocket2Free = false;
                    App.IsWebSocket2Free = true;
                    RPCFTLog.WriteLogFile("Switch to UDP 2 download file 1 : " + con);
                }
            }
            do
            {
                int waitcount = 0;
                // Polls every 100 ms, logging on the first poll and every 50th (about every 5 s).
                // Once it passes 1000 polls (about 100 s), the transfer is treated as stuck.
                while (!startresumefunctionality)
                {
                    waitcount++;
                    if (waitcount == 1)
                    {
                        RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg Start - Download_File");
                    }
                    else if (waitcount % 50 == 0)
                    {
                        RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg - Download_File");
                    }

                    if (waitcount > 1000)
                    {
                        RPCFTLog.WriteLogFile("Waiting For CoreViewer Msg End - Download_File");
                        // CloseFTforStuckState normally ends the process. If it throws, abortFT is
                        // set so every transfer loop stops, and the error is shown before closing.
                        try
                        {
                            RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ Download_File Popup");
                            CloseFTforStuckState();
                            RPCFTLog.WriteLogFile("File transfer aborted due to network disconnection @ Download_File");
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("E @ Download_File Websocket Close 1 : " + ex.ToString());
                            App.abortFT = true;
                            try
                            {
                                UpdateProgress(Properties.strings.Error_UnabletotransferfileTryagain);
                                OnClose();
                            }
                            catch(Exception)
                            {
                                RPCFTLog.WriteLogFile("E @ Download_File Websocket Close 2 : " + ex.ToString());
                            }
                        }

                        return;
                    }

                    System.Threading.Thread.Sleep(100);
                }

                try
                {
                    // An H2V stop request leaves the do-while without sending anything for this
                    // file.
                    if (!App.H2VStop)
                    {
                        if (!resumeResponseStatus)
                        {
                            // The per-file check runs only when the up-front check did not already
                            // show enough room. Paths missing from FileSizeArray are not checked.
                            if (!ignoreAvailableSizeCheck)
                            {
                                RPCFTLog.WriteLogFile("DRIVE " + drive);
                                try
                                {
                                    long size = 0;
                                    if (FileSizeArray.TryGetValue(strPath, out size))
                                        if (GetDriveFreeSpace(drive) < size)
                                        {
                                            try
                                            {
                                                this.Dispatcher.Invoke(delegate
                                                {
                                                    CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Message_LowdiskspaceindestinationmachineFreeupspaceandtryagain, 1, "RemotePC");

                                                    Mouse.OverrideCursor = Cursors.Wait;
                                                    RefreshFolderListing(RPCConstants.LeftSourcePath);
                                                    Mouse.OverrideCursor = Cursors.Arrow;
                                                });
                                                UpdateProgress(Properties.strings.Text_FiletransferabortedduetoLowdiskspaceindestination);

                                                if (stopwatch.IsRunning)
                                                {
                                                    stopwatch.Stop();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                RPCFTLog.WriteLogFile("Exception getting drive data " + ex.Message);
                                            }
                                            App.H2VPartialTransferFailure = true;
                                            // Leaves the do-while, so this file is never
                                            // requested. The partial-failure flag set just above
                                            // changes the final result message.
                                            break;
                                        }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("Exception getting drive data " + ex.Message);
                                }
                            }
                            RPCFTLog.WriteLogFile("Starting Download for " + strPath +" in con : " + con);
                            // Request framing is one command byte, a 4-byte length in this
                            // machine's byte order, then the UTF-8 path. "C:\a.txt" is sent as 8
                            // path bytes after the length bytes 8, 0, 0, 0 on a little-endian
                            // machine.
                            byte[] byteSend = new byte[1];
                            byteSend[0] = 42;
                            SocketCommunication.GetInstance.Send(byteSend, 1, con, true);
                            byte[] bytedata = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int dataLength = bytedata.Length;
                            byte[] encodePath = BitConverter.GetBytes(dataLength);

                            SocketCommunication.GetInstance.Send(encodePath, 4, con, true);
                            SocketCommunication.GetInstance.Send(bytedata, dataLength, con, true);
                        }
                        else
                        {
                            // Records the resumed path in the field for this connection, then
                            // sends the same framing with command byte 43.
                            if (con == 0)
                            {
                                strH2VResumeFilePath = strPath;
                            }
                            else
                            {
                                strH2VResumeFilePath_Con2 = strPath;
                            }
                            
                            RPCFTLog.WriteLogFile("Resuming Download for " + strPath + " in con : " + con);
                            this.CheckFTProgressBar();

                            byte[] byteSend = new byte[1];
                            byteSend[0] = 43;
                            SocketCommunication.GetInstance.Send(byteSend, 1, con, true);
                            byte[] bytedata = System.Text.Encoding.UTF8.GetBytes(strPath);
                            int dataLength = bytedata.Length;
                            byte[] encodePath = BitConverter.GetBytes(dataLength);

                            SocketCommunication.GetInstance.Send(encodePath, 4, con, true);
                            SocketCommunication.GetInstance.Send(bytedata, dataLength, con, true);

                        }

                        // A true result means the file is finished, and the loop ends because
                        // resumeResponseStatus goes false. A false result switches this connection
                        // to UDP and loops again as a resume request.
                        if (ReceiveCommandFromHost(ref stopwatch, strPath, con))
                        {
                            if (App.stopFT || App.abortFT || App.H2VStop)
                            {
                                if (App.TestingLogEnable)
                                    RPCFTLog.WriteLogFile("While loop break...");
                                break;
                            }
                            resumeResponseStatus = false;
                        }
                        else
                        {
                            // Marks this connection as UDP, with the UDP socket busy and the
                            // WebSocket free, before the close handshake below.
                            resumeResponseStatus = true;

                            if (con == 0)
                            {
                                App.IsEnableUdpConnection = true;
                                App.IsUdpConnection = true;
                                App.IsUdpSocket1Free = false;
                                App.IsWebSocket1Free = true;
                                RPCFTLog.WriteLogFile("Switch to UDP download file 2 : " + con);
                            }
                            else if (con == 1)
                            {
                                App.IsEnableUdpConnection2 = true;
                                App.IsUdpConnection2 = true;
                                App.IsUdpSocket2Free = false;
                                App.IsWebSocket2Free = true;
                                RPCFTLog.WriteLogFile("Switch to UDP 2 download file 2 : " + con);
                            }
                            // Sends the close PDU on this connection and blocks for a 4-byte ack
                            // before the loop sends the resume request.
                            byte[] byteSend = new byte[1];
                            byteSend[0] = (byte)PDU.PDU_Ready_To_Close_Socket_Con2;
                            SocketCommunication.GetInstance.Send(byteSend, 1, con, false);
                            byte[] receivedData = new byte[4];                           
                            RPCFTLog.WriteLogFile("Waiting for ack from host (H2V) switch to udp : " + con);
                            SocketCommunication.GetInstance.Receive(ref receivedData, 4, -1, con, false);
                            RPCFTLog.WriteLogFile("Received for ack from host (H2V) switch to udp : " + con);
                        }
                    }
                    else
                    {
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile("H2V Stop Break...");
                        break;
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Clearing this flag makes the next pass wait for it again. The continue in a
                    // do-while jumps to the condition, which is false, so the file is given up
                    // after the error is shown.
                    startresumefunctionality = false;
                    UpdateButtonVisibility();
                    UpdateProgress(ex.Message);
                    RPCFTLog.WriteLogFile("UnauthorizedAccessException in StartH2VBackup ------" + ex.Message);
                    resumeResponseStatus = false;
                    continue;
                }
                catch (SocketException ex)
                {
                    // The socket error path. Connection 1 simply retries as a resume. Connection 0
                    // marks the connection lost, may start suite reconnection, and leaves the
                    // retry decision to ExecuteWithDelay.
                    startresumefunctionality = false;
                    RPCFTLog.WriteLogFile("Connection Error 1 " + ex.ToString());
                    if (stopwatch.IsRunning)
                    {
                        stopwatch.Stop();
                    }
                    // The network-break pipe message goes out only outside suite mode, and only on
                    // the first failure of this file.
                    if (!App.suiteLaunch && localRetryCount == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                    }
                    // For connection 1, continue with resumeResponseStatus true repeats the loop.
                    // The retry then waits for startresumefunctionality, which was just cleared,
                    // with the same 100 s limit.
                    if (con != 0)
                    {
                        resumeResponseStatus = true;
                        continue;
                    }
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    bool IsSocketConencted = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + IsSocketConencted);
                    // In suite mode, when no reconnection is in progress and the main socket is
                    // down, connection 2 is closed and a reconnection thread is started. A new
                    // thread is only made when none exists or the previous one has finished.
                    if (App.suiteLaunch && !App.SuiteReconnect && !IsSocketConencted)
                    {
                        if (webSock2 != null)
                        {
                            webSock2.CloseConnection();
                        }

                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
                            SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
                            SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                    // ExecuteWithDelay receives both the resume flag and the retry count by ref. A
                    // true result ends the loop for this file.
                    if (ExecuteWithDelay(ref resumeResponseStatus, ref localRetryCount))
                    {

                        break;
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    RPCFTLog.WriteLogFile("Connection Error 2 " + ex.ToString());
                    if (stopwatch.IsRunning)
                    {
                        stopwatch.Stop();
                    }
                    if (!App.suiteLaunch && localRetryCount == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                    }
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    bool IsSocketConencted = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + IsSocketConencted);

                    if (App.suiteLaunch && !App.SuiteReconnect)
                    {
                       
                            // Besides the main socket, a lost connection 2 also triggers
                            // reconnection, but only while Flag_NeedWebSock2 shows a parallel
                            // transfer is running.
                            if (!IsSocketConencted || (Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2()))
                            {
                            if (webSock2 != null)
                            {
                                webSock2.CloseConnection();
                            }
                            if (SuiteReconnectionThread == null)
                            {
                                RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else if (!SuiteReconnectionThread.IsAlive)
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
                                SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                                if (SuiteReconnectionThread != null)
                                    SuiteReconnectionThread.Start();
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Suite reconnection - Active");
                            }
                        }
                    }
                    if (ExecuteWithDelay(ref resumeResponseStatus, ref localRetryCount))
                    {
                        break;
                    }
                }
                catch (IOException IOEx)
                {
                    RPCFTLog.WriteLogFile(IOEx.Message.ToString());
                    resumeResponseStatus = false;
                    continue;
                }
                catch (Exception ex)
                {
                    startresumefunctionality = false;
                    RPCFTLog.WriteLogFile("Connection Error 3 " + ex.ToString());
                    if (stopwatch.IsRunning)
                    {
                        stopwatch.Stop();
                    }
                    if (!App.suiteLaunch && localRetryCount == 0)
                    {
                        ClientPipe.WriteMessage("105|network break down");
                        RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
                    }
                    if (con != 0)
                    {
                        resumeResponseStatus = true;
                        continue;
                    }
                    Connectionestablished = false;
                    UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);
                    bool IsSocketConencted = SocketCommunication.GetInstance.CheckIfConnected();
                    RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + IsSocketConencted);
                    if (App.suiteLaunch && !App.SuiteReconnect && !IsSocketConencted)
                    {
                        if (webSock2 != null)
                        {
                            webSock2.CloseConnection();
                        }

                        if (SuiteReconnectionThread == null)
                        {
                            RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
                            SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else if (!SuiteReconnectionThread.IsAlive)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
                            SuiteReconnectionThread = new System.Threading.Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                                SuiteReconnectionThread.Start();
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                    if (ExecuteWithDelay(ref resumeResponseStatus, ref localRetryCount))
                    {
                        break;
                    }
                }
            } while (resumeResponseStatus == true);
        }

        /// <summary>
        /// On the UI thread, shows the connection-failed message, using style 1 for the de-DE
        /// culture and 0 otherwise. It then requests application shutdown and kills the current
        /// process, so in the normal case callers do not run past this call. Errors inside the
        /// delegate are only logged.
        /// </summary>
        public void CloseFTforStuckState()
        {
            this.Dispatcher.Invoke(delegate
            {
                try
                {
                    if (System.Globalization.CultureInfo.CurrentCulture.Name == "de-DE")
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Connectionfailedtryagain, 1, "RemotePC");
                    }
                    else
                    {
                        CommonUtilityFunctions.ShowMsgBox(this, Properties.strings.Text_Connectionfailedtryagain, 0, "RemotePC");
                    }

                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }
                catch(Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ CloseFTforStuckState : " + ex.ToString());
                }
            });
        }
    }
}
