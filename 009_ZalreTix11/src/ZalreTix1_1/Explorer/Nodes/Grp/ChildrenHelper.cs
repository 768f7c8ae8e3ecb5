/*
 * Builds the child node lists for folder and trash views of a folder tree. It also has two
 * recursive tests that decide whether a folder belongs in the trash view. GetTrashFolderChildren
 * uses ContainDeleted and HasDeletedParent to keep a subfolder that is deleted, holds deleted
 * content, or sits under a deleted ancestor. GetFolderChildren shows only undeleted items, and
 * only when the local peer has read permission on the folder.
 */
using System.Collections.Generic;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;

namespace ZalreTix1_1.Explorer.Nodes.Grp
    {
    public static class ChildrenHelper
        {
        /// <summary>
        /// Only direct children of root are listed, and trash nodes come from ItemNodeCache. A
        /// subfolder that is not deleted itself is still listed when something below it is deleted,
        /// so the deleted content can be reached.
        /// </summary>
        public static IList<UIItemNode> GetTrashFolderChildren(UIChildrenType childrenType, IFolder root)
            {
            List<UIItemNode> children = new List<UIItemNode>();

            foreach (IFolder dir in root.Folders)
                {
                // ContainDeleted is true when dir itself is deleted, so the first test only
                // short-circuits the recursive walk.
                if (dir.IsDeleted || ContainDeleted(dir) || HasDeletedParent(dir))
                    children.Add(ItemNodeCache.CreateLoadItemNode(typeof(TrashDirectoryNode), NodeType.TRASH_DIRECTORY_NODE, dir));
                }

            foreach (IDocument doc in root.Documents)
                {
                if (doc.IsDeleted)
                    children.Add(ItemNodeCache.CreateLoadItemNode(typeof(TrashDocumentNode), NodeType.TRASH_DOCUMENT_NODE, doc));
                }            

            return children;
            }

        /// <summary>
        /// Walks the whole subtree depth-first and stops at the first deleted folder or document. A
        /// null folder counts as containing nothing deleted.
        /// </summary>
        public static bool ContainDeleted(IFolder _f)
            {
            if (_f == null) return false;
            bool ret = false;
            if (_f.IsDeleted) return true;
            foreach (IDocument doc in _f.Documents)
                {
                if (doc.IsDeleted) return true;
                }
            foreach (IFolder f in _f.Folders)
                {
                if (ContainDeleted(f)) return true;
                }
            return ret;
            }

        /// <summary>
        /// Climbs the Parent chain until it finds a deleted ancestor or runs out of parents. A null
        /// argument is rejected by Assert.Argument.
        /// </summary>
        public static bool HasDeletedParent(IFolder _f)
            {
            Assert.Argument(_f, "f");
            bool ret = false;
            if (_f.Parent != null)
                {
                if (!_f.Parent.IsDeleted) ret = HasDeletedParent(_f.Parent);
                else if (_f.Parent.Id != _f.GroupId) ret = true;
                }
            return ret;
            }

        /// <summary>
        /// Without read permission the list is empty. With it, the order is: the parent node, then
        /// subfolders, then documents.
        /// </summary>
        public static IList<UIItemNode> GetFolderChildren(UIChildrenType childrenType, IFolder root)
            {
            List<UIItemNode> children = new List<UIItemNode>();

            Permission perms = PermissionManager.GetPermission(root, ExplorerManager.PeerService.Local);
            if (perms.hasPerm(RightEnum.READ))
            {
                // The parent entry and all documents are added only when the
                // DYNAMIC_SORT_AND_FILTER flag is set in childrenType. Other requests get
                // subfolders only.
                if ((childrenType & UIChildrenType.DYNAMIC_SORT_AND_FILTER) == UIChildrenType.DYNAMIC_SORT_AND_FILTER && root.Parent != null)
                    children.Add(new DirectoryNode(root.Parent, true));

                foreach (IFolder dir in root.Folders)
                {
                    if (!dir.IsDeleted)
                    {
                        children.Add(DirectoryNode.CreateItem(dir, false));
                    }
                }

                if ((childrenType & UIChildrenType.DYNAMIC_SORT_AND_FILTER) == UIChildrenType.DYNAMIC_SORT_AND_FILTER)
                {
                    foreach (IDocument doc in root.Documents)
                    {
                        if (!doc.IsDeleted)
                        {
                            children.Add(DocumentNode.CreateItem(doc));
                        }
                    }
                }
            }

            return children;
            }
        }
    }
