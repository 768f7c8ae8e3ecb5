/*
 * GroupNode shows an IGroup as a folder node in the explorer. It decides the node's font, icon,
 * grouping key, columns, children, right-hand view and menu items from several inputs: the group's
 * registration state (AmRegistered, a nullable bool that may be true, false or null), its access
 * flag, the local peer's membership, revocation and moderator status, and the local peer's
 * permissions. Menu verbs arrive in ExecuteVerb. Some reopen a view through RefreshView with a
 * view name, which GetRightView maps to a view type. The others call static helpers that pass the
 * work to ExplorerManager.GroupUILogic and show any exception in an error box. The static Delete
 * repeats the tests AddCommonMenus uses to show the delete item, so changes to one belong in the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.GroupService;
using System.Windows.Forms;
using Com.EltaNex.Common.PeerService;
using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.Global;
using ZalreTix1_1.UI.Panes;
using Com.EltaNex.Common.VirtualSpaceService;
using System.Drawing;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.ToolBox;

using GroupCharacteristics = SEInterfaces.GroupCharacteristic;
namespace ZalreTix1_1.Explorer.Nodes.Grp
{
	/// <summary>
	/// Folder node wrapping an IGroup; the wrapped object is reached through the Group property.
	/// </summary>
	public class GroupNode : UIItemFolder
	{
		public GroupNode(ISEObject grp)
			: base(grp)
		{
			// Rejecting any other object here means the cast in the Group property cannot fail for
			// a node built by this constructor.
			if (!(grp is IGroup))
			{
				throw new ArgumentException("grp must be of type IGroup", "grp");
			}
		}

		/// <summary>
		/// Both factories go through ItemNodeCache and cast with "as", so a cached node of another
		/// type comes back as null instead of throwing.
		/// </summary>
		public static GroupNode CreateItem(IGroup g)
		{
			return ItemNodeCache.CreateLoadItemNode(typeof(GroupNode), NodeType.Group, g) as GroupNode;
		}

		public static GroupNode LoadItem(IGroup g)
		{
			return ItemNodeCache.LoadItemNode(typeof(GroupNode), NodeType.Group, g) as GroupNode;
		}

		#region UIItemFolder Overrides

		/// <summary>
		/// Children are sorted into sections keyed by the strings from NodeGroupingType and
		/// GroupingTypes.
		/// </summary>
		public override bool UseGrouping
		{
			get { return true; }
		}

		public override IList<UIColumnType> Columns
		{
			get
			{
				return ColumnPropertiesHelper.GetFolderColumns();
			}
		}

		public IGroup Group
		{
			get { return (IGroup)Object; }
		}

		public override string Name
		{
			get
			{
				return Group.Name;
			}
		}

		/// <summary>
		/// Bold marks a group listed by Data.IsMemberGroupID, or one the local peer was revoked
		/// from or has left; every other group is regular.
		/// </summary>
		public override FontStyle FontStyle
		{
			get
			{

				FontStyle fs = FontStyle.Regular;

				if (Data.IsMemberGroupID(Id))
				{
					fs = FontStyle.Bold;
				}
				else if (!Data.IsMemberGroupID(Id) && (Group.IsRevoked(Data.PeerId) || Group.AmLeft))
				{
					fs = FontStyle.Bold;
				}
				else
					fs = FontStyle.Regular;
				return fs;
			}
		}
		/// <summary>
		/// Any group type other than CONFIDENTIAL or MODERATED falls back to the "grp_normal" key.
		/// </summary>
		public override string NodeGroupingType
		{
			get
			{
				string nm;
				switch (Group.Type)
				{
					case GroupType.CONFIDENTIAL:
						nm = "grp_confidential";
						break;
					case GroupType.MODERATED:
						nm = "grp_moderated";
						break;
					default:
						nm = "grp_normal";
						break;
				}
				return nm;
			}
		}
		public override NodeType NodeType
		{
			get
			{
				return NodeType.Group;
			}
		}
		public override IEnumerable<string> GetNodeGroupingTypes()
		{
			return GroupingTypes();
		}
		/// <summary>
		/// Static so the same key list can be read without a node instance; a new array is built on
		/// each call.
		/// </summary>
		public static IEnumerable<string> GroupingTypes()
		{
			return new string[]
                {
                    "parentFolder",
                    "files_node",
                    "file",
                    "moderator",
                    "delegate",
                    "Title.Users",
					"folder_containing_deleted",
					"deleted_elts"
                };
		}

		public override void DragEnter(UIDragEventArgs e)
		{
			DragDropHelper.FolderEnter(e, Group, this);
		}

		public override void DragOver(UIDragEventArgs e)
		{
			DragDropHelper.FolderOver(e, Group, this);
		}
		/// <summary>
		/// Starts from the base answer and forces four attributes on; attributes not listed keep
		/// the base value.
		/// </summary>
		public override bool SupportAttribute(UIItemAttribute attribute)
		{
			bool res = base.SupportAttribute(attribute);
			switch (attribute)
			{
				case UIItemAttribute.Sortable:
				case UIItemAttribute.ObjectType:
				case UIItemAttribute.Tooltip:
				case UIItemAttribute.AllowedVerbs:
					res = true;
					break;
				case UIItemAttribute.Cuttable:
					{
						// Cut needs both granted access and the Delete right held by Data.PeerId
						// on this node's id.
						Permission perm = PermissionManager.GetPermission(base.Id, Data.PeerId);
						res = (Group.AccessGranted) && (perm.hasPerm(RightEnum.Delete));
						break;
					}

			}
			return res;
		}

		public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
		{
			// View verbs only name a view for RefreshView; GetRightView decides what is actually
			// shown, and Refresh's empty name reaches its final else-branch.
			switch (verb)
			{
				case UIMenuItemVerb.Refresh:
					base.RefreshView(string.Empty, true);
					break;
				case UIMenuItemVerb.RefreshSpecificView1:
					base.RefreshView(ViewNames.FILE_CHECKED_OUT, true);
					break;
				case UIMenuItemVerb.RefreshSpecificView2:
					base.RefreshView(ViewNames.CONFERENCE_VIEW, true);
					break;
				case UIMenuItemVerb.Find:
					base.RefreshView(ViewNames.FIND_FILE_VIEW, true);
					break;
				case UIMenuItemVerb.ModifyItem:
					base.RefreshView(ViewNames.GROUP_VIEW, true);
					break;
				case UIMenuItemVerb.Delete:
					this.Delete(nodes, hWnd);
					break;
				case UIMenuItemVerb.ItemsLeave:
					LeaveGroup(this.Id, hWnd);
					break;
				case UIMenuItemVerb.ManageDelegation:
					base.RefreshView(ViewNames.DELEGATION_VIEW, true);
					break;
				case UIMenuItemVerb.JoinGroup:
					JoinGroup(Group);
					break;
				case UIMenuItemVerb.Archive:
					ArchiveGroup(this.Id, hWnd);
					break;
				case UIMenuItemVerb.Message:
					SendMsgToGroup(nodes, hWnd);
					break;
				case UIMenuItemVerb.Paste:
					DirectoryNode.Paste(this.Id, nodes, hWnd);
					break;
				// The two unjoin verbs and any unhandled verb just display the verb's name.
				case UIMenuItemVerb.ValidateUnjoin:
				case UIMenuItemVerb.InvalidateUnjoin:
				default:
					MessageBox.Show(verb.ToString());
					break;
			}
		}

		public static void JoinGroup(IGroup grp)
		{
			try
			{
				ExplorerManager.GroupUILogic.AskForJoin(grp);
			}
			catch (Exception ex)
			{
				// No window handle is passed to JoinGroup, so the error box gets IntPtr.Zero as
				// owner.
				MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex, false);
			}
		}

		public static void LeaveGroup(Guid gid, IntPtr hWnd)
		{
			try
			{
				ExplorerManager.GroupUILogic.LeaveGroup(gid, hWnd);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(hWnd, ex, false);
			}
		}

		private static void ArchiveGroup(Guid gid, IntPtr hWnd)
		{
			try
			{
				ExplorerManager.GroupUILogic.Archive(gid, hWnd);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(hWnd, ex, false);
			}
		}

		/// <summary>
		/// Nothing is sent if the editor dialog is cancelled. An empty or invalid message throws
		/// "invalid_message", and the catch block turns that into an error box.
		/// </summary>
		public static void SendMsgToGroup(IList<UIItemNode> nodes, IntPtr hwnd)
		{
			try
			{
				MessageEditorPane msgEdit = new MessageEditorPane();
				Form f = msgEdit.Embed();
				if (f.ShowDialog() == DialogResult.OK)
				{
					if (!StringUtilities.IsValid(msgEdit.Message))
						throw new Exception("invalid_message");
					// Only GroupNode and UsersInGroupNode selections receive the message; other
					// node types are skipped silently.
					foreach (UIItemNode node in nodes)
					{
						if (node is GroupNode)
							((GroupNode)node).Group.SendMessage(msgEdit.Message);
						else if (node is UsersInGroupNode)
							((UsersInGroupNode)node).Group.SendMessage(msgEdit.Message);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(hwnd, ex, false);
			}
		}

		protected override void ExternalDrop(string[] paths, IntPtr handle)
		{
			try
			{
				// The container form, not the drop handle, owns any dialogs from adding files; the
				// handle is used only for the error box.
				ExplorerManager.FolderUILogic.AddFilesAndFolders(ExplorerManager.ContainerForm.Handle, paths, this.Id);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(handle, ex, false);
			}
		}

		protected override void InternalDrop(IList<UIItemNode> children, IntPtr handle)
		{
			// Explorer items dropped on the group are placed into its root folder.
			DragDropHelper.FolderDropFromInternal(this, Group.RootFolder, children, handle);
		}

		public override UIViewProperty GetRightView(string viewName)
		{
			// noAccess holds when access is not granted, when AmRegistered is null or false, or
			// when the local peer is revoked. For example, AmRegistered null gives noAccess even
			// with access granted.
			bool noAccess = !(Group.AccessGranted && Group.AmRegistered == true) ||
				Group.IsRevoked(Data.PeerId);

			// The read-denied pane applies only to an otherwise accessible group. A moderator
			// without Read still reaches GROUP_VIEW, but gets this pane for any other view name.
			if (!noAccess &&
				!PermissionManager.GetPermission(Group, ExplorerManager.PeerService.Local).hasPerm(RightEnum.Read) &&
				(!Group.IsModerator(Data.PeerId) || viewName != ViewNames.GROUP_VIEW))
			{
				return new UIViewProperty(typeof(SEMessageView),
					this,
					LocalizedString.Get("No.Read_right.on", Group.Name),
					LocalizedString.Get("Title.NoAccessPane"),
					ImageHelper.GetBitmap("image.UnAuthorized"),
					viewName);
			}

			Image img = null;

			GetIconArgs iconInfo = new GetIconArgs();
			GetIconArgs overlayInfo = new GetIconArgs(); // not used at all here

			// The overlay argument is filled but ignored; with this class's GetIcon the icon type
			// is always Bitmap, so img is loaded from the returned key.
			GetIcon(iconInfo, overlayInfo);

			if (iconInfo.IconType == IconType.Bitmap)
				img = ImageHelper.GetBitmap(iconInfo.Argument.ToString());

			if (viewName == ViewNames.FILE_CHECKED_OUT)
			{
				// The checked-out document node is parented to this group node before it is handed
				// to its view.
				NotSyncDocumentNode docNode = new NotSyncDocumentNode(Group);
				docNode.Parent = this;
				return new UIViewProperty(typeof(SENotSyncDocumentView),
					docNode,
					null,
					LocalizedString.Get("Menu.ChkOutFiles"),
					img,
					viewName);
			}
			else if (viewName == ViewNames.DELEGATION_VIEW)
			{
				return new UIViewProperty(typeof(SEDelegationView),
					this,
					null,
					LocalizedString.Get("Title.Delegation", Name),
					img,
					ViewNames.DELEGATION_VIEW);
			}
			else if (viewName == ViewNames.CONFERENCE_VIEW)
			{
				// The conference view gets no node, only a snapshot list of the group's peers.
				List<IPeer> peers = new List<IPeer>();
				Group.GetPeers(peers);
				return new UIViewProperty(typeof(SEConferenceView),
					null,
					peers,
					LocalizedString.Get("Menu.Conference"),
					img,
					ViewNames.CONFERENCE_VIEW);
			}
			else if (viewName == ViewNames.GROUP_VIEW)
			{
				return new UIViewProperty(typeof(SEGroupPanelView),
					this,
					null,
					LocalizedString.Get("Title.GroupPane", Name),
					img,
					ViewNames.GROUP_VIEW);
			}
			else if (viewName == ViewNames.FIND_FILE_VIEW)
			{
				return new UIViewProperty(typeof(SESearchView),
					this,
					Group,
					LocalizedString.Get("Search.InGroup", Name),
					ImageHelper.GetBitmap("image.Find"),
					ViewNames.FIND_FILE_VIEW);
			}
			else
			{
				// Unknown or empty view names land here. Without access the group panel opens
				// under GROUP_VIEW instead of the requested name; otherwise the group's content
				// opens in a navigation view.
				if (noAccess)
				{
					return new UIViewProperty(typeof(SEGroupPanelView),
						this,
						null,
						LocalizedString.Get("Title.GroupPane", Name),
						img,
						ViewNames.GROUP_VIEW);
				}
				else
				{
					return new UIViewProperty(typeof(SENavigationView),
						this,
						null,
						LocalizedString.Get("Title.GroupContent", Name),
						img,
						viewName);
				}
			}
		}

		/// <summary>
		/// Children are produced only when access is granted, the local peer is a registered member
		/// and holds Read on the root folder; otherwise the list is empty.
		/// </summary>
		protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
		{
			List<UIItemNode> children = new List<UIItemNode>();
			try
			{
				if (Group.AccessGranted)
				{
					if (Group.IsMember(ExplorerManager.PeerService.Local) &&
                        (Group.AmRegistered == true))
					{
						Permission p = PermissionManager.GetPermission(Group.RootFolder, ExplorerManager.PeerService.Local);
						if (p.hasPerm(RightEnum.Read))
						{
							// Shortcut mode yields two summary nodes. TreeView mode yields the
							// root folder's children followed by one UserInGroupNode per peer.
							// Other children types yield nothing.
							if (childrenType == UIChildrenType.Shortcut)
							{
								children.Add(ContentNode.CreateItem(Group));
								children.Add(UsersInGroupNode.CreateItem(Group));
							}
							else if (childrenType == UIChildrenType.TreeView)
							{
								children.AddRange(ChildrenHelper.GetFolderChildren(childrenType, Group.RootFolder));
								List<IPeer> peers = new List<IPeer>();
								Group.GetPeers(peers);
								foreach (IPeer p2 in peers)
								{
									children.Add(UserInGroupNode.CreateItem(p2, Group));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failure is only traced, and whatever children were collected before it are
				// still returned.
				Trace.WriteLine(string.Format("GetChildren failed. gid={0}, error={1}", Id, ex));
			}
			return children;
		}

		/// <summary>
		/// Directories and documents count only when both their group id and their parent or folder
		/// id equal this group's id; the user and content nodes must belong to the same group.
		/// </summary>
		public override bool IsValidChild(UIItemNode node)
		{
			bool bRet = false;
			if (node is UserInGroupNode)
			{
				if (((UserInGroupNode)node).Group.Id == this.Group.Id)
					bRet = true;
			}
			else if (node is UsersInGroupNode)
			{
				if (((UsersInGroupNode)node).Group.Id == this.Group.Id)
					bRet = true;
			}
			else if (node is DirectoryNode)
			{
				DirectoryNode dNode = (DirectoryNode)node;
				if (dNode.Folder.GroupId == this.Group.Id &&
					dNode.Folder.ParentId == this.Group.Id)
					bRet = true;
			}
			else if (node is DocumentNode)
			{
				DocumentNode dNode = (DocumentNode)node;
				if (dNode.Document.GroupId == this.Group.Id &&
					dNode.Document.FolderId == this.Group.Id)
					bRet = true;
			}
			else if (node is ContentNode)
			{
				ContentNode cNode = node as ContentNode;
				if (cNode.Group.Id == this.Id)
					bRet = true;
			}
			return bRet;
		}

		public override UIColumnProperty GetColumnProperty(UIColumnType colType)
		{
			return ColumnPropertiesHelper.GetUsersColumnProperty(colType);
		}

		/// <summary>
		/// COL_GROUP and COL_EVERYTHING show the name, COL_DESCRIPTION the description; every other
		/// column yields an empty string.
		/// </summary>
		public override object GetColumnValue(UIColumn column)
		{
			object ret = string.Empty;
			switch (column.ColumnType)
			{
				case UIColumnType.COL_GROUP:
				case UIColumnType.COL_EVERYTHING:
					ret = Name;
					break;
				case UIColumnType.COL_DESCRIPTION:
					ret = Group.Description;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Only a selection of exactly one node can delete; a null or multi-node list does nothing.
		/// </summary>
		public static void Delete(IGroup grp, IList<UIItemNode> nodes, IntPtr hWnd)
		{
			try
			{
				bool enableDelete = false;
				if ((nodes != null) && (nodes.Count == 1))
				{
					bool isMember = grp.IsMember(ExplorerManager.PeerService.Local);
					bool isRevoked = grp.IsRevoked(Data.PeerId);
					bool isModerator = grp.HasModerator &&
									   grp.IsModerator(ExplorerManager.PeerService.Local);

					// An unregistered group (AmRegistered null or false) can be deleted by a
					// non-member, and also when AmRegistered is explicitly false. For example, a
					// member with AmRegistered null cannot delete.
					if (grp.AmRegistered != true)
					{
						enableDelete = !isMember || grp.AmRegistered == false;
					}
					else if (grp.AccessGranted)
					{
						List<IPeer> peers = new List<IPeer>();
						grp.GetPeers(peers);
						if (isRevoked || !isMember || (grp.HasModerator && !isModerator))
						{
							enableDelete = !isMember;
						}
						// Being the only remaining peer enables deletion regardless of the checks
						// above. A registered moderator in a group of 3 peers cannot delete; with
						// 1 peer they can.
						enableDelete |= (peers.Count == 1);
					}
				}
				if (enableDelete)
				{
					ExplorerManager.GroupUILogic.Delete(grp.Id, hWnd);
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(hWnd, ex, false);
			}
		}

		public override void Delete(IList<UIItemNode> nodes, IntPtr hWnd)
		{
			Delete(Group, nodes, hWnd);
		}

		public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
		{
			UIMenuItem result = new UIMenuItem();
			AddCommonMenus(this, result, nodes, true);
			return result;
		}


		/// <summary>
		/// Only GroupNode and UsersInGroupNode folders get items; for others the menu is left
		/// unchanged. The nodes list must not be null, because its Count is read below.
		/// </summary>
		public static void AddCommonMenus(UIItemFolder folder,
											UIMenuItem menu,
											IList<UIItemNode> nodes, bool dynamic)
		{
			IGroup group = null;
			if (folder is GroupNode)
				group = ((GroupNode)folder).Group;
			else if (folder is UsersInGroupNode)
				group = ((UsersInGroupNode)folder).Group;

			if (group != null)
			{
				Permission p = PermissionManager.GetPermission(folder.Id, Data.PeerId);
				bool isRead = p.hasPerm(RightEnum.Read);
				bool isMember = group.IsMember(ExplorerManager.PeerService.Local);
				bool isRevoked = group.IsRevoked(Data.PeerId);
				bool isModerator = group.HasModerator &&
									group.IsModerator(ExplorerManager.PeerService.Local);
				bool isNormal = ((group.Characteristics & GroupCharacteristics.NORMAL) == GroupCharacteristics.NORMAL);
				bool mySel = IAmMember(nodes);
				bool? gRegistered = group.AmRegistered;

				// Items are added in a fixed order first, and their visibility is settled
				// afterwards from the computed flags.
				UIMenuItem miModifGrp = menu.Add("Menu.Modif.Group", UIMenuItemVerb.ModifyItem);
				miModifGrp.Id = "grp_prop";

				UIMenuItem miUnjoinGrp = menu.Add("Menu.JoinGrp", UIMenuItemVerb.JoinGroup);
				miUnjoinGrp.Id = "grp_join";

				UIMenuItem miLeaveGrp = menu.Add("Menu.LeaveGrp", UIMenuItemVerb.ItemsLeave);
				miLeaveGrp.Id = "grp_leave";

				UIMenuItem miDelegationMng = menu.Add("Menu.DelegateMod", UIMenuItemVerb.ManageDelegation);
				miDelegationMng.Id = "grp_del_delegation";

				UIMenuItem miArchive = null;
				// Archive and Conference exist only in the context and background menus of a
				// GroupNode, never in the dynamic menu.
				if (!dynamic && folder is GroupNode)
				{
					miArchive = menu.Add("Menu.Archive", "", "Menu.Archive", UIMenuItemVerb.Archive);
					miArchive.Id = "grp_archive";
				}

				UIMenuItem miConference;
				if (!dynamic && folder is GroupNode)
				{
					miConference = menu.Add("Menu.Conference", UIMenuItemVerb.RefreshSpecificView2);
					miConference.Visible = (group.AmRegistered == true);
					miConference.Id = "grp_conference";
				}

				UIMenuItem miDeleteGrp = menu.Add("Menu.Del.Group", UIMenuItemVerb.Delete);
				miDeleteGrp.Id = "grp_delete";

				if (folder is GroupNode && (gRegistered == true) && nodes.Count == 1)
				{
					UIMenuItem miFileCheckedOut = menu.Add("Menu.ChkOutFiles", UIMenuItemVerb.RefreshSpecificView1);
					miFileCheckedOut.Enabled = (isMember);
					miFileCheckedOut.Id = "grp_chk_out_file;folder_chk_out_file";
				}

				UIMenuItem miMessageGrp = menu.Add("Menu.SendMsg.Group", UIMenuItemVerb.Message);
				miMessageGrp.Id = "grp_send_message";

				// "isMember != false" is simply isMember; Modify also requires a single selection,
				// granted access and AmRegistered true.
				miModifGrp.Visible = nodes.Count == 1 && isMember != false && group.AccessGranted && (group.AmRegistered == true);
				miDeleteGrp.Visible = false;
				if (miArchive != null)
					miArchive.Visible = false;
				miMessageGrp.Visible = false;
				miDelegationMng.Visible = false;
				miLeaveGrp.Visible = false;
				// Join is offered only for groups without the NORMAL characteristic, to a single
				// non-member who is not revoked.
				miUnjoinGrp.Visible = !isNormal && nodes.Count == 1 && !isMember && !isRevoked;

				// With several nodes selected, only Send Message can appear, and only when every
				// selected node is a group the local peer belongs to.
				if (nodes.Count > 1)
				{
					miMessageGrp.Visible = mySel;
				}
				else
				{
					if (group.AmRegistered != true)
					{
						miDeleteGrp.Visible = !isMember || group.AmRegistered == false;
					}
					else if (group.AccessGranted)
					{
						List<IPeer> peers = new List<IPeer>();
						group.GetPeers(peers);
						if (miArchive != null)
							miArchive.Visible = isRead;
						// For example, take a registered member who moderates a moderated group
						// with 3 peers. Delete stays hidden, Message and Delegation show, and
						// Leave hides because the type is not NORMAL and the member is a
						// moderator.
						if (isRevoked || !isMember || (group.HasModerator && !isModerator))
						{
							miDeleteGrp.Visible = !isMember;
						}
						miDeleteGrp.Visible |= (peers.Count == 1);
						miMessageGrp.Visible = (isMember && (peers.Count > 1));
						miDelegationMng.Visible = isMember && group.HasModerator && isModerator;
						miLeaveGrp.Visible = isMember && (group.Type == GroupType.NORMAL || !isModerator) && (peers.Count > 1);
					}
					else
					{
						// Registered but without access: only a non-member sees Delete.
						miDeleteGrp.Visible = !isMember;
					}
				}
			}
		}





		/// <summary>
		/// Returns true for an empty sequence and stops at the first node that is not a group or
		/// whose group lacks the local peer.
		/// </summary>
		private static bool IAmMember(IEnumerable<UIItemNode> nodes)
		{
			bool ret = true;
			foreach (UIItemNode node in nodes)
			{
				if (node.NodeType != NodeType.Group)
				{
					ret = false; break;
				}
				else if (!((GroupNode)node).Group.IsMember(ExplorerManager.PeerService.Local))
				{
					ret = false; break;
				}
			}
			return ret;
		}

		public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
		{
			AddCommonMenus(this, menu, nodes, false);
		}

		public override void GetBackGroundMenu(UIMenuItem menu)
		{
			// The background menu is built as if this node alone were selected.
			AddCommonMenus(this, menu, new List<UIItemNode>(new[] { this }), false);
		}

		#endregion

		/// <summary>
		/// The group type picks a base image, which registration state then overrides; the overlay
		/// is left untouched.
		/// </summary>
		public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.Bitmap;

			string img;
			switch (Group.Type)
			{
				case GroupType.CONFIDENTIAL: img = "image.Group.Confidential"; break;
				case GroupType.MODERATED: img = "image.Group.Moderated"; break;
				default: img = "image.Group.Normal"; break;
			} // end switch

			// AmRegistered null: revoked or NORMAL-characteristic groups show the delete image,
			// left groups and the remaining cases show a question mark.
			if (Group.AmRegistered == null)
			{
				if (Group.AmRevoked)
					img = "image.delete.group";
				else if (Group.AmLeft)
					img = "image.Question";
				else if ((Group.Characteristics & GroupCharacteristics.NORMAL) == GroupCharacteristics.NORMAL)
					img = "image.delete.group";
				else
					img = "image.Question";
			}
			else if (Group.AmRegistered.Value == false)
			{
				// AmRegistered false always shows the delete image; a registered group without
				// access shows a lock instead of its type image.
				img = "image.delete.group";
			}
			else if (!Group.AccessGranted)
				img = "image.Lock";

			icon.Argument = img;
		}
	}
}
