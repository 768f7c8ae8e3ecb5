/*
 * Release models one version of a document: its identity, sequence, author and deleter peers,
 * dates, flags and comment, with costlier values fetched on demand through the static
 * DocumentManager in m_manager, Peer.m_manager and DbManager. A release with a non-empty
 * m_release_val_id is a validation release, and its content id, progress and completeness are
 * taken from the release it validates. GetReleaseOverlay folds completion, checkout, validation,
 * conflict, quarantine and merge state into one overlay kind and a tooltip. FullPath picks a
 * per-release temp file under the folder root's "temp" directory under a shared static lock, and
 * RemoveTemp releases it. Validate and Delete go through the manager, and file-system change
 * notices fan out asynchronously to the document, local subscribers, the manager and remote
 * listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.VirtualSpaceService;
using System.IO;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Db.Access;
using System.Reflection;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex.Remotable;
using System.Windows.Forms;
using SEInterfaces;
using SEInterfaces.Remotable;

namespace Com.EltaNex.Common.DocumentService
{
	/// <summary>
	/// Represent a Release.
	/// A release is any version of a document. It can be ReleaseHistory of a document or a temporary release.
	/// </summary>
	[Serializable]
	public sealed class Release : IRelease
	{
		#region  Attributes

        /// <summary>
        /// Set by both constructors and left out of serialization; InternalOnFSChanged casts it to
        /// RemoteDocumentService to reach remote update listeners.
        /// </summary>
        [NonSerialized]
        private readonly IRemoteDocumentService m_remote_document_service;

        /// <summary>
        /// One lock shared by every release, because FullPath chooses a name by comparing against
        /// the m_fsPath of the document's other releases and RemoveTemp clears m_fsPath; holding it
        /// keeps two releases from claiming the same temp file.
        /// </summary>
        private static readonly Object _pathLoadLock = new Object();

		private Guid m_id;
		[NonSerialized] internal Guid m_back_delta_id;
		[NonSerialized] private Guid? m_base_delta_id = null;
		[NonSerialized] private int m_progress = 0;
		/// <summary>
		/// -1 from the default constructor; the full constructor forces 0 when there is no base
		/// release.
		/// </summary>
		private int m_sequence;
		private Guid m_peer_create_id;
		private Guid m_peer_delete_id;
		private DateTime m_date_create;
		private DateTime m_date_delete;
		private bool m_early = true;
		private Guid m_document_id;
		private Guid m_base_id;
		private long m_document_size;
		/// <summary>
		/// -1 means the size has not been read yet; Size loads it from the database on first use.
		/// </summary>
		private long m_size = -1;
		/// <summary>
		/// Non-empty marks a validation release, naming the release whose content, progress and
		/// completeness it reuses.
		/// </summary>
		private Guid m_release_val_id;
		private bool m_conflict = false;
		private bool m_validated = false;
		/// <summary>
		/// Shared by all releases; every member that loads the document, merge sources or the
		/// validated release goes through it, so it must be assigned before those are used.
		/// </summary>
		[NonSerialized] internal static DocumentManager m_manager;
		/// <summary>
		/// Null means not loaded yet; MergeSource fills it lazily.
		/// </summary>
		private IList<IRelease> m_mergeSource;
		[NonSerialized] private volatile bool m_iscomplete = false;
		[NonSerialized] private volatile RelCharact m_characteristics = RelCharact.None;
		/// <summary>
		/// Empty means no temp file has been chosen; FullPath fills it and RemoveTemp resets it.
		/// </summary>
		[NonSerialized] internal string m_fsPath = string.Empty;
		[NonSerialized] private FSEventHelper m_fsEventHelper = null;
		private string m_comment;
		private string m_signature;
		private bool m_quarantine;

		#endregion


        #region  Constructors
        /// <summary>
        /// Deletion date starts at TimeManager.MinInvalid, the sentinel IsDeleted reads as "not
        /// deleted".
        /// </summary>
        public Release()
		{
			m_date_create = TimeManager.Now;
			m_date_delete = TimeManager.MinInvalid;
			m_sequence = -1;

            m_remote_document_service = RemoteDocumentService.Get();
		}

		/// <summary>
		/// Rebuilds a release from stored values; sequence becomes 0 when brid is Guid.Empty, so
		/// seq 5 with no base release is stored as 0.
		/// </summary>
		public Release(Guid id, int seq, Guid pcid, Guid pdid, DateTime dc, DateTime dd, bool e, Guid did, Guid brid, Guid pvid, string c, string s, bool q, bool co, bool v)
		{
			m_id = id;
			m_sequence = brid == Guid.Empty ? 0 : seq;
			m_peer_create_id = pcid;
			m_peer_delete_id = pdid;
			m_date_create = dc;
			m_date_delete = dd;
			m_early = e;
			m_document_id = did;
			m_base_id = brid;
			m_release_val_id = pvid;
			m_comment = StringUtilities.Genuine(c);
			m_signature = s;
			m_quarantine = q;
			m_conflict = co;
			m_validated = v;

            m_remote_document_service = RemoteDocumentService.Get();
		}

		
		#endregion


		public string MergeResume
		{
			get
			{
                // Returns an empty string when there are no merge sources; otherwise a heading
                // (validated or merge, depending on quarantine) and one "\tauthor - (Version n)"
                // line per source, with a deleted mark when needed.
                StringBuilder sb = new StringBuilder();
                try
                {
                    IList<IRelease> merges = this.MergeSource;
                    if (merges != null && merges.Count > 0)
                    {
                        if (IsQuarantine)
                            sb.Append("\n\n").AppendLine(LocalizedString.Get("Label.ValidatedRelease"));
                        else
                            sb.Append("\n\n").AppendLine(LocalizedString.Get("Label.MergeSource"));
                        foreach (IRelease r in merges)
                            sb.AppendFormat("\t{0} - ({1} {2}{3})\n", r.Author == null ? "??" : r.Author.Name, LocalizedString.Get("Column.Version"), r.Sequence, r.IsDeleted ? " " +LocalizedString.Get("Version.Deleted") : "");
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the partial text is replaced by the exception text, so the
                    // tooltip still shows something.
                    sb.Remove(0, sb.Length);
                    sb.Append(ex.ToString());
                }
                // The leading "\n\n" separates this block from the comment in ToolTip; trailing
                // newlines are trimmed.
                return sb.ToString().TrimEnd(new char[] { '\n' });
			}
		}

        public string ToolTip
        {
            get
            {
                // Comment followed by the merge summary, prefixed with a starred partial-index
                // notice when that characteristic is set.
                string tip = this.Comment + this.MergeResume;
                if(((RelCharact)this.Characteristics & RelCharact.PartialIndexing) == RelCharact.PartialIndexing)
                    tip = "*" + LocalizedString.Get("Message.PartialIndex") + "\n\n" + tip;
                return tip;
            }
        }

        public Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public Guid BackwardDeltaId
        {
            get { return m_back_delta_id; }
            set { m_back_delta_id = value; }
        }

		public bool IsRead
		{
			get
			{
				// Read unless the Unread flag is set; the setter toggles only that flag and leaves
				// the others.
				if ((this.Characteristics & RelCharact.Unread) == RelCharact.Unread)
					return false;

				return true;
			}
			set
			{
				if (value)
					// unset characteristic "Unread"
					Characteristics &= ~RelCharact.Unread;
				else
					// set characteristic "Unread"
					Characteristics |= RelCharact.Unread;
			}
		}

		/// <summary>
		/// On écriture : uniquement pour les releases de validation
		/// On lecture : on peut spécifier la progression d'une release
		/// </summary>
		public int Progress
		{
			// A validation release reports the progress of the release it validates, or 0 when
			// that release cannot be found.
			get
			{
				// c'est un release de validation ?
				if(m_release_val_id == Guid.Empty)
					return m_progress;
				else
				{
					IRelease wait = ReleaseValidated;
					if(wait != null)
						return wait.Progress;
					return 0;
				}
			}
			set 
			{
				// Progress can only be stored on a normal release; writing it on a validation
				// release throws.
				if(m_release_val_id == Guid.Empty)
					m_progress = value;
				else
					throw new InvalidOperationException("cannot_write_progress_to_val_release");
			}
		}

		public int Sequence
		{
			get { return m_sequence; }
			set { m_sequence = value; }
		}

		public Guid DocumentId
		{
			get { return m_document_id; }
			set { m_document_id = value; }
		}

		public long DocumentSize
		{
			get { return m_document_size; }
			set { m_document_size = value; }
		}

		public Guid BaseReleaseId
		{
			get { return m_base_id; }
			set { m_base_id = value; }
		}

		public Guid ReleaseContentId
		{
			// Id whose stored content this release uses: the validated release's id for a
			// validation release, otherwise its own.
			get 
			{
				if(m_release_val_id != Guid.Empty)
					return m_release_val_id;
				return m_id;
			}
		}

		public Guid ReleaseValidateId
		{
			get { return m_release_val_id; }
			set { m_release_val_id = value; }
		}

		public IRelease ReleaseValidated
		{
			get 
			{
				// Looked up through the manager on every access, not cached.
				if(m_release_val_id != Guid.Empty)
					return m_manager.FindRelease(m_release_val_id);
				return null; 
			}
		}

		public IList<IRelease> MergeSource
		{
			get
			{
				// Loaded once, but reloaded on every access while the Invalid flag is set and the
				// cached list has at most one entry, so an incomplete list is refreshed; a null
				// result is also retried next time.
				if (m_mergeSource == null)
					m_mergeSource = Release.m_manager.LoadMergeSource(this);
				if ((this.Characteristics & RelCharact.Invalid) == RelCharact.Invalid && m_mergeSource != null && m_mergeSource.Count <= 1)
					m_mergeSource = Release.m_manager.LoadMergeSource(this);
				return m_mergeSource;
			}
			internal set
			{
				m_mergeSource = value ;
			}
		}

		public Guid AuthorId
		{
			get { return m_peer_create_id; }
			set { m_peer_create_id = value; }
		}

		public IPeer Author
		{
			// Loaded through the peer manager on each access; callers here treat a null result as
			// an unknown author.
			get { return Peer.m_manager.LoadPeerById(m_peer_create_id); }
		}
		
		public Guid ModifierId
		{
			get { return m_peer_delete_id; }
			set { m_peer_delete_id = value; }
		}

		public IPeer Modifier
		{
			get { return Peer.m_manager.LoadPeerById(m_peer_delete_id); }
		}

		public string Comment
		{
			get { return m_comment; }
			set { m_comment = value; }
		}

		public string Signature
		{
			get { 
                // Read from the stored content by release id on each access, unlike
                // DocumentSignature, which is the field kept on the release.
                return DbManager.GetContentSignature(null, this.m_id);
			}
		}

		public string DocumentSignature
		{
			get { return m_signature; }
			set { m_signature = value; }
		}

		public bool IsQuarantine
		{
			get { return m_quarantine; }
			set { m_quarantine = value; }
		}

		public bool IsInConflict
		{
			get { return m_conflict; }
			set {
				// Keeps the Final characteristic in step with the conflict state: setting conflict
				// adds Final, clearing it removes Final.
				m_conflict = value;
				
				// remove charateristic "Final"
				if (!m_conflict && (m_characteristics & RelCharact.Final) == RelCharact.Final)
					m_characteristics &= ~RelCharact.Final;
				// set characteristic "Final"
				else if (m_conflict && (m_characteristics & RelCharact.Final) == RelCharact.None)
					m_characteristics |= RelCharact.Final;
			}
		}

		public bool IsValidated
		{
			get { return m_validated; }
			set { m_validated = value; }
		}

		public bool IsComplete
		{
			get {
                try
                {
					// A validation release is complete only when the release it validates is found
					// and complete.
					if(m_release_val_id != Guid.Empty)
                    {
                        IRelease rv = this.ReleaseValidated;
						return rv != null && rv.IsComplete;
                    }
                    return m_iscomplete;
                }
                catch (NullReferenceException ex)
                {
                    // A NullReferenceException anywhere in this check is traced and reported as
                    // complete.
                    System.Diagnostics.Trace.WriteLine(string.Format("(!)> release complete v={1}, id={2} : {0}", ex, Sequence, Id));
                    return true;
                }
            }
			set { m_iscomplete = value; }
		}

        public OverlayReleaseType GetReleaseOverlay(out string tooltip)
        {
            // Order of precedence: incomplete, checked out, validated, in conflict, quarantine,
            // merged, then sequence 0 as quarantine. For example a complete, not checked-out,
            // unvalidated conflicting release with two merge sources yields
            // InConflictQuarantineResolution.
            tooltip = this.ToolTip;

            OverlayReleaseType ret;
            // Shows no overlay while the release is still being received, unless its progress has
            // already reached 100.
            if (!this.IsComplete && this.Progress != 100)
            {
                ret = OverlayReleaseType.None;
            }
            else if(this.Document.IsCheckedOutRelease(this.Id) != null)
            {
                ret = this.IsInConflict && !this.IsValidated ? OverlayReleaseType.CheckOutConflict : OverlayReleaseType.CheckOut;
                // Asked a second time to read the peer holding the checkout for the tooltip.
                CheckOut checkout = this.Document.IsCheckedOutRelease(this.m_id);
                tooltip += "(" + LocalizedString.Get("Label.ChkOutBy") + " " + checkout.Peer.Name + ")";
            }
            else if (this.IsValidated)
                ret = this.IsInConflict ? OverlayReleaseType.ValidatedConflict : OverlayReleaseType.Validated;
            else if (this.IsInConflict)
            {
                ret = OverlayReleaseType.InConflict;
                if(this.MergeSource != null && this.MergeSource.Count > 0)
                    ret = OverlayReleaseType.InConflictQuarantineResolution;
            }
            else if (this.IsQuarantine)
                ret = OverlayReleaseType.Quarantine;
            else if (this.MergeSource != null && this.MergeSource.Count > 0)
                ret = OverlayReleaseType.Merged;
            else
            {
                if (this.Sequence == 0)
                    ret = OverlayReleaseType.Quarantine;
                else
                    ret = OverlayReleaseType.Normal;
            }

            // For a conflicting release, lists every other release of the document returned by
            // CheckConflict that is still in conflict, unvalidated and not deleted.
            if (this.IsInConflict)
            {
                StringBuilder sb = new StringBuilder(tooltip);
                List<IRelease> releases = new List<IRelease>();
                if (this.Document.CheckConflict(releases))
                {
                    sb.Append("\n\n").Append(LocalizedString.Get("Label.ReleaseInConflictWith"));
                    foreach (IRelease rel in releases)
                    {
                        if (rel != null && rel.Id != this.Id && rel.IsInConflict && !rel.IsValidated && !rel.IsDeleted)
                        {
                            sb.AppendFormat("\n\t*{0} ({3} {1} - {2})", rel.Author == null ? "??" : rel.Author.Name, rel.Sequence, rel.DateCreate, LocalizedString.Get("Column.Version"));
                        }
                    }
                }
                tooltip = sb.ToString();
            }

            return ret;
        }

		/// <summary>
        /// Full path of the temporary release on the disk.
        /// On dépose temporairement les documents dans le dossier temporaire afin de :
        ///  - leur éviter de se faire polluer par le moteur d'indexation interne à File System
        ///  - de leur permetter d'être editer par un logiciel extérieur
        ///  - d'être edité sans huseurs de fichier
		/// </summary>
        public string FullPath
        {
            get
            {
                // Null when the document cannot be loaded.
                if (this.Document == null)
                    return null;

                lock (_pathLoadLock)
                {
                    // Recomputed when no path is set or the chosen file has disappeared from disk.
                    if (m_fsPath == String.Empty || !File.Exists(m_fsPath))
                    {
                        string path = Path.Combine(Folder.m_manager.RootPath, "temp");
                        // Name is the document name with the sequence before the extension, e.g.
                        // "report.docx" at sequence 3 gives root/temp/report.3.docx.
                        m_fsPath = Path.Combine(path, Path.GetFileNameWithoutExtension(this.Document.Name) + "." + m_sequence + Path.GetExtension(this.Document.Name));

                        int i = 2;
                        string file = m_fsPath;
                        bool free = IsTempPathFree(file, 1);
                        // Loops while the candidate exists on disk or another release of the
                        // document claims it. An unclaimed leftover file is opened exclusively to
                        // prove nothing holds it, then deleted and its name reused; other
                        // exceptions leave the getter.
                        while (File.Exists(file) || !free)
                        {
                            if (free)
                            {
                                try
                                {
                                    FileHelper.SetReadWrite(file);

                                    using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                                    {
                                    }

                                    FileHelper.SecureFileDelete(file);

                                    break;
                                }
                                catch (FileNotFoundException)
                                {
                                    break;
                                }
                            }

                            // Next candidate inserts a counter before the extension:
                            // report.3.(2).docx, then report.3.(3).docx, and so on.
                            file = Path.ChangeExtension(m_fsPath,
                                                        "(" + i + ")" + Path.GetExtension(this.Document.Name));
                            ++i;

                            free = IsTempPathFree(file, 1);
                        }
                        m_fsPath = file;
                    }
                    return m_fsPath;
                }
            }
        }

        private bool IsTempPathFree(string path, int retry)
        {
            // True when no other release in the document history holds path as its temp path. On
            // an exception it retries retry more times, and once retries run out it treats the
            // path as free; with retry 1 there is one retry.
            bool ret = true;
            try
            {
                foreach (Release r in Document.ReleaseHistory)
                {
                    if (r != this && r.m_fsPath == path)
                        return false;
                }
                ret = true;
            }
            catch
            {
                if (retry > 0)
                    ret = IsTempPathFree(path, --retry);
            } // getting all releases is much too slow, we'll work too much to do it again if it failed
            return ret;
        }

		public string SEFullPath
		{
			get { return this.Document == null ? null : Document.SEFullPath; }
		}

		public RelCharact Characteristics
		{
			get { return m_characteristics; }
			set { m_characteristics = value; }
		}

        #region IFSChangable Members

        private FSEventHelper GetEventHelper()
        {
            // CompareExchange lets concurrent first callers race safely: one helper is kept, and a
            // losing instance is dropped.
            if (m_fsEventHelper == null) Interlocked.CompareExchange(ref m_fsEventHelper, new FSEventHelper(), null);
            return m_fsEventHelper;
        }
        public event FSChangedHandler FSChanged
        {
            add { GetEventHelper().FSChanged += value; }
            remove { GetEventHelper().FSChanged -= value; }
        }

        public void OnFSChanged(FSChangedArgs args)
        {
            // Runs the notification on a thread-pool thread through delegate BeginInvoke and
            // returns at once; nothing waits for it or observes its exceptions.
            MethodInvoker mi = delegate
            {
                InternalOnFSChanged(args);
            };
            mi.BeginInvoke(null, null);
        }

        private void InternalOnFSChanged(FSChangedArgs args)
        {
            // Order: the document first, then this release's own subscribers, the manager's change
            // event, and finally remote listeners, which receive a remote copy under the key
            // "release".
            if (this.Document == null)
                return;

            ((IFSChangable)this.Document).OnFSChanged(args);
            GetEventHelper().OnFSChanged(this, args);
            m_manager.ReleasedChangedInvoke(this);

            RemoteDocumentService remoteService = (RemoteDocumentService)m_remote_document_service;
            if (remoteService.HasUpdateListeners)
            {
                var d = new Dictionary<string, Object>();
                d.Add("release", RemoteConverter.ToRemoteRelease(this));
                remoteService.UpdateListeners(RemoteFSEventType.UrlUpdate, d);
            }
        }

		#endregion

		#region IEquatable<IRelease> Members

		public bool Equals(IRelease other)
		{
			if (other == null) 
				return false;

			// Equality is by id alone; sequence, dates and flags are ignored.
			return this.m_id == other.Id;
		}
		#endregion
		#region IFSObject Members

		public DateTime DateCreate
		{
			get { return m_date_create; }
			set { m_date_create = value; }
		}

		public DateTime DateUpdate
		{
			// Releases carry no update date; MinValue is always returned.
			get { return DateTime.MinValue; }
		}

		public DateTime DateDelete
		{
			get { return m_date_delete; }
			set { m_date_delete = value; }
		}

		public bool IsDeleted
		{
			// Deleted means any deletion date other than the MinInvalid sentinel.
			get { return m_date_delete != TimeManager.MinInvalid; }
		}

		public bool IsEarly
		{
			get { return m_early; }
			set { m_early = value; }
		}

		public IDocument Document
		{
			// Loaded through the manager on each access, so members that call Document several
			// times repeat the lookup.
			get { return m_manager.LoadDocumentById(m_document_id); }
		}

		public Com.EltaNex.Common.GroupService.IGroup MyGroup
		{
			get { return this.Document == null ? null : this.Document.Group; }
		}

		#endregion

		#region ISCSObject Members
        
		public string Name
		{
			// Falls back to the release id as text when the document cannot be loaded; the setter
			// renames the document itself.
			get { return this.Document == null ? m_id.ToString() : this.Document.Name; }
			set { this.Document.Name = value; }
		}

		#endregion

		public long Size
		{			
			get {
				// Double-checked lock so the database is asked at most once; the setter ignores
				// negative values, so the unread marker cannot be written back.
				if (m_size < 0)
					lock (this)
						if (m_size < 0)
                            m_size = DbManager.GetContentSize(null, this.m_id);
				return m_size;
			}
			internal set { lock (this) if (value >= 0) m_size = value; }
		}

		public Guid BaseDeltaId
		{
			// Guid.Empty when never set.
			get { return m_base_delta_id.GetValueOrDefault(); }
			set { m_base_delta_id = value; }
		}

		/// <summary>
		/// erase temporary file of this release
		/// </summary>
		internal void RemoveTemp()
		{
			// The path is taken and cleared under the shared lock, so the next FullPath call picks
			// a fresh name; the file is deleted outside the lock, and failures are only traced.
			string file;
			lock(_pathLoadLock)
			{
				file = m_fsPath;
				if(String.IsNullOrEmpty(m_fsPath))
					return;
				m_fsPath = String.Empty;
			}
            try
            {
                if (File.Exists(file))
                {
                    FileHelper.SetReadWrite(file);
                    FileHelper.SecureFileDelete(file);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("CntDelTmpRel: {0}", e));
            }
		}


        #region Methods


        /// <summary>
        /// Validate a release.
        /// It creates a new release, where this release will be the base :
        /// new release do not require any merge
        /// </summary>
        public void Validate()
        {
            // Locks the document instance. If its current release is in conflict and unvalidated,
            // every such release is validated and the highest-sequence one becomes the base. A new
            // release with a fresh id and sequence base+1 then reuses this release's content.
            // Example: conflicting releases 4 and 5 are both validated, and the new release is 6
            // based on 5.
            IDocument doc = this.Document ;
            lock (doc)
            {
                IRelease rel = doc.Release;
                if (rel.IsInConflict && !rel.IsValidated)
                {
                    //On trouve la version la plus haute
                    //On valide toutes les releases "en branches"
                    List<Guid> conflictReleases = new List<Guid>();
                    foreach (IRelease r in doc.ReleaseHistory)
                    {
                        if (r.IsInConflict && !r.IsValidated)
                        {
                            conflictReleases.Add(r.Id);
                            if (r.Sequence > rel.Sequence)
                                rel = r;
                        }
                    }
                    foreach (Guid r in conflictReleases)
                        m_manager.Validate(doc.GroupId, this.m_document_id, r, Global.Data.PeerId);
                }
                m_manager.ReuseRelease(
                    this.Document.GroupId,
                    m_document_id,
                    rel.Id,
                    this.ReleaseContentId,
                    Guid.NewGuid(),
                    rel.Sequence + 1,
                    m_document_size,
                    m_signature,
                    Global.Data.PeerId);
            }
		}

		/// <summary>
		/// Marque une release comme supprimée :
		/// positionne la date de suppression à la date actuelle.
		/// </summary>
		public void Delete()
		{
            // Deleting needs both Write and Get rights on the document.
            Permission perm = PermissionManager.GetPermission(m_document_id, SEObjectTypes.Document, Global.Data.PeerId);

            if (!perm.hasPerm(RightEnum.Write) || !perm.hasPerm(RightEnum.Get))
                throw new Exception(LocalizedString.Get("DeleteFolderStart", string.Empty));

            // Refused while any non-deleted release validates this one, since that release shares
            // this release's content.
            foreach (IRelease r in this.Document.ReleaseHistory)
            {
                if (r.ReleaseValidateId == this.Id && !r.IsDeleted)
                    throw new Exception(
                    LocalizedString.Get("Error.ReleaseValidatedBase", r.Sequence, r.Author != null ? r.Author.Name : string.Empty));
            }

            IDocument doc = this.Document;
            // The deletion time, the deleter and a signature built from the local peer, time,
            // group, document and release ids travel in the payload; the manager performs the
            // deletion and no field here is changed.
            DateTime date = TimeManager.Now;
            var d = new Dictionary<string, object>();
            d.Add("release", this);
            d.Add("deletor", Global.Data.PeerId);
            d.Add("t", date.Ticks);
            d.Add("sign", DocumentManager.CreateSign(
                                    Peer.m_manager.Local,
                                    date,
                                    doc.GroupId,
                                    doc.Id,
                                    m_id,
                                    Global.Data.PeerId));
            m_manager.DeleteRelease(doc.GroupId, doc.Id, d);
		}

        public Guid DeletorId
        {
            get { return m_peer_delete_id; }
        }

        /// <summary>
        /// A release is removed for good by its deletion (its content goes with it on every peer).
        /// </summary>
        public void Destroy()
        {
            // Same path and checks as Delete.
            Delete();
        }

        /// <summary>
        /// Marque une release comme non supprimée :
        /// met la date de suppression à "infinity", pour noter qu'il n'y a pas de suppression planifiée.
        /// </summary>
        public void Undelete()
        {
            // Needs only Read rights, and resets the deletion date on this object alone without
            // going through the manager.
            Permission perm = PermissionManager.GetPermission(m_document_id, SEObjectTypes.Document, Global.Data.PeerId);

            if (!perm.hasPerm(RightEnum.Read))
                throw new Exception("No.Write.Read");

            this.m_date_delete = TimeManager.MinInvalid;
        }
		#endregion

		public static IComparer<IRelease> GetComparer()
		{
			// Creates the single shared comparer on first use under a lock on the type.
			lock(typeof(Release))
			{
				if (m_comparer == null)
					m_comparer = new ReleaseComparer();
				return m_comparer;
			}
		}

		private static IComparer<IRelease> m_comparer = null;
	}

	internal class ReleaseComparer : IComparer<IRelease>
	{
		#region IComparer<IRelease> Members
		public int Compare(IRelease r1, IRelease r2)
		{
			// Null sorts before any release, and two nulls are equal.
			if (r1 == null || r2 == null)
			{
				if (r1 == null && r2 == null)
					return 0;
				else if (r1 == null)
					return -1;
				else
					return 1;
			}
			// Orders by sequence, with ties broken by creation date; two releases at sequence 3
			// come out earliest-created first.
			int comp = r1.Sequence - r2.Sequence;
			if (comp == 0)
				comp = r1.DateCreate.CompareTo(r2.DateCreate);
			return comp;
		}

		#endregion
	}
}
