/*
 * Wraps a navigation list with a back button and forwards the list's view-load and menu requests
 * through this view's own events. UpdateView passes the view properties to the list and refreshes
 * it, and AddItem adds nodes to it. The back button loads the parent of the current node.
 * UnLoadView detaches the forwarding handlers, and disposing this view also disposes the list.
 */
using System;
using System.Windows.Forms;

using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix1_1.Explorer.Nodes;
using ZalreTix1_1.Explorer.Nodes.Grp;

namespace ZalreTix1_1.UI.Views
{
    public partial class SEHistoryView : UIItemView
    {
        public SEHistoryView()
        {
            InitializeComponent();

            Disposed += new EventHandler(SEHistoryView_Disposed);

            navigationView.BorderStyle = BorderStyle.None;
            navigationView.LoadView += new EventHandler<LoadViewEventArgs>(navigationView_LoadView);
            navigationView.LoadDynamicMenus+=new EventHandler<ItemSelectedEventArgs>(navigationView_LoadDynamicMenus);
            // Puts the up-arrow image on the back button, aligned middle-left.
            ImageHelper.SetImageToButton(btnBack, ZalteVanImageIndex.uparrow, System.Drawing.ContentAlignment.MiddleLeft);

            LocalizedString.LocalizeComponents(this);
        }

        void navigationView_LoadDynamicMenus(object sender, ItemSelectedEventArgs e)
        {
            // Menus are cleared when nothing is selected or the first selected node is a document
            // node; any other selection passes through unchanged.
            if (e.ItemNodes == null || e.ItemNodes.Count == 0)
                OnLoadDynamicMenus(new ItemSelectedEventArgs(null));
            else if (e.ItemNodes[0] is DocumentNode)
                OnLoadDynamicMenus(new ItemSelectedEventArgs(null));
            else
                OnLoadDynamicMenus(e);
        }

        void navigationView_LoadView(object sender, LoadViewEventArgs e)
        {
            OnLoadView(e);
        }

        // Add an item to the navigation list
        public override void AddItem(UIItemNode itemNode)
        {
            navigationView.AddItem(itemNode);
        }

        public override void UnLoadView()
        {
            // Detaches only the forwarding handlers; the list itself is disposed later with this
            // view.
            navigationView.LoadView -= new EventHandler<LoadViewEventArgs>(navigationView_LoadView);
            navigationView.LoadDynamicMenus -= new EventHandler<ItemSelectedEventArgs>(navigationView_LoadDynamicMenus);
        }

        void SEHistoryView_Disposed(object sender, EventArgs e)
        {
            navigationView.Dispose();
        }

        public override void UpdateView(bool force)
        {
            // Update the navigation list
            navigationView.Properties = Properties;
            navigationView.UpdateView(force);
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // With no current node the button does nothing; otherwise it requests the parent node
            // with an empty string as the second argument.
            if(ItemNode!=null)                
                OnLoadView(new LoadViewEventArgs(ItemNode.Parent, string.Empty));
        }
    }
}
