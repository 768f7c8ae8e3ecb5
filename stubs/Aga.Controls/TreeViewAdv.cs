// Stand-in for Aga.Controls.Tree (TreeViewAdv), which no package registry serves: a tree over a
// WinForms TreeView whose nodes come from an ITreeModel, shown through node controls (an icon
// and text boxes reading a property of the model's objects); only the members the product calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Aga.Controls.Tree.NodeControls;

namespace Aga.Controls.Tree
{
    public class TreePath
    {
        public static readonly TreePath Empty = new TreePath();
        private readonly object[] path;

        public TreePath()
        {
            this.path = new object[0];
        }

        public TreePath(object[] path)
        {
            this.path = path;
        }

        public object[] FullPath
        {
            get { return this.path; }
        }

        public object LastNode
        {
            get { return this.path.Length > 0 ? this.path[this.path.Length - 1] : null; }
        }

        public bool IsEmpty()
        {
            return this.path.Length == 0;
        }
    }

    public class TreePathEventArgs : EventArgs
    {
        private readonly TreePath path;

        public TreePathEventArgs(TreePath path)
        {
            this.path = path;
        }

        public TreePath Path
        {
            get { return this.path; }
        }
    }

    public class TreeModelEventArgs : TreePathEventArgs
    {
        private readonly object[] children;

        public TreeModelEventArgs(TreePath parent, object[] children)
            : base(parent)
        {
            this.children = children;
        }

        public object[] Children
        {
            get { return this.children; }
        }
    }

    public interface ITreeModel
    {
        IEnumerable GetChildren(TreePath treePath);
        bool IsLeaf(TreePath treePath);
        event EventHandler<TreeModelEventArgs> NodesChanged;
        event EventHandler<TreeModelEventArgs> NodesInserted;
        event EventHandler<TreeModelEventArgs> NodesRemoved;
        event EventHandler<TreePathEventArgs> StructureChanged;
    }

    public interface IToolTipProvider
    {
        string GetToolTip(TreeNodeAdv node);
    }

    public class TreeColumn
    {
        private string header = string.Empty;
        private int width = 50;
        private HorizontalAlignment textAlign = HorizontalAlignment.Left;

        public string Header
        {
            get { return this.header; }
            set { this.header = value; }
        }

        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public HorizontalAlignment TextAlign
        {
            get { return this.textAlign; }
            set { this.textAlign = value; }
        }
    }

    /// <summary>
    /// A shown node: Tag is the model's object; the WinForms node behind it carries the text.
    /// </summary>
    public class TreeNodeAdv
    {
        private readonly object tag;
        private readonly TreePath path;
        internal readonly TreeNode Node;

        internal TreeNodeAdv(object tag, TreePath path)
        {
            this.tag = tag;
            this.path = path;
            this.Node = new TreeNode();
            this.Node.Tag = this;
        }

        public object Tag
        {
            get { return this.tag; }
        }

        internal TreePath Path
        {
            get { return this.path; }
        }
    }

    /// <summary>
    /// This derives from the WinForms TreeView here; the library's TreeViewAdv is a control that
    /// draws its own rows and columns.
    /// </summary>
    public class TreeViewAdv : TreeView
    {
        public event EventHandler SelectionChanged;

        private readonly List<TreeColumn> columns = new List<TreeColumn>();
        private readonly List<NodeControl> nodeControls = new List<NodeControl>();
        private ITreeModel model;
        private Color dragDropMarkColor = Color.Black;
        private bool useColumns;

        public ITreeModel Model
        {
            get { return this.model; }
            set
            {
                // Only NodesChanged and StructureChanged are followed here; the library also adds
                // and removes nodes on NodesInserted and NodesRemoved.
                if (this.model != null)
                {
                    this.model.NodesChanged -= model_Changed;
                    this.model.StructureChanged -= model_StructureChanged;
                }
                this.model = value;
                if (this.model != null)
                {
                    this.model.NodesChanged += model_Changed;
                    this.model.StructureChanged += model_StructureChanged;
                }
                this.Reload();
            }
        }

