/*
 * Shows a folder's items as a checkable list by hosting a SENavigationView and passing UpdateView,
 * AddItem and RemoveItem straight to it, together with this view's Properties. Dynamic-menu
 * requests from the inner view are relayed to this view's own handlers. The synchronize button
 * collects the ids of the checked rows and sends them to the document logic's CheckIn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.Explorer;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using Com.EltaNex.Common.UI;

namespace ZalreTix1_1.UI.Views
{
    public partial class SENotSyncDocumentView : UIItemView
    {
        public SENotSyncDocumentView()
        {
            this.InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(btnSynchronize, ZalteVanImageIndex.Check, ContentAlignment.MiddleLeft);
            this.navigationView.BorderStyle = BorderStyle.None;
        }
     
        public override void UpdateView(bool force)
        {
            // Clears this view's dynamic menus before the inner view rebuilds its own.
            this.OnClearDynamicsMenus();
            this.navigationView.CheckBoxes = true;
            // Properties must be set before UpdateView, because the inner view reads Title,
            // TitleImage and ObjectState from it.
            this.navigationView.Properties = this.Properties;
            this.navigationView.UpdateView(force);
            // Removing the handler before adding it keeps exactly one subscription, however often
            // UpdateView runs.
            this.navigationView.LoadDynamicMenus -= navigationView_LoadDynamicMenus;
            this.navigationView.LoadDynamicMenus += navigationView_LoadDynamicMenus;
        }

        private void navigationView_LoadDynamicMenus(object sender, ItemSelectedEventArgs e)
        {
            this.OnLoadDynamicMenus(e);
        }


        /// <summary>
        /// Ajouter un item au view
        /// </summary>
        /// <param name="itemNode">Le noeud à ajouter</param>
        public override void AddItem(UIItemNode itemNode)
        {
            this.navigationView.AddItem(itemNode);
         }



        /// <summary>
        /// Retirer un item du view
        /// </summary>
        /// <param name="itemNode">Le noeud à retirer</param>
        public override void RemoveItem(UIItemNode itemNode)
        {
            this.navigationView.RemoveItem(itemNode);
        }

        private void btnSynchronize_Click(object sender, EventArgs e)
        {
            List<System.Guid> documentsToProcess = new List<Guid>();
            // Items returns only rows tagged with a ListViewNodeBag; checked rows whose bag has no
            // ItemNode are skipped as well.
            foreach (ListViewItem item in navigationView.Items)
            {
                if (item.Checked)
                {
                    ListViewNodeBag bag = item.Tag as ListViewNodeBag;
                    if (bag != null && bag.ItemNode != null)
                        documentsToProcess.Add(bag.ItemNode.Id);
                }
            }
            // CheckIn is called only when at least one row yields an id, so clicking with nothing
            // checked does nothing.
            if(documentsToProcess.Count > 0)
                ExplorerManager.DocumentUILogic.CheckIn(documentsToProcess, false, ExplorerManager.ContainerForm.Handle);
        }
    }
} 
