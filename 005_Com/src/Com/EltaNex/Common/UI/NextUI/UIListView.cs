using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI.Adapters;
using NodeType = Com.EltaNex.UI.NodeType;
using ListViewItemComparer = ZalreTix.Client.UIAdapters.WinForms.ListViewItemComparer;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// The list of a folder's right-pane children under a title: one ListViewNodeBag a child,
    /// the folder's columns, groups and default sorting; ListViewEvents handles the user's
    /// actions, RightViewCtxMenuManager the context menu.
    /// </summary>
    public class UIListView : UserControl, IListView
    {
        public event EventHandler<LoadViewEventArgs> LoadView;
        public event EventHandler<ItemSelectedEventArgs> LoadDynamicMenus;

        private readonly ListViewNF listView;
        private readonly Label titleLabel;
        private readonly ImageList smallImageList;
        private readonly ImageList largeImageList;
        private readonly ContextMenuStrip contextMenu;
        private readonly ListViewEvents events;
        private RightViewCtxMenuManager ctxMenuManager;
        private UIItemFolder itemFolder;
        private bool populated;

        public UIListView()
        {
            this.smallImageList = new ImageList();
            this.smallImageList.ColorDepth = ColorDepth.Depth32Bit;
            this.largeImageList = new ImageList();
            this.largeImageList.ColorDepth = ColorDepth.Depth32Bit;
            this.largeImageList.ImageSize = new Size(32, 32);
            this.contextMenu = new ContextMenuStrip();

            this.listView = new ListViewNF();
            this.listView.Dock = DockStyle.Fill;
            this.listView.View = View.Details;
            this.listView.AllowDrop = true;
            this.listView.LabelEdit = true;
            this.listView.ShowItemToolTips = true;
            this.listView.HideSelection = false;
            this.listView.SmallImageList = this.smallImageList;
            this.listView.LargeImageList = this.largeImageList;
            this.listView.ContextMenuStrip = this.contextMenu;

            this.titleLabel = new Label();
            this.titleLabel.Dock = DockStyle.Top;
            this.titleLabel.Height = 24;
            this.titleLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.titleLabel.Padding = new Padding(20, 0, 0, 0);
            this.titleLabel.Font = new Font(this.Font, FontStyle.Bold);

            this.Controls.Add(this.listView);
            this.Controls.Add(this.titleLabel);
            this.events = new ListViewEvents(this);
        }

        public ListView ListView
        {
            get { return this.listView; }
        }

        public ImageList SmallImageList
        {
            get { return this.smallImageList; }
        }

        public ImageList LargeImageList
        {
            get { return this.largeImageList; }
        }

        public UIItemFolder ItemFolder
        {
            get { return this.itemFolder; }
        }

        public string Title
        {
            get { return this.titleLabel.Text; }
            set { this.titleLabel.Text = value; }
        }

        public Image TitleImage
        {
            get { return this.titleLabel.Image; }
            set { this.titleLabel.Image = value; }
        }

        public bool FullRowSelect
        {
            get { return this.listView.FullRowSelect; }
            set { this.listView.FullRowSelect = value; }
        }

        public bool CheckBoxes
        {
            get { return this.listView.CheckBoxes; }
            set { this.listView.CheckBoxes = value; }
        }

        /// <summary>
        /// True once the folder's children are shown; false makes the next Init reload them.
        /// </summary>
        public bool Populated
        {
            get { return this.populated; }
            set { this.populated = value; }
        }

        public void RegisterDataObject(SEInterfaces.UILogic.IDataObjectProvider provider)
        {
            this.events.RegisterDataObject(provider);
        }

        /// <summary>
        /// Shows the folder's children; the same folder already shown is reloaded only when forced
        /// or not populated.
        /// </summary>
        public void Init(UIItemFolder folder, bool force)
        {
            if (folder == null) return;
            // The same folder, already populated and not forced, is left as it is shown.
            if (folder == this.itemFolder && this.populated && !force) return;

            // The context menu manager belongs to the folder. It is rebuilt, and the old one
            // disposed, only when the folder changes.
            if (folder != this.itemFolder)
            {
                if (this.ctxMenuManager != null) this.ctxMenuManager.Dispose();
                this.ctxMenuManager = new RightViewCtxMenuManager(this.contextMenu, new UIListViewCtxMenu(this), folder);
            }
            this.itemFolder = folder;

            // EndUpdate sits in finally, so the list repaints again even if a step below throws.
            this.listView.BeginUpdate();
            try
            {
                // This removes and disposes the previous bags, and drops the columns, groups and
                // sorter, so nothing of the previous folder remains.
                this.Clear();
                IList<UIColumnType> cols = folder.Columns;
                if (cols != null)
                {
                    foreach (UIColumnType colType in cols)
                    {
                        UIColumn col = UIColumn.GetRegisterColumn(colType);
                        UIColumnProperty prop = folder.GetColumnProperty(colType);
                        // The column key is the column type's name.
                        ColumnHeader header = this.listView.Columns.Add(colType.ToString(), col.Name, prop.Width, prop.TextAlign, string.Empty);
                    }
                }
                this.listView.ShowGroups = folder.UseGrouping;
                IEnumerable<string> groups = folder.GetNodeGroupingTypes();
                if (groups != null)
                    foreach (string group in groups)
                        this.listView.Groups.Add(group, LocalizedString.Get(group));

                // The force flag is passed on to the folder's children lookup.
                IList<UIItemNode> children = folder.OnGetChildren(UIChildrenType.RightPanelItem, force);
                if (children != null)
                    foreach (UIItemNode child in children)
                        this.AddBag(child);

                GetSortArgs sort = new GetSortArgs();
                folder.GetDefaultSorting(sort);
                // A default sort on a column that does not exist is ignored, and the list stays
                // unsorted because Clear removed the sorter.
                if (sort.Sorting != SortOrder.None && sort.ColumnIndex < this.listView.Columns.Count)
                {
                    this.listView.Sorting = sort.Sorting;
                    this.listView.ListViewItemSorter = new ListViewItemComparer(sort.ColumnIndex, sort.Sorting);
                }
                // This is reached only when no step above threw.
                this.populated = true;
            }
            finally
            {
                this.listView.EndUpdate();
            }
        }

        /// <summary>
        /// Adds a node that is not shown yet.
        /// </summary>
        public void AddItemNode(UIItemNode itemNode)
        {
            // Called from another thread, the add is posted to the UI thread and this call returns
            // before the node is shown.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate { this.AddItemNode(itemNode); });
                return;
            }
            // A node is ignored when no folder is shown or its key is already listed; no duplicate
            // item is added.
            if (this.itemFolder == null || this.listView.Items.ContainsKey(itemNode.Key)) return;
            itemNode.Parent = this.itemFolder;
            this.AddBag(itemNode);
        }

        public IList<ListViewNodeBag> FindBags(NodeType nodeType, Guid id)
        {
            List<ListViewNodeBag> bags = new List<ListViewNodeBag>();
            // This matches item names only, not sub-items. Several items may share the common key,
            // so a list is returned.
            foreach (ListViewItem item in this.listView.Items.Find(ItemNodeCache.CreateCommonKey(nodeType, id), false))
            {
                ListViewNodeBag bag = item.Tag as ListViewNodeBag;
                if (bag != null) bags.Add(bag);
            }
            return bags;
        }

        public void OnLoadDynamicMenus(ItemSelectedEventArgs args)
        {
            if (this.LoadDynamicMenus != null)
                this.LoadDynamicMenus(this, args);
        }

        /// <summary>
        /// Asks the explorer to load the view of the node; false when nobody listens.
        /// </summary>
        public bool RefreshView(LoadViewEventArgs arg)
        {
            if (this.LoadView == null) return false;
            this.LoadView(this, arg);
            return true;
        }

        private void AddBag(UIItemNode node)
        {
            ListViewNodeBag bag = new ListViewNodeBag(node, this);
            bag.UpdateData();
        }

        private void Clear()
        {
            // The items are copied first so that each bag is disposed after its item has left the
            // list.
            ListViewItem[] items = new ListViewItem[this.listView.Items.Count];
            this.listView.Items.CopyTo(items, 0);
            this.listView.Items.Clear();
            foreach (ListViewItem item in items)
            {
                ListViewNodeBag bag = item.Tag as ListViewNodeBag;
                if (bag != null) bag.Dispose();
            }
            this.listView.Columns.Clear();
            this.listView.Groups.Clear();
            this.listView.ListViewItemSorter = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The list control and image lists are disposed as children; only the context menu
            // manager is disposed here.
            if (disposing && this.ctxMenuManager != null)
                this.ctxMenuManager.Dispose();
            base.Dispose(disposing);
        }
    }
}
