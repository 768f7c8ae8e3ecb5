/*
 * Lists messages in a navigation view and, when one is opened, switches to a detail tab that shows
 * the sender and the message content in a text box that only allows copying and selecting.
 * UpdateView hands Properties to the navigation view, refreshes it, subscribes to its dynamic-menu
 * event and returns to the list tab. UnLoadView removes that subscription, and the Back button
 * returns to the list.
 */
using System;
using System.Windows.Forms;
using Com.EltaNex.Common.UI;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTix1_1.Explorer.Nodes.Msg;
using ZalreTix1_1.Explorer;

namespace ZalreTix1_1.UI.Views {
    public partial class SESentReceivedMessages : UIItemView {

        public SESentReceivedMessages() {
            // InitializeComponent must run first, because the localization and button-image calls
            // act on the controls it creates.
            InitializeComponent();

            LocalizedString.LocalizeComponents(this);
            ImageHelper.SetImageToButton(btnBack, ZalteVanImageIndex.DocumentBack, System.Drawing.ContentAlignment.MiddleLeft);
            lblMessage.TabStop = false;
        }

        public override void UpdateView(bool force) {
            navigationView.Properties = Properties;
            
            navigationView.UpdateView(force);
            // Removing before adding keeps exactly one subscription however often UpdateView runs;
            // removing a handler that is not attached does nothing.
            navigationView.LoadDynamicMenus -= new EventHandler<ItemSelectedEventArgs>(navigationView_LoadDynamicMenus);
            navigationView.LoadDynamicMenus += new EventHandler<ItemSelectedEventArgs>(navigationView_LoadDynamicMenus);

            // Tab 0 is the list, so each update leaves any open detail.
            multiPageTabControl1.SelectedIndex = 0;
            pnlDetail.TitleImage = Properties.TitleImage;
        }

        private void navigationView_LoadDynamicMenus(object sender, ItemSelectedEventArgs e) {
            OnLoadDynamicMenus(e);
        }

        public override void UnLoadView() {
            navigationView.LoadDynamicMenus -= new EventHandler<ItemSelectedEventArgs>(navigationView_LoadDynamicMenus);
        }

        public override void AddItem(UIItemNode itemNode) {
            navigationView.AddItem(itemNode);
        }

        private void btnBack_Click(object sender, EventArgs e) {
            multiPageTabControl1.SelectedIndex = 0;
        }

        private void navigationView_LoadView(object sender, LoadViewEventArgs e) {
            // Tab 1 is the detail page, which is filled below.
            multiPageTabControl1.SelectedIndex = 1;

            string fromName = string.Empty;
            string msg = string.Empty;

            // If the node is null or not a MessageNode, the title gets an empty name and the text
            // box is cleared.
            if (e.ItemNode != null) {
                MessageNode messageNode = e.ItemNode as MessageNode;
                if (messageNode != null) {
                    msg = messageNode.InstantMessage.Content;
                    var peer = ExplorerManager.PeerService.LoadPeerById(messageNode.InstantMessage.From);
                    // "???" stands in when the sender id matches no peer.
                    fromName = peer == null ? "???" : peer.Name;
                }
            }

            pnlDetail.Text = LocalizedString.Get("msg_from_title", fromName);
            lblMessage.Text = msg;
        }

        //don't able to write anything in msg, I just allow user to select 
        private void lblMessage_KeyDown(object sender, KeyEventArgs e) {
            TextBox txb = sender as TextBox;
            if (txb == null) return;

            //ctrl + c
            if (e.Control && (e.KeyData & Keys.C) == Keys.C) {
                txb.Copy();
            }
            //ctrl + x
            else if (e.Control && (e.KeyData & Keys.X) == Keys.X) {
                // Ctrl+X copies rather than cuts, so the text stays unchanged.
                txb.Copy();
            }
            //ctrl + a
            else if (e.Control && (e.KeyData & Keys.A) == Keys.A) {
                txb.SelectAll();
            }
            
            // Every key is marked handled, so the text box does not apply keys such as Delete or
            // Ctrl+V itself.
            e.Handled = true;
        }

        private void lblMessage_KeyPress(object sender, KeyPressEventArgs e) {
            // Typed characters arrive through KeyPress, so handling every one keeps them out of
            // the text.
            e.Handled = true;
        }

    }
}
