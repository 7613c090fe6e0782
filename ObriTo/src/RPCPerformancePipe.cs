/*
 * Connects as a client to the local named pipe "RPC_DEEP_INTEGRATION_PIPE" on a separate thread
 * and passes each non-blank line it receives to MessageNotify. It also writes pipe-delimited
 * command lines back over the same stream. Start must have run and the connection must have
 * succeeded before any send method is used, since each sender wraps Client in a new StreamWriter
 * and only logs a failure. IsPipeThreadExit is shared between closePipe, which also disposes
 * Client and sets it to null, and the read loop on the pipe thread.
 */
using System;
using System.Windows;
using System.IO.Pipes;
using System.Threading;
using System.IO;

namespace ObriTo
{
    public class RPCPerformancePipe
    {
        /// <summary>
        /// Start sets this to false and closePipe sets it to true. The read loop checks it before
        /// each read, so it stops after a close has been requested.
        /// </summary>
        private bool IsPipeThreadExit;
        private NamedPipeClientStream Client;
        /// <summary>
        /// Set to true when reading ends because the connection dropped without closePipe being
        /// called, or because a read threw.
        /// </summary>
        private bool IsRetry = false;
        /// <summary>
        /// Called on the pipe thread, not the UI thread, once for each non-blank line. If it is
        /// null when a line arrives, the exception ends readPipe through its catch.
        /// </summary>
        public Action<string> MessageNotify { get; set; }

        /// <summary>
        /// closePipe cancels this just before disposing Client.
        /// </summary>
        CancellationTokenSource pipeToken = new CancellationTokenSource();

        /// <summary>
        /// Returns at once. Connecting and reading run on a new thread that is not marked as
        /// background, so it keeps running until the read loop ends.
        /// </summary>
        public void Start()
        {
            RPCSuiteLog.WriteLogFile("CodecConnectionThread @ Start");
            IsPipeThreadExit = false;
            Thread SerialThread = new Thread(() => connectToPipe("RPC_DEEP_INTEGRATION_PIPE"));
            SerialThread.Start();
        }

        /// <summary>
        /// Connect blocks for up to 30000 ms, and "." names the local machine. After a timeout the
        /// client is closed and the thread ends without retrying. After a successful connect,
        /// App.IsPerformancePipeConnectionSuccess is set and this thread stays inside readPipe for
        /// the life of the connection.
        /// </summary>
        private void connectToPipe(string pipeName)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("Start Connecting pipe");
                try
                {
                    this.Client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    this.Client.Connect(30000);//wait 30 secs for connection
                    RPCSuiteLog.WriteLogFile("After pipe connect");
                }
                catch (TimeoutException ex)
                {
                    RPCSuiteLog.WriteLogFile("TimeoutException @ connectToPipe [" + ex + "]");
                    try
                    {
                        Client.Close();
                    }
                    catch (Exception ex2)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Client Close [" + ex2.ToString() + "]");
                    }
                    return;
                }

