using System;
using System.Net.Sockets;
using System.Text;

namespace Com.EltaNex.Relay.Proxys
{
    /// <summary>
    /// Opens a TCP tunnel to the relay through an HTTP proxy (CONNECT, Basic credentials when a
    /// user name is given).
    /// </summary>
    public static class HttpTunnel
    {
        public static Socket CreateHttpTunnel(string proxyHost, int proxyPort, string user, string password, string host, int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                s.Connect(proxyHost, proxyPort);

                StringBuilder req = new StringBuilder();
                req.AppendFormat("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n", host, port);
                if (!string.IsNullOrEmpty(user))
                    req.AppendFormat("Proxy-Authorization: Basic {0}\r\n",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                req.Append("\r\n");
                s.Send(Encoding.ASCII.GetBytes(req.ToString()));

                // The answer is read byte by byte up to the blank line, so no relay data is taken.
                StringBuilder head = new StringBuilder();
                byte[] b = new byte[1];
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    if (s.Receive(b) <= 0)
                        throw new RelayException("Proxy closed the connection");
                    head.Append((char)b[0]);
                }
                string[] status = head.ToString().Split(' ');
                if (status.Length < 2 || status[1] != "200")
                    throw new RelayException("Proxy refused the tunnel: " + head.ToString().Split('\r')[0]);
                return s;
            }
            catch
            {
                s.Close();
                throw;
            }
        }
    }
}
