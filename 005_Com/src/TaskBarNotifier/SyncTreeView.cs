/*
 * Tree view that keeps check boxes consistent across levels for nodes of the SyncTreeNode type.
 * When a user checks or unchecks a node, Toggle runs on it. Toggle copies the node's state down to
 * every SyncTreeNode descendant, then walks upward, checking each ancestor while any of its
 * children is checked. SynchronizeState does a separate bottom-up pass from the roots that can
 * only add checks. Plain TreeNode items are skipped, along with everything below them.
 */
using System;
using System.Windows.Forms;

namespace TaskBarNotifier
{
    public class SyncTreeView : TreeView
    {
        public SyncTreeView()
        {
        }

        public void SynchronizeState()
        {
            foreach (TreeNode node in Nodes)
            {
                SyncTreeNode syncNode = node as SyncTreeNode;
                if (syncNode != null)
                {
                    syncNode.SynchronizeState();
                }
            }
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);

            // Setting Checked from code raises AfterCheck with action Unknown, so the cascade's
            // own updates are ignored here and do not recurse.
            switch (e.Action)
            {
                case TreeViewAction.ByKeyboard:
                case TreeViewAction.ByMouse:
                    SyncTreeNode node = e.Node as SyncTreeNode;
                    if (node != null)
                    {
                        node.Toggle();
                    }
                    break;
            }
        }
    }

    public class SyncTreeNode : TreeNode
    {
        public SyncTreeNode()
            : base()
        {
        }

        public SyncTreeNode(string text)
            : base(text)
        {
        }

        public SyncTreeNode(string text, int imageIndex, int selectedImageIndex)
            : base(text, imageIndex, selectedImageIndex)
        {

        }

        public SyncTreeNode(string text, SyncTreeNode[] children)
            : base(text, children)
        {
        }

        public void SynchronizeState()
        {
            if (Nodes != null && Nodes.Count > 0)
            {
                bool someCheck = false;
                foreach (TreeNode node in Nodes)
                {
                    SyncTreeNode syncNode = node as SyncTreeNode;
                    if (syncNode != null)
                    {
                        syncNode.SynchronizeState();
                        someCheck = someCheck || syncNode.Checked;
                    }
                }
                // A node that is already checked stays checked; an unchecked one becomes checked
                // if any child is, so this pass never clears a check.
                Checked = Checked ? true : someCheck;
            }
        }

        public void Toggle()
        {
            UpdateStateOfRelatedNodes();
        }

        private void UpdateStateOfRelatedNodes()
        {
            SyncTreeView tree = TreeView as SyncTreeView;
            // Does nothing unless the node sits in a SyncTreeView with check boxes shown;
            // BeginUpdate holds off redrawing during the cascade, and finally guarantees
            // EndUpdate.
            if (tree != null && tree.CheckBoxes)
            {
                tree.BeginUpdate();
                try
                {
                    UpdateChildNodeState();
                    UpdateParentNodeState();
                }
                finally
                {
                    tree.EndUpdate();
                }
            }
        }

        private bool SiblingsChecked
        {
            get
            {
                // With no parent, or as an only child, the node's own state is the answer;
                // otherwise the result is true if any SyncTreeNode sibling, itself included, is
                // checked.
                if (Parent == null || Parent.Nodes.Count == 1)
                {
                    return Checked;
                }
                else
                {
                    bool check = false;
                    foreach (TreeNode node in Parent.Nodes)
                    {
                        SyncTreeNode syncNode = node as SyncTreeNode;
                        if (syncNode != null)
                        {
                            if (syncNode.Checked)
                            {
                                check = true;
                                break;
                            }
                        }
                    }
                    return check;
                }
            }
        }

        private void UpdateParentNodeState()
        {
            SyncTreeNode parentNode = Parent as SyncTreeNode;
            if (parentNode != null)
            {
                // Example: parent A has children B and C, with C checked; unchecking B leaves A
                // checked, unchecking C too clears A, and then the same test repeats for A's
                // parent.
                parentNode.Checked = SiblingsChecked;
                parentNode.UpdateParentNodeState();
            }
        }

        private void UpdateChildNodeState()
        {
            foreach (TreeNode node in Nodes)
            {
                SyncTreeNode syncNode = node as SyncTreeNode;
                if (syncNode != null)
                {
                    syncNode.Checked = Checked;
                    syncNode.UpdateChildNodeState();
                }
            }
        }
    }
}
