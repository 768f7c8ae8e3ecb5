// Stand-in for MonoTorrent.Client.ConnectionManager (a private MonoTorrent fork no registry serves):
// the torrent links — dialling, the handshake both ways, length-prefixed messages in and out, and the
// piece exchange (bitfield, have, request, piece; every received piece is hash-checked).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
    public class ConnectionManager
    {
        private ISpecialConnectionBuilder builder;
        private readonly List<PeerConnectionID> open = new List<PeerConnectionID>();
        private readonly AsyncCallback endCreateConnection, endReceive, endSend, handshakeReceived;
        private readonly MessagingCallback lengthReceived, messageReceived;
        private readonly EncryptorReadyHandler encryptorReady;
        private readonly EncryptorIOErrorHandler encryptorIOError;
        private readonly EncryptorEncryptionErrorHandler encryptorError;

        internal ConnectionManager()
        {
            endCreateConnection = new AsyncCallback(EndCreateConnection);
            endReceive = new AsyncCallback(EndReceive);
            endSend = new AsyncCallback(EndSend);
            handshakeReceived = new AsyncCallback(HandshakeReceived);
            lengthReceived = new MessagingCallback(LengthReceived);
            messageReceived = new MessagingCallback(MessageReceived);
            encryptorReady = new EncryptorReadyHandler(EncryptorReady);
            encryptorIOError = new EncryptorIOErrorHandler(id => CleanupSocket(id, true, "encryptor I/O error"));
            encryptorError = new EncryptorEncryptionErrorHandler(id => CleanupSocket(id, true, "encryption refused"));
        }

        /// <summary>Torrent links open or opening.</summary>
        public int OpenConnections { get { lock (open) return open.Count; } }

        public void RegisterConnectionBuilder(ISpecialConnectionBuilder connectionBuilder)
        {
            builder = connectionBuilder;
        }

        /// <summary>Dials a torrent's peer (relayed peers through the registered builder) and sends our handshake.</summary>
        internal void ConnectToPeer(TorrentManager tm, PeerConnectionID id)
        {
            lock (id)
            {
                if (id.Peer.Connection != null) return;
                lock (open)
                {
                    if (open.Contains(id)) return;
                    if (tm.Engine != null && open.Count >= tm.Engine.Settings.GlobalMaxConnections) return;
                    if (tm.Settings.MaxConnections > 0 && tm.Peers.ConnectedPeers.Count >= tm.Settings.MaxConnections) return;
                    open.Add(id);
                }
                id.TorrentManager = tm;
                id.IsIncomingConnection = false;
                id.Peer.LastConnectionAttempt = DateTime.Now;
                try
                {
                    if (id.Peer.IsRelayed)
                    {
                        if (builder == null) throw new TorrentException("no builder for relayed links");
                        id.Peer.Connection = builder.GetRelayedConnection(id);
                        if (id.Peer.Connection == null) throw new TorrentException("no relayed link");
                    }
                    else
                    {
                        EncryptionType level = tm.Engine == null ? EncryptionType.None : tm.Engine.Settings.MinEncryptionLevel;
                        id.Peer.Connection = new TCPConnection(id.Peer.Location, tm.Bitfield.Length, new PeerAEncryption(id.Peer.EncryptionKey ?? tm.Torrent.InfoHash, level));
                    }
                    id.Peer.Connection.BeginConnect(endCreateConnection, id);
                }
                catch (Exception e)
                {
                    id.Peer.FailedConnectionAttempts++;
                    CleanupSocket(id, true, "connect: " + e.Message);
                }
            }
        }

        private void EndCreateConnection(IAsyncResult result)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            try
            {
                lock (id)
                {
                    if (id.Peer.Connection == null) return;
                    id.Peer.Connection.EndConnect(result);
                    StartHandshake(id);
                }
            }
            catch (Exception e)
            {
                id.Peer.FailedConnectionAttempts++;
                CleanupSocket(id, true, "connect: " + e.Message);
            }
        }

        /// <summary>Sends our handshake through the link's encryptor; the rest goes on once it is ready.</summary>
        private void StartHandshake(PeerConnectionID id)
        {
            PeerConnectionBase c = id.Peer.Connection;
            IEncryptor enc = c.Encryptor;
            if (enc == null) throw new TorrentException("link without encryptor");
            HandshakeMessage hs = new HandshakeMessage(id.TorrentManager.Torrent.InfoHash, ClientEngine.PeerId, HandshakeMessage.BitTorrentProtocol);
            byte[] b = new byte[hs.ByteLength];
            hs.Encode(b, 0);
            enc.AddInitialData(b, 0, b.Length);
            enc.SetPeerConnectionID(id);
            enc.onEncryptorReady -= encryptorReady;
            enc.onEncryptorReady += encryptorReady;
            enc.onEncryptorIOError -= encryptorIOError;
            enc.onEncryptorIOError += encryptorIOError;
            enc.onEncryptorEncryptionError -= encryptorError;
            enc.onEncryptorEncryptionError += encryptorError;
            enc.Start(c);
        }

        /// <summary>An incoming link named one of our torrents: answer with our handshake.</summary>
        internal void AnswerHandshake(TorrentManager tm, PeerConnectionID id)
        {
            lock (open)
                if (!open.Contains(id)) open.Add(id);
            lock (id)
            {
                if (id.Peer.Connection == null) return;
                StartHandshake(id);
            }
        }

        private void EncryptorReady(PeerConnectionID id)
        {
            try
            {
                if (id.IsIncomingConnection)
                {
                    Established(id);
                    return;
                }
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    if (c == null) return;
                    ClientEngine.BufferManager.GetBuffer(ref c.recieveBuffer, 68);
                    c.BytesReceived = 0;
                    c.BytesToRecieve = 68;
                    c.BeginReceive(c.recieveBuffer, 0, 68, SocketFlags.None, handshakeReceived, id, out id.ErrorCode);
                }
            }
            catch (Exception e) { CleanupSocket(id, true, "ready: " + e.Message); }
        }

        private void HandshakeReceived(IAsyncResult result)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            try
            {
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    if (c == null) return;
                    int n = c.EndReceive(result, out id.ErrorCode);
                    if (n == 0 || id.ErrorCode != SocketError.Success) throw new SocketException((int)SocketError.ConnectionReset);
                    c.BytesReceived += n;
                    if (c.BytesReceived < c.BytesToRecieve)
                    {
                        c.BeginReceive(c.recieveBuffer, c.BytesReceived, c.BytesToRecieve - c.BytesReceived, SocketFlags.None, handshakeReceived, id, out id.ErrorCode);
                        return;
                    }
                    HandshakeMessage hs = new HandshakeMessage();
                    hs.Decode(c.recieveBuffer, 0, c.BytesToRecieve);
                    ClientEngine.BufferManager.FreeBuffer(ref c.recieveBuffer);
                    c.ClientApp = new PeerID(hs.PeerId);
                    if (hs.ProtocolString != HandshakeMessage.BitTorrentProtocol || !SameHash(hs.InfoHash, id.TorrentManager.Torrent.InfoHash))
                    {
                        CleanupSocket(id, true, "handshake for another torrent");
                        return;
                    }
                }
                Established(id);
            }
            catch (Exception e) { CleanupSocket(id, true, "handshake: " + e.Message); }
        }

        private static bool SameHash(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>Both handshakes passed: the link joins the torrent's connected peers and sends its bitfield.</summary>
        private void Established(PeerConnectionID id)
        {
            TorrentManager tm = id.TorrentManager as TorrentManager;
            if (tm == null) { CleanupSocket(id, true, "no torrent"); return; }
            id.Peer.ClearConnectionAttempts();
            tm.Peers.MoveToConnected(id);
            if (tm.Torrent.HasPieceHashes)
                Send(id, new PieceHashesMessage(tm.Torrent.GetPieceHashes()));
            Send(id, new BitfieldMessage(tm.Bitfield));
            Receive(id, 4, lengthReceived);
        }

        private void Receive(PeerConnectionID id, int length, MessagingCallback callback)
        {
            try
            {
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    if (c == null) return;
                    ClientEngine.BufferManager.GetBuffer(ref c.recieveBuffer, length);
                    c.BytesReceived = 0;
                    c.BytesToRecieve = length;
                    c.MessageReceivedCallback = callback;
                    c.BeginReceive(c.recieveBuffer, 0, length, SocketFlags.None, endReceive, id, out id.ErrorCode);
                }
            }
            catch (Exception e) { CleanupSocket(id, true, "receive: " + e.Message); }
        }

        private void EndReceive(IAsyncResult result)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            MessagingCallback done;
            try
            {
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    if (c == null) return;
                    int n = c.EndReceive(result, out id.ErrorCode);
                    if (n == 0 || id.ErrorCode != SocketError.Success) throw new SocketException((int)SocketError.ConnectionReset);
                    c.ReceivedBytes(n, c.recieveBuffer[0] == PieceMessage.MessageId && c.BytesToRecieve > 256 ? TransferType.Piece : TransferType.Protocol);
                    if (c.BytesReceived < c.BytesToRecieve)
                    {
                        c.BeginReceive(c.recieveBuffer, c.BytesReceived, c.BytesToRecieve - c.BytesReceived, SocketFlags.None, endReceive, id, out id.ErrorCode);
                        return;
                    }
                    c.LastMessageReceived = DateTime.Now;
                    done = c.MessageReceivedCallback;
                }
                done(id);
            }
            catch (Exception e) { CleanupSocket(id, true, "receive: " + e.Message); }
        }

        private void LengthReceived(PeerConnectionID id)
        {
            int length;
            lock (id)
            {
                PeerConnectionBase c = id.Peer.Connection;
                if (c == null) return;
                length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(c.recieveBuffer, 0));
            }
            if (length < 0 || length > MaxMessageLength)
                CleanupSocket(id, true, "invalid length " + length);
            else if (length == 0)
                Receive(id, 4, lengthReceived);
            else
                Receive(id, length, messageReceived);
        }

        private const int MaxMessageLength = 4 * 1024 * 1024;
        /// <summary>A piece asked for and not received within this time is asked for again (of any peer holding it).</summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private void MessageReceived(PeerConnectionID id)
        {
            IPeerMessageInternal m;
            lock (id)
            {
                PeerConnectionBase c = id.Peer.Connection;
                if (c == null || id.TorrentManager == null) return;
                try
                {
                    m = WireMessage.Decode(c.recieveBuffer, 0, c.BytesToRecieve, id.TorrentManager.Bitfield.Length);
                }
                catch (Exception e)
                {
                    CleanupSocket(id, true, e.Message);
                    return;
                }
            }
            try
            {
                m.Handle(id);
            }
            catch (Exception e)
            {
                CleanupSocket(id, true, "handle: " + e.Message);
                return;
            }
            Receive(id, 4, lengthReceived);
        }

        /// <summary>The piece exchange's rules for one received message.</summary>
        internal void HandleWireMessage(PeerConnectionID id, IPeerMessageInternal message)
        {
            TorrentManager tm = (TorrentManager)id.TorrentManager;
            if (message is PieceHashesMessage)
            {
                tm.Torrent.AdoptPieceHashes(((PieceHashesMessage)message).Hashes);
            }
            else if (message is BitfieldMessage)
            {
                id.RemoteBitField = ((BitfieldMessage)message).BitField;
                id.Peer.IsSeeder = id.RemoteBitField.AllTrue;
                UpdateInterest(id, tm);
                RequestNext(id);
            }
            else if (message is HaveMessage)
            {
                int i = ((HaveMessage)message).PieceIndex;
                if (id.RemoteBitField == null) id.RemoteBitField = new BitField(tm.Bitfield.Length);
                if (i >= 0 && i < id.RemoteBitField.Length) id.RemoteBitField[i] = true;
                id.Peer.IsSeeder = id.RemoteBitField.AllTrue;
                UpdateInterest(id, tm);
                RequestNext(id);
            }
            else if (message is RequestMessage)
            {
                RequestMessage r = (RequestMessage)message;
                if (r.PieceIndex < 0 || r.PieceIndex >= tm.Bitfield.Length || !tm.Bitfield[r.PieceIndex]) return;
                byte[] piece = tm.ReadPiece(r.PieceIndex);
                if (piece == null || r.StartOffset < 0 || r.RequestLength < 0 || r.StartOffset + r.RequestLength > piece.Length) return;
                byte[] data = new byte[r.RequestLength];
                Buffer.BlockCopy(piece, r.StartOffset, data, 0, data.Length);
                tm.Monitor.DataBytesUploaded += data.Length;
                Send(id, new PieceMessage(r.PieceIndex, r.StartOffset, data));
            }
            else if (message is PieceMessage)
            {
                PieceMessage p = (PieceMessage)message;
                if (p.PieceIndex != id.PendingPiece || p.StartOffset != 0) return;
                id.PendingPiece = -1;
                if (tm.Bitfield[p.PieceIndex]) { RequestNext(id); return; }
                bool passed = tm.ReceivePiece(p.PieceIndex, p.Data);
                UpdateInterest(id, tm);
                if (passed)
                {
                    foreach (PeerConnectionID other in tm.Peers.ConnectedPeers)
                        Send(other, new HaveMessage(p.PieceIndex));
                }
                else
                    id.Peer.HashFails++;
                if (id.Peer.HashFails >= 3)
                    CleanupSocket(id, true, "3 hashfails");
                else
                    RequestNext(id);
            }
        }

        private static void UpdateInterest(PeerConnectionID id, TorrentManager tm)
        {
            PeerConnectionBase c = id.Peer.Connection;
            if (c == null || id.RemoteBitField == null) return;
            c.AmInterested = id.RemoteBitField.FirstMissingFrom(tm.Bitfield) >= 0;
            c.IsInterested = tm.Bitfield.FirstMissingFrom(id.RemoteBitField) >= 0;
        }

        /// <summary>Asks the link's peer for one piece it has and we lack (and no other link is fetching), within the speed limits.</summary>
        internal void RequestNext(PeerConnectionID id)
        {
            TorrentManager tm = id.TorrentManager as TorrentManager;
            if (id.PendingPiece != -1 && DateTime.Now - id.PendingSince > RequestTimeout)
                id.PendingPiece = -1;
            if (tm == null || tm.State != TorrentState.Downloading || !tm.Torrent.HasPieceHashes || id.RemoteBitField == null || id.PendingPiece != -1) return;
            int limit = Math.Max(tm.Settings.MaxDownloadSpeed, 0);
            if (tm.Engine != null && tm.Engine.Settings.GlobalMaxDownloadSpeed > 0 && (limit == 0 || tm.Engine.Settings.GlobalMaxDownloadSpeed < limit))
                limit = tm.Engine.Settings.GlobalMaxDownloadSpeed;
            if (limit > 0 && tm.Monitor.DownloadSpeed >= limit * 1024.0) return;

            int index;
            lock (tm)
            {
                List<PeerConnectionID> links = tm.Peers.ConnectedPeers;
                index = -1;
                for (int i = 0; i < tm.Bitfield.Length && index < 0; i++)
                {
                    if (tm.Bitfield[i] || !id.RemoteBitField[i]) continue;
                    bool taken = false;
                    foreach (PeerConnectionID other in links) if (other.PendingPiece == i) taken = true;
                    if (!taken) index = i;
                }
                if (index < 0) return;
                id.PendingPiece = index;
                id.PendingSince = DateTime.Now;
            }
            // This stub asks for a whole piece in one request at offset 0 and accepts only that
            // reply. MonoTorrent instead splits each piece into 16 KiB blocks and requests the
            // blocks separately.
            Send(id, new RequestMessage(index, 0, tm.Torrent.PieceSize(index)));
        }

        /// <summary>Sends one message, or queues it behind the one being sent.</summary>
        internal void Send(PeerConnectionID id, IPeerMessageInternal message)
        {
            try
            {
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    if (c == null) return;
                    if (c.CurrentlySendingMessage != null)
                    {
                        c.EnQueue(message);
                        return;
                    }
                    ClientEngine.BufferManager.GetBuffer(ref c.sendBuffer, message.ByteLength);
                    c.CurrentlySendingMessage = message;
                    c.BytesSent = 0;
                    c.BytesToSend = message.Encode(c.sendBuffer, 0);
                    c.BeginSend(c.sendBuffer, 0, c.BytesToSend, SocketFlags.None, endSend, id, out id.ErrorCode);
                }
            }
            catch (Exception e) { CleanupSocket(id, true, "send: " + e.Message); }
        }

        private void EndSend(IAsyncResult result)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            IPeerMessageInternal next;
            try
            {
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    if (c == null) return;
                    int n = c.EndSend(result, out id.ErrorCode);
                    if (n == 0 || id.ErrorCode != SocketError.Success) throw new SocketException((int)SocketError.ConnectionReset);
                    c.SentBytes(n, c.CurrentlySendingMessage is PieceMessage ? TransferType.Piece : TransferType.Protocol);
                    if (c.BytesSent < c.BytesToSend)
                    {
                        c.BeginSend(c.sendBuffer, c.BytesSent, c.BytesToSend - c.BytesSent, SocketFlags.None, endSend, id, out id.ErrorCode);
                        return;
                    }
                    ClientEngine.BufferManager.FreeBuffer(ref c.sendBuffer);
                    c.CurrentlySendingMessage = null;
                    next = c.DeQueue();
                }
                if (next != null) Send(id, next);
            }
            catch (Exception e) { CleanupSocket(id, true, "send: " + e.Message); }
        }

        /// <summary>Closes a torrent link and takes it out of its torrent's peers.</summary>
        public void CleanupSocket(PeerConnectionID id, bool cleanup, string message)
        {
            if (id == null) return;
            Logger.Log(id, "Cleanup: " + message);
            lock (open) open.Remove(id);
            if (id.TorrentManager != null)
                id.TorrentManager.Peers.GetAndRemovePeer(id, PeerType.Connected);
            id.PendingPiece = -1;
            id.RemoteBitField = null;
            lock (id)
            {
                PeerConnectionBase c = id.Peer.Connection;
                id.Peer.Connection = null;
                id.Peer.ActiveReceive = id.Peer.ActiveSend = false;
                if (c != null)
                {
                    try { c.Dispose(); } catch (Exception) { }
                    ClientEngine.BufferManager.FreeBuffer(ref c.sendBuffer);
                    ClientEngine.BufferManager.FreeBuffer(ref c.recieveBuffer);
                }
            }
        }
    }
}
