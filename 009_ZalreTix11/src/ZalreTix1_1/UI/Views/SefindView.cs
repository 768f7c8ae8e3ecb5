/*
 * Hosts a find pane that searches for peers or groups and turns its hits into explorer nodes.
 * UpdateView subscribes to the explorer's group and peer discovery events, whose result lists feed
 * the pane, then sets up and loads the pane and hooks its Found event. Found selects the contacts
 * or working-groups node when there are several hits, and loads, adds and selects the node when
 * there is one. UnLoadView detaches all three handlers and unloads the pane; disposing this view
 * disposes the pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.Localization;
using ZalreTix1_1.Explorer;
using Com.EltaNex.Common.GroupService;
using ZalreTix1_1.Explorer.Nodes;
using ZalreTix1_1.Explorer.Nodes.Grp;
using ZalreTix1_1.UI.Panes;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix1_1.UI.Views
{
    public partial class SEFindView : UIItemView
    {
        public SEFindView()
        {
            InitializeComponent();
            Disposed += new EventHandler(SEFindView_Disposed);
        }

        /// <summary>
        /// The object state is read as a bool; when it is null or another type the cast throws, the
        /// exception is swallowed and the search defaults to groups.
        /// </summary>
        private bool GroupSearch
        {
            get
            {
                bool groupSearch = true;
                try 
                {
                    groupSearch = (bool)Properties.ObjectState; 
                }
                catch  
                {
                }
                return groupSearch;
            }
        }

        public override void UnLoadView()
        {
            ExplorerManager.GroupService.GroupDiscovered -= new GroupDiscoveredHandler(GroupService_GroupDiscovered);
            ExplorerManager.PeerService.PeerDiscovered -= new PeerDiscoveredHandler(PeerService_PeerDiscovered);            
            findPane1.Found -= new EventHandler<FoundEventArgs>(findPane1_Found);
            findPane1.UnLoadPane();
        }

        private void SEFindView_Disposed(object sender, EventArgs e)
        {
            findPane1.Dispose();
        }

        public override void UpdateView(bool force)
        {
            // Each handler is removed before it is added, so repeated UpdateView calls leave
            // exactly one subscription per event.
            ExplorerManager.GroupService.GroupDiscovered -= new GroupDiscoveredHandler(GroupService_GroupDiscovered);
            ExplorerManager.PeerService.PeerDiscovered -= new PeerDiscoveredHandler(PeerService_PeerDiscovered);
            ExplorerManager.GroupService.GroupDiscovered += new GroupDiscoveredHandler(GroupService_GroupDiscovered);
            ExplorerManager.PeerService.PeerDiscovered += new PeerDiscoveredHandler(PeerService_PeerDiscovered);

            findPane.TitleImage = Properties.TitleImage;
            findPane.Text = Properties.Title;

            // Initialize the findpane
            findPane1.BackButton = false;
            // Group or peer search is chosen before InitPane and LoadPane run.
            findPane1.GroupSearch = GroupSearch;
            findPane1.InitPane(ExplorerManager.PeerService, ExplorerManager.GroupService);
            findPane1.LoadPane();
            // The same remove-then-add pattern keeps a single Found handler.
            findPane1.Found -= new EventHandler<FoundEventArgs>(findPane1_Found);
            findPane1.Found += new EventHandler<FoundEventArgs>(findPane1_Found);
        }

        /// <summary>
        /// Only pid and ml reach the pane; the exception, the local flag and sid are ignored.
        /// </summary>
        void PeerService_PeerDiscovered(Exception e, bool local, Guid sid, System.Collections.IList ml, Guid pid)
        {
            findPane1.AddResults(pid, ml);            
        }

        void findPane1_Found(object sender, FoundEventArgs e)
        {
            // e.Peers selects the contact branch; otherwise the hits are treated as groups.
            if (e.Peers)
            {
                // Several hits select the contacts list itself; a single hit is cast to a peer,
                // loaded, added under contacts and selected.
                if (e.Objects.Count > 1)
                    OnSelectTreeNode(new SelectTreeNodeArgs(ExplorerManager.ContactsNode));
                else
                {
                    UIItemNode u = ContactNode.LoadItem((IPeer)e.Objects[0]);
                    // A null node from LoadItem leaves the selection unchanged.
                    if (u != null)
                    {
                        ExplorerManager.ContactsNode.AddNode(u);
                        OnSelectTreeNode(new SelectTreeNodeArgs(u));
                    }
                }
            }
            else
            {
                // Several group hits select the working-groups node; a single hit is cast to a
                // group and added there.
                if (e.Objects.Count > 1)
                    OnSelectTreeNode(new SelectTreeNodeArgs(ExplorerManager.WorkingGroups));
                else
                {
                    UIItemNode u = GroupNode.LoadItem((Com.EltaNex.Common.GroupService.IGroup)e.Objects[0]);
                    if (u != null)
                    {
                        ExplorerManager.WorkingGroups.AddNode(u);
                        OnSelectTreeNode(new SelectTreeNodeArgs(u));
                    }
                }

            }
        }

        /// <summary>
        /// Handled the same way as peer discoveries: only pid and ml are passed to the pane.
        /// </summary>
        void GroupService_GroupDiscovered(Exception e, bool local, Guid sid, System.Collections.IList ml, Guid pid)
        {
            findPane1.AddResults(pid, ml);
        }

        private void findPane1_Load(object sender, EventArgs e)
        {

        }
    }
}
