/*
 * Shows one group, or a blank form for creating one, on three tab pages: properties, members and
 * access rights, with a message panel in place of the tabs when the local peer may not see them.
 * LoadPane derives the local peer's membership, revocation and registration state from the current
 * group, and DisplayPanes, EnableAccessRight, DiplayButtons and LoadPeersInCustomList then set
 * visibility, labels and enabled flags from that shared state. The main button's click handler
 * uses the same state to create or update the group, ask to join, accept an invitation or verify a
 * password, and then asks listeners to refresh the group. Peers checked in the member list are
 * collected in RefreshPeerLst and passed to the access-rights editor when its tab opens or a
 * moderated group is created. InitPane must run before any load, and setting Current then calling
 * LoadPane does a full reload unless a jump to another pane set stateSaved first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;

using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.UI;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Applications.Panes;


using UILogic.Forms;
using UILogic.Permissions;

using CustomUIControls;

using SEInterfaces;
using SEInterfaces.UILogic;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.UI;

namespace UILogic.Panes {

    /// <summary>
    /// Pane displaying and editing the properties, members and access rights of a group.
    /// </summary>
    public class GroupPane : System.Windows.Forms.UserControl, ITabPane {
        /// <summary>
        /// Raised only by the find-users handler, with the group pane as source and the find pane
        /// as target.
        /// </summary>
        public event GotoPaneHandler GotoPane;
        /// <summary>
        /// Raised by OnRefreshGroup after a create, update, registration answer or password check.
        /// </summary>
        public event SERefreshEventHandler RefreshGroup;
        /// <summary>
        /// Raised when the main button is pressed while registration is undecided and the local
        /// peer is not a member; the join itself is left to the subscriber.
        /// </summary>
        public event EventHandler AskJoinGroup;
        #region Attributes
        /// <summary>
        /// The group this pane is displaying
        /// </summary>
        IUIElement m_current = null;
        /// <summary>
        /// Services stored by InitPane; every load and save reads them without checks, so InitPane
        /// must run first.
        /// </summary>
        IPeerService m_ps = null;
        IGroupService m_gs = null;
        /// <summary>
        /// Used here only to check a group password against the group id.
        /// </summary>
        IGroupLogic m_gl = null;
        /// <summary>
        /// Moderator picked in the combo box while a type with a moderator is selected; the rights
        /// editor gets it through AddMod, and it is reset to null when the form is cleared for a
        /// new group.
        /// </summary>
        IPeer _moderator = null;
        /// <summary>
        /// Copied from the group's AmRegistered on each full load: null means registration is still
        /// undecided, false refused, true accepted; with no group it is set to true so the creation
        /// form takes the registered branches.
        /// </summary>
        bool? isRegistered = null;
        /// <summary>
        /// Starts true but is recomputed on every full load, and is false whenever no group is
        /// shown.
        /// </summary>
        bool amRevoked = true;
        bool amMember = false;

        /* State saving behaviour */
        bool stateSaved = false;
        /// <summary>
        /// Raised for the whole of a full load and lowered in the finally block even if loading
        /// throws; both changes are made under a lock on the pane.
        /// </summary>
        bool paneLoading = false;
        #endregion

        /// <summary>
        /// List of peers to refresh
        /// </summary>
        readonly List<IPeer> RefreshPeerLst = new List<IPeer>();

        /// <summary>
        /// Tracks whether the PermissionChanged handler is attached, so LoadPane subscribes only
        /// once until UnLoadPane clears it.
        /// </summary>
        bool permEvent = false;
        /// <summary>
        /// The local peer, read from the peer service at the start of each full load; the rights
        /// and button logic compare against it, so it must be set before they run.
        /// </summary>
        IPeer me;

        #region Controls
        /// <summary>
        /// Hosts the tab control and shows a message with an image in place of the tabs when the
        /// pane runs in simple mode.
        /// </summary>
        private Com.EltaNex.Common.UI.PanelWithMessage panel;
        /// <summary>
        /// Pages in order are properties (index 0), members (index 1) and access rights (index 2);
        /// DisplayRightsTab removes the rights page and re-adds it at the end, which keeps it at
        /// index 2.
        /// </summary>
        private CustomUIControls.MultiPageTabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        /// <summary>
        /// Bound to a peer list with Name shown; a full load always disables it, and only the type
        /// combo enables it while a form is being filled.
        /// </summary>
        private System.Windows.Forms.ComboBox moderatorList;
        private System.Windows.Forms.Label groupModLbl;
        /// <summary>
        /// Items are localized in place by the constructor, so code reads the selected index, never
        /// the text.
        /// </summary>
        private System.Windows.Forms.ComboBox groupType;
        private System.Windows.Forms.Label groupNameLbl;
        private System.Windows.Forms.TextBox groupDescr;
        private System.Windows.Forms.TextBox groupName;
        private System.Windows.Forms.Label groupDescLbl;
        private System.Windows.Forms.Label groupTypeLbl;
        /// <summary>
        /// The main button: its text, image and action change with the registration state (join,
        /// agree, enter password or save).
        /// </summary>
        private System.Windows.Forms.Button propSaveBtn;
        private System.Windows.Forms.CheckBox chkPwd;
        private UILogic.Permissions.AccessRightUI accessRightUI1;
        /// <summary>
        /// Second button: moves to the members tab, or refuses an invitation while registration is
        /// undecided.
        /// </summary>
        private System.Windows.Forms.Button propRightBtn;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button usersBackBtn;
        private System.Windows.Forms.Label groupMembersLbl;
        private System.Windows.Forms.Button usersNextBtn;
        private System.Windows.Forms.Button usersSaveBtn;
        /// <summary>
        /// Member list with a check state per peer; checked rows become the members passed to group
        /// creation or update.
        /// </summary>
        private Com.EltaNex.Common.UI.UsersListControl grpInitUsers2;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        public GroupPane() {
            InitializeComponent();
            // Images are set once here; DiplayButtons later replaces the images of the two
            // property buttons as their role changes.
            ImageHelper.SetImageToButton(usersBackBtn, ZalteVanImageIndex.Previous, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(usersNextBtn, ZalteVanImageIndex.Next, ContentAlignment.MiddleRight);
            ImageHelper.SetImageToButton(usersSaveBtn, ZalteVanImageIndex.Save, ContentAlignment.MiddleLeft);
            // localizing the group types
            for (int i = 0; i < groupType.Items.Count; i++) {
                // Replaces each resource key with its localized text in the same position, so
                // indexes 0, 1 and 2 still mean normal, moderated and confidential for
                // GetSelectGroupType.
                groupType.Items[i] = LocalizedString.Get((string)groupType.Items[i]);
            }
            panel.ImageList = ImageHelper.GetCommonImageList();
        }

        #region ITabPane Members
        /// <summary>
        /// <see cref="Com.EltaNex.Applications.Panes.ITabPane.InitPane"/>
        /// </summary>
        public void InitPane(IPeerService ps, IGroupService gs, IGroupLogic gl) {
            // Must be called before RefreshPane or LoadPane, which use these services directly.
            m_ps = ps; m_gs = gs; m_gl = gl;
            // The member list is given the same services so it can resolve peers and groups
            // itself.
            grpInitUsers2.Init(m_ps, m_gs);
            grpInitUsers2.ItemCheck += new EventHandler<UserListItemCheckedArgs>(grpInitUsers2_ItemChecked);
            // setting the buttons
            FormHelper.SetDefaultButton(this, propSaveBtn);
        }
        /// <summary>
        /// <see cref="Com.EltaNex.Applications.Panes.ITabPane.Appearance"/>
        /// </summary>
        public TabAppearance Appearance {
            get { return tabControl1.Appearance; }
            set { tabControl1.Appearance = value; }
        }
        /// <summary>
        /// <see cref="Com.EltaNex.Applications.Panes.ITabPane.BackColor"/>
        /// </summary>
        public override Color BackColor {
            set {
                // Only the setter is overridden, so reading BackColor uses the base getter; the
                // color is also pushed down to the tab control.
                base.BackColor = value;
                tabControl1.BackColor = value;
            }
        }
        /// <summary>
        /// <see cref="Com.EltaNex.Applications.Panes.ITabPane.ClearSavedState"/>
        /// </summary>
        public void ClearSavedState() {
            // Clearing the flag makes the next LoadPane do a full reload instead of keeping the
            // current form contents.
            stateSaved = false;
        }
        /// <summary>
        /// <see cref="Com.EltaNex.Applications.Panes.ITabPane.RefreshPane"/>
        /// </summary>
        public void RefreshPane() {
            // We load user's list in no specific order
            List<IPeer> l = m_ps.GetKnownPeers();
            // With no group the combo gets every known peer and selects the local peer.
            loadPeersInComBox(null, this.moderatorList, l, "SelectionText");
            // With no group the member list keeps only peers with the LOCAL characteristic and the
            // local peer id, the same filter as the creation form.
            LoadPeersInCustomList(null, this.grpInitUsers2, l, "SelectionText");
            if (m_current != null && m_current.Object != null
                && m_current.Object is IGroup) {
                // A full reload then rebuilds both lists with the group's own view.
                LoadPane();
            }
        }
        /// <summary>
        /// Sets which property controls and which parts of the rights editor the local peer may use
        /// for a group; with no group everything is enabled. Needs me to be set, which LoadPane
        /// does before calling it through DisplayPanes.
        /// </summary>
        void EnableAccessRight(IGroup grp) {
            if (grp != null) {
                // An undecided registration or a normal group never shows the rights tab, and no
                // permission is read.
                if (isRegistered == null || grp.Type == GroupType.NORMAL)
                    DisplayRightsTab(false);
                else {
                    // Permission of the local peer on this group, used for the admin and read
                    // checks below.
                    Permission p = PermissionManager.GetPermission(grp, me.Id);
                    if (grp.HasModerator == false)
                        DisplayRightsTab(false);
                    else if (grp.HasModerator == true)
                        DisplayRightsTab(true);

                    // Rights can be edited by a peer holding the admin right, the moderator or a
                    // delegate.
                    accessRightUI1.Enable = (p.hasPerm(RightEnum.RIGHT_ADMIN) || grp.IsModerator(me) || grp.IsDelegate(me));
                    // Without read right on a moderated or confidential group every properties
                    // control is disabled except the users button, so the peer can still reach the
                    // members tab.
                    if (grp.Type != GroupType.NORMAL && !p.hasPerm(RightEnum.RIGHT_READ)) {
                        foreach (object o in tabPage1.Controls) {
                            Control c = (Control)o;
                            if (c == propRightBtn) continue;
                            c.Enabled = false;
                        }
                    }
                    else {
                        // Otherwise all properties controls are re-enabled, undoing a lock left by
                        // an earlier group.
                        foreach (object o in tabPage1.Controls) {
                            Control c = (Control)o;
                            c.Enabled = true;
                        }
                    }

                    // Only the moderator or a delegate may edit the member list of such a group;
                    // LoadPane sets the list's enabled flag again afterwards from the moderator
                    // check.
                    if (grp.Type != GroupType.NORMAL && (grp.IsDelegate(me) == false && grp.IsModerator(me) == false)) {
                        grpInitUsers2.Enabled = false;
                    }
                }
            } else {
                // Creation form: the rights editor, the page and all its controls are enabled.
                accessRightUI1.Enable = true;
                tabPage1.Enabled = true;
                foreach (object o in tabPage1.Controls) {
                    Control c = (Control)o;
                    c.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Chooses between the tabs and a message from isRegistered, amRevoked, amMember and
        /// AccessGranted; the branches are tried in order, so a revoked peer with undecided
        /// registration still reaches the last branch. Layout is suspended around the change and
        /// resumed in finally.
        /// </summary>
        void DisplayPanes(IGroup grp) {
            panel.SuspendLayout();
            this.tabControl1.SuspendLayout();
            try {
                EnableAccessRight(grp);

                // The group's tooltip text is the message shown in simple mode; it is empty when
                // there is no group.
                string grpToolTip = string.Empty;
                if (grp != null) {
                    grpToolTip = grp.ToolTip;
                }
                if (grp == null) {
                    tabControl1.SimpleMode = true;
                    panel.HideMessage();
                }
                    //display a message and not the tabs when the user is not registered yet or not revoked
                else if (isRegistered == null && amRevoked == false) {
                    tabControl1.SimpleMode = true;
                    // An invited member, a peer who left and a LOCAL group each get the message
                    // with different image arguments; any other undecided peer sees no message.
                    if (amMember)
                        panel.ShowMessage(grpToolTip, 60, 14);
                    else if (grp.AmLeft || ((grp.Characteristics & GroupCharacteristic.LOCAL) == GroupCharacteristic.LOCAL))
                        panel.ShowMessage(grpToolTip, 14);
                    else
                        panel.HideMessage();
                }
                    //display a message and not the tabs when user ask to join this group and has no password.
                else if (isRegistered == true && grp.AccessGranted == false && amRevoked == false) {
                    // Message in place of the tabs until access is granted through the password
                    // step of the save handler.
                    tabControl1.SimpleMode = true;
                    panel.ShowMessage(grpToolTip, 25, 14);
                } else if (isRegistered == true && grp.AccessGranted == true && amRevoked == false) {
                    //display the tabs when the user has the access granted (or maybe just not password protected)
                    tabControl1.SimpleMode = false;
                    // Only this branch turns simple mode off and shows the tabs.
                    panel.HideMessage();
                } else if (isRegistered == false) {
                    // A refused registration hides both property buttons before showing the
                    // message; DiplayButtons may show the main button again for a refused member.
                    propSaveBtn.Visible = false; 
                    propRightBtn.Visible = false; 
                    tabControl1.SimpleMode = true;
                    panel.ShowMessage(grpToolTip, 25, 14);
		} else if (amRevoked) {
                    // Revoked peers with any registration state not caught above end here.
                    tabControl1.SimpleMode = true;
                    panel.ShowMessage(grpToolTip, 25, 14);
                }
            }
            finally {
                panel.ResumeLayout();
                this.tabControl1.ResumeLayout();
            }
        }
        /// <summary>
        /// Sets text, image, visibility and focus of the two property buttons from the same state
        /// as DisplayPanes, then copies the main button's enabled flag to the members tab's save
        /// button. Branch order matters: the creation form is tested first, then the pending,
        /// password, accepted and refused states.
        /// </summary>
        void DiplayButtons(IGroup grp) {
            if (grp == null) {
                propSaveBtn.Enabled = true;
                propSaveBtn.Visible = false;
                propRightBtn.Visible = true;
                propRightBtn.Enabled = true;
                propRightBtn.Text = LocalizedString.Get("Button.Users");
                ImageHelper.SetImageToButton(propRightBtn, ZalteVanImageIndex.Next, ContentAlignment.MiddleRight);
                // Creation form: only the users button shows, leading to member selection, where
                // the save button creates the group.
                groupName.Select();
            }
                //display pending request and answer buttons
            else if (isRegistered == null && amMember) {
                propSaveBtn.Enabled = true;
                propSaveBtn.Visible = true;
                // Invited member: agree goes through the registration path of the save handler,
                // refuse through propRightBtn_Click.
                propSaveBtn.Text = LocalizedString.Get("Button.Agree");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.AskJoin, ContentAlignment.MiddleLeft);
                propRightBtn.Enabled = true;
                propRightBtn.Visible = true;
                propRightBtn.Text = LocalizedString.Get("Button.Refuse");
                ImageHelper.SetImageToButton(propRightBtn, ZalteVanImageIndex.AskLeave, ContentAlignment.MiddleLeft);
                propSaveBtn.Select();
            }
            else if (isRegistered == null && amMember == false && amRevoked == false) {
                // display ask subscription buttons
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Menu.JoinGrp");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.AskJoin, ContentAlignment.MiddleLeft);
                propRightBtn.Visible = false;
                propSaveBtn.Select();
                // LOCAL groups cannot be joined from here, so the join button stays visible but
                // disabled.
                if ((grp.Characteristics & GroupCharacteristic.LOCAL) == GroupCharacteristic.LOCAL)
                    propSaveBtn.Enabled = false;
                else
                    propSaveBtn.Enabled = true;
            } else if (isRegistered == true && grp.AccessGranted == false && amRevoked == false) {
                propSaveBtn.Enabled = true;
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Button.EnterPassword");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.EnterPassPhrase, ContentAlignment.MiddleLeft);
                propRightBtn.Visible = false;
                propSaveBtn.Select();
            }
                //display a save button.
            else if (isRegistered == true && grp.AccessGranted == true && amRevoked == false) {
                // In a moderated or confidential group only the moderator or a delegate can save;
                // in a normal group anyone can.
                propSaveBtn.Enabled = (grp.Type == GroupType.NORMAL || grp.IsDelegate(me) || grp.IsModerator(me));
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Button.Save");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.Save, ContentAlignment.MiddleLeft);
                propRightBtn.Visible = true;
                propRightBtn.Enabled = true;
                propRightBtn.Text = LocalizedString.Get("Button.Users");
                ImageHelper.SetImageToButton(propRightBtn, ZalteVanImageIndex.Next, ContentAlignment.MiddleRight);
                groupDescr.Enabled = propSaveBtn.Enabled;
                // Renaming needs save rights and an existing, empty root folder.
                groupName.Enabled = propSaveBtn.Enabled && grp.RootFolder != null && grp.RootFolder.IsEmpty;
                groupName.Select();
            }
            else if (isRegistered == false && amMember == true) {
                propRightBtn.Visible = false;
                propSaveBtn.Visible = true;
                propSaveBtn.Enabled = true;
                // A member whose registration was refused can join again; the save handler first
                // resets the local state.
                propSaveBtn.Text = LocalizedString.Get("Menu.JoinGrp");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.AskJoin, ContentAlignment.MiddleLeft);
                propSaveBtn.Select();
            } else {
                // Revoked peers, and refused non-members, get no property buttons.
                propSaveBtn.Visible = false; 
                propRightBtn.Visible = false; 
            }
            // The rights button on the members tab follows the rights tab, whose Enabled flag
            // DisplayRightsTab keeps in step with its presence.
            usersNextBtn.Visible = tabPage2.Enabled;
            usersSaveBtn.Enabled = propSaveBtn.Enabled;
        }

        /// <summary>
        /// Binds a peer list to a combo box showing Name and selects the group's moderator, or the
        /// local peer when the group has none. _displayMember is only checked for validity; the
        /// display member is always Name.
        /// </summary>
        void loadPeersInComBox(IGroup current, ComboBox _cb, List<IPeer> _l, string _displayMember) {
            Assert.Argument(_cb, "ComBox");
            Assert.Argument(_l, "l");
            Assert.True(StringUtilities.IsValid(_displayMember));

            IGroup tempCurrent = current;

            // This line is usefull to erase properly the object datasource
            if (_cb.DataSource != null)
                ((List<IPeer>)_cb.DataSource).Clear();
            // A normal group returns here, leaving the combo bound to the previous list, which was
            // just emptied.
            if (current != null &&
                current.Type == GroupType.NORMAL) return;
            // The caller's list itself becomes the data source, so the next call's Clear empties
            // that same list object.
            _cb.DataSource = _l;
            _cb.DisplayMember = "Name";
            if (tempCurrent != null && tempCurrent.HasModerator)
                _cb.SelectedItem = tempCurrent.GetModerator();
            else
                _cb.SelectedItem = m_ps.Local;
        }
        /// <summary>
        /// Rebuilds the member list from _l, for a group or, when current is null, for the creation
        /// form. Each kept peer gets a check state, an order digit, a tooltip and, for members, an
        /// image; the list is sorted at the end. Checks made earlier in the session survive through
        /// RefreshPeerLst.
        /// </summary>
        void LoadPeersInCustomList(IGroup current, UsersListControl ulc, IEnumerable<IPeer> _l,
            string _displayMember) {
            Assert.Argument(ulc, "UsersListControl");
            Assert.True(StringUtilities.IsValid(_displayMember));

            // The list is emptied first, so a null peer list leaves it empty.
            ulc.Clear();

            if (_l == null)
                return;

            foreach (IPeer x in _l) {
                if (x == null)
                    continue;
                // Creation form: only peers with the LOCAL characteristic and the local peer id
                // are offered.
                if (current == null && (x.Characteristics & PeerCharacteristic.LOCAL) != PeerCharacteristic.LOCAL
                    && x.Id != Com.EltaNex.Common.Global.Data.PeerId)
                    continue;
                // Group view: members, LOCAL peers and the local peer id are kept; all other peers
                // are skipped.
                if (current != null && current.IsMember(x) == false
                    && (x.Characteristics & PeerCharacteristic.LOCAL) != PeerCharacteristic.LOCAL
                    && x.Id != Com.EltaNex.Common.Global.Data.PeerId)
                    continue;
                // Default order 3 puts non-members last; the order becomes the first character of
                // the row's second tag.
                int order = 3;
                bool? registered = null;
                // This peer's registration in the group: null undecided, false refused, true
                // accepted; it stays null on the creation form.
                if (current != null) registered = current.IsRegistered(x.Id);
                CheckState state;
                // Checked for a moderator or member not deleted; Indeterminate for a deleted
                // member whose registration was refused; Checked also for peers ticked earlier in
                // the session or, on the creation form, the local peer; otherwise Unchecked.
                if (current != null && current.IsDeletedMember(x) == false
                    && (current.IsMember(x) ||
                        (current.HasModerator && x.Equals(current.GetModerator()))
                        )) {
                    state = CheckState.Checked;
                }
                else if (current != null && registered == false && current.IsDeletedMember(x)) {
                    state = CheckState.Indeterminate;
                }
                else if (RefreshPeerLst.Contains(x) || (current == null && x == me)) {
                    state = CheckState.Checked;
                }
                else {
                    state = CheckState.Unchecked;
                }

                // While the list is disabled, unchecked peers are left out, so a read-only list
                // still shows members and the moderator.
                if (ulc.Enabled || state != CheckState.Unchecked) // empty list but checked item (moderator) also displayed
                {
                    // Rows stay fixed by default; the moderator, delegates, members, peers with a
                    // known registration and the local peer are made not fixed.
                    bool isFixed = true;
                    if (current != null) {
                        // Order digits: 0 moderator, 1 delegate, 2 member or peer with a known
                        // registration.
                        if (current.IsModerator(x.Id)) {
                            order = 0;
                            isFixed = false;
                        }
                        else if (current.IsDelegate(x)) {
                            order = 1;
                            isFixed = false;
                        }
                        else if (registered != null || current.IsMember(x)) {
                            order = 2;
                            isFixed = false;
                        }
                        if (x.Id == Com.EltaNex.Common.Global.Data.PeerId) isFixed = false;
                    }
                    ulc.AddObject(x, state, isFixed, -1);
                    int item = ulc.Items.IndexOf(x);
                    if (current != null) {
                        // Leading and trailing newlines are trimmed from the group's tooltip for
                        // this peer.
                        String tooltipText = current.GetPeerToolTips(x).Trim(new char[] { '\n' });
                        if (current.IsMember(x)) {
                            String imageText;
                            // Image key: question mark while undecided, refuse when refused, then
                            // delegate before moderator, so a peer who is both gets the delegate
                            // image.
                            if (registered == null)
                                imageText = "image.Question";
                            else if (registered == false)
                                imageText = "image.User.Refuse";
                            else if (current.IsDelegate(x))
                                imageText = "image.User.Delegate";
                            else if (current.IsModerator(x))
                                imageText = "image.User.Moderator";
                            else if (current.IsDelegate(x))
                                imageText = "image.User.Delegate";
                            else
                                imageText = "image.User.Normal";
                            // Example: an accepted normal member that is neither the local peer
                            // nor LOCAL gets image.User.Normal.Offline.
                            if (x.Id != Com.EltaNex.Common.Global.Data.PeerId && (x.Characteristics & PeerCharacteristic.LOCAL) != PeerCharacteristic.LOCAL)
                                imageText += ".Offline";
                            Bitmap b = ImageHelper.GetBitmap(imageText);
                            // Banned or blocked peers get a delete bullet overlay, RED peers an
                            // info overlay; the banned overlay wins when both apply.
                            if (((x.Characteristics & PeerCharacteristic.BANNED) == PeerCharacteristic.BANNED) ||
                                ((x.Characteristics & PeerCharacteristic.BLOCK) == PeerCharacteristic.BLOCK))
                                ImageHelper.SetOverlay(b, ImageHelper.GetIcon("bullet_delete"), new Size(16, 16));
                            else if ((x.Characteristics & PeerCharacteristic.RED)
                                == PeerCharacteristic.RED)
                                ImageHelper.SetOverlay(b, ImageHelper.GetIcon("info_user"), new Size(16, 16));
                            ulc.SetItemImage(item, b);
                        }
                        ulc.SetItemTips(item,
                            tooltipText);

                    }
                    // Second tag is the order digit followed by the name: a moderator named Alice
                    // gets "0Alice", a delegate named Bob "1Bob".
                    ulc.SetSecondTag(item, string.Format("{0}{1}", order, x.Name));
                }
            }
            // The creation form uses the control's default sort; a group view sorts with
            // RowIconComparer ascending on column 1.
            if (current == null)
                grpInitUsers2.Sort();
            else
                grpInitUsers2.Sort(new UsersListControl.RowIconComparer(SortOrder.Ascending, 1));
        }
        
        public void SelectPropertiesPane() {
            tabControl1.SelectedIndex = 0;
        }
        public void SelectMembersPane() {
            // Index 1 is the members page, because tabPage3 was added to the tab control second.
            tabControl1.SelectedIndex = 1;
        }
        #endregion
        #region IUILogicPane Members
        /// <summary>
        /// <see cref="UILogic.UILogicPane.Current"/>
        /// </summary>
        public IUIElement Current {
            get { return m_current; }
            set {
                m_current = (IUIElement)value;
                // Setting the element always returns to the properties tab.
                tabControl1.SelectedIndex = 0;
                // if value is set outside of the logic layer, we should consider this is a new entering
                stateSaved = false;
            }
        }
        /// <summary>
        /// <see cref="Com.EltaNex.Applications.Panes.ITabPane.LoadPane"/>
        /// </summary>
        public void LoadPane() {
            // When called from another thread the load is posted to the UI thread and this call
            // returns at once without waiting for it.
            if (InvokeRequired) {
                MethodInvoker action = () => LoadPane();
                BeginInvoke(action);
                return;
            }
            grpInitUsers2.ItemCheck += new EventHandler<UserListItemCheckedArgs>(grpInitUsers2_ItemChecked);
            // PermissionChanged then refreshes this pane whenever the shown object's permissions
            // change.
            if (!permEvent) {
                PermissionManager.PermissionChanged += new EventHandler<PermissionManager.PermissionChangedArgs>(PermissionManager_PermissionChanged);
                permEvent = true;
            }

            // setting the list of users in the combo box
            // no particular sorting
            if (stateSaved) {
                // Returning from another pane keeps the form as it was; the flag is consumed so
                // the following load is full.
                stateSaved = false;
            } else {
                // The local peer is re-read before the state checks that use it.
                me = m_ps.Local;

                // Layout stays suspended for the whole rebuild and is resumed in finally.
                SuspendLayout();
                lock (this) { // Light weight synchronization is enough here
                    paneLoading = true;
                }
                try {
                    // Displaying only groups in groups tab
                    IGroup grp = m_current == null ? null : m_current.Object as IGroup;
                    // The creation form counts as not member, not revoked and registered.
                    amMember = (grp != null) ? grp.IsMember(me) : false;
                    amRevoked = (grp != null) ? grp.IsRevoked(me.Id) : false;
                    isRegistered = (grp != null) ? grp.AmRegistered : true;
                    // not display pane used with simple mode
                    DisplayPanes(grp);
                   
                    // Session checks from the previous group are dropped before the member list is
                    // rebuilt.
                    RefreshPeerLst.Clear();
                    // Loading peers list
                    List<IPeer> l = m_ps.GetKnownPeers(true);
                    // Group peers missing from the known peers are appended, so every group peer
                    // can appear in the combo and the member list.
                    if (grp != null) {
                        List<IPeer> peerList = new List<IPeer>();
                        grp.GetPeers(peerList);
                        foreach (IPeer u in peerList) {
                            if (!l.Contains(u)) l.Add(u);
                        }
                    }

                    // moderator can't be modified in combo box anymore
                    loadPeersInComBox(grp, this.moderatorList, l, "SelectionText");
                    // setting values of the group properties
                    if (grp != null) {
                        groupName.Text = grp.Name;
                        // The name is editable only while the group's root folder exists and is
                        // empty; later checks can narrow this.
                        groupName.Enabled = grp.RootFolder != null && grp.RootFolder.IsEmpty;
                        groupDescr.Text = grp.Description;
                        // The combo index is the type's numeric value minus one, which matches
                        // GetSelectGroupType only when normal, moderated and confidential have the
                        // values 1, 2 and 3.
                        groupType.SelectedIndex = ((int)grp.Type) - 1;
                        chkPwd.Checked = grp.PasswordRequired;

                        // Rights are loaded on a separate thread only for accepted members of a
                        // moderated group; the lambda calls the rights editor from that thread.
                        if (amMember == true && isRegistered == true && grp.HasModerator) {
                            // Load rights asynchronously
                            MethodInvoker action = () => {
                                accessRightUI1.LoadData(m_current);
                                accessRightUI1.FillRightTab(true);
                            };
                            AsyncHelper.LaunchInNewThread(action);
                        }


                        // Disable the edit fields when the user is not registered, is asked to enter his password, or was revoked
                        if (isRegistered != true || grp.AccessGranted == false || amRevoked == true)
                        {
                                // Name and description stay read-only for undecided, refused,
                                // password-pending and revoked states.
                                groupName.Enabled = false;
                                groupDescr.Enabled = false;
                        }
                        else
                            groupDescr.Enabled = true;
		    } else {
                        // Creation form: fields reset, session checks and chosen moderator
                        // dropped, type set to normal and password protection off.
                        groupName.Text = "";
			groupDescr.Text = "";
                        RefreshPeerLst.Clear();
                        _moderator = null;
			groupType.SelectedIndex = 0;
			chkPwd.Checked = false;

                        // Load asynchronously
                        MethodInvoker action = () => {
                            // The rights editor is cleared and given a new group's defaults, also
                            // on a separate thread.
                            accessRightUI1.LoadData(null);
                            accessRightUI1.FillRightTab(false);
                        };
                        AsyncHelper.LaunchInNewThread(action);
                    }
                    // Moderator is not modifiable
                    groupType.Enabled = (grp == null);
                    // Type and password protection can be set only while creating a group; a
                    // loaded group shows them read-only.
                    chkPwd.Enabled = (grp == null);

                    // The moderator combo is always disabled after a load; only a change of group
                    // type enables it again.
                    moderatorList.Enabled = false;
                    if (grp != null && grp.HasModerator) {
                        IPeer moderator = grp.GetModerator();
                        moderatorList.SelectedItem = moderator;
                        // Only the moderator or a delegate may change members of a moderated
                        // group; other groups and the creation form keep the list editable.
                        grpInitUsers2.Enabled = (me.Equals(moderator) || grp.IsDelegate(me));
                        // The rights tab follows moderation here, after EnableAccessRight may
                        // already have set it.
                        DisplayRightsTab(true);
                    } else {
                        grpInitUsers2.Enabled = true;
                        moderatorList.SelectedItem = null;
                        DisplayRightsTab(false);
                    }
                    groupName.Select();

                    // The member list is built after its enabled flag is set, because a disabled
                    // list leaves out unchecked peers.
                    LoadPeersInCustomList(grp, grpInitUsers2, l, "SelectionText");

                    // Buttons come last because they read tabPage2.Enabled, set above.
                    DiplayButtons(grp);
                    FormHelper.SetDefaultButton(this, propSaveBtn);
                }
                catch (Exception ex) {
                    // Load errors are only traced, with a gp_fp prefix, and the form may stay
                    // partly filled.
                    Trace.WriteLine(String.Format("gp_fp {0}",ex));
                }
                finally {
                    lock (this) {
                        paneLoading = false;
                    }
                    ResumeLayout();
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread, waiting for it when raised from elsewhere, and refreshes the pane
        /// only when the changed object has the id of the shown object.
        /// </summary>
        void PermissionManager_PermissionChanged(object sender, PermissionManager.PermissionChangedArgs e) {
            MethodInvoker mi = delegate
            {
                if (m_current != null && m_current.Object != null) {
                    // Only objects exposing an id through IFSChangable can match.
                    IFSChangable ifsc = m_current.Object as IFSChangable;
                    if (ifsc != null) {
                        if (ifsc.Id == e.Object.Id)
                            RefreshPane();
                    }
                }
            };
            if (InvokeRequired)
                Invoke(mi);
            else
                mi();
        }
        /// <summary>
        /// Detaches the member-list and permission handlers; removing a newly built delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        public void UnLoadPane() {
            grpInitUsers2.ItemCheck -= grpInitUsers2_ItemChecked;
            PermissionManager.PermissionChanged -= new EventHandler<PermissionManager.PermissionChangedArgs>(PermissionManager_PermissionChanged);
            // Lets the next LoadPane subscribe again.
            permEvent = false;
        }
        /// <summary>
        /// Adds or removes the access-rights page; its Enabled flag records whether it is shown, so
        /// a call with the current value does nothing.
        /// </summary>
        void DisplayRightsTab(bool show) {
            if (tabPage2.Enabled==show) return;
            tabPage2.Enabled = show;
            tabPage2.Visible = show;
            // A re-added page goes to the end, so the rights tab is at index 2 again.
            if (show &&
                !tabControl1.TabPages.Contains(tabPage2))
                tabControl1.TabPages.Add(tabPage2);
            else if (!show) tabControl1.TabPages.Remove(tabPage2);
        }
        #endregion

        #region EventsHandlers

        /// <summary>
        /// Keeps the form in step with the chosen type: the moderator combo is enabled only for
        /// moderated and confidential, and the rights tab and password box follow.
        /// </summary>
        void groupType_SelectedIndexChanged(object sender, EventArgs e) {
            GroupType g = GetSelectGroupType();
            bool current = moderatorList.Enabled;
            // A change that keeps the moderation state, such as moderated to confidential, returns
            // here and leaves the password box as it was.
            if (current == (g != GroupType.NORMAL))
                return;
            moderatorList.Enabled = (g != GroupType.NORMAL);
            // When the combo is newly enabled, the local peer is proposed as moderator.
            if (!current)
                moderatorList.SelectedItem = m_ps.Local;
            // More than two pages means the rights tab is present.
            if (g == GroupType.NORMAL &&
                tabControl1.TabPages.Count > 2) {
                DisplayRightsTab(false);

            }
            else if (g != GroupType.NORMAL &&
                isRegistered == true) {
                // The rights tab is shown again only when registered, which includes the creation
                // form.
                DisplayRightsTab(true);
            }
            chkPwd.Enabled = true;
            chkPwd.Checked = false;
            // Moderated and confidential groups both start with password protection checked;
            // normal starts unchecked.
            if (GetSelectGroupType() == GroupType.CONFIDENTIAL) {
                chkPwd.Checked = true;
            } else if (GetSelectGroupType() == GroupType.MODERATED) {
                chkPwd.Checked = true;
            }
            usersNextBtn.Visible = tabPage2.Enabled;
        }
        /// <summary>
        /// Main button action, chosen by state: create or update, ask to join, accept an invitation
        /// with its password, or enter the password of an accepted group. The accept and password
        /// paths end with OnRefreshGroup; create and update call it themselves on success.
        /// </summary>
        void propSaveBtn_Click(object sender, EventArgs e) {
            bool saved = false;
            IGroup grp = m_current == null ? null : m_current.Object as IGroup;
            // A refused member is reset first: LOCAL flag cleared, own peer removed locally and
            // committed, then the state is re-read so the branches below see the new state.
            if (grp != null && isRegistered == false && amMember == true) {
                grp.Characteristics &= ~GroupCharacteristic.LOCAL;
                grp.DeletePeerLocally(Com.EltaNex.Common.Global.Data.PeerId, false);
                grp.CommitLocally();
                amMember = grp.IsMember(me);
                amRevoked = grp.IsRevoked(me.Id);
                isRegistered = grp.AmRegistered;
            }
            // Creation form, or a registered peer with access: save through CreateOrUpdateGroup.
            if (grp == null || (isRegistered == true && grp.AccessGranted == true))
            {
                CreateOrUpdateGroup();
            }
            else if (isRegistered == null && amMember == false) {
                if (AskJoinGroup != null) AskJoinGroup(this, EventArgs.Empty);
                // done in the UILogic.UIControler.AddPeerInGroup
            }
            else {
                // Accepting an invitation: a protected group's dialog checks the entry against the
                // stored hash, then the logic layer checks it again before registration is
                // confirmed.
                if (isRegistered == null && amMember == true) {
                    // now ask passPhrase if exist.
                    try {
                        bool pwdEntered = false;
                        string password = string.Empty;
                        if (grp.PasswordRequired) {
                            PasswordDialogBox p = new PasswordDialogBox();
                            p.EnablePassLengthChecking = false;
                            p.VerifyPassword = true;
                            p.HashedPassword = grp.Password;
                            p.ShowDialog();
                            if (p.PasswordFound) {
                                pwdEntered = true;
                                password = p.getPass();
                            }
                        }
                        // A group without password is checked with an empty string; a cancelled or
                        // failed dialog confirms nothing.
                        if (pwdEntered || !grp.PasswordRequired) {
                            if (m_gl.PasswordCheck(grp.Id, password)) {
                                grp.ConfirmRegistration(true);
                                isRegistered=grp.AmRegistered;
			        // Marks the accept as done so the password step below is skipped.
			        saved = true;
                            }
			}
                    }
                    catch (Exception exc) {
                        // Errors are shown to the user, and the refresh below still runs.
                        MessageBoxHelper.Get().ShowError(exc);
                    }
                }
                // Registered without access: ask for the password when one is required.
                if (isRegistered == true && !saved) {
                    try {
                        // now ask passPhrase if exist.
                        if (grp.AccessGranted == false && grp.PasswordRequired) {
                            PasswordDialogBox p = new PasswordDialogBox();
                            p.EnablePassLengthChecking = false;
                            p.VerifyPassword = true;
                            p.HashedPassword = grp.Password;
                            p.ShowDialog();
                            if (p.PasswordFound)
                                m_gl.PasswordCheck(grp.Id, p.getPass());
                        }
                        else 
                        {
                            // Also reached when access is not granted but no password is needed;
                            // the check's result is not used here.
                            m_gl.PasswordCheck(grp.Id, null);
                        }
                    }
                    catch (Exception exc) {
                        MessageBoxHelper.Get().ShowError(exc);
                    }
                }
                OnRefreshGroup(grp);
            }
        }
        /// <summary>
        /// Notifies RefreshGroup subscribers, then the group manager, that the group changed; grp
        /// may be a newly created group.
        /// </summary>
        void OnRefreshGroup(IGroup grp) {
            if (RefreshGroup != null)
                RefreshGroup(this, new SEActionEventArgs(grp, false));
            // The manager is reached through a static member, so this refresh runs even with no
            // RefreshGroup subscriber.
            Group.m_manager.GroupRefreshInvoke(grp);
        }
        /// <summary>
        /// On the creation form or for a registered peer, moves to the members tab; while
        /// registration is undecided it refuses the invitation; a refused peer gets no action.
        /// </summary>
        void propRightBtn_Click(object sender, EventArgs e) {
            IGroup grp = m_current == null ? null : m_current.Object as IGroup;
            if (grp == null || isRegistered == true)
                tabControl1.SelectedIndex = 1;
            else if (isRegistered == null) {
                bool subscribe =true;
                //Checking if local peer is moderator
                if(grp.HasModerator) {
                    IPeer _mod = grp.GetModerator();
                    // A moderator refusing its own group is asked to confirm; OK or Yes goes on,
                    // any other answer keeps the invitation.
                    if( _mod!=null && ( _mod.Id == Com.EltaNex.Common.Global.Data.PeerId ) ) {
                        DialogResult dr  = (DialogResult) MessageBoxHelper.Get().ShowMessageBox(this.Handle, "Error.Moderator.RefuseGroup", "se_confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                        subscribe = ( dr == DialogResult.OK || dr == DialogResult.Yes);
                    }
                }
                if(subscribe) {
                    grp.ConfirmRegistration(false);
                    OnRefreshGroup(grp);
                }
            }
        }
        /// <summary>
        /// Maps the type combo index to a group type; -1 and any other index fall back to normal.
        /// </summary>
        GroupType GetSelectGroupType() {
            switch (groupType.SelectedIndex) {
                case 2:
                    return GroupType.CONFIDENTIAL;
                case 1:
                    return GroupType.MODERATED;
                default:
                    return GroupType.NORMAL;
            }
        }
        // this function create or update the groups.
        void CreateOrUpdateGroup() {
            // Any exception inside is shown as an error box and ends the save.
            try {
                // Created up front so its password can be passed to group creation even when the
                // dialog was not shown.
                PasswordDialogBox passDlg = new PasswordDialogBox();
                // The name is validated before any other rule.
                if (StringUtilities.IsValidPathName(groupName.Text) == false) {
                    MessageBoxHelper.Get().ShowError(this.Handle, "Message.group_name_invalid");
                    return;
                }

                if (groupType.SelectedIndex < 0)
                    throw new Exception("Invalid group type!");

                GroupType group_type;
                IGroup grp;
                IPeer moderator = null;

                group_type = GetSelectGroupType();

                // A normal group needs at least one checked peer; moderated types may rely on the
                // moderator added below.
                if (group_type == GroupType.NORMAL && grpInitUsers2.CheckedItems.Count == 0) {
                    MessageBoxHelper.Get().ShowAlert(this.Handle, "cannot_create_group_without_user");
                    return;
                }

                // Checked rows that are not peers are skipped.
                List<IPeer> members = new List<IPeer>(grpInitUsers2.CheckedItems.Count);
                foreach (Object o in grpInitUsers2.CheckedItems) {
                    IPeer lvi = o as IPeer;
                    if (lvi != null)
                        members.Add(lvi);
                }
                // No current object: create a new group.
                if (m_current == null || m_current.Object == null) {
                    // Set for local (invisible) group list
                    List<IGroup> groupList = new List<IGroup>();
                    m_gs.GetGroupsOfPeer(groupList, m_ps.Local);

                    // Ask the user to set an access code if [No security] group type is not selected
                    if (chkPwd.Checked == true) {
                        passDlg.Message = LocalizedString.Get("Message.ForSecurization");
                        DialogResult dlgres = passDlg.ShowDialog();
                        // Cancelling the password dialog of a protected group aborts creation.
                        if (!(dlgres == DialogResult.OK)) {
                            MessageBoxHelper.Get().ShowError(this.Handle, "Message.PwdRequired");
                            return;
                        }
                    }

                    List<IGroup> groupLstTemp = new List<IGroup>();
                    m_gs.GetKnownGroups(groupLstTemp);
                    foreach (IGroup ig in groupLstTemp) {
                        IGroup temp = ig;
                        // Names are compared trimmed and case-insensitive against every known
                        // group: typing " team " when "Team" exists is refused.
                        if (temp.Name.ToUpper() == groupName.Text.Trim().ToUpper()) {
                            MessageBoxHelper.Get().ShowError(this.Handle, "Message.duplicate_groupname");
                            return;
                        }
                    }

                    // Information message if the group contains only the default member
                    if (members.Count == 1) {
                        // Information message if the group contains only the default member
                        if (UILogic.Forms.DialogBox.ShouldAsk("Title.GroupEmpty"))
                            UILogic.Forms.DialogBox.ShowDialog(this, "Title.GroupEmpty", LocalizedString.Get("Message.GroupEmpty"), MessageBoxButtons.OK);
                    }

                    if (group_type != GroupType.NORMAL)
                        moderator = (IPeer)moderatorList.SelectedItem;

                    // The moderator is always made a member.
                    if (moderator!=null && members.Contains(moderator) == false)
                        members.Add(moderator);

                    // Group Creation
                    if (group_type != GroupType.NORMAL) {
                        // If the rights tab was never opened, its lists are filled here the same
                        // way tabControl1_SelectedIndexChanged fills them for a new group.
                        if (accessRightUI1.LstCustomPerm.Count == 0) {
                            accessRightUI1.FillRightTab(false);
                            if (_moderator != null)
                                accessRightUI1.AddMod(_moderator);
                            foreach (IPeer ip in RefreshPeerLst)
                                if (_moderator == null || ip.Id != _moderator.Id)
                                    accessRightUI1.Add(ip);
                        }
                        // Moderated types pass the custom and default permissions; normal groups
                        // are created without them.
                        Assert.IsValid(grp = m_gs.CreateGroupMode(groupName.Text.Trim(), groupDescr.Text, group_type, members, moderator, passDlg.getPass(), chkPwd.Checked, accessRightUI1.LstCustomPerm, accessRightUI1.NewDefaultPerm));
                    }
                    else
                        Assert.IsValid(grp = m_gs.CreateGroup(groupName.Text.Trim(), groupDescr.Text, group_type, members, moderator, passDlg.getPass(), chkPwd.Checked));

                    OnRefreshGroup(grp);

                    // The update path below is skipped after creation.
                    return;
                }
                // Update path: the current object must be a group.
                Assert.IsValid(grp = m_current.Object as IGroup);

                if (grp.HasModerator) {
                    // Rights of moderated groups are saved before name, description and members.
                    accessRightUI1.Save2(grp);
                }

                // this part saves group name and group description
                if (grp.Name != groupName.Text.Trim() || grp.Description != groupDescr.Text) {
                    // A new name is checked against all known groups in the same case-insensitive
                    // way.
                    if (grp.Name != groupName.Text.Trim()) {
                        // Checking if there is already a group with the same name
                        ArrayList KnownGroups = new ArrayList();

                        m_gs.GetKnownGroups(KnownGroups);
                        foreach (Object o in KnownGroups) {
                            IGroup group = (IGroup)o;
                            if (group.Name.ToUpper() == groupName.Text.Trim().ToUpper()) {
                                MessageBoxHelper.Get().ShowError(this.Handle, "Message.duplicate_groupname");

                                return;
                            }
                        }
                        grp.Name = groupName.Text.Trim();
                    }
                    grp.Description = groupDescr.Text;
                    // One commit covers both name and description.
                    grp.CommitChanges();
                }

                foreach (IPeer m in members) {
                    // A revoked checked peer other than the local peer can be restored after
                    // confirmation and a message; cancelling the message dialog ends the whole
                    // save without the final refresh.
                    if (grp.IsRevoked(m.Id) && m != m_ps.Local) {

                        if (MessageBoxHelper.Get().AskConfirm(this.Handle, "unrevoke_confirm_msg", m.Name, grp.Name) != DialogResult.Yes)
                            continue;

                        // see if membership procedures need a request message
                        using (MessageEditor me = new MessageEditor()) {
                            // Inside this block me is the message editor, not the local peer
                            // field.
                            me.DefaultMessage = LocalizedString.Get("default_msg");
                            if (me.ShowDialog(this) != DialogResult.OK)
                                return;
                            grp.Unrevoke(m, me.Message);
                        }
                    }
                    else if (grp.IsRevoked(m.Id) && m == m_ps.Local) {
                        // The local peer cannot lift its own revocation and is skipped.
                        MessageBoxHelper.Get().ShowError(this.Handle, "cannot_unrevoke_yourself");
                        continue;
                    }
                    // see if membership procedures need a request message
                    if (!grp.IsMember(m))
                        grp.Join(m, LocalizedString.Get("default_msg"), false);
                }
                // Reached only when every checked peer was handled without an abort.
                OnRefreshGroup(grp);
            }
            catch (Exception err) {
                MessageBoxHelper.Get().ShowError(err);
            }
        }

        // Displaying the Find Assistant Pane
        void findUsrBtn_Click(object sender, EventArgs e) {
            try {
                // Nothing happens without a subscriber; with one, the flag makes the next LoadPane
                // keep the form, so entries survive the trip to the find pane.
                if (GotoPane != null) {
                    stateSaved = true; // avoid refreshing the current pane
                    GotoPane(PageTab.Group, PageTab.Find);
                }
            }
            catch (Exception ex) {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Mirrors user checks into RefreshPeerLst: a check adds the peer once, an uncheck removes
        /// it from the list and from the rights editor; Indeterminate changes are ignored.
        /// </summary>
        void grpInitUsers2_ItemChecked(object sender, UserListItemCheckedArgs e) {
            IPeer p = grpInitUsers2.Items[e.Index] as IPeer;
            if (p != null) {
                if (e.NewValue == CheckState.Checked) {
                    if (!RefreshPeerLst.Contains((IPeer)grpInitUsers2.Items[e.Index]))
                        RefreshPeerLst.Add((IPeer)grpInitUsers2.Items[e.Index]);
                }
                else if (e.NewValue == CheckState.Unchecked) {
                    accessRightUI1.Remove(p);
                    RefreshPeerLst.Remove(p);
                }
            }
        }
        /// <summary>
        /// The rights editor's modify action saves through the main button path, with the editor as
        /// sender.
        /// </summary>
        private void accessRightUI1_Modify(object sender, EventArgs e) {
            propSaveBtn_Click(accessRightUI1, new EventArgs());
        }
        /// <summary>
        /// Back from the rights editor goes to the members tab.
        /// </summary>
        private void accessRightUI1_Back(object sender, EventArgs e) {
            tabControl1.SelectedIndex = 1;
        }
        /// <summary>
        /// Also wired to the combo's EnabledChanged. Moves the moderator mark in the member list:
        /// the previous moderator's row is unchecked, the new one set Indeterminate, and the local
        /// peer re-checked unless it is the moderator.
        /// </summary>
        void moderatorList_SelectedIndexChanged(object sender, EventArgs e) {
            try {
                int item = -1;
                // removing the old moderator if he is in the list
                if (_moderator != null)
                    item = grpInitUsers2.Items.IndexOf(_moderator);

                // If the group is not finalized yet, we keep a list of moderators
                if (m_current != null && GetSelectGroupType() != GroupType.NORMAL) {
                    // Every checked peer is also handed to the rights editor here.
                    _moderator = (IPeer)moderatorList.SelectedItem;
                    foreach (IPeer p in grpInitUsers2.CheckedItems) {
                        accessRightUI1.Add(p);
                    }
                    if (_moderator != null) {
                        int posMod = grpInitUsers2.Items.IndexOf(_moderator);
                        if (posMod >= 0) {
                            grpInitUsers2.SetItemCheckState(posMod, CheckState.Indeterminate);
                        }
                    }
                } else
                    _moderator = null;
                // The previous moderator's row, found before _moderator changed, is unchecked.
                if (item >= 0)
                    grpInitUsers2.SetItemCheckState(item, CheckState.Unchecked);
                item = grpInitUsers2.Items.IndexOf(me);
                // The local peer is re-checked unless it is the moderator or already marked
                // Indeterminate.
                if (item >= 0 && !me.Equals(_moderator)
                    && grpInitUsers2.GetItemCheckState(item) != CheckState.Indeterminate) {

                    grpInitUsers2.SetItemCheckState(item, CheckState.Checked);
                }
            }
            catch (Exception ex) {
                // Errors are only traced, with an ml_sic prefix.
                Trace.WriteLine("ml_sic: " + ex);
            }
        }
        /// <summary>
        /// Opening the rights tab refills the editor with the peers checked this session; for a new
        /// group the chosen moderator is added through AddMod first and skipped among the others.
        /// </summary>
        void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (tabControl1.SelectedIndex == 2) {
                accessRightUI1.ActivateDefaultButton();
                if (m_current != null && m_current.Object != null) {
                    accessRightUI1.FillRightTab(true);
                    foreach(IPeer p in RefreshPeerLst){
                        accessRightUI1.Add(p);
                    }
                }
                else {
                    accessRightUI1.FillRightTab(false);
                    if (_moderator != null)
                        accessRightUI1.AddMod(_moderator);
                    foreach (IPeer p in RefreshPeerLst)
                        if (p != null && !p.Equals(_moderator))
                            accessRightUI1.Add(p);
                }
            }
            else if (tabControl1.SelectedIndex == 0) {
                // Back on properties, the main button becomes the default button again.
                FormHelper.SetDefaultButton(this, propSaveBtn);
            }
        }
        private void propsBtn_Click(object sender, EventArgs e) {
            tabControl1.SelectedIndex = 0;
        }
        private void rightsBtn_Click(object sender, EventArgs e) {
            tabControl1.SelectedIndex = 2;
        }
        /// <summary>
        /// The members tab's save button does exactly what the main button does.
        /// </summary>
        private void usersSaveBtn_Click(object sender, EventArgs e) {
            propSaveBtn_Click(sender,e);
        }
        #endregion

        private void accessRightUI1_Load(object sender, EventArgs e) {

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Disposes the designer components; the base class disposes the child controls.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent() {
            this.panel = new Com.EltaNex.Common.UI.PanelWithMessage();
            this.tabControl1 = new CustomUIControls.MultiPageTabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.propRightBtn = new System.Windows.Forms.Button();
            this.propSaveBtn = new System.Windows.Forms.Button();
            this.moderatorList = new System.Windows.Forms.ComboBox();
            this.groupModLbl = new System.Windows.Forms.Label();
            this.groupType = new System.Windows.Forms.ComboBox();
            this.groupNameLbl = new System.Windows.Forms.Label();
            this.groupDescr = new System.Windows.Forms.TextBox();
            this.groupName = new System.Windows.Forms.TextBox();
            this.groupDescLbl = new System.Windows.Forms.Label();
            this.groupTypeLbl = new System.Windows.Forms.Label();
            this.chkPwd = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.grpInitUsers2 = new Com.EltaNex.Common.UI.UsersListControl();
            this.usersSaveBtn = new System.Windows.Forms.Button();
            this.usersNextBtn = new System.Windows.Forms.Button();
            this.usersBackBtn = new System.Windows.Forms.Button();
            this.groupMembersLbl = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.accessRightUI1 = new UILogic.Permissions.AccessRightUI();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.BackColor = System.Drawing.Color.White;
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.ImageList = null;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.MessageShown = false;
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(480, 394);
            this.panel.TabIndex = 0;
            this.panel.Controls.Add(this.tabControl1);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(480, 394);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.White;
            this.tabPage1.Controls.Add(this.propRightBtn);
            this.tabPage1.Controls.Add(this.propSaveBtn);
            this.tabPage1.Controls.Add(this.moderatorList);
            this.tabPage1.Controls.Add(this.groupModLbl);
            this.tabPage1.Controls.Add(this.groupType);
            this.tabPage1.Controls.Add(this.groupNameLbl);
            this.tabPage1.Controls.Add(this.groupDescr);
            this.tabPage1.Controls.Add(this.groupName);
            this.tabPage1.Controls.Add(this.groupDescLbl);
            this.tabPage1.Controls.Add(this.groupTypeLbl);
            this.tabPage1.Controls.Add(this.chkPwd);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(472, 368);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Title.General_Properties";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // propRightBtn
            // 
            this.propRightBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.propRightBtn.BackColor = System.Drawing.SystemColors.Control;
            this.propRightBtn.Location = new System.Drawing.Point(322, 335);
            this.propRightBtn.Name = "propRightBtn";
            this.propRightBtn.Size = new System.Drawing.Size(140, 24);
            this.propRightBtn.TabIndex = 6;
            this.propRightBtn.Text = "Button.Users";
            this.propRightBtn.UseVisualStyleBackColor = true;
            this.propRightBtn.Click += new System.EventHandler(this.propRightBtn_Click);
            // 
            // propSaveBtn
            // 
            this.propSaveBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.propSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.propSaveBtn.Location = new System.Drawing.Point(164, 335);
            this.propSaveBtn.Name = "propSaveBtn";
            this.propSaveBtn.Size = new System.Drawing.Size(140, 24);
            this.propSaveBtn.TabIndex = 5;
            this.propSaveBtn.Text = "OK";
            this.propSaveBtn.UseVisualStyleBackColor = true;
            this.propSaveBtn.Click += new System.EventHandler(this.propSaveBtn_Click);
            // 
            // moderatorList
            // 
            this.moderatorList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.moderatorList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.moderatorList.Location = new System.Drawing.Point(75, 195);
            this.moderatorList.Name = "moderatorList";
            this.moderatorList.Size = new System.Drawing.Size(303, 21);
            this.moderatorList.TabIndex = 3;
            this.moderatorList.EnabledChanged += new System.EventHandler(this.moderatorList_SelectedIndexChanged);
            this.moderatorList.SelectedIndexChanged += new System.EventHandler(this.moderatorList_SelectedIndexChanged);
            // 
            // groupModLbl
            // 
            this.groupModLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupModLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupModLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupModLbl.Location = new System.Drawing.Point(39, 173);
            this.groupModLbl.Name = "groupModLbl";
            this.groupModLbl.Size = new System.Drawing.Size(339, 21);
            this.groupModLbl.TabIndex = 19;
            this.groupModLbl.Text = "Label.Moderator";
            this.groupModLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupType
            // 
            this.groupType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.groupType.Items.AddRange(new object[] {
            "Label.Normal",
            "Label.Moderated",
            "Label.Confidential"});
            this.groupType.Location = new System.Drawing.Point(75, 145);
            this.groupType.Name = "groupType";
            this.groupType.Size = new System.Drawing.Size(303, 21);
            this.groupType.TabIndex = 2;
            this.groupType.SelectedIndexChanged += new System.EventHandler(this.groupType_SelectedIndexChanged);
            // 
            // groupNameLbl
            // 
            this.groupNameLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupNameLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupNameLbl.Location = new System.Drawing.Point(39, 23);
            this.groupNameLbl.Name = "groupNameLbl";
            this.groupNameLbl.Size = new System.Drawing.Size(339, 21);
            this.groupNameLbl.TabIndex = 1;
            this.groupNameLbl.Text = "Label.GroupName";
            this.groupNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupDescr
            // 
            this.groupDescr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupDescr.Location = new System.Drawing.Point(75, 95);
            this.groupDescr.Name = "groupDescr";
            this.groupDescr.Size = new System.Drawing.Size(303, 20);
            this.groupDescr.TabIndex = 1;
            // 
            // groupName
            // 
            this.groupName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupName.Location = new System.Drawing.Point(75, 45);
            this.groupName.Name = "groupName";
            this.groupName.Size = new System.Drawing.Size(303, 20);
            this.groupName.TabIndex = 0;
            // 
            // groupDescLbl
            // 
            this.groupDescLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupDescLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupDescLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupDescLbl.Location = new System.Drawing.Point(39, 73);
            this.groupDescLbl.Name = "groupDescLbl";
            this.groupDescLbl.Size = new System.Drawing.Size(339, 21);
            this.groupDescLbl.TabIndex = 14;
            this.groupDescLbl.Text = "Label.GroupDesc";
            this.groupDescLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupTypeLbl
            // 
            this.groupTypeLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupTypeLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupTypeLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupTypeLbl.Location = new System.Drawing.Point(39, 123);
            this.groupTypeLbl.Name = "groupTypeLbl";
            this.groupTypeLbl.Size = new System.Drawing.Size(339, 21);
            this.groupTypeLbl.TabIndex = 16;
            this.groupTypeLbl.Text = "Label.GroupType";
            this.groupTypeLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkPwd
            // 
            this.chkPwd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chkPwd.BackColor = System.Drawing.Color.Transparent;
            this.chkPwd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkPwd.Location = new System.Drawing.Point(42, 245);
            this.chkPwd.Name = "chkPwd";
            this.chkPwd.Size = new System.Drawing.Size(336, 23);
            this.chkPwd.TabIndex = 4;
            this.chkPwd.Text = "Label.Securization";
            this.chkPwd.UseVisualStyleBackColor = false;
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.Color.White;
            this.tabPage3.Controls.Add(this.label1);
            this.tabPage3.Controls.Add(this.grpInitUsers2);
            this.tabPage3.Controls.Add(this.usersSaveBtn);
            this.tabPage3.Controls.Add(this.usersNextBtn);
            this.tabPage3.Controls.Add(this.usersBackBtn);
            this.tabPage3.Controls.Add(this.groupMembersLbl);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(472, 368);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Title.Users";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(3, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(459, 38);
            this.label1.TabIndex = 27;
            this.label1.Text = "Label.ContactGroup";
            // 
            // grpInitUsers2
            // 
            this.grpInitUsers2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.grpInitUsers2.EnableChangesRaising = false;
            this.grpInitUsers2.Location = new System.Drawing.Point(6, 72);
            this.grpInitUsers2.Name = "grpInitUsers2";
            this.grpInitUsers2.Size = new System.Drawing.Size(456, 253);
            this.grpInitUsers2.TabIndex = 26;
            // 
            // usersSaveBtn
            // 
            this.usersSaveBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.usersSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.usersSaveBtn.Location = new System.Drawing.Point(164, 335);
            this.usersSaveBtn.Name = "usersSaveBtn";
            this.usersSaveBtn.Size = new System.Drawing.Size(140, 24);
            this.usersSaveBtn.TabIndex = 25;
            this.usersSaveBtn.Text = "Button.Save";
            this.usersSaveBtn.UseVisualStyleBackColor = true;
            this.usersSaveBtn.Click += new System.EventHandler(this.usersSaveBtn_Click);
            // 
            // usersNextBtn
            // 
            this.usersNextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.usersNextBtn.BackColor = System.Drawing.SystemColors.Control;
            this.usersNextBtn.Location = new System.Drawing.Point(322, 335);
            this.usersNextBtn.Name = "usersNextBtn";
            this.usersNextBtn.Size = new System.Drawing.Size(140, 24);
            this.usersNextBtn.TabIndex = 2;
            this.usersNextBtn.Text = "Button.Rights";
            this.usersNextBtn.UseVisualStyleBackColor = true;
            this.usersNextBtn.Click += new System.EventHandler(this.rightsBtn_Click);
            // 
            // usersBackBtn
            // 
            this.usersBackBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.usersBackBtn.BackColor = System.Drawing.SystemColors.Control;
            this.usersBackBtn.Location = new System.Drawing.Point(6, 335);
            this.usersBackBtn.Name = "usersBackBtn";
            this.usersBackBtn.Size = new System.Drawing.Size(140, 24);
            this.usersBackBtn.TabIndex = 3;
            this.usersBackBtn.Text = "Button.Properties";
            this.usersBackBtn.UseVisualStyleBackColor = true;
            this.usersBackBtn.Click += new System.EventHandler(this.propsBtn_Click);
            // 
            // groupMembersLbl
            // 
            this.groupMembersLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupMembersLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupMembersLbl.Location = new System.Drawing.Point(3, 48);
            this.groupMembersLbl.Name = "groupMembersLbl";
            this.groupMembersLbl.Size = new System.Drawing.Size(420, 21);
            this.groupMembersLbl.TabIndex = 24;
            this.groupMembersLbl.Text = "Label.Members";
            this.groupMembersLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.White;
            this.tabPage2.Controls.Add(this.accessRightUI1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(472, 368);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Title.Access_Rights";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // accessRightUI1
            // 
            this.accessRightUI1.BackColor = System.Drawing.Color.White;
            this.accessRightUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accessRightUI1.Enable = true;
            this.accessRightUI1.Location = new System.Drawing.Point(0, 0);
            this.accessRightUI1.Margin = new System.Windows.Forms.Padding(0);
            this.accessRightUI1.Name = "accessRightUI1";
            this.accessRightUI1.Size = new System.Drawing.Size(472, 368);
            this.accessRightUI1.TabIndex = 0;
            this.accessRightUI1.Load += new System.EventHandler(this.accessRightUI1_Load);
            this.accessRightUI1.Modify += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Modify);
            this.accessRightUI1.Back += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Back);
            // 
            // GroupPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "GroupPane";
            this.Size = new System.Drawing.Size(480, 394);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
