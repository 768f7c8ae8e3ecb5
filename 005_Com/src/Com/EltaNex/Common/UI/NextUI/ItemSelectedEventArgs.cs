using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Carries the nodes a selection change applies to. It may hold only the parent folder when no
    /// child is selected.
    /// </summary>
    public class ItemSelectedEventArgs : EventArgs
    {
        private readonly IList<UIItemNode> m_itemNodes; // PS: allow tagging parent if no child was selected

        public ItemSelectedEventArgs(IList<UIItemNode> itemNodes)
        {
            m_itemNodes = itemNodes;
        }
        public IList<UIItemNode> ItemNodes {get { return m_itemNodes; }}
    }
}
