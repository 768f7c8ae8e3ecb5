namespace SEInterfaces.Remotable
{
    using System;

    /// <summary>
    /// Overlay states for a release; release-only states such as Validated, Merged and Quarantine
    /// sit beside the document ones.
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
        MergedInConflict
    }

    /// <summary>
    /// Remotable view of one release, a stored version of a document.
    /// </summary>
    public interface IRemoteRelease : IRemoteFSObject
    {
        OverlayReleaseType IconOverlayType { get; }
        string ToolTips { get; }
        int Progress { get; set; }

        /// <summary>
        /// Read-only, while Version on IRemoteDocument is settable.
        /// </summary>
        int Sequence { get; }
        bool IsDelete { get; }

        Guid DocumentId { get; }
        long DocumentSize { get; }

        /// <summary>
        /// Id of the release this one is based on.
        /// </summary>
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

        Com.EltaNex.Common.DocumentService.RelCharact Characteristics { get; }

        Guid GroupId { get; }
    }
}