        public IList<TreeColumn> Columns
        {
            get { return this.columns; }
        }

        public IList<NodeControl> NodeControls
        {
            get { return this.nodeControls; }
        }

        /// <summary>
        /// This is stored only; the library draws its drop mark in this colour.
        /// </summary>
        public Color DragDropMarkColor
        {
            get { return this.dragDropMarkColor; }
            set { this.dragDropMarkColor = value; }
        }

        /// <summary>
        /// This is stored only; no header is shown, unlike the library, which draws one per
        /// TreeColumn when this is true.
        /// </summary>
        public bool UseColumns
        {
            get { return this.useColumns; }
            set { this.useColumns = value; }
        }

        public new TreeNodeAdv SelectedNode
        {
            get { return base.SelectedNode != null ? base.SelectedNode.Tag as TreeNodeAdv : null; }
            set { base.SelectedNode = value != null ? value.Node : null; }
        }

        /// <summary>
        /// The one selected node (the WinForms tree selects one at a time).
        /// </summary>
        public ReadOnlyCollection<TreeNodeAdv> SelectedNodes
        {
            get
            {
                List<TreeNodeAdv> list = new List<TreeNodeAdv>();
                if (this.SelectedNode != null) list.Add(this.SelectedNode);
                return list.AsReadOnly();
            }
        }

        private void Reload()
        {
            this.Nodes.Clear();
            if (this.model != null)
                this.AddChildren(this.Nodes, TreePath.Empty);
        }

        private void AddChildren(TreeNodeCollection nodes, TreePath parent)
        {
            IEnumerable children = this.model.GetChildren(parent);
            if (children == null) return;
            foreach (object child in children)
            {
                object[] path = new object[parent.FullPath.Length + 1];
                parent.FullPath.CopyTo(path, 0);
                path[path.Length - 1] = child;
                TreeNodeAdv node = new TreeNodeAdv(child, new TreePath(path));
                this.Format(node);
                if (!this.model.IsLeaf(node.Path))
                    node.Node.Nodes.Add(new TreeNode());
                nodes.Add(node.Node);
            }
        }

        /// <summary>
        /// The node's text: the values its text boxes read, one a column, tab-separated.
        /// </summary>
        private void Format(TreeNodeAdv node)
        {
            List<string> texts = new List<string>();
            foreach (NodeControl control in this.nodeControls)
            {
                NodeTextBox text = control as NodeTextBox;
                if (text != null)
                {
                    object value = text.GetValue(node);
                    texts.Add(value != null ? value.ToString() : string.Empty);
                }
                if (control.ToolTipProvider != null)
                    node.Node.ToolTipText = control.ToolTipProvider.GetToolTip(node);
            }
            node.Node.Text = string.Join("\t", texts.ToArray());
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            TreeNodeAdv node = e.Node.Tag as TreeNodeAdv;
            if (node != null && this.model != null && e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
            {
                e.Node.Nodes.Clear();
                this.AddChildren(e.Node.Nodes, node.Path);
            }
            base.OnBeforeExpand(e);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (this.SelectionChanged != null)
                this.SelectionChanged(this, EventArgs.Empty);
        }

        private void model_Changed(object sender, TreeModelEventArgs e)
        {
            this.Refresh(this.Nodes, e.Children);
        }

        private void Refresh(TreeNodeCollection nodes, object[] changed)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNodeAdv adv = node.Tag as TreeNodeAdv;
                if (adv != null && Array.IndexOf(changed, adv.Tag) >= 0)
                    this.Format(adv);
                this.Refresh(node.Nodes, changed);
            }
        }

        private void model_StructureChanged(object sender, TreePathEventArgs e)
        {
            this.Reload();
        }
    }
}
