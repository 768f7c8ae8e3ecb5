/*
 * Shows a plain text message under a titled pane, taking title and image from the view properties
 * and the message text from their object state.
 */
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;

namespace ZalreTix1_1.UI.Views
{
    public partial class SEMessageView : UIItemView
    {
        public SEMessageView()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
        }

        public override void UpdateView(bool force)
        {
            msgPane.TitleImage = Properties.TitleImage;
            this.Text = Properties.Title;
            SetDynamicMenus();
            // A null or non-string object state clears the label to empty instead of leaving older
            // text.
            string message = Properties.ObjectState as string;
            if (message == null)
                message = string.Empty;
            lblMessage.Text = message;
        }

    }
}
