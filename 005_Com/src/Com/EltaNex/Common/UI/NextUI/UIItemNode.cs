/*
 * Defines the base for every item shown in the tree and list panes. Most members are virtual
 * defaults that a node type overrides to supply its name, columns, icon, menus, attributes and
 * actions. A node may wrap an ISEObject, whose FSChanged notifications become the Refresh event,
 * and it records the tree and list bags that display it. UIDelete removes both displays, the
 * ItemNodeCache entry and the node itself. DragDrop splits incoming drops into file drops from
 * outside the program and node lists from inside it.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex;
using SEInterfaces.MsgBox;
using System.IO;

using NodeType = Com.EltaNex.UI.NodeType;

#endregion

namespace Com.EltaNex.Common.UI.NextUI
{
    public abstract class UIItemNode : IDisposable
    {
        /// <summary>
        /// Override value
        /// </summary>
        public abstract NodeType NodeType { get; }
        /// <summary>
        /// Override value
        /// </summary>
        /// <param name="currentView"></param>
        /// <returns></returns>
        public virtual bool CanChangeView(UIItemView currentView)
        {
            return true;
        }


        /// <summary>
        /// Override
        /// </summary>
        /// <param name="gsa"></param>
        public virtual void GetDefaultSorting(GetSortArgs gsa)
        { }

        /// <summary>
        /// Override value
        /// </summary>
        /// <param name="node"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public virtual int CompareTo(UIItemNode node, UIColumn column)
        {
            // Returning 0 makes every pair of nodes compare as equal until a subclass overrides
            // this.
            return 0;
        }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="e"></param>
        public virtual void DragOver(UIDragEventArgs e)
        { }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="e"></param>
        public virtual void DragEnter(UIDragEventArgs e)
        { }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="hWnd"></param>
        public virtual void Open(IList<UIItemNode> nodes, IntPtr hWnd)
        { }

        /// <summary>
        /// Drag Drop override behavior. Wraper of InternalDrop & ExternalDrop
        /// </summary>
        /// <param name="e"></param>
        public void DragDrop(UIDragEventArgs e)
        {
            // External data is accepted only as a non-empty file list; it goes to ExternalDrop,
            // and the clipboard is cleared afterwards. Internal data must be a non-empty
            // List<UIItemNode> stored under that type's full name, as ListViewEvents.ItemDrag
            // writes it.
            try
            {
                if (e.FromExternal(e.DragArgs.Data))
                {
                    if (e.DragArgs.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        string[] paths = e.DragArgs.Data.GetData(DataFormats.FileDrop) as string[];
                        if (paths != null && paths.Length > 0)
                        {
                            ExternalDrop(paths, e.Handle);
                            Clipboard.Clear();
                        }
                    }
                }
                else
                {
                    if (e.DragArgs.Data.GetDataPresent(typeof(List<UIItemNode>).FullName))
                    {
                        List<UIItemNode> children = e.DragArgs.Data.GetData(typeof(List<UIItemNode>).FullName) as List<UIItemNode>;
                        if (children != null && children.Count > 0)
                        {
                            this.InternalDrop(children, e.Handle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error from either drop path is shown in an error box owned by the drop window
                // and does not propagate out of this method.
                MessageBoxHelper.Get().ShowError(e.Handle, ex, false);
            }
        }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="children"></param>
        /// <param name="handle"></param>
        protected virtual void InternalDrop(IList<UIItemNode> children, IntPtr handle)
        { }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="paths"></param>
        /// <param name="handle"></param>
        protected virtual void ExternalDrop(string[] paths, IntPtr handle)
        { }

        /// <summary>
        /// Might be NULL
        /// </summary>
        public ListViewNodeBag ListNodeBag
        {
            get { return this.listViewNodeBag; }
            internal set { this.listViewNodeBag = value; }
        }

        /// <summary>
        /// Might be NULL
        /// </summary>
        public TreeViewNodeBag TreeNodeBag
        {
            get { return this.treeNodeBag; }
            internal set { this.treeNodeBag = value; }
        }

        /// <summary>
        /// Override value
        /// </summary>
        public virtual string NodeGroupingType
        {
            get { return String.Empty; }
        }

        public UIItemNode Parent
        {
            get
            {
                return this.m_parent;
            }
            set
            {
                if (this.m_parent != value && this.m_parent != null)
                {
                }

                // Assigning Parent raises no event; subclasses announce a change through
                // OnBeforeParentChanged.
                this.m_parent = value;
            }
        }

        /// <summary>
        /// Override value
        /// </summary>
        public virtual FontStyle FontStyle
        {
            get
            {
                return FontStyle.Regular;
            }
        }

        /// <summary>
        /// Override value
        /// </summary>
        public virtual System.Drawing.Color ForeColor
        {
            get
            {
                return SystemColors.WindowText;
            }
        }

        /// <summary>
        /// Override value
        /// </summary>
        public virtual Color BackColor
        {
            // Each instance starts with SystemColors.Window and keeps whatever is assigned, unless
            // a subclass overrides the property.
            get 
            {
                return backColor;
            }
            set
            {
                this.backColor = value;
            }
        }

        /// <summary>
        /// Override value
        /// </summary>
        public virtual bool FontStyleIsChangeable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Key under which UIDelete removes the node from ItemNodeCache.
        /// </summary>
        internal string DataBaseKey
        {
            get { return this.dataBaseKey; }
            set { this.dataBaseKey = value; }
        }

        /// <summary>
        /// Before Parent Changed
        /// </summary>
        public event EventHandler<ParentChangedArgs> BeforeParentChanged;

        /// <summary>
        /// Raises BeforeParentChanged with the given args when anything is subscribed.
        /// </summary>
        protected void OnBeforeParentChanged(ParentChangedArgs args)
        {
            if(this.BeforeParentChanged != null)
                this.BeforeParentChanged(this, args);
        }

        /// <summary>
        /// Removes the node from the tree and list views that show it, drops its cache entry by
        /// DataBaseKey and then disposes it; the node should not be used afterwards.
        /// </summary>
        public void UIDelete()
        {
            if (this.TreeNodeBag != null)
            {
                this.TreeNodeBag.Delete();
            }

            if (this.ListNodeBag != null)
            {
                this.ListNodeBag.Delete();
            }

            ItemNodeCache.RemoveItem(this.dataBaseKey);

            this.Dispose();
        }

        /// <summary>
        /// Deletes only when each existing bag reports Disposable, and a missing bag does not
        /// block. A node with no tree bag and a Disposable list bag is therefore deleted.
        /// </summary>
        public void TryDispose()
        {
            if ((this.TreeNodeBag == null || this.TreeNodeBag.Disposable)
                && (this.ListNodeBag == null || this.listViewNodeBag.Disposable))
                this.UIDelete();
        }

        /// <summary>
        /// Refresh flag
        /// </summary>
        public event EventHandler<System.EventArgs> Refresh;

        /// <summary>
        /// Override behaviors
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="hWnd"></param>
        public virtual void Delete(IList<UIItemNode> nodes, IntPtr hWnd)
        { }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="nodes"></param>
        public virtual void GetContextMenu(UIMenuItem menu, IList<UIItemNode> nodes)
        { }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="menu"></param>
        public virtual void GetBackGroundMenu(UIMenuItem menu)
        {
        }

        /// <summary>
        /// Obj has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void obj_FSChanged(IFSChangable sender, FSChangedArgs args)
        {
            // File-system changes on the wrapped object come out as the Refresh event.
            this.OnRefresh(System.EventArgs.Empty);
        }

        /// <summary>
        /// Override behavior
        /// </summary>
        /// <param name="verb"></param>
        /// <param name="nodes"></param>
        /// <param name="hWnd"></param>
        public virtual void ExecuteVerb(UIMenuItemVerb verb, IList<UIItemNode> nodes, IntPtr hWnd)
        { 
        }

        protected void OnRefresh(EventArgs args)
        {
            if (this.Refresh != null)
                this.Refresh(this, args);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose alone only unhooks the wrapped object and runs the cleanup hooks; it leaves the
        /// display bags and the cache entry in place.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize stops the finalizer from running the cleanup a second time.
            GC.SuppressFinalize(this);
        }

        ~UIItemNode()
        {
            // The finalizer passes false, so only the unmanaged cleanup runs.
            Dispose(false);
        }

        protected virtual void DisposeManaged() 
        { 
        }

        protected virtual void DiposeUnManaged() 
        { 
        }

        #endregion

        private bool disposed = false;

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Managed cleanup, which unhooks
        /// FSChanged and calls DisposeManaged, runs only from Dispose(), while DiposeUnManaged runs
        /// on both paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.m_object != null && this.m_object is IFSChangable)
                        ((IFSChangable)this.m_object).FSChanged -= new FSChangedHandler(this.obj_FSChanged);

                    this.DisposeManaged();
                }

                this.DiposeUnManaged();

                this.disposed = true;
            }
        }

        /// <summary>
        /// Natural Object
        /// </summary>
        public ISEObject Object
        {
            get { return this.m_object; }
            // The handler moves from the old object to the new one, so the node listens to at most
            // one object's FSChanged; assigning null only unhooks.
            internal set
            {
                if (this.m_object is IFSChangable)
                    ((IFSChangable)this.m_object).FSChanged -= new FSChangedHandler(this.obj_FSChanged);

                this.m_object = value;

                if (this.m_object is IFSChangable)
                {
                    ((IFSChangable)this.m_object).FSChanged += new FSChangedHandler(this.obj_FSChanged);
                }
            }
        }

        /// <summary>
        /// Water mark guid
        /// </summary>
        public virtual Guid Id
        {
            // Guid.Empty when the node was built without an object or with null.
            get { return this.m_id; }
        }

        /// <summary>
        /// Override if need
        /// </summary>
        public virtual string Key
        {
            // The default key combines NodeType and Id, so nodes of one NodeType built without an
            // object share a key.
            get { return ItemNodeCache.CreateCommonKey(this.NodeType, this.Id); }
        }

        /// <summary>
        /// Override value
        /// </summary>
        public virtual string Name
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Override this list to get the right detail
        /// UIColumnType.Name is default
        /// </summary>
        public virtual IList<UIColumnType> Columns
        {
            // A new list holding only the Name column is returned on each call.
            get { return new List<UIColumnType>() { UIColumnType.Name }; }
        }

        /// <summary>
        /// Override to change ColumnProperty
        /// </summary>
        /// <param name="colType"></param>
        /// <returns></returns>
        public virtual UIColumnProperty GetColumnProperty(UIColumnType colType)
        {
            return new UIColumnProperty();
        }


        public virtual string GetInfoTip()
        {
            return String.Empty;
        }
        /// <summary>
        /// Override value
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public virtual UIViewProperty GetRightView(string viewName)
        {
            return null;
        }

        /// <summary>
        /// Override trigger
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public virtual UIMenuItem GetDynamicMenus(IList<UIItemNode> nodes)
        {
            return null;
        }

        /// <summary>
        /// Override enable
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public virtual bool SupportAttribute(UIItemAttribute attribute)
        {
            // By default a node is valid in the right pane and selected by Ctrl+A, and invalid in
            // the left pane. Every other attribute is unsupported, so the node cannot be renamed,
            // deleted, moved, copied or used as a drop target.
            switch (attribute)
            {
                case UIItemAttribute.ValidLeftPaneElement:
                    return false;
                case UIItemAttribute.ValidRightPaneElement:
                    return true;
                case UIItemAttribute.SelectWithAll:
                    return true;
            }

            return false;
        }


        private readonly Guid m_id;
        private readonly TreeNode m_node;
        private ISEObject m_object;
        private UIItemNode m_parent;
        private TreeViewNodeBag treeNodeBag;
        private ListViewNodeBag listViewNodeBag;
        private string dataBaseKey;
        private Color backColor = SystemColors.Window;


        /// <summary>
        /// Without an object the id is Guid.Empty, and the inner TreeNode is named after it.
        /// </summary>
        public UIItemNode()
        {
            this.m_node = new TreeNode();
            this.m_id = Guid.Empty;
            this.m_node.Name = this.m_id.ToString();
        }

        /// <summary>
        /// Object is assigned before Id is read from it, so the FSChanged subscription exists from
        /// construction; a null obj leaves Id as Guid.Empty.
        /// </summary>
        public UIItemNode(ISEObject obj)
        {
            if (obj != null)
            {
                this.Object = obj;
                this.m_id = this.Object.Id;
            }

            this.m_node = new TreeNode();
            this.m_node.Name = this.m_id.ToString();
        }

        public virtual object GetColumnValue(UIColumn column)
        {
            return null;
        }

        public virtual void GetIcon(GetIconArgs icon, GetIconArgs overlay)
        {
        }

        public virtual System.IO.Stream GetStream()
        {
            return null;
        }

        /// <summary>
        /// Returning false makes the list view cancel an in-place rename.
        /// </summary>
        public virtual bool Rename(string newName)
        {
            return false;
        }

        #region internal methods
        /// <summary>
        /// Lets outside code raise Refresh without a file-system change.
        /// </summary>
        public void NotifyUpdate()
        {
            this.OnRefresh(System.EventArgs.Empty);
        }


        #endregion
    }
}
