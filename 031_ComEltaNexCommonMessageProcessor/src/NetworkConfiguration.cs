using System.Net.NetworkInformation;

namespace Com.EltaNex.Common.Network
{
    public static class NetworkConfiguration
    {
        /// <summary>
        /// True when an interface other than loopback is up.
        /// </summary>
        public static bool HasActiveConnection
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
