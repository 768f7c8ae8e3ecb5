// Stand-in for MonoTorrent.Client.ClientEngine (a private MonoTorrent fork no registry serves): the
// engine holding the torrents, listening for peers on TCP and ticking the piece exchange.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MonoTorrent.Client.Connections;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Client.Managers;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
    /// <summary>An accepted link whose handshake (in the link's receive buffer) a handler may claim.</summary>
    public class IncomingConnectionEventArgs : EventArgs
    {
        public IncomingConnectionEventArgs(PeerConnectionID id) { PeerConnection = id; }

        public PeerConnectionID PeerConnection { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>Builds the link to a relayed peer (the engine cannot dial it).</summary>
    public interface ISpecialConnectionBuilder
    {
        PeerConnectionBase GetRelayedConnection(PeerConnectionID pcid);
    }

    public class ClientEngine : IDisposable
    {
        /// <summary>20 characters sent in every handshake.</summary>
        public static readonly string PeerId = "-SE1000-" + new Random().Next(100000000, 999999999).ToString("000000000000");
        public static readonly BufferManager BufferManager = new BufferManager();
        public static readonly ConnectionManager ConnectionManager = new ConnectionManager();

        /// <summary>Every accepted link with its handshake read; unclaimed ones go to the engine's torrents.</summary>
        public static event EventHandler<IncomingConnectionEventArgs> IncomingConnection;

        /// <summary>Bytes of the key an initiating TCP link sends before its handshake.</summary>
        public const int SKeyLength = 20;

        private readonly EngineSettings settings;
        private readonly List<ITorrentManager> torrents = new List<ITorrentManager>();
        private ConnectionListener listener;
        private Timer timer;
        private int ticks;
        private readonly AsyncCallback handshakeReceived;
        private readonly AsyncCallback skeyReceived;

        public ClientEngine(EngineSettings settings)
        {
            this.settings = settings;
            handshakeReceived = new AsyncCallback(onPeerHandshakeReceived);
            skeyReceived = new AsyncCallback(OnSKeyReceived);
        }

        public EngineSettings Settings { get { return settings; } }

        /// <summary>A copy of the registered torrents.</summary>
        public List<ITorrentManager> Torrents { get { lock (torrents) return new List<ITorrentManager>(torrents); } }

        public bool IsRunning { get { return timer != null; } }

        public int ListeningPort { get { return listener == null ? 0 : listener.Port; } }

        public void Register(TorrentManager manager)
        {
            lock (torrents)
                if (!torrents.Contains(manager)) torrents.Add(manager);
            manager.Engine = this;
        }

        public virtual void Remove(ITorrentManager torrent)
        {
            if (torrent == null) return;
            if (torrent.State != TorrentState.Stopped) Stop(torrent);
            lock (torrents) torrents.Remove(torrent);
        }

        /// <summary>Hash-checks the torrent's file and starts exchanging pieces; false if it cannot start.</summary>
        public virtual bool Start(ITorrentManager torrent)
        {
            TorrentManager manager = torrent as TorrentManager;
            if (manager == null || manager.Torrent.PieceCount == 0) return false;
            Register(manager);
            manager.HashCheck();
            manager.State = manager.IsComplete ? TorrentState.Seeding : TorrentState.Downloading;
            if (manager.TrackerManager != null) manager.TrackerManager.Announce(TorrentEvent.Started);
            StartTimer();
            return true;
        }

        public void Stop(ITorrentManager torrent)
        {
            TorrentManager manager = torrent as TorrentManager;
            if (manager == null || manager.State == TorrentState.Stopped) return;
            manager.State = TorrentState.Stopped;
            foreach (PeerConnectionID id in manager.Peers.ConnectedPeers)
                ConnectionManager.CleanupSocket(id, true, "torrent stopped");
            manager.Peers.Clear();
            if (manager.TrackerManager != null) manager.TrackerManager.Announce(TorrentEvent.Stopped);
        }

        /// <summary>Stops every torrent and the listener.</summary>
        public virtual void Stop()
        {
            foreach (ITorrentManager m in Torrents)
                Stop(m);
            StopListening();
            if (timer != null) { timer.Dispose(); timer = null; }
        }

        private void StartTimer()
        {
            lock (torrents)
                if (timer == null) timer = new Timer(Tick, null, 200, 500);
        }

        /// <summary>Connects known peers, asks for pieces, measures speeds and re-announces every minute.</summary>
        private void Tick(object state)
        {
            bool announce = (++ticks % 120) == 0;
            foreach (ITorrentManager m in Torrents)
            {
                TorrentManager tm = m as TorrentManager;
                if (tm == null || tm.State == TorrentState.Stopped || tm.State == TorrentState.Hashing) continue;
                try
                {
                    tm.Monitor.Tick();
                    foreach (PeerConnectionID id in tm.Peers.AvailablePeers)
                        if (id.Peer.Connection == null)
                            ConnectionManager.ConnectToPeer(tm, id);
                    List<PeerConnectionID> links = tm.Peers.ConnectedPeers;
                    foreach (PeerConnectionID id in links)
                        ConnectionManager.RequestNext(id);
                    if (announce && tm.TrackerManager != null)
                    {
                        tm.TrackerManager.Announce(TorrentEvent.None);
                        if (links.Count == 0 && tm.State == TorrentState.Downloading) tm.TrackerManager.Scrape();
                    }
                }
                catch (Exception e) { Logger.Log("Engine tick: " + e); }
            }
        }

        public void StartListening(int port)
        {
            StopListening();
            listener = new ConnectionListener(port, OnAccept);
            StartTimer();
        }

        public void StopListening()
        {
            if (listener != null)
            {
                listener.Dispose();
                listener = null;
            }
        }

        private void OnAccept(Socket s)
        {
            IPEndPoint ep = (IPEndPoint)s.RemoteEndPoint;
            PeerConnectionID id = new PeerConnectionID(new Peer(string.Empty, ep.Address + ":" + ep.Port));
            id.IsIncomingConnection = true;
            id.Peer.Connection = new TCPConnection(s, 0, new NoEncryption());
            Receive(id, SKeyLength, skeyReceived);
        }

        private void Receive(PeerConnectionID id, int length, AsyncCallback callback)
        {
            try
            {
                lock (id)
                {
                    PeerConnectionBase c = id.Peer.Connection;
                    BufferManager.GetBuffer(ref c.recieveBuffer, length);
                    c.BytesReceived = 0;
                    c.BytesToRecieve = length;
                    c.BeginReceive(c.recieveBuffer, 0, length, SocketFlags.None, callback, id, out id.ErrorCode);
                }
            }
            catch (Exception e) { ConnectionManager.CleanupSocket(id, true, "accept: " + e.Message); }
        }

        /// <summary>Reads what a link sent until the expected count; true once all of it is there.</summary>
        private bool EndReceivePart(IAsyncResult result, AsyncCallback again)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            lock (id)
            {
                PeerConnectionBase c = id.Peer.Connection;
                if (c == null) return false;
                int n = c.EndReceive(result, out id.ErrorCode);
                if (n == 0 || id.ErrorCode != SocketError.Success)
                    throw new SocketException((int)SocketError.ConnectionReset);
                c.BytesReceived += n;
                if (c.BytesReceived < c.BytesToRecieve)
                {
                    c.BeginReceive(c.recieveBuffer, c.BytesReceived, c.BytesToRecieve - c.BytesReceived, SocketFlags.None, again, id, out id.ErrorCode);
                    return false;
                }
                return true;
            }
        }

        private void OnSKeyReceived(IAsyncResult result)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            try
            {
                if (!EndReceivePart(result, skeyReceived)) return;
                byte[] skey = new byte[SKeyLength];
                Buffer.BlockCopy(id.Peer.Connection.recieveBuffer, 0, skey, 0, SKeyLength);
                if (!AcceptSKey(skey))
                {
                    ConnectionManager.CleanupSocket(id, true, "unknown key");
                    return;
                }
                id.Peer.EncryptionKey = skey;
                Receive(id, 68, handshakeReceived);
            }
            catch (Exception e) { ConnectionManager.CleanupSocket(id, true, "key: " + e.Message); }
        }

        /// <summary>Whether an initiating peer's key is one this engine expects.</summary>
        protected virtual bool AcceptSKey(byte[] skey) { return true; }

        /// <summary>
        /// Ends the read of an incoming link's 68-byte handshake (from the listener, or a relayed link
        /// set up by the caller). Handlers of IncomingConnection may claim it; else it joins the torrent
        /// its info hash names, or is closed.
        /// </summary>
        public void onPeerHandshakeReceived(IAsyncResult result)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;
            try
            {
                if (!EndReceivePart(result, handshakeReceived)) return;

                IncomingConnectionEventArgs e = new IncomingConnectionEventArgs(id);
                EventHandler<IncomingConnectionEventArgs> h = IncomingConnection;
                if (h != null)
                    foreach (EventHandler<IncomingConnectionEventArgs> one in h.GetInvocationList())
                    {
                        one(this, e);
                        if (e.Handled) return;
                    }

                HandshakeMessage hs = new HandshakeMessage();
                PeerConnectionBase c = id.Peer.Connection;
                hs.Decode(c.recieveBuffer, 0, c.BytesToRecieve);
                BufferManager.FreeBuffer(ref c.recieveBuffer);
                c.ClientApp = new PeerID(hs.PeerId);

                TorrentManager tm = FindTorrent(hs.InfoHash);
                if (hs.ProtocolString != HandshakeMessage.BitTorrentProtocol || tm == null || tm.State == TorrentState.Stopped)
                {
                    ConnectionManager.CleanupSocket(id, true, "no such torrent");
                    return;
                }
                id.TorrentManager = tm;
                if (!AcceptIncomingPeer(tm, id))
                {
                    ConnectionManager.CleanupSocket(id, true, "peer refused");
                    return;
                }
                ConnectionManager.AnswerHandshake(tm, id);
            }
            catch (Exception ex) { ConnectionManager.CleanupSocket(id, true, "handshake: " + ex.Message); }
        }

        /// <summary>Last say on an incoming link to a torrent (the link knows its peer's key).</summary>
        protected virtual bool AcceptIncomingPeer(TorrentManager manager, PeerConnectionID id)
        {
            return manager.Peers.AddAvailable(id);
        }

        private TorrentManager FindTorrent(byte[] infoHash)
        {
            foreach (ITorrentManager m in Torrents)
            {
                byte[] h = m.Torrent.InfoHash;
                bool same = h.Length == infoHash.Length;
                for (int i = 0; same && i < h.Length; i++) same = h[i] == infoHash[i];
                if (same) return m as TorrentManager;
            }
            return null;
        }

        public virtual void Dispose()
        {
            Stop();
        }
    }
}
