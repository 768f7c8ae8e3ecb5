/*
 * Supplies the context menu of an SEListView with the nodes behind the list's currently selected
 * rows, so menu commands act on that selection.
 */
using System.Collections.Generic;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public class SEListViewCtxMenu : ListViewCtxMenu
    {
        private readonly SEListView m_listView;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="listView">Vue liste</param>
        public SEListViewCtxMenu(SEListView listView)
        {
            m_listView = listView;
        }

        /// <summary>
        /// Retounre les PMObjects sélectionnés
        /// </summary>
        public override IList<ISEItemNode> SelectedNodes
        {
            // Builds a fresh list on each read, skipping rows whose Tag is not a ListViewNodeBag;
            // with nothing selected it is empty.
            get
            {
                List<ISEItemNode> alist = new List<ISEItemNode>();
                foreach (System.Windows.Forms.ListViewItem lvi in m_listView.ListView.SelectedItems)
                {
                    ListViewNodeBag ii = lvi.Tag as ListViewNodeBag;
                    if (ii != null)
                    {
                        alist.Add(ii.ItemNode);
                    }
                }
                return alist;
            }
        }
    }
}
