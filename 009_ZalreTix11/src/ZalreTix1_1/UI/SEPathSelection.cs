/*
 * Lets the user choose a working folder, either by typing it or through a folder browser, and
 * re-checks it on every text change. An empty or illegal path disables both action buttons. A
 * relative path is rewritten as a full one and checked again. A rooted path is offered to
 * AfterChange subscribers, who set Cancel to report an existing configuration there; that enables
 * retryBtn instead of newBtn. Otherwise an existing drive root or non-empty folder is rejected.
 * Alerts stay silent until the form from Embed has loaded.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using CustomUIControls;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using System.IO;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Network;

namespace ZalreTix1_1.UI
{
    public partial class SEPathSelection : System.Windows.Forms.UserControl, SEInterfaces.MsgBox.NewUI.IUIEmbedable
    {
        #region members

        public event CancelEventHandler AfterChange;
        public event EventHandler NewDB;

        /// <summary>
        /// Stays true until f_Load runs, and that handler is only attached by Embed. Paths set
        /// before the host form loads are checked without showing alerts.
        /// </summary>
        private bool isLoading = true;
        private int n_tries = 3;
        #endregion

        #region properties

        /// <summary>
        /// Setting a different value raises TextChanged, so assigning a path runs the full
        /// validation.
        /// </summary>
        public string SEPath
        {
            get { return folderPathTB.Text; }
            set { folderPathTB.Text = value; }
        }
        #endregion

        #region ctor

        public SEPathSelection()
        {
            InitializeComponent();
            profileLbl.Text = "";
            // Starts disabled; only a rooted path that a subscriber cancels can enable it.
            retryBtn.Enabled = false;

            if (AppConfigManager.IsFirstStart)
            {
                label1.Text = LocalizedString.Get("Label.Installer.ChooseSEDir");
                Text = LocalizedString.Get("Label.WorkingDir");
            }

            ImageHelper.SetImageToButton(retryBtn, ZalteVanImageIndex.Valid, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(cancelBtn, ZalteVanImageIndex.Stop, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(newBtn, ZalteVanImageIndex.PrinterSetup, ContentAlignment.MiddleLeft);

            LocalizedString.LocalizeComponents(this);
        }
        #endregion ctor

        /// <summary>
        /// Up to three attempts are made. Each of the first two failures shows an error and reopens
        /// the dialog; the third rethrows out of the click handler.
        /// </summary>
        private void modifyBtn_Click(object sender, System.EventArgs e)
        {
            string folderPath = string.Empty;

            n_tries = 3;
            while (n_tries > 0)
            {
                try
                {
                    folderPath = SelectFolder();
                    // Ends the loop after any attempt that does not throw, including one the user
                    // cancelled.
                    n_tries = 0;
                }
                catch (Exception ex)
                {
                    n_tries--;
                    if (n_tries == 0)
                        throw;

                    MessageBoxHelper.Get().ShowError(LocalizedString.Get("Error.SystemError", ex.Message));
                }
            }


            // A cancelled dialog yields an empty string, which keeps the path already set.
            if (folderPath.Length > 0)
                SEPath = folderPath;
        }

        /// <summary>
        /// Opens a folder selection dialog.
        /// </summary>
        /// <returns></returns>
        private string SelectFolder()
        {
            string path = string.Empty;

            FolderBrowserDialog folderDlg = new FolderBrowserDialog();

            folderDlg.Description = string.Empty;
            folderDlg.ShowNewFolderButton = true;
            folderDlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // The dialog opens on the current path, so re-browsing starts where the user left off.
            folderDlg.SelectedPath = SEPath;

            DialogResult result = folderDlg.ShowDialog();

            if (result == DialogResult.OK)
            {
                path = folderDlg.SelectedPath;
            }

            return path;
        }

        private void folderPathTB_TextChanged(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(folderPathTB.Text) ||
                !FileHelper.IsLegalPath(folderPathTB.Text))
            {
                // An empty box disables the buttons silently; only a non-empty illegal path raises
                // an alert, and only after loading.
                if (!isLoading && !string.IsNullOrEmpty(folderPathTB.Text))
                {
                    ParentForm.TopMost = false;
                    MessageBoxHelper.Get().ShowAlert(this.Handle, "Message.IllegalSEPath", folderPathTB.Text);
                }
                retryBtn.Enabled = false;
                newBtn.Enabled = false;
                return;
            }

            // Relative text is resolved against the process's current directory. The assignment
            // re-raises this handler with the full path, so this pass returns to avoid checking
            // twice.
            if (!Path.IsPathRooted(folderPathTB.Text))
            {
                folderPathTB.Text = Path.GetFullPath(folderPathTB.Text);
                return;
            }

            CancelEventArgs e2 = new CancelEventArgs();

            if (AfterChange != null)
                AfterChange(folderPathTB.Text, e2);

            // Rejects the path when no subscriber cancelled, the folder exists, and it is either
            // its own drive root (compared case-insensitively) or holds any file or subfolder. For
            // example "C:\" matches its root and is refused. A folder that does not exist yet
            // passes, and newBtn is enabled.
            if (!e2.Cancel &&
                Directory.Exists(folderPathTB.Text) &&
                (string.Compare(Directory.GetDirectoryRoot(folderPathTB.Text),
                                                             folderPathTB.Text, true) == 0
                 || Directory.GetFiles(folderPathTB.Text).Length > 0
                 || Directory.GetDirectories(folderPathTB.Text).Length > 0))
            {
                if (!isLoading)
                {
                    ParentForm.TopMost = false;
                    MessageBoxHelper.Get().ShowAlert(this.Handle, "Message.IllegalSEPath", folderPathTB.Text);
                }
                retryBtn.Enabled = false;
                newBtn.Enabled = false;
                return;
            }

            // A cancelled change means a configuration was found, so "use this" replaces create.
            retryBtn.Enabled = e2.Cancel;
            newBtn.Enabled = !e2.Cancel;

            if (e2.Cancel)
                profileLbl.Text = LocalizedString.Get("Message.Conf.Found");
            else
                profileLbl.Text = string.Empty;

        }

        public Form Embed()
        {
            Form form = UIManager.EmbedUserControl(this, "Title.SEPathSelection");

            if (!(form is SkinnableForm))
            {
                form.FormBorderStyle = FormBorderStyle.FixedSingle;
            }
            form.MinimizeBox = form.MaximizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            // Clears isLoading once the host form loads, which turns on the alerts.
            form.Load += new EventHandler(f_Load);

            return form;
        }

        private void f_Load(object sender, EventArgs e)
        {
            isLoading = false;
        }

        /// <summary>
        /// The designer gives this button DialogResult.OK, so a click closes the hosting dialog
        /// with OK.
        /// </summary>
        private void newBtn_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The designer gives this button DialogResult.Retry, which closes the hosting dialog with
        /// that result.
        /// </summary>
        private void retryBtn_Click(object sender, EventArgs e)
        {

        }
    }
}
