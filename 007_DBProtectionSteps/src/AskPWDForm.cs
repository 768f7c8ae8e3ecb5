using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;

namespace DBProtection.Steps
{
    /// <summary>
    /// Asks the database password: a message (a localized key), a masked text box, OK and Cancel.
    /// </summary>
    class AskPWDForm : Form
    {
        private readonly Label message = new Label();
        private readonly TextBox password = new TextBox();

        public AskPWDForm()
        {
            Text = LocalizedString.Get("Message.DBPassword.Title");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(320, 110);

            message.SetBounds(10, 10, 300, 30);
            password.SetBounds(10, 45, 300, 20);
            // The typed text is masked with the system's password character.
            password.UseSystemPasswordChar = true;

            Button ok = new Button { Text = LocalizedString.Get("Button.OK"), DialogResult = DialogResult.OK };
            ok.SetBounds(150, 75, 75, 25);
            Button cancel = new Button { Text = LocalizedString.Get("Button.Cancel"), DialogResult = DialogResult.Cancel };
            cancel.SetBounds(235, 75, 75, 25);

            Controls.AddRange(new Control[] { message, password, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The key of the message shown above the password box.</summary>
        public string Message
        {
            get { return message.Text; }
            // The setter localizes the key, so the getter returns the translated text, not the
            // key.
            set { message.Text = LocalizedString.Get(value); }
        }

        public string Password
        {
            // This is the raw text, empty when nothing was typed. Check the dialog's result before
            // using it.
            get { return password.Text; }
        }
    }
}
