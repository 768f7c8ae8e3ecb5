/*
 * Wraps a single IDocument as an explorer list item: it supplies the document's display name,
 * font, colour, icon overlay, tooltip and column values, and exposes the document's non-deleted
 * releases as child nodes. Before it offers or performs an action, it asks the permission manager
 * for the current peer's rights on the document, and those rights decide which context-menu
 * entries appear and which attributes are supported. Menu entries carry verbs that come back
 * through ExecuteVerb, which collects the Ids of the selected DocumentNode items and hands them to
 * the shared document UI logic. Instances are obtained through the item node cache, and the
 * constructor rejects any object that is not a document. An external drop of exactly one existing
 * file is accepted and added as a new version of this document.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.DocumentService;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;
using SEInterfaces.Remotable;

using DocumentCharacteristics = SEInterfaces.DocCharact;
namespace ZalreTix1_1.Explorer.Nodes.Grp
{
    public class DocumentNode : Com.EltaNex.Common.UI.NextUI.UIItemFolder
    {
        /// <summary>
        /// Receives the tooltip text produced by GetDocumentOverlay. Both GetInfoTip and GetIcon
        /// overwrite it, so it holds whatever the last of those two calls produced.
        /// </summary>
        private string tips = string.Empty;
        public DocumentNode(ISEObject obj)
            : base(obj)
        {
            // Every other member reaches the document through the Document property, which casts
            // Object with "as". Rejecting non-documents here keeps that cast from ever yielding
            // null later.
            if (!(obj is IDocument))
                throw new ArgumentException("Must be a document", "obj");
        }

        #region Properties

        /// <summary>
        /// A document shows the same column set as a folder, and GetColumnProperty uses the folder
        /// column properties for the same reason.
        /// </summary>
        public override IList<UIColumnType> Columns
        {
            get { return ColumnPropertiesHelper.GetFolderColumns(); }
        }

        public override bool UseGrouping
        {
            get { return true; }
        }

        public override string Name
        {
            get
            {
                return Document.Name;
            }
        }

        /// <summary>
        /// When the search client is disabled, every document counts as indexed. ForeColor then
        /// never applies the non-indexed colour, and the context menu never offers the add-to-index
        /// entry. Otherwise the whole IsIndexed flag must be set in Characteristics.
        /// </summary>
        private bool IsIndexed
        {
            get
            {                
                if (!Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.Enabled)
                    return true;
                
                return (Document.Characteristics & DocumentCharacteristics.IsIndexed) == DocumentCharacteristics.IsIndexed;
            }
        }

        /// <summary>
        /// Uses the opposite default from IsIndexed: with search disabled nothing is partially
        /// indexed, so GetColumnValue never adds the "*" name prefix.
        /// </summary>
        private bool IsPartialIndexed
        {
            get
            {
                if (!Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.Enabled)
                    return false;

                return (Document.Characteristics & DocumentCharacteristics.IsIndexedPartially) == DocumentCharacteristics.IsIndexedPartially;
            }
        }

        /// <summary>
        /// Unread documents are drawn in bold and all others in regular style. MarkAsRead is the
        /// path that clears the unread state.
        /// </summary>
        public override System.Drawing.FontStyle FontStyle
        {
            get
            {
                System.Drawing.FontStyle font = System.Drawing.FontStyle.Regular;

                if ((Document.Characteristics & DocumentCharacteristics.IsUnread) == DocumentCharacteristics.IsUnread)
                    font = System.Drawing.FontStyle.Bold;

                return font;
            }
        }

        /// <summary>
        /// Only documents that are not indexed, while search is enabled, take the colour configured
        /// on the search client. All others keep the inherited colour.
        /// </summary>
        public override System.Drawing.Color ForeColor
        {
            get
            {
                if( !IsIndexed)
                    return Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.NonIndexColor;

                return base.ForeColor;
            }
        }

        public override bool FontStyleIsChangeable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The node reports "file" for itself, while GetNodeGroupingTypes returns "release", the
        /// node kind that GetChildren produces.
        /// </summary>
        public override string NodeGroupingType
        {
            get
            {
                return "file";
            }
        }

        /// <summary>
        /// Returns null if Object is not an IDocument, which the constructor rules out.
        /// </summary>
        internal IDocument Document
        {
            get
            {                
                return this.Object as IDocument;
            }
        }

        public override Com.EltaNex.UI.NodeType NodeType
        {
            get
            {                
                return Com.EltaNex.UI.NodeType.NODE_TYPE_DOCUMENT;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Both factory methods go through ItemNodeCache with the document node type and no extra
        /// constructor arguments. They cast the result with "as", so a cached node of another type
        /// would come back as null. "new" hides the static methods of the base folder class.
        /// </summary>
        public static new DocumentNode CreateItem(IDocument doc)
        {            
            return ItemNodeCache.CreateLoadItemNode(typeof(DocumentNode), Com.EltaNex.UI.NodeType.NODE_TYPE_DOCUMENT, doc, new object[0]) as DocumentNode; 
        }

        public static new DocumentNode LoadItem(IDocument doc)
        {            
            return ItemNodeCache.LoadItemNode(typeof(DocumentNode), Com.EltaNex.UI.NodeType.NODE_TYPE_DOCUMENT, doc, new object[0]) as DocumentNode;
        }

        public override UIColumnProperty GetColumnProperty(UIColumnType colType)
        {
            return ColumnPropertiesHelper.GetFolderColumnProperty(colType);
        }

        public override IEnumerable<string> GetNodeGroupingTypes()
        {
            string[] ret = new string[] { "release" };

            return ret;
        }

        /// <summary>
        /// Acts on the whole selection, not just this node. Document and release nodes are each
        /// opened by Id, with the release flag set only for release nodes. Any other node type in
        /// the selection is skipped silently.
        /// </summary>
        public override void Open(IList<UIItemNode> nodes, IntPtr hWnd)
        {
            SEInterfaces.UILogic.IDocumentLogic docLogic = UILogic.UILogicSingleton.GetDocumentLogic();

            foreach (UIItemNode node in nodes)
            {
                if ((node.NodeType == Com.EltaNex.UI.NodeType.NODE_TYPE_DOCUMENT)||
                    (node.NodeType == Com.EltaNex.UI.NodeType.NODE_TYPE_RELEASE))
                {
                    bool openRelease = node.NodeType == Com.EltaNex.UI.NodeType.NODE_TYPE_RELEASE;
                    docLogic.OpenDocumentOrRelease(
                        hWnd, 
                        node.Id,
                        false,
                        openRelease,
                        null,
                        null);
                }
            }
        }

        /// <summary>
        /// Returns null when the peer lacks READ, or when the file is still missing after SaveOnFS
        /// has tried to write it to disk. The second Exists check covers that failed save.
        /// FileShare.ReadWrite lets other writers keep the file open while this read-only stream
        /// exists, and the caller must dispose the returned stream.
        /// </summary>
        public override System.IO.Stream GetStream()
        {
            System.IO.Stream ret = null;
            Com.EltaNex.Common.CalneDex.Permissions.Permission perm = 
                Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.GetPermission(Id, Data.PeerId);
            if (perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.READ))
            {
                string filePath = Document.FullPath;

                if (!System.IO.File.Exists(filePath))
                    Document.SaveOnFS();

                if (System.IO.File.Exists(filePath))
                    ret = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);                
            }
            return ret;
        }

        /// <summary>
        /// Each attribute maps to one or two rights of the current peer: delete and drag need
        /// DELETE, rename needs WRITE, show-in-folder needs READ, and open needs both WRITE and
        /// READ. Unlisted attributes fall through to the base class.
        /// </summary>
        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            Com.EltaNex.Common.CalneDex.Permissions.Permission perm = 
                Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.GetPermission(Id, Data.PeerId);

            switch (attribute)
            {
                case UIItemAttribute.CAN_DELETE:
                    return perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.DELETE);

                case UIItemAttribute.CAN_RENAME:
                    return perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.WRITE);

                case UIItemAttribute.CAN_OPEN:
                    return perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.WRITE) &&
                        perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.READ);
                case UIItemAttribute.CAN_SHOW_IN_FOLDER:
                    return perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.READ);
                
                case UIItemAttribute.CAN_DRAG:
                    return perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.DELETE);
                case UIItemAttribute.CAN_DROP:
                    return false;
                case UIItemAttribute.ValidLeftPaneElement:
                    // a document is listed, not a tree node (the folders' tree children are folders)
                    return false;

                default:
                    return base.SupportAttribute(attribute);
            }

        }

        /// <summary>
        /// The name is trimmed before it is assigned and committed. A null name throws inside the
        /// try, so every failure, including a failed commit, is shown in an error box with no owner
        /// window and reported as false.
        /// </summary>
        public override bool Rename(string newName)
        {
            bool renamed = true;
            try            
            {            
                string fixedName = newName.Trim();

                Document.Name = fixedName;
                
                Document.CommitChanges();
            }
            catch (Exception exp)
            {                
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(IntPtr.Zero, exp, false);
                renamed = false;
            }

            return renamed;
        }

        public override void Delete(IList<UIItemNode> nodes, IntPtr hWnd)
        {
            // The whole selection goes to the directory deletion routine, which handles mixed file
            // and folder selections.
            DirectoryNode.DeleteFolderFiles(nodes, hWnd);
        }

        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            // Shared by the multi-selection cases, which fill it with the Ids of the DocumentNode
            // items in the selection and skip any other node kind. It is created fresh on each
            // call.
            List<Guid> list = new List<Guid>();
            switch (verb)
            {
                case UIMenuItemVerb.MAIN_MENU_CONFLICT:
                    // The merge runs only for a single selection, and it merges this node's
                    // document rather than reading it from the list.
                    if (nodes.Count == 1)
                    {
                        ExplorerManager.DocumentUILogic.MergeDocument(this.Document, false, hWnd, null);
                    }
                    break;


                case UIMenuItemVerb.MAIN_MENU_OPEN_WITH:
                    {
                        foreach (UIItemNode tmp in nodes)
                        {
                            DocumentNode node = tmp as DocumentNode;
                            if (node != null)
                                ExplorerManager.DocumentUILogic.OpenWith(hWnd,node.Id);
                        }
                    }
                    break;
                case UIMenuItemVerb.MAIN_MENU_DELETE:
                    Delete(nodes, hWnd);
                    break;

                case UIMenuItemVerb.MAIN_MENU_EDIT_CHECKIN:                    
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            list.Add(doc.Id);
                    }
                    if (list.Count > 0)
                        ExplorerManager.DocumentUILogic.CheckIn(list, false, hWnd);
                    break;
                case UIMenuItemVerb.MAIN_MENU_EDIT_FORCE_SYNCHRO:
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            list.Add(doc.Id);
                    }
                    if (list.Count > 0)
                        ExplorerManager.DocumentUILogic.ForczalreTixhronization(list, hWnd);
                    break;
                case UIMenuItemVerb.MAIN_MENU_UNDO_CHECKOUT:
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            list.Add(doc.Id);
                    }
                    // A single Id uses the scalar UndoCheckOut overload; two or more use the list
                    // overload. An empty list calls neither.
                    if (list.Count == 1)
                        ExplorerManager.DocumentUILogic.UndoCheckOut(list[0], hWnd);
                    else if (list.Count > 1)
                        ExplorerManager.DocumentUILogic.UndoCheckOut((IList<Guid>)list, hWnd);
                    break;
                case UIMenuItemVerb.MAIN_MENU_EDIT_MODIFY:
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            ExplorerManager.DocumentUILogic.OpenForModification(doc.Id, false, hWnd, null);
                    }
                    break;
                case UIMenuItemVerb.MAIN_MENU_OPEN_READ_ONLY:
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            ExplorerManager.DocumentUILogic.OpenDocumentReadOnly(hWnd, doc.Id, false);
                    }
                    break;
                // Print, properties, history and find-in-file act only on this node, whatever else
                // is selected.
                case UIMenuItemVerb.MAIN_MENU_EDIT_PRINT:
                    ExplorerManager.DocumentUILogic.Print(this.Id, hWnd);
                    break;
                case UIMenuItemVerb.MAIN_MENU_FILE_PROPERTIES:
                    // Under a search result folder, the properties view is loaded into the main
                    // explorer instead of being refreshed in place.
                    if (this.Parent is SearchResultFolder)
                        ZalreTix1_1.UI.SEUIMain.Instance.Explorer.LoadView(GetRightView(ZalreTix1_1.UI.Views.ViewNames.FILE_UPDATE_VIEW));
                    else
                        this.RefreshView(ZalreTix1_1.UI.Views.ViewNames.FILE_UPDATE_VIEW, true);
                    break;
                case UIMenuItemVerb.MAIN_MENU_FILE_HISTORY:
                    this.RefreshView(ZalreTix1_1.UI.Views.ViewNames.FILE_HISTORY_VIEW, true);
                    break;
                case UIMenuItemVerb.MARK_READ:
                    MarkAsRead(nodes, hWnd, true);
                    break;
                case UIMenuItemVerb.FIND_IN_FILE:
                    this.RefreshView(ZalreTix1_1.UI.Views.ViewNames.FIND_FILE_VIEW, true);
                    break;
                case UIMenuItemVerb.ADD_TO_INDEX:
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            list.Add(doc.Id);
                    }
                    ExplorerManager.DocumentUILogic.AddToIndex(hWnd,list.ToArray(),true);
                    break;

                case UIMenuItemVerb.DELETE_FROM_INDEX:
                    foreach (UIItemNode tmp in nodes)
                    {
                        DocumentNode doc = tmp as DocumentNode;
                        if (doc != null)
                            list.Add(doc.Id);
                    }
                    ExplorerManager.DocumentUILogic.DeleteFromIndex(hWnd, list.ToArray(), true);
                    break;

            }
        }

        /// <summary>
        /// Documents that are already read are skipped. For unread ones, the flag change and
        /// CommitLocally run under a lock on the document object, so two markers cannot interleave
        /// between setting and committing. Directory nodes are handed to the directory routine with
        /// its own error handling turned off. When handleError is true the exception propagates to
        /// the caller; otherwise it is shown in a box owned by hWnd. ExecuteVerb passes true.
        /// </summary>
        static void MarkAsRead( IEnumerable<UIItemNode> nodes, IntPtr hWnd , bool handleError )
        {
            try
            {
                foreach (UIItemNode tmp in nodes)
                {
                    DocumentNode doc = tmp as DocumentNode;
                    if (doc != null)
                    {
                        if (!doc.Document.IsRead)
                        {
                            lock (doc.Document)
                            {
                                doc.Document.IsRead = true;
                                doc.Document.CommitLocally();
                            }
                        }
                    }
                    else if (tmp is DirectoryNode)
                        DirectoryNode.MarkAsRead(hWnd, (tmp as DirectoryNode).Folder, false);
                }
            }
            catch (Exception e)
            {
                if (handleError)
                    throw;
                else
                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(hWnd, e, false);
            }
        }
       

        /// <summary>
        /// Three view names are recognised, and any other name returns null. The file and history
        /// views take a small icon looked up from the name's extension. The history view passes no
        /// parent node. The find view passes no node and the document in its place.
        /// </summary>
        public override UIViewProperty GetRightView(string viewName)
        {

            UIViewProperty prop = null;

            System.Drawing.Icon icon;
            if (viewName == ZalreTix1_1.UI.Views.ViewNames.FILE_UPDATE_VIEW)
            {
                icon = Com.EltaNex.UI.ImageHelper.GetIconOfFileExt(System.IO.Path.GetExtension(Name), Com.EltaNex.UI.ImageHelper.IconSize.Small);

                prop = new UIViewProperty(typeof(ZalreTix1_1.UI.Views.SEFileView),
                    this,
                    Parent,
                    LocalizedString.Get("Title.FilePane", Name),
                    icon.ToBitmap(),
                    viewName);
            }
            else if (viewName == ZalreTix1_1.UI.Views.ViewNames.FILE_HISTORY_VIEW)
            {
                icon = Com.EltaNex.UI.ImageHelper.GetIconOfFileExt(System.IO.Path.GetExtension(Name), Com.EltaNex.UI.ImageHelper.IconSize.Small);

                prop = new UIViewProperty(typeof(ZalreTix1_1.UI.Views.SEHistoryView),
                    this,
                    null,
                    LocalizedString.Get("Label.history_of", Name),
                    icon.ToBitmap(),
                    viewName);
            }
            else if (viewName == ZalreTix1_1.UI.Views.ViewNames.FIND_FILE_VIEW)
            {
                prop = new UIViewProperty(typeof(ZalreTix1_1.UI.Views.SESearchView),
                    null,
                    this.Document,
                    LocalizedString.Get("Search.InDoc", Name),
                    Com.EltaNex.UI.ImageHelper.GetBitmap("image.Find"),
                    ZalreTix1_1.UI.Views.ViewNames.FIND_FILE_VIEW);
            }
                

            return prop;
        }

        /// <summary>
        /// Builds a fresh menu through the same code path as the context menu, so both always list
        /// identical entries.
        /// </summary>
        public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            UIMenuItem menu = new UIMenuItem();
            GetContextMenu(menu, nodes);
            return menu;
        }

        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            // Adds nothing when the node has no parent or sits under the launchpad, so those
            // placements get an empty menu from this class.
            if (Parent != null && Parent.NodeType != Com.EltaNex.UI.NodeType.NODE_TYPE_LAUNCHPAD)
            {
                Com.EltaNex.Common.CalneDex.Permissions.Permission perm = 
                    Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.GetPermission(Id, Data.PeerId);

                bool hasPermRead = perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.READ);
                // The "write" flag here is the WRITE right. It gates conflict and check-in
                // entries, and the delete entry at 532 also checks WRITE.
                bool hasPermWrite = perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.WRITE);
                // Cleared as soon as any selected node is not a document. The loop breaks there
                // because a single mismatch is enough.
                bool allDocs = true;
                bool fileIsIndexed = IsIndexed;
               
                foreach (UIItemNode tmp in nodes)
                {
                    if (tmp.NodeType != Com.EltaNex.UI.NodeType.NODE_TYPE_DOCUMENT)
                    {
                        allDocs = false;
                        break;
                    }
                }

                UIMenuItem mnuItem ;
                // The state-specific entries appear only when exactly one document is selected,
                // and they read this node's document state. Example: a document not in conflict,
                // checked out by another peer, complete and not forced, gets the force-checkout
                // entry. The same document with an incomplete check-out gets no checkout entry at
                // all.
                if (nodes.Count == 1)
                {

                    if (allDocs)
                    {
                        if (!(this.Parent is SearchResultFolder))
                        {
                            mnuItem = menu.Add("Menu.Modif.File", UIMenuItemVerb.MAIN_MENU_FILE_PROPERTIES);
                            mnuItem.Id = "file_prop";
                        }
                        mnuItem = menu.Add("Menu.ReadOnly", UIMenuItemVerb.MAIN_MENU_OPEN_READ_ONLY);
                        mnuItem.Visible = hasPermRead;
                        mnuItem.Id = "file_open_read";
                        // In conflict, the check-in and undo entries are added only when this peer
                        // holds the check-out. The undo entry has no permission-based visibility.
                        if (Document.IsInConflict)
                        {
                            mnuItem = menu.Add("Menu.Conflict", UIMenuItemVerb.MAIN_MENU_CONFLICT);
                            mnuItem.Visible = hasPermWrite;
                            mnuItem.Id = "file_conflict";
                            if (Document.IsCheckOutByPeer(Data.PeerId))
                            {
                                mnuItem = menu.Add("Button.CheckinSelected", "image.sync2", "Button.CheckinSelected", UIMenuItemVerb.MAIN_MENU_EDIT_CHECKIN);
                                mnuItem.Visible = hasPermWrite;
                                mnuItem.Id = "file_checkin";
                                mnuItem = menu.Add("Menu.UndoChkOut", UIMenuItemVerb.MAIN_MENU_UNDO_CHECKOUT);
                                mnuItem.Id = "file_undo_chkout";
                            }
                        }
                        else if (Document.IsCheckedOut)
                        {
                            if (Document.IsComplete && !Document.IsCheckOutForced)
                            {                                
                                if (Document.IsCheckOutByPeer(Data.PeerId))
                                {
                                    mnuItem = menu.Add("Menu.UndoChkOut", UIMenuItemVerb.MAIN_MENU_UNDO_CHECKOUT);
                                    mnuItem.Id = "file_undo_chkout";
                                    mnuItem = menu.Add("Button.CheckinSelected", "image.sync2", "Button.CheckinSelected", UIMenuItemVerb.MAIN_MENU_EDIT_CHECKIN);
                                    mnuItem.Visible = hasPermWrite;
                                    mnuItem.Id = "file_checkin";
                                }
                                else
                                {
                                    mnuItem = menu.Add("Menu.ForceChkOut", "Menu.ChkOut", "Menu.ForceChkOut", UIMenuItemVerb.MAIN_MENU_EDIT_MODIFY);
                                    mnuItem.Visible = hasPermWrite && hasPermRead;
                                    mnuItem.Id = "file_open_modif";
                                }
                            }
                            else if (Document.IsCheckOutForced)
                            {
                                mnuItem = menu.Add("Menu.UndoChkOut", UIMenuItemVerb.MAIN_MENU_UNDO_CHECKOUT);
                                mnuItem.Id = "file_undo_chkout";
                                mnuItem = menu.Add("Button.CheckinSelected", "image.sync2", "Button.CheckinSelected", UIMenuItemVerb.MAIN_MENU_EDIT_CHECKIN);
                                mnuItem.Visible = hasPermWrite;
                                mnuItem.Id = "file_checkin";
                            }
                        }
                        else
                        {
                            // A document that is not checked out offers checkout, visible only
                            // with both WRITE and READ.
                            mnuItem = menu.Add("Menu.ChkOut", UIMenuItemVerb.MAIN_MENU_EDIT_MODIFY);
                            mnuItem.Visible = hasPermWrite && hasPermRead;
                            mnuItem.Id = "file_open_modif";
                        }
                    }
                }

                if (perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.WRITE))
                {
                    if (!(this.Parent is SearchResultFolder))
                    {
                        mnuItem = menu.Add("Menu.Del.File", UIMenuItemVerb.MAIN_MENU_DELETE);
                        mnuItem.Id = "file_delete";
                    }
                }

                // Print, history and open-with need a single document and READ. Print is added but
                // disabled when the document logic reports that it cannot print this document.
                if (nodes.Count == 1 && allDocs && perm.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.READ))
                {
                    mnuItem = menu.Add("Menu.Print", UIMenuItemVerb.MAIN_MENU_EDIT_PRINT);
                    mnuItem.Enabled = ExplorerManager.DocumentUILogic.CanPrint(Document.Id);
                    mnuItem.Id = "file_print";

                    if (!(Parent is SearchResultFolder))
                    {
                        mnuItem = menu.Add("Menu.FileHistory", UIMenuItemVerb.MAIN_MENU_FILE_HISTORY);
                        mnuItem.Id = "file_history";
                    }
                    mnuItem = menu.Add("Menu.OpenWith", string.Empty, "Menu.OpenWith", UIMenuItemVerb.MAIN_MENU_OPEN_WITH);
                    mnuItem.Id = "file_open_with";
                }

                mnuItem = menu.Add("Menu.MarkAsRead", string.Empty, "Menu.MarkAsRead", UIMenuItemVerb.MARK_READ);
                // With several nodes selected the entry is always visible. With one node it shows
                // only when this node's document is unread.
                mnuItem.Visible = nodes.Count > 1 || (nodes.Count == 1 && !Document.IsRead);
                mnuItem.Id = "file_mark_read";

                // The add-to-index entry reads this node's indexed state only. Because IsIndexed
                // is true when search is disabled, the entry is then hidden.
                if (!(this.Parent is SearchResultFolder))
                {
                    if (!fileIsIndexed)
                    {
                        mnuItem = menu.Add("Search.AddToIndex", string.Empty, "Search.AddToIndex", Com.EltaNex.Common.UI.NextUI.UIMenuItemVerb.ADD_TO_INDEX);
                        mnuItem.Id = "rel_add_engine";
                    }
                }

                // Forced synchronisation is offered for any number of nodes, as long as all of
                // them are documents.
                if (allDocs)
                {
                    mnuItem = menu.Add("Menu.ForceSynchro.File", null, "Menu.ForceSynchro.File", UIMenuItemVerb.MAIN_MENU_EDIT_FORCE_SYNCHRO);
                    mnuItem.Id = "file_force_synchro";
                }
            }
        }

        public override string GetInfoTip()
        {
            // The overlay call fills the tips field. Under the launchpad, the document's full path
            // is put in front of the tip, followed by a blank line.
            Document.GetDocumentOverlay(out tips);
            if (Parent != null && Parent.NodeType==Com.EltaNex.UI.NodeType.NODE_TYPE_LAUNCHPAD)
                return Com.EltaNex.Common.Localization.LocalizedString.Get("Label.SEPath") + " " + Document.SEFullPath + "\n\n" + tips;
                
            return tips;
        }

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
            // The main icon is the one associated with the file extension of the name. The overlay
            // starts as an empty image key.
            icon.IconType = IconType.ASSOCIATED;
            icon.Argument = System.IO.Path.GetExtension(Name);

            overlay.IconType = IconType.IMAGEKEY;
            overlay.Argument = string.Empty;

            string overlayImg = string.Empty;

            OverlayDocumentType overType = Document.GetDocumentOverlay(out tips);            
            // Any non-normal state first takes "pencil.ico" as a fallback. States not named in the
            // switch keep that bare name, while listed states use paths under the Helper icon
            // folder, so every non-normal state ends with a non-empty overlay.
            if (overType != OverlayDocumentType.DOC_NORMAL)
            {
                //overlay icon is a pencil to see document has been modified
                overlayImg = "pencil.ico";

                switch (overType)
                {
                    case OverlayDocumentType.DOC_DELETED:
                        overlayImg = "Helper\\Icon\\icon.sync_deleted.ico";
                        break;
                    case OverlayDocumentType.DOC_LOCKED:
                        overlayImg = "Helper\\Icon\\bullet_delete.ico";
                        break;
                    case OverlayDocumentType.DOC_SYNCHRO:
                        overlayImg = "Helper\\Icon\\synchro.ico";
                        break;
                    case OverlayDocumentType.DOC_CONFLICT:
                        overlayImg = "Helper\\Icon\\conflict_open.ico";
                        break;
                    case OverlayDocumentType.DOC_COMING_CONFLICT:
                        overlayImg = "Helper\\Icon\\coming_conflict.ico";
                        break;
                    case OverlayDocumentType.DOC_UNACCEPTED:
                        overlayImg = "Helper\\Icon\\pencil.ico";
                        break;
                    case OverlayDocumentType.DOC_LOCKED_UNAVAILABLE:
                        overlayImg = "Helper\\Icon\\conflict.ico";
                        break;
                }
            }
            
            // For DOC_NORMAL the overlay name stays empty and the overlay argument keeps its empty
            // default.
            if (!string.IsNullOrEmpty(overlayImg))
                overlay.Argument = overlayImg;
        }

        /// <summary>
        /// Only release nodes whose release belongs to this document, compared by document Id, are
        /// accepted as children.
        /// </summary>
        public override bool IsValidChild(UIItemNode node)
        {
            bool ret = false;
            ReleaseNode release = node as ReleaseNode;
            if (release != null && release.Release != null && release.Release.DocumentId == this.Id)
                ret = true;

            return ret;
        }

        public override void GetDefaultSorting(GetSortArgs gsa)
        {
            // Column index 2, descending, is the initial sort for this node's list.
            gsa.ColumnIndex = 2;
            gsa.Sorting = SortOrder.Descending;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Only the SubJobs request yields children; every other type gets an empty list. Deleted
        /// releases are filtered out, and the rest are reversed. Example: a history of [r1, r2
        /// deleted, r3] becomes [r3, r1].
        /// </summary>
        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            List<UIItemNode> myFileDirs = new List<UIItemNode>();

            if (childrenType == UIChildrenType.SubJobs)
            {
                List<IRelease> releases = Document.ReleaseHistory;
                if (releases != null && releases.Count > 0)
                {
                    foreach (IRelease rel in releases)
                    {
                        if (!rel.IsDeleted)
                        {
                            myFileDirs.Add(ReleaseNode.CreateItem(rel));
                        }
                    }

                    myFileDirs.Reverse();
                }
            }


            return myFileDirs;
        }
        
        public override object GetColumnValue(UIColumn column)
        {
            object ret = string.Empty;

            switch (column.ColumnType)
            {
                case UIColumnType.NAME:
                    // While the download is incomplete and below 100, the name carries a progress
                    // prefix. Example: Progress 40, CompletedReleases 2, Count 5 and Name "a.doc"
                    // give "[40%] [2/5] a.doc".
                    GlobalProgressState gps = Document.GetGlobalProgressState();
                    if (!gps.IsComplete && gps.Progress != 100)
                        ret = string.Format("[{0}%] [{1}/{2}] {3}", gps.Progress, gps.CompletedReleases, gps.Count, Name);
                    else
                        ret = Name;

                    // A partially indexed document shows "*" before its bare name, which replaces
                    // any progress prefix built above.
                    if (IsPartialIndexed)
                        ret = "*" + Name;
                    
                    break;
                case UIColumnType.PUBLISHER:
                    ret = Document.MyGroup.Name;
                    break;
                case UIColumnType.UPDATER:
                    // Shows "???" when the document has no recorded modifier. Columns not handled
                    // here return an empty string.
                    ret = Document.Modifier == null ? "???" : Document.Modifier.Name;
                    break;
                case UIColumnType.FILE_SIZE:
                    ret = Document.Size;
                    break;
                case UIColumnType.FILE_VERSION:                    
                    ret = Document.Version;
                    break;
                case UIColumnType.MODIFY_DATE:
                    ret = Document.DateUpdate;
                    break;
                case UIColumnType.FULL_PATH:
                    ret = Document.SEFullPath;                    
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Drag enter and drag over share one rule, so the cursor effect cannot change while the
        /// drag moves over the node.
        /// </summary>
        public override void DragEnter(UIDragEventArgs e)
        {
            DragOverEnter(e);
        }

        public override void DragOver(UIDragEventArgs e)
        {
            DragOverEnter( e );
        }

        /// <summary>
        /// Dropping items from inside the explorer onto a document performs no action.
        /// </summary>
        protected override void InternalDrop( IList<UIItemNode> children, IntPtr handle)
        {            
        }

        /// <summary>
        /// The dropped paths go, under this document's Id, to the logic that adds files as new
        /// versions. Any failure is shown in a box owned by the drop handle instead of propagating.
        /// </summary>
        protected override void ExternalDrop(string[] paths, IntPtr handle)
        {
            try
            {
                ExplorerManager.DocumentUILogic.AddFilesAsNewVersions(Id, paths, handle);
            }
            catch (Exception e)
            {
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(handle, e, false);
            }
        }
        
        static void DragOverEnter( UIDragEventArgs  e )
        {            
            // Defaults to no effect, so internal drags, multi-file drops, directories and missing
            // paths are all refused.
            e.DragArgs.Effect = DragDropEffects.None;
            if (e.FromExternal(e.DragArgs.Data))
            {
                string[] fileNames = e.DragArgs.Data.GetData(DataFormats.FileDrop) as string[];
                // Copy is allowed only for exactly one path that exists as a file. Example: two
                // dropped files, or one dropped directory, leave the effect at None.
                if (fileNames != null && fileNames.Length == 1 && System.IO.File.Exists(fileNames[0]))
                {
                        e.DragArgs.Effect = (System.Windows.Forms.DragDropEffects.Copy);
                }
            }
        }
        #endregion
    }
}
