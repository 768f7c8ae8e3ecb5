// Stand-in for MonoTorrent.Client.Encryption.TCPConnection (a private MonoTorrent fork no registry
// serves): a link over a TCP socket, dialled from "address:port" or taken from the listener.
using System;
using System.Net;
using System.Net.Sockets;

namespace MonoTorrent.Client.Encryption
{
    public class TCPConnection : PeerConnectionBase
    {
        private readonly Socket socket;
        private readonly IPEndPoint endPoint;

        public TCPConnection(string location, int bitfieldLength, IEncryptor encryptor)
            : base(bitfieldLength, encryptor)
        {
            string[] s = location.Split(':');
            endPoint = new IPEndPoint(IPAddress.Parse(s[0]), int.Parse(s[1]));
            socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>An accepted socket.</summary>
        internal TCPConnection(Socket accepted, int bitfieldLength, IEncryptor encryptor)
            : base(bitfieldLength, encryptor)
        {
            socket = accepted;
            endPoint = (IPEndPoint)accepted.RemoteEndPoint;
        }

        public override byte[] AddressBytes { get { return endPoint.Address.GetAddressBytes(); } }

        internal override void StartEncryption()
        {
            if (Encryptor != null)
                Encryptor.Start(this);
        }

        internal override void StartEncryption(byte[] initialBuffer, int offset, int count)
        {
            if (Encryptor != null)
            {
                Encryptor.AddInitialData(initialBuffer, offset, count);
                Encryptor.Start(this);
            }
        }

        internal override void BeginConnect(AsyncCallback peerEndCreateConnection, PeerConnectionID id)
        {
            socket.BeginConnect(endPoint, peerEndCreateConnection, id);
        }

        internal override void EndConnect(IAsyncResult result)
        {
            socket.EndConnect(result);
        }

        internal override void BeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            errorCode = SocketError.Success;
            id.Peer.ActiveReceive = true;
            try
            {
                socket.BeginReceive(buffer, offset, count, socketFlags, asyncCallback, id);
            }
            catch
            {
                id.Peer.ActiveReceive = false;
                throw;
            }
        }

        internal override int EndReceive(IAsyncResult result, out SocketError errorCode)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            try
            {
                return socket.EndReceive(result, out errorCode);
            }
            finally
            {
                id.Peer.ActiveReceive = false;
            }
        }

        internal override void BeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            errorCode = SocketError.Success;
            id.Peer.ActiveSend = true;
            try
            {
                socket.BeginSend(buffer, offset, count, socketFlags, asyncCallback, id);
            }
            catch
            {
                id.Peer.ActiveSend = false;
                throw;
            }
        }

        internal override int EndSend(IAsyncResult result, out SocketError errorCode)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            try
            {
                return socket.EndSend(result, out errorCode);
            }
            finally
            {
                id.Peer.ActiveSend = false;
            }
        }

        public override void Dispose()
        {
            try { if (socket.Connected) socket.Shutdown(SocketShutdown.Both); }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            socket.Close();
        }

        public override string ToString() { return endPoint.ToString(); }
    }
}
