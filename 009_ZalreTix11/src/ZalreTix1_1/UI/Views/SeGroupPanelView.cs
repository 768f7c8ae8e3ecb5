/*
 * Hosts a group pane, inside a titled panel, for the group behind the selected explorer node.
 * UpdateView runs on the UI thread, reattaches the refresh handler, hands the group and the
 * explorer's peer and group services to the pane, loads it and only then shows it; the filled flag
 * keeps the pane's Load handler from hiding it again. A refresh from the pane adds that group as a
 * working-group node and selects it. A join request asks the user for a message and sends a join
 * action. UnLoadView detaches the refresh handler and unloads the pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Com.EltaNex.Common.UI.NextUI;
using UILogic.Panes;
using UILogic.Forms;

using ZalreTix1_1.Explorer.Nodes.Grp;
using Com.EltaNex.Common.GroupService;
using ZalreTix1_1.Explorer;
using UILogic;
using Com.EltaNex.Common.Localization;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using CustomUIControls;


namespace ZalreTix1_1.UI.Views
{
    public partial class SEGroupPanelView : UIItemView
    {
        public SEGroupPanelView()
        {
            InitializeComponent();
            
            // At run time the pane stays hidden until UpdateView has filled it.
            if (!DesignMode)
                groupPane21.Visible = false;

            // The designer places the pane beside the panel; moving it into the panel and docking
            // it to fill makes it size with the panel.
            if (Controls.Contains(groupPane21))            
            {
                Controls.Remove(groupPane21);
                customPanel1.Controls.Add(groupPane21);
                groupPane21.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// True whenever the view properties carry any object state; UpdateView then opens the pane
        /// at index 1 instead of 0.
        /// </summary>
        public bool Members
        {
            get
            {
                return Properties.ObjectState != null;
            }
        }

        public Com.EltaNex.Common.GroupService.IGroup CurrentGroup
        {
            get
            {
                Com.EltaNex.Common.GroupService.IGroup g = null;
                // Group, content and users-in-group nodes each carry a group; any other node, or
                // no node, yields null.
                if (ItemNode is GroupNode)
                    g = ((GroupNode)ItemNode).Group;
                else if (ItemNode is ContentNode)
                    g = ((ContentNode)ItemNode).Group;
                else if (ItemNode is UsersInGroupNode)
                    g = ((UsersInGroupNode)ItemNode).Group;
                return g;
            }
        }


        public override void UnLoadView()
        {
            groupPane21.RefreshGroup -= new SERefreshEventHandler(groupPane21_RefreshGroup);
            groupPane21.UnLoadPane();
        }

        public override void UpdateView(bool force)
        {
            // When called off the UI thread, the method queues itself with BeginInvoke and returns
            // at once, so the pane is only touched on its own thread.
            if (InvokeRequired)
                this.BeginInvoke(new MethodInvoker(delegate { UpdateView(force); }));
            else
            {
                // Find the menus
                SetDynamicMenus();

                // Removing before adding keeps exactly one subscription however often UpdateView
                // runs.
                groupPane21.RefreshGroup -= new SERefreshEventHandler(groupPane21_RefreshGroup);
                groupPane21.RefreshGroup += new SERefreshEventHandler(groupPane21_RefreshGroup);
                customPanel1.TitleImage = Properties.TitleImage;
                customPanel1.Text = Properties.Title;
                groupPane21.CurrentGroup = CurrentGroup;
                groupPane21.InitPane(ExplorerManager.PeerService, ExplorerManager.GroupService, ExplorerManager.GroupUILogic);
                groupPane21.SelectedIndex = Members ? 1 : 0;
                groupPane21.LoadPane();
                // Set before the pane is made visible, so a Load raised by showing it finds the
                // flag already true.
                filled = true;
                groupPane21.Visible = true;
                groupPane21.Focus();
            }
            
        }
        private void groupPane21_RefreshGroup(object sender, SEActionEventArgs e)
        {
            // The element is cast to a group, so any other type throws here; a null node from
            // LoadItem means nothing is added or selected.
            GroupNode g = GroupNode.LoadItem((Com.EltaNex.Common.GroupService.IGroup)e.Element);
            if(g!=null)
            {
                ExplorerManager.WorkingGroups.AddNode(g);
                OnSelectTreeNode(new SelectTreeNodeArgs(g));
            }
        }
        private void groupPane21_AskJoinGroup(object sender, EventArgs e)
        {
            // Any exception from the join dialog or request is shown in an error box instead of
            // reaching the pane.
            try
            {
                GroupPane2 gcp = sender as GroupPane2;

                if (gcp != null)
                {
                    // The follow-up note appears only after a request was actually sent, and only
                    // if DialogBox.ShouldAsk allows it for this key.
                    if (AskForJoinGroup(gcp.CurrentGroup))
                    {
                        // Show to dialog for a new member
                        if (DialogBox.ShouldAsk("Menu.JoinGrp"))
                            DialogBox.ShowDialog(this, "Menu.JoinGrp", LocalizedString.Get("Message.JoinGrp"), MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private bool AskForJoinGroup(Com.EltaNex.Common.GroupService.IGroup grp)
        {
            IPeer local = ExplorerManager.PeerService.Local;
            Assert.IsValid(grp);

            // A current member or a revoked peer gets an alert and no request; only other peers
            // reach the message editor.
            if (grp.IsMember(local))
            {
                MessageBoxHelper.Get().ShowAlert("invalid_group");
                return false;
            }
            else if (grp.IsRevoked(local.Id))
            {
                MessageBoxHelper.Get().ShowAlert("cannot_join_revoked");
                return false;
            }
            else
            {
                // The editor starts prefilled with the localized default message.
                MessageEditor me = new MessageEditor();
                me.DefaultMessage = LocalizedString.Get("default_msg");
                me.StartFlash(true);
                // Only OK sends the join action, with an empty Guid and the typed message;
                // cancelling returns false, so no note follows.
                if (me.ShowDialog(this) == DialogResult.OK) 
                {
                    // Ask to join the group
                    grp.AskForAction(local, Guid.Empty, GroupAction.Join, me.Message);
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Starts false and is set by the first completed UpdateView; nothing resets it.
        /// </summary>
        private bool filled;

        private void groupPane21_Load(object sender, EventArgs e)
        {
            // Hides the pane again on load; UpdateView makes it visible once it is filled (under
            // Mono the pane loads when UpdateView shows it: a filled pane stays).
            if (!filled)
                groupPane21.Visible = false;
        }
    }
}
