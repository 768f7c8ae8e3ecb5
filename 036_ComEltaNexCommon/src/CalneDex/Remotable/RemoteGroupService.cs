/*
 * Exposes the group service to remote clients: each query looks up local group and peer objects
 * through the group, peer and virtual-space service singletons and returns them converted by
 * RemoteConverter into remote types. Ten group-service events are relayed to update listeners as
 * an event type plus a string-keyed dictionary payload. One instance is built at static
 * initialisation, and its private constructor both captures the three services and subscribes to
 * the events, so relaying starts as soon as the class is first touched. Each relay handler first
 * checks HasUpdateListeners, so no conversion is done when nobody listens.
 */
#region Using directives

using System;  
using System.Collections.Generic;
using System.Collections;

using Com.EltaNex.Common.CalneDex.Permissions;  
using Com.EltaNex.Common.GroupService; 
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.ToolBox;
using SEInterfaces.Remotable;

#endregion

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    public class RemoteGroupService : RemoteService, IRemoteGroupService
    {
        /// <summary>
        /// Sole instance, handed out by Get; the static initializer runs the constructor, so the
        /// event handlers are registered once.
        /// </summary>
        private static readonly IRemoteGroupService remote_group_service = new RemoteGroupService();

        private readonly IGroupService m_group_service;

        private readonly IPeerService m_peer_service;

        private readonly IVirtualSpaceService m_vss;

        public static IRemoteGroupService Get()
        {
            return remote_group_service;
        }

        /// <summary>
        /// The services must be assigned before subscribing, because the += lines dereference
        /// m_group_service; handlers are never removed, which matches an instance held in a static
        /// field.
        /// </summary>
        private RemoteGroupService()
        {
            m_group_service = GroupServiceSingleton.Get();
            m_peer_service = PeerServiceSingleton.Get();
            m_vss = VirtualSpaceServiceSingleton.Get();

            m_group_service.GroupDeleted += new GroupDeletedHandler(m_group_service_GroupDeleted);
            m_group_service.GroupStateChanged += new GroupStateChangedHandler(m_group_service_GroupStateChanged);
            m_group_service.GroupPeerRevoked += new GroupPeerRevokedHandler(m_group_service_GroupPeerRevoked);
            m_group_service.GroupPeerUnrevoked += new GroupPeerUnrevokedHandler(m_group_service_GroupPeerUnrevoked);

            m_group_service.GroupDataChanged += new GroupDataChangedHandler(m_group_service_GroupDataChanged);

            m_group_service.GroupPeerJoined += new GroupPeerJoinedHandler(m_group_service_GroupPeerJoined);
            m_group_service.GroupWelcomePeer += new GroupWelcomePeerHandler(m_group_service_GroupWelcomePeer);
            m_group_service.GroupPeerLeaved += new GroupPeerLeavedHandler(m_group_service_GroupPeerLeaved);

            m_group_service.GroupRefresh += new GroupRefreshHandler(m_group_service_GroupRefresh);
            m_group_service.EmptyBin += new EventHandler<EmptyBinEventArgs>(m_group_service_EmptyBin);
        }

        /// <summary>
        /// The payload holds only the converted group.
        /// </summary>
        void m_group_service_EmptyBin(object sender, EmptyBinEventArgs e)
        {
            if (!HasUpdateListeners)
                return;

            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("group", RemoteConverter.ToRemoteGroup(e.Group));
            UpdateListeners(RemoteFSEventType.EMPTY_BIN_GROUP, dico);
        }

        void m_group_service_GroupRefresh(IGroup g)
        {
            if (!HasUpdateListeners)
                return;

            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            UpdateListeners(RemoteFSEventType.REFRESH_GROUP, dico);
        }

        /// <summary>
        /// The exception, local flag and message m are dropped; only the group and peer are sent.
        /// </summary>
        void m_group_service_GroupPeerLeaved(Exception e, bool local, IGroup g, IPeer p, string m)
        {
            if (!HasUpdateListeners)
                return;

            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("peer", RemoteConverter.ToRemotePeer(p));
            UpdateListeners(RemoteFSEventType.PEER_LEFT_GROUP, dico);
        }

        /// <summary>
        /// The peer list l is not forwarded; listeners get the group alone under WELCOME_NEW_PEER.
        /// </summary>
        void m_group_service_GroupWelcomePeer(Exception e, bool local, IGroup g, List<IPeer> l)
        {
            if (!HasUpdateListeners)
                return;
            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            UpdateListeners(RemoteFSEventType.WELCOME_NEW_PEER, dico);
        }

        /// <summary>
        /// Peer ac is sent under the key peer, the key that the join, revoke and unrevoke events
        /// use for the subject peer.
        /// </summary>
        void m_group_service_GroupDeleted(Exception e, bool local, IGroup g, IPeer ac)
        {
            if (!HasUpdateListeners)
                return;

            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("peer", RemoteConverter.ToRemotePeer(ac));
            UpdateListeners(RemoteFSEventType.DELETED_GROUP, dico);
        }

        /// <summary>
        /// Always sends the keys state, group, local and peer; peer is filled for only two states,
        /// traced below.
        /// </summary>
        void m_group_service_GroupStateChanged(Exception e, bool local, IGroup g, GroupState state, object objectState)
        {
            if (!HasUpdateListeners)
                return;

            IPeer p = null;

            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("state", state);
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("local", local);

            // Example: PARTICULAR_DATA_SYNCHRONISATION with a Guid objectState resolves the peer
            // through the peer service; MODERATOR_UPDATED expects an IPeer in objectState and
            // yields null for anything else; any other state leaves p null.
            if (state == GroupState.PARTICULAR_DATA_SYNCHRONISATION && objectState != null && objectState is Guid)
                p = m_peer_service.LoadPeerById((Guid)objectState);
            else if (state == GroupState.MODERATOR_UPDATED)
                p = objectState as IPeer;
            // The key is added even when p is null, so listeners can read peer without checking
            // that the key exists.
            if (p != null)
                dico.Add("peer", RemoteConverter.ToRemotePeer(p));
            else
                dico.Add("peer", null);

            UpdateListeners(RemoteFSEventType.UPDATED_GROUP, dico);
        }

        /// <summary>
        /// Uses the same six keys as the revoke and unrevoke handlers; the exception and m are
        /// passed on as received, without conversion.
        /// </summary>
        void m_group_service_GroupPeerJoined(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            if (!HasUpdateListeners)
                return;
            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("local", local);
            dico.Add("exception", e);
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("peer", RemoteConverter.ToRemotePeer(p));
            dico.Add("acPeer", RemoteConverter.ToRemotePeer(ac));
            dico.Add("m", m);
            UpdateListeners(RemoteFSEventType.NEW_PEER_JOIN, dico);
        }

        /// <summary>
        /// Unlike the peer events there are no peer keys; oldName is added as received next to the
        /// converted group.
        /// </summary>
        void m_group_service_GroupDataChanged(Exception e, bool local, IGroup g, string oldName)
        {
            if (!HasUpdateListeners)
                return;
            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("local", local);
            dico.Add("exception", e);
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("oldName", oldName);            
            UpdateListeners(RemoteFSEventType.GROUP_CHANGED, dico);
        }

        void m_group_service_GroupPeerUnrevoked(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            if (!HasUpdateListeners)
                return;
            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("local", local);
            dico.Add("exception", e); 
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("peer", RemoteConverter.ToRemotePeer(p));
            dico.Add("acPeer", RemoteConverter.ToRemotePeer(ac));
            dico.Add("m", m);
            UpdateListeners(RemoteFSEventType.UNREVOKE_PEER_IN_GROUP, dico);
        }

        /// <summary>
        /// Differs from the unrevoke handler only in the event type sent.
        /// </summary>
        void m_group_service_GroupPeerRevoked(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m)
        {
            if (!HasUpdateListeners)
                return;
            Dictionary<String, Object> dico = new Dictionary<string, object>();
            dico.Add("local", local);
            dico.Add("exception", e);
            dico.Add("group", RemoteConverter.ToRemoteGroup(g));
            dico.Add("peer", RemoteConverter.ToRemotePeer(p));
            dico.Add("acPeer", RemoteConverter.ToRemotePeer(ac));
            dico.Add("m", m);
            UpdateListeners(RemoteFSEventType.REVOKE_PEER_IN_GROUP, dico);
        }

        public override Object InitializeLifetimeService()
        {
            return null; //Returning null designates an infinite non-expiring lease.
        }

        /// <summary>
        /// An empty id, or an id for which no group loads, gives false rather than an error.
        /// </summary>
        public bool AmLeft(Guid gid)
        {
            if (gid == System.Guid.Empty)
                return false;
            IGroup g = m_group_service.LoadGroupById(gid);
            if (g == null)
                return false;
            return g.AmLeft;
        }

        public bool IsRecycleBinEmpty(Guid gid)
        {
            bool RecycleBinEmpty = m_group_service.IsRecycleBinEmpty(gid);
            return RecycleBinEmpty;
        }

        /// <summary>
        /// The local peer's id is passed along with the group id.
        /// </summary>
        public void AskForSynchronizationGroup(Guid groupId)
        {
            m_vss.AskForSynchronizationGroup(groupId, m_peer_service.Local.Id);
        }

        public IList<IRemoteGroup> GetKnownGroups()
        {
            // The group service fills the list passed in; it starts empty, so the result holds
            // just what the service adds.
            List<IGroup> rgroups = new List<IGroup>();
            m_group_service.GetKnownGroups(rgroups);
            return RemoteConverter.ToRemoteGroup(rgroups);
        }

        /// <summary>
        /// A group of type Public is added when typeOfGroup has the PUBLIC flag set, any other
        /// group when it has the NOT_PUBLIC flag set.
        /// </summary>
        public IList<IRemoteGroup> GetKnownGroups(TypeOfGroup typeOfGroup)
        {
            List<IGroup> rgroups = new List<IGroup>();
            m_group_service.GetKnownGroups(rgroups);
            //Séparation
            List<IGroup> list = new List<IGroup>();

            // Each group is tested against NOT_PUBLIC first; a Public group fails that test and
            // falls through to the PUBLIC check, so no group is added twice and the service's
            // order is kept.
            foreach (IGroup rg in rgroups)
            {
                if ((typeOfGroup & TypeOfGroup.NOT_PUBLIC) == TypeOfGroup.NOT_PUBLIC && rg.Type != GroupType.Public)
                {
                    list.Add(rg);
                }
                else if ((typeOfGroup & TypeOfGroup.PUBLIC) == TypeOfGroup.PUBLIC && rg.Type == GroupType.Public)
                {
                    list.Add(rg);
                }
            }
            return RemoteConverter.ToRemoteGroup(list);
        }

        /// <summary>
        /// Returns null, not an empty list, for an empty id or an unknown peer.
        /// </summary>
        public IList<IRemoteGroup> GetGroupsOfPeer(Guid pid)
        {
            if (pid == System.Guid.Empty)
                return null;
            IPeer p = m_peer_service.LoadPeerById(pid);
            if (p == null)
                return null;
            List<IGroup> groups = new List<IGroup>();
            m_group_service.GetGroupsOfPeer(groups, p);
            IList<IRemoteGroup> remoteGroups = RemoteConverter.ToRemoteGroup(groups);
            return remoteGroups;
        }

        /// <summary>
        /// Relies on Assert.IsValid for the group before reading its peers; IsModerator and
        /// IsRevoked follow the same pattern.
        /// </summary>
        public IList<IRemotePeer> GetPeers(Guid gid)
        {
            IGroup g = m_group_service.LoadGroupById(gid);
            Assert.IsValid(g);
            List<IPeer> peers = new List<IPeer>();
            g.GetPeers(peers);
            IList<IRemotePeer> remotePeers = RemoteConverter.ToRemotePeer(peers);
            return remotePeers;
        }

        /// <summary>
        /// Whatever LoadGroupById returns, including null, goes straight to the converter.
        /// </summary>
        public IRemoteGroup GetGroupById(Guid gid)
        {
            IGroup g = m_group_service.LoadGroupById(gid);
            return RemoteConverter.ToRemoteGroup(g);
        }

        /// <summary>
        /// pid goes to the service unchecked; the empty Guid is not special-cased here as it is in
        /// IsMemberOfGroup.
        /// </summary>
        public int GetGroupsCount(Guid pid)
        {
            return m_group_service.GetGroupsOfPeerCount(pid);
        }

        /// <summary>
        /// Returns null for an unknown group; otherwise a GroupInfos whose folder and document
        /// lists are filled only when access is open.
        /// </summary>
        public GroupInfos GetGroupInformation(Guid gid, Guid pid)
        {
            GroupInfos result = null;
            IList<IRemoteFolder> subdirs = null; 
            IList<IRemoteDocument> files = null; 

            IGroup vo = m_group_service.LoadGroupById(gid);
            if(vo != null)
            {
                // The permission is read for every group that loads, even when the lists stay
                // null. IsMemberOfGroup takes (pid, gid), while this method and IsRegistered take
                // (gid, pid).
                Permission perm = RemotePermissionManager.Get().GetPermission(gid, pid);
                bool isMemberOfGroup = IsMemberOfGroup(pid, gid);
                bool? isRegistered = IsRegistered(gid, pid);
                // IsRegistered is nullable, so == true treats both false and null as not
                // registered; example: null, member and access granted give null lists and a false
                // access flag.
                if (isRegistered == true &&
                    isMemberOfGroup == true &&
                    vo.AccessGranted)
                {
                    // Both lists come from the group's root folder through the remote folder
                    // service singleton.
                    subdirs = RemoteFolderService.Get().GetSubFolders(vo.RootFolder.Id);
                    files = RemoteFolderService.Get().GetDocuments(vo.RootFolder.Id);
                }
             
                // The access flag repeats the same three-part test, so it always agrees with
                // whether the lists were filled.
                result = new GroupInfos(subdirs, files, isMemberOfGroup,
                    isRegistered == true && isMemberOfGroup == true && vo.AccessGranted
                ,perm);
            }
            return result;
        }

        public IRemoteGroup LoadGroupByName(string name)
        {
            IGroup g = null;
            // A null or empty name skips the lookup and converts null.
            if (!string.IsNullOrEmpty(name))
            { 
                g = m_group_service.LoadGroupByName(name);
            }
            return RemoteConverter.ToRemoteGroup(g);
        }

        /// <summary>
        /// An empty id, an unknown group or an unknown peer each give false before IsMember is
        /// asked.
        /// </summary>
        public bool IsMemberOfGroup(Guid pid, Guid gid)
        {
            if (pid == System.Guid.Empty ||
                gid == System.Guid.Empty)
                return false;
            IGroup g = m_group_service.LoadGroupById(gid);
            if (g == null)
                return false;
            IPeer p = m_peer_service.LoadPeerById(pid);
            if (p == null)
                return false;
            return g.IsMember(p);
        }

        public bool IsModerator(Guid gid, Guid pid)
        {
            IGroup g = m_group_service.LoadGroupById(gid);
            Assert.IsValid(g);
            return g.IsModerator(pid);
        }

        public bool? IsRegistered(Guid gid, Guid pid)
        {
           // The result is tri-state as returned by the group service; GetGroupInformation
           // compares it with == true.
           return m_group_service.IsRegistered(gid, pid);
        }

        /// <summary>
        /// An unknown group id is ignored silently; accept is passed on unchanged.
        /// </summary>
        public void ConfirmRegitration(Guid gid, bool accept)
        {
            IGroup g = m_group_service.LoadGroupById(gid);
            if (g != null)
            {
                g.ConfirmRegistration(accept);
            }
        }

        public bool IsRevoked(Guid gid, Guid pid)
        {
            IGroup g = m_group_service.LoadGroupById(gid);
            Assert.IsValid(g);
            return g.IsRevoked(pid);
        }
    }
}
