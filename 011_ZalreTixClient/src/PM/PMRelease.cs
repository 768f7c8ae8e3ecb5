/*
 * Wraps one release of a document as a tree and list node. The constructor loads the XRelease and
 * its owning XDocument and subscribes to the release's Changed event so the node refreshes itself.
 * Dispose removes that subscription. Display members (Name, IconInfo, InfoTip, ForeColor) are
 * derived from the release's flags: progress, indexing, conflict, validation, checkout and merge.
 * GetContextMenus builds entries whose Enabled state checks permissions and release state.
 * ExecuteVerb dispatches the chosen verb to helpers that call DocumentService or SearchService,
 * and indexing runs on a BackgroundWorker that reports through a Progress object.
 */
using Com.DrareNor.Common.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalreTix.Remote;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using System.ComponentModel;
using Com.EltaNex.Common.ToolBox;
using System.Windows.Forms;
using System.Drawing;
using ZalreTix.Remote.Dto;
using System.IO;
using ZalreTix.Client.UIAdapters;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Represent a Xrelease Xobject
    /// </summary>
    public class PMRelease : PMObject
    {
        private readonly XRelease release;
        /// <summary>
        /// Loaded separately from documentId. Name and RealName come from the document, not the
        /// release.
        /// </summary>
        private readonly XDocument document;
        /// <summary>
        /// Shared by all PMRelease instances. Color.Empty means the color has not been fetched yet;
        /// the first request for a non-indexed release loads it from SearchService, and later
        /// requests reuse it.
        /// </summary>
        private static Color foreColor = Color.Empty;

        public override Guid ParentId
        {
            // A release node's parent is its document.
            get { return DocumentId; }
        }

        /// <summary>
        /// Both objects are loaded on every construction. The Changed subscription lasts until
        /// Dispose is called.
        /// </summary>
        internal PMRelease(Guid id, Guid documentId)
        {
            this.release = PMZalreTix.Root.DocumentService.LoadReleaseById(id);
            this.document = PMZalreTix.Root.DocumentService.LoadDocumentById(documentId);
            this.release.Changed += new EventHandler<DtoChangedArgs>(release_Changed);
        }

        private void release_Changed(object sender, DtoChangedArgs e)
        {
            // Refreshes the node with style None, so children are not repopulated.
            base.Update(PMObjectUpdateStyle.None);
        }

        public string Extension
        {
            // Taken from the document name, for example "plan.docx" gives ".docx".
            get { return Path.GetExtension(RealName); }
        }

        public override Color ForeColor
        {
            get
            {
                // Releases that are not indexed use the search service's color; indexed ones are
                // black.
                if (!IsIndexed)
                {
                    if (foreColor == Color.Empty)
                    {
                        lock (typeof(PMDocument))
                        {
                            if (foreColor == Color.Empty)
                                foreColor = PMZalreTix.Root.SearchService.NonIndexedColor;
                        }
                    }
                    return foreColor;
                }
                return Color.Black;
            }
        }

        public bool IsIndexed
        {
            get
            {
                // Tests the Indexed bit alone, so other characteristic bits do not affect the
                // result.
                return (release.Characteristics & XReleaseCharacteristics.Indexed) == XReleaseCharacteristics.Indexed;
            }
        }

        public override FontStyle FontStyle
        {
            get
            {
                return FontStyle.Regular;
            }
        }

        public override bool FontStyleIsChangeable
        {
            get
            {
                return true;
            }
        }
        public override bool Rename(string newName)
        {
            //XDocuemnt itself can't rename
            return false;
        }

        public override bool IsDeleted
        {
            get
            {
                return release.IsDeleted;
            }
        }


        public override IEnumerable<string> GetListGroupingTypes()
        {
            return null;
        }

        public override bool UseListGrouping
        {
            get { return false; }
        }

        public override string Description
        {
            get { return this.release.Comment; }
        }

        public override IXObject Object
        {
            get { return release; }
        }


        public static void Open(PMRelease release)
        {
            DocumentOpener.Open(release);
        }

        /// <summary>
        /// The local peer and the document permission are looked up on every call, whatever the
        /// attribute. CanMove and CanCopy require read permission, ItemLocked reflects the group's
        /// lock, and any attribute not listed answers false.
        /// </summary>
        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            Guid localPeer = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(release.DocumentId, localPeer);
            switch (attribute)
            {
                case SEItemAttribute.CanDelete:
                    return CanDelete;
                case SEItemAttribute.CanMove:
                case SEItemAttribute.CanCopy:
                    return permission.CanRead;
                case SEItemAttribute.ItemLocked:
                    return PMZalreTix.Root.GroupService.IsLocked(this.GroupId);
                case SEItemAttribute.IsGroupItem:
                    return true;
                case SEItemAttribute.Sortable:
                    return false;
            }
            return false;
        }

        public override string Name
        {
            get
            {
                string name;
                // The prefix appears only while the release is incomplete and below 100. For
                // example, progress 42 on "a.txt" gives "[42%] a.txt", and progress -1 gives
                // "[???%] a.txt".
                if (!release.IsComplete && release.Progress != 100)
                {
                    int progress = release.Progress;
                    //synchronization progress not started yet.
                    name = string.Format("[{0}%] {1}", progress == -1 ? "???" : progress.ToString(), document.Name);
                }
                else
                    name = document.Name;
                //Search info
                if (IsPartialIndexed)
                {
                    // A partially indexed release gets a leading star, for example "*[42%] a.txt".
                    name = "*" + name;
                }
                return name;
            }
        }

        public override string RealName
        {
            get { return document.Name; }
        }

        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            // Every verb is ignored unless the document's group is accepted.
            if (!PMGroup.IsAccepted(document.GroupId))
                return;

            switch (verb)
            {
                case PMMenuVerb.AddToIndex:
                    AddToIndex(this);
                    break;
                case PMMenuVerb.ValidateRelease:
                    ValidateRelease(this);
                    break;
                case PMMenuVerb.Delete:
                    // Delete works on the whole selection, not only this node.
                    Delete(document.Id, nodes);
                    break;
                case PMMenuVerb.CommentRelease:
                    PMZalreTix.Root.PromptFactory.ShowMessage(LocalizedString.Get("Message.ReleaseComment", string.Empty), release.Comment, null);
                    break;
                case PMMenuVerb.MergeSelectedRelease:
                    // Takes the release from each selected PMRelease and skips other node types.
                    // The context's MergeReleases flag is set before merging.
                    var releases = from node in nodes.OfType<PMRelease>()
                                   select node.release;
                    OpenDocContext openContext = new OpenDocContext();
                    openContext.SetProperty(OpenDocProperty.MergeReleases, true);
                    DocumentOpener.MergeReleases(releases.ToList(), openContext);
                    break;
            }
        }

        private static void ValidateRelease(IPMObject release)
        {
            // A null node is ignored.
            if (release != null)
            {
                PMZalreTix.Root.DocumentService.ValidateRelease(release.Id);
            }
        }

        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            return GetDynamicMenus(objects);
        }

        public bool IsPartialIndexed
        {
            get
            {
                return (release.Characteristics & XReleaseCharacteristics.PartialIndexed) == XReleaseCharacteristics.PartialIndexed;
            }
        }

        /// <summary>
        /// Returns an empty list when the group is not accepted. Otherwise it returns five entries
        /// in a fixed order (comment, validate, delete, merge, index), and only their Enabled state
        /// varies. The permission is read once for all entries.
        /// </summary>
        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            List<PMMenu> ctxMenu = new List<PMMenu>();

            if (!PMGroup.IsAccepted(release.GroupId))
                return ctxMenu;

            Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(release.DocumentId, localPeerId);

            PMMenu commentMenu = new PMMenu("rel_comment", "Menu.CommentRelease", string.Empty, PMMenuVerb.CommentRelease)
            {
                Enabled = objects.Count == 1
            };
            ctxMenu.Add(commentMenu);

            // Validate needs a single selection, write permission, a complete release with
            // Sequence of at least 0 and a document that is not checked out. The release must also
            // be older than the document's Version or be in an unvalidated conflict. For example,
            // with document Version 5, a complete release with sequence 3 is enabled, and sequence
            // 5 without conflict is not.
            PMMenu menu = new PMMenu("rel_validate", "Menu.ValidRelease", "Menu.ValidRelease", PMMenuVerb.ValidateRelease)
            {
                Enabled = objects.Count == 1 && permission.CanWrite && release.IsComplete && release.Sequence >= 0
                && !document.IsCheckOut && (release.Sequence < document.Version || (release.IsInConflict && !release.IsValidated))
            };
            ctxMenu.Add(menu);
            menu = new PMMenu("rel_delete", "Menu.Del.File", "Menu.Del.File", PMMenuVerb.Delete)
            {
                Enabled = objects.Count == 1 && CanDelete,
            };
            ctxMenu.Add(menu);
            // Merging needs at least two selected nodes.
            menu = new PMMenu("rel_merge_selected", "Menu.MergeSelected", "Menu.MergeSelected", PMMenuVerb.MergeSelectedRelease)
            {
                Enabled = permission.CanWrite && objects.Count > 1 && !document.IsCheckOut
            };
            ctxMenu.Add(menu);
            menu = new PMMenu("rel_add_engine", "Search.AddToIndex", PMMenuVerb.AddToIndex)
            {
                Enabled = !IsIndexed,
            };
            ctxMenu.Add(menu);
            return ctxMenu;
        }

        public override string InfoTip
        {
            get
            {
                // The tip is built in a fixed order: the partial-index notice, the comment, the
                // merge resume with its sources, the checkout owner, and finally the other
                // conflicting releases.
                StringBuilder sb = new StringBuilder();
                // If the release is partially indexed, add special notice
                if (IsPartialIndexed)
                    sb.Append("*").Append(LocalizedString.Get("Message.PartialIndex")).Append("\n\n");
                if (!string.IsNullOrEmpty(release.Comment))
                    sb.Append(release.Comment);
                if (!string.IsNullOrEmpty(release.MergeResume))
                {
                    sb.Append(release.MergeResume);
                    var sources = PMZalreTix.Root.DocumentService.GetMergeSources(this.Id);
                    // Only merge sources whose SourceId is Guid.Empty are listed. Each is labelled
                    // with the localized Button.OpenDiskVersion text, its truncated comment and
                    // its creation date.
                    var comments = from source in sources
                                   where source.SourceId == Guid.Empty
                                   select source;
                    foreach (XMergeSource source in comments)
                    {
                        sb.AppendFormat("\n\t*{0}: {1} - {2}", LocalizedString.Get("Button.OpenDiskVersion"), FileHelper.TruncatePath(source.Comment), PMDocument.DateToString(source.CreationDate));
                    }

                }
                if (this.IsCheckedOutRelease())
                {
                    // The release is known to be checked out here, so the owner's peer name is
                    // appended.
                    XCheckOut checkOut = PMZalreTix.Root.DocumentService.IsCheckedOutRelease(Id, DocumentId);
                    sb.AppendFormat("({0} {1})", LocalizedString.Get("Label.ChkOutBy"), checkOut.Peer.Name);
                }
                if (this.release.IsInConflict)
                {
                    // Lists every other live, unvalidated conflicting release, with its own
                    // sequence and date next to each author.
                    IList<XRelease> releases = PMZalreTix.Root.DocumentService.GetConflictedReleases(DocumentId);
                    foreach (XRelease release in releases)
                    {
                        if (release != null && release.Id != Id
                            && release.IsInConflict && !release.IsValidated && !release.IsDeleted)
                        {
                            XPeer peer = PMZalreTix.Root.PeerService.LoadPeerById(release.AuthorId);
                            sb.AppendFormat("\n\t*{0} ({3} {1} - {2})", peer == null ? "???" : peer.Name,
                                release.Sequence, release.DateCreate, LocalizedString.Get("Column.Version"));
                        }
                    }
                }
                return sb.ToString();
            }
        }

        public override PMIconInfo IconInfo
        {
            get
            {
                // The main icon is always File. The overlay is the first matching case in order:
                // syncing, checked out, validated, in conflict, quarantined, merged, then sequence
                // 0. For example, a release that is validated but still in conflict gets
                // MergedInConflict. A new PMIconInfo is built on every access.
                IconName mainIcon = IconName.File;
                IconName overlayIcon = IconName.None;
                if (!release.IsComplete && release.Progress != 100)
                    overlayIcon = IconName.FileSync;
                else if (this.IsCheckedOutRelease())
                    overlayIcon = release.IsInConflict && !release.IsValidated ? IconName.MergedInConflict : IconName.CheckedOutRelease;
                else if (this.release.IsValidated)
                    overlayIcon = release.IsInConflict ? IconName.MergedInConflict : IconName.ValidatedRelease;
                else if (this.release.IsInConflict)
                {
                    overlayIcon = IconName.FileInConflict;
                    //$Comment$:If merged result file still in conflict.
                    if (!string.IsNullOrEmpty(release.MergeResume))
                        overlayIcon = IconName.MergedInConflict;
                }
                else if (this.release.IsQuaratine)
                {
                    //release whose download from other peer failed.
                    overlayIcon = IconName.ReleaseQuarantine;
                }
                else if (!string.IsNullOrEmpty(this.release.MergeResume))
                    overlayIcon = IconName.ReleaseMerged;
                else if (0 == this.release.Sequence) //whose release.Sequence == 0 is not valid version, should be recognized as pending releases            
                    overlayIcon = IconName.ReleaseQuarantine;
                return new PMIconInfo(mainIcon, overlayIcon);
            }
        }

        /// <summary>
        /// Loads all checkouts of the document and matches them by this release's Id. InfoTip and
        /// IconInfo call this, so each of those accesses queries DocumentService.
        /// </summary>
        private bool IsCheckedOutRelease()
        {
            IList<XCheckOut> checkOuts = PMZalreTix.Root.DocumentService.GetCheckOuts(document.Id);
            return checkOuts.Any(checkOut => checkOut.Release != null && checkOut.Release.Id == Id);
        }

        /// <summary>
        /// A release in an unvalidated conflict can never be deleted. Otherwise every condition
        /// must hold: delete or write permission; Sequence from 1 up to the document's Version
        /// minus 1; not the document's current release; no checkout of this release; and the local
        /// peer is the author or a moderator of a group that has moderators. For example, with
        /// Version 4, the local author's release with sequence 2 qualifies, and one with sequence 4
        /// does not.
        /// </summary>
        public override bool CanDelete
        {
            get
            {
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                if (release.IsInConflict && !release.IsValidated)
                {
                    return false;
                }
                else
                {
                    XGroup group = PMZalreTix.Root.GroupService.LoadGroupById(release.GroupId);
                    bool bModerator = PMZalreTix.Root.GroupService.IsModerator(localPeerId, group.Id);
                    XCheckOut releaseCheckout = PMZalreTix.Root.DocumentService.IsCheckedOutRelease(this.Id, DocumentId); //*release*-specific checkout
                    XPermission perm = PMZalreTix.Root.PermissionService.GetDocumentPermission(DocumentId, localPeerId);
                    return (perm.CanDelete || perm.CanWrite)
                        && release.Sequence > 0 && release.Sequence < document.Version
                        && Id != document.ReleaseId
                        && releaseCheckout == null
                        && (release.AuthorId == localPeerId || (group.HasModerator && bModerator));
                }
            }
        }
        public override Guid Id
        {
            get { return release.Id; }
        }

        public override bool Browsable
        {
            get { return false; }
        }

        public override string ListGroupName
        {
            get { return string.Empty; }
        }

        public override string FullPath
        {
            get { return this.release.FullPath; }
        }

        public DateTime DateCreate
        {
            get { return this.release.DateCreate; }
        }

        public string DocumentSignature
        {
            get { return this.release.DocumentSignature; }
        }

        public Guid DocumentId
        {
            get { return this.release.DocumentId; }
        }

        public int Sequence
        {
            get { return this.release.Sequence; }
        }

        public bool IsComplete
        {
            get { return this.release.IsComplete; }
        }

        public override Guid GroupId
        {
            get { return this.release.GroupId; }
        }

        public override bool IsFolder
        {
            get { return false; }
        }

        /// <summary>
        /// Removing a new delegate built from the same method and target detaches the handler added
        /// in the constructor.
        /// </summary>
        public override void Dispose()
        {
            release.Changed -= new EventHandler<DtoChangedArgs>(release_Changed);
        }

        /// <summary>
        /// Does nothing if the document is missing or deleted. From the selection it keeps
        /// PMRelease nodes with Sequence above 0 that are not the document's current release. If
        /// none remain it throws, and otherwise one confirmation covers every deletion, which runs
        /// only when AskConfirm returns 0.
        /// </summary>
        private static void Delete(Guid documentId, IEnumerable<IPMObject> nodes)
        {
            XDocument document = PMZalreTix.Root.DocumentService.LoadDocumentById(documentId);
            if (document != null && !document.IsDeleted)
            {
                List<Guid> lstDelReleases = new List<Guid>();
                foreach (IPMObject node in nodes)
                {
                    if (node is PMRelease)
                    {
                        XRelease release = (node as PMRelease).release;
                        if (release.Sequence > 0 && document.ReleaseId != release.Id)
                        {
                            lstDelReleases.Add(release.Id);
                        }
                    }
                }
                if (lstDelReleases.Count > 0)
                {
                    if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_msg", null) == 0)
                    {
                        foreach (Guid id in lstDelReleases)
                            PMZalreTix.Root.DocumentService.DeleteRelease(id);
                    }
                }
                else
                    throw new Exception(LocalizedString.Get("Error.DeleteReleases"));
            }
        }

        /// <summary>
        /// The progress is started on the calling thread, while indexing runs on the worker. The
        /// pair carries the progress and the release id to DoWork.
        /// </summary>
        private static void AddToIndex(PMRelease release)
        {
            Progress progress = Com.DrareNor.Common.Global.ProgressManager.Instance.FindOrCreateProgress();
            progress.ProgressTitle = LocalizedString.Get("Title.Indexing");
            progress.Min = -1;
            progress.Start(LocalizedString.Get("Label.InProgress"));
            BackgroundWorker addIndexBGW = new BackgroundWorker();
            addIndexBGW.DoWork += new DoWorkEventHandler(addIndexBGW_DoWork);
            addIndexBGW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(addIndexBGW_RunWorkerCompleted);
            addIndexBGW.RunWorkerAsync(new ZalreTixPair<Progress, Guid>(progress, release.Id));
        }

        static void addIndexBGW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception from IndexRelease arrives here as e.Error and is shown to the user.
            if (e.Error != null)
                PMZalreTix.Root.PromptFactory.ShowError(e.Error, false);
        }

        static void addIndexBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            // The finally block marks the progress completed even when indexing throws; the
            // exception then reaches the completed handler.
            ZalreTixPair<Progress, Guid> progressReleaseId = e.Argument as ZalreTixPair<Progress, Guid>;
            if (progressReleaseId != null)
            {
                try
                {
                    PMZalreTix.Root.SearchService.IndexRelease(progressReleaseId.Second);
                }
                finally
                {
                    progressReleaseId.First.Complete(LocalizedString.Get("Label.Completed"));
                }
            }
        }
    }
}
