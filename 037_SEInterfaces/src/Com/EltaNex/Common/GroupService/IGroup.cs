using System;
using System.Collections;
using System.Collections.Generic;
using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// A working group: its members, moderator, delegations, keys and root folder.
    /// </summary>
    public interface IGroup : IFSObject
    {
        string Description { get; set; }
        GroupType Type { get; set; }
        GroupCharacteristic Characteristics { get; set; }
        /// <summary>
        /// Settable together with PasswordRequired, so the two can be changed independently.
        /// </summary>
        string Password { get; set; }
        bool PasswordRequired { get; set; }
        bool AccessGranted { get; set; }
        bool AmLeft { get; }
        /// <summary>
        /// Nullable, so there is a third state besides registered and not registered; IsRegistered
        /// uses the same shape.
        /// </summary>
        bool? AmRegistered { get; }
        bool AmRevoked { get; }
        bool HasModerator { get; }
        bool Locked { get; set; }
        string ToolTip { get; }
        /// <summary>
        /// Key and IV can be set, while RealKey and RealIV are separate get-only values.
        /// </summary>
        byte[] Key { get; set; }
        byte[] IV { get; set; }
        byte[] RealKey { get; }
        byte[] RealIV { get; }
        byte[] Credit { get; }
        IFolder RootFolder { get; }
        List<IFSObject> DeletedObject { get; }

        void CommitChanges();
        void CommitLocally();
        void DeleteLocally();
        void DeletePeerLocally(Guid peerId, bool logical);
        /// <summary>
        /// Returns nothing: the peers are put into the list the caller passes. GetLeavedPeers,
        /// GetRevokedPeers and FindDelegations work the same way.
        /// </summary>
        void GetPeers(IList l);
        void GetLeavedPeers(IList l);
        void GetRevokedPeers(IList l);
        IPeer GetModerator();
        void SetModerator(IPeer p);
        string GetPeerToolTips(IPeer p);
        bool IsMember(IPeer p);
        bool IsModerator(IPeer p);
        /// <summary>
        /// Overload by peer id, for callers that have no IPeer object.
        /// </summary>
        bool IsModerator(Guid pid);
        bool IsDelegate(IPeer p);
        bool IsDeletedMember(IPeer p);
        bool? IsRegistered(Guid pid);
        bool IsRevoked(Guid pid);
        void ConfirmRegistration(bool accepted);
        void Join(IPeer p, string message, bool withoutPassword);
        void Leave(IPeer p, string message);
        void Revoke(IPeer p, string message);
        void Unrevoke(IPeer p, string message);
        /// <summary>
        /// Takes an IPeer, whereas AskForActionForPeer takes a peer id and a parameter dictionary
        /// instead of a message.
        /// </summary>
        void AskForAction(IPeer p, Guid confId, GroupAction action, string message);
        void AskForActionForPeer(Guid pid, Guid confId, GroupAction action, Dictionary<string, object> parameters);
        void SendMessage(string message);
        void SendMessageForConf(Guid confid, string message);
        void FindDelegations(IList l);
        void SetDelegation(IPeer p, DateTime begin, DateTime end, string comment);
        /// <summary>
        /// Identifies the delegation by a date, not by a peer.
        /// </summary>
        void RemoveDelegation(DateTime dt);
        void SavePermission2(List<Permission> lstCustomPerm, Permission newDefaultPerm, SavePermissionContext savePermContext);
    }
}
