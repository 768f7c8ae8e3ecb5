/*
 * Collection of tree nodes that keeps each child's Parent in step with its membership. Insert and
 * replace set the new node's Parent to the owning node. Replace, remove and clear reset the
 * outgoing nodes' Parent to null.
 */
using System.Collections.ObjectModel;

namespace SEInterfaces.SearchEngine
{
    public class SESearchTreeNodeCollection : Collection<SESearchTreeNode>
    {
        private readonly SESearchTreeNode parentNode;

        internal SESearchTreeNodeCollection(SESearchTreeNode parentNode)
        {
            this.parentNode = parentNode;
        }

        protected override void SetItem(int index, SESearchTreeNode item)
        {
            // The outgoing node is read before base.SetItem replaces it. Afterwards it is no
            // longer reachable by index.
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = parentNode;
        }

        protected override void InsertItem(int index, SESearchTreeNode item)
        {
            base.InsertItem(index, item);
            item.Parent = parentNode;
        }

        protected override void RemoveItem(int index)
        {
            // The node is taken before removal, while the index still points to it.
            SESearchTreeNode node = this[index];
            node.Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {

            // Parents are cleared first because after base.ClearItems the nodes can no longer be
            // enumerated.
            foreach (SESearchTreeNode node in this)
            {
                node.Parent = null;
            }
            base.ClearItems();
        }
    }
}
