using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using SEInterfaces;
using ZalreTix.Client.Windows;
using ZalreTix.Remote.Server;

namespace ZalreTix.Forms.Transfert
{
    /// <summary>
    /// The transfers in progress as the server's transfer service reports them (as the desktop's
    /// UI.TransfertForm over its object space), read again every two seconds while the window is
    /// open; one window at a time.
    /// </summary>
    public class TransfertForm : FlashableWindow
    {
        private static TransfertForm current;
        private readonly IXFileTransfertService fts;
        private readonly ListView transfers = new ListView { Dock = DockStyle.Fill, View = View.Details };
        private readonly Timer refreshTimer = new Timer { Interval = 2000 };

        private TransfertForm(IXFileTransfertService fts)
        {
            this.fts = fts;
            Text = LocalizedString.Get("Menu.TransfertInProgress");
            Icon = ImageHelper.GetIcon("image.LogoSE");
            ClientSize = new Size(620, 260);
            foreach (string col in new[] { "Column.ItemType", "Column.Details", "Column.State", "Column.Progress", "Column.Size", "Column.DownloadSpeed", "Column.UploadSpeed" })
                transfers.Columns.Add(LocalizedString.Get(col), col == "Column.Details" ? 220 : 65);
            Controls.Add(transfers);
            refreshTimer.Tick += delegate { Fill(); };
        }

        /// <summary>
        /// Opens the window or brings it back. The document service is the one the transfers' contents belong to.
        /// </summary>
        public static void Show(IXFileTransfertService fts, IXDocumentService ds)
        {
            if (current == null)
            {
                current = new TransfertForm(fts);
                current.FormClosed += delegate { current.refreshTimer.Stop(); current = null; };
            }
            current.Fill();
            current.refreshTimer.Start();
            current.Show();
            current.BringToFront();
        }

        private void Fill()
        {
            TransfertState state = fts.GetTransfertInfos();
            transfers.BeginUpdate();
            transfers.Items.Clear();
            foreach (TransfertInfo info in state.Downloads)
                Add("Label.Download", info);
            foreach (TransfertInfo info in state.Uploads)
                Add("Label.Upload", info);
            transfers.EndUpdate();
        }

        private void Add(string kind, TransfertInfo info)
        {
            transfers.Items.Add(new ListViewItem(new[] {
                LocalizedString.Get(kind), info.ContentId.ToString(), info.State,
                string.Format("{0:0} %", info.PercentComplete), info.Size.ToString(),
                string.Format("{0:0.0}", info.DownloadSpeed), string.Format("{0:0.0}", info.UploadSpeed) }));
        }
    }
}
