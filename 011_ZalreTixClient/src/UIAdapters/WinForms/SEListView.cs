/*
 * Displays the children of one ISEItemNode as rows of a WinForms details ListView, with groups and
 * columns taken from that node. Init must run first: it stores the node, attaches a context menu,
 * builds groups and headers, then populates by marking every row obsolete, updating or adding a
 * row per child key, and removing rows still marked. Each row carries a ListViewNodeBag in its
 * Tag, which the other methods use to reach the node, refresh its data and dispose it. Calls
 * arriving from other threads are marshalled to the UI thread, synchronously for Init and
 * asynchronously for adds, removals and updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ZalreTix.Client.PM;
using ZalreTix.Common;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// The inner listView1 is exposed through ListView so callers and the context menu can read the
    /// selected and checked rows.
    /// </summary>
    public class SEListView : UserControl, IListView
    {
        /// <summary>
        /// Created in the constructor with this control and never replaced; RegisterDataObject
        /// forwards to it.
        /// </summary>
        private readonly ListViewEvents m_lve;
        /// <summary>
        /// Rebuilt on each Init from menuListView and the current node, and disposed when the
        /// control is disposed.
        /// </summary>
        private TreeViewCtxMenuManager m_ctxMenuManager;

        /// <summary>
        /// Set after the first CreateGroups and never cleared in this class, so groups reflect the
        /// node given to the first Init.
        /// </summary>
        private bool m_groupsCreated;
        /// <summary>
        /// Same one-shot rule for column headers: later Init calls keep the columns built from the
        /// first node.
        /// </summary>
        private bool m_headersCreated;
        /// <summary>
        /// Null until Init and again after UnLoad; UnLoad tests it to decide whether there are rows
        /// to clear.
        /// </summary>
        private ISEItemNode m_itemNode;
        /// <summary>
        /// True once a Populate pass finished without exception; a non-forced Populate skips
        /// reloading while it is set, and RemoveItemNode sets it to false when the list becomes
        /// empty.
        /// </summary>
        private bool m_populated;

        /// <summary>
        /// Constructeur
        /// </summary>
        public SEListView()
        {
            InitializeComponent();
            listView1.SmallImageList = SEImageListHelper.ImageList;
            m_lve = new ListViewEvents(this);
            this.Disposed += SEListView_Disposed;
        }

        public IList<ISEItemNode> CheckedItems
        {
            get
            {
                // Builds a new list on each call from the checked rows, skipping rows whose Tag is
                // not a ListViewNodeBag.
                return ListView.CheckedItems.Cast<ListViewItem>().Select(item => item.Tag).OfType<ListViewNodeBag>().Select(bag => bag.ItemNode).ToList();
            }
        }

        #region Events
        /// <summary>
        /// Backing delegate for SelectTreeItem; the explicit add and remove accessors combine into
        /// it, and OnSelectTree raises it.
        /// </summary>
        private EventHandler<SelectTreeItemArgs> SelectTreeItemEvent;

        public event EventHandler<SelectTreeItemArgs> SelectTreeItem
        {
            add { SelectTreeItemEvent += value; }
            remove { SelectTreeItemEvent -= value; }
        }

        public void OnSelectTree(SelectTreeItemArgs args)
        {
            // Copying to a local before the null test means a handler removed on another thread
            // after the test cannot leave a null delegate to invoke.
            var evt = SelectTreeItemEvent;
            if (evt != null)
                evt(this, args);
        }

        public void OnLoadDynamicMenus(SEItemSelectedEventArgs args)
        {
            var evt = LoadDynamicMenusEvent;
            if (evt != null)
                evt(this, args);
        } 
        #endregion

        public ImageList SmallImageList
        {
            get
            {
                return listView1.SmallImageList;
            }
        }

        public ImageList LargeImageList
        {
            get
            {
                return listView1.LargeImageList;
            }
        }

        public ISEItemNode ItemNode
        {
            get
            {
                return m_itemNode;
            }
        }

        public ListView ListView
        {
            get
            {
                return listView1;
            }
        }

        public void Init(ISEItemNode itemNode, bool force)
        {
            // A null node is ignored, leaving the current node and rows unchanged.
            if (itemNode == null)
                return;

            // Invoke blocks until the UI thread has run Init, so the caller returns only after
            // Populate has finished or logged its exception.
            if (InvokeRequired)
            {
                MethodInvoker mi = delegate { Init(itemNode, force); };
                Invoke(mi);
            }
            else
            {
                // force resets m_populated here and again in Populate, so a forced Init always
                // reloads the children even after an earlier successful pass.
                m_itemNode = itemNode;
                if (force)
                    m_populated = false;
                // A new menu and manager are created on every Init, tied to menuListView and the
                // node just stored.
                var ctxMenu = new SEListViewCtxMenu(this);
                m_ctxMenuManager = new TreeViewCtxMenuManager(menuListView, ctxMenu, m_itemNode);

                // CreateGroups and CreateHeaders read ItemNode, so they must follow the assignment
                // above; both do nothing after their first run.
                CreateGroups();
                CreateHeaders();
                Populate(force);
            }
        }

        public void RefreshView(LoadViewEventArgs args)
        {
            // Appelle l'évenement pour intégrer les menus dynamique avant appel de la méthode suivante
            OnLoadDynamicMenus(new SEItemSelectedEventArgs(new ISEItemNode[] { args.ItemNode }));
            var evt = LoadViewEvent;
            if (evt != null)
                evt(this, args);
        }

        public void RegisterDataObject(IDataObjectProvider provider)
        {
            m_lve.RegisterDataObject(provider);
        }

        void SEListView_Disposed(object sender, EventArgs e)
        {
            // The manager is disposed before UnLoad clears the rows and drops the node.
            if (m_ctxMenuManager != null) m_ctxMenuManager.Dispose();
            UnLoad();
        }

        /// <summary>
        /// Décharge de la représentation
        /// </summary>
        public void UnLoad()
        {
            // on arrive dans unload quand on ferme l'onglet
            if (ItemNode != null) 
            {
                // Rows are cleared before m_itemNode is nulled, because ClearAllNodes works on the
                // rows of the current node.
                ClearAllNodes();
                m_itemNode = null;
            }
        }

        private void CreateGroups()
        {
            // When grouping is on, each type string from GetListGroupingTypes becomes a group
            // keyed by the string and titled with its localized text; a null list leaves no
            // groups.
            if (!m_groupsCreated)
            {
                if (ItemNode.UseListGrouping)
                {
                    ListView.Groups.Clear();
                    IEnumerable<string> groups = ItemNode.GetListGroupingTypes();
                    if (groups != null)
                    {
                        foreach (string typeGroup in groups)
                        {
                            // The key lookup skips repeated type strings, so ["A","B","A"] yields
                            // two groups, A and B.
                            if (ListView.Groups[typeGroup] == null)
                            {
                                ListView.Groups.Add(new ListViewGroup(typeGroup, Com.EltaNex.Common.Localization.LocalizedString.Get(typeGroup)));
                            }
                        }
                    }
                }
                else
                    ListView.Groups.Clear();

                // Set in both branches, so a node without grouping also stops later attempts.
                m_groupsCreated = true;
            }
        }

        private void CreateHeaders()
        {
            if (!m_headersCreated)
            {
                int i = 0;
                // Columns are inserted in the order of m_itemNode.Columns at indices 0, 1, 2 and
                // so on, each tagged with its SEColumnType; the header text is the localized entry
                // of SEColumn.ColumnNames at the enum's integer value, and the name is the enum
                // name.
                foreach (SEColumnType columnType in m_itemNode.Columns)
                {
                    ColumnHeader header = new ColumnHeader
                                              {
                                                  Tag = columnType,
                                                  Text = Com.EltaNex.Common.Localization.LocalizedString.Get(SEColumn.ColumnNames[(int)columnType]),
                                                  Name = columnType.ToString()
                                              };

                    // Without a column property the header keeps its default alignment and width.
                    SEColumnProperty columnProperty = ItemNode.GetColumnProperty(columnType);
                    if (columnProperty != null)
                    {
                        header.TextAlign = columnProperty.TextAlign;
                        header.Width = columnProperty.Width;

                        // Width -1 sizes the column to the header text, -2 to the cell content,
                        // and any other zero or negative width uses AutoResize with None; positive
                        // widths are kept, so 120 stays 120.
                        if (header.Width == -1)
                            header.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                        else if (header.Width == -2)
                            header.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                        else if (header.Width <= 0)
                            header.AutoResize(ColumnHeaderAutoResizeStyle.None);
                    }
                    listView1.Columns.Insert(i++, header);
                }

                m_headersCreated = true;
            }
        }

        /// <summary>
        /// Supprime de la vue des éléments obsoletes
        /// </summary>
        private void RemoveObsolete()
        {
            // Only rows whose bag is still flagged Obsolete after a Populate pass are dropped;
            // rows without a bag stay.
            foreach (ListViewItem item in listView1.Items)
            {
                ListViewNodeBag ii = item.Tag as ListViewNodeBag;
                if (ii != null)
                    if (ii.Obsolete)
                    {
                        ii.ListViewNode.Remove(); // supprime de la vue on ne supprime pas de l'arbre !!
                        ii.Dispose();
                    }
            }
        }

        /// <summary>
        /// Marque les éléments de la vue comme obsolètes
        /// </summary>
        /// <param name="state">Etat obsoletre</param>
        private void MarkObsolete(bool state)
        {
            // Rows whose Tag is not a bag are skipped by the per-row overload.
            foreach (ListViewItem item in listView1.Items)
                MarkObsolete(item, state);
        }

        /// <summary>
        /// Met à jour les données de l'élément de vue
        /// </summary>
        /// <param name="lvi">Item item de vue</param>
        private static void Update(ListViewItem lvi)
        {
            // Null rows and rows without a bag are ignored; otherwise the bag refreshes its
            // display from its node.
            if (lvi != null)
            {
                ListViewNodeBag ii = lvi.Tag as ListViewNodeBag;
                if (ii != null)
                    ii.UpdateData();
            }
        }

        /// <summary>
        /// Marque l'élément de vue comme obsolete
        /// </summary>
        /// <param name="lvi">Elément de vue</param>
        /// <param name="state">état</param>
        private static void MarkObsolete(ListViewItem lvi, bool state)
        {
            ListViewNodeBag ii = lvi.Tag as ListViewNodeBag;
            if (ii != null)
                ii.Obsolete = state;
        }
        private void ClearAllNodes()
        {
            // Unlike RemoveObsolete, every row that has a bag is dropped regardless of its
            // obsolete flag; rows without a bag stay.
            foreach (ListViewItem lvi in listView1.Items)
            {
                ListViewNodeBag ii = lvi.Tag as ListViewNodeBag;
                if (ii != null)
                {
                    ii.ListViewNode.Remove(); // supprime de la vue on ne supprime pas de l'arbre !!
                    ii.Dispose();
                }
            }
        }
        
        private void Populate(bool force)
        {
            bool succeeded = false;
            try
            {
                if (force)
                    m_populated = false;

                // When already populated and not forced, nothing is reloaded and the pass still
                // counts as succeeded.
                if (!m_populated)
                {
                    // Example: rows A, B, C and children B, C, D: all three rows are marked
                    // obsolete, B and C are unmarked and updated, D is added through AddItemNode,
                    // and RemoveObsolete then drops A.
                    MarkObsolete(true);
                    m_itemNode.RegisterEvents();
                    // Ajout ou mise à jour des éléments de la vue
                    IList<ISEItemNode> items = m_itemNode.GetListChildren(force);
                    if (items != null)
                    {
                        foreach (ISEItemNode childTreeNode in items)
                        {
                            // Matching depends on each row's Name equalling the child's Key, since
                            // ContainsKey and the string indexer look rows up by name.
                            if (listView1.Items.ContainsKey(childTreeNode.Key))
                            {
                                ListViewItem lvi = listView1.Items[childTreeNode.Key];
                                MarkObsolete(lvi, false);
                                Update(lvi);
                            }
                            else
                            {
                                AddItemNode(childTreeNode);
                            }
                        }
                    }

                    // Supprime les éléments de la vue qui n'existent plus dans l'arbre
                    RemoveObsolete();
                }
                succeeded = true;
            }
            catch (Exception e)
            {
                // The exception is only written to the console and not rethrown, so callers such
                // as Init return normally with m_populated left false.
                System.Console.WriteLine(e.ToString());
            }
            finally
            {
                // Set only when the refresh completed, so the next Populate retries after an exception.
                m_populated = succeeded;
            }
        }


        public virtual void RemoveItemNode(IPMObject itemNode)
        {
            RemoveItemNode(new[] { itemNode });
        }

        public virtual void RemoveItemNode(IEnumerable<IPMObject> pmObjects)
        {
            if (listView1.InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so the row may still be present
                // when a background caller gets control back.
                listView1.BeginInvoke((MethodInvoker)delegate { RemoveItemNode(pmObjects); });
            }
            else
            {
                foreach (var pmObject in pmObjects)
                {
                    // A key with no matching row gives null from the indexer and is skipped.
                    ListViewItem lvi = listView1.Items[pmObject.Key];
                    if (lvi != null)
                    {
                        ListViewNodeBag ii = lvi.Tag as ListViewNodeBag;
                        // The bag is disposed before the row leaves the view; no obsolete flag is
                        // checked here.
                        if (ii != null) ii.Dispose();
                        lvi.Remove();
                    }
                }

                // Example: removing the last remaining row gives Count 0, so m_populated becomes
                // false and the next non-forced Populate reloads the children.
                m_populated = listView1.Items.Count > 0;
            }
        }

        public virtual void RemoveItemNode(ISEItemNode itemNode)
        {
            RemoveItemNode(new[] { itemNode });
        }

        /// <summary>
        /// Same steps as the IPMObject overload, matched on each ISEItemNode's Key.
        /// </summary>
        public virtual void RemoveItemNode(IEnumerable<ISEItemNode> itemNodes)
        {
            if (listView1.InvokeRequired)
            {
                listView1.BeginInvoke((MethodInvoker)delegate { RemoveItemNode(itemNodes); });
            }
            else
            {
                foreach (var itemNode in itemNodes)
                {
                    ListViewItem lvi = listView1.Items[itemNode.Key];
                    if (lvi != null)
                    {
                        ListViewNodeBag ii = lvi.Tag as ListViewNodeBag;
                        if (ii != null) ii.Dispose();
                        // Supprime de la vue
                        lvi.Remove();
                    }
                }

                m_populated = listView1.Items.Count > 0;
            }
        }

        public virtual void AddItemNode(ISEItemNode itemNode)
        {
            if (listView1.InvokeRequired)
            {
                listView1.BeginInvoke((MethodInvoker)delegate { AddItemNode(itemNode); });
            }
            else
            {
                // Find with false matches row names only, not subitems.
                var items = listView1.Items.Find(itemNode.Key, false);
                if (items.Length > 0)
                {
                    foreach (ListViewItem item in items)
                    {
                        ListViewNodeBag bag = item.Tag as ListViewNodeBag;
                        if (bag != null) bag.UpdateData();
                    }
                    // When a row already exists for the key, its bag is refreshed and the incoming
                    // node is disposed, so the caller must not use that node afterwards.
                    itemNode.Dispose();
                }
                else
                {
                    // The new bag is built from the node and this view, then filled by UpdateData;
                    // this method does not add a row to listView1 itself.
                    var bag = new ListViewNodeBag(itemNode, this);
                    bag.UpdateData();
                }
            }
        }

        /// <summary>
        /// Forwards the node's Key, so it refreshes the same rows as Update(string).
        /// </summary>
        public void Update(ISEItemNode itemNode)
        {
            Update(itemNode.Key);
        }

        public void Update(string key)
        {
            // The check is on listView1 but the call is queued through this control; listView1 is
            // a child created in InitializeComponent, so both run on the same UI thread.
            if (listView1.InvokeRequired)
            {
                MethodInvoker mi = delegate { Update(key); };
                BeginInvoke(mi);
            }
            else
            {
                var items = listView1.Items.Find(key, false);
                foreach (ListViewItem item in items)
                {
                    ListViewNodeBag bag = item.Tag as ListViewNodeBag;
                    if (bag != null) bag.UpdateData();
                }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// base.Dispose raises Disposed, which runs SEListView_Disposed to dispose the menu manager
        /// and unload the rows.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listView1 = new System.Windows.Forms.ListView();
            this.menuListView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.AllowDrop = true;
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.ContextMenuStrip = this.menuListView;
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Margin = new System.Windows.Forms.Padding(0);
            this.listView1.Name = "listView1";
            this.listView1.ShowItemToolTips = true;
            this.listView1.Size = new System.Drawing.Size(364, 410);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // menuListView
            // 
            this.menuListView.Name = "menuListView";
            this.menuListView.Size = new System.Drawing.Size(61, 4);
            // 
            // SEListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "SEListView";
            this.Size = new System.Drawing.Size(364, 410);
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components = null;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ContextMenuStrip menuListView;
        private EventHandler ChangedEvent;
        /// <summary>
        /// Backing delegates for the events declared below; OnLoadDynamicMenus raises
        /// LoadDynamicMenus and RefreshView raises LoadView.
        /// </summary>
        private EventHandler<SEItemSelectedEventArgs> LoadDynamicMenusEvent;
        private EventHandler<LoadViewEventArgs> LoadViewEvent;
        public event EventHandler Changed
        {
            add { ChangedEvent += value; }
            remove { ChangedEvent -= value; }
        }

        public event EventHandler<SEItemSelectedEventArgs> LoadDynamicMenus
        {
            add { LoadDynamicMenusEvent += value; }
            remove { LoadDynamicMenusEvent -= value; }
        }

        public event EventHandler<LoadViewEventArgs> LoadView
        {
            add { LoadViewEvent += value; }
            remove { LoadViewEvent -= value; }
        }
    }
}
