/*
 * A Windows Forms user control that forms the main explorer screen: a tree view on the left, a
 * tabbed view area under a header panel on the right, and a footer text box that can be collapsed
 * or expanded. Selecting a tree node shows its tooltip text in the footer, loads the node's view
 * through the shared ViewLoader, sets its menus and updates the "nav_parent" menu item. The
 * constructor subscribes to the events of the static PMZalreTix.Root, and each handler updates the
 * tree nodes, the open views in the ViewManager and the navigation history. The Disposed handler
 * detaches most of those handlers and disposes the view manager and loader. The Load handler adds
 * the four root nodes and makes the profile node current.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.PM;
using ZalreTix.Client;
using ZalreTix.Client.UIAdapters.WinForms;
using System.Collections.Generic;
using System.Linq;
using ZalreTix.Commands.Static;
using ZalreTix.Menus;
using PMUpdateStyle = ZalreTix.Client.PM.PMObjectUpdateStyle;


namespace ZalreTix
{
    public class SEUIMain : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private HeaderPanel headerPanelEx1;
        private CustomUIControls.MultiPageTabControl pageTabControl2;
        private Label label1;
        private Panel panel2;
        private SETreeView seTreeView1;
        private Panel panel3;
        private TextBox txtResume;
        private FlowLayoutPanel flowLayoutPanel1;
        private PictureBox pctExpender;
        private Label lblExpender;
        /// <summary>
        /// Pixels the footer text box grows or shrinks per animation step in Expand and Collapse.
        /// </summary>
        const int ExpenderStep = 10;
        /// <summary>
        /// Created once in the constructor around pageTabControl2 and the header panel. The
        /// tree-selection events it raises are routed back into the tree view here.
        /// </summary>
        private readonly Explorer.ViewManager viewManager;
        public Explorer.ViewManager ViewManager { get { return viewManager; } }
        private ToolTip toolTip1;
        /// <summary> 
        /// 需要设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Expanded height of the footer text box, taken in the constructor. It is both the target
        /// of Expand and the threshold BtnCollapseExpand uses to decide which way to toggle.
        /// </summary>
        private readonly int maxTextHeight;

        /// <summary>
        /// Order matters: the designer controls must exist before the image list, the view manager
        /// and the footer height are set up from them.
        /// </summary>
        public SEUIMain()
        {
            InitializeComponent();

            // The tree's image list is assigned here, before SEUIMain_Load adds any root nodes.
            seTreeView1.ImageList = SEImageListHelper.ImageList;
            seTreeView1.LoadView += new EventHandler<LoadViewEventArgs>(TreeView1_LoadView);

            // The view manager is given the tab control as its view host and the header panel
            // wrapped in a CPHeaderPanel.
            viewManager = new Explorer.ViewManager(
                pageTabControl2, new CPHeaderPanel(headerPanelEx1));
            viewManager.SelectTreeItem += ViewManager_SelectTreeItem;
            viewManager.SelectRootTreeItem += ViewManager_SelectRootTreeItem;
            viewManager.LoadDynamicMenus += ViewManagerLoadDynamicMenus;

            // The Disposed event, not the Dispose override, is where the PM and router
            // subscriptions are detached.
            Disposed+=new EventHandler(SEUIMain_Disposed);
            // Localize text
            Com.EltaNex.Common.Localization.LocalizedString.LocalizeComponents(this);

            // Read after InitializeComponent and localization, so it is the height the text box
            // actually starts with, which is its expanded state.
            maxTextHeight = txtResume.Height;            
            // The down arrow matches the expanded state, the same image Expand sets when it
            // finishes.
            this.pctExpender.Image = Com.EltaNex.UI.ImageHelper.TryGetBitmap("bullet_arrow_down");
            this.toolTip1.SetToolTip(this.lblExpender, Com.EltaNex.Common.Localization.LocalizedString.Get("Help.FooterText"));
            this.toolTip1.SetToolTip(this.pctExpender, Com.EltaNex.Common.Localization.LocalizedString.Get("Help.FooterText"));
            // Add event listeners
            try
            {
                // If any subscription throws, the catch below reports it and the remaining
                // subscriptions are skipped, but the constructor still completes.
                CommandEventRouter.BackToParentFolder += CommandEventRouter_BackToParentFolder;

                PMZalreTix.Root.PMLoadView += LoadView;
                PMZalreTix.Root.PMObjectChanged += ObjectChanged;

                PMZalreTix.Root.PMMemberAdded += MemberAdded;
                PMZalreTix.Root.PMMemberDeleted += MemberDeleted;
                PMZalreTix.Root.PMContactDeleted += ContactDeleted;
                PMZalreTix.Root.PMContactCreated += ContactCreated;

                PMZalreTix.Root.FolderDelete += Root_FolderDelete;
                PMZalreTix.Root.FolderCreated += Root_FolderCreated;

                PMZalreTix.Root.DocumentDelete += Root_DocumentDelete;
                PMZalreTix.Root.DocumentCreated += Root_DocumentCreated;
                PMZalreTix.Root.DocumentCheckIn += Root_DocumentCheckIn;
                PMZalreTix.Root.DocumentCheckOutCancelled += Root_DocumentCheckOutCancelled;

                PMZalreTix.Root.PMMessageDeleted += MessageDeleted;
                PMZalreTix.Root.PMMessageReceived += MessageReceived;
                PMZalreTix.Root.PMMessageSent += MessageSent;

                PMZalreTix.Root.PMGroupCreated += GroupCreated;
                PMZalreTix.Root.PMGroupDeleted += GroupDeleted;

                PMZalreTix.Root.PMReleaseCreated += ReleaseCreated;
                PMZalreTix.Root.PMReleaseDeleted += ReleaseDeleted;
            }
            catch (Exception ex)
            {
                // The inner try swallows a failure of the error prompt itself, so construction
                // never throws from here.
                try
                {
                    SESrv.Instance.Prompt.ShowError(ex);
                }
                catch
                {

                }

            }
        }

        /// <summary>
        /// Set from outside; while it is null, RefreshBackToParent leaves the "nav_parent" item
        /// untouched.
        /// </summary>
        private MenuBuilder navigationMenu;

        public MenuBuilder NavigationMenu
        {
            get { return navigationMenu; }
            set { navigationMenu = value; }
        }

        /// <summary>
        /// Forwards the routed "back to parent" command to the tree view, which does the
        /// navigation.
        /// </summary>
        void CommandEventRouter_BackToParentFolder(object sender, EventArgs e)
        {
            this.seTreeView1.BackToParentFolder();
        }
      
        /// <summary>
        /// Shows the tooltip text of the first selected item in the footer. A null or empty
        /// selection leaves the footer unchanged. The update is posted to the UI thread when
        /// needed.
        /// </summary>
        void ViewManagerLoadDynamicMenus(object sender, SEItemSelectedEventArgs e)
        {

            if (e.ItemNodes != null && e.ItemNodes.Count > 0)
            {
                MethodInvoker show = () => this.SetStatus(e.ItemNodes[0].ToolTipText);

                if (this.txtResume.InvokeRequired)
                    this.txtResume.BeginInvoke(show);
                else show();
            }
        }

        /// <summary>
        /// Runs on the UI thread or re-posts itself there with BeginInvoke, so it returns before
        /// the text is set when called from another thread. Bare "\n" is turned into "\r\n" because
        /// a multiline TextBox breaks lines only on CRLF, so "a\nb" shows as two lines. Any
        /// exception, including one from null text, is shown through the prompt.
        /// </summary>
        private void SetStatus(string text)
        {
            try
            {
                if (this.txtResume.InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)(() => this.SetStatus(text))); // If InvokeRequired is True, this is executed in the UI thread.
                    return;
                }

                this.txtResume.Text = text.Replace("\n", "\r\n");

            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Selects the tree node for an item chosen in a view. If the item is null or its key has
        /// no bag or tree node, nothing changes.
        /// </summary>
        private void ViewManager_SelectTreeItem(object sender, SelectTreeItemArgs e)
        {
            try
            {
               
                if (e.Item == null) return;

                TreeNodeBag bag = seTreeView1.GetBag(e.Item.Key);
                if (bag == null || bag.TreeNode == null) return;                

                try
                {
                    // BeginUpdate suppresses repainting while the node is populated, expanded and
                    // selected. The finally block always calls EndUpdate so the tree is not left
                    // frozen.
                    bag.TreeNode.TreeView.BeginUpdate();
                    bag.PopulateNode(false);
                    bag.TreeNode.Expand();
                    bag.TreeNode.TreeView.SelectedNode = bag.TreeNode;
                    seTreeView1.SetCurrentNode(e.Item);
                }
                finally
                {
                    bag.TreeNode.TreeView.EndUpdate();
                }
            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError(ex);
            }

        }

        /// <summary>
        /// Selects the first root node whose item has the requested node type. If none matches,
        /// nothing happens.
        /// </summary>
        private void ViewManager_SelectRootTreeItem(object sender, SelectRootTreeItemArgs e)
        {
            try
            {
               List<TreeNodeBag> treeNodes = seTreeView1.GetRootNodes();
               TreeNodeBag node = treeNodes.Find(bag => bag.ItemNode != null && bag.ItemNode.NodeType == e.NodeType);
                
                if (node!=null && node.TreeNode != null)
                {
                    node.PopulateNode(false);
                    node.TreeNode.Expand();
                    node.TreeNode.TreeView.SelectedNode = node.TreeNode;                    
                    // The two flags passed here are the same ones SEUIMain_Load uses when it makes
                    // the profile node current.
                    seTreeView1.SetCurrentNode(node.TreeNode, false, true);

                }
            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError(ex);
            }
        }

        /// <summary>
        /// Detaches the static router and PM handlers so the long-lived Root no longer holds this
        /// control. Any failure is reported with the method name as a prefix instead of being
        /// thrown.
        /// </summary>
        void SEUIMain_Disposed(object sender, EventArgs e)
        {
           try
            {
                CommandEventRouter.BackToParentFolder -= CommandEventRouter_BackToParentFolder;

                if (PMZalreTix.Root != null)
                {
                    // Clears the prompt factory's container before unsubscribing.
                    PMZalreTix.Root.PromptFactory.Container = null;
                    PMZalreTix.Root.PMLoadView -= LoadView;
                    PMZalreTix.Root.PMObjectChanged -= ObjectChanged;
                    PMZalreTix.Root.PMMemberAdded -= MemberAdded;
                    PMZalreTix.Root.PMMemberDeleted -= MemberDeleted;
                    PMZalreTix.Root.PMContactDeleted -= ContactDeleted;
                    PMZalreTix.Root.PMContactCreated -= ContactCreated;
                    PMZalreTix.Root.FolderDelete -= Root_FolderDelete;
                    PMZalreTix.Root.FolderCreated -= Root_FolderCreated;
                    PMZalreTix.Root.DocumentDelete -= Root_DocumentDelete;
                    PMZalreTix.Root.DocumentCreated -= Root_DocumentCreated;
                    PMZalreTix.Root.PMMessageDeleted -= MessageDeleted;
                    PMZalreTix.Root.PMMessageReceived -= MessageReceived;
                    PMZalreTix.Root.PMMessageSent -= MessageSent;
                    PMZalreTix.Root.PMGroupCreated -= GroupCreated;
                    PMZalreTix.Root.PMGroupDeleted -= GroupDeleted;
                    PMZalreTix.Root.PMReleaseCreated -= ReleaseCreated;
                    PMZalreTix.Root.PMReleaseDeleted -= ReleaseDeleted;
                }

                // The loader is a shared static instance, and it is disposed together with this
                // control.
                Explorer.ViewLoader.Loader.Dispose();

                if (viewManager != null)
                {
                    viewManager.SelectTreeItem -= ViewManager_SelectTreeItem;
                    viewManager.LoadDynamicMenus -= ViewManagerLoadDynamicMenus;
                    viewManager.Dispose();
                }           


                                
            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError("SEUIMain_Disposed : " + ex);               
            }
        }


        /// <summary>
        /// Loads the view, then updates the "nav_parent" menu item to match the current tree
        /// selection.
        /// </summary>
        public void LoadView(SEViewProperty viewProperty)
        {
            Explorer.ViewLoader.Loader.LoadView(viewProperty);

            RefreshBackToParent();
        }

        /// <summary>
        /// Uses the blocking Invoke to run on the UI thread. "nav_parent" is enabled only when the
        /// selected tree node has a parent, so it is disabled on a root node or when nothing is
        /// selected.
        /// </summary>
        void RefreshBackToParent()
        {
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(RefreshBackToParent));
            else
            {
                if (NavigationMenu != null)
                {
                    System.Windows.Forms.ToolStripItem item = NavigationMenu.GetMenu("nav_parent");
                    if (item != null)
                        item.Enabled = this.seTreeView1.SelectedNode != null && this.seTreeView1.SelectedNode.Parent != null;
                }
            }
        }

        /// <summary>
        /// Handles a view request raised by a PM object. If the object's ItemNode is not an
        /// ISEItemNode, the cast gives null and LoadViewAndMenu does nothing.
        /// </summary>
        void LoadView(object sender, PMLoadViewArgs e)
        {
            try
            {
                ISEItemNode itemNode = e.PMObject.ItemNode as ISEItemNode;
                LoadViewAndMenu(itemNode, e.ViewName);
            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError("Root_PMLoadView " + ex);
            }
        }

        /// <summary>
        /// Items with the NoClick attribute get no view, but their menus are still set. A null view
        /// property also skips loading and still sets the menus.
        /// </summary>
        private void LoadViewAndMenu(ISEItemNode itemNode, ViewType viewName)
        {
            if (itemNode == null) return;
            if (!itemNode.SupportAttribute(SEItemAttribute.NoClick))
            {
                SEViewProperty viewProperty = itemNode.GetViewProperties(viewName);
                if (viewProperty != null)
                    LoadView(viewProperty);
            }

            Explorer.ViewLoader.Loader.SetMenus(new ISEItemNode[] { itemNode });

           
        }

        /// <summary>
        /// Handles a tree selection by showing the item's tooltip text in the footer, then loading
        /// its view and menus.
        /// </summary>
        void TreeView1_LoadView(object sender, LoadViewEventArgs e)
        {
            try
            {
                if (e != null && e.ItemNode != null)
                {                  
                    this.SetStatus(e.ItemNode.ToolTipText);
                    LoadViewAndMenu(e.ItemNode, e.ViewName);
                  
                }
            }
            catch (Exception ex)
            {
                // The error is suppressed when SupportAttribute reports the combined NoClick |
                // NoCollapsed flags for the item. Otherwise it is shown.
                if (e != null && e.ItemNode != null)
                {
                    if (e.ItemNode.SupportAttribute(SEItemAttribute.NoClick | SEItemAttribute.NoCollapsed))
                        return;
                }
                SESrv.Instance.Prompt.ShowError(ex, false);
            }

        }


        /// <summary>
        /// Builds the tree in display order: the local peer's profile, then working groups,
        /// contacts and messages. The start-up tips are shown asynchronously when enabled, and the
        /// profile node is made current. Both the error and a failing error prompt are contained.
        /// </summary>
        private void SEUIMain_Load(object sender, System.EventArgs e)
        {
            try
            {
                // The local peer's Id is used to look up this user's own contact for the profile
                // node.
                Guid localId = SESrv.Instance.PeerService.GetLocalPeer().Id;
                PMContact pmMyContact = PMZalreTix.Root.PMContacts[localId];

                TreeNode profileNode = seTreeView1.AddRootNode(new TreeNodeBag(new Explorer.Root.ProfileNode(pmMyContact)));

                seTreeView1.AddRootNode(new TreeNodeBag(new Explorer.Root.WorkingGroupsNode()));
                seTreeView1.AddRootNode(new TreeNodeBag(new Explorer.Root.ContactsNode()));
                seTreeView1.AddRootNode(new TreeNodeBag(new Explorer.Root.MessagesNode()));

                if (Forms.TipsForm.IsTipsAtStart)
                    Forms.TipsForm.ASyncShowTips(base.ParentForm);

                seTreeView1.SetCurrentNode(profileNode, true, true);
                
            }
            catch (Exception ex)
            {
                try
                {
                    SESrv.Instance.Prompt.ShowError("SEUIMain_Load " + ex);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The Style flags are bit-tested independently. For example, UpdateChildren | SetCurrent
        /// refreshes the node's data, repopulates its children and may reselect it. A plain update
        /// only refreshes the data.
        /// </summary>
        void ObjectChanged(object sender, PMObjectChangedArgs e)
        {
            if (e.PmObject != null)
            {
                TreeNodeBag bag = seTreeView1.GetBag(e.PmObject.Key);                
                if (bag != null)
                {
                    bag.UpdateData();

                    if ((e.Style & PMUpdateStyle.UpdateChildren) == PMUpdateStyle.UpdateChildren)
                        bag.PopulateNode(false);

                    if ((e.Style & PMUpdateStyle.SetCurrent) == PMUpdateStyle.SetCurrent)
                    {
                        if (viewManager.CurrentView != null && viewManager.CurrentView.ItemNode != null)
                        {
                            ISEItemNode itemNode = viewManager.CurrentView.ItemNode;

                            // Reselects the changed object only when it matches the current view
                            // under either of these comparisons, so an unrelated change does not
                            // move the tree selection.
                            if (itemNode.Id == e.PmObject.Id || (itemNode.PMObject != null && itemNode.PMObject.GroupId == itemNode.Id))
                                seTreeView1.SetCurrentNode(e.PmObject);
                        }
                    }
                }
                
                // The view manager is updated even when the object has no tree bag. The item node
                // is passed when there is one, otherwise only the key.
                if (e.PmObject.ItemNode is ISEItemNode)
                    viewManager.Update((ISEItemNode)e.PmObject.ItemNode);
                else viewManager.Update(e.PmObject.Key);
            }


        }

       

        /// <summary>
        /// History entries are removed before the open views are deleted.
        /// </summary>
        private void ReleaseDeleted(object sender, PMReleaseArgs e)
        {
            RemoveFromHistory(e.Release.Id, Remote.Dto.XObjectType.Release);

            viewManager.Delete(e.Release);
        }

        private void ReleaseCreated(object sender, PMReleaseArgs e)
        {
            // Builds a release node and adds it only to Group views whose Id equals the release's
            // ParentId.
            ISEItemNode releaseNode = Explorer.ZalreTixNodeFactory.Create(e.Release);

            viewManager.AddItemNode(releaseNode, view => view.ItemNode != null && view.ItemNode.NodeType == SEItemNodeType.Group && view.ItemNode.Id == releaseNode.PMObject.ParentId);
        }

        private void MessageSent(object sender, PMMessageArgs e)
        {
            // Adds a sent message to SentMessages views, then refreshes the message tree nodes.
            ISEItemNode messageNode = Explorer.ZalreTixNodeFactory.Create(e.Message);
            viewManager.AddItemNode(messageNode, view => view != null && view.ItemNode != null && view.ItemNode.NodeType == SEItemNodeType.SentMessages);
            RefreshMessagesTreeNodes();
        }

        private void MessageReceived(object sender, PMMessageArgs e)
        {
            // A received message is added to both ReceivedMessages and MessageRoot views.
            ISEItemNode messageNode = Explorer.ZalreTixNodeFactory.Create(e.Message);
            viewManager.AddItemNode(messageNode, view => view != null && view.ItemNode != null && (view.ItemNode.NodeType == SEItemNodeType.ReceivedMessages ||view.ItemNode.NodeType == SEItemNodeType.MessageRoot));
            RefreshMessagesTreeNodes();
        }

        /// <summary>
        /// Refreshes the data of the direct children of the MessageRoot root node only. If that
        /// root is absent, nothing happens.
        /// </summary>
        private void RefreshMessagesTreeNodes()
        {
            List<TreeNodeBag> treeNodes = seTreeView1.GetRootNodes();
            TreeNodeBag node = treeNodes.Find(bag => bag.ItemNode!=null && bag.ItemNode.NodeType == SEItemNodeType.MessageRoot);

            if (node!=null)
                node.Bags.ForEach(bag => bag.UpdateData());
        }        

        private void MessageDeleted(object sender, PMMessageArgs e)
        {
            RemoveFromHistory(e.Message.Id, Remote.Dto.XObjectType.Message);

            viewManager.Delete(e.Message);
            RefreshMessagesTreeNodes();
        }

        /// <summary>
        /// The tree node is removed only when the group has an ISEItemNode and the peer is a
        /// PMMember. The peer is always removed from the views.
        /// </summary>
        private void MemberDeleted(object sender, PMMemberArgs e)
        {
            RemoveFromHistory(e.Peer.Id, Remote.Dto.XObjectType.Contact);

            ISEItemNode groupNode = e.Group.ItemNode as ISEItemNode;
            if (groupNode != null && e.Peer is PMMember)
            {
                seTreeView1.Delete(e.Peer);
            }
            viewManager.Delete(e.Peer);

        }


        /// <summary>
        /// Adds a new member under the group's members child node in the tree, then to the group's
        /// Working or PickingList views. Nothing happens unless the group has an ISEItemNode and
        /// the peer is a PMMember.
        /// </summary>
        private void MemberAdded(object sender, PMMemberArgs e)
        {
            ISEItemNode groupNode = e.Group.ItemNode as ISEItemNode;
            if (groupNode != null && e.Peer is PMMember)
            {
                ISEItemNode memberNone = Explorer.ZalreTixNodeFactory.Create((PMMember)e.Peer);
                TreeNodeBag bag = seTreeView1.GetBag(groupNode.Key);

                if (bag != null && bag.TreeNode != null)
                {
                    // Searches only the direct children of the group node for the members node's
                    // key. The new node is added only when exactly one node matches.
                    TreeNode[] nodes = bag.TreeNode.Nodes.Find(e.Group.GroupMembers.Key, false);
                    if (nodes.Length == 1)
                    {
                        TreeNodeBag memberGroupNode = nodes[0].Tag as TreeNodeBag;
                        if (memberGroupNode != null && memberGroupNode.TreeNode != null)
                        {
                            TreeNodeBag.AddNode(memberGroupNode.TreeNode, memberNone, e.Style);
                        }
                    }
                }


                viewManager.AddItemNode(memberNone, view => view.ItemNode != null &&
                    (view.ItemNode.NodeType == SEItemNodeType.Working ||
                    view.ItemNode.NodeType == SEItemNodeType.PickingList) &&
                    view.ItemNode.Id == groupNode.Id);

            }
        }

        /// <summary>
        /// Clears history first, then removes the group from the views and from the tree.
        /// </summary>
        private void GroupDeleted(object sender, GroupArgs e)
        {
            RemoveFromHistory(e.Group.Id, Remote.Dto.XObjectType.Group);

            viewManager.Delete(e.Group);
            seTreeView1.Delete(e.Group);
        }

        /// <summary>
        /// Adds a new group under the WorkingGroupRoot root node and to WorkingGroupRoot views. The
        /// root is populated before the new node is added to it.
        /// </summary>
        private void GroupCreated(object sender, GroupArgs e)
        {
            ISEItemNode groupNode = Explorer.ZalreTixNodeFactory.Create(e.Group);

            List<TreeNodeBag> treeNodes = seTreeView1.GetRootNodes();
            TreeNodeBag node = treeNodes.Find(bag => bag.ItemNode!=null && bag.ItemNode.NodeType == SEItemNodeType.WorkingGroupRoot);
            if (node!=null)
            {
                node.PopulateNode(false);
                TreeNodeBag.AddNode(node.TreeNode, groupNode, e.Style);
            }

            viewManager.AddItemNode(groupNode, view => view != null && view.ItemNode != null && view.ItemNode.NodeType == SEItemNodeType.WorkingGroupRoot);
        }

        /// <summary>
        /// Adds the new folder under its parent folder's tree node when the tree already has a bag
        /// for that parent.
        /// </summary>
        private void Root_FolderCreated(object sender, PMFolderArgs e)
        {
            ISEItemNode folderNode = Explorer.ZalreTixNodeFactory.Create(e.Child);
            TreeNodeBag bag = seTreeView1.GetFolderBag(e.ParentFolder);
            if (bag != null)
                TreeNodeBag.AddNode(bag.TreeNode, folderNode, e.Style);

            // The new folder goes only into an open view of its parent. A trash folder is added to
            // TrashBin or TrashDirectory views, and any other folder only to views that are neither, which
            // keeps trash items out of the normal content view and normal folders out of the bin.
            viewManager.AddItemNode(folderNode, view => view != null && view.ItemNode != null
                && view.ItemNode.Id == e.Child.ParentId
                && (e.Child is PMTrashFolder ?
                    view.ItemNode.NodeType == SEItemNodeType.TrashBin || view.ItemNode.NodeType == SEItemNodeType.TrashDirectory :
                  !(view.ItemNode.NodeType == SEItemNodeType.TrashBin || view.ItemNode.NodeType == SEItemNodeType.TrashDirectory))); 
        }


        /// <summary>
        /// Removes a folder from history, the tree and the views. A folder directly under the group
        /// root folder (ParentFolder.Id equals the group Id) sits in the tree under the group's
        /// RecycleBin or GroupContent node, depending on whether it is a trash folder. Other
        /// folders sit under their parent folder.
        /// </summary>
        private void Root_FolderDelete(object sender, PMFolderArgs e)
        {
            RemoveFromHistory(e.Child.Id, Remote.Dto.XObjectType.Folder);

            if (e.ParentFolder.Id == e.Child.GroupId)
            {
                // If the group is not in PMGroups, the tree is left as is, but the views are still
                // updated below.
                PMGroup group = PMZalreTix.Root.PMGroups[e.Child.GroupId];
                if (group != null)
                {
                    if (e.Child is PMTrashFolder)
                        seTreeView1.Delete(group.RecycleBin, e.Child);
                    else seTreeView1.Delete(group.GroupContent, e.Child);
                }
            }
            else seTreeView1.Delete(e.ParentFolder, e.Child);

            viewManager.Delete(e.Child);
        }

        /// <summary>
        /// Removes navigation history entries tied to a deleted object. Entries with no item or PM
        /// object are kept. An entry is removed when its item has the deleted Id. When the entry's
        /// object has a backing Object, it is also removed if it lies in a deleted group, if it is
        /// a descendant of a deleted folder per FolderService, or if its ParentId is the deleted
        /// Id.
        /// </summary>
        private void RemoveFromHistory(Guid id, Remote.Dto.XObjectType objectType)
        {
            // Where is deferred, so this predicate runs when the sequence is enumerated.
            IEnumerable<SEViewProperty> remove = viewManager.PreviousAndNextList.Where(viewProperty =>
                {
                    if (viewProperty == null) return false;

                    ISEItemNode item = viewProperty.ItemNode;
                    IPMObject pmObject = item == null ? null : item.PMObject;
                    Remote.Dto.IXObject xobject = pmObject == null ? null : pmObject.Object;

                    if (item == null || pmObject == null) return false;

                    if (item.Id == id) return true;

                    if (xobject != null)
                    {
                        // Example: deleting group G removes every history entry whose object has
                        // GroupId G, whatever its depth.
                        if (objectType == Remote.Dto.XObjectType.Group && pmObject.GroupId == id)
                            return true;
                        if (objectType == Remote.Dto.XObjectType.Folder && PMZalreTix.Root.FolderService.IsDescendantOf(id, item.Id))
                            return true;
                        if (pmObject.ParentId == id)
                            return true;
                    }
                    return false; 
                });

            viewManager.RemoveFromHistory(remove);

        }

        /// <summary>
        /// Check-in removes the document only from CheckOutDocument views. Other views keep it.
        /// </summary>
        private void Root_DocumentCheckIn(object sender, PMDocumentArgs e)
        {
            viewManager.Delete(e.Child, view => view != null && view.ItemNode != null && view.ItemNode.NodeType == SEItemNodeType.CheckOutDocument);
        }

        private void Root_DocumentCheckOutCancelled(object sender, PMDocumentArgs e)
        {
            // Cancelling a check-out removes the document from CheckOutDocument views, the same as
            // a check-in.
            viewManager.Delete(e.Child, view => view != null && view.ItemNode != null && view.ItemNode.NodeType == SEItemNodeType.CheckOutDocument);
        }

        private void Root_DocumentCreated(object sender, PMDocumentArgs e)
        {
            //不要在这里添加TreeNode，每次增加或者删除都会引发刷新TreeNode的问题。
            ISEItemNode documentNode = Explorer.ZalreTixNodeFactory.Create(e.Child);
            
            // The same placement rule as for folders: a trash document is added only to TrashBin
            // or TrashDirectory views of its parent, and any other document only to the parent's other
            // views.
            viewManager.AddItemNode(documentNode, view => view != null && view.ItemNode != null && view.ItemNode.Id == e.Child.ParentId
                && (e.Child is PMTrashDocument ?
                   view.ItemNode.NodeType == SEItemNodeType.TrashBin || view.ItemNode.NodeType == SEItemNodeType.TrashDirectory :
                 !(view.ItemNode.NodeType == SEItemNodeType.TrashBin || view.ItemNode.NodeType == SEItemNodeType.TrashDirectory)));
        }

        /// <summary>
        /// A deleted document is removed from history and from the open views.
        /// </summary>
        private void Root_DocumentDelete(object sender, PMDocumentArgs e)
        {
            RemoveFromHistory(e.Child.Id, Remote.Dto.XObjectType.Document);

            viewManager.Delete(e.Child);
        }


        /// <summary>
        /// Removes the contact from history, the tree and the views, in that order.
        /// </summary>
        private void ContactDeleted(object sender, PMPeerArgs e)
        {
            RemoveFromHistory(e.Peer.Id, Remote.Dto.XObjectType.Contact); 

            seTreeView1.Delete(e.Peer);
            viewManager.Delete(e.Peer);

        }

        /// <summary>
        /// Adds the new contact under the ContactRoot root node, when present, and to ContactRoot
        /// views.
        /// </summary>
        private void ContactCreated(object sender, PMPeerArgs e)
        {
            ISEItemNode contactNode = Explorer.ZalreTixNodeFactory.Create((PMContact)e.Peer);

            List<TreeNodeBag> treeNodes = seTreeView1.GetRootNodes();
            TreeNodeBag bag = treeNodes.Find(node => node!=null && node.ItemNode!=null && node.ItemNode.NodeType == SEItemNodeType.ContactRoot);

            if (bag!=null && bag.TreeNode!=null)
                TreeNodeBag.AddNode(bag.TreeNode, contactNode, null, true);


            viewManager.AddItemNode(contactNode, view => view != null && view.ItemNode != null && view.ItemNode.NodeType == SEItemNodeType.ContactRoot);
        }

        /// <summary>
        /// components holds toolTip1, which was created with it as its container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// 设计器支持所需的方法 - 不要使用代码编辑器 
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel2 = new System.Windows.Forms.Panel();
            this.seTreeView1 = new ZalreTix.Client.UIAdapters.WinForms.SETreeView();
            this.headerPanelEx1 = new ZalreTix.Client.UIAdapters.WinForms.HeaderPanel();
            this.pageTabControl2 = new CustomUIControls.MultiPageTabControl();
            this.label1 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.pctExpender = new System.Windows.Forms.PictureBox();
            this.lblExpender = new System.Windows.Forms.Label();
            this.txtResume = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.headerPanelEx1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctExpender)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(656, 459);
            this.panel1.TabIndex = 5;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel1.Controls.Add(this.panel2);
            this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.splitContainer1.Panel2.Controls.Add(this.headerPanelEx1);
            this.splitContainer1.Panel2.Margin = new System.Windows.Forms.Padding(3);
            this.splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.splitContainer1.Size = new System.Drawing.Size(656, 459);
            this.splitContainer1.SplitterDistance = 159;
            this.splitContainer1.TabIndex = 3;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.seTreeView1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(159, 456);
            this.panel2.TabIndex = 0;
            // 
            // seTreeView1
            // 
            this.seTreeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.seTreeView1.ImageList = null;
            this.seTreeView1.Location = new System.Drawing.Point(0, 0);
            this.seTreeView1.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.seTreeView1.Name = "seTreeView1";
            this.seTreeView1.Size = new System.Drawing.Size(157, 454);
            this.seTreeView1.TabIndex = 2;
            // 
            // headerPanelEx1
            // 
            this.headerPanelEx1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.headerPanelEx1.BorderColor = System.Drawing.Color.DimGray;
            this.headerPanelEx1.BorderWidth = 1;
            this.headerPanelEx1.Controls.Add(this.pageTabControl2);
            this.headerPanelEx1.Controls.Add(this.label1);
            this.headerPanelEx1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerPanelEx1.ForeColor = System.Drawing.Color.Black;
            this.headerPanelEx1.HeaderColor = System.Drawing.Color.Black;
            this.headerPanelEx1.HeaderColor1 = System.Drawing.Color.White;
            this.headerPanelEx1.HeaderColor2 = System.Drawing.Color.White;
            this.headerPanelEx1.HeaderFont = new System.Drawing.Font("Verdana", 8F, System.Drawing.FontStyle.Bold);
            this.headerPanelEx1.HeaderHeight = 25;
            this.headerPanelEx1.HeaderText = "Title";
            this.headerPanelEx1.Icon = null;
            this.headerPanelEx1.IconTransparentColor = System.Drawing.Color.White;
            this.headerPanelEx1.Location = new System.Drawing.Point(0, 0);
            this.headerPanelEx1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.headerPanelEx1.Name = "headerPanelEx1";
            this.headerPanelEx1.Padding = new System.Windows.Forms.Padding(1, 26, 1, 1);
            this.headerPanelEx1.Size = new System.Drawing.Size(493, 456);
            this.headerPanelEx1.TabIndex = 1;
            // 
            // pageTabControl2
            // 
            this.pageTabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageTabControl2.Location = new System.Drawing.Point(1, 31);
            this.pageTabControl2.Name = "pageTabControl2";
            this.pageTabControl2.SelectedIndex = 0;
            this.pageTabControl2.SimpleMode = true;
            this.pageTabControl2.SimpleModeInDesign = true;
            this.pageTabControl2.Size = new System.Drawing.Size(491, 424);
            this.pageTabControl2.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(1, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(491, 5);
            this.label1.TabIndex = 3;
            // 
            // panel3
            // 
            this.panel3.AutoSize = true;
            this.panel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.flowLayoutPanel1);
            this.panel3.Controls.Add(this.txtResume);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 459);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(656, 69);
            this.panel3.TabIndex = 6;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.pctExpender);
            this.flowLayoutPanel1.Controls.Add(this.lblExpender);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(654, 23);
            this.flowLayoutPanel1.TabIndex = 6;
            this.flowLayoutPanel1.Click += new System.EventHandler(this.BtnCollapseExpand);
            // 
            // pctExpender
            // 
            this.pctExpender.Location = new System.Drawing.Point(3, 3);
            this.pctExpender.Name = "pctExpender";
            this.pctExpender.Size = new System.Drawing.Size(16, 16);
            this.pctExpender.TabIndex = 5;
            this.pctExpender.TabStop = false;
            this.pctExpender.MouseLeave += new System.EventHandler(this.Expender_MouseLeave);
            this.pctExpender.Click += new System.EventHandler(this.BtnCollapseExpand);
            this.pctExpender.MouseHover += new System.EventHandler(this.Expender_MouseHover);
            // 
            // lblExpender
            // 
            this.lblExpender.AutoSize = true;
            this.lblExpender.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblExpender.Location = new System.Drawing.Point(25, 3);
            this.lblExpender.Margin = new System.Windows.Forms.Padding(3);
            this.lblExpender.Name = "lblExpender";
            this.lblExpender.Size = new System.Drawing.Size(93, 16);
            this.lblExpender.TabIndex = 6;
            this.lblExpender.Text = "Message.Collapse";
            this.lblExpender.MouseLeave += new System.EventHandler(this.Expender_MouseLeave);
            this.lblExpender.Click += new System.EventHandler(this.BtnCollapseExpand);
            this.lblExpender.MouseHover += new System.EventHandler(this.Expender_MouseHover);
            // 
            // txtResume
            // 
            this.txtResume.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.txtResume.BackColor = System.Drawing.Color.White;
            this.txtResume.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtResume.Location = new System.Drawing.Point(0, 23);
            this.txtResume.Multiline = true;
            this.txtResume.Name = "txtResume";
            this.txtResume.ReadOnly = true;
            this.txtResume.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtResume.ShortcutsEnabled = false;
            this.txtResume.Size = new System.Drawing.Size(654, 41);
            this.txtResume.TabIndex = 4;
            // 
            // SEUIMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SEUIMain";
            this.Size = new System.Drawing.Size(656, 528);
            this.Load += new System.EventHandler(this.SEUIMain_Load);
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.headerPanelEx1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pctExpender)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Only the picture box gets a hover border. The label shares the handler and is ignored.
        /// </summary>
        void Expender_MouseHover(object sender, EventArgs e)
        {
            if (sender is PictureBox)
                ((PictureBox)sender).BorderStyle = BorderStyle.FixedSingle;
        }

        void Expender_MouseLeave(object sender, EventArgs e)
        {
            if (sender is PictureBox)
                ((PictureBox)sender).BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// Toggles the footer by its current height. For example, with a maximum of 41, a height of
        /// 41 collapses it, and a height at or below zero after Collapse expands it.
        /// </summary>
        private void BtnCollapseExpand(object sender, EventArgs e)
        {
            bool isCollapsed = this.txtResume.Height >= maxTextHeight;
            if (isCollapsed)
                Collapse();
            else
                Expand();
        }

        /// <summary>
        /// Grows the text box in steps of ExpenderStep until it reaches at least maxTextHeight.
        /// Application.DoEvents pumps pending messages after each step so each size is painted,
        /// which animates the change. The arrow and label then switch to "collapse".
        /// </summary>
        private void Expand()
        {
            while (this.txtResume.Height < maxTextHeight)
            {
                this.txtResume.Height += ExpenderStep;
                Application.DoEvents();
            }
            this.pctExpender.Image = Com.EltaNex.UI.ImageHelper.TryGetBitmap("bullet_arrow_down");
            this.lblExpender.Text = Com.EltaNex.Common.Localization.LocalizedString.Get("Message.Collapse");
        }

        /// <summary>
        /// Shrinks the text box in steps of ExpenderStep until its height is no longer above zero.
        /// For example, from 41 it goes 31, 21, 11, 1, then takes one more step. panel3 is AutoSize
        /// with GrowAndShrink, so the footer panel follows the text box.
        /// </summary>
        private void Collapse()
        {
            while (this.txtResume.Height > 0)
            {
                this.txtResume.Height -= ExpenderStep;
                Application.DoEvents();
            }
            // The up arrow and the localized "Message.Expend" text mark the collapsed state for
            // the next toggle.
            this.pctExpender.Image = Com.EltaNex.UI.ImageHelper.TryGetBitmap("bullet_arrow_up");
            this.lblExpender.Text = Com.EltaNex.Common.Localization.LocalizedString.Get("Message.Expend");
        }

    }
}
