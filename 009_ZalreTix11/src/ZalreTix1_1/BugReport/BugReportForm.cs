using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using CustomUIControls;

namespace BugReport
{
    /// <summary>
    /// The bug report the tray menu opens: the user describes the problem; Send keeps the report
    /// (user id, program version, system, description) as a text file in the data folder's
    /// BugReports folder, the one the user sends to support.
    /// </summary>
    public class BugReportForm : FlashForm
    {
        private readonly TextBox descriptionBox = new TextBox();

        public Guid UserId { get; set; }

        /// <summary>
        /// The file the last Send wrote.
        /// </summary>
        public string ReportPath { get; private set; }

        public BugReportForm()
        {
            this.Text = LocalizedString.Get("Menu.BugReport");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 260);
            Label label = new Label { Text = LocalizedString.Get("Label.BugDescription") };
            label.SetBounds(10, 8, 400, 20);
            this.descriptionBox.Multiline = true;
            this.descriptionBox.ScrollBars = ScrollBars.Vertical;
            this.descriptionBox.SetBounds(10, 30, 400, 185);
            Button send = new Button { Text = LocalizedString.Get("Button.Send") };
            send.SetBounds(254, 225, 75, 25);
            send.Click += delegate { this.Send(); this.Close(); };
            Button cancel = new Button { Text = LocalizedString.Get("Button.Cancel"), DialogResult = DialogResult.Cancel };
            cancel.SetBounds(335, 225, 75, 25);
            cancel.Click += delegate { this.Close(); };
            this.Controls.AddRange(new Control[] { label, this.descriptionBox, send, cancel });
            this.CancelButton = cancel;
        }

        public string Description
        {
            get { return this.descriptionBox.Text; }
            set { this.descriptionBox.Text = value; }
        }

        public void Send()
        {
            string dir = Path.Combine(AppConfigManager.UserDataPath ?? Path.GetTempPath(), "BugReports");
            Directory.CreateDirectory(dir);
            this.ReportPath = Path.Combine(dir, string.Format("bug_{0:yyyyMMdd_HHmmss}.txt", DateTime.Now));
            File.WriteAllText(this.ReportPath, string.Format("User: {0}\r\nVersion: {1}\r\nSystem: {2}\r\nDate: {3:u}\r\n\r\n{4}\r\n",
                this.UserId, Application.ProductVersion, Environment.OSVersion, DateTime.Now, this.Description));
        }
    }
}
