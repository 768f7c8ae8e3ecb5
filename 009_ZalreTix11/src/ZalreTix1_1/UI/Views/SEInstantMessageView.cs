/*
 * Shows one instant message in a titled pane: the constructor builds and localizes the controls,
 * and UpdateView copies the title, title image and, for a message node, the message content.
 */
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;

using ZalreTix1_1.Explorer.Nodes.Msg;

namespace ZalreTix1_1.UI.Views
{
    public partial class SEInstantMessageView : UIItemView
    {
        public SEInstantMessageView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);   
        }

        public override void UpdateView(bool force)
        {
            msgPane.TitleImage = Properties.TitleImage;
            this.Text = Properties.Title;

            // Any other kind of item node leaves the content label showing whatever text it had
            // before.
            MessageNode n = ItemNode as MessageNode;

            if (n != null)
                msgContent.Text = n.InstantMessage.Content;
        }

    }
}
