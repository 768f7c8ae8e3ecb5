/*
 * Gives the context menu manager a source of selected nodes and an owning window handle that does
 * not depend on the view, with UIListView as the concrete source.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace Com.EltaNex.Common.UI.NextUI.Adapters
{
    public abstract class ListViewCtxMenu
    {
        public abstract IList<UIItemNode> SelectedNodes { get; }

        public abstract IntPtr Handle { get; }
    }

    public class UIListViewCtxMenu : ListViewCtxMenu
    {
        private readonly UIListView m_listView;

        public UIListViewCtxMenu(UIListView listView)
        {
            m_listView = listView;
        }

        /// <summary>
        /// Builds a new list on each read from the selected items whose Tag is a ListViewNodeBag.
        /// Other items are skipped, so the count can be lower than the selection count.
        /// </summary>
        public override IList<UIItemNode> SelectedNodes
        {
            get 
            {
                List<UIItemNode> selNodes = new List<UIItemNode>(m_listView.ListView.SelectedItems.Count);
                foreach (ListViewItem lvItem in m_listView.ListView.SelectedItems)
                {
                    ListViewNodeBag lvNodeBag = lvItem.Tag as ListViewNodeBag;
                    if (lvNodeBag != null)
                    {
                        selNodes.Add(lvNodeBag.ItemNode);
                    }
                }
                return selNodes;
            }
        }

        public override IntPtr Handle
        {
            get { return m_listView.Handle; }
        }
    }
}
