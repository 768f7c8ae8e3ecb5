using System.Drawing;
using System.Windows.Forms;

using GalleNia.EZNamespaceExtensions;

namespace ZalreTixWinExplorer.Helper.View
{
    /// <summary>
    /// A view that shows one message, centred, in place of a folder's list (no read right,
    /// revoked group, edition without the explorer).
    /// </summary>
    public class MessageView : NSEShellView
    {
        private readonly Label lblMessage = new Label();

        private NSEFolder folderNode = null;
        /// <summary>
        /// The folder whose view this is.
        /// </summary>
        public NSEFolder FolderNode
        {
            get { return folderNode; }
            set { folderNode = value; }
        }

        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        public Color MessageColor
        {
            get { return lblMessage.ForeColor; }
            set { lblMessage.ForeColor = value; }
        }

        public Font TextFont
        {
            get { return lblMessage.Font; }
            set { lblMessage.Font = value; }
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
