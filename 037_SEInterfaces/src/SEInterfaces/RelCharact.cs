using System;

namespace SEInterfaces
{
    /// <summary>
    /// Flags values; several may be combined on one release.
    /// </summary>
    [Flags]
    public enum RelCharact
    {
        /// <summary>
        /// No characteristic set.
        /// </summary>
        None = 0,              //0x0000
        /// <summary>
        /// The release is the reference.
        /// </summary>
        Reference = 1,         //0x0001
        /// <summary>
        /// The release is a conflict version.
        /// </summary>
        ConflictVersion = 2,    //0x0002
        /// <summary>
        /// The release results from a merge.
        /// </summary>
        MergeResult = 4,        //0x0004
        /// <summary>
        /// The release has not been read.
        /// </summary>
        NotRead = 8,     //0x0008
        /// <summary>
        /// The release is fully deleted.
        /// </summary>
        FullyDeleted = 0x10,//0x0010
        /// <summary>
        /// The release is indexed.
        /// </summary>
        Indexed = 0x20,//0x0020
        /// <summary>
        /// The release is only partly indexed.
        /// </summary>
        PartialIndexed = 0x40,
        // names the callers of the other generation use
        InConflict = ConflictVersion,
        PartialIndexing = PartialIndexed,
        Unread = NotRead,
        OBJCHAR_INDEXED = Indexed,
        OBJCHAR_PARTIAL_INDEXED = PartialIndexed,
        DSContained = PartialIndexed,
        DSContainer = Indexed,
        Final = 0x200,
        Invalid = 0x400,
        IsLocal = Reference,
        LastRelease = 0x1000,
        ReceivedCompleted = 0x2000,
        // analysed with stop-word recognition / stemming (043 re-indexes a release without them)
        StopWordRecognitionAR = 0x100000,
        StemmingAR = 0x200000,
        // states the server maps to its clients (XReleaseCharacteristics)
        Completed = 0x4000,
        InQuarantine = 0x8000,
        IsVirtual = 0x10000,
        MergeError = 0x20000,
        SignatureError = 0x40000,
        Validated = 0x80000
    }
}
