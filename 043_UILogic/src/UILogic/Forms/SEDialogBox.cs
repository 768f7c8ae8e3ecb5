using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace UILogic.Forms
{
    /// <summary>
    /// A message with buttons of the caller's choice; SEDialogResult is the result of the button
    /// pressed (0 when the box was closed otherwise).
    /// </summary>
    public class SEDialogBox : Form
    {
        private readonly Label messageLabel;
        private readonly FlowLayoutPanel buttons;
        private int result;

        public SEDialogBox()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(380, 130);
            this.buttons = new FlowLayoutPanel();
            this.buttons.Dock = DockStyle.Bottom;
            this.buttons.FlowDirection = FlowDirection.RightToLeft;
            this.buttons.Height = 36;
            this.messageLabel = new Label();
            this.messageLabel.Dock = DockStyle.Fill;
            this.messageLabel.Padding = new Padding(10);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.buttons);
        }

        public string Message
        {
            get { return this.messageLabel.Text; }
            set { this.messageLabel.Text = value; }
        }

        public ContentAlignment MessageAlign
        {
            get { return this.messageLabel.TextAlign; }
            set { this.messageLabel.TextAlign = value; }
        }

        public int SEDialogResult
        {
            get { return this.result; }
        }

        /// <summary>
        /// Adds a button labelled by the text key (its own size, or automatic when empty) that
        /// closes the box with the result.
        /// </summary>
        public void AddButton(string textKey, Size size, int result)
        {
            Button button = new Button();
            button.Text = LocalizedString.Get(textKey);
            if (size.IsEmpty) button.AutoSize = true;
            else button.Size = size;
            button.Click += delegate { this.result = result; this.DialogResult = DialogResult.OK; };
            this.buttons.Controls.Add(button);
        }

        public DialogResult ShowDialog(IntPtr owner)
        {
            return this.ShowDialog(Windows.WindowsHelper.InternalWin32Window.FromHandle(owner));
        }
    }
}
