using System;

namespace ZalreTix.Remote
{
    /// <summary>
    /// State flags of a group.
    /// </summary>
    [Flags]
    public enum XGroupCharacteristics
    {
        /// <summary>
        /// Flags combine, for example JoinAccepted | Left = 6.
        /// </summary>
        None = 0,
        JoinRefused = 1,
        JoinAccepted = 2,
        Left = 4,
        Revoked = 8,
        Deleted = 16,
        Refused = 32,
        ModeratorRefused = 64
    }

    /// <summary>
    /// Kind of a group.
    /// </summary>
    public enum XGroupType
    {
        /// <summary>
        /// Plain values, not flags: a group has exactly one type, and there is no zero value.
        /// </summary>
        Normal = 1,
        Moderated = 2,
        Confidential = 3
    }

    /// <summary>
    /// State flags of a peer.
    /// </summary>
    [Flags]
    public enum XPeerCharacteristics
    {
        None = 0,
        Accepted = 1,
        AcceptRequestPending = 2,
        AcceptRefused = 4,
        AcceptRefusedRemote = 8,
        FirstAcceptGroupRequest = 16,
        /// <summary>
        /// Certified sits at 256, apart from the acceptance flags, and may be combined with any of
        /// them.
        /// </summary>
        Certified = 256
    }

    /// <summary>
    /// State flags of a release.
    /// </summary>
    [Flags]
    public enum XReleaseCharacteristics
    {
        /// <summary>
        /// Flags combine; for example Reference | Indexed = 33.
        /// </summary>
        None = 0,
        Reference = 1,
        ConflictVersion = 2,
        MergeResult = 4,
        NotRead = 8,
        FullyDeleted = 16,
        Indexed = 32,
        PartialIndexed = 64
    }
}
