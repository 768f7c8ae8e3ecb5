/*
 * Connects a WinForms list control, reached through IListView, to the item nodes it shows.
 * ListViewEvents handles column sorting, selection, label edits, keys, double-click and drag and
 * drop, and passes each action on to ISEItemNode calls. ListViewNodeBag builds one ListViewItem
 * per node and sets itself as that item's Tag, so every handler gets from a clicked item back to
 * its node through the Tag. When no item is selected, or the pointer is over empty space, the
 * view's own ItemNode acts as the target. Most handlers stop early while that node is locked and
 * show any exception through PromptFactory.ShowError. The drag data object is cached so the drag
 * loop reuses the one built when the drag started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.PM;
using ListView=System.Windows.Forms.ListView;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public class ListViewEvents
    {
        /// <summary>
        /// The wrapped view. Its ListView is the control whose events are hooked. Its ItemNode is
        /// the fallback target for paste, refresh, menus and drops when no item is involved.
        /// </summary>
        readonly IListView m_listView;
        /// <summary>
        /// Drag payload, replaced at the start of each drag by CreateDataObject(true) and reused by
        /// QueryContinueDrag while that drag runs.
        /// </summary>
        DataObject dataObject;
        bool m_allowed = true;
        /// <summary>
        /// Column index last chosen for sorting, or -1 before any column click.
        /// </summary>
        int sortColumn = -1;
        /// <summary>
        /// Passed unchanged into every SEDragEventArgs built below. This class never assigns it.
        /// </summary>
        bool fromExternal = true;

        /// <summary>
        /// Hooks each handler to the control exactly once. Nothing here unhooks them, so a second
        /// instance for the same view would run every handler twice.
        /// </summary>
        public ListViewEvents(IListView listView)
        {
            m_listView = listView;

            m_listView.ListView.DoubleClick += m_listView_DoubleClick;
            m_listView.ListView.KeyDown += m_listView_KeyDown;
            m_listView.ListView.AfterLabelEdit += m_listView_AfterLabelEdit;
            m_listView.ListView.SelectedIndexChanged += m_listView_SelectedIndexChanged;
            m_listView.ListView.ColumnClick += m_listView_ColumnClick;

            m_listView.ListView.QueryContinueDrag += m_listView_QueryContinueDrag;
            m_listView.ListView.DragDrop += m_listView_DragDrop;
            m_listView.ListView.DragEnter += m_listView_DragEnter;
            m_listView.ListView.DragLeave += m_listView_DragLeave;
            m_listView.ListView.DragOver += m_listView_DragOver;
            m_listView.ListView.ItemDrag += m_listView_ItemDrag;
            m_listView.ListView.BeforeLabelEdit += ListView_BeforeLabelEdit;
            m_listView.ListView.ItemActivate += ListView_ItemActivate;
        }

        static void ListView_ItemActivate(object sender, EventArgs e)
        {
        }

        static void ListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
        }

        #region Sorting
        /// <summary>
        /// Scans adjacent pairs with the column comparer and returns false at the first pair that
        /// breaks the requested order. Equal neighbours pass in both directions. For values 1,3,2
        /// in Ascending, the pair (3,2) compares above 0, so the result is false. Zero or one item
        /// counts as ordered.
        /// </summary>
        bool IsOrdered(int column, SortOrder order)
        {
            if (m_listView == null) return false;
            if (m_listView.ListView.Items.Count < 2) return true;
            for (int i = 1; i < m_listView.ListView.Items.Count; i++)
            {
                int val = ListViewItemComparer.CompareValues(m_listView.ListView.Items[i - 1], m_listView.ListView.Items[i], column);
                if (order == SortOrder.Ascending && val > 0) return false;
                if (order == SortOrder.Descending && val < 0) return false;
            }
            return true;
        }

        //---if the selected data is lock, return true
        bool AbortOnLocked()
        {
            // The lock is read from the view's own node, not from the selected items, so a lock
            // disables these handlers for the whole list.
            if (m_listView.ItemNode.SupportAttribute(SEItemAttribute.ItemLocked))
            {
                return true;
            } 
            return false;
        }
        #endregion

        /// <summary>
        /// Clicking a column toggles its sort direction. If the items are already in the column's
        /// preferred order, they are sorted the opposite way; otherwise they are sorted the
        /// preferred way. For a column that prefers Ascending, the first click sorts ascending, the
        /// next click descending, and so on.
        /// </summary>
        void m_listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                //return if this is a lock object
                if (AbortOnLocked()) return;

                ColumnHeader c = m_listView.ListView.Columns[e.Column];
                // Each column's Tag must hold an SEColumnType. Anything else throws here, and the
                // error is shown by the catch below.
                SEColumnType type = (SEColumnType)c.Tag;
                SortOrder defaultorder = SEColumn.GetDefaultSorting(type) == SEColumn.PreferredSorting.Ascending ? SortOrder.Ascending : SortOrder.Descending;

                m_listView.ListView.ListViewItemSorter = null;
                SortOrder currentOrder = SortOrder.None;
                if (IsOrdered(e.Column, defaultorder))
                {
                    currentOrder = defaultorder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                }
                else
                {
                    currentOrder = defaultorder;
                }
                // Assigning a comparer makes the control re-sort its items with it immediately.
                m_listView.ListView.ListViewItemSorter = new ListViewItemComparer(e.Column, currentOrder);
                sortColumn = e.Column;
            }
            catch (Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        /// <summary>
        /// Rebuilds the dynamic menus from the selected nodes. With no node-backed item selected,
        /// the view's own node is passed instead, so the menus describe the container.
        /// </summary>
        void m_listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //---如果被锁了，返回
                if (AbortOnLocked()) return;

                var listViewNodeBag = new List<ListViewNodeBag>();
                var selectedNodeList = new List<ISEItemNode>();
                foreach (ListViewItem item in m_listView.ListView.SelectedItems)
                {
                    var bag = item.Tag as ListViewNodeBag;
                    if (bag != null)
                    {
                        listViewNodeBag.Add(bag);
                        if (bag.ItemNode != null) selectedNodeList.Add(bag.ItemNode);
                    }
                }
                if (selectedNodeList.Count == 0)
                {
                    if (m_listView.ItemNode != null) m_listView.OnLoadDynamicMenus(new SEItemSelectedEventArgs(new[] { m_listView.ItemNode }));
                }
                else
                    m_listView.OnLoadDynamicMenus(new SEItemSelectedEventArgs(selectedNodeList));
                
            }
            catch(Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        /// <summary>
        /// Ends a rename that F2 started. A label that is empty after StringUtilities.Genuine, a
        /// failed Rename, or any exception cancels the edit, so the old text stays.
        /// </summary>
        void m_listView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            try
            {
                if (AbortOnLocked()) return;
                String result = StringUtilities.Genuine(e.Label);
                if (string.IsNullOrEmpty(result)) e.CancelEdit = true;
                else
                {
                    var ni = m_listView.ListView.Items[e.Item];
                    var bag = ni.Tag as ListViewNodeBag;
                    if (bag != null)
                    {
                        // Rename reports success. Cancelling on false keeps the item text in step
                        // with the node's actual name.
                        e.CancelEdit = !bag.ItemNode.Rename(result);
                        m_listView.ListView.RedrawItems(e.Item, e.Item, false);
                    }
                    else e.CancelEdit = true;
                }
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine("AFTER_LABEL_EDIT : " + exp);
                PMZalreTix.Root.PromptFactory.ShowError(exp);
                e.CancelEdit = true;
            }
            finally
            {
                // Runs on every path, so label editing is enabled only during the F2 path in
                // KeyDown and never by a plain click.
                m_listView.ListView.LabelEdit = false;
            }
        }

        /// <summary>
        /// Runs keyboard shortcuts against the current selection. The switch compares the full
        /// KeyData, so extra modifiers do not match: Ctrl+Shift+V is not treated as paste.
        /// </summary>
        void m_listView_KeyDown(object sender, KeyEventArgs e)
        {
            m_allowed = true;
            var listViewNodeBag = new List<ListViewNodeBag>();
            var selectedNodeList = new List<ISEItemNode>();
            try
            {
                //---如果被锁了，返回
                if (AbortOnLocked()) return;

                #region 收集选中的节点
                foreach (ListViewItem item in m_listView.ListView.SelectedItems)
                {
                    var bag = item.Tag as ListViewNodeBag;
                    if (bag != null)
                    {
                        listViewNodeBag.Add(bag);
                        if (bag.ItemNode != null) selectedNodeList.Add(bag.ItemNode);
                    }
                }
                #endregion

                switch (e.KeyData)
                {
                    case Keys.Control | Keys.V:
                        // Paste goes to the view's own node, and only when nothing is selected.
                        if (listViewNodeBag.Count == 0) m_listView.ItemNode.ExecuteVerb(PMMenuVerb.Paste, new[] {m_listView.ItemNode}, m_listView.ListView.Handle);
                        break;

                    case Keys.Control | Keys.A:
                        // Adds to the selection only items whose node allows SelectWithAll. Items
                        // without that attribute keep their current selection state and are not
                        // cleared.
                        foreach (ListViewItem item in m_listView.ListView.Items)
                        {
                            var bag = item.Tag as ListViewNodeBag;
                            if (bag != null && bag.ItemNode != null && bag.ItemNode.SupportAttribute(SEItemAttribute.SelectWithAll)) item.Selected = true;
                        }
                        break;
                    case Keys.Enter:
                        // Enter reuses the double-click path, so it opens exactly what a
                        // double-click would.
                        m_listView_DoubleClick(sender, EventArgs.Empty);
                        break;
                    case Keys.F5:
                        if (listViewNodeBag.Count == 0) m_listView.ItemNode.ExecuteVerb(PMMenuVerb.Refresh, new[] {m_listView.ItemNode}, null);
                        break;
                    case Keys.F2:
                        // Renaming needs exactly one selected node that supports CanRename.
                        if (listViewNodeBag.Count == 1 && listViewNodeBag[0].ItemNode != null)
                        {
                            if (listViewNodeBag[0].ItemNode.SupportAttribute(SEItemAttribute.CanRename))
                            {
                                m_listView.ListView.LabelEdit = true;
                                // Trim strips '*' characters from both ends before editing starts.
                                // For example, "*Report*" becomes "Report", so the markers never
                                // enter the edited name.
                                listViewNodeBag[0].ListViewNode.Text = listViewNodeBag[0].ListViewNode.Text.Trim(new[] {'*'});
                                listViewNodeBag[0].ListViewNode.BeginEdit();
                            }
                        }
                        break;
                    case Keys.Delete:
                        // Only the first selected node's CanDelete is checked, yet the whole
                        // selected node list is handed to its Delete call.
                        if (listViewNodeBag.Count > 0 && listViewNodeBag[0].ItemNode.SupportAttribute(SEItemAttribute.CanDelete))
                        {
                            listViewNodeBag[0].ItemNode.Delete(selectedNodeList, m_listView.ListView.Handle);
                        }
                        break;
                }
            }
            catch (Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
            finally
            {
                m_allowed = true;
            }
        }

        /// <summary>
        /// Opens the selection according to its make-up. One folder alone either loads into this
        /// list, syncs the tree, or is opened. Only non-folders either load a single node into this
        /// list or are opened together through the first node. Other mixes do nothing: two folders,
        /// or one folder plus one file, fall through both branches.
        /// </summary>
        void m_listView_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                //---如果被锁了，返回
                if (AbortOnLocked()) return;

                int countOfSelectedNode = 0, countOfSelectedDir = 0;
                var selectedNodeBags = new List<ListViewNodeBag>();
                var selectedNodeList = new List<ISEItemNode>();
                foreach (ListViewItem item in m_listView.ListView.SelectedItems)
                {
                    var bag = item.Tag as ListViewNodeBag;
                    if (bag != null)
                    {
                        selectedNodeBags.Add(bag);
                        selectedNodeList.Add(bag.ItemNode);
                        if (bag.ItemNode.IsFolder) countOfSelectedDir++;
                        else if (bag.ItemNode != null) countOfSelectedNode++;
                    }
                }
                
                //---CF treeview支持
                if (countOfSelectedDir == 1 && countOfSelectedNode == 0)
                {
                    // Checked in order: OpenViewOnDoubleClick wins over SyncTreeViewOnDoubleClick,
                    // and Open is the fallback.
                    var Node = selectedNodeBags[0].ItemNode;
                    if (Node.SupportAttribute(SEItemAttribute.OpenViewOnDoubleClick)) m_listView.RefreshView(new LoadViewEventArgs(Node, ViewType.Default));
                    else if (Node.SupportAttribute(SEItemAttribute.SyncTreeViewOnDoubleClick))
                    {
                        m_listView.OnSelectTree(new SelectTreeItemArgs(Node.PMObject));
                    }
                    else Node.Open(new[] {Node}, m_listView.ListView.Handle);
                }
                else if(countOfSelectedDir == 0 && countOfSelectedNode > 0)
                {
                    // The load-into-view case applies only to a single selected node. With more
                    // than one, all selected nodes are passed to the first node's Open.
                    if (countOfSelectedNode == 1 && selectedNodeBags[0].ItemNode.SupportAttribute(SEItemAttribute.OpenViewOnDoubleClick)) m_listView.RefreshView(new LoadViewEventArgs(selectedNodeBags[0].ItemNode, ViewType.Default));
                    else selectedNodeBags[0].ItemNode.Open(selectedNodeList, m_listView.ListView.Handle);
                }
                
            }
            catch(Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        /// <summary>
        /// Called repeatedly while DoDragDrop runs. Escape, or a sender that is not a Control,
        /// cancels the drag.
        /// </summary>
        void m_listView_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            try
            {
                if (e.EscapePressed || !(sender is Control))
                {
                    e.Action = DragAction.Cancel;
                    return;
                }
                // A KeyState of 0 means every mouse button and modifier key has been released, so
                // the drag ends as a drop. The cached payload from ItemDrag is marked just before
                // dropping.
                if (e.KeyState == 0)
                {
                    CreateDataObject(false).SetData("InShellDragLoop", 0);
                    e.Action = DragAction.Drop;
                }
                else
                    e.Action = DragAction.Continue;
            }
            catch (Exception exp)
            {
                e.Action = DragAction.Cancel;
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        /// <summary>
        /// Routes a drop to the node under the pointer, or to the view's own node over empty space.
        /// In both cases the target must support DropTarget, otherwise the drop is ignored.
        /// </summary>
        void m_listView_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                //---如果被锁了，返回
                if (AbortOnLocked()) return;

                // Drag event coordinates are in screen space and must be converted to client space
                // before hit-testing items.
                Point localPoint = m_listView.ListView.PointToClient(new Point(e.X, e.Y));
                var listview = sender as System.Windows.Forms.ListView;
                if (listview != null)
                {
                    ListViewItem item = listview.GetItemAt(localPoint.X, localPoint.Y);
                    if (item == null)
                    {
                        if (m_listView.ItemNode != null && m_listView.ItemNode.SupportAttribute(SEItemAttribute.DropTarget))
                        {
                            m_listView.ItemNode.DragDrop(new SEDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                        }
                    }
                    else
                    {
                        var bag = item.Tag as ListViewNodeBag;
                        if (bag != null && bag.ItemNode != null && bag.ItemNode.SupportAttribute(SEItemAttribute.DropTarget))
                        {
                            bag.ItemNode.DragDrop(new SEDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        /// <summary>
        /// Uses the same routing as DragDrop. There is no lock check here, so enter feedback still
        /// reaches the target nodes while the view is locked.
        /// </summary>
        void m_listView_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                Point localPoint = m_listView.ListView.PointToClient(new Point(e.X, e.Y));
                var listview = sender as System.Windows.Forms.ListView;
                if (listview != null)
                {
                    ListViewItem item = listview.GetItemAt(localPoint.X, localPoint.Y);
                    //target is empty
                    if (item == null)
                    {
                        if (m_listView.ItemNode != null && m_listView.ItemNode.SupportAttribute(SEItemAttribute.DropTarget)) 
                            m_listView.ItemNode.DragEnter(new SEDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                    else
                    {
                        var bag = item.Tag as ListViewNodeBag;
                        if (bag != null && bag.ItemNode != null && bag.ItemNode.SupportAttribute(SEItemAttribute.DropTarget)) 
                            bag.ItemNode.DragEnter(new SEDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                }
            }
            catch (Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        static void m_listView_DragLeave(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Uses the same routing as DragEnter, repeated on each pointer move, so the target node
        /// can update the drag effect.
        /// </summary>
        void m_listView_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                Point localPoint = m_listView.ListView.PointToClient(new Point(e.X, e.Y));
                var listview = sender as System.Windows.Forms.ListView;
                if (listview != null)
                {
                    ListViewItem item = listview.GetItemAt(localPoint.X, localPoint.Y);
                    if (item == null)
                    {
                        if (m_listView.ItemNode != null && m_listView.ItemNode.SupportAttribute(SEItemAttribute.DropTarget)) m_listView.ItemNode.DragOver(new SEDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                    else
                    {
                        var bag = item.Tag as ListViewNodeBag;
                        if (bag != null && bag.ItemNode != null && bag.ItemNode.SupportAttribute(SEItemAttribute.DropTarget)) 
                            bag.ItemNode.DragOver(new SEDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                }
            }
            catch (Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }

        /// <summary>
        /// Optional hook. When set, it builds the drag data object and is told which objects are
        /// being dragged.
        /// </summary>
        IDataObjectProvider m_provider = null;
        public void RegisterDataObject(IDataObjectProvider provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// Returns the cached data object and builds one only when none exists or createNew is
        /// true. This lets QueryContinueDrag reach the same object that ItemDrag passed to
        /// DoDragDrop.
        /// </summary>
        DataObject CreateDataObject(bool createNew)
        {
            if (dataObject == null || createNew) dataObject = m_provider != null ? m_provider.CreateDataObject() : new DataObject();
            return dataObject;
        }

        /// <summary>
        /// Starts a drag of the selected objects. An item joins the payload once if it can move or
        /// copy. The allowed effect is the union of all items: one movable item plus one copyable
        /// item gives Move|Copy. Items with neither attribute are left out, and if none remain no
        /// drag starts.
        /// </summary>
        void m_listView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            try
            {
                //---如果被锁了，返回
                if (AbortOnLocked()) return;

                if (m_listView.ListView.SelectedItems.Count > 0)
                {
                    var items = new List<IPMObject>();
                    var effect = DragDropEffects.None;
                    foreach (ListViewItem item in m_listView.ListView.SelectedItems)
                    {
                        var bag = item.Tag as ListViewNodeBag;
                        if (bag != null)
                        {
                            if (bag.ItemNode.SupportAttribute(SEItemAttribute.CanMove))
                            {
                                if (!items.Contains(bag.ItemNode.PMObject)) items.Add(bag.ItemNode.PMObject);
                                effect |= DragDropEffects.Move;
                            }
                            if (bag.ItemNode.SupportAttribute(SEItemAttribute.CanCopy))
                            {
                                if (!items.Contains(bag.ItemNode.PMObject)) items.Add(bag.ItemNode.PMObject);
                                effect |= DragDropEffects.Copy;
                            }
                        }
                    }
                    if (items.Count > 0)
                    {
                        DataObject data = CreateDataObject(true);
                        // Receivers identify internal drags through this flag. They find the list
                        // under the full type name of List<IPMObject>, which is the key set on the
                        // next line.
                        data.SetData("FromInternal", true);
                        data.SetData(items.GetType().FullName, items);

                        if (m_provider != null) m_provider.ItemDrag(items);

                        // Blocks until the drag ends, and QueryContinueDrag runs during this call.
                        m_listView.ListView.DoDragDrop(data, effect);
                    }
                }
            }
            catch (Exception exp)
            {
                PMZalreTix.Root.PromptFactory.ShowError(exp);
            }
        }
    }

    /// <summary>
    /// Pairs one node with the ListViewItem built for it. The item's Tag points back here, which is
    /// how the event handlers find the node.
    /// </summary>
    class ListViewNodeBag : INodeBag, IDisposable
    {
        readonly ISEItemNode m_itemNode;
        readonly ListViewItem m_listViewNode;
        readonly IListView m_uiListView;

        public ISEItemNode ItemNode { 
            get { return m_itemNode; } 
        }

        /// <summary>
        /// Builds the item, named by the node's Key, and places it in the group named by
        /// ListGroupName when such a group exists. It adds one empty sub-item per extra column and
        /// adds the item to the control. Text and sub-item values stay empty until UpdateData fills
        /// them.
        /// </summary>
        public ListViewNodeBag(ISEItemNode itemNode, IListView listView)
        {
            if (itemNode == null) throw new ArgumentNullException("itemNode");
            if (listView == null) throw new ArgumentNullException("listView");
            m_uiListView = listView;
            m_itemNode = itemNode;
            m_listViewNode = new ListViewItem
            {
                Name = m_itemNode.Key, 
                Tag = this
            };
            var grp = m_uiListView.ListView.Groups[ItemNode.ListGroupName];
            if(grp != null) m_listViewNode.Group = grp;
            FormatListViewItem();
            // Starts with no image. LoadIconOverlay later assigns one through ImageKey.
            m_listViewNode.ImageIndex = -1;
            m_uiListView.ListView.Items.Add(m_listViewNode);
        }

        public System.Windows.Forms.ListViewItem ListViewNode { get { return m_listViewNode; } }

        bool obsolete;
        public bool Obsolete
        {
            get { return obsolete; }
            set { obsolete = value; }
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Copies the node's column values, tooltip, colour, font style and icon onto the item. It
        /// returns early while the item is not in a control or the view has no node. Each property
        /// is written only when it differs, so unchanged values cause no redraw.
        /// </summary>
        public void UpdateData()
        {
            try
            {
                if (m_listViewNode.ListView == null || m_uiListView.ItemNode == null) return;
                // When called off the UI thread, the call is queued on the control's thread and
                // this call ends. The queued call then runs the update itself.
                if (m_listViewNode.ListView.InvokeRequired)
                {
                    MethodInvoker method = UpdateData;
                    m_listViewNode.ListView.BeginInvoke(method);
                    return;
                }
                var lstColumn = m_uiListView.ItemNode.Columns;
                if (lstColumn != null)
                {
                    //---item text
                    string s = SEColumn.GetColumnText(lstColumn[0], m_itemNode);
                    object tag = SEColumn.GetColumnValue(lstColumn[0], m_itemNode);
                    // The first column maps to the item's own text. Its Tag is refreshed only when
                    // the text changes, so a new value with the same text keeps the old Tag.
                    if (s != m_listViewNode.Text)
                    {
                        m_listViewNode.Text = s;
                        m_listViewNode.SubItems[0].Tag = tag;
                    }

                    //---sub item text
                    for (int i = 1; i < lstColumn.Count; i++)
                    {
                        tag = SEColumn.GetColumnValue(lstColumn[i], m_itemNode);
                        s = SEColumn.GetColumnText(lstColumn[i], m_itemNode);

                        // Sub-items are found by the column's ToString name. These names come from
                        // the columns present when FormatListViewItem ran in the constructor.
                        if (m_listViewNode.SubItems[lstColumn[i].ToString()].Text != s)
                        {
                            m_listViewNode.SubItems[lstColumn[i].ToString()].Text = s;
                            m_listViewNode.SubItems[lstColumn[i].ToString()].Tag = tag;
                        }
                    }
                }

                m_listViewNode.ToolTipText = m_itemNode.ToolTipText;
                if (ItemNode.FontStyleIsChangeable)
                {
                    if (m_listViewNode.ForeColor != ItemNode.ForeColor)     m_listViewNode.ForeColor = ItemNode.ForeColor;
                    // A new Font is built from the current one with the node's style, and only
                    // when the style differs.
                    if (m_listViewNode.Font.Style != ItemNode.FontStyle)    m_listViewNode.Font = new System.Drawing.Font(m_listViewNode.Font, ItemNode.FontStyle);
                }

                LoadIconOverlay();
            }
            catch(Exception exp)
            {
                // Errors are only traced. When this runs through BeginInvoke, there is no caller
                // to receive them.
                System.Diagnostics.Trace.WriteLine(exp.ToString());
            }
        }

        public void Reload()
        {
            // Reloads this list to show this bag's node as the container, in the default view.
            m_uiListView.RefreshView(new LoadViewEventArgs(ItemNode, ViewType.Default));
        }

        public void LoadView(LoadViewEventArgs e)
        {
            m_uiListView.RefreshView(e);
        }

        /// <summary>
        /// The icon and overlay arguments last applied, kept so the next call can compare the new
        /// ones against them.
        /// </summary>
        IconArg m_picon;
        IconArg m_poverlay;
        /// <summary>
        /// Does nothing without a small image list. Otherwise the node fills an icon and an overlay
        /// argument, both are added to the image list, and when the overlay yields a key the two
        /// are merged into one composite key. ImageKey changes only when that key is non-empty and
        /// differs.
        /// </summary>
        void LoadIconOverlay()
        {
            if (m_uiListView.SmallImageList == null) return;
            var vpic = new IconArg();
            var voverlay = new IconArg(string.Empty);
            m_itemNode.GetIconAndOverLay(vpic, voverlay);
            if (vpic.Argument != null && (vpic != m_picon || voverlay != m_poverlay))
            {
                //---Add Icon
                string key = SEImageListHelper.AddIcon(vpic, m_uiListView.SmallImageList);
                string overlayKey = SEImageListHelper.AddIcon(voverlay, m_uiListView.SmallImageList);
                if(!string.IsNullOrEmpty(overlayKey)) key = SEImageListHelper.SetOverlay(key, overlayKey, m_uiListView.SmallImageList);

                if (!string.IsNullOrEmpty(key))
                {
                    if (key != m_listViewNode.ImageKey)
                    {
                        m_listViewNode.ImageKey = key;
                    }
                }
                m_picon = vpic;
                m_poverlay = voverlay;
            }
        }
        /// <summary>
        /// Adds one empty, named sub-item for each column after the first, because the first column
        /// is the item's own text. With four columns, three sub-items are added, named by columns 1
        /// to 3, and UpdateData later finds them by those names.
        /// </summary>
        void FormatListViewItem()
        {
            if (m_uiListView.ItemNode == null) return;
            var lstColumn = m_uiListView.ItemNode.Columns;
            if (lstColumn != null)
            {
                for (int i = 1; i < lstColumn.Count; i++)
                {
                    var lvsi = new ListViewItem.ListViewSubItem();
                    lvsi.Name = lstColumn[i].ToString();
                    m_listViewNode.SubItems.Add(lvsi);
                }
            }
        }
    }
}
