/*
 * Runs the viewer's side of host connection setup and remote printing inside the Browser window.
 * WebsockBrokerForRemotePrinting opens a new broker WebSocket (newWebSockBroker) and sends the
 * host a connect request. GentrateBestProxyUsingWebSocketCall then reads broker messages until one
 * gives a best proxy for App.hostdesc, and it stops early when HostlogoffState reports that the
 * host is logged out. InitializeRPCPrintFlow reads one printed file's details over
 * SocketCommunication in a fixed byte order, passes them to StartPrintEngine and closes the
 * window, while PrintImage prints a local file or opens it. initializeGeneralFlow tries LAN first,
 * falls back to WebSocket attempts bounded by proxyretrycount, and on reconnection repeats the
 * host handshake. State is shared through Browser fields and App statics, so these methods depend
 * on other code setting those values in the right order.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using ObriTo;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Timer = System.Threading.Timer;
using System.Drawing.Printing;
using System.Printing;
using System.Timers;
using System.Management;
using System.Collections;
using System.Linq.Expressions;
using System.Drawing.Drawing2D;

using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using System.Management.Instrumentation;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Globalization;
using System.Security.Cryptography;
using WebSocketClient;
using System.Windows.Automation;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Windows.Interop;

namespace ObbeZa
{
	public partial class Browser : Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Returns true only when brokerResponce parses as an FTBrokerResponse whose type is Error
        /// and whose desc is exactly the logged-out text; null, empty or unparsable input gives
        /// false. Both the try and its catch end in break, so the loop body runs at most once and
        /// only acts as a guard that skips the check when the broker is not connected.
        /// </summary>
        private bool HostlogoffState(string brokerResponce)
        {
            bool IsPropertyFoundInBrokerResponce = false;
            try
            {
                while (newWebSockBroker.isConnected)
                {
                    FTBrokerResponse InitialcheckvalOH = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(brokerResponce))
                        {
                            // A parse failure is swallowed and leaves InitialcheckvalOH null, so
                            // the checks below treat the input as not being an error.
                            InitialcheckvalOH = JsonConvert.DeserializeObject<FTBrokerResponse>(brokerResponce);
                        }
                    }
                    catch (Exception)
                    {
                       
                    }
                    try
                    {
                        // Every Error response is logged, but only the exact, case-sensitive desc
                        // text sets the result; any other error still returns false.
                        if (InitialcheckvalOH != null && InitialcheckvalOH.type == "Error")
                        {
                            RPCFTLog.WriteLogFile("brokerResponce : " + brokerResponce);
                            if(InitialcheckvalOH.desc=="Host is logged out state") {
                                RPCFTLog.WriteLogFile("Remote computer on logoff state");
                                IsPropertyFoundInBrokerResponce = true;
                            }
                        }
                        
                        break;
                    }
                    catch (Exception e)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + e.Message);
            }
            return IsPropertyFoundInBrokerResponce;
        }


        /// <summary>
        /// Reads broker messages until one of three exits: a bestproxy message whose hostdesc
        /// equals App.hostdesc (sets App.proxy and returns true), a logged-out error (sets
        /// IsHostLogOffState and returns false), or isConnected turning false. ReceiveDataForBroker
        /// sits outside the inner try, so an exception it throws leaves through the outer catch and
        /// gives false.
        /// </summary>
        private bool GentrateBestProxyUsingWebSocketCall()
        {
            RPCFTLog.WriteLogFile("GentrateBestProxyUsingWebSocketCall");
            bool BestProxyResponce = false;
            try
            {
                while (newWebSockBroker.isConnected)
                {
                    string BrokerData = newWebSockBroker.ReceiveDataForBroker();
                    // A logged-off host gets no proxy: the broker answers with its error instead,
                    // and initializeGeneralFlow stops asking on IsHostLogOffState.
                    IsHostLogOffState = HostlogoffState(BrokerData);
                    if (IsHostLogOffState)
                    {
                        break;
                    }
                    // Empty reads are skipped and the loop polls again, so the method returns only
                    // through one of its exits.
                    if (!string.IsNullOrEmpty(BrokerData))
                    {
                        try
                        {
                            var serializer = new JavaScriptSerializer();
                            // JavaScriptSerializer turns a JSON object into a dictionary that is
                            // enumerated as key/value pairs below; a payload that is not an object
                            // fails during that enumeration and lands in the catch, which logs it
                            // and keeps looping.
                            ICollection jsonResult = serializer.DeserializeObject(BrokerData) as ICollection;
                            string brokerType = string.Empty;
                            // Keys are compared case-insensitively through ToLower, and only the
                            // first key equal to type is used; its value is lowercased again for
                            // the switch.
                            foreach (KeyValuePair<string, object> data in jsonResult)
                            {
                                if (data.Key.ToLower() == "type")
                                {
                                    brokerType = data.Value.ToString();
                                    break;
                                }
                            }
                            if(!string.IsNullOrEmpty(brokerType))
                            {
                                switch (brokerType.ToLower())
                                {
                                    // host_details and connect messages are accepted and ignored,
                                    // and the loop reads the next message.
                                    case "host_details":
                                    case "connect":
                                        {
                                            break;
                                        }
                                    case "bestproxy":
                                        {
                                            string topicname = string.Empty;
                                            string getbestproxy = string.Empty;

                                            // If a key appears more than once, the last value read
                                            // wins.
                                            foreach (KeyValuePair<string, object> data in jsonResult)
                                            {
                                                if (data.Key.ToLower() == "hostdesc")
                                                {
                                                    topicname = data.Value.ToString();
                                                }
                                                else if(data.Key.ToLower() == "bestproxy")
                                                {
                                                    getbestproxy = data.Value.ToString();
                                                    // The proxy is written to RPCSettings.ini whenever
                                                    // the key is present, whether or not hostdesc
                                                    // matches this host.
                                                    IniFile settingsIni = new IniFile("RPCSettings.ini");
                                                    settingsIni.Write("Connected Best Proxy", getbestproxy, "General Settings");
                                                }
                                            }
                                            RPCFTLog.WriteLogFile("HD: " + topicname + " BP: " + getbestproxy);
                                            // Example:
                                            // {"type":"bestproxy","hostdesc":"H1","bestproxy":" p1
                                            // "} with App.hostdesc H1 sets App.proxy to p1
                                            // (trimmed) and returns true. With hostdesc H2 it only
                                            // logs, leaves the switch and waits for the next
                                            // message.
                                            if (!string.IsNullOrEmpty(topicname) && !string.IsNullOrEmpty(getbestproxy) && topicname == App.hostdesc)
                                            {
                                                RPCFTLog.WriteLogFile("Assigned BP: " + getbestproxy);
                                                App.proxy = getbestproxy.Trim();
                                                BestProxyResponce = true;
                                                return BestProxyResponce;
                                            }
                                            break;
                                        }
                                    // Unknown types are logged and ignored, so reading continues.
                                    default:
                                        {
                                            RPCFTLog.WriteLogFile("Unknown type " + brokerType + " received from broker");
                                            break;
                                        }
                                }
                            } 
                            else
                            {
                                RPCFTLog.WriteLogFile("Empty/Non-Standard output from viewer broker call");
                            }
                        }
                        catch (Exception e)
                        {
                            RPCFTLog.WriteLogFile("writing HostList from viewer broker call: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + e.Message);
            }
            return BestProxyResponce;
        }

        /// <summary>
        /// Opens a fresh broker WebSocket for remote printing and asks the host to connect. It
        /// returns true only when the first broker read is non-empty and the connect message was
        /// sent. Proxy settings and URL parts come from RPCSettings.ini and App statics, and any
        /// exception is logged and becomes false.
        /// </summary>
        private bool WebsockBrokerForRemotePrinting()
        {
            bool ConnFlag = false;
            try
            {
                string finalurl = string.Empty;
                IniFile settingsIni = new IniFile("RPCSettings.ini");
                // IniFile.Read takes the key first and the section second, so this reads key
                // App.username from section AT and uses the value as the username query parameter.
                string hostAT = settingsIni.Read(App.username, "AT");
                string proxyIP = string.Empty;
                string httpPort = string.Empty;
                string proxyUserName = string.Empty;
                string proxyPassword = string.Empty;
                string proxyUri = string.Empty;
                string proxytype = settingsIni.Read("proxytype", "Proxy Settings");

                // Proxy details are read only when proxytype is 1 or 2. proxyUri stays empty when
                // no proxy IP is set, even if a port is, and that empty value is what reaches
                // RPCWebSocketClient.
                if (proxytype == "1" || proxytype == "2")
                {
                    proxyIP = settingsIni.Read("proxyip", "Proxy Settings");
                    httpPort = settingsIni.Read("proxyport", "Proxy Settings");
                    proxyUserName = settingsIni.Read("username", "Proxy Settings");
                    proxyPassword = settingsIni.Read("password", "Proxy Settings");
                    if (!string.IsNullOrEmpty(proxyIP))
                    {
                        proxyUri = "http://" + proxyIP + ":" + httpPort;
                    }
                }
                // The webSockProxy field keeps the same three values in the order URI, user name,
                // password.
                webSockProxy = new[] { proxyUri, proxyUserName, proxyPassword };
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
                }
				// Both branches build the same URLs, except that the helpdesk variant appends
				// helpdesk=yes.
				if (App.strProductname == "Helpdesk") {
                    // token_owner is left out when proxyTopic equals hostdesc, or when
                    // OwnerTopicID is empty or equals proxyTopic. Only in the remaining case is
                    // OwnerTopicID sent as token_owner. string.Compare returns 0 for equal
                    // strings.
                    if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        finalurl = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + hostAT + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                    else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        finalurl = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + hostAT + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                    else
                    {
                        finalurl = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + hostAT + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                } else { 
                    if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        finalurl = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + hostAT + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes";
                    }
                    else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        finalurl = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + hostAT + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes";
                    }
                    else
                    {
                        finalurl = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + hostAT + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes";
                    }
                }
                if (App.TestingLogEnable)
                {
                    // The token is masked as *** before the URL is logged. The empty check matters
                    // because string.Replace throws on an empty or null search value.
                    RPCFTLog.WriteLogFile(string.IsNullOrEmpty(App.token) ? finalurl : finalurl.Replace(App.token, "***"));
                }
                // Any earlier broker connection is closed and dropped first, so newWebSockBroker
                // always refers to the socket opened here.
                if (newWebSockBroker != null)
                {
                    if (newWebSockBroker.isConnected)
                    {
                        newWebSockBroker.CloseConnection();
                    }
                    newWebSockBroker = null;
                }

                newWebSockBroker = new RPCWebSocketClient(finalurl, proxyUri, proxyUserName, proxyPassword, true);
                // isConnected is set by hand here. HostlogoffState and
                // GentrateBestProxyUsingWebSocketCall loop on this flag and would not read at all
                // while it is false.
                newWebSockBroker.isConnected = true;
                // The first broker read acts as a handshake: an empty result leaves ConnFlag false
                // and nothing is sent.
                if (!string.IsNullOrEmpty(newWebSockBroker.ReceiveDataForBroker()))
                {
                    string connection_type = "4";
                    // The request is addressed to the host's machine ID and App.proxyTopic,
                    // carries App.hostdesc and sends conntype as the literal 4.
                    // GentrateBestProxyUsingWebSocketCall later accepts only a bestproxy reply
                    // carrying this same hostdesc.
                    string Host_data = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + App.hostMacID + "\",\"to_username\":\"" + App.proxyTopic + "\",message_details:{\"type\":\"connect\",\"hostdesc\":\"" + App.hostdesc + "\",\"conntype\":\"" + connection_type + "\"}}";
                    if (!newWebSockBroker.SendData(Host_data))
                    {
                        return false;
                    }
                    ConnFlag = true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Unable to connect to new broker: " + ex.ToString());
            }
            return ConnFlag;
        }

        /// <summary>
        /// Runs one remote print exchange over SocketCommunication. It sends the print command,
        /// reads the file name and the extra fields the host returns, starts the local print
        /// engine, sends the closing byte and shuts the WebSocket. Every path leaves the loop
        /// through a break, then pauses for two seconds and closes the window on the UI thread.
        /// </summary>
        public void InitializeRPCPrintFlow()
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    bool socketFlag = true;
                    // WebsockBrokerForRemotePrinting is called only when retryCount is above zero.
                    // On the first pass socketFlag stays true and no new broker connection is
                    // opened.
                    if (retryCount > 0)
                    {
                        socketFlag = WebsockBrokerForRemotePrinting();
                    }
                    if (!socketFlag)
                    {
                        retryCount++;
                        // After a failed connection, up to ten passes pause 100 ms and loop again;
                        // the eleventh failure shows a message and leaves the loop.
                        if (retryCount < 11)
                        {
                            System.Threading.Thread.Sleep(100);
                            // Progress is a WPF control, so its text is set through
                            // Dispatcher.Invoke, which waits until the update has run.
                            this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.DataBind), (MethodInvoker)delegate
                            {
                                Progress.Text = Properties.strings.Text_RetryingRemotePCprinting;
                            });
                            continue;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Aborted Retry as connection didn't succeed for continuous 10 tries.");
                            this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.DataBind), (MethodInvoker)delegate
                            {
                                System.Windows.MessageBox.Show(Properties.strings.Message_AbortedRemoteprintingpleasetryagain);
                            });
                            break;
                        }
                    }

                    // Called before the exchange below, which uses SocketCommunication.GetInstance
                    // for every read and write.
                    InitializeRPCPrintClientSocketForWebSocket(false);
                    this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.DataBind), (MethodInvoker)delegate
                    {
                        Progress.Text = Properties.strings.Text_ProcessingRemotePrint;
                    });

                    // Byte 54 is logged as RPC_HFT_CMD_PRINT. The host's reply is then read in a
                    // fixed order: a 4-byte name length, the name, an 8-byte file length, another
                    // 4-byte length, and a string logged as lmdFile.
                    byte[] Data = new byte[1];
                    Data[0] = Convert.ToByte(54);
                    SocketCommunication.GetInstance.Send(Data, 1, 0, false);
                    RPCFTLog.WriteLogFile("Sent RPC_HFT_CMD_PRINT from FT Viewer to FT Host");

                    byte[] FileNameArrblock = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref FileNameArrblock, 4, 0, 0, false);
                    // BitConverter uses the machine's byte order, which is little-endian on
                    // Windows, so a length of 9 arrives as 09 00 00 00. A negative length makes
                    // the array allocation below throw, and the general catch logs it.
                    int FileNameArrLen = BitConverter.ToInt32(FileNameArrblock, 0);
                    RPCFTLog.WriteLogFile("FileNameArrLen " + FileNameArrLen.ToString());

                    byte[] FileArrblock = new byte[FileNameArrLen];
                    SocketCommunication.GetInstance.Receive(ref FileArrblock, FileNameArrLen, 0, 0, false);
                    string FileName = System.Text.Encoding.UTF8.GetString(FileArrblock, 0, FileNameArrLen);
                    RPCFTLog.WriteLogFile("FileName " + FileName);

                    // Example: C:\docs\report.pdf gives extension pdf and PrintedFileName
                    // report.pdf. Forward slashes also count as separators. A name with no dot
                    // yields the whole string as its extension, because LastIndexOf returns -1.
                    string extension = FileName.Substring(FileName.LastIndexOf('.') + 1);
                    string PrintedFileName = FileName.Substring(FileName.Replace('/', '\\').TrimEnd('\\').LastIndexOf('\\') + 1);

                    byte[] fileLenblock = new byte[8];
                    SocketCommunication.GetInstance.Receive(ref fileLenblock, 8, 0, 0, false);
                    // fileLen and lmdFile are consumed from the stream and logged, but this method
                    // does not use them otherwise.
                    Int64 fileLen = BitConverter.ToInt64(fileLenblock, 0);
                    RPCFTLog.WriteLogFile("fileLen " + fileLen.ToString());

                    byte[] lmdFileArrblock = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref lmdFileArrblock, 4, 0, 0, false);
                    int lmdFileArrLen = BitConverter.ToInt32(lmdFileArrblock, 0);
                    RPCFTLog.WriteLogFile("lmdFileArrLen " + lmdFileArrLen.ToString());

                    byte[] lmdfileArrblock = new byte[lmdFileArrLen];
                    SocketCommunication.GetInstance.Receive(ref lmdfileArrblock, lmdFileArrLen, 0, 0, false);
                    string lmdFile = System.Text.Encoding.UTF8.GetString(lmdfileArrblock, 0, lmdFileArrLen);
                    RPCFTLog.WriteLogFile("lmdFile " + lmdFile);

                    RPCFTLog.WriteLogFile("Recived File from remote printer driver [" + PrintedFileName + "]Extension of file[" + extension + "]");

	                // An empty name, which happens only when FileName itself is empty, skips
	                // StartPrintEngine and shows an error, but the closing byte below is still
	                // sent.
	                if (!string.IsNullOrEmpty(PrintedFileName)) {
		                StartPrintEngine(extension, PrintedFileName);
	                }else {
		                RPCFTLog.WriteLogFile("Recived File from remote printer driver is empty - print failed closing FT window");
                        System.Windows.MessageBox.Show(Properties.strings.Message_UnabletoprintdocumentTryagain);
	                }

                    // Byte 55, logged as the close message, is sent on both outcomes, and the
                    // one-second sleep comes before the WebSocket is closed.
                    byte[] ReplyData = new byte[1];
                    ReplyData[0] = Convert.ToByte(55);
                    SocketCommunication.GetInstance.Send(ReplyData, 1, 0, false);
                    RPCFTLog.WriteLogFile("Sent message to close ");
                    System.Threading.Thread.Sleep(1000);
                    if (webSock != null && webSock.isConnected)
                    {
                        webSock.CloseConnection();
                    }
                }
                catch (SocketException ex)
                {
                    // A socket error closes the WebSocket and shows the failure text, and then the
                    // break after the catch ends the loop.
                    retryCount++;
                    if (webSock != null && webSock.isConnected)
                    {
                        webSock.CloseConnection();
                    }
                    RPCFTLog.WriteLogFile("Socket exception during printing: " + ex.ToString());
                    RPCFTLog.WriteLogFile("Retrying");
                    RPCFTLog.WriteLogFile("Aborted Retry as connection didn't succeed for continuous 10 tries.");
                    this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.DataBind), (MethodInvoker)delegate
                    {
						Progress.Text = Properties.strings.Text_RemotePrintingFailedTryagain;
					});
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("exception during printing: " + ex.ToString());
                }
                break;
            }
            // Both success and failure reach this point, so the last status text stays visible for
            // two seconds before the window closes.
            System.Threading.Thread.Sleep(2000);
            this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.DataBind), (MethodInvoker)delegate
            {
				Close();
            });
        }
       

        #region printer
        /// <summary>
        /// Prints a local file or opens it, based on per-host settings in the RPCPrinter section
        /// keyed by App.hostMacID. TIFF files are printed frame by frame through System.Drawing. On
        /// Windows 8 and above, other files are written into a print queue job, with PDFs first
        /// converted to XPS. On older systems, and when an exception occurs, the file is opened
        /// with its default shell handler instead.
        /// </summary>
        public void PrintImage(string strFilePath)
        {
            RPCFTLog.WriteLogFile("PrintImage = [" + strFilePath + "]");
            RPCFTLog.WriteLogFile("Printed File extension  [" + System.IO.Path.GetExtension(strFilePath) + "]");
            try
            {
                // The printer dialog is skipped only when DontShowPrintDailoge_<hostMacID> holds
                // something other than empty or 0. In that case App.bContinue is forced true and
                // the printer is read from DefaultPrinter.
                string dontShowDialog = new IniFile("RPCSettings.ini").Read("DontShowPrintDailoge_" + App.hostMacID, "RPCPrinter");
                if (string.IsNullOrEmpty(dontShowDialog) || dontShowDialog == "0")
                {
                    PrinterDailog printerDialog = new PrinterDailog();
                    printerDialog.ShowDialog();
                    RPCFTLog.WriteLogFile("Selected printer : With Dailog [" + App.SelectedPrinter + "]");
                }
                else
                {
                    try
                    {
                        App.bContinue = true;
                        App.SelectedPrinter = new IniFile("RPCSettings.ini").Read("DefaultPrinter", "RPCPrinter");
                        RPCFTLog.WriteLogFile("Default printer : Without Dailog [" + App.SelectedPrinter + "]");
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception in GetDefaultPrinter  [" + ex.ToString() + "]");
                    }
                }
                // After the dialog, App.bContinue and App.SelectedPrinter are used as they stand.
                // When bContinue is false, nothing is printed or opened.
                if (App.bContinue)
                {
                    string printDocument = new IniFile("RPCSettings.ini").Read("PrintDocument_" + App.hostMacID, "RPCPrinter");
                    string openDocument = new IniFile("RPCSettings.ini").Read("OpenDocument_" + App.hostMacID, "RPCPrinter");
                    // PrintDocument_ takes precedence over OpenDocument_ when both are 1. When
                    // neither is 1, App.P2LP and App.P2D keep their earlier values.
                    if (printDocument == "1")
                    {
                        App.P2LP = true;
                        App.P2D = false;
                    }
                    else if (openDocument == "1")
                    {
                        App.P2D = true;
                        App.P2LP = false;
                    }
                    if (App.P2LP)
                    {
                        if (!string.IsNullOrEmpty(App.SelectedPrinter))
                        {
                            // The extension is compared in lowercase, so .TIF and .Tiff also take
                            // this path.
                            if (System.IO.Path.GetExtension(strFilePath).ToLower() == ".tif" || System.IO.Path.GetExtension(strFilePath).ToLower() == ".tiff")
                            {
                                try
                                {
                                    // The image lives in the objPrintImage field because
                                    // objPrintDoc_PrintPage reads it, together with intPage, once
                                    // per page while pd.Print() runs.
                                    objPrintImage = System.Drawing.Image.FromFile(strFilePath);
                                    objDimension = new System.Drawing.Imaging.FrameDimension(Guid.Empty);
                                    System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                                    pd.PrinterSettings.PrinterName = App.SelectedPrinter;
                                    pd.PrintPage += new PrintPageEventHandler(objPrintDoc_PrintPage);
                                    // An unknown printer name makes PrinterSettings.IsValid false,
                                    // and then nothing is printed, opened or logged.
                                    if (pd.PrinterSettings.IsValid)
                                    {
                                        this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.DataBind), (MethodInvoker)delegate
                                        {
                                            Progress.Text = Properties.strings.Text_Startedthedocumentsprintingprocess;
                                        });
                                        pd.Print();
                                        RPCFTLog.WriteLogFile("[Rpc-Printing] Actual print started.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print TIF: " + ex.ToString());
                                    Process.Start(strFilePath);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Print-queue printing is used only on Windows 8 and above;
                                    // older systems open the file instead.
                                    if (App.IsWindows8andAbove())
                                    {
                                        byte[] printData = null;
                                        // Every PDF is converted into the same fixed rpc.xps path
                                        // under App.dataPath, and those XPS bytes become the job
                                        // data.
                                        string xpsPath = App.dataPath.TrimEnd('\\') + "\\RemotePC\\rpc.xps";
                                        if (System.IO.Path.GetExtension(strFilePath).ToLower() == ".pdf")
                                        {
                                            Spire.Pdf.PdfDocument pdfDocument = new Spire.Pdf.PdfDocument();
                                            pdfDocument.LoadFromFile(strFilePath.Trim());
                                            pdfDocument.SaveToFile(xpsPath, Spire.Pdf.FileFormat.XPS);
                                            pdfDocument.Close();
                                            printData = System.IO.File.ReadAllBytes(xpsPath);
                                        }
                                        else
                                        {
                                            // Non-PDF files are written to the job unchanged, as
                                            // the file's raw bytes.
                                            printData = System.IO.File.ReadAllBytes(strFilePath.Trim());
                                        }
                                        RPCFTLog.WriteLogFile("rpc xps path [" + strFilePath.Trim() + "]");
                                        // PrintServer with no arguments refers to the local print
                                        // server, and the queue is looked up by the selected
                                        // printer's name.
                                        PrintQueue printQueue = new PrintQueue(new PrintServer(), App.SelectedPrinter);
                                        using (PrintSystemJobInfo printJob = printQueue.AddJob())
                                        {
                                            using (Stream jobStream = printJob.JobStream)
                                            {
                                                jobStream.Write(printData, 0, printData.Length);
                                            }
                                        }
                                        RPCFTLog.WriteLogFile("Before open the printed pdf file with default viewer" + strFilePath.Trim());
                                    }
                                    else
                                    {
                                        RPCFTLog.WriteLogFile("Opening the printed file since current OS is Windows 7 and below [" + strFilePath.Trim() + "]");
                                        new Process { StartInfo = { FileName = strFilePath.Trim() } }.Start();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print: " + ex.ToString() + Environment.NewLine + "Opening file to be printed...");
                                    new Process { StartInfo = { FileName = strFilePath.Trim() } }.Start();
                                }
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("No Printer Selected");
                        }
                    }
                    else if (App.P2D)
                    {
                        RPCFTLog.WriteLogFile("User selected Open Document Option, printed file opened with default viewer");
                        new Process { StartInfo = { FileName = strFilePath.Trim() } }.Start();
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("User closed printerDailog without selecting any option");
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in PrintImage: " + ex.ToString());
                // Any failure outside the inner catches still opens the file, so it is shown to
                // the user either way.
                new Process { StartInfo = { FileName = strFilePath.Trim() } }.Start();
            }
        }

        /// <summary>
        /// Hands Filename to Process.Start, which opens it with the program the shell has
        /// registered for its type.
        /// </summary>
        public static void Openpdf(string Filename)
        {
            Process.Start(Filename);
        }

        /// <summary>
        /// Prints one TIFF frame per PrintPage call: it selects frame intPage, advances intPage,
        /// draws at the page origin and requests another page while frames remain. Example with 3
        /// frames and intPage starting at 0: calls print frames 0, 1 and 2, and after the third,
        /// intPage is 3, which is not below 3, so HasMorePages becomes false.
        /// </summary>
        private void objPrintDoc_PrintPage(object sender, PrintPageEventArgs ev)
        {
            objPrintImage.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, intPage);
            intPage++;
            ev.Graphics.DrawImage(objPrintImage, 0, 0);
            if (intPage < objPrintImage.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page))
            {
                ev.HasMorePages = true;
            }
            else
            {
                ev.HasMorePages = false;
                RPCFTLog.WriteLogFile("[Rpc-Printing] Tiff Image last page executed.");
            }
        }
        #endregion

        /// <summary>
        /// Returns true if a WebClient can open a stream to a fixed HTTP address and false on any
        /// exception. The stream is closed without being read, so only reachability is tested.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead("http://google.com"))
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets up the connection to the host. Unless connType is already the WebSocket type, it
        /// tries LAN first; without a LAN connection it makes WebSocket broker attempts bounded by
        /// proxyretrycount and ends the process if they fail. With reconection true, it first waits
        /// for internet access and, after a WebSocket success, repeats the host handshake and
        /// restarts the UDP pairing thread. Exceptions are logged and not rethrown.
        /// </summary>
        public void initializeGeneralFlow(bool reconection = false)
        {
            try
            {
                // proxyretrycount grows by one on each call and seeds the attempt counter below.
                // Example: when it becomes 1, counts 1 to 5 allow up to five passes; when it
                // becomes 5, only one pass is allowed.
                proxyretrycount = proxyretrycount + 1;
                bool result = true;
                App.suiteLaunch = true;
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("Suite Launch:");
                }
                IsLanConnSuccess = false;
                RPCFTLog.WriteLogFile("App.connType :" + App.connType.ToString());
                if (App.connType != Constants.HTTPS_HTML5_WEBSOCKET)
                {
                    LANFailed = false;
                    // BeginInvoke queues the button changes without waiting, so the LAN attempt
                    // starts right away.
                    this.Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                    {
                        viewerToHost.IsEnabled = false;
                        hostToViewer.IsEnabled = false;
                    });
                    try
                    {
                        LanConnection();
                    }
                    catch (Exception ex)
                    {
                        LANFailed = true;
                        IsLanConnSuccess = false;
                        RPCFTLog.WriteLogFile("LAN Connection : Exception : " + ex?.Message);
                    }
                    // This wait has no timeout and nothing inside it changes the flags. It polls
                    // every 100 ms and relies on LanConnection or other code setting
                    // IsLanConnSuccess or LANFailed.
                    while (!LANFailed)
                    {
                        if (IsLanConnSuccess)
                        {
                            App.connType = Constants.OLD_CLIENT_HTTPS;
                            RPCFTLog.WriteLogFile("SuiteReconnect: false");
                            App.SuiteReconnect = false;
                            UpdateConnectionStatus("");
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    // A failed LAN attempt switches connType to WebSocket, so later calls skip the
                    // LAN step.
                    if (LANFailed)
                    {
                        App.connType = Constants.HTTPS_HTML5_WEBSOCKET;
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                        {
                            ReconnectionMessage.Text = "";
                        }
                        );
                    }
                }
                // On reconnection, reachability is checked every 10 seconds for at most 12 tries
                // (count 10000 to 120000, about two minutes). The flow continues with WebSocket
                // whether or not a check succeeded.
                if (reconection)
                {
                    result = false;
                    int count = 0;
                    IsWSConnSuccess = false;
                    while (!result && count < 120000)
                    {
                        count += 10000;
                        System.Threading.Thread.Sleep(10000);
                        result = CheckForInternetConnection();
                    }
                    // Clearing IsLanConnSuccess makes the WebSocket block below run after every
                    // reconnection.
                    IsLanConnSuccess = false;
                }

                if (!IsLanConnSuccess)
                {
                    int count = proxyretrycount;
                    // A host OS value of 2 gets at most one pass (count <= 1) and other hosts go
                    // up to count 5. The loop also stops when IsWSConnSuccess becomes true or
                    // IsHostLogOffState is set.
                    while (((count <= 5 && !IsWSConnSuccess && (hostos != "2")) || (count <= 1 && !IsWSConnSuccess && (hostos == "2")))&& !IsHostLogOffState)
                    {
                        // Each pass tries WebsockBroker twice with the same count. If both
                        // attempts fail, the UI thread shows the failure message, ends the session
                        // time when a session was started and kills the process, with the de-DE
                        // culture passing 1 instead of 0 to ShowMsgBox.
                        if (WebsockBroker(count))
                        {
                            RPCFTLog.WriteLogFile("initializeClientSocketForWebSocket 2");
                            initializeClientSocketForWebSocket(true);
                        }
                        else if (WebsockBroker(count))
                        {
                                RPCFTLog.WriteLogFile("initializeClientSocketForWebSocket 3");
                                initializeClientSocketForWebSocket(true);
                        }
                        else
                        {
                            this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                            {
                                Comments.Text = Properties.strings.Comments_NoNetworkConnection;
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            });
                            RPCFTLog.WriteLogFile("Communication Failed.");
                            App.SuiteReconnect = false;
                            WSFailed = true;
                            this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                            {
                                Window parentWindow = this;
                                if (IsStartSession && App.suiteLaunch)
                                {
                                    UpdateSessionEndTime(false);
                                }
                                if (System.Globalization.CultureInfo.CurrentCulture.Name != "de-DE")
                                {
                                    CommonUtilityFunctions.ShowMsgBox(parentWindow, Properties.strings.Text_Connectionfailedtryagain, 0, "RemotePC");
                                }
                                else
                                {
                                    CommonUtilityFunctions.ShowMsgBox(parentWindow, Properties.strings.Text_Connectionfailedtryagain, 1, "RemotePC");
                                }
                                System.Windows.Application.Current.Shutdown();
                                Process.GetCurrentProcess().Kill();
                            });
                        }
                        count++;
                    }
                    // This is reached without success when the attempt budget was already used up
                    // by earlier calls or the host is logged off. The same message and shutdown
                    // follow, and Environment.Exit(0) runs afterwards as well, including when the
                    // dispatcher call throws.
                    if (!IsWSConnSuccess)
                    {
                        RPCFTLog.WriteLogFile("Websocket Communication Failed with Host So Exit");
                        try
                        {
                            this.Dispatcher.Invoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                            {
                                Window parentWindow = this;
                                if (IsStartSession && App.suiteLaunch)
                                {
                                    UpdateSessionEndTime(false);
                                }
                                if (System.Globalization.CultureInfo.CurrentCulture.Name != "de-DE")
                                {
                                    CommonUtilityFunctions.ShowMsgBox(parentWindow, Properties.strings.Text_Connectionfailedtryagain, 0, "RemotePC");
                                }
                                else
                                {
                                    CommonUtilityFunctions.ShowMsgBox(parentWindow, Properties.strings.Text_Connectionfailedtryagain, 1, "RemotePC");
                                }
                                System.Windows.Application.Current.Shutdown();
                                Process.GetCurrentProcess().Kill();
                            });
                        }
                        catch (Exception ex)
                        {

                        }
                        Environment.Exit(0);
                    }
                    if (!IsWSConnSuccess)
                    {
                        this.Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                        {
                            ReconnectionMessage.Text = Properties.strings.ReconnectionMessage_Connectionfailed;
                        });
                    }
                    else
                    {
                        // After a reconnection the handshake is repeated in order: Authentication
                        // (skipped for the helpdesk variant), the version exchange, the OS type,
                        // and then the viewer name when a host version is known.
                        if (reconection)
                        {
                            if (App.strProductname != "Helpdesk") {
                                Authentication(true);
                            }
                            SendViewerVer_GetHostVer();
                            SendViewer_OSType();
                            if (App.hostVersion != "")
                            {
                                try
                                {
                                    string hostName = string.Empty;
                                    // The helpdesk variant reads key Assignme from the section
                                    // named after App.hostdesc, and others read Host Description
                                    // from RegSettings. settingsIni here is the class field.
                                    if (App.strProductname == "Helpdesk")
                                    {
                                        hostName = settingsIni.Read("Assignme", App.hostdesc);
                                    }
                                    else
                                    {
                                        hostName = settingsIni.Read("Host Description", "RegSettings");
                                    }
                                    // With m_iFTHostVersion 1 or higher, the name is sent as byte
                                    // 0x5A (logged as sending the viewer name), then a 4-byte
                                    // length passed through SwapInt32, then the UTF-8 bytes. An
                                    // empty name is replaced by the machine name, and the length
                                    // counts bytes, so a two-letter ASCII name sends 2.
                                    if (App.m_iFTHostVersion >= 1)
                                    {
                                        if (string.IsNullOrEmpty(hostName))
                                        {
                                            hostName = System.Environment.MachineName;
                                        }
                                        byte[] sendName = new byte[1];
                                        sendName[0] = 0x5A;
                                        string flag5 = settingsIni.Read("flag5", "RegSettings");
                                        string hostDesc = Convert.ToString(hostName);
                                        // When flag5 is 1, the stored name is treated as Base64 of
                                        // UTF-8 text and decoded; if the Base64 is invalid, the
                                        // stored text is kept as the name.
                                        if (flag5 == "1")
                                        {

                                            try
                                            {
                                                Byte[] dectext = Convert.FromBase64String(hostDesc);
                                                hostName = UTF8Encoding.UTF8.GetString(dectext);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        byte[] Name = UTF8Encoding.UTF8.GetBytes(hostName);

                                        byte[] lpNameSize = BitConverter.GetBytes(SwapInt32(Name.Length));
                                        SocketCommunication.GetInstance.Send(sendName, 1, 0, false);
                                        SocketCommunication.GetInstance.Send(lpNameSize, 4, 0, false);
                                        SocketCommunication.GetInstance.Send(Name, Name.Length, 0, false);

                                        RPCFTLog.WriteLogFile("FT-Initiator : Sending Viewer Name : " + hostName);
                                        // A second connection is started only when the dual-engine
                                        // version check passes, Flag_NeedWebSock2 is set and the
                                        // second connection is not already up. Byte 0xE7 is sent
                                        // before StartParallel_SecTCPConnection.
                                        if (VersionCheckForDualEngine() >= 0 && Flag_NeedWebSock2 && !SocketCommunication.GetInstance.checkIfConnectedForCon2())
                                        {
                                            byte[] RetConnNum = new byte[1];
                                            RetConnNum[0] = Convert.ToByte(0xE7);
                                            SocketCommunication.GetInstance.Send(RetConnNum, 1, 0, false);
                                            StartParallel_SecTCPConnection();
                                        }

                                        // startresumefunctionality is set only after the name was
                                        // sent. When hostVersion is empty or below 1, it keeps its
                                        // earlier value.
                                        startresumefunctionality = true;
                                        RPCFTLog.WriteLogFile("Resume True");

                                    }
                                }
                                catch (ArgumentOutOfRangeException ex)
                                {
                                    RPCFTLog.WriteLogFile("FT-Initiator : ArgumentOutOfRangeException SendViewerName : " + ex);
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("FT-Initiator : Exception SendViewerName : " + ex);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("FT-Initiator : App.hostVersion is Empty 2");
                            }

                            // Any UDP pairing thread still running is aborted before a new STA
                            // thread runs SendUDPLocalPairInfo(0), so this method leaves only one
                            // of them running.
                            if (VersionCheckForUdpSupport())
                            {
                                if (SendUDPLocalPairInfoThread != null && SendUDPLocalPairInfoThread.IsAlive)
                                {
                                    SendUDPLocalPairInfoThread.Abort();
                                }
                                SendUDPLocalPairInfoThread = new System.Threading.Thread(() => { SendUDPLocalPairInfo(0); });
                                SendUDPLocalPairInfoThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                SendUDPLocalPairInfoThread.Start();
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("FT-Initiator : reconection is false");
                        }
                        this.Dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority.Normal), (MethodInvoker)delegate
                        {
                            ReconnectionMessage.Text = "";
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ initializeGeneralFlow : " + ex);
            }
        }

        #region Window Showing Methods

        /// <summary>
        /// Copies a struct into a byte array of Marshal.SizeOf bytes through a temporary unmanaged
        /// buffer, which is freed after the copy. obj must be a type Marshal can lay out, otherwise
        /// SizeOf throws.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            Type objectType = obj.GetType();
            int Size = Marshal.SizeOf(obj);
            byte[] pInvokeBlock = new byte[Size];
            IntPtr ptr = Marshal.AllocHGlobal(Size);
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, pInvokeBlock, 0, Size);
            Marshal.FreeHGlobal(ptr);
            return pInvokeBlock;
        }

        /// <summary>
        /// Fills obj from buffer in two steps. PtrToStructure copies the first SizeOf(HtoVStruct)
        /// bytes, so buffer must be at least that long. Then m_name, lsize and m_FullPath are
        /// re-read as UTF-8 from byte offsets 4, 260 and 536, with NUL characters trimmed from both
        /// ends. Failures are only logged and leave obj with whatever was already assigned.
        /// </summary>
        public static void DeSerialize(byte[] buffer, ref HtoVStruct obj)
        {
            try
            {
                int Size = Marshal.SizeOf(typeof(HtoVStruct));
                IntPtr ptr = Marshal.AllocHGlobal(Size);
                Marshal.Copy(buffer, 0, ptr, Size);
                obj = (HtoVStruct)Marshal.PtrToStructure(ptr, obj.GetType());


                byte[] name = new byte[VER_SUITE_SINGLEUSERTS];
                // The number of bytes copied is the length of the string PtrToStructure just
                // produced, and the target is a VER_SUITE_SINGLEUSERTS-sized array. A count beyond
                // that size or past the end of buffer makes BlockCopy throw into the catch.
                Buffer.BlockCopy(buffer, 4, name, 0, obj.m_name.Length);
                obj.m_name = UTF8Encoding.UTF8.GetString(name).Trim('\0');

                byte[] fullpath = new byte[VER_SUITE_SINGLEUSERTS];
                Buffer.BlockCopy(buffer, 536, fullpath, 0, obj.m_FullPath.Length);
                obj.m_FullPath = UTF8Encoding.UTF8.GetString(fullpath).Trim('\0');

                byte[] lsize = new byte[VER_SUITE_SINGLEUSERTS];
                Buffer.BlockCopy(buffer, 260, lsize, 0, obj.lsize.Length);
                obj.lsize = UTF8Encoding.UTF8.GetString(lsize).Trim('\0');

                Marshal.FreeHGlobal(ptr);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("FT-Initiator : exception  " + ex.ToString());
            }
        }

        #endregion
	}
}
