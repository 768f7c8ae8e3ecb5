/*
 * Wraps one peer contact as an explorer node: it reports which actions it allows, builds its menus
 * and icon from the peer's Characteristics bit flags, and runs the messaging and deletion verbs
 * over a selection of nodes. Instances come from ItemNodeCache through CreateItem or LoadItem. The
 * constructor rejects any object that is not an IPeer, so the private Peer cast can rely on it.
 * SupportAttribute, AddMenus and Delete share CanDelete's rule: a contact that is in a group or
 * carries the Shared flag is not offered for deletion.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.PeerService;
using ZalreTix1_1.UI.Panes;
using Com.EltaNex.UI;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix1_1.UI.Views;
using ZalreTix1_1.Explorer.Nodes.Grp;

namespace ZalreTix1_1.Explorer.Nodes
{
    public class ContactNode : UIItemNode
    {
        /// <summary>
        /// Differs from LoadItem only in calling CreateLoadItemNode rather than LoadItemNode; both
        /// cast the cache's result to ContactNode.
        /// </summary>
        public static ContactNode CreateItem(IPeer peer)
        {
            return (ContactNode)ItemNodeCache.CreateLoadItemNode(typeof(ContactNode), NodeType.ContactNode, peer);
        }

        public static ContactNode LoadItem(IPeer peer)
        {
            return (ContactNode)ItemNodeCache.LoadItemNode(typeof(ContactNode), NodeType.ContactNode, peer);
        }

        public ContactNode(Com.EltaNex.Common.VirtualSpaceService.ISEObject peer)
            : base(peer) {
            // This check is what lets the Peer property cast Object to IPeer without testing.
            if (!(peer is IPeer))
                throw new ArgumentException("ContactNode only accept peer object", "peer");
        }


        /// <summary>
        /// Delete follows CanDelete, Rename and Properties are always allowed, and every other
        /// attribute is left to the base class.
        /// </summary>
        public override bool SupportAttribute(Com.EltaNex.Common.UI.NextUI.UIItemAttribute attribute) {
            switch (attribute) {
                case UIItemAttribute.Delete:
                    return CanDelete(this.Peer);

                case UIItemAttribute.Rename:
                    return true;

                case UIItemAttribute.Properties:
                    return true;


            }
            return base.SupportAttribute(attribute);
        }

        private IPeer Peer {
            get {
                return (IPeer)Object;
            }
        }

        public override string Name {
            get {
                return this.Object.Name;
            }
        }

        public override Com.EltaNex.UI.NodeType NodeType {
            get {
                return NodeType.ContactNode;
            }
        }

        /// <summary>
        /// The selection in nodes is ignored; the menu depends only on this node's peer.
        /// </summary>
        public override Com.EltaNex.Common.UI.NextUI.UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes) {
            UIMenuItem menu = new UIMenuItem();
            AddMenus(menu);
            return menu;
        }

        /// <summary>
        /// Any verb other than Open_Message and Delete is ignored without feedback.
        /// </summary>
        public override void ExecuteVerb(Com.EltaNex.Common.UI.NextUI.UIMenuItemVerb verb, IList<Com.EltaNex.Common.UI.NextUI.UIItemNode> nodes, IntPtr hWnd) {
            switch (verb) {
                case UIMenuItemVerb.Open_Message:
                    SendMessageToPeer(nodes, hWnd);
                    break;

                case UIMenuItemVerb.Delete:
                    Delete(nodes, hWnd);
                    break;

            }
        }

        /// <summary>
        /// Acts on every ContactNode in nodes, not just this one; other node types are skipped.
        /// Unlike CanDelete, it also refuses the local peer (Global.Data.PeerId). For example, a
        /// contact that BelongsToGroups reports in 2 groups is silently left in place.
        /// </summary>
        public override void Delete(IList<UIItemNode> nodes, IntPtr hWnd) {
            ContactNode p;
            foreach (UIItemNode n in nodes) {
                p = n as ContactNode;
                if (p != null) {
                    if (p.Id != Com.EltaNex.Common.Global.Data.PeerId
                        && ExplorerManager.PeerService.BelongsToGroups(p.Id) <= 0) {
                        //don't delete shared user :
                        if (!((((int)p.Peer.Characteristics) & (int)SEInterfaces.PeerCharacteristic.Shared) == (int)SEInterfaces.PeerCharacteristic.Shared)) {
                            // Removal is only local; no confirmation is asked here.
                            p.Peer.DeleteLocally();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static so other nodes can reuse it: one dialog prompt, then the same text goes to each
        /// ContactNode or UserInGroupNode in nodes, and other node types are skipped. Cancelling
        /// the dialog sends nothing.
        /// </summary>
        public static void SendMessageToPeer(IList<UIItemNode> nodes, IntPtr hWnd) {
            try {
                MessageEditorPane pane = new MessageEditorPane();
                if (pane.Embed().ShowDialog() == DialogResult.OK) {

                    // An invalid message is thrown so it reaches the same catch block and error
                    // display as failures from SendMessage.
                    if (!Com.EltaNex.Common.ToolBox.StringUtilities.IsValid(pane.Message))
                        throw new Exception("invalid_message");

                    foreach (UIItemNode n in nodes) {
                        if (n is ContactNode)
                            ((ContactNode)n).Peer.SendMessage(pane.Message);
                        else if (n is UserInGroupNode)
                            ((UserInGroupNode)n).Peer.SendMessage(pane.Message);
                    }
                }

            } catch (Exception ex) {
                // An exception from one SendMessage stops the loop, so peers later in the list get
                // nothing.
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(hWnd, ex, false);
            }
        }

        /// <summary>
        /// Send is offered only when the Online bit is set, and Delete only when CanDelete passes;
        /// each item gets a fixed Id string.
        /// </summary>
        private void AddMenus(UIMenuItem menu) {
            UIMenuItem item;
            if ((((int)Peer.Characteristics) & (int)SEInterfaces.PeerCharacteristic.Online) == (int)SEInterfaces.PeerCharacteristic.Online) { 
               item = menu.Add("Menu.SendMsg.User", UIMenuItemVerb.Open_Message);
                item.Id = "contact_sendMsg";
            }
            if (CanDelete(Peer)) {
                item = menu.Add("Menu.Delete.User", UIMenuItemVerb.Delete);
                item.Id = "contact_delete";
            }
        }

        /// <summary>
        /// True only when the peer is in no group (count zero or less) and the Shared bit is clear.
        /// It does not exclude the local peer.
        /// </summary>
        static bool CanDelete(IPeer p) {
            return ExplorerManager.PeerService.BelongsToGroups(p.Id) <= 0
                && !((((int)p.Characteristics) & (int)SEInterfaces.PeerCharacteristic.Shared) == (int)SEInterfaces.PeerCharacteristic.Shared);
        }

        /// <summary>
        /// Only Name and Comment are filled; any other column shows an empty string.
        /// </summary>
        public override object GetColumnValue(Com.EltaNex.Common.UI.NextUI.UIColumn column) {
            object o = string.Empty;
            switch (column.ColumnType) {
                case UIColumnType.Name:
                    o = this.Name;
                    break;
                case UIColumnType.Comment:
                    o = Peer.Description;
                    break;
                    
            }
            return o;
        }

        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> otherNodes) {
            AddMenus(menu);
        }



        public override string GetInfoTip() {
            return Peer.ToolTip;
        }

        public override UIViewProperty GetRightView(string viewName) {
            return new UIViewProperty(typeof(SEUserView), this, Peer, LocalizedString.Get("user"), viewName);
        }

        /// <summary>
        /// Order matters: the Online bit, or being the local peer, wins and picks the normal or
        /// offline image from IsOnline. Otherwise exactly None gives the acceptance-request image,
        /// and otherwise the Shared bit gives the pending image. Any other flag mix leaves an empty
        /// argument.
        /// </summary>
        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay) {
            icon.IconType = IconType.ResourceImage;
            string args = "";
            if ((((int)Peer.Characteristics) & (int)SEInterfaces.PeerCharacteristic.Online) == (int)SEInterfaces.PeerCharacteristic.Online
                || Peer.Id == Com.EltaNex.Common.Global.Data.PeerId) {
                args = Peer.IsOnline ? "image.User.Normal" : "image.User.Normal.Offline";
            } else if (Peer.Characteristics == SEInterfaces.PeerCharacteristic.None) {
                args = "image.UserAcceptionRequest";
            } else if ((((int)Peer.Characteristics) & (int)SEInterfaces.PeerCharacteristic.Shared) == (int)SEInterfaces.PeerCharacteristic.Shared) { 
                args = "image.UserAcceptationPending";
            }
            icon.Argument = args;
        }
    }
}
