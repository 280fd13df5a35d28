// Stands in for Xamarin.Essentials.Connectivity: the state of this machine's network
// interfaces, from System.Net.NetworkInformation.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static EventHandler<ConnectivityChangedEventArgs> connectivityChanged;
        private static NetworkAccess lastAccess;

        /// <summary>
        /// Internet when an interface other than loopback is up with a gateway, Local when only
        /// such interfaces without a gateway or the loopback are up, else None.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(i => i.OperationalStatus == OperationalStatus.Up).ToArray();
                if (up.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.GetIPProperties().GatewayAddresses.Count > 0))
                    return NetworkAccess.Internet;
                return up.Length > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                if (connectivityChanged == null)
                {
                    lastAccess = NetworkAccess;
                    NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                    NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
                }
                connectivityChanged += value;
            }
            remove
            {
                connectivityChanged -= value;
                if (connectivityChanged == null)
                {
                    NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                    NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
                }
            }
        }

        private static void OnNetworkChanged(object sender, EventArgs e)
        {
            // Raised on the main thread and only when the access level changes, as on a device.
            var access = NetworkAccess;
            if (access == lastAccess) return;
            lastAccess = access;
            MainThread.BeginInvokeOnMainThread(() => connectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access)));
        }
    }
}
