using System.Net.NetworkInformation;

namespace ObbeZa
{
    /// <summary>Whether this machine has a working network connection, kept up to date by the system's change events.</summary>
    public class NetworkMonitor
    {
        private static readonly NetworkMonitor instance = new NetworkMonitor();

        private NetworkMonitor()
        {
            IsInternetAvailable = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
            {
                IsInternetAvailable = e.IsAvailable;
                RPCFTLog.WriteLogFile("Network available : " + e.IsAvailable);
            };
        }

        public static NetworkMonitor GetInstance
        {
            get { return instance; }
        }

        public bool IsInternetAvailable { get; private set; }
    }
}
