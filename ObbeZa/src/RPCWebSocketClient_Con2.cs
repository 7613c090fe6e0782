using WebSocketClient;

namespace WebSocketClient_Con2
{
    /// <summary>
    /// The second websocket connection of a file transfer (connection 1): the same client as the
    /// first, carrying the host's bytes.
    /// </summary>
    public class RPCWebSocketClient_Con2 : RPCWebSocketClient
    {
        public RPCWebSocketClient_Con2(string url, string urlProxy, string username, string password)
            : base(url, urlProxy, username, password, false)
        {
        }

        public bool isConnected_Con2
        {
            get { return isConnected; }
        }
    }
}
