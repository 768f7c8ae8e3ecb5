using System;
using Com.EltaNex.Common.DocumentService;

namespace SEInterfaces.Remotable
{
    /// <summary>
    /// Values are chosen per document to pick the shell icon overlay; GetDocumentOverlay returns
    /// one together with its tooltip text.
    /// </summary>
    public enum OverlayDocumentType
    {
        FileSync,
        ConflictCheckOut,
        ConflictComing,
        FileCheckout,
        FileInConflict,
        File,
        FileDeleted,
        FileSyncAndDeleted
    }

    /// <summary>
    /// Remotable view of one document as seen by the shell, with its check-out, conflict, progress
    /// and deletion state.
    /// </summary>
    public interface IRemoteDocument : IRemoteFSObject
    {
        DocCharact Characteristics { get; set; }
        bool IsInConflict { get; }

        Guid CheckOutId { get; }
        bool IsCheckOutForced { get; }
        bool IsCheckedOut { get; }
        Guid ReleaseId { get; }

        int Progress { get; }
        bool IsComplete { get; }
        string ToolTips { get; }

        /// <summary>
        /// Version and Size are settable, so a caller that changes them alters what is reported for
        /// this document.
        /// </summary>
        int Version { get; set; }
        long Size { get; set; }

        Guid GroupId { get; set; }
        Guid FolderId { get; set; }

        bool IsDeleted { get; set; }
        OverlayDocumentType IconOverlayType { get; }

        string GlobalProgress { get; }

        bool IsLocalCheckOut { get; }
    }
}
