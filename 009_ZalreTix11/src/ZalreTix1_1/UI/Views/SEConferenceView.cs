/*
 * Lets the user pick peers for a conference from two list boxes, then opens a conference view for
 * them. UpdateView sets the title, calls InitPane with the local peer to wrap both lists in
 * ControlHelper, and then, if ObjectState holds a peer list, FillPane puts the local peer first in
 * the selected list and every other peer in the choice list. InitPane has to run before FillPane
 * because FillPane uses the helpers. The add and remove buttons move selected entries between the
 * lists through ControlHelper.MoveElements, and the remove button never moves index 0.
 * SetButtonsVisiblity re-enables the buttons after each change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using CustomUIControls;

using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.UI.NextUI;

using Com.EltaNex.Common.Localization;

namespace ZalreTix1_1.UI.Views
{
    public class SEConferenceView : UIItemView
    {
        private ControlHelper       _lbxChoice;
        private ControlHelper       _lbxSelected;
        private IPeer               _localPeer;

        private CustomPanel         m_panel;
        private Label               lblConfMember;
        private Button              btnCreateConf;
        private Label               lblUsers;
        private ListBox             lstPeersSelected;
        private Button              btnRemovePeers;
        private ListBox             lstPeersChoice;
        private Button              btnAddPeers;
        private System.ComponentModel.IContainer components = null;

        public SEConferenceView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
        }

        /// <summary>
        /// Null when ObjectState is not an IList&lt;IPeer&gt;, and then UpdateView leaves the lists
        /// unfilled.
        /// </summary>
        private IList<IPeer> Peers
        {
            get
            {
                return this.Properties.ObjectState as IList<IPeer>;
            }
        }

        public override void UpdateView(bool force)
        {
            this.m_panel.TitleImage = this.Properties.TitleImage;
            this.m_panel.Text = this.Properties.Title;
            // Recreates both ControlHelper wrappers on every update.
            this.InitPane(ZalreTix1_1.Explorer.ExplorerManager.PeerService.Local);
            if (this.Peers != null)
                this.FillPane(this.Peers, this._localPeer);
        }
        public void FillPane(IList<IPeer> peers, IPeer localPeer)
        {
            _localPeer          = localPeer;
            FillPane(peers);
        }

        /// <summary>
        /// Clears both lists. The local peer always goes first into the selected list, and peers
        /// whose Id matches it are left out of the choice list.
        /// </summary>
        public void FillPane(IList<IPeer> peers)
        {
            // New Stuff to compute the two lists to display in the pane
            this.lstPeersChoice.Items.Clear();
            this.lstPeersSelected.Items.Clear();

            _lbxSelected.Add(_localPeer);

            foreach (IPeer peer in peers)
            {
                if (peer.Id != _localPeer.Id)
                    _lbxChoice.Add(peer);
            }

            SetButtonsVisiblity();
        }

        /// <summary>
        /// Remove and launch need at least two selected entries, meaning the local peer plus one
        /// other. Add needs a highlighted entry in the choice list.
        /// </summary>
        private void SetButtonsVisiblity()
        {
            this.btnRemovePeers.Enabled = (this.lstPeersSelected.Items.Count > 1);
            this.btnAddPeers.Enabled    = (this.lstPeersChoice.Items.Count > 0 && this.lstPeersChoice.SelectedIndex > -1);
            this.btnCreateConf.Enabled  = (this.lstPeersSelected.Items.Count > 1);
        }

        public void InitPane(IPeer localPeer)
        {
            _localPeer      = localPeer;
            _lbxChoice      = ControlHelper.CreateInstance(this.lstPeersChoice);
            _lbxSelected    = ControlHelper.CreateInstance(this.lstPeersSelected);
        }

        private void lstPeersChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonsVisiblity();
        }
        void lstPeersSelected_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonsVisiblity();            
        }

        /// <summary>
        /// Only sizes the array, leaving it filled with zeros for the caller. One slot is dropped
        /// when the entry at index 0 is among the selection. Example: selected indices {0, 2, 3}
        /// give length 2.
        /// </summary>
        private int[] GetIndexesToMoveBack()
        {
            int[] indexes;

            if (this.lstPeersSelected.SelectedItems.Contains(this.lstPeersSelected.Items[0]))
                indexes = new int[this.lstPeersSelected.SelectedIndices.Count - 1];
            else
                indexes = new int[this.lstPeersSelected.SelectedIndices.Count];

            return indexes;
        }

        private void btnRemovePeers_Click(object sender, EventArgs e)
        {

            int[] indexesToMoveBack = GetIndexesToMoveBack();

            // When only index 0 is selected the length is 0, so nothing moves.
            if (indexesToMoveBack != null && indexesToMoveBack.Length > 0)
            {
                bool selectionContainsFirstPeer             = this.lstPeersSelected.SelectedItems.Contains(this.lstPeersSelected.Items[0]);
                int[] selectedPeersIndexes                  = new int[this.lstPeersSelected.SelectedIndices.Count];
                this.lstPeersSelected.SelectedIndices.CopyTo(selectedPeersIndexes, 0);

                // Skips the first selected index when entry 0 is selected. Example: {0, 2, 3}
                // copies {2, 3}.
                Array.Copy(selectedPeersIndexes, selectionContainsFirstPeer ? 1 : 0, indexesToMoveBack, 0, indexesToMoveBack.Length);

                _lbxSelected.MoveElements(_lbxChoice, indexesToMoveBack);
                SetButtonsVisiblity();
            }
        }

        private void btnAddPeers_Click(object sender, EventArgs e)
        {
            int[] listToShift = new int[this.lstPeersChoice.SelectedIndices.Count];
            this.lstPeersChoice.SelectedIndices.CopyTo(listToShift, 0);

            _lbxChoice.MoveElements(_lbxSelected, listToShift);
            SetButtonsVisiblity();
            
        }

        /// <summary>
        /// Every entry in the selected list, the local peer included, goes to the conference
        /// manager, which finds or creates a view for that set. Whether the view is new is ignored,
        /// and the lists are left unchanged.
        /// </summary>
        private void btnCreateConf_Click(object sender, EventArgs e)
        {
            if (this.lstPeersSelected.Items.Count > 0)
            {
                List<IPeer> confPeers = new List<IPeer>();

                foreach (IPeer peer in lstPeersSelected.Items)
                    confPeers.Add(peer);


                bool         isNewCreated;
                ZalreTix1_1.SEConference.ConferenceView view = ZalreTix1_1.SEConference.SEConferenceManager.Get().FindOrCreateConferenceView(confPeers, out isNewCreated);
                view.SafeShow();

            }
        }

        private void lstPeersSelected_ControlAdded(object sender, ControlEventArgs e)
        {

        }

        private void lstPeersChoice_Click(object sender, EventArgs e)
        {

        }


        #region CODE GENERE Temp, pour corriger les bugs de Designer...
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_panel = new CustomUIControls.CustomPanel();
            this.lblConfMember = new System.Windows.Forms.Label();
            this.btnCreateConf = new System.Windows.Forms.Button();
            this.lblUsers = new System.Windows.Forms.Label();
            this.lstPeersSelected = new System.Windows.Forms.ListBox();
            this.btnRemovePeers = new System.Windows.Forms.Button();
            this.lstPeersChoice = new System.Windows.Forms.ListBox();
            this.btnAddPeers = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_panel
            // 
            this.m_panel.BackColor = System.Drawing.Color.White;
            this.m_panel.BorderColor = System.Drawing.Color.Black;
            this.m_panel.BorderWidth = 1;
            this.m_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_panel.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.m_panel.Location = new System.Drawing.Point(0, 0);
            this.m_panel.Margin = new System.Windows.Forms.Padding(0);
            this.m_panel.Name = "m_panel";
            this.m_panel.Size = new System.Drawing.Size(544, 348);
            this.m_panel.TabIndex = 12;
            this.m_panel.TabStop = false;
            this.m_panel.Text = "Title.Conference";
            this.m_panel.TitleBackColor = System.Drawing.Color.White;
            this.m_panel.TitleBarHeight = 25;
            this.m_panel.TitleFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.m_panel.TitleFontColor = System.Drawing.Color.Black;
            this.m_panel.TitleGradientEndColor = System.Drawing.Color.White;
            this.m_panel.TitleGradientOffset = 1F;
            this.m_panel.TitlePadding = new System.Windows.Forms.Padding(0);
            this.m_panel.TitleRadius = 0;
            this.m_panel.TitleShown = true;
            // 
            // lblConfMember
            // 
            this.lblConfMember.AutoSize = true;
            this.lblConfMember.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfMember.Location = new System.Drawing.Point(51, 52);
            this.lblConfMember.Name = "lblConfMember";
            this.lblConfMember.Size = new System.Drawing.Size(118, 13);
            this.lblConfMember.TabIndex = 27;
            this.lblConfMember.Text = "Label.ConfMembers";
            // 
            // btnCreateConf
            // 
            this.btnCreateConf.BackColor = System.Drawing.SystemColors.Control;
            this.btnCreateConf.Location = new System.Drawing.Point(174, 270);
            this.btnCreateConf.Name = "btnCreateConf";
            this.btnCreateConf.Size = new System.Drawing.Size(169, 28);
            this.btnCreateConf.TabIndex = 22;
            this.btnCreateConf.Text = "Button.LaunchConf";
            this.btnCreateConf.UseVisualStyleBackColor = true;
            this.btnCreateConf.Click += new System.EventHandler(this.btnCreateConf_Click);
            // 
            // lblUsers
            // 
            this.lblUsers.AutoSize = true;
            this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsers.Location = new System.Drawing.Point(293, 52);
            this.lblUsers.Name = "lblUsers";
            this.lblUsers.Size = new System.Drawing.Size(72, 13);
            this.lblUsers.TabIndex = 28;
            this.lblUsers.Text = "users_node";
            // 
            // lstPeersSelected
            // 
            this.lstPeersSelected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstPeersSelected.FormattingEnabled = true;
            this.lstPeersSelected.Location = new System.Drawing.Point(55, 76);
            this.lstPeersSelected.Name = "lstPeersSelected";
            this.lstPeersSelected.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstPeersSelected.Size = new System.Drawing.Size(169, 171);
            this.lstPeersSelected.TabIndex = 25;
            this.lstPeersSelected.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.lstPeersSelected_ControlAdded);
            this.lstPeersSelected.SelectedIndexChanged += new System.EventHandler(this.lstPeersSelected_SelectedIndexChanged);
            // 
            // btnRemovePeers
            // 
            this.btnRemovePeers.BackColor = System.Drawing.SystemColors.Control;
            this.btnRemovePeers.Location = new System.Drawing.Point(230, 88);
            this.btnRemovePeers.Name = "btnRemovePeers";
            this.btnRemovePeers.Size = new System.Drawing.Size(57, 28);
            this.btnRemovePeers.TabIndex = 23;
            this.btnRemovePeers.Text = ">>";
            this.btnRemovePeers.UseVisualStyleBackColor = true;
            this.btnRemovePeers.Click += new System.EventHandler(this.btnRemovePeers_Click);
            // 
            // lstPeersChoice
            // 
            this.lstPeersChoice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstPeersChoice.FormattingEnabled = true;
            this.lstPeersChoice.Location = new System.Drawing.Point(293, 76);
            this.lstPeersChoice.Name = "lstPeersChoice";
            this.lstPeersChoice.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstPeersChoice.Size = new System.Drawing.Size(217, 171);
            this.lstPeersChoice.TabIndex = 26;
            this.lstPeersChoice.SelectedIndexChanged += new System.EventHandler(this.lstPeersChoice_SelectedIndexChanged);
            this.lstPeersChoice.Click += new System.EventHandler(this.lstPeersChoice_Click);
            // 
            // btnAddPeers
            // 
            this.btnAddPeers.BackColor = System.Drawing.SystemColors.Control;
            this.btnAddPeers.Location = new System.Drawing.Point(230, 131);
            this.btnAddPeers.Name = "btnAddPeers";
            this.btnAddPeers.Size = new System.Drawing.Size(57, 28);
            this.btnAddPeers.TabIndex = 24;
            this.btnAddPeers.Text = "<<";
            this.btnAddPeers.UseVisualStyleBackColor = true;
            this.btnAddPeers.Click += new System.EventHandler(this.btnAddPeers_Click);
            // 
            // SEConferenceView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblConfMember);
            this.Controls.Add(this.btnCreateConf);
            this.Controls.Add(this.lblUsers);
            this.Controls.Add(this.lstPeersSelected);
            this.Controls.Add(this.btnRemovePeers);
            this.Controls.Add(this.lstPeersChoice);
            this.Controls.Add(this.btnAddPeers);
            this.Controls.Add(this.m_panel);
            this.Name = "SEConferenceView";
            this.Size = new System.Drawing.Size(544, 348);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

       
    }
}
