/*
 * Drives a one-window upgrade to the professional version. The Upgrade button shows a license
 * dialog and asks the updater whether an upgrade exists; if one does, the first package is
 * downloaded to the Internet cache. When a download completes, the updater applies that package on
 * a worker thread, and a package that names a next one starts another download, so packages are
 * applied one after another. The one progress bar serves both phases, and m_currentStep decides
 * whether download percentages or updater step events move it. Most UI updates are marshalled to
 * the form's thread because updater and downloader callbacks can arrive from other threads.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using Com.DrareNor.Updater;
using Com.DrareNor.Updater.Forms;
using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;

using Com.EltaNex.Common.Localization;
using Microsoft.Win32;

namespace Com.DrareNor.Updater.Forms
{
	/// <summary>
	/// Form that upgrades the application to the professional version.
	/// </summary>
	public class UpgradeForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Passed to HasNewVersionAvailable when Upgrade is clicked; a null result there means no
        /// upgrade is offered.
        /// </summary>
        private const string UPGRADE_URL = @"http://updates.example/updates/v2/upgrade2pro.php";
        /// <summary>
        /// Shared with the worker thread: the constructor subscribes to its step and log events and
        /// makes this form the owner used by displayMessage.
        /// </summary>
        private readonly ZalreTixUpdater m_upd;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label lblCurrentTask;
        private System.Windows.Forms.Label lblUpgrade;
        private System.Windows.Forms.Button upgradeBtn;
        /// <summary>
        /// Reports status, completion and failure through handlers wired in InitializeComponent,
        /// with this form as SynchronizingObject.
        /// </summary>
        private Downloader downloader;
        private System.Windows.Forms.Button buyBtn;

        /// <summary>
        /// ASCII bytes of a file name that is deleted from the common application data DrareNor
        /// folder after the last package is applied.
        /// </summary>
        private readonly byte[] dlsc = new byte[] { 0x45, 0x44, 0x6f, 0x63, 0x53, 0x79, 0x6e, 0x63, 0x2e, 0x64, 0x6c, 0x73, 0x63 };
 
        /// <summary>
        /// Target of the current download: the URL's last path segment inside the Internet cache
        /// folder, later handed to the updater as UpdateFilePath.
        /// </summary>
        private string m_upd_path = null;
        /// <summary>
        /// Phase that owns the progress bar, set only in InitProgressBar, so download-status and
        /// step events ignore each other.
        /// </summary>
        private UpdateSteps m_currentStep = UpdateSteps.None;
        /// <summary>
        /// Set just before an intended Close so OnClosing lets the window go.
        /// </summary>
        private bool m_canClose = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        public UpgradeForm(ZalreTixUpdater upd)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Measures the designer key text and then the localized text, growing the form only by
            // the extra height; e.g. 60 px before and 86 px after adds 26 px.
            Size size1 = MesureMessage(lblUpgrade.Text);
            LocalizedString.LocalizeComponents(this);
            Size size2 = MesureMessage(lblUpgrade.Text);
            if (size2.Height > size1.Height)
                this.Height = this.Height + size2.Height - size1.Height;

            m_upd = upd;
            // NextStep and LogWrite can fire on the worker thread, so both handlers marshal to the
            // UI thread.
            m_upd.NextStep += new ZalreTixUpdater.NextStepDelegate(m_bu_NextStep);
            m_upd.LogWrite += new ZalreTixUpdater.WriteLogDelegate(m_bu_LogWrite);
            m_upd.OwnerForm = this;

            splitContainer1.TabStop = false;
		}

        protected override void OnClosing(CancelEventArgs e)
        {
            // A close not routed through CloseForm or buyBtn_Click, such as from the title bar, is
            // cancelled with a hint to use the Close button.
            if (!m_canClose)
            {
                MessageBox.Show(LocalizedString.Get("Message.ClickCloseButton"), LocalizedString.Get("AskFor.CheckInConfirm"),
                     MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradeForm));
            this.closeBtn = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.lblUpgrade = new System.Windows.Forms.Label();
            this.buyBtn = new System.Windows.Forms.Button();
            this.upgradeBtn = new System.Windows.Forms.Button();
            this.lblCurrentTask = new System.Windows.Forms.Label();
            this.downloader = new Com.DrareNor.Updater.Utils.Downloader(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBtn.Location = new System.Drawing.Point(412, 65);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(132, 23);
            this.closeBtn.TabIndex = 4;
            this.closeBtn.Text = "Button.Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 27);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(532, 23);
            this.progressBar.TabIndex = 5;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.lblUpgrade);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.buyBtn);
            this.splitContainer1.Panel2.Controls.Add(this.upgradeBtn);
            this.splitContainer1.Panel2.Controls.Add(this.lblCurrentTask);
            this.splitContainer1.Panel2.Controls.Add(this.progressBar);
            this.splitContainer1.Panel2.Controls.Add(this.closeBtn);
            this.splitContainer1.Size = new System.Drawing.Size(556, 146);
            this.splitContainer1.SplitterDistance = 35;
            this.splitContainer1.TabIndex = 6;
            // 
            // lblUpgrade
            // 
            this.lblUpgrade.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblUpgrade.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUpgrade.Location = new System.Drawing.Point(0, 0);
            this.lblUpgrade.Name = "lblUpgrade";
            this.lblUpgrade.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.lblUpgrade.Size = new System.Drawing.Size(556, 35);
            this.lblUpgrade.TabIndex = 0;
            this.lblUpgrade.Text = "Message.Upgrade";
            // 
            // buyBtn
            // 
            this.buyBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buyBtn.Location = new System.Drawing.Point(12, 65);
            this.buyBtn.Name = "buyBtn";
            this.buyBtn.Size = new System.Drawing.Size(167, 23);
            this.buyBtn.TabIndex = 8;
            this.buyBtn.Text = "Button.Buy";
            this.buyBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buyBtn.UseVisualStyleBackColor = true;
            this.buyBtn.Click += new System.EventHandler(this.buyBtn_Click);
            // 
            // upgradeBtn
            // 
            this.upgradeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.upgradeBtn.Location = new System.Drawing.Point(185, 65);
            this.upgradeBtn.Name = "upgradeBtn";
            this.upgradeBtn.Size = new System.Drawing.Size(221, 23);
            this.upgradeBtn.TabIndex = 7;
            this.upgradeBtn.Text = "Button.Upgrade";
            this.upgradeBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.upgradeBtn.UseVisualStyleBackColor = true;
            this.upgradeBtn.Click += new System.EventHandler(this.UpgradeBtn_Click);
            // 
            // lblCurrentTask
            // 
            this.lblCurrentTask.AutoEllipsis = true;
            this.lblCurrentTask.Location = new System.Drawing.Point(12, 8);
            this.lblCurrentTask.Name = "lblCurrentTask";
            this.lblCurrentTask.Size = new System.Drawing.Size(532, 16);
            this.lblCurrentTask.TabIndex = 6;
            // 
            // downloader
            // 
            this.downloader.SynchronizingObject = this;
            this.downloader.DownloadFailed += new Com.DrareNor.Updater.Utils.Downloader.DownloadFailedDelegate(this.downloader_DownloadFailed);
            this.downloader.DownloadCompleted += new Com.DrareNor.Updater.Utils.Downloader.DownloadCompletedDelegate(this.downloader_DownloadCompleted);
            this.downloader.DownloadStatus += new Com.DrareNor.Updater.Utils.Downloader.DownloadStatusDelegate(this.downloader_DownloadStatus);
            // 
            // UpgradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(556, 146);
            this.Controls.Add(this.splitContainer1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeForm";
            this.Text = "Title.Upgrade";
            this.Load += new System.EventHandler(this.UpgradeForm_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        #endregion

        private void closeBtn_Click(object sender, System.EventArgs e)
        {
            CloseForm();
        }

        private void CloseForm()
        {
            // Can be called from the worker thread; BeginInvoke queues the same method on the UI
            // thread without waiting.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(CloseForm));
            }
            else {
                // Must be set before Close, otherwise OnClosing cancels it.
                m_canClose = true;
                Close();
            }
        }

        private void m_bu_LogWrite(string text)
        {
            // Texts of two characters or fewer leave the label unchanged; otherwise backslashes
            // are doubled, line breaks dropped and tabs turned into two spaces for the one-line
            // label.
            MethodInvoker mi = delegate
            {
                if (text.Length > 2)
                    lblCurrentTask.Text = text.Replace("\\", "\\\\")
                        .Replace("\r\n", "").Replace("\t", "  ");
            };

            // Callbacks that arrive after the form is disposed are dropped.
            if (IsDisposed)
                return;

            if (lblCurrentTask.InvokeRequired)
            {
                // BeginInvoke can throw, for example when the window handle no longer exists; the
                // error is only written to the console.
                try
                {
                    BeginInvoke(mi);
                }
                catch(Exception e)
                {
                    Console.WriteLine("- {0}", e);
                }
            }
            else
                mi();
        }

        private void m_bu_NextStep()
        {
            // Step events count only in the Update phase, each adding one step; the -1 byte count
            // is not read by nextStep.
            if (m_currentStep == UpdateSteps.Update)
                nextStep(1, -1, UpdateSteps.Update);
        }

        private void nextStep(int n, int totalBytes, UpdateSteps step)
        {
            // An n of 1 takes a single step; otherwise the bar steps up to n one unit at a time
            // with 1 ms pauses, so a report of 40 while the bar shows 25 makes 15 steps, and a
            // value at or below the current one changes nothing.
            MethodInvoker progressInvoker = delegate
            {
                lock (progressBar)
                {
                    if (n == 1)
                    {
                        progressBar.PerformStep();
                    }
                    else
                    {
                        for (int i = progressBar.Value; i < n; ++i)
                        {
                            System.Threading.Thread.Sleep(1);
                            progressBar.PerformStep();
                        }
                    }
                }
                Console.Out.WriteLine(" Progress: {0}/{1}", progressBar.Value, progressBar.Maximum);
            };

            if (IsDisposed)
                return;

            // BeginInvoke lets the download and update threads go on without waiting for the UI.
            if (progressBar.InvokeRequired)
            {
                try
                {
                    progressBar.BeginInvoke(progressInvoker);
                }
                catch (Exception e)
                {
                    Console.WriteLine("- {0}", e);
                }
            }
            else
                progressInvoker();
        }

        private void DownloadAndUpgrade(UpdateInfo infos)
        {
            string url = infos.URL;
            // Takes the text after the last '/', e.g. a URL ending in /pkg/setup.zip gives
            // setup.zip; a URL without '/' is used whole because LastIndexOf returns -1.
            m_upd_path = url.Substring(url.LastIndexOf('/') + 1);
            m_upd_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), m_upd_path);

            // The range 0 to 100 matches the percentComplete values the downloader reports.
            InitProgressBar(0, 100, UpdateSteps.Download);

            this.m_bu_LogWrite(LocalizedString.Get("Message.StartDownload"));
            // The UpdateInfo travels as state and comes back in downloader_DownloadCompleted,
            // which starts the update for that package.
            downloader.Download(url, m_upd_path, true, true, infos);
        }

        public void ChangeCloseState(bool enable)
        {
            // Disabling both buttons and showing the wait cursor marks a running upgrade; the
            // failure paths call it with true to let the user retry or close.
            MethodInvoker mi = delegate
            {
                closeBtn.Enabled = enable;
                upgradeBtn.Enabled = enable;
                this.UseWaitCursor = !enable;
            };

            if (closeBtn.InvokeRequired)
            {
                closeBtn.BeginInvoke(mi);
            }
            else
            {
                closeBtn.Enabled = enable;
                upgradeBtn.Enabled = enable;
                this.UseWaitCursor = !enable;
            }
        }

        private void UpgradeForm_Load(object sender, System.EventArgs e)
        {
        }

        private void UpgradeBtn_Click(object sender, EventArgs e)
        {
            try
            {
                ChangeCloseState(false);
                Thread.Sleep(10);
                // The upgrade goes on only if the license dialog returns OK; any other result
                // restores the buttons.
                LicenseForm licDialog = new LicenseForm();

                if (licDialog.ShowDialog(this) != DialogResult.OK)
                {
                    ChangeCloseState(true);
                    return;
                }

                // start upgrade
                if (m_upd.HasNewVersionAvailable(UPGRADE_URL) == null)
                {
                    // The upgrade check returned null, so the user is told and the buttons are
                    // restored.
                    MessageBox.Show(LocalizedString.Get("Error.CannotUpgrade"),
                        LocalizedString.Get("se_alert"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ChangeCloseState(true);
                    return;
                }

                // Only a URL location starts a download, beginning with the first package of the
                // chain.
                if (ZalreTixUpdater.IsUrl(m_upd.CurrentUpdateInfo.URL))
                {
                    DownloadAndUpgrade(m_upd.CurrentUpdateInfo.GetFirstUpdateInfo());
                }
            }
            catch (Exception e1)
            {
                // Web errors map to specific messages: proxy authentication 407, name resolution
                // or 503, server 401, and proxy or cache-policy refusal; any other error logs the
                // generic version-lookup message with the exception.
                if (e1 is WebException)
                {
                    WebException webE = (WebException)e1;
                    HttpWebResponse resp = webE.Response as HttpWebResponse;

                    if (webE.Status == WebExceptionStatus.ProtocolError &&
                        resp != null && resp.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)

                        m_bu_LogWrite(LocalizedString.Get("Error.InvalidProxyAuth"));

                    else if (webE.Status == WebExceptionStatus.NameResolutionFailure ||
                        (resp != null && resp.StatusCode == HttpStatusCode.ServiceUnavailable))

                        m_bu_LogWrite(LocalizedString.Get("Error.ServerDetection"));

                    else if (resp != null && resp.StatusCode == HttpStatusCode.Unauthorized)

                        m_bu_LogWrite(LocalizedString.Get("Error.InvalidServerAuth", m_upd_path));

                    else if (webE.Status == WebExceptionStatus.RequestProhibitedByProxy
                        || webE.Status == WebExceptionStatus.RequestProhibitedByCachePolicy)

                        m_bu_LogWrite(LocalizedString.Get("Error.RequestProhibitedByProxy"));

                    else
                        m_bu_LogWrite(LocalizedString.Get("Error.Look4Version", e1) + "\r\n");
                }
                else
                    m_bu_LogWrite(LocalizedString.Get("Error.Look4Version", e1) + "\r\n");

                 ChangeCloseState(true);
            }
        }
        
        /// <summary>
        /// Sets the phase together with the bar range; Invoke waits until the UI thread has applied
        /// both, so startUpdate starts the worker only after the bar is reset.
        /// </summary>
        private void InitProgressBar(int init, int max, UpdateSteps step)
        {
            MethodInvoker mi = delegate
            {
                m_currentStep = step;
                progressBar.Maximum = max;
                progressBar.Minimum = 0;
                progressBar.Step = 1;
                progressBar.Value = init;
            };
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(mi);
            }
            else
            {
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

            // The updater reads the package from the cache path that DownloadAndUpgrade chose.
            m_upd.UpdateFilePath = m_upd_path;
            // The maximum is the updater's estimate, and each NextStep event adds one step.
            InitProgressBar(0, m_upd.EstimateStepCount(), UpdateSteps.Update);

            // The update runs on its own thread so the UI keeps handling the marshalled progress
            // and log calls.
            Thread t = new Thread(new ParameterizedThreadStart(UpgradeTask));
            t.Start(ui);
        }
        
        private void UpgradeTask(object p)
        {
            // A null or non-UpdateInfo argument raises ArgumentNullException, which the catch
            // below logs as an upgrade failure.
            UpdateInfo ui = p as UpdateInfo;
            
            try
            {
                if (ui == null)
                    throw new ArgumentNullException("Upgrade Info");

                // copy new files
                bool ok = m_upd.Update(ui);

                // A false result closes the form without a message.
                if (!ok)
                {
                    CloseForm();
                    return;
                }

                // If another package follows, this thread starts its download and ends; that
                // download's completion starts a new UpgradeTask.
                UpdateInfo ui1 = ui.GetNextUpdateInfo();
                if (ui1 != null)
                {
                    DownloadAndUpgrade(ui1);
                    return;
                }
                
                // Reached only after the last package: deletes the file named by dlsc, ignoring
                // any error such as a missing file.
                string systemPath = Path.Combine(Environment.GetFolderPath(
                        System.Environment.SpecialFolder.CommonApplicationData), @"DrareNor");
                if (Directory.Exists(systemPath))
                {
                    try {
                        File.Delete (Path.Combine(systemPath, System.Text.Encoding.ASCII.GetString(dlsc)));
                    } catch {
                    }
                }

                m_bu_LogWrite(LocalizedString.Get("Message.UpgradeDone"));
                // displayMessage blocks this thread until the box is dismissed, so the application
                // starts only afterwards.
                displayMessage(LocalizedString.Get("Message.UpgradeDone"),
                    "Title.MessageBox.Info", MessageBoxButtons.OK, MessageBoxIcon.Information);

                m_bu_LogWrite(LocalizedString.Get("Message.StartApplication", "ZalreTix"));
                // OldVersion is saved before launch; CurrentVersion becomes ui.NewVersion only
                // afterwards, so after chained packages it is the last package's version.
                m_upd.OldVersion = m_upd.CurrentVersion;
                m_upd.Save();
                StartApp();

                if (!this.IsDisposed)
                {
                    ChangeCloseState(true);
                    //Set version to match that of the new install
                    m_upd.CurrentVersion = ui.NewVersion;
                    m_upd.Save();

                    // After a one-second pause, unless the form closed meanwhile, Upgrade is
                    // disabled and the form closes on the UI thread.
                    Thread.Sleep(1000);
                    if (!this.IsDisposed)
                        if (this.InvokeRequired)
                        {
                            MethodInvoker mi = delegate
                            {
                                upgradeBtn.Enabled = false;
                                CloseForm();
                            };

                            this.Invoke(mi);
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
                m_bu_LogWrite(LocalizedString.Get("Message.UpgradeFailed") + string.Format(": {0}", ex));

                ChangeCloseState(true);
            }
        }

        /// <summary>
        /// From another thread it re-enters itself through the owner form's Invoke and returns the
        /// result captured there; msg and caption go through LocalizedString.Get.
        /// </summary>
        private DialogResult displayMessage(String msg, string caption, MessageBoxButtons btns, MessageBoxIcon typ) {
            if (m_upd.OwnerForm != null && m_upd.OwnerForm.InvokeRequired)
            {
                DialogResult dr = DialogResult.None;
                m_upd.OwnerForm.Invoke(new MethodInvoker(delegate
                {
                    dr = displayMessage(msg, caption, btns, typ);
                }));
                return dr;
            }
            else
            return MessageBox.Show(m_upd.OwnerForm, LocalizedString.Get(msg), LocalizedString.Get(caption), btns, typ);            
        }

        /// <summary>
        /// A state that is not an UpdateInfo reaches UpgradeTask as null and fails there; errors
        /// while starting are logged and the buttons restored.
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
                m_bu_LogWrite(LocalizedString.Get("Error.StartUpgrade") + ": " + string.Format("{0}", ex));
                
                ChangeCloseState(true);
            }

            
        }

        /// <summary>
        /// Percentages count only in the Download phase, so status reports after the switch to
        /// Update do not move the bar.
        /// </summary>
        void downloader_DownloadStatus(int percentComplete, int bytesTransferred, int totalBytes)
        {
            if (m_currentStep == UpdateSteps.Download)
                nextStep(percentComplete, totalBytes, UpdateSteps.Download);
        }

        /// <summary>
        /// Method that is invoked when downloader fails for any reason
        /// </summary>
        /// <param name="ex">Contains error information</param>
        void downloader_DownloadFailed(string filePath, object state, Exception ex)
        {
            // Access denied gets its own message, any other error is logged with its text, and
            // both restore the buttons.
            if (ex is UnauthorizedAccessException)
            {
                m_bu_LogWrite(LocalizedString.Get("Error.NotAuthorized"));
            }
            else

            m_bu_LogWrite(LocalizedString.Get("Error.Download") + ": " + string.Format("{0}", ex));

            ChangeCloseState(true);

        }
        
        /// <summary>
        /// Method that is invoked when the button [Buy] is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buyBtn_Click(object sender, EventArgs e)
        {
            // Opens the localized purchase address only if it is non-empty and well formed; the
            // finally block closes the form in every case, errors included.
            Cursor cur = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                string url = LocalizedString.Get("URL_BUY");
                if (!string.IsNullOrEmpty(url))
                {
                    Uri uri = new Uri(url);
                    if (uri.IsWellFormedOriginalString())
                    {
                        Process.Start(uri.OriginalString);
                    }
                }
            }            
            catch (Exception ex)
            {
                displayMessage(ex.Message, "Title.MessageBox.Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = cur;

                m_canClose = true;
                Close();
            }
        }

        /// <summary>
        /// Starts from the label's size, widens to the widest line and adds each line's height;
        /// e.g. a 35 px label with two 13 px lines gives 61. Lines split on '\n' only.
        /// </summary>
        private Size MesureMessage(string msg)
        {
            int w = lblUpgrade.Width, h = lblUpgrade.Height;
            SizeF size;
            using (Graphics g = lblUpgrade.CreateGraphics())
            {
                string[] lines = msg.Split('\n');
                foreach (string s in lines)
                {
                    size = g.MeasureString(s, lblUpgrade.Font);
                    if (size.Width > w)
                        w = (int)Math.Ceiling(size.Width);
                    h += (int)Math.Ceiling(size.Height);
                };
            }

            return new Size(w, h);
        }

        /// <summary>
        /// Starts ZalreTix.exe from this assembly's folder with that folder as working directory;
        /// if the file is missing it only writes a trace line.
        /// </summary>
        private static void StartApp()
        {
            string currPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string appName = "ZalreTix.exe";

            string app = Path.Combine(currPath, appName);
            if (!File.Exists(app))
            {
                Trace.WriteLine("exe_file_not_found");
                return;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(app, null)
            {
                WorkingDirectory = Path.GetDirectoryName(app),
                CreateNoWindow = true,
            };
            new Process { StartInfo = startInfo }.Start();
        }
    }
}
