/*
 * Holds per-peer routing state for one connection: the peer id, a list of group ids kept free of
 * duplicates, a set of pending sync message ids, a validity flag and a list of network handlers,
 * plus a plain header class carrying message id, sender and destination. Group membership changes
 * under a monitor lock on the instance. The pending sync ids sit behind a separate reader-writer
 * lock, which WriterLock and ReaderLock wrappers take and release through using blocks. The two
 * locks are independent, so group updates and sync updates never block each other.
 */
using System;
using Com.EltaNex.Common.ToolBox;
using System.Collections.Generic;

namespace Com.DrareNor.Network.Message
{
    /// <summary>
    /// This class is used by routers to maintain the context (i.e. group membership, conflict header etc.) 
    /// of the underlying peer connection.
    /// </summary>
    public class ConnectionContext
    {
        private List<Guid> m_groups;
        private readonly Guid m_peer_id;
        private readonly List<Guid> m_pending_sync; // Hack: store sync ids for engine diff
        private readonly System.Threading.ReaderWriterLock m_rwl; // guard access to m_pending_sync
        private bool _isValid = false;
        private readonly List<INetworkHandler> m_nh; // send back network handler network handlers (for now used to filter )

        public ConnectionContext(Guid pid)
        {
            m_groups = new List<Guid>();
            m_pending_sync = new List<Guid>();
            m_rwl = new System.Threading.ReaderWriterLock();
            m_peer_id = pid;
            m_nh = new List<INetworkHandler>();
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                _isValid = value;
            }
        }

        public Guid PeerId
        {
            get { return m_peer_id; }
        }

        /// <summary>
        /// Returns the same list instance that the add and remove methods change, not a copy, so
        /// callers see later updates.
        /// </summary>
        public List<Guid> GroupIds
        {
            get { return m_groups; }
        }

        /// <summary>
        /// Adds each id not already present, so passing the same ids twice leaves one copy, and a
        /// null array is ignored. The null branch builds the list from the array as given, without
        /// removing duplicates.
        /// </summary>
        public void AddGroupsContext(Guid[] list)
        {
            if (list == null)
                return;

            lock (this)
            {
                if (m_groups == null)
                    m_groups = new List<Guid>(list);
                else
                {
                    foreach (Guid g in list)
                    {
                        if (!m_groups.Contains(g)) m_groups.Add(g);
                    }
                }
            }
        }

        /// <summary>
        /// Removes each listed id. Ids that are not present are skipped by List.Remove, and a null
        /// array does nothing.
        /// </summary>
        public void RemoveGroupsContext(Guid[] list)
        {
            if (list == null)
                return;

            lock (this)
            {
                if (m_groups != null)
                {
                    foreach (Guid g in list)
                        m_groups.Remove(g);
                }
            }
        }

        /// <summary>
        /// Merges ids into the pending set under the writer lock and skips ones already held, so
        /// each id appears at most once; for example, adding {a,b} then {b,c} leaves {a,b,c}.
        /// </summary>
        public void SetSyncMessages(Guid[] list)
        {
            if (list == null)
                return;

            using (WriterLock wl = new WriterLock(m_rwl))
            {
                foreach (Guid g in list)
                {
                    if (!m_pending_sync.Contains(g))
                        m_pending_sync.Add(g);
                }
            }
        }

        public void RemoveSyncMessages(Guid[] list)
        {
            using (WriterLock wl = new WriterLock(m_rwl))
            {
                // Because SetSyncMessages stores each id only once, removing the first match drops
                // the id entirely; unknown ids are ignored.
                foreach (Guid g in list)
                    m_pending_sync.Remove(g);
            }
        }

        public void ResetMessages()
        {
            using (WriterLock wl = new WriterLock(m_rwl))
            {
                m_pending_sync.Clear();
            }
        }

        public bool ContainsSyncMessage(Guid mid)
        {
            // Takes the reader lock, so lookups can run together while writers wait.
            using (ReaderLock rl = new ReaderLock(m_rwl))
            {
                return m_pending_sync.Contains(mid);
            }
        }

        internal List<INetworkHandler> NetworkHandlers { get { return m_nh; } } 
    }

    /// <summary>
    /// Minimal mutable message header. Its constructor takes the target peer before the target
    /// group, the reverse order of MessageHeader's constructor.
    /// </summary>
    public class AMessageHeader // a simplistic header
    {
        protected Guid m_message_id;
        protected Guid m_from_peer_id;
        protected Guid m_to_group_id;
        protected Guid m_to_peer_id;

        public AMessageHeader(Guid msgId, Guid fpid, Guid tpid, Guid tgid)
        {
            m_message_id = msgId;
            m_from_peer_id = fpid;
            m_to_peer_id = tpid;
            m_to_group_id = tgid;
        }

        public Guid MessageID
        {
            get { return (m_message_id); }
            set { m_message_id = value; }
        }
        public Guid FromPeerID
        {
            get { return (m_from_peer_id); }
            set { m_from_peer_id = value; }
        }
        public Guid ToGroupID
        {
            get { return (m_to_group_id); }
            set { m_to_group_id = value; }
        }
        public Guid ToPeerID
        {
            get { return (m_to_peer_id); }
            set { m_to_peer_id = value; }
        }
    }
}
