using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace GalviRio.Launch
{
    /// <summary>
    /// The pipe the core viewers write their status messages to ("&lt;code&gt;|&lt;fields&gt;"):
    /// each message read is queued on CoreViewerPipeMessageQue for the suite's reader thread.
    /// </summary>
    public class CoreViewerPipeServer
    {
        private const string PipePrefix = @"\\.\pipe\";

        /// <summary>Full pipe name, e.g. \\.\pipe\RPC&lt;name&gt;.</summary>
        public string PipeName { get; set; }

        public void Start()
        {
            Thread listener = new Thread(Listen) { IsBackground = true, Name = "CoreViewerPipeServer" };
            listener.Start();
        }

        private void Listen()
        {
            string name = PipeName.StartsWith(PipePrefix) ? PipeName.Substring(PipePrefix.Length) : PipeName;
            while (true)
            {
                try
                {
                    // Each viewer is read on a thread of its own, so the next viewer can connect
                    // while earlier ones are still running.
                    NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Message);
                    server.WaitForConnection();
                    new Thread(() => ReadClient(server)) { IsBackground = true, Name = "CoreViewerPipeClient" }.Start();
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ CoreViewerPipeServer : " + ex.ToString());
                    Thread.Sleep(1000);
                }
            }
        }

        private static void ReadClient(NamedPipeServerStream server)
        {
            using (server)
            {
                try
                {
                    ReadMessages(server);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("CoreViewer Pipe Message : E @ ReadClient : " + ex.ToString());
                }
            }
        }

        private static void ReadMessages(NamedPipeServerStream server)
        {
            byte[] buffer = new byte[4096];
            StringBuilder message = new StringBuilder();
            int read;
            while ((read = server.Read(buffer, 0, buffer.Length)) > 0)
            {
                message.Append(Encoding.UTF8.GetString(buffer, 0, read));
                if (server.IsMessageComplete)
                {
                    foreach (string line in message.ToString().Split(new[] { '\r', '\n', '\0' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        CoreViewerPipeMessageQue.GetInstance.EnqueMessage(line);
                    }
                    message.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Queue of core viewer messages; CoreviewerMsgSemaphore is released once a queued message.
    /// </summary>
    public class CoreViewerPipeMessageQue
    {
        private static readonly object _lockObject = new object();
        private static CoreViewerPipeMessageQue instance = null;
        private readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

        public Semaphore CoreviewerMsgSemaphore { get; } = new Semaphore(0, int.MaxValue);

        public static CoreViewerPipeMessageQue GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new CoreViewerPipeMessageQue();
                        }
                    }
                }
                return instance;
            }
        }

        public void EnqueMessage(string message)
        {
            messages.Enqueue(message);
            CoreviewerMsgSemaphore.Release(1);
        }

        /// <summary>The oldest message, or an empty string when none is queued.</summary>
        public string DequeMessage()
        {
            string message;
            return messages.TryDequeue(out message) ? message : string.Empty;
        }
    }
}
