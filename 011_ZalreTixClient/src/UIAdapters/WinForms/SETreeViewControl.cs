using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// The navigation tree of the client window: a TreeView whose Tag is this control, so the
    /// node bags find it. A root is filled as it is added, a node's children as it is expanded (so
    /// each shows whether it can be expanded in turn); the current node (selected)
    /// is the one whose view the right pane shows: LoadView asks the window to show it. Nodes are
    /// found by their object's key.
    /// </summary>
    public class SETreeView : UserControl
    {
        private readonly TreeView treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private TreeNode currentNode;

        public event EventHandler<LoadViewEventArgs> LoadView;

        public SETreeView()
        {
            treeView.Tag = this;
            treeView.BeforeExpand += delegate(object sender, TreeViewCancelEventArgs e)
            {
                TreeNodeBag bag = e.Node.Tag as TreeNodeBag;
                if (bag != null)
                    bag.PopulateNode(false);
                // WinForms expands only a node that has a child: the children are filled one level
                // ahead, so each one whose object has children can be expanded in turn
                foreach (TreeNode child in e.Node.Nodes)
                {
                    TreeNodeBag childBag = child.Tag as TreeNodeBag;
                    if (childBag != null)
                        childBag.PopulateNode(false);
                }
            };
            treeView.AfterSelect += delegate(object sender, TreeViewEventArgs e) { SetCurrentNode(e.Node, false, false); };
            Controls.Add(treeView);
        }

        public ImageList ImageList
        {
            get { return treeView.ImageList; }
            set { treeView.ImageList = value; }
        }

        public TreeNode SelectedNode
        {
            get { return treeView.SelectedNode; }
        }

        public TreeNode AddRootNode(TreeNodeBag bag)
        {
            TreeNode node = treeView.Nodes.Add(bag.ItemNode.Key, bag.GetColumnValue(SEColumnType.Column_Name).ToString());
            bag.TreeNode = node;
            node.Tag = bag;
            bag.UpdateData();
            bag.PopulateNode(false);
            return node;
        }

        public List<TreeNodeBag> GetRootNodes()
        {
            return treeView.Nodes.Cast<TreeNode>().Select(node => node.Tag).OfType<TreeNodeBag>().ToList();
        }

        /// <summary>
        /// The bag of the node shown for the object with this key, anywhere in the tree; null if none.
        /// </summary>
        public TreeNodeBag GetBag(string key)
        {
            TreeNode[] nodes = treeView.Nodes.Find(key, true);
            return nodes.Length == 0 ? null : nodes[0].Tag as TreeNodeBag;
        }

        /// <summary>
        /// The bag of the folder's node; a group's root folder (its id the group's) shows as the
        /// group's content node, in the bin as the group's recycle bin.
        /// </summary>
        public TreeNodeBag GetFolderBag(PMFolder folder)
        {
            PMGroup group = folder.Id == folder.GroupId ? PMZalreTix.Root.PMGroups[folder.GroupId] : null;
            if (group != null)
                return GetBag(folder is PMTrashFolder ? group.RecycleBin.Key : group.GroupContent.Key);
            return GetBag(folder.Key);
        }

        public void SetCurrentNode(IPMObject pmObject)
        {
            TreeNodeBag bag = GetBag(pmObject.Key);
            if (bag != null)
                SetCurrentNode(bag.TreeNode, true, false);
        }

        public void Delete(IPMObject pmObject)
        {
            TreeNodeBag bag = GetBag(pmObject.Key);
            if (bag != null)
                bag.Delete();
        }

        /// <summary>
        /// Removes the child's node under the parent's node (the same object may show under
        /// several parents: group content, recycle bin).
        /// </summary>
        public void Delete(IPMObject parent, IPMObject child)
        {
            TreeNodeBag parentBag = GetBag(parent.Key);
            if (parentBag == null)
                return;
            TreeNode[] nodes = parentBag.TreeNode.Nodes.Find(child.Key, false);
            TreeNodeBag bag = nodes.Length == 0 ? null : nodes[0].Tag as TreeNodeBag;
            if (bag != null)
                bag.Delete();
        }

        public void BackToParentFolder()
        {
            TreeNode node = treeView.SelectedNode;
            if (node != null && node.Parent != null)
                SetCurrentNode(node.Parent, true, false);
        }

        public TreeView TreeView
        {
            get { return treeView; }
        }

        public TreeNode CurrentNode
        {
            get { return currentNode; }
        }

        /// <summary>
        /// Makes the node current (and selected); with reload its view is shown again.
        /// </summary>
        public void SetCurrentNode(TreeNode node, bool select, bool reload)
        {
            bool changed = node != currentNode;
            currentNode = node;
            if (select && node != null)
                treeView.SelectedNode = node;
            TreeNodeBag bag = node == null ? null : node.Tag as TreeNodeBag;
            // the node shown is filled first, so the objects its view lists have their nodes
            if (bag != null && changed)
                bag.PopulateNode(false);
            if (bag != null && (changed || reload))
                RefreshRightPane(bag, ViewType.Default, reload);
        }

        public void RefreshRightPane(TreeNodeBag bag, ViewType viewName, bool force)
        {
            if (LoadView != null)
                LoadView(bag, new LoadViewEventArgs(bag.ItemNode, viewName));
        }
    }
}
