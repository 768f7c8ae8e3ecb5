using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.UI;
using CustomUIControls;

namespace ZalreTix1_1.UI
{
    /// <summary>
    /// The indexing notices of the session (document, message, date), in one window that shows
    /// when a notice comes; closed by the user it only hides, keeping the list.
    /// </summary>
    public class IndexNotifyForm : FlashForm
    {
        /// <summary>
        /// There is one window for the whole process, made again only once it is disposed.
        /// </summary>
        private static IndexNotifyForm instance;
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        private IndexNotifyForm()
        {
            this.Text = LocalizedString.Get("Title.IndexErrors");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.ClientSize = new Size(520, 260);
            this.list.Columns.Add(LocalizedString.Get("Column.Date"), 120);
            this.list.Columns.Add(LocalizedString.Get("Column.Msg"), 250);
            this.list.Columns.Add(LocalizedString.Get("Column.Name"), 140);
            this.Controls.Add(this.list);
            this.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // Only a close by the user is turned into hiding. Other reasons, such as the
                // program ending, close the window.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    this.Hide();
                }
            };
        }

        /// <summary>
        /// Returns the same window and its list until it is disposed, then a new, empty one.
        /// </summary>
        public static IndexNotifyForm Get()
        {
            if (instance == null || instance.IsDisposed)
                instance = new IndexNotifyForm();
            return instance;
        }

        public void AddMessage(DateTime date, string message, IFSObject obj)
        {
            // The message is a localization key. With no object, the name column stays empty.
            this.list.Items.Add(new ListViewItem(new string[] { date.ToString(), LocalizedString.Get(message), obj == null ? string.Empty : obj.SEFullPath }));
            // Every notice brings the hidden window back.
            if (!this.Visible)
                this.Show();
        }
    }
}
