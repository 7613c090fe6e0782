using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using WebSocketClient;
using WebSocketClient_Con2;

namespace ObbeZa
{
    /// <summary>
    /// The relay half of the transport: when a websocket is set for a connection, sends go out as one
    /// binary message each and reads are served from the binary messages received, in order.
    /// </summary>
    public partial class SocketCommunication
    {
        private RPCWebSocketClient m_webSock1;
        private RPCWebSocketClient_Con2 m_webSock2;
        private readonly byte[][] m_pending = new byte[2][];
        private readonly int[] m_pendingOffset = new int[2];

        public void SetWebSocketObject(RPCWebSocketClient webSock)
        {
            m_webSock1 = webSock;
            m_pending[0] = null;
        }

        public void SetWebSocketObject(RPCWebSocketClient_Con2 webSock)
        {
            m_webSock2 = webSock;
            m_pending[1] = null;
        }

        public bool CheckIfWebSock1Connected()
        {
            return m_webSock1 != null && m_webSock1.isConnected;
        }

        /// <summary>UDP transport is not available in this build (see Browser.SendUDPLocalPairInfo).</summary>
        public bool CheckIfUdpSock1Connected()
        {
            return false;
        }

        public bool CheckIfUdpSock2Connected()
        {
            return false;
        }

        partial void WebSocketConnected(int con, ref bool connected)
        {
            connected = con == 0 ? CheckIfWebSock1Connected() : m_webSock2 != null && m_webSock2.isConnected_Con2;
        }

        partial void SendOnWebSocket(byte[] buffer, int len, int con, ref bool sent)
        {
            if (con == 0 && m_webSock1 != null && m_webSock1.isConnected)
            {
                byte[] data = new byte[len];
                Buffer.BlockCopy(buffer, 0, data, 0, len);
                lock (m_sendLocks[0])
                {
                    m_webSock1.SendData(data);
                }
                sent = true;
            }
            else if (con == 1 && m_webSock2 != null && m_webSock2.isConnected_Con2)
            {
                byte[] data = new byte[len];
                Buffer.BlockCopy(buffer, 0, data, 0, len);
                lock (m_sendLocks[1])
                {
                    m_webSock2.SendData(data);
                }
                sent = true;
            }
        }

        partial void ReceiveOnWebSocket(byte[] buffer, int len, int con, ref bool received)
        {
            bool isWebSocket = (con == 0 && m_webSock1 != null) || (con == 1 && m_webSock2 != null);
            if (!isWebSocket)
            {
                return;
            }
            int done = 0;
            while (done < len)
            {
                if (m_pending[con] == null || m_pendingOffset[con] >= m_pending[con].Length)
                {
                    // RecieveDataAsBinary waits for a message even after the link is gone, so the wait
                    // is watched here: a closed link fails the read as a closed socket does.
                    RPCWebSocketClient webSock = con == 0 ? m_webSock1 : m_webSock2;
                    Task<byte[]> next = Task.Run(() => webSock.RecieveDataAsBinary());
                    while (!next.Wait(200))
                    {
                        if (!webSock.isConnected)
                        {
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                    }
                    m_pending[con] = next.Result;
                    m_pendingOffset[con] = 0;
                    continue;
                }
                int n = Math.Min(len - done, m_pending[con].Length - m_pendingOffset[con]);
                Buffer.BlockCopy(m_pending[con], m_pendingOffset[con], buffer, done, n);
                m_pendingOffset[con] += n;
                done += n;
            }
            received = true;
        }
    }
}
