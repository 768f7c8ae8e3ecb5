using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// Creates, finds and manages the working groups (implemented by GroupManager).
    /// </summary>
    public interface IGroupService
    {
        void CancelRefuse(Guid gid);
        /// <summary>
        /// CreateGroupMode below takes the same arguments plus the custom permissions and the
        /// default permission.
        /// </summary>
        IGroup CreateGroup(string n, string d, GroupType gt, List<IPeer> members, IPeer moderator, string password, bool passwordRequired);
        IGroup CreateGroupMode(string n, string d, GroupType gt, List<IPeer> members, IPeer moderator, string password, bool passwordRequired, List<Permission> listCustomPerm, Permission defaultPerm);
        void DiscoverGroups(Guid sid, string pat);
        event EventHandler<EmptyBinEventArgs> EmptyBin;
        IGroup FindOrCreateGroup(Guid id);
        /// <summary>
        /// Overload that runs inside the caller's open transaction.
        /// </summary>
        IGroup FindOrCreateGroup(IDbTransaction tr, Guid id);
        /// <summary>
        /// Settable, so the folder service has to be assigned before any folder work goes through
        /// the group service.
        /// </summary>
        IFolderService FolderService { get; set; }
        /// <summary>
        /// Fills the list the caller passes; onlyJoinedGroup narrows the result, and the shorter
        /// overload leaves it out.
        /// </summary>
        void GetGroupsOfPeer(IList l, IPeer p, bool onlyJoinedGroup);
        void GetGroupsOfPeer(IList l, IPeer p);
        /// <summary>
        /// Takes a peer id and returns a count, so the caller needs no list.
        /// </summary>
        int GetGroupsOfPeerCount(Guid pid);
        void GetKnownGroups(IList l);
        event ConfGroupMessageReceivedHandler GroupConfMessageReceived;
        event GroupDataChangedHandler GroupDataChanged;
        event EventHandler<GroupDelegationEventArgs> GroupDelegationChanged;
        event GroupDeletedHandler GroupDeleted;
        event GroupDiscoveredHandler GroupDiscovered;
        event GroupMessageReceivedHandler GroupMessageReceived;
        event GroupPeerActionAskedHandler GroupPeerJoinAsked;
        event GroupPeerJoinedHandler GroupPeerJoined;
        event GroupPeerLeavedHandler GroupPeerLeaved;
        event GroupPeerRevokedHandler GroupPeerRevoked;
        event GroupPeerUnrevokedHandler GroupPeerUnrevoked;
        event GroupRefreshHandler GroupRefresh;
        event GroupStateChangedHandler GroupStateChanged;
        event GroupUndeletedHandler GroupUndeleted;
        event GroupWelcomePeerHandler GroupWelcomePeer;
        bool IsKnownGroup(Guid gid);
        bool IsLeft(Guid gid, Guid pid);
        bool IsRecycleBinEmpty(Guid gid);
        /// <summary>
        /// Nullable, like IGroup.IsRegistered, so callers must handle the third, unknown case.
        /// </summary>
        bool? IsRegistered(Guid gid, Guid pid);
        event EventHandler<RightsEventArgs> LackOfRights;
        IGroup LoadGroupById(Guid id);
        IGroup LoadGroupByName(string n);
        void SecuredWelcomePeerRemoteChecked(IGroup group);
    }
}
