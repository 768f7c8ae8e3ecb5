using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.UI;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Base of the views shown in the right pane. The explorer sets Properties and calls
    /// UpdateView; the view asks for other views, menus and tree selections through its events.
    /// </summary>
    public class UIItemView : UserControl
    {
        public event EventHandler ClearDynamicsMenus;
        public event EventHandler<LoadViewEventArgs> LoadView;
        public event EventHandler<ItemSelectedEventArgs> LoadDynamicMenus;
        public event EventHandler<SelectTreeNodeArgs> SelectTreeNode;

        private UIViewProperty properties;

        public UIViewProperty Properties
        {
            get { return this.properties; }
            set { this.properties = value; }
        }

        /// <summary>
        /// The node shown, null while no properties are set.
        /// </summary>
        public virtual UIItemNode ItemNode
        {
            get { return this.properties != null ? this.properties.ItemNode : null; }
        }

        public string ViewName
        {
            get { return this.properties != null ? this.properties.ViewName : string.Empty; }
        }

        public virtual void UpdateView(bool force)
        { }

        public virtual void UnLoadView()
        { }

        public virtual void AddItem(UIItemNode itemNode)
        { }

        public virtual void RemoveItem(UIItemNode itemNode)
        { }

        public virtual IEnumerable<UIItemNode> FindItems(NodeType nodeType, Guid id)
        {
            return new UIItemNode[0];
        }

        /// <summary>
        /// Asks for the menus of the node shown.
        /// </summary>
        public virtual void SetDynamicMenus()
        {
            if (this.ItemNode != null)
                this.OnLoadDynamicMenus(new ItemSelectedEventArgs(new List<UIItemNode> { this.ItemNode }));
        }

        protected virtual void OnLoadView(LoadViewEventArgs args)
        {
            if (this.LoadView != null)
                this.LoadView(this, args);
        }

        protected virtual void OnLoadDynamicMenus(ItemSelectedEventArgs args)
        {
            if (this.LoadDynamicMenus != null)
                this.LoadDynamicMenus(this, args);
        }

        protected virtual void OnClearDynamicsMenus()
        {
            if (this.ClearDynamicsMenus != null)
                this.ClearDynamicsMenus(this, EventArgs.Empty);
        }

        protected virtual void OnSelectTreeNode(SelectTreeNodeArgs args)
        {
            if (this.SelectTreeNode != null)
                this.SelectTreeNode(this, args);
        }
    }
}
