using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Com.EltaNex.Common.Network
{
    public static class NetworkConfiguration
    {
        private static readonly List<string> s_order = new List<string>();

        /// <summary>
        /// True when an interface other than loopback is up.
        /// </summary>
        public static bool HasActiveConnection
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// The machine's network interfaces.
        /// </summary>
        public static NetworkInterface[] InterfacesList
        {
            get { return NetworkInterface.GetAllNetworkInterfaces(); }
        }

        /// <summary>
        /// Sorts the list in the order last given to OrderActiveNetworkInt; interfaces it did not
        /// name follow, in their own order.
        /// </summary>
        public static void OrderNetworkInt(List<NetworkInterface> interfaces)
        {
            List<string> order;
            lock (s_order)
                order = new List<string>(s_order);
            List<NetworkInterface> sorted = new List<NetworkInterface>();
            foreach (string id in order)
                sorted.AddRange(interfaces.FindAll(i => i.Id == id));
            sorted.AddRange(interfaces.FindAll(i => !order.Contains(i.Id)));
            interfaces.Clear();
            interfaces.AddRange(sorted);
        }

        /// <summary>
        /// The order of the interfaces, by id.
        /// </summary>
        public static void OrderActiveNetworkInt(string[] ids)
        {
            lock (s_order)
            {
                s_order.Clear();
                s_order.AddRange(ids);
            }
        }
    }
}
