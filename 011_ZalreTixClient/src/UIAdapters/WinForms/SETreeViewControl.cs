using System;
using System.Windows.Forms;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// The navigation tree of the client window: a TreeView whose Tag is this control, so the
    /// node bags find it. The current node is the one whose view the right pane shows;
    /// LoadView asks the window to show a view for a node.
    /// </summary>
    public class SETreeView : UserControl
    {
        private readonly TreeView treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private TreeNode currentNode;

        public event EventHandler<LoadViewEventArgs> LoadView;

        public SETreeView()
        {
            treeView.Tag = this;
            Controls.Add(treeView);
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
