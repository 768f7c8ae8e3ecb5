namespace ZalreTix1_1.UI.TODO
{
    using Com.EltaNex.Common.Localization;
    using Com.EltaNex.UI;
    using CustomUIControls;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the licence text (RTF, the localized "License.File" beside the program).
    /// </summary>
    public class LicenseFileForm : FlashForm
    {
        private readonly RichTextBox rtfBox = new RichTextBox();

        public LicenseFileForm()
        {
            this.Text = LocalizedString.Get("Title.License");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(600, 500);
            this.rtfBox.ReadOnly = true;
            this.rtfBox.Dock = DockStyle.Fill;
            // Besides setting DialogResult, the click closes the form, so it also closes when the
            // form is not shown modally.
            Button close = new Button { Text = LocalizedString.Get("Button.Close"), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            close.Click += delegate { this.Close(); };
            // The text box is added first so that the bottom button docks before the text fills
            // the rest.
            this.Controls.Add(this.rtfBox);
            this.Controls.Add(close);
            this.CancelButton = close;
        }

        public string RtfText
        {
            get { return this.rtfBox.Rtf; }
            // The value must be valid RTF; RichTextBox refuses anything else with an
            // ArgumentException.
            set { this.rtfBox.Rtf = value; }
        }
    }

    /// <summary>
    /// The result of a licence installation or verification: an icon and a message.
    /// </summary>
    public class LicenseMessageForm : FlashForm
    {
        private readonly PictureBox iconBox = new PictureBox();
        private readonly Label messageLabel = new Label();

        public LicenseMessageForm()
        {
            this.Text = LocalizedString.Get("Title.License");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MinimizeBox = this.MaximizeBox = false;
            this.ClientSize = new Size(400, 130);
            this.iconBox.SetBounds(10, 10, 32, 32);
            this.messageLabel.SetBounds(52, 10, 338, 75);
            // The OK result closes a modal form. No cancel button is set.
            Button ok = new Button { Text = LocalizedString.Get("Button.OK"), DialogResult = DialogResult.OK };
            ok.SetBounds(315, 95, 75, 25);
            this.Controls.AddRange(new Control[] { this.iconBox, this.messageLabel, ok });
            this.AcceptButton = ok;
        }

        public string Message
        {
            get { return this.messageLabel.Text; }
            set { this.messageLabel.Text = value; }
        }

        public Icon LicenseIcon
        {
            // Null clears the icon.
            set { this.iconBox.Image = value == null ? null : value.ToBitmap(); }
        }
    }
}
