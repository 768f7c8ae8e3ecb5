using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Keeps the peers this one knows (registered with their keys) and the members of each group
    /// it knows. Only the group-link part is written so far: connectivity, relay and WAN members
    /// come with the core.
    /// </summary>
    public static partial class PeerMonitor
    {
        private static readonly List<Guid> m_peers = new List<Guid>();
        private static readonly Dictionary<Guid, List<Guid>> m_groups = new Dictionary<Guid, List<Guid>>();

        public static void MonitorPeer(Guid pid)
        {
            lock (m_peers)
            {
                if (!m_peers.Contains(pid)) m_peers.Add(pid);
            }
        }

        public static void RemovePeer(Guid pid)
        {
            lock (m_peers)
            {
                m_peers.Remove(pid);
            }
        }

        public static bool IsKnown(Guid pid)
        {
            lock (m_peers)
            {
                return m_peers.Contains(pid);
            }
        }

        /// <summary>
        /// Adds the peers to the group's members; the group becomes known.
        /// </summary>
        public static void CreateGroupLinks(Guid gid, IEnumerable<Guid> pids)
        {
            lock (m_groups)
            {
                List<Guid> members;
                if (!m_groups.TryGetValue(gid, out members)) m_groups.Add(gid, members = new List<Guid>());
                foreach (Guid pid in pids)
                {
                    if (!members.Contains(pid)) members.Add(pid);
                }
            }
        }

        public static void DropGroupLinks(Guid gid, Guid pid)
        {
            lock (m_groups)
            {
                List<Guid> members;
                if (m_groups.TryGetValue(gid, out members)) members.Remove(pid);
            }
        }

        public static bool KnowGroup(Guid gid)
        {
            lock (m_groups)
            {
                return m_groups.ContainsKey(gid);
            }
        }

        /// <summary>
        /// A copy of the group's members; null for a group not known (callers fall back to all
        /// peers then).
        /// </summary>
        public static List<Guid> GetGroupMembers(Guid gid)
        {
            lock (m_groups)
            {
                List<Guid> members;
                return m_groups.TryGetValue(gid, out members) ? new List<Guid>(members) : null;
            }
        }
    }
}
