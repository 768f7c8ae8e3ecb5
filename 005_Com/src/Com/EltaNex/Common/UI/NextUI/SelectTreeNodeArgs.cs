/*
 * Event data carrying a single UIItemNode, fixed at construction, for a tree node selection.
 */
using System;

namespace Com.EltaNex.Common.UI.NextUI
{
    public class SelectTreeNodeArgs : EventArgs
    {
        private readonly UIItemNode itemNode;

        public UIItemNode ItemNode
        {
            get { return itemNode; }
        }

        public SelectTreeNodeArgs(UIItemNode itemNode)
        {
            this.itemNode = itemNode;
        }
    }
}
