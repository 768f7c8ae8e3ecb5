using System;
using System.Collections.Generic;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters.WinForms;

namespace ZalreTix.Client.UIAdapters
{
    #region Nested type: SEItemSelectedEventArgs

    /// <summary>
    /// Event Argument to wrap the fact that one or more ISEItemNode have been selected
    /// </summary>
    public class SEItemSelectedEventArgs : EventArgs
    {
        private readonly IList<ISEItemNode> m_itemNodes;

        public SEItemSelectedEventArgs(IList<ISEItemNode> itemNodes)
        {
            m_itemNodes = itemNodes;
        }

        public IList<ISEItemNode> ItemNodes
        {
            get { return m_itemNodes; }
        }
    }
    #endregion

    /// <summary>
    /// Object used to trigger LoadView on SEListView
    /// </summary>
    public class LoadViewEventArgs : EventArgs
    {
        private readonly ISEItemNode itemNode;
        private readonly ViewType viewName;

        public LoadViewEventArgs(ISEItemNode itemNode, ViewType viewName)
        {
            this.itemNode = itemNode;
            this.viewName = viewName;
        }

        public ISEItemNode ItemNode
        {
            get { return itemNode; }
        }

        public ViewType ViewName
        {
            get { return viewName; }
        }   
    }
    /// <summary>
    /// Object sent when an item is selected in the TreeView
    /// </summary>
    public class SelectTreeItemArgs : EventArgs
    {
        private readonly IPMObject item;
        public SelectTreeItemArgs(IPMObject item)
        {
            this.item = item;
        }

        public IPMObject Item
        {
            get { return item; }
        }
    }
    /// <summary>
    /// Object sent when a root node is selected in the TreeView
    /// </summary>
    public class SelectRootTreeItemArgs : EventArgs
    {
        private readonly SEItemNodeType nodeType;
        public SelectRootTreeItemArgs(SEItemNodeType nodeType)
        {
            this.nodeType = nodeType;
        }

        public SEItemNodeType NodeType
        {
            get { return nodeType; }
        }
    }
}
