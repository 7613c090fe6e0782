#pragma warning disable 1591, 1573, 1572, 1570
using System;
using System.IO.Pipes;
using System.IO;
using System.Threading;

namespace GalviRio
{
    /// <summary>
    /// Client end of the local named pipe to the performance viewer. Commands go out as single
    /// newline-terminated lines, and incoming lines are passed to MessageNotify on a background
    /// thread.
    /// </summary>
    public class RPCPerformancePipe
    {
        CancellationTokenSource PipeToken = new CancellationTokenSource();
        /// <summary>
        /// Set by ClosePipe to stop the read loop; it is polled between reads, so a blocked
        /// ReadLine is not interrupted by it.
        /// </summary>
        private bool IsPipeThreadExit = false;
        private NamedPipeClientStream Client;
        /// <summary>
        /// Invoked on the pipe thread, not the UI thread, once for each non-blank line received. It
        /// must be set before the connection succeeds.
        /// </summary>
        public Action<String> MessageNotify { get; set; }

        /// <summary>
        /// Returns immediately; connecting (up to 30 s) and reading run on a new foreground thread,
        /// which can keep the process alive until the pipe ends.
        /// </summary>
        public void Start()
        {
            Log.WriteLogFile("Performance Viewer : StartPipeConnectionWithPerfViewer @ Start");
            this.IsPipeThreadExit = false;
            var thread = new Thread(() =>
            {
                this.ConnectToPipe("RPC_DEEP_INTEGRATION_PIPE");
            });
            thread.Start();
        }

