using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.DocumentService
{
    /// <summary>
    /// A document of a working group: its releases, check-outs and place on disk (implemented by Document).
    /// </summary>
    public interface IDocument : IFSObject
    {
        void AbortChanges();
        bool CanOpenRelease(IRelease r);
        DocCharact Characteristics { get; set; }
        /// <summary>
        /// Takes a list of releases, so one call can test several releases at once.
        /// </summary>
        bool CheckConflict(List<IRelease> l);
        IRelease CheckIn(Stream c, String comment);
        IRelease CheckIn(Stream c, String comment, bool fromDisk);
        void CheckOut(Stream c, IRelease rel, String memo);
        List<CheckOut> CheckOuts { get; }
        void CommitChanges();
        void CommitLocally();
        String Description { get; set; }
        /// <summary>
        /// Returns a list because a version number may match no release or several.
        /// </summary>
        IList<IRelease> FindReleases(int version);
        IFolder Folder { get; }
        Guid FolderId { get; set; }
        /// <summary>
        /// Returns the overlay and, through the out parameter, its tooltip text in a single call.
        /// </summary>
        OverlayDocumentType GetDocumentOverlay(out string tooltips);
        GlobalProgressState GetGlobalProgressState();
        void GetLatestRelease(Stream c);
        void GetRelease( Stream c, IRelease r);
        IGroup Group { get; }
        Guid GroupId { get; set; }
        bool IsCheckOutByPeer(Guid pid);
        bool IsCheckOutForced { get; set; }
        bool IsCheckedOut { get; }
        /// <summary>
        /// Despite its name, this returns the CheckOut record rather than a bool.
        /// </summary>
        CheckOut IsCheckedOutRelease(Guid rid);
        bool IsComplete { get; set; }
        /// <summary>
        /// The default of null is compiled into each caller, so changing it means rebuilding the
        /// callers.
        /// </summary>
        bool IsDiskDocSync(IRelease r = null);
        bool IsInConflict { get; }
        bool IsInSEFolder();
        bool IsRead { get; set; }
        int Progress { get; set; }
        IRelease Release { get; }
        List<IRelease> ReleaseHistory { get; }
        Guid ReleaseId { get; set; }
        bool SaveOnFS();
        void SavePermission2(List<Permission> lstCustomPerm, Permission newDefaultPerm, SavePermissionContext savePermContext);
        string SaveRelease(IRelease r, string savePath);
        long Size { get; set; }
        void UndoCheckOut();
        int Version { get; set; }
        string StorageFullPath { get; }
        void SynchronizeDiskStorage(bool active);
        /// <summary>
        /// Nullable, so callers must handle a third answer besides true and false.
        /// </summary>
        bool? ShouldOpenDiskVersion();
        bool ShouldOpenTemporaryVersion();
    }
}
