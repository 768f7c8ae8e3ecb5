/*
 * Shows one page of search results as a multi-column tree inside a titled panel, and lets the user
 * open, drag or right-click the results. Init must run first: it stores the pager and result
 * folder, wires the context menu, builds columns from the folder, sets tooltips and hooks the drag
 * events. Setting CurrentPage then asks the pager for that page's result tree and wraps it in a
 * new model. Selection, double-click, Enter and drag all read the UIItemNode held by each tree
 * node's Tag, skipping nodes that have none. Drag data comes from the registered provider, and one
 * DataObject is kept for the whole drag loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using SEInterfaces.SearchEngine;

using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;

using CustomUIControls;

using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.UI.NextUI.Adapters;
using Com.EltaNex.Common.Localization;
using ZalreTix1_1.Explorer.Nodes;
using ZalreTix1_1.Explorer.Nodes.Grp;
using SEInterfaces.UILogic;

namespace ZalreTix1_1.UI.Panes.Search
{
    public class SearchResultViewer : UserControl
    {           
        private RightViewCtxMenuManager m_menuCtxManager = null;       
        private SearchResultFolder m_parentFolder = null;
        private int currentPage = 0;
        /// <summary>
        /// Backing delegate for LoadDynamicMenus; only OnLoadDynamicMenus invokes it.
        /// </summary>
        private event EventHandler<ItemSelectedEventArgs> fn = null;
        public event EventHandler<ItemSelectedEventArgs> LoadDynamicMenus
        {
            add
            {
                fn += value;
            }
            remove
            {
                fn -= value;
            }
        }
        ISESearchPager m_pager = null;

        /// <summary>
        /// Cached drag data shared by ItemDrag, which replaces it, and QueryContinueDrag, which
        /// reuses it.
        /// </summary>
        DataObject dataObject;
        private IDataObjectProvider m_provider = null;

        private CustomPanel customPanel1;
        private TreeViewAdv advTreeView;
        private ContextMenuStrip menu;
        private IContainer components = null;

        public SearchResultViewer()
        {
            InitializeComponent();
        }

        public System.Drawing.Image TitleImage
        {
            get
            {
                return this.customPanel1.TitleImage;
            }
            set
            {
                this.customPanel1.TitleImage = value;
            }
        }

        public string Title
        {
            get
            {
                return this.customPanel1.Text;
            }
            set
            {
                this.customPanel1.Text = value;
            }
        }

        /// <summary>
        /// Setting rebuilds the tree model from the pager's result tree for that page. A
        /// NullReferenceException, for example when Init has not supplied a pager, is swallowed, so
        /// the page number is stored while the previous model stays shown.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return this.currentPage;
            }
            set
            {
                try
                {
                    SESearchTreeNode    sesNode = m_pager.CreateResultTree(value);
                    this.advTreeView.Model = new SearchResultModel(sesNode, m_parentFolder);
                }
                catch(NullReferenceException) {}
                
                this.currentPage = value;
            }
        }

        /// <summary>
        /// Must be called before CurrentPage is set. BuildColumns reads the folder's columns and
        /// property names, so the folder has to be set first.
        /// </summary>
        public void Init(SearchResultFolder parentFolder, ISESearchPager pager)
        {
            this.m_pager = pager;
            m_parentFolder = parentFolder;

            AdvListViewCtxMenu  lvCtxMenu   = new AdvListViewCtxMenu(this.advTreeView);
            m_menuCtxManager   = new   RightViewCtxMenuManager(this.menu, lvCtxMenu, m_parentFolder);

            this.BuildColumns();

            // BuildColumns puts the icon control at index 0 and the first text box at index 1, so
            // this relies on the folder having at least one property name. Both controls share one
            // provider instance.
            this.advTreeView.NodeControls[0].ToolTipProvider    = new ToolTipProvider();
            this.advTreeView.NodeControls[1].ToolTipProvider    = this.advTreeView.NodeControls[0].ToolTipProvider;

            this.advTreeView.QueryContinueDrag +=new QueryContinueDragEventHandler(advTreeView_QueryContinueDrag);
            this.advTreeView.ItemDrag +=new ItemDragEventHandler(advTreeView_ItemDrag);
            // Installs a new DataObjectProvider, so a provider registered before Init is replaced.
            RegisterDataObject(new DataObjectProvider());
        }

        /// <summary>
        /// Gathers the item nodes of the selected rows, and no drag starts if none has one. The
        /// data carries a "FromInternal" flag and the list keyed by its full type name, so a drop
        /// target can fetch the list by that key. The provider is told about the drag before
        /// DoDragDrop, which blocks until the drop ends.
        /// </summary>
        void advTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (this.advTreeView.SelectedNodes.Count > 0)
            {
                List<UIItemNode> nodeList = new List<UIItemNode>();
                foreach (TreeNodeAdv node in advTreeView.SelectedNodes)
                {
                    AdvExplorerItem item = node.Tag as AdvExplorerItem;
                    if (item != null && item.ItemNode != null) nodeList.Add(item.ItemNode);
                }
                if (nodeList.Count > 0)
                {
                    DataObject dataObject = CreateDataObject(true);
                    dataObject.SetData("FromInternal", true);
                    dataObject.SetData(nodeList.GetType().FullName, nodeList);
                    if (m_provider != null) m_provider.ItemDrag(nodeList);
                    advTreeView.DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
        }

        #region Data object
        public void RegisterDataObject(IDataObjectProvider provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// Called repeatedly during a drag. Escape cancels it. When KeyState is 0 (no mouse button
        /// or modifier key is held), the cached data object is marked with "InShellDragLoop" and
        /// the drop happens. Otherwise the drag continues.
        /// </summary>
        void advTreeView_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed || !(sender is Control))
            {
                e.Action = DragAction.Cancel;
            }
            else if (e.KeyState == 0)
            {
                // Passing false reuses the DataObject built in ItemDrag instead of creating a new
                // one.
                CreateDataObject(false).SetData("InShellDragLoop", 0);
                e.Action = DragAction.Drop;
            }
            else e.Action = DragAction.Continue;
        }

        /// <summary>
        /// Returns the cached object unless there is none or createNew is true. A new object comes
        /// from the provider when one is registered, otherwise it is a plain DataObject.
        /// </summary>
        private DataObject CreateDataObject(bool createNew)
        {
            if (dataObject == null || createNew)
            {
                if (m_provider != null) dataObject = m_provider.CreateDataObject();
                else dataObject = new DataObject();
            }
            return dataObject;
        }
        #endregion

        /// <summary>
        /// Adds one TreeColumn per column type, taking the header from the registered UIColumn and
        /// the alignment and width from the folder's column property when one exists. It then adds
        /// an icon in column 0 and one text box per property name, putting text box i in column i
        /// with that column's alignment. PropertiesName must therefore not be longer than the
        /// column list. Example: with 3 column types and 3 names, column 0 holds the icon and the
        /// first text, and columns 1 and 2 hold the rest.
        /// </summary>
        private void BuildColumns()
        {
            
            this.advTreeView.Columns.Clear();
            this.advTreeView.NodeControls.Clear();
            
            // The `as` cast yields null if the folder is not a UIItemNode.
            IList<UIColumnType> columnTypeList = (m_parentFolder as UIItemNode).Columns;
            
            //  Création des colonnes
            TreeColumn[] treeColumnList = new TreeColumn[columnTypeList.Count];
            for (int i = 0; i < columnTypeList.Count; i++)
            {
                treeColumnList[i] = new TreeColumn();

                UIColumn uiColumn = UIColumn.GetRegisterColumn(columnTypeList[i]);  // On récupčre l'objet qui encapsule le type de colonne

                treeColumnList[i].Header = uiColumn.Name;

                UIColumnProperty uiColumnProperty = (m_parentFolder as UIItemNode).GetColumnProperty(columnTypeList[i]);
                if (uiColumnProperty != null)
                {
                    treeColumnList[i].TextAlign = uiColumnProperty.TextAlign;
                    treeColumnList[i].Width = uiColumnProperty.Width;
                }
                this.advTreeView.Columns.Add(treeColumnList[i]);
            }

            NodeIcon nicon = new NodeIcon();
            nicon.Column = 0;
            nicon.DataPropertyName = "Icon"; 
            this.advTreeView.NodeControls.Add(nicon);

            string[] propertiesList = m_parentFolder.PropertiesName;
            if (propertiesList != null)
            {
                for (int i = 0; i < propertiesList.Length; i++)
                {
                    NodeTextBox nodetext = new NodeTextBox();
                    nodetext.Column = i;
                    nodetext.DataPropertyName = propertiesList[i];
                  
                    nodetext.TextAlign = treeColumnList[i].TextAlign;
                    this.advTreeView.NodeControls.Add(nodetext);
                }
            }                        
        }

        /// <summary>
        /// Opens the selected item, passing this control's handle. Enter in advTreeView_KeyDown
        /// does the same.
        /// </summary>
        private void advTreeView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (advTreeView.SelectedNode != null)
            {
                AdvExplorerItem item = advTreeView.SelectedNode.Tag as AdvExplorerItem;
                if (item != null && item.ItemNode != null) item.ItemNode.Open(new UIItemNode[] { item.ItemNode }, this.Handle);
            }
        }

        public void OnLoadDynamicMenus(ItemSelectedEventArgs args2)
        {
            if (fn != null)
                fn(this, args2);
        }
        /// <summary>
        /// Raises LoadDynamicMenus only if at least one selected row carries an item node. A
        /// selection with none raises nothing.
        /// </summary>
        void advTreeView_SelectionChanged(object sender, EventArgs e)
        {
            IList<UIItemNode> nodeList = new List<UIItemNode>();
            foreach (TreeNodeAdv node in advTreeView.SelectedNodes)
            {
                AdvExplorerItem item = node.Tag as AdvExplorerItem;
                if (item != null && item.ItemNode != null)
                {
                    nodeList.Add(item.ItemNode);
                }
            }
            if (nodeList.Count > 0) OnLoadDynamicMenus(new ItemSelectedEventArgs(nodeList));
        }

        private void advTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter)
            {
                if (advTreeView.SelectedNode != null)
                {
                    AdvExplorerItem item = advTreeView.SelectedNode.Tag as AdvExplorerItem;
                    if (item != null && item.ItemNode != null) item.ItemNode.Open(new UIItemNode[] { item.ItemNode }, this.Handle);
                }
            }
        }

        /// <summary>
        /// The tooltip is the item's info tip. For a DocumentNode that has a Document, it is
        /// prefixed with the localized path label, the document's SEFullPath and a blank line. Any
        /// exception becomes "Error : " plus its message, and a Tag that is not an AdvExplorerItem
        /// gives an empty string.
        /// </summary>
        class ToolTipProvider : IToolTipProvider
        {
            public string GetToolTip(Aga.Controls.Tree.TreeNodeAdv node)
            {
                string toolTip = string.Empty;
                if (node != null)
                {

                    try
                    {
                        AdvExplorerItem item = node.Tag as AdvExplorerItem;
                        if (item != null)
                        {
                            toolTip = item.ItemNode.GetInfoTip();
                            DocumentNode child = item.ItemNode as DocumentNode;
                            if (child != null && child.Document != null)
                            {
                                toolTip = LocalizedString.Get("Label.SEPath") + " " + child.Document.SEFullPath + "\n\n" + toolTip;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        toolTip = "Error : " + ex.Message;
                    }


                }
                return toolTip;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.customPanel1 = new CustomUIControls.CustomPanel();
            this.advTreeView = new Aga.Controls.Tree.TreeViewAdv();
            this.customPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(61, 4);
            // 
            // customPanel1
            // 
            this.customPanel1.BorderColor = System.Drawing.Color.Gray;
            this.customPanel1.BorderWidth = 1;
            this.customPanel1.Controls.Add(this.advTreeView);
            this.customPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.customPanel1.Location = new System.Drawing.Point(0, 0);
            this.customPanel1.Name = "customPanel1";
            this.customPanel1.Size = new System.Drawing.Size(378, 350);
            this.customPanel1.TabIndex = 0;
            this.customPanel1.TabStop = false;
            this.customPanel1.Text = "customPanel1";
            this.customPanel1.TitleBackColor = System.Drawing.Color.White;
            this.customPanel1.TitleBarHeight = 25;
            this.customPanel1.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.customPanel1.TitleFontColor = System.Drawing.Color.Black;
            this.customPanel1.TitleGradientEndColor = System.Drawing.Color.Empty;
            this.customPanel1.TitleGradientOffset = 1F;
            this.customPanel1.TitlePadding = new System.Windows.Forms.Padding(0);
            this.customPanel1.TitleRadius = 0;
            this.customPanel1.TitleShown = true;
            // 
            // advTreeView
            // 
            this.advTreeView.BackColor = System.Drawing.SystemColors.Window;
            this.advTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.advTreeView.ContextMenuStrip = this.menu;
            this.advTreeView.Cursor = System.Windows.Forms.Cursors.Default;
            this.advTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.advTreeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.advTreeView.FullRowSelect = true;
            this.advTreeView.Indent = 16;
            this.advTreeView.LineColor = System.Drawing.SystemColors.ControlDark;
            this.advTreeView.Location = new System.Drawing.Point(1, 26);
            this.advTreeView.Model = null;
            this.advTreeView.Name = "advTreeView";
            this.advTreeView.SelectedNode = null;
            this.advTreeView.ShowNodeToolTips = true;
            this.advTreeView.Size = new System.Drawing.Size(376, 323);
            this.advTreeView.TabIndex = 1;
            this.advTreeView.Text = "treeViewAdv1";
            this.advTreeView.UseColumns = true;
            this.advTreeView.SelectionChanged += new System.EventHandler(this.advTreeView_SelectionChanged);
            this.advTreeView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.advTreeView_MouseDoubleClick);
            this.advTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.advTreeView_KeyDown);
            // 
            // SearchResultViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.customPanel1);
            this.Name = "SearchResultViewer";
            this.Size = new System.Drawing.Size(378, 350);
            this.customPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }

    /// <summary>
    /// Adapts the tree view to ListViewCtxMenu for RightViewCtxMenuManager. Handle is the tree's
    /// handle, and SelectedNodes maps the selected rows to their item nodes, skipping rows without
    /// one. Each read builds a new list.
    /// </summary>
    class AdvListViewCtxMenu : ListViewCtxMenu
    {
        private TreeViewAdv     treeView= null;

        public  override IntPtr Handle
        {
            get
            {
                return this.treeView.Handle;
            }
        }
        public  override IList<UIItemNode>  SelectedNodes
        {
            get
            {
                List<UIItemNode> list = new List<UIItemNode>(10);                
                foreach (TreeNodeAdv node in this.treeView.SelectedNodes)
                {
                    AdvExplorerItem item = node.Tag as AdvExplorerItem;
                    if (item != null && item.ItemNode != null) list.Add(item.ItemNode);
                    
                }
                return list;
            }
        }

        public AdvListViewCtxMenu(TreeViewAdv treeView)
        {
            this.treeView = treeView;
        }
    }
}
