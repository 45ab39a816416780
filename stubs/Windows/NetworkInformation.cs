// Stand-in for Windows.Networking.Connectivity (Windows Runtime, Windows.winmd), outside code no
// registry serves for net48. Only the members the callers use: the internet profile, its cost and
// the status-changed event, answered from System.Net.NetworkInformation.
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public static class NetworkInformation
    {
        /// <summary>
        /// Null when no interface other than loopback is up, as Windows answers with no internet profile.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile() => NetworkInterface.GetIsNetworkAvailable() ? new ConnectionProfile() : null;

        /// <summary>
        /// Raised when an address or the availability of the network changes.
        /// </summary>
        public static event NetworkStatusChangedEventHandler NetworkStatusChanged
        {
            add
            {
                s_handlers += value;
                if (!s_hooked)
                {
                    s_hooked = true;
                    NetworkChange.NetworkAddressChanged += (s, e) => s_handlers?.Invoke(null);
                    NetworkChange.NetworkAvailabilityChanged += (s, e) => s_handlers?.Invoke(null);
                }
            }
            remove { s_handlers -= value; }
        }

        private static NetworkStatusChangedEventHandler s_handlers;
        private static bool s_hooked;
    }

    public class ConnectionProfile
    {
        /// <summary>
        /// This platform tells nothing of data plans or roaming, so the link counts as unrestricted.
        /// </summary>
        public ConnectionCost GetConnectionCost() => new ConnectionCost();
    }

    public class ConnectionCost
    {
        public bool BackgroundDataUsageRestricted { get; }
        public bool ApproachingDataLimit { get; }
        public bool OverDataLimit { get; }
        public bool Roaming { get; }
    }
}
