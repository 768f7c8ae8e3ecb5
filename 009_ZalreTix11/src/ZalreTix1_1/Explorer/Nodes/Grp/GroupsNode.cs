/*
 * Explorer tree nodes for the members of a group: UsersInGroupNode is the folder and
 * UserInGroupNode is one member inside it. The folder builds its children from the group's peer
 * list through UserInGroupNode.CreateItem, but only when the group grants access and the local
 * peer is a member or is registered. Each member node derives its grouping label, icon, overlay
 * and tooltip from its peer's role and registration state in the group. The folder's grouping
 * headings come from GroupNode. Both node kinds ignore every verb while the group's access is not
 * granted. Revoking asks for confirmation and at most one message before acting on the selected
 * peers.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.UI;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using ZalreTix1_1.UI;
using ZalreTix1_1.UI.Views;
using ZalreTix1_1.UI.Panes;
using SEInterfaces.MsgBox;
using SEInterfaces;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
    /// <summary>
    /// One peer shown as a member of a particular group; the peer is the wrapped object and the
    /// group is held alongside it.
    /// </summary>
    class UserInGroupNode : UIItemNode
    {
        /// <summary>
        /// Group this member belongs to; every role, registration and revoke check on this node
        /// goes through it.
        /// </summary>
        private readonly IGroup group;

        public UserInGroupNode(ISEObject peer, IGroup grp)
            : base(peer)
        {
            // The Peer property casts the wrapped object to IPeer, so anything else is rejected
            // here rather than failing later.
            if (!(peer is IPeer))
                throw new ArgumentException("Must be a peer", "peer");
            group = grp;
        }

        /// <summary>
        /// Both factory methods pass the peer, the group's Id and the group itself to the node
        /// cache under the UserInGroup node type.
        /// </summary>
        public static UserInGroupNode CreateItem(IPeer peer, IGroup grp)
        {
            return (UserInGroupNode)ItemNodeCache.CreateLoadItemNode(typeof(UserInGroupNode), NodeType.UserInGroup, peer, grp.Id, grp);
        }

        public static UserInGroupNode LoadItem(IPeer peer, IGroup grp)
        {
            return (UserInGroupNode)ItemNodeCache.LoadItemNode(typeof(UserInGroupNode), NodeType.UserInGroup, peer, grp.Id, grp);
        }

        public override string NodeGroupingType
        {
            get
            {
                string s = "Title.Users";
                // Delegate is tested before moderator, so a peer that is both is grouped as a
                // delegate; a peer with neither role falls under the users heading.
                if (group.IsDelegate(Peer))
                    s = "delegate";
                else if (group.IsModerator(Peer))
                    s = "moderator";
                return s;
            }
        }

        internal IPeer Peer { get { return (IPeer)Object; } }
        internal IGroup Group { get { return group; } }

        public override string Name
        {
            get { return Peer.Name; }
        }

        public override NodeType NodeType { get { return NodeType.UserInGroup; } }

        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            switch (attribute)
            {
                case UIItemAttribute.Selectable:
                    return true;
                default:
                    return base.SupportAttribute(attribute);
            }
        }
        public override UIViewProperty GetRightView(string viewName)
        {
            return new UIViewProperty(typeof(SEUserView), this, Peer, LocalizedString.Get("user"), viewName);
        }

        public override string GetInfoTip()
        {
            // The group-specific text comes first, separated from the peer's own tooltip by a
            // blank line; when the group gives nothing, only the peer tooltip is shown.
            string tip = group.GetPeerToolTips(Peer);
            if (!string.IsNullOrEmpty(tip))
            {
                tip += "\n\n" + Peer.ToolTip;
            }
            else
                tip = Peer.ToolTip;
            return tip;
        }

        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            // The clicked member's registration decides part of the Revoke visibility; null means
            // unknown and does not count as refused.
            bool? registered = Group.IsRegistered(Id);
            bool allSame = AllSame(nodes);
            // With an empty selection no items are added at all.
            if (nodes.Count > 0)
            {
                var opt = menu.Add("Menu.Revoke", UIMenuItemVerb.Revoke);
                // && binds tighter than ||, so Revoke shows for a non-local member when the group
                // is a plain group, or the local peer moderates and the target does not, or the
                // member's registration was refused. It also needs every selected node to be a
                // group member, and it tests this node's peer, not each selected one.
                opt.Visible = allSame && Id != Data.PeerId && (Group.Type == GroupType.Group || Group.IsModerator(ExplorerManager.PeerService.Local) && !Group.IsModerator(Peer) || registered == false);
                opt.Id = "grp_revoke";
                var optMsg = menu.Add("Menu.SendMsg.User", UIMenuItemVerb.MessageToUser);
                optMsg.Id = "grp_send_message";
                // Messaging is offered only when this node's peer carries the IsUser flag.
                optMsg.Visible = allSame && (Peer.Characteristics & PeerCharacteristic.IsUser) == PeerCharacteristic.IsUser;
            }
        }

        /// <summary>
        /// True when every node is a member node; an empty sequence also gives true.
        /// </summary>
        private static bool AllSame(IEnumerable<UIItemNode> nodes)
        {
            bool allSame = true;
            foreach (UIItemNode node in nodes)
            {
                if (node.NodeType != NodeType.UserInGroup)
                {
                    allSame = false;
                    break;
                }
            }
            return allSame;
        }

        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            // Every verb is ignored while the group has not granted access.
            if (!Group.AccessGranted)
                return;

            switch (verb)
            {
                case UIMenuItemVerb.MessageToUser:
                    ContactNode.SendMessageToPeer(nodes, hWnd);
                    break;
                case UIMenuItemVerb.Revoke:
                    RevokeUsers(this, nodes, hWnd);
                    break;
                case UIMenuItemVerb.Delete:
                    DirectoryNode.DeleteFolderFiles(nodes, hWnd);
                    break;
                default:
                    // Unhandled verbs just show their name in a message box.
                    System.Windows.Forms.MessageBox.Show(verb.ToString());
                    break;
            }
        }

        /// <summary>
        /// Collects the selected members that may be revoked, asks once for confirmation, then
        /// handles each one by its registration state; any exception is shown to the user instead
        /// of propagating.
        /// </summary>
        private static void RevokeUsers(UserInGroupNode userInGroup, IEnumerable<UIItemNode> nodes, IntPtr hWnd)
        {
            try
            {
                List<IPeer> peers = new List<IPeer>();
                foreach (UIItemNode node in nodes)
                {
                    UserInGroupNode userNode = node as UserInGroupNode;
                    if (userNode != null && userNode.Peer != null)
                    {
                        // The local peer is never revoked from here.
                        if (userNode.Id != Data.PeerId)
                        {
                            bool? registered = userInGroup.Group.IsRegistered(userNode.Id);
                            // Unlike the menu visibility, this test does not look at the target's
                            // own moderator role, so when the local peer moderates every selected
                            // non-local member is added.
                            if (userInGroup.Group.Type == GroupType.Group
                                || userInGroup.Group.IsModerator(ExplorerManager.PeerService.Local) || registered == false)
                            {
                                peers.Add(userNode.Peer);
                            }
                        }
                    }
                }
                // Nothing is asked when no selected member qualifies.
                if (peers.Count > 0)
                {
                    var mbRes = MessageBoxHelper.Get().AskConfirm(hWnd, "se_confirm_msg");
                    if (mbRes == System.Windows.Forms.DialogResult.OK ||
                        mbRes == System.Windows.Forms.DialogResult.Yes)
                    {
                        MessageEditorPane editor = new MessageEditorPane();
                        // Keeps the message editor to at most one showing for the whole batch.
                        bool messageAsked = false;

                        foreach (IPeer p in peers)
                        {
                            bool? registered = userInGroup.Group.IsRegistered(p.Id);
                            // An unknown (null) or accepted registration goes through a real
                            // revoke; only a refused one (false) is removed locally.
                            if ((registered ?? true) == true)
                            {
                                // The editor opens at the first peer with a known, accepted
                                // registration, so unknown peers earlier in the list are revoked
                                // before it appears. Example: for [A unknown, B accepted, C
                                // refused], A is revoked first and B opens the editor; cancelling
                                // there returns with A revoked and C untouched.
                                if (!messageAsked && registered != null)
                                {
                                    messageAsked = true;
                                    editor.DefaultMessage = LocalizedString.Get("default_msg");
                                    if (editor.Embed().ShowDialog() != System.Windows.Forms.DialogResult.OK)
                                        return;
                                }
                                // An empty message is sent as a dash.
                                userInGroup.Group.Revoke(p, string.IsNullOrEmpty(editor.Message) ? "-" : editor.Message);
                            }
                            else
                            {
                                // Refused members are dropped from the local group data only.
                                userInGroup.Group.DeletePeerLocally(p.Id, true);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxHelper.Get().ShowError(hWnd, ex, false);
            }
        }

        /// <summary>
        /// Builds a fresh menu with the same items as the context menu.
        /// </summary>
        public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            var menu = new UIMenuItem();
            GetContextMenu(menu, nodes);
            return menu;
        }

        /// <summary>
        /// The icon shows role and online state when registration is accepted, refusal icons when
        /// refused, and a question mark when unknown; the overlay argument is set only in the
        /// accepted case.
        /// </summary>
        private static void GetIconAndOverlay(IPeer peer, IGroup group, GetIconArgs icon, GetIconArgs overlay)
        {
            icon.IconType = IconType.ImageResId;
            overlay.IconType = IconType.OverlayImageResId;

            bool? registered = group.IsRegistered(peer.Id);
            bool isLocal = (peer.Characteristics & PeerCharacteristic.IsLocal) == PeerCharacteristic.IsLocal;
            // A peer counts as a user here when it is not the local peer and is either a contact
            // or has no characteristic flags at all.
            bool isUser = peer.Id != Data.PeerId &&
                ((peer.Characteristics & PeerCharacteristic.IsContact) == PeerCharacteristic.IsContact || peer.Characteristics == PeerCharacteristic.None);

            if (registered == null)
            {
                icon.Argument = "image.Question";
            }
            else if (registered == true)
            {
                bool isForbidden = ((peer.Characteristics & PeerCharacteristic.IsUserForbidden) == PeerCharacteristic.IsUserForbidden ||
                    (peer.Characteristics & PeerCharacteristic.IsUserArchived) == PeerCharacteristic.IsUserArchived);

                // Forbidden or archived takes precedence over the info overlay; otherwise local
                // peers and users get the info overlay, and other peers get none.
                if (isForbidden)
                    overlay.Argument = "bullet_delete";
                else if (isLocal || isUser)
                    overlay.Argument = "info_user";

                // As with grouping, delegate takes precedence over moderator.
                if (group.IsDelegate(peer))
                    icon.Argument = peer.IsOnline ? "image.User.Delegate" : "image.User.Delegate.Offline";
                else if (group.IsModerator(peer))
                    icon.Argument = peer.IsOnline ? "image.User.Moderator" : "image.User.Moderator.Offline";
                else
                    icon.Argument = peer.IsOnline ? "image.User.Normal" : "image.User.Offline";
            }
            else if (registered == false)
            {
                if (group.IsDelegate(peer))
                    icon.Argument = "image.DelegatedRefusedGroup";
                else if (group.IsModerator(peer))
                    icon.Argument = "image.ModeratorRefusedGroup";
                else
                    icon.Argument = "image.User.Refuse";
            }
        }

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
            GetIconAndOverlay(Peer, group, icon, overlay);
        }

        public override object GetColumnValue(UIColumn column)
        {
            // Columns other than name and description show an empty string.
            object val = String.Empty;

            switch (column.ColumnType)
            {
                case UIColumnType.Name:
                    val = Name;
                    break;
                case UIColumnType.Description:
                    val = Peer.Description;
                    break;
            } // Switch

            return val;
        }
    }

    /// <summary>
    /// Folder listing the members of one group, grouped by the labels their nodes report.
    /// </summary>
    class UsersInGroupNode : UIItemFolder
    {
        public UsersInGroupNode(ISEObject obj)
            : base(obj)
        {
            // The Group property casts the object to IGroup, so other objects are rejected at
            // construction.
            if (!(obj is IGroup))
                throw new ArgumentException("Must be a group", "obj");
        }

        public override IList<UIColumnType> Columns
        {
            get
            {
                return ColumnPropertiesHelper.GetFolderColumns();
            }
        }

        /// <summary>
        /// Grouping is always on; the headings come from GroupNode.GroupingTypes and the children's
        /// NodeGroupingType.
        /// </summary>
        public override bool UseGrouping
        {
            get
            {
                return true;
            }
        }

        public IGroup Group { get { return (IGroup)Object; } }
        public override string Name { get { return LocalizedString.Get("Title.Users"); } }
        public override NodeType NodeType { get { return NodeType.Users; } }

        public static UsersInGroupNode CreateItem(IGroup group)
        {
            return (UsersInGroupNode)ItemNodeCache.CreateLoadItemNode(typeof(UsersInGroupNode),
                NodeType.Users, group);
        }

        public static UsersInGroupNode LoadItem(IGroup group)
        {
            return (UsersInGroupNode)ItemNodeCache.LoadItemNode(typeof(UsersInGroupNode),
                NodeType.Users, group);
        }

        public override UIViewProperty GetRightView(string viewName)
        {
            // Group and delegation views get their own panes; any other name opens the navigation
            // view titled with the group's name.
            if (viewName == ViewNames.GROUP_VIEW)
            {
                return new UIViewProperty(
                typeof(SEGroupPanelView),
                this,
                true,
                LocalizedString.Get("Title.GroupPane", Group.Name),
                Com.EltaNex.UI.ImageHelper.GetBitmap("image.Groups"),
                ViewNames.GROUP_VIEW);
            }
            else if (viewName == ViewNames.DELEGATION_VIEW)
            {
                // The delegation title is formatted with this folder's localized name, not the
                // group's name.
                return new UIViewProperty(
                    typeof(SEDelegationView),
                    this,
                    null,
                    LocalizedString.Get("Title.Delegation", Name),
                    Com.EltaNex.UI.ImageHelper.GetBitmap("image.Groups"),
                    ViewNames.DELEGATION_VIEW);
            }
            else
            {
                return new UIViewProperty(
                    typeof(SENavigationView),
                    this,
                    null,
                    LocalizedString.Get("Title.UserOf", Group.Name),
                    Com.EltaNex.UI.ImageHelper.GetBitmap("image.Groups"),
                    viewName);
            }
        }

        public override UIColumnProperty GetColumnProperty(UIColumnType colType)
        {
            return ColumnPropertiesHelper.GetUsersColumnProperty(colType);
        }

        public override bool IsValidChild(UIItemNode node)
        {
            bool valid = false;
            UserInGroupNode usr = node as UserInGroupNode;
            // Only members of this same group, compared by group Id, are accepted as children.
            if (usr != null && usr.Group.Id == Group.Id)
                valid = true;
            return valid;
        }

        public override IEnumerable<string> GetNodeGroupingTypes()
        {
            return GroupNode.GroupingTypes();
        }

        public override bool SupportAttribute(UIItemAttribute attribute)
        {
            // Groupable is forced on; every other attribute keeps the base answer.
            bool supported = base.SupportAttribute(attribute);
            switch (attribute)
            {
                case UIItemAttribute.Groupable:
                    supported = true;
                    break;
            }
            return supported;
        }

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
            icon.IconType = IconType.ImageResId;
            icon.Argument = "image.Groups";
        }

        public override UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            UIMenuItem menu = new UIMenuItem();
            // The dynamic and context menus both come from GroupNode.AddCommonMenus and differ
            // only in the boolean passed.
            GroupNode.AddCommonMenus(this, menu, nodes, true);
            return menu;
        }

        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        {
            if (!Group.AccessGranted)
                return;

            switch (verb)
            {
                case UIMenuItemVerb.Update:
                    // Update refreshes the current view, ModifyGroup switches to the group pane
                    // and Authorizations to the delegation pane, each through RefreshView.
                    RefreshView(string.Empty, true);
                    break;
                case UIMenuItemVerb.MessageToGroup:
                    GroupNode.SendMsgToGroup(nodes, hWnd);
                    break;
                case UIMenuItemVerb.ModifyGroup:
                    RefreshView(ViewNames.GROUP_VIEW, true);
                    break;
                case UIMenuItemVerb.DeleteGroup:
                    GroupNode.Delete(Group, nodes, hWnd);
                    break;
                case UIMenuItemVerb.LeaveGroup:
                    GroupNode.LeaveGroup(Group.Id, hWnd);
                    break;
                case UIMenuItemVerb.Authorizations:
                    RefreshView(ViewNames.DELEGATION_VIEW, true);
                    break;
                default:
                    System.Windows.Forms.MessageBox.Show(verb.ToString());
                    break;
            }
        }

        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        {
            GroupNode.AddCommonMenus(this, menu, nodes, false);
        }

        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
        {
            List<UIItemNode> list = new List<UIItemNode>();
            // Members are listed only when access is granted and the local peer is a member or its
            // registration is accepted; otherwise the folder is empty.
            if (Group.AccessGranted)
            {
                if (Group.IsMember(ExplorerManager.PeerService.Local)
                    || Group.AmRegistered == true)
                {
                    List<IPeer> peers = new List<IPeer>();
                    // GetPeers fills the supplied list, and each peer becomes a member node tied
                    // to this group.
                    Group.GetPeers(peers);
                    foreach (IPeer peer in peers)
                    {
                        list.Add(UserInGroupNode.CreateItem(peer, Group));
                    }
                }
            }
            return list;
        }
    }
}
