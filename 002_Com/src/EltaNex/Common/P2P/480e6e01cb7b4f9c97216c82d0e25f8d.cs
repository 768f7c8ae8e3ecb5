/*
 * Two byte-backed step enums for peer messages, where some members alias another member's value.
 */
namespace Com.EltaNex.Common.P2P
{
    public enum P2PStep : byte
    {
        SearchGroup = 0,
        SearchGroupResult = 1,
        Online = 2,
        SearchPeer = 5,
        SearchPeerResult = 6,
        Announce = 10,
        Scrape = 11,
        /// <summary>
        /// These Received aliases equal Announce and Scrape, so a runtime value cannot tell them
        /// apart.
        /// </summary>
        AnnounceReceived = Announce,
        ScrapeReceived = Scrape,
        NOOP = 12
    }

    public enum SynchronizationStep : byte
    {
        Unknown = 0,
        NotifyGroup = 1,
        LeaveGroup = 2,
        Notify = 3,
        Ack = 4,
        AskReplay = 5,
        AskForSync = 6,
        JoinGroup = 7,
        NotifyAndJoinGroup = 8,
        AcceptJoin = 9,
        ForceSynchro = 10,
        ConnectionInfo = 11,
        GroupDeleted = 12,
        /// <summary>
        /// Let, ThisIsMyLocalPort and SynchronizeAllGroups reuse existing values, so ToString may
        /// print either name.
        /// </summary>
        Let = NotifyGroup,
        ThisIsMyLocalPort = ConnectionInfo,
        SynchronizeAllGroups = ForceSynchro
    }
}
