/*
 * Manages synchronization links between peers, either as encrypted direct TCP connections
 * identified by the SYNCHRO_PROTOCOL_V1 handshake or as links carried over the RalsaTix relay, and
 * multiplexes torrent peer connections over that relay. Outgoing direct links go through
 * ConnectToPeer, EndCreateConnection, onEncryptorReady and onPeerHandshakeReceived, and incoming
 * ones enter through IncomingSynchroConnection. Both then read length-prefixed messages into
 * HandleMessage, which relayed messages reach too. Shared state sits in dictionaries keyed by peer
 * Guid or by mux channel id, guarded by monitor locks and a reader-writer lock. CleanupConnection
 * is the common teardown, and RegisterFileShareEngine must run before any connection is made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Text;

using Com.EltaNex.P2P;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Relay;

using MonoTorrent.Client.Encryption;
using MonoTorrent.Client;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Common;

namespace Com.EltaNex.Common.P2P
{
    using Logger = MonoTorrent.Client.Logger; // namespace Com.EltaNex.Logger (005) shadows the engine's log
    /// <summary>
    /// Singleton connection manager that RegisterFileShareEngine hands to
    /// ClientEngine.ConnectionManager as a connection builder. The torrent engine can then open
    /// relayed connections through GetRelayedConnection and detach them through
    /// ReleaseRelayedConnection.
    /// </summary>
    public sealed class SEP2PConnectionManager : ISpecialConnectionBuilder
    {
        #region Members

        #region constants

        /// <summary>
        /// Protocol string written into every synchronization handshake and compared when one is
        /// received. Incoming handshakes with another string are left to the engine, and outgoing
        /// ones with another string are cleaned up as a bad protocol.
        /// </summary>
        public static string SYNCHRO_PROTOCOL_V1 = "SE Synchro protocol";
        /// <summary>
        /// Upper bound, in bytes, on a length prefix accepted by onPeerMessageLengthReceived; here
        /// 10240. A larger or negative prefix closes the connection.
        /// </summary>
        public static int MAX_PACKET_LENGTH = 1024 * 10;
        #endregion

        #region Singleton

        private static readonly Object syncRoot = new Object();   // thread safe singleton pattern       
        /// <summary>
        /// Volatile so that a thread skipping the lock in Instance reads a fully published
        /// reference rather than a cached or partly written one.
        /// </summary>
        private static volatile SEP2PConnectionManager _instance;

        /// <summary>
        /// Single instance of the connection manager.
        /// </summary>
        public static SEP2PConnectionManager Instance
        {
            get
            {
                // The first check avoids the lock once the instance exists. The second check
                // inside the lock stops two threads that both saw null from each constructing a
                // manager.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new SEP2PConnectionManager();
                    }
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Engine that supplies settings, connection limits, the handshake callback for multiplexed
        /// peers and key registration. It is null until RegisterFileShareEngine, and the connection
        /// paths and the Settings getter dereference it.
        /// </summary>
        private FileShareEngine m_fse;
        /// <summary>
        /// Direct synchronization links whose handshake completed, at most one per remote peer id;
        /// a second link to the same peer is refused. Guarded by locking this dictionary, which is
        /// taken before m_half_open_connection when both are needed.
        /// </summary>
        private Dictionary<Guid, PeerConnection> m_synchro_connections = new Dictionary<Guid, PeerConnection>();
        /// <summary>
        /// Peers whose direct attempt failed fewer than three times, kept with their PeerConnection
        /// for a retry, or parked with a null value because the connection limit was reached.
        /// ConnectToPeer reuses and removes the entry. Changed under both dictionary locks.
        /// </summary>
        private Dictionary<Guid, PeerConnection> m_waiting_sync = new Dictionary<Guid, PeerConnection>();
        /// <summary>
        /// Outgoing direct attempts, from BeginConnect until the handshake completes or fails. An
        /// entry here makes FindOrConnectToPeer and ConnectToPeer return without starting a second
        /// attempt to the same peer.
        /// </summary>
        private Dictionary<Guid, PeerConnection> m_half_open_connection = new Dictionary<Guid, PeerConnection>();

        /// <summary>
        /// Peers the relay reported unreachable. SendMessageToRelay skips them unless the send is
        /// forced or PeerMonitor reports them relayable, and creating a relayed link removes the
        /// entry again.
        /// </summary>
        private Dictionary<Guid, bool> discRelayPeers = new Dictionary<Guid,bool>();
        /// <summary>
        /// Synchronization links carried through the relay, at most one per peer id. They are
        /// created on demand by FindOrCreateRelayedConnection or InitRelayedConnection and removed
        /// by DisconnectRelayedSyncConnection.
        /// </summary>
        private Dictionary<Guid, PeerConnection> relayedPeers = new Dictionary<Guid, PeerConnection>();

        /// <summary>
        /// Handler for message ids other than the identity check and the multiplexing frame. While
        /// it is null, such messages are accepted and ignored.
        /// </summary>
        private IP2PMessageHandler m_msg_handler = null;
        /// <summary>
        /// Handshake callback taken from the file-share engine in RegisterFileShareEngine. It
        /// continues an incoming multiplexed torrent connection once its handshake has been read.
        /// </summary>
        private AsyncCallback peerHandshakeReceived = null;

        /// <summary>
        /// For each remote peer, the multiplexed torrent connections that are ready or accepted,
        /// keyed by the remote side's channel id. Guarded by m_rwl.
        /// </summary>
        private Dictionary<Guid, Dictionary<Int16, MonoTorrent.Client.PeerConnectionID>> m_peer_mux = new Dictionary<Guid, Dictionary<Int16, MonoTorrent.Client.PeerConnectionID>>();
        /// <summary>
        /// Every local multiplexed channel, keyed by the local channel id that
        /// GetNewRelayedConnection allocates from 1 upward. Guarded by m_rwl.
        /// </summary>
        private Dictionary<Int16, MultiplexedConnection> m_mux_connections = new Dictionary<Int16, MultiplexedConnection>();
        /// <summary>
        /// Guards m_peer_mux and m_mux_connections. Lookups take the read lock, while allocation,
        /// registration and release take the write lock.
        /// </summary>
        private readonly System.Threading.ReaderWriterLock m_rwl = new System.Threading.ReaderWriterLock();

        /// <summary>
        /// Cleared by Stop. While false, FindOrCreateRelayedConnection and FindOrConnectToPeer
        /// return null and start nothing.
        /// </summary>
        private bool isRunning = true;

        #endregion

        #region Init

        /// <summary>
        /// Delegates created once in the constructor, so the socket and encryptor calls below can
        /// pass the same instances instead of building a delegate on each call.
        /// </summary>
        private AsyncCallback handshakeReceivedCallback;
        private MessagingCallback messageLengthReceivedCallback;
        private MessagingCallback messageReceivedCallback;
        private MessagingCallback onPeerCheckSentCallback;
        private AsyncCallback endCreateConnectionCallback;
        private AsyncCallback incomingConnectionAcceptedCallback;
        private AsyncCallback onEndReceiveMessageCallback;
        private AsyncCallback onEndSendMessageCallback;
        private EncryptorReadyHandler onEncryptorReadyHandler;
        private EncryptorIOErrorHandler onEncryptorIOErrorHandler;
        private EncryptorEncryptionErrorHandler onEncryptorEncryptionErrorHandler;
        /// <summary>
        /// Locations already reported as refusing connections, so the firewall warning in
        /// HandleConnectionError is written once per location.
        /// </summary>
        private readonly Dictionary<string, bool> _connectionRefused = new Dictionary<string, bool>();

        /// <summary>
        /// Private so that only Instance creates the manager. It builds the shared callbacks and
        /// subscribes to the static relay and PeerMonitor events this manager reacts to.
        /// </summary>
        private SEP2PConnectionManager()
        {
            onEndReceiveMessageCallback = new AsyncCallback(EndReceiveMessage);
            onEndSendMessageCallback = new AsyncCallback(EndSendMessage);
            endCreateConnectionCallback = new AsyncCallback(this.EndCreateConnection);
            handshakeReceivedCallback = new AsyncCallback(this.onPeerHandshakeReceived);

            incomingConnectionAcceptedCallback = new AsyncCallback(this.IncomingConnectionAccepted);
            onPeerCheckSentCallback = new MessagingCallback(this.onPeerCheckSent);
            messageLengthReceivedCallback = new MessagingCallback(this.onPeerMessageLengthReceived);
            messageReceivedCallback = new MessagingCallback(this.onPeerMessageReceived);
            onEncryptorReadyHandler = new EncryptorReadyHandler(this.onEncryptorReady);
            onEncryptorIOErrorHandler = new EncryptorIOErrorHandler(this.onEncryptorError);
            onEncryptorEncryptionErrorHandler = new EncryptorEncryptionErrorHandler(this.onEncryptorError);

            // An unreachable relay destination tears down its relayed and multiplexed connections.
            // An incoming relayed message is dispatched through HandleMessage, and a peer coming
            // online on the relay starts a relayed link.
            RalsaTix.DestinationNotAvailable += new EventHandler<RalsaTix.DestinationNotAvailableArgs>(RalsaTix_DestinationNotAvailable);
            RalsaTix.MessageReceived += new EventHandler<RalsaTix.MessageReceivedArgs>(RalsaTix_MessageReceived);
            RalsaTix.PeerConnection += new EventHandler<System.EventArgs>(RalsaTix_PeerConnection);
            // Losing the relay drops every multiplexed connection. A LAN connectivity change can
            // make this peer test its own reachability.
            PeerMonitor.RelayStateChanged += new EventHandler<RelayStateEventArgs>(PeerMonitor_RelayStateChanged);
            PeerMonitor.ConnectivityChanged += new EventHandler<ConnectivityEventArgs>(PeerMonitor_ConnectivityChanged);
        }

        /// <summary>
        /// Only re-enables creating connections after Stop; it does not reopen anything Stop
        /// closed.
        /// </summary>
        internal void Start()
        {
            isRunning = true;
        }

        internal void Stop()
        {
            isRunning = false;

            // The open links are copied into an array first, because CleanupConnection removes
            // entries from m_synchro_connections and changing the dictionary inside the foreach
            // would throw.
            PeerConnection[] opc = new PeerConnection[m_synchro_connections.Count];
            int i=0;
            foreach (KeyValuePair<Guid, PeerConnection> kv in m_synchro_connections)
            {
                opc[i] = kv.Value;
                i++;
            }

            for (i = 0; i < opc.Length; i++)
            {
                try
                {
                    // all is true, so cleanup is not delayed for pending sends or receives. An
                    // exception from one link is swallowed so the loop still closes the remaining
                    // ones.
                    CleanupConnection(opc[i], "Stop", true);
                }
                catch
                {
                }
            }
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Runs only when the LAN state changes while PeerMonitor says this peer is unreachable. It
        /// registers this peer's own key and dials its own id at its LAN location.
        /// IncomingSynchroConnection recognizes that self handshake, records the reachable location
        /// and unregisters the key.
        /// </summary>
        private void PeerMonitor_ConnectivityChanged(object sender, ConnectivityEventArgs e)
        {
            if (e.NetworkType == NetworkType.LAN && !PeerMonitor.AmIReachable)
            {
                string loc = PeerMonitor.GetLocation(Data.PeerId, e.NetworkType);
                RegisterPossibleSKey(Data.PeerId, PeerConnection.GetInfoHash(Data.PeerId));
                ConnectToPeer(Data.PeerId, loc);
            }
        }

        /// <summary>
        /// Link setup runs on the thread pool so the relay's event thread is not blocked. The event
        /// sender is expected to be the peer Guid.
        /// </summary>
        private void RalsaTix_PeerConnection(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.OnPeerOnlineOnRelay), sender);
        }

        /// <summary>
        /// Anything other than a Guid is ignored. Exceptions are traced here because nothing else
        /// catches them on a pool thread.
        /// </summary>
        private void OnPeerOnlineOnRelay(object id)
        {
            if (id == null || !(id is Guid))
                return;

            try
            {
                InitRelayedConnection((Guid)id);
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> OPOL: " + e);
            }
        }

        /// <summary>
        /// Entry point for the torrent engine to open an outgoing multiplexed connection. cid -1
        /// means the remote channel id is not known yet, so nothing is added to m_peer_mux and no
        /// accept is sent; MuxConnectionReady registers the connection later.
        /// </summary>
        public MonoTorrent.Client.PeerConnectionBase GetRelayedConnection(MonoTorrent.Client.PeerConnectionID pcid)
        {
            return GetNewRelayedConnection(pcid, -1);
        }

        /// <summary>
        /// Allocates a local channel id and a MultiplexedConnection under the write lock. cid is
        /// either the remote channel id of a channel the peer opened (positive) or -1 for a channel
        /// this side opens. It throws for a null or empty peer id and returns null when no id is
        /// free.
        /// </summary>
        private MonoTorrent.Client.PeerConnectionBase GetNewRelayedConnection(MonoTorrent.Client.PeerConnectionID pcid, Int16 cid)
        {
            if (pcid == null || pcid.PeerId == Guid.Empty)
                throw new ArgumentNullException();

            Int16 mid;
            MultiplexedConnection mc;
            Dictionary<short, MonoTorrent.Client.PeerConnectionID> ipcid;

            using (new WriterLock(m_rwl))
            {
                // Also creates this peer's map in m_peer_mux on first use. For a positive cid, it
                // cleans up any earlier connection registered under the same remote id.
                ipcid = GetPeerMuxConnections(pcid.PeerId, cid);

                // Ids are scanned from 1 upward, stopping at the first absent id or at the first
                // channel that can be freed; that channel is removed so its id is reused. Example:
                // with ids 1 and 2 busy and 3 absent, mid is 3; if channel 2 reports CanBeFreed,
                // mid is 2.
                for (mid = 1; mid < Int16.MaxValue; mid++)
                    if (m_mux_connections.TryGetValue(mid, out mc))
                    {
                        if (mc != null && mc.CanBeFreed)
                        {
                            m_mux_connections.Remove(mid);
                            break;
                        }
                    }
                    else
                        break;

                // Reaching Int16.MaxValue means ids 1 to 32766 are all held by channels that
                // cannot be freed, so the caller gets null.
                if (mid == Int16.MaxValue)
                {
                    Trace.WriteLine(" > No more Mux available ...");
                    return null;
                }

                mc = new MultiplexedConnection(mid, cid, pcid.PeerId, pcid);
                m_mux_connections.Add(mid, mc);

                // The connection is ready to do the peer protocol hanshake so we know
                // our destinatino id (peerId); be ready to receive multiplexed message
                if (cid > 0)
                    ipcid.Add(cid, pcid);
            }

            Console.Out.WriteLine("{3} + Get New relayed connection {0} > {1}:{2}", mc.ConnectionId, pcid.PeerId, mc.DestinationId, pcid.TorrentManager == null ? "" : pcid.TorrentManager.Torrent.Name);

            // The accept is sent after the write lock is released, and only for channels the
            // remote side opened.
            if (cid > 0)
            {
                mc.SendAccept();
            }

            return mc;
        }

        /// <summary>
        /// Builds a torrent-side connection id for a peer that already has a relayed
        /// synchronization link. It points at the relay location, uses this peer's own info hash as
        /// encryption key and is marked relayed. Returns null when no relayed link exists.
        /// </summary>
        internal MonoTorrent.Client.PeerConnectionID GetMultiplexedConnection(Guid pid, MonoTorrent.Client.Managers.ITorrentManager tm)
        {
            if (!relayedPeers.ContainsKey(pid))
                return null;

            MonoTorrent.Client.PeerConnectionID ipcid = new MonoTorrent.Client.PeerConnectionID(new MonoTorrent.Client.Peer(string.Empty, RalsaTix.Location) { EncryptionKey = PeerConnection.GetInfoHash(Data.PeerId), IsRelayed = true }, tm);
            ipcid.PeerId = pid;
            return ipcid;
        }

        /// <summary>
        /// Thread-pool continuation of IncomingSynchroConnection: it answers the remote handshake
        /// with this peer's own handshake, and IncomingConnectionAccepted continues once the send
        /// completes.
        /// </summary>
        private void HandleIncomingConnection(object pcid)
        {
            PeerConnection pc = pcid as PeerConnection;

            if (pc == null)
                return;

            try
            {
                // The handshake carries this peer's info hash and engine peer id. The other side
                // compares the hash with the one it derives from the id it dialed.
                HandshakeMessage hs = new HandshakeMessage(PeerConnection.GetInfoHash(Data.PeerId), ClientEngine.PeerId, SYNCHRO_PROTOCOL_V1);
                ClientEngine.BufferManager.GetBuffer(ref pc.Peer.Connection.sendBuffer, BufferType.BlockSized);
                pc.Peer.Connection.BytesSent = 0;
                pc.Peer.Connection.BytesToSend = hs.Encode(pc.Peer.Connection.sendBuffer, 0);
                Logger.Log(pc, "Send my handshake");
                pc.Peer.Connection.BeginSend(pc.Peer.Connection.sendBuffer, 0, pc.Peer.Connection.BytesToSend, SocketFlags.None, incomingConnectionAcceptedCallback, pc, out pc.ErrorCode);
                pc.Peer.Connection.ProcessingQueue = false;
            }
            catch
            {
                // Any failure cleans up the link, which also removes it from
                // m_synchro_connections, where IncomingSynchroConnection registered it.
                CleanupConnection(pc, "HIC error");
            }
        }

        /// <summary>
        /// Completion of the handshake send on an incoming link. It resends the rest after a
        /// partial send, then frees the send buffer and starts the message loop with a 4-byte
        /// length read. Only SocketException is caught; a zero-byte send or a socket error cleans
        /// up in the finally block.
        /// </summary>
        internal void IncomingConnectionAccepted(IAsyncResult result)
        {
            string ErrorMessage = null;
            int count;
            bool bCleanup = false;
            PeerConnection id = (PeerConnection)result.AsyncState;

            try
            {
                // Lock the peer so only one operatin can effect it at once.
                lock (id)
                {
                    count = id.Peer.Connection.EndSend(result, out id.ErrorCode);

                    // If we have sent nothing, the connection is closed.
                    if (count == 0)
                    {
                        Logger.Log(id, "Sent 0 for incoming connection accepted");
                        ErrorMessage = "sent 0 for incoming";
                        bCleanup = true;
                        return;
                    }

                    // Example: with BytesToSend 100 and 60 bytes sent so far, the next BeginSend
                    // starts at offset 60 and covers the remaining 40 bytes.
                    id.Peer.Connection.BytesSent += count;

                    // We've only sent a partial message
                    if (id.Peer.Connection.BytesSent != id.Peer.Connection.BytesToSend)
                    {
                        id.Peer.Connection.BeginSend(id.Peer.Connection.sendBuffer, id.Peer.Connection.BytesSent, id.Peer.Connection.BytesToSend - id.Peer.Connection.BytesSent, SocketFlags.None, incomingConnectionAcceptedCallback, id, out id.ErrorCode);
                        return;		// ##### EXIT POINT ##### //
                    }

                    Logger.Log(id, "Peer accepted ok");

                    ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.sendBuffer);

                    Logger.Log(id, "Recieving peer check");

                    ReceiveMessage(id, 4, messageLengthReceivedCallback);
                }
            }
            catch (SocketException x)
            {
                ErrorMessage = String.Format("Exception for incoming connection {0}", x);
                Logger.Log(id, "Exception when accepting peer");
                bCleanup = true;
            }
            finally
            {
                if (bCleanup)
                    CleanupConnection(id, ErrorMessage);
            }
        }

        /// <summary>
        /// Decodes the 4-byte big-endian length prefix that ReceiveMessage filled, frees that
        /// buffer, then picks the next read. Example: bytes 00 00 00 0A give length 10, so a
        /// 10-byte body read follows and completes in onPeerMessageReceived.
        /// </summary>
        private void onPeerMessageLengthReceived(PeerConnectionID id)
        {
            int length;
            lock (id)
            {
                // Connection is null once CleanupConnection or HandleConnectionError has run, so
                // late callbacks stop here.
                if (id.Peer.Connection == null)
                    return;

                length = IPAddress.NetworkToHostOrder(System.BitConverter.ToInt32(id.Peer.Connection.recieveBuffer, 0));
                ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.recieveBuffer);

                // A negative length or one above MAX_PACKET_LENGTH closes the link. Zero is a
                // keep-alive that only refreshes LastMessageReceived and waits for the next
                // prefix.
                if (length < 0 || length > MAX_PACKET_LENGTH)
                {
                    Logger.Log(id, "Invalid message length: " + length);
                    CleanupConnection(id, "invalid_length");
                }
                else if (length == 0)
                {
                    Console.Out.WriteLine(" ' Keep Alive Message");
                    id.Peer.Connection.LastMessageReceived = DateTime.Now;
                    ReceiveMessage(id, 4, messageLengthReceivedCallback);
                }
                else
                {
                    ReceiveMessage(id, length, messageReceivedCallback);
                }
            }
        }

        /// <summary>
        /// Shared read starter. It takes a pooled buffer of length bytes, resets the counters,
        /// stores which callback handles the completed read, and starts BeginReceive.
        /// EndReceiveMessage loops until BytesReceived reaches BytesToRecieve and then invokes the
        /// stored callback. A failure to start the read cleans up the link.
        /// </summary>
        private void ReceiveMessage(PeerConnectionID id, int length, MessagingCallback callback)
        {
            try
            {
                lock (id)
                {
                    if (id.Peer.Connection == null)
                        return;

                    ClientEngine.BufferManager.GetBuffer(ref id.Peer.Connection.recieveBuffer, length);
                    id.Peer.Connection.BytesReceived = 0;
                    id.Peer.Connection.BytesToRecieve = length;
                    id.Peer.Connection.MessageReceivedCallback = callback;
                    id.Peer.Connection.BeginReceive(id.Peer.Connection.recieveBuffer, id.Peer.Connection.BytesReceived, id.Peer.Connection.BytesToRecieve, SocketFlags.None, onEndReceiveMessageCallback, id, out id.ErrorCode);
                }
            }
            catch (SocketException) { CleanupConnection(id, "Couldn't ReceiveMessage"); }
            catch (Exception e) { CleanupConnection(id, "Couldn't ReceiveMessage: " + e); }
        }

        /// <summary>
        /// Body completion on direct links. It dispatches through HandleMessage and, unless
        /// something failed, frees the body buffer and reads the next length prefix, which keeps
        /// the receive loop going. Any failure ends the loop with a cleanup.
        /// </summary>
        private void onPeerMessageReceived(PeerConnectionID id)
        {
            string ErrorMessage = null;
            PeerConnection pc = id as PeerConnection;

            try
            {
                lock (id)
                {
                    if (pc == null || id.Peer.Connection == null)
                        return;

                    if (!HandleMessage(pc))
                    {
                        ErrorMessage = "invalid_message";
                        return;
                    }

                    // A peer whose HashFails count equals 3 is disconnected.
                    if (id.Peer.HashFails == 3)
                    {
                        ErrorMessage = "3 hashfails";
                        Logger.Log(id, "3 hashfails");
                        return;
                    }
                    
                    id.Peer.Connection.LastMessageReceived = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                // A null exception message becomes empty so that ErrorMessage stays non-null and
                // the finally block still cleans up.
                ErrorMessage = e.Message;
                if (ErrorMessage == null) 
                    ErrorMessage = string.Empty;

                Logger.Log(id, "Invalid message recieved: " + e.Message);
            }
            finally
            {
                // When Connection is already gone, ErrorMessage is forced non-null so the loop
                // ends in cleanup instead of a read on a missing socket.
                if (id.Peer.Connection != null)
                    ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.recieveBuffer);
                else
                    ErrorMessage = string.Empty;

                if (ErrorMessage != null)
                    CleanupConnection(id, ErrorMessage);
                else
                    ReceiveMessage(id, 4, messageLengthReceivedCallback);
            }
        }

        /// <summary>
        /// Completion of BeginConnect on an outgoing direct link. It checks the connection limit,
        /// encodes this peer's handshake into the send buffer, and gives it to the encryptor as
        /// initial data before encryption starts. onEncryptorReady or onEncryptorError continues
        /// from there.
        /// </summary>
        private void EndCreateConnection(IAsyncResult result)
        {
            bool bCleanup = false;
            string ErrorMessage = null;
            PeerConnection ppc = (PeerConnection)result.AsyncState;

            try
            {
                lock (ppc)
                {
                    // Null when HandleConnectionError already ran for this attempt. Returning here
                    // leaves bCleanup false, so nothing more is done.
                    if (ppc.Peer.Connection == null)
                    {
                        Logger.Log(ppc, "Connection null");
                        return;		// ##### EXIT POINT ##### //
                    }

                    ppc.Peer.Connection.EndConnect(result);

                    Logger.Log(ppc, "Synchro Connected");

                    // If too many connections, abort
                    if (!(m_fse.Settings.GlobalMaxConnections > (ClientEngine.ConnectionManager.OpenConnections + m_synchro_connections.Count + 1)))
                    {
                        Logger.Log(ppc, "Too many connections");
                        ErrorMessage = "Too many connections";
                        bCleanup = true;
                        return;		// ##### EXIT POINT ##### //
                    }

                    HandshakeMessage hs = new HandshakeMessage(PeerConnection.GetInfoHash(Data.PeerId), ClientEngine.PeerId, SYNCHRO_PROTOCOL_V1);
                    ClientEngine.BufferManager.GetBuffer(ref ppc.Peer.Connection.sendBuffer, BufferType.SendingQueue);
                    ppc.Peer.Connection.BytesSent = 0;
                    ppc.Peer.Connection.BytesToSend += hs.Encode(ppc.Peer.Connection.sendBuffer, 0);

                    ppc.Peer.Connection.Encryptor.AddInitialData(ppc.Peer.Connection.sendBuffer, 0, ppc.Peer.Connection.BytesToSend);
                    ppc.Peer.Connection.StartEncryption();
                }
            }
            catch (SocketException ex)
            {
                // Connection errors go through HandleConnectionError, which sets Connection to
                // null, so the following CleanupConnection skips socket disposal and only updates
                // the bookkeeping.
                HandleConnectionError(ppc, ex);
                bCleanup = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(" SE EndCrCnct > " + ex);

                HandleConnectionError(ppc, ex);
                bCleanup = true;
            }
            finally
            {
                if (bCleanup)
                    CleanupConnection(ppc, ErrorMessage);
            }
        }

        /// <summary>
        /// Records a failed direct attempt. It traces the error, or a one-time firewall warning per
        /// location for socket error 10061, counts the failure, frees and disposes the socket, and
        /// either keeps the peer in m_waiting_sync for a retry or reports it lost to PeerMonitor.
        /// The self-connection to Data.PeerId is never traced, queued or reported lost.
        /// </summary>
        private void HandleConnectionError(PeerConnection pc, Exception ex)
        {
            lock (pc)
            {
                if (pc.PeerId != Data.PeerId && (ex is SocketException == false || ((SocketException)ex).ErrorCode != 10061))
                    Trace.WriteLine(pc, "Connection failed [" + (ex is SocketException ? ((SocketException)ex).ErrorCode.ToString() : ex.GetType().ToString()) + "]: " + ex.Message);
                else if (pc.PeerId != Data.PeerId && !_connectionRefused.ContainsKey(pc.Peer.Location))
                {
                    Trace.WriteLine("\r\n----- ? zalreTix Locked by a Firewall ? on " + pc.Peer.Location + " -----\r\n");
                    _connectionRefused.Add(pc.Peer.Location, true);
                }

                pc.Peer.FailedConnectionAttempts++;

                if (pc.Peer.Connection != null)
                {
                    ClientEngine.BufferManager.FreeBuffer(ref pc.Peer.Connection.sendBuffer);
                    pc.Peer.Connection.Dispose();
                }

                // This is a bit of a hack - it stops "CleanupConnection" from doing anything as i want the connection
                // attempt to timeout automatically. This stops us spinning when doing a non blocking connect.
                pc.Peer.Connection = null;
            }

            lock (m_synchro_connections)
            {
                lock (m_half_open_connection)
                {
                    // Example: after the first and second failures (count 1 and 2) the peer stays
                    // waiting; the third failure (count 3) reports it lost and removes it from
                    // m_waiting_sync.
                    if (pc.PeerId != Data.PeerId && pc.Peer.FailedConnectionAttempts < 3)
                    {
                        if (!m_waiting_sync.ContainsKey(pc.PeerId))
                            m_waiting_sync.Add(pc.PeerId, pc);
                    }
                    else
                    {
                        if (pc.PeerId != Data.PeerId)
                            PeerMonitor.LostPeer(pc.PeerId, pc.Peer.Location, NetworkType.LAN);
                        m_waiting_sync.Remove(pc.PeerId);
                    }
                }
            }
        }

        /// <summary>
        /// Completion of the handshake read on an outgoing direct link. It rereads after partial
        /// data, then checks the protocol string and that the info hash matches the one derived
        /// from the dialed peer id. It then moves the link into m_synchro_connections, sends this
        /// peer's identity check and starts the length-prefix loop.
        /// </summary>
        private void onPeerHandshakeReceived(IAsyncResult result)
        {
            string ErrorMessage = null;
            PeerConnection pc = (PeerConnection)result.AsyncState;

            if (pc == null)
                return;

            int count;

            try
            {
                lock (pc)
                {
                    count = pc.Peer.Connection.EndReceive(result, out pc.ErrorCode);

                    // If we have sent nothing, the connection is closed.
                    if (count == 0)
                    {
                        Logger.Log(pc, "CE Recieved 0 for handshake");
                        ErrorMessage = "CE Recieved 0 for handshake";
                        return;		// ##### EXIT POINT ##### //
                    }

                    pc.Peer.Connection.BytesReceived += count;

                    // We've only sent a partial message
                    if (pc.Peer.Connection.BytesReceived != pc.Peer.Connection.BytesToRecieve)
                        pc.Peer.Connection.BeginReceive(pc.Peer.Connection.recieveBuffer, pc.Peer.Connection.BytesReceived, pc.Peer.Connection.BytesToRecieve - pc.Peer.Connection.BytesReceived, SocketFlags.None, handshakeReceivedCallback, pc, out pc.ErrorCode);
                    else
                    {
                        Logger.Log(pc, "CE Recieved handshake");

                        HandshakeMessage handshake = new HandshakeMessage();
                        handshake.Decode(pc.Peer.Connection.recieveBuffer, 0, pc.Peer.Connection.BytesToRecieve);
                        ClientEngine.BufferManager.FreeBuffer(ref pc.Peer.Connection.recieveBuffer);

                        if (handshake.ProtocolString != SYNCHRO_PROTOCOL_V1)
                        {
                            ErrorMessage = "Bad protocol";
                            return;		// ##### EXIT POINT ##### //
                        }

                        // PeerConnection.GetInfoHash derives the hash from a peer id, so a
                        // mismatch means the remote side answered with another identity than the
                        // one dialed.
                        if (!ByteArrayHelper.AreEquals(handshake.InfoHash, PeerConnection.GetInfoHash(pc.PeerId)))
                        {
                            ErrorMessage = string.Format("Bad peer id ({0} | {1})", PeerConnection.GetPeerId(handshake.InfoHash), pc.PeerId);
                            return;		// ##### EXIT POINT ##### //
                        }

                        Logger.Log(pc, "Connection ready!!");

                        lock (m_synchro_connections)
                        {
                            // A link already open for this peer is kept. This newer one fails,
                            // which counts a failed attempt and cleans it up in the finally block.
                            if (!m_synchro_connections.ContainsKey(pc.PeerId))
                            {
                                m_synchro_connections.Add(pc.PeerId, pc);
                                PeerMonitor.PeerWasSeen(pc.PeerId, pc.IP, 0, NetworkType.All);
                            }
                            else
                            {
                                ErrorMessage = "already open for " + pc.PeerId;
                                return;		// ##### EXIT POINT ##### //
                            }
                        }

                        PeerMonitor.SetPeerDirectConnection(pc.PeerId, true);

                        // The identity check starts from the peer's location. HandleMessage
                        // handles the replies under message id 125.
                        IdentityCheckMessage icm = new IdentityCheckMessage(pc.Peer.Location);
                        pc.InitIdentityCheck(icm);

                        Logger.Log(pc, "Send peer check -> " + pc.Peer.Location);
                        SendMessage(pc, icm, null);

                        Logger.Log(pc, "Recieving length");

                        ReceiveMessage(pc, 4, messageLengthReceivedCallback);
                    }
                }
            }
            catch (SocketException)
            {
                Logger.Log(pc, "CE Exception with handshake");
                ErrorMessage = "Socket Exception";
            }
            catch (NullReferenceException)
            {
                ErrorMessage = "Null Reference Exception";
            }
            finally
            {
                // The attempt stops being half open whatever the outcome. On failure, the same
                // three-attempt retry rule as in HandleConnectionError applies under both
                // dictionary locks, and the link is cleaned up.
                lock (m_half_open_connection)
                {
                    m_half_open_connection.Remove(pc.PeerId);
                }

                if (ErrorMessage != null)
                {
                    // Example: a bad protocol on the third failed attempt reports the peer lost
                    // and removes it from m_waiting_sync instead of queuing a retry.
                    pc.Peer.FailedConnectionAttempts++;

                    if (pc.Peer.FailedConnectionAttempts < 3)
                    {
                        lock (m_synchro_connections)
                        {
                            lock (m_half_open_connection)
                            {
                                if (!m_waiting_sync.ContainsKey(pc.PeerId))
                                    m_waiting_sync.Add(pc.PeerId, pc);
                            }
                        }
                    }
                    else
                    {
                        PeerMonitor.LostPeer(pc.PeerId, pc.Peer.Location, NetworkType.LAN);

                        lock (m_synchro_connections)
                        {
                            lock (m_half_open_connection)
                            {
                                m_waiting_sync.Remove(pc.PeerId);
                            }
                        }
                    }

                    CleanupConnection(pc, ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Runs once this peer's identity-check reply has been sent, either as the send callback on
        /// direct links or directly after SendMessage on relayed links. It announces this peer's
        /// groups and, when listening on a non-default port, that port.
        /// </summary>
        private void onPeerCheckSent(PeerConnectionID id)
        {
            string ErrorMessage = null;
            bool bCleanup = false;

            PeerConnection pc = id as PeerConnection;

            try
            {
                lock (id)
                {
                    // Relayed links do not free the send buffer here, and the empty sentinel
                    // buffer is not returned to the pool.
                    if (!pc.IsRelayConnection && id.Peer.Connection.sendBuffer != MonoTorrent.Client.BufferManager.EmptyBuffer)
                        ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.sendBuffer);

                    Logger.Log(id, " > Send my Group list too");
                    SendMessage(pc, new SynchronizationMessage(Data.Groups, SynchronizationStep.Let), null);

                    pc.GroupsNotified = true;

                    if (m_fse.Settings.ListenPort != PeerMonitor.DEFAULT_PORT)
                    {
                        // The port travels inside a Guid: its two bytes from BitConverter go to
                        // offsets 4 and 5 and the rest stays zero. Example: on a little-endian
                        // machine, port 6882 (0x1AE2) puts E2 at byte 4 and 1A at byte 5.
                        byte[] bpid = new byte[16];
                        Buffer.BlockCopy(System.BitConverter.GetBytes((ushort)m_fse.Settings.ListenPort), 0, bpid, 4, 2);
                        SendMessage(pc, new SynchronizationMessage(new Guid(bpid), SynchronizationStep.ThisIsMyLocalPort), null);
                    }
                }
            }
            catch (SocketException se)
            {
                ErrorMessage = string.Format("Exception for check peer sent {0}", se);
                Logger.Log(id, "Exception when accepting peer");
                bCleanup = true;
            }
            finally
            {
                if (bCleanup)
                    CleanupConnection(id, ErrorMessage);
            }
        }

        /// <summary>
        /// Shared completion for reads started by ReceiveMessage. It ends the read, counts the
        /// bytes as piece or protocol traffic, rereads until BytesToRecieve is reached and then
        /// calls the stored MessageReceivedCallback. An error or zero bytes cleans up, while
        /// ObjectDisposedException is swallowed because the socket was already disposed by a
        /// cleanup.
        /// </summary>
        private void EndReceiveMessage(IAsyncResult result)
        {
            string ErrorMessage = null;
            bool bCleanup = false;

            PeerConnectionID id = (PeerConnectionID)result.AsyncState;

            try
            {
                int bytesReceived;
                TransferType type;
                lock (id)
                {
                    if (id.Peer.Connection == null)
                        return;		// ##### EXIT POINT ##### //

                    bytesReceived = id.Peer.Connection.EndReceive(result, out id.ErrorCode);

                    // If we got an error or were returned 0, cleanup/dispose of the connection.
                    if (id.ErrorCode != SocketError.Success || bytesReceived == 0)
                    {
                        ErrorMessage = "Received zero";
                        Logger.Log(id, "Couldn't receive message");
                        bCleanup = true;
                        return;			// ##### EXIT POINT ##### //
                    }

                    // Large piece messages are counted as piece transfers, everything else as protocol traffic.
                    type = ((id.Peer.Connection.recieveBuffer[0] == PieceMessage.MessageId) && (id.Peer.Connection.BytesToRecieve > 256)) ? TransferType.Piece : TransferType.Protocol;
                    id.Peer.Connection.ReceivedBytes(bytesReceived, type);

                    // If we haven't received the full amount of bytes required for the message, recieve them.
                    if (id.Peer.Connection.BytesReceived != id.Peer.Connection.BytesToRecieve)
                    {
                        id.Peer.Connection.BeginReceive(id.Peer.Connection.recieveBuffer, id.Peer.Connection.BytesReceived, id.Peer.Connection.BytesToRecieve - id.Peer.Connection.BytesReceived, SocketFlags.None, onEndReceiveMessageCallback, id, out id.ErrorCode);
                        return;		// ##### EXIT POINT ##### //
                    }

                    id.Peer.Connection.MessageReceivedCallback(id);
                }
            }
            catch (SocketException ex)
            {
                Logger.Log(id, String.Format(" - Exception recieving message - {0}", ex));
                ErrorMessage = "Socket Exception receiving";
                bCleanup = true;
            }
            catch (ArgumentException ba)
            {
                ErrorMessage = "FECKIN ARGUMENT EXCEPTIONS!";
                bCleanup = true;

                Logger.Log(id, ba.ToString());
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                if (bCleanup)
                    CleanupConnection(id, ErrorMessage);
            }
        }

        /// <summary>
        /// Runs when encryption negotiation finishes on an outgoing link. It frees the buffer that
        /// held this peer's handshake and reads the 68-byte reply, which onPeerHandshakeReceived
        /// decodes.
        /// </summary>
        private void onEncryptorReady(PeerConnectionID id)
        {
            try
            {
                int length;
                lock (id)
                {
                    ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.sendBuffer);

                    length = 68;
                    ClientEngine.BufferManager.GetBuffer(ref id.Peer.Connection.recieveBuffer, length);
                    id.Peer.Connection.BytesReceived = 0;
                    id.Peer.Connection.BytesToRecieve = length;
                    id.Peer.Connection.BeginReceive(id.Peer.Connection.recieveBuffer, 0, length, SocketFlags.None, handshakeReceivedCallback, id, out id.ErrorCode);
                }
            }
            catch (SocketException)
            {
                CleanupConnection(id, "Exception on encryptor");
            }
            catch (NullReferenceException)
            {
                CleanupConnection(id, "Null Ref for encryptor");
            }
        }

        /// <summary>
        /// Any encryptor I/O or encryption error closes the link.
        /// </summary>
        private void onEncryptorError(PeerConnectionID id)
        {
            try
            {
                CleanupConnection(id, "Encryptor error... somewhere");
            }
            catch (SocketException)
            {
                CleanupConnection(id, "Encryptor error");
            }
            catch (NullReferenceException)
            {
                CleanupConnection(id, "Null ref encryptor error");
            }
        }

        #endregion

        #region Messages Handling

        /// <summary>
        /// Drops the relayed synchronization link to a peer, marks the peer in discRelayPeers and
        /// tells PeerMonitor not to relay it. The cleanup passes all as false so that
        /// CleanupConnection does not call back into this method.
        /// </summary>
        private void DisconnectRelayedSyncConnection(Guid pid)
        {
            PeerConnection pc;
            // relayedPeers is locked before discRelayPeers, the same order
            // FindOrCreateRelayedConnection and InitRelayedConnection use.
            lock (relayedPeers)
            {
                if (relayedPeers.TryGetValue(pid, out pc))
                {
                    relayedPeers.Remove(pid);
                    CleanupConnection(pc, " > disconnected from relay: " + pid, false);
                }

                lock (discRelayPeers)
                {
                    if (!discRelayPeers.ContainsKey(pid))
                    {
                        discRelayPeers.Add(pid, true);
                    }
                }

                PeerMonitor.MustNotRelayPeer(pid);
            }
        }

        /// <summary>
        /// Handles a relay report that a destination is unreachable. It drops the relayed link and
        /// every multiplexed connection to that peer, then reports the event to PeerMonitor.
        /// </summary>
        private void RalsaTix_DestinationNotAvailable(object sender, RalsaTix.DestinationNotAvailableArgs e)
        {
            DisconnectRelayedSyncConnection(e.IdDestination);
            MonoTorrent.Client.PeerConnectionID[] toDel = null;

            Dictionary<Int16, MonoTorrent.Client.PeerConnectionID> cids;
            // The connections are copied under the read lock and cleaned up after it is released,
            // because cleaning up a multiplexed connection calls ReleaseRelayedConnection, which
            // takes the write lock.
            using (new ReaderLock(m_rwl))
            {
                if (m_peer_mux.TryGetValue(e.IdDestination, out cids) && cids != null && cids.Count > 0)
                {
                    toDel = new MonoTorrent.Client.PeerConnectionID[cids.Count];
                    cids.Values.CopyTo(toDel, 0);
                }
            }

            if (toDel != null)
                for (int i = 0; i < toDel.Length; i++)
                    try
                    {
                        CleanupConnection(toDel[i], "Peer no more available on relay");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Error in relay dest not av: {0}", ex));
                    }

            PeerMonitor.MessageSentTo(e.IdDestination, Guid.Empty);
        }

        /// <summary>
        /// Relayed counterpart of onPeerMessageReceived. It finds or creates the sender's link as
        /// an incoming one without sending an identity check, copies the body after the 4-byte
        /// prefix into a pooled buffer, and dispatches it through HandleMessage. The message is
        /// dropped when the lookup returns null, which happens while stopped or when a direct link
        /// exists.
        /// </summary>
        private void RalsaTix_MessageReceived(object sender, RalsaTix.MessageReceivedArgs e)
        {
            PeerConnection pc = FindOrCreateRelayedConnection(e.From, true, false);

            if (pc == null)
                return;

            string ErrorMessage = null;

            lock (pc)
            {
                try
                {
                    int msgLength = IPAddress.NetworkToHostOrder(System.BitConverter.ToInt32(e.Message, 0));
                    // The message is rejected only when its length differs from the prefix and the
                    // prefix is negative or longer than the bytes after it. Example: Length 14
                    // with prefix 10 passes (14 >= 10 + 4); Length 12 with prefix 10 fails.
                    if (e.Length != msgLength && (msgLength < 0 || e.Length < msgLength + 4))
                    {
                        Logger.Log(pc, "Invalid message recieved ");
                        ErrorMessage = "invalid_rcvL";
                        return;
                    }

                    // Both counters are set to the body size because the data is already complete.
                    // HandleMessage reads BytesReceived as the message length.
                    pc.Peer.Connection.BytesToRecieve = e.Length - 4;
                    pc.Peer.Connection.BytesReceived = e.Length - 4;
                    ClientEngine.BufferManager.GetBuffer(ref pc.Peer.Connection.recieveBuffer, e.Length - 4);
                    Buffer.BlockCopy(e.Message, 4, pc.Peer.Connection.recieveBuffer, 0, e.Length - 4);

                    if (!HandleMessage(pc))
                    {
                        ErrorMessage = "invalid_message";
                        return;
                    }
                    
                    if (pc.Peer.HashFails == 3)
                    {
                        ErrorMessage = "3 hashfails";
                        Logger.Log(pc, "3 hashfails");
                        return;
                    }

                    pc.Peer.Connection.LastMessageReceived = DateTime.Now;
                }
                catch (TorrentException e2)
                {
                    ErrorMessage = e2.Message;
                    if (ErrorMessage == null)
                        ErrorMessage = string.Empty;

                    Logger.Log(pc, "Invalid message recieved: " + e2.Message);
                }
                finally
                {
                    // The body buffer is freed here even on success, because relayed links have no
                    // follow-up read that would reuse it.
                    ClientEngine.BufferManager.FreeBuffer(ref pc.Peer.Connection.recieveBuffer);

                    if (ErrorMessage != null)
                        CleanupConnection(pc, ErrorMessage);
                }
            }
        }

        /// <summary>
        /// On relay loss, every multiplexed connection is collected and m_peer_mux is emptied under
        /// the lock. Each connection is cleaned up afterwards, outside the lock, and errors are
        /// traced per connection so the loop continues.
        /// </summary>
        private void PeerMonitor_RelayStateChanged(object sender, RelayStateEventArgs e)
        {
            if (e.State == RelayState.Disconnected)
            {
                List<MonoTorrent.Client.PeerConnectionID> toDel = new List<MonoTorrent.Client.PeerConnectionID>();
                using (new ReaderLock(m_rwl))
                {
                    foreach (Dictionary<Int16, MonoTorrent.Client.PeerConnectionID> cids in m_peer_mux.Values)
                        if (cids != null)
                        {
                            foreach (MonoTorrent.Client.PeerConnectionID mh in cids.Values)
                            {
                                toDel.Add(mh);
                            }
                        }

                    m_peer_mux.Clear();
                }

                for (int i = 0; i < toDel.Count; i++)
                    try
                    {
                        CleanupConnection(toDel[i], "MuxConn lost because of relay");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("Error in relay state change processing: {0}", ex));
                    }
            }
        }

        /// <summary>
        /// Handler for incoming connections whose handshake the engine has already read. It claims
        /// those using SYNCHRO_PROTOCOL_V1 and leaves all others to the engine. Events already
        /// handled by someone else are skipped.
        /// </summary>
        internal void IncomingSynchroConnection(object sender, IncomingConnectionEventArgs e)
        {
            if (e.Handled)
                return;

            Guid pid = Guid.Empty;

            try
            {
                MonoTorrent.Client.PeerConnectionID p = e.PeerConnection;

                HandshakeMessage msg = new HandshakeMessage();
                msg.Decode(p.Peer.Connection.recieveBuffer, 0, p.Peer.Connection.BytesToRecieve);

                if (msg.ProtocolString == SYNCHRO_PROTOCOL_V1)
                {
                    e.Handled = true;

                    pid = PeerConnection.GetPeerId(msg.InfoHash);

                    // A handshake carrying this peer's own id is the self test from
                    // PeerMonitor_ConnectivityChanged. The address and listen port are recorded as
                    // reachable, and the connection is closed.
                    if (pid == Data.PeerId)
                    {
                        PeerMonitor.SetReachableLocation(p.Peer.Connection.AddressBytes, m_fse.Settings.ListenPort);

                        Logger.Log(p, "Recieved myself");
                        CleanupConnection(p, "Received myself");
                        UnRegisterPossibleSKey(Data.PeerId);
                        return;
                    }

                    Console.Out.WriteLine("Handle incoming connection from: {0}", pid);
                    // Location must be host:port. The host part is parsed as an IP address, so a
                    // value without a port or with more than one colon throws and lands in the
                    // catch.
                    string[] tmp = p.Peer.Location.Split(':');
                    if (tmp == null || tmp.Length != 2)
                        throw new Exception("invalid_location");

                    PeerMonitor.PeerWasSeen(pid, IPAddress.Parse(tmp[0]).GetAddressBytes(), 0, NetworkType.All);
                    
                    ClientEngine.BufferManager.FreeBuffer(ref p.Peer.Connection.recieveBuffer);
                    p.Peer.Connection.ClientApp = new PeerID(msg.PeerId);

                    // The engine's existing Peer, socket included, is wrapped in a new
                    // PeerConnection keyed by the id taken from the handshake.
                    PeerConnection pc = new PeerConnection(pid, p.Peer, true);

                    lock (m_synchro_connections)
                    {
                        lock (m_half_open_connection)
                        {
                            // The link is registered before this peer's handshake goes out, so a
                            // concurrent outgoing attempt to the same peer sees it as open and
                            // stops.
                            if (!m_synchro_connections.ContainsKey(pid))
                            {
                                m_synchro_connections.Add(pid, pc);
                               PeerMonitor.SetPeerDirectConnection(pid, true);
                            }
                            else
                            {
                                CleanupConnection(p, "Already open ?? " + pc.Peer.Location);
                                return;
                            }
                        }
                    }

                    // The reply handshake is sent from a pool thread so the engine's handler
                    // returns promptly.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(HandleIncomingConnection), pc);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error in incoming connection processing: {0}", ex));
                // On failure the event goes back to the engine and a link registered for this peer
                // is removed again.
                e.Handled = false;

                lock (m_synchro_connections)
                {
                    if (pid != Guid.Empty && m_synchro_connections.ContainsKey(pid))
                    {
                        m_synchro_connections.Remove(pid);
                        PeerMonitor.SetPeerDirectConnection(pid, false);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches one complete message already in recieveBuffer, with its length in
        /// BytesReceived, by its first byte. 125 is the identity-check exchange, 255 a multiplexing
        /// frame, and anything else goes to the registered handler. A false result makes the caller
        /// close the link. Exceptions are traced and the current ret is returned, so a handler
        /// refusal, thrown as InvalidOperationException, still yields false.
        /// </summary>
        private bool HandleMessage(PeerConnection pc)
        {
            bool ret = true;

            string ErrorMessage = null;
            PeerConnectionID mpid = null;

            try
            {
                if (pc.Peer.Connection.recieveBuffer[0] == 125)
                {
                    Console.Out.WriteLine(" > Handle Identity Check Message");
                    IdentityCheckMessage icm = new IdentityCheckMessage();
                    icm.Decode(pc.Peer.Connection.recieveBuffer, 1, pc.Peer.Connection.BytesReceived-1);

                    // When no check of this peer's own is in progress, or the peer starts a new
                    // one, this side answers with GetResponse and remembers it. Otherwise the
                    // message answers this peer's check and is validated.
                    if (!pc.IsCheckInit || icm.IsFirstStep)
                    {
                        Console.Out.WriteLine(" > Respond to Identity Check Message");
                        icm = icm.GetResponse(pc);
                        pc.InitIdentityCheck(icm);

                        SendMessage(pc, icm, null);
                    }
                    else
                    {
                        ret = pc.ValidateIdentity(icm);

                        // Once the final step validates, groups are announced and a
                        // synchronization of all groups is requested. forceSend is false for that
                        // request, so it is dropped rather than retried when the link's lock is
                        // busy for a second.
                        if (!pc.IsFirstStepCheck)
                        {
                            Console.Out.WriteLine(" > Identity "+(ret?"ok":"invalid !!"));

                            if (!ret) 
                                return false;

                            Console.Out.WriteLine(" > Send Group list");
                            SendMessage(pc, new SynchronizationMessage(Data.Groups, SynchronizationStep.Let), null);
                            pc.GroupsNotified = true;

                            Console.Out.WriteLine(" > Force synchro to all group");
                            SendMessage(pc, new SynchronizationMessage(Guid.Empty, SynchronizationStep.SynchronizeAllGroups), null, false);

                            PeerMonitor.ForceSynchronization();
                        }
                        else
                        {
                            // At the first step this side sends its reply. On direct links
                            // onPeerCheckSent runs when that send completes, while relayed links
                            // call it right after SendMessage returns.
                            Console.Out.WriteLine(" > ?? Respond to Identity Check Message  ??");

                            if (!pc.IsRelayConnection)
                                SendMessage(pc, icm, onPeerCheckSentCallback);
                            else
                            {
                                SendMessage(pc, icm, null);
                                onPeerCheckSent(pc);
                            }
                        }
                    }
                }
                else if (pc.Peer.Connection.recieveBuffer[0] == 255)
                {
                    // Frame layout after the id byte: one byte at offset 1, the signed channel id
                    // from BitConverter at offsets 2 and 3, then the payload from offset 4.
                    Int16 mid = -1;
                    try
                    {
                        mid = BitConverter.ToInt16(pc.Peer.Connection.recieveBuffer, 2);

                        // A negative id opens a channel: the peer sends minus its local id
                        // followed by its 16-byte peer id, as InitMultiplexedConnection writes it.
                        // Example: id -5 with a payload equal to pc.PeerId accepts remote channel
                        // 5.
                        if (mid < 0)
                        {
                            if (pc.Peer.Connection.BytesReceived - 4 != 16 || !ByteArrayHelper.AreEquals(pc.PeerId.ToByteArray(),pc.Peer.Connection.recieveBuffer, 4, pc.Peer.Connection.BytesReceived - 4))
                            {
                                // A 16-byte payload with the wrong id is only logged. A payload of
                                // another size ends a channel that was opening; the channel is
                                // looked up as remote id -mid in m_peer_mux so the finally block
                                // can clean it up.
                                if (pc.Peer.Connection.BytesReceived - 4 == 16)
                                    ErrorMessage = "Invalid peer Id - expected "+pc.PeerId;
                                else
                                {
                                    ErrorMessage = "end_of_mux (opening): " + (-mid) + " | count=" + (pc.Peer.Connection.BytesReceived - 4);

                                    using (new Com.EltaNex.Common.ToolBox.ReaderLock(m_rwl))
                                    {
                                        Dictionary<Int16, MonoTorrent.Client.PeerConnectionID> ipcids;
                                        if (m_peer_mux.TryGetValue(pc.PeerId, out ipcids))
                                        {
                                            if (ipcids != null)
                                                ipcids.TryGetValue((Int16)(-mid), out mpid);
                                        }
                                    }
                                }

                                return true;
                            }

                            // The new incoming torrent-side connection uses the relay location and
                            // this peer's own info hash. It gets a fresh local channel, for which
                            // GetNewRelayedConnection also sends the accept, and then reads a
                            // 68-byte handshake that the file-share engine's callback continues.
                            MonoTorrent.Client.Peer p = new MonoTorrent.Client.Peer(string.Empty, RalsaTix.Location);
                            p.EncryptionKey = PeerConnection.GetInfoHash(Data.PeerId);
                            p.IsRelayed = true;

                            mpid = new MonoTorrent.Client.PeerConnectionID(p);
                            mpid.IsIncomingConnection = true;
                            mpid.PeerId = pc.PeerId;

                            p.Connection = GetNewRelayedConnection(mpid, (Int16)(-mid));
                            ClientEngine.BufferManager.GetBuffer(ref mpid.Peer.Connection.recieveBuffer, BufferType.SendingQueue);
                            mpid.Peer.Connection.BytesReceived = 0;
                            mpid.Peer.Connection.BytesToRecieve = 68;

                            Logger.Log(mpid, "Relay: Peer incoming connection accepted");
                            mpid.Peer.Connection.BeginReceive(mpid.Peer.Connection.recieveBuffer, 0, mpid.Peer.Connection.BytesToRecieve, SocketFlags.None, peerHandshakeReceived, mpid, out mpid.ErrorCode);
                            return true;
                        }
                        else
                        {
                            // A positive id routes data to an existing local channel. Frames for
                            // an unknown or released channel are ignored and still count as
                            // handled.
                            bool ut;
                            MultiplexedConnection mc;

                            using (new Com.EltaNex.Common.ToolBox.ReaderLock(m_rwl))
                            {
                                ut = m_mux_connections.TryGetValue(mid, out mc);
                            }
                            if (ut)
                            {
                                if (mc != null && mc.PeerConnectionID != null && !mc.Released)
                                {
                                    mpid = mc.PeerConnectionID;
                                    // The channel must belong to the peer that sent the frame. An
                                    // empty payload is the close signal for that channel.
                                    if (mc.PeerConnectionID.PeerId != pc.PeerId)
                                        ErrorMessage = "Peer Id incoherent! (" + mc.PeerConnectionID.PeerId + " | " + pc.PeerId + ")";
                                    else if (pc.Peer.Connection.BytesReceived - 4 == 0)
                                    {
                                        ErrorMessage = "end_of_mux: " + mpid;
                                    }
                                    else
                                    {
                                        // The payload is delivered while holding the torrent-side
                                        // connection's lock, as the other handlers hold the lock
                                        // of the connection they change.
                                        lock (mpid)
                                            mc.HandleReceive(pc.Peer.Connection.recieveBuffer, 4, pc.Peer.Connection.BytesReceived - 4);
                                    }
                                }

                                return true;
                            }
                        }
                    }
                    finally
                    {
                        // A recorded error ends in cleanup: of the torrent-side connection when it
                        // is known, otherwise through DisposeOpening for a channel still being
                        // opened.
                        if (ErrorMessage != null)
                        {
                            if (mpid != null)
                            {
                                Console.Out.WriteLine(" > Cleanup Multiplexed connection for {0}:{1}", pc.PeerId, mid);
                                CleanupConnection(mpid, ErrorMessage);
                            }
                            else
                            {
                                Console.Out.WriteLine(ErrorMessage + "\n > Not Cleanup Multiplexed connection {0}:{1}", pc.PeerId, mid);
                                MultiplexedConnection.DisposeOpening(pc.PeerId, mid);
                            }
                        }
                    }
                }
                else
                {
                    // A refusal from the registered handler throws, so the catch traces it and
                    // false is returned. With no handler, the message is accepted unread.
                    ret = false;
                    
                    if (m_msg_handler != null)
                    {
                        ret = m_msg_handler.TryHandleMessage(pc);
                    }
                    else
                        ret = true;

                    if (!ret)
                        throw new InvalidOperationException();
                    
                    if(m_msg_handler==null)
                    {
                        Debug.WriteLine("Message not Handle");
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(Data.DebugMode, string.Format("Handle error: {0}", ex));
            }

            return ret;
        }

        /// <summary>
        /// Registers a channel whose remote id is now known in m_peer_mux under that DestinationId,
        /// replacing and cleaning up any earlier connection with the same key. Channels without a
        /// torrent-side connection id are skipped.
        /// </summary>
        internal void MuxConnectionReady(MultiplexedConnection mc)
        {
            MonoTorrent.Client.PeerConnectionID ipcid;
            Dictionary<short, MonoTorrent.Client.PeerConnectionID> cids;

            using (new WriterLock(m_rwl))
            {
                ipcid = mc.PeerConnectionID;

                if (ipcid == null)
                    return;

                cids = GetPeerMuxConnections(ipcid.PeerId, mc.DestinationId);

                cids.Add(mc.DestinationId, ipcid);
            }
        }

        /// <summary>
        /// Returns the per-peer channel map and creates it on first use; both callers hold the
        /// write lock. For a positive cid that is already present, the old connection is removed
        /// from its torrent's peer list and cleaned up so the new one can take the key.
        /// </summary>
        private Dictionary<Int16, MonoTorrent.Client.PeerConnectionID> GetPeerMuxConnections(Guid pid, Int16 cid)
        {
            Dictionary<Int16, MonoTorrent.Client.PeerConnectionID> cids;
            if (!m_peer_mux.TryGetValue(pid, out cids))
            {
                cids = new Dictionary<short, MonoTorrent.Client.PeerConnectionID>();
                m_peer_mux.Add(pid, cids);
            }
            else
            {
                MonoTorrent.Client.PeerConnectionID prid;
                if (cid > 0 && cids.TryGetValue(cid, out prid))
                {
                    if (prid != null)
                    {
                        cids.Remove(cid);

                        try
                        {
                            if (prid.TorrentManager != null)
                                prid.TorrentManager.Peers.GetAndRemovePeer(prid, MonoTorrent.Client.PeerType.Multiplexed);
                        }
                        catch { }

                        CleanupConnection(prid, "Connection overwritten");
                    }
                }
            }

            return cids;
        }

        /// <summary>
        /// Returns the relayed synchronization link for a peer and creates it if needed; it returns
        /// null while stopped or when a direct link exists. canBeRelayed reports the peer as
        /// relayable and clears the new link's Connecting flag. initIfCreate sends this peer's
        /// identity check, otherwise the new link counts as incoming. An existing link that has no
        /// check yet gets one when initIfCreate is set.
        /// </summary>
        public PeerConnection FindOrCreateRelayedConnection(Guid pid, bool canBeRelayed, bool initIfCreate)
        {
            if (!isRunning)
                return null;

            if (canBeRelayed)
                PeerMonitor.CanRelayPeer(pid);

            if (m_synchro_connections.ContainsKey(pid))
                return null;

            PeerConnection pc;
            // An unlocked lookup first, then a second lookup under the lock, so two callers cannot
            // both create a link for the same peer.
            if (!relayedPeers.TryGetValue(pid, out pc))
            {
                lock (relayedPeers)
                {
                    if (!relayedPeers.TryGetValue(pid, out pc))
                    {
                        MonoTorrent.Client.Peer p = new MonoTorrent.Client.Peer(string.Empty, RalsaTix.Location);
                        p.Connection = new MonoTorrent.Client.Encryption.RelayConnection(pid, 0, null);
                        pc = new PeerConnection(pid, p, false);
                        relayedPeers.Add(pid, pc);

                        lock (discRelayPeers)
                        {
                            discRelayPeers.Remove(pid);
                            if (canBeRelayed)
                                ((MonoTorrent.Client.Encryption.RelayConnection)p.Connection).Connecting = false;
                        }

                        if (initIfCreate)
                        {
                            IdentityCheckMessage icm = new IdentityCheckMessage(pc.Peer.Location);
                            pc.InitIdentityCheck(icm);
                            Console.WriteLine(" > Send peer check -> " + pc.PeerId);
                            SendMessage(pc, icm, null);
                        }
                        else
                        {
                            Console.WriteLine(" > Incoming relayed sync connection: " + pc.PeerId);
                            pc.IsIncomingConnection = true;
                        }
                    }
                    else
                    {
                        // A link that is still flagged as connecting is cleared, and the peer is
                        // reported relayable again.
                        if (pc.Peer.Connection != null && ((MonoTorrent.Client.Encryption.RelayConnection)pc.Peer.Connection).Connecting)
                        {
                            ((MonoTorrent.Client.Encryption.RelayConnection)pc.Peer.Connection).Connecting = false;
                            PeerMonitor.CanRelayPeer(pid);
                        }
                    }
                }
            }
            else if (!pc.IsCheckInit && initIfCreate)
            {
                IdentityCheckMessage icm = new IdentityCheckMessage(pc.Peer.Location);
                pc.InitIdentityCheck(icm);
                pc.IsIncomingConnection = false;
                Console.WriteLine(" > Send peer check Force -> " + pc.PeerId);
                SendMessage(pc, icm, null);
            }

            return pc;
        }

        /// <summary>
        /// Like FindOrCreateRelayedConnection with relaying allowed and a check sent on creation.
        /// When the first, unlocked lookup finds an existing link, it restarts the identity check
        /// and marks the link as outgoing, whether or not a check was already under way.
        /// </summary>
        internal void InitRelayedConnection(Guid pid)
        {
            if (m_synchro_connections.ContainsKey(pid))
                return;

            PeerConnection pc;
            if (!relayedPeers.TryGetValue(pid, out pc))
            {
                lock (relayedPeers)
                {
                    if (!relayedPeers.TryGetValue(pid, out pc))
                    {
                        MonoTorrent.Client.Peer p = new MonoTorrent.Client.Peer(string.Empty, RalsaTix.Location);
                        p.Connection = new MonoTorrent.Client.Encryption.RelayConnection(pid, 0, null);
                        pc = new PeerConnection(pid, p, false);
                        relayedPeers.Add(pid, pc);

                        lock (discRelayPeers)
                        {
                            discRelayPeers.Remove(pid);
                            ((MonoTorrent.Client.Encryption.RelayConnection)p.Connection).Connecting = false;
                            PeerMonitor.CanRelayPeer(pid);
                        }

                        IdentityCheckMessage icm = new IdentityCheckMessage(pc.Peer.Location);
                        pc.InitIdentityCheck(icm);
                        Console.WriteLine(" > Send peer check -> " + pc.PeerId);
                        SendMessage(pc, icm, null);
                    }
                    else
                    {
                        if (pc.Peer.Connection != null && ((MonoTorrent.Client.Encryption.RelayConnection)pc.Peer.Connection).Connecting)
                        {
                            ((MonoTorrent.Client.Encryption.RelayConnection)pc.Peer.Connection).Connecting = false;
                            PeerMonitor.CanRelayPeer(pid);
                        }
                    }
                }
            }
            else
            {
                IdentityCheckMessage icm = new IdentityCheckMessage(pc.Peer.Location);
                pc.InitIdentityCheck(icm);
                pc.IsIncomingConnection = false;
                Console.WriteLine(" > Send peer check Force -> " + pc.PeerId);
                SendMessage(pc, icm, null);
            }
        }
        #endregion
        #region Connection

        /// <summary>
        /// Returns an open direct link. When none exists, it may start one asynchronously and still
        /// returns null, so callers fall back to the relay; later calls get the link once the
        /// handshake completes. At the connection limit, the peer is parked in m_waiting_sync with
        /// a null value.
        /// </summary>
        internal PeerConnection FindOrConnectToPeer(Guid pid)
        {
            if (!isRunning)
                return null;

            PeerConnection pc;
            if (m_synchro_connections.TryGetValue(pid, out pc))
            {
                return pc;
            }

            string location;
            lock (m_synchro_connections)
            {
                if (m_synchro_connections.TryGetValue(pid, out pc))
                    return pc;

                location = PeerMonitor.GetLocation(pid);
                if (location == null)
                {
                    return null;
                }
                
                // The same limit rule as in EndCreateConnection: open engine connections plus
                // synchro links plus this one must stay below GlobalMaxConnections.
                if (!(m_fse.Settings.GlobalMaxConnections > (ClientEngine.ConnectionManager.OpenConnections + m_synchro_connections.Count + 1)))
                {
                    Logger.Log("Synchro: Too many connection");
                    if (pid != Data.PeerId)
                    {
                        lock (m_half_open_connection)
                        {
                            if (!m_waiting_sync.ContainsKey(pid))
                                m_waiting_sync.Add(pid, null);
                        }
                    }
                    return null;
                }
                
                // ConnectToPeer takes both locks again while this thread already holds them, which
                // monitor locks allow for the owning thread.
                lock (m_half_open_connection)
                {
                    if (m_half_open_connection.ContainsKey(pid))
                    {
                        Logger.Log("Synchro for " + pid + " in progress");
                        return null;
                    }

                    ConnectToPeer(pid, location);
                }

                return null;
            }
        }

        /// <summary>
        /// Starts an outgoing encrypted TCP connection and records it as half open. For this peer's
        /// own id, the port of the location is replaced by the listen port so the self test dials
        /// the local listener. Example: host:6881 with ListenPort 7000 becomes host:7000.
        /// </summary>
        private void ConnectToPeer(Guid pid, string location)
        {
            PeerConnection pc;
            lock (m_synchro_connections)
            {
                lock (m_half_open_connection)
                {
                    if (pid == Data.PeerId)
                    {
                        int p = location.IndexOf(':');
                        if (p > 0)
                            location = location.Substring(0, p) + ":" + m_fse.Settings.ListenPort;
                    }

                    Logger.Log("Synchro Connecting");
                    if (m_half_open_connection.ContainsKey(pid) || m_synchro_connections.ContainsKey(pid))
                    {
                        Logger.Log("Synchro for " + pid + " in progress");
                        return;
                    }

                    IEncryptor encryptor = new PeerAEncryption(PeerConnection.GetInfoHash(Data.PeerId), m_fse.Settings.MinEncryptionLevel);
                    // A peer waiting in m_waiting_sync keeps its PeerConnection, so its failure
                    // count carries over and the third failure ends the retries. A null entry
                    // parked by the connection limit gets a new PeerConnection.
                    if (!m_waiting_sync.TryGetValue(pid, out pc) || pc==null)
                    {
                        MonoTorrent.Client.Peer p = new MonoTorrent.Client.Peer(string.Empty, location);
                        p.Connection = new MonoTorrent.Client.Encryption.TCPConnection(location, 0, encryptor);
                        pc = new PeerConnection(pid, p, false);
                    }
                    else
                    {
                        m_waiting_sync.Remove(pc.PeerId);
                        pc.Peer.Connection = new MonoTorrent.Client.Encryption.TCPConnection(location, 0, encryptor);
                    }

                    // The encryptor is tied to this connection, and its events lead to
                    // onEncryptorReady or onEncryptorError.
                    encryptor.SetPeerConnectionID(pc);
                    encryptor.onEncryptorReady += onEncryptorReadyHandler;
                    encryptor.onEncryptorIOError += onEncryptorIOErrorHandler;
                    encryptor.onEncryptorEncryptionError += onEncryptorEncryptionErrorHandler;
                    
                    // The attempt is recorded as half open before BeginConnect, so a repeated call
                    // sees it even when the callback runs quickly.
                    m_half_open_connection.Add(pid, pc);
                    pc.Peer.Connection.ProcessingQueue = true;
                    pc.Peer.LastConnectionAttempt = DateTime.Now;
                    pc.Peer.Connection.LastMessageSent = DateTime.Now;
                    pc.Peer.Connection.LastMessageReceived = DateTime.Now;
                    pc.Peer.Connection.BeginConnect(endCreateConnectionCallback, pc);
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the contents of every map to the console for diagnostics. Any exception stops the
        /// dump and prints an ellipsis line.
        /// </summary>
        public void Dump()
        {
            try {
                Console.Out.WriteLine("Half Open Synchro Connections: ");
                foreach (KeyValuePair<Guid, PeerConnection> loEntry in m_half_open_connection) 
                    Console.Out.WriteLine("\t ~ {0} on {1}", loEntry.Key, loEntry.Value.Peer.Location);

                Console.Out.WriteLine("\nOpen Synchro Connections: ");
                foreach (KeyValuePair<Guid, PeerConnection> loEntry in m_synchro_connections)
                {
                    Console.Out.WriteLine("\t {0} {1} on {2}", loEntry.Value.IsValid ? "o" : "x", loEntry.Key, loEntry.Value.Peer.Location);

                    foreach (Guid id in loEntry.Value.GroupIds)
                    {
                        Console.Out.WriteLine("\t\t Group: {0}", id);
                    }
                }
                foreach (KeyValuePair<Guid, PeerConnection> loEntry in relayedPeers)
                {
                    Console.Out.WriteLine("\t {0} {1} {2} Relay", loEntry.Value.IsValid ? "o" : "x", loEntry.Key, loEntry.Value.IsIncomingConnection ? "=>=>" : "<=<=");

                    foreach (Guid id in loEntry.Value.GroupIds)
                    {
                        Console.Out.WriteLine("\t\t Group: {0}", id);
                    }
                }

                Console.Out.WriteLine("\nPeer/Mux Connections");
                foreach (KeyValuePair<Guid, Dictionary<Int16, MonoTorrent.Client.PeerConnectionID>> loEntry in m_peer_mux)
                {
                    
                    Console.Out.WriteLine("\t ~ {0}:", loEntry.Key);
                    foreach (KeyValuePair<Int16, MonoTorrent.Client.PeerConnectionID> loEEntry in loEntry.Value)
                    {
                        Console.Out.WriteLine("\t\t *  {0} > {1} - {2}",  ((MultiplexedConnection) loEEntry.Value.Peer.Connection).ConnectionId, loEEntry.Key, loEEntry.Value.TorrentManager == null ? " ??? " : loEEntry.Value.TorrentManager.Torrent.Name );
                    }
                }

                Console.Out.WriteLine("\nMux Connections");
                foreach (KeyValuePair<Int16, MultiplexedConnection> loEntry in m_mux_connections)
                {
                    Console.Out.WriteLine("\t\t *  {0}] {5} {2} > {1}:{3} - {4}", loEntry.Key, loEntry.Value.PeerId, loEntry.Value.ConnectionId, loEntry.Value.DestinationId, loEntry.Value.PeerConnectionID == null ? "???" : loEntry.Value.PeerConnectionID.TorrentManager == null ? " ??? " : loEntry.Value.PeerConnectionID.TorrentManager.Torrent.Name, loEntry.Value.Released? "X" : "" );
                }
            } catch
            {
                Console.Out.WriteLine(" .... ");
            }
            finally
            {
                Console.Out.WriteLine("");
            }
        }


        #region Handling Messages

        
        /// <summary>
        /// Send a Message to specific channel
        /// </summary>
        internal void SendMessage(PeerConnection id, IPeerMessageInternal message, MessagingCallback callback)
        {
            SendMessage(id, message, callback, true);
        }

        /// <summary>
        /// Sends one message on a link while holding the link's lock, waiting at most one second
        /// for it. If the lock stays busy, forceSend retries the send on a pool thread and returns
        /// true; without forceSend the message is dropped and false returned. During an active send
        /// the message is queued, and EndSendMessage sends the next queued message after each
        /// completion.
        /// </summary>
        internal bool SendMessage(PeerConnection id, IPeerMessageInternal message, MessagingCallback callback, bool forceSend)
        {
            bool bCleanup = false;
            WaitCallback hba = null;

            try
            {
                if (!Monitor.TryEnter(id, 1000))
                {
                    Debug.WriteLine(" !> Cannot acquire lock for send msg");

                    if (forceSend)
                    {
                        if (hba == null) hba = ((object bla) =>
                        {
                            this.SendMessage(id, message, callback);
                        });
                        ThreadPool.QueueUserWorkItem(hba);
                    }

                    return forceSend;
                }
                
                try
                {
                    if (id.Peer.Connection == null)
                        return true;     // ##### EXIT POINT #####

                    // A queued message loses its callback, which is only logged. Callers that rely
                    // on a completion callback, such as the onPeerCheckSent path, need the link to
                    // be idle.
                    if (id.Peer.ActiveSend)
                    {
                        id.Peer.Connection.EnQueue(message);

                        if (callback != null)
                        {
                            Console.Out.WriteLine("Invalid message to send: callback cannot be enqueued: {0}", callback.Method.Name);
                        }
                        return true;
                    }

                    // The buffer is sized from message.ByteLength, and BytesToSend is the count
                    // that Encode wrote.
                    ClientEngine.BufferManager.GetBuffer(ref id.Peer.Connection.sendBuffer, message.ByteLength);
                    id.Peer.Connection.MessageSentCallback = callback;
                    id.Peer.Connection.CurrentlySendingMessage = message;
                    id.Peer.Connection.BytesSent = 0;
                    id.Peer.Connection.BytesToSend = message.Encode(id.Peer.Connection.sendBuffer, 0);


                    id.Peer.Connection.BeginSend(id.Peer.Connection.sendBuffer, id.Peer.Connection.BytesSent, id.Peer.Connection.BytesToSend, SocketFlags.None, onEndSendMessageCallback, id, out id.ErrorCode);
                }
                finally
                {
                    Monitor.Exit(id);
                }
            }
            catch (Exception e)
            {
                if(e is SocketException)
                    Logger.Log("SocketException in P2P SendMessage");
                else
                    Logger.Log("Exception in P2P SendMessage: " + e);
                
                // Any exception, including one from queuing the retry, closes the link.
                bCleanup = true;
            }
            finally
            {
                if (bCleanup)
                    CleanupConnection(id, "Couldn't SendMessage");
            }

            return true;
        }

        /// <summary>
        /// Completion of a send. It resends the rest after a partial write, then runs the stored
        /// callback or frees the buffer, and starts the next queued message without a callback. An
        /// error or a zero-byte send cleans up the link.
        /// </summary>
        private void EndSendMessage(IAsyncResult result)
        {
            string ErrorMessage = null;
            bool bCleanup = false;

            PeerConnection id = (PeerConnection)result.AsyncState;

            try
            {
                int bytesSent;
                TransferType type;
                IPeerMessageInternal nextMessage;

                lock (id)
                {
                    if (id.Peer.Connection == null)
                        return;     // ##### EXIT POINT #####
                    bytesSent = id.Peer.Connection.EndSend(result, out id.ErrorCode);

                    // If we got an error or were returned 0, cleanup/dispose of the connection
                    if (id.ErrorCode != SocketError.Success || bytesSent == 0)
                    {
                        ErrorMessage = "Sent zero";
                        Logger.Log(id, "Couldn't send message");
                        bCleanup = true;
                        return;		// ##### EXIT POINT ##### //
                    }

                    // Only PieceMessage sends count as piece traffic; everything else counts as
                    // protocol traffic.
                    type = (id.Peer.Connection.CurrentlySendingMessage is PieceMessage) ? TransferType.Piece : TransferType.Protocol;
                    id.Peer.Connection.SentBytes(bytesSent, type);

                    if (id.Peer.Connection.BytesSent != id.Peer.Connection.BytesToSend)
                    {
                        id.Peer.Connection.BeginSend(id.Peer.Connection.sendBuffer, id.Peer.Connection.BytesSent, id.Peer.Connection.BytesToSend - id.Peer.Connection.BytesSent, SocketFlags.None, new AsyncCallback(EndSendMessage), id, out id.ErrorCode);
                        return;		// ##### EXIT POINT ##### //
                    }

                    // If the send buffer is null, then the last message we sent was the sendkeys message so
                    // we'll never have to free the buffer
                    if (id.Peer.Connection.MessageSentCallback != null)
                        id.Peer.Connection.MessageSentCallback(id);
                    else
                        ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.sendBuffer);

                    if (!bCleanup)
                    {
                        if (id.Peer.Connection.QueueLength > 0)
                        {
                            nextMessage = (IPeerMessageInternal)id.Peer.Connection.DeQueue();
                            SendMessage(id, nextMessage, null);
                        }
                    }
                }
            }
            catch (SocketException)
            {
                ErrorMessage = "Exception EndSending";
                Logger.Log("Socket exception sending message");
                bCleanup = true;
            }
            catch (ArgumentException ba)
            {
                ErrorMessage = "FECKIN ARGUMENT EXCEPTIONS ENDSENDING!";
                bCleanup = true;

                Logger.Log(id, ba.ToString());
            }
            finally
            {
                if (bCleanup)
                    CleanupConnection(id, ErrorMessage);
            }
        }

        #endregion

        #region Core
        
        /// <summary>
        /// Detaches a multiplexed connection. It removes the connection from its peer's map in
        /// m_peer_mux and, when the channel is disconnected or can be freed and is still the one
        /// stored under its id, frees its local id. It returns true for any input, non-multiplexed
        /// ones included, and errors are only traced.
        /// </summary>
        public bool ReleaseRelayedConnection(MonoTorrent.Client.PeerConnectionID pcid)
        {
            if (pcid == null || pcid.Peer.Connection == null || !(pcid.Peer.Connection is MultiplexedConnection))
                return true;

            try
            {
                MultiplexedConnection mc = pcid.Peer.Connection as MultiplexedConnection;

                Dictionary<Int16, MonoTorrent.Client.PeerConnectionID> cids;
                if (m_peer_mux.TryGetValue(mc.PeerId, out cids))
                {
                    using (new WriterLock(m_rwl))
                    {
                        if (cids.ContainsKey(mc.DestinationId))
                        {
                            if (cids.Remove(mc.DestinationId))
                            {
                                Console.Out.WriteLine("{0} > Relayed connection released ({1} > {2}:{3})", pcid.TorrentManager == null ? "???" : pcid.TorrentManager.Torrent.Name, mc.ConnectionId, pcid.PeerId, mc.DestinationId);
                            }
                        }
                    }
                }

                using (new WriterLock(m_rwl))
                {
                    MultiplexedConnection cpid;
                    if ((!mc.Connected || mc.CanBeFreed) && m_mux_connections.TryGetValue(mc.ConnectionId, out cpid))
                        if (cpid == mc)
                        {
                            m_mux_connections.Remove(mc.ConnectionId);
                            Console.Out.WriteLine(" > Releasing Opening Relayed connection {0} > {1}:{2}", mc.ConnectionId, pcid.PeerId, mc.DestinationId);
                        }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("p2pdsc: {0}", e));
            }

            return true;
        }

        /// <summary>
        /// Default cleanup, which also tears down relay state for relayed synchronization links.
        /// </summary>
        internal void CleanupConnection(MonoTorrent.Client.PeerConnectionID id, string message)
        {

            CleanupConnection(id, message, true);
        }

        /// <summary>
        /// Central teardown. For relayed synchronization links with all set, relay state is dropped
        /// first. Multiplexed connections are released and, when attached to a torrent, handed to
        /// the engine's CleanupSocket. Otherwise the link is removed from the two maps only when it
        /// is the instance stored there, reported lost, and its buffers and socket released. A
        /// repeated call finds Connection null and the maps without it.
        /// </summary>
        private void CleanupConnection(MonoTorrent.Client.PeerConnectionID id, string message, bool all)
        {
            if (id == null)
                return;

            if (id.PeerId != Data.PeerId)
            {
                Logger.Log(id, "SE Cleanup Reason : " + message);
                // An empty reason prints a stack trace that shows which caller closed the link.
                if (string.IsNullOrEmpty(message))
                    Console.Out.WriteLine(new System.Diagnostics.StackTrace(true));
            }

            if (all && id is PeerConnection && ((PeerConnection)id).IsRelayConnection)
                DisconnectRelayedSyncConnection(id.PeerId);

            if (id.Peer.Connection is MultiplexedConnection)
            {
                ReleaseRelayedConnection(id);

                if (id.TorrentManager != null)
                {
                    MonoTorrent.Client.ClientEngine.ConnectionManager.CleanupSocket(id, true, message);
                    return;	// ##### EXIT POINT ##### //
                }
            }

            Logger.FlushToDisk(id);

            // With all false and I/O pending, buffers are freed and the socket disposed right
            // away. The pending callbacks then find Connection null and stop.
            if (!all && (id.Peer.ActiveReceive || id.Peer.ActiveSend))
            {
                Logger.Log(id, "******* Delay SE Cleaning up: send? " + id.Peer.ActiveSend + " / receive? " + id.Peer.ActiveReceive);

                if (id.Peer.Connection != null)
                {
                    try
                    {
                        if (id.Peer.ActiveSend)
                            ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.sendBuffer);
                        if (id.Peer.ActiveReceive)
                            ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.recieveBuffer);

                        id.Peer.Connection.Dispose();
                        id.Peer.Connection = null;
                    }
                    catch
                    {
                        return;
                    }
                }
            }

            if (id is PeerConnection)
            {
                Guid key = id.PeerId;

                PeerConnection pc;
                lock (m_synchro_connections)
                {
                    lock (m_half_open_connection)
                    {
                        // Comparing instances keeps a late cleanup of an older link from removing
                        // a newer one for the same peer. The half-open case logs when it leaves a
                        // different attempt untouched.
                        if (m_synchro_connections.TryGetValue(key, out pc) && pc == id)
                        {
                            m_synchro_connections.Remove(key);
                            PeerMonitor.SetPeerDirectConnection(key, false);
                            if (pc.Peer != null)
                                PeerMonitor.LostPeer(pc.PeerId, pc.Peer.Location, NetworkType.LAN);
                        }

                        pc = null;
                        if (m_half_open_connection.TryGetValue(key, out pc) && pc == id)
                        {
                            m_half_open_connection.Remove(key);
                            if (pc.Peer != null)
                                PeerMonitor.LostPeer(pc.PeerId, pc.Peer.Location, NetworkType.LAN);
                        }
                        else if(pc!=null && pc.PeerId==key)
                            Console.Out.WriteLine("(!)> Don't cleanup half-open connection of same peer: "+key);
                    }
                }
            }

            id.Peer.CleanedUpCount++;
            id.Peer.ActiveReceive = false;
            id.Peer.ActiveSend = false;

            if (id.Peer.Connection != null)
            {
                try
                {
                    ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.sendBuffer);
                } catch {}

                try
                {
                    ClientEngine.BufferManager.FreeBuffer(ref id.Peer.Connection.recieveBuffer);
                }
                catch { }
                
                id.Peer.Connection.Dispose();
                id.Peer.Connection = null;
            }
        }

        #endregion

        #region Messages Sending

        /// <summary>
        /// Routes a message to the members of group gid when it is set, to one peer when pid is
        /// set, or otherwise to every known peer. A single peer is reached over an open direct link
        /// or else through the relay. Sending to this peer's own id does nothing and reports
        /// success.
        /// </summary>
        internal bool SendMessage(Guid gid, Guid pid, IPeerMessageInternal message, bool forceRelay)
        {
            if (gid != Guid.Empty)
            {
                return SendToGroup(gid, Data.PeerId, message, false);
            }
            else
            {
                PeerConnection pc;
                if (pid != Guid.Empty)
                {
                    if (pid == Data.PeerId)
                        return true;

                    // FindOrConnectToPeer may start a direct connection and still return null.
                    // This message then goes through the relay while the direct link is being
                    // built.
                    pc = FindOrConnectToPeer(pid);
                    if (pc != null)
                    {
                        SendMessage(pc, message, null);
                        return true;
                    }
                    else
                    {
                        bool st = SendMessageToRelay(Guid.Empty, pid, message, forceRelay);
                        return st;
                    }
                }
                else
                {
                    Console.Out.WriteLine(" > Send to all (" + PeerMonitor.Peers.Count + " peers)");
                    foreach (Guid cpid in PeerMonitor.Peers)
                    {
                        if (m_synchro_connections.TryGetValue(cpid, out pc))
                            SendMessage(pc, message, null);
                        else
                            SendMessageToRelay(Guid.Empty, cpid, message, forceRelay);
                    }
                    
                    return true;
                }
            }
        }

        /// <summary>
        /// Sends to the members of a group, or to all known peers when gid is empty or when the
        /// group is unknown and sendToAll is set. This peer and fpid are skipped. It returns false
        /// when there is nobody to send to, and true for a null message.
        /// </summary>
        internal bool SendToGroup(Guid gid, Guid fpid, IPeerMessageInternal msg, bool sendToAll)
        {
            if (msg == null)
                return true;

            List<Guid> ids;
            if (gid != Guid.Empty)
            {
                // Example: an unknown group with sendToAll false leaves ids null, so the call
                // returns false; with sendToAll true it falls back to every known peer.
                bool jits = (ids = PeerMonitor.GetGroupMembers(gid)) != null || !sendToAll;
                if(!jits)
                    ids = PeerMonitor.Peers; 
            }
            else
                ids = PeerMonitor.Peers; 

            if (ids == null || ids.Count == 0)
            {
                return false;
            }

            ids.Remove(Data.PeerId);

            foreach (Guid loGuid in ids)
                if (loGuid != fpid)
                    SendMessage(Guid.Empty, loGuid, msg, false);

            return true;
        }

        /// <summary>
        /// Encodes a message and gives it to the relay. Group sends go to each member except this
        /// peer. A single peer is skipped when it is in discRelayPeers and not relayable, unless
        /// force is set. It returns the relay's send result for a single peer, and false for group
        /// sends, skipped peers or an offline relay.
        /// </summary>
        internal bool SendMessageToRelay(Guid gid, Guid pid, IPeerMessageInternal message, bool force)
        {
            if (RalsaTix.IsConnectedToRelay)
            {
                if (gid != Guid.Empty)
                {
                    byte[] toSend = new byte[message.ByteLength];
                    message.Encode(toSend, 0);

                    List<Guid> ids = PeerMonitor.GetGroupMembers(gid);
                    if (ids != null)
                    {
                        ids.Remove(Data.PeerId);
                        foreach (Guid lpid in ids)
                            RalsaTix.Instance.BeginSendTo(toSend, 0, toSend.Length, lpid, null, null);
                    }
                }
                else if (pid != Guid.Empty && (force || !discRelayPeers.ContainsKey(pid) || PeerMonitor.IsPeerRelayable(pid)))
                {
                    byte[] toSend = new byte[message.ByteLength];
                    message.Encode(toSend, 0);

                    // An unforced send to a peer that PeerMonitor does not yet consider relayable
                    // marks it as relayable.
                    if (!force && !PeerMonitor.IsPeerRelayable(pid))
                        PeerMonitor.CanRelayPeer(pid);

                    return RalsaTix.Instance.BeginSendTo(toSend, 0, toSend.Length, pid, null, null);
                }
            }
            else
            {
                Console.Out.Write("[*]");
            }

            return false;
        }

        /// <summary>
        /// Asks a peer through the relay to open a multiplexed channel. The frame carries id 255, a
        /// zero byte, minus the local channel id and this peer's 16-byte id, which the other side's
        /// HandleMessage reads as a channel opening. It returns false when the relay is offline or
        /// pid is empty.
        /// </summary>
        internal bool InitMultiplexedConnection(Guid pid, Int16 mid)
        {
            if (RalsaTix.IsConnectedToRelay)
            {
                if (pid != Guid.Empty)
                {
                    byte[] toSend = new byte[4096];

                    int offset = 0;
                    RalsaTix.BuildHeader(toSend, ref offset, pid, 53, 24);

                    //Length
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(24)), 0, toSend, offset, 4);
                    offset += 4;

                    //MessageID
                    toSend[offset++] = 255;

                    //The magic code that says I'm initiating a new connection
                    toSend[offset++] = 0;

                    //Connection ID
                    Buffer.BlockCopy(BitConverter.GetBytes((Int16)(-mid)), 0, toSend, offset, 2);
                    offset += 2;

                    Buffer.BlockCopy(Data.PeerId.ToByteArray(), 0, toSend, offset, 16);

                    // The relay message length is the payload length given to BuildHeader plus 40.
                    RelayMessage msgs = new RelayMessage(toSend, 0, 24 + 40, null, null);
                    return RalsaTix.Instance.BeginSend(msgs, true);
                }
            }
            else
            {
                Console.Out.WriteLine("-> x]");
            }

            return false;
        }

        /// <summary>
        /// Answers a channel opening. The frame carries the opener's channel id tmid as its target,
        /// then this side's local id fmid and this peer's id. Because tmid is positive, the
        /// receiving HandleMessage routes the rest as data to the opener's existing channel.
        /// </summary>
        internal bool AcceptMultiplexedConnection(Int16 fmid, Guid pid, Int16 tmid)
        {
            if (RalsaTix.IsConnectedToRelay)
            {
                if (pid != Guid.Empty)
                {
                    byte[] toSend = new byte[4096];

                    int offset = 0;
                    RalsaTix.BuildHeader(toSend, ref offset, pid, 53, 26);

                    //Length
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(26)), 0, toSend, offset, 4);
                    offset += 4;

                    //MessageID
                    toSend[offset++] = 0xFF;

                    //The magic code that says I'm initiating a new connection
                    toSend[offset++] = 0;

                    //Connection ID
                    Buffer.BlockCopy(BitConverter.GetBytes(tmid), 0, toSend, offset, 2);
                    offset += 2;

                    Buffer.BlockCopy(BitConverter.GetBytes(fmid), 0, toSend, offset, 2);
                    offset += 2;

                    Buffer.BlockCopy(Data.PeerId.ToByteArray(), 0, toSend, offset, 16);

                    RelayMessage msgr = new RelayMessage(toSend, 0, 26 + 40, null, null);
                    return RalsaTix.Instance.BeginSend(msgr, true);
                }
            }
            else
            {
                Console.Out.WriteLine("[Accept X ]");
            }

            return false;
        }

        /// <summary>
        /// Wraps one multiplexed data chunk for the relay: a length prefix of count + 8, id 255, a
        /// zero byte, the channel id, then the payload. cb and ar go to the relay message for
        /// completion. It returns false when the relay is offline or pid is empty.
        /// </summary>
        internal bool BeginSendMuxMsgToRelay(Guid pid, Int16 cid, byte[] m, int offset, int count, AsyncCallback cb, object ar)
        {
            if (RalsaTix.IsConnectedToRelay)
            {
                if (pid != Guid.Empty)
                {

                    // The buffer is at least 4096 bytes and grows to count + 8 for larger chunks.
                    // Example: count 1000 gives tcount 1008, a 4096-byte buffer and a relay
                    // message length of 1048.
                    int ctb = count + 8 > 4096 ? count + 8 : 4096;
                    byte[] toSend = new byte[ctb];

                    int toffset = 0;
                    int tcount = count + 8;

                    RalsaTix.BuildHeader(toSend, ref toffset, pid, 53, tcount);

                    //Length
                    Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(tcount)), 0, toSend, toffset, 4);
                    toffset += 4;

                    //MessageID
                    toSend[toffset++] = 255;

                    //The magic code that says I'm sending data
                    toSend[toffset++] = 0;

                    //Connection ID
                    Buffer.BlockCopy(BitConverter.GetBytes(cid), 0, toSend, toffset, 2);
                    toffset += 2;


                    Buffer.BlockCopy(m, offset, toSend, toffset, count);
                    RelayMessage msgr = new RelayMessage(toSend, 0, tcount + 40, cb, ar);
                    return RalsaTix.Instance.BeginSend(msgr, false);
                }
            }
            else
            {
                Console.Out.WriteLine("[x]");
            }

            return false;
        }

        /// <summary>
        /// Picks a neighbour of peer, as listed by PeerMonitor and excluding fpid, that has a
        /// direct link. When none has one and the relay is up, it picks a neighbour with a relayed
        /// link instead; it returns null when neither exists.
        /// </summary>
        internal PeerConnection GetNeighbours(Guid peer, Guid fpid)
        {
            PeerConnection pc=null;

            List<Guid> gl = PeerMonitor.GetNeighbours(peer);
            gl.Remove(fpid);
            foreach (Guid pid in gl)
            {
                if (m_synchro_connections.TryGetValue(pid, out pc))
                {
                    break;
                }
            }

            if (pc == null && RalsaTix.IsConnectedToRelay)
            {
                foreach (Guid pid in gl)
                {
                    if (relayedPeers.TryGetValue(pid, out pc))
                    {
                        break;
                    }
                }
            }

            return pc;
        }
        /// <summary>
        /// Direct links come first; relayed links are returned only while connected to the relay.
        /// </summary>
        internal PeerConnection GetConnection(Guid pid)
        {
            PeerConnection rpc;

            if (m_synchro_connections.TryGetValue(pid, out rpc))
                return rpc;
            else if (RalsaTix.IsConnectedToRelay && relayedPeers.TryGetValue(pid, out rpc))
                return rpc;
            else
                return null;
        }
        /// <summary>
        /// Chooses a connection to reach group gid. It tries pid's direct link, then a random
        /// directly connected member outside xpids. Failing that, and with the relay up, it tries
        /// pid's relayed link, then a random relayable member, creating relayed links with identity
        /// checks for relayable members on the way. It throws when PeerMonitor knows no members for
        /// gid and returns false for a null xpids.
        /// </summary>
        internal bool TryGetRandomGroupMember(Guid gid, Guid pid, List<Guid> xpids, int nbTry, out PeerConnection pc)
        {
            bool ret = false;
            pc = null;

            if (xpids == null)
                return false;

            List<Guid> ids;
            int i,k;
            Random rd;

            lock (m_synchro_connections)
            {
                Logger.Log("Try Sending FT message");

                if (pid != Guid.Empty && m_synchro_connections.TryGetValue(pid, out pc))
                {
                    ret = true;
                }
                else
                {

                    ids = PeerMonitor.GetGroupMembers(gid);

                    if (ids == null)
                    {
                        System.Diagnostics.Trace.WriteLine("- grpmb_null - " + gid);
                        throw new Exception("no_member_in_grp");
                    }

                    ids.Remove(Data.PeerId);

                    for (i = ids.Count - 1; i >= 0; i--)
                        if (!m_synchro_connections.TryGetValue(ids[i], out pc))
                            ids.RemoveAt(i);

                    for (k = 0; k < xpids.Count; k++)
                        ids.Remove(xpids[k]);

                    pc = null;
                    if (ids.Count > 0)
                    {
                        rd = new Random();
                        // rd.Next(100) % ids.Count gives the index. Example: with 3 candidates and
                        // a draw of 47, index 2 is chosen.
                        k = rd.Next(100) % ids.Count;
                        
                        ret = m_synchro_connections.TryGetValue(ids[k], out pc);
                    }
                }
            }

            if (!ret && RalsaTix.IsConnectedToRelay)
            {
                if (pid != Guid.Empty && relayedPeers.TryGetValue(pid, out pc))
                    return true;

                ids = PeerMonitor.GetGroupMembers(gid);

                if (ids == null)
                {
                    System.Diagnostics.Trace.WriteLine("-grpmb_null- " + gid);
                    throw new Exception("no_member_in_grp");
                }

                ids.Remove(Data.PeerId);

                for (k = 0; k < xpids.Count; k++)
                    ids.Remove(xpids[k]);

                for (i = ids.Count - 1; i >= 0; i--)
                    if (!relayedPeers.TryGetValue(ids[i], out pc))
                    {
                        if (!PeerMonitor.IsPeerRelayable(ids[i]))
                            ids.RemoveAt(i);
                        else
                            FindOrCreateRelayedConnection(ids[i], true, true);
                    }

                pc = null;
                if (ids.Count > 0)
                {
                    rd = new Random();
                    k = rd.Next(100) % ids.Count;

                    // The chosen member can be relayable without a link, for instance when
                    // creation returned null because a direct link exists, and then false is
                    // returned.
                    if (!relayedPeers.TryGetValue(ids[k], out pc))
                    {
                        return false;
                    }
                }
            }

            return pc != null;
        }

        /// <summary>
        /// Forwards the key to the engine; ignored before RegisterFileShareEngine.
        /// </summary>
        public void RegisterPossibleSKey(Guid pid, byte[] SKEY)
        {
            if (m_fse != null)
                m_fse.RegisterPossibleSKey(pid, SKEY);
        }

        public void UnRegisterPossibleSKey(Guid pid)
        {
            if (m_fse != null)
                m_fse.UnRegisterPossibleSKey(pid);
        }
        #endregion

        /// <summary>
        /// Reading needs a registered engine. Setting copies the given values into the engine's
        /// settings through UpdateWith instead of replacing the object.
        /// </summary>
        public MonoTorrent.Client.EngineSettings Settings {
            get { return m_fse.Settings;}
            set { m_fse.Settings.UpdateWith(value); }
        }

        /// <summary>
        /// Register a singleton handler (overwrite any existing)
        /// </summary>
        /// <param name="hndlr"></param>
        public void RegisterMessageHandler(IP2PMessageHandler hndlr)
        {
            // Null is ignored, so this method cannot clear the handler; UnRegisterMessageHandler
            // does that.
            if (hndlr == null) 
                return;

            lock (this)
            { 
                m_msg_handler = hndlr; 
            }
        }

        /// <summary>
        /// Binds the engine: it stores the engine, passes its settings through the Settings setter,
        /// takes its handshake callback for incoming multiplexed connections, and registers this
        /// manager with ClientEngine.ConnectionManager. A null engine is ignored.
        /// </summary>
        public void RegisterFileShareEngine(FileShareEngine fse)
        {
            if (fse == null)
                return;

            lock (this)
            {
                m_fse = fse;
                Settings = fse.Settings;

                peerHandshakeReceived = new AsyncCallback(fse.onPeerHandshakeReceived);

                ClientEngine.ConnectionManager.RegisterConnectionBuilder(this);
            }
        }

        /// <summary>
        /// Clears the current handler whichever handler is passed, as long as the argument is not
        /// null.
        /// </summary>
        public void UnRegisterMessageHandler(IP2PMessageHandler hndlr)
        {
            if (hndlr == null) 
                return;

            lock (this)
            {
                m_msg_handler = null;
            }
        }

        /// <summary>
        /// Number of outgoing direct attempts still waiting for their handshake.
        /// </summary>
        public Int32 HalfOpenConnectionCount
        {
            get { return m_half_open_connection.Count; }
        }

        public Int32 SynchroConnectionCount
        {
            get { return m_synchro_connections.Count; }
        }
    }
}
