/*
 * Handles peer-to-peer synchronization, replay and forward messages, dispatching on the first byte
 * of each payload. TryHandle decodes on the caller's thread; Notify, Ack and AskReplay steps go
 * into a queue drained by one worker thread, and redo-log entries to replay go into a second queue
 * drained by another. The constructor starts both workers, which sleep on their queue's monitor
 * until pulsed, and Dispose clears the run flag and pulses any worker that is waiting. A replay
 * the method replayer refuses is parked in a second-chance map and retried, in priority order,
 * after five seconds without new work. A ring of recently replayed ids and the redo-log service's
 * received check keep an entry from running twice, and executed entries are acknowledged to every
 * peer that delivered them.
 */
using System;
using System.Collections.Generic;
using Com.DrareNor.Network.Message;
using Com.EltaNex.Common.VirtualSpaceService.Message;
using Com.EltaNex.Common.P2P;
using Com.DrareNor.Network;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using System.Threading;
using SEInterfaces;
using Com.EltaNex.Common.FAMService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.GroupService;
using System.Diagnostics;
using Com.EltaNex.Common.FileTransfer;

namespace Com.EltaNex.Common.VirtualSpaceService.Handler
{
    public partial class SynchroMsgHandler : IDisposable, INetMessageHandler
    {
        public event EventHandler<TransferInfo> TransferInfoRequired;
        public event EventHandler<TransferContent> TransferContentRequired;
        public event EventHandler GroupsFound;
        /// <summary>
        /// Raised on a GroupDeleted step; a subscriber that leaves Accept false makes the handler
        /// resend that group's entries to the notifying peer.
        /// </summary>
        public event EventHandler<GroupDeletedEventArgs> GroupsDeletedNotified;

        /// <summary>
        /// One queued synchronization request: the message ids, the connection they arrived on and
        /// the step to perform. Nulls are rejected here, so the worker can iterate MessageIds
        /// without checks.
        /// </summary>
        class SyncItem
        {
            public readonly Guid[] MessageIds;
            public readonly ConnectionContext Connection;
            public readonly SynchroStep Step;

            public SyncItem(Guid[] mids, ConnectionContext ctxt, SynchroStep step)
            {
                if (mids == null || ctxt == null)
                    throw new ArgumentNullException();

                MessageIds = mids;
                Connection = ctxt;
                Step = step;
            }
        }
        /// <summary>
        /// A redo-log entry waiting for replay, plus every connection that delivered it, so the
        /// eventual ack reaches each sender. Equality and hashing use only the entry's MessageId.
        /// </summary>
        class ReplayItem
        {
            private readonly IRedoLogEntry m_re;
            public readonly List<ConnectionContext> Connections;
            /// <summary>
            /// Orders second-chance retries: a larger LastInvalidReplay comes first, and ties go to
            /// the earlier InvocationDate. Example: x at 3 and y at 1 gives 1 - 3 = -2, so x sorts
            /// ahead of y. Null items sort before all others.
            /// </summary>
            class ReplayItemPriorityComparer : IComparer<ReplayItem>
            {
                public int Compare(ReplayItem x, ReplayItem y)
                {
                    if (x == null && y == null)
                        return 0;
                    else if (x == null)
                        return -1;
                    else if (y == null)
                        return 1;
                    else if (x.m_re.LastInvalidReplay != y.m_re.LastInvalidReplay)
                        return y.m_re.LastInvalidReplay - x.m_re.LastInvalidReplay;
                    else
                        return DateTime.Compare(x.m_re.InvocationDate, y.m_re.InvocationDate);

                }
            }
            
            /// <summary>
            /// The list starts with the first sender; later senders of the same message are added
            /// through AddPeerConnection.
            /// </summary>
            public ReplayItem(IRedoLogEntry re, ConnectionContext ctxt)
            {
                if (re == null || ctxt == null)
                    throw new ArgumentNullException();

                m_re = re;
                Connections = new List<ConnectionContext>();
                Connections.Add(ctxt);
            }

            public static IComparer<ReplayItem> GetPriorityComparer() { return new ReplayItemPriorityComparer(); }

            public override bool Equals(object o)
            {
                if (o == null || !(o is ReplayItem))
                    return false;

                return ((ReplayItem)o).m_re.MessageId == m_re.MessageId;
            }

            public override int GetHashCode()
            {
                return m_re.MessageId.GetHashCode();
            }

