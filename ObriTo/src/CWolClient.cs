/*
 * Builds a Wake-on-LAN magic packet from a MAC address and sends it by UDP to each address in a
 * broadcast list. The constructor stores the MAC string and allocates the packet buffer.
 * BroadcastMagicPacket first checks the string length, then fills the buffer through
 * prepareMagicPacket, then sends the same bytes to every listed address at the port the list
 * supplies. A failure at one address is logged and the loop moves on to the next address.
 */
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System;

namespace ObriTo
{
    class CWolClient
    {
        private string m_sMacAddr;
        /// <summary>
        /// 102 = 6 bytes of 0xFF followed by 16 copies of the 6-byte MAC (6 + 16 × 6).
        /// </summary>
        private const int MAGIC_PACKET_LENGTH= 102;
        /// <summary>
        /// The buffer is reused across calls, and prepareMagicPacket rewrites all 102 bytes each
        /// time.
        /// </summary>
        private byte [] m_magicP;

        public CWolClient (string sMacAddr)
        {
            m_sMacAddr = sMacAddr;
            m_magicP = new byte[MAGIC_PACKET_LENGTH];
        }
        public int BroadcastMagicPacket(ref CBroadCastData bcData)
        {

            // Stays 1 on every path past the address check; socket errors are only logged, so 0
            // means only a bad address.
            int ret = 1;
            RPCSuiteLog.WriteLogFile("rpc::WOL : mac address : " + m_sMacAddr);
            // Expects 12 bare hex digits with no separators, so a form such as "00-1A-2B-3C-4D-5E"
            // (17 characters) is rejected here.
            if (m_sMacAddr.Length != 12)
            {
            RPCSuiteLog.WriteLogFile("rpc::WOL : Error: Invalid mac address");
                return (0);
            }

            // Non-hex characters that pass the length check make the hex conversion throw, which
            // is reported like a bad address length.
            try
            {
                prepareMagicPacket();
            }
            catch (Exception)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Error: Invalid mac address");
                return (0);
            }
            // One IPv4 UDP socket serves every address in the list.
            Socket s = new Socket( AddressFamily.InterNetwork,
                                              SocketType.Dgram,
                                              ProtocolType.Udp);

            // Loop through broadcast addresses list and 
            // send magic packet to each of them           
            foreach (string ip in bcData.GetList())
            {
                // The try sits inside the loop, so an unparsable address (a FormatException from
                // IPAddress.Parse) reaches the general catch and the remaining addresses are still
                // tried.
                try
                {
                    IPEndPoint iep1 = new IPEndPoint(IPAddress.Parse(ip),
                                                     bcData.GetPort());
                    // The thread sleeps after every send, including the last one, so each address
                    // blocks the caller for about 16 seconds (4 × 4000 ms).
                    for (int i = 0; i < 4; ++i)
                    {
                        s.SendTo(m_magicP, iep1);
                        Thread.Sleep(4000);  // 4 secs interval
                    }
                  // Logged only when all four sends to this address succeeded.
                  RPCSuiteLog.WriteLogFile("rpc::WOL : magicP send to ip " + ip
                                         + "port " + bcData.GetPort());
                }
                catch (SocketException se)
                {
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Error: while broadcast to " + ip);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught while broadcasting.");
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + se.Source);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + se.Message);

                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Error: while broadcast to " + ip);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught while broadcasting.");
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + e.Source);
                    RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + e.Message);

                }
            }
            RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast completed.");
            return ret;
        }
        /// <summary>
        /// Throws from Convert.ToInt32 on any pair that is not hex; otherwise it always returns 1.
        /// </summary>
        public int prepareMagicPacket()
        {
            int ret = 1;
          
            // prepare magic packet
            int i;
            for (i = 0; i < 6; ++i)
            {
                m_magicP[i] = 0xff;
            }
            byte[] macBytes = new byte[6];
            int val;
            for (i = 0; i < 6; ++i)
            {
                // Parses two characters at a time in base 16, for example "001A2B3C4D5E" gives
                // "1A" = 26 at i = 1.
                val = System.Convert.ToInt32(m_sMacAddr.Substring((i * 2), 2), 0x10);
                macBytes[i] = (byte)val;
                m_magicP[i + 6] = (byte)val;
            }

            // The loop above already wrote the first copy at offset 6. These 15 copies go at
            // offsets 12, 18, … 96, and the last one ends at byte 101.
            for (i = 0; i < 15; ++i)
            {
                for (int j = 0; j < 6; ++j)
                {
                    m_magicP[((i + 2) * 6) + j] = macBytes[j];
                }
            }
            return ret;
        }

    }
}
