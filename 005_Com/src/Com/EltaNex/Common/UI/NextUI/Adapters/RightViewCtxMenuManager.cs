/*
 * Fills a WinForms context menu from the UI node model each time it opens. The current list view
 * selection supplies the menu, or the parent folder does when nothing is selected, as a UIMenuItem
 * tree that becomes ToolStripMenuItems. Each entry keeps its verb and target nodes in its Tag, and
 * a click hands that verb to the first target node along with the list view's window handle. The
 * Opening subscription made in the constructor stays until Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;

namespace Com.EltaNex.Common.UI.NextUI.Adapters
{
    public class RightViewCtxMenuManager : IDisposable
    {
        private readonly ContextMenuStrip menu;
        private readonly ListViewCtxMenu listView;
        private readonly UIItemFolder parentFolder;

        public RightViewCtxMenuManager(ContextMenuStrip menu, ListViewCtxMenu listView, UIItemFolder parentFolder)
        {
            this.menu = menu;
            this.listView = listView;
            this.parentFolder = parentFolder;

            this.menu.Opening += new System.ComponentModel.CancelEventHandler(menu_Opening);
        }

        /// <summary>
        /// Rebuilds the menu from scratch on every opening, so the entries match the selection at
        /// that moment.
        /// </summary>
        private void menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            menu.Items.Clear();

            UIMenuItem menuItem = new UIMenuItem();
            List<UIItemNode> listNodes = new List<UIItemNode>();
            if (listView.SelectedNodes.Count == 0)
            {
                // With no selection the folder's background menu is used and the folder becomes
                // the only target, so a chosen verb runs against the folder.
                parentFolder.GetBackGroundMenu(menuItem);
                listNodes.Add(parentFolder);
            }
            else
            {
                foreach (UIItemNode node in listView.SelectedNodes) listNodes.Add(node);

                // The first selected node builds the menu for the whole selection and receives the
                // full node list.
                if (listNodes.Count > 0) listNodes[0].GetContextMenu(menuItem, listNodes);
            }
            CompleteContextMenu(menu.Items, menuItem, listNodes);

            // Cancelling when no entries were added keeps an empty menu from appearing.
            e.Cancel = menu.Items == null || menu.Items.Count == 0;
        }

        private void smi_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem smi = sender as ToolStripMenuItem;
            if (smi != null)
            {
                UIMenuItemClickArgs clickArgs = smi.Tag as UIMenuItemClickArgs;
                if (clickArgs != null)
                {
                    if (clickArgs.Data is UIMenuItemVerb)
                    {
                        // The first stored node executes the verb for every node stored with the
                        // entry.
                        clickArgs.ItemNodes[0].ExecuteVerb((UIMenuItemVerb)clickArgs.Data, clickArgs.ItemNodes, listView.Handle);
                    }
                }
            }
        }

        /// <summary>
        /// Each visible direct child of m becomes one entry with localized text, enabled state and
        /// an optional image. An entry whose Name already exists is reused, and its Tag is
        /// overwritten, so the last child with that name decides the verb.
        /// </summary>
        private void CompleteContextMenu(ToolStripItemCollection menus, UIMenuItem m, IList<UIItemNode> itemNodes)
        {
            if (m == null) throw new ArgumentNullException("m");

            foreach (UIMenuItem subM in m.Items)
            {
                if (!subM.Visible) continue;

                ToolStripMenuItem itemMenu;
                if (menus.ContainsKey(subM.Name))
                {
                    itemMenu = (ToolStripMenuItem)menus[subM.Name];
                }
                else
                {
                    itemMenu = new ToolStripMenuItem(LocalizedString.Get(subM.Text));
                    itemMenu.Enabled = subM.Enabled;
                    itemMenu.Name = subM.Name;
                    itemMenu.Click += new EventHandler(smi_Click);
                    if (!String.IsNullOrEmpty(subM.ImageKey))
                    {
                        System.Drawing.Bitmap bitmap = ImageHelper.GetBitmap(subM.ImageKey);
                        if (bitmap != null) itemMenu.Image = bitmap;
                    }
                    menus.Add(itemMenu);
                }
                itemMenu.Tag = new UIMenuItemClickArgs(subM.Verb, itemNodes);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.menu.Opening -= new System.ComponentModel.CancelEventHandler(menu_Opening);
        }

        #endregion
    }
}
