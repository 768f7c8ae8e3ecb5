/*
 * Wraps one peer record as a node the UI layer can show and act on, and derives its icon, info
 * tip, profile panel and menus from the peer's characteristic flags with Favorite masked out.
 * Reads pass straight through to the wrapped XPeer, while group counts, group names and the local
 * peer come from services reached through PMZalreTix.Root, so that root must be ready before any
 * contact is built or read. Menu actions enter through ExecuteVerb, which hands off to static
 * helpers that open prompts and then call the peer service. PMContactsCollection fills itself with
 * one contact for each known peer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Common;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Client.PM
{
    public class PMContact : PMObject, IPMPeer
    {
        /// <summary>
        /// Always returns false, so a contact can never be renamed through this node.
        /// </summary>
        public override bool Rename(string newName)
        {
            return false;
        }

        #region Private fields
        private readonly object parent;
        private readonly XPeer peer;
        #endregion

        #region constructors
        /// <summary>
        /// Loads the peer by id and subscribes to its Changed event, so that any change to the peer
        /// refreshes this node. Dispose removes the handler again, so a node built this way should
        /// be disposed when it is dropped.
        /// </summary>
        public PMContact(Guid peerId, object parent)
        {            
            peer = PMZalreTix.Root.PeerService.LoadPeerById(peerId);
            this.parent = parent;

            peer.Changed += new EventHandler<DtoChangedArgs>(peer_Changed);
            
        }

        

        /// <summary>
        /// Unlike the id constructor, this one never subscribes to Changed, so a node built here is
        /// not refreshed when the peer changes. A null peer throws ArgumentNullException.
        /// </summary>
        public PMContact(XPeer peer, object parent)
        {
            if (null == peer)
                throw new ArgumentNullException("peer");

            this.peer = peer;

            this.parent = parent;
        }
        #endregion
        #region Public properties

        public object Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// The local peer always counts as online, whatever its stored flag says. Any other peer
        /// reports its own IsOnline value. GetLocalPeer is called again on every read.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                Guid localId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;

                if (localId == peer.Id) return true;

                return peer.IsOnline;
            }
        }

        public XPeerCharacteristics Characteristics
        {
            get { return peer.Characteristics; }
        }

        /// <summary>
        /// Asked of the peer service on every read and never cached. CanDelete requires this count
        /// to be zero.
        /// </summary>
        public int BelongsToGroups
        {
            get { return PeerService.BelongsToGroups(Id); }
        }

        public DateTime DateCreate
        {
            get { return peer.DateCreate; }
        }

        public DateTime DateUpdate
        {
            get { return peer.DateUpdate; }
        }

        public string PublicKey
        {
            get { return peer.PublicKey; }
        }

        public string Email
        {
            get { return peer.Email; }
        }

        public bool IsCertified
        {
            get { return peer.IsCertified; }
        }
        #endregion
        #region Profile panel
    
        public IProfileInfoPanel InfoPanel
        {
            get { return GetInfoPanel(peer); }
        }
        #endregion
        #region context menu implementation
        /// <summary>
        /// Any exception is caught and shown through ShowError instead of being passed to the
        /// caller. This includes NotImplementedException for an unhandled verb and the
        /// "invalid_message" exception from SendMessageToContacts. RenewAcceptanceRequest acts only
        /// on this node and ignores the nodes list.
        /// </summary>
        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            try
            {
                switch (verb)
                {
                    case PMMenuVerb.SendMsgToContact:
                        SendMessageToContacts(nodes, state);                        
                        break;
                    case PMMenuVerb.Delete:
                        DeleteContacts(nodes);
                        break;                    
                    case PMMenuVerb.RenewAcceptanceRequest:
                        RenewAcceptanceMessage(this, state);
                        break;
                    case PMMenuVerb.SaveProfile:
                        SaveProfile(state);
                        break;

                    default:
                        throw new NotImplementedException("Verb " + verb + " is not implemented");
                }
            }
            catch (Exception ex)
            {                
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }            
        }

        /// <summary>
        /// Both menu getters ignore the objects passed in and build their menus from this contact's
        /// own state.
        /// </summary>
        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            return GetMenus();
        }

        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            return GetMenus();
        }
        #endregion

        #region PMObject Implementation
        public override Guid ParentId
        {
            get { return Guid.Empty; }
        }

        public override bool IsDeleted
        {
            get { return peer.IsDeleted; }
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
            get { return peer.Description; }
        }

        /// <summary>
        /// Favorite is cleared first, so a peer whose only flag is Favorite still counts as having
        /// no flags. For a stored peer, a friend or the local peer gets the online or offline icon,
        /// or None if deleted. Otherwise the first matching check wins, in this order: no flags,
        /// WaitRemoteAccept, Refused, Against. For example, WaitRemoteAccept|Refused gives
        /// UserAcceptionPending. A peer that is not stored gets an icon only when it has no flags;
        /// any other case stays None.
        /// </summary>
        public override PMIconInfo IconInfo
        {
            get
            {
                IconName ic = IconName.None;               
                XPeerCharacteristics characs = peer.Characteristics & ~XPeerCharacteristics.Favorite;

                if (peer.IsDbObject)
                {
                    if (((characs & XPeerCharacteristics.Friend)== XPeerCharacteristics.Friend) ||
                        peer.Id == PeerService.GetLocalPeer().Id)
                    {
                        if (!peer.IsDeleted)
                        {
                            ic = (IsOnline ? IconName.UserOnline : IconName.UserOffline);
                        }                        
                    }
                    else if (characs == 0)                    
                        ic = IconName.UserAcceptionRequest;

                    else if ((characs & XPeerCharacteristics.WaitRemoteAccept) == XPeerCharacteristics.WaitRemoteAccept)
                        ic = IconName.UserAcceptionPending;

                    else if ((characs & XPeerCharacteristics.Refused) == XPeerCharacteristics.Refused)
                        ic = IconName.UserRefuseRemote;

                    else if ((characs & XPeerCharacteristics.Against) == XPeerCharacteristics.Against)
                        ic = IconName.UserRefuse;    
                    
                }                
                else if (characs == 0)                 
                    ic = IconName.UserAcceptionRequest;

                return new PMIconInfo(ic);
            }
        }

        /// <summary>
        /// Deletable only when the peer belongs to no group, is not the local peer, and is not
        /// waiting for a remote accept. GetMenus uses this to enable the Delete menu, and
        /// DeleteContacts checks it again before deleting.
        /// </summary>
        public override bool CanDelete
        {
            get
            {
                return (BelongsToGroups == 0 &&                        
                    this.Id != PeerService.GetLocalPeer().Id &&
                        !((this.Characteristics & XPeerCharacteristics.WaitRemoteAccept) == XPeerCharacteristics.WaitRemoteAccept));                       
                        
            }
        }        

        /// <summary>
        /// Returns an empty string for a peer that is not stored. Otherwise the tip is the
        /// acceptance tip, then a blank line if that tip is non-empty, then the group list. If
        /// anything fails, the whole tip is replaced by the exception message.
        /// </summary>
        public override string InfoTip
        {
            get
            {
                if (!peer.IsDbObject) return string.Empty;

                StringBuilder sb = new StringBuilder();
                StringBuilder stringBuilder = new StringBuilder();

                try
                {
                    var groups = GroupService.GetGroupsOfPeer(Id, false);

                    if (groups != null)
                    {
                        // The count covers every group returned. A name is listed below only when
                        // IsMember confirms membership, so the count can be larger than the number
                        // of names listed.
                        sb.Append(LocalizedString.Get("Message.PeerListGroups", new object[] { groups.Count }));

                        if (groups.Count > 0)
                        {
                            sb.Append(":");

                            foreach (XGroup g in groups)
                            {
                                if (g == null) continue;

                                if (GroupService.IsMember(Id, g.Id))
                                {
                                    sb.AppendFormat("\n\t{0}", g.Name);
                                }
                            }
                        }
                    }

                    stringBuilder.Append(GetAcceptTips(peer));

                    if (stringBuilder.Length > 0)
                        stringBuilder.Append("\n\n");

                    stringBuilder.Append(sb.ToString());
                }
                catch (Exception e)
                {
                    stringBuilder.Remove(0, stringBuilder.Length);
                    stringBuilder.Append(e.Message);
                }

                return stringBuilder.ToString();
            }
        }

        public override IXObject Object
        {
            get { return peer; }
        }

        /// <summary>
        /// The CanDelete attribute follows the CanDelete property. Browsable and
        /// OpenViewOnDoubleClick are always reported true here, separately from the Browsable
        /// property, which returns false. Every other attribute is false.
        /// </summary>
        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            switch (attribute)
            {
                case SEItemAttribute.CanDelete:
                    return this.CanDelete;
                case SEItemAttribute.Browsable:
                case SEItemAttribute.OpenViewOnDoubleClick:
                    return true;
            }

            return false;
        }

        public override string Name
        {
            get { return peer.Name; }
        }

        public override string RealName
        {
            get { return Name; }
        }

        public override Guid Id
        {
            get { return peer.Id; }
        }

        public override bool Browsable
        {
            get { return false; }
        }

        public override string ListGroupName
        {
            get { return string.Empty; }
        }

        public override string FullPath
        {
            get { return string.Empty; }
        }

        public override Guid GroupId
        {
            get { return Guid.Empty; }
        }

        public override bool IsFolder
        {
            get { return false; }
        }

        /// <summary>
        /// Removing a newly created delegate still detaches the handler added in the constructor,
        /// because delegate removal matches on target and method, not on the delegate instance.
        /// </summary>
        public override void Dispose()
        {
            peer.Changed -= new EventHandler<DtoChangedArgs>(peer_Changed);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Description);
        }

        /// <summary>
        /// Any change to the peer asks the base class to refresh the node, with update style None.
        /// </summary>
        private void peer_Changed(object sender, DtoChangedArgs e)
        {
            Update(PMObjectUpdateStyle.None);
        }

        #endregion
        #region Private methods & properties        

        /// <summary>
        /// Both service properties resolve through the root on every access and cache nothing, so a
        /// service replaced on the root is picked up at once.
        /// </summary>
        private static IXPeerService PeerService
        {
            get { return PMZalreTix.Root.PeerService; }
        }

        private static IXGroupService GroupService
        {
            get { return PMZalreTix.Root.GroupService; }
        }

        #endregion
        #region Static  methods

        /// <summary>
        /// The first matching check wins, with Favorite cleared first. A peer with no flags shows
        /// the wait-accept message unless it is the local peer; the local peer fails every later
        /// check and gets an empty string. For example, WantAccept|Against returns the refuse
        /// message, because Against is checked before WantAccept.
        /// </summary>
        public static string GetAcceptTips(XPeer peer)
        {
            XPeerCharacteristics characs = peer.Characteristics & ~XPeerCharacteristics.Favorite;

            if (characs == 0 && peer.Id != PeerService.GetLocalPeer().Id)
                return LocalizedString.Get("Message.User.WaitAccept");

            if ((characs & XPeerCharacteristics.WaitRemoteAccept) == XPeerCharacteristics.WaitRemoteAccept)
                return LocalizedString.Get("Message.UserAcceptRequest", new object[] { peer.Name });

            if ((characs & XPeerCharacteristics.Refused) == XPeerCharacteristics.Refused)
                return LocalizedString.Get("Message.User.RefuseRemote", new object[] { peer.Name });

            if ((characs & XPeerCharacteristics.Against) == XPeerCharacteristics.Against)
                return LocalizedString.Get("Message.User.Refuse", new object[] { peer.Name });

            if ((characs & XPeerCharacteristics.WantAccept) == XPeerCharacteristics.WantAccept)
                return LocalizedString.Get("Message.User.WantAccept");

            return string.Empty;
        }

        /// <summary>
        /// The panel starts with the acceptance tip as its Title and "image.Info" as its image. The
        /// branches are tested in order and the local peer is checked first, whatever its flags. A
        /// peer with only Refused matches no branch and keeps these defaults.
        /// </summary>
        public static IProfileInfoPanel GetInfoPanel(XPeer peer)
        {
            XPeerCharacteristics characs = peer.Characteristics & ~XPeerCharacteristics.Favorite;
            ProfileInfoPanel panel = new ProfileInfoPanel { Title = GetAcceptTips(peer), ImageName = "image.Info" };

            if (peer.Id == PeerService.GetLocalPeer().Id)
            {
                panel.WanRegistered = true;
                panel.LanRegistered = true;
                panel.WorkingDirectory = true;
                panel.BackUpProfile = true;
                panel.ModifyProfile = true;
                // The local profile's Title is the literal key, not a value looked up through
                // LocalizedString.Get.
                panel.Title = "Message.MyProfil";
            }
            else if ((characs & XPeerCharacteristics.Friend) == XPeerCharacteristics.Friend)
            {
                panel.WanRegistered = true;
                panel.ImageName = string.Empty;
            }
            else if ((characs & XPeerCharacteristics.WaitRemoteAccept) == XPeerCharacteristics.WaitRemoteAccept)
            {
                panel.WanRegistered = true;
                panel.AcceptOrRefuseContact = true;
                panel.Title = GetAcceptTips(peer);
            }
            else if (characs == 0)
            {
                panel.ImageName = "image.UserAcceptationPending";
                panel.RenewAcceptationRequest = true;
                panel.Title = GetAcceptTips(peer);
            }
            else if ((characs & XPeerCharacteristics.WantAccept) == XPeerCharacteristics.WantAccept)
            {
                panel.AddToMyContacts = true;
                panel.RenewAcceptationRequest = false;
            }
            else if ((characs & XPeerCharacteristics.Against) == XPeerCharacteristics.Against)
            {
                panel.CancelRefuse = true;
            }

            return panel;
        }

        /// <summary>
        /// Objects that are not IPMPeer are silently ignored. The request is sent only when the
        /// prompt returns OK, and it carries the text the user typed. The peer is reached by
        /// casting member.Object to XPeer.
        /// </summary>
        public static void RenewAcceptanceMessage(IPMObject o, object state)
        {
            IPMPeer member = o as IPMPeer;

            if (member != null)
            {
                PromptMessage prompt = PMZalreTix.Root.PromptFactory.AcceptationMessage();

                if (prompt.ShowDialog(state) == UIResult.OK)
                {
                    PeerService.SendAccepationRequest((XPeer)member.Object, prompt.InputText);
                }
            }
        }

        /// <summary>
        /// One prompt serves every selected node. Input rejected by StringUtilities.IsValid throws
        /// before any message is sent. Contacts and members are each sent the same text by Id,
        /// other node types are skipped, and Cancel sends nothing.
        /// </summary>
        public static void SendMessageToContacts(IEnumerable<IPMObject> nodes, object state)
        {            
            List<UIButton> bts = new List<UIButton> { UIButton.ButtonOK, UIButton.ButtonCancel };
            PromptMessage prompt = PMZalreTix.Root.PromptFactory.CreatePromptMessage("MessageBox_title", string.Empty, bts);            

            if (prompt.ShowDialog(state) == UIResult.OK)
            {
                if (!StringUtilities.IsValid(prompt.InputText)) throw new Exception("invalid_message");
                
                foreach (IPMObject o in nodes)
                {
                    if (o is PMContact)
                    {
                        PMZalreTix.Root.PeerService.SendMessage(((PMContact)o).Id, prompt.InputText);
                    }
                    else if (o is PMMember)
                    {
                        PMZalreTix.Root.PeerService.SendMessage(((PMMember)o).Id, prompt.InputText);                        
                    }                    
                }                            
            }            
        }

        /// <summary>
        /// Only PMContact nodes that pass CanDelete are deleted, and only locally through the peer
        /// service. All other nodes are skipped without notice.
        /// </summary>
        private static void DeleteContacts(IEnumerable<IPMObject> nodes)
        {            
            foreach (IPMObject o in nodes)
            {
                PMContact n = o as PMContact;

                if (n != null)
                {
                    if (n.CanDelete)
                    {
                        PeerService.DeleteLocally(n.Id);
                    }                
                }            
            }
        }        
                
        /// <summary>
        /// Runs three prompts in a row: confirm, choose a file, enter a password. A non-OK answer
        /// at any step stops without saving. The info message is shown only after
        /// PeerService.SaveProfile returns.
        /// </summary>
        public static void SaveProfile(object state)
        {
            if (PMZalreTix.Root.PromptFactory.AskConfirm("Message.SaveProfilSpeech", null) == UIResult.OK)
            {
                FileBox saveBox = PMZalreTix.Root.PromptFactory.CreateSaveBox(".profile", LocalizedString.Get("Title.SaveProfile"));
                saveBox.Filter = "Profile Files ";

                if (saveBox.ShowDialog(null) == UIResult.OK)
                {
                    PasswordBox passBox = PMZalreTix.Root.PromptFactory.CreatePasswordBox(LocalizedString.Get("Message.GivePassword.SaveProfile"));

                    if (passBox.ShowDialog(state) == UIResult.OK)
                    {                        
                        PeerService.SaveProfile(saveBox.FileName, passBox.Password);
                        PMZalreTix.Root.PromptFactory.ShowInfo("Message.ProfileBackuped");
                    }
                }
            }
        }
        #endregion
        #region Private members

        /// <summary>
        /// Always returns these two entries, both disabled to start. Send is enabled only when the
        /// Friend flag is set; Delete follows CanDelete.
        /// </summary>
        private PMMenusCollection GetMenus()
        {
            PMMenusCollection col = new PMMenusCollection();


            PMMenu menuSendMsg = new PMMenu("contact_sendMsg", "Menu.SendMsg.User", "Menu.SendMsg.User", PMMenuVerb.SendMsgToContact);
            menuSendMsg.Enabled = false;
            col.Add(menuSendMsg);
                        

            PMMenu menuDelete = new PMMenu("contact_delete", "Menu.Delete.User", "Menu.Delete.User",
                                           PMMenuVerb.Delete);
            menuDelete.Enabled = false;
            col.Add(menuDelete);


            if ((this.Characteristics & XPeerCharacteristics.Friend) == XPeerCharacteristics.Friend)
                menuSendMsg.Enabled = true;            
            

            if (CanDelete)
                menuDelete.Enabled = true;            

            return col;
        }


        #endregion
    }

    /// <summary>
    /// Adds one contact per known peer, each built by the root factory with a null parent. A null
    /// peer list leaves the collection empty.
    /// </summary>
    public class PMContactsCollection : PMCollection<PMContact>
    {
        protected override void LoadItems()
        {
            IList<XPeer> peers = PeerService.GetKnownPeers();            

            if (peers != null)
            {
                foreach (XPeer peer in peers)
                    Add(PMZalreTix.Root.CreatePMContact(peer, null));
            }
        }
    }
}
