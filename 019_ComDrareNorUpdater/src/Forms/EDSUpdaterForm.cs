/*
 * A Windows Forms dialog that lets the user pick an update source (the default, a typed URL or a
 * local update file), looks for a newer version, and then downloads and applies the updates one
 * after another. The source and log and progress events go through a shared ZalreTixUpdater;
 * downloads go through the Downloader component. The version check and each update run on their
 * own threads, and every UI change is marshalled back through Invoke or BeginInvoke. The field
 * m_currentStep decides whether download-percent events or update-step events move the shared
 * progress bar.
 */
using System;
using System.IO;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Reflection;

using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;
using Com.EltaNex.Common.Localization;

namespace Com.DrareNor.Updater.Forms
{
	/// <summary>
	/// Summary description for UpdaterForm.
	/// </summary>
	public class EDSUpdaterForm : System.Windows.Forms.Form
   {
      #region IHM widget

      private System.Windows.Forms.RichTextBox logTb;
      private System.Windows.Forms.ProgressBar progressBar;
      private System.Windows.Forms.Button closeBtn;
      private System.Windows.Forms.GroupBox fileUpdGrp;
      private System.Windows.Forms.Button browseBtn;
      private System.Windows.Forms.TextBox updPath;
      private System.Windows.Forms.Label fileUpdLbl;
      private System.Windows.Forms.Button updateBtn;
      private System.Windows.Forms.Panel panel1;
      private System.Windows.Forms.CheckBox checkBox;
      private Downloader downloader;
      private OpenFileDialog openFileDialog;
      #endregion

      #region membres

      /// <summary>
      /// Current update source. It starts as the updater's UpdateFilePath, is replaced by the
      /// user's entry or the default URL, and after each download holds the local path of the
      /// downloaded file.
      /// </summary>
      private string m_upd_path;

      /// <summary>
      /// Mirrors the "use default" check box. While true, updateBtn_Click ignores the text box.
      /// </summary>
      private bool m_useDefault=true;

      /// <summary>
      /// Which phase owns the progress bar. Download status events act only in Download, and
      /// updater step events act only in Update.
      /// </summary>
      private UpdateSteps m_currentStep = UpdateSteps.None;

      /// <summary>
      /// Used only when the default source is selected and no path is configured yet; it is then
      /// written back to the updater and saved.
      /// </summary>
      private const string DEFAULT_URL = "http://www.drarenor.com/updates/v2/updateProVersion.php";

      private readonly ZalreTixUpdater m_upd;
      #endregion
      #region constructeur

      /// <summary>
		/// Required designer variable.
		/// </summary>
      private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Leaves m_upd null. Load and startUpdate check for that and do nothing.
		/// </summary>
		public EDSUpdaterForm()
		{
			InitializeComponent();
			LocalizedString.LocalizeComponents(this);

			SetSelection(true);
		}

      /// <summary>
      /// Subscribes to the updater's step and log events and registers this form as its OwnerForm,
      /// which displayMessage later uses as the dialog owner and invoke target.
      /// </summary>
      public EDSUpdaterForm(ZalreTixUpdater bu,int steps)
      {
         InitializeComponent();
         LocalizedString.LocalizeComponents(this);
         SetSelection(true);
         m_upd = bu;
         m_upd_path = bu.UpdateFilePath;
         m_upd.NextStep+= new ZalreTixUpdater.NextStepDelegate(m_bu_NextStep);
         m_upd.LogWrite+= new ZalreTixUpdater.WriteLogDelegate(m_bu_LogWrite);
         bu.OwnerForm = this;

         // A non-positive step count keeps the designer's default range. startUpdate resets the
         // range anyway from EstimateStepCount.
         if(steps > 0)
         {
            progressBar.Maximum = steps;
            progressBar.Step = 1;
         }

      }
      #endregion constructeur
      #region Socket IHM

