namespace ObriTo
{
    /// <summary>
    /// The connection state a host row shows while a session is being set up (a
    /// RemoteViewConnectionStatus name).
    /// </summary>
    public class UnitConnectImage
    {
        public UnitConnectImage(string connectionState)
        {
            ConnectionState = connectionState;
        }

        public string ConnectionState { get; private set; }
    }
}
