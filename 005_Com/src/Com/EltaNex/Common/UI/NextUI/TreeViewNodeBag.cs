/*
 * Pairs one UIItemNode with one TreeNode of a UITreeView, keeping label, tooltip and icon current
 * and loading children on demand. The constructor links both ways and subscribes to Refresh;
 * setting UITreeView runs the first UpdateData. PopulateNode asks a folder for its left-panel
 * children, marks existing child bags obsolete, clears the mark on those returned again, adds new
 * ones through the folder and removes and disposes those still marked. Calls that touch the
 * control check InvokeRequired and rerun on the control's thread, UpdateData with BeginInvoke and
 * the others with Invoke.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Com.EltaNex.Common.UI.NextUI
{
    public class TreeViewNodeBag : IDisposable
    {
        private readonly TreeNode treeNode;
        private readonly UIItemNode itemNode;
        /// <summary>
        /// True once children were loaded; reset by force, by an empty Nodes list, by getting no
        /// children and by ClearAllNodes.
        /// </summary>
        private bool populated = false;
        private bool disposable = false;
        private GetIconArgs m_picon;
        private GetIconArgs m_poverlay;
        /// <summary>
        /// Mark used by the parent's PopulateNode to find children that are no longer returned.
        /// </summary>
        private bool obsolete;
        private UITreeView uiTreeView;

		public TreeViewNodeBag(UIItemNode itemNode)
		{
			this.itemNode = itemNode;
			treeNode = new TreeNode();
			// The key as Name lets the parent's Nodes.ContainsKey and Nodes[key] in PopulateNode
			// find this node.
			treeNode.Name = itemNode.Key;
			treeNode.Tag = this;

			this.itemNode.Refresh += new EventHandler<EventArgs>(itemNode_Refresh);
			itemNode.TreeNodeBag = this;
		}

        public bool Populated
        {
            get { return populated; }
            set { populated = value; }
        }

	    public bool Obsolete
	    {
	        get { return obsolete; }
	        set { obsolete = value; }
	    }

		public UITreeView UITreeView
		{
			get { return uiTreeView; }
			// UpdateData does nothing here until the TreeNode is already inside a TreeView.
			internal set 
			{ 
				uiTreeView = value;
				UpdateData();
			}
		}

		public bool IsRoot
		{
			// Also true for a node not yet added to any tree.
			get { return treeNode.Parent == null; }
		}

		public string Key
		{
			get { return treeNode.Name; }
		}

		public UIItemNode ItemNode
		{
			get { return itemNode; }
		}

		public TreeNode TreeNode
		{
			get { return treeNode; }
		}

        public bool Disposable
        {
            get { return disposable; }
        }

		public void Dispose()
		{
            disposable = true;

            this.itemNode.Refresh -= new EventHandler<EventArgs>(itemNode_Refresh);
			this.itemNode.TryDispose();
		}

		private void itemNode_Refresh(object sender, EventArgs e)
		{
			this.UpdateData();
		}

		public void GetContextMenu(UIMenuItem item, IList<UIItemNode> nodes)
		{
			this.itemNode.GetContextMenu(item, nodes);
		}

		internal void UpdateData()
		{
            if (this.treeNode.TreeView == null) // Can be already disposed
                return;
			if (this.treeNode.TreeView.InvokeRequired)
			{
                if (this.treeNode.TreeView == null) // node is being disposed
                    return;
				MethodInvoker mi = delegate { this.UpdateData(); };
				this.treeNode.TreeView.BeginInvoke(mi);
			}
			else
			{
				// Children are dropped without disposing their bags and Populated stays set, but
				// PopulateNode treats an empty Nodes list as unpopulated.
				if (ItemNode.SupportAttribute(UIItemAttribute.ShrinkOnUpdate))
                    this.TreeNode.Nodes.Clear();

                // Label and icon need the UITreeView, whose ImageList receives the icons.
                if (this.UITreeView != null)
                {
                    this.treeNode.ToolTipText = ItemNode.GetInfoTip();

                    if (treeNode.Text != ItemNode.Name)
                        treeNode.Text = ItemNode.Name;

                    GetIconArgs icon = new GetIconArgs();
                    GetIconArgs overlay = new GetIconArgs(string.Empty);
                    ItemNode.GetIcon(icon, overlay);

                    if (!object.ReferenceEquals(icon, m_picon) || !object.ReferenceEquals(overlay, m_poverlay))
                    {
                        String key = ImageListHelper.AddIcon(icon, this.UITreeView.ImageList);
                        String overlayKey = ImageListHelper.AddIcon(overlay, this.UITreeView.ImageList);

                        if (!string.IsNullOrEmpty(overlayKey))
                            key = ImageListHelper.SetOverlay(key, overlayKey, this.UITreeView.ImageList);
                        // Setting SelectedImageKey too keeps the icon unchanged when the node is
                        // selected.
                        if (!string.IsNullOrEmpty(key) && key != treeNode.ImageKey)
                        {
                            treeNode.ImageKey = key;
                            treeNode.SelectedImageKey = key;
                        }
                        m_picon = icon;
                        m_poverlay = overlay;
                    }
                }
			}
		}

		public void Expand(bool all)
		{
            MethodInvoker expand = delegate
                {
                    if (this.TreeNode != null)
                    {
                        if (all)
                            this.TreeNode.ExpandAll();
                        else
                            this.TreeNode.Expand();
                    }
                };
            // The node must already be in a TreeView, since Invoke reads InvokeRequired from it.
            if (TreeNode != null)
                Invoke(TreeNode.TreeView, expand, true);
		}

		/// <summary>
		/// From another thread the call blocks on Control.Invoke; on the UI thread the delegate
		/// runs at once through DynamicInvoke.
		/// </summary>
		private static void Invoke(Control invoker, Delegate method, bool async)
		{
			if (invoker.InvokeRequired)
			{
				if (async)
                    invoker.Invoke(method);
                else
                    invoker.Invoke(method);
			}
			else
                method.DynamicInvoke();
		}

		public void PopulateNode(bool force)
		{
			MethodInvoker mi = delegate { this.PopulateNode(force); };

            if (this.treeNode.TreeView.InvokeRequired)
            {
                // call in sync mode, isdead state modifications must be made in sync mode otherwise this may lead to a deadlock
                this.treeNode.TreeView.Invoke(mi);
            }
            else
			{
			    if (this == null || this.ItemNode == null)
			        return;

			    // Callers that lock the same item wait here, so one item is not populated twice at
			    // once; EndUpdate in finally repaints even when loading throws.
			    lock (this.ItemNode)
				{
                    this.TreeNode.TreeView.BeginUpdate();

                    bool populateChildren = this.ItemNode.SupportAttribute(UIItemAttribute.PopulateChildren);

					try
					{
						if (this.ItemNode.SupportAttribute(UIItemAttribute.Browsable))
						{
							// A forced call or a node with no children reloads even if it was
							// loaded before.
							if (force || this.TreeNode.Nodes.Count == 0)
								this.populated = false;

							if (!this.populated)
							{
								// Set before loading, so a browsable item that is not a folder
								// stays populated with no children.
								this.populated = true;
								UIItemFolder folder = ItemNode as UIItemFolder;
							    if (folder != null)
							    {
							        IList<UIItemNode> nodes = folder.OnGetChildren(UIChildrenType.LeftPanelItem, force);

							        if (nodes != null && nodes.Count > 0)
							        {
							            // Values will be actualized by new children
							            foreach (TreeNode tN in this.TreeNode.Nodes)
							            {
							                // Mark and sweep, e.g. children A and B, folder
							                // returns B and C: A and B are marked, B is unmarked,
							                // C is added, A is removed and disposed.
							                TreeViewNodeBag node = tN.Tag as TreeViewNodeBag;
                                            if(node != null)
                                                node.Obsolete = true;
							            }

							            foreach (UIItemNode child in nodes)
							            {
							                if (this.TreeNode.Nodes.ContainsKey(child.Key))
							                {
							                    TreeViewNodeBag treeNodeBag = this.TreeNode.Nodes[child.Key].Tag as TreeViewNodeBag;

							                    if (treeNodeBag != null)
							                    {
							                        // A forced populate also makes kept children
							                        // refresh.
							                        if(force)
							                            treeNodeBag.ItemNode.NotifyUpdate();
							                        treeNodeBag.Obsolete = false;
							                    }
							                }

							                else
							                {
                                                ((UIItemFolder)this.ItemNode).AddNode(child);

							                    // Reads child.TreeNodeBag right after AddNode, so
							                    // AddNode must have given the child a bag.
							                    if (populateChildren && child is UIItemFolder)
							                    {
							                        child.TreeNodeBag.PopulateNode(false);
							                    }
							                }
							            }
							            // Copied to an array because Remove changes Nodes during
							            // the loop.
							            TreeNode[] children = new TreeNode[this.TreeNode.Nodes.Count];
							            this.TreeNode.Nodes.CopyTo(children, 0);
							            foreach (TreeNode tN in children)
							            {
							                TreeViewNodeBag node = tN.Tag as TreeViewNodeBag;
							                if (node != null && node.Obsolete) // Remove it
							                {
							                    node.TreeNode.Remove();
							                    node.Dispose();
							                }
							            }
							        }
							        else
							        {
							            // No children: cleared and left unpopulated so the next
							            // call asks again.
							            populated = false;
							            this.ClearAllNodes();
							        }
							    }
							}
							
						}
						else if (this.TreeNode.Nodes.Count > 0)
						{
							// An item that is no longer browsable loses any children it had.
							this.ClearAllNodes();
						}

                        // E.g. AutoCollapse with the node open before ends collapsed; a node
                        // closed before ends expanded either way.
                        bool expanded = this.treeNode.IsExpanded;
					    if (this.ItemNode != null && this.ItemNode.SupportAttribute(UIItemAttribute.AutoCollapse))
						    this.treeNode.Collapse();

                        if (!expanded)
						    this.treeNode.Expand();

						// Opening a root collapses every other root, so only one root branch stays
						// open.
						if (IsRoot)
						{
							foreach (TreeViewNodeBag node in this.UITreeView.GetRootNodes())
							{
								if (Key != node.Key)
									node.TreeNode.Collapse();
							}
						}
					}
					finally
					{
						this.TreeNode.TreeView.EndUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Depth first: each child clears its own children before it is removed and disposed.
		/// </summary>
		public void ClearAllNodes()
		{
			if (this.TreeNode != null && this.TreeNode.TreeView != null)
			{
				if (this.TreeNode.TreeView.InvokeRequired)
				{
                    MethodInvoker mi = delegate { this.ClearAllNodes(); };
					this.TreeNode.TreeView.Invoke(mi);
				}
				else
				{
                    Populated = false;
					TreeNode[] children = new TreeNode[this.TreeNode.Nodes.Count];
					this.TreeNode.Nodes.CopyTo(children, 0);
					foreach (TreeNode tN in children)
					{
						TreeViewNodeBag node = tN.Tag as TreeViewNodeBag;

						if (node != null)
						{
							node.ClearAllNodes();
							node.TreeNode.Remove();
							node.Dispose();
						}
					}
				}
			}
		}

		internal void Delete()
		{
            // Nothing is removed once the TreeView is disposed, but the Refresh handler is still
            // detached below.
            if (this.TreeNode != null && this.TreeNode.TreeView != null && !this.TreeNode.TreeView.IsDisposed)
            {
                if (this.TreeNode.TreeView.InvokeRequired)
                {
                    MethodInvoker mi = delegate { this.Delete(); };
                    this.TreeNode.TreeView.Invoke(mi);
                    return;
                }
                this.TreeNode.Remove();
            }
            if (this.itemNode != null)
                this.itemNode.Refresh -= new EventHandler<EventArgs>(itemNode_Refresh);
		}

		/// <summary>
		/// The tree's parent window handle goes with the verb, or IntPtr.Zero when the tree has no
		/// parent; the item list holds only this node.
		/// </summary>
		internal void ExecuteVerb(UIMenuItemVerb verb)
		{
            IntPtr hwnd = IntPtr.Zero;
            if (this.treeNode != null && this.treeNode.TreeView != null && this.treeNode.TreeView.Parent != null)
                hwnd = this.treeNode.TreeView.Parent.Handle;
            
			this.itemNode.ExecuteVerb(verb, new UIItemNode[] { ItemNode }, hwnd);
		}

		/// <summary>
		/// Dynamic menus are refreshed before the right pane; UITreeView must be set.
		/// </summary>
		public void RefreshView(string viewName, bool force)
		{
			UITreeView.RefreshDynamicMenus(this, force);
			UITreeView.RefreshRightPane(this, viewName, force);
		}
    }
}
