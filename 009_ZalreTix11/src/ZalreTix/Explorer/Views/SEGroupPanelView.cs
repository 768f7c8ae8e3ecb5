using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Explorer.Views
{
    /// <summary>
    /// A group's panel over 011's GroupPanelInfo: its properties (name, description, type, password)
    /// and its members, each page with the panel's buttons (commands "properties", "members", "save",
    /// and the join answers PMGroup's panel offers). Without a group (CreateWorkGroupCmd) the panel is
    /// GroupPanelInfo.Empty and Save creates the group with the checked members; on a group or its
    /// content it is PMGroup.PanelInfo and Save stores the name and description and joins the newly
    /// checked members.
    /// </summary>
    public class SEGroupPanelView : SEItemView
    {
        private readonly TabControl pages = new TabControl();
        /// <summary>
        /// The tab, check box and field texts are keys until LocalizeComponents replaces them.
        /// </summary>
        private readonly TabPage properties = new TabPage("Title.General_Properties");
        private readonly TabPage members = new TabPage("Title.Users");
        private readonly PictureBox picture = new PictureBox();
        private readonly Label info = new Label();
        private readonly TextBox groupName = new TextBox();
        private readonly TextBox groupDescr = new TextBox();
        private readonly ComboBox groupType = new ComboBox();
        private readonly CheckBox chkPwd = new CheckBox();
        private readonly CheckedListBox memberList = new CheckedListBox();
        private readonly Button[] propertiesButtons = { new Button(), new Button() };
        private readonly Button[] membersButtons = { new Button(), new Button(), new Button() };
        private GroupPanelInfo panelInfo;

        public SEGroupPanelView()
        {
            pages.Dock = DockStyle.Fill;
            pages.TabPages.AddRange(new[] { properties, members });
            picture.SetBounds(25, 20, 16, 16);
            info.SetBounds(50, 20, 450, 40);
            groupType.DropDownStyle = ComboBoxStyle.DropDownList;
            // Item order matters: Save casts index + 1 to XGroupType. Index 0, "Label.Normal",
            // becomes (XGroupType)1.
            groupType.Items.AddRange(new object[] { "Label.Normal", "Label.Moderated", "Label.Confidential" });
            groupDescr.Multiline = true;
            chkPwd.Text = "Label.Securization";
            chkPwd.SetBounds(180, 200, 260, 20);
            properties.Controls.AddRange(new Control[] { picture, info, chkPwd });
            AddField(properties, "Label.GroupName", groupName, 70, 20);
            AddField(properties, "Label.GroupDesc", groupDescr, 96, 70);
            AddField(properties, "Label.GroupType", groupType, 172, 21);
            AddField(members, "Label.Members", memberList, 20, 200);
            for (int i = 0; i < propertiesButtons.Length; i++)
                AddButton(properties, propertiesButtons[i], 130 + i * 130);
            for (int i = 0; i < membersButtons.Length; i++)
                AddButton(members, membersButtons[i], 50 + i * 130);
            Controls.Add(pages);
            // This must run after every control is added, or the ones added later keep their keys.
            LocalizedString.LocalizeComponents(this);
            // Combo box items are not controls, so they are localized here one by one.
            for (int i = 0; i < groupType.Items.Count; i++)
                groupType.Items[i] = LocalizedString.Get((string)groupType.Items[i]);
        }

        private static void AddField(TabPage page, string label, Control field, int top, int height)
        {
            Label l = new Label { Text = label, AutoSize = true, Font = new Font(Control.DefaultFont, FontStyle.Bold) };
            l.Location = new Point(25, top + 3);
            field.SetBounds(180, top, 300, height);
            page.Controls.AddRange(new[] { l, field });
        }

        private void AddButton(TabPage page, Button button, int left)
        {
            button.SetBounds(left, 290, 120, 25);
            // Tag is read at click time, so SetButtons can change the command without rewiring the
            // handler.
            button.Click += delegate { Execute((string)button.Tag); };
            page.Controls.Add(button);
        }

        /// <summary>The group shown: the node's group, or its content's; none when a group is created.</summary>
        private PMGroup Group
        {
            get
            {
                IPMObject o = Properties.PMObject;
                // Any other kind of node, or no node, gives null. That is the create case.
                return o is PMGroupContent ? ((PMGroupContent)o).PMGroup : o as PMGroup;
            }
        }

        public override void UpdateView(bool force)
        {
            PMGroup group = Group;
            panelInfo = group == null ? GroupPanelInfo.Empty : group.PanelInfo;
            info.Text = panelInfo.Title;
            picture.Image = string.IsNullOrEmpty(panelInfo.ImageName) ? null : ImageHelper.TryGetBitmap(panelInfo.ImageName);
            groupName.Text = group == null ? string.Empty : group.Name;
            groupName.Enabled = panelInfo.GroupName;
            groupDescr.Text = group == null ? string.Empty : group.Description;
            groupDescr.Enabled = panelInfo.GroupDescription;
            // A new group starts at the first type.
            groupType.SelectedIndex = group == null ? 0 : panelInfo.GroupTypeIndex;
            chkPwd.Checked = panelInfo.PasswordRequired;
            // Type and password can be changed only while creating a group.
            groupType.Enabled = chkPwd.Enabled = group == null;
            SetButtons(propertiesButtons, panelInfo.PropertiesButtons);
            SetButtons(membersButtons, panelInfo.MembersButtons);

            // the known peers and the group's members; the group's (or, for a new group, the local
            // peer) checked
            Guid me = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            List<XPeer> peers = PMZalreTix.Root.PeerService.GetKnownPeers().ToList();
            IList<XPeer> current = group == null ? new List<XPeer>() : PMZalreTix.Root.GroupService.GetPeers(group.Id);
            // Members who are not among the known peers are appended, matched by Id, so none
            // appear twice.
            peers.AddRange(current.Where(p => peers.All(k => k.Id != p.Id)));
            memberList.Items.Clear();
            foreach (XPeer p in peers)
                memberList.Items.Add(new PeerItem(p), group == null ? p.Id == me || p.Id == panelInfo.Moderator : current.Any(m => m.Id == p.Id));
            memberList.Enabled = panelInfo.SelectMembers;
            pages.SelectedIndex = 0;
            groupName.Select();
        }

        private static void SetButtons(Button[] buttons, ButtonInfoPanel[] infos)
        {
            // infos must have at least as many entries as buttons (2 and 3), or this throws
            // IndexOutOfRangeException.
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Text = infos[i].Text;
                buttons[i].Tag = infos[i].CommandName;
                buttons[i].Enabled = infos[i].Enabled;
                buttons[i].Visible = infos[i].Visible;
                if (!string.IsNullOrEmpty(infos[i].ImageName))
                    ImageHelper.SetImageToButton(buttons[i], infos[i].ImageName, ContentAlignment.MiddleLeft);
            }
        }

        /// <summary>A button's command, by its name in the panel.</summary>
        private void Execute(string command)
        {
            try
            {
                // Names other than those listed below do nothing.
                switch (command)
                {
                    case "properties":
                        pages.SelectedIndex = 0;
                        break;
                    case "members":
                        pages.SelectedIndex = 1;
                        break;
                    case "save":
                        Save();
                        break;
                    case "join":
                        // Join, agree and refuse act on Group. Group is null while a group is
                        // being created.
                        Group.ExecuteVerb(PMMenuVerb.JoinGroup, null, this);
                        break;
                    case "agree":
                        Group.ExecuteVerb(PMMenuVerb.ConfirmJoinGroup, null, this);
                        break;
                    case "refuse":
                        Group.ExecuteVerb(PMMenuVerb.RollbackJoinGroup, null, this);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors, including those from Save, are shown and not rethrown.
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        private void Save()
        {
            // an empty or invalid name is refused, as the desktop's group pane refuses it
            if (!StringUtilities.IsValidPathName(groupName.Text))
            {
                PMZalreTix.Root.PromptFactory.ShowError("Message.group_name_invalid", this);
                return;
            }
            // The checked members are read once, before the create and update paths split.
            List<Guid> checkedPeers = memberList.CheckedItems.Cast<PeerItem>().Select(p => p.Peer.Id).ToList();
            PMGroup group = Group;
            if (group == null)
            {
                string password = string.Empty;
                if (chkPwd.Checked)
                {
                    PasswordBox box = PMZalreTix.Root.PromptFactory.CreatePasswordBox(LocalizedString.Get("Message.ForSecurization"));
                    // Cancelling the password dialog stops the creation with an error, and nothing
                    // is created.
                    if (box.ShowNewPasswordDialog(this) != UIResult.OK)
                    {
                        PMZalreTix.Root.PromptFactory.ShowError("Message.PwdRequired", this);
                        return;
                    }
                    password = box.Password;
                }
                // the moderator is always a member
                if (!checkedPeers.Contains(panelInfo.Moderator))
                    checkedPeers.Add(panelInfo.Moderator);
                // The name is trimmed but the description is not. Type index 0 maps to
                // (XGroupType)1.
                PMZalreTix.Root.GroupService.CreateGroup(groupName.Text.Trim(), groupDescr.Text, (XGroupType)(groupType.SelectedIndex + 1),
                    checkedPeers, panelInfo.Moderator, password, chkPwd.Checked, null, null);
                return;
            }
            // The trimmed name is compared, so changes only in surrounding spaces cause no update.
            if (group.Name != groupName.Text.Trim() || group.Description != groupDescr.Text)
                PMZalreTix.Root.GroupService.Update(group.Id, groupName.Text.Trim(), groupDescr.Text);
            // Only newly checked peers are joined. Unchecking a member removes no one.
            foreach (Guid peer in checkedPeers.Where(p => !PMZalreTix.Root.GroupService.IsMember(p, group.Id)))
                PMZalreTix.Root.GroupService.Join(group.Id, peer, LocalizedString.Get("default_msg"));
        }

        private class PeerItem
        {
            public readonly XPeer Peer;
            public PeerItem(XPeer p) { Peer = p; }
            public override string ToString() { return Peer.Name; }
        }
    }
}
