using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Configuration.Install;

using Com.EltaNex.Common.Localization;

using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using FSHelper = Com.EltaNex.Common.ToolBox.FileHelper;


using System.Net;
using System.Text;
using System.Globalization;

using Microsoft.Win32;
using Com.EltaNex.Updater;
using System.Threading;


using ZalreTixInstaller;

namespace Com.EltaNex.Applications
{
    [System.ComponentModel.RunInstaller(true)]
    public class ZalreTixInstaller : System.Configuration.Install.Installer
    {
        #region Variables

        public static readonly String WIN_2000 = "Windows 2000";

        public static readonly String WIN_95 = "Windows 95";

        public static readonly String WIN_98 = "Windows 98";

        public static readonly String WIN_ME = "Windows Me";

        public static readonly String WIN_NT_35 = "Windows NT 3.51";

        public static readonly String WIN_NT_40 = "Windows NT 4.0";

        public static readonly String WIN_VISTA = "Windows Vista";

        public static readonly String WIN_XP = "Windows XP";

        private const string DB = "SEDB";

        private const string WINDOW_NAME = "ZalreTix";

        private const string INSTALLED_GAC_KEY = "InstalledInGAC";

        private const string SE_EXECUTABLE = "ZalreTix.exe";

        private const string SE_EXECUTABLE_CONFIG_FILE = "ZalreTix.exe.user.config";

        private const string regKey = "Software\\DrareNor";

        private const uint CLSCTX_INPROC_SERVER = 1;

        private const int STGM_READWRITE = 2;

        private const uint SLDF_RUNAS_USER = 0x2000;

        private static string m_installPath = null;

        private string m_exeFile = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private static object SyncRoot = new Object();

        private global::ZalreTixInstaller.InstallForm _progressForm;

        private string m_sePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SE");
        #endregion

        #region External Functions
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        #endregion

        public ZalreTixInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion

        #region Log
        /// <summary>
        /// Log error
        /// </summary>
        /// <param name="error"></param>
        public static void WriteLog(Object error)
        {
            if (error == null) return;
            // Only string arguments are written. null and any other object, an Exception included,
            // are ignored.
            if (!(error is String)) return;

            string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            StreamWriter writer;
            // The type-wide lock keeps concurrent calls in this process from interleaving in the
            // log file.
            lock (typeof(ZalreTixInstaller))
            {
                // Every I/O failure is ignored, so logging can never break install or uninstall.
                try
                {
                    writer = File.AppendText(Path.Combine(logFolder, "ZalreTix_Install.log"));
                    try
                    {
                        // A separator line follows each entry, so multi-line messages stay
                        // grouped.
                        writer.WriteLine(error + "\r\n----------------------------");

                        /// Close the stream.
                        writer.Close();
                    }
                    finally
                    {
                        if (writer != null)
                            writer.Dispose();
                    }

                }
                catch
                {

                }
            }
        }
        #endregion

        #region Registry
        private static void GrantAllAccess(RegistryKey key)
        {
            // Sid for All Users
            SecurityIdentifier sid = new SecurityIdentifier("S-1-1-0");

            // Create new rule giving full control for "Everyone"
            RegistrySecurity RS = new RegistrySecurity();
            // S-1-1-0 is the well-known Everyone SID. ContainerInherit passes the rule on to
            // subkeys created under this key.
            RegistryAccessRule rule = new RegistryAccessRule(
            sid,
            RegistryRights.FullControl,
            InheritanceFlags.ContainerInherit,
            PropagationFlags.None,
            AccessControlType.Allow);

            // Add the rule to the registry security and apply it
            RS.AddAccessRule(rule);

            try
            {
                key.SetAccessControl(RS);
            }
            catch (PlatformNotSupportedException)
            {
                // Mono keeps no access rules on registry keys: the key keeps its default access
            }
        }

        private static void UnSetVirtualize(String path)
        {
            RegistryKey localmachine = Registry.LocalMachine;
            // HKLM needs write access. A failure to open or create is not caught here, so it
            // aborts Install.
            RegistryKey key = localmachine.OpenSubKey(path, true);
            if (key == null)
                key = localmachine.CreateSubKey(path);
            GrantAllAccess(key);
            if (path.Equals(regKey, StringComparison.InvariantCultureIgnoreCase))
            {
                // With false, a missing value is not an error.
                key.DeleteValue("UPDL", false);
            }

            string regAppPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "reg.exe");
            if (System.IO.File.Exists(regAppPath))
            {
                //RegKeyFlags //FLAG examples: HKCU, HKLM, HKCR, HKCC or HKU
                //RegKeyOperation //SET == enable, UNSET == disable,    DISABLE_ALL == disable all flags
                //RegKeyFlagType // KEY_WOW64_64KEY, KEY_WOW64_32KEY, KEY_WOW64_DEFAULT, USE_DEFAULT, DONT_VIRTUALIZE, DONT_ADD_NEW, DONT_DELETE_EXISTING,  IS_NOT_REFLECTED, IS_REFLECTED, ALL
                //flags HKLM\SOFTWARE\foo SET DONT_VIRTUALIZE
                string args = String.Format("flags HKLM\\{0} SET DONT_VIRTUALIZE", path);
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(regAppPath, args);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                // reg.exe is started without waiting, and its result is not checked. If reg.exe is
                // absent, this step is skipped.
                Process process = Process.Start(psi);
            }
        }
        #endregion


