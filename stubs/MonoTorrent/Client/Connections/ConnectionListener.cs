// Stand-in for MonoTorrent.Client.Connections (a private MonoTorrent fork no registry serves): the TCP
// listener handing every accepted socket to the engine.
using System;
using System.Net;
using System.Net.Sockets;

namespace MonoTorrent.Client.Connections
{
    public class ConnectionListener : IDisposable
    {
        private readonly Socket socket;
        private readonly Action<Socket> accepted;

        public ConnectionListener(int port, Action<Socket> accepted)
        {
            this.accepted = accepted;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            socket.Listen(16);
            socket.BeginAccept(OnAccept, null);
        }

        public int Port { get { return ((IPEndPoint)socket.LocalEndPoint).Port; } }

        private void OnAccept(IAsyncResult result)
        {
            Socket s;
            try
            {
                s = socket.EndAccept(result);
            }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { s = null; }
            try { socket.BeginAccept(OnAccept, null); }
            catch (ObjectDisposedException) { }
            if (s != null) accepted(s);
        }

        public void Dispose() { socket.Close(); }
    }
}
