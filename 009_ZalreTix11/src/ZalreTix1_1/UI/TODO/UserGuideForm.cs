namespace ZalreTix1_1.UI.TODO
{
    using Com.EltaNex.Common.Localization;
    using Com.EltaNex.UI;
    using CustomUIControls;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;

    /// <summary>
    /// Downloads the user guide from DownloadUrl to DirectoryPath\FileName, showing the progress.
    /// A failed download raises Error; with AutoClose the form closes once the file is there.
    /// </summary>
    public class UserGuideForm : FlashForm
    {
        private readonly ProgressBar progress = new ProgressBar();
        private readonly Label statusLabel = new Label();
        private WebClient client;

        public event ErrorEventHandler Error;

        public string FileName { get; set; }
        public string DirectoryPath { get; set; }
        public string DownloadUrl { get; set; }
        public bool AutoClose { get; set; }

        public UserGuideForm()
        {
            this.Text = LocalizedString.Get("Title.UserGuide");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimizeBox = this.MaximizeBox = false;
            this.ClientSize = new Size(360, 70);
            this.statusLabel.SetBounds(10, 8, 340, 20);
            this.statusLabel.Text = LocalizedString.Get("Message.Downloading");
            this.progress.SetBounds(10, 35, 340, 20);
            this.Controls.AddRange(new Control[] { this.statusLabel, this.progress });
        }

        public void Start()
        {
            // Creates missing parent folders and does nothing when the folder exists; the file
            // download needs the folder to be there.
            Directory.CreateDirectory(this.DirectoryPath);
            this.client = new WebClient();
            // WebClient raises this on the thread that started the download, so the bar can be set
            // here. ProgressPercentage runs 0 to 100, which is the bar's default range.
            this.client.DownloadProgressChanged += delegate(object sender, DownloadProgressChangedEventArgs e) { this.progress.Value = e.ProgressPercentage; };
            this.client.DownloadFileCompleted += this.client_DownloadFileCompleted;
            this.client.DownloadFileAsync(new Uri(this.DownloadUrl), Path.Combine(this.DirectoryPath, this.FileName));
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // A partial file would be taken for the guide next time.
                try { File.Delete(Path.Combine(this.DirectoryPath, this.FileName)); }
                catch (IOException) { }
                if (this.Error != null)
                    this.Error(this, new ErrorEventArgs(e.Error));
            }
            else if (this.AutoClose && !e.Cancelled)
                this.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A cancelled download ends with Cancelled set, so the completion handler does not
            // call Close a second time on a form that is already closing.
            if (this.client != null && this.client.IsBusy)
                this.client.CancelAsync();
            base.OnFormClosing(e);
        }
    }
}
