using System;

namespace SEInterfaces
{
    /// <summary>
    /// may be this should be internal to the SE implementation
    /// </summary>
    [Flags]
    public enum DocCharact
    {
        /// <summary>
        /// Flags values; several may be combined on one document.
        /// </summary>
        None = 0,

        /// <summary>
        /// Delta storage in ascending order.
        /// </summary>
        AscDeltaStorage = 1,
        /// <summary>
        /// Delta storage in descending order.
        /// </summary>
        DescDeltaStorage = 2,
        /// <summary>
        /// The document has not been read.
        /// </summary>
        NotRead = 4,
        /// <summary>
        /// The document is indexed.
        /// </summary>
        Indexed = 0x8,
        /// <summary>
        /// Flag 0x10, paired with the release log.
        /// </summary>
        ReleaseLogOk = 0x10,
        /// <summary>
        /// when a release generate a lot of reverse deltas (more than 100)
        /// </summary>
        PartialIndexed = 0x20,
        /// <summary>
        /// Values 0x40 to 0x200 are unused here.
        /// </summary>
        TempStorage = 0x400,
        /// <summary>
        /// The copy on disk is not synchronised.
        /// </summary>
        DiskNotSynchronized = 0x800,
        //!!!! Si tu changes la liste, il faut changer l'init() de la classe Document
        // names the callers of the other generation use
        Default = None,
        DescVersioning = DescDeltaStorage,
        DSIndexed = Indexed,
        Partial = PartialIndexed,
        IsPartialSearchIndex = PartialIndexed,
        IsIndexed = Indexed,
        IsIndexedPartially = PartialIndexed,
        IsUnread = NotRead,
        UpdatesListCompleted = DescDeltaStorage,
        IsStream = 0x40,
        RangesListCompleted = 0x80,
        // analysed with stop-word recognition / stemming (043 re-indexes a document without them)
        StopWordRecognitionAR = 0x100000,
        StemmingAR = 0x200000,
        // states the server maps to its clients (XDocumentCharacteristics) and the write awaited
        // after a switch to temporary storage
        Completed = 0x1000,
        MergeError = 0x2000,
        InConflict = 0x4000,
        IsVirtual = 0x8000,
        InQuarantine = 0x10000,
        SignatureError = 0x20000,
        Validated = 0x40000,
        WaitWrite = 0x80000
    }
}
