using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using Com.EltaNex.Common.VirtualSpaceService;


namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Represents group. The node has children and parent.
    /// </summary>
    public abstract class UIItemFolder : UIItemNode
    {
        /// <summary>
        /// Creates an instance of UIItemFolder class.
        /// </summary>
        /// <param name="seObj">SEObject.</param>
        public UIItemFolder(ISEObject seObj)
            : base(seObj)
        {
        }


        /// <summary>
        /// Creates an instance of UIItemFolder class.
        /// </summary>
        public UIItemFolder()
        {
        }


        /// <summary>
        /// Gets a value indicated if grouping function is used.
        /// </summary>
        public virtual bool UseGrouping
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// List of string, Names of types of object to offer grouping function.
        /// </summary>
        /// <returns>List of string.</returns>
        public virtual IEnumerable<string> GetNodeGroupingTypes()
        {
            // Null means no grouping types are offered.
            return null;
        }


        /// <summary>
        /// Reload the view.
        /// </summary>
        /// <param name="forceViewRefresh">Boolean indicating if reload must be forced or not.</param>
        public void Reload(bool forceViewRefresh)
        {
            // NotifyUpdate clears the selection, so the node is selected again afterwards when it
            // is attached to a tree view.
            NotifyUpdate();

            // Select again as notifyUpdate resets the selected node.
            if (TreeNodeBag != null)
            {
                if (TreeNodeBag.UITreeView != null && TreeNodeBag.TreeNode != null)
                {
                    TreeNodeBag.UITreeView.SelectNode(TreeNodeBag.TreeNode);
                }
            }
        }


        /// <summary>
        /// Tests if the node supports the specified attribute.
        /// </summary>
        /// <param name="attribute">Attribute</param>
        /// <returns>True if the attribute is supported otherwise false.</returns>
        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            switch (attribute)
            {
                case UIItemAttribute.ValidRightPaneElement:
                case UIItemAttribute.ValidLeftPaneElement:
                    return true;

                default:
                    return base.SupportAttribute(attribute);
            }
        }


		/// <summary>
		/// Add a child to the node.
		/// </summary>
		/// <param name="itemNode">Node to add.</param>
		/// <returns>Node added</returns>
		public UIItemNode AddNode(UIItemNode itemNode)
		{
			// A null node is ignored and null is returned.
			if (itemNode == null) return null;
			// A rejected child is returned unchanged and never gets a parent; callers cannot tell
			// rejection from success by the return value.
			if (!IsValidChild(itemNode))
				return itemNode;
            
			// Any failure while updating the tree is only traced; the caller still gets the node
			// back.
			try
            {
				// The parent is set before any tree work, so it stays set even if the tree update
				// below throws.
				itemNode.Parent = this;

                if (TreeNodeBag != null)
                {
                    MethodInvoker invoker = delegate
                    {
                        // The tree node is populated before the duplicate check so the key lookup
                        // sees the loaded children and does not insert a second copy.
                        if (!TreeNodeBag.Populated)
                            TreeNodeBag.PopulateNode(false);

                        // A child already present by key is not inserted again; it only refreshes
                        // its own display.
                        if (!TreeNodeBag.TreeNode.Nodes.ContainsKey(itemNode.Key))
                        {
                            // Only nodes that support the left-pane attribute get a tree node;
                            // others keep their parent but stay out of the tree.
                            if (itemNode.SupportAttribute(UIItemAttribute.ValidLeftPaneElement))
                            {
                                TreeViewNodeBag tnB = new TreeViewNodeBag(itemNode);
                                int index = 0;
                                for (int I = 0; I < TreeNodeBag.TreeNode.Nodes.Count; I++, index++)
                                {
                                    TreeViewNodeBag other = TreeNodeBag.TreeNode.Nodes[I].Tag as TreeViewNodeBag;
                                    // Stop at the first existing child whose name sorts after the
                                    // new one, so children stay ordered by name; when none does,
                                    // index ends equal to Count and the node is appended.
                                    if (other != null && other.ItemNode.CompareTo(itemNode, UIColumn.GetRegisterColumn(UIColumnType.Column_Name)) == 1)
                                    {
                                        break;
                                    }
                                }

                                TreeNodeBag.TreeNode.Nodes.Insert(index, tnB.TreeNode);
                                tnB.UITreeView = TreeNodeBag.UITreeView;
                            }
                        }
                        else
                            itemNode.NotifyUpdate();
                    };

                    // Tree nodes may only be changed on the thread that owns the control, so work
                    // from other threads is marshalled with a blocking Invoke.
                    if (TreeNodeBag.TreeNode.TreeView.InvokeRequired)
                        TreeNodeBag.TreeNode.TreeView.Invoke(invoker);
                    else
                        invoker();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("!> UIIF+ : " + exc);
            }

            return itemNode;
        }



        /// <summary>
        /// Ask to refresh data in given or predefined view.
        /// </summary>
        /// <param name="viewName">The view name.</param>
        /// <param name="force">True to recalcul data.</param>
        public void RefreshView(string viewName, bool force)
        {
            // A node bound to the tree refreshes through its tree bag; otherwise the list bag is
            // used, which takes no force flag.
            if (TreeNodeBag != null)
            {
                TreeNodeBag.RefreshView(viewName, force);
            }
            else if (ListNodeBag != null)
            {
                ListNodeBag.RefreshView(viewName);
            }
        }


        /// <summary>
        /// Gets children.
        /// </summary>
        /// <param name="childrenType">Children type to get.</param>
        /// <returns>List of UIItemNode</returns>
        protected virtual IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            return null;
        }


        /// <summary>
        /// Gets children from the selected node.
        /// (Clears the cache first when cacheData is true).
        /// </summary>
        /// <param name="childrenType">Children type to get.</param>
        /// <param name="cacheData">load data into "cache".</param>
        /// <returns>List of UIItemNode</returns>
        public IList<UIItemNode> OnGetChildren(UIChildrenType childrenType, bool cacheData)
        {
            // The cache is cleared before loading so a caching request starts from an empty list.
            if (cacheData)
                leftItemsCache.Clear();

            IList<UIItemNode> children = GetChildren(childrenType);
            if (children != null)
            {
                // Ensure that parent is filled. If not someone may have a problem using item.
                foreach (UIItemNode node in children)
                {
                    // Children are given this folder as parent on every call, even when the
                    // subclass returns cached nodes.
                    node.Parent = this;
                }
            }

            return children;
        }


        /// <summary>
        /// Tests if the node is allowed to be added into this node.
        /// </summary>
        /// <returns>True if the node may be added otherwise false.</returns>
        public virtual bool IsValidChild(UIItemNode node)
        {
            // By default no child is accepted, so AddNode does nothing until a subclass overrides
            // this.
            return false;
        }

        /// <summary>
        /// LeftPane Items
        /// </summary>
        private readonly List<UIItemNode> leftItemsCache = new List<UIItemNode>();
    }
}
