using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObbeZa;
using Xunit;

namespace ObbeZa.Tests
{
    public class SocketCommunicationTests
    {
        [Fact]
        public void A_listing_command_reaches_the_peer_framed_and_its_reply_comes_back()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            byte[] got = null;
            Task peer = Task.Run(() =>
            {
                using (Socket host = listener.AcceptSocket())
                {
                    byte[] head = ReadExactly(host, 5);
                    int len = BitConverter.ToInt32(head, 1);
                    byte[] path = ReadExactly(host, len);
                    got = new byte[5 + len];
                    Buffer.BlockCopy(head, 0, got, 0, 5);
                    Buffer.BlockCopy(path, 0, got, 5, len);
                    host.Send(BitConverter.GetBytes(57));
                }
            });

            Socket viewer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            viewer.Connect(IPAddress.Loopback, port);
            viewer.ReceiveTimeout = 5000;
            SocketCommunication.GetInstance.SetSocketObject(viewer);

            // The remote listing request as the window sends it: command 56, the path's byte count, the UTF-8 path.
            byte[] pathBytes = Encoding.UTF8.GetBytes("C:\\Users\\é");
            SocketCommunication.GetInstance.Send(new byte[] { 56 }, 1, 0);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathBytes.Length), 4, 0);
            SocketCommunication.GetInstance.Send(pathBytes, pathBytes.Length, 0);
            byte[] reply = new byte[4];
            SocketCommunication.GetInstance.Receive(ref reply, 4, 0, 0);

            Assert.True(peer.Wait(5000));
            Assert.Equal(57, BitConverter.ToInt32(reply, 0));
            Assert.Equal(56, got[0]);
            Assert.Equal(pathBytes.Length, BitConverter.ToInt32(got, 1));
            Assert.Equal("C:\\Users\\é", Encoding.UTF8.GetString(got, 5, got.Length - 5));

            // The host has closed: a further read fails instead of returning a short buffer.
            Assert.ThrowsAny<SocketException>(() => SocketCommunication.GetInstance.Receive(ref reply, 4, 0, 0));
            viewer.Close();
            listener.Stop();
        }

        [Fact]
        public void A_command_on_a_connection_that_is_not_open_fails_with_the_exception_the_retry_loops_catch()
        {
            // Connection 1 (the parallel one) is never set here.
            Assert.Throws<SocketException>(() => SocketCommunication.GetInstance.Send(new byte[] { 42 }, 1, 1, true));
            Assert.False(SocketCommunication.GetInstance.checkIfConnectedForCon2());
        }

        private static byte[] ReadExactly(Socket s, int n)
        {
            byte[] buf = new byte[n];
            int off = 0;
            while (off < n)
            {
                int r = s.Receive(buf, off, n - off, SocketFlags.None);
                if (r <= 0) throw new SocketException();
                off += r;
            }
            return buf;
        }
    }
}
