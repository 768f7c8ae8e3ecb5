/*
 * Describes one release of a document as seen remotely, with its sequence, base release, content
 * and signatures, its quarantine, conflict, validation and completion flags, and the
 * OverlayReleaseType that IconOverlayType and GetReleaseOverlay report.
 */
namespace SEInterfaces.Remotable
{
    using System;

    /// <summary>
    /// Past the first two members, the values differ from OverlayDocumentType: FileCheckout is 2
    /// here but 3 there, so casting one enum to the other by number changes the meaning.
    /// </summary>
    public enum OverlayReleaseType
    {
        FileSync,
        ConflictCheckOut,
        FileCheckout,
        ConflictValidated,
        ReleaseValidated,
        FileInConflict,
        Release,
        ReleaseMerged,
        ReleaseQuarantine,
        MergedInConflict,
        // names the callers of the other generation use
        Normal = Release,
        UP_TO_DATE = Release,
        CheckOut = FileCheckout,
        LOCKED_DOC = FileCheckout,
        CheckOutConflict = ConflictCheckOut,
        Validated = ReleaseValidated,
        ValidatedConflict = ConflictValidated,
        SOLVED_CONFLICT = ConflictValidated,
        InConflict = FileInConflict,
        OPEN_CONFLICT = FileInConflict,
        OVERLAY_CONFLICT_OPEN = FileInConflict,
        Merged = ReleaseMerged,
        Quarantine = ReleaseQuarantine,
        QUARANTINED = ReleaseQuarantine,
        OVERLAY_QUARANTINE = ReleaseQuarantine,
        InConflictQuarantineResolution = MergedInConflict,
        COPIED = FileSync,
        /// <summary>
        /// None is 10, right after MergedInConflict 9, and the members after it count on up to 19,
        /// so OVERLAY_NONE and EMPTY_RELEASE compare equal to None.
        /// </summary>
        None = 10,
        OVERLAY_NONE = None,
        EMPTY_RELEASE = None,
        OVERLAY_COMPLETE_CONFLICT = 11,
        OVERLAY_DRAFT = 12,
        OVERLAY_INCOMPLETE = 13,
        OVERLAY_INCOMPLETE_CONFLICT = 14,
        OVERLAY_MONO_COMPLETE = 15,
        OVERLAY_MONO_INCOMPLETE_CONFLICT = 16,
        PENDING_SUM_CONFLICT = 17,
        SOLVED_CONFLICT_WO_NEW = 18,
        WRONG_SUM = 19
    }

    public interface IRemoteRelease : IRemoteFSObject
    {
        OverlayReleaseType IconOverlayType { get; }
        string ToolTips { get; }
        int Progress { get; set; }

        int Sequence { get; }
        bool IsDelete { get; }

        Guid DocumentId { get; }
        long DocumentSize { get; }

        Guid BaseReleaseId { get; }
        Guid ReleaseContentId { get; }
        string Comment { get; }
        string Signature { get; }
        string DocumentSignature { get; }

        bool IsQuarantine { get; set; }
        bool IsInConflict { get; }
        bool IsValidated { get; set; }
        bool IsComplete { get; set; }
        long Size { get; }

        Guid ReleaseValidateId { get; }

        RelCharact Characteristics { get; }

        Guid GroupId { get; }
    }
}
