/*
 * Wraps a remote group object (IXGroup) for the client's tree, list and panel views, turning the
 * group's registration, access, revocation, ban and moderation flags into icons, tooltips, panel
 * button states, menu enablement and delete rights. Most properties read the wrapped group
 * directly, while the rest ask the shared PMZalreTix.Root services about the local peer's
 * membership, moderator or delegate role and folder permissions each time they are read. Menu
 * verbs go through ExecuteVerb to private static handlers that prompt the user and then call
 * GroupService or register background tasks. The instance subscribes to the group's Changed event
 * when constructed and refreshes itself on each change, so Dispose must be called to detach that
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Common;
using System.Drawing;
using ZalreTix.Client.Commands;
using ZalreTix.Client;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using System.Windows.Forms;

namespace ZalreTix.Client.PM
{
    public class PMGroup : PMObject
    {

        #region Members
        /// <summary>
        /// Group being wrapped. Set once in a constructor; every pass-through property reads from
        /// it.
        /// </summary>
        private readonly IXGroup group;
        /// <summary>
        /// The three child wrappers below are created lazily by their properties and then reused
        /// for the life of this object.
        /// </summary>
        private PMGroupContent groupContent;
        private PMGroupMembers groupMembers;
        private PMRecycleBin recycleBin;
        /// <summary>
        /// Cached name limit. Null until MaximumNameSize is first read.
        /// </summary>
        private int? maxNameSize;
        #endregion

        #region Accessors
        /// <summary>
        /// Computed on first read and cached for the life of this object. The result is 254 minus
        /// the length of the group's full path, clamped at zero. For example, a 20-character path
        /// gives 234, and a 300-character path gives 0 rather than a negative number.
        /// </summary>
        public override int MaximumNameSize
        {
            get
            {
                if (!maxNameSize.HasValue)
                {
                    // Double-checked lock on this instance, so concurrent first reads compute the
                    // value only once.
                    lock (this)
                    {
                        if (!maxNameSize.HasValue)
                            maxNameSize = Math.Max(254 - group.FullPath.Length, 0);
                    }
                }
                return maxNameSize.Value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Rejects a null group, because every pass-through property and the Changed subscription
        /// depend on it.
        /// </summary>
        public PMGroup(IXGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            this.group = group;
            // Subscription is removed in Dispose. Until then the group keeps a reference to this
            // wrapper through the handler.
            group.Changed += group_Changed;
        }

        /// <summary>
        /// Loads the group through GroupService instead of receiving it. It subscribes to Changed
        /// the same way as the other constructor.
        /// </summary>
        public PMGroup(Guid groupId)
        {
            group = PMZalreTix.Root.GroupService.LoadGroupById(groupId);
            group.Changed += group_Changed;
        }
        #endregion

        #region Properties
        public IXGroup Group
        {
            get
            {
                return group;
            }
        }

        /// <summary>
        /// RecycleBin, GroupMembers and GroupContent share the same lazy double-checked pattern,
        /// locking on this instance. Each child is built with this wrapper as its owner.
        /// </summary>
        public PMRecycleBin RecycleBin
        {
            get
            {
                if (recycleBin == null)
                {
                    lock (this)
                    {
                        if (recycleBin == null)
                            recycleBin = new PMRecycleBin(this);
                    }
                }
                return recycleBin;
            }
        }

        public PMGroupMembers GroupMembers
        {
            get
            {
                if (groupMembers == null)
                {
                    lock (this)
                    {
                        if (groupMembers == null)
                            groupMembers = new PMGroupMembers(this);
                    }
                }
                return groupMembers;
            }
        }

        public PMGroupContent GroupContent
        {
            get
            {
                if (groupContent == null)
                {
                    lock (this)
                    {
                        if (groupContent == null)
                            groupContent = new PMGroupContent(this);
                    }
                }
                return groupContent;
            }
        }

        public override string FullPath
        {
            get { return group.FullPath; }
        }

        public DateTime DateDelete
        {
            get { return group.DateDelete; }
        }

        public DateTime DateUpdate
        {
            get { return group.DateUpdate; }
        }

        public DateTime DateCreate
        {
            get { return group.DateCreate; }
        }

        public Guid ModifierId
        {
            get { return group.ModifierId; }
        }

        public Guid AuthorId
        {
            get { return group.AuthorId; }
        }

        public Guid RootFolderId
        {
            get { return group.RootFolderId; }
        }

        public XGroupType GroupType
        {
            get { return group.GroupType; }
        }

        public bool HasModerator
        {
            get { return group.HasModerator; }
        }

        /// <summary>
        /// Looks the group up in the root's PMGroups collection by id and casts it. An id with no
        /// entry gives false instead of throwing.
        /// </summary>
        public static bool IsAccepted(Guid gid)
        {
            PMGroup pmGroup = (PMGroup)PMZalreTix.Root.PMGroups[gid];
            if (pmGroup == null)
                return false;
            return pmGroup.Accepted;
        }

        /// <summary>
        /// True only when all of these hold: access is granted, the root exists, the local peer is
        /// a member according to GroupService, and AmRegistered is exactly true. A null (pending)
        /// registration counts as not accepted.
        /// </summary>
        public bool Accepted
        {
            get
            {
                if (group.AccessGranted)
                {
                    if (PMZalreTix.Root== null)
                        return false;
                    Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                    if (!PMZalreTix.Root.GroupService.IsMember(localPeerId, Id) || group.AmRegistered != true)
                        return false;
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Reports no parent; groups sit at the root of the object hierarchy.
        /// </summary>
        public override Guid ParentId
        {
            get { return Guid.Empty; }
        }

        public override Color ForeColor
        {
            get { return Color.Black; }
        }

        public override System.Drawing.FontStyle FontStyle
        {
            get { return System.Drawing.FontStyle.Regular; }
        }

        public override bool FontStyleIsChangeable
        {
            get { return false; }
        }

        /// <summary>
        /// Builds the data for the group properties panel on each read. The first part decides
        /// whether name and description are editable and who the moderator is. The second part
        /// picks the icon and the two property buttons from the registration state. Every read
        /// queries the peer, group and folder services again.
        /// </summary>
        public GroupPanelInfo PanelInfo
        {
            get
            {
                XPeer localPeer = PMZalreTix.Root.PeerService.GetLocalPeer();
                bool isMember = PMZalreTix.Root.GroupService.IsMember(localPeer.Id, Id);
                // GroupName is a flag here, not a string: it is true when the group's root folder
                // is empty, according to FolderService.
                GroupPanelInfo panelInfo = new GroupPanelInfo { Title = InfoTip, GroupName = PMZalreTix.Root.FolderService.IsEmpty(Group.RootFolderId) };
                XPeer moderator;

                if (Group.AmRegistered != true || group.AccessGranted == false || Group.AmRevoked)
                {
                    panelInfo.GroupName = false;
                    panelInfo.GroupDescription = false;
                }
                else
                    panelInfo.GroupDescription = true;

                panelInfo.PasswordRequired = Group.PasswordRequired;
                panelInfo.SelectMembers = true;
                panelInfo.MembersRightsEnabled = true;
                // Shifts the enum value down by one to get a zero-based list index. For example,
                // an enum value of 1 maps to index 0.
                panelInfo.GroupTypeIndex = (int)GroupType - 1;
                // Only non-standard groups have a moderator entry. If none is recorded, the local
                // peer is shown as moderator; if GetModerator returns null, Moderator is left
                // unset.
                if (Group.GroupType != XGroupType.Standard)
                {
                    if (Group.HasModerator)
                    {
                        moderator = PMZalreTix.Root.GroupService.GetModerator(Group.Id);
                        if (moderator != null)
                            panelInfo.Moderator = moderator.Id;
                    }
                    else
                        panelInfo.Moderator = localPeer.Id;
                }

                // These values are the final editability result. Name and description stay
                // editable only when the group is registered, granted and not revoked. For
                // non-standard groups the local peer must also be the moderator or a delegate. A
                // registered member of a standard group therefore keeps edit rights.
                panelInfo.GroupName = PMZalreTix.Root.FolderService.IsEmpty(Group.RootFolderId);
                if (Group.AmRegistered != true || group.AccessGranted == false || Group.AmRevoked
                    || (Group.GroupType != XGroupType.Standard
                    && panelInfo.Moderator != localPeer.Id
                    && PMZalreTix.Root.GroupService.IsDelegate(localPeer.Id, group.Id) == false))
                {
                    panelInfo.GroupName = false;
                    panelInfo.GroupDescription = false;
                }
                else
                    panelInfo.GroupDescription = true;

                // The branch order matters. The pending case needs AmRegistered null and not
                // revoked. A pending but revoked group skips the registered and refused tests,
                // because null is neither true nor false, and lands in the revoked branch.
                if (group.AmRegistered == null && group.AmRevoked == false)
                {
                    // A pending member is offered Agree and Refuse. These map to the "agree" and
                    // "refuse" command names, which the panel sends back as confirm or rollback of
                    // the join.
                    if (isMember)
                    {
                        panelInfo.ImageName = "image.UserAcceptationPending";
                        panelInfo.PropertiesButtons[0].Text = LocalizedString.Get("Button.Agree");
                        panelInfo.PropertiesButtons[0].CommandName = "agree";
                        panelInfo.PropertiesButtons[0].ImageName = "image.OK";
                        panelInfo.PropertiesButtons[0].Enabled = panelInfo.PropertiesButtons[0].Visible = true;
                        panelInfo.PropertiesButtons[1].Text = LocalizedString.Get("Button.No");
                        panelInfo.PropertiesButtons[1].CommandName = "refuse";
                        panelInfo.PropertiesButtons[1].ImageName = "image.Cancel";
                        panelInfo.PropertiesButtons[1].Enabled = panelInfo.PropertiesButtons[1].Visible = true;
                        panelInfo.MembersRightsEnabled = false;
                    }
                    else if (group.AmLeft || (group.Characteristics & XGroupCharacteristics.IAmBanned) == XGroupCharacteristics.IAmBanned)
                    {
                        panelInfo.ImageName = "image.Info";
                        if (group.Characteristics == XGroupCharacteristics.Undefined)
                        {
                            panelInfo.PropertiesButtons[0].Text = LocalizedString.Get("Menu.JoinGrp");
                            panelInfo.PropertiesButtons[0].CommandName = "join";
                            panelInfo.PropertiesButtons[0].ImageName = "image.OK";
                            panelInfo.PropertiesButtons[0].Enabled = panelInfo.PropertiesButtons[0].Visible = true;
                            panelInfo.PropertiesButtons[1].Enabled = panelInfo.PropertiesButtons[1].Visible = false;
                        }
                        else
                        {
                            panelInfo.PropertiesButtons[0].Text = LocalizedString.Get("Menu.JoinGrp");
                            panelInfo.PropertiesButtons[0].CommandName = "join";
                            panelInfo.PropertiesButtons[0].ImageName = "image.OK";
                            panelInfo.PropertiesButtons[0].Enabled = (group.Characteristics & XGroupCharacteristics.IAmBanned) != XGroupCharacteristics.IAmBanned;
                            panelInfo.PropertiesButtons[0].Visible = true;
                            panelInfo.PropertiesButtons[1].Enabled = panelInfo.PropertiesButtons[1].Visible = false;
                        }
                        panelInfo.MembersRightsEnabled = false;
                    }
                    else
                    {
                        // Pending non-member who has not left and is not banned: Join is offered
                        // with no icon.
                        panelInfo.ImageName = string.Empty;
                        panelInfo.PropertiesButtons[0].Text = LocalizedString.Get("Menu.JoinGrp");
                        panelInfo.PropertiesButtons[0].CommandName = "join";
                        panelInfo.PropertiesButtons[0].ImageName = "image.OK";
                        panelInfo.PropertiesButtons[0].Enabled = panelInfo.PropertiesButtons[0].Visible = true;
                        panelInfo.PropertiesButtons[1].Enabled = panelInfo.PropertiesButtons[1].Visible = false;
                        panelInfo.MembersRightsEnabled = false;
                    }
                }
                else if (group.AmRegistered == true && group.AccessGranted == false && group.AmRevoked == false)
                {
                    return panelInfo;
                }
                else if (group.AmRegistered == false)
                {
                    panelInfo.ImageName = "image.Info";
                    panelInfo.PropertiesButtons[0].Text = LocalizedString.Get("Menu.JoinGrp");
                    panelInfo.PropertiesButtons[0].CommandName = "join";
                    panelInfo.PropertiesButtons[0].ImageName = "image.OK";
                    panelInfo.PropertiesButtons[0].Enabled = true;
                    panelInfo.PropertiesButtons[0].Visible = true;
                    panelInfo.PropertiesButtons[1].Enabled = panelInfo.PropertiesButtons[1].Visible = false;
                    panelInfo.MembersRightsEnabled = false;
                }
                else if (group.AmRevoked)
                {
                    panelInfo.ImageName = "image.Info";
                    panelInfo.PropertiesButtons[0].Visible = panelInfo.PropertiesButtons[1].Visible = false;
                    panelInfo.MembersRightsEnabled = false;
                }
                else
                {
                    // Normal registered and granted state. Save is enabled only for a member who
                    // is in a standard group, is the moderator, or is a delegate. The same flag
                    // enables the second members button.
                    bool changed = isMember && ((Group.GroupType == XGroupType.Standard || panelInfo.Moderator == localPeer.Id) || PMZalreTix.Root.GroupService.IsDelegate(localPeer.Id, group.Id));
                    panelInfo.PropertiesButtons[0].Enabled = changed;
                    panelInfo.PropertiesButtons[0].Visible = true;
                    panelInfo.PropertiesButtons[0].Text = LocalizedString.Get("Button.Save");
                    panelInfo.PropertiesButtons[0].ImageName = "image.Save";
                    panelInfo.PropertiesButtons[0].CommandName = "save";
                    panelInfo.PropertiesButtons[1].Visible = true;
                    panelInfo.PropertiesButtons[1].Enabled = true;
                    panelInfo.PropertiesButtons[1].Text = LocalizedString.Get("Button.Users");
                    panelInfo.PropertiesButtons[1].ImageName = "image.Right";
                    panelInfo.PropertiesButtons[1].CommandName = "members";
                    panelInfo.MembersButtons[1].Enabled = changed;
                }
                return panelInfo;
            }
        }

        public override bool IsDeleted
        {
            get { return group.IsDeleted; }
        }

        public override bool UseListGrouping
        {
            get { return true; }
        }

        public override string Description
        {
            get { return group.Description; }
        }

        public override IXObject Object
        {
            get { return group; }
        }

        public override string Name
        {
            get { return group.Name; }
        }

        public override string RealName
        {
            get { return Name; }
        }

        public override Guid Id
        {
            get { return group.Id; }
        }

        /// <summary>
        /// Requires Accepted, then read permission. The permission is looked up with the group's
        /// own Id as the folder id, for the local peer.
        /// </summary>
        public override bool Browsable
        {
            get
            {
                if (Accepted)
                {
                    if (PMZalreTix.Root == null)
                        return false;
                    Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                    XPermission perm = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);
                    return perm.CanRead;
                }
                return false;
            }
        }

        /// <summary>
        /// Chooses the list-grouping key from the group type. Standard and any other value fall
        /// back to "grp_normal".
        /// </summary>
        public override string ListGroupName
        {
            get
            {
                switch (GroupType)
                {
                    case XGroupType.Confidential:
                        return "grp_confidential";
                    case XGroupType.Moderated:
                        return "grp_moderated";
                    default:
                        return "grp_normal";
                }
            }
        }

        /// <summary>
        /// Chooses the deleted-style icon for the group type. Types not listed get the generic
        /// deleted group icon.
        /// </summary>
        private IconName GetDeletedIcon()
        {
            switch (group.GroupType)
            {
                case XGroupType.Standard:
                    return IconName.GroupNormalDeleted;
                case XGroupType.Moderated:
                    return IconName.GroupModerateDeleted;
                case XGroupType.Confidential:
                    return IconName.GroupConfidentialDeleted;
                default:
                    return IconName.GroupDeleted;
            }
        }

        /// <summary>
        /// Starts from the icon for the group type, then replaces it based on state. Pending
        /// revoked groups get the deleted variant; pending groups that were left get Question;
        /// pending banned groups get GroupDeleted; other pending groups get Question. Refused
        /// groups get the deleted variant. Registered groups without access get Lock. Only a
        /// registered, granted group keeps its type icon.
        /// </summary>
        public override PMIconInfo IconInfo
        {
            get
            {
                IconName imageindex = IconName.GroupNormal;
                switch (GroupType)
                {
                    case XGroupType.Confidential:
                        imageindex = IconName.GroupConfidential;
                        break;
                    case XGroupType.Moderated:
                        imageindex = IconName.GroupModerated;
                        break;
                }
                if (group.AmRegistered == null)
                {
                    if (group.AmRevoked)
                        imageindex = GetDeletedIcon();
                    else if (group.AmLeft)
                        imageindex = IconName.Question;
                    else if ((group.Characteristics & XGroupCharacteristics.IAmBanned) == XGroupCharacteristics.IAmBanned)
                        imageindex = IconName.GroupDeleted;
                    else
                        imageindex = IconName.Question;
                }
                else
                    if (group.AmRegistered == false)
                        imageindex = GetDeletedIcon();
                    else if (group.AccessGranted == false)
                        imageindex = IconName.Lock;

                return new PMIconInfo(imageindex);
            }
        }

        public override bool IsLocked
        {
            get { return PMZalreTix.Root.GroupService.IsLocked(Id); }
        }

        /// <summary>
        /// Decides whether the local peer may remove the group. Unregistered case: allowed when not
        /// a member or when registration was refused, so a pending member cannot delete. Registered
        /// and granted case: allowed for a non-member, or when the group has exactly one peer.
        /// Registered but locked case: never allowed.
        /// </summary>
        public override bool CanDelete
        {
            get
            {
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                bool deleteGroup = false;
                bool isMember = PMZalreTix.Root.GroupService.IsMember(localPeerId, Id);
                bool isModerator = HasModerator && PMZalreTix.Root.GroupService.IsModerator(localPeerId, Id);
                IList<XPeer> peers;

                if (group.AmRegistered != true)
                    deleteGroup = !isMember || group.AmRegistered == false;
                else
                {
                    if (group.AccessGranted)
                    {
                        peers = PMZalreTix.Root.GroupService.GetPeers(Id);
                        // Worked example: a registered moderator of a moderated group in a group
                        // with 3 peers skips this block, leaving false. With only 1 peer, the line
                        // after it turns the result true.
                        if (group.AmRevoked || !isMember || !(!HasModerator || isModerator))
                        {
                            deleteGroup = !isMember;
                        }
                        deleteGroup = deleteGroup || peers.Count == 1;
                    }
                }
                return deleteGroup;
            }
        }

        /// <summary>
        /// Builds one line per applicable state and joins them with newlines. Example: a refused
        /// registration plus the banned flag gives the Refused message, a newline, then the
        /// AskJoinRefused message. The final TrimEnd removes the trailing newline, so a group with
        /// no applicable state yields an empty string.
        /// </summary>
        public override string InfoTip
        {
            get
            {
                StringBuilder infoTip = new StringBuilder();
                bool? amRegistered = group.AmRegistered;
                bool isMember = PMZalreTix.Root.GroupService.IsMember(PMZalreTix.Root.PeerService.GetLocalPeer().Id, Id);
                if (amRegistered == null)
                {
                    if (isMember)
                    {
                        XPeer author = PMZalreTix.Root.PeerService.LoadPeerById(AuthorId);
                        // If the author peer cannot be loaded, "???" is put in the message instead
                        // of the author's name.
                        infoTip.Append(LocalizedString.Get("Message.Group.Register", author == null ? "???" : author.Name)).Append("\n");
                    }
                    else
                        if (group.AmRevoked)
                        {
                            infoTip.Append(LocalizedString.Get("Message.Group.Revoked")).Append("\n");
                        }
                        else if (group.AmLeft)
                        {
                            infoTip.Append(LocalizedString.Get("Message.Group.PeerLeft")).Append("\n");
                        }

                }
                else if (amRegistered == false)
                {
                    infoTip.Append(LocalizedString.Get("Message.Group.Refused")).Append("\n");
                }
                else if (group.AccessGranted == false)
                {
                    infoTip.Append(LocalizedString.Get("Message.Group.Lock")).Append("\n");
                }
                if ((group.Characteristics & XGroupCharacteristics.IAmBanned) == XGroupCharacteristics.IAmBanned)
                    infoTip.Append(LocalizedString.Get("Message.AskJoinRefused")).Append("\n");
                return infoTip.ToString().TrimEnd('\n');
            }
        }

        /// <summary>
        /// A group is its own group, so GroupId equals Id.
        /// </summary>
        public override Guid GroupId
        {
            get { return Id; }
        }

        public override bool IsFolder
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Groups cannot be renamed through this wrapper; callers get NotSupportedException.
        /// </summary>
        public override bool Rename(string newName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fixed set of five grouping keys used when this group's contents are listed.
        /// </summary>
        public override IEnumerable<string> GetListGroupingTypes()
        {
            return new string[]{"files_node", "file", "moderator", "delegate", "Title.Users"};
        }

        /// <summary>
        /// Answers item capability queries for the views. Attributes not listed return false.
        /// </summary>
        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            switch (attribute)
            {
                case SEItemAttribute.ExpandChildren:
                    return true;

                case SEItemAttribute.Browsable:
                    return Browsable;

                // Dropping onto the group needs Browsable (accepted plus read) and also write
                // permission on the same folder id.
                case SEItemAttribute.DropTarget:
                    if (Browsable)
                    {
                        Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                        XPermission perm = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);
                        return perm.CanWrite;
                    }
                    return false;

                case SEItemAttribute.SyncTreeViewOnDoubleClick:
                    return true;

                case SEItemAttribute.CanDelete:
                    return CanDelete;

                case SEItemAttribute.ItemLocked:
                    return IsLocked;

                case SEItemAttribute.IsGroupItem:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends menu verbs to the handlers below, passing this group and the caller's state, which
        /// the handlers hand on to their dialogs. NewFolder, AddFiles and any verb not listed throw
        /// NotSupportedException.
        /// </summary>
        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            switch (verb)
            {
                case PMMenuVerb.Refresh:
                    Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
                    break;

                case PMMenuVerb.Conference:
                    OnLoadView(ViewType.Chat);
                    break;

                case PMMenuVerb.ShowCheckOutFiles:
                    OnLoadView(ViewType.FileCheckOut);
                    break;

                case PMMenuVerb.Paste:
                    // Pastes into the root folder of the group content, which creates GroupContent
                    // lazily if needed.
                    PMFolder.Paste(GroupContent.RootFolder);
                    break;

                case PMMenuVerb.GroupProperties:
                    OnLoadView(ViewType.GroupPanel);
                    break;

                case PMMenuVerb.DelegateModeration:
                    OnLoadView(ViewType.Delegation);
                    break;

                case PMMenuVerb.Archive:
                    Archive(this);
                    break;

                case PMMenuVerb.JoinGroup:
                    AskForJoin(this, state);
                    break;

                case PMMenuVerb.SendMsgToGroup:
                    SendMessageToGroup(this, state);
                    break;

                case PMMenuVerb.LeaveGroup:
                    Leave(this, state);
                    break;

                case PMMenuVerb.Delete:
                    Delete(this, state);
                    break;
                #region GroupPanel
                case PMMenuVerb.ConfirmJoinGroup:
                    CommitJoin(this, state);
                    break;
                case PMMenuVerb.RollbackJoinGroup:
                    RollbackJoin(this, state);
                    break;
                #endregion

                case PMMenuVerb.NewFolder:
                case PMMenuVerb.AddFiles:
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A context menu is built only when exactly one object is selected. Otherwise an empty
        /// collection is returned.
        /// </summary>
        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            if (objects == null || objects.Count != 1)
                return new PMMenusCollection();

            return GetMenus(this, false, true);
        }

        /// <summary>
        /// Builds the dynamic variant, which has no archive or conference entries, and then drops
        /// entries with an empty ImageKey. The i-- after RemoveAt keeps the loop from skipping the
        /// element that moves into the freed slot.
        /// </summary>
        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            PMMenusCollection menus = GetMenus(this, true, true);
            for (int i = 0; i < menus.Count; i++)
            {
                if (string.IsNullOrEmpty(menus[i].ImageKey))
                {
                    menus.RemoveAt(i);
                    i--;
                }
            }
            return menus;
        }
        /// <summary>
        /// Any change to the underlying group triggers a refresh with no extra update style.
        /// </summary>
        private void group_Changed(object sender, DtoChangedArgs e)
        {
            Update(PMObjectUpdateStyle.None);
        }

        /// <summary>
        /// Confirms the local peer's pending registration. When a password is required, the dialog
        /// is pre-filled with the stored group password, and confirmation happens only if the user
        /// presses OK. Cancelling does nothing. Groups without a password are confirmed with an
        /// empty password.
        /// </summary>
        private static void CommitJoin(PMGroup group, object state)
        {

            bool ok = false;
            string pass = string.Empty;
            if (group.Group.PasswordRequired)
            {
                PasswordBox result = PMZalreTix.Root.PromptFactory.CreatePasswordBox(LocalizedString.Get("Message.GrpPassword", group.Name));
                result.Password = group.Group.Password;
                if (result.ShowDialog(state) == UIResult.OK)
                {
                    ok = true;
                    pass = result.Password;
                }
            }
            if (ok || !group.Group.PasswordRequired)
            {
                PMZalreTix.Root.GroupService.ConfirmRegistration(group.Id, pass);
            }
        }

        /// <summary>
        /// Sends a join request with a message typed by the user. Each check returns as soon as it
        /// fires, so returnvalue at each test reflects only that check. An existing member whose
        /// registration was not refused gets the "invalid_group" alert, and a revoked peer gets
        /// "cannot_join_revoked". Cancelling the prompt sends nothing.
        /// </summary>
        private static void AskForJoin(IPMObject obj, object state)
        {
            PMGroup pmGroup = obj as PMGroup;
            Guid localPeerId;
            PromptMessage result;
            bool returnvalue = false;
            if (pmGroup != null)
            {
                localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                returnvalue |= PMZalreTix.Root.GroupService.IsMember(localPeerId, pmGroup.Id) && pmGroup.Group.AmRegistered != false;
                if (returnvalue)
                {
                    PMZalreTix.Root.PromptFactory.ShowAlert("invalid_group", state);
                    return;
                }
                returnvalue |= PMZalreTix.Root.GroupService.IsRevoked(localPeerId, pmGroup.Id);
                if (returnvalue)
                {
                    PMZalreTix.Root.PromptFactory.ShowAlert("cannot_join_revoked", state);
                    return;
                }
                result = PMZalreTix.Root.PromptFactory.CreatePromptMessage("MessageBox_title", string.Empty, UIButton.ButtonOK, UIButton.ButtonCancel);

                returnvalue |= result.ShowDialog(state) != UIResult.OK;
                if (returnvalue)
                    return;

                // An empty message is replaced by the localized "empty_msg" text before the
                // request goes to GroupService.
                PMZalreTix.Root.GroupService.AskForJoin(pmGroup.Id, !string.IsNullOrEmpty(result.InputText) ? result.InputText : LocalizedString.Get("empty_msg"));

                PMZalreTix.Root.PromptFactory.ShouldAsk("Menu.JoinGrp", "Menu.JoinGrp", "Message.JoinGrp", true);
            }
        }

        /// <summary>
        /// Prompts for a message and sends it to the group on OK. Text that fails
        /// StringUtilities.IsValid throws instead of being sent. Cancel or a null object does
        /// nothing.
        /// </summary>
        private static void SendMessageToGroup(IPMObject grp, object state)
        {
            if (grp != null)
            {
                List<UIButton> buttons = new List<UIButton> { UIButton.ButtonOK, UIButton.ButtonCancel };
                PromptMessage result = PMZalreTix.Root.PromptFactory.CreatePromptMessage("MessageBox_title", string.Empty, buttons);
                if (result.ShowDialog(state) == UIResult.OK)
                {
                    if (!StringUtilities.IsValid(result.InputText))
                        throw new Exception("invalid_message");
                    PMZalreTix.Root.GroupService.SendMessage(grp.Id, result.InputText);
                }
            }
        }

        /// <summary>
        /// Registers a background archiving task for the whole group with TaskPlayer. Objects that
        /// are not PMGroup are ignored.
        /// </summary>
        private static void Archive(IPMObject obj)
        {
            PMGroup pmGroup = obj as PMGroup;
            if (pmGroup != null)
            {
                Task.TaskPlayer.Register(Task.Common.FileFolderArchivingTask.CreateTaskForGroup(pmGroup, false));
            }
        }

        /// <summary>
        /// Only a member may leave, and the moderator of a non-standard group may not. Both cases
        /// throw before any dialog is shown. Because &amp;&amp; binds tighter than ||, the
        /// moderator test applies only to non-standard groups.
        /// </summary>
        private static void Leave(PMGroup group, object state)
        {
            if (group != null)
            {
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                if (!PMZalreTix.Root.GroupService.IsMember(localPeerId, group.Id) || group.GroupType != XGroupType.Standard && PMZalreTix.Root.GroupService.IsModerator(localPeerId, group.Id))
                {
                    throw new Exception("Invalid operation in this state");
                }

                // Two dialogs in sequence: a confirmation, then a prompt for a leaving message. An
                // empty message is replaced by "empty_msg".
                if (PMZalreTix.Root.PromptFactory.AskConfirm("se_confirm_msg", state) == UIResult.OK)
                {
                    PromptMessage result = PMZalreTix.Root.PromptFactory.CreatePromptMessage("MessageBox_title", string.Empty, UIButton.ButtonOK, UIButton.ButtonCancel);
                    if (result.ShowDialog(state) == UIResult.OK)
                        PMZalreTix.Root.GroupService.Leave(localPeerId, group.Id, string.IsNullOrEmpty(result.InputText) ? LocalizedString.Get("empty_msg") : result.InputText);
                }
            }
        }
        /// <summary>
        /// Deletion is gated by CanDelete and a confirmation naming the group. Password-protected
        /// groups first have access turned off through SetAccessGranted. A registered member then
        /// gets a destroy task registered. A non-member, or a peer whose registration was refused,
        /// only removes the group locally.
        /// </summary>
        private static void Delete(PMGroup pmGroup, object state)
        {
            if (pmGroup != null)
            {
                if (pmGroup.CanDelete)
                {
                    if (PMZalreTix.Root.PromptFactory.AskConfirm("Message.Confirm.Destroy", state, pmGroup.Name) == UIResult.OK)
                    {
                        if (pmGroup.group.PasswordRequired)
                        {
                            PMZalreTix.Root.GroupService.SetAccessGranted(pmGroup.Id, false);
                        }
                        Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                        bool isMember = PMZalreTix.Root.GroupService.IsMember(localPeerId, pmGroup.Id);
                        if (isMember && pmGroup.group.AmRegistered == true)
                        {
                            Task.TaskPlayer.Register(Task.Common.FileFolderDestroyingTask.CreateDeleteGroupTask(pmGroup));
                        }
                        else if (!isMember || pmGroup.group.AmRegistered == false)
                        {
                            PMZalreTix.Root.GroupService.DeleteLocally(pmGroup.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the group menu set. Each entry is first created and then given its final Enabled
        /// value in the block that follows, so the later assignments win. Archive and conference
        /// are added only for non-dynamic group-node menus, and check-out only for group nodes. The
        /// peer, permission and moderator lookups are taken once at the start and used for all
        /// entries.
        /// </summary>
        public static PMMenusCollection GetMenus(PMGroup pmGroup, bool dynamic, bool groupNode)
        {
            PMMenusCollection menus = new PMMenusCollection();
            XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(pmGroup.RootFolderId, PMZalreTix.Root.PeerService.GetLocalPeer().Id);
            bool isMember = PMZalreTix.Root.GroupService.IsMember(PMZalreTix.Root.PeerService.GetLocalPeer().Id, pmGroup.Id);
            bool isRevoked = pmGroup.group.AmRevoked;
            bool isModerator = pmGroup.group.HasModerator && PMZalreTix.Root.GroupService.IsModerator(PMZalreTix.Root.PeerService.GetLocalPeer().Id, pmGroup.Id);
            bool isSanctionned = (pmGroup.group.Characteristics & XGroupCharacteristics.IAmBanned) == XGroupCharacteristics.IAmBanned;

            PMMenu groupProp = new PMMenu("grp_prop", "Menu.Modif.Group", "Menu.Modif.Group", PMMenuVerb.GroupProperties)
            {
                Enabled = isMember && pmGroup.group.AccessGranted && pmGroup.group.AmRegistered == true,
            };
            menus.Add(groupProp);

            PMMenu joinGroup = new PMMenu("grp_join", "Menu.JoinGrp", "Menu.JoinGrp", PMMenuVerb.JoinGroup)
            {
                Enabled = !isSanctionned && !isMember && !isRevoked
            };
            menus.Add(joinGroup);

            PMMenu leave = new PMMenu("grp_leave", "Menu.LeaveGrp", "Menu.LeaveGrp", PMMenuVerb.LeaveGroup)
            {
                Enabled = false
            };
            menus.Add(leave);

            PMMenu delDelegation = new PMMenu("grp_del_delegation", "Menu.DelegateMod", "Menu.DelegateMod", PMMenuVerb.DelegateModeration);
            menus.Add(delDelegation);

            PMMenu archive = null;
            if (!dynamic && groupNode)
            {
                archive = new PMMenu("grp_archive", "Menu.Archive", string.Empty, PMMenuVerb.Archive);
                menus.Add(archive);
            }

            if (!dynamic && groupNode)
            {
                PMMenu conference = new PMMenu("grp_conference", "Menu.Conference", "Menu.Conference", PMMenuVerb.Conference);
                menus.Add(conference);
                conference.Enabled = pmGroup.group.AmRegistered == true;
            }

            PMMenu delGroup = new PMMenu("grp_delete", "Menu.Del.Group", "Menu.Del.Group", PMMenuVerb.Delete);
            menus.Add(delGroup);

            PMMenu chkOut = new PMMenu("grp_chk_out_file;folder_chk_out_file", "Menu.ChkOutFiles", "Menu.ChkOutFiles", PMMenuVerb.ShowCheckOutFiles);
            if (groupNode)
                menus.Add(chkOut);

            PMMenu paste = new PMMenu("Menu.Paste", "Menu.Paste", string.Empty, PMMenuVerb.Paste);
            menus.Add(paste);
            // Paste is enabled only when the clipboard holds a file drop. If the clipboard has no
            // data object, paste stays disabled.
            IDataObject cpObject = Clipboard.GetDataObject();
            if (cpObject != null)
                paste.Enabled = cpObject.GetDataPresent(DataFormats.FileDrop);

            PMMenu sendMsgToGroup = new PMMenu("grp_send_message", "Menu.SendMsg.Group", "Menu.SendMsg.Group", PMMenuVerb.SendMsgToGroup);
            menus.Add(sendMsgToGroup);

            // Resets every entry to its default state before the rules below enable entries by
            // registration and access state.
            groupProp.Enabled = isMember && pmGroup.group.AccessGranted && pmGroup.group.AmRegistered == true;
            delGroup.Enabled = false;
            paste.Enabled = cpObject != null && cpObject.GetDataPresent(DataFormats.FileDrop);
            if (archive != null)
                archive.Enabled = false;
            sendMsgToGroup.Enabled = false;
            delDelegation.Enabled = false;
            leave.Enabled = false;
            chkOut.Enabled = isMember && pmGroup.group.AmRegistered == true;

            joinGroup.Enabled = !isSanctionned && !isMember && !isRevoked;
            // Delete rules mirror CanDelete. Unregistered groups can be deleted by non-members or
            // after a refusal. Registered granted groups can be deleted by non-members or when
            // only one peer remains. Registered locked groups can be deleted only by non-members.
            if (pmGroup.group.AmRegistered != true)
            {
                delGroup.Enabled = !isMember || pmGroup.group.AmRegistered == false;
            }
            else if (pmGroup.group.AccessGranted)
            {
                IList<XPeer> peers = PMZalreTix.Root.GroupService.GetPeers(pmGroup.Id);
                delGroup.Enabled = !isMember || pmGroup.group.AmRegistered == false;
                if (archive != null)
                    archive.Enabled = permission.CanRead;
                if (isRevoked || !isMember || !(!pmGroup.HasModerator || isModerator))
                {
                    delGroup.Enabled = !isMember;
                }
                delGroup.Enabled = delGroup.Enabled || peers.Count == 1;
                // Messaging and leaving need at least one other peer. Example: a member of a
                // standard group with 2 peers gets both enabled; with 1 peer both stay disabled,
                // while delete becomes enabled.
                sendMsgToGroup.Enabled = isMember && peers.Count > 1;
                // Parsed as (isMember && HasModerator) ? isModerator : false, so delegation is
                // offered only to the moderator of a moderated group who is also a member.
                delDelegation.Enabled = isMember && pmGroup.HasModerator ? isModerator : false;
                leave.Enabled = isMember && (pmGroup.GroupType == XGroupType.Standard || !isModerator) && peers.Count > 1;
            }
            else
            {
                delGroup.Enabled = !isMember;
            }

            return menus;
        }

        /// <summary>
        /// Refuses the local peer's pending registration and throws if AmRegistered already has a
        /// value. If the local peer is the group's moderator, an extra confirmation is asked first,
        /// and declining it keeps the registration pending.
        /// </summary>
        private static void RollbackJoin(PMGroup group, object state)
        {
            if (group != null)
            {
                if (group.Group.AmRegistered.HasValue)
                    throw new InvalidOperationException("RollbackJoin invalidate state");
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                bool returnValue = true;
                int result;
                XPeer moderator;

                if (group.Group.HasModerator)
                {
                    moderator = PMZalreTix.Root.GroupService.GetModerator(group.Id);
                    if (moderator != null && moderator.Id == localPeerId)
                    {
                        result = PMZalreTix.Root.PromptFactory.AskConfirm("Error.Moderator.RefuseGroup", state);
                        returnValue = result == UIResult.OK;
                    }
                }
                if (returnValue)
                {
                    PMZalreTix.Root.GroupService.RefuseRegistration(group.Id);
                }
            }
        }
        #endregion

        /// <summary>
        /// Detaches the Changed handler that both constructors attached, so the group no longer
        /// calls back into this wrapper.
        /// </summary>
        public override void Dispose()
        {
            group.Changed -= group_Changed;
        }
    }
}
