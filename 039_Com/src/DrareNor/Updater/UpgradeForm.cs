/*
 * Runs an upgrade from a dialog: after the license dialog is accepted, the updater object is asked
 * for an available upgrade, each package in the chain is downloaded and applied, and then the
 * application executable is started. The click handler runs on the UI thread. Download events lead
 * to startUpdate, which runs UpgradeTask on a new thread, and UpgradeTask either starts the next
 * package's download or finishes. m_currentStep, set by InitProgressBar, decides whether download
 * percentages or updater steps move the progress bar. The form can only be closed after m_canClose
 * is set, which CloseForm and the buy button do.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Updater;
using Com.DrareNor.Updater;
using Com.DrareNor.Updater.Model;

namespace Com.DrareNor.Updater
{
    public class UpgradeForm : Form
    {
        /// <summary>
        /// Encoded config file name.
        /// </summary>
        private byte[] dlsc = new byte[] { 0x45, 0x44, 0x6F, 0x63, 0x53, 0x79, 0x6E, 0x63, 0x2E, 0x64, 0x6C, 0x73, 0x63 };
        private readonly byte[] keyB = new byte[] { 0x74, 0x62, 0x5F, 0x63, 0x6F, 0x6E, 0x66, 0x69, 0x67 };
        private readonly byte[] regPath = new byte[] { 0x53, 0x4F, 0x46, 0x54, 0x57, 0x41,
                                                       0x52, 0x45, 0x5C, 0x53, 0x45 };

        private const string UPGRADE_URL = "http://www.drarenor.example/updates/upgrade2pro.php";
        
        /// <summary>
        /// The updater that checks versions and installs; the constructor subscribes to its step
        /// and log events and makes this form its message owner.
        /// </summary>
        private readonly TallaVik m_upd;
        /// <summary>
        /// Local path of the downloaded package in the Internet cache folder; startUpdate hands it
        /// to the updater.
        /// </summary>
        private String m_upd_path = null;
        /// <summary>
        /// Changed only by InitProgressBar; the download and step handlers compare against it so
        /// that each phase moves the bar on its own scale.
        /// </summary>
        private UpdateSteps m_currentStep = UpdateSteps.None;
        /// <summary>
        /// Until this is set, OnClosing cancels every close attempt.
        /// </summary>
        private bool m_canClose = false;

        private Button closeBtn;
        private ProgressBar progressBar;
        private SplitContainer splitContainer1;
        private Label lblCurrentTask;
        private Label lblUpgrade;
        private Button upgradeBtn;
        private Downloader downloader;
        private Button buyBtn;
        private IContainer components = null;

        public UpgradeForm(TallaVik upd)
        {
            InitializeComponent();
            // The label is measured before and after localization and the form grows by the
            // difference; for example, 35 growing to 61 pixels adds 26 to the form's height. The
            // form never shrinks here.
            Size fmtd = this.MesureMessage(lblUpgrade.Text);
            LocalizedString.LocalizeComponents(this);
            Size rfmtd = this.MesureMessage(lblUpgrade.Text);
            if (rfmtd.Height > fmtd.Height) this.Height = this.Height + rfmtd.Height - fmtd.Height;

            m_upd = upd;
            // Both handlers check InvokeRequired, so the updater may raise them from the worker
            // thread that runs UpgradeTask.
            m_upd.NextStep += m_bu_NextStep;
            m_upd.LogWrite += m_bu_LogWrite;
            m_upd.OwnerForm = this;
            splitContainer1.TabStop = false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing from the title bar or system menu shows a hint and is cancelled; only paths
            // that set m_canClose first can close the form.
            if (!m_canClose)
            {
                MessageBox.Show(LocalizedString.Get("Message.ClickCloseButton"),
                    LocalizedString.Get("AskFor.CheckInConfirm"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void CloseForm()
        {
            // UpgradeTask calls this from its worker thread, so the call is re-posted to the UI
            // thread and only there is the flag set and Close called.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)CloseForm);
                return;
            }

            m_canClose = true;
            Close();
        }

        private void m_bu_LogWrite(string text)
        {
            MethodInvoker mi = null;
            if (IsDisposed) return;
            if (lblCurrentTask.InvokeRequired)
            {
                try
                {
                    if (null == mi) mi = delegate { m_bu_LogWrite(text); };
                    // The whole call is re-posted to the UI thread; a failure to post, for example
                    // after the handle is gone, is only written to the console.
                    BeginInvoke(mi);
                }
                catch (Exception e)
                {
                    Console.WriteLine("- {0}", e);
                }
            }
            else
            {
                // Texts of two characters or fewer leave the label unchanged; otherwise
                // backslashes are doubled, CR LF pairs are removed and tabs become two spaces.
                if (text.Length > 2) lblCurrentTask.Text = text.Replace("\\", "\\\\").
                                       Replace("\r\n", "").Replace("\t", "  ");
            }
        }

        private void m_bu_NextStep()
        {
            // Each updater step moves the bar by one, but only during the Update phase set by
            // startUpdate.
            if (m_currentStep == UpdateSteps.Update)
                nextStep(1, -1, m_currentStep);
        }

        private void nextStep(int n, int totalBytes, UpdateSteps step)
        {
            MethodInvoker mi = null;
            if (IsDisposed) return;
            if (progressBar.InvokeRequired)
            {
                try
                {
                    if (null == mi) mi = delegate { nextStep(n, totalBytes, step); };
                    progressBar.BeginInvoke(mi);
                }
                catch (Exception e)
                {
                    Console.WriteLine("- {0}", e);
                }
            }
            else
            {
                lock (progressBar)
                {
                    // When n is 1, the bar moves one step. Otherwise n is a target value and the
                    // bar steps from its current value up to n; for example, at 40 with n = 45 it
                    // takes five steps. A target at or below the current value does nothing.
                    if (n == 1)
                    {
                        progressBar.PerformStep();
                    }
                    else
                    {
                        for (int i = progressBar.Value; i < n; ++i)
                        {
                            //in order to display ProgressBar correctly
                            Thread.Sleep(1);
                            progressBar.PerformStep();
                        }
                    }
                }
                Console.Out.WriteLine(" Progress: {0}/{1}", progressBar.Value, progressBar.Maximum);
            }
        }
        
        /// <summary>
        /// Derives the local package path from the URL, resets the bar to 0–100 for the download
        /// phase and starts the download with infos as state; that state comes back to
        /// downloader_DownloadCompleted.
        /// </summary>
        private void DownloadAndUpgrade(UpdateInfo infos)
        {
            string src = infos.URL;
            // The file name is the text after the last '/', so '.../a/pkg.zip' gives 'pkg.zip'; a
            // URL without '/' is used whole.
            m_upd_path = src.Substring(src.LastIndexOf('/') + 1);
            m_upd_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), m_upd_path);

            //** Initializing Progress bar
            InitProgressBar(0, 100, UpdateSteps.Download);

            //** display a Start Message.
            m_bu_LogWrite(LocalizedString.Get("Message.StartDownload"));

            //** Downloading ...
            downloader.Download(src, m_upd_path, true, true, infos);
        }

        /// <summary>
        /// Enables or disables both buttons together and shows the wait cursor while they are
        /// disabled; from another thread it only posts the change and returns before it happens.
        /// </summary>
        public void ChangeCloseState(bool enable)
        {
            MethodInvoker mi = null;
            if (closeBtn.InvokeRequired)
            {
                if (null == mi) mi = delegate { ChangeCloseState(enable); };
                closeBtn.BeginInvoke(mi);
            }
            else
            {
                closeBtn.Enabled = enable;
                upgradeBtn.Enabled = enable;
                this.UseWaitCursor = !enable;
            }
        }
        
        private void UpgradeForm_Load(object sender, EventArgs e)
        {
        }
        
        private void UpgradeBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // The buttons stay disabled for the whole check; every early return and the catch
                // block re-enable them.
                ChangeCloseState(false);
                Thread.Sleep(10);
                LicenseForm dlg = new LicenseForm();
                // A declined license ends the click and leaves the form usable again.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    ChangeCloseState(true);
                    return;
                }

                UpdateInfo ui = null;
                // A null result means no upgrade was found, and the user sees an error box.
                ui = m_upd.HasNewVersionAvailable(UPGRADE_URL);
                if (null == ui)
                {
                    MessageBox.Show(LocalizedString.Get("Error.CannotUpgrade"),
                        LocalizedString.Get("se_alert"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ChangeCloseState(true);
                    return;
                }

                if (m_upd.CurrentUpdateInfo.URL.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The chain starts at the deepest first dependency, which GetFirstUpdateInfo
                    // also flags as the first update.
                    DownloadAndUpgrade(m_upd.CurrentUpdateInfo.GetFirstUpdateInfo());
                }
            }
                //** Manage exceptions...
            catch (Exception ex)
            {
                // WebExceptions are mapped to messages in this order: proxy authentication, then
                // name resolution or 503, then 401, then proxy or cache refusal. Anything else,
                // and every non-web exception, logs the generic error together with the exception.
                WebException we = ex as WebException;
                if (we != null)
                {
                    HttpWebResponse resp = we.Response as HttpWebResponse;
                    if (we.Status == WebExceptionStatus.ProtocolError && resp != null
                        && resp.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        m_bu_LogWrite(LocalizedString.Get("Error.InvalidProxyAuth"));
                    }
                    else if (we.Status == WebExceptionStatus.NameResolutionFailure ||
                             resp != null && resp.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        m_bu_LogWrite(LocalizedString.Get("Error.ServerDetection"));
                    }
                    else if (resp != null && resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // m_upd_path is passed as an argument to the message; it is null unless a
                        // download was started earlier on this form.
                        m_bu_LogWrite(LocalizedString.Get("Error.InvalidServerAuth",m_upd_path));
                    }
                    else if (we.Status == WebExceptionStatus.RequestProhibitedByProxy ||
                             we.Status == WebExceptionStatus.RequestProhibitedByCachePolicy)
                    {
                        m_bu_LogWrite(LocalizedString.Get("Error.RequestProhibitedByProxy"));
                    }
                    else
                    {
                        m_bu_LogWrite(LocalizedString.Get("Error.Look4Version", ex) + "\r\n");

                    }
                }
                else
                {
                    m_bu_LogWrite(LocalizedString.Get("Error.Look4Version", ex) + "\r\n");
                }
                ChangeCloseState(true);
            }
        }

        /// <summary>
        /// Uses the blocking Invoke rather than BeginInvoke, so the phase and range are in place
        /// before the caller goes on and before the first progress event arrives.
        /// </summary>
        private void InitProgressBar(int init, int max, UpdateSteps step)
        {
            MethodInvoker mi = null;
            if (progressBar.InvokeRequired)
            {
                if (null == mi) mi = delegate { InitProgressBar(init, max, step); };
                progressBar.Invoke(mi);
            }
            else
            {
                // Setting the phase here is what switches the bar between download percentages and
                // updater steps.
                m_currentStep = step;
                progressBar.Maximum = max;
                progressBar.Minimum = 0;
                progressBar.Step = 1;
                progressBar.Value = init;
            }
        }

        private void startUpdate(UpdateInfo ui)
        {
            if (m_upd == null) return;

            m_upd.UpdateFilePath = m_upd_path;

            // The bar's maximum is the updater's step estimate, and each step is raised through
            // NextStep.
            InitProgressBar(0, m_upd.EstimateStepCount(), UpdateSteps.Update);

            // The install runs on a new thread so the UI keeps painting and processing marshalled
            // calls.
            Thread currentThread = new Thread(UpgradeTask);
            currentThread.Start(ui);
        }

        /// <summary>
        /// The upgrade task.
        /// </summary>
        /// <param name="p"></param>
        private void UpgradeTask(Object p)
        {
            UpdateInfo ui = p as UpdateInfo;
            try
            {
                // A missing UpdateInfo goes to the catch below and is reported as a failed
                // upgrade.
                if (ui == null) throw new ArgumentNullException("Upgrade Info");

                // When Update returns false, the form closes without the version numbers being
                // touched.
                bool wasUpdated = m_upd.Update(ui);
                if (!wasUpdated)
                {
                    CloseForm();
                    return;
                }

                // If another update follows in the chain, its download starts and this thread
                // ends; that download's completion starts a new thread for it.
                UpdateInfo ui1 = ui.GetNextUpdateInfo();
                if (null != ui1)
                {
                    DownloadAndUpgrade(ui1);
                    return;
                }

                //** remove the config file if it exists
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The file to delete is named by the ASCII bytes in dlsc and lives in this folder
                // under common application data; any error while deleting is ignored.
                path = Path.Combine(path, "DrareNor");
                if (Directory.Exists(path))
                {
                    try
                    {
                        File.Delete(Path.Combine(path, Encoding.ASCII.GetString(dlsc)));
                    }
                    catch { }
                }

                m_bu_LogWrite(LocalizedString.Get("Message.UpgradeDone"));
                // On this worker thread the box is shown through the owner form's Invoke, so the
                // thread waits until the user closes it.
                displayMessage(LocalizedString.Get("Message.UpgradeDone"), "Title.MessageBox.Info", MessageBoxButtons.OK,
                           MessageBoxIcon.Information);

                m_bu_LogWrite(LocalizedString.Get("Message.StartApplication", "ZalreTix"));
                // OldVersion is recorded and saved before launching. CurrentVersion becomes the
                // new version only after StartApp returns, so a missing executable leaves it
                // unchanged and lands in the catch.
                m_upd.OldVersion = m_upd.CurrentVersion;
                m_upd.Save();

                StartApp();

                // The windows will be closed.
                if (!IsDisposed)
                {
                    ChangeCloseState(true);
                    //** change the current version number.
                    m_upd.CurrentVersion = ui.NewVersion;
                    m_upd.Save();
                    
                    // After a one-second pause the form is closed on the UI thread, unless it was
                    // disposed in the meantime.
                    Thread.Sleep(1000);
                    if (IsDisposed) return;
                    if (InvokeRequired)
                    {
                        MethodInvoker mi = delegate 
                        {
                            upgradeBtn.Enabled = false;
                            CloseForm();
                        };
                        Invoke(mi);
                    }
                    else
                    {
                        upgradeBtn.Enabled = false;
                        CloseForm();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves the form open, shows the exception and re-enables the
                // buttons.
                m_bu_LogWrite(LocalizedString.Get("Message.UpgradeFailed") + string.Format(": {0}", ex));
                ChangeCloseState(true);
            }
        }

        /// <summary>
        /// msg and caption are treated as localization keys. From another thread, the call is
        /// re-run on the owner form through Invoke, and its result is copied back through the
        /// captured variable.
        /// </summary>
        private DialogResult displayMessage(string msg, string caption, MessageBoxButtons btns, MessageBoxIcon typ)
        {
            if (m_upd.OwnerForm != null && m_upd.OwnerForm.InvokeRequired)
            {
                DialogResult dr = DialogResult.None;
                m_upd.OwnerForm.Invoke((MethodInvoker) delegate { dr = displayMessage(msg, caption, btns, typ); });
                return dr;
            }
            return MessageBox.Show(m_upd.OwnerForm, LocalizedString.Get(msg), LocalizedString.Get(caption), btns, typ);
        }
        
        /// <summary>
        /// Starts the executable that sits next to this assembly, with no arguments and its own
        /// folder as working directory, and does not wait for it.
        /// </summary>
        private static void StartApp()
        {
            string startDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string exeFilename = "ZalreTix.exe";
            string exeFullPath = Path.Combine(startDirectory, exeFilename);
            
            // Thrown to the caller, UpgradeTask, which reports it as a failed upgrade.
            if (!File.Exists(exeFullPath)) throw new InvalidOperationException("exe_file_not_found");
            
            var startInfo = new System.Diagnostics.ProcessStartInfo(exeFullPath, null);
            startInfo.WorkingDirectory = Path.GetDirectoryName(exeFullPath);
            startInfo.CreateNoWindow = true;
            var process = new System.Diagnostics.Process { StartInfo = startInfo };
            process.Start();
        }

        /// <summary>
        /// see http://support.microsoft.com/kb/841849/en-us
        /// </summary>
        /// <param name="msg">message for meture</param>
        /// <returns> Size which the lblUpgrade need </returns>
        private Size MesureMessage(string msg)
        {
            // Starts from the label's current size. The width becomes the widest line if that is
            // wider, and each line's rounded-up height is added; for example, a height of 35 plus
            // two 14-pixel lines gives 63.
            Size size = new Size(lblUpgrade.Width, lblUpgrade.Height);
            using (Graphics g = lblUpgrade.CreateGraphics())
            {
                string[] st = msg.Split('\n');
                foreach (string i in st)
                {
                    SizeF sizef = g.MeasureString(i, lblUpgrade.Font);
                    if (sizef.Width > size.Width) size.Width = (int)Math.Ceiling(sizef.Width);
                    size.Height += (int)Math.Ceiling(sizef.Height);
                }
            }
            return size;
        }
        #region Donwload
        /// <summary>
        /// state is the UpdateInfo given to Download; the package path used later is m_upd_path,
        /// not filePath.
        /// </summary>
        public void downloader_DownloadCompleted(string filePath, object state)
        {
            UpdateInfo ui = state as UpdateInfo;
            try
            {
                m_bu_LogWrite(LocalizedString.Get("Message.StartUpgrade"));
                startUpdate(ui);
            }
            catch (Exception ex)
            {
                m_bu_LogWrite(LocalizedString.Get("Error.StartUpgrade") +": " + string.Format("{0}", ex));
                ChangeCloseState(true);
            }
        }

        private void downloader_DownloadStatus(int percentComplete, int bytesTransferred, int totalBytes)
        {
            // Download percentages serve as target values on the 0–100 bar only while the Download
            // phase is active.
            if (m_currentStep == UpdateSteps.Download)
                nextStep(percentComplete, totalBytes, m_currentStep);
        }

        private void downloader_DownloadFailed(string filePath, object state, Exception ex)
        {
            // Access errors get their own message and any other failure is logged with the
            // exception; the buttons are re-enabled either way.
            if (ex is UnauthorizedAccessException)
            {
                m_bu_LogWrite(LocalizedString.Get("Error.NotAuthorized"));
            }
            else
            {
                m_bu_LogWrite(LocalizedString.Get("Error.Download") + ": " + string.Format("{0}", ex));
            }
            ChangeCloseState(true);
        }
        #endregion
        /// <summary>
        /// Opens the purchase address from the localized string URL_BUY when it parses as a
        /// well-formed absolute URI, then always closes the form, even after an error.
        /// </summary>
        private void buyBtn_Click(object sender, EventArgs e)
        {
            Cursor orgCur = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                string tpl = LocalizedString.Get("URL_BUY");
                if(!String.IsNullOrEmpty(tpl)) {
                    // An invalid or relative string throws here and is shown through
                    // displayMessage, which looks up ex.Message as a key.
                    Uri uri = new Uri(tpl);
                    if (uri.IsWellFormedOriginalString()) {
                        System.Diagnostics.Process.Start(uri.OriginalString);
                    }
                }
            }
            catch (Exception ex)
            {
                displayMessage(ex.Message, "Title.MessageBox.Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = orgCur;
                m_canClose = true;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Control texts are localization keys that LocalizeComponents replaces
        /// in the constructor, and the downloader's three events are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UpgradeForm));
            this.closeBtn = new Button();
            this.progressBar = new ProgressBar();
            this.splitContainer1 = new SplitContainer();
            this.lblUpgrade = new Label();
            this.buyBtn = new Button();
            this.upgradeBtn = new Button();
            this.lblCurrentTask = new Label();
            this.downloader = new Downloader(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.closeBtn.Location = new Point(412, 65);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new Size(132, 23);
            this.closeBtn.TabIndex = 4;
            this.closeBtn.Text = "Button.Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new EventHandler(this.closeBtn_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Location = new Point(12, 27);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(532, 23);
            this.progressBar.TabIndex = 5;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.lblUpgrade);
            this.splitContainer1.Panel2.Controls.Add(this.buyBtn);
            this.splitContainer1.Panel2.Controls.Add(this.upgradeBtn);
            this.splitContainer1.Panel2.Controls.Add(this.lblCurrentTask);
            this.splitContainer1.Panel2.Controls.Add(this.progressBar);
            this.splitContainer1.Panel2.Controls.Add(this.closeBtn);
            this.splitContainer1.Size = new Size(556, 146);
            this.splitContainer1.SplitterDistance = 35;
            this.splitContainer1.TabIndex = 6;
            // 
            // lblUpgrade
            // 
            this.lblUpgrade.Dock = DockStyle.Fill;
            this.lblUpgrade.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblUpgrade.Location = new Point(0, 0);
            this.lblUpgrade.Name = "lblUpgrade";
            this.lblUpgrade.Padding = new Padding(10, 10, 10, 0);
            this.lblUpgrade.Size = new Size(556, 35);
            this.lblUpgrade.TabIndex = 0;
            this.lblUpgrade.Text = "Message.Upgrade";
            // 
            // buyBtn
            // 
            this.buyBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buyBtn.Location = new Point(12, 65);
            this.buyBtn.Name = "buyBtn";
            this.buyBtn.Size = new Size(167, 23);
            this.buyBtn.TabIndex = 8;
            this.buyBtn.Text = "Button.Buy";
            this.buyBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buyBtn.UseVisualStyleBackColor = true;
            this.buyBtn.Click += new EventHandler(this.buyBtn_Click);
            // 
            // upgradeBtn
            // 
            this.upgradeBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.upgradeBtn.Location = new Point(185, 65);
            this.upgradeBtn.Name = "upgradeBtn";
            this.upgradeBtn.Size = new Size(221, 23);
            this.upgradeBtn.TabIndex = 7;
            this.upgradeBtn.Text = "Button.Upgrade";
            this.upgradeBtn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.upgradeBtn.UseVisualStyleBackColor = true;
            this.upgradeBtn.Click += new EventHandler(this.UpgradeBtn_Click);
            // 
            // lblCurrentTask
            // 
            this.lblCurrentTask.AutoEllipsis = true;
            this.lblCurrentTask.Location = new Point(12, 8);
            this.lblCurrentTask.Name = "lblCurrentTask";
            this.lblCurrentTask.Size = new Size(532, 16);
            this.lblCurrentTask.TabIndex = 6;
            // 
            // downloader
            // 
            this.downloader.SynchronizingObject = this;
            this.downloader.DownloadFailed += new Downloader.DownloadFailedDelegate(this.downloader_DownloadFailed);
            this.downloader.DownloadCompleted += new Downloader.DownloadCompletedDelegate(this.downloader_DownloadCompleted);
            this.downloader.DownloadStatus += new Downloader.DownloadStatusDelegate(this.downloader_DownloadStatus);
            // 
            // UpgradeForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new Size(556, 146);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeForm";
            this.Text = "Title.Upgrade";
            this.Load += new EventHandler(this.UpgradeForm_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
