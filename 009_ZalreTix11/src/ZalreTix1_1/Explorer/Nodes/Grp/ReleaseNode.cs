/*
 * Represents one release of a document in the explorer, wrapping an IRelease. The constructor
 * subscribes to the parent document's FSChanged event so any document change refreshes the node,
 * and DisposeManaged removes that subscription. Column values, icons and the info tip come from
 * the release's state. Menu entries are enabled from the peer's permissions on the document and
 * from the checkout, conflict and sequence state. Verbs are passed to DocumentUILogic.
 * Search-index flags add a "*" name prefix for partly indexed releases, set the text colour for
 * unindexed ones, and offer add-to-index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.UI;

using ObjectCharacteristics = SEInterfaces.RelCharact;
namespace ZalreTix1_1.Explorer.Nodes.Grp
{
	public class ReleaseNode : UIItemNode
	{
		#region Constructeurs

		public ReleaseNode(ISEObject obj) : base(obj)
		{
			// The type check must come first because the subscription below goes through Release,
			// which casts Object.
			if (!(obj is IRelease))
				throw new System.ArgumentException("Must be a release", "obj");

			// Must be paired with the removal in DisposeManaged; otherwise the document keeps this
			// node alive and keeps calling it.
			Release.Document.FSChanged += new Com.EltaNex.Common.CalneDex.FSChangedHandler(Document_FSChanged);

		}

		#endregion

		#region Propriétés

		public IRelease Release
		{
			get { return (IRelease)Object; }
		}

		#endregion

		#region Overrides of UIItemNode

		public override Com.EltaNex.UI.NodeType NodeType
		{
			get { return Com.EltaNex.UI.NodeType.NODETYPE_RELEASE; }
		}

		public override string NodeGroupingType
		{
			get { return "release"; }
		}

		public override string Name
		{
			get
			{
				return Release.Name;
			}
		}

		#endregion

		#region Propriétés

		/// <summary>
		/// A conflicted release that is not validated can never be deleted. Otherwise all of these
		/// are required: admin or write permission; a Sequence strictly between 0 and the
		/// document's Version; not the document's current release; no checkout of this release; and
		/// the peer is the author or a moderator of a moderated group. Example: Version 5 allows
		/// Sequence 1 to 4, but 0 and 5 fail.
		/// </summary>
		private bool CanDelete
		{
			get
			{
				Permission perm = PermissionManager.GetPermission(Release.DocumentId, Com.EltaNex.Common.Global.Data.PeerId);
				bool admin = perm.hasPerm(RightEnum.RIGHT_OBJECT_ADMIN);
				bool write = perm.hasPerm(RightEnum.RIGHT_OBJECT_WRITE);
				if (Release.IsInConflict)
				{
					if (Release.IsValidated == false) return false;
				}

				return (
					(
					(admin || write)
							&& (Release.Sequence > 0) && (Release.Sequence < Release.Document.Version)
							&& (Release.Id != Release.Document.ReleaseId)
							&& Release.Document.IsCheckedOutRelease(Release.Id) == null
							&& (Release.AuthorId == Com.EltaNex.Common.Global.Data.PeerId ||
							(Release.Document.Group.HasModerator && Release.Document.Group.IsModerator(Data.PeerId)))
						)
					);
			}
		}

		#endregion

		#region Méthodes

		public static ReleaseNode CreateItem(IRelease release)
		{
			return (ReleaseNode)ItemNodeCache.CreateLoadItemNode(typeof(ReleaseNode), Com.EltaNex.UI.NodeType.NODETYPE_RELEASE, release);
		}

		public static ReleaseNode LoadItem(IRelease release)
		{
			return (ReleaseNode)ItemNodeCache.LoadItemNode(typeof(ReleaseNode), Com.EltaNex.UI.NodeType.NODETYPE_RELEASE, release);
		}

		#endregion

		#region Callbacks

		private void Document_FSChanged(Com.EltaNex.Common.CalneDex.IFSChangable sender, Com.EltaNex.Common.CalneDex.FSChangedArgs args)
		{
			// Any change reported on the parent document refreshes this node, even if the change
			// concerns another release.
			OnRefresh(args);
		}

		#endregion

		#region Overrides of UIItemNode

		public override void Open(IList<UIItemNode> nodes, IntPtr hWnd)
		{
			SEInterfaces.UILogic.IDocumentLogic dl = UILogic.UILogicSingleton.GetDocumentLogic();
			// Every selected node whose type is release is opened by its Id; other selected nodes
			// are skipped.
			foreach (UIItemNode node in nodes)
			{
				if (node.NodeType == Com.EltaNex.UI.NodeType.NODETYPE_RELEASE)
				{
					dl.OpenDocumentOrRelease(hWnd, node.Id, false, true, null, null);
				}
			}
		}

		#endregion

		#region Overrides of UIItemNode

		protected override void DisposeManaged()
		{
			Release.Document.FSChanged -= new Com.EltaNex.Common.CalneDex.FSChangedHandler(Document_FSChanged);
		}

		#endregion

		#region Overrides of UINode

		public override object GetColumnValue(UIColumn column)
		{
			// Columns not handled below show an empty string.
			object value = string.Empty;

			switch (column.ColumnType)
			{
				case UIColumnType.COLTYPE_NAME:
					// An incomplete release shows its progress. For example, Progress 42 and Name
					// "a.doc" give "[42%] a.doc", and a Progress of -1 shows "???" in place of the
					// number.
					if (!Release.IsComplete && Release.Progress != 100)
					{
						int progress = Release.Progress;
						value = string.Format("[{0}%] {1}", progress == -1 ? "???" : progress.ToString(), Name);
					}
					else
						value = Name;
                    // A partly indexed release shows "*" plus the name, and this replaces any
                    // progress prefix set above.
                    if (this.IsPartialIndexed)
                        value = "*" + Name;
					break;
                case UIColumnType.COLTYPE_RELEASE_OWNER:
					// A release with no author shows "???".
					value = Release.Author == null ? "???" : Release.Author.Name;
					break;
                case UIColumnType.COLTYPE_DOC_SIZE:
					value = Release.DocumentSize;
					break;
                case UIColumnType.COLTYPE_RELEASE_SEQ:
					value = Release.Sequence;
					break;
                case UIColumnType.COLTYPE_CREATE:
					value = Release.DateCreate;
					break;

			}

			return value;
		}

		public override string GetInfoTip()
		{
			// The tip is the text GetReleaseOverlay returns through its out parameter; the overlay
			// type is not used here.
			string toolTips;
			Release.GetReleaseOverlay(out toolTips);
			return toolTips;
		}

        /// <summary>
        /// Receives the tooltip text from GetReleaseOverlay during GetIcon.
        /// </summary>
        private string toolTips;
		
        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
		{
			icon.IconType = IconType.UIICON_FILE_EXTENSION;
			// The main icon follows the extension of the release name; "report.docx" gives
			// ".docx".
			icon.Argument = Path.GetExtension(this.Name);


			SEInterfaces.Remotable.OverlayReleaseType overlayType = Release.GetReleaseOverlay(out toolTips);

			// The overlay type is always set, but Argument is set only when the release has an
			// overlay.
			overlay.IconType = IconType.UIICON_SETTING_FILE;

			if (overlayType != SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_NONE)
			{
				string imageName = string.Empty;
				switch (overlayType)
				{
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_CONFLICT_OPEN:
						imageName = @"Helper\Icon\conflict_open.ico";
						break;
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_DRAFT:
						imageName = @"Helper\Icon\tick.ico";
						break;
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_COMPLETE_CONFLICT:
						imageName = @"Helper\Icon\validatedconflict.ico";
						break;
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_INCOMPLETE:
						imageName = @"Helper\Icon\pencil.ico";
						break;
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_INCOMPLETE_CONFLICT:
						imageName = @"Helper\Icon\conflict.ico";
						break;
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_MONO_COMPLETE:
						imageName = @"Helper\Icon\icon.FileSum.ico";
						break;
					case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_MONO_INCOMPLETE_CONFLICT:
						imageName = @"Helper\Icon\sum_conflict.ico";
						break;
                    case SEInterfaces.Remotable.OverlayReleaseType.OVERLAY_QUARANTINE:
                        imageName = @"Helper\Icon\icon.ReleaseQuarantine.ico";
                        break;
					// Any overlay type not listed above falls back to the sync image.
					default:
						imageName = @"Helper\Icon\synchro.ico";
						break;
				}
				overlay.Argument = imageName;
			}
		}

		public override bool SupportAttribute(UIItemAttribute attribute)
		{
			switch (attribute)
			{
				case UIItemAttribute.ITEM_ATTRIBUT_DELETE:
					// Delete follows CanDelete; copy and drag need only read permission on the
					// document.
					return CanDelete;
				case UIItemAttribute.ITEM_ATTRIBUT_COPY:
				case UIItemAttribute.ITEM_ATTRIBUT_DRAG:
					Permission p = PermissionManager.GetPermission(Release.DocumentId, Com.EltaNex.Common.Global.Data.PeerId);
					return p.hasPerm(RightEnum.RIGHT_OBJECT_READ);
				default: return base.SupportAttribute(attribute);
			}
		}

		public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
		{
			// Dynamic menus are built by the same GetContextMenu, into a fresh menu each call.
			UIMenuItem menu = new UIMenuItem();
			this.GetContextMenu(menu, nodes);
			return menu;
		}

        private bool IsIndexed
        {
            get
            {
                // With the search engine disabled, a release counts as indexed, so it keeps the
                // normal colour and gets no add-to-index entry.
                if (!Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.Enabled)
                    return true;

                return (Release.Characteristics & ObjectCharacteristics.OBJCHAR_INDEXED)
                        == ObjectCharacteristics.OBJCHAR_INDEXED;
            }
        }

        private bool IsPartialIndexed
        {
            get
            {
                // With the search engine disabled, no release counts as partly indexed, so the "*"
                // prefix never appears.
                if (!Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.Enabled)
                    return false;

                return (Release.Characteristics & ObjectCharacteristics.OBJCHAR_PARTIAL_INDEXED)
                        == ObjectCharacteristics.OBJCHAR_PARTIAL_INDEXED;
            }
        }

        public override System.Drawing.Color ForeColor
        {
            get
            {
                // Only unindexed releases get the engine's NonIndexColor; a partly indexed release
                // counts as unindexed here unless its indexed flag is also set.
                if (!this.IsIndexed)
                    return Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.NonIndexColor;
                else
                    return base.ForeColor;
            }
        }

		public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
		{
            Permission p = PermissionManager.GetPermission(Release.Document.Id, Data.PeerId);
            bool write = p.hasPerm(RightEnum.RIGHT_OBJECT_WRITE);
            bool read = p.hasPerm(RightEnum.RIGHT_OBJECT_READ);
            bool indexed = IsIndexed || IsPartialIndexed;

            UIMenuItem item = menu.Add("Menu.CommentRelease", string.Empty, "Menu.CommentRelease",
                UIMenuItemVerb.ITEM_VERB_RELEASE_COMMENT);
            // Viewing the comment needs exactly one selected node.
            item.Enabled = nodes.Count == 1; item.Id = "rel_comment";


            item = menu.Add("Menu.ValidRelease", UIMenuItemVerb.ITEM_VERB_RELEASE_VALIDATE);item.Id = "rel_validate";
            // Validate needs one selected node, write permission, a complete release, Sequence >=
            // 0 and no checkout of the document. It also needs this release not to be the current
            // version, unless it is in conflict and not yet validated. Example: Version 4,
            // Sequence 4 and no conflict leaves it disabled.
            item.Enabled = nodes.Count == 1
                    && write != false
                    && Release.IsComplete
                    && Release.Sequence >= 0
                    && !Release.Document.IsCheckedOut
                    && (Release.Sequence != Release.Document.Version || (Release.IsInConflict && !Release.IsValidated));

            item = menu.Add("Menu.MergeSelected", UIMenuItemVerb.ITEM_VERB_RELEASE_MERGESELECTED);item.Id = "rel_merge_selected";
            // Merging needs write permission, at least two selected nodes and no checkout of the
            // document.
            item.Enabled = write && nodes.Count > 1 && !Release.Document.IsCheckedOut;

            UIMenuItem removeItem = menu.Add("Menu.Del.File", UIMenuItemVerb.ITEM_VERB_DELETE);removeItem.Id = "rel_delete";
            removeItem.Enabled = nodes.Count == 1 && CanDelete;

            // Add-to-index appears only outside search results and only for a release that is
            // neither indexed nor partly indexed. It is visible with read permission and enabled
            // only while the search engine is on.
            if (!(this.Parent is SearchResultFolder))
            {
                if (!indexed)
                {
                    item = menu.Add("Search.AddToIndex", string.Empty, "Search.AddToIndex", UIMenuItemVerb.ITEM_VERB_INDEX_ADD);
                    item.Visible = read;item.Id = "rel_add_engine";
                    item.Enabled = Com.EltaNex.Common.CalneDex.SearchEngine.SearchClientFactory.Intance.Enabled;
                }
            }
        }

		public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
		{
			// Without access to the group, no verb runs.
			if (!Release.Document.Group.AccessGranted) return;
			// Shared by both index verbs; each case fills it with the Ids of the selected release
			// nodes.
			List<Guid> guids = new List<Guid>();

			switch (verb)
			{
				case UIMenuItemVerb.ITEM_VERB_RELEASE_COMMENT:
					if (Release != null)
						SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowMessage(hWnd,
																				Com.EltaNex.Common.Localization.LocalizedString.Get("Message.ReleaseComment", string.Empty),
						                                                        Release.Comment);
					break;
				case UIMenuItemVerb.ITEM_VERB_DELETE:
					Delete(nodes, hWnd);
					break;
				case UIMenuItemVerb.ITEM_VERB_RELEASE_MERGESELECTED:
					// Selected nodes that are not release nodes are left out of the merge.
					List<IRelease> releases = new List<IRelease>();
					foreach (UIItemNode node in nodes)
					{
						ReleaseNode ii = node as ReleaseNode;
						if (null != ii) releases.Add(ii.Release);
					}
					ExplorerManager.DocumentUILogic.MergeReleases(releases, false, hWnd);
					break;
				case UIMenuItemVerb.ITEM_VERB_RELEASE_VALIDATE:
					// Validates only this node's release, not the other selected nodes.
					ValidateRelease(Release, hWnd);
					break;
				case UIMenuItemVerb.ITEM_VERB_INDEX_ADD:
					foreach (UIItemNode node in nodes)
					{
						ReleaseNode ii = node as ReleaseNode;
						if (null != ii) guids.Add(ii.Id);
					}
					ExplorerManager.DocumentUILogic.AddToIndex(hWnd, guids.ToArray(), false);
					break;
				case UIMenuItemVerb.ITEM_VERB_INDEX_DELETE:
					foreach (UIItemNode node in nodes)
					{
						ReleaseNode ii = node as ReleaseNode;
                        if (null != ii) guids.Add(ii.Id);
					}
					ExplorerManager.DocumentUILogic.DeleteFromIndex(hWnd, guids.ToArray(), false);
					break;
			}
		}

		public static void ValidateRelease(IRelease release, IntPtr ownerHandle)
		{
			try
			{
				// An exception from Validate is shown in an error box and not passed on to the
				// caller.
				release.Validate();
			}

			catch (Exception ex)
			{
				SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(ownerHandle, ex, false);
			}
		}

		public override void Delete(IList<UIItemNode> nodes, IntPtr hWnd)
		{
			// Deletes only when exactly one node is selected, and uses this node's Id rather than
			// the node in the list.
			if (null != nodes && nodes.Count == 1)
			{
				ExplorerManager.DocumentUILogic.DeleteReleases(Release.DocumentId, new Guid[] { Id }, hWnd);
			}
		}

		#endregion
	}
}
