using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using CustomUIControls;
using SEInterfaces;

namespace ZalreTix1_1.UI.Panes
{
    /// <summary>
    /// A message the user may ask not to see again (UILogic.Forms.DialogBox): ticking "do not ask
    /// again" and confirming stores "false" under the dialog's key, which DialogBox.ShouldAsk reads.
    /// </summary>
    public class DialogBoxForm : FlashForm, IDialogBoxForm
    {
        private readonly PictureBox iconBox = new PictureBox();
        private readonly Label messageLabel = new Label();
        private readonly CheckBox dontAsk = new CheckBox();
        private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel();

        public DialogBoxForm()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(400, 150);
            this.iconBox.SetBounds(10, 10, 32, 32);
            this.messageLabel.SetBounds(52, 10, 338, 80);
            this.dontAsk.SetBounds(52, 92, 338, 20);
            this.dontAsk.Text = LocalizedString.Get("Label.DontAskAgain");
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Height = 36;
            this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            this.Controls.AddRange(new Control[] { this.iconBox, this.messageLabel, this.dontAsk, this.buttonPanel });
            // OK and Cancel are the buttons until MessageButtons is set again. Each set replaces
            // all buttons.
            this.MessageButtons = MessageBoxButtons.OKCancel;
        }

        public string Key { get; set; }

        public Form Form { get { return this; } }

        public string Message
        {
            get { return this.messageLabel.Text; }
            set { this.messageLabel.Text = value; }
        }

        public MessageBoxIcon MessageIcon
        {
            set
            {
                Icon icon = value == MessageBoxIcon.Error ? SystemIcons.Error
                          : value == MessageBoxIcon.Warning ? SystemIcons.Warning
                          : value == MessageBoxIcon.Question ? SystemIcons.Question
                          : value == MessageBoxIcon.None ? null : SystemIcons.Information;
                this.iconBox.Image = icon == null ? null : icon.ToBitmap();
            }
        }

        public MessageBoxButtons MessageButtons
        {
            set
            {
                this.buttonPanel.Controls.Clear();
                switch (value)
                {
                    case MessageBoxButtons.OK: this.AddButtons(DialogResult.OK); break;
                    // Given in order from the right, so the last one stands leftmost and becomes
                    // the accept button: Yes, OK, Retry or Abort.
                    case MessageBoxButtons.YesNo: this.AddButtons(DialogResult.No, DialogResult.Yes); break;
                    // Both Cancel and No set the cancel button, and the later one wins, so Escape
                    // answers No here.
                    case MessageBoxButtons.YesNoCancel: this.AddButtons(DialogResult.Cancel, DialogResult.No, DialogResult.Yes); break;
                    case MessageBoxButtons.RetryCancel: this.AddButtons(DialogResult.Cancel, DialogResult.Retry); break;
                    // Neither Cancel nor No is among these, so no button is set for Escape.
                    case MessageBoxButtons.AbortRetryIgnore: this.AddButtons(DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort); break;
                    default: this.AddButtons(DialogResult.Cancel, DialogResult.OK); break;
                }
            }
        }

        public bool DisplayAskLater
        {
            get { return this.dontAsk.Visible; }
            set { this.dontAsk.Visible = value; }
        }

        /// <summary>
        /// Buttons from the right: the last given is the default one.
        /// </summary>
        private void AddButtons(params DialogResult[] results)
        {
            foreach (DialogResult result in results)
            {
                // The text key is "Button." followed by the result's name, for example
                // "Button.Yes".
                Button btn = new Button { Text = LocalizedString.Get("Button." + result), DialogResult = result };
                this.buttonPanel.Controls.Add(btn);
                this.AcceptButton = btn;
                if (result == DialogResult.Cancel || result == DialogResult.No)
                    this.CancelButton = btn;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stored only when the box is shown and ticked, a key is given, and the result is not
            // Cancel; answering No counts. Closing a modal box from its title bar gives Cancel and
            // stores nothing.
            if (this.dontAsk.Visible && this.dontAsk.Checked && !string.IsNullOrEmpty(this.Key)
                && this.DialogResult != DialogResult.Cancel)
                AppConfigManager.SetCustomValue(this.Key, "false");
            base.OnFormClosed(e);
        }
    }
}
