// Stand-in for MonoTorrent.Client.PeerConnectionBase (a private MonoTorrent fork no registry serves):
// the state of one link — send/receive buffers and counters, the outgoing message queue — and the
// asynchronous calls each kind of link (TCP, relayed, multiplexed) implements.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
    public abstract class PeerConnectionBase : IDisposable
    {
        public byte[] sendBuffer = BufferManager.EmptyBuffer;
        public byte[] recieveBuffer = BufferManager.EmptyBuffer;

        private readonly Queue<IPeerMessageInternal> sendQueue = new Queue<IPeerMessageInternal>();
        private readonly IEncryptor encryptor;
        private readonly BitField bitField;

        protected PeerConnectionBase(int bitfieldLength, IEncryptor encryptor)
        {
            this.encryptor = encryptor;
            bitField = new BitField(bitfieldLength);
            LastMessageReceived = LastMessageSent = DateTime.Now;
        }

        public IEncryptor Encryptor { get { return encryptor; } }
        public BitField BitField { get { return bitField; } }

        public int BytesSent { get; set; }
        public int BytesToSend { get; set; }
        public int BytesReceived { get; set; }
        public int BytesToRecieve { get; set; }

        /// <summary>Total bytes moved on this link, pieces and protocol apart.</summary>
        public long PieceBytesReceived { get; private set; }
        public long ProtocolBytesReceived { get; private set; }
        public long PieceBytesSent { get; private set; }
        public long ProtocolBytesSent { get; private set; }

        public bool ProcessingQueue { get; set; }
        public MessagingCallback MessageReceivedCallback { get; set; }
        public MessagingCallback MessageSentCallback { get; set; }
        public IPeerMessageInternal CurrentlySendingMessage { get; set; }
        public DateTime LastMessageReceived { get; set; }
        public DateTime LastMessageSent { get; set; }
        public PeerID ClientApp { get; set; }

        public abstract byte[] AddressBytes { get; }

        /// <summary>The engine never chokes and has no fast-peer extension: every request is answered.</summary>
        public bool AmChoking { get { return false; } }
        /// <summary>
        /// Both choke flags stay false in this stub. MonoTorrent starts a link with both sides
        /// choking and changes them as choke and unchoke messages pass.
        /// </summary>
        public bool IsChoking { get { return false; } }
        public bool SupportsFastPeer { get { return false; } }
        /// <summary>We want a piece the peer has.</summary>
        public bool AmInterested { get; internal set; }
        public bool IsInterestingToMe { get { return AmInterested; } }
        /// <summary>The peer lacks a piece we have.</summary>
        public bool IsInterested { get; internal set; }

        public void EnQueue(IPeerMessageInternal message)
        {
            lock (sendQueue) sendQueue.Enqueue(message);
        }

        public IPeerMessageInternal DeQueue()
        {
            lock (sendQueue) return sendQueue.Count > 0 ? sendQueue.Dequeue() : null;
        }

        public int QueueLength
        {
            get { lock (sendQueue) return sendQueue.Count; }
        }

        public void ReceivedBytes(int count, TransferType type)
        {
            BytesReceived += count;
            if (type == TransferType.Piece) PieceBytesReceived += count; else ProtocolBytesReceived += count;
        }

        public void SentBytes(int count, TransferType type)
        {
            BytesSent += count;
            LastMessageSent = DateTime.Now;
            if (type == TransferType.Piece) PieceBytesSent += count; else ProtocolBytesSent += count;
        }

        internal abstract void StartEncryption();
        internal abstract void StartEncryption(byte[] initialBuffer, int offset, int count);
        internal abstract void BeginConnect(AsyncCallback peerEndCreateConnection, PeerConnectionID id);
        internal abstract void BeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode);
        internal abstract void BeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode);
        internal abstract void EndConnect(IAsyncResult result);
        internal abstract int EndSend(IAsyncResult result, out SocketError errorCode);
        internal abstract int EndReceive(IAsyncResult result, out SocketError errorCode);

        public abstract void Dispose();
    }
}
