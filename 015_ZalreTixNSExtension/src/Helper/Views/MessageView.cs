using System.Drawing;
using System.Windows.Forms;

using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Helper.Views
{
    /// <summary>
    /// A view that shows one message, centred, in place of a folder's list.
    /// </summary>
    public class MessageView : NSEShellView
    {
        private readonly Label lblMessage = new Label();

        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        public MessageView()
        {
            lblMessage.Dock = DockStyle.Fill;
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(lblMessage);
            this.Name = "MessageView";
        }
    }
}
