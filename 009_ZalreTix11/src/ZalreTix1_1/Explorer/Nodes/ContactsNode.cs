/*
 * A folder node that lists the known peers, except the local one, as ContactNode children, and
 * that opens find and conference views from its context menu. Children come from a lazily fetched
 * peer service, while the conference view is fed from ExplorerManager.PeerService. IsValidChild
 * decides which contact nodes may be dropped here, by the peer's Characteristics flags.
 * GetRightView maps a view name to a find, conference or navigation view.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;
using ZalreTix1_1.Explorer.Nodes.Grp;
using System;
using ZalreTix1_1.UI.Views;

namespace ZalreTix1_1.Explorer.Nodes
{


    public class ContactsNode : UIItemFolder 
    {
        /// <summary>
        /// Filled on first use of PeerService; if the singleton returns null, the lookup is
        /// repeated on the next access.
        /// </summary>
        private IPeerService m_ps = null;
        private IPeerService PeerService {
            get {
                if (m_ps == null) {
                    m_ps = PeerServiceSingleton.Get();
                }
                return m_ps;
            }
        }

        public override IList<UIColumnType> Columns {
            get {
                return ColumnPropertiesHelper.GetUsersColumns();
            }
        }

        /// <summary>
        /// Copy and Cut are forced on; every other attribute keeps the base answer.
        /// </summary>
        public override bool SupportAttribute(UIItemAttribute attribute) {
            bool b = base.SupportAttribute(attribute);
            switch (attribute) {
                case UIItemAttribute.Copy:
                case UIItemAttribute.Cut:
                    b = true;
                    break;
            }
            return b;
        }

        public override string Name {
            get {
                return LocalizedString.Get("users_node");
            }
        }

        public override Com.EltaNex.UI.NodeType NodeType {
            get {
                return Com.EltaNex.UI.NodeType.ContactsNode;
            }
        }

        /// <summary>
        /// otherNodes is ignored; the same resource key is passed for each of the three string
        /// arguments.
        /// </summary>
        public override void GetContextMenu(UIMenuItem menu, IList<UIItemNode> otherNodes) {
            menu.Add("Menu.Find.User", "Menu.Find.User", "Menu.Find.User", UIMenuItemVerb.Find);
            menu.Add("Menu.Conference", "Menu.Conference", "Menu.Conference", UIMenuItemVerb.Conference);
        }

        /// <summary>
        /// Find and Conference switch the right pane to their named view; any other verb only pops
        /// up its enum name in a message box.
        /// </summary>
        public override void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd) {
            switch (verb) {
                case UIMenuItemVerb.Find:
                    base.RefreshView(ViewNames.FIND_VIEW, true);
                    break;

                case UIMenuItemVerb.Conference:
                    base.RefreshView(ViewNames.CONFERENCE_VIEW, true);
                    break;

                default:
                    MessageBox.Show(verb.ToString());
                    break;

            }
        }

        /// <summary>
        /// childrenType is ignored, and a null or empty peer list gives an empty list. The local
        /// peer is left out, and each child goes through ContactNode.CreateItem so the node cache
        /// is used.
        /// </summary>
        protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType) {
            List<UIItemNode> li = new List<UIItemNode>();
            List<IPeer> lst = PeerService.GetKnownPeers();
            if (lst != null && lst.Count > 0) {

                foreach (IPeer peer in lst) {
                    if (peer.Id != Com.EltaNex.Common.Global.Data.PeerId)
                        li.Add(ContactNode.CreateItem(peer));
                }

            }
            return li;
        }

        public override UIColumnProperty GetColumnProperty(UIColumnType colType) {
            return ColumnPropertiesHelper.GetUsersColumnProperty(colType);
        }

        /// <summary>
        /// Accepts only a ContactNode whose object is an IPeer other than the local peer, and only
        /// if its Characteristics has the Online bit, equals None, or has the Shared bit; any other
        /// flag combination is refused.
        /// </summary>
        public override bool IsValidChild(UIItemNode node) {
            bool b = false;

            // on autorise le drag and drop des utilisateurs pimkés et Acceptes
            // on autorise le drag and drop des utilisateurs non pimkés dont le Characteristics est à 0 (invitation en attente)
            // on autorise le drag and drop des utilisateurs non pimkés dont le Characteristics détient l'état Shared (invitations envoyé mais toujours en attente)

            ContactNode cnode = node as ContactNode;
            if (cnode != null) {
                IPeer p = cnode.Object as IPeer;
                if (p != null && p.Id != Com.EltaNex.Common.Global.Data.PeerId) {
                    
                    //User accepted
                    if ((p.Characteristics & SEInterfaces.PeerCharacteristic.Online) == SEInterfaces.PeerCharacteristic.Online) {
                        b = true;
                        
                        //User Refused
                    } else if (p.Characteristics == SEInterfaces.PeerCharacteristic.None) {
                        b = true;
                        
                        //User Hold
                    } else if ((p.Characteristics & SEInterfaces.PeerCharacteristic.Shared) == SEInterfaces.PeerCharacteristic.Shared) {
                        b = true;
                        
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// FIND_VIEW and CONFERENCE_VIEW get dedicated view types with no owner node, and the
        /// conference view receives the current known-peer list. Any other name opens the
        /// navigation view for this node.
        /// </summary>
        public override UIViewProperty GetRightView(string viewName) {
            UIViewProperty vp;
            if (viewName == ViewNames.FIND_VIEW) {
                vp = new UIViewProperty(typeof(SEFindView), null, false, LocalizedString.Get("Menu.Find.User"), Com.EltaNex.UI.ImageHelper.GetBitmap("Menu.Find.User"), ViewNames.FIND_VIEW);
            } else if (viewName == ViewNames.CONFERENCE_VIEW) {
                vp = new UIViewProperty(typeof(SEConferenceView), null, ExplorerManager.PeerService.GetKnownPeers(), LocalizedString.Get("Menu.Conference"), Com.EltaNex.UI.ImageHelper.GetBitmap("Menu.Conference"), ViewNames.CONFERENCE_VIEW);
            } else {
                vp = new UIViewProperty(typeof(SENavigationView), this, null, this.Name, Com.EltaNex.UI.ImageHelper.GetBitmap("image.Users"), viewName);
            }
            return vp;
        }

        public override void GetIcon(GetIconArgs icon, GetIconArgs overlay) {
            icon.IconType = IconType.ResourceImage;
            icon.Argument = "image.Users";
        }
    }
}
