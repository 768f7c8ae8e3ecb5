/*
 * Shows a deleted document inside a group's recycle bin. It reuses DocumentNode but reports the
 * deleted-document node type and is built through ItemNodeCache under that type. Opening does
 * nothing, and the dynamic and background menus are empty. The context menu and the destroy and
 * undelete verbs are delegated to TrashDirectoryNode with the document's group, so bin documents
 * and bin folders behave the same way.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
        public class TrashDocumentNode : DocumentNode
        {
            #region Overrides of DocumentNode

            public override string NodeGroupingType
            {
                get
                {
                    // Deleted documents are grouped under "deleted_elts"; any other document keeps
                    // the grouping from DocumentNode.
                    if (Document.IsDeleted)
                        return "deleted_elts";
                    else
                        return base.NodeGroupingType;
                }
            }

            /// <summary>
            /// crée un document dans la corbeille
            /// </summary>
            public static TrashDocumentNode CreateTrashItem(IDocument f)
            {
                // Keyed by this type, NODETYPE_DELETED_DOC and the document; LoadTrashItem uses
                // the same key.
                return (TrashDocumentNode)Com.EltaNex.Common.UI.NextUI.ItemNodeCache.CreateLoadItemNode(typeof(TrashDocumentNode), Com.EltaNex.UI.NodeType.NODETYPE_DELETED_DOC, f);
            }

            /// <summary>
            /// charge un document dans la corbeille
            /// </summary>
            public static TrashDocumentNode LoadTrashItem(IDocument f)
            {
                return (TrashDocumentNode)Com.EltaNex.Common.UI.NextUI.ItemNodeCache.LoadItemNode(typeof(TrashDocumentNode), Com.EltaNex.UI.NodeType.NODETYPE_DELETED_DOC, f);
            }

            public TrashDocumentNode(ISEObject obj)
                : base(obj)
            {
            }

            #endregion

            #region Overrides of UIItemNode

            public override Com.EltaNex.UI.NodeType NodeType
            {
                get
                {
                    return Com.EltaNex.UI.NodeType.NODETYPE_DELETED_DOC;
                }
            }

            /// <summary>
            /// Opening a document from the bin does nothing.
            /// </summary>
            public override void Open(IList<UIItemNode> nodes, IntPtr hWnd)
            {
            }

            /// <summary>
            /// A document in the bin is a node of the bin's tree (its folders count it there).
            /// </summary>
            public override bool SupportAttribute(UIItemAttribute attribute)
            {
                if (attribute == UIItemAttribute.ValidLeftPaneElement)
                    return true;
                // Every other attribute is decided by DocumentNode.
                return base.SupportAttribute(attribute);
            }

            public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
            {
                // The dynamic menu is always empty, and GetBackGroundMenu adds nothing.
                return new UIMenuItem();
            }

            public override void GetBackGroundMenu(UIMenuItem menu)
            {
            }

            public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
            {
                // Without access to the document's group, no verb runs.
                if (!Document.Group.AccessGranted) return;
                switch (verb)
                {
                    case UIMenuItemVerb.ITEM_VERB_DOCUMENT_DELETE_FROM_TRASH:
                        // The whole selection goes to TrashDirectoryNode together with this
                        // document's group Id, so nodes from another group are handled under that
                        // group.
                        TrashDirectoryNode.Destroy(Document.GroupId, nodes, hWnd);
                        break;
                    case UIMenuItemVerb.ITEM_VERB_DOCUMENT_UNDELETE:
                        TrashDirectoryNode.Undelete(Document.GroupId, nodes, hWnd);
                        break;
                }
            }

            public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
            {
                // The menu comes from TrashDirectoryNode, so bin documents and bin folders offer
                // the same entries.
                TrashDirectoryNode.AddCommonMenus(Document.Group, menu, nodes);
            }

            #endregion
        }
}
