/*
 * Runs a named-pipe server that accepts any number of clients and turns each incoming message into
 * a call on the RemotePCSuit passed to the constructor. Start launches a listener thread that
 * creates a pipe instance, waits for a connection, records the client and starts a reader thread
 * for it. Each reader splits a '|' separated ASCII message into command, Base64 username and
 * optional fields, then dispatches by command code. SendMessage writes UTF-16 text to every
 * connected client, and the clients list is shared under a lock between listener, readers and
 * senders.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using System.Text;

namespace ObriTo
{
	public class Server
	{
		/// <summary>
		/// Open-mode flags passed to CreateNamedPipe: 3 is PIPE_ACCESS_DUPLEX, combined with the
		/// overlapped flag.
		/// </summary>
		public const uint DUPLEX = (0x00000003);
		public const uint FILE_FLAG_OVERLAPPED = (0x40000000);
		public const uint GENERIC_WRITE = (0x40000000);
		public const int BUFFER_SIZE = 100000;
		/// <summary>
		/// Win32 code returned when a client connected between CreateNamedPipe and
		/// ConnectNamedPipe; it counts as a successful connection.
		/// </summary>
		private const int ERROR_PIPE_CONNECTED = 535;

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern SafeFileHandle CreateNamedPipe(
		   String pipeName,
		   uint dwOpenMode,
		   uint dwPipeMode,
		   uint nMaxInstances, 
		   uint nOutBufferSize, 
		   uint nInBufferSize, 
		   uint nDefaultTimeOut, 
		   IntPtr lpSecurityAttributes);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int ConnectNamedPipe(
		   SafeFileHandle hNamedPipe, 
		   IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool FlushFileBuffers(IntPtr hHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool DisconnectNamedPipe(IntPtr hHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hHandle);

		private string pipeName;
		private Thread listenThread;
		/// <summary>
		/// Holds only the most recently started reader thread, so Stop aborts that one reader and
		/// the listener.
		/// </summary>
		private Thread readThread;
		private bool running;
		List<Client> clients;

        private RemotePCSuit m_rpcSuit;

		public string PipeName
		{
			get { return pipeName; }
			set { pipeName = value; }
		}

		public bool Running
		{
			get { return running; }
		}

		public Server(RemotePCSuit rpcSuit)
		{

            m_rpcSuit = rpcSuit;
			clients = new List<Client>();
		}

		/// <summary>
		/// running is set after the thread starts, so it reports true even if pipe creation then
		/// fails and the listener returns.
		/// </summary>
		public void Start()
		{
			listenThread = new Thread(ListenForClients);
			listenThread.Start();

			running = true;
		}

		public void Stop()
		{
			if(readThread != null) readThread.Abort();
			if(listenThread != null) listenThread.Abort();
			Thread.Sleep(1000);
			running = false;
		}
        
		/// <summary>
		/// Each pass creates a new instance of the same pipe name (byte mode, up to 255 instances,
		/// 100000-byte buffers). An invalid handle or a failed connect ends this loop, and no
		/// further clients are accepted.
		/// </summary>
		private void ListenForClients()
		{
			while(true)
			{
				// Create the named pipe
				SafeFileHandle clientHandle = CreateNamedPipe(
				   pipeName,
				   DUPLEX | FILE_FLAG_OVERLAPPED,
				   0,
				   255,
				   BUFFER_SIZE,
				   BUFFER_SIZE,
				   0,
				   IntPtr.Zero);

				if (clientHandle.IsInvalid)
					return;

				// Wait for the client to connect
				if (ConnectNamedPipe(clientHandle, IntPtr.Zero) == 0 && Marshal.GetLastWin32Error() != ERROR_PIPE_CONNECTED)
					return;

				// The client is added to the list before its reader starts, so SendMessage can
				// reach it as soon as it is connected.
				var client = new Client();
				client.handle = clientHandle;
				lock(clients) clients.Add(client);

				readThread = new Thread(Read);
				readThread.SetApartmentState(ApartmentState.STA);
				readThread.Start(client);
			}
		}

		private void Read(object clientObj)
		{
			Client client = (Client)clientObj;
			// The stream is created on the reader thread and opened asynchronously to match the
			// overlapped pipe handle.
			client.stream = new FileStream(client.handle, FileAccess.ReadWrite, BUFFER_SIZE, true);

			byte[] buffer = new byte[BUFFER_SIZE];
			ASCIIEncoding encoder = new ASCIIEncoding();

			while (true)
			{
				int bytesRead = 0;

				try
				{
					// Each Read result is treated as one whole message; a read error or zero bytes
					// ends this client's loop.
					bytesRead = client.stream.Read(buffer, 0, BUFFER_SIZE);
				}
				catch
				{
					break;
				}

				if (bytesRead == 0)
					break;

                try
                {
                    string received = encoder.GetString(buffer, 0, bytesRead);

                    RPCSuiteLog.WriteLogFile("Received Pipe Message from CoreViewer : " + received);

                    String cmd = "";
                    String CredUsername = "";
                    String separator = "";
                    String desc = "";
                    String HostUserName = "";

                    // args[1] is read without a length check, so a message with no '|' throws and
                    // is only logged, and the loop goes on to the next read.
                    String[] args = received.Split('|');
                    cmd = args[0];
                    CredUsername = args[1];
                    if (args.Length > 2)
                    {
                        desc = args[2];
                    }
                    if (args.Length > 3)
                    {
                        HostUserName = args[3];
                    }

                    // For command 87983 the whole raw message is passed on as the description.
                    if (cmd == "87983")
                    {
                        desc = received;
                    }

                    try
                    {
                        if (args.Length == 3)
                        {
                            cmd = args[0];
                            if (cmd == "2026")
                            {
                                CredUsername = args[1];
                                String[] sPipedNumArray = args[2].Split('*');

                                if (sPipedNumArray.Length == 6)
                                {
                                    // The six '*'-separated parts of a 2026 message are parsed
                                    // only to validate them; a non-numeric part throws, is logged
                                    // below, and the message is still dispatched.
                                    Convert.ToInt32(sPipedNumArray[0]);
                                    Convert.ToInt32(sPipedNumArray[1]);
                                    Convert.ToInt32(sPipedNumArray[2]);
                                    Convert.ToInt32(sPipedNumArray[3]);
                                    Convert.ToInt32(sPipedNumArray[4]);
                                    Convert.ToInt32(sPipedNumArray[5]);
                                }
                            }
                        }
                        if (args.Length == 4)
                        {
#pragma warning disable CS0168 // Exception variable is declared but never used
                            try
                            {
                                separator = args[3];
                            }
                            catch (Exception e) { }
#pragma warning restore CS0168 // Exception variable is declared but never used
                        }

                    }
                    catch (Exception e)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @  2020 parsing arguments [" + e.ToString() + "]");
                    }

                    IniFile ini = new IniFile("RPCSettings.ini");

                    string strUsername = string.Empty;
                    // The "UnicodeHD" lookup uses the section named by the still-encoded username.
                    string enc_UnicodeHD = ini.Read("UnicodeHD", CredUsername);
                    // UnicodeHD is initially empty so removed the Iffy check which decode always as b64
                    strUsername = Utilities.ConvertFromBase64(CredUsername, "0");

                   
                    if (separator == "1")
                    {
                        strUsername = Utilities.ConvertFromBase64(CredUsername, "0");
                    }

                    // These commands get an empty host user name and an empty UnicodeHD value; 10
                    // and 11 take only the command and decoded username.
                    if ((cmd == "1006") || (cmd == "1007") || (cmd == "1011") || (cmd == "1014") || (cmd == "1015") || (cmd == "1016") || (cmd == "1017") || (cmd == "1018") || (cmd == "1021") || (cmd == "1030"))
                    {
                        m_rpcSuit.GetPipeData(cmd, strUsername, desc, "#145f8e", "", "");
                    }
					else if(cmd == "10" || cmd =="11")
					{
						m_rpcSuit.GetPipeDataMessageTo(cmd, strUsername);
                    }
                    else
                    {
                        m_rpcSuit.GetPipeData(cmd, strUsername, desc, "#145f8e", HostUserName, enc_UnicodeHD);
                    }

                }
                catch (Exception e)
                { RPCSuiteLog.WriteLogFile("exception in pipe message; " + e.ToString()); }

			}


			encoder = null;
			buffer = null;

			// Cleanup runs only after the read loop ends, and removing the client under the lock
			// stops SendMessage from writing to the closed stream.
			client.stream.Close();
			client.handle.Close();
			client.stream.Dispose();

			lock(clients) clients.Remove(client);
			client = null;
		}

		/// <summary>
		/// Encodes as UTF-16 little-endian, while incoming messages are decoded as ASCII. The lock
		/// keeps the client list fixed while every client is written and flushed.
		/// </summary>
		public void SendMessage(string message)
		{
			lock(clients)
			{
				byte[] messageBytes = new UnicodeEncoding().GetBytes(message);

				foreach (var client in clients)
				{
					client.stream.Write(messageBytes, 0, messageBytes.Length);
					client.stream.Flush();
				}
			}
		}
        

		/// <summary>
		/// stream stays null until the client's reader thread creates it from handle.
		/// </summary>
		public class Client
		{
			public SafeFileHandle handle;
			public FileStream stream;
		}
	}
}
