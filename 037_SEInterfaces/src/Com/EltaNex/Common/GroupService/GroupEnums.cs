using System;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// Kind of a working group. The parts name the same kinds several ways: each name stands
    /// under the value of the kind it is compared with.
    /// </summary>
    public enum GroupType
    {
        NORMAL = 1, UNMODERATED = NORMAL, Group = NORMAL, Language = NORMAL, Public = NORMAL, PrivateGroup = NORMAL,
        LogicalTransparency = NORMAL, MulticastOnly = NORMAL, Free = NORMAL,
        MODERATED = 2, Moderated = MODERATED, Open = MODERATED,
        CONFIDENTIAL = 3, Confidential = CONFIDENTIAL, Private = CONFIDENTIAL,
        PERSONAL = 4, Personal = PERSONAL
    }

    /// <summary>
    /// What a peer asks of a group, or the answer to such a request.
    /// </summary>
    public enum GroupAction
    {
        Undefined = 0, UnknownAction = Undefined,
        JOIN = 1, Join = JOIN,
        LEAVE = 2, Leave = LEAVE,
        JoinAccepted = 3,
        JoinRefused = 4,
        LeaveAccepted = 5,
        LeaveRefused = 6,
        JoinWithoutPassword = 7,
        RejectInvitation = 8,
        CantLeaveModerator = 9,
        ADD_PEER = 10,
        DELETE = 11,
        UNREVOKE = 12
    }

    /// <summary>
    /// Step a group went through, as told by GroupStateChanged.
    /// </summary>
    public enum GroupState
    {
        CREATED = 0, Created = CREATED, GROUP_CREATED = CREATED,
        COMMIT = 1,
        AddPending = 2,
        RemovePending = 3,
        GROUP_INVITATION_RECEIVED = 4,
        PEER_ACCEPTATION = 5,
        PEER_JOINED = 6,
        PEER_LEAVED = 7,
        PEER_DELETION = 8,
        MODERATOR_UPDATED = 9,
        PARTICULAR_DATA_SYNCHRONISATION = 10,
        DbAlreadyExist = 11,
        DbNotFoundForSend = 12,
        GroupNotRegistered = 13,
        RegistrationNotFound = 14,
        // states the explorer (020) refreshes on
        Online = 15, Offline = 16, SynchronizationEnd = 17
    }

    /// <summary>
    /// Whether a delegation was added or removed.
    /// </summary>
    public enum ChangeType
    {
        ADD = 1, Add = ADD, Added = ADD,
        REMOVE = 2
    }

    public delegate void GroupDataChangedHandler(Exception e, bool local, IGroup g, string oldName);
    public delegate void GroupDeletedHandler(Exception e, bool local, IGroup g, IPeer ac);
    public delegate void GroupUndeletedHandler(Exception e, bool local, IGroup g, IPeer ac);
    public delegate void GroupDiscoveredHandler(Exception e, bool local, Guid sid, System.Collections.IList ml, Guid pid);
    public delegate void GroupMessageReceivedHandler(Exception e, bool local, IInstantMessage im);
    public delegate void ConfGroupMessageReceivedHandler(Exception e, bool local, IInstantMessage im);
    public delegate void GroupPeerActionAskedHandler(Exception e, bool local, Guid reqId, IGroup g, IPeer p, GroupAction a, string m);
    public delegate void GroupPeerJoinedHandler(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m);
    public delegate void GroupPeerLeavedHandler(Exception e, bool local, IGroup g, IPeer p, string m);
    public delegate void GroupPeerRevokedHandler(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m);
    public delegate void GroupPeerUnrevokedHandler(Exception e, bool local, IGroup g, IPeer p, IPeer ac, string m);
    public delegate void GroupRefreshHandler(IGroup g);
    public delegate void GroupStateChangedHandler(Exception e, bool local, IGroup g, GroupState state, object objState);
    public delegate void GroupWelcomePeerHandler(Exception e, bool local, IGroup g, System.Collections.Generic.List<IPeer> l);

    /// <summary>
    /// Raised when the recycle bin of a group was emptied.
    /// </summary>
    public class EmptyBinEventArgs : EventArgs
    {
        private readonly IGroup group;

        public EmptyBinEventArgs(IGroup group)
        {
            this.group = group;
        }

        public IGroup Group
        {
            get { return group; }
        }
    }
}
