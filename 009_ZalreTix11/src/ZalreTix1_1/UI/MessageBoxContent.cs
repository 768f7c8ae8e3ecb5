using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using CustomUIControls;
using SEInterfaces.MsgBox.NewUI;

namespace ZalreTix1_1.UI
{
    /// <summary>
    /// The content of the program's message boxes: icon, message, the buttons given (a click keeps
    /// the button's value as ClickResult and closes the box) and an optional details list.
    /// </summary>
    public class MessageBoxContent : UserControl, IMessageBoxContent
    {
        private readonly PictureBox iconBox = new PictureBox();
        private readonly Label messageLabel = new Label();
        private readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel();
        private readonly TextBox detailsBox = new TextBox();
        private string title;
        /// <summary>
        /// Null until a button is clicked.
        /// </summary>
        private object clickResult;

        public MessageBoxContent()
        {
            this.Size = new Size(420, 140);
            this.iconBox.SetBounds(10, 10, 32, 32);
            this.messageLabel.SetBounds(52, 10, 358, 85);
            this.buttonPanel.SetBounds(0, 100, 420, 36);
            this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            this.detailsBox.Multiline = true;
            this.detailsBox.ReadOnly = true;
            this.detailsBox.ScrollBars = ScrollBars.Vertical;
            this.detailsBox.SetBounds(10, 140, 400, 100);
            this.detailsBox.Visible = false;
            this.Controls.AddRange(new Control[] { this.iconBox, this.messageLabel, this.buttonPanel, this.detailsBox });
        }

        public Control Control { get { return this; } }

        public string Title
        {
            get { return this.title; }
            set
            {
                this.title = value;
                // The content may get its title before it sits in a form. OnParentChanged applies
                // the title then.
                if (this.ParentForm != null)
                    this.ParentForm.Text = value;
            }
        }

        public string Message
        {
            get { return this.messageLabel.Text; }
            set { this.messageLabel.Text = value; }
        }

        public MessageBoxIcon MessageIcon
        {
            set
            {
                // Hand and Stop share Error's value and Exclamation shares Warning's, so those map
                // too. Asterisk and any other value get the information icon.
                Icon icon = value == MessageBoxIcon.Error ? SystemIcons.Error
                          : value == MessageBoxIcon.Warning ? SystemIcons.Warning
                          : value == MessageBoxIcon.Question ? SystemIcons.Question
                          : value == MessageBoxIcon.None ? null : SystemIcons.Information;
                this.iconBox.Image = icon == null ? null : icon.ToBitmap();
            }
        }

        /// <summary>
        /// The value of the button clicked; null while none was.
        /// </summary>
        public object ClickResult { get { return this.clickResult; } }

        public void StartFlash()
        {
            FlashForm flashing = this.ParentForm as FlashForm;
            if (flashing != null)
                flashing.StartFlash();
        }

        public Button AddButton(string textKey, object clickResult)
        {
            Button btn = new Button();
            btn.Text = LocalizedString.Get(textKey);
            btn.AutoSize = true;
            btn.Click += delegate
            {
                // The value is kept before the box closes, so the caller can read it afterwards.
                this.clickResult = clickResult;
                if (this.ParentForm != null)
                {
                    // A value that is not a DialogResult closes the box with OK. The caller then
                    // tells buttons apart by ClickResult.
                    this.ParentForm.DialogResult = clickResult is DialogResult ? (DialogResult)clickResult : DialogResult.OK;
                    this.ParentForm.Close();
                }
            };
            // Buttons flow right to left: the first added stands rightmost.
            this.buttonPanel.Controls.Add(btn);
            return btn;
        }

        public Button AddDetailButton(string textKey, IList<string> details)
        {
            Button btn = new Button();
            // The text is used as given, not looked up as a key.
            btn.Text = textKey;
            btn.AutoSize = true;
            // The details are filled now. The box stays hidden until the button is clicked, and
            // each click toggles it.
            this.detailsBox.Lines = new List<string>(details).ToArray();
            btn.Click += delegate
            {
                this.detailsBox.Visible = !this.detailsBox.Visible;
                this.DoLayout();
            };
            this.buttonPanel.Controls.Add(btn);
            return btn;
        }

        /// <summary>
        /// Sizes the content (taller while the details show) and the box around it.
        /// </summary>
        public void DoLayout()
        {
            // The details box starts at 140 and is 100 high, so it fits in 250 and is cut off at
            // 140.
            this.Height = this.detailsBox.Visible ? 250 : 140;
            if (this.ParentForm != null)
                this.ParentForm.ClientSize = new Size(this.Width + 4, this.Height + 35);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // The box is sized as soon as the content is put in a form.
            this.DoLayout();
            if (this.ParentForm != null && this.title != null)
                this.ParentForm.Text = this.title;
        }
    }
}
