/*
 * Tree node for a group's content area. It wraps an IGroup and presents the group's root folder as
 * its own contents. Children, menus and right-hand views are all gated by the local peer's
 * permissions, fetched from PermissionManager on each call. Menu verbs chosen in AddCommonMenus
 * come back through ExecuteVerb. From there they either ask for a view by name through
 * RefreshView, which GetRightView then resolves, or act directly on the root folder through
 * DirectoryNode helpers. Children come from ChildrenHelper, columns from ColumnPropertiesHelper,
 * and drag-and-drop from DragDropHelper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.DocumentService;
using SEInterfaces.MsgBox;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.CalneDex;
using ZalreTix1_1.UI.Views;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
    public class ContentNode : UIItemFolder
    {
        /// <summary>
        /// The argument must be an IGroup, which lets the Group property cast base.Object without
        /// checking.
        /// </summary>
        public ContentNode(ISEObject obj)
            : base(obj)
        {
            if (!(obj is IGroup))
                throw new ArgumentException("Must be a group", "obj");
        }

        public IGroup Group
        {
            get { return (IGroup)base.Object; }
        }

        public override bool UseGrouping
        {
            get { return true; }
        }

        public override string Name
        {
            get { return LocalizedString.Get("Label.Content"); }
        }

        public override NodeType NodeType
        {
            get { return NodeType.CONTENT_NODE; }
        }

        public override IList<UIColumnType> Columns
        {
            get { return ColumnPropertiesHelper.GetFolderColumns(); }
        }

        public static ContentNode LoadItem(IGroup group)
        {
            return (ContentNode)ItemNodeCache.LoadItemNode(typeof(ContentNode), NodeType.CONTENT_NODE, group);
        }

        public static ContentNode CreateItem(IGroup group)
        {
            return (ContentNode)ItemNodeCache.CreateLoadItemNode(typeof(ContentNode), NodeType.CONTENT_NODE, group);
        }

        /// <summary>
        /// This node stands in for the group's root folder. A document or directory is accepted
        /// when its folder or parent id equals this node's Id. A recycle node is accepted when its
        /// group id equals that Id. Any other node type is rejected.
        /// </summary>
        public override bool IsValidChild(UIItemNode node)
        {
            bool result = false;

            if (node is DocumentNode)
            {
                if (((DocumentNode)node).Document.FolderId == this.Id)
                    result = true;
            }
            else if (node is DirectoryNode)
            {
                if (((DirectoryNode)node).Folder.ParentId == this.Id)
                    result = true;
            }
            else if (node is RecycleNode)
            {
                if (((RecycleNode)node).Group.Id == this.Id)
                    result = true;
            }

            return result;
        }

        public override IEnumerable<string> GetNodeGroupingTypes()
        {
            return GroupNode.GroupingTypes();
        }

        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            AddCommonMenus(menu, nodes);            
        }

        public override void GetBackGroundMenu(UIMenuItem menu)
        {
            AddCommonMenus(menu, new List<UIItemNode>() { this });
        }

        public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            UIMenuItem menu = new UIMenuItem();

            AddCommonMenus(menu, nodes);

            return menu;
        }

        /// <summary>
        /// View verbs only pass a view name to RefreshView. REFRESH passes an empty name, which
        /// GetRightView maps to the navigation view. NEW_ITEM and MARK_READ act on the group's root
        /// folder. ADD_FILES and PASTE pass this node's Id as the target. Unlisted verbs do
        /// nothing.
        /// </summary>
        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            switch (verb)
            {
                case UIMenuItemVerb.REFRESH:
                    RefreshView(string.Empty, true);
                    break;
                case UIMenuItemVerb.CHK_OUT_FILE:
                    RefreshView(ViewNames.FILE_CHECKED_OUT, true);
                    break;
                case UIMenuItemVerb.GROUP_PROPERTY:
                    RefreshView(ViewNames.GROUP_VIEW, true);
                    break;
                case UIMenuItemVerb.FILTER_NAME:
                    RefreshView(ViewNames.FIND_FILE_VIEW, true);
                    break;
                case UIMenuItemVerb.NEW_ITEM:
                    DirectoryNode.NewItem(hWnd, Group.RootFolder);
                    break;
                case UIMenuItemVerb.MARK_READ:
                    DirectoryNode.MarkAsRead(hWnd, Group.RootFolder, true);
                    break;
                case UIMenuItemVerb.CRATE_DIRECTORY:                    
                    RefreshView(ViewNames.DIRECTOTY_CREATE_VIEW, true);                    
                    break;
                case UIMenuItemVerb.ADD_FILES:
                    DirectoryNode.AddFiles(Id, hWnd);
                    break;
                case UIMenuItemVerb.PASTE:
                    DirectoryNode.Paste(Id, nodes, hWnd);
                    break;
            }
        }

        /// <summary>
        /// Shared by the context, background and dynamic menus. The background menu passes a list
        /// holding only this node. When the user has write permission, nodes must hold at least one
        /// entry, because nodes[0] is read.
        /// </summary>
        private void AddCommonMenus(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            Permission perms = PermissionManager.GetPermission(Group, ExplorerManager.PeerService.Local);
            bool read = perms.hasPerm(RightEnum.READ);
            
            UIMenuItem m = menu.Add("Menu.Refresh", string.Empty, "Menu.Refresh", UIMenuItemVerb.REFRESH);
            m.Id = "folder_refresh";

            if (perms.hasPerm(RightEnum.WRITE))
            {
                m = menu.Add("Menu.Modif.Group", UIMenuItemVerb.GROUP_PROPERTY);
                m.Id = "grp_prop";

                m = menu.Add("Menu.New.Dir","Menu.New.Dir", "Menu.New.Dir", UIMenuItemVerb.CRATE_DIRECTORY);
                m.Id = "folder_new";

                m = menu.Add("Menu.New.File", UIMenuItemVerb.ADD_FILES);
                m.Id = "folder_add_doc";

                // Paste is added disabled. It is enabled only if the first node supports PASTE and
                // the clipboard currently holds a file drop.
                UIMenuItem m_paste = menu.Add("Menu.Paste", string.Empty, "Menu.Paste", UIMenuItemVerb.PASTE);
                m_paste.Id = "folder_paste";
                m_paste.Enabled = false;

                if (nodes[0].SupportAttribute(UIItemAttribute.PASTE))
                {
                    IDataObject ido = Clipboard.GetDataObject();
                    if (ido != null)
                        m_paste.Enabled = ido.GetDataPresent(DataFormats.FileDrop);
                }
            }           

            m = menu.Add("Menu.ChkOutFiles", UIMenuItemVerb.CHK_OUT_FILE);
            // This item carries two ids, separated by a semicolon.
            m.Id = "grp_chk_out_file;folder_chk_out_file";
            m.Visible = read;

            // New item is offered only for a single selected node and needs write permission. Mark
            // as read is always added but is hidden unless exactly one node is selected.
            if (perms.hasPerm(RightEnum.WRITE) && nodes.Count == 1)
            {
                m = menu.Add("Menu.NewItem", string.Empty, "Menu.NewItem", UIMenuItemVerb.NEW_ITEM);
                m.Id = "folder_new_item";
            }

            m = menu.Add("Menu.MarkAsRead", string.Empty, "Menu.MarkAsRead", UIMenuItemVerb.MARK_READ);
            m.Visible = (nodes.Count == 1);
            m.Id = "folder_mark_read";
        }        

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
            icon.IconType = IconType.Bitmap;
            icon.Argument = "image.Box4";
        }

        public override UIColumnProperty GetColumnProperty(UIColumnType colType)
        {
            return ColumnPropertiesHelper.GetFolderColumnProperty(colType);
        }

        /// <summary>
        /// The navigation view is the fallback for any view name not handled below. Without read
        /// permission, a message view replaces every requested view, whatever its name.
        /// </summary>
        public override UIViewProperty GetRightView(string viewName)
        {
            UIViewProperty result = new UIViewProperty(typeof(SENavigationView), this, null, LocalizedString.Get("Title.FoldersOf", Group.Name), ImageHelper.GetBitmap("image.Box4"), viewName);

            Permission perms = PermissionManager.GetPermission(Group, ExplorerManager.PeerService.Local);
            if (!perms.hasPerm(RightEnum.READ))
            {
                result = new UIViewProperty(typeof(SEMessageView), this, LocalizedString.Get("No.Read_right.on", Group.Name), LocalizedString.Get("Title.NoAccessPane"), ImageHelper.GetBitmap("image.UnAuthorized"), viewName);
            }
            else if (viewName == ViewNames.DIRECTOTY_CREATE_VIEW)
            {
                // Unlike the other views, the create-folder view gets null as its first data
                // argument and this node as its second.
                result = new UIViewProperty(typeof(SEDirView), null, this, LocalizedString.Get("Title.CreateFolder"), ImageHelper.GetBitmap("image.Box4"), viewName);
            }
            else if (viewName == ViewNames.FILE_CHECKED_OUT)
            {
                // The checked-out view is built over a new NotSyncDocumentNode for the group,
                // whose Parent is set to this node.
                NotSyncDocumentNode doc = new NotSyncDocumentNode(Group);
                doc.Parent = this;
                result = new UIViewProperty(typeof(SENotSyncDocumentView), doc, null, LocalizedString.Get("Menu.ChkOutFiles"), ImageHelper.GetBitmap("image.Box4"), viewName);
            }
            else if (viewName == ViewNames.GROUP_VIEW)
            {
                return new UIViewProperty(typeof(SEGroupPanelView), this, null, LocalizedString.Get("Title.GroupPane", Group.Name), ImageHelper.GetBitmap("image.Box4"), ViewNames.GROUP_VIEW);
            }
            else if (viewName == ViewNames.FIND_FILE_VIEW)
            {
                return new UIViewProperty(typeof(SESearchView), this, Group, LocalizedString.Get("Search.InGroup", Group.Name), ImageHelper.GetBitmap("image.Find"), ViewNames.FIND_FILE_VIEW);
            }

            return result;
        }        

        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            switch (attribute)
            {
                case UIItemAttribute.BetweenColumns:
                    return true;
                case UIItemAttribute.PASTE:
                    // Paste permission is looked up by this node's Id and Data.PeerId rather than
                    // by Group and the local peer. Paste also requires the group's access to be
                    // granted.
                    Permission perms = PermissionManager.GetPermission(this.Id, Data.PeerId);

                    return (Group.AccessGranted && perms.hasPerm(RightEnum.WRITE));
            }

            return base.SupportAttribute(attribute);
        }

        /// <summary>
        /// Children are returned only if all four conditions hold: the group grants access, the
        /// local peer is a member, AmRegistered is true, and read is allowed on the root folder.
        /// Otherwise the list is empty.
        /// </summary>
        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            List<UIItemNode> children = new List<UIItemNode>();

            IFolder root = null;
            if (Group.AccessGranted && Group.IsMember(ExplorerManager.PeerService.Local) && Group.AmRegistered == true)
            {
                Permission perms = PermissionManager.GetPermission(Group.RootFolder, ExplorerManager.PeerService.Local);
                if (perms.hasPerm(RightEnum.READ))
                {
                    root = Group.RootFolder;

                    if (root != null)
                    {
                        children.AddRange(ChildrenHelper.GetFolderChildren(childrenType, root));

                        // This is an exact equality test, not a flag test. The recycle node is
                        // appended only when the request is exactly PERMANANT.
                        if (childrenType == UIChildrenType.PERMANANT)
                            children.Add(RecycleNode.CreateItem(Group));
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Internal drops land in the group's root folder.
        /// </summary>
        protected override void InternalDrop(IList<UIItemNode> children, IntPtr handle)
        {
            DragDropHelper.FolderDropFromInternal(this, Group.RootFolder, children, handle);
        }

        /// <summary>
        /// Files are added under this node's Id, with the container form as owner. Any exception is
        /// shown as an error on the drop window handle and is not rethrown.
        /// </summary>
        protected override void ExternalDrop(string[] paths, IntPtr handle)
        {
            try
            {
                ExplorerManager.FolderUILogic.AddFilesAndFolders(ExplorerManager.ContainerForm.Handle, paths, Id);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(handle, ex, false);
            }
        }

        public override void DragEnter(UIDragEventArgs e)
        {
            DragDropHelper.FolderEnter(e, Group, this);
        }

        public override void DragOver(UIDragEventArgs e)
        {
            DragDropHelper.FolderOver(e, Group, this);
        }
    }
}
