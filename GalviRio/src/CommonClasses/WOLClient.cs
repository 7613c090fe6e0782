/*
 * Wakes a remote computer by sending it a Wake-on-LAN magic packet over UDP. CBroadCastData builds
 * the list of destination addresses and the port, which defaults to 9, either from a given public
 * host or from the local machine's IPv4 subnets. CWolClient holds the target MAC address, fills a
 * 102-byte packet and sends it to each address in that list. A caller creates a CBroadCastData,
 * optionally adds addresses or changes the port, then passes it to BroadcastMagicPacket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
namespace GalviRio.CommonClasses
{
    #region WOL

    internal class CBroadCastData
    {
        bool m_bPublicDmn;
        int m_nPort;
        List<string> m_sBCastLst;

        // Load local Broadcast address list
        int load_local_broadcast_address_list()
        {
            // The return value is always SUCCESSFULL; each failure is only logged, and the list
            // keeps whatever was added before it.
            int nRetVal = (int)enumWOLRetVal.SUCCESSFULL;
            string sPcName = string.Empty;
            try
            {
                sPcName = Dns.GetHostName();
                Log.WriteLogFile("rpc::WOL : Computer name : " + sPcName);
            }
            catch (SocketException ex)
            {
                Log.WriteLogFile("rpc::WOL : SocketException caught!!!");
                Log.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("rpc::WOL : Exception caught!!!");
                Log.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }

            // If the host name lookup failed, sPcName is still empty and the address lookup still
            // runs with it.
            try
            {
                IPAddress[] LocalIPs = Dns.GetHostEntry(sPcName).AddressList;
                string sLocalIP = string.Empty;
                foreach (IPAddress LocalIP in LocalIPs)
                {
                    // Only IPv4 addresses are used; IPv6 entries are skipped.
                    if (LocalIP.AddressFamily.ToString() == "InterNetwork")
                    {
                        sLocalIP = string.Empty;
                        sLocalIP = LocalIP.ToString();
                        Log.WriteLogFile("rpc::WOL : IP Address : " + sLocalIP);
                        if (sLocalIP.Length > 0)
                        {
                            string sbstr = sLocalIP.Substring(0, sLocalIP.LastIndexOf('.'));
                            m_sBCastLst.Add(sbstr + ".255");
                            m_sBCastLst.Add(sbstr + ".127");
                            Log.WriteLogFile("rpc::WOL : Broadcast Address : " + sbstr + ".255");
                            Log.WriteLogFile("rpc::WOL : Broadcast Address : " + sbstr + ".127");
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                // This catch and the next come ahead of the ArgumentException catch because both
                // types derive from it; C# rejects a catch for a derived type placed after its
                // base type.
                Log.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
                Log.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Log.WriteLogFile("rpc::WOL : ArgumentOutOfRangeException caught!!!");
                Log.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (SocketException ex)
            {
                Log.WriteLogFile("rpc::WOL : SocketException caught!!!");
                Log.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                Log.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
                Log.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("rpc::WOL : Exception caught!!!");
                Log.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            return nRetVal;

        }
        /// <summary>
        /// With a public domain the list starts with sDmnName unless that is "0", in which case the
        /// list stays empty; without one, the local broadcast addresses are loaded instead.
        /// </summary>
        public CBroadCastData(int nPort = 9, bool bPbDmn = false, string sDmnName = "0")
        {
            m_nPort = nPort;
            m_bPublicDmn = bPbDmn;
            m_sBCastLst = new List<string>();


            if (bPbDmn && sDmnName != "0")
            {
                Log.WriteLogFile("rpc::WOL : Broadcast to public domain");
                m_sBCastLst.Add(sDmnName);
            }
            if (!m_bPublicDmn)
            {
                // load local broadcast
                Log.WriteLogFile("rpc::WOL : Broadcast to local network");
                load_local_broadcast_address_list();
            }
        }
        public void AddIPAddress(string sIPAddr)
        {
            m_sBCastLst.Add(sIPAddr);
        }
        /// <summary>
        /// Returns a copy, so changes the caller makes to it do not alter the stored addresses.
        /// </summary>
        public List<string> GetList()
        {
            List<string> BCastList = new List<string>();

            foreach (string BCastEntity in m_sBCastLst)
            {
                BCastList.Add(BCastEntity);
            }

            return BCastList;
        }
        public int GetPort()
        {
            return m_nPort;
        }
        public void SetPort(int nPort)
        {
            m_nPort = nPort;
        }
    }

    internal class CWolClient
    {
        string m_sMacAddr;
        /// <summary>
        /// 6 bytes of 0xFF plus 16 copies of the 6-byte MAC: 6 + 16 × 6 = 102.
        /// </summary>
        const int MAGIC_PACKET_LENGTH = 102;
        byte[] m_magicP;
        /// <summary>
        /// sMacAddr must be 12 hex digits with no separators, e.g. 001A2B3C4D5E; the packet buffer
        /// is reused and fully rewritten on each send.
        /// </summary>
        public CWolClient(string sMacAddr)
        {
            m_sMacAddr = sMacAddr;
            m_magicP = new byte[MAGIC_PACKET_LENGTH];
        }
        public int BroadcastMagicPacket(ref CBroadCastData bcData)
        {
            int nRetVal = (int)enumWOLRetVal.SUCCESSFULL;
            Log.WriteLogFile("rpc::WOL : mac address : " + m_sMacAddr);
            // A MAC written with separators, such as 00-1A-2B-3C-4D-5E at 17 characters, is
            // rejected here.
            if (m_sMacAddr.Length != 12)
            {
                Log.WriteLogFile("rpc::WOL : Error: Invalid mac address");
                return (int)enumWOLRetVal.FAILURE;
            }
            // A non-hex digit makes Convert.ToInt32 throw, which is reported as FAILURE.
            try
            {
                prepareMagicPacket();
            }
            catch (FormatException)
            {
                Log.WriteLogFile("rpc::WOL : Error: Invalid mac address");
                return (int)enumWOLRetVal.FAILURE;
            }
            catch (ArgumentException)
            {
                Log.WriteLogFile("rpc::WOL : Error: Invalid mac address");
                return (int)enumWOLRetVal.FAILURE;
            }

            Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sender.EnableBroadcast = true;

            // Each address gets four sends with a 4-second sleep after each, so the call blocks
            // about 16 seconds per address; the two subnet addresses from one local IPv4 interface
            // take about 32 seconds.
            foreach (string sBcastAddress in bcData.GetList())
            {
                try
                {
                    // An entry that IPAddress.Parse cannot read is logged and skipped, and the
                    // remaining entries are still tried; send errors do not change the return
                    // value.
                    IPEndPoint iep = new IPEndPoint(IPAddress.Parse(sBcastAddress), bcData.GetPort());
                    for (int i = 0; i < 4; i++)
                    {
                        sender.SendTo(m_magicP, iep);
                        Thread.Sleep(4000);
                    }
                    Log.WriteLogFile("rpc::WOL : magicP send to ip " + sBcastAddress + "port " + bcData.GetPort().ToString());
                }
                catch (SocketException ex)
                {
                    Log.WriteLogFile("rpc::WOL : Error: while broadcast to " + sBcastAddress);
                    Log.WriteLogFile("rpc::WOL : SocketException caught while broadcasting.");
                    Log.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                    Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
                }

                catch (Exception ex)
                {
                    Log.WriteLogFile("rpc::WOL : Error: while broadcast to " + sBcastAddress);
                    Log.WriteLogFile("rpc::WOL : Exception caught while broadcasting.");
                    Log.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                    Log.WriteLogFile("rpc::WOL : Message : " + ex.Message);
                }
            }

            sender.Close();
            Log.WriteLogFile("rpc::WOL : Broadcast completed.");
            return nRetVal;
        }
        /// <summary>
        /// Always returns SUCCESSFULL; problems surface only as exceptions.
        /// </summary>
        public int prepareMagicPacket()
        {
            int nRetVal = (int)enumWOLRetVal.SUCCESSFULL;
            int nDigits;
            byte[] macBytes;
            // WOL packet is the sequence of FF FF FF FF FF FF followed by sixteen repetitions of the target computer's 48-bit
            // mac address.  This sequence is contrained within the UDP packet.

            // Sync Stream
            for (int i = 0; i < 6; i++)
                m_magicP[i] = 0xff;

            // Form a byte array out of the mac address.
            macBytes = new byte[6];
            // Each pass parses one two-character hex pair; for example, "1A" at index 2 gives byte
            // 0x1A. It writes that byte both to macBytes and to the first MAC copy at offsets
            // 6–11.
            for (int i = 0; i < 6; i++)
            {
                nDigits = System.Convert.ToInt32(m_sMacAddr.Substring(i * 2, 2), 16);
                m_magicP[i + 6] = macBytes[i] = (byte)nDigits;
            }

            // Repeat the mac address 16 times (as required).
            for (int i = 0; i < 15; i++)
            {
                // The first copy already sits at offset 6, so 15 more follow at offsets (i + 2) ×
                // 6, from 12 for i = 0 to 96 for i = 14, whose last byte lands at index 101.
                for (int j = 0; j < 6; j++)
                    m_magicP[(i + 2) * 6 + j] = macBytes[j];
            }

            return nRetVal;
        }
    }
    #endregion
}
