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
    /// One release (version) of a document (implemented by Release).
    /// </summary>
    public interface IRelease : IFSObject
    {
        Guid BaseReleaseId { get; set; }
        RelCharact Characteristics { get; set; }
        string Comment { get; set; }
        IDocument Document { get; }
        Guid DocumentId { get; set; }
        string DocumentSignature { get; set; }
        long DocumentSize { get; set; }
        /// <summary>
        /// Like IDocument.GetDocumentOverlay, this returns the tooltip through an out parameter.
        /// </summary>
        OverlayReleaseType GetReleaseOverlay(out string tooltip);
        bool IsComplete { get; set; }
        bool IsInConflict { get; set; }
        bool IsQuarantine { get; set; }
        bool IsRead { get; set; }
        bool IsValidated { get; set; }
        int Progress { get; set; }
        Guid ReleaseContentId { get; }
        Guid ReleaseValidateId { get; set; }
        /// <summary>
        /// Only the id (ReleaseValidateId) can be set here; the release itself is get-only.
        /// </summary>
        IRelease ReleaseValidated { get; }
        int Sequence { get; set; }
        /// <summary>
        /// Signature and Size are get-only, whereas DocumentSignature and DocumentSize can be set.
        /// </summary>
        string Signature { get; }
        long Size { get; }
        void Validate();
    }
}
