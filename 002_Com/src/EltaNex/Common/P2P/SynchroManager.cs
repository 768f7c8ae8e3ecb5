/*
 * Runs replication of recorded method invocations between peers. It also answers group and peer
 * searches and serves file-transfer requests over connections supplied by SEP2PConnectionManager.
 * A sender offers message ids with a Notify step. The receiver acks the ids it already has and
 * asks for a replay of the rest. The sender answers with ReplayMessage entries, and the receiver
 * replays them through the registered IMethodReplayer and then acks each one. Two background
 * threads drain shared queues filled by TryHandleMessage: one for incoming synchronization steps
 * and one for pending replays, with a retry ("second chance") list. RegisterMethodReplayer must
 * run before Start, and Stop wakes and joins both threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using MonoTorrent.Client;
using MonoTorrent.Client.Managers;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.BEncoding;

using Com.EltaNex.Relay;
using Com.EltaNex.P2P;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.FileTransfer.Message;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.P2P.Message;
using SEInterfaces;
using Com.DrareNor.Common.P2P;
using Com.EltaNex.Common.GroupService;

namespace Com.EltaNex.Common.P2P
{
    /// <summary>
    /// Handles every incoming P2P message through TryHandleMessage and gives file-transfer metadata
    /// to UniCastTransferManager through GetTransferInfo. Start, Stop and the Synchronized event
    /// accessors all lock this instance, so they serialize against each other.
    /// </summary>
    public class SynchroManager : IP2PMessageHandler, Com.DrareNor.Common.P2P.ITransferInfoProvider, IDisposable
    {
        /// <summary>
        /// Batch size passed to AskForSynchronizationAll; if more ids than this come back,
        /// PrepareSyncMessage schedules another round for the peer.
        /// </summary>
        const int MAX_REPLAY = 100;

        private event EventHandler<TransferInfo> m_transferInfoRequired;
        /// <summary>
        /// This event is raised when we require Transfer Info from i.e. DB
        /// </summary>
        public event EventHandler<TransferInfo> TransferInfoRequired
        {
            // MethodImplOptions.Synchronized on an instance accessor locks this object, so
            // subscribing cannot race with Start or Stop, which take the same lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_transferInfoRequired += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_transferInfoRequired -= value; }
        }

        private event EventHandler<TransferContent> m_transferContentRequired;
        /// <summary>
        /// This event is raised when we require Transfer Content
        /// </summary>
        public event EventHandler<TransferContent> TransferContentRequired
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_transferContentRequired += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_transferContentRequired -= value; }
        }
        /// <summary>
        /// Forwards subscriptions straight to the transfer manager created in the constructor, so
        /// this object keeps no delegate of its own for fragment writes.
        /// </summary>
        public event FileTransfertVariationHandler FileFragmentWritten
        {
            add { m_uft.FileFragmentWritten += value; }
            remove { m_uft.FileFragmentWritten -= value; }
        }

        private event EventHandler<Com.EltaNex.Common.FileTransfer.SearchResultEventArgs> m_groupsFound;
        /// <summary>
        /// This event is raised when some group were found in the network.
        /// </summary>
        public event EventHandler<SearchResultEventArgs> GroupsFound
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_groupsFound += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_groupsFound -= value; }
        }

        private event EventHandler<Com.EltaNex.Common.FileTransfer.SearchResultEventArgs> m_peersFound;
        /// <summary>
        /// This event is raised when some peers were found in the network.
        /// </summary>
        public event EventHandler<SearchResultEventArgs> PeersFound
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_peersFound += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_peersFound -= value; }
        }

        /// <summary>
        /// Raised when a peer reports a deleted group; a handler that leaves Accept false makes
        /// TryHandleMessage send that peer its group membership entries again through
        /// WarnGroupMember.
        /// </summary>
        private event EventHandler<GroupDeletedEventArgs> m_groupsDeleted;
        public event EventHandler<GroupDeletedEventArgs> GroupsDeletedNotified
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_groupsDeleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_groupsDeleted -= value; }
        }

        /// <summary>
        /// One synchronization step received from a peer, queued for the receiving guard thread so
        /// that the network handler can return at once.
        /// </summary>
        private class SyncItem
        {
            public readonly Guid[] MessageIds;
            public readonly PeerConnection Connection;
            public readonly SynchronizationStep Step;
            public SyncItem(Guid[] mids, PeerConnection pc, SynchronizationStep step)
            {
                // Both the id array and the connection are read later without null checks by
                // GuardReceivedSync, so the constructor rejects nulls here.
                if (mids == null || pc == null) throw new ArgumentNullException();
                MessageIds = mids; Connection = pc; Step = step;
            }
        }
        /// <summary>
        /// One redo log entry waiting to be replayed, together with every connection that offered
        /// it; each of those connections receives an Ack once the replay succeeds.
        /// </summary>
        private class ReplayItem
        {
            private readonly IRedoLogEntry m_re;
            public readonly List<PeerConnection> Connections;

            public ReplayItem(IRedoLogEntry re, PeerConnection pc)
            {
                if (re == null) throw new ArgumentNullException();
                m_re = re;
                Connections = new List<PeerConnection>();
                // A null connection is allowed (EnqueueReplay may find no connection for the
                // sender); the entry is then replayed but no peer gets an Ack for it.
                if(pc != null) Connections.Add(pc);
                
            }
            public static IComparer<ReplayItem> GetPriorityComparer() { return new ReplayItemPriorityComparer(); }
            internal class ReplayItemPriorityComparer : IComparer<ReplayItem>
            {
                /// <summary>
                /// Orders by descending LastInvalidReplay, then by ascending InvocationDate; a null
                /// item sorts first. Example: x with 3 and y with 1 gives 1 - 3 = -2, so x comes
                /// before y; with equal counts, the older invocation comes first.
                /// </summary>
                public int Compare(ReplayItem x, ReplayItem y)
                {
                    if (x == null && y == null) return 0;
                    if (x == null) return -1;
                    if (y == null) return 1;
                    if(x.m_re.LastInvalidReplay != y.m_re.LastInvalidReplay)
                        return y.m_re.LastInvalidReplay - x.m_re.LastInvalidReplay;
                    return DateTime.Compare(x.m_re.InvocationDate, y.m_re.InvocationDate);
                }
            }
            /// <summary>
            /// Equality and hash use only the message id, so two items built from different log
            /// objects for the same message count as the same replay.
            /// </summary>
            public override bool Equals(object o)
            {
                if (o == null || !(o is ReplayItem)) return false;
                return ((ReplayItem)o).m_re.MessageId == m_re.MessageId;
            }
            public override int GetHashCode()
            {
                return m_re.MessageId.GetHashCode();
            }
            public void AddPeerConnection(PeerConnection pc)
            {
                if (pc == null) return;
                // Connections can grow from the network thread (EnqueueReplay, ProcessSynchro)
                // while the replay thread reads them, so additions lock the item and skip
                // duplicates.
                lock (this)
                {
                    if (!Connections.Contains(pc)) Connections.Add(pc);
                }
            }

            /// <summary>
            /// Entries without a CanReplayDelegate are always replayable; if the delegate throws,
            /// the error is printed and the entry is treated as replayable, so a faulty check
            /// cannot block it forever.
            /// </summary>
            public bool CanBeReplayed
            {
                get
                {
                    if (m_re.CanReplayDelegate != null)
                    {
                        try { return m_re.CanReplayDelegate(); }
                        catch (Exception e) { Console.Out.WriteLine("!> cbr: " + e); }
                        return true;
                    }
                    else return true;
                }
            }

            public IRedoLogEntry RedoLogEntry { get { return m_re; } }
        }

        // Able to request file transmissions - use support to propagate
        private readonly Dictionary<Guid, PeerConnection> searches = new Dictionary<Guid, PeerConnection>();
        /// <summary>
        /// Incoming Notify, Ack and AskReplay steps in arrival order; filled by Enqueue and drained
        /// by GuardReceivedSync, with the queue itself used as the lock and wait monitor.
        /// </summary>
        private readonly Queue<SyncItem> m_received_sync = new Queue<SyncItem>();
        /// <summary>
        /// Message ids currently queued or being replayed, mapped to their item; this is the
        /// duplicate filter for incoming replays and is guarded by the m_pending_queue lock.
        /// </summary>
        private readonly Dictionary<Guid, ReplayItem> m_pending_invocation = new Dictionary<Guid, ReplayItem>();
        /// <summary>
        /// FIFO of items to replay, consumed by GuardPendingReplay; every item here also has an
        /// entry in m_pending_invocation until its replay attempt finishes.
        /// </summary>
        private readonly Queue<ReplayItem> m_pending_queue = new Queue<ReplayItem>();
        /// <summary>
        /// Items whose replay returned false, kept for a retry after a quiet period; code that
        /// changes it holds the m_pending_queue lock first and then this dictionary's lock.
        /// </summary>
        private readonly Dictionary<Guid, ReplayItem> m_second_chance = new Dictionary<Guid, ReplayItem>();
        /// <summary>
        /// Set by RegisterMethodReplayer; Start refuses to run while it is null, because
        /// GuardPendingReplay calls it for every replay.
        /// </summary>
        private IMethodReplayer m_imr;
        /// <summary>
        /// Loop flag for both guard threads and gate for PrepareSyncMessage; changed only under the
        /// instance lock in Start and Stop.
        /// </summary>
        private bool m_run = false;
        private readonly ISynchroService m_iss;
        private readonly IMessageProcessorInteract m_mpi;
        private Thread m_receiving_guard;
        private Thread m_pending_guard;
        private readonly SEP2PConnectionManager m_cm;
        private readonly UniCastTransferManager m_uft;

        /// <summary>
        /// Wires the transfer manager and subscribes to the static PeerMonitor and FileShareEngine
        /// events; those handlers can fire before Start, but the relay and synchronization paths
        /// check m_run first.
        /// </summary>
        public SynchroManager(IMessageProcessorInteract mpi, ISynchroService iss, string savePath)
        {
            m_iss = iss;
            m_mpi = mpi;
            m_cm = SEP2PConnectionManager.Instance;
            m_uft = new UniCastTransferManager(iss, this, savePath);

            // Restores the transfer manager's saved state before any monitor event can reach it.
            Initializer.LoadState(m_uft);

            PeerMonitor.GroupMonitoringStateChanged += new EventHandler<MonitorStateEventArgs>(PeerMonitor_GroupMonitoringStateChanged);
            PeerMonitor.MessageAvailable += new EventHandler(PeerMonitor_MessageAvailable);
            PeerMonitor.MessageToRelay += new EventHandler<SendingEventArgs>(PeerMonitor_MessageToRelay);
            FileShareEngine.IncomingConnection += new EventHandler<IncomingConnectionEventArgs>(m_cm.IncomingSynchroConnection);
        }

        /// <summary>
        /// Tests the connectivity and the peer-ids verifying that the PeerIds in the PeerId table are correct
        /// </summary>
        public void TestConnectivity()
        {
            // Every failure in the connectivity round is only traced, so a call never throws to
            // the caller.
            try
            {
                PeerMonitor.CheckConnectivity();
                //2.3 check relay connectivity
                PeerMonitor.RelayManager.CheckConnectivity();
                // An Online step carrying this peer's id; a receiver on a relayed connection that
                // has no TCP link to us answers by opening a relayed connection (see
                // OnPeerOnline).
                P2PMessage noop = new P2PMessage(Data.PeerId, "", P2PStep.Online);
                //send noop to check live peers and their peer id
                foreach (Guid pid in PeerMonitor.Peers) m_cm.SendMessage(Guid.Empty, pid, noop, true);
            }
            catch (Exception e) { Trace.WriteLine("sd_noop " + e); }
        }

        /// <summary>
        /// Tells every known peer whether this peer now follows group e.Id; the message carries the
        /// group id in place of message ids, and every exception is swallowed.
        /// </summary>
        void PeerMonitor_GroupMonitoringStateChanged(object sender, MonitorStateEventArgs e)
        {
            try
            {
                if (e.IsMonitored)
                {
                    // Announces only when this peer belongs to the group and the synchro service
                    // reports it registered; otherwise a newly monitored group sends nothing.
                    if (PeerMonitor.IsMemberOfGroup(e.Id, Data.PeerId) && m_iss.AmIRegistered(e.Id) == true)
                    {
                        Guid pid;
                        SynchronizationStep s;
                        foreach (Guid p in PeerMonitor.Peers)
                        {
                            pid = p;
                            // Peers that are members of the group get NotifyAndJoinGroup, which
                            // makes them add the group to the connection and check membership;
                            // every other peer only gets NotifyGroup.
                            s = PeerMonitor.IsMemberOfGroup(e.Id, pid) ? SynchronizationStep.NotifyAndJoinGroup : SynchronizationStep.NotifyGroup;
                            m_cm.SendMessage(Guid.Empty, pid, new SynchronizationMessage(e.Id, s), true);
                        }
                    }

                }
                else foreach (Guid p in PeerMonitor.Peers)
                    {
                        // When monitoring stops, all known peers get LeaveGroup for the group,
                        // whatever their own membership.
                        Guid pid = p;
                        //peer no more member of g
                        m_cm.SendMessage(Guid.Empty, pid, new SynchronizationMessage(e.Id, SynchronizationStep.LeaveGroup), true);
                    }
            }
            catch { }
        }

        /// <summary>
        /// The sender is the peer id boxed as a Guid; any other sender is ignored.
        /// </summary>
        void PeerMonitor_MessageAvailable(object sender, EventArgs e)
        {
            if (sender == null || !(sender is Guid)) return;
            Guid pid = (Guid)sender;
            // If no direct or relayed synchronization could start, this falls back to the relay
            // path with null event args, which asks for a relayed connection.
            if (!SynchronizePeer(pid)) PeerMonitor_MessageToRelay(sender, null);
        }

        /// <summary>
        /// Builds or reuses a relayed connection and offers pending messages over it; null args
        /// mean "relayed", otherwise the args' IsRelayed flag is passed on.
        /// </summary>
        void PeerMonitor_MessageToRelay(object sender, SendingEventArgs se)
        {
            if (sender == null || !(sender is Guid)) return;
            Guid pid = (Guid)sender;
            // Nothing is relayed before Start or after Stop, or while the relay link is down.
            if (m_run && RalsaTix.IsConnectedToRelay) //no need to test m_relay_client.IsDisposed
            {
                PeerConnection pc = m_cm.FindOrCreateRelayedConnection(pid, se == null ? true : se.IsRelayed, true);
                if (pc != null) PrepareSyncMessage(pc);
            }
        }

        /// <summary>
        /// Returns null when the id is empty, when no location is known and the peer is not
        /// relayable, or when the torrent manager already holds this peer; otherwise returns a
        /// multiplexed relay connection or a new direct one.
        /// </summary>
        public PeerConnectionID GetConnection(Guid pid, ITorrentManager tm, bool incoming)
        {
            if (pid == Guid.Empty) return null;
            string peer_loc = PeerMonitor.GetLocation(pid);
            bool use_relay = false;
            // A peer without a known address but marked relayable is reached through the relay's
            // location instead.
            if (peer_loc == null && PeerMonitor.IsPeerRelayable(pid))
            {
                peer_loc = RalsaTix.Location;
                use_relay = true;
            }
            if (peer_loc == null)
            {
                Console.Out.WriteLine(" > Peer {0} not connected for the moment \n", pid);
                return null;
            }
            else if (tm.Peers.ExistsPeer(pid))
            {
                Console.Out.WriteLine(" > Peer {0} already connected\n", pid);
                return null;
            }
            // Relayed peers share a multiplexed connection from the connection manager instead of
            // getting a new socket-level peer.
            if (use_relay) return m_cm.GetMultiplexedConnection(pid, tm);
            else
            {
                Peer p = new Peer(string.Empty, peer_loc);
                // The encryption key is derived from this peer's own id, the same way
                // RegisterPeerForSync derives the key it registers for a remote peer.
                p.EncryptionKey = PeerConnection.GetInfoHash(Data.PeerId); //to be able to use it later
                return new PeerConnection(pid, p, incoming) { TorrentManager = tm };
            }
        }

        /// <summary>
        /// Must be called before Start; Assert.IsValid checks the argument before it is stored.
        /// </summary>
        public void RegisterMethodReplayer(IMethodReplayer mr)
        {
            Assert.IsValid(mr);
            m_imr = mr;
        }

        public void RegisterPeerForSync(Guid pid)
        {
            if (pid != Guid.Empty && m_cm != null)
            {
                // The possible key is the info hash of the remote peer id, matching the key
                // PeerConnection.GetInfoHash gives that peer.
                m_cm.RegisterPossibleSKey(pid, PeerConnection.GetInfoHash(pid));
                // When the engine is not yet in the Started state, only the key is registered and
                // no connection is attempted here.
                if (Data.State == Data.SEState.Started) //register but connection will be asked when changing to relative
                {
                    //we have to be connected with the peer to be sure to use the same skey
                    SynchronizePeer(pid);
                }
            }
        }

        public void UnRegisterPeerForSync(Guid pid)
        {
            if (pid != Guid.Empty)
                m_cm.UnRegisterPossibleSKey(pid);
        }

        public void AskForSynchronization(Guid pid)
        {
            Console.Out.WriteLine("Ask for synchro to {0} ... ", pid);
            // Sends with the last argument false, unlike the announcement paths that pass true;
            // the receiver answers AskForSync by calling SynchronizePeer for this peer.
            bool res = m_cm.SendMessage(Guid.Empty, pid, new SynchronizationMessage(Data.PeerId, SynchronizationStep.AskForSync), false);
            if(!res) Console.Out.WriteLine(" Ask for synchro to {0} > Not connected !", pid);
        }

        /// <summary>
        /// Get or initialize connection with a Peer and starts its synchronization in case of a connection available.
        /// </summary>
        /// <param name="pid">Peer to synchronize with</param>
        /// <returns>true if the connection phase can be achieved, false otherwise</returns>
        /// <remarks>For instance, a Peer would like to gather non-synchronized messages to other Peer</remarks>
        public bool SynchronizePeer(Guid pid)
        {
            // Peers unknown to PeerMonitor are refused at once, with no connection attempt.
            bool known = PeerMonitor.IsKnown(pid);
            if (!known) return false;
            PeerConnection pc;
            Console.Out.WriteLine("Start synchro for {0} ... ", pid);
            // May return a connection that is not yet valid; that case returns false below without
            // trying the relay.
            pc = m_cm.FindOrConnectToPeer(pid); //to be sure to connected to this peer for direct communication -- incoming connections should possible
            // A valid direct connection is used first; returning true means a sync round was
            // attempted, even if PrepareSyncMessage later finds nothing to send.
            if (pc != null && pc.IsValid)
            {
                PrepareSyncMessage(pc);
                return true;
            }
            else if (pc == null && m_run && RalsaTix.IsConnectedToRelay) //conn waiting, try with relay if any
            {
                // Only when no direct connection object exists at all; the relay is then used if
                // the service is running and connected to it.
                pc = m_cm.FindOrCreateRelayedConnection(pid, PeerMonitor.IsPeerRelayable(pid), true);
                if (pc != null)
                {
                    PrepareSyncMessage(pc);
                    return true;
                }
            }
            
            // Reached for an invalid direct connection, a stopped service, a missing relay link,
            // or a relay connection that could not be created.
            return false;
        }

        /// <summary>
        /// Solicit a file
        /// </summary>
        /// <param name="fpid">fpid -  A valid peer where file can be downloaded</param>
        public void DownloadFile(IFileTransferCallback cb, Guid fpid)
        {
            // The transfer metadata is gathered through the TransferInfoRequired handlers with
            // complete set to false before the transfer manager starts the download.
            if (cb == null) return;
            m_uft.DownloadFile(cb, GetTransferInfo(cb.GroupId, cb.ContentId, false), fpid);
        }

        /// <summary>
        /// Stop  sharing a file
        /// </summary>
        public bool StopDownload(Guid cid)
        {
            // Passes true to the transfer manager, while CancelDownload passes false for the same
            // content id.
            return m_uft.StopFileShare(cid, true);
        }

        /// <summary>
        /// Cancel  sharing a file
        /// </summary>
        public bool CancelDownload(Guid cid)
        {
            return m_uft.StopFileShare(cid, false);
        }

        /// <summary>
        /// true if download exists else false
        /// </summary>
        public bool IsDownloading(Guid cid)
        {
            return m_uft.IsDownloading(cid);
        }

        public TransfertState GetTransfertInfo()
        {
            return m_uft.GetTransfertInfo();
        }

        public void Dump()
        {
            m_uft.Dump();
            m_cm.Dump();
        }

        /// <summary>
        /// Gives the relay client this peer's id and, when PeerMonitor knows relays, the first one;
        /// the other relay servers in the list are not used here.
        /// </summary>
        public void Init()
        {
            RalsaTix.InitConnection(Data.PeerId);
            List<RelayServer> relays = PeerMonitor.RelayLocation;
            if (relays != null && relays.Count > 0)
            {
                RalsaTix.SetParam(relays[0]);
            }
        }

        /// <summary>
        /// Starting twice is a no-op because the flag is checked under the instance lock.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                // The relay client and the connection manager are started and this handler
                // registered before the replayer check below.
                if (m_run) return;
                RalsaTix.Start();
                if (m_cm != null)
                {
                    m_cm.RegisterMessageHandler(this);
                    m_cm.Start();
                }
                // Thrown when RegisterMethodReplayer was never called; at that point the relay and
                // connection manager have already been started, but m_run stays false and no
                // thread is created.
                if (m_imr == null) throw new InvalidOperationException("method_replayer_not_initialized");
                m_run = true;
                m_receiving_guard = new Thread(GuardReceivedSync);
                m_receiving_guard.Start();
                m_pending_guard = new Thread(GuardPendingReplay);
                m_pending_guard.Start();
                // m_run is set before the guard threads start, so their do-while loops do not exit
                // on their first pass.
                m_uft.Start();
                //fire unsynch peer
                List<Guid> ul = m_iss.GetUnsynchronizedPeers();
                // Each peer with unsynchronized messages is marked as having a message sent, which
                // makes PeerMonitor check that peer again and raise MessageAvailable when it is
                // reachable.
                foreach (Guid pid in ul) PeerMonitor.MessageSentTo(pid, Guid.Empty); // force sending message to know if it is connectable
            }
        }

        /// <summary>
        /// The relay and connection manager are stopped even when not running; the threads are
        /// handled only if m_run was set.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                RalsaTix.Stop();
                if (m_cm != null)
                {
                    m_cm.UnRegisterMessageHandler(this);
                    m_cm.Stop();
                }
                // If Start never got past its replayer check, the guard threads were never created
                // and their fields are not touched.
                if (!m_run) return;
                m_run = false;
                // A thread blocked in Monitor.Wait is woken with a pulse so it can see m_run false
                // and leave its loop; a busy thread leaves at its next loop check.
                if (m_receiving_guard.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                {
                    lock (m_received_sync)
                    {
                        Monitor.Pulse(m_received_sync);
                    }
                }
                if (m_pending_guard.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                {
                    lock (m_pending_queue)
                    {
                        Monitor.Pulse(m_pending_queue);
                    }
                }
                if (m_uft != null) m_uft.Stop();
                // Each join waits at most 500 ms; a thread still inside a replay or a send is only
                // traced, not aborted.
                if (!m_receiving_guard.Join(500)) Trace.WriteLine("!> RcvG Not fully stopped");
                if (!m_pending_guard.Join(500)) Trace.WriteLine("!> PdG Not fully stopped");
            }
        }

        /// <summary>
        /// The first call with a non-empty request and an unknown id floods the request to the
        /// group and records the id with a null source, meaning it is our own search; a later call
        /// for that id removes the record, and an empty request with an unknown id does nothing.
        /// </summary>
        public void SearchGroup(Guid sid, string req)
        {
            PeerConnection src;
            bool exists;
            lock (searches)
            {
                exists = searches.TryGetValue(sid, out src);
                
                // Ids already recorded are never searched again, so a second call with the same id
                // and a request cleans up instead of searching again.
                if (!String.IsNullOrEmpty(req) && !exists)
                {
                    m_cm.SendToGroup(Guid.Empty, Guid.Empty, new P2PMessage(sid, req, 0, P2PStep.SearchGroup), false);
                    searches.Add(sid, null);
                }
                else if(exists && src == null) //cleanup previous search
                {
                    // Only our own searches (null source) are removed; an entry that holds a
                    // source connection is left in place.
                    searches.Remove(sid);
                }
            }
        }

        /// <summary>
        /// Same start-or-cleanup logic as SearchGroup, shares the same dictionary, and sends a
        /// SearchPeer step.
        /// </summary>
        public void SearchPeer(Guid sid, string req)
        {
            PeerConnection src;
            bool exists;
            lock (searches)
            {
                exists = searches.TryGetValue(sid, out src);
                if (!String.IsNullOrEmpty(req) && !exists)
                {
                    m_cm.SendToGroup(Guid.Empty, Guid.Empty, new P2PMessage(sid, req, 0, P2PStep.SearchPeer), false);
                    searches.Add(sid, null);
                }
                else if (exists && src == null) //cleanup previous search
                {
                    searches.Remove(sid);
                }
            }
        }

        /// <summary>
        /// Decodes the receive buffer of the connection: the first byte selects the message kind
        /// and the rest, starting at offset 1 with BytesReceived - 1 bytes, is the body; it returns
        /// true in every case, and any exception, including unknown kinds, is only traced in debug
        /// mode.
        /// </summary>
        public bool TryHandleMessage(PeerConnection pc)
        {
            try
            {
                int bytesRead = pc.Peer.Connection.BytesReceived;
                // The cast does not validate the byte; values outside the handled kinds reach the
                // default case and throw there.
                SEP2PMsgTypes p2ptype = (SEP2PMsgTypes)(pc.Peer.Connection.recieveBuffer[0]);
                switch (p2ptype)
                {
                    case SEP2PMsgTypes.Synchronize: //synchronization msg
                        Console.Out.WriteLine(" > Handle Synchro Message");
                        SynchronizationMessage sm = new SynchronizationMessage();
                        sm.Decode(pc.Peer.Connection.recieveBuffer, 1, bytesRead - 1);
                        Console.Out.WriteLine("{0}) Type {1} - Count {2}", pc.IsValid, sm.Step, sm.MessageIDs == null ? 0 : sm.MessageIDs.Length);
                        switch (sm.Step)
                        {
                            case SynchronizationStep.NotifyGroup: //Only called when the Synchro is done
                                // Over a relayed connection this peer sends its own group list
                                // once, and the connection's GroupsNotified flag stops it from
                                // being sent again.
                                if (pc.IsRelayConnection && !pc.GroupsNotified)
                                {
                                    m_cm.SendMessage(pc, new SynchronizationMessage(Data.Groups, SynchronizationStep.NotifyGroup), null, false); //should be sent only in case of relayed connections
                                    pc.GroupsNotified = true;
                                }
                                // For NotifyGroup the message id array carries group ids, which
                                // are added to the connection's group context.
                                if (sm.MessageIDs != null && sm.MessageIDs.Length > 0)
                                {
                                    pc.AddGroupsContext(sm.MessageIDs);
                                }
                                // Groups this peer believes the remote peer is in, minus those it
                                // has just reported; any left over are sent back as AcceptJoin.
                                // Example: local view {G1, G2}, reported {G1}, so AcceptJoin
                                // carries {G2}.
                                List<Guid> groups = PeerMonitor.GetPeerGroups(pc.PeerId);
                                //remove provided gid and look for unknown groups from the other peer
                                foreach (Guid groupId in pc.GroupIds)
                                    groups.Remove(groupId);
                                if (groups.Count > 0) //send groups we know and we belong but which were not referenced in the groups list
                                {
                                    m_cm.SendMessage(pc, new SynchronizationMessage(groups, SynchronizationStep.AcceptJoin), null);
                                }
                                PrepareSyncMessage(pc);
                                break;
                            // Adds the announced groups, then falls through to the JoinGroup
                            // membership check.
                            case SynchronizationStep.NotifyAndJoinGroup: //Only called when the Synchro is done
                                if (sm.MessageIDs != null && sm.MessageIDs.Length > 0)
                                {
                                    pc.AddGroupsContext(sm.MessageIDs);
                                }
                                goto case SynchronizationStep.JoinGroup;
                            case SynchronizationStep.JoinGroup:
                                // Each announced group that this peer is not a member of is
                                // checked against the synchro service's stored characteristics for
                                // that group.
                                if (sm.MessageIDs != null)
                                {
                                    List<Guid> gids = new List<Guid>(); //store unknown groups and groups which can be learned
                                    foreach (Guid g in sm.MessageIDs)
                                    {
                                        if (!PeerMonitor.IsMemberOfGroup(g, Data.PeerId))
                                        {
                                            GroupCharacteristic? c = m_iss.GetGroupCharacteristics(g);
                                            // A group flagged Deleted is answered with
                                            // GroupDeleted, carrying the group id and a Guid that
                                            // packs the local end-of-membership date together with
                                            // the characteristic flags.
                                            if (c.HasValue && ((c & GroupCharacteristic.Deleted) == GroupCharacteristic.Deleted))
                                            {
                                                DateTime deleted = m_iss.GetEndMembershipDate(g, Data.PeerId);
                                                List<Guid> smsg = new List<Guid>(); //Send deleted information
                                                smsg.Add(g);
                                                smsg.Add(SynchronizationMessage.GetGuidFromDate(deleted, (int)c.Value));
                                                Console.Out.WriteLine("(!)> Send Deleted info: " + g + " / " + deleted);
                                                m_cm.SendMessage(pc, new SynchronizationMessage(smsg, SynchronizationStep.GroupDeleted), null);
                                            }
                                            else if (!c.HasValue || c.Value == GroupCharacteristic.None || c.Value == GroupCharacteristic.Private)
                                                gids.Add(g); //we do not know groups for sure only !
                                        }
                                    }
                                    // Groups with no known characteristics, None or Private go
                                    // back in one LeaveGroup message; groups with other
                                    // characteristics get no reply.
                                    if (gids.Count > 0) m_cm.SendMessage(pc, new SynchronizationMessage(gids, SynchronizationStep.LeaveGroup), null); //report peer that he doesn't belong to listed groups
                                }
                                PrepareSyncMessage(pc);
                                break;
                            // The ids are group ids; WarnGroupMember sends the remote peer the
                            // redo log entries that record its membership of them.
                            case SynchronizationStep.AcceptJoin:
                                if (sm.MessageIDs != null && sm.MessageIDs.Length > 0) WarnGroupMember(pc, sm.MessageIDs);
                                break;
                            // Exactly one Guid is expected: its first four bytes are read as an
                            // IPv4 address and the next two as a port in machine byte order, then
                            // recorded as a TCP sighting of the peer.
                            case SynchronizationStep.ConnectionInfo:
                                if (sm.MessageIDs != null && sm.MessageIDs.Length == 1)
                                {
                                    byte[] s = sm.MessageIDs[0].ToByteArray();
                                    byte[] ip = new byte[4];
                                    Buffer.BlockCopy(s, 0, ip, 0, 4);
                                    ushort port = BitConverter.ToUInt16(s, 4);
                                    PeerMonitor.PeerWasSeen(pc.PeerId, ip, port, NetworkType.Tcp);
                                }
                                break;
                            // The listed groups are dropped from the connection's context, and a
                            // forced synchronization is sent with an empty group id.
                            case SynchronizationStep.LeaveGroup:
                                pc.RemoveGroupsContext(sm.MessageIDs);
                                ForceSynchronization(Guid.Empty); //force next synchro ASAP
                                break;
                            case SynchronizationStep.GroupDeleted:
                                // The message carries the group id at index 0 and the packed date
                                // and flag at index 1, the layout built in the JoinGroup case
                                // above.
                                Console.Out.WriteLine("(!)> Group Deleted: " + sm.MessageIDs[0] + " - " + SynchronizationMessage.GetDateFromGuid(sm.MessageIDs[1]));
                                //in this case the message is about deleted message and sent by a peer who is not in the deleted group
                                if (m_groupsDeleted != null)
                                {
                                    GroupDeletedEventArgs ge = new GroupDeletedEventArgs(sm.MessageIDs[0], pc.PeerId, SynchronizationMessage.GetDateFromGuid(sm.MessageIDs[1]), SynchronizationMessage.GetFlagFromGuid(sm.MessageIDs[1]));
                                    m_groupsDeleted.Invoke(this, ge);
                                    // A rejected notice makes this peer send its own membership
                                    // entries for that group back to the reporting peer.
                                    if (!ge.Accept)
                                    {
                                        Trace.WriteLine("!> Deletion Notif not accepted for peer '" + pc.PeerId + "' for group: " + ge.GroupId);
                                        WarnGroupMember(pc, new Guid[] { ge.GroupId });
                                    }
                                }
                                break;
                            case SynchronizationStep.Notify:
                            case SynchronizationStep.Ack:
                            case SynchronizationStep.AskReplay:
                                // Notify, Ack and AskReplay are heavier work, so they are queued
                                // for GuardReceivedSync instead of being processed on this thread.
                                Enqueue(sm.MessageIDs, pc, sm.Step);
                                break;
                            case SynchronizationStep.AskForSync:
                                SynchronizePeer(pc.PeerId);
                                break;
                            // Clears the connection's record of messages sent to this peer, so the
                            // next round offers them all again.
                            case SynchronizationStep.ForceSynchro:
                                //we have to reset the messages sent to this peer
                                pc.ResetMessages();
                                if (sm.MessageIDs.Length <= 1) PrepareSyncMessage(pc);
                                else
                                {
                                    // Index 0 holds the group id inserted by
                                    // ForceSynchronizationFor; the ids from index 1 on have their
                                    // ack reset for this peer before the new round.
                                    for (int i = 1; i < sm.MessageIDs.Length; i++)
                                        m_iss.ResetMethodInvocationAckForPeerForObject(pc.PeerId, sm.MessageIDs[i]);
                                    PrepareSyncMessage(pc);
                                }
                                break;

                        }
                        break;
                    case SEP2PMsgTypes.Replay: //single replay
                        Console.Out.WriteLine(" > Handle Replay Message");
                        ReplayMessage re = new ReplayMessage();
                        re.Decode(pc.Peer.Connection.recieveBuffer, 1, bytesRead - 1);
                        // A single replay is queued with the delivering connection, so the Ack
                        // goes back over it once the replay succeeds.
                        EnqueueReplay(re.RedoLogEntry, pc);
                        break;
                    case SEP2PMsgTypes.Forward:
                        Console.Out.WriteLine(" > Handle Forward Message");
                        ForwardMessage fe = new ForwardMessage();
                        fe.Decode(pc.Peer.Connection.recieveBuffer, 1, bytesRead - 1);
                        IRedoLogEntry fre = fe.RedoLogEntry;
                        // Forwarded entries addressed to this peer are replayed here; any other
                        // forwarded entry is sent on with force set and the delivering peer as
                        // source.
                        if (fre.To == Data.PeerId) EnqueueReplay(fe.RedoLogEntry, pc);
                        else VolatileReplay(fre, pc.PeerId, true); //force sending
                        break;
                    case SEP2PMsgTypes.FileTransfert:
                        Console.Out.WriteLine(" > Handle File Transfer Message");
                        FileTransfertMessage fm = new FileTransfertMessage();
                        fm.Decode(pc.Peer.Connection.recieveBuffer, 1, bytesRead - 1);
                        switch (fm.Step)
                        {
                            case FileTransfertStep.AskForFile:
                                Debug.WriteLine(" !> Ask for File No more supported");
                                break;
                            case FileTransfertStep.SendPieces:
                                Console.Out.WriteLine(" > Resend Pieces");
                                break;
                            case FileTransfertStep.CannotSend:
                                Console.Out.WriteLine(" > Handle Cannot send from " + pc.PeerId);
                                // The transfer manager is told that the peer cannot serve this
                                // content.
                                m_uft.CannotSend(fm.ContentId);
                                break;
                        }
                        break;
                    case SEP2PMsgTypes.File: //simple file message handling
                        Console.Out.WriteLine(" > Handle File Message");
                        FileMessage fim = new FileMessage();
                        fim.Decode(pc.Peer.Connection.recieveBuffer, 1, bytesRead - 1);
                        Guid cid = fim.ContentId, gid = fim.GroupId;
                        switch (fim.Step)
                        {
                            // Steps are numeric: 0 brings version information (client side), 1
                            // asks for content, 2 asks for file info, 3 carries raw data (client
                            // side).
                            case 0: //(New information about a version) (client side)
                                //we have to find the corresponding version in the filetransfermanager dictionnary and update its variables
                                Console.Out.WriteLine(" > New version Info File Message step");
                                // Runs on the thread pool, so this handler returns without waiting
                                // for the transfer manager.
                                ThreadPool.QueueUserWorkItem((object b) => { m_uft.NewVersionInfoReceived(fim.ContentId, fim.GroupId, fim.BEncodedData); });
                                break;
                            case 1:
                                try
                                {

                                    TransferInfo info = new TransferInfo(gid, cid, true);
                                    // Without a TransferInfoRequired handler nothing is answered;
                                    // this break leaves the switch case from inside the try.
                                    if (m_transferInfoRequired == null) break;
                                    m_transferInfoRequired(this, info);
                                    // Content is served directly only when local properties have
                                    // both brid and rsize; without them the peer gets CannotSend
                                    // below.
                                    if (info.Properties != null && info.Properties.ContainsKey("brid") && info.Properties.ContainsKey("rsize"))
                                    {
                                        BEncodedDictionary inf = fim.BEncodedData;
                                        bool ok = true;
                                        Guid brid = new Guid(inf["brid"].ToString());
                                        if (brid == (Guid)info.Properties["brid"] && inf.ContainsKey("rsize") && inf.ContainsKey("rsign"))
                                        {
                                            // The stored value is unboxed as long before narrowing
                                            // to int, because unboxing a boxed long straight to
                                            // int would throw.
                                            int rsize = (int)(long)info.Properties["rsize"];
                                            // Raw content is sent only when local size is in the
                                            // range 1..MAX_PIECE_LENGTH and both the requested
                                            // size and the signature match the local ones;
                                            // otherwise the peer gets the current file info (step
                                            // 0).
                                            if (rsize > 0 && rsize <= UniCastTransferManager.MAX_PIECE_LENGTH && ((BEncodedNumber)inf["rsize"]).Number == rsize && info.Properties["rsign"].ToString() == inf["rsign"].ToString())
                                            {
                                                if (m_transferContentRequired != null)
                                                {
                                                    TransferContent content = new TransferContent(gid, cid);
                                                    m_transferContentRequired(this, content);
                                                    if (content.Content != null)
                                                    {
                                                        // A size mismatch with the declared rsize is only
                                                        // traced; the content is sent anyway as step 3.
                                                        if (content.Content.Length != rsize) Trace.WriteLine("!> Send incoherent size for " + cid + ": " + content.Content.Length + "/" + rsize);
                                                        m_cm.SendMessage(pc, new FileMessage(cid, gid, 3, content.Content), null);
                                                    }
                                                }
                                                // Once the request matched, ok is cleared even when
                                                // no content handler or content exists, so no info
                                                // message is sent.
                                                ok = false;
                                            }
                                        }
                                        if (ok) m_cm.SendMessage(pc, new FileMessage(cid, gid, 0, info.Properties), null);
                                    }
                                    else
                                    {
                                        // The CannotSend reply carries a method id proposed by the
                                        // transfer manager, or null when it proposes Guid.Empty.
                                        Guid method = m_uft.ProposeContentToPeer(pc.PeerId);
                                        m_cm.SendMessage(pc, new FileTransfertMessage(cid, gid, method == Guid.Empty ? null : (object)method, FileTransfertStep.CannotSend), null);
                                    }
                                }
                                catch (Exception e) { Trace.WriteLine("!> asft: " + e); }
                                break;
                            // Replies only when the handlers supply brid and rsize, with the full
                            // properties as a step 0 message.
                            case 2: //Ask File Info (serve side)
                                Console.Out.WriteLine(" > Ask File Info Message step");
                                TransferInfo askInfo = new TransferInfo(gid, cid, true);
                                if (m_transferInfoRequired == null) break;
                                m_transferInfoRequired(this, askInfo);
                                if (askInfo.Properties != null && askInfo.Properties.ContainsKey("brid") && askInfo.Properties.ContainsKey("rsize"))
                                {
                                    m_cm.SendMessage(pc, new FileMessage(cid, gid, 0, askInfo.Properties), null);
                                }
                                break;
                            // Hands the raw bytes for the content id to the transfer manager.
                            case 3://Send Data (client side) for adaptative Exchange Layer
                                Console.Out.WriteLine("(!)> Simple File Message received step");
                                m_uft.SimpleFileTransfertReceived(fim.ContentId, fim.RawData);
                                break;
                            default:
                                Debug.WriteLine("!> Unknown File Message step");
                                break;
                        }
                        break;
                    case SEP2PMsgTypes.P2P:
                        Console.Out.WriteLine(" > Handle P2P Message");
                        P2PMessage pm = new P2PMessage();
                        pm.Decode(pc.Peer.Connection.recieveBuffer, 1, bytesRead - 1);
                        switch (pm.Step)
                        {
                            case P2PStep.Online:
                                Console.Out.WriteLine(" > Online received from {0}", pc.PeerId);
                                // A relayed Online from a peer with no TCP link leads to a relayed
                                // connection opened from the thread pool, so this handler returns
                                // first.
                                if (pc.IsRelayConnection && !PeerMonitor.IsConnected(pc.PeerId, NetworkType.Tcp)) ThreadPool.QueueUserWorkItem(OnPeerOnline, pc.PeerId);//leave some to to let the remote peer to be registered
                                break;
                            case P2PStep.SearchGroup:
                                string gres = m_iss.SearchGroup(pm.Data);
                                // Results are sent back only when the service returns text that is
                                // not empty, does not contain "error" and is not "le".
                                if (!String.IsNullOrEmpty(gres) && !gres.Contains("error") && gres != "le")
                                {
                                    Console.Out.WriteLine(" > Send Search group response to {0}", pc.PeerId);
                                    m_cm.SendMessage(pc, new P2PMessage(pm.Id, gres, P2PStep.SearchGroupResult), null);
                                }
                                // The request travels further through the group with TTL one
                                // lower, and the sender's id is passed as the from-peer argument;
                                // a request received with TTL 0 stops here.
                                if (pm.TTL > 0)
                                {
                                    pm.TTL = pm.TTL - 1; //or could do it before sending and monitoring the TTL AND LOGs
                                    m_cm.SendToGroup(Guid.Empty, pc.PeerId, pm, false);
                                }
                                break;
                            case P2PStep.SearchPeer:
                                string pres = m_iss.SearchPeer(pm.Data);
                                if (!String.IsNullOrEmpty(pres) && !pres.Contains("error") && pres != "le")
                                {
                                    Console.Out.WriteLine(" > Send Search peer response to {0}", pc.PeerId);
                                    m_cm.SendMessage(pc, new P2PMessage(pm.Id, pres, P2PStep.SearchPeerResult), null);
                                }
                                break;
                            case P2PStep.SearchGroupResult:
                                PeerConnection searcher;
                                // A search that holds a source connection gets the result relayed
                                // back to that peer; our own searches (null source) are decoded
                                // locally.
                                if (searches.TryGetValue(pm.Id, out searcher) && searcher != null)
                                {
                                    Console.Out.WriteLine(" > Forward Search group response to {0}", pc.PeerId);
                                    m_cm.SendMessage(searcher, pm, null);
                                }
                                else if (!String.IsNullOrEmpty(pm.Data))
                                {
                                    // The result data is a bencoded list of dictionaries encoded
                                    // as UTF-8 text.
                                    IBEncodedValue gb = BEncode.Decode(Encoding.UTF8.GetBytes(pm.Data));
                                    if (gb is BEncodedList)
                                    {
                                        BEncodedList bl = gb as BEncodedList;
                                        List<Dictionary<string, string>> l = new List<Dictionary<string, string>>();
                                        foreach (IBEncodedValue rs in bl)
                                        {
                                            // Entries missing id, name, description or type, or
                                            // whose id is not a valid Guid, are skipped; the cast
                                            // throws if an element is not a dictionary, and the
                                            // outer catch then drops the whole result.
                                            BEncodedDictionary rsd = (BEncodedDictionary)rs;
                                            if (!rsd.ContainsKey("id") || !rsd.ContainsKey("name") || !rsd.ContainsKey("description")
                                                || !rsd.ContainsKey("type")) continue;
                                            try
                                            {
                                                new Guid(rsd["id"].ToString());
                                            }
                                            catch { continue; }
                                            Dictionary<string, string> d = new Dictionary<string, string>()
                                            {
                                                { "id", rsd["id"].ToString() },
                                                { "name", rsd["name"].ToString() },
                                                { "description", rsd["description"].ToString() },
                                                { "type", rsd["type"].ToString() }
                                            };
                                            l.Add(d);
                                        }
                                        // GroupsFound is raised even when every entry was filtered
                                        // out, with the responding peer's id and a possibly empty
                                        // list.
                                        if (m_groupsFound != null)
                                        {
                                            m_groupsFound(null, new SearchResultEventArgs(pc.PeerId, l));
                                        }
                                    }
                                }
                                break;
                            // Decoded like group results but requires a pk key instead of type,
                            // and PeersFound is raised only when at least one entry survives.
                            case P2PStep.SearchPeerResult:
                                if (!String.IsNullOrEmpty(pm.Data))
                                {
                                    IBEncodedValue gb = BEncode.Decode(Encoding.UTF8.GetBytes(pm.Data));
                                    if (gb is BEncodedList)
                                    {
                                        BEncodedList bl = gb as BEncodedList;
                                        List<Dictionary<string, string>> l = new List<Dictionary<string, string>>();
                                        foreach (IBEncodedValue rs in bl)
                                        {
                                            BEncodedDictionary rsd = (BEncodedDictionary)rs;
                                            if (!rsd.ContainsKey("id") || !rsd.ContainsKey("name") || !rsd.ContainsKey("description")
                                                || !rsd.ContainsKey("pk")) continue;
                                            try { new Guid(rsd["id"].ToString()); }
                                            catch { continue; }
                                            Dictionary<string, string> d = new Dictionary<string, string>();
                                            d.Add("id", rsd["id"].ToString());
                                            d.Add("name", rsd["name"].ToString());
                                            d.Add("description", rsd["description"].ToString());
                                            d.Add("pk", rsd["pk"].ToString());
                                            l.Add(d);
                                        }
                                        if (l != null && l.Count > 0 && m_peersFound != null)
                                        {
                                            m_peersFound(null, new SearchResultEventArgs(pc.PeerId, l));
                                        }
                                    }
                                }
                                break;
                            // Announces go to the transfer manager on the thread pool.
                            case P2PStep.Announce:
                                ThreadPool.QueueUserWorkItem((object b) => { m_uft.AnnounceReceived(pc, pm); });
                                break;
                            case P2PStep.Scrape:
                                Console.Out.WriteLine(" > Scrape {0} with {1}", pm.Id, pm.Data);
                                break;
                            default:
                                Console.Out.WriteLine(" > Autre: {0}", pm.Step);
                                break;
                        }
                        break;
                    default:
                        // Unknown message kinds end here; the exception is caught below and traced
                        // only in debug mode.
                        throw new InvalidOperationException();
                }

            }
            catch (Exception e)
            {
                Trace.WriteLineIf(Data.DebugMode, String.Format("Handle error: {0}", e));
            }
            // The return value never depends on the message, so callers cannot use it to tell
            // handled messages from failed ones.
            return true;
        }

        /// <summary>
        /// Thread-pool callback; the state is the peer id boxed as a Guid.
        /// </summary>
        private void OnPeerOnline(object id)
        {
            if (id == null || !(id is Guid)) return;
            m_cm.InitRelayedConnection((Guid)id);
        }

        private void WarnGroupMember(PeerConnection pc, Guid[] gids)
        {
            // The synchro service returns the redo log entries for the remote peer's membership of
            // the listed groups, and each one is sent as its own ReplayMessage.
            List<IRedoLogEntry> l = m_iss.CheckGroupOfPeer(pc.PeerId, gids);
            if (l != null)
                foreach (IRedoLogEntry ile in l)
                {
                    Console.Out.WriteLine("\t > Warn {0} that he belongs to a new group", pc.PeerId);
                    m_cm.SendMessage(pc, new ReplayMessage(ile), null);
                }
        }

        /// <summary>
        /// Starts one round of the protocol: it asks the synchro service for messages this peer
        /// should offer, drops those already awaiting an Ack on this connection, and sends the rest
        /// as a Notify step.
        /// </summary>
        private void PrepareSyncMessage(PeerConnection pc)
        {
            if (!m_run) return;
            // A connection that is not valid yet gets no offer; a later event has to call this
            // again.
            if (!pc.IsValid) //means it can be ready to be valid
            {
                Console.Out.WriteLine("(!)> Cannot Sync, connection not ready for " + pc.PeerId);
                return;
            }
            // PeerMonitor can refuse a peer that asks to synchronize too often; the round is then
            // skipped.
            if (!PeerMonitor.CanSynchronize(pc.PeerId))
            {
                Console.Out.WriteLine("(!)> Cannot Sync: DoS from " + pc.PeerId);
                return;
            }
            List<Guid> mids = new List<Guid>();
            // Done before the query so the sent-message flag is not reset while another batch is
            // still due.
            PeerMonitor.CheckAndResetMessage(pc.PeerId); //to check that we have to continue to send message to this peer - if so, avoid to reset setting sent message to False
            // mids is filled by the service for the connection's known groups, with MAX_REPLAY as
            // the limit passed in.
            m_iss.AskForSynchronizationAll(mids, pc.PeerId, pc.GroupIds, MAX_REPLAY); //get message to synchronize (groups we know)
            // More ids than MAX_REPLAY means work remains, so the peer is marked again and a later
            // round is triggered.
            if (mids.Count > MAX_REPLAY) //work to do
            {
                PeerMonitor.MessageSentTo(pc.PeerId, Guid.Empty); //to be reseted next time to be sure there's no current replay
            }
            SynchronizationMessage sm;
            // Ids still awaiting an Ack on this connection (set by ProcessReplay) are removed in
            // place, so they are not offered twice.
            for (int i = 0; i < mids.Count; )
            {
                if (pc.ContainsSyncMessage(mids[i]))
                    mids.RemoveAt(i);
                else i++;
            }
            Console.Out.WriteLine(" {0} synchronizations for {1}@{2}", mids.Count, pc.PeerId, pc.Peer.Location);
            // With nothing left to offer, the connection's sent-message record is cleared and no
            // Notify is sent.
            if (mids.Count == 0)
            {
                pc.ResetMessages();
                return;
            }
            else sm = new SynchronizationMessage(mids, SynchronizationStep.Notify);
            m_cm.SendMessage(pc, sm, null);
        }

        /// <summary>
        /// Null ids or a null connection are dropped silently; the pulse wakes GuardReceivedSync if
        /// it is waiting on an empty queue.
        /// </summary>
        private void Enqueue(Guid[] msgs, PeerConnection pc, SynchronizationStep step)
        {
            if (msgs == null || pc == null) return;
            lock (m_received_sync)
            {
                m_received_sync.Enqueue(new SyncItem(msgs, pc, step));
                Monitor.Pulse(m_received_sync);
            }
        }

        public void EnqueueReplay(IRedoLogEntry re)
        {
            // The entry's sender is looked up as a connection; if there is none, the replay is
            // still queued but no Ack is sent back.
            PeerConnection pc = m_cm.GetConnection(re.From);
            EnqueueReplay(re, pc);
        }

        /// <summary>
        /// Deduplicates by message id: a message waiting for a retry or already pending only gains
        /// the extra connection, so each message is queued at most once.
        /// </summary>
        private void EnqueueReplay(IRedoLogEntry re, PeerConnection pc)
        {
            if (re == null) return;
            lock (m_pending_queue)
            {
                // m_second_chance is read here under the m_pending_queue lock, which every code
                // path that changes it also holds.
                if (m_second_chance.ContainsKey(re.MessageId)) m_second_chance[re.MessageId].AddPeerConnection(pc);
                else if (!m_pending_invocation.ContainsKey(re.MessageId))
                {
                    Console.Out.WriteLine(" [INFO] > enqueue replay of {0} on {1} ({2})", re.MethodIndex, re.TypeId, re.MessageId);
                    ReplayItem ri = new ReplayItem(re, pc);
                    m_pending_invocation.Add(re.MessageId, ri);
                    m_pending_queue.Enqueue(ri);
                    Monitor.Pulse(m_pending_queue);
                }
                else m_pending_invocation[re.MessageId].AddPeerConnection(pc);
            }

        }

        /// <summary>
        /// Consumer thread for m_received_sync: it sleeps while the queue is empty, handles one
        /// item at a time outside the lock, and reuses two scratch lists that are cleared after
        /// each item.
        /// </summary>
        private void GuardReceivedSync()
        {
            SyncItem ri;
            List<Guid> ackList = new List<Guid>(), askReplay = new List<Guid>();
            do
            {
                lock (m_received_sync)
                {
                    // The queue is checked once before waiting; it is dequeued after the wait
                    // without being checked again.
                    if (m_received_sync.Count == 0)
                    {
                        Console.Out.WriteLine(" GRS > No more Sync received > Sleep");
                        Monitor.Wait(m_received_sync);
                        Console.Out.WriteLine(" GRS > Wake up");
                        // Stop pulses the queue to end the wait; with m_run false the loop exits
                        // without dequeuing.
                        if (!m_run) break; //we could also test the waked up is real
                    }
                    // Dequeued inside the lock, then processed outside it so the network thread
                    // can keep queuing.
                    ri = m_received_sync.Dequeue();
                }
                try
                {
                    switch (ri.Step)
                    {
                        case SynchronizationStep.AskForSync:
                            SynchronizePeer(ri.Connection.PeerId);
                            break;
                        // Each acked id is recorded for the peer with the current time, then
                        // removed from the connection's ids awaiting an Ack.
                        case SynchronizationStep.Ack:
                            foreach (Guid mid in ri.MessageIds)
                                m_iss.AcknowledgeMethodInvocation(mid, ri.Connection.PeerId, TimeManager.Now);
                            // The connection object is the lock for its set of ids awaiting an
                            // Ack, as in ProcessReplay and MethodAckReceived.
                            lock (ri.Connection)
                            {
                                ri.Connection.RemoveSyncMessages(ri.MessageIds);
                            }
                            break;
                        // Offered ids are sorted into acks and replay requests; the two lists are
                        // filled by ProcessSynchro and emptied in the finally block.
                        case SynchronizationStep.Notify:
                            ProcessSynchro(ri, ackList, askReplay);
                            break;
                        case SynchronizationStep.AskReplay:
                            ProcessReplay(ri);
                            break;
                        default:
                            Console.Out.WriteLine("Not supported Step '{0}'", ri.Step);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLineIf(Data.DebugMode, String.Format("error_grs {0}", e));
                }
                finally
                {
                    // Cleared even after an exception, so ids from one item never leak into the
                    // next.
                    ackList.Clear(); askReplay.Clear();
                }
            } while (m_run);
        }

        /// <summary>
        /// Empty ids are ignored; otherwise the id is removed from the peer's ids awaiting an Ack,
        /// if a connection exists, so it can be offered again later.
        /// </summary>
        public void MethodAckReceived(Guid mid, Guid pid)
        {
            if (mid == Guid.Empty || pid == Guid.Empty) return;
            PeerConnection pc = m_cm.GetConnection(pid);
            if (pc != null)
            {
                lock (pc)
                {
                    pc.RemoveSyncMessages(new Guid[] { mid });
                }
            }
        }

        /// <summary>
        /// Consumer thread for replays: it replays queued entries one by one, moves failed ones to
        /// m_second_chance, and retries that list after a 5 s quiet period once nothing is pending;
        /// after each successful replay it acks to every connection that offered the message.
        /// </summary>
        private void GuardPendingReplay()
        {
            ReplayItem ri;
            IRedoLogEntry re;
            // Counts one-second waits while ids are pending but the queue is empty; reset to zero
            // whenever the pending set is empty.
            int sleep_count = 0;
            do
            {
                lock (m_pending_queue)
                {
                    // Waiting happens only when nothing is pending; otherwise the code goes
                    // straight to the queue.
                    if (m_pending_invocation.Count == 0)
                    {
                        sleep_count = 0;
                        if (m_second_chance.Count > 0) //work to do - limit wait peers to default social use
                        {
                            // Wait returns false only on timeout, so the retry list is replayed
                            // only after 5 s with no new replay arriving.
                            if (!Monitor.Wait(m_pending_queue, 5000)) //when default social use : timeout replay so as the ack expire if we have sent heartbeat few seconds before
                            {
                                lock (m_second_chance)
                                {
                                    if (m_second_chance.Count > 0)
                                    {
                                        Console.Out.WriteLine(" GPR > Replay second chance list");
                                        ReplayItem[] l = new ReplayItem[m_second_chance.Count];
                                        m_second_chance.Values.CopyTo(l, 0);
                                        // Retries are ordered by the priority comparer: most
                                        // LastInvalidReplay first, then the oldest invocation.
                                        Array.Sort(l, ReplayItem.GetPriorityComparer());
                                        bool exists = AppConfigManager.InMemorySettingsExists("Show.WaitingReplay");
                                        foreach (ReplayItem ire in l)
                                        {
                                            // An entry already pending again, or one for a group
                                            // this peer no longer knows, is dropped from the retry
                                            // list without a replay.
                                            if (m_pending_invocation.ContainsKey(ire.RedoLogEntry.MessageId) || (ire.RedoLogEntry.Group != Guid.Empty && !PeerMonitor.KnowGroup(ire.RedoLogEntry.Group)))
                                            {
                                                m_second_chance.Remove(ire.RedoLogEntry.MessageId);
                                                continue;
                                            }
                                            else if (!ire.CanBeReplayed)
                                            {
                                                if (exists) Console.Out.WriteLine("§ " + ire.RedoLogEntry.From + "->" + (ire.RedoLogEntry.To == Guid.Empty ? "g(" + ire.RedoLogEntry.Group : "p(" + ire.RedoLogEntry.To) + "): (" + ire.RedoLogEntry.TypeId + ")." + ire.RedoLogEntry.MethodIndex);
                                                continue;
                                            }
                                            // Entries that CanBeReplayed accepts move back to the
                                            // pending structures and leave the retry list; entries
                                            // it rejects stay for the next timeout.
                                            m_pending_invocation.Add(ire.RedoLogEntry.MessageId, ire);
                                            m_pending_queue.Enqueue(ire);
                                            Monitor.Pulse(m_pending_queue);
                                            m_second_chance.Remove(ire.RedoLogEntry.MessageId);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Console.Out.WriteLine(" GPR > No more pending replay > Sleep");
                            Monitor.Wait(m_pending_queue);
                            Console.Out.WriteLine(" GPR > Wake up");
                        }
                        if (!m_run) break;
                    }
                    // After waking, the queue may still be empty (timeout with no retries, or a
                    // pulse with no new item), so it is checked before dequeuing.
                    if (m_pending_queue.Count > 0)
                    {

                        ri = m_pending_queue.Dequeue();
                        re = ri.RedoLogEntry;
                    }
                    else
                    {
                        // Ids can stay pending with an empty queue; after more than five
                        // one-second sleeps (the sixth in a row), the pending set is cleared so
                        // the thread can wait again.
                        if (m_pending_invocation.Count > 0)
                        { //avoid to stuck in a pb
                            sleep_count++;
                            Thread.Sleep(1000);
                            // The sleep happens while the m_pending_queue lock is held, so
                            // EnqueueReplay and ProcessSynchro wait during that second.
                            if (sleep_count > 5) m_pending_invocation.Clear();
                            continue;
                        }
                        continue;
                    }
                }
                try
                {
                    // && binds tighter than ||: the entry is skipped if it names a group this peer
                    // is not in, or names a recipient other than this peer; the finally block
                    // still clears its pending id, and no Ack is sent.
                    if (re.Group != Guid.Empty && !PeerMonitor.IsMemberOfGroup(re.Group, Data.PeerId) || re.To != Guid.Empty && re.To != Data.PeerId)
                    {
                        Console.Out.WriteLine(" GPR > Replay {0} is not for me ....", re.MessageId);
                        continue;
                    }
                    // The entry is replayed only if it was neither already marked as replayed nor
                    // already received; an entry that is marked but not received is neither
                    // replayed nor changed, and is acked according to its current CanAck.
                    bool ri_is_sent = re.IsReplay && m_mpi.IsMessageMarked(re.MessageId);
                    bool ri_recd = m_mpi.IsAlreadyReceived(re.MessageId);
                    if (!ri_is_sent && !ri_recd)
                    {
                        try
                        {
                            Guid pid = re.From;
                            // The first connection that offered the message is given as source;
                            // without one, the entry's own From is used.
                            if(ri.Connections.Count > 0) pid = ri.Connections[0].PeerId;
                            // A false result stores the item for a retry; continue still runs the
                            // finally block, which removes the id from the pending set.
                            if (!m_imr.ReplayMethodInvoke(re, pid))
                            {
                                lock (m_pending_queue)
                                {
                                    lock (m_second_chance)
                                    {
                                        if (!m_second_chance.ContainsKey(re.MessageId))
                                            m_second_chance.Add(re.MessageId, ri);
                                        else Trace.WriteLine("!> RI already in second chance list");
                                    }
                                }
                                continue;
                            }
                            // The message is marked only after a successful replay, which is what
                            // IsMessageMarked checks for later copies.
                            m_mpi.MarkMessage(re.MessageId);
                            // A fixed 40 ms pause after each successful replay.
                            Thread.Sleep(40); //dummy wait to let task manager do the job and let sender apply
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(String.Format("Error in replaying: {0}", e));
                            continue;
                        }
                    }
                    else if (ri_recd)
                    {
                        // For a message already received, the replayer decides whether an Ack may
                        // still be sent.
                        re.CanAck = m_imr.CanAck(re);
                        Console.WriteLine("Message already received: {0} (can ack={1})", re.MessageId, re.CanAck);
                    }
                }
                finally
                {
                    // The pending id is removed on every path through the try, so a later copy of
                    // the same message can be queued again.
                    lock (m_pending_queue)
                    {
                        m_pending_invocation.Remove(re.MessageId);
                    }
                }
                #region message ack
                // Reached only after a successful replay or the already-received and marked cases;
                // each offering connection gets one Ack.
                if (re.CanAck)
                {
                    foreach (PeerConnection pc in ri.Connections)
                    {

                        //ack after apply, we have also to nofity the selected peer that he can remove this message
                        if (re.To != Data.PeerId)
                        {
                            // Entries addressed to this peer are not recorded as acknowledged
                            // locally; all others are recorded per offering peer with their
                            // invocation date.
                            m_iss.AcknowledgeMethodInvocation(re.MessageId, pc.PeerId, re.InvocationDate);
                        }
                        // The Ack makes the sender acknowledge the message and remove it from its
                        // connection's ids awaiting an Ack (see GuardReceivedSync).
                        m_cm.SendMessage(pc, new SynchronizationMessage(re.MessageId, SynchronizationStep.Ack), null);
                    }
                }
                #endregion

            } while (m_run);
        }

        /// <summary>
        /// Sorts each offered id into one of three outcomes: already pending (add this connection
        /// and wake the replay thread), already received (ack), or unknown (ask for replay); the
        /// two lists are then sent as two messages at most.
        /// </summary>
        private void ProcessSynchro(SyncItem msg, List<Guid> ackList, List<Guid> askReplay)
        {
            foreach (Guid mid in msg.MessageIds)
            {
                lock (m_pending_queue)
                {
                    // A message already pending is not asked for again; it only gains this
                    // connection, so the offering peer also receives the Ack.
                    if (m_pending_invocation.ContainsKey(mid))
                    {
                        m_pending_invocation[mid].AddPeerConnection(msg.Connection);
                        Monitor.Pulse(m_pending_queue); //prioritize
                        continue;
                    }
                }
                // Checked outside the m_pending_queue lock, against the synchro service's record
                // of received messages.
                if (m_iss.AlreadyReceived(mid, false)) ackList.Add(mid);
                else askReplay.Add(mid);
            }
            // Example: offered {a, b, c}, with a pending, b received and c unknown, gives Ack {b}
            // and AskReplay {c}; a gets its Ack later from the replay thread.
            if (ackList.Count > 0)
            {
                Console.Out.WriteLine(" GRS > Ack {0} messages to {1}", ackList.Count, msg.Connection.PeerId);
                m_cm.SendMessage(msg.Connection, new SynchronizationMessage(ackList, SynchronizationStep.Ack), null);
            }
            if (askReplay.Count > 0)
            {
                Console.Out.WriteLine(" GRS > Ask replay of {0} messages to {1}", askReplay.Count, msg.Connection.PeerId);
                m_cm.SendMessage(msg.Connection, new SynchronizationMessage(askReplay, SynchronizationStep.AskReplay), null);
            }
        }

        /// <summary>
        /// Answers AskReplay: it loads the requested entries, records all requested ids as awaiting
        /// an Ack on the connection, and sends each entry as its own ReplayMessage.
        /// </summary>
        private void ProcessReplay(SyncItem msg)
        {
            // The ids are passed straight through; only entries the service finds come back, so
            // res can be shorter than the request.
            List<IRedoLogEntry> res = m_iss.GetMethodsSend((IList<Guid>)msg.MessageIds); //In this message, we just send message and not what is to be sent
            //store pending replay 
            lock (msg.Connection)
            {
                // Every requested id is recorded, including ids with no stored entry, so
                // PrepareSyncMessage will not offer them again until they are acked or the
                // connection's messages are reset.
                msg.Connection.SetSyncMessages(msg.MessageIds);
            }
            Console.Out.WriteLine(" > Replay {0} methods to {1}", res.Count, msg.Connection.PeerId);
            foreach (IRedoLogEntry b in res)
            {
                m_cm.SendMessage(msg.Connection, new ReplayMessage(b), null);
            }
        }

        /// <summary>
        /// Sends an entry without storing it for synchronization: to its group if it has one,
        /// otherwise to its recipient unless that is fpid; an entry with neither a group nor a
        /// recipient is not sent.
        /// </summary>
        public void VolatileReplay(IRedoLogEntry rle, Guid fpid, bool force)
        {
            // A group id takes priority over a recipient; fpid is passed as the from-peer argument
            // of the group send.
            if (rle.Group != Guid.Empty) //send msg to group
            {
                Console.Out.WriteLine(" > Send volatile message '" + rle.MessageId + "' to group " + rle.Group);
                m_cm.SendToGroup(rle.Group, fpid, new ReplayMessage(rle), force);
            }
            else if (rle.To != Guid.Empty && rle.To != fpid) //particular destination
            {
                // When the direct send fails, a neighbour connection chosen by the connection
                // manager for the recipient and fpid is used to wrap the entry in a
                // ForwardMessage.
                if (!m_cm.SendMessage(Guid.Empty, rle.To, new ReplayMessage(rle), force))
                {
                    //forward mode
                    PeerConnection pc = m_cm.GetNeighbours(rle.To, fpid);
                    // With no neighbour, the message is dropped and only a line is printed.
                    if (pc != null)
                    {
                        Console.Out.WriteLine(" > Try to forward message to peer " + rle.To + ", fpid=" + fpid + "  via " + pc.PeerId + ",oid=" + rle.ObjectId + ", midx=" + rle.MethodIndex);
                        m_cm.SendMessage(pc, new ForwardMessage(rle), null);
                    }
                    else Console.Out.WriteLine(" > No peer found to forward message to peer " + rle.To);
                }
            }
        }

        /// <summary>
        /// Sends a single Ack for the message id to the given peer, passing the group id to the
        /// send.
        /// </summary>
        public void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid)
        {
            m_cm.SendMessage(gid, pid, new SynchronizationMessage(mid, SynchronizationStep.Ack), false);
        }

        /// <summary>
        /// The TransferInfoRequired handlers fill the properties; with no handler, the properties
        /// the new TransferInfo holds are returned unchanged.
        /// </summary>
        public Dictionary<string, object> GetTransferInfo(Guid gid, Guid cid, bool complete)
        {
            TransferInfo info = new TransferInfo(gid, cid, complete);
            if (m_transferInfoRequired != null)
                m_transferInfoRequired(this, info);
            // Returned to UniCastTransferManager and DownloadFile as the transfer metadata.
            return info.Properties;
        }

        /// <summary>
        /// Sends ForceSynchro carrying only the group id, so receivers reset their sent-message
        /// record and start a new round; then PeerMonitor forces its own synchronization.
        /// </summary>
        public void ForceSynchronization(Guid gid)
        {
            m_cm.SendMessage(gid, Guid.Empty, new SynchronizationMessage(gid, SynchronizationStep.ForceSynchro), true);
            PeerMonitor.ForceSynchronization();
        }

        /// <summary>
        /// The group id is inserted at index 0 for the message and removed afterwards, so the
        /// caller's list is back as it was once the call returns normally; receivers reset acks for
        /// the ids from index 1 on.
        /// </summary>
        public void ForceSynchronizationFor(Guid gid, List<Guid> sids)
        {
            // Receivers read index 0 as the group and the remaining ids as objects, so the order
            // must match the ForceSynchro handler in TryHandleMessage.
            sids.Insert(0, gid);
            m_cm.SendMessage(gid, Guid.Empty, new SynchronizationMessage(sids, SynchronizationStep.ForceSynchro), true);
            sids.RemoveAt(0);
            PeerMonitor.ForceSynchronization();
        }

        /// <summary>
        /// Only prints a line; the threads and managers are shut down by Stop, not here.
        /// </summary>
        public void Dispose()
        {
            Console.Out.WriteLine("Synchro Manager is Disposing");
        }

    }
}
