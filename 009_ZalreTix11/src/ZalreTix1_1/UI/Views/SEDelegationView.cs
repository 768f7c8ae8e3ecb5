using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.UI.NextUI;
using CustomUIControls;
using SEInterfaces.MsgBox;
using ZalreTix1_1.Explorer;

namespace ZalreTix1_1.UI.Views
{
    /// <summary>
    /// A group's delegations (the node's group): who stands in for the moderator, from when to
    /// when; a new one is given to a member for a period, a selected one is removed.
    /// </summary>
    public class SEDelegationView : UIItemView
    {
        private readonly CustomPanel panel = new CustomPanel();
        private readonly ListView delegations = new ListView();
        private readonly ComboBox members = new ComboBox();
        private readonly DateTimePicker begin = new DateTimePicker();
        private readonly DateTimePicker end = new DateTimePicker();
        private readonly TextBox comment = new TextBox();

        public SEDelegationView()
        {
            this.panel.Dock = DockStyle.Fill;
            this.delegations.SetBounds(10, 35, 560, 180);
            this.delegations.View = View.Details;
            this.delegations.FullRowSelect = true;
            foreach (UIColumnType col in new UIColumnType[] { UIColumnType.Column_delegation_to, UIColumnType.Column_delegation_date_start, UIColumnType.Column_delegation_date_end, UIColumnType.Column_Comment })
                this.delegations.Columns.Add(LocalizedString.Get(UIColumn.DefaultColumnNames[(int)col]), 135);
            this.members.DropDownStyle = ComboBoxStyle.DropDownList;
            this.members.SetBounds(10, 225, 160, 21);
            this.begin.SetBounds(175, 225, 130, 21);
            this.end.SetBounds(310, 225, 130, 21);
            // End starts a week ahead and begin starts at the picker's default, now. Both are set
            // once, at construction, not on each update.
            this.end.Value = DateTime.Now.AddDays(7);
            this.comment.SetBounds(10, 255, 430, 21);
            Button add = new Button { Text = LocalizedString.Get("Button.Delegate") };
            add.SetBounds(450, 224, 120, 23);
            add.Click += delegate { this.AddDelegation(); };
            Button remove = new Button { Text = LocalizedString.Get("Button.Delete") };
            remove.SetBounds(450, 254, 120, 23);
            remove.Click += delegate { this.RemoveDelegation(); };
            this.panel.Controls.AddRange(new Control[] { this.delegations, this.members, this.begin, this.end, this.comment, add, remove });
            this.Controls.Add(this.panel);
        }

        private IGroup Group
        {
            // This is null when there is no node or the node's object is not a group.
            get { return this.Properties.ItemNode == null ? null : this.Properties.ItemNode.Object as IGroup; }
        }

        public override void UpdateView(bool force)
        {
            this.panel.TitleImage = this.Properties.TitleImage;
            this.panel.Text = this.Properties.Title;
            IGroup group = this.Group;
            // Without a group only the title changes; the member list and the delegations keep
            // their previous content.
            if (group == null)
                return;
            List<IPeer> peers = new List<IPeer>();
            group.GetPeers(peers);
            this.members.Items.Clear();
            foreach (IPeer p in peers)
                this.members.Items.Add(new PeerItem(p));
            // The first member is preselected so Delegate has a target. With no members,
            // AddDelegation returns without doing anything.
            if (this.members.Items.Count > 0)
                this.members.SelectedIndex = 0;
            this.FillDelegations();
        }

        private void FillDelegations()
        {
            this.delegations.Items.Clear();
            ArrayList list = new ArrayList();
            this.Group.FindDelegations(list);
            foreach (IDelegation d in list)
            {
                // When no peer is found, the row shows the raw peer id.
                IPeer p = ExplorerManager.PeerService.FindOrCreatePeer(d.PeerId);
                // "g" is the current culture's short date and short time.
                ListViewItem item = new ListViewItem(new string[] { p == null ? d.PeerId.ToString() : p.Name, d.Begin.ToString("g"), d.End.ToString("g"), d.Comment });
                // The Tag holds the delegation so that Delete can read its Begin.
                item.Tag = d;
                this.delegations.Items.Add(item);
            }
        }

        private void AddDelegation()
        {
            try
            {
                PeerItem item = this.members.SelectedItem as PeerItem;
                if (item == null)
                    return;
                // Errors raised by the group are shown by the catch below. After a success the
                // list is read again from the group.
                this.Group.SetDelegation(item.Peer, this.begin.Value, this.end.Value, this.comment.Text);
                this.FillDelegations();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.Handle, ex);
            }
        }

        private void RemoveDelegation()
        {
            try
            {
                if (this.delegations.SelectedItems.Count == 0)
                    return;
                // A delegation is identified by its Begin, and only the first selected row is
                // removed.
                this.Group.RemoveDelegation(((IDelegation)this.delegations.SelectedItems[0].Tag).Begin);
                this.FillDelegations();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.Handle, ex);
            }
        }

        private class PeerItem
        {
            public readonly IPeer Peer;
            public PeerItem(IPeer p) { this.Peer = p; }
            /// <summary>
            /// The combo box shows this text.
            /// </summary>
            public override string ToString() { return this.Peer.Name; }
        }
    }
}
