/*
 * Describes a document as a remote client sees it and the overlay state it shows: the interface
 * carries check-out, conflict, release, progress, size and deletion data, and IconOverlayType
 * folds these into one OverlayDocumentType, the same enum GetDocumentOverlay returns.
 */
using System;
using Com.EltaNex.Common.DocumentService;

namespace SEInterfaces.Remotable
{
    /// <summary>
    /// The unnumbered members take 0 to 7 in order, from FileSync 0 to FileSyncAndDeleted 7, and
    /// the explicit values resume at 8, so one more member in that run would push
    /// FileSyncAndDeleted onto 8, the value of DOC_LOCKED_UNAVAILABLE.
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
        FileSyncAndDeleted,
        // names the callers of the other generation use
        DOC_NORMAL = File,
        IsNormal = File,
        UpToDate = File,
        DOC_SYNCHRO = FileSync,
        synchro = FileSync,
        IsUnsynced = FileSync,
        DOC_CONFLICT = FileInConflict,
        IsInConflict = FileInConflict,
        DOC_COMING_CONFLICT = ConflictComing,
        comingConflict = ConflictComing,
        IsCheckedOutConflictComing = ConflictComing,
        DOC_LOCKED = FileCheckout,
        IsCheckedOut = FileCheckout,
        IsCheckedOutConflict = ConflictCheckOut,
        DOC_DELETED = FileDeleted,
        IsDeleted = FileDeleted,
        isSynchroDeleted = FileSyncAndDeleted,
        IsUnsyncedDeleted = FileSyncAndDeleted,
        wasSynchroDeleted = FileDeleted,
        DOC_LOCKED_UNAVAILABLE = 8,
        DOC_UNACCEPTED = 9,
        invisible = 10,
        conflictDown = 11,
        conflictUp = 12
    }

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
