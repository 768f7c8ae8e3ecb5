/*
 * Captures a document as a serializable value object. The constructor reads every value it needs
 * from an IDocument once, together with a Permission supplied by the caller, and stores them in
 * fields; afterwards the object holds no reference to the source document. Identity, paths, dates,
 * size and version stay writable through setters. The overlay, tooltip, progress, checkout and
 * conflict flags and the global progress text are fixed at construction and can only be read. The
 * checkout id is not carried over, so CheckOutId throws when read.
 */
using System;
using SEInterfaces;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    /// <summary>
    /// Represents a remote document that is shared by multiple machines or classes.
    /// </summary>
    [Serializable()]
    #region RemoteDocument
    public class RemoteDocument :
        IRemoteDocument
    {
        #region Fields

        private DocCharact characteristics;
        private RemoteObjectType objectType;
        private string name;
        private Guid id;

        private string seFullPath;
        private string fullPath;
        private DateTime dateDelete;
        private DateTime dateUpdate;
        private DateTime dateCreate;
        private Guid modifierId;
        private Guid authorId;
        private bool isDeleted;

        private Guid folderId;
        private Guid groupId;
        private long size;
        private int version;

        // Computes this once
        private readonly OverlayDocumentType iconOverlayType;
        /// <summary>
        /// Written through the out parameter of GetDocumentOverlay in the constructor, so it always
        /// comes from the same call as iconOverlayType.
        /// </summary>
        private readonly string toolTips;
        private readonly bool isComplete;
        private readonly int progress;
        private readonly Guid releaseId;
        private readonly bool isCheckedOut;
        private readonly bool isCheckOutForced;
        private readonly bool isLocalCheckOut;
        private readonly bool isInConflict;
        /// <summary>
        /// Unlike the neighbouring fields it is not readonly. It is set first from the constructor
        /// argument and can later be replaced through the Permission setter.
        /// </summary>
        private Permission permisson;

        /// <summary>
        /// Holds either the formatted progress text built in the constructor or an empty string, so
        /// it is not null once constructed.
        /// </summary>
        private readonly string globalProgress;

        public string GlobalProgress
        {
            get { return globalProgress; }
        }

        public bool IsLocalCheckOut
        {
            get { return isLocalCheckOut; }
        }

        #endregion // Fields

        #region Constructor


        /// <summary>
        /// Copies the document's values into this snapshot. The document is dereferenced
        /// immediately, so it must not be null. The permission is stored before any document member
        /// is read.
        /// </summary>
        public RemoteDocument(IDocument document, Permission perm)
        {
            // permission first
            permisson = perm;

            // id is written directly, while the following values go through their property
            // setters. Those setters only store the value, so the effect is the same.
            id = document.Id;
            Name = document.Name;
            SEFullPath = document.SEFullPath;
            Size = document.Size;
            Version = document.Version;
            AuthorId = document.AuthorId;
            DateCreate = document.DateCreate;
            DateDelete = document.DateDelete;
            DateUpdate = document.DateUpdate;
            FolderId = document.FolderId;
            FullPath = document.FullPath;
            IsDeleted = document.IsDeleted;
            GroupId = document.GroupId;
            releaseId = document.ReleaseId;
            isCheckedOut = document.IsCheckedOut;
            characteristics = document.Characteristics;
            modifierId = document.ModifierId;
            // A readonly field may be passed as an out argument inside the constructor, which lets
            // one call fill both the overlay type and its tooltip.
            iconOverlayType = document.GetDocumentOverlay(out toolTips);
            isComplete = document.IsComplete;
            progress = document.Progress;
            isCheckOutForced = document.IsCheckOutForced;
            // The peer query runs only for a checked-out document; otherwise isLocalCheckOut stays
            // false. Guid.Empty is passed as the peer id as it stands.
            isLocalCheckOut = false;
            if (isCheckedOut)
            {
                isLocalCheckOut = document.IsCheckOutByPeer(Guid.Empty);
            }
            isInConflict = document.IsInConflict;
            // The progress text is built only when the global state is not complete and its
            // Progress is not 100. For example, Progress 40, CompletedReleases 2 and Count 5 give
            // "[40%] [2/5]". If either condition fails, the text is empty.
            GlobalProgressState gState = document.GetGlobalProgressState();
            if (!gState.IsComplete && gState.Progress != 100)
            {
                globalProgress = string.Format("[{0}%] [{1}/{2}]", gState.Progress, gState.CompletedReleases, gState.Count);
            }
            else
                globalProgress = string.Empty;
        }


        #endregion // Constructor
        #region Properties
        public DocCharact Characteristics
        {
            get { return characteristics; }
            set { characteristics = value; }
        }

        public bool IsInConflict
        {
            get { return isInConflict; }
        }

        /// <summary>
        /// The checkout id is not copied from the document, so reading this always throws
        /// NotSupportedException; IsCheckedOut and IsLocalCheckOut carry the checkout state
        /// instead.
        /// </summary>
        public Guid CheckOutId
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsCheckOutForced
        {
            get { return isCheckOutForced; }
        }

        
        public bool IsCheckedOut
        {
            get { return isCheckedOut; }
        }

        public Guid ReleaseId
        {
            get { return releaseId; }
        }

        public int Progress
        {
            get { return progress; }
        }

        public bool IsComplete
        {
            get { return isComplete; }
        }

        public string ToolTips
        {
            get { return toolTips; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public long Size
        {
            get { return size; }
            set { size = value; }
        }
        public Guid GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        public Guid FolderId
        {
            get { return folderId; }
            set { folderId = value; }
        }
        public bool IsDeleted
        {
            get { return isDeleted; }
            set { isDeleted = value; }
        }
        public OverlayDocumentType IconOverlayType
        {
            get { return iconOverlayType; }
        }
        public Permission Permission
        {
            get { return permisson; }
            set { permisson = value; }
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
        public DateTime DateUpdate
        {
            get { return dateUpdate; }
            set { dateUpdate = value; }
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
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// The constructor never assigns objectType, so it holds the enum's default value until a
        /// caller sets it. The other remote types instead return a fixed ObjectType.
        /// </summary>
        public RemoteObjectType ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        #endregion // Properties
    }

    #endregion
}
