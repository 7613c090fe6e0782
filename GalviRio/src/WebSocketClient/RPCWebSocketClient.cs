/*
 * Wraps a websocket-sharp client that connects during construction over TLS 1.2, optionally
 * through a proxy, and rejects any server certificate with policy errors while signalling a named
 * system event. Incoming messages arrive on websocket-sharp's event thread. There, control texts
 * flip the public isConnected and isTokenInvalid flags, pings set isPingRevd, and payloads go to
 * in-memory queues guarded by one shared lock object. Callers then poll those queues on their own
 * thread through the blocking receive methods, which return sentinel strings when the flags show
 * the link is gone. Sends go straight to the socket and surface failures as SocketException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace WebSocketClient
{
    public class RPCWebSocketClient
    {
        private WebSocket ws;
        /// <summary>
        /// Lock object shared by the message handlers and the receive methods for both queues; it
        /// is created in the constructor together with them.
        /// </summary>
        private object _handle;

        /// <summary>
        /// Filled only by the handler that the isBroker-false constructor installs; it holds
        /// message bytes exactly as received, without unzipping.
        /// </summary>
        private Queue<byte[]> _binaryMessageQueue;
        /// <summary>
        /// Receives unzipped binary messages and unmatched text messages in arrival order;
        /// RecieveDataAsString drains it.
        /// </summary>
        private Queue<String> _textMessageQueue;

        /// <summary>
        /// Raised with a null sender and null args when a text message carries error_code 404.
        /// </summary>
        public event EventHandler onDisconnected;

        /// <summary>
        /// Set by OnOpen or by a success_code 202 message; cleared by close, error, a 404 or
        /// invalid-token message, and CloseConnection.
        /// </summary>
        public bool isConnected;
        public bool isTokenInvalid;

        /// <summary>
        /// Together with pingNotRevdCounter this forms a handshake between the event thread and
        /// RecieveDataAsString, which clears the flag and resets the counter whenever it finds the
        /// flag set.
        /// </summary>
        public bool isPingRevd;
        public int pingNotRevdCounter;
        /// <summary>Set when a server certificate was refused; the program's App reads it.</summary>
        public static bool bCertfailed;
        /// <summary>
        /// The named event a refused certificate signals. ObriTo listens on this default; a program
        /// whose listener waits on another name sets it at start.
        /// </summary>
        public static string CertErrorEventName = "Global\\LogoutforcertError";
        /// <summary>
        /// A more lenient check than ValidateServerCertificate: on chain errors it accepts a
        /// self-signed certificate whose chain status is an untrusted root. It rejects any other
        /// failing chain status, and any policy error that lacks the chain flag, such as a name
        /// mismatch.
        /// </summary>
        static bool CertificateValidationCallBack( object sender,System.Security.Cryptography.X509Certificates.X509Certificate certificate,System.Security.Cryptography.X509Certificates.X509Chain chain,System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        // A subject equal to the issuer marks a self-signed certificate; its
                        // UntrustedRoot status is logged and skipped rather than rejected.
                        if ((certificate.Subject == certificate.Issuer) && (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            ObriTo.RPCSuiteLog.WriteLogFile("RPC : Certificate Validation : WS: Self-signed certificates with an untrusted root are valid. ");
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                ObriTo.RPCSuiteLog.WriteLogFile("RPC : Certificate Validation : WS:  the certificate is invalid ");
                                return false;
                            }
                        }
                    }
                }
                // Reached when no chain status rejected the certificate, including when the chain
                // or its status list is null.
                return true;
            }
            else
            {
                // In all other cases, return false.
                ObriTo.RPCSuiteLog.WriteLogFile("RPC : Certificate Validation : WS : If there are errors in the certificate chain, look at each error to determine the cause. ");
                return false;
            }
        }

        /// <summary>
        /// This is the callback installed by the constructor: any policy error rejects the
        /// certificate, marks the certificate as failed (bCertfailed) and signals a machine-wide named event so other
        /// listeners can react.
        /// </summary>
        public static bool ValidateServerCertificate(
              object sender,
              System.Security.Cryptography.X509Certificates.X509Certificate certificate,
              System.Security.Cryptography.X509Certificates.X509Chain chain,
              System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                    return true;

                // The flag is static, so it is shared by every client instance, and nothing in
                // this class clears it.
                bCertfailed = true;

                ObriTo.RPCSuiteLog.WriteLogFile("Certificate validation error - RPCWebC");

                System.Threading.EventWaitHandle e1;
                // Opens or creates the named event in manual-reset mode, so after Set it stays
                // signalled until a listener resets it; a listener that starts waiting later still
                // sees it.
                e1 = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, CertErrorEventName);

                e1.Set();

                return false;
            }
            catch (Exception ex)
            {
            }
            // An exception while signalling also rejects the certificate, so this path never
            // accepts a connection.
            return false;
        }
        public RPCWebSocketClient(string url,string urlProxy, string username, string password)
        {
            SslProtocols sslProtocal = SslProtocols.Tls12;

            // This sets the process-wide ServicePointManager callback, so HTTPS requests made
            // through .NET's ServicePoint stack anywhere in the process are also checked by
            // ValidateServerCertificate; each new client assigns it again.
            System.Net.ServicePointManager.ServerCertificateValidationCallback
     = new System.Net.Security.RemoteCertificateValidationCallback(RPCWebSocketClient.ValidateServerCertificate);
            
            ws = new WebSocket(url);
            
            if (ws != null)
            {
                _handle = new object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;
                // Makes websocket-sharp raise OnMessage for pings; that is how isPingRevd gets set
                // for the ping watchdog in RecieveDataAsString.
                ws.EmitOnPing = true; 

                // The queues are created before Connect, so they exist before any message can
                // reach a handler.
                _binaryMessageQueue = new Queue<byte[]>();
                _textMessageQueue = new Queue<string>();

               
                // Restricts the handshake to TLS 1.2 only.
                ws.SslConfiguration.EnabledSslProtocols = sslProtocal;
                ws.SslConfiguration.ServerCertificateValidationCallback = RPCWebSocketClient.ValidateServerCertificate;

                // A null proxy connects directly; any non-null value, even an empty string, goes
                // to SetProxy.
                if ((urlProxy != null))
                {
                    ws.SetProxy(urlProxy, username, password);
                }

                // A successful connect raises OnOpen, which sets isConnected; a failed connect
                // leaves isConnected at its default false.
                ws.Connect();

                // Pauses 50 ms before returning, so any message handled in that window has already
                // updated the flags when the caller reads them.
                Thread.Sleep(50);
            }
            else
            {
                isConnected = false;
            }
        }

        /// <summary>
        /// Closing clears isConnected, which makes a waiting RecieveDataAsString return
        /// "ConnectionClosed".
        /// </summary>
        private void ws_OnClose(object sender, CloseEventArgs e)
        {
            isConnected = false;
        }

        /// <summary>
        /// An error is treated like a close; the error details in e are not logged.
        /// </summary>
        private void ws_OnError(object sender, ErrorEventArgs e)
        {

            isConnected = false;
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, which marks the end of the source; each
        /// pass writes only the bytes actually read.
        /// </summary>
        public static void CopyTo(System.IO.Stream src, System.IO.Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Decompresses a GZip payload and decodes it as UTF-8. Input that is not valid GZip
        /// throws, and ws_OnMessage catches and logs that exception.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {

            using (var msi = new System.IO.MemoryStream(bytes))
            using (var mso = new System.IO.MemoryStream())
            {
                using (var gs = new System.IO.Compression.GZipStream(msi, System.IO.Compression.CompressionMode.Decompress))
                {
                    // The GZipStream wraps only msi, so disposing it leaves mso readable for
                    // ToArray.
                    CopyTo(gs, mso);
                }
                return System.Text.Encoding.UTF8.GetString(mso.ToArray());
            }
        }

        /// <summary>
        /// Binary frames are zipped text and join the text queue, not the binary queue. Text frames
        /// are matched by substring in a fixed order, so a message containing both
        /// "success_code":"202" and "invalid token" counts as a connect acknowledgement. Only
        /// unmatched text is queued for the caller.
        /// </summary>
        private void ws_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                lock (_handle)
                {
                    try
                    {
                        if (e.RawData != null)
                        {
                            string resp = string.Empty;
                            resp = Unzip(e.RawData);

                            // An empty decompressed payload is dropped rather than queued.
                            if (!string.IsNullOrEmpty(resp))
                            {
                                this._textMessageQueue.Enqueue(resp);
                                resp = null;
                            }
                        }
                        else
                        {
                            ObriTo.RPCSuiteLog.WriteLogFile("e.Rawdata is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        ObriTo.RPCSuiteLog.WriteLogFile("exception: " + ex.ToString());
                    }
                }
            }
            else if (e.IsText)
            {
                // Matching runs on the raw JSON text, so the key and value must appear exactly as
                // "success_code":"202", with no spaces.
                if (e.Data.Contains("\"success_code\":\"202\""))
                    this.isConnected = true;
                else if (e.Data.Contains("\"error_code\":\"404\""))
                {
                    this.isConnected = false;
                    try
                    {
                        // With no subscriber the event is null and invoking it throws; that
                        // exception is caught and logged here.
                        onDisconnected(null, null);
                    }
                    catch(Exception exc)
                    {
                        ObriTo.RPCSuiteLog.WriteLogFile("Exception in ws_OnMessage.... "+exc.ToString());
                    }
                }
                else if (e.Data.Contains("invalid token"))
                {
                    ObriTo.RPCSuiteLog.WriteLogFile("Websocket client connection failed: " + e.Data.ToString());
                    
                    // This class never clears isTokenInvalid, so a caller can tell a rejected
                    // token from an ordinary disconnect.
                    this.isTokenInvalid = true;
                    this.isConnected = false;
                }
                else
                {
                    lock (_handle)
                    {
                        _textMessageQueue.Enqueue(e.Data);
                    }
                }
            }
            else if(e.IsPing)
            {
                // Only a flag; RecieveDataAsString turns it into the watchdog reset.
                this.isPingRevd = true;
            }
        }

        private void ws_OnOpen(object sender, EventArgs e)
        {
            this.isConnected = true;
        }

        /// <summary>
        /// Polls every 200 ms with no timeout and no connection check, so it waits until a binary
        /// message arrives; only the isBroker-false constructor's handler fills this queue.
        /// </summary>
        public byte[] RecieveDataAsBinary()
        {
            while (!(_binaryMessageQueue.Count > 0))
            {
                Thread.Sleep(200);
            }

            return _binaryMessageQueue.Dequeue();
        }

        /// <summary>
        /// Polls every 100 ms. While the queue is empty it returns "ConnectionClosed" once
        /// isConnected is false, and "Ping Failed..." once the ping counter passes 1200. A message
        /// already queued is returned first, even after the connection has dropped.
        /// </summary>
        public string RecieveDataAsString()
        {

            while (!(_textMessageQueue.Count > 0))
            {
                if (this.isConnected == false)
                    return "ConnectionClosed";

                if (this.isPingRevd)
                {
                    this.isPingRevd = false;
                    this.pingNotRevdCounter = 0;
                }
                else
                {
                    this.pingNotRevdCounter += 1;

                    // Each empty poll without a ping adds one, so at 100 ms per poll, 1201 polls
                    // in a row is roughly 120 seconds without a ping. The counter is a field that
                    // only a ping resets, so waits across separate calls add up.
                    if(this.pingNotRevdCounter > (1200))
                    {
                        return "Ping Failed...";
                    }
                }
                
                Thread.Sleep(100);
            }

            if (_textMessageQueue != null)
            {
                lock (_handle)
                {
                    return _textMessageQueue.Dequeue();
                }
            }
            else
            {
                return "Reconnect....";
            }
        }

        /// <summary>
        /// Null input is logged and reported as false. A send that throws is logged with the
        /// socket's ReadyState and rethrown as a new SocketException, so callers must handle both a
        /// false result and an exception.
        /// </summary>
        public bool SendData(string strData)
        {
            if (strData == null)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("Send: strData is null");
                return false;
            }

            try
            {
                ws.Send(strData);
            }
            catch (Exception ex)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("Send Failed... readyState of socket is "+ws.ReadyState.ToString());
                throw new SocketException();
            }

            return true;
        }

        /// <summary>
        /// Binary counterpart, with the same null and failure handling as the string overload.
        /// </summary>
        public bool SendData(byte[] byteData)
        {
            if (byteData == null)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("Send: byteData is null");
                return false;
            }
            try
            {
                ws.Send(byteData);
            }
            catch (Exception ex)
            {
                ObriTo.RPCSuiteLog.WriteLogFile("Send Failed... readyState of socket is " + ws.ReadyState.ToString());
                throw new SocketException();
            }
            return true;
        }

        public void CloseConnection()
        {
            ws.Close();
            // Clears the flag here directly, whether or not OnClose has run yet.
            isConnected = false;
        }

        /// <summary>
        /// isBroker false: the connection carries a file transfer, whose binary messages are the
        /// host's own bytes and go to the binary queue for RecieveDataAsBinary; a broker's binary
        /// messages are zipped text, as for the other constructor.
        /// </summary>
        public RPCWebSocketClient(string url, string urlProxy, string username, string password, bool isBroker) : this(url, urlProxy, username, password)
        {
            // The base constructor has already connected, so messages delivered before this swap
            // went through ws_OnMessage; the replacement handler applies only from here on.
            if (!isBroker && ws != null)
            {
                ws.OnMessage -= ws_OnMessage;
                ws.OnMessage += (sender, e) =>
                {
                    if (e.IsBinary)
                    {
                        lock (_handle)
                        {
                            // Raw bytes are queued as received, without Unzip.
                            _binaryMessageQueue.Enqueue(e.RawData);
                        }
                    }
                    else
                    {
                        // Text and ping messages still go through ws_OnMessage, so the connection
                        // flags and text queue behave as they do for a broker.
                        ws_OnMessage(sender, e);
                    }
                };
            }
        }

        /// <summary>
        /// Blocks until the broker's next text message arrives, as RecieveDataAsString does; returns an
        /// empty string when the socket is not open (the caller sets isConnected itself) or closes, or
        /// when no ping is seen for about two minutes.
        /// </summary>
        public string ReceiveDataForBroker()
        {
            // Checks the socket's own ReadyState rather than isConnected, so it returns at once
            // when the socket is not open, even if isConnected was never cleared.
            if (ws.ReadyState != WebSocketState.Open)
            {
                return string.Empty;
            }
            string strData = RecieveDataAsString();
            // Both wait-ending strings become empty, so callers test a single value.
            if (strData == "ConnectionClosed" || strData == "Ping Failed...")
            {
                return string.Empty;
            }
            return strData;
        }

    }
}
