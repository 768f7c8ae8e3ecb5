namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Pending membership request of a peer toward a group.
    /// </summary>
    public enum XAskJoinType
    {
        /// <summary>
        /// Normal means no request is pending.
        /// </summary>
        Normal = 0,
        JoinAsked = 1,
        LeaveAsked = 2,
        /// <summary>
        /// The clients' names.
        /// </summary>
        XAJT_NA = Normal,
        XAJT_JOIN = JoinAsked,
        XAJT_LEAVE = LeaveAsked,
        /// <summary>
        /// The kinds of group conversation window 009's window opens (Group4ActionManager).
        /// </summary>
        Bulletin = 3, Conference = 4
    }
}
