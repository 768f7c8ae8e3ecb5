/*
 * Represents one shared document and forwards almost every operation to a single static
 * DocumentManager, which all instances share and which must be assigned before any member that
 * calls AssertState is used. Persistent metadata lives in serializable fields, while check-outs,
 * the release history and the event helper are loaded or created lazily and guarded by locking on
 * the document itself. Check-out, check-in, copy, move, delete and permission changes call the
 * manager for the local store first and then its Remote counterparts. Disk copies are located
 * through FullPath, compared by MD5 signature and written read-only. Changes are reported by
 * OnFSChanged on a background thread to local handlers, the manager and any remote listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;

using Com.EltaNex.Common;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.CalneDex.Remotable;
using Com.EltaNex.Common.Localization;
using System.Diagnostics;
using Com.EltaNex.Common.CalneDex;

namespace Com.EltaNex.Common.DocumentService
{
    /// <summary>
    /// Cette classe décrit un document SE.
    /// </summary>
    [Serializable()]
    internal sealed class Document : IDocument, IFSObject, IFSChangable, ISEObject
    {
        //-----------------------------------------------------------------------
        // Struct, Enum, Subclasses
        //-----------------------------------------------------------------------
        // Données persistantes.
        internal const int MAX_PIECE_SIZE = // about 128K
            1024 //k-bytes
            * 128;
        /// <summary>
        /// Serialized identity and metadata; m_release_id names the release that Release and
        /// GetLatestRelease resolve, and m_id is left at Guid.Empty by the constructor until Id is
        /// set.
        /// </summary>
        Guid m_id;
        int m_version;
        Guid m_group_id;
        Guid m_folder_id;
        Guid m_author_id;
        Guid m_modifier_id;
        Guid m_release_id;
        String m_name;
        long m_size;
        String m_description;

        /// <summary>
        /// While true, FullPath does not rebuild the path, IsInSEFolder answers true and no remote
        /// listeners are notified of changes.
        /// </summary>
        private bool m_early = true;

        /// <summary>
        /// "-" is the placeholder IsDiskDocSync treats as no signature, so a new document never
        /// matches its disk copy.
        /// </summary>
        string m_signature = "-";
        DateTime m_date_create;
        DateTime m_date_update;
        DateTime m_date_delete;
        /// <summary>
        /// Volatile because IsComplete can be set and read from the background threads that
        /// OnFSChanged uses.
        /// </summary>
        volatile bool m_complete;
        bool m_forced;
        Guid m_peer_checkout_id;
        Guid m_checkout_release_id;
        Guid m_deletor_id;

        #region utilisation dans le transfer/synchro

        string m_fs_path = "";
        /// <summary>
        /// One manager shared by every Document instance; it is static, so serialization never
        /// carries it.
        /// </summary>
        [NonSerialized]
        internal static DocumentManager m_manager ;

        //GroupId = 1 file = bit 0
        //IsRead = 0 = bit 2
        //Match = 0 = bit 3
        // first 3 bytes are used in DocumentManager, 4 bytes remaining
        [NonSerialized]
        DocCharact m_characteristics = 0;

        #endregion utilisation dans le transfer/synchro

        // Données dynamiques.
        [NonSerialized]
        List<IRelease> m_release_list;
        /// <summary>
        /// Loaded on first use by CheckOuts and then kept for the life of this instance.
        /// </summary>
        [NonSerialized]
        List<CheckOut> m_checkouts = null;
        /// <summary>
        /// Created on demand by GetEventHelper so serialized copies need none until a handler is
        /// added or an event is raised.
        /// </summary>
        [NonSerialized]
        FSEventHelper m_fsEventHelper = null;
        /// <summary>
        /// Percentage shown in the sync tooltip of GetDocumentOverlay; it is stored as given and
        /// never derived from the releases.
        /// </summary>
        [NonSerialized]
        int progress ;
        /// <summary>
        /// Fails through Assert.State when the shared manager is not set; called first by members
        /// that reach m_manager.
        /// </summary>
        public static void AssertState()
        {
            Assert.State( m_manager, "m_manager");
        }

        /// <summary>
        /// document not loaded/sync from DB
        /// </summary>
        public Document()
            : base()
        {
            // Defaults for a document not yet filled from storage: no group, folder, author or
            // release, placeholder name and description, and a delete date of MinInvalid so
            // IsDeleted is false.
            m_release_id    = Guid.Empty;
            m_group_id      = Guid.Empty;
            m_folder_id     = Guid.Empty;
            m_author_id     = Guid.Empty;
            m_modifier_id   = Guid.Empty;
            m_name          = Data.NONAME;
            m_description   = Data.NODESCRIPTION;
            m_date_create   = TimeManager.Now;
            m_date_update   = TimeManager.Now;
            m_date_delete   = TimeManager.MinInvalid;
            m_complete      = false;
            m_early         = true;
            m_peer_checkout_id = Guid.Empty;
            m_version = 0;
        }


        public Guid Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public Guid ReleaseId
        {
            get { return m_release_id; }
            set { m_release_id = value; }
        }

        public int Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        public Guid GroupId
        {
            get { return m_group_id; }
            set { m_group_id = value; }
        }


        public Guid FolderId
        {
            get { return m_folder_id; }
            set { m_folder_id = value; }
        }

        public Guid AuthorId
        {
            get { return m_author_id; }
            set { m_author_id = value; }
        }

        public Guid ModifierId
        {
            get { return m_modifier_id; }
            set { m_modifier_id = value; }
        }

        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public IRelease Release
        {
            // Not cached: each read asks the manager to find or create the release for
            // m_release_id, so it follows changes to ReleaseId at once.
            get { return m_manager.FindOrCreateRelease(m_release_id); }

        }

        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public String Signature
        {
            get { return m_signature; }
            set { m_signature = value; }
        }
        
        public String Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public DateTime DateCreate
        {
            get { return m_date_create; }
            set { m_date_create = value; }
        }

        public DateTime DateUpdate
        {
            get { return m_date_update; }
            set { m_date_update = value; }
        }

        public DateTime DateDelete
        {
            get { return m_date_delete; }
            set { m_date_delete = value; }
        }

        public bool IsDeleted
        {
            // TimeManager.MinInvalid marks "not deleted"; setting true stamps the current time,
            // again on each true assignment, and setting false restores the marker.
            get { return m_date_delete != TimeManager.MinInvalid; }
            set { m_date_delete = value ? TimeManager.Now : TimeManager.MinInvalid; }
        }

        public bool IsCheckOutForced
        {
            get { return m_forced; }
            set { m_forced = value; }
        }

        public bool IsEarly
        {
            get { return m_early; }
            set { m_early = value; }
        }

        public bool IsComplete
        {
            get { return m_complete; }
            set
            {
                // Only a true assignment raises a change event, and it does so even if the value
                // was already true; the event runs asynchronously through OnFSChanged.
                m_complete = value;
                if ( value)
                    OnFSChanged( FSChangedArgs.None);
            }
        }

        public bool IsInConflict
        {
            get
            {
                // True only when the current release is marked in conflict and has not yet been
                // validated; validating it through ValidateReleaseInconflict clears this.
                IRelease r = Release; // release checked out
                return (r != null) && (r.IsInConflict && !r.IsValidated); //indeed InConflict
            }
        }

        public bool IsCheckedOut
        {
            get
            {
                // Reading CheckOuts may trigger the lazy load from the manager, so this property
                // is not free on first use.
                List<CheckOut> l = CheckOuts;
                return l != null && l.Count > 0;
            }
        }

        public bool IsCheckOutByPeer(Guid pid)
        {
            // Guid.Empty stands for the peer in Data.PeerId, so IsCheckOutByPeer(Guid.Empty) asks
            // about that peer.
            if ( pid == Guid.Empty)
                pid = Data.PeerId;
            List<CheckOut> l = CheckOuts;
            if ( l == null)
                return false;
            // Errors while walking the check-outs, such as an unresolvable Peer, are traced and
            // the method answers false rather than throwing.
            try
            {
                foreach (CheckOut co in l)
                    if (co.Peer != null && co.Peer.Id == pid)
                        return true;
            }
            catch ( Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> ICOBP: " + ex.ToString());
            } // might occur when comming from peer
            return false;
        }

        public List<CheckOut> CheckOuts
        {
            get
            {
                // Double-checked lock: the outer test skips locking once loaded, the inner one
                // stops two threads from both loading. If the manager returns null, the load is
                // retried on the next read.
                if (m_checkouts == null)
                {
                    lock (this)
                    {
                        if (m_checkouts == null)
                        {
                            m_checkouts = m_manager.LoadCheckOuts(Id);
                        }
                    }
                }
                // The cached list itself is returned, not a copy, so callers see and share the
                // same object.
                return m_checkouts;
            }
        }

        public CheckOut IsCheckedOutRelease(Guid rid)
        {
            // An empty release id matches nothing and returns before check-outs are loaded.
            if ( rid == Guid.Empty)
                return null;
            List<CheckOut> l = CheckOuts;
            if ( l == null)
                return null;
            // As in IsCheckOutByPeer, a failure while scanning is traced and reported as no match.
            try
            {
                foreach (CheckOut co in l)
                    if (co.Release != null && co.Release.Id == rid)
                        return co;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> ICOR: " + ex.ToString());
            } // might occur when comming from peer
            return null;
        }

        /// <summary>
        /// Current Group of document
        /// </summary>
        public IGroup Group
        {
            get
            {
                // Resolved through the manager on each read from m_group_id, so changing GroupId
                // changes the result immediately.
                AssertState();
                return m_manager.GetGroup(m_group_id);
            }
        }

        /// <summary>
        /// Original Group of document
        /// </summary>
        public IGroup MyGroup
        {
            get
            {
                // Returns exactly what Group returns.
                return Group;
            }
        }

        public IFolder Folder
        {
            get
            {
                AssertState();
                // Null when the manager cannot resolve m_folder_id; FillFullPath, BuildSEFullPath
                // and IsInSEFolder all depend on this.
                return m_manager.GetFolder(m_folder_id);
            }
        }

        public IPeer Author
        {
            get
            {
                AssertState();
                // Resolved from m_author_id on each read; CopyToWithNewName uses the author's name
                // in the copy's description.
                return m_manager.GetPeer(m_author_id);
            }
        }

        public IPeer Modifier
        {
            get
            {
                AssertState();
                // Resolved from m_modifier_id through the same manager lookup as Author.
                return m_manager.GetPeer(m_modifier_id);
            }
        }
        
        /// <summary>
        /// Returns the list of all releases.
        /// The result will be ordered by increasing dates.
        /// </summary>
        public List<IRelease> ReleaseHistory
        {
            get
            {
                // The list is created before LoadReleases runs, because AddRelease ignores
                // releases while the list is null. A failed load leaves an empty list that this
                // getter never retries; ForceHistoryLoading refreshes it.
                AssertState();
                if ( m_release_list == null)
                {
                    lock (this)
                    {
                        if ( m_release_list == null)
                        {
                            m_release_list = new List<IRelease>();
                            if ( !m_manager.LoadReleases( this, true))
                                Trace.WriteLine(" !> Releases not loaded !");
                        }
                    }
                }
                // A copy is returned under the lock so callers can iterate while AddRelease or
                // AddReleases change the shared list.
                lock (this)
                    return new List<IRelease>( m_release_list);
            }
        }

        /// <summary>
        /// Loads the history if it was never loaded, otherwise asks the manager to refresh the
        /// existing list, all under the document lock.
        /// </summary>
        internal void ForceHistoryLoading()
        {
            AssertState();
            lock (this)
            {
                if ( m_release_list == null)
                {
                    m_release_list = new List<IRelease>();
                    if ( !m_manager.LoadReleases( this, true))
                        Trace.WriteLine( " !> Releases not loaded (even forced!)");
                }
                else
                {
                    m_manager.RefreshReleases( this, true);
                }
            }
        }

        public int Progress
        {
            get { return progress;}
            set { progress = value;}
        }

        /// <summary>
        /// Sums over non-deleted releases: complete ones count in full, partial ones by their
        /// Progress percentage. Example: a complete 1000-byte release and a 3000-byte one at 50%
        /// give totalSize 4000, progress size 2500, docProgress 62, two releases, one complete,
        /// isComplete false.
        /// </summary>
        public GlobalProgressState GetGlobalProgressState()
        {
            bool isComplete = true;
            long totalSize = 0;
            long totalProgressSize = 0;
            int relNum = 0;
            int relCpltNum = 0;

            // Reads ReleaseHistory, so this can trigger the first release load.
            foreach (IRelease r in ReleaseHistory)
                if (!r.IsDeleted)
                {
                    isComplete &= r.IsComplete;
                    totalSize += r.DocumentSize;
                    if (r.IsComplete)
                    {
                        totalProgressSize += r.DocumentSize;
                        ++relCpltNum;
                    }
                    else if (r.Progress > 0)
                        totalProgressSize += r.DocumentSize * r.Progress / 100;
                    ++relNum;
                }

            // With no counted releases the total is zero, and progress is reported as 100 instead
            // of dividing by zero.
            int docProgress = totalSize > 0 ? (int)((totalProgressSize * 100) / totalSize) : 100;

            GlobalProgressState gs = new GlobalProgressState(
                totalSize,
                relNum,
                docProgress,
                relCpltNum,
                totalProgressSize,
                isComplete);

            return gs;
        }

        /// <summary>
        /// Replaces each bracketed key such as "[Label.State]" with the localized string for
        /// "Label.State". Only letters and dots may appear inside the brackets, so "[x1]" is left
        /// unchanged.
        /// </summary>
        public static string FormatTootipText(string text)
        {
            Regex tags = new Regex("\\[[A-Za-z.]+\\]");
            MatchCollection mcol = tags.Matches(text);
            if (mcol != null)
            {
                String locKey;
                String locTxt;
                foreach (Match mItem in mcol)
                {
                    locKey = mItem.Value;
                    locTxt = Localization.LocalizedString.Get(locKey.TrimEnd(']').TrimStart('['));
                    // Replace swaps every occurrence of the token, so a key used twice is
                    // localized in one pass.
                    text = text.Replace( locKey, locTxt);
                }
            }
            return text;
        }


        /// <summary>
        /// Picks one overlay by priority: checked out, then unsynchronized, then in conflict, then
        /// deleted, then normal. It builds the tooltip with bracketed keys that FormatTootipText
        /// localizes at the end.
        /// </summary>
        public OverlayDocumentType GetDocumentOverlay(out string tooltips)
        {
            StringBuilder sb = new StringBuilder();
            string labelCheck = string.Empty;
            OverlayDocumentType dState;
            GlobalProgressState progState = GetGlobalProgressState();

            // Being checked out outranks every other state, so a checked-out document that is also
            // incomplete or deleted still shows a check-out overlay.
            if (IsCheckedOut)
            {
                if (IsInConflict)
                {
                    dState = OverlayDocumentType.IsCheckedOutConflict;
                    labelCheck = "Label.File.InConflict";
                }
                else if (CheckOuts.Count > 1)
                {
                    // More than one check-out without a conflict yet is shown as a conflict that
                    // is coming.
                    dState = OverlayDocumentType.IsCheckedOutConflictComing;
                    labelCheck = "ConflictComing";
                }
                else
                {
                    dState = OverlayDocumentType.IsCheckedOut;
                    labelCheck = "Label.File.Checkout";
                }
            }
            else if (!progState.IsComplete)
            {
                // Unsynchronized is decided by the aggregate state of all non-deleted releases,
                // not by IsComplete of the document itself.
                dState = OverlayDocumentType.IsUnsynced;
                labelCheck = "FileSync";
                if (IsDeleted)
                    dState = OverlayDocumentType.IsUnsyncedDeleted;
            }
            else if (IsInConflict)
            {
                dState = OverlayDocumentType.IsInConflict;
                labelCheck = "Label.File.InConflict";
            }
            else if (IsDeleted)
            {
                // The deleted state sets no label key, unlike the other states.
                dState = OverlayDocumentType.IsDeleted;
            }
            else
            {
                dState = OverlayDocumentType.IsNormal;
                labelCheck = "Label.File.Normal";
            }


            // Documents whose search index is only partial get a starred notice at the top of the
            // tooltip.
            if ((Characteristics & DocCharact.IsPartialSearchIndex) == DocCharact.IsPartialSearchIndex)
                sb.AppendFormat("{0}\n\n",
                                "(*) " +
                                LocalizedString.Get("Message.PartialIndex"));

            // Only the sync state shows a percentage, taken from the Progress property rather than
            // the computed GlobalProgressState.
            if (labelCheck == "FileSync")
                sb.AppendFormat("[Label.State] {0} ({1}%)", LocalizedString.Get(labelCheck), Progress);
            else
            {
                sb.AppendFormat("[Label.State] {0}",
                                LocalizedString.Get(labelCheck));
            }

            List<CheckOut> lco;
            if (IsCheckedOut)
            {
                sb.Append("\n\n[Label.ChkOutBy] ");
                // Any failure while listing check-out peers, such as a null Peer, appends an
                // ellipsis after the names already written.
                try
                {
                    lco = CheckOuts;
                    foreach (CheckOut co in lco)
                    {
                        sb.AppendFormat( "\n\t * {0}", co.Peer.Name);
                    }
                }
                catch
                {
                    sb.Append( "\n\t * ... ");
                }
            }

            List<IRelease> crels;
            if (IsInConflict)
            {
                sb.AppendFormat( "\n\n[Label.InConflictWith] ");
                crels = new List<IRelease>();
                // CheckConflict fills crels; releases are listed only when it returns true, and
                // validated or deleted ones are skipped.
                if (this.CheckConflict(crels))
                {
                    foreach (IRelease r in crels)
                    {
                        if (r != null && r.IsInConflict && !r.IsValidated && !r.IsDeleted)
                            sb.AppendFormat("\n        *{0}  ([Column.Version] {1} - {2})", r.Author == null ? "??" : r.Author.Name, r.Sequence, r.DateCreate);
                    }
                }
            }

            sb.AppendFormat("\n\n[Column.Comment] : {0}", this.Description);
            // Assumes Release is the concrete Release type and appends its merge summary after the
            // comment.
            sb.Append(((Release)this.Release).MergeResume);

            // Localization of the bracketed keys happens last, so keys added anywhere above are
            // resolved.
            tooltips = FormatTootipText(sb.ToString());
            return dState;

        }

        public string FullPath
        {
            get
            {
                //re-calculate path if we are early
                if (IsInSEFolder() && !IsEarly)
                    FillFullPath();
                // An empty stored path yields null rather than an empty string.
                if( !string.IsNullOrEmpty(m_fs_path))
                {
                    string fullPath = m_manager.GetRealPath(m_fs_path);
                    return fullPath;
                }
                return null;
            }
            internal set
            {
                // do not set the full path if it's null or empty and we are physically in the local se folder
                if (!String.IsNullOrEmpty(value))
                    m_fs_path = value;
                else
                {
                    // recompute it once if it's empty
                    if (String.IsNullOrEmpty(m_fs_path) || !IsInSEFolder())
                        FillFullPath();
                }
            }
        }

        /// <summary>
        /// Build the physical fullpath for this Document.
        /// </summary>
        private void FillFullPath()
        {
            //test if in the SE folder
            Folder folder = Folder as Folder;
            // The path is built only once the parent folder is resolved and no longer early;
            // otherwise it is cleared, and FullPath then returns null.
            if (folder != null && folder.IsEarly == false)
            {
                StringBuilder sb = new StringBuilder("se://");
                BuildSEFullPath(sb);
                m_fs_path = sb.ToString();
            }
            else m_fs_path = string.Empty;
        }

        /// <summary>
        /// Document fullpath on SE FileSystem.
        /// compute: se://Group_XXXX(YYYY)/Folder/.../FolderName/DocName
        ///    where XXXX is group name and YYYY is id_group
        /// </summary>
        public string SEFullPath
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                BuildSEFullPath(sb);
                return sb.ToString();
            }
        }

        /// <summary>
        /// documents flags
        /// GroupId = 1 file = bit 0
        /// IsRead = 0 = bit 2
        /// Match = 0 = bit 3
        /// first 3 bytes are used in DocumentManager, 4 bytes remaining
        /// </summary>
        public DocCharact Characteristics
        {
            // Holds bit flags; IsRead, IsStream and IsPartialSearchIndex are all read from this
            // one value.
            get { return m_characteristics; }
            set
            {
                m_characteristics = value;
            }
        }


        /// <summary>
        /// Build the SE-fullpath for this Document.
        /// compute: se://Group_XXXX(YYYY)/Folder/.../FolderName/DocName
        /// </summary>
        /// <param name="sb">StringBuilder of the result</param>
        /// <returns>true if successfull</returns>
        internal bool BuildSEFullPath(StringBuilder sb)
        {
            // Returns false without touching the builder when there is no builder or no resolvable
            // folder, so callers must check the result.
            if (sb == null)
            {
                Trace.WriteLine("CntBldSEDP");
                return false;
            }

            Folder f = this.Folder as Folder;
            if (f == null)
                return false;

            // The folder appends its own path first, then the platform directory separator and the
            // document name follow.
            f.BuildSEFullPath(sb);
            sb.Append(Path.DirectorySeparatorChar);
            sb.Append(this.Name);

            return true;
        }

        #region IFSObject
        private FSEventHelper GetEventHelper()
        {
            // CompareExchange installs a helper only if none exists, so racing threads all end up
            // using the same helper and extra instances are dropped.
            if (m_fsEventHelper == null)
                Interlocked.CompareExchange(ref m_fsEventHelper, new FSEventHelper(), null);
            return m_fsEventHelper;
        }

        public event FSChangedHandler FSChanged
        {
            // Subscriptions go through the shared helper, which is created on the first add.
            add { GetEventHelper().FSChanged += value; }
            remove { GetEventHelper().FSChanged -= value; }
        }

        public void OnFSChanged(FSChangedArgs args)
        {
            //The changed event is called from another thread to avoid deadlock.
            MethodInvoker mi = new MethodInvoker(delegate
            {
                InternalOnFSChanged(args);
            });
            // BeginInvoke runs the notification on a thread-pool thread and returns at once, so
            // handlers run after the caller has released its locks.
            mi.BeginInvoke(null, null);
        }

        private void InternalOnFSChanged(FSChangedArgs args)
        {
            // Order: local handlers first, then the manager's document-changed notification, then
            // remote listeners.
            GetEventHelper().OnFSChanged(this, args);
            m_manager.DocumentChangedInvoke(this);
            RemoteDocumentService rds = CalneDex.Remotable.RemoteDocumentService.Get() as CalneDex.Remotable.RemoteDocumentService;
            // Remote listeners are told only when the document is no longer early and the remote
            // service exists and has listeners.
            if ((this.IsEarly == false) && (rds != null) && rds.HasUpdateListeners)
            {
                Dictionary<string, object> args2 = new Dictionary<string, object>();
                args2.Add("document", CalneDex.Remotable.RemoteConverter.ToRemoteDocument(this));
                args2.Add("releaseId", this.ReleaseId);
                //Add the request in the back-thread queue.
                System.Threading.ThreadPool.QueueUserWorkItem((a)
                    => rds.UpdateListeners(RemoteFSEventType.DocumentChanged, args2));
            }
        }
        #endregion IFSObject

        // Equals() for .NET data types like Strings is compiled in each assembly
        public bool Equals(IDocument d)
        {
            // Identity is the document id alone; two instances with the same id are equal whatever
            // their other fields hold.
            Assert.Argument(d, "d");
            AssertState();
            return this.m_id == d.Id;
        }

        /// <summary>
        /// save sources merge release id with target release id
        /// must only called before check-in in conflict case
        /// </summary>
        /// <param name="releases"></param>
        public void SaveMergeSource(IList<IRelease> releases)
        {
            // Only non-null releases are collected; an empty result saves nothing.
            Trace.WriteLineIf(
                Data.DebugMode,
                string.Format("Start of source merge releases : {0}",releases.Count));
            StringBuilder sb = new StringBuilder();
            List<Guid> lstsrc = new List<Guid>();
            foreach (IRelease rel in releases)
            {
                IRelease r = rel;
                if (r != null)
                {
                    lstsrc.Add(r.Id);
                    sb.AppendFormat("{0},", r.Id);
                }
            }
            if (lstsrc.Count > 0)
            {
                Trace.WriteLineIf(Data.DebugMode, string.Format("*** sources releases = {0}", sb));
                //clear sources
                ((Release)Release).MergeSource = null;
                m_manager.SaveMergeSource(GroupId, Id, ReleaseId, lstsrc);
            }
            Trace.WriteLineIf(Data.DebugMode, string.Format("End of source merge releases "));
        }

        /// <summary>
        /// Both commit methods check the manager and hand the whole document to it; CommitLocally
        /// and CommitChanges call different manager operations.
        /// </summary>
        public void CommitLocally()
        {
            AssertState();
            m_manager.CommitLocally(this);
        }

        public void CommitChanges()
        {
            AssertState();
            m_manager.CommitChanges(this);
        }

        public void AbortChanges()
        {
            AssertState();
        }

        /// <summary>
        /// The content is always stored locally, even when empty. It is offered to peers only when
        /// it has bytes, in pieces of MAX_PIECE_SIZE, 1024 * 128 = 131072 bytes.
        /// </summary>
        public void AddContent(Stream c, String sign)
        {
            Assert.ReadStream(c);
            AssertState();
            m_manager.AddContent(m_id, sign, Guid.Empty, m_id, sign, (int)c.Length, c);
            if (c.Length > 0)
            {
                // Documents flagged IsStream are sent as flow content; all others as file content.
                DataContentType dCType = ((Characteristics & DocCharact.IsStream) == DocCharact.IsStream) ? DataContentType.FlowContent : DataContentType.FileContent;
                m_manager.AddContentRemote(m_id, m_group_id, m_id, sign, c.Length, m_folder_id, Data.PeerId, Name, Description, null, MAX_PIECE_SIZE, dCType);
            }
            // The disk copy is made read-only once stored; UndoCheckOut later makes it writable
            // again.
            if (IsEarly == false && FullPath != null)
                FileHelper.SetReadOnly(FullPath);
        }

        public void GetContent(Stream c)
        {
            Assert.WriteStream(c);
            AssertState();
        }

        /// <summary>
        /// tells if locally available doc FS is SE or traditional one, 
        /// depending on its location on disk
        /// </summary>
        /// <returns></returns>
        public bool IsInSEFolder()
        {
            if (string.IsNullOrEmpty(m_fs_path) || IsEarly) 
                return true;
            else if (this.Folder == null || this.Folder.IsEarly) // can't know yet ?
                return false;
            else
                return m_fs_path.StartsWith("se://");
        }

        /// <summary>
        /// Check whether a document is 
        /// simply renamed or moved out of Document repository
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public bool IsDiskDocSync(IRelease r = null)
        {
            // Compares the MD5 of the disk file with the document's signature, or with the given
            // release's signature when r is supplied.
            string diskSignature = GetDiskSignature();
            string docSignature = r == null ? Signature : r.DocumentSignature;
            Console.Out.WriteLine("(!)> Release signature: {0} | Disk Signature: {1}", docSignature, diskSignature);
            // A null signature or the "-" placeholder never matches, so documents without a
            // recorded signature are never considered in sync.
            return ((docSignature != null) && (docSignature.Trim() != "-") && (docSignature == diskSignature));
        }

        /// <summary>
        /// compute the file signature from filesystem
        /// </summary>
        /// <returns></returns>
        public string GetDiskSignature()
        {
            string ret = "";
            try
            {

                // We avoid a filestream exception telling that the file is used
                
                string fullPath_ = this.FullPath;
                // A missing disk copy is first written from the latest release, so a signature can
                // still be computed.
                if (!File.Exists(fullPath_))
                {
                    FileSystemManager.SaveLatestReleaseOnFS(this, true);
                }
                // Sharing ReadWrite lets the file be hashed while another program has it open.
                using (FileStream fsFile = new FileStream(fullPath_,
                                                          FileMode.Open,
                                                          FileAccess.Read,
                                                          FileShare.ReadWrite))
                {
                    ret = MD5Signature.Process(fsFile);
                    fsFile.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and an empty signature returned, which will not match a
                // recorded MD5 signature.
                Trace.WriteLine(string.Format("Error in processing signature {0}", ex));
            }
            return ret;
        }
        /// <summary>
        /// try to check out the release given (or latest if not)
        /// </summary>
        /// <param name="c"></param>
        /// <param name="rel"></param>
        /// <param name="memo"></param>

        public void CheckOut(Stream c, IRelease rel, String memo)
        {
            // Refuses when the disk copy exists and is not safe to use, before any state is
            // checked or changed.
            Assert.String(memo, "memo");
            
            if (File.Exists(FullPath) && !FileHelper.IsFileSafe(FullPath))
                throw new Exception(LocalizedString.Get("Error.FileUsedOpenLater", FullPath));
            AssertState();
            // Without an explicit release, the current one is checked out; either way it must be
            // the concrete Release type.
            Release rs = (Release)(rel ?? this.Release);
            // The local check-out is recorded before peers are told, and a change event follows
            // both.
            m_manager.CheckOut( c, m_group_id, this, rs, Data.PeerId, memo);
            m_manager.CheckOutRemote( m_group_id, m_id, Data.PeerId, rs.Id, m_version, m_date_update, memo);
            OnFSChanged(FSChangedArgs.None);
        }

        public void ValidateReleaseInconflict(string dsig)
        {
            Console.Out.WriteLine(" Validate document '{0}' -> new signature='{1}'", Name, dsig);

            // If this peer holds no check-out, r is null and nothing is validated. Once the checked-out
            // release is in conflict, every unvalidated conflicting release in the history is
            // validated, not only that one.
            IRelease r = GetReleaseICheckedOut();
            // dsig is only written to the log; the validation itself does not use it.
            if (r != null && r.IsInConflict && !r.IsValidated)
            {
                int baseseq = r.Sequence;
                List<Guid> lstRelids = new List<Guid>();
                foreach (IRelease rel in ReleaseHistory)
                {
                    if (rel.IsInConflict && !rel.IsValidated)
                    {
                        lstRelids.Add(rel.Id);
                    }
                }

                // Each collected release is validated by the manager for this group, document and
                // the peer in Data.PeerId.
                foreach (Guid relid in lstRelids)
                    m_manager.Validate(m_group_id, m_id, relid, Data.PeerId);
            }
        }

        public IRelease CheckIn(Stream c, String comment)
        {
            // Same as CheckIn with fromDisk false, so conflicts come from the stored merge state.
            return CheckIn(c, comment, false);
        }
        /// <summary>
        /// release documents in DB, use double step process
        /// add a file content and release if the 1st failed
        ///  -> AddContent and CheckInRemote
        /// when successful, add the meta-info of release on remote peers
        /// NOTE: the peers will receive additional AddContent before receivinf the CheckInRemote
        /// </summary>
        /// <param name="c"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        public IRelease CheckIn(Stream c, String comment, bool fromDisk)
        {
            IRelease rel;
            List<IRelease> releasesList = null;
            Assert.ReadStream(c);
            Assert.String(comment, "comment");
            AssertState();
            // Comments longer than 255 characters are rejected before anything is hashed or
            // stored; 256 characters throws.
            if (comment.Length > 255)
                throw new InvalidDataException("Error.Message.TooLong");
            // The signature is computed from the stream before locking and is used for both the
            // local and the remote check-in.
            string signature = MD5Signature.Process(c);
            lock (this) // document locks aren't enough, because of DB we must lock releases too
            {
                // 1- Before any changes, validation of conflict
                if (fromDisk)
                {
                    releasesList = new List<IRelease>();
                    if (!CheckConflict(releasesList))
                        releasesList.Clear();
                }
                else
                     releasesList = DocumentManager.LoadMergeState(this);

                // When conflicting releases exist, they are validated before check-in, so the new
                // release does not start out in conflict with them.
                if ((releasesList != null) && (releasesList.Count > 0))
                {
                    ValidateReleaseInconflict(signature);
                }

                // 2- We want to propagate buffers.  
                Trace.WriteLine( Data.DebugMode, "(!)> Before checkIn of " + m_id + " with release " + ReleaseId);
                // The local check-in creates the new release; its id, base, sequence and author
                // are then sent to peers.
                rel = m_manager.CheckIn(m_group_id, this, signature, Data.PeerId, c, comment, fromDisk);
                Trace.WriteLine( Data.DebugMode, "(!)> After checkIn of " + m_id + " with release " + ReleaseId + "( " + rel.Id + " )");
                try
                {
                    // A check-in from disk is marked for peers by a trailing backspace character
                    // appended to the comment.
                    m_manager.CheckInRemote(rel.Id, m_group_id, m_id, rel.Id, signature, c.Length, rel.BaseReleaseId, rel.Signature,
                                rel.Size, rel.Sequence, rel.AuthorId, m_date_update, ( fromDisk == true)? rel.Comment + "\b" : rel.Comment, null, MAX_PIECE_SIZE, (int)Characteristics);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("!> chkinr: "+ ex.ToString());
                    // A remote failure is traced and rethrown, so merge sources are not saved and
                    // no change event is raised.
                    throw ex;
                }


                // Merge sources are saved after both check-ins, which SaveMergeSource's own
                // comment requires.
                if ((releasesList != null) && (releasesList.Count > 0))
                    SaveMergeSource(releasesList);

            }
            // The change event is raised after the lock is released.
            OnFSChanged( FSChangedArgs.None);
            return rel;
        }


        public void GetLatestRelease(Stream c)
        {
            Assert.WriteStream(c);
            AssertState();
            // Writes the content of the current release into c while the document lock is held.
            lock (this)
                VersionManager.GetReleaseContent( c, m_id, m_release_id);
        }

        public bool CanOpenRelease(IRelease r)
        {
            // A release that is not the concrete Release type reaches VersionManager as null.
            return VersionManager.CanOpenRelease(r as Release);
        }

        /// <summary>
        /// extract the content of release in targeted stream
        /// </summary>
        /// <param name="c"></param>
        /// <param name="r"></param>
        public void GetRelease( Stream c, IRelease r)
        {
            Assert.WriteStream( c);
            Assert.Argument(r, "r");
            AssertState();
            lock (this)
            {
                // Release content is extracted under the document lock, as in GetLatestRelease.
                VersionManager.GetReleaseContent( c, m_id, r == null ? Guid.Empty : r.Id);
            }
        }

        /// <summary>
        /// Returns the release of the first check-out held by the peer in Data.PeerId, or null when
        /// none is found or the scan fails.
        /// </summary>
        internal IRelease GetReleaseICheckedOut()
        {
            List<CheckOut> l = CheckOuts;
            if ( l == null)
                return null;
            try
            {
                foreach (CheckOut co in l)
                    if (co.Peer != null && co.Peer.Id == Data.PeerId)
                        return co.Release;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("!> GRICO: " + ex);
            } // might occur when comming from peer
            return null;
        }

        /// <summary>
        /// get all direct child releases of this release
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public List<IRelease> GetDirectChildReleases(Release r)
        {
            // A child has a higher sequence and uses r as its base release or its base delta.
            // Example: r has sequence 3; a release with sequence 5 whose BaseDeltaId is r.Id is
            // included. Contains keeps each release once.
            List<IRelease> l = ReleaseHistory;
            List<IRelease> child = new List<IRelease>();
            for (int i = 0; i < l.Count; i++)
                if (l[i].Sequence > r.Sequence &&
                    (l[i].BaseReleaseId == r.Id || ((Release)l[i]).BaseDeltaId == r.Id) &&
                    !child.Contains(l[i]))
                    child.Add(l[i]);

            return child;
        }

        /// <summary>
        /// get all releases integrating current in computing delta
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public List<IRelease> GetDependentReleases(Release r)
        {
            // A dependent is a later, non-deleted release whose delta base is r, or which has no
            // delta base and has r as its base release. A release based on r but delta-based on
            // another release is excluded here, though GetDirectChildReleases includes it.
            List<IRelease> l = ReleaseHistory;
            List<IRelease> dependents = new List<IRelease>();
            for (int i = 0; i < l.Count; i++)
                if (l[i].Sequence > r.Sequence && !l[i].IsDeleted &&
                    ((((Release)l[i]).BaseDeltaId == Guid.Empty && l[i].BaseReleaseId == r.Id) ||
                    ((Release)l[i]).BaseDeltaId == r.Id))
                    dependents.Add(l[i]);
            return dependents;
        }

        /// <summary>
        /// One pass collects descendants through BaseReleaseId, adding each found id so its own
        /// children match later. Example: B (seq 2, base r) then C (seq 3, base B) are both found;
        /// C is missed if listed before B. Deleted releases are included.
        /// </summary>
        public List<IRelease> GetAllChildReleases(Release r)
        {
            List<IRelease> l = ReleaseHistory;
            List<IRelease> child = new List<IRelease>();
            List<Guid> gchild = new List<Guid>();
            gchild.Add(r.Id);
            for (int i = 0; i < l.Count; i++)
                if (l[i].Sequence > r.Sequence &&
                    gchild.Contains(l[i].BaseReleaseId))
                {
                    child.Add(l[i]);
                    gchild.Add(l[i].Id);
                }
            return child;
        }

        public IList<IRelease> FindReleases(int version)
        {
            // Looks up this document's releases by version number through the manager.
            return m_manager.FindReleases(this, version);
        }

        public Guid DeletorId
        {
            get { return m_deletor_id; }
            set { m_deletor_id = value; }
        }

        /// <summary>
        /// Where the document's file is kept on disk.
        /// </summary>
        public string StorageFullPath
        {
            // Reads FullPath, so it may rebuild the SE path and returns null when no path is
            // known.
            get { return FullPath; }
        }

        /// <summary>
        /// Active: the latest release is written to the disk copy; inactive: the disk copy is
        /// removed when it holds nothing more than the latest release.
        /// </summary>
        public void SynchronizeDiskStorage(bool active)
        {
            // Active writes the latest release to disk. Inactive deletes the disk copy only when
            // it exists and its MD5 matches the signature, so local edits are kept.
            if (active)
                FileSystemManager.SaveLatestReleaseOnFS(this, true);
            else if (File.Exists(FullPath) && IsDiskDocSync())
            {
                // The copy was made read-only by AddContent, so it is made writable before
                // deletion.
                FileHelper.SetReadWrite(FullPath);
                File.Delete(FullPath);
            }
        }

        /// <summary>
        /// null when there is no disk copy; true when the disk copy is the one to open (checked
        /// out here, or the same as the latest release).
        /// </summary>
        public bool? ShouldOpenDiskVersion()
        {
            // No disk copy gives null. Otherwise the disk copy is opened when this peer holds a
            // check-out or the file matches the signature.
            if (!File.Exists(FullPath))
                return null;
            return IsCheckOutByPeer(Data.PeerId) || IsDiskDocSync();
        }

        /// <summary>
        /// A temporary copy is opened when the disk copy is not the one to open.
        /// </summary>
        public bool ShouldOpenTemporaryVersion()
        {
            // Both null (no disk copy) and false (modified, not checked out here) lead to a
            // temporary copy.
            return ShouldOpenDiskVersion() != true;
        }

        /// <summary>
        /// Each of these three delegates to the manager: by document id, by storage check with 0,
        /// and by release id and target path.
        /// </summary>
        public bool SaveOnFS()
        {
            return m_manager.SaveDocument(this.m_id);
        }

        public void Check()
        {
            DocumentManager.CheckDocumentStorage(this, 0);
        }

        public string SaveRelease(IRelease r, string savePath)
        {
            return m_manager.SaveRelease(r.Id, savePath);
        }

        public void MoveTo(IFolder f)
        {
            Assert.Argument(f, "f");
            AssertState();

            // A folder in another group cannot receive a move, so the document is copied instead
            // and the original stays where it is.
            if (f.GroupId != this.GroupId)
            {
                CopyTo(f);
                return;
            }

            // Only groups with a moderator check rights; write is needed on both the document and
            // the target folder.
            if( Group.HasModerator)
            {
                Permission p = PermissionManager.GetPermission( m_id, SEObjectTypes.Document, Data.PeerId);
                Permission p2 = PermissionManager.GetPermission( f.Id, SEObjectTypes.Folder, Data.PeerId);
                if ( (!p.hasPerm( RightEnum.WRITE)) || (!p2.hasPerm( RightEnum.WRITE)) )
                {
                    List<ISEObject> l = new List<ISEObject>();
                    if (!p.hasPerm( RightEnum.WRITE))
                        l.Add( this);
                    if (!p2.hasPerm( RightEnum.WRITE))
                        l.Add( f);
                    // Each object lacking write is listed in the event, and the method returns
                    // without moving.
                    RightsEventArgs e = new RightsEventArgs( l, Peer.m_manager.LoadPeerById( Data.PeerId), false, RightsEventCauses.FolderMove);
                    m_manager.OnLackOfRights( e);
                    return;
                }
            }
            m_manager.MoveDocumentTo(m_group_id, f.Id, m_id, Data.PeerId);
        }

        public void CopyTo(IFolder f)
        {
            CopyToWithNewName(f, null);
        }
        //Copy to another place with new name (or same if name==null)

        public void CopyToWithNewName(IFolder f, string name)
        {
            Assert.Argument(f, "f");
            AssertState();
            // Copying is only allowed into another group; within a group MoveTo is used instead.
            if (f.GroupId == this.GroupId)
                throw new InvalidOperationException("Error.CannotCopy");

            //check permissions
            if ( Group.HasModerator)
            {
                Permission p = PermissionManager.GetPermission( m_id, SEObjectTypes.Document, Data.PeerId);
                Permission p2 = PermissionManager.GetPermission( f.Id, SEObjectTypes.Folder, Data.PeerId);
                // Same write check as MoveTo, reported with the same cause.
                if ( (!p.hasPerm( RightEnum.WRITE)) || (!p2.hasPerm( RightEnum.WRITE)) )
                {
                    List<ISEObject> l = new List<ISEObject>();
                    if (!p.hasPerm( RightEnum.WRITE))
                        l.Add( this);
                    if (!p2.hasPerm( RightEnum.WRITE))
                        l.Add( f);
                    RightsEventArgs e = new RightsEventArgs( l, Peer.m_manager.LoadPeerById( Data.PeerId), false, RightsEventCauses.FolderMove);
                    m_manager.OnLackOfRights( e);
                    return;
                }
            }

            lock (this)
            {
                // The current release is extracted into a temporary file at the release's path,
                // and that file is deleted when done.
                string fullName = Release.FullPath;
                using (FileStream fsFile = new FileStream(fullName,
                                                          FileMode.Create,
                                                          FileAccess.ReadWrite,
                                                          FileShare.ReadWrite))
                {
                    try
                    {
                        VersionManager.GetReleaseContent(fsFile, Id, ReleaseId);
                        long docsize = fsFile.Length;
                        // An extracted size that differs from the recorded size aborts the copy;
                        // the finally block still removes the temporary file.
                        if (docsize != m_size)
                            throw new Exception("Message.IncompatibleSize");
                        // The copy keeps the name unless one is given, and its description records
                        // the source path, version and author name.
                        Document newDoc = FolderService.Folder.m_manager.CreateDocument(
                            f,
                            (name ?? m_name),
                            LocalizedString.Get("Message.CopyOf",
                            SEFullPath, m_version, Author.Name),
                            m_size,
                            m_signature,
                            null,
                            m_date_update) as Document;
                        // Content is added only when there are bytes, under the new document's
                        // lock.
                        if (newDoc != null && docsize > 0)
                        {
                            lock (newDoc)
                                newDoc.AddContent(fsFile, m_signature);
                        }
                    }
                    finally
                    {
                        fsFile.Close();
                        fsFile.Dispose();
                        // Failure to delete the temporary file is ignored so the copy's outcome is
                        // not affected.
                        try { File.Delete(fullName); }
                        catch { }
                    }
                }
            }
        }

        public void UndoCheckOut()
        {
            AssertState();
            string fullPath = FullPath;
            // The disk copy is made writable first, because AddContent leaves it read-only.
            if( FileHelper.IsReadOnly( fullPath))
                FileHelper.SetReadWrite( fullPath);

            // A file in use aborts before the manager undoes anything.
            if(System.IO.File.Exists( fullPath) && !FileHelper.IsFileSafe(fullPath))
                throw new Exception( LocalizedString.Get( "Error.FileUsedCancel", FullPath));

            m_manager.UndoCheckOut(m_group_id, m_id, Data.PeerId);
        }

        /// <summary>
        /// Ignored until the history is loaded; a release already present is not added again. Each
        /// addition re-sorts the list, and true is returned only when a release was added.
        /// </summary>
        internal bool AddRelease( Release r)
        {
            Assert.Argument( r, "r");

            AssertState();
            lock (this)
            {
                if ( m_release_list != null)
                    if ( !m_release_list.Contains(r))
                    {
                        m_release_list.Add(r);
                        m_release_list.Sort(DocumentService.Release.GetComparer());
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Given list of releases to be added to document's releases
        /// </summary>
        /// <param name="r"></param>
        internal void AddReleases(List<IRelease> r)
        {
            // Unlike AddRelease, the releases are appended without a duplicate check or sort.
            Assert.Argument( r, "releases_list");

            lock (this)
            {
                m_release_list.AddRange(r);
                if (m_release_list.Count == 0)
                    Trace.WriteLineIf(Data.DebugMode, string.Format("\r\n !!! Releases of doc '{0}' not loaded !!!!\r\n",Id));
            }
        }

        /// <summary>
        /// In a moderated group, a peer who is neither moderator nor delegate needs admin on the
        /// concerned object, which comes from the permission and may differ from this document.
        /// </summary>
        public void SavePermission2(List<Permission> lstCustomPerm, Permission newDefaultPerm, SavePermissionContext savePermContext)
        {
            Assert.IsValid( lstCustomPerm);
            Assert.IsValid( newDefaultPerm);
            AssertState();

            if (Group.HasModerator && !Group.IsModerator(Data.PeerId) && !Group.IsDelegate(Peer.m_manager.Local))
            {
                Permission p = PermissionManager.GetPermission(newDefaultPerm.ConcernedObject, Data.PeerId);
                   if( !p.hasPerm( RightEnum.ADMIN))
                   {
                       List<ISEObject> l = new List<ISEObject>();
                       l.Add(m_manager.LoadDocumentById(newDefaultPerm.ConcernedObject));
                       IPeer p2 = Peer.m_manager.LoadPeerById(Data.PeerId);
                       RightsEventArgs e =
                           new RightsEventArgs(l, p2, false, RightsEventCauses.ModifyDocument);
                       m_manager.OnLackOfRights( e);
                       return;
                   }

            }
            // The save context is passed to the manager wrapped in a list.
            List<object> additionnalPermContext = new List<object>();
            additionnalPermContext.Add(savePermContext);
            m_manager.SavePermissionDocument(GroupId, Data.PeerId, newDefaultPerm.ConcernedObject, lstCustomPerm, newDefaultPerm, FolderId, additionnalPermContext);
        }

        /// <summary>
        /// Same rule as SavePermission2, but no save context is passed to the manager.
        /// </summary>
        public void savePermission(List<Permission> listCustomPerm, Permission defaultPerm)
        {
            Assert.IsValid( listCustomPerm);
            Assert.IsValid( defaultPerm);
            AssertState();

            if (Group.HasModerator && !Group.IsModerator(Data.PeerId) && !Group.IsDelegate(Peer.m_manager.Local))
            {
                Permission p = PermissionManager.GetPermission(defaultPerm.ConcernedObject, Data.PeerId);
                   if( !p.hasPerm( RightEnum.ADMIN))
                   {
                       List<ISEObject> l = new List<ISEObject>();
                       l.Add(m_manager.LoadDocumentById(defaultPerm.ConcernedObject));
                       IPeer p2 = Peer.m_manager.LoadPeerById(Data.PeerId);
                       RightsEventArgs e =
                           new RightsEventArgs(l, p2, false, RightsEventCauses.ModifyDocument);
                       m_manager.OnLackOfRights( e);
                       return;
                   }

            }
            m_manager.SavePermissionDocument(GroupId, Data.PeerId, defaultPerm.ConcernedObject, listCustomPerm, defaultPerm, FolderId);
        }

        public void Delete()
        {
            // In a moderated group the delete right is required; without it a lack-of-rights event
            // is raised and nothing is deleted.
            if (Group.HasModerator)
            {
                Permission p = PermissionManager.GetPermission(m_id, SEObjectTypes.Document, Data.PeerId);
                if (!p.hasPerm( RightEnum.DELETE))
                {
                    List<ISEObject> l = new List<ISEObject>();
                    l.Add(this);
                    RightsEventArgs e = new RightsEventArgs(l, Peer.m_manager.LoadPeerById(Data.PeerId), false, RightsEventCauses.DocumentDelete);
                    m_manager.OnLackOfRights( e);
                    return;
                }
            }
            m_manager.DeleteDocument(m_group_id, m_id, Data.PeerId);
        }

        /// <summary>
        /// Unlike Delete, Destroy and Undelete check no right before calling the manager.
        /// </summary>
        public void Destroy()
        {
            m_manager.DestroyDocument( m_group_id, m_id, Data.PeerId);
        }

        public void Undelete()
        {
            m_manager.UndeleteDocument(m_group_id, m_id, Data.PeerId, true);
        }

        #region conflict release case
        /// <summary>
        /// Determines whether a doc's list releases has reached a end (leaf)
        /// </summary>
        /// <param name="l">all leaf of releases</param>
        /// <returns></returns>
        public bool CheckConflict(List<IRelease> l)
        {
            // Conflicting leaf releases are added to l by the manager while the document is
            // locked.
            Assert.Argument( l, "l");
            lock (this)
            {
                return DocumentManager.CheckForConflicts(null, l, this, null);
            }
        }
        #endregion

        /// <summary>
        /// Determines whether this document is read.
        /// </summary>
        /// <value><c>true</c> if this document is read; otherwise, <c>false</c>.</value>
        public bool IsRead
        {
            get
            { // IsRead is true when bit 2 of Characteristics is false
                // The flag is inverted: a set NotRead flag means unread, so a document without
                // flags counts as read.
                if ((Characteristics & DocCharact.NotRead) == DocCharact.NotRead)
                {
                    return false;
                }
                return true;
            }
            set
            { // IsRead = true when bit 2 is false
                if(value)
                    Characteristics &= ~DocCharact.NotRead;
                else
                    Characteristics |= DocCharact.NotRead;
            }
        }

        public override string ToString()
        {
            // Used in traces, for example "id - name".
            return this.Id + " - " + this.Name;
        }

    }
}
