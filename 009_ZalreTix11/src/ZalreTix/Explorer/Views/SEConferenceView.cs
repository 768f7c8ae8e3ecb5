/*
 * Lets the user pick peers for a conference and start it. The candidate peers come from
 * Properties.ObjectState. UpdateView first binds the two list boxes through InitPane, then
 * FillPane puts the local peer at index 0 of the selected list and every other peer that is up
 * into the choice list. The arrow buttons move selected items between the lists through the
 * ControlHelper wrappers while keeping the local peer in the selected list, and each change
 * rechecks which buttons are enabled. The launch button passes the ids of the selected peers to
 * SEConferenceManager, which returns an existing or new conference window to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CustomUIControls;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Forms.Conference;

namespace ZalreTix.Explorer.Views
{
    public partial class SEConferenceView : Client.UIAdapters.WinForms.SEItemView
    {
        private ControlHelper _lbxChoice;

        private ControlHelper _lbxSelected;


        /// <summary>
        /// Contact for this machine. FillPane places it first in the selected list, and the remove
        /// logic assumes it stays at index 0.
        /// </summary>
        private PMContact _localPeer;


        /// <summary>Initializes a new instance of the <see cref="SEConferenceView"/> class.</summary>
        public SEConferenceView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
        }

        IList<PMContact> Peers
        {
            get
            {
                // Builds fresh PMContact objects on every read, and yields an empty list when
                // ObjectState is not a list of XPeer.
                List<PMContact> peers = new List<PMContact>();
                IList<Remote.Dto.XPeer> xPeers = Properties.ObjectState as IList<Remote.Dto.XPeer>;
                if (xPeers != null)
                {
                    foreach (var peer in xPeers)
                    {
                        peers.Add(PMZalreTix.Root.CreatePMContact(peer, null));
                    }
                }
                return peers;
            }
        }

        public override void UpdateView(bool force)
        {
            var localPeer = SESrv.Instance.PeerService.GetLocalPeer();
            // InitPane must run before FillPane, which relies on the helpers and on _localPeer set
            // here.
            InitPane(PMZalreTix.Root.PMContacts[localPeer.Id]);

            if (Peers != null)
                FillPane();
        }

        void FillPane()
        {
            lstPeersChoice.Items.Clear();
            lstPeersSelected.Items.Clear();

            _lbxSelected.Add(_localPeer);

            foreach (PMContact peer in Peers)
            {
                // A peer is offered only if it is not the local peer and its characteristics
                // include the IsUp flag.
                if (peer.Id != _localPeer.Id
                    && (peer.Characteristics & Remote.XPeerCharacteristics.IsUp) == Remote.XPeerCharacteristics.IsUp)
                    _lbxChoice.Add(peer);
            }
            SetButtonsVisiblity();
        }

        private void SetButtonsVisiblity()
        {
            // A single selected item can be removed only if it is not the local peer. Any multiple
            // selection enables removal, because the click handler leaves the local peer out of
            // the move.
            if (lstPeersSelected.SelectedItems.Count == 1)
            {
                PMContact pr = lstPeersSelected.SelectedItems[0] as PMContact;
                if (pr != null)
                    btnRemovePeers.Enabled = pr.Id != PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            }
            else
                btnRemovePeers.Enabled = lstPeersSelected.SelectedItems.Count > 1;
            btnAddPeers.Enabled = (lstPeersChoice.Items.Count > 0 && lstPeersChoice.SelectedIndex > -1);
            // A conference needs the local peer plus at least one other, hence more than one item.
            btnCreateConf.Enabled = lstPeersSelected.Items.Count > 1;
        }

        public void InitPane(PMContact localPeer)
        {
            _localPeer = localPeer;

            _lbxChoice = ControlHelper.CreateInstance(lstPeersChoice);
            _lbxSelected = ControlHelper.CreateInstance(lstPeersSelected);
        }

        private void lstPeersChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonsVisiblity();
        }

        private void lstPeersSelected_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetButtonsVisiblity();
        }

        private int[] GetIndexesToMoveBack()
        {
            // The array is one shorter when the local peer at index 0 is selected, so selected
            // indices {0, 2, 3} give length 2. The caller fills the array.
            int[] indexes = lstPeersSelected.SelectedItems.Contains(lstPeersSelected.Items[0])
                ? new int[lstPeersSelected.SelectedIndices.Count - 1]
                : new int[lstPeersSelected.SelectedIndices.Count];
            return indexes;
        }

        private void btnRemovePeers_Click(object sender, EventArgs e)
        {
            var indexesToMoveBack = GetIndexesToMoveBack();
            // Nothing happens when nothing is selected or the only selected item is the local
            // peer, because the array is then empty.
            if (indexesToMoveBack != null && indexesToMoveBack.Length > 0)
            {
                bool excludeLocalPeer = lstPeersSelected.SelectedItems.Contains(lstPeersSelected.Items[0]);
                int[] indexesToMove = new int[lstPeersSelected.SelectedIndices.Count];
                lstPeersSelected.SelectedIndices.CopyTo(indexesToMove, 0);
                // When the local peer is selected, the first copied index is skipped, which relies
                // on index 0 coming first: {0, 2, 3} becomes {2, 3}.
                Array.Copy(indexesToMove, excludeLocalPeer ? 1 : 0, indexesToMoveBack, 0, indexesToMoveBack.Length);
                _lbxSelected.MoveElements(_lbxChoice, indexesToMoveBack);
                SetButtonsVisiblity();
            }
        }

        private void btnAddPeers_Click(object sender, EventArgs e)
        {
            int[] indexesToMove = new int[lstPeersChoice.SelectedIndices.Count];
            lstPeersChoice.SelectedIndices.CopyTo(indexesToMove, 0);
            _lbxChoice.MoveElements(_lbxSelected, indexesToMove);
            SetButtonsVisiblity();
        }

        private void btnCreateConf_Click(object sender, EventArgs e)
        {
            if (lstPeersSelected.Items.Count > 0)
            {
                var peerIds = new List<Guid>();
                foreach (PMContact user in lstPeersSelected.Items)
                {
                    peerIds.Add(user.Id);
                }
                bool conferenceStarted;
                // The id list includes the local peer, which FillPane put at index 0 of the
                // selected list.
                var conference = SEConferenceManager.Get().FindOrCreateConferenceView(peerIds, out conferenceStarted);
                conference.SafeShow();
            }
        }
    }
}
