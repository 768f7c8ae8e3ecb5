using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using SEInterfaces.MsgBox;

namespace UILogic.Forms
{
    /// <summary>
    /// Asks for another name for a folder or document copied where that name is taken: a
    /// document keeps its extension; a name already in the destination folder is refused.
    /// FileName is the name chosen (OK) or the original one.
    /// </summary>
    public class RenameForm : CustomUIControls.FlashForm
    {
        private readonly IFolder parentFolder;
        private readonly bool isDocument;
        private readonly Label messageLabel;
        private readonly TextBox nameBox;
        private string fileName;

        public RenameForm(string path, IFolder parentFolder, bool isDocument)
        {
            this.parentFolder = parentFolder;
            this.isDocument = isDocument;
            // Trailing separators are trimmed first, so "C:\x\Docs\" gives FileName "Docs" and
            // ParentPath "C:\x" rather than an empty name. A null path throws here.
            this.fileName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, '\\', '/'));
            this.ParentPath = Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, '\\', '/'));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(340, 110);
            this.messageLabel = new Label();
            this.messageLabel.SetBounds(10, 8, 320, 30);
            this.nameBox = new TextBox();
            this.nameBox.SetBounds(10, 42, 320, 20);
            this.nameBox.Text = this.fileName;
            Button ok = new Button();
            ok.Text = LocalizedString.Get("Button.OK");
            ok.SetBounds(174, 75, 75, 25);
            ok.Click += ok_Click;
            Button cancel = new Button();
            cancel.Text = LocalizedString.Get("Button.Cancel");
            // Cancel closes the dialog by itself; OK does not, because ok_Click decides whether
            // the dialog may close.
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(255, 75, 75, 25);
            this.Controls.AddRange(new Control[] { this.messageLabel, this.nameBox, ok, cancel });
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        /// <summary>
        /// The folder the copy goes into (that of the path given).
        /// </summary>
        public string ParentPath { get; private set; }

        public string Message
        {
            get { return this.messageLabel.Text; }
            set { this.messageLabel.Text = value; }
        }

        public string FileName
        {
            get { return this.fileName; }
        }

        /// <summary>
        /// Checks run in order (valid name, then the same extension for a document, then no
        /// duplicate), and only the first error is shown.
        /// </summary>
        private void ok_Click(object sender, EventArgs e)
        {
            // The name is trimmed, and the trimmed form is both checked and stored.
            string newName = this.nameBox.Text.Trim();
            string error = null;
            if (this.isDocument)
            {
                if (!StringUtilities.IsValidPathName(newName))
                    error = LocalizedString.Get("Message.document_name_invalid");
                else if (!Path.GetExtension(this.fileName).Equals(Path.GetExtension(newName), StringComparison.InvariantCultureIgnoreCase))
                    error = LocalizedString.Get("Message.InvalidFileFormat");
                else if (this.parentFolder.Documents.Exists(d => d.Name.Equals(newName, StringComparison.InvariantCultureIgnoreCase)))
                    error = LocalizedString.Get("Message.duplicate_filename", newName);
            }
            else
            {
                if (!StringUtilities.IsValidPathName(newName))
                    error = LocalizedString.Get("Message.folder_name_invalid");
                else if (this.parentFolder.Folders.Exists(f => f.Name.Equals(newName, StringComparison.InvariantCultureIgnoreCase)))
                    error = LocalizedString.Get("Message.duplicate_dirname");
            }
            if (error != null)
            {
                MessageBoxHelper.Get().ShowError(this.Handle, new Exception(error));
                // DialogResult stays unset, so the dialog remains open for another try.
                return;
            }
            // FileName changes only here; after Cancel it still holds the original name.
            this.fileName = newName;
            this.DialogResult = DialogResult.OK;
        }
    }
}
