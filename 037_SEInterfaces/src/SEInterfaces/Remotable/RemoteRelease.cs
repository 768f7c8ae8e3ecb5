/*
 * Captures a release as a serializable value object. The constructor copies an IRelease's state
 * flags, signatures, comment, linked ids, sizes, sequence, progress, paths, dates and
 * characteristics into fields, next to a Permission supplied by the caller. Most values are
 * readonly and exposed only by getters. A few can still be changed: progress, the validation,
 * completion and quarantine flags, author, name, paths and dates. The group id comes from the
 * release's parent document, and the overlay and tooltip are computed once from the release.
 * DateUpdate and the Id setter throw NotSupportedException.
 */
using System;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.DocumentService;
namespace SEInterfaces.Remotable
{
    [Serializable()]
    public class RemoteRelease : IRemoteRelease 
    {
        private bool isComplete;
        private bool isValidated ;
        private readonly bool isInConflict;
        private bool isQuarantine;
        private readonly string documentSignature;
        private readonly string signature;
        private readonly string comment;
        private readonly Guid releaseContentId;
        private readonly Guid baseReleaseId;
        private readonly long documentSize;
        private readonly Guid documentId;
        private readonly int sequence;
        private int progress;
        private Guid authorId;
        private string name;
        /// <summary>
        /// Readonly and set once in the constructor. The Id setter throws, so a release's identity
        /// cannot change after construction.
        /// </summary>
        private readonly Guid id;
        /// <summary>
        /// Taken from the release's document rather than from the release itself.
        /// </summary>
        private readonly Guid groupId;
        private string seFullPath;
        private string fullPath;
        private DateTime dateDelete;
        private DateTime dateCreate;
        private Guid modifierId;

        private readonly string toolTips;
        private readonly OverlayReleaseType iconOverlayType;
        private Permission permission;
        private readonly bool deleted;
        private readonly long size;
        private readonly Guid releaseValidateId;
        private readonly RelCharact characteristics;
        public RelCharact Characteristics
        {
            get { return characteristics; }
        }

        public long Size
        {
            get { return size; }
        }

        public Guid ReleaseValidateId
        {
            get { return releaseValidateId; }
        }
        public Guid GroupId
        {
            get { return groupId; }
        }

        /// <summary>
        /// Reads members of release and of release.Document, so both must be non-null. The
        /// permission is stored before anything else.
        /// </summary>
        public RemoteRelease(IRelease release, Permission perm)
        {
            // permission first
            permission = perm;
            isComplete = release.IsComplete;
            isValidated = release.IsValidated;
            isInConflict = release.IsInConflict;
            isQuarantine = release.IsQuarantine;
            documentSignature = release.DocumentSignature;
            signature = release.Signature;
            comment = release.Comment;
            releaseContentId = release.ReleaseContentId;
            baseReleaseId = release.BaseReleaseId;
            documentSize = release.DocumentSize;
            documentId = release.DocumentId;
            sequence = release.Sequence;
            progress = release.Progress;
            authorId = release.AuthorId;
            name = release.Name;
            seFullPath = release.SEFullPath;
            fullPath = release.FullPath;
            dateDelete = release.DateDelete;
            dateCreate = release.DateCreate;
            modifierId = release.ModifierId;
            id = release.Id;
            // The deletion flag is readonly here and exposed as IsDelete, without a setter.
            deleted = release.IsDeleted;
            size = release.Size;
            releaseValidateId = release.ReleaseValidateId;
            characteristics = release.Characteristics;
            // The only value read through another object; it records the group of the document the
            // release belongs to.
            groupId = release.Document.GroupId ;
            // One call returns the overlay and writes the tooltip through its out parameter, so
            // the two always come from the same call.
            iconOverlayType = release.GetReleaseOverlay(out toolTips);

        }
        public Permission Permission
        {
            get { return permission; }
            set { permission = value; }
        }
        public Guid AuthorId
        {
            get { return authorId; }
            set { authorId = value; }
        }
        public Guid ModifierId
        {
            get { return modifierId; }
            set { modifierId = value; }
        }
        public DateTime DateCreate
        {
            get { return dateCreate; }
            set { dateCreate = value; }
        }
        /// <summary>
        /// No update date is copied from the release, so both reading and writing this throw
        /// NotSupportedException.
        /// </summary>
        public DateTime DateUpdate
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public DateTime DateDelete
        {
            get { return dateDelete; }
            set { dateDelete = value; }
        }
        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }
        public string SEFullPath
        {
            get { return seFullPath; }
            set { seFullPath = value; }
        }
        public OverlayReleaseType IconOverlayType
        {
            get { return iconOverlayType; }
        }
        public string ToolTips
        {
            get { return toolTips; }
        }
        /// <summary>
        /// Progress is copied once, and the object keeps no reference to the release, so the setter
        /// changes only this snapshot.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        public int Sequence
        {
            get { return sequence; }
        }
        public bool IsDelete
        {
            get { return deleted; }
        }
        public Guid DocumentId
        {
            get { return documentId; }
        }
        public long DocumentSize
        {
            get { return documentSize; }
        }
        public Guid BaseReleaseId
        {
            get { return baseReleaseId; }
        }
        public Guid ReleaseContentId
        {
            get { return releaseContentId; }
        }
        public string Comment
        {
            get { return comment; }
        }
        public string Signature
        {
            get { return signature; }
        }
        public string DocumentSignature
        {
            get { return documentSignature; }
        }
        public bool IsQuarantine
        {
            get { return isQuarantine; }
            set { isQuarantine = value; }
        }
        public bool IsInConflict
        {
            get { return isInConflict; }
        }

        public bool IsValidated 
        {
            get { return isValidated; }
            set { isValidated = value; }
        }

        public bool IsComplete 
        {
            get { return isComplete; }
            set { isComplete = value; }
        }


        public  Guid Id
        {
            get { return id; }
            // Writing Id always throws because the backing field is readonly; the value is fixed
            // by the constructor.
            set { throw new NotSupportedException(); }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public RemoteObjectType ObjectType
        {
            get { return RemoteObjectType.Release; }
        }
    }
}