        /// <summary>
        /// Marks the reader to exit, closes the stream and drops the client reference.
        /// </summary>
        public void ClosePipe()
        {
            try
            {
                this.IsPipeThreadExit = true;
                if (this.Client != null)
                {
                    this.PipeToken.Cancel();
                    this.Client.Dispose();
                    this.Client = null;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ closePipe at RPCPerformancePipe [" + e.Message + "]");
            }
        }

        /// <summary>
        /// Frames a command as "type|...". For example, ConnectToHost with numeric value 1, handle
        /// "1234" and id "abc" is sent as "1|1234|abc". Commands not listed go out as machineId
        /// unchanged.
        /// </summary>
        public void SendPipeMessageToPerformanceViewer(string machineId, RemotePCPerformanceCommand protocol, string parentHandle)
        {
            try
            {
                int type = (int)protocol;

                switch(protocol)
                {
                    case RemotePCPerformanceCommand.ConnectToHost:
                    case RemotePCPerformanceCommand.ConnectToFTU:
                    case RemotePCPerformanceCommand.Restart:
                    case RemotePCPerformanceCommand.RestartSafeMode:
                        machineId = type + "|" + parentHandle + "|" + machineId;
                        break;

                    case RemotePCPerformanceCommand.CancelConnection:
                    case RemotePCPerformanceCommand.CancelFTConnection:
                        machineId = type + "|" + machineId;
                        break;

                    case RemotePCPerformanceCommand.SendErrorReport:
                        // The machine id is ignored for this command; the payload is fixed.
                        machineId = type + "|false";
                        break;
                }

                if (this.Client != null)
                {
                    // A new writer is made each call and not disposed, because disposing it would
                    // close the shared pipe stream.
                    StreamWriter writer = new StreamWriter(this.Client);
                    writer.WriteLine(machineId);
                    // Flush is needed for the line to reach the viewer right away, since the
                    // writer is never closed.
                    writer.Flush();
                    Log.WriteLogFile("Performance Viewer : SendPipeMessageToPerformanceViewer protocol sent : " + machineId);
                }
                else
                {
                    Log.WriteLogFile("Performance Viewer : SendPipeMessageToPerformanceViewer protocol failed : " + machineId);
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Viewer : E @ SwitchToClassicConnection : " + e.ToString());
            }
        }

        /// <summary>
        /// Tells the viewer to exit and then drops the pipe reference; ClosePipe runs even if the
        /// write throws.
        /// </summary>
        public void ExitApplication()
        {
            try
            {
                if (this.Client != null)
                {
                    int type = (int)RemotePCPerformanceCommand.ExitApplication;
                    StreamWriter writer = new StreamWriter(this.Client);
                    writer.WriteLine(type.ToString());
                    writer.Flush();
                }
                this.ClosePipe();
            }
            catch (Exception e)
            {
                this.ClosePipe();
                Log.WriteLogFile("Performance Viewer : Exception @ ExitApplication at RPCPerformancePipe [" + e.Message + "]");
            }
        }

        /// <summary>
        /// Returns false when there is no client yet or after ClosePipe has cleared it.
        /// </summary>
        public bool IsPerfPipeConnected()
        {
            try
            {
                if (this.Client != null)
                {
                    return this.Client.IsConnected;
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ IsPerfPipeConnected [" + e.Message + "]");
            }
            return false;
        }

        /// <summary>
        /// Runs on the background thread. It blocks up to 30 s waiting for the viewer's pipe
        /// server, and on success it stays in the read loop until the pipe ends.
        /// </summary>
        private void ConnectToPipe(string pipeName)
        {
            try
            {
                Log.WriteLogFile("Performance Viewer : Start Connecting pipe");
                try
                {
                    this.Client = new NamedPipeClientStream(".", pipeName,
                                  PipeDirection.InOut, PipeOptions.Asynchronous);
                    // A timeout here closes the client and returns without retrying; Start must be
                    // called again to reconnect.
                    this.Client.Connect(30000);
                    Log.WriteLogFile("Performance Viewer : After pipe connect");
                }
                catch (TimeoutException e)
                {
                    Log.WriteLogFile("Performance Viewer : TimeoutException @ ConnectToPipe [" + e + "]");
                    try
                    {
                        if (this.Client != null)
                        {
                            this.Client.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Performance Viewer :  @ Client Close [" + ex.ToString() + "]");
                    }
                    return;
                }

                if (this.Client != null)
                {
                    if (this.Client.IsConnected)
                    {
                        // Tells the main UI that the viewer channel is up before reading starts.
                        RemotePCMainUI.GetInstance.IsPerformancePipeConnectionSuccess = true;

                        Log.WriteLogFile("Performance Viewer : Codec Pipe Connection Success");
                        this.ReadPipeData();
                    }
                    else
                    {
                        try
                        {
                            if (this.Client != null)
                            {
                                this.Client.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLogFile("Performance Viewer : Exception @ Client Close at RPCPerformancePipe [" + e.ToString() + "]");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ ConnectToPipe 1 at RPCPerformancePipe [" + e.Message + "]");
            }
        }

        /// <summary>
        /// Reads lines until exit is requested or the pipe disconnects. The outer loop runs only
        /// once because of the unconditional break.
        /// </summary>
        private void ReadPipeData()
        {
            try
            {
                while (true)
                {
                    StreamReader reader = new StreamReader(this.Client);
                    while (this.IsPipeThreadExit == false && this.Client.IsConnected)
                    {
                        if (reader != null)
                        {
                            // ReadLine blocks until a line arrives. A null result at end of stream
                            // counts as blank, so the loop sleeps 10 ms and checks the connection
                            // again.
                            String msg = reader.ReadLine();
                            if (!string.IsNullOrWhiteSpace(msg))
                            {
                                this.MessageNotify(msg);
                            }
                            else
                            {
                                Thread.Sleep(10);
                                continue;
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                            reader.Dispose();
                            break;
                        }
                    }
                    break;
                }

                // Only logs the lost connection; it does not reconnect.
                if (this.IsPipeThreadExit == false && this.Client.IsConnected == false)
                {
                    Log.WriteLogFile("Performance Viewer : Thread no exited but connection closed so retry @ readPipe at RPCPerformancePipe");
                }
            }
            catch (Exception e)
            {
                Log.WriteLogFile("Performance Viewer : Exception @ readPipe at RPCPerformancePipe [" + e.Message + "]");
            }
        }
    }
}
