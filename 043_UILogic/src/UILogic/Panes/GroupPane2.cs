/*
 * Shows one group, or a blank form for a new group, on three tabs: properties, members and access
 * rights. It then either creates the group, updates it, or handles the local peer's join, refusal
 * or password step. InitPane must run first to supply the peer service, group service and group
 * logic. LoadPane then reads CurrentGroup and derives amMember, amRevoked and isRegistered.
 * DisplayPanes and DiplayButtons turn those flags into the panel message, tab mode and button
 * captions. Button clicks go through propSaveBtn_Click or propRightBtn_Click and end by raising
 * RefreshGroup, so the container can reload the pane. RefreshPeerLst carries the peers checked on
 * the users tab over to the rights tab.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using System.Collections.Generic;
using UILogic.Forms;
using Com.EltaNex.UI;
using Com.EltaNex.Common.UI;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.ToolBox;
using System.Diagnostics;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common;
using Global = Com.EltaNex.Common.Global;
using Com.EltaNex.Common.VirtualSpaceService;
using UILogic.Permissions;
using SEInterfaces;

namespace UILogic.Panes
{
    /// <summary>
    /// Pane of group.
    /// </summary>
    public class GroupPane2 : UserControl
    {
        /// <summary>
        /// Local peer, reassigned from m_ps.Local on each full LoadPane; membership, moderator,
        /// delegate and permission checks all test against it, so it must be set before
        /// DisplayPanes runs.
        /// </summary>
        private IPeer me;

        /// <summary>
        /// Set once LoadPane has subscribed to PermissionManager.PermissionChanged, so later
        /// LoadPane calls do not subscribe again; UnLoadPane clears it so the next load subscribes
        /// afresh.
        /// </summary>
        private bool permEvent = false;

        /// <summary>
        /// Peers added on the tabProperties, we use this list in order to not add it to the tabRights
        /// </summary>
        private readonly List<IPeer> RefreshPeerLst = new List<IPeer>();

        /// <summary>
        /// Peer currently chosen in moderatorList for a non-Language type; null for Language groups
        /// and after a blank-form load. It drives the default rights built at creation and the
        /// moderator's check state in the users list.
        /// </summary>
        private IPeer _moderator = null;

        //Am I member of the current group?
        private bool amMember = false;
        /// <summary>
        /// Starts true and is recomputed by every full LoadPane; while true, DisplayPanes shows the
        /// tooltip message in simple mode and DiplayButtons falls through to hiding both buttons.
        /// </summary>
        private bool amRevoked = true;

        /// <summary>
        /// Curent group will appear on the tabProperties
        /// </summary>
        private IGroup currentGroup = null;

        //Am I registered in the current group?
        private bool? isRegistered = null;
        /// <summary>
        /// Group logic; its PasswordCheck validates the group password during registration and
        /// access.
        /// </summary>
        private SEInterfaces.UILogic.IGroupLogic m_gl = null;

        private IGroupService m_gs = null;
        private IPeerService m_ps = null;
        /// <summary>
        /// When true, the next LoadPane consumes it by resetting it to false and skips the whole
        /// reload; the CurrentGroup setter and ClearSavedState clear it so the next load rebuilds.
        /// </summary>
        private bool stateSaved = false;
        /// <summary>
        /// Raised under a lock on this instance for the span in which LoadPane rebuilds the
        /// controls, and lowered in its finally block.
        /// </summary>
        private bool paneLoading = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Backing delegate for RefreshGroup; OnRefreshGroup invokes it with the affected group
        /// after any create, update, registration or refusal.
        /// </summary>
        private SERefreshEventHandler refreshGroupHandler;

        /// <summary>
        /// Raised for the container in order to refresh.
        /// </summary>
        public event SERefreshEventHandler RefreshGroup
        {
            add { refreshGroupHandler += value; }
            remove { refreshGroupHandler -= value; }
        }

        /// <summary>
        /// Backing delegate for AskJoinGroup, raised from propSaveBtn_Click when the local peer is
        /// neither registered nor a member, so the container performs the join.
        /// </summary>
        private System.EventHandler askJoinGroupHandler;

        /// <summary>
        /// Raised for the container in order to join the group.
        /// </summary>
        public event System.EventHandler AskJoinGroup
        {
            add { askJoinGroupHandler += value; }
            remove { askJoinGroupHandler -= value; }
        }

        /// <summary>
        /// InitializeComponent must run first because every control used below is created there.
        /// </summary>
        public GroupPane2()
        {
            InitializeComponent();
            ImageHelper.SetImageToButton(usersBackBtn, ZalteVanImageIndex.eArrowLeftBack, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(usersNextBtn, ZalteVanImageIndex.eArrowRightNext, ContentAlignment.MiddleRight);
            ImageHelper.SetImageToButton(usersSaveBtn, ZalteVanImageIndex.eSave, ContentAlignment.MiddleLeft);
            // Replaces each resource key in groupType with its localized text in place, keeping
            // item order. GetSelectGroupType and LoadPane rely on that order: index 0 is Language,
            // 1 is Moderated and 2 is Confidential.
            for (int i = 0; i < groupType.Items.Count; i++)
                groupType.Items[i] = LocalizedString.Get((string)groupType.Items[i]);
            panel.ImageList = ImageHelper.GetCommonImageList();
            LocalizedString.LocalizeComponents(this);
        }

        /// <summary>
        /// A null message hides the panel banner; any other text is treated as a localization key.
        /// </summary>
        public void ShowMessage(string msg)
        {
            if (msg == null)
                panel.HideMessage();
            else
                panel.ShowMessage(LocalizedString.Get(msg), 75, 14);
        }

        public IGroup CurrentGroup
        {
            get { return currentGroup; }
            set
            {
                // IGroup is an interface, so == here is reference equality; assigning a different
                // group object clears stateSaved so the next LoadPane rebuilds instead of
                // skipping.
                if (!(currentGroup == value)) stateSaved = false;
                currentGroup = value;
            }
        }

        /// <summary>
        /// Must be called before RefreshPane or LoadPane, both of which dereference m_ps; it also
        /// hands the peer and group services to the users list.
        /// </summary>
        public void InitPane(IPeerService ps, IGroupService gs, SEInterfaces.UILogic.IGroupLogic gl)
        {
            m_ps = ps;
            m_gs = gs;
            m_gl = gl;
            grpInitUsers2.Init(m_ps, m_gs);
            FormHelper.SetDefaultButton(this, propSaveBtn);
        }

        /// <summary>
        /// Forces the next LoadPane to rebuild even if a saved state was flagged.
        /// </summary>
        public void ClearSavedState()
        {
            stateSaved = false;
        }

        /// <summary>
        /// Fills the moderator combo and users list with known peers and no group, then LoadPane
        /// rebuilds both for CurrentGroup unless stateSaved makes it skip. With no group,
        /// LoadPeersInCustomList keeps only online peers and the local peer.
        /// </summary>
        public void RefreshPane()
        {
            List<IPeer> lLst = m_ps.GetKnownPeers();
            loadPeersInComBox(null, moderatorList, lLst, "SelectionText");
            LoadPeersInCustomList(null, grpInitUsers2, lLst, "SelectionText");
            LoadPane();
        }

        /// <summary>
        /// tabRights.Enabled is the record of whether the page is shown, so a repeated call with
        /// the same value returns at once. Hiding removes the page from tabControl1. Showing
        /// appends it at the end, which keeps it third behind properties and users, so the TabIndex
        /// values 0, 1 and 2 still match the page order.
        /// </summary>
        private void DisplayRightsTab(bool show)
        {
            if (tabRights.Enabled == show)
                return;
            tabRights.Enabled = show;
            tabRights.Visible = show;
            if (show && !tabControl1.TabPages.Contains(tabRights))
                tabControl1.TabPages.Add(tabRights);
            else if (!show)
                tabControl1.TabPages.Remove(tabRights);
        }

        public int SelectedIndex
        {
            get { return tabControl1.SelectedIndex; }
            set { tabControl1.SelectedIndex = value; }
        }

        /// <summary>
        /// With no group, every properties control and the rights editor are unlocked for creation.
        /// Otherwise the rights tab is hidden when registration is unknown or the group is
        /// Language, and is otherwise shown only if the group has a moderator. The local peer's
        /// permission on the group decides editing: ManageObject, moderator or delegate enables the
        /// rights editor, and lacking ModifyObject locks the properties fields.
        /// </summary>
        private void EnableAccessRight(IGroup grp)
        {
            if (grp != null)
            {
                if ((!isRegistered.HasValue) || grp.Type == GroupType.Language)
                {
                    DisplayRightsTab(false);
                }
                else
                {
                    Permission p = PermissionManager.GetPermission(grp.Id, me.Id);
                    if (!grp.HasModerator)
                        DisplayRightsTab(false);
                    if (grp.HasModerator)
                        DisplayRightsTab(true);
                    accessRightUI1.Enable = p.hasPerm(RightEnum.ManageObject) || grp.IsModerator(me) || grp.IsDelegate(me);
                    // Language groups were already sent to the other branch, so here the lock
                    // depends only on ModifyObject; propRightBtn stays usable so the user can
                    // still move to the users tab or refuse.
                    if (grp.Type != GroupType.Language && !p.hasPerm(RightEnum.ModifyObject))
                    {
                        foreach (Control c in tabProperties.Controls)
                        {
                            if (c != propRightBtn)
                                c.Enabled = false;
                        }
                    }
                    else
                    {
                        foreach (Control c in tabProperties.Controls)
                        {
                            c.Enabled = true;
                        }
                    }
                    if (grp.Type != GroupType.Language && !grp.IsDelegate(me) && !grp.IsModerator(me))
                    {
                        // LoadPane reassigns grpInitUsers2.Enabled after DisplayPanes returns, so
                        // this value holds only until then.
                        grpInitUsers2.Enabled = false;
                    }
                }
            }
            else
            {
                accessRightUI1.Enable = true;
                tabProperties.Enabled = true;
                foreach (Control c in tabProperties.Controls)
                {
                    c.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Chooses the tab mode and banner from the cached flags. A null isRegistered means the
        /// local peer's registration is not yet decided. Full tabs appear only when registered,
        /// access is granted and the peer is not revoked. Every other state keeps simple mode with
        /// the group tooltip as banner. Layout is suspended for the batch of changes and resumed in
        /// finally, even if a group call throws.
        /// </summary>
        private void DisplayPanes(IGroup grp)
        {
            panel.SuspendLayout();
            tabControl1.SuspendLayout();
            try
            {
                EnableAccessRight(grp);
                string tips = string.Empty;
                if (grp != null)
                {
                    tips = grp.ToolTip;
                }
                if (grp == null)
                {
                    tabControl1.SimpleMode = true;
                    panel.HideMessage();
                }
                else if (!isRegistered.HasValue && !amRevoked)
                {
                    tabControl1.SimpleMode = true;
                    if (amMember)
                    {
                        panel.ShowMessage(tips, 60, 15);
                    }
                    else if (grp.AmLeft || (grp.Characteristics & GroupCharacteristic.AutoJoin) == GroupCharacteristic.AutoJoin)
                    {
                        panel.ShowMessage(tips, 14);
                    }
                    else
                    {
                        panel.HideMessage();
                    }
                }
                else if (isRegistered.GetValueOrDefault() && isRegistered.HasValue && !grp.AccessGranted && !amRevoked)
                {
                    tabControl1.SimpleMode = true;
                    panel.ShowMessage(tips, 25, 14);
                }
                else if (isRegistered.GetValueOrDefault() && isRegistered.HasValue && grp.AccessGranted && !amRevoked)
                {
                    tabControl1.SimpleMode = false;
                    panel.HideMessage();
                }
                else if (!isRegistered.GetValueOrDefault() && isRegistered.HasValue)
                {
                    propSaveBtn.Visible = false;
                    propRightBtn.Visible = false;
                    tabControl1.SimpleMode = true;
                    panel.ShowMessage(tips, 25, 14);
                }
                else if (amRevoked)
                {
                    tabControl1.SimpleMode = true;
                    panel.ShowMessage(tips, 25, 14);
                }
            }
            finally
            {
                panel.ResumeLayout();
                tabControl1.ResumeLayout();
            }
        }

        /// <summary>
        /// Sets both properties-tab buttons to match the same cached flags DisplayPanes uses, in
        /// the same order of cases. Creation gives Users navigation, a pending invitation gives
        /// Agree and No, and a non-member gives Join. A registered peer without access gives Enter
        /// Password, a registered peer with access gives Save and Users, and a refused member gives
        /// Join again. The users-tab buttons are then made to follow.
        /// </summary>
        private void DiplayButtons(IGroup grp)
        {
            if (grp == null)
            {
                propSaveBtn.Enabled = true;
                propSaveBtn.Visible = false;
                propRightBtn.Visible = true;
                propRightBtn.Enabled = true;
                propRightBtn.Text = LocalizedString.Get("Button.Users");
                ImageHelper.SetImageToButton(propRightBtn, ZalteVanImageIndex.eArrowRightNext, ContentAlignment.MiddleRight);
                groupName.Focus();
                groupName.Select();
            }
            else if (!isRegistered.HasValue && amMember)
            {
                propSaveBtn.Enabled = true;
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Button.Agree");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.eValidate, ContentAlignment.MiddleLeft);

                propRightBtn.Enabled = true;
                propRightBtn.Visible = true;
                propRightBtn.Text = LocalizedString.Get("Button.No");
                ImageHelper.SetImageToButton(propRightBtn, ZalteVanImageIndex.eCancel, ContentAlignment.MiddleLeft);

                // Enabled was set true just above, so the save button always takes focus here.
                if (propSaveBtn.Enabled)
                    propSaveBtn.Select();
            }
            else if (!isRegistered.HasValue && !amMember && !amRevoked)
            {
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Menu.JoinGrp");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.eValidate, ContentAlignment.MiddleLeft);
                propRightBtn.Visible = false;
                // Focus is decided on the Enabled value left from earlier state, before the
                // AutoJoin test below changes it; an auto-join group leaves Join disabled.
                if (propSaveBtn.Enabled)
                    propSaveBtn.Select();

                if ((grp.Characteristics & GroupCharacteristic.AutoJoin) == GroupCharacteristic.AutoJoin)
                    propSaveBtn.Enabled = false;
                else
                    propSaveBtn.Enabled = true;
            }
            else if (isRegistered.GetValueOrDefault() && isRegistered.HasValue
                && !grp.AccessGranted && !amRevoked)
            {
                propSaveBtn.Enabled = true;
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Button.EnterPassword");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.eKeyPassword, ContentAlignment.MiddleLeft);
                propRightBtn.Visible = false;
                if (propSaveBtn.Enabled)
                    propSaveBtn.Select();
            }
            else if (isRegistered.GetValueOrDefault()
                && isRegistered.HasValue
                && grp.AccessGranted && !amRevoked)
            {
                // Saving is open to anyone in a Language group but only to the moderator or a
                // delegate otherwise; the description box follows the same rule.
                propSaveBtn.Enabled = grp.Type == GroupType.Language || (grp.IsDelegate(me) || grp.IsModerator(me));
                propSaveBtn.Visible = true;
                propSaveBtn.Text = LocalizedString.Get("Button.Save");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.eSave, ContentAlignment.MiddleLeft);
                propRightBtn.Visible = true;
                propRightBtn.Enabled = true;
                propRightBtn.Text = LocalizedString.Get("Button.Users");
                ImageHelper.SetImageToButton(propRightBtn, ZalteVanImageIndex.eArrowRightNext, ContentAlignment.MiddleRight);
                groupDescr.Enabled = propSaveBtn.Enabled;
                if (groupName.Enabled)
                    groupName.Select();
            }
            else if (!isRegistered.GetValueOrDefault() &&
                isRegistered.HasValue && amMember)
            {
                propRightBtn.Visible = false;
                propSaveBtn.Visible = true;
                propSaveBtn.Enabled = true;
                propSaveBtn.Text = LocalizedString.Get("Menu.JoinGrp");
                ImageHelper.SetImageToButton(propSaveBtn, ZalteVanImageIndex.eValidate, ContentAlignment.MiddleLeft);
                if (propSaveBtn.Enabled)
                    propSaveBtn.Select();

                // A group carrying the Revoked characteristic keeps the Join button visible but
                // disabled.
                if ((grp.Characteristics & GroupCharacteristic.Revoked) == GroupCharacteristic.Revoked)
                    propSaveBtn.Enabled = false;
            }
            else
            {
                propSaveBtn.Visible = false;
                propRightBtn.Visible = false;
            }
            // Users-tab buttons mirror the properties tab: Next is shown only while the rights tab
            // is present, and that tab's Save follows propSaveBtn.Enabled.
            usersNextBtn.Visible = tabRights.Enabled;
            usersSaveBtn.Enabled = propSaveBtn.Enabled;
        }

        /// <summary>
        /// Load Peer in an UsersListControl
        /// </summary>
        /// <param name="current"></param>
        /// <param name="ulc">UsersListControl</param>
        /// <param name="_l">list of IPeer</param>
        /// <param name="_displayMember">title of control</param>
        private void LoadPeersInCustomList(IGroup current, UsersListControl ulc, IEnumerable<IPeer> _l, string _displayMember)
        {
            // Rebuilds the list from scratch on each call. With no group, only online peers and
            // the local peer are kept. With a group, members are kept regardless of presence,
            // while non-members must be online or local. A disabled list receives only peers whose
            // state is not Unchecked, so LoadPane must set Enabled before calling this.
            Assert.Argument(ulc, "UsersListControl");
            Assert.True(StringUtilities.IsValid(_displayMember));
            ulc.Clear();
            if (_l != null)
            {
                foreach (IPeer p in _l)
                {
                    // Null entries in the peer list are skipped.
                    if (p == null) { }
                    else
                    {
                        if ((current == null) && ((p.Characteristics & PeerCharacteristic.KnownOnline) != PeerCharacteristic.KnownOnline) && p.Id != Global.Data.PeerId)
                            continue;
                        if (((current != null) && (!current.IsMember(p))) && (p.Characteristics & PeerCharacteristic.KnownOnline) != PeerCharacteristic.KnownOnline && (p.Id != Global.Data.PeerId))
                        {
                            continue;
                        }
                        // Rank written as the prefix of the item's second tag: 0 moderator, 1
                        // delegate, 2 member or peer with a registration answer, 3 anyone else.
                        // For example, a moderator is tagged "0" followed by its name.
                        int typeMember = 3;


                        bool? registered = null;
                        if (current != null)
                            registered = current.IsRegistered(p.Id);

                        CheckState state;
                        // Check state: a non-deleted member or the moderator is Checked; a deleted
                        // member whose registration is refused is Indeterminate; a peer already in
                        // RefreshPeerLst, or the local peer on a blank form, is Checked; everyone
                        // else is Unchecked.
                        if (current != null && !current.IsDeletedMember(p) && (current.IsMember(p) || (current.HasModerator && p.Equals(current.GetModerator()))))
                            state = CheckState.Checked;
                        else if (current != null && registered.HasValue && !registered.Value && current.IsDeletedMember(p))             // indeterminate
                            state = CheckState.Indeterminate;
                        else if (RefreshPeerLst.Contains(p) || (current == null && p == me)) // local peer in group creation
                            state = CheckState.Checked;
                        else
                            state = CheckState.Unchecked;

                        if (ulc.Enabled || state != CheckState.Unchecked)
                        {
                            // Existing members, the moderator, delegates, peers with a
                            // registration answer and the local peer get a locked check box; on a
                            // blank form every listed peer stays editable.
                            bool enabled = true;
                            if (current != null)
                            {
                                if (current.IsModerator(p.Id))
                                {
                                    typeMember = 0;
                                    enabled = false;
                                }
                                else if (current.IsDelegate(p))
                                {
                                    typeMember = 1;
                                    enabled = false;
                                }
                                else if (registered != null || current.IsMember(p))
                                {
                                    typeMember = 2;
                                    enabled = false;
                                }
                                if (p.Id == Global.Data.PeerId)
                                    enabled = false;
                            }

                            ulc.AddObject(p, state, enabled, -1);
                            
                            int idx = ulc.Items.IndexOf(p);
                            if (current != null)
                            {
                                string text = current.GetPeerToolTips(p);

                                // Only newline characters are trimmed, from both ends of the
                                // tooltip.
                                text = text.Trim(new char[] { '\n' });

                                if (current.IsMember(p))
                                {
                                    bool? isREgistered = current.IsRegistered(p.Id);
                                    string imageName;
                                    // Icon choice for members: undecided registration gives a
                                    // question mark and refusal gives the refuse icon. Otherwise
                                    // delegate is tested before moderator, then a normal user.
                                    if (!isREgistered.HasValue)
                                        imageName = "image.Question";
                                    else if (!isREgistered.Value)
                                        imageName = "image.User.Refuse";
                                    else if (current.IsDelegate(p))
                                        imageName = "image.User.Delegate";
                                    else if (current.IsModerator(p))
                                        imageName = "image.User.Moderator";
                                    else if (current.IsDelegate(p))
                                        imageName = "image.User.Delegate";
                                    else
                                        imageName = "image.User.Normal";

                                    // Remote members not known online get the ".Offline" variant
                                    // of the same image name; the local peer never does.
                                    if (p.Id != Global.Data.PeerId && (p.Characteristics & PeerCharacteristic.KnownOnline) != PeerCharacteristic.KnownOnline)
                                        imageName += ".Offline";

                                    Bitmap bmp = ImageHelper.GetBitmap(imageName);

                                    // Revoked or quarantined peers get a delete overlay, which
                                    // takes precedence over the guest overlay.
                                    if ((p.Characteristics & PeerCharacteristic.Revoked) == PeerCharacteristic.Revoked || ((p.Characteristics & PeerCharacteristic.Quarantine) == PeerCharacteristic.Quarantine))
                                        ImageHelper.SetOverlay(bmp, ImageHelper.GetIcon("bullet_delete"), new Size(16, 16));
                                    else if ((p.Characteristics & PeerCharacteristic.Guest) == PeerCharacteristic.Guest)
                                        ImageHelper.SetOverlay(bmp, ImageHelper.GetIcon("info_user"), new Size(16, 16));

                                    ulc.SetItemImage(idx, bmp);
                                }
                                ulc.SetItemTips(idx, text);
                            }
                            ulc.SetSecondTag(idx, typeMember + p.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load Peer in a ComboBox
        /// </summary>
        /// <param name="_cb">ComboBox</param>
        /// <param name="_l">list of IPeer</param>
        /// <param name="_displayMember">title of control</param>
        private void loadPeersInComBox(IGroup current, ComboBox _cb, List<IPeer> _l, string _displayMember)
        {
            // The previously bound list is cleared in place before rebinding, and that list is
            // whatever object an earlier caller passed in. A Language group returns after
            // clearing, leaving the combo bound to that emptied list.
            Assert.Argument(_cb, "ComBox");
            Assert.Argument(_l, "l");
            Assert.True(StringUtilities.IsValid(_displayMember));
            IGroup p = current;
            if (_cb.DataSource != null) ((List<IPeer>)(_cb.DataSource)).Clear();
            if (current != null && current.Type == GroupType.Language) return;
            _cb.DataSource = _l;
            _cb.DisplayMember = "Name";
            // Preselects the group's moderator, or the local peer when there is no group or no
            // moderator.
            if (p != null && p.HasModerator)
                _cb.SelectedItem = p.GetModerator();
            else _cb.SelectedItem = m_ps.Local;
        }

        /// <summary>
        /// refresh RefreshPeerLst
        /// </summary>
        private void grpInitUsers2_ItemChecked(object sender, UserListItemCheckedArgs e)
        {
            // Keeps RefreshPeerLst in step with the users list: a newly checked peer is added
            // once, and an unchecked peer is dropped both from the list and from the rights
            // editor. Indeterminate changes are ignored.
            var p = grpInitUsers2.Items[e.Index] as IPeer;
            if (p != null)
            {
                if (e.NewValue == CheckState.Checked)
                {
                    // refresh RefreshPeerLst
                    if (!RefreshPeerLst.Contains((IPeer)grpInitUsers2.Items[e.Index]))
                        RefreshPeerLst.Add((IPeer)grpInitUsers2.Items[e.Index]);
                }
                else if (e.NewValue == CheckState.Unchecked)
                {
                    accessRightUI1.Remove(p);
                    RefreshPeerLst.Remove(p);
                }

            }
        }

        //users button click
        private void propsBtn_Click(object sender, EventArgs e)
        {
            // TabIndex values were set in the designer to match page order (0 properties, 1 users,
            // 2 rights), so they serve as page indices.
            tabControl1.SelectedIndex = tabProperties.TabIndex;
        }


        /// <summary>
        /// The button's caption depends on state. As Users, shown on creation or when registered,
        /// it moves to the users tab. As No, shown while registration is undecided, it refuses the
        /// invitation. When registration is already refused, a click does nothing.
        /// </summary>
        private void propRightBtn_Click(object sender, EventArgs e)
        {
            if (CurrentGroup == null || (isRegistered.HasValue && isRegistered.Value))
            {
                tabControl1.SelectedIndex = tabUsers.TabIndex;
            }
            else if (!isRegistered.HasValue)
            {
                bool remove = true;
                if (CurrentGroup.HasModerator)
                {
                    IPeer moderator = CurrentGroup.GetModerator();
                    // A local peer who is the group's moderator must confirm before refusing;
                    // either OK or Yes counts as confirmation.
                    if (moderator != null && moderator.Id == Global.Data.PeerId)
                    {
                        DialogResult r = (DialogResult)SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowMessageBox(this.Handle, "Error.Moderator.RefuseGroup", "se_confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                        remove = r == DialogResult.OK || r == DialogResult.Yes;
                    }
                }
                if (remove)
                {
                    CurrentGroup.ConfirmRegistration(false);
                    OnRefreshGroup(CurrentGroup);
                }
            }
        }

        private void usersSaveBtn_Click(object sender, EventArgs e)
        {
            propSaveBtn_Click(sender, e);
        }

        /// <summary>
        /// First, a refused peer who is still a member removes itself locally: AutoJoin is cleared,
        /// no notification is sent, the change is committed and the flags are recomputed. The click
        /// is then routed by the updated flags to create or update, ask to join, accept the
        /// invitation, or enter a password. Every path except create/update and join raises
        /// RefreshGroup at the end.
        /// </summary>
        private void propSaveBtn_Click(object sender, EventArgs e)
        {
            bool changedSeen = false;
            IGroup current = CurrentGroup;
            if (current != null && isRegistered != null && !isRegistered.Value && amMember)  // is refused from the group
            {
                current.Characteristics &= ~GroupCharacteristic.AutoJoin;
                current.DeletePeerLocally(Global.Data.PeerId, false/* no users notification*/);
                current.CommitLocally();
                amMember = current.IsMember((IPeer)me);
                amRevoked = current.IsRevoked(me.Id);
                // The recomputed flags decide the branch below; if registration becomes undecided
                // and membership is gone, the click turns into a join request.
                isRegistered = current.AmRegistered;
            }
            if (current == null || (isRegistered != null && isRegistered.Value
                && current.AccessGranted))
            {
                CreateOrUpdateGroup();
            }
            else if (!isRegistered.HasValue && !amMember)
            {
                // try joining the group
                if (askJoinGroupHandler != null) askJoinGroupHandler(this, EventArgs.Empty);
            }
            else
            {
                // Accepting an invitation: if a password is required it must be entered and
                // verified in the dialog, and PasswordCheck must succeed before registration is
                // confirmed. Otherwise PasswordCheck gets an empty string.
                if (!isRegistered.HasValue && amMember)
                {
                    try
                    {
                        bool passwordOk = false;
                        string pass = string.Empty;
                        if (current.PasswordRequired)
                        {
                            PasswordDialogBox frm = new PasswordDialogBox();
                            frm.Message = LocalizedString.Get("Message.GrpPassword", current.Name);
                            frm.EnablePassLengthChecking = false;
                            frm.VerifyPassword = true;
                            frm.HashedPassword = current.Password;
                            frm.ShowDialog();
                            if (frm.PasswordFound)
                            {
                                passwordOk = true;
                                pass = frm.getPass();
                            }
                        }
                        if (passwordOk || !current.PasswordRequired)
                        {
                            if (m_gl.PasswordCheck(current.Id, pass))
                            {
                                current.ConfirmRegistration(true);
                                isRegistered = current.AmRegistered;
                                // Marks that registration was just confirmed, so the
                                // access-password step below is not shown a second time in the
                                // same click.
                                changedSeen = true;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(ex);
                    }
                }
                // Already registered: the password dialog opens only when the group requires a
                // password and access is not yet granted; otherwise PasswordCheck is called with
                // null.
                if (isRegistered.HasValue && isRegistered.Value && !changedSeen)
                {
                    try
                    {
                        if (current.PasswordRequired && !current.AccessGranted)
                        {
                            PasswordDialogBox frm = new PasswordDialogBox();
                            frm.Message = LocalizedString.Get("Message.GrpPassword", current.Name);
                            frm.EnablePassLengthChecking = false;
                            frm.VerifyPassword = true;
                            frm.HashedPassword = current.Password;
                            frm.ShowDialog();
                            if (frm.PasswordFound)
                                m_gl.PasswordCheck(current.Id, frm.getPass());
                        }
                        else
                            // personal group or public group without password
                            m_gl.PasswordCheck(current.Id, null);
                    }
                    catch (Exception ex)
                    {
                        SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(ex);
                    }
                }
                OnRefreshGroup(current);
            }
        }

        /// <summary>
        /// Permissions modification
        /// </summary>
        private void PermissionManager_PermissionChanged(object sender, PermissionManager.PermissionChangedArgs e)
        {
            // Only a change to the group on display triggers a reload; Invoke runs RefreshPane
            // synchronously on the UI thread when the event arrives from another thread.
            MethodInvoker fnRefreshPanes = delegate ()
            {
                if (CurrentGroup != null && CurrentGroup.Id == e.Object.Id)
                {
                    RefreshPane();
                }
            };
            if (InvokeRequired)
                Invoke(fnRefreshPanes);
            else
                fnRefreshPanes();
        }

        /// <summary>
        /// A call from another thread is queued back onto the UI thread with BeginInvoke and
        /// returns at once. On the UI thread the local flags are recomputed and both panes
        /// displayed. The member list, moderator combo, property fields and buttons are then
        /// rebuilt in an order that later steps depend on. Any exception is only written to the
        /// trace, and layout resumes in finally.
        /// </summary>
        public void LoadPane()
        {
            MethodInvoker fnRefreshPane = delegate ()
            { LoadPane(); };
            if (InvokeRequired)
                BeginInvoke(fnRefreshPane);
            else
            {
                grpInitUsers2.ItemCheck += grpInitUsers2_ItemChecked;
                if (!permEvent)
                {
                    PermissionManager.PermissionChanged += PermissionManager_PermissionChanged;
                    permEvent = true;
                }
                if (stateSaved)
                {
                    stateSaved = false;
                }
                else
                {
                    me = m_ps.Local;

                    lock (this)
                    {
                        paneLoading = true;
                    }
                    SuspendLayout();
                    try
                    {
                        IGroup current = CurrentGroup;
                        amMember = (current != null) && current.IsMember((IPeer)me);
                        amRevoked = (current != null) && current.IsRevoked(me.Id);
                        // With no group, isRegistered is set to true, so choosing a non-Language
                        // type on the blank form lets groupType_SelectedIndexChanged show the
                        // rights tab.
                        isRegistered = current != null ? current.AmRegistered : true;
                        DisplayPanes(current);
                        RefreshPeerLst.Clear();
                        // Known peers are merged with the group's own members, skipping
                        // duplicates, so offline members still appear in both lists.
                        List<IPeer> lLst = m_ps.GetKnownPeers(true);

                        if (current != null)
                        {
                            List<IPeer> lstMembers = new List<IPeer>();
                            current.GetPeers(lstMembers);
                            foreach (IPeer p in lstMembers)
                            {
                                if (!lLst.Contains(p))
                                    lLst.Add(p);
                            }
                        }
                        loadPeersInComBox(current, moderatorList, lLst, "SelectionText");
                        if (current != null)
                        {
                            groupName.Text = current.Name;
                            // Renaming is allowed only while the group's root folder exists and is
                            // empty.
                            groupName.Enabled = current.RootFolder != null && current.RootFolder.IsEmpty;
                            groupDescr.Text = current.Description;
                            // The enum's numeric value minus one must equal the combo index order
                            // that GetSelectGroupType decodes. Setting SelectedIndex fires
                            // groupType_SelectedIndexChanged, which may change chkPwd,
                            // moderatorList and the rights tab. That is why chkPwd and the enabled
                            // states are set after this line.
                            groupType.SelectedIndex = (int)current.Type - 1;
                            chkPwd.Checked = current.PasswordRequired;
                            if (amMember && isRegistered != null && isRegistered.Value && current.HasModerator)
                            {
                                // Access rights load on a separate thread and only for a
                                // registered member of a moderated group.
                                MethodInvoker fnAccess = delegate ()
                                {
                                    accessRightUI1.LoadData(CurrentGroup, AccessRightUI2.ContextData.Group);
                                    accessRightUI1.FillRightTab(true);
                                };
                                AsyncHelper.LaunchInNewThread(fnAccess);
                            }
                            // Any state short of registered with access granted and not revoked
                            // locks both name and description; the description is unlocked only in
                            // the full-access case.
                            if (isRegistered == null || isRegistered == false || !current.AccessGranted || amRevoked)
                            {
                                groupName.Enabled = false;
                                groupDescr.Enabled = false;
                            }
                            else
                            {
                                groupDescr.Enabled = true;
                            }
                        }
                        else
                        {
                            groupName.Text = "";
                            groupName.Enabled = true;
                            groupDescr.Text = "";
                            RefreshPeerLst.Clear();
                            _moderator = null;
                            // A blank form starts as index 0 (Language) with no password and no
                            // moderator, and the rights editor is reset for a new group on a
                            // worker thread.
                            groupType.SelectedIndex = 0;
                            chkPwd.Checked = false;


                            MethodInvoker fnAccess = delegate ()
                            {
                                accessRightUI1.LoadData(null, AccessRightUI2.ContextData.Group); 
                                accessRightUI1.FillRightTab(false);
                            };
                            AsyncHelper.LaunchInNewThread(fnAccess);
                        }
                        // Type and password protection can be chosen only on creation; the
                        // moderator combo is always locked after a load.
                        groupType.Enabled = current == null;
                        chkPwd.Enabled = current == null;
                        moderatorList.Enabled = false;
                        if (current != null && current.HasModerator)
                        {
                            IPeer moderator = current.GetModerator();

                            // Selecting the moderator raises moderatorList_SelectedIndexChanged,
                            // which updates _moderator and the moderator's check state.
                            moderatorList.SelectedItem = moderator;
                            // Only the moderator or a delegate may edit the members of a moderated
                            // group.
                            grpInitUsers2.Enabled = me.Equals(moderator) || current.IsDelegate(me);
                            DisplayRightsTab(true);
                        }
                        else
                        {
                            grpInitUsers2.Enabled = true;
                            moderatorList.SelectedItem = null;
                            DisplayRightsTab(false);
                        }
                        // Must follow the grpInitUsers2.Enabled assignments above, since a
                        // disabled list receives only checked or indeterminate peers.
                        LoadPeersInCustomList(current, grpInitUsers2, lLst, "SelectionText"); 
                        DiplayButtons(current);
                        FormHelper.SetDefaultButton(this, propSaveBtn);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("gp_fp {0}", ex));
                    }
                    finally
                    {
                        lock (this)
                        {
                            paneLoading = false;
                        }
                        ResumeLayout();
                    }
                }
            }
        }

        /// <summary>
        /// Detaches both handlers LoadPane attached and clears permEvent, so the next LoadPane
        /// subscribes again.
        /// </summary>
        public void UnLoadPane()
        {
            grpInitUsers2.ItemCheck -= grpInitUsers2_ItemChecked;
            PermissionManager.PermissionChanged -= PermissionManager_PermissionChanged;
            permEvent = false;
        }

        /// <summary>
        /// The moderator combo is meant to be enabled exactly when the type is not Language, and
        /// the method returns early when that already holds. For example, a switch from Moderated
        /// to Confidential leaves chkPwd untouched. A switch from Language to Moderated enables the
        /// combo, selects the local peer, shows the rights tab if isRegistered is true and checks
        /// chkPwd.
        /// </summary>
        private void groupType_SelectedIndexChanged(object sender, EventArgs e)
        {
            GroupType type = GetSelectGroupType();
            bool wasEnabled = moderatorList.Enabled;
            if (wasEnabled == !(type == GroupType.Language))
                return;
            moderatorList.Enabled = !(type == GroupType.Language);
            if (!wasEnabled)
                moderatorList.SelectedItem = m_ps.Local;
            // More than two pages means the rights tab is currently present.
            if (type == GroupType.Language && tabControl1.TabPages.Count > 2)
            {
                DisplayRightsTab(false);
            }
            else if (type != GroupType.Language && isRegistered != null && isRegistered.Value)
            {
                DisplayRightsTab(true);
            }
            chkPwd.Enabled = true;
            chkPwd.Checked = false;
            // Password protection is pre-checked for Confidential and Moderated and cleared for
            // Language, but the user can still change it.
            if (GetSelectGroupType() == GroupType.Confidential)
            {
                chkPwd.Checked = true;
            }
            else if (GetSelectGroupType() == GroupType.Moderated)
            {
                chkPwd.Checked = true;
            }
            usersNextBtn.Visible = tabRights.Enabled;
        }

        /// <summary>
        /// A SelectedIndex of -1 or any unknown index falls back to Language.
        /// </summary>
        private GroupType GetSelectGroupType()
        {
            switch (groupType.SelectedIndex)
            {
                case 2:
                    return GroupType.Confidential;
                case 1:
                    return GroupType.Moderated;
                default:
                    return GroupType.Language;
            }
        }

        /// <summary>
        /// Validates the name and type, then collects the checked users as members. With no current
        /// group it creates one, asking for a password if chkPwd is ticked and rejecting a name
        /// that matches any known group ignoring case. With a current group it saves rights,
        /// renames or re-describes, unrevokes after confirmation and joins new members. Any
        /// exception goes to the error box.
        /// </summary>
        private void CreateOrUpdateGroup()
        {
            try
            {
                PasswordDialogBox passwordDialog = new PasswordDialogBox();
                if (!StringUtilities.IsValidPathName(groupName.Text))
                {
                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(this.Handle, "Message.group_name_invalid");
                    return;
                }

                if (groupType.SelectedIndex < 0)
                    throw new Exception("Invalid group type!");
                GroupType type;
                IPeer mod = null;
                type = GetSelectGroupType();

                // A Language group has no moderator to fall back on, so at least one checked user
                // is required.
                if (type == GroupType.Language && grpInitUsers2.CheckedItems.Count == 0)
                {
                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowAlert(this.Handle, "cannot_create_group_without_user");
                    return;
                }

                List<IPeer> members = new List<IPeer>(grpInitUsers2.CheckedItems.Count);
                foreach (object o in grpInitUsers2.CheckedItems)
                {
                    var p = o as IPeer;
                    if (p != null)
                        members.Add(p);
                }
                if (CurrentGroup == null)
                {
                    //Group creation
                    List<IGroup> myGroups = new List<IGroup>();
                    m_gs.GetGroupsOfPeer(myGroups, m_ps.Local);

                    if (chkPwd.Checked)
                    {
                        // Closing the password dialog with anything but OK aborts creation.
                        passwordDialog.Message = LocalizedString.Get("Message.ForSecurization"); DialogResult rt = passwordDialog.ShowDialog();

                        if (rt != DialogResult.OK)
                        {
                            SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(this.Handle, "Message.PwdRequired");

                            return;
                        }
                    }
                    List<IGroup> known = new List<IGroup>();
                    m_gs.GetKnownGroups(known);
                    foreach (IGroup g in known)
                    {
                        // Compared in upper case against the trimmed input, so a name differing
                        // only in case or surrounding spaces counts as a duplicate.
                        if (g.Name.ToUpper() == groupName.Text.Trim().ToUpper())
                        {
                            SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(this.Handle, "Message.duplicate_groupname");
                            return;
                        }
                    }
                    // A single checked user (for example only the local peer) triggers the
                    // optional empty-group notice; creation still continues.
                    if (members.Count == 1)
                    {
                        if (DialogBox.ShouldAsk("Title.GroupEmpty"))
                            DialogBox.ShowDialog(this, "Title.GroupEmpty", LocalizedString.Get("Message.GroupEmpty"), MessageBoxButtons.OK);
                    }
                    if (!(type == GroupType.Language))
                        mod = (IPeer)moderatorList.SelectedItem;
                    // The chosen moderator is added to the members if not already checked.
                    if (mod != null && !(members.Contains(mod)))
                        members.Add(mod);

                    IGroup group;
                    if (type != GroupType.Language)
                    {
                        // When the rights tab was never opened, default rights are built here;
                        // without a selected _moderator, every refreshed peer is added.
                        if (accessRightUI1.LstCustomPerm.Count == 0)
                        {
                            accessRightUI1.FillRightTab(false);
                            if (_moderator != null)
                                accessRightUI1.AddMod(_moderator);

                            foreach (IPeer p in RefreshPeerLst)
                            {
                                if (_moderator == null || p.Id != _moderator.Id)
                                    accessRightUI1.Add(p);
                            }
                        }
                        // Non-Language groups are created with the custom permission list and
                        // default permissions from the rights editor; Language groups use the
                        // plain overload.
                        Assert.IsValid(group = m_gs.CreateGroupMode(groupName.Text.Trim(), this.groupDescr.Text,
                            type, members, mod, passwordDialog.getPass(), chkPwd.Checked, accessRightUI1.LstCustomPerm, accessRightUI1.NewDefaultPerm));
                    }
                    else
                        Assert.IsValid(group = m_gs.CreateGroup(groupName.Text.Trim(), groupDescr.Text, type, members, mod, passwordDialog.getPass(), chkPwd.Checked));
                    OnRefreshGroup(group);
                }
                else
                {
                    if (CurrentGroup.HasModerator)
                    {
                        // For a moderated group the rights editor's changes are saved before any
                        // name or description change.
                        accessRightUI1.Save2(CurrentGroup);
                    }
                    // CommitChanges runs only when the trimmed name or the description differs
                    // from the group's current values.
                    if (CurrentGroup.Name != groupName.Text.Trim() || CurrentGroup.Description != groupDescr.Text)
                    {
                        //Group modification
                        if (CurrentGroup.Name != groupName.Text.Trim())
                        {
                            ArrayList known = new ArrayList();
                            m_gs.GetKnownGroups(known);
                            foreach (object o in known)
                            {
                                IGroup g = (IGroup)o;
                                if (g.Name.ToUpper() == groupName.Text.Trim().ToUpper())
                                {
                                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(this.Handle, "Message.duplicate_groupname");
                                    return;
                                }
                            }
                            CurrentGroup.Name = this.groupName.Text.Trim();
                        }
                        CurrentGroup.Description = this.groupDescr.Text;
                        CurrentGroup.CommitChanges();
                    }
                    foreach (IPeer m in members)
                    {
                        // Unrevoking another peer needs a Yes and then a message. Cancelling the
                        // message editor leaves the whole method, so the remaining members and the
                        // refresh event are skipped.
                        if (CurrentGroup.IsRevoked(m.Id) && m != m_ps.Local)
                        {
                            DialogResult r = SEInterfaces.MsgBox.MessageBoxHelper.Get().AskConfirm(this.Handle, "unrevoke_confirm_msg", new string[2] { m.Name, CurrentGroup.Name });
                            if (r != DialogResult.Yes)
                                continue;

                            using (CustomUIControls.MessageEditor msg = new CustomUIControls.MessageEditor())
                            {
                                msg.StartFlash(true);
                                msg.DefaultMessage = LocalizedString.Get("default_msg");
                                if (msg.ShowDialog(this) != DialogResult.OK)
                                    return;
                                CurrentGroup.Unrevoke(m, msg.Message);
                            }
                        }
                        else if (CurrentGroup.IsRevoked(m.Id) && m == m_ps.Local)
                        {
                            SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(this.Handle, "cannot_unrevoke_yourself");
                            continue;
                        }
                        // Checked users who are not yet members are asked to join with the default
                        // message.
                        if (!CurrentGroup.IsMember(m))
                            CurrentGroup.Join(m, LocalizedString.Get("default_msg"), false);
                    }
                    OnRefreshGroup(this.CurrentGroup);
                }
            }
            catch (Exception e)
            {
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(e);
            }
        }

        /// <summary>
        /// The false flag is passed as the second argument of SEActionEventArgs each time this pane
        /// raises RefreshGroup.
        /// </summary>
        private void OnRefreshGroup(IGroup grp)
        {
            if (refreshGroupHandler != null)
                refreshGroupHandler(this, new SEActionEventArgs(grp, false));
        }

        private void accessRightUI1_Back(object sender, EventArgs e)
        {
            // Index 1 is the users tab.
            tabControl1.SelectedIndex = 1;
        }

        private void accessRightUI1_Modify(object sender, EventArgs e)
        {
            // A save from the rights editor follows the same routing as the properties Save
            // button.
            propSaveBtn_Click(accessRightUI1, new EventArgs());
        }

        /// <summary>
        /// Within the users list the moderator is shown as Indeterminate. For a non-Language type
        /// every checked user is added to the rights editor, the new moderator is marked, and the
        /// previous moderator is reset to Unchecked. The local peer is then re-checked unless it is
        /// the moderator or already Indeterminate. Errors are only traced.
        /// </summary>
        private void moderatorList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Captured before _moderator is overwritten, so the old moderator's row can be
                // reset afterwards.
                int lastModIndex = -1;
                if (_moderator != null)
                    lastModIndex = grpInitUsers2.Items.IndexOf(_moderator);
                int index;
                if (GetSelectGroupType() != GroupType.Language)
                {
                    _moderator = (IPeer)moderatorList.SelectedItem;
                    foreach (IPeer p in grpInitUsers2.CheckedItems)
                    {
                        accessRightUI1.Add(p);
                    }
                    if (_moderator != null)
                    {
                        index = grpInitUsers2.Items.IndexOf(_moderator);
                        if (index >= 0)
                        {
                            grpInitUsers2.SetItemCheckState(index, CheckState.Indeterminate);
                        }
                    }
                }
                else
                {
                    _moderator = null;
                }
                if (lastModIndex >= 0)
                    grpInitUsers2.SetItemCheckState(lastModIndex, CheckState.Unchecked);
                index = grpInitUsers2.Items.IndexOf(me);
                if (index >= 0 && !me.Equals(_moderator) &&
                    grpInitUsers2.GetItemCheckState(index) != CheckState.Indeterminate)
                {
                    grpInitUsers2.SetItemCheckState(index, CheckState.Checked);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ml_sic: " + ex);
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entering the rights tab fills the editor and adds every peer checked so far. On a
            // blank form the moderator is added through AddMod and excluded from the plain
            // additions, so it is not entered twice.
            if (tabControl1.SelectedIndex == tabRights.TabIndex)
            {
                accessRightUI1.ActivateDefaultButton();
                if (CurrentGroup != null)
                { 
                    accessRightUI1.FillRightTab(true);
                    foreach (IPeer p in RefreshPeerLst)
                    {
                        accessRightUI1.Add(p);
                    }
                }
                else
                {
                    accessRightUI1.FillRightTab(false);
                    if (_moderator != null)
                        accessRightUI1.AddMod(_moderator);
                    foreach (IPeer p in RefreshPeerLst)
                    {
                        if (p != null && !(p.Equals(_moderator)))
                            accessRightUI1.Add(p);
                    }
                }
            }
            else if (tabControl1.SelectedIndex == tabProperties.TabIndex)
            {
                // Returning to properties makes propSaveBtn the default button again.
                FormHelper.SetDefaultButton(this, propSaveBtn);
            }
        }

        private void usersNextBtn_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = tabRights.TabIndex;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer-created components are disposed only on explicit disposal, not from the
            // finalizer path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabRights = new System.Windows.Forms.TabPage();
            this.accessRightUI1 = new AccessRightUI2();
            this.tabUsers = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.grpInitUsers2 = new Com.EltaNex.Common.UI.UsersListControl();
            this.usersSaveBtn = new System.Windows.Forms.Button();
            this.usersNextBtn = new System.Windows.Forms.Button();
            this.usersBackBtn = new System.Windows.Forms.Button();
            this.groupMembersLbl = new System.Windows.Forms.Label();
            this.tabControl1 = new CustomUIControls.MultiPageTabControl();
            this.tabProperties = new System.Windows.Forms.TabPage();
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
            this.panel = new Com.EltaNex.Common.UI.PanelWithMessage();
            this.tabRights.SuspendLayout();
            this.tabUsers.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabProperties.SuspendLayout();
            this.panel.ContainerControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabRights
            // 
            this.tabRights.Controls.Add(this.accessRightUI1);
            this.tabRights.Location = new System.Drawing.Point(4, 22);
            this.tabRights.Name = "tabRights";
            this.tabRights.Size = new System.Drawing.Size(472, 314);
            this.tabRights.TabIndex = 2;
            this.tabRights.Text = "Title.Access_Rights";
            this.tabRights.UseVisualStyleBackColor = true;
            // 
            // accessRightUI1
            // 
            this.accessRightUI1.BackColor = System.Drawing.Color.White;
            this.accessRightUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accessRightUI1.Enable = false;
            this.accessRightUI1.Location = new System.Drawing.Point(0, 0);
            this.accessRightUI1.Name = "accessRightUI1";
            this.accessRightUI1.Size = new System.Drawing.Size(472, 314);
            this.accessRightUI1.TabIndex = 0;
            this.accessRightUI1.Modify += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Modify);
            this.accessRightUI1.Back += new System.EventHandler<System.EventArgs>(this.accessRightUI1_Back);
            // 
            // tabUsers
            // 
            this.tabUsers.BackColor = System.Drawing.Color.White;
            this.tabUsers.Controls.Add(this.label1);
            this.tabUsers.Controls.Add(this.grpInitUsers2);
            this.tabUsers.Controls.Add(this.usersSaveBtn);
            this.tabUsers.Controls.Add(this.usersNextBtn);
            this.tabUsers.Controls.Add(this.usersBackBtn);
            this.tabUsers.Controls.Add(this.groupMembersLbl);
            this.tabUsers.Location = new System.Drawing.Point(4, 22);
            this.tabUsers.Name = "tabUsers";
            this.tabUsers.Padding = new System.Windows.Forms.Padding(3);
            this.tabUsers.Size = new System.Drawing.Size(472, 314);
            this.tabUsers.TabIndex = 1;
            this.tabUsers.Text = "Title.Users";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(7, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(459, 38);
            this.label1.TabIndex = 33;
            this.label1.Text = "Label.ContactGroup";
            // 
            // grpInitUsers2
            // 
            this.grpInitUsers2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpInitUsers2.EnableChangesRaising = false;
            this.grpInitUsers2.Location = new System.Drawing.Point(10, 72);
            this.grpInitUsers2.Name = "grpInitUsers2";
            this.grpInitUsers2.Size = new System.Drawing.Size(456, 199);
            this.grpInitUsers2.TabIndex = 32;
            // 
            // usersSaveBtn
            // 
            this.usersSaveBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.usersSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.usersSaveBtn.Location = new System.Drawing.Point(168, 283);
            this.usersSaveBtn.Name = "usersSaveBtn";
            this.usersSaveBtn.Size = new System.Drawing.Size(140, 24);
            this.usersSaveBtn.TabIndex = 31;
            this.usersSaveBtn.Text = "Button.Save";
            this.usersSaveBtn.UseVisualStyleBackColor = true;
            this.usersSaveBtn.Click += new System.EventHandler(this.usersSaveBtn_Click);
            // 
            // usersNextBtn
            // 
            this.usersNextBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.usersNextBtn.BackColor = System.Drawing.SystemColors.Control;
            this.usersNextBtn.Location = new System.Drawing.Point(326, 283);
            this.usersNextBtn.Name = "usersNextBtn";
            this.usersNextBtn.Size = new System.Drawing.Size(140, 24);
            this.usersNextBtn.TabIndex = 28;
            this.usersNextBtn.Text = "Button.Rights";
            this.usersNextBtn.UseVisualStyleBackColor = true;
            this.usersNextBtn.Click += new System.EventHandler(this.usersNextBtn_Click);
            // 
            // usersBackBtn
            // 
            this.usersBackBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.usersBackBtn.BackColor = System.Drawing.SystemColors.Control;
            this.usersBackBtn.Location = new System.Drawing.Point(10, 283);
            this.usersBackBtn.Name = "usersBackBtn";
            this.usersBackBtn.Size = new System.Drawing.Size(140, 24);
            this.usersBackBtn.TabIndex = 29;
            this.usersBackBtn.Text = "Button.Properties";
            this.usersBackBtn.UseVisualStyleBackColor = true;
            this.usersBackBtn.Click += new System.EventHandler(this.propsBtn_Click);
            // 
            // groupMembersLbl
            // 
            this.groupMembersLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupMembersLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupMembersLbl.Location = new System.Drawing.Point(7, 48);
            this.groupMembersLbl.Name = "groupMembersLbl";
            this.groupMembersLbl.Size = new System.Drawing.Size(420, 21);
            this.groupMembersLbl.TabIndex = 30;
            this.groupMembersLbl.Text = "Label.Members";
            this.groupMembersLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabProperties);
            this.tabControl1.Controls.Add(this.tabUsers);
            this.tabControl1.Controls.Add(this.tabRights);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(480, 340);
            this.tabControl1.TabIndex = 1;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabProperties
            // 
            this.tabProperties.AutoScroll = true;
            this.tabProperties.BackColor = System.Drawing.Color.White;
            this.tabProperties.Controls.Add(this.propRightBtn);
            this.tabProperties.Controls.Add(this.propSaveBtn);
            this.tabProperties.Controls.Add(this.moderatorList);
            this.tabProperties.Controls.Add(this.groupModLbl);
            this.tabProperties.Controls.Add(this.groupType);
            this.tabProperties.Controls.Add(this.groupNameLbl);
            this.tabProperties.Controls.Add(this.groupDescr);
            this.tabProperties.Controls.Add(this.groupName);
            this.tabProperties.Controls.Add(this.groupDescLbl);
            this.tabProperties.Controls.Add(this.groupTypeLbl);
            this.tabProperties.Controls.Add(this.chkPwd);
            this.tabProperties.Location = new System.Drawing.Point(4, 22);
            this.tabProperties.Margin = new System.Windows.Forms.Padding(0);
            this.tabProperties.Name = "tabProperties";
            this.tabProperties.Size = new System.Drawing.Size(472, 314);
            this.tabProperties.TabIndex = 0;
            this.tabProperties.Text = "Title.General_Properties";
            // 
            // propRightBtn
            // 
            this.propRightBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.propRightBtn.BackColor = System.Drawing.SystemColors.Control;
            this.propRightBtn.Location = new System.Drawing.Point(326, 283);
            this.propRightBtn.Name = "propRightBtn";
            this.propRightBtn.Size = new System.Drawing.Size(140, 24);
            this.propRightBtn.TabIndex = 27;
            this.propRightBtn.Text = "Button.Users";
            this.propRightBtn.UseVisualStyleBackColor = true;
            this.propRightBtn.Click += new System.EventHandler(this.propRightBtn_Click);
            // 
            // propSaveBtn
            // 
            this.propSaveBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.propSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.propSaveBtn.Location = new System.Drawing.Point(168, 283);
            this.propSaveBtn.Name = "propSaveBtn";
            this.propSaveBtn.Size = new System.Drawing.Size(140, 24);
            this.propSaveBtn.TabIndex = 26;
            this.propSaveBtn.Text = "OK";
            this.propSaveBtn.UseVisualStyleBackColor = true;
            this.propSaveBtn.Click += new System.EventHandler(this.propSaveBtn_Click);
            // 
            // moderatorList
            // 
            this.moderatorList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.moderatorList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.moderatorList.Location = new System.Drawing.Point(58, 185);
            this.moderatorList.Name = "moderatorList";
            this.moderatorList.Size = new System.Drawing.Size(326, 21);
            this.moderatorList.TabIndex = 24;
            this.moderatorList.SelectedIndexChanged += new System.EventHandler(this.moderatorList_SelectedIndexChanged);
            // 
            // groupModLbl
            // 
            this.groupModLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupModLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupModLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupModLbl.Location = new System.Drawing.Point(22, 163);
            this.groupModLbl.Name = "groupModLbl";
            this.groupModLbl.Size = new System.Drawing.Size(362, 21);
            this.groupModLbl.TabIndex = 30;
            this.groupModLbl.Text = "Label.Moderator";
            this.groupModLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupType
            // 
            this.groupType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.groupType.Items.AddRange(new object[] {
            "Label.Normal",
            "Label.Moderated",
            "Label.Confidential"});
            this.groupType.Location = new System.Drawing.Point(58, 135);
            this.groupType.Name = "groupType";
            this.groupType.Size = new System.Drawing.Size(326, 21);
            this.groupType.TabIndex = 23;
            this.groupType.SelectedIndexChanged += new System.EventHandler(this.groupType_SelectedIndexChanged);
            // 
            // groupNameLbl
            // 
            this.groupNameLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupNameLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupNameLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupNameLbl.Location = new System.Drawing.Point(22, 13);
            this.groupNameLbl.Name = "groupNameLbl";
            this.groupNameLbl.Size = new System.Drawing.Size(362, 21);
            this.groupNameLbl.TabIndex = 22;
            this.groupNameLbl.Text = "Label.GroupName";
            this.groupNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupDescr
            // 
            this.groupDescr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupDescr.Location = new System.Drawing.Point(58, 85);
            this.groupDescr.Name = "groupDescr";
            this.groupDescr.Size = new System.Drawing.Size(326, 20);
            this.groupDescr.TabIndex = 21;
            // 
            // groupName
            // 
            this.groupName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupName.Location = new System.Drawing.Point(58, 35);
            this.groupName.Name = "groupName";
            this.groupName.Size = new System.Drawing.Size(326, 20);
            this.groupName.TabIndex = 20;
            // 
            // groupDescLbl
            // 
            this.groupDescLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupDescLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupDescLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupDescLbl.Location = new System.Drawing.Point(22, 63);
            this.groupDescLbl.Name = "groupDescLbl";
            this.groupDescLbl.Size = new System.Drawing.Size(362, 21);
            this.groupDescLbl.TabIndex = 28;
            this.groupDescLbl.Text = "Label.GroupDesc";
            this.groupDescLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupTypeLbl
            // 
            this.groupTypeLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupTypeLbl.BackColor = System.Drawing.Color.Transparent;
            this.groupTypeLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupTypeLbl.Location = new System.Drawing.Point(22, 113);
            this.groupTypeLbl.Name = "groupTypeLbl";
            this.groupTypeLbl.Size = new System.Drawing.Size(362, 21);
            this.groupTypeLbl.TabIndex = 29;
            this.groupTypeLbl.Text = "Label.GroupType";
            this.groupTypeLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkPwd
            // 
            this.chkPwd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.chkPwd.BackColor = System.Drawing.Color.Transparent;
            this.chkPwd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkPwd.Location = new System.Drawing.Point(25, 235);
            this.chkPwd.Name = "chkPwd";
            this.chkPwd.Size = new System.Drawing.Size(359, 23);
            this.chkPwd.TabIndex = 25;
            this.chkPwd.Text = "Label.Securization";
            this.chkPwd.UseVisualStyleBackColor = false;
            // 
            // panel
            // 
            this.panel.BackColor = System.Drawing.Color.White;
            // 
            // panel.ContainerControl
            // 
            this.panel.ContainerControl.Controls.Add(this.tabControl1);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.ImageList = null;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.MessageShown = true;
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(480, 394);
            this.panel.TabIndex = 0;
            this.panel.Text = "MMMMMMMM";
            // 
            // GroupPane2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel);
            this.Name = "GroupPane2";
            this.Size = new System.Drawing.Size(480, 394);
            this.tabRights.ResumeLayout(false);
            this.tabUsers.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabProperties.ResumeLayout(false);
            this.tabProperties.PerformLayout();
            this.panel.ContainerControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion  

        private System.Windows.Forms.TabPage tabRights;
        /// <summary>
        /// Rights editor on the third tab; its Modify and Back events route into propSaveBtn_Click
        /// and to the users tab.
        /// </summary>
        private AccessRightUI2 accessRightUI1;
        private System.Windows.Forms.TabPage tabUsers;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Member check list; its check changes feed RefreshPeerLst through
        /// grpInitUsers2_ItemChecked.
        /// </summary>
        private Com.EltaNex.Common.UI.UsersListControl grpInitUsers2;
        private System.Windows.Forms.Button usersSaveBtn;
        private System.Windows.Forms.Button usersNextBtn;
        private System.Windows.Forms.Button usersBackBtn;
        private System.Windows.Forms.Label groupMembersLbl;
        /// <summary>
        /// Tab host whose SimpleMode, set by DisplayPanes, reflects whether the full tabs are
        /// available.
        /// </summary>
        private CustomUIControls.MultiPageTabControl tabControl1;
        private System.Windows.Forms.TabPage tabProperties;
        private System.Windows.Forms.Button propRightBtn;
        private System.Windows.Forms.Button propSaveBtn;
        /// <summary>
        /// Bound to a peer list by loadPeersInComBox; its selection sets _moderator for
        /// non-Language types.
        /// </summary>
        private System.Windows.Forms.ComboBox moderatorList;
        private System.Windows.Forms.Label groupModLbl;
        /// <summary>
        /// Type selector whose item index maps to GroupType through GetSelectGroupType.
        /// </summary>
        private System.Windows.Forms.ComboBox groupType;
        private System.Windows.Forms.Label groupNameLbl;
        private System.Windows.Forms.TextBox groupDescr;
        private System.Windows.Forms.TextBox groupName;
        private System.Windows.Forms.Label groupDescLbl;
        private System.Windows.Forms.Label groupTypeLbl;
        /// <summary>
        /// Password-protection choice, editable only on creation; when ticked, creation asks for a
        /// password.
        /// </summary>
        private System.Windows.Forms.CheckBox chkPwd;
        /// <summary>
        /// Outer container that shows or hides the banner message above tabControl1.
        /// </summary>
        private Com.EltaNex.Common.UI.PanelWithMessage panel;
    }
}