                if (Client.IsConnected)
                {
                    App.IsPerformancePipeConnectionSuccess = true;
                    RPCSuiteLog.WriteLogFile("Codec Pipe Connection Success");
                    readPipe();
                }
                else
                {
                    try
                    {
                        Client.Close();
                    }
                    catch (Exception ex2)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ Client Close at RPCPerformancePipe [" + ex2.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
               
                RPCSuiteLog.WriteLogFile("Exception @ connectToPipe 1 at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// ReadLine blocks until a whole line or the end of the stream arrives. A null or blank
        /// result leads to a 10 ms pause before the loop checks IsPipeThreadExit and IsConnected
        /// again. The outer while runs only once.
        /// </summary>
        private void readPipe()
        {
            try
            {
                while (true)
                {
                    StreamReader sr = new StreamReader(this.Client);

                    while (!IsPipeThreadExit && Client.IsConnected)
                    {
                        if (sr != null)
                        {
                            string b = sr.ReadLine();
                            if (!String.IsNullOrWhiteSpace(b))
                            {
                                MessageNotify(b);
                            }
                            else
                            {
                                Thread.Sleep(10);
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                            sr.Dispose();
                            break;
                        }
                    }
                    break;
                }
                // Tells a dropped connection apart from a requested close. IsRetry is set only
                // when closePipe was not called and the pipe has disconnected.
                if (!IsPipeThreadExit && !Client.IsConnected)
                {
                    IsRetry = true;
                    RPCSuiteLog.WriteLogFile("Thread no exited but connection closed so retry @ readPipe at RPCPerformancePipe");
                }
            }
            catch (Exception ex)
            {
               
                IsRetry = true;
                RPCSuiteLog.WriteLogFile("Exception @ readPipe at RPCPerformancePipe [" + ex.Message + "]");
            }
        }
        /// <summary>
        /// The exit flag is set before the dispose so the read loop stops instead of treating the
        /// disconnect as a drop. A second call skips the dispose because Client is already null.
        /// After this, senders hit the null Client and only log the exception.
        /// </summary>
        public void closePipe()
        {
            try
            {
                IsPipeThreadExit = true;
                if (Client != null)
                {
                    pipeToken.Cancel();
                    Client.Dispose();
                    Client = null;
                }
            }
            catch (Exception ex)
            {
               
                RPCSuiteLog.WriteLogFile("Exception @ closePipe at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Sends "1017|&lt;second&gt;|machineId". The second field is the parent handle as a
        /// decimal integer, or shortcuthandle when that is non-empty. Example: handle 6699 and id
        /// "M1" give "1017|6699|M1".
        /// </summary>
        public void ConnectToHost(string machineId, IntPtr parentHandle, string shortcuthandle = "")
        {
            try
            {
                long uiParent = parentHandle.ToInt64();
                int winHandle = 1017;
                if(String.IsNullOrEmpty(shortcuthandle))
                {
                    machineId = winHandle.ToString() + "|" + uiParent.ToString() + "|" + machineId;
                    RPCSuiteLog.WriteLogFile("ConnectToHost UIhandle [" + machineId + "]");
                }
                else
                {
                    machineId = winHandle.ToString() + "|" + shortcuthandle + "|" + machineId;
                    RPCSuiteLog.WriteLogFile("ConnectToHost shortcuthandle [" + machineId + "]");
                }
                // The writer is flushed but not disposed, because disposing a StreamWriter closes
                // the stream beneath it and would end the pipe connection.
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {
               
                RPCSuiteLog.WriteLogFile("Exception @ ConnectToHost at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Sends two fields only, "1019|machineId", with no window handle.
        /// </summary>
        public void ConnectToChat(string machineId)
        {
            try
            {
                int winHandle = 1019;
                machineId = winHandle.ToString() + "|" + machineId;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ ConnectToChat at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Uses the same three-field layout as ConnectToHost, with 1020 as the first field. A
        /// single log entry is written after the second field is chosen.
        /// </summary>
        public void ConnectToFTU(string machineId, IntPtr parentHandle, string shortcuthandle = "")
        {
            try
            {
                long uiParent = parentHandle.ToInt64();
                int winHandle = 1020;
                if (String.IsNullOrEmpty(shortcuthandle))
                {
                    machineId = winHandle.ToString() + "|" + uiParent.ToString() + "|" + machineId;
                }
                else
                {
                    machineId = winHandle.ToString() + "|" + shortcuthandle + "|" + machineId;
                }
                RPCSuiteLog.WriteLogFile("ConnectToFTU [" + machineId + "]");
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ ConnectToFTU at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Always sends the parent handle as the second field, "1021|&lt;handle&gt;|machineId";
        /// there is no shortcut option.
        /// </summary>
        public void Restart(string machineId, IntPtr parentHandle)
        {
            try
            {
                long uiParent = parentHandle.ToInt64();
                int winHandle = 1021;
                machineId = winHandle.ToString() + "|" + uiParent.ToString() + "|" + machineId;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ Restart at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Uses the same layout as Restart, with 1022 as the first field.
        /// </summary>
        public void RestartSafeMode(string machineId, IntPtr parentHandle)
        {
            try
            {
                long uiParent = parentHandle.ToInt64();
                int winHandle = 1022;
                machineId = winHandle.ToString() + "|" + uiParent.ToString() + "|" + machineId;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ RestartSafeMode at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Sends "1023|machineId".
        /// </summary>
        public void CancelConnection(string machineId)
        {
            try
            {
                int winHandle = 1023;
                machineId = winHandle.ToString() + "|" + machineId;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ CancelConnection at RPCPerformancePipe [" + ex.Message + "]");
            }
        }
        /// <summary>
        /// Sends "1025|machineId".
        /// </summary>
        public void CancelFTConnection(string machineId)
        {
            try
            {
                int winHandle = 1025;
                machineId = winHandle.ToString() + "|" + machineId;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ CancelFTConnection at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", so the line is "1024|True" or "1024|False".
        /// </summary>
        public void SendErrorReport(bool isProgress)
        {
            try
            {
                int winHandle = 1024;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(winHandle.ToString() + "|" + isProgress.ToString());
                sw.Flush();
            }
            catch (Exception ex)
            {

                RPCSuiteLog.WriteLogFile("Exception @ SendErrorReport at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Sends the bare line "1018" and then closes the pipe. closePipe also runs when the send
        /// fails, so Client is released either way.
        /// </summary>
        public void ExitApplication()
        {
            try
            {
                int winHandle = 1018;
                StreamWriter sw = new StreamWriter(Client);
                sw.WriteLine(winHandle.ToString());
                sw.Flush();
                closePipe();
            }
            catch (Exception ex)
            {
                closePipe();
                RPCSuiteLog.WriteLogFile("Exception @ ExitApplication at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Returns false when Client is null, for example after closePipe or before a connect has
        /// set it, because the resulting exception is caught and logged.
        /// </summary>
        public bool IsPerfPipeConnected()
        {
            try
            {
                return Client.IsConnected;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ IsPerfPipeConnected [" + ex.Message + "]");
            }
            return false;
        }

        /// <summary>
        /// Shows the text in a blocking message box with the prefix "Exception occured: ".
        /// </summary>
        private void showExceptionMessage(string message)
        {
            MessageBox.Show("Exception occured: " + message);
        }
    }
}
