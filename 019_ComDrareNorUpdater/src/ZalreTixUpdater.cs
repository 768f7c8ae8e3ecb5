/*
 * Finds out whether a newer build is available, either from an XML manifest fetched over HTTP(S)
 * or from a local update file, and then installs it through a chain of tasks.
 * HasNewVersionAvailable builds m_curr_uInfo and resets the step counter, and Update reads that
 * state, so the check must come first. Update stops the running application and service on a first
 * update, then runs the download, explorer, apply and custom-action steps, and rolls back the
 * started tasks in reverse if any step throws. Progress and log text reach subscribers through the
 * NextStep and LogWrite events, and task events are forwarded into them. StartApplication restarts
 * the service if Update stopped it, then launches the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Net;
using System.Xml;

using Com.DrareNor.Updater.Tasks;
using System.Reflection;
using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;
using System.Security;
using ICSharpCode.SharpZipLib.Zip;
using Com.EltaNex.Updater;
using Com.EltaNex.Common.Localization;
using System.IO;


namespace Com.DrareNor.Updater
{
    public class ZalreTixUpdater : IApplicationUpdater
    {
        private const string PUBLIC_KEY = "<RSAKeyValue><Modulus>rHY1GiliFfm4v3LhEl2Bav2koba" +
                                          "6rJoEACQ41+OH8+2vB0O0QSRrdYSn98v6IYQBbQUzZ6KIB+IO" +
                                          "yNSPggKkR3bM9IEaMBz+7ihOlaHzrYg9sGrbr95uGnyWkOkbR" +
                                          "Kmy86IH6Cf3bsP74sUaTwlO5Asb8tX9lxKsSWkCdOWnk5s=" +
                                          "</Modulus><Exponent>AQAB</Exponent></R" +
                                          "SAKeyValue>";


        #region Constants

        /// <summary>
        /// Default application name given to each UpdateInfo that HasNewVersionAvailable creates,
        /// and copied into its dependencies.
        /// </summary>
        internal const string APP_NAME = "ZalreTix";
        /// <summary>
        /// Assembly next to the running updater whose AssemblyConfigurationAttribute is taken as
        /// the installed build configuration.
        /// </summary>
        private const string configFromDll = "ZalreTix.Server.dll";

        #endregion

        #region Private fields

        private readonly string m_base_path;
        private readonly string m_app_relative_path;
        private readonly string m_args;

        /// <summary>
        /// Assigned only by HasNewVersionAvailable and null before that, so Update(),
        /// CurrentUpdatesCount and LoadCurrentConfiguration need that call first.
        /// </summary>
        private UpdateInfo m_curr_uInfo;
        private int m_curr_updateStep;
        private readonly bool m_explorerActivated;
        /// <summary>
        /// Set when StopZalreTix stopped the service; startApp restarts the service only when this
        /// is true.
        /// </summary>
        private bool m_wasSrvStopped;

        private readonly UpdaterInterfaces.IUpdaterInfo m_ui;

        /// <summary>
        /// Loads the server assembly and takes the first configuration attribute, lowercased. Any
        /// failure, such as a missing or unloadable file, is only traced, and the UpdateInfo keeps
        /// the configuration it already had. It must run after m_curr_uInfo is assigned.
        /// </summary>
        private void LoadCurrentConfiguration()
        {
            string server_dll = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), configFromDll);
            try
            {
                Assembly srv_assembly = Assembly.LoadFile(server_dll);
                object[] atts = srv_assembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);

                if (atts != null && atts.Length > 0)
                {
                    //Retrieve the value of the configuration attribute
                    AssemblyConfigurationAttribute conf = (AssemblyConfigurationAttribute) atts[0];
                    m_curr_uInfo.CurrentConfiguration = conf.Configuration.ToLower();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> Cannot Load CurrentConfiguration of " + configFromDll + "  (" + e.Message + ")");
                Trace.WriteLine("Use defaut configuration: " + m_curr_uInfo.CurrentConfiguration);
            }
        }

        /// <summary>
        /// Image names with extension; StopZalreTix strips ".exe" because GetProcessesByName
        /// matches names without it.
        /// </summary>
        private readonly string[] appProcs = new string[] { "ZalreTix.exe"
        };

        private readonly string ZALRETIX_SERVICE_NAME = "ZalreTixService";

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Throws if base_path is not an existing directory or base_path + app_relative_path is not
        /// an existing file. This constructor leaves m_explorerActivated false, so the explorer
        /// tasks in Update are skipped.
        /// </summary>
        public ZalreTixUpdater(string base_path, string app_relative_path, string args)
        {
            // Test argument validity
            if (base_path == null || !Directory.Exists(base_path)
                || app_relative_path == null || !File.Exists(Path.Combine(base_path, app_relative_path)))
                throw new Exception("invalid_app_path");

            m_ui = UpdaterInterfaces.UpdaterInfo.Get();
            m_base_path = base_path;
            m_app_relative_path = app_relative_path;
            m_args = args;
        }

        /// <summary>
        /// Uses the updater's own directory and ZalreTix.exe. A missing executable is only traced,
        /// not thrown.
        /// </summary>
        public ZalreTixUpdater()
        {
            m_ui = UpdaterInterfaces.UpdaterInfo.Get();
            m_explorerActivated = UpdaterUtils.IsZalreTixExplorerInstalled;
            m_base_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            m_app_relative_path = "ZalreTix.exe";

            if (!File.Exists(Path.Combine(m_base_path, m_app_relative_path)))
                Trace.WriteLine("exe_file_not_found");
            
            m_args = null;
        }

        #endregion

        #region Properties

        private Form m_ownerForm = null;

        /// <summary>
        /// Owner form for message box display
        /// </summary>
        public Form OwnerForm
        {
            set
            {
                m_ownerForm = value;
            }
            get
            {
                return m_ownerForm;
            }
        }
        

        public string OldVersion
        {
            get { return m_ui.OldVersion; }
            set { m_ui.OldVersion = value; }
        }

        public string CurrentVersion
        {
            get
            {
                if (String.IsNullOrEmpty(m_ui.CurrentVersion))
                {
                    // Read lazily from the executable's file version and cached in m_ui. Setting
                    // the value to empty forces a fresh read on the next get.
                    m_ui.CurrentVersion = VersionHelper.GetVersion(Path.Combine(m_base_path, m_app_relative_path));
                }
                return m_ui.CurrentVersion;
            }

            internal set
            {
                m_ui.CurrentVersion = value;
            }
        }

        /// <summary>
        /// Saves only when a web address was remembered. UpdateURL is swapped to that address for
        /// the save and then restored, so the stored settings keep the web URL rather than a local
        /// package path.
        /// </summary>
        public void Save()
        {
            if (!String.IsNullOrEmpty(weburl))
            {
                String realurl = m_ui.UpdateURL;
                m_ui.UpdateURL = weburl;
                m_ui.Save();
                m_ui.UpdateURL = realurl;
            }
        }

        private string weburl = null;

        /// <summary>
        /// The setter has three cases. An existing file becomes UpdateURL, and the previous URL is
        /// kept in weburl if it was HTTP(S). A folder holding ZalreTix.update maps to that file,
        /// e.g. "C:\pkg" becomes "C:\pkg\ZalreTix.update". An HTTP(S) URL is stored in both.
        /// Anything else, including null, leaves UpdateURL unchanged.
        /// </summary>
        public string UpdateFilePath
        {
            get
            {
                return m_ui.UpdateURL;
            }
            set
            {
                // test if file or folder of installation
                if (!String.IsNullOrEmpty(value))
                {
                    if (File.Exists(value))
                    {
                        if (IsUrl(m_ui.UpdateURL))
                            weburl = m_ui.UpdateURL;
                        m_ui.UpdateURL = value;
                    }
                    else if (Directory.Exists(value) && File.Exists(Path.Combine(value, "ZalreTix.update")))
                    {
                        m_ui.UpdateURL = Path.Combine(value, "ZalreTix.update");
                    }
                    else if (IsUrl(value))
                    {
                        weburl = value;
                        m_ui.UpdateURL = value;
                    }
                }
            }
        }

        public static bool IsUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
                return false;

            return url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                   || url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase);
        }


        #region IUpdater Members

        public UpdateInfo CurrentUpdateInfo
        {
            get { return m_curr_uInfo; }
        }

        public int CurrentUpdateStep
        {
            get { return m_curr_updateStep; }
        }

        public int CurrentUpdatesCount
        {
            get { return m_curr_uInfo.UpdatesCount; }
        }

        #endregion

        #endregion

        #region Events

        #region Write Log Action
        public delegate void WriteLogDelegate(string text);

        public event WriteLogDelegate LogWrite;

        /// <summary>
        /// Always writes to Trace as well as to subscribers. newLine appends CRLF.
        /// </summary>
        protected void OnLogWrite(string text, bool newLine)
        {
            if (LogWrite != null)
                LogWrite(text + (newLine ? "\r\n" : ""));
            Trace.Write(text + (newLine ? "\r\n" : ""));
        }

        /// <summary>
        /// Drops null or empty text. This overload is also handed to the custom-action factory as
        /// its log callback.
        /// </summary>
        protected void OnLogWrite(string text)
        {
            if (!String.IsNullOrEmpty(text))
                OnLogWrite(text, true);
        }
        #endregion


        #region NextStep Action
        public delegate void NextStepDelegate();

        public event NextStepDelegate NextStep;

        protected void GoNextStep()
        {
            if (NextStep != null)
                NextStep();
        } 
        #endregion

        #endregion

        #region Methods

        #region Préparation et vérification de version

        public string HasNewVersionAvailable(string url)
        {
            if (IsUrl(url)) {
                HttpWebResponse response = (HttpWebResponse)ProxyHelper.GetContentFromUrl(url, null);

                // A non-OK status throws to the caller instead of returning null.
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception(String.Format("Check cannot be done [error {0} with URL='{1}'] : ", response.StatusCode, url));

                Stream responseStream = response.GetResponseStream();
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities in the manifest are not fetched
                // while loading.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(responseStream);
                    // A fresh UpdateInfo is created for each check, replacing any earlier result.
                    m_curr_uInfo = new UpdateInfo() { ApplicationName = APP_NAME }; // default app name
                    LoadCurrentConfiguration();
                    m_curr_updateStep = 1;

                    try // new format with dependandices
                    {
                        m_curr_uInfo.NewVersion = doc.SelectSingleNode("/SE/Update/@version").InnerText;
                        XmlNode confAttr = doc.SelectSingleNode("/SE/Update/@config");
                        if (confAttr != null)
                            m_curr_uInfo.ServerConfiguration = confAttr.InnerText;

                        m_curr_uInfo.URL = doc.SelectSingleNode("/SE/Update/url").InnerText;

                        XmlNodeList deps = doc.SelectNodes("/SE/Update/Dependencies/Update");
                        if (deps != null && deps.Count > 0)
                        {
                            foreach (XmlNode dep in deps)
                            {
                                // Each dependency inherits the application name and server
                                // configuration of the main update.
                                UpdateInfo di = new UpdateInfo() { ApplicationName = m_curr_uInfo.ApplicationName, NewVersion = dep.SelectSingleNode("@version").InnerText, ServerConfiguration = m_curr_uInfo.ServerConfiguration, URL = dep.SelectSingleNode("url").InnerText };
                                // Only dependencies newer than the installed version are kept, in
                                // document order. With 3.1 installed and dependencies 3.0 and 3.2,
                                // only 3.2 is added.
                                if (VersionHelper.CompareVersion(di.NewVersion, CurrentVersion) > 0)
                                    m_curr_uInfo.AddDependency(di);
                            }
                        }
                    }
                    catch // old format
                    {
                        // Old layout: the version, optional configuration and url sit directly
                        // under /SE.
                        m_curr_uInfo.NewVersion = doc.SelectSingleNode("/SE/version").InnerText;
                        XmlNode confNode = doc.SelectSingleNode("/SE/configuration");
                        if (confNode != null)
                            m_curr_uInfo.ServerConfiguration = confNode.InnerText;
                        m_curr_uInfo.URL = doc.SelectSingleNode("/SE/url").InnerText;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("!> Invalid Server response: " + e);
                    return null;
                }
            } else {
                // Local package branch: LoadCurrentConfiguration is not called and no server
                // configuration is set.
                m_curr_uInfo = new UpdateInfo() { ApplicationName = APP_NAME }; // default app name
                m_curr_updateStep = 1;
                m_curr_uInfo.URL = url;
                m_curr_uInfo.NewVersion = Path.GetFileNameWithoutExtension(url);
            }

            String available = m_curr_uInfo.NewVersion;
            String url_server = m_curr_uInfo.URL;
            String installed = CurrentVersion;
            // IndexOf('.', 0, 2) == -1 means no dot in the first two characters, i.e. a major
            // version of two or more digits. There is no update when available is null, when both
            // versions have the same shape and available <= installed, or when the installed one
            // has a long major and the available one a short major. Installed "10.0" with
            // available "9.5" gives no update. Installed "3.2" with available "10.0" gives the
            // URL.
            if (available == null
                || ((installed.IndexOf('.', 0, 2) == -1) == (available.Trim().IndexOf('.', 0, 2) == -1) && VersionHelper.CompareVersion(available.Trim(), CurrentVersion) <= 0)
                || ((installed.IndexOf('.', 0, 2) == -1 && available.Trim().IndexOf('.', 0, 2) != -1)))
            {
                // Check if we have to override with a specifi AUF for the platform-dependant configuration
                // (e.g. if we are on OS-X and if the last version AUF available on server is a windows one
                // then download the last OS-X one)
                if (!m_curr_uInfo.CurrentConfiguration.Equals(m_curr_uInfo.ServerConfiguration, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Even when the version is not newer, a server configuration that differs from
                    // the installed one returns the URL, so the other configuration's package is
                    // installed. Matching configurations return null.
                    Trace.WriteLine("Override current configuration with " + m_curr_uInfo.ServerConfiguration);
                    return url_server;
                }
                else
                    return null;
            }
            else
            {
                // A newer version returns the server URL, which for a local package is the path
                // itself.
                return url_server;
            }
        }

        #endregion

        /// <summary>
        /// Returns 0 when UpdateURL is not an existing file or the zip cannot be read. Otherwise it
        /// returns the number of file entries plus 5 fixed steps, e.g. 12 files and 3 folders give
        /// 17.
        /// </summary>
        public int EstimateStepCount()
        {
            int count = 0;

            if (!File.Exists(m_ui.UpdateURL))
            {
                return count;
            }

            try
            {
                using (ZipInputStream zip = new ZipInputStream(new FileStream(m_ui.UpdateURL, FileMode.Open, FileAccess.Read)))
                {
                    ZipEntry ze;
                    while ((ze = zip.GetNextEntry()) != null)
                    {
                        if (!ze.IsDirectory)
                            count++;
                    }
                    zip.Close();
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Error {0}", e);
                return 0;
            }
            return count + 5;
        }

        public bool Update()
        {
            return Update(null);
        }

        /// <summary>
        /// Loops until the user either accepts closing the application (true) or confirms the abort
        /// message with OK (false). Cancelling the abort message asks the first question again.
        /// </summary>
        private bool AskForStoppingEDS()
        {
            while (true)
            {
                DialogResult dr = displayMessage("Message.Close.SE", "Title.MessageBox.Info", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.OK)
                    return true;
                else if (displayMessage("Message.UpdateAborted", MessageBoxIcon.Asterisk) == DialogResult.OK)
                    return false;
            }
        }

        /// <summary>
        /// Asks the user at most once, because the answer is kept in confirmed across all process
        /// names and the service. It then closes each running instance and stops the service if it
        /// is active. It returns false when the user declines or the service cannot be stopped. The
        /// service scan sits inside the process loop, so it runs once per appProcs entry.
        /// </summary>
        internal bool StopZalreTix() {
            bool? confirmed = null;

            for (int i = 0; i < appProcs.Length; i++)
            {
                String p = appProcs[i];

                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(p));

                int count = processes.Length;
                if (count > 0)
                {
                    if (!confirmed.HasValue)
                    {
                        confirmed = AskForStoppingEDS();
                        // confirmed has just been assigned, so this only tests for a false answer.
                        if (!confirmed.GetValueOrDefault() && confirmed.HasValue)
                            return false;
                    }

                    for (int j = 0; j < count; j++)
                    {
                        // wait 2 secs for crash restart to occur
                        if (j == 0 && i == 0)
                        {
                            // If the instance exits during the wait, HasExited skips the close and
                            // kill below.
                            processes[j].WaitForExit(2000);
                        }

                        if (!processes[j].HasExited)
                        {
                            try  // first try to close the process, kill it if that fails
                            {
                                // Tries a graceful close by process id first, and kills the
                                // process if that returns false. A TimeoutException also leads to
                                // a kill followed by a one-second pause.
                                if (!ApplicationCloser.CloseZalreTix(processes[j].Id))
                                {
                                    processes[j].Kill();
                                }
                            }
                            catch (System.TimeoutException)
                            {
                                // if timeout occur on the CloseZalreTix, kill the process
                                processes[j].Kill();
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                }
                ServiceController[] scServices = ServiceController.GetServices();
                foreach (ServiceController scTemp in scServices)
                {
                    if (scTemp.ServiceName.Equals(ZALRETIX_SERVICE_NAME, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Stopped or stopping services are skipped. WaitForStatus has no timeout,
                        // so this blocks until the service is stopped.
                        if (scTemp.Status != ServiceControllerStatus.Stopped && scTemp.Status != ServiceControllerStatus.StopPending)
                        {
                            if (!confirmed.HasValue)
                            {
                                confirmed = AskForStoppingEDS();
                                if (!confirmed.GetValueOrDefault() && confirmed.HasValue)
                                    return false;
                            }
                            try
                            {
                                scTemp.Stop();
                                scTemp.WaitForStatus(ServiceControllerStatus.Stopped);
                                m_wasSrvStopped = true;
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("Service stop failed: " + e);
                                displayMessage("Message.ServiceStopFailed", MessageBoxIcon.Error);
                                return false;
                            }
                            // Stops looking after the first matching service has been stopped.
                            break;
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Runs one update of a chain. Each task is added to tasks before Perform, so a task that
        /// throws partway is rolled back too. On an exception, CurrentVersion goes back to
        /// OldVersion, the tasks roll back in reverse and the error is rethrown. The finally block
        /// always disposes the tasks in reverse and deletes the package file if it exists.
        /// </summary>
        public bool Update(UpdateInfo ui)
        {
            // default updater information
            List<ATask> tasks = new List<ATask>();
            // With null, m_curr_uInfo is used. CheckAndCopyTask and the explorer tasks always
            // receive m_curr_uInfo; only ApplyTask and the first/last checks use ui.
            if (ui == null)
                ui = m_curr_uInfo;

            try
            {
                // if first update, ask for closing the application
                GoNextStep(); /* -- preparing --*/

                // Only the first update of a chain stops the application and service; later
                // dependency updates run after that.
                if (ui.IsFirstUpdate && !StopZalreTix())
                    return false;

                #region Get update file (download)
                OnLogWrite(LocalizedString.Get("Message.CheckUpdateFile"), true);
                GoNextStep(); /* -- Downloading file -- */

                
                CheckAndCopyTask getFile = new CheckAndCopyTask(m_curr_uInfo);
                FollowTask(getFile);
                tasks.Add(getFile);
                getFile.Perform();

                GoNextStep(); /* -- Checking file -- */
                #endregion

                #region Unpreparing explorer
                // The explorer is removed before the first update and reinstalled after the last,
                // so a chain uninstalls and reinstalls it once.
                if (ui.IsFirstUpdate && m_explorerActivated)
                {
                    OnLogWrite(LocalizedString.Get("Message.UnInstallExplorer"), true);
                    ExplorerTask et = new ExplorerTask(m_curr_uInfo, false);
                    FollowTask(et);
                    tasks.Add(et);
                    et.Perform();
                }
				#endregion

                #region Updating SE
                OnLogWrite(LocalizedString.Get("Message.InstallUpdate"), true);
                ApplyTask all = new ApplyTask(ui);
                FollowTask(all);

                tasks.Add(all);
                all.Perform();
                #endregion

                #region Install explorer
                if (ui.IsLastUpdate && m_explorerActivated)
                {
                    OnLogWrite(LocalizedString.Get("Message.InstallExplorer"), true);
                    ExplorerTask et = new ExplorerTask(m_curr_uInfo, true);
                    
                    FollowTask(et);
                    
                    tasks.Add(et);
                    et.Perform();
                }
                #endregion

                // Custom actions run at the end of every Update call, including intermediate ones
                // in a chain.
                ExecuteCustomActions();

                GoNextStep(); /* -- Preparing Update -- */
            }
            catch (Exception e)
            {
                Trace.WriteLine(LocalizedString.Get(e.Message) + "\r\n\r\n" + String.Format(
                                          "\r\n{0}",
                                          e));
                CurrentVersion = OldVersion;

                for (int i = tasks.Count - 1; i >= 0; i--)
                    tasks[i].Rollback();
                throw;
            }
            finally
            {
                for (int i = tasks.Count - 1; i >= 0; i--)
                    tasks[i].Dispose();
                
				// The package is removed after success and after failure alike, and delete errors
				// are ignored.
				if (File.Exists(UpdateFilePath))
                {
                    try
                    {
                        File.Delete(UpdateFilePath);
                    } catch {}
                }
            }
            // Counts an update as done only when no exception escaped.
            m_curr_updateStep++;
            return true;
        }

        /// <summary>
        /// Forwards the task's progress and log events into this updater's own events.
        /// </summary>
        private void FollowTask(ATask t)
        {
            t.NextStep += task_NextStep;
            t.LogWrite += task_LogWrite;
        }

        void task_LogWrite(object sender, TextEventArgs e)
        {
            // Task text is passed on without an added newline.
            OnLogWrite(e.Text, false);
        }

        void task_NextStep(object sender, EventArgs e)
        {
            GoNextStep();
        }

        /// <summary>
        /// Configures the shared action factory with event handlers, the log callback and a context
        /// before running the actions. The context holds UpdaterActions.txt in m_base_path, the
        /// updater's directory as install folder, and the owner form.
        /// </summary>
        private void ExecuteCustomActions()
        {
            // Subscribe the event handler
            UpdaterAction.UpdateActionFactory.Instance.BeforeUpdateAction += new EventHandler<UpdateActionEventArgs>(Instance_BeforeUpdateAction);
            UpdaterAction.UpdateActionFactory.Instance.AfterUpdateAction += new EventHandler<UpdateActionEventArgs>(Instance_AfterUpdateAction);
            UpdaterAction.UpdateActionFactory.Instance.LogCallBack = OnLogWrite;

            // Set context for action execution
            UpdaterAction.UpdateActionFactory.Instance.Context.SetItem(UpdaterInterfaces.UpdateContextItem.UpdaterActionsFileName, Path.Combine(m_base_path, "UpdaterActions.txt"));
            UpdaterAction.UpdateActionFactory.Instance.Context.SetItem(UpdaterInterfaces.UpdateContextItem.ZalreTixInstallFolder, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            UpdaterAction.UpdateActionFactory.Instance.Context.SetItem(UpdaterInterfaces.UpdateContextItem.ParentForm, OwnerForm);

            // Execute the action
            UpdaterAction.UpdateActionFactory.Instance.ExecuteActions();
        }

        static void Instance_AfterUpdateAction(object sender, UpdateActionEventArgs e)
        {
        }

        void Instance_BeforeUpdateAction(object sender, UpdateActionEventArgs e)
        {
            // Logs each action's localized description before it runs.
            OnLogWrite(LocalizedString.Get(e.ActionInfo.Description), true);
        }

        /// <summary>
        /// Restarts the service only if this instance stopped it. A failed service start is
        /// reported but still lets the executable launch, and the loop stops only after a
        /// successful Start.
        /// </summary>
        private void startApp(string base_path, string app_relative_path, string args)
        {
            if (m_wasSrvStopped) {
            ServiceController[] scServices = ServiceController.GetServices();
            foreach (ServiceController scTemp in scServices)
            {
                if (scTemp.ServiceName.Equals(ZALRETIX_SERVICE_NAME, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (scTemp.Status != ServiceControllerStatus.StartPending && scTemp.Status != ServiceControllerStatus.Running)
                    {
                        try
                        {
                            scTemp.Start();
                            break;
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Service start failed: " + e);
                            displayMessage("Message.ServiceStartFailed", MessageBoxIcon.Error);
                        }
                    }
                }
            }
            }

            String exe = Path.Combine(base_path, app_relative_path);

            ProcessStartInfo psi = new ProcessStartInfo(
                exe,
                args);
            // Runs with the executable's own folder as working directory.
            psi.WorkingDirectory = Path.GetDirectoryName(exe);

            psi.CreateNoWindow = true;

            Process cmd = new Process();
            cmd.StartInfo = psi;
            cmd.Start();
        }

        /// <summary>
        /// When called off the owner form's UI thread, this re-invokes itself on that thread and
        /// returns its result. msg and caption are localization keys. With no owner form, the box
        /// is shown unowned on the current thread.
        /// </summary>
        private DialogResult displayMessage(string msg, string caption, MessageBoxButtons btns, MessageBoxIcon typ)
        {
            if (m_ownerForm != null && m_ownerForm.InvokeRequired)
            {
                DialogResult dr = DialogResult.None;
                m_ownerForm.Invoke(new MethodInvoker(delegate() { dr = displayMessage(msg, caption, btns, typ); }));
                return dr;
            } else return MessageBox.Show(m_ownerForm, LocalizedString.Get(msg), LocalizedString.Get(caption), btns, typ);
        }
        
        private DialogResult displayMessage(string msg, MessageBoxIcon typ)
        {
            // Uses caption key "Error" for an error icon and "Information" otherwise, always with
            // OK/Cancel buttons. AskForStoppingEDS relies on these buttons when it tests for OK.
            return displayMessage(msg, (typ == MessageBoxIcon.Error) ? "Error":"Information", MessageBoxButtons.OKCancel, typ);
        }

        /// <summary>
        /// Launch errors are logged through OnLogWrite and not thrown.
        /// </summary>
        public void StartApplication()
        {
            try
            {
            startApp(m_base_path, m_app_relative_path, m_args);
        }
            catch (Exception e)
            {
                OnLogWrite(String.Format("\r\nErreur lors du démarrage de l'application:\n{0}", e), true);
            }
        }
        #endregion
    }
}
