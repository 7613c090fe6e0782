/*
 * Declares StartPingForProxies on RemotePCSuit; its body is empty, so a call does nothing.
 */
using ObriTo.Common;
using System.Net.Sockets;
using System.Runtime.Remoting.Lifetime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        public void StartPingForProxies()
        {

        }
    }
}
