/*
 * Presents the known groups as one folder node, with Name and Description columns and grouping
 * under three label keys. Its children are fetched again from the group service on each
 * GetChildren call and wrapped in GroupNode items. Context menu entries carry verbs, and
 * ExecuteVerb turns them into a reload or into one of the right-hand views that GetRightView
 * builds by name.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Localization;
using System.Windows.Forms;
using ZalreTix1_1.UI.Views;
using System.Diagnostics;
using System.Drawing;
using Com.EltaNex.UI;
using Com.EltaNex.Common.GroupService;
using ZalreTix1_1.Explorer.Nodes.Grp;

namespace ZalreTix1_1.Explorer.Nodes
{
	public class WorkingGroupsNode : UIItemFolder
	{
		public override bool UseGrouping
		{
			get
			{
				return true;
			}
		}
		public override string Name
		{
			get
			{
				return LocalizedString.Get("groups_node");
			}
		}

		/// <summary>
		/// A new list is built on each read, so a caller changing it does not affect later reads.
		/// </summary>
		public override IList<UIColumnType> Columns
		{
			get
			{
				return new List<UIColumnType> {
					UIColumnType.Name,
				UIColumnType.Description,
				};
			}
		}
      
		public override Com.EltaNex.UI.NodeType NodeType
		{
			get
			{
				return Com.EltaNex.UI.NodeType.GroupNode;
			}
		}
	
		/// <summary>
		/// Only group nodes may be placed under this folder.
		/// </summary>
		public override bool IsValidChild(UIItemNode node)
		{
			return node is GroupNode;
		}

		public override IEnumerable<string> GetNodeGroupingTypes()
		{
			string[] labels =  {  "grp_confidential", "grp_moderated", "grp_normal"};
			
			return labels;
		}

		public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> otherNodes)
		{
			menu.Add("Menu.Refresh", "", "Menu.Refresh", UIMenuItemVerb.Refresh);
			menu.Add("Menu.New.Group", "Menu.New.Group", "Menu.New.Group", UIMenuItemVerb.Create);
			menu.Add("Menu.Find.Group", "Menu.Find.Group", "Menu.Find.Group", UIMenuItemVerb.Find);
		}

		/// <summary>
		/// The three known view names get the group creation, group find or file search view. Any
		/// other name gets a navigation view bound to this node and titled with its localized name.
		/// </summary>
		public override UIViewProperty GetRightView(string viewName)
		{
			UIViewProperty prop;

			if (viewName == ViewNames.GROUP_VIEW)
				prop = new UIViewProperty(typeof(SEGroupPanelView), null, null,
					LocalizedString.Get("Title.CreateGroup"), ImageHelper.GetBitmap("image.Groups"), ViewNames.GROUP_VIEW);
			else if (viewName == ViewNames.FIND_VIEW)
				prop = new UIViewProperty(typeof(SEFindView), null, true,
					LocalizedString.Get("Menu.Find.Group"), ImageHelper.GetBitmap("Menu.Find.Group"), ViewNames.FIND_VIEW);

			else if (viewName == ViewNames.FIND_FILE_VIEW)
				prop = new UIViewProperty(typeof(SESearchView), null, null,
					LocalizedString.Get("Menu.Find.File"), ImageHelper.GetBitmap("image.Find"), ViewNames.FIND_FILE_VIEW);
			else
				prop = new UIViewProperty(typeof(SENavigationView), this, null,
					LocalizedString.Get("groups_node"), viewName);

			return prop;
		}

		public override UIColumnProperty GetColumnProperty(UIColumnType colType)
		{
			UIColumnProperty prop = new UIColumnProperty();
			
			// Name is a narrow left-aligned column of width 100 and Description a wider centered
			// one of width 300. Other columns use the base settings.
			if (colType == UIColumnType.Name)
			{
				prop.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
           		prop.Width = 100;
			}
			else if (colType == UIColumnType.Description)
			{
           		prop.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
				prop.Width = 300;
			}
			else
				prop = base.GetColumnProperty(colType);

			return prop;
		}

		public override void ExecuteVerb(UIMenuItemVerb verb, System.Collections.Generic.IList<UIItemNode> nodes, IntPtr hWnd)
		{
			// Find and Create open the matching view. AdvancedMerge, which this context menu does
			// not add, opens the file search view, and any other verb is only traced.
			switch (verb)
			{
				case UIMenuItemVerb.Refresh:
					Reload(true);
					break;

				case UIMenuItemVerb.Find:
					RefreshView(ViewNames.FIND_VIEW, true);
					break;

				case UIMenuItemVerb.Create:
					RefreshView(ViewNames.GROUP_VIEW, true);
					break;

				case UIMenuItemVerb.AdvancedMerge:
					RefreshView(ViewNames.FIND_FILE_VIEW, true);
					break;
				default:
					Trace.WriteLine("WorkingGroups Nodes : " + verb + " not implemented yet");
					break;
			}
		}
		public override bool SupportAttribute(UIItemAttribute attribute)
		{
			switch (attribute)
			{
				// Cloning is allowed; every other attribute is decided by the base class.
				case UIItemAttribute.CanBeCloned:
					return true;
				default:
					break;
			}
			return base.SupportAttribute(attribute);
		}

		protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
		{
			List<UIItemNode> list = new List<UIItemNode>();
			List<IGroup> tList = new List<IGroup>();

			// The service fills the list passed in. childrenType is not consulted, so every
			// request gets all known groups.
			ExplorerManager.GroupService.GetKnownGroups(tList);

			GroupNode node;
			foreach (IGroup doc in tList)
			{
				node = GroupNode.CreateItem(doc);
				list.Add(node);
			}
			return list;
		}

		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Image;
			icon.Argument = "image.Groups";
		}
	}
}
