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
        ModeratorRefused = 64,
        /// <summary>
        /// Data states the server maps from the core's group characteristics; Undefined is None.
        /// </summary>
        Undefined = None,
        GroupDeleting = 128,
        GroupRefreshing = 256,
        Ready = 512,
        WaitingData = 1024,
        MergeError = 2048,
        Completed = 4096,
        FileDownloadForDocsBegun = 8192,
        IAmBanned = 16384,
        // flags the newer client reads; nothing sets them yet
        ForceRegistration = 32768, PublicGroup = 65536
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
        Confidential = 3,
        /// <summary>
        /// The server's names (GroupType Free/Open/Private) and the clients' names of the same kinds.
        /// </summary>
        Free = Normal, Standard = Normal, Public = Normal,
        Open = Moderated,
        Private = Confidential,
        MySpace = 4,
        Manual = 5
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
        Certified = 256,
        IsCertified = Certified,
        /// <summary>
        /// Data states the server maps from the core's peer characteristics, then the clients' names.
        /// </summary>
        Completed = 512,
        Connected = 1024,
        MergeError = 2048,
        ReadyForTransfer = 4096,
        WaitingData = 8192,
        PasswordValidated = 16384,
        IsMe = 32768,
        IsUser = 65536,
        IsContact = 131072,
        CanBeContact = 262144,
        CanReceiveMessage = 524288,
        IsDistant = 1048576,
        Favorite = 2097152,
        Friend = 4194304,
        Backup = 8388608,
        Against = 16777216,
        WaitRemoteAccept = 33554432,
        WantAccept = 67108864,
        Refused = 134217728,
        Revoked = 268435456,
        /// <summary>
        /// The client's names of the acceptance flags.
        /// </summary>
        RegisterEvritra = Accepted, TempRequest = AcceptRequestPending,
        // the names the newer client reads (NotMyC: a known peer that is not a contact; nothing sets it yet)
        IsUp = Connected, PermRefuseAccept = AcceptRefusedRemote, TempRefuseAccept = AcceptRefused, BlackListed = Refused, NotMyC = 536870912,
        RefusedRegistery = AcceptRefused, RefusedRegisteryRemote = AcceptRefusedRemote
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
        PartialIndexed = 64,
        /// <summary>
        /// Data states the server maps from the core's release characteristics.
        /// </summary>
        Completed = 128,
        InConflict = 256,
        InQuarantine = 512,
        IsVirtual = 4096,
        MergeError = 8192,
        SignatureError = 16384,
        Validated = 32768
    }
}
