/*
 * Declares the group operations a server exposes: creating, updating, locking, joining, leaving,
 * revoking and deleting groups, querying membership, moderator and delegation roles, and listing a
 * group's documents and folders. Every group and peer is addressed by a Guid, so the compiler
 * cannot catch swapped arguments.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;

namespace ZalreTix.Remote.Server
{
    public interface IXGroupService
    {
        void Lock(Guid groupId);
        bool IsLocked(Guid groupId);
        /// <summary>
        /// This form names the peer by id and passes a parameter dictionary, while the next one
        /// takes a loaded XPeer and a plain message.
        /// </summary>
        void AskForActionForPeer(Guid pid, Guid groupId, Guid confid, XGroupAction a, Dictionary<string, object> parameters);
        void AskForAction(Dto.XPeer peer, Guid groupId, Guid confid, XGroupAction a, string message);
        void DeletePeerLocally(Guid peerId, Guid groupId, bool logical);
        void Revoke(Guid peerId, Guid groupId, string message);
        void ConfirmRegistration(Guid groupId, string password);
        void RefuseRegistration(Guid groupId);
        void AddSearchedGroup(Dto.XGroup group);
        void CancelRefuse(Guid gid);
        void DiscoverPeersOnLan(Guid sid, string pat);
        void DiscoverPeersOnWan(Guid sid, string pat);
        Dto.XGroup LoadGroupById(Guid groupId);
        System.Collections.Generic.List<XDelegation> FindDelegations(System.Guid gid);
        void AskForJoin(Guid groupId, string message);
        void SetAccessGranted(Guid groupId, bool access);
        void DeleteLocally(Guid groupId);
        void Delete(Guid groupId);
        bool IsLeft(Guid peerId, Guid groupId);
        void Leave(Guid peerId, Guid groupId, string message);
        void SendMessage(Guid gid, string message);
        IList<Dto.XGroup> GetKnownGroups();
        IList<Dto.XGroup> GetGroupsOfPeer(Guid peerId);
        /// <summary>
        /// This overload adds a flag that limits the result to joined groups.
        /// </summary>
        IList<Dto.XGroup> GetGroupsOfPeer(Guid peerId, bool onlyJoinedGroup);
        bool IsDelegate(Guid peerId, Guid groupId);
        bool IsModerator(Guid peerId, Guid groupId);
        bool AmModerator(Guid groupId);
        IList<Dto.XPeer> GetLeavedPeers(Guid groupId);
        Dto.XPeer GetModerator(Guid groupId);
        IList<Dto.XPeer> GetPeers(Guid groupId);
        IList<Dto.XPeer> GetRevokedPeers(Guid groupId);
        void SetDelegation(Guid peerId, Guid groupId, DateTime begin, DateTime end, string comment);
        void SetModerator(Guid peerId, Guid groupId);
        /// <summary>
        /// Returns a nullable bool, so callers must handle null as well as true and false.
        /// </summary>
        bool? IsRegistered(Guid peerId, Guid groupId);
        bool IsRevoked(Guid peerId, Guid groupId);
        bool IsDeletedMember(Guid peerId, Guid groupId);
        bool IsMember(Guid peerId, Guid groupId);
        /// <summary>
        /// Join and Unrevoke take the group id first and the peer id second, which is the reverse
        /// of Leave, IsMember and the other peer-and-group methods. Both ids are Guid, so a swapped
        /// call still compiles.
        /// </summary>
        void Join(Guid gid, Guid pid, string m);
        void Unrevoke(Guid gid, Guid pid, string m);
        void Update(Guid gid, string newName, string newDescr);
        /// <summary>
        /// The last two arguments have the same shape as in IXPermissionService.SavePermission: a
        /// list of per-peer permissions plus one default.
        /// </summary>
        Dto.XGroup CreateGroup(string n, string d, XGroupType gt,
                               List<Guid> members, Guid moderator, string password,
                               bool passwordRequired, List<XPeerObjectPermission> listCustomPerm, XPeerObjectPermission defaultPerm);
        /// <summary>
        /// A delegation is removed by group and a single DateTime, whereas SetDelegation takes a
        /// begin and an end.
        /// </summary>
        void RemoveDelegation(Guid gid, DateTime dt);
        List<Guid> GetAllDocuments(Guid gid);
        void UnLock(Guid groupId);
        List<Guid> GetAllFolders(Guid gid);
        void Drop(Guid gid);
        int CountDocumentsAndFolders(Guid gid);
        bool HasDeletedItems(Guid gid);
    }
}
