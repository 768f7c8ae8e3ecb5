/*
 * Implements a virtual peer connection that carries MonoTorrent traffic through a relay,
 * delegating sending and control to the shared SEP2PConnectionManager singleton. Each end has a
 * local id and a destination id. Connecting exchanges an 18-byte accept message holding the remote
 * id and peer Guid, after which EndConnect registers the connection with the manager. Incoming
 * bytes arrive through HandleReceive, which fills the single receive registered by BeginReceive
 * and keeps any surplus in an internal buffer for the next one. Dispose marks the connection
 * released with a five-second grace period and sends an empty payload to the relay.
 */
using System;
using System.Text;
using MonoTorrent.Client;
using MonoTorrent.Client.PeerMessages;
using System.IO;
using MonoTorrent.Client.Connections;

using Com.EltaNex.Common.P2P;
using MonoTorrent.Common;
using MonoTorrent.Client.Encryption;
using System.Net.Sockets;
using System.ComponentModel;

namespace Com.EltaNex.P2P
{
	public class MultiplexedConnection : PeerConnectionBase
	{
        /// <summary>
        /// Shared by every instance; all relay sends and connection registration go through it.
        /// </summary>
        private static readonly SEP2PConnectionManager _cm = SEP2PConnectionManager.Instance;

		private readonly Guid m_pid;
        private PeerConnectionID m_pcid;
		
		private readonly short m_id = 0;
		/// <summary>
		/// Stays -1 unless the constructor supplied it, until EndConnect reads the remote id from
		/// the accept message.
		/// </summary>
		private short m_toId = -1;

        /// <summary>
        /// Byte count of the last send the manager accepted; EndSend reports it, so it reflects
        /// only the most recent BeginSend.
        /// </summary>
        private int m_sendL = 0;

        /// <summary>
        /// Holds bytes that arrived with no receive waiting or beyond what the pending receive
        /// asked for; the valid data is m_bufferDataCount bytes starting at m_bufferOffset.
        /// </summary>
        private byte[] m_internalBuffer = null;
        private int m_bufferOffset = 0;
        private int m_bufferDataCount = 0;

        private bool m_connected = false;

        /// <summary>
        /// Tick count after which CanBeFreed turns true; -1 means Dispose has not run.
        /// </summary>
        private long m_released = -1;

        /// <summary>
        /// Tracks the one receive in progress. While connecting it holds the accept message, and
        /// afterwards a BeginReceive request; received counts the bytes delivered so far.
        /// </summary>
        private class PendingReceive
        {
            public byte[] buffer;
            public int offset;
            public int toReceive;
            public AsyncCallback asyncCallback;
            public PeerConnectionID id;

            public int received;
            public SocketError error;

            public PendingReceive(byte[] b, int o, int c, AsyncCallback cb, PeerConnectionID pcid)
            {
                buffer = b;
                offset = o;
                toReceive = c;
                asyncCallback = cb;
                id = pcid;
                received = 0;
                error = SocketError.Success;
            }
        }

        private PendingReceive m_pending_rcv = null;

        /// <summary>
        /// The base gets the torrent's bitfield length, or 0 without a TorrentManager, and no
        /// encryption; fromId must be positive or ArgumentException is thrown.
        /// </summary>
        public MultiplexedConnection(short fromId, short toId, Guid pid, PeerConnectionID pcid) : base(pcid.TorrentManager == null ? 0 : pcid.TorrentManager.Bitfield.Length, new NoEncryption())
        {
			if (fromId <= 0)
				throw new ArgumentException();

			m_id = fromId;
			m_toId = toId;
			m_pid = pid;
            m_pcid = pcid;
        }
        public bool Connected
        {
            get { return m_connected; }
        }
        public bool CanBeFreed
        {
            get { return m_released != -1 && m_released <= DateTime.Now.Ticks; }
        }
        public bool Released
        {
            get { return m_released != -1; }
        }

        public PeerConnectionID PeerConnectionID
        {
            get { return m_pcid; }
        }
		public short ConnectionId
		{
			get { return m_id; }
		}
		public short DestinationId
		{
			get { return m_toId; }
		}
		public Guid PeerId
		{
			get { return m_pid; }
		}

        /// <summary>
        /// Used on the accepting side: it marks the connection connected before the manager sends
        /// the accept, and throws if the manager refuses.
        /// </summary>
        public void SendAccept()
        {
            lock (this)
            {
                m_connected = true;
            }
            Console.Out.WriteLine(" > {1} > {0}:{2} > SendAccept", m_pid, m_id, m_toId);
            if (!_cm.AcceptMultiplexedConnection(m_id, m_pid, m_toId))
                throw new Exception("invalid_accept_send");
        }

        /// <summary>
        /// Multiplexed links have no encryption stage, so both overrides do nothing.
        /// </summary>
        internal override void StartEncryption()
        {
        }

