namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// method_id of GroupManager's replicated methods in mapping.xml (mapping.dll); keep both equal.
    /// </summary>
    public static class GroupManagerMethodIndex
    {
        public const int REGISTER = 1;        // GroupRegistration
        public const int JOIN = 2;            // Join
        public const int WELCOME_PEER = 3;    // SecuredWelcomePeerRemote
        public const int LEAVE = 4;           // Leave
        public const int REVOKE = 5;          // Revoke
        public const int UNREVOKE = 6;        // UnrevokeRemote
        public const int KICKOUT = 7;         // Delete
        public const int ASKFOR = 8;          // AskForAction
        public const int ASKFOR_FOR_PEER = 9; // RelayAskForActionForPeer
        public const int COMMIT_CHANGES = 10; // CommitChanges
        public const int DOIT_DISCOVERS = 11; // DiscoverGroupsRemote
        public const int FOUND_GROUPS = 12;   // SendDiscoveredGroupsRemote
        public const int SEND_MESSAGE = 13;   // SendMessage
        public const int SEND_CONF_MESSAGE = 14; // SendMessageForConf
    }

    /// <summary>
    /// The welcome of a peer in a group, as PeerManager asks it (SecuredWelcomePeerRemote).
    /// </summary>
    public enum GroupServerIM
    {
        AddPeer = GroupManagerMethodIndex.WELCOME_PEER
    }

    /// <summary>
    /// Invocations the redo log reads to restore a peer's groups: the welcome of a peer in a group.
    /// </summary>
    public enum RootManagerMethodMapping
    {
        GroupRecruited = GroupManagerMethodIndex.WELCOME_PEER
    }
}
