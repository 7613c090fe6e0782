using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ObriTo.Tests
{
    // Job: Wake-on-LAN sends the magic packet for a computer's MAC address (CWolClient with
    // CBroadCastData, both internal to ObriTo). The peer is a UDP listener on 127.0.0.1.
    public class WakeOnLanTests
    {
        private static readonly Type ClientType = typeof(ObriTo.IPSubnet).Assembly.GetType("ObriTo.CWolClient", true);
        private static readonly Type BroadcastType = typeof(ObriTo.IPSubnet).Assembly.GetType("ObriTo.CBroadCastData", true);

        private static int Send(string mac, int port)
        {
            object client = Activator.CreateInstance(ClientType, mac);
            object[] args = { Activator.CreateInstance(BroadcastType, port, true, "127.0.0.1") };
            return (int)ClientType.GetMethod("BroadcastMagicPacket").Invoke(client, args);
        }

        [Fact]
        public void MagicPacketIsSixFFThenSixteenCopiesOfTheMac()
        {
            using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                Assert.Equal(1, Send("001122AABBCC", port));

                IPEndPoint from = null;
                listener.Client.ReceiveTimeout = 5000;
                byte[] packet = listener.Receive(ref from);

                Assert.Equal(102, packet.Length);
                for (int i = 0; i < 6; i++)
                    Assert.Equal(0xFF, packet[i]);
                byte[] mac = { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
                for (int copy = 0; copy < 16; copy++)
                    for (int j = 0; j < 6; j++)
                        Assert.Equal(mac[j], packet[6 + copy * 6 + j]);
            }
        }

        [Fact]
        public void MacWithSeparatorsIsRefusedAndNothingIsSent()
        {
            Assert.Equal(0, Send("00-11-22-AA-BB-CC", 9));
        }

        [Fact]
        public void MacWithANonHexDigitIsRefusedWithTheFailureCode()
        {
            Assert.Equal(0, Send("001122AABBCG", 9));
        }
    }
}