      /// <summary>
      /// With the default source, the path panel is hidden and Update is always enabled. Otherwise
      /// the panel is shown and the button state is re-derived from the text box.
      /// </summary>
      private void SetSelection(bool useDefault)
      {
         if(useDefault)
         {
            checkBox.Checked = true;
            panel1.Visible = false;
            updateBtn.Enabled = true;
         }
         else
         {
            checkBox.Checked = false;
            panel1.Visible = true;
            // Passes updPath as sender so path_Change's sender test passes and the button reflects
            // whether the text is blank.
            path_Change(updPath, EventArgs.Empty);
         }
         m_useDefault = useDefault;
      }

      /// <summary>
      /// Returns the raw text box content, not m_upd_path, so it can differ from the source
      /// actually used.
      /// </summary>
      public string UpdateFilePath
      {
         get{return updPath.Text;}
      }

      private void checkBox_CheckedChanged(object sender, System.EventArgs e)
      {
         SetSelection(checkBox.Checked);
      }

      private void path_Change(object sender, System.EventArgs e)
      {
         // Enables Update only for events raised by updPath and only when the text is non-blank
         // after trimming.
         updateBtn.Enabled = ((sender == updPath) && updPath.Text.Trim().Length > 0);
      }

      /// <summary>
      /// May be called from any thread. A null text clears the log instead of appending.
      /// </summary>
      private void m_bu_LogWrite(string text)
      {
         if(this.IsDisposed)
            return;

         if(logTb.InvokeRequired)
         {
            try
            {
               // Re-queues itself on the UI thread without waiting. If queuing throws, the text is
               // dropped and the exception goes to the console.
               this.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate(){m_bu_LogWrite(text);});
            }
            catch(Exception ex)
            {
               Console.WriteLine("- {0}",ex);
            }
            return;
         }

         if(text != null)
         {
            int numOldLine = logTb.Lines.Length;
            // Backslashes are doubled before appending, so a text containing one backslash shows
            // two.
            logTb.AppendText(text.Replace("\\", "\\\\"));
            // Scrolls only when the append added at least one line, so partial-line output does
            // not force scrolling.
            if(logTb.Lines.Length > numOldLine) logTb.ScrollToCaret();
         }
         else
         {
            logTb.Text = string.Empty;
            logTb.ScrollToCaret();
         }
      }

      /// <summary>
      /// Updater step events are ignored unless the bar is in the Update phase, so a late event
      /// during a download does not disturb the percentage.
      /// </summary>
      private void m_bu_NextStep()
      {
         if(m_currentStep == UpdateSteps.Update)
            nextStep(1, -1, UpdateSteps.Update);
      }

      /// <summary>
      /// With n equal to 1 the bar advances one step. Otherwise it steps from its current value up
      /// to n. For example, value 40 and n 45 gives five steps with a 1 ms pause each, and n at or
      /// below the value does nothing.
      /// </summary>
      private void nextStep(int n, int totalBytes, UpdateSteps step)
      {
         if(this.IsDisposed)
            return;

         if(progressBar.InvokeRequired)
         {
            try
            {
               progressBar.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate() { nextStep(n, totalBytes, step); });
            }
            catch(Exception ex)
            {
               Console.WriteLine("- {0}",ex);
            }
            return;
         }