        internal override void StartEncryption(byte[] initialBuffer, int offset, int count)
        {
        }

        /// <summary>
        /// The Test methods are public wrappers that forward to the matching internal overrides
        /// unchanged.
        /// </summary>
        public void TestBeginConnect(AsyncCallback peerEndCreateConnection, PeerConnectionID id)
        {
            BeginConnect(peerEndCreateConnection, id);
        }

        internal override void BeginConnect(AsyncCallback peerEndCreateConnection, PeerConnectionID id)
        {
            if (m_connected)
                throw new Exception("already_connected");

            if (m_pending_rcv != null)
                throw new Exception("connecting");

            Console.Out.WriteLine(" {0} > {1}:{2} > BeginConnect", m_id, m_pid, m_toId);
            
            // If the manager agrees, an 18-byte pending receive waits for the accept message: a
            // 2-byte remote id, then the 16-byte peer Guid. Otherwise the callback fires at once,
            // and EndConnect, finding no pending receive, throws with SocketError.Fault.
            if (_cm.InitMultiplexedConnection(m_pid, m_id))
            {
                m_pending_rcv = new PendingReceive(new byte[2 + 16], 0, 2 + 16, peerEndCreateConnection, id);
            }
            else
            {
                peerEndCreateConnection.BeginInvoke(new MonoTorrent.Client.Encryption.RelayConnection.AsyncRelayResult(id), null, null);
            }
        }

        internal override void BeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            // Only one receive may be outstanding; a second call throws, and ActiveReceive is
            // cleared before rethrowing.
            lock (this)
            {
                try
                {
                    if (m_pending_rcv != null)
                        throw new InvalidOperationException();
                    m_pending_rcv = new PendingReceive(buffer, offset, count, asyncCallback, id);
                    errorCode = m_pending_rcv.error;
                    id.Peer.ActiveReceive = true;
                }
                catch
                {
                    id.Peer.ActiveReceive = false;
                    throw;
                }
                // Bytes buffered earlier are replayed at once, so a receive can complete from
                // stored data; HandleReceive re-enters this lock, which Monitor allows.
                if (m_internalBuffer != null)
                    HandleReceive(m_internalBuffer, m_bufferOffset, m_bufferDataCount);
            }
        }

        internal void HandleReceive(byte[] buffer, int offset, int count)
        {
            lock (this)
            {
                // Ignores a null buffer, a range past its end, and data arriving unconnected when
                // nothing waits for it.
                if (buffer == null || buffer.Length < offset + count)
                    return;

                if (!m_connected && m_pending_rcv == null)
                    return;

                // While unconnected, the first delivery must be the whole accept message in one
                // piece; it is copied into the pending buffer for EndConnect to parse.
                if (!m_connected && m_pending_rcv != null && m_pending_rcv.received == 0)
                {
                    Console.Out.WriteLine("{0} > {1}:{2} > Handle Accept message", m_id, m_pid, m_toId);
                    if (count != m_pending_rcv.toReceive)
                        throw new InvalidDataException(count + " / " + m_pending_rcv.toReceive);

                    Buffer.BlockCopy(buffer, offset, m_pending_rcv.buffer, m_pending_rcv.offset, count);
                    m_pending_rcv.received = count;
                    m_pending_rcv.asyncCallback.BeginInvoke(new MonoTorrent.Client.Encryption.RelayConnection.AsyncRelayResult(m_pending_rcv.id), null, null);
                    return;
                }

                int l = count;

                // When nothing is waiting, or the pending receive is already full, the bytes are
                // kept for later.
                if (m_pending_rcv == null || m_pending_rcv.toReceive == m_pending_rcv.received) 
                {
                    // save into the internal buffer
                    SaveIntoInternalBuffer(buffer, offset, count);
                }
                else if (m_pending_rcv.asyncCallback != null)
                {
                    // Starts at the bytes already delivered and grows as data is copied into
                    // recieveBuffer; it ends as the new delivered total.
                    int toReceive = m_pending_rcv.received;

                    // first : use intrenal buffer
                    if (m_bufferDataCount > 0)
                    {
                        // For a 100-byte receive, 30 buffered bytes are all taken and the buffer
                        // empties. With 130 buffered, 100 are taken and 30 remain at the old
                        // offset plus 100.
                        if (m_pending_rcv.toReceive - toReceive > m_bufferDataCount)
                        {
                            Buffer.BlockCopy(m_internalBuffer, m_bufferOffset, recieveBuffer, m_pending_rcv.offset + toReceive, m_bufferDataCount);
                            toReceive += m_bufferDataCount;
                            m_bufferOffset = 0;
                            m_bufferDataCount = 0;
                        }
                        else if (m_pending_rcv.toReceive - toReceive <= m_bufferDataCount)
                        {
                            Buffer.BlockCopy(m_internalBuffer, m_bufferOffset, recieveBuffer, m_pending_rcv.offset + toReceive, m_pending_rcv.toReceive - toReceive);
                            m_bufferDataCount -= m_pending_rcv.toReceive - toReceive;
                            if (m_bufferDataCount == 0)
                                m_bufferOffset = 0;
                            else
                                m_bufferOffset += m_pending_rcv.toReceive - toReceive;
                            toReceive = m_pending_rcv.toReceive;
                        }
                    }

                    // second : complete receive with direct buffer
                    if (buffer != m_internalBuffer)
                    {
                        // Continuing the example with 30 taken from the buffer: if 90 bytes
                        // arrive, 70 are copied and 20 saved. If exactly 70 arrive, neither branch
                        // runs and all 70 are copied.
                        if (m_pending_rcv.toReceive - toReceive > count)
                            l = count;
                        else if (m_pending_rcv.toReceive - toReceive < count)
                        {
                            l = m_pending_rcv.toReceive - toReceive;
                            SaveIntoInternalBuffer(buffer, offset + l, count - l);
                        }

                        if (l > 0)
                        {
                            Buffer.BlockCopy(buffer, offset, recieveBuffer, m_pending_rcv.offset + toReceive, l);
                            toReceive += l;
                        }
                    }
                    // The callback fires only when this call delivered new bytes.
                    if (toReceive - m_pending_rcv.received > 0)
                    {
                        if (toReceive == 0)
                        {
                            Console.Out.WriteLine(" > Mux " + m_id + " BeginReceive 0");
                            m_pending_rcv.error = SocketError.NoData;
                        }
                        m_pending_rcv.received = toReceive;
                        m_pending_rcv.asyncCallback.BeginInvoke(new MonoTorrent.Client.Encryption.RelayConnection.AsyncRelayResult(m_pending_rcv.id), null, null);
                    }
                }
            }
        }

