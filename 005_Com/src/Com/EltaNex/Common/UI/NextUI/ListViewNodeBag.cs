/*
 * Ties one UIItemNode to one ListViewItem in the control of an IListView, so the row's cells,
 * colors, tooltip and icon follow the node. The constructor links the two both ways, builds the
 * row with one named sub-item per column after the first, puts it in the group found for the
 * node's grouping type and adds it to the control. Each Refresh raised by the node runs
 * UpdateData, which reposts itself to the control's thread when called from another thread. Delete
 * takes the row out of the list and unsubscribes; Dispose marks the bag and unsubscribes before
 * calling TryDispose on the node.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Com.EltaNex.Common.UI.NextUI
{
    public class ListViewNodeBag : IDisposable
    {
        private readonly UIItemNode m_itemNode;
        private readonly ListViewItem m_listViewNode;
        private readonly IListView m_uiListView;
        /// <summary>
        /// Set by Dispose and exposed through Disposable; nothing else in this class reads it.
        /// </summary>
        private bool disposable = false;
        /// <summary>
        /// Overlay arguments from the last icon update that was applied; m_picon holds the matching
        /// icon arguments.
        /// </summary>
        private GetIconArgs m_pargs = null;
        private GetIconArgs m_picon = null;
        /// <summary>
        /// Only stored and returned here; callers set and read it.
        /// </summary>
        private bool obsolete = false;

        public ListViewNodeBag(UIItemNode itemNode, IListView listView)
        {
            m_uiListView = listView;
            m_itemNode = itemNode;
            // Back-reference so code holding the node can reach its row.
            m_itemNode.ListNodeBag = this;

            m_listViewNode = new ListViewItem();
            // Naming the item with the node key lets the control's Items collection find it by
            // key.
            m_listViewNode.Name = this.ItemNode.Key;
            // Code that only has the ListViewItem gets back to this bag through Tag.
            m_listViewNode.Tag = this;

            ListViewGroup group = m_uiListView.ListView.Groups[ItemNode.NodeGroupingType];
            if (group != null)
                m_listViewNode.Group = group;

            m_itemNode.Refresh += new EventHandler<EventArgs>(ItemNode_Refresh);
            // Must run before any UpdateData, because UpdateData finds sub-items by the names
            // created there.
            FormatListViewItem();
            // No image until UpdateData sets ImageKey; the constructor itself fills no text
            // either.
            m_listViewNode.ImageIndex = -1;
            m_uiListView.ListView.Items.Add(m_listViewNode);
        }

        public bool Obsolete
        {
            get { return obsolete; }
            set { obsolete = value; }
        }

        public ListViewItem ListViewNode
        {
            get { return m_listViewNode; }
        }

        public UIItemNode ItemNode
        {
            get { return m_itemNode; }
        }

        public bool Disposable
        {
            get { return disposable; }
        }

        public void Dispose()
        {
            disposable = true;
            if (m_itemNode != null)
            {
                // A new delegate over the same target and method compares equal, so this removes
                // the handler added in the constructor.
                this.m_itemNode.Refresh -= new EventHandler<EventArgs>(ItemNode_Refresh);
                m_itemNode.TryDispose();
            }
        }

        private void ItemNode_Refresh(object sender, EventArgs e)
        {
            UpdateData();
        }

        internal void Delete()
        {
            if (m_listViewNode != null && m_listViewNode.ListView != null)
            {
                // Off the UI thread the removal is posted with BeginInvoke and happens later; when
                // the item is in no list view nothing is removed and the handler stays attached.
                if (m_listViewNode.ListView.InvokeRequired)
                {
                    m_listViewNode.ListView.BeginInvoke((MethodInvoker)delegate { this.Delete(); });
                    return;
                }
                m_listViewNode.Remove();
                this.m_itemNode.Refresh -= new EventHandler<EventArgs>(ItemNode_Refresh);
            }
        }

        internal void UpdateData()
        {
            if (m_listViewNode.ListView == null) // Can be already disposed
                return;
            if (m_listViewNode.ListView.InvokeRequired)
            {
                // BeginInvoke returns at once; the update runs later on the control's thread.
                MethodInvoker mi = delegate { this.UpdateData(); };
                m_listViewNode.ListView.BeginInvoke(mi);
            }
            else
            {
                // The first column feeds the item's own Text, every later column a sub-item found
                // by name.
                IList<UIColumnType> cols = this.m_uiListView.ItemFolder.Columns;
                if (cols != null)
                {
                    // A non-null but empty column list would fail here, so a list of columns must
                    // hold at least one entry.
                    UIColumn col = UIColumn.GetRegisterColumn(cols[0]);
                    object val = UIColumn.GetColumnValue(col, this.ItemNode);
                    string text = UIColumn.GetColumnText(val, col);

                    // Writing only on change avoids redrawing rows whose text is the same;
                    // SubItems[0] is the item's own text cell, so its Tag keeps the raw value
                    // behind Text.
                    if (text != m_listViewNode.Text)
                    {
                        m_listViewNode.Text = text;
                        m_listViewNode.SubItems[0].Tag = val;
                    }
                    for (int i = 1; i < cols.Count; i++)
                    {
                        col = UIColumn.GetRegisterColumn(cols[i]);
                        val = UIColumn.GetColumnValue(col, this.ItemNode);
                        text = UIColumn.GetColumnText(val, col);

                        // The key is ColumnType.ToString(), which must equal the name
                        // FormatListViewItem gave from cols[i].ToString(); a column added after
                        // the row was built has no sub-item to find.
                        if (m_listViewNode.SubItems[col.ColumnType.ToString()].Text != text)
                        {
                            m_listViewNode.SubItems[col.ColumnType.ToString()].Text = text;
                            m_listViewNode.SubItems[col.ColumnType.ToString()].Tag = val;
                        }
                    }

                    if (this.ItemNode.FontStyleIsChangeable && (m_listViewNode.Font != null || m_listViewNode.Font.Style != this.ItemNode.FontStyle))
                        m_listViewNode.Font = new System.Drawing.Font(m_listViewNode.Font, this.ItemNode.FontStyle);

                    System.Drawing.Color bg = this.ItemNode.BackColor;
                    if (m_listViewNode.BackColor != bg)
                        m_listViewNode.BackColor = bg;
                    // With this true, every sub-item takes the item's back color, fore color and
                    // font.
                    m_listViewNode.UseItemStyleForSubItems = true;

                    System.Drawing.Color fg = this.ItemNode.ForeColor;
                    if (m_listViewNode.ForeColor != fg)
                        m_listViewNode.ForeColor = fg;

                    m_listViewNode.ToolTipText = this.ItemNode.GetInfoTip();

                    GetIconArgs icon = new GetIconArgs();
                    // The overlay starts with an empty argument; GetIcon fills both objects.
                    GetIconArgs overlay = new GetIconArgs(string.Empty);
                    this.ItemNode.GetIcon(icon, overlay);
                    // An icon whose argument is "image.Error" leaves the current image as it is.
                    if (!icon.Argument.Equals("image.Error") && (!object.ReferenceEquals(icon, m_picon) || !object.ReferenceEquals(overlay, m_pargs)))
                    {
                        // add icons to the small imagelist and get the key
                        string key = ImageListHelper.AddIcon(icon, m_uiListView.SmallImageList);

                        // add overlay icons to the small imagelist
                        string overlayKey = ImageListHelper.AddIcon(overlay, m_uiListView.SmallImageList);

                        // add icons to the large imagelist, to avoid complex work the large imagelist keys are similar to the small one
                        ImageListHelper.AddIcon(icon, m_uiListView.LargeImageList);

                        // add overlay icons to the large imagelist
                        ImageListHelper.AddIcon(overlay, m_uiListView.LargeImageList);

                        // create a new image for the small imagelist and set the stateimage as overlay icon
                        if (!string.IsNullOrEmpty(overlayKey))
                        {
                            // SetOverlay returns a key for the combined image; the plain key is
                            // kept so the large list gets the same combined key, since ImageKey is
                            // shared by both lists.
                            string lkey = key;
                            key = ImageListHelper.SetOverlay(key, overlayKey, m_uiListView.SmallImageList);
                            ImageListHelper.SetOverlay(lkey, overlayKey, m_uiListView.LargeImageList);
                        }
                        // An empty key keeps the previous image.
                        if (!string.IsNullOrEmpty(key) && key != m_listViewNode.ImageKey)
                            m_listViewNode.ImageKey = key;

                        m_picon = icon;
                        m_pargs = overlay;
                    }
                }
                // Toggling Selected off and on raises selection changes so listeners reload for
                // this item; with several items selected nothing is toggled.
                if (this.ListViewNode.ListView.SelectedItems.Count == 1 && this.ListViewNode.Selected) // Refresh details pane
                {
                    this.ListViewNode.Selected = false;
                    this.ListViewNode.Selected = true;
                }
            }
        }

        /// <summary>
        /// Creates one empty sub-item per column after the first, named by the column; with null
        /// columns the row gets no sub-items.
        /// </summary>
        private void FormatListViewItem()
        {
            IList<UIColumnType> cols = m_uiListView.ItemFolder.Columns;

            if (cols != null)
            {
                for (int i = 1; i < cols.Count; i++)
                {
                    ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
                    subItem.Name = cols[i].ToString();
                    m_listViewNode.SubItems.Add(subItem);
                }
            }
        }

        /// <summary>
        /// Hands this node and the view name to the list view and returns its answer.
        /// </summary>
        public bool RefreshView(string name)
        {
            return this.m_uiListView.RefreshView(new LoadViewEventArgs(this.ItemNode, name));
        }
    }
}
