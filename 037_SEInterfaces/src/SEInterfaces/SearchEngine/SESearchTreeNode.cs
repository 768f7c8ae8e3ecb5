/*
 * Tree node for search results. It holds an optional object and child nodes whose Parent links are
 * kept by the node's own collection. ToString renders the subtree recursively as nested tags named
 * after each node.
 */
using System.Text;

using Com.EltaNex.Common.VirtualSpaceService;

namespace SEInterfaces.SearchEngine
{
    public class SESearchTreeNode
    {
        public ISEObject SEObject { get { return seObject; } }
        private readonly SESearchTreeNodeCollection nodes;
        private SESearchTreeNode parent;
        private readonly ISEObject seObject;

        /// <summary>
        /// A node with no object is treated as the root and named "Root".
        /// </summary>
        private string Name
        {
            get
            {
                if (SEObject == null)
                    return "Root";
                return SEObject.Name;
            }
        }

        /// <summary>
        /// Depth-first output. A root with one child named a, with no children of its own, gives
        /// "&lt;Root&gt;&lt;a&gt;&lt;/a&gt;&lt;/Root&gt;".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(100);
            sb.AppendFormat("<{0}>", Name);
            foreach (var node in Nodes)
            {
                sb.Append(node.ToString());
            }
            sb.AppendFormat("</{0}>", Name);
            return sb.ToString();
        }

        public SESearchTreeNode(ISEObject seObject)
        {
            // Passing this makes every node added to Nodes get this node as its Parent.
            nodes = new SESearchTreeNodeCollection(this);
            this.seObject = seObject;

        }


        public SESearchTreeNodeCollection Nodes
        {
            get { return nodes; }
        }

        public SESearchTreeNode Parent
        {
            get { return parent; }
            // Set only by SESearchTreeNodeCollection as nodes are added, replaced or removed.
            internal set { parent = value; }
        }
    }
}
