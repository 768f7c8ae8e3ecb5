using Com.EltaNex.Common.Network;

namespace Com.EltaNex.Common.VirtualSpaceService.Message
{
    /// <summary>
    /// Stored as one byte; new values must stay within 0 to 255.
    /// </summary>
    public enum SynchroStep : byte
    {
        Unknown = 0,

        // canal asynchrone 
        NotifyGroup = 1,
        LeaveGroup = 2,
        Notify = 3,         // HELLO
        
        // canal synchrone
        Ack = 4,
        AskReplay = 5,
        AskForSync = 6,
        JoinGroup = 7,
        NotifyAndJoinGroup = 8,

        // canal asynchrone
        AcceptJoin = 9,
        
        // canal asynchrone
        // pas utilise (dans l'idee)
        ForceSynchro = 10,
        
        ConnectionInfo = 11,

        /// <summary>
        /// The comment above AcceptJoin does not cover this entry or ConnectionInfo.
        /// </summary>
        GroupDeleted = 12,
    }
}
