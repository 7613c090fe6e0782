using System;
using System.Net.Sockets;

namespace ObbeZa
{
    /// <summary>
    /// The transport every command and transfer goes through: connection 0 is the host's main
    /// connection, 1 the second (parallel) one. Send and Receive move exactly the number of bytes
    /// asked for and throw when the connection fails, which is what the callers' retry loops catch.
    /// A connection is a TCP socket (LAN) or, through the relay, a websocket
    /// (SocketCommunication.WebSocket.cs).
    /// </summary>
    public partial class SocketCommunication
    {
        private static readonly SocketCommunication instance = new SocketCommunication();
        private readonly Socket[] m_sockets = new Socket[2];
        private readonly object[] m_sendLocks = { new object(), new object() };

        private SocketCommunication()
        {
        }

        public static SocketCommunication GetInstance
        {
            get { return instance; }
        }

        /// <summary>The connected socket of a connection (the host's accepted LAN connection).</summary>
        public void SetSocketObject(Socket sock, int con = 0)
        {
            m_sockets[con] = sock;
        }

        /// <summary>
        /// Sends the first len bytes of buffer on connection con. bTransfer marks the sends of the
        /// transfer engine, which come from its worker threads.
        /// </summary>
        public void Send(byte[] buffer, int len, int con, bool bTransfer = false)
        {
            bool sent = false;
            SendOnWebSocket(buffer, len, con, ref sent);
            if (sent)
            {
                return;
            }
            Socket sock = GetSocket(con);
            lock (m_sendLocks[con])
            {
                int done = 0;
                while (done < len)
                {
                    int n = sock.Send(buffer, done, len - done, SocketFlags.None);
                    if (n <= 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    done += n;
                }
            }
        }

        /// <summary>
        /// Fills the first len bytes of buffer from connection con. timeout is in milliseconds: 0 keeps
        /// the socket's own receive timeout, -1 waits without limit. Throws when the peer closes.
        /// </summary>
        public void Receive(ref byte[] buffer, int len, int timeout, int con = 0, bool bTransfer = false)
        {
            bool fromWebSocket = false;
            ReceiveOnWebSocket(buffer, len, con, ref fromWebSocket);
            if (fromWebSocket)
            {
                return;
            }
            Socket sock = GetSocket(con);
            int oldTimeout = sock.ReceiveTimeout;
            if (timeout != 0)
            {
                sock.ReceiveTimeout = timeout < 0 ? 0 : timeout;
            }
            try
            {
                int received = 0;
                while (received < len)
                {
                    int n = sock.Receive(buffer, received, len - received, SocketFlags.None);
                    if (n <= 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    received += n;
                }
            }
            finally
            {
                if (timeout != 0)
                {
                    sock.ReceiveTimeout = oldTimeout;
                }
            }
        }

        /// <summary>
        /// Whether the main connection is still open, over whichever carries it: its websocket, or its
        /// socket (a readable socket with no data is closed).
        /// </summary>
        public bool CheckIfConnected()
        {
            bool webSock = false;
            WebSocketConnected(0, ref webSock);
            return webSock || IsOpen(m_sockets[0]);
        }

        public bool checkIfConnectedForCon2()
        {
            bool webSock = false;
            WebSocketConnected(1, ref webSock);
            return webSock || IsOpen(m_sockets[1]);
        }

        private static bool IsOpen(Socket sock)
        {
            try
            {
                return sock != null && sock.Connected && !(sock.Poll(0, SelectMode.SelectRead) && sock.Available == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Filled in by the websocket half when a websocket carries connection con.
        partial void SendOnWebSocket(byte[] buffer, int len, int con, ref bool sent);
        partial void ReceiveOnWebSocket(byte[] buffer, int len, int con, ref bool received);
        partial void WebSocketConnected(int con, ref bool connected);

        private Socket GetSocket(int con)
        {
            Socket sock = m_sockets[con];
            if (sock == null)
            {
                throw new SocketException((int)SocketError.NotConnected);
            }
            return sock;
        }
    }
}
