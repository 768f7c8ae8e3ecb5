/*
 * Represents one folder as a node in the explorer tree and list, wrapping an IFolder. The same
 * class also serves as the "parent folder" entry when backFolder is set, which changes its name,
 * icon, grouping, accepted children and right-pane view. Instances come from ItemNodeCache through
 * the two static factories, with backFolder as the extra constructor argument. Permissions from
 * PermissionManager decide which menu entries, attributes and views are offered. Menu choices
 * return as verbs to ExecuteVerb, which either switches the right view by name through RefreshView
 * or calls the static helpers, and most of those helpers show failures in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTix1_1.UI.Views;
using ZalreTix1_1.UI;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
    public class DirectoryNode : UIItemFolder
    {
        /// <summary>
        /// Set once in the constructor; true makes this node the entry that leads back to the
        /// parent folder instead of a normal folder.
        /// </summary>
        readonly bool backFolder;
        /// <summary>
        /// The object array carries backFolder to the cache, which lines up with the constructor's
        /// second parameter.
        /// </summary>
        public static DirectoryNode CreateItem(IFolder folder, bool backFolder)
        {
            return (DirectoryNode)ItemNodeCache.CreateLoadItemNode(typeof(DirectoryNode), Com.EltaNex.UI.NodeType.Folder, folder, new object[] { backFolder });
        }
        public static DirectoryNode LoadItem(IFolder folder,  bool backFolder)
        {
            return (DirectoryNode)ItemNodeCache.LoadItemNode(typeof(DirectoryNode), Com.EltaNex.UI.NodeType.Folder, folder, new object[] { backFolder });
        }
        public DirectoryNode(ISEObject folder, bool backFolder)
            : base(folder)
        {

            // The parameter is typed ISEObject but anything that is not an IFolder is rejected, so
            // the cast in the Folder property cannot fail for an object passed here.
            if (!(folder is IFolder))
                throw new ArgumentException("Must be a folder", "folder");
            this.backFolder = backFolder;
        }
        /// <summary>
        /// The column is ignored, and folders are always ordered by Name. A null node or a
        /// RecycleNode returns -1, which keeps this node ahead of it. For a back folder, Name is
        /// the localized label, so that label is what gets compared.
        /// </summary>
        public override int CompareTo(UIItemNode node, UIColumn column)
        {
            if (node == null)
                return -1;
            if (node is RecycleNode)
                return -1;
            return Name.CompareTo(node.Name);
        }

        /// <summary>
        /// Grouping key: the back entry goes into its own "parentFolder" group, and every other
        /// folder goes into "files_node".
        /// </summary>
        public override string NodeGroupingType
        {
            get
            {
                if (backFolder)
                    return "parentFolder";
                return "files_node";
            }
        }
        public override bool UseGrouping
        {
            get
            {
                return true;
            }
        }
        public bool IsBackFolder
        {
            get
            {
                return backFolder;
            }
        }
        /// <summary>
        /// Filled lazily on the first Columns read and reused afterwards.
        /// </summary>
        IList<UIColumnType> cols;
        public override IList<UIColumnType> Columns
        {
            get
            {
                if (cols == null)
                    cols = ColumnPropertiesHelper.GetFolderColumns();
                return cols;
            }
        }

        public override Com.EltaNex.UI.NodeType NodeType
        {
            get { return Com.EltaNex.UI.NodeType.Folder; }
        }
        internal IFolder Folder
        {
            get { return (IFolder)Object; }
        }

        public override string Name
        {
            get
            {
                // The back entry shows a localized label in place of the underlying folder's name.
                if (backFolder)
                     return LocalizedString.Get("Label.ParentFolder");
                else
                    return ((ISEObject)Folder).Name;
            }
        }
        /// <summary>
        /// Decides whether a node belongs directly under this folder. A back folder accepts
        /// nothing. A document qualifies when its FolderId equals this Id, and a directory when its
        /// ParentId equals this Id. Any other node type is refused.
        /// </summary>
        public override bool IsValidChild(UIItemNode node)
        {
            bool res = false;
            if (!backFolder)
            {
                if (node is DocumentNode)
                {
                    if (((DocumentNode)node).Document.FolderId == this.Id)
                        res = true;
                }
                else if (node is DirectoryNode)
                {
                    if (((DirectoryNode)node).Folder.ParentId == this.Id)
                        res = true;
                }
            }
            return res;
        }

        public override bool Rename(string newName)
        {
            bool retVal = true;
            try
            {
                // A null newName throws here, and the catch below turns that into an error box and
                // a false result.
                string szNewName = newName.Trim();
                // The duplicate lookup among siblings under the same ParentId runs only when the
                // trimmed name differs from the current one. For example, renaming "Docs" to "
                // Docs " trims back to "Docs", skips the check, and commits the same name.
                if (szNewName != ((ISEObject)Folder).Name && ExplorerManager.FolderService.FolderExists(szNewName, Folder.ParentId))
                {
                    throw new Exception(LocalizedString.Get("Message.duplicate_dirname", szNewName, ((ISEObject)Folder).Name));
                }
                ((ISEObject)Folder).Name = szNewName;
                Folder.CommitChanges();
            }
            catch (Exception ex)
            {
                // Errors are shown with no owner window (IntPtr.Zero), and the caller receives
                // false instead of an exception.
                MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex);
                retVal = false;
            }
            return retVal;
        }
        public override IEnumerable<string> GetNodeGroupingTypes()
        {
            return GroupNode.GroupingTypes();
        }
        public override UIViewProperty GetRightView(string viewName)
        {
            UIViewProperty property;
            // The Read check runs first, so a user without Read sees the no-access message pane
            // whatever view name was asked for, back folder included.
            Permission perm = PermissionManager.GetPermission(Folder, ExplorerManager.PeerService.Local);

            //Not Authorized
            if (!perm.hasPerm(RightEnum.Read))
            {
                property = new UIViewProperty(typeof(SEMessageView), this, LocalizedString.Get("No.Read_right.on", Name),
                    LocalizedString.Get("Title.NoAccessPane"), ImageHelper.GetBitmap("image.UnAuthorized"), viewName);
            }
            //Back
            else if (backFolder && Parent != null && Parent.Parent != null)
            {
                // A back entry with a grandparent delegates the whole view request to the node two
                // levels up. Without a grandparent, it falls through to the normal branches below.
                property = Parent.Parent.GetRightView(viewName);
            }
            else
            {
                //Create Folder View
                if (viewName == ViewNames.DIRECTOTY_CREATE_VIEW)
                {
                    // Creation view: this node is passed as the second argument and the first is
                    // null, unlike the update view below.
                    property = new UIViewProperty(typeof(SEDirView), null, this,
                        LocalizedString.Get("Title.CreateFolder"), ImageHelper.GetBitmap("image.Files"), viewName);
                }
                //Modify Folder View
                else if (viewName == ViewNames.DIRECTORY_UPDATE_VIEW)
                {
                    // Update view: this node is passed first and its Parent second.
                    property = new UIViewProperty(typeof(SEDirView), this, Parent,
                        LocalizedString.Get("Title.DirPane", Name), ImageHelper.GetBitmap("image.Files"), viewName);
                }
                //Check files view
                else if (viewName == ViewNames.FILE_CHECKED_OUT)
                {
                    // A new NotSyncDocumentNode is built for this folder on every request, and it
                    // is parented to this node before the view gets it.
                    NotSyncDocumentNode fNode = new NotSyncDocumentNode(Folder);
                    fNode.Parent = this;
                    property = new UIViewProperty(typeof(SENotSyncDocumentView), fNode, null,
                        LocalizedString.Get("Menu.ChkOutFiles"), ImageHelper.GetBitmap("image.Files"), viewName);
                }
                else
                {
                    // Any view name not matched above gets the navigation view listing this
                    // folder's contents.
                    property = new UIViewProperty(typeof(SENavigationView), this, null, LocalizedString.Get("Title.FilesOf", Name),
                        ImageHelper.GetBitmap("image.Files"), viewName);
                }
            }
            return property;
        }
        public override UIColumnProperty GetColumnProperty(UIColumnType colType)
        {
            return ColumnPropertiesHelper.GetFolderColumnProperty(colType);
        }

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
            icon.IconType = Com.EltaNex.Common.UI.NextUI.IconType.Name;
            // The back entry never gets the deleted overlay; only normal folders flagged IsDeleted
            // get the overlay icon file.
            if (backFolder)
                icon.Argument = "image.Folder.Back";
            else
            {
                icon.Argument = "image.Folder.Normal";
				if (((ISEObject)Folder).IsDeleted)
				{
					overlay.IconType = Com.EltaNex.Common.UI.NextUI.IconType.File;
					overlay.Argument = "Helper\\Icon\\bullet_delete.ico";
				}
            }
        }

        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            return ChildrenHelper.GetFolderChildren(childrenType, Folder);
        }
        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            // Starts from the base answer and overrides only the attributes listed below. Here the
            // permission is looked up by Id and Data.PeerId, whereas menus and views use the
            // Folder and the local peer.
            bool result = base.SupportAttribute(attribute);
            Permission localPerm = PermissionManager.GetPermission(Id, Data.PeerId);
            switch (attribute)
            {
                case UIItemAttribute.NoBack:
                    result = !backFolder;
                    break;
                case UIItemAttribute.MultipleVerbs:
                    result = true;
                    break;
                case UIItemAttribute.Append:
                    result = localPerm.hasPerm(RightEnum.Read);
                    break;
                case UIItemAttribute.SupCopy:
                    result = true;
                    break;
                case UIItemAttribute.SupCut:
                    // Cut needs Modify rights and also requires the folder to be empty.
                    result = localPerm.hasPerm(RightEnum.Modify) && Folder.IsEmpty;
                    break;
                case UIItemAttribute.Save:
                    // Saving into the folder is refused for the back entry even when AddFile is
                    // granted.
                    result = !backFolder && localPerm.hasPerm(RightEnum.AddFile);
                    break;
                case UIItemAttribute.Paste:
                    result = localPerm.hasPerm(RightEnum.Modify);
                    break;
                case UIItemAttribute.Delete:
                    // Deletion is tied to the AddFile right, the same right DeleteFolderFiles and
                    // the menu check.
                    result = localPerm.hasPerm(RightEnum.AddFile);
                    break;
                default:
                    break;
            }
            return result;
        }

        public override object GetColumnValue(UIColumn column)
        {
            // Only the Media column, which shows Name, and the Remark column, which shows
            // Description, have values; every other column shows an empty string.
            object res = string.Empty;
            switch (column.ColumnType)
            {

                case UIColumnType.Media:
                    res = Name;
                    break;
                case UIColumnType.Remark:
                    res = Folder.Description;
                    break;
            }
            return res;
        }
        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            switch (verb)
            {
                case UIMenuItemVerb.Refresh:
                    // Refresh re-requests the view with an empty name, and the view-creating verbs
                    // below pass their view name to RefreshView.
                    RefreshView(string.Empty, true);
                    break;
                case UIMenuItemVerb.CreateDir:
                    RefreshView(ViewNames.DIRECTOTY_CREATE_VIEW, true);
                    break;
                case UIMenuItemVerb.ModifyProperty:
                    RefreshView(ViewNames.DIRECTORY_UPDATE_VIEW, true);

                    break;
                case UIMenuItemVerb.Delete:
                    Delete(nodes, hWnd);
                    break;
                case UIMenuItemVerb.AddFiles:
                    AddFiles(Id, hWnd);
                    break;
                case UIMenuItemVerb.CheckOutFiles:
                    RefreshView(ViewNames.FILE_CHECKED_OUT, true);
                    break;
                case UIMenuItemVerb.Paste:
                    Paste(Id, nodes, hWnd);
                    break;
                case UIMenuItemVerb.NewItem:
                    NewItem(hWnd, Folder);
                    break;
                case UIMenuItemVerb.MarkAsRead:
                    MarkAsRead(hWnd, Folder, true);
                    break;
                case UIMenuItemVerb.ForceSynchro:
                    // Only DirectoryNode entries in the selection are collected, and the
                    // synchronization call is skipped when none were found.
                    List<Guid> ids = new List<Guid>();
                    foreach (UIItemNode node in nodes)
                    {
                        DirectoryNode n = node as DirectoryNode;
                        if (n != null) ids.Add(n.Id);
                    }
                    if (ids.Count >0) ExplorerManager.FolderUILogic.ForceFolderSynchronization(ids, hWnd);
                    break;
                default:
                    break;
            }
        }
		/// <summary>
		/// Marks every non-deleted unread document in the folder as read. Each document is locked
		/// while its flag is set and committed locally. The first failure leaves the loop, so
		/// documents after it stay unread. With handleError the error is shown; otherwise it is
		/// rethrown to the caller.
		/// </summary>
		public static void MarkAsRead(IntPtr hWnd, IFolder parentFolder, bool handleError)
		{
			try
			{
				foreach (Com.EltaNex.Common.DocumentService.IDocument doc in parentFolder.Documents)
				{
					if (!doc.IsDeleted && !doc.IsRead)
					{
						lock (doc)
						{
							doc.IsRead = true;
							doc.CommitLocally();
						}
					}
				}
			}
			catch (Exception exception)
			{
                if (handleError)
                    MessageBoxHelper.Get().ShowError(hWnd, exception);
                else
                    throw;
			}
		}
		public static void NewItem(IntPtr hWnd, IFolder folder)
		{
			try
			{
                SEUIMain.Instance.NewItem(folder);
            }
			catch (Exception exception)
			{
				MessageBoxHelper.Get().ShowError(hWnd, exception);
			}
		}

        /// <summary>
        /// Only a file-drop list on the clipboard is pasted, and it goes to the folder with the
        /// given id. The finally block clears the clipboard after every attempt, whether the paste
        /// succeeded, failed, or found no file list.
        /// </summary>
        public static void Paste(Guid id, IList<UIItemNode> nodes, IntPtr hWnd)
		{
			try
			{
				try
				{
					IDataObject dataPaste = Clipboard.GetDataObject();
					if (dataPaste.GetDataPresent(DataFormats.FileDrop))
					{
                        string[] strs = dataPaste.GetData(DataFormats.FileDrop) as string[];
						if (strs != null && strs.Length > 0)
						{
							// The add runs with the container form's handle, while errors use the
							// hWnd passed in.
							ExplorerManager.FolderUILogic.AddFilesAndFolders(ExplorerManager.ContainerForm.Handle, strs, id);
						}
					}
				}
				catch (Exception exception)
				{
					MessageBoxHelper.Get().ShowError(hWnd, exception);
				}
			}
			finally
			{
				Clipboard.Clear();
			}
		}

        public static void AddFiles(Guid folderId, IntPtr hWnd)
        {
            try
            {
                string[] fileNames;
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    // FilterIndex is 1-based, so 2 preselects "All files (*.*)".
                    dialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                    dialog.FilterIndex = 2;
                    dialog.Multiselect = true;
                    // Cancelling the dialog returns quietly without adding anything.
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    fileNames = dialog.FileNames;
                }
                ExplorerManager.FolderUILogic.AddFilesAndFolders(ExplorerManager.ContainerForm.Handle, fileNames, folderId);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(hWnd, ex);
            }
        }

        /// <summary>
        /// Asks for confirmation and accepts both Yes and OK. It collects the ids of document and
        /// folder nodes and skips all other node types. Then it passes the list to DeleteList in
        /// one call.
        /// </summary>
        public static void DeleteFolderFiles(IList<UIItemNode> nodes, IntPtr hWnd)
        {
            try
            {
                DialogResult dialog = MessageBoxHelper.Get().AskConfirm(hWnd, "se_confirm_suppr_msg");
                if (dialog == DialogResult.Yes || dialog == DialogResult.OK)
                {
                    List<Guid> b = new List<Guid>();
                    bool single = nodes.Count == 1;
                    foreach (UIItemNode node in nodes)
                    {
                        if (node.NodeType == Com.EltaNex.UI.NodeType.Document) b.Add(node.Id);
                        else if (node.NodeType == Com.EltaNex.UI.NodeType.Folder) b.Add(node.Id);
                        else continue;
                        // The AddFile check is made only when exactly one node is selected. For
                        // example, a single folder without AddFile throws a localized message; the
                        // catch then shows it and nothing is deleted. With two or more nodes no
                        // per-node check happens here.
                        if (single)
                        {
                            Permission pcf = PermissionManager.GetPermission(node.Id, Data.PeerId);
                            if (!pcf.hasPerm(RightEnum.AddFile))
                            {
                                string s1 = LocalizedString.Get("DeleteFolderStart", node.Name);
                                throw new Exception(s1);
                            }
                        }
                    }
                    if (b != null && b.Count > 0) ExplorerManager.RightUILogic.DeleteList(hWnd, b);
                }
            }
            catch (Exception exc)
            {
                MessageBoxHelper.Get().ShowError(hWnd, exc);
            }
        }

        public override void Delete(IList<UIItemNode> nodes, IntPtr hWnd)
        {
            DeleteFolderFiles(nodes, hWnd);
        }


        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            // All three menu sources share AddCommonMenus. The background menu treats this node as
            // the single selection.
            AddCommonMenus(menu, nodes);
        }
        public override void GetBackGroundMenu(UIMenuItem menu)
        {
            AddCommonMenus(menu, new UIItemNode[] { this });
        }
        public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            UIMenuItem result = new UIMenuItem();
            AddCommonMenus(result, nodes);
            return result;
        }

        /// <summary>
        /// Builds the folder menu. Rights are read for this folder only, not for each selected
        /// node. supFolders turns false as soon as any selected node is not a folder. For example,
        /// one folder selected with Modify and AddFile yields refresh, properties, new folder, add
        /// files, paste, delete, checked-out files, new item, mark as read and force synchro.
        /// </summary>
        private void AddCommonMenus(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            bool onlyOneNodeSelected = nodes.Count == 1;
            Permission localPerm = PermissionManager.GetPermission(Folder, ExplorerManager.PeerService.Local);
            bool canDirDelete = localPerm.hasPerm(RightEnum.AddFile);
            bool supFolders = true;
            foreach (UIItemNode node in nodes)
            {
                if (node.NodeType != Com.EltaNex.UI.NodeType.Folder)
                {
                    supFolders = false;
                    break;
                }
            }

			UIMenuItem cmenu;
            cmenu = menu.Add("Menu.Refresh", string.Empty, "Menu.Refresh", UIMenuItemVerb.Refresh);
			// Refresh is always added but is visible only for a single selection; the same applies
			// to MarkAsRead below.
			cmenu.Visible = nodes.Count == 1;
			cmenu.Id = "folder_refresh";
			if (localPerm.hasPerm(RightEnum.Modify))
            {
                if (onlyOneNodeSelected)
                {
                    cmenu = menu.Add("Menu.Modif.Dir", UIMenuItemVerb.ModifyProperty);
					cmenu.Id = "folder_prop";
                    cmenu = menu.Add("Menu.New.Dir", "Menu.New.Dir", "Menu.New.Dir", UIMenuItemVerb.CreateDir);
					cmenu.Id = "folder_new";
                    cmenu = menu.Add("Menu.New.File", UIMenuItemVerb.AddFiles);
					cmenu.Id = "folder_add_doc";
                    UIMenuItem fromPaste = menu.Add("Menu.Paste", string.Empty, "Menu.Paste", UIMenuItemVerb.Paste);
					fromPaste.Id = "folder_paste";
                    // Paste starts disabled. It is enabled only when the first selected node
                    // allows Paste and the clipboard holds a file-drop list, which is the only
                    // format Paste handles.
                    fromPaste.Enabled = false;
                    if (nodes[0].SupportAttribute(UIItemAttribute.Paste))
                    {
                        IDataObject dataCopy = Clipboard.GetDataObject();
                        if (dataCopy != null)
                            fromPaste.Enabled = dataCopy.GetDataPresent(DataFormats.FileDrop);
                    }
                }
            }
            if (canDirDelete)
            {
                cmenu = menu.Add("Menu.Del.Dir", UIMenuItemVerb.Delete);
				cmenu.Id = "folder_delete";
            }
            // The checked-out files view needs exactly one selected node, and that node must be a
            // folder.
            if (nodes.Count == 1 && supFolders)
            {
                cmenu = menu.Add("Menu.ChkOutFiles", UIMenuItemVerb.CheckOutFiles);
				cmenu.Id = "folder_chk_out_file;grp_chk_out_file";
            }
            if (localPerm.hasPerm(RightEnum.Modify) && nodes.Count == 1)
            {
                cmenu = menu.Add("Menu.NewItem", string.Empty, "Menu.NewItem", UIMenuItemVerb.NewItem);
				cmenu.Id = "folder_new_item";
            }
            cmenu = menu.Add("Menu.MarkAsRead", string.Empty, "Menu.MarkAsRead", UIMenuItemVerb.MarkAsRead);
			cmenu.Id = "folder_mark_read";
			cmenu.Visible = nodes.Count == 1;
            // Force synchro is offered whenever all selected nodes are folders; ExecuteVerb again
            // keeps only DirectoryNode entries.
            if (supFolders)
            {
                cmenu = menu.Add("Menu.ForceSynchro.Folder", null, "Menu.ForceSynchro.Folder", UIMenuItemVerb.ForceSynchro);
				cmenu.Id = "folder_force_synchro";
            }
        }
        protected override void  InternalDrop(IList<UIItemNode> itemsDragged, IntPtr handle)
        {
            // Drops of nodes dragged from inside the explorer are handed to DragDropHelper,
            // together with this node and its folder.
            DragDropHelper.FolderDropFromInternal(this, Folder, itemsDragged, handle);
        }

        /// <summary>
        /// Paths dropped from outside are added into this folder, and any error is shown against
        /// the drop's window handle.
        /// </summary>
        protected override void  ExternalDrop(string[] paths, IntPtr handle)
        {
            try
            {
                ExplorerManager.FolderUILogic.AddFilesAndFolders(ExplorerManager.ContainerForm.Handle, paths, Id);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(handle, ex);
            }
        }

        public override void DragOver(UIDragEventArgs e)
        {
            // Drag feedback is decided by DragDropHelper from the folder's Group and this node;
            // DragEnter below does the same.
            DragDropHelper.FolderOver(e, Folder.Group, this);
        }

        public override void DragEnter(UIDragEventArgs e)
        {
            DragDropHelper.FolderEnter(e, Folder.Group, this);
        }
    }
}
