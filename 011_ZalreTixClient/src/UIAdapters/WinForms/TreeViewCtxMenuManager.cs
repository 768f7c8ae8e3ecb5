/*
 * Fills a WinForms context menu on demand from PMMenu entries supplied by item nodes, and routes
 * clicks back to those nodes as verbs. The constructor hooks the menu's Opening event and Dispose
 * unhooks it. Each opening rebuilds the items from the current list selection and stores the verb
 * and target nodes in every item's Tag; smi_Click reads that Tag back to run the verb.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using Com.EltaNex.UI;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public class TreeViewCtxMenuManager : System.IDisposable
    {
        public  TreeViewCtxMenuManager(ContextMenuStrip menu, ListViewCtxMenu listView, ISEItemNode itemNode)
        {
            this.menu = menu;
            this.listView = listView;
            this.itemNode = itemNode;
            
            this.menu.Opening += menu_Opening;
        }

        void menu_Opening(object sender, CancelEventArgs e)
        {
            // Items are cleared on each opening, so entries and Tags from an earlier selection do
            // not carry over.
            menu.Items.Clear();
            List<ISEItemNode> itemNodes = new List<ISEItemNode>();
            IList<PMMenu> pMMenus;
            // With nothing selected, the menu shows the owning node's background menus for that
            // node. Otherwise the first selected node supplies the menus for the whole selection.
            if(listView.SelectedNodes.Count == 0)
            {
                pMMenus = itemNode.GetBackGroundMenus();
                itemNodes.Add(itemNode);
            }
            else
            {
                pMMenus = new List<PMMenu>();
                itemNodes.AddRange(listView.SelectedNodes);
                if(itemNodes.Count > 0)
                    pMMenus = itemNodes[0].GetContextMenus(itemNodes);
            }
            CompleteContextMenu(menu.Items, pMMenus, itemNodes);
            // Opening is cancelled when no entry was added, for example when every PMMenu is
            // disabled, so no empty menu is shown.
            e.Cancel = menu.Items == null || menu.Items.Count == 0;
        }

        void CompleteContextMenu(ToolStripItemCollection menus, IList<PMMenu> m, IList<ISEItemNode> itemNodes)
        {
            if (m == null)
                return;
            foreach (PMMenu pm in m)
            {
                if(!pm.Enabled)
                    continue;
                    
                ToolStripMenuItem item;
                // Entries that share a Name merge into one item. The later entry only replaces the
                // Tag, so its verb is the one executed.
                if (menus.ContainsKey(pm.Name))
                    item = (ToolStripMenuItem)menus[pm.Name];
                else
                {
                    item = new ToolStripMenuItem(LocalizedString.Get(pm.Text));
                    item.Enabled = pm.Enabled;
                    item.Name = pm.Name;
                    item.Click += smi_Click;
                    if (!string.IsNullOrEmpty(pm.ImageKey))
                    {
                        var img = ImageHelper.GetBitmap(pm.ImageKey);
                        if (img != null)
                            item.Image = img;
                    }
                    menus.Add(item);
                }
                item.Tag = new SEMenuItemClickArgs(pm.Verb, itemNodes);
            }
        }

        void smi_Click(object sender, System.EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                SEMenuItemClickArgs args = item.Tag as SEMenuItemClickArgs;
                if (args != null)
                {
                    // The verb goes to the first node, which receives the full node list and the
                    // list view to act on.
                    args.ItemNodes[0].ExecuteVerb(args.Data, args.ItemNodes, listView);
                }
            }
        }

        private readonly ContextMenuStrip menu;
        private readonly ListViewCtxMenu listView;
        private readonly ISEItemNode itemNode;
        public void Dispose()
        {
            menu.Opening -= menu_Opening;
        }
    }
}
