/*
 * Shows one peer's profile inside a titled pane and lets the local user edit, export or register
 * their own profile, or answer contact requests for other peers. LoadPeer resets the shared
 * controls to a read-only state, then hands off to LoadLocalPeer when the id matches the local
 * peer and to LoadOtherPeer otherwise. Relay registration is polled through RefreshMPRegistration:
 * while PeerMonitor has no answer, a "check in progress" label replaces the relay checkbox and a
 * one-shot timer retries after a second. saveBtn and restoreProfileBtn change meaning with
 * m_state: view mode enters editing or exports, edit mode saves or cancels. Calls from other
 * threads are re-posted to the UI thread with BeginInvoke.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using CustomUIControls;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;

using Com.EltaNex.UI;
using ZalreTix1_1.UI.Panes;
using ZalreTix1_1.UI.TODO;
using ZalreTix1_1.Explorer;
using ZalreTix1_1.ServerForms;
using Serialization = Com.EltaNex.Common.Serialization;
using Explorer = ZalreTix1_1.Explorer;
using Nodes = ZalreTix1_1.Explorer.Nodes;
using Image = System.Drawing.Image;
using static ZalreTix1_1.TimeBombManager;
using SEInterfaces;
using SEInterfaces.UILogic;

using Com.EltaNex.Common.UI.NextUI;
using SEInterfaces.MsgBox;

namespace ZalreTix1_1.UI.Views
{
    public partial class SEUserView : UIItemView
    {
        #region Members
        /// <summary>
        /// Peer service taken from ExplorerManager at construction; supplies the local peer, the
        /// group membership count and the known-peer list.
        /// </summary>
        private readonly IPeerService m_ps;
       
        /// <summary>
        /// Label built lazily on the first pending registration check and placed over regRelayCB;
        /// it is shown instead of the checkbox while the state is unknown.
        /// </summary>
        Label m_isregistring;
        /// <summary>
        /// Peer on display, set by UpdateView and LoadPeer; the timer callback compares its state
        /// argument with this field to detect that the view has moved on.
        /// </summary>
        IPeer m_peer;

        /// <summary>
        /// Decides what saveBtn and restoreProfileBtn do on their next click; LoadPeer puts it back
        /// to ShowUser.
        /// </summary>
        UserPaneState m_state = UserPaneState.ShowUser;

        /// <summary>
        /// One-shot retry timer for the registration check; it is disposed and cleared once a
        /// definite answer arrives or the displayed peer changes.
        /// </summary>
        System.Threading.Timer _MPRegistrationTimer = null;
        #endregion
        #region Constructors
        public SEUserView()
        {
            // Localization runs after InitializeComponent because the controls it walks only exist
            // once the designer code has created them.
            InitializeComponent();
          // Localize component
            LocalizedString.LocalizeComponents(this);

            // These three buttons get their images once here; saveBtn and restoreProfileBtn
            // instead get theirs set and reset per state.
            ImageHelper.SetImageToButton(btnAgree, ZalteVanImageIndex.OkSmall, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(btnRefuse, ZalteVanImageIndex.Delete, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(btnSendAcceptRequest, ZalteVanImageIndex.RenewUserAdd, ContentAlignment.MiddleLeft);
            
            m_ps = ExplorerManager.PeerService;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the current group which the user belongs to, or null if the user is displayed
        /// outside of the group context.
        /// </summary>
        public IGroup CurrentGroup
        {
            get
            {
                // Only a user-in-group node carries a group; any other node, or no node, yields
                // null, and LoadOtherPeer then skips the group tooltip.
                Nodes.Grp.UserInGroupNode userInGroupNode = this.ItemNode as Nodes.Grp.UserInGroupNode;
                if (userInGroupNode != null)
                    return userInGroupNode.Group;
                return null;
            }
        }

        #endregion
                
        #region Overriden
        /// <summary>
        /// The peer comes from Tag, so Tag must hold an IPeer or null or the cast throws; the force
        /// flag is not consulted.
        /// </summary>
        public override void UpdateView(bool force)
        {
            SetDynamicMenus();

            m_peer = (IPeer) Tag;
            LoadPeer(m_peer);
        }

        public override void SetDynamicMenus() 
        {
            // Base menus are set only for a node that has a parent which is not a property
            // container; otherwise no dynamic menus are set.
            if (this.ItemNode != null && this.ItemNode.Parent != null && this.ItemNode.Parent.NodeType != NodeType.PropertyContainer)
                base.SetDynamicMenus();
        }
        #endregion
        #region Event Handlers

        private void SEUserView_Load(object sender, EventArgs e)
        {
          
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Resets the view before branching so leftovers from a previous peer or from edit mode do
        /// not survive; a null peer leaves just this reset state with the folder shown.
        /// </summary>
        public void LoadPeer(IPeer p) 
        {
            if (this.InvokeRequired)
            {
               this.BeginInvoke((MethodInvoker)delegate { LoadPeer(p); });
               return;
            }
            label1.Visible = true;
            txtSEFolder.Visible = true;
            // The folder box is shown by default here; LoadOtherPeer hides it again for remote
            // peers.
            txtSEFolder.Text = SESrv.SEFolderPath;
            m_peer = p;

            // SET current state
            userName.Enabled = false;
            userDescr.Enabled = false;

            btnSendAcceptRequest.Visible = false;

            groupBox1.Visible = false;

            // Removes the save and cancel images that saveBtn_Click adds when entering edit mode.
            ImageHelper.ResetButtonImage(saveBtn);
            ImageHelper.ResetButtonImage(restoreProfileBtn);

            m_state = UserPaneState.ShowUser;

            // Load Peer
            if (p != null)
            {
                // Comparing ids with Data.PeerId is what separates the editable local profile from
                // a remote one.
                if (p.Id == Data.PeerId)
                    LoadLocalPeer(p);
                else
                    LoadOtherPeer(p);
            }
        }

        private void LoadOtherPeer(IPeer peer)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker) delegate { LoadOtherPeer(peer); });
                return;
            }

            // A remote peer shows no time-left line and no local folder.
            this.lblTimeLeft.Visible = false;

            this.userPane.Text = LocalizedString.Get("user");
            this.label1.Visible = false;
            this.txtSEFolder.Visible = false;

            userName.Text = peer.Name;
            userDescr.Text = peer.Description;

            saveBtn.Text = LocalizedString.Get("Button.Modify.Profil");
            restoreProfileBtn.Text = LocalizedString.Get("Button.SaveProfile");

            userErrorLbl.Text = LocalizedString.Get("Message.MyProfil");

            // No characteristic at all means no relation yet, so a renewal request is offered.
            // Otherwise the first flag that matches wins, in the order LocalAcceptRequest,
            // WaitForCommit, RemoveForCommit, RenewAdding; a peer with both LocalAcceptRequest and
            // WaitForCommit shows only the accept or refuse group.
            if (peer.Characteristics == PeerCharacteristic.none)
            {
                userErrorLbl.Text = LocalizedString.Get("Message.User.WaitAccept");
                btnSendAcceptRequest.Text = LocalizedString.Get("Button.RenewUserAdd");
                btnSendAcceptRequest.Visible = true;
            }
            else
            {
                if ((peer.Characteristics & PeerCharacteristic.LocalAcceptRequest) == PeerCharacteristic.LocalAcceptRequest)
                {
                    userErrorLbl.Text = LocalizedString.Get("Message.UserAcceptRequest", new object[] { peer.Name });
                    groupBox1.Visible = true;
                }
                else if ((peer.Characteristics & PeerCharacteristic.WaitForCommit) == PeerCharacteristic.WaitForCommit)
                {
                    userErrorLbl.Text = LocalizedString.Get("Message.User.Refuse", new object[] { peer.Name });
                    btnSendAcceptRequest.Visible = true;
                }
                else if ((peer.Characteristics & PeerCharacteristic.RemoveForCommit) == PeerCharacteristic.RemoveForCommit)
                {
                    userErrorLbl.Text = LocalizedString.Get("Message.User.RefuseRemote", new object[] { peer.Name });
                }
                else if ((peer.Characteristics & PeerCharacteristic.RenewAdding) == PeerCharacteristic.RenewAdding)
                {
                    btnSendAcceptRequest.Visible = true;
                    userErrorLbl.Text = String.Empty; ;
                }
                else if (peer.Id != Data.PeerId)
                {
                    userErrorLbl.Text = String.Empty; ;
                }
            }

            if (CurrentGroup != null)
            {
                // The group tooltip is appended after a blank line only when a message already
                // exists, and its leading newlines are trimmed; with an empty message and tips
                // "\nX", the label becomes "X".
                userErrorLbl.Text += (String.IsNullOrEmpty(userErrorLbl.Text)
                    ? String.Empty
                    : "\n\n") + CurrentGroup.GetPeerToolTips(peer).TrimStart("\n".ToCharArray());
            }

            userMsgPict.Image = ImageHelper.GetCommonImage(ZalteVanImageIndex.Information);

            // The information panel appears only when some message or tooltip text was produced.
            userInfoPanel.Visible = !String.IsNullOrEmpty(userErrorLbl.Text);

            // For a remote peer the LAN box is hidden and the profile buttons are disabled, so
            // neither edit mode nor export can start.
            regLANCB.Visible = false;
            regRelayCB.Enabled = false;

            nbGroupLbl.Visible = false;
            nbUsersLbl.Visible = false;
            restoreProfileBtn.Enabled = saveBtn.Enabled = false;

            // m_peer equals peer at this point, so this first refresh skips the stale-peer branch.
            RefreshMPRegistration(peer);
        }

        


        private void LoadLocalPeer(IPeer peer)
        {
            //Affichage Time_Bomb
            TimeBomb.LastDateSaved -= new EventHandler<LastDateSaveArgs>(TimeBomb_LastDateSaved);
            // Removing before adding keeps a single subscription across repeated loads, since
            // delegates with the same target and method compare equal.
            TimeBomb.LastDateSaved += new EventHandler<LastDateSaveArgs>(TimeBomb_LastDateSaved);

            // Without a stored date the time-left line is hidden; otherwise it is computed now and
            // again on each LastDateSaved event.
            if (TimeBomb.GetLastDate() == null)
            {
                this.lblTimeLeft.Visible = false;
            }
            else
            {
                ViewRemainingDays(DateTime.Now);
            }

            userInfoPanel.Visible = true;
            userErrorLbl.Text = LocalizedString.Get("Message.MyProfil");
            userMsgPict.Image = ImageHelper.GetCommonImage(ZalteVanImageIndex.Information);
            userPane.Text = LocalizedString.Get("profile_node");

            restoreProfileBtn.Text = LocalizedString.Get("Button.SaveProfile");
            saveBtn.Text = LocalizedString.Get("Button.Modify.Profil");

            userName.Text = peer.Name;
            userDescr.Text = peer.Description;
           
            regRelayCB.Enabled = false;
            regLANCB.Visible = true;


            nbGroupLbl.Visible = nbUsersLbl.Visible = true;
            // The user count is the known-peer count minus one: five known peers display as four.
            nbGroupLbl.Text = LocalizedString.Get("Label.GroupsCount", new object[] { m_ps.BelongsToGroups(peer.Id) });
            nbUsersLbl.Text = LocalizedString.Get("Label.UsersCount", new object[] { m_ps.GetKnownPeers().Count - 1 });

            // Saving and exporting are enabled only on the local profile.
            saveBtn.Enabled = true;
            restoreProfileBtn.Enabled = true;

            RefreshMPRegistration(peer);
        }

        public override void UnLoadView()
        {
            // Detaching here stops TimeBomb from calling back into a view that has been unloaded.
            TimeBomb.LastDateSaved -= new EventHandler<LastDateSaveArgs>(TimeBomb_LastDateSaved);
        }
      
        #endregion
        #region TimeBomb
        #region events
        private void TimeBomb_LastDateSaved(object sender, LastDateSaveArgs e)
        {
            // The event may be raised off the UI thread; ViewRemainingDays re-posts itself when
            // needed.
            ViewRemainingDays(e.Date);
        }
        #endregion
        /// <summary>
        /// The line is hidden when private use is allowed. Otherwise invalid state takes precedence
        /// over expiry, and expiry over the day count formatted from ExpiresInMessage.
        /// </summary>
        private void ViewRemainingDays(DateTime dt)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate { ViewRemainingDays(dt); });
                return;
            }

            if (TimeBomb.PrivateAllowed)
            {
                lblTimeLeft.Visible = false;
            }
            else
            {
                lblTimeLeft.Visible = true;
            }
            
            if (lblTimeLeft.Visible)
            {
                try
                {
                    if (TimeBomb.HasInvalidState)
                        lblTimeLeft.Text = LocalizedString.Get("Message.Pro.InvalidState");
                    else if (TimeBomb.HasExpired)
                        lblTimeLeft.Text = LocalizedString.Get("Message.Pro.Expired");
                    else
                        lblTimeLeft.Text = LocalizedString.Get(TimeBomb.ExpiresInMessage, new Object[] { TimeBomb.DaysRemaining });
                }
                catch (Exception e)
                {
                    // Any failure from TimeBomb or localization is shown in red on the label
                    // instead of escaping to the caller.
                    lblTimeLeft.Text = "Error: " + e.Message;
                    lblTimeLeft.ForeColor = Color.Red;
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Refreshes the display of the relay registration state of the current peer.
        /// </summary>
        private void RefreshMPRegistration(object peer)
        {
            // The timer passes the peer that was shown when it was armed. If the view has since
            // moved to another peer, or the pane is gone, the pending timer is dropped. For a
            // changed peer the refresh still goes on against the current m_peer, if there is one.
            if (m_peer != peer || userPane.IsDisposed)
            {
                // Disabling the timer
                if (_MPRegistrationTimer != null)
                {
                    // Disposing stops a pending callback meant for the peer that is no longer
                    // displayed.
                    _MPRegistrationTimer.Dispose();
                    _MPRegistrationTimer = null;
                }

                if (userPane.IsDisposed || m_peer == null)
                    return;
            }

            if (userPane.InvokeRequired)
            {
                // Marshals through userPane so the controls below are touched only on their own
                // thread, including when called from the timer's thread-pool thread.
                userPane.BeginInvoke((MethodInvoker)delegate { RefreshMPRegistration(peer); });
                return;
            }

            // Null means still unknown: the pending label is shown and the timer re-armed. True or
            // false ends polling and sets the checkbox.
            bool? registered = IsRegistered(m_peer.Id);
            if (registered == null)
                ShowRegistrationCheckInProgress();
            else
                HideRegistrationCheckInProgress(registered);
        }

        /// <summary>
        /// For a remote peer, an unknown answer becomes false once the local peer's own state is
        /// known; remote null with local true gives false, while remote null with local null stays
        /// null and polling continues.
        /// </summary>
        static bool? IsRegistered(Guid pid)
        {
            bool? registered = PeerMonitor.IsRegisterOnWeb(pid);
            if (registered == null && pid != Data.PeerId)
            {
                if (PeerMonitor.IsRegisterOnWeb(Data.PeerId) != null)
                    registered = false;
            }

            return registered;
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // The first click turns view mode into edit mode: fields editable, save and cancel
                // captions and images.
                if (m_state == UserPaneState.ShowUser)
                {
                    // Modification du profil utilisateur
                    regRelayCB.Enabled = true;
                    userName.Enabled = true;
                    userDescr.Enabled = true;

                    ImageHelper.SetImageToButton(saveBtn, ZalteVanImageIndex.SaveUser, ContentAlignment.MiddleLeft);
                    saveBtn.Text = LocalizedString.Get("Button.Save");

                    ImageHelper.SetImageToButton(restoreProfileBtn, ZalteVanImageIndex.Delete, ContentAlignment.MiddleLeft);
                    restoreProfileBtn.Text = LocalizedString.Get("Button.Cancel");

                    m_state = UserPaneState.ModifyUser;
                }
                else if (m_state == UserPaneState.ModifyUser)
                {
                    //SCENARIO ==> ENREGISTREMENT DU PROFIL
                    regRelayCB.Enabled = false;

                    if (!userName.Text.IsValid())
                    {
                        MessageBoxHelper.Get().ShowError("Message.user_name_invalid");
                        return;
                    }

                    if (!userDescr.Text.IsValid())
                    {
                        MessageBoxHelper.Get().ShowError("Message.descr_required");
                        return;
                    }

                    byte[] img = m_peer.Picture;
                    // Only commits and notifies when the trimmed name or description differs from
                    // what is stored. Saving an unchanged profile still applies the relay choice
                    // below. The stored picture is kept on such a commit.
                    if ((m_peer.Name != userName.Text.Trim()) || (m_peer.Description != userDescr.Text.Trim()))
                    {
                        m_peer.Name = userName.Text.Trim();
                        m_peer.Description = userDescr.Text.Trim();
                        m_peer.Picture = img;
                        m_peer.CommitChanges();
                        MessageBoxHelper.Get().ShowInfo(ParentForm.Handle, "Message.Profil.Modified");
                    }

                    // Indeterminate, set by regLANCB_CheckedChanged for a registered peer, leaves
                    // registration untouched.
                    if (regRelayCB.CheckState == CheckState.Checked)
                        ChangeMPRegistration(true);
                    else if (regRelayCB.CheckState == CheckState.Unchecked)
                        ChangeMPRegistration(false);

                    m_state = UserPaneState.ShowUser;
                    // Reloading returns both buttons to their view-mode text and images.
                    LoadPeer(m_peer);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Acts on the local peer from the service, not on m_peer; with no local peer nothing
        /// happens. A false return from RegisterOnWAN is silent.
        /// </summary>
        private void ChangeMPRegistration(bool register)
        {
            try
            {
                IPeer peer = m_ps.Local;
                if (peer == null)
                    return;

                if (register)
                {
                    if (PeerMonitor.RegisterOnWAN(peer.Name, peer.Description, peer.PublicKey))
                        MessageBoxHelper.Get().ShowInfo("register_successfull");
                }
                else
                    PeerMonitor.UnregisterOnWAN(peer.PublicKey);
            }

            catch (Exception)
            {
                // Failures are reported with PeerMonitor.LastError's message appended to the
                // localized text.
                System.Windows.Forms.MessageBox.Show(this, LocalizedString.Get("Message.CannotRegister") + "\n" + PeerMonitor.LastError.Message,
                    LocalizedString.Get("se_info"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void restoreProfileBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_state == UserPaneState.ShowUser )
                {
                    // In view mode the button exports the profile, only after a Yes answer.
                    if (MessageBoxHelper.Get().AskConfirm(Handle, "Message.SaveProfilSpeech") == DialogResult.Yes)
                        saveProfile();
                }
                else if (m_state == UserPaneState.ModifyUser)
                {
                    // In edit mode it cancels: reloading rewrites the fields from the stored peer,
                    // discarding typed changes.
                    LoadPeer(m_peer);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void regLANCB_CheckedChanged(object sender, EventArgs e)
        {
            // Any change is forced back to Indeterminate, so the LAN box stays display-only; the
            // nested event stops because the state then already is Indeterminate.
            if (regLANCB.CheckState != CheckState.Indeterminate)
                regLANCB.CheckState = CheckState.Indeterminate;

            if (regRelayCB.CheckState != CheckState.Indeterminate )
            {
                // A relay box in a definite state is made Indeterminate when the peer is known to
                // be registered, so a later save neither registers nor unregisters.
                bool? registered = PeerMonitor.IsRegisterOnWeb(m_peer.Id);
                if (registered != null && registered == true)
                    regRelayCB.CheckState = CheckState.Indeterminate;
            }
        }

        private void btnRefuse_Click(object sender, EventArgs e)
        {
            ResponseAcceptation(false);
        }

        private void ResponseAcceptation(Boolean response)
        {
            if (m_peer != null)
            {
                // The second argument is false here, while the removal path in
                // btnSendAcceptRequest_Click passes true.
                m_peer.SendAcceptationResponse(response, false);
                AcceptationRequestForm form = AcceptationRequestForm.Get(m_peer, String.Empty);
                if (form != null)
                {
                    // The matching request form, if any, has its buttons disabled so the request
                    // cannot be answered again there; it is closed only when hidden.
                    form.DisableButtons();
                    if (!form.Visible)
                        form.Close();
                }
            }
        }

        private void btnAgree_Click(object sender, EventArgs e)
        {
            ResponseAcceptation(true);
        }

        private void btnSendAcceptRequest_Click(object sender, EventArgs e)
        {
            if (m_peer != null)
            {
                // RenewAdding is tested before WaitForCommit, so a peer carrying both goes down
                // the request path; other flags do nothing.
                if (m_peer.Characteristics == PeerCharacteristic.none || ((m_peer.Characteristics & PeerCharacteristic.RenewAdding) != 0))
                {
                    // Demande d'ajout de contact

                    MessageEditorPaneExt editor = new MessageEditorPaneExt();
                    editor.ShowCancelButton = true;

                    // The request is sent and committed locally only when the editor dialog
                    // returns OK.
                    if (editor.Embed().ShowDialog() == DialogResult.OK)
                    {
                        // Envoi de la demande d'ajout de contacts
                        m_peer.SendAcceptationRequest(editor.Message);
                        m_peer.CommitLocally();
                    }
                }
                else if ((m_peer.Characteristics & PeerCharacteristic.WaitForCommit) != 0)
                {
                    // Demande de suppression de la liste des contacts
                    DialogResult refuse = MessageBoxHelper.Get().AskConfirm(Handle, "Message.User.Refuse2", new string[] { m_peer.Name });
                    // Either OK or Yes counts as consent, since the confirm helper's button set is
                    // not fixed here.
                    if (refuse == DialogResult.OK || refuse == DialogResult.Yes)
                    {
                        m_peer.SendAcceptationResponse(true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads at most three bytes, advancing the stream; a short read returns false, and a
        /// stream starting with "SE|" returns true.
        /// </summary>
        internal static bool checkSign(Stream str)
        {
            byte[] read_buff = new byte[3];
            if (str.Read(read_buff, 0, 3) != 3)
                return false;
            return read_buff[0] == 'S' && read_buff[1] == 'E' && read_buff[2] == '|';
        }
        private void saveProfile()
        {            
            string localisation;
            // The dialog is disposed before saving; cancelling returns without touching the
            // profile.
            using (SaveFileDialog fd = new SaveFileDialog())
            {
                fd.Title = LocalizedString.Get("Title.SaveProfile");
                fd.DefaultExt = ".profile";
                fd.CheckFileExists = false;
                fd.OverwritePrompt = true;
                fd.Filter = "Profile Files (*.profile)|*.profile";

                if (fd.ShowDialog() != DialogResult.OK)
                    return;

                localisation = fd.FileName;
            }
            IUserLogic _UserLogic = UILogic.UILogicSingleton.GetUserLogic();
            // Exports the service's local peer; restoreProfileBtn is only enabled by
            // LoadLocalPeer, so that is the profile on display.
            _UserLogic.SaveProfile(m_ps.Local, localisation);           
        }

        /// <summary>
        /// Expects a non-null value, which RefreshMPRegistration guarantees; swaps the pending
        /// label out for the checkbox and ends polling.
        /// </summary>
        void HideRegistrationCheckInProgress(bool? registered)
        {
            if (m_isregistring != null)
                m_isregistring.Visible = false;

            regRelayCB.Visible = true;
            regRelayCB.Text = LocalizedString.Get(registered.Value ? "Label.Registration.Relay.OK" : "Label.Registration.Relay.NOK");
            regRelayCB.CheckState = registered.Value ? CheckState.Checked : CheckState.Unchecked;

            if (_MPRegistrationTimer != null)
            {
                _MPRegistrationTimer.Dispose();
                _MPRegistrationTimer = null;
            }
        }

        void ShowRegistrationCheckInProgress()
        {
            // Created once and copying the checkbox's position, font and anchor so it occupies the
            // same spot in userPane.
            if (m_isregistring == null)
            {
                m_isregistring = new Label();
                m_isregistring.Location = regRelayCB.Location;
                m_isregistring.Font = regRelayCB.Font;
                m_isregistring.TextAlign = regRelayCB.TextAlign;
                m_isregistring.Text = LocalizedString.Get("Label.Registration.Relay.CheckInProgress");
                m_isregistring.Anchor = regRelayCB.Anchor;
                m_isregistring.AutoSize = true;
                userPane.Controls.Add(m_isregistring);
            }

            m_isregistring.Visible = true;
            m_isregistring.Enabled = regRelayCB.Enabled;
            regRelayCB.Visible = false;

            // Due after 1000 ms with period -1, so it fires once on a thread-pool thread, passing
            // m_peer as state for the stale-peer check.
            _MPRegistrationTimer = new System.Threading.Timer(this.RefreshMPRegistration, m_peer, 1000, -1);
        }

        private void regRelayCB_EnabledChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
            }
        }



        #endregion

        /// <summary>
        /// Two states that pick the meaning of saveBtn and restoreProfileBtn; see m_state.
        /// </summary>
        private enum UserPaneState
        {
            ModifyUser,
            ShowUser
        }

    }
}