        /// <summary>
        /// If free space is short, it allocates an array of exactly the buffered plus new count,
        /// moving existing data to its start. Otherwise existing data shifts to index 0. Either way
        /// the new bytes are appended and m_bufferOffset ends at 0.
        /// </summary>
        private void SaveIntoInternalBuffer(byte[] buffer, int offset, int count)
        {
            if (m_internalBuffer == null || m_internalBuffer.Length - m_bufferDataCount < count)
            {
                byte[] tmp = new byte[m_bufferDataCount + count];
                if (m_bufferDataCount > 0)
                    Buffer.BlockCopy(m_internalBuffer, m_bufferOffset, tmp, 0, m_bufferDataCount);
                m_internalBuffer = tmp;
            }
            else
            {
                if (m_bufferOffset > 0 && m_bufferDataCount > 0)
                    Buffer.BlockCopy(m_internalBuffer, m_bufferOffset, m_internalBuffer, 0, m_bufferDataCount);
            }
            m_bufferOffset = 0;
            Buffer.BlockCopy(buffer, offset, m_internalBuffer, m_bufferDataCount, count);
            m_bufferDataCount += count;
        }


        internal override void BeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
			// Sends are accepted only for a peer whose current connection is this instance.
			if (id.Peer.Connection != this)
				throw new InvalidAsynchronousStateException();

			id.Peer.ActiveSend = true;

