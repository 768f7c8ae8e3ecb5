/*
 * Connects a WinForms explorer, made of a tree in the left panel and one swappable item view in
 * the right panel, to the peer, folder, group and document services and to the peer monitor and
 * permission manager. The service objects and the four root nodes live in static fields shared by
 * every instance, so the services must be assigned through the static properties before
 * BuildExplorer subscribes to their events and fills the tree. Tree and right-view events route
 * through LoadView, which reuses the right view while the requested view type stays the same and
 * otherwise replaces it. Service event handlers locate the affected nodes, then add, delete or
 * refresh them in the tree. They also mirror the change into the right view when it shows the
 * parent, list or object concerned, and several of them first marshal to the UI thread with
 * BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTix1_1.Explorer.Nodes;
using ZalreTix1_1.Explorer.Nodes.Grp;
using ZalreTix1_1.Explorer.Nodes.Msg;
using SEInterfaces.UILogic;
using SEInterfaces.MsgBox;
using SEInterfaces;
using System.Drawing;
using ZalreTix1_1.UI.TODO;
using ZalreTix1_1.UI.Views;
using ZalreTix1_1.Explorer.UpperMenu;

using Characteristics = SEInterfaces.PeerCharacteristic;
namespace ZalreTix1_1.Explorer
{
    public class ExplorerManager : IDisposable
    {
        /// <summary>
        /// The root nodes are static and assigned by BuildExplorer, so the static read-only
        /// properties below and the static event handlers see the nodes of whichever instance built
        /// its tree last. They stay null until BuildExplorer runs.
        /// </summary>
        private static ZalreTix1_1.Explorer.Nodes.ContactsNode m_contactsNodes;
        
        /// <summary>
        /// The service fields are static and only assigned through their setters. RegisterEvents
        /// and UnRegisterEvents reach them through the properties, so each must be set before
        /// BuildExplorer and must still be the same object when Dispose runs; otherwise the
        /// handlers are detached from a different instance than the one they were attached to.
        /// </summary>
        private static Com.EltaNex.Common.FolderService.IFolderService m_fs;

        private static Com.EltaNex.Common.GroupService.IGroupService m_gs;

        private static ZalreTix1_1.Explorer.Nodes.MessagesNode m_messagesNode;

        private static ZalreTix1_1.Explorer.Nodes.ProfilNode m_profileNode;

        private static Com.EltaNex.Common.PeerService.IPeerService m_ps;
        
        private static ZalreTix1_1.Explorer.Nodes.WorkingGroupsNode m_workingGroupNode;
        
        private static IFolderLogic folderUILogic;

        private static System.Windows.Forms.Form containerForm;

        private static SEInterfaces.IDocumentService m_ds;

        private static IRightLogic rightUILogic;

        /// <summary>
        /// This property has no backing field: each read asks UILogic.UILogicSingleton, so callers
        /// get whatever it returns at that moment. DocumentUILogic works the same way.
        /// </summary>
        public static IGroupLogic GroupUILogic
        {
            get { return UILogic.UILogicSingleton.GetGroupLogic(); }
        }

        public static IRightLogic RightUILogic
        {
            get { return ExplorerManager.rightUILogic; }
            set { ExplorerManager.rightUILogic = value; }
        }
        public static IDocumentLogic DocumentUILogic
        {
            get { return UILogic.UILogicSingleton.GetDocumentLogic(); }
        }

        public static IDocumentService DocumentService
        {
            get { return ExplorerManager.m_ds; }
            set { ExplorerManager.m_ds = value; }
        }

        public static Form ContainerForm
        {
            get { return ExplorerManager.containerForm; }
            set { ExplorerManager.containerForm = value; }
        }

        public static Com.EltaNex.Common.FolderService.IFolderService FolderService
        {
            get { return ExplorerManager.m_fs; }
            set { ExplorerManager.m_fs = value; }
        }

        public static IFolderLogic FolderUILogic
        {
            get { return ExplorerManager.folderUILogic; }
            set { ExplorerManager.folderUILogic = value; }
        }

        

        public static Com.EltaNex.Common.PeerService.IPeerService PeerService
        {
            get { return ExplorerManager.m_ps; }
            set { ExplorerManager.m_ps = value; }
        }


        public static Com.EltaNex.Common.GroupService.IGroupService GroupService
        {
            get { return ExplorerManager.m_gs; }
            set { ExplorerManager.m_gs = value; }
        }

        public static WorkingGroupsNode WorkingGroups
        {
            get
            {
                return ExplorerManager.m_workingGroupNode;
            }
        }

        public static MessagesNode MsgNodes
        {
            get
            {
                return ExplorerManager.m_messagesNode;
            }
        }

        public static ContactsNode ContactsNode
        {
            get
            {
                return ExplorerManager.m_contactsNodes;
            }
        }

        public static ProfilNode ProfileNode
        {
            get
            {
                return ExplorerManager.m_profileNode;
            }
        }

        private readonly Panel m_leftPanel;

        /// <summary>
        /// This is the current right-hand view. It is null before the first LoadView and whenever
        /// creating a view yields no UIItemView. Most handlers check it for null and compare its
        /// ItemNode or ViewName before pushing changes into it.
        /// </summary>
        private UIItemView m_rightView;

        private readonly Panel m_rightPanel;

        /// <summary>
        /// Holds the type of the view last requested through LoadView. A request for the same type
        /// reuses m_rightView and only swaps its properties. A different type tears the old view
        /// down and builds a new one.
        /// </summary>
        private Type m_prevViewType = null;

        /// <summary>
        /// Receives the info tip of the last selected item in m_treeView_LoadDynamicMenus. The
        /// write is marshalled with BeginInvoke when the event is raised off the control's thread.
        /// </summary>
        private readonly Control m_status;

        private readonly UITreeView m_treeView;

        /// <summary>
        /// Used by the message handlers, which add an item without checking what the right view
        /// shows. With no right view installed, the node is simply not shown by this call.
        /// </summary>
        private void AddRightPaneItem(UIItemNode itemNode)
        {
            if (null != this.m_rightView)
            {
                this.m_rightView.AddItem(itemNode);
            }
        }

        /// <summary>
        /// Subscribes through the static service properties, so PeerService, FolderService,
        /// GroupService and DocumentService must be non-null before BuildExplorer calls this.
        /// Otherwise the first null one throws NullReferenceException partway through, with the
        /// earlier handlers already attached. Every subscription here has a matching removal in
        /// UnRegisterEvents.
        /// </summary>
        private void RegisterEvents()
        {
            this.m_treeView.LoadView += m_treeView_LoadView;
            this.m_treeView.LoadDynamicMenus += m_treeView_LoadDynamicMenus;

            // PeerMonitor and PermissionManager events are static members. Their handlers
            // therefore keep this instance reachable and keep firing until UnRegisterEvents
            // removes them.
            Com.EltaNex.Common.Global.PeerMonitor.PeerStateChanged += PeerMonitor_PeerStateChanged;
            Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.PermissionChanged += PermissionManager_PermissionChanged;

            PeerService.PeerMessageReceived += PeerService_PeerMessageReceived;
            PeerService.PeerCreatedOrModified += PeerService_PeerCreatedOrModified;
            PeerService.PeerDeleted += PeerService_PeerDeleted;
            PeerService.PeerAcceptationRequest += PeerService_PeerAcceptationRequest;
            PeerService.PeerMessageSent += PeerService_PeerMessageSent;

            FolderService.FolderCreatedOrModified += FolderService_FolderCreatedOrModified;
            FolderService.FolderDeleted += FolderService_FolderDeleted;
            FolderService.FolderDataChanged += FolderService_FolderDataChanged;
            FolderService.FolderMoveList += FolderService_FolderMoveList;
            FolderService.FolderDeleteList += FolderService_FolderDeleteList;
            FolderService.RemoveElementUINeeded += FolderService_RemoveElementUINeeded;
            FolderService.AddElementUINeeded += FolderService_AddElementUINeeded;
            FolderService.FolderUndeleted += FolderService_FolderUndeleted;
            FolderService.FolderDestroyed += FolderService_FolderDestroyed;

            GroupService.GroupDataChanged += GroupService_GroupDataChanged;
            GroupService.GroupDelegationChanged += GroupService_GroupDelegationChanged;
            GroupService.GroupDeleted += GroupService_GroupDeleted;
            GroupService.GroupPeerJoinAsked += GroupService_GroupPeerJoinAsked;
            GroupService.GroupPeerJoined += GroupService_GroupPeerJoined;
            GroupService.GroupPeerLeaved += GroupService_GroupPeerLeaved;
            GroupService.GroupPeerRevoked += GroupService_GroupPeerRevoked;
            GroupService.GroupPeerUnrevoked += GroupService_GroupPeerUnrevoked;
            GroupService.GroupStateChanged += GroupService_GroupStateChanged;
            GroupService.GroupUndeleted += GroupService_GroupUndeleted;
            GroupService.GroupWelcomePeer += GroupService_GroupWelcomePeer;
            GroupService.GroupRefresh += GroupService_GroupRefresh;
            GroupService.EmptyBin += GroupService_EmptyBin;

            DocumentService.DocumentCreatedOrModified += DocumentService_DocumentCreatedOrModified;
            DocumentService.DocumentContentAdded += DocumentService_DocumentContentAdded;
            DocumentService.DocumentDataChanged += DocumentService_DocumentDataChanged;
            DocumentService.DocumentCheckedOut += DocumentService_DocumentCheckedOut;
            DocumentService.DocumentCheckOutCancelled += DocumentService_DocumentCheckOutCancelled;
            DocumentService.DocumentCheckedIn += DocumentService_DocumentCheckedIn;
            DocumentService.ReleaseDeleted += DocumentService_ReleaseDeleted;
            DocumentService.DocumentConflictsFound += DocumentService_DocumentConflictsFound;
            DocumentService.DocumentValidationConflictsFound += DocumentService_DocumentValidationConflictsFound;
            DocumentService.DocumentUndeleted += DocumentService_DocumentUndeleted;
            DocumentService.DocumentDestroyed += DocumentService_DocumentDestroyed;
        }

        /// <summary>
        /// This is the counterpart of RegisterEvents and is called only from Dispose. It clears
        /// ItemNodeCache first, then detaches the tree events and disposes the tree, and only then
        /// unhooks the service events.
        /// </summary>
        private void UnRegisterEvents()
        {
            ItemNodeCache.ClearCache();

            this.m_treeView.LoadView -= m_treeView_LoadView;
            this.m_treeView.LoadDynamicMenus -= m_treeView_LoadDynamicMenus;
            this.m_treeView.Dispose();

            Com.EltaNex.Common.Global.PeerMonitor.PeerStateChanged -= PeerMonitor_PeerStateChanged;
            Com.EltaNex.Common.CalneDex.Permissions.PermissionManager.PermissionChanged -= PermissionManager_PermissionChanged;

            PeerService.PeerMessageReceived -= PeerService_PeerMessageReceived;
            PeerService.PeerCreatedOrModified -= PeerService_PeerCreatedOrModified;
            PeerService.PeerDeleted -= PeerService_PeerDeleted;
            PeerService.PeerAcceptationRequest -= PeerService_PeerAcceptationRequest;
            PeerService.PeerMessageSent -= PeerService_PeerMessageSent;

            FolderService.FolderCreatedOrModified -= FolderService_FolderCreatedOrModified;
            FolderService.FolderDeleted -= FolderService_FolderDeleted;
            FolderService.FolderDataChanged -= FolderService_FolderDataChanged;
            FolderService.FolderMoveList -= FolderService_FolderMoveList;
            FolderService.FolderDeleteList -= FolderService_FolderDeleteList;
            FolderService.RemoveElementUINeeded -= FolderService_RemoveElementUINeeded;
            FolderService.AddElementUINeeded -= FolderService_AddElementUINeeded;
            FolderService.FolderUndeleted -= FolderService_FolderUndeleted;
            FolderService.FolderDestroyed -= FolderService_FolderDestroyed;

            GroupService.GroupDataChanged -= GroupService_GroupDataChanged;
            GroupService.GroupDelegationChanged -= GroupService_GroupDelegationChanged;
            GroupService.GroupDeleted -= GroupService_GroupDeleted;
            GroupService.GroupPeerJoinAsked -= GroupService_GroupPeerJoinAsked;
            GroupService.GroupPeerJoined -= GroupService_GroupPeerJoined;
            GroupService.GroupPeerLeaved -= GroupService_GroupPeerLeaved;
            GroupService.GroupPeerRevoked -= GroupService_GroupPeerRevoked;
            GroupService.GroupPeerUnrevoked -= GroupService_GroupPeerUnrevoked;
            GroupService.GroupStateChanged -= GroupService_GroupStateChanged;
            GroupService.GroupUndeleted -= GroupService_GroupUndeleted;
            GroupService.GroupWelcomePeer -= GroupService_GroupWelcomePeer;
            GroupService.GroupRefresh -= GroupService_GroupRefresh;
            GroupService.EmptyBin -= GroupService_EmptyBin;

            DocumentService.DocumentCreatedOrModified -= DocumentService_DocumentCreatedOrModified;
            DocumentService.DocumentContentAdded -= DocumentService_DocumentContentAdded;
            DocumentService.DocumentDataChanged -= DocumentService_DocumentDataChanged;
            DocumentService.DocumentCheckedOut -= DocumentService_DocumentCheckedOut;
            DocumentService.DocumentCheckOutCancelled -= DocumentService_DocumentCheckOutCancelled;
            DocumentService.DocumentCheckedIn -= DocumentService_DocumentCheckedIn;
            DocumentService.ReleaseDeleted -= DocumentService_ReleaseDeleted;
            DocumentService.DocumentConflictsFound -= DocumentService_DocumentConflictsFound;
            DocumentService.DocumentValidationConflictsFound -= DocumentService_DocumentValidationConflictsFound;
            DocumentService.DocumentUndeleted -= DocumentService_DocumentUndeleted;
            DocumentService.DocumentDestroyed -= DocumentService_DocumentDestroyed;
        }

        /// <summary>
        /// Refreshes every presentation of one object: each tree bag stored under the type/id key
        /// and each matching item in the right view gets NotifyUpdate. The message handlers pass
        /// Guid.Empty, so their key is the node type followed by an all-zero GUID.
        /// </summary>
        private void NotifyUpdates(Com.EltaNex.UI.NodeType nodeType, Guid id)
        {
            foreach (TreeViewNodeBag tnb in this.FindTreeViewNodeBag(nodeType, id))
            {
                if (null != tnb.ItemNode)
                {
                    tnb.ItemNode.NotifyUpdate();
                }
            }
            // The tree bags are refreshed even when no right view exists. A null result from
            // FindItems is treated as no match.
            if (this.m_rightView != null)
            {
                IEnumerable<UIItemNode> l = this.m_rightView.FindItems(nodeType, id);
                if (l != null)
                {
                    foreach (UIItemNode p in l)
                    {
                        p.NotifyUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// This is an iterator method: nothing runs, not even FindBags, until the caller enumerates
        /// the result. The returned sequence is never null, so a missing or empty bag list just
        /// yields nothing.
        /// </summary>
        private IEnumerable<TreeViewNodeBag> FindTreeViewNodeBag(Com.EltaNex.UI.NodeType nodeType, Guid id)
        {
            // The key is the numeric node type, an underscore, and the GUID in its default
            // hyphenated form. For example, a node type whose value is 5 with id Guid.Empty gives
            // "5_00000000-0000-0000-0000-000000000000". Lookups succeed only if the tree stored
            // its bags under the same format; elsewhere this class builds lookup keys with
            // ItemNodeCache.CreateCommonKey.
            string key = Convert.ToInt32(nodeType).ToString() + "_" + id;
            IList<TreeViewNodeBag> l = this.m_treeView.FindBags(key);
            if (null != l && l.Count > 0)
            {
                foreach (TreeViewNodeBag bag in l)
                {
                    yield return bag;
                }
            }
        }

        /// <summary>
        /// Shared by the tree and the right view, since m_rightView_LoadDynamicMenus forwards here.
        /// The toolbar's dynamic items are rebuilt for the whole selection, while the status
        /// control shows the info tip of the last selected item only.
        /// </summary>
        private void m_treeView_LoadDynamicMenus(object sender, ItemSelectedEventArgs e)
        {
            SEToolStripManager.SetDynamicItem(e.ItemNodes);
            MethodInvoker method = delegate { 
                // When the selection list is null or empty, the status text is left as it was; a
                // null last entry clears it. Bare LF breaks in the tip are rewritten to CRLF
                // before display.
                if (e.ItemNodes != null && e.ItemNodes.Count > 0)
                {
                    UIItemNode uItem = e.ItemNodes[e.ItemNodes.Count - 1];
                    if (uItem != null)
                        m_status.Text = e.ItemNodes[e.ItemNodes.Count - 1].GetInfoTip().Replace("\n", "\r\n");
                    else
                        m_status.Text = string.Empty;
                }
            };

            // Only the status update is marshalled: BeginInvoke queues it on the thread that owns
            // m_status and returns at once. SetDynamicItem above has already run on the raising
            // thread.
            if (m_status.InvokeRequired)
                m_status.BeginInvoke(method);
            else
                method(); 
        }

        /// <summary>
        /// Handles a LoadView request raised by the right view. Content providers and named views
        /// are opened directly through the tree handler. Any other item is opened by finding, or
        /// creating, its tree node and selecting it in the tree.
        /// </summary>
        private void m_rightView_LoadView(object sender, LoadViewEventArgs e)
        {
            if (null != e.ItemNode)
            {
                if (e.ItemNode.SupportAttribute(UIItemAttribute.IsContentProvider) || !string.IsNullOrEmpty(e.ViewName))
                {
                    m_treeView_LoadView(sender, e);
                }
                else
                {
                    // Looks up bags by the item's own key. A non-null list with entries means the
                    // item already has a tree node, so the first bag is populated with
                    // PopulateNode(false) and its node is selected.
                    IList<TreeViewNodeBag> list = this.m_treeView.FindBags(e.ItemNode.Key);
                    if (null != list)
                    {
                        if (list.Count > 0)
                        {
                            list[0].PopulateNode(false);
                            this.m_treeView.SelectNode(list[0].TreeNode);
                        }
                        else
                        {
                            // The item has no tree node yet. An item without a parent cannot be
                            // placed in the tree, so its default right view (empty view name) is
                            // loaded straight into the right pane.
                            UIItemNode pnode = e.ItemNode.Parent;
                            if (null == pnode)
                            {
                                UIViewProperty viewProp = e.ItemNode.GetRightView(string.Empty);
                                this.LoadView(viewProp);
                            }
                            else
                            {
                                // For a DirectoryNode whose IsBackFolder is true, the lookup moves
                                // one level further up to the grandparent, and decNode stays
                                // non-null to remember this. For every other item decNode is reset
                                // to null.
                                DirectoryNode decNode = e.ItemNode as DirectoryNode;
                                if (null != decNode && decNode.IsBackFolder)
                                    pnode = pnode.Parent;
                                else
                                    decNode = null;

                                // A directory item whose parent, after the step above, is a group
                                // node is attached to that group's ContentNode. It is then
                                // selected if attaching gave it a tree node.
                                if (pnode.NodeType == Com.EltaNex.UI.NodeType.GroupNode && e.ItemNode.NodeType == Com.EltaNex.UI.NodeType.DirectoryItemNode)
                                {
                                    ContentNode cn = ContentNode.LoadItem((Com.EltaNex.Common.GroupService.IGroup)pnode.Object);
                                    if (null != cn)
                                    {
                                        cn.AddNode(e.ItemNode);
                                        if (null != e.ItemNode.TreeNodeBag && null != e.ItemNode.TreeNodeBag.TreeNode)
                                            this.m_treeView.SelectNode(e.ItemNode.TreeNodeBag.TreeNode);
                                    }
                                }
                                else if (pnode.NodeType != Com.EltaNex.UI.NodeType.RootNode &&
                                         pnode.NodeType != Com.EltaNex.UI.NodeType.ProfileItemNode &&
                                         pnode.NodeType != Com.EltaNex.UI.NodeType.MessageNode &&
                                         pnode.NodeType != Com.EltaNex.UI.NodeType.AlertMessagesNode)
                                {
                                    // For any parent outside the root, profile item, message and
                                    // alert-message types, the parent's bag is found by
                                    // ItemNodeCache.CreateCommonKey and populated with
                                    // PopulateNode(true). The item's own bag is then looked up
                                    // again. Parents of the excluded types are left alone and
                                    // nothing is selected.
                                    IList<TreeViewNodeBag> lstNodeBag = this.m_treeView.FindBags(ItemNodeCache.CreateCommonKey(pnode.NodeType, pnode.Id));
                                    if (lstNodeBag != null && lstNodeBag.Count > 0)
                                    {
                                        TreeViewNodeBag nodeBag = lstNodeBag[0];
                                        nodeBag.PopulateNode(true);
                                        // An ordinary item is selected in the tree once its parent
                                        // is filled. For a back folder, the expanded ancestor
                                        // itself is selected instead.
                                        if (null == decNode)
                                        {
                                            list = this.m_treeView.FindBags(e.ItemNode.Key);
                                            if (list.Count > 0)
                                            {
                                                list[0].PopulateNode(false);
                                                this.m_treeView.SelectNode(list[0].TreeNode);
                                            }
                                        }
                                        else
                                        {
                                            this.m_treeView.SelectNode(nodeBag.TreeNode);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the single place that changes the right pane, used by the tree and right-view
        /// load handlers and by public callers. A null viewProp, or a manager without a right
        /// panel, is ignored.
        /// </summary>
        public void LoadView(UIViewProperty viewProp)
        {
            if (null == viewProp) return;
            if (null == m_rightPanel) return;
            // A call from another thread is re-queued onto the panel's UI thread with the same
            // argument and returns immediately, so the view swap below runs on the thread that
            // owns the controls.
            if (m_rightPanel.InvokeRequired)
            {
                m_rightPanel.BeginInvoke(new MethodInvoker(delegate { LoadView(viewProp); }));
                return;
            }

            bool bInstallView = false;

            // Only a change of view type replaces the control. The same type keeps the existing
            // instance, which just receives the new properties below.
            if (m_prevViewType != viewProp.ViewType)
            {
                bInstallView = true;
                if (null != this.m_rightView)
                {
                    // The old view's four event handlers are detached before it is removed from
                    // the panel and unloaded, so it cannot raise events into this manager while
                    // unloading. The finally block clears the field even if UnLoadView throws; the
                    // exception still propagates, but no stale view stays referenced.
                    try
                    {
                        this.m_rightView.SelectTreeNode -= new EventHandler<SelectTreeNodeArgs>(m_rightView_SelectTreeNode);
                        this.m_rightView.LoadView -= m_rightView_LoadView;
                        this.m_rightView.LoadDynamicMenus -= m_rightView_LoadDynamicMenus;
                        this.m_rightView.ClearDynamicsMenus -= m_rightView_ClearDynamicsMenus;

                        this.m_rightPanel.Controls.Remove(this.m_rightView);

                        this.m_rightView.UnLoadView();
                    }
                    finally
                    {
                        this.m_rightView = null;
                    }
                }
            }

            if (null != viewProp)
            {
                if (bInstallView)
                {
                   
                    UIItemView rightPanel;
                    // Activator.CreateInstance needs a public parameterless constructor on
                    // ViewType. A type that is not a UIItemView yields null through the as cast;
                    // in that case no view is installed and m_rightView stays null.
                    rightPanel = System.Activator.CreateInstance(viewProp.ViewType) as UIItemView;
                    if (null != rightPanel)
                    {
                        FormHelper.SetDefaultButton(ZalreTix1_1.UI.SEUIMain.Instance.ParentForm, null);
                        this.m_rightView = rightPanel as UIItemView;
                        this.m_rightView.SelectTreeNode += new EventHandler<SelectTreeNodeArgs>(m_rightView_SelectTreeNode);
                        this.m_rightView.LoadView += m_rightView_LoadView;
                        this.m_rightView.LoadDynamicMenus += m_rightView_LoadDynamicMenus;
                        this.m_rightView.ClearDynamicsMenus += m_rightView_ClearDynamicsMenus;
                        // The view is docked to fill so it follows the right panel's size. It is
                        // added to the panel only after all four event handlers are attached.
                        this.m_rightView.Location = new Point(0, 0);
                        this.m_rightView.Dock = DockStyle.Fill;
                        this.m_rightPanel.Controls.Add(rightPanel);
                    }
                }

                // Reached for both reused and new views. Dynamic toolbar items left from the
                // previous selection are cleared, then the view receives the new properties, the
                // ObjectState in its Tag, and UpdateView(false).
                if (null != this.m_rightView)
                {
                    SEToolStripManager.ClearDynamicItems();
                    this.m_rightView.Properties = viewProp;
                    this.m_rightView.Tag = viewProp.ObjectState;
                    this.m_rightView.UpdateView(false);
                }
                this.m_prevViewType = viewProp.ViewType;
            }
            else
            {
                this.m_prevViewType = null;
            }
        }

        /// <summary>
        /// Lets the right view ask for a tree selection. The item must already have a bag with a
        /// tree node, otherwise nothing happens. Exceptions are shown in an error box instead of
        /// being thrown back into the view that raised the event.
        /// </summary>
        private void m_rightView_SelectTreeNode(object sender, SelectTreeNodeArgs e)
        {
            try
            {
                if (null != e && null != e.ItemNode && null != e.ItemNode.TreeNodeBag && null != e.ItemNode.TreeNodeBag.TreeNode)
                    this.m_treeView.SelectNode(e.ItemNode.TreeNodeBag.TreeNode);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Handles tree selection: it asks the item for the right view matching the requested view
        /// name and loads it. An item that returns no view only refreshes the dynamic toolbar items
        /// for that single node, leaving the current right pane untouched. Errors are reported
        /// through MessageBoxHelper.
        /// </summary>
        private void m_treeView_LoadView(object sender, LoadViewEventArgs e)
        {
            try
            {
                if (null != e && null != e.ItemNode)
                {
                    UIViewProperty viewProp = e.ItemNode.GetRightView(e.ViewName);
                    if (null != viewProp)
                        LoadView(viewProp);
                    else
                    {
                        SEToolStripManager.SetDynamicItem(new UIItemNode[] { e.ItemNode });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Selection changes in the right view drive the same toolbar and status update as
        /// selections in the tree.
        /// </summary>
        private void m_rightView_LoadDynamicMenus(object sender, ItemSelectedEventArgs e)
        {
            this.m_treeView_LoadDynamicMenus(sender, e);
        }

        /// <summary>
        /// Errors from clearing the toolbar items are reported in a message box rather than thrown
        /// back into the right view.
        /// </summary>
        private void m_rightView_ClearDynamicsMenus(object sender, EventArgs e)
        {
            try
            {
                SEToolStripManager.ClearDynamicItems();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// Only builds the tree view inside the left panel; no events are subscribed and no nodes
        /// exist until BuildExplorer is called. The right panel is also used later by LoadView and
        /// FolderService_FolderMoveList to marshal onto its UI thread.
        /// </summary>
        public ExplorerManager(Panel leftPanel, Panel rightPanel, Control status)
        {
            this.m_status = status;
            this.m_leftPanel = leftPanel;
            this.m_rightPanel = rightPanel;
            this.m_treeView = new UITreeView();
            this.m_treeView.AddToControl(this.m_leftPanel);
            this.m_rightView = null;
        }

        /// <summary>
        /// Teardown order: handlers go first (UnRegisterEvents also clears ItemNodeCache and
        /// disposes the tree), then the right view is disposed if one is installed, then Dispose is
        /// called on the tree again. The static service and root-node fields are not reset.
        /// </summary>
        public void Dispose()
        { 
            UnRegisterEvents();
            if (null != this.m_rightView)
                this.m_rightView.Dispose();
            this.m_treeView.Dispose();
        }

        /// <summary>
        /// Subscribes every event, then creates the four root nodes and stores them in the static
        /// fields. They are added to the tree in this order: profile, working groups, contacts,
        /// messages.
        /// </summary>
        public void BuildExplorer()
        {
            RegisterEvents();

            TreeViewNodeBag profileBag;
            UIItemNode[] rootNodes;
            rootNodes = new UIItemNode[]
            {
                (m_profileNode=new ProfilNode()), 
                (m_workingGroupNode=new WorkingGroupsNode()),
                (m_contactsNodes=new ContactsNode()),
                (m_messagesNode = new MessagesNode())
            };
            // Only the profile bag is kept in a local, because UITreeView.Init receives it after
            // all four roots have been added.
            profileBag = new TreeViewNodeBag(rootNodes[0]);
            this.m_treeView.AddRootNode(profileBag);
            this.m_treeView.AddRootNode(new TreeViewNodeBag(rootNodes[1]));
            this.m_treeView.AddRootNode(new TreeViewNodeBag(rootNodes[2]));
            this.m_treeView.AddRootNode(new TreeViewNodeBag(rootNodes[3]));
            this.m_treeView.Init(profileBag);
        }

        /// <summary>
        /// Walks up from a folder through its ancestors, deleting trash-folder nodes in the group's
        /// recycle bin that have become empty. The walk stops at a null folder, at the group's root
        /// folder (Id equal to GroupId), when the group has no RecycleNode, when the folder has no
        /// trash node, or at the first ancestor that still has deleted objects and tree children.
        /// </summary>
        private static void RemoveEmptyFolderFromBin(IFolder parentFolder)
        {
            if (null == parentFolder)
                return;
            if (parentFolder.Id == parentFolder.GroupId)
                return;

            RecycleNode btn = RecycleNode.LoadItem(parentFolder.Group);
            if (null == btn)
                return;
            TrashDirectoryNode tdirNode = TrashDirectoryNode.LoadTrashItem(parentFolder);
            if (null != tdirNode)
            {
                // A trash folder is removed when its folder lists no deleted objects or its tree
                // node has no child nodes. Example: items were deleted from A/B and the last one
                // in B is restored. B's DeletedObject is then empty, so B's trash node is removed
                // and A is checked next; if A still lists deleted objects and has children, the
                // walk ends there.
                if (parentFolder.DeletedObject.Count == 0 || tdirNode.TreeNodeBag.TreeNode.Nodes.Count == 0)
                {
                    tdirNode.UIDelete();
                    RemoveEmptyFolderFromBin(parentFolder.Parent);
                }
            }
        }

        /// <summary>
        /// Puts a restored document back into the normal content tree. A document at group root
        /// (FolderId equal to GroupId) goes under the group's ContentNode. Otherwise a
        /// DirectoryNode for its folder is created and passed to the DirectoryNode overload first,
        /// so the ancestor chain is attached before the document is added to its folder.
        /// </summary>
        private void FromBinToContent(DocumentNode dn)
        {
            if (null == dn)
                return;
            if (dn.Document.FolderId == dn.Document.GroupId)
            {
                ContentNode cn = ContentNode.LoadItem(dn.Document.Group);
                if (null != cn)
                    cn.AddNode(dn);
            }
            else
            {
                DirectoryNode dirNode = DirectoryNode.CreateItem(dn.Document.Folder, false);
                FromBinToContent(dirNode);
                dirNode.AddNode(dn);
            }
            // Each recursion level hands its node to the right view whenever one exists, without
            // checking which item the view shows. Restoring a document in folder b inside folder a
            // therefore passes a, then b, then the document.
            if (null != m_rightView)
                m_rightView.AddItem(dn);
        }

        /// <summary>
        /// Same climb for folders. A folder whose ParentId equals its GroupId joins the ContentNode
        /// directly; any deeper folder first gets its parent attached recursively.
        /// </summary>
        private void FromBinToContent(DirectoryNode dn)
        {
            if (null == dn)
                return;
            if (dn.Folder.ParentId == dn.Folder.GroupId)
            {
                ContentNode cn = ContentNode.LoadItem(dn.Folder.Group);
                if (null != cn)
                    cn.AddNode(dn);
            }
            else
            {
                DirectoryNode dirNode = DirectoryNode.CreateItem(dn.Folder.Parent, false);
                FromBinToContent(dirNode);
                dirNode.AddNode(dn);
            }
            if (null != m_rightView)
                m_rightView.AddItem(dn);
        }

        /// <summary>
        /// A folder without a parent is not handled. Otherwise the folder is attached back into the
        /// content tree, and then the bin is pruned starting from its former parent.
        /// </summary>
        private void FolderService_FolderUndeleted(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IFolder f, Com.EltaNex.Common.PeerService.IPeer ac)
        {
            if (f.Parent == null)
                return;
            DirectoryNode dirNode = DirectoryNode.CreateItem(f, false);
            FromBinToContent(dirNode);
            RemoveEmptyFolderFromBin(f.Parent);
        }

        /// <summary>
        /// Rebuilds recycle-bin nodes after objects land in the bin. Only the CONTENTS_IN_BIN
        /// location is handled, and nothing happens if the group has no RecycleNode. Each parent
        /// folder in e.Parents that still lists deleted objects is refreshed: the group root
        /// repopulates the RecycleNode itself, while any other folder gets a trash node that is
        /// linked into the bin chain and repopulated.
        /// </summary>
        private void FolderService_AddElementUINeeded(object sender, RefreshElementUIArgs e)
        {
            if (e.Where == EnumRefreshWhere.CONTENTS_IN_BIN)
            {
                RecycleNode node = RecycleNode.LoadItem(e.Group);
                if (null == node)
                    return;
                Dictionary<Guid, IFolder> parents = e.Parents;
                IFolder parent;
                UIItemNode ui = null;
                foreach (Guid pid in parents.Keys)
                {
                    parent = parents[pid];
                    if (null == parent || parent.DeletedObject.Count == 0)
                        continue;
                    // Populated is cleared before PopulateNode(true) so the bag is treated as not
                    // yet filled.
                    if (parent.Id == e.Group.Id)
                    {
                        node.TreeNodeBag.Populated = false;
                        node.TreeNodeBag.PopulateNode(true);
                        ui = node;
                    }
                    else
                    {
                        TrashDirectoryNode tdnode = TrashDirectoryNode.CreateTrashItem(parent);
                        if (null != tdnode)
                        {
                            AddDirectoryToBin(tdnode);
                            ui = tdnode;
                            ui.TreeNodeBag.Populated = false;
                            ui.TreeNodeBag.PopulateNode(true);
                        }
                    }
                }
                // ui ends up holding the node of the last parent processed, in the dictionary's
                // enumeration order. The right view is fully refreshed only if it shows exactly
                // that node.
                if (null != this.m_rightView && null != ui)
                {
                    if (m_rightView.ItemNode == ui)
                    {
                        m_rightView.UpdateView(true);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FromBinToContent for the bin. A trash folder whose parent is the group root is
        /// added to the RecycleNode; a deeper one first has a trash node for its parent created and
        /// linked recursively. Each level is also handed to the right view, so a trash chain a/b
        /// passes a and then b.
        /// </summary>
        private void AddDirectoryToBin(TrashDirectoryNode t)
        {
            if (null == t)
                return;
            IFolder pfd = t.Folder.Parent;
            if (pfd.Id == pfd.GroupId)
            {
                RecycleNode node = RecycleNode.LoadItem(pfd.Group);
                if (null != node)
                {
                    node.AddNode(t);
                    if (null != m_rightView)
                        m_rightView.AddItem(t);
                }
                return;
            }
            else
            {
                TrashDirectoryNode dirNode = TrashDirectoryNode.CreateTrashItem(pfd);
                AddDirectoryToBin(dirNode);
                dirNode.AddNode(t);
                if (null != m_rightView)
                    m_rightView.AddItem(t);
            }
        }

        /// <summary>
        /// Removes the nodes for objects listed in e.Objects, choosing normal or trash nodes by
        /// e.Where; other locations collect nothing. Entries whose value is the literal "Docume"
        /// are resolved as documents and every other entry as a folder. Objects that no longer load
        /// are skipped.
        /// </summary>
        private static void FolderService_RemoveElementUINeeded(object sender, RefreshElementUIArgs e)
        {
            List<UIItemNode> list = new List<UIItemNode>();
            Dictionary<Guid, string> objects = e.Objects;
            foreach (KeyValuePair<Guid, string> obkv in objects)
            {
                if (objects[obkv.Key] == "Docume")
                {
                    Com.EltaNex.Common.DocumentService.IDocument doc =
                        DocumentService.LoadDocumentById(obkv.Key);
                    if (null == doc)
                    {
                        continue;
                    }
                    if (e.Where == EnumRefreshWhere.CONTENTS)
                    {
                        DocumentNode dtn = DocumentNode.LoadItem(doc);
                        if (null != dtn)
                        {
                            list.Add(dtn);
                        }
                    }
                    else if (e.Where == EnumRefreshWhere.CONTENTS_IN_BIN)
                    {
                        TrashDocumentNode ttn = TrashDocumentNode.LoadTrashItem(doc);
                        if (null != ttn)
                            list.Add(ttn);
                    }
                }
                else
                {
                    Com.EltaNex.Common.FolderService.IFolder fdr = FolderService.LoadFolderById(obkv.Key);
                    if (null == fdr)
                    {
                        continue;
                    }
                    if (e.Where == EnumRefreshWhere.CONTENTS)
                    {
                        DirectoryNode dtn = DirectoryNode.LoadItem(fdr, false);
                        if (null != dtn)
                        {
                            list.Add(dtn);
                        }
                    }
                    else if (e.Where == EnumRefreshWhere.CONTENTS_IN_BIN)
                    {
                        TrashDirectoryNode ttn = TrashDirectoryNode.LoadTrashItem(fdr);
                        if (null != ttn)
                        {
                            list.Add(ttn);
                        }
                    }
                }
            }

            // Nodes are collected first and deleted only after every entry has been resolved, so
            // the lookups for later entries run against the tree as it was.
            foreach (UIItemNode tn in list)
            {
                tn.UIDelete();
            }
    
        }

        private void FolderService_FolderDeleteList(IGroup group, IFolder parentFolder)
        {
        }

        /// <summary>
        /// Moves nodes after a folder-service move, running on the UI thread and re-queuing itself
        /// with BeginInvoke otherwise. The destination is the group's ContentNode when the
        /// destination folder is the group root, else its DirectoryNode. Each moved object that
        /// currently has a node is deleted from its old place and recorded; objects without a node
        /// are not recreated at the destination.
        /// </summary>
        private void FolderService_FolderMoveList(IGroup group, IFolder sourceFolder, IFolder destinationFolder, IList<IFSObject> movedObject)
        {
            if (m_rightPanel.InvokeRequired)
            {
                m_rightPanel.BeginInvoke(new MethodInvoker(delegate { FolderService_FolderMoveList(group, sourceFolder, destinationFolder, movedObject); }));
                return;
            }

            List<ISEObject> itemsToMove = new List<ISEObject>();
            UIItemFolder folderUi;
            if (destinationFolder.Id == group.Id)
                folderUi = ContentNode.LoadItem(group);
            else
                folderUi = DirectoryNode.LoadItem(destinationFolder, false);
            foreach (IFSObject fd in movedObject)
            {
                UIItemNode ui = null;
                if (fd is IFolder)
                    ui = DirectoryNode.LoadItem((IFolder)fd, false);
                else if (fd is IDocument)
                    ui = DocumentNode.LoadItem((IDocument)fd);
                if (null != ui)
                {
                    ui.UIDelete();
                    itemsToMove.Add(fd);
                }
            }

            if (null != folderUi)
            {
                // Evaluated once before the loop: the right view lists the new nodes only when its
                // current item is the destination folder itself. When the destination has no node,
                // the moved items are only removed.
                bool sameUIDestViewObjectDetList = m_rightView != null && m_rightView.ItemNode != null && m_rightView.ItemNode.Id == destinationFolder.Id;

                foreach (ISEObject fd in itemsToMove)
                {
                    UIItemNode ui = null;
                    if (fd is IFolder)
                        ui = DirectoryNode.CreateItem((IFolder)fd, false);
                    else if (fd is IDocument)
                        ui = DocumentNode.CreateItem((IDocument)fd);
                    if (null != ui)
                    {
                        folderUi.AddNode(ui);
                        if (sameUIDestViewObjectDetList)
                            m_rightView.AddItem(ui);
                    }
                }
            }
        }

        /// <summary>
        /// Only an existing DirectoryNode is refreshed, and the new name reaches it through
        /// NotifyUpdate.
        /// </summary>
        private static void FolderService_FolderDataChanged(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IFolder f, string oldName)
        {
            DirectoryNode cfdrNode = DirectoryNode.LoadItem(f, false);
            if (null != cfdrNode)
                cfdrNode.NotifyUpdate();
        }

        private static void FolderService_FolderDeleted(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IFolder f, Com.EltaNex.Common.PeerService.IPeer ac)
        {
        }

        /// <summary>
        /// Prunes now-empty trash folders along the destroyed folder's former parent chain. Folders
        /// without a parent are ignored.
        /// </summary>
        private static void FolderService_FolderDestroyed(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IFolder f, Com.EltaNex.Common.PeerService.IPeer ac)
        {
            if (f.Parent == null)
                return;
            RemoveEmptyFolderFromBin(f.Parent);
        }

        /// <summary>
        /// Creates the DirectoryNode for a new or changed folder and attaches it to every tree bag
        /// of the parent. That is the group's ContentItemNode bag when the parent is the group
        /// root, otherwise the parent's DirectoryItemNode bags. Several bags can match, so the same
        /// node may be added under more than one tree branch.
        /// </summary>
        private void FolderService_FolderCreatedOrModified(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IFolder parent, Com.EltaNex.Common.PeerService.IPeer ac, IFolder f)
        {
            DirectoryNode dirNode = DirectoryNode.CreateItem(f, false);
            if (null != dirNode && null != parent)
            {
                IEnumerable<TreeViewNodeBag> lstTnbParent;
                if (parent.Id == g.Id)
                    lstTnbParent = this.FindTreeViewNodeBag(Com.EltaNex.UI.NodeType.ContentItemNode, g.Id);
                else
                    lstTnbParent = this.FindTreeViewNodeBag(Com.EltaNex.UI.NodeType.DirectoryItemNode, parent.Id);
                if (null != lstTnbParent)
                {
                    foreach (TreeViewNodeBag nbp in lstTnbParent)
                    {
                        UIItemFolder nodeParentUi = nbp.ItemNode as UIItemFolder;
                        if (null != nodeParentUi)
                            nodeParentUi.AddNode(dirNode);
                    }
                }
                // The right view gets the node only when it shows the parent. For a parent at
                // group root, the compared id is the group id, because the root folder's Id equals
                // its GroupId.
                if (null != m_rightView && null != m_rightView.ItemNode && m_rightView.ItemNode.Id == parent.Id)
                    m_rightView.AddItem(dirNode);
            }
        }

        /// <summary>
        /// The recycle bin's bag is marked unfilled and then reloaded with Reload(true). Groups
        /// without a RecycleNode are skipped.
        /// </summary>
        private static void GroupService_EmptyBin(object sender, EmptyBinEventArgs e)
        {
            RecycleNode recycle = RecycleNode.LoadItem(e.Group);
            if (null != recycle)
            {
                recycle.TreeNodeBag.Populated = false;
                recycle.Reload(true);
            }
        }

        /// <summary>
        /// For each welcomed peer, the peer is loaded again by id and its ContactNode, if any, is
        /// refreshed. The work starts through the delegate's BeginInvoke, which queues it for
        /// asynchronous execution instead of running it on the raising thread, so the handler
        /// returns first.
        /// </summary>
        private static void GroupService_GroupWelcomePeer(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, List<Com.EltaNex.Common.PeerService.IPeer> l)
        {
            if (null != l)
            {
                MethodInvoker showBoard = delegate
                {
                    foreach (Com.EltaNex.Common.PeerService.IPeer p in l)
                    {
                        Com.EltaNex.Common.PeerService.IPeer peer = ExplorerManager.PeerService.LoadPeerById(p.Id);
                        if (null != peer)
                        {
                            ContactNode c = ContactNode.LoadItem(peer);
                            if (null != c)
                                c.NotifyUpdate();
                        }
                    }
                };
                showBoard.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// A restored group goes back under WorkingGroups. It is also passed to the right view
        /// whenever one exists, whatever that view shows.
        /// </summary>
        private void GroupService_GroupUndeleted(Exception e, bool local, IGroup g, Com.EltaNex.Common.PeerService.IPeer ac)
        {
            GroupNode groupNode = GroupNode.LoadItem(g);
            if (null != groupNode)
            {
                WorkingGroups.AddNode(groupNode);
                if (null != m_rightView)
                    m_rightView.AddItem(groupNode);
            }
        }


        /// <summary>
        /// Shared by join, unrevoke and PEER_JOINED handling. When the group's users node loads, a
        /// member gets a node under it and in the right view, while a non-member's freshly created
        /// node is deleted again. Independently of membership, the peer's ContactNode, if one
        /// loads, is added under ContactsNode and refreshed.
        /// </summary>
        private void AddUserInGroupNode(Com.EltaNex.Common.PeerService.IPeer p, IGroup g)
        {
            UserInGroupNode userNode = UserInGroupNode.CreateItem(p, g);
            if (null != userNode)
            {
                UsersInGroupNode uign = UsersInGroupNode.LoadItem(g);
                if (null != uign)
                {
                    if (g.IsMember(p))
                    {
                        uign.AddNode(userNode);
                        if (null != m_rightView)
                            m_rightView.AddItem(userNode);
                    }
                    else
                        userNode.UIDelete();
                }

                ContactNode cn = ContactNode.LoadItem(p);
            
                if (null != cn)
                {
                    ContactsNode.AddNode(cn);
                    cn.NotifyUpdate();
                }

            }
        }
        
        /// <summary>
        /// Performs a full refresh with UpdateView(true) only when the right view shows the object
        /// with this id.
        /// </summary>
        private void UpdateViewWithId(Guid id)
        {
            if (null != m_rightView && null != m_rightView.ItemNode && m_rightView.ItemNode.Id == id)
                m_rightView.UpdateView(true);
        }

        /// <summary>
        /// Loads the group's node or creates one, then reacts to the state. Invitations and
        /// creations add it under WorkingGroups; the right view then adds it if it lists the
        /// working groups, or reselects the group's tree node if it shows the group. PEER_JOINED
        /// carries the joining peer's Guid in objState, whereas PEER_LEAVED carries the IPeer
        /// itself; an objState of another type is ignored.
        /// </summary>
        private void GroupService_GroupStateChanged(Exception e, bool local, IGroup g, GroupState state, object objState)
        {
            GroupNode groupNode = GroupNode.LoadItem(g);
            if (null == groupNode)
                groupNode = GroupNode.CreateItem(g);
            if (null != groupNode)
            {
                if (state == GroupState.GROUP_INVITATION_RECEIVED || state == GroupState.GROUP_CREATED)
                {
                    WorkingGroups.AddNode(groupNode);
                    if (null != m_rightView)
                    {
                        if (m_rightView.ItemNode == WorkingGroups)
                            m_rightView.AddItem(groupNode);
                        else if (null != m_rightView.ItemNode && m_rightView.ItemNode.Id == g.Id)
                            m_treeView.SelectNode(groupNode.TreeNodeBag.TreeNode);
                    }
                }
                else if (state == GroupState.PEER_JOINED)
                {
                    groupNode.NotifyUpdate();
                    // The peer id is resolved through PeerService. If the peer no longer loads,
                    // only the group node refresh above takes effect.
                    if (null != objState && objState is Guid)
                    {
                        Com.EltaNex.Common.PeerService.IPeer p = PeerService.LoadPeerById((Guid)objState);
                        if (null != p)
                        {
                            AddUserInGroupNode(p, g);
                            ContactNode c = ContactNode.LoadItem(p);
                            if (null != c)
                                c.NotifyUpdate();
                            this.UpdateViewWithId(p.Id);
                        }
                    }
                }
                else if (state == GroupState.PEER_LEAVED)
                {
                    Com.EltaNex.Common.PeerService.IPeer peer = objState as Com.EltaNex.Common.PeerService.IPeer;
                    if (null != peer)
                    {
                        UserInGroupNode userNode = UserInGroupNode.LoadItem(peer, g);
                        if (null != userNode)
                            userNode.UIDelete();
                        ContactNode c = ContactNode.LoadItem(peer);
                        if (null != c)
                            c.NotifyUpdate();
                        this.UpdateViewWithId(peer.Id);
                    }
                }
            }
        }

        private static void GroupService_GroupRefresh(IGroup g)
        {
        }

        /// <summary>
        /// When the unrevoked peer is Data.PeerId, the group node is reloaded through ReloadGroup.
        /// Any other peer gets its member node back through AddUserInGroupNode.
        /// </summary>
        private void GroupService_GroupPeerUnrevoked(Exception e, bool local, IGroup g, Com.EltaNex.Common.PeerService.IPeer p, Com.EltaNex.Common.PeerService.IPeer ac, string m)
        {
            GroupNode groupNode = GroupNode.LoadItem(g);
            if (p.Id == Data.PeerId)
            {
                if (null != groupNode)
                    ReloadGroup(p.Id, groupNode);
            }
            else
            {
                AddUserInGroupNode(p, g);
            }
        }

        /// <summary>
        /// Removes the revoked peer's member node and refreshes its contact, then calls
        /// ReloadGroup, which acts only when the revoked peer is Data.PeerId. Nothing happens when
        /// the group has no node.
        /// </summary>
        private void GroupService_GroupPeerRevoked(Exception e, bool local, IGroup g, Com.EltaNex.Common.PeerService.IPeer p, Com.EltaNex.Common.PeerService.IPeer ac, string m)
        {
            GroupNode groupNode = GroupNode.LoadItem(g);
            if (null != groupNode)
            { 
                UserInGroupNode userNode = UserInGroupNode.LoadItem(p, g);
                if (null != userNode)
                {
                    userNode.UIDelete();
                    ContactNode cn= ContactNode.LoadItem(p);
                    if (null != cn)
                        cn.NotifyUpdate();
                }
                ReloadGroup(p.Id, groupNode);
            }
        }

        /// <summary>
        /// When Data.PeerId itself leaves, the whole group node is repopulated and selected in the
        /// tree. For any other peer, only that peer's member node is removed.
        /// </summary>
        private void GroupService_GroupPeerLeaved(Exception e, bool local, IGroup g, Com.EltaNex.Common.PeerService.IPeer p, string m)
        {
            GroupNode groupNode = GroupNode.LoadItem(g);
            if (null != groupNode)
            {
                if (p.Id == Data.PeerId)
                {
                    groupNode.TreeNodeBag.PopulateNode(true);
                    this.m_treeView.SelectNode(groupNode.TreeNodeBag.TreeNode);
                }
                else
                {
                    UserInGroupNode userNode = UserInGroupNode.LoadItem(p, g);
                    if (null != userNode)
                    {
                        userNode.UIDelete();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when pid is Data.PeerId. It checks whether the right view shows something
        /// inside this group: a file-system object whose MyGroup is the group, or a member node of
        /// the group. If so, the bag is marked unfilled and the group node reloads with
        /// Reload(true); otherwise the node is only refreshed with NotifyUpdate.
        /// </summary>
        private void ReloadGroup(Guid pid, GroupNode groupeNode)
        {
            if (pid == Com.EltaNex.Common.Global.Data.PeerId)
            {
                bool reloadView = false;
                if (null != m_rightView && null != m_rightView.ItemNode)
                {
                    UIItemNode uiNode = m_rightView.ItemNode;
                    if (uiNode.Object is Com.EltaNex.Common.CalneDex.IFSObject)
                    {
                        reloadView = ((Com.EltaNex.Common.CalneDex.IFSObject)uiNode.Object).MyGroup == groupeNode.Group;
                    }
                    else if (uiNode is UserInGroupNode)
                    {
                        reloadView = ((UserInGroupNode)uiNode).Group == groupeNode.Group;
                    }
                }
                // When AmRegistered has no value, every child tree node is cleared first,
                // whichever branch follows.
                if (false == groupeNode.Group.AmRegistered.HasValue)
                {
                    groupeNode.TreeNodeBag.ClearAllNodes();
                }
                if (reloadView)
                {
                    groupeNode.TreeNodeBag.Populated = false;
                    groupeNode.Reload(true);
                }
                else
                    groupeNode.NotifyUpdate();
            }
        }

        /// <summary>
        /// A joining peer is handled exactly like an unrevoked peer other than Data.PeerId.
        /// </summary>
        private void GroupService_GroupPeerJoined(Exception e, bool local, IGroup g, Com.EltaNex.Common.PeerService.IPeer p, Com.EltaNex.Common.PeerService.IPeer ac, string m)
        {
            AddUserInGroupNode(p, g);
        }

        /// <summary>
        /// Only ADD_PEER requests are handled. The group node is put under WorkingGroups and
        /// mirrored into the right view the same way as an invitation, then refreshed. When the
        /// right view's item is that group node object, its tree node is selected again. Other
        /// actions and groups without a node are ignored.
        /// </summary>
        private void GroupService_GroupPeerJoinAsked(Exception e, bool local, Guid reqId, IGroup g, Com.EltaNex.Common.PeerService.IPeer p, GroupAction a, string m)
        {
            if (a == GroupAction.ADD_PEER)
            {
                GroupNode groupNode = GroupNode.LoadItem(g);
                if (null != groupNode)
                {
                    WorkingGroups.AddNode(groupNode);
                    if (null != m_rightView)
                    {
                        if (m_rightView.ItemNode == WorkingGroups)
                            m_rightView.AddItem(groupNode);
                        else if (null != m_rightView.ItemNode && m_rightView.ItemNode.Id == g.Id)
                            m_treeView.SelectNode(groupNode.TreeNodeBag.TreeNode);
                    }
                }

                if (null != groupNode)
                {
                    groupNode.NotifyUpdate();
                    if (null != m_rightView && null != m_rightView.ItemNode && m_rightView.ItemNode == groupNode)
                    {
                        m_treeView.SelectNode(groupNode.TreeNodeBag.TreeNode);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the group's node, then refreshes the ContactNode of every peer that g.GetPeers
        /// puts into the supplied list.
        /// </summary>
        private static void GroupService_GroupDeleted(Exception e, bool local, IGroup g, Com.EltaNex.Common.PeerService.IPeer ac)
        {
            GroupNode gn = GroupNode.LoadItem(g);
            if (null != gn)
                gn.UIDelete();

            List<Com.EltaNex.Common.PeerService.IPeer> peers = new List<Com.EltaNex.Common.PeerService.IPeer>();
            g.GetPeers(peers);
            foreach (Com.EltaNex.Common.PeerService.IPeer p in peers)
            {
                ContactNode c = ContactNode.LoadItem(p);
                if (null != c)
                    c.NotifyUpdate();
            }
        }

        /// <summary>
        /// A delegation change touches only the right view, and only when it shows the group;
        /// UpdateView(false) is used.
        /// </summary>
        private void GroupService_GroupDelegationChanged(object sender, GroupDelegationEventArgs e)
        {
            if (this.m_rightView != null && null != m_rightView.ItemNode && m_rightView.ItemNode.Id == e.Group.Id)
            {
                this.m_rightView.UpdateView(false);
            }
        }

        private void GroupService_GroupDataChanged(Exception e, bool local, IGroup g, string oldName)
        {
        }

        /// <summary>
        /// Restores a document into the content tree and then prunes its folder's trash chain. Null
        /// documents are ignored.
        /// </summary>
        private void DocumentService_DocumentUndeleted(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IDocument d, Com.EltaNex.Common.PeerService.IPeer ac)
        {
            if (null == d)
                return;
            DocumentNode docNode = DocumentNode.CreateItem(d);
            FromBinToContent(docNode);
            RemoveEmptyFolderFromBin(d.Folder);
        }

        /// <summary>
        /// Whenever a right view exists, a ReleaseNode built from d.Release is added to it,
        /// regardless of which view is shown.
        /// </summary>
        private void DocumentService_DocumentValidationConflictsFound(Exception e, bool local, IDocument d, IRelease r, System.Collections.IList cl)
        {
            if (null != this.m_rightView)
            {
                ReleaseNode rel = ReleaseNode.CreateItem(d.Release);
                this.m_rightView.AddItem(rel);
            }
        }

        private void DocumentService_DocumentConflictsFound(Exception e, bool local, IDocument d, IRelease r, List<IRelease> cl)
        {
        }

        /// <summary>
        /// Only successful deletions (e is null) are handled, and only while the right view is the
        /// file history of the release's document. In that case the release's node is removed.
        /// </summary>
        private void DocumentService_ReleaseDeleted(Exception e, IRelease r)
        {
            if (e == null)
            {
                if (this.m_rightView != null && this.m_rightView.ViewName == ViewNames.FILE_HISTORY_VIEW && this.m_rightView.ItemNode.Id == r.DocumentId)
                {
                    ReleaseNode releaseNode = ReleaseNode.LoadItem(r);
                    if (null != releaseNode)
                    {
                        releaseNode.UIDelete();
                    }
                }
            }
        }

        /// <summary>
        /// A destroyed document leaves the bin, so its folder's trash chain is pruned. Null
        /// documents are ignored.
        /// </summary>
        private static void DocumentService_DocumentDestroyed(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IDocument d, Com.EltaNex.Common.PeerService.IPeer p)
        {
            if (null == d)
                return;
            RemoveEmptyFolderFromBin(d.Folder);
        }

        /// <summary>
        /// With a file history view of this document showing, the new release r is appended. With
        /// the checked-out list showing, the document is removed from it. Other views are left
        /// alone.
        /// </summary>
        private void DocumentService_DocumentCheckedIn(Exception e, bool local, IDocument d, Com.EltaNex.Common.PeerService.IPeer p, IRelease r, string comment, Guid prevReleaseId)
        {
            if (null != this.m_rightView && null != m_rightView.ItemNode)
            {
                if (this.m_rightView.ViewName == ViewNames.FILE_HISTORY_VIEW && m_rightView.ItemNode.Id == d.Id)
                {
                    ReleaseNode releaseNode = ReleaseNode.CreateItem(r);
                    if (null != releaseNode)
                        this.m_rightView.AddItem(releaseNode);
                }
                else if (this.m_rightView.ViewName == ViewNames.FILE_CHECKED_OUT)
                {
                    DocumentNode docNode = DocumentNode.LoadItem(d);
                    if (null != docNode)
                        this.m_rightView.RemoveItem(docNode);
                }
            }
        }

        /// <summary>
        /// A cancelled check-out drops the document from the checked-out list view; any other view
        /// ignores the event.
        /// </summary>
        private void DocumentService_DocumentCheckOutCancelled(Exception e, bool local, IGroup g, IDocument d, Com.EltaNex.Common.PeerService.IPeer p)
        {
            if (null != m_rightView)
            {
                if (this.m_rightView.ViewName == ViewNames.FILE_CHECKED_OUT)
                {
                    DocumentNode dn = DocumentNode.LoadItem(d);
                    if (null != dn)
                        m_rightView.RemoveItem(dn);
                }
            }
        }

        /// <summary>
        /// A new check-out adds the document to the checked-out list view, but only while that view
        /// is showing.
        /// </summary>
        private void DocumentService_DocumentCheckedOut(Exception e, bool local, Com.EltaNex.Common.GroupService.IGroup g, IDocument d, Com.EltaNex.Common.PeerService.IPeer p, string memo, IRelease release)
        {
            if (null != m_rightView)
            {
                if (this.m_rightView.ViewName == ViewNames.FILE_CHECKED_OUT)
                {
                    DocumentNode dn = DocumentNode.LoadItem(d);
                    if (null != dn)
                        m_rightView.AddItem(dn);
                }
            }
        }

        private void DocumentService_DocumentDataChanged(Exception e, bool local, IGroup g, IFolder f, IDocument d, string oldName)
        {
        }

        /// <summary>
        /// Only an existing DocumentNode is refreshed after new content arrives.
        /// </summary>
        private static void DocumentService_DocumentContentAdded(Exception e, bool local, IDocument d)
        {
            DocumentNode docNode = DocumentNode.LoadItem(d);
            if (null != docNode)
            {
                docNode.NotifyUpdate();
            }
        }

        /// <summary>
        /// The node of the created or modified document goes to the right view whenever one exists,
        /// without checking which folder that view shows. The tree is not changed here.
        /// </summary>
        private void DocumentService_DocumentCreatedOrModified(Exception e, bool local, IGroup g, IFolder p, Com.EltaNex.Common.PeerService.IPeer ac, IDocument d)
        {
            DocumentNode docNode = DocumentNode.CreateItem(d);

            if (null != docNode)
            {
                if (this.m_rightView != null)
                    m_rightView.AddItem(docNode);
            }
        }

        /// <summary>
        /// A deleted peer's ContactNode is removed if it exists.
        /// </summary>
        private static void PeerService_PeerDeleted(Exception e, bool local, Com.EltaNex.Common.PeerService.IPeer p, Com.EltaNex.Common.PeerService.IPeer ac)
        {
            ContactNode cn = ContactNode.LoadItem(p);
            if (null != cn)
                cn.UIDelete();
        }

        /// <summary>
        /// Characteristics is a bit set, tested as (value &amp; flag) == flag. REFUSED removes the
        /// contact node. Otherwise the node is added under ContactsNode only when FRIEND is clear,
        /// and a set WAITING disables the buttons of the AcceptationRequestForm obtained for that
        /// peer. Example: WAITING alone adds the node and disables the form, while FRIEND alone
        /// skips adding it.
        /// </summary>
        private void PeerService_PeerCreatedOrModified(Exception e, bool creation, Com.EltaNex.Common.PeerService.IPeer p)
        {
            ContactNode contactNode = ContactNode.CreateItem(p);
            if (null != contactNode)
            {
                if (((int)p.Characteristics & (int)Characteristics.REFUSED) == (int)Characteristics.REFUSED)
                    contactNode.UIDelete();
                else
                {
                    if (((int)p.Characteristics & (int)Characteristics.FRIEND) != (int)Characteristics.FRIEND)
                        ContactsNode.AddNode(contactNode);
                    if (((int)p.Characteristics & (int)Characteristics.WAITING) == (int)Characteristics.WAITING)
                    {
                        ZalreTix1_1.UI.TODO.AcceptationRequestForm requestFrm = AcceptationRequestForm.Get(p, string.Empty);
                        if (null != requestFrm)
                            requestFrm.DisableButtons();
                    }
                    if (null != m_rightView)
                    {
                        if (null != m_rightView.ItemNode)
                        {
                            // When the right view lists ContactsNode, the new node joins the list.
                            // When it shows this peer, the peer's tree node is reselected.
                            if (m_rightView.ItemNode == ContactsNode)
                                m_rightView.AddItem(contactNode);
                            else if (m_rightView.ItemNode.Id == p.Id && null != m_rightView.ItemNode.TreeNodeBag)
                                this.m_treeView.SelectNode(m_rightView.ItemNode.TreeNodeBag.TreeNode);
                        }
                    }
                }
            }
            // The contact and message nodes of the peer are refreshed in every case, even when
            // CreateItem returned null.
            NotifyUpdates(Com.EltaNex.UI.NodeType.ContactItemNode, p.Id);
            NotifyUpdates(Com.EltaNex.UI.NodeType.PeerMessagesNode, p.Id);
        }

        /// <summary>
        /// Uses only an already loaded contact node. A refused peer loses its node; any other
        /// peer's node is added to ContactsNode. The right view then adds the node if it lists
        /// contacts, or refreshes itself if it shows this peer.
        /// </summary>
        private void PeerService_PeerAcceptationRequest(object sender, PeerEventArgs e)
        {
            ContactNode contactNode = ContactNode.LoadItem(e.Peer);
            if (null != contactNode)
            {
                if (((int)e.Peer.Characteristics & (int)Characteristics.REFUSED) == (int)Characteristics.REFUSED)
                    contactNode.UIDelete();
                else
                    ContactsNode.AddNode(contactNode);
            }
            NotifyUpdates(Com.EltaNex.UI.NodeType.ContactItemNode, e.Peer.Id);
            NotifyUpdates(Com.EltaNex.UI.NodeType.PeerMessagesNode, e.Peer.Id);
           
            if (null != m_rightView)
            {
                if (null != m_rightView.ItemNode)
                {
                    if (m_rightView.ItemNode == ContactsNode && null != contactNode)
                        m_rightView.AddItem(contactNode);
                    else if (m_rightView.ItemNode.Id == e.Peer.Id && null != m_rightView.ItemNode.TreeNodeBag)
                        m_rightView.UpdateView(false);
                }
            }
        }
        
        /// <summary>
        /// Permission is read for Data.PeerId on the changed object. For folders and groups, losing
        /// READ empties the node's tree children and moves the selection up to it when the right
        /// view shows it or something beneath it. Having READ repopulates and reselects it when the
        /// view shows it or its group's ContentNode.
        /// </summary>
        private void PermissionManager_PermissionChanged(object sender, PermissionManager.PermissionChangedArgs e)
        {
            Permission p = PermissionManager.GetPermission(e.Object.Id, Data.PeerId);
            if (e.Object is IFolder || e.Object is IGroup)
            {
                UIItemFolder dir;
                if (e.Object is IFolder)
                    dir = DirectoryNode.LoadItem((IFolder)e.Object, false);
                else
                    dir = GroupNode.LoadItem((IGroup)e.Object);

                if (null != dir)
                {
                    if (!p.hasPerm(RightEnum.READ))
                    {
                        // Children are cleared only when the node is attached to a tree view and
                        // has children. The clear runs on that tree's UI thread, and Populated is
                        // reset along with it.
                        if (null != dir.TreeNodeBag && null != dir.TreeNodeBag.TreeNode && null != dir.TreeNodeBag.TreeNode.TreeView && dir.TreeNodeBag.TreeNode.Nodes.Count > 0)
                        {
                            MethodInvoker method = delegate
                            {
                                dir.TreeNodeBag.Populated = false;
                                dir.TreeNodeBag.TreeNode.Nodes.Clear();
                            };
                            if (dir.TreeNodeBag.TreeNode.TreeView.InvokeRequired)
                                dir.TreeNodeBag.TreeNode.TreeView.BeginInvoke(method);
                            else
                                method();
                        }

                        if (null != this.m_rightView && null != this.m_rightView.ItemNode)
                        {
                            UIItemNode Iditem = this.m_rightView.ItemNode;
                            // Walks from the right view's item up through Parent until it reaches
                            // the node with dir's id or runs out of parents. Example: the view
                            // shows document D in folder F and dir is F, so D is checked, then F
                            // matches, and F is repopulated and selected.
                            do
                            {
                                if (Iditem.Id == dir.Id)
                                    break;
                                Iditem = Iditem.Parent;
                            } while (Iditem!=null);
                            if (Iditem != null && Iditem.Id == dir.Id)
                            {
                                dir.TreeNodeBag.PopulateNode(true);
                                this.m_treeView.SelectNode(dir.TreeNodeBag.TreeNode);
                            }
                        }
                    }
                    else
                    {
                        if (this.m_rightView != null)
                        {
                            bool bSelect = false;
                            // For a group, the right view may be showing its ContentNode, which
                            // carries the group's id. In that case the ContentNode is the node
                            // that gets repopulated and selected.
                            if (this.m_rightView.ItemNode == dir)
                                bSelect = true;
                            else if (this.m_rightView.ItemNode.NodeType == Com.EltaNex.UI.NodeType.ContentItemNode && this.m_rightView.ItemNode.Id == dir.Id)
                            {
                                //reaload his children in left pane
                                dir = ContentNode.LoadItem((IGroup)e.Object);
                                bSelect = null != dir;
                            }
                            if (bSelect)
                            {
                                dir.TreeNodeBag.PopulateNode(true);
                                this.m_treeView.SelectNode(dir.TreeNodeBag.TreeNode);
                            }
                        }
                    }
                }
            }
            else if (e.Object is IDocument)
            {
                DocumentNode docNode = DocumentNode.LoadItem((IDocument)e.Object);
                if (null != docNode)
                {
                    if (!p.hasPerm(RightEnum.READ))
                    {

                    }
                }
            }
        }

        /// <summary>
        /// A received message refreshes the received-messages node (keyed with Guid.Empty). It also
        /// appends a new MessageNode to the right view whenever one exists, whichever item that
        /// view shows.
        /// </summary>
        private void PeerService_PeerMessageReceived(Exception e, bool local, IInstantMessage im)
        {
            NotifyUpdates(Com.EltaNex.UI.NodeType.ReceivedMessagesNode, Guid.Empty);
            MessageNode d = new MessageNode(im);
            AddRightPaneItem(d);
        }

        /// <summary>
        /// Same as a received message, but the sent-messages node is refreshed instead.
        /// </summary>
        private void PeerService_PeerMessageSent(Exception e, bool local, IInstantMessage im)
        {
            NotifyUpdates(Com.EltaNex.UI.NodeType.SentMessagesNode, Guid.Empty);
            MessageNode d = new MessageNode(im);
            AddRightPaneItem(d);
        }

        /// <summary>
        /// A peer state change refreshes both the contact node and the peer-messages node of that
        /// peer, in the tree and in the right view.
        /// </summary>
        private void PeerMonitor_PeerStateChanged(object sender, PeerStateEventArgs e)
        {
            NotifyUpdates(Com.EltaNex.UI.NodeType.ContactItemNode, e.PeerId);
            NotifyUpdates(Com.EltaNex.UI.NodeType.PeerMessagesNode, e.PeerId);
        }
    }
}
