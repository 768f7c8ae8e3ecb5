/*
 * Tracks a group-based restoration for one peer: the entry starts with one group and keeps a list
 * of group ids that callers can grow through Groups. Its two ContainsGroups overloads check
 * whether another set of groups covers that list.
 */
#region using

using System.Collections.Generic;
using System;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Global;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService
{
    [Serializable]
    class GroupRestaurationEntry : RestaurationEntry, IGroupRestauration 
    {
        readonly List<Guid> m_grps = new List<Guid>();

        /// <summary>
        /// The base count is always 1 here, because the entry is built from a single group id.
        /// </summary>
        public GroupRestaurationEntry(Guid pid,Guid gid):base(pid, 1)
        {
            this.id = Guid.NewGuid();
            m_grps.Add(gid);
        }

        /// <summary>
        /// Gets the group list that are synchronized
        /// </summary>
        public List<Guid> Groups
        {
            get { return m_grps; }
        }
        public bool ContainsGroups(List<Guid> grps)
        {
            // Groups the peer is no longer a member of, according to PeerMonitor, are ignored. An
            // empty list of tracked groups gives true.
            if (grps == null) return false;

            for (int index = 0; index < m_grps.Count; index++)
            {
                if (!PeerMonitor.IsMemberOfGroup(m_grps[index], Peerid)) continue;

                if (!grps.Contains(m_grps[index]))
                {
                    return false;
                }
            }

            return true;
        }
        public bool ContainsGroups(List<IGroup> grps)
        {
            // The entry is covered when every tracked id is found among grps. For example, tracked
            // {A,B} checked against {A,B,C} counts 2, which equals 2, so the result is true. A
            // shorter grps list can never cover the tracked list and returns false at once.
            if (grps == null || m_grps.Count > grps.Count) return false;
            
            int cnt = 0;
            for (int index = 0; index < grps.Count; index++)
                if (m_grps.Contains(grps[index].Id))
                    cnt++;

            return cnt == m_grps.Count;
        }
    }
}