         lock(progressBar)
         {
            if(n == 1)
            {
               progressBar.PerformStep();
            }
            else
            {
               for(int i = progressBar.Value; i < n; i++ )
               {
                  Thread.Sleep(1);
                  progressBar.PerformStep();
               }
            }
         }
         Console.Out.WriteLine(" Progress: {0}/{1}", progressBar.Value, progressBar.Maximum);
      }

      /// <summary>
      /// Uses the blocking Invoke, so the phase, range and value are set before the caller starts
      /// the work that will report progress.
      /// </summary>
      private void InitProgressBar(int init, int max, UpdateSteps step)
      {
         if(progressBar.InvokeRequired)
         {
            progressBar.Invoke((MethodInvoker)delegate { InitProgressBar(init, max, step); });
            return;
         }

         m_currentStep = step;
         progressBar.Maximum = max;
         progressBar.Minimum = 0;
         progressBar.Step = 1;
         progressBar.Value = init;
      }
      #endregion
      #region Update

      /// <summary>
      /// Copies m_upd_path into the updater first, so Update reads the file just chosen or
      /// downloaded. The update itself then runs on a new thread.
      /// </summary>
      private void startUpdate(UpdateInfo ui)
      {
         if(m_upd == null) return;
          m_upd.UpdateFilePath = m_upd_path;
         InitProgressBar(0, m_upd.EstimateStepCount(), UpdateSteps.Update);
         Thread thr = new Thread(new ParameterizedThreadStart((info) => AsyncUpdate(info as UpdateInfo)));
         thr.Start(ui);
      }

      /// <summary>
      /// Runs on a worker thread. A false result closes the form. Otherwise the chain either
      /// continues with the next UpdateInfo, which is always downloaded first, or finishes.
      /// </summary>
      private void AsyncUpdate(UpdateInfo ui)
      {
         try
         {
            bool result = m_upd.Update(ui);

            if(!result)
            {
               this.BeginInvoke((System.Windows.Forms.MethodInvoker)(this.Close));
               return;
            }

            UpdateInfo nextUi = ui.GetNextUpdateInfo();
            if(nextUi != null)
            {
               DownloadAndUpdate(nextUi);
            }
            else
            {
               displayMessage("Message.UpdateDone", "Title.MessageBox.Info", MessageBoxButtons.OK,
                              MessageBoxIcon.Information);
               m_bu_LogWrite(LocalizedString.Get("Message.StartApplication", "ZalreTix"));

               // The current version is saved as the old version before the application starts.
               // The new version is recorded only afterwards, and only if the form still exists.
               m_upd.OldVersion = m_upd.CurrentVersion;
               m_upd.Save();
               StartApp();

               if (!this.IsDisposed)
               {
                  ChangeCloseState(true);
                  m_upd.CurrentVersion = ui.NewVersion;
                  m_upd.Save();
                  Thread.Sleep(1000);
                  // Disposal is checked again after the one-second pause because the form may have
                  // closed meanwhile.
                  if(!this.IsDisposed)
                     if(this.InvokeRequired)
                        this.Invoke((System.Windows.Forms.MethodInvoker)(this.Close));
                     else
                        this.Close();
               }
            }
         }
         catch (Exception ex)
         {
            // Any exception ends the chain. It is traced in full, only its message goes to the
            // log, and Close is re-enabled.
            Trace.WriteLine("Message.UpdateFailed: " + ex);
            m_bu_LogWrite(LocalizedString.Get("Message.UpdateFailed") + string.Format(": {0}", ex.Message));
            ChangeCloseState(true);
         }
      }

      /// <summary>
      /// Marshals to the owner form's thread when needed, using Invoke rather than BeginInvoke so
      /// the pressed button can be returned to the caller.
      /// </summary>
      private DialogResult displayMessage(string msg, string caption, System.Windows.Forms.MessageBoxButtons btns, MessageBoxIcon typ)
      {
         if (m_upd.OwnerForm != null)
         {
            if( m_upd.OwnerForm.InvokeRequired )
            {
               DialogResult dr = DialogResult.None;
               m_upd.OwnerForm.Invoke((System.Windows.Forms.MethodInvoker)delegate() { dr = displayMessage(msg, caption, btns, typ); });
               return dr;
            }
         }

         return MessageBox.Show(m_upd.OwnerForm, LocalizedString.Get(msg), LocalizedString.Get(caption),
                                btns, typ);
      }

      /// <summary>
      /// Starts the named executable from this assembly's folder with no arguments and that folder
      /// as working directory. If the file is absent it only writes a trace line.
      /// </summary>
      private static void StartApp()
      {
         string execDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
         string fileToExec = Path.Combine(execDir, "ZalreTix.exe");

         if(!File.Exists(fileToExec))
         {
            Trace.WriteLine("exe_file_not_found");
            return;
         }

         ProcessStartInfo procStart =
            new ProcessStartInfo(fileToExec, null)
            {
               WorkingDirectory = Path.GetDirectoryName(fileToExec),
               CreateNoWindow = true
            };

         Process proc = new Process {StartInfo = procStart};
         proc.Start();
      }

      #endregion
      #region Buttons action

      private void closeBtn_Click(object sender, System.EventArgs e)
		{
			Close();
		}

      /// <summary>
      /// A cancelled dialog leaves the text box unchanged. A chosen file replaces it, which in turn
      /// re-evaluates the Update button through TextChanged.
      /// </summary>
      private void browseBtn_Click(object sender, System.EventArgs e)
      {
         DialogResult result = openFileDialog.ShowDialog();
         if (result != DialogResult.OK)
            return;

         updPath.Text = openFileDialog.FileName;
      }

      /// <summary>
      /// Validates the source, then locks the Close and Update buttons and starts the background
      /// version check. Every failure path here or later re-enables them through
      /// ChangeCloseState(true).
      /// </summary>
      private void updateBtn_Click(object sender, System.EventArgs e)
      {
         try
         {
            logTb.Clear();
            if (m_useDefault)
            {
               // An already configured path is kept even when the default is selected. Only an
               // empty one is replaced by DEFAULT_URL.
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
                  MessageBox.Show(LocalizedString.Get("Error.InvalidURLOrFile"), LocalizedString.Get("se_alert"),
                                  MessageBoxButtons.OK, MessageBoxIcon.Stop);
                  return;
               }

               // A URL is accepted without further checks. A non-URL must name an existing file.
               if (ZalreTixUpdater.IsUrl(updPath.Text.Trim()))
               {
                  m_upd_path = updPath.Text.Trim();
               }
               else
               {
                  // check file compliance
                  if (!File.Exists(updPath.Text.Trim()))
                  {
                     MessageBox.Show(LocalizedString.Get("Error.InvalidUpdateFile"), LocalizedString.Get("se_alert"),
                                     MessageBoxButtons.OK, MessageBoxIcon.Stop);
                     return;
                  }
                  m_upd_path = updPath.Text.Trim();
               }
            }
            ChangeCloseState(false);
            CheckLastAvailableVersion();
         }
         catch
         {
            m_bu_LogWrite("Error when updating from: " + m_upd_path);
            ChangeCloseState(true);
            try
            {// delete update file
               // When m_upd_path is already an absolute path, Path.Combine returns it unchanged,
               // so that file itself is the one tested and deleted. Any error from the deletion is
               // ignored.
               if(File.Exists(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache),m_upd_path)))
                  File.Delete(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache),m_upd_path));
            }
            catch{}
         }
      }
      #endregion
      #region Update Method

      private void CheckLastAvailableVersion()
      {
         try
         {
            m_bu_LogWrite(LocalizedString.Get("Message.Look4Version") + "\r\n");
            // The check runs off the UI thread, so the catch below only sees failures to start the
            // thread.
            Thread thr = new Thread(checkNewVersion);
            thr.Start();
         }
         catch (Exception ex)
         {
            m_bu_LogWrite(LocalizedString.Get("Error.Look4Version", ex) + "\r\n");
            ChangeCloseState(true);
         }
      }

      private void checkNewVersion()
      {
         try
         {
            Thread.Sleep(10);
            // A non-null result means a newer version exists, and the updater's CurrentUpdateInfo
            // then holds the chain. A URL source downloads the first package, while a local file
            // is applied directly.
            if (m_upd.HasNewVersionAvailable(m_upd_path) != null)
            {
               if (ZalreTixUpdater.IsUrl(m_upd_path))
               {
                  m_bu_LogWrite(LocalizedString.Get("Message.UpdateAvailable") + "\r\n");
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
            // Web errors are mapped to specific messages: proxy authentication required (407),
            // name resolution failure or 503, 401, and requests refused by proxy or cache policy.
            // Anything else gets the generic message with the exception text.
            if (ex is WebException)
            {
               WebException wex = (WebException) ex;
               HttpWebResponse response = wex.Response as HttpWebResponse;
               if (wex.Status == WebExceptionStatus.ProtocolError && response != null &&
                   response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
               {
                  m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.InvalidProxyAuth"));
               }
               else if (wex.Status == WebExceptionStatus.NameResolutionFailure ||
                        (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable))
               {
                  m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.ServerDetection"));
               }
               else if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
               {
                  m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.InvalidServerAuth", m_upd_path));
               }
               else if (wex.Status == WebExceptionStatus.RequestProhibitedByProxy ||
                        wex.Status == WebExceptionStatus.RequestProhibitedByCachePolicy)
               {
                  m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.RequestProhibitedByProxy"));
               }
               else
               {
                  Trace.WriteLine("Error.Look4Version: " + ex);
                  m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.Look4Version", ex.Message) + "\r\n");
               }
            }
            else
            {
               m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.Look4Version", ex) + "\r\n");
            }
            ChangeCloseState(true);
         }
      }
      #endregion
      #region Download

      /// <summary>
      /// Builds the local target from the last URL segment. For example, a URL ending in
      /// "/pkg/a.update" becomes "a.update" inside the Internet cache folder. The UpdateInfo is
      /// passed as state so it comes back in downloader_DownloadCompleted.
      /// </summary>
      private void DownloadAndUpdate(UpdateInfo infos)
      {
         string url = infos.URL;
         m_upd_path = url.Substring(url.LastIndexOf('/') + 1);
         m_upd_path = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache), m_upd_path);

         // Downloads report percentages, so the bar range is set to 0 to 100.
         InitProgressBar(0, 100, UpdateSteps.Download);
         m_bu_LogWrite("----------------------------------------------\r\n");
         m_bu_LogWrite(LocalizedString.Get("Title.Update") + "  " + m_upd.CurrentUpdateStep + "/" + m_upd.CurrentUpdatesCount + "\r\n");
         m_bu_LogWrite(LocalizedString.Get("Message.StartDownload") + "\r\n");
         downloader.Download(url, m_upd_path, true, true, infos);
      }



      /// <summary>
      /// Safe to call from any thread. The Update button and the wait cursor follow the same flag,
      /// so the user cannot start a second run while one is active.
      /// </summary>
      public void ChangeCloseState(bool enable)
      {
         if (closeBtn.InvokeRequired)
         {
            closeBtn.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate() { ChangeCloseState(enable); });
            return;
         }
         closeBtn.Enabled = enable;
         updateBtn.Enabled = enable;
         UseWaitCursor = !enable;
      }

      /// <summary>
      /// Continues the chain by applying the package that was just downloaded. The state argument
      /// is the UpdateInfo given to Download.
      /// </summary>
      public void downloader_DownloadCompleted(string filePath, object state)
      {
         UpdateInfo upd = state as UpdateInfo;
         try
         {
            m_bu_LogWrite("\r\n");
            m_bu_LogWrite(LocalizedString.Get("Message.StartUpdate") + "\r\n");
            startUpdate(upd);
         }
         catch (Exception ex)
         {
            m_bu_LogWrite(LocalizedString.Get("Error.StartUpdate") + "\r\n" + string.Format("{0}",ex) + "\r\n");
            ChangeCloseState(true);
         }
      }

      /// <summary>
      /// The percentage becomes the bar target, so it moves only forward within the 0 to 100 range
      /// set by DownloadAndUpdate.
      /// </summary>
      private void downloader_DownloadStatus(int percentComplete, int bytesTransferred, int totalBytes)
      {
         if(m_currentStep == UpdateSteps.Download)
            nextStep(percentComplete, totalBytes, UpdateSteps.Download);
      }

      /// <summary>
      /// Access errors get a dedicated message. Other errors log the full exception. Either way the
      /// buttons are re-enabled.
      /// </summary>
      private void downloader_DownloadFailed(string filePath, object state, Exception ex)
      {
         if (ex is UnauthorizedAccessException)
         {
            m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.NotAuthorized") + "\r\n");
         }
         else
         {
            m_bu_LogWrite("\r\n" + LocalizedString.Get("Error.Download") + "\r\n\r\n" + string.Format("{0}",ex) + "\r\n");
         }
         ChangeCloseState(true);
      }

      /// <summary>
      /// Picks the largest unit of which the size holds at least one whole unit and rounds to an
      /// integer. For example, 3,000,000 bytes is at least 1 MiB, so it becomes 2.86, which rounds
      /// to 3, followed by " M" and the localized byte word. Sizes under 1024 keep the raw number.
      /// </summary>
      public static string GetSizeUFDisplay(long size)
      {
         if (size / (1024 * 1024 * 1024) > 0)
            return Math.Round(size / (1024 * 1024 * 1024f)) + " G" + LocalizedString.Get("Size.Byte");
         if (size / (1024 * 1024) > 0)
            return Math.Round(size / (1024 * 1024f)) + " M" + LocalizedString.Get("Size.Byte");
         if (size / 1024 > 0)
            return Math.Round(size / 1024f) + " K" + LocalizedString.Get("Size.Byte");
         return size + " " + LocalizedString.Get("Size.Byte");
      }

      #endregion

      /// <summary>
      /// Pre-fills the text box with the configured source. This also re-evaluates the Update
      /// button through TextChanged.
      /// </summary>
      private void TallaVikForm_Load(object sender, System.EventArgs e)
      {
         try
         {
            if(m_upd != null)
            {
               if(!string.IsNullOrEmpty(m_upd_path))
               {
                  updPath.Text = m_upd_path;
               }
            }
         }
         catch(Exception ex)
         {
            m_bu_LogWrite(string.Format("Error during init : {0}", ex));
         }
      }

      /// <summary>
      /// Pressing Enter in the path box acts like clicking Update.
      /// </summary>
      private void updPath_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
      {
         if (e.KeyCode == Keys.Return)
         {
            updateBtn.PerformClick();
         }
      }

		/// <summary>
		/// Disposes the designer container, which includes the Downloader created with it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EDSUpdaterForm));
         this.logTb = new System.Windows.Forms.RichTextBox();
         this.progressBar = new System.Windows.Forms.ProgressBar();
         this.closeBtn = new System.Windows.Forms.Button();
         this.fileUpdGrp = new System.Windows.Forms.GroupBox();
         this.checkBox = new System.Windows.Forms.CheckBox();
         this.panel1 = new System.Windows.Forms.Panel();
         this.fileUpdLbl = new System.Windows.Forms.Label();
         this.updPath = new System.Windows.Forms.TextBox();
         this.browseBtn = new System.Windows.Forms.Button();
         this.updateBtn = new System.Windows.Forms.Button();
         this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
         this.downloader = new Com.DrareNor.Updater.Utils.Downloader(this.components);
         this.fileUpdGrp.SuspendLayout();
         this.panel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // logTb
         // 
         this.logTb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.logTb.BackColor = System.Drawing.SystemColors.Window;
         this.logTb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.logTb.Location = new System.Drawing.Point(12, 90);
         this.logTb.Name = "logTb";
         this.logTb.ReadOnly = true;
         this.logTb.Size = new System.Drawing.Size(521, 121);
         this.logTb.TabIndex = 2;
         this.logTb.Text = "";
         // 
         // progressBar
         // 
         this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.progressBar.Location = new System.Drawing.Point(12, 217);
         this.progressBar.Name = "progressBar";
         this.progressBar.Size = new System.Drawing.Size(521, 23);
         this.progressBar.TabIndex = 3;
         // 
         // closeBtn
         // 
         this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.closeBtn.Location = new System.Drawing.Point(401, 246);
         this.closeBtn.Name = "closeBtn";
         this.closeBtn.Size = new System.Drawing.Size(132, 23);
         this.closeBtn.TabIndex = 1;
         this.closeBtn.Text = "Button.Close";
         this.closeBtn.UseVisualStyleBackColor = true;
         this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
         // 
         // fileUpdGrp
         // 
         this.fileUpdGrp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.fileUpdGrp.Controls.Add(this.checkBox);
         this.fileUpdGrp.Controls.Add(this.panel1);
         this.fileUpdGrp.Controls.Add(this.updateBtn);
         this.fileUpdGrp.Location = new System.Drawing.Point(12, 9);
         this.fileUpdGrp.Name = "fileUpdGrp";
         this.fileUpdGrp.Size = new System.Drawing.Size(521, 75);
         this.fileUpdGrp.TabIndex = 0;
         this.fileUpdGrp.TabStop = false;
         // 
         // checkBox
         // 
         this.checkBox.AutoSize = true;
         this.checkBox.Checked = true;
         this.checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
         this.checkBox.Location = new System.Drawing.Point(12, 19);
         this.checkBox.Name = "checkBox";
         this.checkBox.Size = new System.Drawing.Size(108, 17);
         this.checkBox.TabIndex = 1;
         this.checkBox.Text = "Label.UseDefault";
         this.checkBox.UseVisualStyleBackColor = true;
         this.checkBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
         // 
         // panel1
         // 
         this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.panel1.Controls.Add(this.fileUpdLbl);
         this.panel1.Controls.Add(this.updPath);
         this.panel1.Controls.Add(this.browseBtn);
         this.panel1.Location = new System.Drawing.Point(2, 42);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(390, 29);
         this.panel1.TabIndex = 2;
         // 
         // fileUpdLbl
         // 
         this.fileUpdLbl.Location = new System.Drawing.Point(3, 3);
         this.fileUpdLbl.Name = "fileUpdLbl";
         this.fileUpdLbl.Size = new System.Drawing.Size(124, 20);
         this.fileUpdLbl.TabIndex = 0;
         this.fileUpdLbl.Text = "fileUpdLbl";
         this.fileUpdLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         // 
         // updPath
         // 
         this.updPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.updPath.Location = new System.Drawing.Point(133, 4);
         this.updPath.Name = "updPath";
         this.updPath.Size = new System.Drawing.Size(164, 20);
         this.updPath.TabIndex = 0;
         this.updPath.TextChanged += new System.EventHandler(this.path_Change);
         this.updPath.KeyDown += new System.Windows.Forms.KeyEventHandler(this.updPath_KeyDown);
         // 
         // browseBtn
         // 
         this.browseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.browseBtn.Location = new System.Drawing.Point(299, 3);
         this.browseBtn.Name = "browseBtn";
         this.browseBtn.Size = new System.Drawing.Size(88, 24);
         this.browseBtn.TabIndex = 1;
         this.browseBtn.Text = "Button.Browse";
         this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
         // 
         // updateBtn
         // 
         this.updateBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.updateBtn.Enabled = false;
         this.updateBtn.Location = new System.Drawing.Point(396, 46);
         this.updateBtn.Name = "updateBtn";
         this.updateBtn.Size = new System.Drawing.Size(120, 23);
         this.updateBtn.TabIndex = 2;
         this.updateBtn.Text = "Button.Update";
         this.updateBtn.Click += new System.EventHandler(this.updateBtn_Click);
         // 
         // openFileDialog
         // 
         this.openFileDialog.DefaultExt = "*.update";
         this.openFileDialog.Filter = "SE Update Files|*.update";
         this.openFileDialog.Title = "Title.UpdFileSelection";
         // 
         // downloader
         // 
         this.downloader.SynchronizingObject = this;
         this.downloader.DownloadFailed += new Com.DrareNor.Updater.Utils.Downloader.DownloadFailedDelegate(this.downloader_DownloadFailed);
         this.downloader.DownloadCompleted += new Com.DrareNor.Updater.Utils.Downloader.DownloadCompletedDelegate(this.downloader_DownloadCompleted);
         this.downloader.DownloadStatus += new Com.DrareNor.Updater.Utils.Downloader.DownloadStatusDelegate(this.downloader_DownloadStatus);
         // 
         // EDSUpdaterForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(545, 276);
         this.ControlBox = false;
         this.Controls.Add(this.fileUpdGrp);
         this.Controls.Add(this.closeBtn);
         this.Controls.Add(this.progressBar);
         this.Controls.Add(this.logTb);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "EDSUpdaterForm";
         this.Text = "Title.TallaVik";
         this.Load += new System.EventHandler(this.TallaVikForm_Load);
         this.fileUpdGrp.ResumeLayout(false);
         this.fileUpdGrp.PerformLayout();
         this.panel1.ResumeLayout(false);
         this.panel1.PerformLayout();
         this.ResumeLayout(false);

      }
		#endregion
	}
}
