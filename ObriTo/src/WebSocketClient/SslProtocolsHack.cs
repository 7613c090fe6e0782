/*
 * Gives TLS 1.0, 1.1 and 1.2 the same numeric values as the SslProtocols members, so casting
 * selects them.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace WebSocketClient
{
    internal enum SslProtocolsHack
    {
        Tls = 0xC0,
        Tls11 = 0x300,
        Tls12 = 0xC00
    }
}
