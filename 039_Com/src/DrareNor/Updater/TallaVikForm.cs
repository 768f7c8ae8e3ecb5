/*
 * Runs an update session in a window. The user either keeps the default source or enters a local
 * file path or an http URL; the update button then checks for a new version on a background
 * thread. An http source is downloaded to the internet cache before it is applied, and a local
 * file is applied directly. Each applied package can lead to the next one, and after the last one
 * the form starts the application and closes. Worker threads and download callbacks share
 * m_upd_path and m_currentStep, and they reach the controls through Invoke or BeginInvoke.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Com.DrareNor.Updater.Model;

using Com.EltaNex.Common.Localization;
using UpdaterAction;

namespace Com.DrareNor.Updater
{
    public partial class TallaVikForm : Form
    {
        /// <summary>
        /// Used as the source only in default mode, and only when the updater supplied no path of
        /// its own.
        /// </summary>
        const string DEFAULT_URL = "http://www.updates-server.example/updates/getBetaVersion.php";
        /// <summary>
        /// Follows the check box through SetSelection and decides whether updateBtn_Click reads the
        /// text box.
        /// </summary>
        private bool m_useDefault = true;
        /// <summary>
        /// Holds the source path or URL until a download starts. DownloadAndUpdate then replaces it
        /// with the local cache file, and startUpdate hands that file to the updater.
        /// </summary>
        private string m_upd_path = null;
        /// <summary>
        /// Set only by the two-argument constructor, so the parameterless one leaves it null.
        /// </summary>
        readonly Com.EltaNex.Updater.TallaVik m_upd;
        /// <summary>
        /// Decides which progress events move the bar: status events count only during Download,
        /// and updater steps count only during Update.
        /// </summary>
        private UpdateSteps m_currentStep = UpdateSteps.None;

        public TallaVikForm()
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            // Starts in default mode, which hides the path panel and enables the update button.
            SetSelection(true);
        }

        public TallaVikForm(Com.EltaNex.Updater.TallaVik bu, int steps)
        {
            InitializeComponent();
            LocalizedString.LocalizeComponents(this);
            // Runs before m_upd is assigned, which is harmless because SetSelection does not touch
            // the updater.
            SetSelection(true);
            m_upd = bu;
            m_upd_path = bu.UpdateFilePath;
            // Updater callbacks can come from any thread; both handlers move to the UI thread
            // themselves.
            m_upd.NextStep += new Com.EltaNex.Updater.TallaVik.NextStepDelegate(m_bu_NextStep);
            m_upd.LogWrite += new Com.EltaNex.Updater.TallaVik.WriteLogDelegate(m_bu_LogWrite);
            // displayMessage uses this owner both for thread checks and as the message box parent.
            bu.OwnerForm = this;
            // A count of zero or less keeps the designer's bar range; startUpdate resets the range
            // later anyway.
            if (steps > 0)
            {
                progressBar.Maximum = steps;
                progressBar.Step = 1;
            }
        }
        #region Method and properties

        /// <summary>
        /// Setting checkBox.Checked raises CheckedChanged only when the value changes. The handler
        /// calls back into this method with the same value, so the nesting stops after one level.
        /// </summary>
        private void SetSelection(bool useDefault)
        {
            if (useDefault)
            {
                checkBox.Checked = true;
                panel1.Visible = false;
                updateBtn.Enabled = true;
            }
            else
            {
                checkBox.Checked = false;
                panel1.Visible = true;
                // Passing updPath as the sender lets path_Change's sender test succeed, so the
                // button state matches the current text.
                path_Change(updPath, EventArgs.Empty);
            }
            m_useDefault = useDefault;
        }

        public string UpdateFilePath { get { return updPath.Text; } }

        #endregion Method and properties

        #region Event management

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            SetSelection(checkBox.Checked);
        }

        private void path_Change(object sender, EventArgs e)
        {
            // The button is enabled only when the event comes from the text box and the text is
            // not blank, so "   " leaves it disabled.
            updateBtn.Enabled = sender == updPath && updPath.Text.Trim().Length > 0;
        }

        /// <summary>
        /// A null text clears the log, and any other text is appended. Calls from another thread
        /// are queued with BeginInvoke and do not wait.
        /// </summary>
        private void m_bu_LogWrite(string text)
        {
            if (IsDisposed)
                return;
            if (logTb.InvokeRequired)
            {
                try
                {
                    MethodInvoker mi = delegate() { this.m_bu_LogWrite(text); };
                    BeginInvoke(mi);
                }
                catch (Exception ex)
                {
                    // BeginInvoke can throw, for example while the form's handle is gone; the
                    // error is written to the console and the line is dropped.
                    Console.WriteLine("- {0}", ex);
                }
            }
            else
            {
                if (text != null)
                {
                    var lines = logTb.Lines.Length;
                    // Every backslash is doubled before the text is appended.
                    logTb.AppendText(text.Replace(@"\", @"\\"));
                    // The log scrolls only when the append added a line, so partial-line writes do
                    // not move the view.
                    if (logTb.Lines.Length > lines)
                        logTb.ScrollToCaret();
                }
                else
                {
                    logTb.Text = string.Empty;
                    logTb.ScrollToCaret();
                }
            }
        }

        /// <summary>
        /// Updater step events outside the Update phase, such as during a download, are ignored.
        /// </summary>
        private void m_bu_NextStep()
        {
            if (m_currentStep == UpdateSteps.Update)
                nextStep(1, -1, UpdateSteps.Update);
        }

        /// <summary>
        /// When n is 1 the bar moves one step. Any other n moves it forward one step at a time
        /// until its value reaches n. For example, at value 40 a status of 45 performs five steps 1
        /// ms apart, while a status at or below 40 does nothing.
        /// </summary>
        private void nextStep(int n, int totalBytes, UpdateSteps step)
        {
            if (IsDisposed)
                return;
            if (progressBar.InvokeRequired)
            {
                try
                {
                    progressBar.BeginInvoke((MethodInvoker)delegate() { this.nextStep(n, totalBytes, step); });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("- {0}", ex);
                }
            }
            else
            {
                lock (progressBar)
                {
                    if (n == 1)
                    {
                        progressBar.PerformStep();
                    }
                    else
                    {
                        for (int i = progressBar.Value; i < n; i++)
                        {
                            Thread.Sleep(1);
                            progressBar.PerformStep();
                        }
                    }
                }
                Console.Out.WriteLine(" Progress: {0}/{1}", progressBar.Value, progressBar.Maximum);
            }
        }

        private void InitProgressBar(int init, int max, UpdateSteps step)
        {
            if (progressBar.InvokeRequired)
            {
                // Invoke waits for the UI thread here, unlike the other helpers. The new phase and
                // range are therefore in place before the caller starts raising progress events.
                progressBar.Invoke((MethodInvoker)delegate() { this.InitProgressBar(init, max, step); });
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

        /// <summary>
        /// Sets the updater's path and the bar range on the calling thread, then applies the
        /// package on a new thread. A successful package moves on to the next UpdateInfo, and a
        /// failed one closes the form.
        /// </summary>
        private void startUpdate(UpdateInfo ui)
        {
            if (m_upd == null)
                return;

            m_upd.UpdateFilePath = m_upd_path;
            // The bar's maximum is the updater's step estimate, and each NextStep event adds one
            // step.
            InitProgressBar(0, m_upd.EstimateStepCount(), UpdateSteps.Update);

            Thread oThread = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    bool updated = m_upd.Update(ui);
                    if (!updated)
                    {
                        // When the update does not go through, the form is closed from the UI
                        // thread.
                        BeginInvoke((MethodInvoker)delegate() { Close(); });
                    }
                    else
                    {
                        UpdateInfo nextUI = ui.GetNextUpdateInfo();
                        if (nextUI != null)
                        {
                            // Downloads the next package; its completion handler calls startUpdate
                            // again, so packages run one after another.
                            DownloadAndUpdate(nextUI);
                        }
                        else
                        {
                            // This is the last step.
                            displayMessage("Message.UpdateDone", "Title.MessageBox.Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            m_bu_LogWrite(LocalizedString.Get("Message.StartApplication", new object[] { "ZalreTix" }));
                            // The old version is recorded and saved before the application starts.
                            // The new version is saved only afterwards, and only while the form
                            // still exists.
                            m_upd.OldVersion = m_upd.CurrentVersion;
                            m_upd.Save();
                            // Throws when the executable is missing; the catch below logs it and
                            // enables closing.
                            StartApp();

                            if (!IsDisposed)
                            {
                                ChangeCloseState(true);
                                m_upd.CurrentVersion = ui.NewVersion;
                                m_upd.Save();
                                // The one-second pause comes before closing the form.
                                Thread.Sleep(1000);
                                if (!IsDisposed)
                                    if (InvokeRequired)
                                        Invoke((MethodInvoker)delegate() { this.Close(); });
                                    else
                                        Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_bu_LogWrite(string.Format("{0}\r\n", ex));
                    ChangeCloseState(true);
                }
            }));
            oThread.Start();
        }

        /// <summary>
        /// Invoke <see cref="MessageBox.Show(string)"/>
        /// </summary>
        private DialogResult displayMessage(string msg, string caption, MessageBoxButtons btns, MessageBoxIcon typ)
        {
            // On a thread other than the owner form's, the call repeats itself through Invoke on
            // the owner. The captured r carries the button the user chose back to the worker.
            if (m_upd.OwnerForm != null && m_upd.OwnerForm.InvokeRequired)
            {
                DialogResult r = System.Windows.Forms.DialogResult.None;
                m_upd.OwnerForm.Invoke((MethodInvoker)delegate()
                {
                    r = displayMessage(msg, caption, btns, typ);
                });
                return r;
            }
            else
                return System.Windows.Forms.MessageBox.Show(m_upd.OwnerForm, LocalizedString.Get(msg), LocalizedString.Get(caption), btns, typ);
        }

        /// <summary>
        /// Start the application process.
        /// </summary>
        private static void StartApp()
        {
            // The executable must sit in the same folder as this assembly, and that folder also
            // becomes its working directory.
            string dirPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string fileName = "ZalreTix.exe";
            string filePath = Path.Combine(dirPath, fileName);

            if (!File.Exists(filePath))
                throw new InvalidOperationException("exe_file_not_found");

            ProcessStartInfo psInfo = new ProcessStartInfo(filePath, null);
            psInfo.WorkingDirectory = Path.GetDirectoryName(filePath);
            psInfo.CreateNoWindow = true;
            Process app = new Process();
            app.StartInfo = psInfo;
            app.Start();
        }
        #endregion Event management

        #region UI events
        private void closeBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void browseBtn_Click(object sender, EventArgs e)
        {
            DialogResult r = openFileDialog.ShowDialog();
            if (r != System.Windows.Forms.DialogResult.OK)
                return;
            updPath.Text = openFileDialog.FileName;
        }

        /// <summary>
        /// Checks the selected source and stores it in m_upd_path, then disables closing and starts
        /// the version check. A blank or unusable custom entry shows an error and leaves the form
        /// as it was.
        /// </summary>
        private void updateBtn_Click(object sender, EventArgs e)
        {
            try
            {
                logTb.Clear();
                if (m_useDefault)
                {
                    // In default mode the path from the updater is used. If there is none, the
                    // default URL is used and saved to the updater's settings.
                    if (string.IsNullOrEmpty(m_upd_path))
                    {
                        m_upd_path = DEFAULT_URL;
                        m_upd.UpdateFilePath = m_upd_path;
                        m_upd.Save();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(updPath.Text.Trim()))
                    {
                        MessageBox.Show(LocalizedString.Get("Error.InvalidURLOrFile"),
                            LocalizedString.Get("se_alert"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    if (updPath.Text.Trim().StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_upd_path = updPath.Text.Trim();
                    }
                    else if (File.Exists(updPath.Text.Trim()))
                    {
                        m_upd_path = updPath.Text.Trim();

                    }
                    else
                    {
                        MessageBox.Show(LocalizedString.Get("Error.InvalidUpdateFile"),
                            LocalizedString.Get("se_alert"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                ChangeCloseState(false);
                CheckLastAvailableVersion();
            }
            catch
            {
                m_bu_LogWrite("Error when updating from: " + m_upd_path);
                // Enable close form button.
                ChangeCloseState(true);
                try
                {
                    // Removes any partly cached file whose name comes from m_upd_path; errors from
                    // the removal are ignored.
                    if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), m_upd_path)))
                        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), m_upd_path));
                }
                catch { }
            }
        }

        private void CheckLastAvailableVersion()
        {
            try
            {
                m_bu_LogWrite(LocalizedString.Get("Message.Look4Version") + "\r\n");
                // The check runs on its own thread so the network request does not block the
                // window.
                Thread m_Thread = new Thread(new ThreadStart(checkNewVersion));
                m_Thread.Start();
            }
            catch (Exception ex)
            {
                m_bu_LogWrite(LocalizedString.Get("Error.Look4Version", new object[] { ex }) + "\r\n");
                // Enable close form button.
                ChangeCloseState(true);
            }
        }

        /// <summary>
        /// A null result from HasNewVersionAvailable means nothing to install, and closing is
        /// enabled again. Otherwise the first package is downloaded for an http source or applied
        /// directly for a file.
        /// </summary>
        private void checkNewVersion()
        {
            try
            {
                Thread.Sleep(10);
                UpdateInfo updInfos;
                if ((updInfos = m_upd.HasNewVersionAvailable(m_upd_path)) != null)
                {
                    if (m_upd_path.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_bu_LogWrite(LocalizedString.Get("Message.UpdateAvailable")  + "\r\n");
                        DownloadAndUpdate(m_upd.CurrentUpdateInfo.GetFirstUpdateInfo());
                    }
                    else
                    {
                        startUpdate(m_upd.CurrentUpdateInfo.GetFirstUpdateInfo());
                    }
                }
                else
                {
                    m_bu_LogWrite(LocalizedString.Get("Message.NoUpdatesFound") + "  (" + m_upd.CurrentVersion + ")\r\n");
                    ChangeCloseState(true);
                }
            }
            catch (Exception ex)
            {
                // Web errors are turned into localized messages, and the first matching case wins.
                // 407 means proxy authentication, a name resolution failure or 503 means the
                // server was not found, and 401 means server authentication. A proxy or cache
                // policy refusal has its own message, and any other error logs the full exception.
                WebException wex = ex as WebException;
                if (wex != null)
                {
                    HttpWebResponse response = wex.Response as HttpWebResponse;
                    if (wex.Status == WebExceptionStatus.ProtocolError && response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.InvalidProxyAuth"));
                    }
                    else if (wex.Status == WebExceptionStatus.NameResolutionFailure || (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable))
                    {
                        m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.ServerDetection"));
                    }
                    else if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.InvalidServerAuth", new object[] { m_upd_path }));
                    }
                    else if (wex.Status == WebExceptionStatus.RequestProhibitedByProxy || wex.Status == WebExceptionStatus.RequestProhibitedByCachePolicy)
                    {
                        m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.RequestProhibitedByProxy"));
                    }
                    else
                    {
                        m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.Look4Version", new object[] { ex }) + "\r\n");
                    }
                }
                else
                {
                    m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.Look4Version", new object[] { ex }) + "\r\n");
                }
                // Enable close form button.
                ChangeCloseState(true);
            }
        }


        /// <summary>
        /// Prepares and starts the download of one package; the download handlers below take over
        /// from here.
        /// </summary>
        private void DownloadAndUpdate(UpdateInfo infos)
        {
            string url = infos.URL;
            // Keeps the part after the last slash, so ".../pkg/a.update" gives "a.update". A URL
            // with no slash keeps its whole text, because -1 plus 1 is 0.
            m_upd_path = url.Substring(url.LastIndexOf('/') + 1);
            m_upd_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), m_upd_path);
            // Download progress is counted in percent, so the bar runs from 0 to 100.
            InitProgressBar(0, 100, UpdateSteps.Download);
            m_bu_LogWrite("----------------------------------------------\r\n");
            m_bu_LogWrite(LocalizedString.Get("Title.Update") + "  " + m_upd.CurrentUpdateStep + "/" + m_upd.CurrentUpdatesCount + "\r\n");
            m_bu_LogWrite(LocalizedString.Get("Message.StartDownload") + "\r\n");
            // infos is passed as the state object, and downloader_DownloadCompleted gets it back
            // to apply the package.
            downloader.Download(url, m_upd_path, true, true, infos);
        }

        /// <summary>
        /// Enable or disable the close button and the update button.
        /// </summary>
        /// <param name="enable">true to enable the close button, false otherwise.</param>
        public void ChangeCloseState(bool enable)
        {
            if (closeBtn.InvokeRequired)
            {
                closeBtn.BeginInvoke((MethodInvoker)delegate() { this.ChangeCloseState(enable); });
            }
            else
            {
                closeBtn.Enabled = enable;
                updateBtn.Enabled = enable;
                // The wait cursor shows exactly while the buttons are disabled.
                this.UseWaitCursor = !enable;
            }
        }

        #region IDownloader Members
        public void downloader_DownloadCompleted(string filePath, object state)
        {
            // The state is the UpdateInfo that DownloadAndUpdate passed; any other type becomes
            // null.
            UpdateInfo ui = state as UpdateInfo;
            try
            {
                m_bu_LogWrite("\r\n");
                m_bu_LogWrite(LocalizedString.Get("Message.StartUpdate") + "\r\n");
                startUpdate(ui);
            }
            catch (Exception ex)
            {
                m_bu_LogWrite(LocalizedString.Get("Error.StartUpdate") + "\r\n"
                    + string.Format("{0}", ex) + "\r\n");
                ChangeCloseState(true);
            }
        }

        private void downloader_DownloadStatus(int percentComplete, int bytesTransferred, int totalBytes)
        {
            // Status events count only during the download phase, and the percentage becomes the
            // target value for the bar.
            if (m_currentStep == UpdateSteps.Download)
                nextStep(percentComplete, totalBytes, UpdateSteps.Download);
        }

        private void downloader_DownloadFailed(string filePath, object state, Exception ex)
        {
            // A missing access right gets its own message; every other failure logs the full
            // exception.
            if (ex is UnauthorizedAccessException)
            {
                m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.NotAuthorized") + "\r\n");
            }
            else
            {
                m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.Download") + "\r\n" + "\r\n"
                    + string.Format("{0}", ex) + "\r\n");
            }
            ChangeCloseState(true);
        }
        #endregion

        /// <summary>
        /// Uses the largest unit that the size reaches through integer division, then rounds. For
        /// example, 1536 bytes is 1.5 K, and Math.Round's round-half-to-even gives "2 K". 2560
        /// bytes is 2.5 K, which gives "2 K" as well.
        /// </summary>
        public static string GetSizeUFDisplay(long size)
        {
            if (size / 1073741824 > 0)
                //Giga
                return Math.Round((size / 1073741824.0f)) + " G" + LocalizedString.Get("Size.Byte");

            if (size / 1048576 > 0)
                //Méga
                return Math.Round((size / 1048576.0f)) + " M" + LocalizedString.Get("Size.Byte");

            if (size / 1024 > 0)
                //kilo
                return Math.Round((size / 1024.0f)) + " K" + LocalizedString.Get("Size.Byte");

            return size + " " + LocalizedString.Get("Size.Byte");
        }

        #endregion UI events

        private void TallaVikForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Shows the updater's stored path in the text box, so it is already filled in when
                // the user switches to a custom source.
                if (m_upd != null && !string.IsNullOrEmpty(m_upd_path))
                {
                    updPath.Text = m_upd_path;
                }
            }
            catch (Exception ex)
            {
                m_bu_LogWrite(string.Format("Error during init : {0}", ex));
            }
        }

        private void updPath_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                 // PerformClick does nothing while the update button is disabled, so Enter on a
                 // blank path starts nothing.
                 updateBtn.PerformClick();
            }
        }

    }
}
