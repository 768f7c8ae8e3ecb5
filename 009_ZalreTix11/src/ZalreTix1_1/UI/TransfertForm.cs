using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.UI;
using CustomUIControls;
using SEInterfaces;

namespace ZalreTix1_1.UI
{
    /// <summary>
    /// The transfers in progress (the object space's downloads and uploads), read again every two
    /// seconds while the window is open; one window at a time.
    /// </summary>
    public class TransfertForm : FlashForm
    {
        /// <summary>
        /// Only one window exists at a time. FormClosed sets this back to null, so the next Show
        /// builds a new window.
        /// </summary>
        private static TransfertForm current;
        private readonly IVirtualSpaceService vss;
        private readonly ListView transfers = new ListView();
        private readonly Timer refreshTimer = new Timer();

        private TransfertForm(IVirtualSpaceService vss)
        {
            this.vss = vss;
            this.Text = LocalizedString.Get("Menu.TransfertInProgress");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.ClientSize = new Size(620, 260);
            this.transfers.Dock = DockStyle.Fill;
            this.transfers.View = View.Details;
            foreach (string col in new string[] { "Column.ItemType", "Column.Details", "Column.State", "Column.Progress", "Column.Size", "Column.DownloadSpeed", "Column.UploadSpeed" })
                this.transfers.Columns.Add(LocalizedString.Get(col), col == "Column.Details" ? 220 : 65);
            this.Controls.Add(this.transfers);
            // 2000 ms is the two-second refresh.
            this.refreshTimer.Interval = 2000;
            // A Windows Forms timer ticks on the UI thread, so Fill can touch the list directly.
            this.refreshTimer.Tick += delegate { this.Fill(); };
        }

        public static void Show(IVirtualSpaceService vss, IDocumentService ds)
        {
            if (current == null)
            {
                current = new TransfertForm(vss);
                // The timer is not owned by the form, so it would keep calling Fill after the
                // close unless it is stopped here.
                current.FormClosed += delegate { current.refreshTimer.Stop(); current = null; };
            }
            // Fill runs at once so the list is not empty for the first two seconds.
            current.Fill();
            current.refreshTimer.Start();
            current.Show();
            current.BringToFront();
        }

        private void Fill()
        {
            TransfertState state = this.vss.GetTransfertInfos();
            // The clear and refill cost one repaint, so the list does not flicker on every tick.
            this.transfers.BeginUpdate();
            this.transfers.Items.Clear();
            foreach (TransfertInfo info in state.Downloads)
                this.Add("Label.Download", info);
            foreach (TransfertInfo info in state.Uploads)
                this.Add("Label.Upload", info);
            this.transfers.EndUpdate();
        }

        private void Add(string kind, TransfertInfo info)
        {
            // The percent is rounded to whole units (42.6 shows "43 %") and speeds get one decimal
            // (3.14 shows "3.1").
            this.transfers.Items.Add(new ListViewItem(new string[] {
                LocalizedString.Get(kind), info.ContentId.ToString(), info.State,
                string.Format("{0:0} %", info.PercentComplete), info.Size.ToString(),
                string.Format("{0:0.0}", info.DownloadSpeed), string.Format("{0:0.0}", info.UploadSpeed) }));
        }
    }
}
