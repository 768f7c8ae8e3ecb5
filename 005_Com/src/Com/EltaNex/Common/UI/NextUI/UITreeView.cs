using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// The navigation tree: a tree control of TreeViewNodeBag nodes. Expanding or selecting a node
    /// populates it; selecting one asks for its view and menus; the context menu is built by the node.
    /// </summary>
    public class UITreeView : IDisposable
    {
        public event EventHandler<LoadViewEventArgs> LoadView;
        public event EventHandler<ItemSelectedEventArgs> LoadDynamicMenus;

        private readonly TreeViewNF treeView;
        private readonly ImageList imageList;
        private readonly ContextMenuStrip contextMenu;
        private readonly List<TreeViewNodeBag> rootNodes = new List<TreeViewNodeBag>();

        public UITreeView()
        {
            this.imageList = new ImageList();
            this.imageList.ColorDepth = ColorDepth.Depth32Bit;
            this.contextMenu = new ContextMenuStrip();
            this.contextMenu.Opening += contextMenu_Opening;
            this.treeView = new TreeViewNF();
            this.treeView.Dock = DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.ShowNodeToolTips = true;
            this.treeView.ImageList = this.imageList;
            this.treeView.ContextMenuStrip = this.contextMenu;
            this.treeView.BeforeExpand += treeView_BeforeExpand;
            this.treeView.AfterSelect += treeView_AfterSelect;
            this.treeView.NodeMouseClick += treeView_NodeMouseClick;
        }

        public ImageList ImageList
        {
            get { return this.imageList; }
        }

        public TreeView TreeView
        {
            get { return this.treeView; }
        }

        public void AddToControl(Control parent)
        {
            parent.Controls.Add(this.treeView);
        }

        public void AddRootNode(TreeViewNodeBag bag)
        {
            this.rootNodes.Add(bag);
            this.treeView.Nodes.Add(bag.TreeNode);
            // The tree node is in the control before the bag learns its tree.
            bag.UITreeView = this;
        }

        public IList<TreeViewNodeBag> GetRootNodes()
        {
            return this.rootNodes;
        }

        /// <summary>
        /// Fills the roots and selects the first node shown.
        /// </summary>
        public void Init(TreeViewNodeBag selected)
        {
            // Roots are filled without forcing; nodes below them are filled as they are expanded
            // or selected.
            foreach (TreeViewNodeBag bag in this.rootNodes)
                bag.PopulateNode(false);
            if (selected != null)
                this.SelectNode(selected.TreeNode);
        }

        public void SelectNode(TreeNode node)
        {
            // From another thread the selection is posted to the UI thread and this call returns
            // at once.
            if (this.treeView.InvokeRequired)
            {
                this.treeView.BeginInvoke((MethodInvoker)delegate { this.SelectNode(node); });
                return;
            }
            // A null node, or a node of another tree, is ignored.
            if (node == null || node.TreeView != this.treeView) return;
            // Setting the node already selected raises no AfterSelect, so OnSelected is called
            // directly to reload its view and menus.
            if (this.treeView.SelectedNode == node)
                this.OnSelected(node.Tag as TreeViewNodeBag);
            else
                this.treeView.SelectedNode = node;
            // This expands the node's parents and scrolls so that the node is in view.
            node.EnsureVisible();
        }

        /// <summary>
        /// Every bag shown under the key, at any depth.
        /// </summary>
        public IList<TreeViewNodeBag> FindBags(string key)
        {
            List<TreeViewNodeBag> bags = new List<TreeViewNodeBag>();
            // The search covers all levels and matches node names against the key.
            foreach (TreeNode node in this.treeView.Nodes.Find(key, true))
            {
                TreeViewNodeBag bag = node.Tag as TreeViewNodeBag;
                if (bag != null) bags.Add(bag);
            }
            return bags;
        }

        public void RefreshDynamicMenus(TreeViewNodeBag bag, bool force)
        {
            if (this.LoadDynamicMenus != null)
                this.LoadDynamicMenus(this, new ItemSelectedEventArgs(new List<UIItemNode> { bag.ItemNode }));
        }

        public void RefreshRightPane(TreeViewNodeBag bag, string viewName, bool force)
        {
            if (this.LoadView != null)
                this.LoadView(this, new LoadViewEventArgs(bag.ItemNode, viewName));
        }

        private void OnSelected(TreeViewNodeBag bag)
        {
            if (bag == null) return;
            // its children are loaded as it is selected: a plain tree node shows no expander before
            if (!bag.Populated)
                bag.PopulateNode(false);
            this.RefreshDynamicMenus(bag, false);
            this.RefreshRightPane(bag, string.Empty, false);
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeViewNodeBag bag = e.Node.Tag as TreeViewNodeBag;
            // A node's children are loaded the first time it expands.
            if (bag != null && !bag.Populated)
                bag.PopulateNode(false);
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.OnSelected(e.Node.Tag as TreeViewNodeBag);
        }

        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The right button selects the node the context menu is for.
            if (e.Button == MouseButtons.Right)
                this.treeView.SelectedNode = e.Node;
        }

        private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu is rebuilt on every opening from the node selected at that time.
            this.contextMenu.Items.Clear();
            TreeViewNodeBag bag = this.treeView.SelectedNode != null ? this.treeView.SelectedNode.Tag as TreeViewNodeBag : null;
            if (bag != null)
            {
                UIMenuItem menu = new UIMenuItem();
                bag.GetContextMenu(menu, new List<UIItemNode> { bag.ItemNode });
                foreach (UIMenuItem item in menu.Items)
                {
                    if (!item.Visible) continue;
                    ToolStripMenuItem mi = new ToolStripMenuItem(LocalizedString.Get(item.Text));
                    mi.Name = item.Name;
                    mi.Enabled = item.Enabled;
                    if (!string.IsNullOrEmpty(item.ImageKey))
                        mi.Image = ImageHelper.GetBitmap(item.ImageKey);
                    // The verb is taken per item so that each click handler runs its own item's
                    // verb.
                    UIMenuItemVerb verb = item.Verb;
                    mi.Click += delegate { bag.ExecuteVerb(verb); };
                    this.contextMenu.Items.Add(mi);
                }
            }
            // An empty menu is not shown at all.
            e.Cancel = this.contextMenu.Items.Count == 0;
        }

        public void Dispose()
        {
            this.treeView.Dispose();
            this.contextMenu.Dispose();
            this.imageList.Dispose();
        }
    }
}
