using System;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Explorer.Views
{
    /// <summary>
    /// A group's delegations through the group service (the node's group): who stands in for the
    /// moderator, from when to when; a new one is given to a member for a period with a comment, a
    /// selected one is removed.
    /// </summary>
    public class SEDelegationView : SEItemView
    {
        private readonly ListView delegations = new ListView();
        private readonly ComboBox members = new ComboBox();
        private readonly DateTimePicker begin = new DateTimePicker();
        private readonly DateTimePicker end = new DateTimePicker();
        private readonly TextBox comment = new TextBox();

        public SEDelegationView()
        {
            delegations.SetBounds(10, 10, 560, 180);
            delegations.View = View.Details;
            delegations.FullRowSelect = true;
            delegations.HideSelection = false;
            foreach (string column in new[] { "Column.delegation_to", "Column.delegation_date_start", "Column.delegation_date_end", "Column.Comment" })
                delegations.Columns.Add(LocalizedString.Get(column), 135);
            members.DropDownStyle = ComboBoxStyle.DropDownList;
            members.SetBounds(10, 200, 160, 21);
            begin.SetBounds(175, 200, 130, 21);
            end.SetBounds(310, 200, 130, 21);
            comment.SetBounds(10, 230, 430, 21);
            Button add = new Button { Text = LocalizedString.Get("Button.Delegate") };
            add.SetBounds(450, 199, 120, 23);
            add.Click += delegate { AddDelegation(); };
            Button remove = new Button { Text = LocalizedString.Get("Button.Delete") };
            remove.SetBounds(450, 229, 120, 23);
            remove.Click += delegate { RemoveDelegation(); };
            Controls.AddRange(new Control[] { delegations, members, begin, end, comment, add, remove });
        }

        private Guid GroupId
        {
            get { return Properties.PMObject.GroupId; }
        }

        public override void UpdateView(bool force)
        {
            // Every refresh rebuilds the member list and resets the dates, so input not yet added
            // is lost.
            members.Items.Clear();
            foreach (XPeer p in PMZalreTix.Root.GroupService.GetPeers(GroupId))
                members.Items.Add(new PeerItem(p));
            // With no members, nothing is selected, and AddDelegation then does nothing.
            if (members.Items.Count > 0)
                members.SelectedIndex = 0;
            begin.Value = DateTime.Now;
            // The end is preset one week after the start. A view refreshed at 10:00 proposes 10:00
            // seven days later.
            end.Value = DateTime.Now.AddDays(7);
            FillDelegations();
        }

        private void FillDelegations()
        {
            delegations.Items.Clear();
            foreach (XDelegation d in PMZalreTix.Root.GroupService.FindDelegations(GroupId))
            {
                // The peer is loaded for each delegation. An unknown peer is listed by its Id.
                XPeer p = PMZalreTix.Root.PeerService.LoadPeerById(d.PeerId);
                // Tag keeps the delegation for removal. "g" writes the short date and time in the
                // current culture.
                delegations.Items.Add(new ListViewItem(new[] { p == null ? d.PeerId.ToString() : p.Name, d.Begin.ToString("g"), d.End.ToString("g"), d.Comment }) { Tag = d });
            }
        }

        private void AddDelegation()
        {
            try
            {
                PeerItem item = members.SelectedItem as PeerItem;
                if (item == null)
                    return;
                // The dates are sent exactly as picked. Any check of their order is left to the
                // service.
                PMZalreTix.Root.GroupService.SetDelegation(item.Peer.Id, GroupId, begin.Value, end.Value, comment.Text);
                // The list is reloaded only after the call succeeded.
                FillDelegations();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the view stays usable.
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        private void RemoveDelegation()
        {
            try
            {
                if (delegations.SelectedItems.Count == 0)
                    return;
                // A delegation is identified by its group and start time. Only the first selected
                // row is removed.
                PMZalreTix.Root.GroupService.RemoveDelegation(GroupId, ((XDelegation)delegations.SelectedItems[0].Tag).Begin);
                FillDelegations();
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        private class PeerItem
        {
            public readonly XPeer Peer;
            public PeerItem(XPeer p) { Peer = p; }
            /// <summary>
            /// This is the text the combo box shows for the peer.
            /// </summary>
            public override string ToString() { return Peer.Name; }
        }
    }
}