        /// <summary>
        /// Performs the installation using ZalreTix install
        /// </summary>
        /// <param name="stateSaver">Keep info for rollback</param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Both keys are created if needed, opened to Everyone and flagged before the trial
            // region below uses the HKLM key.
            UnSetVirtualize(regKey);
            UnSetVirtualize("Software\\SE");

#region Secure trial period
            byte[] hkcu = { 0x53, 0x4F, 0x46, 0x54, 0x57, 0x41, 0x52, 0x45, 0x5C, 0x53, 0x45 };
            byte[] dbins = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER");

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(System.Text.Encoding.ASCII.GetString(hkcu), true);
                if (key == null)
                    key = Registry.LocalMachine.CreateSubKey(System.Text.Encoding.ASCII.GetString(hkcu));
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    // Key and IV both come from this one derivation: the first GetBytes call gives
                    // the key, the second the IV. The password and the salt (the assembly's public
                    // key) are fixed, so a later install derives the same pair and can read the
                    // value written at first install. Changing the password, the salt or the order
                    // of the two calls makes stored values unreadable. The salt must be at least
                    // eight bytes, so the assembly must carry a public key.
                    System.Security.Cryptography.Rfc2898DeriveBytes rfc = new System.Security.Cryptography.Rfc2898DeriveBytes(System.Text.Encoding.ASCII.GetString(dbins), Assembly.GetExecutingAssembly().GetName().GetPublicKey());
                    System.Security.Cryptography.RijndaelManaged crypto = new System.Security.Cryptography.RijndaelManaged();
                    // The presence of this value decides the branch: the first install stamps the
                    // current time, and every later install reads that stamp back and checks its
                    // age.
                    if (key.GetValue(System.Text.Encoding.ASCII.GetString(dbins)) == null) // write now
                    {
                        // BlockSize is in bits, so each GetBytes call here takes BlockSize / 8
                        // bytes, e.g. 128 / 8 = 16 bytes for the key and 16 for the IV.
                        System.Security.Cryptography.ICryptoTransform enc = crypto.CreateEncryptor(
                            rfc.GetBytes(crypto.BlockSize / 8),
                            rfc.GetBytes(crypto.BlockSize / 8)
                            );
                        System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, enc,
                            System.Security.Cryptography.CryptoStreamMode.Write);
                        // Only the 8 bytes of the UTC tick count are encrypted. With the default
                        // PKCS7 padding they fill one 16-byte block, so the stored registry value
                        // is 16 bytes.
                        cs.Write(BitConverter.GetBytes(DateTime.Now.ToUniversalTime().Ticks), 0, 8);
                        cs.Close();
                        key.SetValue(System.Text.Encoding.ASCII.GetString(dbins), ms.ToArray());
                    }
                    else // read then
                    {
                        System.Security.Cryptography.ICryptoTransform dec = crypto.CreateDecryptor(
                            rfc.GetBytes(crypto.BlockSize / 8),
                            rfc.GetBytes(crypto.BlockSize / 8)
                            );
                        System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, dec,
                            System.Security.Cryptography.CryptoStreamMode.Write);
                        byte[] buf = key.GetValue(System.Text.Encoding.ASCII.GetString(dbins)) as byte[];
                        cs.Write(buf, 0, buf.Length);
                        cs.Close();
                        // new DateTime(ticks) has Kind Unspecified, and ToLocalTime treats
                        // Unspecified as UTC, which matches the UTC ticks written in the other
                        // branch.
                        DateTime cret = new DateTime(BitConverter.ToInt64(ms.ToArray(), 0));
                        DateTime lret = cret.ToLocalTime();
                        // +30 days for SE trial period
                        if (DateTime.Now.AddDays(-30).CompareTo(lret) > 0)
                        {
                            System.Windows.Forms.MessageBox.Show(GetWindowsInstaller(),
                                LocalizedString.Get("cannot_install_se") + "  " + LocalizedString.Get("Error.TryInstallPrivateAfterExpire"),
                                LocalizedString.Get("error_during_install"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                            throw new System.Exception("Installation After Trial Expiration");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Registry and crypto failures in this region are traced without stopping the
                // install.
                System.Diagnostics.Trace.WriteLine(ex);
                // not interesting
            }
#endregion

            //install SE
            InstallSE(stateSaver);
        }


        #region Uninstall
        /// <summary>
        /// Set setup autorun on windows start in registry
        /// </summary>
        /// <param name="b">enable</param>
        private static void SetAutomaticStartup(bool b)
        {
            WriteLog(String.Format("SetAutomaticStartup to {0} begin", b));

            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            string name = WINDOW_NAME;


            try
            {
                RegistryKey localKey = Registry.LocalMachine.OpenSubKey(key, true);
                // Any machine-wide Run entry is removed so that only the per-user entry is kept. A
                // missing key or value is ignored.
                if (localKey.GetValue(name) != null)
                    localKey.DeleteValue(name);
            }
            catch
            {

            }

            RegistryKey usedKey = Registry.CurrentUser.OpenSubKey(key, true);

            if (b)
            {
                // The value is the quoted exe path from this assembly's folder followed by
                // --minimized, so paths with spaces still start correctly.
                usedKey.SetValue(name, String.Format("\"{0}\"", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SE_EXECUTABLE)) + " --minimized",
                    RegistryValueKind.String);
            }
            else
            {
                if (usedKey.GetValue(name) != null)
                    usedKey.DeleteValue(name);
            }

            WriteLog(String.Format("SetAutomaticStartup to {0} ... OK", b));
        }

        /// <summary>
        /// Delete shortuts
        /// </summary>
        private static void DeleteShortCuts()
        {
            WriteLog("DeleteShortCuts begin");

            String shortCutLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "DrareNor");

            if (Directory.Exists(shortCutLocation))
            {
                //delete all files on menu
                String[] files = Directory.GetFiles(shortCutLocation);

                foreach (String file in files)
                {
                    // Each file is deleted under its own catch, so one locked file does not stop
                    // the rest.
                    try
                    {
                        if (System.IO.File.Exists(file))
                        {
                            FSHelper.SecureFileDelete(file);
                            WriteLog(String.Format("\t _DeleteShortCut {0}  ... OK", file));
                        }
                        else
                            WriteLog(String.Format("\t _DeleteShortCut '{0}' not found", file));
                    }
                    catch (Exception ex)
                    {
                        WriteLog(String.Format("\t _DeleteShortCut failed for '{0}' : {1}", file, ex.Message));
                    }
                }
            }

            //delete folder on menu - if exists
            if (Directory.Exists(shortCutLocation))
            {
                DeletePath(shortCutLocation, false);
            }

            // drop SE icon on Desktop
            String desktopFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ZalreTix.lnk");
            FSHelper.SecureFileDelete(desktopFile);


            WriteLog("DeleteShortCuts begin");
        }

        /// <summary>
        /// Create setup shortcuts
        /// </summary>
        private static void CreateShortcuts()
        {
            WriteLog("CreateShortcuts begin");

            String installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String shortCutLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "DrareNor");

            if (!Directory.Exists(shortCutLocation))
                Directory.CreateDirectory(shortCutLocation);

            /// DOCUMENTATION
            CreateShortcuts(Path.Combine(installPath, "Doc\\Quick_Guide.pdf"),
                LocalizedString.Get("Quick_Guide") + ".lnk",
                shortCutLocation,
                "",
                installPath, null, true,
                null);

            /// ZALRETIX DESKTOP
            String desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            CreateShortcuts(Path.Combine(installPath, SE_EXECUTABLE), "ZalreTix.lnk",
                desktopFolder,
                WINDOW_NAME,
                null,
                "",
                false,
                null);

            /// ZALRETIX MENU
            CreateShortcuts(Path.Combine(installPath, SE_EXECUTABLE), "ZalreTix.lnk",
                shortCutLocation,
                WINDOW_NAME,
                null,
                null,
                false,
                null);


            /// UPDATE TOOL
            CreateShortcuts(Path.Combine(installPath, "TallaVik.exe"), LocalizedString.Get("Title.Update") + ".lnk",
                shortCutLocation,
                "",
                installPath,
                null,
                true,
                null);

            /// BUGREPORT TOOL
            CreateShortcuts(Path.Combine(installPath, "BugReport.exe"),
                LocalizedString.Get("Menu.BugReport") + ".lnk",
                shortCutLocation,
                "",
                installPath,
                null,
                false,
                null);

            /// UPGRADE TO PRO
            CreateShortcuts(Path.Combine(installPath, "TallaVik.exe"),
                LocalizedString.Get("Menu.Upgrade") + ".lnk",
                shortCutLocation,
                "",
                installPath,
                "--upgrade2pro",
                false,
                Path.Combine(installPath, "Helper\\Icon\\SE_Pro.ico"));

            //EXPLORER SCRIPTS
            FixExplorer(Path.Combine(installPath, "install_explorer.bat"), installPath);
            // FixExplorer must rewrite the script before the shortcut points at it.
            // SetRunasOnScript needs the .lnk file already saved and has to build exactly the same
            // localized name to find it.
            String iconPath = Path.Combine(installPath, "Helper\\Icon\\ActivateExplorer.ico");
            CreateShortcuts(Path.Combine(installPath, "install_explorer.bat"), LocalizedString.Get("install_explorer") + ".lnk",
                shortCutLocation,
                 "", installPath, null, true, iconPath);
            // The flag change applies only to the shortcut file, not to the script it targets.
            SetRunasOnScript(Path.Combine(shortCutLocation, LocalizedString.Get("install_explorer") + ".lnk"));

            FixExplorer(Path.Combine(installPath, "uninstall_explorer.bat"), installPath);
            iconPath = Path.Combine(installPath, "Helper\\Icon\\DesactivateExplorer.ico");
            CreateShortcuts(Path.Combine(installPath, "uninstall_explorer.bat"), LocalizedString.Get("uninstall_explorer") + ".lnk",
                shortCutLocation,
                "", installPath, null, true, iconPath);
            SetRunasOnScript(Path.Combine(shortCutLocation, LocalizedString.Get("uninstall_explorer") + ".lnk"));
            WriteLog("CreateShortcuts ... OK");
        }

        /// <summary>
        /// Fix install_explorer.bat & uinstall_explorer.bat with current path
        /// replace : rem #CD#
        /// by : cd "installPath"
        /// </summary>
        private static void FixExplorer(String file, String path)
        {
            if (System.IO.File.Exists(file))
            {
                // On any read or write failure the script is left unchanged. Every "rem #CD#"
                // occurrence is replaced, not just the first one.
                try
                {
                    String text = System.IO.File.ReadAllText(file);
                    text = text.Replace("rem #CD#", String.Format("cd \"{0}\"", path));
                    System.IO.File.WriteAllText(file, text);
                }
                catch
                {
                    //ignore
                }
            }
        }

        /// <summary>
        /// Set run as ON on vista
        /// </summary>
        /// <param name="file"></param>
        private static void SetRunasOnScript(String file)
        {
            String os = GetOSName();
            WriteLog(String.Format("SetRunasOnScript for OS:{0}, FE={1}, file={2}", os, System.IO.File.Exists(file), file));
            // GetOSName maps every major version 6 to WIN_VISTA, so all 6.x versions take this
            // path. Any version that GetOSName does not name is skipped.
            if ((!string.IsNullOrEmpty(os)) && os == WIN_VISTA)
            {
                if (System.IO.File.Exists(file))
                {
                    System.Runtime.InteropServices.ComTypes.IPersistFile linkFile = null; ;
                    UpdaterInterfaces.WindowsAPI.IShellLinkDataList d = null;
                    try
                    {
                        IntPtr pLink;
                        // The link object is created through the IShellLinkDataList IID.
                        // IPersistFile and IShellLinkDataList are then both taken from that same
                        // pointer.
                        if (UpdaterInterfaces.WindowsAPI.CoCreateInstance(
                            ref UpdaterInterfaces.WindowsAPI.CLSID_ShellLink,
                            IntPtr.Zero,
                            CLSCTX_INPROC_SERVER,
                            ref UpdaterInterfaces.WindowsAPI.IID_IShellLinkDataList,
                            out pLink) == 0)
                        {
                            linkFile = Marshal.GetTypedObjectForIUnknown(pLink, typeof(IPersistFile)) as IPersistFile;
                            if (linkFile != null)
                            {
                                // Load file
                                linkFile.Load(file, STGM_READWRITE);

                                IntPtr pLinkDataList;
                                if (Marshal.QueryInterface(pLink, ref UpdaterInterfaces.WindowsAPI.IID_IShellLinkDataList, out pLinkDataList) == 0)
                                {
                                    d = Marshal.GetTypedObjectForIUnknown(pLinkDataList, typeof(UpdaterInterfaces.WindowsAPI.IShellLinkDataList)) as UpdaterInterfaces.WindowsAPI.IShellLinkDataList;
                                    if (d != null)
                                    {
                                        UInt32 flags;
                                        if (d.GetFlags(out flags) == 0)
                                        {
                                            // Set flags
                                            flags = flags | SLDF_RUNAS_USER;
                                            if (d.SetFlags(flags) == 0)
                                            {
                                                // A null file name saves back to the file loaded
                                                // above. This is reached only when GetFlags and
                                                // SetFlags both returned 0 (S_OK).
                                                linkFile.Save(null, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (linkFile != null)
                            Marshal.ReleaseComObject(linkFile);
                        if (d != null)
                            Marshal.ReleaseComObject(d);
                    }
                }
            }
        }

        /// <summary>
        /// Create shortcuts
        /// </summary>
        /// <param name="targetFile">path to shortcut target file</param>
        /// <param name="shortCutName">shortcut name</param>
        /// <param name="shortCutPath">shortcut target complete path</param>
        /// <param name="shortCutDescription">shortcut description</param>
        /// <param name="workingDirectory">shortcut working directory</param>
        /// <param name="argument">shortcut argument</param>
        /// <param name="encloseArgument">enclose argument in quotes</param>
        /// <param name="iconPath">path to a file containing an icon</param>
        private static void CreateShortcuts(String targetFile,
            String shortCutName,
            String shortCutPath,
            String shortCutDescription,
            String workingDirectory,
            String argument,
            Boolean encloseArgument,
            String iconPath)
        {
            IWshRuntimeLibrary.WshShellClass shell;
            String shortCutTarget = Path.Combine(shortCutPath, shortCutName);
            shell = new IWshRuntimeLibrary.WshShellClass();

            WriteLog(String.Format("\t> {0}", LocalizedString.Get("Message.UpdateShortcut", shortCutName)));

            try
            {
                // Any old shortcut is removed first, so the link is always rebuilt from these
                // arguments. If deletion failed and the file remains, nothing is written.
                FSHelper.SecureFileDelete(shortCutTarget);
            }
            catch
            {
            }
            if (!System.IO.File.Exists(shortCutTarget))
            {
                IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortCutTarget);
                // A null working directory leaves the shell default. An empty string is assigned
                // as given.
                if (workingDirectory != null)
                    link.WorkingDirectory = workingDirectory;
                link.TargetPath = targetFile;
                if (!String.IsNullOrEmpty(argument))
                {
                    // When encloseArgument is set, the argument is wrapped in quotes, e.g.
                    // --upgrade2pro becomes "--upgrade2pro". A null or empty argument leaves
                    // Arguments unset in either case.
                    if (encloseArgument) link.Arguments = String.Format("\"{0}\"", argument);
                    else link.Arguments = argument;
                }
                link.Description = shortCutDescription;
                // The icon is set only when the icon file exists. Otherwise the shortcut keeps the
                // icon the shell picks for the target.
                if (!string.IsNullOrEmpty(iconPath) && File.Exists(iconPath))
                    link.IconLocation = iconPath;
                link.Save();
            }
        }
        #endregion

        /// <summary>
        /// Install SE assembly in GAC if exist.
        /// </summary>
        private static void InstallGacAssemblies()
        {
            WriteLog("InstallGacAssemblies begin");

            String installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


            String batFile = Path.Combine(installPath, "install_explorer.bat");

            if (File.Exists(batFile))
            {
                // The install folder is passed quoted so that paths with spaces stay one argument.
                // The call blocks until the script exits, and its output is logged afterwards.
                using (ProcessWrapper wrapper = new ProcessWrapper(batFile, String.Format("\"{0}\"", installPath), false))
                {
                    wrapper.WaitForExit();
                    WriteLog(wrapper.OutputBuffer);
                }
            }

            WriteLog("InstallGacAssemblies ... OK");
        }

        private static void UnInstallGacAssemblies()
        {
            WriteLog("UnInstallGacAssemblies begin");

            // m_installPath must already be set by Uninstall or InstallSE, because Path.Combine
            // throws on null.
            String batFile = Path.Combine(m_installPath, "uninstall_explorer.bat");

            if (File.Exists(batFile))
            {
                using (ProcessWrapper wrapper = new ProcessWrapper(batFile, String.Format("\"{0}\"", m_installPath), false))
                {
                    wrapper.WaitForExit();
                    WriteLog(wrapper.OutputBuffer);
                }
            }

            WriteLog("UnInstallGacAssemblies ... OK");
        }

        /// <summary>
        /// Debug dialog
        /// </summary>
        /// <param name="where"></param>
        private void ShowContext(String where)
        {
            StringBuilder text = new StringBuilder();
            StringDictionary keys = Context.Parameters;
            text.Append("From " + where + "\n");

            if (Context.Parameters.Count > 0)
            {
                foreach (String skey in Context.Parameters.Keys)
                {
                    text.AppendFormat("String={0} Value= {1}\n",
                        skey, Context.Parameters[skey]);
                }
            }
            MessageBox.Show(text.ToString());
        }

        /// <summary>
        /// Setup good installed
        ///         
        /// </summary>
        /// <param name="savedState"></param>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            try
            {
                WriteLog("Commit begin");

                //parameters
                if (Context != null && Context.Parameters != null && Context.Parameters.ContainsKey("lang"))
                {
                    // m_installPath must already be set by InstallSE in this process.
                    UpdateAppSettings(Path.Combine(m_installPath, SE_EXECUTABLE), "language", Context.Parameters["lang"]);
                    // The culture is set before CreateShortcuts, because the shortcut names and
                    // the names SetRunasOnScript looks up are both localized with it.
                    LocalizedString.CurrentCulture = new CultureInfo(Context.Parameters["lang"]);
                }

                //create shortcuts
                CreateShortcuts();

                //get XP shell extension
                if (savedState != null)
                    savedState.Add(INSTALLED_GAC_KEY, "true");
                InstallGacAssemblies();

                //automatic startup
                SetAutomaticStartup(true);

                // As at the GAC flag, Add throws on a duplicate key.
                if (savedState != null)
                    savedState.Add("AutoStartup", "true");

                base.Commit(savedState);

                // execute WaitFor.exe to start SE
                StringBuilder builder = new StringBuilder();
                String pid = ZalreTixInstaller.GetMainInstallerPID(builder).ToString();

                WriteLog(builder + " > Wait For [" + pid + "]");
                {
                    Process.Start(new ProcessStartInfo(System.IO.Path.Combine(m_installPath, "WaitFor.exe"), pid)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WorkingDirectory = m_installPath
                    });
                }

                WriteLog("Commit ... OK");
            }
            catch (Exception ex)
            {
                WriteLog("Commit ... Pas OK\n" + ex);
                try
                {
                    System.Windows.Forms.MessageBox.Show(GetWindowsInstaller(),
                        LocalizedString.Get("cannot_install_se") + String.Format("  {0}", ex),
                        LocalizedString.Get("error_during_install"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                catch (Exception exp)
                {
                    System.Windows.Forms.MessageBox.Show(GetWindowsInstaller(),
                        "cannot_install_se" + String.Format("\n / Error:  {0}", ex) + String.Format("\n / Error:  {0}", exp),
                        "error !",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        private static IWin32Window GetWindow(string windowClass, string windowName)
        {
            IntPtr installerHandle = global::ZalreTixInstaller.SQLServer.WindowsHelper.FindWindow(windowClass, windowName);
            // WindowHandler rejects a zero handle, so the miss is turned into null here.
            // MessageBox.Show accepts a null owner.
            if (installerHandle == IntPtr.Zero) return null;
            return new WindowHandler(installerHandle);
        }

        private static int GetMainInstallerPID(StringBuilder builder)
        {
            builder.Append('.');
            // The lookups run in order. Each attempt adds one '.' to the builder, so "." in the
            // log means the first lookup succeeded and "...." means the fourth was reached.
            IntPtr hWnd = global::ZalreTixInstaller.SQLServer.WindowsHelper.FindWindow("#32770 (Dialog)", "Windows Installer");
            if (hWnd == IntPtr.Zero)
            {
                builder.Append('.');
                hWnd = global::ZalreTixInstaller.SQLServer.WindowsHelper.FindWindow("#32770 (Dialog)", WINDOW_NAME);
                if (hWnd == IntPtr.Zero)
                {
                    builder.Append('.');
                    hWnd = global::ZalreTixInstaller.SQLServer.WindowsHelper.FindWindow(null, "Windows Installer");
                    if (hWnd == IntPtr.Zero)
                    {
                        builder.Append('.');
                        hWnd = global::ZalreTixInstaller.SQLServer.WindowsHelper.FindWindow(null, WINDOW_NAME);
                    }
                }
            }
            // 0 is returned when no window is found, and 0 is passed on to WaitFor.exe as is.
            if (hWnd == IntPtr.Zero) return 0;
            builder.Append(" > Handle: ");
            builder.Append(hWnd);
            uint pid;
            GetWindowThreadProcessId(hWnd, out pid);
            // The uint process id is cast to int for the caller, and the return value of
            // GetWindowThreadProcessId is not checked.
            return (int)pid;
        }

        private static IWin32Window GetWindowsInstaller()
        {
            IWin32Window win = GetWindow("MsiDialogCloseClass", WINDOW_NAME);
            if (win == null)
                WriteLog("No Installer/Uninstaller Windows Found !");
            return win;
        }

        private static IWin32Window GetWindowsUnInstaller()
        {
            // The "Dialog" class window is tried first. The installer window is the fallback, and
            // the result can still be null.
            IWin32Window win = GetWindow("Dialog", WINDOW_NAME);
            if (win == null)
                win = GetWindowsInstaller();
            return win;
        }


        /// <summary>
        /// Uninstall SE components & remove SE from host
        /// </summary>
        /// <param name="savedState">saved state</param>
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                WriteLog("Uninstall From state:");
                foreach (DictionaryEntry entry in savedState)
                {
                    WriteLog("\t" + entry.Key + " = " + entry.Value);
                }
                WriteLog("");

                // A recorded install path is used only if that folder still exists. Otherwise the
                // folder of this assembly is used.
                if (savedState.Contains("SEInstallPath") && Directory.Exists(savedState["SEInstallPath"].ToString()))
                    m_installPath = savedState["SEInstallPath"].ToString();
                else
                    m_installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                WriteLog("Install path used: " + m_installPath);

                m_exeFile = System.IO.Path.Combine(m_installPath, SE_EXECUTABLE);

                //explorer shell extension
                if (ZalreTixInstaller.IsZalreTixExplorerInstalled)
                    UnInstallGacAssemblies();
                else
                    WriteLog("ZalreTix not installed in GAC");

                //remove shortcuts
                DeleteShortCuts();

                //automatic startup
                SetAutomaticStartup(false);

                bool foundInstallPath = false;
                try
                {
                    // A DATA value under the user's key takes precedence over the path derived
                    // from the exe config below.
                    RegistryKey regkeyDesktop = Registry.CurrentUser.OpenSubKey(regKey);
                    if (regkeyDesktop != null)
                    {
                        if (regkeyDesktop.GetValue("DATA") != null)
                        {
                            m_sePath = regkeyDesktop.GetValue("DATA").ToString();
                            foundInstallPath = true;
                        }
                        regkeyDesktop.Close();
                    }
                    byte[] hkcu = { 0x53, 0x4F, 0x46, 0x54, 0x57, 0x41, 0x52, 0x45, 0x5C, 0x53, 0x45 };

                    // The key is closed before it is deleted. DeleteSubKey throws if the key has
                    // subkeys, and the catch below ignores that.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(System.Text.Encoding.ASCII.GetString(hkcu), true);
                    if (key != null)
                    {
                        key.Close();
                        //delete all
                        Registry.LocalMachine.DeleteSubKey(System.Text.Encoding.ASCII.GetString(hkcu));
                    }
                }
                catch
                {
                }
                if (!foundInstallPath)
                {
                    //get SE path
                    if (System.IO.File.Exists(m_exeFile))
                    {
                        try
                        {
                            string resType;
                            // The connection string is treated as a file path: a relative value is
                            // resolved against the install folder, and its directory becomes the
                            // data folder. For example, "Data\SEDB.sdf" gives <install>\Data.
                            m_sePath = GetConnectionString(m_exeFile, out resType);
                            if (!System.IO.Path.IsPathRooted(m_sePath))
                                m_sePath = System.IO.Path.Combine(m_installPath, m_sePath);
                            m_sePath = System.IO.Path.GetDirectoryName(m_sePath);
                        }
                        catch
                        {
                        }
                    }
                }


                string exeConfig = System.IO.Path.Combine(m_sePath, SE_EXECUTABLE_CONFIG_FILE);
                if (File.Exists(exeConfig))
                {
                    XmlDocument doc = null;
                    Guid PeerId = Guid.Empty;

                    String sId = PeerId.ToString();
                    try
                    {
                        doc = new XmlDocument();
                        // With no resolver, external DTDs and entities are not fetched while the
                        // config loads.
                        doc.XmlResolver = null;
                        doc.Load(exeConfig);

                        XmlNode node = doc.SelectSingleNode("/configuration/appSettings/add[@key='peer']/@value");
                        if (node != null && !String.IsNullOrEmpty(node.InnerText))
                            sId = node.InnerText;
                        WriteLog("Uninstall for :  " + sId);

                        // inform server of deinstallation
                        HttpWebRequest request = WebRequest.Create("http://tracker.example/track/MP.php?do=uninstall&pid=" + sId) as HttpWebRequest;
                        HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                        WriteLog("Uninstall Result [" + response.StatusCode + "] : ");
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            WriteLog(sr.ReadToEnd());
                            sr.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Peer Id retrieving failed :  " + ex);
                    }
                }


                //remove "Programs" folder
                string progFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "DrareNor");
                try
                {
                    DeletePath(progFolder, false);
                }
                catch (Exception ex)
                {
                    WriteLog("Deletion in 'Programs' failed :  " + ex);
                }

                //remove desktop link
                string desktopLink = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ZalreTix.lnk");

                try
                {
                    DeletePath(desktopLink, false);
                }
                catch (Exception ex)
                {
                    WriteLog("Failed to delete desktop shortcut:  " + ex);
                }
                //remove default profile
                try
                {
                    DeleteWorkingDirectories(false);
                }
                catch (Exception ex)
                {
                    WriteLog("Failed to delete working directories:  " + ex);
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(GetWindowsUnInstaller(),
                    LocalizedString.Get("cannot_install_se") + String.Format("  {0}", ex),
                    LocalizedString.Get("error_during_install"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // base.Uninstall runs in every case, even after the error box.
                base.Uninstall(savedState);
            }
        }

        private System.Nullable<Boolean> _deleteData = null;

        /// <summary>
        /// Delete setup working directories
        /// </summary>
        private void DeleteWorkingDirectories(bool force)
        {
            DialogResult rs = DialogResult.None;
            // The prompt appears at most once per installer instance, because _deleteData caches
            // the answer for later calls. With force set, no prompt is shown.
            if (!force && !_deleteData.HasValue)
            {
                rs = System.Windows.Forms.MessageBox.Show(GetWindowsUnInstaller(),
                    LocalizedString.Get("Message.Confirm.DropDB"),
                    LocalizedString.Get("se_confirm"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

            }

            // Windows common
            string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");

            DeletePath(appDataFolder, false);

            // Windows local user - log
            string appDataFolderLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrareNor");
            string logFolder = Path.Combine(appDataFolderLocal, "Log");

            DeletePath(logFolder, false);

            // Windows local user - resource cache
            string appVirtStoreFolderLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VirtualStore\\Program Files\\DrareNor");

            DeletePath(appVirtStoreFolderLocal, false);

            // test if %LOCALAPPDATA%/DrareNor is in m_sePath
            DirectoryInfo seVar = new DirectoryInfo(m_sePath);
            DirectoryInfo localDir = new DirectoryInfo(appDataFolderLocal);

            // With force and no earlier answer, rs stays None, so this test fails and the
            // keep-data branch below runs. Rollback uses that route.
            if (rs == DialogResult.OK || rs == DialogResult.Yes || _deleteData == true)
            {
                _deleteData = true;
                // SE High or PRO
                if (m_installPath != m_sePath)
                    DeletePath(m_sePath, false);

                // delete registry key
                RegistryKey keySE = Registry.CurrentUser.OpenSubKey(regKey);
                if (keySE != null)
                {
                    keySE.Close();
                    Registry.CurrentUser.DeleteSubKeyTree(regKey);
                }

                DeletePath(m_installPath, false);
                // remove DrareNor\Log
                DeletePath(appDataFolderLocal, false);
            }
            else
            {
                _deleteData = false;
                // SE LOW or when in wizard
                if (m_sePath == m_installPath)
                {
                    if (Directory.Exists(m_installPath))
                    {
                        // delete ALL except specifics
                        string[] files = Directory.GetDirectories(m_installPath);
                        foreach (String file in files)
                        {
                            // Subfolders ending in ".repository" are kept. EndsWith here is
                            // case-sensitive.
                            if (!file.EndsWith(".repository"))
                                DeletePath(file, false);
                        }

                        // Only top-level files whose names start with "SEDB." (compared
                        // case-insensitively) are deleted here. For example, "SEDB.sdf" is
                        // removed, while ZalreTix.exe.user.config and all other files stay.
                        files = Directory.GetFiles(m_installPath);
                        String dbini = DB + ".";
                        foreach (String file in files)
                        {
                            if (Path.GetFileName(file).ToUpper() != SE_EXECUTABLE_CONFIG_FILE.ToUpper() &&
                                Path.GetFileName(file).ToUpper().StartsWith(dbini.ToUpper()))
                                DeletePath(file, false);
                        }
                    }
                }
                else
                {
                    DeletePath(m_installPath, false);
                }

                // remove DrareNor\Log only if Log<>Data
                if (localDir.Exists && seVar.Exists && seVar.Parent.FullName != localDir.FullName)
                {
                    DeletePath(appDataFolderLocal, false);
                }
            }
        }

        /// <summary>
        /// Internal function to delete folder.
        /// </summary>
        /// <param name="path">path to folder.</param>
        private static void DeletePath(string path, bool throwException)
        {

            try
            {
                // trim path
                path = Path.GetFullPath(path);
                try
                {
                    if (Directory.Exists(path))
                    {
                        FSHelper.SecureDirDelete(path, true);
                    }
                    else if (File.Exists(path))
                    {
                        FSHelper.SecureFileDelete(path);
                    }
                    // This is also logged when the path did not exist.
                    WriteLog(String.Format("'{0}' deleted", path));
                }
                catch (IllegalPathException)
                {
                    WriteLog(String.Format("!!!! '{0}' not deleted", path));
                }
            }
            catch (Exception ex)
            {
                // When removing the whole directory fails, each child is tried on its own so that
                // as much as possible is removed. The directory itself is not retried.
                if (System.IO.Directory.Exists(path))
                {
                    String[] directories = System.IO.Directory.GetDirectories(path);
                    foreach (String dir in directories)
                    {
                        DeletePath(dir, throwException);
                    }
                    String[] files = System.IO.Directory.GetFiles(path);
                    foreach (String file in files)
                    {
                        DeletePath(file, throwException);
                    }
                }

                // With throwException set, the exception is rethrown only after the children have
                // been tried. Every caller here passes false.
                if (throwException)
                    throw;
                WriteLog(ex.ToString());
                WriteLog("Delete of '" + path + "' failed : " + ex);
            }
            return;
        }


        /// <summary>
        /// Rollback setup installation
        /// </summary>
        private void RollbackSEInstall(IDictionary savedState)
        {
            WriteLog("Rollback begin");

            Boolean removeInstaller = false;

            // A null state is treated like an install that ran the GAC script, so
            // uninstall_explorer.bat is run.
            if (savedState == null)
                removeInstaller = true;
            else
                if (savedState.Contains(INSTALLED_GAC_KEY))
                    removeInstaller = true;

            if (removeInstaller)
                UnInstallGacAssemblies();

            //remove shortcuts
            DeleteShortCuts();


            //automatic startup
            SetAutomaticStartup(false);

            WriteLog("Rollback  ... OK");
        }

        /// <summary>
        /// Rollback installation and remove SE from host
        /// </summary>
        /// <param name="savedState">state</param>
        public override void Rollback(IDictionary savedState)
        {
            try
            {
                // The base rollback runs first. Failures in any step are only logged, so Rollback
                // never throws.
                base.Rollback(savedState);

                RollbackSEInstall(savedState);

                // Forced, so no prompt appears during rollback.
                DeleteWorkingDirectories(true);
            }
            catch (System.Exception ex)
            {
                WriteLog(ex.ToString());
            }
        }


        /// <summary>
        /// Update an application setting in the config file
        /// </summary>
        /// <param name="file"></param>
        private void UpdateAppSettings(String file, String name, string value)
        {
            // config file
            String exeConfig = file;
            if (!Path.IsPathRooted(exeConfig))
                exeConfig = Path.Combine(Path.GetDirectoryName(
                      Assembly.GetExecutingAssembly().Location),
                      file);

            // Get the main configuration file.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                   exeConfig);

            //remove old
            if (config.AppSettings.Settings[name] != null)
                config.AppSettings.Settings.Remove(name);

            //add new
            config.AppSettings.Settings.Add(name, value);


            // Save the changes in addition to updating the
            // Modified property.
            config.Save(System.Configuration.ConfigurationSaveMode.Modified);

            // Force a reload of the changed section.
            System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Get connection string from App config
        /// </summary>
        /// <param name="file">settings file</param>
        /// <returns>connection string</returns>
        private static String GetConnectionString(String file, out string providerName)
        {
            // config file
            String exeConfig = file;
            providerName = String.Empty;
            String connectionString = String.Empty;
            if (!Path.IsPathRooted(exeConfig))
                exeConfig = Path.Combine(Path.GetDirectoryName(
                      Assembly.GetExecutingAssembly().Location),
                      file);

            // Get the main configuration file.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                   exeConfig);


            if (config.ConnectionStrings.ConnectionStrings["DataBase"] != null)
            {
                providerName = config.ConnectionStrings.ConnectionStrings["DataBase"].ProviderName;
                // A missing or blank provider name defaults to "SQLSERVER". When no "DataBase"
                // entry exists, both outputs stay empty.
                if (String.IsNullOrEmpty(providerName))
                    providerName = "SQLSERVER";
                connectionString = config.ConnectionStrings.ConnectionStrings["DataBase"].ConnectionString;
            }
            return connectionString;

        }

        public void InstallSE(IDictionary stateSaver)
        {
            try
            {
                m_installPath = System.IO.Path.GetDirectoryName(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);

                m_exeFile = System.IO.Path.Combine(m_installPath, SE_EXECUTABLE);

                WriteLog("Start SE installation: " + m_installPath);

                // Only a legal path is recorded, and Uninstall falls back to the assembly folder
                // otherwise.
                if (FSHelper.IsLegalPath(m_installPath))
                    stateSaver.Add("SEInstallPath", m_installPath);

                WriteLog("State:");
                foreach (DictionaryEntry entry in stateSaver)
                {
                    WriteLog("\t" + entry.Key + " = " + entry.Value);
                }
                WriteLog("");

                //move SE files to cache
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");

                #region move SE documentation to cache
                try
                {
                    if (!System.IO.Directory.Exists(path))
                        System.IO.Directory.CreateDirectory(path);
                    WriteLog("Move docs to: " + path);


                    string sourceDoc = System.IO.Path.Combine(m_installPath, "Doc");
                    // Only top-level files are copied, and existing copies are overwritten. A
                    // missing Doc folder throws here, which is logged without stopping the
                    // install.
                    string[] files = System.IO.Directory.GetFiles(sourceDoc, "*.*", System.IO.SearchOption.TopDirectoryOnly);
                    foreach (string file in files)
                    {
                        //copy doc to cache, may be new
                        System.IO.File.Copy(file, System.IO.Path.Combine(path, System.IO.Path.GetFileName(file)), true);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Fail to move docs: " + ex);
                }
                #endregion

                WriteLog("");

                String uploader;
                #region move  update files to cache
                try
                {
                    uploader = System.IO.Path.Combine(m_installPath, "updaterInfo.txt");

                }
                catch (Exception ex)
                {
                    WriteLog("Fail to move updaterInfo.txt: " + ex);
                }
                #endregion
                return;
            }
            catch (Exception ex)
            {
                WriteLog(ex);
                try
                {
                    System.Windows.Forms.MessageBox.Show(GetWindowsInstaller(),
                    LocalizedString.Get("cannot_install_se") + String.Format("  {0}", ex.Message),
                    LocalizedString.Get("error_during_install"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
                // The exception is rethrown after the message, so the install fails and rollback
                // follows.
                throw;
            }
            finally
            {
                // The progress form is closed on every exit path, success or failure.
                if (_progressForm != null)
                {
                    _progressForm.SecuredClose();
                    _progressForm = null;
                }
                WriteLog("End of SE installation");
            }
        }


        /// <summary>
        /// Format file size in a user readable string.
        /// </summary>
        /// <param name="fileSize">file size</param>
        /// <returns>formatted string</returns>
        public static String FormatFileSize(int fileSize)
        {
            // Thresholds use powers of 1024, e.g. 1536 gives "1.50 KB" and 1048576 gives "1.00
            // MB". Since fileSize is an int, the GB branch never goes beyond about 2.00 GB.
            if (fileSize < 0)
                throw new ArgumentOutOfRangeException("fileSize");
            else if (fileSize >= 1024 * 1024 * 1024)
                return string.Format("{0:########0.00} GB", ((Double)fileSize) / (1024 * 1024 * 1024));
            else if (fileSize >= 1024 * 1024)
                return string.Format("{0:####0.00} MB", ((Double)fileSize) / (1024 * 1024));
            else if (fileSize >= 1024)
                return string.Format("{0:####0.00} KB", ((Double)fileSize) / 1024);
            else
                return string.Format("{0} bytes", fileSize);
        }

        #region private class
        internal class WindowHandler : IWin32Window
        {
            private readonly IntPtr m_handle;

            public WindowHandler(IntPtr handle)
            {
                m_handle = handle;
                // The handle is stored before the check, but the constructor throws on zero, so no
                // instance holds a zero handle.
                if (handle == IntPtr.Zero)
                    throw new ArgumentException("invalid_handle");
            }

            public IntPtr Handle
            {
                get { return m_handle; }
            }
        }
        #endregion

        public static bool IsZalreTixExplorerInstalled
        {
            get
            {
                Boolean installed = false;
                //This is much more reliable to test if ediocsyncexplorerinstaller is installed than gacutil
                RegistryKey regkeyDesktop = Registry.ClassesRoot;
                RegistryKey subKey = regkeyDesktop.OpenSubKey("CLSID\\{5280EF75-6F75-431A-8FB5-CD1CF5BC46C2}\\ProgId");


                // Only the presence of the ProgId subkey counts, and its contents are not read.
                if (subKey != null)
                {
                    installed = true;
                }
                return installed;
            }
        }

        public static string GetPeerId
        {
            get
            {
                Guid PeerId = Guid.Empty;

                return PeerId.ToString();
            }
        }


        /// <summary>
        /// Returns the friendly name of the current OS that is running
        /// </summary>
        /// <returns>Friendly OS Name</returns>
        public static String GetOSName()
        {
            // Get OS Version
            OperatingSystem osVersion = Environment.OSVersion;
            String friendlyName = "";

            switch (osVersion.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // Win9x builds are told apart by their minor version only. An unlisted
                        // minor version gives an empty name.
                        switch (osVersion.Version.Minor)
                        {
                            case 0:
                                friendlyName = WIN_95;
                                break;
                            case 10:
                                friendlyName = WIN_98;
                                break;
                            case 90:
                                friendlyName = WIN_ME;
                                break;
                        }
                    }
                    break;
                case PlatformID.Win32NT:
                    {
                        switch (osVersion.Version.Major)
                        {
                            case 3:
                                friendlyName = WIN_NT_35;
                                break;
                            case 4:
                                friendlyName = WIN_NT_40;
                                break;
                            // Minor 0 is Windows 2000, and any other 5.x is reported as XP.
                            case 5:
                                {
                                    if (osVersion.Version.Minor == 0)
                                        friendlyName = WIN_2000;
                                    else
                                        friendlyName = WIN_XP;
                                }
                                break;
                            // Every 6.x version is reported as Vista. Majors not listed here give
                            // an empty string.
                            case 6:
                                {
                                    friendlyName = WIN_VISTA;
                                }
                                break;
                        }
                    }
                    break;
            }
            return friendlyName;
        }
    }
}
