/*
 * Translates WinForms ListView events into calls on the UIItemNode model, finding each row's node
 * through the ListViewNodeBag in its Tag. Selection changes feed the owner's dynamic menus. Keys
 * and double-clicks run paste, select-all, reload, rename, delete and open, and column clicks
 * toggle the sort. Drag-and-drop events go to the node under the pointer, or to the displayed
 * folder over empty space, while item drags package movable or copyable nodes in a DataObject. The
 * handlers share the sort column, the cached DataObject and an optional provider that creates drag
 * data and is told what is dragged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using SEInterfaces.UILogic;
using ListViewItemComparer = ZalreTix.Client.UIAdapters.WinForms.ListViewItemComparer;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Names a node and a view to load for it; double-click passes an empty view name.
    /// </summary>
    public class LoadViewEventArgs : EventArgs
    {
        private readonly UIItemNode itemNode;
        private readonly String viewName;

        public UIItemNode ItemNode
        {
            get { return itemNode; }
        }

        public String ViewName
        {
            get { return viewName; }
        }

        public LoadViewEventArgs(UIItemNode itemNode, String viewName)
        {
            this.itemNode = itemNode;
            this.viewName = viewName;
        }
    }

    /// <summary>
    /// The constructor subscribes to the control's events and nothing here unsubscribes, so the
    /// instance stays reachable as long as the wrapped control.
    /// </summary>
    public class ListViewEvents
    {
        #region Fields
        private readonly IListView m_listView;
        private DataObject dataObject;
        /// <summary>
        /// Column last sorted on; -1 means no column yet, so the first click on any column sorts
        /// ascending.
        /// </summary>
        private int sortColumn = -1;

        private bool m_allowed = true;
        /// <summary>
        /// Passed unchanged into every UIDragEventArgs built here.
        /// </summary>
        private bool fromExternal = true;

        #endregion
        #region Contructor

        public ListViewEvents(IListView listView)
        {
            m_listView = listView;
            m_listView.ListView.DoubleClick += new EventHandler(m_listView_DoubleClick);
            m_listView.ListView.KeyDown += new KeyEventHandler(m_listView_KeyDown);
            m_listView.ListView.AfterLabelEdit += new LabelEditEventHandler(m_listView_AfterLabelEdit);
            m_listView.ListView.SelectedIndexChanged += new EventHandler(m_listView_SelectedIndexChanged);
            m_listView.ListView.ColumnClick += new ColumnClickEventHandler(m_listView_ColumnClick);
            m_listView.ListView.QueryContinueDrag += new QueryContinueDragEventHandler(m_listView_QueryContinueDrag);
            m_listView.ListView.DragDrop += new DragEventHandler(m_listView_DragDrop);
            m_listView.ListView.DragEnter += new DragEventHandler(m_listView_DragEnter);
            m_listView.ListView.DragLeave += new EventHandler(m_listView_DragLeave);
            m_listView.ListView.DragOver += new DragEventHandler(m_listView_DragOver);
            m_listView.ListView.ItemDrag += new ItemDragEventHandler(m_listView_ItemDrag);
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Clicking a new column sorts it ascending, and clicking the same column again flips the
        /// order. Clicking column 2 three times gives ascending, descending, ascending.
        /// </summary>
        private void m_listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if ((e.Column != sortColumn))
            {
                // Set the sort column to the new column.
                sortColumn = e.Column;
                // Set the sort order to ascending by default.
                m_listView.ListView.Sorting = SortOrder.Ascending;
            }
            else
            {
                // Determine what the last sort order was and change it.
                if (m_listView.ListView.Sorting == SortOrder.Ascending)
                    m_listView.ListView.Sorting = SortOrder.Descending;
                else
                    m_listView.ListView.Sorting = SortOrder.Ascending;
            }

            // Call the sort method to manually sort.
            m_listView.ListView.Sort();
            // Set the ListViewItemSorter property to a new ListViewItemComparer object.
            m_listView.ListView.ListViewItemSorter = new ListViewItemComparer(e.Column, m_listView.ListView.Sorting);
        }

        /// <summary>
        /// Reports the nodes behind the selected rows to the owner's OnLoadDynamicMenus; rows
        /// without a node are skipped.
        /// </summary>
        private void m_listView_SelectedIndexChanged(object sender, EventArgs e)
        {
           
            if (!m_allowed) return;

            List<ListViewNodeBag> selectedItemNodesBag = new List<ListViewNodeBag>();
            List<UIItemNode> selectedItemNodes = new List<UIItemNode>();

            foreach (ListViewItem currentItem in m_listView.ListView.SelectedItems)
            {
                ListViewNodeBag nodeBag = currentItem.Tag as ListViewNodeBag;
                if (nodeBag != null)
                {
                    selectedItemNodesBag.Add(nodeBag);
                    if (nodeBag.ItemNode != null) selectedItemNodes.Add(nodeBag.ItemNode);
                }
            }

            if (selectedItemNodes.Count == 0)
            {
                // If no child was selected we tag parent node
                // To Have the right ContextMenu if "NO CHILD" was selsection by Mouse R alone
                if (m_listView.ItemFolder != null)
                    m_listView.OnLoadDynamicMenus(new ItemSelectedEventArgs(new UIItemNode[] { m_listView.ItemFolder }));
            }
            else
                m_listView.OnLoadDynamicMenus(new ItemSelectedEventArgs(selectedItemNodes));

        }
        
        /// <summary>
        /// Commits an in-place rename. A null Label (edit cancelled or text unchanged) renames
        /// nothing. Otherwise the node's Rename result decides, and false cancels the edit so the
        /// old text stays.
        /// </summary>
        private void m_listView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            try
            {
                if ((e.Label != null))
                {
                    ListViewItem lvItem = m_listView.ListView.Items[e.Item];
                    ListViewNodeBag nodeBag = lvItem.Tag as ListViewNodeBag;
                    if (nodeBag != null)
                    {
                        e.CancelEdit = !nodeBag.ItemNode.Rename(e.Label);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from Rename is only traced; CancelEdit stays as it was, so the row
                // keeps the typed text.
                Trace.WriteLine("AFTER_LABEL_EDIT : " + ex);
            }
            finally
            {
                // Label editing is switched off after every edit, so it can start again only
                // through the F2 case that switches it on.
                m_listView.ListView.LabelEdit = false;                
            }
        }
        /// <summary>
        /// Handles shortcut keys against the current selection, collected the same way as on a
        /// selection change.
        /// </summary>
        private void m_listView_KeyDown(object sender, KeyEventArgs e)
        {
            m_allowed = true;
            List<ListViewNodeBag> selectedItemNodesBag = new List<ListViewNodeBag>();
            List<UIItemNode> selectedItemNodes = new List<UIItemNode>();

            try
            {

                foreach (ListViewItem currentItem in m_listView.ListView.SelectedItems)
                {
                    ListViewNodeBag nodeBag = currentItem.Tag as ListViewNodeBag;
                    if (nodeBag != null)
                    {
                        selectedItemNodesBag.Add(nodeBag);
                        if (nodeBag.ItemNode != null) selectedItemNodes.Add(nodeBag.ItemNode);
                    }
                }
                switch (e.KeyData)
                {
                    // Ctrl+V pastes into the displayed folder only when nothing is selected.
                    case Keys.V | Keys.Control:
                        if (selectedItemNodesBag.Count == 0)
                        {
                            //Paste into : 
                            m_listView.ItemFolder.ExecuteVerb(UIMenuItemVerb.Paste, new UIItemNode[] { m_listView.ItemFolder }, m_listView.ListView.Handle);
                        }
                        break;
                    // Ctrl+A selects only rows whose node supports SelectWithAll, which UIItemNode
                    // allows by default.
                    case Keys.A | Keys.Control:
                        foreach (ListViewItem currentItem in m_listView.ListView.Items)
                        {
                            ListViewNodeBag nodeBag = currentItem.Tag as ListViewNodeBag;
                            if ((nodeBag != null) &&
                                (nodeBag.ItemNode != null) &&
                                (nodeBag.ItemNode.SupportAttribute(UIItemAttribute.SelectWithAll)))
                                currentItem.Selected = true;
                        }
                        break;
                    // Return behaves exactly like a double-click on the selection.
                    case Keys.Return:
                        m_listView_DoubleClick(sender, EventArgs.Empty);
                        break;
                    // F5 reloads the view on its current folder, but only when nothing is
                    // selected.
                    case Keys.F5:
                        if (selectedItemNodesBag.Count == 0)
                        {
                            m_listView.Init(m_listView.ItemFolder, false);
                        }
                        break;
                    // F2 starts an in-place rename when exactly one node is selected and it
                    // supports CanRename. Asterisks are first trimmed from both ends of the row
                    // text, so *Report* is edited as Report.
                    case Keys.F2:
                        //Rename
                        if (selectedItemNodesBag.Count == 1)
                        {
                            if (selectedItemNodesBag[0].ItemNode != null)
                            {
                                if (selectedItemNodesBag[0].ItemNode.SupportAttribute(UIItemAttribute.CanRename))
                                {
                                    m_listView.ListView.LabelEdit = true;
                                    selectedItemNodesBag[0].ListViewNode.Text = selectedItemNodesBag[0].ListViewNode.Text.Trim(new char[] { '*' });
                                    selectedItemNodesBag[0].ListViewNode.BeginEdit();
                                }
                            }
                        }
                        break;
                    // Delete asks the first selected node, if it supports CanDelete, to delete the
                    // whole selection; rows without a node are left out of the list it receives.
                    case Keys.Delete:
                        {
                            if ((selectedItemNodesBag.Count > 0)
                                && (selectedItemNodesBag[0].ItemNode.SupportAttribute(UIItemAttribute.CanDelete)))
                            {
                                selectedItemNodesBag[0].ItemNode.Delete(selectedItemNodes, m_listView.ListView.Handle);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            finally
            {
                m_allowed = true;
            }

        }
        /// <summary>
        /// Opens the selection by kind: rows whose node is a UIItemFolder count as folders, and
        /// other non-null nodes count as elements. With only elements, a single one marked
        /// OpenViewOnDoubleClick reloads the view on itself; otherwise the first element opens the
        /// whole node list. A selection that mixes folders and elements, holds several folders, or
        /// holds neither does nothing.
        /// </summary>
        private void m_listView_DoubleClick(object sender, EventArgs e)
        {
            // retrieve the type of elts
            int nbElement = 0;
            int nbFolder = 0;
            List<ListViewNodeBag> listViewItems = new List<ListViewNodeBag>();
            List<UIItemNode> itemNodes = new List<UIItemNode>();
            foreach (ListViewItem itm in m_listView.ListView.SelectedItems)
            {
                ListViewNodeBag tagItm = itm.Tag as ListViewNodeBag;
                if (tagItm != null)
                {
                    listViewItems.Add(tagItm);
                    itemNodes.Add(tagItm.ItemNode);
                    if (tagItm.ItemNode is UIItemFolder)
                    {
                        nbFolder++;
                    }
                    else if (tagItm.ItemNode != null)
                    {
                        nbElement++;
                    }
                }
            }
            // Select a folder , no elt
            if (nbFolder == 1 && nbElement == 0)
            {
                // For exactly one folder, a folder marked OpenViewOnDoubleClick reloads the view
                // on itself, and any other folder is opened.
                UIItemNode iNode = listViewItems[0].ItemNode;
                if (iNode.SupportAttribute(UIItemAttribute.OpenViewOnDoubleClick))
                {
                    m_listView.RefreshView(new LoadViewEventArgs(iNode, String.Empty));
                }
                else
                {
                    // open a folder
                    iNode.Open(new UIItemNode[] { iNode }, m_listView.ListView.Handle);
                }
            }
            else if (nbFolder == 0 && nbElement > 0)
            {
                // open all
                if (nbElement == 1 && (listViewItems[0].ItemNode.SupportAttribute(UIItemAttribute.OpenViewOnDoubleClick)))
                    m_listView.RefreshView(new LoadViewEventArgs(listViewItems[0].ItemNode, String.Empty));
                else
                    listViewItems[0].ItemNode.Open(itemNodes, m_listView.ListView.Handle);
            }
        }

        #endregion
        #region Drag

        /// <summary>
        /// Converts the screen drop point to client coordinates and drops onto the row under it, or
        /// onto the displayed folder over empty space. Only targets that support DropTarget receive
        /// the drop.
        /// </summary>
        private void m_listView_DragDrop(object sender, DragEventArgs e)
        {
            // Retrieve the client coordinates of the drop location.
            Point dropLocation = m_listView.ListView.PointToClient(new Point(e.X, e.Y));
            ListView listView = sender as ListView;
            if (listView != null)
            {
                // Retrieve the item that contains the specified location.
                ListViewItem destinationListViewItem = listView.GetItemAt(dropLocation.X, dropLocation.Y);

                if (destinationListViewItem == null)
                {
                    if (m_listView.ItemFolder != null && m_listView.ItemFolder.SupportAttribute(UIItemAttribute.DropTarget))
                    {
                        m_listView.ItemFolder.DragDrop(new UIDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                }
                else
                {
                    ListViewNodeBag tagItem = destinationListViewItem.Tag as ListViewNodeBag;
                    if ((tagItem != null) && (tagItem.ItemNode != null) &&
                        (tagItem.ItemNode.SupportAttribute(UIItemAttribute.DropTarget)))
                    {
                        tagItem.ItemNode.DragDrop(new UIDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the target the same way as DragDrop and forwards the entering drag to it.
        /// </summary>
        private void m_listView_DragEnter(object sender, DragEventArgs e)
        {
            // Retrieve the client coordinates of the drop location.
            Point dropLocation = m_listView.ListView.PointToClient(new Point(e.X, e.Y));
            ListView listView = sender as ListView;
            if (listView != null)
            {
                // Retrieve the item that contains the specified location.
                ListViewItem destinationListViewItem = listView.GetItemAt(dropLocation.X, dropLocation.Y);
                if (destinationListViewItem == null)
                {
                    if (m_listView.ItemFolder != null && m_listView.ItemFolder.SupportAttribute(UIItemAttribute.DropTarget))
                        m_listView.ItemFolder.DragEnter(new UIDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                }
                else
                {
                    ListViewNodeBag tagItem = destinationListViewItem.Tag as ListViewNodeBag;
                    if ((tagItem != null) && (tagItem.ItemNode != null) &&
                        (tagItem.ItemNode.SupportAttribute(UIItemAttribute.DropTarget)))
                        tagItem.ItemNode.DragEnter(new UIDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                }
            }
        }

        private void m_listView_DragLeave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses the target the same way again; this runs repeatedly while the pointer moves over
        /// the list.
        /// </summary>
        private void m_listView_DragOver(object sender, DragEventArgs e)
        {
            // Retrieve the client coordinates of the drop location.
            Point dropLocation = m_listView.ListView.PointToClient(new Point(e.X, e.Y));
            ListView listView = sender as ListView;
            if (listView != null)
            {
                // Retrieve the item that contains the specified location.
                ListViewItem destinationListViewItem = listView.GetItemAt(dropLocation.X, dropLocation.Y);
                if (destinationListViewItem == null)
                {
                    if (m_listView.ItemFolder != null && m_listView.ItemFolder.SupportAttribute(UIItemAttribute.DropTarget))
                        m_listView.ItemFolder.DragOver(new UIDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                }
                else
                {
                    ListViewNodeBag tagItem = destinationListViewItem.Tag as ListViewNodeBag;
                    if ((tagItem != null) && (tagItem.ItemNode != null) &&
                        (tagItem.ItemNode.SupportAttribute(UIItemAttribute.DropTarget)))
                    {
                        tagItem.ItemNode.DragOver(new UIDragEventArgs(e, m_listView.ListView.Handle, fromExternal));
                    }
                }
            }
        }

        /// <summary>
        /// Optional provider that, once registered, creates the drag DataObject and is told which
        /// nodes are being dragged.
        /// </summary>
        private SEInterfaces.UILogic.IDataObjectProvider m_provider = null;
        public void RegisterDataObject(SEInterfaces.UILogic.IDataObjectProvider provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// Returns the cached DataObject, replacing it when none exists or createNew is true.
        /// ItemDrag creates a fresh one for each drag and QueryContinueDrag reuses it, so both
        /// write to the object being dragged.
        /// </summary>
        private DataObject CreateDataObject(bool createNew)
        {
            if (dataObject == null || createNew)
            {
                if (m_provider != null)
                    dataObject = m_provider.CreateDataObject();
                else
                    dataObject = new DataObject();
            }
            return dataObject;
        }

        /// <summary>
        /// Gathers each selected node that may move or copy, once, and allows the union of their
        /// effects. For example, one movable node and one copyable node together allow both Move
        /// and Copy.
        /// </summary>
        private void m_listView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (m_listView.ListView.SelectedItems.Count > 0)
            {
                List<UIItemNode> draggedItem = new List<UIItemNode>();
                DragDropEffects dde = DragDropEffects.None;
                foreach (ListViewItem itm in m_listView.ListView.SelectedItems)
                {
                    ListViewNodeBag lvNodeBag = itm.Tag as ListViewNodeBag;
                    if (lvNodeBag != null)
                    {
                        if (lvNodeBag.ItemNode.SupportAttribute(UIItemAttribute.CanMove))
                        {
                            draggedItem.Add(lvNodeBag.ItemNode);
                            dde |= DragDropEffects.Move;
                        }

                        if (lvNodeBag.ItemNode.SupportAttribute(UIItemAttribute.CanCopy))
                        {
                            if (!draggedItem.Contains(lvNodeBag.ItemNode))
                                draggedItem.Add(lvNodeBag.ItemNode);
                            dde |= DragDropEffects.Copy;
                        }
                    }
                }

                if (draggedItem.Count > 0)
                {
                    DataObject dragData = CreateDataObject(true);

                    dragData.SetData("FromInternal", true);
                    // The node list is stored under its runtime type name, which is the format
                    // UIItemNode.DragDrop reads back for internal drops.
                    dragData.SetData(draggedItem.GetType().FullName, draggedItem);

                    if (m_provider != null)
                    {
                        // The provider sees the nodes before DoDragDrop enters its modal loop.
                        m_provider.ItemDrag(draggedItem);
                    }

                    m_listView.ListView.DoDragDrop(dragData, dde);
                }
            }
        }

        /// <summary>
        /// Cancels on Escape or when the sender is not a Control, drops once KeyState is 0 (no
        /// mouse button or modifier key held), and otherwise keeps dragging.
        /// </summary>
        private void m_listView_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed || !(sender is Control))
            {
                e.Action = DragAction.Cancel;
            }
            else if (e.KeyState == 0)
            {
                // Call all done.
                CreateDataObject(false).SetData("InShellDragLoop", 0);
                // Just before the drop, the dragged DataObject gets InShellDragLoop set to 0.
                e.Action = DragAction.Drop;
            }
            else
            {
                e.Action = DragAction.Continue;
            }
        }
        #endregion
    }
}
