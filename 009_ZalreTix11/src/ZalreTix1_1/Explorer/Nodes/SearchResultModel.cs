/*
 * Shows search results as a two-level tree. The root's children become top-level rows under the
 * given folder, and each row's own child search nodes appear when it is expanded. Every row is an
 * AdvExplorerItem wrapping a UI node that CreateItemNode builds from the search object. The search
 * node is kept in Tag so GetChildren can find the next level. Each row's Refresh event is passed
 * back out as NodesChanged with that row's path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aga.Controls.Tree;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.VirtualSpaceService;
using ZalreTix1_1.Explorer.Nodes.Grp;
using SEInterfaces.SearchEngine;

namespace ZalreTix1_1.Explorer.Nodes
{
	public class SearchResultModel : ITreeModel
	{
		SESearchTreeNode m_rootNode;
		UIItemFolder m_folder;
		public SearchResultModel(SESearchTreeNode rootNode, UIItemFolder folder)
		{
			m_folder = folder;
			m_rootNode = rootNode;
		}
		/// <summary>
		/// Builds the path from the top-level row down to item by pushing each node while climbing,
		/// and leaves out the parentless top. Stack.ToArray lists the last pushed first, so for C
		/// under B under parentless A the path is B, C.
		/// </summary>
		static TreePath GetPath(AdvExplorerItem item)
		{
			Stack<object> stack = new Stack<object>();
			while (item != null && item.Parent != null)
			{
				stack.Push(item);
				item = item.Parent;
			}

			return new TreePath(stack.ToArray());
		}
		public IEnumerable GetChildren(TreePath treePath)
		{
			// An empty path asks for the top level. With no results, a single placeholder row with
			// the localized no_result text is returned.
			if (treePath.IsEmpty())
			{
				if (m_rootNode.Nodes.Count == 0)
				{
					SimpleTextNode tempNode = new SimpleTextNode(LocalizedString.Get("no_result"));
					AdvExplorerItem item= new AdvExplorerItem(tempNode);
					item.Refresh += new EventHandler(itemNode_Refresh);
					yield return item;
				}
				else
				{
					foreach (SESearchTreeNode node in m_rootNode.Nodes)
					{
						UIItemNode folderNode = CreateItemNode(node.SEObject);
						// Top-level nodes are parented to the folder passed to the constructor.
						folderNode.Parent = m_folder;
						AdvExplorerItem item = new AdvExplorerItem(folderNode);
						item.Refresh += new EventHandler(itemNode_Refresh);

						// Tag keeps the search node, and the non-empty-path branch reads it back
						// to list this row's children.
						item.Tag = node;
						yield return item;
					}
				}
			}
			else
			{
				// Only rows whose Tag is a search node can have children; any other last node
				// yields nothing.
				AdvExplorerItem item = treePath.LastNode as AdvExplorerItem;
				if (item != null)
				{
					SESearchTreeNode node = item.Tag as SESearchTreeNode;
					if (node != null)
					{
						// This node is built only to act as the Parent of the child nodes and is
						// not itself returned.
						UIItemNode itemNode = CreateItemNode(node.SEObject);
                        foreach (SESearchTreeNode leaf in node.Nodes)
                        {
                            UIItemNode leafNode = CreateItemNode(leaf.SEObject);
                            leafNode.Parent = itemNode;
                            AdvExplorerItem leafItem = new AdvExplorerItem(leafNode);
                            leafItem.Refresh += new EventHandler(itemNode_Refresh);

                            leafItem.Tag = leaf;
                            yield return leafItem;
                        }
					}
				}
				yield break;
			}
		}

		private void itemNode_Refresh(object sender, EventArgs e)
		{
			AdvExplorerItem item = sender as AdvExplorerItem;

			if (item != null)
			{
				    TreePath path = GetPath(item);
				    NodesChanged(this, new TreeModelEventArgs(path, new[] { item }));
			}
		}

		/// <summary>
		/// Deleted folders and documents get trash nodes, live ones get normal nodes, releases get
		/// a release node, and any other object gives null.
		/// </summary>
		static UIItemNode CreateItemNode(ISEObject seObject)
		{
			UIItemNode itemNode = null;

			if (seObject is IFolder)
			{
				if (seObject.IsDeleted)
					itemNode = TrashDirectoryNode.CreateTrashItem(seObject as IFolder);
				else
					itemNode = DirectoryNode.CreateItem(seObject as IFolder, false);
			}
			else if (seObject is IDocument)		//doc
			{
				if (seObject.IsDeleted)
					itemNode = TrashDocumentNode.CreateTrashItem(seObject as IDocument);
				else
					itemNode = DocumentNode.CreateItem(seObject as IDocument);
			}
            else if (seObject is IRelease)
            {
                itemNode = ReleaseNode.CreateItem(seObject as IRelease);

            }

			return itemNode;
		}

		/// <summary>
		/// Release rows cannot expand, other rows with a UI node can, and anything without one is
		/// treated as a leaf.
		/// </summary>
		public bool IsLeaf(TreePath treePath)
		{
			AdvExplorerItem item = treePath.LastNode as AdvExplorerItem;
			if (item != null && item.ItemNode != null)
			{
				if (item.ItemNode.Object is IRelease)
				{
					return true;
				}
				else
					return false;
			}
			return true;
		}
		
		#region Events
		public event EventHandler<TreeModelEventArgs> NodesChanged;
		public event EventHandler<TreeModelEventArgs> NodesInserted;
		public event EventHandler<TreeModelEventArgs> NodesRemoved;
		public event EventHandler<TreePathEventArgs> StructureChanged;
		#endregion
	}

	public class SimpleTextNode : UIItemNode
	{
		readonly string m_text;
		public override Com.EltaNex.UI.NodeType NodeType {
			get {
				return (Com.EltaNex.UI.NodeType)(-1);
			}
		}

		public SimpleTextNode(string text)
		{
			m_text = text;
		}

		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Image;
			icon.Argument = "image.Balloon";
		}

		public override string GetInfoTip()
		{
			return m_text;
		}

		/// <summary>
		/// Only the Name column shows the text; other columns fall back to the base value.
		/// </summary>
		public override object GetColumnValue(UIColumn column)
		{
			if (column.ColumnType == UIColumnType.Name)
				return m_text;
			
			return base.GetColumnValue(column);
		}

	}
}
