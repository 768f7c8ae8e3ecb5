// Stand-in for Org.Mentalis.Network.ProxySocket (Mentalis.org library, served by no registry): the
// members 038 RalsaTix calls. Connect goes through a SOCKS4 proxy (the only type RalsaTix asks for).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Org.Mentalis.Network.ProxySocket
{
    /// <summary>
    /// Only None and Socks4 are defined in this stub, while the Mentalis ProxySocket library also
    /// offers Https and Socks5 proxies.
    /// </summary>
    public enum ProxyTypes
    {
        None,
        Socks4
    }

    public class ProxyException : Exception
    {
        public ProxyException(string message) : base(message) { }
    }

    public class ProxySocket : Socket
    {
        public ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(addressFamily, socketType, protocolType)
        {
            ProxyUser = "";
            ProxyPass = "";
        }

        public IPEndPoint ProxyEndPoint { get; set; }
        public ProxyTypes ProxyType { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPass { get; set; }

        public new void Connect(EndPoint remoteEP)
        {
            if (remoteEP == null) throw new ArgumentNullException("remoteEP");
            if (ProxyType == ProxyTypes.None || ProxyEndPoint == null)
            {
                base.Connect(remoteEP);
                return;
            }
            IPEndPoint ep = remoteEP as IPEndPoint;
            if (ep == null || ep.AddressFamily != AddressFamily.InterNetwork)
                throw new ProxyException("SOCKS4 needs an IPv4 end point");

            base.Connect(ProxyEndPoint);
            // SOCKS4 CONNECT: version 4, command 1, port (big endian), address, user id, 0.
            byte[] user = Encoding.ASCII.GetBytes(ProxyUser ?? "");
            byte[] req = new byte[9 + user.Length];
            req[0] = 4;
            req[1] = 1;
            req[2] = (byte)(ep.Port >> 8);
            req[3] = (byte)ep.Port;
            Array.Copy(ep.Address.GetAddressBytes(), 0, req, 4, 4);
            Array.Copy(user, 0, req, 8, user.Length);
            Send(req);

            byte[] rep = new byte[8];
            int got = 0;
            while (got < rep.Length)
            {
                int n = Receive(rep, got, rep.Length - got, SocketFlags.None);
                if (n <= 0) throw new ProxyException("Connection closed by the proxy");
                got += n;
            }
            if (rep[1] != 90)
            {
                Close();
                throw new ProxyException("SOCKS4 request rejected (" + rep[1] + ")");
            }
        }
    }
}
