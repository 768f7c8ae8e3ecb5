using System;
using ZalreTix.Remote.Server;

namespace ZalreTix.Remote
{
    /// <summary>
    /// Bit flags combined with OR; each value is a distinct power of two so states can coexist.
    /// </summary>
    [Flags]
    public enum XDocumentCharacteristics
    {
        None = 0,

        /// <summary>
        /// The document is stored upwards.
        /// </summary>
        AscDeltaStorage = 1,

        /// <summary>
        /// The document is strored downwards.
        /// </summary>
        DescDeltaStorage = 2,
 
        /// <summary>
        /// The document status is unknown, meaning that the row may not contain accurate information.
        /// </summary>
        NotRead = 4,
        /// <summary>
        /// The document has been indexed.
        /// </summary>
        Indexed = 8,
        ReleaseLogOk = 16,

        /// <summary>
        /// The document has one of its complete revision indexed.
        /// </summary>
        PartialIndexed = 32,

        /// <summary>
        /// Values 64 to 512 are unused; keep new flags as distinct powers of two.
        /// </summary>
        TempStorage = 1024,

        DiskNotSynchronized = 2048,

        /// <summary>
        /// The clients' names of the two above, then the data states the server maps from the
        /// core's document characteristics.
        /// </summary>
        OnTempStorage = TempStorage,
        SynchronizeDiskStorage = DiskNotSynchronized,
        Completed = 4096,
        MergeError = 8192,
        InConflict = 16384,
        IsVirtual = 32768,
        InQuarantine = 65536,
        SignatureError = 131072,
        Validated = 262144,
        /// <summary>
        /// The clients' names: a document marked favourite, a document in conflict.
        /// </summary>
        Favorite = 524288,
        MasterConflict = InConflict
    }
}
