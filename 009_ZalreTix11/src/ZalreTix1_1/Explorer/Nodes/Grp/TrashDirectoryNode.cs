/*
 * Presents a folder in the explorer's trash view, behaving differently depending on whether the
 * folder itself is deleted or only holds deleted items. Nodes come from the item node cache.
 * Children are listed only for folders that are not deleted, and the context menu offers Undelete
 * and Destroy. Those verbs go to the static Destroy and Undelete methods, which ask the user to
 * confirm, pass node ids to the explorer logic and show any exception in an error box.
 */
#region Using directives

using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.UI;
using ZalreTix1_1.Helpers.Logic;
using SEInterfaces.MsgBox;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
    [EditableNode(false)]
    [IdFolderNode(false)]
    [IdDocumentNode(false)]
    public class TrashDirectoryNode : DirectoryNode
    {
        #region Public Properties

        /// <summary>
        /// Accepts a trash folder node only when its parent id equals this node's id, and a trash
        /// document node only when its folder id equals this node's id. A null node or any other
        /// node type yields false.
        /// </summary>
        public override bool IsValidChild(UIItemNode node)
        {
            bool result = false;
            if (node != null)
            {
                if (node is TrashDirectoryNode)
                    result = ((TrashDirectoryNode)node).Folder.ParentId == this.Id;
                else if (node is TrashDocumentNode)
                    result = ((TrashDocumentNode)node).Document.FolderId == this.Id;
            }
            return result;
        }

        /// <summary>
        /// The node grouping type
        /// </summary>
        public override string NodeGroupingType
        {
            get
            {
                // The grouping key separates a folder that is itself deleted from one that only
                // contains deleted elements.
                return Folder.IsDeleted ? "deleted_elts" : "folder_containing_deleted";
            }
        }

        /// <summary>
        /// Load the trash item
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static TrashDirectoryNode LoadTrashItem(IFolder f)
        {
            // The folder is passed to the cache unchecked, unlike CreateTrashItem, which returns
            // null for a null folder without touching the cache.
            return (TrashDirectoryNode)ItemNodeCache.LoadItemNode(typeof(TrashDirectoryNode), NodeType.DynamicTrash, f);
        }

        /// <summary>
        /// Create the trash item
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static TrashDirectoryNode CreateTrashItem(IFolder f)
        {
            if (f != null)
                return (TrashDirectoryNode)ItemNodeCache.CreateLoadItemNode(typeof(TrashDirectoryNode), NodeType.DynamicTrash, f);

            return null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="folder"></param>
        public TrashDirectoryNode(ISEObject folder)
            : base(folder, false)
        {
        }

        /// <summary>
        /// This is the same node type both factory methods pass to the item node cache.
        /// </summary>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.DynamicTrash;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Verbs of right panel
        /// </summary>
        /// <param name="verb"></param>
        /// <param name="nodes"></param>
        /// <param name="hWnd"></param>
        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            // Verbs are ignored while the folder's group has not granted access; verbs other than
            // Destroy and Undelete fall through the switch and do nothing.
            if (!Folder.Group.AccessGranted)
                return;

            switch (verb)
            {
                case UIMenuItemVerb.Destroy:
                    Destroy(Folder.GroupId, nodes, hWnd);
                    break;
                case UIMenuItemVerb.Undelete:
                    Undelete(Folder.GroupId, nodes, hWnd);
                    break;
            }
        }

        /// <summary>
        /// Destroy call back method
        /// </summary>
        /// <param name="gid"></param>
        /// <param name="nodes"></param>
        /// <param name="hWnd"></param>
        public static void Destroy(Guid gid, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            try
            {
                string message = null;
                // The localized text only gates the dialog. For an empty selection it stays null,
                // so no confirmation appears and nothing is archived or destroyed.
                if (nodes.Count > 1)
                {
                    message = LocalizedString.Get("Message.Confirm.DestroyMultiple", nodes.Count);
                }
                else if (nodes.Count == 1)
                {
                    var name = nodes[0].Name;
                    message = LocalizedString.Get("Message.Confirm.Destroy", name);
                }

                if (message != null)
                {
                    DialogResult result = MessageBoxHelper.Get().AskConfirm(hWnd, "se_confirm_suppr_msg");
                    // Yes and OK both confirm here, whereas Undelete accepts only Yes.
                    if (result == DialogResult.Yes || result == DialogResult.OK)
                    {
                        List<Guid> list = new List<Guid>();
                        Dictionary<Guid, string> dic = new Dictionary<Guid, string>();
                        // Every node id goes into the list, but only trash folder and document
                        // nodes are tagged in the dictionary. For one folder and one document,
                        // both collections hold two entries. A repeated id makes the dictionary
                        // Add throw before anything is archived, and the catch block then shows it
                        // as an error.
                        foreach (UIItemNode node in nodes)
                        {
                            if (node is TrashDirectoryNode)
                            {
                                dic.Add(node.Id, "Folder");
                            }
                            else if (node is TrashDocumentNode)
                            {
                                dic.Add(node.Id, "Docume");
                            }
                            list.Add(node.Id);
                        }
                        // Archiving runs on all selected ids before the group-scoped destroy
                        // receives the typed dictionary.
                        ExplorerManager.FolderUILogic.Archive(list, hWnd);
                        ExplorerManager.RightUILogic.DestroyList(gid, dic, UISource.Right);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(hWnd, ex, false);
            }
        }

        /// <summary>
        /// Undelete call back method
        /// </summary>
        /// <param name="gid"></param>
        /// <param name="nodes"></param>
        /// <param name="hWnd"></param>
        public static void Undelete(Guid gid, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            try
            {
                // The confirmation is shown even for an empty selection, and only Yes proceeds.
                // Nodes of any other type are dropped from the id list.
                DialogResult result = MessageBoxHelper.Get().AskConfirm(hWnd, "se_confirm_msg");

                if (result == DialogResult.Yes)
                {
                    List<Guid> list = new List<Guid>();
                    foreach (UIItemNode node in nodes)
                    {
                        if (node is TrashDirectoryNode || node is TrashDocumentNode)
                            list.Add(node.Id);
                    }
                    ExplorerManager.RightUILogic.UnDeleteList(list);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(hWnd, ex, false);
            }
        }

        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            AddCommonMenus(Folder.Group, menu, nodes);
        }

        public static void AddCommonMenus(IGroup group, UIMenuItem menu, IList<UIItemNode> nodes)
        {
            // One visibility value, computed from the whole selection, is applied to both items.
            // Undelete is added only for groups of type Group or when the current peer moderates
            // the group, while Destroy is always added.
            bool visible = AllDeleted(nodes);
            UIMenuItem mi;

            if (group.Type == GroupType.Group || group.IsModerator(Data.PeerId))
            {
                mi = menu.Add("Menu.Undelete", string.Empty, "Menu.Undelete", UIMenuItemVerb.Undelete);
                mi.Id = "trash_undelete";
                mi.Visible = visible;
            }

            mi = menu.Add("Menu.Destroy", string.Empty, "Menu.Destroy", UIMenuItemVerb.Destroy);
            mi.Id = "trash_destroy";
            mi.Visible = visible;
        }

        /// <summary>
        /// Returns false as soon as a trash folder or document node is found that is not deleted.
        /// Other node types are skipped, so an empty selection or one without trash nodes gives
        /// true.
        /// </summary>
        private static bool AllDeleted(IEnumerable<UIItemNode> nodes)
        {
            bool visible = true;

            foreach (var node in nodes)
            {
                if (node is TrashDirectoryNode)
                {
                    if (!((TrashDirectoryNode)node).Folder.IsDeleted)
                    {
                        visible = false;
                        break;
                    }
                }
                else if (node is TrashDocumentNode)
                {
                    if (!((TrashDocumentNode)node).Document.IsDeleted)
                    {
                        visible = false;
                        break;
                    }
                }
            }
            return visible;
        }

        /// <summary>
        /// The trash folder adds nothing to the background menu.
        /// </summary>
        public override void GetBackGroundMenu(UIMenuItem menu)
        {
        }

        /// <summary>
        /// Builds a new menu on each call, holding the same items as the context menu for the given
        /// selection.
        /// </summary>
        public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            var menu = new UIMenuItem();
            GetContextMenu(menu, nodes);
            return menu;
        }

        /// <summary>
        /// Indicates attributes of this item
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            // Exactly one of the two content attributes is true: a deleted folder reports
            // destroyed children, and a live folder reports deleted elements. Delete and move are
            // allowed only on a live folder, creation is always allowed, clipboard actions never
            // are, and unlisted attributes give false.
            switch (attribute)
            {
                case UIItemAttribute.HasDestroyedChildren:
                    return Folder.IsDeleted;
                case UIItemAttribute.HasDeletedElements:
                    return !Folder.IsDeleted;
                case UIItemAttribute.CanDelete:
                case UIItemAttribute.CanMove:
                    if (Folder.IsDeleted)
                        return false;
                    else
                        return true;
                case UIItemAttribute.CanCreateFolder:
                case UIItemAttribute.CanCreateDocument:
                    return true;
                case UIItemAttribute.CanPaste:
                case UIItemAttribute.CanCopy:
                case UIItemAttribute.CanCut:
                    return false;
                case UIItemAttribute.ValidLeftPaneElement:
                    return true;
            }
            return false;
        }
        
        public override UIViewProperty GetRightView(string viewName)
        {
            // A deleted folder has no right view. Only a live folder falls back to the base view.
            if (Folder.IsDeleted)
                return null;

            return base.GetRightView(viewName);
        }
        #endregion

        #region Overriden Methods

        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            IList<UIItemNode> children;
            // A deleted folder returns an empty list, so its contents are not expanded. A live
            // folder gets its trash children from the helper.
            if (!Folder.IsDeleted)
                children = ChildrenHelper.GetTrashFolderChildren(childrenType, Folder);
            else
                children = new List<UIItemNode>();
            return children;
        }
        #endregion
    }
}
