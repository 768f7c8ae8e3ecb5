/*
 * Finds, verifies and installs update packages for the ZalreTix executable that sits beside this
 * assembly, and can start that program again afterwards. HasNewVersionAvailable reads an XML
 * descriptor from an http address, or treats a local path as the package itself. It stores the
 * result in m_curr_uInfo and returns the package URL when the offered version is newer or the
 * build configuration differs. Update then works on the local zip named by UpdateFilePath: it may
 * close the running program, CheckAndCopyNewFiles extracts the zip and checks an RSA-signed
 * manifest of SHA-1 hashes, and ApplyChanges moves each replaced file into a Save_ folder before
 * moving the new one into place. Progress goes out through the NextStep and LogWrite events, and
 * the temporary folder and package file are removed in a finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Forms;
using UpdaterInterfaces;
using Com.EltaNex.Common.Localization;
using Com.DrareNor.Updater.Model;
using Com.DrareNor.Updater.Utils;
using System.Xml;
using Com.DrareNor.Updater.Native;
using Com.EltaNex.Updater;

namespace Com.EltaNex.Updater
{
    public partial class TallaVik : IApplicationUpdater
    {
        // RSA 1024-BIT PUBLIC KEY
        private const string PUBLIC_KEY = "<RSAKeyValue><Modulus>rHY1GiliFfm4v3LhEl2Bav2koba6rJoEACQ41+OH8+2vB0O0QSRrdYSn98v6IYQBbQUzZ6KIB+IOyNSPggKkR3bM9IEaMBz+7ihOlaHzrYg9sGrbr95uGnyWkOkbRKmy86IH6Cf3bsP74sUaTwlO5Asb8tX9lxKsSWkCdOWnk5s=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        
        /// <summary>
        /// Set only by the constructors: the folder the program lives in, the executable's path
        /// relative to it, and the arguments StartApplication passes when it launches the program.
        /// </summary>
        private readonly string m_base_path = null;
        private readonly string m_app_relative_path = null;
        private readonly string m_args = null;

        /// <summary>
        /// Used to build the three file names the updater knows: ZalreTix.exe, ZalreTix.update and
        /// ZalreTix.exe.new.
        /// </summary>
        internal const string APP_NAME = "ZalreTix";
        private const string APP_DESC = "ZalreTix";
        /// <summary>
        /// Relative path, so Path.GetFullPath resolves it against the process's current directory
        /// rather than against m_base_path.
        /// </summary>
        private const string TMP_DIR = ".\\tmpUpdate";

        /// <summary>
        /// Set only by the parameterless constructor; when false, Update never runs the explorer
        /// install or uninstall scripts.
        /// </summary>
        private bool m_explorerActivated = false;

        /// <summary>
        /// Overwritten by LoadCurrentConfiguration with the lower-cased build configuration of the
        /// executable; compared with m_srvConfiguration to decide both update eligibility and
        /// whether version-too-old checks apply.
        /// </summary>
        private string m_current_configuration = "beta";
        private static readonly string DEFAULT_SERVER_CONFIG = "beta";
        /// <summary>
        /// Holds the last http address given to UpdateFilePath; Save writes nothing while it is
        /// empty.
        /// </summary>
        private string weburl = null;
        /// <summary>
        /// Stays empty until a descriptor carries a configuration; while it is empty and
        /// CurrentConfiguration is not, the two differ and HasNewVersionAvailable returns the
        /// update URL even without a newer version.
        /// </summary>
        private string m_srvConfiguration = "";
        /// <summary>
        /// GetSaveDir keeps the number of Save_* backup folders at this count, counting the one it
        /// creates.
        /// </summary>
        private readonly int MAX_SAVE_DIRS = 5;

        public string CurrentConfiguration
        {
            get { return m_current_configuration; }
        }

        public string ServerConfiguration
        {
            get { return m_srvConfiguration; }
        }

        /// <summary>
        /// Loads ZalreTix.exe from this assembly's folder and reads its
        /// AssemblyConfigurationAttribute; a missing file, a load error or a missing attribute
        /// leaves the previous value in place. HasNewVersionAvailable calls it first on every
        /// check.
        /// </summary>
        public void LoadCurrentConfiguration()
        {
            string fPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), APP_NAME + ".exe");
            if (File.Exists(fPath))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFile(fPath);
                    object[] atts = assembly.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
                    if ((atts != null) && (atts.Length > 0))
                    {
                        AssemblyConfigurationAttribute configAtt = (AssemblyConfigurationAttribute)atts[0];
                        this.m_current_configuration = configAtt.Configuration.ToLower();
                    }
                }
                catch { }
            }
        }

        #region Update Information

        /// <summary>
        /// Replaced on every HasNewVersionAvailable call and null before the first one, so
        /// Update(), Update(null) and CurrentUpdatesCount need that call to have run.
        /// </summary>
        private Com.DrareNor.Updater.Model.UpdateInfo m_curr_uInfo = null;
        /// <summary>
        /// Reset to 1 by HasNewVersionAvailable and raised by one after each Update that returns
        /// true.
        /// </summary>
        private int m_curr_updateStep = 0;

        #endregion

        #region Fields

        /// <summary>
        /// Only the parameterless constructor assigns it; the version, URL and Save members all go
        /// through it, so the three-argument constructor leaves them without a backing object.
        /// </summary>
        private readonly UpdaterInterfaces.IUpdaterInfo m_ui = null;
        /// <summary>
        /// Parent for every message box; displayMessage marshals onto this form's thread when
        /// needed.
        /// </summary>
        private Form m_ownerForm = null;
        public Form OwnerForm
        {
            get { return m_ownerForm; }
            set { m_ownerForm = value; }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Updater Constructor
        /// </summary>
        /// <param name="base_path">The base path used to create the local archive folder</param>
        /// <param name="app_relative_path">The path of the application executable</param>
        /// <param name="args">Arguments used to start the executable after the update</param>
        public TallaVik(string base_path, string app_relative_path, string args)
        {
            // Rejects a null or missing base folder and an executable that does not exist under
            // it, before any field is set.
            if (base_path == null || !Directory.Exists(base_path) ||
                app_relative_path == null || !File.Exists(Path.Combine(base_path, app_relative_path)))
                throw new Exception("invalid_app_path");

            m_base_path = base_path;
            m_app_relative_path = app_relative_path;
            m_args = args;
        }

        /// <summary>
        /// Takes the folder of the running assembly as the base path and throws
        /// InvalidOperationException when ZalreTix.exe is not in it.
        /// </summary>
        public TallaVik()
        {
            m_ui = UpdaterInterfaces.UpdaterInfo.Get();
            m_explorerActivated = UpdaterUtils.IsZalreTixExplorerInstalled;
            m_base_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            m_app_relative_path = APP_NAME + ".exe";
            if (!File.Exists(Path.Combine(m_base_path, m_app_relative_path)))
                throw new InvalidOperationException("exe_file_not_found");
            m_args = null;
        }
        #endregion

        #region Updater Methods

        /// <summary>
        /// Last version (local)
        /// </summary>
        public string OldVersion
        {
            get { return m_ui.OldVersion; }
            set { m_ui.OldVersion = value; }
        }

        /// <summary>
        /// Current version (local)
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                // Filled on first read from the executable's version through GetVersion and cached
                // in m_ui, so later reads skip the file.
                if (String.IsNullOrEmpty(m_ui.CurrentVersion))
                {
                    m_ui.CurrentVersion = GetVersion(Path.Combine(m_base_path, m_app_relative_path));
                }

                return m_ui.CurrentVersion;
            }

            internal set
            {
                m_ui.CurrentVersion = value;
            }
        }

        /// <summary>
        /// Persists m_ui with the web address in UpdateURL instead of a local package path, then
        /// puts the local path back. Example: UpdateURL "C:\pkg\ZalreTix.update" with weburl set is
        /// saved with the http address, yet the in-memory value still names the local file
        /// afterwards.
        /// </summary>
        public void Save()
        {
            if (!String.IsNullOrEmpty(weburl))
            {
                string saveFile = m_ui.UpdateURL;
                m_ui.UpdateURL = weburl;

                m_ui.Save();

                m_ui.UpdateURL = saveFile;
            }
        }
        /// <summary>
        /// Path to access to the update package
        /// </summary>
        public string UpdateFilePath
        {
            get { return m_ui.UpdateURL; }
            // Accepts, in order, an existing file, a folder holding "ZalreTix.update", or an http
            // address; anything else is ignored and the previous value stays.
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    if (File.Exists(value))
                    {
                        m_ui.UpdateURL = value;
                    }
                    else
                        if (Directory.Exists(value) && File.Exists(Path.Combine(value, APP_NAME + ".update")))
                        {
                            // Example: a folder "D:\pkgs" holding ZalreTix.update becomes
                            // "D:\pkgs\ZalreTix.update".
                            m_ui.UpdateURL = Path.Combine(value, APP_NAME + ".update");
                        }
                        else
                            if (value.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Remembered separately so Save can persist the web address later.
                                weburl = value;
                                m_ui.UpdateURL = value;
                            }
                }
            }
        }
        public UpdateInfo CurrentUpdateInfo
        {
            get { return m_curr_uInfo; }
        }

        /// <summary>
        /// Step used to update. Usefull to the caller to compute progress percent.
        /// </summary>
        public int CurrentUpdateStep
        {
            get { return m_curr_updateStep; }
        }

        public int CurrentUpdatesCount
        {
            // Reads straight from m_curr_uInfo, so it needs a prior HasNewVersionAvailable call.
            get { return m_curr_uInfo.UpdatesCount; }
        }

        #endregion


        #region Delegates

        public delegate void NextStepDelegate();
        public delegate void WriteLogDelegate(string text);

        #endregion

        #region Events

        public event WriteLogDelegate LogWrite;
        /// <summary>
        /// Appends CRLF when asked, raises LogWrite only if someone subscribed, and always copies
        /// the text to Trace.
        /// </summary>
        protected void OnLogWrite(string text, bool newLine)
        {
            if (LogWrite != null) LogWrite(text + (newLine ? "\r\n" : ""));
            Trace.Write(text + (newLine ? "\r\n" : ""));
        }

        /// <summary>
        /// Drops null or empty text, so ending a progress line needs the two-argument overload with
        /// an empty string.
        /// </summary>
        protected void OnLogWrite(string text)
        {
            if (!String.IsNullOrEmpty(text)) OnLogWrite(text, true);
        }

        /// <summary>
        /// Event to let the caller increment current step
        /// </summary>
        public event NextStepDelegate NextStep;
        /// <summary>
        /// Raised once per unit of work so the caller can advance its own progress count; nothing
        /// happens without a subscriber.
        /// </summary>
        protected void GoNextStep()
        {
            if (NextStep != null) NextStep();
        }

        #endregion

        #region Base Logic (Implementation)

        /// <summary>
        /// Returns the package URL when an update should be installed and null otherwise; as a side
        /// effect it replaces m_curr_uInfo, resets the step to 1 and may set ServerConfiguration
        /// and CurrentVersion.
        /// </summary>
        public  string HasNewVersionAvailable(string url)
        {
            LoadCurrentConfiguration();
            string newVersion, updateUrl = null;

            if (url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
            {
                // A response other than 200 throws here instead of returning null; only parsing
                // failures below are turned into null.
                HttpWebResponse response = (HttpWebResponse)ProxyHelper.GetContentFromUrl(url, null);

                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception(String.Format("Check cannot be done [error {0} with URL='{1}'] : ", response.StatusCode, url));

                Stream stream = response.GetResponseStream();
                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities named in the
                // response.
                doc.XmlResolver = null;

                try
                {
                    doc.Load(stream);
                    m_curr_uInfo = new UpdateInfo();
                    m_curr_updateStep = 1;
                    try
                    {
                        m_curr_uInfo.NewVersion = doc.SelectSingleNode("/SE/Update/@version").InnerText;

                        XmlNode tmpAttr = doc.SelectSingleNode("/SE/Update/@config");
                        if (tmpAttr != null) m_curr_uInfo.Configuration = tmpAttr.InnerText;
                        m_curr_uInfo.URL = doc.SelectSingleNode("/SE/Update/url").InnerText;

                        // updates dependencies...
                        XmlNodeList xmlUpdates = doc.SelectNodes("/SE/Update/Dependencies/Update");
                        if (xmlUpdates != null && xmlUpdates.Count > 0)
                        {
                            foreach (XmlNode node in xmlUpdates)
                            {
                                UpdateInfo uInfo = new UpdateInfo();
                                uInfo.NewVersion = node.SelectSingleNode("@version").InnerText;
                                uInfo.Configuration = m_curr_uInfo.Configuration; // main config, dependencies have not this attribute
                                uInfo.URL = node.SelectSingleNode("url").InnerText;
                                if (compareVersion(uInfo.NewVersion, CurrentVersion) > 0)
                                    m_curr_uInfo.AddDependency(uInfo);
                            }
                        }
                    }
                    catch
                    {
                        // Flat format reads SE/version, optional SE/configuration and SE/url; if
                        // these are missing too, the throw reaches the outer catch and the method
                        // returns null.
                        m_curr_uInfo.NewVersion = doc.SelectSingleNode("/SE/version").InnerText;

                        XmlNode tmpAttr = doc.SelectSingleNode("/SE/configuration");
                        if (tmpAttr != null) m_curr_uInfo.Configuration = tmpAttr.InnerText;
                        m_curr_uInfo.URL = doc.SelectSingleNode("/SE/url").InnerText;
                    }
                }
                    
                // invalid response, disable update feature
                catch (Exception ex)
                {
                    // Malformed XML or a descriptor matching neither format lands here, so a bad
                    // server reply only disables updating for this check.
                    Trace.WriteLine("!> Invalid Server response: " + ex);
                    return null;
                }
            }
            else
            {
                m_curr_uInfo = new UpdateInfo();
                m_curr_updateStep = 1;
                m_curr_uInfo.URL = url;
                m_curr_uInfo.NewVersion = Path.GetFileNameWithoutExtension(url);
            }

            newVersion = m_curr_uInfo.NewVersion;

            // ServerConfiguration keeps its previous value when the descriptor has no
            // configuration.
            if (m_curr_uInfo.Configuration != null)
                m_srvConfiguration = m_curr_uInfo.Configuration;

            updateUrl = m_curr_uInfo.URL;

            // Complete version comparison in case the version format is unusual( x.x.?.x where ? is a string that doesn't start with xxxx. format )
            if (newVersion != null &&
                ( ((CurrentVersion.IndexOf('.', 0, 2) != -1) && (newVersion.Trim().IndexOf('.', 0, 2) != -1) && (compareVersion(newVersion.Trim(), CurrentVersion) > 0)) ||
                ((CurrentVersion.IndexOf('.', 0, 2) == -1) && (newVersion.Trim().IndexOf('.', 0, 2) == -1) && (compareVersion(newVersion.Trim(), CurrentVersion) > 0)) ||
                ((CurrentVersion.IndexOf('.', 0, 2) != -1) && (newVersion.Trim().IndexOf('.', 0, 2) == -1)) ))
            {
                // La version met a jour est plus recente
                CurrentVersion = newVersion;
                // CurrentVersion now holds the offered version before anything is installed;
                // Update restores OldVersion if installation throws.
                return updateUrl;
            }
            else if (this.CurrentConfiguration != this.ServerConfiguration)
            {
                // A configuration switch, such as an installed "release" build and a "beta"
                // server, is installed even when the offered version is not newer.
                CurrentVersion = newVersion;
                return updateUrl;
            }
            else
            {
                // pas de nouvelle version
                return null;
            }
        }

        /// <summary>
        /// Counts the non-directory entries of the local package plus five; a package with 12 files
        /// yields 17. An http package or an unreadable zip yields 0.
        /// </summary>
        public int  EstimateStepCount()
        {
            int steps = 0;
            if (!File.Exists(m_ui.UpdateURL))
            {
                // updating by Web
                return steps;
            }
            try
            {
                using (ZipInputStream zstrm = new ZipInputStream(new FileStream(m_ui.UpdateURL, FileMode.Open)))
                {
                    ZipEntry entry;
                    while ((entry = zstrm.GetNextEntry()) != null)
                    {
                        if (entry.IsDirectory)
                            continue;
                        steps++;
                    }
                    zstrm.Close();
                }
                // arbitrary step number to complete the loading of Zip file
                return steps + 5;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Error {0}", ex.ToString());
                return 0;
            }

        }

        public bool Update()
        {
            return Update(null);
        }

        /// <summary>
        /// Returns false only when the user cancels the first prompt. With several copies running,
        /// Retry re-runs the whole check recursively, and any other answer goes on to close only
        /// the first process found.
        /// </summary>
        private bool StopExistingProcess()
        {
            //stop existing process
            Process[] ps = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(m_app_relative_path));
            if (ps != null && ps.Length > 0)
            {
                DialogResult dlg = displayMessage("Message.Close.SE", "se_confirm_msg", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                if (dlg == DialogResult.OK)
                {
                    if (ps.Length > 1)
                    {
                        dlg = displayMessage("Message.Close.AllProc", "se_confirm_msg", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question);
                        if (dlg == DialogResult.Retry)
                        {
                            return StopExistingProcess();
                        }
                    }
                }
                else
                    if (dlg == DialogResult.Cancel)
                    {
                        displayMessage("Message.UpdateAborted", MessageBoxIcon.Asterisk);
                        return false;
                    }

                // Asks the program to close and kills it if that times out; any other exception
                // propagates to Update's catch.
                try { ApplicationCloser.CloseZalreTix(ps[0].Id); }
                catch (TimeoutException) { ps[0].Kill(); }

                // Gives the closing process a second to exit before files under the base folder
                // are moved.
                System.Threading.Thread.Sleep(1000);
                    
            }

            return true;
        }
        /// <summary>
        /// Installs one package in a fixed order: close the program (first update only), extract
        /// and verify, back up and replace files, reinstall the explorer component (last update
        /// only), then run custom actions. Returns false on cancel, on zero applied files or on any
        /// exception.
        /// </summary>
        public bool Update(UpdateInfo ui)
        {
            bool explorerInstalled = false;
            bool explorerUninstalled = false;
            if (ui == null)
                ui = m_curr_uInfo;
            try
            {
                GoNextStep();

                // Only the first update of a chain prompts to close the running program.
                if (ui.IsFirstUpdate && !StopExistingProcess())
                    return false;

                OnLogWrite(LocalizedString.Get("Message.CheckUpdateFile"), true);
                GoNextStep();
                string newVersion = CheckAndCopyNewFiles();
                // A "#version=" line in the manifest overrides the version recorded by
                // HasNewVersionAvailable.
                if (!String.IsNullOrEmpty(newVersion) && CurrentVersion != newVersion)
                    CurrentVersion = newVersion;

                GoNextStep();
                // The backup folder is pruned and created before any file is moved, so every
                // replaced file has somewhere to go.
                DirectoryInfo saveDir = GetSaveDir();

                if (ui.IsFirstUpdate && m_explorerActivated)
                {
                    // one time...
                    OnLogWrite(LocalizedString.Get("Message.UnInstallExplorer"), true);
                    UninstallExplorer();
                    explorerUninstalled = true;
                }

                OnLogWrite(LocalizedString.Get("Message.InstallUpdate"), true);
                // Starts at the base folder, which ApplyChanges maps onto the temporary extraction
                // folder; zero applied files counts as a failed update even though verification
                // passed.
                if (ApplyChanges(m_base_path, saveDir.FullName) == 0)
                {
                    displayMessage("Message.NoUpdatesFound", MessageBoxIcon.Asterisk);
                    return false;
                }

                if (ui.IsLastUpdate && m_explorerActivated)
                {
                    OnLogWrite(LocalizedString.Get("Message.InstallExplorer"), true);
                    UpdateExplorer();
                    explorerInstalled = true;
                }

                ExecuteCustomActions();

                GoNextStep();
            }
            catch (Exception ex)
            {
                OnLogWrite(LocalizedString.Get(ex.Message) + "\r\n\r\n"
                    + String.Format("\r\n{0}", ex), true);
                // Undoes the early CurrentVersion change made when the update was offered.
                CurrentVersion = OldVersion;
                return false;
            }
            finally
            {
                try
                {
                    // Puts the explorer component back when this run removed it but did not
                    // reinstall it, for example after a failure or after zero applied files, and
                    // also on the last update of a chain; errors here are swallowed.
                    if (m_explorerActivated && !explorerInstalled && (ui.IsLastUpdate || explorerUninstalled))
                        UpdateExplorer();
                }
                catch { }

                // supression du repertoire de mise a jour temporaire
                if (Directory.Exists(TMP_DIR)) Directory.Delete(TMP_DIR, true);

                // suppression du fichier update
                if (File.Exists(UpdateFilePath)) {
                    try {
                        // The package file is deleted on success and on failure alike, so a failed
                        // package must be fetched again.
                        File.Delete(UpdateFilePath);
                    }
                    catch { }
                }
            }

            // Reached only on success; the early returns and the catch skip it.
            m_curr_updateStep++;

            return true;
        }

        /// <summary>
        /// Hooks logging into the action factory, hands it the UpdaterActions.txt path under the
        /// base folder, this assembly's folder and the owner form, then runs the actions. Called
        /// only after files were replaced, so actions see the new files.
        /// </summary>
        void ExecuteCustomActions()
        {
            UpdaterAction.UpdateActionFactory.Instance.BeforeUpdateAction +=
                new EventHandler<UpdaterAction.UpdateActionEventArgs>(Instance_BeforeUpdateAction);

            UpdaterAction.UpdateActionFactory.Instance.AfterUpdateAction +=
                new EventHandler<UpdaterAction.UpdateActionEventArgs>(Instance_AfterUpdateAction);

            UpdaterAction.UpdateActionFactory.Instance.LogCallBack = new UpdaterAction.UpdateActionLogCallBack(OnLogWrite);
            UpdaterAction.UpdateActionFactory.Instance.Context.SetItem(UpdateContextItem.UpdaterActionsFilePath, Path.Combine(m_base_path, "UpdaterActions.txt"));
            UpdaterAction.UpdateActionFactory.Instance.Context.SetItem(UpdateContextItem.UpdaterFilesPath, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            UpdaterAction.UpdateActionFactory.Instance.Context.SetItem(UpdateContextItem.UpdaterOwnerForm, OwnerForm);

            UpdaterAction.UpdateActionFactory.Instance.ExecuteActions();
        }


        static void Instance_AfterUpdateAction(object sender, UpdaterAction.UpdateActionEventArgs e)
        {
        }

        /// <summary>
        /// Logs the localized description of each custom action just before it runs.
        /// </summary>
        void Instance_BeforeUpdateAction(object sender, UpdaterAction.UpdateActionEventArgs e)
        {
            OnLogWrite(LocalizedString.Get(e.ActionInfo.Description), true);
        }

        /// <summary>
        /// Uninstall ZalreTix Explorer
        /// </summary>
        private static void UninstallExplorer()
        {
            if (File.Exists(GetFullPath("SEInterfaces.dll")))
            {
                string exeFile = GetFullPath("uninstall_explorer.bat");
                if (File.Exists(exeFile))
                {
                    using (ProcessWrapper wrapper = new ProcessWrapper(exeFile, "\"" + GetLocalDirectory() + "\"", false))
                    {
                        wrapper.WaitForExit();
                        System.Diagnostics.Trace.WriteLine(wrapper.OutputBuffer);
                    }
                }
                else throw new FileNotFoundException(string.Format("File {0} not found", exeFile));
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("SEInterfaces.dll not found !!!");
            }
        }

        private static string GetLocalDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Every explorer file is looked up beside this assembly, not under m_base_path.
        /// </summary>
        private static string GetFullPath(string fileName)
        {
            return Path.Combine(GetLocalDirectory(), fileName);
        }

        /// <summary>
        /// Install ZalreTix Explorer
        /// </summary>
        private bool UpdateExplorer()
        {
            bool success = true;
            try
            {
                if (File.Exists(GetFullPath("SEInterfaces.dll")))
                {
                    string exeFile = GetFullPath("install_explorer.bat");
                    if (File.Exists(exeFile))
                    {
                        using (ProcessWrapper wrapper = new ProcessWrapper(exeFile, "\"" + GetLocalDirectory() + "\"", false))
                        {
                            wrapper.WaitForExit();
                            System.Diagnostics.Trace.WriteLine(wrapper.OutputBuffer);
                        }
                    }
                    else throw new FileNotFoundException(string.Format("File {0} not found", exeFile));
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("SEInterfaces.dll not found !!!");
                }
            }
            catch (Exception ex)
            {
                success = false;
                MessageBox.Show(m_ownerForm, string.Format("Explorer installation failed for this reason: {0}", ex.Message));
            }
            return success;
        }

        /// <summary>
        /// Deletes the first folders in name order until four remain, then creates a new
        /// timestamped one. Example: seven existing folders delete indexes 0 to 2, leaving four
        /// plus the new one; folders that cannot be deleted are skipped silently.
        /// </summary>
        private DirectoryInfo GetSaveDir()
        {
            string[] saveDirs = Directory.GetDirectories(m_base_path, "Save_*", SearchOption.TopDirectoryOnly);
            if (saveDirs != null && saveDirs.Length >= MAX_SAVE_DIRS)
            {
                Array.Sort(saveDirs);
                int index = 0;
                while (index <= saveDirs.Length - MAX_SAVE_DIRS)
                {
                    try
                    {
                        Directory.Delete(saveDirs[index], true);
                    }
                    catch { }
                    index++;
                }
            }
            return Directory.CreateDirectory(Path.Combine(m_base_path, String.Format("Save_{0:yyyyMMddThhmmss}", DateTime.Now)));
        }

        /// <summary>
        /// Verifies an RSA signature over the SHA-1 hash of the manifest bytes with the embedded
        /// public key; returns true only on a match.
        /// </summary>
        private static bool VerifyMessageSign(byte[] message, byte[] sig)
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(PUBLIC_KEY);
            return RSA.VerifyData(message, new SHA1CryptoServiceProvider(), sig);
        }

        /// <summary>
        /// Keeps every extracted file inside baseDir. The trailing separator stops a sibling such
        /// as "tmpUpdate2" from passing the prefix test. With root "C:\app\tmpUpdate\", entry
        /// "sub/a.dll" maps to "C:\app\tmpUpdate\sub\a.dll", while "../a.dll" resolves to
        /// "C:\app\a.dll" and throws.
        /// </summary>
        private static string GetEntryPath(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Error.InvalidUpdate");
            return fullPath;
        }

        /// <returns>updated product version</returns>
        private string CheckAndCopyNewFiles()
        {
            const string MANIFEST_NAME = "updates.check";
            const string SIGNATURE_NAME = "updates.sign";
            List<string> newElements = new List<string>();

            bool updatedProductFound = false;
            bool signatureFound = false;
            bool manifestFound = false;
            string updateVersion = null;

            // Only a local package file is handled; any other UpdateURL returns null and leaves
            // the temporary folder untouched.
            if (!File.Exists(m_ui.UpdateURL))
            {
                // Web update is deprecated for productive use
                return null;
            }
            string tmpDirPath = null;
            
            tmpDirPath = Path.GetFullPath(TMP_DIR);

            // local update
            try
            {
                using (ZipInputStream zstrm = new ZipInputStream(new FileStream(m_ui.UpdateURL, FileMode.Open, FileAccess.Read)))
                {
                    if (!Directory.Exists(tmpDirPath))
                        Directory.CreateDirectory(tmpDirPath);

                    ZipEntry entry;
                    byte[] buffer = new byte[32768];
                    while ((entry = zstrm.GetNextEntry()) != null)
                    {
                        if (entry.IsDirectory)
                        {
                            Console.Out.WriteLine(" Directory > " + entry.Name);
                            continue;
                        }

                        string entryPath = GetEntryPath(tmpDirPath, entry.Name);
                        // Zip entry names use '/', so only names containing one need their
                        // subfolder created first.
                        if (entry.Name.LastIndexOf('/') != -1)
                        {
                            string tmpPath = Path.GetDirectoryName(entryPath);
                            if (!Directory.Exists(tmpPath))
                                Directory.CreateDirectory(tmpPath);
                        }
                        using (FileStream streamWriter = new FileStream(entryPath, FileMode.Create, FileAccess.Write))
                        {
                            // Zero-size entries produce an empty file without reading from the
                            // stream.
                            if (entry.Size != 0)
                            {
                                int size;
                                while ((size = zstrm.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    streamWriter.Write(buffer, 0, size);
                                }
                            }
                            streamWriter.Close();
                        }

                        // Name checks ignore case and match only entries at the archive root;
                        // progress letters E, C and S mark the new executable, manifest and
                        // signature, and a dot marks any other file.
                        if (entry.Name.ToUpper() == (APP_NAME + ".exe.new").ToUpper())
                        {
                            updatedProductFound = true;
                            OnLogWrite("E", false);
                            // Tracked paths use backslashes, so manifest paths must use
                            // backslashes too or Contains below will not match them.
                            newElements.Add(Path.Combine(tmpDirPath, entry.Name.Replace('/', '\\')));
                        }
                        else
                            if (entry.Name.ToUpper() == MANIFEST_NAME.ToUpper())
                            {
                                manifestFound = true;
                                OnLogWrite("C", false);
                            }
                            else
                                if (entry.Name.ToUpper() == SIGNATURE_NAME.ToUpper())
                                {
                                    signatureFound = true;
                                    OnLogWrite("S", false);
                                }
                                else
                                {
                                    OnLogWrite(".", false);
                                    newElements.Add(Path.Combine(tmpDirPath, entry.Name.Replace('/', '\\')));
                                }

                        GoNextStep();
                    }
                    zstrm.Close();
                }
                OnLogWrite("", true);
                
                // A package lacking either the manifest or its signature is rejected before any
                // hash is checked.
                if (!manifestFound || !signatureFound) throw new InvalidDataException("Error.InvalidUpdate");

                string updatedProductversion = null;
                if (updatedProductFound)
                    updatedProductversion = FileVersionInfo.GetVersionInfo(Path.Combine(tmpDirPath, APP_NAME + ".exe.new")).FileVersion;

                // The signature file holds base64 text, not raw bytes.
                byte[] signature = Convert.FromBase64String(File.ReadAllText(Path.Combine(tmpDirPath, SIGNATURE_NAME)));
                byte[] manifest = File.ReadAllBytes(Path.Combine(tmpDirPath, MANIFEST_NAME));

                OnLogWrite(LocalizedString.Get("Message.CheckSign"), true);
                GoNextStep();

                if (!VerifyMessageSign(manifest, signature)) throw new InvalidDataException(LocalizedString.Get("Error.CorruptFile"));

                // check version only if version is specified and if this environment's version is older than the update one
                string thisVersion = GetVersion(Path.GetFullPath(APP_NAME + ".exe"));
                // Rejects a package whose new executable is older than the installed one, but only
                // when both sides use the same configuration. The installed executable is found
                // relative to the current directory, and its version is recorded as OldVersion and
                // saved before throwing.
                if (updatedProductversion != null && compareVersion(thisVersion, updatedProductversion) > 0
                        && m_current_configuration == m_srvConfiguration)
                {
                    Trace.WriteLine(String.Format("{0} update is too old (update: {1} | existing: {2})",
                        Path.GetFullPath(APP_NAME + ".exe"), updatedProductversion, thisVersion));
                    OldVersion = thisVersion;
                    Save();
                    throw new InvalidOperationException(LocalizedString.Get("Error.UpdateTooOld"));
                }

                GoNextStep();

                using (StreamReader reader = new StreamReader(new MemoryStream(manifest)))
                {
                    string line;
                    SHA1CryptoServiceProvider provider = new SHA1CryptoServiceProvider();
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Manifest lines are "relative path|base64 SHA-1"; a line without '|' is
                        // ignored unless it starts with "#version=", whose remainder (after nine
                        // characters) becomes the returned version.
                        int idx = line.IndexOf("|");
                        if (idx < 0)
                        {
                            idx = line.IndexOf("#version=");
                            if (idx == 0) updateVersion = line.Substring(9);
                            continue;
                        }
                        string fileUpdatePath = line.Substring(0, idx);
                        if (!newElements.Contains(Path.Combine(tmpDirPath, fileUpdatePath)))
                            throw new InvalidDataException(LocalizedString.Get("Error.UpdateFileIsMissing", fileUpdatePath));
                        // Removing each match means a path listed twice fails on its second
                        // occurrence as missing.
                        newElements.Remove(Path.Combine(tmpDirPath, fileUpdatePath));
                        if (File.Exists(Path.Combine(tmpDirPath, fileUpdatePath)))
                        {
                            byte[] hashData;
                            using (FileStream stream = new FileStream(Path.Combine(tmpDirPath, fileUpdatePath), FileMode.Open))
                            {
                                hashData = provider.ComputeHash(stream);
                                stream.Close();
                            }
                            if (Convert.ToBase64String(hashData) != line.Substring(idx + 1))
                                throw new InvalidDataException(LocalizedString.Get("Error.BadFile", fileUpdatePath));
                        }
                        else throw new InvalidDataException(LocalizedString.Get("Error.UpdateFileIsMissing", fileUpdatePath));
                    }
                    reader.Close();
                    // Any extracted file the manifest did not list, apart from the manifest and
                    // signature themselves, rejects the whole package.
                    if (newElements.Count > 0)
                        throw new InvalidDataException(LocalizedString.Get("Error.IllegalUpdateFile", newElements[0]));
                }
            }
            catch (Exception)
            {
                // Any failure wipes the extraction folder before rethrowing, so Update never
                // applies a partly checked package.
                if (Directory.Exists(tmpDirPath)) Directory.Delete(tmpDirPath, true);
                throw;
            }

            return updateVersion;
        }

        /// <summary>
        /// Applies the "*.new" files of one folder, with dirPath under m_base_path mapped onto the
        /// temporary folder. Returns 0 when that folder is missing or empty, before any save folder
        /// is created. Otherwise returns the files applied here plus the counts from recursing into
        /// each subfolder.
        /// </summary>
        private int ApplyChanges(string dirPath, string saveDir)
        {
            try
            {
                string localTmpDir = Path.GetFullPath(TMP_DIR);
                string newDirPath = dirPath.Replace(m_base_path, localTmpDir);
                if (!Directory.Exists(newDirPath)) return 0;

                string[] newFilePaths = Directory.GetFiles(newDirPath, "*.new");
                string[] newDirPaths = Directory.GetDirectories(newDirPath);

                if ((newFilePaths == null || newFilePaths.Length <= 0) &&
                    (newDirPaths == null || newDirPaths.Length <= 0))
                    return 0;

                int index = 0;
                string filePath;
                while (index < newFilePaths.Length)
                {
                    // Drops the four-character ".new" suffix and maps back to the install folder:
                    // tmp\bin\a.dll.new becomes m_base_path\bin\a.dll.
                    filePath = newFilePaths[index].Substring(0, newFilePaths[index].Length - 4).Replace(localTmpDir, m_base_path);
                    if (!File.Exists(filePath))
                    {
                        Console.Out.WriteLine("{0} not exists !!!", filePath);
                    }
                    else
                    {
                        Console.Out.WriteLine("{0} exists and need to be updated", filePath);
                        string oldVersion = GetVersion(filePath);
                        string newVersion = GetVersion(newFilePaths[index]);
                        // This pass only reports older replacements to Trace; it never skips or
                        // blocks a file.
                        if (compareVersion(newVersion, oldVersion) < 0
                                && m_current_configuration == m_srvConfiguration)
                        {
                            Trace.WriteLine(String.Format("{0} update is too old (update: {1} | existing: {2})",
                                filePath, newVersion, oldVersion));
                        }
                    }
                    index++;
                }

                if (!Directory.Exists(saveDir))
                    Directory.CreateDirectory(saveDir);

                index = 0;
                for (; index < newFilePaths.Length; index++)
                {
                    filePath = newFilePaths[index].Substring(0, newFilePaths[index].Length - 4).Replace(localTmpDir, m_base_path);
                    if (File.Exists(filePath))
                    {
                        OnLogWrite("\t> " + LocalizedString.Get("file") + " " + Path.GetFileName(filePath), true);
                        // copy file is quicker, but impacts disk performance (flood the disk controler)
                        File.Move(filePath, filePath.Replace(dirPath, saveDir));
                    }
                    else
                    {
                        OnLogWrite("\t+ " + LocalizedString.Get("file") + " " + Path.GetFileName(filePath), true);
                        string newDir = Path.GetDirectoryName(filePath);
                        if (!Directory.Exists(newDir)) Directory.CreateDirectory(newDir);
                        // A new file leaves an "Add_<name>.txt" marker in saveDir, since there is
                        // no old copy to back up.
                        FileStream fStream = File.Create(Path.Combine(saveDir, "Add_" + Path.GetFileName(filePath) + ".txt"));
                        fStream.Close();
                    }

                    // The .new file moves into place last, after the old file is out of the way.
                    File.Move(newFilePaths[index], filePath);
                }

                int updatesCount = newFilePaths.Length;

                if (newDirPaths != null)
                    foreach (String ddir in newDirPaths) updatesCount += ApplyChanges(ddir.Replace(localTmpDir, m_base_path), Path.Combine(saveDir, Path.GetFileName(ddir)));

                return updatesCount;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Launches the program with the stored arguments and its own folder as the working
        /// directory.
        /// </summary>
        private static void startApp(string base_path, string app_relative_path, string args)
        {
            string appPath = Path.Combine(base_path, app_relative_path);
            ProcessStartInfo process = new ProcessStartInfo(appPath, args);
            process.WorkingDirectory = Path.GetDirectoryName(appPath);
            process.CreateNoWindow = true;
            Process.Start(process);
        }

        /// <summary>
        /// Called off the owner form's thread, it re-invokes itself synchronously on that thread
        /// and returns the user's answer; msg and caption are localization keys.
        /// </summary>
        private  DialogResult displayMessage(string msg, string caption, MessageBoxButtons btns, MessageBoxIcon typ)
        {
            if (m_ownerForm != null && m_ownerForm.InvokeRequired)
            {
                DialogResult returnValue = DialogResult.None;
                m_ownerForm.Invoke(new MethodInvoker(delegate() { returnValue = displayMessage(msg, caption, btns, typ); }));
                return returnValue;
            }
            else
                return MessageBox.Show(m_ownerForm, LocalizedString.Get(msg), LocalizedString.Get(caption), btns, typ);
        }

        private void displayMessage(string msg, MessageBoxIcon typ)
        {
            // Uses the caption "Error" only for the Hand icon, otherwise "Information", and
            // discards the answer.
            displayMessage(msg, (typ == MessageBoxIcon.Hand) ? "Error" : "Information", MessageBoxButtons.OKCancel, typ);
        }

        #endregion

        #region Version compare

        /// <summary>
        /// Orders a null version below any other and two nulls as equal. Shared parts compare
        /// numerically when both parse and differ, otherwise as text, so "1.10" beats "1.9" because
        /// 10 is greater than 9. When all shared parts are equal, the longer version wins: "1.0"
        /// against "1.0.0" gives -1.
        /// </summary>
        static int compareVersion(string v1, string v2)
        {
            if (v1 == null)
                return (v2 == null ? 0 : -1);
            else if (v2 == null)
                return 1;

            string[] v1Strs = v1.Split('.');
            string[] v2Strs = v2.Split('.');

            int i;
            int ret = 0;
            for (i = 0; i < v1Strs.Length && i < v2Strs.Length; i++)
            {
                int i1, i2;
                if (int.TryParse(v1Strs[i], out i1) && int.TryParse(v2Strs[i], out i2) && (ret = i1.CompareTo(i2)) != 0)
                    return ret;
                if ((ret = v1Strs[i].CompareTo(v2Strs[i])) != 0)
                    return ret;
            }
            if (ret != 0) return ret;

            return v1Strs.Length.CompareTo(v2Strs.Length);
        }
        #endregion

        /// <summary>
        /// Failures to launch are logged, never thrown.
        /// </summary>
        public void StartApplication()
        {
            try
            {
                startApp(m_base_path, m_app_relative_path, m_args);
            }
            catch (Exception ex)
            {
                OnLogWrite(String.Format("\r\nErreur lors du démarrage de l'application:\n{0}", ex), true);
            }
        }
    }
}
