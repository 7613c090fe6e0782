using System;
using System.Collections.Generic;
using System.Net;

namespace ObriTo
{
    internal class CBroadCastData
    {
        private bool m_bPublicDmn;
        private int m_nPort;
        private List<string> m_sBCastLst;

        #region  Local network address list

        private int load_local_broadcast_address_list()
        {
            int nRet = 1;

            string sHostName = String.Empty;

            //Get the hostname.

            try
            {
                sHostName = System.Net.Dns.GetHostName();
                RPCSuiteLog.WriteLogFile("rpc::WOL : Computer name : " + sHostName);
            }
            catch (System.Net.Sockets.SocketException se)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + se.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + se.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }
            try
            {
                //Get the host address of its ip.

                IPAddress[] aIPAddrr = Dns.GetHostEntry(sHostName).AddressList;
                
                string sBCastIP = string.Empty;

                foreach (IPAddress oIn in aIPAddrr)
                {
                    if (oIn.AddressFamily.ToString() == "InterNetwork")
                    {
                        sBCastIP = string.Empty;
                        sBCastIP = oIn.ToString();
                        RPCSuiteLog.WriteLogFile("rpc::WOL : IP Address : " + sBCastIP);

                        if (sBCastIP.Length > 0)
                        {
                            string sIp = sBCastIP.Substring(0, sBCastIP.LastIndexOf('.'));
                            m_sBCastLst.Add(sIp + "." + "255");
                            m_sBCastLst.Add(sIp + "." + "127");
                            RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast Address : " + sIp + "." + "255");
                            RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast Address : " + sIp + "." + "127");
                        }

                    }
                }

            }
            catch (ArgumentNullException ae)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ae.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ae.Message);
            }
            catch (ArgumentOutOfRangeException ae)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentOutOfRangeException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ae.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ae.Message);
            }
            catch (System.Net.Sockets.SocketException se)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : SocketException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + se.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + se.Message);
            }
            catch (ArgumentException ae)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : ArgumentNullException caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ae.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ae.Message);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Exception caught!!!");
                RPCSuiteLog.WriteLogFile("rpc::WOL : Source  : " + ex.Source);
                RPCSuiteLog.WriteLogFile("rpc::WOL : Message : " + ex.Message);
            }

            return nRet;
        }

        #endregion Local network address list

        #region Constructor
        public CBroadCastData(int nPort = 9, bool bPbDmn = false, string sDmnName = "0")
        {
            m_nPort = nPort;
            m_bPublicDmn = bPbDmn;
            m_sBCastLst = new List<string>();

            if (bPbDmn && sDmnName != "0")
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast to public domain");
                m_sBCastLst.Add(sDmnName);
            }

            if (!m_bPublicDmn)
            {
                RPCSuiteLog.WriteLogFile("rpc::WOL : Broadcast to local network");
                load_local_broadcast_address_list();
            }
        }
        #endregion Constructor

        #region Methods

        public void AddIPAddress(string sIPAddr)
        {
            m_sBCastLst.Add(sIPAddr);
        }

        public List<string> GetList()
        {
            List<string> sBcastList = new List<string>();

            foreach (string ipaddr in m_sBCastLst)
            {
                sBcastList.Add(ipaddr);
            }
            return sBcastList;
        }

        public int GetPort()
        {
            return m_nPort;
        }

        public void SetPort(int nPort)
        {
            m_nPort = nPort;
        }

        #endregion Methods
    }
}
