/*
 * Holds one received multicast datagram; assigning From splits the endpoint into Port and InIP
 * bytes.
 */
using System;
using System.Net;
namespace Com.EltaNex.Common.Network
{
    public class MulticastPacket
    {
        public IPEndPoint From { set { Port = value.Port; InIP = value.Address.GetAddressBytes(); } }
        public Byte[] Data;
        public Byte[] InIP;
        public int Port;
    }
}
