/*
 * Keeps at most one running restoration per peer in a dictionary keyed by peer id. Each entry is
 * also saved in the dictionary store under "restauration_" followed by the entry id. The single
 * instance reloads saved entries when it is first created. Register methods add or merge entries
 * and close any entry of a different kind or id with reason Collision. Close removes an entry from
 * memory and from the store. All changes to the map happen under a lock on the map itself.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Com.EltaNex.Common.Db;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.ToolBox;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService
{
    public class RestaurationManager
    {

        #region Singleton Design Pattern
        static RestaurationManager restManager;
        /// <summary>
        /// The key is the peer id, while the stored key uses the entry id. Lookups here are by
        /// peer; the store is cleaned up by entry.
        /// </summary>
        readonly Dictionary<Guid, IRestaurationEntry> runningRestaurations;

        RestaurationManager()
        {
            runningRestaurations = new Dictionary<Guid, IRestaurationEntry>();
            // The first argument passed is null, and the second is a SQL-style pattern. If two
            // saved entries share a peer id, Dictionary.Add throws and construction fails.
            List<IDictionnaryItem> dics=DbManager.DictionnaryService.GetItemsLike(null, "restauration_%");
            IRestaurationEntry re;
            foreach(IDictionnaryItem di in dics)
            {
                re = di.ItemData as IRestaurationEntry;
                if (re != null) runningRestaurations.Add(re.Peerid, re);
            }

            AssertState();
        }

        /// <summary>
        /// The method-level lock makes the lazy creation run once even when several threads call
        /// Get at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static RestaurationManager Get()
        {
            if (restManager == null) restManager = new RestaurationManager();
            return restManager;
        }
        #endregion

        public IRestaurationEntry GetCurrentRestaurationForPeer(Guid peerId)
        {
            // An empty peer id is treated as having no restoration, without a lookup.
            if (peerId == Guid.Empty) return null;

            lock (runningRestaurations)
            {
                if (runningRestaurations.ContainsKey(peerId))
                    return runningRestaurations[peerId];

                return null;
            }
        }

        #region IRestaurationService Members

        private void AssertState()
        {
            Assert.IsValid(runningRestaurations, "The running restauration list is not initialize");
        }

        /// <summary>
        /// Nothing happens when the peer has no running entry. The entry removed is the one
        /// registered for re's peer, while the stored item deleted is the one for re's own id. The
        /// reason argument is not used in the body shown.
        /// </summary>
        public void CloseRestauration(IRestaurationEntry re, RestaurationClosingReason reason)
        {
            AssertState();
            if (re == null) return;

            lock (runningRestaurations)
            {
                if (runningRestaurations.ContainsKey(re.Peerid))
                {
                    runningRestaurations.Remove(re.Peerid);
                    DbManager.DictionnaryService.DeleteItem(null, String.Format("restauration_{0}", re.Id));
                }
            }
            AssertState();
        }

        /// <summary>
        /// If the same entry id is already running for this peer, the call changes nothing. A
        /// different id closes the old entry as a Collision first. The caller's entry is then saved
        /// to the store, while a copy carrying grpNb is placed in memory. Because C# locks are
        /// re-entrant, the nested call to CloseRestauration can take the same lock again.
        /// </summary>
        public void RegisterRestauration(IRestaurationEntry re, int grpNb)
        {
            lock (runningRestaurations)
            {
                bool bNew = false;

                IRestaurationEntry ire;

                AssertState();
                if (runningRestaurations.ContainsKey(re.Peerid))
                {
        
                    // we are currently restoring that peer
                    if (runningRestaurations[re.Peerid].Id != re.Id)
                    {
                        ire = runningRestaurations[re.Peerid];
                        CloseRestauration(ire, RestaurationClosingReason.Collision);
                        bNew = true;
                    }
            
                }
                else
                    bNew = true;

                if (bNew)
                {
                    DbManager.DictionnaryService.SaveItem(null, String.Format("restauration_{0}", re.Id), re);
                    runningRestaurations.Add(re.Peerid, CreateRestaurationEntry(re, grpNb));
                }

                AssertState();
            }
        }

        /// <summary>
        /// If the peer already has a restoration of another kind, it is returned as is. If the
        /// group is already listed, the existing entry is returned without being saved again.
        /// Otherwise the group is added to the existing entry, or a new entry is created, and the
        /// result is saved.
        /// </summary>
        public IRestaurationEntry RegisterGroupSync(Guid pid, Guid gid)
        {
            IRestaurationEntry re;

            lock (runningRestaurations)
            {
                if (runningRestaurations.ContainsKey(pid))
                {
                    if (!(runningRestaurations[pid] is IGroupRestauration))
                    {
                        // We're in another kind of Restoration, so exit filtering
                        return runningRestaurations[pid];
                    }
                    else if (!((IGroupRestauration)runningRestaurations[pid]).Groups.Contains(gid))
                    {
                        ((IGroupRestauration)runningRestaurations[pid]).Groups.Add(gid);
                        // Synchronize with groups
                    }
                    else
                        return runningRestaurations[pid];
                }
                else
                    runningRestaurations.Add(pid, new GroupRestaurationEntry(pid, gid));

                // This point is reached only after a change, so the save that follows writes the
                // updated entry.
                re= runningRestaurations[pid];

                DbManager.DictionnaryService.SaveItem(null, String.Format("restauration_{0}", re.Id), re);
                return re;
            }
        }

        /// <summary>
        /// Registers the sync with groups for a peer to restaure.
        /// </summary>
        /// <param name="pid">The peer's Id.</param>
        /// <param name="grps">The groups we want to synchronize with this peer.</param>
        /// <returns>The restauration we have.</returns>
        public IRestaurationEntry RegisterGroupSync(Guid pid, List<IGroup> grps)
        {
            IRestaurationEntry re;

            lock (runningRestaurations)
            {
                bool bAdd = false;

                // A running group entry is kept and extended. A running entry of another kind is
                // replaced by a new group entry.
                if (!runningRestaurations.TryGetValue(pid, out re))
                {
                    // No restauration running for that peer yet
                    bAdd = true;
                }
                else if (!(re is IGroupRestauration))
                {
                    // In case of restauratio intersection, Replace previous by the last asked... 
                    CloseRestauration(re, RestaurationClosingReason.Collision);
                    bAdd = true;
                }

                if (bAdd)
                {
                    // A null or empty list cannot start a new entry, because the new entry needs
                    // the first group's id. In that case null is returned and nothing is stored.
                    if (grps == null || grps.Count == 0) return null;
                    re = new GroupRestaurationEntry(pid, grps[0].Id);

                    runningRestaurations.Add(pid, re);
                }

                IGroupRestauration igre = re as IGroupRestauration;
                // When an existing group entry is found and grps is null, the method returns null
                // and leaves the entry unchanged.
                if (igre == null || grps == null)  return null;

                // Duplicate ids are skipped, so the list behaves like a set.
                foreach (IGroup grp in grps)
                {
                    if (!igre.Groups.Contains(grp.Id))
                        igre.Groups.Add(grp.Id);
                }

                DbManager.DictionnaryService.SaveItem(null, String.Format("restauration_{0}", igre.Id), igre);
                return igre;
            }
        }

        /// <summary>
        /// These factories build plain RestaurationEntry objects, never group entries.
        /// </summary>
        public IRestaurationEntry CreateRestaurationEntry(Guid peerId, int nb)
        {
            return new RestaurationEntry(peerId, nb);
        }

        public IRestaurationEntry CreateRestaurationEntry(IRestaurationEntry re, int nb)
        {
            return new RestaurationEntry(re, nb);
        }

        #endregion
    }
}
