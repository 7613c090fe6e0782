using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ObbeZa;
using WebSocketClient;
using WebSocketClient_Con2;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace ObbeZa.Tests
{
    [Collection("SocketCommunication")]
    public class RelayTransportTests
    {
        /// <summary>
        /// The host behind the relay, as a peer on 127.0.0.1: after a request (command, 4-byte count,
        /// UTF-8 path; one binary message each) it answers with the number of bytes it got, as an int cut
        /// into two binary messages.
        /// </summary>
        public class Host : WebSocketBehavior
        {
            private readonly List<byte> request = new List<byte>();

            protected override void OnMessage(MessageEventArgs e)
            {
                request.AddRange(e.RawData);
                if (request.Count >= 5 && request.Count == 5 + BitConverter.ToInt32(request.ToArray(), 1))
                {
                    byte[] answer = BitConverter.GetBytes(request.Count);
                    Send(new byte[] { answer[0], answer[1] });
                    Send(new byte[] { answer[2], answer[3] });
                    request.Clear();
                }
            }
        }

        [Fact]
        public void A_request_over_the_relay_reaches_the_host_on_either_connection_and_its_answer_comes_back_whole()
        {
            string url;
            WebSocketServer relay = StartRelay(out url);
            // The window's two transfer connections (Browser.initializeClientSocketForWebSocket, StartParallel_SecTCPConnection).
            RPCWebSocketClient webSock = new RPCWebSocketClient(url, null, null, null, false);
            RPCWebSocketClient_Con2 webSock2 = new RPCWebSocketClient_Con2(url + "&con=2", null, null, null);
            try
            {
                Assert.True(webSock.isConnected);
                Assert.True(webSock2.isConnected_Con2);
                SocketCommunication.GetInstance.SetWebSocketObject(webSock);
                SocketCommunication.GetInstance.SetWebSocketObject(webSock2);

                Task<int[]> exchange = Task.Run(() => new[] { Request(0, "C:\\Users"), Request(1, "D:\\é\\data.bin") });

                Assert.True(exchange.Wait(10000), "no answer came back over the relay");
                Assert.Equal(5 + Encoding.UTF8.GetByteCount("C:\\Users"), exchange.Result[0]);
                Assert.Equal(5 + Encoding.UTF8.GetByteCount("D:\\é\\data.bin"), exchange.Result[1]);
            }
            finally
            {
                SocketCommunication.GetInstance.SetWebSocketObject((RPCWebSocketClient)null);
                SocketCommunication.GetInstance.SetWebSocketObject((RPCWebSocketClient_Con2)null);
                webSock.CloseConnection();
                webSock2.CloseConnection();
                StopRelay(relay);
            }
        }

        [Fact]
        public void A_read_waiting_on_the_relay_fails_as_a_closed_socket_does_when_the_link_goes()
        {
            string url;
            WebSocketServer relay = StartRelay(out url);
            RPCWebSocketClient webSock = new RPCWebSocketClient(url, null, null, null, false);
            try
            {
                Assert.True(webSock.isConnected);
                SocketCommunication.GetInstance.SetWebSocketObject(webSock);
                // Waits for an answer the host never sends, as a transfer waits for the next chunk.
                Task read = Task.Run(() =>
                {
                    byte[] answer = new byte[4];
                    SocketCommunication.GetInstance.Receive(ref answer, 4, -1, 0);
                });
                Assert.NotSame(read, Task.WhenAny(read, Task.Delay(1000)).Result);
                // The window's checks of the link (e.g. before opening a remote folder) see the relay link.
                Assert.True(SocketCommunication.GetInstance.CheckIfConnected());
                relay.Stop();

                // The retry loops catch a SocketException and reconnect; a read that kept waiting would never get there.
                Assert.Same(read, Task.WhenAny(read, Task.Delay(10000)).Result);
                Assert.IsAssignableFrom<SocketException>(read.Exception.InnerException);
                Assert.False(SocketCommunication.GetInstance.CheckIfConnected());
            }
            finally
            {
                SocketCommunication.GetInstance.SetWebSocketObject((RPCWebSocketClient)null);
                webSock.CloseConnection();
                StopRelay(relay);
            }
        }

        [Fact]
        public void The_client_refuses_a_relay_whose_certificate_it_does_not_trust()
        {
            string url;
            WebSocketServer relay = StartRelay(out url, false);
            RPCWebSocketClient webSock = new RPCWebSocketClient(url, null, null, null, false);
            try
            {
                Assert.False(webSock.isConnected);
            }
            finally
            {
                webSock.CloseConnection();
                StopRelay(relay);
            }
        }

        // Mono's TLS reads the user's trusted roots from this folder, one PEM file named by the subject hash.
        private static readonly string TrustedRelayCertificate = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust", "88d0bdcb.0");

        /// <summary>The relay on 127.0.0.1, reached over TLS 1.2 only (wss), with Host behind it; the client
        /// validates its certificate, which this user trusts while the relay runs unless trusted is false.</summary>
        private static WebSocketServer StartRelay(out string url, bool trusted = true)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            WebSocketServer relay = new WebSocketServer(IPAddress.Loopback, port, true);
            relay.SslConfiguration.ServerCertificate = SelfSignedCertificate();
            if (trusted)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(TrustedRelayCertificate));
                File.WriteAllText(TrustedRelayCertificate, "-----BEGIN CERTIFICATE-----\n"
                    + Convert.ToBase64String(relay.SslConfiguration.ServerCertificate.RawData, Base64FormattingOptions.InsertLineBreaks)
                    + "\n-----END CERTIFICATE-----\n");
            }
            relay.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            relay.AddWebSocketService<Host>("/proxy/remotehosts");
            relay.Start();
            url = "wss://127.0.0.1:" + port + "/proxy/remotehosts?machine_id=M-1";
            return relay;
        }

        // A self-signed certificate for CN=127.0.0.1 made for this test (openssl req -x509, RSA 2048, 100 years;
        // PKCS#12 with the password "t"); it serves only the loopback relay below.
        private const string RelayCertificate =
            "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcB" +
            "MBwGCiqGSIb3DQEMAQMwDgQIK0YCZpWRst8CAggAgIIDaGBFViGM3ix9U8GwDW2GgCuuM4MAgRXfCtGKTXnuTOs4QLsanPA/sKLi" +
            "z1BV9fQYQNhDpPrSC87R4aI7vIqqSMeEGyROtqEVyPGUrKw5zq39JExumoomZ6KU6ePXJL3nBrKLNCQ27tR6dgxu2aifV6fhkUkG" +
            "MbNtoDCth8tJ7y5RLMt+m7RWXazqW827prWBA/cVgyhu9TX4as9a2SVZWOFCymPF/3V4DA70GVuIi0PghTgl7IsAv3TxwqaDl5f5" +
            "GNGPm5iHV9aiOR3mKgarPevyiVIyDWMqbEBU9vmpSo59c4bGmZSDVay4Vdu/mgukKF6GrgCrRo4qV2TsEvgXZH5HGxTD47N9yud6" +
            "s5O/xDXB1GJUAM69Kybuh+TSPyWsQL5GEcfeXptdxZ81AkPTzdSmInNf6tFli15WYBThLX3dLxgeriRu9LEE7unpqjuxEE55m7/l" +
            "f8qXIZtBahvuHcoPyDcc25FCpbOe6UHCqxKmq4GG3/kdUrs2Miy1fiTqKgOC7WDSbmb9H+917U31YtfQkor5y13GHX/Tz+abaCWD" +
            "kmnL876c7S+Y9LpX7YKqZe8LV2zdhs8TM8A7+kXM+RnPs3R0s4V7rLiCrAlCf9pZhZBGGdKSzzQq4OhF/y3Spvnn+qUdP9NJZmI9" +
            "94q8g81t85+bXq7WezXDW6jnhBwyFnXjk2Ik0kVNr7ltoMO3ZdKov+MXwiHEKSiPx3THRGt+VimQaIeLuLXPg10c0Q8BKA4gtI3i" +
            "QD5fHra1I+tFlokWE2j5VjLHZ3FS/jVKaYGGYvje2gHEy+q0HCKowgsJIrdwd4dEQY90PLEXd9ZIHZNO8WcWlsaBaVhwfFIxLsIw" +
            "gP4xpBmsq72/flIvGgyrziYWbGxwkUAFQb0mpn2j8sYt/3Q2JbI9pQs94lqgLkQjwrZ2dWkKa+Uum9vUOtybZHSPpB48/jmWcKla" +
            "6gDEWfq9Bs0tXCGMg5v6L2tWS4uEej3DX78XqTujPqfLIZlI6vlDCWrXQ6swLtk3CfV9bPd0CZw1BNuB8tNN6GOf8Tw7/S5y/x5w" +
            "hYvlucy7PACal+nuFQOKWXslQ4C25wsgIqZm2KjaYUP8bVmpa4B1JadD1L/4yOKEl7wUuKNT0SKBpxrBPSGwyhyzeV0qaqDC9ZwF" +
            "E7T/tgRJMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4E" +
            "CFxhMohvX9ybAgIIAASCBMhfGWHb6xUGvz97or8JC5Yuil5ShjKmkZBPUOeyCVPBC4HvcwPh/nWHnctCx6Lmkm+b74a/HE46jhOu" +
            "fBuZA5/t0eKmrc4t3Mc91oXgZkLCVgx5rs7o9POnAX9t2eZ2ze9dM/8T+Ncly0zUOv4NUU6QW63QkvydUb3ezm8fp5CUfNLlw263" +
            "GzpF0q8WwV0khH0Fr0I8qva/jQrl6pBS9aHHKl8mISXBnyBTECxrbaHLxaHw0I2ayjgbMXeAxBZxNZeKDZ+30x4GEmwnsLmLRx1t" +
            "e1q94veRucOgMgUE13vmyziJo1meWIw7OFTfNCZpHTT5/VshYQsKM5A3GNBbOrfxy+RvPGNTWn4NFRava60XyTTXS4yC/Bvg3bPL" +
            "wd2YsRtFistLdjFdQiUCKfWOZXsm9O5ic5NtGJg96K86gMu9AwvlDGFXU3le9X+B2qI8iPE2MJkj1sx3TaknpdlKebRrfxl4nOsM" +
            "IeOwDNcZWRCnuenyPD9s7EBR3FhKxuQeqDLblbPwTAX58ncUYySQI4k5Q4EKlYcihxxUvmaODwNNVD7SugAS28kZfkwZ44NyV64K" +
            "6FhOiOinUmgm71ycRor/QwI1azRd3rHPUchjVmUThiKyPLWGkzD/Xkt7+M0Jsapikl26YIwRsQkxgP4kxZm7qsaTf6vZJ9MYEVEi" +
            "YeTpVe5TtzBqqWGN0D/Q6T5thqMIU8m07zETBD7/Qr7QGJTrVp1b+UzNFuBIXCak5vvQp1xVtDYtf3hCAGjGahdVHkVAtdZRi01z" +
            "6ngyaO8WkaywQ/iPJJKJ6krQvV0OUxp9iRaEMsDLu/KtajYDGLO9WWRloMEzAvfJU8tyok97aujNvu/E9jbKIfUsU+EbvX6Nhdmy" +
            "q3gyyXPgfpxYXJsBiDzwkHR3mICSJQR18IaWPrGr9J0AstAspzBEtLClMTP9qYvFWYxsLZfqEqXjBYB+WcqFbfT78gHgNQJM5Lpe" +
            "N4RjwoEN/iolOGEmqieU5T2gfNfbqqhhp9LKRUwwrdEGPHb4AJccujOxEcUMPdSgPc+bj08MIOENCa+EtHLIBWuy9uj/B2yEorbc" +
            "sveLbGLSkjoZg8Pr+ENKyA0r1r82/MPKvpxBwtIRfxmYSJSopBpHlFKSPM2pWgU+zD87a//651QRieoxvzfGvEecRkmbrfD1Yd14" +
            "np4CFrA5/tY2Tv5JZ42gNx6IQ03aRNxwcggUWZfMZ/YbZjmJwL/grEWg6ErslXpA92MbYuGrSBal3/hFUzWXWS/6ASimHV8Mh6vR" +
            "KNGG6LlF8onGbnwIwveQWutsNlMo8MQSpGRI23AEAFeyuAeTSSZMnTGC5I29ddA/CdPu+GUOPRaE8ZcKsm/77VO00FyPvQGz0TlP" +
            "P5yqZaQpORXfefo45t1h3rBzTxYSvKToUFlfxGRMP5p1v+yHk1/x+64gpKnL4yMkjHPjldTvyZIRqMmwYgESyCSRNn4IlV5xGenF" +
            "Xf2FE8X/7K3NdUwRvm9BgHrOnH/Kb1wX48sG88o7+0Wj3xE38cZMbKIqDuWMPCUJALY7WNQJj0PumwNjQVxvmFm5xrwDz+YbIN2f" +
            "gyhQVR6RfJXqdTJS3Yq+0CBLSBe9GOSi1O3jq+5Zb////2/mWck6VAgxJTAjBgkqhkiG9w0BCRUxFgQU6BUsAVXIyNpxS1w/tbHC" +
            "dxtF1m4wMTAhMAkGBSsOAwIaBQAEFGiTt/eQKPnH+d/E6jCM3ffvFl+4BAju98JPQ6U+7QICCAA=";

        private static void StopRelay(WebSocketServer relay)
        {
            relay.Stop();
            File.Delete(TrustedRelayCertificate);
        }

        private static X509Certificate2 SelfSignedCertificate()
        {
            return new X509Certificate2(Convert.FromBase64String(RelayCertificate), "t");
        }

        private static int Request(int con, string path)
        {
            byte[] pathBytes = Encoding.UTF8.GetBytes(path);
            SocketCommunication.GetInstance.Send(new byte[] { 56 }, 1, con);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(pathBytes.Length), 4, con);
            SocketCommunication.GetInstance.Send(pathBytes, pathBytes.Length, con);
            byte[] answer = new byte[4];
            SocketCommunication.GetInstance.Receive(ref answer, 4, 0, con);
            return BitConverter.ToInt32(answer, 0);
        }
    }
}