            /// <summary>
            /// Null is ignored and a connection already in the list is not added again; the lock on
            /// the item guards the list against the two worker threads and the network thread.
            /// </summary>
            public void AddPeerConnection(ConnectionContext ctxt)
            {
                if (ctxt == null) return;
                
                lock (this)
                {
                    if (!Connections.Contains(ctxt))
                        Connections.Add(ctxt);
                }
            }

            /// <summary>
            /// With no delegate, or when the delegate throws, the item counts as replayable, so a
            /// failing check never keeps an entry parked in the second-chance map.
            /// </summary>
            public Boolean CanBeReplayed
            {
                get
                {
                    if (m_re.CanReplayDelegate != null)
                    {
                        try { return m_re.CanReplayDelegate(); }
                        catch (Exception e) { Console.Out.WriteLine("!> cbr: " + e); return true; }
                    }

                    return true;
                }
            }

            public IRedoLogEntry RedoLogEntry { get { return m_re; } }
        }

        /// <summary>
        /// Limit handed to AskForSynchronizationAll; when more ids than this come back, the peer is
        /// flagged again through PeerMonitor.MessageSentTo.
        /// </summary>
        private const int MAX_REPLAY = 100;
        private readonly ISynchroService m_iss;
        private readonly IRedoLogService m_rls;
        /// <summary>
        /// Also the monitor object the receiving worker waits on and EnqueueToDo pulses.
        /// </summary>
        private readonly Queue<SyncItem> m_received_sync = new Queue<SyncItem>();
        private Thread m_receiving_guard;
        /// <summary>
        /// Index by message id of the items in m_pending_queue, changed only under the lock on
        /// m_pending_queue, which keeps at most one queued item per message id.
        /// </summary>
        private readonly Dictionary<Guid, ReplayItem> m_pending_invocation = new Dictionary<Guid, ReplayItem>();
        private readonly Queue<ReplayItem> m_pending_queue = new Queue<ReplayItem>();
        private Thread m_pending_guard;
        /// <summary>
        /// Items whose replay returned false; filled and emptied under the lock on m_pending_queue,
        /// and retried by GuardPendingReplay after a five-second idle wait.
        /// </summary>
        private readonly Dictionary<Guid, ReplayItem> m_second_chance = new Dictionary<Guid, ReplayItem>();
        /// <summary>
        /// Set and cleared under lock(this); both workers leave their loop once it is false.
        /// </summary>
        private bool m_run = false;
        private readonly IMethodReplayer m_imr;
        private const int MRU_REPLAY_SIZE = 20;
        /// <summary>
        /// Ring buffer of the last 20 replayed message ids; topIndex starts at -1 so the first
        /// write lands in slot 0.
        /// </summary>
        private readonly Guid[] m_justReplayed = new Guid[MRU_REPLAY_SIZE];
        private int topIndex = -1;
        /// <summary>
        /// Guards m_justReplayed and topIndex: lookups take a reader lock and writes a writer lock.
        /// </summary>
        private readonly System.Threading.ReaderWriterLock m_rwl = new System.Threading.ReaderWriterLock();
        
        /// <summary>
        /// Both service fields come from the same singleton; m_iss is null when it does not
        /// implement ISynchroService. Start throws InvalidOperationException when mr is null, so
        /// construction fails without a replayer.
        /// </summary>
        public SynchroMsgHandler(IMethodReplayer mr)
        {
                m_iss = RedoLogServiceSingleton.Get() as ISynchroService;
                m_rls = RedoLogServiceSingleton.Get();
            
            m_imr = mr;

            Start();
        }

        /// <summary>
        /// Wraps the whole array as a segment and uses the segment overload.
        /// </summary>
        public bool TryHandle(ConnectionContext ctxt, AMessageHeader head, byte[] msg)
        {
            return TryHandle(ctxt, head, new ArraySegment<byte>(msg));
        }

