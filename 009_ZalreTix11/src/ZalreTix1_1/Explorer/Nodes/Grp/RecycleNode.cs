/*
 * Shows a group's recycle bin as a folder node wrapping an IGroup. Its children are the trash
 * folders and trash documents read from the group's root folder, and IsValidChild accepts only
 * those that belong to this group. The context menu offers one verb, empty bin. ExecuteVerb asks
 * for confirmation with three buttons and can archive every deleted object before emptying.
 * Drag-and-drop handling is passed to DragDropHelper, and drops from outside the application are
 * ignored.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
        public class RecycleNode : UIItemFolder
        {
            #region Overrides of UIItemNode

            /// <summary>
            /// Vérifie que le répertoire en argument rentre dans la catégorie.
            /// </summary>
            public override bool IsValidChild(UIItemNode node)
            {
                bool ret = false;

                if (null != node)
                {
                    // A trash folder qualifies only if it belongs to this group and its ParentId
                    // is the group's own Id, so only top-level folders match. For example, with Id
                    // G, a folder with GroupId G and ParentId G is accepted, but one whose
                    // ParentId is a subfolder is refused. A trash document needs only GroupId ==
                    // Id.
                    if (node is TrashDirectoryNode)
                        ret = ((TrashDirectoryNode)node).Folder.GroupId == Id && ((TrashDirectoryNode)node).Folder.ParentId == Id;
                    else if (node is TrashDocumentNode)
                        ret = ((TrashDocumentNode)node).Document.GroupId == Id;
                }
                return ret;
            }

            #endregion

            #region Overrides of UIItemNode

            public static RecycleNode CreateItem(IGroup group)
            {
                // CreateItem and LoadItem both go through ItemNodeCache, keyed by this type,
                // NODETYPE_DELETED_GRP and the group.
                return (RecycleNode)Com.EltaNex.Common.UI.NextUI.ItemNodeCache.CreateLoadItemNode(typeof(RecycleNode), Com.EltaNex.UI.NodeType.NODETYPE_DELETED_GRP, group);
            }

            public static RecycleNode LoadItem(IGroup group)
            {
                return (RecycleNode)Com.EltaNex.Common.UI.NextUI.ItemNodeCache.LoadItemNode(typeof(RecycleNode), Com.EltaNex.UI.NodeType.NODETYPE_DELETED_GRP, group);
            }

            #endregion

            #region Overrides of UIItemNode

            /// <summary>
            /// Comparaison de deux répertoires
            /// </summary>
            public override int CompareTo(UIItemNode node, UIColumn column)
            {
                // Returns 1 for every node and column, whatever is passed in.
                return 1;
            }

            #endregion

            #region Constructeurs

            public RecycleNode(ISEObject group)
                : base(group)
            {
                // Rejecting anything that is not an IGroup here is what lets Group cast Object
                // without a check.
                if (!(group is IGroup))
                    throw new System.ArgumentException("Must be a group", "group");
            }

            #endregion

            #region Propriétés
            public IGroup Group
            {
                get { return (IGroup)Object; }
            }

            public override bool UseGrouping
            {
                get { return true; }
            }

            #endregion

            #region Membres de UINode

            public override IList<UIColumnType> Columns
            {
                get
                {
                    return ColumnPropertiesHelper.GetFolderColumns();
                }
            }

            #endregion

            #region Overrides of UINode

            public override NodeType NodeType
            {
                get
                {
                    return Com.EltaNex.UI.NodeType.NODETYPE_DELETED_GRP;
                }
            }

            public override string Name
            {
                get
                {
                    // The display name is a localized label, not the group's own name.
                    return LocalizedString.Get("deleted_node");
                }
            }

            #endregion

            #region Overrides of UIItemNode

            public override IEnumerable<string> GetNodeGroupingTypes()
            {
                return GroupNode.GroupingTypes();
            }

            public override UIViewProperty GetRightView(string viewName)
            {
                // The right pane is an SENavigationView on this node, with the same localized
                // title and the trash image.
                return new UIViewProperty(typeof(ZalreTix1_1.UI.Views.SENavigationView),
                                                                this, null,
                                                                Com.EltaNex.Common.Localization.LocalizedString.Get("deleted_node"),
                                                                Com.EltaNex.UI.ImageHelper.GetBitmap("image.Trash"),
                                                                viewName);
            }

            public override UIColumnProperty GetColumnProperty(UIColumnType colType)
            {
                // Pas besoin de cache pour un répertoire virtuel il n'y a pas d'info partager 
                return ColumnPropertiesHelper.GetFolderColumnProperty(colType);
            }

            public override bool SupportAttribute(UIItemAttribute attribute)
            {
                // Copy and drag are refused; name, icon and drop are supported; every other
                // attribute is decided by the base class.
                switch (attribute)
                {
                    case UIItemAttribute.ITEM_ATTRIBUT_NAME: return true;
                    case UIItemAttribute.ITEM_ATTRIBUT_COPY:
                    case UIItemAttribute.ITEM_ATTRIBUT_DRAG:
                        return false;
                    case UIItemAttribute.ITEM_ATTRIBUT_ICON:
                        return true;
                    case UIItemAttribute.ITEM_ATTRIBUT_DROP:
                        return true;
                    default: return base.SupportAttribute(attribute);
                }
            }

            protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
            {
                // Children come from the group's root folder, not from this node's own folder
                // object.
                return ChildrenHelper.GetTrashFolderChildren(childrenType, Group.RootFolder);
            }

            public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
            {
                // The only entry in the menu; its Id "trash_empty" names it for lookups.
                UIMenuItem item = menu.Add("Menu.EmptyBin", string.Empty, "Menu.EmptyBin", UIMenuItemVerb.ITEM_VERB_TRASH_EMPTY);
                item.Id = "trash_empty";
            }

            public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
            {
                // Without access to the group, no verb runs and the user sees nothing.
                if (!Group.AccessGranted) return;
                if (verb == UIMenuItemVerb.ITEM_VERB_TRASH_EMPTY)
                {
                    // Each button's text key maps to the value the box returns when that button is
                    // chosen: 0 yes, 1 yes and archive, 2 cancel.
                    Dictionary<string, object> buttonTextToReturn = new Dictionary<string, object>();
                    buttonTextToReturn.Add("Button.Yes", 0);
                    buttonTextToReturn.Add("Button.YesAndArchive", 1);
                    buttonTextToReturn.Add("Button.Cancel", 2);
                    object o = SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowMessageBox(IntPtr.Zero,
                                                                                            Com.EltaNex.Common.Localization.LocalizedString.Get("Message.EmptyBinConfirmation"),
                                                                                            Com.EltaNex.Common.Localization.LocalizedString.Get("se_confirm"),
                                                                                            buttonTextToReturn, System.Windows.Forms.MessageBoxIcon.Question);
                    // The cast relies on the returned object being one of the boxed ints given
                    // above.
                    int ret = (int)o;
                    // Return value 2 does nothing. Value 0 empties the bin. Value 1 first archives
                    // every deleted object, then empties the bin.
                    if (ret != 2) // pas cancel
                    {
                        if (ret == 1)
                        {
                            // Archive all
                            List<IFSObject> documents = Group.RootFolder.DeletedObject;
                            // Gathers the Id of each deleted object in the root folder so the
                            // archive receives them all in one call.
                            List<Guid> documentList = new List<Guid>();
                            foreach (IFSObject obj in documents)
                                documentList.Add(obj.Id);
                            ExplorerManager.FolderUILogic.Archive(documentList, hWnd, false);
                        }

                        // Runs for both confirming answers; for value 1 it runs only after Archive
                        // has returned.
                        ExplorerManager.RightUILogic.EmptyBin(Group.Id, Com.EltaNex.Common.FolderService.UISource.SOURCE_LIST);
                    }
                }
            }

            public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
            {
                // Uses the same resource image as the right view.
                icon.IconType = IconType.UIICON_RESOURCE;
                icon.Argument = "image.Trash";
            }

            #endregion

            public override void DragEnter(UIDragEventArgs e)
            {
                // Drag-enter, drag-over and internal drop all hand this node to DragDropHelper,
                // which decides whether the drop is accepted.
                DragDropHelper.RecycleBinEnter(e, this);
            }

            public override void DragOver(UIDragEventArgs e)
            {
                DragDropHelper.RecycleBinOver(e, this);
            }

            protected override void InternalDrop(IList<UIItemNode> children, IntPtr handle)
            {
                DragDropHelper.BinDropFromInternal(this, children, handle);
            }

            /// <summary>
            /// File paths dropped from outside the application are ignored.
            /// </summary>
            protected override void ExternalDrop(string[] paths, IntPtr handle)
            {
            }
        }
}
