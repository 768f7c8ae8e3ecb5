namespace SEInterfaces.Remotable
{
    using System;
    using System.Collections.Generic;
    using Com.EltaNex.Common.GroupService;

    /// <summary>
    /// Group membership, moderation and synchronization queries.
    /// </summary>
    public interface IRemoteGroupService
    {
        /// <summary>
        /// Find out if we left a group
        /// </summary>
        /// <param name="gid">the group id</param>
        /// <returns>true if we left the group</returns>
        bool AmLeft(Guid gid);

        /// <summary>
        /// Find out if the recycle bin of a group is empty
        /// </summary>
        /// <param name="gid">the group</param>
        /// <returns>true if the recycle bin is empty</returns>
        bool IsRecycleBinEmpty(Guid gid);

        /// <summary>
        /// Asks for a group synchronization
        /// </summary>
        /// <param name="groupId">id of the group to synchronize</param>
        void AskForSynchronizationGroup(Guid groupId);

        /// <summary>
        /// Return the full set of known groups.
        /// </summary>
        /// <returns>the complete set of groups</returns>
        IList<IRemoteGroup> GetKnownGroups();

        /// <summary>
        /// Gets groups depending on the type.
        /// </summary>
        /// <param name="typeOfGroup">the type of group</param>
        /// <returns>a list of groups</returns>
        IList<IRemoteGroup> GetKnownGroups(TypeOfGroup typeOfGroup);

        /// <summary>
        /// Gets the group of a given peer
        /// </summary>
        /// <param name="pid">the pid</param>
        /// <returns>the list of the groups of the peer</returns>
        IList<IRemoteGroup> GetGroupsOfPeer(Guid pid);

        /// <summary>
        /// Gets the peers of a given group.
        /// </summary>
        /// <param name="gid">the id of the group</param>
        /// <returns>a list of peers</returns>
        IList<IRemotePeer> GetPeers(Guid gid);

        /// <summary>
        /// Gets a group by its id.
        /// </summary>
        /// <param name="gid">the id of the group</param>
        /// <returns>the corresponding group</returns>
        IRemoteGroup GetGroupById(Guid gid);

        /// <summary>
        /// Gets a group by its Name
        /// </summary>
        /// <param name="name">the name of the group</param>
        /// <returns>the corresponding group</returns>
        IRemoteGroup LoadGroupByName(string name);

        /// <summary>
        /// Find out if a peer is involved in a group.
        /// </summary>
        /// <param name="pid">the peer identifier</param>
        /// <param name="gid">the group identifier</param>
        /// <returns></returns>
        bool IsMemberOfGroup(Guid pid, Guid gid);

        /// <summary>
        /// Find out if a peer is a moderator of the group
        /// </summary>
        /// <param name="gid">the group identifier</param>
        /// <param name="pid">the peer identifier</param>
        /// <returns>true if the peer is a moderator</returns>
        bool IsModerator(Guid gid, Guid pid);

        /// <summary>
        /// Find out if a peer is pending state, accepted or refused.
        /// </summary>
        /// <param name="gid">the id of the group</param>
        /// <param name="pid">the id of the peer</param>
        /// <returns>nessecary to know how to display list:
        /// null if pending, true if accepted, false if refused
        /// </returns>
        bool? IsRegistered(Guid gid, Guid pid);

        /// <summary>
        /// Confirm if a peer is registred in a group
        /// </summary>
        /// <param name="gid">the id of the group</param>
        /// <param name="accept">true if the peer is registred</param>
        void ConfirmRegitration(Guid gid, bool accept);

        /// <summary>
        /// Find out if a peer is revoked
        /// </summary>
        /// <param name="gid">the group identifier</param>
        /// <param name="pid">the peer identifier</param>
        /// <returns>true if the peer is revoked in the given group</returns>
        bool IsRevoked(Guid gid, Guid pid);

        /// <summary>
        /// Counts groups for a given peer id rather than for the local user.
        /// </summary>
        int GetGroupsCount(Guid pid);

        /// <summary>
        /// Gets the group information (quota, size, ...)
        /// </summary>
        /// <param name="gid">the group Id</param>
        /// <param name="pid">for the group of the peer</param>
        /// <returns>the group information</returns>
        GroupInfos GetGroupInformation(Guid gid, Guid pid);

    }
}
