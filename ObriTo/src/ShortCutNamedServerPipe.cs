/*
 * Listens on a named pipe on a background thread and passes each non-blank line a client sends to
 * MessageNotify; SendProtocol writes status|machineId lines back on the same connection. Start
 * creates the listener thread, WaitForPipeConnection creates the server and blocks for one client,
 * and readPipe loops until that client disconnects. After that the thread ends, and no new
 * connection is accepted unless Start is called again.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ObriTo
{
    public class ShortCutNamedServerPipe
    {
        /// <summary>
        /// Invoked on the pipe thread, not the UI thread, for every non-blank message; it must be
        /// set before a client sends.
        /// </summary>
        public Action<string> MessageNotify { get; set; }

        private CancellationTokenSource pipeToken = new CancellationTokenSource();

        public void Start(string pipeName)
        {
            RPCSuiteLog.WriteLogFile("NamedPipeServerStream @ Start");
            Thread testThread = new Thread(() =>
            {                  
                WaitForPipeConnection(pipeName);
            });
            testThread.IsBackground = true;

            testThread.Start();      
        }


        /// <summary>
        /// Null until the listener thread creates it.
        /// </summary>
        public NamedPipeServerStream ShortCutServer;

        void WaitForPipeConnection(string pipeName)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("ShortCut Waiting for pipe Connection");

                try
                {
                    // -1 asks for the maximum allowed number of server instances. Asynchronous
                    // options are set, but WaitForConnection below still blocks this thread.
                    ShortCutServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                    ShortCutServer.WaitForConnection();
                    RPCSuiteLog.WriteLogFile("ShortCut Pipe Connection Success");
                }
                catch (TimeoutException)
                { }

                if (ShortCutServer.IsConnected)
                {
                    RPCSuiteLog.WriteLogFile("Codec Pipe Connection Success");
                    readPipe();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ connectToPipe 1 at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        void readPipe()
        {
            try
            {
                StreamReader _sr = new StreamReader(ShortCutServer);
                while (ShortCutServer.IsConnected)
                {
                    // A null or blank line causes a 10 ms sleep and another check of IsConnected,
                    // so the loop ends once the client disconnects.
                    string message = _sr.ReadLine();
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        MessageNotify(message);
                    }
                    else
                        System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ readPipe at RPCPerformancePipe [" + ex.Message + "]");
            }
        }

        public bool IsConnected()
        {
            return ShortCutServer != null && ShortCutServer.IsConnected;
        }

        public void SendProtocol(string status, string machineId)
        {
            try
            {
                // The line is the status, a pipe character, then the machine ID; Flush sends it to
                // the client immediately.
                machineId = status + "|" + machineId;
                StreamWriter sw = new StreamWriter(ShortCutServer);
                sw.WriteLine(machineId);
                sw.Flush();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ SendProtocol at ShortCutNamedServerPipe [" + ex.Message + "]");
            }

        }
    }
}
