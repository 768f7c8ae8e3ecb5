using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace CustomUIControls
{
    /// <summary>
    /// Asks the user for a message to send along an action: title, description, and a text box
    /// holding the default message (selected, or shown as-is when DisplayDefaultMessage).
    /// Message is the text typed, null when left empty or cancelled.
    /// </summary>
    public class MessageEditor : FlashForm
    {
        /// <summary>
        /// Holds the description above the message box. Its height of 30 leaves room for about two
        /// lines of text.
        /// </summary>
        private readonly Label descriptionLabel;
        private readonly TextBox messageBox;
        private string defaultMessage;
        private bool displayDefaultMessage;

        public MessageEditor()
        {
            this.Text = LocalizedString.Get("Title.Message");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(360, 200);

            this.descriptionLabel = new Label();
            this.descriptionLabel.SetBounds(10, 8, 340, 30);
            this.messageBox = new TextBox();
            this.messageBox.Multiline = true;
            this.messageBox.ScrollBars = ScrollBars.Vertical;
            this.messageBox.SetBounds(10, 40, 340, 115);
            Button ok = new Button();
            ok.Text = LocalizedString.Get("Button.OK");
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(194, 165, 75, 25);
            Button cancel = new Button();
            cancel.Text = LocalizedString.Get("Button.Cancel");
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(275, 165, 75, 25);
            this.Controls.AddRange(new Control[] { this.descriptionLabel, this.messageBox, ok, cancel });
            // The box keeps AcceptsReturn off, so Enter presses OK even in this multiline box.
            // Ctrl+Enter inserts a new line.
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }

        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public string Description
        {
            get { return this.descriptionLabel.Text; }
            set { this.descriptionLabel.Text = value; }
        }

        public string DefaultMessage
        {
            get { return this.defaultMessage; }
            // This also overwrites whatever the box holds. Set Message after DefaultMessage if
            // both are set.
            set { this.defaultMessage = value; this.messageBox.Text = value; }
        }

        /// <summary>
        /// True: the default message is shown read-only (a message to read, not to write).
        /// </summary>
        public bool DisplayDefaultMessage
        {
            get { return this.displayDefaultMessage; }
            // The text can still be selected and copied while it is read-only.
            set { this.displayDefaultMessage = value; this.messageBox.ReadOnly = value; }
        }

        public string Message
        {
            get
            {
                // Whitespace-only text counts as no message. Otherwise the text is returned
                // untrimmed, with its leading and trailing spaces kept.
                if (this.DialogResult != DialogResult.OK || this.messageBox.Text.Trim().Length == 0)
                    return null;
                return this.messageBox.Text;
            }
            set { this.messageBox.Text = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // This runs in OnShown because the box must be visible before Focus can take.
            // Selecting all lets typing replace the default message in one go.
            this.messageBox.SelectAll();
            this.messageBox.Focus();
        }
    }
}
