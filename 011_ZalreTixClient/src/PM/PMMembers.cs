/*
 * Presents one peer as a member of one particular group in the client's object tree. Name, icon,
 * tooltip, menus and verbs are answered by asking PMZalreTix.Root's GroupService and PeerService
 * about that peer in that group. The constructor reloads the peer by id and subscribes to its
 * Changed event, so each change refreshes the node until Dispose removes the handler. Context
 * menus decide which actions are enabled. ExecuteVerb runs them only for accepted groups, and
 * revocation goes through a filtering pass and then a confirmation prompt. PMIconInfo carries the
 * main icon and overlay that IconInfo picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalreTix.Client.Commands;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Immutable pair of a main icon and an overlay icon. Both fields are set once in the
    /// constructor.
    /// </summary>
    [Serializable]
    public class PMIconInfo
    {
        private readonly IconName iconName, overlayName;

        public PMIconInfo(IconName iconName, IconName overlayName)
        {
            this.iconName = iconName;
            this.overlayName = overlayName;
        }

        /// <summary>
        /// A member with no overlay gets IconName.None as its overlay.
        /// </summary>
        public PMIconInfo(IconName iconName)
            : this(iconName, IconName.None)
        {}

        public IconName IconName
        {
            get { return iconName; }
        }

        public IconName OverlayName
        {
            get { return this.overlayName; }
        }

        /// <summary>
        /// The icon and the overlay are joined with a hyphen, so two infos built from the same pair
        /// give equal strings.
        /// </summary>
        public override string ToString()
        {
            return IconName + "-" + this.OverlayName;
        }
    }

    public class PMMember : PMObject, IPMPeer
    {
        /// <summary>
        /// The group this member is listed under. Key, ParentId, GroupId and every membership query
        /// use its Id.
        /// </summary>
        private readonly PMGroup pmGroup;
        private readonly XPeer peer;

        public XPeerCharacteristics Characteristics
        {
            get { return this.peer.Characteristics; }
        }

        internal PMMember(XPeer peer, PMGroup group)
        {
            // Only the argument's Id is used. The peer kept and subscribed to is whatever
            // PeerService returns for that Id.
            this.peer = PMZalreTix.Root.PeerService.LoadPeerById(peer.Id);
            this.pmGroup = group;

            // Dispose must remove this handler.
            this.peer.Changed += Peer_Changed;
        }

        public override string Key
        {
            get
            {
                // The group id is appended so that the same peer listed in two groups gets two
                // distinct keys, e.g. base key "K" in group G gives "K_G".
                return string.Format("{0}_{1}", base.Key, this.GroupId);
            }
        }

        /// <summary>
        /// This is empty unless the peer is a member of the group. If registration is false it
        /// gives the refused message, if it is null it gives the waiting-for-acceptance message,
        /// and if it is true it stays empty.
        /// </summary>
        private string ContextualTip
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                if (this.peer != null && PMZalreTix.Root.GroupService.IsMember(this.peer.Id, this.pmGroup.Id))
                {
                    bool? isRegistered = PMZalreTix.Root.GroupService.IsRegistered(this.peer.Id, this.pmGroup.Id);

                    if (isRegistered.HasValue && !isRegistered.Value)
                    {
                        sb.Append(LocalizedString.Get("Message.UserGroupRefuse.Remote", this.pmGroup.Name, this.peer.Name));
                    }
                    else if (!isRegistered.HasValue)
                    {
                        sb.Append(LocalizedString.Get("Message.Group.UserWaitAccept", this.Name, this.pmGroup.Name));
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Looks the contact up by this member's Id and creates one from the peer if none exists.
        /// It is null only when Root itself is null.
        /// </summary>
        private PMContact Contact
        {
            get
            {
                PMContact contact = null;

                if (PMZalreTix.Root != null)
                {
                    contact = PMZalreTix.Root.PMContacts[this.Id];

                    if (contact == null)
                        return PMZalreTix.Root.CreatePMContact(this.peer, null);
                }

                return contact;
            }
        }

        public override Guid ParentId
        {
            get { return this.pmGroup.Id; }
        }

        public override bool Rename(string newName)
        {
            throw new NotImplementedException();
        }

        public override bool IsDeleted
        {
            get { return this.peer.IsDeleted; }
        }

        public override IEnumerable<string> GetListGroupingTypes()
        {
            return null;
        }

        public override bool UseListGrouping
        {
            get { return false; }
        }

        public override string Description
        {
            get { return this.peer.Description; }
        }

        public override IXObject Object
        {
            get { return this.peer; }
        }

        /// <summary>
        /// The locked state follows the group's lock. Group-item and open-on-double-click are
        /// always supported, and every other attribute is not.
        /// </summary>
        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            switch (attribute)
            {
                case SEItemAttribute.ItemLocked: return PMZalreTix.Root.GroupService.IsLocked(GroupId);
                case SEItemAttribute.IsGroupItem: return true;
                case SEItemAttribute.OpenViewOnDoubleClick: return true;
            }
            return false;
        }

        public override string Name
        {
            get { return this.peer.Name; }
        }

        public override string RealName
        {
            get { return this.Name; }
        }

        public string PublicKey
        {
            get { return this.peer.PublicKey; }
        }

        public string Email
        {
            get { return this.peer.Email; }
        }

        public bool IsCertified
        {
            get { return this.peer.IsCertified; }
        }

        public IProfileInfoPanel InfoPanel
        {
            get { return PMContact.GetInfoPanel(this.peer); }
        }

        /// <summary>
        /// Nothing happens unless the group is accepted. Verbs not listed below throw
        /// NotImplementedException.
        /// </summary>
        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            if (!PMGroup.IsAccepted(GroupId))
                return;

            Guid me = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            switch (verb)
            {
                case PMMenuVerb.RevokeUser:

                    // Revocation covers every selected PMMember, not only this one. Selected nodes
                    // of other types are dropped.
                    List<PMMember> members = nodes.OfType<PMMember>().ToList();
                    Revoke(me, members, state);
                    break;

                case PMMenuVerb.SendMsgToContact:
                    // Only this member receives the message, even when several nodes are selected.
                    PMContact.SendMessageToContacts(new IPMObject[] { this }, state);
                    break;

                case PMMenuVerb.SaveProfile:
                    PMContact.SaveProfile(state);
                    break;

                case PMMenuVerb.AddToMyContacts:
                    PMContactFinder.AddSearchedItems(new PMMember[] { this });
                    break;

                case PMMenuVerb.RenewAcceptanceRequest:
                    PMContact.RenewAcceptanceMessage(this, null);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            PMMenusCollection menus = new PMMenusCollection();

            // Id is the peer's Id, so this is the same registration query that IconInfo uses.
            bool? isRegistered = PMZalreTix.Root.GroupService.IsRegistered(this.Id, this.pmGroup.Id);
            bool sameType = AllSame(objects);

            Guid me = PMZalreTix.Root.PeerService.GetLocalPeer().Id;

            // Revoke is enabled only when the whole selection is members and this member is not
            // the local user. In addition, one of these must hold: the group is private, or the
            // local user moderates and this member does not, or the member's registration is
            // false.
            PMMenu PMMenu = new PMMenu(
                "grp_revoke",
                "Menu.Revoke",
                "Menu.Revoke",
                PMMenuVerb.RevokeUser)
                                {
                                    Enabled = (sameType && this.Id != me &&
                                               ((this.pmGroup.GroupType == XGroupType.Private) || (PMZalreTix.Root.GroupService.IsModerator(me, this.pmGroup.Id) && !PMZalreTix.Root.GroupService.IsModerator(this.Id, this.pmGroup.Id)) || (isRegistered.HasValue && !isRegistered.Value)))
                                };
            menus.Add(PMMenu);

            PMMenu miSendMessage = new PMMenu(
                "grp_send_message",
                "Menu.SendMsg.User",
                "Menu.SendMsg.User",
                PMMenuVerb.SendMsgToContact) { Enabled = (sameType && (this.peer.Characteristics & XPeerCharacteristics.CanReceiveMessage) == XPeerCharacteristics.CanReceiveMessage) };
            menus.Add(miSendMessage);

            PMMenu PMMenuAdd = new PMMenu(
                "Button.FindUserAdd",
                "Button.FindUserAdd",
                string.Empty,
                PMMenuVerb.AddToMyContacts) { Enabled = (this.peer.Characteristics & XPeerCharacteristics.CanBeContact) == XPeerCharacteristics.CanBeContact };
            menus.Add(PMMenuAdd);

            return menus;
        }

        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            return GetContextMenus(objects);
        }

        public override PMIconInfo IconInfo
        {
            get
            {
                IconName iconName;
                IconName overlayIconName = IconName.None;

                // IsMe is cleared first. As a result the IsMe test in isContact below never
                // matches, and a peer whose only flag was IsMe compares equal to None.
                XPeerCharacteristics characteristics = peer.Characteristics & ~XPeerCharacteristics.IsMe;
                bool? isRegistered = PMZalreTix.Root.GroupService.IsRegistered(peer.Id, this.pmGroup.Id);

                bool isCertified = ((characteristics & XPeerCharacteristics.IsCertified) == XPeerCharacteristics.IsCertified);
                // A peer counts as distant when it is not the local peer and it either has
                // IsDistant or has no flags left at all.
                bool isDistant = (peer.Id != PMZalreTix.Root.PeerService.GetLocalPeer().Id) && (((characteristics & XPeerCharacteristics.IsDistant) == XPeerCharacteristics.IsDistant) || (characteristics == XPeerCharacteristics.None));

                // There are three registration states. Null gives the Question icon with no
                // overlay. True gives a role icon with online and offline variants plus an
                // overlay. False gives a refused role icon with no overlay.
                if (!isRegistered.HasValue)
                {
                    iconName = IconName.Question;
                }
                else if (isRegistered.Value)
                {
                    bool isContact = ((characteristics & XPeerCharacteristics.IsContact) == XPeerCharacteristics.IsContact ||
                                      (characteristics & XPeerCharacteristics.IsMe) == XPeerCharacteristics.IsMe);

                    // The contact overlay wins over the certified-or-distant overlay.
                    if (isContact)
                        overlayIconName = IconName.BulletDelete;
                    else if (isCertified || isDistant)
                        overlayIconName = IconName.InfoUser;

                    // Delegate is checked before moderator, so a peer with both roles shows the
                    // delegate icon.
                    if (PMZalreTix.Root.GroupService.IsDelegate(peer.Id, pmGroup.Id))
                        iconName = IsOnline ? IconName.UserDelegate : IconName.UserDelegateDisconnected;
                    else if (PMZalreTix.Root.GroupService.IsModerator(peer.Id, this.pmGroup.Id))
                        iconName = IsOnline ? IconName.Moderator : IconName.ModeratorDisconnected;
                    else
                        iconName = IsOnline ? IconName.User : IconName.UserOffline;
                }
                else
                {
                    // Refused icons have no online variant.
                    if (PMZalreTix.Root.GroupService.IsDelegate(peer.Id, pmGroup.Id))
                        iconName = IconName.UserDelegateRefused;
                    else if (PMZalreTix.Root.GroupService.IsModerator(peer.Id, this.pmGroup.Id))
                        iconName = IconName.ModeratorRefused;
                    else
                        iconName = IconName.UserRefused;
                }

                return new PMIconInfo(iconName, overlayIconName);
            }
        }

        /// <summary>
        /// The local peer always reports online, whatever the peer object says.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                Guid me = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                if (me == peer.Id) return true;
                else return this.peer.IsOnline;
            }
        }

        public override bool CanDelete
        {
            get { throw new NotImplementedException(); }
        }

        public override string InfoTip
        {
            get
            {
                // The contact tip always appears. A non-empty contextual tip goes before it with a
                // blank line between, e.g. "waiting" and "info" give "waiting\n\ninfo".
                string plus = this.Contact.InfoTip;

                string tip = ContextualTip;
                tip = !string.IsNullOrEmpty(tip) ? tip + "\n\n" + plus : plus;

                return tip;
            }
        }

        public override Guid Id
        {
            get { return this.peer.Id; }
        }

        public override bool Browsable
        {
            get { return false; }
        }

        /// <summary>
        /// Uses the same delegate-before-moderator order as IconInfo. Anyone else falls under
        /// "Title.Users".
        /// </summary>
        public override string ListGroupName
        {
            get
            {
                if (PMZalreTix.Root.GroupService.IsDelegate(Id, this.pmGroup.Id))
                    return "delegate";
                else if (PMZalreTix.Root.GroupService.IsModerator(Id, this.pmGroup.Id))
                    return "moderator";
                else
                    return "Title.Users";
            }
        }

        public override string FullPath
        {
            get { return string.Empty; }
        }

        public override Guid GroupId
        {
            get
            {
                return this.pmGroup.Id;
            }
        }

        public override bool IsFolder
        {
            get { return false; }
        }

        #region IDisposable Members

        public override void Dispose()
        {
            this.peer.Changed -= Peer_Changed;
        }

        #endregion

        /// <summary>
        /// Any change to the peer refreshes this node with PMObjectUpdateStyle.None.
        /// </summary>
        private void Peer_Changed(object sender, DtoChangedArgs e)
        {
            Update(PMObjectUpdateStyle.None);
        }

        /// <summary>
        /// The first pass collects the ids that may be revoked. The second pass confirms each one
        /// and then revokes it or removes it locally.
        /// </summary>
        private static void Revoke(Guid me, IList<PMMember> nodes, object state)
        {
            if (nodes != null && nodes.Count > 0)
            {
                List<Guid> ids = new List<Guid>();
                foreach (PMMember m in nodes)
                {
                    // Null entries and the local user are never collected.
                    if (m != null && m.Id != me)
                    {
                        bool? isRegistered = PMZalreTix.Root.GroupService.IsRegistered(m.Id, m.pmGroup.Id);
                        bool isModerator = PMZalreTix.Root.GroupService.IsModerator(me, m.pmGroup.Id);

                        // Same test as the menu's enable rule, except that here a moderating local
                        // user may revoke whether or not the target is also a moderator.
                        if (m.pmGroup.GroupType == XGroupType.Private || isModerator || (isRegistered.HasValue && !isRegistered.Value))
                            ids.Add(m.Id);
                    }
                }

                if (ids.Count > 0)
                {
                    // One prompt is shared by all ids, and its InputText is passed as the text of
                    // every revocation.
                    PromptMessage PromptMessage = PMZalreTix.Root.PromptFactory.CreatePromptMessage("MessageBox_title", string.Empty, UIButton.ButtonOK, UIButton.ButtonCancel);
                    
                    foreach (Guid id in ids)
                    {
                        // Registration is read again here, and the first node's group is used for
                        // every id.
                        bool? isRegistered = PMZalreTix.Root.GroupService.IsRegistered(id, nodes[0].pmGroup.Id);
                        // True asks for confirmation and then revokes. Null revokes without
                        // asking. False deletes the peer locally. Cancelling returns at once, so
                        // ids already handled stay revoked and the remaining ones are skipped.
                        if (isRegistered ?? true)
                        {
                            if (isRegistered.HasValue)
                            {
                                if (PromptMessage.ShowDialog(state) != UIResult.OK)
                                    return;
                            }

                            PMZalreTix.Root.GroupService.Revoke(id, nodes[0].pmGroup.Id, PromptMessage.InputText);
                        }
                        else
                        {
                            PMZalreTix.Root.GroupService.DeletePeerLocally(id, nodes[0].pmGroup.Id, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null selection counts as all members, and so does an empty one, because All is true on
        /// an empty sequence.
        /// </summary>
        private static bool AllSame(IEnumerable<IPMObject> objects)
        {
            return (objects == null) ? true : objects.All(o => o is PMMember);
        }
    }
}
