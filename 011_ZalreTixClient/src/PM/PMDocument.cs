/*
 * Wraps one document record, loaded by id, as a browsable node. It turns the record's state
 * (check-out, conflict, sync progress, indexing, favorite flag) into names, icons, colors,
 * tooltips and a properties panel, and routes context-menu verbs to static handlers. Most
 * properties query services on PMZalreTix.Root each time they are read rather than caching, so a
 * getter can cost several service calls. The constructor subscribes to the record's Changed event
 * and Dispose detaches it, so every instance must be disposed. GetContextMenus decides which verbs
 * appear and ExecuteVerb runs them; both do nothing while the document's group is not accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.DrareNor.Common.Global;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM.Task;
using ZalreTix.Client.PM.Task.Common;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
    public class PMDocument : PMObject
    {
        /// <summary>
        /// Backing record for every state property; Changed events from it drive display refreshes
        /// through document_Changed.
        /// </summary>
        private readonly XDocument document;
        /// <summary>
        /// Created once per instance with this node as owner; LoadSummaryData fills it with release
        /// items before summing their sizes.
        /// </summary>
        private readonly PMReleasesCollection releases;
        /// <summary>
        /// Shared by all instances as a lazily fetched cache for the non-indexed text color;
        /// Color.Empty marks it as not fetched yet.
        /// </summary>
        private static Color foreColor = Color.Empty;

        public override int MaximumNameSize
        {
            get
            {
                // Uses the parent folder's limit when the folder cache holds it; when the lookup
                // returns null, the base limit applies instead.
                PMFolder folder = PMZalreTix.Root.GetChachedPMFolder(ParentId);
                return folder != null ? folder.ChildrenMaxNameSize : base.MaximumNameSize;
            }
        }

        /// <summary>
        /// Loads the record before building the release collection, which is given this node. The
        /// Changed subscription keeps this node referenced by the record until Dispose removes it.
        /// </summary>
        internal PMDocument(Guid documentId)
        {
            document = PMZalreTix.Root.DocumentService.LoadDocumentById(documentId);
            releases = new PMReleasesCollection(this);
            document.Changed += document_Changed;
        }

        public string Extension
        {
            // Taken from RealName so progress and index markers in Name never leak in; "plan.pdf"
            // gives ".pdf", and a name without a dot gives an empty string.
            get { return Path.GetExtension(RealName); }
        }

        public override bool FontStyleIsChangeable
        {
            get { return true; }
        }

        public override string ListGroupName
        {
            get
            {
                return "file";
            }
        }

        public PMReleasesCollection Releases
        {
            get
            {
                return releases;
            }
        }

        public DocumentPanelInfo PanelInfo
        {
            get
            {
                // A fresh panel object is built on every read, so callers should read this once
                // per display rather than once per field.
                DocumentPanelInfo pi = new DocumentPanelInfo();
                // The file name becomes editable only when rename is permitted and the document is
                // not checked out.
                if (SupportAttribute(SEItemAttribute.CanRename) && (!document.IsCheckOut)) pi.FileName = true;

                if (document.IsCheckOut)
                {
                    StringBuilder sbCO = new StringBuilder();
                    string label = LocalizedString.Get("Label.ChkOutBy");
                    sbCO.Append(label);
                    foreach (XCheckOut co in CheckOuts)
                    {
                        // Argument order is swapped in the format: {1} is padding as wide as the
                        // label and {0} is the peer name, so each name lines up under the end of
                        // the label on its own line.
                        sbCO.AppendFormat("\r\n{1} *{0}", co.Peer.Name, new string(' ', label.Length));
                    }
                    pi.FileState = sbCO.ToString();
                }
                else
                    if (document.IsInConflict)
                        pi.FileState = LocalizedString.Get("Label.File.InConflict");
                    else
                        pi.FileState = LocalizedString.Get("Label.File.Normal");

                // A document can be checkout without written on disk
                if (document.IsCheckOut || !PMZalreTix.Root.DocumentService.IsInSEFolder(Id))
                {
                    // Both the checked-out case and the case of a file kept outside the SE folder
                    // show the real path and allow browsing; otherwise a localized message
                    // replaces the path.
                    pi.RealPath = document.FullPath;
                    pi.BrowseDocument = true;
                }
                else
                {
                    pi.RealPath = LocalizedString.Get("Message.FileInSE");
                    pi.BrowseDocument = false;
                }
                if (document.IsCheckOut)
                {
                    IList<XCheckOut> list = PMZalreTix.Root.DocumentService.GetCheckOuts(Id);
                    for (int i = 0; i < list.Count - 1; i++)
                        pi.CheckOutText += (i > 0 ? ", " : string.Empty) + list[i].Peer.Name;
                }
                pi.Comment = document.Description;

                // The original release comment is shown only when a release exists and its
                // ReleaseValidateId is set; otherwise the field is an empty string.
                XRelease release = PMZalreTix.Root.DocumentService.GetRelease(Id);
                if ((release != null) && (release.ReleaseValidateId != Guid.Empty))
                    pi.OriginalRelease = release.Comment;
                else
                    pi.OriginalRelease = string.Empty;

                // Rights are evaluated for the local peer, the same peer every other permission
                // check in this node uses.
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(Id, localPeerId);
                pi.CanChangeRights = permission.CanChange;

                // The rights panel is shown by default and hidden only when the group is found in
                // PMGroups and its type is Manual; an unknown group keeps it visible.
                pi.ChangeRightsPanel = true;
                PMGroup group = PMZalreTix.Root.PMGroups[document.GroupId];
                if (group != null)
                {
                    if (group.GroupType == XGroupType.Manual)
                        pi.ChangeRightsPanel = false;
                }

                // Must run after the other fields because it loads release items, the slowest step
                // of this getter.
                LoadSummaryData(pi);

                return pi;
            }
        }

        public bool IsIndexed
        {
            get
            {
                // True only when every bit of the Indexed flag is set in Characteristics;
                // IsPartialIndexed tests its own flag the same way.
                return ((document.Characteristics & XDocumentCharacteristics.Indexed) == XDocumentCharacteristics.Indexed);
            }
        }

        public bool IsPartialIndexed
        {
            get
            {
                return ((document.Characteristics & XDocumentCharacteristics.PartialIndexed) == XDocumentCharacteristics.PartialIndexed);
            }
        }

        public IList<XCheckOut> CheckOuts
        {
            get
            {
                // Fetched from the service on every access, so a loop that reads it repeatedly
                // makes repeated calls.
                return PMZalreTix.Root.DocumentService.GetCheckOuts(Id);
            }
        }

        public string GroupName
        {
            get
            {
                XGroup grp = PMZalreTix.Root.GroupService.LoadGroupById(document.GroupId);
                // A group the service cannot load yields an empty string rather than null.
                return grp != null ? grp.Name : String.Empty;
            }
        }

        public string AuthorName
        {
            get
            {
                XPeer peer = PMZalreTix.Root.PeerService.LoadPeerById(document.AuthorId);
                // A placeholder of question marks is returned when the author peer cannot be
                // loaded; ModifierName does the same for the modifier.
                return peer != null ? peer.Name : "???";

            }
        }

        public string ModifierName
        {
            get
            {
                XPeer peer = PMZalreTix.Root.PeerService.LoadPeerById(document.ModifierId);
                return peer != null ? peer.Name : "???";

            }
        }

        public DateTime DateUpdate
        {
            get
            {
                return document.DateUpdate;
            }
        }

        public DateTime DateCreate
        {
            get
            {
                return document.DateCreate;
            }
        }

        public override string FullPath
        {
            get
            {
                return document.FullPath;
            }
        }

        public bool IsCheckedOut
        {
            get
            {
                return document.IsCheckOut;
            }
        }

        public bool IsCheckOutForced
        {
            get
            {
                return document.IsCheckOutForced;
            }
        }

        public bool IsInConflict
        {
            get
            {
                return document.IsInConflict;
            }
        }

        public long Size
        {
            get
            {
                return document.Size;
            }
        }

        public string Signature
        {
            get
            {
                return document.Signature;
            }
        }

        public override Guid ParentId
        {
            get
            {
                return document.FolderId;
            }
        }

        public override Color ForeColor
        {
            get
            {
                // Indexed documents are drawn black; only non-indexed ones use the cached color.
                if (!IsIndexed)
                {
                    if (foreColor == Color.Empty)
                    {
                        // Double-checked lock on the type: the service is queried once for all
                        // instances, and later changes of the service's color are not picked up.
                        // If the service itself returns Color.Empty, the fetch repeats on each
                        // read.
                        lock (typeof (PMDocument))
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

        public override FontStyle FontStyle
        {
            get
            {
                // Starts from no style bits (Regular) and becomes Bold only when the Favorite flag
                // is set.
                FontStyle fontStyle = 0;
                if ((document.Characteristics & XDocumentCharacteristics.Favorite) == XDocumentCharacteristics.Favorite)
                    fontStyle = FontStyle.Bold;
                return fontStyle;
            }
        }

        public override bool IsDeleted
        {
            get
            {
                return document.IsDeleted;
            }
        }

        public override string Description
        {
            get
            {
                return document.Description;
            }
        }

        public override IXObject Object
        {
            get { return document; }
        }

        public string Progression
        {
            get
            {
                string ret = string.Empty;

                XGlobalProgress gb = document.GlobalProgress;

                // Text appears only while sync is incomplete and progress is below 100; Progress
                // 45, CompletedReleases 3 and Count 7 give "[45%] [3/7]".
                if (!gb.IsComplete && gb.Progress != 100)
                    ret = String.Format("[{0}%] [{1}/{2}]", gb.Progress, gb.CompletedReleases, gb.Count);

                return ret;
            }
        }

        public override string Name
        {
            get
            {
                string ret;

                XGlobalProgress gb = document.GlobalProgress;

                // The same progress prefix as Progression is put before the name, so Name is for
                // display only; RealName holds the bare name.
                if (!gb.IsComplete && gb.Progress != 100)
                    ret = String.Format("[{0}%] [{1}/{2}] {3}", gb.Progress, gb.CompletedReleases, gb.Count, document.Name);
                else
                    ret = document.Name;

                // Applied after the progress prefix, so a partially indexed document syncing at
                // 45% reads "*[45%] [3/7] plan.pdf".
                if (IsPartialIndexed) // add '*' if at least one release is partially indexed or not indexed
                    ret = "*" + ret;

                return ret;
            }
        }

        public override string RealName
        {
            get
            {
                return document.Name;
            }
        }

        public override PMIconInfo IconInfo
        {
            get
            {
                // The base icon is always File; only the overlay varies, chosen in priority order:
                // check-out states first, then incomplete sync, then conflict, then deletion, else
                // no overlay.
                IconName icon = IconName.File;
                IconName overlayIcon = IconName.None;

                IList<XCheckOut> cos = PMZalreTix.Root.DocumentService.GetCheckOuts(Id);
                XGlobalProgress gb = document.GlobalProgress;

                if (document.IsCheckOut)
                {
                    // Within a check-out, conflict wins over several concurrent check-outs, which
                    // wins over a plain check-out.
                    if (document.IsInConflict)
                        overlayIcon = IconName.ConflictCheckOut;
                    else
                        if (cos.Count > 1)
                            overlayIcon = IconName.ConflictComming;
                        else
                            overlayIcon = IconName.FileCheckout;
                }
                else
                    if (!gb.IsComplete)
                    {
                        // An incomplete sync of a deleted document gets its own combined overlay.
                        overlayIcon = IconName.FileSync;
                        if (document.IsDeleted)
                            overlayIcon = IconName.FileSyncAndDeleted;
                    }
                    else
                        if (document.IsInConflict)
                            overlayIcon = IconName.FileInConflict;
                        else
                            if (document.IsDeleted)
                                overlayIcon = IconName.FileDeleted;

                return new PMIconInfo(icon, overlayIcon);
            }
        }

        public override string InfoTip
        {
            get
            {
                // Builds text holding bracketed localization keys such as "[Label.State]";
                // FormatTootipText swaps them for localized strings at the end.
                IList<XCheckOut> cos = CheckOuts;

                StringBuilder buf = new StringBuilder();
                string info;

                XGlobalProgress gb = document.GlobalProgress;

                // The state key is picked in the same priority order as the IconInfo overlay, so
                // tooltip and icon agree.
                if (document.IsCheckOut)
                {
                    if (document.IsInConflict)
                        info = "Label.File.InConflict";
                    else
                        if (cos.Count > 1)
                            info = "ConflictComing";
                        else
                            info = "Label.File.Checkout";
                }
                else
                    if (!gb.IsComplete)
                        info = "FileSync";
                    else
                        if (document.IsInConflict)
                            info = "Label.File.InConflict";
                        else
                            info = "Label.File.Normal";

                if (IsPartialIndexed)
                    buf.AppendFormat("(*) {0}\n\n", LocalizedString.Get("Message.PartialIndex"));

                // Only the sync state shows a percentage, taken from document.Progress, for
                // example "(45%)".
                if (info == "FileSync")
                    buf.AppendFormat("[Label.State] {0} ({1}%)", LocalizedString.Get(info), document.Progress);
                else
                {
                     buf.AppendFormat("[Label.State] {0}", LocalizedString.Get(info));
                }

                if (document.IsCheckOut)
                {
                    buf.Append("\n\n[Label.ChkOutBy] ");
                    // Any exception while listing check-out peers leaves an ellipsis bullet
                    // instead, so the tooltip is still produced.
                    try
                    {
                        foreach (XCheckOut co in cos)
                        {
                            buf.AppendFormat("\n\t * {0}", co.Peer.Name);
                        }
                    }
                    catch
                    {
                        buf.Append("\n\t * ... ");
                    }
                }

                if (document.IsInConflict)
                {
                    buf.AppendFormat("\n\n[Label.InConflictWith] ");
                    // The disk version is listed only when the MasterConflict flag is set and the
                    // file exists at FullPath; it shows the truncated path and the last write
                    // time.
                    if ((document.Characteristics & XDocumentCharacteristics.MasterConflict) == XDocumentCharacteristics.MasterConflict)
                    {
                        FileInfo fi = new FileInfo(FullPath);
                        if (fi.Exists)
                            buf.AppendFormat("\n         *{0}: {1} - {2}", LocalizedString.Get("Disk version"),
                                             FileHelper.TruncatePath(FullPath), DateToString(fi.LastWriteTime));
                    }

                    // Only releases still in conflict, not validated and not deleted are listed;
                    // an author the service cannot load shows as an empty name.
                    IList<XRelease> releases = PMZalreTix.Root.DocumentService.GetConflictedReleases(Id);
                    foreach (XRelease r in releases)
                    {
                        if (r.IsInConflict && !r.IsValidated && !r.IsDeleted)
                        {
                            XPeer peer = PMZalreTix.Root.PeerService.LoadPeerById(r.AuthorId);
                            buf.AppendFormat(
                                "\n         *{0}  ([Column.Version] {1} - {2})",
                                peer == null ? string.Empty : peer.Name,
                                r.Sequence,
                                r.DateCreate
                                );
                        }
                    }
                }

                // The description goes through the same placeholder pass, so any letters-and-dots
                // text in brackets inside it is also replaced by a localized string.
                buf.AppendFormat("\n\n[Column.Comment] : {0}", Description);

                string tooltipText = FormatTootipText(buf.ToString());

                // The SE path label is localized directly and kept outside the placeholder pass.
                return LocalizedString.Get("Label.SEPath") + " " + document.SEFullPath + "\n\n" + tooltipText;
            }
        }

        public static string DateToString(DateTime dateTime)
        {
            // Shared by the tooltip so dates match the list column format.
            return SEColumn.FormatColumn(dateTime, SEColumnFormat.DateFormat);
        }

        public override Guid Id
        {
            get
            {
                return document.Id;
            }
        }

        public override Guid GroupId
        {
            get
            {
                return document.GroupId;
            }
        }

        private bool IsEarly
        {
            get
            {
                // Private flag read only by the precondition check in AddFilesAsNewVersion.
                return document.IsEarly;
            }
        }

        public bool Locked
        {
            get
            {
                return document.Locked;
            }
            set
            {
                document.Locked = value;
            }
        }

        public override bool IsFolder
        {
            get
            {
                return false;
            }
        }

        public override bool Rename(string newName)
        {
            // Null or empty names return false with no service call; other names are trimmed
            // before sending, so a name of only spaces is not rejected here.
            if (!string.IsNullOrEmpty(newName))
            {
                PMZalreTix.Root.DocumentService.Rename(Id, newName.Trim());
                return true;
            }
            return false;
        }

        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            // Permission is fetched for each query, so callers testing several attributes make one
            // permission lookup per call.
            Guid currentPeer = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(Id, currentPeer);

            switch (attribute)
            {
                case SEItemAttribute.CanRename:
                    // Rename and delete both also require the document not to be checked out.
                    return (permission.CanWrite && (!document.IsCheckOut));

                case SEItemAttribute.CanDelete:
                    return (permission.CanDelete && (!document.IsCheckOut));

                case SEItemAttribute.CanMove:
                    // Moving needs both delete and read rights, since the item leaves its old
                    // place.
                    return (permission.CanDelete && permission.CanRead);

                case SEItemAttribute.CanCopy:
                    return permission.CanRead;

                case SEItemAttribute.ItemLocked:
                    // Lock state comes from the group, not from the document permission.
                    return PMZalreTix.Root.GroupService.IsLocked(GroupId);

                case SEItemAttribute.DropTarget:
                    return permission.CanWrite;

                case SEItemAttribute.IsGroupItem:
                    return true;
            }

            // Attributes not listed in the switch are reported as unsupported.
            return false;
        }

        public override IEnumerable<string> GetListGroupingTypes()
        {
            // Documents offer a single grouping, by release.
            yield return "Release";
        }

        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            // Every verb is silently ignored while the document's group is not accepted, matching
            // the empty menu GetContextMenus returns then.
            if (!PMGroup.IsAccepted(document.GroupId)) return;

            // Merge, Paste, Print and the two views act on this node only, while the other verbs
            // act on the whole selection in nodes.
            switch (verb)
            {
                case PMMenuVerb.MergeConflictReleases:
                    MergeConflictReleases(this);
                    break;

                case PMMenuVerb.Delete:
                    TaskPlayer.Register(FileFolderDeletingTask.CreateTask(GroupId, nodes));
                    break;

                case PMMenuVerb.AddToIndex:
                    // Indexing runs asynchronously through the delegate's BeginInvoke with no
                    // callback; AddToIndex handles its own errors and progress.
                    ZalreTixAction<IList<IPMObject>> action = new ZalreTixAction<IList<IPMObject>>(AddToIndex);
                    action.BeginInvoke(nodes, null, null);
                    break;

                case PMMenuVerb.Paste:
                    Paste(this);
                    break;

                case PMMenuVerb.SynchronizeDocuments:
                    CheckIn(nodes, state);
                    break;

                case PMMenuVerb.FileOpenWith:
                    foreach (PMDocument document in nodes.OfType<PMDocument>())
                        DocumentOpener.OpenWith(document);
                    break;

                case PMMenuVerb.OpenFileReadOnly:
                    foreach (PMDocument document in nodes.OfType<PMDocument>())
                        DocumentOpener.OpenReadOnly(document);
                    break;

                case PMMenuVerb.FileCheckOut:
                    foreach (PMDocument document in nodes.OfType<PMDocument>())
                        DocumentOpener.OpenForModification(document);
                    break;

                case PMMenuVerb.UndoCheckOut:
                    UndoCheckOut(nodes);
                    break;

                case PMMenuVerb.FileProperties:
                    OnLoadView(ViewType.FileProperty);
                    break;

                case PMMenuVerb.FileHistory:
                    OnLoadView(ViewType.FileHistory);
                    break;

                case PMMenuVerb.MarkAsRead:
                    MarkAsRead(nodes);
                    break;

                case PMMenuVerb.ForczalreTixhronization:
                    ForceSynchronization(nodes);
                    break;

                case PMMenuVerb.Print:
                    Print(this, state);
                    break;

                default:
                    // Any verb without a case throws, so a verb added to GetContextMenus needs a
                    // matching case here.
                    throw new NotImplementedException();
            }
        }

        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            List<PMMenu> menuItems = new List<PMMenu>();
            // An empty list, not null, is returned while the group is not accepted.
            if (!PMGroup.IsAccepted(document.GroupId)) return menuItems;

            Guid localPeer = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            XPermission permission = PMZalreTix.Root.PermissionService.GetDocumentPermission(Id, localPeer);

            // Items that depend on one document appear only for a single selection made only of
            // documents; enablement below always reads this node's permission and state, not each
            // selected object's.
            bool allFiles = objects.All(o => o is PMDocument);
            PMMenu item;
            if (objects.Count == 1)
            {
                if (allFiles)
                {
                    // Property
                    item = new PMMenu("file_prop", "Menu.Modif.File", "Menu.Modif.File", PMMenuVerb.FileProperties);
                    menuItems.Add(item);

                    // Open document in readonly
                    item = new PMMenu("file_open_read", "Menu.ReadOnly", "Menu.ReadOnly", PMMenuVerb.OpenFileReadOnly);
                    menuItems.Add(item);

                    // Choice for a single document: a conflict offers merge, plus check-in and
                    // undo when the local peer holds the check-out; a complete, unforced check-out
                    // offers undo and check-in to its holder and a forced check-out to others; a
                    // forced check-out offers undo and check-in; an incomplete unforced check-out
                    // adds nothing; no check-out offers check-out.
                    if (document.IsInConflict)
                    {
                        item = new PMMenu("file_conflict", "Menu.Conflict", "Menu.Conflict", PMMenuVerb.MergeConflictReleases);
                        item.Enabled = permission.CanWrite;
                        menuItems.Add(item);

                        if (PMZalreTix.Root.DocumentService.IsCheckOutByPeer(Id, localPeer))
                        {
                            item = new PMMenu("file_checkin", "Button.CheckinSelected", "image.sync2", PMMenuVerb.SynchronizeDocuments);
                            item.Enabled = permission.CanWrite;
                            menuItems.Add(item);

                            item = new PMMenu("file_undo_chkout", "Menu.UndoChkOut", "Menu.UndoChkOut", PMMenuVerb.UndoCheckOut);
                            menuItems.Add(item);
                        }
                    }
                    else
                        if (document.IsCheckOut)
                        {
                            if (document.IsComplete && !document.IsCheckOutForced)
                            {
                                if (PMZalreTix.Root.DocumentService.IsCheckOutByPeer(Id, localPeer))
                                {
                                    item = new PMMenu("file_undo_chkout", "Menu.UndoChkOut", "Menu.UndoChkOut", PMMenuVerb.UndoCheckOut);
                                    menuItems.Add(item);

                                    item = new PMMenu("file_checkin", "Button.CheckinSelected", "image.sync2", PMMenuVerb.SynchronizeDocuments);
                                    item.Enabled = permission.CanWrite;
                                    menuItems.Add(item);
                                }
                                else
                                {
                                    // Check-out
                                    item = new PMMenu("file_open_modif", "Menu.ForceChkOut", "Menu.ChkOut", PMMenuVerb.FileCheckOut);
                                    item.Enabled = permission.CanWrite;
                                    menuItems.Add(item);
                                }
                            }
                            else
                                if (document.IsCheckOutForced)
                                {
                                    item = new PMMenu("file_undo_chkout", "Menu.UndoChkOut", "Menu.UndoChkOut", PMMenuVerb.UndoCheckOut);
                                    menuItems.Add(item);

                                    item = new PMMenu("file_checkin", "Button.CheckinSelected", "image.sync2", PMMenuVerb.SynchronizeDocuments);
                                    item.Enabled = permission.CanWrite;
                                    menuItems.Add(item);
                                }
                        }
                        else
                        {
                            // Check-out
                            item = new PMMenu("file_open_modif", "Menu.ChkOut", "Menu.ChkOut", PMMenuVerb.FileCheckOut);
                            item.Enabled = permission.CanWrite;
                            menuItems.Add(item);
                        }
                }
            }

            item = new PMMenu("file_delete", "Menu.Del.File", "Menu.Del.File", PMMenuVerb.Delete);
            // Mirrors the CanDelete rule in SupportAttribute: delete rights and no check-out.
            item.Enabled = permission.CanDelete && !document.IsCheckOut;
            menuItems.Add(item);

            if (objects.Count == 1 && allFiles && permission.CanRead)
            {
                // Print
                item = new PMMenu("file_print", "Menu.Print", "Menu.Print", PMMenuVerb.Print);
                // Printing is offered to readers but enabled only when the document service says
                // this document can print.
                item.Enabled = PMZalreTix.Root.DocumentService.CanPrint(Id);
                menuItems.Add(item);

                // Version
                item = new PMMenu("file_history", "Menu.FileHistory", "Menu.FileHistory", PMMenuVerb.FileHistory);
                menuItems.Add(item);

                // Open with ...
                item = new PMMenu("file_open_with", "Menu.OpenWith", PMMenuVerb.FileOpenWith);
                menuItems.Add(item);
            }

            item = new PMMenu("file_mark_read", "Menu.MarkAsRead", PMMenuVerb.MarkAsRead);
            // The item is enabled when any selected document is still unread; other selected
            // objects are ignored.
            item.Enabled = objects.Select(o => o.Object).OfType<XDocument>().Any(d => !d.IsRead);
            menuItems.Add(item);

            // Shown according to this node's index state only, even when other objects are
            // selected.
            if (!IsIndexed)
            {
                // Ajouter au moteur
                item = new PMMenu("rel_add_engine", "Search.AddToIndex", PMMenuVerb.AddToIndex);
                menuItems.Add(item);
            }

            // Force sync is offered only when the selection contains nothing but documents.
            if (allFiles)
            {
                item = new PMMenu("file_force_synchro", "Menu.ForceSynchro.File", PMMenuVerb.ForczalreTixhronization);
                menuItems.Add(item);
            }

            return menuItems;
        }

        public override void Dispose()
        {
            // Detaching stops the record from calling Update on a disposed node; release events
            // are unregistered as well.
            document.Changed -= document_Changed;
            Releases.UnRegisterEvents();
        }

        private void LoadSummaryData(DocumentPanelInfo info)
        {
            // Loads release items first so the loop below sees the current list.
            Releases.LoadItems(false);
            PMReleasesCollection releases = Releases;

            // count advances with j in the loop header, so it ends equal to releases.Count.
            long docSize = document.Size, totalInDisk = 0, count = 0, cumulSpaceGain = 0;
            // Loop on all releases and get size datas
            for (int j = 0; j < releases.Count; j++, count++)
            {
                totalInDisk += ((XRelease)releases[j].Object).Size;
                // Size is what each release takes on disk and DocumentSize is the full document
                // size it represents.
                cumulSpaceGain += ((XRelease) releases[j].Object).DocumentSize;
            }

            info.DocumentSize = FileHelper.GetSizeUFDisplay(docSize);
            info.NumberOfVersions = count.ToString();
            info.DeltaSizeOnDisk = totalInDisk;
            // Three releases of Size 100, 20 and 30 with DocumentSize 100, 110 and 120 give disk
            // 150, sum 330, space gain 180 and "3" versions.
            info.SpaceGain = cumulSpaceGain  -  totalInDisk;
        }

        void document_Changed(object sender, DtoChangedArgs e)
        {
            // Any change to the record refreshes this node's display.
            this.Update(PMObjectUpdateStyle.None);
        }
        private static void MarkAsRead(IEnumerable<IPMObject> nodes)
        {
            // Objects that are not documents are skipped, and already read documents make no
            // service call.
            foreach (IPMObject node in nodes)
            {
                PMDocument document = node as PMDocument;

                if (document != null)
                {
                    if (!document.document.IsRead)
                        PMZalreTix.Root.DocumentService.MarkAsRead(document.Id);
                }
            }
        }

        private static void ForceSynchronization(IEnumerable<IPMObject> nodes)
        {
            // Ask for synchro
            IEnumerable<PMDocument> filteredNodes = nodes.OfType<PMDocument>();
            // Non-documents are dropped; an empty selection still registers one task with an empty
            // id list.
            List<Guid> ids = filteredNodes.Select(document => document.Id).ToList();
            TaskPlayer.Register(AskForSynchronizationTask.CreateTask(ids));
        }

        private static string FormatTootipText(string text)
        {
            // Localize the string using our unique localize service
            Regex regex = new Regex(@"\[[A-Za-z.]+\]");
            // Matches brackets holding only letters and dots, so "[Label.State]" becomes key
            // "Label.State", while "[45%]" and "[3/7]" stay as written.
            MatchCollection collection = regex.Matches(text);
            foreach (Match match in collection)
            {
                string key = match.Value;
                string value = LocalizedString.Get(key.TrimEnd(']').TrimStart('['));
                // Replace swaps every occurrence of the key at once, so later matches of the same
                // key find nothing left to replace.
                text = text.Replace(key, value);
            }

            return text;
        }

        private static void Print(PMDocument document, object state)
        {
            // Null or unprintable documents stop with no message; an open file gives an alert and
            // an incomplete one gives an error, both using state.
            if (document == null) return;
            if (!PMZalreTix.Root.DocumentService.CanPrint(document.Id)) return;
            if (DocumentOpener.IsStillOpen(document.document.FullPath))
            {
                PMZalreTix.Root.PromptFactory.ShowAlert("Message.PrintDocOpen", state, document.Name);
                return;
            }

            if (!PMZalreTix.Root.DocumentService.IsDocumentComplete(document.Id))
            {
                PMZalreTix.Root.PromptFactory.ShowError("Message.Error.FileNotComplete", state, document.Name);
                return;
            }
            PMZalreTix.Root.PromptFactory.Print(document.document, PMZalreTix.Root.DocumentService);
        }

        private static void UndoCheckOut(IEnumerable<IPMObject> nodes)
        {
            foreach (IPMObject node in nodes)
            {
                PMDocument document = node as PMDocument;

                if (document != null)
                {
                    // Check if the document is not safe (there is a potential decyption in progress) or if its open
                    if (!FileHelper.IsFileSafe(document.FullPath) || DocumentOpener.IsStillOpen(document.FullPath))
                    {
                        PMZalreTix.Root.PromptFactory.ShowInfo("Message.UndoCheckOutDocOpen", null, document.Name);
                        continue;
                    }

                    // Undo proceeds only when AskConfirm returns the value of DialogResult.None,
                    // the same value AddFilesAsNewVersion treats as consent.
                    if (PMZalreTix.Root.PromptFactory.AskConfirm("doc_checkout_cancel", null, document.Name) == (int)DialogResult.None)
                    {
                        PMZalreTix.Root.DocumentService.UndoCheckOut(document.Id);
                    }
                }
            }
        }

        public static void Open(PMDocument document)
        {
            DocumentOpener.Open(document);
        }

        private static void InternalAddFilesAsNewVersion(IPMObject document, string path, string msg)
        {
            // Runs on a worker thread through BeginInvoke; the progress is freed in finally even
            // when CheckIn throws, and exceptions from CheckIn are not caught here.
            Progress progress = ProgressManager.Instance.FindOrCreateProgress();
            progress.Min = -1;
            progress.Max = 10;
            progress.Start(LocalizedString.Get("Message.CheckInProgress", document.Name));

            try
            {
                PMZalreTix.Root.DocumentService.CheckIn(document.Id, path, msg, true);

                bool isInSEFolder = PMZalreTix.Root.DocumentService.IsInSEFolder(document.Id);
                string storage = PMZalreTix.Root.DocumentService.GetStoragePath(document.Id);
                // Storage and source paths are compared without regard to case, so "C:\A.doc" and
                // "c:\a.doc" count as the same file.
                if (!isInSEFolder && string.Compare(storage, path, true) != 0)
                {
                    try
                    {
                        bool? ret = PMZalreTix.Root.DocumentService.ShouldOpenDiskVersion(document.Id);
                        // A null answer triggers saving the document to the file system; true or
                        // false leave it as is.
                        if (!ret.HasValue)
                            PMZalreTix.Root.DocumentService.SaveDocumentOnFileSystem(document.Id);
                    }
                    catch (IOException exception)
                    {
                        Trace.WriteLine("UpdFInNewVer: " + exception);
                        PMZalreTix.Root.PromptFactory.ShowError("Message.File.InUse", null, document.Name);
                    }
                }
                else
                    if (isInSEFolder && File.Exists(document.FullPath))
                    {
                        try
                        {
                            FileHelper.SecureFileDelete(document.FullPath);
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine("UpdFInNewVer: " + exc);
                        }
                    }
            }
            finally
            {
                ProgressManager.Instance.FreeCurrentProgress(progress);
            }
        }

        public static void AddFilesAsNewVersion(PMDocument document, string[] paths)
        {
            // A null or empty path array, or a null document, returns before any service call.
            if ((paths == null) || (paths.Length == 0)) return;
            if (document == null) return;
            Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;

            try
            {
                // Requires the document to be early or already checked out.
                Assert.IsValid(document.IsEarly || document.IsCheckedOut, "Invalid folder");

                // Only the first path is tested here; with several paths, the check below rejects
                // the call after this test.
                if (!File.Exists(paths[0])) return;

                // A document already checked out by the local peer cannot take a file as a new
                // version.
                if (PMZalreTix.Root.DocumentService.IsCheckOutByPeer(document.Id, localPeerId))
                {
                    PMZalreTix.Root.PromptFactory.ShowError("Message.DocModifOptionUnavailable");
                    return;
                }

                if (paths.Length > 1)
                {
                    PMZalreTix.Root.PromptFactory.ShowError("Message.AddOnlyOneRelease", null, paths[0], document.Name);
                    return;
                }

                if (PMZalreTix.Root.PromptFactory.AskConfirm("Message.AddFileAsNewVersion", null, paths[0], document.Name) != (int)DialogResult.None) return;

                // Extensions compare without regard to case, so ".DOCX" matches ".docx", while
                // ".pdf" against ".docx" is refused.
                if (string.Compare(Path.GetExtension(paths[0]), Path.GetExtension(document.Name), true) != 0)
                {
                    PMZalreTix.Root.PromptFactory.ShowAlert("Message.Error.ExtensionDifferent", null, paths[0], document.Name);
                    return;
                }

                OpenDocContext context = new OpenDocContext();
                context.SetProperty(OpenDocProperty.ReadWrite, true);
                context.SetProperty(OpenDocProperty.AddFileAsNewVersion, true);

                // Checks out read-write with the new-version flag set; a failed check-out ends
                // here.
                if (!DocumentOpener.CheckOutDoc((XDocument)document.Object, context)) return;

                // The suggested message embeds the current time; a null or empty answer means the
                // user cancelled, and the check-out made just above is undone.
                string message = DocumentOpener.GetCheckInMessage(LocalizedString.Get("checkin_msg", DateTime.Now));
                if (string.IsNullOrEmpty(message))
                {
                    PMZalreTix.Root.DocumentService.UndoCheckOut(document.Id);
                    return;
                }

                // Add as new version of a document
                ZalreTixAction<IPMObject, string, string> action = new ZalreTixAction<IPMObject, string, string>(InternalAddFilesAsNewVersion);
                // Returns before the check-in finishes; the worker uses only the first path.
                action.BeginInvoke(document, paths[0], message, EndCheckIn, null);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("+FAsNwV : " + exc);
                throw;
            }
        }

        static void EndCheckIn(IAsyncResult ar)
        {
        }

        private static void Paste(PMDocument document)
        {
            if (document == null) return;

            IDataObject data = Clipboard.GetDataObject();
            if (data == null) return;

            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only file-drop data is handled; other clipboard formats are ignored.
                string[] files = data.GetData(DataFormats.FileDrop) as string[];
                if ((files != null) && (files.Length > 0))
                {
                    // The clipboard is cleared before AddFilesAsNewVersion runs its checks, so the
                    // files are consumed even when those checks refuse them.
                    Clipboard.Clear();

                    AddFilesAsNewVersion(document, files);
                }
            }
        }
        
        private static void AddToIndex(IList<IPMObject> objs)
        {
            if (objs == null || objs.Count == 0) return;
            Progress progress = ProgressManager.Instance.FindOrCreateProgress();
            progress.Min = 0;
            // Max starts at the selection size; objects that are neither documents nor releases
            // lower Max so the bar can still reach the end.
            progress.Max = objs.Count;
            progress.Start("....");
            try
            {
                foreach (IPMObject o in objs)
                {
                    if (o is PMDocument)
                    {
                        PMDocument document = (PMDocument)o;
                        XDocument doc = (XDocument)o.Object;
                        // Incomplete documents are skipped with no progress step.
                        if (!DocumentOpener.IsDocumentComplete(doc))
                        {
                            continue;
                        }
                        
                        // A document is indexed when the service reports it unindexed or when
                        // neither index flag is set on the node.
                        if (!PMZalreTix.Root.DocumentService.IsDocumentIndexed(doc.Id) || (!document.IsIndexed && !document.IsPartialIndexed))
                            PMZalreTix.Root.SearchService.IndexDocument(doc.Id);

                        IList<XRelease> releases = PMZalreTix.Root.DocumentService.GetReleaseHistory(doc.Id);
                        foreach (XRelease release in releases)
                        {
                            bool isReleasePartialIndexed = ((release.Characteristics & XReleaseCharacteristics.PartialIndexed) == XReleaseCharacteristics.PartialIndexed);
                            bool isReleaseIndexed = ((release.Characteristics & XReleaseCharacteristics.Indexed) == XReleaseCharacteristics.Indexed);

                            // Given the grouping, a release is indexed when it is not deleted and
                            // the service reports it unindexed, or whenever neither flag is set,
                            // deleted or not.
                            if ((!release.IsDeleted && !PMZalreTix.Root.DocumentService.IsReleaseIndexed(release.Id)) || (!isReleasePartialIndexed && !isReleaseIndexed)) PMZalreTix.Root.SearchService.IndexRelease(release.Id);
                        }

                        progress.Next("Label.IndexingDocument ", document.RealName);
                    }
                    else
                        if (o is PMRelease)
                        {
                            PMRelease release = (PMRelease)o;
                            if (!PMZalreTix.Root.DocumentService.IsReleaseIndexed(o.Id) || (!release.IsIndexed && !release.IsPartialIndexed))
                                PMZalreTix.Root.SearchService.IndexRelease(o.Id);
                            progress.Next("Label.IndexingRelease  ", o.RealName, release.Sequence.ToString());
                        }
                        else
                            progress.Max -= 1;
                }
            }
            catch (Exception exc)
            {
                // The first exception stops the remaining objects and is shown to the user; the
                // finally block still frees the progress.
                PMZalreTix.Root.PromptFactory.ShowError(exc, false);
            }
            finally
            {
                ProgressManager.Instance.FreeCurrentProgress(progress);
            }
        }

        public static void CheckIn(IEnumerable<IPMObject> nodes, object state)
        {
            // A null message means cancellation; an empty string still proceeds.
            string message = DocumentOpener.GetCheckInMessage("_");
            if (message == null) return;

            // Only selected objects backed by a document record are synchronized, in one
            // registered task.
            IEnumerable<XDocument> documents = nodes.Select(node => node.Object).OfType<XDocument>();
            TaskPlayer.Register(SynchronizeDocumentTask.CreateTask(documents, message));
        }

        private static void MergeConflictReleases(PMDocument document)
        {
            if (document == null) throw new ArgumentNullException("document");

            IList<XRelease> releases = PMZalreTix.Root.DocumentService.GetConflictedReleases(document.Id);
            // Exactly one conflicted release reports that there is no conflict; any other count,
            // zero included, goes on to the merge.
            if (releases.Count == 1)
                PMZalreTix.Root.PromptFactory.ShowError(LocalizedString.Get("Message.NoConflictFound"));
            else
            {
                OpenDocContext context = new OpenDocContext();
                context.SetProperty(OpenDocProperty.MergeReleases, true);
                DocumentOpener.MergeReleases(releases, context);
            }
        }
    }
}