            try
            {
                // The manager forwards the bytes to the relay addressed by peer Guid and
                // destination id; a false return reports ConnectionAborted without throwing.
                if (_cm.BeginSendMuxMsgToRelay(m_pid, m_toId, buffer, offset, count, asyncCallback, id))
                {
                    errorCode = SocketError.Success;
                    m_sendL = count;
                }
                else
                {
                    errorCode = SocketError.ConnectionAborted;
                    m_sendL = 0;
                }
            }
            catch
            {
                id.Peer.ActiveSend = false;
                throw;
            }
        }

        public void TestEndConnect(IAsyncResult result)
        {
            EndConnect(result);
        }

        public void TestBeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            BeginSend(buffer, offset, count, socketFlags, asyncCallback, id, out errorCode);
        }

        public void TestBeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            BeginReceive(buffer, offset, count, socketFlags, asyncCallback, id, out errorCode);
        }

        internal override void EndConnect(IAsyncResult result)
        {
            try
            {
                // Valid only while unconnected and after the pending buffer was filled by the
                // accept message.
                if (m_connected || m_pending_rcv == null || m_pending_rcv.buffer == null)
                    throw new SocketException((int)SocketError.Fault);

                byte[] pid = new byte[16];

                Buffer.BlockCopy(m_pending_rcv.buffer, 2, pid, 0, 16);
                // A peer Guid other than the expected one rejects the link with AccessDenied.
                if (m_pid != new Guid(pid))
                    throw new SocketException((int)SocketError.AccessDenied);

                // The first two bytes give the remote id, read by BitConverter in machine byte
                // order; zero or negative ids are refused.
                m_toId = System.BitConverter.ToInt16(m_pending_rcv.buffer, 0);
                if (m_toId <= 0)
                    throw new SocketException((int)SocketError.OperationNotSupported);

                m_connected = true;
                // Clearing the pending receive frees the slot for the first BeginReceive.
                m_pending_rcv = null;

                _cm.MuxConnectionReady(this);

                Console.Out.WriteLine(" {0} > {1}:{2} > Endconnect", m_id, m_pid, m_toId);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Reports the count from the last BeginSend only when the result completed; ActiveSend is
        /// cleared either way.
        /// </summary>
        internal override int EndSend(IAsyncResult result, out SocketError errorCode)
        {
            int bytesTransferred;
            PeerConnectionID pcid = (PeerConnectionID) result.AsyncState;
            try
            {
                if (result.IsCompleted)
                {
                    bytesTransferred = m_sendL;
                    errorCode = SocketError.Success;
                }
                else
                {
	                bytesTransferred = 0;
                    errorCode = SocketError.NetworkReset;
                }
            }
            finally
            {
                pcid.Peer.ActiveSend = false;
            }
            return bytesTransferred;
        }

		internal override int EndReceive(IAsyncResult result, out SocketError errorCode)
		{
            lock (this)
            {
                PeerConnectionID pcid = (PeerConnectionID)result.AsyncState;
                if (pcid.Peer.Connection != this)
                    throw new InvalidAsynchronousStateException();

                pcid.Peer.ActiveReceive = false;

                // With no pending receive, as after Reset, zero bytes are returned with
                // Interrupted.
                if (m_pending_rcv == null)
                {
                    errorCode = SocketError.Interrupted;
                    return 0;
                }
                int recv = m_pending_rcv.received;
                // Zero bytes are reported as NotConnected once released or when the result did not
                // complete; otherwise the stored error is used, such as OperationAborted set by
                // Dispose.
                if (recv == 0)
                {
                    if (Released || !result.IsCompleted)
                        errorCode = SocketError.NotConnected;
                    else 
                        errorCode = m_pending_rcv.error;
                    Console.Out.WriteLine(m_id + " > " + m_pid + ":" + m_toId + " | End receive 0: released ? " + Released);
                }
                else
                    errorCode = m_pending_rcv.error;

                // Clearing the slot lets the next BeginReceive register.
                m_pending_rcv = null;
                return recv;
            }
		}


        public override void Dispose()
        {
            lock (this)
            {
                // CanBeFreed stays false for five seconds after this point.
                m_released = DateTime.Now.AddSeconds(5).Ticks;
                _cm.ReleaseRelayedConnection(m_pcid);
                m_pcid = null;
            }
            
            // A waiting receive is completed with zero bytes and OperationAborted, so EndReceive
            // returns 0 to its owner.
            if (m_pending_rcv != null && m_pending_rcv.asyncCallback != null)
            {
                m_pending_rcv.received = 0;
                m_pending_rcv.error = SocketError.OperationAborted;
                m_pending_rcv.asyncCallback.BeginInvoke(new MonoTorrent.Client.Encryption.RelayConnection.AsyncRelayResult(m_pending_rcv.id), null, null);
            }
            // The empty payload goes to the known remote id when it is positive, otherwise to the
            // negated local id.
            if (m_toId > 0)
                _cm.BeginSendMuxMsgToRelay(m_pid, m_toId, BufferManager.EmptyBuffer, 0, 0, null, null);
            else
                _cm.BeginSendMuxMsgToRelay(m_pid, (short)(-m_id), BufferManager.EmptyBuffer, 0, 0, null, null);
        }

        /// <summary>
        /// Does nothing unless id is negative, in which case its negation is used as the
        /// destination of an empty payload.
        /// </summary>
        public static void DisposeOpening(Guid pid, short id)
        {
            if (id < 0)
                _cm.BeginSendMuxMsgToRelay(pid, (short)(-id), BufferManager.EmptyBuffer, 0, 0, null, null);
        }

        /// <summary>
        /// Drops the pending receive and all buffered bytes but keeps the internal array for reuse.
        /// </summary>
        internal void Reset()
        {
            lock (this)
            {
                m_pending_rcv = null;
                m_bufferDataCount = 0;
                m_bufferOffset = 0;
            }
        }

		/// <summary>
		/// Returns 4 bytes from a new random int on each call, not taken from any network address.
		/// </summary>
		public override byte[] AddressBytes { get { return BitConverter.GetBytes(new Random().Next(int.MaxValue)); } }
		public override string ToString() { return m_id + " > " + m_pid + ":" + m_toId; }
    }
}