        /// <summary>
        /// The first byte of the segment selects the message kind. Returns false only for an
        /// unknown kind; an exception while decoding or handling is traced in debug mode and the
        /// message still counts as handled.
        /// </summary>
        public bool TryHandle(ConnectionContext ctxt, AMessageHeader head, ArraySegment<byte> msg)
        {
            Boolean h = true;

            try
            {
                int offset = 0;

                switch (msg.Array[msg.Offset])
                {
                    case SynchronizationMessage.TYPE_ID:
                        Console.Out.WriteLine(" > Handle Synchro Message");
                        SynchronizationMessage sm = new SynchronizationMessage();
                        // Decodes from position 1 of the segment, skipping the type byte.
                        sm.Decode(msg, 1, msg.Count - 1);

                        Console.Out.WriteLine("{0}) Type {1} - Count {2}", ctxt.IsValid, sm.Step, sm.MessageIDs == null ? 0 : sm.MessageIDs.Length);
                        switch (sm.Step)
                        {
                            case SynchroStep.NotifyGroup:
                                if (sm.MessageIDs != null && sm.MessageIDs.Length > 0)
                                {
                                    // Records the announced group ids on the connection; later
                                    // sync requests use ctxt.GroupIds.
                                    ctxt.AddGroupsContext(sm.MessageIDs);
                                }

                                // check if i am an valid member of all groups 
                                List<Guid> notJoined = PeerMonitor.GetPeerGroups(ctxt.PeerId); 
                                // Removes the connection's groups from the groups PeerMonitor
                                // reports for this peer; anything left over is only logged.
                                foreach (Guid gid in ctxt.GroupIds)
                                    notJoined.Remove(gid);

                                if (notJoined.Count > 0)
                                {
                                    Console.Out.WriteLine("Need to join some groups ...");
                                }

                                Console.Out.WriteLine("(!)> Prepare Sync ...");

                                break; // switch

                            // Records the announced groups, then falls through to JoinGroup with
                            // the same ids.
                            case SynchroStep.NotifyAndJoinGroup:
                                {
                                    if (sm.MessageIDs != null && sm.MessageIDs.Length > 0)
                                    {
                                        ctxt.AddGroupsContext(sm.MessageIDs);
                                    }
                                }

                                goto case SynchroStep.JoinGroup;

                            case SynchroStep.JoinGroup:
                                {
                                    if (sm.MessageIDs != null)
                                    {
                                        List<Guid> wantToJoin = new List<Guid>();

                                        // For each group this node is not a member of: when its
                                        // characteristics include NotifyDeleted, the peer is told
                                        // the group was deleted; with no characteristics, exactly
                                        // AllowedPullMessage or None, the group is asked to be
                                        // joined; any other combination is skipped.
                                        foreach (Guid gid in sm.MessageIDs)
                                        {
                                            if (!PeerMonitor.IsMemberOfGroup(gid, Data.PeerId))
                                            {
                                                GroupCharacteristic? charac = m_iss.GetGroupCharacteristics(gid);
                                                if (charac.HasValue && (charac & GroupCharacteristic.NotifyDeleted) == GroupCharacteristic.NotifyDeleted)
                                                {
                                                    // is deleted ... get date
                                                    DateTime date = m_iss.GetEndMembershipDate(gid, Data.PeerId);
                                                    List<Guid> deletionMsg = new List<Guid>();
                                                    deletionMsg.Add(gid);
                                                    // Layout of a GroupDeleted payload: [group id, end
                                                    // date encoded as a Guid], read back by the
                                                    // GroupDeleted case.
                                                    deletionMsg.Add(SynchronizationMessage.GetGuidFromDate(date));
                                                    Console.Out.WriteLine("(!)> Send Deleted info: " + gid + " / " + date);
                                                    NetworksManager.Instance.SendToPeer(ctxt.PeerId, new SynchronizationMessage(deletionMsg, SynchroStep.GroupDeleted));
                                                }
                                                else if (!charac.HasValue || charac.Value == GroupCharacteristic.AllowedPullMessage || charac.Value == GroupCharacteristic.None)
                                                    wantToJoin.Add(gid);
                                            }
                                        }

                                        if (wantToJoin.Count > 0)
                                            NetworksManager.Instance.SendToPeer(ctxt.PeerId, new SynchronizationMessage(wantToJoin, SynchroStep.AcceptJoin));
                                    }

                                    // Runs even when no ids arrived, so a JoinGroup step always
                                    // triggers a sync attempt toward the peer.
                                    PrepareSyncMessage(ctxt);
                                    break; // switch
                                }

                            case SynchroStep.AcceptJoin:
                                // The peer accepted joins, so it is sent the redo entries for
                                // those groups through WarnGroupMember.
                                if (sm.MessageIDs != null && sm.MessageIDs.Length > 0)
                                    WarnGroupMember(ctxt, sm.MessageIDs);

                                break; // switch

                            case SynchroStep.ConnectionInfo:
                                // A single Guid carries the address: bytes 0-3 of ToByteArray are
                                // the IPv4 address and bytes 4-5 the port, read in machine byte
                                // order by BitConverter.
                                if(sm.MessageIDs != null && sm.MessageIDs.Length == 1)
                                {
                                    byte[] tmp = sm.MessageIDs[0].ToByteArray();
                                    byte[] ipv4 = new byte[4];
                                    Buffer.BlockCopy(tmp, 0, ipv4, 0, 4);
                                    
                                    UInt16 port = BitConverter.ToUInt16(tmp, 4);
                                    
                                    PeerMonitor.PeerWasSeen(ctxt.PeerId, ipv4, port, NetworkType.Lan);
                                }
                                
                                break;

                            case SynchroStep.LeaveGroup:
                                ctxt.RemoveGroupsContext(sm.MessageIDs);
                                // After dropping the groups, every peer is asked to resynchronize
                                // by a ForceSynchro sent with Guid.Empty as the group.
                                ForceSynchronization(Guid.Empty);
                                break; // switch 

                            case SynchroStep.GroupDeleted:
                                // Expects two ids: [0] the group, [1] a Guid from which both the
                                // date and the flag are decoded.
                                Console.Out.WriteLine("(!)> Group Deleted: " + sm.MessageIDs[0] + " - " + SynchronizationMessage.GetDateFromGuid(sm.MessageIDs[1]) + " - " + SynchronizationMessage.GetFlagFromGuid(sm.MessageIDs[1]));
                                if (GroupsDeletedNotified != null)
                                {
                                    GroupDeletedEventArgs evt = new GroupDeletedEventArgs(sm.MessageIDs[0], ctxt.PeerId,
                                        SynchronizationMessage.GetDateFromGuid(sm.MessageIDs[1]),
                                        SynchronizationMessage.GetFlagFromGuid(sm.MessageIDs[1]));

                                    GroupsDeletedNotified(this, evt);
                                    if (!evt.Accept)
                                    {
                                        System.Diagnostics.Trace.WriteLine("!> Deletion Notif not accepted for peer '" + ctxt.PeerId + "' for group: " + evt.GroupId);
                                        // The rejected deletion leads to the same resend as an
                                        // AcceptJoin, so the peer gets the group's entries again.
                                        WarnGroupMember(ctxt, new Guid[] { evt.GroupId });
                                    }
                                }
                                break;

                            case SynchroStep.Notify:
                            case SynchroStep.Ack:
                            case SynchroStep.AskReplay:
                                // These steps go to the receiving worker instead of being handled
                                // on this thread; EnqueueToDo drops a message whose ids are null.
                                EnqueueToDo(sm.MessageIDs, ctxt, sm.Step);
                                break;

                            case SynchroStep.ForceSynchro:
                                // Clears what the connection holds, then recomputes and sends a
                                // fresh Notify.
                                ctxt.ResetMessages();
                                PrepareSyncMessage(ctxt);
                                break; // switch
                        } // switch


                        break; // case 

                    case ReplayMessage.TYPE_ID:
                        {
                            Console.Out.WriteLine(" > Handle Replay Message");
                            ReplayMessage rm = new ReplayMessage();
                            // Unlike the synchronization message, this decode takes the absolute
                            // index into msg.Array (offset stays zero), again skipping the type
                            // byte.
                            rm.Decode(msg.Array, msg.Offset + offset + 1, msg.Count - 1);

                            EnqueueReplay(rm.RedoLogEntry, ctxt);
                        }
                        break; // switch 

                    case ForwardMessage.TYPE_ID:
                        {
                            Console.Out.WriteLine(" > Handle Forward Message");
                            ForwardMessage fm = new ForwardMessage();
                            fm.Decode(msg.Array, msg.Offset + offset + 1, msg.Count - 1);
                            IRedoLogEntry re = fm.RedoLogEntry;

                            // An entry addressed to this peer is queued for local replay; any
                            // other entry is relayed through VolatileReplay with the sender's id.
                            if (re.To == Data.PeerId)
                                EnqueueReplay(fm.RedoLogEntry, ctxt);
                            else
                                VolatileReplay(re, ctxt.PeerId, true);
                        }
                        break; // switch 

                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(Data.DebugMode, string.Format("Handle error: {0}", e));
            }

            return h;
        }


        /// <summary>
        /// Does nothing when already running. Starts both workers, then calls
        /// PeerMonitor.MessageSentTo with Guid.Empty for each peer the synchro service reports as
        /// unsynchronized.
        /// </summary>
        private void Start()
        {
            lock (this)
            {
                if (m_run)
                    return;
                
                if (m_imr == null)
                    throw new InvalidOperationException("method_replayer_not_initialized");
                
                m_run = true;

                m_receiving_guard = new Thread(GuardReceivedSync);
                m_receiving_guard.Start();

                m_pending_guard = new Thread(GuardPendingReplay);
                m_pending_guard.Start();

                List<Guid> peers = m_iss.GetUnsynchronizedPeers();
                foreach (Guid peerId in peers)
                    PeerMonitor.MessageSentTo(peerId, Guid.Empty);
            }
        }

        /// <summary>
        /// Does nothing when already stopped. A worker waiting on its monitor is pulsed so it
        /// wakes, sees m_run false and leaves; a busy worker leaves when its loop condition is next
        /// checked.
        /// </summary>
        private void Stop()
        {
            lock (this)
            {
                if (!m_run)
                    return;

                m_run = false;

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
            }
        }

        // add to received_queue
        private void EnqueueToDo(Guid[] msgs, ConnectionContext ctxt, SynchroStep step)
        {
            if (msgs == null || ctxt == null)
                return;

            lock (m_received_sync)
            {
                m_received_sync.Enqueue(new SyncItem(msgs, ctxt, step));

                // Wakes the receiving worker if it is waiting on an empty queue.
                Monitor.Pulse(m_received_sync);
            }
        }

        /// <summary>
        /// Deduplicates by MessageId under the pending lock: an id in the second-chance map only
        /// gains the connection and waits for the retry, a pending id gains the connection, and
        /// only an unseen id becomes a new queued item and wakes the worker.
        /// </summary>
        private void EnqueueReplay(IRedoLogEntry re, ConnectionContext ctxt)
        {
            if (re == null || ctxt == null)
                return;

            lock (m_pending_queue)
            {
                if (m_second_chance.ContainsKey(re.MessageId))
                    m_second_chance[re.MessageId].AddPeerConnection(ctxt);
                else if (!m_pending_invocation.ContainsKey(re.MessageId))
                {
                    Console.Out.WriteLine(" [INFO] > enqueue replay of {0} on {1} ({2})", 
                        re.MethodIndex, re.TypeId, re.MessageId);

                    ReplayItem p = new ReplayItem(re, ctxt);
                    m_pending_invocation.Add(re.MessageId, p);
                    m_pending_queue.Enqueue(p);

                    Monitor.Pulse(m_pending_queue);
                }
                else
                    m_pending_invocation[re.MessageId].AddPeerConnection(ctxt);
            }
        }


        // =====[.Public.]=======================================================

        public void ForceSynchronization(Guid gid)
        {
            // Broadcasts a ForceSynchro for the group, then has PeerMonitor force synchronization
            // locally.
            NetworksManager.Instance.SendToGroup(gid, Data.PeerId, new SynchronizationMessage(gid, SynchroStep.ForceSynchro));

            PeerMonitor.ForceSynchronization();
        }

        public void SynchronizePeer(Guid pid)
        {
            bool knownPeer = PeerMonitor.IsKnown(pid);

            if (!knownPeer)
                return;

            Console.Out.WriteLine("Start synchro for {0} ... ", pid);
        }

        // =====[.Guard Sync and Pending.].=========================
        private void GuardReceivedSync()
        {
            // Scratch lists reused for every item and cleared in the finally block, so each
            // ProcessSynchro call starts with them empty.
            List<Guid> ackList = new List<Guid>();
            List<Guid> askReplay = new List<Guid>();

            do
            {
                SyncItem msg;
                lock (m_received_sync)
                {
                    // Waits only when the queue is empty; after a wake the run flag is checked
                    // before dequeuing so Stop can end the loop.
                    if (m_received_sync.Count == 0)
                    {
                        Console.Out.WriteLine(" GRS > No more Sync received > Sleep");
                        Monitor.Wait(m_received_sync);
                        Console.Out.WriteLine(" GRS > Wake up");

                        if (!m_run)
                            break;
                    }

                    msg = m_received_sync.Dequeue();
                }


                // process  
                try
                {
                    switch (msg.Step)
                    {
                        case SynchroStep.AskForSync:
                            SynchronizePeer(msg.Connection.PeerId);
                            break;

                        case SynchroStep.Ack:
                            // Each id is recorded as acknowledged by the sending peer at the
                            // current time, then removed from the connection's sync set under a
                            // lock on the connection.
                            foreach (Guid mid in msg.MessageIds)
                                m_iss.AcknowledgeMethodInvocation(mid, msg.Connection.PeerId, TimeManager.Now);

                            lock (msg.Connection)
                                msg.Connection.RemoveSyncMessages(msg.MessageIds);

                            break;

                        case SynchroStep.Notify:
                            ProcessSynchro(msg, ackList, askReplay);
                            break;

                        case SynchroStep.AskReplay:
                            ProcessReplay(msg);
                            break;

                        default:
                            Console.Out.WriteLine("Not supported Step '{0}'", msg.Step);
                            break;
                    } // switch
                }
                catch (Exception e) { Trace.WriteLineIf(Data.DebugMode, string.Format("error_grs {0}", e)); }
                finally
                {
                    ackList.Clear();
                    askReplay.Clear();
                } // process
            } while (m_run);
        } // GuardReceivedSync

        /// <summary>
        /// Drains the pending queue. With nothing pending but parked items, it waits up to 5000 ms;
        /// a timeout with no pulse retries the second-chance map in priority order. With neither,
        /// it waits until pulsed.
        /// </summary>
        private void GuardPendingReplay()
        {
            do
            {
                ReplayItem p;
                IRedoLogEntry re;

                lock (m_pending_queue)
                {
                    if (m_pending_invocation.Count == 0)
                    {
                        if (m_second_chance.Count > 0)
                        {
                            if (!Monitor.Wait(m_pending_queue, 5000))
                            {
                                lock (m_second_chance)
                                {
                                    if (m_second_chance.Count > 0)
                                    {
                                        Console.Out.WriteLine(" GPR > Replay second chance list");
                                        ReplayItem[] reItems = new ReplayItem[m_second_chance.Count];
                                        m_second_chance.Values.CopyTo(reItems, 0);

                                        // Sorts by the priority comparer so higher
                                        // LastInvalidReplay, then older invocations, are requeued
                                        // first.
                                        Array.Sort(reItems, ReplayItem.GetPriorityComparer());
                                        foreach (ReplayItem rt in reItems)
                                        {
                                            // An id already pending again is dropped from the
                                            // second-chance map, since the queued item will replay
                                            // it.
                                            if (m_pending_invocation.ContainsKey(rt.RedoLogEntry.MessageId))
                                            {
                                                m_second_chance.Remove(rt.RedoLogEntry.MessageId);
                                            }
                                            else
                                            {
                                                // An item whose delegate says it cannot run yet
                                                // stays parked for the next timeout.
                                                if (!rt.CanBeReplayed)
                                                {
                                                    Console.Out.Write("¤");
                                                    continue;
                                                }

                                                m_pending_invocation.Add(rt.RedoLogEntry.MessageId, rt);
                                                m_pending_queue.Enqueue(rt);

                                                Monitor.Pulse(m_pending_queue);

                                                m_second_chance.Remove(rt.RedoLogEntry.MessageId);
                                            }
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

                        if (!m_run)
                            break;
                    }

                    // A wake or timeout can leave the queue empty (for example when nothing was
                    // requeued), so the loop goes round again.
                    if (m_pending_queue.Count <= 0)
                        continue;

                    p = m_pending_queue.Dequeue();
                    re = p.RedoLogEntry;
                    // The id leaves the index before replay, so an arrival of the same id during
                    // replay makes a fresh item instead of joining this one.
                    m_pending_invocation.Remove(re.MessageId);
                } // lock


                // An entry for a group this node is not in, or addressed to another peer, is
                // dropped without replay or ack.
                if ((re.Group != Guid.Empty && !PeerMonitor.IsMemberOfGroup(re.Group, Data.PeerId))
                    || (re.To != Guid.Empty && re.To != Data.PeerId))
                {
                    Console.Out.WriteLine(" GPR > Replay {0} is not for me ....", re.MessageId);
                    continue;
                }

                // Two duplicate checks: the ring of the last 20 replays in this process, and the
                // redo-log service's record of received messages.
                bool alreadyReplayed = IsMessageJustReplayed(re.MessageId);
                bool alreadyExecuted = m_rls.AlreadyReceived(re.MessageId, false);

                if (!alreadyReplayed && !alreadyExecuted)
                {
                    // execute re
                    try
                    {
                        // Replays with the first sender as source. A false result parks the item
                        // in the second-chance map with no ack; an exception is traced and the
                        // item is dropped, neither parked nor acked.
                        if (!m_imr.ReplayMethodInvoke(re, p.Connections[0].PeerId))
                        {
                            lock (m_pending_queue)
                                m_second_chance.Add(re.MessageId, p);
 
                            continue;
                        }
                        // Recorded in the ring only after success, so a failed replay can run
                        // again.
                        MarkMessageAsReplayed(re.MessageId);
                        // Short pause after each successful replay before the next entry is taken.
                        Thread.Sleep(50);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format("Error in replaying: {0}", e));
                        continue;
                    }
                }
                else if (alreadyExecuted)
                {
                    // For an entry already executed the ack flag is recomputed by the replayer; an
                    // entry found only in the ring keeps the flag it was decoded with.
                    re.CanAck = m_imr.CanAck(re);
                    Console.Out.WriteLine("Message already received: {0} (can ack={1})", re.MessageId, re.CanAck);
                }

                // reack the message
                if (re.CanAck)
                {
                    // The ack goes to every connection that delivered the entry; it is recorded in
                    // the synchro service only when the entry was not addressed to this peer.
                    foreach (ConnectionContext ctxt in p.Connections)
                    {
                        if (re.To != Data.PeerId)
                            m_iss.AcknowledgeMethodInvocation(re.MessageId, ctxt.PeerId, re.InvocationDate);
                        
                        NetworksManager.Instance.SendToPeer(ctxt.PeerId,
                            new SynchronizationMessage(re.MessageId, SynchroStep.Ack));
                    }
                }
            } while (m_run);

        } // GuardPendingReplay

        /// <summary>
        /// Splits notified ids into three cases. Example: ids {A, B, C} with A pending, B already
        /// received and C unknown: A gains the connection, the peer gets Ack [B] and AskReplay [C].
        /// At most two replies are sent per call.
        /// </summary>
        private void ProcessSynchro(SyncItem msg, List<Guid> ackList, List<Guid> askReplay)
        {
            foreach (Guid mid in msg.MessageIds)
            {
                lock (m_pending_queue)
                {
                    if (m_pending_invocation.ContainsKey(mid))
                    {
                        m_pending_invocation[mid].AddPeerConnection(msg.Connection);
                        // Wakes the replay worker after attaching the extra sender to the pending
                        // item.
                        Monitor.Pulse(m_pending_queue);
                        continue;
                    }
                }

                if (m_iss.AlreadyReceived(mid, false))
                    ackList.Add(mid);
                else
                    askReplay.Add(mid);
            }

            if (ackList.Count > 0)
            {
                Console.Out.WriteLine(" GRS > Ack {0} messages to {1}", ackList.Count, msg.Connection.PeerId);
                NetworksManager.Instance.SendToPeer(msg.Connection.PeerId,
                    new SynchronizationMessage(ackList, SynchroStep.Ack));
            }

            if (askReplay.Count > 0)
            {
                Console.Out.WriteLine(" GRS > Ask replay of {0} messages to {1}", askReplay.Count, msg.Connection.PeerId);
                NetworksManager.Instance.SendToPeer(msg.Connection.PeerId,
                    new SynchronizationMessage(askReplay, SynchroStep.AskReplay));
            }
        }

        /// <summary>
        /// Fetches the requested entries, hands their ids to the connection through SetSyncMessages
        /// (an Ack later removes them through RemoveSyncMessages) and sends one ReplayMessage per
        /// entry found.
        /// </summary>
        private void ProcessReplay(SyncItem msg)
        {
            List<IRedoLogEntry> l = m_iss.GetMethodsSend(msg.MessageIds);
            lock (msg.Connection)
                msg.Connection.SetSyncMessages(msg.MessageIds);

            Console.Out.WriteLine(" > Replay {0} methods to {1}", l.Count, msg.Connection.PeerId);

            foreach (IRedoLogEntry re in l)
            {
                NetworksManager.Instance.SendToPeer(msg.Connection.PeerId, new ReplayMessage(re));
            }
        }

        public void VolatileReplay(IRedoLogEntry rle, Guid fpid, bool force)
        {
            // group or to ... 
            if (rle.Group != Guid.Empty)
            {
                // A group entry is sent to the whole group, with fpid as the peer id argument of
                // SendToGroup.
                Console.Out.WriteLine(" > Send volatile message '" + rle.MessageId + "' to group " + rle.Group);
                NetworksManager.Instance.SendToGroup(rle.Group, fpid, new ReplayMessage(rle));
            }
            else if (rle.To != Guid.Empty && rle.To != fpid)
            {
            }
        }
        
        /// <summary>
        /// With a group id the ack is broadcast to the group; with Guid.Empty it goes only to the
        /// given peer.
        /// </summary>
        public void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid)
        {
            if (gid != Guid.Empty)
                NetworksManager.Instance.SendToGroup(gid, Data.PeerId, new SynchronizationMessage(mid, SynchroStep.Ack));
            else
                NetworksManager.Instance.SendToPeer(pid, new SynchronizationMessage(mid, SynchroStep.Ack));
        }

        /// <summary>
        /// Builds and sends a Notify listing messages the peer should have. It gives up when
        /// stopped, when the connection is not valid, or when PeerMonitor refuses synchronization
        /// for that peer.
        /// </summary>
        private void PrepareSyncMessage(ConnectionContext ctxt)
        {
            if (!m_run) 
                return;

            if (!ctxt.IsValid)
            {
                Console.Out.WriteLine("(!)> Cannot Sync, connection not ready for " + ctxt.PeerId);
                return;
            }

            if (!PeerMonitor.CanSynchronize(ctxt.PeerId))
            {
                Console.Out.WriteLine("(!)> Cannot Sync: DoS from " + ctxt.PeerId);
                return;
            }

            List<Guid> syncMsg = new List<Guid>();

            PeerMonitor.CheckAndResetMessage(ctxt.PeerId);
            // Collects candidate ids for the connection's groups, with MAX_REPLAY passed as the
            // limit.
            m_iss.AskForSynchronizationAll(syncMsg, ctxt.PeerId, ctxt.GroupIds, MAX_REPLAY);
            
            if (syncMsg.Count > MAX_REPLAY)
            {
                PeerMonitor.MessageSentTo(ctxt.PeerId, Guid.Empty);
            }

            // Removes ids the connection already holds, advancing i only when an id is kept.
            // Example: [A, B, C] with B held: A kept (i=1), B removed leaving [A, C] with i still
            // 1, C kept (i=2), loop ends.
            for (int i = 0; i < syncMsg.Count; )
            {
                if (!ctxt.ContainsSyncMessage(syncMsg[i]))
                    i++;
                else
                    syncMsg.RemoveAt(i);
            }

            Console.Out.WriteLine(" {0} synchronizations for {1}@{2}", syncMsg.Count, ctxt.PeerId, "location");
            // Nothing is sent when every candidate was filtered out.
            if (syncMsg.Count == 0) return;

            NetworksManager.Instance.SendToPeer(ctxt.PeerId,
                new SynchronizationMessage(syncMsg, SynchroStep.Notify));
        }

        private void WarnGroupMember(ConnectionContext ctxt, Guid[] gids)
        {
            // A null result sends nothing; otherwise each returned entry is sent as its own
            // ReplayMessage.
            List<IRedoLogEntry> resgroups = m_iss.CheckGroupOfPeer(ctxt.PeerId, gids);
            if (resgroups != null)
            {
                foreach (IRedoLogEntry rg in resgroups)
                {
                    Console.Out.WriteLine("\t > Warn {0} that he belongs to a new group", ctxt.PeerId);
                    NetworksManager.Instance.SendToPeer(ctxt.PeerId, new ReplayMessage(rg));
                }
            }
        }

        /// <summary>
        /// Linear scan of all 20 slots under the reader lock; an id older than the last 20 replays
        /// is no longer found.
        /// </summary>
        private Boolean IsMessageJustReplayed(Guid mid)
        {
            using (ReaderLock rl = new ReaderLock(m_rwl))
            {
                for (int i = 0; i < MRU_REPLAY_SIZE; i++)
                {
                    if (m_justReplayed[i] == mid)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Advances the index modulo 20 and overwrites the oldest slot, e.g. topIndex 19 becomes 0;
        /// the first call moves -1 to 0.
        /// </summary>
        private void MarkMessageAsReplayed(Guid mid)
        {
            using (WriterLock wl = new WriterLock(m_rwl))
            {
                topIndex = (topIndex + 1) % MRU_REPLAY_SIZE;
                m_justReplayed[topIndex] = mid;                
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Only signals the workers to stop; it does not wait for them to finish.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        #endregion
    }
}
