// Stand-in for MonoTorrent.Client (a private MonoTorrent fork no registry serves): a peer, the id of
// one link to it, the buffer pool and the log, as the peer-to-peer layer drives them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using MonoTorrent.Client.Managers;

namespace MonoTorrent.Client
{
    public delegate void MessagingCallback(PeerConnectionID id);

    public enum TransferType { Protocol, Piece }

    /// <summary>Which list of a torrent's peers a link is kept in.</summary>
    public enum PeerType { Available, Connecting, Connected, Multiplexed }

    public class Peer
    {
        private readonly string peerId;
        private readonly string location;

        public Peer(string peerId, string location)
        {
            this.peerId = peerId ?? string.Empty;
            this.location = location;
        }

        public string PeerId { get { return peerId; } }
        /// <summary>"address:port".</summary>
        public string Location { get { return location; } }
        public PeerConnectionBase Connection { get; set; }
        /// <summary>The key (an info hash) the link's encryption is started with.</summary>
        public byte[] EncryptionKey { get; set; }
        public bool IsRelayed { get; set; }
        public bool ActiveReceive { get; set; }
        public bool ActiveSend { get; set; }
        public int HashFails { get; set; }
        public int FailedConnectionAttempts { get; set; }
        public DateTime LastConnectionAttempt { get; set; }
        public int CleanedUpCount { get; set; }
        /// <summary>Whether the peer holds every piece (learnt from its bitfield).</summary>
        public bool IsSeeder { get; internal set; }

        public void ClearConnectionAttempts()
        {
            FailedConnectionAttempts = 0;
            LastConnectionAttempt = DateTime.MinValue;
        }

        public override string ToString() { return location; }
    }

    /// <summary>One link to a peer, for a torrent or (with no torrent) for the caller's own protocol.</summary>
    public class PeerConnectionID
    {
        protected Guid m_peer_id;
        protected bool m_incoming;
        private readonly Peer peer;

        /// <summary>Result of the last asynchronous socket call on this link.</summary>
        public SocketError ErrorCode;

        public PeerConnectionID(Peer peer) : this(peer, null) { }

        public PeerConnectionID(Peer peer, ITorrentManager manager)
        {
            this.peer = peer;
            TorrentManager = manager;
        }

        public Peer Peer { get { return peer; } }
        public ITorrentManager TorrentManager { get; set; }

        public Guid PeerId
        {
            get { return m_peer_id; }
            set { m_peer_id = value; }
        }

        public bool IsIncomingConnection
        {
            get { return m_incoming; }
            set { m_incoming = value; }
        }

        /// <summary>The remote pieces, once its bitfield arrived.</summary>
        internal MonoTorrent.Common.BitField RemoteBitField { get; set; }
        /// <summary>The piece asked for and not yet received, or -1; and when it was asked.</summary>
        internal int PendingPiece = -1;
        internal DateTime PendingSince;

        public override string ToString()
        {
            return (m_peer_id == Guid.Empty ? string.Empty : m_peer_id + "@") + (peer == null ? "?" : peer.Location);
        }
    }

    public enum BufferType { SmallMessageBuffer, MediumMessageBuffer, LargeMessageBuffer, BlockSized, SendingQueue }

    /// <summary>Hands out message buffers (the sizes of the original pool) and takes them back.</summary>
    public class BufferManager
    {
        public static readonly byte[] EmptyBuffer = new byte[0];

        public const int SmallMessageBufferSize = 256;
        public const int MediumMessageBufferSize = 2048;
        public const int LargeMessageBufferSize = 16 * 1024 + 32;
        public const int BlockSize = 16 * 1024 + 32;

        private readonly Stack<byte[]> large = new Stack<byte[]>();

        public void GetBuffer(ref byte[] buffer, BufferType type)
        {
            switch (type)
            {
                case BufferType.SmallMessageBuffer: GetBuffer(ref buffer, SmallMessageBufferSize); break;
                case BufferType.MediumMessageBuffer: GetBuffer(ref buffer, MediumMessageBufferSize); break;
                default: GetBuffer(ref buffer, LargeMessageBufferSize); break;
            }
        }

        /// <summary>A buffer of at least <paramref name="minLength"/> bytes; the old one must have been freed.</summary>
        public void GetBuffer(ref byte[] buffer, int minLength)
        {
            if (buffer != null && buffer != EmptyBuffer)
                FreeBuffer(ref buffer);
            if (minLength <= LargeMessageBufferSize)
            {
                lock (large)
                    buffer = large.Count > 0 ? large.Pop() : null;
                if (buffer == null)
                    buffer = new byte[LargeMessageBufferSize];
            }
            else
                buffer = new byte[minLength];
        }

        public void FreeBuffer(ref byte[] buffer)
        {
            if (buffer == null || buffer == EmptyBuffer)
                return;
            if (buffer.Length == LargeMessageBufferSize)
                lock (large)
                    if (large.Count < 64) large.Push(buffer);
            buffer = EmptyBuffer;
        }
    }

    /// <summary>The engine's trace log.</summary>
    public static class Logger
    {
        private static readonly List<TraceListener> listeners = new List<TraceListener>();

        public static void AddListener(TraceListener listener)
        {
            lock (listeners) listeners.Add(listener);
        }

        public static void Log(string message)
        {
            lock (listeners)
                foreach (TraceListener l in listeners) l.WriteLine(message);
        }

        public static void Log(PeerConnectionID id, string message)
        {
            Log((id == null ? string.Empty : id.ToString()) + ": " + message);
        }

        public static void FlushToDisk(PeerConnectionID id)
        {
            lock (listeners)
                foreach (TraceListener l in listeners) l.Flush();
        }
    }
}
